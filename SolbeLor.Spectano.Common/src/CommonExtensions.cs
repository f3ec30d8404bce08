/*
 * Provides small helpers for linear interpolation, null-propagating access, membership tests and
 * title-casing.
 */
using System;
using System.Globalization;
using SolbeLor.Spectano.ResourceLibrary;

namespace SolbeLor.Spectano.Common
{
    public static class CommonExtensions
    {
        /// <summary>
        /// Returns the straight-line value through (x0, y0) and (x1, y1) at x, also outside that
        /// span. For example, x 2 between (1, 5) and (3, 9) gives 7. Equal x values are allowed
        /// only with equal y values, which return y0.
        /// </summary>
        public static double Interpolate(this double x, double x0, double x1, double y0, double y1)
        {
            if (x0.Equals(x1))
            {
                if (y0.Equals(y1))
                    return y0;
                throw new ArgumentException(Exceptions.InterplationEqualXValuesRequireEqualYValues);
            }

            return y0 + (y1 - y0) / (x1 - x0) * (x - x0);
        }

        /// <summary>
        /// A null target returns default(TResult) and never calls getValue.
        /// </summary>
        public static TResult IfNotNull<T, TResult>(this T target, Func<T, TResult> getValue)
            where T : class
            => target == null ? default : getValue(target);

        /// <summary>
        /// True when the value equals one of the given values.
        /// </summary>
        public static bool IsOneOf<T>(this T value, params T[] values)
        {
            return Array.IndexOf(values, value) >= 0;
        }

        public static string ConvertToDisplayName(this string parameter)
        {
            return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(parameter);
        }
    }
}
