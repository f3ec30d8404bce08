/*
 * Holds frequency sweep settings for FDS, PDC and combined measurements and turns them into a list
 * of sampling frequencies. Each Configure method first sets the mode, then rounds and validates
 * its inputs through ValidateRange, then stores them. Only after that does it register the
 * instance as the measurement's sweep settings, so a rejected call leaves the measurement's
 * earlier settings in place. Ranges come from the SamplingPointsSettings that a derived class
 * supplies, and its type also picks the calculation in GetSamplingPoints. Sweeps run from a higher
 * StartFrequency down to a lower StopFrequency, and custom lists replace the calculated grid while
 * UseCustomFrequencies is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep.Settings;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using SolbeLor.Spectano.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface {
    /// <summary>
    /// One object serves all six settings interfaces; which of them a caller receives depends on
    /// the Configure method that was called.
    /// </summary>
    public abstract class FrequencySweepSettingsBase : FdsFrequencySweepSettings, CustomFdsFrequencySweepSettings, PdcFrequencySweepSettings, CustomPdcFrequencySweepSettings, CombinedFrequencySweepSettings, CustomCombinedFrequencySweepSettings {
        /// <summary>
        /// Measurement that receives this instance as its sweep settings at the end of each
        /// Configure call that passes validation.
        /// </summary>
        private readonly MeasurementImplementation measurementImplementation;

        protected FrequencySweepSettingsBase(MeasurementImplementation measurementImplementation) {
            this.measurementImplementation = measurementImplementation;
        }
        #region Public Interface

        /// <summary>
        /// Upper end of a calculated sweep; the setter is internal, and the Configure methods
        /// require it to be strictly greater than StopFrequency.
        /// </summary>
        public double StartFrequency { get; internal set; }

        public double StopFrequency { get; internal set; }

        /// <summary>
        /// Boundary between the PDC and FDS parts of a combined sweep; the PDC configure methods
        /// set it to a fixed 0.1 instead of taking it from the caller.
        /// </summary>
        public double PdcModeSwitchFrequency { get; internal set; }

        public Int32 FdsPointsPerDecade { get; internal set; }

        public Int32 PdcPointsPerDecade { get; internal set; }

        public Boolean ReCalculateStablePdcData { get; set; }

        public FdsPdcConversionTime ConvertFdsFromPdcDataUntil { get; set; }

        /// <summary>
        /// Holds the caller's array reference rather than a copy, so later changes to that array
        /// show up in SamplingPoints and in the start and stop getters.
        /// </summary>
        public double[] CustomFrequencies { get; protected set; }

        /// <summary>
        /// Recomputed on every read: either the custom values or a calculated grid, rounded to
        /// RoundToDigits and sorted from highest to lowest frequency.
        /// </summary>
        public Double[] SamplingPoints => GetSamplingPoints(MaterialAnalyzerCommonDefinitions.RoundToDigits).ToArray();

        #endregion

        /// <summary>
        /// Chooses between CustomFrequencies and the start, stop and points-per-decade grid in
        /// GetSamplingPoints, GetStartFrequency and GetStopFrequency.
        /// </summary>
        internal Boolean UseCustomFrequencies { get; set; }

        #region Internal Interface

        /// <summary>
        /// Set as the first step of every Configure call, before validation, so it changes on this
        /// instance even when the call then throws.
        /// </summary>
        internal MeasurementMode MeasurementMode { get; set; }

        /// <summary>
        /// Configures a PDC sweep from pdcStartFrequency down to pdcStopFrequency; validation runs
        /// on copies rounded to RoundToDigits, while the properties keep the unrounded arguments.
        /// </summary>
        internal PdcFrequencySweepSettings ConfigurePdcFrequencyRange(double pdcStartFrequency, double pdcStopFrequency, Int32 pointsPerDecade) {
            MeasurementMode = MeasurementMode.PDC;

            var startFrequency = Math.Round(pdcStartFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);
            var stopFrequency = Math.Round(pdcStopFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);

            ValidateRange(startFrequency, nameof(StartFrequency));
            ValidateRange(stopFrequency, nameof(StopFrequency));
            ValidateRange(pointsPerDecade, nameof(PdcPointsPerDecade));
            // Start must be strictly greater than stop: an equal pair and an ascending pair such
            // as 0.001 to 1 are both rejected with the same message.
            if (stopFrequency.Equals(startFrequency)) throw Resources.ValueMustBeGreaterThan.ToArgumentException(nameof(StartFrequency), nameof(StopFrequency));
            if (startFrequency < stopFrequency) throw Resources.ValueMustBeGreaterThan.ToArgumentException(nameof(StartFrequency), nameof(StopFrequency));
            PdcPointsPerDecade = pointsPerDecade;
            PdcModeSwitchFrequency = 0.1;
            StartFrequency = pdcStartFrequency;
            StopFrequency = pdcStopFrequency;
            UseCustomFrequencies = false;

            // Registration happens only after every check above has passed.
            measurementImplementation.MeasurementFrequencySweepSettings = this;
            return this;
        }

        /// <summary>
        /// Same checks as the PDC variant but against the FDS points-per-decade bounds;
        /// PdcModeSwitchFrequency is left unchanged.
        /// </summary>
        internal FdsFrequencySweepSettings ConfigureFdsFrequencyRange(double fdsStartFrequency, double fdsStopFrequency, Int32 pointsPerDecade) {
            MeasurementMode = MeasurementMode.FDS;

            var startFrequency = Math.Round(fdsStartFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);
            var stopFrequency = Math.Round(fdsStopFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);

            ValidateRange(startFrequency, nameof(StartFrequency));
            ValidateRange(stopFrequency, nameof(StopFrequency));
            ValidateRange(pointsPerDecade, nameof(FdsPointsPerDecade));

            if (stopFrequency.Equals(startFrequency)) throw Resources.ValueMustBeGreaterThan.ToArgumentException(nameof(StartFrequency), nameof(StopFrequency));
            if (startFrequency < stopFrequency) throw Resources.ValueMustBeGreaterThan.ToArgumentException(nameof(StartFrequency), nameof(StopFrequency));

            FdsPointsPerDecade = pointsPerDecade;
            StartFrequency = fdsStartFrequency;
            StopFrequency = fdsStopFrequency;
            UseCustomFrequencies = false;

            measurementImplementation.MeasurementFrequencySweepSettings = this;
            return measurementImplementation.MeasurementFrequencySweepSettings;
        }

        /// <summary>
        /// Configures one sweep that spans the switch frequency. Example, with values inside the
        /// allowed bounds: start 1000, stop 0.001, switch 0.1 passes because 1000 &gt;= 0.1 and
        /// 0.001 &lt; 0.1; a switch of 0.001 fails the stop check.
        /// </summary>
        internal CombinedFrequencySweepSettings ConfigureCombinedFrequencyRange(double startFrequency, double stopFrequency, Double pdcSwitchFrequency, Int32 pdcPointsPerDecade, Int32 fdsPointsPerDecade) {
            MeasurementMode = MeasurementMode.Combined;

            var fIniVal = Math.Round(startFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);
            var fEndVal = Math.Round(stopFrequency, MaterialAnalyzerCommonDefinitions.RoundToDigits);

            ValidateRange(fIniVal, nameof(StartFrequency));
            ValidateRange(fEndVal, nameof(StopFrequency));
            ValidateRange(pdcSwitchFrequency, nameof(PdcModeSwitchFrequency));
            ValidateRange(pdcPointsPerDecade, nameof(PdcPointsPerDecade));
            ValidateRange(fdsPointsPerDecade, nameof(FdsPointsPerDecade));
            if (fEndVal.Equals(fIniVal)) throw Resources.ValueMustBeGreaterThan.ToArgumentException(nameof(StartFrequency), nameof(StopFrequency));
            if (fIniVal < fEndVal) throw Resources.ValueMustBeGreaterThan.ToArgumentException(nameof(StartFrequency), nameof(StopFrequency));
            // Together these require stop < switch <= start; the switch is compared unrounded
            // against the rounded start and stop.
            if (fIniVal < pdcSwitchFrequency) throw Resources.ValueMustBeGreaterOrEqualThan.ToArgumentException(nameof(StartFrequency), nameof(PdcModeSwitchFrequency));
            if (fEndVal >= pdcSwitchFrequency) throw Resources.ValueMustBeLowerThan.ToArgumentException(nameof(StopFrequency), nameof(PdcModeSwitchFrequency));

            PdcPointsPerDecade = pdcPointsPerDecade;
            FdsPointsPerDecade = fdsPointsPerDecade;
            StartFrequency = startFrequency;
            StopFrequency = stopFrequency;
            PdcModeSwitchFrequency = pdcSwitchFrequency;
            UseCustomFrequencies = false;

            measurementImplementation.MeasurementFrequencySweepSettings = this;
            return this;
        }

        /// <summary>
        /// A null array throws from Select before any validation runs; the rounded values are
        /// validated, while the unrounded array is what gets stored.
        /// </summary>
        internal CustomFdsFrequencySweepSettings ConfigureCustomFdsFrequencyRange(double[] customizedFrequencies) {
            MeasurementMode = MeasurementMode.FDS;

            var frequencies = customizedFrequencies.Select(f => Math.Round(f, MaterialAnalyzerCommonDefinitions.RoundToDigits)).ToArray();
            // Rejects values outside the sweep's overall span, duplicates after rounding, and
            // lists with fewer than two entries.
            ValidateRange(frequencies, nameof(CustomFrequencies));

            CustomFrequencies = customizedFrequencies;
            UseCustomFrequencies = true;

            measurementImplementation.MeasurementFrequencySweepSettings = this;
            return this;
        }

        internal CustomPdcFrequencySweepSettings ConfigureCustomPdcFrequencyRange(double[] customizedFrequencies) {
            MeasurementMode = MeasurementMode.PDC;

            var pdcModeSwitchFrequency = 0.1;
            var frequencies = customizedFrequencies.Select(f => Math.Round(f, MaterialAnalyzerCommonDefinitions.RoundToDigits)).ToArray();
            ValidateRange(frequencies, nameof(CustomFrequencies));

            CustomFrequencies = customizedFrequencies;
            PdcModeSwitchFrequency = pdcModeSwitchFrequency;
            UseCustomFrequencies = true;

            measurementImplementation.MeasurementFrequencySweepSettings = this;
            return this;
        }

        /// <summary>
        /// The list must contain at least one value at or above pdcSwitchFrequency and at least one
        /// below it. With values inside the bounds, {1000, 1, 0.01} and switch 0.1 pass, while
        /// {1000, 1} fails the second check because its minimum 1 is not below 0.1.
        /// </summary>
        internal CustomCombinedFrequencySweepSettings ConfigureCustomCombinedFrequencyRange(double[] customizedFrequencies, double pdcSwitchFrequency) {
            MeasurementMode = MeasurementMode.Combined;

            var frequencies = customizedFrequencies.Select(f => Math.Round(f, MaterialAnalyzerCommonDefinitions.RoundToDigits)).ToArray();
            ValidateRange(frequencies, nameof(CustomFrequencies));

            ValidateRange(pdcSwitchFrequency, nameof(PdcModeSwitchFrequency));

            // Max and Min read the unrounded array; ValidateRange has already required at least
            // two entries, so neither sees an empty sequence.
            var maxFrequecy = customizedFrequencies.Max();
            var minFrequecy = customizedFrequencies.Min();

            if (maxFrequecy < pdcSwitchFrequency) throw Resources.ListAtLeastOneValueMustBeGreaterOrEqualThan.ToArgumentException(nameof(CustomFrequencies), nameof(PdcModeSwitchFrequency));
            if (minFrequecy >= pdcSwitchFrequency) throw Resources.ListAtLeastOneValueMustBeLowerThan.ToArgumentException(nameof(CustomFrequencies), nameof(PdcModeSwitchFrequency));

            CustomFrequencies = customizedFrequencies;
            PdcModeSwitchFrequency = pdcSwitchFrequency;
            UseCustomFrequencies = true;

            measurementImplementation.MeasurementFrequencySweepSettings = this;
            return this;
        }

        /// <summary>
        /// With custom values the highest one counts as the start, matching the high-to-low
        /// direction of a sweep.
        /// </summary>
        internal double GetStartFrequency(int roundToDigits) {
            return UseCustomFrequencies
                ? Math.Round(CustomFrequencies.Max(), roundToDigits)
                : Math.Round(StartFrequency, roundToDigits);
        }

        /// <summary>
        /// With custom values the lowest one counts as the stop.
        /// </summary>
        internal double GetStopFrequency(int roundToDigits) {
            return UseCustomFrequencies
                ? Math.Round(CustomFrequencies.Min(), roundToDigits)
                : Math.Round(StopFrequency, roundToDigits);
        }
        #endregion

        /// <summary>
        /// Supplies the bounds every Validate method checks against; its concrete type also selects
        /// the calculation in GetSamplingPoints.
        /// </summary>
        protected abstract SamplingPointsSettingsBordersBase SamplingPointsSettings { get; }

        /// <summary>
        /// Rejects NaN for any boxed double, then dispatches on the property name; a name with no
        /// case passes once the NaN check is done. An array is not a boxed double, so NaN checking
        /// for lists happens per element in ValidateCustomFrequencies. The Configure methods pass
        /// nameof explicitly, so the CallerMemberName default is not used by them.
        /// </summary>
        protected virtual void ValidateRange(object newValue, [CallerMemberName] string propertyName = null) {
            if ( IsDoubleNaN(newValue)) throw Resources.ValueMustNotBeNaN.ToArgumentException(propertyName);
            switch (propertyName) {
                case nameof(StartFrequency):
                    ValidateStartFrequencyRange(newValue, propertyName);
                    break;

                case nameof(StopFrequency):
                    ValidateStopFrequencyRange(newValue, propertyName);
                    break;

                case nameof(PdcModeSwitchFrequency):
                    ValidatePdcModeSwitchFrequencyRange(newValue, propertyName);
                    break;

                case nameof(FdsPointsPerDecade):
                    ValidateFdsPointsPerDecadeRange(newValue, propertyName);
                    break;

                case nameof(PdcPointsPerDecade):
                    ValidatePdcPointsPerDecadeRange(newValue, propertyName);
                    break;

                case nameof(UseCustomFrequencies):
                    ValidateUseCustomFrequencies(newValue, propertyName);
                    break;

                case nameof(CustomFrequencies):
                    ValidateCustomFrequencies(newValue, propertyName);
                    break;
            }
           
        }

        /// <summary>
        /// Non-double values, including boxed ints and arrays, return false.
        /// </summary>
        private static Boolean IsDoubleNaN(Object value) {
            return value is double d && double.IsNaN(d);
        }

        /// <summary>
        /// Checks run in order: NaN and span per value, then duplicates, then count, so an empty
        /// array passes the first two and fails only the minimum-count rule. Each value must lie
        /// between MinimumStopFrequency and MaximumStartFrequency, the full span of a sweep.
        /// </summary>
        private void ValidateCustomFrequencies(Object newValue, [CallerMemberName] string propertyName = null) {
            var data = (double[])newValue;
            data.ToList().ForEach(v => {
                if (IsDoubleNaN(v)) throw Resources.ListMustNotContainNaNs.ToArgumentException(propertyName);
                if (!v.IsBetween(SamplingPointsSettings.MinimumStopFrequency, SamplingPointsSettings.MaximumStartFrequency, true, true)) throw new ArgumentException($"{string.Format(Resources.ValueExceedsRange, propertyName, SamplingPointsSettings.MinimumStopFrequency, SamplingPointsSettings.MaximumStartFrequency)}");
            });
            // Groups by exact value, so inputs that were rounded to the same number earlier count
            // as duplicates.
            if (data.GroupBy(x => x).Any(g => g.Count() > 1)) throw new ArgumentException($"{string.Format(Resources.ListContainsDuplicateValues, propertyName)}");
            const int minCount = 2;
            if (data.Length < minCount) throw new ArgumentException($"{string.Format(Resources.ListMustContainAtLeastXValues, propertyName, minCount)}");
        }

        /// <summary>
        /// Turning custom mode on requires a non-null, non-empty CustomFrequencies; turning it off
        /// is never rejected here.
        /// </summary>
        private void ValidateUseCustomFrequencies(Object newValue, [CallerMemberName] string propertyName = null) {
            var set = (bool)newValue;
            if (set && CustomFrequencies == null || set && CustomFrequencies != null && !CustomFrequencies.Any()) {
                throw Resources.ListNotSetAccordingly.ToArgumentException(propertyName);
            }
        }

        /// <summary>
        /// The unbox to int throws InvalidCastException if a boxed value of another type is passed.
        /// </summary>
        private void ValidatePdcPointsPerDecadeRange(Object newValue, [CallerMemberName] string propertyName = null) {
            if (!((int)newValue).IsBetween(SamplingPointsSettings.MinimumPdcPointsPerDecade, SamplingPointsSettings.MaximumPdcPointsPerDecade, true, true)) throw new ArgumentException($"{string.Format(Resources.ValueExceedsRange, propertyName, SamplingPointsSettings.MinimumPdcPointsPerDecade, SamplingPointsSettings.MaximumPdcPointsPerDecade)}");
        }

        private void ValidateFdsPointsPerDecadeRange(Object newValue, [CallerMemberName] string propertyName = null) {
            if (!((int)newValue).IsBetween(SamplingPointsSettings.MinimumFdsPointsPerDecade, SamplingPointsSettings.MaximumFdsPointsPerDecade, true, true)) throw new ArgumentException($"{string.Format(Resources.ValueExceedsRange, propertyName, SamplingPointsSettings.MinimumFdsPointsPerDecade, SamplingPointsSettings.MaximumFdsPointsPerDecade)}");
        }

        private void ValidatePdcModeSwitchFrequencyRange(Object newValue, [CallerMemberName] string propertyName = null) {
            if (!((double)newValue).IsBetween(SamplingPointsSettings.MinimumPdcSwitchFrequency, SamplingPointsSettings.MaximumPdcSwitchFrequency, true, true)) throw new ArgumentException($"{string.Format(Resources.ValueExceedsRange, propertyName, SamplingPointsSettings.MinimumPdcSwitchFrequency, SamplingPointsSettings.MaximumPdcSwitchFrequency)}");
        }

        private void ValidateStartFrequencyRange(Object newValue, [CallerMemberName] string propertyName = null) {
            if (!((double)newValue).IsBetween(SamplingPointsSettings.MinimumStartFrequency, SamplingPointsSettings.MaximumStartFrequency, true, true)) throw new ArgumentException($"{string.Format(Resources.ValueExceedsRange, propertyName, SamplingPointsSettings.MinimumStartFrequency, SamplingPointsSettings.MaximumStartFrequency)}");
        }

        private void ValidateStopFrequencyRange(Object newValue, [CallerMemberName] string propertyName = null) {
            if (!((double)newValue).IsBetween(SamplingPointsSettings.MinimumStopFrequency, SamplingPointsSettings.MaximumStopFrequency, true, true)) throw new ArgumentException($"{string.Format(Resources.ValueExceedsRange, propertyName, SamplingPointsSettings.MinimumStopFrequency, SamplingPointsSettings.MaximumStopFrequency)}");
        }

        /// <summary>
        /// In custom mode the stored list is used as it is; otherwise the first matching
        /// SamplingPointsSettings type picks the calculation, with the combined borders tested
        /// first. If no case matches, the empty list is returned.
        /// </summary>
        private List<double> GetSamplingPoints(int roundToDigits) {
            var data = new List<double>();
            if (UseCustomFrequencies) {
                data = CustomFrequencies.ToList();
            }
            else switch (SamplingPointsSettings) {
                case CombinedSamplingPointsSettingsBorders _:
                    data = SamplingPointsCalculator.CalculateCombinedFrequencies(StartFrequency, StopFrequency, PdcModeSwitchFrequency, FdsPointsPerDecade, PdcPointsPerDecade);
                    break;
                case PdcSamplingPointsSettingsBorders _:
                    data = SamplingPointsCalculator.CalculateFrequencies(StartFrequency, StopFrequency, PdcPointsPerDecade);
                    break;
                case FdsSamplingPointsSettingsBorders _:
                    data = SamplingPointsCalculator.CalculateFrequencies(StartFrequency, StopFrequency, FdsPointsPerDecade);
                    break;
            }


            // An empty list is returned untouched; otherwise values are rounded and sorted
            // descending, so {0.01, 1000, 1} becomes {1000, 1, 0.01} when rounding leaves them
            // unchanged.
            return !data.Any() ? data : data.Select(f => Math.Round(f, roundToDigits)).OrderByDescending(f => f).ToList();
        }
    }
}
