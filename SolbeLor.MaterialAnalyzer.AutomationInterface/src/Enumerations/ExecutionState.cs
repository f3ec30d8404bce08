using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   ///   Contains possible states returned by <see cref="IFrequencySweepMeasurement.StartExecution" /> and
   /// <see
   ///    cref="IPolarizationDepolarizationCurrentMeasurement.StartExecution" />
   ///   and <see cref="IReconnectionMeasurement.StartReconnection" />
   /// </summary>
   [ComVisible(true)]
   [Guid("A4685C03-4BC5-473E-89DD-2F2DAA81B413")]
   public enum ExecutionState
   {
      /// <summary>
      ///   Everything ok, measurement has started
      /// </summary>
      Ok = 0,

      /// <summary>
      ///   Measurement has been reconnected but stopped unexpectedly.
      ///   e.g. the cell was removed during reconnection
      /// </summary>
      Stopped = 1,

      /// <summary>
      ///   Some kind of error occured; the device has not been set up; check log/messages carefully for reasons
      /// </summary>
      Error = 2,

      /// <summary>
      ///   A measurement is already running; so the customer has to wait till the other measurement has finished or to abort
      ///   it
      /// </summary>
      DeviceIsBusy = 3,

      /// <summary>
      ///   Command not supported for currently connected test cell (e.g. a reconnection after a second reference measurement)
      /// </summary>
      NotSupportedForCurrentTestCell = 4
   }
}
