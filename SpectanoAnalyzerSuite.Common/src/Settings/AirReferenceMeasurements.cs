/*
 * Holds the air-reference settings saved to AirReferenceSettings.xml, plus the two reference
 * measurements kept in the base class's measurement list. Persisted properties are the active
 * flag, the per-Guid material kinds and air-gap heights, and the two C0 values for other test
 * cells; the [XmlIgnore] properties carry the current selection, the test-cell kind and the enable
 * state. Every setter returns early when the value is unchanged and otherwise raises change
 * notification. The CustomValidation methods never fail validation themselves: they clear and
 * re-add errors on the instance, cross-checking each value against its paired field.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using System.Xml.Serialization;

using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.CommonGUI.Styling;

using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class AirReferenceMeasurements : AirReferenceMeasurementsBase
    {
        #region Properties

        /// <summary>
        /// Also returned by Name, so the file these settings are stored under is fixed here.
        /// </summary>
        public static string FileName { get; } = "AirReferenceSettings.xml";

        public override string Name => FileName;

        public bool ActiveAirReference
        {
            get => activeAirReference;
            set
            {
                if (activeAirReference == value)
                {
                    return;
                }

                activeAirReference = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only replacing the whole dictionary goes through this setter and raises this property's
        /// notification; edits to its entries do not.
        /// </summary>
        public ObservableDictionary<Guid, string> MaterialKinds
        {
            get => materialKinds;
            set
            {
                if (Equals(materialKinds, value))
                {
                    return;
                }

                materialKinds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable values allow a Guid key to be present without a height.
        /// </summary>
        public ObservableDictionary<Guid, double?> AirGapHeight1
        {
            get => airGapHeight1;
            set
            {
                if (Equals(airGapHeight1, value))
                {
                    return;
                }

                airGapHeight1 = value;
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<Guid, double?> AirGapHeight2
        {
            get => airGapHeight2;
            set
            {
                if (Equals(airGapHeight2, value))
                {
                    return;
                }

                airGapHeight2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Validation of either C0 value runs ValidateOtherReference, which re-checks both values
        /// together.
        /// </summary>
        [CustomValidation(typeof(AirReferenceMeasurements), nameof(ValidateOtherReference1))]
        public double? C0OtherReference1
        {
            get => c0OtherReference1;
            set
            {
                if (Nullable.Equals(c0OtherReference1, value))
                {
                    return;
                }

                c0OtherReference1 = value;
                OnPropertyChanged();
            }
        }

        [CustomValidation(typeof(AirReferenceMeasurements), nameof(ValidateOtherReference2))]
        public double? C0OtherReference2
        {
            get => c0OtherReference2;
            set
            {
                if (Nullable.Equals(c0OtherReference2, value))
                {
                    return;
                }

                c0OtherReference2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The [XmlIgnore] properties from here on are left out of the saved XML. After a load they
        /// keep their field initialisers: the four Enable flags are true, and the rest are null or
        /// false.
        /// </summary>
        [XmlIgnore]
        public bool EnableGeneralSettings
        {
            get => enableGeneralSettings;
            set
            {
                if (enableGeneralSettings == value)
                {
                    return;
                }

                enableGeneralSettings = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool EnableReferenceSettings1
        {
            get => enableReferenceSettings1;
            set
            {
                if (enableReferenceSettings1 == value)
                {
                    return;
                }

                enableReferenceSettings1 = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool EnableReferenceSettings2
        {
            get => enableReferenceSettings2;
            set
            {
                if (enableReferenceSettings2 == value)
                {
                    return;
                }

                enableReferenceSettings2 = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool EnableReferenceSettings
        {
            get => enableReferenceSettings;
            set
            {
                if (enableReferenceSettings == value)
                {
                    return;
                }

                enableReferenceSettings = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public string SelectedMaterialKind
        {
            get => selectedMaterialKind;
            set
            {
                if (string.Equals(selectedMaterialKind, value, StringComparison.Ordinal))
                {
                    return;
                }

                selectedMaterialKind = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Checked against SelectedAirGapHeight2; the check does nothing for cylindrical test
        /// cells.
        /// </summary>
        [XmlIgnore]
        [CustomValidation(typeof(AirReferenceMeasurements), nameof(ValidateAirGapHeight1))]
        public double? SelectedAirGapHeight1
        {
            get => selectedAirGapHeight1;
            set
            {
                if (Nullable.Equals(selectedAirGapHeight1, value))
                {
                    return;
                }

                selectedAirGapHeight1 = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        [CustomValidation(typeof(AirReferenceMeasurements), nameof(ValidateAirGapHeight2))]
        public double? SelectedAirGapHeight2
        {
            get => selectedAirGapHeight2;
            set
            {
                if (Nullable.Equals(selectedAirGapHeight2, value))
                {
                    return;
                }

                selectedAirGapHeight2 = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public double? SelectedVacuumCapacitance1
        {
            get => selectedVacuumCapacitance1;
            set
            {
                if (Nullable.Equals(selectedVacuumCapacitance1, value))
                {
                    return;
                }

                selectedVacuumCapacitance1 = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public double? SelectedVacuumCapacitance2
        {
            get => selectedVacuumCapacitance2;
            set
            {
                if (Nullable.Equals(selectedVacuumCapacitance2, value))
                {
                    return;
                }

                selectedVacuumCapacitance2 = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The validators read these flags: IsOthersTestCell switches the C0 checks on, and
        /// IsCylindricalTestCell switches the air-gap checks off.
        /// </summary>
        [XmlIgnore]
        public bool IsDiskTestCell
        {
            get => isDiskTestCell;
            set
            {
                if (isDiskTestCell == value)
                {
                    return;
                }

                isDiskTestCell = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool IsCylindricalTestCell
        {
            get => isCylindricalTestCell;
            set
            {
                if (isCylindricalTestCell == value)
                {
                    return;
                }

                isCylindricalTestCell = value;
                OnPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool IsOthersTestCell
        {
            get => isOthersTestCell;
            set
            {
                if (isOthersTestCell == value)
                {
                    return;
                }

                isOthersTestCell = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Builds the pair of line styles for the two reference traces. The second request passes
        /// the first style in a list, and InitializeMeasurements uses only the colours of the two
        /// styles.
        /// </summary>
        public static Tuple<LineStyle, LineStyle> CreateStyles()
        {
            var notStippledStyle = LineStyleGenerator.GetStyle<LineStyle>(SolbeLor.Tools.CommonGUI.Enumerations.LineStyleType.NotStippled, 1, true, true, null);
            var stippledStyle = LineStyleGenerator.GetStyle<LineStyle>(SolbeLor.Tools.CommonGUI.Enumerations.LineStyleType.NotStippled, 1, true, true, new System.Collections.Generic.List<LineStyle> { notStippledStyle });
            return new Tuple<LineStyle, LineStyle>(notStippledStyle, stippledStyle);
        }

        /// <summary>
        /// Resets the list to exactly two reference measurements. CleanUp first detaches the
        /// handlers and empties the list, so calling this again neither duplicates the measurements
        /// nor adds a second CollectionChanged subscription. Reference1 gets the first style's
        /// colour at position 1, and Reference2 gets the second style's colour at position 2.
        /// </summary>
        public void InitializeMeasurements()
        {
            CleanUp();

            // Creates a new list only if the property was null; otherwise the list emptied by
            // CleanUp is reused.
            if (Measurements == null)
            {
                Measurements = new ObservableCollection<Measurement>();
            }

            // Re-subscribes after CleanUp removed the handler. This has to happen before the adds
            // below so that the new items pass through the collection handler.
            Measurements.CollectionChanged += Measurements_CollectionChanged;

            var stylePair = CreateStyles();
            AddReferenceMeasurement(stylePair.Item1.Color, ControlLabels.Reference1, 1);
            AddReferenceMeasurement(stylePair.Item2.Color, ControlLabels.Reference2, 2);
        }

        public void ClearResults()
        {
            // ToList iterates over a copy, so ClearResults on a measurement cannot disturb the
            // enumeration. It throws if Measurements is null.
            Measurements.ToList().ForEach(m => m.ClearResults());
        }

        /// <summary>
        /// This signature is required by CustomValidation. newValue is ignored because the check
        /// reads both heights from the instance in the context.
        /// </summary>
        public static ValidationResult ValidateAirGapHeight1(double? newValue, ValidationContext context)
        {
            return ValidateAirGapHeight(context, nameof(SelectedAirGapHeight1));
        }

        public static ValidationResult ValidateAirGapHeight2(double? newValue, ValidationContext context)
        {
            return ValidateAirGapHeight(context, nameof(SelectedAirGapHeight2));
        }

        public static ValidationResult ValidateOtherReference1(double? newValue, ValidationContext context)
        {
            return ValidateOtherReference(context, nameof(C0OtherReference1));
        }

        public static ValidationResult ValidateOtherReference2(double? newValue, ValidationContext context)
        {
            return ValidateOtherReference(context, nameof(C0OtherReference2));
        }

        /// <summary>
        /// Returns Success in every case and records failures with AddError instead, so an error
        /// can be attached to a field other than the one being validated. Both C0 errors are
        /// removed first, which means editing one field can clear an outdated error on the other.
        /// </summary>
        private static ValidationResult ValidateOtherReference(ValidationContext context, string fieldName)
        {
            if (SpectanoApp.Current.GlobalDataManager == null)
            {
                return ValidationResult.Success;
            }

            if (!(context.ObjectInstance is AirReferenceMeasurements airReferenceMeasurements))
            {
                return ValidationResult.Success;
            }

            airReferenceMeasurements.RemoveError(nameof(C0OtherReference1));
            airReferenceMeasurements.RemoveError(nameof(C0OtherReference2));

            // Only other test cells are checked; for any other kind of test cell, both errors stay
            // cleared.
            if (!airReferenceMeasurements.IsOthersTestCell)
            {
                return ValidationResult.Success;
            }

            // When both values are empty, the mandatory error goes on C0OtherReference1, whichever
            // field triggered the check.
            if (airReferenceMeasurements.C0OtherReference1 == null && airReferenceMeasurements.C0OtherReference2 == null)
            {
                airReferenceMeasurements.AddError(nameof(C0OtherReference1), ResourceLibrary.ErrorMessages.FieldIsMandatory);
            }
            else
            {
                // Uses nullable Equals, so a value compared with null counts as different. For
                // example, 5.0 and 5.0 put the error on the field being validated, while 5.0 and
                // null pass.
                if (airReferenceMeasurements.C0OtherReference1.Equals(airReferenceMeasurements.C0OtherReference2))
                {
                    airReferenceMeasurements.AddError(fieldName, ResourceLibrary.ErrorMessages.ValueMustBeDifferentThanTheOtherOne);
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Returns before clearing any errors while the suites are not initialised or while the
        /// MeasurementsManager holds no measurements. In that state, errors already present on the
        /// heights stay as they were.
        /// </summary>
        private static ValidationResult ValidateAirGapHeight(ValidationContext context, string fieldName)
        {
            var globalDataManager = SpectanoApp.Current.GlobalDataManager;
            if (globalDataManager == null || !globalDataManager.IsSuitesInitialized)
            {
                return ValidationResult.Success;
            }

            if (!(context.ObjectInstance is AirReferenceMeasurements airReferenceMeasurements))
            {
                return ValidationResult.Success;
            }

            var measurements = globalDataManager.Get<DataManagement.MeasurementsManager>(true)?.Measurements?.MeasurementCollection;
            if (measurements == null || !measurements.Any())
            {
                return ValidationResult.Success;
            }

            airReferenceMeasurements.RemoveError(nameof(SelectedAirGapHeight1));
            airReferenceMeasurements.RemoveError(nameof(SelectedAirGapHeight2));
            ValidateAirGapHeight(fieldName, airReferenceMeasurements);

            return ValidationResult.Success;
        }

        /// <summary>
        /// Does nothing for cylindrical test cells, so the errors cleared by the caller stay
        /// cleared. Otherwise at least one height is mandatory, with that error placed on
        /// SelectedAirGapHeight1, and two equal heights are rejected. For example, 2.0 and 2.0 flag
        /// the field being validated, while 2.0 and null pass.
        /// </summary>
        private static void ValidateAirGapHeight(string fieldName, AirReferenceMeasurements airReferenceMeasurements)
        {
            if (airReferenceMeasurements.IsCylindricalTestCell)
            {
                return;
            }

            if (airReferenceMeasurements.SelectedAirGapHeight1 == null && airReferenceMeasurements.SelectedAirGapHeight2 == null)
            {
                airReferenceMeasurements.AddError(nameof(SelectedAirGapHeight1), ResourceLibrary.ErrorMessages.FieldIsMandatory);
            }
            else
            {
                if (airReferenceMeasurements.SelectedAirGapHeight1.Equals(airReferenceMeasurements.SelectedAirGapHeight2))
                {
                    airReferenceMeasurements.AddError(fieldName, ResourceLibrary.ErrorMessages.ValueMustBeDifferentThanTheOtherOne);
                }
            }
        }

        #endregion Methods

        #region Member Fields

        private bool activeAirReference;

        /// <summary>
        /// The dictionaries start empty, not null.
        /// </summary>
        private ObservableDictionary<Guid, string> materialKinds = new ObservableDictionary<Guid, string>();
        private ObservableDictionary<Guid, double?> airGapHeight1 = new ObservableDictionary<Guid, double?>();
        private ObservableDictionary<Guid, double?> airGapHeight2 = new ObservableDictionary<Guid, double?>();

        private double? c0OtherReference1, c0OtherReference2;

        private bool enableGeneralSettings = true, enableReferenceSettings1 = true, enableReferenceSettings2 = true, enableReferenceSettings = true;

        private string selectedMaterialKind;

        /// <summary>
        /// All four selections start as null, so a fresh object already fails the mandatory air-gap
        /// check once validation runs.
        /// </summary>
        private double? selectedAirGapHeight1, selectedAirGapHeight2, selectedVacuumCapacitance1, selectedVacuumCapacitance2;

        private bool isDiskTestCell, isCylindricalTestCell, isOthersTestCell;

        #endregion Member Fields
    }
}
