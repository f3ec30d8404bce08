/*
 * Maps a bound value to one of two configured results by comparing it with a fixed object, and
 * maps the true result back to that object.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace SolbeLor.Tools.GUI.Helper
{
    [ExcludeFromCodeCoverage]
    public class EqualsCheckConverter : MarkupExtension, IValueConverter
    {
        public object EqualsObject { get; set; }
        public object True { get; set; }
        public object False { get; set; }

        public EqualsCheckConverter(
            object equals,
            object trueValue,
            object falseValue = null)
        {
            EqualsObject = equals;
            True = trueValue;
            False = falseValue;
        }

        public override object ProvideValue(IServiceProvider serviceProvider) =>
            this;

        public virtual object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Object.Equals is type-sensitive: a boxed int 3 matches an EqualsObject of int 3 but
            // not the string "3". A non-match returns False, which is null unless one was given.
            if (EqualsObject.Equals(value))
            {
                return True;
            }
            return False;
        }

        public virtual object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture)
        {
            // Only the True result converts back; any other value, including False, yields null.
            if (True.Equals(value))
            {
                return EqualsObject;
            }
            return null;
        }
    }
}
