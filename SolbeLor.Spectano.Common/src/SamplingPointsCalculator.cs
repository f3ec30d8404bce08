/*
 * Builds descending frequency lists, either from a user list or from one shared logarithmic grid.
 * CalculateFrequencies cuts a slice of that grid between an upper start and a lower stop
 * frequency. It swaps the grid points in two bands for fixed values and brackets the slice with
 * the exact start and stop. CalculateCombinedFrequencies joins an FDS slice and a PDC slice at the
 * switch frequency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Spectano.ResourceLibrary;

namespace SolbeLor.Spectano.Common
{
    public static class SamplingPointsCalculator
    {
        /// <summary>
        /// Filters the caller's own list in place, keeping values between stopFrequency and
        /// startFrequency inclusive. At least two distinct values must remain, and they are
        /// returned as a new descending list.
        /// </summary>
        public static List<double> CalculateCustomFrequencies(List<double> customFrequencies,
            double? startFrequency = null,
            double? stopFrequency = null)
        {
            if (startFrequency != null)
                customFrequencies.RemoveAll(f => f > startFrequency);
            if (stopFrequency != null)
                customFrequencies.RemoveAll(f => f < stopFrequency);

            if (customFrequencies.Count < 2)
                throw new ArgumentException(Exceptions.TwoFrequencyPointsRequired);

            if (customFrequencies.GroupBy(f => f).Any(g => g.Count() > 1))
                throw new ArgumentException(Exceptions.NoDuplicatedPointsAllowed);

            return customFrequencies.OrderByDescending(f => f).ToList();
        }

        public static List<double> CalculateFrequencies(double? startFrequency, double? stopFrequency,
            int? pointsPerDecade)
        {
            // Start is the upper end. A stop above start, or any missing input, gives an empty
            // list rather than an error.
            if (startFrequency == null ||
                stopFrequency == null ||
                pointsPerDecade == null ||
                stopFrequency > startFrequency)
                return new List<double>();

            double start = Math.Round(startFrequency.Value, MaterialAnalyzerCommonDefinitions.RoundToDigits);
            double stop = Math.Round(stopFrequency.Value, MaterialAnalyzerCommonDefinitions.RoundToDigits);
            var allFrequencies = GetFullFrequencyRange(pointsPerDecade.Value);

            // Dropping grid points within 1% of each end keeps any of them from sitting next to
            // the exact start and stop added below. For example, start 1000 excludes grid points
            // at 990 and above, and equal start and stop give just one point.
            double startFrequencyBoundary = start - start * MaterialAnalyzerCommonDefinitions.BoundaryPercentage;
            double stopFrequencyBoundary = stop + stop * MaterialAnalyzerCommonDefinitions.BoundaryPercentage;

            var replacedFrequencies = ReplaceCriticalFrequencyPoints(allFrequencies
                .Where(f => f < startFrequencyBoundary && f > stopFrequencyBoundary)
                .ToList());

            var result = new List<double> { start };
            if (stop < start)
            {
                result.AddRange(replacedFrequencies);
                result.Add(stop);
            }

            return result;
        }

        public static List<double> CalculateCombinedFrequencies(double? startFrequency, double? stopFrequency,
            double? pdcModeStartFrequency, int? fdsPointsPerDecade, int? pdcPointsPerDecade)
        {
            if (startFrequency == null || stopFrequency == null ||
                fdsPointsPerDecade == null || pdcPointsPerDecade == null ||
                pdcModeStartFrequency == null || stopFrequency > startFrequency)
                return new List<double>();

            // The FDS slice ends at the switch frequency and the PDC slice starts there, so one
            // copy is removed from the FDS slice. For example, start 1000, switch 0.1 and stop
            // 0.001 give 1000 … 0.1 … 0.001 with 0.1 appearing once.
            var fdsPart = CalculateFrequencies(startFrequency, pdcModeStartFrequency, fdsPointsPerDecade);

            if (fdsPart?.Contains(pdcModeStartFrequency.Value) == true)
                fdsPart.Remove(pdcModeStartFrequency.Value);

            var pdcPart = CalculateFrequencies(pdcModeStartFrequency, stopFrequency, pdcPointsPerDecade);
            var result = new List<double>();

            if (fdsPart != null && fdsPart.Any())
                result.AddRange(fdsPart);

            if (pdcPart != null && pdcPart.Any())
                result.AddRange(pdcPart);

            return result;
        }

        /// <summary>
        /// Steps in decimal logarithms so that adding 1/pointsPerDecade does not drift. The loop
        /// starts at the lower frequency, stops before the upper one, and then reverses. Example:
        /// 100 and 1 at 2 per decade give 31.6227766, 10, 3.1622777, 1. Zero points per decade
        /// throws DivideByZeroException.
        /// </summary>
        private static List<double> CreateSamplingPointsList(double startFrequency, double stopFrequency,
            int pointsPerDecade)
        {
            if (startFrequency < stopFrequency)
                SimpleMath.Swap(ref startFrequency, ref stopFrequency);

            startFrequency = Math.Round(startFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);
            stopFrequency = Math.Round(stopFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);

            var samplingPointsList = new List<double>();
            decimal startFrequencyInLog = (decimal)Math.Log10(startFrequency);
            decimal stopFrequencyInLog = (decimal)Math.Log10(stopFrequency);
            decimal sweepStep = 1.0m / pointsPerDecade;

            for (var point = stopFrequencyInLog; point < startFrequencyInLog; point += sweepStep)
            {
                double nextPoint = Math.Round(Math.Pow(10, (double)point), MaterialAnalyzerCommonDefinitions.RoundToDigits);
                samplingPointsList.Add(nextPoint);
            }

            samplingPointsList.Reverse();

            return samplingPointsList;
        }

        /// <summary>
        /// Drops points in [40, 70] and (91, 130], then adds 40, 70, 110 and 130 where they lie
        /// between the list's first and last values. Those values are taken as its maximum and
        /// minimum, so the input must be descending. Example: 150, 100, 60, 30 becomes 150, 130,
        /// 110, 70, 40, 30.
        /// </summary>
        private static IEnumerable<double> ReplaceCriticalFrequencyPoints(IEnumerable<double> frequencyList,
            bool sortAndReverse = true)
        {
            var criticalFrequencies = new List<double> { 40, 70, 110, 130 };
            var pureFrequencies = frequencyList.Where(f => (f < 40 || f > 70) && (f <= 91 || f > 130)).ToList();
            double maxValue = frequencyList.FirstOrDefault();
            double minValue = frequencyList.LastOrDefault();

            criticalFrequencies = criticalFrequencies.Where(f => f <= maxValue && f >= minValue).ToList();
            pureFrequencies.AddRange(criticalFrequencies);
            if (sortAndReverse)
            {
                pureFrequencies.Sort();
                pureFrequencies.Reverse();
            }

            return pureFrequencies;
        }

        /// <summary>
        /// Every slice comes from this one grid, from SweepSettings.MaximumFrequency down to the
        /// lower extended minimum.
        /// </summary>
        private static List<double> GetFullFrequencyRange(int pointsPerDecade)
        {
            double minFrequency = Math.Min(SweepSettings.MinimumFrequencyExtended,
                MaterialAnalyzerCommonDefinitions.MinimumFrequencyExtended);

            return CreateSamplingPointsList(SweepSettings.MaximumFrequency, minFrequency, pointsPerDecade);
        }
    }
}
