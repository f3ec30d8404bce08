using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using SolbeLor.MaterialAnalyzer.MidLayer.Interfaces;
using Measurement = SolbeLor.SpectanoEngine.Data.Measurement;

namespace SolbeLor.MaterialAnalyzer.MidLayer
{
    /// <summary>
    /// Remembers, by the sequence id the device gave them, which measurements were uploaded from
    /// the device and which were saved to a file. One entry per id ("id;uploaded;filename"), newest
    /// first, at most RecentlyProcessedMeasurementsListLength entries, kept in the container.
    /// </summary>
    internal static class RecentlyProcessedMeasurements
    {
        private const char Separator = ';';
        private static readonly object SyncRoot = new object();
        private static IRecentlyProcessedMeasurementsContainer container;

        /// <summary>
        /// Without a container the list lives in memory only.
        /// </summary>
        public static void InitializeContainer(IRecentlyProcessedMeasurementsContainer persistencyContainer)
        {
            lock (SyncRoot)
            {
                container = persistencyContainer;
                if (container != null && container.RecentlyProcessedMeasurementsList == null)
                {
                    container.RecentlyProcessedMeasurementsList = new StringCollection();
                }
            }
        }

        public static void MarkAsUploaded(int measurementSequenceId)
        {
            Update(measurementSequenceId, true, null);
        }

        public static void MarkAsSaved(int measurementSequenceId, string filename)
        {
            Update(measurementSequenceId, false, filename ?? string.Empty);
        }

        public static void MarkAsSaved(Measurement measurement, string filename)
        {
            MarkAsSaved(measurement.MeasurementSequenceId, filename);
        }

        public static void MarkAsSaved(SolbeLor.SpectanoEngine.Data.Test test, string filename)
        {
            // Templates that never reached the device carry sequence id 0 and are left out.
            foreach (var id in test.MeasurementResults.Select(m => m.MeasurementSequenceId).Where(id => id != 0).Distinct())
            {
                MarkAsSaved(id, filename);
            }
        }

        public static bool WasRecentlyUploaded(int measurementSequenceId)
        {
            lock (SyncRoot)
            {
                var entry = Find(measurementSequenceId);
                return entry != null && entry.Item2;
            }
        }

        public static bool WasRecentlySaved(int measurementSequenceId)
        {
            lock (SyncRoot)
            {
                var entry = Find(measurementSequenceId);
                return entry != null && entry.Item3 != null;
            }
        }

        private static StringCollection List
        {
            get
            {
                if (container == null)
                {
                    InitializeContainer(new MemoryContainer());
                }
                return container.RecentlyProcessedMeasurementsList;
            }
        }

        private static void Update(int measurementSequenceId, bool uploaded, string filename)
        {
            lock (SyncRoot)
            {
                var existing = Find(measurementSequenceId);
                if (existing != null)
                {
                    // The entry keeps what it knew and gains the new information.
                    uploaded |= existing.Item2;
                    filename = filename ?? existing.Item3;
                    List.Remove(existing.Item4);
                }

                List.Insert(0, measurementSequenceId.ToString(CultureInfo.InvariantCulture) + Separator + (uploaded ? "1" : "0") + (filename == null ? string.Empty : Separator + filename));

                int length = container.RecentlyProcessedMeasurementsListLength;
                while (length > 0 && List.Count > length)
                {
                    List.RemoveAt(List.Count - 1);
                }

                container.Save();
            }
        }

        /// <summary>
        /// Returns (id, uploaded, filename or null when not saved, raw entry) or null.
        /// </summary>
        private static Tuple<int, bool, string, string> Find(int measurementSequenceId)
        {
            foreach (string entry in List)
            {
                var parts = entry.Split(new[] { Separator }, 3);
                if (parts.Length < 2 || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int id) || id != measurementSequenceId)
                {
                    continue;
                }
                // Only a saved entry has a third part, the filename.
                string filename = parts.Length == 3 ? parts[2] : null;
                return Tuple.Create(id, parts[1] == "1", filename, entry);
            }
            return null;
        }

        private class MemoryContainer : IRecentlyProcessedMeasurementsContainer
        {
            public StringCollection RecentlyProcessedMeasurementsList { get; set; } = new StringCollection();

            public int RecentlyProcessedMeasurementsListLength { get; set; } = 20;

            public void Save()
            {
            }
        }
    }
}
