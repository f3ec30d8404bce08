using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using Measurement = SpectanoAnalyzerSuite.Common.Settings.Measurement;

namespace SpectanoAnalyzerSuite.GuiComponents.Helper
{
	/// <summary>
	/// The data context of the settings screen of a sample measurement (with test cell, sample
	/// thickness and vacuum capacitance).
	/// </summary>
	public class MeasurementDataContext : MeasurementDataContextBase<Measurement>
	{
		public MeasurementDataContext(SweepSettings sweepSettings, Measurement measurement, TestCellSettings testCellSettings, IFileContainer file, ISpectanoApp spectanoApp)
			: base(sweepSettings, measurement, testCellSettings, file, spectanoApp)
		{
		}
	}
}
