using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Implements event argument if the measurement can be stopped.
    /// </summary>
    public class MeasurementCanBeStoppedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MeasurementCanBeStoppedEventArgs"/> is handled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if handled; otherwise, <c>false</c>.
        /// </value>
        public bool Handled { get; set; }
    }
}
