using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events
{
    /// <summary>
    /// Implements the argument of the event methods related to the execution status.
    /// </summary>
    public class PreMeasurementStatusEventArgs : EventArgs
    {
        /// <summary>
        /// The status (running, done, skipped, etc.).
        /// </summary>
        public PreMeasurementStatus Status { get; private set; }

        /// <summary>
        /// The time delay in milliseconds.
        /// </summary>
        public int? TimeDelay { get; private set; }

        /// <summary>
        /// The total time delay in milliseconds.
        /// </summary>
        public double? TotalTimeDelay { get; private set; }

        /// <summary>
        /// The current.
        /// </summary>
        public double? Current { get; private set; }

        /// <summary>
        /// The current rate.
        /// </summary>
        public double? CurrentRate { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PreMeasurementStatusEventArgs"/> class.
        /// </summary>
        /// <param name="status">The status.</param>
        public PreMeasurementStatusEventArgs(PreMeasurementStatus status)
        {
            // Status only; the time and current values stay null so a consumer can tell which
            // payload is present.
            this.Status = status;
            this.TimeDelay = null;
            this.TotalTimeDelay = null;
            this.Current = null;
            this.CurrentRate = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PreMeasurementStatusEventArgs"/> class.
        /// </summary>
        /// <param name="timeDelay">The time delay.</param>
        /// <param name="totalTimeDelay">The total time delay.</param>
        public PreMeasurementStatusEventArgs(int timeDelay, double totalTimeDelay)
        {
            // Time-delay progress is always reported as Running, and Current and CurrentRate stay
            // null.
            this.Status = PreMeasurementStatus.Running;
            this.TimeDelay = timeDelay;
            this.TotalTimeDelay = totalTimeDelay;
            this.Current = null;
            this.CurrentRate = null;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PreMeasurementStatusEventArgs"/> class.
        /// </summary>
        /// <param name="current">The current.</param>
        /// <param name="currentRate">The current rate.</param>
        public PreMeasurementStatusEventArgs(double current, double currentRate)
        {
            // Current progress is always reported as Running, and the time-delay values stay null.
            this.Status = PreMeasurementStatus.Running;
            this.Current = current;
            this.CurrentRate = currentRate;
            this.TimeDelay = null;
            this.TotalTimeDelay = null;
        }
    }
}
