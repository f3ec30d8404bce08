/*
 * Dual COM interface for one frequency sweep. A client reaches the range through
 * FrequencySweepSettings, the output through MeasurementSettings, the reference runs through
 * ReferenceMeasurements and the checks through PreMeasurement. It starts the sweep with
 * ExecuteMeasurement and reads Results and CorrectedResults. Each long-running operation comes as
 * a pair: a blocking method visible to COM and a Task-returning twin hidden from it. Progress and
 * per-point values are pushed through three events.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep
{
    [Guid("42731982-433E-4995-ABD5-293E03B0EE8A")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface FrequencySweepMeasurement
    {
        [DispId(1)]
        FrequencySweepSettings FrequencySweepSettings { get; }

        [DispId(2)]
        MeasurementSettings MeasurementSettings { get; }

        [DispId(3)]
        ExecutionState ExecuteMeasurement();

        /// <summary>
        /// Generic Task types cannot be marshalled to COM, so each async twin is marked
        /// ComVisible(false) and has no DispId.
        /// </summary>
        [ComVisible(false)]
        Task<ExecutionState> ExecuteMeasurementAsync();

        [DispId(4)]
        StopState StopMeasurement();

        [ComVisible(false)]
        Task<StopState> StopMeasurementAsync();

        [DispId(5)]
        ReferenceMeasurements ReferenceMeasurements { get; }

        [DispId(6)]
        bool IsCompleted { get; }

        [DispId(7)]
        Results Results { get; }

        /// <summary>
        /// Uses the same Results interface as the raw data, so corrected and uncorrected values are
        /// read through identical members.
        /// </summary>
        [DispId(8)]
        Results CorrectedResults { get; }

        [DispId(9)]
        TestCell TestCell { get; }

        [DispId(10)]
        TestCellSample TestCellSample { get; }

        [DispId(11)]
        PreMeasurement PreMeasurement { get; }

        /// <summary>
        /// DispIds jump from 11 to 13 here. Late-bound clients bind by these numbers, so the
        /// existing ones must keep their values.
        /// </summary>
        [DispId(13)]
        double EstimateMeasurementTime();

        [DispId(14)]
        UploadState UploadResultsFromDevice();

        [ComVisible(false)]
        Task<UploadState> UploadResultsFromDeviceAsync();

        [DispId(15)]
        ReconnectionState ReconnectMeasurementToDevice();

        [ComVisible(false)]
        Task<ReconnectionState> ReconnectMeasurementToDeviceAsync();

        #region EventHandler

        [DispId(16)]
        event FrequencySweepEventDelegates.ExecutionProgressUpdateDelegate ExecutionProgressUpdate;

        [DispId(17)]
        event FrequencySweepEventDelegates.NewFdsResultAvailableDelegate NewFdsResultAvailable;

        [DispId(18)]
        event FrequencySweepEventDelegates.NewPdcResultAvailableDelegate NewPdcResultAvailable;

        #endregion
    }
}
