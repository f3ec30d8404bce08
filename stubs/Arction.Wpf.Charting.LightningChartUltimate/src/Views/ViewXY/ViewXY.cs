// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using System.Collections.Generic;
using System.Windows;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;

namespace Arction.Wpf.Charting.Views.ViewXY
{
    /// <summary>An axis and the range a zoom is about to give it.</summary>
    public class RangeChangeInfo
    {
        public RangeChangeInfo(AxisXYBase axis, double newMin, double newMax)
        {
            Axis = axis;
            NewMin = newMin;
            NewMax = newMax;
        }

        public AxisXYBase Axis { get; }

        public double NewMin { get; }

        public double NewMax { get; }
    }

    /// <summary>The ranges the X and Y axes are about to get from a zoom.</summary>
    public class BeforeZoomingXYEventArgs : EventArgs
    {
        public BeforeZoomingXYEventArgs(List<RangeChangeInfo> xRanges, List<RangeChangeInfo> yRanges)
        {
            XRanges = xRanges;
            YRanges = yRanges;
        }

        public List<RangeChangeInfo> XRanges { get; }

        public List<RangeChangeInfo> YRanges { get; }
    }

    /// <summary>
    /// The XY view of the chart: its axes (one X and one Y axis to begin with), series, bands,
    /// cursors and legend box. BeforeZooming follows a zoom by the user on the drawn view, which
    /// this stand-in does not draw.
    /// </summary>
    public class ViewXY : IDisposable
    {
        // The space around the graph area that the axes, their labels and titles take.
        private static readonly Thickness GraphMargins = new Thickness(70, 30, 70, 60);

        public ViewXY(LightningChartUltimate owner)
        {
            Owner = owner;
            XAxes.Add(new AxisX(this));
            YAxes.Add(new AxisY(this));
            LegendBoxes.Add(new LegendBoxXY());
        }

        public event EventHandler<BeforeZoomingXYEventArgs> BeforeZooming;

        public LightningChartUltimate Owner { get; }

        public List<AxisX> XAxes { get; } = new List<AxisX>();

        public List<AxisY> YAxes { get; } = new List<AxisY>();

        public List<PointLineSeries> PointLineSeries { get; } = new List<PointLineSeries>();

        public List<FreeformPointLineSeries> FreeformPointLineSeries { get; } = new List<FreeformPointLineSeries>();

        public List<Band> Bands { get; } = new List<Band>();

        public List<LineSeriesCursor> LineSeriesCursors { get; } = new List<LineSeriesCursor>();

        public List<LegendBoxXY> LegendBoxes { get; } = new List<LegendBoxXY>();

        public AxisLayout AxisLayout { get; } = new AxisLayout();

        public ZoomPanOptions ZoomPanOptions { get; } = new ZoomPanOptions();

        public bool AutoSpaceLegendBoxes { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>The graph area inside the chart, in pixels; empty while the chart has no size.</summary>
        public Rect GetMarginsRect()
        {
            double width = Owner?.ActualWidth ?? 0;
            double height = Owner?.ActualHeight ?? 0;
            if (width <= 0 || height <= 0)
            {
                return Rect.Empty;
            }

            return new Rect(
                GraphMargins.Left,
                GraphMargins.Top,
                Math.Max(0, width - GraphMargins.Left - GraphMargins.Right),
                Math.Max(0, height - GraphMargins.Top - GraphMargins.Bottom));
        }

        public void Dispose()
        {
            PointLineSeries.ForEach(s => s.Dispose());
            FreeformPointLineSeries.ForEach(s => s.Dispose());
            PointLineSeries.Clear();
            FreeformPointLineSeries.Clear();
        }
    }
}
