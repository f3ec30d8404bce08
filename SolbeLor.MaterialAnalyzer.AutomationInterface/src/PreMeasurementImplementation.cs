/*
 * Exposes the pre-measurement options to COM clients and relays the progress of the current/delay
 * checker and the quality checker as events. Each option setter ignores an unchanged value, then
 * validates the new value through ValidateRange, which gets the property name from
 * CallerMemberName, and only then stores it. Validation, raising and aborting all reach the
 * running checkers and the sweep settings through the MeasurementImplementation passed to the
 * constructor. The internal Raise methods translate mid-layer event arguments into this
 * interface's event signatures.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.EventHelper;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.PreMeasurements;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events;
using SolbeLor.Spectano.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.Tools.Common.Helper;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.Logging;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
#pragma warning disable SA1600

   [ComSourceInterfaces(typeof(PreMeasurementEvents))]
   [Guid("52C1F4AD-1179-4BEA-BB1D-CDB569CDDD71")]
   [ClassInterface(ClassInterfaceType.None)]
   [ComVisible(true)]
   public class PreMeasurementImplementation : PreMeasurement
   {
      /// <summary>
      /// Raised with a check name, its state and the total number of quality checks; it is null
      /// when nobody has subscribed.
      /// </summary>
      public event PreMeasurementEventDelegates.QualityCheckStateDelegate QualityCheckerState;

      public event PreMeasurementEventDelegates.TimeDelayAndCurrentCheckerStateDelegate TimeDelayAndCurrentCheckerState;

      private double delayCurrentThreshold;
      private int delayTime;
      private bool enableCurrentThreshold;
      private bool enableDelayTime;

      public PreMeasurementImplementation(MeasurementImplementation measurementImplementation)
      {
         this.MeasurementImplementation = measurementImplementation;

         // These defaults equal the fields' initial values, so each setter returns at its equality
         // test and no validation runs during construction.
         this.DelayCurrentThreshold = 0;
         this.EnableCurrentThreshold = false;
         this.EnableDelayTime = false;
         this.CheckNoiseAndConnectivityProblems = false;
         this.DelayTime = 0;
      }

      public bool CheckNoiseAndConnectivityProblems { get; set; }

      public double DelayCurrentThreshold
      {
         get => this.delayCurrentThreshold;
         set
         {
            // An unchanged value skips validation, so reassigning the current value never throws,
            // even after the mode has changed.
            if(value.Equals(this.delayCurrentThreshold)) return;
            this.ValidateRange(value);
            this.delayCurrentThreshold = value;
         }
      }

      public bool EnableCurrentThreshold
      {
         get => this.enableCurrentThreshold;
         set
         {
            if(value == this.enableCurrentThreshold) return;
            // Only true is checked: enabling is rejected while the sweep settings are the FDS
            // implementation, and disabling is always allowed.
            this.ValidateRange(value);
            this.enableCurrentThreshold = value;
         }
      }

      public int DelayTime
      {
         get => this.delayTime;
         set
         {
            if(value == this.delayTime) return;
            this.ValidateRange(value);
            this.delayTime = value;
         }
      }

      public bool EnableDelayTime
      {
         get => this.enableDelayTime;
         set
         {
            if(value == this.enableDelayTime) return;
            this.ValidateRange(value);
            this.enableDelayTime = value;
         }
      }

      public void AbortPreMeasurement()
      {
         AsyncPump.Run(this.AbortPreMeasurementAsync);
      }

      public Task AbortPreMeasurementAsync()
      {
         Log.Write(() => $"Aborting Pre Measurement!", "PreMeasurement");
         // The skips run on a thread-pool task, and each checker is skipped only if it reports
         // that it is running, the current/delay checker first.
         return Task.Run(() =>
         {
            if(this.MeasurementImplementation.MeasurementTaskHandler.PreMeasurement.CurrentAndDelayChecker.IsRunning)
            {
               this.MeasurementImplementation.MeasurementTaskHandler.PreMeasurement.CurrentAndDelayChecker.Skip();
            }

            if(this.MeasurementImplementation.MeasurementTaskHandler.PreMeasurement.QualityChecker.IsRunning)
            {
               this.MeasurementImplementation.MeasurementTaskHandler.PreMeasurement.QualityChecker.Skip();
            }
         });
      }

      internal MeasurementImplementation MeasurementImplementation { get; set; }

      internal void RaiseQualityCheckerEvent(PresentResultCheckEventArgs args)
      {
         // ResultStatus is cast directly to QualityCheckState, so the two enumerations need
         // matching numeric values; the check count comes from the checker, not from args.
         this.QualityCheckerState?.Invoke(args.Name, (QualityCheckState)args.ResultStatus,
            this.MeasurementImplementation.MeasurementTaskHandler.PreMeasurement.QualityChecker.ChecksToBePerformed
               .NumberOfQualityChecks);
      }

      internal void RaiseCurrentOrTimeDelayCheckerState(PreMeasurementStatusEventArgs args)
      {
         // Current takes priority: when it is present, the delay values are not reported even if
         // set, and the threshold is sent as the second number.
         if(args.Current != null)
         {
            this.TimeDelayAndCurrentCheckerState?.Invoke(args.Status.ToPreMeasurementState(), args.Current.Value,
               this.DelayCurrentThreshold, PreMeasurementDelayType.CurrentCheck);
         }
         else if(args.TimeDelay != null && args.TotalTimeDelay != null)
         {
            // TimeDelay and TotalTimeDelay are both required; for example, TimeDelay 5 with
            // TotalTimeDelay null falls through to the WorkDone test.
            this.TimeDelayAndCurrentCheckerState?.Invoke(args.Status.ToPreMeasurementState(), args.TimeDelay.Value, args.TotalTimeDelay.Value,
               PreMeasurementDelayType.TimeDelay);
         }
         else if(args.Status.WorkDone())
         {
            // When Status.WorkDone() holds, the state is still reported with NaN for both numbers;
            // any other status without values raises no event.
            this.TimeDelayAndCurrentCheckerState?.Invoke(args.Status.ToPreMeasurementState(), double.NaN, double.NaN,
               PreMeasurementDelayType.UndefinedValues);
         }
      }

      /// <summary>
      /// newValue arrives boxed, so each branch unboxes it to its property's own type and runs only
      /// for that property's name, which means at most one check applies per call.
      /// </summary>
      private void ValidateRange(object newValue, [CallerMemberName] string propertyName = null)
      {
         if(propertyName == nameof(this.EnableCurrentThreshold) || propertyName == nameof(this.EnableDelayTime))
         {
            if((bool) newValue && this.MeasurementImplementation.MeasurementFrequencySweepSettings is
                  FdsFrequencySweepSettingsImplementation)
            {
               throw Resources.EnabelingPropertyNotAlllowedInMode.ToArgumentException(
                  propertyName,
                  Enumerations.MeasurementMode.FDS);
            }
         }

         // The bounds come from MaterialAnalyzerCommonDefinitions, and the message names the
         // property and both limits.
         if(propertyName == nameof(this.DelayCurrentThreshold) && !SimpleMath.IsBetween((double) newValue,
               MaterialAnalyzerCommonDefinitions.MinimumDelayMeasurementStartCurrent,
               MaterialAnalyzerCommonDefinitions.MaximumDelayMeasurementStartCurrent))
         {
            throw new ArgumentException(string.Format(Resources.ValueExceedsRange, propertyName,
               MaterialAnalyzerCommonDefinitions.MinimumDelayMeasurementStartCurrent,
               MaterialAnalyzerCommonDefinitions.MaximumDelayMeasurementStartCurrent));
         }

         if(propertyName == nameof(this.DelayTime) && !((int) newValue).IsBetween(
               MaterialAnalyzerCommonDefinitions.MinimumDelayMeasurementStartTime,
               MaterialAnalyzerCommonDefinitions.MaximumDelayMeasurementStartTime))
         {
            throw new ArgumentException(string.Format(Resources.ValueExceedsRange, propertyName,
               MaterialAnalyzerCommonDefinitions.MinimumDelayMeasurementStartTime,
               MaterialAnalyzerCommonDefinitions.MaximumDelayMeasurementStartTime));
         }
      }
   }

#pragma warning restore SA1600
}
