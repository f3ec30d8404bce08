/*
 * Dual COM entry point for recording mode; its single factory method hands out a Recorder.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording
{
    [Guid("14296188-5ACC-42D5-90F5-CA598D10E931")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface Recording
    {
        [DispId(1)]
        Recorder CreateRecorder();
    }
}
