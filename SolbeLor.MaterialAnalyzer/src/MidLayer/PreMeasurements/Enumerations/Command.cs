/*
 * Lists the steps a pre-measurement sequence issues: waits, recordings, voltage output, copying,
 * resetting.
 */
namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations
{
    internal enum Command
    {
        Wait,
        RecordIdleCurrent,
        RecordPolCurrent,
        RecordTanDelta,
        RecordCapacitance,
        OutputPolVoltage,
        CopyResults,
        Reset,
        WaitForIdleMode,
    }
}
