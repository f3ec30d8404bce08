using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.MaterialAnalyzer.MidLayer.Events;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Logging;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using Measurement = SpectanoAnalyzerSuite.Common.Settings.Measurement;
using SweepSettings = SpectanoAnalyzerSuite.Common.Settings.SweepSettings;
using EngineMeasurement = SolbeLor.SpectanoEngine.Data.Measurement;
using MidLayerTest = SolbeLor.MaterialAnalyzer.MidLayer.Test;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// Runs the measurement jobs of the program on the connected device: the measurements the
    /// user set up, with the sweep settings of the file, go to the device one after the other
    /// through the measurement suite; the pre-measurement steps are raised by
    /// <see cref="PreMeasurement"/> while they run, and the results are written into the
    /// measurements' traces as they arrive.
    /// </summary>
    public class ExecutionManager : DataManagerBase<GlobalDataManager>
    {
        private readonly object runLock = new object();
        private readonly Dictionary<int, Measurement> measurementsBySequenceId = new Dictionary<int, Measurement>();
        private SpectanoMeasurementSuite suite;
        private TaskCompletionSource<bool> executionCompleted;
        private IList<Measurement> activeMeasurements;
        private bool isExecuting;
        private volatile bool stopRequested;
        private bool isExecutingMeasurements;
        private bool isExecutingAirReferenceMeasurements;
        private bool disableHibernateMode = Properties.Settings.Default.DisableHibernateMode;

        public ExecutionManager()
        {
            PropertyChangedWithPriority = new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority));
        }

        /// <summary>
        /// Property changes, raised before <see cref="DataManagerBase{T}.PropertyChanged"/> in order of priority.
        /// </summary>
        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }

        /// <summary>
        /// The pre-measurement of the device's task handler; null until the suite is initialised.
        /// </summary>
        public PreMeasurement PreMeasurement { get; private set; }

        /// <summary>
        /// Whether the machine is kept from sleeping (the user's option).
        /// </summary>
        public bool DisableHibernateMode
        {
            get => disableHibernateMode;
            set
            {
                if (disableHibernateMode == value) return;
                disableHibernateMode = value;
                RaisePropertyChanged(nameof(DisableHibernateMode));
            }
        }

        /// <summary>
        /// A job (a run, or loading data from the device) is in progress.
        /// </summary>
        public bool IsExecuting
        {
            get => isExecuting;
            private set
            {
                if (isExecuting == value) return;
                isExecuting = value;
                RaisePropertyChanged(nameof(IsExecuting));
            }
        }

        public bool IsExecutingMeasurements
        {
            get => isExecutingMeasurements;
            private set
            {
                if (isExecutingMeasurements == value) return;
                isExecutingMeasurements = value;
                RaisePropertyChanged(nameof(IsExecutingMeasurements));
            }
        }

        public bool IsExecutingAirReferenceMeasurements
        {
            get => isExecutingAirReferenceMeasurements;
            private set
            {
                if (isExecutingAirReferenceMeasurements == value) return;
                isExecutingAirReferenceMeasurements = value;
                RaisePropertyChanged(nameof(IsExecutingAirReferenceMeasurements));
            }
        }

        /// <summary>
        /// The measurements of the running job; null while none runs.
        /// </summary>
        public IEnumerable<Measurement> ActiveMeasurements
        {
            get => activeMeasurements;
            private set
            {
                activeMeasurements = value?.ToList();
                RaisePropertyChanged(nameof(ActiveMeasurements));
            }
        }

        public override void Initialize(GlobalDataManagerBase globalDataManager)
        {
            base.Initialize(globalDataManager);

            // The suite exists once the device handler is there; until then the manager is not
            // initialised, and PreMeasurementsManager waits for Initialized.
            if (GlobalDataManager.MeasurementSuite == null)
            {
                GlobalDataManager.SuitesInitialized += GlobalDataManager_SuitesInitialized;
            }
            else
            {
                InitializeSuite(GlobalDataManager.MeasurementSuite);
            }
        }

        /// <summary>
        /// Runs one measurement (a material or an air reference measurement).
        /// </summary>
        /// <returns><c>true</c> when the run went to its end.</returns>
        public Task<bool> StarSingleMeasurementAsync(Measurement measurement)
        {
            return RunAsync(new[] { measurement });
        }

        /// <summary>
        /// Runs all material measurements one after the other.
        /// </summary>
        public Task<bool> StartContinuousMeasurementAsync()
        {
            return RunAsync(GlobalDataManager.Get<MeasurementsManager>(true).Measurements.MeasurementCollection.ToList());
        }

        /// <summary>
        /// Runs the given material measurements one after the other.
        /// </summary>
        public Task<bool> StartContinuousMeasurementAsync(IEnumerable<Measurement> measurements)
        {
            return RunAsync(measurements.ToList());
        }

        /// <summary>
        /// Stops the running measurement; the job ends with the results measured so far.
        /// </summary>
        public Task<bool> StopMeasurementAsync()
        {
            if (suite == null) return Task.FromResult(false);
            if (!IsExecuting) return suite.StopAsync();

            // A job still being set up has no running measurement yet; the request is kept, so
            // the job ends as soon as it reaches the device.
            stopRequested = true;
            return Task.Run(() => suite.MeasurementTaskHandler.AbortRunningMeasurement());
        }

        /// <summary>
        /// Aborts the running pre-measurement checks, which ends the job before the measurement starts.
        /// </summary>
        public Task AbortPreMeasurementAsync()
        {
            return Task.Run(() =>
            {
                if (PreMeasurement == null) return;
                if (PreMeasurement.CurrentAndDelayChecker.IsRunning) PreMeasurement.CurrentAndDelayChecker.Abort();
                if (PreMeasurement.QualityChecker.IsRunning) PreMeasurement.QualityChecker.Abort();
            });
        }

        public void SkipQualityCheck()
        {
            PreMeasurement?.QualityChecker.Skip();
        }

        public void SkipCurrentAndDelayCheck()
        {
            PreMeasurement?.CurrentAndDelayChecker.Skip();
        }

        /// <summary>
        /// Reads the results waiting in the device into the measurement's trace.
        /// </summary>
        public async Task<bool> LoadDataFromDeviceAsync(Measurement measurement)
        {
            if (measurement == null || suite == null || !TryBeginJob(new[] { measurement })) return false;

            try
            {
                var tracesManager = GlobalDataManager.Get<TracesManager>(true);
                // The loaded values are corrected into this measurement's trace, as in a run.
                tracesManager.Measurement = measurement;
                tracesManager.PrepareTraceResults(new[] { measurement });

                var sequenceId = suite.MeasurementTaskHandler.MeasurementSequenceIdInDevice;
                var test = CreateTest(GlobalDataManager.Get<GeneralSettingsManager>(true).SweepSettings, measurement, null);
                test.MeasurementResults.ToList().ForEach(m => m.MeasurementSequenceId = sequenceId);
                RegisterSequenceId(sequenceId, measurement);

                var loaded = await suite.ReadMeasurementResultsFromDeviceAsync(test, false).ConfigureAwait(false);
                if (loaded)
                {
                    // The first measurement is CreateTest's template (no date); the device's come after it.
                    measurement.MeasurementStarted = test.MeasurementResults.FirstOrDefault(m => m.HasData)?.Date ?? DateTime.Now;
                    measurement.IsCompleted = true;
                }

                tracesManager.FireTraceResultsAvailable(measurement.Trace);
                return loaded;
            }
            finally
            {
                EndJob();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                GlobalDataManager.SuitesInitialized -= GlobalDataManager_SuitesInitialized;
                if (suite != null)
                {
                    suite.NewResultAvailable -= Suite_NewResultAvailable;
                    suite.NextTestStarted -= Suite_NextTestStarted;
                    suite.MeasurementTaskHandler.ExecutionCompleted -= MeasurementTaskHandler_ExecutionCompleted;
                    suite.MeasurementTaskHandler.RuntimeError -= MeasurementTaskHandler_RuntimeError;
                }
            }

            base.Dispose(disposing);
        }

        private void GlobalDataManager_SuitesInitialized(object sender, EventArgs e)
        {
            GlobalDataManager.SuitesInitialized -= GlobalDataManager_SuitesInitialized;
            InitializeSuite(GlobalDataManager.MeasurementSuite);
        }

        /// <summary>
        /// Takes the suite the jobs run on; the manager is initialised from then on.
        /// </summary>
        internal void InitializeSuite(SpectanoMeasurementSuite measurementSuite)
        {
            suite = measurementSuite;
            var handler = suite.MeasurementTaskHandler;
            PreMeasurement = handler.PreMeasurement;

            suite.NewResultAvailable += Suite_NewResultAvailable;
            suite.NextTestStarted += Suite_NextTestStarted;
            handler.ExecutionCompleted += MeasurementTaskHandler_ExecutionCompleted;
            handler.RuntimeError += MeasurementTaskHandler_RuntimeError;

            EndInitialization();
        }

        private Task<bool> RunAsync(IList<Measurement> measurements)
        {
            return RunAsync(measurements, GlobalDataManager.Get<GeneralSettingsManager>(true).SweepSettings);
        }

        /// <summary>
        /// Runs the measurements one after the other with the given sweep settings and waits until
        /// the device has finished (or was stopped).
        /// </summary>
        /// <returns><c>true</c> when every measurement ran to its end.</returns>
        internal async Task<bool> RunAsync(IList<Measurement> measurements, SweepSettings sweepSettings)
        {
            measurements = measurements.Where(m => m != null).ToList();
            if (!measurements.Any() || suite == null || !TryBeginJob(measurements)) return false;

            try
            {
                var waitingTime = GlobalDataManager?.Get<GeneralSettingsManager>()?.GeneralTestSettings?.WaitingTimeBetweenMeasurements ?? 0.0;
                var tests = measurements.Select(m => CreateTest(sweepSettings, m, id => RegisterSequenceId(id, m), waitingTime)).ToList();
                var completion = new TaskCompletionSource<bool>();
                executionCompleted = completion;

                suite.ConfigureMeasurements(tests);
                // Started on the handler itself rather than through ExecuteAllAsync, which logs a
                // refused start away: the completion awaited below would then never come.
                await suite.MeasurementTaskHandler.RunMultipleMeasurementsAsync(suite.TestDataCollection, suite.ReplaceTemplates, false).ConfigureAwait(false);
                if (stopRequested)
                {
                    await Task.Run(() => suite.MeasurementTaskHandler.AbortRunningMeasurement()).ConfigureAwait(false);
                }
                var canceledOrFailed = await completion.Task.ConfigureAwait(false);

                return !canceledOrFailed && measurements.All(m => m.IsCompleted == true);
            }
            catch (Exception e) when (e is ArgumentException || e is MeasurementTaskNotAvaiableException)
            {
                // The suite refuses a new configuration while a run is in progress, the handler a
                // second batch or a start once it was shut down.
                Log.Write(e, LogLevel.Warning);
                return false;
            }
            finally
            {
                executionCompleted = null;
                EndJob();
            }
        }

        /// <summary>
        /// Marks the measurements as the running job; false when a job is already running.
        /// </summary>
        private bool TryBeginJob(IList<Measurement> measurements)
        {
            lock (runLock)
            {
                if (IsExecuting) return false;
                isExecuting = true;
                stopRequested = false;
            }

            var measurementsManager = GlobalDataManager?.Get<MeasurementsManager>();
            var airReference = measurementsManager != null && measurements.Any(measurementsManager.IsAirReferenceMeasurement);

            lock (measurementsBySequenceId)
            {
                measurementsBySequenceId.Clear();
            }

            ActiveMeasurements = measurements;
            IsExecutingAirReferenceMeasurements = airReference;
            IsExecutingMeasurements = !airReference;
            RaisePropertyChanged(nameof(IsExecuting));
            UpdateCommandStates();
            return true;
        }

        private void EndJob()
        {
            IsExecutingMeasurements = false;
            IsExecutingAirReferenceMeasurements = false;
            ActiveMeasurements = null;
            IsExecuting = false;
            UpdateCommandStates();
        }

        private void UpdateCommandStates()
        {
            // The commands belong to the program's window, which is there with the data manager.
            if (GlobalDataManager == null) return;
            FileCommands.UpdateExecutionState();
            MeasurementCommands.UpdateExecutionState();
        }

        /// <summary>
        /// Builds the device test of a measurement: the sweep settings of the file together with
        /// the measurement's own settings (voltages, depolarisation, noise suppression and the
        /// pre-measurement checks). <paramref name="sequenceIdSent"/> gets the sequence id the
        /// device gives the measurement. The pre-measurement delay is the
        /// <paramref name="waitingTime"/> followed by the measurement's start delay.
        /// </summary>
        internal static MidLayerTest CreateTest(SweepSettings sweepSettings, Measurement measurement, Action<int> sequenceIdSent, double waitingTime = 0.0)
        {
            var settings = measurement.Settings;

            var engineMeasurement = sweepSettings.Convert(settings?.DepolarizationTime ?? 0.0,
                settings?.RecordDepolarizationData == true, settings?.IsNoiseSuppressionImproved == true);
            engineMeasurement.Name = measurement.MeasurementName;
            var setup = engineMeasurement.MeasurementSetup;
            setup.Name = measurement.MeasurementName;

            // The voltage is measured on channel 1, the current through the sample on channel 2.
            setup.Channel1.Mode = SolbeLor.SpectanoEngine.Data.MeasurementMode.Voltage;
            setup.Channel1.Capacitance = MeasurementCapacitance.None;
            setup.Channel2.Mode = SolbeLor.SpectanoEngine.Data.MeasurementMode.Current;
            setup.Channel2.Capacitance = MeasurementCapacitance.Range_20nF;
            setup.PreMeasurementDelayTime = waitingTime;

            if (settings != null)
            {
                if (settings.OutputVoltageAlternatingCurrent.HasValue) setup.OutputVoltageFds = settings.OutputVoltageAlternatingCurrent.Value;
                if (settings.OutputVoltageDirectCurrent.HasValue) setup.OutputVoltagePdc = settings.OutputVoltageDirectCurrent.Value;

                setup.PreMeasurementSignalQualityCheck = settings.CheckForNoiseAndConnectivityProblems;
                setup.PreMeasurementDelayTime += settings.CheckPreMeasurementTime ? settings.DelayMeasurementStartTime ?? 0.0 : 0.0;
                setup.PreMeasurementCurrentCheckLimit = settings.CheckPreMeasurementCurrent ? settings.DelayMeasurementStartCurrent ?? 0.0 : 0.0;
            }

            // Only a combined sweep converts the PDC currents beyond the frequencies they cover.
            engineMeasurement.ConversionSettings = new ConversionSettings
            {
                PreferredLookAhead = sweepSettings.TestMode == TestMode.Combined
                    ? sweepSettings.ConvertFdsFromPdcDataUntil.Convert()
                    : ConversionSettings.LookAhead.None,
                FreezeCalculatedPart = sweepSettings.DoNotRecalculateStablePdcData
            };

            var test = new MidLayerTest(measurement.MeasurementName,
                () => measurement.IsCompleted = true,
                id =>
                {
                    engineMeasurement.MeasurementSequenceId = id;
                    sequenceIdSent?.Invoke(id);
                })
            {
                RelatedObject = measurement
            };
            test.MeasurementResults.Clear();
            test.MeasurementResults.Add(engineMeasurement);
            test.MeasurementSetup = setup;
            return test;
        }

        /// <summary>
        /// The device's results of this sequence id belong to the measurement.
        /// </summary>
        private void RegisterSequenceId(int sequenceId, Measurement measurement)
        {
            measurement.MeasurementSequenceIdInDevice = sequenceId;
            lock (measurementsBySequenceId)
            {
                measurementsBySequenceId[sequenceId] = measurement;
            }
        }

        private void Suite_NextTestStarted(object sender, EventArgs<MidLayerTest> e)
        {
            if (!(e.Value?.RelatedObject is Measurement measurement)) return;

            // The trace of this measurement is filled from now on (CalibrationManager corrects
            // its points as they come, PreMeasurementsManager reads its delay settings).
            var tracesManager = GlobalDataManager?.Get<TracesManager>();
            if (tracesManager != null) tracesManager.Measurement = measurement;
            measurement.MeasurementStarted = DateTime.Now;
            // Started but not complete: it holds (partial) results.
            measurement.IsCompleted = null;
        }

        private void Suite_NewResultAvailable(object sender, EventArgs<IEnumerable<EngineMeasurement>> e)
        {
            if (e.Value == null) return;

            // Only the sample's channel (2, the current) belongs in the trace; channel 1 measures the
            // voltage (CreateTest). Loaded from the device, every active input comes.
            foreach (var engineMeasurement in e.Value.Where(m => m != null && m.MeasurementChannelIndex == 2))
            {
                Measurement measurement;
                lock (measurementsBySequenceId)
                {
                    measurementsBySequenceId.TryGetValue(engineMeasurement.MeasurementSequenceId, out measurement);
                }

                if (measurement?.Trace != null)
                {
                    AddResults(measurement, engineMeasurement, GlobalDataManager?.Get<MeasurementsManager>()?.CalculateVacuumCapacitance(measurement), GlobalDataManager);
                }
            }
        }

        /// <summary>
        /// Writes the device's values into the measurement's raw trace values: FDS values by
        /// frequency, polarisation and depolarisation currents by time. FDS values at frequencies
        /// the engine's curve no longer holds (a later PDC conversion dropped them) are removed.
        /// </summary>
        internal static void AddResults(Measurement measurement, EngineMeasurement engineMeasurement, double? vacuumCapacitance, GlobalDataManager globalDataManager)
        {
            var rawValues = measurement.Trace.RawValues;

            if (engineMeasurement.CurveData != null)
            {
                rawValues.FdsValues.Keys.Except(engineMeasurement.CurveData.Select(value => value.Frequency)).ToList()
                    .ForEach(frequency => rawValues.FdsValues.Remove(frequency));
            }

            engineMeasurement.CurveData?.ToList().ForEach(value =>
                rawValues.FdsValues.AddOrReplace(value.Frequency, new FdsMeasurementResult(vacuumCapacitance, globalDataManager, value)));
            engineMeasurement.PolData?.ToList().ForEach(value =>
                rawValues.PolarizationValues.AddOrReplace(value.Time, new PdcMeasurementResult(globalDataManager, value)));
            engineMeasurement.DepolData?.ToList().ForEach(value =>
                rawValues.DepolarizationValues.AddOrReplace(value.Time, new PdcMeasurementResult(globalDataManager, value)));
        }

        private void MeasurementTaskHandler_ExecutionCompleted(object sender, ExecutionCompletedEventArgs e)
        {
            Log.Write(() => $"{nameof(ExecutionManager)}: execution completed (canceled: {e.IsCanceled}, error: {e.HasError})");
            executionCompleted?.TrySetResult(e.IsCanceled || e.HasError);
        }

        private async void MeasurementTaskHandler_RuntimeError(DeviceErrorEventArgs args)
        {
            Log.Write(() => $"{nameof(ExecutionManager)}: runtime error ({args.MessageShortText}), the measurement is stopped.", level: LogLevel.Error);
            if (IsExecuting)
            {
                await StopMeasurementAsync().ConfigureAwait(false);
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedWithPriority.Raise(this, propertyName);
            OnPropertyChanged(propertyName);
        }
    }
}
