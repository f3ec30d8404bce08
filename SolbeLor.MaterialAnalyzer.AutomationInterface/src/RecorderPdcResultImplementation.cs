/*
 * An immutable, COM-visible result that carries one recorded PDC current, whether it is a
 * polarization current, and its trend.
 */
using System.Runtime.InteropServices;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Results;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
#pragma warning disable SA1600

   [Guid("2DDED69B-8DF7-483C-953E-7935121DAFD8")]
   [ClassInterface(ClassInterfaceType.None)]
   [ComVisible(true)]
   public class RecorderPdcResultImplementation : RecorderPdcResult
   {
      public double Current { get; }

      public bool IsPolarizationCurrent { get; }

      public Trend Trend { get; }

      /// <summary>
      /// Only code in this assembly can create results, and all three values are fixed here because
      /// the properties have no setters.
      /// </summary>
      internal RecorderPdcResultImplementation(double current, bool isPolarizationCurrent, Trend trend)
      {
         this.Current = current;
         this.IsPolarizationCurrent = isPolarizationCurrent;
         this.Trend = trend;
      }
   }

#pragma warning restore SA1600
}
