using System;
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper
{
	/// <summary>
	/// These are the signaling events that are raised during a frequency sweep measurement
	/// </summary>
	[ComVisible(true)]
	[Guid("19CC42B7-8C08-4AF6-AF0A-AF4C60819E7F")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface FrequencySweepMeasurementEvents
	{
		/// <summary>
		/// Signal to indicate the execution progress of the measurement
		/// </summary>
		/// <param name="percentage">The execution percentage from 0 to 100% </param>
		/// <param name="remainingTime">The remaining time in milliseconds till the measurement has finished</param>
		/// <param name="totalTime">The total expected time of the measurement</param>
		[DispId(1)]
		void ExecutionProgressUpdate(int percentage, double remainingTime, double totalTime);

		/// <summary>
		/// Signal to indicate that a new FDS result is available that can then
		/// be fetched by <see cref="IFrequencySweepMeasurement.GetMeasurementData"/>
		/// </summary>
		[DispId(2)]
		void NewFdsResultAvailable();

		/// <summary>
		/// Signal to indicate that a new PDC result is available that can then
		/// be fetched by <see cref="IFrequencySweepMeasurement.GetMeasurementData"/>
		/// </summary>
		[DispId(3)]
		void NewPdcResultAvailable();

	}
}
