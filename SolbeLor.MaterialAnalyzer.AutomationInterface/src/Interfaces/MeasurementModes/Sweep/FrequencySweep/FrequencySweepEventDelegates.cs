/*
 * Delegate types that mirror the three frequency sweep events: a progress update with percentage
 * and times, and two parameterless signals for new FDS and PDC results.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep
{
   public class FrequencySweepEventDelegates
   {
      public delegate void ExecutionProgressUpdateDelegate(int percentage, double remainingMin, double totalMin);

      public delegate void NewFdsResultAvailableDelegate();

      public delegate void NewPdcResultAvailableDelegate();
   }
}
