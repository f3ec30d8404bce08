// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.SeriesXY
{
    /// <summary>
    /// The base of everything placed in the XY view against an X and a Y axis: the view it belongs
    /// to and the indexes of its axes in the view's axis lists.
    /// </summary>
    public abstract class SeriesBaseXY : IDisposable
    {
        protected SeriesBaseXY(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            OwnerView = owner;
            AssignXAxisIndex = Math.Max(0, owner?.XAxes.IndexOf(axisX) ?? 0);
            AssignYAxisIndex = Math.Max(0, owner?.YAxes.IndexOf(axisY) ?? 0);
        }

        public ViewXY OwnerView { get; private set; }

        public int AssignXAxisIndex { get; set; }

        public int AssignYAxisIndex { get; set; }

        public bool Visible { get; set; } = true;

        public bool ShowInLegendBox { get; set; } = true;

        public SeriesTitle Title { get; } = new SeriesTitle();

        public object Tag { get; set; }

        public virtual void Dispose()
        {
            OwnerView = null;
        }
    }
}
