/*
 * Adds LINQ helpers over Measurement sequences: wrapping them in a MeasurementCollection and
 * picking the most recently measured sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Data {
    public static class MeasurementCollectionExtension {
        public static MeasurementCollection AsMeasurementCollection(this IEnumerable<Measurement> measurements) {
            return new MeasurementCollection(measurements);
        }

        public static IEnumerable<Measurement> GetLastMeasuredSequence(
                this IEnumerable<Measurement> measurements) {
            // Templates are skipped, and the sequence whose newest Date is latest wins. Returns
            // null when no non-template measurement exists.
            return measurements
                .Where(m => !m.IsTemplate)
                .GroupBy(m => m.MeasurementSequenceId)
                .OrderByDescending(g => g.Max(m => m.Date))
                .FirstOrDefault();
        }
    }
}
