using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible device states
	/// </summary>
	[ComVisible(true)]
	[Guid("2C5FA01E-1449-4B8F-9D7E-395E5A134370")]
	public enum DeviceStatus
	{
		/// <summary>
		/// The device is connected, ready and waiting for commands
		/// </summary>
		Online = 0,
		/// <summary>
		/// The device is disconnected from the application
		/// </summary>
		Offline = 1,
		/// <summary>
		/// The device is in error state; check there for the cause of the error
		/// </summary>
		Error = 2,
		/// <summary>
		/// There is data available that can fetched by <see cref="IFrequencySweepMeasurement.GetMeasurementData"/> 
		/// </summary>
		DataAvailable = 3,
		/// <summary>
		/// There is a measurement with new data that can then be fetched by <see cref="IFrequencySweepMeasurement.GetMeasurementData"/> 
		/// </summary>
		NewDataAvailable = 4,
		/// <summary>
		/// The device is executing a measurement
		/// </summary>
		MeasurementRunning = 5,
		/// <summary>
		/// There is an operation running like applying settings, uploading data a.s.o
		/// </summary>
		Busy = 6,
		/// <summary>
		/// The device is aborting the current running measurement
		/// </summary>
		AbortingMeasurement = 7,
		/// <summary>
		/// The device is shutting down
		/// </summary>
		IsShuttingDown = 8,
      /// <summary>
      /// The device is shut down
      /// </summary>
      IsDown = 9
	}
}
