namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
    /// <summary>
    /// Determines how minimal and maximal ranges are rounded (up, or down).
    /// </summary>
    public enum RoundDirection
    {
        /// <summary>Rounds the range up</summary>
        Up, 

        /// <summary>Rounds the range down</summary>
        Down
    }
}
