/*
 * Holds the output voltages, depolarization time and noise suppression for a measurement, and
 * checks each numeric value as it is set. Each validated setter calls ValidateRange, and
 * CallerMemberName fills in the setter's own property name. A switch then routes the value to a
 * check that first reads the measurement mode from the owning MeasurementImplementation, so the
 * same value can pass in one mode and fail in another. The internal ValidateRange() lets callers
 * recheck the stored values later against whatever mode is current then.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Spectano = SolbeLor.Spectano;
using SpectanoCommon = SolbeLor.Spectano.Common;
using static SolbeLor.Spectano.Common.MaterialAnalyzerCommonDefinitions;


namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
#pragma warning disable SA1600

   using NoiseSuppression = Enumerations.NoiseSuppression;

   public class MeasurementSettingsImplementation : MeasurementSettings
   {
      #region FieldsAndProperties

      private readonly MeasurementImplementation measurementImplementation;
      /// <summary>
      /// Built on the first ValidateRange() call and reused afterwards, so the reflection lookup
      /// runs at most once per instance.
      /// </summary>
      private readonly Lazy<List<PropertyInfo>> measurementSettingsProperties;

      private int depolarizationTime;
      private double pdcOutputVoltage;
      private double fdsOutputVoltage;

      public double FdsOutputVoltage
      {
         get => this.fdsOutputVoltage;
         set
         {
            // The check throws before the assignment, so a rejected value leaves the previous
            // voltage in place.
            this.ValidateRange(value);
            this.fdsOutputVoltage = value;
         }
      }

      public double PdcOutputVoltage
      {
         get => this.pdcOutputVoltage;
         set
         {
            this.ValidateRange(value);
            this.pdcOutputVoltage = value;
         }
      }

      public int DepolarizationTime
      {
         get => this.depolarizationTime;
         set
         {
            // The int is widened to double before the check; for example, 0 always passes, because
            // the depolarization check returns before the bounds for zero.
            this.ValidateRange(value);
            this.depolarizationTime = value;
         }
      }

      /// <summary>
      /// This property has no range check in this class.
      /// </summary>
      public NoiseSuppression NoiseSuppression { get; set; }

      #endregion FieldsAndProperties

      internal MeasurementSettingsImplementation(MeasurementImplementation measurementImplementation)
      {
         this.measurementSettingsProperties = new Lazy<List<PropertyInfo>>(this.GetMeasurementSettingsProperties);
         this.measurementImplementation = measurementImplementation;
      }

      internal void ValidateRange()
      {
         // Each property's current value is unboxed to double and its name is passed explicitly,
         // so the switch applies the same check as the setter; names with no case are ignored.
         this.measurementSettingsProperties.Value.ForEach(p => { this.ValidateRange((double) p.GetValue(this), p.Name); });
      }

      private List<PropertyInfo> GetMeasurementSettingsProperties()
      {
         return this.GetProperties<double>(BindingFlags.Instance | BindingFlags.Public);
      }

      private void ValidatePdcOutputVoltageRange(double value)
      {
         // The PDC voltage is checked only outside FDS mode; in FDS mode any value is stored
         // unchecked.
         if(this.measurementImplementation.MeasurementFrequencySweepSettings.MeasurementMode == MeasurementMode.FDS)
            return;
         if(value < MinPdcOutputVoltage || value > MaxPdcOutputVoltage)
         {
            throw new ArgumentException(string.Format(Resources.OutputVoltageMustBeInRange, MinPdcOutputVoltage,
               MaxPdcOutputVoltage));
         }
      }

      private void ValidateFdsOutputVoltageRange(double value)
      {
         // This mirrors the PDC check: it is skipped in PDC mode and enforced in any other mode.
         if(this.measurementImplementation.MeasurementFrequencySweepSettings.MeasurementMode == MeasurementMode.PDC)
            return;
         if(value < MinFdsOutputVoltage || value > MaxFdsOutputVoltage)
         {
            throw new ArgumentException(string.Format(Resources.OutputVoltageMustBeInRange, MinFdsOutputVoltage,
               MaxFdsOutputVoltage));
         }
      }

      private void ValidateDepolarizationTimeRange(double value)
      {
         if(this.measurementImplementation.MeasurementFrequencySweepSettings.MeasurementMode == MeasurementMode.FDS)
            return;
         // Zero is accepted without consulting the bounds.
         if(value.Equals(0))
            return;
         if(value < MinDepolarizationTime || value > MaxDepolarizationTime)
         {
            throw new ArgumentException(string.Format(Resources.DepolarizationTimeMustBeInRange, MinDepolarizationTime,
               MaxDepolarizationTime));
         }
      }

      private void ValidateRange(double value, [CallerMemberName] string propertyName = null)
      {
         // Unknown names fall through with no check, so a new validated property needs its own
         // case here.
         switch(propertyName)
         {
            case nameof(this.PdcOutputVoltage):
               this.ValidatePdcOutputVoltageRange(value);
               break;
            case nameof(this.FdsOutputVoltage):
               this.ValidateFdsOutputVoltageRange(value);
               break;
            case nameof(this.DepolarizationTime):
               this.ValidateDepolarizationTimeRange(value);
               break;
         }
      }
   }

#pragma warning restore SA1600
}
