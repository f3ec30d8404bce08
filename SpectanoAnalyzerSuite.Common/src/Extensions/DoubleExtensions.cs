using System;
using SolbeLor.SpectanoEngine.Common.Calculation;
using Math = System.Math;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
    /// <summary>
    /// Temperature conversion, tolerant comparison and rounding helpers for measurement values.
    /// </summary>
    public static class DoubleExtensions
    {
        /// <summary>
        /// Values are rounded to this many decimal places (not significant digits) to match the
        /// engine's resolution.
        /// </summary>
        private const int RoundToEngineDigits = 7;

        /// <summary>
        ///     Converts the given temparature from "Kelvin" to "Celsius"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double KelvinToCelsius(this double temperature)
        {
            return temperature - 273.15;
        }

        /// <summary>
        ///     Converts the given temparature from "Kelvin" to "Celsius"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double? KelvinToCelsius(this double? temperature)
        {
            return temperature.HasValue ? temperature.Value.KelvinToCelsius() : (double?)null;
        }

        /// <summary>
        /// Converts the given temparature from "Celsius" to "Kelvin"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double CelsiusToKelvin(this double temperature)
        {
            return temperature + 273.15;
        }

        /// <summary>
        /// Converts the given temparature from "Celsius" to "Kelvin"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double? CelsiusToKelvin(this double? temperature)
        {
            return temperature.HasValue ? temperature.Value.CelsiusToKelvin() : (double?)null;
        }

        /// <summary>
        /// Converts the given temparature from "Kelvin" to "Fahrenheit"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double KelvinToFahrenheit(this double temperature)
        {
            // The local holds Celsius despite its name; e.g. 300 K gives 26.85 °C and then 80.33
            // °F.
            double kelvinTemperature = temperature.KelvinToCelsius();
            return kelvinTemperature * 1.8d + 32.0d;
        }

        /// <summary>
        /// Converts the given temparature from "Kelvin" to "Fahrenheit"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double? KelvinToFahrenheit(this double? temperature)
        {
            return temperature.HasValue ? temperature.Value.KelvinToFahrenheit() : (double?)null;
        }

        /// <summary>
        /// Converts the given temparature from "Fahrenheit" to "Kelvin"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double FahrenheitToKelvin(this double temperature)
        {
            // e.g. 212 °F gives 100 °C and then 373.15 K.
            double temperatureCelsius = (temperature - 32.0d) / 1.8d;
            return temperatureCelsius.CelsiusToKelvin();
        }

        /// <summary>
        /// Converts the given temparature from "Fahrenheit" to "Kelvin"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double? FahrenheitToKelvin(this double? temperature)
        {
            return temperature.HasValue ? temperature.Value.FahrenheitToKelvin() : (double?)null;
        }

        /// <summary>
        /// Converts the given temparature from "Celcisus" to "Fahrenheit"
        /// </summary>
        /// <param name="temperature">Temperature to be converted</param>
        /// <returns></returns>
        public static double CelsiusToFahrenheit(this double temperature)
        {
            return temperature * 1.8d + 32.0d;
        }

        /// <summary>
        /// Two nulls or two NaNs count as equal; a value against null or NaN never does. The
        /// default tolerance is 1e-12, and the comparison is strict, so a difference exactly equal
        /// to the tolerance is unequal.
        /// </summary>
        public static bool EqualsTo(this double? value, double? valueToBeCompared, double maximumDifferenceAllowed = 0.000000000001) //1 pF difference
        {
            if (!value.HasValue && !valueToBeCompared.HasValue)
                return true;
            if (!value.HasValue || !valueToBeCompared.HasValue)
                return false;
            if (double.IsNaN(value.Value) && double.IsNaN(valueToBeCompared.Value))
                return true;
            if (double.IsNaN(value.Value) || double.IsNaN(valueToBeCompared.Value))
                return false;
            return Math.Abs(value.Value - valueToBeCompared.Value) < maximumDifferenceAllowed;
        }

        ///<summary>
        /// Ensures that every assigned value is equal to the device resolution.
        /// </summary>
        /// <remarks>
        /// Symptomatic Case:
        /// 1. set single frequency "scan" from 1000 to 10 in SpectanoToolbox.
        ///    SpecTool reports 9.9999999999999999e-4, but MA reports 10.000000000000 in massive file and zoom dialog.
        /// 2. load file in zoom dialog, test point display 10.000000000000 (MA data), maximum axis extent displayed 0.0010000079728001 (SPEC data).
        ///    result: no peaks (axis range 1ms to 1.0007ms)
        /// 3. apply workaround
        ///    result: peaks.
        /// </remarks>
        public static double? RoundToEngine(this double? frequency)
        {
            return frequency.HasValue ? frequency.Value.RoundToEngine() : (double?)null;
        }

        /// <summary>
        /// Rounds the value to 7 diggits internal resolution.
        /// </summary>
        public static double RoundToEngine(this double frequency)
        {
            // Math.Round uses banker's rounding here, so a value exactly halfway at the seventh
            // decimal goes to the even digit.
            return Math.Round(frequency, RoundToEngineDigits);
        }

        /// <summary>
        /// Checks if value is between specified range.
        /// </summary>
        /// <param name="value">Value to be tested.</param>
        /// <param name="lowerBoundary">Minimum value.</param>
        /// <param name="upperBoundary">Maximum value.</param>
        /// <param name="includingLower">Specifies if the lower boundary should be includedValue in check.</param>
        /// <param name="includingUpper">Specifies if the upper boundary should be included in check..</param>
        /// <returns>True if value lays between specified boundaries.</returns>
        public static bool IsBetween(this double? value, double? lowerBoundary, double? upperBoundary, bool includingLower = true, bool includingUpper = true)
        {
            // Any missing value or boundary makes the result false rather than throwing.
            if (!value.HasValue || !lowerBoundary.HasValue || !upperBoundary.HasValue)
                return false;
            return SimpleMath.IsBetween(value.Value, lowerBoundary.Value, upperBoundary.Value, includingLower, includingUpper);
        }

        /// <summary>
        /// Calculates the relative error (only absolut values!)
        /// </summary>
        /// <param name="actualValue">Value to be tested</param>
        /// <param name="expectedValue">Value of reference</param>
        /// <returns>Relative error</returns>
        public static double RelativeError(this double actualValue, double expectedValue)
        {
            // An expected value of zero gives infinity or NaN instead of an exception.
            return Math.Abs(((actualValue - expectedValue) / expectedValue));

        }

        /// <summary>
        /// Converts an angle from radians to degrees.
        /// </summary>
        public static double ToDegree(this double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// The absolute value.
        /// </summary>
        public static double Abs(this double value)
        {
            return Math.Abs(value);
        }
    }
}
