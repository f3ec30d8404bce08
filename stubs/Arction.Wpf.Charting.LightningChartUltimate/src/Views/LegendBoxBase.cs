// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System.Windows.Media;

namespace Arction.Wpf.Charting.Views
{
    public enum MouseOverHighlight
    {
        None,
        Simple
    }

    /// <summary>The base of a legend box: a box listing the series titles with check boxes.</summary>
    public abstract class LegendBoxBase
    {
        public enum LegendBoxScrollBarVisibility
        {
            Never,
            Auto
        }

        public bool Visible { get; set; } = true;

        public bool AutoSize { get; set; } = true;

        public bool AllowMouseResize { get; set; } = true;

        public bool MouseInteraction { get; set; } = true;

        public bool MoveByMouse { get; set; } = true;

        public MouseOverHighlight MouseHighlight { get; set; } = MouseOverHighlight.Simple;

        public Color HighlightSeriesTitleColor { get; set; } = Colors.Yellow;

        public LegendBoxScrollBarVisibility ScrollBarVisibility { get; set; } = LegendBoxScrollBarVisibility.Auto;

        public int BorderWidth { get; set; } = 1;

        public Color BorderColor { get; set; } = Colors.Gray;

        public Fill Fill { get; } = new Fill();

        public Shadow Shadow { get; set; } = new Shadow();
    }
}
