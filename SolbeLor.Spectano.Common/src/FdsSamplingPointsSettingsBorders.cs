/*
 * Sets the limits for an FDS-only sweep. Start and stop run from MinimumFdsOnlyFrequency, which
 * lies below the PDC minimum, up to kHz(5), with 1 to 8 points per decade.
 */
using ToolsExtensions = SolbeLor.Tools.Common.Helper.CommonExtensions;

namespace SolbeLor.Spectano.Common
{
    public class FdsSamplingPointsSettingsBorders : SamplingPointsSettingsBordersBase
    {
        public override double MinimumStartFrequency => MaterialAnalyzerCommonDefinitions.MinimumFdsOnlyFrequency;
        public override double MaximumStartFrequency => ToolsExtensions.kHz(5);
        public override double MinimumStopFrequency => MaterialAnalyzerCommonDefinitions.MinimumFdsOnlyFrequency;
        public override double MaximumStopFrequency => ToolsExtensions.kHz(5);
        public override int MaximumFdsPointsPerDecade => 8;
        public override int MinimumFdsPointsPerDecade => 1;
        /// <summary>
        /// MinValue and MaxValue leave the PDC switch frequency unbounded in this mode.
        /// </summary>
        public override double MinimumPdcSwitchFrequency => double.MinValue;
        public override double MaximumPdcSwitchFrequency => double.MaxValue;
    }
}
