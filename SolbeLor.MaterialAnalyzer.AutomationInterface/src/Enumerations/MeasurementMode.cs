using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible measurement modes
	/// </summary>
	[ComVisible(true)]
	[Guid("516A255E-6CAF-4B1E-B9C7-C1C699A11D0F")]
	public enum MeasurementMode
	{
		/// <summary>
		/// Sweep will be configured for <see cref="MaterialAnalyzer.MidLayer.Measurements.FrequencyDomain"/>
		/// </summary>
		FDS,
		/// <summary>
		/// Sweep will be configured for <see cref="MaterialAnalyzer.MidLayer.Measurements.TimeDomain"/>
		/// </summary>
		PDC,
		/// <summary>
		/// Sweep will be configured for <see cref="MaterialAnalyzer.MidLayer.Measurements.Combined"/>
		/// </summary>
		Combined,
	}
}
