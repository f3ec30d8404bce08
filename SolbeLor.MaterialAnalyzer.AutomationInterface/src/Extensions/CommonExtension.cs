using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Common.Calculation;
using static SolbeLor.SpectanoEngine.Data.ConversionSettings;
using EngineTrend = SolbeLor.SpectanoEngine.Data.TrendAnalysis.Trend;
using SpectanoDeviceState = SolbeLor.MaterialAnalyzer.MidLayer.Enumerations.DeviceStatus;
using RecorderApplicationState = SolbeLor.MaterialAnalyzer.DeviceMonitor.MonitorStatus;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions
{
   /// <summary>
   /// Maps engine, mid-layer and monitor values onto the COM-visible enums of this interface. Each
   /// mapper uses an explicit fallback, so an engine value with no public counterpart never reaches
   /// scripts as a raw number.
   /// </summary>
   public static class CommonExtension
   {
      /// <summary>
      /// Converts the fds and pdc conversion time.
      /// </summary>
      /// <param name="conversionPeriod">The conversion period.</param>
      /// <returns></returns>
      public static LookAhead Convert(this FdsPdcConversionTime conversionPeriod)
      {
         // Any value not matched below falls through to default(LookAhead), so a new
         // FdsPdcConversionTime member silently gets that default instead of failing.
         if (conversionPeriod == FdsPdcConversionTime.One_Divided_t)
            return LookAhead.One_Divided_By_t;

         if (conversionPeriod == FdsPdcConversionTime.LastFrequencyPoint)
            return LookAhead.Last_Point_Of_Sweep_C_Inf;

         if (conversionPeriod == FdsPdcConversionTime.OneTenth_Divided_t)
            return LookAhead.One_Tenth_Divided_By_t;

         return default(LookAhead);
      }

      /// <summary>
      /// Converts the specified trend.
      /// </summary>
      /// <param name="trend">The trend.</param>
      /// <returns></returns>
      public static AutomationInterface.Enumerations.Trend Convert(this EngineTrend trend)
      {
         // Unrecognized engine trends become Unknown. NotAvailable is never produced here.
         switch (trend)
         {
            case EngineTrend.SteadilyAscending:
               return AutomationInterface.Enumerations.Trend.SteadilyAscending;
            case EngineTrend.SteadilyDescending:
               return AutomationInterface.Enumerations.Trend.SteadilyDescending;
            case EngineTrend.Constant:
               return AutomationInterface.Enumerations.Trend.Constant;
            case EngineTrend.Unsteady:
               return AutomationInterface.Enumerations.Trend.Unsteady;
            default:
               return AutomationInterface.Enumerations.Trend.Unknown;
         }
      }

      /// <summary>
      /// Converts the specified status.
      /// </summary>
      /// <param name="status">The status.</param>
      /// <returns></returns>
      public static DeviceStatus Convert(this SpectanoDeviceState status)
      {
         // IsShuttingDown and IsDown are never produced by this mapping. Any unmatched mid-layer
         // state is reported as Error rather than Online, so scripts treat it as a fault.
         switch (status)
         {
            case SpectanoDeviceState.Offline:
               return DeviceStatus.Offline;
            case SpectanoDeviceState.Online:
               return DeviceStatus.Online;
            case SpectanoDeviceState.AbortingMeasurement:
               return DeviceStatus.AbortingMeasurement;
            case SpectanoDeviceState.Busy:
               return DeviceStatus.Busy;
            case SpectanoDeviceState.DataAvailable:
               return DeviceStatus.DataAvailable;
            case SpectanoDeviceState.NewDataAvailable:
               return DeviceStatus.NewDataAvailable;
            case SpectanoDeviceState.Error:
               return DeviceStatus.Error;
            case SpectanoDeviceState.MeasurementRunning:
               return DeviceStatus.MeasurementRunning;
            default:
               return DeviceStatus.Error;
         }
      }

      /// <summary>
      /// Converts a string to argument exception.
      /// </summary>
      /// <param name="message">The message.</param>
      /// <param name="args">The arguments.</param>
      /// <returns></returns>
      public static ArgumentException ToArgumentException(this string message, params object[] args)
      {
         // The message is used as a composite format string. A literal brace in it, or fewer args
         // than its placeholders, makes string.Format throw FormatException instead of returning
         // the exception.
         return new ArgumentException(string.Format(message, args));
      }

      /// <summary>
      /// Checks if an int is between two boundaries without including the boundaries
      /// </summary>
      /// <param name="value">The value to check</param>
      /// <param name="lowerBoundary">The lower boundary</param>
      /// <param name="upperBoundary">The upper boundary</param>
      /// <returns>True, if it is between. False otherwise</returns>
      public static bool IsBetween(this int value, int lowerBoundary, int upperBoundary)
      {
         // Both bounds are excluded. For example, 5.IsBetween(1, 5) is false and 3.IsBetween(1, 5)
         // is true.
         return value.IsBetween(lowerBoundary, upperBoundary, false, false);
      }

      /// <summary>
      /// Checks if an int is between two boundaries with including the boundaries, if set
      /// </summary>
      /// <param name="value">The value to check</param>
      /// <param name="lowerBoundary">The lower boundary</param>
      /// <param name="upperBoundary">The upper boundary</param>
      /// <param name="includingLower">True, to include the lower boundary</param>
      /// <param name="includingUpper">True, to include the upper boundary</param>
      /// <returns></returns>
      public static bool IsBetween(this int value, int lowerBoundary, int upperBoundary, bool includingLower, bool includingUpper)
      {
         // Bounds may be given in either order. For example, (7, 2) is treated as (2, 7).
         if (upperBoundary < lowerBoundary)
         {
            SimpleMath.Swap(ref lowerBoundary, ref upperBoundary);
         }

         var valueIsBetween = value > lowerBoundary && value < upperBoundary;

         // When the bounds are equal, only the inclusive flags can make this true. For example,
         // 4.IsBetween(4, 4, true, false) is true, while the exclusive overload always returns
         // false for equal bounds.
         var valueIsOneOfTheBoundaries = (includingLower && value == lowerBoundary) || (includingUpper && value == upperBoundary);

         return valueIsBetween || valueIsOneOfTheBoundaries;
      }

      /// <summary>
      /// Converts the curve value to base FDS result.
      /// </summary>
      /// <param name="curveValue">The curve value.</param>
      /// <param name="vacuumCapacitance">The vacuum capacitance.</param>
      /// <returns></returns>
      public static BaseFdsResult ToBaseFdsResult(this FdsCurveValue curveValue, double vacuumCapacitance)
      {
         // Real and imaginary parts of the measured complex capacitance are passed separately,
         // together with the vacuum capacitance given by the caller.
         return new BaseFdsResult(curveValue.Frequency, curveValue.ComplexC.Real, curveValue.ComplexC.Imag,
            vacuumCapacitance);
      }

      /// <summary>
      /// Converts a command success into an execution success
      /// That is, that can be used for different responses inside the interface.
      /// That is, to signal success or failure to the customer
      /// </summary>
      /// <param name="state">if set to <c>true</c> [success].</param>
      /// <param name="falseCondition">In case of false, which command shall be returned</param>
      /// <returns></returns>
      public static StopState ToStopState(this bool state, StopState falseCondition = StopState.Error)
      {
         // Only the failure value is configurable. Success always maps to Stopped.
         return state ? StopState.Stopped : falseCondition;
      }

      /// <summary>
      /// Converts a command success into an execution success
      /// That is, that can be used for different responses inside the interface.
      /// That is, to signal success or failure to the customer
      /// </summary>
      /// <param name="state">if set to <c>true</c> [success].</param>
      /// <param name="falseCondition">In case of false, which command shall be returned</param>
      /// <returns></returns>
      public static ApplyState ToApplyState(this bool state, ApplyState falseCondition = ApplyState.Error)
      {
         // Success always maps to Started. Failure defaults to Error, but callers may pass
         // DeviceIsBusy instead.
         return state ? ApplyState.Started : falseCondition;
      }

      /// <summary>
      /// Unmatched monitor states report Idle, so an unexpected state looks like a connected
      /// recorder that is not recording.
      /// </summary>
      public static RecorderState ToRecorderState(this RecorderApplicationState state)
      {
         switch (state)
         {
            case RecorderApplicationState.Done:
               return RecorderState.Idle;
            case RecorderApplicationState.Initializing:
               return RecorderState.Initializing;
            case RecorderApplicationState.Processing:
               return RecorderState.Recording;
            default:
               return RecorderState.Idle;
         }
      }

      /// <summary>
      /// The automation state of a current and delay check: a failed check counts as aborted, any
      /// other finished one as completed.
      /// </summary>
      public static PreMeasurementState ToPreMeasurementState(this PreMeasurementStatus state)
      {
         switch (state)
         {
            case PreMeasurementStatus.Running:
               return PreMeasurementState.Running;
            case PreMeasurementStatus.Aborted:
            case PreMeasurementStatus.Failed:
               return PreMeasurementState.Aborted;
            default:
               return PreMeasurementState.Completed;
         }
      }

      /// <summary>
      /// Determines whether pre-measurement state implies a finished work with positive result
      /// </summary>
      /// <param name="state">The state.</param>
      /// <returns>
      ///   <c>true</c> if [is positive state] [the specified state]; otherwise, <c>false</c>.
      /// </returns>
      public static bool WorkDone(this PreMeasurementStatus state)
      {
         // Unknown counts as done, alongside Passed and Warning. Only the remaining states keep
         // the pre-measurement pending.
         return state == PreMeasurementStatus.Passed || state == PreMeasurementStatus.Warning ||
                state == PreMeasurementStatus.Unknown;
      }
      /// <summary>
      /// Gets all properties.
      /// </summary>
      /// <param name="obj">The object.</param>
      /// <param name="bindingFlags">The binding flags.</param>
      /// <returns></returns>
      public static List<PropertyInfo> GetProperties(this object obj, BindingFlags bindingFlags)
      {
         // Throws NullReferenceException when obj is null. Properties are taken from the runtime
         // type, not the static one.
         return obj.GetType().GetProperties(bindingFlags).ToList();
      }

      /// <summary>
      /// Gets all properties of special type.
      /// </summary>
      /// <typeparam name="T">The type of the properties to extract</typeparam>
      /// <param name="obj">The object.</param>
      /// <param name="bindingFlags">The binding flags.</param>
      /// <returns>All properties of the specified type.</returns>
      public static List<PropertyInfo> GetProperties<T>(this object obj, BindingFlags bindingFlags)
      {
         // Matches the exact property type only. Properties of derived or nullable types are not
         // included.
         return obj.GetProperties(bindingFlags).Where(p => p.PropertyType == typeof(T)).ToList();
      }
   }
}
