/*
 * IDispatch-only COM interface whose three methods mirror RecorderEventDelegates in order and
 * signature. Late-bound clients receive recorder results and status by DispId, so renumbering
 * breaks existing clients.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Results;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper
{
    [Guid("B1A20208-C229-4A8D-A8C3-D646E6D8AFE9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [ComVisible(true)]
    public interface RecorderEvents
    {
        [DispId(1)]
        void FdsResultAvailable(RecorderFdsResult recorderFdsResult);

        [DispId(2)]
        void PdcResultAvailable(RecorderPdcResult recorderPdcResult);

        [DispId(3)]
        void RecorderStatusChanged(RecorderState recorderStatus);
    }
}
