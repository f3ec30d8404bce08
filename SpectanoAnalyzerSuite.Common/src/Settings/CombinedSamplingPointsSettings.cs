/*
 * Sampling-point settings for combined test mode. When customDefaults is set, InitializeDefaults
 * defers to InitializeValuesForCustomizing. Otherwise it fills the start and stop frequency and
 * the PDC and FDS points per decade from the combined-mode defaults. Borders returns a new
 * combined-mode borders object on every read.
 */
using SolbeLor.Spectano.Common;

using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class CombinedSamplingPointsSettings : SamplingPointsSettingsBase
    {
        public override TestMode TestMode => TestMode.Combined;

        public override void InitializeDefaults(bool customDefaults)
        {
            if (customDefaults)
            {
                InitializeValuesForCustomizing();
            }
            else
            {
                StartFrequency = GetDefaultStartFrequency(TestMode.Combined);
                StopFrequency = GetDefaultStopFrequency(TestMode.Combined);
                PdcPointsPerDecade = GetDefaultPdcPointsPerDecade(TestMode.Combined);
                FdsPointsPerDecade = GetDefaultFdsPointsPerDecade(TestMode.Combined);
            }
        }

        protected override SamplingPointsSettingsBordersBase Borders => new CombinedSamplingPointsSettingsBorders();
    }
}
