/*
 * Supplies PDC sampling-point borders to the shared sweep-settings logic in
 * FrequencySweepSettingsBase and otherwise hands the measurement straight to the base constructor.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;
using SpectanoCommon=SolbeLor.Spectano.Common;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
#pragma warning disable SA1600

   public class PdcFrequencySweepSettingsImplementation : FrequencySweepSettingsBase
   {
      internal PdcFrequencySweepSettingsImplementation(MeasurementImplementation measurementImplementation) : base(
         measurementImplementation)
      {
      }

      /// <summary>
      /// Creates a fresh borders object on every read rather than caching one.
      /// </summary>
      protected override SpectanoCommon.SamplingPointsSettingsBordersBase SamplingPointsSettings =>
         new SpectanoCommon.PdcSamplingPointsSettingsBorders();
   }

#pragma warning restore SA1600
}
