// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// An entry of the quick access toolbar's menu: when checked, its Target control is on the toolbar.
    /// </summary>
    public class QuickAccessMenuItem : MenuItem
    {
        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register(nameof(Target), typeof(Control), typeof(QuickAccessMenuItem));

        public QuickAccessMenuItem()
        {
            IsCheckable = true;
        }

        public Control Target
        {
            get => (Control)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }
    }
}
