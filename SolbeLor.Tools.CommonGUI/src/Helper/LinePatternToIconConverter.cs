using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using SolbeLor.Tools.CommonGUI.Enumerations;

namespace SolbeLor.Tools.CommonGUI.Helper
{
	/// <summary>
	/// A value converter to conver the <see cref="LinePattern"/> value to a <see cref="ImageSource"/> so that the <see cref="ComboBox"/> can display the line icon according to the item value.
	/// </summary>
	[ValueConversion(typeof(LinePattern), typeof(ImageSource))]
	public class LinePatternToIconConverter : MarkupExtension, IValueConverter
	{
		/// <summary>
		/// Gets the line icon in <see cref="Line"/> object.
		/// </summary>
		/// <param name="pattern">The line pattern./</param>
		/// <param name="thickness">The thickness of the line icon.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public static Line GetLineIcon(LinePattern pattern, double thickness = 2)
		{
			// Dash lengths are multiples of the stroke thickness. At thickness 2, Dash {2,1} draws
			// 4-unit dashes with 2-unit gaps. Solid's zero gap draws an unbroken line.
			DoubleCollection strokeDashArray;

			// Every pattern of the enumeration has an icon. Any other value throws.
			switch (pattern)
			{
				case LinePattern.Solid:
					strokeDashArray = new DoubleCollection { 1, 0 };
					break;
				case LinePattern.Dash:
					strokeDashArray = new DoubleCollection { 2, 1 };
					break;
				case LinePattern.Dot:
					strokeDashArray = new DoubleCollection { 1, 1 };
					break;
				case LinePattern.DashDot:
					strokeDashArray = new DoubleCollection { 1.5, 1, 1, 1 };
					break;
				case LinePattern.SmallDot:
					strokeDashArray = new DoubleCollection { 0.5, 0.5 };
					break;
				case LinePattern.Dash_Dot_Dot_Dash_Dot_7px_7px_2px_1px_2px_1px_7px:
					strokeDashArray = new DoubleCollection { 3.5, 3.5, 1, 0.5, 1, 0.5, 3.5, 2.5 };
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(pattern), pattern, null);
			}

			return new Line
			{
				StrokeDashArray = strokeDashArray,
				X2 = 16,
				Stroke = Brushes.Black,
				StrokeThickness = thickness,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				VerticalAlignment = VerticalAlignment.Center,
			};
		}


		/// <inheritdoc />
		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Returning itself lets XAML use the converter inline, with no resource entry.
			return this;
		}

		/// <inheritdoc />
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Null and non-pattern values give no icon instead of throwing.
			if (!(value is LinePattern))
				return null;

			return GetLineIcon((LinePattern)value);
		}

		/// <inheritdoc />
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The conversion is one-way only.
			throw new NotSupportedException();
		}
	}
}
