/*
 * Read-only COM view of a disk electrode cell without a guard ring; only the diameter is exposed.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("DB57D0B3-8951-4E08-BBA2-3134BE59BD0A")]
    public interface DiskElectrodesWithoutGuardRing
    {
        [DispId(1)]
        double Diameter { get; }
    }
}
