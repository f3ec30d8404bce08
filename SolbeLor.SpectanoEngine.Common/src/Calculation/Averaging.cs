using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Types;

namespace SolbeLor.SpectanoEngine.Common.Calculation
{
    /// <summary>
    /// Interpolation between two points and moving averages.
    /// </summary>
    public static class Averaging
    {
        /// <summary>
        /// Value between a and b, where weight 0 gives a and 1 gives b. With
        /// <paramref name="logarithmic"/> the values are interpolated on a log scale (both must be
        /// positive), e.g. 1 and 100 at weight 0.5 give 10.
        /// </summary>
        public static double WeightedAverage(double a, double b, double weight, bool logarithmic = false)
        {
            if (logarithmic)
            {
                return Math.Exp(Math.Log(a) * (1.0 - weight) + Math.Log(b) * weight);
            }
            return a + (b - a) * weight;
        }

        /// <summary>
        /// The y at x on the line through (x1, y1) and (x2, y2). With <paramref name="logarithmicX"/>
        /// the x axis is logarithmic. Equal x1 and x2 give y1.
        /// </summary>
        public static double WeightedAverage(double x1, double y1, double x2, double y2, double x, bool logarithmicX = false)
        {
            if (x1 == x2)
            {
                return y1;
            }
            double weight = logarithmicX
                ? (Math.Log10(x) - Math.Log10(x1)) / (Math.Log10(x2) - Math.Log10(x1))
                : (x - x1) / (x2 - x1);
            return WeightedAverage(y1, y2, weight);
        }

        public static double Average(double[] values)
        {
            return values.Length == 0 ? double.NaN : values.Average();
        }

        /// <summary>
        /// Mean of <paramref name="count"/> values from <paramref name="index"/> on, or, when
        /// <paramref name="centered"/>, of the values within ±count around index. The window is
        /// cut at the array's ends; a window of no values gives values[index].
        /// </summary>
        public static double Average(double[] values, int index, int count, bool centered = false)
        {
            GetWindow(values.Length, index, count, centered, out int from, out int to);
            if (to < from)
            {
                return values[Math.Max(0, Math.Min(values.Length - 1, index))];
            }
            double sum = 0.0;
            for (int i = from; i <= to; i++)
            {
                sum += values[i];
            }
            return sum / (to - from + 1);
        }

        /// <summary>
        /// The complex counterpart of <see cref="Average(double[], int, int, bool)"/>.
        /// </summary>
        public static Complex Average(IEnumerable<Complex> values, int index, int count, bool centered = false)
        {
            Complex[] array = values.ToArray();
            GetWindow(array.Length, index, count, centered, out int from, out int to);
            if (to < from)
            {
                return array[Math.Max(0, Math.Min(array.Length - 1, index))];
            }
            double real = 0.0, imag = 0.0;
            for (int i = from; i <= to; i++)
            {
                real += array[i].Real;
                imag += array[i].Imag;
            }
            int n = to - from + 1;
            return new Complex(real / n, imag / n);
        }

        private static void GetWindow(int length, int index, int count, bool centered, out int from, out int to)
        {
            from = centered ? index - count : index;
            to = centered ? index + count : index + count - 1;
            from = Math.Max(0, from);
            to = Math.Min(length - 1, to);
        }
    }
}
