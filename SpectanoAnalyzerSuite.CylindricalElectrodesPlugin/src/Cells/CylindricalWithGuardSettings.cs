/*
 * Holds the editable settings of the guarded cylindrical cell: electrode material, both sample
 * diameters, guard gap and electrode length, each raising a property change only when its value
 * actually changes. The parameter attributes describe how each field is shown and bounded, and
 * Required makes the numeric fields mandatory. The two diameter fields name static validators that
 * pass to the shared inner-below-outer check. GuardGap exists only here and supplies the l+g term
 * of the guarded formula.
 */
namespace SpectanoAnalyzerSuite.CylindricalElectrodes.Cells
{
    using System;
    using ResourceLibrary;
    using System.ComponentModel.DataAnnotations;
    using TestCells.Common;
    using TestCells.Common.Enumerations;

    public class CylindricalWithGuardSettings : CylindicalSettingsBase
    {
        public static string FileName { get; } = "CylindricalElectrodesWithGuardRingSettings.xml";
        public override string Name => FileName;
        public override Guid Id { get; } = new Guid("D0973994-4C45-4628-B1F8-A55FCC631FEF");
        public override SampleThicknessType SampleThicknessType { get; } = SampleThicknessType.Cylindrical;

        /// <summary>
        /// Starts true and carries no parameter attribute, unlike the fields below.
        /// </summary>
        private bool _hasGuardRing = true;
        public bool HasGuardRing
        {
            get => _hasGuardRing;
            set
            {
                if (_hasGuardRing == value) return;

                _hasGuardRing = value;
                OnPropertyChanged();
            }
        }


        private string _electrodeMaterial;

        [TestCellSettingTextualParameter("ElectrodeMaterial", "ElectrodeMaterialShort", 100, false, DisplayCategories.CylindricalElectrode)]
        public override string ElectrodeMaterial
        {
            get => _electrodeMaterial;
            set
            {
                // Ordinal comparison is case-sensitive, so changing Cu to cu still counts as a
                // change and raises a notification.
                if (string.Equals(_electrodeMaterial, value, StringComparison.Ordinal)) return;

                _electrodeMaterial = value;
                OnPropertyChanged();
            }
        }

        private double? _innerSampleDiameter;

        /// <summary>
        /// CustomValidation finds its method by the string name, so renaming
        /// ValidateInnerSampleDiameter without updating this text breaks the lookup.
        /// </summary>
        [TestCellSettingNumericalParameter("InnerSampleDiameter", "InnerSampleDiameterShort", 0, 1000, 20, false, "m", DisplayCategories.CylindricalElectrode)]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        [CustomValidation(typeof(CylindricalWithGuardSettings), "ValidateInnerSampleDiameter")]
        public override double? InnerSampleDiameter
        {
            get => _innerSampleDiameter;
            set
            {
                // Nullable equality treats two nulls as equal, so clearing a field that is already
                // empty sends no notification.
                if (_innerSampleDiameter == value) return;

                _innerSampleDiameter = value;
                OnPropertyChanged();
            }
        }

        public static ValidationResult ValidateInnerSampleDiameter(double? newValue, ValidationContext context)
        {
            // The check reads both diameters from the object instance, not from newValue; if the
            // instance is not a CylindicalSettingsBase, the cast gives null and the result is
            // Success.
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
            // Passing the outer name as the source puts a mismatch on the outer field when that
            // field is validated.
            return ValidateSampleDiameter(nameof(CylindricalWithoutGuardSettings.OuterSampleDiameter), nameof(InnerSampleDiameter), context.ObjectInstance as CylindicalSettingsBase);
        }

        /// <summary>
        /// Not part of the shared base; only the guarded cell reads it, as g in its capacitance.
        /// </summary>
        private double? _guardGap;

        [TestCellSettingNumericalParameter("GuardGap", "GuardGapShort", 0, 1000, 50, false, "m", DisplayCategories.CylindricalElectrode)]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? GuardGap
        {
            get => _guardGap;
            set
            {
                if (_guardGap == value) return;

                _guardGap = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Used as l in the capacitance; Required only flags a missing value, and a null length
        /// makes the calculation return null.
        /// </summary>
        private double? _electrodeLength;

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
