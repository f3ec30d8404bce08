/*
 * Loads the general, sweep, test cell and general test settings documents from the global file
 * container during Initialize and exposes them as change-notifying properties. Once the global
 * data manager signals it is ready, sweep setting changes are collected into batches, and all
 * results are cleared silently unless every change in a batch is a bookkeeping property or
 * settings are locked. A change of the selected test cell, and the ready event itself, run
 * UpdateSampleThickness, which re-initializes each measurement's settings with the current sweep
 * settings and the selected test cell. Dispose detaches the handlers that Initialize attached.
 */
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.TestCells.Common;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Manages general settings identified using <see cref="IFileContainer"/>.
    /// </summary>
    public class GeneralSettingsManager : DataManagerBase<GlobalDataManager>
    {
        private GeneralSettings _generalSettings;
        private SweepSettings _sweepSettings;
        private TestCellSettings _testCellSettings;
        private GeneralTestSettings _generalTestSettings;
        private MeasurementInformationGrid _measurementInformationGrid;

        /// <summary>
        /// Global event handler for global data manager ready event.
        /// </summary>
        private GlobalEventHandler _globalDataManagerReadyHandler;

        /// <summary>
        /// Both stay null until the ready handler built in Initialize runs, so nothing listens for
        /// batched sweep changes before the global data manager is ready.
        /// </summary>
        private IObservable<PropertyChangedEventArgs> _sweepSettingsPropertyChanged;
        private IDisposable _sweepSettingsPropertyChangedSubscriber;

        /// <summary>
        /// The general settings.
        /// </summary>
        /// <value>
        /// The general settings.
        /// </value>
        public GeneralSettings GeneralSettings
        {
            get => _generalSettings;
            private set
            {
                // Assigning the instance already held raises no PropertyChanged; the other setters
                // follow the same rule.
                if (Equals(_generalSettings, value)) return;
                _generalSettings = value;
                OnPropertyChanged(nameof(GeneralSettings));
            }
        }

        /// <summary>
        /// The sweep settings.
        /// </summary>
        /// <value>
        /// The sweep settings.
        /// </value>
        public SweepSettings SweepSettings
        {
            get => _sweepSettings;
            private set
            {
                if (Equals(_sweepSettings, value)) return;
                _sweepSettings = value;
                OnPropertyChanged(nameof(SweepSettings));
            }
        }

        /// <summary>
        /// The test cell settings.
        /// </summary>
        /// <value>
        /// The test cell settings.
        /// </value>
        public TestCellSettings TestCellSettings
        {
            get => _testCellSettings;
            private set
            {
                if (Equals(_testCellSettings, value)) return;
                _testCellSettings = value;
                OnPropertyChanged(nameof(TestCellSettings));
            }
        }

        /// <summary>
        /// The general test settings.
        /// </summary>
        /// <value>
        /// The general test settings.
        /// </value>
        public GeneralTestSettings GeneralTestSettings
        {
            get => _generalTestSettings;
            private set
            {
                if (Equals(_generalTestSettings, value)) return;
                _generalTestSettings = value;
                OnPropertyChanged(nameof(GeneralTestSettings));
            }
        }

        /// <summary>
        /// Gets the measurement information grid.
        /// </summary>
        /// <value>
        /// The measurement information grid.
        /// </value>
        public MeasurementInformationGrid MeasurementInformationGrid
        {
            get => _measurementInformationGrid;
            private set
            {
                if (Equals(_measurementInformationGrid, value)) return;
                _measurementInformationGrid = value;
                OnPropertyChanged(nameof(MeasurementInformationGrid));
            }
        }

        /// <summary>
        /// Initializes this instance. It is designed to be called once before instance is used.
        /// </summary>
        public override void Initialize(GlobalDataManagerBase globalDataManager)
        {
            base.Initialize(globalDataManager);
            MeasurementInformationGrid = new MeasurementInformationGrid(GlobalDataManager.SpectanoApp);
            GeneralSettings = GlobalDataManager.File.GetOrCreateFile<GeneralSettings>();
            SweepSettings = GlobalDataManager.File.GetOrCreateFile<SweepSettings>();
            // This direct handler only forwards a telemetry flag; clearing results goes through
            // the separate batched subscription created in the ready handler.
            SweepSettings.PropertyChanged += SweepSettings_PropertyChanged;
            // Each automatic and custom sampling point setting gets a reference to the sweep
            // settings just loaded. ToList takes a snapshot of the key/value entries so ForEach
            // can be used.
            SweepSettings.AutoSamplingPointSettings.ToList().ForEach(s => s.Value.Initialize(SweepSettings));
            SweepSettings.CustomSamplingPointSettings.ToList().ForEach(s => s.Value.Initialize(SweepSettings));
            TestCellSettings = GlobalDataManager.File.GetOrCreateFile<TestCellSettings>();
            TestCellSettings.PropertyChanged += TestCellSettings_PropertyChanged;
            GeneralTestSettings = GlobalDataManager.File.GetOrCreateFile<GeneralTestSettings>();
            // The lambda runs when GlobalDataManagerReady is raised, so it can rely on other
            // managers such as TestCellsManager and MeasurementsManager being available.
            _globalDataManagerReadyHandler = new GlobalEventHandler(this, e =>
            {
                // Adapts SweepSettings.PropertyChanged into a stream of event args, dropping the
                // sender. The underlying handler is attached only when the stream is subscribed
                // and detached when the subscription is disposed.
                _sweepSettingsPropertyChanged = Observable.FromEvent<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => (s, a) => h(a),
                    h => SweepSettings.PropertyChanged += h,
                    h => SweepSettings.PropertyChanged -= h);
                // Change args are grouped using CommonDefinitions.SweepSettingsUnlockingDelayTime
                // as a millisecond span, and SweepSettingsChangedHandler receives each group as
                // one collection.
                _sweepSettingsPropertyChangedSubscriber = _sweepSettingsPropertyChanged
                    .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.SweepSettingsUnlockingDelayTime))
                    .Subscribe(SweepSettingsChangedHandler);
                // Runs once at readiness so existing measurements are initialized with the
                // selected test cell before any selection change occurs.
                UpdateSampleThickness();
            }, 45, true);
            // Subscribed only after the handler is fully built.
            SpectanoApp.Current.GlobalDataManagerReady.Subscribe(_globalDataManagerReadyHandler);
            EndInitialization();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The subscriber is null if the ready event never fired, hence the
                // null-conditional call.
                _sweepSettingsPropertyChangedSubscriber?.Dispose();
                _sweepSettingsPropertyChanged = null;
                SweepSettings.PropertyChanged -= SweepSettings_PropertyChanged;
                TestCellSettings.PropertyChanged -= TestCellSettings_PropertyChanged;
                // Removing the ready handler stops the lambda from creating a subscription after
                // disposal.
                SpectanoApp.Current.GlobalDataManagerReady.Remove(_globalDataManagerReadyHandler);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns true for property names whose change alone must not clear measurement results:
        /// the formatted total sweep time, the content-changed flag and the error flag.
        /// </summary>
        private static bool ClearResultsIgnoreFilter(PropertyChangedEventArgs p)
        {
            return (p.PropertyName == nameof(SweepSettings.TotalSweepTimeFormatted) ||
                    p.PropertyName == nameof(SweepSettings.HasContentChanged) ||
                    p.PropertyName == nameof(SweepSettings.HasErrors));
        }

        #region SweepSettings Changed Handling

        /// <summary>
        /// Handler for selected test cell or sweep settings changes.
        /// </summary>
        /// <param name="propertiesChangedEventArgs">The properties changed event arguments.</param>
        private void SweepSettingsChangedHandler(System.Collections.Generic.IEnumerable<PropertyChangedEventArgs> propertiesChangedEventArgs)
        {
            // A batch of only HasContentChanged and HasErrors returns here. A batch that adds any
            // other property name clears results. All also returns true for an empty batch, so an
            // empty batch clears nothing.
            if (propertiesChangedEventArgs.All(ClearResultsIgnoreFilter)) return;
            ClearAllResults();
        }

        private void SweepSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The telemetry call receives the inverted flag, so true means stable PDC data will be
            // recalculated.
            if (e.PropertyName == nameof(SweepSettings.DoNotRecalculateStablePdcData))
            {
                Telemetry.EventTracking.Measurement.RecalculatePdcDataChanged(!SweepSettings.DoNotRecalculateStablePdcData);
            }
        }

        private void ClearAllResults()
        {
            // Results are cleared only while GeneralSettings.UnlockSettings is true; the command
            // runs with a null parameter.
            if (GeneralSettings.UnlockSettings)
                MeasurementCommands.ClearAllResultsSilent.Execute(null);
        }

        #endregion

        #region Test Cell Settings Changed Handling

        private void TestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the selected test cell id leads to re-initializing measurement
            // settings.
            if (e.PropertyName.Equals(nameof(TestCellSettings.SelectedTestCellSettingsId)))
            {
                UpdateSampleThickness();
            }
        }

        /// <summary>
        /// Updates the sample thickness.
        /// </summary>
        private void UpdateSampleThickness()
        {
            // The test cell is looked up by the selected id through TestCellsManager. The
            // null-conditional yields null when no test cell matches that id.
            var testCellSettings = GlobalDataManager.SpectanoApp.GlobalDataManager.Get<TestCellsManager>()
                                                    .GetTestCell(TestCellSettings.SelectedTestCellSettingsId)?.Settings;
            // With no matching test cell, measurement settings are left untouched.
            if (testCellSettings == null) return;
            //Now update the sample thickness of all non analyzed measurement results.
            GlobalDataManager.Get<MeasurementsManager>().Measurements.MeasurementCollection.ToList()
                             .ForEach(m => m.Settings.Initialize(SweepSettings, testCellSettings,
                                                                 GlobalDataManager.File,
                                                                 GlobalDataManager.SpectanoApp.GlobalDataManager
                                                                            .Get<TestCellsManager>()));
        }

        #endregion
    }
}
