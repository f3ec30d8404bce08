using System;
using System.Drawing;
using System.Linq;
using System.Windows.Media;
using SolbeLor.Tools.ResourceLibrary;
using Color = System.Windows.Media.Color;

namespace SolbeLor.Tools.CommonGUI.Helper
{
	/// <summary>
	/// The helper extension methods of <see cref="Color"/>.
	/// </summary>
	public static class ColorExtensions
	{
		/// <summary>
		/// Gets the contrast color for given color.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The contrast color.</returns>
		public static Color ContrastColor(this Color color)
		{
			// Weighted luminance, with green counting most, inverted so that dark colours score
			// high. For pure red: 1 - 0.299 = 0.701, which gives white. For yellow (255,255,0): 1
			// - 0.886 = 0.114, which gives black.
			double brightness = 1 - (0.299 * color.R + 0.587 * color.G + 0.114 * color.B) / 255;
			byte bw = brightness < 0.5 ? (byte)0 : (byte)255;
		
			// The input alpha is ignored, so the result is always opaque.
			return Color.FromArgb(255, bw, bw, bw);
		}

		/// <summary>
		/// Gets the hue-saturation-brightness (HSB) hue value, in degrees, for this System.Windows.Media.Color structure.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The hue-saturation-brightness (HSB) hue value, in the range 0.0 through 360.0, for this System.Windows.Media.Color Color structure.</returns>
		public static float GetHue(this Color color)
		{
			// WPF Color has no HSB methods, so the channels are copied into System.Drawing.Color.
			// Its "brightness" is the HSL lightness (max+min)/2, which FromAhsb inverts.
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetHue();
		}

		/// <summary>
		/// Gets the hue-saturation-brightness (HSB) brightness value for this System.Windows.Media.Color structure.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The hue-saturation-brightness (HSB) brightness value, in the range 0.0 through 1.0, for this System.Windows.Media.Color Color structure.</returns>
		public static float GetBrightness(this Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetBrightness();
		}

		/// <summary>
		/// Gets the hue-saturation-brightness (HSB) saturation value for this System.Windows.Media.Color structure.
		/// </summary>
		/// <param name="color">The color.</param>
		/// <returns>The hue-saturation-brightness (HSB) saturation value, in the range 0.0 through 1.0, for this System.Windows.Media.Color Color structure.</returns>
		public static float GetSaturation(this Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetSaturation();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Color"/> struct from hue, saturation and brightness values.
		/// </summary>
		/// <param name="alpha">The alpha channel. Must be between 0 and 255.</param>
		/// <param name="hue">The hue value. It must be between 0 and 360.</param>
		/// <param name="saturation">The saturation. It must be between 0 and 1.</param>
		/// <param name="brightness">The brightness. It must be between 0 and 1.</param>
		/// <returns>The color structure.</returns>
		/// <exception cref="ArgumentOutOfRangeException"></exception>
		public static Color FromAhsb(byte alpha, float hue, float saturation, float brightness)
		{
			if (alpha > 255)
			{
				throw new ArgumentOutOfRangeException(nameof(alpha), alpha, string.Format(Exceptions.ValueMustBeWithinRange, 0, 255));
			}

			// A hue of 360 is accepted. It gives sextant 6, falls to the default case and yields
			// the same colour as 0.
			if (hue < 0 || hue > 360)
			{
				throw new ArgumentOutOfRangeException(nameof(hue), hue, string.Format(Exceptions.ValueMustBeWithinRange, 0, 360));
			}

			if (saturation < 0 || saturation > 1)
			{
				throw new ArgumentOutOfRangeException(nameof(saturation), saturation, string.Format(Exceptions.ValueMustBeWithinRange, 0, 1));
			}

			if (brightness < 0 || brightness > 1)
			{
				throw new ArgumentOutOfRangeException(nameof(brightness), brightness, string.Format(Exceptions.ValueMustBeWithinRange, 0, 1));
			}

			// With no saturation the colour is grey. Brightness 0.5 gives 127.5, which
			// Convert.ToByte rounds to even, 128.
			if (saturation.Equals(0f))
			{
				return Color.FromArgb(alpha, Convert.ToByte(brightness * 255.0f), Convert.ToByte(brightness * 255.0f), Convert.ToByte(brightness * 255.0f));
			}

			float fMax, fMin;

			// HSL chroma. Above half lightness, max = L + S(1-L) and min = 2L - max. Below it, max
			// = L(1+S) and min = L(1-S). For L=0.5 and S=1: max 1, min 0.
			if (brightness > 0.5f)
			{
				fMax = brightness - (brightness * saturation) + saturation;
				fMin = (brightness + (brightness * saturation)) - saturation;
			}
			else
			{
				fMax = brightness + (brightness * saturation);
				fMin = brightness - (brightness * saturation);
			}

			// The sextant is 0–5, or 6 only for hue 360.
			var iSextant = (int)Math.Floor(hue / 60f);
			if (hue >= 300f)
			{
				hue -= 360f;
			}
			// Even sextants end with a fraction in [0,1), so mid rises from min. Odd sextants end
			// with fraction-1 in [-1,0), so mid falls from max. Hue 90: sextant 1, 1.5-2 = -0.5,
			// so mid = min + 0.5(max-min).
			hue /= 60f;
			hue -= 2f * (float)Math.Floor(((iSextant + 1f) % 6f) / 2f);
		
				float fMid;
			if (iSextant % 2 == 0)
			{
				fMid = (hue * (fMax - fMin)) + fMin;
			}
			else
			{
				fMid = fMin - (hue * (fMax - fMin));
			}

			var max = Convert.ToByte(fMax * 255f);
			var mid = Convert.ToByte(fMid * 255f);
			var min = Convert.ToByte(fMin * 255f);
		
				// Red leads in sextants 0 and 5, green in 1 and 2, blue in 3 and 4. Hue 90 at full
				// saturation gives (128,255,0).
				switch (iSextant)
			{
				case 1:
					return Color.FromArgb(alpha, mid, max, min);
				case 2:
					return Color.FromArgb(alpha, min, max, mid);
				case 3:
					return Color.FromArgb(alpha, min, mid, max);
				case 4:
					return Color.FromArgb(alpha, mid, min, max);
				case 5:
					return Color.FromArgb(alpha, max, min, mid);
				default:
					return Color.FromArgb(alpha, max, mid, min);
			}
		}
	}
}
