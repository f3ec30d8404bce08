/*
 * Settings contract that also exposes an area, which may be unset.
 */
namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public interface ITestCellSettingsWithArea : ITestCellSettings
    {
        double? Area { get; }
    }
}
