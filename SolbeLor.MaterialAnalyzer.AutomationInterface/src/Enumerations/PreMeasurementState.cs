using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible states of pre-measurements described in <see cref="IPreMeasurements"/>
	/// </summary>
	[ComVisible(true)]
	[Guid("9F627812-F747-47E3-95D3-A7A562E2EB6F")]
	public enum PreMeasurementState
	{
		/// <summary>
		/// Pre-measurements have been completed, such that you can go ahead and execute the
		/// real measurement of <see cref="IFrequencySweepMeasurement"/>
		/// </summary>
		Completed,

	   /// <summary>
	   /// Pre-measurements have been aborted such that the real measurement does not need to
	   /// be executed or must be restarted respectively
	   /// </summary>
	   Aborted = 2,

      /// <summary>
      /// Pre-measurements are currently running, please wait and check back
      /// </summary>
		Running = 3
	}
}
