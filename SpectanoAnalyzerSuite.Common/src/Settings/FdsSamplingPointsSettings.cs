/*
 * Supplies the FDS-only variant of the sampling-point settings. It fixes the test mode to FdsOnly
 * and either loads the base class's FdsOnly defaults or blanks the values for manual entry. It
 * also hands the base class the FDS limits object that backs its minimum and maximum properties.
 */
using SolbeLor.Spectano.Common;
using SpectanoAnalyzerSuite.Common.Helper;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class FdsSamplingPointsSettings : SamplingPointsSettingsBase
    {
        #region Overridden members of SamplingPointsSettingsBase

        public override SpectanoAnalyzerSuite.Common.Enumerations.TestMode TestMode
        {
            get { return SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly; }
        }

        public override void InitializeDefaults(bool customDefaults)
        {
            if (customDefaults)
            {
                InitializeValuesForCustomizing();
            }
            else
            {
                // With FdsOnly defaults PdcPointsPerDecade is 0, because auto-calculation in this
                // mode reads only FdsPointsPerDecade.
                StartFrequency = GetDefaultStartFrequency(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly);
                StopFrequency = GetDefaultStopFrequency(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly);
                PdcPointsPerDecade = GetDefaultPdcPointsPerDecade(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly);
                FdsPointsPerDecade = GetDefaultFdsPointsPerDecade(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly);
            }
        }

        protected override SamplingPointsSettingsBordersBase Borders
        {
            get { return new FdsSamplingPointsSettingsBorders(); }
        }

        #endregion
    }
}
