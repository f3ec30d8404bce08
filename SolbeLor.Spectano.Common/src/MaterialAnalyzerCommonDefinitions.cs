/*
 * Collects default limits for the analyzer: units, frequency minimums, rounding, electrode sizes,
 * output voltages, times and device retry settings. Apart from the four constants, every value is
 * a static readonly field filled by the static constructor, which runs before any member of the
 * class is first read.
 */
namespace SolbeLor.Spectano.Common
{
    /// <summary>
    /// Default settings for hardware and measurement 
    /// </summary>
    internal static class MaterialAnalyzerCommonDefinitions
    {
        public const string FrequencyUnit = "Hz";
        public const string VoltageUnit = "V";
        public const string TimeUnit = "s";
        public const double DefaultPdsSwitchFrequency = 0.1;
        public static readonly int MinimumDelayMeasurementStartTime;
        /// <summary>
        /// SamplingPointsCalculator uses this many decimal places when rounding start, stop and
        /// grid frequencies.
        /// </summary>
        public static readonly int RoundToDigits;
        /// <summary>
        /// SamplingPointsCalculator takes the lower of this value and
        /// SweepSettings.MinimumFrequencyExtended as the bottom of its frequency grid.
        /// </summary>
        public static readonly double MinimumFrequencyExtended;
        /// <summary>
        /// SamplingPointsCalculator pulls its slice boundaries inside start and stop by this
        /// fraction, so grid points within 1% of either end are left out.
        /// </summary>
        public static readonly double BoundaryPercentage;
        public static readonly double MinDiameter;
        public static readonly double MaxDiameter;
        public static readonly double MaxElectrodeLength;
        public static readonly double MinElectrodeLength;
        public static readonly double MaxFdsStartFrequency;
        public static readonly double MinFdsStopFrequency;
        public static readonly double MaxPdcStartFrequency;
        public static readonly double MinPdcStopFrequency;
        public static readonly double MaxCombinedStartFrequency;
        public static readonly double MinCombinedStopFrequency;
        public static readonly double MinPdcOutputVoltage;
        public static readonly double MaxPdcOutputVoltage;
        public static readonly double MinFdsOutputVoltage;
        public static readonly double MaxFdsOutputVoltage;
        public static readonly double MinDepolarizationTime;
        public static readonly double MaxDepolarizationTime;
        public static readonly int WaitingTimeForOnlineSpectanoDevice;
        public static readonly double MinimumDelayMeasurementStartCurrent;
        public static readonly double MaximumDelayMeasurementStartCurrent;
        public static readonly int MaximumDelayMeasurementStartTime;
        /// <summary>
        /// This is the lower start and stop limit for PDC and combined sweeps; the FDS-only limit
        /// below it is lower still.
        /// </summary>
        public static readonly double MinimumPdcFrequency;
        public static readonly double MinimumFdsOnlyFrequency;
        public static readonly double ProgressTimerIntervalInSeconds;
        public static readonly (int retries, int delayInMilliseconds) RetryParametersWhenLoadingDataFromDevice;

        static MaterialAnalyzerCommonDefinitions()
        {
            MinimumFrequencyExtended = 0.000002;
            MinimumPdcFrequency = 0.00002;
            MinimumFdsOnlyFrequency = 0.000005;
            RoundToDigits = 7;
            BoundaryPercentage = 0.01;

            MinDiameter = 1e-15;
            MaxDiameter = 1000;
            MaxElectrodeLength = 1000;
            MinElectrodeLength = 1e-15;

            MinimumDelayMeasurementStartTime = 0;
            MaximumDelayMeasurementStartTime = 3600; // 1 h

            MaxFdsStartFrequency = 5000;
            // These assignments copy values set earlier in this constructor. They must stay after
            // the MinimumFdsOnlyFrequency and MinimumPdcFrequency assignments, because moved
            // earlier they would read 0.
            MinFdsStopFrequency = MinimumFdsOnlyFrequency;

            MaxPdcStartFrequency = 0.1;
            MinPdcStopFrequency = MinimumPdcFrequency;

            MaxCombinedStartFrequency = 5000;
            MinCombinedStopFrequency = MinimumPdcFrequency;

            MinPdcOutputVoltage = 0.1;
            MaxPdcOutputVoltage = 200;

            MinFdsOutputVoltage = 0.1;
            MaxFdsOutputVoltage = 200;

            MinDepolarizationTime = 10;
            MaxDepolarizationTime = 50000;
            WaitingTimeForOnlineSpectanoDevice = 10000; // 10 s

            MinimumDelayMeasurementStartCurrent = 1e-15;
            MaximumDelayMeasurementStartCurrent = 1;
            RetryParametersWhenLoadingDataFromDevice = (10, 200); // 10 attempts, 200 ms of delay between each attempt

            ProgressTimerIntervalInSeconds = 3;
        }
    }
}
