/*
 * Stores one frequency-domain point as a complex capacitance (Real, Imaginary) at a frequency,
 * together with the vacuum capacitance used to normalise it. From these it derives permittivity,
 * impedance, admittance, loss factor and the series and parallel equivalent circuits on demand.
 * Only the four stored numbers are serialised; every derived value is XmlIgnore and recomputed on
 * each read, so changing Frequency or VacuumCapacitance updates all of them.
 */
using System;
using System.Numerics;
using System.Xml.Serialization;
using SolbeLor.SpectanoEngine.Data;

namespace SpectanoAnalyzerSuite.Common.Values {

  public sealed class FdsValue : IEquatable<FdsValue> {

    public double Frequency { get; set; }

    public double Real { get; set; }

    public double Imaginary { get; set; }

    /// <summary>
    /// Divisor for Epsilon; the constructors default it to 1, which makes Epsilon equal to the
    /// complex capacitance.
    /// </summary>
    public double VacuumCapacitance { get; set; }

    /// <summary>
    /// Angular frequency [rad/s]
    /// </summary>
    [XmlIgnore]
    public double Omega {
      // Example: 50 Hz gives 2π·50 ≈ 314.16 rad/s; the setter converts back, so Omega and
      // Frequency round-trip.
      get { return 2 * Math.PI * Frequency; }
      set { Frequency = value / (2 * Math.PI); }
    }

    [XmlIgnore]
    public double Epsilon1 => this.Epsilon.Real;

    [XmlIgnore]
    public double Epsilon2 => this.Epsilon.Imaginary;

    [XmlIgnore]
    public Complex ComplexCapacitance => new Complex(this.Real, this.Imaginary);

    /// <summary>
    /// Relative complex permittivity C/C0; for example, C = 2 nF with C0 = 1 nF gives Epsilon1 = 2.
    /// </summary>
    [XmlIgnore]
    public Complex Epsilon => (new Complex(this.ComplexCapacitance.Real, this.ComplexCapacitance.Imaginary)) / this.VacuumCapacitance;

    /// <summary>
    /// Z = 1/(jωC) with C = Real + j·Imaginary; Admittance is therefore jωC.
    /// </summary>
    [XmlIgnore]
    public Complex Impedance => 1.0 / (Complex.ImaginaryOne * this.Omega * this.ComplexCapacitance);

    [XmlIgnore]
    public Complex Admittance => 1.0 / this.Impedance;

    [XmlIgnore]
    public double Capacitance1 => this.ComplexCapacitance.Real;

    [XmlIgnore]
    public double Capacitance2 => this.ComplexCapacitance.Imaginary;

    /// <summary>
    /// Defined as −Imaginary/Real, so a negative Imaginary yields a positive loss factor; for
    /// example, Real = 1e-9 and Imaginary = −1e-11 give 0.01. It is NaN when Real is zero or
    /// smaller than double.Epsilon.
    /// </summary>
    [XmlIgnore]
    public double TangentDelta => Math.Abs(this.Real) > double.Epsilon ? -this.Imaginary / this.Real : double.NaN;

    /// <summary>
    /// Cosine of the impedance angle, Re(Z)/|Z|.
    /// </summary>
    [XmlIgnore]
    public double PowerFactor => this.Impedance.Real / this.Impedance.Magnitude;

    /// <summary>
    /// RS
    /// assuming series circuit:
    /// capacitance and series resistance
    /// </summary>
    [XmlIgnore]
    public double SerialResistance => this.Impedance.Real;

    /// <summary>
    /// CS
    /// assuming series circuit:
    /// capacitance and series resistance
    /// </summary>
    [XmlIgnore]
    public double SerialCapacitance => -1.0 / (this.Omega * this.Impedance.Imaginary);

    /// <summary>
    /// Rp
    /// assuming parallel circuit:
    /// capacitance and parallel resistance 
    /// </summary>
    [XmlIgnore]
    public double ParallelResistance => (1 / this.Admittance.Real);

    /// <summary>
    /// Cp
    /// assuming parallel circuit:
    /// capacitance and parallel resistance
    /// </summary>
    [XmlIgnore]
    public double ParallelCapacitance => (1.0 / (Complex.ImaginaryOne * this.Omega * this.Impedance)).Real;

    public FdsValue(double frequency, double real, double imaginary, double vacuumCapacitance = 1) {
      this.Real = real;
      this.Imaginary = imaginary;
      this.VacuumCapacitance = vacuumCapacitance;

      this.Frequency = frequency;
    }

    /// <summary>
    /// Takes the capacitance from the curve value's ComplexC.
    /// </summary>
    public FdsValue(FdsCurveValue fdsCurveValue, double vacuumCapacitance = 1) {
      this.Real = fdsCurveValue.ComplexC.Real;
      this.Imaginary = fdsCurveValue.ComplexC.Imag;

      this.Frequency = fdsCurveValue.Frequency;
      this.VacuumCapacitance = vacuumCapacitance;
    }

    public FdsValue() {
    }

    /// <summary>
    /// Only the normaliser changes; the derived values pick up the new value on their next read.
    /// </summary>
    public void Update(double vacuumCapacitance) {
      this.VacuumCapacitance = vacuumCapacitance;
    }

    public bool Equals(FdsValue other) {
      if (other == null)
        return false;

      if (ReferenceEquals(this, other))
        return true;

      return this.Frequency.Equals(other.Frequency) && this.Real.Equals(other.Real) && this.Imaginary.Equals(other.Imaginary) && this.VacuumCapacitance.Equals(other.VacuumCapacitance);
    }

    /// <summary>
    /// Compares frequency and the curve value's ComplexValue parts, without VacuumCapacitance.
    /// </summary>
    public bool Equals(FdsCurveValue other) {
      return this.Frequency.Equals(other.Frequency) && this.Real.Equals(other.ComplexValue.Real) && this.Imaginary.Equals(other.ComplexValue.Imag);
    }

    public override bool Equals(object obj) {
      if (obj == null)
        return false;

      if (ReferenceEquals(this, obj))
        return true;

      // An exact type match uses the four-field comparison; a FdsCurveValue is compared through
      // the overload above.
      if (obj.GetType() == this.GetType()) {
        return this.Equals((FdsValue)obj);
      }
      else if (obj is FdsCurveValue fdsCurveValue) {
        return this.Equals(fdsCurveValue);
      }

      return false;
    }

    public override int GetHashCode() {
      unchecked {
        // Combines the same four fields that Equals(FdsValue) compares, multiplying by 397 between
        // steps; unchecked lets the product wrap instead of throwing.
        var hashCode = this.Frequency.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Real.GetHashCode();
        hashCode = (hashCode * 397) ^ this.Imaginary.GetHashCode();
        hashCode = (hashCode * 397) ^ this.VacuumCapacitance.GetHashCode();
        return hashCode;
      }
    }
  }
}
