using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Classifies the course of a series of readings (e.g. the PDC currents watched before a
    /// measurement) as rising, falling, constant or unsteady.
    /// </summary>
    public static class TrendAnalysis
    {
        public enum Trend
        {
            /// <summary>No trend criterion (used by configurations, never returned).</summary>
            NoTrend,
            /// <summary>The values cannot be judged (e.g. NaN among them).</summary>
            NotReliable,
            /// <summary>Too few values to judge.</summary>
            Undetermined,
            SteadilyAscending,
            SteadilyDescending,
            /// <summary>The values stay within 5 % of their mean (or within the noise level).</summary>
            Constant,
            Unsteady
        }

        /// <summary>
        /// Minimum number of values a trend is judged from.
        /// </summary>
        public const int MinimumNumberOfValues = 3;

        public static Trend GetTrend(IEnumerable<double> values)
        {
            return GetTrend(values, 0.0, 0.95);
        }

        /// <summary>
        /// Returns the trend of the values in the given order.
        /// </summary>
        /// <param name="values">The readings, oldest first.</param>
        /// <param name="noiseLevel">Absolute changes up to this level count as no change.</param>
        /// <param name="steadiness">Share of the (non-noise) steps that must go the same way for a
        /// steady trend, e.g. 0.95.</param>
        public static Trend GetTrend(IEnumerable<double> values, double noiseLevel, double steadiness)
        {
            double[] data = values == null ? new double[0] : values.ToArray();

            if (data.Length < MinimumNumberOfValues)
                return Trend.Undetermined;
            if (data.Any(v => double.IsNaN(v) || double.IsInfinity(v)))
                return Trend.NotReliable;

            double mean = data.Average();
            double spread = data.Max() - data.Min();
            if (spread <= noiseLevel || spread <= 0.05 * Math.Abs(mean))
                return Trend.Constant;

            int ascending = 0;
            int descending = 0;
            for (int i = 1; i < data.Length; i++)
            {
                double step = data[i] - data[i - 1];
                if (Math.Abs(step) <= noiseLevel)
                    continue;
                if (step > 0)
                    ascending++;
                else
                    descending++;
            }

            int changes = ascending + descending;
            if (changes == 0)
                return Trend.Constant;
            if (ascending >= steadiness * changes)
                return Trend.SteadilyAscending;
            if (descending >= steadiness * changes)
                return Trend.SteadilyDescending;
            return Trend.Unsteady;
        }
    }
}
