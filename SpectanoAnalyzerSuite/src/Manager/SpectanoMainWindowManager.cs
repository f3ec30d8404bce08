/*
 * Runs the suite's main window: it builds the status bar, the backstage menus, the ribbon and the
 * navigation pane, and keeps them in step with the loaded measurement data. Opening a file goes
 * through OpenFileAsync and OpenAndCheckFileAsync, which check the file version and convert older
 * files, and then through PrepareGlobalDataManagerAsync, which replaces the GlobalDataManager and
 * raises GlobalDataManagerReady. The handler for that event fetches the four data managers again,
 * moves the change subscriptions onto them and rebuilds the navigation pane. From then on, changes
 * to measurements, settings, execution state and device status all lead to UpdateChangingRights,
 * which locks or unlocks navigation items and ribbon buttons on the GUI thread. Closing the window
 * asks to save unsaved changes before the data manager is shut down.
 */
namespace SpectanoAnalyzerSuite.Manager
{
    using Common.Commands;
    using Common.DataManagement;
    using Common.DataManagement.Helper;
    using Common.Enumerations;
    using Common.Extensions;
    using Common.Files;
    using Common.Helper;
    using Common.Manager;
    using Common.Properties;
    using FileComponents;
    using Fluent;
    using GuiComponents.Controls;
    using GuiComponents.Controls.Chart;
    using Helper;
    using SolbeLor.MaterialAnalyzer.MidLayer.Events;
    using SolbeLor.SpectanoEngine.Engine;
    using SolbeLor.Tools.Common.EventManagement;
    using SolbeLor.Tools.Common.Logging;
    using SolbeLor.Tools.FileManagement.Container;
    using SolbeLor.Tools.GUI.Controls;
    using SolbeLor.Tools.GUI.Controls.About;
    using SolbeLor.Tools.GUI.Controls.Backstage;
    using SolbeLor.Tools.GUI.Helper;
    using SolbeLor.Tools.GUI.Windows;
    using ResourceLibrary;
    using Ribbon.Controls;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using SpectanoAnalyzerSuite.Common.Interfaces;
    using BooleanToVisibilityConverter = SolbeLor.Tools.GUI.Helper.BooleanToVisibilityConverter;
    using Button = Fluent.Button;
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using NavigationPaneItem = SpectanoAnalyzerSuite.NavigationPane.Controls.NavigationPaneItem;
    using MeasurementSettings = SpectanoAnalyzerSuite.GuiComponents.Controls.MeasurementSettings;
    using SelectMode = SpectanoAnalyzerSuite.GuiComponents.Controls.SelectMode;
    using StatusBarItem = Fluent.StatusBarItem;

    /// <summary>
    /// The data-manager fields are replaced each time the global data manager becomes ready, so
    /// every handler reads the current manager from them rather than holding its own reference.
    /// </summary>
    public class SpectanoMainWindowManager : SpectanoMainWindowManagerBase
    {
        /// <summary>
        /// Kept for the life of this manager. Its callback rebuilds all data-dependent UI each time
        /// GlobalDataManagerReady is raised, which happens once per opened file.
        /// </summary>
        private readonly GlobalEventHandler globalDataManagerReadyHandler;
        private readonly NavigationPaneHelper navigationPaneHelper;

        /// <summary>
        /// Index of the About tab in the working backstage, as returned by Items.Add. It stays -1
        /// until InitializeWorkingBackstage has run, so the About command then selects index -1.
        /// </summary>
        private int aboutIndex = -1;
        /// <summary>
        /// Set while Window_Closing runs, so UpdateWindowTitle stops touching the title during
        /// shutdown. A cancelled close sets it back to false.
        /// </summary>
        private bool isClosing;
        /// <summary>
        /// Set only after a deferred close has finished its save and shutdown, so the second
        /// Closing event that the code raises passes straight through.
        /// </summary>
        private bool isReadyToClose;
        /// <summary>
        /// Toggled by the Opened and Closed events of every measurement context menu.
        /// RemoveMeasurementFromNavigationPane waits up to a second for it to become false.
        /// </summary>
        private bool isMeasurementContextMenuOpened;

        /// <summary>
        /// Null until the first ready event. PrepareMeasurementsManager fetches all four managers
        /// again on every later ready event.
        /// </summary>
        private MeasurementsManager measurementsManager;
        private ExecutionManager executionManager;
        private CalibrationManager calibrationManager;
        private GeneralSettingsManager generalSettingsManager;

        /// <summary>
        /// Created in Initialize and passed to the navigation pane helper as the host for the
        /// pane's content.
        /// </summary>
        private Grid contentPanel;
        /// <summary>
        /// Lock and unlock items share one spot in the status bar. Their visibility is bound to
        /// GeneralSettings.UnlockSettings in PrepareStatusBarLockStates.
        /// </summary>
        private StatusBarItem lockStatus;
        private StatusBarItem unlockStatus;
        private StatusBarItem progressStatus;
        private StatusBarItem statusBarText;
        /// <summary>
        /// Kept so that the same handler instance stays subscribed to FileContainerChanged.
        /// </summary>
        private GlobalEventHandler<ValueChangedEventArgs<SolbeLor.Tools.FileManagement.Interfaces.IFileContainer>> fileContainerChangedEventHandler;

        /// <summary>
        /// The constructor only wires events and window basics. The status bar, commands and ribbon
        /// come later, in Initialize.
        /// </summary>
        public SpectanoMainWindowManager(ISpectanoApp app)
            : base(app)
        {
            // Serializers are set up before any GlobalDataManager can be created and load a file.
            GlobalDataManager.InitializeSerializers();

            this.globalDataManagerReadyHandler = new GlobalEventHandler(
                this,
                s =>
                {
                    // Must run first: PrepareStatusBarLockStates reads generalSettingsManager, and
                    // the navigation items read calibrationManager through MeasurementIcon, both
                    // from fields that this call sets.
                    this.PrepareMeasurementsManager();
                    this.PrepareStatusBarLockStates();
                    this.PrepareNavigationPaneItems();
                    // Commands are refreshed after the pane is rebuilt, because their state can
                    // depend on the new data.
                    UpdateCommandExecutionStates();
                    // Called last, once the managers, bindings and navigation items for the new
                    // data exist.
                    this.SpectanoApp.GlobalDataManager.InitializeSuite();
                },
                EventPriorities.ManagersInitialized,
                false);
            // The handler runs at priority ManagersInitialized and never unsubscribes, so the
            // rebuild happens on every ready event.
            this.SpectanoApp.GlobalDataManagerReady.Subscribe(this.globalDataManagerReadyHandler);

            this.Window.Title = CommonMessages.SpectanoAnalyzerSuite;
            // Loads the window icon from the application's own resources through a pack URI.
            this.Window.Icon = BitmapFrame.Create(new Uri(@"pack://application:,,,/Resources/Images/SpectanoSuite.ico"));

            this.Window.MinWidth = 1020;
            this.Window.MinHeight = 675;

            // Delete key handling for measurements, and drag-and-drop of suite files onto the
            // window content.
            this.MainWindow.KeyDown += this.SpectanoMainWindowManager_KeyDown;
            ((UIElement)this.MainWindow.Content).DragOver += this.SpectanoMainWindowManager_DragOver;
            ((UIElement)this.MainWindow.Content).Drop += this.SpectanoMainWindowManager_Drop;

            // Created after the window setup above; all navigation items and measurement context
            // menus are built through this helper.
            this.navigationPaneHelper = new NavigationPaneHelper(app, this);
        }

        /// <summary>
        /// Null until Initialize runs. PrepareSpectanoTabs and UpdateChangingRights depend on it.
        /// </summary>
        public SpectanoRibbonManager RibbonManager { get; private set; }

        /// <summary>
        /// The limit comes from the suite's user settings, not from the base class.
        /// </summary>
        public override int MaximumNumberOfMeasurements => Properties.Settings.Default.MaximumNumberOfMeasurements;

        /// <summary>
        /// Reads and writes the text of the TextBlock held by statusBarText. This needs Initialize
        /// to have created statusBarText first. The getter gives null if the content is not a
        /// TextBlock.
        /// </summary>
        public override string RightStatusBarText
        {
            get => (this.statusBarText.Content as TextBlock)?.Text;
            set
            {
                // The setter skips the write when the item has no content, and casts to TextBlock
                // otherwise.
                if (this.statusBarText.Content != null)
                {
                    ((TextBlock)this.statusBarText.Content).Text = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as RightStatusBarText, but for the tooltip of that TextBlock.
        /// </summary>
        public override object RightStatusBarToolTip
        {
            get => (this.statusBarText.Content as TextBlock)?.ToolTip;
            set
            {
                if (this.statusBarText.Content != null)
                {
                    ((TextBlock)this.statusBarText.Content).ToolTip = value;
                }
            }
        }

        /// <summary>
        /// Each of these navigation items is replaced by PrepareNavigationPaneItems on every ready
        /// event, so references to older instances go stale.
        /// </summary>
        public NavigationPaneItem MaterialMeasurements { get; private set; }

        public NavigationPaneItem MaterialMeasurementsGraphAndResultsTable { get; private set; }

        public NavigationPaneItem ReferenceMeasurements { get; private set; }

        public NavigationPaneItem GeneralTestSettings { get; private set; }

        public NavigationPaneItem TestCellSettings { get; private set; }

        public NavigationPaneItem SweepSettings { get; private set; }

        public NavigationPaneItem ReferenceMeasurementsReferenceSettings { get; private set; }

        public NavigationPaneItem ReferenceMeasurementsGraphAndResultsTable { get; private set; }

        /// <summary>
        /// Created in Initialize together with the ribbon manager.
        /// </summary>
        public PreMeasurementsManager PreMeasurementsManager { get; private set; }

        /// <summary>
        /// Builds the backstage and then clears the busy state on the GUI thread.
        /// </summary>
        public override async Task InitializeAsync(bool prepareWelcomeBackstage)
        {
            // prepareWelcomeBackstage decides whether the start screen or the full working
            // backstage is built first.
            this.PrepareBackstage(prepareWelcomeBackstage);

            // To re-enable control at startup, even when mouse is over this control.
            if (this.Window?.Dispatcher != null)
            {
                // Runs on the dispatcher so the busy flag is cleared on the window's own thread.
                // The outer check skips this when there is no window or dispatcher.
                await this.Window?.Dispatcher?.InvokeAsync(() =>
                {
                    this.Window.IsBusy = false;
                });
            }
        }

        /// <summary>
        /// Converts the progress value to a rounded percentage for a bar that runs from 0 to 100.
        /// For example, 42.4 shows as 42 and 150 is capped at 100. The bar is made visible on every
        /// call.
        /// </summary>
        public override void SetProgress(double currentProgress)
        {
            var progressBar = (ProgressBar)this.progressStatus.Content;
            progressBar.Value = ProgressInPercentage(currentProgress);
            progressBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Sets the bar colour first, then shows the value through the overload above.
        /// </summary>
        public override void SetProgress(double currentProgress, Brush progressBrush)
        {
            ((ProgressBar)this.progressStatus.Content).Foreground = progressBrush;
            this.SetProgress(currentProgress);
        }

        /// <summary>
        /// Hidden, not Collapsed, so the bar keeps its layout slot in the status bar.
        /// </summary>
        public override void HideProgress()
        {
            ((ProgressBar)this.progressStatus.Content).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Selects a nav plane item with a specific <see cref="ChartView"/>-type.
        /// </summary>
        public override void SelectGraphAndResultTable(ChartView chartView)
        {
            // Only the two chart views have a navigation item; any other value selects nothing.
            if (chartView == ChartView.Measurement)
            {
                this.MaterialMeasurementsGraphAndResultsTable.IsSelected = true;
            }
            else if (chartView == ChartView.AirReference)
            {
                this.ReferenceMeasurementsGraphAndResultsTable.IsSelected = true;
            }
        }

        /// <summary>
        /// Adds one measurement item under Material Measurements while the pane is live. It is
        /// called for each item added to the measurement collection.
        /// </summary>
        public void AppendMeasurementToNavigationPane(Common.Settings.Measurement measurement)
        {
            var parent = this.MaterialMeasurements;
            // Each measurement gets its own context menu, which also tracks whether it is open.
            ContextMenu contextMenu = this.PrepareMeasurementContextMenu(measurement);

            // The unselected icon depends on the active air reference and on whether the
            // measurement already has results.
            var newItem = this.navigationPaneHelper.GetNavigationPaneItem(
                (this.NavigationPane, parent),
                measurement.MeasurementName,
                false,
                MeasurementIcon(false, this.calibrationManager.ActiveAirReference, measurement.ContainsResults),
                content: new MeasurementSettings(this.SpectanoApp, measurement));

            // Stores the inverted icon variant used while the item is selected.
            newItem.IconSelectedResource = MeasurementIcon(true, this.calibrationManager.ActiveAirReference, measurement.ContainsResults);
            newItem.ContextMenu = contextMenu;

            // Inserts before the last child, which is the Graph and Result Table item that
            // AddSectionsToNavigationPane always adds last. For example, with two measurements
            // plus the graph item (Count 3), the new item goes to index 2, so the graph stays
            // last. An empty parent takes index 0.
            parent.Items.Insert(parent.Items.Count > 0 ? parent.Items.Count - 1 : 0, newItem);

            // A rename updates the header. A change of IsCompleted refreshes the lock states and
            // every measurement icon.
            measurement.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Common.Settings.Measurement.MeasurementName))
                {
                    newItem.Header = measurement.MeasurementName;
                }
                else if (e.PropertyName == nameof(Common.Settings.Measurement.IsCompleted))
                {
                    this.UpdateChangingRights();
                    this.UpdateMeasurementItems();
                }
            };
        }

        /// <summary>
        /// The whole removal runs on the dispatcher. The lambda is async but passed as an Action,
        /// so Invoke returns at its first pending await and the rest finishes later on the GUI
        /// thread.
        /// </summary>
        public void RemoveMeasurementFromNavigationPane(Common.Settings.Measurement measurement)
        {
            this.Window?.Dispatcher?.Invoke(async () =>
            {
                var parent = this.MaterialMeasurements;
                // SingleOrDefault gives null when no item holds this measurement and throws when
                // more than one does.
                NavigationPaneItem item = parent?.Items.SingleOrDefault(i => i.Content is MeasurementSettings m && m.Measurement == measurement);
                var settings = (MeasurementSettings)item?.Content;

                try
                {
                    // Polls every millisecond while a measurement context menu is open. After one
                    // second the token cancels Task.Delay, and the exception thrown is logged at
                    // Info level; that ends the wait.
                    var timeout = new CancellationTokenSource(1000);
                    while (this.isMeasurementContextMenuOpened)
                    {
                        await Task.Delay(1, timeout.Token).ConfigureAwait(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(() => ex.ToString(), "Generic", LogLevel.Info, this, ex);
                }

                if (parent != null)
                {
                    // Tricky switch to parent
                    parent.IsSelected = true;
                    // The parent is selected before the item is removed, so the selection does not
                    // stay on the item being removed.
                    parent.Items.Remove(item);
                }

                // The settings control is disposed only after its item has left the pane. When no
                // item was found, nothing is disposed.
                settings?.Dispose();
                // Lock states are recomputed because the count of measurements with results may
                // have changed.
                this.UpdateChangingRights();
            });
        }

        /// <summary>
        /// Recomputes which navigation items and ribbon controls are usable. Dispatcher.Invoke runs
        /// it synchronously on the GUI thread, so handlers can call it from any thread. It needs
        /// the data managers from PrepareMeasurementsManager and the RibbonManager from Initialize.
        /// </summary>
        public void UpdateChangingRights()
        {
            this.Window?.Dispatcher?.Invoke(() =>
            {
                // Air reference flags, measurement items and general settings are updated first;
                // the ribbon is updated last.
                this.ChangeAirReferenceMeasurementsNavigationStatus();
                this.ChangeMeasurementsNavigationStatus();
                this.ChangeGeneralSettingsNavigationStatus();
                this.RibbonManager.UpdateChangingRights();
            });
        }

        /// <summary>
        /// Uses the calibration manager's ActiveAirReference as the calibrated flag for all
        /// measurement icons.
        /// </summary>
        public void UpdateMeasurementItems()
        {
            var calibrated = this.calibrationManager.ActiveAirReference;
            this.UpdateMeasurementItems(calibrated);
        }

        /// <summary>
        /// Resets the icons and tooltip of every measurement item. The graph item and any other
        /// non-measurement children are skipped.
        /// </summary>
        public void UpdateMeasurementItems(bool calibrated)
        {
            this.Window?.Dispatcher?.Invoke(() =>
            {
                // Could only happen on GUI thread, because the NavigationPaneItem depends on WPF-Framework-objects.
                this.MaterialMeasurements.Items
                    .Where(item => item.Content is MeasurementSettings)
                    .ToList()
                    .ForEach(m =>
                    {
                        // MeasurementIcon gives calibrated icons precedence over performed ones,
                        // so with an active air reference every measurement shows the calibrated
                        // icon.
                        m.IconSelectedResource = MeasurementIcon(true, calibrated, ((MeasurementSettings)m.Content).Measurement.ContainsResults);
                        m.IconResource = MeasurementIcon(false, calibrated, ((MeasurementSettings)m.Content).Measurement.ContainsResults);
                        // The corrected-measurement tooltip appears only when calibrated;
                        // otherwise it is cleared.
                        m.HeaderItem.ToolTip = calibrated ? ControlLabels.MeasurementCorrectedTooltip : null;
                    });
            });
        }

        /// <inheritdoc/>
        protected override void Initialize(string menuHeader, string menuHeaderKeyTip)
        {
            // Without an app nothing is set up, not even the base part.
            if (this.SpectanoApp == null)
            {
                return;
            }

            base.Initialize(menuHeader, menuHeaderKeyTip);

            // Incoherence: MVVM Main Window Manager Commands are static.
            this.PrepareCommands();

            // Moves the PropertyChanged subscription from the old container to the new one, so
            // the title follows only the current file.
            this.fileContainerChangedEventHandler = new GlobalEventHandler<ValueChangedEventArgs<SolbeLor.Tools.FileManagement.Interfaces.IFileContainer>>(
                this,
                (s, e) =>
                {
                    // The title is refreshed as soon as the file container changes, before the
                    // subscriptions are moved.
                    this.UpdateWindowTitle();
                    if (e.NewValue != null)
                    {
                        e.NewValue.PropertyChanged += this.FileContent_PropertyChanged;
                    }

                    if (e.OldValue != null)
                    {
                        e.OldValue.PropertyChanged -= this.FileContent_PropertyChanged;
                    }
                },
                100,
                false);
            // Registered with priority 100 and never unsubscribed.
            this.FileContainerChanged.Subscribe(this.fileContainerChangedEventHandler);

            Log.Write(() => $"{nameof(SpectanoMainWindowManager)}.{nameof(this.Initialize)}: DisableHibernateMode = {Settings.Default.DisableHibernateMode}", "Generic", LogLevel.Info);
            // With DisableHibernateMode set, away mode is requested for the session; otherwise any
            // earlier power requests are cleared. Window_Closed clears them again.
            if (Settings.Default.DisableHibernateMode)
            {
                this.SpectanoApp.PowerRequests.RequestAwayModeRequired();
            }
            else
            {
                this.SpectanoApp.PowerRequests.ClearRequests();
            }

            // Closing handles the save prompt and shutdown; Closed releases the power requests.
            this.Window.Closing += this.Window_Closing;
            this.Window.Closed += this.Window_Closed;

            // SpectanoRibbonManager should be initialized before SpectanoBackstageManager
            this.RibbonManager = new SpectanoRibbonManager(this.SpectanoApp, this);
            // The pre-measurement manager gets both the app and this manager, and is bound to the
            // current window.
            this.PreMeasurementsManager = new PreMeasurementsManager(this.SpectanoApp, this, this.Window);

            // Recent files are tracked only for the suite's file extension, mapped to the icon
            // resource shown next to them.
            this.RecentFiles = new SolbeLor.Tools.FileManagement.RecentFilesManager(new Dictionary<string, string>
            {
                { Settings.Default.SpectanoFileExtension, "Icons.Colored.MaterialAnalysis.Small" },
            });

            // The right sidebar starts hidden. PrepareNavigationPaneItems hides it again after
            // each rebuild.
            this.SidebarRight.Visibility = Visibility.Hidden;

            // These properties copy whatever command objects are current, so they must be set
            // after PrepareCommands has replaced Options and About.
            this.TitlebarButtons.SettingsCommand = CommonCommands.Options;
            this.TitlebarButtons.InfoCommand = CommonCommands.About;
            this.TitlebarButtons.HelpCommand = FileCommands.OpenManual;

            // Set Content
            this.contentPanel = new Grid
            {
                AllowDrop = true,
                Background = Brushes.Transparent,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
            };
            // A Transparent background, unlike no background, makes the empty grid hit-testable,
            // so drag-and-drop and mouse events are raised over its empty areas.
            this.MainContent.Content = this.contentPanel;

            // Holds the lock icon. Its source, tooltip and visibility are set later, in
            // PrepareStatusBarLockStates, once general settings exist.
            this.lockStatus = new StatusBarItem
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = new Image { HorizontalAlignment = HorizontalAlignment.Left },
            };
            // The order of these Add calls is the left-to-right order of the items in the status
            // bar.
            this.StatusBarItems.Add(this.lockStatus);

            this.unlockStatus = new StatusBarItem
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = new Image { HorizontalAlignment = HorizontalAlignment.Left },
            };
            // Size changes of the other status bar items trigger a recalculation of the space left
            // for the status text.
            this.unlockStatus.SizeChanged += this.StatusBarItem_SizeChanged;
            this.StatusBarItems.Add(this.unlockStatus);

            // A 0 to 100 bar, hidden until SetProgress is called. Its brush comes from the window
            // resources; the as-cast yields null if the key is missing.
            this.progressStatus = new StatusBarItem
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = new ProgressBar
                {
                    Value = 0,
                    Width = 100,
                    Minimum = 0,
                    Maximum = 100,
                    Margin = new Thickness(2),
                    Visibility = Visibility.Hidden,
                    Foreground = this.Window.Resources[@"Brushes.VeltetoRed"] as Brush,
                },
            };
            this.progressStatus.SizeChanged += this.StatusBarItem_SizeChanged;
            this.StatusBarItems.Add(this.progressStatus);

            // The text item starts at the default maximum width. AdaptNewStatusBarTextWidth later
            // widens it to the free space and word ellipsis trims longer text.
            this.statusBarText = new StatusBarItem
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                MaxWidth = CommonDefinitions.DefaultStatusBarTextMaxWidth,
                Content = new TextBlock
                {
                    Text = string.Empty,
                    TextTrimming = TextTrimming.WordEllipsis,
                },
            };
            this.StatusBarItems.Add(this.statusBarText);

            // Right-aligned device status display, bound to the DeviceStatus property of the app's
            // DeviceManager.
            var deviceStatus = new StatusBarItem
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Content = new StatusBarDeviceStatus
                {
                    HorizontalAlignment = HorizontalAlignment.Right,
                },
            };
            // The binding source is the device manager instance present now, so later status
            // changes reach the control through the binding.
            var binding = new Binding(@"DeviceStatus")
            {
                Source = this.SpectanoApp.DeviceManager,
            };
            ((StatusBarDeviceStatus)deviceStatus.Content).SetBinding(StatusBarDeviceStatus.DeviceStatusProperty, binding);
            deviceStatus.SizeChanged += this.StatusBarItem_SizeChanged;
            this.StatusBarItems.Add(deviceStatus);

            // Resizing the whole status bar changes the space available for the status text as
            // well.
            this.Window.StatusBar.SizeChanged += this.StatusBar_SizeChanged;

            // Called once after all status bar items and the device binding exist.
            this.SpectanoApp.DeviceManager.UpdateDeviceStatus();
        }

        /// <summary>
        /// Builds an icon resource key from three flags. Selected uses the Inverted set and
        /// unselected the Colored set. Calibrated always wins; otherwise performed picks the
        /// MeasurementPerformed icon over NewMeasurement. For example, selected=true,
        /// calibrated=false, performed=true gives "Icons.Inverted.MeasurementPerformed.Small".
        /// </summary>
        private static string MeasurementIcon(bool selected, bool calibrated, bool performed)
        {
            var iconSuffix = selected ? @"Inverted" : @"Colored";

            if (calibrated)
            {
                return "Icons." + iconSuffix + @".New.MeasurementCalibrated.Small";
            }

            var icon = "Icons." + iconSuffix + @".New.NewMeasurement.Small";
            if (performed)
            {
                icon = "Icons." + iconSuffix + @".MeasurementPerformed.Small";
            }

            return icon;
        }

        /// <summary>
        /// When the selected item is not a measurement, Rename is executed with a null parameter.
        /// </summary>
        private static void ApplyRenameCommandToMouseDoubleClick(NavigationPaneItem selectedItem)
        {
            var settingsControl = selectedItem?.Content as MeasurementSettings;
            MeasurementCommands.Rename.Execute(settingsControl?.Measurement);
        }

        /// <summary>
        /// Percentage of maxProgress, capped at 100 and rounded to the given number of decimals.
        /// For example, 75 of 100 gives 75, and 123.6 gives 100. Only the upper end is capped.
        /// </summary>
        private static double ProgressInPercentage(double currentProgress, double maxProgress = 100.0, int decimals = 0)
        {
            return Math.Round(Math.Min((currentProgress / maxProgress) * 100, 100.0), decimals);
        }

        /// <summary>
        /// Tells the static measurement and file commands to re-evaluate whether they can execute.
        /// </summary>
        private static void UpdateCommandExecutionStates()
        {
            MeasurementCommands.UpdateExecutionState();
            FileCommands.UpdateExecutionState();
        }

        /// <summary>
        /// Any resize of the status bar recalculates the text width.
        /// </summary>
        private void StatusBar_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.AdaptNewStatusBarTextWidth();
        }

        private void StatusBarItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // No recursive calls allow
            if (Equals(sender, this.statusBarText))
            {
                return;
            }

            this.AdaptNewStatusBarTextWidth();
        }

        /// <summary>
        /// Gives the status text whatever width is left. It sums the ActualWidth of every visible
        /// item except the text, then subtracts a fixed gap per visible item. The result never
        /// drops below DefaultStatusBarTextMaxWidth. For example, a 1000-wide bar with 300 of other
        /// items and a gap of 4 for each of 5 visible items leaves 680.
        /// </summary>
        private void AdaptNewStatusBarTextWidth()
        {
            // Before the status bar is initialized there are no real widths, so nothing is
            // computed.
            if (!this.Window.StatusBar.IsInitialized)
            {
                return;
            }

            try
            {
                // BeginInit and EndInit must be paired; the finally block calls EndInit even if
                // the calculation throws.
                this.Window.StatusBar.BeginInit();
                double currentItemsWidth = 0;
                var items = this.StatusBarItems.Where(item => item.Visibility == Visibility.Visible);
                StatusBarItem[] statusBarItems = items as StatusBarItem[] ?? items.ToArray();
                statusBarItems.ToList().ForEach(item =>
                {
                    if (!Equals(item, this.statusBarText))
                    {
                        currentItemsWidth += item.ActualWidth;
                    }
                });

                // width = Delta.Left + Delta.Right (2 in default constructed things) * Item.Count
                double spaceBetweenControls = CommonDefinitions.DefaultStatusBarDeltaSpaceBetweenControls * statusBarItems.Count();
                // The gap count includes the text item itself when it is visible.
                double newWidth = Math.Max(this.Window.StatusBar.ActualWidth - currentItemsWidth - spaceBetweenControls, CommonDefinitions.DefaultStatusBarTextMaxWidth);
                this.statusBarText.MaxWidth = newWidth;
            }
            finally
            {
                this.Window.StatusBar.EndInit();
            }
        }

        /// <summary>
        /// Delete deletes the selected measurement only. With nothing matching selected, the key is
        /// left unhandled for other controls.
        /// </summary>
        private void SpectanoMainWindowManager_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var parent = this.MaterialMeasurements;
                // Only one measurement item can be selected at a time; SingleOrDefault gives null
                // when none is.
                var item = parent?.Items.SingleOrDefault(i => i.Content is MeasurementSettings && i.IsSelected);
                if (item != null)
                {
                    MeasurementCommands.Delete.Execute(((MeasurementSettings)item.Content).Measurement);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Locks test cell, sweep and general test settings while any measurement is running, or
        /// when any material or air reference measurement has results and settings are not
        /// unlocked. For example, one performed measurement with UnlockSettings false disables all
        /// three; with UnlockSettings true and nothing running they are enabled.
        /// </summary>
        private void ChangeGeneralSettingsNavigationStatus()
        {
            var numberOfPerformedMeasurements = this.measurementsManager.Measurements.MeasurementCollection.Count(m => m.ContainsResults);
            var numberOfPerformedAirReferenceMeasurements = this.measurementsManager.AirReferenceMeasurements.Measurements.Count(m => m.ContainsResults);
            var generalSettings = this.generalSettingsManager.GeneralSettings;
            var isExecuting = this.executionManager.IsExecuting;

            if ((numberOfPerformedMeasurements + numberOfPerformedAirReferenceMeasurements > 0 && !generalSettings.UnlockSettings) || isExecuting)
            {
                // Items are found by their header label, so these labels must match the headers
                // used in PrepareNavigationPaneItems.
                NavigationPaneHelper.ChangeNavigationStatus(this.NavigationPane, ControlLabels.TestCellSettingsHeader, false);
                NavigationPaneHelper.ChangeNavigationStatus(this.NavigationPane, ControlLabels.SweepSettingsHeader, false);
                NavigationPaneHelper.ChangeNavigationStatus(this.NavigationPane, ControlLabels.GeneralTestSettings, false);
            }
            else
            {
                NavigationPaneHelper.ChangeNavigationStatus(this.NavigationPane, ControlLabels.TestCellSettingsHeader, true);
                NavigationPaneHelper.ChangeNavigationStatus(this.NavigationPane, ControlLabels.SweepSettingsHeader, true);
                NavigationPaneHelper.ChangeNavigationStatus(this.NavigationPane, ControlLabels.GeneralTestSettings, true);
            }
        }

        /// <summary>
        /// Sets the enable flags on the air reference data that the reference settings control
        /// works with. It does nothing while the Reference Settings item or its content cannot be
        /// found, for example while the reference section is removed.
        /// </summary>
        private void ChangeAirReferenceMeasurementsNavigationStatus()
        {
            var referencePane = NavigationPaneHelper.GetNavigationPaneItem(this.NavigationPane, ControlLabels.ReferenceMeasurements, ControlLabels.ReferenceSettingsHeader);
            UIElement content = referencePane?.Content as UIElement;
            if (referencePane?.Content == null || content == null)
            {
                return;
            }

            // While air reference measurements are running, every reference and general setting is
            // disabled.
            if (this.executionManager?.IsExecutingAirReferenceMeasurements == true)
            {
                this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings1 = false;
                this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings2 = false;
                this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings = false;
                this.measurementsManager.AirReferenceMeasurements.EnableGeneralSettings = false;
            }
            else
            {
                Common.Settings.GeneralSettings generalSettings = this.generalSettingsManager.GeneralSettings;
                Dictionary<Common.Settings.Measurement, bool> isReferenceEnabled = new Dictionary<Common.Settings.Measurement, bool>();
                // A reference is editable when it has no results yet or when settings are
                // unlocked.
                this.measurementsManager.AirReferenceMeasurements.Measurements.ToList().ForEach(m => isReferenceEnabled.Add(m, !m.ContainsResults || generalSettings.UnlockSettings));

                // Order by AirReferencePosition
                List<KeyValuePair<Common.Settings.Measurement, bool>> referenceMeasurementsEnabled = isReferenceEnabled.OrderBy(kv => kv.Key.Position).ToList();
                // Ordered by Position, the first two entries drive the two reference panels. At
                // least two air reference measurements must exist, or the indexer throws.
                this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings1 = referenceMeasurementsEnabled[0].Value;
                this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings2 = referenceMeasurementsEnabled[1].Value;
                // The shared reference settings stay enabled while either panel is editable.
                this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings = this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings1 || this.measurementsManager.AirReferenceMeasurements.EnableReferenceSettings2;
                // General settings are enabled only if every available reference is editable. With
                // no available references, All returns true.
                this.measurementsManager.AirReferenceMeasurements.EnableGeneralSettings = referenceMeasurementsEnabled.Where(kv => this.measurementsManager.AvailableReferenceMeasurements.Contains(kv.Key)).All(r => r.Value);
            }
        }

        /// <summary>
        /// Enables or disables each measurement's settings control one by one; the graph item and
        /// other children are skipped.
        /// </summary>
        private void ChangeMeasurementsNavigationStatus()
        {
            var materialMeasurementsPane = this.MaterialMeasurements;
            var generalSettings = this.generalSettingsManager.GeneralSettings;
            materialMeasurementsPane.Items.ToList().ForEach(item =>
            {
                if (!(item.Content is MeasurementSettings measurementSettings))
                {
                    return;
                }

                // A measurement counts as executing when it is in ActiveMeasurements; a null list
                // means none are.
                var isExecuting = this.executionManager.ActiveMeasurements?.FirstOrDefault(m => m == measurementSettings.Measurement) != null;
                // Results lock a measurement unless settings are unlocked, the same rule as the
                // other sections.
                var measurementIsLocked = measurementSettings.Measurement.ContainsResults && !generalSettings.UnlockSettings;
                measurementSettings.ApplyAccess(!(measurementIsLocked || isExecuting));
            });
        }

        /// <summary>
        /// Detaches from the data managers that are about to be replaced. Every step is
        /// null-checked because the first call happens before any manager has been fetched.
        /// </summary>
        private void UnsubscribeEventHandler()
        {
            if (this.executionManager != null)
            {
                this.executionManager.PropertyChanged -= this.ExecutionManager_PropertyChanged;
            }

            if (this.measurementsManager?.Measurements.MeasurementCollection != null)
            {
                this.measurementsManager.Measurements.MeasurementCollection.CollectionChanged -= this.MeasurementCollection_CollectionChanged;
            }

            if (this.measurementsManager?.AirReferenceMeasurements?.Measurements != null)
            {
                this.measurementsManager.AirReferenceMeasurements.Measurements.CollectionChanged -= this.AirReferenceMeasurements_CollectionChanged;
                // Per-item subscriptions on existing air reference measurements are removed as
                // well as the collection subscription.
                this.measurementsManager.AirReferenceMeasurements.Measurements.ToList().ForEach(m => m.PropertyChanged -= this.AirReferenceMeasurement_PropertyChanged);
            }

            if (this.generalSettingsManager?.TestCellSettings != null)
            {
                ((INotifyPropertyChanged)this.generalSettingsManager.TestCellSettings).PropertyChanged -= this.TestCellSettings_PropertyChanged;
            }

            if (this.generalSettingsManager?.GeneralSettings != null)
            {
                this.generalSettingsManager.GeneralSettings.PropertyChanged -= this.GeneralSettings_PropertyChanged;
            }

            this.SpectanoApp.GlobalDataManager.SuitesInitialized -= this.GlobalDataManager_SuitesInitialized;
        }

        /// <summary>
        /// Attaches to the freshly fetched managers. Existing air reference measurements are
        /// subscribed one by one here; ones added later are handled by
        /// AirReferenceMeasurements_CollectionChanged.
        /// </summary>
        private void SubscribeEventHandler()
        {
            this.measurementsManager.Measurements.MeasurementCollection.CollectionChanged += this.MeasurementCollection_CollectionChanged;
            this.measurementsManager.AirReferenceMeasurements.Measurements.CollectionChanged += this.AirReferenceMeasurements_CollectionChanged;
            this.measurementsManager.AirReferenceMeasurements.Measurements.ToList().ForEach(m => m.PropertyChanged += this.AirReferenceMeasurement_PropertyChanged);
            this.generalSettingsManager.TestCellSettings.PropertyChanged += this.TestCellSettings_PropertyChanged;
            this.generalSettingsManager.GeneralSettings.PropertyChanged += this.GeneralSettings_PropertyChanged;

            this.executionManager.PropertyChanged += this.ExecutionManager_PropertyChanged;

            // When IsSuitesInitialized is false, the device handlers are attached at once. When it
            // is true, attaching waits for the next SuitesInitialized event.
            if (!this.SpectanoApp.GlobalDataManager.IsSuitesInitialized)
            {
                this.PrepareDeviceManager();
            }
            else
            {
                this.SpectanoApp.GlobalDataManager.SuitesInitialized += this.GlobalDataManager_SuitesInitialized;
            }
        }

        /// <summary>
        /// Only changes to the list of running measurements affect the lock states.
        /// </summary>
        private void ExecutionManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExecutionManager.ActiveMeasurements))
            {
                this.UpdateChangingRights();
            }
        }

        /// <summary>
        /// Unsubscribing first keeps handlers off discarded managers and stops them from being
        /// attached twice on repeated ready events.
        /// </summary>
        private void PrepareMeasurementsManager()
        {
            this.UnsubscribeEventHandler();

            // Get DataManagers after LoadAsync
            this.measurementsManager = this.SpectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
            this.calibrationManager = this.SpectanoApp.GlobalDataManager.Get<CalibrationManager>(true);
            this.executionManager = this.SpectanoApp.GlobalDataManager.Get<ExecutionManager>(true);
            this.generalSettingsManager = this.SpectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true);
            this.SubscribeEventHandler();
        }

        /// <summary>
        /// Attaches the device handlers once the suites report they are initialized.
        /// </summary>
        private void GlobalDataManager_SuitesInitialized(object sender, EventArgs e)
        {
            this.PrepareDeviceManager();
        }

        /// <summary>
        /// Toggling UnlockSettings changes every lock rule, so all rights are recomputed.
        /// </summary>
        private void GeneralSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Common.Settings.GeneralSettings.UnlockSettings))
            {
                this.UpdateChangingRights();
            }
        }

        /// <summary>
        /// Both device events lead to UpdateChangingRights. Each call adds another pair of handlers
        /// to the task handler.
        /// </summary>
        private void PrepareDeviceManager()
        {
            this.SpectanoApp.DeviceManager.SpectanoMeasurementTaskHandler.StatusChanged += this.SpectanoMeasurementTaskHandler_StatusChanged;
            this.SpectanoApp.DeviceManager.SpectanoMeasurementTaskHandler.ExecutionCompleted += (object sender, ExecutionCompletedEventArgs args) => this.UpdateChangingRights();
        }

        /// <summary>
        /// Keeps the IsCompleted subscription in step with the air reference collection. Add
        /// subscribes the new items and Remove unsubscribes the old ones; other actions change
        /// nothing.
        /// </summary>
        private void AirReferenceMeasurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    ((Common.Settings.Measurement)item).PropertyChanged += this.AirReferenceMeasurement_PropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var item in e.OldItems)
                {
                    ((Common.Settings.Measurement)item).PropertyChanged -= this.AirReferenceMeasurement_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Completing an air reference measurement can lock its settings, so rights are recomputed.
        /// </summary>
        private void AirReferenceMeasurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Common.Settings.Measurement.IsCompleted))
            {
                this.UpdateChangingRights();
            }
        }

        private void SpectanoMeasurementTaskHandler_StatusChanged(Status devStatus)
        {
            this.UpdateChangingRights();
        }

        /// <summary>
        /// Mirrors the material measurement collection into the navigation pane. Other actions such
        /// as Replace or Reset are not mirrored.
        /// </summary>
        private void MeasurementCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var measurement in e.NewItems)
                {
                    this.AppendMeasurementToNavigationPane(measurement as Common.Settings.Measurement);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var measurement in e.OldItems)
                {
                    this.RemoveMeasurementFromNavigationPane(measurement as Common.Settings.Measurement);
                }
            }
        }

        /// <summary>
        /// nameof on this member access yields just "SelectedTestCellSettingsId".
        /// </summary>
        private void TestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(this.generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId))
            {
                this.UpdateReferenceNavigationPane();
            }
        }

        /// <summary>
        /// Shows the reference section only when the selected test cell is not the "other" setting.
        /// When it is missing, it is inserted right before Material Measurements. For example, with
        /// General, Test Cell, Sweep and Material at indexes 0 to 3, it goes to index 3, ahead of
        /// Material.
        /// </summary>
        private void UpdateReferenceNavigationPane()
        {
            var isReferenceInPaneAlready = this.NavigationPane.Items.Any(item => item == this.ReferenceMeasurements);
            if (this.generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId == CommonDefinitions.OtherTestSettingsId)
            {
                if (isReferenceInPaneAlready)
                {
                    this.NavigationPane.Items.Remove(this.ReferenceMeasurements);
                }
            }
            else if (!isReferenceInPaneAlready)
            {
                var materialMeasurementPosition = this.NavigationPane.Items.IndexOf(this.MaterialMeasurements);
                this.NavigationPane.Items.Insert(materialMeasurementPosition, this.ReferenceMeasurements);
            }
        }

        /// <summary>
        /// Replaces the static Options and About commands with instances bound to this manager,
        /// then initializes the other command groups with the app.
        /// </summary>
        private void PrepareCommands()
        {
            CommonCommands.Options = new SolbeLor.Tools.GUI.Helper.DelegateCommand(
                () =>
                {
                    DialogWindow optionsWindow = null;
                    try
                    {
                        // The backstage menu is closed before the options dialog opens.
                        if (this.SpectanoApp.MainWindowManager.IsMenuOpen)
                        {
                            this.SpectanoApp.MainWindowManager.IsMenuOpen = false; // close the backstage menu.
                        }

                        var newDialog = new GlobalOptions(this.SpectanoApp);
                        optionsWindow = GuiComponents.Windows.OptionsWindow.GetOptionsWindow(this.Window, newDialog);
                        // Settings are saved only when the dialog returns true. The finally block
                        // closes the options window on every path, including exceptions.
                        if (optionsWindow.ShowModalDialog(this.Window) == true)
                        {
                            newDialog.Save();
                        }
                    }
                    finally
                    {
                        optionsWindow?.Close();
                    }
                },
                null);

            CommonCommands.About = new SolbeLor.Tools.GUI.Helper.DelegateCommand(
                () =>
                {
                    // Selects the About tab recorded in InitializeWorkingBackstage and opens the
                    // backstage.
                    this.Window.Backstage.SelectedIndex = this.aboutIndex;
                    this.Window.IsMenuOpen = true;
                },
                null);

            FileCommands.Initialize(this.SpectanoApp);
            MeasurementCommands.Initialize(this.SpectanoApp);
            SweepSettingsCommands.Initialize(this.SpectanoApp);
            CalibrationCommands.Initialize(this.SpectanoApp);
            ChartCommands.Initialize(this.SpectanoApp);

            // Connect recently-files-list to command.
            this.OpenFileCommand = FileCommands.OpenRecent;

            // The Open command and the recently-used list use different file commands.
            this.OpenCommand = FileCommands.OpenFile;
        }

        /// <summary>
        /// Asks to save only when the container has unsaved changes. Cancel in that dialog (or
        /// closing it) keeps the window open. Otherwise the file is closed and the data manager
        /// shut down. Settings are saved on every path.
        /// </summary>
        private async void Window_Closing(object sender, CancelEventArgs e)
        {
            // The second Closing event, raised from the finally block below, exits here and lets
            // the window close.
            if (this.isReadyToClose)
            {
                return;
            }

            // Stops title updates while the save and shutdown run.
            this.isClosing = true;
            bool cancel = false;

            try
            {
                if (this.FileContainer != null && this.FileContainer.HasContentChanged)
                {
                    // The window waits for the answer and the save: its close is cancelled before the
                    // first await and done again once they have finished.
                    e.Cancel = true;
                    // AskSaveFileAsync returns false only for Cancel, for closing the dialog, or
                    // for a save that was cancelled. Discard counts as true.
                    cancel = !await this.AskSaveFileAsync().ConfigureAwait(true);

                    if (!cancel)
                    {
                        await this.FileManager.CloseFileAsync(this.FileContainer).ConfigureAwait(true);
                        await this.SpectanoApp.GlobalDataManager.ShutDownAsync().ConfigureAwait(true);
                    }

                    // The return still passes through finally, which settles the flags and
                    // re-closes the window if needed.
                    return;
                }

                // With no unsaved changes, e.Cancel stays false. The async handler returns to WPF
                // at this await, so the window closes while the shutdown finishes.
                await this.SpectanoApp.GlobalDataManager.ShutDownAsync().ConfigureAwait(true);
            }
            catch (Exception exp)
            {
                // Failures are logged as warnings. If the close had already been deferred and not
                // cancelled, finally still closes the window.
                Log.Write(() => exp.ToString(), "Generic", LogLevel.Warning, this, exp);
            }
            finally
            {
                // A cancelled close turns title updates back on.
                this.isClosing = !cancel;
                // User settings are saved whether the close goes ahead or not.
                Properties.Settings.Default.Save();
                if (e.Cancel && !cancel)
                {
                    // Set before the queued Close, so the next Closing event returns at once
                    // instead of asking again.
                    this.isReadyToClose = true;
                    // Close is queued on the dispatcher rather than called from inside this
                    // handler.
                    this.Window.Dispatcher.InvokeAsync(this.Window.Close);
                }
            }
        }

        /// <summary>
        /// Releases any power request made in Initialize once the window is gone.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            this.SpectanoApp.PowerRequests.ClearRequests();
            Log.Write(() => $"{nameof(SpectanoMainWindowManager)}.{nameof(this.Window_Closed)}: DisableHibernateMode = ClearRequests", "Generic", LogLevel.Info);
        }

        /// <summary>
        /// Builds the backstage between BeginInit and EndInit. With the welcome screen, the full
        /// working backstage is built only on the first open-state change of the Fluent backstage,
        /// and a captured local flag makes sure that happens once.
        /// </summary>
        private void PrepareBackstage(bool prepareWelcomeBackstage)
        {
            // The backstage starts open only when the welcome screen is shown.
            this.Window.IsMenuOpen = prepareWelcomeBackstage;

            var startupBackstage = this.Window.Backstage;
            bool isWorkingBackstageInitialized = false;

            startupBackstage.BeginInit();

            // The ribbon tabs and the empty navigation pane are created before the backstage
            // items.
            this.PrepareSpectanoTabs();
            this.PrepareNavigationPane();

            var backstage = (Fluent.Backstage)this.Window.Ribbon.Menu;
            if (prepareWelcomeBackstage)
            {
                // Working Backstage is initialized in IsOpenChanged event for performance improvement on startup.
                this.InitializeWelcomeBackstage(startupBackstage);
            }
            else
            {
                this.InitializeWorkingBackstage(startupBackstage);
                isWorkingBackstageInitialized = true;
            }

            startupBackstage.EndInit();

            backstage.IsOpenChanged += async (s, e) =>
            {
                // Animation is turned back on at every open or close, since the welcome screen
                // turns it off.
                backstage.IsOpenAnimationEnabled = true;
                if (isWorkingBackstageInitialized)
                {
                    return;
                }

                isWorkingBackstageInitialized = true;

                startupBackstage.BeginInit();
                // Waits half a second, inside BeginInit and EndInit, before replacing the welcome
                // items with the working ones.
                await Task.Delay(500).ConfigureAwait(true);
                this.InitializeWorkingBackstage(startupBackstage);
                startupBackstage.EndInit();
            };
        }

        /// <summary>
        /// Clears and refills the backstage with the working entries: New, Open, Recent Files,
        /// Save, Save As, Analysis, Options, About and Exit.
        /// </summary>
        private void InitializeWorkingBackstage(StartScreenBackstageTabControl backstage)
        {
            backstage.Items.Clear();
            // The assembly name replacement table is cleared here so that each rebuild starts from
            // an empty table.
            AboutDetails.AssemblyNameReplacements.Clear();
            backstage.Items.Add(this.CreateBackstageButton(ControlLabels.New, command: FileCommands.CreateBlankTest));
            backstage.Items.Add(this.CreateBackstageButton(ControlLabels.Open, isDefinitive: false, command: FileCommands.OpenFile));
            backstage.Items.Add(this.CreateBackstageTabItem(ControlLabels.StartScreenRecentFiles, new RecentFilesList(this.RecentFiles, this, Properties.Settings.Default.RecentFilesCount)));
            // Save and Save As pass a SaveBehavior with IsMenuOpen set to true.
            backstage.Items.Add(this.CreateBackstageButton(ControlLabels.Save, isDefinitive: false, command: FileCommands.SaveFile, commandParameter: new SaveBehavior { IsMenuOpen = true }));
            backstage.Items.Add(this.CreateBackstageButton(ControlLabels.SaveAs, isDefinitive: false, command: FileCommands.SaveAs, commandParameter: new SaveBehavior { IsMenuOpen = true }));

            backstage.Items.Add(this.CreateBackstageTabItem(ControlLabels.Analysis, new OpenAnalysisControl { Margin = new Thickness(25), }));

            backstage.Items.Add(this.CreateBackstageButton(ControlLabels.Options, command: CommonCommands.Options));

            // ItemCollection.Add returns the index of the new item; the About command uses it.
            this.aboutIndex = backstage.Items.Add(new BackstageTabItem
            {
                Header = ControlLabels.About,
                Content = new AboutControl(CommonDefinitions.CopyRightStartDate, DateTime.Parse(Properties.Resources.BuildDate)),
            });
            AboutDetails.AssemblyNameReplacements.Add("Dirana", "Spectano");

            var close = this.CreateBackstageButton(ControlLabels.ExitApplication);
            backstage.Items.Add(close);

            // Exit has no command; the click closes the window, which goes through Window_Closing.
            close.Click += (object sender, RoutedEventArgs args) => this.Window.Close();

            ((Fluent.Backstage)this.Window.Ribbon.Menu).CloseOnEsc = true;

            // The status text shows Ready once the working backstage exists.
            this.RightStatusBarText = StatusMessages.Ready;

            backstage.UseCustomHeader = false;
        }

        /// <summary>
        /// Sets up the start screen: it cannot be closed with Esc, opens without animation, and
        /// uses a custom header.
        /// </summary>
        private void InitializeWelcomeBackstage(StartScreenBackstageTabControl backstage)
        {
            var fluentBackstageMenu = (Fluent.Backstage)this.Window.Ribbon.Menu;
            fluentBackstageMenu.CloseOnEsc = false;
            fluentBackstageMenu.IsOpenAnimationEnabled = false;

            backstage.UseCustomHeader = true;
            backstage.Items.Clear();

            backstage.Items.Add(this.CreateBackstageTabItem(ControlLabels.StartScreenStart, new SelectMode()));
            // Recent files are placed between the Start tab and the Open Other File entry.
            this.PlaceRecentFileMenu(backstage);
            backstage.Items.Add(new SeparatorTabItem());
            backstage.Items.Add(this.CreateBackstageButton(new IconTextPanel(ControlLabels.OpenOtherFile, "Icons.Inverted.Open"), isDefinitive: false, command: FileCommands.OpenFile));
            backstage.Items.Add(new SeparatorTabItem());
            backstage.Items.Add(this.CreateBackstageButton(new IconTextPanel(ControlLabels.OpenManual, "Icons.Inverted.Manual"), isDefinitive: false, command: FileCommands.OpenManual));
        }

        /// <summary>
        /// Marking ContextMenuOpening as handled suppresses any context menu on backstage buttons.
        /// </summary>
        private Button CreateBackstageButton(object header, object content = null, bool isDefinitive = true, ICommand command = null, object commandParameter = null)
        {
            var button = new Button
            {
                Header = header,
                Content = content,
                IsDefinitive = isDefinitive,
                Command = command,
                CommandParameter = commandParameter,
            };
            button.ContextMenuOpening += (s, e) => e.Handled = true;

            return button;
        }

        /// <summary>
        /// Tab items suppress their context menu in the same way as the buttons.
        /// </summary>
        private BackstageTabItem CreateBackstageTabItem(object header, object content)
        {
            var button = new BackstageTabItem
            {
                Header = header,
                Content = content,
            };
            button.ContextMenuOpening += (s, e) => e.Handled = true;

            return button;
        }

        private void PrepareSpectanoTabs()
        {
            // RibbonManager is null before Initialize, so this call may do nothing.
            this.RibbonManager?.AddSpectanoTabs();
        }

        private void PrepareNavigationPane()
        {
            // Replaces the navigation pane with a new one hosted in contentPanel.
            this.NavigationPane = this.navigationPaneHelper.CreateNavigationPane(this.contentPanel);
        }

        /// <summary>
        /// Rebuilds the whole navigation pane for the current data: General, Test Cell and Sweep
        /// settings, then Reference Measurements with its settings and graph children, then
        /// Material Measurements with one item per measurement and a graph item at the end.
        /// </summary>
        private void PrepareNavigationPaneItems()
        {
            this.ResetNavigationPane();

            // Fetches the measurements manager directly, with the same call
            // PrepareMeasurementsManager uses.
            var measurementsManager = this.SpectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);

            this.GeneralTestSettings = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, null),
                header: ControlLabels.GeneralTestSettings,
                addAdditionalItem: false,
                content: new GeneralTestSettings(this.SpectanoApp));
            this.NavigationPane.Items.Add(this.GeneralTestSettings);

            this.TestCellSettings = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, null),
                header: ControlLabels.TestCellSettingsHeader,
                addAdditionalItem: false,
                content: new TestCellSettings(this.SpectanoApp));
            this.NavigationPane.Items.Add(this.TestCellSettings);

            this.SweepSettings = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, null),
                header: ControlLabels.SweepSettingsHeader,
                addAdditionalItem: false,
                content: new SweepSettings(this.SpectanoApp));
            this.NavigationPane.Items.Add(this.SweepSettings);

            this.ReferenceMeasurements = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, null),
                header: ControlLabels.ReferenceMeasurements,
                addAdditionalItem: false,
                "Icons.Colored.New.Calibration.Small",
                "Icons.Inverted.New.Calibration.Small",
                content: new ReferenceMeasurementInstructionsControl(this.SpectanoApp));
            // Both sections with children start expanded.
            this.ReferenceMeasurements.IsExpanded = true;
            this.NavigationPane.Items.Add(this.ReferenceMeasurements);

            this.ReferenceMeasurementsReferenceSettings = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, this.ReferenceMeasurements),
                header: ControlLabels.ReferenceSettingsHeader,
                addAdditionalItem: false,
                "Icons.Colored.New.ReferenceSettings.Small",
                "Icons.Inverted.New.ReferenceSettings.Small",
                content: new AirReferenceSettings(this.SpectanoApp, measurementsManager.AirReferenceMeasurements));
            this.ReferenceMeasurements.Items.Add(this.ReferenceMeasurementsReferenceSettings);

            this.ReferenceMeasurementsGraphAndResultsTable = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, this.ReferenceMeasurements),
                header: ControlLabels.GraphAndResultTable,
                addAdditionalItem: false,
                "Icons.Colored.GraphAndResults.Small",
                "Icons.Inverted.GraphAndResults.Small",
                content: new ChartPanel(this.SpectanoApp, ChartView.AirReference),
                additionalItem: new FormatChartPanel(this.SpectanoApp, ChartView.AirReference));
            this.ReferenceMeasurements.Items.Add(this.ReferenceMeasurementsGraphAndResultsTable);

            this.MaterialMeasurements = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, null),
                header: ControlLabels.MaterialMeasurements,
                addAdditionalItem: false,
                "Icons.Colored.MaterialAnalysis.Small",
                "Icons.Inverted.MaterialAnalysis.Small",
                content: new MeasurementInstructionsControl(this.SpectanoApp));
            this.MaterialMeasurements.IsExpanded = true;
            this.NavigationPane.Items.Add(this.MaterialMeasurements);

            this.NavigationPane.MouseDoubleClick += this.NavigationPane_MouseDoubleClick;
            this.NavigationPane.SelectedItemChanged += this.NavigationPane_SelectedItemChanged;

            // Measurement items come first and the graph item last.
            // AppendMeasurementToNavigationPane relies on that order.
            this.AddSectionsToNavigationPane(measurementsManager.Measurements, this.MaterialMeasurements);

            // Hide by default
            this.SidebarRight.Visibility = Visibility.Hidden;

            // May remove the reference section again, depending on the selected test cell.
            this.UpdateReferenceNavigationPane();

            // default selected element is the first element
            this.NavigationPane.Items.First().IsSelected = true;
        }

        /// <summary>
        /// Points the measurement ribbon buttons at the selected measurement, or at null when
        /// anything else is selected. Command states are then refreshed so CanExecute sees the new
        /// parameter.
        /// </summary>
        private void NavigationPane_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<NavigationPaneItem> e)
        {
            if (this.NavigationPane.SelectedItem?.Content is MeasurementSettings measurementSettings)
            {
                var measurement = measurementSettings.Measurement;
                this.RibbonManager.ButtonDeleteMeasurement.CommandParameter = measurement;
                this.RibbonManager.ButtonCloneMeasurement.CommandParameter = measurement;
                this.RibbonManager.ButtonStartSelectedMeasurement.CommandParameter = measurement;
                this.RibbonManager.ButtonClearMeasurementResults.CommandParameter = measurement;
                this.RibbonManager.ButtonLoadDataFromDeviceMeasurement.CommandParameter = measurement;
            }
            else
            {
                this.RibbonManager.ButtonDeleteMeasurement.CommandParameter = null;
                this.RibbonManager.ButtonCloneMeasurement.CommandParameter = null;
                this.RibbonManager.ButtonStartSelectedMeasurement.CommandParameter = null;
                this.RibbonManager.ButtonClearMeasurementResults.CommandParameter = null;
                this.RibbonManager.ButtonLoadDataFromDeviceMeasurement.CommandParameter = null;
            }

            UpdateCommandExecutionStates();
        }

        /// <summary>
        /// Double clicks over the additional items area do not rename.
        /// </summary>
        private void NavigationPane_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!this.NavigationPane.IsMouseOverAdditionalItems())
            {
                ApplyRenameCommandToMouseDoubleClick(this.NavigationPane.SelectedItem);
            }
        }

        /// <summary>
        /// Clears all items and the double-click handler before a rebuild.
        /// </summary>
        private void ResetNavigationPane()
        {
            // Because we Reset the Navigation pane events are deleted two.
            this.NavigationPane.MouseDoubleClick -= this.NavigationPane_MouseDoubleClick;
            this.NavigationPane.Items.Clear();
        }

        /// <summary>
        /// Adds every existing measurement under the parent, then the Material graph and result
        /// table item as its last child.
        /// </summary>
        private void AddSectionsToNavigationPane(Common.Settings.Measurements measurements, NavigationPaneItem parent)
        {
            foreach (var measurement in measurements.MeasurementCollection)
            {
                this.AddMeasurementToNavigationPane(parent, measurement);
            }

            this.MaterialMeasurementsGraphAndResultsTable = this.navigationPaneHelper.GetNavigationPaneItem(
                data: (this.NavigationPane, parent),
                header: ControlLabels.GraphAndResultTable,
                addAdditionalItem: false,
                "Icons.Colored.GraphAndResults.Small",
                "Icons.Inverted.GraphAndResults.Small",
                content: new ChartPanel(this.SpectanoApp, ChartView.Measurement),
                additionalItem: new FormatChartPanel(this.SpectanoApp, ChartView.Measurement));
            parent.Items.Add(this.MaterialMeasurementsGraphAndResultsTable);
        }

        /// <summary>
        /// Builds a measurement item the same way AppendMeasurementToNavigationPane does, but adds
        /// it at the end, since the graph item does not exist yet during a rebuild.
        /// </summary>
        private void AddMeasurementToNavigationPane(NavigationPaneItem parent, Common.Settings.Measurement measurement)
        {
            ContextMenu contextMenu = this.PrepareMeasurementContextMenu(measurement);

            var measurementItem = this.navigationPaneHelper.GetNavigationPaneItem(
                (this.NavigationPane, parent),
                measurement.MeasurementName,
                false,
                MeasurementIcon(false, this.calibrationManager.ActiveAirReference, measurement.ContainsResults),
                content: new MeasurementSettings(this.SpectanoApp, measurement));

            measurementItem.IconSelectedResource = MeasurementIcon(true, this.calibrationManager.ActiveAirReference, measurement.ContainsResults);
            measurementItem.ContextMenu = contextMenu;

            parent.Items.Add(measurementItem);
            measurement.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Common.Settings.Measurement.MeasurementName))
                {
                    measurementItem.Header = measurement.MeasurementName;
                }

                // Separate if blocks instead of else-if; each property name matches at most one of
                // them.
                if (e.PropertyName == nameof(Common.Settings.Measurement.IsCompleted))
                {
                    this.UpdateChangingRights();
                    this.UpdateMeasurementItems();
                }
            };
        }

        /// <summary>
        /// Builds a measurement's context menu. Opened selects the owning navigation item and sets
        /// the open flag; Closed clears the flag.
        /// </summary>
        private ContextMenu PrepareMeasurementContextMenu(Common.Settings.Measurement measurement)
        {
            ContextMenu contextMenu = this.navigationPaneHelper.CreateMeasurementContextMenu(measurement);

            // Because of bug, that the parent navigation pane item could not be collapsed, if switch to an item in another category;
            contextMenu.Opened += (sender, args) =>
            {
                ControlExtensions.TrySelectNavigationItem((ContextMenu)sender);
                this.isMeasurementContextMenuOpened = true;
            };
            contextMenu.Closed += (sender, args) =>
            {
                this.isMeasurementContextMenuOpened = false;
            };

            return contextMenu;
        }

        /// <summary>
        /// Shows the no-drop cursor unless the first dropped path exists and is a valid suite file.
        /// Data that is not a file drop is left alone. Only the first path is checked.
        /// </summary>
        private void SpectanoMainWindowManager_DragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length >= 1 && File.Exists(files[0]))
            {
                // A valid file keeps the default drag effect.
                if (IsValidFile(files[0]))
                {
                    return;
                }

                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
            else
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the first dropped path when it is a valid suite file, as a recent file is opened
        /// (OpenFileAsync, not while a measurement runs).
        /// </summary>
        private void SpectanoMainWindowManager_Drop(object sender, DragEventArgs e)
        {
            // Every condition must hold, including CanExecute of the open command; otherwise the
            // drop is left unhandled.
            if (e.Data.GetData(DataFormats.FileDrop) is string[] files && files.Length >= 1 && File.Exists(files[0])
                && IsValidFile(files[0]) && this.OpenFileCommand.CanExecute(files[0]))
            {
                e.Handled = true;
                this.OpenFileCommand.Execute(files[0]);
            }
        }

        /// <summary>
        /// Sets the lock and unlock icons and tooltips. Both items bind their visibility to
        /// UnlockSettings of the current general settings, using converters built with opposite
        /// arguments. It runs on every ready event, so the bindings follow the new settings object.
        /// </summary>
        private void PrepareStatusBarLockStates()
        {
            var lockImage = (Image)this.lockStatus.Content;
            lockImage.SetResourceReference(Image.SourceProperty, "Icons.Colored.New.LockedStatus");
            lockImage.ToolTip = ControlLabels.TestIsLocked;

            var llockImageVisibility = new Binding(nameof(Common.Settings.GeneralSettings.UnlockSettings))
            {
                Source = this.generalSettingsManager.GeneralSettings,
                Converter = new BooleanToVisibilityConverter(false),
            };
            this.lockStatus.SetBinding(UIElement.VisibilityProperty, llockImageVisibility);

            var unlockImage = (Image)this.unlockStatus.Content;
            unlockImage.SetResourceReference(Image.SourceProperty, "Icons.Colored.New.UnlockedStatus");
            unlockImage.ToolTip = ControlLabels.TestIsUnlocked;

            var unlockImageVisibility = new Binding(nameof(Common.Settings.GeneralSettings.UnlockSettings))
            {
                Source = this.generalSettingsManager.GeneralSettings,
                Converter = new BooleanToVisibilityConverter(true),
            };
            this.unlockStatus.SetBinding(UIElement.VisibilityProperty, unlockImageVisibility);
        }

        /// <summary>
        /// Shows the busy state, opens and checks the file, records it as recent, and rebuilds the
        /// data manager. isMenuOpen stays true only for a missing file, a failed data manager or an
        /// exception; then the backstage reopens in finally. A null or blank path skips the
        /// existence check and the recent list.
        /// </summary>
        public override async Task<bool> OpenFileAsync(string path, Func<Task<bool>> discardUnsavedChanges = null, bool isTemplate = false)
        {
            await this.PrepareFileOpenAsync().ConfigureAwait(true);

            bool isMenuOpen = true;
            bool loadSuccessfully = false;
            try
            {
                // A given path that does not exist shows the not-found dialog and returns false.
                if (!string.IsNullOrWhiteSpace(path) && !File.Exists(path))
                {
                    this.ShowCouldNotOpenFileDialog(ControlLabels.FileNotFoundInstruction, path);
                    return false;
                }

                // Without a callback, unsaved changes are handled by the save prompt.
                if (!await this.OpenAndCheckFileAsync(path, discardUnsavedChanges ?? this.AskSaveFileAsync, isTemplate).ConfigureAwait(true))
                {
                    // When the open or version check fails, the menu is left closed.
                    isMenuOpen = false;
                    return false;
                }

                if (!string.IsNullOrWhiteSpace(path))
                {
                    await this.RecentFiles.AddFileAsync(path).ConfigureAwait(false);
                }

                // A failed rebuild shows the same not-found message as a missing file.
                if (!await this.PrepareGlobalDataManagerAsync().ConfigureAwait(true))
                {
                    this.ShowCouldNotOpenFileDialog(ControlLabels.FileNotFoundInstruction, path);
                    return false;
                }

                isMenuOpen = false;
                loadSuccessfully = true;
                if (this.FileContainer is FileContainerBase fileBase)
                {
                    var settings = this.FileContainer.GetFile<Common.Settings.GeneralSettings>();
                    // Marks the container as changed when ConvertedFromFileVersion is non-empty
                    // and differs from FileVersion. The title then shows the unsaved marker and
                    // closing asks to save.
                    fileBase.HasContentChanged = !string.IsNullOrEmpty(settings.ConvertedFromFileVersion) && settings.FileVersion != settings.ConvertedFromFileVersion;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged as an error and shown with its message; the method
                // returns false.
                Log.Write(() => ControlLabels.ErrorDuringOpeningFile ?? string.Empty, "Generic", LogLevel.Error, null, ex);
                this.ShowCouldNotOpenFileDialog(ControlLabels.ErrorDuringOpeningFile, path, ex.Message);
                return false;
            }
            finally
            {
                // Busy and white-out states are cleared on the GUI thread on every path.
                if (this.Window?.Dispatcher != null)
                {
                    await this.Window.Dispatcher.InvokeAsync(() => { this.EndFileOpen(isMenuOpen); });
                }

                // Lock states are recomputed only when the load succeeded.
                if (loadSuccessfully)
                {
                    this.UpdateChangingRights();
                }
            }
        }

        /// <summary>
        /// Opens a container that is already loaded. Conversion is silent, a file that is too new
        /// is rejected without a message, and null returns false. EndFileOpen runs with its
        /// default, so the backstage is left closed.
        /// </summary>
        public override async Task<bool> OpenFileAsync(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer file)
        {
            bool loadSuccessfully = false;
            await this.PrepareFileOpenAsync().ConfigureAwait(true);
            try
            {
                if (file == null)
                {
                    return false;
                }

                Common.Settings.GeneralSettings readFileVersion = ReadGeneralSettings(file);
                // IsFileConversionAllowed is true for null settings, so IsFileTooNew is reached
                // only with settings present.
                if (IsFileConversionAllowed(readFileVersion))
                {
                    loadSuccessfully = await this.ConvertFileAsync(file, silent: true).ConfigureAwait(true);
                    if (!loadSuccessfully)
                    {
                        return false;
                    }
                }
                else if (IsFileTooNew(readFileVersion))
                {
                    return false;
                }

                // The container is assigned only after the version checks pass.
                this.FileContainer = file;
                loadSuccessfully = await this.PrepareGlobalDataManagerAsync().ConfigureAwait(true);
                return loadSuccessfully;
            }
            finally
            {
                if (this.Window?.Dispatcher != null)
                {
                    await this.Window.Dispatcher.InvokeAsync(() => { this.EndFileOpen(); });
                }

                if (loadSuccessfully)
                {
                    this.UpdateChangingRights();
                }
            }
        }

        /// <summary>
        /// Opens through the base class and then checks the version. Conversion failure, or a file
        /// that is too new, restores the previous container and returns false. The previous file is
        /// closed only after the new one has passed.
        /// </summary>
        protected virtual async Task<bool> OpenAndCheckFileAsync(string path, Func<Task<bool>> discardUnsavedChanges, bool isTemplate)
        {
            var oldFile = this.FileContainer;
            if (!await base.OpenFileAsync(path, discardUnsavedChanges ?? this.AskSaveFileAsync, isTemplate).ConfigureAwait(false))
            {
                return false;
            }

            // A null path is a new blank test; its general settings are created and stamped before
            // the version is read.
            if (path == null)
            {
                InitializeGeneralSettings(this.FileContainer);
            }

            Common.Settings.GeneralSettings readFileVersion = ReadGeneralSettings(this.FileContainer);
            if (IsFileConversionAllowed(readFileVersion))
            {
                // Conversion here is not silent, so a failure shows the incompatibility message.
                if (!await this.ConvertFileAsync(this.FileContainer, silent: false))
                {
                    this.FileContainer = oldFile;
                    return false;
                }
            }
            else if (IsFileTooNew(readFileVersion))
            {
                if (this.Window?.Dispatcher != null)
                {
                    await this.Window?.Dispatcher?.InvokeAsync(() =>
                    {
                        // The message box is shown on the GUI thread.
                        MessageDialog.Show(ControlLabels.FileWasCreatedWithNewerVersion, ControlLabels.VersionIncompatible, MessageBoxButton.OK, MessageBoxImage.Information);
                    });
                }

                this.FileContainer = oldFile;
                return false;
            }

            // The old container is closed last, once the new one is in place.
            await this.FileManager.CloseFileAsync(oldFile).ConfigureAwait(false);
            return true;
        }

        protected override SolbeLor.Tools.FileManagement.FileManager CreateFileManager()
        {
            // The backup directory is resolved only when backups are active; otherwise null is
            // passed with the backup interval.
            return new SolbeLor.Tools.FileManagement.FileManager(Properties.Settings.Default.ActivateBackup ? PathHelper.ResolvePath(Properties.Settings.Default.BackupDirectory, true) : null, Properties.Settings.Default.BackupInterval);
        }

        /// <summary>
        /// Stamps a new file with the UTC creation time, the current file version and this
        /// assembly's version.
        /// </summary>
        private static void InitializeGeneralSettings(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer file)
        {
            var settings = file.GetOrCreateFile<Common.Settings.GeneralSettings>();
            settings.DateCreated = DateTime.UtcNow;
            settings.FileVersion = Common.Settings.GeneralSettings.CurrentFileVersion.ToString();
            settings.SoftwareVersion = typeof(SpectanoMainWindowManager).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// A file is valid when its lower-cased extension equals the configured suite extension
        /// exactly and DotNetZip accepts it as a zip archive. The configured extension is not
        /// lower-cased here, so it has to be lower case to match. Any exception means not valid.
        /// </summary>
        private static bool IsValidFile(string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    return false;
                }

                return System.IO.Path.GetExtension(fileName).ToLower() == Common.Properties.Settings.Default.SpectanoFileExtension
                    && Ionic.Zip.ZipFile.CheckZip(fileName);
            }
            catch
            {
                return false; // if whatever happens, return false and don't show the information box.
            }
        }

        /// <summary>
        /// Compares parsed versions: for example, "2.1" against a current 2.0 is too new. A
        /// FileVersion that cannot be parsed throws.
        /// </summary>
        private static bool IsFileTooNew(Common.Settings.GeneralSettings settings)
        {
            return new Version(settings.FileVersion) > Common.Settings.GeneralSettings.CurrentFileVersion;
        }

        /// <summary>
        /// Files without general settings, and files older than the current version, go through
        /// conversion.
        /// </summary>
        private static bool IsFileConversionAllowed(Common.Settings.GeneralSettings settings)
        {
            return settings is null || new Version(settings.FileVersion) < Common.Settings.GeneralSettings.CurrentFileVersion;
        }

        /// <summary>
        /// An IOException while reading gives null; other exceptions propagate.
        /// </summary>
        private static Common.Settings.GeneralSettings ReadGeneralSettings(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer file)
        {
            try
            {
                return file.GetFile<Common.Settings.GeneralSettings>(Common.Settings.GeneralSettings.FileName);
            }
            catch (IOException)
            {
                // Catch is needed to support version 1.31 system settings file format
                return null;
            }
        }

        /// <summary>
        /// Only a Common.SpectanoApp can be rebuilt; other app types return false. The old
        /// GlobalDataManager is disposed and cleared, and a new one is created for the current
        /// container on the thread pool. Its managers are initialized once execution is back on the
        /// original context, and the ready event is raised, which rebuilds the UI.
        /// </summary>
        private async Task<bool> PrepareGlobalDataManagerAsync()
        {
            if (!(this.SpectanoApp is Common.SpectanoApp app))
            {
                return false;
            }

            // The event tree of the ready event is logged at Debug level before it is raised.
            Log.Write(() => app.GlobalDataManagerReady.Manager.DumpEventTree(), nameof(SpectanoMainWindowManager), LogLevel.Debug);

            app.GlobalDataManager?.Dispose();
            app.GlobalDataManager = null;

            // CreateAsync runs on the thread pool; ConfigureAwait(true) resumes on the calling
            // context for InitializeManagers and the ready event.
            await Task.Run(async () => app.GlobalDataManager = await GlobalDataManager.CreateAsync(app, this.FileContainer).ConfigureAwait(false)).ConfigureAwait(true);
            app.GlobalDataManager.InitializeManagers();

            // Raising the event runs the ready handler from the constructor, which rebuilds the
            // navigation pane.
            app.GlobalDataManagerReady.Raise(this);

            this.UpdateWindowTitle();
            return true;
        }

        /// <summary>
        /// Formats the message with string.Format, so the format string must have placeholders for
        /// every argument given, such as the path.
        /// </summary>
        private void ShowCouldNotOpenFileDialog(string format, params object[] args)
        {
            this.MainWindow?.Dispatcher?.Invoke(() => MessageDialog.Show(string.Format(format, args), ControlLabels.SuiteCaption, MessageBoxButton.OK, MessageBoxImage.Information));
        }

        /// <summary>
        /// Marks the window busy, adds one white-out level, closes the menu and waits 250 ms before
        /// loading starts.
        /// </summary>
        private async Task PrepareFileOpenAsync()
        {
            this.Window?.Dispatcher?.Invoke(() =>
            {
                this.Window.IsBusy = true;
                this.Window.IsWhiteOut++;
            });
            this.SpectanoApp.MainWindowManager.IsMenuOpen = false;

            await Task.Delay(250).ConfigureAwait(true);
        }

        /// <summary>
        /// White-out and gray-out are reset to zero rather than decremented, so nested opens all
        /// end together.
        /// </summary>
        private void EndFileOpen(bool isMenuOpen = false)
        {
            this.Window.IsMenuOpen = isMenuOpen;
            this.Window.IsBusy = false;
            this.Window.IsWhiteOut = 0;
            this.Window.IsGrayedOut = 0;
            this.Window.TitlebarButtons.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Converts the container in place. With silent set to false, a failed conversion also
        /// shows the incompatibility message.
        /// </summary>
        private async Task<bool> ConvertFileAsync(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer file, bool silent)
        {
            if (!SpectanoSptFileConverter.Convert(file))
            {
                if (!silent)
                {
                    if (this.Window?.Dispatcher != null)
                    {
                        await this.Window?.Dispatcher.InvokeAsync(() =>
                        {
                            MessageDialog.Show(ControlLabels.FileCouldNotBeConvertedToTheCurrentVersion, ControlLabels.VersionIncompatible, MessageBoxButton.OK, MessageBoxImage.Information);
                        });
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only changes to HasContentChanged, Path and IsReadOnly affect the title.
        /// </summary>
        private void FileContent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer.HasContentChanged) ||
                e.PropertyName == nameof(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer.Path) ||
                e.PropertyName == nameof(SolbeLor.Tools.FileManagement.Interfaces.IFileContainer.IsReadOnly))
            {
                this.UpdateWindowTitle();
            }
        }

        /// <summary>
        /// Builds a title such as "Probe" plus the unsaved marker and read-only postfix, followed
        /// by " • ", the test label and the suite name. Without a path it shows the unsaved file
        /// name with the unsaved marker.
        /// </summary>
        private void UpdateWindowTitle()
        {
            if (this.isClosing)
            {
                return;
            }

            // This default title is used whenever the container has no path.
            string fileTitle = ControlLabels.UnsavedFileName + ControlLabels.UnsavedChangesPostfix;
            if (!string.IsNullOrWhiteSpace(this.FileContainer?.Path))
            {
                fileTitle = Path.GetFileNameWithoutExtension(this.FileContainer.Path);
                if (this.FileContainer.HasContentChanged)
                {
                    fileTitle += ControlLabels.UnsavedChangesPostfix;
                }

                if (this.FileContainer.IsReadOnly)
                {
                    fileTitle += ControlLabels.ReadOnlyPostfix;
                }
            }

            // The title is set on the GUI thread.
            this.Window?.Dispatcher?.Invoke(() => this.Window.Title = fileTitle + " • " + CommonMessages.Test + " - " + CommonMessages.SpectanoAnalyzerSuite);
        }

        // Should be called when main window is loaded and shown.
        private async Task<bool> AskSaveFileAsync()
        {
            /*---------------*
             * Ask user for *
             * saving before *
             * opening new file *
            *---------------*/
            // Closing the dialog without a choice counts as Cancel; Discard sets null.
            bool? result = false;

            // Invoke waits for the dispatcher call to return; result is read after that.
            this.Window?.Dispatcher?.Invoke(() =>
            {
                CommandDialog.ShowCommandDialog(
                    this.Window,
                    new List<CommandButton>
                    {
                        new CommandButton { Header = ControlLabels.SaveChangesSave, Command = () => result = true },
                        new CommandButton { Header = ControlLabels.SaveChangesDiscard, Description = ControlLabels.SaveChangesDiscardContent, Command = () => result = null },
                        new CommandButton { Header = ControlLabels.SaveChangesCancel, Command = () => result = false },
                    },
                    ControlLabels.SaveChangesCaption,
                    ControlLabels.SaveChangesMainInstruction,
                    ControlLabels.SaveChangesContent,
                    MessageBoxImage.Exclamation,
                    null);
            });

            // A null result (Discard) gives true; false gives false.
            if (result != true)
            {
                return result != false;
            }

            // The save receives a fresh CancelEventArgs; if it comes back with Cancel set, the
            // caller stops.
            var args = new SaveBehavior { CancelEventArgs = new CancelEventArgs(false) };
            await FileCommands.SaveFile.ExecuteAsync(args).ConfigureAwait(true);

            return !args.CancelEventArgs.Cancel;
        }

        /// <summary>
        /// Adds a Recent Files header and then one button for each recent file, up to the
        /// StartScreenRecentFiles setting. With no recent files it adds a disabled placeholder
        /// button.
        /// </summary>
        private void PlaceRecentFileMenu(ItemsControl backstage)
        {
            backstage.Items.Add(new SeparatorTabItem() { Header = ControlLabels.StartScreenRecentFiles });

            var recentFiles = this.RecentFiles.GetRecentFiles(Properties.Settings.Default.StartScreenRecentFiles);
            if (recentFiles.Count > 0)
            {
                foreach (var path in recentFiles)
                {
                    backstage.Items.Add(this.GetRecentFileButton(path));
                }
            }
            else
            {
                backstage.Items.Add(new Button { Header = StatusMessages.NoRecentFiles, IsDefinitive = false, IsEnabled = false });
            }
        }

        /// <summary>
        /// Builds a start-screen button for a recent file. The file icon is shown only when the
        /// path ends with the suite's extension, compared without case here.
        /// </summary>
        private Button GetRecentFileButton(string path)
        {
            var pathIsASptFile = path.ToLower().EndsWith(Common.Properties.Settings.Default.SpectanoFileExtension.ToLower());
            string icon = pathIsASptFile ? "Icons.Inverted.SpectanoFile" : null;

            // The label shows the file name with its directory, is capped at 300 wide, and uses
            // the full path as its tooltip.
            var labelText = new IconTextPanel(Path.GetFileName(path), icon, Path.GetDirectoryName(path))
            {
                MaxWidth = 300d,
                ToolTip = path,
            };

            var button = new Button { Header = labelText, };
            button.SetResourceReference(FrameworkElement.StyleProperty, "Styles.Button.StartScreenRecentFile");
            button.IsDefinitive = false;

            button.Click += async (s, e) =>
            {
                // The button is disabled while the open runs, so repeated clicks cannot start a
                // second open.
                button.IsEnabled = false;

                // Needed check, if OpenFileAsync fails
                if (await this.OpenFileAsync(path, discardUnsavedChanges: null).ConfigureAwait(true))
                {
                    // The backstage closes only after a successful open; the button is re-enabled
                    // either way.
                    this.SpectanoApp.MainWindowManager.IsMenuOpen = false;
                }

                button.IsEnabled = true;
            };

            return button;
        }
    }
}
