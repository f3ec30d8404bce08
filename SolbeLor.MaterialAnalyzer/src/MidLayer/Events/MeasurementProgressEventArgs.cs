using SolbeLor.SpectanoEngine.Data;
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Details about a measurement progress event.
    /// </summary>
    public class MeasurementProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Information about the measurement status.
        /// </summary>
        public readonly MeasurementStatusInfo MeasurementStatusInfo;

        /// <summary>
        /// The remaining time until the next frequency point will be measured.
        /// </summary>
        public readonly TimeSpan TimeSpanToNextPoint;

        /// <summary>
        /// The currently running measurement's test name.
        /// </summary>
        public readonly string TestName;

        /// <summary>
        /// Initializes a new event messages for next test's point.
        /// </summary>
        /// <param name="measurementStatusInfo">Information about the measurement status.</param>
        /// <param name="testName">The test name.</param>
        public MeasurementProgressEventArgs(MeasurementStatusInfo measurementStatusInfo, string testName)
        {
            MeasurementStatusInfo = measurementStatusInfo;
            // Copied once at construction, so later changes to the status object are not reflected
            // in TimeSpanToNextPoint.
            TimeSpanToNextPoint = MeasurementStatusInfo.CurrentStageRemainingTime;
            this.TestName = testName;
        }
    }
}
