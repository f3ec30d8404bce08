/*
 * Shares the cylindrical sample geometry between the guarded and unguarded settings classes and
 * checks that the inner diameter stays below the outer one. Subclasses send their custom
 * validators for both diameters into ValidateSampleDiameter, which clears any earlier mismatch
 * error on both fields before it compares them.
 */
namespace SpectanoAnalyzerSuite.CylindricalElectrodes.Cells
{
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.CompilerServices;
    using SpectanoAnalyzerSuite.ResourceLibrary;
    using TestCells.Common;
    using TestCells.Common.Enumerations;

    public abstract class CylindicalSettingsBase : TestCellSettingsBase
    {
        public override SampleThicknessType SampleThicknessType { get; } = SampleThicknessType.Cylindrical;

        public abstract string ElectrodeMaterial { get; set; }
        public abstract double? InnerSampleDiameter { get; set; }
        public abstract double? OuterSampleDiameter { get; set; }
        public abstract double? ElectrodeLength { get; set; }

        public static ValidationResult ValidateSampleDiameter(string sourcePropertyDiameter, string counterpartPropertyDiameter, CylindicalSettingsBase testCellSettings)
        {
            //remove existing error for dictinct settings
            testCellSettings?.RemoveError(sourcePropertyDiameter, ErrorMessages.CylindricalTestCellMissmatch);
            // Clearing both names lets a correction made in one field drop the stale error still
            // shown on the other.
            testCellSettings?.RemoveError(counterpartPropertyDiameter, ErrorMessages.CylindricalTestCellMissmatch);

            //compare values to find mistakes according to dependent fields
            var innerDiameter = testCellSettings?.InnerSampleDiameter;
            var outerDiameter = testCellSettings?.OuterSampleDiameter;
            // Equal diameters also fail, so inner 0.03 with outer 0.03 returns the mismatch,
            // attached only to the source property; a null diameter or null settings gives
            // Success.
            if (innerDiameter >= outerDiameter && innerDiameter.HasValue && outerDiameter.HasValue)
            {
                return new ValidationResult(ErrorMessages.CylindricalTestCellMissmatch, new List<string>() { sourcePropertyDiameter });
            }

            return ValidationResult.Success;
        }
    }
}
