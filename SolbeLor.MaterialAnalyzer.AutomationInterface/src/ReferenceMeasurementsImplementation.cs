/*
 * Groups the two reference measurements with their shared settings and pre-measurement, all bound
 * to one MeasurementImplementation. Its flags combine each reference's completion with whether it
 * is the measurement now running. Callers can then tell how many references have been, or are
 * being, measured.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.ReferenceMeasurement;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.TestCells;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    /// <summary>
    /// This class contains all information about all involved macros in a frequency-sweep-over-reference measurement
    /// over frequency-sweep-measurement
    /// </summary>
    internal class ReferenceMeasurementsImplementation : ReferenceMeasurements
    {
        internal PreMeasurementImplementation PreMeasurementImplementation { get; }
        private readonly MeasurementImplementation measurementImplementation;
        internal bool AreBothExecutedOrExecuting =>
            IsFirstExecutedOrExecuting && IsSecondExecutedOrExecuting;
        /// <summary>
        /// Exclusive or, so this is true when exactly one reference has run or is running. With the
        /// first completed and the second idle it gives true; with both completed, or the first
        /// completed and the second running, it gives false.
        /// </summary>
        internal bool IsSingleExecutedOrExecuting => IsFirstExecutedOrExecuting ^ IsSecondExecutedOrExecuting;

        /// <summary>
        /// A reference counts as done or in progress if it has completed or is the reference the
        /// shared measurement is currently running. The comparison is by reference identity.
        /// </summary>
        internal bool IsFirstExecutedOrExecuting => ((ReferenceMeasurementImplementation)ReferenceMeasurement1).IsCompleted
                                                     || measurementImplementation.RunningReferenceMeasurement == ReferenceMeasurement1;
        internal bool IsSecondExecutedOrExecuting => ((ReferenceMeasurementImplementation)ReferenceMeasurement2).IsCompleted
                                                     || measurementImplementation.RunningReferenceMeasurement == ReferenceMeasurement2;

        public MeasurementSettings MeasurementSettings { get; }
        public ReferenceMeasurementsImplementation(MeasurementImplementation measurementImplementation)
        {
            this.measurementImplementation = measurementImplementation;
            MeasurementSettings = new MeasurementSettingsImplementation(measurementImplementation);
            // Both references get this object as their owner and the same measurement, so they
            // share its running-measurement state.
            ReferenceMeasurement1 = new ReferenceMeasurementImplementation(this, measurementImplementation);
            ReferenceMeasurement2 = new ReferenceMeasurementImplementation(this, measurementImplementation);
            this.PreMeasurementImplementation = new PreMeasurementImplementation(measurementImplementation);
        }


        /// <summary>
        /// Notes if the first measurement should be corrected once during a single executed measurement (further executions can occurr)
        /// </summary>
        public bool AllowOneMeasurementCorrection { get; set; }

        /// <summary>
        /// The first reference measurement.
        /// </summary>
        public ReferenceMeasurement ReferenceMeasurement1 { get; }

        /// <summary>
        /// The second reference measurement.
        /// </summary>
        public ReferenceMeasurement ReferenceMeasurement2 { get; }

        /// <summary>
        /// The macro containing pre measurement settings
        /// </summary>
        public PreMeasurement PreMeasurement => PreMeasurementImplementation;

        public double EstimateMeasurementTime()
        {
            // Passes this container so the shared measurement can estimate the time for this
            // reference setup.
            return measurementImplementation.EstimateMeasurementTime(this);
        }

    }
}
