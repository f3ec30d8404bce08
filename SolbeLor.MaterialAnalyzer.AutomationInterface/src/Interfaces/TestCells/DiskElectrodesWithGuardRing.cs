/*
 * Read-only COM view of a disk electrode cell with a guard ring, holding only its diameter and
 * guard gap.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("6510B1AD-5A5F-41B2-A49D-DEF25A355D74")]
    public interface DiskElectrodesWithGuardRing
    {
        [DispId(1)]
        double Diameter { get; }

        [DispId(2)]
        double GuardGap { get; }
    }
}
