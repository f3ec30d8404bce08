/*
 * Exposes the sweep-settings commands as static properties that views can bind to. Initialize
 * stores the app and builds every command, so it must run before any command is read; until then
 * each property is null. Each command body fetches the GeneralSettingsManager through the stored
 * app's GlobalDataManager when it executes, so it works on whatever settings object the manager
 * returns at that moment. Removing a point depends on the Ctrl key: a plain click drops one
 * frequency, while a Ctrl-click asks for confirmation and then clears the whole selected list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Helper;

using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Values;

using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Commands
{
    public static class SweepSettingsCommands
    {
        /// <summary>
        /// Set only by Initialize, and read by every command body and by the clear-all dialog, so
        /// using any of them before Initialize dereferences null.
        /// </summary>
        private static ISpectanoApp spectanoApp;

        public static DelegateCommand SetDefaultSettings { get; private set; }

        public static DelegateCommand GenerateFromAutoSweepList { get; private set; }

        public static AwaitableDelegateCommand CopySamplingPointsListToClipboard { get; private set; }

        public static DelegateCommand<FrequencyPoint> RemoveFrequencyPoint { get; private set; }

        public static void Initialize(ISpectanoApp currentSpectanoApp)
        {
            spectanoApp = currentSpectanoApp;
            // Calls RestoreDefaultSamplingPointsList on the sweep settings; what counts as the
            // defaults is decided there.
            SetDefaultSettings = new DelegateCommand(() => spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true).SweepSettings.RestoreDefaultSamplingPointsList());
            GenerateFromAutoSweepList = new DelegateCommand(() =>
                                                            {
                                                                GeneralSettingsManager generalSettings = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true);
                                                                // Clearing first makes the custom list a copy of the
                                                                // automatic one rather than an append. For example,
                                                                // custom {10, 20} and auto {1, 2, 3} end as custom
                                                                // {1, 2, 3}.
                                                                generalSettings.SweepSettings.CustomSamplingPoints.Clear();
                                                                generalSettings.SweepSettings.CustomSamplingPoints.AddRange(generalSettings.SweepSettings.AutoSamplingPoints);
                                                            });
            RemoveFrequencyPoint = new DelegateCommand<FrequencyPoint>(RemoveSamplingPoint);
            CopySamplingPointsListToClipboard = new AwaitableDelegateCommand(async () =>
                                                                             {
                                                                                 var generalSettings = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true);
                                                                                 // Copies whichever list is in effect: the custom
                                                                                 // list when the customized frequency list is
                                                                                 // switched on, otherwise SamplingPoints. The
                                                                                 // NoFrequenciesAvaiable label is passed to the copy
                                                                                 // helper in both branches.
                                                                                 if (generalSettings.SweepSettings.UseCustomizedFrequencyList)
                                                                                 {
                                                                                     // ConfigureAwait(false) lets the continuation run
                                                                                     // off the UI thread; nothing follows the await, so
                                                                                     // no UI work depends on where it resumes.
                                                                                     await generalSettings.SweepSettings.CustomSamplingPoints.CopyToClipboardAsync(ControlLabels.NoFrequenciesAvaiable).ConfigureAwait(false);
                                                                                 }
                                                                                 else
                                                                                 {
                                                                                     await generalSettings.SweepSettings.SamplingPoints.CopyToClipboardAsync(ControlLabels.NoFrequenciesAvaiable).ConfigureAwait(false);
                                                                                 }
                                                                             });
        }

        /// <summary>
        /// Reads the live keyboard state when a command executes, so it reflects Ctrl held during
        /// the click that triggered RemoveFrequencyPoint. Either Ctrl key counts.
        /// </summary>
        private static bool IsCtrlKeyPressed => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        private static MessageBoxResult ShowClearAllSamplingPointsDialog(string question)
        {
            var title = ControlLabels.ClearAllSamplingPoints;
            // The dialog is parented to the main window and offers only Yes and No; the caller
            // goes on only when the result is Yes.
            return MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, question, title, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        private static void RemoveSamplingPoint(FrequencyPoint point)
        {
            // A null point, or a point without a frequency, does nothing, even in the Ctrl path. A
            // Ctrl-click on such an entry therefore never clears the list.
            if (point?.Frequency == null)
            {
                return;
            }

            Settings.SweepSettings sweepSettings = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true).SweepSettings;

            if (IsCtrlKeyPressed)
            {
                if (ShowClearAllSamplingPointsDialog(ControlLabels.ClearAllSamplingPointsQuestion) != MessageBoxResult.Yes)
                {
                    return;
                }

                // With Ctrl held, the clicked point does not matter: every point in the selected
                // list is removed. ToList takes a snapshot so that RemoveRange does not enumerate
                // the list it is emptying.
                sweepSettings.SelectedSamplingPointSettings.SamplingPoints.RemoveRange(sweepSettings.SelectedSamplingPointSettings.SamplingPoints.ToList());
            }
            else
            {
                // The Contains check means a frequency that is not in the selected list is simply
                // ignored.
                if (sweepSettings.SelectedSamplingPointSettings.SamplingPoints.Contains(point.Frequency.Value))
                {
                    sweepSettings.SelectedSamplingPointSettings.SamplingPoints.Remove(point.Frequency.Value);
                }
            }
        }
    }
}
