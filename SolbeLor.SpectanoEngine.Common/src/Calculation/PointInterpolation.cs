/*
 * Resamples a table of x positions, each with one or more y series, onto an evenly stepped grid,
 * filling gaps from the two neighbouring samples via Averaging.WeightedAverage. Every constructor
 * copies its input into xValues and a parallel yValues array and sorts both together by x, which
 * the binary search relies on. GetInterpolatedValues steps across the x range, linearly or in
 * log10 space, and asks GetInterpolatedValue for each point; GetInterpolatedPoints keeps only the
 * first series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
namespace SolbeLor.SpectanoEngine.Common.Calculation
{
    public class PointInterpolation
    {
        double[] xValues;
        /// <summary>
        /// yValues[i] holds every series value at xValues[i]; after construction the two arrays
        /// stay aligned by index.
        /// </summary>
        double[][] yValues;

        public PointInterpolation( Dictionary<double, double> inputValues )
        {
            // Dictionary Keys and Values enumerate in the same order, so index i pairs each key
            // with its own value before sorting.
            xValues = new List<double>( inputValues.Keys ).ToArray();
            yValues = new double[inputValues.Count][];
            int i = 0;
            foreach ( var value in inputValues.Values )
                yValues[i++] = new[] { value };
            // Array.Sort with a keys array reorders yValues in step with xValues.
            Array.Sort( xValues, yValues );
        }
        public PointInterpolation( Point[] inputValues )
        {
            int length = inputValues.Length;
            xValues = new double[length];
            yValues = new double[length][];
            for ( int i = 0; i < length; i++ )
            {
                xValues[i] = inputValues[i].X;
                yValues[i] = new[] { ( double )inputValues[i].Y };
            }
            Array.Sort( xValues, yValues );
        }
        public PointInterpolation( PointF[] inputValues )
        {
            int length = inputValues.Length;
            xValues = new double[length];
            yValues = new double[length][];

            for ( int i = 0; i < length; i++ )
            {
                xValues[i] = inputValues[i].X;
                yValues[i] = new double[] { inputValues[i].Y };
            }
            Array.Sort( xValues, yValues );
        }
        public PointInterpolation( double[] xValues, params double[][] yValuesArrays )
        {
            // Cloned so the sort below does not reorder the caller's array.
            this.xValues = xValues.Clone() as double[];
            yValues = new double[xValues.Length][];
            int valueArrays = yValuesArrays.Length;

            // Transposes the input: yValuesArrays[i][n] becomes yValues[n][i], so each series
            // needs at least as many entries as xValues.
            for ( int n = 0; n < this.xValues.Length;n++ )
            {
                yValues[n] = new double[valueArrays];
                for ( int i = 0; i < valueArrays; i++ )
                {
                    yValues[n][i] = yValuesArrays[i][n];
                }
            }
            Array.Sort( this.xValues, yValues );
        }
        public PointF[] GetInterpolatedPoints( int totalNumberOfPoints, bool log )
        {
            var interpolated = GetInterpolatedValues( totalNumberOfPoints, log );
            var list = new List<PointF>( interpolated.Count );
            foreach ( var pair in interpolated )
            {
                list.Add( new PointF( ( float )pair.Key, ( float )pair.Value[0] ) );
            }

            return list.ToArray();
        }
        public Dictionary<double, double[]> GetInterpolatedValues( int totalNumberOfPoints, bool log )
        {
            var result = new Dictionary<double, double[]>();
            double min, max;

            // Empty input fails here on xValues[0]; with log, every x must be positive or Log10
            // gives NaN or negative infinity.
            if ( log )
            {
                min = Math.Log10( xValues[0] );
                max = Math.Log10( xValues[xValues.Length - 1] );
            }
            else
            {
                min = xValues[0];
                max = xValues[xValues.Length - 1];
            }
            // Example: x from 0 to 10 with 4 points gives delta 2.5 and visits 0, 2.5, 5, 7.5 and
            // 10, so up to totalNumberOfPoints + 1 entries.
            double delta = ( max - min ) / totalNumberOfPoints;
            int valuesExpected = yValues[0].Length;

            // Interpolation of a list of values
            for ( double x = min; x <= max; x += delta )
            {
                var xVal = log ? Math.Pow( 10, x ) : x; 
                result.Add( xVal, GetInterpolatedValue( xVal, log ) );
                // When all x are equal delta is 0, and without this break x would never advance.
                if ( delta == 0 )
                    break;
            }

            // Pre-calculation wouldn't have added the last element to the result
            if ( !result.ContainsKey( xValues[xValues.Length - 1] ) )
            {
                // Rounding in x += delta, or in the Log10 and Pow round trip, can end the loop
                // just short of the last x; that sample is then added with its stored values.
                var lastValue = new double[valuesExpected];
                for ( int n = 0; n < valuesExpected; n++ )
                    lastValue[n] = yValues[yValues.Length - 1][n];
                result.Add( xValues[xValues.Length - 1], lastValue );
            }

            return result;
        }
        double[] GetInterpolatedValue( double x, bool log )
        {
            // An exact hit returns the stored array itself, not a copy; when x is absent,
            // BinarySearch returns the bitwise complement of the next larger element's index.
            int i = Array.BinarySearch( xValues, x );
            // In case the value of x is found in the arrays, simply return the respective value
            if ( i >= 0 )
                return yValues[i];

            // Otherwise calculate the values between adjussent values
            // This part calculates interpolation between valueArray[i-1] and valueArray[i]
            int i2, i1;
            // Math.Abs(i) equals that index plus one, so i2 is the next larger sample and i1 the
            // one before it. Example: xValues {0, 10, 20} and x = 15 give i = -3, i2 = 2, i1 = 1;
            // beyond either end both indices clamp to the same end sample.
            i2 = Math.Min( xValues.Length - 1, Math.Abs( i ) - 1 );
            i1 = Math.Max( 0, Math.Abs( i ) - 2 );

            double x2, x1;
            x2 = xValues[i2];
            x1 = xValues[i1];

            int valuesExpected = yValues[i2].Length;

            double[] values = new double[valuesExpected];

            for ( int n = 0; n < valuesExpected; n++ )
            {
                var y2 = yValues[i2][n];
                var y1 = yValues[i1][n];

                values[n] = Averaging.WeightedAverage( x1, y1, x2, y2, x, log );
            }
            return values;
        }
    }
}
