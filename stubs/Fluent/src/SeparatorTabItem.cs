// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>A separator line, optionally titled by its Header, between backstage entries; it cannot be selected.</summary>
    public class SeparatorTabItem : TabItem
    {
        public SeparatorTabItem()
        {
            Focusable = false;
            IsEnabled = false;
        }
    }
}
