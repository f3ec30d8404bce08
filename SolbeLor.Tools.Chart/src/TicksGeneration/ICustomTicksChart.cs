/*
 * Exposes what a tick generator needs from a chart host: the chart control, its XY view, and an
 * event carrying the axis whose scale type changed.
 */
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Views.ViewXY;
using SolbeLor.Tools.Common.EventManagement;
using System;

namespace SolbeLor.Tools.Chart.TicksGeneration {
    public interface ICustomTicksChart {
        GlobalEvent<EventArgs<AxisXYBase>> ScaleTypeChanged { get; }

        LightningChartUltimate Chart { get; }

        ViewXY View { get; }
    }
}
