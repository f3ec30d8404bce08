// Stand-in for the outside library Fluent.Ribbon, written from its callers (the main window and
// ribbon managers, the recent-files list, the chart context menus): a plain WPF control holding
// what the code puts in it, with only the members the code uses.
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>A titled group of controls on a ribbon tab.</summary>
    public class RibbonGroupBox : HeaderedItemsControl
    {
        public RibbonGroupBox()
        {
            ItemsPanel = new ItemsPanelTemplate(new System.Windows.FrameworkElementFactory(typeof(WrapPanel)));
            Template = Button.Headered(typeof(RibbonGroupBox), new System.Windows.FrameworkElementFactory(typeof(ItemsPresenter)));
        }
    }
}
