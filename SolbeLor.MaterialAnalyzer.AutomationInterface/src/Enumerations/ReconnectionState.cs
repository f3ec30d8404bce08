using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
	/// <summary>
	/// Contains possible states returned by <see cref="IReconnectionMeasurement.StartReconnection"/>
	/// </summary>
	[ComVisible(true)]
	[Guid("2DF1FF2B-C14F-49C1-B06E-3F185D9EDF3F")]
	public enum ReconnectionState
   {
      /// <summary>
      /// Everything ok, reconnection has started
      /// </summary>
      Ok,

      /// <summary>
      /// Measurement has been reconnected but stopped unexpectedly.
      /// e.g. the cell was removed during reconnection
      /// </summary>
      Stopped,

      /// <summary>
      /// Members carry no explicit values, so inserting or reordering members shifts every later
      /// number seen by COM clients. Add new states only at the end.
      /// </summary>
      UploadFromDeviceFailed,

      /// <summary>
      /// The measurement is already attached on the device, there is no need for reconnecting.
      /// </summary>
      AlreadyAttached,
      
      /// <summary>
      /// The device is offline can reconnect till device is online again
      /// </summary>
      DeviceIsOffline,

      /// <summary>
      /// Cannot reconnect to measurements if there has not been a measurement run
      /// </summary>
      NoMeasurementRunning,

      /// <summary>
      /// Some kind of error occured; the device has not been set up; check log/messages carefully for reasons
      /// </summary>
      Error,

      /// <summary>
      ///   Command not supported for currently connected test cell (e.g. a reconnection after a second reference measurement)
      /// </summary>
      NotSupportedForCurrentTestCell
   }
}
