using System;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common.Conversion;
using System.Text.RegularExpressions;
using System.Globalization;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    /// <summary>
    /// Structure that represents a complex number as double pair
    /// </summary>
    [Serializable]
    [DataContract]
    public struct Complex
    {
        public enum Part
        {
            Real,
            Imag
        }
        public enum ImaginaryUnitChar
        {
            i, j
        }
        public enum ImaginaryUnitPosition
        {
            before, after
        }
        /// <summary>
        /// Imaginary unit
        /// </summary>
        public static readonly Complex ImaginaryUnit = new Complex( 0, 1 );
        /// <summary>
        /// Complex is a value type, so copies are independent and the default instance is 0+0i.
        /// </summary>
        private double real;
        private double imag;
        private const string format = "{0} {1}{2}{3}{4}";
        /// <summary>
        /// Group 1 is the real part and group 4 is the signed imaginary part, which may carry the
        /// imaginary unit between the sign and the digits. The imaginary sign is
        /// required, so a plain real number does not match. The pattern is not anchored, so a match
        /// may cover only part of the input.
        /// </summary>
        public const string ComplexNumberPattern =
            @"([+-]?[0-9]+(.[0-9]+)?([eE][+-]?[0-9]+)?) ?([-+][ij]?[0-9]+(.[0-9]+)?([eE][+-]?[0-9]+)?)[ij]?";

        public Complex( double real, double imag )
        {
            this.real = real;
            this.imag = imag;
        }
        public Complex( string numberAsString )
        {
            // A null string throws NullReferenceException from Replace.
            Regex expression = new Regex( ComplexNumberPattern );
            // Replace spaces in the string to allow e.g. 1 + 1i.
            Match match = expression.Match( numberAsString.Replace(" ", "") );
            if( match.Success )
            {
                real = TypeConversionExtensions.ToDouble( match.Groups[1].Value, true );
                imag = TypeConversionExtensions.ToDouble( match.Groups[4].Value.Replace( "i", "" ).Replace( "j", "" ), true  );
            }
            // Handle the creation of an invalid/undefined complex number
            else if( numberAsString.Contains( "n. def." ) || numberAsString.Contains( "NaN" ) )
            {
                // This branch is reached only when the pattern fails. It lets ToString output with
                // NaN parts, "NaN -NaNi", be read back in.
                real = Double.NaN;
                imag = Double.NaN;
            }
            else
            {
                throw new ArgumentException( "The string \"" + numberAsString + "\" does not represent a complex number." );
            }
        }
        /// <summary>
        /// Indexer for accessing real or imaginary part of the Complex number.
        /// </summary>
        public double this[Part part]
        {
            get
            {
                // Any Part other than Real selects the imaginary part.
                return part == Part.Real ? real : imag;
            }
            set
            {
                if( part == Part.Real )
                {
                    real = value;
                }
                else
                {
                    imag = value;
                }
            }
        }
        /// <summary>
        /// Returns absolute (magnitude) value of this complex number.
        /// </summary>
        /// <returns>Returns absolute (magnitude) value of this complex number.</returns>
        public double Abs()
        {
            return Math.Sqrt( real * real + imag * imag );
        }

        public double ArgDeg( )
        {
            // The result lies in (-180, 180], and 0+0i gives 0.
            return 180 / Math.PI * Math.Atan2( imag, real );
        }

        public double ArgRad()
        {
            return Math.Atan2(imag, real);
        }

        public override string ToString()
        {
            // Invariant culture keeps the Value property's text independent of the current
            // culture.
            return ToString( CultureInfo.InvariantCulture );
        }

        public string ToString( IFormatProvider formatProvider )
        {
            return ToString( formatProvider, ImaginaryUnitChar.i, ImaginaryUnitPosition.after );
        }
        public string ToString( IFormatProvider formatProvider, ImaginaryUnitChar imaginaryUnit )
        {
            return ToString( formatProvider, imaginaryUnit, ImaginaryUnitPosition.after );
        }
        /// <summary>
        /// Returns a string representing a complex number using the defined format provider,
        /// imaginary unit and placement.
        /// </summary>
        /// <param name="formatProvider">Culture specific format provider setting such as
        /// switching decimal point symbol with comma "."/",".</param>
        /// <param name="imaginaryUnit">Character used as an imaginary unit.</param>
        /// <param name="position">Possible position of imaginary unit. E.g.
        /// <code>1 + j4</code> stands for j placed before and <code>1 + 4j</code>
        /// stands for j placed after the digits.</param>
        /// <returns></returns>
        public string ToString( IFormatProvider formatProvider, ImaginaryUnitChar imaginaryUnit,
            ImaginaryUnitPosition position)
        {
            // The sign and magnitude of imag are written separately. For example, real 1 and imag
            // -4 give "1 -4i", or "1 -j4" with j placed before. -0.0 counts as non-negative and
            // prints "+".
            return String.Format( formatProvider, format, real, imag >= 0 ? "+" : "-",
                position == ImaginaryUnitPosition.before ? imaginaryUnit.ToString() : "",
                Math.Abs( imag ),
                position == ImaginaryUnitPosition.after ? imaginaryUnit.ToString() : "" );
        }
        public override bool Equals( object obj )
        {
            // Uses exact double comparison, so a Complex holding NaN is not equal to itself.
            return (obj is Complex) && ( (Complex) obj == this );
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        
        /// <summary>
        /// Checks if the string could represent a complex number
        /// </summary>
        /// <param name="numberAsString"></param>
        /// <returns></returns>
        public static bool IsComplexNumber( string numberAsString )
        {
            Regex expression = new Regex( ComplexNumberPattern );
            // Replace spaces in the string to allow e.g. 1 + 1i.
            return expression.Match( numberAsString.Replace( " ", "" ) ).Success;
        }
        /// <summary>
        /// Creates a complex number using the module & phase angle as parameters.
        /// <para>E.g. <code>z = magnitude*exp( i*phase )</code></para>
        /// </summary>
        /// <param name="magnitude">Magnitude i.e. absolute value of this complex number.</param>
        /// <param name="phase">Phase of complex number in degrees.</param>
        /// <returns></returns>
        public static Complex FromPolarForm( double magnitude, double phase )
        {
            // The phase is converted from degrees to radians. FromPolarForm(2, 90) gives about
            // 0+2i, with a real part near 1e-16 rather than exactly 0.
            return magnitude * Complex.Exp( ImaginaryUnit * ( Math.PI / 180 ) * phase );
        }

        /// <summary>
        /// Returns e raised to a complex number.
        /// </summary>
        /// <param name="z">Complex number e is raised to.</param>
        /// <returns></returns>
        public static Complex Exp( Complex z )
        {
            double imag = z.Real;
            double phase = z.Imag;
            // Computes e^x (cos y + i sin y) for z = x + iy.
            return Math.Exp( imag ) * ( Math.Cos( phase ) + ImaginaryUnit * Math.Sin( phase ) );
        }
        /// <summary>
        /// Natural logarithm of a complex number.
        /// </summary>
        /// <param name="z">Complex number.</param>
        /// <returns></returns>
        public static Complex Log( Complex z )
        {
            // This is the principal logarithm, whose imaginary part is the argument in (-pi, pi].
            // For z = 0 the real part is negative infinity.
            return new Complex( Math.Log( z.Abs() ), z.ArgRad( ) );
        }

        public static Complex Log10( Complex z )
        {
            // Divides by ln 10 as a complex number, through the double-to-Complex conversion.
            return Complex.Log( z ) / Complex.Log( 10.0 );
        }
        /// <summary>
        /// z raised to the power w.
        /// </summary>
        /// <param name="z"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public static Complex Pow( Complex z, Complex w )
        {
            // Because it uses the principal Log, only the principal value of z^w is returned.
            return Complex.Exp( w * Complex.Log( z ) );
        }

        #region Implicit conversion and unary minus
        public static Complex operator -( Complex cn )
        {
            return new Complex( -cn.real, -cn.imag );
        }

        public static implicit operator Complex( double d )
        {
            return new Complex( d, 0.0 );
        }

        public static implicit operator Complex( string s)
        {
            return new Complex( s );
        }
        #endregion
        #region Arithmetic operators
        public static Complex operator +( Complex cn1, Complex cn2 )
        {
            return new Complex( cn1.real + cn2.real, cn1.imag + cn2.imag );
        }
        public static Complex operator -( Complex cn1, Complex cn2 )
        {
            return new Complex( cn1.real - cn2.real, cn1.imag - cn2.imag );
        }
        public static Complex operator *( Complex cn1, Complex cn2 )
        {
            return new Complex( cn1.real * cn2.real - cn1.imag * cn2.imag,
                cn1.real * cn2.imag + cn2.real * cn1.imag );
        }
        public static Complex operator /( Complex cn1, Complex cn2 )
        {
            // For (1+2i)/(3+4i), denom is 25, real is 3+8 = 11 and imag is 6-4 = 2, giving
            // 0.44+0.08i.
            double denom = cn2.real * cn2.real + cn2.imag * cn2.imag;
            if( denom == 0.0 )
            {
                // A zero divisor gives 0+0i rather than infinity or NaN, and the double division
                // overloads below behave the same way.
                return new Complex( 0, 0 );
            }
            double real = cn1.real * cn2.real + cn1.imag * cn2.imag;
            double imag = cn1.imag*cn2.real - cn1.real*cn2.imag;
            return new Complex( real/denom, imag/denom );
        }
        public static bool operator ==( Complex cn1, Complex cn2 )
        {
            return cn1.Real == cn2.Real && cn1.Imag == cn2.Imag;
        }
        public static bool operator !=( Complex cn1, Complex cn2 )
        {
            return !( cn1 == cn2 );
        }
        #endregion
        #region double arithmetics
        public static Complex operator +( double d, Complex cn2 )
        {
            return new Complex( d + cn2.Real, cn2.Imag );
        }
        public static Complex operator +( Complex cn1, double d )
        {
            return d + cn1;
        }
        public static Complex operator -( double d, Complex cn2 )
        {
            return new Complex( d-cn2.Real, -cn2.Imag );
        }
        public static Complex operator -( Complex cn1, double d )
        {
            return new Complex( cn1.Real - d, cn1.Imag );
        }
        public static Complex operator *( double d, Complex cn2 )
        {
            return new Complex( d * cn2.Real, d * cn2.Imag );
        }
        public static Complex operator *( Complex cn1, double d )
        {
            return d * cn1;
        }
        public static Complex operator /( double d, Complex cn2 )
        {
            return new Complex( d, 0 ) / cn2;
        }
        public static Complex operator /( Complex cn1, double d )
        {
            Complex cn2 = new Complex( d, 0 );
            return cn1 / cn2;
        }
        #endregion
        #region Properties
        [Browsable(true)]
        public double Real
        {
            get { return real; }
            set { real = value; }
        }
        [Browsable( true )]
        public double Imag
        {
            get { return imag; }
            set { imag = value; }
        }
       /// <summary>
       /// This property is used to visualize complex number in PropertyGrid
       /// and to serialize complex number object. Do not use it unless absolutely
       /// necessary.
       /// </summary>
        [DataMember( Order = 1 )]
        public string Value
        {
            // Replaces the whole struct through the string constructor. An unparseable string
            // throws before the assignment, leaving the value unchanged.
            set { this = new Complex( value ); }
            get { return ToString(); }
        }
        #endregion
    }
}
