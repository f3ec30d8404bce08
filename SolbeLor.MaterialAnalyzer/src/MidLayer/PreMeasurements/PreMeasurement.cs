/*
 * Runs the optional checks that come before a measurement: first a current-and-delay check, then a
 * signal-quality check, both working through one shared SpectanoMeasurementTaskHandler. The
 * constructor builds both checkers and passes their events on as this class's own events.
 * ExecuteAsync marks the handler as busy and tells it to ignore device events, runs the delay
 * stage, and stops early if that stage was skipped. It then runs the quality stage and restores
 * the handler flags in a finally block. Setup must be assigned before ExecuteAsync is called, and
 * Reset is refused while anything is still running.
 */
using System;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events;
using SolbeLor.SpectanoEngine.Data;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements
{
    public class PreMeasurement
    {
        private bool isRunning;

        public event EventHandler<PresentCheckEventArgs> QualityCheck;
        public event EventHandler<PresentResultCheckEventArgs> QualityResults;
        public event EventHandler<PresentProgressEventArgs> QualityProgress;
        public event EventHandler<PreMeasurementStatusEventArgs> DelayStatus;

        public MeasurementSetup Setup { get; set; }

        public SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; private set; }

        public bool IsRunning
        {
            get
            {
                // This stays true while either checker is still running, even after the class's
                // own flag has been cleared, so Reset can't interrupt a checker that is still
                // finishing.
                return this.isRunning || CurrentAndDelayChecker.IsRunning || QualityChecker.IsRunning;
            }
            private set
            {
                this.isRunning = value;
            }
        }

        public PreMeasurementSignalQualityChecker QualityChecker { get; private set; }

        public PreMeasurementCurrentAndDelayChecker CurrentAndDelayChecker { get; private set; }

        public PreMeasurement(SpectanoMeasurementTaskHandler handler, MeasurementSetup setup = null, bool ignoreQualityChecksNotPassedState = false)
        {
            this.Setup = setup;
            this.MeasurementTaskHandler = handler;
            // The checks list and the setup are not known yet; PerformPreMeasurementQualityCheck
            // and PerformPreMeasurementCurrentAndDelayCheck assign them just before each run.
            this.QualityChecker = new PreMeasurementSignalQualityChecker(null, ignoreQualityChecksNotPassedState);
            this.CurrentAndDelayChecker = new PreMeasurementCurrentAndDelayChecker(this.MeasurementTaskHandler, null);
            // Each handler passes the checker's sender and arguments on unchanged, so subscribers
            // see the checker as the source.
            this.CurrentAndDelayChecker.Status += (s, e) => this.DelayStatus.Raise(s, e);
            this.QualityChecker.Progress += (s, e) => this.QualityProgress.Raise(s, e);
            this.QualityChecker.Results += (s, e) => this.QualityResults.Raise(s, e);
            this.QualityChecker.Check += (s, e) => this.QualityCheck.Raise(s, e);
        }

        public async Task<bool> ExecuteAsync(bool skipChecks, bool skipWait)
        {
            try
            {
                // These flags reserve the device for the checks; the finally block clears them on
                // every exit path, including the early returns and exceptions.
                this.MeasurementTaskHandler.DeviceBusyWithCheck = true;
                this.MeasurementTaskHandler.IgnoreDeviceEvents = true;
                this.IsRunning = true;
                // When no pre-measurement checks are configured, nothing runs and the result is
                // true.
                if (this.Setup.PreMeasurementChecksConfigured)
                {
                    // skipWait bypasses only the current/delay stage; the quality check below can
                    // still run.
                    if (!skipWait && (this.Setup.PreMeasurementDelay || this.Setup.PreMeasurementCurrentCheck))
                    {
                        if (!(await this.PerformPreMeasurementCurrentAndDelayCheck(this.Setup).ConfigureAwait(continueOnCapturedContext: false)))
                        {
                            return false;
                        }
                    }
                    // If the delay stage reports that it was skipped, the quality check is not run
                    // and the phase counts as passed.
                    if (this.CurrentAndDelayChecker != null && this.CurrentAndDelayChecker.IsSkipped)
                    {
                        return true;
                    }
                    // skipChecks bypasses only the quality check; a false result from it fails the
                    // whole phase.
                    if (!skipChecks && this.Setup.PreMeasurementSignalQualityCheck && !(await this.PerformPreMeasurementQualityCheck(this.Setup).ConfigureAwait(continueOnCapturedContext: false)))
                    {
                        return false;
                    }
                }
            }
            finally
            {
                this.IsRunning = false;
                this.MeasurementTaskHandler.IgnoreDeviceEvents = false;
                this.MeasurementTaskHandler.DeviceBusyWithCheck = false;
            }
            return true;
        }

        public void Reset()
        {
            if (!this.IsRunning)
            {
                this.QualityChecker.Reset();
                this.CurrentAndDelayChecker.Reset();
                return;
            }
            // Resetting while a checker is running would clear state that the running task is
            // still using.
            throw new InvalidOperationException("Cannot reset running pre-measurement.");
        }

        private async Task<bool> PerformPreMeasurementQualityCheck(MeasurementSetup setup)
        {
            // A call made while the checker is already running returns false instead of starting
            // an overlapping run, and ExecuteAsync treats that as a failed check.
            if (this.QualityChecker != null && this.QualityChecker.IsRunning)
            {
                return false;
            }
            // A fresh list is built from the given setup on every run, so changes made to the
            // setup between runs take effect.
            PreMeasurementSignalQualityChecks list = new PreMeasurementSignalQualityChecks(setup, this.MeasurementTaskHandler);
            this.QualityChecker.ChecksToBePerformed = list;
            return await this.QualityChecker.PerformPreMeasurementAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task<bool> PerformPreMeasurementCurrentAndDelayCheck(MeasurementSetup setup)
        {
            if (this.CurrentAndDelayChecker != null && this.CurrentAndDelayChecker.IsRunning)
            {
                return false;
            }
            this.CurrentAndDelayChecker.Setup = setup;
            return await this.CurrentAndDelayChecker.PerformPreMeasurementAsync().ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
