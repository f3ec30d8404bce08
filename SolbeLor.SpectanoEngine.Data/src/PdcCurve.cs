using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Cryptography;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Represents a polarization/depolarization current curve.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PdcCurve : IEnumerable<PdcCurveValue>
    {
        /// <summary>
        /// Recommended time interval after which polarization index should be calculated.
        /// </summary>
        public const double PolarizationIndexTime = 600;

        private static int maximumNumberOfCurveValues = 32767;

        /// <summary>
        /// Key is time in seconds, value is current in amperes. EndTime takes the last key, and
        /// Times, GetCurrentAtTime, GetNearestTime and the smoothing code read key order as time
        /// order. Points therefore have to be added in ascending time.
        /// </summary>
        [DataMember(Name = "Data")]
        private Dictionary<double, double> pdcDataTable = new Dictionary<double, double>();

        [DataMember(Name = "U0")]
        private double u0;

        [DataMember(Name = "C50")]
        private double c50;

        [DataMember(Name = "Source", IsRequired = false)]
        private CurvePointSource curveSource = CurvePointSource.Unknown;

        private double[] timesCached;
        /// <summary>
        /// A (0 s, 0 A) point is not stored at once but held here. Every reading member flushes it
        /// first through EmptyValueAdded, and it is written only if its time or current is non-zero
        /// by then. The object reference is kept, so values set on it after the Add are the ones
        /// that get stored.
        /// </summary>
        private PdcCurveValue delayedAddValue;

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcCurve"/> class.
        /// </summary>
        public PdcCurve()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcCurve"/> class with a specified initial capacity.
        /// </summary>
        /// <param name="capacity">Initial capacity of the curve.</param>
        public PdcCurve(int capacity)
        {
            // Capacity only presizes the table.
            pdcDataTable = new Dictionary<double, double>(capacity);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcCurve"/> class.
        /// </summary>
        /// <param name="pdcResultPoints">PDC result points.</param>
        public PdcCurve(List<PDCResultPoint> pdcResultPoints)
        {
            curveSource = CurvePointSource.Measurement;

            foreach (PDCResultPoint pdcResultPoint in pdcResultPoints)
            {
                // A later point at the same time overwrites an earlier one.
                AddPoint(pdcResultPoint);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcCurve"/> class.
        /// </summary>
        /// <param name="pdcResulPoints">PDC result points.</param>
        public PdcCurve(ReadOnlyCollection<PDCResultPoint> pdcResulPoints) : this(pdcResulPoints, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcCurve"/> class.
        /// </summary>
        /// <param name="pdcResulPoints">PDC result points.</param>
        /// <param name="changeSign">If values should be negativ or not.</param>
        public PdcCurve(ReadOnlyCollection<PDCResultPoint> pdcResulPoints, bool changeSign)
        {
            curveSource = CurvePointSource.Measurement;

            AddPoints(pdcResulPoints, 0, changeSign);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdcCurve"/> class.
        /// </summary>
        /// <param name="currents">Currents.</param>
        /// <param name="startTime">Start time.</param>
        public PdcCurve(double[] currents, int startTime)
        {
            // A negative start becomes 0. currents[i] lands at startTime + i, so start 5 puts the
            // first three values at 5, 6 and 7 s.
            if (startTime < 0)
            {
                startTime = 0;
            }

            for (int i = 0; i < currents.Length; i++)
            {
                pdcDataTable.Add(i + startTime, currents[i]);
            }
        }

        /// <summary>
        /// Keys and their order stay as in the source; U0, C50 and source are copied.
        /// </summary>
        private PdcCurve(PdcCurve sourceCurve, Func<double, double> transformation)
        {
            pdcDataTable = new Dictionary<double, double>();
            foreach (KeyValuePair<double, double> pair in sourceCurve.pdcDataTable)
            {
                pdcDataTable.Add(pair.Key, transformation.Invoke(pair.Value));
            }

            this.u0 = sourceCurve.u0;
            this.c50 = sourceCurve.c50;
            this.curveSource = sourceCurve.curveSource;
        }

        private PdcCurve(PdcCurve sourceCurve, Func<KeyValuePair<double, double>, KeyValuePair<double, double>> transformation)
        {
            // ToDictionary throws ArgumentException if two transformed keys collide.
            pdcDataTable = sourceCurve.pdcDataTable.Select(transformation).ToDictionary(k => k.Key, v => v.Value);

            this.u0 = sourceCurve.u0;
            this.c50 = sourceCurve.c50;
            this.curveSource = sourceCurve.curveSource;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns PDC current value for specified time.
        /// </summary>
        public double this[double time]
        {
            get
            {
                // Throws KeyNotFoundException if no sample exists at exactly this time.
                EmptyValueAdded(null);
                return pdcDataTable[time];
            }

            set
            {
                EmptyValueAdded(null);

                // An existing time is overwritten. A new time is added last in key order, so it
                // has to be later than all present ones.
                if (pdcDataTable.ContainsKey(time))
                {
                    pdcDataTable[time] = value;
                }
                else
                {
                    pdcDataTable.Add(time, value);
                }
            }
        }

        /// <summary>
        /// Gets all sample times in seconds.
        /// </summary>
        public double[] Times
        {
            get
            {
                // Rebuilt from the table on every call, since keys can change without a change in
                // count. Callers receive the cached array itself, not a copy.
                timesCached = pdcDataTable.Keys.ToArray();

                return timesCached;
            }
        }

        /// <summary>
        /// Gets the number of all sample times in seconds.
        /// </summary>
        public int Count
        {
            get
            {
                EmptyValueAdded(null);
                return pdcDataTable.Count;
            }
        }

        /// <summary>
        /// Gets time of the last sample in seconds.
        /// </summary>
        public double EndTime
        {
            get
            {
                EmptyValueAdded(null);
                // An empty curve reports 0.
                return pdcDataTable.Count > 0 ? pdcDataTable.Keys.Last() : 0;
            }
        }

        /// <summary>
        /// Gets or sets applied dielectric test voltage.
        /// </summary>
        public double U0
        {
            get { return this.u0; }
            set { this.u0 = value; }
        }

        /// <summary>
        /// Gets or sets temperature of 50 per cent moisture content.
        /// </summary>
        public double C50
        {
            get { return this.c50; }
            set { this.c50 = value; }
        }

        /// <summary>
        /// Gets resistance of the insulation, which the measured PDC/RVM curve belongs to, at the specified time.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        /// <returns>Resistance in Ohm.</returns>
        public double GetResistance(double time)
        {
            // R = U0 / I; for example, 1000 V and 1 nA give 1e12 Ω. A zero current gives infinity.
            return u0 / GetCurrentAtTime(time);
        }

        /// <summary>
        /// Gets the ratio of resistances at 10 minutes and 1 minute.
        /// </summary>
        public double PolarizationIndex
        {
            get
            {
                // U0 cancels, so this is I(60 s) / I(600 s); 2 nA and 1 nA give 2. Shorter curves
                // give NaN.
                if (EndTime >= PolarizationIndexTime)
                {
                    return GetResistance(PolarizationIndexTime) / GetResistance(60d);
                }

                return double.NaN;
            }
        }

        /// <summary>
        /// Gets ratio of currents at times: 1 minute and 30 seconds.
        /// </summary>
        /// <param name="slowStep">if set to <c>true</c> measurement is performed in 'Slow Step' mode.</param>
        /// <returns>Ratio of currents at times 1 minute and 30 seconds. If PDC/RVM curve is too short <c>double.NaN</c> is returned.</returns>
        public double GetDielectricAbsorbtionRatio(bool slowStep)
        {
            // Slow step moves both times by 2.5 s, to 32.5 and 62.5 s. For example, 3 nA at 30 s
            // and 2 nA at 60 s give 1.5.
            double t1 = 30 + (slowStep ? 2.5 : 0);
            double t2 = 60 + (slowStep ? 2.5 : 0);

            if (EndTime >= t2)
            {
                return GetCurrentAtTime(t1) / GetCurrentAtTime(t2);
            }

            return double.NaN;
        }

        /// <summary>
        /// Gets or sets the source of the data for this curve.
        /// </summary>
        public CurvePointSource ValueSource
        {
            get { return this.curveSource; }
            set { curveSource = value; }
        }

        internal string DataChecksum
        {
            get
            {
                EmptyValueAdded(null);
                // Flushing first makes the checksum cover the held point too.
                return Md5CheckSum.Get(pdcDataTable);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a current value for the specified time.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        /// <returns>Current value: As double.
        /// If time value is not found, the value is <c>double.NaN</c>.
        /// </returns>
        public double GetCurrentForTime(double time)
        {
            // Does not flush the held point. Times between two samples are interpolated, and times
            // outside the first-to-last sample range give NaN.
            if (pdcDataTable.ContainsKey(time))
            {
                return pdcDataTable[time];
            }

            if (time >= 0 && time < EndTime)
            {
                double[] times = Times;
                for (int i = 0; i < times.Length - 1; i++)
                {
                    double lowerBoundary = times[i];
                    double upperBoundary = times[i + 1];

                    if (time > lowerBoundary && time < upperBoundary)
                    {
                        return Averaging.WeightedAverage(lowerBoundary, pdcDataTable[lowerBoundary], upperBoundary, pdcDataTable[upperBoundary], time);
                    }
                }

                return double.NaN;
            }

            return double.NaN;
        }

        /// <summary>
        /// Returns time for the supplied current.
        /// </summary>
        /// <param name="current">Current in amperes.</param>
        /// <returns>Time in seconds.</returns>
        ///<remarks>If not found <c>-1</c> is returned.
        /// </remarks>
        public double GetTimeForCurrent(double current)
        {
            // Compares with exact equality and returns the first match in key order.
            foreach (double key in pdcDataTable.Keys)
            {
                if (pdcDataTable[key] == current)
                {
                    return key;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gets an array of current values by beginning the array with the item at a given offset.
        /// </summary>
        /// <param name="offset">The zero-based offset at which to begin the collection.</param>
        /// <returns>An array of current values.</returns>
        public double[] GetCurrents(int offset)
        {
            List<double> list = new List<double>(pdcDataTable.Values);

            // An offset at or beyond the count removes nothing, so all values are returned.
            if (list.Count > offset)
            {
                list.RemoveRange(0, offset);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Gets current values.
        /// </summary>
        /// <returns>An array of current values.</returns>
        public double[] GetCurrents()
        {
            return new List<double>(pdcDataTable.Values).ToArray();
        }

        /// <summary>
        /// Gets current values for the given step.
        /// </summary>
        public double[] GetCurrents(double tSample)
        {
            double[] times = Times;
            List<double> currents = new List<double>();
            // The last time is excluded: times 0 to 10 with step 2.5 give values at 0, 2.5, 5 and
            // 7.5 s. tSample has to be positive, and an empty curve throws.
            for (double t = times[0]; t < times[times.Length - 1]; t += tSample)
            {
                currents.Add(GetCurrentAtTime(t));
            }

            return currents.ToArray();
        }

        /// <summary>
        /// Gets the smallest time difference of two samples.
        /// That value is valid if all samples have a equidistant sampling time.
        /// </summary>
        /// <returns>Sampling time in seconds.</returns>
        [DiranaTestable]
        public double GetSamplingTime()
        {
            if (TimesAreEquidistant())
            {
                // Needs at least two samples; −1 means the spacing is uneven.
                return Times[1] - Times[0];
            }

            return -1;
        }

        /// <summary>
        /// Gets I0, taken as the last current value of the curve.
        /// </summary>
        /// <returns>The measured current value.</returns>
        public double GetI0()
        {
            // Returns the last value in key order. The held point is not flushed, and an empty
            // curve throws.
            return GetCurrents()[pdcDataTable.Count - 1];
        }

        /// <summary>
        /// Adds an new point to the PdcCurve.
        /// </summary>
        /// <param name="timeInSeconds">Time in seconds.</param>
        /// <param name="current">Current in amperes.</param>
        public void AddPoint(double timeInSeconds, double current)
        {
            // Goes through the indexer, so the held point is flushed and an existing time is
            // overwritten.
            this[timeInSeconds] = current;
        }

        /// <summary>
        /// Adds an new point to the PdcCurve.
        /// </summary>
        /// <param name="timeInSeconds">Time in seconds.</param>
        /// <param name="current">Current  in amperes.</param>
        /// <param name="imported">If value comes from an importend database or host algorithm.</param>
        public void AddPoint(double timeInSeconds, double current, bool imported)
        {
            AddPoint(timeInSeconds, current);
        }

        /// <summary>
        /// Adds an new point to the PdcCurve.
        /// </summary>
        /// <param name="pdcResultPoint">Time segment with current.</param>
        /// <param name="changeSign">if sign has to be changed true, else false.</param>
        public void AddPoint(PDCResultPoint pdcResultPoint, bool changeSign)
        {
            if (changeSign)
            {
                AddPoint(pdcResultPoint.Time, -pdcResultPoint.Current);
            }
            else
            {
                AddPoint(pdcResultPoint.Time, pdcResultPoint.Current);
            }
        }

        /// <summary>
        /// Adds an new point to the PdcCurve.
        /// </summary>
        /// <param name="pdcResultPoint">Time segment with current.</param>
        public void AddPoint(PDCResultPoint pdcResultPoint)
        {
            AddPoint(pdcResultPoint, false);
        }

        /// <summary>
        /// Adds an new point to the PdcCurve.
        /// </summary>
        /// <param name="pdcDataValue">Time and current.</param>
        public void AddPoint(PdcCurveValue pdcDataValue)
        {
            // A null value only flushes the held point; nothing is added.
            if (pdcDataValue == null)
            {
                EmptyValueAdded(null);
                return;
            }

            if (pdcDataValue.Current == 0 && pdcDataValue.Time == 0)
            {
                EmptyValueAdded(pdcDataValue);
                return;
            }

            AddPoint(pdcDataValue.Time, pdcDataValue.Current);
        }

        /// <summary>
        /// Adds an new point to the PdcCurve.
        /// </summary>
        /// <param name="pdcCurveValue">Time and current.</param>
        public void Add(PdcCurveValue pdcCurveValue)
        {
            AddPoint(pdcCurveValue);
        }

        /// <summary>
        /// Adds the points.
        /// </summary>
        /// <param name="points">AN array of points.</param>
        public void AddPoints(ReadOnlyCollection<PDCResultPoint> points)
        {
            AddPoints(points, 0, false);
        }

        /// <summary>
        /// Adds the points.
        /// </summary>
        /// <param name="points">AN array of points.</param>
        /// <param name="startTime">Start time in seconds to add a point.</param>
        /// <param name="changeSign">If values should be negativ or not.</param>
        public void AddPoints(ReadOnlyCollection<PDCResultPoint> points, int startTime, bool changeSign)
        {
            // Negative start times count as 0.
            startTime = Math.Max(startTime, 0);

            for (int i = 0, count = points.Count; i < count; i++)
            {
                var point = points[i];
                // Keeps points from one second before startTime; for example, startTime 10 keeps a
                // point at 9 s.
                if (point.Time + 1 >= startTime)
                {
                    AddPoint(point, changeSign);
                }
            }
        }

        /// <summary>
        /// Removes the value.
        /// </summary>
        /// <param name="atTimeInSeconds">At time in seconds.</param>
        public void RemovePoint(double atTimeInSeconds)
        {
            pdcDataTable.Remove(atTimeInSeconds);
        }

        /// <summary>
        /// Removes the values.
        /// </summary>
        public void RemoveLastPoint()
        {
            RemovePoint(EndTime);
        }

        /// <summary>
        /// Adds the sinus signal.
        /// </summary>
        /// <param name="signal">Signal, which is added to the curve.</param>
        public void AddSignal(double[] signal)
        {
            // length of signal
            int signalLength = signal.Length;
            // The signal repeats over the samples: with length 3, sample 4 gets signal[1]. An
            // empty signal throws DivideByZeroException.
            double[] currentTimes = Times;
            int timesCount = currentTimes.Length;

            for (int i = 0; i < timesCount; i++)
            {
                pdcDataTable[currentTimes[i]] += signal[i % signalLength];
            }
        }

        /// <summary>
        /// Smooths the curve.
        /// </summary>
        /// <param name="n">Number of values, which have to be used for smoothing.</param>
        public void SmoothCurve(int n)
        {
            SmoothCurve(1, n);
        }

        /// <summary>
        /// Smooths the curve.
        /// </summary>
        /// <param name="offset">First time value, which one should be smoothed.</param>
        /// <param name="n">Number of values, which have to be used for smoothing.</param>
        [DiranaTestable(ChangesSelectedObject = true)]
        public void SmoothCurve(int offset, int n)
        {
            SmoothCurve(offset, n, 1);
        }

        /// <summary>
        /// Smooths the curve.
        /// </summary>
        /// <param name="offset">First time value, which one should be smoothed.</param>
        /// <param name="n">Number of values, which have to be used for smoothing.</param>
        /// <param name="smoothFactor">The smooth factor.</param>
        [DiranaTestable(ChangesSelectedObject = true)]
        public void SmoothCurve(int offset, int n, int smoothFactor)
        {
            // The inner loop uses j + k as a time key, so the sample at array index j has to sit
            // at time j, with one sample per whole second from 0. Any other spacing throws
            // KeyNotFoundException.
            PdcCurveValue[] curveDataValues = ObjectCloner.Clone(DataValueList);

            // Index 0 is never smoothed.
            if (offset < 1)
            {
                offset = 1;
            }

            for (int i = 0; i < smoothFactor; i++)
            {
                for (int j = offset; j + n <= curveDataValues.Length; j++)
                {
                    double smoothedCurrent = 0;
                    for (int k = 0; k < n; k++)
                    {
                        // Reads come from the table, not from the array being written, so each
                        // pass averages unsmoothed values. For example, n = 3 sets the value at 5
                        // s to the mean of 5, 6 and 7 s. The last n − 1 samples keep their values.
                        smoothedCurrent += pdcDataTable[j + k];
                    }

                    curveDataValues[j].Current = smoothedCurrent / n;
                }

                // Writing back after each pass makes the next pass smooth the already smoothed
                // data. The setter goes through AddPoint, so a (0, 0) entry is held back again.
                DataValueList = curveDataValues;
            }
        }

        /// <summary>
        /// Filters the PdcCurve through a moving averaging filter.
        /// </summary>
        /// <param name="offset">The start time in seconds of the data points to be filtered.</param>
        /// <param name="smoothFactor">The size of the averaging filter mask in seconds.</param>
        public void ApplyAveragingFilter(int offset, int smoothFactor)
        {
            // The first offset samples, at least one, and the last sample keep their values.
            offset = Math.Max(1, offset);
            // Averages read this snapshot, so already filtered values do not feed into later ones.
            double[] currents = pdcDataTable.Values.ToArray();
            double[] currentTimes = Times;
            int to = currentTimes.Length - 1;

            for (int i = offset; i < to; i++)
            {
                // The range shrinks near both edges: smoothFactor 5, offset 1 and i 3 give range
                // 2.
                int range = Math.Min(smoothFactor, Math.Min(i - offset, to - i));
                pdcDataTable[currentTimes[i]] = Averaging.Average(currents, i, range);
            }
        }

        /// <summary>
        /// Applies a moving average to the source <see cref="PdcCurve"/>.
        /// </summary>
        /// <param name="start">Time with which smoothing should begin in seconds.</param>
        /// <param name="smoothTime">Number of values, which will be used for smoothing.</param>
        /// <param name="smoothFactor">The smooth factor.</param>
        /// <returns>A smoothed <see cref="PdcCurve"/>.</returns>
        public PdcCurve GetSmoothedCurve(double start, int smoothTime, int smoothFactor)
        {
            PdcCurve smoothedCurve = null;
            // Works on a clone, so this curve stays as it is. Each pass feeds its result into the
            // next, and a smoothFactor below 1 returns null.
            PdcCurve tempCurve = ObjectCloner.Clone(this);

            double endTime = EndTime;

            for (int j = 1; j <= smoothFactor; j++)
            {
                smoothedCurve = new PdcCurve();

                // Resamples at whole-second steps from start through EndTime, reading values
                // between samples through GetCurrentAtTime.
                for (double i = start; i <= endTime; i++)
                {
                    double smoothedCurrent = 0;
                    int count = 0;

                    // The half-width shrinks to zero at both ends. For example, start 0,
                    // smoothTime 3 and i 1 average the values at 0, 1 and 2 s.
                    double countTimes = Math.Min(smoothTime, Math.Min(i - start, endTime - i));
                    for (double k = i - countTimes; k <= i + countTimes; k++)
                    {
                        smoothedCurrent += tempCurve.GetCurrentAtTime(k);
                        count++;
                    }

                    smoothedCurrent = smoothedCurrent / count;

                    smoothedCurve.AddPoint(i, smoothedCurrent);
                }

                tempCurve = ObjectCloner.Clone(smoothedCurve);
            }

            return smoothedCurve;
        }

        /// <summary>
        /// Returns a new PdcCurve with fewer samples, where the step between kept samples grows with the sample index.
        /// </summary>
        /// <returns>A new PdcCurve containing the reduced samples.</returns>
        public PdcCurve GetCurveWithLessPoints()
        {
            return GetCurveWithLessPoints(100);
        }

        /// <summary>
        /// Returns a new PdcCurve with fewer samples, where the step between kept samples grows with the sample index.
        /// </summary>
        /// <param name="reductionFactor">The reduction factor is used to calculate the step to the next kept sample:
        /// <c>1 + index / reductionFactor</c>.</param>
        /// <returns>A new PdcCurve containing the reduced samples.</returns>
        public PdcCurve GetCurveWithLessPoints(int reductionFactor)
        {
            PdcCurve reducePdc = new PdcCurve();
            if (pdcDataTable != null && pdcDataTable.Count > 0)
            {
                // An empty curve yields an empty result, with U0, C50 and source not copied.
                reducePdc.C50 = this.c50;
                reducePdc.U0 = this.u0;
                reducePdc.ValueSource = ValueSource;

                double[] currentTimes = Times;

                int timeStep = 1;

                // The first and the last sample of the original curve are always kept.
                // In between, the step to the next sample is calculated from the
                // index: timeStep = 1 + index / reductionFactor

                for (int i = 0; i < currentTimes.Length; i += timeStep)
                {
                    reducePdc.AddPoint(currentTimes[i], pdcDataTable[currentTimes[i]]);
                    // The step follows the index just kept. With factor 100, indices 0 to 100 are
                    // all kept, then 102, 104, …, 200, then 203, 206 and so on. A factor of 0
                    // throws DivideByZeroException.
                    timeStep = 1 + (int)(i / reductionFactor);
                }

                double lastTime = EndTime;
                if (!reducePdc.pdcDataTable.ContainsKey(lastTime))
                {
                    reducePdc.AddPoint(lastTime, pdcDataTable[lastTime]);
                }
            }

            return reducePdc;
        }

        /// <summary>
        /// Eliminates the points.
        /// </summary>
        /// <param name="step">Incremental sample time in seconds.</param>
        public void EliminatePoints(int step)
        {
            Dictionary<double, double> eliminatedPoints = new Dictionary<double, double>();
            double[] currentTimes = Times;

            // Keeps every step-th sample starting with the first; step 3 on ten samples keeps
            // indices 0, 3, 6 and 9. The last sample stays only if its index is a multiple of
            // step. step has to be at least 1.
            for (int i = 0; i < currentTimes.Length; i += step)
            {
                eliminatedPoints.Add(currentTimes[i], pdcDataTable[currentTimes[i]]);
            }

            pdcDataTable = eliminatedPoints;
        }

        /// <summary>
        /// Returns a new PdcCurve containing the absolute values of the currents.
        /// </summary>
        /// <returns>A new PdcCurve with absolute currents.</returns>
        public PdcCurve GetCurveWithAbsoluteCurrents()
        {
            return new PdcCurve(this, current => Math.Abs(current));
        }

        /// <summary>
        /// Adjusts the start time in order to eliminate the first current value
        /// vom the current curve, if it equals 0.
        /// </summary>
        public void CorrectStartTime()
        {
            // The first entry is taken as the first sample. A leading (1 s, 0 A) is removed and
            // everything moves 1 s earlier, so the sample at 2 s becomes 1 s.
            if (pdcDataTable.Count > 0)
            {
                var firstItem = pdcDataTable.First();
                if (firstItem.Key == 1 && firstItem.Value == 0)
                {
                    pdcDataTable.Remove(1);
                    ShiftTimes(-1);
                }
            }
        }

        /// <summary>
        /// Corrects the incorrect result from the engine, which has become
        /// corrected from version 4.0.102-r0.
        /// 
        /// Should not be called on PDC/RVM results which have been
        /// performed with the mentioned and corrected version.
        /// </summary>
        public void RestoreWrongStartTime()
        {
            // This is the inverse of CorrectStartTime: everything moves 1 s later and (1 s, 0 A)
            // is put back in front. A second call does nothing, because the first entry is then
            // zero.
            if (pdcDataTable.Count > 0)
            {
                var firstItem = pdcDataTable.First();
                if (firstItem.Key == 1 && firstItem.Value != 0)
                {
                    ShiftTimes(1);
                    pdcDataTable.Add(1, 0);
                    // Add places the new key last, so the table is re-sorted to keep key order
                    // equal to time order.
                    pdcDataTable = CollectionHelpers.SortByKey(pdcDataTable);
                }
            }
        }

        /// <summary>
        /// Flushes the held point into the table unless both its fields are still zero, then holds
        /// the given value instead. Null just clears the hold, and readers call it that way before
        /// touching the table.
        /// </summary>
        private void EmptyValueAdded(PdcCurveValue curveValue)
        {
            if (delayedAddValue != null)
            {
                if (delayedAddValue.Time != 0 || delayedAddValue.Current != 0)
                {
                    pdcDataTable[delayedAddValue.Time] = delayedAddValue.Current;
                }
            }

            delayedAddValue = curveValue;
        }

        /// <summary>
        /// Gets intervals of time where de etection algorithm threshold have exceeded.
        /// </summary>
        /// <param name="threshold">Threshold for detection of noisy areas.</param>
        /// <param name="intervalSize">Size of the moving average filter to detect noisy areas.</param>
        /// <returns>A List of intervals where noisy data have been detected.</returns>
        [DiranaTestable]
        public List<Interval> GetNoisySections(double threshold, int intervalSize)
        {
            double intervalRadius = intervalSize / 2d;
            var curveDataValues = DataValueList;
            var noisyAreas = new List<double>();

            double[] deltas = SimpleMath.CalculateDeltas(pdcDataTable.Values.ToArray());

            // The first 30 deltas are never checked.
            for (int i = 30; i < deltas.Length; i++)
            {
                // Berechne Durchschnitte
                double averageCurrent = Averaging.Average(deltas, i - intervalSize / 2, intervalSize);
                // A delta is flagged when its ratio to the local average falls outside
                // [1/threshold, threshold]. For example, threshold 2 flags ratios below 0.5 or
                // above 2.
                double ratio = deltas[i] / averageCurrent;

                if (ratio < 1 / threshold || ratio > threshold)
                {
                    noisyAreas.Add(curveDataValues[i].Time);
                }
            }

            List<Interval> noisyAreaQuantities = new List<Interval>();
            Interval currentInterval = null;

            for (int i = 0; i < noisyAreas.Count; i++)
            {
                // Each flagged time is widened by half the interval size on both sides and snapped
                // to the next existing sample. Past the end, GetNearestTime gives −1 and EndTime
                // is used instead.
                double lowerTimeBoundary = GetNearestTime(noisyAreas[i] - intervalRadius);
                double upperTimeBoundary = GetNearestTime(noisyAreas[i] + intervalRadius);
                if (upperTimeBoundary == -1)
                {
                    upperTimeBoundary = EndTime;
                }

                // Overlapping windows merge. With radius 10, flags at 100 s and 115 s give [90,
                // 110] and [105, 125], which join into [90, 125].
                if (currentInterval != null && currentInterval.Overlaps(lowerTimeBoundary, upperTimeBoundary))
                {
                    currentInterval.ExpandRange(upperTimeBoundary, true);
                }
                else
                {
                    currentInterval = new Interval(lowerTimeBoundary, true, upperTimeBoundary, true);
                    noisyAreaQuantities.Add(currentInterval);
                }
            }

            return noisyAreaQuantities;
        }

        [DiranaTestable(InsertResultIntoCollection = true)]
        public PdcCurve RemoveNoise(double threshold, int intervalSize)
        {
            // Values inside each noisy interval, both boundary samples included, are replaced by
            // values interpolated between the boundary values. The source curve is left as it is.
            PdcCurve filteredCurve = ObjectCloner.Clone(this);

            foreach (Interval timeInterval in GetNoisySections(threshold, intervalSize))
            {
                foreach (PdcCurveValue curveValue in GetInterpolatedData(timeInterval))
                {
                    filteredCurve.pdcDataTable[curveValue.Time] = curveValue.Current;
                }
            }

            return filteredCurve;
        }

        /// <summary>
        /// Detects and replaces noisy sections of the curve with appropriately interpolated data.
        /// </summary>
        /// <param name="thresholdInPrecent">If there is a rise or decrease of adjacent current values by the <c>threshold</c> percents, <br/>the sections between the values qualifies as a noisy area.</param>
        /// <param name="intervalSize">The interval width in seconds, used for filtering.</param>
        /// <param name="startIndex">The starting time in seconds of the interval.</param>
        /// <returns>The curve containing interpolated values in previously detected noisy sections.</returns>
        [DiranaTestable(DefaultParameters = new object[] { 2, 20, 40 }, InsertResultIntoCollection = true)]
        public PdcCurve NoiseBlanker(int thresholdInPrecent, int intervalSize, int startIndex)
        {
            // A zero threshold means every sample in the range is replaced.
            if (thresholdInPrecent == 0)
            {
                return NoiseBlanker(intervalSize, startIndex);
            }

            PdcCurve filteredCurve = ObjectCloner.Clone(this);
            double[] times = pdcDataTable.Keys.ToArray();
            double[] currents = pdcDataTable.Values.ToArray();

            // For example, 2 % gives 0.98 and 1.02. A sample is replaced when the interpolated
            // value divided by the measured one leaves that band.
            double thresholdFalling = 1 - (thresholdInPrecent / 100d);
            double thresholdRising = 1 + (thresholdInPrecent / 100d);
            int timesCount = times.Length;
            // startIndex and intervalSize count samples, not seconds. The end index is clamped to
            // the last sample, and a startIndex past the end throws IndexOutOfRangeException.
            int endIndex = Math.Min(startIndex + intervalSize, timesCount - 1);
            double t1 = times[startIndex];
            double t2 = times[endIndex];
            double i1 = currents[startIndex];
            double i2 = currents[endIndex];

            // The sample at endIndex is never replaced.
            for (int i = startIndex; i < endIndex; i++)
            {
                double interpolatedData = Averaging.WeightedAverage(t1, i1, t2, i2, times[i]);

                if (!SimpleMath.IsBetween(interpolatedData / currents[i], thresholdFalling, thresholdRising))
                {
                    // Keeps 10 % of the measured value: an interpolated 10 nA and a measured 20 nA
                    // give 11 nA.
                    filteredCurve[times[i]] = interpolatedData * 0.9 + currents[i] * 0.1;
                }
            }

            return filteredCurve;
        }

        /// <summary>
        /// Replaces all parts of the graph that lie between the given start and end points with interpolated data.
        /// </summary>
        /// <param name="intervalSize">The length of the interval.</param>
        /// <param name="startIndex">The start time in seconds of the interval.</param>
        public PdcCurve NoiseBlanker(int intervalSize, int startIndex)
        {
            PdcCurve filteredCurve = ObjectCloner.Clone(this);
            double[] times = pdcDataTable.Keys.ToArray();
            double[] currents = pdcDataTable.Values.ToArray();

            int timesCount = times.Length;
            int endIndex = Math.Min(startIndex + intervalSize, timesCount - 1);
            double t1 = times[startIndex];
            double t2 = times[endIndex];
            double i1 = currents[startIndex];
            double i2 = currents[endIndex];

            // Replaces every sample from startIndex up to, but not including, endIndex. Both
            // arguments count samples.
            for (int i = startIndex; i < endIndex; i++)
            {
                double interpolatedData = Averaging.WeightedAverage(t1, i1, t2, i2, times[i]);
                filteredCurve[times[i]] = interpolatedData;
            }

            return filteredCurve;
        }

        /// <summary>
        /// Interpolates the current at the given time between the boundaries of the interval.
        /// </summary>
        /// <param name="t">Time in seconds.</param>
        /// <param name="timeInterval">Interval whose boundaries are used for interpolation.</param>
        /// <returns>Interpolated current.</returns>
        private double GetInterpolatedCurrent(double t, Interval timeInterval)
        {
            // The indexer throws KeyNotFoundException unless both boundaries are existing sample
            // times. GetNoisySections produces such times through GetNearestTime and EndTime.
            return Averaging.WeightedAverage(timeInterval.LowerBoundary, this[timeInterval.LowerBoundary], timeInterval.UpperBoundary, this[timeInterval.UpperBoundary], t);
        }

        /// <summary>
        /// Gets interpolated values for all samples inside the given interval.
        /// </summary>
        /// <param name="timeInterval">Time interval.</param>
        /// <returns>Interpolated curve values.</returns>
        private IEnumerable<PdcCurveValue> GetInterpolatedData(Interval timeInterval)
        {
            // Evaluated lazily over this curve's table. RemoveNoise writes into a clone, so the
            // table enumerated here is not changed while it is read.
            return pdcDataTable
                .Where(pair => timeInterval.Includes(pair.Key))
                .Select(pair => new PdcCurveValue(pair.Key, GetInterpolatedCurrent(pair.Key, timeInterval)));
        }

        /// <summary>
        /// Change the PDC timings.
        /// </summary>
        /// <param name="distance">The distance in seconds between samples</param>
        /// <param name="secondsToIgnore">Number of values (seconds) to remove from the beginning of the curve</param>
        public void ChangeTimes(double distance, double secondsToIgnore)
        {
            var newPdcDataTable = new Dictionary<double, double>();
            double[] times = Times;

            double endTime = times[times.Length - 1];

            // Rounding the loop variable to four decimals stops floating drift; for example, 0.1 +
            // 0.2 would otherwise give 0.30000000000000004. The last time is included.
            for (double i = Math.Round(times[0], 4); i <= endTime; i = Math.Round(i + distance, 4))
            {
                // New keys are rounded to whole seconds, with Math.Round taking halves to even,
                // and negative keys are dropped. Times 0–10 with distance 2 and secondsToIgnore 4
                // give keys 0, 2, 4 and 6. With a distance below one second, two steps can round
                // to the same key, and Add then throws ArgumentException.
                double newTime = Math.Round(i - secondsToIgnore);
                if (newTime >= 0)
                {
                    // Values come from the old table, which is replaced only after the loop.
                    newPdcDataTable.Add(newTime, GetCurrentAtTime(i));
                }
            }

            pdcDataTable = newPdcDataTable;
        }

        /// <summary>
        /// Adds the specified offset and multiplies values with the given factor.
        /// </summary>
        /// <param name="offset">Value which is added to the current per second</param>
        /// <param name="factor">Value by which the current per second are multiplied</param>
        public void ChangeMagnitude(double offset, double factor)
        {
            // ToArray takes a snapshot because setting a value while enumerating the dictionary
            // throws InvalidOperationException.
            foreach (var keyValuePair in pdcDataTable.ToArray())
            {
                // The result is v·(1 + factor) + offset, so factor 0 leaves the scale unchanged.
                // For example, v 2, factor 0.5 and offset 1 give 4.
                pdcDataTable[keyValuePair.Key] = keyValuePair.Value + (keyValuePair.Value * factor) + offset;
            }
        }

        /// <summary>
        /// Removes all values from the PdcCirve.
        /// </summary>
        public void Clear()
        {
            // Dropping the held point keeps it from being flushed into the emptied table.
            this.delayedAddValue = null;
            pdcDataTable.Clear();
        }

        /// <summary>
        /// Shifts the sample times by the given number of seconds. Samples that would get a negative time are dropped.
        /// </summary>
        /// <param name="seconds">The increment/decrement value in seconds</param>
        public void ShiftTimes(double seconds)
        {
            // Keeps the existing key order and drops times that would fall below zero. Shifting 0,
            // 1, 2 and 3 s by −2 leaves 0 and 1 s, holding the former 2 and 3 s values.
            Dictionary<double, double> shiftedPdcDataTable = new Dictionary<double, double>();
            
            foreach (double time in pdcDataTable.Keys)
            {
                if (time + seconds >= 0)
                {
                    shiftedPdcDataTable.Add(time + seconds, pdcDataTable[time]);
                }
            }

            pdcDataTable = shiftedPdcDataTable;
        }

        /// <summary>
        /// Moves the data points of the PdcCurve in the time axis by the given number of seconds  (adds/subtracts time).
        /// </summary>
        /// <param name="seconds">Number of seconds to shift the curve by</param>
        public PdcCurve TimeShifted(double seconds)
        {
            PdcCurve shiftedPdcCurve = ObjectCloner.Clone(this);
            shiftedPdcCurve.ShiftTimes(seconds);
            return shiftedPdcCurve;
        }

        /// <summary>
        /// Gets or sets all curve data values.
        /// </summary>
        public PdcCurveValue[] DataValueList
        {
            get
            {
                // Flushes the held point first. Every call returns new objects, so editing them
                // does not change the curve.
                EmptyValueAdded(null);

                return (from keyValuePair in pdcDataTable
                        select new PdcCurveValue(keyValuePair.Key, keyValuePair.Value)).ToArray();
            }

            set
            {
                // The table is replaced and refilled through AddPoint. Nulls are skipped, (0, 0)
                // entries are held back, array order becomes key order, and a repeated time keeps
                // its last value.
                this.pdcDataTable = new Dictionary<double, double>();
                foreach (PdcCurveValue t in value)
                {
                    AddPoint(t);
                }
            }
        }

        /// <summary>
        /// Returns a current value for the specified time. If 
        /// time value is not found the value of next along time lying value is taken.
        /// </summary>
        /// <param name="t">Time in seconds.</param>
        /// <returns>Current value.</returns>
        private double GetCurrentAtTime(double t)
        {
            // liefert den Wert vom ersten nachfolgenden Wert
            if (pdcDataTable.ContainsKey(t))
            {
                return pdcDataTable[t];
            }

            double[] times = Times;
            for (int i = times.Length - 1, k = 0; k < i; k++)
            {
                if (times[k] > t)
                {
                    // A time before the first sample gets the first value.
                    if (k == 0)
                    {
                        return pdcDataTable[times[0]];
                    }

                    double t1 = times[k - 1], t2 = times[k];
                    double lambda = (t - t1) / (t2 - t1);
                    return Averaging.WeightedAverage(pdcDataTable[t1], pdcDataTable[t2], lambda, false);
                }
            }

            // Reached when no time before the last one exceeds t, so any t after the
            // second-to-last sample gets the last value. An empty curve throws here.
            return pdcDataTable[times[times.Length - 1]];
        }

        /// <summary>
        /// Gets time which is equal to supplied time or if not found
        /// the nearest time is returned.
        /// </summary>
        /// <param name="t">Time in seconds.</param>
        /// <returns>Nearest time in seconds.
        /// </returns>
        public double GetNearestTime(double t)
        {
            // finde den nächsten Punkt
            if (pdcDataTable.ContainsKey(t))
            {
                // Returns the first key above t in table order, which is the next later sample
                // rather than the closest. With samples at 0, 10 and 20 s, t = 12 gives 20. Past
                // the end the result is −1.
                return t;
            }

            foreach (double key in pdcDataTable.Keys)
            {
                if (key > t)
                {
                    return key;
                }
            }

            return -1;
        }

        private bool TimesAreEquidistant()
        {
            // The tolerance is far below the spacing of doubles near typical sample times, so gaps
            // effectively have to be exactly equal. Fewer than two samples throw, and exactly two
            // give true.
            double epsilon = 0.00000000000000000001;
            double[] currentTimes = Times;

            double tempTime = currentTimes[1] - currentTimes[0];

            for (int i = 1; i < currentTimes.Length - 1; i++)
            {
                double timeDifference = currentTimes[i + 1] - currentTimes[i];

                // fabs is the absolute value of a floating point number
                if (Math.Abs(tempTime - timeDifference) > epsilon)
                {
                    return false;
                }

                tempTime = timeDifference;
            }

            return true;
        }

        #endregion

        #region Public Static Members

        /// <summary>
        /// Gets or sets the maximum number of curve values.
        /// </summary>
        public static int MaximumNumberOfCurveValues
        {
            // The value is static, so a change applies to every curve.
            get { return maximumNumberOfCurveValues; }
            set { maximumNumberOfCurveValues = value; }
        }

        /// <summary>
        /// Calculates the error between two curves.
        /// </summary>
        /// <param name="c1">Curve 1.</param>
        /// <param name="c2">Curve 2.</param>
        /// <returns>Error between two curves.</returns>
        public static double CalculateError(PdcCurve c1, PdcCurve c2)
        {
            double[] t1Times = c1.Times;
            double sum = 0;
            // Mean squared difference over c1's sample times within the overlap of both curves,
            // with c2 read through GetCurrentAtTime. Differences of 1 and 3 give (1 + 9) / 2 = 5.
            // If no sample overlaps, the result is 0/0 = NaN.
            double curveEndTime = Math.Min(c1.EndTime, c2.EndTime);
            double curveStartTime = Math.Max(t1Times[0], c2.Times[0]);
            int numberOfCurvePoints = 0;
            // Stops at the first time past the overlap, relying on ascending keys.
            for (int i = 0; i < t1Times.Length && t1Times[i] <= curveEndTime; i++)
            {
                if (t1Times[i] < curveStartTime)
                {
                    continue;
                }

                double current1 = c1[t1Times[i]];
                double current2 = c2.GetCurrentAtTime(t1Times[i]);

                double distance = current1 - current2;

                sum += distance * distance;

                numberOfCurvePoints++;
            }

            return sum / numberOfCurvePoints;
        }

        #endregion

        /// <summary>
        /// Returns Information about PdcCurve.
        /// </summary>
        /// <returns>Information about PdcCurve.</returns>
        public override string ToString()
        {
            EmptyValueAdded(null);
            return "PdcCurve (" + pdcDataTable.Count + " values)";
        }



        #region IEnumerable<PdcCurveValue> Members

        /// <summary>
        /// Gets <c>IEnumerator</c> for iterating through PdcCurve.
        /// </summary>
        /// <returns><c>IEnumerator</c> object</returns>
        public IEnumerator<PdcCurveValue> GetEnumerator()
        {
            // Does not flush the held point; each item is a new object.
            return pdcDataTable.Select(x => new PdcCurveValue(x.Key, x.Value)).GetEnumerator();
        }
        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
		}

        #endregion
    }
}
