using Microsoft.Win32;
using SolbeLor.MaterialAnalyzer;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.FileManagement.Interfaces;
using SolbeLor.Tools.GUI.Controls;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Manager;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Manages global data accessible for all suits.
    /// </summary>
    public class GlobalDataManager : GlobalDataManagerBase
    {
        /// <summary>
        /// Global event handler for corrupt file content.
        /// </summary>
        private readonly GlobalEventHandler<string> _corruptFileContentHandler;

        /// <summary>
        /// The execution manager property changed event handler.
        /// </summary>
        private GlobalEventHandler<PropertyChangedEventArgs> _executionManagerPropertyChanged;

        /// <summary>
        /// Gets the instance of the spectano application.
        /// </summary>
        public SpectanoApp SpectanoApp { get; }

        public event EventHandler SuitesInitialized;

        /// <summary>
        /// Gets a value indicating whether this instance is suits initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is suits initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsSuitesInitialized { get; private set; }

        /// <summary>
        /// Gets the file container for documents to be loaded or saved.
        /// </summary>
        public IFileContainer File { get; }

        /// <summary>
        /// Gets the measurement suite.
        /// </summary>
        public SpectanoMeasurementSuite MeasurementSuite { get; private set; }

        //It is public for internal testing reasons. It is intended to be called via ctor of all global data manager only once.
        /// <summary>
        /// Initializes instance of <see cref="GlobalDataManager"/>.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="file"></param>
        public static Task<GlobalDataManager> CreateAsync(SpectanoApp app, IFileContainer file)
        {
            return new GlobalDataManager(app, file).InitializeDeviceAsync();
        }

        /// <summary>
        /// Initializes the serializers.
        /// If this call is moved into file container then we have a dependency to PdcMeasurementResult and FdsMeasurementResult.
        /// This moves commonly used classes into file management library.
        /// </summary>
        public static void InitializeSerializers()
        {
            ObservableDictionary<double, PdcMeasurementResult>.SerializeValue = PdcMeasurementResult.WriteResult;
            ObservableDictionary<double, PdcMeasurementResult>.DeserializeValue = PdcMeasurementResult.ReadResult;
            ObservableDictionary<double, FdsMeasurementResult>.SerializeValue = FdsMeasurementResult.WriteResult;
            ObservableDictionary<double, FdsMeasurementResult>.DeserializeValue = FdsMeasurementResult.ReadResult;
        }

        //It is encapsulated to inject dependency and ensure that it is done before the first use.
        private GlobalDataManager(SpectanoApp app, IFileContainer file)
        {
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;

            // File has not been assigned yet at this point in the constructor, so this removal
            // never runs here.
            File?.CorruptFileContent.Remove(_corruptFileContentHandler);
            if (_corruptFileContentHandler == null)
            {
                // The dialog call is marshalled to the main window's dispatcher because the
                // corrupt-file event can be raised off the UI thread; without a main window
                // nothing is shown.
                _corruptFileContentHandler = new GlobalEventHandler<string>(this, (s, e) =>
                {
                    app?.MainWindow?.Dispatcher.Invoke(() =>
                    {
                        // A container without a path is reported as a backup file instead of a
                        // named file.
                        string fileToShow = file.Path != null ? string.Format(ControlLabels.FileWithPath, file.Path) : ControlLabels.BackupFile;
                        MessageDialog.Show(app.MainWindow, string.Format(ControlLabels.ErrorDuringOpeningCorruptedFile, fileToShow, ConvertCorruptSection(e)),
                                           ControlLabels.SuiteCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    });
                }, 100, false);
            }

            SpectanoApp = app;
            File = file;
            // Subscribing here, before any manager loads files, means corruption found during the
            // first load is already reported.
            File.CorruptFileContent.Subscribe(_corruptFileContentHandler);

            SpectanoApp.DeviceManager.PropertyChanged += DeviceManager_PropertyChanged;
        }

        public override void InitializeManagers()
        {
            // The handler has to exist before ExecutionManager is created, so it can be subscribed
            // right after the managers are built.
            _executionManagerPropertyChanged =
                new GlobalEventHandler<PropertyChangedEventArgs>(this, ExecutionManager_PropertyChanged, 100, false);
            // Creation order matters: GeneralSettingsManager subscribes to the ready event and
            // later reads TestCellsManager and MeasurementsManager through Get.
            GetOrCreate<GeneralSettingsManager>();
            GetOrCreate<TestCellsManager>();
            GetOrCreate<MeasurementsManager>();
            GetOrCreate<CalibrationManager>();
            GetOrCreate<TracesManager>();
            GetOrCreate<ChartManager>();
            GetOrCreate<ExecutionManager>();
            GetOrCreate<CursorGridManager>();
            Get<ExecutionManager>().PropertyChangedWithPriority.Subscribe(_executionManagerPropertyChanged);
            base.InitializeManagers();
        }

        public Task ShutDownAsync()
        {
            // Runs the device shutdown on a pool thread so that disposing the device does not
            // block the caller.
            return Task.Run(ShutDown);
        }

        public GlobalDataManager InitializeSuite()
        {
            MeasurementSuite = SpectanoApp.DeviceManager.SpectanoMeasurementTaskHandler.CreateMeasurementSuite();
            // The event is raised before IsSuitesInitialized becomes true, so handlers still read
            // false.
            SuitesInitialized?.Raise(this, null);
            IsSuitesInitialized = true;
            return this;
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
                // Assumes InitializeManagers has run; without it there is no ExecutionManager to
                // unsubscribe from.
                Get<ExecutionManager>().PropertyChangedWithPriority.Remove(_executionManagerPropertyChanged);
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
                File?.CorruptFileContent.Remove(_corruptFileContentHandler);
                SpectanoApp.DeviceManager.PropertyChanged -= DeviceManager_PropertyChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Converts the corrupt section.
        /// </summary>
        /// <param name="internalFileName">Name of the internal file.</param>
        /// <returns></returns>
        private static string ConvertCorruptSection(string internalFileName)
        {
            // Names not in the list are shown unchanged; every result starts with " - " so it can
            // be appended to the message text.
            var documentName = internalFileName;
            switch (internalFileName)
            {
                case "Measurements.xml":
                    documentName = ControlLabels.MaterialMeasurements;
                    break;
                case "AirReferenceMeasurements.xml":
                    documentName = ControlLabels.ReferenceMeasurements;
                    break;
                case "GeneralTestSettings.xml":
                    documentName = ControlLabels.GeneralTestSettings;
                    break;
                case "SweepSettings.xml":
                    documentName = ControlLabels.SweepSettingsHeader;
                    break;
                case "TestCellSettings.xml":
                    documentName = ControlLabels.TestCellSettings;
                    break;
            }
            return $" - {documentName}";
        }

        /// <summary>
        /// Initialize device asynchronously.
        /// </summary>
        /// <returns></returns>
        private async Task<GlobalDataManager> InitializeDeviceAsync()
        {
            // The one-millisecond delay with ConfigureAwait(false) makes the rest of the method
            // and the caller's continuation run asynchronously, not on the calling context.
            await System.Threading.Tasks.Task.Delay(1).ConfigureAwait(false);
            return this;
        }

        private void DeviceManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(DeviceManager.DeviceStatus)))
            {
                UpdateExecutionStates();
            }
        }

        private void UpdateExecutionStates()
        {
            // Command execution states are refreshed on the UI thread; when any part of the window
            // chain is null the refresh is skipped.
            SpectanoApp?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(() =>
            {
                FileCommands.UpdateExecutionState();
                MeasurementCommands.UpdateExecutionState();
            });
        }

        #region Power Mode

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs powerModeChangedEventArgs)
        {
            Log.Write(() => $"{nameof(SystemEvents_PowerModeChanged)}: {nameof(powerModeChangedEventArgs.Mode)} = {powerModeChangedEventArgs.Mode}");
        }

        private void ExecutionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to DisableHibernateMode matter; the sender is assumed to be the
            // ExecutionManager that raised the event.
            if (e.PropertyName != nameof(ExecutionManager.DisableHibernateMode)) return;
            var manager = (ExecutionManager) sender;
            Log.Write(() => $"{nameof(ExecutionManager_PropertyChanged)}: {nameof(ExecutionManager)}.{nameof(manager.DisableHibernateMode)} = {manager.DisableHibernateMode}");

            if (manager.DisableHibernateMode)
            {
                // While a run needs the machine awake, away mode is requested; clearing drops
                // every outstanding power request when the flag goes false.
                SpectanoApp.PowerRequests.RequestAwayModeRequired();
            }
            else
            {
                SpectanoApp.PowerRequests.ClearRequests();
            }
        }

        #endregion

        /// <summary>
        /// Shuts the device down.
        /// </summary>
        private void ShutDown()
        {
            // The device is disposed only when it is online; an offline or missing device is left
            // alone.
            if (SpectanoApp?.DeviceManager?.SpectanoMeasurementTaskHandler?.Device?.IsOnline == true)
            {
                SpectanoApp?.DeviceManager?.SpectanoMeasurementTaskHandler?.Device?.Dispose();
            }
        }
    }
}
