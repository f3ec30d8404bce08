/*
 * Shared base for version-2 disk electrode settings that carry a coating. It adds a coating
 * material, shown as a textual input, and a mandatory nullable coating diameter, and it sets the
 * coated flag to true by default.
 */
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;
using System.ComponentModel.DataAnnotations;
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2.Cells
{
    public abstract class DiskCoatedSettingsBase : DiskSettingsBase
    {
        [TestCellSettingTextualParameter(@"CoatingMaterial", @"CoatingMaterialShort", 10, false, DisplayCategories.Inputs)]
        public string CoatingMaterial { get; set; }

        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? CoatingDiameter { get; set; }

        public override bool IsCoated { get; set; } = true;
    }
}
