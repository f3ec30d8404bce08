// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System.Windows.Media;

namespace Arction.Wpf.Charting
{
    /// <summary>A point of a line series: its X and Y values, an optional colour and a tag the caller keeps with it.</summary>
    public struct SeriesPoint
    {
        public double X;

        public double Y;

        public Color PointColor;

        public object Tag;

        public SeriesPoint(double x, double y)
        {
            X = x;
            Y = y;
            PointColor = default(Color);
            Tag = null;
        }

        public SeriesPoint(double x, double y, object tag)
            : this(x, y)
        {
            Tag = tag;
        }
    }
}
