/*
 * Supplies frequency sweep settings for combined measurements. FrequencySweepSettingsBase holds
 * all the behavior; this subclass only chooses which sampling point borders apply.
 */
using SolbeLor.Spectano.Common;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    public class CombinedFrequencySweepSettingsImplementation : FrequencySweepSettingsBase
    {
        internal CombinedFrequencySweepSettingsImplementation(MeasurementImplementation measurementImplementation) 
            : base(measurementImplementation)
        {
        }

        /// <summary>
        /// A new borders object is built on every read.
        /// </summary>
        protected override SamplingPointsSettingsBordersBase SamplingPointsSettings =>
            new CombinedSamplingPointsSettingsBorders();
    }
}
