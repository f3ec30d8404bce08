// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows;

namespace Fluent
{
    /// <summary>A WPF menu item with a ribbon size definition.</summary>
    public class MenuItem : System.Windows.Controls.MenuItem
    {
        public static readonly DependencyProperty SizeDefinitionProperty =
            DependencyProperty.Register(nameof(SizeDefinition), typeof(string), typeof(MenuItem), new PropertyMetadata("Large"));

        public string SizeDefinition
        {
            get => (string)GetValue(SizeDefinitionProperty);
            set => SetValue(SizeDefinitionProperty, value);
        }
    }
}
