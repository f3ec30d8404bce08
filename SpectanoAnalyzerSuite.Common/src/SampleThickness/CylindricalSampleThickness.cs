/*
 * Holds the thickness settings for a cylindrical sample as a nullable thickness and a nullable
 * thickness count, which starts at 1. Each setter raises a property-change notification only when
 * the value actually changes. Clone copies both values and the related test cell settings id into
 * a new instance.
 */
using System.ComponentModel.DataAnnotations;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.SampleThickness
{
    public class CylindricalSampleThickness : SampleThicknessBase
    {
        private double? _sampleThickness;

        [TestCellSettingNumericalParameter("SampleThickness", "SampleThicknessShort", 0.000000000000001, 1000, 1, false, "m", DisplayCategories.SampleThickness)]
        [CustomValidation(typeof(CylindricalSampleThickness), nameof(ValidateSampleThickness))]
        public override double? SampleThickness
        {
            get => _sampleThickness;
            set
            {
                // Equals compares the nullable values by value, so null equals null, and assigning
                // the current value again raises no notification.
                if (Equals(_sampleThickness, value))
                    return;
                _sampleThickness = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts at 1, so a new instance falls into the single-thickness count that the telemetry
        /// Metrics and Properties report.
        /// </summary>
        private double? _sampleThicknessCount = 1;

        public override double? SampleThicknessCount
        {
            get => _sampleThicknessCount;
            set
            {
                if (Equals(_sampleThicknessCount, value))
                    return;
                _sampleThicknessCount = value;
                OnPropertyChanged();
            }
        }

        public static ValidationResult ValidateSampleThickness(double? newValue, ValidationContext context)
        {
            return ValidationResult.Success;
        }

        /// <summary>
        /// SampleThicknessCount is copied with the thickness.
        /// </summary>
        public override SampleThicknessBase Clone() => new CylindricalSampleThickness { SampleThickness = SampleThickness, SampleThicknessCount = SampleThicknessCount, RelatedTestCellSettingsId = RelatedTestCellSettingsId };
    }
}
