using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Cryptography;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Small chained list of graph points with ordinary properties and some suitable methods
    /// </summary>
    [Serializable, DataContract]
    public class FdsCurve : IEnumerable<FdsCurveValue>, ICloneable
    {
        /// <summary>
        /// Not a data member, so this flag and temperature are not written by the data contract
        /// serializer.
        /// </summary>
        bool isReferenceCurve;
        [DataMember(Name = "Moisture")]
        double moisture = -1;
        double temperature = -1;
        [DataMember(Name = "C0")]
        double c0;

        /// <summary>
        /// Optional in the contract, so data without this member loads with index 0.
        /// </summary>
        [DataMember(Name = "CAIndex", IsRequired = false)]
        byte conversionAlgorithmIndex;

        [DataMember(Name = "Data")]
        List<FdsCurveValue> fdsDataTable = new List<FdsCurveValue>();

        /// <summary>
        /// True while the table is known to be ascending. Add clears it and SortByFrequency sets
        /// it. It is not a data member, so after deserialization it is false until the next sort.
        /// </summary>
        [NonSerialized]
        bool isSorted = true;

        /// <summary>
        /// Create an empty curve.
        /// </summary>
        public FdsCurve()
        {
        }

        #region Properties

        /// <summary>
        /// Accessor to the internal data.
        /// </summary>
        public FdsCurveValue this[int index]
        {
            get
            {
                return fdsDataTable[index];
            }
            set
            {
                // Unlike Add, the setter does not set ParentCurve, apply the reference-curve
                // source or clear isSorted.
                fdsDataTable[index] = value;
            }
        }

        /// <summary>
        /// The number of points in the curve.
        /// </summary>
        public int Count
        {
            get
            {
                return fdsDataTable.Count;
            }
        }

        /// <summary>
        /// The value of the moisture this curve was measured at.
        /// </summary>
        public double Moisture
        {
            get
            {
                return moisture;
            }
            set
            {
                moisture = value;
            }
        }

        /// <summary>
        /// The temperature this curve was measured at.
        /// </summary>
        public double Temperature
        {
            get
            {
                return temperature;
            }
            set
            {
                temperature = value;
            }
        }

        /// <summary>
        /// Determines if this curve is a reference curve or a measurement curve.
        /// </summary>
        public bool IsReferenceCurve
        {
            get
            {
                return isReferenceCurve;
            }
            internal set
            {
                isReferenceCurve = value;
            }
        }

        /// <summary>
        /// Returns true if c0 was set.
        /// </summary>
        public bool HasCapacitanceInformation
        {
            // Reads the field rather than C0, so a curve whose highest point is an epsilon value
            // reports false until C0 has been read or set.
            get { return c0 > 0; }
        }

        /// <summary>
        /// The capacitance of this object is guessed using its highest frequency value. The capacitance determines the conductivity curve.
        /// </summary>
        public double C0
        {
            get
            {
                // The point with the highest frequency should always be unmodified
                FdsCurveValue cvC = fdsDataTable.OrderByDescending(f => f.Frequency).FirstOrDefault();
                // Only an epsilon point at the highest frequency overrides the field. Its real
                // capacitance is returned on every read and is cached in c0 only while c0 is still
                // 0. Otherwise the stored c0 is returned.
                if (cvC != null && cvC.ValueType == FdsCurveValue.CurveValueType.Epsilon)
                {
                    // Always update the capacitance of a curve if we have "real" information, as this could have changed since the last request.
                    if (c0 == 0)
                    {
                        c0 = cvC.ComplexC.Real;
                    }
                    return cvC.ComplexC.Real;
                }
                return c0;
            }

            set
            {
                c0 = value;
                lock (fdsDataTable)
                {
                    foreach (FdsCurveValue curveValue in fdsDataTable)
                    {
                        if (curveValue.ValueType == FdsCurveValue.CurveValueType.Epsilon)
                        {
                            // Only epsilon points are rescaled; points of other value types keep
                            // their ComplexC.
                            curveValue.ComplexC = curveValue.Epsilon * c0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of all points of this curve with the original values calculated after measurement (no filters/calculations applied).
        /// </summary>
        public List<FdsCurveValue> MeasuredValues
        {
            get
            {
                return GetValuesFiltered(CurvePointSource.Measurement | CurvePointSource.Import | CurvePointSource.Unknown);
            }
        }

        /// <summary>
        /// Returns a list of all points of this curve that were calculated using curve fitting.
        /// </summary>
        public List<FdsCurveValue> CalculatedValues
        {
            get
            {
                return GetValuesFiltered(CurvePointSource.Calculation | CurvePointSource.CalculationFiltered);
            }
        }

        /// <summary>
        /// The frequency of the last measured point. Gives NaN if no points were measured.
        /// </summary>
        public double LastMeasuredFrequency
        {
            get
            {
                try
                {
                    if (MeasuredValues == null || !MeasuredValues.Any())
                    {
                        return double.NaN;
                    }
                    // The "last" measured frequency is the lowest one. Any exception while
                    // filtering is swallowed and yields NaN.
                    return MeasuredValues.Min(cv => cv.Frequency);
                }
                catch
                {
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// The frequency of the first calculated point. Gives NaN if no points were calculated.
        /// </summary>
        public double FirstCalculatedFrequency
        {
            get
            {
                try
                {
                    // Takes the first calculated point in table order, so the result depends on
                    // how the table is currently sorted.
                    FdsCurveValue firstPoint = CalculatedValues.FirstOrDefault();
                    return firstPoint == null ? double.NaN : firstPoint.Frequency;
                }
                catch
                {
                }
                return double.NaN;
            }
        }

        /// <summary>
        /// Determines the method used to translate a C* curve into a epsilon curve (e.g. using KKT).
        /// </summary>
        public byte ConversionAlgorithmIndex
        {
            get
            {
                return conversionAlgorithmIndex;
            }
            set
            {
                conversionAlgorithmIndex = value;
            }
        }

        /// <summary>
        /// If available, this returns the ratio of the impedance magnitudes of the curve at the frequencies corresponding to 10 minutes and 1 minute. If not, NaN is returned.
        /// </summary>
        public double PolarizationIndex
        {
            get
            {
                // 1/60 Hz ≈ 16.7 mHz stands for one minute and 1/600 Hz ≈ 1.67 mHz for ten
                // minutes.
                FdsCurveValue cvOneMinute = GetValueAtFrequency(1.0 / 60.0);
                FdsCurveValue cvTenMinutes = GetValueAtFrequency(1.0 / 600.0);

                // Without the range flag, both lookups are null only on an empty curve. Outside
                // the data they give a constant-epsilon point or a NaN point, so the index may
                // rest on extrapolated values.
                if (cvTenMinutes == null || cvOneMinute == null)
                {
                    return double.NaN;
                }
                return cvTenMinutes.Impedance.Abs() / cvOneMinute.Impedance.Abs();
            }
        }

        /// <summary>
        /// If available, this returns the ratio of the capacity of the curve between 50Hz and 10mHz. If not, NaN is returned.
        /// </summary>
        public double CRatio
        {
            get
            {
                FdsCurveValue cv50Hz = GetValueAtFrequency(50, true);
                FdsCurveValue cv10mHz = GetValueAtFrequency(0.01, true);

                // Here the range flag is set, so NaN is returned unless both 50 Hz and 10 mHz lie
                // within the curve's frequency span, boundaries included.
                if (cv10mHz == null || cv50Hz == null)
                {
                    return double.NaN;
                }
                return cv10mHz.C1 / cv50Hz.C1;
            }
        }

        /// <summary>
        /// Determines the OCD (Oil Conductivity Dominated) region of this curve by its shape.
        /// </summary>
        /// <param name="stopEarly"></param>
        /// <returns>Returns a curve with the points of the OCD region, which is empty if none was found.</returns>
        public FdsCurve FindOilConductivityDominatedRegion(bool stopEarly)
        {
            FdsCurve ocdShaped = new FdsCurve();

            double lastGrowthRate = 1;
            // Walks from the highest index down, comparing each point with its lower neighbour.
            // Positive growths are skipped until the first point is collected. Once two points are
            // collected, a positive growth ends the region. With stopEarly, a ratio of previous to
            // current growth between 0 and 0.5 also ends it. The first ratio uses a starting
            // growth of 1, and index 0 is never added.
            for (int i = this.Count - 1; i > 0; i--)
            {
                double growth = this.Growth(this.fdsDataTable[i - 1], this.fdsDataTable[i]);
                double ocd = lastGrowthRate / growth;
                lastGrowthRate = growth;

                // Start of a possible OCD region
                if (growth > 0 && ocdShaped.Count == 0)
                {
                    continue;
                }
                // Found point with a tangent delta that is growing wayyy to fast, stop the algorithm
                if ((growth > 0 && ocdShaped.Count > 1) || (stopEarly && (ocd > 0 && ocd < 0.5)))
                {
                    break;
                }

                // Points are the original instances, highest index first, and Add reassigns their
                // ParentCurve to the result.
                ocdShaped.Add(this.fdsDataTable[i]);
            }
            return ocdShaped;
        }

        /// <summary>
        /// Calculates a checksum based on the contained data. This checksum is intended for internal usage/identification only!
        /// </summary>
        internal string DataChecksum
        {
            get
            {
                return Md5CheckSum.Get(fdsDataTable);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Performs an "Add" operation on the internal curve data.
        /// </summary>
        /// <param name="item">Value to add.</param>
        public void Add(FdsCurveValue item)
        {
            lock (fdsDataTable)
            {
                item.ParentCurve = this;
                if (this.IsReferenceCurve)
                {
                    item.ValueSource = CurvePointSource.Import;
                }
                // Only an append below the current last frequency clears isSorted; with fewer than
                // two points already present, the flag is left as is.
                if (fdsDataTable.Count > 1 && fdsDataTable[fdsDataTable.Count - 1].Frequency > item.Frequency)
                {
                    isSorted = false;
                }
                fdsDataTable.Add(item);
            }
        }

        /// <summary>
        /// Performs an "AddRange" operation on the internal curve data.
        /// </summary>
        /// <param name="collection">Collection of values to add</param>
        public void AddRange(IEnumerable<FdsCurveValue> collection)
        {
            lock (fdsDataTable)
            {
                foreach (FdsCurveValue curveValue in collection)
                {
                    curveValue.ParentCurve = this;
                }
                // Unlike Add, these points keep their ValueSource on a reference curve, and
                // isSorted is cleared. The collection is enumerated twice.
                fdsDataTable.AddRange(collection);
                isSorted = false;
            }
        }
        public void AddRange(System.Collections.ObjectModel.ReadOnlyCollection<FDSResultPoint> collection)
        {
            lock (fdsDataTable)
            {
                // Frequencies already in the curve, or repeated within the collection, are skipped
                // by exact comparison. The lock Add takes is the same monitor on the same thread,
                // so it does not block.
                List<double> known = this.GetFrequencyList();
                foreach (FDSResultPoint resPoint in collection)
                {
                    if (!known.Contains(resPoint.Frequency))
                    {
                        // Going through Add applies the reference-curve source and the isSorted
                        // check to each point.
                        this.Add((FdsCurveValue)resPoint);
                        known.Add(resPoint.Frequency);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a point and keeps the current curve sorting intact. Missing: Capacitance correction, source checking
        /// </summary>
        /// <param name="item">Point to insert</param>
        public void InsertSorted(FdsCurveValue item)
        {
            lock (fdsDataTable)
            {
                item.ParentCurve = this;
                if (this.IsReferenceCurve)
                {
                    item.ValueSource = CurvePointSource.Import;
                }
                // The binary search below needs ascending order.
                if (!this.isSorted)
                {
                    this.SortByFrequency();
                }

                if (fdsDataTable.Count == 0)
                {
                    fdsDataTable.Add(item);
                    return;
                }
                if (item.Frequency < fdsDataTable[0].Frequency)
                {
                    fdsDataTable.Insert(0, item);
                    return;
                }

                // BinarySearch returns the match index or the bitwise complement of the insertion
                // index, and adding 1 then taking the absolute value turns both into an insert
                // position. For frequencies [1, 10, 100], inserting 5 gives ~1 = -2, so index 1.
                // Inserting 10 finds index 1, so the new point goes to index 2, after the equal
                // one.
                fdsDataTable.Insert(Math.Abs(fdsDataTable.BinarySearch(item) + 1), item);
            }
        }

        /// <summary>
        /// Performs a "Remove" operation on the internal curve data.
        /// </summary>
        /// <param name="frequency">Frequencies which should be removed</param>
        public void Remove(double frequency)
        {
            lock (fdsDataTable)
            {
                // Matches by exact double equality, so a frequency that differs in the last bit is
                // not removed.
                fdsDataTable.RemoveAll(cv => cv.Frequency == frequency);
            }
        }

        /// <summary>
        /// Performs a bulk "Remove" operation on the internal curve data.
        /// </summary>
        /// <param name="frequencies">Frequencies which should be removed</param>
        public void RemoveRange(double[] frequencies)
        {
            lock (fdsDataTable)
            {
                fdsDataTable.RemoveAll(cv => frequencies.Contains(cv.Frequency));
            }
        }

        public void RemoveFrequencyRange(double fromFrequency, double toFrequency)
        {
            if (double.IsNaN(fromFrequency) || double.IsNaN(toFrequency))
            {
                return;
            }
            lock (fdsDataTable)
            {
                if (toFrequency < fromFrequency)
                {
                    SimpleMath.Swap(ref toFrequency, ref fromFrequency);
                }

                for (int i = 0; i < fdsDataTable.Count; i++)
                {
                    FdsCurveValue curveValue = fdsDataTable[i];
                    if (curveValue.Frequency >= fromFrequency && curveValue.Frequency <= toFrequency)
                    {
                        // Both bounds are inclusive. Stepping i back keeps the element that moved
                        // into the freed slot from being skipped.
                        fdsDataTable.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        /// <summary>
        /// Performs a "RemoveAt" operation on the internal curve data.
        /// </summary>
        /// <param name="index">Index to remove.</param>
        public void RemoveAt(int index)
        {
            lock (fdsDataTable)
            {
                fdsDataTable.RemoveAt(index);
            }
        }

        /// <summary>
        /// Performs an "RemoveAll" operation on the curve data.
        /// </summary>
        /// <param name="match">Filter function.</param>
        public void RemoveAll(Predicate<FdsCurveValue> match)
        {
            this.fdsDataTable.RemoveAll(match);
        }

        /// <summary>
        ///  Removes duplicate frequency entries
        /// </summary>
        public void RemoveDuplicatePoints()
        {
            // Frequencies that agree to 14 decimal places count as duplicates; the first point of
            // each group in table order is kept.
            FdsCurveValue[] toBeRemoved = fdsDataTable.GroupBy(cv => Math.Round(cv.Frequency, 14)).Where(g => g.Count() > 1).SelectMany(g => g.Skip(1)).ToArray();
            if (toBeRemoved.Length > 0)
            {
                foreach (FdsCurveValue cv in toBeRemoved)
                {
                    fdsDataTable.Remove(cv);
                }
            }
        }

        /// <summary>
        /// Performs a "Clear" operation on the internal curve data.
        /// </summary>
        public void Clear()
        {
            lock (fdsDataTable)
            {
                fdsDataTable.Clear();
            }
        }

        /// <summary>
        /// Fixes references to the parent curve and the value source.
        /// </summary>
        public void ValidateData()
        {
            // Fix undefined/null values for the CurveValue.ParentCurve property
            CorrectCurveValuesParents();
            // Runs after parents are fixed and before source repair, so the source check compares
            // neighbours of distinct frequencies.
            RemoveDuplicatePoints();
            ValidateCurvePointSources();
        }

        /// <summary>
        /// Generates a string identifier using moisture and temperature.
        /// </summary>
        /// <returns>A unique name of this curve as a string.</returns>
        public string GetIdentificationKey()
        {
            // Example: temperature 25.4 and moisture 2.5 give "D_025_025". Math.Round rounds
            // halves to even, so 24.5 becomes "024". Both separators are stripped because
            // Moisture.ToString uses the current culture.
            return "D_" + Math.Round(this.Temperature).ToString("000") + "_0" + this.Moisture.ToString().Replace(".", "").Replace(",", "");
        }

        /// <summary>
        /// For debugging only! Creates a string representation which can be added to a log file.
        /// </summary>
        /// <param name="lineSeparator">The string that is used to separate each curve point.</param>
        /// <param name="linePrefix">The string that every value begins with.</param>
        /// <returns></returns>
        public string ToLoggingString(string lineSeparator, string linePrefix)
        {
            List<string> entries = new List<string>();
            this.ToList().ForEach(c => entries.Add(string.Format("{0}{1}: {2} = {3}; {4} {5}", linePrefix, "FdsCurve", "Frequency", c.Frequency.ToString(System.Globalization.CultureInfo.InvariantCulture), "ValueSource", c.ValueSource)));
            return string.Join(lineSeparator, entries);
        }

        /// <summary>
        /// Returns a list of all frequencies of the curve.
        /// </summary>
        /// <returns>A list of all frequencies of the curve.</returns>
        [DiranaTestable]
        public List<double> GetFrequencyList()
        {
            return GetFrequencyList(false);
        }

        /// <summary>
        /// Returns a list of all frequencies of the curve.
        /// </summary>
        /// <param name="highFrequenciesFirst">Determines if a ascending (false) or descending (true) frequency list will be returned.</param>
        /// <returns>A list of all frequencies of the curve.</returns>
        [DiranaTestable(DefaultParameters = new object[] { false })]
        public List<double> GetFrequencyList(bool highFrequenciesFirst)
        {
            List<double> frequencies = new List<double>();
            lock (fdsDataTable)
            {
                foreach (FdsCurveValue cv in fdsDataTable)
                {
                    // Distinct by exact value, then sorted, independent of table order or
                    // isSorted.
                    if (!frequencies.Contains(cv.Frequency))
                    {
                        frequencies.Add(cv.Frequency);
                    }
                }
                frequencies.Sort();
                if (highFrequenciesFirst)
                {
                    frequencies.Reverse();
                }
            }
            return frequencies;
        }

        public bool FrequencyListContains(double frequency)
        {
            lock (fdsDataTable)
            {
                foreach (FdsCurveValue cv in fdsDataTable)
                {
                    if (cv.Frequency == frequency)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a point of the curve based on its source and index. If no points are found with that source, null is returned.
        /// </summary>
        /// <param name="source">The value source of the point.</param>
        /// <param name="index">Zero-based index.</param>
        /// <returns>A point of this curve or null if no points were found.</returns>
        public FdsCurveValue GetPoint(CurvePointSource source, int index)
        {
            FdsCurveValue[] points = this.GetPoints(source);
            if (index < 0)
            {
                // Negative indices count from the end: -1 is the last matching point and -Length
                // the first.
                index += points.Length;
            }
            if (points.Length > 0 && index < points.Length && index >= 0)
            {
                return points[index];
            }
            return null;
        }

        /// <summary>
        /// Returns an array of points of the curve based on their source.
        /// </summary>
        /// <param name="source">The value source of the points.</param>
        /// <returns>An array of points of this curve or an empty array if no points were found.</returns>
        public FdsCurveValue[] GetPoints(CurvePointSource source)
        {
            if (fdsDataTable.Count > 0)
            {
                // A point matches only if all of its source flags are contained in source.
                // GetValuesFiltered, by contrast, needs just one shared flag.
                return fdsDataTable.FindAll(cv => (cv.ValueSource & source) == cv.ValueSource).ToArray();
            }
            else
            {
                return new FdsCurveValue[0];
            }
        }

        /// <summary>
        /// Interpolates the values of a new, shorter curve using the original curve data.
        /// </summary>
        /// <param name="frequencyList">The list of frequencies to interpolate with.</param>
        /// <returns>A new FDS curve with interpolated values.</returns>
        public FdsCurve FrequencyInterpolation(List<ValueWithUnit> frequencyList)
        {
            List<double> newFreqs = new List<double>();
            lock (fdsDataTable)
            {
                foreach (ValueWithUnit uv in frequencyList)
                {
                    newFreqs.Add(uv.Value);
                }
                return this.FrequencyInterpolation(newFreqs);
            }
        }

        /// <summary>
        /// Interpolates the values of a new, shorter curve using the original curve data.
        /// </summary>
        /// <param name="frequencyList">The list of frequencies to interpolate with.</param>
        /// <returns>A new FDS curve with interpolated values.</returns>
        public FdsCurve FrequencyInterpolation(IEnumerable<double> frequencyList)
        {
            // Only the clone's points are replaced; its other fields are left as cloned.
            FdsCurve interpolatedCurve = this.Clone<FdsCurve>();
            interpolatedCurve.fdsDataTable.Clear();

            foreach (double frequencyValue in frequencyList)
            {
                // Exact matches are copies of the original curve's points, and Add sets their
                // ParentCurve to the new curve. Points follow the order of frequencyList and are
                // not sorted.
                interpolatedCurve.Add(GetValueAtFrequency(frequencyValue).Clone() as FdsCurveValue);
            }
            return interpolatedCurve;
        }

        public FdsCurve FrequencyInterpolation(IEnumerable<double> frequencyList, double fromFrequency, double toFrequency)
        {
            FdsCurve interpolatedCurve = this.Clone<FdsCurve>();

            // Existing points within the inclusive range are replaced. The new values are
            // interpolated from this curve's unchanged data, and frequencyList is not clipped to
            // the range.
            interpolatedCurve.RemoveFrequencyRange(fromFrequency, toFrequency);

            foreach (double frequencyValue in frequencyList)
            {
                interpolatedCurve.Add(this.GetValueAtFrequency(frequencyValue));
            }
            interpolatedCurve.SortByFrequency();
            return interpolatedCurve;
        }


        /// <summary>
        /// Returns a curve value at a certain frequency. This uses a logarithmic interpolation if no curve value for this frequency is present inside the curve.
        /// </summary>
        /// <param name="frequency">The frequency value for which the curve value is returned.</param>
        /// <returns></returns>
        public FdsCurveValue GetValueAtFrequency(double frequency)
        {
            return GetValueAtFrequency(frequency, false);
        }

        /// <summary>
        /// Returns a curve value at a certain frequency.
        /// </summary>
        /// <param name="frequency">The frequency value for which the curve value is returned.</param>
        /// <param name="returnNullOutsideValidRange">Determines whether an invalid (NaN) but non-null point may be retunred or if null is returned if the frequency is outside the valid range of this curve.</param>
        /// <returns></returns>
        public FdsCurveValue GetValueAtFrequency(double frequency, bool returnNullOutsideValidRange)
        {
            if (fdsDataTable == null || fdsDataTable.Count == 0)
            {
                return null;
            }

            lock (fdsDataTable)
            {
                FdsCurveValue cv1 = fdsDataTable[0];

                // Check if the value is lower than the lowest frequency
                if (frequency < cv1.Frequency)
                {
                    // Below the lowest frequency, the first point's epsilon is held constant at
                    // the requested frequency. Above the highest, the point carries NaN values and
                    // no ParentCurve. Index 0 is taken as the lowest frequency; isSorted is not
                    // checked.
                    return returnNullOutsideValidRange ? null : new FdsCurveValue(frequency, cv1.Epsilon, FdsCurveValue.CurveValueType.Epsilon, CurvePointSource.Calculation) { ParentCurve = this };
                }
                else
                {
                    // Go through each curve point. Return the correct point if found, do a logarithmic interpolation if wanted frequency is in between those points.
                    foreach (FdsCurveValue cv2 in fdsDataTable)
                    {
                        if (cv2.Frequency == frequency)
                        {
                            // An exact match returns the stored point itself, not a copy.
                            return cv2;
                        }
                        else if (frequency > cv1.Frequency && frequency < cv2.Frequency)
                        {
                            FdsCurveValue cv = Interpolate(cv1, cv2, frequency, true);
                            cv.ValueSource = CurvePointSource.Calculation;
                            cv.ParentCurve = this;
                            return cv;
                        }
                        cv1 = cv2;
                    }

                    return returnNullOutsideValidRange ? null : new FdsCurveValue(frequency, double.NaN, double.NaN);
                }
            }
        }

        /// <summary>
        /// Performs an interpolation or an extrapolation to provide a new value for a frequency between or outside the current curve values.
        /// </summary>
        /// <param name="value1">The first curve value.</param>
        /// <param name="value2">The second curve value.</param>
        /// <param name="frequency">The frequency of the created curve value.</param>
        /// <param name="logarithmic">Determines if the calculation uses logarithmic interpolation.</param>
        /// <returns></returns>
        private FdsCurveValue Interpolate(FdsCurveValue value1, FdsCurveValue value2, double frequency, bool logarithmic)
        {
            FdsCurveValue newCurveValue = new FdsCurveValue();
            newCurveValue.Frequency = frequency;
            newCurveValue.ParentCurve = this;
            newCurveValue.ValueSource = CurvePointSource.Calculation;
            newCurveValue.ValueType = value2.ValueType;

            double deltaX, deltaY, deltaYImag, deltaX2, yOfx1, yOfx2;
            bool repeat = false;

            deltaX = Math.Log10(value2.Frequency) - Math.Log10(value1.Frequency);
            deltaX2 = Math.Log10(frequency) - Math.Log10(value1.Frequency);
            do
            {
                if (logarithmic)
                {
                    // Interpolates in log-log space. x is log10 of frequency, and y is log10 of
                    // the real part and of the negated imaginary part, which is expected to be
                    // negative. Between 1 Hz with real 4 and 100 Hz with real 1, the point at 10
                    // Hz gets 10^(0.602 - 0.301) = 2, the geometric mean.
                    deltaY = Math.Log10(value2.ComplexValue.Real) - Math.Log10(value1.ComplexValue.Real);
                    deltaYImag = Math.Log10(-value2.ComplexValue.Imag) - Math.Log10(-value1.ComplexValue.Imag);
                    yOfx1 = Math.Log10(value1.ComplexValue.Real);
                    yOfx2 = Math.Log10(-value1.ComplexValue.Imag);

                    // A negative real part or a positive imaginary part gives NaN here, so the
                    // loop runs once more in linear mode; the x axis stays logarithmic. A zero
                    // component yields -Infinity, not NaN, and stays on the logarithmic path.
                    if (double.IsNaN(deltaY) || double.IsNaN(deltaYImag) || double.IsNaN(yOfx1) || double.IsNaN(yOfx2))
                    {
                        repeat = true;
                        logarithmic = false;
                    }
                }
                else
                {
                    deltaY = value2.ComplexValue.Real - value1.ComplexValue.Real;
                    deltaYImag = value2.ComplexValue.Imag - value1.ComplexValue.Imag;
                    yOfx1 = value1.ComplexValue.Real;
                    yOfx2 = value1.ComplexValue.Imag;
                    repeat = false;
                }
            } while (repeat);

            // Perform interpolation
            double y = yOfx1 + deltaY / deltaX * deltaX2;
            double y2 = yOfx2 + deltaYImag / deltaX * deltaX2;

            // If logarithmic was used, reverse it...
            if (logarithmic)
            {
                // Undoes the logarithm and restores the negative sign of the imaginary part.
                newCurveValue.ComplexValue = new Complex(Math.Pow(10, y), -Math.Pow(10, y2));
            }
            else
            {
                newCurveValue.ComplexValue = new Complex(y, y2);
            }
            return newCurveValue;
        }

        /// <summary>
        /// Returns the point of the entire curve with the smallest difference to the given frequency.
        /// </summary>
        /// <param name="frequency">The frequency you want to search for in the curve.</param>
        /// <returns>The curve point with the smallest difference to the given frequency.</returns>
        public FdsCurveValue GetNearestPoint(double frequency)
        {
            // Min throws InvalidOperationException on an empty curve. Ties go to the first point
            // in table order.
            double minDiff = fdsDataTable.Select(p => Math.Abs(p.Frequency - frequency)).Min();
            return fdsDataTable.Where(p => Math.Abs(p.Frequency - frequency) == minDiff).FirstOrDefault();
        }

        public double GetTDSlope(double fromFrequency, double toFrequency)
        {
            double frequenceDiff = toFrequency - fromFrequency;
            // The slope is taken over the linear frequency difference. Equal frequencies give NaN,
            // and an empty curve throws.
            return (GetValueAtFrequency(toFrequency).TangentDelta - GetValueAtFrequency(fromFrequency).TangentDelta) / frequenceDiff;
        }

        public FdsCurve ReduceNumberOfResultPoints(int numberOfPoints, bool interpolate)
        {
            // A count equal to the curve size goes through the thinning path and copies every
            // point. numberOfPoints must be positive: zero throws DivideByZeroException in the
            // thinning path.
            if (numberOfPoints > this.Count)
            {
                return this.Clone() as FdsCurve;
            }

            // determine range of frequencies to interpolate to:
            List<double> frequencies = this.GetFrequencyList(false);


            if (interpolate)
            {
                Interval fr = new Interval(frequencies[0], frequencies[frequencies.Count - 1]);
                return this.FrequencyInterpolation(fr.ValueList(numberOfPoints, true));
            }
            else
            {
                // simply remove the correct number of values:
                int modulo = this.Count - (this.Count % numberOfPoints);
                int difference = modulo / numberOfPoints;
                int skipCount = this.Count - modulo;

                FdsCurve result = new FdsCurve();

                if (skipCount != 0)
                {
                    // All points are clones, so the originals keep their ParentCurve.
                    result.Add(this.fdsDataTable[0].Clone() as FdsCurveValue);
                }

                for (int i = skipCount / 2; i < this.Count && result.Count < numberOfPoints - (skipCount != 0 ? 1 : 0); i += difference)
                {
                    if (skipCount != 0 && i == 0)
                    {
                        continue;
                    }
                    result.Add(this.fdsDataTable[i].Clone() as FdsCurveValue);
                }

                if (skipCount != 0)
                {
                    result.Add(this.fdsDataTable[this.fdsDataTable.Count - 1].Clone() as FdsCurveValue);
                }

                return result;

            }

        }

        /// <summary>
        /// Returns a new FDS curve that was temperature corrected.
        /// </summary>
        /// <param name="deltaT">The temperature difference (new - old).</param>
        /// <param name="activationEnergy">The activation energy.</param>
        /// <returns>A temperature corrected FDS curve.</returns>
        public FdsCurve TemperatureCorrection(double deltaT, double activationEnergy)
        {
            FdsCurve newCurve = this.Clone<FdsCurve>();
            // Only frequencies are scaled, by exp(-(Ea / k) * deltaT); values stay unchanged.
            // Example: if (Ea / k) * deltaT is ln 2 ≈ 0.693, every frequency is halved.
            // activationEnergy must be in the units that DataModels.BoltzmannConstant uses.
            double c = Math.Exp(-(activationEnergy / DataModels.BoltzmannConstant) * deltaT);

            foreach (FdsCurveValue curveValue in newCurve.fdsDataTable)
            {
                curveValue.Frequency *= c;
            }
            return newCurve;
        }

        [DiranaTestable(DefaultParameters = new object[] { 0, 1 })]
        public FdsCurve Modify(double add, double multiply)
        {
            FdsCurve ret = this.Clone() as FdsCurve;
            for (int i = 0, n = this.Count; i < n; ++i)
            {
                // Values are read from this curve and written into the clone at the same index.
                ret[i].ComplexValue = this[i].ComplexValue * multiply + add;
            }
            return ret;
        }


        /// <summary>
        /// Sorts the curve points by frequency and behaves like the common list functions used for sorting. Sorts low frequencies first.
        /// </summary>
        /// <param name="highFrequenciesFirst">Determines whether to sort portrayed frequencies in ascending or descending order.</param>
        public void SortByFrequency(bool highFrequenciesFirst)
        {
            lock (fdsDataTable)
            {
                if (highFrequenciesFirst)
                {
                    // Descending order compares frequencies directly; ascending order relies on
                    // FdsCurveValue's own comparison.
                    fdsDataTable.Sort((cv1, cv2) => -Comparer<double>.Default.Compare(cv1.Frequency, cv2.Frequency));
                }
                else
                {
                    fdsDataTable.Sort();
                }
                isSorted = true;
            }
        }

        /// <summary>
        /// Sorts the curve points by frequency and behaves like the common list functions used for sorting. Sorts low frequencies first.
        /// </summary>
        public void SortByFrequency()
        {
            this.SortByFrequency(false);
        }

        public void ApplyAveragingFilter(double fromFrequency, double toFrequency, int smoothingValue)
        {
            if (fromFrequency > toFrequency)
            {
                SimpleMath.Swap(ref fromFrequency, ref toFrequency);
            }

            // Only increasing frequencies allowed
            if (!isSorted)
            {
                SortByFrequency();
            }

            List<FdsCurveValue> newPoints = fdsDataTable.Clone();
            // First and last indices inside the inclusive range on the ascending table.
            int from = fdsDataTable.FindIndex(cv => cv.Frequency >= fromFrequency);
            int to = fdsDataTable.FindLastIndex(cv => cv.Frequency <= toFrequency);
            IEnumerable<Complex> selection = fdsDataTable.Select(cv => cv.ComplexValue);
            for (int i = from; from >= 0 && i <= to; i++)
            {
                newPoints[i].ComplexValue = Averaging.Average(selection, i, smoothingValue, true);
            }
            fdsDataTable = newPoints;
        }

        /// <summary>
        /// Remove an arbitrary number of frequency points, if they are present inside this curve.
        /// </summary>
        public void RemoveFrequencyPoints(params double[] frequenciesToRemove)
        {
            fdsDataTable.RemoveAll(cv => frequenciesToRemove.Contains(cv.Frequency));
        }


        public void RemovePointsWithInvalidFrequencies(double[] validFrequencies, bool keepLastPoint, bool keepMeasuredPoints)
        {
            if(keepLastPoint)
            {
                // "Last" means the lowest frequency; an empty table throws here.
                double lastFrequency = this.fdsDataTable.Min(cv => cv.Frequency);
                fdsDataTable.RemoveAll(cv => cv.Frequency != lastFrequency && ((!cv.IsMeasured || !keepMeasuredPoints) && !validFrequencies.Contains(cv.Frequency)));
            }
            else
            {
                // A point is removed when its frequency is not in validFrequencies by exact match,
                // unless it is measured and keepMeasuredPoints is set.
                fdsDataTable.RemoveAll(cv => (!cv.IsMeasured || !keepMeasuredPoints) && !validFrequencies.Contains(cv.Frequency));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calculates the growth rate between two neighbouring curve values.
        /// </summary>
        /// <param name="cv1">The earlier frequency curve value.</param>
        /// <param name="cv2">The later frequency curve value.</param>
        /// <returns>The growth rate between the two curve values.</returns>
        double Growth(FdsCurveValue cv1, FdsCurveValue cv2)
        {
            // Ratio of the log-frequency step to the log tangent-delta step. Example: from 1 Hz to
            // 10 Hz with tangent delta falling from 1 to 0.1, the growth is 1 / -1 = -1. Equal
            // tangent deltas make it infinite, and a negative tangent delta makes it NaN.
            return (Math.Log10(cv2.Frequency) - Math.Log10(cv1.Frequency)) / (Math.Log10(cv2.TangentDelta) - Math.Log10(cv1.TangentDelta));
        }

        /// <summary>
        /// Check that unmeasured points at lower frequencies are never between originally calculated points. Change source to stable point if necessary.
        /// </summary>
        private void ValidateCurvePointSources()
        {
            // Descending frequency curve without a frequency overlap
            FdsCurveValue[] fdsPoints = fdsDataTable.OrderByDescending(cv => cv.Frequency).ToArray();
            // Only the higher point of each pair is ever changed. The sorted array shares the
            // point objects, so changes reach the table while the table's order stays as is.
            int numberOfPoints = fdsPoints.Length;

            // No overlap to repair (do not check i = 0, 'cause there is no higher frequency to change...)
            for (int i = 1; i < numberOfPoints; i++)
            {
                // If the frequency is lower than possible measurements and is flagged with higher-frequency measurement tag...
                if (fdsPoints[i].ValueSource == CurvePointSource.Measurement && fdsPoints[i - 1].ValueSource != CurvePointSource.Measurement)
                {
                    // ...since it will be overwritten by the 'real' points, there is no harm in changing it manually.
                    fdsPoints[i - 1].ValueSource = CurvePointSource.Measurement;
                }
                else if (fdsPoints[i].IsMeasured && fdsPoints[i - 1].IsCalculated)
                {
                    fdsPoints[i - 1].ValueSource = CurvePointSource.Measurement;
                }
                else if (fdsPoints[i].IsStable && !fdsPoints[i - 1].IsStable)
                {
                    // Only the two unstable calculation sources are upgraded, each to its stable
                    // counterpart; other sources stay.
                    switch (fdsPoints[i - 1].ValueSource)
                    {
                        case CurvePointSource.CalculationUnstableFiltered:
                            fdsPoints[i - 1].ValueSource = CurvePointSource.CalculationFiltered;
                            break;
                        case CurvePointSource.CalculationUnstable:
                            fdsPoints[i - 1].ValueSource = CurvePointSource.Calculation;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// If any curve values ever lost reference to their parent curve (due to creating copies, etc.), this will fix the problem.
        /// </summary>
        private void CorrectCurveValuesParents()
        {
            this.fdsDataTable.ForEach(cv => { cv.ParentCurve = this; });
        }

        /// <summary>
        /// Returns a list of curve values that match the given ValueSources. You can combine different sources. Each point that matches at least one of the required sources will be added to the output list.
        /// </summary>
        /// <param name="filter">A filter input, combined with |, e.g. CurvePointSource.Import | CurvePointSource.Calculation</param>
        /// <returns>A list of points found in the original.</returns>
        private List<FdsCurveValue> GetValuesFiltered(CurvePointSource filter)
        {
            if (filter == CurvePointSource.All)
            {
                // Returns the live internal list, so changes to it change the curve; every other
                // filter returns a new list.
                return fdsDataTable;
            }
            lock (fdsDataTable)
            {
                // Matches on any shared flag.
                return fdsDataTable.Where(cv => (cv.ValueSource & filter) > 0).ToList();
            }
        }

        #endregion

        #region IEnumerable<FdsCurveValue> Members

        /// <summary>
        /// Returns the enumerator of an iterator.
        /// </summary>
        /// <returns>An enumerator for the curve data.</returns>
        public IEnumerator<FdsCurveValue> GetEnumerator()
        {
            return fdsDataTable.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns the enumerator of an iterator.
        /// </summary>
        /// <returns>An enumerator for the curve data.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return fdsDataTable.GetEnumerator();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A copy of the current instance.</returns>
        public object Clone()
        {
            return this.Clone<FdsCurve>();
        }

        #endregion

        #region IDeserializationCallback Methods

        /// <summary>
        /// Re-links every point to this curve after loading, the same step ValidateData starts
        /// with.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            //Fix undefined/null values for the CurveValue.ParentCurve property
            CorrectCurveValuesParents();
        }

        #endregion

    }
}
