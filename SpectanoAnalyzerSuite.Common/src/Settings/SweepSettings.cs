using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.DataManagement.Chart;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    /// <summary>
    /// This class stores and manages all sweep settings (sampling points, sweep time and sweep range).
    /// </summary>
    public class SweepSettings : FileContentBase
    {
        /// <summary>
        /// The start point for PDC mode.
        /// </summary>
        private double? pdcModeStartPoint = 0.1;

        /// <summary>
        /// Determines whether the FDS data should be converted to PDC data or just be assigned.
        /// </summary>
        private bool doNotRecalculateStablePdcData = true;

        /// <summary>
        /// The sweeping mode.
        /// </summary>
        private TestMode testMode;

        /// <summary>
        /// Determines whether to use the customized frequency sampling points.
        /// </summary>
        private bool useCustomizedFrequencyList;

        /// <summary>
        /// The FDS/PDC conversion period.
        /// </summary>
        private FdsToPdcConversionPeriod convertFdsFromPdcDataUntil;

        /// <summary>
        /// The customized sampling point settings.
        /// </summary>
        private ObservableDictionary<TestMode, SamplingPointsSettingsBase> customSamplingPointSettings;

        /// <summary>
        /// The automatic sampling point settings.
        /// </summary>
        private ObservableDictionary<TestMode, SamplingPointsSettingsBase> autoSamplingPointSettings;

        /// <summary>
        /// The formatted total sweep time.
        /// </summary>
        private string totalSweepTimeFormatted;

        /// <summary>
        /// Initializes a new instance of the <see cref="SweepSettings" /> class.
        /// </summary>
        public SweepSettings()
        {
            // Defaults are applied before the handler is attached, so setting TestMode and
            // PdcModeStartPoint here does not run frequency range validation while the sampling
            // point dictionaries are still null.
            InitializeDefaults();
            PropertyChanged += SweepSettings_PropertyChanged;
        }

        /// <summary>
        /// Gets the name of the file: &quot;SweepSettings.xml&quot;.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public static string FileName { get; } = "SweepSettings.xml";

        /// <summary>
        /// Gets the name of the file. (Implementation of <see cref="FileContentBase" />)
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public override string Name => FileName;

        /// <summary>
        /// Gets or sets the start point for PDC mode.
        /// </summary>
        /// <value>
        /// The start point for PDC mode.
        /// </value>
        [Required(ErrorMessageResourceName = "FieldIsMandatory", ErrorMessageResourceType = typeof(ErrorMessages))]
        public double? PdcModeStartPoint
        {
            get { return this.pdcModeStartPoint; }
            set
            {
                if (Equals(this.pdcModeStartPoint, value))
                {
                    return;
                }
                this.pdcModeStartPoint = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to take the PDC data unchanged from FDS measurement (<c>true</c>) or not (<c>false</c>).
        /// </summary>
        /// <value>
        ///   <c>true</c> if to take the PDC data unchanged from FDS measurement; otherwise, <c>false</c>.
        /// </value>
        public bool DoNotRecalculateStablePdcData
        {
            get
            {
                return doNotRecalculateStablePdcData;
            }
            set
            {
                if (this.doNotRecalculateStablePdcData == value)
                {
                    return;
                }
                this.doNotRecalculateStablePdcData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the sweeping mode (<code>TestMode.Combined</code> | <code>TestMode.FdsOnly</code> | <code>TestMode.PdcOnly</code>).
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public TestMode TestMode
        {
            get
            {
                return this.testMode;
            }
            set
            {
                if (this.testMode == value)
                {
                    return;
                }
                // This repeats the check above, so it is always true once reached; the whole block
                // runs exactly when the mode actually changes.
                if (value != TestMode)
                {
                    this.testMode = value;
                    // Every property below reads through SelectedSamplingPointSettings, which is
                    // keyed by TestMode, so a mode switch must refresh all of them at once or
                    // bound views keep showing the old mode's range and points.
                    OnPropertyChanged(nameof(SelectedSamplingPointSettings));
                    OnPropertyChanged(nameof(SamplingPoints));
                    OnPropertyChanged(nameof(StartFrequency));
                    OnPropertyChanged(nameof(StopFrequency));
                    OnPropertyChanged(nameof(FdsPointsPerDecade));
                    OnPropertyChanged(nameof(PdcPointsPerDecade));
                    OnPropertyChanged(nameof(MinimumStartFrequency));
                    OnPropertyChanged(nameof(MinimumStopFrequency));
                    OnPropertyChanged(nameof(MaximumStartFrequency));
                    OnPropertyChanged(nameof(MaximumStopFrequency));
                    OnPropertyChanged(nameof(IsFds));
                    OnPropertyChanged(nameof(IsPdc));
                    OnPropertyChanged(nameof(CustomSamplingPoints));
                    OnPropertyChanged(nameof(AutoSamplingPoints));
                    OnPropertyChanged(nameof(IsValidForExecution));
                    // During construction the dictionaries do not exist yet, so axis defaults are
                    // only refreshed once Initialize has created them.
                    if (SamplingPointSettings != null)
                    {
                        // The axis is seeded from the minimum stop and maximum start frequency of
                        // the newly selected mode; the NaN arguments leave the second axis range
                        // unset.
                        DefaultAxisValues.InitializeDefaults(SelectedSamplingPointSettings.MinimumStopFrequency, SelectedSamplingPointSettings.MaximumStartFrequency, double.NaN, double.NaN);
                    }
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the customized frequency sampling points (<c>true</c>) or to use the automatically calculated frequency sampling points (<c>false</c>).
        /// </summary>
        /// <value>
        ///   <c>true</c> if to use the customized frequency sampling points; otherwise, <c>false</c>.
        /// </value>
        public bool UseCustomizedFrequencyList
        {
            get { return this.useCustomizedFrequencyList; }
            set
            {
                if (this.useCustomizedFrequencyList == value)
                {
                    return;
                }
                this.useCustomizedFrequencyList = value;
                // Switching between the custom and the automatic dictionary changes
                // SamplingPointSettings itself, so every value derived from it is announced as
                // well.
                OnPropertyChanged(nameof(SamplingPointSettings));
                OnPropertyChanged(nameof(SelectedSamplingPointSettings));
                OnPropertyChanged(nameof(SamplingPoints));
                OnPropertyChanged(nameof(StartFrequency));
                OnPropertyChanged(nameof(StopFrequency));
                OnPropertyChanged(nameof(FdsPointsPerDecade));
                OnPropertyChanged(nameof(PdcPointsPerDecade));
                OnPropertyChanged(nameof(MinimumStartFrequency));
                OnPropertyChanged(nameof(MinimumStopFrequency));
                OnPropertyChanged(nameof(MaximumStartFrequency));
                OnPropertyChanged(nameof(MaximumStopFrequency));
                OnPropertyChanged(nameof(IsValidForExecution));
                OnPropertyChanged(nameof(UseCustomizedFrequencyList));
            }
        }

        /// <summary>
        /// Gets or sets the conversion period of FDS/PDC data.
        /// </summary>
        /// <value>
        /// The conversion period.
        /// </value>
        public FdsToPdcConversionPeriod ConvertFdsFromPdcDataUntil
        {
            get
            {
                return this.convertFdsFromPdcDataUntil;
            }
            set
            {
                if (this.convertFdsFromPdcDataUntil == value)
                {
                    return;
                }
                this.convertFdsFromPdcDataUntil = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the current, select sampling point settings.
        /// </summary>
        /// <value>
        /// The sampling point settings.
        /// </value>
        [XmlIgnore]
        public ObservableDictionary<TestMode, SamplingPointsSettingsBase> SamplingPointSettings => UseCustomizedFrequencyList ? CustomSamplingPointSettings : AutoSamplingPointSettings;

        /// <summary>
        /// Gets or sets the customized sampling point settings.
        /// </summary>
        /// <value>
        /// The customized sampling point settings.
        /// </value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter called by Xml de-serialization.")]
        public ObservableDictionary<TestMode, SamplingPointsSettingsBase> CustomSamplingPointSettings
        {
            get
            {
                return this.customSamplingPointSettings;
            }
            set
            {
                if (this.customSamplingPointSettings == value)
                {
                    return;
                }
                // Handlers are taken off the old dictionary before the swap, so a replaced
                // dictionary (for example one from XML deserialization) no longer raises change
                // events on this instance.
                if (this.customSamplingPointSettings != null)
                {
                    this.customSamplingPointSettings.CollectionChanged -= SamplingPointSettings_CollectionChanged;
                    ((ObservableListBase<KeyValuePair<TestMode, SamplingPointsSettingsBase>>)this.customSamplingPointSettings).PropertyChanged -= SamplingPointSettingsItem_PropertyChanged;
                }
                this.customSamplingPointSettings = value;
                OnPropertyChanged(nameof(SamplingPointSettings));
                OnPropertyChanged(nameof(SelectedSamplingPointSettings));
                OnPropertyChanged(nameof(SamplingPoints));
                OnPropertyChanged(nameof(StartFrequency));
                OnPropertyChanged(nameof(StopFrequency));
                OnPropertyChanged(nameof(FdsPointsPerDecade));
                OnPropertyChanged(nameof(PdcPointsPerDecade));
                OnPropertyChanged(nameof(MinimumStartFrequency));
                OnPropertyChanged(nameof(MinimumStopFrequency));
                OnPropertyChanged(nameof(MaximumStartFrequency));
                OnPropertyChanged(nameof(MaximumStopFrequency));
                OnPropertyChanged(nameof(IsValidForExecution));
                OnPropertyChanged(nameof(CustomSamplingPoints));
                OnPropertyChanged(nameof(CustomSamplingPointSettings));
                // Handlers are attached only after the notifications above, so listeners react to
                // the swap itself and not to later item events from the new dictionary.
                if (this.customSamplingPointSettings != null)
                {
                    this.customSamplingPointSettings.CollectionChanged += SamplingPointSettings_CollectionChanged;
                    ((ObservableListBase<KeyValuePair<TestMode, SamplingPointsSettingsBase>>)this.customSamplingPointSettings).PropertyChanged += SamplingPointSettingsItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets or sets the automatic sampling point settings.
        /// </summary>
        /// <value>
        /// The automatic sampling point settings.
        /// </value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Setter called by Xml de-serialization.")]
        public ObservableDictionary<TestMode, SamplingPointsSettingsBase> AutoSamplingPointSettings
        {
            get
            {
                return this.autoSamplingPointSettings;
            }
            set
            {
                if (this.autoSamplingPointSettings == value)
                {
                    return;
                }
                if (this.autoSamplingPointSettings != null)
                {
                    this.autoSamplingPointSettings.CollectionChanged -= SamplingPointSettings_CollectionChanged;
                    ((ObservableListBase<KeyValuePair<TestMode, SamplingPointsSettingsBase>>)this.autoSamplingPointSettings).PropertyChanged -= SamplingPointSettingsItem_PropertyChanged;
                }
                this.autoSamplingPointSettings = value;
                OnPropertyChanged(nameof(SamplingPointSettings));
                OnPropertyChanged(nameof(SelectedSamplingPointSettings));
                OnPropertyChanged(nameof(SamplingPoints));
                OnPropertyChanged(nameof(StartFrequency));
                OnPropertyChanged(nameof(StopFrequency));
                OnPropertyChanged(nameof(FdsPointsPerDecade));
                OnPropertyChanged(nameof(PdcPointsPerDecade));
                OnPropertyChanged(nameof(MinimumStartFrequency));
                OnPropertyChanged(nameof(MinimumStopFrequency));
                OnPropertyChanged(nameof(MaximumStartFrequency));
                OnPropertyChanged(nameof(MaximumStopFrequency));
                OnPropertyChanged(nameof(IsValidForExecution));
                OnPropertyChanged(nameof(AutoSamplingPoints));
                OnPropertyChanged(nameof(AutoSamplingPointSettings));
                if (this.autoSamplingPointSettings != null)
                {
                    this.autoSamplingPointSettings.CollectionChanged += SamplingPointSettings_CollectionChanged;
                    ((ObservableListBase<KeyValuePair<TestMode, SamplingPointsSettingsBase>>)this.autoSamplingPointSettings).PropertyChanged += SamplingPointSettingsItem_PropertyChanged;
                }
            }
        }


        /// <summary>
        /// Gets or sets the formatted (human-readable) total sweep time.
        /// </summary>
        /// <value>
        /// The total sweep time formatted.
        /// </value>
        [XmlIgnore] public string TotalSweepTimeFormatted
        {
            get { return this.totalSweepTimeFormatted; }
            set
            {
                if (string.Equals(this.totalSweepTimeFormatted, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.totalSweepTimeFormatted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the current, select sampling point settings.
        /// </summary>
        /// <value>
        /// The sampling point settings.
        /// </value>
        [XmlIgnore]
        public SamplingPointsSettingsBase SelectedSamplingPointSettings => SamplingPointSettings[TestMode];

        /// <summary>
        /// Gets a value indicating whether this sweep setting contains FDS data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if FDS data; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsFds => TestMode == TestMode.Combined || TestMode == TestMode.FdsOnly;

        /// <summary>
        /// Gets a value indicating whether this sweep setting contains PDC data.
        /// </summary>
        /// <value>
        ///   <c>true</c> if PDC data; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsPdc => TestMode == TestMode.Combined || TestMode == TestMode.PdcOnly;

        /// <summary>
        /// Gets the current, selected sampling points.
        /// </summary>
        /// <value>
        /// The sampling points.
        /// </value>
        [XmlIgnore]
        public ObservableCollectionExtended<double> SamplingPoints => SelectedSamplingPointSettings.SamplingPoints;

        /// <summary>
        /// Gets the custom sampling points.
        /// </summary>
        /// <value>
        /// The custom sampling points.
        /// </value>
        [XmlIgnore]
        public ObservableCollectionExtended<double> CustomSamplingPoints => customSamplingPointSettings[TestMode].SamplingPoints;

        /// <summary>
        /// Gets the automatic sampling points.
        /// </summary>
        /// <value>
        /// The automatic sampling points.
        /// </value>
        [XmlIgnore]
        public ObservableCollectionExtended<double> AutoSamplingPoints => autoSamplingPointSettings[TestMode].SamplingPoints;


        /// <summary>
        /// Gets the start frequency.
        /// </summary>
        /// <value>
        /// The start frequency.
        /// </value>
        [XmlIgnore]
        public double? StartFrequency => SelectedSamplingPointSettings.StartFrequency;

        /// <summary>
        /// Gets the stop frequency.
        /// </summary>
        /// <value>
        /// The stop frequency.
        /// </value>
        [XmlIgnore]
        public double? StopFrequency => SelectedSamplingPointSettings.StopFrequency;

        /// <summary>
        /// Gets the number of FDS points per decade.
        /// </summary>
        /// <value>
        /// The oscillation points per decade.
        /// </value>
        [XmlIgnore]
        public int? FdsPointsPerDecade => SelectedSamplingPointSettings.FdsPointsPerDecade;

        /// <summary>
        /// Gets the number of PDC points per decade.
        /// </summary>
        /// <value>
        /// The PDC points per decade.
        /// </value>
        [XmlIgnore]
        public int? PdcPointsPerDecade => SelectedSamplingPointSettings.PdcPointsPerDecade;

        /// <summary>
        /// Gets the minimum start frequency.
        /// </summary>
        /// <value>
        /// The minimum start frequency.
        /// </value>
        [XmlIgnore]
        public double MinimumStartFrequency => SelectedSamplingPointSettings.MinimumStartFrequency;

        /// <summary>
        /// Gets the minimum stop frequency.
        /// </summary>
        /// <value>
        /// The minimum stop frequency.
        /// </value>
        [XmlIgnore]
        public double MinimumStopFrequency => SelectedSamplingPointSettings.MinimumStopFrequency;

        /// <summary>
        /// Gets the maximum start frequency.
        /// </summary>
        /// <value>
        /// The maximum start frequency.
        /// </value>
        [XmlIgnore]
        public double MaximumStartFrequency => SelectedSamplingPointSettings.MaximumStartFrequency;

        /// <summary>
        /// Gets the maximum stop frequency.
        /// </summary>
        /// <value>
        /// The maximum stop frequency.
        /// </value>
        [XmlIgnore]
        public double MaximumStopFrequency => SelectedSamplingPointSettings.MaximumStopFrequency;

        /// <summary>
        /// Gets a value indicating whether this instance is ready to execute.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is ready to execute; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsValidForExecution
        {
            get
            {
                // Validation runs on every read, so errors are up to date whenever the UI or a
                // caller checks readiness.
                Validate();
                // Execution needs no errors here, none in the current mode's sampling point
                // settings, and at least one sampling point. A null point list gives null, which
                // is not equal to 0, so it does not block by this check.
                return !HasErrors && SamplingPointSettings[TestMode].HasErrors == false && SamplingPointSettings[TestMode]?.SamplingPoints?.Count != 0;
            }
        }

        /// <summary>
        /// Initializes to default values.
        /// </summary>
        public void InitializeDefaults()
        {
            TestMode = TestMode.Combined;
            // 0.1 matches the field initializer, so a reset restores the same PDC start point a
            // new instance has.
            PdcModeStartPoint = 0.1;
        }

        /// <summary>
        /// Restores the default sampling point list.
        /// </summary>
        public void RestoreDefaultSamplingPointsList()
        {
            // Only the automatic list of the current mode is reset; custom lists and other modes
            // stay untouched.
            AutoSamplingPointSettings[TestMode].InitializeDefaults(false);
            // The list is recalculated from the reset range, with PdcModeStartPoint marking where
            // the PDC section begins.
            AutoSamplingPointSettings[TestMode].AutoCalculateSamplingPointsList(PdcModeStartPoint);
        }

        /// <summary>
        /// Converts sweep settings to measurement settings.
        /// </summary>
        /// <param name="depolarizationTime">The depolarization time.</param>
        /// <param name="recordDepolarizationCurrent">if set to <c>true</c> the depolarization current should be recorded; otherwise, <c>false</c>.</param>
        /// <param name="improvedNoiseSuppression">if set to <c>true</c> the noise suppression will be improved.</param>
        /// <returns>the measurement</returns>
        public SolbeLor.SpectanoEngine.Data.Measurement Convert(double depolarizationTime, bool recordDepolarizationCurrent, bool improvedNoiseSuppression)
        {
            SolbeLor.SpectanoEngine.Data.Measurement measurement = new SolbeLor.SpectanoEngine.Data.Measurement { MeasurementSetup = new MeasurementSetup() };
            // Sweep settings are applied first; depolarization then writes into the same
            // SweepSettings object and sets FDSEndFrequency.
            ApplySweepSettings(measurement, improvedNoiseSuppression);
            ApplyDepolarizationSettings(measurement, depolarizationTime, recordDepolarizationCurrent);
            return measurement;
        }

        /// <summary>
        /// Validates this frequency range.
        /// </summary>
        public void ValidateFrequencyRange()
        {
            SelectedSamplingPointSettings.ValidateFrequencyRange();
        }

        /// <summary>
        /// Validates this instance. (Implementation of <see cref="NotifyDataErrorInfoBase" />)
        /// </summary>
        public override void Validate()
        {
            // Validation is skipped while the dictionaries are missing or empty, as during
            // construction or before Initialize.
            if (SamplingPointSettings == null || !SamplingPointSettings.Any())
            {
                return;
            }
            if (SamplingPointSettings.ContainsKey(TestMode))
            {
                SamplingPointSettings[TestMode].Validate();
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            // The sampling point settings must exist before the axis defaults are set, because
            // InitializeAxisDefaults reads SelectedSamplingPointSettings.
            InitializeSamplingPointsSettings();
            InitializeAxisDefaults();
        }

        /// <summary>
        /// Calculates the integration time.
        /// </summary>
        /// <param name="improvedNoiseSuppression">if set to <c>true</c> to enable improved noise suppression.</param>
        /// <returns>integration time</returns>
        private static float CalculateIntegrationTime(bool improvedNoiseSuppression)
        {
            return improvedNoiseSuppression ? MeasurementSetup.NoisyEnvironmentIntegrationTime : MeasurementSetup.DefaultIntegrationTime;
        }

        /// <summary>
        /// Converts the value to <see cref="ValueWithUnit" />.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The unit.</param>
        /// <returns>the converted value</returns>
        private static ValueWithUnit ConvertValue(double? value, string unit)
        {
            // A missing value becomes null rather than a zero with a unit.
            return value.HasValue ? new ValueWithUnit(value.Value, unit) : null;
        }

        /// <summary>
        /// Calculates the stop band frequency.
        /// </summary>
        /// <param name="improvedNoiseSuppression">if set to <c>true</c> to enable improved noise suppression.</param>
        /// <returns>
        /// stop band frequency
        /// </returns>
        private static float CalculateStopBandFrequency(bool improvedNoiseSuppression)
        {
            return improvedNoiseSuppression ? MeasurementSetup.NoisyEnvironmentStopbandFrequency : MeasurementSetup.DefaultStopbandFrequency;
        }

        /// <summary>
        /// Initializes the sweep axis defaults.
        /// </summary>
        private void InitializeAxisDefaults()
        {
            DefaultAxisValues.InitializeDefaults(SelectedSamplingPointSettings.MinimumStopFrequency, SelectedSamplingPointSettings.MaximumStartFrequency, double.NaN, double.NaN);
        }

        /// <summary>
        /// Initializes the sampling points settings.
        /// </summary>
        private void InitializeSamplingPointsSettings()
        {
            // Deserialized dictionaries are kept as they are; only missing or empty ones get
            // filled with the three per-mode defaults.
            if (AutoSamplingPointSettings == null)
            {
                AutoSamplingPointSettings = new ObservableDictionary<TestMode, SamplingPointsSettingsBase>();
            }
            if (CustomSamplingPointSettings == null)
            {
                CustomSamplingPointSettings = new ObservableDictionary<TestMode, SamplingPointsSettingsBase>();
            }
            if (!AutoSamplingPointSettings.Any())
            {
                AutoSamplingPointSettings.Add(TestMode.Combined, new CombinedSamplingPointsSettings());
                AutoSamplingPointSettings.Add(TestMode.FdsOnly, new FdsSamplingPointsSettings());
                AutoSamplingPointSettings.Add(TestMode.PdcOnly, new PdcSamplingPointsSettings());
                // The entries are copied with ToList before iterating, so initialization work that
                // touches the dictionary cannot break the enumeration.
                AutoSamplingPointSettings.ToList().ForEach(s =>
                {
                    InitializeAutoSamplingPointSettings(s.Value, true);
                });
            }
            if (!CustomSamplingPointSettings.Any())
            {
                CustomSamplingPointSettings.Add(TestMode.Combined, new CombinedSamplingPointsSettings());
                CustomSamplingPointSettings.Add(TestMode.FdsOnly, new FdsSamplingPointsSettings());
                CustomSamplingPointSettings.Add(TestMode.PdcOnly, new PdcSamplingPointsSettings());
                CustomSamplingPointSettings.ToList().ForEach(s =>
                {
                    InitializeCustomSamplingPointSettings(s.Value, true);
                });
            }
        }

        /// <summary>
        /// Initializes the automatic sampling point settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="initializeDefaults">if set to <c>true</c> to initialize defaults.</param>
        private void InitializeAutoSamplingPointSettings(SamplingPointsSettingsBase settings, bool initializeDefaults)
        {
            // Each entry is linked to this instance before its defaults are set or its points
            // calculated.
            settings.Initialize(this);
            if (initializeDefaults)
            {
                // Automatic settings get defaults with false and then always get their point list
                // recalculated, even when loaded from file.
                settings.InitializeDefaults(false);
            }
            settings.AutoCalculateSamplingPointsList(PdcModeStartPoint);
        }

        /// <summary>
        /// Initializes the custom sampling point settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="initializeDefaults">if set to <c>true</c> to initialize defaults.</param>
        private void InitializeCustomSamplingPointSettings(SamplingPointsSettingsBase settings, bool initializeDefaults)
        {
            settings.Initialize(this);
            if (initializeDefaults)
            {
                // Custom settings get defaults with true and are never recalculated, so
                // user-edited points are kept.
                settings.InitializeDefaults(true);
            }
        }

        /// <summary>
        /// Handles the CollectionChanged event of the SamplingPointSettings collection.
        /// </summary>
        /// <param name="sender">The sender (see <see cref="System.Collections.Specialized.NotifyCollectionChangedEventHandler" />).</param>
        /// <param name="e">The event arguments (see <see cref="System.Collections.Specialized.NotifyCollectionChangedEventHandler" />).</param>
        private void SamplingPointSettings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Adding or removing dictionary entries keeps the per-item handlers in step. Reset and
            // Replace actions are not handled here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                e.NewItems.OfType<SamplingPointsSettingsBase>().ToList().ForEach(setting => setting.PropertyChanged += SamplingPointSettingsItem_PropertyChanged);
                return;
            }
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                e.OldItems.OfType<SamplingPointsSettingsBase>().ToList().ForEach(setting => setting.PropertyChanged -= SamplingPointSettingsItem_PropertyChanged);
            }
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SamplingPointSettings item.
        /// </summary>
        /// <param name="sender">The sender (see <see cref="System.ComponentModel.PropertyChangedEventHandler" />).</param>
        /// <param name="e">The event arguments (see <see cref="System.ComponentModel.PropertyChangedEventHandler" />).</param>
        private void SamplingPointSettingsItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // HasContentChanged is sticky: once set it stays set until reset elsewhere, and a
            // single changed item is enough to mark the file as modified.
            if (!HasContentChanged)
            {
                HasContentChanged = (sender as SamplingPointsSettingsBase)?.HasContentChanged ?? false;
            }
            // The item's property name is passed on with the item as sender, so listeners on this
            // instance see the nested changes.
            OnPropertyChanged(sender, e.PropertyName);
        }

        /// <summary>
        /// Applies the sweep settings.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="improvedNoiseSuppression">if set to <c>true</c> the noise suppression will be improved.</param>
        private void ApplySweepSettings(SolbeLor.SpectanoEngine.Data.Measurement measurement, bool improvedNoiseSuppression)
        {
            // A null start or stop frequency leaves the setup's default untouched instead of
            // writing a value.
            if (StartFrequency.HasValue)
            {
                measurement.MeasurementSetup.SweepSettings.StartFrequencyValue = SamplingPointsSettingsBase.RoundFrequency(StartFrequency.Value);
            }
            if (StopFrequency.HasValue)
            {
                measurement.MeasurementSetup.SweepSettings.StopFrequencyValue = SamplingPointsSettingsBase.RoundFrequency(StopFrequency.Value);
            }
            // The list is cleared first so the points of the selected mode replace anything
            // already in a new setup.
            measurement.MeasurementSetup.SweepSettings.SamplingPointsList.Clear();
            SamplingPoints.ToList().ForEach(point => measurement.MeasurementSetup.SweepSettings.SamplingPointsList.Add(ConvertValue(point, "Hz")));
            measurement.MeasurementSetup.IntegrationTime = CalculateIntegrationTime(improvedNoiseSuppression);
            measurement.MeasurementSetup.StopbandFrequency = CalculateStopBandFrequency(improvedNoiseSuppression);
        }

        /// <summary>
        /// Applies the depolarization settings.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="depolarizationTime">The depolarization time.</param>
        /// <param name="recordDepolarizationCurrent">if set to <c>true</c> the depolarization current should be recorded.</param>
        private void ApplyDepolarizationSettings(SolbeLor.SpectanoEngine.Data.Measurement measurement, double depolarizationTime, bool recordDepolarizationCurrent)
        {
            measurement.MeasurementSetup.RecordDepolarizationData = recordDepolarizationCurrent;
            // Zero or negative time disables depolarization recording, regardless of
            // recordDepolarizationCurrent. A positive value is truncated, for example 12.7 becomes
            // 12.
            if (depolarizationTime > 0)
            {
                measurement.MeasurementSetup.SweepSettings.DepolarizationTime = (int)depolarizationTime;
            }
            else
            {
                measurement.MeasurementSetup.RecordDepolarizationData = false;
                measurement.MeasurementSetup.SweepSettings.DepolarizationTime = 0;
            }
            if (PdcModeStartPoint.HasValue)
            {
                // In FDS-only mode the FDS end frequency is 0 Hz. In other modes it is
                // PdcModeStartPoint, for example 0.1 Hz. A null start point leaves the value
                // unset.
                measurement.MeasurementSetup.SweepSettings.FDSEndFrequency = TestMode != TestMode.FdsOnly ? ConvertValue(PdcModeStartPoint.Value, "Hz") : ConvertValue(0, "Hz");
            }
            measurement.MeasurementSetup.SweepSettings.SameTimeForPolarizationAndDepolarization = false;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the SweepSettings instance.
        /// </summary>
        /// <param name="sender">The sender (see <see cref="System.ComponentModel.PropertyChangedEventHandler" />).</param>
        /// <param name="e">The event arguments (see <see cref="System.ComponentModel.PropertyChangedEventHandler" />).</param>
        private void SweepSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Any change that can shift the allowed frequency range triggers range validation
                // of the current mode's settings.
                case nameof(StartFrequency):
                case nameof(StopFrequency):
                case nameof(PdcModeStartPoint):
                case nameof(UseCustomizedFrequencyList):
                    ValidateFrequencyRange();
                    break;
            }
        }
    }
}
