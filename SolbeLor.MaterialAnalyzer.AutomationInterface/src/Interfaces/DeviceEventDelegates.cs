/*
 * Holds delegate types for device status changes and runtime errors, with the same signatures as
 * the DeviceEvents COM event interface.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces
{
   public class DeviceEventDelegates
   {
      public delegate void DeviceStatusChangedDelegate(DeviceStatus deviceStatus);

      public delegate void RuntimeErrorDelegate(string shortMessage, string message);
   }
}
