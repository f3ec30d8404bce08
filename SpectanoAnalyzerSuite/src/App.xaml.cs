/*
 * Starts the WPF application and carries it from launch to a ready main window.
 * Application_Startup turns away a second copy, upgrades stored settings, shows a splash screen,
 * checks for updates, searches for a device, builds the main window manager, loads plugins and
 * looks for a backup. It then shows the main window, sets up telemetry, and opens a file named on
 * the command line or the backup. One splash screen is passed through these steps for status text
 * and closes when the main window reports it has loaded. App_OnExit releases the instance
 * registration taken at start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using SolbeLor.Spectano.Common;
using SolbeLor.Tools.Chart.Helper;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.Common.SolbeLorService;
using SolbeLor.Tools.FileManagement.Interfaces;
using SolbeLor.Tools.GUI;
using SolbeLor.Tools.GUI.Controls;
using SolbeLor.Tools.GUI.Controls.About;
using SolbeLor.Tools.GUI.Helper;
using SolbeLor.Tools.GUI.Startup;
using SolbeLor.Tools.GUI.Windows;
using SolbeLor.Tools.PluginManagement;
using SolbeLor.Tools.PluginManagement.Attributes;
using SolbeLor.Tools.PluginManagement.Interfaces;
using SolbeLor.Tools.PluginManagement.Management;
using SolbeLor.Tools.Telemetry;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Files;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Manager;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.FileComponents.Helper;
using SpectanoAnalyzerSuite.Manager;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SplashScreen = SolbeLor.Tools.GUI.Startup.SplashScreen;
using PluginHelper = SolbeLor.Tools.PluginManagement.Helper;
using SettingsCommon = SpectanoAnalyzerSuite.Common.Properties.Settings;
using ChartSettings = SolbeLor.Tools.Chart.Properties.Settings;
using FMSettings = SolbeLor.Tools.FileManagement.Properties.Settings;
using ToolsSettings = SolbeLor.Tools.GUI.Properties.Settings;
using TelemetrySettings = SolbeLor.Tools.Telemetry.Properties.Settings;
using AppSettings = SpectanoAnalyzerSuite.Properties.Settings;
using AppResources = SpectanoAnalyzerSuite.Properties.Resources;

namespace SpectanoAnalyzerSuite
{
    public partial class App : SpectanoApp
    {
        #region [Methods]

        /// <summary>
        /// Returns false both when another copy already holds the registration and when registering
        /// throws; either way Application_Startup shuts down. The catch logs with a null exception,
        /// so the cause is not recorded.
        /// </summary>
        private static bool InitializeApplication()
        {
            try
            {
                var isAlreadyRunning = !SpectanoInstanceTracker.TryRegisterInstance();
                Log.Write(() => string.Format(CommonMessages.ApplicationLockState, isAlreadyRunning), "IPC", LogLevel.Info);
                if (isAlreadyRunning)
                {
                    MessageDialog.Show(CommonMessages.ApplicationAlreadyRunning, CommonMessages.ApplicationStartup,
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return false;
                }

                return true;
            }
            catch
            {
                Log.Write(() => Exceptions.ApplicationInitializationFailed, exception: null, source: "IPC",
                    level: LogLevel.Error);
                return false;
            }
        }

        /// <summary>
        /// Once UpgradeRequired has been cleared and saved, later starts skip this whole block.
        /// </summary>
        private static void InitializeSettings()
        {
            if (AppSettings.Default.UpgradeRequired)
            {
                AppSettings.Default.Upgrade();

                // Each settings class of the referenced libraries keeps its own stored values, so
                // each one is upgraded separately.
                Common.Properties.Settings.Default.Upgrade();
                ChartSettings.Default.Upgrade();
                FMSettings.Default.Upgrade();
                ToolsSettings.Default.Upgrade();
                TelemetrySettings.Default.Upgrade();

                // The flag is cleared only after every Upgrade call has returned; if one throws,
                // nothing is saved and the block runs again on the next start.
                AppSettings.Default.UpgradeRequired = false;
                AppSettings.Default.Save();

                DemoFiles.CleanUp();
            }
        }

        private static SplashScreen InitializeSplashScreen()
        {
            // Loads the image from the application's embedded resources through a WPF pack URI.
            var bitmapImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/SplashScreen.png",
                UriKind.RelativeOrAbsolute));
            var splashScreen = new SplashScreen(bitmapImage);
            splashScreen.ShowCopyright(string.Format(SolbeLor.Tools.ResourceLibrary.ControlLabels.AboutCopyright,
                CommonDefinitions.CopyRightStartDate.Year, DateTime.Parse(AppResources.BuildDate).Year));
            splashScreen.ShowMessage(StatusMessages.Loading);
            // Shows the window on the splash screen's own dispatcher; with a null Dispatcher it is
            // not shown here.
            splashScreen.Dispatcher?.Invoke(() => { splashScreen.Show(); });

            return splashScreen;
        }

        /// <summary>
        /// Returns the full path only when there is exactly one argument, it names an existing
        /// file, and its extension equals the configured one ignoring case. For example, a matching
        /// file passed along with a second argument yields an empty string, meaning no file to
        /// open.
        /// </summary>
        private static string InitializeFileName(StartupEventArgs startupEventArgs)
        {
            var fileName = string.Empty;
            if (startupEventArgs.Args.Length == 1)
            {
                var file = new FileInfo(startupEventArgs.Args[0]);
                if (file.Exists &&
                    string.Compare(file.Extension, SettingsCommon.Default.SpectanoFileExtension,
                        StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // FullName resolves a relative argument against the current directory, so
                    // later steps get an absolute path.
                    fileName = file.FullName;
                }
            }

            return fileName;
        }

        private async void Application_Startup(object sender, StartupEventArgs e)
        {
            // The second copy ends before any settings, devices or windows are touched.
            if (!InitializeApplication())
            {
                Shutdown();
                return;
            }

            // Runs before the logger is attached and before the device manager exists, because
            // both read from the settings upgraded here.
            InitializeSettings();

            Current = this;
            DeviceManager = new DeviceManager();

            // Adds these entries to the about page's license list.
            AboutLicenses.LicenseInfos.Add(new LicenseInfo("WPF-Math", "The MIT License (MIT)",
                AppResources.WpfMathLicense));
            AboutLicenses.LicenseInfos.Add(new LicenseInfo("LibUsbDotNet",
                "GNU Lesser General Public License (LGPL)", AppResources.LibUsbDotNetLicense));

            var splashScreen = InitializeSplashScreen();
            var fileName = InitializeFileName(e);

            // Logger configuration comes from the settings upgraded above, so it must follow
            // InitializeSettings.
            StandardLogger.AttachNLogLogger(logLevel: SettingsCommon.Default.LoggingLevel,
                loggingFileName: SettingsCommon.Default.LoggingFileNameDefault,
                udpPort: SettingsCommon.Default.LoggingUdpPort);

            Log.Write(() => " ---> Hello SPECTANO");

            // If the user accepts an update, the splash screen is closed and startup stops here;
            // this method does not call Shutdown on that path.
            InitializeVersionUpdater(splashScreen, out var splashScreenClose);
            if (splashScreenClose)
            {
                return;
            }

            // The device search finishes before the main window manager is created.
            await InitializeStartingMessageAsync(splashScreen).ConfigureAwait(true);

            splashScreen.ShowMessage(StatusMessages.StartupInitializeMainWindow);
            // Must exist before the backup check, the main window and file opening, which all go
            // through MainWindowManager.
            MainWindowManager = new SpectanoMainWindowManager(this);

            DemoFiles.CheckAndSetDemoFiles(this);
            await PreparePluginsAsync(splashScreen).ConfigureAwait(true);

            splashScreen.ShowMessage(StatusMessages.Loading);
            ChartHelper.ActivateNewChart();

            // A failed backup check is logged, the stored backup files are deleted, and startup
            // goes on as if there were no backup.
            IFileContainer backupFile = null;
            try
            {
                backupFile = await CheckForBackupAsync().ConfigureAwait(true);
            }
            catch (Exception exp)
            {
                Log.Write(() => $"{CommonMessages.ErrorLoadingBackupFile}: {exp}", source: "FileManagement", level: LogLevel.Error, sender: this, exception: exp);
                backupFile = null;
                
                MainWindowManager.FileManager.BackupPath.ClearFiles();
            }

            await InitializeAndShowMainWindowManagerAsync(fileName, backupFile, splashScreen).ConfigureAwait(true);

            // Copies the release instrumentation key into the telemetry settings before telemetry
            // is set up.
            TelemetrySettings.Default.InstrumentationKey = AppSettings.Default.ReleaseInstrumentationKey;
            await InitializeTelemetryAsync().ConfigureAwait(true);

            // Runs last, after the main window is shown and telemetry has been handled.
            await OpenFileAsync(fileName, backupFile).ConfigureAwait(true);
        }

        [SuppressMessage("ReSharper", "RedundantAssignment")]
        [SuppressMessage("ReSharper", "RedundantNameQualifier")]
        private void InitializeVersionUpdater(Window splashScreen, out bool splashScreenClose)
        {
            // Starts as false so any failure below lets startup continue.
            splashScreenClose = false;

            try
            {
                // Falls back to the assembly that defines this type when there is no entry
                // assembly.
                var assembly = Assembly.GetEntryAssembly() ?? GetType().Assembly;
                var assemblyVersion = assembly.GetName().Version;

                VersionInformation[] versionInformation =
                    new UpdateService().IsNewVersionAvailable(
                        "SpectanoAnalyzerSuite", 
                        assemblyVersion.ToString(), false,
                        TelemetrySettings.Default.IsEnabled);

                // A null or empty result means no newer version, so no dialog appears.
                if (versionInformation?.Length > 0)
                {
                    // The splash screen is hidden while the modal update dialog, owned by it, is
                    // open.
                    splashScreen.Hide();

                    var result = new UpdateAvailableDialog(versionInformation)
                    {
                        Icon = BitmapFrame.Create(
                            new Uri("pack://application:,,,/Resources/Images/SpectanoSuite.ico"))
                    }.ShowModalDialog(splashScreen);

                    // Only an explicit true closes the splash screen; false or null shows it again
                    // and startup continues.
                    if (result ?? false)
                    {
                        splashScreen.Close();
                        splashScreenClose = true;
                    }
                    else
                    {
                        splashScreen.Show();
                    }
                }
            }
            catch (Exception exp)
            {
                // Any failure in the update check is logged as a warning and does not stop
                // startup.
                Log.Write(() => exp.ToString(), level: LogLevel.Warning, sender: this, exception: exp);
            }
        }

        /// <summary>
        /// Runs the device search on a thread-pool thread so the UI thread stays free; every splash
        /// update is sent back through the application's Dispatcher. The connection timeout comes
        /// from settings, and each progress value p is shown on the splash screen.
        /// </summary>
        private Task InitializeStartingMessageAsync(SplashScreen splashScreen)
        {
            return Task.Run(async () =>
            {
                Dispatcher?.Invoke(() => { splashScreen.ShowMessage(StatusMessages.StartupSearchDevices); });
                await DeviceManager
                        .ConnectToFirstDevice(SettingsCommon.Default.StartupDeviceConnenctionTimeout,
                            p => Dispatcher?.Invoke(() => { splashScreen.ShowProgress(p); }))
                        .ConfigureAwait(true);
            });
        }

        private Task<IFileContainer> CheckForBackupAsync()
        {
            // Returns the container of the last backup file, or null when none is found.
            return MainWindowManager.FileManager.GetLastBackupFileAsync();
        }

        private Task InitializeAndShowMainWindowManagerAsync(string fileName, IFileContainer backupFile,
            Window splashScreen)
        {
            // Initialization starts before the window is shown; its flag is true only when there
            // is neither a command-line file nor a backup. The caller awaits the returned task
            // after Show.
            var task =
                MainWindowManager.InitializeAsync(string.IsNullOrEmpty(fileName) && backupFile == null);

            // Attached before Show, so the splash screen closes once the main window has loaded.
            MainWindowManager.WindowLoaded += (s, args) => { splashScreen.Close(); };
            MainWindowManager.Show(this);

            MainWindowManager.RecentFiles.UpdateJumplist(5);

            return task;
        }

        private Task InitializeTelemetryAsync()
        {
            // A null IsEnabled means the user has not yet decided; consent is then asked at once
            // and the answer wrapped in a completed task, otherwise telemetry starts with the
            // stored choice.
            if (!TelemetrySettings.Default.IsEnabled.HasValue)
            {
                return Task.FromResult(TelemetryManager.AskConsent(null, MainWindowManager.MainWindow));
            }
            else
            {
                return TelemetryManager.InitializeAsync(null);
            }
        }

        /// <summary>
        /// With a file and a backup the user chooses between them; with only a file it is opened;
        /// with no file the backup is opened, which does nothing when backupFile is null.
        /// </summary>
        private async Task OpenFileAsync(string fileName, IFileContainer backupFile)
        {
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                if (backupFile != null)
                {
                    if (AskOpenFileOrBackup(fileName))
                    {
                        // Choosing the file deletes the stored backup files before opening it.
                        MainWindowManager.FileManager.BackupPath.ClearFiles();
                        await MainWindowManager.OpenFileAsync(fileName).ConfigureAwait(true);
                    }
                    else
                    {
                        // Passes false so no "backup restored" message follows the choice the user
                        // just made.
                        await OpenBackupFileAsync(backupFile, false).ConfigureAwait(true);
                    }
                }
                else
                {
                    await MainWindowManager.OpenFileAsync(fileName).ConfigureAwait(true);
                }
            }
            else
            {
                await OpenBackupFileAsync(backupFile).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// The button commands set the captured result, which is read right after the call, so this
        /// relies on the dialog having closed by then. If neither command runs, false is returned,
        /// meaning the backup is restored.
        /// </summary>
        private bool AskOpenFileOrBackup(string fileName)
        {
            var title = Path.GetFileName(fileName);
            var result = false;

            CommandDialog.ShowCommandDialog(MainWindowManager.MainWindow as MainWindow,
                new List<CommandButton>
                {
                    new CommandButton
                    {
                        Header = ControlLabels.OpenFileContinue,
                        Description = ControlLabels.OpenFileContinueContent,
                        Command = () => { result = true; }
                    },
                    new CommandButton
                    {
                        Header = ControlLabels.OpenFileRecover,
                        Description = ControlLabels.OpenFileRecoverContent,
                        Command = () => { result = false; }
                    }
                }, ControlLabels.OpenFileCaption, ControlLabels.OpenFileInstruction,
                string.Format(ControlLabels.OpenFileContent, title), MessageBoxImage.Warning);

            return result;
        }

        private async Task PreparePluginsAsync(SplashScreen splashScreen)
        {
            splashScreen.ShowMessage(StatusMessages.StartupInitializePlugins);

            // The plugin store file path comes from settings and is resolved by PathHelper before
            // the manager is created.
            var pluginStore =
                new XmlPluginStore(PathHelper.ResolvePath(AppSettings.Default.PluginsStoreFile, true));

            PluginManager =
                new PluginManager<IPlugin<ISpectanoApp>, ISpectanoApp>(pluginStore);

            // Turns the start of an install, update or initialization into splash text; any other
            // action is ignored.
            Action<PluginHelper.StatusMessage> status = m =>
            {
                switch (m.Action)
                {
                    case PluginHelper.StatusMessageAction.InstallStart:
                        splashScreen.ShowMessage(string.Format(StatusMessages.PluginInstalling, m.Name));
                        break;
                    case PluginHelper.StatusMessageAction.UpdateStart:
                        splashScreen.ShowMessage(string.Format(StatusMessages.PluginUpdating, m.Name));
                        break;
                    case PluginHelper.StatusMessageAction.InitializeStart:
                        splashScreen.ShowMessage(string.Format(StatusMessages.PluginInitializing, m.Name));
                        break;
                }
            };

            // Test cell plugins load before export plugins, and PluginsLoaded is raised only after
            // both have finished.
            await LoadPluginsAsync<TestCellPluginAttribute>(status).ConfigureAwait(true);
            await LoadPluginsAsync<ExportPluginAttribute>(status).ConfigureAwait(true);

            PluginsLoaded.Raise(this);
        }

        /// <summary>
        /// Searches only the top level of the plugins directory for files ending in Plugin.dll.
        /// Failures are not thrown; each one becomes a warning, chosen in order: the exception's
        /// message, then a missing dependency, then a duplicate, else a general reason.
        /// </summary>
        private async Task LoadPluginsAsync<TPluginAttribute>(Action<PluginHelper.StatusMessage> status) where TPluginAttribute : PluginAttribute
        {
            // ConfigureAwait(false) means the loop below may run off the UI thread; it only writes
            // to the log.
            var result = await PluginManager.LoadPluginsAsync<TPluginAttribute>(
                this, PathHelper.ResolvePath(AppSettings.Default.PluginsDirectory, false),
                false, "*Plugin.dll", SearchOption.TopDirectoryOnly, status).ConfigureAwait(false);

            foreach (var error in result.FailedPlugins)
            {
                if (error.Exception != null)
                {
                    Log.Write(
                        () => string.Format(Exceptions.PluginLoadingFailed,
                            error.Exception.Message), 
                        exception: error.Exception, level: LogLevel.Warning, sender: this);
                }
                else if (error.IsDependencyMissing ?? false)
                {
                    Log.Write(() => string.Format(Exceptions.PluginLoadingFailed,
                        Exceptions.PluginLoadingFailedDependencyMissing),
                        level: LogLevel.Warning, sender: this);
                }
                else if (error.WasDuplicate ?? false)
                {
                    Log.Write(() => string.Format(Exceptions.PluginLoadingFailed,
                        Exceptions.PluginLoadingFailedDuplicate), level: LogLevel.Warning,
                        sender: this);
                }
                else
                {
                    Log.Write(() => string.Format(Exceptions.PluginLoadingFailed,
                        Exceptions.PluginLoadingFailedOther), level: LogLevel.Warning,
                        sender: this);
                }
            }
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            // Releases the registration so a later copy can start. Only a copy that was registered
            // holds one: Current is set right after the registration.
            if (Current != null)
            {
                SpectanoInstanceTracker.UnregisterInstance();
            }
        }

        /// <summary>
        /// Does nothing for a null backup. When opening reports true and showSaveUnsavedChanges is
        /// set, the user is told unsaved work was restored. An IOException shows an error and
        /// deletes the stored backup files; other exceptions are not caught here.
        /// </summary>
        private async Task OpenBackupFileAsync(IFileContainer backupFile, bool showSaveUnsavedChanges = true)
        {
            try
            {
                if (backupFile != null)
                {
                    var dialogResult = await MainWindowManager.OpenFileAsync(backupFile).ConfigureAwait(true);
                    if (dialogResult)
                    {
                        if (showSaveUnsavedChanges)
                        {
                            MessageDialog.Show(CommonMessages.UnsavedBackupRestored,
                                CommonMessages.BackupRestored,
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        }
                    }
                }
            }
            catch (IOException)
            {
                MessageDialog.Show(CommonMessages.ErrorDuringRestoringBackup,
                    CommonMessages.BackupRestoring,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);

                MainWindowManager.FileManager.BackupPath.ClearFiles();
            }
        }

        #endregion
    }
}
