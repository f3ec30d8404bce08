using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.SpectanoEngine.Engine;
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.Common.Plugins.Interfaces
{
    /// <summary>
    /// Defines the basic properties of a test cell plugin.
    /// </summary>
    public interface ITestCellPlugin : IPlugin<ISpectanoApp>
    {
        /// <summary>
        /// Gets a value indicating whether this <see cref="ITestCellPlugin"/> supports coating.
        /// </summary>
        /// <value>
        /// <c>true</c> if supports coating; otherwise, <c>false</c>.
        /// </value>
        bool SupportsCoating { get; }

        /// <summary>
        /// Gets a value indicating whether [default value coating].
        /// </summary>
        /// <value>
        /// <c>true</c> if [default value coating]; otherwise, <c>false</c>.
        /// </value>
        bool DefaultValueCoating { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ITestCellPlugin"/> supports guard rings.
        /// </summary>
        /// <value>
        /// <c>true</c> if supports guard rings; otherwise, <c>false</c>.
        /// </value>
        bool SupportsGuardRings { get; }

        /// <summary>
        /// Gets a value indicating whether [default value guard rings].
        /// </summary>
        /// <value>
        /// <c>true</c> if [default value guard rings]; otherwise, <c>false</c>.
        /// </value>
        bool DefaultValueGuardRings { get; }

        /// <summary>
        /// Gets a value indicating whether [allow multiple reference measurements].
        /// </summary>
        /// <value>
        /// <c>true</c> if [allow multiple reference measurements]; otherwise, <c>false</c>.
        /// </value>
        bool AllowMultipleReferenceMeasurements { get; }

        /// <summary>
        /// Gets a value indicating whether [supports guard rings read only].
        /// </summary>
        /// <value>
        /// <c>true</c> if [supports guard rings read only]; otherwise, <c>false</c>.
        /// </value>
        bool SupportsGuardRingsReadOnly { get; }
    }
}
