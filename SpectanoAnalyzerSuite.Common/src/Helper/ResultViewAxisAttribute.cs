/*
 * Field attribute that tags a field with a ResultView and an axis number.
 */
using System;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.Helper
{
	[AttributeUsage(AttributeTargets.Field)]
	public class ResultViewAxisAttribute : Attribute
	{
		public ResultView ResultView { get; }

		public int AxisNumber { get; }

		public ResultViewAxisAttribute(ResultView view, int axis)
		{
			ResultView = view;
			AxisNumber = axis;
		}
	}
}
