using System;
using System.Numerics;
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes.Interfaces;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Conversion;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes
{
	/// <summary>
	/// Complex class that is usable from scripting environments
	/// </summary>
	[ComVisible(true)]
	[Guid("644352E5-DD81-4AD9-A4D2-A982BFFB0915")]
	[ClassInterface(ClassInterfaceType.None)]
	public class Complex : IComplex
	{
		/// <summary>
		/// Public constructor for script callers. It wraps a System.Numerics.Complex that holds the
		/// actual value.
		/// </summary>
		public Complex(double real, double imaginary)
		{
			NumericsComplex = new System.Numerics.Complex(real, imaginary);
		}

		/// <summary>
		/// Internal so that only this assembly wraps an existing Numerics value directly.
		/// </summary>
		internal Complex(System.Numerics.Complex complex)
		{
			NumericsComplex = complex;
		}

		/// <summary>
		/// Throws NullReferenceException when a null Complex is converted.
		/// </summary>
		public static implicit operator System.Numerics.Complex(Complex complex)
		{
			return complex.NumericsComplex;
		}

		public static implicit operator Complex(System.Numerics.Complex complex)
		{
			return new Complex(complex);
		}

		/// <summary>
		/// The imaginary part of this complex number.
		/// </summary>
		public double Imaginary => NumericsComplex.Imaginary;

		/// <summary>
		/// The Real part of this complex number.
		/// </summary>
		public double Real => NumericsComplex.Real;

		/// <summary>
		/// The absolute value of this complex number.
		/// The magnitude is 'z' for real numbers or 'determinant(z*z') for complex numbers
		/// </summary>
		public double Magnitude => NumericsComplex.Magnitude;
		/// <summary>
		/// The absolute value of this complex number in dB.
		/// </summary>
		public double MagnitudeDB => NumericsComplex.Magnitude.ToDB();

		/// <summary>
		/// The phase of this complex number.
		/// </summary>
		public double Phase => NumericsComplex.Phase;

		/// <summary>
		/// All exposed properties are computed from this value on each read, so replacing it
		/// changes every reading at once.
		/// </summary>
		internal System.Numerics.Complex NumericsComplex { get; set; }

	}
}
