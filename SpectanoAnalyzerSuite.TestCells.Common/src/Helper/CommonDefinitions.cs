/*
 * Default minimum and maximum display width, both 150, given to setting parameter attributes.
 */
namespace SpectanoAnalyzerSuite.TestCells.Common.Helper
{
    public static class CommonDefinitions
    {
        public static readonly double MinimumTestCellControlWidth = 150d;
        public static readonly double MaximumTestCellControlWidth = 150d;
    }
}
