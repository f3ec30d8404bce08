/*
 * Provides static chart commands of two kinds. Four parameterless commands are created by
 * Initialize. Eight commands take a chart control as their parameter and forward to the matching
 * method on that control. The parameterized commands come from property initializers, so they
 * exist before Initialize runs. Initialize does not use its spectanoApp argument.
 */
using Arction.Wpf.Charting;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.Common.Commands
{
    public static class ChartCommands
    {
        #region Properties

            public static DelegateCommand ChartView { get; private set; }
            public static DelegateCommand FormatChart { get; private set; }
            public static DelegateCommand FormatCursor { get; private set; }
            public static DelegateCommand FormatTable { get; private set; }
        #endregion

        #region Methods

            /// <summary>
            /// Each call replaces the four command instances, so bindings made before a later call
            /// keep the older objects.
            /// </summary>
            public static void Initialize(ISpectanoApp spectanoApp)
            {
                ChartView = new DelegateCommand(() => 
                { });
                FormatChart = new DelegateCommand(() =>
                { });
                FormatCursor = new DelegateCommand(() =>
                { });
                FormatTable = new DelegateCommand(() =>
                { });
            }

            /// <summary>
            /// Executing needs a non-null chart control as the command parameter, because the
            /// lambda calls the method on it directly.
            /// </summary>
            public static DelegateCommand<IBaseChartControl> ShowOrHideLegend { get; } = new DelegateCommand<IBaseChartControl>(c => c.ShowOrHideLegendBox());
            public static DelegateCommand<IBaseChartControl> ResetAxes { get; } = new DelegateCommand<IBaseChartControl>(c => c.ResetAxes());
            public static DelegateCommand<IBaseChartControl> ResetFromZoom { get; } = new DelegateCommand<IBaseChartControl>(c => c.ResetFromZoom());
            public static DelegateCommand<IBaseChartControl> OptimizeView { get; } = new DelegateCommand<IBaseChartControl>(c => c.OptimizeView());
            /// <summary>
            /// The parameter is a tuple that pairs the chart control with a measurement; Item1's
            /// OptimizeMeasurementView is called with Item2.
            /// </summary>
            public static DelegateCommand<System.Tuple<IBaseChartControl, Measurement>> OptimizeMeasurementView { get; } = new DelegateCommand<System.Tuple<IBaseChartControl, Measurement>>(c => c.Item1.OptimizeMeasurementView(c.Item2));
            public static DelegateCommand<IBaseChartControl> OptimizeYView { get; } = new DelegateCommand<IBaseChartControl>(c => c.OptimizeYView());
            public static DelegateCommand<IBaseChartControl> ShowAllMeasurements { get; } = new DelegateCommand<IBaseChartControl>(c => c.ShowAllMeasurements());
            public static DelegateCommand<IBaseChartControl> HideAllMeasurements { get; } = new DelegateCommand<IBaseChartControl>(c => c.HideAllMeasurements());
        #endregion
    }
}
