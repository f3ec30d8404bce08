/*
 * Runs a frequency sweep measurement, or one of its air reference measurements, on a Spectano100
 * device through the shared measurement task handler, and exposes it to COM with synchronous and
 * asynchronous entry points. Executing goes through ExecuteTestFromMeasurementAsync:
 * InitMeasurement checks the settings, builds a single Test from a MeasurementSetup, configures
 * the suite and creates a fresh ManualResetEvent, then the suite runs and the caller blocks on
 * that event. Uploading and reconnecting attach to a sequence already on the device through
 * PerformUploadFromDeviceAsync. The task handler events subscribed in the constructor fill the
 * results and raise events, routed by runningOnAir to either this measurement or the running
 * reference. The fields executionState, manualResetEvent, runningOnAir and Measurement are shared
 * state that the waiting methods and the event handlers read and write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.MaterialAnalyzer.MidLayer.Events;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events;
using SolbeLor.Spectano.Common;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using ConversionSettings = SolbeLor.SpectanoEngine.Data.ConversionSettings;
using MeasurementMode = SolbeLor.SpectanoEngine.Data.MeasurementMode;
using LogLevel = SolbeLor.Tools.Common.Logging.LogLevel;
using MeasurementSettings = SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings.MeasurementSettings;
using Test = SolbeLor.MaterialAnalyzer.MidLayer.Test;
using TestCell = SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells.TestCell;
using TestCellSample = SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells.TestCellSample;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    /// <summary>
    /// ClassInterfaceType.None exposes only the implemented interfaces to COM, and
    /// ComSourceInterfaces lets COM clients receive the events declared below through
    /// FrequencySweepMeasurementEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(FrequencySweepMeasurementEvents))]
    [GuidAttribute("FA14936B-B6A1-404C-AF53-3CED16275995")]
    [ComVisible(true)]
    public class MeasurementImplementation : FrequencySweepMeasurement, ITestCell, IStoppableMeasurement, IDisposable
    {
        #region declaration
        /// <summary>
        /// Both test cell objects are created once in the constructor with this instance as owner,
        /// and are returned through the TestCell and TestCellSample properties.
        /// </summary>
        private readonly TestCellImplementation testCellImplementation;
        private readonly TestCellSampleImplementation testCellSampleImplementation;
        /// <summary>
        /// Set by CreateSingleTest to the reference measurement being run, or to null for the main
        /// measurement; every result, progress and pre-measurement handler checks it to choose
        /// where to deliver data.
        /// </summary>
        private ReferenceMeasurementImplementation runningOnAir;
        /// <summary>
        /// Serializes AddFds and the recalculation of the corrected results, because each result
        /// batch is handled on its own thread-pool task.
        /// </summary>
        private readonly object lockFdsResults = new object();
        /// <summary>
        /// Outcome of the current execute or reconnect call; it is reset to Ok at the start of each
        /// and changed by the completion, status and runtime error handlers, where Error stays in
        /// place once set.
        /// </summary>
        private ExecutionState executionState;
        /// <summary>
        /// Created anew by every InitMeasurement call and left unsignaled; the execute, upload and
        /// reconnect paths block on it until a completion, status or result handler sets it.
        /// </summary>
        private ManualResetEvent manualResetEvent;
        #endregion

        #region events
        /// <summary>
        /// Raised only while the main measurement runs; progress of a reference measurement goes to
        /// that reference instead.
        /// </summary>
        public event FrequencySweepEventDelegates.ExecutionProgressUpdateDelegate ExecutionProgressUpdate;
        public event FrequencySweepEventDelegates.NewFdsResultAvailableDelegate NewFdsResultAvailable;
        public event FrequencySweepEventDelegates.NewPdcResultAvailableDelegate NewPdcResultAvailable;


        #endregion

        #region Eigenschaften

        /// <summary>
        /// Created in the constructor as a factory bound to this instance;
        /// MeasurementFrequencySweepSettings stays null until a sweep is configured through it.
        /// </summary>
        public FrequencySweepSettings FrequencySweepSettings { get; }
        public MeasurementSettings MeasurementSettings { get; }
        public ReferenceMeasurements ReferenceMeasurements { get; }
        /// <summary>
        /// Null while the main measurement is set up or running.
        /// </summary>
        internal ReferenceMeasurementImplementation RunningReferenceMeasurement => runningOnAir;
        internal ResultImplementation ResultsImplementation { get; }
        /// <summary>
        /// Resolved through the device on each access, so it always gives the suite's current task
        /// handler.
        /// </summary>
        internal SpectanoMeasurementTaskHandler MeasurementTaskHandler => MeasurementSuite.MeasurementTaskHandler;
        /// <summary>
        /// Built with the reference measurements, unlike ResultsImplementation, and recalculated
        /// after each FDS result is added.
        /// </summary>
        internal ResultImplementation CorrectedResultsImplementation { get; }
        internal Measurement Measurement { get; set; }
        internal FrequencySweepSettingsBase MeasurementFrequencySweepSettings { get; set; }
        internal PreMeasurementImplementation PreMeasurementImplementation { get; set; }
        /// <summary>
        /// Recomputed by each InitMeasurement call from the test cell type and the sample
        /// thicknesses.
        /// </summary>
        internal bool TwoReferenceMeasurementsAreMandatory { get; private set; }
        internal Spectano100 SpectanoDevice { get; }
        internal SpectanoMeasurementSuite MeasurementSuite => SpectanoDevice.MeasurementSuite;

        #endregion

        #region ctor
        /// <summary>
        /// The reference measurements must exist before CorrectedResultsImplementation, which takes
        /// them as a cast argument. The handler listeners are attached last, after every member
        /// they use has been created.
        /// </summary>
        internal MeasurementImplementation(Spectano100 device)
        {
            SpectanoDevice = device;
            MeasurementSettings = new MeasurementSettingsImplementation(this);
            MeasurementFrequencySweepSettings = null;
            FrequencySweepSettings = new FrequencySweepSettingsFactory(this);
            testCellImplementation = new TestCellImplementation(this);
            testCellSampleImplementation = new TestCellSampleImplementation(this);
            ResultsImplementation = new ResultImplementation(this, null);
            ReferenceMeasurements = new ReferenceMeasurementsImplementation(this);
            CorrectedResultsImplementation = new ResultImplementation(this, (ReferenceMeasurementsImplementation)ReferenceMeasurements);
            PreMeasurementImplementation = new PreMeasurementImplementation(this);

            // Subscribes once per instance to the suite's task handler; the handlers stay attached
            // for the life of the object.
            ApplyMeasurementTaskHandlerListener();
        }
        #endregion

        #region Methods

        public TestCell TestCell => testCellImplementation;

        /// <summary>
        /// Estimates with the main measurement's own settings, since a null reference collection
        /// selects them.
        /// </summary>
        public double EstimateMeasurementTime()
        {
            return EstimateMeasurementTime(null);
        }

        public bool IsCompleted { get; internal set; }

        public TestCellSample TestCellSample => testCellSampleImplementation;

        internal int MeasurementSequenceIdInDevice { get; set; }

        /// <summary>
        /// Runs the main measurement, because no reference measurement is passed.
        /// </summary>
        public async Task<ExecutionState> ExecuteMeasurementAsync()
        {
            return await ExecuteTestFromMeasurementAsync(this).ConfigureAwait(false);
        }

        public ExecutionState ExecuteMeasurement()
        {
            // Synchronous form of ExecuteMeasurementAsync; AsyncPump.Run runs the same async path
            // and returns its ExecutionState to the caller.
            return AsyncPump.Run(() => ExecuteTestFromMeasurementAsync(this));
        }

        /// <summary>
        /// Stops a running measurement asynchronously.
        /// </summary>
        /// <returns>
        /// Returns the stop state of the ongoing measurement.
        /// </returns>
        public async Task<StopState> StopMeasurementAsync()
        {
            // Refuses to stop when the device is running a measurement owned by another object, so
            // one instance cannot cancel another's run.
            if (SpectanoDevice.IsDifferentMeasurementRunning(this))
            {
                return StopState.DeviceIsBusy;
            }
            // The suite's stop result is mapped to this interface's StopState.
            return (await MeasurementSuite.StopAsync().ConfigureAwait(false)).ToStopState();
        }

        /// <summary>
        ///   Stops a running measurement.
        /// </summary>
        /// <returns>Returns the stop state of the ongoing measurement.</returns>
        public StopState StopMeasurement()
        {
            return AsyncPump.Run(StopMeasurementAsync);
        }

        /// <summary>
        ///   Upload results with an previous started measurement from the device.
        /// </summary>
        /// <returns></returns>
        public UploadState UploadResultsFromDevice()
        {
            return AsyncPump.Run(UploadResultsFromDeviceAsync);
        }

        public async Task<UploadState> UploadResultsFromDeviceAsync()
        {
            // A null reference selects the main measurement for the upload.
            return await UploadResultsFromDeviceAsync(null).ConfigureAwait(false);
        }

        /// <summary>
        /// Connects to an ongoing measurement running on the device. If the measurement has completed this function
        /// uploads all available results.
        /// </summary>
        /// <returns></returns>
        public ReconnectionState ReconnectMeasurementToDevice()
        {
            return AsyncPump.Run(ReconnectMeasurementToDeviceAsync);
        }

        /// <summary>
        /// Connects asynchronously to an ongoing measurement running on the device. If the measurement has completed this function
        /// uploads all available results.
        /// </summary>
        /// <returns></returns>
        public async Task<ReconnectionState> ReconnectMeasurementToDeviceAsync()
        {
            // A null reference selects the main measurement for the reconnection.
            return await ReconnectMeasurementToDeviceAsync(null).ConfigureAwait(false);
        }

        /// <summary>
        /// Same as StopMeasurementAsync, except that the busy check compares the device's running
        /// measurement with the given reference.
        /// </summary>
        internal async Task<StopState> StopAirReferenceMeasurementAsync(ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (SpectanoDevice.IsDifferentMeasurementRunning(referenceMeasurement)) return StopState.DeviceIsBusy;
            return (await MeasurementSuite.StopAsync().ConfigureAwait(false)).ToStopState();
        }

        internal StopState StopAirReferenceMeasurement(ReferenceMeasurementImplementation referenceMeasurement)
        {
            return AsyncPump.Run(() => StopAirReferenceMeasurementAsync(referenceMeasurement));
        }

        internal ExecutionState ExecuteAirReferenceMeasurement(ReferenceMeasurementImplementation referenceMeasurement)
        {
            // Refuses before any work starts, so an unsupported reference never changes the
            // device's active task.
            if (!IsSupportingCurrentTestCell(referenceMeasurement))
            {
                return ExecutionState.NotSupportedForCurrentTestCell;
            }

            return AsyncPump.Run(() => ExecuteTestFromMeasurementAsync(this, referenceMeasurement));
        }

        /// <summary>
        /// Returns false for every reference on an "others" test cell, and for the second reference
        /// on a cylindrical cell; in every other case it returns true.
        /// </summary>
        internal bool IsSupportingCurrentTestCell(ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (((TestCellImplementation)TestCell).IsOthersTestCell)
            {
                return false;
            }

            if (((TestCellImplementation)TestCell).IsCylindricalTestCell && ReferenceMeasurements.ReferenceMeasurement2 == referenceMeasurement)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Async form of ExecuteAirReferenceMeasurement with the same test cell check.
        /// </summary>
        internal async Task<ExecutionState> ExecuteAirReferenceMeasurementAsync(
            ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (!IsSupportingCurrentTestCell(referenceMeasurement))
            {
                return ExecutionState.NotSupportedForCurrentTestCell;
            }

            return await ExecuteTestFromMeasurementAsync(this, referenceMeasurement).ConfigureAwait(false);
        }

        internal async Task<ReconnectionState> ReconnectMeasurementToDeviceAsync(ReferenceMeasurementImplementation referenceMeasurement)
        {
            // Error stays in place once set in ReconnectMeasurementToDeviceHandler, so it must be
            // cleared here or an error from an earlier run would decide this result.
            executionState = ExecutionState.Ok;
            await SpectanoDevice.IsOnlineDelayedAsync(
                    MaterialAnalyzerCommonDefinitions.WaitingTimeForOnlineSpectanoDevice)
                .ConfigureAwait(false);
            // Waits up to the configured time for a measurement to be running on the device; any
            // result other than Ok ends the call before a handler is attached.
            var waitingState =
                await CanReconnectMeasurementToDeviceDelayedAsync(referenceMeasurement,
                    MaterialAnalyzerCommonDefinitions.WaitingTimeForOnlineSpectanoDevice).ConfigureAwait(false);
            if (waitingState != ReconnectionState.Ok) return waitingState;

            // The handler sets manualResetEvent on a terminal device status; that is the only
            // signal this path waits for.
            SpectanoDevice.DeviceStatusChanged += ReconnectMeasurementToDeviceHandler;
            var state = ReconnectionState.Ok;
            // PerformUploadFromDeviceAsync calls InitMeasurement, which creates the
            // manualResetEvent waited on below.
            if (!await PerformUploadFromDeviceAsync(referenceMeasurement).ConfigureAwait(false))
            {
                state = ReconnectionState.UploadFromDeviceFailed;
            }

            // Blocks the calling thread without a timeout until
            // ReconnectMeasurementToDeviceHandler sees Error, Offline, IsDown, DataAvailable or
            // NewDataAvailable.
            manualResetEvent?.WaitOne();
            // Returns the event to unsignaled, so a later wait on this same instance blocks again.
            manualResetEvent?.Reset();
            SpectanoDevice.DeviceStatusChanged -= ReconnectMeasurementToDeviceHandler;
            // Order matters: Stopped and Error set by the handler take priority over the upload
            // result. A device that went Offline with the state still at Ok is reported as
            // Stopped.
            if (executionState == ExecutionState.Stopped) return ReconnectionState.Stopped;
            if (executionState == ExecutionState.Error) return ReconnectionState.Error;
            if (SpectanoDevice.CurrentDeviceStatus == DeviceStatus.Offline)
            {
                state = ReconnectionState.Stopped;
            }
            return state;
        }

        /// <summary>
        /// Unlike reconnecting, this needs data already on the device and no measurement running.
        /// It then waits for the FDS results to arrive through the NewFdsResultAvailable event.
        /// </summary>
        internal async Task<UploadState> UploadResultsFromDeviceAsync(ReferenceMeasurementImplementation referenceMeasurement)
        {
            await SpectanoDevice.IsOnlineDelayedAsync(
                    MaterialAnalyzerCommonDefinitions.WaitingTimeForOnlineSpectanoDevice)
                .ConfigureAwait(false);
            var waitingState = await CanUploadDataDelayedAsync(referenceMeasurement,
                MaterialAnalyzerCommonDefinitions.WaitingTimeForOnlineSpectanoDevice).ConfigureAwait(false);
            // Any result other than Ok returns before listeners are attached or any results are
            // cleared.
            if (waitingState != UploadState.Ok) return waitingState;

            // The listener must be attached before the read starts, so that an FDS batch arriving
            // early still sets the event.
            ApplyUploadResultsFromDeviceListeners(referenceMeasurement);
            var state = await PerformUploadFromDeviceAsync(referenceMeasurement).ConfigureAwait(false);
            // Waits only when the read succeeded; a failed read returns without waiting, since it
            // cannot be counted on to raise an FDS result event.
            if (state) manualResetEvent?.WaitOne();
            manualResetEvent?.Reset();
            ReleaseUploadResultsFromDeviceListeners(referenceMeasurement);
            // Listeners are always detached before returning, so later FDS events do not set an
            // event that belongs to another call.
            return state ? UploadState.Ok : UploadState.UploadFromDeviceFailed;
        }

        /// <summary>
        /// Copies the device's current sequence id into the owner, so the object counts as attached
        /// afterwards and a second upload or reconnect returns AlreadyAttached.
        /// </summary>
        private Task<bool> PerformUploadFromDeviceAsync(ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (referenceMeasurement == null)
            {
                MeasurementSequenceIdInDevice = MeasurementSuite.MeasurementTaskHandler.MeasurementSequenceIdInDevice;
            }
            else
            {
                referenceMeasurement.MeasurementSequenceIdInDevice = MeasurementSuite.MeasurementTaskHandler.MeasurementSequenceIdInDevice;
            }

            // configureMeasurements is false, so the Test is built and the results are cleared
            // without reconfiguring the suite. InitMeasurement can still throw for sweep, range or
            // test cell settings that fail validation.
            var measurementObject = InitMeasurement(this, referenceMeasurement, false).FirstOrDefault();
            if (measurementObject == null) return Task.FromResult(false);
            // Stamps each result with the device's sequence id; this includes Measurement, so the
            // sequence id filter in the result handlers accepts the uploaded data.
            measurementObject.MeasurementResults.ToList().ForEach(m => m.MeasurementSequenceId = MeasurementSuite.MeasurementTaskHandler.MeasurementSequenceIdInDevice);
            // The bool from the task handler becomes the success flag checked by the upload and
            // reconnect callers.
            return MeasurementSuite.MeasurementTaskHandler.ReadMeasurementResultsIntoAsync(measurementObject, false);
        }



        /// <summary>
        /// The deviceStatus argument is not used; the device's current status is read again
        /// instead.
        /// </summary>
        private void ReconnectMeasurementToDeviceHandler(DeviceStatus deviceStatus)
        {
            var status = SpectanoDevice.CurrentDeviceStatus;
            Log.Write(() => $"{nameof(ReconnectMeasurementToDeviceHandler)}: {nameof(SpectanoDevice.CurrentDeviceStatus)} = {status}");
            // Error stays in place: once set, later statuses no longer change the state.
            // DataAvailable or NewDataAvailable mean the measurement on the device has ended, and
            // are recorded as Stopped.
            if (executionState != ExecutionState.Error)
            {
                switch (status)
                {
                    case DeviceStatus.Error:
                        executionState = ExecutionState.Error;
                        break;
                    case DeviceStatus.NewDataAvailable:
                    case DeviceStatus.DataAvailable:
                        executionState = ExecutionState.Stopped;
                        break;
                }
            }

            // Offline and IsDown release the waiter without changing executionState, so the caller
            // decides the outcome from the device status afterwards.
            if (status == DeviceStatus.Error || status == DeviceStatus.Offline || status == DeviceStatus.IsDown || status == DeviceStatus.DataAvailable || status == DeviceStatus.NewDataAvailable)
            {
                manualResetEvent?.Set();
            }
        }

        /// <summary>
        /// Handles the NewFdsResultAvailable event for the measurement.
        /// Sets the manual reset event to signal that new FDS results are available.
        /// </summary>
        /// <remarks>
        /// This method is safe to call from any thread and ensures proper signaling of measurement completion.
        /// </remarks>
        private void ReferenceMeasurement_NewFdsResultAvailable()
        {
            manualResetEvent?.Set();
        }

        /// <summary>
        /// Attached only during an upload of the main measurement, to release the wait in
        /// UploadResultsFromDeviceAsync once an FDS batch has been handled.
        /// </summary>
        private void MeasurementImplementation_NewFdsResultAvailable()
        {
            manualResetEvent?.Set();
        }

        /// <summary>
        /// Listens where HandleNewFdsResultAvailable raises its notice: on the reference when one
        /// is given, otherwise on this instance.
        /// </summary>
        private void ApplyUploadResultsFromDeviceListeners(ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (referenceMeasurement == null)
            {
                NewFdsResultAvailable += MeasurementImplementation_NewFdsResultAvailable;
            }
            else
            {
                referenceMeasurement.NewFdsResultAvailable += ReferenceMeasurement_NewFdsResultAvailable;
            }
        }

        /// <summary>
        /// Releases event listeners for waiting for new frequency domain spectroscopic (FDS) results from the device.
        /// </summary>
        /// <param name="referenceMeasurement">
        /// An optional reference measurement implementation. If provided, the method releases the listener for new
        /// FDS results of the reference measurement. If not provided, the method releases the listener for new FDS results
        /// of the main measurement implementation.
        /// </param>
        private void ReleaseUploadResultsFromDeviceListeners(ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (referenceMeasurement == null)
            {
                NewFdsResultAvailable -= MeasurementImplementation_NewFdsResultAvailable;
            }
            else
            {
                referenceMeasurement.NewFdsResultAvailable -= ReferenceMeasurement_NewFdsResultAvailable;
            }
        }

        /// <summary>
        /// Only ReferenceMeasurement1 of the given collection is used; a null collection uses the
        /// main measurement's settings.
        /// </summary>
        internal double EstimateMeasurementTime(ReferenceMeasurementsImplementation referenceMeasurement)
        {
            if (MeasurementFrequencySweepSettings == null)
            {
                // Throws when no sweep has been configured yet. Exceptions from building the setup
                // below are also not caught.
                throw new ArgumentException(Resources.SweepHasToBeConfiguredBeforeEstimating);
            }
            TimeSpan returnTime;
            var measurementSetup = CreateMeasurementSetup((ReferenceMeasurementImplementation)referenceMeasurement?.ReferenceMeasurement1);
            try
            {
                // Any failure of the time calculation gives TimeSpan.Zero, so callers get 0
                // seconds rather than an exception.
                returnTime = MeasurementTimes.GetTotalTime(measurementSetup);
            }
            catch
            {
                returnTime = TimeSpan.Zero;
            }

            return returnTime.TotalSeconds;
        }

        /// <summary>
        /// Shared by the main and reference executions; a null referenceMeasurement runs the main
        /// measurement. The caller's thread is blocked on manualResetEvent between starting the
        /// suite and the completion event.
        /// </summary>
        internal async Task<ExecutionState> ExecuteTestFromMeasurementAsync(MeasurementImplementation measurement, ReferenceMeasurementImplementation referenceMeasurement = null)
        {
            executionState = ExecutionState.Ok;

            // Returns DeviceIsBusy before InitMeasurement, so a busy device leaves this object's
            // results and active task unchanged.
            if (MeasurementTaskHandler.IsMeasurementRunning)
            {
                executionState = ExecutionState.DeviceIsBusy;

                return executionState;
            }

            // Can throw ArgumentException for missing sweep settings, an out-of-range value or an
            // unconfigured test cell sample; it throws before the completion handler is attached.
            InitMeasurement(measurement, referenceMeasurement);
            // MeasurementTaskHandler_ExecutionCompleted sets executionState and signals
            // manualResetEvent, which ends the wait below.
            MeasurementSuite.MeasurementTaskHandler.ExecutionCompleted += MeasurementTaskHandler_ExecutionCompleted;

            await Task.Delay(3000).ConfigureAwait(false);
            await MeasurementSuite.ExecuteAllAsync(false).ConfigureAwait(false);
            manualResetEvent?.WaitOne();
            manualResetEvent?.Reset();

            // Detached after every run, so the next execution does not get a second copy of the
            // handler.
            MeasurementSuite.MeasurementTaskHandler.ExecutionCompleted -= MeasurementTaskHandler_ExecutionCompleted;

            if (executionState == ExecutionState.Ok)
            {
                // The completion event can come before every result batch has been handled on its
                // task, so a short poll follows before returning.
                await WaitForCompletedResults(referenceMeasurement).ConfigureAwait(false);
            }


            return executionState;
        }

        /// <summary>
        /// The same fixed channel setup is used for every measurement: channel 1 measures voltage
        /// without a capacitance range, and channel 2 measures current in the 20 nF range.
        /// </summary>
        private static void ApplyChannelSettings(MeasurementSetup measurementSetup)
        {
            measurementSetup.Channel1.Mode = MeasurementMode.Voltage;
            measurementSetup.Channel1.Capacitance = MeasurementCapacitance.None;

            measurementSetup.Channel2.Mode = MeasurementMode.Current;
            measurementSetup.Channel2.Capacitance = MeasurementCapacitance.Range_20nF;
        }

        private static void CheckForValidSweepSettings(MeasurementImplementation measurement, ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (measurement.MeasurementFrequencySweepSettings == null)
            {
                throw Resources.SweepHasToBeConfiguredBeforeExecuting.ToArgumentException();
            }

            // The reference validates the settings of its own reference test. With the `as` cast,
            // validation is skipped when the settings object is of another type.
            if (referenceMeasurement == null)
            {
                (measurement.MeasurementSettings as MeasurementSettingsImplementation)?.ValidateRange();
            }
            else
            {
                (referenceMeasurement.ReferenceTestImplementation.MeasurementSettings as MeasurementSettingsImplementation)?.ValidateRange();
            }
        }

        /// <summary>
        /// Waits at most about one second for each of two conditions in turn. For example, with 50
        /// sampling points it polls every 100 ms until FdsResults holds 50 entries, then until the
        /// corrected results are fully calibrated. After a timeout it continues anyway.
        /// </summary>
        private async Task WaitForCompletedResults(ReferenceMeasurementImplementation referenceMeasurement)
        {
            var tmpResultImplementation = referenceMeasurement == null ? ResultsImplementation : referenceMeasurement.ResultsImplementation;
            await WaitForCondition(() =>
                tmpResultImplementation.FdsResults.Count !=
                MeasurementFrequencySweepSettings.SamplingPoints.Length).ConfigureAwait(false);

            await WaitForCondition(() => !CorrectedResultsImplementation.IsFullyCalibrated()).ConfigureAwait(false);
        }

        /// <summary>
        /// Loops while the condition is still true. Cancellation of a pending delay throws
        /// TaskCanceledException, which is logged as a warning and ends the wait without an error.
        /// </summary>
        private async Task WaitForCondition(Func<bool> condition, int cancelAfter = 1000)
        {
            try
            {
                var cts = new System.Threading.CancellationTokenSource(cancelAfter);
                while (condition.Invoke() && !cts.IsCancellationRequested)
                {
                    await Task.Delay(100, cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException exp)
            {
                Log.Write(exp, LogLevel.Warning);
            }
        }

        /// <summary>
        /// Checks in this order: test cell support for a reference, already attached (non-zero
        /// sequence id), device offline. It then polls every 100 ms until data is available or
        /// delayTime milliseconds pass.
        /// </summary>
        private async Task<UploadState> CanUploadDataDelayedAsync(
            ReferenceMeasurementImplementation referenceMeasurement, int delayTime)
        {
            // Online state is read once, before the attachment checks.
            var deviceIsOnline = MeasurementSuite.MeasurementTaskHandler.Device.IsOnline;
            var measurementIsAttached = MeasurementSequenceIdInDevice != 0;
            if (referenceMeasurement != null)
            {
                if (!IsSupportingCurrentTestCell(referenceMeasurement)) return UploadState.NotSupportedForCurrentTestCell;
                measurementIsAttached = referenceMeasurement.MeasurementSequenceIdInDevice != 0;
            }

            if (measurementIsAttached) return UploadState.AlreadyAttached;

            if (!deviceIsOnline) return UploadState.DeviceIsOffline;

            try
            {
                var cts = new System.Threading.CancellationTokenSource(delayTime);
                while (!IsDataAvailable() && !cts.IsCancellationRequested)
                {
                    await Task.Delay(100, cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException exp)
            {
                Log.Write(exp, LogLevel.Warning);
            }

            // A running measurement takes priority over any data available, so the upload is
            // refused while a run is in progress.
            if (IsMeasurementRunning()) return UploadState.MeasurementIsRunning;

            return IsDataAvailable() ? UploadState.Ok : UploadState.NoDataAvailable;
        }

        /// <summary>
        /// Same checks as CanUploadDataDelayedAsync, but this waits for a measurement to be running
        /// rather than for data to be available.
        /// </summary>
        private async Task<ReconnectionState> CanReconnectMeasurementToDeviceDelayedAsync(
            ReferenceMeasurementImplementation referenceMeasurement, int delayTime)
        {
            var deviceIsOnline = MeasurementSuite.MeasurementTaskHandler.Device.IsOnline;
            var measurementIsAttached = MeasurementSequenceIdInDevice != 0;
            if (referenceMeasurement != null)
            {
                if (!IsSupportingCurrentTestCell(referenceMeasurement)) return ReconnectionState.NotSupportedForCurrentTestCell;
                measurementIsAttached = referenceMeasurement.MeasurementSequenceIdInDevice != 0;
            }

            if (measurementIsAttached) return ReconnectionState.AlreadyAttached;

            if (!deviceIsOnline) return ReconnectionState.DeviceIsOffline;

            try
            {
                var cts = new System.Threading.CancellationTokenSource(delayTime);
                while (!IsMeasurementRunning() && !cts.IsCancellationRequested)
                {
                    await Task.Delay(100, cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException exp)
            {
                Log.Write(exp, LogLevel.Warning);
            }

            return IsMeasurementRunning() ? ReconnectionState.Ok : ReconnectionState.NoMeasurementRunning;
        }

        /// <summary>
        /// Both DataAvailable and NewDataAvailable count as data being ready on the device.
        /// </summary>
        private bool IsDataAvailable()
        {
            return MeasurementSuite.MeasurementTaskHandler.CurrentDeviceStatus ==
                   MidLayer.Enumerations.DeviceStatus.DataAvailable ||
                   MeasurementSuite.MeasurementTaskHandler.CurrentDeviceStatus ==
                   MidLayer.Enumerations.DeviceStatus.NewDataAvailable;
        }

        private bool IsMeasurementRunning()
        {
            return MeasurementSuite.MeasurementTaskHandler.IsMeasurementRunning;
        }

        /// <summary>
        /// Error stays in place: an Error already set by the RuntimeError handler is kept even if
        /// the run then completes without an error flag. A canceled run becomes Stopped, and
        /// anything else becomes Ok.
        /// </summary>
        private void MeasurementTaskHandler_ExecutionCompleted(object sender, ExecutionCompletedEventArgs e)
        {
            if (e.HasError || executionState == ExecutionState.Error)
            {
                executionState = ExecutionState.Error;
            }
            else if (e.IsCanceled)
            {
                executionState = ExecutionState.Stopped;
            }
            else
            {
                executionState = ExecutionState.Ok;
            }

            Log.Write(() => $"{nameof(MeasurementTaskHandler.ExecutionCompleted)}. State: {executionState}");
            // Releases the thread blocked in ExecuteTestFromMeasurementAsync.
            manualResetEvent?.Set();
        }

        private void ApplyPreMeasurementSettings(MeasurementSetup measurementSetup, ReferenceMeasurementImplementation referenceMeasurement)
        {
            // The main measurement uses its own pre-measurement settings; a reference uses those
            // of its reference test.
            PreMeasurement preMeasurement = PreMeasurement;
            if (referenceMeasurement != null)
            {
                preMeasurement = referenceMeasurement.ReferenceTestImplementation.PreMeasurementImplementation;
            }

            measurementSetup.PreMeasurementSignalQualityCheck = preMeasurement.CheckNoiseAndConnectivityProblems;
            // Delay time and current limit are only written when enabled; otherwise the setup
            // keeps the values it was created with.
            if (preMeasurement.EnableDelayTime)
            {
                measurementSetup.PreMeasurementDelayTime = (double)preMeasurement.DelayTime;
            }

            if (preMeasurement.EnableCurrentThreshold)
            {
                measurementSetup.PreMeasurementCurrentCheckLimit = preMeasurement.DelayCurrentThreshold;
            }
        }

        /// <summary>
        /// Always reads the main measurement's sweep, including when a reference measurement is
        /// being set up.
        /// </summary>
        private void ApplyFrequencySweepSettings(MeasurementSetup measurementSetup)
        {
            var tmpFrequencySettings = MeasurementFrequencySweepSettings;
            // Start and stop frequencies are rounded to
            // MaterialAnalyzerCommonDefinitions.RoundToDigits before they are sent to the device.
            var startFrequency = tmpFrequencySettings.GetStartFrequency(MaterialAnalyzerCommonDefinitions.RoundToDigits);
            var endFrequency = tmpFrequencySettings.GetStopFrequency(MaterialAnalyzerCommonDefinitions.RoundToDigits);
            var samplingPoints = tmpFrequencySettings.SamplingPoints;

            measurementSetup.SweepSettings.StartFrequencyValue = startFrequency;
            measurementSetup.SweepSettings.StopFrequencyValue = endFrequency;
            measurementSetup.SweepSettings.SamplingPointsList.Clear();
            // Each sampling point is wrapped as a value in Hz, replacing the cleared list.
            measurementSetup.SweepSettings.SamplingPointsList =
                samplingPoints.Select(p => new ValueWithUnit(p, "Hz")).ToList();
            measurementSetup.SweepSettings.FDSEndFrequency = CalculateFdsEndFrequency();
            measurementSetup.SweepSettings.SameTimeForPolarizationAndDepolarization = false;

        }

        /// <summary>
        /// The main measurement uses its own settings; a reference uses those of its reference
        /// test.
        /// </summary>
        private void ApplyMeasurementSettings(MeasurementSetup measurementSetup, ReferenceMeasurementImplementation referenceMeasurement)
        {
            var tmpMeasurementSettings = referenceMeasurement == null ? MeasurementSettings : referenceMeasurement.ReferenceTestImplementation.MeasurementSettings;
            // Improved noise suppression selects the noisy-environment integration time and
            // stopband frequency; any other setting selects the defaults.
            measurementSetup.IntegrationTime =
                              tmpMeasurementSettings.NoiseSuppression == NoiseSuppression.Improved ? MeasurementSetup.NoisyEnvironmentIntegrationTime : MeasurementSetup.DefaultIntegrationTime;
            measurementSetup.StopbandFrequency =
                             tmpMeasurementSettings.NoiseSuppression == NoiseSuppression.Improved ? MeasurementSetup.NoisyEnvironmentStopbandFrequency : MeasurementSetup.DefaultStopbandFrequency;
            measurementSetup.OutputVoltageFds = tmpMeasurementSettings.FdsOutputVoltage;
            measurementSetup.OutputVoltagePdc = tmpMeasurementSettings.PdcOutputVoltage;
            // Depolarization data is only recorded when a positive time is set. For example, 0
            // sets the flag to false and writes the time as 0; a negative value is handled the
            // same way.
            if (tmpMeasurementSettings.DepolarizationTime > 0)
            {
                measurementSetup.RecordDepolarizationData = true;
                measurementSetup.SweepSettings.DepolarizationTime = tmpMeasurementSettings.DepolarizationTime;
            }
            else
            {
                measurementSetup.RecordDepolarizationData = false;
                measurementSetup.SweepSettings.DepolarizationTime = 0;
            }
        }

        /// <summary>
        /// Look-ahead conversion from PDC data is only requested in Combined mode.
        /// FreezeCalculatedPart is the inverse of ReCalculateStablePdcData.
        /// </summary>
        private void ApplyConversionSettings(Measurement measurement)
        {
            var tmpSweepSettings = MeasurementFrequencySweepSettings;
            measurement.ConversionSettings = new ConversionSettings
            {
                PreferredLookAhead =
                              tmpSweepSettings.MeasurementMode == Enumerations.MeasurementMode.Combined
                                  ? tmpSweepSettings.ConvertFdsFromPdcDataUntil.Convert()
                                  : ConversionSettings.LookAhead.None,
                FreezeCalculatedPart = !tmpSweepSettings.ReCalculateStablePdcData,
            };
        }

        /// <summary>
        /// Gives the frequency at which FDS ends for the sweep mode: 0.1 Hz for PDC, the PDC switch
        /// frequency for Combined, and 0 Hz for any other mode.
        /// </summary>
        private ValueWithUnit CalculateFdsEndFrequency()
        {
            var tmpSweepSettings = MeasurementFrequencySweepSettings;
            switch (tmpSweepSettings.MeasurementMode)
            {
                case Enumerations.MeasurementMode.PDC:
                    return new ValueWithUnit(0.1, "Hz");

                case Enumerations.MeasurementMode.Combined:
                    return new ValueWithUnit(tmpSweepSettings.PdcModeSwitchFrequency, unit: "Hz");

                default:
                    return new ValueWithUnit(0, "Hz");
            }
        }

        /// <summary>
        /// Passed to the Test as its completion callback; it marks whichever object was run as
        /// completed and frees the device's active task slot.
        /// </summary>
        private void MeasurementCompleted(MeasurementImplementation measurement,
            ReferenceMeasurementImplementation referenceMeasurement)
        {
            if (referenceMeasurement != null)
            {
                referenceMeasurement.IsCompleted = true;
            }
            else
            {
                measurement.IsCompleted = true;
            }

            SpectanoDevice.ActiveTask = null;
        }

        /// <summary>
        /// The settings are applied in a fixed order: frequency, channels, measurement,
        /// pre-measurement. A null reference builds the setup for the main measurement.
        /// </summary>
        private MeasurementSetup CreateMeasurementSetup(ReferenceMeasurementImplementation referenceMeasurement)
        {
            var measurementSetup = new MeasurementSetup
            {
                SweepSettings = { SameTimeForPolarizationAndDepolarization = false },
            };

            ApplyFrequencySweepSettings(measurementSetup);
            ApplyChannelSettings(measurementSetup);
            ApplyMeasurementSettings(measurementSetup, referenceMeasurement);
            ApplyPreMeasurementSettings(measurementSetup, referenceMeasurement);
            return measurementSetup;
        }

        /// <summary>
        /// Also sets runningOnAir, which from now on steers all event routing to the reference, or
        /// to this instance when the reference is null.
        /// </summary>
        private Test CreateSingleTest(MeasurementImplementation measurementImplementation,
            ReferenceMeasurementImplementation referenceMeasurement)
        {
            runningOnAir = referenceMeasurement;
            // A new GUID name is used for each run, so every execution gets its own Measurement
            // object.
            Measurement = new Measurement(Guid.NewGuid().ToString())
            {
                MeasurementSetup = CreateMeasurementSetup(referenceMeasurement),
            };

            ApplyConversionSettings(Measurement);

            if (referenceMeasurement != null)
            {
                // The vacuum capacitance is stored in Tag; GetVacuumCapacitance reads it back as
                // the c0 passed to AddFds.
                Measurement.Tag = referenceMeasurement.TestCellSampleReference.VacuumCapacitance;
                referenceMeasurement.IsCompleted = false;
                // Results are cleared before the run, so only data from this execution is
                // collected.
                referenceMeasurement.ClearResults();
            }
            else
            {
                Measurement.Tag = measurementImplementation.TestCellSample.VacuumCapacitance;
                measurementImplementation.IsCompleted = false;
                measurementImplementation.ClearResults();
            }

            Measurement.CurveData?.Clear();
            Measurement.DepolData?.Clear();
            Measurement.PolData?.Clear();

            var measurementObject = new Test(Measurement.Name,
                    () => MeasurementCompleted(measurementImplementation, referenceMeasurement),
                    id =>
                    {
                        if (referenceMeasurement != null)
                        {
                            referenceMeasurement.MeasurementSequenceIdInDevice = id;
                        }
                        else
                        {
                            measurementImplementation.MeasurementSequenceIdInDevice = id;
                        }
                        Measurement.MeasurementSequenceId = id;
                    })
            { RelatedObject = measurementImplementation };
            measurementObject.MeasurementResults.Clear();
            measurementObject.MeasurementResults.Add(Measurement);
            measurementObject.MeasurementSetup = Measurement.MeasurementSetup;
            return measurementObject;
        }

        private IEnumerable<Test> InitMeasurement(MeasurementImplementation measurement,
            ReferenceMeasurementImplementation referenceMeasurement, bool configureMeasurements = true)
        {
            // Validation runs first, so invalid settings throw before ActiveTask, runningOnAir or
            // any results are changed.
            CheckForValidSweepSettings(measurement, referenceMeasurement);
            CheckForValidTestCellSettings(measurement, referenceMeasurement);
            if (referenceMeasurement != null)
            {
                SpectanoDevice.ActiveTask = referenceMeasurement;
            }
            else
            {
                SpectanoDevice.ActiveTask = measurement;
            }

            TwoReferenceMeasurementsAreMandatory = false;
            var singleMeasurement = CreateSingleTest(measurement, referenceMeasurement);
            var tmpTestcell = (TestCellImplementation)measurement.TestCell;
            // Two references become mandatory only when one-measurement correction is not allowed,
            // the cell is a disk cell, and the sample thickness matches neither reference exactly.
            // For example, references of 1.0 and 2.0 with a sample of 1.5 set it to true, while a
            // sample of 2.0 leaves it false.
            if (!ReferenceMeasurements.AllowOneMeasurementCorrection && tmpTestcell.IsDiskTestCell &&
                measurement.TestCellSample.SampleThickness !=
                ReferenceMeasurements.ReferenceMeasurement1.TestCellSampleReference.SampleThickness &&
                measurement.TestCellSample.SampleThickness !=
                ReferenceMeasurements.ReferenceMeasurement2.TestCellSampleReference.SampleThickness)
            {
                TwoReferenceMeasurementsAreMandatory = true;
            }
            var allMeasurements = new[] { singleMeasurement };
            // Skipped on upload, where the measurement already exists on the device.
            if (configureMeasurements)
            {
                MeasurementSuite.ConfigureMeasurements(allMeasurements);
            }
            manualResetEvent = new ManualResetEvent(false);

            return allMeasurements;
        }

        /// <summary>
        /// Throws ArgumentException for a second reference on any cell that is not a disk cell, or
        /// for an unconfigured sample reference. For the main measurement it throws when the test
        /// cell sample is not configured.
        /// </summary>
        private void CheckForValidTestCellSettings(FrequencySweepMeasurement measurement,
            ReferenceMeasurement referenceMeasurement)
        {
            if (referenceMeasurement != null)
            {
                if (!((TestCellImplementation)measurement.TestCell).IsDiskTestCell &&
                    referenceMeasurement == measurement.ReferenceMeasurements.ReferenceMeasurement2)
                {
                    throw Resources.ExecutionOfSecondReferenceMeasurementOnlyAllowedForDiskTestCells.ToArgumentException();
                }

                if (!((TestCellSampleReferenceImplementation)referenceMeasurement.TestCellSampleReference)
                    .IsConfigured)
                {
                    throw Resources.TestCellSampleReferenceNotConfigured.ToArgumentException();
                }
            }
            else if (!testCellSampleImplementation.IsConfigured)
            {
                throw Resources.TestCellSampleNotConfigured.ToArgumentException();
            }

        }

        /// <summary>
        /// Starts from the running reference's sample reference, or from the main test cell sample.
        /// A double stored in Measurement.Tag, as set in CreateSingleTest, takes priority over
        /// both.
        /// </summary>
        private double GetVacuumCapacitance()
        {
            var vacuumCapacitance = runningOnAir?.TestCellSampleReference.VacuumCapacitance ?? TestCellSample.VacuumCapacitance;
            if (Measurement.Tag is double tmpTag)
            {
                vacuumCapacitance = tmpTag;
            }
            return vacuumCapacitance;
        }
        #region Eventhandling

        /// <summary>
        /// Only logs and forwards. The main measurement's event receives the percentage, the
        /// remaining minutes and the total minutes; a reference receives the full event arguments.
        /// </summary>
        private void HandleMeasurementProgress(MeasurementProgressEventArgs args)
        {
            var percentage = args.MeasurementStatusInfo.MeasurementCompletedPercent;
            var totalTime = args.MeasurementStatusInfo.TotalTime;
            var remainingTime = args.MeasurementStatusInfo.RemainingTime;
            var remainingMinutes = args.MeasurementStatusInfo.RemainingTime.TotalMinutes;

            Log.Write(() => $"Progress: {percentage} / 100%");
            Log.Write(() => $"TotalTime: {totalTime.Days} Days, {totalTime.Hours}  Hours, {totalTime.Minutes} Minutes, {totalTime.Seconds} Seconds", LogLevel.Debug);
            Log.Write(() => $"RemainingTime: {remainingTime.Days} Days, {remainingTime.Hours}  Hours, {remainingTime.Minutes} Minutes, {remainingTime.Seconds} Seconds");
            Log.Write(() => $"CurrentPhase: {args.MeasurementStatusInfo.CurrentPhase}");
            Log.Write(() => $"CurrentStage: {args.MeasurementStatusInfo.CurrentStage}");

            if (runningOnAir != null)
            {
                runningOnAir.RaiseExecutionProgressUpdate(runningOnAir, args);
            }
            else
            {
                ExecutionProgressUpdate?.Invoke(percentage, remainingMinutes, totalTime.TotalMinutes);
            }
        }

        /// <summary>
        /// Under the lock, the batch is added to the raw results of the running object, and the
        /// corrected results are then recalculated from them.
        /// </summary>
        private void HandleNewFdsResultAvailable(Measurement measurement, double c0)
        {
            lock (lockFdsResults)
            {
                if (runningOnAir != null)
                {
                    runningOnAir.ResultsImplementation.AddFds(measurement, c0);
                }
                else
                {
                    ResultsImplementation.AddFds(measurement, c0);
                }

                CorrectedResultsImplementation.RecalculateCorrectionResults();
            }
        }

        /// <summary>
        /// Runs on a thread-pool task, so the task handler's event returns at once. Results from
        /// other sequences, or without curve data, are skipped. The notice is raised once per
        /// batch, even when nothing in it matched.
        /// </summary>
        private void HandleNewFdsResultAvailable(EventArgs<IEnumerable<Measurement>> args)
        {
            Task.Run(() =>
            {
                double vacuumCapacitance = GetVacuumCapacitance();

                foreach (var measurement in args.Value)
                {
                    // The ids match only after CreateSingleTest's callback or
                    // PerformUploadFromDeviceAsync has set the sequence id on Measurement.
                    if (measurement.MeasurementSequenceId != Measurement.MeasurementSequenceId) continue;
                    if (measurement.CurveData == null) continue;
                    HandleNewFdsResultAvailable(measurement, vacuumCapacitance);
                }

                if (runningOnAir != null)
                {
                    runningOnAir.RaiseNewFdsResultsAvailable(runningOnAir);
                }
                else
                {
                    // In the upload path this event releases the wait in
                    // UploadResultsFromDeviceAsync through
                    // MeasurementImplementation_NewFdsResultAvailable.
                    NewFdsResultAvailable?.Invoke();
                }
            });
        }


        /// <summary>
        /// Polarization data is added with false and depolarization data with true; a measurement
        /// can contribute both.
        /// </summary>
        private void HandleNewPdcResultAvailable(Measurement measurement)
        {
            if (runningOnAir != null)
            {
                if (measurement.PolData != null) runningOnAir.ResultsImplementation.AddPdc(measurement, false);
                if (measurement.DepolData != null) runningOnAir.ResultsImplementation.AddPdc(measurement, true);
            }
            else
            {
                if (measurement.PolData != null)  // PDC is only available for PDC or combined measurements
                {
                    ResultsImplementation.AddPdc(measurement, false);
                }

                if (measurement.DepolData != null)
                {
                    ResultsImplementation.AddPdc(measurement, true);
                }
            }
        }

        /// <summary>
        /// Filters like the FDS handler: same sequence id and non-null curve data, on its own
        /// thread-pool task.
        /// </summary>
        private void HandleNewPdcResultAvailable(EventArgs<IEnumerable<Measurement>> args)
        {
            Task.Run(() =>
            {
                foreach (var measurement in args.Value)
                {
                    if (measurement.MeasurementSequenceId != Measurement.MeasurementSequenceId) continue;
                    if (measurement.CurveData == null) continue;

                    HandleNewPdcResultAvailable(measurement);
                }

                if (runningOnAir != null)
                {
                    runningOnAir.RaiseNewPdcResultsAvailable(runningOnAir);
                }
                else
                {
                    NewPdcResultAvailable?.Invoke();
                }
            });
        }

        /// <summary>
        /// Each call starts its own task, so FDS and PDC handling of the same batch run
        /// concurrently, with no order between them.
        /// </summary>
        private void HandleNewResultAvailable(EventArgs<IEnumerable<Measurement>> args)
        {
            HandleNewFdsResultAvailable(args);
            HandleNewPdcResultAvailable(args);
        }

        /// <summary>
        /// Only the first message is logged; the full arguments are passed on to the
        /// pre-measurement of whichever object is running.
        /// </summary>
        private void HandleQualityCheckerResults(PresentResultCheckEventArgs args)
        {
            Log.Write(() => $"Quality Checker Name: {args.Name} Results State: {args.ResultStatus}," +
                                $"\nMessage: {args.Messages.Select(s => s).FirstOrDefault()}", LogLevel.Debug);
            if (runningOnAir != null)
            {
                runningOnAir.ReferenceTestImplementation.PreMeasurementImplementation.RaiseQualityCheckerEvent(args);
            }
            else
            {
                PreMeasurementImplementation.RaiseQualityCheckerEvent(args);
            }
        }

        private void HandleCurrentAndDelayCheckerStatus(PreMeasurementStatusEventArgs args)
        {
            Log.Write(() => $"Current and Delay Checker. State: {args.Status}");
            Log.Write(() => $"Current and Delay Checker. Current: {args.Current}");
            Log.Write(() => $"Current and Delay Checker. Current Rate: {args.CurrentRate}");
            Log.Write(() => $"Current and Delay Checker. Time: {args.TimeDelay} / {args.TotalTimeDelay} s");
            if (runningOnAir != null)
            {
                runningOnAir.ReferenceTestImplementation.PreMeasurementImplementation.RaiseCurrentOrTimeDelayCheckerState(args);
            }
            else
            {
                PreMeasurementImplementation.RaiseCurrentOrTimeDelayCheckerState(args);
            }
        }

        #endregion
        /// <summary>
        /// The handlers here stay attached for the life of the object. Most of them only log; the
        /// result, progress, runtime error and pre-measurement handlers route data by runningOnAir.
        /// </summary>
        private void ApplyMeasurementTaskHandlerListener()
        {
            MeasurementTaskHandler.MeasurementProgress += HandleMeasurementProgress;
            // Sets Error first, so MeasurementTaskHandler_ExecutionCompleted keeps Error even if
            // the run then completes without an error flag. It then stops whichever measurement is
            // running.
            MeasurementTaskHandler.RuntimeError += async (args) =>
            {
                executionState = ExecutionState.Error;
                Log.Write(() => "Runtime error occured (" + args.MessageShortText + "). Execution will be stopped!",
                    LogLevel.Error);
                // runningOnAir is copied first, so a change during the handler does not alter
                // which measurement is stopped.
                var runningReference = runningOnAir;
                if (runningReference != null)
                {
                    await StopAirReferenceMeasurementAsync(runningReference).ConfigureAwait(false);
                }
                else
                {
                    await StopMeasurementAsync().ConfigureAwait(false);
                }
            };
            MeasurementTaskHandler.NewResultAvailable += (sender, args) =>
            {
                HandleNewResultAvailable(args);
            };
            MeasurementTaskHandler.ExecutionCompleted += (sender, args) =>
            {
                Log.Write(() => $"Execution Completed Event. State: {executionState}", LogLevel.Debug);
            };
            MeasurementTaskHandler.NextTestStarted += (sender, args) =>
            {
                Log.Write(() => $"Next Test Started Event. Name: {args.Value.Name}");
            };
            MeasurementTaskHandler.MeasurementStatus += (args) =>
            {
                Log.Write(() =>
                    $"Measurement State Changed: {Enum.GetName(typeof(MidLayer.Enumerations.DeviceStatus), MeasurementTaskHandler.CurrentDeviceStatus)}");
            };
            MeasurementTaskHandler.StatusChanged += (status) =>
            {
                Log.Write(() =>
                    $"State Changed: {Enum.GetName(typeof(MidLayer.Enumerations.DeviceStatus), MeasurementTaskHandler.CurrentDeviceStatus)}");
            };
            MeasurementTaskHandler.PreMeasurement.CurrentAndDelayChecker.Started += (sender, args) =>
            {
                Log.Write(() => @"Current and Delay Checker Started!");
            };

            MeasurementTaskHandler.PreMeasurement.CurrentAndDelayChecker.Completed += (sender, args) =>
            {
                Log.Write(() => @"Current and Delay Checker Completed!");
            };

            MeasurementTaskHandler.PreMeasurement.QualityChecker.Completed += (sender, args) =>
            {
                Log.Write(() => "QualityChecker Completed!");
            };
            MeasurementTaskHandler.PreMeasurement.QualityChecker.Started += (sender, args) =>
            {
                Log.Write(() => "QualityChecker Started!");
            };
            MeasurementTaskHandler.PreMeasurement.QualityChecker.Progress += (sender, args) =>
            {
                Log.Write(() => $"Quality Progress Event. Step: {args.StepsCompleted} of {args.TotalSteps}");
                Log.Write(() => "QualityChecker Started!");
            };
            MeasurementTaskHandler.PreMeasurement.QualityChecker.Results += (sender, args) =>
            {
                HandleQualityCheckerResults(args);
            };
            MeasurementTaskHandler.PreMeasurement.QualityProgress += (sender, args) =>
            {
                Log.Write(() => $"Quality Progress: {args.StepsCompleted} / {args.TotalSteps} Steps.", LogLevel.Debug);
            };
            MeasurementTaskHandler.PreMeasurement.CurrentAndDelayChecker.Status += (sender, args) =>
            {
                HandleCurrentAndDelayCheckerStatus(args);
            };
        }
        #endregion

        #region Results
        /// <summary>
        /// Raw results; CorrectedResults holds the values corrected with the reference
        /// measurements.
        /// </summary>
        public Results Results => ResultsImplementation;
        public Results CorrectedResults => CorrectedResultsImplementation;

        /// <summary>
        /// Clears both the raw and the corrected result sets.
        /// </summary>
        public void ClearResults()
        {
            ResultsImplementation?.ClearResults();
            CorrectedResultsImplementation?.ClearResults();
        }

        public PreMeasurement PreMeasurement => PreMeasurementImplementation;

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the ManualResetEvent and the current Measurement are released, and only when called
        /// from Dispose; the finalizer path releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                manualResetEvent?.Dispose();
                Measurement?.Dispose();
            }
        }
        #endregion
        #region Destructor

        ~MeasurementImplementation()
        {
            Dispose(false);
        }

        #endregion
    }
}
