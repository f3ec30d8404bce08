/*
 * Read-write COM interface with the same sample thickness and vacuum capacitance as
 * TestCellSample, under its own GUID and with explicit dispatch IDs.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("0BBE14AF-5246-4452-A4CE-AA4F01532E00")]
    public interface TestCellSampleReference
    {
        [DispId(1)]
        double SampleThickness { get; set; }

        [DispId(2)]
        double VacuumCapacitance { get; set; }
    }
}
