/*
 * Dual COM interface for a live recorder. A client applies one of three output settings, reads the
 * running state, status and test cell data, listens to the result and status events, and stops it.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording
{
    [Guid("3151C977-C4E7-4FE2-A573-C36861B9C57D")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface Recorder
    {
        /// <summary>
        /// Each Apply method returns ApplyState, so a COM client learns the outcome from the return
        /// value.
        /// </summary>
        [DispId(1)]
        ApplyState ApplyContinuousWaveSettings(double frequency, double amplitude);

        [DispId(2)]
        ApplyState ApplyPolarizationCurrentSettings(double amplitude);

        [DispId(3)]
        ApplyState ApplyDepolarizationCurrentSettings();

        [DispId(4)]
        StopState StopRecording();

        /// <summary>
        /// Generic Task types cannot cross COM, so this twin stays .NET-only and COM clients call
        /// StopRecording instead.
        /// </summary>
        [ComVisible(false)]
        Task<StopState> StopRecordingAsync();

        [DispId(5)]
        bool IsRunning { get; }

        [DispId(6)]
        RecorderState CurrentRecorderStatus { get; }

        [DispId(7)]
        TestCell TestCell { get; }

        [DispId(8)]
        TestCellSample TestCellSample { get; }

        [DispId(9)]
        event RecorderEventDelegates.FdsResultAvailableDelegate FdsResultAvailable;

        [DispId(10)]
        event RecorderEventDelegates.PdcResultAvailableDelegate PdcResultAvailable;

        [DispId(11)]
        event RecorderEventDelegates.RecorderStatusChangedDelegate RecorderStatusChanged;
    }
}
