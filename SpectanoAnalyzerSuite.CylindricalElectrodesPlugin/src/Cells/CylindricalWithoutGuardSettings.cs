/*
 * Holds the editable settings of the unguarded cylindrical cell: electrode material, both sample
 * diameters and electrode length, with no guard gap and no guard ring flag. Each setter raises a
 * property change only when the value differs. The diameter fields are Required and carry
 * CustomValidation attributes that point at the static validators of CylindricalWithGuardSettings.
 * Those validators read the instance through CylindicalSettingsBase, so the inner-below-outer
 * check applies here in the same way.
 */
namespace SpectanoAnalyzerSuite.CylindricalElectrodes.Cells
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using ResourceLibrary;
    using TestCells.Common;
    using TestCells.Common.Enumerations;

    public class CylindricalWithoutGuardSettings : CylindicalSettingsBase
    {
        /// <summary>
        /// Name returns this value, which differs from the guarded cell's settings file name.
        /// </summary>
        public static string FileName { get; } = @"CylindricalWithoutGuardSettings.xml";
        public override string Name => FileName;
        public override Guid Id { get; } = new Guid("48139178-40E0-4C84-95F8-EF91E02EF180");
        public override SampleThicknessType SampleThicknessType { get; } = SampleThicknessType.Cylindrical;


        private string _electrodeMaterial;

        [TestCellSettingTextualParameter("ElectrodeMaterial", "ElectrodeMaterialShort", 100, false, DisplayCategories.CylindricalElectrode)]
        public override string ElectrodeMaterial
        {
            get => _electrodeMaterial;
            set
            {
                // Case-sensitive ordinal check: only an exact match skips the notification.
                if (string.Equals(_electrodeMaterial, value, StringComparison.Ordinal)) return;

                _electrodeMaterial = value;
                OnPropertyChanged();
            }
        }

        private double? _innerSampleDiameter;

        /// <summary>
        /// The validator type is CylindricalWithGuardSettings, so the method named here is looked
        /// up on that class.
        /// </summary>
        [TestCellSettingNumericalParameter("InnerSampleDiameter", "InnerSampleDiameterShort", 0, 1000, 20, false, "m", DisplayCategories.CylindricalElectrode)]
        [CustomValidation(typeof(CylindricalWithGuardSettings), "ValidateInnerSampleDiameter")]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public override double? InnerSampleDiameter
        {
            get => _innerSampleDiameter;
            set
            {
                // Two nulls compare equal, so clearing an empty field again does not notify.
                if (_innerSampleDiameter == value) return;

                _innerSampleDiameter = value;
                OnPropertyChanged();
            }
        }

        public static ValidationResult ValidateInnerSampleDiameter(double? newValue, ValidationContext context)
        {
            // The source is InnerSampleDiameter and the counterpart is the outer one; the
            // comparison itself uses the instance's current values.
            return ValidateSampleDiameter(nameof(CylindricalWithoutGuardSettings.InnerSampleDiameter), nameof(OuterSampleDiameter), context.ObjectInstance as CylindicalSettingsBase);
        }

        private double? _outerSampleDiameter;

        [TestCellSettingNumericalParameter("OuterSampleDiameter", "OuterSampleDiameterShort", 0, 1000, 30, false, "m", DisplayCategories.CylindricalElectrode)]
        [CustomValidation(typeof(CylindricalWithGuardSettings), "ValidateOuterSampleDiameter")]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public override double? OuterSampleDiameter
        {
            get => _outerSampleDiameter;
            set
            {
                if (_outerSampleDiameter == value) return;

                _outerSampleDiameter = value;
                OnPropertyChanged();
            }
        }

        public static ValidationResult ValidateOuterSampleDiameter(double? newValue, ValidationContext context)
        {
            // Same check with the roles swapped, so a mismatch is reported on OuterSampleDiameter.
            return ValidateSampleDiameter(nameof(CylindricalWithoutGuardSettings.OuterSampleDiameter), nameof(InnerSampleDiameter), context.ObjectInstance as CylindicalSettingsBase);
        }

        private double? _electrodeLength;

        /// <summary>
        /// Supplies l in the capacitance; when it is null, the calculation returns null even if
        /// both diameters are set.
        /// </summary>
        [TestCellSettingNumericalParameter("ElectrodeLength", "ElectrodeLengthShort", 0, 1000, 40, false, "m", DisplayCategories.CylindricalElectrode)]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public override double? ElectrodeLength
        {
            get => _electrodeLength;
            set
            {
                if (_electrodeLength == value) return;

                _electrodeLength = value;
                OnPropertyChanged();
            }
        }
    }
}
