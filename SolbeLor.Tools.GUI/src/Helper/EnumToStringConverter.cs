/*
 * Converts enum values to display text and back for WPF bindings. Both directions return null for
 * null input, then call the static type checks, which throw ArgumentException on a mismatch.
 * Forward text is the member's DisplayAttribute name or else its field name, and the backward
 * lookup accepts either form. ProvideValue returns the instance, so the converter can be used
 * inline in XAML.
 */
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.ResourceLibrary;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;

namespace SolbeLor.Tools.GUI.Helper
{
    [ValueConversion(typeof(Enum), typeof(string))]
    public class EnumToStringConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            CheckSourceType(typeof(Enum), value);
            CheckTargetType(typeof(string), targetType);

            // For a defined value ToString gives the member name, which finds its field; a
            // combined flags value such as "Read, Write" or an undefined number has no such field
            // and yields null.
            var enumField = value.GetType().GetField(
                    value.ToString(),
                    BindingFlags.Public | BindingFlags.Static);

            if (enumField == null)
            {
                Log.Write(
                        () => $"{Exceptions.BitFieldsNotSupported}: {value}",
                        nameof(value),
                        LogLevel.Warning,
                        this);

                // After the warning, the raw ToString text is returned, so the binding still shows
                // something.
                return value.ToString();
            }

            // When the attribute or its name is missing, the field's own name is used.
            return enumField
                    .GetCustomAttribute<DisplayAttribute>()
                    ?.GetName()
                   ?? enumField.Name;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            CheckSourceType(typeof(string), value);
            // With covariance off, the target must be Enum or derive from it, so an object target
            // is rejected here though Convert accepts one.
            CheckTargetType(typeof(Enum), targetType, false);

            var stringValue = (string)value;
            // Each field is tested for an exact, case-sensitive match on its name, then on its
            // display name; the first match wins.
            foreach (var field in targetType.GetFields(
                    BindingFlags.Public | BindingFlags.Static))
            {
                if (field.Name == stringValue)
                {
                    return field.GetValue(null);
                }
                var attribute = field.GetCustomAttribute<DisplayAttribute>();
                if (attribute != null && attribute.GetName() == stringValue)
                {
                    return field.GetValue(null);
                }
            }
            throw new ArgumentException(
                string.Format(Exceptions.EnumValueNotFound, stringValue),
                nameof(value));
        }

        public override object ProvideValue(IServiceProvider serviceProvider) =>
                this;

        private static void CheckSourceType(Type supportedSourceType, object value)
        {
            if (!supportedSourceType.IsInstanceOfType(value))
            {
                throw new ArgumentException(
                    string.Format(CultureInfo.CurrentCulture,
                            Exceptions.ValueNotOfType,
                            supportedSourceType.Name), nameof(value));
            }
        }

        private static void CheckTargetType(Type supportedType, Type requestedType,
                bool covariance = true)
        {
            // && binds tighter than ||, so a target equal to or derived from the supported type
            // always passes; covariance also admits wider targets, e.g. object for string.
            if (covariance && requestedType.IsAssignableFrom(supportedType) ||
                supportedType.IsAssignableFrom(requestedType))
            {
                return;
            }
            throw new ArgumentException(
                string.Format(
                        CultureInfo.CurrentCulture,
                        Exceptions.TargetNotExtendingType,
                        requestedType.Name,
                        supportedType.Name), nameof(requestedType));
        }
    }
}
