/*
 * Builds the left-sidebar navigation pane, keeps a content panel in step with its selection, and
 * creates its right-click menus. On a selection change the selected item's content element is
 * shown in the panel and every other child is collapsed; the ribbon tab may be switched; then
 * UpdateSideBarAndGrid runs. Each time the pane's context menu opens, the hovered header is
 * selected and a fresh menu is built for it, so menu entries reflect the current state. The
 * calibration manager is fetched only when the app's GlobalDataManagerReady event reaches the
 * handler registered in the constructor. Static lookups find items by their string headers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Manager;
using SpectanoAnalyzerSuite.NavigationPane.Controls;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.Helper
{
    public partial class NavigationPaneHelper
    {
        #region Events

        /// <summary>
        /// Subscribed to GlobalDataManagerReady in the constructor; its callback runs
        /// PrepareManagers, which is the only place calibrationManager gets a value.
        /// </summary>
        private readonly GlobalEventHandler globalDataManagerReadyHandler;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the spectano app for global access
        /// </summary>
        private ISpectanoApp SpectanoApp { get; }

        /// <summary>
        /// Gets the spectano main window manager
        /// </summary>
        private SpectanoMainWindowManager WindowManager { get; }

        #endregion

        #region Variables

        /// <summary>
        /// Assigned by PrepareManagers and read while building the material-measurement context
        /// menu, so that menu depends on the ready event having been handled first.
        /// </summary>
        private CalibrationManager calibrationManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the navigation pane helper
        /// </summary>
        public NavigationPaneHelper(ISpectanoApp app, SpectanoMainWindowManager windowManager)
        {
            SpectanoApp = app;
            WindowManager = windowManager;

            // The callback ignores its argument and only fetches the managers; the handler is kept
            // in a field next to the subscription made on the following line.
            globalDataManagerReadyHandler = new GlobalEventHandler(this, s => { PrepareManagers(); }, 100, false);
            SpectanoApp.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates the navigation panel and adds it to the sidebar
        /// </summary>
        public NavigationPane.Controls.NavigationPane CreateNavigationPane(Panel contentPanel)
        {
            // Prepare the main window
            SpectanoApp.MainWindowManager.SidebarRight.IsExpanded = false;
            // The right sidebar is closed and collapsed up front, while the left sidebar gets the
            // navigation header.
            SpectanoApp.MainWindowManager.SidebarRight.Visibility = Visibility.Collapsed;
            WindowManager.SidebarLeft.Header = ControlLabels.Navigation;

            // Create the navigation pane
            var navigationPane = new NavigationPane.Controls.NavigationPane();

            // Provide the opening of the context menu by itself
            // to be able to dynamically change it
            navigationPane.ContextMenuOpening += (sender, args) =>
            {
                // Select item which was right-clicked
                SelectNavigationItem();

                // Create a new context menu - the creation triggers the
                // acquiring of the current selection and the evaluation of access rights
                navigationPane.ContextMenu = CreateNavigationPaneContextMenu();
            };
            // The pane becomes the whole content of the left sidebar, replacing whatever was
            // there.
            WindowManager.SidebarLeft.Content = navigationPane;

            // Prepare thr navigation pane
            navigationPane.MainHeader = ControlLabels.Navigation;
            // Content elements are added to contentPanel lazily and then reused; the panel acts as
            // a cache, and only visibility is toggled on later selections.
            navigationPane.SelectedItemChanged += (s, e) =>
            {
                // Display the new selected content
                var content = navigationPane.SelectedItem?.Content as UIElement;
                // If the new item has no UIElement content, the panel is left as it was, but tab
                // preselection and the sidebar and grid update below still run.
                if (content != null)
                {
                    // Register the new content
                    if (contentPanel.Children.Contains(content))
                    {
                        // Already in the panel from an earlier selection, so it is only made
                        // visible again. Example: select A, then B, then A; A and B are each added
                        // once, and the third step only flips visibility back.
                        content.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // First selection of this content; a newly added child is visible by
                        // default, so nothing needs to be set.
                        contentPanel.Children.Add(content);
                    }
                    
                    // Hide all other contents
                    foreach (var uiElement in contentPanel.Children.OfType<UIElement>().Where(c => !Equals(c, content)))
                    {
                        // Every other child of the panel is collapsed, including children that
                        // were not added by this handler, so exactly one element stays visible.
                        uiElement.Visibility = Visibility.Collapsed;
                    }
                }

                // Preselect tabs - also cancels the modal calibration if active
                // so must be called before the CaliOverlay is updated.
                PreselectRibbonTabs(navigationPane, e.NewValue);

                // Update view objects
                UpdateSideBarAndGrid(navigationPane, e);
            };

            // Add the context menu
            navigationPane.ContextMenu = CreateNavigationPaneContextMenu();

            // Return it to be registered in the main window
            return navigationPane;
        }
        
        /// <summary>
        /// Creates the context menu for the given item
        /// </summary>
        public ContextMenu CreateNavigationPaneContextMenu()
        {
            // A new menu is built on each call and not cached, so its entries depend on where the
            // mouse is at the moment of the call.
            var contextMenu = new ContextMenu();

            // Items are added only when the mouse is over a recognised header; otherwise the menu
            // is returned empty.
            PrepareNavigationPaneContextMenuDynamicParts(contextMenu);

            return contextMenu;
        }

        /// <summary>
        /// Creates the context menu for the given measurement
        /// </summary>
        public ContextMenu CreateMeasurementContextMenu(Measurement measurement)
        {
            // Builds a fixed menu for one measurement, and every entry passes that measurement as
            // CommandParameter so the command acts on it.
            var contextMenu = new ContextMenu();

            var contextMenuRename =  new MenuItem
            {
                Header = ControlLabels.Rename,
                Command = MeasurementCommands.Rename, CommandParameter = measurement
            };
            // The icon is set by resource key with SetResourceReference, so it follows the
            // resource dictionary rather than being copied once.
            contextMenuRename.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.Rename");
            contextMenu.Items.Add(contextMenuRename);


            var contextMenuStart = new MenuItem
            {
                Header = ControlLabels.StartSelectedMeasurement,
                Command = MeasurementCommands.RunSingleMeasurement, CommandParameter = measurement
            };
            contextMenuStart.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.Play.Small");
            contextMenu.Items.Add(contextMenuStart);

            var contextMenuClone = new MenuItem
            {
                Header = ControlLabels.CloneSelectedMeasurement,
                Command = MeasurementCommands.CopySettings, CommandParameter = measurement
            };
            contextMenuClone.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.CopySettings.Small");
            contextMenu.Items.Add(contextMenuClone);

            var contextMenuExport = new MenuItem
            {
                Header = ControlLabels.Export,
                Command = MeasurementCommands.Export, CommandParameter = measurement
            };
            contextMenuExport.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.ExportDefault.Small");
            contextMenu.Items.Add(contextMenuExport);

            var contextMenuDelete = new MenuItem
            {
                Header = ControlLabels.DeleteSelectedMeasurement,
                Command = MeasurementCommands.Delete,
                CommandParameter = measurement
            };
            contextMenuDelete.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.Bin.Delete.Small");
            contextMenu.Items.Add(contextMenuDelete);

            // The separator sets the results-clearing entry apart from the rename, start, clone,
            // export and delete entries above it.
            contextMenu.Items.Add(new Separator());
            
            var contextMenuClearResults = new MenuItem()
            {
                Header = ControlLabels.ClearResultsMeasurement,
                Command = MeasurementCommands.ClearResults, CommandParameter = measurement
            };
            contextMenuClearResults.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.ClearSelectedMeasurementResults.Small");
            contextMenu.Items.Add(contextMenuClearResults);

            return contextMenu;
        }
        
        /// <summary>
        /// Factory for a new item that belongs to the given pane and parent item from the tuple.
        /// addAdditionalItem is mapped to IsCheckable and additionalItem to SidebarRightContent.
        /// This instance overload creates items, while the static overload with the same name only
        /// looks them up.
        /// </summary>
        public NavigationPaneItem GetNavigationPaneItem((NavigationPane.Controls.NavigationPane navigationPane,
            NavigationPaneItem subNavigationPaneItems) data, string header, bool addAdditionalItem = false,
            string icon = null, string iconSelected = null, object content = null, object additionalItem = null)
            => new NavigationPaneItem(data.navigationPane, data.subNavigationPaneItems)
            {
                Header = header, IsCheckable = addAdditionalItem, IconResource = icon,
                Content = content, IconSelectedResource = iconSelected, SidebarRightContent = additionalItem
            };

        /// <summary>
        /// Tries to find the navigation pane item parent of the given item
        /// </summary>
        private static NavigationPaneItem FindParentNavigationPaneItem(NavigationPane.Controls.NavigationPane navigationPane, NavigationPaneItem item)
            => navigationPane.Items.FirstOrDefault(navItem => navItem.Items.Any(subNavItem => subNavItem == item));

        #endregion

        #region Utility

        /// <summary>
        /// Prepares the managers used by this helper
        /// </summary>
        private void PrepareManagers()
        {
            // The result is stored for later menu building; the meaning of the boolean argument is
            // not shown here.
            calibrationManager = SpectanoApp.GlobalDataManager.Get<CalibrationManager>(true);
        }

        /// <summary>
        /// Prepares the dynamic parts of the given context menu
        /// </summary>
        private void PrepareNavigationPaneContextMenuDynamicParts(ItemsControl contextMenu)
        {
            // FindAncestorOrSelf turns the element under the mouse into its
            // NavigationPaneItemHeader. A right-click outside any header gives null, and the
            // method then adds nothing.
            var item = (Mouse.DirectlyOver as DependencyObject)?.FindAncestorOrSelf<NavigationPaneItemHeader>();
            if (item == null)
            {
                return;
            }

            // The material-measurements root and its graph-and-results child share one set of bulk
            // entries. The headers are compared with the window manager's known items, not with
            // the clicked item's data.
            if (item.Equals(WindowManager.MaterialMeasurements.HeaderItem) ||
                item.Equals(WindowManager.MaterialMeasurementsGraphAndResultsTable.HeaderItem))
            {

                // The bulk commands carry no CommandParameter and act on every measurement.
                var contextMenuStartAll = new MenuItem
                {
                    Header = ControlLabels.StartAllMeasurements,
                    Command = MeasurementCommands.RunContinuousMeasurement
                };
                contextMenuStartAll.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.PlayAll.Small");
                contextMenu.Items.Add(contextMenuStartAll);

                var contextMenuAdd = new MenuItem
                {
                    Header = ControlLabels.AddMeasurement,
                    Command = MeasurementCommands.Add
                };
                contextMenuAdd.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.Add.Small");
                contextMenu.Items.Add(contextMenuAdd);

                var contextMenuClearResults = new MenuItem
                {
                    Header = ControlLabels.ClearAllMeasurementsResults,
                    Command = MeasurementCommands.ClearAllMeasurementResults
                };
                contextMenuClearResults.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.ClearAllMeasurementResults.Small");
                contextMenu.Items.Add(contextMenuClearResults);

                var contextMenuRemoveAllMeasurements = new MenuItem
                {
                    Header = ControlLabels.RemoveAllMeasurements,
                    Command = MeasurementCommands.RemoveAllMeasurements
                };
                contextMenuRemoveAllMeasurements.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.Bin.Delete.Small");
                contextMenu.Items.Add(contextMenuRemoveAllMeasurements);


                // Add active air reference toggle-box
                var contextMenuToggleActiveAirReference = new MenuItem
                {
                    Header = calibrationManager.ActiveAirReference ? ControlLabels.ActiveAirReference : ControlLabels.InactiveAirReference,
                    Command = CalibrationCommands.ToggleActiveAirReferenceCommand
                };
                contextMenuToggleActiveAirReference.SetResourceReference(MenuItem.IconProperty, calibrationManager.ActiveAirReference
                    ? "Icons.Colored.Active"
                    : "Icons.Colored.Disabled");
                contextMenu.Items.Add(contextMenuToggleActiveAirReference);
            }
            else if (item.Equals(WindowManager.ReferenceMeasurements.HeaderItem))
            {
                // Build a clear-command
                var contextMenuClearAllAirRefResults = new MenuItem
                {
                    Header = ControlLabels.ClearAllReferenceMeasurementsResults,
                    Command = MeasurementCommands.ClearAllAirReferenceMeasurementResults
                };
                contextMenuClearAllAirRefResults.SetResourceReference(MenuItem.IconProperty, "Icons.Colored.New.ClearAllReferenceResults.Small");
                contextMenu.Items.Add(contextMenuClearAllAirRefResults);

                // Set the item selected
                WindowManager.ReferenceMeasurements.IsSelected = true;
            }
            else if (item.Equals(WindowManager.ReferenceMeasurementsReferenceSettings.HeaderItem)
                     || item.Equals(WindowManager.ReferenceMeasurementsGraphAndResultsTable.HeaderItem))
            {
                // One clear entry is added per active air-reference measurement: kv.Key is both
                // the CommandParameter and the source of the label, and kv.Value is the icon
                // resource key. With no active measurements the menu stays empty. ToList makes a
                // List so that ForEach is available.
                WindowManager.RibbonManager.ActiveAirReferenceMeasurementsWithIcons.ToList().ForEach(kv =>
                {
                    var contextMenuClear = new MenuItem
                    {
                        Header = string.Format(ControlLabels.ClearResultsOf, kv.Key.MeasurementName),
                        Command = MeasurementCommands.ClearAirReferenceMeasurementResults, CommandParameter = kv.Key
                    };
                    contextMenuClear.SetResourceReference(MenuItem.IconProperty, kv.Value);
                    contextMenu.Items.Add(contextMenuClear);
                });
            }
        }

        /// <summary>
        /// Selects the item which was right-clicked - called from the context menu
        /// </summary>
        private void SelectNavigationItem()
        {
            // Get the currently hovered navigation pane item if there is one
            var item = (Mouse.DirectlyOver as DependencyObject)?.FindAncestorOrSelf<NavigationPaneItemHeader>();
            // No header under the mouse means the selection is left unchanged.
            if (item == null)
            {
                return;
            }

            // ReferenceMeasurements
            if (item.Equals(WindowManager.ReferenceMeasurements.HeaderItem))
            {
                // The fixed headers are checked first in this chain, and the first match wins;
                // only one item is selected per right-click.
                WindowManager.ReferenceMeasurements.IsSelected = true;
            }
            // ReferenceMeasurements - ReferenceSettings
            else if (item.Equals(WindowManager.ReferenceMeasurementsReferenceSettings.HeaderItem))
            {
                WindowManager.ReferenceMeasurementsReferenceSettings.IsSelected = true;
            }
            // ReferenceMeasurements - GraphAndResults
            else if (item.Equals(WindowManager.ReferenceMeasurementsGraphAndResultsTable.HeaderItem))
            {
                WindowManager.ReferenceMeasurementsGraphAndResultsTable.IsSelected = true;
            }

            // MaterialMeasurements - TestSettings - General
            else if (item.Equals(WindowManager.GeneralTestSettings.HeaderItem))
            {
                WindowManager.GeneralTestSettings.IsSelected = true;
            }
            // MaterialMeasurements - TestSettings - TestCell
            else if (item.Equals(WindowManager.TestCellSettings.HeaderItem))
            {
                WindowManager.TestCellSettings.IsSelected = true;
            }
            // MaterialMeasurements - TestSettings - Sweep
            else if (item.Equals(WindowManager.SweepSettings.HeaderItem))
            {
                WindowManager.SweepSettings.IsSelected = true;
            }


            // MaterialMeasurements
            else if (item.Equals(WindowManager.MaterialMeasurements.HeaderItem))
            {
                WindowManager.MaterialMeasurements.IsSelected = true;
            }
            // MaterialMeasurements - GraphAndResults
            else if (item.Equals(WindowManager.MaterialMeasurementsGraphAndResultsTable.HeaderItem))
            {
                WindowManager.MaterialMeasurementsGraphAndResultsTable.IsSelected = true;
            }
            // MaterialMeasurement
            else
            {
                // The fallback searches only the direct children of MaterialMeasurements and stops
                // at the first header that matches. A header that is not found there leaves the
                // selection unchanged.
                foreach (var navigationPaneItem in WindowManager.MaterialMeasurements.Items)
                {
                    if (item.Equals(navigationPaneItem.HeaderItem))
                    {
                        navigationPaneItem.IsSelected = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Determines the tabs to select based on the selected navigation pane item
        /// </summary>
        private void PreselectRibbonTabs(NavigationPane.Controls.NavigationPane navigationPane,
            NavigationPaneItem selectedItem)
        {
            // Only the two graph-and-results items switch the ribbon; any other selection leaves
            // the active tab as it is.
            if (selectedItem == WindowManager.MaterialMeasurementsGraphAndResultsTable ||
                selectedItem == WindowManager.ReferenceMeasurementsGraphAndResultsTable)
            {
                // The parent is found by scanning the direct children of each top-level item, so
                // an item nested deeper, or one not in the pane, gives null and an early return.
                var parentItem = FindParentNavigationPaneItem(navigationPane, selectedItem);
                if (parentItem == null)
                {
                    return;
                }

                // Example: selecting MaterialMeasurementsGraphAndResultsTable gives
                // MaterialMeasurements as its parent, so the measurement tab becomes active; the
                // reference graph item resolves to ReferenceMeasurements and the references tab.
                if (parentItem == WindowManager.MaterialMeasurements)
                {
                    // SetActiveRibbon is called statically on the manager type, with the tab taken
                    // from this window's ribbon manager.
                    SpectanoRibbonManager.SetActiveRibbon(WindowManager.RibbonManager.TabMeasurement);
                }
                else if (parentItem == WindowManager.ReferenceMeasurements)
                {
                    SpectanoRibbonManager.SetActiveRibbon(WindowManager.RibbonManager.TabReferences);
                }
            }
        }

        /// <summary>
        /// Returns the navigation pane item with the given names, if there is one
        /// </summary>
        public static NavigationPaneItem GetNavigationPaneItem(NavigationPane.Controls.NavigationPane navigationPane,
            string parentName, string childName = null)
        {
            // Retrieve the samples item
            var item = navigationPane.Items.FirstOrDefault(i => (string) i.Header == parentName);

            // Check if the searched item is a sub item - otherwise no sub item is required
            // and the item is returned
            if (!string.IsNullOrEmpty(childName))
            {
                // Each Header is cast to string, so the headers searched must be strings or null.
                // Example: parentName "A" found with child "B" missing gives null. If "A" is not
                // found, null is returned. If "A" has a null Items, the parent itself is returned
                // even though a child was requested.
                if (item?.Items != null)
                {
                    return item.Items.FirstOrDefault(i => (string) i.Header == childName);
                }
            }

            // Reached when childName is null or empty, or when the parent has no Items; with no
            // parent match this returns null.
            return item;
        }

        /// <summary>
        /// Changes the access status of the given content with the specified name
        /// </summary>
        public static void ChangeNavigationStatus(NavigationPane.Controls.NavigationPane navigationPane, string name, bool enabled)
        {
            // Only top-level items are searched, by exact string header; a sub-item's name never
            // matches here.
            var item = navigationPane.Items.FirstOrDefault(i => (string)i.Header == name);
            // IAdvancedAccess content is checked first, so it decides for itself what enabled
            // means, and plain IsEnabled is not set on it.
            if (item?.Content is IAdvancedAccess content)
            {
                content.ApplyAccess(enabled);
            }
            else if (item?.Content is UIElement element)
            {
                // The fallback for ordinary elements; other content, or no matching item, is left
                // untouched.
                element.IsEnabled = enabled;
            }
        }
        #endregion
    }
}
