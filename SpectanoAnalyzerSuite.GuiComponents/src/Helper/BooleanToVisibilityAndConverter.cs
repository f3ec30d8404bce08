namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    /// <summary>
    /// Parent control visibility converter returning if all of the controls visibilities are true
    /// it is, otherwise false.
    /// </summary>
    public class BooleanToVisibilityAndConverter : MarkupExtension, IMultiValueConverter
    {
        #region Methods

        /// <summary>
        /// This method markup extension is required in xaml to use the converter without an resource prefix.
        /// </summary>
        /// <param name="serviceProvider">IServiceProvider instance.</param>
        /// <returns>BooleanToVisibilityAndConverter</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself allows inline use in XAML. Each usage creates its own instance.
            return this;
        }

        /// <summary>
        /// Converts values to an object of type Visibility.
        /// </summary>
        /// <param name="values">Value array.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not bool, such as an unset binding value, count as true. An empty
            // array therefore gives Visible, and only an explicit false collapses the element.
            return values.All(value => !(value is bool) || (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Converts back an object of type Visibility to multiple values.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="targetTypes">Target typese.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only. Visibility cannot be split back into several booleans.
            throw new NotSupportedException();
        }

        #endregion // Methods
    }
}
