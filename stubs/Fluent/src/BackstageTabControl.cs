// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// The list of the backstage: tab items show their content when selected; buttons and
    /// separators stand in the list as they are. A definitive button closes the backstage when clicked.
    /// </summary>
    public class BackstageTabControl : TabControl
    {
        public BackstageTabControl()
        {
            TabStripPlacement = Dock.Left;
            AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && button.IsDefinitive && Items.Contains(button))
            {
                for (DependencyObject parent = this; parent != null; parent = LogicalTreeHelper.GetParent(parent))
                {
                    if (parent is Backstage backstage)
                    {
                        backstage.IsOpen = false;
                        break;
                    }
                }
            }
        }
    }
}
