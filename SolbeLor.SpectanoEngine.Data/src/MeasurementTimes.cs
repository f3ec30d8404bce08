/*
 * Builds an ordered list of TimeInfo steps for a measurement sequence and answers duration queries
 * over it. Step durations come from an embedded XML template: TimeDefinitionDocument fills in its
 * placeholders with the stopband frequency, the integration time and settings values, then picks a
 * Firmware element. It wraps that element's children in TimeCalculationInfo rules and in
 * TimeCalculationInfoCollection lists of rules. CollectData walks the sequence: high voltage on,
 * one FDS step per frequency and channel, optional pause and PDC steps, depolarization, then high
 * voltage off. The constructors must set the frequency list, channel count, stopband and
 * integration fields before calling CollectData, which reads them. The query methods and static
 * GetTotalTime helpers only sum entries of the resulting list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Windows.Forms;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Common.Conversion;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data.Properties;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Once a constructor returns, the step list is fixed, because only the constructors and the
    /// private CollectData add or remove entries.
    /// </summary>
    public class MeasurementTimes
    {
        /// <summary>
        /// Steps in execution order; a step's index here is the step number that GetRemainingTime
        /// counts from.
        /// </summary>
        List<TimeInfo> sequenceInfo = new List<TimeInfo>();
        int numberOfChannels;
        IDiranaDevice diranaDevice;
        /// <summary>
        /// Every constructor overwrites this default before CollectData reads it.
        /// </summary>
        double integrationTime = 1.0;
        double stopbandFrequency;
        /// <summary>
        /// Sweep frequencies in the order their FDS steps are added; only the device constructor
        /// rounds them to 7 decimals.
        /// </summary>
        List<double> frequencyList;

        public MeasurementTimes(IDiranaDevice diranaDevice)
        {
            EngineLogging.WriteVerbose("Creating MeasurementTimes object from DiranaDevice data");
            // When the device reports no measurement points, UploadConfiguration runs before any
            // setting is read, so the values below come from the refreshed configuration.
            if (diranaDevice.MeasurementSettings.MeasurementPoints.Count == 0)
                diranaDevice.UploadConfiguration();            

            // This is assigned before CollectData runs, because OnlyChannel2 reads it to decide
            // which input the single channel is.
            this.diranaDevice = diranaDevice;
            this.stopbandFrequency = Math.Round(diranaDevice.MeasurementSettings.FDS_StopbandFrequency, 7);
            this.integrationTime = Math.Round(diranaDevice.MeasurementSettings.FDS_IntegrationTime, 7);
            // Two channels only when both inputs are active; any other combination, including
            // neither, counts as one channel.
            this.numberOfChannels = (this.diranaDevice.IOConfiguration.Input1.Activate && this.diranaDevice.IOConfiguration.Input2.Activate) ? 2 : 1;
            // Only points kept by GetActualFdsPoints are used, each rounded to 7 decimals.
            this.frequencyList = GetActualFdsPoints(this.diranaDevice).Select(f => Math.Round(f.Frequency, 7)).ToList();

            CollectData(this.diranaDevice.MeasurementSettings.PolarizationTime, this.diranaDevice.MeasurementSettings.DepolarizationTime, this.diranaDevice.MeasurementSettings.FDS_PDC_Pause);
        }

        /// <summary>
        /// This instance keeps StopbandFrequency unrounded, whereas the static
        /// GetTotalTime(MeasurementSetup) overloads round it to 6 decimals first.
        /// </summary>
        public MeasurementTimes(MeasurementSetup setup) : this(setup.SweepSettings, setup.ActiveChannels, setup.StopbandFrequency, setup.IntegrationTime)
        {
        }

        public MeasurementTimes(SweepSettings sweepSettings, int numberOfChannels, double stopbandFrequency, double integrationTime):this(sweepSettings, numberOfChannels, stopbandFrequency, integrationTime, null)
        {
        }

        public MeasurementTimes(SweepSettings sweepSettings, int numberOfChannels, double stopbandFrequency, double integrationTime, Func<TimeInfo, bool> excludedFromCalculation)
        {
            EngineLogging.WriteVerbose("Creating MeasurementTimes object from SweepSettings data");
            this.stopbandFrequency = stopbandFrequency;
            this.integrationTime = integrationTime;
            // The count is clamped to 0..2, e.g. 3 becomes 2 and -1 becomes 0; with 0 channels
            // CollectData adds no FDS steps.
            this.numberOfChannels = Math.Max(0, Math.Min(2, numberOfChannels));
            this.frequencyList = sweepSettings.FDSFrequenciesList.Select(f=>f.Value).ToList();

            // diranaDevice stays null on this path, so OnlyChannel2 is false and channels are
            // numbered from 1.
            CollectData(sweepSettings.PolarizationTime, sweepSettings.DepolarizationTime, sweepSettings.PauseBetweenModes);

            if (excludedFromCalculation != null)
            {
                // Matches are copied with ToList before removal, because removing from
                // sequenceInfo while Where is still enumerating it would throw. Removed steps no
                // longer count toward any total or step index.
                sequenceInfo.Where(excludedFromCalculation).ToList().ForEach(t=>sequenceInfo.Remove(t));
            }
        }

        /// <summary>
        /// Debug.Print only produces output in builds with DEBUG defined.
        /// </summary>
        public void ShowListOfTimes()
        {
            foreach (TimeInfo item in sequenceInfo)
            {
                Debug.Print("Time: {0} => {1}", item.ToString(), item.Time.ToString());
            }
        }

        /// <summary>
        /// Loads the template with its placeholders replaced and exposes the time rules of one
        /// Firmware element as fields. All fields are read in the constructor, from whichever node
        /// FirmwareNode resolves at that moment.
        /// </summary>
        class TimeDefinitionDocument : XmlDocument
        {
            XmlNode defaultFirmwareNode;
            /// <summary>
            /// -1 means "take the highest version found"; FirmwareNode overwrites it with the
            /// version it picked.
            /// </summary>
            int selectedFirmwareVersion = -1;
            public readonly TimeCalculationInfo HighVoltageActivation;
            public readonly TimeCalculationInfo HighVoltageDeactivation;
            public readonly TimeCalculationInfo PauseBetweenPdcAndFds;
            public readonly TimeCalculationInfoCollection Ranging;
            public readonly TimeCalculationInfoCollection Calibration;
            public readonly TimeCalculationInfoCollection Transient;
            public readonly TimeCalculationInfoCollection Measurement;
            public readonly TimeCalculationInfo Polarization;
            public readonly TimeCalculationInfo Depolarization;
            public readonly TimeCalculationInfo PdcCalibration;

            public TimeDefinitionDocument(double stopbandFrequency, double integrationTime)
            {
                String calibrationLimit = TypeConversionExtensions.ToString((double)Settings.Default.CalibrationLimit);
                String stopbandFrequencyString = TypeConversionExtensions.ToString(stopbandFrequency);
                String integrationTimeString = TypeConversionExtensions.ToString(integrationTime);
                // {LST} is 1% of the stopband, e.g. a stopband of 5000 gives 50.
                String lowerFrequencyString = TypeConversionExtensions.ToString(0.01 * stopbandFrequency);
                String numberTransientsString = TypeConversionExtensions.ToString((double)Settings.Default.NumberTransients);

                String sourceCode = MeasurementTimeCalculation.MeasurementTimesData.MeasurementTimes;

                sourceCode = sourceCode.Replace("{CAL}", calibrationLimit);
                sourceCode = sourceCode.Replace("{INT}", integrationTimeString);
                sourceCode = sourceCode.Replace("{STB}", stopbandFrequencyString);
                sourceCode = sourceCode.Replace("{LST}", lowerFrequencyString);
                sourceCode = sourceCode.Replace("{NTR}", numberTransientsString);

                // LoadXml throws if the substituted text is not well-formed XML.
                this.LoadXml(sourceCode);

                // These elements must exist under the chosen node, since TimeCalculationInfo reads
                // attributes from the node it receives.
                HighVoltageActivation = new TimeCalculationInfo(FirmwareNode.SelectSingleNode("HighVoltageActivation"));
                HighVoltageDeactivation = new TimeCalculationInfo(FirmwareNode.SelectSingleNode("HighVoltageDeactivation"));
                PauseBetweenPdcAndFds = new TimeCalculationInfo(FirmwareNode.SelectSingleNode("PauseBetweenFdsAndPdc"));

                // A collection keeps every matching element in document order, and that order
                // decides which rule wins for a given frequency.
                Ranging = new TimeCalculationInfoCollection(FirmwareNode.SelectNodes("FdsMeasurement/Ranging"));
                Calibration = new TimeCalculationInfoCollection(FirmwareNode.SelectNodes("FdsMeasurement/Calibration"));
                Transient = new TimeCalculationInfoCollection(FirmwareNode.SelectNodes("FdsMeasurement/Transient"));
                Measurement = new TimeCalculationInfoCollection(FirmwareNode.SelectNodes("FdsMeasurement/Measurement"));

                PdcCalibration = new TimeCalculationInfo(FirmwareNode.SelectSingleNode("PdcMeasurement/Calibration"));
                Polarization = new TimeCalculationInfo(FirmwareNode.SelectSingleNode("PdcMeasurement/Polarization"));
                Depolarization = new TimeCalculationInfo(FirmwareNode.SelectSingleNode("PdcMeasurement/Depolarization"));
            }

            public TimeDefinitionDocument(int firmwareVersion, double stopbandFrequency, double integrationTime): this(stopbandFrequency, integrationTime)
            {
                this.selectedFirmwareVersion = firmwareVersion;
            }

            public XmlNode FirmwareNode
            {
                get 
                {
                    // The result is cached; if no node matches it stays null, and the next access
                    // scans again.
                    if (defaultFirmwareNode == null)
                    {
                        // Because the maximum starts at the selected value (-1 by default), any
                        // non-negative version wins the first comparison.
                        int maxVersionFound = selectedFirmwareVersion;

                        foreach (XmlNode currentNode in this.DocumentElement.GetElementsByTagName("Firmware"))
                        {
                            try
                            {
                                // A missing Version attribute, or a value outside the Int16 range,
                                // throws here, and the empty catch skips that node.
                                int currentVersion = Convert.ToInt16(currentNode.Attributes["Version"].Value);

                                // With no version selected, the scan keeps the highest version
                                // seen so far, e.g. versions 3, 5, 4 end on 5.
                                if (selectedFirmwareVersion < 0 && currentVersion > maxVersionFound)
                                {
                                    defaultFirmwareNode = currentNode;
                                    maxVersionFound = currentVersion;
                                    continue;
                                }

                                // An exact match with the selected version ends the scan.
                                if (selectedFirmwareVersion == currentVersion)
                                {
                                    defaultFirmwareNode = currentNode;
                                    break;
                                }
                            }
                            catch { }
                        }

                        // When a version was selected, maxVersionFound still equals it, so this
                        // line only changes the value when the newest node was picked.
                        selectedFirmwareVersion = maxVersionFound;
                    }

                    return defaultFirmwareNode;
                }
            }

            public int FirmwareVersion
            {
                get { return selectedFirmwareVersion; }
                set
                {
                    selectedFirmwareVersion = value;
                    // Clearing the cache makes the next FirmwareNode access look up the new
                    // version.
                    defaultFirmwareNode = null;
                }
            }

            /// <summary>
            /// Returns the versions newest first. Unlike FirmwareNode it has no try/catch, so a bad
            /// Version attribute throws here.
            /// </summary>
            public List<int> GetFirmwareVersions()
            {
                var versionList = new List<int>();

                foreach (XmlNode currentNode in this.DocumentElement.GetElementsByTagName("Firmware"))
                {
                    versionList.Add(Convert.ToInt16(currentNode.Attributes["Version"].Value));
                }

                versionList.Sort();
                versionList.Reverse();
                return versionList;
            }

            /// <summary>
            /// Adds up the four FDS stages, each chosen from its collection by frequency; a stage
            /// with no matching rule adds zero.
            /// </summary>
            public TimeSpan GetFdsPointTimeSpan(double frequency)
            {
                TimeSpan timeRanging = Ranging.CalculateTime(frequency);
                TimeSpan timeCalibration = Calibration.CalculateTime(frequency);
                TimeSpan timeTransient = Transient.CalculateTime(frequency);
                TimeSpan timeMeasurement = Measurement.CalculateTime(frequency);

                return timeRanging + timeCalibration + timeTransient + timeMeasurement;
            }
        }


        /// <summary>
        /// Defines the information on how to calculate the time that a measurement needs
        /// </summary>
        internal class TimeCalculationInfo
        {
            internal TimeCalculationInfo(XmlNode timeCalculationNode)
            {
                //try to get frequency range
                if (timeCalculationNode.Attributes["frequencyRange"] != null)
                {
                    // frequencyRange takes precedence: if an element has both attributes, the
                    // condition is never parsed.
                    FrequencyRange = new Interval(timeCalculationNode.Attributes["frequencyRange"].Value);
                }
                else if (timeCalculationNode.Attributes["condition"] != null)
                {
                    condition = new Condition(timeCalculationNode.Attributes["condition"].Value);
                }

                if (timeCalculationNode.Attributes["periods"] != null)
                {
                    // A value that fails to parse leaves 0 periods.
                    int.TryParse(timeCalculationNode.Attributes["periods"].Value, out periods);
                }

                // time and minTime are exclusive: when time is present minTime stays 0, and
                // otherwise time stays 0, so at most one of them is non-zero.
                if (timeCalculationNode.Attributes["time"] != null)
                {
                    time = timeCalculationNode.Attributes["time"].Value.ToDouble();
                }
                else if (timeCalculationNode.Attributes["minTime"] != null)
                {
                    minTime = timeCalculationNode.Attributes["minTime"].Value.ToDouble();
                }

                // A formula is used only when both attributes exist; otherwise formulaId stays 0,
                // which CalculateTime treats as no formula.
                if (timeCalculationNode.Attributes["formula"] != null && timeCalculationNode.Attributes["parameters"] != null)
                {
                    int.TryParse(timeCalculationNode.Attributes["formula"].Value, out formulaId);
                    parameters = timeCalculationNode.Attributes["parameters"].Value;
                }

                // The phase comes from the element itself, else from its parent element; if
                // neither has one, Phase keeps the enum's default value.
                if (timeCalculationNode.Attributes["phase"] != null)
                {
                    Phase = GetPhase(timeCalculationNode.Attributes["phase"].Value);
                }
                else if (timeCalculationNode.ParentNode.Attributes["phase"] != null)
                {
                    Phase = GetPhase(timeCalculationNode.ParentNode.Attributes["phase"].Value);
                }

                // Only frequency-dependent rules carry their range or condition in the ID, e.g.
                // the element name followed by the interval text.
                if (DependsOnFrequency)
                {
                    if (HasFrequencyRange)
                    {
                        ID = timeCalculationNode.Name + " " + FrequencyRange.ToString();
                    }
                    else if (condition != null)
                    {
                        ID = timeCalculationNode.Name + " <" + condition.ToString() + ">";                        
                    }
                    else
                    {
                        ID = timeCalculationNode.Name;
                    }
                }
                else
                {
                    ID = timeCalculationNode.Name;
                }
            }
            public readonly string ID;
            public readonly Interval FrequencyRange;
            private readonly Condition condition;
            private int periods;
            private double time;
            private double minTime;
            private int formulaId;
            private string parameters;
            public MeasurementPhase Phase;
            /// <summary>
            /// A rule depends on frequency when it counts periods, when its formula parameters
            /// contain the {0} placeholder, or when its condition has a variable operand.
            /// </summary>
            public bool DependsOnFrequency
            {
                get { return (periods > 0 || (formulaId > 0 && parameters.Contains("{0}")) || (condition != null && condition.DependsOnVariable)); }
            }

            public bool ConditionIsTrue(double frequency)
            {
                return (condition != null && condition.IsTrue(frequency));
            }

            public bool HasFrequencyRange
            {
                get { return this.FrequencyRange != null; }
            }

            public bool FrequencyWithinRange(double frequency)
            {
                // && binds before ||, so this reads as (range set and it includes the frequency)
                // or (condition true); a rule with neither never matches.
                return this.HasFrequencyRange && this.FrequencyRange.Includes(frequency) || ConditionIsTrue(frequency);
            }

            /// <summary>
            /// For steps whose length comes from configuration, the configured seconds are raised
            /// to at least minTime and then time is added, e.g. time 2 with 3 configured gives 5 s,
            /// and minTime 5 with 8 configured gives 8 s.
            /// </summary>
            public TimeSpan GetActualTime(double timeFromConfiguration)
            {
                return GetTimeSpan(Math.Max(minTime, timeFromConfiguration) + time);
            }

            public TimeSpan CalculateTime(double frequency)
            {
                // periods / frequency adds that many cycles, e.g. time 0.5, periods 2 and
                // frequency 10 give 0.7 s.
                double timeSpan = time + periods / frequency;

                if (formulaId > 0)
                {
                    return GetTimeSpan(timeSpan + CalculateByFormula(frequency));
                }
                else
                {
                    return GetTimeSpan(timeSpan);
                }
            }

            public TimeSpan Time
            {
                // Only one of minTime and time can be non-zero, so this returns whichever was set.
                get { return GetTimeSpan(Math.Max(minTime, time)); }
            }

            private TimeSpan GetTimeSpan(double timeInSeconds)
            {
                // Seconds become ticks, truncated toward zero, e.g. 1.5 s gives 15,000,000 ticks.
                return new TimeSpan((long)((double)TimeSpan.TicksPerSecond * timeInSeconds));
            }

            private MeasurementPhase GetPhase(string phaseString)
            {
                int phaseNumber;

                // A non-numeric phase maps to Finished; a number is cast without checking that it
                // names a member.
                if (int.TryParse(phaseString, out phaseNumber))
                    return (MeasurementPhase)phaseNumber;

                return MeasurementPhase.Finished;
            }

            private double CalculateByFormula(double frequency)
            {
                // String.Format replaces {0} with the frequency, and the ';'-separated pieces then
                // become the formula arguments in order.
                var parameterList = String.Format(parameters, frequency).Split(';');
                var parameterValues = new double[parameterList.Length];

                for (int i = 0; i < parameterList.Length; i++)
                {
                    parameterValues[i] = parameterList[i].ToDouble();
                }

                return CalculateByFormula(formulaId, parameterValues);
            }

            private double CalculateByFormula(int formulaId, params double[] parameters)
            {
                switch (formulaId)
                {
                    case 1://Integration time for low frequencies
                        // Example: p0 0.1 and p1 25 give 1 + 2.5 = 3.5, truncated to 3, then 3 /
                        // 0.1 = 30.
                        return Math.Truncate(1 + parameters[0] * parameters[1]) / parameters[0];
                    case 2://Duration of stabilization
                        // A plain ratio, e.g. 10 and 4 give 2.5.
                        return parameters[0] / parameters[1];
                    default:
                        // Unknown ids throw here; too few parameters cause an
                        // IndexOutOfRangeException on the array access above.
                        throw new ArgumentException("There is no fomula with the ID " + formulaId);
                }
            }

            /// <summary>
            /// A conjunction of comparisons parsed from a ';'-separated string such as
            /// "{0}ge100;{0}l1000"; every part must hold.
            /// </summary>
            private class Condition
            {
                private ConditionPart[] conditionParts;
                /// <summary>
                /// Holds the result of the variable-free IsTrue overload after its first call.
                /// </summary>
                private bool? fixedResult = null;

                public Condition(string conditionString)
                {
                    var conditionStringList = conditionString.Split(';');

                    conditionParts = new ConditionPart[conditionStringList.Length];

                    for (int i = 0; i < conditionStringList.Length; i++)
                    {
                        conditionParts[i] = new ConditionPart(conditionStringList[i]);
                    }
                }

                /// <summary>
                /// Only valid when no part has a variable operand; the result is computed once and
                /// then reused.
                /// </summary>
                public bool IsTrue()
                {
                    if (DependsOnVariable)
                    {
                        throw new Exception("The condition depends on a variable. Use IsTrue(double value) instead.");
                    }

                    if (fixedResult == null)
                    {
                        fixedResult = true;
                        foreach (ConditionPart part in conditionParts)
                        {
                            if (!part.IsTrue())
                            {
                                fixedResult = false;
                                break;
                            }
                        }
                    }

                    return (bool)fixedResult;
                }

                public bool IsTrue(double value)
                {
                    // Stops at the first part that is false.
                    foreach (ConditionPart part in conditionParts)
                    {
                        if (!part.IsTrue(value))
                        {
                            return false;
                        }
                    }
                    return true;
                }

                public bool DependsOnVariable 
                {
                    get
                    {
                        foreach (var item in conditionParts)
                        {
                            if (item.DependsOnVariable) 
                                return true;
                        }
                        return false;
                    }
                }

                public override string ToString()
                {
                    var sb = new StringBuilder();
                    foreach (var item in conditionParts)
                    {
                        sb.Append(" && " + item.ToString());
                    }
                    // Each part is prefixed with " && ", so Substring(4) drops the leading
                    // separator; Split always yields at least one part, so the string is long
                    // enough.
                    return sb.ToString().Substring(4);
                }

                private class ConditionPart
                {
                    /// <summary>
                    /// The pattern is not anchored, so the first match anywhere in the text is used
                    /// and surrounding characters are ignored. Each operand is either the literal
                    /// {0}, which is the variable, or a run of digits and dots.
                    /// </summary>
                    private static readonly Regex pattern = new Regex(@"(\{0\}|[0-9.]+)(ge|le|e|l|g)([0-9.]+|\{0\})");

                    enum ComparisonOperator
                    {
                        /// <summary>
                        /// Member names equal the operator tokens, so Enum.Parse can map the
                        /// captured text directly.
                        /// </summary>
                        e, l, g, ge, le
                    }

                    public readonly bool DependsOnVariable;
                    private readonly ComparisonOperator comparisonOperator;
                    private readonly double[] value = new double[2];

                    public ConditionPart(string conditionString)
                    {
                        // split into parts
                        Match match = pattern.Match(conditionString);

                        if (match.Success)
                        {
                            value[0] = GetValue(match.Groups[1].Value);
                            value[1] = GetValue(match.Groups[3].Value);
                            comparisonOperator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), match.Groups[2].Value);

                            // GetValue returns NaN for the {0} operand, so NaN in either slot
                            // marks the variable, e.g. "{0}ge100" stores NaN and 100.
                            DependsOnVariable = double.IsNaN(value[0]) || double.IsNaN(value[1]);
                        }
                        else
                            throw new Exception(conditionString + " is not a valid condition");
                    }

                    private double GetValue(string value)
                    {
                        double doubleValue;
                        // The invariant culture makes '.' the decimal separator whatever the
                        // machine's culture is.
                        if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out doubleValue))
                        {
                            return doubleValue;
                        }
                        else
                        {
                            return double.NaN;
                        }
                    }

                    public bool IsTrue()
                    {
                        return Compare(value[0], value[1]);
                    }

                    public bool IsTrue(double v)
                    {
                        double[] realValue = new double[2];
                        for (int i = 0; i < 2; i++)
                        {
                            // The argument replaces each NaN operand, e.g. "{0}ge100" with 150
                            // compares 150 >= 100, which is true.
                            realValue[i] = double.IsNaN(value[i]) ? v : value[i];
                        }
                        return Compare(realValue[0], realValue[1]);
                    }

                    private bool Compare(double v1, double v2)
                    {
                        switch (comparisonOperator)
                        {
                            case ComparisonOperator.g:
                                return v1 > v2;
                            case ComparisonOperator.ge:
                                return v1 >= v2;
                            case ComparisonOperator.l:
                                return v1 < v2;
                            case ComparisonOperator.le:
                                return v1 <= v2;
                            default:
                                // The e operator falls through to exact double equality.
                                return v1 == v2;
                        }
                    }

                    public override string ToString()
                    {
                        return GetValueString(value[0]) + " " + GetComparisonOperatorString(comparisonOperator) + " " + GetValueString(value[1]);
                    }

                    private string GetValueString(double value)
                    {
                        if (double.IsNaN(value))
                        {
                            return "{variable}";
                        }
                        // value.ToString() uses the current culture, so ID text can differ between
                        // machines.
                        return value.ToString();
                    }

                    private string GetComparisonOperatorString(ComparisonOperator c)
                    {
                        switch (c)
                        {
                            case ComparisonOperator.g:
                                return ">";
                            case ComparisonOperator.ge:
                                return ">=";
                            case ComparisonOperator.l:
                                return "<";
                            case ComparisonOperator.le:
                                return "<=";
                            default:
                                return "=";
                        }
                    }
                }
            }
            
        }


        /// <summary>
        /// An ordered list of rules for one FDS stage; a lookup returns the first rule whose range
        /// or condition matches the frequency.
        /// </summary>
        internal class TimeCalculationInfoCollection
        {
            List<TimeCalculationInfo> infoData = new List<TimeCalculationInfo>();

            public TimeCalculationInfoCollection(XmlNodeList nodeList)
            {
                foreach (XmlNode node in nodeList)
                {
                    Add(node);
                }
            }

            public void Add(XmlNode timeCalculationNode)
            {
                infoData.Add(new TimeCalculationInfo(timeCalculationNode));
            }

            public void Clear()
            {
                infoData.Clear();
            }

            public TimeCalculationInfo GetTimeCalculationInfo(double frequency)
            {
                foreach (TimeCalculationInfo info in infoData)
                {
                    // The first match wins, so overlapping ranges resolve to the element that
                    // comes earlier in the document.
                    if (info.FrequencyWithinRange(frequency))
                        return info;
                }                

                return null;
            }

            public TimeSpan CalculateTime(double frequency)
            {
                TimeCalculationInfo info = GetTimeCalculationInfo(frequency);

                if (info != null)
                {
                    return info.CalculateTime(frequency);
                }

                // Returns zero when no rule matches.
                return new TimeSpan(0);
            }
        }

        /// <summary>
        /// Sums the steps from the given index to the end; a negative index counts from 0, and an
        /// index at or past the end gives zero.
        /// </summary>
        public TimeSpan GetRemainingTime(int fromStepNumber)
        {
            TimeSpan sum = new TimeSpan();

            for (int i = Math.Max(0, fromStepNumber); i < sequenceInfo.Count; i++)
            {
                sum += sequenceInfo[i].Time;
            }

            return sum;
        }

        public TimeSpan GetTimeForPhase(MeasurementPhase phase)
        {
            TimeSpan sum = new TimeSpan();

            foreach (TimeInfo item in sequenceInfo)
            {
                if (item.Phase == phase)
                    sum += item.Time;
            }

            return sum;
        }

        /// <summary>
        /// Compares the phases' numeric codes, so the sum covers the given phase and every phase
        /// with a higher enum value, following the enum's order.
        /// </summary>
        public TimeSpan GetTimeFromPhase(MeasurementPhase phase)
        {
            TimeSpan totalTime = new TimeSpan();

            int hardPhaseCode = (int)phase;

            foreach (TimeInfo item in sequenceInfo)
            {
                if ((int)item.Phase >= hardPhaseCode)
                    totalTime += item.Time;
            }

            return totalTime;
        }

        public TimeSpan GetTimeForFrequency(ValueWithUnit frequency)
        {
            if (frequency == null)
                return TimeSpan.Zero;

            return GetTimeForFrequency(frequency.Value);
        }

        /// <summary>
        /// Uses exact equality with the stored frequency. With two channels the first channel's
        /// step comes first and is the one returned. Steps other than FDS carry Frequency -1, so a
        /// query for -1 returns the first of those.
        /// </summary>
        public TimeSpan GetTimeForFrequency(double frequency)
        {
            TimeInfo info = sequenceInfo.Where(s => s.Frequency == frequency).FirstOrDefault();

            if (info == null)
                return TimeSpan.Zero;

            return info.Time;
        }

        public int TotalNumberOfSteps { get { return sequenceInfo.Count; } }

        public TimeSpan TotalTime { get { return GetRemainingTime(0); } }

        public double[] FrequencyList { get { return frequencyList.ToArray(); } }

        /// <summary>
        /// Rounds both sides to 7 decimals so that small floating-point differences still match;
        /// returns -1 when there is no match.
        /// </summary>
        private int GetSequenceInfoIndex(double frequency, int channel)
        {
            frequency = Math.Round(frequency, 7);

            for (int i = 0; i < sequenceInfo.Count; i++)
            {
                if (sequenceInfo[i].Channel == channel && Math.Round(sequenceInfo[i].Frequency, 7) == frequency)
                    return i;
            }

            return -1;
        }

        private int GetSequenceInfoIndex(MeasurementPhase phase)
        {
            for (int i = 0; i < sequenceInfo.Count; i++)
            {
                if (sequenceInfo[i].Phase == phase)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Only the device constructor sets diranaDevice, so instances built from sweep settings
        /// always number channels from 1.
        /// </summary>
        bool OnlyChannel2
        {
            get { return diranaDevice != null && diranaDevice.IOConfiguration.Input2.Activate && !diranaDevice.IOConfiguration.Input1.Activate; }
        }

        private void CollectData(int polarizationTime, int depolarizationTime, int pauseTime)
        {
            // The document is built from the current stopbandFrequency and integrationTime fields,
            // which must be set before this call.
            TimeDefinitionDocument timeDefinition = new TimeDefinitionDocument(this.stopbandFrequency, this.integrationTime);

            sequenceInfo.Add(new TimeInfo(timeDefinition.HighVoltageActivation));

            //FDS measurement
            foreach (double frequency in frequencyList)
            {
                // Frequency is the outer loop, so channels interleave per frequency: f1 CH1, f1
                // CH2, f2 CH1, and so on.
                for (byte c = 1; c <= this.numberOfChannels; c++)
                {
                    // With only input 2 active, the single iteration is labelled channel 2.
                    byte channel = OnlyChannel2 ? (byte)2 : c;
                    TimeInfo fdsMeasurementInfo = new TimeInfo("FDS CH " + channel + " @ " + ValueWithUnit.Format(frequency, "Hz"), timeDefinition.GetFdsPointTimeSpan(frequency), MeasurementPhase.FDSMeasurement, frequency, channel);
                    sequenceInfo.Add(fdsMeasurementInfo);
                }
            }

            //PDC measurement
            if (polarizationTime > 0 || depolarizationTime > 10)
            {
                // The pause and PDC calibration steps are added only when polarization runs or
                // depolarization exceeds 10 s, e.g. 0 and 10 skip both. A pause of 0 uses the
                // template's time; any other value goes through GetActualTime.
                if (pauseTime == 0)
                {
                    sequenceInfo.Add(new TimeInfo(timeDefinition.PauseBetweenPdcAndFds));
                }
                else// fixed time from the configuration data
                {
                    sequenceInfo.Add(new TimeInfo(timeDefinition.PauseBetweenPdcAndFds, pauseTime));
                }

                sequenceInfo.Add(new TimeInfo(timeDefinition.PdcCalibration));
            }

            if (polarizationTime > 0)
            {
                sequenceInfo.Add(new TimeInfo(timeDefinition.Polarization, polarizationTime));
            }

            if (depolarizationTime > 0)
            {
                sequenceInfo.Add(new TimeInfo(timeDefinition.Depolarization, depolarizationTime));
            }
            else
            {
                // Depolarization is always added; a non-positive time falls back to 10 configured
                // seconds.
                sequenceInfo.Add(new TimeInfo(timeDefinition.Depolarization, 10));
            }

            sequenceInfo.Add(new TimeInfo(timeDefinition.HighVoltageDeactivation));

            ShowListOfTimes();
        }

        /// <summary>
        /// Keeps points at or above FDS_EndFrequency, in device order; a null device gives an empty
        /// list.
        /// </summary>
        private List<MeasurementPoint> GetActualFdsPoints(IDiranaDevice diranaDevice)
        {
            List<MeasurementPoint> pointList = new List<MeasurementPoint>();

            if (diranaDevice != null)
            {
                foreach (MeasurementPoint point in diranaDevice.MeasurementSettings.MeasurementPoints)
                {
                    if (point.Frequency >= diranaDevice.MeasurementSettings.FDS_EndFrequency)
                        pointList.Add(point);
                }
            }

            return pointList;
        }

        /// <summary>
        /// Each helper builds a throwaway instance and returns its total.
        /// </summary>
        public static TimeSpan GetTotalTime(IDiranaDevice diranaDevice)
        {
            return (new MeasurementTimes(diranaDevice)).TotalTime;
        }

        public static TimeSpan GetTotalTime(SweepSettings sweepSettings, int numberOfChannels, double stopbandFrequency, double integrationTime)
        {
            return (new MeasurementTimes(sweepSettings, numberOfChannels, stopbandFrequency, integrationTime)).TotalTime;
        }

        public static TimeSpan GetTotalTime(SweepSettings sweepSettings, int numberOfChannels, double stopbandFrequency, double integrationTime, Func<TimeInfo, bool> excludeFromCalculation)
        {
            return (new MeasurementTimes(sweepSettings, numberOfChannels, stopbandFrequency, integrationTime, excludeFromCalculation)).TotalTime;
        }

        public static TimeSpan GetTotalTime(MeasurementSetup setup)
        {
            // Rounds the stopband to 6 decimals before delegating.
            return GetTotalTime(setup.SweepSettings, setup.ActiveChannels, Math.Round(setup.StopbandFrequency, 6), setup.IntegrationTime);
        }

        public static TimeSpan GetTotalTime(MeasurementSetup setup, Func<TimeInfo, bool> excludeFromCalculation)
        {
            return GetTotalTime(setup.SweepSettings, setup.ActiveChannels, Math.Round(setup.StopbandFrequency, 6), setup.IntegrationTime, excludeFromCalculation);
        }
    }
}
