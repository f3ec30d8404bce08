/*
 * Lets type-descriptor consumers, such as property grids or config binders, convert Interval
 * values to and from text: strings parse through the Interval(string) constructor, and intervals
 * format through Interval.ToString().
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Types;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    /// <summary>
    /// Converter from System.String to Interval type.
    /// </summary>
    public class IntervalTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override object ConvertTo(ITypeDescriptorContext context,
            CultureInfo culture, object value, Type destinationType)
        {
            // The culture and destinationType arguments are not consulted, so the text format is
            // whatever Interval.ToString() produces.
            return (value as Interval).ToString();
        }

        public override object ConvertFrom(ITypeDescriptorContext context,
            CultureInfo culture, object value)
        {
            // Parsing rules and the handling of malformed text are left entirely to the
            // Interval(string) constructor.
            return new Interval(value as string);
        }
    }



}
