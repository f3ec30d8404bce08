/*
 * Builds the file-menu commands as static properties that all act on the application object passed
 * to Initialize, which must run before any command executes or any helper reads the stored
 * application. Opening, opening a recent file, creating a blank test and exporting are gated by
 * one check that no measurement is executing, and UpdateExecutionState re-raises those checks for
 * the first three of them. Save falls through to Save As when the container has no path or is
 * read-only. Both save paths stamp the general settings, save, send telemetry, add the file to the
 * recent list and write the outcome into the caller's cancel flag. Save errors are shown on the
 * main window's dispatcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.FileManagement.Container;
using SolbeLor.Tools.FileManagement.Helper;
using SolbeLor.Tools.FileManagement.Interfaces;
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Properties;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Telemetry;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Common.Commands {
    // Inside the namespace, so that Settings names the settings class and not the Settings namespace.
    using Settings = SpectanoAnalyzerSuite.Common.Properties.Settings;

    /// <summary>
    ///   Defines all commands for the file menu.
    /// </summary>
    public static class FileCommands {
        /// <summary>
        /// Set once by Initialize; FileContainer, FinalizeSaveAsync and CheckForRunningMeasurement
        /// read it instead of taking the application as a parameter.
        /// </summary>
        private static ISpectanoApp spectanoApplication;

        #region Commands

        /// <summary>
        ///   Opens the manual in PDF viewer.
        /// </summary>
        /// <value>The open manual.</value>
        public static DelegateCommand OpenManual { get; private set; }

        /// <summary>
        ///   Gets the open fileCommand.
        /// </summary>
        /// <value>The open file.</value>
        public static AwaitableDelegateCommand OpenFile { get; private set; }

        /// <summary>
        ///   Gets the open recent fileCommand.
        /// </summary>
        /// <value>The open recent file.</value>
        public static AwaitableDelegateCommand<string> OpenRecent { get; private set; }

        /// <summary>
        ///   Gets the Save As fileCommand.
        /// </summary>
        /// <value>The save as.</value>
        public static AwaitableDelegateCommand<SaveBehavior> SaveAs { get; private set; }

        /// <summary>
        ///   Gets the Save fileCommand.
        /// </summary>
        /// <value>The save.</value>
        public static AwaitableDelegateCommand<SaveBehavior> SaveFile { get; private set; }

        /// <summary>
        ///   Converts the current fileCommand in an own template (currently not impelemted)
        /// </summary>
        /// <value>The save as template.</value>
        public static DelegateCommand SaveAsTemplate { get; private set; }

        /// <summary>
        ///   Gets the exportCommand.
        /// </summary>
        /// <value>The export.</value>
        public static AwaitableDelegateCommand Export { get; private set; }

        /// <summary>
        ///   Creates the new fileCommand.
        /// </summary>
        public static AwaitableDelegateCommand CreateBlankTest { get; private set; }

        /// <summary>
        ///   Starts the analysis.
        /// </summary>
        /// <value>The open file.</value>
        public static DelegateCommand StartAnalysis { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        ///   Initializes the commands.
        /// </summary>
        /// <param name="spectanoApp">The spectano app.</param>
        public static void Initialize(ISpectanoApp spectanoApp) {
            spectanoApplication = spectanoApp;
            CreateBlankTest = new AwaitableDelegateCommand(
                async () => await CreateBlankTestAsync(spectanoApp).ConfigureAwait(true),
                CanCreateBlankTest
            );
            StartAnalysis = new DelegateCommand(
                () => MessageDialog.Show(CommonMessages.ComingSoon)
            );
            OpenManual = new DelegateCommand(
                () => {
                    // The temp folder plus a fresh GUID gives a new file name on every call, so
                    // each invocation writes its own copy of the embedded manual.
                    var tempManualPath = $"{Path.GetTempPath()}{Guid.NewGuid()}.pdf";
                    File.WriteAllBytes(tempManualPath, FileResources.Manual);
                    // Hands the PDF path to the operating system, which opens it in whatever
                    // program is associated with PDF files.
                    System.Diagnostics.Process.Start(tempManualPath);
                    EventTracking.Common.OpenHelp();
                }
            );

            OpenFile = new AwaitableDelegateCommand(
                async () => {
                    var dialog = new OpenFileDialog {
                        Filter = string.Format(CommonMessages.SpectanoFileFilter, Settings.Default.SpectanoFileExtension),
                        Multiselect = false,
                    };

                    var result = dialog.ShowDialog(spectanoApp.MainWindowManager.MainWindow);

                    // ShowDialog returns a nullable bool; only an explicit true counts, and
                    // cancelling (false or null) reopens the menu.
                    if (result == true) {
                        var filePath = dialog.FileName;
                        // A path that no longer exists is not passed on; opened stays false and
                        // the menu state is left unchanged.
                        var opened = File.Exists(filePath);
                        if (opened) {
                            opened = await spectanoApp.MainWindowManager.OpenFileAsync(filePath).ConfigureAwait(true);
                        }

                        // The menu closes only after a successful open, so a failed open leaves
                        // the menu as the user had it.
                        if (opened) {
                            spectanoApp.MainWindowManager.IsMenuOpen = false;
                        }
                    } else {
                        spectanoApp.MainWindowManager.IsMenuOpen = true;
                    }
                },
                CanOpenFile
            );

            OpenRecent = new AwaitableDelegateCommand<string>(
                async f => {
                    // The recent path goes straight to OpenFileAsync with no existence check, and
                    // the returned success flag is ignored.
                    await spectanoApp.MainWindowManager.OpenFileAsync(f).ConfigureAwait(true);
                },
                f => {
                    // The path argument is ignored; the gate is the same running-measurement check
                    // as OpenFile.
                    return CanOpenFile();
                }
            );

            // No CanExecute is given, so Save As and Save stay enabled even while a measurement
            // runs.
            SaveAs = new AwaitableDelegateCommand<SaveBehavior>(
                e => SaveFileAsAsync(spectanoApp, e)
            );

            SaveFile = new AwaitableDelegateCommand<SaveBehavior>(
                e => SaveFileAsync(spectanoApp, e)
            );

            // Deliberately empty: the command executes but does nothing.
            SaveAsTemplate = new DelegateCommand(() => { });

            Export = new AwaitableDelegateCommand(
                async () => {
                    // Takes the first plugin registered under ExportPluginAttribute; if there is
                    // none or it does not implement IExportPlugin, the command does nothing.
                    var exportPlugin =
                        spectanoApp.PluginManager.PluginDirectory[typeof(ExportPluginAttribute)].FirstOrDefault() as
                            IExportPlugin;


                    if (exportPlugin != null) {
                        await exportPlugin.ExportFileAsync(spectanoApp.GlobalDataManager).ConfigureAwait(true);
                    }
                },
                CanExportMeasurements
            );
        }

        /// <summary>
        ///   Updates the execution state.
        /// </summary>
        public static void UpdateExecutionState() {
            // Call this whenever execution state changes so bound controls re-query the
            // running-measurement gate; the save commands have no gate and need no refresh.
            CreateBlankTest.RaiseCanExecuteChanged();
            OpenFile.RaiseCanExecuteChanged();
            Export.RaiseCanExecuteChanged();
        }

        /// <summary>
        ///   Handles the save file exceptions.
        /// </summary>
        /// <param name="spectanoApp">The spectano application.</param>
        /// <param name="exp">The experienced exception.</param>
        private static void HandleSaveFileExceptions(ISpectanoApp spectanoApp, Exception exp) {
            // An InconsistentFileException gets only the generic "try another location" text and
            // is not logged; any other exception is logged and its message is appended to the
            // dialog.
            if (exp is InconsistentFileException) {
                // Invoke marshals the dialog onto the UI thread, needed because SaveFileAsAsync
                // reaches this from a thread-pool task; the null-conditional chain silently skips
                // the dialog if the manager, window or dispatcher is missing.
                spectanoApp.MainWindowManager
                    ?.MainWindow
                    ?.Dispatcher
                    ?.Invoke(
                        () =>
                            MessageDialog.Show(
                                spectanoApp.MainWindowManager.MainWindow,
                                CommonMessages.ErrorSavingTryAgainDifferentLocation,
                                CommonMessages.ErrorSavingFile,
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand
                            )
                    );
            } else {
                Log.Write(() => $"{CommonMessages.ErrorSavingFile}: {exp}", "FileManagement", LogLevel.Error,
                    spectanoApp, exp);
                spectanoApp.MainWindowManager
                    ?.MainWindow
                    ?.Dispatcher
                    ?.Invoke(
                        () =>
                            MessageDialog.Show(
                                spectanoApp.MainWindowManager.MainWindow,
                                CommonMessages.ErrorSavingTryAgainDifferentLocation + Environment.NewLine +
                                Environment.NewLine + exp.Message,
                                CommonMessages.ErrorSavingFile,
                                MessageBoxButton.OK,
                                MessageBoxImage.Hand
                            )
                    );
            }
        }

        /// <summary>
        ///   Saves the file asynchronously.
        /// </summary>
        /// <param name="spectanoApp">The spectano application.</param>
        /// <param name="saveBehavior">The save behavior.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private static async Task SaveFileAsAsync(ISpectanoApp spectanoApp, SaveBehavior saveBehavior) {
            // Stays false when the dialog is cancelled, so telemetry records a failed save and the
            // caller's cancel flag ends up true.
            var result = false;
            var saveFileDialog = new SaveFileDialog {
                Filter = string.Format(CommonMessages.SpectanoFileFilter, Settings.Default.SpectanoFileExtension),
                FileName = ControlLabels.UnsavedFileName
            };

            var currentPath = spectanoApp.MainWindowManager.FileContainer.Path;
            // In copy mode with a known path, the dialog proposes a sibling name with a "_Locked"
            // suffix in the same folder, e.g. Test.abc is offered as Test_Locked.abc.
            if ((saveBehavior?.SaveCopy ?? false) && !string.IsNullOrEmpty(currentPath)) {
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(currentPath) + "_Locked" +
                                          Path.GetExtension(currentPath);
                var directory = Path.GetDirectoryName(currentPath);
                if (directory != null) {
                    saveFileDialog.InitialDirectory = directory;
                }
            }

            // The dialog is shown before Task.Run so it runs on the calling UI thread with the
            // main window as owner; everything after it runs on a thread-pool thread.
            var dialogResult = saveFileDialog.ShowDialog(spectanoApp.MainWindowManager.MainWindow);
            await Task.Run(async () => {
                if (dialogResult == true) {
                    var fileName = saveFileDialog.FileName;
                    PrepareFileForSaving(spectanoApp);
                    try {
                        // A real copy is saved only when a copy is requested and the chosen name
                        // differs from the current path (case-sensitive string comparison);
                        // choosing the current file itself falls back to SaveChangesAsAsync.
                        if ((saveBehavior?.SaveCopy ?? false) && (currentPath != null) && !currentPath.Equals(fileName)) {
                            result = await spectanoApp.MainWindowManager.FileContainer
                                .SaveCopyAsAsync(fileName)
                                .ConfigureAwait(true);
                        } else {
                            result = await spectanoApp.MainWindowManager.FileContainer
                                .SaveChangesAsAsync(fileName)
                                .ConfigureAwait(true);
                        }
                    } catch (Exception exp) {
                        // Exceptions do not escape the task; they are reported and the save counts
                        // as failed.
                        result = false;
                        HandleSaveFileExceptions(spectanoApp, exp);
                    }
                }

                // Counts measurements with and without results for telemetry; this runs even when
                // the dialog was cancelled.
                var measurements = spectanoApp.GlobalDataManager.Get<MeasurementsManager>().Measurements
                    .MeasurementCollection;
                EventTracking.Files.SaveFileAs(result,
                    measurements.Count(m => m.ContainsResults),
                    measurements.Count(m => !m.ContainsResults)
                );
                if (result) {
                    // In copy mode the recent-files entry is the chosen copy name; otherwise it is
                    // the container's Path after the save.
                    await FinalizeSaveAsync(saveBehavior, saveBehavior?.SaveCopy ?? false
                        ? saveFileDialog.FileName
                        : spectanoApp.MainWindowManager.FileContainer.Path).ConfigureAwait(true);
                }

                if (saveBehavior != null) {
                    // Writing the result back lets whoever passed the behavior abort its pending
                    // operation when saving failed or was cancelled.
                    saveBehavior.CancelEventArgs.Cancel = !result;
                }
            }).ConfigureAwait(true);
        }

        /// <summary>
        ///   Saves the file asynchronously.
        /// </summary>
        /// <param name="spectanoApp">The spectano application.</param>
        /// <param name="saveBehavior">The save behavior.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        private static async Task SaveFileAsync(ISpectanoApp spectanoApp, SaveBehavior saveBehavior) {
            var fileContainer = spectanoApp.MainWindowManager.FileContainer;
            // With no path yet or a read-only container, the same SaveBehavior is forwarded to
            // Save As so copy and menu settings still apply.
            if (string.IsNullOrWhiteSpace(fileContainer.Path) || fileContainer.IsReadOnly) {
                await SaveAs.ExecuteAsync(saveBehavior).ConfigureAwait(true);
            } else {
                // Unlike SaveFileAsAsync, this branch runs on the calling thread.
                PrepareFileForSaving(spectanoApp);

                bool result;
                try {
                    spectanoApp.MainWindowManager.FileContainer.GetFile<GeneralSettings>().ConvertedFromFileVersion = string.Empty;
                    result = await spectanoApp.MainWindowManager.FileContainer.SaveChangesAsync().ConfigureAwait(true);
                } catch (Exception exp) {
                    result = false;
                    HandleSaveFileExceptions(spectanoApp, exp);
                }


                var measurements = spectanoApp.GlobalDataManager.Get<MeasurementsManager>().Measurements
                    .MeasurementCollection;
                EventTracking.Files.SaveFile(result,
                    measurements.Count(m => m.ContainsResults),
                    measurements.Count(m => !m.ContainsResults)
                );

                // fileContainer is the same object that was saved, so its Path is the file just
                // written.
                if (result) {
                    await FinalizeSaveAsync(saveBehavior, fileContainer.Path).ConfigureAwait(true);
                }

                if (saveBehavior != null) {
                    saveBehavior.CancelEventArgs.Cancel = !result;
                }
            }
        }

        /// <summary>
        /// Null when Initialize has not run, there is no window manager, or the container is not a
        /// FileContainerBase; CreateBlankTestAsync and InitializeGeneralTestSettings use it without
        /// a null check.
        /// </summary>
        private static FileContainerBase FileContainer =>
            spectanoApplication?.MainWindowManager?.FileContainer as FileContainerBase;

        /// <summary>
        ///   Finalizes the save.
        /// </summary>
        /// <param name="saveBehavior">The save behavior.</param>
        /// <param name="filePath">The file path.</param>
        private static async Task FinalizeSaveAsync(SaveBehavior saveBehavior, string filePath) {
            // Cancel here still holds the value the caller set before saving, since the save
            // methods assign it only after this returns. If it was already true, the file is not
            // added to the recent list and the menu returns to saveBehavior.IsMenuOpen.
            if (saveBehavior == null || !saveBehavior.CancelEventArgs.Cancel) {
                await spectanoApplication.MainWindowManager.RecentFiles.AddFileAsync(filePath).ConfigureAwait(true);
                spectanoApplication.MainWindowManager.IsMenuOpen = false;
            } else {
                spectanoApplication.MainWindowManager.IsMenuOpen = saveBehavior.IsMenuOpen;
            }
        }

        /// <summary>
        ///   Creates the blank fileCommand.
        /// </summary>
        /// <param name="spectanoApp">The spectano application.</param>
        private static async Task CreateBlankTestAsync(ISpectanoApp spectanoApp) {
            // Only after a successful blank open: the creation date is written and
            // HasContentChanged is reset, so that settings write alone does not mark the new test
            // as unsaved.
            if (await spectanoApp.MainWindowManager.OpenFileAsync(isBlankFile: true).ConfigureAwait(true)) {
                InitializeGeneralTestSettings();
                FileContainer.HasContentChanged = false;
            }
        }

        [SuppressMessage("ReSharper", "HeuristicUnreachableCode")]
        private static void InitializeGeneralTestSettings() {
            // GetOrCreate ensures the blank file gets a GeneralTestSettings entry if it lacks one;
            // the timestamp is stored in UTC.
            var generalTestSettings = FileContainer.GetOrCreateFile<GeneralTestSettings>();
            generalTestSettings.DateCreated = DateTime.UtcNow;
        }

        /// <summary>
        ///   Determines whether this instance can create blank fileCommand.
        /// </summary>
        /// <returns>Determines whether a new file can be created</returns>
        private static bool CanCreateBlankTest() {
            // Creating, exporting and opening share the same gate: allowed only while no
            // measurement is executing.
            return !CheckForRunningMeasurement();
        }


        /// <summary>
        ///   Determines whether this instance can export measurements.
        /// </summary>
        /// <returns>Determines whether measurements can be exported</returns>
        private static bool CanExportMeasurements() {
            return !CheckForRunningMeasurement();
        }

        /// <summary>
        ///   Determines whether this instance can open file.
        /// </summary>
        /// <returns>Determines whether a file can be opened</returns>
        private static bool CanOpenFile() {
            return !CheckForRunningMeasurement();
        }

        /// <summary>
        ///   Checks for running measurement.
        /// </summary>
        /// <returns>Determines whether a measurement is running</returns>
        private static bool CheckForRunningMeasurement() {
            // Without a data manager or before the suites are initialized nothing can be running,
            // so the gated commands report as enabled.
            if ((spectanoApplication.GlobalDataManager == null) ||
                !spectanoApplication.GlobalDataManager.IsSuitesInitialized) {
                return false;
            }

            return spectanoApplication.GlobalDataManager.Get<ExecutionManager>().IsExecuting;
        }

        /// <summary>
        ///   Prepares the test file for saving.
        /// </summary>
        /// <param name="spectanoApp">The spectano application.</param>
        private static void PrepareFileForSaving(ISpectanoApp spectanoApp) {
            var generalSettings = spectanoApp.MainWindowManager.FileContainer.GetFile<GeneralSettings>();
            // Stamped in UTC each time, just before either save path writes the container.
            generalSettings.DateSaved = DateTime.UtcNow;
            // Clearing this on every save means a file converted from an older format no longer
            // records that conversion once saved.
            generalSettings.ConvertedFromFileVersion = string.Empty;
            generalSettings.SoftwareVersion = typeof(FileCommands).Assembly.GetName().Version.ToString();
        }

        #endregion
    }
}
