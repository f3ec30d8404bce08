/*
 * Exposes the two electrode dimensions that the DSH100 cells read to compute electrode area and
 * vacuum capacitance.
 */
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Dsh100Electrodes.Cells
{
    public interface IDsh100Settings : ITestCellSettings
    {
        /// <summary>
        /// Added to GuardGap before squaring, so 0.049 + 0.001 gives π/4·0.05² ≈ 0.001963; a null
        /// value makes Area null.
        /// </summary>
        double? ElectrodeCoatingDiameter { get; }

        double? GuardGap { get; }
    }
}
