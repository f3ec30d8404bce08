using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Xml.Serialization;
using SolbeLor.Spectano.Common;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Properties;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    /// <summary>
    /// Contains the settings that are specific for the current performed measurement <br/>
    /// This including temperature, the type of material or the sample thickness
    /// </summary>
    public class MeasurementSettings : FileContentBase, IDisposable, ICloneable<MeasurementSettings>
    {
        /// <summary>
        /// All sample thicknesses related to a test cell settings id
        /// </summary>
        private readonly Dictionary<Guid, SampleThicknessBase> sampleThicknesses =
            new Dictionary<Guid, SampleThicknessBase>();

        private readonly Dictionary<Guid, VacuumCapacitanceBase> vacuumCapacitances =
            new Dictionary<Guid, VacuumCapacitanceBase>();

        private bool disposed;
        private SweepSettings currentSweepSettings;
        private SampleThicknessBase sampleThickness;
        private VacuumCapacitanceBase vacuumCapacitance;
        private double? temperature;
        private double? humidity;
        private string materialKind;
        private string serialNumber;
        private double? outputVoltageDirectCurrent;
        private double? polarizationTime;
        /// <summary>
        /// Field initializers are the defaults both for a new instance and for XML loading.
        /// XmlSerializer creates the object with the parameterless constructor and leaves fields
        /// untouched when their elements are absent.
        /// </summary>
        private double? depolarizationTime = 10;
        private bool recordDepolarizationData = true;
        private double? outputVoltageAlternatingCurrent;
        private bool isNoiseSuppressionImproved;
        private bool checkForNoiseAndConnectivityProblems;
        private bool delayMeasurementStartCheckCurrent = true;
        private bool delayMeasurementStartCheckTime;

        private double? delayMeasurementStartCurrent = 1E-14;
        private double? delayMeasurementStartTime = 120;

        /// <summary>
        /// Read from application settings at construction and never serialized, so every new
        /// instance starts with the configured unit.
        /// </summary>
        private TemperatureUnit currentTemperatureUnit = Properties.Settings.Default.ConfigTemperatureUnit;

        /// <inheritdoc />
        public override string Name => FileName;

        /// <summary>
        ///  The file name of the settings file
        /// </summary>
        public static string FileName { get; } = "MeasurementSettings.xml";

        /// <summary>
        /// Gets or sets the temperature in Kelvin
        /// </summary>
        public double? Temperature
        {
            get => temperature;
            set
            {
                // Nullable Equals treats two nulls as equal, and double.Equals treats NaN as equal
                // to NaN, so setting either value again raises no notification.
                if (temperature.Equals(value))
                {
                    return;
                }

                temperature = value;

                // Celsius and Fahrenheit are computed from this field and store nothing
                // themselves, so their listeners must be notified here.
                OnPropertyChanged(nameof(TemperatureCelsius));
                OnPropertyChanged(nameof(TemperatureFahrenheit));
                OnPropertyChanged(nameof(Temperature));
            }
        }

        /// <summary>
        /// Gets or sets the humidity in percent
        /// </summary>
        public double? Humidity
        {
            get => humidity;
            set
            {
                if (humidity.Equals(value))
                {
                    return;
                }

                humidity = value;
                OnPropertyChanged(nameof(Humidity));
            }
        }

        /// <summary>
        /// Gets or sets the type of the measured material
        /// </summary>
        public string MaterialKind
        {
            get => materialKind;
            set
            {
                // The ordinal comparison is case-sensitive, so "Oil" after "oil" counts as a
                // change, while null after null does not.
                if (string.Equals(materialKind, value, StringComparison.Ordinal))
                {
                    return;
                }

                materialKind = value;
                OnPropertyChanged(nameof(MaterialKind));
            }
        }

        /// <summary>
        /// Gets or sets the serial number of the measured material sample
        /// </summary>
        public string SerialNumber
        {
            get => serialNumber;
            set
            {
                if (string.Equals(serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                serialNumber = value;
                OnPropertyChanged(nameof(SerialNumber));
            }
        }

        /// <summary>
        /// Gets or sets the voltage output on the sample during a PDC measurement
        /// </summary>
        [CustomValidation(typeof(MeasurementSettings), nameof(ValidateDirectCurrent))]
        public double? OutputVoltageDirectCurrent
        {
            get => outputVoltageDirectCurrent;
            set
            {
                if (outputVoltageDirectCurrent.Equals(value))
                {
                    return;
                }

                outputVoltageDirectCurrent = value;
                OnPropertyChanged(nameof(OutputVoltageDirectCurrent));
            }
        }

        /// <summary>
        /// Gets or sets the polarization time for the current sweep. This is set automatically only and no not need to be
        /// serialized
        /// </summary>
        [XmlIgnore]
        public double? PolarizationTime
        {
            get => polarizationTime;
            // Only Initialize sets this, from the sweep settings. It is not serialized, so a
            // loaded instance holds null until Initialize runs.
            private set
            {
                if (polarizationTime.Equals(value))
                {
                    return;
                }

                polarizationTime = value;
                OnPropertyChanged(nameof(PolarizationTime));
            }
        }

        /// <summary>
        /// Gets or sets the depolarization time for the pdc analysis (polarization current decay tests). Only necessary when
        /// performing relaxation measurements
        /// </summary>
        public double? DepolarizationTime
        {
            get => depolarizationTime;
            set
            {
                if (depolarizationTime.Equals(value))
                {
                    return;
                }

                depolarizationTime = value;
                OnPropertyChanged(nameof(DepolarizationTime));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the voltage and current until to the depolarization should be recorded
        /// </summary>
        public bool RecordDepolarizationData
        {
            get => recordDepolarizationData;
            set
            {
                if (recordDepolarizationData == value)
                {
                    return;
                }

                recordDepolarizationData = value;
                OnPropertyChanged(nameof(RecordDepolarizationData));
            }
        }

        /// <summary>
        /// Gets or sets the voltage output measured during a FDS measurement
        /// </summary>
        [CustomValidation(typeof(MeasurementSettings), nameof(ValidateAlternatingCurrent))]
        public double? OutputVoltageAlternatingCurrent
        {
            get => outputVoltageAlternatingCurrent;
            set
            {
                if (outputVoltageAlternatingCurrent.Equals(value))
                {
                    return;
                }

                outputVoltageAlternatingCurrent = value;
                OnPropertyChanged(nameof(OutputVoltageAlternatingCurrent));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an improved noise suppression will be performed (Recommended for low
        /// capacitive samples) or not
        /// </summary>
        public bool IsNoiseSuppressionImproved
        {
            get => isNoiseSuppressionImproved;
            set
            {
                if (isNoiseSuppressionImproved == value)
                {
                    return;
                }

                isNoiseSuppressionImproved = value;
                OnPropertyChanged(nameof(IsNoiseSuppressionImproved));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the measurement will be checked for noise and connectivity issues
        /// Recommended, but might increase the measurement time
        /// </summary>
        public bool CheckForNoiseAndConnectivityProblems
        {
            get => checkForNoiseAndConnectivityProblems;
            set
            {
                if (checkForNoiseAndConnectivityProblems == value)
                {
                    return;
                }

                checkForNoiseAndConnectivityProblems = value;
                OnPropertyChanged(nameof(CheckForNoiseAndConnectivityProblems));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current sweep should delay the measurement start
        /// </summary>
        public bool DelayMeasurementStartCheckCurrent
        {
            get => delayMeasurementStartCheckCurrent;
            set
            {
                if (delayMeasurementStartCheckCurrent == value)
                {
                    return;
                }

                delayMeasurementStartCheckCurrent = value;
                // CheckPreMeasurementCurrent is derived from this flag, so it is notified as well.
                OnPropertyChanged(nameof(CheckPreMeasurementCurrent));
                OnPropertyChanged(nameof(DelayMeasurementStartCheckCurrent));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the time sweep should delay the measurement start
        /// </summary>
        public bool DelayMeasurementStartCheckTime
        {
            get => delayMeasurementStartCheckTime;
            set
            {
                if (delayMeasurementStartCheckTime == value)
                {
                    return;
                }

                delayMeasurementStartCheckTime = value;
                // CheckPreMeasurementTime is derived from this flag, so it is notified as well.
                OnPropertyChanged(nameof(CheckPreMeasurementTime));
                OnPropertyChanged(nameof(DelayMeasurementStartCheckTime));
            }
        }

        /// <summary>
        /// Gets or sets the threshold value of the DC-current to check before starting the measurement. This setting is only
        /// active in PDC mode and will be ignored otherwise
        /// </summary>
        public double? DelayMeasurementStartCurrent
        {
            get => delayMeasurementStartCurrent;
            set
            {
                if (delayMeasurementStartCurrent.Equals(value))
                {
                    return;
                }

                delayMeasurementStartCurrent = value;
                OnPropertyChanged(nameof(DelayMeasurementStartCurrent));
            }
        }

        /// <summary>
        /// Gets or sets the delayed measurement start time. If the method start the measurement automatically and not manual
        /// it will start after the defined time.
        /// </summary>
        public double? DelayMeasurementStartTime
        {
            get => delayMeasurementStartTime;
            set
            {
                if (delayMeasurementStartTime.Equals(value))
                {
                    return;
                }

                delayMeasurementStartTime = value;
                OnPropertyChanged(nameof(DelayMeasurementStartTime));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the UI should be set to the delayed measurement start function. This is only true
        /// if <see cref="DelayMeasurementStartCheckCurrent" /> is true and the current test mode is set to PDC only
        /// </summary>
        [XmlIgnore]
        public bool CheckPreMeasurementCurrent => DelayMeasurementStartCheckCurrent && currentSweepSettings?.IsPdc == true;

        /// <summary>
        /// Gets a value indicating whether the UI should be set to the delayed measurement start function. This is only true
        /// if <see cref="DelayMeasurementStartCheckTime" /> is true and the current test mode is set to PDC only
        /// </summary>
        [XmlIgnore]
        public bool CheckPreMeasurementTime => DelayMeasurementStartCheckTime && currentSweepSettings?.IsPdc == true;

        /// <summary>
        /// Gets or sets the current temperature unit
        /// </summary>
        [XmlIgnore]
        public TemperatureUnit CurrentTemperatureUnit
        {
            get => currentTemperatureUnit;
            set
            {
                if (currentTemperatureUnit == value)
                {
                    return;
                }

                currentTemperatureUnit = value;
                OnPropertyChanged(nameof(CurrentTemperatureUnit));
            }
        }

        /// <summary>
        /// Gets or sets the temperature in celsius
        /// </summary>
        [XmlIgnore]
        public double? TemperatureCelsius
        {
            get => Temperature.KelvinToCelsius();
            set
            {
                // Compares in Celsius, then stores Kelvin through Temperature, which notifies all
                // three temperature properties before the line below runs.
                if (TemperatureCelsius.Equals(value))
                {
                    return;
                }

                Temperature = value.CelsiusToKelvin();
                OnPropertyChanged(nameof(TemperatureCelsius));
            }
        }

        /// <summary>
        /// Gets or sets the temperature in fahrenheit
        /// </summary>
        [XmlIgnore]
        public double? TemperatureFahrenheit
        {
            get => Temperature.KelvinToFahrenheit();
            set
            {
                if (TemperatureFahrenheit.Equals(value))
                {
                    return;
                }

                Temperature = value.FahrenheitToKelvin();
                OnPropertyChanged(nameof(TemperatureFahrenheit));
            }
        }


        /// <summary>
        /// Gets the minimum temperature in kelvin
        /// </summary>
        [XmlIgnore]
        public double MinimumTemperature => (-273.15).CelsiusToKelvin();

        /// <summary>
        /// Gets the maximum temperature in kelvin
        /// </summary>
        [XmlIgnore]
        public double MaximumTemperature =>
            CommonDefinitions.MaximumTemperatureInCelsius.CelsiusToKelvin();


        /// <summary>
        /// Gets the temperature increment in °C
        /// </summary>
        [XmlIgnore]
        public double TemperatureIncrementCelsius => CommonDefinitions.TemperatureIncrementInCelsius;

        /// <summary>
        /// Gets the temperature increment in °F
        /// </summary>
        [XmlIgnore]
        public double TemperatureIncrementFahrenheit => CommonDefinitions.TemperatureIncrementInFahrenheit;

        /// <summary>
        /// Minimum current to reach before the measurement is started
        /// </summary>
        [XmlIgnore]
        public double MinimumDelayMeasurementStartCurrent =>
            MaterialAnalyzerCommonDefinitions.MinimumDelayMeasurementStartCurrent;

        /// <summary>
        /// Maximum current to reach before the measurement is started
        /// </summary>
        [XmlIgnore]
        public double MaximumDelayMeasurementStartCurrent =>
            MaterialAnalyzerCommonDefinitions.MaximumDelayMeasurementStartCurrent;

        /// <summary>
        /// Minimum time to wait before the measurement is started
        /// </summary>
        [XmlIgnore]
        public double MinimumDelayMeasurementStartTime =>
            MaterialAnalyzerCommonDefinitions.MinimumDelayMeasurementStartTime;

        /// <summary>
        /// Maximum time to wait before the measurement is started
        /// </summary>
        [XmlIgnore]
        public double MaximumDelayMeasurementStartTime =>
            MaterialAnalyzerCommonDefinitions.MaximumDelayMeasurementStartTime;

        /// <summary>
        /// Gets or sets the sample thickness
        /// </summary>
        public SampleThicknessBase SampleThickness
        {
            get => sampleThickness;
            set
            {
                if (Equals(sampleThickness, value))
                {
                    return;
                }

                // Passes Property_PropertyChanged so that changes inside the sub-settings are
                // forwarded; Dispose makes the same call with null.
                this.UpdateProperty(value, ref sampleThickness, Property_PropertyChanged);
                OnPropertyChanged(nameof(SampleThickness));
            }
        }

        /// <summary>
        /// Gets or sets the vacuum capacitance
        /// </summary>
        public VacuumCapacitanceBase VacuumCapacitance
        {
            get => vacuumCapacitance;
            set
            {
                if (Equals(vacuumCapacitance, value))
                {
                    return;
                }

                this.UpdateProperty(value, ref vacuumCapacitance, Property_PropertyChanged);
                OnPropertyChanged(nameof(VacuumCapacitance));
            }
        }


        /// <summary>
        /// Validation of the output voltage for DC current
        /// </summary>
        /// <param name="newValue">The new output voltage value</param>
        /// <param name="context">The validation context</param>
        /// <returns>A validation result</returns>
        public static ValidationResult ValidateDirectCurrent(double? newValue, ValidationContext context)
        {
            // Called through CustomValidationAttribute. newValue is ignored and the stored
            // property is checked instead. An object of another type passes.
            if (!(context.ObjectInstance is MeasurementSettings measurementSettings))
            {
                return ValidationResult.Success;
            }

            // The DC voltage is required in PdcOnly and Combined mode. A null currentSweepSettings
            // makes both comparisons false, so nothing is required before Initialize.
            if (measurementSettings.currentSweepSettings?.TestMode == TestMode.Combined ||
                measurementSettings.currentSweepSettings?.TestMode == TestMode.PdcOnly)
            {
                if (!measurementSettings.OutputVoltageDirectCurrent.HasValue)
                {
                    // The member name list attaches the error to the OutputVoltageDirectCurrent
                    // field.
                    return new ValidationResult(ErrorMessages.FieldIsMandatory,
                        new List<string> {nameof(OutputVoltageDirectCurrent)});
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Validation of the output voltage for AC current
        /// </summary>
        /// <param name="newValue">The new output voltage value</param>
        /// <param name="context">The validation context</param>
        /// <returns>A validation result</returns>
        public static ValidationResult ValidateAlternatingCurrent(double? newValue, ValidationContext context)
        {
            if (!(context.ObjectInstance is MeasurementSettings measurementSettings))
            {
                return ValidationResult.Success;
            }

            // The AC voltage is required in FdsOnly and Combined mode, so Combined mode needs both
            // voltages.
            if (measurementSettings.currentSweepSettings?.TestMode == TestMode.Combined ||
                measurementSettings.currentSweepSettings?.TestMode == TestMode.FdsOnly)
            {
                if (!measurementSettings.OutputVoltageAlternatingCurrent.HasValue)
                {
                    return new ValidationResult(ErrorMessages.FieldIsMandatory,
                        new List<string> {nameof(OutputVoltageAlternatingCurrent)});
                }
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Initializes all settings becomes essential with the given sweep and test cell settings
        /// </summary>
        /// <param name="sweepSettings">The sweep settings</param>
        /// <param name="testCellSettings">The test cell settings object</param>
        /// <param name="file">The file where these settings object will be serialized to</param>
        /// <param name="testCellsManager"> The test cells manager</param>
        public void Initialize(SweepSettings sweepSettings, ITestCellSettings testCellSettings, IFileContainer file,
            TestCellsManager testCellsManager)
        {
            // Sample thickness and vacuum capacitance are chosen per test cell. If
            // testCellSettings is null, both are left as they are.
            InitializeSampleThickness(testCellSettings, testCellsManager);
            InitializeVacuumCapacitance(testCellSettings, testCellsManager);
            // Until this runs, currentSweepSettings is null. In that state both
            // CheckPreMeasurement properties are false and neither output voltage is required.
            currentSweepSettings = sweepSettings;

            // polarization time
            PolarizationTime =
                sweepSettings.Convert(0.0, false, false).MeasurementSetup.SweepSettings.PolarizationTime;
        }

        /// <inheritdoc />
        public override void Validate()
        {
            // Null sub-settings are skipped. Both are also validated at the end of Initialize.
            base.Validate();
            SampleThickness?.Validate();
            VacuumCapacitance?.Validate();
        }

        /// <inheritdoc />
        public MeasurementSettings Clone()
        {
            // Temperature, TemperatureFahrenheit and TemperatureCelsius all write the same Kelvin
            // field, so the last assignment decides the value. Once Temperature is copied, the two
            // derived setters compare against values computed from it and return early when they
            // match.
            var clone = new MeasurementSettings
            {
                CheckForNoiseAndConnectivityProblems = CheckForNoiseAndConnectivityProblems,
                CurrentTemperatureUnit = CurrentTemperatureUnit,
                DelayMeasurementStartCheckCurrent = DelayMeasurementStartCheckCurrent,
                DelayMeasurementStartCheckTime = DelayMeasurementStartCheckTime,
                DelayMeasurementStartCurrent = DelayMeasurementStartCurrent,
                DelayMeasurementStartTime = DelayMeasurementStartTime,
                DepolarizationTime = DepolarizationTime,
                Humidity = Humidity,
                IsNoiseSuppressionImproved = IsNoiseSuppressionImproved,
                MaterialKind = MaterialKind,
                OutputVoltageAlternatingCurrent = OutputVoltageAlternatingCurrent,
                OutputVoltageDirectCurrent = OutputVoltageDirectCurrent,
                RecordDepolarizationData = RecordDepolarizationData,
                SerialNumber = SerialNumber,
                Temperature = Temperature,
                TemperatureFahrenheit = TemperatureFahrenheit,
                TemperatureCelsius = TemperatureCelsius
            };
            // Called on the clone, so the clone's own dictionary is cleared and refilled with
            // copies of this instance's entries, and the copy matching the current selection
            // becomes the clone's SampleThickness. If this instance has no entries yet, the
            // selected item is first added to this instance's dictionary, so cloning can also
            // change the source.
            clone.SampleThickness =
                clone.CloneSampleThicknesses(sampleThicknesses, this.SampleThickness);
            clone.VacuumCapacitance =
                clone.CloneVacuumCapacitance(vacuumCapacitances, this.VacuumCapacitance);
            // The sweep settings object is shared, not copied, so CheckPreMeasurementCurrent,
            // CheckPreMeasurementTime and the voltage validation of the clone read this same
            // object. PolarizationTime is not copied and stays null until Initialize is called on
            // the clone.
            clone.currentSweepSettings = currentSweepSettings;


            return clone;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clones the specific vacuum capacitance
        /// </summary>
        /// <param name="vacuumCapacitanceToBeCloned">The object(s) that contains all vacuum capacitances</param>
        /// <param name="selectedVacuumCapacitance">The selected vacuum capacitance</param>
        /// <returns>The current</returns>
        protected VacuumCapacitanceBase CloneVacuumCapacitance(IDictionary<Guid, VacuumCapacitanceBase>
                vacuumCapacitanceToBeCloned,
            VacuumCapacitanceBase selectedVacuumCapacitance)
        {
            // Same rules as CloneSampleThicknesses: this dictionary is cleared and refilled, an
            // empty source gets the selected item added to it, and the copy of the selected object
            // is returned, else the last copy of the selected type, or null.
            VacuumCapacitanceBase selected = null;
            var exactMatch = false;
            vacuumCapacitances.Clear();

            if (!vacuumCapacitanceToBeCloned.Any() && selectedVacuumCapacitance != null)
            {
                vacuumCapacitanceToBeCloned.Add(selectedVacuumCapacitance.RelatedTestCellSettingsId,
                    selectedVacuumCapacitance);
            }

            // ToList takes a snapshot so that List.ForEach can be used; the lambda only reads the
            // source.
            vacuumCapacitanceToBeCloned.ToList().ForEach(keyType =>
            {
                var clone = keyType.Value.Clone();

                if (selectedVacuumCapacitance != null && ReferenceEquals(keyType.Value, selectedVacuumCapacitance))
                {
                    selected = clone;
                    exactMatch = true;
                }
                else if (!exactMatch && selectedVacuumCapacitance != null && clone.GetType() == selectedVacuumCapacitance.GetType())
                {
                    selected = clone;
                }

                vacuumCapacitances.Add(keyType.Key, clone);
            });

            return selected;
        }

        /// <summary>
        /// Clones the specific sample thickness
        /// </summary>
        /// <param name="sampleThicknessesToBeCloned">The object(s) that contains all sample thicknesses</param>
        /// <param name="selectedSampleThickness">The selected sample</param>
        /// <returns>The current</returns>
        protected SampleThicknessBase CloneSampleThicknesses(IDictionary<Guid, SampleThicknessBase>
                sampleThicknessesToBeCloned,
            SampleThicknessBase selectedSampleThickness)
        {
            // Fills this instance's dictionary with copies of every entry of the given one. The
            // keys come from a dictionary, so Add never meets a duplicate. The returned item is
            // the copy of the selected object itself if the source holds it, otherwise the last
            // copy whose runtime type equals that of the selected item. With no selection or no
            // type match it is null.
            SampleThicknessBase selected = null;
            var exactMatch = false;
            sampleThicknesses.Clear();

            // With an empty source and a selection, the selection is inserted into the caller's
            // dictionary under its test cell id, so at least that one item gets copied.
            if (!sampleThicknessesToBeCloned.Any() && selectedSampleThickness != null)
            {
                sampleThicknessesToBeCloned.Add(selectedSampleThickness.RelatedTestCellSettingsId,
                    selectedSampleThickness);
            }

            sampleThicknessesToBeCloned.ToList().ForEach(keyType =>
            {
                // A null entry is stored as null and can never become the selection.
                var clone = keyType.Value?.Clone();

                if (selectedSampleThickness != null && ReferenceEquals(keyType.Value, selectedSampleThickness))
                {
                    selected = clone;
                    exactMatch = true;
                }
                else if (!exactMatch && selectedSampleThickness != null && clone != null && clone.GetType() == selectedSampleThickness.GetType())
                {
                    selected = clone;
                }

                sampleThicknesses.Add(keyType.Key, clone);
            });

            return selected;
        }

        /// <summary>
        /// Cleans up the unmanaged recourses or dispose managed recourses
        /// </summary>
        /// <param name="disposing">If false unmanaged recourses are cleared and if true also managed recourses are cleared</param>
        protected virtual void Dispose(bool disposing)
        {
            // The flag is set before releasing anything, so a second Dispose call returns at once.
            // Only the selected sample thickness and vacuum capacitance are released; the
            // dictionaries keep their entries.
            if (disposed)
            {
                return;
            }

            disposed = true;

            if (disposing)
            {
                // Uses the same UpdateProperty call and handler as the setters, with null, so the
                // sub-settings are released the same way they were attached.
                this.UpdateProperty<SampleThicknessBase>(null, ref sampleThickness, Property_PropertyChanged);
                this.UpdateProperty<VacuumCapacitanceBase>(null, ref vacuumCapacitance, Property_PropertyChanged);
            }
        }

        /// <summary>
        /// Called when the sub settings are changing
        /// </summary>
        /// <param name="sender">The object that raise this event</param>
        /// <param name="e">The event arguments</param>
        private void Property_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Re-raises a nested property name with the sub-settings object as sender, so
            // listeners of this object see changes inside SampleThickness and VacuumCapacitance.
            OnPropertyChanged(sender, e.PropertyName);
        }

        /// <summary>
        /// Initialized the sample thicknesses
        /// </summary>
        /// <param name="testCellSettings">The current test cell settings</param>
        /// <param name="testCellsManage">The test cellls manager</param>
        private void InitializeSampleThickness(ITestCellSettings testCellSettings, TestCellsManager testCellsManage)
        {
            // A null test cell leaves both the dictionary and the current SampleThickness
            // untouched and skips validation.
            if (testCellSettings == null)
            {
                return;
            }

            // Only the selected instance is written to XML, because the dictionary is a private
            // field that XmlSerializer skips. Keeping a loaded or previously selected instance
            // under its own test cell id means switching back to that cell returns it. An id of
            // Guid.Empty ties it to no cell, so it is not stored.
            if (SampleThickness != null &&
                SampleThickness.RelatedTestCellSettingsId != Guid.Empty)
            {
                sampleThicknesses.AddIfNotExists(SampleThickness.RelatedTestCellSettingsId, SampleThickness);
            }

            // The factory runs only when the current cell has no entry, so a cell keeps the same
            // instance, and its edits, across repeated Initialize calls.
            if (!sampleThicknesses.ContainsKey(testCellSettings.Id))
            {
                sampleThicknesses.AddIfNotExists(testCellSettings.Id,
                    () => (testCellSettings as TestCellSettingsBase).CreateSampleThickness(testCellsManage));
            }

            // The current cell's entry becomes the selection, and going through the setter raises
            // the SampleThickness change.
            if (SampleThickness != sampleThicknesses[testCellSettings.Id])
            {
                SampleThickness = sampleThicknesses[testCellSettings.Id];
            }

            SampleThickness?.Validate();
        }

        /// <summary>
        /// Initialized the vacuum capacitances
        /// </summary>
        /// <param name="testCellSettings">The current test cell settings</param>
        /// <param name="testCellManager">The test cellls manager</param>
        private void InitializeVacuumCapacitance(ITestCellSettings testCellSettings, TestCellsManager testCellManager)
        {
            if (testCellSettings == null)
            {
                return;
            }

            // As for the sample thickness, the current vacuum capacitance is kept under its own
            // test cell id unless that id is Guid.Empty.
            if (VacuumCapacitance != null &&
                VacuumCapacitance.RelatedTestCellSettingsId != Guid.Empty)
            {
                vacuumCapacitances.AddIfNotExists(VacuumCapacitance.RelatedTestCellSettingsId, VacuumCapacitance);
            }

            // Here the new instance is created before the call rather than by a factory, but the
            // ContainsKey check still limits creation to cells without an entry.
            if (!vacuumCapacitances.ContainsKey(testCellSettings.Id))
            {
                vacuumCapacitances.AddIfNotExists(testCellSettings.Id,
                    (testCellSettings as TestCellSettingsBase).CreateVacuumCapacitance(testCellManager));
            }

            if (VacuumCapacitance != vacuumCapacitances[testCellSettings.Id])
            {
                VacuumCapacitance = vacuumCapacitances[testCellSettings.Id];
            }

            VacuumCapacitance?.Validate();
        }
    }
}
