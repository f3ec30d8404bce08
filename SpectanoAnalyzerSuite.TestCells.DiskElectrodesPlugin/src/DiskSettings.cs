using System;
using System.ComponentModel.DataAnnotations;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using SpectanoAnalyzerSuite.TestCells.Common.Enumerations;

namespace SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells
{
    /// <summary>
    ///     Contains settings for a Disk
    /// </summary>
    public class DiskSettings : TestCellSettingsBase
    {
        /// <summary>
        ///     A filename that can be used to store these <see cref="ITestCellSettings" />
        /// </summary>
        public new static string FileName { get; } = "DiskSettings.xml";

        /// <summary>
        ///     Gets the name of this <see cref="ITestCellSettings" />
        /// </summary>
        public override string Name => FileName;
        /// <summary>
        ///     The possibility to set the thickness of the sample
        /// </summary>
        public override SampleThicknessType SampleThicknessType { get; }

        #region Overrides of ITestCellSettings

        /// <summary>
        ///     The unique id of the <see cref="ITestCellPlugin" /> this <see cref="ISampleSettings" /> belongs to
        /// </summary>
        public override Guid Id { get; } = new Guid("D53558E8-4FF4-413D-8015-C18003BC3A4A");

        /// <summary>
        ///     Holds the information about the measured material of the electrode.
        /// </summary>
        [TestCellSettingTextualParameter("ElectrodeMaterial", "ElectrodeMaterialShort", 100, false, DisplayCategories.Measurement)]
        public string ElectrodeMaterial
        {
            // The setter returns early on an unchanged value, so change notification fires only on
            // a real change and listeners are not triggered again by repeated assignments.
            get => _electrodeMaterial;

            set
            {
                if (string.Equals(_electrodeMaterial, value))
                {
                    return;
                }

                _electrodeMaterial = value;
                OnPropertyChanged(nameof(ElectrodeMaterial));
            }
        }
        private string _electrodeMaterial;


        /// <summary>
        ///     The diameter of the full measurement-electrode-face including the coating, if present, in meters.
        /// </summary>
        [TestCellSettingNumericalParameter("ElectrodeCoatingDiameter", "ElectrodeCoatingDiameterShort", 0, 1000, 20, false, "m", DisplayCategories.Measurement)]
        [Required(ErrorMessageResourceType = typeof(ErrorMessages), ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? ElectrodeCoatingDiameter
        {
            // This is in meters and includes the coating. Area and the capacitance calculations
            // return null while it is unset.
            get => _electrodeCoatingDiameter;

            set
            {
                // object.Equals compares the boxed nullable values, so null against null counts as
                // equal and raises no notification.
                if (Equals(_electrodeCoatingDiameter, value))
                {
                    return;
                }

                _electrodeCoatingDiameter = value;
                OnPropertyChanged(nameof(ElectrodeCoatingDiameter));
            }
        }
        private double? _electrodeCoatingDiameter;

        /// <summary>
        ///     Indicates whether this Disk is has a guard-ring around the sample
        /// </summary>
        public virtual bool HasGuardRing
        {
            get => _hasGuardRing;

            set
            {
                // These flags are virtual so guard and coated settings can change the default
                // value without duplicating the notification logic.
                if (_hasGuardRing == value)
                {
                    return;
                }

                _hasGuardRing = value;
                OnPropertyChanged(nameof(HasGuardRing));
            }
        }
        private bool _hasGuardRing;

        /// <summary>
        ///     Indicates whether the sample that gets measured is coated with a conductive material like
        ///     e.g. gold or platin
        /// </summary>
        public virtual bool IsCoated
        {
            get => _isCoated;

            set
            {
                if (_isCoated == value)
                {
                    return;
                }

                _isCoated = value;
                OnPropertyChanged(nameof(IsCoated));
            }
        }
        private bool _isCoated;
        #endregion Overrides of ITestCellSettings
    }
}
