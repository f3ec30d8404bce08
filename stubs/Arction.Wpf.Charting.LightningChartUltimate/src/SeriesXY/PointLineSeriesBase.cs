// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using System.Collections.Generic;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.EventMarkers;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.SeriesXY
{
    /// <summary>Breaks the line where a point has the given Y value (NaN for gaps).</summary>
    public class DataBreakingOptions
    {
        public bool Enabled { get; set; }

        public double Value { get; set; } = double.NaN;
    }

    /// <summary>
    /// A series of points joined by a line. It keeps its points in an array of exactly
    /// PointCount entries, in the order they were added.
    /// </summary>
    public abstract class PointLineSeriesBase : SeriesBaseXY
    {
        private SeriesPoint[] points = new SeriesPoint[0];

        protected PointLineSeriesBase(ViewXY owner, AxisX axisX, AxisY axisY)
            : base(owner, axisX, axisY)
        {
        }

        public ChartLineStyle LineStyle { get; set; } = new ChartLineStyle();

        public PointShapeStyle PointStyle { get; set; } = new PointShapeStyle();

        public bool PointsVisible { get; set; }

        public DataBreakingOptions DataBreaking { get; } = new DataBreakingOptions();

        public List<SeriesEventMarker> SeriesEventMarkers { get; } = new List<SeriesEventMarker>();

        public int PointCount => points.Length;

        /// <summary>Removes every point.</summary>
        public void Clear()
        {
            points = new SeriesPoint[0];
        }

        /// <summary>Tells the chart that the points changed; with nothing drawn, there is nothing to refresh.</summary>
        public void InvalidateData()
        {
        }

        public override void Dispose()
        {
            points = new SeriesPoint[0];
            SeriesEventMarkers.Clear();
            base.Dispose();
        }

        protected SeriesPoint[] PointArray => points;

        protected void AppendPoints(SeriesPoint[] added, bool invalidate)
        {
            if (added == null || added.Length == 0)
            {
                return;
            }

            var joined = new SeriesPoint[points.Length + added.Length];
            Array.Copy(points, joined, points.Length);
            Array.Copy(added, 0, joined, points.Length, added.Length);
            points = joined;
            if (invalidate)
            {
                InvalidateData();
            }
        }
    }

    /// <summary>A point line series whose points are expected in ascending X order.</summary>
    public class PointLineSeries : PointLineSeriesBase
    {
        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
            : base(owner, axisX, axisY)
        {
        }

        public bool CursorTrackEnabled { get; set; } = true;

        /// <summary>The points; changing an entry changes the series.</summary>
        public SeriesPoint[] Points => PointArray;

        public void AddPoints(SeriesPoint[] points, bool invalidate)
        {
            AppendPoints(points, invalidate);
        }

        public void SetXValue(int index, double value)
        {
            PointArray[index].X = value;
        }

        public void SetYValue(int index, double value)
        {
            PointArray[index].Y = value;
        }
    }

    /// <summary>A point line series whose points may come in any X order (e.g. a Nyquist curve).</summary>
    public class FreeformPointLineSeries : PointLineSeriesBase
    {
        public FreeformPointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
            : base(owner, axisX, axisY)
        {
        }

        /// <summary>The points; changing an entry changes the series.</summary>
        public SeriesPoint[] Points => PointArray;

        public void AddPoints(SeriesPoint[] points, bool invalidate)
        {
            AppendPoints(points, invalidate);
        }

        public void SetXValue(int index, double value)
        {
            PointArray[index].X = value;
        }

        public void SetYValue(int index, double value)
        {
            PointArray[index].Y = value;
        }
    }
}
