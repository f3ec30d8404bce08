/*
 * Stores FDS results in a SortedList keyed by frequency, so each frequency holds one result and
 * values come out in ascending frequency order. AddResult and ClearResults change the list under
 * lockObject, and every array property builds a new array from the stored results under the same
 * lock.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    internal class ResultValueHolder
    {
        private readonly object lockObject = new object();
        internal SortedList<double, BaseFdsResult> FdsResultValues { get; }

        public ResultValueHolder()
        {
            FdsResultValues = new SortedList<double, BaseFdsResult>();
        }

        public void ClearResults()
        {
            lock (lockObject)
            {
                FdsResultValues.Clear();
            }
        }

        public void AddResult(BaseFdsResult fdsResult)
        {
            lock (lockObject)
            {
                // A repeated frequency replaces the earlier result, so the last result added for a
                // frequency wins.
                if (FdsResultValues.ContainsKey(fdsResult.Frequency))
                    FdsResultValues[fdsResult.Frequency] = fdsResult;
                else
                    FdsResultValues.Add(fdsResult.Frequency, fdsResult);
            }
        }

        /// <summary>
        /// Each read copies the keys into a new array, so callers get a snapshot that later
        /// additions do not change.
        /// </summary>
        public double[] Frequency => GetFrequency();

        public Complex[] ComplexCapacitance => GetValue(v => v.ComplexCapacitance);

        public double[] Omega => GetValue(v => v.Omega);

        public double[] TangentDelta => GetValue(v => v.TangentDelta);

        public Complex[] Impedance => GetValue(v => v.Impedance);

        public Complex[] Admittance => GetValue(v => v.Admittance);

        public Complex[] EpsilonRelative => GetValue(v => v.Epsilon);

        public double[] PowerFactor => GetValue(v => v.PowerFactor);

        public double[] SerialResistance => GetValue(v => v.SerialResistance);

        public double[] SerialCapacitance => GetValue(v => v.SerialCapacitance);

        public double[] ParallelResistance => GetValue(v => v.ParallelResistance);

        public double[] ParallelCapacitance => GetValue(v => v.ParallelCapacitance);
        private double[] GetFrequency()
        {
            lock (lockObject)
            {
                return FdsResultValues.Keys.ToArray();
            }
        }

        /// <summary>
        /// Projects each stored result through getterFunction into a new array in ascending
        /// frequency order, so arrays from different properties line up with Frequency index by
        /// index.
        /// </summary>
        private T[] GetValue<T>(Func<BaseFdsResult, T> getterFunction)
        {
            if (FdsResultValues == null)
                return new T[0];

            lock (lockObject)
            {
                var result = new T[FdsResultValues.Count];
                int i = 0;
                foreach (var value in FdsResultValues)
                {
                    result[i++] = getterFunction.Invoke(value.Value);
                }
                return result;
            }
        }
    }
}
