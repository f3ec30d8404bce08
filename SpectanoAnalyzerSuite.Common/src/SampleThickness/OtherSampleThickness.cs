using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.TestCells.Common;
using System.ComponentModel.DataAnnotations;
using ValidationResult = System.ComponentModel.DataAnnotations.ValidationResult;

namespace SpectanoAnalyzerSuite.Common.SampleThickness {
    /// <summary>
    /// Sample holding a single thickness value that is entered directly instead of being derived
    /// from positions.
    /// </summary>
    public class OtherSampleThickness : SampleThicknessBase {
        #region Static Fields

        private const double MinimumThickness = 0.000000000000001;
        private const double MaximumThickness = 1000; 

        #endregion Static Fields
        #region Fields

        private double? sampleThickness;
        /// <summary>
        /// Starts at 1, because one entered value counts as a single reading; the disk variant
        /// counts filled positions instead.
        /// </summary>
        private double? sampleThicknessCount = 1; 

        #endregion Fields

        #region Properties

        /// <summary>
        /// This method gets or sets the sample thickness.
        /// </summary>
        [TestCellSettingNumericalParameter("SampleThickness", "SampleThicknessShort", MinimumThickness, MaximumThickness, 1, false, "m", DisplayCategories.SampleThickness)]
        [CustomValidation(typeof(OtherSampleThickness), "ValidateSampleThickness")]
        public override double? SampleThickness {
            get => sampleThickness;
            set {
                if (sampleThickness == value) return;
                sampleThickness = value;

                OnPropertyChanged("SampleThickness");
            }
        }

        /// <summary>
        /// This property gets or sets the sample thickness count.
        /// </summary>
        /// <value>
        /// The sample thickness count.
        /// </value>
        public override double? SampleThicknessCount {
            get => sampleThicknessCount;
            set {
                if (sampleThicknessCount == value) return;
                sampleThicknessCount = value;

                OnPropertyChanged("SampleThicknessCount");
            }
        }

        #endregion Properties
        #region Methods

        /// <summary>
        /// This method validates the sample thickness.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="context">The context.</param>
        public static ValidationResult ValidateSampleThickness(double? newValue,
                                                                      System.ComponentModel.DataAnnotations.
                                                                          ValidationContext context) =>
            ValidationResult.Success;

        /// <summary>
        /// This method clones the other sample thickness.
        /// </summary>
        /// <returns>returns the clone.</returns>
        public override SampleThicknessBase Clone() {
            OtherSampleThickness clone = new OtherSampleThickness { SampleThickness = SampleThickness, SampleThicknessCount = SampleThicknessCount, RelatedTestCellSettingsId = RelatedTestCellSettingsId};
            // Initialize is called with this instance's manager so the clone is wired to the same
            // TestCellsManager as the source.
            clone.Initialize(TestCellsManager);
            return clone;
        }

        /// <summary>
        /// This method validates the custom attributes.
        /// </summary>
        public override void ValidateCustomAttributes() {
            ValidateSampleThickness(SampleThickness, new System.ComponentModel.DataAnnotations.ValidationContext(this));
        }

        #endregion Methods


    }


}
