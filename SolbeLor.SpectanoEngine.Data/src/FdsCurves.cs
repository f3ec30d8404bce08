/*
 * Keeps dielectric frequency-response curves keyed by each curve's identification key, and fills
 * gaps by interpolating between stored curves. MoistureInterpolation and TemperatureInterpolation
 * build new curves with InterpolatedCurve and write them back into the dictionary, replacing any
 * entry with the same key. CalculatedCurve clamps a temperature and moisture, finds the matching
 * stored curve and derives a new permittivity curve from it. CalculateError scores how far one
 * curve is from another. FindCurves is the shared lookup behind all of these.
 */
using System;
using System.Collections.Generic;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Types;

namespace SolbeLor.SpectanoEngine.Data
{
    public class FdsCurves : Dictionary<string, FdsCurve>, ICloneable
    {
        #region Methods

        /// <summary>
        /// For each neighbouring pair of curves at this temperature, ordered by moisture, adds
        /// numberOfInterpolations - 1 curves between them. With 4 the weights are 0.25, 0.5 and
        /// 0.75.
        /// </summary>
        public void MoistureInterpolation(double temperature, short numberOfInterpolations)
        {
            var curvesToInterpolate = FindCurves(temperature, -1, false);
            if (curvesToInterpolate.Count == 0)
                return;

            // SortCurvesByMoisture reads list[0], so it relies on the empty check above.
            SortCurvesByMoisture(ref curvesToInterpolate);

            for (short i = 1; i < curvesToInterpolate.Count; i++)
                foreach (var curve in LinearInterpolation(curvesToInterpolate[(i - 1)], curvesToInterpolate[i], numberOfInterpolations))
                {
                    string key = curve.GetIdentificationKey();
                    if (ContainsKey(key))
                        Remove(key);

                    Add(key, curve);
                }
        }

        #endregion

        #region Accessing of curves

        public FdsCurve this[int index]
        {
            // Counts through Values in the dictionary's enumeration order and returns null when
            // index is negative or past the end.
            get
            {
                var i = 0;
                foreach (FdsCurve value in this.Values)
                {
                    if (index == i)
                        return value;
                    i++;
                }
                return null;
            }
        }

        public FdsCurve this[double moisture, double temperature]
        {
            get
            {
                // Compares exact doubles without the rounding that FindCurves applies.
                foreach (FdsCurve curve in Values)
                    if (curve.Temperature == temperature && curve.Moisture == moisture)
                        return curve;
                return null;
            }
        }
        #endregion

        #region Temperature Interpolation

        /// <summary>
        /// When curves already exist at this temperature they are returned unchanged and re-added
        /// under their own keys, which leaves the dictionary as it was.
        /// </summary>
        public void TemperatureInterpolation(double temperature)
        {
            foreach (var curve in GetCurvesForTemperature(temperature))
            {
                string key = curve.GetIdentificationKey();
                if (ContainsKey(key))
                    Remove(key);

                Add(key, curve);
            }
        }

        public List<FdsCurve> GetCurvesForTemperature(double temperature)
        {
            var curves = FindCurves(temperature, -1, false);

            if (curves.Count > 0)
                return curves;

            // Both bounds stay 0 when no pair of reference temperatures strictly brackets the
            // requested one, and an empty list is returned.
            double adjacentLowerTemperature = 0, adjacentHigherTemperature = 0;

            var sortedListOfTemperatures = GetListOfTemperatures(true);
            for (var index = 1; index < sortedListOfTemperatures.Count; index++)
                if (temperature > sortedListOfTemperatures[index - 1] && temperature < sortedListOfTemperatures[index])
                {
                    adjacentLowerTemperature = sortedListOfTemperatures[index - 1];
                    adjacentHigherTemperature = sortedListOfTemperatures[index];
                    break;
                }

            if (adjacentLowerTemperature == 0 || adjacentHigherTemperature == 0)
                return curves;

            // Steps through whole-number moistures. Both bounding temperatures need a reference
            // curve at each of them, or the [0] index throws ArgumentOutOfRangeException. The
            // weight is linear in temperature: between 20 and 30, a request for 25 gives 0.5.
            for (var m = (int)ReferenceCurves.MoistureMin; m <= ReferenceCurves.MoistureMax; m++)
                curves.Add(InterpolatedCurve(
                    FindCurves(adjacentLowerTemperature, m, true)[0],
                    FindCurves(adjacentHigherTemperature, m, true)[0],
                    (temperature - adjacentLowerTemperature)/(adjacentHigherTemperature - adjacentLowerTemperature)));

            return curves;
        }
        #endregion

        #region Helpers (Temperature)
        public List<double> GetListOfTemperatures()
        {
            return GetListOfTemperatures(false);
        }

        public List<double> GetListOfTemperatures(bool onlyReferenceCurves)
        {
            var returnList = new List<double>();

            foreach (var curve in Values)
            {
                // A temperature of -1 is left out of the list, and each temperature appears only
                // once.
                if (curve.Temperature != -1 && !returnList.Contains(curve.Temperature))
                    if (!onlyReferenceCurves || (curve.IsReferenceCurve))
                        returnList.Add(curve.Temperature);
                returnList.Sort();
            }
            return returnList;
        }
        #endregion

        #region Calculations
        public FdsCurve CalculatedCurve(double temperature, double moisture, double spacers, double barriers, double oilConductivity, double permittivity)
        {
            return CalculatedCurve(temperature, moisture, spacers, barriers, oilConductivity, null, permittivity);        
        }

        public FdsCurve CalculatedCurve(double temperature, double moisture, double spacers, double barriers, double oilConductivity, Interval frequencyRange, double permittivity)
        {
            FdsCurve newCurve = new FdsCurve();

            // Clamping first means the lookup below only ever asks for a point inside the
            // reference range.
            moisture = Math.Max(Math.Min(moisture, ReferenceCurves.MoistureMax), ReferenceCurves.MoistureMin);
            temperature = Math.Max(Math.Min(temperature, ReferenceCurves.TemperatureMax), ReferenceCurves.TemperatureMin);

            FdsCurve referenceCurve;
            try
            {
                // An empty match list makes [0] throw, and the catch turns that into an empty
                // curve.
                referenceCurve = FindCurves(temperature, moisture, false)[0];
            }
            catch(ArgumentOutOfRangeException)
            {
                return newCurve;
            }

            foreach (var c in referenceCurve)
            {
                if (frequencyRange == null || frequencyRange.Includes(c.Frequency))
                {
                    // The oil's complex permittivity uses permittivity as the real part and a loss
                    // term -σ/(ε0·ω) that grows as frequency falls.
                    var epsOil = new Complex(permittivity, -oilConductivity / (DataModels.Epsilon0 * c.Omega));
                    var epsSerie = (1 - barriers) / c.Epsilon;
                    var epsBarriers = barriers / c.Epsilon;
                    var epsLayers = (1 - barriers) / epsOil;

                    // A fraction spacers of the result is a branch where both parts use the
                    // reference permittivity; the rest is a branch where the non-barrier part is
                    // oil. Because the two fractions in the first branch add to 1, that branch
                    // reduces to c.Epsilon itself.
                    var epsilonCalculated = spacers/(epsSerie + epsBarriers) + (1 - spacers)/(epsLayers + epsBarriers);

                    newCurve.Add(new FdsCurveValue(c.Frequency, epsilonCalculated, FdsCurveValue.CurveValueType.Epsilon, CurvePointSource.Calculation));
                }
            }

            return newCurve;                    
        }

        public static double CalculateError(FdsCurve c1, FdsCurve c2)
        {
            return CalculateError(c1, c2, 1, null);
        }


        /// <summary>
        /// Returns the mean of squared log10 tan-delta differences. Points of c1 are taken by index
        /// up to the shorter count, and each is looked up in c2 at the same frequency. Example:
        /// 0.01 against 0.1 gives (−2 − (−1))² = 1, which becomes 3 inside the interval when
        /// weightFactor is 3.
        /// </summary>
        public static double CalculateError(FdsCurve c1, FdsCurve c2, double weightFactor, Interval importantFrequencyInterval)
        {
            var returnValue = 0.0;
            var maxError = 0.0;
            var iterations = 0;

            // With no usable interval the weighting is turned off, so the Includes call below is
            // never reached with a null interval.
            if ((importantFrequencyInterval == null) || (importantFrequencyInterval.SizeOfInterval == 0))
                weightFactor = 1;

            for (int i = 0, limit = Math.Min(c1.Count, c2.Count); i < limit; i++)
            {
                FdsCurveValue curveValue = c1[i];
                FdsCurveValue valueInSimulatedCurve = c2.GetValueAtFrequency(curveValue.Frequency);

                var error = Math.Log10(curveValue.TangentDelta) - Math.Log10(valueInSimulatedCurve.TangentDelta);
                error = error*error;

                if ((weightFactor > 1) && (importantFrequencyInterval.Includes(curveValue.Frequency)))
                    error = error*weightFactor;

                // NaN differences, for instance from non-positive tan-delta values, are left out
                // of both the sum and the count.
                if (!double.IsNaN(error))
                {
                    if (error > maxError)
                        maxError = error;

                    returnValue += error;
                    iterations++;
                }
            }
            return returnValue/iterations;
        }
        #endregion

        #region Find

        /// <summary>
        /// Rounds temperature to one decimal and moisture to three before comparing, so a
        /// near-equal request still matches a stored curve. A NaN temperature or a negative
        /// moisture acts as a wildcard.
        /// </summary>
        private List<FdsCurve> FindCurves(double temperature, double moisture, bool onlyReferenceCurves)
        {
            var returnList = new List<FdsCurve>();

            temperature = Math.Round(temperature, 1);
            moisture = Math.Round(moisture, 3);

            foreach (var curve in Values)
                if (double.IsNaN(temperature) || (temperature == curve.Temperature))
                    if ((moisture < 0) || (moisture == curve.Moisture))
                        if (!onlyReferenceCurves || curve.IsReferenceCurve)
                            returnList.Add(curve);
            return returnList;
        }
        #endregion
        #region Math
        /// <summary>
        /// Insertion sort that builds a new list and assigns it through ref. Because the comparison
        /// is strict, curves with equal moisture keep their original order.
        /// </summary>
        private static void SortCurvesByMoisture(ref List<FdsCurve> list)
        {
            var newList = new List<FdsCurve> { list[0] };
            for (var i = 1; i < list.Count; i++)
            {
                var j = 0;
                for (; j < newList.Count; j++)
                    if (list[i].Moisture < newList[j].Moisture)
                    {
                        newList.Insert(j, list[i]);
                        break;
                    }

                if (j == newList.Count)
                    newList.Add(list[i]);
            }

            list = newList;
        }

        /// <summary>
        /// Weight 0 reproduces c1 and weight 1 reproduces c2. Moisture and temperature are rounded
        /// to one decimal, and the result is marked as a non-reference curve.
        /// </summary>
        private static FdsCurve InterpolatedCurve(FdsCurve c1, FdsCurve c2, double weight)
        {
            var newCurve = new FdsCurve
            {
                Moisture = Math.Round(Averaging.WeightedAverage(c1.Moisture, c2.Moisture, weight), 1),
                Temperature = Math.Round(Averaging.WeightedAverage(c1.Temperature, c2.Temperature, weight), 1),
                IsReferenceCurve = false
            };

            // Points are paired by position, not by frequency, so both curves are expected to
            // share one frequency grid.
            for (short i = 0; i < c1.Count; i++)
            {//c1.Count should be the same as c2.Count
                var newValue = new FdsCurveValue
                {
                    Frequency = Averaging.WeightedAverage(c1[i].Frequency, c2[i].Frequency, weight),
                    Epsilon1 = Averaging.WeightedAverage(c1[i].Epsilon1, c2[i].Epsilon1, weight, true),
                    Epsilon2 = Averaging.WeightedAverage(c1[i].Epsilon2, c2[i].Epsilon2, weight, true),
                    ValueSource = CurvePointSource.Calculation
                };
                newCurve.Add(newValue);
            }

            return newCurve;
        }

        private static List<FdsCurve> LinearInterpolation(FdsCurve c1, FdsCurve c2, short totalNumberOfCurves)
        {
            var returnList = new List<FdsCurve>();
            // The endpoints are skipped: weights run from 1/n to (n−1)/n, so the two source curves
            // are never duplicated.
            for (short i = 1; i < totalNumberOfCurves; i++)
                returnList.Add(InterpolatedCurve(c1, c2, (i / (double)totalNumberOfCurves)));
            return returnList;
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// The new dictionary holds the same FdsCurve instances under the same keys, so changing a
        /// curve through either dictionary changes it in both.
        /// </summary>
        public object Clone()
        {
            var newCurves = new FdsCurves();
            foreach (var key in Keys)
                newCurves.Add(key, this[key]);
            return newCurves;
        }
        #endregion
    }
}
