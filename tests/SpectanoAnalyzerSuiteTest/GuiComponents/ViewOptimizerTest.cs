using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Optimizer;
using SpectanoAnalyzerSuiteTest.Gui;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.GuiComponents
{
    /// <summary>
    /// "Optimise view" on a chart: the view optimiser fits the axes of the chart settings to the
    /// values fed through the chart's series, rounded as the axis scale asks. The chart series
    /// (stand-in for LightningChart) hold WPF colours, so these run on Windows only.
    /// </summary>
    public class ViewOptimizerTest
    {
        private static FeedablePointLineSeries<T> Register<T>(IOptimizer optimizer, T series) where T : PointLineSeriesBase
        {
            var feedable = new FeedablePointLineSeries<T>(series, optimizer);
            optimizer.Initialize(new IFeedablePointLineSeries[] { feedable });
            // The series asks again whether the optimiser tracks it.
            feedable.ClearData(false);
            return feedable;
        }

        [WpfFact]
        public void ColeColeViewFitsBothAxes()
        {
            var view = new ViewXY(null);
            view.YAxes[0].SetRange(0, 100);
            var settings = new ChartSettings { DataResultView = ResultView.NyquistComplexZ };
            var optimizer = new ColeColeViewOptimizer(null, settings);
            var series = Register(optimizer, new FreeformPointLineSeries(view, view.XAxes[0], view.YAxes[0]));
            series.InsertData(new[] { new SeriesPoint(1.2, 0.5), new SeriesPoint(4.0, 3.25), new SeriesPoint(8.7, 1.0) }, false);

            optimizer.Optimize(OptimizeDirection.XAndY, null, true);

            var axes = settings.CurrentAxisSettings;
            Assert.Equal(1, axes.Xmin.Value, 9);
            Assert.Equal(9, axes.Xmax.Value, 9);
            Assert.Equal(0.4, axes.Ymin.Value, 9);
            Assert.Equal(3.3, axes.Ymax.Value, 9);
        }
    }
}
