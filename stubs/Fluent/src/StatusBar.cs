// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
namespace Fluent
{
    /// <summary>The window's status bar.</summary>
    public class StatusBar : System.Windows.Controls.Primitives.StatusBar
    {
    }

    /// <summary>An entry of the status bar.</summary>
    public class StatusBarItem : System.Windows.Controls.Primitives.StatusBarItem
    {
    }
}
