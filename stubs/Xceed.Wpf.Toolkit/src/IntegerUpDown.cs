// Stand-in for the outside library Xceed.Wpf.Toolkit, written from its callers (the options
// view): an integer entry field with a lower bound, shown as a text box.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Lets the user enter a whole number that is not below Minimum. Value binds two-way by default.
    /// </summary>
    public class IntegerUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(int?), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceValue));

        public static readonly DependencyProperty MinimumProperty =
            DependencyProperty.Register(nameof(Minimum), typeof(int), typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(int.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        static IntegerUpDown()
        {
            var box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding(nameof(Value))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                ConverterCulture = CultureInfo.CurrentCulture
            });
            TemplateProperty.OverrideMetadata(typeof(IntegerUpDown),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(IntegerUpDown)) { VisualTree = box }));
        }

        /// <summary>The number entered; null when the field is empty.</summary>
        public int? Value
        {
            get => (int?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>The smallest number allowed; a smaller Value is raised to it.</summary>
        public int Minimum
        {
            get => (int)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            var upDown = (IntegerUpDown)d;
            if (value is int number && number < upDown.Minimum) return upDown.Minimum;
            return value;
        }
    }
}
