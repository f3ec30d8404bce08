using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Views.ViewXY;
using SolbeLor.Tools.Chart.Helper;
using SolbeLor.Tools.Chart.TicksGeneration;
using SolbeLor.Tools.Common.EventManagement;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Gui
{
    /// <summary>
    /// The charts' logarithmic axes get their ticks from DefaultLogarithmicTicksGenerator: a labelled tick at
    /// each power of ten and unlabelled sub ticks between, labels formatted by ChartExtensions.
    /// </summary>
    public class LogarithmicTicksTest
    {
        private sealed class TicksChart : ICustomTicksChart
        {
            public TicksChart()
            {
                Chart = new LightningChartUltimate();
                ScaleTypeChanged = new GlobalEvent<EventArgs<AxisXYBase>>(this, nameof(ScaleTypeChanged));
            }

            public GlobalEvent<EventArgs<AxisXYBase>> ScaleTypeChanged { get; }

            public LightningChartUltimate Chart { get; }

            public ViewXY View => Chart.ViewXY;
        }

        [WpfFact]
        public void LogarithmicAxisGetsDecadeTicks()
        {
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                    var chart = new TicksChart();
                    var generator = new DefaultLogarithmicTicksGenerator(chart, false);
                    generator.Initialize();
                    chart.Chart.RaiseEvent(new RoutedEventArgs(FrameworkElement.LoadedEvent));

                    var axis = chart.View.XAxes[0];
                    axis.SetRange(0.3, 250);
                    axis.ScaleType = ScaleType.Logarithmic;
                    chart.ScaleTypeChanged.Raise(chart, new EventArgs<AxisXYBase>(axis));

                    Assert.True(axis.CustomTicksEnabled);
                    Assert.False(axis.AutoFormatLabels);
                    var ticks = axis.CustomTicks.ToDictionary(t => Math.Round(t.AxisValue, 9), t => t.LabelText);
                    Assert.Equal("1", ticks[1]);
                    Assert.Equal("10", ticks[10]);
                    Assert.Equal("100", ticks[100]);
                    foreach (var sub in new double[] { 2, 5, 9, 20, 50, 90, 200 })
                    {
                        Assert.Equal(string.Empty, ticks[sub]);
                    }

                    Assert.DoesNotContain(ticks.Keys, v => v < 0.3 || v > 250);

                    // Back to linear: the custom ticks go and the chart labels itself again.
                    axis.ScaleType = ScaleType.Linear;
                    chart.ScaleTypeChanged.Raise(chart, new EventArgs<AxisXYBase>(axis));
                    Assert.False(axis.CustomTicksEnabled);
                    Assert.Empty(axis.CustomTicks);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new Exception("on the STA thread", failure);
            }
        }

        [Fact]
        public void AxisLabelsOfLogarithmicTicks()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Plain numbers from 0.1 up to 999, powers of ten beyond as "1e3" or with an SI prefix.
                Assert.Equal("0.3", 0.3.FormatAxisLabel(2));
                Assert.Equal("200", 200d.FormatAxisLabel(2));
                Assert.Equal("1e3", 1000d.FormatAxisLabel(2));
                Assert.Equal("10e-3", 0.01.FormatAxisLabel(2));
                Assert.Equal("25e-6", 2.5e-5.FormatAxisLabel());
                Assert.Equal("1k", 1000d.FormatAxisLabel(2, true));
                Assert.Equal("300m", 0.3.FormatAxisLabel(2, true));

                // Decimals for a tick spacing: two at least, one more than the spacing's decade below 1.
                Assert.Equal(2, 10d.DisplayResolution());
                Assert.Equal(3, 0.05.DisplayResolution());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
