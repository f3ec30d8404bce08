using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   /// Contains possible states returned by <see cref="IFrequencySweepMeasurement.ApplySettings"/>
   /// </summary>
   [ComVisible(true)]
   [Guid("B7BB20D4-CBCA-4646-94F3-A65DE90FF94F")]
   public enum ApplyState
   {
      /// <summary>
      /// Everything ok, settings have been applied; the device is set up ready for executing a measurement
      /// </summary>
      Started = 0,
      /// <summary>
      /// Some kind of error occured; the device has not been set up; check log/messages carefully for reasons
      /// </summary>
      Error = 1,
      /// <summary>
      /// A measurement is already running; so the customer has to wait till the other measurement has finished or to abort it
      /// </summary>
      DeviceIsBusy = 2
   }
}
