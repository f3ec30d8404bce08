/*
 * Tracks how much the FDS curves of up to two channels change between successive measurement steps
 * in one measurement sequence. AddStep reconverts each channel's PDC data to an FDS curve, records
 * its error against the previous curve of that channel, and keeps only the most recent
 * observeSteps errors. The query methods turn those windows into stability signals: counts of
 * steps within the equality threshold, average change, and a score from 0 to 1 on a logarithmic
 * scale. Channels are numbered 1 and 2 in the public methods and map to array indexes 0 and 1.
 */
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Data
{
    public class MeasurementChangeObserver
    {
        private double equalityThreshold = 0.000000001;

        /// <summary>
        /// Size of the sliding window of errors kept per channel.
        /// </summary>
        private int observeSteps = 10;

        private FdsCurve lastCurve;

        private FdsCurve[] lastCurves = new FdsCurve[2];

        /// <summary>
        /// One error list per channel, oldest error first.
        /// </summary>
        private List<double>[] errors = new List<double>[]
        {
            new List<double>(),
            new List<double>()
        };

        /// <summary>
        /// Zero means no sequence has been seen yet; the first measurement sets it.
        /// </summary>
        private int measurementSequenceId;

        public MeasurementChangeObserver()
        {

        }

        /// <summary>
        /// Unlike the two-argument constructor, this value is used without clamping.
        /// </summary>
        public MeasurementChangeObserver(int observedSteps)
        {
            observeSteps = observedSteps;
        }

        public MeasurementChangeObserver(int observedSteps, double equalityThreshold)
        {
            // Clamps the window to 5..30 steps and the threshold to 0..1.
            this.observeSteps = SimpleMath.LimitTo(observedSteps, 5, 30);
            this.equalityThreshold = SimpleMath.LimitTo(equalityThreshold, 0d, 1d);
        }

        /// <summary>
        /// Returns the observer to its initial state with empty error windows and no sequence.
        /// </summary>
        public void Reset()
        {
            errors = null;
            lastCurve = null;
            lastCurves = new FdsCurve[2];
            GC.Collect();
            errors = new List<double>[]
            {
                new List<double>(),
                new List<double>()
            };
            measurementSequenceId = 0;
        }

        public void AddStep(params Measurement[] measurements)
        {
            if (measurements == null)
            {
                return;
            }

            // Only the first two measurements are considered; position 0 is channel 1 and position
            // 1 is channel 2.
            for (int i = 0; i < Math.Min(2, measurements.Length); i++)
            {
                if (measurementSequenceId == 0)
                {
                    measurementSequenceId = measurements[i].MeasurementSequenceId;
                }
                else if (measurements[i].MeasurementSequenceId != measurementSequenceId)
                {
                    // All steps must come from one measurement sequence until Reset is called.
                    throw new InvalidOperationException();
                }

                if (measurements[i].HasPdcData)
                {
                    // Works on a clone, so the caller's measurement is not changed by the
                    // reconversion.
                    Measurement measurement = ObjectCloner.Clone(measurements[i]);
                    PdcToFds.ReConvert(measurement, ConversionSettings.LookAhead.Full, 0, false);

                    if (lastCurves[i] != null)
                    {
                        // No error is recorded for a channel's first curve; a NaN error is
                        // dropped.
                        double error = FdsCurves.CalculateError(lastCurves[i], measurement.CurveData);
                        if (!double.IsNaN(error))
                        {
                            errors[i].Add(error);
                        }
                    }
                    lastCurve = measurement.CurveData;
                    lastCurves[i] = lastCurve;
                    measurement.CurveData = null;
                    measurement = null;

                    // Drops the oldest errors so at most observeSteps remain.
                    while (errors[i].Count > this.observeSteps)
                    {
                        errors[i].RemoveAt(0);
                    }
                }
            }
        }

        public bool IsStable()
        {
            return AverageTargetReached() == 1;
        }

        public bool IsStable(int channel)
        {
            return AverageTargetReached(channel) == 1;
        }

        /// <summary>
        /// Returns the smaller count of the channels that have data, or -1 when neither has.
        /// </summary>
        public int GetEqualSteps()
        {
            int result1 = GetEqualSteps(1);
            int result2 = GetEqualSteps(2);

            if (result1 > -1 && result2 > -1)
            {
                return Math.Min(result1, result2);
            }
            else if (result1 > -1)
            {
                return result1;
            }
            else if (result2 > -1)
            {
                return result2;
            }

            return -1;
        }

        public int GetEqualSteps(int channel)
        {
            if (HasData(channel))
            {
                // A step counts as equal when its error is at or below the threshold, not only
                // when it is zero.
                return errors[channel - 1].Count(error => error <= equalityThreshold);
            }
            else
            {
                return -1;
            }

        }

        /// <summary>
        /// Uses the larger average of the two channels, so the worse channel decides.
        /// </summary>
        public double GetAverageChange()
        {
            double result1 = GetAverageChange(1);
            double result2 = GetAverageChange(2);
            bool hasData1 = !double.IsNaN(result1);
            bool hasData2 = !double.IsNaN(result2);
            if (hasData1 && hasData2)
            {
                return Math.Max(GetAverageChange(1), GetAverageChange(2));
            }
            else if (hasData1)
            {
                return result1;
            }
            else if (hasData2)
            {
                return result2;
            }

            return double.NaN;
        }

        /// <summary>
        /// NaN when the channel has no errors yet.
        /// </summary>
        public double GetAverageChange(int channel)
        {
            if (!errors[channel - 1].Any())
            {
                return double.NaN;
            }

            return errors[channel - 1].Average();
        }

        /// <summary>
        /// Score on a log scale. With threshold 1e-9 (log -9) and average 1e-6 (log -6): factor 3,
        /// score 1 - 9/81 = 0.889. Averages at or below the threshold score 1, an average of 1
        /// scores 0, larger averages go negative, and no data gives NaN.
        /// </summary>
        public double AverageTargetReached(int channel)
        {
            double log10EqualityThreshold = Math.Log10(this.equalityThreshold);
            double log10AverageChange = Math.Log10(GetAverageChange(channel));
            double factor = Math.Max(0, log10AverageChange - log10EqualityThreshold);

            return 1 - (factor * factor) / (log10EqualityThreshold * log10EqualityThreshold);
        }

        public double AverageTargetReached()
        {
            // Returns 0 until some channel has data and every channel with data has at least half
            // a window, by integer division, of errors; with the default of 10 that is 5.
            if (errors.All(e => e.Count == 0) || errors.Any(e => e.Count > 0 && e.Count < this.observeSteps / 2))
            {
                return 0;
            }

            double log10EqualityThreshold = Math.Log10(this.equalityThreshold);
            double log10AverageChange = Math.Log10(GetAverageChange());
            double factor = Math.Max(0, log10AverageChange - log10EqualityThreshold);

            // Rounding to 8 digits lets IsStable compare the result with exactly 1.
            return Math.Round(1 - (factor * factor) / (log10EqualityThreshold * log10EqualityThreshold), 8);
        }

        /// <summary>
        /// Fraction of the window made of equal steps, for example 7 of 10 gives 0.7; with no data
        /// the -1 count makes it negative.
        /// </summary>
        public double StepTargetReached()
        {
            return (double)GetEqualSteps() / this.observeSteps;
        }

        /// <summary>
        /// The channel is 1-based.
        /// </summary>
        private bool HasData(int channel)
        {
            return errors[channel - 1].Count > 0;
        }
    }
}
