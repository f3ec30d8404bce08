/*
 * Settings contract adding an electrode coating diameter and a guard gap, either possibly unset.
 */
namespace SpectanoAnalyzerSuite.TestCells.Common
{
    public interface IDiskWithGuardTestCellSettings : ITestCellSettings
    {
        double? ElectrodeCoatingDiameter { get; }
        double? GuardGap { get; }
    }
}
