using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   /// Contains possible values for stop actions
   /// </summary>
	[ComVisible(true)]
	[Guid("898A8E5E-4EE5-4953-9DE3-8EF9FC320ACF")]
	public enum StopState
   {
      /// <summary>
      /// The device has abortet the current running measurement
      /// </summary>
		Stopped,
      /// <summary>
      /// Some kind of error occured; the device has not been set up; check log/messages carefully for reasons
      /// </summary>
		Error,
      /// <summary>
		/// The device has not aborted because it is being busy with something else
      /// That is, the device is e.g applying settings or uploading last measurement results from device
      /// Though it will return failed execution here, in few seconds, the device will become stopped
      /// </summary>
		DeviceIsBusy
   }
}
