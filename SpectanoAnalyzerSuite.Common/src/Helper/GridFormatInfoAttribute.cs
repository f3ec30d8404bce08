/*
 * Attaches grid cell formatting to a type, enum member, field or parameter. It sets the impedance
 * calculation, the resolution and unit for both the plain and the percent display, the multiplier
 * format, and the cursor grid update provider.
 */
using System;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.Helper
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Parameter)]
	public class GridFormatInfoAttribute : Attribute
	{
		public ImpedanceCalculationType ImpedanceCalculation { get; }

		public int Resolution { get; }

		public int PercentResolution { get; }

		public string Unit { get; }

		public string PercentUnit { get; }

		public GridMultiplierFormat MultiplierFormat { get; }

		public CursorGridCellUpdateProvider UpdateProvider { get; }

		public GridFormatInfoAttribute(ImpedanceCalculationType calculation, int resolution, int percentResolution, string unit, string percentUnit, GridMultiplierFormat multiplierFormat, CursorGridCellUpdateProvider updateProvider = CursorGridCellUpdateProvider.Default)
		{
			ImpedanceCalculation = calculation;
			Resolution = resolution;
			PercentResolution = percentResolution;
			Unit = unit;
			PercentUnit = percentUnit;
			MultiplierFormat = multiplierFormat;
			// UpdateProvider falls back to CursorGridCellUpdateProvider.Default when the caller
			// omits it.
			UpdateProvider = updateProvider;
		}
	}
}
