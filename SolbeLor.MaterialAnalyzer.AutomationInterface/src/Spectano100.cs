/*
 * Exposes a Spectano device to COM clients. The constructor opens the device from the "Firmware"
 * folder beside this assembly and wraps the returned task handler in a measurement suite. Init
 * then subscribes to the handler's events and creates the measurement factory that serves as both
 * Sweep and Recording. Handler status, online and error events are re-raised as
 * DeviceStatusChanged and RuntimeError. Each synchronous method runs its async counterpart through
 * AsyncPump.Run. After ShutDownAsync completes, IsDown stays true and the instance reports IsDown
 * from then on.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.Spectano.Common;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using LogLevel = SolbeLor.Tools.Common.Logging.LogLevel;

#pragma warning disable CA2000
namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
  [ProgId("SolbeLor.MaterialAnalyzer.AutomationInterface")]
  [Guid("5944FC6F-1F91-4D3E-8D70-88FBCD9DFCA9")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComSourceInterfaces(typeof(DeviceEvents))]
  [ComVisible(true)]
  public class Spectano100 : Interfaces.SpectanoDevice, IDisposable
  {
    static Spectano100()
    {
      // A static constructor runs once per type, before the first instance is created, so this
      // logger is attached before any device is opened.
      StandardLogger.AttachNLogLogger(LogLevel.Debug, null, 9992, null, true, true);
    }

    public event DeviceEventDelegates.DeviceStatusChangedDelegate DeviceStatusChanged;

    public event DeviceEventDelegates.RuntimeErrorDelegate RuntimeError;

    private readonly SpectanoMeasurementTaskHandler measurementTaskHandler;

    private readonly string executingAssemblyPath;

    public string FirmwareFilePath => Path.Combine(executingAssemblyPath, "Firmware");

    private MeasurementFactory measurementFactory;

    public Sweep Sweep => measurementFactory;

    public string SerialNumber => measurementTaskHandler?.ConnectedSerialNumber;

    public DeviceStatus CurrentDeviceStatus
    {
      get
      {
        try
        {
          // The order matters: IsDown is checked first, then IsGoingDown, and only then is the
          // handler queried. A handler that throws MeasurementTaskNotAvaiableException is reported
          // as Offline instead of propagating to COM callers.
          if (IsDown)
          {
            return DeviceStatus.IsDown;
          }

          if (IsGoingDown)
          {
            return DeviceStatus.IsShuttingDown;
          }

          return measurementTaskHandler.CurrentDeviceStatus.Convert();
        }
        catch (MeasurementTaskNotAvaiableException)
        {
          return DeviceStatus.Offline;
        }
      }
    }

    public Recording Recording => measurementFactory;

    public bool IsDown { get; private set; }

    public bool IsOnline
    {
      get { return measurementTaskHandler?.Device?.IsOnline == true; }
    }

    internal IStoppableMeasurement ActiveTask { get; set; }

    /// <summary>
    /// Both checks require some measurement to be running on the handler, so both return false when
    /// nothing runs. ActiveTask is compared by reference to tell this measurement from another one.
    /// </summary>
    internal bool IsMeasurementRunning(IStoppableMeasurement measurement)
    {
      return MeasurementSuite.MeasurementTaskHandler.IsMeasurementRunning && ActiveTask == measurement;
    }

    internal bool IsDifferentMeasurementRunning(IStoppableMeasurement measurement)
    {
      return MeasurementSuite.MeasurementTaskHandler.IsMeasurementRunning && ActiveTask != measurement;
    }

    internal SpectanoMeasurementSuite MeasurementSuite { get; }

    private bool IsGoingDown { get; set; }

    public Spectano100()
    {
      SpectanoInstanceTracker.RegisterInstance();
      // CodeBase is a URI, so its path is URL-escaped; unescaping turns sequences such as %20 back
      // into spaces before the directory is taken. This directory also feeds the assembly resolver
      // below.
      executingAssemblyPath = Path.GetDirectoryName(Uri.UnescapeDataString(new UriBuilder(GetType().Assembly.CodeBase).Path));
      // The constructor blocks until the device open completes. The handler must be assigned
      // before MeasurementSuite and Init, because both use it.
      measurementTaskHandler = AsyncPump.Run(() => MaterialAnalyzer.SpectanoDevice.OpenAsync(FirmwareFilePath, true, null, true));
      MeasurementSuite = new SpectanoMeasurementSuite(measurementTaskHandler);
      Init();
    }

    public void ShutDown(bool keepMeasurementRunning)
    {
      AsyncPump.Run(() => ShutDownAsync(keepMeasurementRunning));
    }

    public bool IsOnlineDelayed(int delayTime)
    {
      return AsyncPump.Run(() => this.IsOnlineDelayedAsync(delayTime));
    }

    /// <summary>
    /// Polls every 100 ms until the device is online or delayTime milliseconds pass; for example,
    /// delayTime 1000 gives about ten polls. When the timeout cancels the token, Task.Delay throws,
    /// and the empty catch turns that into a normal end of the loop.
    /// </summary>
    public async Task<bool> IsOnlineDelayedAsync(int delayTime)
    {
      bool isRunning;
      string serial;
      try
      {
        var cts = new CancellationTokenSource(delayTime);
        while (!TryIsOnline() && !cts.IsCancellationRequested)
        {
          isRunning = MeasurementSuite.MeasurementTaskHandler.Device.IsMeasurementRunning;
          serial = ((SpectanoEngine.Engine.IDiranaDeviceDataProvider)MeasurementSuite.MeasurementTaskHandler.Device).VersionInformation.DIRANA.SerialNumberString;
          Log.Write(() =>
            $"{nameof(IsOnlineDelayedAsync)}: {nameof(MeasurementSuite.MeasurementTaskHandler.Device.IsOnline)} = {MeasurementSuite.MeasurementTaskHandler.Device.IsOnline} " +
            $"{nameof(MeasurementSuite.MeasurementTaskHandler.Device.IsMeasurementRunning)} = {isRunning} {serial}");

          await Task.Delay(100, cts.Token).ConfigureAwait(false);
        }
      }
      catch
      {
      }

      // After the loop the final state is logged, and the result is read directly rather than
      // through TryIsOnline.
      isRunning = MeasurementSuite.MeasurementTaskHandler.Device.IsMeasurementRunning;
      serial = ((SpectanoEngine.Engine.IDiranaDeviceDataProvider)MeasurementSuite.MeasurementTaskHandler.Device).VersionInformation.DIRANA.SerialNumberString;
      Log.Write(() =>
        $"{nameof(IsOnlineDelayedAsync)}: {nameof(MeasurementSuite.MeasurementTaskHandler.Device.IsOnline)} = {MeasurementSuite.MeasurementTaskHandler.Device.IsOnline} " +
        $"{nameof(MeasurementSuite.MeasurementTaskHandler.Device.IsMeasurementRunning)} = {isRunning} {serial}");
      return MeasurementSuite?.MeasurementTaskHandler?.Device?.IsOnline == true;
    }

    public async Task ShutDownAsync(bool keepMeasurementRunning)
    {
      // Repeated calls during or after shutdown return at once, so ShutDownAsync is idempotent.
      if (IsGoingDown || IsDown)
      {
        return;
      }

      Log.Write(() => "Shutting down device ...");
      // IsGoingDown is set before raising the event so subscribers see IsShuttingDown. Listeners
      // are released before the handler shuts down, so events the handler fires during shutdown
      // are not forwarded.
      IsGoingDown = true;
      RaiseDeviceStatusChanged();
      ReleaseListener();
      // ContinueWith runs whether the handler's shutdown succeeded or faulted, and the awaited
      // continuation task does not rethrow that fault. As a result, IsDown is set and the instance
      // is unregistered either way.
      await measurementTaskHandler.ShutDownAsync(keepMeasurementRunning)
        .ContinueWith(t =>
        {
          IsDown = true;
          IsGoingDown = false;
          SpectanoInstanceTracker.UnregisterInstance();
          RaiseDeviceStatusChanged();
        })
        .ConfigureAwait(false);
      Log.Write(() => "Shutting down device completed!");
    }

    public bool Stop()
    {
      return AsyncPump.Run(StopAsync);
    }

    public async Task<bool> StopAsync()
    {
      // If the device does not come online within the common waiting time, StopAsync returns false
      // without asking the suite to stop.
      if (!await this.IsOnlineDelayedAsync(MaterialAnalyzerCommonDefinitions.WaitingTimeForOnlineSpectanoDevice).ConfigureAwait(false))
      {
        return false;
      }

      return await MeasurementSuite.StopAsync().ConfigureAwait(false);
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void SetLogToFile(string path, SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations.LogLevel logLevel)
    {
      // The int cast maps the public enum onto the logging LogLevel by numeric value, so both
      // enums must keep matching values.
      StandardLogger.AttachFileLogger(path, (LogLevel)(int)logLevel);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void SetLogToStream(ushort port, SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations.LogLevel logLevel)
    {
      StandardLogger.AttachNLogLogger((LogLevel)(int)logLevel, null, port);
    }

    /// <summary>
    /// With invertedState false, this waits until a measurement runs; with true, it waits until
    /// none runs. It returns the actual running state, not whether the wait succeeded. For example,
    /// with invertedState true, a measurement that stops in time yields false.
    /// </summary>
    internal async Task<bool> IsMeasurementRunningDelayedAsync(int delayTime, bool invertedState)
    {
      try
      {
        var cts = new CancellationTokenSource(delayTime);
        while (!TryIsMeasurementRunning(invertedState) && !cts.IsCancellationRequested)
        {
          Log.Write(() => $"{nameof(IsMeasurementRunningDelayedAsync)}: {nameof(MeasurementSuite.MeasurementTaskHandler.Device.IsMeasurementRunning)} = {MeasurementSuite.MeasurementTaskHandler.Device.IsMeasurementRunning} " + ((SpectanoEngine.Engine.IDiranaDeviceDataProvider)MeasurementSuite.MeasurementTaskHandler.Device).VersionInformation.DIRANA.SerialNumberString);
          await Task.Delay(100, cts.Token).ConfigureAwait(false);
        }
      }
      catch
      {
      }

      return MeasurementSuite?.MeasurementTaskHandler?.IsMeasurementRunning == true;
    }

    internal bool IsMeasurementRunningDelayed(int delayTime, bool invertedState)
    {
      return AsyncPump.Run(() => IsMeasurementRunningDelayedAsync(delayTime, invertedState));
    }

    /// <summary>
    /// Only the measurement factory is disposed, and only on the explicit Dispose path; the
    /// finalizer path releases nothing. Dispose does not shut the device down.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        measurementFactory?.Dispose();
      }
    }

    ~Spectano100()
    {
      Dispose(false);
    }

    private void RaiseDeviceStatusChanged()
    {
      // CurrentDeviceStatus is evaluated at raise time, so subscribers receive the status
      // including the IsDown or IsShuttingDown overrides.
      DeviceStatusChanged?.Invoke(CurrentDeviceStatus);
    }

    private void RaiseRuntimeErrorOccured(MidLayer.Events.DeviceErrorEventArgs errorArgs)
    {
      RuntimeError?.Invoke(errorArgs.MessageShortText, errorArgs.MessageText);
    }

    private bool TryIsOnline()
    {
      try
      {
        // Any exception from the device chain counts as offline, which keeps the polling loop
        // running instead of aborting it.
        return MeasurementSuite?.MeasurementTaskHandler?.Device?.IsOnline == true;
      }
      catch
      {
        return false;
      }
    }

    private bool TryIsMeasurementRunning(bool invertedState)
    {
      try
      {
        // Succeeds when the running flag equals the requested state, either running or, when
        // inverted, not running.
        return MeasurementSuite?.MeasurementTaskHandler?.IsMeasurementRunning == !invertedState;
      }
      catch
      {
        return false;
      }
    }

    private void Init()
    {
      ApplyListener();
      // Listeners are applied before the factory is created; the factory receives this instance
      // and uses it to reach the suite and ActiveTask.
      measurementFactory = new MeasurementFactory(this);
    }

    private void ApplyListener()
    {
      // This handler loads dependencies from the assembly's own directory when normal probing
      // fails. It is removed again in ReleaseListener during shutdown.
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
      ApplyMeasurementTaskHandlerListener();
    }

    private void ReleaseListener()
    {
      AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
      ReleaseMeasurementTaskHandlerListener();
    }

    private void ApplyMeasurementTaskHandlerListener()
    {
      measurementTaskHandler.StatusChanged += MeasurementTaskHandler_StatusChanged;
      measurementTaskHandler.RuntimeError += MeasurementTaskHandler_RuntimeError;
      measurementTaskHandler.OnlineStateChanged += MeasurementTaskHandler_OnlineStateChanged;
    }

    private void ReleaseMeasurementTaskHandlerListener()
    {
      measurementTaskHandler.StatusChanged -= MeasurementTaskHandler_StatusChanged;
      measurementTaskHandler.RuntimeError -= MeasurementTaskHandler_RuntimeError;
      measurementTaskHandler.OnlineStateChanged -= MeasurementTaskHandler_OnlineStateChanged;
    }

    private void MeasurementTaskHandler_OnlineStateChanged(bool online)
    {
      RaiseDeviceStatusChanged();
    }

    /// <summary>
    /// The error is re-raised first, then the status, so subscribers learn of the error before they
    /// re-read the status.
    /// </summary>
    private void MeasurementTaskHandler_RuntimeError(MidLayer.Events.DeviceErrorEventArgs e)
    {
      RaiseRuntimeErrorOccured(e);
      RaiseDeviceStatusChanged();
    }

    private void MeasurementTaskHandler_StatusChanged(SpectanoEngine.Engine.Status deviceStatus)
    {
      RaiseDeviceStatusChanged();
    }

    private Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
    {
      try
      {
        Log.Write(() => $"Loading assembly '{args.Name}'", "Generic", LogLevel.Info);
        var searchString = new AssemblyName(args.Name).Name;
        // Returning null for satellite resource assemblies lets the runtime fall back to neutral
        // resources instead of probing for a ".resources.dll" file.
        if (searchString.ToLower().EndsWith(".resources"))
        {
          return null;
        }

        // AssemblyName.GetAssemblyName throws when the file is missing. The catch logs the
        // exception and returns null, so resolution fails normally.
        return Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(executingAssemblyPath, searchString + ".dll")));
      }
      catch (Exception exp)
      {
        Log.Write(() => exp.ToString(), "Generic", LogLevel.Error, this, exp);
        return null;
      }
    }
  }
}
