// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>A ribbon tab: its content shows its groups side by side.</summary>
    public class RibbonTabItem : TabItem
    {
        public static readonly DependencyProperty KeyTipProperty =
            DependencyProperty.Register(nameof(KeyTip), typeof(string), typeof(RibbonTabItem));

        public RibbonTabItem()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            Content = new ItemsControl { ItemsSource = Groups, ItemsPanel = new ItemsPanelTemplate(panel) };
        }

        public ObservableCollection<RibbonGroupBox> Groups { get; } = new ObservableCollection<RibbonGroupBox>();

        public string KeyTip
        {
            get => (string)GetValue(KeyTipProperty);
            set => SetValue(KeyTipProperty, value);
        }
    }
}
