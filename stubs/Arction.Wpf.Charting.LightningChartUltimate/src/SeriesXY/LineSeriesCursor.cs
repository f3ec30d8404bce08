// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using System.Windows.Input;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.SeriesXY
{
    /// <summary>The new X value of a cursor.</summary>
    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(LineSeriesCursor cursor, double newValue)
        {
            Cursor = cursor;
            NewValue = newValue;
        }

        public LineSeriesCursor Cursor { get; }

        public double NewValue { get; }
    }

    /// <summary>
    /// A vertical cursor line at a value of the X axis. PositionChanged is raised whenever
    /// ValueAtXAxis changes; MovedByMouse follows a drag by the user on the drawn cursor, which
    /// this stand-in does not draw.
    /// </summary>
    public class LineSeriesCursor
    {
        private double valueAtXAxis;

        public LineSeriesCursor(ViewXY owner, AxisX axisX)
        {
            OwnerView = owner;
            AssignXAxisIndex = Math.Max(0, owner?.XAxes.IndexOf(axisX) ?? 0);
        }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        public event MouseEventHandler MovedByMouse;

        public ViewXY OwnerView { get; }

        public int AssignXAxisIndex { get; }

        public double ValueAtXAxis
        {
            get => valueAtXAxis;
            set
            {
                if (valueAtXAxis.Equals(value))
                {
                    return;
                }

                valueAtXAxis = value;
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(this, value));
            }
        }

        public ChartLineStyle LineStyle { get; set; } = new ChartLineStyle();

        public bool SnapToPoints { get; set; }

        public int MouseGrabPadding { get; set; }

        public bool Visible { get; set; } = true;
    }
}
