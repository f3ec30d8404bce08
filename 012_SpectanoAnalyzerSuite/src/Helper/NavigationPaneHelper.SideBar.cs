using System.Windows;
using NavigationPaneItem = SpectanoAnalyzerSuite.NavigationPane.Controls.NavigationPaneItem;

namespace SpectanoAnalyzerSuite.Helper
{
    public partial class NavigationPaneHelper
    {
        /// <summary>
        /// Shows the additional item of the newly selected navigation item (e.g. the chart format panel beside the
        /// graph and results table) in the right sidebar; an item without one hides the sidebar.
        /// </summary>
        private void UpdateSideBarAndGrid(NavigationPane.Controls.NavigationPane navigationPane,
            RoutedPropertyChangedEventArgs<NavigationPaneItem> e)
        {
            var sidebar = SpectanoApp.MainWindowManager.SidebarRight;
            var additionalItem = e.NewValue?.SidebarRightContent;

            sidebar.Content = additionalItem;
            sidebar.Visibility = additionalItem != null ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
