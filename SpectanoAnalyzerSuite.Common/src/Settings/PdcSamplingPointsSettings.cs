/*
 * Supplies the PDC-only variant of the sampling-point settings and mirrors the FDS variant. The
 * test mode is fixed to PdcOnly, InitializeDefaults either loads the base class's PdcOnly defaults
 * or blanks the values for customizing, and Borders feeds the base class's limit properties.
 */
namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class PdcSamplingPointsSettings : SamplingPointsSettingsBase
    {
        #region Overridden members of SamplingPointsSettingsBase

        public override SpectanoAnalyzerSuite.Common.Enumerations.TestMode TestMode
        {
            get { return SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly; }
        }

        public override void InitializeDefaults(bool customDefaults)
        {
            if (customDefaults)
            {
                InitializeValuesForCustomizing();
            }
            else
            {
                // In this mode the FDS density default is 0, and the PDC density of 10 per decade
                // is the one auto-calculation uses.
                StartFrequency = GetDefaultStartFrequency(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly);
                StopFrequency = GetDefaultStopFrequency(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly);
                PdcPointsPerDecade = GetDefaultPdcPointsPerDecade(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly);
                FdsPointsPerDecade = GetDefaultFdsPointsPerDecade(SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly);
            }
        }

        protected override SolbeLor.Spectano.Common.SamplingPointsSettingsBordersBase Borders
        {
            get { return new SolbeLor.Spectano.Common.PdcSamplingPointsSettingsBorders(); }
        }

        #endregion
    }
}
