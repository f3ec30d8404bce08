/*
 * Read-only COM view of a cylindrical electrode cell without a guard ring: its inner and outer
 * diameters and its electrode length, nothing else.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("2C2E21C3-5861-45BC-8FE0-4EC7CEE55632")]
    public interface CylindricalElectrodesWithoutGuardRing
    {
        [DispId(1)]
        double InnerDiameter { get; }

        [DispId(2)]
        double OuterDiameter { get; }

        [DispId(3)]
        double ElectrodeLength { get; }
    }
}
