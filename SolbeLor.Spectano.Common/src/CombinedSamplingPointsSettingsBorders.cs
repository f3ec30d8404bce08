/*
 * Sets the limits for a combined sweep. Start and stop run from MinimumPdcFrequency up to kHz(5),
 * FDS and PDC points per decade are capped separately, and the switch into PDC mode must lie
 * between 0.00002 and 0.1.
 */
using ToolsExtensions = SolbeLor.Tools.Common.Helper.CommonExtensions;

namespace SolbeLor.Spectano.Common
{
    public class CombinedSamplingPointsSettingsBorders : SamplingPointsSettingsBordersBase
    {
        public override double MinimumStartFrequency => MaterialAnalyzerCommonDefinitions.MinimumPdcFrequency;
        public override double MaximumStartFrequency => ToolsExtensions.kHz(5);
        public override double MinimumStopFrequency => MaterialAnalyzerCommonDefinitions.MinimumPdcFrequency;
        public override double MaximumStopFrequency => ToolsExtensions.kHz(5);
        public override int MaximumFdsPointsPerDecade => 8;
        public override int MinimumFdsPointsPerDecade => 1;
        public override int MaximumPdcPointsPerDecade => 10;
        public override int MinimumPdcPointsPerDecade => 1;
        /// <summary>
        /// This equals the value assigned to MinimumPdcFrequency.
        /// </summary>
        public override double MinimumPdcSwitchFrequency => 0.00002;
        public override double MaximumPdcSwitchFrequency => 0.1;
    }
}
