/*
 * Keeps the user's measurements and the air reference measurements in step with their file
 * containers, the chart and sweep settings, and the selected test cell. Initialize opens the
 * containers, loads the chart settings and subscribes to settings events, but the measurements are
 * only loaded once the global data manager reports it is ready. Settings changes recompute vacuum
 * capacitance and raw results, then push tuples into measurementValueUpdater. Those additions are
 * buffered over 300 ms and handed in batches to RecalculateCalibrationAsync, which passes them to
 * CalibrationManager. Dispose unhooks the handlers that Initialize and the ready handler attached.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.FileManagement.Interfaces;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Telemetry;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Data manager that owns the Measurements and AirReferenceMeasurements objects, saves
    /// collection changes to the file containers, and computes resistance, specific resistance,
    /// sample thickness and vacuum capacitance for a measurement under the selected test cell.
    /// </summary>
    public class MeasurementsManager : DataManagerBase<GlobalDataManager>
    {
        /// <summary>
        /// Names passed to File.OpenContainer in Initialize; each container holds one file per
        /// measurement.
        /// </summary>
        public static readonly String MeasurementsContainerName = "Measurements";
        public static readonly String AirReferenceMeasurementsContainerName = "AirReferenceMeasurements";
        /// <summary>
        /// Queue of recalibration requests. Item1 is the measurement, Item2 its sort priority,
        /// Item3 marks an air calibration and Item4 asks for vacuum capacitance recalculation.
        /// Every add in this class passes true for Item3 and false for Item4. Initialize subscribes
        /// to additions to this collection, and the Dispose path ends that subscription.
        /// </summary>
        private readonly ObservableCollection<Tuple<Measurement, Int32, Boolean, Boolean>> measurementValueUpdater = new ObservableCollection<Tuple<Measurement, Int32, Boolean, Boolean>>();
        /// <summary>
        /// Filled in the ready handler from TestCellsManager; Initialize and Dispose walk it to
        /// attach and detach TestCell_PropertyChanged on each cell's settings.
        /// </summary>
        private Dictionary<ITestCellPlugin, List<ITestCell<ITestCellSettings>>> testCells;
        /// <summary>
        /// Taken from the global data manager in the ready handler; it stays null until then, so
        /// TestCell_PropertyChanged does nothing before that point.
        /// </summary>
        private MeasurementsManager measurementManager;
        private IDisposable measurementValueUpdaterSubscriber;
        /// <summary>
        /// The two handler objects are kept as fields so Dispose can remove exactly the instances
        /// that were subscribed.
        /// </summary>
        private GlobalEventHandler globalDataManagerReadyHandler;
        private GlobalEventHandler<NotifyCollectionChangedEventArgs> measurementsCollectionChangedHandler;
        /// <summary>
        /// Cached in Initialize; AvailableReferenceMeasurements, CalculateSpecificResistance and
        /// the load and add paths read the selected test cell and the measurement grid through it.
        /// </summary>
        private GeneralSettingsManager generalSettingsManager;

        /// <summary>
        /// Calculates the resistance.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="current">The current in A.</param>
        /// <returns>Nullable{Double}.</returns>
        public static Double? CalculateResistance(Measurement measurement, Double? current) {
            // A null current, measurement, settings or DC output voltage gives null. A zero
            // current is not caught; double division then gives an infinity, or NaN when the
            // voltage is also zero.
            if (current == null || measurement?.Settings?.OutputVoltageDirectCurrent == null) {
                return null;
            }

            // Ohm's law: for a voltage of 1000 and a current of 0.002, the result is 1000 / 0.002
            // = 500000.
            return measurement.Settings.OutputVoltageDirectCurrent/current;
        }


        private IFileContainer measurementsContainer;
        public IFileContainer MeasurementsContainer
        {
            get { return measurementsContainer; }
            // Each setter below returns early when the value is unchanged, so PropertyChanged is
            // raised only on a real change.
            private set
            {
                if (Equals(measurementsContainer, value)) return;
                measurementsContainer = value;
                OnPropertyChanged(nameof(MeasurementsContainer));
            }
        }
        private IFileContainer airReferenceMeasurementsContainer;
        public IFileContainer AirReferenceMeasurementsContainer
        {
            get { return airReferenceMeasurementsContainer; }
            private set
            {
                if (Equals(airReferenceMeasurementsContainer, value)) return;
                airReferenceMeasurementsContainer = value;
                OnPropertyChanged(nameof(AirReferenceMeasurementsContainer));
            }
        }

        private Measurements measurements;
        public Measurements Measurements
        {
            get { return measurements; }
            private set
            {
                if (Equals(measurements, value)) return;
                measurements = value;
                OnPropertyChanged(nameof(Measurements));
            }
        }
        private AirReferenceMeasurements airReferenceMeasurements;
        public AirReferenceMeasurements AirReferenceMeasurements
        {
            get { return airReferenceMeasurements; }
            private set
            {
                if (Equals(airReferenceMeasurements, value)) return;
                airReferenceMeasurements = value;
                // AvailableReferenceMeasurements is derived from this object, so its change notice
                // is raised too.
                OnPropertyChanged(nameof(AvailableReferenceMeasurements));
                OnPropertyChanged(nameof(AirReferenceMeasurements));
            }
        }

        /// <summary>
        /// The first air reference measurement is always offered; the second is added only when the
        /// selected test cell type allows multiple reference measurements. The list must hold at
        /// least one entry, or two for such a type, or the index access throws. It also needs
        /// generalSettingsManager, so it can only be read after Initialize.
        /// </summary>
        public List<Measurement> AvailableReferenceMeasurements
        {
            get
            {
                var testCell = SpectanoApp.Current.GlobalDataManager.Get<TestCellsManager>()
                    .GetTestCellType(generalSettingsManager.TestCellSettings
                        .SelectedTestCellSettingsId);
                List<Measurement> availableReferenceMeasurements =
                    new List<Measurement> {this.airReferenceMeasurements.Measurements[0]};

                if (testCell.AllowMultipleReferenceMeasurements) {
                    availableReferenceMeasurements.Add(this.airReferenceMeasurements.Measurements[1]);
                }

                return availableReferenceMeasurements;
            }
        }

        private ChartSettings chartSettings;
        public ChartSettings ChartSettings
        {
            get { return chartSettings; }
            private set
            {
                if (Equals(chartSettings, value)) return;
                chartSettings = value;
                OnPropertyChanged(nameof(ChartSettings));
            }
        }
        private ChartSettings referenceChartSettings;

        public ChartSettings ReferenceChartSettings
        {
            get { return referenceChartSettings; }
            private set
            {
                if (Equals(referenceChartSettings, value)) return;
                referenceChartSettings = value;
                OnPropertyChanged(nameof(ReferenceChartSettings));
            }
        }
        private SweepSettings sweepSettings;
        public SweepSettings SweepSettings
        {
            get { return sweepSettings; }
            private set
            {
                if (Equals(sweepSettings, value)) return;
                sweepSettings = value;
                OnPropertyChanged(nameof(SweepSettings));
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize(GlobalDataManagerBase globalDataManager) {
            base.Initialize(globalDataManager);
            // Tuples added to measurementValueUpdater are collected by BufferWhenAvailable with a
            // 300 ms span. Each batch is handed as a list to RecalculateCalibrationAsync, so
            // several quick settings changes lead to one calibration run.
            this.measurementValueUpdaterSubscriber = this.measurementValueUpdater.ValuesAdded()
                .BufferWhenAvailable(TimeSpan.FromMilliseconds(300))
                .Subscribe(async x => await this.RecalculateCalibrationAsync(x).ConfigureAwait(false));

            // Fetched before the ready handler and the event subscriptions below, which both read
            // it.
            this.generalSettingsManager = this.GlobalDataManager.Get<GeneralSettingsManager>();

            // open measurement containers
            this.AirReferenceMeasurementsContainer =
                this.GlobalDataManager.File.OpenContainer(
                    AirReferenceMeasurementsContainerName);
            // The containers are only opened here; their files are read later by the load methods
            // in the ready handler.
            this.MeasurementsContainer =
                this.GlobalDataManager.File.OpenContainer(
                    MeasurementsContainerName);

            this.globalDataManagerReadyHandler =
                new GlobalEventHandler(this, o => {
                    // airReferenceMeasurements have to load first, because they are used in Measurements (see LoadMeasurements)
                    this.LoadAirReferenceMeasurements();
                    this.LoadMeasurements();

                    // Created only after LoadMeasurements has filled the collection. As a result,
                    // the loaded measurements are not written back to the container, and later
                    // adds and removes are.
                    this.measurementsCollectionChangedHandler =
                        new GlobalEventHandler<NotifyCollectionChangedEventArgs>(this, Measurements_CollectionChanged, 50, false);
                    this.Measurements.MeasurementCollection.CollectionChangedWithPriority.Subscribe(
                        measurementsCollectionChangedHandler);

                    // if no measurement is available, add a default one
                    if (Measurements.MeasurementCollection.Count == 0) {
                        // Added after the collection handler is subscribed, so this default
                        // measurement is saved to the container like any other.
                        AddMeasurement(new Measurement());
                    }

                    // Both calls overwrite MeasurementType on every trace. Because ChartSettings
                    // is applied last, its DataResultView decides the type left on the traces.
                    this.UpdateSettings(this.ReferenceChartSettings);
                    this.UpdateSettings(this.ChartSettings);

                    this.testCells = SpectanoApp.Current.GlobalDataManager.Get<TestCellsManager>().TestCells;
                    this.measurementManager = SpectanoApp.Current.GlobalDataManager.Get<MeasurementsManager>();

                    // Any property change on any test cell's settings now leads to a vacuum
                    // capacitance update for the selected cell.
                    foreach (var pluginCells in this.testCells) {
                        pluginCells.Value.ForEach(t => t.Settings.PropertyChanged += this.TestCell_PropertyChanged);
                    }
                }, EventPriorities.MeasurementsManagerInitialize, true);
            SpectanoApp.Current.GlobalDataManagerReady.Subscribe(
                this.globalDataManagerReadyHandler);

            // The ready handler reads ChartSettings and ReferenceChartSettings, so these must be
            // set before that handler runs.
            this.SweepSettings = this.generalSettingsManager.SweepSettings;
            ChartSettings = GlobalDataManager.File.GetOrCreateFile<ChartSettings>();
            // The reference chart settings live in their own file, apart from the default
            // ChartSettings file loaded above.
            ReferenceChartSettings = GlobalDataManager.File.GetOrCreateFile<ChartSettings>("ReferenceChartSettings.xml");

            // assign axes to access properties
            this.chartSettings.AxesSettings.ToList().ForEach(a => a.Value.InitializeAccessProperties(a.Key));
            this.referenceChartSettings.AxesSettings.ToList()
                .ForEach(a => a.Value.InitializeAccessProperties(a.Key));

            // Each of these four subscriptions is removed again in Dispose.
            this.generalSettingsManager.TestCellSettings.PropertyChanged += this.TestCellSettings_PropertyChanged;
            this.chartSettings.PropertyChanged += this.ChartSettings_PropertyChanged;
            this.referenceChartSettings.PropertyChanged += this.ReferenceSettings_PropertyChanged;
            this.SweepSettings.PropertyChanged += this.SweepSettings_PropertyChanged;

            this.EndInitialization();
        }

        /// <summary>
        /// Validates current settings and sets the ErrorMessgae
        /// </summary>
        public void Validate() {
            // Each measurement is validated before its collection, first for the normal
            // measurements and then for the air references. The handlers call this on a sample
            // thickness or test mode change.
            this.Measurements.MeasurementCollection.ToList().ForEach(m => m.Validate());
            this.Measurements.Validate();

            this.AirReferenceMeasurements.Measurements.ToList().ForEach(m => m.Validate());
            this.AirReferenceMeasurements.Validate();
        }

        /// <summary>
        /// calculates the specific resistance
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="current">current in A</param>
        /// <returns></returns>
        public Double? CalculateSpecificResistance(
            Measurement measurement,
            Double? current) {
            // Specific resistance is resistance times electrode area divided by sample thickness.
            // For example, R = 500000, area = 0.01 and thickness = 0.002 give 500000 * 0.01 /
            // 0.002 = 2500000. A null resistance or thickness makes the result null through lifted
            // nullable arithmetic.
            if (current == null) {
                return null;
            }

            // Area of the currently selected test cell, not one stored with the measurement.
            var area = GlobalDataManager.SpectanoApp.GlobalDataManager.Get<TestCellsManager>()
                .GetTestCell(this.generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId).Area;

            // GetSampleThickness returns the air gap height for air reference measurements, so
            // they get the same formula with the gap as length.
            var length = this.GetSampleThickness(measurement);
            var resistance = MeasurementsManager.CalculateResistance(measurement, current);
            var specificResistance = resistance*area/length;

            // AsString writes missing inputs as "null", so the log shows which input made the
            // result null.
            Log.Write(
                () =>
                    $"CalculateSpecificResistance: current = {AsString(current)}; resistance = {AsString(resistance)}; " +
                    $"area = {AsString(area)}; length = {AsString(length)} => specificResistance = {AsString(specificResistance)}"
                , nameof(SolbeLor.Tools.Common.Logging.Categories.Generic));

            return specificResistance;
        }
        /// <summary>
        /// Calculates the VacCapacitance.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns>Nullable{Double}.</returns>
        public Double? CalculateVacuumCapacitance(Measurement measurement)
        {
            if (measurement == null)
            {
                return null;
            }

            TestCellsManager testCellsManager =
                this.GlobalDataManager.SpectanoApp.GlobalDataManager.Get<TestCellsManager>();
            TestCellSettings testCellSettings = this.generalSettingsManager.TestCellSettings;
            ITestCell<ITestCellSettings> testCell =
                testCellsManager.GetTestCell(testCellSettings.SelectedTestCellSettingsId);

            // IsOthersType is checked before the test cell returned above is used, so that cell
            // only matters for the computed branch.
            if (testCellsManager.IsOthersType(testCellSettings.SelectedTestCellSettingsId))
            {
                return this.CalculateOthersTestCellVacuumCapacitance(measurement);
            }

            return this.CalculateTestCellVacuumCapacitance(measurement, testCell);
        }

        /// <summary>
        /// Gets the sample thickness.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns>Nullable{Double}.</returns>
        public Double? GetSampleThickness(Measurement measurement)
        {
            // For normal measurements this is the thickness from their settings. For air
            // references it is the air gap height stored per test cell type.
            if (measurement == null)
            {
                return null;
            }

            // The test cell type's Id is the key of the AirGapHeight1 and AirGapHeight2
            // dictionaries.
            var testCellSettings = this.GlobalDataManager.Get<GeneralSettingsManager>().TestCellSettings;
            ITestCellPlugin testCellPlugin =
                this.GlobalDataManager.Get<TestCellsManager>()
                    .GetTestCellType(testCellSettings.SelectedTestCellSettingsId);

            if (!this.IsAirReferenceMeasurement(measurement))
            {
                return measurement.Settings.SampleThickness.SampleThickness;
            }

            // Position 0 maps to AirGapHeight1 and position 1 to AirGapHeight2; any other position
            // yields null.
            switch (this.AirReferenceMeasurementIndex(measurement))
            {
                case 0:
                    // With no stored gap for this test cell type the thickness is null, so later
                    // resistance and capacitance results become null as well.
                    if (!this.AirReferenceMeasurements.AirGapHeight1.ContainsKey(testCellPlugin.Id))
                    {
                        return null;
                    }

                    return this.AirReferenceMeasurements.AirGapHeight1[testCellPlugin.Id];
                case 1:
                    if (!this.AirReferenceMeasurements.AirGapHeight2.ContainsKey(testCellPlugin.Id))
                    {
                        return null;
                    }

                    return this.AirReferenceMeasurements.AirGapHeight2[testCellPlugin.Id];
                default:
                    return null;
            }
        }

        /// <summary>
        /// Determines whether the specified measurement is air reference measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns><c>true</c> if the specified measurement is air reference measurement; otherwise, <c>false</c>.</returns>
        public bool IsAirReferenceMeasurement(Measurement measurement)
        {
            // Matches by reference, so an equal but separate Measurement object is not treated as
            // an air reference.
            return AirReferenceMeasurements.Measurements.Any(m => ReferenceEquals(m, measurement));
        }

        /// <summary>
        /// Gets the index of the air reference measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns>System.Int32.</returns>
        public int AirReferenceMeasurementIndex(Measurement measurement)
        {
            // Positions 0 and 1 are the ones that GetSampleThickness and the air reference
            // handlers treat as the first and second reference.
            return AirReferenceMeasurements.Measurements.IndexOf(measurement);
        }

        /// <summary>
        /// Entry point used by the test cell and test cell settings handlers.
        /// </summary>
        public void UpdateVacuumCapacitance()
        {
            UpdateMeasurementsVacuumCapacitance();
        }

        public void UpdateMeasurementsVacuumCapacitance()
        {
            var testCellManager = GlobalDataManager.SpectanoApp.GlobalDataManager.Get<TestCellsManager>();
            var testCell = testCellManager.GetTestCell(
                GlobalDataManager.Get<GeneralSettingsManager>().TestCellSettings.SelectedTestCellSettingsId);
            // Nothing is done without a selected cell, or for a cell with the Others plugin Id.
            // For that case, the capacitance methods read the stored VacuumCapacity instead of
            // computing it, so this step would overwrite user-entered values.
            if (testCell == null || testCell.Id == CommonDefinitions.OthersPluginId) return;

            // Only the normal measurements are updated here; air references get their capacitance
            // through AddMeasurementToValueUpdater and RecalculateRawResults.
            Measurements.MeasurementCollection.ToList().ForEach(
                m =>
                {
                    // Measurements without a sample thickness object keep their current vacuum
                    // capacity.
                    if (m?.Settings?.SampleThickness != null)
                    {
                        m.Settings.VacuumCapacitance.VacuumCapacity =
                            testCell.CalculateVacuumCapacity(m.Settings?.SampleThickness?.SampleThickness);
                    }
                });
        }

        /// <summary>
        /// Adds the measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        public void AddMeasurement(Measurement measurement) {
            // New position is one past the highest in use, or 1 for an empty collection. Positions
            // 1, 2 and 5 give 6; gaps left by removals are not reused.
            measurement.Position = Measurements.MeasurementCollection.Any()
                ? Measurements.MeasurementCollection.Max(m => m.Position) + 1
                : 1;
            // The trace must exist before the add, because listeners on the collection see the
            // measurement as soon as it is added.
            this.InitializeTrace(measurement);
            // Through Measurements_CollectionChanged this add also writes the measurement to the
            // container, once the ready handler has subscribed it.
            Measurements.MeasurementCollection.Add(measurement);
            if (measurement.Settings != null) {
                measurement.Settings.PropertyChanged += MeasurementSettings_PropertyChanged;
            }
            this.generalSettingsManager.MeasurementInformationGrid.AddRow(measurement, ChartView.Measurement);
        }

        /// <summary>
        /// Removes the measurement.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        public void RemoveMeasurement(Measurement measurement) {
            // The handler is detached before Dispose, so a disposed measurement no longer reaches
            // MeasurementSettings_PropertyChanged.
            if (measurement.Settings != null) {
                measurement.Settings.PropertyChanged -= MeasurementSettings_PropertyChanged;
            }
            // The collection handler deletes the measurement's file from the container by Name.
            Measurements.MeasurementCollection.Remove(measurement);
            this.generalSettingsManager.MeasurementInformationGrid.RemoveRow(measurement);
            measurement.Dispose();

            // The collection is never left empty after a removal; a fresh measurement with the
            // next free name takes the last one's place.
            if (Measurements.MeasurementCollection.Count < 1) {
                var measurementNew = new Measurement {
                    MeasurementName = Measurements.CalculateNextFreeMeasurementName()
                };
                AddMeasurement(measurementNew);
            }
        }

        /// <summary>
        /// Removes all measurements.
        /// </summary>
        public void RemoveAllMeasurements()
        {
            // Works on a snapshot, because RemoveMeasurement changes the collection. With three
            // measurements, removing the last one triggers a new default, so one fresh measurement
            // remains.
            measurements.MeasurementCollection.ToList().ForEach(this.RemoveMeasurement);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged
        ///   resources.
        /// </param>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                this.measurementValueUpdaterSubscriber?.Dispose();

                // Undoes the subscriptions from Initialize and from the ready handler, along with
                // the per-measurement handlers that AddMeasurement and LoadMeasurements attached.
                this.ChartSettings.PropertyChanged -= this.ChartSettings_PropertyChanged;
                this.ReferenceChartSettings.PropertyChanged -= this.ReferenceSettings_PropertyChanged;
                this.SweepSettings.PropertyChanged -= this.SweepSettings_PropertyChanged;

                this.generalSettingsManager.TestCellSettings.PropertyChanged -= this.TestCellSettings_PropertyChanged;


                this.Measurements.MeasurementCollection.CollectionChangedWithPriority.Remove(
                    measurementsCollectionChangedHandler);
                SpectanoApp.Current.GlobalDataManagerReady.Remove(this.globalDataManagerReadyHandler);
                this.Measurements.MeasurementCollection
                    .Where(m => m?.Settings != null)
                    .ToList().ForEach(
                        m => { m.Settings.PropertyChanged -= this.MeasurementSettings_PropertyChanged; });

                foreach (var pluginCells in testCells) {
                    pluginCells.Value.ForEach(t => t.Settings.PropertyChanged -= this.TestCell_PropertyChanged);
                }
            }
            base.Dispose(disposing);
        }

        private static String AsString(Double? value) {
            // Formats a nullable value for the log, with "null" for a missing value.
            return value?.ToString() ?? "null";
        }

        /// <summary>
        /// Picks the gap by name: a measurement named Reference1 uses AirGapHeight1, and any other
        /// name uses AirGapHeight2. A missing key for the test cell gives null.
        /// </summary>
        private static Double? CalculateAirGapHeight(
            AirReferenceMeasurements airReferenceMeasurements, Measurement measurement, Guid testCellId) {
            if (measurement.MeasurementName == ControlLabels.Reference1) {
                return airReferenceMeasurements.AirGapHeight1.ContainsKey(testCellId)
                    ? airReferenceMeasurements.AirGapHeight1[testCellId]
                    : (Double?) null;
            }

            return airReferenceMeasurements.AirGapHeight2.ContainsKey(testCellId)
                ? airReferenceMeasurements.AirGapHeight2[testCellId]
                : (Double?) null;
        }

        /// <summary>
        /// Writes c0 into the result of every FDS raw value of the measurement. A null c0 leaves
        /// the results as they are, and PDC values are not touched.
        /// </summary>
        private static void ApplyVacuumCapacitanceToMeasurementResults(Measurement measurement, Double? c0) {
            if (!c0.HasValue) {
                return;
            }

            foreach (var rawValue in measurement.Trace.RawValues.FdsValues.Values) {
                rawValue.Result.VacuumCapacitance = c0.Value;
            }
        }

        /// <summary>
        /// Works on one buffered batch. The flags are true when any entry in the batch sets them.
        /// The measurements are sorted by priority and then made distinct, so a measurement queued
        /// more than once is calibrated once. For example, (A, p), (Ref1, 0), (A, p) with p &gt; 0
        /// gives Ref1, A.
        /// </summary>
        private async Task RecalculateCalibrationAsync(IList<Tuple<Measurement, Int32, Boolean, Boolean>> measurements)
        {
            var isAirCalibration = measurements.Any(m => m.Item3);
            var recalculateVacuumCapacitance = measurements.Any(m => m.Item4);
            var measurementsToCalibrate = measurements.OrderBy(m => m.Item2).Select(m => m.Item1).Distinct();
            var calibrationManager = GlobalDataManager.Get<CalibrationManager>();

            // Without air reference settings the batch is dropped, not kept for later.
            if (!calibrationManager.HasAirReferenceSettings) {
                return;
            }

            // When the air reference is active and CheckAirReferenceSettings reports a message,
            // only the entries that are the two air reference measurements are calibrated.
            // ActiveAirReference is then cleared.
            if (calibrationManager.ActiveAirReference && !string.IsNullOrEmpty(calibrationManager.CheckAirReferenceSettings()))
            {
                var airMeasurements = measurementsToCalibrate.Where(m => ReferenceEquals(m, this.AirReferenceMeasurements.Measurements[0]) ||
                                                                      ReferenceEquals(m, this.AirReferenceMeasurements.Measurements[1]));

                await calibrationManager.CalibrateMeasurementsAsync(airMeasurements, isAirCalibration, recalculateVacuumCapacitance).ConfigureAwait(true);

                calibrationManager.ActiveAirReference = false;
            }
            else
            {
                await calibrationManager.CalibrateMeasurementsAsync(measurementsToCalibrate, isAirCalibration, recalculateVacuumCapacitance).ConfigureAwait(true);
            }
        }


        /// <summary>
        /// Only a change of the selected test cell matters. Normal measurements first get their
        /// vacuum capacity recomputed for the new cell. Then every air reference with results, and
        /// after it every normal measurement, recomputes c0 and raw results and is queued for
        /// calibration.
        /// </summary>
        private void TestCellSettings_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(TestCellSettings.SelectedTestCellSettingsId)) {
                this.UpdateVacuumCapacitance();
                
                // Air´reference measurements must be recalculated first because the other ones need the VacCapacity from those to calculate properly.
                this.AirReferenceMeasurements.Measurements.Where(a => a.ContainsResults).ToList().ForEach(
                    a => {
                        // Anything that is not the first air reference is treated as index 1,
                        // which also serves as its queue priority.
                        var airIndex = ReferenceEquals(this.AirReferenceMeasurements.Measurements[0], a) ? 0 : 1;
                        this.AddMeasurementToValueUpdater(a, airIndex, true);
                    });
                this.Measurements.MeasurementCollection.ToList().ForEach(
                    m => {
                        this.AddMeasurementToValueUpdater(m, CommonDefinitions.RecalibrateMeasurementDefaultPriority, true);
                    });
            }
        }

        /// <summary>
        /// For the Others test cell the first and second air reference use the stored
        /// C0OtherReference1 and C0OtherReference2. Any other measurement uses the VacuumCapacity
        /// stored in its settings.
        /// </summary>
        private Double? CalculateOthersTestCellVacuumCapacitance(Measurement measurement)
        {
            if (this.IsAirReferenceMeasurement(measurement))
            {
                if (ReferenceEquals(measurement, this.AirReferenceMeasurements.Measurements[0]))
                {
                    return this.AirReferenceMeasurements.C0OtherReference1;
                }

                if (ReferenceEquals(measurement, this.AirReferenceMeasurements.Measurements[1]))
                {
                    return this.AirReferenceMeasurements.C0OtherReference2;
                }
            }

            return measurement.Settings.VacuumCapacitance.VacuumCapacity;
        }

        /// <summary>
        /// For computed test cells an air reference uses the selected air gap height. It uses that
        /// height only when a gap is stored for the current test cell type, and passes null
        /// otherwise. A normal measurement uses its sample thickness.
        /// </summary>
        private Double? CalculateTestCellVacuumCapacitance(
            Measurement measurement, ITestCell<ITestCellSettings> testCell)
        {
            if (this.IsAirReferenceMeasurement(measurement))
            {
                // Here the selection is read from the TestCellSettings file, not through
                // generalSettingsManager.
                var testCellSettings = this.GlobalDataManager.File.GetFile<TestCellSettings>();
                Guid testCellTypeId = this.GlobalDataManager.Get<TestCellsManager>()
                    .GetTestCellType(testCellSettings.SelectedTestCellSettingsId).Id;

                Double? airGapHeight1 = null;
                Double? airGapHeight2 = null;

                if (AirReferenceMeasurements.AirGapHeight1.ContainsKey(testCellTypeId))
                {
                    airGapHeight1 = AirReferenceMeasurements.SelectedAirGapHeight1;
                }

                if (AirReferenceMeasurements.AirGapHeight2.ContainsKey(testCellTypeId))
                {
                    airGapHeight2 = AirReferenceMeasurements.SelectedAirGapHeight2;
                }

                if (ReferenceEquals(measurement, this.AirReferenceMeasurements.Measurements[0]))
                {
                    return testCell.CalculateVacuumCapacity(airGapHeight1);
                }

                if (ReferenceEquals(measurement, this.AirReferenceMeasurements.Measurements[1]))
                {
                    return testCell.CalculateVacuumCapacity(airGapHeight2);
                }
            }

            // With no settings or no thickness, null is passed to CalculateVacuumCapacity.
            return testCell.CalculateVacuumCapacity(measurement.Settings?.SampleThickness?.SampleThickness);
        }


        /// <summary>
        /// Builds a new Measurements object from every container file whose name contains
        /// "Measurement". Each loaded measurement gets its thickness helper initialized and its
        /// settings handler attached. Its FDS results receive the vacuum capacitance for the
        /// selected test cell, and it gets a grid row. The collection is then filled in Position
        /// order on the main window's dispatcher.
        /// </summary>
        private void LoadMeasurements()
        {
            this.Measurements = new Measurements();

            List<Measurement> orderedMeasurements = new List<Measurement>();

            // add loaded measurements
            var measurementFiles = this.MeasurementsContainer.GetFiles().Where(
                f => f.Contains("Measurement"));

            foreach (var measurementFile in measurementFiles)
            {
                var measurement = this.MeasurementsContainer.GetFile<Measurement>(measurementFile);
                // Read again in each pass through the loop and used for this measurement's vacuum
                // capacitance.
                var testCellSettings = this.GlobalDataManager.File.GetFile<TestCellSettings>();

                if (measurement?.Settings?.SampleThickness != null)
                {
                    measurement.Settings.SampleThickness.Initialize(
                        this.GlobalDataManager.Get<TestCellsManager>());
                }

                if (measurement?.Settings != null)
                {
                    measurement.Settings.PropertyChanged += this.MeasurementSettings_PropertyChanged;
                }

                // Uses the overload that reads the stored capacity for the Others plugin and
                // computes it from the sample thickness for any other plugin.
                var vacuumCapacitance = this.CalculateVacuumCapacitance(measurement, testCellSettings);
                ApplyVacuumCapacitanceToMeasurementResults(measurement, vacuumCapacitance);

                orderedMeasurements.Add(measurement);

                // trace already added to chart via measurementcollection changed event -> add only to grid
                this.generalSettingsManager.MeasurementInformationGrid.AddRow(measurement, ChartView.Measurement);
            }

            // Grid rows were added in file order above, while the collection is filled in Position
            // order.
            orderedMeasurements = orderedMeasurements.OrderBy(m => m.Position).ToList();
            // If any part of the chain to the dispatcher is null, Invoke is skipped and nothing is
            // added to the collection.
            this.GlobalDataManager?.SpectanoApp?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(
                () => { orderedMeasurements.ForEach(t => this.Measurements.MeasurementCollection.Add(t)); });
            ((NotifyDataErrorInfoBase)this.Measurements).PropertyChanged += this.Measurements_PropertyChanged;
        }

        /// <summary>
        /// Loads the air reference settings file and any stored air reference measurements. If
        /// there are none, InitializeMeasurements creates the default ones, and the first two are
        /// saved to the container. Each air reference then gets its vacuum capacitance applied, and
        /// grid rows are inserted for them.
        /// </summary>
        private void LoadAirReferenceMeasurements()
        {
            var testCellSettings = this.GlobalDataManager.File.GetFile<TestCellSettings>();
            List<Measurement> orderedAirReferenceMeasurements = new List<Measurement>();

            // GetOrCreateFile means a missing settings file gives a new object, not null.
            this.AirReferenceMeasurements = this.GlobalDataManager.File.GetOrCreateFile<AirReferenceMeasurements>();

            // load existing measurements
            var airReferenceMeasurementFiles = this.AirReferenceMeasurementsContainer.GetFiles().Where(
                f => f.Contains("Measurement"));

            foreach (var airReferenceMeasurementFile in airReferenceMeasurementFiles)
            {
                var airReferenceMeasurement =
                    this.AirReferenceMeasurementsContainer.GetFile<Measurement>(airReferenceMeasurementFile);

                orderedAirReferenceMeasurements.Add(airReferenceMeasurement);
            }

            // The defaults are written to the container at once, so the next load finds files.
            if (!orderedAirReferenceMeasurements.Any())
            {
                this.AirReferenceMeasurements.InitializeMeasurements();
                this.AirReferenceMeasurementsContainer.AddOrUpdate(
                    this.AirReferenceMeasurements.Measurements[0]);
                this.AirReferenceMeasurementsContainer.AddOrUpdate(
                    this.AirReferenceMeasurements.Measurements[1]);
            }
            else
            {
                // add loaded measurements
                orderedAirReferenceMeasurements = orderedAirReferenceMeasurements.OrderBy(m => m.Position).ToList();
                this.GlobalDataManager?.SpectanoApp?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(
                    () =>
                    {
                        orderedAirReferenceMeasurements.ForEach(t => this.AirReferenceMeasurements.Measurements.Add(t));
                    });
            }

            // Uses the overload that chooses by MeasurementName, since the measurements are only
            // now being placed in the list.
            this.AirReferenceMeasurements.Measurements.ToList().ForEach(
                m =>
                {
                    var vacuumCapacitance = this.CalculateVacuumCapacitance(
                        this.AirReferenceMeasurements, m, testCellSettings);
                    MeasurementsManager.ApplyVacuumCapacitanceToMeasurementResults(m, vacuumCapacitance);
                });

            // When the Other test settings are selected, the air references get no grid rows.
            if (this.generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId !=
                CommonDefinitions.OtherTestSettingsId)
            {
                // Insert at correct position because order is important for measurementValueUpdater
                int airIndex = 0;
                this.AirReferenceMeasurements.Measurements.ToList().ForEach(
                    a => this.generalSettingsManager.MeasurementInformationGrid.InsertRow(airIndex++, a, ChartView.AirReference));
            }
            ((NotifyDataErrorInfoBase) this.AirReferenceMeasurements).PropertyChanged +=
                this.AirReferenceMeasurements_PropertyChanged;
        }

        /// <summary>
        /// Chooses by name: for the Others plugin, Reference1 gets C0OtherReference1 and any other
        /// name gets C0OtherReference2. For every other plugin, the capacity is computed from the
        /// air gap height stored for that plugin.
        /// </summary>
        private Double? CalculateVacuumCapacitance(
            AirReferenceMeasurements airReferenceMeasurements, Measurement measurement,
            TestCellSettings testCellSettings)
        {
            TestCellsManager testCellsManager = this.GlobalDataManager.Get<TestCellsManager>();
            ITestCellPlugin testCellPlugin = testCellsManager.GetTestCellType(testCellSettings.SelectedTestCellSettingsId);
            ITestCell<ITestCellSettings> testCell = testCellsManager.GetTestCell(
                testCellSettings.SelectedTestCellSettingsId);

            if (testCellPlugin.Id == CommonDefinitions.OthersPluginId)
            {
                return measurement.MeasurementName == ControlLabels.Reference1
                    ? airReferenceMeasurements.C0OtherReference1
                    : airReferenceMeasurements.C0OtherReference2;
            }

            return testCell.CalculateVacuumCapacity(
                CalculateAirGapHeight(airReferenceMeasurements, measurement, testCellPlugin.Id));
        }

        /// <summary>
        /// The capacity is always computed from the sample thickness first. For the Others plugin
        /// it is then replaced by the VacuumCapacity stored in the measurement's settings.
        /// </summary>
        private Double? CalculateVacuumCapacitance(
            Measurement measurement, TestCellSettings testCellSettings)
        {
            TestCellsManager testCellsManager = this.GlobalDataManager.Get<TestCellsManager>();
            ITestCellPlugin testCellPlugin = testCellsManager.GetTestCellType(testCellSettings.SelectedTestCellSettingsId);

            var c = testCellsManager.GetTestCell(testCellSettings.SelectedTestCellSettingsId)
                .CalculateVacuumCapacity(measurement.Settings?.SampleThickness?.SampleThickness);

            if (testCellPlugin.Id == CommonDefinitions.OthersPluginId)
            {
                c = measurement.Settings?.VacuumCapacitance?.VacuumCapacity;
            }

            return c;
        }


        /// <summary>
        /// An existing trace is kept. Otherwise a new trace is named after the measurement and
        /// given the next style. In both cases the type is set to Pdc for the PdcIpol view and to
        /// Fds for any other view. The cast assumes the trace is a DataTrace.
        /// </summary>
        private void InitializeTrace(Measurement measurement) {
            var trace = measurement.Trace ?? new DataTrace { TraceName = measurement.MeasurementName, Style = Measurements.CalculateNextStyle() };
            ((DataTrace)trace).MeasurementType = this.ChartSettings.DataResultView == ResultView.PdcIpol
                ? MeasurementType.Pdc
                : MeasurementType.Fds;

            measurement.Trace = trace;
        }


        /// <summary>
        /// Only a change of the result view changes trace types; other chart settings are ignored
        /// here.
        /// </summary>
        private void ChartSettings_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(ChartSettings.DataResultView)) {
                UpdateSettings(sender as ChartSettings);
            }
        }

        /// <summary>
        /// Does the same as the chart handler, then records the view change in telemetry together
        /// with whether the Stop command can currently execute.
        /// </summary>
        private void ReferenceSettings_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(ChartSettings.DataResultView)) {
                ChartSettings oldChartSettings = sender as ChartSettings;
                UpdateSettings(oldChartSettings);
                EventTracking.Measurement.ChangeChartView((ReferenceEquals(sender, ReferenceChartSettings) ? ReferenceChartSettings : ChartSettings).DataResultView, MeasurementCommands.Stop.CanExecute(null));
            }
        }

        /// <summary>
        /// Keeps the container in step with the collection: added measurements are saved and
        /// removed ones are deleted by Name. Other actions, such as Replace or Reset, leave the
        /// container as it is.
        /// </summary>
        private void Measurements_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Measurement newMeasurement in e.NewItems.OfType<Measurement>())
                {
                    this.MeasurementsContainer.AddOrUpdate(newMeasurement);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (Object removedItem in e.OldItems)
                {
                    String measurementName = ((Measurement)removedItem).Name;
                    this.MeasurementsContainer.Remove(measurementName);
                }
            }
        }

        /// <summary>
        /// Reacts when the vacuum capacitance object or its capacity is reported as changed. It
        /// only acts when the sender is a VacuumCapacitanceBase. Every normal measurement whose
        /// settings hold that object, compared with ==, recomputes its raw results with the new
        /// capacity and is queued at the default priority.
        /// </summary>
        private void MeasurementSettings_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MeasurementSettings.VacuumCapacitance) ||
                e.PropertyName == nameof(VacuumCapacitanceBase.VacuumCapacity))
            {
                var vac = sender as VacuumCapacitanceBase;
                if (vac != null)
                {
                    Measurements.MeasurementCollection.Where(m => m.Settings.VacuumCapacitance == vac)
                        .ToList()
                        .ForEach(
                            m =>
                            {
                                m.RecalculateRawResults(vac.VacuumCapacity);
                                this.measurementValueUpdater.Add(new Tuple<Measurement, Int32, Boolean, Boolean>(
                                    m, CommonDefinitions.RecalibrateMeasurementDefaultPriority, true, false));
                            });
                }
            }
        }
        /// <summary>
        /// Single path through which the chart settings update the measurement types.
        /// </summary>
        private void UpdateSettings(ChartSettings chartSettings) {
            this.UpdateMeasurementType(chartSettings);
        }

        // update Measurementtype
        private void UpdateMeasurementType(ChartSettings chartSettings) {
            // Normal and air reference traces both get Pdc for the PdcIpol view and Fds for any
            // other view.
            foreach (var measurement in Measurements.MeasurementCollection) {
                ((DataTrace)measurement.Trace).MeasurementType = chartSettings.DataResultView == ResultView.PdcIpol
                    ? MeasurementType.Pdc
                    : MeasurementType.Fds;
            }
            foreach (var measurement in AirReferenceMeasurements.Measurements) {
                var trace = ((DataTrace)measurement.Trace);
                trace.MeasurementType = chartSettings.DataResultView == ResultView.PdcIpol
                    ? MeasurementType.Pdc
                    : MeasurementType.Fds;
            }
        }

        private void AirReferenceMeasurements_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A toggle of the active air reference is tracked along with whether the settings are
            // valid, meaning CheckAirReferenceSettings returned an empty message.
            if (e.PropertyName == nameof(SpectanoAnalyzerSuite.Common.Settings.AirReferenceMeasurements.ActiveAirReference))
            {
                Boolean calibrationValid = String.IsNullOrEmpty(this.GlobalDataManager.Get<CalibrationManager>().CheckAirReferenceSettings());
                EventTracking.Measurement.DeActivateAirReference(airReferenceMeasurements.ActiveAirReference, calibrationValid);
            }
            // A new selected capacitance for one reference recomputes and queues only the matching
            // air reference, and only if it has results. Afterwards every normal measurement is
            // queued without recomputing its own capacitance, so calibration runs against the
            // updated reference.
            if (e.PropertyName == nameof(SpectanoAnalyzerSuite.Common.Settings.AirReferenceMeasurements.SelectedVacuumCapacitance1) ||
                          e.PropertyName == nameof(SpectanoAnalyzerSuite.Common.Settings.AirReferenceMeasurements.SelectedVacuumCapacitance2))
            {
                this.AirReferenceMeasurements.Measurements.Where(a => a.ContainsResults).ToList().ForEach(
                    a => {
                        var airIndex = ReferenceEquals(this.AirReferenceMeasurements.Measurements[0], a) ? 0 : 1;
                        if (airIndex == 0 && e.PropertyName == nameof(SpectanoAnalyzerSuite.Common.Settings.AirReferenceMeasurements.SelectedVacuumCapacitance1))
                        {
                            this.AddMeasurementToValueUpdater(a, airIndex, true);
                        }
                        if (airIndex == 1 && e.PropertyName == nameof(SpectanoAnalyzerSuite.Common.Settings.AirReferenceMeasurements.SelectedVacuumCapacitance2))
                        {
                            this.AddMeasurementToValueUpdater(a, airIndex, true);
                        }
                    });
                this.Measurements.MeasurementCollection.ToList().ForEach(
                    m => {
                        this.AddMeasurementToValueUpdater(m, CommonDefinitions.RecalibrateMeasurementDefaultPriority, false);
                    });
            }
        }

        /// <summary>
        /// When asked, c0 is computed with the public CalculateVacuumCapacitance and the raw
        /// results are rebuilt before queuing. In either case, the tuple is queued with the air
        /// calibration flag set and without capacitance recalculation.
        /// </summary>
        private void AddMeasurementToValueUpdater(Measurement measurement, Int32 priority, Boolean recalculateVacuumCapacitance)
        {
            if (recalculateVacuumCapacitance)
            {
                Double? c0 = this.CalculateVacuumCapacitance(measurement);
                measurement.RecalculateRawResults(c0);
            }
            this.measurementValueUpdater.Add(new Tuple<Measurement, Int32, Boolean, Boolean>(measurement, priority, true, false));
        }

        private void Measurements_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A change of sample thickness revalidates all measurements and air references.
            if (e.PropertyName == nameof(MeasurementSettings.SampleThickness))
            {
                this.Validate();
            }
        }

        private void SweepSettings_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // A change of test mode revalidates all measurements and air references, since
            // validity can depend on it.
            if (e.PropertyName == nameof(SpectanoAnalyzerSuite.Common.Settings.SweepSettings.TestMode))
            {
                this.Validate();
            }
        }

        private void TestCell_PropertyChanged(Object sender, PropertyChangedEventArgs e) {
            // HasContentChanged is reported alongside real changes, so handling it too would
            // repeat the update.
            if (e.PropertyName == nameof(NotifyDataErrorInfoBase.HasContentChanged)) {
                // avoid spamming TestCell_PropertyChanged events
                return;
            }

            // Whichever cell raised the event, the capacity is recomputed for the currently
            // selected test cell.
            this.measurementManager?.UpdateVacuumCapacitance();
        }
    }
}
