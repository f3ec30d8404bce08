using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible states of one single quality check.
	/// For more quality checks and the according options check out <see cref="IPreMeasurements.ExecuteQualityCheck"/>
	/// </summary>
	[ComVisible(true)]
	[Guid("F3C897AE-66BF-4A93-B8FF-3F9D993BFD78")]
	public enum QualityCheckState
	{
		/// <summary>
		/// The state of the quality check is unknown, such that it could not been determined until now.
		/// Check again to get interpretable state
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// The quality check has passed
		/// </summary>
		Passed = 1,
		/// <summary>
		/// The quality check has passed with warnings. That is, the result might be usable, but 
		/// should be repeated or checked extensibly
		/// </summary>
		Warning = 2,
		/// <summary>
		/// The quality check has failed, that is, the result is unusable in most cases.
		/// <para>
		/// Unless another speed is configured for executing the measurement (like -> fasted -> medium -> accurate),
		/// it is recommended to either reduced the sweep range, change the settings of the intermediate curves
		/// or give a sample dimension hint in the measurement header <see cref="IFrequencySweepMeasurement.SetMeasurementHeader"/>
		/// to achieve better results
		/// </para>
		/// </summary>
		Failed = 3
	}
}
