using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using SolbeLor.Tools.CommonGUI.Enumerations;
using SolbeLor.Tools.CommonGUI.Helper;

namespace SolbeLor.Tools.CommonGUI.Styling
{
	/// <summary>
	/// The colours the <see cref="LineStyleGenerator"/> hands out, per <see cref="LineStyleType"/>.
	/// </summary>
	public static class LineColorRepository
	{
		private static readonly Dictionary<string, Color> TraceColors = new Dictionary<string, Color>
		{
			{ "Blue", Color.FromRgb(0, 92, 171) },
			{ "Red", Color.FromRgb(200, 30, 40) },
			{ "Green", Color.FromRgb(40, 150, 60) },
			{ "Orange", Color.FromRgb(240, 130, 0) },
			{ "Purple", Color.FromRgb(120, 60, 160) },
			{ "Cyan", Color.FromRgb(0, 160, 190) },
			{ "Brown", Color.FromRgb(140, 90, 40) },
			{ "Magenta", Color.FromRgb(210, 40, 150) },
		};

		private static readonly Dictionary<string, Color> CursorColors = new Dictionary<string, Color>
		{
			{ "Black", Color.FromRgb(0, 0, 0) },
			{ "DarkRed", Color.FromRgb(150, 0, 0) },
			{ "DarkBlue", Color.FromRgb(0, 0, 140) },
			{ "DarkGreen", Color.FromRgb(0, 100, 0) },
		};

		private static readonly Dictionary<string, Color> ReferenceColors = new Dictionary<string, Color>
		{
			{ "Gray", Color.FromRgb(110, 110, 110) },
			{ "SteelBlue", Color.FromRgb(70, 130, 180) },
			{ "Olive", Color.FromRgb(128, 128, 0) },
			{ "Teal", Color.FromRgb(0, 128, 128) },
		};

		/// <summary>
		/// Gets the distinct base colours per line type, in the order they are handed out.
		/// </summary>
		public static Dictionary<LineStyleType, Dictionary<string, Color>> BaseColors { get; } = new Dictionary<LineStyleType, Dictionary<string, Color>>
		{
			{ LineStyleType.Trace, TraceColors },
			{ LineStyleType.Solid, TraceColors },
			{ LineStyleType.Default, TraceColors },
			{ LineStyleType.Cursor, CursorColors },
			{ LineStyleType.NotStippled, ReferenceColors },
		};

		/// <summary>
		/// Gets the eased colour tables per line type: the hues of the base colours in a colour wheel order,
		/// each followed by a lighter shade, so that neighbouring numbers get related colours.
		/// </summary>
		public static Dictionary<LineStyleType, List<Color>> ColorTable { get; } = BaseColors.ToDictionary(p => p.Key, p => Ease(p.Value.Values));

		/// <summary>
		/// Gets the 0-based index of a colour in the eased table (<paramref name="useEasedColors"/>) or in the base
		/// colours of the type; -1 when the colour is not in the table.
		/// </summary>
		public static int GetColorIndex(LineStyleType type, Color color, bool useEasedColors)
		{
			var table = useEasedColors ? ColorTable[type] : BaseColors[type].Values.ToList();
			return table.IndexOf(color);
		}

		private static List<Color> Ease(IEnumerable<Color> colors)
		{
			var result = new List<Color>();
			foreach (var color in colors.OrderBy(c => c.GetHue()).ThenBy(c => c.GetBrightness()))
			{
				result.Add(color);
				var lighter = ColorExtensions.FromAhsb(255, color.GetHue(), color.GetSaturation(), System.Math.Min(1f, color.GetBrightness() + 0.2f));
				if (!result.Contains(lighter))
				{
					result.Add(lighter);
				}
			}

			return result;
		}
	}
}
