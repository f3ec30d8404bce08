namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// Describes a measurement result
    /// </summary>
    public interface IMeasurementResult
    {
        /// <summary>
        /// Gets the application global data manager.
        /// </summary>
        /// <value>The application global data manager.</value>
        GlobalDataManager GlobalDataManager { get; }

        /// <summary>
        /// Initializes the specified global data manager.
        /// </summary>
        /// <param name="globalDataManager">The global data manager.</param>
        IMeasurementResult Initialize(GlobalDataManager globalDataManager);
    }
}
