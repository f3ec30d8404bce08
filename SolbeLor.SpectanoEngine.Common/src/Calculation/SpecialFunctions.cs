/*
 * Approximates the natural log of the gamma function with a fixed six-term series, derives Gamma
 * by exponentiating it, and keeps a growing cache of factorials.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Common.Calculation
{
    public static class SpecialFunctions
    {
        public static double GammaLn( double v )
        {
            double[] p = { 76.18009172947146, -86.50532032941678, 24.01409824083091, -1.231739572450155, 0.001208650973866179, -5.395239384953e-06 };

            double w = v;
            double x = v + 5.5;
            x -= ( v + 0.5 ) * Math.Log( x );
            double y = 1.000000000190015;

            for ( int i = 0; i < p.Length; i++ )
            {
                // w is pre-incremented, so term i divides by v + i + 1.
                y += p[i] / ++w;
            }

            return -x + Math.Log( 2.5066282746310007 * y / v );
        }

        public static double Gamma( double v )
        {
            return Math.Exp( GammaLn( v ) );
        }

        static List<double> factorialNumbers = new List<double>( new[] { 1.0, 1.0, 2.0, 6.0, 24.0, 120.0 } );

        public static double Factorial( int v )
        {
            if ( v < 0 )
                throw new ArgumentOutOfRangeException();
            // The recursive call fills every lower entry first, so Count equals v when this Add
            // runs and the value lands at index v; e.g. Factorial(7) from the six seeded entries
            // appends 720, then 5040. Past 170 the product overflows to infinity.
            if ( factorialNumbers.Count < ( v + 1 ) )
                factorialNumbers.Add( v * Factorial( v - 1 ) );
            return factorialNumbers[v];
        }
    }
}
