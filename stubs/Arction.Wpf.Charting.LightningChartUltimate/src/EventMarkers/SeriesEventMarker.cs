// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;

namespace Arction.Wpf.Charting.EventMarkers
{
    public enum SeriesEventMarkerVerticalPosition
    {
        AtYValue,
        Bottom
    }

    public enum SeriesEventMarkerHorizontalPosition
    {
        AtXValue,
        Right
    }

    public enum SeriesMarkerPointShape
    {
        Circle,
        CirclePlus
    }

    /// <summary>The symbol of a series event marker.</summary>
    public class SeriesMarkerPointShapeStyle
    {
        public SeriesMarkerPointShapeStyle(LightningChartUltimate owner)
        {
            Owner = owner;
        }

        public LightningChartUltimate Owner { get; }

        public SeriesMarkerPointShape Shape { get; set; }

        public Color Color1 { get; set; }

        public Color Color2 { get; set; }

        public Color Color3 { get; set; }

        public Color BorderColor { get; set; }

        public float Width { get; set; } = 9;

        public float Height { get; set; } = 9;

        public float BorderWidth { get; set; } = 1;

        public float Angle { get; set; }

        public float BodyThickness { get; set; } = 1;

        public GradientFillPoint GradientFill { get; set; }

        public Direction LinearGradientDirection { get; set; }
    }

    /// <summary>
    /// A marker placed at a value pair on a series. The mouse events are raised by user input on
    /// the drawn marker, which this stand-in does not draw.
    /// </summary>
    public class SeriesEventMarker
    {
        private readonly PointLineSeriesBase owner;

        public SeriesEventMarker(PointLineSeriesBase owner)
        {
            this.owner = owner;
        }

        public event MouseEventHandler MouseOverOn;

        public event MouseEventHandler MouseOverOff;

        public event MouseEventHandler MouseDown;

        public event MouseEventHandler MouseUp;

        public EventMarkerTitle Label { get; set; }

        public double XValue { get; set; }

        public double YValue { get; set; }

        public SeriesMarkerPointShapeStyle Symbol { get; set; }

        public SeriesEventMarkerVerticalPosition VerticalPosition { get; set; }

        public SeriesEventMarkerHorizontalPosition HorizontalPosition { get; set; }

        public bool Visible { get; set; } = true;

        public bool MoveByMouse { get; set; } = true;

        public object Tag { get; set; }

        /// <summary>The series the marker belongs to.</summary>
        public PointLineSeriesBase GetOwnerSeries()
        {
            return owner;
        }
    }
}
