using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible states returned by <see cref="IReconnectionMeasurement.UploadLastMeasurementData"/>
	/// </summary>
	[ComVisible(true)]
	[Guid("19CD2135-6014-4403-90BF-A3D289E50AC3")]
	public enum UploadState
	{
      /// <summary>
      /// Everything is ok, upload has been run or is pending
      /// </summary>
		Ok,
      /// <summary>
      /// The measurement is already attached on the device, there is no need for uploading last measurement
      /// </summary>
		AlreadyAttached,
      /// <summary>
      /// The device is offline can not upload anything
      /// </summary>
		DeviceIsOffline,
      /// <summary>
      /// There has no measurement run yet that data could be uploaded
      /// </summary>
		NoDataAvailable,
      /// <summary>
      /// Something went wrong during upload; check error messages carefully
      /// </summary>
		UploadFromDeviceFailed,
      /// <summary>
      /// Measurement is still running; measurement has to be aborted or needs to finish
      /// </summary>
		MeasurementIsRunning,
      /// <summary>
      ///   Command not supported for currently connected test cell (e.g. a reconnection after a second reference measurement)
      /// </summary>
      NotSupportedForCurrentTestCell
   }
}
