using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SolbeLor.Tools.CommonGUI.Enumerations;

namespace SolbeLor.Tools.CommonGUI.Styling
{
	/// <summary>
	/// Provides casual line/point styles dynamically.
	/// </summary>
	public static class LineStyleGenerator
	{
		/// <summary>
		/// Determines the style of a line of the given type with the given width. With <paramref name="applyLineColor"/> or
		/// <paramref name="applyPointColor"/> the first colour not used in <paramref name="styleList"/> is taken (the style has
		/// one colour for line and points); otherwise the first colour of the type.
		/// </summary>
		public static LineStyle GetStyle(LineStyleType type, int widthLine, bool applyLineColor, bool applyPointColor, List<LineStyle> styleList)
		{
			var style = GetStyle<LineStyle>(type, 1, true, true, applyLineColor || applyPointColor ? styleList : null);
			style.Weight = widthLine;
			style.SaveDefault();
			return style;
		}

		/// <summary>
		/// Determines the style of the trace in the chart.
		/// </summary>
		/// <param name="type">The trace type, <see cref="LineStyleType"/>.</param>
		/// <param name="number">The trace number. The first available color is used, and the weight or point shape is changed if there are more traces than colors.</param>
		/// <param name="useEasedColors">if set to <c>true</c> the number represents the index of the color map table. Otherwise this number is interpreted as ever distinct colors.</param>
		/// <param name="usePointShapes">if set to <c>true</c> return point including point shape.</param>
		/// <param name="activeLineStyles">The current line styles.</param>
		public static TStyle GetStyle<TStyle>(LineStyleType type, int number, bool useEasedColors = true, bool usePointShapes = false, List<LineStyle> activeLineStyles = null) where TStyle : LineStyle, new()
		{
			// Unless eased colours are requested, the base colours of the type are used in their
			// dictionary order. GetColorIndex gets the same flag so that the index it returns
			// refers to this same table.
			var colorTable = !useEasedColors
				? LineColorRepository.BaseColors[type].Values.ToList()
				: LineColorRepository.ColorTable[type];

			if (activeLineStyles != null && activeLineStyles.Count > 0)
			{
				// Takes the first colour in table order that no active style uses, either as its
				// current colour or as its default colour.
				var sColor = colorTable.FirstOrDefault(c => !activeLineStyles.Any(s => s.Color == c || s.Default?.Color == c));
				// FirstOrDefault yields default(Color) when every colour is taken.
				if (sColor != default(Color))
				{
					// Trace numbers are 1-based. The recursive call passes null styles, so it
					// builds the style straight from the number.
					var deColoredNumber = LineColorRepository.GetColorIndex(type, sColor, useEasedColors) + 1;
					return GetStyle<TStyle>(type, deColoredNumber, useEasedColors, usePointShapes, null);
				}

				// Every colour is in use. Search each level in turn, weights from 1 or shape
				// numbers from 0, for a colour not yet paired with that level.
				var extraMulNumber = 0;

				do
				{
					if (usePointShapes)
					{
						// Copied to a local so the lambda reads this iteration's level.
						var nextShape = extraMulNumber;

						sColor = colorTable.FirstOrDefault(c => !activeLineStyles.Any(s => (s.PointShapeNumber == nextShape || s.Default.PointShapeNumber == nextShape) && (s.Color == c || s.Default?.Color == c)));
					}
					else
					{
						var nextWeight = (extraMulNumber + 1);

						sColor = colorTable.FirstOrDefault(c => !activeLineStyles.Any(s => (s.Weight == nextWeight || s.Default.Weight == nextWeight) && (s.Color == c || s.Default?.Color == c)));
					}

					extraMulNumber++;

				} while (sColor == default(Color));

				// The loop counted one past the level where the free colour was found.
				var newNumber = (extraMulNumber - 1) * colorTable.Count + LineColorRepository.GetColorIndex(type, sColor, useEasedColors) + 1;
				return GetStyle<TStyle>(type, newNumber, useEasedColors, usePointShapes, null);
			}

			var style = new TStyle
			{
				Type = type,
				Color = colorTable[(number - 1) % colorTable.Count],
				Pattern = type == LineStyleType.Trace ? LinePattern.Solid : LinePattern.Dash,
			};

			// Every colourTable.Count numbers move up one level. With 8 colours, numbers 1–8 give
			// 0 and 9–16 give 1, so number 10 gets colour index 1 with weight 2 or shape 1. The
			// number must be at least 1, because 0 makes the colour index -1 and the indexer
			// throws.
			var extraNumber = Convert.ToInt32(Math.Floor((number - 1.0) / colorTable.Count));

			if (usePointShapes)
				style.PointShapeNumber = extraNumber;
			else
				style.Weight = extraNumber + 1;

			style.SaveDefault();

			return style;
		}
	}
}
