/*
 * Represents a measurement unit as a base symbol, a metric or binary type, a list of allowed
 * prefixes and a current prefix, and converts between plain numbers and prefixed text. A static
 * table gives each prefix a decimal and a binary factor, and the regular expressions built from
 * that table drive parsing. Parse splits text such as "2.5 kV" into a Unit and a value in base
 * units. Format and Round go the other way, choosing the largest allowed prefix whose factor the
 * value reaches. Equality and hashing look only at the base symbol, and the data-contract form is
 * a single string that re-parses into all four fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using SolbeLor.SpectanoEngine.Common.Conversion;
using SolbeLor.SpectanoEngine.Common.Data;

namespace SolbeLor.SpectanoEngine.Common.Units
{
	[Serializable]
	[DataContract]
	[TypeConverter(typeof(UnitTypeConverter))]
	public class Unit : ICloneable
	{
		string baseUnit;
		UnitType unitType;
		/// <summary>
		/// Starts as the default list; the constructors replace it for binary units and for a few
		/// exact symbols.
		/// </summary>
		List<UnitPrefix> validPrefixes = new List<UnitPrefix>(UnitDefaults.Default);
		UnitPrefix currentPrefix = UnitPrefix.None;

		/// <summary>
		/// Each prefix maps to {decimal factor, binary factor}. Metric units use index 0 and binary
		/// units index 1; prefixes below one have a binary factor of 0.0.
		/// </summary>
		static readonly Dictionary<UnitPrefix, double[]> multiplicator;

		static readonly Regex validUnitString;
		static readonly Regex validValueWithUnitString;
		static readonly Regex valueWithoutUnit;

		#region Static Standard Constructor

		static Unit()
		{
			// Entries go in from the largest to the smallest factor. FindPrefixForValue and the
			// CurrentPrefixFactor setter walk the keys expecting this order.
			multiplicator = new Dictionary<UnitPrefix, double[]>();
			multiplicator.Add(UnitPrefix.E, new double[] { 1e+18, 1.152921504606847E+18 });
			multiplicator.Add(UnitPrefix.P, new double[] { 1e+15, 1.125899906842624E+15 });
			multiplicator.Add(UnitPrefix.T, new double[] { 1e+12, 1099511627776.0 });
			multiplicator.Add(UnitPrefix.G, new double[] { 1e+9, 1073741824.0 });
			multiplicator.Add(UnitPrefix.M, new double[] { 1e+6, 1048576.0 });
			multiplicator.Add(UnitPrefix.k, new double[] { 1000.0, 1024.0 });
			multiplicator.Add(UnitPrefix.None, new double[] { 1.0, 1.0 });
			multiplicator.Add(UnitPrefix.c, new double[] { 0.01, 0.0 });
			multiplicator.Add(UnitPrefix.m, new double[] { 0.001, 0.0 });
			multiplicator.Add(UnitPrefix.µ, new double[] { 0.000001, 0.0 });
			multiplicator.Add(UnitPrefix.n, new double[] { 0.000000001, 0.0 });
			multiplicator.Add(UnitPrefix.p, new double[] { 0.000000000001, 0.0 });
			multiplicator.Add(UnitPrefix.f, new double[] { 0.000000000000001, 0.0 });
			multiplicator.Add(UnitPrefix.a, new double[] { 0.000000000000000001, 0.0 });

			// Group 1 takes one prefix character from every prefix text except None, and group 2
			// takes the rest. With the greedy .* the rest keeps any trailing '@', so the
			// constructor still detects a binary unit.
			StringBuilder sb = new StringBuilder("([");
			foreach (UnitPrefix pre in multiplicator.Keys) {
				if (pre != UnitPrefix.None) {
					sb.Append(pre.Get());
				}
			}

			// A prefix letter counts only when something follows it, so "m" alone is the metre and an
			// empty unit text still reads as unitless.
			sb.Append("](?=.))? *(.*)(\\@)?");

			validUnitString = new Regex(sb.ToString());
			// Wraps the number as group 1 in front of the unit pattern; Parse reads the unit part
			// from groups 4 to 6, after the number pattern's own groups.
			sb.Insert(0, "("+CommonRegularExpressions.NumberPattern+") ?");
			validValueWithUnitString = new Regex(sb.ToString());
			// Anchored, so only text that is nothing but a number matches.
			valueWithoutUnit = new Regex("^" + CommonRegularExpressions.NumberPattern + "$");
		}

		#endregion

		#region Instance constructors

		public Unit(string baseUnit)
		{
			
			// Null or empty gives a unitless instance that keeps the default prefix list and the
			// default unit type.
			if (string.IsNullOrEmpty(baseUnit))
			{
				this.baseUnit = "";
				return;
			}
			// A trailing '@', or the names B, b, bit, byte or baud (the last three in any case),
			// make the unit binary. TrimEnd drops every trailing '@'.
			if (baseUnit.EndsWith("@") || baseUnit == "B" || baseUnit=="b" || baseUnit.ToLower() == "bit" || baseUnit.ToLower() == "byte" || baseUnit.ToLower()=="baud") { 
				this.baseUnit = baseUnit.TrimEnd('@');
				unitType = UnitType.binary;
				validPrefixes = new List<UnitPrefix>(UnitDefaults.Computer);
			}
			else {
				this.baseUnit = baseUnit;
				unitType = UnitType.metric;

				// Only these exact metric symbols get their own prefix lists.
				if (baseUnit == "°C" || baseUnit == "°F") {
					validPrefixes = new List<UnitPrefix>(UnitDefaults.Temperatures);
				} else if (baseUnit == "m") {
					validPrefixes = new List<UnitPrefix>(UnitDefaults.Distances);
				} else if (baseUnit == "s" || baseUnit == "\"") {
					validPrefixes = new List<UnitPrefix>(UnitDefaults.Seconds);
				} else if (baseUnit == "%") {
					validPrefixes = new List<UnitPrefix>(UnitDefaults.Percent);
				}
			}

		}
		public Unit(string baseUnit, params UnitPrefix[] validPrefixes) : this(baseUnit)
		{
			// Replaces whatever list the base constructor chose, including the one for binary
			// units.
			this.validPrefixes = new List<UnitPrefix>(validPrefixes);
		}
		/// <summary>
		/// Appending '@' sends a binary request through the marker check. A metric request strips
		/// the marker, yet B, bit, byte and baud still become binary. baseUnit must not be null
		/// here.
		/// </summary>
		public Unit(string baseUnit, UnitType unitType) : this(baseUnit.TrimEnd('@') + (unitType == UnitType.binary ? "@" : "")) { }
		public Unit(string baseUnit, string prefix) : this(baseUnit)
		{
			try {
				// An unknown prefix text falls back to None; the field is set directly, skipping
				// the validity check of the CurrentPrefix setter.
				currentPrefix = (UnitPrefix)EnumDescription.GetEnumForDescription(typeof(UnitPrefix), prefix);
			} catch {
				currentPrefix = UnitPrefix.None;
			}
		}

		#endregion

		#region Convenience Functions

		#region Formatting

		public string Format(double value)
		{
			// A digits value of -1 means no rounding.
			return Format(value, -1);
		}

		public string Format(double value, int digits)
		{
			return Format(value, digits, CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// The value is in base units; the current prefix is ignored and a prefix is chosen from
		/// the value. For a metric unit with k allowed, 1500 gives 1.5 with k. For a binary unit,
		/// 2048 gives 2048 / 1024 = 2.
		/// </summary>
		public string Format(double value, int digits, CultureInfo formatProvider)
		{
			double finalValue;

			if (string.IsNullOrEmpty(baseUnit))
			{
				finalValue = digits >= 0 ? Math.Round(value, digits) : value;
				return finalValue.ToString(formatProvider);
			}
			
			if (baseUnit == "%")
			{
				// Percent values are held as fractions, so 0.25 prints as 25 %.
				finalValue = digits >= 0 ? Math.Round(value * 100, digits) : value * 100;
				return finalValue.ToString(formatProvider) + " %";
			}
			UnitPrefix prefix = FindPrefixForValue(this, value);
			double multiplicator = Unit.multiplicator[prefix][unitType == UnitType.binary ? 1 : 0];
			finalValue = digits >= 0 ? Math.Round((value / multiplicator), digits) : value / multiplicator;
			return finalValue.ToString(formatProvider) + " " + prefix.Get() + baseUnit;
		}

		public bool CanBeConvertedTo(Unit otherUnit)
		{
			return UnitConverter.ConversionExists(this, otherUnit);
		}

		public override string ToString()
		{
			return currentPrefix.Get() + baseUnit;
		}

		public override bool Equals(object obj)
		{
			// A non-Unit argument becomes null, and operator== then returns false.
			return (obj as Unit) == this;
		}

		public override int GetHashCode()
		{
			return baseUnit == null ? 0 : baseUnit.GetHashCode();
		}

		#endregion

		#region String Analysation
		/// <summary>
		/// If k is allowed for V, "2.5 kV" gives 2.5 × 1000 = 2500, and a binary "4 kB" gives 4 ×
		/// 1024 = 4096. A unit with no number, such as "V", gives a value of 1.
		/// </summary>
		public static void Parse(string valueWithUnit, out Unit unit, out double value)
		{
			// A 'u' right after a number is read as micro, so "5 uF" becomes "5 µF".
			valueWithUnit = Regex.Replace(valueWithUnit.Trim(),"(" + CommonRegularExpressions.NumberPatternNoGrp + ") *u(.+)","$1 µ$2");

			// Turns ".5" into "0.5" so the number pattern can match.
			if (valueWithUnit.StartsWith(".") || valueWithUnit.StartsWith(",")) {
				valueWithUnit = "0" + valueWithUnit;
			}
			if (valueWithoutUnit.IsMatch(valueWithUnit)) {

				unit = new Unit((string)null);
				value = valueWithUnit.ToDouble(true);
			} else if (validValueWithUnitString.IsMatch(valueWithUnit)) {
				Match match = validValueWithUnitString.Match(valueWithUnit);
				unit = ParseUnit(match.Groups[4].Value+match.Groups[5].Value+match.Groups[6].Value);

				// The string converts to a Unit, so this compares base symbols only. Scaling by
				// 0.01 undoes the ×100 in Format.
				if (unit == "%") {
					value = match.Groups[1].Value.ToDouble(true) * 0.01;
				} else {
					// The factor is that of the prefix after the CurrentPrefix setter moved it to
					// an allowed one.
					value = match.Groups[1].Value.ToDouble(true) * unit.CurrentPrefixFactor;
				}
			} else if (validUnitString.IsMatch(valueWithUnit)) {
				value = 1;
				unit = ParseUnit(valueWithUnit);
			} else {
				throw new ArgumentException();
			}
		}

		static Unit ParseUnit(string unitString)
		{
			// Every part of the unit pattern is optional, so the match cannot fail. Setting
			// CurrentPrefix through the property moves a disallowed prefix down to the nearest
			// allowed one.
			Match match = validUnitString.Match(unitString);
			
			Unit u = new Unit(match.Groups[2].Value+match.Groups[3].Value);
			u.CurrentPrefix = (UnitPrefix)EnumDescription.GetEnumForDescription(typeof(UnitPrefix), match.Groups[1].Value);
			
			return u;
		}

		public static UnitPrefix GetPrefix(string valueWithUnit)
		{
			Match match = validUnitString.Match(ExtractUnitPart(valueWithUnit));
			if (match.Success) {
				return (UnitPrefix)EnumDescription.GetEnumForDescription(typeof(UnitPrefix), match.Groups[1].Value);
			} else {
				return UnitPrefix.None;
			}
		}
		public static double GetPrefixFactor(string valueWithUnit)
		{
			// Uses the prefix after that snapping, and the factor column of the parsed unit's
			// type.
			Unit u = ParseUnit(ExtractUnitPart(valueWithUnit));
			return GetFactorForPrefix(u.CurrentPrefix, u.unitType==UnitType.binary);
		}

		public static double GetFactorForPrefix(UnitPrefix prefix, bool binary)
		{
			// A prefix missing from the table gives 1; for binary units, prefixes below one give
			// 0.0.
			if (multiplicator.ContainsKey(prefix)) {
				if (!binary) {
					return multiplicator[prefix][0];
				} else {
					return multiplicator[prefix][1];
				}
			} else {
				return 1;
			}
		}
		#endregion

		#region Statische "Helferlein"
		public static UnitPrefix FindPrefixForValue(Unit unit, double value)
		{
			// Returns the first allowed prefix, in table order, whose factor the absolute value
			// reaches. Zero, or a value below every allowed factor, falls back to None.
			foreach (UnitPrefix pre in multiplicator.Keys) {
				if (unit.validPrefixes.Contains(pre)) {
					if (Math.Abs(value)>=multiplicator[pre][unit.unitType==UnitType.binary ? 1 : 0]) {
						return pre;
					}
				}
			}
			
			return UnitPrefix.None;
		}

		public static double Round(Unit unit, double value, int digits)
		{
			// Rounds in the scale Format would display, then scales back. For example, 1234.5 with
			// k chosen and 1 digit becomes 1.2345, then 1.2, then 1200.
			UnitPrefix prefix = FindPrefixForValue(unit, value);
			double multiplicator = Unit.multiplicator[prefix][unit.unitType==UnitType.binary ? 1 : 0];
			double finalValue = digits >= 0 ? Math.Round((value / multiplicator), digits) : value / multiplicator;
			
			return finalValue * multiplicator;
		}
		
		#endregion

		static string ExtractUnitPart(string valueWithUnit)
		{
			// Removes every number match, leaving only the unit text.
			return Regex.Replace(valueWithUnit, CommonRegularExpressions.NumberPattern, "").Trim();
		}

		#endregion

		#region Operatoren-Ãberladungen

		public static bool operator==(Unit a, Unit b)
		{
			if (((object)a) == ((object)b))
			{
				return true;
			}
			if (((object)a) == null || ((object)b) == null)
			{
				return false;
			}
			// Prefix, type and prefix lists are ignored here, which matches GetHashCode.
			return a.baseUnit == b.baseUnit;
		}

		public static bool operator !=(Unit a, Unit b)
		{
			return !(a == b);
		}

		public static implicit operator Unit(string s)
		{
			return new Unit(s);
		}

		public static implicit operator string(Unit u)
		{
			return u.ToString();
		}

		#endregion

		#region Properties

		public string BaseUnit {
			get {	return baseUnit; }
		}

		public UnitPrefix[] ValidPrefixes
		{
			// Returns a copy. A null assignment is ignored, and currentPrefix is not rechecked
			// against the new list.
			get { return validPrefixes.ToArray(); }
			set
			{
				if (value != null) {
					validPrefixes = new List<UnitPrefix>(value);
				}
			}
		}

		/// <summary>
		/// If currentPrefix is a valid Prefix for this unit, it's set,
		/// else it finds the highest validPrefix thats lower than the suggested currentPrefix
		/// </summary>
		public UnitPrefix CurrentPrefix
		{
			get { return currentPrefix; }
			set
			{
				if (validPrefixes.Contains(value)) {
					currentPrefix = value;
				} else {
					// For binary units a prefix below one supplies 0.0 here, which leads the
					// setter below to the smallest allowed prefix.
					CurrentPrefixFactor = multiplicator[value][(int)unitType];
				}
			}
		}

		public double CurrentPrefixFactor
		{
			// Casting unitType to an index assumes that metric and binary map to columns 0 and 1,
			// as the other lookups state explicitly.
			get { return multiplicator[currentPrefix][(int)unitType]; }
			set
			{
				
				// Keys run from the largest factor down: the first valid prefix not above value is
				// taken, and a value below all of them keeps the smallest valid prefix.
				foreach (UnitPrefix pre in multiplicator.Keys) {
					double factor = multiplicator[pre][(int)unitType];
					if (validPrefixes.Contains(pre)) {
						// With {k, None, m} allowed and a value of 0.5, k and then None are set
						// and passed, and m stays since 0.5 ≥ 0.001. If no prefix is allowed,
						// currentPrefix is left unchanged.
						currentPrefix = pre;
						if (value >= factor)
							return;
					}
				}
				
				
			}
		}

		public bool NoUnit
		{
			get
			{
				return string.IsNullOrEmpty(baseUnit);
			}
		}

		public UnitType UnitType
		{
			get { return unitType; }
			// Changes only the factor column; the prefix lists and the base symbol stay as they
			// are.
			set { unitType = value; }
		}
		
		public string UnitAndPrefix
		{
			get { return CurrentPrefix.Get() + baseUnit; }
		}

		/// <summary>
		/// The only data-contract member. The binary type travels as a trailing '@', and the setter
		/// re-parses the string into all four fields.
		/// </summary>
		[DataMember(Name = "Unit", Order = 1)]
		public string SerializedUnitString
		{
			get { return ToString() + (unitType == UnitType.binary ? "@" : ""); }
			set
			{
				Unit u = ParseUnit(value);
				baseUnit = u.baseUnit;
				validPrefixes = u.validPrefixes;
				unitType = u.unitType;
				currentPrefix = u.currentPrefix;
			}
		}
		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Delegates copying to ObjectCloner.
			return ObjectCloner.Clone(this);
		}

		#endregion
	}
}
