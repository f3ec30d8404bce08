namespace SpectanoAnalyzerSuite.Common.Enumerations
{
    /// <summary>
    /// Cursor grid cell update mode
    /// </summary>
    public enum CursorGridCellUpdateProvider
    {
        /// <summary>
        /// The default
        /// </summary>
        Default,

        /// <summary>
        /// The property changed
        /// </summary>
        PropertyChanged
    }
}
