namespace SpectanoAnalyzerSuite.Dsh100Electrodes.Cells
{
    using System;

    using SolbeLor.Tools.FileManagement.Interfaces;

    using SolbeLor.Tools.FileManagement;

    using TestCells.Common;
    using TestCells.Common.Enumerations;

    using System.ComponentModel.DataAnnotations;

    using ResourceLibrary;

    /// <summary>
    /// The dsh 100 settings.
    /// </summary>
    
    public class Dsh100Settings : TestCellSettingsBase, IDsh100Settings
    {
        /// <summary>
        /// Name of the file
        /// </summary>
        public static string FileName { get; } = "Dsh100Settings.xml";

        /// <summary>
        /// Gets a globally/test cell unique id.
        /// </summary>
        public override Guid Id { get; } = new Guid("E6F62683-64C5-4CCB-9BB5-A0672A0AD25C");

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
        /// The electrode material.
        /// </summary>
        private string electrodeMaterial;

        /// <summary>
        /// Gets or sets the electrode material.
        /// </summary>
        [TestCellSettingTextualParameter(nameof(ElectrodeMaterial), "ElectrodeMaterialShort", 100, false, DisplayCategories.Meta)]
        public string ElectrodeMaterial
        {
            get { return electrodeMaterial; }
            set
            {
                // Ordinal comparison, so a change in case alone still raises a notification.
                if (string.Equals(electrodeMaterial, value, StringComparison.Ordinal))
                {
                    return;
                }

                electrodeMaterial = value;
                OnPropertyChanged(nameof(ElectrodeMaterial));
            }
        }

        /// <summary>
        /// The electrode diameter.
        /// </summary>
        private double? electrodeCoatingDiameter = 0.049;

        /// <summary>
        /// Gets or sets the electrode coating diameter.
        /// </summary>
        [TestCellSettingNumericalParameter("ElectrodeCoatingDiameter", "ElectrodeCoatingDiameterShort", 0, 1000, 20, true, "m", DisplayCategories.Meta)]
        [Required(ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory), ErrorMessageResourceType = typeof(ErrorMessages))]
        public double? ElectrodeCoatingDiameter
        {
            get { return electrodeCoatingDiameter; }
            set
            {
                // object.Equals compares the boxed nullable values, so changing from null to null
                // or from a value to the same value raises no notification.
                if (Equals(electrodeCoatingDiameter, value))
                {
                    return;
                }

                electrodeCoatingDiameter = value;
                OnPropertyChanged(nameof(ElectrodeCoatingDiameter));
            }
        }

        /// <summary>
        /// The electrode gap.
        /// </summary>
        private double? guardGap = 0.001;

        /// <summary>
        /// Gets or sets the electrode gap.
        /// </summary>
        [TestCellSettingNumericalParameter("GuardGap", "GuardGapShort", 0, 1000, 30, true, "m", DisplayCategories.Meta)]
        [Required(ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory), ErrorMessageResourceType = typeof(ErrorMessages))]
        public double? GuardGap
        {
            get { return guardGap; }
            set
            {
                if (Equals(guardGap, value))
                {
                    return;
                }

                guardGap = value;
                OnPropertyChanged(nameof(GuardGap));
            }
        }

        /// <summary>
        /// The has guard ring indicator.
        /// </summary>
        private bool hasGuardRing = true;

        /// <summary>
        /// Gets or sets a value indicating whether this instance has guard ring.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has guard ring; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasGuardRing
        {
            get { return hasGuardRing; }
            set
            {
                if (hasGuardRing == value)
                {
                    return;
                }

                hasGuardRing = value;
                OnPropertyChanged(nameof(HasGuardRing));
            }
        }

        /// <summary>
        /// The is coated indicator.
        /// </summary>
        private bool isCoated;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is coated.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is coated; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsCoated
        {
            get { return isCoated; }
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
        /// The note.
        /// </summary>
        private string note = ControlLabels.TestCellTypeDsh100Information;

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        [TestCellSettingBottomInformation(nameof(Note), "NoteShort" , 200, null, "%URL%", "http://www.vendor-lab.example", "www.vendor-lab.example")]
        public string Note
        {
            get { return note; }
            set
            {
                if (string.Equals(note, value, StringComparison.Ordinal))
                {
                    return;
                }

                note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

    }
}
