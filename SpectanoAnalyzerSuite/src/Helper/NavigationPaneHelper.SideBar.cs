using System.Windows;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using NavigationPaneItem = SpectanoAnalyzerSuite.NavigationPane.Controls.NavigationPaneItem;

namespace SpectanoAnalyzerSuite.Helper
{
    public partial class NavigationPaneHelper
    {
        /// <summary>
        /// Shows the additional item of the newly selected navigation item (e.g. the chart format panel beside the
        /// graph and results table) in the right sidebar; an item without one hides the sidebar. Selecting a
        /// chart's item switches the cursor grid to that chart's view.
        /// </summary>
        private void UpdateSideBarAndGrid(NavigationPane.Controls.NavigationPane navigationPane,
            RoutedPropertyChangedEventArgs<NavigationPaneItem> e)
        {
            var sidebar = SpectanoApp.MainWindowManager.SidebarRight;
            var additionalItem = e.NewValue?.SidebarRightContent;

            sidebar.Content = additionalItem;
            sidebar.Visibility = additionalItem != null ? Visibility.Visible : Visibility.Hidden;

            if (e.NewValue == WindowManager.MaterialMeasurementsGraphAndResultsTable)
            {
                SpectanoApp.GlobalDataManager.Get<CursorGridManager>().UpdateGrid(ChartView.Measurement);
            }
            else if (e.NewValue == WindowManager.ReferenceMeasurementsGraphAndResultsTable)
            {
                SpectanoApp.GlobalDataManager.Get<CursorGridManager>().UpdateGrid(ChartView.AirReference);
            }
        }
    }
}
