/*
 * Loads the application-wide options (temperature unit, loss-angle result, cursor result mode,
 * chart rendering, CSV separators, hibernate behaviour and telemetry participation) from the
 * stored settings into dependency properties that the XAML binds to, and writes them back when
 * Save is called. The constructor subscribes to GlobalDataManagerReady and then fetches the
 * ExecutionManager, so the page is disabled while a run is executing. Save compares the page
 * values with the stored ones and writes all of them if any differ. It then pushes the new values
 * into the live chart, cursor and measurement managers and closes the hosting window. Two change
 * callbacks stop the decimal and field separators from both being commas.
 */
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Telemetry;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Properties;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;
using Settings = SpectanoAnalyzerSuite.Common.Properties.Settings;
using TelemetrySettings = SolbeLor.Tools.Telemetry.Properties.Settings;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    ///     Interaction logic for GlobalOptions.xaml
    /// </summary>
    public partial class GlobalOptions
    {
        /// <summary>
        /// Mirrors the stored ConfigCursorResultInpercent value; it is read in the constructor and
        /// written back by Save.
        /// </summary>
        public static readonly DependencyProperty StartupConfigCursorResultProperty =
            DependencyProperty.Register("StartupConfigCursorResult", typeof(bool), typeof(GlobalOptions),
                new PropertyMetadata(false));

        /// <summary>
        /// Header text for the cursor result option. It stays null until ComboBoxLossAngleResult
        /// raises its first SelectionChanged, which fills it from cursorResultHeaderHelper.
        /// </summary>
        public static readonly DependencyProperty StartupConfigCursorResultHeaderProperty =
            DependencyProperty.Register("StartupConfigCursorResultHeader", typeof(string), typeof(GlobalOptions),
                new PropertyMetadata(null));

        /// <summary>
        /// The four chart properties below are the only ones HasChartSettingsChanged compares, so
        /// only they decide whether ChartStructureHasChanged is raised after saving.
        /// </summary>
        public static readonly DependencyProperty SelectedChartRenderModeProperty =
            DependencyProperty.Register("SelectedChartRenderMode", typeof(ChartRenderMode), typeof(GlobalOptions),
               new PropertyMetadata(ChartRenderMode.Auto));

        public static readonly DependencyProperty SelectedChartAntiAliasLevelProperty =
            DependencyProperty.Register("SelectedChartAntiAliasLevel", typeof(uint), typeof(GlobalOptions),
               new PropertyMetadata(0u));

        public static readonly DependencyProperty SelectedChartLineAntiAliasingProperty =
            DependencyProperty.Register("SelectedChartLineAntiAliasing", typeof(LineAntiAliasing), typeof(GlobalOptions),
               new PropertyMetadata(LineAntiAliasing.ALAA));

        public static readonly DependencyProperty SelectedChartEnhancedAntiAliasProperty =
            DependencyProperty.Register("SelectedChartEnhancedAntiAlias", typeof(EnhancedAntiAlias), typeof(GlobalOptions),
               new PropertyMetadata(EnhancedAntiAlias.Off));

        public static readonly DependencyProperty SelectedTemperatureUnitProperty =
            DependencyProperty.Register("SelectedTemperatureUnit",typeof (TemperatureUnit), typeof (GlobalOptions),
                new PropertyMetadata(default(TemperatureUnit)));

        public static readonly DependencyProperty SelectedLossAngleResultProperty =
            DependencyProperty.Register("SelectedLossAngleResult", typeof(LossAngleResult), typeof(GlobalOptions),
                new PropertyMetadata(default(LossAngleResult)));

        /// <summary>
        /// Nullable so it can hold whatever the bound control produces. Save compares it with, and
        /// assigns it to, TelemetrySettings.Default.IsEnabled rather than the common settings.
        /// </summary>
        public static readonly DependencyProperty JoinCEIPProperty =
            DependencyProperty.Register("JoinCEIP", typeof(bool?), typeof(GlobalOptions),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedDisableHibernateModeProperty =
            DependencyProperty.Register("SelectedDisableHibernateMode", typeof(bool),
                typeof(GlobalOptions), new PropertyMetadata(false));

        /// <summary>
        /// WPF calls OnDecimalSeparatorChanged only when the value actually differs from the
        /// previous one, so assigning the current value again never triggers the separator
        /// adjustment.
        /// </summary>
        public static readonly DependencyProperty SelectedDecimalSeparatorProperty =
            DependencyProperty.Register("SelectedDecimalSeparator", typeof(DecimalSeparator),
                typeof(GlobalOptions),  
                new PropertyMetadata(DecimalSeparator.Comma, OnDecimalSeparatorChanged));

        /// <summary>
        /// Paired with SelectedDecimalSeparator through OnFieldSeparatorChanged; each callback may
        /// rewrite the other property.
        /// </summary>
        public static readonly DependencyProperty SelectedFieldSeparatorProperty =
            DependencyProperty.Register("SelectedFieldSeparator", typeof(FieldSeparator),
                typeof(GlobalOptions),
                new PropertyMetadata(FieldSeparator.Comma, OnFieldSeparatorChanged));

        private readonly ISpectanoApp spectanoApp;
        /// <summary>
        /// Composite format string that receives the lower-cased loss-angle combo box item text as
        /// its single argument.
        /// </summary>
        private readonly string cursorResultHeaderHelper = ControlLabels.GlobalOptionsCursourResultText;
        /// <summary>
        /// Kept in a field so the subscription made in the constructor has an object that lives as
        /// long as the page.
        /// </summary>
        private GlobalEventHandler globalDataManagerReadyHandler;
        /// <summary>
        /// Null until InitializeOnGlobalDataManagerReady runs; UpdateChangingRights and
        /// UpdateUiComponents both dereference it.
        /// </summary>
        private ExecutionManager executionManager;

        public GlobalOptions(ISpectanoApp app)
        {
            // Builds the XAML element tree, including ComboBoxLossAngleResult, before any property
            // below is assigned.
            InitializeComponent();
            spectanoApp = app;

            globalDataManagerReadyHandler =
                new GlobalEventHandler(this, s => InitializeOnGlobalDataManagerReady(), 100, false);
            // Subscribing and then checking the manager covers both orders. If the data manager
            // already exists, initialization runs now; otherwise the handler runs it when the
            // ready event is raised.
            spectanoApp.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);
            if (spectanoApp.GlobalDataManager != null)
            {
                InitializeOnGlobalDataManagerReady();
            }

            // Loads the stored values into the bound properties so the controls open showing the
            // current configuration.
            SelectedTemperatureUnit = Common.Properties.Settings.Default.ConfigTemperatureUnit;
            SelectedLossAngleResult = Common.Properties.Settings.Default.ConfigLossAngleResult;
            StartupConfigCursorResult = Common.Properties.Settings.Default.ConfigCursorResultInpercent;
            // Loads the chart values that HasChartSettingsChanged later compares against the
            // stored ones.
            SetChartSettingsValues();
            // Runs the separator callbacks, so the loaded separators may already differ from the
            // stored pair.
            SetCsvExportValues();
            JoinCEIP = TelemetrySettings.Default.IsEnabled;
            SelectedDisableHibernateMode = Common.Properties.Settings.Default.DisableHibernateMode;
        }

        public void Save()
        {
            // Starts false, and the chain below short-circuits at the first difference. Chart
            // changes are computed separately because UpdateUiComponents needs that flag on its
            // own.
            bool settingsHaveChanged = false;

            bool chartSettingsChanged = HasChartSettingsChanged();
            settingsHaveChanged = settingsHaveChanged || chartSettingsChanged ||
                                  Common.Properties.Settings.Default.ConfigTemperatureUnit != SelectedTemperatureUnit ||
                                  Common.Properties.Settings.Default.ConfigLossAngleResult != SelectedLossAngleResult ||
                                  Common.Properties.Settings.Default.DisableHibernateMode != SelectedDisableHibernateMode ||
                                  Common.Properties.Settings.Default.ConfigCursorResultInpercent != StartupConfigCursorResult ||
                                  Common.Properties.Settings.Default.FieldSeparator != SelectedFieldSeparator ||
                                  Common.Properties.Settings.Default.DecimalSeparator != SelectedDecimalSeparator;

            // A telemetry change alone is enough to write every setting and refresh the managers,
            // even when nothing else differs.
            if (settingsHaveChanged ||
                TelemetrySettings.Default.IsEnabled != JoinCEIP)
            {
                // Every value is written, not only the changed ones; unchanged values are simply
                // written back as they were.
                Common.Properties.Settings.Default.ConfigTemperatureUnit = SelectedTemperatureUnit;
                Common.Properties.Settings.Default.ConfigLossAngleResult = SelectedLossAngleResult;
                Common.Properties.Settings.Default.ConfigCursorResultInpercent = StartupConfigCursorResult;
                Common.Properties.Settings.Default.ChartRenderMode = SelectedChartRenderMode;
                Common.Properties.Settings.Default.ChartAntiAliasLevel = SelectedChartAntiAliasLevel;
                Common.Properties.Settings.Default.ChartLineAntiAliasing = SelectedChartLineAntiAliasing;
                Common.Properties.Settings.Default.ChartEnhancedAntiAlias = SelectedChartEnhancedAntiAlias;
                Common.Properties.Settings.Default.DisableHibernateMode = SelectedDisableHibernateMode;
                Common.Properties.Settings.Default.FieldSeparator = SelectedFieldSeparator;
                Common.Properties.Settings.Default.DecimalSeparator = SelectedDecimalSeparator;
                // Persists the common settings before the telemetry settings are written and saved
                // separately.
                Common.Properties.Settings.Default.Save();

                TelemetrySettings.Default.IsEnabled = JoinCEIP;
                TelemetrySettings.Default.Save();

                // Must come after the writes above, because UpdateUiComponents reads
                // Settings.Default rather than the page properties.
                UpdateUiComponents(chartSettingsChanged);
            }

            // Closes the host window whether or not anything changed. Window.GetWindow returns
            // null when the control is not inside a window, and the null-conditional call then
            // does nothing.
            Window parentWindow = Window.GetWindow(this);
            parentWindow?.Close();
        }

        private void ComboBoxLossAngleResult_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Takes the selected item's ToString text and lower-cases it. For example, an item
            // that prints as "TanDelta" is inserted as "tandelta" into the header format.
            var lossAngleResult = ComboBoxLossAngleResult.SelectedItem.ToString().ToLower();
            StartupConfigCursorResultHeader = string.Format(cursorResultHeaderHelper, lossAngleResult);
        }

        /// <summary>
        /// Wraps StartupConfigCursorResultProperty. This and the properties below only get and set
        /// their dependency property, so bindings and callbacks see the same value.
        /// </summary>
        public bool StartupConfigCursorResult
        {
            get { return (bool)GetValue(StartupConfigCursorResultProperty); }
            set { SetValue(StartupConfigCursorResultProperty,value); }
        }

        public string StartupConfigCursorResultHeader
        {
            get { return (string)GetValue(StartupConfigCursorResultHeaderProperty); }
            set { SetValue(StartupConfigCursorResultHeaderProperty, value); }
        }

        public TemperatureUnit SelectedTemperatureUnit
        {
            get { return (TemperatureUnit)GetValue(SelectedTemperatureUnitProperty); }
            set { SetValue(SelectedTemperatureUnitProperty, value);}
        }

        public ChartRenderMode SelectedChartRenderMode
        {
            get { return (ChartRenderMode)GetValue(SelectedChartRenderModeProperty); }
            set { SetValue(SelectedChartRenderModeProperty, value); }
        }

        public uint SelectedChartAntiAliasLevel
        {
            get { return (uint)GetValue(SelectedChartAntiAliasLevelProperty); }
            set { SetValue(SelectedChartAntiAliasLevelProperty, value); }
        }

        public LineAntiAliasing SelectedChartLineAntiAliasing
        {
            get { return (LineAntiAliasing)GetValue(SelectedChartLineAntiAliasingProperty); }
            set { SetValue(SelectedChartLineAntiAliasingProperty, value); }
        }

        public EnhancedAntiAlias SelectedChartEnhancedAntiAlias
        {
            get { return (EnhancedAntiAlias)GetValue(SelectedChartEnhancedAntiAliasProperty); }
            set { SetValue(SelectedChartEnhancedAntiAliasProperty, value); }
        }

        public LossAngleResult SelectedLossAngleResult
        {
            get { return (LossAngleResult)GetValue(SelectedLossAngleResultProperty); }
            set { SetValue(SelectedLossAngleResultProperty, value); }
        }

        /// <summary>
        /// Nullable wrapper over JoinCEIPProperty; its default is null until the constructor loads
        /// the telemetry setting.
        /// </summary>
        public bool? JoinCEIP
        {
            get { return (bool?)GetValue(JoinCEIPProperty); }
            set { SetValue(JoinCEIPProperty, value); }
        }

        public bool SelectedDisableHibernateMode
        {
            get { return (bool)GetValue(SelectedDisableHibernateModeProperty); }
            set { SetValue(SelectedDisableHibernateModeProperty, value); }
        }

        public DecimalSeparator SelectedDecimalSeparator
        {
            get { return (DecimalSeparator)GetValue(SelectedDecimalSeparatorProperty); }
            set { SetValue(SelectedDecimalSeparatorProperty, value); }
        }

        public FieldSeparator SelectedFieldSeparator
        {
            get { return (FieldSeparator)GetValue(SelectedFieldSeparatorProperty); }
            set { SetValue(SelectedFieldSeparatorProperty, value); }
        }

        /// <summary>
        /// Brings every active and air-reference measurement onto the stored ConfigTemperatureUnit.
        /// Measurements already in that unit are skipped, so their setters never run. ToList
        /// materializes the filtered set before List.ForEach assigns the new unit.
        /// </summary>
        private static void ApplyTemperatureSettings(MeasurementsManager measurementsManager)
        {
            // A null collection is skipped, and the reference measurements are still processed.
            var activeMeasurements = measurementsManager.Measurements.MeasurementCollection;
            if (activeMeasurements != null)
            {
                activeMeasurements
                    .Where(m => m.Settings.CurrentTemperatureUnit !=
                                Common.Properties.Settings.Default.ConfigTemperatureUnit)
                    .ToList()
                    .ForEach(m => { m.Settings.CurrentTemperatureUnit = Common.Properties.Settings.Default.ConfigTemperatureUnit; });
            }

            // The early return is safe only because this is the last step; the active measurements
            // have already been updated at this point.
            var referenceMeasurements = measurementsManager.AirReferenceMeasurements.Measurements;
            if (referenceMeasurements == null)
            {
                return;
            }

            referenceMeasurements
                .Where(m => m.Settings.CurrentTemperatureUnit !=
                            Common.Properties.Settings.Default.ConfigTemperatureUnit)
                .ToList()
                .ForEach(m => { m.Settings.CurrentTemperatureUnit = Common.Properties.Settings.Default.ConfigTemperatureUnit; });

        }

        /// <summary>
        /// Example: the field separator is Comma and the decimal separator changes from Dot to
        /// Comma, so the field separator is switched to Semicolon. With any other field separator,
        /// nothing changes.
        /// </summary>
        private static void OnDecimalSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as GlobalOptions;
            if (view == null)
            {
                return;
            }

            // Only the comma case reacts here. Setting the field separator re-enters
            // OnFieldSeparatorChanged, which does nothing for Semicolon, so the callbacks stop after
            // one step.
            var decimalSeparatorString = ((DecimalSeparator)e.NewValue).ToCharacterString();
            // Compares the character form produced by ToCharacterString rather than the enum
            // value.
            if (decimalSeparatorString==",")
            {
                if (view.SelectedFieldSeparator == FieldSeparator.Comma)
                {
                    view.SelectedFieldSeparator = FieldSeparator.Semicolon;
                }
            }
        }

        /// <summary>
        /// Reacts to a new field separator by checking it against the decimal separator currently
        /// held by the same page.
        /// </summary>
        private static void OnFieldSeparatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as GlobalOptions;
            if (view == null)
            {
                return;
            }

            // Reads the page's current decimal separator, not the stored setting, so the check
            // matches what the user sees.
            var decimalSeparator = view.SelectedDecimalSeparator.ToCharacterString();

            // Picking Comma while the decimal separator is a comma switches the decimal
            // separator to Dot. That re-enters OnDecimalSeparatorChanged, which does nothing for a
            // dot, so the two callbacks cannot bounce back and forth.
            if ((FieldSeparator)e.NewValue == FieldSeparator.Comma && decimalSeparator == ",")
            {
                view.SelectedDecimalSeparator = DecimalSeparator.Dot;
            }
        }

        /// <summary>
        /// Reads the stored Common.Properties.Settings.Default values, not the page's properties, so it must run
        /// after Save has written them. Needs the data manager and executionManager from
        /// InitializeOnGlobalDataManagerReady.
        /// </summary>
        private void UpdateUiComponents(bool chartSettingsChanged)
        {
            // Manually update on changed settings
            var chartViewSettingsManager =
                spectanoApp.GlobalDataManager.Get<CursorGridManager>(true);
            // Rebuilds the cursor grid columns for the chart view currently shown, so saved
            // options such as the cursor result mode take effect at once.
            chartViewSettingsManager.InitializeColumns(chartViewSettingsManager.CurrentChartView);

            // Manually update on changed settings
            var measurementsManager =
                spectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
            // Only the tan delta and power factor views are flipped to match the chosen loss angle mode. Any
            // other result view is left as it is. The main and reference chart settings are
            // handled separately.
            if (Common.Properties.Settings.Default.ConfigLossAngleResult == LossAngleResult.PowerFactor &&
                measurementsManager.ChartSettings.DataResultView == ResultView.BodeTangDelta)
            {
                // Example: the stored result is PowerFactor and the main chart shows
                // BodeTangDelta, so the view becomes BodePowerFactor.
                measurementsManager.ChartSettings.DataResultView = ResultView.BodePowerFactor;
            }
            else if (Common.Properties.Settings.Default.ConfigLossAngleResult == LossAngleResult.TanDelta &&
                     measurementsManager.ChartSettings.DataResultView == ResultView.BodePowerFactor)
            {
                measurementsManager.ChartSettings.DataResultView = ResultView.BodeTangDelta;
            }
            // The reference chart follows the same rule independently, so each chart is checked
            // against its own current view.
            if (Common.Properties.Settings.Default.ConfigLossAngleResult == LossAngleResult.PowerFactor &&
                measurementsManager.ReferenceChartSettings.DataResultView == ResultView.BodeTangDelta)
            {
                measurementsManager.ReferenceChartSettings.DataResultView = ResultView.BodePowerFactor;
            }
            else if (Common.Properties.Settings.Default.ConfigLossAngleResult == LossAngleResult.TanDelta &&
                     measurementsManager.ReferenceChartSettings.DataResultView == ResultView.BodePowerFactor)
            {
                measurementsManager.ReferenceChartSettings.DataResultView = ResultView.BodeTangDelta;
            }

            // Runs after the settings were saved, because ApplyTemperatureSettings reads the
            // stored unit.
            ApplyTemperatureSettings(measurementsManager);

            // Relies on executionManager having been set when the data manager became ready.
            executionManager.DisableHibernateMode = Common.Properties.Settings.Default.DisableHibernateMode;

            // Only a change to one of the four chart rendering values makes ChartManager raise
            // ChartStructureHasChanged. Other options do not trigger a chart rebuild.
            if (chartSettingsChanged)
            {
                spectanoApp.GlobalDataManager.Get<ChartManager>(true)
                    .ChartStructureHasChanged.Raise(this);
            }
        }

        /// <summary>
        /// Fetches the ExecutionManager and ties the page's enabled state to it. Any property
        /// change on the manager re-evaluates that state, not just changes to IsExecuting.
        /// </summary>
        private void InitializeOnGlobalDataManagerReady()
        {
            executionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>(true);

            executionManager.PropertyChanged += (sender, args) => { UpdateChangingRights(); };

            // Sets the initial enabled state now instead of waiting for the first PropertyChanged.
            UpdateChangingRights();
        }

        private void UpdateChangingRights()
        {
            // Dispatcher.Invoke runs the assignment synchronously on the page's UI thread,
            // whichever thread raises PropertyChanged. Setting IsEnabled to false disables the
            // whole page and its child controls while a run executes.
            this.Dispatcher.Invoke(() => IsEnabled = !executionManager.IsExecuting);
        }

        /// <summary>
        /// Compares only render mode, anti-alias level, line anti-aliasing and enhanced
        /// anti-aliasing. Returns true as soon as one stored value differs from the page.
        /// </summary>
        private bool HasChartSettingsChanged()
        {
            bool settingsHaveChanged = false;
            settingsHaveChanged = settingsHaveChanged ||
                                  Common.Properties.Settings.Default.ChartAntiAliasLevel !=
                                  SelectedChartAntiAliasLevel ||
                                  Common.Properties.Settings.Default.ChartEnhancedAntiAlias !=
                                  SelectedChartEnhancedAntiAlias ||
                                  Common.Properties.Settings.Default.ChartLineAntiAliasing !=
                                  SelectedChartLineAntiAliasing ||
                                  Common.Properties.Settings.Default.ChartRenderMode != SelectedChartRenderMode;
            return settingsHaveChanged;
        }

        /// <summary>
        /// Copies the stored chart values into the page. After this call, HasChartSettingsChanged
        /// returns false until the user edits one of them.
        /// </summary>
        private void SetChartSettingsValues()
        {
            SelectedChartAntiAliasLevel = Common.Properties.Settings.Default.ChartAntiAliasLevel;
            SelectedChartEnhancedAntiAlias = Common.Properties.Settings.Default.ChartEnhancedAntiAlias;
            SelectedChartLineAntiAliasing =
                Common.Properties.Settings.Default.ChartLineAntiAliasing;
            SelectedChartRenderMode = Common.Properties.Settings.Default.ChartRenderMode;
        }

        private void SetCsvExportValues()
        {
            // The change callbacks run during these two assignments. The field separator is set
            // first, so the stored decimal separator always survives; the field separator can come
            // back different from the stored one, e.g. a stored Comma with a stored Comma
            // decimal loads as Semicolon, and Save then counts it as changed.
            SelectedFieldSeparator = Common.Properties.Settings.Default.FieldSeparator;
            SelectedDecimalSeparator = Common.Properties.Settings.Default.DecimalSeparator;
        }

    }
}
