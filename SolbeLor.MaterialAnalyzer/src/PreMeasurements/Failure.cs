/*
 * Turns one XML failure-criterion element into a set of optional checks and tests a channel's
 * result lists against them. The constructor reads each criterion from an attribute through
 * GetData. A missing attribute leaves that criterion disabled as -1, NaN, NoTrend or null.
 * CheckFailed runs every enabled check on the last result dictionary, and uses the one before it
 * only for the ratio check. It reports a failure only when all enabled checks match, and then
 * writes the collected reasons to EngineLogging. Channel numbers outside 1 and 2 are tested as
 * both channels in turn.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Data;
using Trend = SolbeLor.SpectanoEngine.Data.TrendAnalysis.Trend;
using System.Linq;

namespace SolbeLor.MaterialAnalyzer.PreMeasurements
{
    internal class Failure
    {
        /// <summary>
        /// The numeric values are kept as declared (Unknown 0, Warning 1, Failure 4); Unknown is
        /// the level when the element has no severity attribute.
        /// </summary>
        public enum Severity
        {
            Unknown = 0,
            Warning = 1,
            Failure = 4
        }

        /// <summary>
        /// Expected count of failed single steps; -1, the default when singleFailures is missing,
        /// disables the step check.
        /// </summary>
        private int stepFailures;
        private string messageId;

        /// <summary>
        /// These numeric criteria are NaN when their attribute is absent, which CheckFailed treats
        /// as disabled; percentage attributes arrive already divided by 100.
        /// </summary>
        private double averageAbove;
        private double averageBelow;
        private double valueOutsideAverage;
        private Trend trend;
        private double ratioHigher;
        private double ratioLower;
        /// <summary>
        /// Null disables the NaN check; true matches lists that contain a NaN, false matches lists
        /// with none.
        /// </summary>
        private bool? valuesAreNaN;
        /// <summary>
        /// Null disables the device-error check; otherwise it must equal the deviceError argument
        /// passed to CheckFailed.
        /// </summary>
        private bool? deviceError;

        public Failure(XElement failureNode)
        {
            // Element names ending in Step, matched case-sensitively, mark the criterion as a step
            // criterion.
            IsStepFailureCriterion = failureNode.Name.LocalName.EndsWith("Step");
            
            // messageId stays null when the attribute is missing, and MessageText then looks up a
            // null id.
            if (failureNode.Attribute("messageId") != null)
            {
                messageId = failureNode.Attribute("messageId").Value;
            }

            stepFailures = GetData<int>(failureNode, "singleFailures", -1);
            averageAbove = GetNumber(failureNode, "averageAbove");
            averageBelow = GetNumber(failureNode, "averageBelow");
            valueOutsideAverage = GetNumber(failureNode, "valueOutsideAverage");
            // Trend and severity go through Enum.Parse, so the attribute text must match a member
            // name exactly or be a number.
            trend = GetData(failureNode, "trend", Trend.NoTrend);
            ratioHigher = GetNumber(failureNode, "ratioHigher");
            ratioLower = GetNumber(failureNode, "ratioLower");
            valuesAreNaN = GetData<bool?>(failureNode, "valuesAreNaN", null);
            deviceError = GetData<bool?>(failureNode, "deviceError", null);
            Level = GetData(failureNode, "severity", Severity.Unknown);
        }

        public bool IsStepFailureCriterion { get; private set; }

        public string MessageText { get { return PreMeasurementSignalQualityChecks.GetMessage(messageId); } }

        public Severity Level { get; private set; }

        /// <summary>
        /// Results dictionary where each value is a list and is indexed by its path as int.
        /// </summary>
        public bool CheckFailed(int channel, params IDictionary<int, List<double>>[] resultData)
        {
            // Passes zero step failures and no device error, so a criterion with singleFailures 0
            // or deviceError false matches on every call made through this overload.
            return CheckFailed(channel, 0, false, resultData);
        }

        public bool CheckFailed(int channel, int stepFailures, bool deviceError, params IDictionary<int, List<double>>[] resultData)
        {
            // Any channel other than 1 or 2 means both channels: the result is true if either
            // fails, and channel 2 is neither checked nor logged once channel 1 has failed.
            if (channel < 1 || channel > 2)
            {
                return CheckFailed(1, stepFailures, deviceError, resultData) || CheckFailed(2, stepFailures, deviceError, resultData);
            }

            // Only the last dictionary supplies the values under test; a channel missing from it
            // counts as no failure.
            if (!resultData.Last().ContainsKey(channel))
            {
                return false;
            }

            var totalChecks = 0;
            var failedChecks = 0;
            var data = resultData.Last();
            var sbPassAsFailure = new StringBuilder();
            
            // Each enabled criterion adds one to totalChecks and, when its condition holds, one to
            // failedChecks; the messages gathered along the way are logged only if every check
            // matched.
            if (this.stepFailures >= 0)
            {
                totalChecks++;
                if (this.stepFailures == stepFailures)
                {
                    failedChecks++;
                    sbPassAsFailure.AppendLine(string.Format("{0} single steps failed.", stepFailures));
                }
            }
            // An empty list skips every value-based check, leaving only the step and device-error
            // checks to be counted.
            if (data[channel].Count() > 0)
            {
                if (!double.IsNaN(averageAbove))
                {
                    totalChecks++;
                    if (data[channel].Average() > averageAbove)
                    {
                        failedChecks++;
                        sbPassAsFailure.AppendLine(string.Format("The result average is too high ({0} > {1})", data[channel].Average(), averageAbove));
                    }
                }
                if (!double.IsNaN(averageBelow))
                {
                    totalChecks++;
                    if (data[channel].Average() < averageBelow)
                    {
                        failedChecks++;
                        sbPassAsFailure.AppendLine(string.Format("The result average is too low ({0} < {1})", data[channel].Average(), averageBelow));
                    }
                }
                // Example: average 10 and valueOutsideAverage 0.2 (from "20%") give the range 8 to
                // 12, so a value of 13 makes this check match; the absolute product keeps the band
                // around a negative average as well.
                if (!double.IsNaN(valueOutsideAverage))
                {
                    totalChecks++;
                    var average = data[channel].Average();
                    var upperLimit = average + System.Math.Abs(average * valueOutsideAverage);
                    var lowerLimit = average - System.Math.Abs(average * valueOutsideAverage);

                    if (upperLimit < lowerLimit)
                    {
                        SimpleMath.Swap(ref upperLimit, ref lowerLimit);
                    }

                    if (data[channel].Exists(v => v < lowerLimit || v > upperLimit))
                    {
                        sbPassAsFailure.AppendLine(string.Format("A value differs too much from the average (average = {0}, allowed range: {1} to {2})", average, lowerLimit, upperLimit));

                        // List the values which exceed
                        foreach (var v in data[channel].Where(v => v < lowerLimit || v > upperLimit))
                        {
                            sbPassAsFailure.AppendLine("  -> value outside allowed range: " + v);
                        }

                        failedChecks++;
                    }
                }
                // One check covers both ratio limits, and either limit may be set alone. The
                // second-to-last dictionary is the reference, so this needs at least two
                // dictionaries or First throws. The first ratio from CalculateRatios is dropped,
                // and the rest are averaged as absolute values.
                if (!double.IsNaN(ratioLower) || !double.IsNaN(ratioHigher))
                {
                    totalChecks++;
                    var allAbsoulutePercentRatios = resultData.Reverse().Skip(1).First()[channel].CalculateRatios(data[channel]).Skip(1).Select(d => Math.Abs(d));
                    var average = allAbsoulutePercentRatios.Average();
                    
                    if ((!double.IsNaN(ratioLower) && average < ratioLower) ||
                        (!double.IsNaN(ratioHigher) && average > ratioHigher))
                    {
                        failedChecks++;
                        sbPassAsFailure.AppendLine(string.Format("The ratio is too high or too low ({0} < {1} or {0} > {2})", average, ratioLower, ratioHigher));
                    }
                }
                // Matches only when TrendAnalysis.GetTrend returns exactly the configured trend.
                if (trend != Trend.NoTrend)
                {
                    totalChecks++;
                    var actualTrend = SpectanoEngine.Data.TrendAnalysis.GetTrend(data[channel]);

                    if (actualTrend == trend)
                    {
                        failedChecks++;
                        sbPassAsFailure.AppendLine("Trend is " + actualTrend);
                    }
                }
                if (valuesAreNaN != null)
                {
                    totalChecks++;
                    if (valuesAreNaN.Value && data[channel].Exists(p => double.IsNaN(p)) || 
                        !valuesAreNaN.Value && !data[channel].Exists(p => double.IsNaN(p)))
                    {
                        failedChecks++;
                        sbPassAsFailure.AppendLine("Values are NaN");
                    }
                }
            }

            if (this.deviceError != null)
            {
                totalChecks++;
                if (deviceError == this.deviceError)
                {
                    failedChecks++;
                    sbPassAsFailure.AppendLine("DIRANA device error (" + this.deviceError + ")");
                }
            }

            // Note: Conditions like Chk == chkFailed && BdgFlex < 500 can conflict with measurements where BdgFlex >= 500. 
            // Therefore we need at least one check!
            if (totalChecks > 0 && failedChecks == totalChecks)
            {
                // Caught a failure, create a log row
                sbPassAsFailure.Insert(0, string.Format("A pre-measurement check has failed (\"{0}\"):", MessageText) + Environment.NewLine);
                // The reasons are prefixed with the text looked up from messageId before they go
                // to the information log.
                EngineLogging.WriteInformation(sbPassAsFailure.ToString());
                return true;
            }

            // We have no failure condition with at least one check or the total checks are greater than the failed ones
            return false;
        }

        /// <summary>
        /// Falls back to default(T) for a missing attribute, for example 0 for int.
        /// </summary>
        private T GetData<T>(XElement element, string attributeName)
        {
            return GetData<T>(element, attributeName, default(T));
        }

        /// <summary>
        /// Dispatches on T. Doubles are parsed with the invariant culture, and a trailing % divides
        /// by 100, so "5%" gives 0.05. Ints use the current culture, bool and bool? use bool.Parse,
        /// and enums use Enum.Parse. A missing or empty attribute returns defaultValue, except for
        /// string, which returns the raw value or null. Malformed text throws from the parser.
        /// </summary>
        private T GetData<T>(XElement element, string attributeName, T defaultValue)
        {
            var type = typeof(T);
            var value = element.Attribute(attributeName) == null ? null : element.Attribute(attributeName).Value;

            // parse double value with % as double/100
            if (type == typeof(double) && !string.IsNullOrEmpty(value))
            {
                if (value.EndsWith("%"))
                {
                    return (T)(object)(double.Parse(value.TrimEnd('%'), CultureInfo.InvariantCulture) / 100.0);
                }
                return (T)(object)double.Parse(value, CultureInfo.InvariantCulture);
            }
            if (type == typeof(string))
            {
                return (T)(object)value;
            }
            if (type == typeof(int) && !string.IsNullOrEmpty(value))
            {
                return (T)(object)int.Parse(value);
            }
            if (type == typeof(bool) || type == typeof(bool?))
            {
                if (!(string.IsNullOrEmpty(value)))
                {
                    // A boxed bool unboxes to bool? as well, so this cast serves both bool and
                    // bool?.
                    return (T)(object)bool.Parse(value);
                }
            }
            if (type.IsEnum && !(string.IsNullOrEmpty(value)))
            {
                return (T)Enum.Parse(type, value);
            }

            return defaultValue;
        }

        /// <summary>
        /// NaN is the not-configured marker that CheckFailed tests with double.IsNaN.
        /// </summary>
        private double GetNumber(XElement element, string attributeName)
        {
            return GetData(element, attributeName, double.NaN);
        }
    }
}
