namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
    /// <summary>Determines how the y-axis should be rounded</summary>
    public enum RoundMode
    {
        /// <summary>Rounds the axis linearly</summary>
        Linear,

        /// <summary>Rounds the axis logarithmically</summary>
        Logarithmic
    }
}
