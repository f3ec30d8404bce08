using System;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Events;
using CheckResult = SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.PreMeasurementCheckResult;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements
{
    /// <summary>
    /// Runs a list of signal quality checks and reports each check, its progress and its result
    /// as events. When a check failed or warned, it waits for the user's choice: Skip goes on with
    /// the measurement, Abort stops it.
    /// </summary>
    public class PreMeasurementSignalQualityChecker
    {
        private readonly bool ignoreQualityChecksNotPassedState;
        private TaskCompletionSource<bool> userDecision;

        public event EventHandler Started;
        public event EventHandler Completed;
        public event EventHandler<PresentCheckEventArgs> Check;
        public event EventHandler<PresentResultCheckEventArgs> Results;
        public event EventHandler<PresentProgressEventArgs> Progress;

        /// <param name="checksToBePerformed">May be null and set later.</param>
        /// <param name="ignoreQualityChecksNotPassedState">When true a failed check does not keep the measurement from starting.</param>
        public PreMeasurementSignalQualityChecker(PreMeasurementSignalQualityChecks checksToBePerformed, bool ignoreQualityChecksNotPassedState)
        {
            ChecksToBePerformed = checksToBePerformed;
            this.ignoreQualityChecksNotPassedState = ignoreQualityChecksNotPassedState;
        }

        public PreMeasurementSignalQualityChecks ChecksToBePerformed { get; set; }

        public bool IsRunning { get; private set; }

        public bool IsSkipped => ChecksToBePerformed != null && ChecksToBePerformed.IsSkipped;

        public bool IsAborted => ChecksToBePerformed != null && ChecksToBePerformed.IsAborted;

        /// <summary>
        /// Overall result of the last run.
        /// </summary>
        public CheckResult LastResult { get; private set; } = CheckResult.Unknown;

        public void Reset()
        {
            if (IsRunning)
            {
                throw new InvalidOperationException("Cannot reset running quality checks.");
            }
            LastResult = CheckResult.Unknown;
        }

        public void Abort()
        {
            ChecksToBePerformed?.AbortChecks();
            userDecision?.TrySetResult(false);
        }

        public void Skip()
        {
            ChecksToBePerformed?.SkipChecks();
            userDecision?.TrySetResult(true);
        }

        /// <summary>
        /// Returns true when the measurement may start: the checks passed or were skipped, or they
        /// failed or warned and then were skipped (or that state is ignored). An abort returns
        /// false. Completed is raised when the outcome is known.
        /// </summary>
        public async Task<bool> PerformPreMeasurementAsync()
        {
            var checks = ChecksToBePerformed;
            if (checks == null)
            {
                return true;
            }

            userDecision = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            IsRunning = true;
            try
            {
                Started?.Invoke(this, EventArgs.Empty);
                LastResult = await checks.PerformChecksAsync(
                    (name, description) => Check?.Invoke(this, new PresentCheckEventArgs(name, description)),
                    (name, stepsCompleted, result, texts, types) => Results?.Invoke(this, new PresentResultCheckEventArgs(result, name, texts)),
                    (totalSteps, stepsCompleted) => Progress?.Invoke(this, new PresentProgressEventArgs(checks.TotalNumberOfSteps, checks.TotalNumberOfStepsCompleted)))
                    .ConfigureAwait(false);

                if (checks.IsAborted)
                {
                    return false;
                }
                if (checks.IsSkipped || LastResult == CheckResult.Passed || ignoreQualityChecksNotPassedState)
                {
                    return true;
                }
                return await userDecision.Task.ConfigureAwait(false);
            }
            finally
            {
                IsRunning = false;
                Completed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
