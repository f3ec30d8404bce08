using System;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
namespace SolbeLor.SpectanoEngine.Data
{
	/// <summary>
	/// A single point of a dielectric frequency-response curve. The value is held either as
	/// relative permittivity or as complex capacitance, and the two are converted through C0 of the
	/// parent curve.
	/// </summary>
	[Serializable()]
	[DataContract]
	public class FdsCurveValue : IComparable, ICloneable
	{
		/// <summary>
		/// Mess-Frequenz
		/// </summary>
		[DataMember(Name = "Frequency", Order = 1)]
		private double frequency;
		/// <summary>
		/// Übergeordnete Messkurve, liefert den C0-Wert für die Umrechnung zwischen Epsilon- und C-Werten
		/// </summary>
		private FdsCurve parentCurve = null;
		/// <summary>
		/// FdsCurveValue Factory
		/// </summary>
		/// <param name="frequency"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		static public FdsCurveValue FromImpedance(double frequency, Complex z)
		{
			// Frequency is listed before Impedance in the initializer because the Impedance setter
			// reads Omega.
			return new FdsCurveValue() { Frequency = frequency, Impedance = z };
		}
		/// <summary>
		/// FdsCurveValue Factory
		/// </summary>
		/// <param name="frequency"></param>
		/// <param name="real"></param>
		/// <param name="imag"></param>
		/// <returns></returns>
		static public FdsCurveValue FromImpedance(double frequency, double real, double imag)
		{
			return FdsCurveValue.FromImpedance(frequency, new Complex(real, imag));
		}
		/// <summary>
		/// komplexer Messwert (-1 translatiert auf -1 rotiert)
		/// </summary>
		private Complex value = new Complex(0, 0);
		/// <summary>
		/// Werttyp ob Epsilon- oder Complex-C-Wert
		/// </summary>
		[DataMember(Name = "Type", Order = 2)]
		private CurveValueType valueType = CurveValueType.Epsilon;
		/// <summary>
		/// Herkunft der Datenpunkte
		/// </summary>
		[DataMember(Name = "Source", Order = 4, IsRequired = false)]
		private CurvePointSource source = CurvePointSource.Unknown;

		public static double DefaultC0 = 1;

		/*==================================================*/
		public FdsCurveValue() {
			source = CurvePointSource.Unknown;
		}
		/*==================================================*/
		public FdsCurveValue(double frequency, double epsilon1, double epsilon2) : this(frequency, epsilon1, epsilon2, CurveValueType.Epsilon)
		{

		}
		/*==================================================*/
		public FdsCurveValue(double frequency, double v1, double v2, CurveValueType valueType)
		{
			this.frequency = frequency;
			this.value.Real = v1;
			// The loss part is stored negated, so v2 is passed as a positive loss value and
			// Epsilon2 negates it back. For example, (50, 4.2, 0.05) is stored as 4.2 - 0.05i.
			this.value.Imag = -v2;
			this.valueType = valueType; 
		}
		/*==================================================*/
		public FdsCurveValue(double frequency, double v1, double v2, CurveValueType valueType, CurvePointSource valueSource) : this(frequency, v1,v2, valueType)
		{
			this.source = valueSource;
		}
		/*==================================================*/
		public FdsCurveValue(double frequency, Complex value, CurveValueType valueType)
		{
			this.frequency = frequency;
			this.value = value;
			this.valueType = valueType;
		}
		/*==================================================*/
		public FdsCurveValue(double frequency, Complex value, CurveValueType valueType, CurvePointSource valueSource)
		{
			this.frequency = frequency;
			this.value = value;
			this.valueType = valueType;
			this.source = valueSource;
		}
		/*==================================================*/
		public FdsCurveValue(double frequency, Complex epsilon) : this(frequency, epsilon, CurveValueType.Epsilon)
		{
		}
		/*==================================================*/
		public FdsCurveValue(FDSResultPoint resultPoint)
		{
			// The frequency is assigned before Impedance because the Impedance setter converts
			// through Omega.
			this.frequency = resultPoint.Frequency;
			this.valueType = FdsCurveValue.CurveValueType.ComplexC;
			this.source = CurvePointSource.Measurement;
			this.Impedance = new SolbeLor.SpectanoEngine.Common.Types.Complex(resultPoint.Real, resultPoint.Imag);
		}
		/*==================================================*/
		/// <summary>
		/// Legt fest bzw. gibt zurück von welchem Typ der Wert ist
		/// </summary>
		public CurveValueType ValueType
		{
			get { return this.valueType; }
			set { this.valueType = value; }
		}
		/// <summary>
		/// Legt fest bzw. gibt zurück von welchem Typ der Datenpunkt ist
		/// </summary>
		public CurvePointSource ValueSource
		{
			get { return this.source; }
			set { this.source = value; }
		}
		/// <summary>
		///	Gibt die übergeordnete Messkurve bzw. legt diese fest (<see cref="FdsCurve"/>)
		/// </summary>
		internal FdsCurve ParentCurve
		{
			get { return this.parentCurve; }
			set { this.parentCurve = value; }
		}
		/// <summary>
		/// Gibt die Frequenz bzw. legt diese fest
		/// </summary>
		public double Frequency
		{
			get { return frequency; }
			set { frequency = value; }
		}
		/// <summary>
		/// Gibt die Kreisfrequenz bzw. legt diese fest (2 * Pi * f)
		/// </summary>
		public double Omega
		{
			// ω = 2πf, so 50 Hz gives ≈ 314.16 rad/s.
			get { return 2 * Math.PI * frequency; }
			set { frequency = value / (2 * Math.PI); }
		}
		/// <summary>
		/// Gibt den Tan-Delta-Wert
		/// </summary>
		public double TangentDelta
		{
			get 
			{
				// tan δ is -Imag/Real because the loss is stored with a negative sign. For 4.2 -
				// 0.05i this gives 0.05 / 4.2 ≈ 0.0119. A zero real part returns NaN instead of
				// dividing.
				if (value.Real != 0)
					return -value.Imag / value.Real;
				else
					return Single.NaN;
			}
		}
		/// <summary>
		/// Gibt den Epsilon-1-Wert bzw. legt ihn fest
		/// </summary>
		public double Epsilon1
		{
			// For a ComplexC value the input is scaled by C0, so the stored value stays a
			// capacitance.
			set { if (this.valueType == CurveValueType.Epsilon) this.value.Real = value; else this.value.Real = value * GetC0(); }
			get { return Epsilon.Real; }
		}
		/// <summary>
		/// Gibt den Epsilon-2-Wert bzw. legt ihn fest
		/// </summary>
		public double Epsilon2
		{
			set { if (this.valueType == CurveValueType.Epsilon) this.value.Imag = -value; else this.value.Imag = -value * GetC0(); }
			get { return -Epsilon.Imag; }
		}
		/// <summary>
		/// Gibt den komplexen Epsilon-Wert zurück, unabhängig vom hiterlegten Typ
		/// </summary>
		public Complex Epsilon
		{
			// ComplexC values are divided by the parent curve's C0. Without a parent, C0 is 1 and
			// the value is returned unchanged.
			get { return (this.valueType == CurveValueType.Epsilon) ? this.value : this.value / GetC0(); }
		}
		/// <summary>
		/// Gibt den C1-Wert bzw. legt ihn fest
		/// </summary>
		public double C1
		{
			set { this.value.Real = value; if (this.ValueType == CurveValueType.Epsilon) this.value.Imag *= GetC0(); this.ValueType = CurveValueType.ComplexC; }
			get { return this.ComplexC.Real; }
		}
		/// <summary>
		/// Gibt den C2-Wert bzw. legt ihn fest
		/// </summary>
		public double C2
		{
			set { this.value.Imag = value; if (this.ValueType == CurveValueType.Epsilon) this.value.Real *= GetC0(); this.ValueType = CurveValueType.ComplexC; }
			get { return this.ComplexC.Imag; }
		}
		/// <summary>
		/// Gibt den C-Wert bzw. legt ihn fest
		/// </summary>
		public Complex ComplexC
		{
			get { return (this.valueType == CurveValueType.ComplexC) ? this.value : this.value * FdsCurveValue.DefaultC0; }
			set
			{
				// A zero value is only taken over when the stored value is zero as well, so
				// assigning 0 never clears a non-zero value. The type switches to ComplexC only
				// when the assignment happens.
				if ((value.Real != 0 || value.Imag != 0) || (this.value.Real == 0 && this.value.Imag == 0))
				{
					this.value = value;
					this.valueType = CurveValueType.ComplexC;
				}
			}
		}
		/// <summary>
		/// Gibt den Wert unabhängig des stehts bzw. legt ihn fest
		/// </summary>
		public Complex ComplexValue
		{
			get { return this.value; }
			set { this.value = value; }
		}
		/// <summary>
		/// Gibt die Impedanz bzw. legt diese fest
		/// </summary>
		public Complex Impedance
		{
			// Z = 1/(jωC). For example, at 50 Hz with C = 1e-9 F, ω ≈ 314.16 and Z ≈ -j·3.18e6 Ω.
			get { return 1 / (Complex.ImaginaryUnit * Omega * this.ComplexC); }
			// The setter stores C = 1/(jωZ) from the current Omega, so Frequency must be set
			// before Impedance. With frequency 0 the divisor is zero.
			set { this.value = 1 / (Complex.ImaginaryUnit * Omega * value); this.ValueType=CurveValueType.ComplexC; }
		}
		
		/// <summary>
		/// Gibt Leistungsfaktor
		/// </summary>
		public double PowerFactor
		{
			// The power factor is Re(Z)/|Z|. For Z = 3 - 4i this is 3/5 = 0.6.
			get { return Impedance.Real / Impedance.Abs(); }
		}
		/// <summary>
		/// Gibt den komplexen Wert als Zeichenkette bzw. legt ihn fest
		/// </summary>
		[DataMember(Name = "Value", Order = 3)]
		public string ComplexValueString
		{
			// The complex value is serialized only through this string, since the value field
			// carries no DataMember. A null string leaves the value unchanged.
			get { return this.value.ToString(); }
			set { if (value != null) this.value = new Complex(value); }
		}
		/// <summary>
		/// Gibt an ob der Datenpunkt gemessen wurde
		/// </summary>
		public bool IsMeasured
		{
			get { return this.source.IsOneOf(CurvePointSource.Measurement, CurvePointSource.Import); }
		}
		/// <summary>
		/// Gibt an ob der Datenpunkt gerechnet wurde
		/// </summary>
		public bool IsCalculated
		{
			get { return this.source.IsOneOf( CurvePointSource.Calculation, CurvePointSource.CalculationFiltered,CurvePointSource.CalculationUnstable, CurvePointSource.CalculationUnstableFiltered); }
		}
		/// <summary>
		/// Gibt an ob der Datenpunkt als stabil gilt
		/// </summary>
		public bool IsStable
		{
			get { return this.source.IsOneOf( CurvePointSource.Measurement, CurvePointSource.Calculation, CurvePointSource.CalculationFiltered, CurvePointSource.Import); }
		}
		/*==================================================*/
		public static bool operator ==(FdsCurveValue cv1, FdsCurveValue cv2)
		{
			// Points are compared by frequency and the raw stored value; the value type is not
			// compared. Two nulls are equal, and a single null is not.
			if (!ReferenceEquals(cv1, null) && !ReferenceEquals(cv2, null))
				return (cv1.frequency == cv2.frequency && cv1.ComplexValue == cv2.ComplexValue);
			else if (ReferenceEquals(cv1, null) && ReferenceEquals(cv2, null))
				return true;
			else return false;
		}
		/*==================================================*/
		public static bool operator !=(FdsCurveValue cv1, FdsCurveValue cv2)
		{
			return !(cv1 == cv2);
		}
		/*==================================================*/
		public static bool operator < (FdsCurveValue cv1, FdsCurveValue cv2)
		{
			return cv1.frequency < cv2.frequency;
		}
		/*==================================================*/
		public static bool operator > (FdsCurveValue cv1, FdsCurveValue cv2)
		{
			return cv1.frequency > cv2.frequency;
		}
		/*==================================================*/
		public static implicit operator FDSResultPoint(FdsCurveValue cv)
		{
			return new FDSResultPoint(cv.Frequency, cv.ComplexC.Real, cv.ComplexC.Imag);
		}
		/*==================================================*/
		public static implicit operator FdsCurveValue(FDSResultPoint p)
		{
			// A point converted from a result point is marked as a measurement.
			return new FdsCurveValue(p.Frequency, p.Real, -p.Imag, FdsCurveValue.CurveValueType.ComplexC) { ValueSource = CurvePointSource.Measurement };
		}
		/*==================================================*/
		public override string ToString()
		{
			return "f = " + ValueWithUnit.Format(this.frequency, "Hz", 4) + ", Tan δ = " + this.TangentDelta.ToString() + " (C = " + this.ComplexC.ToString () + ")";
		}
		/*==================================================*/
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}
		/*==================================================*/
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
		/*==================================================*/
		public int CompareTo(object obj)
		{
			FdsCurveValue v = obj as FdsCurveValue;
			// The order depends only on frequency, so points with equal frequency compare as 0
			// whatever their values.
			if (this < v)
				return -1;
			else if (this > v)
				return 1;
			else
				return 0;
		}
		/*==================================================*/
		public object Clone()
		{
			// The parent curve is not copied, so the clone uses C0 = 1 until a parent is assigned.
			return new FdsCurveValue(this.frequency, this.value, this.valueType, this.ValueSource);
		}
		/*==================================================*/
		/// <summary>
		/// Gibt den C0-Wert zurück
		/// </summary>
		/// <returns>C0-Wert</returns>
		internal double GetC0()
		{
			// Without a parent curve, C0 is 1, which makes the Epsilon and C conversions an
			// identity.
			if (this.parentCurve != null)
				return this.parentCurve.C0;
			else
				return 1;
		}
		/*==================================================*/
		public double GetResistance()
		{
			return GetResistance(DataModels.DefaultEquivalentCircuit);
		}
		/*==================================================*/
		public double GetResistance(DataModels.EquivalentCircuit usedEquivalentCurcuit)
		{
			// In the series circuit R is Re(Z). In the parallel circuit R is 1/Re(1/Z). For Z = 3
			// - 4i, 1/Z = (3 + 4i)/25, so R = 1/0.12 ≈ 8.33 Ω.
			if (usedEquivalentCurcuit == DataModels.EquivalentCircuit.series)
				return this.Impedance.Real; 
			else
				return 1 / (1 / Impedance).Real;
		}
		#region Enumerations
		public enum CurveValueType {
			/// <summary>
			/// entspricht einer Messung die auf C0 = 1 beruht
			/// </summary>
			ComplexC = 0,
			/// <summary>
			/// bezogene Messung entsprechend ohne C0 bzw C0 = 1
			/// </summary>
			Epsilon = 1,
			/// <summary>
			/// raw values, neither referred to C0 nor epsilon
			/// </summary>
			None = 2 }
		#endregion
	}
}
