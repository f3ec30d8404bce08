using SolbeLor.SpectanoEngine.Data;
using System;

namespace SolbeLor.MaterialAnalyzer.MidLayer.Events
{
    /// <summary>
    /// Implements event arguments for <see cref="IMeasurementHandler.NewMeasurementQualityAssessment"/> event.
    /// </summary>
    public class MeasurementQualityIndicatorChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Information about the measurement status.
        /// </summary>
        public readonly MeasurementQualityAssessment QualityInfo;

        /// <summary>
        /// Information about the previous measurement status switched to.
        /// </summary>
        public readonly MeasurementQualityAssessment.Completeness PreviousCompleteness;

        /// <summary>
        /// The current measurements.
        /// </summary>
        public readonly Measurement[] Measurements;

        internal MeasurementQualityIndicatorChangedEventArgs(MeasurementQualityAssessment quality, MeasurementQualityAssessment.Completeness previousQuality, Measurement[] measurements)
        {
            QualityInfo = quality;
            PreviousCompleteness = previousQuality;
            // Keeps at most the first two measurements; an empty array gives an empty copy, and
            // null throws.
            Measurements = new Measurement[Math.Min(2, measurements.Length)];
            for (int i = 0; i < Measurements.Length; i++)
            {
                Measurements[i] = measurements[i];
            }
        }
    }
}
