// Stand-in for the outside chart library LightningChart WPF (Arction.Wpf.Charting), written from its
// callers (the chart controls, cursors, tick generator and view optimisers). A renderer is not
// rebuilt: the chart holds what the code puts in it and draws nothing.
using System;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views.ViewXY;

namespace Arction.Wpf.Charting.SeriesXY
{
    /// <summary>Which axis the begin and end values of a band refer to.</summary>
    public enum AxisBinding
    {
        XAxis,
        YAxis
    }

    /// <summary>A filled stripe between two values of an axis.</summary>
    public class Band
    {
        public Band(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            OwnerView = owner;
            AssignXAxisIndex = Math.Max(0, owner?.XAxes.IndexOf(axisX) ?? 0);
            AssignYAxisIndex = Math.Max(0, owner?.YAxes.IndexOf(axisY) ?? 0);
        }

        public ViewXY OwnerView { get; }

        public int AssignXAxisIndex { get; set; }

        public int AssignYAxisIndex { get; set; }

        public AxisBinding Binding { get; set; } = AxisBinding.XAxis;

        public double ValueBegin { get; set; }

        public double ValueEnd { get; set; }

        public bool Visible { get; set; } = true;

        public bool Behind { get; set; }

        public bool ShowInLegendBox { get; set; } = true;

        public bool MoveByMouse { get; set; } = true;

        public bool MouseResize { get; set; } = true;

        public bool MouseInteraction { get; set; } = true;

        public Fill Fill { get; } = new Fill();

        public BandTitle Title { get; } = new BandTitle();
    }
}
