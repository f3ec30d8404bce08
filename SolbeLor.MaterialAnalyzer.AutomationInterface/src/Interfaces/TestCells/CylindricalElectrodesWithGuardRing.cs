/*
 * Read-only COM view of a cylindrical electrode cell with a guard ring, giving its two diameters,
 * the guard gap and the electrode length.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("F8CB8934-23D7-4B11-B30B-D078268B9BDF")]
    public interface CylindricalElectrodesWithGuardRing
    {
        [DispId(1)]
        double InnerDiameter { get; }

        [DispId(2)]
        double OuterDiameter { get; }

        [DispId(3)]
        double GuardGap { get; }

        [DispId(4)]
        double ElectrodeLength { get; }
    }
}
