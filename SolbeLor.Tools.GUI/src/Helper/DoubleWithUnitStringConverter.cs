using System;
using System.Globalization;
using System.Windows.Data;
using SolbeLor.Tools.Common.Units;

namespace SolbeLor.Tools.GUI.Helper
{
    /// <summary>
    ///     Shows a number with its unit, e.g. "12.50 mm", or with an SI prefix, e.g. "1.50 kHz".
    /// </summary>
    [ValueConversion(typeof(double?), typeof(string))]
    public class DoubleWithUnitStringConverter : IValueConverter
    {
        private readonly string unit;
        private readonly string formatString;
        private readonly bool showExponentialSymbols;

        /// <param name="unit">The unit behind the number.</param>
        /// <param name="formatString">The number format, e.g. "F2"; none gives the general format.</param>
        /// <param name="showExponentialSymbols">Whether the number is shown with an SI prefix.</param>
        public DoubleWithUnitStringConverter(string unit, string formatString, bool showExponentialSymbols)
        {
            this.unit = unit;
            this.formatString = formatString;
            this.showExponentialSymbols = showExponentialSymbols;
        }

        /// <summary>
        ///     Formats a number (null or anything else gives an empty text) in the given culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double? number;
            try
            {
                number = value == null ? (double?)null : System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException)
            {
                return string.Empty;
            }

            if (!number.HasValue)
            {
                return string.Empty;
            }

            var representation = new DoubleRepresentation(number, this.unit, this.showExponentialSymbols);
            var format = string.IsNullOrEmpty(this.formatString) ? "G" : this.formatString;
            var text = representation.Mantissa.Value.ToString(format, culture ?? CultureInfo.CurrentCulture);
            return $"{text} {representation.Symbol}{representation.Unit}".TrimEnd();
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
