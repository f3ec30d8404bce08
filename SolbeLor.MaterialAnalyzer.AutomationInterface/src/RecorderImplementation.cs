/*
 * Drives a Spectano100 as a COM-visible recorder that runs one continuous-wave (FDS) or
 * polarization/depolarization current (PDC) monitoring at a time, and forwards the device
 * monitor's results and status changes as COM events. The synchronous Apply and Stop methods pump
 * their async counterparts to completion. Every start first stops this instance's running
 * recording, waits for the device to become idle, and then raises a CountdownEvent from zero to
 * one. That count is what IsRunning reports: FinalizeRecording signals it back to zero after the
 * monitor stops, and a failed start resets it to zero. SpectanoDevice.ActiveTask is set to this
 * instance on start and cleared on stop.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using SolbeLor.MaterialAnalyzer.DeviceMonitor;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using LogLevel = SolbeLor.Tools.Common.Logging.LogLevel;
using SolbeLor.Spectano.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.Tools.Common.Units;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    [ComVisible(true)]
    [Guid("0D118A25-27CB-41D0-AE03-B8EE6AB62AAF")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(RecorderEvents))]
    public class RecorderImplementation : Recorder, ITestCell, IStoppableMeasurement, IDisposable
    {
        /// <summary>
        /// Bounds are checked with IsBetween in ValidateFdsRange and ValidatePdcRange, and are also
        /// wrapped in DoubleWithUnit values so the range error message shows them with units.
        /// </summary>
        private const double PdcMinAmplitude = 0.1;
        private const double PdcMaxAmplitude = 200;
        private const double FdsMinAmplitude = 0.1;
        private const double FdsMaxAmplitude = 200;
        private const double FdsMinFrequency = 0.1;
        private const double FdsMaxFrequency = 5000;
        /// <summary>
        /// Measuring channel passed to StartFdsMonitoring; the PDC handler likewise reads only the
        /// channel 2 value and trend of each monitor result.
        /// </summary>
        private const int Channel = 2;
        private readonly SpectanoDeviceMonitor monitor;
        /// <summary>
        /// Holds 0 while idle and 1 from PrepareStartupAsync until FinalizeRecording. Because it
        /// starts at zero, IsRunning is false after construction and the first Wait returns at
        /// once.
        /// </summary>
        private readonly CountdownEvent runningRecorders = new CountdownEvent(0);
        private readonly TestCellImplementation testCellImplementation;
        private readonly TestCellSampleImplementation testCellSampleImplementation;

        #region Events

        public event RecorderEventDelegates.FdsResultAvailableDelegate FdsResultAvailable;
        public event RecorderEventDelegates.PdcResultAvailableDelegate PdcResultAvailable;
        public event RecorderEventDelegates.RecorderStatusChangedDelegate RecorderStatusChanged;

        #endregion

        public TestCell TestCell => testCellImplementation;
        public TestCellSample TestCellSample => testCellSampleImplementation;

        internal Spectano100 SpectanoDevice { get; }

        /// <summary>
        /// Both test cell wrappers receive this instance. The monitor comes from the device's task
        /// handler, and its three events are subscribed here for the object's whole lifetime.
        /// </summary>
        public RecorderImplementation(Spectano100 device)
        {
            SpectanoDevice = device;

            var measurementTaskHandler = SpectanoDevice.MeasurementSuite.MeasurementTaskHandler;

            testCellImplementation = new TestCellImplementation(this);
            testCellSampleImplementation = new TestCellSampleImplementation(this);
            monitor = measurementTaskHandler.CreateDeviceMonitor();
            monitor.FdsResultAvailable += MonitorFdsResultAvailable;
            monitor.PdcResultAvailable += MonitorPdcResultAvailable;
            monitor.StatusChanged += MonitorStatusChanged;
        }

        #region EventHandler

        private void MonitorPdcResultAvailable(object sender, MonitorPdcResultEventArgs e)
        {
            Log.Write(() => "PdcResultAvailable", nameof(RecorderImplementation), LogLevel.Debug);
            // Only channel 2 is used; the trend is kept for polarization results and replaced by
            // NotAvailable during depolarization.
            var trend = e.TrendChannel2.Convert();
            if (!e.PolarizationCurrent)
                trend = Trend.NotAvailable; //depolarization
            // Subscribers run on the thread pool rather than on the monitor's thread, so two
            // quickly following results may reach clients in either order.
            Task.Run(() => PdcResultAvailable?.Invoke(new RecorderPdcResultImplementation(e.ValueChannel2, e.PolarizationCurrent, trend)));
        }

        private void MonitorFdsResultAvailable(object sender, MonitorFdsResultEventArgs e)
        {
            Log.Write(() => "FdsResultAvailable", nameof(RecorderImplementation), LogLevel.Debug);
            Log.Write(() => $"Measured Tangent Delta: {e.TanDelta}", nameof(RecorderImplementation), LogLevel.Debug);
            Task.Run(() => FdsResultAvailable?.Invoke(new RecorderFdsResultImplementation(e.Frequency, e.TanDelta)));
        }

        /// <summary>
        /// Unlike the result events, status changes are raised synchronously on the thread that
        /// raised the monitor event.
        /// </summary>
        private void MonitorStatusChanged(object sender, MonitorStatusEventArgs e) => RecorderStatusChanged?.Invoke(e.MonitorStatus.ToRecorderState());

        #endregion

        #region Properties

        public bool IsRunning => runningRecorders.CurrentCount > 0;

        public RecorderState CurrentRecorderStatus => monitor.CurrentMonitorStatus.ToRecorderState();
        #endregion

        #region Methods

        /// <summary>
        /// AsyncPump.Run blocks the COM caller until the start task finishes, so range errors from
        /// validation surface here as exceptions.
        /// </summary>
        public ApplyState ApplyContinuousWaveSettings(double frequency, double amplitude) => AsyncPump.Run(() => StartFdsMeasurementAsync(frequency, amplitude));

        public ApplyState ApplyPolarizationCurrentSettings(double amplitude) => AsyncPump.Run(() => StartPdcMeasurementAsync(amplitude, true));

        /// <summary>
        /// Amplitude 0 is passed because StartPdcMeasurementAsync skips range validation when
        /// polarize is false; otherwise 0 would fail the 0.1 V minimum.
        /// </summary>
        public ApplyState ApplyDepolarizationCurrentSettings() => AsyncPump.Run(() => StartPdcMeasurementAsync(0, false));

        public StopState StopRecording() => AsyncPump.Run(StopRecordingAsync);

        public async Task<StopState> StopRecordingAsync()
        {
            if (SpectanoDevice.IsDifferentMeasurementRunning(this))
                return StopState.DeviceIsBusy;

            // ContinueWith runs FinalizeRecording whether StopMonitoringAsync succeeded or
            // faulted, so ActiveTask is cleared and the count signalled in either case; the
            // awaited value is FinalizeRecording's bool.
            var current = await monitor.StopMonitoringAsync().ContinueWith(t => FinalizeRecording()).ConfigureAwait(false);
            // Polls every 20 ms until the task handler no longer reports a running measurement, so
            // a following start does not find the device still busy.
            while (SpectanoDevice?.MeasurementSuite?.MeasurementTaskHandler?.IsMeasurementRunning == true)
            {
                await Task.Delay(20).ConfigureAwait(false);
            }

            // The bool from FinalizeRecording is converted to a StopState, with StopState.Error
            // passed as the alternative value.
            return current.ToStopState(StopState.Error);
        }

        #endregion

        #region IStoppableMeasurement

        public Task<StopState> StopMeasurementAsync() => StopRecordingAsync();

        public StopState StopMeasurement() => StopRecording();

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the CountdownEvent is released; the finalizer's Dispose(false) call releases
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                runningRecorders?.Dispose();
            }
        }

        /// <summary>
        /// Use C# destructor symtax for finalization code.
        /// </summary>
        ~RecorderImplementation()
        {
            // Simply call Dispose(false).
            Dispose(false);
        }
        #endregion

        #region Helpers

        private static void ValidateFdsRange(double frequency, double amplitude)
        {
            DoubleWithUnit minFrequency = new DoubleWithUnit(FdsMinFrequency, "Hz");
            DoubleWithUnit maxFrequency = new DoubleWithUnit(FdsMaxFrequency, "Hz");
            DoubleWithUnit minAmplitude = new DoubleWithUnit(FdsMinAmplitude, "V");
            DoubleWithUnit maxAmplitude = new DoubleWithUnit(FdsMaxAmplitude, "V");

            if (!frequency.IsBetween(FdsMinFrequency, FdsMaxFrequency))
                throw Resources.ValueMustBeWithinRange.ToArgumentException(nameof(frequency).ConvertToDisplayName(), minFrequency, maxFrequency);
            if (!amplitude.IsBetween(FdsMinAmplitude, FdsMaxAmplitude))
                throw Resources.ValueMustBeWithinRange.ToArgumentException(nameof(amplitude).ConvertToDisplayName(), minAmplitude, maxAmplitude);
        }

        private static void ValidatePdcRange(double amplitude)
        {
            DoubleWithUnit minAmplitude = new DoubleWithUnit(PdcMinAmplitude, "V");
            DoubleWithUnit maxAmplitude = new DoubleWithUnit(PdcMaxAmplitude, "V");

            if (!amplitude.IsBetween(PdcMinAmplitude, PdcMaxAmplitude))
                throw Resources.ValueMustBeWithinRange.ToArgumentException(nameof(amplitude).ConvertToDisplayName(), minAmplitude, maxAmplitude);
        }


        /// <summary>
        /// Busy check, startup preparation, validation and start run in that order, so an invalid
        /// range is rejected only after a running recording has already been stopped.
        /// </summary>
        private async Task<ApplyState> StartFdsMeasurementAsync(double frequency, double amplitude)
        {
            try
            {
                if (SpectanoDevice.IsDifferentMeasurementRunning(this))
                    return ApplyState.DeviceIsBusy;

                await PrepareStartupAsync().ConfigureAwait(false);

                // PrepareStartupAsync has already set the count to 1, so a throw here relies on
                // the catch below to reset it.
                ValidateFdsRange(frequency, amplitude);

                Log.Write(() => $"Starting Measurement.\nMode: {MeasurementMode.FDS}\nAmplitude: {amplitude}");
                SpectanoDevice.ActiveTask = this;
                return monitor.StartFdsMonitoring(Channel, frequency, amplitude).ToApplyState(ApplyState.Error);
            }
            catch
            {
                // Any failure after PrepareStartupAsync would otherwise leave the count at 1,
                // making IsRunning report true and the next start block in runningRecorders.Wait.
                InitializeRunningRecorders(0);
                throw;
            }
        }

        private async Task<ApplyState> StartPdcMeasurementAsync(double amplitude, bool polarize = true)
        {
            try
            {
                if (SpectanoDevice.IsDifferentMeasurementRunning(this))
                    return ApplyState.DeviceIsBusy;

                await PrepareStartupAsync().ConfigureAwait(false);

                // Depolarization skips validation; the amplitude is passed unchanged to
                // StartPdcMonitoring together with polarize = false.
                if (polarize)
                {
                    ValidatePdcRange(amplitude);
                }

                Log.Write(() => $"Starting Measurement.\nMode: {MeasurementMode.PDC}\nAmplitude: {amplitude}");
                SpectanoDevice.ActiveTask = this;
                return monitor.StartPdcMonitoring(polarize, amplitude).ToApplyState(ApplyState.Error);
            }
            catch
            {
                InitializeRunningRecorders(0);
                throw;
            }
        }

        private void InitializeRunningRecorders(int runningInstances = 0)
        {
            // CountdownEvent.Reset sets both the current and initial count, so 0 marks idle and 1
            // marks one recording in progress.
            runningRecorders.Reset(runningInstances);
        }

        private bool FinalizeRecording()
        {
            SpectanoDevice.ActiveTask = null;
            // Signal on a zero count throws, so a stop while idle returns true without signalling.
            // From count 1, Signal returns true because the count reaches zero.
            return runningRecorders.CurrentCount == 0 || runningRecorders.Signal();
        }

        private async Task PrepareStartupAsync()
        {
            if (IsRunning)
                await StopRecordingAsync().ConfigureAwait(false);

            // Waits (8000 is passed along with true) for the device to report no running
            // measurement before the count is raised.
            await SpectanoDevice.IsMeasurementRunningDelayedAsync(8000, true).ConfigureAwait(false);

            // Blocks the calling thread until the count is zero; after the stop above it normally
            // already is.
            runningRecorders.Wait();
            InitializeRunningRecorders(1);
        }

        #endregion Helpers
    }
}
