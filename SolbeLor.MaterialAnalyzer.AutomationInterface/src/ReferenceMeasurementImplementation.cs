/*
 * Represents one of the two reference measurements of a frequency sweep as a COM-visible object.
 * Execute, stop, upload and reconnect calls are handed to the shared MeasurementImplementation
 * with this instance as the argument. That object does the device work, while this class keeps the
 * reference's test cell, results and completion flag. The synchronous upload and reconnect calls
 * block on their async versions through AsyncPump.Run. Progress and new-result notifications come
 * back through the internal Raise methods, which forward them to subscribed clients.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    /// <summary>
    /// This class holds all information about and used for a reference measurement in
    /// FrequencySweep.ReferenceMeasurement.
    /// </summary>
    [ComSourceInterfaces(typeof(FrequencySweepMeasurementEvents))]
    [Guid("58D3DFB6-9B97-44F2-B380-BC0737A76C47")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class ReferenceMeasurementImplementation : Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement.ReferenceMeasurement, Interfaces.IStoppableMeasurement
    {
        /// <summary>
        /// Exposed to COM clients through the FrequencySweepMeasurementEvents source interface.
        /// Only the internal Raise methods below raise these events.
        /// </summary>
        public event FrequencySweepEventDelegates.ExecutionProgressUpdateDelegate ExecutionProgressUpdate;
        public event FrequencySweepEventDelegates.NewFdsResultAvailableDelegate NewFdsResultAvailable;
        public event FrequencySweepEventDelegates.NewPdcResultAvailableDelegate NewPdcResultAvailable;

        /// <summary>
        /// Back-reference to the container that owns both reference measurements.
        /// </summary>
        internal ReferenceMeasurementsImplementation ReferenceTestImplementation { get; set; }
        /// <summary>
        /// Settable only within the assembly. ReferenceMeasurementsImplementation reads it to
        /// decide whether this reference has already run.
        /// </summary>
        public bool IsCompleted { get; internal set; }
        public TestCellSampleReference TestCellSampleReference { get; }
        private readonly MeasurementImplementation measurementImplementation;

        internal ReferenceMeasurementImplementation(ReferenceMeasurementsImplementation airReferenceTestImplementation,
            MeasurementImplementation measurementImplementation)
        {
            ReferenceTestImplementation = airReferenceTestImplementation;
            this.measurementImplementation = measurementImplementation;
            // The field must be assigned before this line; otherwise the test cell would receive a
            // null measurement.
            TestCellSampleReference =
                new TestCellSampleReferenceImplementation(this.measurementImplementation, this);
            // Results live in a ResultImplementation created with null as its second argument.
            // Results and ClearResults both work through this one object.
            ResultsImplementation = new ResultImplementation(this.measurementImplementation, null);
        }

        /// <summary>
        /// The results of this macro.
        /// </summary>
        public Interfaces.MeasurementModes.Sweep.FrequencySweep.Results Results => ResultsImplementation;

        internal int MeasurementSequenceIdInDevice { get; set; }

        /// <summary>
        /// Clear the results of this measurement.
        /// </summary>
        public void ClearResults()
        {
            ResultsImplementation.ClearResults();
        }

        public ExecutionState ExecuteMeasurement()
        {
            // Runs through the air reference path of the shared measurement, passing this instance
            // as the reference to execute.
            return measurementImplementation.ExecuteAirReferenceMeasurement(this);
        }

        /// <summary>
        /// Executes the measurement asynchronously.
        /// </summary>
        /// <returns>The execution state (success or not)</returns>
        public async Task<ExecutionState> ExecuteMeasurementAsync()
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return await measurementImplementation.ExecuteAirReferenceMeasurementAsync(this)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the measurement asynchronously.
        /// </summary>
        /// <returns>The state of stopping the measurement</returns>
        public Task<StopState> StopMeasurementAsync()
        {
            return measurementImplementation.StopAirReferenceMeasurementAsync(this);
        }

        /// <summary>
        /// Stops the measurement.
        /// </summary>
        /// <returns>The state of stopping the measurement</returns>
        public StopState StopMeasurement()
        {
            return measurementImplementation.StopAirReferenceMeasurement(this);
        }

        public UploadState UploadResultsFromDevice()
        {
            // Blocks the caller until the async upload finishes, running it through AsyncPump.Run
            // instead of waiting on the task directly.
            return AsyncPump.Run(UploadResultsFromDeviceAsync);
        }

        public async Task<UploadState> UploadResultsFromDeviceAsync()
        {
            return await measurementImplementation.UploadResultsFromDeviceAsync(this).ConfigureAwait(false);
        }

        /// <summary>
        /// Reconnects an existing and interrupted, but uncomplete measurement with a connected device.
        /// </summary>
        /// <returns>The state of reconnecting</returns>
        public ReconnectionState ReconnectMeasurementToDevice()
        {
            return AsyncPump.Run(ReconnectMeasurementToDeviceAsync);
        }

        /// <summary>
        /// Reconnects to an existing and unfinished, but uncomplete measurement to a connected device.
        /// </summary>
        /// <returns>The state of reconnecting</returns>
        public async Task<ReconnectionState> ReconnectMeasurementToDeviceAsync()
        {
            return await measurementImplementation.ReconnectMeasurementToDeviceAsync(this).ConfigureAwait(false);
        }

        internal ResultImplementation ResultsImplementation { get; }

        internal void RaiseExecutionProgressUpdate(object sender, MidLayer.Events.MeasurementProgressEventArgs args)
        {
            // Percent is passed unchanged, while remaining and elapsed time are converted from
            // TimeSpan to minutes, so a remaining time of 90 seconds arrives as 1.5. The handler
            // receives remaining time before elapsed time.
            var percent = args.MeasurementStatusInfo.MeasurementCompletedPercent;
            var elapsed = args.MeasurementStatusInfo.TotalTime;
            var remainingtime = args.MeasurementStatusInfo.RemainingTime.TotalMinutes;
            // The null-conditional call skips raising the event when no client has subscribed.
            ExecutionProgressUpdate?.Invoke(percent, remainingtime, elapsed.TotalMinutes);
        }

        /// <summary>
        /// The sender is ignored. Subscribers only learn that new FDS results exist and must read
        /// them from Results.
        /// </summary>
        internal void RaiseNewFdsResultsAvailable(object sender)
        {
            NewFdsResultAvailable?.Invoke();
        }

        internal void RaiseNewPdcResultsAvailable(object sender)
        {
            NewPdcResultAvailable?.Invoke();
        }
    }
}
