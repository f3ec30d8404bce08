/*
 * COM entry point for picking a test cell: each Configure method takes the dimensions its kind of
 * cell needs and returns the read-only interface for that kind, and TestCellType gives the cell
 * kind as an enumeration.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("49B8EF17-0E8B-4ECB-B351-A7B0DA16FB25")]
    public interface TestCell
    {
        [DispId(1)]
        TestCellType TestCellType { get;}

        [DispId(2)]
        DiskElectrodesWithGuardRing ConfigureDiskElectrodeWithGuardRingTestCell(double diameter,double guardGap);

        [DispId(3)]
        DiskElectrodesWithoutGuardRing ConfigureDiskElectrodeWithoutGuardRingTestCell(double diameter);

        [DispId(4)]
        CylindricalElectrodesWithGuardRing ConfigureCylindricalElectrodeWithGuardRingTestCell(double innerDiameter, double outerDiameter,double guardGap,double electrodeLength);

        [DispId(5)]
        CylindricalElectrodesWithoutGuardRing ConfigureCylindricalElectrodeWithoutGuardRingTestCell(double innerDiameter, double outerDiameter, double electrodeLength);

        /// <summary>
        /// Unlike the dimensioned variants, the other and Dsh100 cells are configured without
        /// arguments.
        /// </summary>
        [DispId(6)]
        OtherTestCell ConfigureOtherTestCell();

        [DispId(7)]
        Dsh100 ConfigureDsh100TestCell();
    }
}
