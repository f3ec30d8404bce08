using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.MaterialAnalyzer.MidLayer.Events;
using Measurement = SolbeLor.SpectanoEngine.Data.Measurement;
using MeasurementCollection = SolbeLor.SpectanoEngine.Data.MeasurementCollection;

namespace SolbeLor.MaterialAnalyzer.MidLayer
{
    /// <summary>
    /// Template handling shared by the measurement runs.
    /// </summary>
    internal static class CommonOperations
    {
        /// <summary>
        /// Raised when the measurements the user has selected must be replaced by others.
        /// </summary>
        public static event EventHandler<SelectionMustChangeEventArgs> SelectionMustChange;

        /// <summary>
        /// Returns the templates of the first measurement sequence (the channels that share one
        /// sequence id) among the selected measurements, or among all measurements of the
        /// collection. Empty when no template is found.
        /// </summary>
        public static IEnumerable<Measurement> GetFirstMeasurementSequence(MeasurementCollection measurements, IEnumerable<Measurement> selectedMeasurements, bool fromAllMeasurements)
        {
            IEnumerable<Measurement> source = fromAllMeasurements || selectedMeasurements == null ? measurements : selectedMeasurements;
            var templates = (source ?? Enumerable.Empty<Measurement>()).Where(m => m != null && m.IsTemplate).ToList();
            var first = templates.FirstOrDefault();
            if (first == null)
            {
                return new List<Measurement>();
            }

            return templates.Where(m => m.MeasurementSequenceId == first.MeasurementSequenceId).ToList();
        }

        /// <summary>
        /// Makes templates from the setups of the given measurements, one set per setup; the test
        /// itself is left unchanged, the templates go to the test when the setup is downloaded.
        /// </summary>
        public static IEnumerable<Measurement> CreateTemplatesFromMeasurements(SolbeLor.SpectanoEngine.Data.Test test, IEnumerable<Measurement> measurements)
        {
            return (measurements ?? Enumerable.Empty<Measurement>())
                .Where(m => m?.MeasurementSetup != null)
                .Select(m => m.MeasurementSetup)
                .Distinct()
                .SelectMany(setup => setup.CreateTemplates())
                .ToList();
        }

        public static void RaiseSelectionMustChange(IEnumerable<Measurement> measurementsToBeSelected)
        {
            SelectionMustChange?.Invoke(null, new SelectionMustChangeEventArgs(measurementsToBeSelected));
        }
    }
}
