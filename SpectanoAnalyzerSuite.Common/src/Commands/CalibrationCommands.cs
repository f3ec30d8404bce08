/*
 * Connects the air reference toggle command to the calibration manager held by the app's global
 * data manager. Initialize stores the app and subscribes to the data-manager-ready event, so the
 * manager is fetched again each time that event fires. It also fetches the manager at once if the
 * global data manager already exists. The toggle command first runs CheckAirReferences, which may
 * show a dialog, and flips ActiveAirReference only when that returns OK. Initialize must run
 * before the command is used, because the command property and the static fields stay null until
 * then.
 */
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Manager;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System.Windows;

namespace SpectanoAnalyzerSuite.Common.Commands
{
    public static class CalibrationCommands
    {
        #region Properties

            public static DelegateCommand ToggleActiveAirReferenceCommand { get; private set; }
            private static ISpectanoApp spectanoApp;
            private static CalibrationManager calibrationManager;
            private static SolbeLor.Tools.Common.EventManagement.GlobalEventHandler globalDataManagerReadyHandler;
        #endregion

        #region Methods

            public static void Initialize(ISpectanoApp currentSpectanoApp)
            {
                spectanoApp = currentSpectanoApp;

                globalDataManagerReadyHandler = new SolbeLor.Tools.Common.EventManagement.GlobalEventHandler(null, s => InitializeManagerDependentComponents());
                spectanoApp.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);

                // If the global data manager is not there yet, calibrationManager stays null until
                // the ready event fires.
                if (spectanoApp.GlobalDataManager != null)
                    InitializeManagerDependentComponents();

                ToggleActiveAirReferenceCommand = new DelegateCommand(() =>
                   {
                       // Only OK toggles the flag; a Cancel from either dialog path leaves
                       // ActiveAirReference unchanged.
                       if (CheckAirReferences() == MessageBoxResult.OK)
                           calibrationManager.ActiveAirReference = !calibrationManager.ActiveAirReference;
                   });
            }

            private static void InitializeManagerDependentComponents()
            {
                // The null-conditional access leaves calibrationManager null when the app or its
                // global data manager is missing.
                calibrationManager = spectanoApp?.GlobalDataManager?.Get<CalibrationManager>();
            }

            /// <summary>
            /// Decides whether the toggle may go ahead. Turning an active reference off is always
            /// allowed, and an empty settings check allows turning it on. The unequal air gap
            /// message asks Yes/No and allows the toggle only on Yes. Any other message is shown as
            /// information and blocks the toggle.
            /// </summary>
            private static MessageBoxResult CheckAirReferences()
            {
                if (calibrationManager.ActiveAirReference)
                    return MessageBoxResult.OK;

                string info = calibrationManager.CheckAirReferenceSettings();

                if (string.IsNullOrEmpty(info))
                    return MessageBoxResult.OK;

                // This compares by value against the localized label, so the branch matches only
                // when CheckAirReferenceSettings returns exactly that text.
                if (info == ControlLabels.UnequalAirGapHeightInformation)
                {
                    var message = info;
                    var caption = ControlLabels.ReferenceMeasurements;
                    if (MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                        return MessageBoxResult.Cancel;

                    return MessageBoxResult.OK;
                }

                MessageDialog.Show(spectanoApp.MainWindowManager.MainWindow, info, ControlLabels.ReferenceMeasurements, MessageBoxButton.OK, MessageBoxImage.Information);
                return MessageBoxResult.Cancel;
            }
        #endregion
    }
}
