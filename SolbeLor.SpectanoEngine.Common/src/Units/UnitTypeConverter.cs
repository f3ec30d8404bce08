/*
 * Converts between strings and Unit for TypeDescriptor-based editors. Text becomes a Unit through
 * Unit.Parse, and a Unit becomes text through its ToString. Any other source or target type goes
 * to the TypeConverter base, which throws NotSupportedException.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    /// <summary>
    /// Lets property editors turn text into a Unit and back.
    /// </summary>
    public class UnitTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                // Any number the text carries is discarded, and only the parsed unit is returned.
                Unit.Parse(text, out Unit unit, out double _);
                return unit;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                // A null value, or one that is not a Unit, gives null rather than an exception.
                return (value as Unit)?.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
