/*
 * Controls one measuring device: connecting, downloading configurations, starting and aborting
 * runs, merging results into Test objects, checking firmware and taking single-point quick
 * measurements, with state changes republished as events. The constructor subscribes to the
 * device's status, results, online and deadlock callbacks. OnDeviceStatusChanged and
 * OnResultsLoaded then feed ReadMeasurementResultsInto, which matches measurements by the device
 * sequence id. RunMeasurementAsync chains pre-measurement checks, DownloadConfiguration (which
 * assigns a new sequence id) and the start, and RunMultipleMeasurementsAsync repeats that per
 * queued test. Shared flags tie these paths together, and ShutDownAsync closes the IsActive gate
 * that most members check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

using Enumerations = SolbeLor.MaterialAnalyzer.MidLayer.Enumerations;
using Events = SolbeLor.MaterialAnalyzer.MidLayer.Events;
using Trend = SolbeLor.SpectanoEngine.Data.TrendAnalysis.Trend;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Common.Cryptography;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages;
using SolbeLor.MaterialAnalyzer.DeviceMonitor;
using SolbeLor.MaterialAnalyzer.Engine;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.MaterialAnalyzer.MidLayer.Interfaces;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements;

using Test = SolbeLor.MaterialAnalyzer.MidLayer.Test;
using Measurement = SolbeLor.SpectanoEngine.Data.Measurement;
namespace SolbeLor.MaterialAnalyzer
{
    /// <summary>
    /// Provides methods (e.g. configure, run, abort) to control a measurement process as well as
    /// properties to perform certain tasks (e.g. update firmware).
    /// </summary>
    public class SpectanoMeasurementTaskHandler
    {
        #region Public Class Members
        /// <summary>
        /// Initializes the internal persistency container for measurement results waiting for being saved.
        /// </summary>
        /// <param name="persistencyContainer"></param>
        public static void InitializePersistencyContainer(IRecentlyProcessedMeasurementsContainer persistencyContainer)
        {
            // Hands the container to the static RecentlyProcessedMeasurements, so the saved and
            // uploaded marks it keeps are shared by all handler instances and are read again by
            // MeasurementWouldDestroyUnsavedData.
            RecentlyProcessedMeasurements.InitializeContainer(persistencyContainer);
        }
        #endregion Public Class Members

        #region Internal Class Members
        /// <summary>
        /// Read once by the constructor and passed to the new SpectanoDeviceManager, so it has to
        /// be set before a handler is created; changing it later leaves existing handlers as they
        /// are.
        /// </summary>
        internal static bool EnableAdvancedAccess { get; set; }
        #endregion Internal Class Members

        #region Public Events
        /// <summary>
        /// Occurs when new results are loaded from the device.
        /// </summary>
        public event EventHandler<EventArgs<IEnumerable<Measurement>>> NewResultAvailable;

        /// <summary>
        /// Occurs when the online state of the device changes.
        /// </summary>
        public event OnlineStateChanged OnlineStateChanged;

        /// <summary>
        /// Occurs when new results are loaded from the device.
        /// </summary>
        public event ResultsLoaded ResultsLoaded;

        /// <summary>
        /// Occurs when the status of the device changes.
        /// </summary>
        public event StatusChanged StatusChanged;

        /// <summary>
        /// Occurs when the configuration changes.
        /// </summary>
        public event EventHandlerLight<EventArgs> ConfigurationChanged;

        /// <summary>
        /// Occurs when the import of measurement matching to the current device was requested
        /// </summary>
        public event EventHandlerLight<EventArgs> ImportDataRequested;

        /// <summary>
        /// Occurs when the progress of the measurement changes.
        /// </summary>
        public event EventHandlerLight<Events.MeasurementProgressEventArgs> MeasurementProgress;

        /// <summary>
        /// Occurs when the status of the measurement changes to online/finished.
        /// </summary>
        public event EventHandlerLight<Events.MeasurementStatusEventArgs> MeasurementStatus;

        /// <summary>
        /// Occurs when a device error occurs.
        /// </summary>
        public event EventHandlerLight<Events.DeviceErrorEventArgs> RuntimeError;

        /// <summary>
        /// Occurs when the quick measurement result status changes.
        /// </summary>
        public event EventHandler QuickMeasurementStatusChanged;

        /// <summary>
        /// Occurs when a new quick measurement value is available.
        /// </summary>
        public event EventHandler<Events.QuickMeasurementNewValueEventArgs> QuickMeasurementNewPointAvailable;

        /// <summary>
        /// Occurs when the measurement quality indicator has changed
        /// </summary>
        public event EventHandler<Events.MeasurementQualityIndicatorChangedEventArgs> MeasurementQualityIndicatorChanged;

        /// <summary>
        /// Occurs when it seems possible to stop a measurement
        /// </summary>
        public event EventHandler<Events.MeasurementCanBeStoppedEventArgs> MeasurementCanBeStopped;

        /// <summary>
        /// Occurs when a further measurement run would destroy unsaved measurement data in device
        /// </summary>
        public event EventHandler<Events.UnsavedResultDataWarningEventArgs> UnsavedResultDataWarning;

        /// <summary>
        /// Occurs when the next test is started in a multi-measurement tasks
        /// </summary>
        public event EventHandler<EventArgs<Test>> NextTestStarted;

        /// <summary>
        /// Occurs when a measurement was performed by the running measurement suite
        /// </summary>
        public event EventHandler<Events.ExecutionCompletedEventArgs> ExecutionCompleted;

        #endregion Public Events

        #region Internal Events
        /// <summary>
        /// Raised for every device status callback, before the ignoreDeviceEvents check and
        /// regardless of reportStateChanged, unlike the public StatusChanged event.
        /// </summary>
        internal event StatusChanged StatusChangedInternal;
        #endregion Internal Events

        #region Private Class Members
        /// <summary>
        /// SupportedFirmwareVersions returns this array itself, not a copy, so a caller that writes
        /// into it changes what later calls see.
        /// </summary>
        private readonly int[] requiredFirmwareVersions = new int[] { 41, 106 };
        #endregion Private class members

        #region Private member variables
        /// <summary>
        /// Ends the RunMultipleMeasurementsAsync loop; set by the abort methods, by a pressed stop
        /// button in OnDeviceStatusChanged, by a failed run inside the loop and by ShutDownAsync
        /// when the measurement is kept running.
        /// </summary>
        private bool isCancellationRequested;
        /// <summary>
        /// Set by the multi-measurement loop once the test queue is empty, which ends its while
        /// loop.
        /// </summary>
        private bool isMeasurementCompleted;
        /// <summary>
        /// True while the RunMultipleMeasurementsAsync task body runs; it makes a second multi-run
        /// throw, makes CanStartMeasurement false and lets CanStopMeasurement and
        /// AreMeasurementsInProcessQueue answer from it between tests.
        /// </summary>
        private bool isMultiMeasurementRunning;
        /// <summary>
        /// True while RunMeasurementAsync prepares and starts the device; AbortRunningMeasurement
        /// waits on it so a stop is not sent while that configure-and-start sequence is still in
        /// progress.
        /// </summary>
        private bool configuringDeviceForRunning;

        /// <summary>
        /// Set when a status report carries an error and cleared only by a ResetDevice action that
        /// returns without an exception.
        /// </summary>
        private bool isResetNeeded;
        /// <summary>
        /// Gates the public StatusChanged event; OnDeviceStatusChanged also skips RaiseStateChanged
        /// when it is false.
        /// </summary>
        private bool reportStateChanged               = true;
        /// <summary>
        /// Gates the public ResultsLoaded event in RaiseResultsLoaded.
        /// </summary>
        private bool reportResultsAvailable           = true;
        private bool handleResultsAvailableEvent      = true;

        /// <summary>
        /// Created in the constructor for this handler; PerformPreMeasurementChecks hands it the
        /// setup, and the abort and shutdown paths check whether it is still running.
        /// </summary>
        private PreMeasurement preMeasurement = null;
        private SpectanoDeviceManager deviceManager = null;
        /// <summary>
        /// Serialises ReadMeasurementResultsInto, which is reached from device status callbacks,
        /// results callbacks and ReadMeasurementResultsIntoAsync on different threads.
        /// </summary>
        private object lockObject = new object();

        /// <summary>
        /// True only while ResetDevice sends its action, so CurrentDeviceStatus reports Busy during
        /// a reset.
        /// </summary>
        private bool deviceBusyWithReset = false;
        private bool depolarizationRunning = false;

        /// <summary>
        /// Sequence id of the configuration last downloaded or seen running; 0 means none is
        /// pending. OnDeviceStatusChanged reads results for this id when the device stops and then
        /// sets it back to 0.
        /// </summary>
        private int lastMeasurementSequenceId = 0;
        /// <summary>
        /// Sequence id whose finished results were last reported; OnResultsLoaded raises
        /// ResultsLoaded only when the device's id differs from it, so each sequence is reported
        /// once.
        /// </summary>
        private int lastResultsMeasurementSequenceId = 0;
        /// <summary>
        /// Used twice: as the progress timer interval (3 s gives 3000 ms through
        /// TimerIntervalInMilliseconds) and as the gap after which OnProgressTimerTick raises a
        /// progress event without new points.
        /// </summary>
        private double progressTimerIntervalInSeconds = 3;
        /// <summary>
        /// Last error status seen by OnDeviceStatusChanged; it stays set until GetLastError(true)
        /// clears it, and while set it makes ThrowIfDeviceHasError throw, QuickMeasurementStart
        /// fail and the multi-measurement loop stop.
        /// </summary>
        private Events.DeviceErrorEventArgs lastError = null;
        /// <summary>
        /// Sum of the six result list counts at the last progress report, so MeasurementProgress
        /// fires only when the device holds a different number of points.
        /// </summary>
        private int resultsCount = 0;
        /// <summary>
        /// Last online state reported through OnlineStateChanged, so repeated callbacks with an
        /// unchanged state raise nothing.
        /// </summary>
        private bool deviceWasOnline;
        /// <summary>
        /// Running state as last seen by this handler; comparing it with IsMeasurementRunning in
        /// OnDeviceStatusChanged detects the start and the end of a run.
        /// </summary>
        private bool measurementRunning;
        /// <summary>
        /// Set only around the first RaiseStateChanged in AbortRunningMeasurement, so the device
        /// status reads AbortingMeasurement for that one report.
        /// </summary>
        private bool abortingMeasurement;
        /// <summary>
        /// While true, OnDeviceStatusChanged stops after recording errors and raising the internal
        /// event, OnResultsLoaded ignores results, OnOnlineStateChanged skips MeasurementStatus,
        /// and CurrentDeviceStatus reports Busy.
        /// </summary>
        private bool ignoreDeviceEvents;

        private bool updatingMeasurementDataInTest;
        /// <summary>
        /// Keeps ReadMeasurementResultsInto from raising MeasurementCanBeStopped again while a
        /// handler of that event is still running.
        /// </summary>
        private bool insideRaiseMeasurementCanBeStopped;
        /// <summary>
        /// True while DownloadConfiguration sends the setup, so CurrentDeviceStatus reports Busy;
        /// also settable through DeviceBusyWithCheck.
        /// </summary>
        private bool deviceBusyWithCheck;
        /// <summary>
        /// Set when connecting fails or the device manager reports a deadlock and never cleared
        /// here; most running, start and stop queries then answer false.
        /// </summary>
        private bool deviceIsBlocked;
        private CancellationTokenSource watchDogProgressTimer = new CancellationTokenSource();
        private Test testData = null;
        /// <summary>
        /// Created in the constructor; OnDeviceStatusChanged enables it only while a measurement
        /// runs.
        /// </summary>
        private System.Timers.Timer progressTimer = null;
        /// <summary>
        /// Polls a single FDS point every 500 ms once QuickMeasurementStart has enabled it.
        /// </summary>
        private System.Timers.Timer quickMeasurementTimer = new System.Timers.Timer() { Interval = 500 };
        /// <summary>
        /// Last quick-measurement point raised, so unchanged tan delta values are not reported
        /// again.
        /// </summary>
        private FdsCurveValue quickMeasurementLastValue = null;
        private CancellationTokenSource watchDogQuickMeasurementTimer = new CancellationTokenSource();

        /// <summary>
        /// MinValue makes the first UpdateTestData call always read from the device.
        /// </summary>
        private DateTime testDataReadTime = DateTime.MinValue;
        /// <summary>
        /// UpdateTestData reads the device test data at most once per 500 ms unless forced.
        /// </summary>
        private TimeSpan testDataUpdateInterval = new TimeSpan(0, 0, 0, 0, 500);
        private DateTime measurementStartTime = DateTime.MinValue;
        /// <summary>
        /// Created when a run starts and rebuilt when OnDeviceStatusChanged sees a new run; it
        /// serves progress reports, the stage-based Busy status, the phase lookup of the log thread
        /// and the 98 percent limit for end detection.
        /// </summary>
        private MeasurementStatusInfo measurementStatusInfo = null;
        /// <summary>
        /// Phase seen on the previous pass of UploadLogData, so the log data left over from a
        /// finished phase is collected once the phase changes.
        /// </summary>
        private MeasurementPhase lastMeasurementPhase = MeasurementPhase.NotInMeasurement;
        /// <summary>
        /// Completeness last reported through MeasurementQualityIndicatorChanged; Undefined at the
        /// start of each run, so the first quality result of a run is always reported.
        /// </summary>
        private MeasurementQualityAssessment.Completeness measurementCompleteness = MeasurementQualityAssessment.Completeness.Undefined;
        private object measurementStatusInfoLockObject = new object();
        /// <summary>
        /// Number of consecutive results reads whose lowest quality was Perfect; ten in a row allow
        /// MeasurementCanBeStopped to be raised.
        /// </summary>
        private int perfectMeasurementDetectedCount = 0;
        /// <summary>
        /// Given the active measurements on every results read; its IsStable answer is the other
        /// trigger for MeasurementCanBeStopped.
        /// </summary>
        private MeasurementChangeObserver changeObserver = new MeasurementChangeObserver();
        /// <summary>
        /// Counts OutOfMemoryException from changeObserver.AddStep; on the fourth one detection of
        /// a possible end is switched off.
        /// </summary>
        private int outOfMemoryExceptionsDetected = 0;
        private bool detectionOfPossibleMeasurementEndDisabled = false;
        /// <summary>
        /// FastStatusDetection switches the device manager's status polling timer between this
        /// value and normalStatusDetection.
        /// </summary>
        private int fastStatusDetection = 200;
        private int normalStatusDetection = 3000;
        /// <summary>
        /// Ends the UploadLogData loop; reset to false at each RunMeasurementAsync start.
        /// </summary>
        private bool collectingOfLogDataDisabled = false;

        private Thread backgroundResetThread = null;
        /// <summary>
        /// Null whenever no log upload runs; UploadLogData clears it in its finally block, which
        /// lets OnResultsLoaded start a new one.
        /// </summary>
        private Thread backgroundUploadLogDataThread = null;
        /// <summary>
        /// Created once by CreateDeviceMonitor and stopped by ShutDownAsync.
        /// </summary>
        private SpectanoDeviceMonitor monitor = null;
        /// <summary>
        /// Every suite created here, kept so ShutDownAsync can stop them all.
        /// </summary>
        private List<SpectanoMeasurementSuite> suites = new List<SpectanoMeasurementSuite>();
        #endregion Private member variables

        #region Constructor
        /// <summary>
        /// Connects to the device with the given serial number, or to the default device when it is
        /// null or empty, and subscribes to its callbacks. Failures are logged and not thrown, so a
        /// handler always exists afterwards; a failed connection leaves it marked as blocked.
        /// </summary>
        internal SpectanoMeasurementTaskHandler(string serialNumber = null, bool ignoreQualityChecksNotPassedState = false)
        {
            try
            {
                // Must come first: the PreMeasurement setter below calls ThrowIfNotActive and
                // would throw while IsActive is still false.
                IsActive = true;
                this.PreMeasurement = new PreMeasurement(this, null, ignoreQualityChecksNotPassedState);

                deviceManager = new SpectanoDeviceManager(EnableAdvancedAccess);
                // TimerIntervalInMilliseconds is 3000 here, as the seconds field is initialised
                // before the constructor body runs.
                progressTimer = new System.Timers.Timer() { Interval = TimerIntervalInMilliseconds };
                backgroundResetThread = new Thread(DoResetDeviceAsync) { Name = "Async. reset" };

                // USB connection always should be opened. If not so, the device manager will throw an exception.
                try
                {
                    if (string.IsNullOrEmpty(serialNumber))
                    {
                        deviceManager.ConnectToDefault(true);
                    }
                    else
                    {
                        deviceManager.ConnectToDevice(serialNumber, true);
                    }
                }
                catch (DiranaEngineException x)
                {
                    // A failed connection does not end construction; the handler reports itself
                    // blocked through deviceIsBlocked, and the subscriptions below still go to
                    // deviceManager.ActiveDevice.
                    deviceIsBlocked = true;
                    EngineLogging.WriteWarning("Connecting to the device was not possible. The following error was thrown:");
                    EngineLogging.WriteException(x, this);
                }

                // These handlers drive all result reading and status reporting; ShutDownAsync
                // removes the same set before disposing the device.
                deviceManager.ActiveDevice.OnlineStateChanged += OnOnlineStateChanged;
                deviceManager.ActiveDevice.ResultsLoaded += OnResultsLoaded;
                deviceManager.ActiveDevice.StatusChanged += OnDeviceStatusChanged;
                deviceManager.DeviceDeadlock += OnDeviceDeadlock;

                progressTimer.Elapsed += OnProgressTimerTick;
                quickMeasurementTimer.Elapsed += OnQuickMeasurementTimerTick;
            }
            catch (Exception x)
            {
                // Any failure outside the connect attempt is only logged; e.g. if the device
                // manager constructor throws, deviceManager and progressTimer stay null and no
                // callbacks are subscribed.
                EngineLogging.WriteException(x, this);
            }
        }
        #endregion Constructor

        #region Public Methods
        public SpectanoDeviceMonitor CreateDeviceMonitor()
        {
            ThrowIfNotActive();

            // Only one monitor exists per handler; later calls return the same instance.
            if (monitor == null)
            {
                monitor = new SpectanoDeviceMonitor(this, 100, 20);
            }

            return monitor;
        }
        public SpectanoMeasurementSuite CreateMeasurementSuite()
        {
            ThrowIfNotActive();

            // Each call creates a new suite; all are kept in suites so shutdown can stop them.
            SpectanoMeasurementSuite suite = new SpectanoMeasurementSuite(this);
            suites.Add(suite);
            return suite;
        }

        /// <summary>
        /// Marks a measurement as being uploaded to the database. If a measurement was marked as saved too, it will be replaced by
        /// and object combining both types of informations to reduce workload for the GC.
        /// </summary>
        /// <param name="measurementSequenceId"></param>
        public void MarkAsUploaded(int measurementSequenceId)
        {
            // The MarkAs methods do not call ThrowIfNotActive, so they keep working after
            // ShutDownAsync.
            RecentlyProcessedMeasurements.MarkAsUploaded(measurementSequenceId);
        }

        /// <summary>
        /// Marks a measurement as being saved to a local file. If a measurement was marked as being uploaded, it will be replaced by
        /// and object combining both types of informations to reduce workload for the GC. Otherwise it would be replaced by a new
        /// object only containing the information of the filename saved.
        /// </summary>
        /// <param name="measurementSequenceId"></param>
        public void MarkAsSaved(int measurementSequenceId, string filename)
        {
            RecentlyProcessedMeasurements.MarkAsSaved(measurementSequenceId, filename);
        }

        /// <summary>
        /// Marks a measurement as being uploaded to the database. If a measurement was marked as saved too, it will be replaced by
        /// and object combining both types of informations to reduce workload for the GC.
        /// </summary>
        /// <param name="measurement"></param>
        public void MarkAsUploaded(Measurement measurement)
        {
            MarkAsUploaded(measurement.MeasurementSequenceId);
        }

        /// <summary>
        /// Marks a measurement as being saved. If a measurement was marked as being uploaded, it will be replaced by
        /// and object combining both types of informations to reduce workload for the GC. Otherwise it would be replaced by a new
        /// object only containing the information of the filename saved.
        /// </summary>
        /// <param name="measurement"></param>
        public void MarkAsSaved(Measurement measurement, string filename)
        {
            RecentlyProcessedMeasurements.MarkAsSaved(measurement, filename);
        }

        /// <summary>
        /// Marks all measurements of a test as saved.
        /// </summary>
        /// <param name="measurement"></param>
        public void MarkAsSaved(Test test, string filename)
        {
            RecentlyProcessedMeasurements.MarkAsSaved(test, filename);
        }

        /// <summary>
        /// Disables collection of log data during the currently running measurement
        /// </summary>
        public void DisableLoggingDuringMeasurement()
        {
            ThrowIfNotActive();

            if (measurementRunning)
            {
                // The flag ends the UploadLogData loop on its next check, and the log data already
                // held by the active measurements is dropped from memory. Nothing happens when no
                // measurement is running.
                collectingOfLogDataDisabled = true;
                try
                {
                    foreach (var measurement in GetActiveMeasurements())
                    {
                        measurement.LogData.RemoveFromMemory();
                    }
                }
                catch (Exception x)
                {
                    EngineLogging.WriteException(x, this);
                }
                EngineLogging.WriteInformation("Collection of logging data during the measurement was disabled because of previous errors.");
            }
        }

        /// <summary>
        /// Shuts down any background threads, frees ressources
        /// </summary>
        /// <param name="keepMeasurementRunning"><c>true</c> to keep running measurement running</param>
        public async Task ShutDownAsync(bool keepMeasurementRunning = false)
        {
            // A second call after shutdown returns at once; IsActive turns false only at the very
            // end, so the members used during shutdown still pass ThrowIfNotActive.
            if (!IsActive)
            {
                return;
            }

            if (monitor != null)
            {
                await monitor.StopMonitoringAsync().ConfigureAwait(false);
            }

            if (!keepMeasurementRunning)
            {
                // With suites present their StopAsync calls take the place of the direct abort;
                // otherwise a running measurement or pre-measurement is aborted on a pool thread
                // and polled every 20 ms until both have stopped, with no time limit.
                if (suites.Any())
                {
                    await Task.WhenAll(suites.Select(s => s.StopAsync())).ConfigureAwait(false);
                }
                else
                {
                    if (AreMeasurementsRunning || PreMeasurement.IsRunning)
                    {
                        await Task.Run(() => AbortRunningMeasurement()).ConfigureAwait(false);

                        while (IsMeasurementRunning || PreMeasurement.IsRunning)
                        {
                            EngineLogging.WriteDebug("Shutting down handler waiting for stopped measurement...");
                            await Task.Delay(20).ConfigureAwait(false);
                        }
                    }
                }
            }
            else
            {
                // Keeping the measurement running only ends the multi-measurement loop; the device
                // itself is not stopped.
                this.isCancellationRequested = true;
            }

            // Both timers are disabled before disconnecting so their ticks stop reading from the
            // device.
            progressTimer.Enabled = false;
            quickMeasurementTimer.Enabled = false;

            if (deviceManager != null)
            {
                deviceManager.AutoReconnect = false;
                deviceManager.Disconnect(true);

                // Starting from the negated flags makes the first loop pass log the current state
                // of each worker; afterwards a line is written only when a flag changes.
                bool logIsStatusPollingWorkerBusy = !deviceManager.ActiveDevice.IsStatusPollingWorkerBusy;
                bool logIsUploadResultsWorkerBusy = !deviceManager.ActiveDevice.IsUploadResultsWorkerBusy;

                EngineLogging.WriteInformation("Shutting down handler waiting for completed worker  ...");
                // Polls every 20 ms, without a time limit, until the status polling and result
                // upload workers are both idle, so the handlers are removed only once neither
                // worker is busy.
                while (deviceManager.ActiveDevice.IsStatusPollingWorkerBusy || deviceManager.ActiveDevice.IsUploadResultsWorkerBusy)
                {
                    if (deviceManager.ActiveDevice.IsStatusPollingWorkerBusy != logIsStatusPollingWorkerBusy)
                    {
                        EngineLogging.WriteInformation($"Shutting down handler waiting for completed worker (IsStatusPollingWorkerBusy = {deviceManager.ActiveDevice.IsStatusPollingWorkerBusy}) ...");
                        logIsStatusPollingWorkerBusy = deviceManager.ActiveDevice.IsStatusPollingWorkerBusy;
                    }
                    if (deviceManager.ActiveDevice.IsUploadResultsWorkerBusy != logIsUploadResultsWorkerBusy)
                    {
                        EngineLogging.WriteInformation($"Shutting down handler waiting for completed worker (IsUploadResultsWorkerBusy = {deviceManager.ActiveDevice.IsUploadResultsWorkerBusy}) ...");
                        logIsUploadResultsWorkerBusy = deviceManager.ActiveDevice.IsUploadResultsWorkerBusy;
                    }
                    await Task.Delay(20).ConfigureAwait(false);
                }

                EngineLogging.WriteInformation("Shutting down handler waiting for completed worker  DONE!");

                deviceManager.ActiveDevice.OnlineStateChanged -= OnOnlineStateChanged;
                deviceManager.ActiveDevice.ResultsLoaded -= OnResultsLoaded;
                deviceManager.ActiveDevice.StatusChanged -= OnDeviceStatusChanged;
                deviceManager.DeviceDeadlock -= OnDeviceDeadlock;

                progressTimer.Elapsed -= OnProgressTimerTick;
                quickMeasurementTimer.Elapsed -= OnQuickMeasurementTimerTick;

                // After disposal the manager is dropped, so Device returns null for the rest of
                // the shutdown.
                deviceManager.ActiveDevice.Dispose();
                deviceManager = null;

                await Task.Delay(1000).ConfigureAwait(false);
                GC.Collect();
            }
            IsActive = false;
        }

        /// <summary>
        /// Downloads a configuration to the device.
        /// </summary>
        /// <param name="testData">Test object providing the MeasurementSetup for the measurement.</param>
        /// <param name="existingMeasurementSequenceId">If set to a valid sequence id, an existing template with that id will be replaced.</param>
        public bool DownloadConfiguration(TestBase testData, int? existingMeasurementSequenceId, bool replaceTemplate, bool checkIfConfigDownloadDestroysData)
        {
            ThrowIfNotActive();

            // Uses the test's own setup and passes the test along, so DownloadConfiguration writes
            // templates into it and derives the new sequence id from its first measurement.
            return DownloadConfiguration(testData.MeasurementSetup, testData, existingMeasurementSequenceId, replaceTemplate, checkIfConfigDownloadDestroysData);
        }

        /// <summary>
        /// Downloads a configuration to the device.
        /// </summary>
        /// <param name="setup">MeasurementSetup (containing the device configuration) used for the measurement.</param>
        /// <param name="existingMeasurementSequenceId">If set to a valid sequence id, an existing template with that id will be replaced.</param>
        public bool DownloadConfiguration(MeasurementSetup measurementSetup, int? existingMeasurementSequenceId, bool replaceTemplate, bool checkIfConfigDownloadDestroysData)
        {
            ThrowIfNotActive();

            // Without a test no templates are written, and the new sequence id only has to differ
            // from 0.
            return DownloadConfiguration(measurementSetup, null, existingMeasurementSequenceId, replaceTemplate, checkIfConfigDownloadDestroysData);
        }

        /// <summary>
        /// Starts a measurement based on the provided configuration.
        /// </summary>
        /// <param name="testData">The Test object providing a MeasurementSetup for the measurement</param>
        /// <param name="selectedMeasurements">The measurements selected. Can be Measurement.Empty to indicate that all must be executed</param>
        /// <param name="skipQualityChecks"></param>
        /// <param name="skipDelays"></param>
        /// <param name="replaceTemplate"></param>
        /// <param name="checkIfConfigDownloadDestroysData"></param>
        /// <returns></returns>
        public async Task<bool> RunMeasurementAsync(Test testData, IEnumerable<Measurement> selectedMeasurements, bool skipQualityChecks, bool skipDelays, bool replaceTemplate, bool checkIfConfigDownloadDestroysData)
        {
            ThrowIfNotActive();

            try
            {
                // Returns false when unsaved device data is kept, pre-measurement checks fail, the
                // configuration download fails or the device does not start; true only when the
                // start succeeded.
                PreMeasurement.Reset();

                // Kept true until the finally block so AbortRunningMeasurement waits for the whole
                // configure-and-start sequence.
                configuringDeviceForRunning = true;
                // A null test throws NullReferenceException here, before any configuration work;
                // the finally block still clears configuringDeviceForRunning.
                this.testData = testData ?? throw new NullReferenceException("The test data must not be null."); ;
                int? existingMeasurementSequenceId = null;

                // handle templates
                IEnumerable<Measurement> selectedMeasurementTemplates = CommonOperations.GetFirstMeasurementSequence(testData.MeasurementResults, selectedMeasurements, fromAllMeasurements: false);
                // When templates exist for the selection, the first one's setup is cloned into the
                // test, so the run uses the template settings; a nonzero sequence id marks a
                // template that DownloadConfiguration may replace.
                if (selectedMeasurementTemplates.Any())
                {
                    var first = selectedMeasurementTemplates.First();
                    testData.MeasurementSetup = ObjectCloner.Clone(first.MeasurementSetup);
                    if (first.MeasurementSequenceId != 0)
                    {
                        existingMeasurementSequenceId = first.MeasurementSequenceId;
                    }
                }
                else
                {
                    // Without matching templates, templates are built from the test instead.
                    selectedMeasurementTemplates = CommonOperations.CreateTemplatesFromMeasurements(testData, selectedMeasurementTemplates);
                }

                CommonOperations.RaiseSelectionMustChange(selectedMeasurementTemplates);

                // With checking enabled the user may keep unsaved device data, which ends the run
                // before any check or download.
                if (checkIfConfigDownloadDestroysData && MeasurementWouldDestroyUnsavedData())
                {
                    return false;
                }

                // Pre-measurement checks run only when the setup asks for them; a failed check, or
                // one already in progress, ends the run with false.
                if (testData.MeasurementSetup.PreMeasurementChecksConfigured)
                {
                    if (this.testData != testData)
                    {
                        this.testData = testData;
                    }

                    if (!await PerformPreMeasurementChecks(testData.MeasurementSetup, skipQualityChecks, skipDelays).ConfigureAwait(false))
                    {
                        return false;
                    }
                }

                // if the device is in Test-field-mode, it must be stopped
                if (InTestFieldMode)
                {
                    // Acquisition is stopped and the device polled every 100 ms until it allows a
                    // start again; there is no timeout, and the wait blocks the current thread.
                    Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.StartStopAcquisition, (int)SolbeLor.SpectanoEngine.Engine.Messages.Acquisition.Stop);
                    while (Device.Status.Runtime.MeasurementStartDisabled)
                    {
                        Thread.Sleep(100);
                    }
                }

                // download configuration, replace or create new templates and update their MeasurementSetup
                if (!DownloadConfiguration(testData, existingMeasurementSequenceId, replaceTemplate, checkIfConfigDownloadDestroysData))
                {
                    return false;
                }

                // re-hook selected measurements
                IEnumerable<Measurement> selectedDownloadedMeasurements = testData.MeasurementResults.GetMeasurementsWithSequenceId(MeasurementSequenceIdInDevice);

                // Measurements carrying the freshly assigned device sequence id get an empty
                // curve, because InsertFDSResults keeps existing frequencies and would otherwise
                // skip the new run's points at the same frequencies.
                foreach (var m in selectedDownloadedMeasurements)
                {
                    m.CurveData = new FdsCurve();
                }

                CommonOperations.RaiseSelectionMustChange(selectedDownloadedMeasurements);

                // set the configuration
                testData.PerformConfigurationSentToHardware(MeasurementSequenceIdInDevice);

                // start the acquisition
                measurementStatusInfo = new MeasurementStatusInfo(this.Device);
                // Per-run quality and end-detection state is reset so values from a previous run
                // neither trigger MeasurementCanBeStopped nor suppress the first quality event.
                measurementCompleteness = MeasurementQualityAssessment.Completeness.Undefined;
                perfectMeasurementDetectedCount = 0;
                changeObserver.Reset();
                collectingOfLogDataDisabled = false;
                // Captured before the start; the logging thread below is started only for devices
                // supporting logging.
                var deviceSupportsLogging = Device.SupportsLogging;

                try
                {
                    // A DiranaEngineException from Start is logged and treated as a failed start
                    // rather than thrown.
                    measurementRunning = deviceManager.ActiveDevice.Start();
                }
                catch (DiranaEngineException x)
                {
                    EngineLogging.WriteException(x, "The measurement could not be started.", this);
                    measurementRunning = false;
                }

                if (measurementRunning)
                {
                    // The start time is kept for the duration lines written by
                    // RaiseMeasurementStatus when the run finishes or is aborted.
                    measurementStartTime = DateTime.Now;
                    RaiseMeasurementStatus();
                    // Uploads log data every 8 s on its own thread while the run lasts;
                    // OnResultsLoaded starts one later if none is alive.
                    if (deviceSupportsLogging)
                    {
                        // if measurement could be started, start background logfile data upload.
                        backgroundUploadLogDataThread = new Thread(UploadLogData) { Name = "Logdata Upload" };
                        backgroundUploadLogDataThread.Start();
                    }

                    try
                    {
                        // A second status info only serves the expected end time in the log; any
                        // failure while computing it is ignored.
                        var calcInfo = new MeasurementStatusInfo(this.Device);
                        EngineLogging.WriteInformation($"Measurement started {measurementStartTime}, should be finished in {calcInfo.TotalTime} ({measurementStartTime + calcInfo.TotalTime})");
                    }
                    catch { }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // Cleared on every path, including exceptions and early returns.
                configuringDeviceForRunning = false;
            }
        }

        public Task RunMultipleMeasurementsAsync(IEnumerable<Test> tests, bool replaceTemplate, bool checkIfConfigDownloadDestroysData)
        {
            ThrowIfNotActive();
            // A call while another multi-run is active throws MeasurementTaskNotAvaiableException.
            ThrowIfMultiMeasurementAlreadyRunning();

            // Tests are copied into a queue now, so later changes to the passed sequence do not
            // affect this run.
            var testsToRun = new Queue<Test>(tests);
            isCancellationRequested = false;
            isMeasurementCompleted = false;

            Test nextTest = null;
            int sleepTime = 50;

            // StartNew is given an async lambda, so the returned task is the outer one and
            // completes at the lambda's first await that does not finish at once; the end of the
            // whole run is reported through ExecutionCompleted.
            return Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Clears any earlier device error so only errors raised during this run stop
                    // the loop.
                    GetLastError(true);
                    isMultiMeasurementRunning = true;

                    // The loop ends on cancellation, on an empty queue or on any device error,
                    // checked once per pass.
                    while (!isCancellationRequested && !isMeasurementCompleted && GetLastError(false) == null)
                    {
                        // While the device or the pre-measurement is busy the loop polls every 50
                        // ms; the next test starts only once both are idle.
                        if (IsMeasurementRunning || PreMeasurement.IsRunning)
                        {
                            EngineLogging.WriteVerbose($"sleeping for {sleepTime} ms");
                            try
                            {
                                await Task.Delay(sleepTime, CancellationToken.None).ConfigureAwait(false);
                            }
                            catch (Exception x)
                            {
                                EngineLogging.WriteException(x, this);
                            }
                        }
                        else
                        {
                            EngineLogging.WriteInformation("Signaling completion...");
                            // The previous test is completed only when it was neither cancelled
                            // nor aborted on the device; the first pass has no previous test.
                            if (nextTest != null)
                            {
                                if (!isCancellationRequested && !IsMeasurementAborted)
                                {
                                    nextTest.PerformCompleation();
                                }
                            }
                            // An empty queue ends the run after the last test has been completed
                            // above.
                            if (!testsToRun.Any())
                            {
                                isMeasurementCompleted = true;
                            }
                            else
                            {
                                // The test is dequeued even if cancellation or an error then keeps
                                // it from starting.
                                nextTest = testsToRun.Dequeue();
                                EngineLogging.WriteInformation("Run next test...");

                                if (!isCancellationRequested && GetLastError(false) == null)
                                {
                                    // Listeners learn of the test before its checks and
                                    // configuration begin.
                                    NextTestStarted?.Invoke(this, new EventArgs<Test>(nextTest));

                                    // RunMeasurementAsync receives the negations: a test whose
                                    // setup asks for a delay or current check runs with delays not
                                    // skipped, and one asking for a signal quality check runs with
                                    // quality checks not skipped.
                                    bool skipDelays = nextTest.MeasurementSetup.PreMeasurementDelay || nextTest.MeasurementSetup.PreMeasurementCurrentCheck;
                                    bool skipChecks = nextTest.MeasurementSetup.PreMeasurementSignalQualityCheck;

                                    // Every result of the test is passed as the selection; a false
                                    // return cancels the rest of the queue.
                                    if (!await RunMeasurementAsync(nextTest, nextTest.MeasurementResults.AsEnumerable(), !skipChecks, !skipDelays, replaceTemplate, checkIfConfigDownloadDestroysData).ConfigureAwait(false))
                                    {
                                        isCancellationRequested = true;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The finally block always clears the flag and raises ExecutionCompleted,
                    // telling whether the run was cancelled and whether a device error is pending.
                    isMultiMeasurementRunning = false;
                    ExecutionCompleted?.Raise(this, new Events.ExecutionCompletedEventArgs(isCancellationRequested, GetLastError(false) != null));
                }

            }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// Aborts a running measurement.
        /// </summary>
        public bool AbortRunningMeasurement()
        {
            ThrowIfNotActive();

            // Same as passing false: the device is stopped but the measurements are not
            // recalculated.
            return AbortRunningMeasurement(false);
        }

        /// <summary>
        /// Aborts a running measurement.
        /// </summary>
        public bool AbortRunningMeasurement(bool calculateAll)
        {
            ThrowIfNotActive();

            try
            {
                // Only this first status report sees abortingMeasurement set; the flag is cleared
                // straight afterwards, and the finally block reports the state again.
                abortingMeasurement = true;
                RaiseStateChanged();
                abortingMeasurement = false;
                // Also ends a running multi-measurement loop.
                isCancellationRequested = true;

                // abort pre-Start-checks
                if (PreMeasurement.CurrentAndDelayChecker.IsRunning)
                {
                    // Running pre-measurement checkers are aborted before the device is stopped.
                    PreMeasurement.CurrentAndDelayChecker.Abort();
                }
                if (PreMeasurement.QualityChecker.IsRunning)
                {
                    PreMeasurement.QualityChecker.Abort();
                }
                // Waits in 10 ms steps until RunMeasurementAsync has left its configure-and-start
                // sequence, so Stop is not sent in the middle of it.
                while (configuringDeviceForRunning)
                {
                    Thread.Sleep(10);
                }

                // abort measurement
                EngineLogging.WriteInformation("ActiveDevice.IsMeasurementRunning = " + deviceManager.ActiveDevice.IsMeasurementRunning);
                // False is returned when the device reports no running measurement or Stop fails;
                // a DiranaEngineException is logged and also gives false.
                if (deviceManager.ActiveDevice.IsMeasurementRunning)
                {
                    if (deviceManager.ActiveDevice.Stop())
                    {
                        if (!calculateAll)
                        {
                            return true;
                        }

                        // With calculateAll, every active measurement is converted again from PDC
                        // to FDS with a complete look-ahead after the stop.
                        foreach (var measurement in ActiveMeasurements)
                        {
                            PdcToFds.ReConvert(measurement, ConversionSettings.LookAhead.Complete);
                        }
                        return true;
                    }
                }
            }
            catch (DiranaEngineException x)
            {
                EngineLogging.WriteException(x, "Error while stopping a measurement.", this);
            }
            finally
            {
                RaiseStateChanged();
            }

            return false;
        }

        /// <summary>
        /// Reads the measurement results waiting in the device's result memory and transfers them after correction if neccessary to the provided Test instance.
        /// </summary>
        /// <param name="test"></param>
        /// <returns><c>true</c> when the reading and transferring of the data to the Test object had been successful otherwise <c>false</c>.</returns>
        public async Task<bool> ReadMeasurementResultsIntoAsync(Test test, bool clearDataInDevice)
        {
            ThrowIfNotActive();

            // Runs on a pool thread and also makes the given test the handler's current testData,
            // so later device callbacks write into it.
            return await Task.Run(() =>
            {
                testData = test;
                return ReadMeasurementResultsInto(test, clearDataInDevice);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Get the version information that is currently on the device or the version information of the latest available firmware if no device is connected.
        /// </summary>
        /// <param name="firmwareBasePath">The full path of the folder containing where the firmware version can be found.</param>
        /// <param name="hardwareVersion">The hardware version of the device.</param>
        /// <param name="deviceDspFwVersion">The current or latest available DSP firmware version of the device.</param>
        /// <param name="deviceFpgaFwVersion">The current or latest available FPGA firmware version of the device.</param>
        /// <param name="fileDspFwVersion">The DSP firmware version found in the speicified path.</param>
        /// <param name="fileFpgaFwVersion">The FPGA firmware version found in the specified path.</param>
        /// <param name="filesToBeDownloaded">A string array of full paths filenames for the firmware files to be downloaded.</param>
        /// <param name="ignoreVersionChecks">If <c>true</c> the list passed by reference "filesToBeDownloaded" contains links to all files. Otherwise, only those required update are added.</param>
        public void CurrentFirmwareVersions(string firmwareBasePath, out int hardwareVersion, out int deviceDspFwVersion, out int deviceFpgaFwVersion, out int fileDspFwVersion, out int fileFpgaFwVersion, out string[] filesToBeDownloaded, bool ignoreVersionChecks = false)
        {
            ThrowIfNotActive();

            // With an online device its version information is read fresh; otherwise the highest
            // hardware folder under the base path is assumed and both device firmware versions are
            // -1.
            if (Device != null && Device.IsOnline)
            {
                Device.UploadVersionInformation();

                hardwareVersion = Device.VersionInformation.DIRANA_HW;
                deviceDspFwVersion = Device.VersionInformation.DSP_FW;
                deviceFpgaFwVersion = Device.VersionInformation.DIRANA_FPGA_FW;
            }
            else
            {
                // GetSupportedHardwareVersions returns one value per HW folder; Max throws
                // InvalidOperationException when there is none.
                hardwareVersion = GetSupportedHardwareVersions(firmwareBasePath).Max();
                deviceFpgaFwVersion = -1;
                deviceDspFwVersion = -1;
            }

            // The firmware files sit in a folder named HW plus the hardware version, e.g. HW2 for
            // version 2.
            string versionPath = Path.Combine(firmwareBasePath, "HW" + hardwareVersion.ToString());
            string dspFirmwareFilename = Path.Combine(versionPath, "spectano_dsp.bin");
            string fpgaFirmwareFilename = Path.Combine(versionPath, "spectano_fpga.bin");
            // Hardware versions below 1 use the dirana file names in the same folder.
            if (hardwareVersion < 1)
            {
                dspFirmwareFilename = Path.Combine(versionPath, "dirana_dsp.bin");
                fpgaFirmwareFilename = Path.Combine(versionPath, "dirana_fpga.bin");
            }

            List<string> firmwareFiles = new List<string>();

            try
            {
                // The first byte of each file is taken as its version; a missing, unreadable or
                // empty file gives -1.
                fileDspFwVersion = File.ReadAllBytes(dspFirmwareFilename)[0];
            }
            catch
            {
                fileDspFwVersion = -1;
            }

            try
            {
                fileFpgaFwVersion = File.ReadAllBytes(fpgaFirmwareFilename)[0];
            }
            catch
            {
                fileFpgaFwVersion = -1;
            }

            // A file is listed when version checks are ignored or the device reports a version
            // that differs from the file's, e.g. device DSP 40 and file 41 lists the DSP file. An
            // offline device reports -1, so nothing is listed unless checks are ignored.
            if (ignoreVersionChecks || (deviceDspFwVersion >= 0 && deviceDspFwVersion != fileDspFwVersion))
            {
                firmwareFiles.Add(dspFirmwareFilename);
            }

            if (ignoreVersionChecks || (deviceFpgaFwVersion >= 0 && deviceFpgaFwVersion != fileFpgaFwVersion))
            {
                firmwareFiles.Add(fpgaFirmwareFilename);
            }

            filesToBeDownloaded = firmwareFiles.ToArray();
        }

        /// <summary>
        /// Returns a list with supported hardware versions written as integer bytes. Those version correspond to the directory names beginning with "HW"
        /// which normally are located within the parent path "... SpectanoEdit\SpectraFirmware".
        /// </summary>
        /// <param name="basePath">The full path of the parent directory containing the firmware subdirectories.</param>
        /// <returns>Returns a list with supported hardware versions.</returns>
        public IEnumerable<byte> GetSupportedHardwareVersions(string basePath)
        {
            ThrowIfNotActive();

            // Each HW folder name minus its first two characters is parsed as a byte, e.g. HW3
            // gives 3. The sequence is lazy, so a suffix that is not a number from 0 to 255 throws
            // only when enumerated.
            return Directory.GetDirectories(basePath, "HW*").Select(dir => Convert.ToByte(dir.Split(Path.DirectorySeparatorChar).Last().Substring(2)));
        }

        /// <summary>
        /// If needed, checks the firmware versions of the connected device and uploads the firmware to the device.
        /// </summary>
        /// <param name="firmwarePath">The full path of the parent directory containing the firmware subdirectories.</param>
        /// <param name="allowDowngrade">Setting the parameter <c>true</c> allows to perform a downgrade for the firmware in the device.</param>
        /// <returns>Returns <c>true</c> if the firmware update was successful or if no update is needed. Returns <c>false</c> if an error has occurred.</returns>
        public bool UpdateFirmwareIfNeeded(string firmwarePath, bool allowDowngrade = true)
        {
            ThrowIfNotActive();

            string[] firmwares;
            // Returns true without an update when none is needed, including when the device is
            // offline; otherwise the result of the update. Both firmware kinds are always checked.
            return !FirmwareUpdateNeeded(firmwarePath, true, true, out firmwares) || FirmwareUpdate.PerformFirmwareUpdate(Device, firmwares);
        }

        /// <summary>
        /// Checks the firmware versions of the connected device and uploads the firmware to the device.
        /// </summary>
        /// <param name="firmwarePath">The full path of the parent directory containing the firmware subdirectories.</param>
        /// <returns>Returns <c>true</c> if the firmware update was successful. Returns <c>false</c> if an error has occurred.</returns>
        public bool UpdateFirmware(string firmwarePath)
        {
            ThrowIfNotActive();

            int hardwareVersion, deviceDspFwVersion, deviceFpgaFwVersion, fileDspFwVersion, fileFpgaFwVersion;
            string[] firmwares;
            // Uses the default version checks, so only files whose version differs from the online
            // device are uploaded; with an offline device the list is empty.
            CurrentFirmwareVersions(firmwarePath, out hardwareVersion, out deviceDspFwVersion, out deviceFpgaFwVersion, out fileDspFwVersion, out fileFpgaFwVersion, out firmwares);
            return FirmwareUpdate.PerformFirmwareUpdate(Device, firmwares);
        }

        public bool CheckForDeviceDeadlock()
        {
            ThrowIfNotActive();

            // Returns the blocked flag only; it does not query the device.
            return deviceIsBlocked;
        }

        public void ResetDevice()
        {
            ThrowIfNotActive();

            // Locking on the device object serialises the reset with other code that locks the
            // same instance.
            lock (Device)
            {
                try
                {
                    // The flag makes CurrentDeviceStatus report Busy while the reset action is
                    // sent.
                    deviceBusyWithReset = true;
                    Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.DeviceReset, (int)ActionValue.ResetDevice);
                    // Cleared only when the action returned without a DiranaEngineException; a
                    // failed reset leaves IsResetNeeded true and reports nothing.
                    IsResetNeeded = false;
                }
                catch (DiranaEngineException)
                {
                    // no error is reported in this case. Otherwise it would be endless so just wait ...
                }
                finally
                {
                    deviceBusyWithReset = false;
                }
            }
        }

        public Events.DeviceErrorEventArgs GetLastError(bool reset)
        {
            ThrowIfNotActive();

            // Reading with reset set to true clears the error, which lets ThrowIfDeviceHasError,
            // QuickMeasurementStart and the multi-measurement loop proceed again.
            var res = lastError;
            if (reset)
            {
                lastError = null;
            }
            return res;
        }
        #endregion Public Methods

        #region Public Properties
        public PreMeasurement PreMeasurement
        {
            get
            {
                ThrowIfNotActive();

                return preMeasurement;
            }
            private set
            {
                ThrowIfNotActive();

                preMeasurement = value;
            }
        }

        public bool FastStatusDetection
        {
            get
            {
                ThrowIfNotActive();

                // Reports true only while the polling interval equals the fast value exactly; any
                // other interval reads as false.
                return deviceManager.StatusPollingTimer == fastStatusDetection;
            }
            set
            {
                ThrowIfNotActive();

                // Setting false restores the normal interval, not the interval that was active
                // before.
                deviceManager.StatusPollingTimer = value ? fastStatusDetection : normalStatusDetection;
            }
        }

        public bool ReportStateChanged
        {
            get
            {
                ThrowIfNotActive();

                return this.reportStateChanged;
            }
            set
            {
                ThrowIfNotActive();

                this.reportStateChanged = value;
            }
        }

        public bool ReportResultsAvailable
        {
            get
            {
                ThrowIfNotActive();

                return this.reportResultsAvailable;
            }
            set
            {
                ThrowIfNotActive();

                this.reportResultsAvailable = value;
            }
        }

        public TestBase TestData
        {
            get
            {
                ThrowIfNotActive();

                return this.testData;
            }
        }

        public IDiranaDevice Device
        {
            get
            {
                ThrowIfNotActive();

                return (deviceManager != null ? deviceManager.ActiveDevice : null);
            }
        }

        /// <summary>
        /// Gets the value if measurement result data is waiting to be read from the device.
        /// </summary>
        public bool IsDataWaiting
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    // Data counts as waiting when the device flags new results or any of the six
                    // FDS and PDC result lists holds points; a device exception reads as no data.
                    return deviceManager.ActiveDevice.Status.Runtime.ResultsAvailable || deviceManager.ActiveDevice.Results.FDS_Ch1.Count > 0 || deviceManager.ActiveDevice.Results.FDS_Ch2.Count > 0 ||
                        deviceManager.ActiveDevice.Results.I_Pol_Ch1.Count > 0 || deviceManager.ActiveDevice.Results.I_Depol_Ch1.Count > 0 || deviceManager.ActiveDevice.Results.I_Pol_Ch2.Count > 0 || deviceManager.ActiveDevice.Results.I_Depol_Ch2.Count > 0;
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// Gets the value indicating if the handler is active and all ressources are still available
        /// </summary>
        public bool IsActive { get; private set; } = false;

        /// <summary>
        /// Gets the value indication if the measurment handler is able to start a measurement.
        /// </summary>
        public bool CanStartMeasurement
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    // A pressed device button blocks a start before the multi-measurement and
                    // blocked checks are even reached.
                    if (deviceManager != null && deviceManager.ActiveDevice.IsOnline && deviceManager.ActiveDevice.Status.Runtime.ButtonPressed)
                    {
                        return false;
                    }

                    if (isMultiMeasurementRunning)
                    {
                        return false;
                    }

                    // Otherwise a start needs an unblocked, online device that is neither
                    // measuring nor start-disabled, and no abort in progress.
                    return (!deviceIsBlocked && deviceManager != null && deviceManager.ActiveDevice.IsOnline && !deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && !deviceManager.ActiveDevice.Status.Runtime.MeasurementStartDisabled && !abortingMeasurement);
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the value indicating if a measurement handler is able to stop the measurement that is currently running.
        /// </summary>
        public bool CanStopMeasurement
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    if (deviceManager != null && deviceManager.ActiveDevice.IsOnline)
                    {
                        if (deviceManager.ActiveDevice.Status.Runtime.ButtonPressed || deviceManager.ActiveDevice.Status.Runtime.MeasurementAborted)
                        {
                            return false;
                        }
                    }

                    // During a multi-run stopping is allowed whenever no pre-measurement check
                    // runs, even between tests, unless the button or abort check above already
                    // refused.
                    if (isMultiMeasurementRunning)
                    {
                        return !PreMeasurement.IsRunning;
                    }

                    // Outside a multi-run the device must be online, unblocked and measuring, with
                    // neither an abort nor a depolarization in progress.
                    return (!deviceIsBlocked && deviceManager != null && deviceManager.ActiveDevice.IsOnline && deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && !abortingMeasurement && !IsDepolarizationRunning);
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }

        public bool IsDepolarizationRunning
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    // A measurement that the device reports as both running and aborted counts as
                    // depolarizing, in addition to the depolarizationRunning flag.
                    return (!deviceIsBlocked && deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && (depolarizationRunning || deviceManager.ActiveDevice.Status.Runtime.MeasurementAborted));
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }

        public async Task<bool> IsMeasurementRunningDelayedAsync(int delayTime)
        {
            try
            {
                // The token source cancels itself after delayTime ms, which ends the loop; the
                // TaskCanceledException from Task.Delay is swallowed by the empty catch.
                CancellationTokenSource cts = new CancellationTokenSource(delayTime);
                while (!cts.IsCancellationRequested)
                {
                    if (IsMeasurementRunning)
                    {
                        return true;
                    }

                    // Waits of up to 100 ms poll every millisecond, longer ones every 100 ms; e.g.
                    // delayTime 250 checks at about 0, 100 and 200 ms before the final check.
                    await Task.Delay(delayTime <= 100 ? 1 : 100, cts.Token).ConfigureAwait(false);
                }
            }
            catch
            {
            }

            // This final check runs outside the try block, so an exception from it reaches the
            // caller.
            return IsMeasurementRunning;
        }

        /// <summary>
        /// Gets the value indicating if the device reports that a measurement is IsMeasurementRunning.
        /// </summary>
        public bool IsMeasurementRunning
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    if (Device == null)
                    {
                        return false;
                    }

                    // Blocked devices and device exceptions both read as not running.
                    return (!deviceIsBlocked && Device.IsOnline && Device.IsMeasurementRunning);
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets the value indicating if a measurement or multi-measurement is IsMeasurementRunning.
        /// </summary>
        public bool AreMeasurementsRunning
        {
            get
            {
                ThrowIfNotActive();

                // Also true between the tests of a multi-run, when the device itself is idle.
                return IsMeasurementRunning || isMultiMeasurementRunning;
            }
        }

        /// <summary>
        /// Gets the value indicating the measurement is aborted.
        /// </summary>
        public bool IsMeasurementAborted
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    if (Device == null)
                    {
                        return false;
                    }

                    return (!deviceIsBlocked && Device.IsOnline && Device.Status.Runtime.MeasurementAborted);
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Indicates if measurements are in any state that would prevent them to be restarted
        /// </summary>
        public bool AreMeasurementsInProcessQueue
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    if (Device == null)
                    {
                        return false;
                    }

                    // A multi-run counts as queued even while the device is idle between tests;
                    // with no device this is false even during a multi-run, because the null check
                    // comes first.
                    if (isMultiMeasurementRunning)
                    {
                        return true;
                    }

                    return (!deviceIsBlocked && Device.IsOnline && Device.IsMeasurementRunning);
                }
                catch (DiranaEngineException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Gets this. Returns true if the communication with dirana is locked.
        /// </summary>
        /// <returns></returns>
        public bool IsDeviceBlocked
        {
            get
            {
                ThrowIfNotActive();

                return deviceIsBlocked;
            }
        }

        public Enumerations.DeviceStatus CurrentDeviceStatus
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    // Checks follow a fixed precedence: offline, then device error, then aborting,
                    // then busy conditions, then running, then new results, then waiting data,
                    // else online.
                    if (Device.IsOnline == false)
                    {
                        return Enumerations.DeviceStatus.Offline;
                    }
                    else
                    {
                        if (Device.Status.HasError())
                        {
                            return Enumerations.DeviceStatus.Error;
                        }
                        else if (abortingMeasurement)
                        {
                            return Enumerations.DeviceStatus.AbortingMeasurement;
                        }
                        else if (ignoreDeviceEvents || deviceBusyWithCheck || deviceBusyWithReset || Device.Status.Runtime.MeasurementStartDisabled || (Device.Status.Runtime.MeasurementRunning && Device.Status.Runtime.MeasurementAborted))
                        {
                            return Enumerations.DeviceStatus.Busy;
                        }
                        else if (Device.Status.Runtime.MeasurementRunning)
                        {
                            // While measuring, the stable-input check and the countdown stages are
                            // reported as Busy instead of MeasurementRunning.
                            if (measurementStatusInfo != null)
                            {
                                switch (measurementStatusInfo.CurrentStage)
                                {
                                    case MeasurementStatusInfo.MeasurementStage.InputStableCheck:
                                    case MeasurementStatusInfo.MeasurementStage.CountdownFds:
                                    case MeasurementStatusInfo.MeasurementStage.CountdownPol:
                                    case MeasurementStatusInfo.MeasurementStage.CountdownDepol:
                                        return Enumerations.DeviceStatus.Busy;
                                    default:
                                        break;
                                }
                            }
                            return Enumerations.DeviceStatus.MeasurementRunning;
                        }
                        else if (Device.Status.Runtime.ResultsAvailable)
                        {
                            // NewDataAvailable comes from the device's results flag; DataAvailable
                            // below means points are held without that flag.
                            return Enumerations.DeviceStatus.NewDataAvailable;
                        }
                        else if (IsDataWaiting)
                        {
                            return Enumerations.DeviceStatus.DataAvailable;
                        }
                        else
                        {
                            return Enumerations.DeviceStatus.Online;
                        }
                    }

                }
                catch (DiranaEngineException)
                {
                    // Device exceptions map to Error silently; any other exception, such as one
                    // from a missing device, is logged and also reported as Error.
                    return Enumerations.DeviceStatus.Error;
                }
                catch (Exception x)
                {
                    EngineLogging.WriteException(x, this);
                    return Enumerations.DeviceStatus.Error;
                }
            }
        }


        /// <summary>
        /// Gets the serialnumber of the connected device. Null if no device is connected or serial could not be read.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                ThrowIfNotActive();

                try
                {
                    return Device.VersionInformation.DIRANA.SerialNumberString;
                }
                catch (DiranaEngineException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the serialnumber of the connected device, requested during the initial handler setup or <see cref="Unknown"/>
        /// </summary>
        public string ConnectedSerialNumber
        {
            get
            {
                ThrowIfNotActive();

                // Falls back to Unknown when there is no device manager or it has no serial.
                return deviceManager?.ConnectedSerialNumber ?? "Unknown";
            }
        }

        /// <summary>
        /// Gets the hardware version of the connected device.
        /// </summary>
        public string HardwareVersion
        {
            get
            {
                ThrowIfNotActive();

                // Reported one higher than the raw value, e.g. a raw hardware value of 0 is shown
                // as 1.
                return (Device.VersionInformation.DIRANA_HW + 1).ToString();
            }
        }

        public int[] SupportedFirmwareVersions
        {
            get
            {
                ThrowIfNotActive();

                return requiredFirmwareVersions;
            }
        }


        /// <summary>
        /// Gets alue indicating if device logging is currently active.
        /// </summary>
        public bool IsDeviceLoggingActive
        {
            get
            {
                ThrowIfNotActive();

                return backgroundUploadLogDataThread != null && backgroundUploadLogDataThread.IsAlive;
            }
        }

        public int MeasurementSequenceIdInDevice
        {
            get
            {
                ThrowIfNotActive();

                // Reads the sequence id from the device's current settings, which
                // DownloadConfiguration sets before each run.
                return Device.MeasurementSettings.SequenceID;
            }
        }

        public double StandbyMeasurementChannel1
        {
            get
            {
                ThrowIfNotActive();

                // UpdateTestData refreshes the device test data at most every 500 ms, so calls in
                // quick succession return the same reading.
                UpdateTestData();
                return Device.TestData.Ch1PDC_I;
            }
        }

        public double StandbyMeasurementChannel2
        {
            get
            {
                ThrowIfNotActive();

                UpdateTestData();
                return Device.TestData.Ch2PDC_I;
            }
        }

        public bool InTestFieldMode
        {
            get
            {
                ThrowIfNotActive();

                UpdateTestData();
                // Test field mode means the state value equals 1; RunMeasurementAsync stops
                // acquisition before configuring when it is set.
                return this.Device.TestData.TestFieldState == 1;
            }
        }

        public IEnumerable<Measurement> ActiveMeasurements
        {
            get
            {
                ThrowIfNotActive();

                // Only while the device measures and a test is loaded; matches by device sequence
                // id and, unlike GetActiveMeasurements, keeps measurements of any channel index.
                if (IsMeasurementRunning && testData != null)
                {
                    return testData.MeasurementResults.GetMeasurementsWithSequenceId(MeasurementSequenceIdInDevice);
                }
                else
                {
                    return new Measurement[] { };
                }
            }
        }

        public bool IsResetNeeded
        {
            get
            {
                ThrowIfNotActive();

                return isResetNeeded;
            }
            private set
            {
                ThrowIfNotActive();

                isResetNeeded = value;
            }
        }

        /// <summary>
        /// e.g. 3 s gives 3000 ms; the cast drops fractions of a millisecond.
        /// </summary>
        public int TimerIntervalInMilliseconds => (int)(progressTimerIntervalInSeconds * 1000);
        #endregion Public Properties

        #region Internal Properties
        internal MeasurementPhase CurrentMeasurementPhase
        {
            get
            {
                ThrowIfNotActive();

                // Locks against OnDeviceStatusChanged replacing measurementStatusInfo; a null info
                // throws NullReferenceException.
                lock (measurementStatusInfoLockObject)
                {
                    return measurementStatusInfo.CurrentPhase;
                }
            }
        }
        #endregion Internal Properties

        #region Private Properties
        private bool InformUserAboutPossibleEndOfMeasurement
        {
            get
            {
                // False once OutOfMemoryException handling has disabled end detection, or when no
                // setup is loaded; otherwise the setup decides.
                if (detectionOfPossibleMeasurementEndDisabled || testData == null || testData.MeasurementSetup == null)
                {
                    return false;
                }

                return testData.MeasurementSetup.DetectPossibleEndOfMeasurement;
            }
            set
            {
                // The value is written into the loaded setup, so a handled MeasurementCanBeStopped
                // switches detection off for that setup.
                if (testData != null && testData.MeasurementSetup != null)
                {
                    testData.MeasurementSetup.DetectPossibleEndOfMeasurement = value;
                }
            }
        }

        private double SecondsSinceLastMeasurementPoint
        {
            get
            {
                // -1 without status info, so OnProgressTimerTick never finds it above its
                // threshold.
                if (measurementStatusInfo == null)
                {
                    return -1;
                }

                return measurementStatusInfo.CurrentStageElapsedTime.TotalSeconds;
            }
        }

        private bool MeasurementResultWasUploaded
        {
            get
            {
                // Both lookups use the sequence id currently in the device.
                return RecentlyProcessedMeasurements.WasRecentlyUploaded(MeasurementSequenceIdInDevice);
            }
        }

        private bool MeasurementResultWasSaved
        {
            get
            {
                return RecentlyProcessedMeasurements.WasRecentlySaved(MeasurementSequenceIdInDevice);
            }
        }
        #endregion Private Properties

        #region Internal Methods
        internal bool QuickMeasurementStart(int channel, double frequency, double voltage)
        {
            ThrowIfNotActive();

            // After a successful start it waits 3 s and then checks lastError; an error recorded
            // earlier and not yet cleared also makes it return false, and the point timer then
            // stays off.
            if (StartQuickMeasurement(channel, frequency, voltage))
            {
                // add delay for acquisition to start
                Thread.Sleep(3000);

                // check for errors
                if (lastError == null)
                {
                    // Enabling the timer starts the 500 ms point polling.
                    quickMeasurementTimer.Enabled = true;
                    RaiseQuickMeasurementStatusChanged();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }
        internal void QuickMeasurementStop()
        {
            ThrowIfNotActive();

            // Does nothing unless the quick-measurement timer runs, so a normal measurement is not
            // stopped through here.
            if (quickMeasurementTimer.Enabled)
            {
                quickMeasurementTimer.Enabled = false;

                // A running acquisition is stopped and acquisition is switched to stop, as at the
                // quick start.
                if (IsMeasurementRunning)
                {
                    Device.Stop();
                    Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.StartStopAcquisition, (int)SolbeLor.SpectanoEngine.Engine.Messages.Acquisition.Stop);
                }

                RaiseQuickMeasurementStatusChanged();
            }
        }

        /// <summary>
        /// Reads the last complex impedance value from dirana.
        /// </summary>
        internal FdsCurveValue ReadSinglePoint()
        {
            ThrowIfNotActive();

            // Throws a plain Exception with the error's short text while a device error is
            // pending.
            ThrowIfDeviceHasError();

            // Always reads fresh test data, bypassing the 500 ms throttle of UpdateTestData.
            Device.UploadTestData();
            return FdsCurveValue.FromImpedance(Device.TestData.TestFrequency, new Complex(Device.TestData.FDS_Impedance_Real, Device.TestData.FDS_Impedance_Imag));
        }

        internal FdsCurveValue ReadSinglePoint(FdsCurveValue previousPoint, CancellationToken cancellationToken)
        {
            ThrowIfNotActive();

            // A NaN tan delta marks an invalid point.
            var previousPointWasValid = !double.IsNaN(previousPoint.TangentDelta);
            // This first reading is returned only when the token is already cancelled; otherwise
            // the loop reads again.
            FdsCurveValue currentPoint = ReadSinglePoint();

            // Polls every 100 ms until the point differs from previousPoint or the token is
            // cancelled, and then returns the last reading even if unchanged.
            while (!cancellationToken.IsCancellationRequested)
            {
                currentPoint = ReadSinglePoint();
                var currentPointValid = !double.IsNaN(currentPoint.TangentDelta);

                // Stops when validity changes in either direction, or when both are valid and tan
                // delta differs; e.g. previous 0.01 and current 0.01 keeps waiting, while NaN
                // followed by 0.01 stops.
                if (previousPointWasValid ^ currentPointValid || // not both are NaN or both are not NaN
                    (currentPointValid && previousPointWasValid && currentPoint.TangentDelta != previousPoint.TangentDelta)) // previous was valid but differs from the last
                {
                    break;
                }

                Thread.Sleep(100);
            }

            return currentPoint;
        }

        internal void WaitForStandbyMode(bool safeWait)
        {
            ThrowIfNotActive();

            // Without a device nothing is waited for.
            if (Device == null)
            {
                return;
            }

            Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.AdjustCompensation, 5);
            Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.DCTest, 5);
            // Waits only when the first channel-1 standby reading is exactly 0.0, then polls every
            // 500 ms with no time limit until it is not; safeWait adds a further 7 s.
            if (StandbyMeasurementChannel1 == 0.0)
            {
                do
                {
                    Thread.Sleep(500);
                }
                while (StandbyMeasurementChannel1 == 0.0);

                if (safeWait)
                {
                    Thread.Sleep(7000);
                }
            }
        }

        internal bool IgnoreDeviceEvents
        {
            get
            {
                return ignoreDeviceEvents;
            }
            set
            {
                ignoreDeviceEvents = value;
            }
        }

        internal bool DeviceBusyWithCheck
        {
            get
            {
                return deviceBusyWithCheck;
            }
            set
            {
                deviceBusyWithCheck = value;
            }
        }
        #endregion Internal Methods

        #region Private Methods
        private void ThrowIfNotActive()
        {
            // Every gated member throws MeasurementTaskNotAvaiableException once shutdown has
            // completed.
            if (!IsActive)
            {
                throw new MeasurementTaskNotAvaiableException("Measurement task handler is not available.");
            }
        }

        private void ThrowIfDeviceHasError(bool resetError = false)
        {
            // Without a device there is nothing to check and no exception.
            if (Device == null)
            {
                return;
            }

            // The error is cleared only when resetError is true, so by default it stays pending
            // for the next check.
            var error = GetLastError(resetError);
            if (error != null)
                throw new Exception(error.MessageShortText);
        }
        private void ThrowIfMultiMeasurementAlreadyRunning()
        {
            if (isMultiMeasurementRunning)
            {
                throw new MeasurementTaskNotAvaiableException("Measurement is already running.");
            }
        }

        private bool FirmwareUpdateNeeded(string firmwareBasePath, bool checkDspFirmware, bool checkFpgaFirmware, out string[] firmwareFiles)
        {
            // Offline devices never need an update; the file list is then empty.
            if (Device.IsOnline)
            {
                int hardwareVersion, deviceDspFwVersion, deviceFpgaFwVersion, fileDspFwVersion, fileFpgaFwVersion;
                CurrentFirmwareVersions(firmwareBasePath, out hardwareVersion, out deviceDspFwVersion, out deviceFpgaFwVersion, out fileDspFwVersion, out fileFpgaFwVersion, out firmwareFiles);

                // Compares even when a file version is -1 because the file could not be read, so
                // an unreadable file counts as a needed update.
                return ((checkDspFirmware && deviceDspFwVersion != fileDspFwVersion) || (checkFpgaFirmware && deviceFpgaFwVersion != fileFpgaFwVersion));
            }
            else
            {
                firmwareFiles = new string[] { };
                return false;
            }
        }

        private Trend ConsolidatedTrend(Trend trend1, Trend trend2)
        {
            // Equal trends stay; NotReliable gives way to the other trend; Undetermined gives way
            // to anything but NotReliable; two different definite trends give NotReliable. E.g.
            // (Undetermined, NotReliable) returns Undetermined through the second else-if.
            if (trend1 == trend2)
            {
                return trend1;
            }
            else if (trend1 == Trend.NotReliable || (trend1 == Trend.Undetermined && trend2 != Trend.NotReliable))
            {
                return trend2;
            }
            else if (trend2 == Trend.NotReliable || (trend2 == Trend.Undetermined && trend1 != Trend.NotReliable))
            {
                return trend1;
            }
            else
            {
                return Trend.NotReliable;
            }
        }

        private void DoResetDeviceAsync()
        {
            // Thread entry for backgroundResetThread; it runs the same locked reset.
            ResetDevice();
        }

        private bool StartQuickMeasurement(int channel, double frequency, double voltage)
        {
            // The point timer is paused and status polling sped up for the start sequence; the
            // finally block restores normal polling.
            quickMeasurementTimer.Enabled = false;
            FastStatusDetection = true;

            try
            {
                // A running measurement is stopped only in test field mode, followed by 3 s of
                // waiting; any other running measurement makes the quick start fail.
                if (IsMeasurementRunning)
                {
                    if (InTestFieldMode && Device.Stop())
                    {
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        return false;
                    }
                }

                // get dirana from dc testfield mode.
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.StartStopAcquisition, (int)SolbeLor.SpectanoEngine.Engine.Messages.Acquisition.Stop);

                // The channel is passed through LimitTo(1, 2) and then added to the AC base values
                // of the compensation and DC test actions.
                channel = channel.LimitTo(1, 2);
                // Values are sent as integers: voltage times 100 and frequency times 10, e.g. 2.5
                // and 50 give 250 and 500.
                int amplitude = (int)Math.Round(voltage * 100);
                int frequency1000 = (int)Math.Round(frequency * 10);

                // The frequency is capped at the default stopband frequency and sent times 1000,
                // e.g. 50 gives 50000 when below the cap.
                int frequency_mhz = (int)Math.Round(1000 * (frequency >= MeasurementSetup.DefaultStopbandFrequency ? MeasurementSetup.DefaultStopbandFrequency : frequency));

                // Acquisition is put into configure mode before amplitude, frequencies,
                // compensation and DC test are set.
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.StartStopAcquisition, (int)SolbeLor.SpectanoEngine.Engine.Messages.Acquisition.Configure);
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.Amplitude, amplitude);
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.FrequencyGenerStop, frequency1000);
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.FrequencyGenerStart, frequency_mhz);
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.AdjustCompensation, (int)SolbeLor.SpectanoEngine.Engine.Messages.Compensation.AC + channel);
                Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.DCTest, (int)SolbeLor.SpectanoEngine.Engine.Messages.DCTest.AC + channel);

                // The start sequence issues Start several times with 500 ms pauses and an FDS
                // acquire action; only the first Start's result decides whether the rest is
                // attempted.
                Thread.Sleep(500);
                if (Device.Start())
                {
                    Thread.Sleep(500);

                    Device.Start();
                    Thread.Sleep(500);

                    Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.Acquire_FDS, (int)SolbeLor.SpectanoEngine.Engine.Messages.Acquisition.Measurement);
                    Thread.Sleep(500);

                    Device.Start();
                    // Waits in 100 ms steps, without a limit, until the device is neither
                    // measuring nor start-disabled; the final Start decides the result.
                    while (IsMeasurementRunning || Device.Status.Runtime.MeasurementStartDisabled)
                    {
                        Thread.Sleep(100);
                    }

                    return Device.Start();
                }

                return false;
            }
            finally
            {
                FastStatusDetection = false;
            }
        }
        private void OnQuickMeasurementTimerTick(object sender, ElapsedEventArgs e)
        {
            // A forced read each tick, bypassing the 500 ms throttle; the timer raises this on a
            // pool thread.
            UpdateTestData(true);
            var curveValue = FdsCurveValue.FromImpedance(Device.TestData.TestFrequency, new Complex(Device.TestData.FDS_Impedance_Real, Device.TestData.FDS_Impedance_Imag));

            // ignore first point
            if (!double.IsNaN(curveValue.TangentDelta))
            {
                // A point is raised only when its tan delta is valid and differs from the last
                // raised one.
                if (quickMeasurementLastValue == null || quickMeasurementLastValue.TangentDelta != curveValue.TangentDelta)
                {
                    quickMeasurementLastValue = curveValue;
                    RaiseQuickMeasurementNewPointAvailable(curveValue);
                }
            }
        }

        private async Task<bool> PerformPreMeasurementChecks(MeasurementSetup setup, bool skipChecks, bool skipWait)
        {
            // A check already in progress makes this call fail rather than wait.
            if (PreMeasurement.IsRunning)
            {
                return false;
            }

            PreMeasurement.Setup = setup;
            return await PreMeasurement.ExecuteAsync(skipChecks, skipWait).ConfigureAwait(false);
        }

        private string GetMeasurementName(TestBase testData)
        {
            // Without a test the default name is returned unformatted.
            if (testData == null)
            {
                return LocalizedTexts.NewMeasurementDefaultName;
            }
            else if (testData.Name == null)
            {
                // The number is one past the current result count, e.g. two results give 3.
                return string.Format(LocalizedTexts.NewMeasurementDefaultName, testData.MeasurementResults.Count + 1);
            }

            // Named tests put their name and a space before the formatted default.
            return testData.Name + " " + string.Format(LocalizedTexts.NewMeasurementDefaultName, testData.MeasurementResults.Count + 1);
        }

        private Measurement CreateNewMeasurement(ref TestBase test, int channel, int sequenceId)
        {
            // The new measurement is added to the test before its fields are filled.
            var res = test.MeasurementResults.Add(GetMeasurementName(test));
            // Reading the configuration back first makes the MeasurementSetup below reflect what
            // the device holds.
            deviceManager.ActiveDevice.UploadConfiguration();
            res.MeasurementSequenceId = sequenceId;
            res.Date = DateTime.Now;
            res.MeasurementChannelIndex = channel;
            res.MeasurementDeviceSerial = Device.VersionInformation.DIRANA.SerialNumberString;
            res.DiranaDeviceSerial = Device.VersionInformation.DIRANA.SerialNumberString;
            res.MeasurementDeviceFWVersion = Device.VersionInformation.DSP_FW;
            res.MeasurementSetup = new MeasurementSetup(deviceManager.ActiveDevice.IOConfiguration, deviceManager.ActiveDevice.MeasurementSettings);

            // Channel 2 reads the second-channel lists; any other channel value reads channel 1.
            if (channel == 2)
            {
                InsertFDSResults(res, deviceManager.ActiveDevice.Results.FDS_Ch2);
                InsertPDCResults(res, deviceManager.ActiveDevice.Results.I_Pol_Ch2, deviceManager.ActiveDevice.Results.I_Depol_Ch2, test.MeasurementSetup.RecordDepolarizationData, false);
            }
            else
            {
                InsertFDSResults(res, deviceManager.ActiveDevice.Results.FDS_Ch1);
                InsertPDCResults(res, deviceManager.ActiveDevice.Results.I_Pol_Ch1, deviceManager.ActiveDevice.Results.I_Depol_Ch1, test.MeasurementSetup.RecordDepolarizationData, false);
            }

            return res;
        }

        private bool ReadMeasurementResultsInto(TestBase test, bool clearDataInDevice)
        {
            // Runs under lockObject, so concurrent callbacks merge results one at a time.
            lock (lockObject)
            {
                // Returns false without a test or when no data waits in the device; true
                // otherwise, whether or not anything changed.
                if (test == null || !IsDataWaiting)
                {
                    return false;
                }

                // The device sequence id at entry tags the measurements created below.
                int downloadSequenceId = deviceManager.ActiveDevice.MeasurementSettings.SequenceID;

                // Picks the test's measurements with a positive channel index and the device
                // sequence id.
                var existingMeasurements = GetActiveMeasurements(test);
                var conversionSettings = GetConversionSettings(test);

                // Starts with the matched measurements and gains any created below; this list is
                // what NewResultAvailable reports.
                var measurementsWithError = new List<Measurement>(existingMeasurements);

                MeasurementResults results = deviceManager.ActiveDevice.Results;
                // Matched measurements are updated in place; only when none match are new ones
                // created, one per activated input.
                if (existingMeasurements.Any())
                {
                    foreach (var existing in existingMeasurements)
                    {
                        // An empty curve means this is the first data for the measurement, so its
                        // date is set to now.
                        if (existing.CurveData == null || existing.CurveData.Count == 0)
                        {
                            existing.Date = DateTime.Now;
                        }

                        existing.DiranaDeviceSerial = Device.VersionInformation.DIRANA.SerialNumberString;
                        existing.MeasurementDeviceFWVersion = Device.VersionInformation.DSP_FW;
                        existing.MeasurementDeviceHWVersion = Device.VersionInformation.DIRANA_HW;

                        // Measurements without conversion settings get the first settings found in
                        // the test, shared by reference.
                        if (existing.ConversionSettings == null)
                        {
                            existing.ConversionSettings = conversionSettings;
                        }

                        // Channel indices other than 1 and 2 receive no points.
                        if (existing.MeasurementChannelIndex == 1)
                        {
                            InsertFDSResults(existing, results.FDS_Ch1);
                            InsertPDCResults(existing, results.I_Pol_Ch1, results.I_Depol_Ch1, test.MeasurementSetup.RecordDepolarizationData, false);
                        }
                        else if (existing.MeasurementChannelIndex == 2)
                        {
                            InsertFDSResults(existing, results.FDS_Ch2);
                            InsertPDCResults(existing, results.I_Pol_Ch2, results.I_Depol_Ch2, test.MeasurementSetup.RecordDepolarizationData, false);
                        }
                    }
                }
                else
                {
                    // New measurements take the device's current configuration and results for
                    // each activated input.
                    if (deviceManager.ActiveDevice.IOConfiguration.Input1.Activate)
                    {
                        measurementsWithError.Add(CreateNewMeasurement(ref test, 1, downloadSequenceId));
                    }
                    if (deviceManager.ActiveDevice.IOConfiguration.Input2.Activate)
                    {
                        measurementsWithError.Add(CreateNewMeasurement(ref test, 2, downloadSequenceId));
                    }
                }

                // calculate the current measuremnt completenss
                var qualityInfo = existingMeasurements.GetLowestQuality();

                // Quality is assessed over the matched measurements only, not those just created;
                // a Perfect result extends the run of perfect reads, anything else, including no
                // assessment, restarts it at 0.
                if (qualityInfo != null && qualityInfo.DataQuality == MeasurementQualityAssessment.Completeness.Perfect)
                {
                    ++perfectMeasurementDetectedCount;
                }
                else
                {
                    perfectMeasurementDetectedCount = 0;
                }

                if (qualityInfo != null)
                {
                    // The event fires before the field is updated, so its arguments carry the
                    // previous completeness next to the new assessment.
                    if (measurementCompleteness == MeasurementQualityAssessment.Completeness.Undefined || measurementCompleteness != qualityInfo.DataQuality)
                    {
                        RaiseMeasurementQualityIndicatorChanged(qualityInfo, existingMeasurements);
                        measurementCompleteness = qualityInfo.DataQuality;
                    }
                }

                if (!detectionOfPossibleMeasurementEndDisabled)
                {

                    try
                    {
                        // Each read adds one step to the observer; an InvalidOperationException,
                        // taken as mismatched step sizes, restarts the observer from this step.
                        changeObserver.AddStep(existingMeasurements);
                    }
                    catch (InvalidOperationException) // step sizes do not match
                    {
                        changeObserver.Reset();
                        changeObserver.AddStep(existingMeasurements);
                    }
                    catch (OutOfMemoryException x)
                    {
                        EngineLogging.WriteException(x, "changeObserver.AddStep()", this);

                        // The first three OutOfMemoryExceptions each raise the counter and force a
                        // collection; the fourth disables end detection for good and resets the
                        // counter.
                        if (outOfMemoryExceptionsDetected > 2)
                        {
                            EngineLogging.WriteWarning("Detection of possible end of measurement was disabled.");
                            detectionOfPossibleMeasurementEndDisabled = true;
                            outOfMemoryExceptionsDetected = 0;
                        }
                        else
                        {
                            ++outOfMemoryExceptionsDetected;

                            try
                            {
                                GC.Collect();
                            }
                            catch (Exception z)
                            {
                                EngineLogging.WriteException(z, "GC.Collect() failed", this);
                            }
                        }
                    }
                }

                // Created on demand when no run has set it up yet, so the percent check below has
                // a value.
                if (measurementStatusInfo == null)
                {
                    measurementStatusInfo = new MeasurementStatusInfo(Device);
                }

                // MeasurementCanBeStopped is raised only when detection is wanted, the run is
                // below 98 percent, no handler is already inside it, and either ten perfect reads
                // in a row or a stable observer suggest the end.
                if (InformUserAboutPossibleEndOfMeasurement && measurementStatusInfo.MeasurementCompletedPercent < 98 &&
                    !insideRaiseMeasurementCanBeStopped &&
                    (perfectMeasurementDetectedCount >= 10 || changeObserver.IsStable()))
                {
                    // A handled event turns detection off in the setup; with no subscriber, or
                    // when unhandled, it stays on and may fire again on the next read.
                    InformUserAboutPossibleEndOfMeasurement = !RaiseMeasurementCanBeStopped();
                }

                if (clearDataInDevice)
                {
                    deviceManager.ActiveDevice.Results.ClearResults();
                }

                // Raised inside the lock, so handlers run while other result reads wait.
                if (NewResultAvailable != null)
                {
                    NewResultAvailable(this, new EventArgs<IEnumerable<Measurement>>(measurementsWithError));
                }
            }

            return true;
        }
        private void ReadMeasurementResults()
        {
            // Reads into the current testData without clearing the device results.
            ReadMeasurementResultsInto(testData);
        }
        private void ReadMeasurementResultsInto(TestBase test)
        {
            ReadMeasurementResultsInto(test, false);
        }

        private bool DownloadConfiguration(MeasurementSetup setup, TestBase testData, int? existingMeasurementSequenceId, bool replaceTemplate, bool checkIfConfigDownloadDestroysData)
        {
            // Nothing is sent while the device reports a running measurement, the setup is missing
            // or the device is offline.
            bool busy = Device.Status.Runtime.MeasurementRunning;

            if (setup == null || !deviceManager.ActiveDevice.IsOnline || busy)
            {
                return false;
            }

            // The unsaved-data check runs before any setting is changed.
            if (checkIfConfigDownloadDestroysData && MeasurementWouldDestroyUnsavedData())
            {
                return false;
            }

            try
            {
                deviceManager.ActiveDevice.IOConfiguration = setup.DeviceIOConfiguration;

                deviceManager.ActiveDevice.MeasurementSettings.FDS_EndFrequency = (float)setup.SweepSettings.FDSEndFrequency;
                deviceManager.ActiveDevice.MeasurementSettings.FDS_IntegrationTime = setup.IntegrationTime;
                deviceManager.ActiveDevice.MeasurementSettings.FDS_StopbandFrequency = setup.StopbandFrequency;
                deviceManager.ActiveDevice.MeasurementSettings.PDC_Amplitude = (float)setup.OutputVoltagePdc;
                deviceManager.ActiveDevice.MeasurementSettings.FDS_Amplitude = (float)setup.OutputVoltageFds;

                // Both of those settings can change between the two base modes... in any case at least one of them must be != 0
                if (setup.SweepSettings.FDSFrequenciesList.Count > 2)
                {
                    deviceManager.ActiveDevice.MeasurementSettings.MeasurementPoints = setup.SweepSettings.FDSMeasurementPointsList;
                    deviceManager.ActiveDevice.MeasurementSettings.PolarizationTime = setup.SweepSettings.PolarizationTime;
                }
                else
                {
                    deviceManager.ActiveDevice.MeasurementSettings.MeasurementPoints = setup.SweepSettings.FDSMeasurementPointsList;
                    deviceManager.ActiveDevice.MeasurementSettings.PolarizationTime = setup.SweepSettings.PolarizationTime;
                }
                Device.MeasurementSettings.FDS_PDC_Pause = setup.SweepSettings.PauseBetweenModes;

                // The depolarization time is 0 only when polarization time is 0 and the requested
                // time is 10 or less; otherwise it is at least 10. E.g. pol 0 and depol 5 give 0,
                // pol 100 and depol 5 give 10, pol 0 and depol 30 give 30.
                if (deviceManager.ActiveDevice.MeasurementSettings.PolarizationTime == 0 && setup.SweepSettings.DepolarizationTime <= 10)
                {
                    deviceManager.ActiveDevice.MeasurementSettings.DepolarizationTime = 0;
                }
                else
                {
                    deviceManager.ActiveDevice.MeasurementSettings.DepolarizationTime = Math.Max((int)10, setup.SweepSettings.DepolarizationTime);
                }

                // Each download gets a new sequence id that differs from the first measurement's
                // id in the test, or from 0 when there is none.
                deviceManager.ActiveDevice.MeasurementSettings.SequenceID = GenerateSequenceId(testData?.MeasurementResults.FirstOrDefault()?.MeasurementSequenceId ?? 0);
                // Results held from the previous sequence are cleared before downloading.
                deviceManager.ActiveDevice.Results.ClearResults();

                // The busy flag is reported before the download so listeners see Busy; the finally
                // block clears and reports it again.
                deviceBusyWithCheck = true;
                RaiseStateChanged();

                if (deviceManager.ActiveDevice.DownloadConfiguration())
                {
                    deviceBusyWithCheck = false;
                    // On success both ids take the new value, so OnDeviceStatusChanged follows
                    // this sequence and the idle branch of OnResultsLoaded does not raise
                    // ResultsLoaded for it.
                    this.lastMeasurementSequenceId = deviceManager.ActiveDevice.MeasurementSettings.SequenceID;
                    this.lastResultsMeasurementSequenceId = lastMeasurementSequenceId;

                    // persist the current measurement setup to the templates....
                    if (testData != null)
                    {
                        IEnumerable<Measurement> templates;

                        // Templates are replaced only when replacing is requested and an existing
                        // id is known; in every other case new templates are added.
                        if (replaceTemplate)
                        {
                            if (existingMeasurementSequenceId.HasValue)
                            {
                                templates = MeasurementSetup.ReplaceTemplates(testData, setup, existingMeasurementSequenceId.Value, deviceManager.ActiveDevice.MeasurementSettings.SequenceID);
                            }
                            else
                            {
                                templates = MeasurementSetup.AddTemplates(testData, setup, deviceManager.ActiveDevice.MeasurementSettings.SequenceID);
                            }
                        }
                        else
                        {
                            templates = MeasurementSetup.AddTemplates(testData, setup, deviceManager.ActiveDevice.MeasurementSettings.SequenceID);
                        }

                        // Templates are stamped with the device serial and DSP firmware version.
                        foreach (var tmp in templates)
                        {
                            tmp.MeasurementDeviceSerial = this.SerialNumber;
                            tmp.DiranaDeviceSerial = this.SerialNumber;
                            tmp.MeasurementDeviceFWVersion = this.Device.VersionInformation.DSP_FW;
                        }
                    }

                    // Both events are raised only after a successful download.
                    RaiseMeasurementStatus();
                    RaiseConfigurationChanged();
                    return true;
                }
                else
                {
                    // On failure the device settings get back the previous sequence id, so
                    // MeasurementSequenceIdInDevice keeps pointing at the earlier results.
                    deviceManager.ActiveDevice.MeasurementSettings.SequenceID = this.lastMeasurementSequenceId;
                    return false;
                }
            }
            catch (DiranaEngineException x)
            {
                EngineLogging.WriteException(x, "Download of measurement setup failed", this);
                return false;
            }
            finally
            {
                deviceBusyWithCheck = false;
                RaiseStateChanged();
            }
        }

        int GenerateSequenceId(int currentId)
        {
            // The id is the CRC32 of the current tick count's bytes, with its first four bytes
            // read as an int, so it may be negative.
            int newSequenceId = BitConverter.ToInt32(BitConverter.GetBytes(Crc32.GetCrcFromByteArray(BitConverter.GetBytes(DateTime.Now.Ticks))), 0);
            // Retries every millisecond while the id equals currentId, so it never repeats the
            // given id.
            while (newSequenceId.Equals(currentId))
            {
                Thread.Sleep(1);
                newSequenceId = BitConverter.ToInt32(BitConverter.GetBytes(Crc32.GetCrcFromByteArray(BitConverter.GetBytes(DateTime.Now.Ticks))), 0);
            }

            return newSequenceId;
        }

        private Measurement AddMeasurement(Test test, byte channelIndex)
        {
            // Templates of the channel are removed before the new measurement is added.
            test.MeasurementResults.RemoveTemplates(channelIndex);

            // The name comes from the description of the channel's capacitance setting; channel 2
            // uses Channel2, any other index Channel1.
            var measurementName = EnumDescription.Get((channelIndex == 2 ? test.MeasurementSetup.Channel2 : test.MeasurementSetup.Channel1).Capacitance);
            var addedMeasurement = test.MeasurementResults.Add(measurementName);

            // The measurement gets its own copy of the setup and the last downloaded sequence id.
            addedMeasurement.MeasurementSetup = ObjectCloner.Clone(test.MeasurementSetup);
            addedMeasurement.MeasurementSequenceId = lastMeasurementSequenceId;
            addedMeasurement.MeasurementDeviceSerial = Device.VersionInformation.DIRANA.SerialNumberString;
            addedMeasurement.MeasurementChannelIndex = channelIndex;

            return addedMeasurement;
        }

        /// <summary>
        /// Inserts the provided FDS results into the measurement. It keeps all FDS result as long as they are always based on the same defined frequencies as the provided data.
        /// If mixed values are found, the old values are deleted and those available from the device are transferred.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="data"></param>
        private void InsertFDSResults(Measurement measurement, ReadOnlyCollection<FDSResultPoint> data)
        {
            // Points are merged by frequency: a frequency already on the curve keeps its old
            // value. E.g. a curve with 1 and 10 Hz given 10 and 100 Hz gains only 100 Hz.
            if (measurement.CurveData == null)
            {
                measurement.CurveData = new FdsCurve();
            }

            foreach (var point in data)
            {
                if (!measurement.CurveData.FrequencyListContains(point.Frequency))
                {
                    measurement.CurveData.Add(new FdsCurveValue(point));
                }
            }

            // Sorting afterwards keeps the curve ordered whatever the arrival order.
            measurement.CurveData.SortByFrequency();

            EngineLogging.WriteDebug(() => measurement.CurveData.ToLoggingString(Environment.NewLine, "InsertFDSResults-"));
            EngineLogging.WriteInformation("InsertFDSResults(): Curve contains " + measurement.CurveData.Count + " points now");
        }

        private void InsertPDCResults(Measurement measurement, ReadOnlyCollection<PDCResultPoint> polData, ReadOnlyCollection<PDCResultPoint> depolData, bool includeDepolData, bool noConversion)
        {
            if (measurement.CurveData == null)
            {
                measurement.CurveData = new FdsCurve();
            }

            if (measurement.PolData == null)
            {
                measurement.PolData = new PdcCurve();
            }

            // A depolarization curve is created only when depolarization data is wanted; otherwise
            // DepolData is left untouched.
            if (measurement.DepolData == null & includeDepolData)
            {
                measurement.DepolData = new PdcCurve();
            }

            // Depolarization points are passed on whenever the stored and device counts differ.
            if (includeDepolData && measurement.DepolData.Count != depolData.Count)
            {
                measurement.DepolData.ValueSource = CurvePointSource.Measurement;
                measurement.DepolData.AddPoints(depolData);
            }

            // Equal polarization counts mean nothing new arrived, which also suppresses the
            // conversion below whatever the caller passed.
            if (measurement.PolData.Count == polData.Count)
            {
                noConversion = true;
            }
            else
            {
                measurement.PolData.ValueSource = CurvePointSource.Measurement;
                measurement.PolData.AddPoints(polData);
            }

            // only if something new received..
            if (polData.Count > 1 && !noConversion)
            {
                // Conversion needs at least two polarization points; it uses the device's PDC
                // amplitude and the capacitance at 50 Hz.
                measurement.PolData.U0 = deviceManager.ActiveDevice.MeasurementSettings.PDC_Amplitude;
                measurement.PolData.C50 = GetCapacitanceAt50Hz(measurement);

                // Missing conversion settings are created; for hardware values above 0 the
                // resistance correction comes from the channel 1 calibration, or from channel 2
                // for any other index.
                if (measurement.ConversionSettings == null)
                {
                    measurement.ConversionSettings = new ConversionSettings();
                    if (Device.VersionInformation.DIRANA_HW > 0)
                    {
                        if (measurement.MeasurementChannelIndex == 1)
                        {
                            measurement.ConversionSettings.ResistanceCorrection = Device.Calibration.PdcCalibrationCH1.PdcInputResistance;
                        }
                        else
                        {
                            measurement.ConversionSettings.ResistanceCorrection = Device.Calibration.PdcCalibrationCH2.PdcInputResistance;
                        }
                    }
                }

                try
                {
                    PdcToFds.PdcToFdsConversion(measurement, false);
                    // With FreezeCalculatedPart set, temporary points are removed after the
                    // conversion.
                    if (measurement.ConversionSettings != null && measurement.ConversionSettings.FreezeCalculatedPart)
                    {
                        measurement.RemoveTemporaryPoints();
                    }
                }
                catch (DiranaCalculationErrorException)
                {
                    // A calculation error is logged and the measurement keeps the points added so
                    // far.
                    EngineLogging.WriteError("A CalculationErrorException has occurred");
                }
            }
            EngineLogging.WriteDebug(() => measurement.CurveData.ToLoggingString(Environment.NewLine, "InsertPDCResults-"));
        }
        private double GetCapacitanceAt50Hz(Measurement measurement)
        {
            // The 50 Hz value is looked up on the FDS curve; without one 1.0 is used.
            var valueAt50Hz = measurement.CurveData.GetValueAtFrequency(50.0, true);
            if (valueAt50Hz == null)
            {
                return 1.0;
            }
            return valueAt50Hz.ComplexC.Real;
        }

        private bool IsStopPressed(Status devStatus)
        {
            // A null status falls back to the device's current status.
            return (devStatus ?? deviceManager.ActiveDevice.Status).Runtime.ButtonPressed;
        }

        private void OnDeviceStatusChanged(Status devStatus)
        {
            Status status = devStatus;

            // A pressed stop button cancels the multi-measurement loop.
            if (IsStopPressed(status))
            {
                isCancellationRequested = true;
            }

            // Errors are recorded before the ignoreDeviceEvents check, so they are kept even
            // during configuration.
            if (status.HasError())
            {
                lastError = new Events.DeviceErrorEventArgs(status, this.Device.MeasurementSettings.FDS_Amplitude);
                IsResetNeeded = true;
            }

            RaiseStateChangedInternal(status);

            if (ignoreDeviceEvents)
                return;  // no events during configuration process..

            int newResultsCount = GetResultsCount();

            if (reportStateChanged)
            {
                RaiseStateChanged();
            }

            if (status.HasError())
            {
                RaiseDeviceError(status, Device.MeasurementSettings.FDS_Amplitude);
            }

            // check measurement execution
            if (measurementRunning != IsMeasurementRunning || (IsMeasurementRunning && testData == null))
            {
                // Runs when the running state changed, and on every report while the device runs
                // without a loaded test.
                measurementRunning = IsMeasurementRunning;
                // At the end of a run with a known sequence id, measurements of that id still
                // without points move to the device's current id, the results are read into the
                // test and the pending id is cleared.
                if (!deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && lastMeasurementSequenceId != 0 && testData != null)
                {
                    foreach (var measurement in testData.MeasurementResults.GetMeasurementsWithSequenceId(lastMeasurementSequenceId))
                    {
                        if (measurement.MeasurementSequenceId != 0)
                        {
                            if (measurement.CurveData == null || measurement.CurveData.Count == 0)
                            {
                                measurement.MeasurementSequenceId = deviceManager.ActiveDevice.MeasurementSettings.SequenceID;
                            }
                        }
                    }
                    ReadMeasurementResultsInto(testData);

                    lastMeasurementSequenceId = 0;
                }
                else if (deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && lastMeasurementSequenceId == 0 && testData != null)
                {
                    // At the start of a run seen here, the device's id becomes the pending id and
                    // the status info is rebuilt under its lock.
                    lastMeasurementSequenceId = deviceManager.ActiveDevice.MeasurementSettings.SequenceID;
                    lock (measurementStatusInfoLockObject)
                    {
                        measurementStatusInfo = new MeasurementStatusInfo(Device);
                    }
                }

                // MeasurementStatus is raised for every change of the running state.
                RaiseMeasurementStatus();
            }
            else if (deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && newResultsCount != resultsCount)
            {
                // Without a state change, progress is reported whenever the number of result
                // points changes.
                resultsCount = newResultsCount;
                RaiseMeasurementProgress();
            }

            // The progress timer follows IsMeasurementRunning on every status report.
            progressTimer.Enabled = IsMeasurementRunning;
        }
        private bool RuntimeStatusIndicatesError(Status status)
        {
            // True when any of the listed overflow, overload or power failure flags is set.
            return status.Runtime.FDS_Overflow ||
                status.Runtime.PDC_Ch1_Overflow || status.Runtime.PDC_Ch1_Overload ||
                status.Runtime.PDC_Ch2_Overflow || status.Runtime.PDC_Ch2_Overload ||
                status.Runtime.PowerFail ||
                status.Runtime.ReferenceOverflow ||
                status.Runtime.ResultBufferOverflow ||
                status.Runtime.TimeCounterOverflow;
        }

        private void OnResultsLoaded(MeasurementResults results, bool complete)
        {
            // Incomplete uploads are logged and dropped.
            if (!complete)
            {
                EngineLogging.WriteWarning("Received incomplete results.");
                return;
            }

            if (ignoreDeviceEvents || updatingMeasurementDataInTest)
            {
                return;
            }

            // While measuring, the log upload is started if needed and new points are merged into
            // the current test; progress is raised in either case.
            if (deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning || measurementRunning)
            {
                // A log thread is started here only when none is alive.
                if (deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning && Device.SupportsLogging && !IsDeviceLoggingActive)
                {
                    // if measurement is still running, and logging not yet active, start it.
                    backgroundUploadLogDataThread = new Thread(UploadLogData) { Name = "Logdata Upload" };
                    backgroundUploadLogDataThread.Start();
                }

                if (IsDataWaiting && handleResultsAvailableEvent && testData != null)
                {
                    // measurement still running
                    ReadMeasurementResults();
                }

                RaiseMeasurementProgress();
            }
            else if (deviceManager.ActiveDevice.Status.Runtime.ResultsAvailable && lastResultsMeasurementSequenceId != deviceManager.ActiveDevice.MeasurementSettings.SequenceID)
            {
                // When idle, results of a new sequence are reported once and marked as uploaded,
                // the mark MeasurementWouldDestroyUnsavedData checks.
                lastResultsMeasurementSequenceId = deviceManager.ActiveDevice.MeasurementSettings.SequenceID;
                RecentlyProcessedMeasurements.MarkAsUploaded(MeasurementSequenceIdInDevice);
                RaiseResultsLoaded();
            }
        }


        private bool MeasurementWouldDestroyUnsavedData()
        {
            // The warning is raised only when the data in the device was neither saved nor
            // uploaded; a cancelled warning returns true and stops the download.
            if (!MeasurementResultWasSaved && !MeasurementResultWasUploaded)
            {
                if (RaiseUnsavedResultDataWarning())
                {
                    return true;
                }
                else
                {
                    // Going ahead marks the sequence as uploaded, which the check above reads on
                    // its next call.
                    RecentlyProcessedMeasurements.MarkAsUploaded(MeasurementSequenceIdInDevice);
                    return false;
                }
            }
            return false;
        }
        private void OnOnlineStateChanged(bool online)
        {
            // Callbacks arriving after shutdown, when the manager is gone, are ignored.
            if (deviceManager == null || deviceManager.ActiveDevice == null)
            {
                return;
            }

            // Compares the device's actual state with the last reported one and does not use the
            // callback's argument.
            if (deviceManager.ActiveDevice.IsOnline != deviceWasOnline)
            {
                RaiseOnlineStateChanged();
                deviceWasOnline = deviceManager.ActiveDevice.IsOnline;
                if (!ignoreDeviceEvents)
                {
                    // MeasurementStatus follows when the device dropped offline during a run or
                    // still runs.
                    if ((!deviceManager.ActiveDevice.IsOnline && measurementRunning) ||
                         IsMeasurementRunning)
                    {
                        RaiseMeasurementStatus();
                    }
                }
            }
        }

        private void OnDeviceDeadlock()
        {
            // Once set, the flag is never cleared here, so most running, start and stop queries
            // keep answering false.
            deviceIsBlocked = true;
            CheckForDeviceDeadlock();
        }

        private int GetResultsCount()
        {
            if (deviceManager != null && deviceManager.ActiveDevice != null)
            {
                var results = deviceManager.ActiveDevice.Results;
                // Sum of all six result lists, compared with resultsCount to detect new points.
                return results.I_Depol_Ch1.Count + results.I_Depol_Ch2.Count + results.FDS_Ch1.Count + results.FDS_Ch2.Count + results.I_Pol_Ch1.Count + results.I_Pol_Ch2.Count;
            }

            return 0;
        }

        private Measurement[] GetActiveMeasurements()
        {
            return GetActiveMeasurements(this.testData);
        }

        private Measurement[] GetActiveMeasurements(TestBase test)
        {
            // Only measurements with a positive channel index and the device's current sequence
            // id; a null test throws NullReferenceException.
            return test.MeasurementResults.GetMeasurementsWithSequenceId(MeasurementSequenceIdInDevice).Where(m => { return m.MeasurementChannelIndex > 0; }).ToArray();
        }
        private ConversionSettings GetConversionSettings(TestBase test)
        {
            // Returns the first conversion settings found, or null when no measurement has any.
            return test.MeasurementResults.FirstOrDefault(m => { return m.ConversionSettings != null; })?.ConversionSettings;
        }

        private void OnProgressTimerTick(object sender, ElapsedEventArgs e)
        {
            // Raises progress between results when no new point came for longer than 3 s; the
            // status info is refreshed on each tick with device errors ignored.
            if (IsMeasurementRunning && SecondsSinceLastMeasurementPoint > progressTimerIntervalInSeconds)
            {
                RaiseMeasurementProgress();
            }

            if (measurementStatusInfo != null)
            {
                try
                {
                    measurementStatusInfo.UpdateStatusInfo();
                }
                catch (DiranaEngineException)
                {
                }
            }
        }

        private bool TestDataUpdateRequired()
        {
            // True once 500 ms have passed since the last read.
            return DateTime.Now - testDataReadTime >= testDataUpdateInterval;
        }
        private void UpdateTestData()
        {
            UpdateTestData(false);
        }

        private void UpdateTestData(bool force)
        {
            // Forced reads always go to the device and restart the 500 ms window.
            if (force || TestDataUpdateRequired())
            {
                Device.UploadTestData();
                testDataReadTime = DateTime.Now;
            }
        }
        private void UploadLogData()
        {
            try
            {
                // Loops every 8 s while the device measures and collection is allowed.
                while (IsMeasurementRunning && !collectingOfLogDataDisabled)
                {
                    MeasurementPhase currentPhase = CurrentMeasurementPhase;
                    Measurement[] activeMeasurements = GetActiveMeasurements();

                    // On a phase change the log data left over from the previous phase is uploaded
                    // once and stored in all active measurements.
                    if (currentPhase != lastMeasurementPhase)
                    {
                        // store leftover log data
                        switch (lastMeasurementPhase)
                        {
                            case MeasurementPhase.Polarization:
                                if (Device.UploadLoggingInformation(LoggingDataType.LogFDS, true))
                                {
                                    Array.ForEach(activeMeasurements, m => m.LogData.Set(LoggingDataType.LogFDS, Device.LoggingData_FDS));
                                }
                                break;

                            case MeasurementPhase.Depolarization:
                                if (Device.UploadLoggingInformation(LoggingDataType.LogPol, false))
                                {
                                    Array.ForEach(activeMeasurements, m => m.LogData.Set(LoggingDataType.LogPol, Device.LoggingData_Pol));
                                }
                                break;

                            case MeasurementPhase.PerformingDepolarization:
                                if (Device.UploadLoggingInformation(LoggingDataType.LogDepol, false))
                                {
                                    Array.ForEach(activeMeasurements, m => m.LogData.Set(LoggingDataType.LogDepol, Device.LoggingData_Depol));
                                }
                                break;
                        }
                    }

                    // The polarization phase stores FDS log data, depolarization stores
                    // polarization data and performing depolarization stores depolarization data;
                    // other phases upload nothing.
                    switch (currentPhase)
                    {
                        case MeasurementPhase.Polarization:
                            Device.UploadLoggingInformation(LoggingDataType.LogFDS, true);
                            Array.ForEach(activeMeasurements, m => m.LogData.Set(LoggingDataType.LogFDS, Device.LoggingData_FDS));
                            break;

                        case MeasurementPhase.Depolarization:
                            // The second argument is true only on the first pass in a new phase.
                            Device.UploadLoggingInformation(LoggingDataType.LogPol, currentPhase != lastMeasurementPhase);
                            Array.ForEach(activeMeasurements, m => m.LogData.Set(LoggingDataType.LogPol, Device.LoggingData_Pol));
                            break;

                        case MeasurementPhase.PerformingDepolarization:
                            Device.UploadLoggingInformation(LoggingDataType.LogDepol, currentPhase != lastMeasurementPhase);
                            Array.ForEach(activeMeasurements, m => m.LogData.Set(LoggingDataType.LogDepol, Device.LoggingData_Depol));
                            break;

                        default:
                            break;
                    }

                    lastMeasurementPhase = currentPhase;
                    Thread.Sleep(8000);
                }
            }
            catch (DiranaEngineException x)
            {
                // A cancelled download ends the thread quietly; any other engine error is
                // rethrown.
                if (x.EngineError == EngineError.DownloadCancelled)
                {
                    EngineLogging.WriteInformation(x.ErrorMessage);
                }
                else
                {
                    throw;  // re-throw as this should never be a case
                }
            }
            catch (OutOfMemoryException x)
            {
                // Memory pressure switches log collection off for the rest of the run.
                EngineLogging.WriteException(x, this);

                // make sure that memory for logging data is available any more..
                DisableLoggingDuringMeasurement();
            }
            catch (Exception x)
            {
                EngineLogging.WriteException(x, this);
            }
            finally
            {
                // Clearing the field marks logging inactive, so OnResultsLoaded may start a new
                // thread while the run lasts.
                backgroundUploadLogDataThread = null;
            }
        }
        #endregion Private methods

        #region Event Handling Methods
        private void RaiseOnlineStateChanged()
        {
            // Passes the device's current online state, not the callback's argument.
            if (OnlineStateChanged != null) OnlineStateChanged(deviceManager.ActiveDevice.IsOnline);
        }
        private void RaiseStateChanged()
        {
            // Each raise logs the computed device status, which reads the device status, even when
            // no subscriber listens.
            EngineLogging.WriteInformation("Device status changed: " + CurrentDeviceStatus.ToString());
            if (StatusChanged != null && reportStateChanged)
                StatusChanged(deviceManager.ActiveDevice.Status);
        }

        private void RaiseStateChangedInternal(Status status)
        {
            if (StatusChangedInternal != null)
                StatusChangedInternal(status);
        }
        
        private void RaiseResultsLoaded()
        {
            if (ResultsLoaded != null && reportResultsAvailable == true)
                ResultsLoaded(deviceManager.ActiveDevice.Results, true);
        }
        private void RaiseImportDataRequested()
        {
            if (ImportDataRequested != null)
                ImportDataRequested(System.EventArgs.Empty);
        }

        private void RaiseConfigurationChanged()
        {
            if (ConfigurationChanged != null)
                ConfigurationChanged(System.EventArgs.Empty);
        }

        private void RaiseMeasurementStatus()
        {
            // Aborted and running are read from the device's runtime status; the event arguments
            // decide whether the run counts as finished.
            bool abort = deviceManager.ActiveDevice.Status.Runtime.MeasurementAborted;
            bool running = deviceManager.ActiveDevice.Status.Runtime.MeasurementRunning;

            var status = new Events.MeasurementStatusEventArgs(deviceManager.ActiveDevice.IsOnline, deviceManager.ActiveDevice.Status.HasError(), abort, running);
            MeasurementStatus?.Invoke(status);

            // Finish and abort log the run duration and reset the start time; an abort logs only
            // while a start time is set, so repeated aborted reports log it once.
            if (status.MeasurementFinished)
            {
                EngineLogging.WriteInformation($"Measurement finished {DateTime.Now} after {DateTime.Now - measurementStartTime}");
                measurementStartTime = DateTime.MinValue;
            }
            else if (status.MeasurementAborted && measurementStartTime > DateTime.MinValue)
            {
                EngineLogging.WriteInformation($"Measurement was aborted {DateTime.Now} after {DateTime.Now - measurementStartTime}");
                measurementStartTime = DateTime.MinValue;
            }
        }
        private void RaiseMeasurementProgress()
        {
            if (MeasurementProgress != null)
            {
                // The status info is created under its lock if no run has set it up yet.
                lock (measurementStatusInfoLockObject)
                {
                    if (measurementStatusInfo == null)
                    {
                        measurementStatusInfo = new MeasurementStatusInfo(Device);
                    }
                }

                try
                {
                    MeasurementProgress(new Events.MeasurementProgressEventArgs(measurementStatusInfo, testData?.Name));
                    EngineLogging.WriteVerbose($"Measurement Progress Information: Phase={measurementStatusInfo.CurrentPhase}; Stage={measurementStatusInfo.CurrentStage}; f={measurementStatusInfo.CurrentFrequency}; Time={measurementStatusInfo.MeasurementRunningTime}/{measurementStatusInfo.TotalTime}; StageTime={measurementStatusInfo.CurrentStageElapsedTime}/{measurementStatusInfo.CurrentStageTotalTime}");
                }
                catch (OutOfMemoryException x)
                {
                    EngineLogging.WriteException(x, "Error while reporting measurement progress", this);
                    // Memory pressure while reporting switches log collection off.
                    this.DisableLoggingDuringMeasurement();
                }
                catch (Exception x)
                {
                    EngineLogging.WriteException(x, "Error while reporting measurement progress", this);
                }
            }
        }

        private void RaiseDeviceError(Status error, double fdsAmplitude)
        {
            if (RuntimeError != null)
                RuntimeError(new Events.DeviceErrorEventArgs(error, fdsAmplitude));
        }

        private void RaiseMeasurementQualityIndicatorChanged(MeasurementQualityAssessment info, Measurement[] measurements)
        {
            if (MeasurementQualityIndicatorChanged != null)
            {
                // The completeness passed is the field's value at this time;
                // ReadMeasurementResultsInto calls this before storing the new value.
                MeasurementQualityIndicatorChanged(null, new Events.MeasurementQualityIndicatorChangedEventArgs(info, measurementCompleteness, measurements));
            }
        }

        private bool RaiseMeasurementCanBeStopped()
        {
            if (MeasurementCanBeStopped != null)
            {
                // The flag stays set while handlers run, so a results read started from a handler
                // does not raise the event again.
                insideRaiseMeasurementCanBeStopped = true;

                var e = new Events.MeasurementCanBeStoppedEventArgs();
                MeasurementCanBeStopped(null, e);

                insideRaiseMeasurementCanBeStopped = false;
                // Handled from a handler switches detection off in ReadMeasurementResultsInto;
                // with no subscriber false is returned.
                return e.Handled;
            }
            return false;
        }

        private bool RaiseUnsavedResultDataWarning()
        {
            if (UnsavedResultDataWarning != null)
            {
                var e = new Events.UnsavedResultDataWarningEventArgs();
                UnsavedResultDataWarning(this, e);
                // Cancel from a handler keeps the data and stops the download; with no subscriber
                // false is returned and the download goes on.
                return e.Cancel;
            }

            return false;
        }

        private void RaiseQuickMeasurementStatusChanged()
        {
            if (QuickMeasurementStatusChanged != null)
            {
                // Raised with a null sender, as are the quality, can-be-stopped and new-point
                // events.
                QuickMeasurementStatusChanged(null, EventArgs.Empty);
            }
        }

        private void RaiseQuickMeasurementNewPointAvailable(FdsCurveValue curveValue)
        {
            if (QuickMeasurementNewPointAvailable != null)
            {
                QuickMeasurementNewPointAvailable(null, new Events.QuickMeasurementNewValueEventArgs(curveValue));
            }
        }
        #endregion Event Handling Methods

    }
}
