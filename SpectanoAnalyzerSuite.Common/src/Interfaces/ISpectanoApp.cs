using SolbeLor.Spectano.Common;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Manager;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.PluginManagement;
using SolbeLor.Tools.PluginManagement.Interfaces;

namespace SpectanoAnalyzerSuite.Common.Interfaces
{
    /// <summary>
    /// Defines the members that are provided by the main window class <see cref="Spectano"/>.
    /// </summary>
    public interface ISpectanoApp : ILabApp
    {
        /// <summary>
        /// Gets the power requests.
        /// </summary>
        /// <value>
        /// The power requests.
        /// </value>
        NativePowerRequests PowerRequests { get; }

        /// <summary>
        /// Gets the device manager.
        /// </summary>
        /// <value>
        /// The device manager.
        /// </value>
        DeviceManager DeviceManager { get; }

        /// <summary>
        /// Gets the main window manager.
        /// </summary>
        /// <value>
        /// The main window manager.
        /// </value>
        SpectanoMainWindowManagerBase MainWindowManager { get; }

        /// <summary>
        /// Gets the global data manager.
        /// </summary>
        /// <value>
        /// The global data manager.
        /// </value>
        GlobalDataManager GlobalDataManager { get; }

        /// <summary>
        /// Gets the global data manager ready.
        /// </summary>
        /// <value>
        /// The global data manager ready.
        /// </value>
        GlobalEvent GlobalDataManagerReady { get; }

        /// <summary>
        /// Gets the plugin manager.
        /// </summary>
        /// <value>
        /// The plugin manager.
        /// </value>
        PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp> PluginManager { get; }

        /// <summary>
        /// Tries the find resource.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <returns>The resource that matches the given <paramref name="resourceKey"/>.</returns>
        object TryFindResource(object resourceKey);
    }
}
