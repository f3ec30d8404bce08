/*
 * Holds the editable sweep definition for the FDS-only, PDC-only and combined modes and turns it
 * into a list of sampling frequencies. Subclasses fix TestMode, supply defaults and provide a
 * limits object. The base class keeps the start and stop frequencies and the per-decade densities,
 * checks them against each other and against the PDC switch point of the linked SweepSettings, and
 * writes the computed frequencies into SamplingPoints. The sweep runs from a higher start
 * frequency down to a lower stop frequency. Initialize must link SweepSettings before the
 * switch-point check can do anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using SolbeLor.Spectano.Common;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.Common.Helper;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    /// <summary>
    /// XmlInclude registers the three concrete subclasses so that XmlSerializer can write and read
    /// them through a reference typed as this abstract base.
    /// </summary>
    [XmlInclude(typeof(FdsSamplingPointsSettings))]
    [XmlInclude(typeof(PdcSamplingPointsSettings))]
    [XmlInclude(typeof(CombinedSamplingPointsSettings))]
    public abstract class SamplingPointsSettingsBase : FileContentBase
    {
        #region Constructors

        protected SamplingPointsSettingsBase() { }

        #endregion

        #region FileContentBase

        /// <summary>
        /// Fixed name reported to FileContentBase; the subclasses here don't override it, so all
        /// three modes report the same name.
        /// </summary>
        public override string Name { get; } = "SamplingPointsSettingsBase.xml";
        #endregion


        #region Properties
        /// <summary>
        /// Excluded from XML, so after loading it stays null until Initialize links it. The setter
        /// is private, which leaves Initialize as the only way to set it.
        /// </summary>
        [XmlIgnore]
        public SweepSettings SweepSettings
        {
            get { return mSweepSettings; }
            private set
            {
                if (Equals(mSweepSettings, value))
                {
                    return;
                }
                mSweepSettings = value;
                OnPropertyChanged(nameof(SweepSettings));
            }
        }

        public double? StartFrequency
        {
            get { return mStartFrequency; }
            set
            {
                if (mStartFrequency == value)
                {
                    return;
                }
                mStartFrequency = value;
                // StopFrequency is signalled as well because both cross-field validators are
                // attached to StopFrequency and both read StartFrequency.
                OnPropertyChanged(nameof(StopFrequency));
                OnPropertyChanged(nameof(StartFrequency));
            }
        }

        /// <summary>
        /// Both validators record their findings through AddError and RemoveError on the instance
        /// instead of through the returned ValidationResult.
        /// </summary>
        [CustomValidation(typeof(SamplingPointsSettingsBase), "ValidateStartStopFrequency")]
        [CustomValidation(typeof(SamplingPointsSettingsBase), "ValidatePdcSwitchFrequency")]
        public double? StopFrequency
        {
            get { return mStopFrequency; }
            set
            {
                if (mStopFrequency == value)
                {
                    return;
                }
                mStopFrequency = value;
                OnPropertyChanged(nameof(StopFrequency));
            }
        }

        /// <summary>
        /// Required rejects only null, so the 0 written by InitializeValuesForCustomizing passes
        /// here. A non-positive density is caught later by
        /// CheckAutoCalculateSamplingPointsListSettings when the mode uses it.
        /// </summary>
        [Required(ErrorMessageResourceName = "FieldIsMandatory", ErrorMessageResourceType = typeof(ErrorMessages))]
        public int? PdcPointsPerDecade
        {
            get { return mPdcPointsPerDecade; }
            set
            {
                if (mPdcPointsPerDecade == value)
                {
                    return;
                }
                mPdcPointsPerDecade = value;
                OnPropertyChanged(nameof(PdcPointsPerDecade));
            }
        }

        [Required(ErrorMessageResourceName = "FieldIsMandatory", ErrorMessageResourceType = typeof(ErrorMessages))]
        public int? FdsPointsPerDecade
        {
            get { return mFdsPointsPerDecade; }
            set
            {
                if (mFdsPointsPerDecade == value)
                {
                    return;
                }
                mFdsPointsPerDecade = value;
                OnPropertyChanged(nameof(FdsPointsPerDecade));
            }
        }

        /// <summary>
        /// AutoCalculateSamplingPointsList clears and refills this collection in place rather than
        /// replacing it.
        /// </summary>
        public ObservableCollectionExtended<double> SamplingPoints
        {
            get { return mSamplingPoints; }
            set
            {
                if (Equals(mSamplingPoints, value))
                {
                    return;
                }
                mSamplingPoints = value;
                OnPropertyChanged(nameof(SamplingPoints));
            }
        }

        public abstract SpectanoAnalyzerSuite.Common.Enumerations.TestMode TestMode { get; }

        public static double RoundFrequency(double frequency)
        {
            return frequency.RoundToEngine();
        }

        /// <summary>
        /// Checks that both frequencies are set and that the stop lies below the start. For
        /// example, start 1000 with stop 2e-5 passes, while stop 1000 with start 1000 gets
        /// StopFrequencyToSmall. newValue is not read: the instance comes from the context, and the
        /// method always returns Success.
        /// </summary>
        public static ValidationResult ValidateStartStopFrequency(double? newValue, ValidationContext context)
        {
            var self = context.ObjectInstance as SamplingPointsSettingsBase;

            // Earlier results of this check are removed first, so repeated runs neither stack
            // duplicate errors nor keep ones that no longer apply.
            self?.RemoveError(nameof(StopFrequency), ErrorMessages.StopFrequencyToSmall);
            self?.RemoveError(nameof(StartFrequency), ErrorMessages.FieldIsMandatory);
            self?.RemoveError(nameof(StopFrequency), ErrorMessages.FieldIsMandatory);


            if (self?.StopFrequency == null)
            {
                self?.AddError(nameof(StopFrequency), ErrorMessages.FieldIsMandatory, false);
            }
            if (self?.StartFrequency == null)
            {
                self?.AddError(nameof(StartFrequency), ErrorMessages.FieldIsMandatory, false);
            }
            // A lifted comparison with a null operand is false, so this fires only when both
            // values are present. That also guarantees self is not null when AddError runs.
            if (self?.StopFrequency >= self?.StartFrequency)
            {
                self.AddError(nameof(StopFrequency), ErrorMessages.StopFrequencyToSmall, false);
            }

            return ValidationResult.Success;
        }

        /// <summary>
        /// Applies only when the linked SweepSettings is in Combined mode, and then requires
        /// StartFrequency &gt;= PdcModeStartPoint &gt; StopFrequency. For example, start 1000,
        /// switch 0.1 and stop 2e-5 pass. A switch of 2000 flags StartFrequency, and a stop of 0.1
        /// flags StopFrequency; either case also flags PdcModeStartPoint on SweepSettings.
        /// </summary>
        public static ValidationResult ValidatePdcSwitchFrequency(double? newValue, ValidationContext context)
        {
            var self = context.ObjectInstance as SamplingPointsSettingsBase;

            // Stale mismatch errors are cleared before the mode check, so leaving Combined mode
            // also removes them.
            self?.RemoveError(nameof(StartFrequency), ErrorMessages.PdcFrequenciesMismatch);
            self?.RemoveError(nameof(StopFrequency), ErrorMessages.PdcFrequenciesMismatch);
            self?.SweepSettings?.RemoveError(nameof(self.SweepSettings.PdcModeStartPoint), ErrorMessages.PdcFrequenciesMismatch);

            if (self?.SweepSettings == null)
            {
                return ValidationResult.Success;
            }
            if (self.SweepSettings.TestMode != SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined)
            {
                return ValidationResult.Success;
            }

            var startFrequency = self.StartFrequency;
            var stopFrequency = self.StopFrequency;
            var pdcModeStartPoint = self.SweepSettings.PdcModeStartPoint;

            // Null values are skipped here; ValidateStartStopFrequency reports their absence
            // instead.
            if (startFrequency != null && pdcModeStartPoint != null && startFrequency < pdcModeStartPoint)
            {
                self.AddError(nameof(StartFrequency), ErrorMessages.PdcFrequenciesMismatch, false);
                self.SweepSettings?.AddError(nameof(self.SweepSettings.PdcModeStartPoint), ErrorMessages.PdcFrequenciesMismatch, false);
            }
            if (stopFrequency != null && pdcModeStartPoint != null && stopFrequency >= pdcModeStartPoint)
            {
                self.AddError(nameof(StopFrequency), ErrorMessages.PdcFrequenciesMismatch, false);
                self.SweepSettings?.AddError(nameof(self.SweepSettings.PdcModeStartPoint), ErrorMessages.PdcFrequenciesMismatch, false);
            }

            return ValidationResult.Success;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// sweepSettings must not be null, because the next call dereferences it at once. Linking
        /// it enables the Combined-mode checks in ValidatePdcSwitchFrequency.
        /// </summary>
        public void Initialize(SweepSettings sweepSettings)
        {
            SweepSettings = sweepSettings;
            SweepSettings.ValidateFrequencyRange();
        }

        public void ValidateFrequencyRange()
        {
            // Runs only the PDC switch check. The validator ignores the value argument and reads
            // the current properties itself.
            ValidatePdcSwitchFrequency(StartFrequency, new ValidationContext(this));
        }

        /// <summary>
        /// Validates the inputs, picks the calculator by TestMode and replaces the contents of
        /// SamplingPoints with the result. Any ArgumentException, whether from the checks or from
        /// the calculator, leaves the list empty instead of propagating, so invalid input shows
        /// only as an empty list. pdcModeStartPoint is used only outside FdsOnly and PdcOnly.
        /// </summary>
        public void AutoCalculateSamplingPointsList(double? pdcModeStartPoint)
        {
            try
            {
                CheckAutoCalculateSamplingPointsListSettings(pdcModeStartPoint);

                List<double> result;
                switch (TestMode)
                {
                    case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly:
                        result = SamplingPointsCalculator.CalculateFrequencies(StartFrequency, StopFrequency, FdsPointsPerDecade);
                        break;
                    case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly:
                        result = SamplingPointsCalculator.CalculateFrequencies(StartFrequency, StopFrequency, PdcPointsPerDecade);
                        break;
                    // Reached for Combined and any other mode; it uses both densities and splits
                    // the range at pdcModeStartPoint.
                    default:
                        result = SamplingPointsCalculator.CalculateCombinedFrequencies(StartFrequency, StopFrequency, pdcModeStartPoint, FdsPointsPerDecade, PdcPointsPerDecade);
                        break;
                }

                SamplingPoints.Clear();
                // A null result leaves the list empty after the Clear above.
                result?.ForEach(item => SamplingPoints.Add(item));
            }
            catch (ArgumentException)
            {
                SamplingPoints.Clear();
            }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Blanks the values so the user enters them. Null frequencies raise FieldIsMandatory on
        /// the next start/stop validation. Densities of 0 make auto-calculation throw and clear the
        /// list in any mode that uses them.
        /// </summary>
        protected void InitializeValuesForCustomizing()
        {
            StartFrequency = null;
            StopFrequency = null;
            PdcPointsPerDecade = 0;
            FdsPointsPerDecade = 0;
        }

        /// <summary>
        /// Source of every Minimum and Maximum property below; the subclasses return a newly built
        /// limits object on each read.
        /// </summary>
        protected abstract SamplingPointsSettingsBordersBase Borders { get; }

        #endregion

        #region Private members

        public abstract void InitializeDefaults(bool customDefaults);

        /// <summary>
        /// Each default getter returns a per-mode value and throws ArgumentException for any mode
        /// other than Combined, PdcOnly and FdsOnly. For Combined and PdcOnly the start default
        /// lies above the stop default, matching the high-to-low rule the validation enforces.
        /// </summary>
        public static double GetDefaultStartFrequency(SpectanoAnalyzerSuite.Common.Enumerations.TestMode mode)
        {
            switch (mode)
            {
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined:
                    return 1.kHz();
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly:
                    return 0.099;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly:
                    return 1.kHz();
                default:
                    throw new ArgumentException("mode");
            }
        }

        public static double GetDefaultStopFrequency(SpectanoAnalyzerSuite.Common.Enumerations.TestMode mode)
        {
            switch (mode)
            {
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined:
                    return 2e-5;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly:
                    return 2e-5;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly:
                    return MaterialAnalyzerCommonDefinitions.MinimumFdsOnlyFrequency;
                default:
                    throw new ArgumentException("mode");
            }
        }

        /// <summary>
        /// A mode's unused density defaults to 0, and auto-calculation does not check it for that
        /// mode.
        /// </summary>
        public static int GetDefaultFdsPointsPerDecade(SpectanoAnalyzerSuite.Common.Enumerations.TestMode mode)
        {
            switch (mode)
            {
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined:
                    return 3;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly:
                    return 0;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly:
                    return 3;
                default:
                    throw new ArgumentException("mode");
            }
        }

        public static int GetDefaultPdcPointsPerDecade(SpectanoAnalyzerSuite.Common.Enumerations.TestMode mode)
        {
            switch (mode)
            {
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined:
                    return 10;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly:
                    return 10;
                case SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly:
                    return 0;
                default:
                    throw new ArgumentException("mode");
            }
        }

        /// <summary>
        /// Throws ArgumentException for any input the calculators cannot use: a missing frequency,
        /// a start not above the stop, or a missing or non-positive density the mode needs. In
        /// Combined mode it also rejects a missing switch point or one outside the range above the
        /// stop and at most the start. For example, start 1000, stop 2e-5 and switch 1000 pass,
        /// while a switch of 1001 or 2e-5 fails.
        /// </summary>
        private void CheckAutoCalculateSamplingPointsListSettings(double? pdcModeStartPoint)
        {
            if (StartFrequency == null || StopFrequency == null)
            {
                throw new ArgumentException("StartFrequency");
            }
            if (StopFrequency == null)
            {
                throw new ArgumentException("StopFrequency");
            }
            if (StartFrequency <= StopFrequency)
            {
                throw new ArgumentException("StartFrequency <= StopFrequency");
            }
            if ((TestMode == SpectanoAnalyzerSuite.Common.Enumerations.TestMode.FdsOnly ||
                 TestMode == SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined) &&
                (FdsPointsPerDecade == null || FdsPointsPerDecade <= 0))
            {
                throw new ArgumentException("FdsPointsPerDecade");
            }
            if ((TestMode == SpectanoAnalyzerSuite.Common.Enumerations.TestMode.PdcOnly ||
                 TestMode == SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined) &&
                (PdcPointsPerDecade == null || PdcPointsPerDecade <= 0))
            {
                throw new ArgumentException("PdcPointsPerDecade");
            }
            if (TestMode == SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined)
            {
                if (!pdcModeStartPoint.HasValue)
                {
                    throw new ArgumentException($"{SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined} && {nameof(pdcModeStartPoint)} == null");
                }
                if (pdcModeStartPoint > StartFrequency)
                {
                    throw new ArgumentException($"{SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined} && {nameof(pdcModeStartPoint)} > {nameof(StartFrequency)}");
                }
                if (StopFrequency >= pdcModeStartPoint)
                {
                    throw new ArgumentException($"{SpectanoAnalyzerSuite.Common.Enumerations.TestMode.Combined} && {nameof(StopFrequency)} >= {nameof(pdcModeStartPoint)}");
                }
            }
        }

        private ObservableCollectionExtended<double> mSamplingPoints = new ObservableCollectionExtended<double>();
        private SweepSettings mSweepSettings = null;
        private double? mStartFrequency;
        private double? mStopFrequency;
        private int? mPdcPointsPerDecade;
        private int? mFdsPointsPerDecade;


        /// <summary>
        /// Each limit property reads through Borders, so every read constructs a new limits object.
        /// </summary>
        public double MinimumStartFrequency
        {
            get { return Borders.MinimumStartFrequency; }
        }

        public double MaximumStartFrequency
        {
            get { return Borders.MaximumStartFrequency; }
        }

        public double MinimumStopFrequency
        {
            get { return Borders.MinimumStopFrequency; }
        }

        public double MaximumStopFrequency
        {
            get { return Borders.MaximumStopFrequency; }
        }

        public double MinimumPdcSwitchFrequency
        {
            get { return Borders.MinimumPdcSwitchFrequency; }
        }

        public double MaximumPdcSwitchFrequency
        {
            get { return Borders.MaximumPdcSwitchFrequency; }
        }
        public int MaximumPdcPointsPerDecade
        {
            get { return Borders.MaximumPdcPointsPerDecade; }
        }
        public int MinimumPdcPointsPerDecade
        {
            get { return Borders.MinimumPdcPointsPerDecade; }
        }
        public int MaximumFdsPointsPerDecade
        {
            get { return Borders.MaximumFdsPointsPerDecade; }
        }
        public int MinimumFdsPointsPerDecade
        {
            get { return Borders.MinimumFdsPointsPerDecade; }
        }
        #endregion
    }
}
