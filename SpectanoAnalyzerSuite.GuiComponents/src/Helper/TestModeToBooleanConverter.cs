using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    public partial class TestModeToBooleanConverter : MarkupExtension, IValueConverter
    {
        private readonly TestMode visibleMode;

        /// <summary>
        /// Stores the mode passed as the markup argument.
        /// </summary>
        public TestModeToBooleanConverter(TestMode modeToBeVisible)
        {
            this.visibleMode = modeToBeVisible;
        }

        #region IValueConverter members

        /// <summary>
        /// A test mode shows the parts of its own mode; the combined mode shows the FDS and the PDC
        /// parts as well.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is TestMode mode && (mode == this.visibleMode || mode == TestMode.Combined);
        }

        /// <summary>
        /// The converter is one-way; a binding that writes back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
