namespace SpectanoAnalyzerSuite.Common.SampleThickness
{
    /// <summary>
    /// Defines the member that a sample thickness setting dialog must have
    /// </summary>
    public interface ISampleThickness
    {
        /// <summary>
        /// Gets or sets the sample thickness.
        /// </summary>
        /// <value>The sample thickness.</value>
        double? SampleThickness { get; set; }
    }
}
