/*
 * Exposes the measurement-related WPF commands as static properties and implements their execute
 * and can-execute logic. Initialize stores the ISpectanoApp in a shared static field and builds
 * almost every command, so it has to run before those commands or most helpers are used. Each
 * command reads its managers from the app's GlobalDataManager at the moment it runs. Starting a
 * measurement goes through a fixed chain: a device check, validation of settings and measurements
 * with a navigable message, a restart question when results already exist, clearing old results,
 * and then a call into ExecutionManager. The other commands add, clone, rename, delete, export,
 * clear results, unlock settings, or stop and skip pre-measurement steps, mostly guarded by a
 * running-measurement check. UpdateExecutionState re-raises CanExecuteChanged on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Helper;
using SolbeLor.Tools.GUI.Windows;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Telemetry;
using SpectanoAnalyzerSuite.Common.VacuumCapacitance;
using SpectanoAnalyzerSuite.NavigationPane.Controls;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;
using Measurement = SpectanoAnalyzerSuite.Common.Settings.Measurement;

namespace SpectanoAnalyzerSuite.Common.Commands
{
    /// <summary>
    /// This class provides implementations for all application wide commands
    /// </summary>
    public static class MeasurementCommands
    {
        /// <summary>
        /// Shared app instance, assigned only in Initialize. Most methods dereference it without a
        /// null check, so they would throw a NullReferenceException before Initialize runs.
        /// CanExecute, CanStop, CanAbortPreMeasurement, IsDeviceOnline, CanLoadDataFromDevice and
        /// UpdateExecutionState use null-conditional access and report false or do nothing instead.
        /// </summary>
        private static ISpectanoApp spectanoApp;

        #region Start
        /// <summary>
        /// This handles the event when user pressed Start button
        /// </summary>
        public static DelegateCommand<Measurement> Start { get; } = new DelegateCommand<Measurement>(m =>
        {
            MessageDialog.Show(CommonMessages.ComingSoon);
        });
        #endregion

        /// <summary>
        /// Check whether to start execution of single or all measurements
        /// </summary>
        public static AwaitableDelegateCommand<Measurement> RunSingleMeasurement { get; set; }

        /// <summary>
        /// Performs start of measurement execution
        /// </summary>
        /// <param name="measurement">instruction of measurement to perform</param>
        private static Task PerformRunSingleMeasurementAsync(Measurement measurement)
        {
            // All guards run before any state changes: device readiness, a null argument, missing
            // settings, then the restart question. Each refusal returns an already completed task,
            // so an awaiting caller resumes at once and nothing is cleared.
            if (!CanExecute())
            {
                return Task.FromResult(false);
            }

            if (measurement == null)
            {
                return Task.FromResult(false);
            }

            // Validates only this measurement together with the global sweep and test cell
            // settings. On failure the user has already seen the validation dialog.
            if (!CheckForMissingValues(measurement))
            {
                return Task.FromResult(false);
            }

            // Returns true without asking when the measurement has no raw results yet; otherwise
            // it returns true only if the user confirms the restart.
            if (!CheckForRunSingleMeasurement(measurement))
            {
                return Task.FromResult(false);
            }

            // Old results are cleared only after every check has passed, so a refusal or a
            // declined restart leaves them intact.
            measurement.ClearResults();

            var executionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>();
            // The first argument is false here and true on both start paths of the continuous run.
            EventTracking.Measurement.StartMeasurement(false, spectanoApp.GlobalDataManager);

            // The null-conditional calls skip the chart switch when no main window manager exists,
            // while the start itself still proceeds.
            spectanoApp?.MainWindowManager?.SelectGraphAndResultTable(ChartView.Measurement);

            return executionManager.StarSingleMeasurementAsync(measurement);
        }

        /// <summary>
        /// Check whether to start execution of single or all measurements
        /// </summary>
        public static AwaitableDelegateCommand<Measurement> RunAirReferenceMeasurement { get; set; }

        /// <summary>
        /// Performs start of measurement execution
        /// </summary>
        /// <param name="measurement">instruction of measurement to perform</param>
        private static Task PerformRunAirReferenceMeasurementAsync(Measurement measurement)
        {
            // Uses the same guard chain as the single run, except that the air reference settings
            // are synchronized before validation. That way the missing-value check sees the
            // thickness and vacuum capacitance just derived for this reference slot.
            if (!CanExecute()) return Task.FromResult(false);
            if (measurement == null) return Task.FromResult(false);

            // Does nothing for a measurement that is not one of the two reference slots; for slot
            // 1 it first copies slot 0's settings.
            SynchronizeAirReferenceMeasurements(measurement);

            if (!CheckForMissingValues(measurement)) return Task.FromResult(false);

            if (!CheckForRunSingleMeasurement(measurement)) return Task.FromResult(false);

            measurement.ClearResults();
            // The tracked number is the 1-based slot position, so the second reference reports 2.
            // A measurement not found in the list gives IndexOf -1 and therefore reports 0.
            EventTracking.Measurement.StartAirReference(spectanoApp.GlobalDataManager.Get<MeasurementsManager>()
                                                                   .AirReferenceMeasurements.Measurements.IndexOf(measurement) + 1);

            ExecutionManager excutionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>();

            spectanoApp?.MainWindowManager?.SelectGraphAndResultTable(ChartView.AirReference);

            return excutionManager.StarSingleMeasurementAsync(measurement);
        }

        /// <summary>
        /// Runs the whole measurement list. Its can-execute predicate is CanExecute alone; the
        /// choice between a full restart and running only the unfinished measurements depends on
        /// existing results and is made when the command executes.
        /// </summary>
        public static AwaitableDelegateCommand RunContinuousMeasurement { get; set; }

        /// <summary>
        /// Performs start of measurement execution
        /// </summary>
        private static Task PerformRunContinuousMeasurementAsync()
        {
            if (!CanExecute())
            {
                return Task.FromResult(false);
            }

            // Without an argument the check covers every entry of the measurement collection
            // together with the global settings.
            if (!CheckForMissingValues())
            {
                return Task.FromResult(false);
            }

            // runMessageBox starts as Cancel because its out argument is only assigned when the
            // second check is evaluated. The second check runs only if the first returned false,
            // which happens exactly when some but not all measurements have results. No results
            // sets decision to Yes. All results put the user's Yes or No into decision. A mix
            // leaves decision at Cancel and puts the user's choice into runMessageBox.
            var runMessageBox = MessageBoxResult.Cancel;
            if (!CheckForRunAllMeasurements(out var decision) && !CheckForRunSomeMeasurements(out runMessageBox))
            {
                return Task.FromResult(false);
            }

            var executionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>();
            var measurementManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();

            // Yes from either question means a full restart: every result is cleared and the
            // execution manager runs the complete list.
            if (decision == MessageBoxResult.Yes || runMessageBox == MessageBoxResult.Yes)
            {
                EventTracking.Measurement.StartMeasurement(true, spectanoApp.GlobalDataManager);
                measurementManager.Measurements.ClearResults();
                spectanoApp?.MainWindowManager?.SelectGraphAndResultTable(ChartView.Measurement);

                return executionManager.StartContinuousMeasurementAsync();
            }

            // No from the mixed-results question keeps the finished measurements. Example: with
            // three measurements of which only the first is completed, the second and third are
            // cleared and passed on. IsCompleted is compared with != true, so any value other than
            // true counts as unfinished.
            if (runMessageBox == MessageBoxResult.No)
            {
                EventTracking.Measurement.StartMeasurement(true, spectanoApp.GlobalDataManager);
                var measurementsToRun = measurementManager.Measurements.MeasurementCollection.Where(m => m.IsCompleted != true).ToList();
                measurementsToRun.ToList().ForEach(m => m.ClearResults());
                spectanoApp?.MainWindowManager?.SelectGraphAndResultTable(ChartView.Measurement);

                return executionManager.StartContinuousMeasurementAsync(measurementsToRun);
            }

            // Reached for Cancel, or for No on the question shown when all measurements already
            // had results; nothing is started or cleared.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Collects every problem into one dictionary before showing anything, so the user sees a
        /// single message. Keys are section labels. A null value marks a whole section as invalid,
        /// and a list holds entries for individual measurements as pairs of display name and
        /// suffix. The method returns true only when the dictionary stays empty. Otherwise it shows
        /// the message and always returns false, whichever button the user picks.
        /// </summary>
        private static bool CheckForMissingValues(Measurement measurement = null)
        {
            var missingValues = new Dictionary<string, List<Tuple<string, string>>>();
            var generalSettingsManager = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>();
            var sweepSettings = generalSettingsManager.SweepSettings;
            var testCellSettings = generalSettingsManager.TestCellSettings;

            // The selected test cell is looked up by the id stored in the global test cell
            // settings. The result of GetTestCellOrDefault and its Settings are dereferenced
            // directly, so they must not be null.
            bool hasValidTestCellSettings = spectanoApp.GlobalDataManager.Get<TestCellsManager>().GetTestCellOrDefault(testCellSettings.SelectedTestCellSettingsId).Settings.IsValidForExecution;
            bool hasValidSweepSettings = sweepSettings.IsValidForExecution;

            if (!hasValidTestCellSettings)
            {
                missingValues[ControlLabels.TestCellSettings] = null;
            }

            if (!hasValidSweepSettings)
            {
                missingValues[ControlLabels.SweepSettingsHeader] = null;
            }

            var invalidMeasurements     = new List<Tuple<string, string>>();
            var isAirReference          = false;
            // A null argument means the material measurement collection. Air references are
            // checked only when one is passed in explicitly, as the air reference run does.
            var measurementsToCheck     = measurement == null ? spectanoApp.GlobalDataManager.Get<MeasurementsManager>().Measurements.MeasurementCollection.ToList() : new List<Measurement>{measurement};

            measurementsToCheck.ForEach(m =>
            {
                // isAirReference is overwritten on every iteration, so after the loop it holds the
                // value for the last measurement checked. With a single measurement it reflects
                // that measurement's own kind.
                AddInvalidMeasurement(m, invalidMeasurements, out isAirReference);
                
            });

            if (invalidMeasurements.Any())
            {
                // All invalid entries go under one label: the reference section when the flag
                // above is set, otherwise the material section.
                missingValues[isAirReference ? ControlLabels.ReferenceMeasurements : ControlLabels.MaterialMeasurements] = invalidMeasurements;
            }

            if (missingValues.Count <= 0) return true;

            var missingValueMessage = PrepareValidationMessage(missingValues);
            // isMainItem tells NavigateToItem whether the key names a top-level navigation pane
            // entry or one of its children.
            var navigationKey       = NavigationKey(missingValues, out var isMainItem);

            // Trailing newline characters from the builder are trimmed before display. The extra
            // text in the last argument is formatted with the navigation key. A Cancel result
            // leads to navigation, while OK only closes the message.
            if (CommandDialog.ShowMessageBox(spectanoApp.MainWindowManager.MainWindow, missingValueMessage.TrimEnd(Environment.NewLine.ToCharArray()),
                    ControlLabels.Validation, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk,
                    null, string.Format(ControlLabels.NavigateToItem, navigationKey))
                == MessageBoxResult.Cancel)
            {
                NavigateToItem(navigationKey, isMainItem);
            }

            return false;
        }

        /// <summary>
        /// Builds the intro, then one dash line per dictionary entry. The line gets a colon only
        /// when the entry has sub entries, followed by one indented bullet line per pair with Item1
        /// directly followed by Item2, and a blank line after each section. Example: invalid sweep
        /// settings plus one invalid material measurement give a sweep line without a colon, a
        /// material section line with a colon, and one bullet carrying that measurement's name.
        /// </summary>
        private static string PrepareValidationMessage(Dictionary<string, List<Tuple<string, string>>> missingValues)
        {
            var messageBuilder = new StringBuilder(ControlLabels.ValidationInformationIntro + Environment.NewLine + Environment.NewLine);

            foreach (var pair in missingValues)
            {
                var colon = pair.Value != null ? ":" : string.Empty;

                messageBuilder.Append("- " + pair.Key + colon + Environment.NewLine);

                // Aggregate is used only for its side effect: each step appends to the same
                // builder. A null list skips the bullets entirely.
                pair.Value?.Aggregate(messageBuilder, (current, t) => messageBuilder.Append("   ▪ " + t.Item1 + t.Item2 + Environment.NewLine));

                messageBuilder.Append(Environment.NewLine);
            }

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Navigation targets the first dictionary entry as enumerated. A section without sub
        /// entries yields its own label and is marked as a main item. A section with entries yields
        /// the first entry's Item1 and is marked as a child. Example: if only the material section
        /// holds entries, the key is the first invalid measurement's name. An empty dictionary
        /// returns null and leaves isMainItem null, which makes NavigateToItem do nothing.
        /// </summary>
        private static string NavigationKey(Dictionary<string, List<Tuple<string, string>>> missingSettings, out bool? isMainItem)
        {
            isMainItem = null;

            if (!missingSettings.Any()) return null;
            var key = missingSettings.FirstOrDefault();

            isMainItem = true;
            if (key.Value == null || key.Value.Count == 0)
            {
                return key.Key;
            }

            isMainItem = false;
            return key.Value[0].Item1;
        }

        private static void NavigateToItem(string navigationKey, bool? isMainItem)
        {
            if (isMainItem == true)
            {
                // Uses SpectanoApp.Current rather than the stored field. Headers are compared as
                // strings, so an item whose header is not a string never matches. Without a match
                // the selection stays unchanged.
                var navigationPaneItem = SpectanoApp.Current.MainWindowManager.NavigationPane.Items.FirstOrDefault(n => n.Header as string == navigationKey);
                if (navigationPaneItem != null) navigationPaneItem.IsSelected = true;

                return;
            }

            // Only false remains here; a null flag ends without selecting anything.
            if (isMainItem != false) return;

            // Searches one level of children under each main item, selects the first match and
            // stops. Main items without children are skipped, and deeper levels are not searched.
            foreach (NavigationPaneItem mainItem in SpectanoApp.Current.MainWindowManager.NavigationPane.Items)
            {
                if (mainItem.Items is null || !mainItem.Items.Any()) continue;

                var navigationPaneItem = mainItem.Items.FirstOrDefault(n => n.Header as string == navigationKey);
                if (navigationPaneItem != null)
                {
                    navigationPaneItem.IsSelected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Enforces the upper limit on material measurements. This overload shows the refusal
        /// message, while the parameterless CanAddMeasurement serves as the can-execute predicate.
        /// Example: with a maximum of 10, adding is allowed with up to 9 existing measurements and
        /// refused at 10. The header becomes the caption of the refusal message, so it names the
        /// command that was tried.
        /// </summary>
        private static bool CanAddMeasurement(string header)
        {
            if (spectanoApp.GlobalDataManager.Get<MeasurementsManager>().Measurements.MeasurementCollection.Count < spectanoApp.MainWindowManager.MaximumNumberOfMeasurements)
            {
                return true;
            }

            // Report to the user
            string text = string.Format(ControlLabels.AddMeasurementIsNotAllowedInformation, spectanoApp.MainWindowManager.MaximumNumberOfMeasurements);
            MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, text, header, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            return false;
        }

        /// <summary>
        /// Appends one entry for the measurement only if CheckForValidExecutionState fails. An air
        /// reference is listed under the reference settings header with its own name in parentheses
        /// as the suffix. A material measurement is listed under its own name with an empty suffix.
        /// </summary>
        private static void AddInvalidMeasurement(Measurement measurement, ICollection<Tuple<string, string>> invalidMeasurements, out bool isAirReference)
        {
            isAirReference = false;

            if (IsAirReferenceMeasurement(measurement, out var measurementIndex))
            {
                isAirReference = true;
            }

            var invalidMeasurement = new Tuple<string, string>(isAirReference ? ControlLabels.ReferenceSettingsHeader : measurement.MeasurementName,
                                                               isAirReference ? " (" +  measurement.MeasurementName + ")" : string.Empty);

            // Reads the test cell settings from the file store of the GlobalDataManager, not from
            // the GeneralSettingsManager that CheckForMissingValues uses.
            var testCellSettings = spectanoApp.GlobalDataManager.File.GetFile<TestCellSettings>();

            // True for any material measurement. For an air reference it is true only when the
            // selected test cell id equals CommonDefinitions.OtherTestSettingsId. Its negation is
            // passed as ignoreVacuumCapacitance, so vacuum capacitance is left out of validation
            // for air references with any other test cell.
            bool isValidLoadedAirReferenceMeasurement = !isAirReference || !(testCellSettings.SelectedTestCellSettingsId != CommonDefinitions.OtherTestSettingsId);

            Func<bool> validateFunc = null;
            // For the second reference slot, the air reference collection's HasErrors becomes an
            // extra validity condition. It counts as valid only when HasErrors is exactly false,
            // so a null collection makes the check fail.
            if (isAirReference && measurementIndex == 1)
            {
                validateFunc = () => spectanoApp.GlobalDataManager.Get<MeasurementsManager>().AirReferenceMeasurements?.HasErrors == false;
            }

            if (!measurement.CheckForValidExecutionState(ignoreVacuumCapacitance: !isValidLoadedAirReferenceMeasurement,
                                                         additionalCheckForValidity: validateFunc))
            {
                // Only the second reference slot gets a reason appended. Sample thickness errors
                // are checked before vacuum capacitance errors, and at most one reason is added.
                if (isAirReference && measurementIndex == 1)
                {
                    if (measurement.Settings.SampleThickness.HasErrors)
                    {
                        var reason = string.Format(ControlLabels.FieldIsMandatoryWhenPerformingMeasurement,
                                                   RemoveShortDescription(measurementIndex == 0 ? ControlLabels.AirGapHeightReference1 : ControlLabels.AirGapHeightReference2),
                                                   measurement.MeasurementName);

                        invalidMeasurement = new Tuple<string, string>(invalidMeasurement.Item1, invalidMeasurement.Item2 + ": " + reason);
                    }
                    else if (measurement.Settings.VacuumCapacitance.HasErrors)
                    {
                        var deviceName = ControlLabels.C0Reference1;
                        if (measurementIndex == 1)
                        {
                            deviceName = ControlLabels.C0Reference2;
                        }

                        var reason = string.Format(ControlLabels.FieldIsMandatoryWhenPerformingMeasurement, "c0 " + deviceName,
                                                   measurement.MeasurementName);

                        invalidMeasurement = new Tuple<string, string>(invalidMeasurement.Item1, invalidMeasurement.Item2 + ": " + reason);
                    }
                }

                // The entry is added whether or not a reason was attached.
                invalidMeasurements.Add(invalidMeasurement);
            }
        }

        /// <summary>
        /// Drops a trailing word that starts with an opening parenthesis. Example: "Alpha beta (x)"
        /// becomes "Alpha beta". A string without such a last word, including the empty string,
        /// comes back unchanged. A null argument would throw.
        /// </summary>
        private static string RemoveShortDescription(string description)
        {
            var split = description.Split(' ');
            if (split.Last().StartsWith("("))
            {
                split = split.Take(split.Length - 1).ToArray();
            }

            return string.Join(" ", split);
        }

        /// <summary>
        /// Identifies the two reference slots by reference equality, not by name or value, so a
        /// clone of a reference measurement is not recognized. The collection must hold at least
        /// two entries because both indexes are read directly. The index stays -1 for a material
        /// measurement.
        /// </summary>
        private static bool IsAirReferenceMeasurement(Measurement measurement, out int measurementIndex)
        {
            measurementIndex = -1;
            var airReferenceMeasurements = spectanoApp.GlobalDataManager.Get<MeasurementsManager>().AirReferenceMeasurements;

            if (ReferenceEquals(airReferenceMeasurements.Measurements[0], measurement))
            {
                measurementIndex = 0;
                return true;
            }

            if (ReferenceEquals(airReferenceMeasurements.Measurements[1], measurement))
            {
                measurementIndex = 1;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Settles the cases where no measurement or every measurement has results, and reports the
        /// mixed case as false so that CheckForRunSomeMeasurements takes over. Example with three
        /// measurements: none with results sets Yes without asking and returns true. One or two
        /// with results returns false with decision Cancel. All three asks a Yes/No restart
        /// question and returns true with the answer. An empty collection counts as none having
        /// results.
        /// </summary>
        private static bool CheckForRunAllMeasurements(out MessageBoxResult decision)
        {
            MeasurementsManager measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();

            var resultMeasurementsNumber = measurementsManager.Measurements.MeasurementCollection.Count(m => m.ContainsResults);
            decision = MessageBoxResult.Cancel;

            // no measurement contains results
            if (resultMeasurementsNumber == 0)
            {
                decision = MessageBoxResult.Yes;
                return true;
            }

            // only some measurements contain results
            if (resultMeasurementsNumber != measurementsManager.Measurements.MeasurementCollection.Count)
            {
                return false;
            }

            // all measurement contains results
            var runQuestion = ControlLabels.RestartAllMeasurementsWhenAlreadyHavingResultsQuestion;
            decision = MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, runQuestion, ControlLabels.RestartMeasurements,
                                          MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            return true;
        }

        /// <summary>
        /// Mirror image of the previous check. It refuses both extreme counts and asks only in the
        /// mixed case, using a three-way question that receives the StartAgain and Continue texts
        /// as extra arguments. The caller treats Yes as a full restart, No as running the
        /// unfinished measurements, and Cancel as doing nothing.
        /// </summary>
        private static bool CheckForRunSomeMeasurements(out MessageBoxResult decision)
        {
            MeasurementsManager measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();

            var resultMeasurementsNumber = measurementsManager.Measurements.MeasurementCollection.Count(m => m.ContainsResults);
            decision = MessageBoxResult.Cancel;

            // all or no measurements contain results
            if (resultMeasurementsNumber == measurementsManager.Measurements.MeasurementCollection.Count || resultMeasurementsNumber == 0)
            {
                return false;
            }

            // some measurements miss results
            var runQuestion = ControlLabels.RestartSomeMeasurementsWhenAlreadyHavingResultsQuestion;
            decision = CommandDialog.ShowMessageBox(spectanoApp.MainWindowManager.MainWindow, runQuestion, ControlLabels.RestartMeasurements,
                                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Asterisk,
                                                    null, null, ControlLabels.StartAgain,
                                                    ControlLabels.Continue);
            return true;
        }

        /// <summary>
        /// Only the presence of raw trace results decides whether to ask. A reference slot gets its
        /// own question and caption. The measurement starts only on Yes; any other way of closing
        /// the dialog refuses the start.
        /// </summary>
        private static bool CheckForRunSingleMeasurement(Measurement measurement)
        {
            if (!measurement.Trace.RawValues.HasResults) return true;

            var runQuestion = ControlLabels.RestartSingleMeasurementWhenAlreadyHavingResultsQuestion;
            var caption     = ControlLabels.RestartMeasurements;

            if (IsAirReferenceMeasurement(measurement, out _))
            {
                runQuestion = ControlLabels.RestartSingleAirReferenceMeasurementWhenAlreadyHavingResultsQuestion;
                caption     = ControlLabels.RestartAirReferenceMeasurement;
            }

            return CommandDialog.ShowMessageBox(spectanoApp.MainWindowManager.MainWindow, runQuestion, caption,
                                                MessageBoxButton.YesNo, MessageBoxImage.Asterisk,
                                                null, null, ControlLabels.StartAgain) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Shows a hint and returns false when no measurement is passed; the callers are commands
        /// that may be invoked without a selection.
        /// </summary>
        private static bool CheckForSelectedMeasurement(Measurement m, string header)
        {
            if (m != null)
            {
                return true;
            }

            string text = ControlLabels.MeasurementNeedsToBeSelectedInforamtion;
            MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, text, header, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            return false;
        }

        /// <summary>
        /// True only when a measurement task handler exists and reports that it can start. A
        /// missing app or device manager yields false instead of throwing.
        /// </summary>
        private static bool CanExecute()
        {
            var deviceManager = spectanoApp?.DeviceManager;

            return deviceManager?.SpectanoMeasurementTaskHandler != null && deviceManager.SpectanoMeasurementTaskHandler.CanStartMeasurement;
        }

        /// <summary>
        /// Can-execute predicate of RunSingleMeasurement; a null parameter disables the command.
        /// </summary>
        private static bool CanExecuteSingle(Measurement measurement)
        {
            return measurement != null && CanExecute();
        }

        /// <summary>
        /// Online means that the handler's device reports IsOnline as true. A null device counts as
        /// offline.
        /// </summary>
        private static bool IsDeviceOnline()
        {
            var deviceManager = spectanoApp?.DeviceManager;
            return deviceManager?.SpectanoMeasurementTaskHandler != null && deviceManager.SpectanoMeasurementTaskHandler.Device?.IsOnline == true;
        }

        /// <summary>
        /// Check whether to stop measurement execution
        /// </summary>
        public static AwaitableDelegateCommand<StopBehavior> Stop { get; private set; }

        /// <summary>
        /// Checks if it is possible to stop an measurement
        /// </summary>
        private static bool CanStop(StopBehavior stopBehavior)
        {
            var deviceManager = spectanoApp?.DeviceManager;

            // Same pattern as CanExecute, but asks the handler whether a stop is possible.
            return deviceManager?.SpectanoMeasurementTaskHandler != null && deviceManager.SpectanoMeasurementTaskHandler.CanStopMeasurement;
        }

        /// <summary>
        /// Performs stop of measurement execution
        /// </summary>
        /// <param name="stopBehavior">indicator of force to stop</param>
        private static Task PerformStopMeasurementAsync(StopBehavior stopBehavior)
        {
            if (!CanStop(stopBehavior))
            {
                return Task.FromResult(false);
            }

            // Without CheckForChanges the stop goes ahead with no question, as if the user had
            // answered Yes.
            var result = MessageBoxResult.Yes;
            if (stopBehavior.CheckForChanges)
            {
                var saveQuestion = ControlLabels.AbortRunningMeasurementQuestion;
                result = MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, saveQuestion, ControlLabels.AbortMeasurement, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);
            }

            if (result != MessageBoxResult.Yes)
            {
                return Task.FromResult(false);
            }

            // Bound controls re-query their can-execute state before the asynchronous stop is
            // started.
            UpdateExecutionState();
            return spectanoApp.GlobalDataManager.Get<ExecutionManager>().StopMeasurementAsync();
        }

        /// <summary>
        /// Check whether to abortPreMeasurement measurement execution
        /// </summary>
        public static AwaitableDelegateCommand AbortPreMeasurement { get; private set; }

        /// <summary>
        /// Checks if it is possible to abortPreMeasurement a measurement
        /// </summary>
        private static bool CanAbortPreMeasurement()
        {
            var deviceManager = spectanoApp?.DeviceManager;

            // Abort is offered only while the handler's pre-measurement reports IsRunning.
            // PreMeasurement itself is not null-checked.
            return deviceManager?.SpectanoMeasurementTaskHandler != null && deviceManager.SpectanoMeasurementTaskHandler.PreMeasurement.IsRunning;
        }

        /// <summary>
        /// Performs abortPreMeasurement of measurement execution
        /// </summary>
        private static Task PerformAbortPreMeasurementAsync()
        {
            if (!CanAbortPreMeasurement())
            {
                return Task.FromResult(false);
            }

            // As with stop, the command states are refreshed before the asynchronous abort is
            // started.
            UpdateExecutionState();
            return spectanoApp.GlobalDataManager.Get<ExecutionManager>().AbortPreMeasurementAsync();
        }

        /// <summary>
        /// Setup dialog window to ask if to remove selected measurement
        /// </summary>
        /// <param name="measurementName">Name of the measurement to remove</param>
        /// <returns>instance of window class</returns>
        private static DialogWindow SetupRemoveMeasurementDialog(string measurementName)
        {
            // Builds the dialog but does not show it. The caller shows it modally and removes the
            // measurement only when DialogResult is true. The window has no close button and
            // cannot be resized.
            var window = new DialogWindow
            {
                MaxWidth = 500,
                MaxHeight = 350,
                ShowInTaskbar = false,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = spectanoApp.MainWindowManager.MainWindow,
                SizeToContent = SizeToContent.WidthAndHeight,
                CloseButtonVisibility = Visibility.Collapsed,
                Content = new CommandDialogControl(null)
                {
                    Description = string.Format(ControlLabels.DeleteSelectedMeasurementQuestion, measurementName),
                    Message = null,
                    Icon = spectanoApp.MainWindowManager.MainWindow.TryFindResource("Icons.Colored.Question") as ImageSource
                },
                Title = ControlLabels.DeleteMeasurement
            };

            // The bottom bar is cast directly to DockPanel, so any other panel type would throw
            // InvalidCastException. Its existing children are removed so that only the Yes and No
            // buttons remain.
            var panel = (DockPanel)window.BottomBar;
            panel.Children.Clear();

            // add buttons
            var button = ControlLabels.Yes;
            var otherButtons = ControlLabels.No;

            // The right margin of 10 separates this Yes button from the No button to its right.
            // The margin drops to 0 when the No text is empty or whitespace.
            var buttonOk = new Button
            {
                Content = button,
                MinWidth = 100,
                IsDefault = false,
                IsCancel = false,
                Margin = new Thickness(0, 0, string.IsNullOrWhiteSpace(otherButtons) ? 0 : 10, 0)
            };

            buttonOk.Click += (s, e) =>
            {
                window.DialogResult = true;
                window.Close();
            };

            // add remaining button
            button = otherButtons;

            // IsCancel makes Escape trigger this button, which sets DialogResult to false.
            var buttonCancel = new Button { Content = button, MinWidth = 100, IsDefault = false, IsCancel = true };

            buttonCancel.Click += (snd, args) =>
            {
                window.DialogResult = false;
                window.Close();
            };

            // Both buttons dock right. In a DockPanel the child added first sits outermost, so No
            // ends up at the right edge and Yes to its left.
            panel.Children.Add(buttonCancel);
            DockPanel.SetDock(buttonCancel, Dock.Right);


            panel.Children.Add(buttonOk);
            DockPanel.SetDock(buttonOk, Dock.Right);

            // Yes becomes the default button only after the window content has rendered, so until
            // then Enter does not confirm the removal.
            window.ContentRendered += (sender, args) =>
            {
                buttonOk.IsDefault = true;
            };

            return window;
        }

        /// <summary>
        /// Checks if it is possible to clear results
        /// </summary>
        private static bool CanClearResults(Measurement measurement)
        {
            // Disabled while a measurement runs or when no measurement is passed.
            return !CheckForRunningMeasurement() && measurement != null;
        }

        private static void PerformClearAirReferenceMeasurementsResults()
        {
            var measurementsManager     = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();

            // Report to the user
            var result = ShowClearResultsDialog(ControlLabels.ClearReferenceMeasurementsResultsQuestion);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // ToList is needed for List.ForEach. One confirmation clears every reference
            // measurement.
            measurementsManager.AirReferenceMeasurements.Measurements.ToList().ForEach(m => m.ClearResults());
        }

        /// <summary>
        /// Requires a non-null measurement, because its name is read for the question before
        /// anything else happens.
        /// </summary>
        private static void PerformClearAirReferenceMeasurementResults(Measurement measurement)
        {
            // Report to the user
            var result = ShowClearResultsDialog(string.Format(ControlLabels.ClearReferenceMeasurementResultsQuestion, measurement.MeasurementName));
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            measurement.ClearResults();
        }

        private static void PerformClearMeasurementResults(Measurement measurement)
        {
            // A null measurement only produces the selection hint; the question is asked only for
            // a real measurement.
            if (!CheckForSelectedMeasurement(measurement, ControlLabels.ClearResults))
            {
                return;
            }

            var result = ShowClearResultsDialog(string.Format(ControlLabels.ClearMeasurementResultsQuestion, measurement.MeasurementName));
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            measurement.ClearResults();
        }

        /// <summary>
        /// Check whether to clear results of measurement execution
        /// </summary>
        public static DelegateCommand<Measurement> ClearResults { get; private set; }

        /// <summary>
        /// Checks if it is possible to clear results
        /// </summary>
        private static bool CanClearAllResults()
        {
            // Shared can-execute predicate of all four clear-all commands.
            return !CheckForRunningMeasurement();
        }

        private static void PerformClearAllResults()
        {
            var result = MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, ControlLabels.ClearAllResultsQuestion,
                                            ControlLabels.ClearResults, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
           // The confirmed path reuses the silent variant, so both clear the material and the
           // reference results the same way.
           PerformClearAllResultsSilent();
        }

        /// <summary>
        /// Clears without any question and is bound directly to ClearAllResultsSilent.
        /// </summary>
        private static void PerformClearAllResultsSilent()
        {
            MeasurementsManager measurementsManager     = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();
            measurementsManager.Measurements.ClearResults();
            measurementsManager.AirReferenceMeasurements.ClearResults();
        }

        /// <summary>
        /// Check whether to clear results of measurement execution
        /// </summary>
        public static DelegateCommand ClearAllResults { get; private set; }

        /// <summary>
        /// Check whether to clear results of measurement execution
        /// </summary>
        public static DelegateCommand ClearAllResultsSilent { get; private set; }

        /// <summary>
        /// Check whether to unlock settings
        /// </summary>
        public static AwaitableDelegateCommand UnlockSettings { get; private set; }

        /// <summary>
        /// Checks if it is possible to unlock settings
        /// </summary>
        private static bool CanUnlockSettings()
        {
            // Enabled only while the settings are still locked and no measurement runs.
            return CheckIfLocked() && !CheckForRunningMeasurement();
        }

        /// <summary>
        /// Performs unlock of measurement settings
        /// </summary>
        private static async Task PerformUnlockSettings()
        {
            var generalSettings = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>().GeneralSettings;
            // Settings that are already unlocked end the command at once, so the dialog is not
            // shown again.
            if (generalSettings.UnlockSettings)
            {
                return;
            }

            bool? result = null;
            // Invoke runs the dialog synchronously on the UI thread, so result is set by the time
            // the call returns. result starts as null, the same value the unlock-and-save button
            // sets. If no button command runs, or there is no main window or dispatcher, the code
            // continues on the save path.
            spectanoApp.MainWindowManager.MainWindow?.Dispatcher?.Invoke(() =>
            {
                // The three buttons map onto the nullable result: true unlocks directly, null
                // unlocks after saving a copy, and false cancels.
                CommandDialog.ShowCommandDialog(spectanoApp.MainWindowManager.MainWindow as MainWindow,
                    new List<CommandButton>
                    {
                        new CommandButton
                        {
                            Header      = ControlLabels.UnlockSettings,
                            Description = ControlLabels.UnlockSettingsButtonDescription,
                            Command = () =>
                            {
                                result = true;
                            }
                        },
                        new CommandButton
                        {
                            Header = ControlLabels.UnlockSettingsAndSaveState,
                            Command = () =>
                            {
                                result = null;
                            }
                        },
                        new CommandButton
                        {
                            Header = ControlLabels.Cancel,
                            Command = () =>
                            {
                                result = false;
                            }
                        }
                    }, ControlLabels.UnlockSettings, ControlLabels.UnlockSettingsMessage, ControlLabels.UnlockSettingsDescription, MessageBoxImage.Warning);
            });

            if (result == false)
            {
                return;
            }

            // For the save choice, a copy is saved first through FileCommands.SaveAs with a
            // non-cancelled CancelEventArgs and SaveCopy set. The unlock follows once that await
            // finishes, and ConfigureAwait(true) resumes on the captured context.
            if (result is null)
            {
                var savebehavior = new SaveBehavior
                {
                    CancelEventArgs = new CancelEventArgs(false),
                    SaveCopy        = true
                };

                await FileCommands.SaveAs.ExecuteAsync(savebehavior).ConfigureAwait(true);
            }

            // The unlock itself is only this flag on the general settings, which CheckIfLocked
            // reads.
            generalSettings.UnlockSettings = true;
            EventTracking.Files.UnlockSettings();
        }

        /// <summary>
        /// Performs measurement results clear
        /// </summary>
        private static void PerformClearAllMeasurementResults()
        {
            // Report to the user
            var result = MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow,
                                            ControlLabels.ClearAllMeasurementResultsQuestion,
                                            ControlLabels.ClearResults,
                                            MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // Clears only the material measurements; reference results are left as they are.
            MeasurementsManager measurementManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();
            measurementManager.Measurements.ClearResults();
        }

        /// <summary>
        /// Performs measurement results clear
        /// </summary>
        private static void PerformClearAllAirReferenceMeasurementResults()
        {
            // Report to the user
            var result = MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow,
                                            ControlLabels.ClearAllReferenceMeasurementResultsQuestion,
                                            ControlLabels.ClearResults,
                                            MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // Clears only the reference measurements; material results are left as they are.
            MeasurementsManager measurementManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();
            measurementManager.AirReferenceMeasurements.ClearResults();
        }

        /// <summary>
        /// Check whether to clear measurements
        /// </summary>
        public static DelegateCommand ClearAllMeasurementResults { get; private set; }

        /// <summary>
        /// Check whether to clear measurements
        /// </summary>
        public static DelegateCommand ClearAllAirReferenceMeasurementResults { get; private set; }

        /// <summary>
        /// Checks if it is possible to remove measurements
        /// </summary>
        private static bool CanRemoveAllMeasurements()
        {
            return !CheckForRunningMeasurement();
        }

        /// <summary>
        /// Performs measurements removal
        /// </summary>
        private static void PerformRemoveAllMeasurements()
        {
            // Report to the user
            string question = ControlLabels.RemoveAllMeasurementsQuestion;
            string caption = ControlLabels.RemoveAllMeasurements;
            
            var result = MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, question, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            // Perform data removal
            MeasurementsManager measurementManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();
            // Removal happens only after an explicit Yes; every other answer returns above.
            measurementManager.RemoveAllMeasurements();
        }

        /// <summary>
        /// Check whether to remove all measurements
        /// </summary>
        public static DelegateCommand RemoveAllMeasurements { get; private set; }

        /// <summary>
        /// Checks if it is possible to clear air reference results
        /// </summary>
        private static bool CanClearAirReferenceResults()
        {
            return !CheckForRunningMeasurement();
        }

        /// <summary>
        /// Checks if it is possible to clear air reference results
        /// </summary>
        private static bool CanClearAirReferenceResults(Measurement measurement)
        {
            // Overload that matches the generic command's predicate signature. Like the
            // parameterless one, it depends only on the running check.
            return !CheckForRunningMeasurement();
        }

        /// <summary>
        /// Check whether to clear results of air reference measurement execution
        /// </summary>
        public static DelegateCommand ClearAirReferenceMeasurementsResults { get; private set; }

        /// <summary>
        /// Check whether to clear results of air reference measurement execution
        /// </summary>
        public static DelegateCommand<Measurement> ClearAirReferenceMeasurementResults { get; private set; }

        /// <summary>
        /// Rename is blocked only while a measurement runs. A null argument still enables the
        /// command and is filtered out in PerformRenameMeasurement.
        /// </summary>
        private static bool CanRenameMeasurement(Measurement measurement)
        {
            return !CheckForRunningMeasurement();
        }

        private static void PerformRenameMeasurement(Measurement measurement)
        {
            if (measurement is null) return;
            // Repeats the predicate so that a direct call is refused the same way.
            if (!CanRenameMeasurement(measurement)) return;

            var dialog = new InputDialog(ControlLabels.PleaseEnterNewMeasurementName, measurement.MeasurementName, ControlLabels.RenameMeasurement);
            var result = dialog.ShowModalDialog(spectanoApp.MainWindowManager.MainWindow);

            if (result == true)
            {
                // Names that are empty, whitespace only or longer than the configured maximum are
                // rejected, and the old name stays. Example: with a maximum of 20, a 21-character
                // name shows the error, while exactly 20 characters are accepted. A cancelled
                // dialog changes nothing and shows no message.
                var maxLength = Properties.Settings.Default.MaximumMeasurementNameLength;
                
                if (string.IsNullOrWhiteSpace(dialog.Text) || dialog.Text.Length > maxLength)
                {
                    MessageDialog.Show(string.Format(ControlLabels.WrongMeasurementName, maxLength), ControlLabels.WrongMeasurementNameHeader, MessageBoxButton.OK,
                                       MessageBoxImage.Asterisk);
                    return;
                }

                measurement.MeasurementName = dialog.Text;
            }
        }

        /// <summary>
        /// Check whether to rename a measurement
        /// </summary>
        public static DelegateCommand<Measurement> Rename { get; private set; }

        /// <summary>
        /// Checks if it is possible to add measurement
        /// </summary>
        private static bool CanAddMeasurement()
        {
            // Can-execute predicate of Add. The count limit is checked only when the command runs,
            // through the string overload.
            return !CheckForRunningMeasurement();
        }

        private static void PerformAddMeasurement()
        {
            if (!CanAddMeasurement(ControlLabels.AddMeasurement)) return;

            MeasurementsManager measurementManager  = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();
            // The new measurement takes the name that CalculateNextFreeMeasurementName proposes
            // for the current list.
            Measurement measurement                 = new Measurement{MeasurementName = measurementManager.Measurements.CalculateNextFreeMeasurementName()};
            measurementManager.AddMeasurement(measurement);
        }
        
        /// <summary>
        /// Check whether to add measurement
        /// </summary>
        public static DelegateCommand Add { get; private set; }

        /// <summary>
        /// Performs execution loading data from device
        /// </summary>
        /// <param name="measurement">instruction of measurement to perform</param>
        private static async Task PerformLoadDataFromDevice(Measurement measurement)
        {
            // Both guards of the predicate are repeated before anything is cleared. The old
            // results are then cleared before the device data is loaded into the measurement.
            if (measurement is null) return;
            if (!CanLoadDataFromDevice(measurement)) return;

            measurement.ClearResults();

            // Uses SpectanoApp.Current rather than the stored field.
            await SpectanoApp.Current.GlobalDataManager.Get<ExecutionManager>().LoadDataFromDeviceAsync(measurement).ConfigureAwait(true);
        }

        /// <summary>
        /// Checks if it is possible to load data from device
        /// </summary>
        /// <param name="measurement">measurement</param>
        /// <returns><code>true</code> when data can be loaded, <code>false</code> otherwise</returns>
        private static bool CanLoadDataFromDevice(Measurement measurement)
        {
            // Requires, in this order: a measurement, an initialized data manager, an online
            // device, a device status that reports data, and no execution in progress.
            if (measurement == null)
            {
                return false;
            }

            if (spectanoApp?.GlobalDataManager == null || !spectanoApp.GlobalDataManager.IsSuitesInitialized)
            {
                return false;
            }

            // device needs to be online
            if (!IsDeviceOnline())
            {
                return false;
            }

            // device needs to contain data
            if (!spectanoApp.GlobalDataManager.MeasurementSuite.MeasurementTaskHandler.CurrentDeviceStatus.HasData())
            {
                return false;
            }

            // Passing false skips the device-busy part of the running check, so only
            // ExecutionManager.IsExecuting can block loading.
            return !CheckForRunningMeasurement(false);
        }

        /// <summary>
        /// Check whether to load data from the device
        /// </summary>
        public static AwaitableDelegateCommand<Measurement> LoadDataFromDevice { get; private set; }

        /// <summary>
        /// Checks if it is possible to clone settings of measurement
        /// </summary>
        private static bool CanCloneMeasurement(Measurement measurement)
        {
            return !CheckForRunningMeasurement() && measurement != null;
        }

        /// <summary>
        /// Performs copy of measurement
        /// </summary>
        /// <param name="measurement">identifier of measurement</param>
        private static void PerformCopyMeasurementSettings(Measurement measurement)
        {
            // The count limit is checked before the selection, so at the limit a null selection
            // shows the limit message rather than the selection hint.
            if (!CanAddMeasurement(ControlLabels.CloneMeasurement))
            {
                return;
            }

            if (!CheckForSelectedMeasurement(measurement, ControlLabels.CloneMeasurement))
            {
                return;
            }

            MeasurementsManager measurementManager  = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();
            // The measurement list derives the copy name from the source name, and
            // DuplicateMeasurementSettings receives it for the new entry.
            string newName                          = measurementManager.Measurements.CalculateNextFreeMeasurementCopyName(measurement.MeasurementName);
            Measurement copy                        = measurement.DuplicateMeasurementSettings(newName);

            measurementManager.AddMeasurement(copy);

            EventTracking.Files.CloneMeasurement();
        }

        /// <summary>
        /// Check whether to clone measurement settings of a measurement
        /// </summary>
        public static DelegateCommand<Measurement> CopySettings { get; private set; }

        /// <summary>
        /// Checks if it is possible to delete a measurement
        /// </summary>
        private static bool CanDeleteMeasurement(Measurement measurement)
        {
            return !CheckForRunningMeasurement() && measurement != null;
        }

        /// <summary>
        /// Performs delete of measurement
        /// </summary>
        /// <param name="measurement">measurement</param>
        private static void PerformDeleteMeasurement(Measurement measurement)
        {
            // A null measurement only produces the selection hint.
            if (!CheckForSelectedMeasurement(measurement, ControlLabels.DeleteMeasurement))
            {
                return;
            }

            // The custom Yes/No dialog stands in for a plain message box; only an explicit true
            // DialogResult removes the measurement.
            var question    = SetupRemoveMeasurementDialog(measurement.MeasurementName);
            var result      = question.ShowModalDialog(spectanoApp.MainWindowManager.MainWindow);

            if (result == true)
            {
                spectanoApp.GlobalDataManager.Get<MeasurementsManager>().RemoveMeasurement(measurement);
            }
        }

        /// <summary>
        /// Check whether to delete a measurement
        /// </summary>
        public static DelegateCommand<Measurement> Delete { get; private set; }

        /// <summary>
        /// Performs export of a measurement
        /// </summary>
        private static async Task PerformExportMeasurement(Measurement measurement)
        {
            // Uses the first plugin registered under ExportPluginAttribute. If that entry is
            // missing or is not an IExportPlugin, the command ends without a message.
            if (!(spectanoApp.PluginManager.PluginDirectory[typeof(ExportPluginAttribute)].FirstOrDefault() is IExportPlugin exportPlugin)) return;

            await exportPlugin.ExportMeasurementAsync(spectanoApp.GlobalDataManager, measurement).ConfigureAwait(true);
        }

        /// <summary>
        /// Check whether to export settings and results of a measurement
        /// </summary>
        public static AwaitableDelegateCommand<Measurement> Export { get; private set; }

        /// <summary>
        /// Skipping the whole pre-measurement runs the two partial skips one after another, the
        /// current and delay check first, each awaited before the next one starts.
        /// </summary>
        private static async Task PerformSkipPreMeasurement()
        {
            await SkipCurrentAndDelayCheck.ExecuteAsync(false).ConfigureAwait(true);
            await SkipQualityCheck.ExecuteAsync(false).ConfigureAwait(true);
        }

        private static Task PerformSkipQualityCheck()
        {
            var executionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>();
            // Task.Run moves the ExecutionManager call onto a thread pool thread instead of
            // running it on the calling thread.
            return Task.Run(() => executionManager.SkipQualityCheck());
        }

        private static Task PerformSkipCurrentAndDelayCheck()
        {
            var executionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>();
            // Same pattern as the quality check skip, for the current and delay check.
            return Task.Run(() => executionManager.SkipCurrentAndDelayCheck());
        }

        /// <summary>
        /// Check whether to skip whole pre-measurement
        /// </summary>
        public static AwaitableDelegateCommand SkipPreMeasurement { get; set; }

        /// <summary>
        /// Check whether to skip the quality check in pre-measurement
        /// </summary>
        public static AwaitableDelegateCommand SkipQualityCheck { get; set; }

        /// <summary>
        /// Check whether to skip the the current and delay check in pre-measurement
        /// </summary>
        public static AwaitableDelegateCommand SkipCurrentAndDelayCheck { get; set; }

        /// <summary>
        /// Initializes all properties of the class
        /// </summary>
        /// <param name="currentSpectanoApp">instance of the SpectanoApp</param>
        public static void Initialize(ISpectanoApp currentSpectanoApp)
        {
            // The app is stored before any command is built, because the predicates and actions
            // read this field whenever they run. Calling Initialize again replaces every command
            // instance, and any binding that still holds an old instance keeps using it.
            spectanoApp = currentSpectanoApp;

            RunContinuousMeasurement = new AwaitableDelegateCommand(PerformRunContinuousMeasurementAsync, CanExecute);
            RunSingleMeasurement = new AwaitableDelegateCommand<Measurement>(PerformRunSingleMeasurementAsync, CanExecuteSingle);
            // The air reference command's predicate ignores its parameter. A null measurement is
            // refused inside the action instead.
            RunAirReferenceMeasurement = new AwaitableDelegateCommand<Measurement>(PerformRunAirReferenceMeasurementAsync, m => CanExecute());
            Stop = new AwaitableDelegateCommand<StopBehavior>(PerformStopMeasurementAsync, CanStop);
            AbortPreMeasurement = new AwaitableDelegateCommand(PerformAbortPreMeasurementAsync, CanAbortPreMeasurement);
            Rename = new DelegateCommand<Measurement>(PerformRenameMeasurement, CanRenameMeasurement);

            // The parameterless and the measurement overloads of CanClearAirReferenceResults are
            // picked by the delegate type each command expects.
            ClearAirReferenceMeasurementsResults = new DelegateCommand(PerformClearAirReferenceMeasurementsResults, CanClearAirReferenceResults);
            ClearAirReferenceMeasurementResults = new DelegateCommand<Measurement>(PerformClearAirReferenceMeasurementResults, CanClearAirReferenceResults);
            ClearResults = new DelegateCommand<Measurement>(PerformClearMeasurementResults, CanClearResults);
            ClearAllResults = new DelegateCommand(PerformClearAllResults, CanClearAllResults);
            ClearAllResultsSilent = new DelegateCommand(PerformClearAllResultsSilent, CanClearAllResults);
            UnlockSettings = new AwaitableDelegateCommand(PerformUnlockSettings, CanUnlockSettings);
            ClearAllMeasurementResults = new DelegateCommand(PerformClearAllMeasurementResults, CanClearAllResults);
            ClearAllAirReferenceMeasurementResults = new DelegateCommand(PerformClearAllAirReferenceMeasurementResults, CanClearAllResults);
            RemoveAllMeasurements = new DelegateCommand(PerformRemoveAllMeasurements, CanRemoveAllMeasurements);

            Add = new DelegateCommand(PerformAddMeasurement, CanAddMeasurement);
            LoadDataFromDevice = new AwaitableDelegateCommand<Measurement>(PerformLoadDataFromDevice, CanLoadDataFromDevice);
            Delete = new DelegateCommand<Measurement>(PerformDeleteMeasurement, CanDeleteMeasurement);
            CopySettings = new DelegateCommand<Measurement>(PerformCopyMeasurementSettings, CanCloneMeasurement);
            // The skip commands and Export are created without a can-execute predicate.
            SkipCurrentAndDelayCheck = new AwaitableDelegateCommand(PerformSkipCurrentAndDelayCheck);
            SkipQualityCheck = new AwaitableDelegateCommand(PerformSkipQualityCheck);
            SkipPreMeasurement = new AwaitableDelegateCommand(PerformSkipPreMeasurement);
            Export = new AwaitableDelegateCommand<Measurement>(PerformExportMeasurement);
        }

        /// <summary>
        /// Updates the enabled state of the controlling ui elements
        /// </summary>
        public static void UpdateExecutionState()
        {
            // Dispatcher.Invoke marshals the notifications to the UI thread and blocks the caller
            // until they have been raised. The command properties are used without null checks, so
            // Initialize must have run first.
            spectanoApp?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(() =>
            {
                RunContinuousMeasurement.RaiseCanExecuteChanged();
                Stop.RaiseCanExecuteChanged();
                AbortPreMeasurement.RaiseCanExecuteChanged();
                RunSingleMeasurement.RaiseCanExecuteChanged();
                RunAirReferenceMeasurement.RaiseCanExecuteChanged();
                Delete.RaiseCanExecuteChanged();
                Rename.RaiseCanExecuteChanged();
                CopySettings.RaiseCanExecuteChanged();
                Add.RaiseCanExecuteChanged();
                ClearResults.RaiseCanExecuteChanged();
                ClearAllResults.RaiseCanExecuteChanged();
                ClearAllResultsSilent.RaiseCanExecuteChanged();
                UnlockSettings.RaiseCanExecuteChanged();
                RemoveAllMeasurements.RaiseCanExecuteChanged();
                ClearAllMeasurementResults.RaiseCanExecuteChanged();
                ClearAirReferenceMeasurementsResults.RaiseCanExecuteChanged();
                ClearAirReferenceMeasurementResults.RaiseCanExecuteChanged();
                LoadDataFromDevice.RaiseCanExecuteChanged();
                FileCommands.OpenFile.RaiseCanExecuteChanged();
                FileCommands.OpenRecent.RaiseCanExecuteChanged();
            });
        }

        /// <summary>
        /// Checks whether the settings are locked
        /// </summary>
        /// <returns><code>true</code> if the settings are locked, <code>false</code> otherwise.</returns>
        private static bool CheckIfLocked()
        {
            // A missing data manager counts as locked.
            return spectanoApp.GlobalDataManager == null || !spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>().GeneralSettings.UnlockSettings;
        }

        /// <summary>
        /// Check if spectano terminal is running a measurement
        /// </summary>
        /// <param name="checkForBusyDevice">indicates to check terminal status</param>
        /// <returns>true spectano terminal is running a measurement, otherwise False</returns>
        private static bool CheckForRunningMeasurement(bool checkForBusyDevice = true)
        {
            // Reports false, meaning not running, when there is no data manager or the device is
            // offline, even if the execution manager is executing. Example: with an online device,
            // checkForBusyDevice true and CanStartMeasurement false, the result counts as running
            // even when IsExecuting is false.
            if (spectanoApp.GlobalDataManager == null) return false;

            var executionManager    = spectanoApp.GlobalDataManager.Get<ExecutionManager>();

            if (!IsDeviceOnline()) return false;

            // true when device is busy and when checkForBusyDevice flag is set to true
            // otherwise, false
            var isDeviceBusy        = checkForBusyDevice && !CanExecute();

            // true when the execution manager is executing
            var isExecuting           = executionManager.IsExecuting;

            return isDeviceBusy || isExecuting;
        }

        /// <summary>
        /// Looks up the air gap height for the given test cell type id: slot 0 uses AirGapHeight1
        /// and slot 1 uses AirGapHeight2. A missing key or any other index gives null, which leaves
        /// the thickness unset.
        /// </summary>
        private static double? CalculateSampleThickness(AirReferenceMeasurements airReferenceMeasurements, int measurementIndex, IPlugin testCellType)
        {
            if (measurementIndex == 0)
            {
                return !airReferenceMeasurements.AirGapHeight1.ContainsKey(testCellType.Id) ? null : airReferenceMeasurements.AirGapHeight1[testCellType.Id];
            }

            if (measurementIndex == 1)
            {
                return !airReferenceMeasurements.AirGapHeight2.ContainsKey(testCellType.Id) ? null : airReferenceMeasurements.AirGapHeight2[testCellType.Id];
            }

            return null;
        }

        private static void SynchronizeAirReferenceMeasurements(Measurement measurement)
        {
            // Only the two reference slots are synchronized; a material measurement returns
            // immediately.
            if (!IsAirReferenceMeasurement(measurement, out var measurementIndex)) return;

            var airReferenceMeasurements  = spectanoApp.GlobalDataManager.Get<MeasurementsManager>().AirReferenceMeasurements;
            var calibrationManager        = spectanoApp.GlobalDataManager.Get<CalibrationManager>();

            var testCellSettings          = spectanoApp.GlobalDataManager.File.GetFile<TestCellSettings>();

            if (measurementIndex == 1)
            {
                // Slot 1 replaces its whole settings with a clone of slot 0's settings and
                // revalidates them. This must happen before PrepareTestCellSample, which then
                // overwrites the cloned sample thickness and vacuum capacitance with values for
                // slot 1; in the reverse order the clone would discard them.
                airReferenceMeasurements.Measurements[measurementIndex].Settings                  = airReferenceMeasurements.Measurements[0].Settings.Clone();
                airReferenceMeasurements.Measurements[measurementIndex].Settings.Validate();
            }

            PrepareTestCellSample(testCellSettings, airReferenceMeasurements, measurementIndex, calibrationManager);
        }

        private static void PrepareTestCellSample(TestCellSettings testCellSettings, AirReferenceMeasurements airReferenceMeasurements, int measurementIndex,
                                                  CalibrationManager calibrationManager)
        {
            // Test cell and test cell type are resolved from the same selected id.
            // testCell.Settings must be a TestCellSettingsBase, because the result of the as-cast
            // is used without a null check.
            var testCell                = spectanoApp.GlobalDataManager.Get<TestCellsManager>().GetTestCell(testCellSettings.SelectedTestCellSettingsId);
            var testCellType            = spectanoApp.GlobalDataManager.Get<TestCellsManager>().GetTestCellType(testCellSettings.SelectedTestCellSettingsId);

            var sampleThickness         = (testCell.Settings as TestCellSettingsBase).CreateSampleThickness(spectanoApp.GlobalDataManager.Get<TestCellsManager>());
            var vacuumCapacitance       = (testCell.Settings as TestCellSettingsBase).CreateVacuumCapacitance(spectanoApp.GlobalDataManager.Get<TestCellsManager>());

            // A disk sample keeps its thickness in PositionA, other kinds keep it in
            // SampleThickness, and a null sample thickness is left as it is.
            switch (sampleThickness)
            {
                case DiskSampleThickness diskSampleThickness:
                    diskSampleThickness.PositionA = CalculateSampleThickness(airReferenceMeasurements, measurementIndex, testCellType);
                    break;
                case null:
                    break;
                default:
                    sampleThickness.SampleThickness = CalculateSampleThickness(airReferenceMeasurements, measurementIndex, testCellType);
                    break;
            }

            // Slot 0 takes the first reference vacuum capacitance from the calibration manager,
            // and any other index takes the second. vacuumCapacitance is used without a null
            // check, unlike sampleThickness.
            vacuumCapacitance.VacuumCapacity                                    = measurementIndex == 0 ? calibrationManager.FirstReferenceVacuumCapacitance : calibrationManager.SecondReferenceVacuumCapacitance;
            // Fresh objects are assigned to the slot's settings, replacing what the slot held,
            // including anything cloned from slot 0.
            airReferenceMeasurements.Measurements[measurementIndex].Settings.SampleThickness     = sampleThickness;
            airReferenceMeasurements.Measurements[measurementIndex].Settings.VacuumCapacitance   = vacuumCapacitance;
        }

        /// <summary>
        /// Shared Yes/No question for the reference and single-measurement clear commands, always
        /// captioned with the clear results label.
        /// </summary>
        private static MessageBoxResult ShowClearResultsDialog(string question)
        {
            return MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, question, ControlLabels.ClearResults, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }
    }
}
