using System;
using System.ComponentModel.DataAnnotations;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     Contains settings for a coated disk with a guard-ring
    /// </summary>
    public class DiskWithGuardAndCoatingSettings : DiskSettings, IDiskWithGuardTestCellSettings
    {
        #region Overrides of DiskSettings
        /// <summary>
        ///     A filename that can be used to store these <see cref="ITestCellSettings" />
        /// </summary>
        public new static string FileName { get; } = "DiskWithGuardAndCoatingSettings.xml";

        /// <summary>
        ///     Gets the name of this <see cref="ITestCellSettings" />
        /// </summary>
        public override string Name => FileName;

        /// <summary>
        ///     Holds the information about the distance from the electrode to the outer guard-ring.
        /// </summary>
        [TestCellSettingNumericalParameter("GuardGap", "GuardGapShort", 0, 1000, 30, false, "m", DisplayCategories.Measurement)]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? GuardGap
        {
            // The gap is in the same unit as the diameter. Area adds it to the diameter, so the
            // cell reports no area while this is null.
            get => _guardGap;

            set
            {
                // object.Equals compares the nullable values, so null against null counts as equal
                // and raises no notification.
                if (Equals(_guardGap, value))
                {
                    return;
                }

                _guardGap = value;
                OnPropertyChanged(nameof(GuardGap));
            }
        }
        private double? _guardGap;

        /// <summary>
        ///     Indicates whether this Disk is has a guard-ring around the sample
        /// </summary>
        public override bool HasGuardRing { get; set; } = true;

        /// <summary>
        ///     Holds the information about the used coating-material.
        /// </summary>
        [TestCellSettingTextualParameter("CoatingMaterial", "CoatingMaterialShort", 10, false, DisplayCategories.Measurement)]
        public string CoatingMaterial
        {
            get => coatingMaterial;

            set
            {
                // Assigning an equal string, including null to null, does not raise a change.
                if (string.Equals(coatingMaterial, value))
                {
                    return;
                }

                coatingMaterial = value;
                OnPropertyChanged(nameof(CoatingMaterial));
            }
        }
        private string coatingMaterial;

        /// <summary>
        ///     Indicates whether the sample that gets measured is coated with a conductive material like
        ///     e.g. gold or platin
        /// </summary>
        public override bool IsCoated
        {
            // This overrides the base flag with its own field, which starts true so fresh settings
            // report coating.
            get => isCoated;

            set
            {
                if (isCoated == value)
                {
                    return;
                }

                isCoated = value;
                OnPropertyChanged(nameof(IsCoated));
            }
        }
        /// <summary>
        /// The default of true marks fresh or newly created settings as coated.
        /// </summary>
        private bool isCoated = true;

        /// <summary>
        ///     The unique id of the <see cref="ITestCellPlugin" /> this <see cref="ISampleSettings" /> belongs to
        /// </summary>
        public override Guid Id { get; } = new Guid("4CC461B7-8729-4428-BF3D-C1164A36161E");

        #endregion Overrides of DiskSettings
    }
}
