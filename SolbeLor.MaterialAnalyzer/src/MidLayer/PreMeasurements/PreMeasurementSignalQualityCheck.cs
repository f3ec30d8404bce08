/*
 * Builds one check from its XML element and runs it: PerformCheck executes the steps in document
 * order, carrying a cumulative progress count across them, and collects each step's results.
 * Step-level failure criteria are judged per step to count failed steps; the remaining criteria
 * then judge all collected results together with that count and any device error. Each met
 * criterion adds a message and a Warning or Failed type, and the most severe one becomes the
 * check's result; cancellation at any point yields Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SolbeLor.MaterialAnalyzer.PreMeasurements;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using CheckResult = SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.PreMeasurementCheckResult;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements
{
    /// <summary>
    /// One check of the PmChecks resource: a "Check" element whose "Step" children run in order
    /// and whose "Failure" children judge the results afterwards. A "FailureStep" child judges each
    /// step on its own; the number of steps it failed is what a "singleFailures" criterion counts.
    /// </summary>
    public class PreMeasurementSignalQualityCheck
    {
        private readonly List<PreMeasurementCheckStep> steps = new List<PreMeasurementCheckStep>();
        private readonly List<Failure> failures = new List<Failure>();
        /// <summary>
        /// Parallel lists: entry i of messageTypes is the severity of entry i of messages, and both
        /// are rebuilt on every run.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly List<CheckResult> messageTypes = new List<CheckResult>();
        private readonly string messageId;

        internal PreMeasurementSignalQualityCheck(XElement checkElement, MeasurementSetup measurementSetup, PreMeasurementSignalQualityChecks parentList, SpectanoMeasurementTaskHandler measurementTaskHandler)
        {
            Id = checkElement.Attribute("id").Value;
            messageId = checkElement.Attribute("messageId")?.Value;
            MeasurementSetup = measurementSetup;
            ParentList = parentList;
            MeasurementTaskHandler = measurementTaskHandler;

            foreach (var child in checkElement.Elements())
            {
                if (child.Name.LocalName == "Step")
                {
                    steps.Add(new PreMeasurementCheckStep(child, this, measurementTaskHandler));
                }
                else if (child.Name.LocalName.StartsWith("Failure"))
                {
                    failures.Add(new Failure(child));
                }
            }
        }

        public string Id { get; }

        /// <summary>
        /// The localized name "PMCheck_Name_&lt;id&gt;", or the id itself.
        /// </summary>
        public string Name => PreMeasurementSignalQualityChecks.GetMessage("Name_" + Id, Id);

        public string CheckDescription => PreMeasurementSignalQualityChecks.GetMessage(messageId, string.Empty);

        public MeasurementSetup MeasurementSetup { get; }

        public PreMeasurementSignalQualityChecks ParentList { get; }

        public SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; }

        /// <summary>
        /// Progress units of all steps (seconds or values).
        /// </summary>
        public int TotalCounts => steps.Sum(s => s.TimeOrCount);

        public int TotalCompleted { get; private set; }

        /// <summary>
        /// Texts of the failure criteria met in the last run.
        /// </summary>
        public IEnumerable<string> Messages => messages.ToList();

        /// <summary>
        /// Warning or Failed for each entry of Messages.
        /// </summary>
        public IEnumerable<CheckResult> MessageTypes => messageTypes.ToList();

        /// <summary>
        /// Results of the last step that records values.
        /// </summary>
        public IDictionary<int, List<double>> LastResult => steps.LastOrDefault(s => s.Results != null)?.Results;

        /// <summary>
        /// Returns null for an index out of range as well as for a step that records no values.
        /// </summary>
        public IDictionary<int, List<double>> GetResult(int index)
        {
            return index >= 0 && index < steps.Count ? steps[index].Results : null;
        }

        public CheckResult PerformCheck(PreMeasurementSignalQualityChecks.CheckPresenter checkPresenter, PreMeasurementCheckStep.ProgressReporter progressReporter, CancellationToken cancellationToken)
        {
            // Cleared first so Messages, MessageTypes and the progress count describe only this
            // run.
            messages.Clear();
            messageTypes.Clear();
            TotalCompleted = 0;

            int stepFailures = 0;
            bool deviceError = false;
            var stepResults = new List<IDictionary<int, List<double>>>();

            foreach (var step in steps)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    // Cancellation returns Unknown before the next step, leaving messages empty
                    // and TotalCompleted at the steps done so far.
                    return CheckResult.Unknown;
                }

                if (!string.IsNullOrEmpty(step.StepDescription))
                {
                    checkPresenter?.Invoke(Name, step.StepDescription);
                }

                // Progress offset: with steps of 10 and 5 units, a report of 3 during the second
                // step gives TotalCompleted 13 of 15.
                int completedBefore = TotalCompleted;
                step.PerformStep((total, completed) =>
                {
                    TotalCompleted = completedBefore + completed;
                    progressReporter?.Invoke(TotalCounts, TotalCompleted);
                }, cancellationToken);
                // Set to the step's full size afterwards, so a step that reported less still moves
                // the total on to its end.
                TotalCompleted = completedBefore + step.TimeOrCount;
                deviceError |= step.DeviceError;

                // A step without results has still added its device error above, but it is neither
                // judged nor passed to the final criteria.
                if (step.Results == null)
                {
                    continue;
                }

                stepResults.Add(step.Results);
                // A step counts once toward stepFailures, however many step criteria it meets.
                if (failures.Where(f => f.IsStepFailureCriterion).Any(f => Failed(f, 0, step.DeviceError, step.Results)))
                {
                    stepFailures++;
                }
            }

            // Checked again because the last step may have been cut short by cancellation.
            if (cancellationToken.IsCancellationRequested)
            {
                return CheckResult.Unknown;
            }

            // When no step recorded values, one empty dictionary is passed, so the final criteria
            // still receive a one-element array.
            if (stepResults.Count == 0)
            {
                stepResults.Add(new Dictionary<int, List<double>>());
            }

            var result = CheckResult.Passed;
            foreach (var failure in failures.Where(f => !f.IsStepFailureCriterion))
            {
                if (!Failed(failure, stepFailures, deviceError, stepResults.ToArray()))
                {
                    continue;
                }

                var type = failure.Level == Failure.Severity.Warning ? CheckResult.Warning : CheckResult.Failed;
                // A criterion without its own text gets the generic UnknownError message.
                messages.Add(failure.MessageText ?? PreMeasurementSignalQualityChecks.GetMessage("UnknownError"));
                messageTypes.Add(type);
                // Compares enum values, so the result keeps the most severe type met; this relies
                // on Failed sorting above Warning and Warning above Passed.
                if (type > result)
                {
                    result = type;
                }
            }

            return result;
        }

        /// <summary>
        /// Judges both channels. A criterion that cannot be judged on the data at hand (a ratio
        /// without an earlier result) counts as not met.
        /// </summary>
        private static bool Failed(Failure failure, int stepFailures, bool deviceError, params IDictionary<int, List<double>>[] results)
        {
            // Only the three listed exception types are logged and treated as not met; any other
            // exception propagates out of PerformCheck.
            try
            {
                return failure.CheckFailed(0, stepFailures, deviceError, results);
            }
            catch (Exception x) when (x is InvalidOperationException || x is KeyNotFoundException || x is ArgumentException)
            {
                EngineLogging.WriteWarning($"PMChecks: criterion \"{failure.MessageText}\" could not be judged: {x.Message}");
                return false;
            }
        }
    }
}
