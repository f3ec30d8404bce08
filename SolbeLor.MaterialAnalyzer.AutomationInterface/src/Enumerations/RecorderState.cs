using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
   /// Contains possible states of the recorder
   /// </summary>
   [ComVisible(true)]
   [Guid("453E2E89-B0AE-4B2A-8414-8A44F7A4A29F")]
   public enum RecorderState
   {
      /// <summary>
      /// The recorder is initializing and has not been finnished
      /// </summary>
      Initializing,
      /// <summary>
      /// The recorder is currently recording
      /// </summary>
      Recording,
      /// <summary>
      /// The recorder is connected to the application but not recording
      /// </summary>
      Idle
   }
}
