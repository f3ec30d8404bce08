/*
 * Dual COM interface for a single run inside ReferenceMeasurements. It mirrors
 * FrequencySweepMeasurement's execute, stop, upload and reconnect pairs and its three events. It
 * exposes one Results set and a TestCellSampleReference in place of a sample. Its DispIds start
 * again at 1 and are independent of those on FrequencySweepMeasurement.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement
{
    [Guid("D7C05760-EA29-46BC-9DD7-568A7D95F8A7")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface ReferenceMeasurement
    {
        [DispId(1)]
        Results Results { get; }

        [DispId(2)]
        bool IsCompleted { get; }

        [DispId(3)]
        TestCellSampleReference TestCellSampleReference { get; }

        //Performs a reference measurement
        [DispId(4)]
        ExecutionState ExecuteMeasurement();

        /// <summary>
        /// Hidden from COM because Task&lt;ExecutionState&gt; is generic; COM callers use
        /// ExecuteMeasurement.
        /// </summary>
        [ComVisible(false)]
        Task<ExecutionState> ExecuteMeasurementAsync();

        [DispId(5)]
        StopState StopMeasurement();

        [ComVisible(false)]
        Task<StopState> StopMeasurementAsync();

        [DispId(6)]
        UploadState UploadResultsFromDevice();

        [ComVisible(false)]
        Task<UploadState> UploadResultsFromDeviceAsync();

        [DispId(7)]
        ReconnectionState ReconnectMeasurementToDevice();

        [ComVisible(false)]
        Task<ReconnectionState> ReconnectMeasurementToDeviceAsync();

        #region EventHandler

        /// <summary>
        /// These events reuse FrequencySweepEventDelegates, so one handler can serve both a
        /// reference run and the main sweep.
        /// </summary>
        [DispId(8)]
        event FrequencySweepEventDelegates.ExecutionProgressUpdateDelegate ExecutionProgressUpdate;

        [DispId(9)]
        event FrequencySweepEventDelegates.NewFdsResultAvailableDelegate NewFdsResultAvailable;

        [DispId(10)]
        event FrequencySweepEventDelegates.NewPdcResultAvailableDelegate NewPdcResultAvailable;

        #endregion
    }
}
