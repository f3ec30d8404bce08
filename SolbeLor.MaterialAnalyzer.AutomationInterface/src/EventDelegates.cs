/*
 * Declares the callback signatures for the automation events, grouped into static classes by what
 * raises them: pre-measurement checks, the device, the recorder and frequency sweeps. The COM
 * interfaces declare their events with these types, so changing a parameter list here changes what
 * every subscriber must accept.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    public static class PreMeasurementEventDelegates
    {
        public delegate void QualityCheckStateDelegate(string qualityCheckTask, QualityCheckState qualityCheckTaskState, int numberOfChecksToBePerformed);
        /// <summary>
        /// The threshold arrives together with the current value, so a subscriber can compare the
        /// two without querying the settings.
        /// </summary>
        public delegate void TimeDelayAndCurrentCheckerStateDelegate(PreMeasurementState preMeasurementState, double value, double valueThreshold , PreMeasurementDelayType type);
    }

    public static class DeviceEventDelegates
    {
        public delegate void DeviceStatusChangedDelegate(DeviceStatus deviceStatus);
        public delegate void RuntimeErrorDelegate(RuntimeError runtimeError);
    }

    public static class RecorderEventDelegates
    {
        public delegate void FdsResultAvailableDelegate(
            Interfaces.MeasurementModes.Recording.Results.RecorderFdsResult recorderFdsResult);

        public delegate void PdcResultAvailableDelegate(
            Interfaces.MeasurementModes.Recording.Results.RecorderPdcResult recorderPdcResult);

        public delegate void RecorderStatusChangedDelegate(RecorderState recorderStatus);
    }

    public static class FrequencySweepEventDelegates
    {
        public delegate void ExecutionProgressUpdateDelegate(ExecutionProgress executionProgress);

        /// <summary>
        /// Used by both FrequencySweepMeasurement and ReferenceMeasurement, so one handler
        /// signature serves both kinds of run.
        /// </summary>
        public delegate void NewFdsResultAvailableDelegate(double frequency,
            DataTypes.Complex complexCapacitance, DataTypes.Complex impedance, DataTypes.Complex admittance, DataTypes.Complex epsilonRelative, double tandDelta);

        public delegate void NewPdcResultAvailableDelegate(double frequency, double current,
            bool isPolarizationCurrent);
    }
}
