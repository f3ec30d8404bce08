using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using System.Threading.Tasks;
using SolbeLor.Tools.PluginManagement.Interfaces;
using JetBrains.Annotations;

namespace SpectanoAnalyzerSuite.Common.Plugins.Interfaces
{
    /// <summary>
    /// Defines the basic functionality of custom export plugins
    /// </summary>
    /// <seealso cref="SolbeLor.Tools.PluginManagement.Interfaces.IPlugin{ISpectanoApp}" />
    public interface IExportPlugin : IPlugin<ISpectanoApp>
    {
        /// <summary>
        /// Exports a file by given export settings
        /// </summary>
        /// <param name="globalDataManager">The global data manager.</param>
        /// <returns>True, when the export was successful, otherwise false</returns>
        Task<bool> ExportFileAsync([NotNull] GlobalDataManager globalDataManager);

        /// <summary>
        /// Exports a file by given measurement and export settings
        /// </summary>
        /// <param name="globalDataManager">The global data manager.</param>
        /// <param name="measurement">The measurement.</param>
        /// <returns>True, when the export was successful, otherwise false</returns>
        Task<bool> ExportMeasurementAsync([NotNull] GlobalDataManager globalDataManager,
            [NotNull] Measurement measurement);
    }
}
