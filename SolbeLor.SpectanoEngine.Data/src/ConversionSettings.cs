/*
 * Holds the per-conversion settings and turns a measurement plus these settings into the algorithm
 * and the list of frequencies a conversion works on. A new instance takes its values from the
 * static Default properties, most of which read the application settings and save on write.
 * EffectiveAlgorithm resolves auto, and GetFrequencyListForConversion maps the look-ahead to its
 * canonical member and derives a lower bound from the time-domain data. It then picks an upper
 * bound that depends on where the data came from and on freezing, and filters the sweep
 * frequencies between the two bounds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Data.Properties;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
    [Serializable]
    [DataContract]
    public class ConversionSettings
    {
        /// <summary>
        /// DefaultAlgorithm stores these members as their numeric value in a byte setting, so
        /// renumbering a member changes what stored settings mean.
        /// </summary>
        public enum Algorithm
        {
            Unknown = 0,
            auto = 1,
            Kaufmann = 2,
            Leibfried = 4,
            LeibfriedHammon = 5,
            LeibfriedAuto = 3
        }

        /// <summary>
        /// DefaultLookAhead stores members by name and reads them back with Enum.Parse, so renaming
        /// a member makes a stored setting with the old name throw when it is read.
        /// </summary>
        public enum LookAhead
        {
            Default = -1,
            None,
            OneDecade,
            Full,
            Next,
            Stable,
            FixedList,
            // The names the task handler (Complete), the GUI (Standard, TenthOfFrequency,
            // LastFrequencyPoint, Automatic) and the automation interface (One_Divided_By_t,
            // One_Tenth_Divided_By_t, Last_Point_Of_Sweep_C_Inf) use. Each is read as the member
            // above that it stands for (Canonical); own values keep ToString unambiguous.
            Complete,
            Standard,
            TenthOfFrequency,
            LastFrequencyPoint,
            Automatic,
            One_Divided_By_t,
            One_Tenth_Divided_By_t,
            Last_Point_Of_Sweep_C_Inf
        }

        /// <summary>
        /// Full: down to the last sweep point; Next: down to 1/t; OneDecade: down to 0.1/t;
        /// Default: the stored default.
        /// </summary>
        private static LookAhead Canonical(LookAhead lookAhead)
        {
            // Canonical members fall through unchanged, so applying this twice gives the same
            // result as applying it once; Automatic becomes Default, which the caller later
            // replaces with the stored default.
            switch (lookAhead)
            {
                case LookAhead.Complete:
                case LookAhead.LastFrequencyPoint:
                case LookAhead.Last_Point_Of_Sweep_C_Inf:
                    return LookAhead.Full;
                case LookAhead.Standard:
                case LookAhead.One_Divided_By_t:
                    return LookAhead.Next;
                case LookAhead.TenthOfFrequency:
                case LookAhead.One_Tenth_Divided_By_t:
                    return LookAhead.OneDecade;
                case LookAhead.Automatic:
                    return LookAhead.Default;
                default:
                    return lookAhead;
            }
        }

        public enum ApplyFilterCorrection
        {
            auto,
            always,
            never
        }

        /// <summary>
        /// The Name values are the serialized keys, so a property can be renamed freely but
        /// changing a Name stops existing data from mapping onto it.
        /// </summary>
        [DataMember(Name = "Algorithm")]
        public Algorithm PreferredAlgorithm { get; set; }

        [DataMember(Name = "LookAhead")]
        public LookAhead PreferredLookAhead { get; set; }

        [DataMember(Name = "FilterCorrection")]
        public ApplyFilterCorrection FilterCorrection { get; set; }

        [DataMember(Name = "InputResistance")]
        public double ResistanceCorrection { get; set; }

        [DataMember(Name = "AveragingFilterPasses")]
        public byte AveragingFilterPasses { get; set; }

        [DataMember(Name = "FreezeCalculatedPart")]
        public bool FreezeCalculatedPart { get; set; }

        [DataMember(Name = "FdsFilterValue")]
        public byte FdsFilterValue { get; set; }

        private int limitUsedCurrentValues;
        [DataMember(Name = "LimitUsedCurrentValues")]
        public int LimitUsedCurrentValues
        {
            get { return limitUsedCurrentValues; }
            set
            {
                // The setter runs on every assignment, deserialization included: zero or negative
                // gives 0, 1 to 19 are raised to 20 (for example 5 becomes 20), and 20 or more is
                // kept.
                if (value <= 0)
                    limitUsedCurrentValues = 0;
                else if (value < 20)
                    limitUsedCurrentValues = 20;
                else
                    limitUsedCurrentValues = value;
            }
        }

        /// <summary>
        /// Resolves auto against this measurement; every other preferred algorithm is returned
        /// unchanged.
        /// </summary>
        public Algorithm GetEffectiveAlgorithm(Measurement measurement)
        {
            return EffectiveAlgorithm(measurement, PreferredAlgorithm);
        }

        public double[] GetFrequencyList(Measurement measurement)
        {
            return GetFrequencyListForConversion(measurement, PreferredLookAhead, FreezeCalculatedPart);
        }

        /// <summary>
        /// Copies the current defaults once, so later changes to the defaults do not reach existing
        /// instances; reading DefaultResistanceCorrection here queries the device on each
        /// construction. DataContract deserialization does not run this constructor, so members
        /// missing from the data stay at their zero value.
        /// </summary>
        public ConversionSettings()
        {
            PreferredAlgorithm = DefaultAlgorithm;
            PreferredLookAhead = DefaultLookAhead;
            FilterCorrection = ApplyFilterCorrection.auto;
            AveragingFilterPasses = DefaultAveragingFilterPasses;
            FreezeCalculatedPart = DefaultFreezeCalculatedPart;
            FdsFilterValue = DefaultFdsFilterValue;
            ResistanceCorrection = DefaultResistanceCorrection;
        }

        public static Algorithm EffectiveAlgorithm(Measurement measurement, Algorithm algorithm)
        {
            if (algorithm == Algorithm.auto)
            {
                // Kaufmann is chosen only for measured time-domain data taken with the slow step;
                // imported data, missing PolData or a normal step fall back to LeibfriedAuto.
                if (measurement.PolData != null && measurement.PolData.ValueSource == CurvePointSource.Measurement
                        && measurement.MeasuredWithSlowStep)
                    return Algorithm.Kaufmann;
                return Algorithm.LeibfriedAuto;
            }
            return algorithm;
        }

        public static double[] GetFrequencyListForConversion(Measurement measurement, LookAhead lookAhead, bool freezeCalculatedPart)
        {
            double maxFrequency;
            double preferredMinFrequency;
            // Mapping the aliases first lets every check below compare only against the canonical
            // members.
            lookAhead = Canonical(lookAhead);

            // Fewer than 20 time-domain points, or none at all, yield an empty list instead of an
            // error.
            if (measurement.PolData == null || measurement.PolData.Count < 20)
                return new double[] { };

            if (lookAhead == LookAhead.FixedList)
                return measurement.MeasurementSetup.SweepSettings.FrequencyArray.Where(f => f < measurement.MeasurementSetup.SweepSettings.FDSEndFrequency).ToArray();

            // This runs after the FixedList check, so a stored default is handled only by the
            // switch below, where a member with no case of its own takes the global minimum
            // frequency.
            if (lookAhead == LookAhead.Default)
                lookAhead = DefaultLookAhead;

            // Example: EndTime 1000 gives 0.001 here and 0.0001 for topDecade.
            double minFrequencyFromTimeDomainData = 1.0 / measurement.PolData.EndTime;
            double topDecade = minFrequencyFromTimeDomainData / 10.0;

            double switchFrequency = measurement.MeasurementSetup.SweepSettings.FDSEndFrequency.Value;

            // Determine the preferred minimum frequency (highest value)
            if (measurement.PolData.ValueSource == CurvePointSource.Measurement && measurement.MeasurementSetup.SweepSettings.ExtendedFrequencyRange
                    && measurement.PolData.EndTime >= SweepSettings.MaximumNumberOfPdcPoints)
            {
                // Measured extended-range data with a long enough EndTime always goes down to the
                // stop frequency, whatever the look-ahead.
                preferredMinFrequency = measurement.MeasurementSetup.SweepSettings.StopFrequencyValue;
            }
            else
            {
                switch (lookAhead)
                {
                    case LookAhead.None:
                        // Takes the lowest sweep frequency at or above 1/EndTime; if no sweep
                        // frequency reaches that value, Min throws.
                        preferredMinFrequency = measurement.MeasurementSetup.SweepSettings.FrequencyArray.Where(f => f >= minFrequencyFromTimeDomainData).Min();
                        break;
                    case LookAhead.Next:
                        preferredMinFrequency = minFrequencyFromTimeDomainData;
                        break;
                    case LookAhead.OneDecade:
                        preferredMinFrequency = topDecade;
                        break;
                    case LookAhead.Full:
                        preferredMinFrequency = measurement.MeasurementSetup.SweepSettings.StopFrequencyValue;
                        break;
                    default:
                        preferredMinFrequency = SweepSettings.MinimumFrequency.Value;
                        break;
                }
            }

            // Lowers the bound by 1% so that a sweep point lying on it still passes the >= filter
            // below; 0.001 becomes 0.00099.
            preferredMinFrequency *= 0.99;

            EngineLogging.WriteDebug($"{nameof(GetFrequencyListForConversion)}: {nameof(lookAhead)} = {lookAhead}; {nameof(freezeCalculatedPart)} = {freezeCalculatedPart}; preferredMinFrequency = {preferredMinFrequency.ToString(CultureInfo.InvariantCulture)}");

            if (measurement.PolData.ValueSource == CurvePointSource.Import || measurement.PolData.ValueSource == CurvePointSource.Unknown)
            {
                // Imported or unknown data without any frequency-domain curve gets a generated
                // array from the lower bound up to 1.0.
                if (measurement.CurveData == null || measurement.CurveData.Count == 0)
                    return SweepSettings.CreateFrequencyArray(preferredMinFrequency, 1.0);
            }
            if (measurement.PolData.ValueSource == CurvePointSource.Measurement)
            {
                // Return all available frequencies in between.
                if (freezeCalculatedPart)
                {
                    // With freezing, only frequencies below the smaller of the switch frequency
                    // and 9/EndTime are recalculated; EndTime 1000 and a switch frequency of 1
                    // give 0.009.
                    maxFrequency = Math.Min(switchFrequency, 9 / measurement.PolData.EndTime);

                    // Sweep frequencies above that bound and below the switch frequency for which
                    // CurveData holds no calculated value yet.
                    var remainingFrequencies = measurement.MeasurementSetup.SweepSettings.FullFrequencyArray
                        .Where(f => f > maxFrequency && f < switchFrequency)
                        .Except(measurement.CurveData.CalculatedValues.Where(cv => cv.Frequency > maxFrequency).Select(cv => cv.Frequency));
                    // Raising the bound just above the highest missing frequency brings those
                    // points in despite the strict < filter.
                    if (remainingFrequencies.Any())
                        maxFrequency = remainingFrequencies.Max() * 1.00001;
                }
                else
	                maxFrequency = measurement.MeasurementSetup.SweepSettings.FDSEndFrequency.Value;

                EngineLogging.WriteDebug("GetFrequencyListForConversion: Considering frequencies >= " + preferredMinFrequency.ToString(CultureInfo.InvariantCulture) + " (preferredMinFrequency) AND < " + maxFrequency.ToString(CultureInfo.InvariantCulture) + " (maxFrequency)");
                // Half-open range: the lower bound is included and maxFrequency is left out, so
                // the switch frequency itself is never converted.
                List<double> conversionFrequencies = measurement.MeasurementSetup.SweepSettings.FullFrequencyArray.Where(f => f >= preferredMinFrequency && f < maxFrequency)
                        .ToList();
                // Next always ends with a point at the lowered bound, 0.99/EndTime, which is added
                // when no sweep frequency equals it exactly.
                if (lookAhead == LookAhead.Next && !conversionFrequencies.Contains(preferredMinFrequency))
                    conversionFrequencies.Add(preferredMinFrequency);
                return conversionFrequencies.ToArray();
            }
            else
            {
                // Max throws when the curve holds no measured values.
                maxFrequency = measurement.CurveData.MeasuredValues.Max(v => v.Frequency); // Can be arbitrary for imported curves.

                var frequencies = SweepSettings.CreateFrequencyArray(preferredMinFrequency, maxFrequency);
                // The lambda overload builds the long per-frequency text only when debug logging
                // asks for it.
                EngineLogging.WriteDebug(() => ToLoggingString(frequencies, Environment.NewLine, string.Format("{0}.{1}", nameof(GetFrequencyListForConversion), measurement.PolData.ValueSource)));
                return frequencies;
            }
        }

        public static LookAhead DefaultLookAhead
        {
            // Enum.Parse throws when the stored text is not a member name.
            get { return (LookAhead)Enum.Parse(typeof(LookAhead), Settings.Default.ConverterLookAhead); }
            // Only canonical names are ever written, so aliases never reach the settings; unlike
            // the setters below it, this does not call Save.
            set { Settings.Default.ConverterLookAhead = Canonical(value).ToString(); }
        }

        public static Algorithm DefaultAlgorithm
        {
            get { return (Algorithm)Settings.Default.ConversionAlgorithmIndex; }
            // Writes the numeric value without calling Save.
            set { Settings.Default.ConversionAlgorithmIndex = (byte)value; }
        }

        public static byte DefaultAveragingFilterPasses
        {
            get { return Settings.Default.ApplyAveragingFilter; }
            // Clamps to 0..100, so 150 is stored as 100, and saves at once.
            set { Settings.Default.ApplyAveragingFilter = Math.Min(Math.Max((byte)0x00, value), (byte)100); Settings.Default.Save(); }
        }

        public static bool DefaultFreezeCalculatedPart
        {
            get { return Settings.Default.RecalculateOnlyPartially; }
            set { Settings.Default.RecalculateOnlyPartially = value; Settings.Default.Save(); }
        }

        public static byte DefaultFdsFilterValue
        {
            get { return Settings.Default.ApplyFdsFilter; }
            set { Settings.Default.ApplyFdsFilter = value; Settings.Default.Save(); }
        }

        /// <summary>
        /// No stored setting backs this; each read queries the active device afresh.
        /// </summary>
        public static double DefaultResistanceCorrection
        {
            get
            {
                try
                {
                    // It only reads the active device: it takes no part in reconnecting it (the
                    // manager subscribes to the shared device, with reconnecting on by default).
                    var devices = new DiranaDeviceManager { AutoReconnect = false };
                    devices.ActiveDevice.UploadVersionInformation();
                    // A hardware field of 0 selects 1e4 and any other value 1996; any exception,
                    // for instance when no device is present, gives 1e5.
                    if (((IDiranaDeviceDataProvider)devices.ActiveDevice).VersionInformation.DIRANA_HW == 0x00)
                        return 1e4;
                    return 1996;
                }
                catch
                {
                    return 1e5;
                }
            }
        }

        /// <summary>
        /// Writes one line per value as "prefix: Frequency = value" with invariant formatting and
        /// joins the lines with the separator.
        /// </summary>
        public static string ToLoggingString(IEnumerable<double> enumerableToLog, string lineSeparator, string linePrefix)
        {
            List<string> entries = new List<string>();
            enumerableToLog.ToList().ForEach(c => entries.Add(linePrefix + ": Frequency = " + c.ToString(CultureInfo.InvariantCulture)));
            return String.Join(lineSeparator, entries);
        }
    }
}
