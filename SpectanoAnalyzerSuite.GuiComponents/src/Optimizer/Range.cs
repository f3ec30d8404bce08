/*
 * Holds optional axis bounds, a center value per axis and a scale, where null means a value is not
 * set.
 */
using System;

namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
	public class Range
	{
		#region Properties

		public double? Xmin { get; set; }
		public double? X { get; set; }
		public double? Xmax { get; set; }
		public double? Ymin { get; set; }
		public double? Y { get; set; }
		public double? Ymax { get; set; }
		public float? Scale { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Sets every property, including Scale, back to null.
		/// </summary>
		public void Reset()
		{
			this.ResetX();
			this.ResetY();
			this.Scale = null;
		}

		public void ResetX()
		{
			this.Xmin = null;
			this.X = null;
			this.Xmax = null;
		}

		public void ResetY()
		{
			this.Ymin = null;
			this.Y = null;
			this.Ymax = null;
		}

		#endregion
	}
}
