using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Results;


namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording
{
   /// <summary>
   /// Managed delegate signatures for recorder events. The PDC delegate fires separately from the
   /// event raised once both currents have been evaluated.
   /// </summary>
   public class RecorderEventDelegates
   {
      /// <summary>
      /// Recording event of FDS result has been received
      /// </summary>
      /// <param name="recorderFdsResult">Result of the given FDS measurement</param>
      public delegate void FdsResultAvailableDelegate(RecorderFdsResult recorderFdsResult);


      /// <summary>
      /// Recording event of PDC result has been received. The event is not fired after
      /// both depolarization and polarization has been completed.
      /// An own event is fired after both currents have been evaluated/calculated
      /// </summary>
      /// <param name="recorderPdcResult">Result of the given PDC measurement</param>
      public delegate void PdcResultAvailableDelegate(RecorderPdcResult recorderPdcResult);

      /// <summary>
      /// Recorder status has been changed.
      /// That is e.g. the recorder starts or stop recording
      /// </summary>
      /// <param name="recorderStatus">Current status of the recorder</param>
      public delegate void RecorderStatusChangedDelegate(RecorderState recorderStatus);

   }
}
