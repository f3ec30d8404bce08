namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Describes the chart view selection.
    /// </summary>
    public enum ChartView
    {
        /// <summary>
        /// Presents the measurements chart view.
        /// </summary>
        Measurement,

        /// <summary>
        /// Presents the air refernce chart view.
        /// </summary>
        AirReference
    }
}
