/*
 * Small numeric helpers, mostly extension methods on doubles and double sequences. The sequence
 * methods funnel into two Calculate iterators: one applies a function to each element and its
 * predecessor, the other pairs two sequences by index; CalculateDeltas and CalculateRatios only
 * choose the function. Both iterators are lazy, so nothing, not even their ToList copies, runs
 * until the result is enumerated. The rest covers clamping, range tests with optional inclusive
 * bounds, swapping, and small powers and roots.
 */
using System;
using System.Linq;
using System.Collections.Generic;
namespace SolbeLor.SpectanoEngine.Common.Calculation
{
    public static class SimpleMath
    {

        public static readonly Func<double, double, double> Delta = (value1, value2) => value1 - value2;

        public static readonly Func<double, double, double> Ratio = (value1, value2) => value1 / value2;


        #region Calculations between IEnumerable values

        /// <summary>
        /// Each result divides an element by the one before it, so n values give n - 1 ratios.
        /// </summary>
        /// <summary>
        /// The value limited to [min, max].
        /// </summary>
        public static int LimitTo( this int value, int min, int max )
        {
            // If min exceeds max the outer Max wins and min is returned; example: LimitTo(15, 0,
            // 10) gives 10.
            return Math.Max( min, Math.Min( max, value ) );
        }

        /// <summary>
        /// Each element is divided by its predecessor, so {2, 6, 24} gives {3, 4}; a zero
        /// predecessor yields infinity or NaN under double rules.
        /// </summary>
        public static IEnumerable<double> CalculateRatios( this IEnumerable<double> values )
        {
            return Calculate( values, ( d1, d2 ) => d1 / d2 );
        }

        public static IEnumerable<double> CalculateDeltas( this IEnumerable<double> values, bool absolute )
        {
            values.ToList();
            // Example with {1, 4, 2}: signed deltas are {3, -2}, absolute deltas {3, 2}.
            Func<double, double, double> func;
            if ( absolute )
                func = ( d1, d2 ) => Math.Abs( d1 - d2 );
            else
                func = ( d1, d2 ) => d1 - d2;
            return Calculate( values, func );
        }

        public static IEnumerable<double> CalculateDeltas( this IEnumerable<double> values )
        {
            return CalculateDeltas( values, false );
        }

        /// <summary>
        /// Eager array version with the same current-minus-previous order; fewer than two values
        /// give an empty array. Called as SimpleMath.CalculateDeltas(array) it wins over the
        /// IEnumerable overload, while extension syntax reaches the lazy one.
        /// </summary>
        public static double[] CalculateDeltas( double[] values )
        {
            var list = new List<double>();
            for ( int i = 1; i < values.Length; ++i )
                list.Add( values[i] - values[i - 1] );
            return list.ToArray();
        }

        #endregion



        #region Calculations between two sets of values

        public static IEnumerable<double> CalculateDeltas( this IEnumerable<double> values1, IEnumerable<double> values2 )
        {
            return CalculateDeltas( values1, values2, false );
        }

        /// <summary>
        /// Pairs elements by index and subtracts values2 from values1.
        /// </summary>
        public static IEnumerable<double> CalculateDeltas( this IEnumerable<double> values1, IEnumerable<double> values2, bool absolute )
        {
            if ( absolute )
                return Calculate( values1, values2, ( d1, d2 ) => Math.Abs( d1 - d2 ) );
            else
                return Calculate( values1, values2, ( d1, d2 ) => d1 - d2 );
        }

        public static IEnumerable<double> CalculateRatios( this IEnumerable<double> values1, IEnumerable<double> values2 )
        {
            return Calculate( values1, values2, ( d1, d2 ) => d1 / d2 );
        }

        public static IEnumerable<double> Calculate( this IEnumerable<double> values1, IEnumerable<double> values2, Func<double, double, double> function )
        {
            // Both inputs are copied once, on first enumeration, so the loop reads stable lists.
            var list1 = values1.ToList();
            var list2 = values2.ToList();

            // Extra elements of the longer sequence are ignored: {5, 7, 9} minus {1, 2} gives {4,
            // 5}.
            int maxIndex = Math.Min( list1.Count, list2.Count );

            for ( int i = 0; i < maxIndex; i++ )
            {
                yield return function( list1[i], list2[i] );
            }
            yield break;
        }

        #endregion


        public static IEnumerable<double> Calculate( this IEnumerable<double> values, Func<double, double, double> function )
        {
            var valuesList = values.ToList();
            int count = valuesList.Count;

            // The function gets the current element first and its predecessor second, so n values
            // give n - 1 results and zero or one value gives none.
            for ( int i = 1; i < count; ++i )
                yield return function( valuesList[i], valuesList[i - 1] );
            yield break;
        }


        #region Helper functions

        public static void Swap<T>( ref T v1, ref T v2 )
        {
            T temp = v2;
            v2 = v1;
            v1 = temp;
        }

        /// <summary>
        /// LINQ Max and Min over an empty array throw for value types and return null for reference
        /// types.
        /// </summary>
        public static T Max<T>( params T[] values )
        {
            return values.Max();
        }

        public static T Min<T>( params T[] values )
        {
            return values.Min();
        }
        #endregion

        #region Equality for doubles with "lambda" value

        public static bool IsBetween( this double value, double lowerBoundary, double upperBoundary )
        {
            return IsBetween( value, lowerBoundary, upperBoundary, false, false );
        }

        public static bool IsBetween( this double value, double lowerBoundary, double upperBoundary, bool includingLower, bool includingUpper )
        {
            // Reversed bounds are swapped, so 5.IsBetween(10, 0) is true.
            if ( upperBoundary < lowerBoundary )
                Swap( ref lowerBoundary, ref upperBoundary );

            // Bounds are exclusive by default, so 10.IsBetween(0, 10) is false unless
            // includingUpper is set; NaN fails every comparison and is never between.
            bool con01 = value > lowerBoundary && value < upperBoundary;
            bool con2 = ( includingLower && value == lowerBoundary ) || ( includingUpper && value == upperBoundary );

            return con01 || con2;
        }

        #endregion

        #region ComparableComparisons

        /// <summary>
        /// The value is clamped when CompareTo returns exactly -1 against min or exactly 1 against
        /// max; the min test runs first, so it wins when min lies above max.
        /// </summary>
        public static T LimitTo<T>( T value, T min, T max ) where T : IComparable
        {
            int cmin = value.CompareTo( min );
            int cmax = value.CompareTo( max );

            if ( cmin == -1 )
                return min;
            else if ( cmax == 1 )
                return max;
            return value;
        }
        #endregion


        #region Some common functions

        public static double Cube( this double x )
        {
            return x * x * x;
        }
        public static double Square( this double x )
        {
            return x * x;
        }

        /// <summary>
        /// Cube root via exp(ln x / 3); negative input is mirrored because Log of a negative is
        /// NaN, so -8 gives -2.
        /// </summary>
        public static double Sqrt3( this double x )
        {
            // see also http://docs.sun.com/source/819-3706/ncg_lib.html#pgfId-1009342
            if ( x > 0 )
                return Math.Exp( Math.Log( x ) / 3 );
            if ( x < 0 )
                return -Math.Exp( Math.Log( -x ) / 3 );
            // NaN also fails both tests above and returns 0.
            return 0; // x = 0
        }
        #endregion
    }
}
