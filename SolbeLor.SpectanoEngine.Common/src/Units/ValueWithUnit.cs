using System;
using System.ComponentModel;
using System.Linq;
using System.Globalization;
using System.Runtime.Serialization;
namespace SolbeLor.SpectanoEngine.Common.Units {
	/// <summary>
	/// This class represents an amount of a physical quantity expressed in 
	/// a specific measurement unit e.g. 5.4 s.
	/// </summary>
    [Serializable]
    [DataContract]
    [TypeConverter(typeof(ValueWithUnitTypeConverter))]
    public class ValueWithUnit: ICloneable, IComparable {
		private Unit unit;
		private double value;
        /// <summary>
        /// A negative value means no rounding. From 0 upward it is the decimal count used by the
        /// Value getter and by ToString(). The Precision setter clamps it to -1..15.
        /// </summary>
        private int precision = -1;

		/// <summary>
		/// Initializes a new instance of the ValueWithUnit class with a 
		/// specific value and measurement unit.
		/// </summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The measurement unit, as a class derived from 
		/// Unit eg s, ms, Ohm or Unit.NoUnit.</param>
		public ValueWithUnit(double value, Unit unit) {
			this.unit  = unit;
			this.value = value;
		}

        /// <summary>
        /// Initializes a new instance of the ValueWithUnit class with a 
        /// specific value and measurement unit.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="unit">The measurement unit, as a class derived from 
        /// Unit eg s, ms, Ohm or Unit.NoUnit.</param>
        /// <param name="precision">Decimal precision used in rounding operations.</param>
        public ValueWithUnit(double value, Unit unit, int precision )
            :this( value, unit )
        {
            this.precision = precision;
        }


        /// <summary>
        /// Initializes a new instance of the ValueWithUnit class with a 
        /// given value and a measurement unit expressed as a string. 
        /// For example new ValueWithUnit(23, "s") creates a value 23[s] 
        /// where [s] represents the measurement unit: seconds.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="baseUnit">Base measurement unit eg. s.</param>
        public ValueWithUnit(double value, string baseUnit) {
			unit = new Unit(baseUnit);
			this.value = value;
		}

		/// <summary>
		/// Initializes a new instance of the ValueWithUnit class with a 
		/// given value, base unit and prefix.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="baseUnit">Base measurement unit eg. s.</param>
        /// <param name="prefix">Unit prefix e.g. u (for micro) or m (for milli).</param>
		public ValueWithUnit(double value, string baseUnit, string prefix) {
            unit = new Unit(baseUnit, prefix);
			this.value = value;
		}

        /// <summary>
        /// Initializes a new instance of the ValueWithUnit class with a given
        /// value expressed as a string including the measurement unit e.g. 
        /// "565.4 mV" represents 565.4 millivolts.
        /// </summary>
        /// <param name="valueWithUnit">A string representation of the value including
        /// the measurement unit.</param>
        /// <example>new ValueWithUnit("565.4 mV") returns a ValueWithUnit object
        /// representing 565.4 millivolts.</example>
        public ValueWithUnit(string valueWithUnit) {
            // Both the unit and the number come from the one string, and precision keeps its
            // default of -1.
            Unit.Parse(valueWithUnit, out unit, out value);
		}

		/// <summary>
		/// Initializes a new instance of the ValueWithUnit class with a given
		/// value expressed as a string and the measurement unit separately.
		/// The measurement unit can be a base unit (just "V") possibly prefixed
		/// e.g. "mV" for millivolts.
		/// </summary>
		/// <param name="valueAsString">A string representation of the value i.e. "565.4".</param>
		/// <param name="baseUnit">The measurement unit.</param>
		/// <example>new ValueWithUnit("565.4", "V") creates an object representing 565.4[V].</example>
		/// <example>new ValueWithUnit("565.4", "mV") creates an object representing 565.4[m][V].</example>
		public ValueWithUnit(string valueAsString, string baseUnit) {
			unit = new Unit(baseUnit);
			// The unit has to be set here because ParseValueString only replaces the number.
			ParseValueString(valueAsString);
		}
		/// <summary>
		/// Method ParseValueString takes in a string expression of a value,
		/// substracts numbers from start of the string and assigns the values
		/// to the variables within the object. 
		/// </summary>
		/// <param name="s">Input string to be parsed to a value</param>
		public void ParseValueString( string s ) {
            Unit tempUnit;
            double tempValue;
            // The unit parsed from s is thrown away, so "5 ms" passed here keeps the object's
            // current unit and only the number is taken.
            Unit.Parse( s, out tempUnit, out tempValue );
            this.value = tempValue;
		}
		/// <summary>
		/// Returns a new ValueWithUnit object of an equal value, but in a different
		/// unit with a conversion factor between these two units.
		/// </summary>
		/// <param name="unit">The target unit for the new ValueWithUnit to be created.</param>
		/// <returns>Returns a new ValueWithUnit of a target unit specified in the
		/// parameter.</returns>
		public ValueWithUnit ConvertTo(Unit unit) {
			return UnitConverter.Convert(this, unit);
		}
		/// <summary>
		/// Returns a string representation of this instance with a unit e.g.
		/// "33 ms".
		/// </summary>
		/// <returns>Returns a string representation of this instance with a unit e.g.
		/// "33 ms".</returns>
		public override string ToString() {
			// Uses the stored precision, whereas the ToString(digits) overloads below ignore it.
			return unit.Format(value, precision);
		}

        /// <summary>
        /// Returns a string representation of this instance rounded to 
        /// the specified number of decimal points e.g. 
        /// 5.34456 ms -> "5.3 ms" if digits=2.
        /// </summary>
        /// <param name="digits">Number of decimals after the decimal 
        /// point delimeter.</param>
        /// <returns>Returns a string representation of this instance as a value
        /// and measurement unit rounded to the specified number of decimals.</returns>
        public string ToString(int digits) {
            return unit.Format(value, digits);
        }
        /// <summary>
        /// Returns a string representation of this instance rounded to 
        /// the specified number of decimal points e.g. 
        /// 5.34456 ms -> "5.3 ms" if digits=2.
        /// </summary>
        /// <param name="digits">Number of decimals after the decimal 
        /// point delimeter.</param>
        /// <param name="formatprovider">Allows to define several culture
        /// specific parameters used in formatting.</param>
        /// <returns>Returns a string representation of this instance as a value
        /// and measurement unit rounded to the specified number of decimals.</returns>
        public string ToString( int digits, CultureInfo formatprovider )
        {
            return unit.Format( value, digits, formatprovider );
        }

        public override bool Equals(object obj) {
            // Goes through operator ==, which converts one operand into the other's unit before
            // comparing the numbers. A non-ValueWithUnit obj becomes null and gives false.
            return obj as ValueWithUnit == this;
        }
        public override int GetHashCode() {
            // Equal values may be held in different units, so the hash cannot depend on the unit
            // or the stored number.
            return 0;
        }
        /// <summary>
        /// Takes in a string expression and returns a value with the unit
        /// additionally to the value with a unit, the parsed expression
        /// returns the expression with parsing errors, whereas the method
        /// ParseValueString does not.
        /// 
        /// To be accepted, the string must comprise a value (double) and a
        /// unit, mentioned in the UnitTable class.
        /// </summary>
        /// <param name="valueWithUnit"></param>
        /// <returns>Returns null if string is not parsable</returns>
        public static ValueWithUnit Parse(string valueWithUnit) {
            try {
                double tempValue;
                Unit tempUnit;
                Unit.Parse(valueWithUnit, out tempUnit, out tempValue);
                // The result carries the default precision of -1. Only ArgumentException is turned
                // into null; any other exception propagates.
                return new ValueWithUnit(tempValue, tempUnit);
            } catch (ArgumentException) {
                return null;
            }
        }

		/// <summary>
		/// Takes in a value as a double and a unit and returns a string
		/// representation that includes the unit in a metric format
		/// taking into account the unit prefix i.e.
		/// Format(0.01, "A") returns "10[A]" and Format(0.00001, "A") returns
		/// "10[u][A]".
		/// </summary>
		/// <returns>Returns a string representation of this instance with a value
		/// and a metric unit.</returns>
		public static string Format(double value, string unit) {
			return Format(value, new Unit(unit));
		}

		/// <summary>
		/// Takes in a value as a double and a unit and returns a string
		/// representation that includes the unit (with a prefix) with a given 
		/// number of decimals i.e.
		/// Format(0.01, "A", 2) returns "10.23[A]" and Format(0.00001, "A") returns
		/// "1.02[u][A]".
		/// </summary>
		public static string Format(double value, string unit, int digits) {
			return Format(value, new Unit(unit), digits);
		}

        /// <summary>
        /// Takes in a value as a double and a unit and returns a string
        /// representation that includes the unit (with a prefix) with a given 
        /// number of decimals i.e.
        /// Format(0.01, "A", 2) returns "10.23[A]" and Format(0.00001, "A") returns
        /// "1.02[u][A]".
        /// </summary>
        /// <param name="value">Measurement value formatted as a string.</param>
        /// <param name="unit">Measurement unit.</param>
        /// <param name="digits">Number of decimal points rounded to.</param>
        /// <param name="formatProvider">Formatprovider allows to specify 
        /// several culture specific parameters used in formatting.</param>
        /// <returns>Returns the string representation of a value and a measurement
        /// unit prettified.</returns>
		public static string Format(double value, string unit, int digits, CultureInfo formatProvider) {
            return Format(value, new Unit(unit), digits, formatProvider );
		}

		public static string Format(double value, Unit unit) {
			return unit.Format(value);
		}

		public static string Format(double value, Unit unit, int digits) {
			return unit.Format(value, digits);
		}

		public static string Format(double value, Unit unit, int digits, CultureInfo formatProvider) {
			return unit.Format(value, digits, formatProvider);
		}

		public static ValueWithUnit Max(params ValueWithUnit[] values) {
			if (values.Length == 0) {
				return null;
			}
			// All values are converted to the first value's unit, so the result is expressed in
			// that unit whichever element wins. A null element throws NullReferenceException.
			var u = values.First().Unit;
			var s = values.Select(v => v.ConvertTo(u));
			// Sorting is by the raw stored number, not the rounded Value. OrderByDescending is
			// stable, so among equal maxima the earliest one in the array is returned.
			return s.OrderByDescending(v => v.value).FirstOrDefault();
		}

		public static ValueWithUnit Min(params ValueWithUnit[] values) {
			if (values.Length == 0) {
				return null;
			}
			var u = values.First().Unit;
			var s = values.Select(v => v.ConvertTo(u));
			// Same rule as Max: the earliest of equal minima wins, and the result is in the first
			// value's unit.
			return s.OrderBy(v => v.value).FirstOrDefault();
		}

		/// <summary>
		/// Rounds a number to the specified number of decimals, taking into 
		/// account the actual unit used. For example, Round(0.01232[V], 2) 
		/// returns 12.3 and Round(0.0001232[V], 2) returns 123
		/// </summary>
		public static ValueWithUnit Round(ValueWithUnit value, int digits) {
			// Zero is returned as the same instance rather than a new object, and Unit.Round is
			// skipped.
			if (value.value == 0) {
				return value;
			}
			// The new object gets the default precision of -1. The rounding lives in the number
			// itself rather than in a precision setting.
			return new ValueWithUnit(Unit.Round(value.unit, (double)value, digits), value.unit);
		}

        /// <summary>
        /// Rounds a number to the specified number of decimals, taking into 
        /// account the actual unit used. For example, Round(0.01232[V], 2) 
        /// returns 12.3 and Round(0.0001232[V], 2) returns 123. Use when
        /// you want to get rounded value without the measurement unit.
        /// </summary>
        public static double RoundedValue(ValueWithUnit value, int digits)
        {
            if( value.value == 0 )
            {
                // The cast reads the raw field, so the precision setting is bypassed here too.
                return (double)value;
            }
            return Unit .Round( value.unit, (double) value, digits );
        }

        public static double GetRawValue(ValueWithUnit value) {
            return value.value;
        }

		#region Implicit conversions and unary operators
		/// <summary>
		/// Returns the raw field rather than the Value property, so precision is ignored. A null
		/// argument throws NullReferenceException.
		/// </summary>
		public static implicit operator double(ValueWithUnit valueWithUnit) {
			return valueWithUnit.value;
		}

		public static implicit operator string( ValueWithUnit valueWithUnit ) {
			return valueWithUnit.ToString();
		}
        /// <summary>
        /// Implicit conversion operator.
        /// </summary>
        /// <param name="s">String to be converted.</param>
        /// <returns></returns>
		public static implicit operator ValueWithUnit( string s ) {
            return new ValueWithUnit( s );
		}
        /// <summary>
        /// Implicit conversion operator.
        /// </summary>
        /// <param name="d">Double to be converted.</param>
        /// <returns></returns>
		public static implicit operator ValueWithUnit(double d) {
			// The empty unit string gives a value without a measurement unit.
			return new ValueWithUnit(d, "");
		}
        /// <summary>
        /// Unary minus operator.
        /// </summary>
        /// <param name="v1"></param>
        /// <returns></returns>
		public static ValueWithUnit operator -(ValueWithUnit v1) {
            // Keeps precision, like the scalar operators below.
            return new ValueWithUnit(-v1.value, v1.unit, v1.precision);
		}
		#endregion
		#region Arithmetics
        /// <summary>
        /// Adds two ValueWithUnit instances together.
        /// </summary>
        /// <param name="v1">Left hand side ValueWithUnit.</param>
        /// <param name="v2">Right hand side ValueWithUnit.</param>
        /// <returns></returns>
		public static ValueWithUnit operator +(ValueWithUnit v1, ValueWithUnit v2) {
            // v1 is converted into v2's unit for the sum, and the result is converted back to v1's
            // unit. For example, 1 s + 500 ms is computed as 1000 ms + 500 ms and returned as 1.5
            // s.
            ValueWithUnit tempUnit = v1.ConvertTo( v2.unit );
            // This == is the overload defined below. Its reference checks let a null result
            // compare without any conversion, and a null result is reported as units that cannot
            // be combined.
            if( tempUnit == null )
            {
                throw new ArgumentException( "Values of types " + v1.unit.ToString() + " and " + v2.unit.ToString() + " cannot be added!" );
            }
            // The larger precision of the two operands is given to the result, so -1 gives way to
            // any precision that is set.
            return new ValueWithUnit( tempUnit.Value + v2.value, v2.unit, Math.Max( v1.precision, v2.precision ) ).ConvertTo( v1.unit );
			
		}
        /// <summary>
        /// Subtracts two ValueWithUnit instances.
        /// </summary>
        /// <param name="v1">Lef hand side ValueWithUnit.</param>
        /// <param name="v2">Right hand side ValueWithUnit.</param>
        /// <returns></returns>
		public static ValueWithUnit operator -(ValueWithUnit v1, ValueWithUnit v2) {
            ValueWithUnit tempUnit = v1.ConvertTo( v2.unit );
            if( tempUnit == null )
            {
                throw new ArgumentException( "Values of types " + v1.unit.ToString() + " and " + v2.unit.ToString() + " cannot be added!" );
            }
            // Same order as addition: the subtraction happens in v2's unit, and the difference is
            // returned in v1's unit.
            return new ValueWithUnit( tempUnit.Value - v2.value, v2.unit, Math.Max( v1.precision, v2.precision ) ).ConvertTo( v1.unit );
		}
        /// <summary>
        /// Adds a right hand operand double to a left hand operand ValueWithUnit.
        /// </summary>
        /// <param name="v1">Left hand side ValueWithUnit.</param>
        /// <param name="d2">Right hand side double value.</param>
        /// <returns></returns>
		public static ValueWithUnit operator +(ValueWithUnit v1, double d2) {
            // The double is added to the stored number as is, with no unit conversion: 5 ms + 1
            // gives 6 ms.
            return new ValueWithUnit( v1.value + d2, v1.unit, v1.precision );
		}
        /// <summary>
        /// Subtracts right hand side double from a left hand side ValueWithUnit.
        /// </summary>
        /// <param name="v1">Left hand side ValueWithUnit.</param>
        /// <param name="d2">Right hand side double.</param>
        /// <returns></returns>
		public static ValueWithUnit operator -(ValueWithUnit v1, double d2) {
            return new ValueWithUnit( v1.value - d2, v1.unit, v1.precision );
		}
        /// <summary>
        /// Multiplies right hand side double by a left hand side ValueWithUnit.
        /// </summary>
        /// <param name="v1">Left hand side ValueWithUnit.</param>
        /// <param name="d2">Right hand side double.</param>
        /// <returns></returns>
		public static ValueWithUnit operator *(ValueWithUnit v1, double d2) {
            return new ValueWithUnit( v1.value * d2, v1.unit, v1.precision );
		}
        /// <summary>
        /// Divides a left hand side ValueWithUnit by right hand side double.
        /// </summary>
        /// <param name="v1">Left hand side ValueWithUnit.</param>
        /// <param name="d2">Right hand side double.</param>
        /// <returns></returns>
		public static ValueWithUnit operator /(ValueWithUnit v1, double d2) {
            return new ValueWithUnit( v1.value / d2, v1.unit, v1.precision );
		}
        /// <summary>
        /// Adds a left hand side double to right hand side ValueWithUnit.
        /// </summary>
        /// <param name="d1">Left hand side double.</param>
        /// <param name="v2">Right hand side ValueWithUnit.</param>
        /// <returns></returns>
		public static ValueWithUnit operator +(double d1, ValueWithUnit v2) {
			return v2 + d1;
		}
        /// <summary>
        /// Multiplies left hand side double with right hand side ValueWithUnit.
        /// </summary>
        /// <param name="d1">Left hand side double.</param>
        /// <param name="v2">Right hand side ValueWithUnit.</param>
        /// <returns></returns>
		public static ValueWithUnit operator *(double d1, ValueWithUnit v2) {
			return v2 * d1;
		}
        /// <summary>
        /// Subtracts right hand side ValueWithUnit from left hand side double.
        /// </summary>
        /// <param name="d1">Left hand side double.</param>
        /// <param name="v2">Right hand side ValueWithUnit.</param>
        /// <returns></returns>
		public static ValueWithUnit operator -(double d1, ValueWithUnit v2) {
            // The result keeps v2's unit, so 10 - 2 ms gives 8 ms.
            return new ValueWithUnit( d1 - v2.value, v2.unit, v2.precision );
		}
        /// <summary>
        /// Divides left hand side double by right hand side ValueWithUnit.
        /// </summary>
        /// <param name="d1">Left hand side double.</param>
        /// <param name="v2">Right hand side ValueWithUnit</param>
        /// <returns></returns>
		public static ValueWithUnit operator /(double d1, ValueWithUnit v2) {
            // Only the number is inverted; the unit stays v2's unit. A zero v2 gives infinity or
            // NaN, following double division.
            return new ValueWithUnit( d1 / v2.value, v2.unit, v2.precision );
		}
		#endregion
		#region Relational operators
        public static bool operator ==(ValueWithUnit v1, ValueWithUnit v2) {
			if ((object) v1 == (object) v2) {
				return true;
			}
			if ((object) v1 == null || (object) v2 == null) {
				return false;
			}
			// v2 is converted into v1's unit, and the numbers are then compared with exact double
			// equality.
			ValueWithUnit converted = v2.ConvertTo(v1.unit);
			return (object) converted != null && v1.value == converted.value;
		}
		public static bool operator !=(ValueWithUnit v1, ValueWithUnit v2) {
			return !(v1 == v2);
		}
        public static bool operator >(ValueWithUnit v1, ValueWithUnit v2) {
            try {
                // A null operand raises NullReferenceException, which is caught here, so any
                // comparison involving null is false in both directions.
                return v1.value > v2.ConvertTo( v1.unit ).value;
            } catch (NullReferenceException) {
                return false;
            }
		}
		public static bool operator <(ValueWithUnit v1, ValueWithUnit v2) {
            try {
                return v1.value < v2.ConvertTo( v1.unit ).value;
            } catch (NullReferenceException) {
                return false;
            }
		}
		public static bool operator >=(ValueWithUnit v1, ValueWithUnit v2) {
			// Two nulls give true through the reference check in ==, while null against a value
			// gives false.
			return v1 == v2 || v1 > v2;
		}
		public static bool operator <=(ValueWithUnit v1, ValueWithUnit v2) {
			return v1 == v2 || v1 < v2;
		}
		#endregion
        #region double comparisons
        public static bool operator ==( ValueWithUnit v1, double d2 )
        {
            // The double comparisons use the stored number as is, ignoring both unit and
            // precision.
            return v1.value == d2;
        }
        public static bool operator !=( ValueWithUnit v1, double d2 )
        {
            return !( v1.value == d2 );
        }
        public static bool operator ==( double d1, ValueWithUnit v2 )
        {
            return d1 == v2.value;
        }
	    public static bool operator !=( double d1, ValueWithUnit v2 )
	    {
            return !( d1 == v2.value );
	    }

	    public static bool operator >( ValueWithUnit v1, double d2 )
	    {
            return v1.value > d2;
	    }
	    public static bool operator <( ValueWithUnit v1, double d2 )
	    {
            return v1.value < d2;
	    }
	    public static bool operator >(double d1, ValueWithUnit v2)
	    {
            return d1 > v2.value;
	    }
        public static bool operator <( double d1, ValueWithUnit v2 )
        {
            return d1 < v2.value;
        }
        public static bool operator >=( ValueWithUnit v1, double d2 )
        {
            return v1.value >= d2;
        }
        public static bool operator <=( ValueWithUnit v1, double d2 )
        {
            return v1.value <= d2;
        }
        public static bool operator >=( double d1, ValueWithUnit v2 )
        {
            return d1 >= v2.value;
        }
        public static bool operator <=( double d1, ValueWithUnit v2 )
        {
            return d1 <= v2.value;
        }

        #endregion
        /// <summary>
        /// Value of the object as a Double.
        /// </summary>
        public double Value
		{
            set { this.value = value; }
            get
            {
                // The field keeps full resolution, and rounding is applied only when the value is
                // read.
                if (precision < 0)
                {
                    return value;
                }
                return System.Math.Round( value, precision );
		    }
		}

		public Unit Unit {
			get { return unit; }
		}
        /// <summary>
        /// Gets or Sets Precision of the value/unit.
        /// </summary>
        public int Precision
        {
            get { return precision; }
            // The upper clamp is 15 because Math.Round accepts at most 15 decimals. Anything below
            // -1 becomes -1, meaning no rounding.
            set { precision = Math.Min( Math.Max( -1, value ), 15 ); }
        }

        /// <summary>
        /// This function is used to serialize and deserialize 
        /// a value. It's also used in the property grid.
        /// The purpose of this function is to:
        /// 1.) Keep the original unit of the value, even though,
        /// the measurement instrument may be changing the unit. E.g.
        /// KH/s kHz or MHz.
        /// 2.) Save the value & unit as a single string.
        /// </summary>
        [DataMember(Name = "Value")]
        public string Text {
            set {
                Unit temp;
                double tempValue;
                // Parsing comes first so that the unit in the text can decide whether the current
                // unit is kept.
                Unit.Parse( value, out temp, out tempValue );
                // Keep the original unit, i.e., do not
                // parse the unit. Consider V -> mV states:
                // ValueWithUnit v = "0.45 V";
                // v.Text = "65 mV";
                // If the text is parsed, we have value = 65 mV, as is desirable.
                // if the text is not parsed, we have value = 65V, which is not
                // desirable.
                if( temp.NoUnit && unit != null && !unit.NoUnit )
                {
                    // A bare number keeps the current unit, so setting "65" on a value held in mV
                    // gives 65 mV.
                    this.value = tempValue;
                }
                else
                {
                    // Otherwise the text's unit replaces the current one. During deserialization
                    // the unit is still null, so this branch is taken.
                    unit = temp;
                    this.value = tempValue;
                }
            }
            // Formats with the current precision, so a set precision limits the digits that are
            // serialized.
            get { return ToString(); }
		}

        #region ICloneable implementation
        public object Clone()
        {
            return new ValueWithUnit( value, unit, precision );
        }
        #endregion

        #region IComparable implementation
        public int CompareTo(Object obj)
        {
            // A non-ValueWithUnit obj becomes null. Both comparisons with null are false, so it
            // compares as 0.
            ValueWithUnit other = obj as ValueWithUnit;
            if( other < this )
            {
                return 1;
            }
            if( other > this )
            {
                return -1;
            }
            return 0;
        }

        // Need to change the precision of deserialized object into default value = -1
        [OnDeserialized()]
        private void OnDeserialized(StreamingContext context)
        {
            // DataContract deserialization runs no constructors or field initializers. Without
            // this line precision would stay 0, and Value would round to whole numbers.
            precision = -1;
        }
        #endregion
	}
}
