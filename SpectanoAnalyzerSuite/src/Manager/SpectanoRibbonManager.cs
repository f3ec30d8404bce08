/*
 * Builds the Fluent ribbon of the main window and keeps it in step with application state. It
 * creates File, Measurement, References and Graph View tabs, with buttons bound to static command
 * objects. The constructor only subscribes to the app's GlobalDataManagerReady event. That
 * callback hooks SuitesInitialized, and only then are the managers fetched, property-changed
 * handlers attached, and drop-downs, icons and visibility refreshed. Those refreshes dereference
 * the drop-down and tab fields created by AddSpectanoTabs, so the tabs must exist before suites
 * finish initializing. Reference drop-downs list the first one or two air reference measurements
 * by position. Graph View buttons receive the selected chart control as their command parameter.
 */
using Fluent;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.GUI.Windows;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Plugins.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Controls.Chart;
using SpectanoAnalyzerSuite.NavigationPane.Controls;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Button = Fluent.Button;
using MenuItem = Fluent.MenuItem;

namespace SpectanoAnalyzerSuite.Manager
{
    /// <summary>
    /// Owns no window of its own: it takes the Ribbon from the main window for quick-access setup,
    /// and adds tabs through the window manager's RibbonTabs collection.
    /// </summary>
    public class SpectanoRibbonManager
    {
        #region Private fields

        /// <summary>
        /// Registered with GlobalDataManagerReady in the constructor; its callback attaches the
        /// SuitesInitialized handler that does all deferred setup.
        /// </summary>
        private readonly GlobalEventHandler globalDataManagerReadyHandler;

        private readonly SpectanoMainWindowManager mainWindowManager;

        private readonly ISpectanoApp spectanoApp;
        private readonly Fluent.Ribbon ribbon;

        /// <summary>
        /// The four manager fields stay null until the SuitesInitialized handler runs, so the
        /// methods that read them can only work after that point; UpdateChangingRights is the only
        /// one that checks for null.
        /// </summary>
        private CalibrationManager calibrationManager;

        private ExecutionManager executionManager;

        private MeasurementsManager measurementsManager;

        private GeneralSettingsManager generalSettingsManager;

        /// <summary>
        /// Group on the Measurement tab that holds the air reference toggle; kept in a field so
        /// UpdateReferenceRibbon can collapse it together with the References tab.
        /// </summary>
        private RibbonGroupBox measurementAirReferenceGroup;
        private Button buttonActivateAirReference;

        /// <summary>
        /// Drop-downs on the References tab whose items are cleared and rebuilt, one menu item per
        /// collected air reference measurement.
        /// </summary>
        private DropDownButton dropDownButtonStartReferenceMeasurement;
        private DropDownButton dropDownButtonClearAirReferenceResults;
        private DropDownButton dropDownButtonLoadDataFromDeviceAirMeasurement;
        #endregion

        /// <summary>
        /// Assigned in FillMeasurementTab and exposed publicly; null until AddSpectanoTabs has run.
        /// </summary>
        public Button ButtonCloneMeasurement { get; private set; }
        public Button ButtonDeleteMeasurement { get; private set; }
        public Button ButtonStartSelectedMeasurement { get; private set; }
        public Button ButtonClearMeasurementResults { get; private set; }
        public Button ButtonLoadDataFromDeviceMeasurement { get; private set; }

        /// <summary>
        /// Graph View buttons, assigned in FillMeasurementGraphViewTab; their CommandParameter is
        /// later overwritten by ApplyGraphViewCommandParameter.
        /// </summary>
        public Button ButtonShowAllDataSeries { get; private set; }

        public Button ButtonHideAllDataSeries { get; private set; }

        public Button ButtonShowHideLegend { get; private set; }

        /// <summary>
        /// Assigned by the matching Fill method when AddSpectanoTabs runs, and null before that.
        /// </summary>
        public RibbonTabItem TabFile { get; private set; }

        public RibbonTabItem TabMeasurement { get; private set; }

        public RibbonTabItem TabReferences { get; private set; }

        public RibbonTabItem TabAnalyzer { get; private set; }

        public RibbonTabItem TabLiveView { get; private set; }

        public RibbonTabItem TabMeasurementGraphView { get; private set; }

        #region Constructor

        /// <summary>
        /// Stores its dependencies and defers all manager-dependent work to events. The ribbon is
        /// read through a cast of the main window to MainWindow, so a window of another type makes
        /// this constructor throw.
        /// </summary>
        public SpectanoRibbonManager(ISpectanoApp app, SpectanoMainWindowManager windowManager)
        {
            mainWindowManager = windowManager;

            spectanoApp = app;

            ribbon = ((MainWindow)mainWindowManager.MainWindow).Ribbon;

            // The callback only attaches another handler: nothing manager-related runs until
            // SuitesInitialized is raised after the ready event.
            globalDataManagerReadyHandler = new GlobalEventHandler(
                this,
                (s) =>
                {
                    spectanoApp.GlobalDataManager.SuitesInitialized += (snd, arg) => {

                        // Steps run in order of need: measurementsManager and
                        // generalSettingsManager must be set before AddAllReferenceMeasurements,
                        // which reads both through CollectActiveAirReferenceMeasurements.
                        measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>(true);
                        generalSettingsManager = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>(true);

                        // Changing the selected test cell can change how many reference
                        // measurements are allowed, so this subscription rebuilds the reference
                        // menus (see TestCellSettings_PropertyChanged).
                        generalSettingsManager.TestCellSettings.PropertyChanged += TestCellSettings_PropertyChanged;

                        executionManager = spectanoApp.GlobalDataManager.Get<ExecutionManager>(true);

                        executionManager.PropertyChanged += ExecutionManager_PropertyChanged;

                        AddAllReferenceMeasurements();

                        // Fetched just before UpdateCalibrationButton, which dereferences
                        // calibrationManager inside its dispatcher call.
                        calibrationManager = spectanoApp.GlobalDataManager.Get<CalibrationManager>(true);

                        calibrationManager.PropertyChanged += CalibrationManager_PropertyChanged;

                        UpdateCalibrationButton();

                        UpdateClearAirReferenceResultsButton();
                        UpdateLoadAirReferenceResultsFromDeviceButton();

                        // Sets the Graph View tab for the current selection once; the navigation
                        // pane handler attached next keeps it updated afterwards.
                        UpdateGraphViewRibbon();
                        UpdateReferenceRibbon();

                        mainWindowManager.NavigationPane.SelectedItemChanged += NavigationPane_SelectedItemChanged;
                    };
                },
                100,
                false);

            spectanoApp.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);

        }

        #endregion

        /// <summary>
        /// Selects the given tab; a null tab is ignored, so callers may pass a tab property that
        /// has not been built yet.
        /// </summary>
        public static void SetActiveRibbon(RibbonTabItem tab)
        {
            if (tab != null)
            {
                tab.IsSelected = true;
            }
        }

        /// <summary>
        /// Tabs are appended to RibbonTabs in call order, so the visible order is File,
        /// Measurement, References, Graph View. Reset runs first so the quick access toolbar is
        /// cleared before the File and Measurement tabs add their items to it.
        /// </summary>
        public void AddSpectanoTabs()
        {
            Reset();

            FillFileTab();

            FillMeasurementTab();

            FillReferencesTab();

            FillMeasurementGraphViewTab();
        }

        /// <summary>
        /// Enables or disables whole tabs on the UI thread via Dispatcher.Invoke, which blocks
        /// until done. Flags are tested in order, so an air reference run wins. Example:
        /// IsExecutingAirReferenceMeasurements true disables only Measurement, and References keeps
        /// whatever state it had. With neither flag set but ActiveMeasurements still non-empty, no
        /// tab changes. Both tabs are re-enabled only when no flag is set and ActiveMeasurements is
        /// null or empty.
        /// </summary>
        public void UpdateChangingRights()
        {
            spectanoApp?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(() =>
            {
                // Before SuitesInitialized has run, there is no manager to read, so nothing is
                // changed, including the command execution states.
                if (executionManager is null)
                {
                    return;
                }

                if (executionManager.IsExecutingAirReferenceMeasurements)
                {
                    TabMeasurement.IsEnabled = false;
                }
                else if(executionManager.IsExecutingMeasurements)
                {
                    TabReferences.IsEnabled = false;
                }
                else if (executionManager.ActiveMeasurements is null || !executionManager.ActiveMeasurements.Any())
                {
                    TabMeasurement.IsEnabled = true;
                    TabReferences.IsEnabled = true;
                }

                // Runs after every branch, including the one that changes nothing, so command
                // CanExecute states are refreshed on each ActiveMeasurements change.
                UpdateExecutionStates();
            });
        }

        /// <summary>
        /// Returns at most two air reference measurements, ordered by Position. The test cell type
        /// of the selected settings id decides the cap: 2 if it allows multiple reference
        /// measurements, else 1. Example: positions 3, 1, 2 with multiple allowed give the
        /// measurements at positions 1 and 2; with one allowed, only position 1. The test cell type
        /// is looked up before the empty check, so that lookup runs even when there are no
        /// measurements.
        /// </summary>
        public List<Measurement> CollectActiveAirReferenceMeasurements()
        {
            var testCellType = spectanoApp
                .GlobalDataManager
                .Get<SpectanoAnalyzerSuite.Common.DataManagement.TestCellsManager>(true)
                .GetTestCellType(generalSettingsManager
                    .TestCellSettings
                    .SelectedTestCellSettingsId);

            // Covers both null and empty. If AirReferenceMeasurements or Measurements is null, the
            // ?. chain yields null, !null stays null and ?? true gives true. An empty list gives
            // !false, which is true. Either way, an empty list is returned instead of null.
            if (!measurementsManager.AirReferenceMeasurements?.Measurements?.Any() ?? true)
            {
                return new List<Measurement>();
            }

            var maxNumberOfMeasurements = testCellType.AllowMultipleReferenceMeasurements ? 2 : 1;

            return measurementsManager
                .AirReferenceMeasurements?
                .Measurements?
                .OrderBy(m => m.Position)
                .Take(maxNumberOfMeasurements)
                .ToList();
        }

        /// <summary>
        /// Recomputed on every read; maps each collected measurement to the same small icon key.
        /// Keys are measurement instances, so the same instance collected twice would make Add
        /// throw.
        /// </summary>
        public Dictionary<Measurement, string> ActiveAirReferenceMeasurementsWithIcons
        {
            get
            {
                var activeAirReferenceMeasurements = CollectActiveAirReferenceMeasurements();

                var iconList = new Dictionary<Measurement, string>();

                activeAirReferenceMeasurements.ForEach(a =>
                {
                    iconList.Add(a, "Icons.Colored.New.ClearSelectedReferenceResults.Small");
                });

                return iconList;
            }
        }

        /// <summary>
        /// Both command classes are refreshed together so buttons bound to either re-evaluate
        /// whether they can execute.
        /// </summary>
        private static void UpdateExecutionStates()
        {
            MeasurementCommands.UpdateExecutionState();
            FileCommands.UpdateExecutionState();
        }

        /// <summary>
        /// A completed measurement shows the performed icon; a measurement that is not completed or
        /// has no IsCompleted value, and a null argument, all keep the play icon.
        /// </summary>
        private static string GetStartReferenceMeasurementIcon(Measurement referenceMeasurement)
        {
            var measurementHeaderIcon = "Icons.Colored.Play";

            if (referenceMeasurement is Measurement rm)
            {
                if (rm.IsCompleted == true)
                {
                    measurementHeaderIcon = "Icons.Colored.MeasurementPerformed.Small";
                }
            }

            return measurementHeaderIcon;
        }

        /// <summary>
        /// Re-applies the icon of each menu item whose CommandParameter is this measurement
        /// instance. The == compares object references, so only items built for this exact instance
        /// match. If the measurement is no longer listed, nothing changes. Cast throws if the
        /// control holds an item that is not a Fluent MenuItem; AddItem only adds such items.
        /// </summary>
        private static void ChangeReferenceMeasurementIcon(ItemsControl itemsControl, Measurement measurement)
        {

            if (itemsControl is null)
            {
                return;
            }

            var items = itemsControl
                .Items
                .Cast<MenuItem>()
                .Where(m => m.CommandParameter == measurement)
                .ToList();

            foreach(var menuItem in items)
            {
                var iconName = GetStartReferenceMeasurementIcon(measurement);

                // A resource reference, not a fixed value, so the icon is resolved from the
                // application resources by key.
                menuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, iconName);
            }

        }

        #region Manager

        /// <summary>
        /// Hides the quick access toolbar and blocks user customization of it and of the ribbon,
        /// then removes any earlier quick access entries before new ones are added.
        /// </summary>
        private void Reset()
        {
            ribbon.IsQuickAccessToolBarVisible = false;
            ribbon.CanCustomizeQuickAccessToolBar = false;
            ribbon.CanCustomizeQuickAccessToolBarItems = false;
            ribbon.CanCustomizeRibbon = false;

            ribbon.ClearQuickAccessToolBar();
        }

        /// <summary>
        /// Clears then re-adds, so repeated calls never duplicate entries; each item runs
        /// ClearAirReferenceMeasurementResults with its measurement as parameter.
        /// </summary>
        private void UpdateClearAirReferenceResultsButton()
        {
            dropDownButtonClearAirReferenceResults.Items.Clear();

            ActiveAirReferenceMeasurementsWithIcons.ToList().ForEach(a =>
            {
                AddItem(dropDownButtonClearAirReferenceResults, MeasurementCommands.ClearAirReferenceMeasurementResults, a.Key, a.Key.MeasurementName, a.Value);
            });
        }

        /// <summary>
        /// Uses the same LoadDataFromDevice command as the Measurement tab button, but passes the
        /// specific reference measurement as parameter.
        /// </summary>
        private void UpdateLoadAirReferenceResultsFromDeviceButton()
        {
            dropDownButtonLoadDataFromDeviceAirMeasurement.Items.Clear();

            CollectActiveAirReferenceMeasurements().ForEach(m => 
            {
               AddItem(dropDownButtonLoadDataFromDeviceAirMeasurement, MeasurementCommands.LoadDataFromDevice, m, m.MeasurementName, "Icons.Colored.LoadFromDevice");
            });
        }

        /// <summary>
        /// Reacts only to a change of the selected settings id, matched by string. The new test
        /// cell type may allow one or two reference measurements, so every reference menu is
        /// rebuilt and References visibility re-evaluated.
        /// </summary>
        private void TestCellSettings_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedTestCellSettingsId")
            {
                UpdateClearAirReferenceResultsButton();
                UpdateLoadAirReferenceResultsFromDeviceButton();
                AddAllReferenceMeasurements();
                UpdateReferenceRibbon();
            }
        }

        /// <summary>
        /// When the selected id equals OtherTestSettingsId, the References tab and the air
        /// reference group are both collapsed; any other id shows both.
        /// </summary>
        private void UpdateReferenceRibbon()
        {
            if (generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId == CommonDefinitions.OtherTestSettingsId)
            {
                TabReferences.Visibility = Visibility.Collapsed;
                measurementAirReferenceGroup.Visibility = Visibility.Collapsed;
            }
            else
            {
                TabReferences.Visibility = Visibility.Visible;
                measurementAirReferenceGroup.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Only ActiveMeasurements changes trigger this; changes to the executing flags alone do
        /// not reach UpdateChangingRights through here.
        /// </summary>
        private void ExecutionManager_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExecutionManager.ActiveMeasurements))
            {
                UpdateChangingRights();
            }
        }

        private void CalibrationManager_PropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ActiveAirReference changes refresh the toggle button; other calibration
            // properties are ignored.
            if (e.PropertyName == nameof(CalibrationManager.ActiveAirReference))
            {
                UpdateCalibrationButton();
            }
        }

        /// <summary>
        /// Runs on the UI thread. ActiveAirReference picks the icon and header. The button is
        /// re-enabled on every call. The same flag is passed on to the window manager's measurement
        /// items; that step is skipped when MainWindowManager is not a SpectanoMainWindowManager.
        /// </summary>
        private void UpdateCalibrationButton()
        {

            spectanoApp
                ?.MainWindowManager
                ?.MainWindow
                ?.Dispatcher
                ?.Invoke(() =>
                {
                    buttonActivateAirReference.SetResourceReference(
                        Button.LargeIconProperty,
                        calibrationManager.ActiveAirReference ? "Icons.Colored.New.Calibration.Active" : "Icons.Colored.New.Calibration.Disabled");

                    buttonActivateAirReference.IsEnabled = true;

                    buttonActivateAirReference.Header = calibrationManager.ActiveAirReference ? ControlLabels.ActiveAirReference : ControlLabels.InactiveAirReference;


                    if (spectanoApp.MainWindowManager is SpectanoMainWindowManager spectanoMainWindowManager)
                    {
                        spectanoMainWindowManager.UpdateMeasurementItems(calibrationManager.ActiveAirReference);
                    }
                });

        }

        /// <summary>
        /// Rebuilds the start drop-down: one item per collected measurement, each showing its
        /// current icon. A PropertyChanged handler is attached to each measurement, so a later
        /// IsCompleted change swaps that item's icon on the UI thread. The handler reads the field
        /// at event time, so it acts on whatever items the drop-down holds then.
        /// </summary>
        private void AddAllReferenceMeasurements()
        {
            // Called from the SuitesInitialized handler and on test cell changes; if the
            // References tab has not been built, there is no drop-down to fill.
            if (dropDownButtonStartReferenceMeasurement is null)
            {
                return;
            }

            RemoveAllReferenceMeasurements();

            ActiveAirReferenceMeasurementsWithIcons.ToList().ForEach(a =>
            {
                    a.Key.PropertyChanged += (sender, args) =>
                    {
                        if (args.PropertyName == nameof(Measurement.IsCompleted) && sender is Measurement m)
                        {
                            spectanoApp
                                ?.MainWindowManager
                                ?.MainWindow
                                ?.Dispatcher
                                ?.Invoke(() => ChangeReferenceMeasurementIcon(dropDownButtonStartReferenceMeasurement, m));
                        }
                    };

                // The icon is chosen now from IsCompleted, so a measurement already completed
                // shows the performed icon from the start.
                AddItem(dropDownButtonStartReferenceMeasurement, MeasurementCommands.RunAirReferenceMeasurement, a.Key, a.Key.MeasurementName, GetStartReferenceMeasurementIcon(a.Key));
            });
        }

        /// <summary>
        /// Builds one small Fluent menu item and appends it, so items keep the order in which
        /// callers supply them. The header is converted with ToTextBlock; the icon is bound by
        /// resource key, and the parameter is stored as given. ChangeReferenceMeasurementIcon later
        /// matches items on this parameter.
        /// </summary>
        private void AddItem<T>(
            ItemsControl itemsControl,
            ICommand command,
            T commandParameter,
            string header,
            string iconKey)
        {
            MenuItem newMenuItem = new MenuItem
            {
                Header = header.ToTextBlock(),
                SizeDefinition = "Small"
            };

            newMenuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, iconKey);

            newMenuItem.Command = command;

            newMenuItem.CommandParameter = commandParameter;

            itemsControl.Items.Add(newMenuItem);
        }

        /// <summary>
        /// Empties the start drop-down; a no-op when it has not been created yet.
        /// </summary>
        private void RemoveAllReferenceMeasurements()
        {
            if (dropDownButtonStartReferenceMeasurement is null)
            {
                return;
            }

            dropDownButtonStartReferenceMeasurement?.Items.Clear();
        }

        /// <summary>
        /// Fills the Ribbon Tab for the "File" 
        /// </summary>
        private void FillFileTab()
        {
            TabFile = new RibbonTabItem
            {
                Header = new TextBlock { Text = ControlLabels.File },
                KeyTip = ControlLabels.FileKeyTip
            };

            // Added through the window manager's RibbonTabs collection rather than straight to the
            // ribbon.
            mainWindowManager.RibbonTabs.Add(TabFile);

            var openActionButton = new Button
            {
                Header = ControlLabels.Open,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleOpen,
                    Text = ControlLabels.ToolTipTextOpen,
            },
            };

            openActionButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.Open");
            openActionButton.SetResourceReference(Button.IconProperty, "Icons.Colored.New.Open.Small");

            openActionButton.Command = FileCommands.OpenFile;

            // The open button is placed in the open group and on the quick access toolbar.
            AddToQuickAccess(openActionButton);

            var openGroup = new RibbonGroupBox { Header = string.Empty };
            TabFile.Groups.Add(openGroup);

            openGroup.Items.Add(openActionButton);

            var saveActionButton = new Button
            {
                Header = ControlLabels.Save,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleSave,
                    Text = ControlLabels.ToolTipTextSave,
                }
            };

            openGroup.Items.Add(saveActionButton);

            saveActionButton.SetResourceReference(Button.LargeIconProperty,"Icons.Colored.Save");
            saveActionButton.SetResourceReference(Button.IconProperty, "Icons.Colored.Save.Small");

            saveActionButton.Command = FileCommands.SaveFile;
            // Save and Save As each get their own new SaveBehavior instance as command parameter.
            saveActionButton.CommandParameter = new SaveBehavior();

            AddToQuickAccess(saveActionButton);

            var saveAsActionButton = new Button
            {
                Header = ControlLabels.SaveAs,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleSaveAs,
                    Text = ControlLabels.ToolTipTextSaveAs,
                }
            };

            openGroup.Items.Add(saveAsActionButton);

            saveAsActionButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.SaveAs");
            saveAsActionButton.SetResourceReference(Button.IconProperty, "Icons.Colored.SaveAs.Small");

            saveAsActionButton.Command = FileCommands.SaveAs;
            saveAsActionButton.CommandParameter = new SaveBehavior();

            AddToQuickAccess(saveAsActionButton);

            var exportGroup = new RibbonGroupBox { Header = string.Empty };
            TabFile.Groups.Add(exportGroup);

            var exportActionButton = new Button
            {
                Header = ControlLabels.Export,
                KeyTip = ControlLabels.ExportKeyTip,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleExport,
                    Text = ControlLabels.ToolTipTextExport,
                },
            };
            exportGroup.Items.Add(exportActionButton);
            exportActionButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.ExportDefault");
            exportActionButton.SetResourceReference(Button.IconProperty, "Icons.Colored.New.ExportDefault.Small");

            exportActionButton.Command = FileCommands.Export;

            AddToQuickAccess(exportActionButton);

            // Holds Clear All Results, which is also placed on quick access, and Unlock Settings,
            // which is not.
            var edditFileGroup = new RibbonGroupBox { Header = string.Empty };
            TabFile.Groups.Add(edditFileGroup);

            var clearAllResultsButton = new Button
            {
                Header = ControlLabels.ClearAllResults,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleClearAllResults,
                    Text = ControlLabels.ToolTipTextClearAllResults
                }
            };

            edditFileGroup.Items.Add(clearAllResultsButton);

            clearAllResultsButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.Clear");
            clearAllResultsButton.SetResourceReference(Button.IconProperty, "Icons.Colored.New.Clear.Small");

            clearAllResultsButton.Command = MeasurementCommands.ClearAllResults;

            AddToQuickAccess(clearAllResultsButton);

            var unlockFileSettingsButton = new Button
            {
                Header = ControlLabels.UnlockSettings,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleUnlockSettings,
                    Text = ControlLabels.ToolTipTextUnlockSettings
                }
            };

            unlockFileSettingsButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.UnlockSettings");

            unlockFileSettingsButton.Command = MeasurementCommands.UnlockSettings;

            edditFileGroup.Items.Add(unlockFileSettingsButton);
        }

        /// <summary>
        /// Adds a quick access entry whose Target is bound to the given control, with IsChecked set
        /// to true at creation. Calls across FillFileTab and FillMeasurementTab add six entries in
        /// this order: Open, Save, Save As, Export, Clear All Results, Stop.
        /// </summary>
        private void AddToQuickAccess(object item)
        {
            var quickMenuItem1 = new QuickAccessMenuItem { IsChecked = true };
            quickMenuItem1.SetBinding(
                QuickAccessMenuItem.TargetProperty,
                new System.Windows.Data.Binding { Source = item });

            ribbon.QuickAccessItems.Add(quickMenuItem1);
        }

        /// <summary>
        /// Fills the Ribbon Tab for the "Measurement" 
        /// </summary>
        private void FillMeasurementTab()
        {
            TabMeasurement = new RibbonTabItem
            {
                Header = new TextBlock { Text = ControlLabels.MeasurementS },
            };

            // Group order on this tab is run and stop, air reference toggle, clear results, add,
            // load and clone, then delete.
            mainWindowManager.RibbonTabs.Add(this.TabMeasurement);

            var measurementGroup = new RibbonGroupBox { Header = string.Empty };
            TabMeasurement.Groups.Add(measurementGroup);

            this.ButtonStartSelectedMeasurement = new Button
            {
                Header = ControlLabels.StartSelectedMeasurement
            };

            ButtonStartSelectedMeasurement.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.Play");
            ButtonStartSelectedMeasurement.Command = MeasurementCommands.RunSingleMeasurement;

            measurementGroup.Items.Add(ButtonStartSelectedMeasurement);

            var startAllMeasurementsButon = new Button
            {
                Header = ControlLabels.StartAllMeasurements,
            };
            startAllMeasurementsButon.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.PlayAll");
            startAllMeasurementsButon.Command = MeasurementCommands.RunContinuousMeasurement;

            measurementGroup.Items.Add(startAllMeasurementsButon);

            var stopTestProcessButton = new Button
            {
                Header = ControlLabels.StopSelectedMeasurementS,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleStop,
                    Text = ControlLabels.ToolTipTextStop
                }
            };

            stopTestProcessButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.Stop");
            stopTestProcessButton.SetResourceReference(Button.IconProperty, "Icons.Colored.Stop.Small");

            measurementGroup.Items.Add(stopTestProcessButton);

            stopTestProcessButton.Command = MeasurementCommands.Stop;
            // The same Stop command as the References tab stop button, with a separate
            // StopBehavior instance; only this one is put on quick access.
            stopTestProcessButton.CommandParameter = new StopBehavior();

            AddToQuickAccess(stopTestProcessButton);

            // Stored in a field so UpdateReferenceRibbon can collapse it for the
            // other-test-settings id.
            this.measurementAirReferenceGroup = new RibbonGroupBox { Header = string.Empty };
            TabMeasurement.Groups.Add(measurementAirReferenceGroup);

            // Starts with the active header and the disabled icon until UpdateCalibrationButton
            // sets both from the real state.
            this.buttonActivateAirReference = new Button
            {
                Header = ControlLabels.ActiveAirReference,
            };

            buttonActivateAirReference.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.Calibration.Disabled");
            buttonActivateAirReference.Command = CalibrationCommands.ToggleActiveAirReferenceCommand;

            measurementAirReferenceGroup.Items.Add(buttonActivateAirReference);

            var calibrationResultsGroup = new RibbonGroupBox { Header = string.Empty };
            TabMeasurement.Groups.Add(calibrationResultsGroup);

            this.ButtonClearMeasurementResults = new Button
            {
                Header = ControlLabels.ClearSelectedMeasurementResults,
            };

            ButtonClearMeasurementResults.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.ClearSelectedMeasurementResults");
            ButtonClearMeasurementResults.Command = MeasurementCommands.ClearResults;

            calibrationResultsGroup.Items.Add(ButtonClearMeasurementResults);

            var clearAllMeasurementsResultsButton = new Button
            {
                Header = ControlLabels.ClearAllMeasurementsResults,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleClearAllMeasurementsResults,
                    Text = ControlLabels.ToolTipTextClearAllMeasurementsResults,
                }
            };

            clearAllMeasurementsResultsButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.ClearAllMeasurementResults");
            clearAllMeasurementsResultsButton.Command = MeasurementCommands.ClearAllMeasurementResults;

            calibrationResultsGroup.Items.Add(clearAllMeasurementsResultsButton);

            var airReferenceMeasurementsGroup = new RibbonGroupBox { Header = string.Empty };
            TabMeasurement.Groups.Add(airReferenceMeasurementsGroup);

            var addMeasurementButton = new Button
            {
                Header = ControlLabels.AddMeasurement,
            };

            addMeasurementButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.Add");

            airReferenceMeasurementsGroup.Items.Add(addMeasurementButton);

            addMeasurementButton.Command = MeasurementCommands.Add;

            this.ButtonLoadDataFromDeviceMeasurement = new Button
            {
                Header = ControlLabels.LoadFromDevice,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleLoadMeasurementFromDevice,
                    Text = ControlLabels.ToolTipTextLoadMeasurementFromDevice
                }
            };

            ButtonLoadDataFromDeviceMeasurement.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.LoadFromDevice");
            // No command parameter here, unlike the References drop-down items that pass a
            // specific reference measurement.
            ButtonLoadDataFromDeviceMeasurement.Command = MeasurementCommands.LoadDataFromDevice;

            airReferenceMeasurementsGroup.Items.Add(ButtonLoadDataFromDeviceMeasurement);

            this.ButtonCloneMeasurement = new Button
            {
                Header = ControlLabels.CloneSelectedMeasurement,
            };

            ButtonCloneMeasurement.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.CopySettings");
            ButtonCloneMeasurement.Command = MeasurementCommands.CopySettings;

            airReferenceMeasurementsGroup.Items.Add(ButtonCloneMeasurement);

            var removeMeasurementsGroup = new RibbonGroupBox { Header = string.Empty };
            TabMeasurement.Groups.Add(removeMeasurementsGroup);

            this.ButtonDeleteMeasurement = new Button
            {
                Header =  ControlLabels.DeleteSelectedMeasurement
            };
            ButtonDeleteMeasurement.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.Bin.Selected");

            ButtonDeleteMeasurement.Command = MeasurementCommands.Delete;

            removeMeasurementsGroup.Items.Add(ButtonDeleteMeasurement);

            var removeAllMeasurementsButton = new Button
            {
                Header = ControlLabels.RemoveAllMeasurements,
            };

            removeAllMeasurementsButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.Bin.All");
            removeAllMeasurementsButton.Command = MeasurementCommands.RemoveAllMeasurements;

            removeMeasurementsGroup.Items.Add(removeAllMeasurementsButton);
        }

        /// <summary>
        /// Builds the References tab. Its drop-downs are created empty and only filled by
        /// AddAllReferenceMeasurements and the two Update methods once suites are initialized.
        /// </summary>
        private void FillReferencesTab()
        {
            TabReferences = new RibbonTabItem
            {
                Header = new TextBlock { Text = ControlLabels.ReferenceS }
            };

            mainWindowManager.RibbonTabs.Add(this.TabReferences);

            var startCalibrationMeasurementsGroup = new RibbonGroupBox { Header = string.Empty };
            TabReferences.Groups.Add(startCalibrationMeasurementsGroup);

            dropDownButtonStartReferenceMeasurement = new DropDownButton
            {
                Header = ControlLabels.StartSelectedReferenceS,
            };

            dropDownButtonStartReferenceMeasurement.SetResourceReference(DropDownButton.LargeIconProperty, "Icons.Colored.PerformNewCalibration");

            startCalibrationMeasurementsGroup.Items.Add(dropDownButtonStartReferenceMeasurement);

            var stopReferenceMeasurementButton = new Button
            {
                Header = ControlLabels.StopSelectedReference
            };

            stopReferenceMeasurementButton.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.Stop");

            startCalibrationMeasurementsGroup.Items.Add(stopReferenceMeasurementButton);

            // Shares the Stop command with the Measurement tab and gets its own StopBehavior; it
            // is not added to quick access.
            stopReferenceMeasurementButton.Command = MeasurementCommands.Stop;
            stopReferenceMeasurementButton.CommandParameter = new StopBehavior();

            var clearCalibrationResultsGroup = new RibbonGroupBox { Header = string.Empty };
            TabReferences.Groups.Add(clearCalibrationResultsGroup);

            dropDownButtonClearAirReferenceResults = new DropDownButton
            {
                Header = ControlLabels.ClearReferenceResults
            };

            dropDownButtonClearAirReferenceResults.SetResourceReference(DropDownButton.LargeIconProperty, "Icons.Colored.New.ClearSelectedReferenceResults");

            clearCalibrationResultsGroup.Items.Add(dropDownButtonClearAirReferenceResults);

            var clearAllReferenceMeasurements = new Button
            {
                Header = ControlLabels.ClearAllReferenceMeasurementsResults,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleClearAllReferenceMeasurementsResults,
                    Text = ControlLabels.ToolTipTextClearAllReferenceMeasurementsResults
                },
            };

            clearAllReferenceMeasurements.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.ClearAllReferenceResults");

            clearCalibrationResultsGroup.Items.Add(clearAllReferenceMeasurements);

            // Clears results of all air reference measurements at once, while the drop-down beside
            // it targets one measurement per item.
            clearAllReferenceMeasurements.Command = MeasurementCommands.ClearAllAirReferenceMeasurementResults;

            var loadDataFromDeviceGroup = new RibbonGroupBox { Header = string.Empty };
            TabReferences.Groups.Add(loadDataFromDeviceGroup);

            dropDownButtonLoadDataFromDeviceAirMeasurement = new DropDownButton
            {
                Header = ControlLabels.LoadFromDevice,
                ToolTip = new ScreenTip
                {
                    Title = ControlLabels.ToolTipTitleLoadReferenceMeasurementFromDevice,
                    Text = ControlLabels.ToolTipTextLoadReferenceMeasurementFromDevice
                }
            };

            dropDownButtonLoadDataFromDeviceAirMeasurement.SetResourceReference(DropDownButton.LargeIconProperty, "Icons.Colored.LoadFromDevice");

            loadDataFromDeviceGroup.Items.Add(dropDownButtonLoadDataFromDeviceAirMeasurement);
        }

        /// <summary>
        /// Builds the Graph View tab. All three buttons start with a null parameter;
        /// UpdateGraphViewRibbon replaces it with the selected chart control, or null.
        /// </summary>
        private void FillMeasurementGraphViewTab()
        {
            TabMeasurementGraphView = new RibbonTabItem
            {
                Header = new TextBlock { Text = ControlLabels.GraphView }
            };

            mainWindowManager.RibbonTabs.Add(this.TabMeasurementGraphView);

            var showHideDataGroup = new RibbonGroupBox { Header = string.Empty };
            TabMeasurementGraphView.Groups.Add(showHideDataGroup);

            ButtonShowAllDataSeries = new Button
            {
                Header = ControlLabels.ShowAllDataSeries,
            };

            ButtonShowAllDataSeries.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.ShowAllTraces");

            showHideDataGroup.Items.Add(ButtonShowAllDataSeries);

            ButtonShowAllDataSeries.Command = ChartCommands.ShowAllMeasurements;
            ButtonShowAllDataSeries.CommandParameter = null;

            ButtonHideAllDataSeries = new Button
            {
                Header = ControlLabels.HideAllDataSeries
            };

            ButtonHideAllDataSeries.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.HideAllTraces");

            showHideDataGroup.Items.Add(ButtonHideAllDataSeries);

            ButtonHideAllDataSeries.Command = ChartCommands.HideAllMeasurements;
            ButtonHideAllDataSeries.CommandParameter = null;

            ButtonShowHideLegend = new Button
            {
                Header = ControlLabels.ShowHideLegend
            };

            ButtonShowHideLegend.SetResourceReference(Button.LargeIconProperty, "Icons.Colored.New.ShowLegend");

            showHideDataGroup.Items.Add(ButtonShowHideLegend);

            ButtonShowHideLegend.Command = ChartCommands.ShowOrHideLegend;
            ButtonShowHideLegend.CommandParameter = null;
        }



        #endregion

        #region EventHandler

        /// <summary>
        /// Any change of navigation selection re-evaluates the Graph View tab and its command
        /// parameter.
        /// </summary>
        private void NavigationPane_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<NavigationPaneItem> e)
        {
            UpdateGraphViewRibbon();
        }

        #endregion

        #region UpdateGraphViewRibbon

        /// <summary>
        /// Shows the Graph View tab only when the selected item holds a ChartPanel. Its first
        /// IBaseChartControl child becomes the parameter of every Graph View button, or null when
        /// the Grid has none. A ChartPanel whose content is not a Grid returns early and leaves the
        /// previous visibility and parameters in place. A null selection fails the pattern, so the
        /// tab is collapsed and parameters cleared.
        /// </summary>
        private void UpdateGraphViewRibbon ()
        {

            if (mainWindowManager
                .NavigationPane
                .SelectedItem
                ?.Content is ChartPanel cp)
            {
                var grid = cp.Content as Grid;

                if (grid is null)
                {
                    return;
                }

                var bcc = grid.Children
                    .OfType<IBaseChartControl>()
                    .FirstOrDefault();

                TabMeasurementGraphView.Visibility = Visibility.Visible;
                ApplyGraphViewCommandParameter(bcc);
            }
            else
            {
                TabMeasurementGraphView.Visibility = Visibility.Collapsed;
                ApplyGraphViewCommandParameter(null);
            }
        }

        /// <summary>
        /// Sets the parameter on every Fluent Button in every group of the Graph View tab; other
        /// control types in those groups are skipped by OfType.
        /// </summary>
        private void ApplyGraphViewCommandParameter(object commandParameter)
        {

            this.TabMeasurementGraphView
                    .Groups
                    .ToList()
                    .ForEach(g => 
                    {
                        g.Items
                        .OfType<Button>()
                        .ToList()
                        .ForEach(b => 
                        { 
                            b.CommandParameter = commandParameter; 
                        });

                    });

        }

        #endregion


    }
}
