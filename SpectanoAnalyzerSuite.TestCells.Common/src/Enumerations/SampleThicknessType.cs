/*
 * Sample geometry kinds that test cell settings expose through SampleThicknessType.
 */
namespace SpectanoAnalyzerSuite.TestCells.Common.Enumerations
{
    public enum SampleThicknessType
    {
        Disk, Cylindrical, Others, Air
    }
}
