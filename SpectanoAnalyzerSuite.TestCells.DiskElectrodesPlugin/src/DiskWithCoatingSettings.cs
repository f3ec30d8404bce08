using System;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     Contains settings for a coated disk
    /// </summary>
    public class DiskWithCoatingSettings : DiskSettings
    {
        /// <summary>
        ///     A filename that can be used to store these <see cref="ITestCellSettings" />
        /// </summary>
        public new static string FileName { get; } = "DiskWithCoatingSettings.xml";

        /// <summary>
        ///     Gets the name of this <see cref="ITestCellSettings" />
        /// </summary>
        public override string Name => FileName;

        #region Overrides of DiskSettings

        /// <summary>
        ///     The unique id of the <see cref="ITestCellPlugin" /> this <see cref="ISampleSettings" /> belongs to
        /// </summary>
        public override Guid Id { get; } = new Guid("B9BB5F72-31CC-41AE-B76D-D45A137E4788");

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
                if (string.Equals(coatingMaterial, value)) return;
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
            // This overrides the base flag with its own field, which starts true so a new coated
            // settings object reports coating without being set.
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
        #endregion Overrides of DiskSettings
    }
}
