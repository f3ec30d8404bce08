/*
 * Supplies frequency sweep settings for FDS measurements. FrequencySweepSettingsBase does the
 * work; this subclass only selects FDS sampling point borders, built anew on each read.
 */
using SolbeLor.Spectano.Common;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    public class FdsFrequencySweepSettingsImplementation : FrequencySweepSettingsBase
    {
        internal FdsFrequencySweepSettingsImplementation(MeasurementImplementation measurementImplementation) 
            : base(measurementImplementation)
        {
        }

        protected override SamplingPointsSettingsBordersBase SamplingPointsSettings => new FdsSamplingPointsSettingsBorders();
    }
}
