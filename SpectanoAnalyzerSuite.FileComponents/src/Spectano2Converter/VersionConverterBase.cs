/*
 * Base for the single-step version converters. Each subclass states its TargetFileVersion and
 * implements Convert. UpdateFileVersionInformation records the version the file first had, once,
 * and then stamps the target version.
 */
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter
{
    #region Using Directives

    using System;

    using  SolbeLor.Tools.FileManagement.Interfaces;

    using SpectanoAnalyzerSuite.Common.Settings;
    using SpectanoAnalyzerSuite.FileComponents.Interfaces;
    #endregion

    #region Public classes
    public abstract class VersionConverterBase : ISpectanoSptConverter
    {
        #region Public properties
        public abstract Version TargetFileVersion { get; }
        #endregion
        #region Public methods
        public abstract bool Convert(IFileContainer file);

        protected void UpdateFileVersionInformation(IFileContainer file)
        {
            var generalSettings = file.GetOrCreateFile<GeneralSettings>();
            // Only the first step of a chain sets this value, so a file converted from 1.0 through
            // 2.0 to 3.0 keeps "1.0" here. An empty version is recorded as "1.0".
            if (string.IsNullOrWhiteSpace(generalSettings.ConvertedFromFileVersion))
            {
                generalSettings.ConvertedFromFileVersion = string.IsNullOrWhiteSpace(generalSettings.FileVersion)
                                                               ? new Version(1, 0).ToString()
                                                               : generalSettings.FileVersion;

            }
                // FileVersion is always overwritten, so the next step in the chain sees this
                // step's target version.
                generalSettings.FileVersion = TargetFileVersion.ToString();
        }
        #endregion

    }
    #endregion
}
