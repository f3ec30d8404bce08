/*
 * Read-write COM interface holding a sample's thickness and vacuum capacitance, which ITestCell
 * pairs with the test cell.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("52726241-AE9B-4AE7-A403-4873954048D8")]
    public interface TestCellSample
    {
        double SampleThickness { get; set; }
        double VacuumCapacitance { get; set; }
    }
}
