using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    /// <summary>
    /// True when the bound axis scale is the scale passed as the markup argument, e.g. to enable the
    /// range inputs of the scale an axis shows.
    /// </summary>
    public class ResultScaleToBooleanConverter : MarkupExtension, IValueConverter
    {
        private readonly ResultScale scale;

        public ResultScaleToBooleanConverter(ResultScale scale)
        {
            this.scale = scale;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ResultScale resultScale && resultScale == this.scale;
        }

        /// <summary>
        /// The converter is one-way; a binding that writes back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
