/*
 * Builds the pre-measurement signal checks for the current sweep mode from an XML resource and
 * runs them in turn on a long-running background task, counting failures and warnings.
 * PerformChecksAsync starts that run, waits for it and folds the counts and the skip and abort
 * flags into one result. AbortChecks and SkipChecks set a shared flag and cancel the token each
 * check receives, and the loop stops after the current check. Presenter callbacks are queued to
 * the thread pool, not awaited.
 */
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CheckResult = SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.PreMeasurementCheckResult;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements
{
    /// <summary>
    /// Implements several quality checks for measurement signal.
    /// </summary>
    public class PreMeasurementSignalQualityChecks
    {
        #region private members

        private SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; set; }

        private XDocument document;
        /// <summary>
        /// Set by AbortChecks and SkipChecks and read by the loop after each check; reset when a
        /// run starts and ends.
        /// </summary>
        bool aborting = false;
        /// <summary>
        /// Replaced at the start of every run, so a cancel issued before RunChecksAsync has no
        /// effect on the next run.
        /// </summary>
        CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Keyed by the id attribute of each included Check element; a duplicate id makes
        /// Dictionary.Add throw in the constructor.
        /// </summary>
        Dictionary<string, PreMeasurementSignalQualityCheck> allChecks = new Dictionary<string, PreMeasurementSignalQualityCheck>();

        #endregion private members

        #region constructor

        public PreMeasurementSignalQualityChecks(MeasurementSetup measurementSetup, SpectanoMeasurementTaskHandler measurementTaskHandler)
        {
            MeasurementTaskHandler = measurementTaskHandler;
            // 1. initialize checks
            document = XDocument.Parse(Properties.Resources.PmChecks);
            // The mode enum's name is matched as a substring of each element's sequence attribute,
            // see IncludeStep.
            string mode = measurementSetup.SweepSettings.Mode.ToString();
            foreach (var element in document.Root.Elements("Check").Where(e => IncludeStep(e, mode)))
            {
                allChecks.Add(element.Attribute("id").Value, new PreMeasurementSignalQualityCheck(element, measurementSetup, this, measurementTaskHandler));
            }
        }

        #endregion constructor

        #region public member

        /// <summary>
        /// Gets whether the checks are skipped.
        /// </summary>
        public bool IsSkipped { get; private set; }

        /// <summary>
        /// Gets whether the checks are aborted.
        /// </summary>
        public bool IsAborted { get; private set; }

        /// <summary>
        /// Gets total number of warnings.
        /// </summary>
        public int Warnings { get; private set; }

        /// <summary>
        /// Gets total number of failures.
        /// </summary>
        public int Failures { get; private set; }

        /// <summary>
        /// Gets total number of steps.
        /// </summary>
        public int TotalNumberOfSteps
        {
            get
            {
                return allChecks.Values.Sum(c => c.TotalCounts);
            }
        }

        /// <summary>
        /// Gets the number of completed steps.
        /// </summary>
        public int TotalNumberOfStepsCompleted
        {
            get
            {
                return allChecks.Values.Sum(c => c.TotalCompleted);
            }
        }

        /// <summary>
        /// Gets the number of checks.
        /// </summary>
        public int NumberOfQualityChecks
        {
            get
            {
                return allChecks == null ? 0 : allChecks.Count;
            }
        }

        /// <summary>
        /// Indicates all checks are running.
        /// </summary>
        public bool CheckRunning { get; private set; }

        /// <summary>
        /// Indicates that the cancellation is in progress.
        /// </summary>
        public bool CancellationInProgress
        {
            get
            {
                return aborting;
            }
        }

        #endregion public member

        #region public delegates

        public delegate void CheckPresenter(string checkName, string description);
        /// <summary>
        /// Called after each check with its result, the completed step count and the check's
        /// messages and message types.
        /// </summary>
        public delegate void CheckResultPresenter(string checkName, int numberOfStepsCompleted, CheckResult checkResult, IEnumerable<string> failureTexts, IEnumerable<CheckResult> failureTypes);

        #endregion public delegates

        public IDiranaDevice Device
        {
            get
            {
                // Null when no task handler was given; the run's finally block calls Device and so
                // needs a handler.
                if (this.MeasurementTaskHandler != null)
                {
                    return this.MeasurementTaskHandler.Device;
                }
                else
                {
                    return null;
                }
            }
        }

        #region public methods

        /// <summary>
        /// Performs pre-measurement checks.
        /// </summary>
        /// <param name="checkPresenter">The check presenter.</param>
        /// <param name="progressReporter">The progress reporter.</param>
        /// <param name="checkResultPresenter">The check result presenter.</param>
        /// <returns>Overall result of the pre-measurement checks.</returns>
        public async Task<CheckResult> PerformChecksAsync(CheckPresenter checkPresenter, CheckResultPresenter checkResultPresenter, PreMeasurementCheckStep.ProgressReporter progressReporter)
        {
            // ContinueWith logs the outcome and is not rethrown to the caller here; an exception
            // thrown inside the check loop counts as a failure.
            await RunChecksAsync(checkPresenter, checkResultPresenter, progressReporter).ContinueWith((t) =>
            {
                EngineLogging.WriteInformation($"PerformChecksAsync: completed after calling RunChecksAsync => t.IsFaulted = {t.IsFaulted}; t.IsCompleted = {t.IsCompleted} ");
                if (t.IsFaulted)
                {
                    // Because IsSkipped is tested first below, a skipped run still returns Passed
                    // despite this extra failure.
                    Failures++;
                }
            }).ConfigureAwait(false);

            // CheckRunning is set on the calling thread before the run task starts and cleared in
            // its finally block, so this loop ends once the run has wound down.
            while (CheckRunning)
            {
                await Task.Delay(100).ConfigureAwait(false);
            }

            // A skip yields Passed even with failures, and an abort yields Failed even without
            // any. Example: Failures 0 and Warnings 2 with neither flag gives Warning; Failures 3
            // with IsSkipped gives Passed.
            if (IsSkipped)
            {
                return CheckResult.Passed;
            }
            if (IsAborted)
            {
                return CheckResult.Failed;
            }
            if (Failures > 0)
            {
                return CheckResult.Failed;
            }
            if (Warnings > 0)
            {
                return CheckResult.Warning;
            }

            return CheckResult.Passed;
        }

        /// <summary>
        /// Aborts the checks.
        /// </summary>
        public void AbortChecks()
        {
            // Set before Cancel so the loop, which tests this flag after each check, stops even if
            // the running check does not observe the token.
            aborting = true;
            cancellationTokenSource.Cancel();
            IsAborted = true;
        }

        /// <summary>
        /// Skips the checks.
        /// </summary>
        public void SkipChecks()
        {
            // Skipping uses the same flag and token as AbortChecks, so the loop leaves the same
            // way; only IsSkipped turns the overall result into Passed.
            aborting = true;
            cancellationTokenSource.Cancel();
            IsSkipped = true;
        }

        #endregion public methods

        public static readonly string Prefix = "PMCheck";

        #region private methods

        private bool IncludeStep(XElement stepElement, string mode)
        {
            // An element without a sequence attribute is excluded, and mode may appear anywhere
            // inside the attribute's text.
            return stepElement.Attribute("sequence") != null && stepElement.Attribute("sequence").Value.Contains(mode);
        }

        private Task RunChecksAsync(CheckPresenter checkPresenter, CheckResultPresenter checkResultPresenter, PreMeasurementCheckStep.ProgressReporter progressReporter)
        {
            aborting = false;
            IsSkipped = false;
            IsAborted = false;
            CheckRunning = true;
            Warnings = 0;
            Failures = 0;
            cancellationTokenSource = new CancellationTokenSource();
            // LongRunning hints the scheduler to give this blocking loop its own thread, and
            // CancellationToken.None lets the task start even after a cancel; cancellation reaches
            // only the checks.
            return Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        EngineLogging.WriteInformation("RunChecksAsync: Performing check ...");
                        foreach (var check in allChecks)
                        {
                            EngineLogging.WriteInformation($"RunChecksAsync: Performing check {check.Key} ...");
                            // Fire-and-forget: the presenter runs on the thread pool and may not
                            // have started, or may still be running, when PerformCheck begins.
                            Task.Run(() => checkPresenter?.Invoke(check.Value.Name, check.Value.CheckDescription));
                            // Blocks this thread until the check finishes; it receives the shared
                            // token that AbortChecks and SkipChecks cancel.
                            var result = check.Value.PerformCheck(checkPresenter, progressReporter, cancellationTokenSource.Token);
                            EngineLogging.WriteInformation($"RunChecksAsync: Performing check {check.Key} => result = {result} ...");
                            if (result == CheckResult.Failed)
                            {
                                Failures++;
                            }
                            else if (result == CheckResult.Warning)
                            {
                                Warnings++;
                            }
                            // TotalNumberOfStepsCompleted is read inside the queued lambda, so it
                            // reflects the moment the lambda runs, which may be after the next
                            // check has started.
                            Task.Run(() => checkResultPresenter?.Invoke(check.Value.Name, this.TotalNumberOfStepsCompleted, result, check.Value.Messages, check.Value.MessageTypes));
                            EngineLogging.WriteInformation($"RunChecksAsync: Performing check {check.Key} => isAborting = {aborting}; isSkipped = {IsSkipped} ...");
                            // Tested after the result is counted and reported, so an aborted or
                            // skipped check still adds to Failures or Warnings and is still
                            // presented.
                            if (aborting)
                            {
                                break;
                            }
                            if (IsSkipped)
                            {
                                return;
                            }
                        }
                    }
                    finally
                    {
                        // Runs after normal completion, an abort, a skip or an exception from a
                        // check, stopping and powering off the device before CheckRunning is
                        // cleared.
                        Device.Stop();
                        Device.Action(SolbeLor.SpectanoEngine.Engine.Messages.Action.OperationPowerOff, 0);
                        CheckRunning = false;
                        aborting = false;
                        EngineLogging.WriteInformation("RunChecksAsync: Performing check done!");
                    }
                }, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        internal static string GetMessage(string messageId)
        {
            try
            {
                // Looks up the key built from Prefix and the id, e.g. PMCheck_X for id X; a
                // missing key gives null from ResourceManager and any exception is also turned
                // into null.
                return LocalizedTexts.ResourceManager.GetString($"{Prefix}_{messageId}");
            }
            catch
            {
                return null;
            }
        }

        internal static string GetMessage(string messageId, string alternativeText)
        {
            string text = GetMessage(messageId);
            if (!string.IsNullOrEmpty(text))
            {
                return text;
            }
            return alternativeText;
        }

        internal IDictionary<int, List<double>> GetResultFrom(string id, int index)
        {
            // Unknown ids give null rather than throwing; checks receive this instance in their
            // constructor, which gives them access to other checks' results by id.
            if (allChecks.ContainsKey(id))
            {
                return allChecks[id].GetResult(index);
            }
            return null;
        }

        internal IDictionary<int, List<double>> GetResultFrom(string id)
        {
            if (allChecks.ContainsKey(id))
            {
                return allChecks[id].LastResult;
            }
            return null;
        }

        #endregion private methods
    }
}
