/*
 * Read-only dual COM shape of the value passed with the recorder's FdsResultAvailable event: a
 * tangent delta paired with its frequency.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Results
{
    [Guid("73F10B23-54EF-434B-B3F9-EDA68A893C4A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface RecorderFdsResult
    {
        [DispId(1)]
        double TangentDelta { get; }

        [DispId(2)]
        double Frequency { get; }
    }
}
