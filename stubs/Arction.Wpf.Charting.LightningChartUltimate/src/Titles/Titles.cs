// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System.Windows.Media;

namespace Arction.Wpf.Charting.Titles
{
    /// <summary>The title of the chart.</summary>
    public class ChartTitle
    {
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>The title of an axis.</summary>
    public class AxisTitle
    {
        public string Text { get; set; } = string.Empty;

        public Color Color { get; set; } = Colors.White;

        public WpfFont Font { get; set; }

        public bool MouseInteraction { get; set; } = true;

        public TextShadow Shadow { get; } = new TextShadow();
    }

    /// <summary>The title of a series, shown in the legend box.</summary>
    public class SeriesTitle
    {
        public string Text { get; set; } = string.Empty;
    }

    /// <summary>The title of a band.</summary>
    public class BandTitle
    {
        public string Text { get; set; } = string.Empty;

        public Color Color { get; set; } = Colors.White;

        public double Angle { get; set; }

        public bool Visible { get; set; } = true;

        public bool MouseInteraction { get; set; } = true;
    }

    /// <summary>The label of an event marker.</summary>
    public class EventMarkerTitle
    {
        public EventMarkerTitle(LightningChartUltimate owner)
        {
            Owner = owner;
        }

        public LightningChartUltimate Owner { get; }

        public string Text { get; set; } = string.Empty;

        public bool Visible { get; set; } = true;
    }
}
