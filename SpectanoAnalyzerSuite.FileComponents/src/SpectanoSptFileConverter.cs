/*
 * Upgrades a file container by running the converter chain in order. Steps whose target version is
 * not above the file's starting version are skipped, and the run stops at the first step that
 * returns false.
 */
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using System.Collections.Generic;

namespace SpectanoAnalyzerSuite.FileComponents
{
    public static class SpectanoSptFileConverter
    {
        #region Static fields
        /// <summary>
        /// The steps are listed in ascending target version, because each one expects the output of
        /// the previous one.
        /// </summary>
        private static readonly List<ISpectanoSptConverter> ConverterChain = new List<ISpectanoSptConverter>
            {
                new Spectano2Converter.Version2Converter(),
                new Spectano2Converter.Version3Converter()
            };
        #endregion

        #region Public methods
        public static bool Convert(IFileContainer file)
        {
            var fileVersion = file.GetOrCreateFile<GeneralSettings>().FileVersion;
            if (string.IsNullOrEmpty(fileVersion))
            {
                // A file with no version recorded is treated as version 1.0, so every step runs.
                fileVersion = "1.0";
            }
            // A version string that is not well formed makes this constructor throw.
            var version = new System.Version(fileVersion);
            foreach (var converter in ConverterChain)
            {
                // The starting version is read once. For example, for a 2.0 file the 2.0 step is
                // skipped (2.0 <= 2.0) and the 3.0 step runs.
                if (converter.TargetFileVersion <= version)
                {
                    continue;
                }
                // Changes made by earlier steps stay in the container when a later step fails.
                if (!converter.Convert(file))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
    }
}
