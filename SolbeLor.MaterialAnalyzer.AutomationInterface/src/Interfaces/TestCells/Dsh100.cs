/*
 * Read-only COM view of the Dsh100 test cell, with the same two values as a guarded disk cell:
 * diameter and guard gap.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("2C5FFA91-04D1-4255-92AF-B8B74936E83F")]
    public interface Dsh100
    {
        [DispId(1)]
        double Diameter { get; }

        [DispId(2)]
        double GuardGap { get; }
    }
}
