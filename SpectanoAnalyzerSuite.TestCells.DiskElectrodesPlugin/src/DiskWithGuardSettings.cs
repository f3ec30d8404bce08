using System;
using System.ComponentModel.DataAnnotations;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     Contains settings for a disk with a guard-ring
    /// </summary>
    public class DiskWithGuardSettings : DiskSettings, IDiskWithGuardTestCellSettings
    {
        /// <summary>
        ///     A filename that can be used to store these <see cref="ITestCellSettings" />
        /// </summary>
        public new static string FileName { get; } = "DiskWithGuardSettings.xml";

        /// <summary>
        ///     Gets the name of this <see cref="ITestCellSettings" />
        /// </summary>
        public override string Name => FileName;

        #region Overrides of DiskSettings

        /// <summary>
        /// Holds the information about the distance from the electrode to the outer guard-ring.
        /// </summary>
        [TestCellSettingNumericalParameter("GuardGap", "GuardGapShort", 0, 1000, 30, false, "m", DisplayCategories.Measurement)]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? GuardGap
        {
            // This is required for the guarded area and capacitance, which return null while it is
            // unset.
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
        ///     The unique id of the <see cref="ITestCellPlugin" /> this <see cref="ISampleSettings" /> belongs to
        /// </summary>
        public override Guid Id { get; } = new Guid("D72A238D-0A40-45C4-9F99-B0BA870D76C6");

        #endregion Overrides of DiskSettings
    }
}
