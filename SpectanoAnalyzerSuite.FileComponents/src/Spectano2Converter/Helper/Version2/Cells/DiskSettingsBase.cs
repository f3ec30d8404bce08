/*
 * Abstract base for convertible version-2 disk electrode cell settings. It redeclares HasGuardRing
 * and IsCoated as settable abstract properties that hide the base members, and leaves Convert to
 * each subclass.
 */
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public abstract class DiskSettingsBase : TestCellSettingsBase, IConvertFile
    {
        #region Propertie(s)

        /// <summary>
        /// Get-only with no initializer, so it always returns the enum's default value.
        /// </summary>
        public override SampleThicknessType SampleThicknessType { get; }

        public new abstract bool HasGuardRing { get; set; }

        public new abstract bool IsCoated { get; set; }

        #endregion

        #region Methods

        public abstract SolbeLor.Tools.FileManagement.Interfaces.IFileContent Convert(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer file,
            object parameter = null);

        #endregion
    }
}
