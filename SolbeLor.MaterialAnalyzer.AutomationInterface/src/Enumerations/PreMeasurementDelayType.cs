using System;
using System.Runtime.InteropServices;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations
{
   /// <summary>
	/// Contains possible values for pre measurement delay type
	/// </summary>
   [ComVisible(true)]
   [Guid("D4A9071F-7FE7-4078-A6E6-497B962D28FC")]
   public enum PreMeasurementDelayType
	{
      /// <summary>
      /// The type of the pre measurement 'delay' is a time based 'hold voltage' delay
      /// </summary>
		TimeDelay,
      /// <summary>
      /// The type of the pre measurement 'delay' is a current checker, that is, an additional dc voltage is applied
      /// until the current falls below a given threshold (<see cref="">Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements.QualityCheckConfiguration.VoltageLowerBoundary"/>)
      /// for a given amount of time (<see cref="Interfaces.SweepConfiguration.FrequencySweepConfiguration.MinimumTimeStable"/>)
      /// </summary>
      CurrentCheck,

      /// <summary>
      /// There is currently no time delay or current checker active
      /// </summary>
      UndefinedValues
	}
}
