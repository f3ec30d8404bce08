using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SolbeLor.Tools.GUI.Helper
{
    /// <summary>
    ///     Converts a bool to <see cref="Visibility"/>: the value given as visible value gives
    ///     <see cref="Visibility.Visible"/>, the other <see cref="Visibility.Collapsed"/>.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverter : IValueConverter
    {
        private readonly bool visibleValue;

        public BooleanToVisibilityConverter() : this(true)
        {
        }

        /// <param name="visibleValue">The bool value that is shown as visible.</param>
        public BooleanToVisibilityConverter(bool visibleValue)
        {
            this.visibleValue = visibleValue;
        }

        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool flag && flag == this.visibleValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible ? this.visibleValue : !this.visibleValue;
        }
    }
}
