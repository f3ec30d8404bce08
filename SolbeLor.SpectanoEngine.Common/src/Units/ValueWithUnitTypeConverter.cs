/*
 * Converts text to and from ValueWithUnit. A string input is passed to the ValueWithUnit string
 * constructor, and output text comes from ValueWithUnit.ToString. Any other type goes to the base
 * TypeConverter.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace SolbeLor.SpectanoEngine.Common.Units
{
    public class ValueWithUnitTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // String is the only source type reported as convertible, so the base fallback in
            // ConvertFrom is reached only when ConvertFrom is called directly with another type.
            return (sourceType == typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                // All parsing happens in the ValueWithUnit constructor, and the culture argument
                // is not passed to it.
                return new ValueWithUnit(value as string);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return (destinationType == typeof(string));
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return (value as ValueWithUnit).ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
