/*
 * Abstract settings for coated disk cells with a guard ring in the version-2 layout. It adds an
 * electrode material and a mandatory guard gap, and it converts itself into the current
 * DiskWithGuardAndCoatingSettings file. Its TypeOne, TypeTwo and TypeThree subclasses only fix a
 * file name and an Id.
 */
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;
using System.ComponentModel.DataAnnotations;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public abstract class DiskCoatedWithGuardSettingsBase : DiskCoatedSettingsBase, IConvertFile
    {
        [TestCellSettingTextualParameter(@"ElectrodeMaterial", @"ElectrodeMaterialShort", 100, false, DisplayCategories.Inputs)]
        public string ElectrodeMaterial { get; set; }

        public override bool HasGuardRing { get; set; }

        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public virtual double? GuardGap { get; set; }

        /// <summary>
        /// Opens the test cell settings container and deletes the old file. The file name comes
        /// from parameter, or from this.Name when parameter is null; any non-string parameter fails
        /// the cast. It then gets or creates the new settings file and copies four values into it,
        /// with CoatingDiameter going into ElectrodeCoatingDiameter.
        /// </summary>
        public override IFileContent Convert(IFileContainer file, object parameter = null)
        {
            var f = TestCellSettingsBase.OpenContainer(file);
            var fileName = parameter == null ? this.Name : (string)parameter;
            f.Remove(fileName);
            var converted = f.GetOrCreateFile<DiskWithGuardAndCoatingSettings>();
            converted.ElectrodeMaterial = this.ElectrodeMaterial;
            converted.CoatingMaterial = this.CoatingMaterial;
            converted.GuardGap = this.GuardGap;
            converted.ElectrodeCoatingDiameter = this.CoatingDiameter;
            return converted;
        }
    }
}
