using System.Windows.Controls;

namespace SolbeLor.Tools.GUI.Controls
{
    /// <summary>
    ///     A list box that lays its items out as tiles, row by row.
    /// </summary>
    public class TilesListBox : ListBox
    {
        public TilesListBox()
        {
            this.ItemsPanel = new ItemsPanelTemplate(new System.Windows.FrameworkElementFactory(typeof(WrapPanel)));
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }
    }
}
