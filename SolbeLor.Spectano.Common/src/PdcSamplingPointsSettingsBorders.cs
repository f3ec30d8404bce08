/*
 * Sets the limits for a PDC-only sweep: start from MinimumPdcFrequency to 0.099, stop up to
 * MaxPdcStartFrequency (0.1), and 1 to 10 PDC points per decade. The switch frequency is left
 * unbounded.
 */
namespace SolbeLor.Spectano.Common
{
    public class PdcSamplingPointsSettingsBorders : SamplingPointsSettingsBordersBase
    {
        public override double MinimumStartFrequency => MaterialAnalyzerCommonDefinitions.MinimumPdcFrequency;
        public override double MaximumStartFrequency => 0.099;
        public override double MinimumStopFrequency => MaterialAnalyzerCommonDefinitions.MinimumPdcFrequency;
        public override double MaximumStopFrequency => MaterialAnalyzerCommonDefinitions.MaxPdcStartFrequency;
        public override double MinimumPdcSwitchFrequency => double.MinValue;
        public override double MaximumPdcSwitchFrequency => double.MaxValue;
        public override int MaximumPdcPointsPerDecade => 10;
        public override int MinimumPdcPointsPerDecade => 1;
    }
}
