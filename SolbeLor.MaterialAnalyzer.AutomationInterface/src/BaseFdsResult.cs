using System;
using SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    public class BaseFdsResult
    {
        /// <summary>
        /// capacitance1 becomes the real part (Cs) and capacitance2 the imaginary part (Cp).
        /// </summary>
        public BaseFdsResult(double frequency, double capacitance1, double capacitance2, double vacuumCapacitance)
        {
            Frequency = frequency;
            ComplexCapacitance = new Complex(capacitance1, capacitance2);
            VacuumCapacitance = vacuumCapacitance;
        }

        /// <summary>
        /// The frequency this result was measured in
        /// </summary>
        public double Frequency { get; }
        /// <summary>
        /// The vacuum capacitance.
        /// </summary>
        public double VacuumCapacitance{ get; }
        /// <summary>
        /// The complex capacitance. The <see cref="Complex.Real"/> part of the return value is Cs. The <see cref="Complex.Imaginary"/> part of the return value is Cp.
        /// </summary>
        public Complex ComplexCapacitance { get; }
        /// <summary>
        /// Gets the angular frequency: omega = 2 ∗ Pi ∗ f
        /// </summary>
        public double Omega => 2 * Math.PI * Frequency;
        /// <summary>
        /// The tangent delta: TanDelta = -Cp / Cs
        /// </summary>
        public double TangentDelta => Math.Abs(ComplexCapacitance.Real) > double.Epsilon ? -ComplexCapacitance.Imaginary / ComplexCapacitance.Real : double.NaN;
        /// <summary>
        /// The Complex Impedance of the measurement sample at the particular measurement frequency
        /// </summary>
        public Complex Impedance => (Complex)(1.0 / Admittance.NumericsComplex);
        /// <summary>
        /// The Complex Admittance of the measurement sample at the particular measurement frequency
        /// </summary>
        public Complex Admittance => (Complex)(System.Numerics.Complex.ImaginaryOne * Omega * (System.Numerics.Complex)ComplexCapacitance);
        /// <summary>
        /// Complex Permittivity (= relative permittivity)
        /// </summary>
        public Complex Epsilon => (Complex)(new System.Numerics.Complex(ComplexCapacitance.Real, ComplexCapacitance.Imaginary) / VacuumCapacitance);

        /// <summary>
        /// Measured power factor. This is equivalent to the dissipation factor and represents the cosine of the measured phase angle. The theoretical optimum value of the power factor is 1.0.
        /// </summary>
        public double PowerFactor => Impedance.Real / Impedance.Magnitude;
        /// <summary>
        /// Measured series resistance: This is the real part of the measured impedance.
        /// </summary>
        public double SerialResistance => Impedance.Real;
        /// <summary>
        /// Measured series capacitance: This calculated value is based on the imaginary part of the measured impedance.
        /// </summary>
        public double SerialCapacitance => -1.0 / (Omega * Impedance.Imaginary);
        /// <summary>
        /// Measured parallel resistance: This value is calculated based on the real part of the measured admittance.
        /// </summary>
        public double ParallelResistance => 1.0 / ((System.Numerics.Complex)1.0 / (System.Numerics.Complex)Impedance).Real;
        /// <summary>
        /// Measured parallel capacitance: This is the measured value of the imaginary part of the measured admittance.
        /// </summary>
        public double ParallelCapacitance => ((System.Numerics.Complex)1.0 / (System.Numerics.Complex.ImaginaryOne * Omega * (System.Numerics.Complex)Impedance)).Real;
    }
}
