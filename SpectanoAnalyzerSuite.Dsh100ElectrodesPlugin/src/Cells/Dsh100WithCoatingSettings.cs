namespace SpectanoAnalyzerSuite.Dsh100Electrodes.Cells
{
    using System;

    using System.ComponentModel.DataAnnotations;

    using SolbeLor.Tools.FileManagement.Interfaces;

    using SolbeLor.Tools.FileManagement;

    using ResourceLibrary;

    using TestCells.Common;
    using TestCells.Common.Enumerations;

    /// <summary>
    /// The dsh 100 with coating settings.
    /// </summary>
    
    public class Dsh100WithCoatingSettings : Dsh100Settings
    {
        /// <summary>
        /// Name of the file
        /// </summary>
        public static string FileName { get; } = "Dsh100WithCoatingSettings.xml";

        /// <summary>
        /// Gets a globally/test cell unique id.
        /// </summary>
        public override Guid Id { get; } = new Guid("D7D339CE-F042-4DB9-909C-9D516325918A");

        /// <summary>
        /// The name of the file (if set to abstract).
        /// </summary>
        public override string Name => FileName;

        /// <summary>
        /// Gets the sample thickness type of the test cell.
        /// </summary>
        /// <value>
        /// The type of the sample thickness.
        /// </value>
        public override SampleThicknessType SampleThicknessType { get; }

        /// <summary>
        /// The is coated indicator.
        /// </summary>
        private bool isCoated = true;

        /// <summary>
        /// The coating material.
        /// </summary>
        private string coatingMaterial;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is coated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is coated; otherwise, <c>false</c>.
        /// </value>
        public override bool IsCoated
        {
            get { return isCoated; }
            set
            {
                // When the value is unchanged, no change notification is raised.
                if (isCoated == value)
                {
                    return;
                }

                isCoated = value;
                OnPropertyChanged(nameof(IsCoated));
            }
        }

        /// <summary>
        /// The coating material.
        /// </summary>
        [TestCellSettingTextualParameter(nameof(CoatingMaterial), "CoatingMaterialShort", 10, false, DisplayCategories.Meta)]
        public string CoatingMaterial
        {
            get { return coatingMaterial; }
            set
            {
                // Uses an ordinal comparison, so strings that differ only in case still count as a
                // change.
                if (string.Equals(coatingMaterial, value, StringComparison.Ordinal))
                {
                    return;
                }

                coatingMaterial = value;
                OnPropertyChanged(nameof(CoatingMaterial));
            }
        }
    }
}
