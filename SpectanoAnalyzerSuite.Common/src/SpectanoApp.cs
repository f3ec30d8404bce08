/*
 * Provides the shared WPF application base that owns two global events, one announcing that the
 * global data manager is ready and one announcing that plugins are loaded. It also exposes device,
 * main-window, plugin and global data managers, which derived applications assign through their
 * protected or internal setters. Plugins such as TestCellsPluginBase subscribe to
 * GlobalDataManagerReady and then read GlobalDataManager, so that property has to be assigned
 * before the event fires.
 */
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.PluginManagement;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.Tools.Telemetry.ApplicationTelemetries;
using SolbeLor.Tools.Telemetry.OperatingSystemExceptions;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Manager;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security;
using System.Threading;
using System.Windows;

namespace SpectanoAnalyzerSuite.Common {
  public class SpectanoApp : Application, ISpectanoApp {

    public SpectanoApp() {
      this.GlobalDataManagerReady = new GlobalEvent(this, "GlobalDataManagerReady");
      this.PluginsLoaded = new GlobalEvent(this, "PluginsLoaded");
    }

    public GlobalEvent GlobalDataManagerReady { get; }
    public DeviceManager DeviceManager { get; protected set; }
    public SpectanoMainWindowManagerBase MainWindowManager { get; protected set; }
    public PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp> PluginManager { get; protected set; }
    public GlobalDataManager GlobalDataManager { get; internal set; }
    public GlobalEvent PluginsLoaded { get; }

    /// <summary>
    /// Static and assignable only from derived classes. OtherVacuumCapacitance reaches the global
    /// data manager through it, so it stays null until a derived application sets it.
    /// </summary>
    public static ISpectanoApp Current { get; protected set; }

    public NativePowerRequests PowerRequests { get; } = new NativePowerRequests(CommonMessages.SASMeasurementRunning);

    protected static Semaphore InstanceCounter { get; set; }

    /// <summary>
    /// Explicit interface implementation that forwards to WPF's Application.TryFindResource, which
    /// returns null when the key is not found.
    /// </summary>
    object ISpectanoApp.TryFindResource(object resourceKey) => this.TryFindResource(resourceKey);
  }
}
