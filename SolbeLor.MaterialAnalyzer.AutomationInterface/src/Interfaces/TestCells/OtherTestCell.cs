using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells
{
    /// <summary>
    /// View of a test cell of another type: it has no geometry, the sample's vacuum capacitance
    /// describes it.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [Guid("26681FBE-74FF-4E1F-A43F-F5CB48702BA5")]
    public interface OtherTestCell
    {
    }
}
