using System;
using System.ComponentModel;
using System.Globalization;
using SolbeLor.SpectanoEngine.Common.Units;

namespace SolbeLor.SpectanoEngine.Common.Conversion
{
    /// <summary>
    /// Conversions between text, numbers and other types that the engine shares.
    /// </summary>
    public static class TypeConversionExtensions
    {
        /// <summary>
        /// Reads a number written in invariant form ("0.5", "1e-3").
        /// </summary>
        public static double ToDouble(this string value)
        {
            return ToDouble(value, false);
        }

        /// <summary>
        /// Reads a number. With <paramref name="anyDecimalSeparator"/> a comma counts as the decimal
        /// separator too, so "0,5" and "0.5" both give 0.5.
        /// </summary>
        public static double ToDouble(this string value, bool anyDecimalSeparator)
        {
            string text = value.Trim();
            if (anyDecimalSeparator)
            {
                text = text.Replace(',', '.');
            }
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a number in invariant form with digits and a dot only, no exponent ("0.025"), which
        /// <see cref="ToDouble(string)"/> reads back.
        /// </summary>
        public static string ToString(double value)
        {
            return value.ToString("0.###############", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a value of the given base unit with the fitting prefix, e.g. 1500 with "Hz" gives "1.5 kHz".
        /// </summary>
        public static string Format(this double value, string unit, int digits)
        {
            return new Unit(unit).Format(value, digits);
        }

        /// <summary>
        /// Amplitude ratio in decibels (20·log10).
        /// </summary>
        public static double ToDB(this double value)
        {
            return 20.0 * Math.Log10(value);
        }

        public static T ConvertTo<T>(this object value)
        {
            return (T)ConvertTo(value, value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts <paramref name="value"/> to <paramref name="type"/>: enums from names or numbers,
        /// anything through a type converter, else through <see cref="Convert.ChangeType(object, Type, IFormatProvider)"/>.
        /// </summary>
        public static object ConvertTo(this object source, object value, Type type, IFormatProvider formatProvider)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
            {
                return value is string name ? Enum.Parse(target, name, true) : Enum.ToObject(target, value);
            }
            if (value is string text)
            {
                TypeConverter converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(typeof(string)))
                {
                    return converter.ConvertFrom(null, formatProvider as CultureInfo ?? CultureInfo.InvariantCulture, text);
                }
            }
            return System.Convert.ChangeType(value, target, formatProvider);
        }
    }
}
