/*
 * Creates a new settings object for each requested sweep kind and returns the result of its
 * Configure call. Every object is built around the same measurement, so the most recent Configure
 * call that passes validation decides that measurement's sweep settings. Validation exceptions
 * from the settings classes reach the caller unchanged.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface {
    public class FrequencySweepSettingsFactory : FrequencySweepSettings {
        /// <summary>
        /// Passed to every settings object this factory creates; the factory itself does nothing
        /// else with it.
        /// </summary>
        private readonly MeasurementImplementation measurementImplementation;

        #region FrequencySweepSettings Members

        /// <summary>
        /// A list rejected by the new FDS settings object leaves the measurement's earlier settings
        /// in place, because registration follows validation.
        /// </summary>
        public CustomFdsFrequencySweepSettings ConfigureCustomFdsFrequencyRange(double[] customizedFrequencies) {
            return new FdsFrequencySweepSettingsImplementation(measurementImplementation).ConfigureCustomFdsFrequencyRange(customizedFrequencies);
        }

        public CustomPdcFrequencySweepSettings ConfigureCustomPdcFrequencyRange(double[] customizedFrequencies) {
            return new PdcFrequencySweepSettingsImplementation(measurementImplementation).ConfigureCustomPdcFrequencyRange(customizedFrequencies);
        }

        public CustomCombinedFrequencySweepSettings ConfigureCustomCombinedFrequencyRange(double[] customizedFrequencies, double pdcSwitchFrequency) {
            return new CombinedFrequencySweepSettingsImplementation(measurementImplementation).ConfigureCustomCombinedFrequencyRange(customizedFrequencies, pdcSwitchFrequency);
        }

        public FdsFrequencySweepSettings ConfigureFdsFrequencyRange(double startFrequency, double stopFrequency, int pointsPerDecade) {
            return new FdsFrequencySweepSettingsImplementation(measurementImplementation).ConfigureFdsFrequencyRange(startFrequency, stopFrequency, pointsPerDecade);
        }

        public PdcFrequencySweepSettings ConfigurePdcFrequencyRange(double startFrequency, double stopFrequency, int pointsPerDecade) {
            return new PdcFrequencySweepSettingsImplementation(measurementImplementation).ConfigurePdcFrequencyRange(startFrequency, stopFrequency, pointsPerDecade);
        }

        /// <summary>
        /// The argument order is PDC points before FDS points, the same order the base class's
        /// combined Configure method expects.
        /// </summary>
        public CombinedFrequencySweepSettings ConfigureCombinedFrequencyRange(double startFrequency, double stopFrequency, double pdcSwitchFrequency, int pdcPointsPerDecade, int fdsPointsPerDecade) {
            return new CombinedFrequencySweepSettingsImplementation(measurementImplementation).ConfigureCombinedFrequencyRange(startFrequency, stopFrequency, pdcSwitchFrequency, pdcPointsPerDecade, fdsPointsPerDecade);
        }

        /// <summary>
        /// The measurement given here is the one each configured settings object registers itself
        /// on.
        /// </summary>
        public FrequencySweepSettingsFactory(MeasurementImplementation measurementImplementation) {
            this.measurementImplementation = measurementImplementation;
        }
        #endregion

    }
}
