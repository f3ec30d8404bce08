using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper
{
	/// <summary>
	/// This interface provides all signaling events that indicate device states
	/// </summary>
	[ComVisible(true)]
   [Guid("97BCD641-1DB2-4508-A7F9-167C369CBC6E")]
   [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
   public interface DeviceEvents
   { 

		/// <summary>
		/// Occurs when the status of the device has changed <see cref="DeviceStatus"/>
		/// </summary>
		[DispId(1)]
		void DeviceStatusChanged(DeviceStatus deviceStatus);

		/// <summary>
		/// Occurs when a runtime error occured inside the application.
		/// That is for example, lost connection to device, test cell removed, ...
		/// </summary>
		[DispId(2)]
		void RuntimeError(string shortMessage, string message);
   }
}
