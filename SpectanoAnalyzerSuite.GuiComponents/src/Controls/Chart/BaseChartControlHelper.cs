/*
 * Configures and maintains one LightningChart XY view that plots either measurement traces or
 * air-reference traces. It covers axis setup, ranges and scale types, legend and trace visibility,
 * zoom behaviour, the test-point cursor and the optimize context menus. The constructor keeps the
 * chart's first X axis and the view's own Y axis list, and fetches the shared cursor, calibration,
 * chart and measurement managers, so instance methods change that chart and that global state
 * directly. Most instance methods read ChartSettings, which must be assigned after construction.
 * Range changes go through SetRange on the chart dispatcher; in Nyquist views they end in
 * UpdateNyquistAxes, which pads one axis so the data span matches the plot's pixel ratio.
 */
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Titles;
using Arction.Wpf.Charting.Views;
using Arction.Wpf.Charting.Views.ViewXY;
using Fluent;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.CommonGUI.Enumerations;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.CursorGrid.Interfaces;
using SolbeLor.Tools.GUI.Helper;
using SpectanoAnalyzerSuite.Common.Commands;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Properties;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Optimizer;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MenuItem = Fluent.MenuItem;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Chart
{
    /// <summary>
    /// Class BaseChartControlHelper.
    /// </summary>
    public class BaseChartControlHelper
    {
        /// <summary>
        /// Gets the spectano application.
        /// </summary>
        /// <value>The spectano application.</value>
        public ISpectanoApp SpectanoApp { get; }

        /// <summary>
        /// Gets or sets the chart settings.
        /// </summary>
        /// <value>The chart settings.</value>
        public ChartSettings ChartSettings { get; set; }

        /// <summary>
        /// Gets the chart view.
        /// </summary>
        /// <value>The chart view.</value>
        private ChartView ChartView { get; }

        /// <summary>
        /// Gets the chart.
        /// </summary>
        /// <value>The chart.</value>
        private LightningChartUltimate Chart { get; }

        /// <summary>
        /// Gets the lightning chart view.
        /// </summary>
        /// <value>The lightning chart view.</value>
        private ViewXY View { get; }

        /// <summary>
        /// Gets the calibration manager.
        /// </summary>
        /// <value>The calibration manager.</value>
        private CalibrationManager CalibrationManager { get; }

        /// <summary>
        /// Gets the test cell helper.
        /// </summary>
        /// <value>The test cell helper.</value>
        private TestCellHelper TestCellHelper { get; }

        /// <summary>
        /// Gets the cursor grid manager.
        /// </summary>
        /// <value>The cursor grid manager.</value>
        private CursorGridManager CursorGridManager { get; }

        /// <summary>
        /// Gets the measurements manager.
        /// </summary>
        /// <value>The measurements manager.</value>
        private MeasurementsManager MeasurementsManager { get; }

        /// <summary>
        /// Gets the chart manager.
        /// </summary>
        /// <value>The chart manager.</value>
        private ChartManager ChartManager { get; }

        /// <summary>
        /// Gets the x axis.
        /// </summary>
        /// <value>The x axis.</value>
        private AxisX XAxis { get; }

        /// <summary>
        /// Gets the y axes.
        /// </summary>
        /// <value>The y axes.</value>
        private List<AxisY> YAxes { get; }

        /// <summary>
        /// Determines whether [is nyquist] [the specified view].
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns><c>true</c> if [is nyquist] [the specified view]; otherwise, <c>false</c>.</returns>
        public static bool IsNyquist(ResultView view)
        {
            // True for the three Nyquist views; any other value gives false.
            return (view == ResultView.NyquistComplexZ || view == ResultView.NyquistComplexC || view == ResultView.NyquistComplexE);
        }

        /// <summary>
        /// Determines whether [is x axis logarithmic] [the specified axis settings].
        /// </summary>
        /// <param name="axisSettings">The axis settings.</param>
        /// <returns><c>true</c> if [is x axis logarithmic] [the specified axis settings]; otherwise, <c>false</c>.</returns>
        public static bool IsXAxisLogarithmic(AxisSettings axisSettings)
        {
            // Only the X scale is read; axisSettings must not be null.
            return axisSettings.XAxisResultScale == ResultScale.Logarithmic;
        }

        /// <summary>
        /// To the feedable line series.
        /// </summary>
        /// <param name="pointLineSeries">The point line series.</param>
        /// <param name="chartOptimizer">The chart optimizer.</param>
        /// <returns>IFeedablePointLineSeries[].</returns>
        public static IFeedablePointLineSeries[] ToFeedableLineSeries(IEnumerable<PointLineSeriesBase> pointLineSeries, IOptimizer chartOptimizer)
        {
            // Wrappers are collected in input order. Series that are neither
            // FreeformPointLineSeries nor PointLineSeries are left out, so the result can be
            // shorter than the input.
            List<IFeedablePointLineSeries> series = new List<IFeedablePointLineSeries>();

            pointLineSeries.ToList().ForEach(s =>
            {
                // The freeform type is tested first and the lambda returns after adding it, so
                // each series is wrapped at most once; every wrapper gets the same chartOptimizer.
                if (s is FreeformPointLineSeries freeformSeries)
                {
                    series.Add(new Optimizer.FeedablePointLineSeries<FreeformPointLineSeries>(freeformSeries, chartOptimizer));
                    return;
                }

                if (s is PointLineSeries pointSeries)
                {
                    series.Add(new Optimizer.FeedablePointLineSeries<PointLineSeries>(pointSeries, chartOptimizer));
                }
            });

            // An empty input gives an empty array.
            return series.ToArray();
        }

        /// <summary>
        /// Determines whether [is range zoomed] [the specified information].
        /// </summary>
        /// <param name="info">The information.</param>
        /// <returns><c>true</c> if [is range zoomed] [the specified information]; otherwise, <c>false</c>.</returns>
        public static bool IsRangeZoomed(RangeChangeInfo info)
        {
            // Without an axis there is nothing to compare with, so the change counts as not
            // zoomed.
            if (info.Axis == null)
            {
                return false;
            }

            double newMinimum = info.NewMin;
            double newMaximum = info.NewMax;

            // The revert range is where the axis goes back to when unzoomed; SetRange and
            // UpdateNyquistAxes store the applied range there, so any difference from it means the
            // view was zoomed or panned away.
            double minimum = info.Axis.RangeRevertMinimum;
            double maximum = info.Axis.RangeRevertMaximum;

            // Exact double comparison: a revert range of 10..1000 with a new range of 10..999.9999
            // counts as zoomed, while a change back to exactly 10..1000 does not.
            return !newMinimum.Equals(minimum) || !newMaximum.Equals(maximum);
        }

        /// <summary>
        /// Results the view to x axis text.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <returns>The label of the x axis representation.</returns>
        public static string ResultViewToXAxisText(ResultView resultView)
        {
            // All Bode views share the frequency label, and each Nyquist view has its own label.
            // Unlisted views throw ArgumentOutOfRangeException, so a new ResultView value must be
            // added here and in ResultViewToYAxisText.
            switch (resultView)
            {
                case ResultView.BodeTangDelta:
                case ResultView.BodePowerFactor:
                case ResultView.BodeRx:
                case ResultView.BodeCc:
                case ResultView.BodeEe:
                case ResultView.BodeZPhase:
                case ResultView.BodeYPhase:
                    return ControlLabels.XAxisHz;
                case ResultView.NyquistComplexZ:
                    return ControlLabels.XAxisNiquistZ;
                case ResultView.NyquistComplexC:
                    return ControlLabels.XAxisNiquistC;
                case ResultView.NyquistComplexE:
                    return ControlLabels.XAxisNiquistE;
                case ResultView.PdcIpol:
                    return ControlLabels.XAxisIpol;
                default:
                    throw new ArgumentOutOfRangeException(nameof(resultView), resultView, null);
            }
        }

        /// <summary>
        /// Sets the type of the scale.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="scaleType">Type of the scale.</param>
        /// <param name="scaleTypeChangedAction">The scale type changed action.</param>
        public static void SetScaleType(AxisXYBase axis, ResultScale scaleType, Action<AxisXYBase> scaleTypeChangedAction)
        {
            // The comparison uses the numeric enum values, so ResultScale and the chart's
            // ScaleType must share their numbering; the cast on the next line relies on the same
            // match.
            bool hasChanged = !((int)axis.ScaleType).Equals((int)scaleType);
            // The scale is written even when it is unchanged; only the callback depends on
            // hasChanged.
            axis.ScaleType = (ScaleType)scaleType;

            // The callback runs once per real change and may be null. Switching a linear axis to
            // Logarithmic calls it; setting Logarithmic a second time does not.
            if (hasChanged && scaleTypeChangedAction != null)
            {
                scaleTypeChangedAction(axis);
            }
        }

        /// <summary>
        /// Results the view to y axis text.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <param name="axisText">if set to <c>true</c> the labels are marked as axis labels.</param>
        /// <returns>The label for the y axis representation.</returns>
        public static string[] ResultViewToYAxisText(ResultView resultView, bool axisText = true)
        {
            // Index 0 is the left axis label and index 1 the right one. An empty string at index 1
            // marks a view with a single Y axis (see GetNumberOfAxis). The BodeTangDelta array
            // carries a third empty entry, which callers reading indices 0 and 1 never reach.
            switch (resultView)
            {
                case ResultView.BodeTangDelta:
                    {
                        return new[] { ControlLabels.YAxisTanDelta, string.Empty, string.Empty }.MarkAsAxis(axisText);
                    }
                case ResultView.BodePowerFactor:
                    {
                        return new[] { ControlLabels.YAxisPowerFactor, string.Empty }.MarkAsAxis(axisText);
                    }
                case ResultView.BodeRx:
                    {
                        return new[] { ControlLabels.YAxisBodeRxLeft, ControlLabels.YAxisBodeRxRight }.MarkAsAxis(axisText);
                    }
                case ResultView.BodeCc:
                    {
                        return new[] { ControlLabels.YAxisBodeCcLeft, ControlLabels.YAxisBodeCcRight }.MarkAsAxis(axisText);
                    }
                case ResultView.BodeEe:
                    {
                        return new[] { ControlLabels.YAxisBodeEeLeft, ControlLabels.YAxisBodeEeRight }.MarkAsAxis(axisText);
                    }
                case ResultView.BodeZPhase:
                    {
                        return new[] { ControlLabels.YAxisBodeZPhaseLeft, ControlLabels.YAxisBodeZPhaseRight }.MarkAsAxis(axisText);
                    }
                case ResultView.BodeYPhase:
                    {
                        return new[] { ControlLabels.YAxisBodeYPhaseLeft, ControlLabels.YAxisBodeYPhaseRight }.MarkAsAxis(axisText);
                    }
                // Nyquist labels bypass MarkAsAxis. With axisText true they use the dedicated
                // negative-axis label; otherwise they use the result-view enum label with its
                // prefix removed, which UpdateTraceLegend uses for series titles.
                case ResultView.NyquistComplexZ:
                    {
                        return new[] { axisText ? ControlLabels.YAxisNyquistNegativeZ : ConvertColeColeString(ControlLabels.EnumResultViewNyquistComplexZ), string.Empty };
                    }
                case ResultView.NyquistComplexC:
                    {
                        return new[] { axisText ? ControlLabels.YAxisNyquistNegativeC : ConvertColeColeString(ControlLabels.EnumResultViewNyquistComplexC), string.Empty };
                    }
                case ResultView.NyquistComplexE:
                    {
                        return new[] { axisText ? ControlLabels.YAxisNyquistNegativeE : ConvertColeColeString(ControlLabels.EnumResultViewNyquistComplexE), string.Empty };
                    }
                case ResultView.PdcIpol:
                    {
                        return new[] { ControlLabels.YAxisIpol, ControlLabels.YAxisIDpol }.MarkAsAxis(axisText);
                    }
                default:
                    // Same rule as the X label switch: unknown views throw rather than returning a
                    // label.
                    throw new ArgumentOutOfRangeException(nameof(resultView), resultView, null);
            }
        }

        /// <summary>
        /// Gets the number of axis.
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <returns>The number of available axes.</returns>
        public static int GetNumberOfAxis(ResultView resultView)
        {
            // The view has two axes when the second label is non-empty, otherwise one. BodeRx
            // returns two non-empty labels and so gives 2; the Nyquist views return string.Empty
            // at index 1 and so give 1. Unlisted views throw from ResultViewToYAxisText.
            return !ResultViewToYAxisText(resultView)[1].Equals(string.Empty) ? 2 : 1;
        }

        /// <summary>
        /// Converts the cole cole string.
        /// </summary>
        /// <param name="label">The label.</param>
        /// <returns>System.String.</returns>
        private static string ConvertColeColeString(string label)
        {
            // Every occurrence of the prefix label is removed, then the spaces left around it are
            // trimmed.
            return label.Replace(ControlLabels.EnumResultViewColeColePrefix, string.Empty).Trim();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseChartControlHelper"/> class.
        /// </summary>
        /// <param name="app">Instance of the main application class.</param>
        /// <param name="view">Chart controls view.</param>
        /// <param name="chart">LightningChart instance.</param>
        public BaseChartControlHelper(ISpectanoApp app, ChartView view, LightningChartUltimate chart)
        {
            SpectanoApp = app;
            ChartView = view;
            Chart = chart;
            // All axis, legend and zoom work goes through this XY view of the given chart.
            View = chart.ViewXY;

            // Only the first X axis is used. The view must already contain one, otherwise First
            // throws.
            XAxis = View.XAxes.First();
            // YAxes is the view's own list, not a copy, so when SetupYAxes adds axes here it adds
            // them to the chart.
            YAxes = View.YAxes;

            // The managers are fetched once from the global data manager and shared with the rest
            // of the application, so changes made through them, such as the cursor position, are
            // seen elsewhere.
            CursorGridManager = app.GlobalDataManager.Get<CursorGridManager>();
            CalibrationManager = app.GlobalDataManager.Get<CalibrationManager>();
            ChartManager = app.GlobalDataManager.Get<ChartManager>();
            MeasurementsManager = app.GlobalDataManager.Get<MeasurementsManager>();
            // TestCellHelper supplies the cylindrical, disk and others selection, which decides
            // which air references are shown and listed.
            TestCellHelper = new TestCellHelper(app);
        }

        /// <summary>
        /// Creates the chart cursor.
        /// </summary>
        /// <param name="cursor">The cursor.</param>
        /// <returns>LineSeriesCursor.</returns>
        public LineSeriesCursor CreateChartCursor(ICursor cursor)
        {
            // The cursor colour comes from the default line style; its width and pattern come from
            // the shared definitions.
            LineStyle lineStyle = LineStyleGenerator.GetStyle<LineStyle>(LineStyleType.Default, 1, false, true);
            // The cursor starts at the cursor model's test point, snaps to data points and can be
            // grabbed within 5 pixels of the line.
            LineSeriesCursor chartCursor = new LineSeriesCursor(View, XAxis)
            {
                ValueAtXAxis = cursor.TestPoint,
                SnapToPoints = true,
                LineStyle =
                {
                    Color = lineStyle.Color,
                    Width = CommonDefinitions.ChartCursorWidth,
                    Pattern = CommonDefinitions.ChartCursorPattern
                },
                MouseGrabPadding = 5
            };

            // For a mouse drag the value is read from the sender's current position instead of the
            // event arguments.
            chartCursor.MovedByMouse += (sender, args) =>
            {
                LineSeriesCursor movedCursor = sender as LineSeriesCursor;
                MoveCursor(movedCursor, movedCursor?.ValueAtXAxis);
            };

            // Programmatic moves and mouse moves both end in MoveCursor, which clamps the value
            // and writes it back to ValueAtXAxis. If that write raises this event again, the value
            // is already in range and clamps to itself.
            chartCursor.PositionChanged += (sender, args) =>
            {
                LineSeriesCursor movedCursor = sender as LineSeriesCursor;
                MoveCursor(movedCursor, args.NewValue);
            };

            return chartCursor;
        }

        /// <summary>
        /// Traces the filter condition.
        /// </summary>
        /// <param name="traceKeyValuePair">The trace key value pair.</param>
        /// <returns><c>true</c> if the trace belongs to this chart view, <c>false</c> otherwise.</returns>
        public bool TraceFilterCondition(KeyValuePair<Trace, TraceInformation> traceKeyValuePair)
        {
            // Membership is decided by comparing the trace with the traces of the two
            // air-reference measurements, not by trace type; ChartViewFilter checks the type
            // instead.
            bool isAirReferenceTrace = IsAirReference(traceKeyValuePair.Key);

            if (ChartView == ChartView.AirReference && isAirReferenceTrace)
            {
                return true;
            }

            if (ChartView == ChartView.Measurement && !isAirReferenceTrace)
            {
                return true;
            }

            // Any other chart view accepts no trace.
            return false;
        }

        /// <summary>
        /// Applies the visibility and legend box information.
        /// </summary>
        public void ApplyVisibilityAndLegendBoxInformation()
        {
            // Only traces that belong to this view are touched; traces of the other view keep
            // their visibility.
            foreach (KeyValuePair<Trace, TraceInformation> valuePair in ChartManager.Traces.Where(TraceFilterCondition))
            {
                ApplyVisibilityAndLegendBoxInformation(valuePair.Value);
            }
        }

        /// <summary>
        /// Applies the visibility and legend box information.
        /// </summary>
        /// <param name="traceInfo">The trace information.</param>
        public void ApplyVisibilityAndLegendBoxInformation(TraceInformation traceInfo)
        {
            // Each trace owns four series: 0 and 1 hold left and right data for the Bode and
            // Nyquist views, and 2 and 3 hold left and right data for PdcIpol, so at most one pair
            // is visible at a time. traceInfo must hold at least four series.
            ResultView resultView = ChartSettings.DataResultView;
            int numberOfAxis = GetNumberOfAxis(resultView);

            // In the air-reference view, the cylindrical cell shows only the first air reference
            // and the others selection shows none. Hidden traces are also taken out of the legend.
            if (ChartView == ChartView.AirReference && ((TestCellHelper.IsCylindricalSelected && !IsFirstAirReference(traceInfo.Measurement)) || TestCellHelper.IsOthersSelected))
            {
                traceInfo.PointLineSeries[0].Visible = false;
                traceInfo.PointLineSeries[1].Visible = false;

                traceInfo.PointLineSeries[0].ShowInLegendBox = false;
                traceInfo.PointLineSeries[1].ShowInLegendBox = false;

                traceInfo.PointLineSeries[2].Visible = false;
                traceInfo.PointLineSeries[3].Visible = false;

                traceInfo.PointLineSeries[2].ShowInLegendBox = false;
                traceInfo.PointLineSeries[3].ShowInLegendBox = false;

                return;
            }

            // Left series follow the trace's left visibility flag; right series also need a second
            // axis. For BodeRx with left visible and right hidden, series 0 is shown, series 1 is
            // hidden but stays in the legend, and series 2 and 3 leave both the plot and the
            // legend.
            traceInfo.PointLineSeries[0].Visible = traceInfo.Measurement.Trace.IsLeftVisible && resultView != ResultView.PdcIpol;
            traceInfo.PointLineSeries[1].Visible = traceInfo.Measurement.Trace.IsRightVisible && (resultView != ResultView.PdcIpol && numberOfAxis > 1);
            traceInfo.PointLineSeries[0].ShowInLegendBox = resultView != ResultView.PdcIpol;
            traceInfo.PointLineSeries[1].ShowInLegendBox = resultView != ResultView.PdcIpol && numberOfAxis > 1;

            // The PdcIpol pair uses the same conditions with the view test inverted.
            traceInfo.PointLineSeries[2].Visible = traceInfo.Measurement.Trace.IsLeftVisible && resultView == ResultView.PdcIpol;
            traceInfo.PointLineSeries[3].Visible = traceInfo.Measurement.Trace.IsRightVisible && (resultView == ResultView.PdcIpol && numberOfAxis > 1);
            traceInfo.PointLineSeries[2].ShowInLegendBox = resultView == ResultView.PdcIpol;
            traceInfo.PointLineSeries[3].ShowInLegendBox = resultView == ResultView.PdcIpol && numberOfAxis > 1;
        }

        /// <summary>
        /// Determines whether [is valid measurement] [the specified measurement].
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <param name="view">The view.</param>
        /// <returns><c>true</c> if [is valid measurement] [the specified measurement]; otherwise, <c>false</c>.</returns>
        public bool IsValidMeasurement(Measurement measurement, ChartView view)
        {
            // Any view other than Measurement and AirReference falls through to false.
            switch (view)
            {
                case ChartView.Measurement:
                    {
                        return !IsAirReference(measurement);
                    }
                case ChartView.AirReference:
                    {
                        return IsAirReference(measurement);
                    }
            }

            return false;
        }

        /// <summary>
        /// Updates the trace legend.
        /// </summary>
        public void UpdateTraceLegend()
        {
            // Traces are selected by runtime type here, unlike
            // ApplyVisibilityAndLegendBoxInformation, which selects by air-reference membership.
            foreach (KeyValuePair<Trace, TraceInformation> valuePair in ChartManager.Traces.Where(ChartViewFilter))
            {
                // Legend titles use the non-axis labels: series 0 and 2 take the left label and
                // series 1 and 3 the right one. In one-axis Nyquist views the right-hand titles
                // end right after the colon, because that label is empty.
                valuePair.Value.PointLineSeries[0].Title.Text = valuePair.Key.TraceName + ": " + ResultViewToYAxisText(ChartSettings.DataResultView, false)[0];
                valuePair.Value.PointLineSeries[1].Title.Text = valuePair.Key.TraceName + ": " + ResultViewToYAxisText(ChartSettings.DataResultView, false)[1];
                valuePair.Value.PointLineSeries[2].Title.Text = valuePair.Key.TraceName + ": " + ResultViewToYAxisText(ChartSettings.DataResultView, false)[0];
                valuePair.Value.PointLineSeries[3].Title.Text = valuePair.Key.TraceName + ": " + ResultViewToYAxisText(ChartSettings.DataResultView, false)[1];
            }

            // The legend box is restyled after the titles change.
            SetupLegendBox();
        }

        /// <summary>
        /// Updates the chart render options.
        /// </summary>
        public void UpdateChartRenderOptions()
        {
            // BeginUpdate and EndUpdate batch every change below into one redraw.
            Chart.BeginUpdate();
            Chart.Options.FallbackWpfImagePresentation = false;

            // The device info tells whether a renderer has already been created and whether D2D 11
            // is supported.
            RenderDeviceInfo deviceInfo = Chart.GetRenderDeviceInfo();

            // Undefined stays when no branch matches, for example Auto mode with a created device
            // that supports D2D 11.
            RendererDeviceType deviceType = RendererDeviceType.Undefined;

            // Before any device exists, Auto mode uses the device type stored in the settings.
            if (!deviceInfo.Created && Common.Properties.Settings.Default.ChartRenderMode == ChartRenderMode.Auto)
            {
                deviceType = Common.Properties.Settings.Default.ChartRendererDeviceType;
            }
            else if ((Common.Properties.Settings.Default.ChartRenderMode == ChartRenderMode.Auto && !deviceInfo.D2Dv11Supported) || Common.Properties.Settings.Default.ChartRenderMode == ChartRenderMode.Software)
            {
                // Software mode, or Auto mode without D2D 11 support, uses software rendering into
                // a bitmap.
                deviceType = RendererDeviceType.SoftwarePlusBitmap;
            }
            else if (Common.Properties.Settings.Default.ChartRenderMode == ChartRenderMode.Hardware)
            {
                deviceType = RendererDeviceType.Hardware;
            }
            else if (Common.Properties.Settings.Default.ChartRenderMode == ChartRenderMode.HardwareDx9)
            {
                // HardwareDx9 maps to the older limited-power hardware renderer.
                deviceType = RendererDeviceType.HardwareLimitedPowerOld;
            }

            // A new options object replaces the old one, so every call reads the antialiasing and
            // font settings afresh from the user settings.
            Chart.ChartRenderOptions = new RenderOptionsCommon
            {
                DeviceType = deviceType,
                FontsQuality = FontsRenderingQuality.Default,
                LineAAType2D = Common.Properties.Settings.Default.ChartLineAntiAliasing,
                AntiAliasLevel = Common.Properties.Settings.Default.ChartAntiAliasLevel,
                ViewXY =
                {
                    LineSeriesEnhancedAntiAliasing = Common.Properties.Settings.Default.ChartEnhancedAntiAlias
                }
            };

            // Titles are reassigned inside the same update batch, after the new render options
            // have been set.
            ReassignAxesTitles();

            Chart.EndUpdate();
        }

        /// <summary>
        /// Updates the nyquist axes.
        /// </summary>
        public void UpdateNyquistAxes(bool isZoomed, int iteration = 1)
        {
            // All axis work runs on the chart's dispatcher, and nothing happens if the chart or
            // its dispatcher is null. When called on the UI thread, Invoke runs the delegate
            // directly, and the recursive call below relies on this.
            Chart?.Dispatcher?.Invoke(() =>
            {
                // Only Nyquist views are fitted; every other view returns without touching the
                // chart.
                if (!ChartSettings.DataResultView.IsOfTypeNyquist()) {
                    return;
                }

                Chart.BeginUpdate();
                // Only the left Y axis is paired with the X axis.
                AxisY yAxis = View.YAxes[0];

                // The ratio is the plot area's width over its height in pixels; an 800 by 400 area
                // gives 2.
                Rect marginRectBefore = View.GetMarginsRect();
                double chartRatioBefore = (marginRectBefore.Width * 1.0) / (marginRectBefore.Height * 1.0);

                // A zoomed view is left as the user set it. A non-positive or NaN ratio, as with
                // an empty plot area, also skips the fit.
                if (!isZoomed && chartRatioBefore > 0) {
                    double xMaximum = XAxis.RangeRevertMaximum;
                    double xMinimum = XAxis.RangeRevertMinimum;

                    double yMaximum = yAxis.RangeRevertMaximum;
                    double yMinimum = yAxis.RangeRevertMinimum;

                    // Each pass reads the revert ranges, which an earlier pass may already have
                    // overwritten with its fitted values. With an unchanged ratio of 2 and fitted
                    // ranges of 10 and 5, the next pass computes an offset of (5*2 - 10)/2 = 0 and
                    // changes nothing.
                    double xRange = Math.Abs(xMaximum - xMinimum);
                    double yRange = Math.Abs(yMaximum - yMinimum);

                    // When the data is relatively wider than the plot, X keeps its range and Y is
                    // padded; otherwise Y keeps its range and X is padded. Example: ratio 2, X
                    // 0..10, Y 0..2 gives 10/2 = 5 > 2, so Y is padded by (10/2 - 2)/2 = 1.5 to
                    // -1.5..3.5 before rounding, a span of 5 that matches 10/2. A zero yRange
                    // makes the quotient infinite and also takes this branch.
                    if (xRange / yRange > chartRatioBefore) {
                        XAxis.Maximum = xMaximum;
                        XAxis.Minimum = xMinimum;

                        // The fitted range is stored as the revert range, so it becomes the unzoom
                        // target and the baseline for IsRangeZoomed.
                        XAxis.RangeRevertMaximum = XAxis.Maximum;
                        XAxis.RangeRevertMinimum = XAxis.Minimum;

                        double yAxisOffset = (xRange / chartRatioBefore - yRange) / 2;
                        // The padded range is rounded linearly; a null bound after rounding falls
                        // back to the unpadded data value.
                        var yRangeRounded = new Range {
                            Ymin = yMinimum - yAxisOffset,
                            Ymax = yMaximum + yAxisOffset
                        }.Round(RoundMode.Linear, false);

                        yAxis.Maximum = yRangeRounded.Ymax ?? yMaximum;
                        yAxis.Minimum = yRangeRounded.Ymin ?? yMinimum;

                        yAxis.RangeRevertMaximum = yAxis.Maximum;
                        yAxis.RangeRevertMinimum = yAxis.Minimum;
                    }
                    else {
                        yAxis.Maximum = yMaximum;
                        yAxis.Minimum = yMinimum;

                        yAxis.RangeRevertMaximum = yAxis.Maximum;
                        yAxis.RangeRevertMinimum = yAxis.Minimum;

                        // Mirror case. Example: ratio 2, X 0..2, Y 0..4 gives 2/4 = 0.5, which is
                        // not above 2, so X is padded by (4*2 - 2)/2 = 3 to -3..5, a span of 8
                        // that is twice the Y span.
                        double xAxisOffset = (yRange * chartRatioBefore - xRange) / 2;
                        var xRangeRounded = new Range {
                            Xmin = xMinimum - xAxisOffset,
                            Xmax = xMaximum + xAxisOffset
                        }.Round(RoundMode.Linear, false);

                        XAxis.Maximum = xRangeRounded.Xmax ?? xMaximum;
                        XAxis.Minimum = xRangeRounded.Xmin ?? xMinimum;

                        XAxis.RangeRevertMaximum = XAxis.Maximum;
                        XAxis.RangeRevertMinimum = XAxis.Minimum;
                    }
                }

                // The batch ends here so the chart lays out the new ranges before the margins are
                // measured again.
                Chart.EndUpdate();

                // New tick labels can change the margins and with them the plot ratio.
                Rect marginRectAfter = View.GetMarginsRect();
                double chartRatioAfter = (marginRectAfter.Width * 1.0) / (marginRectAfter.Height * 1.0);

                // While the ratio keeps changing the fit is repeated. iteration starts at 1 and
                // recursion requires it to be below 10, so at most ten passes run.
                if (!isZoomed && iteration < 10 && !chartRatioBefore.Equals(chartRatioAfter)) {
                    UpdateNyquistAxes(false, ++iteration);
                }

                // The message is built lazily and written at Debug level under the Chart category.
                Log.Write(() => $"{nameof(UpdateNyquistAxes)}: {nameof(iteration)} = {iteration}; "
                    + $"{nameof(XAxis)}.{nameof(XAxis.Minimum)} = {XAxis.Minimum}; "
                    + $"{nameof(XAxis)}.{nameof(XAxis.Maximum)} = {XAxis.Maximum}; "
                    + $"{nameof(yAxis)}.{nameof(yAxis.Minimum)} = {yAxis.Minimum}; "
                    + $"{nameof(yAxis)}.{nameof(yAxis.Maximum)} = {yAxis.Maximum}", "Chart", LogLevel.Debug);
            });
        }

        /// <summary>
        /// Setup the default zoom view options.
        /// </summary>
        public void SetupDefaultZoomPanOptions()
        {
            // The mouse wheel zooms only in X; the wheel over an axis zooms that axis.
            View.ZoomPanOptions.MouseWheelZooming = MouseWheelZooming.Horizontal;
            View.ZoomPanOptions.AxisMouseWheelAction = AxisMouseWheelAction.ZoomMain;

            // A left drag draws a zoom rectangle; the right button does nothing.
            View.ZoomPanOptions.LeftMouseButtonAction = MouseButtonAction.Rectangle;
            View.ZoomPanOptions.RightMouseButtonAction = MouseButtonAction.None;

            View.ZoomPanOptions.RightToLeftZoomAction = RightToLeftZoomActionXY.ZoomMiddle;

            // Modifier keys add no alternative mouse actions.
            View.ZoomPanOptions.AltEnabled = false;
            View.ZoomPanOptions.CtrlEnabled = false;
            View.ZoomPanOptions.ShiftEnabled = false;
        }

        /// <summary>
        /// Setup the zoom view options.
        /// </summary>
        public void SetZoomPanOptions(ResultView resultView)
        {
            // Any logarithmic axis rules out a fixed aspect ratio, even in a Nyquist view.
            if (XAxis.ScaleType == ScaleType.Logarithmic || YAxes.Any(y => y.ScaleType == ScaleType.Logarithmic))
            {
                DisableAspectRatio();
            }
            else {
                // Linear Nyquist views lock zooming to a manual width-to-height ratio of 1.0;
                // every other case zooms without an aspect lock.
                if (resultView == ResultView.NyquistComplexC ||
                    resultView == ResultView.NyquistComplexZ ||
                    resultView == ResultView.NyquistComplexE)
                {
                    EnableAspectRatio();
                }
                else
                {
                    DisableAspectRatio();
                }
            }

            // The default mouse options are reapplied after each aspect change.
            SetupDefaultZoomPanOptions();
        }

        /// <summary>
        /// Applies the axis mouse interaction.
        /// </summary>
        /// <param name="xAxis">The x axis.</param>
        /// <param name="isZoomed">if set to <c>true</c> [is zoomed].</param>
        public void ApplyAxisMouseInteraction(AxisX xAxis, bool isZoomed)
        {
            // While zoomed, the title carries the zoom marker and the axis reacts to the mouse;
            // when unzoomed, the plain title returns and mouse interaction is off.
            if (isZoomed)
            {
                xAxis.Title.Text = ResultViewToXAxisText(ChartSettings.DataResultView).MarkAsZoomed();
                xAxis.MouseInteraction = true;
            }
            else
            {
                xAxis.Title.Text = ResultViewToXAxisText(ChartSettings.DataResultView);
                xAxis.MouseInteraction = false;
            }
        }

        /// <summary>
        /// Calculates the cursor position.
        /// </summary>
        /// <param name="expectedPosition">The expected position.</param>
        /// <returns>System.Double.</returns>
        public double CalculateCursorPosition(double expectedPosition)
        {
            // Without settings there are no bounds, so the position is used as given.
            if (ChartSettings?.CurrentAxisSettings == null)
            {
                return expectedPosition;
            }

            // The bounds come from the curve parameter range of the current view. Either bound may
            // be null, which leaves that side open.
            var minMax = ChartSettings.CurrentAxisSettings.CurveParameterMinMax(ChartSettings.DataResultView);
            var minimum = minMax.Item1;
            var maximum = minMax.Item2;

            // With bounds 10 and 1000, a value of 5 becomes 10, 2000 becomes 1000, and 500 stays
            // unchanged.
            if (minimum != null && expectedPosition < minimum)
            {
                return minimum.Value;
            }

            if (maximum != null && expectedPosition > maximum)
            {
                return maximum.Value;
            }

            return expectedPosition;
        }

        /// <summary>
        /// Applies the axis mouse interaction.
        /// </summary>
        /// <param name="yAxis">The y axis.</param>
        /// <param name="isZoomed">if set to <c>true</c> [is zoomed].</param>
        public void ApplyAxisMouseInteraction(AxisY yAxis, bool isZoomed)
        {
            // The first Y axis is the left one (label index 0); any other axis is treated as the
            // right one (index 1).
            int index = YAxes[0].Equals(yAxis) ? 0 : 1;

            if (isZoomed)
            {
                yAxis.Title.Text = ResultViewToYAxisText(ChartSettings.DataResultView)[index].MarkAsZoomed();
                yAxis.MouseInteraction = true;
            }
            else
            {
                yAxis.Title.Text = ResultViewToYAxisText(ChartSettings.DataResultView)[index];
                yAxis.MouseInteraction = false;
            }
        }

        /// <summary>
        /// Handles the chart mouse double click.
        /// </summary>
        /// <param name="eventArgs">The event arguments.</param>
        public void HandleChartMouseDoubleClick(MouseEventArgs eventArgs)
        {
            // A double click does not move the cursor in Nyquist views.
            if (ChartSettings.DataResultView.IsOfTypeNyquist()) {
                return;
            }

            // The click point is taken relative to the chart, and its X pixel, truncated to an
            // integer, is converted to a value on the first X axis.
            Point clickPosition = eventArgs.GetPosition(Chart);
            Chart.ViewXY.XAxes.First().CoordToValue((int)clickPosition.X, out double xVal);
            // The value is clamped before it is set on the shared cursor grid manager.
            CursorGridManager.CursorPosition = CalculateCursorPosition(xVal);
        }

        /// <summary>
        /// Gets the point shape style.
        /// </summary>
        /// <param name="trace">The trace.</param>
        /// <param name="series">The series.</param>
        public PointShapeStyle GetPointShapeStyle(Trace trace, SeriesBaseXY series)
        {
            // Series assigned to the first Y axis get squares and series on any later axis get
            // circles, so left and right data look different.
            Shape shape = Shape.Square;

            if (series.AssignYAxisIndex > 0)
            {
                shape = Shape.Circle;
            }

            // Only the middle gradient colour carries the trace colour; the other two are
            // transparent.
            return new PointShapeStyle
            {
                GradientFill = GradientFillPoint.LightEdges,
                Shape = shape,
                Color1 = Colors.Transparent,
                Color2 = trace.Style.Color,
                Color3 = Colors.Transparent
            };
        }

        /// <summary>
        /// Setups the legend box.
        /// </summary>
        public void SetupLegendBox()
        {
            // Automatic legend spacing is switched on even when no legend box exists; the
            // remaining styling applies only to the first legend box.
            View.AutoSpaceLegendBoxes = true;
            LegendBoxXY legendBox = View.LegendBoxes.FirstOrDefault();

            if (legendBox == null)
            {
                return;
            }

            legendBox.AutoSize = true;
            legendBox.Visible = true;
            legendBox.AllowMouseResize = false;
            legendBox.Layout = LegendBoxLayout.Grid;
            legendBox.Position = LegendBoxPositionXY.RightBottom;
            legendBox.BorderWidth = 0;
            legendBox.BorderColor = Colors.Transparent;
            legendBox.Shadow = new Shadow { Visible = false };
            legendBox.ScrollBarVisibility = LegendBoxBase.LegendBoxScrollBarVisibility.Never;
            legendBox.Fill.GradientFill = GradientFill.Solid;
            legendBox.Fill.Color = Colors.White;
            legendBox.Fill.GradientColor = Colors.White;
            legendBox.MouseHighlight = MouseOverHighlight.None;
            legendBox.MouseInteraction = true;
            legendBox.MoveByMouse = false;
            // The highlight colour is looked up as a resource of the main window and must resolve
            // to a Color for the cast to succeed.
            legendBox.HighlightSeriesTitleColor = (Color)SpectanoApp.MainWindowManager.MainWindow.TryFindResource("Colors.VeltetoRed");
        }

        /// <summary>
        /// Setups the x axis.
        /// </summary>
        /// <returns>Setup x axis.</returns>
        public AxisX SetupXAxis()
        {
            // On a logarithmic scale, zero and negative values are clamped to the shared
            // LogZeroClamp value.
            XAxis.LogZeroClamp = CommonDefinitions.LogZeroClamp;
            XAxis.ScrollMode = XAxisScrollMode.None;
            XAxis.ValueType = AxisValueType.Number;
            XAxis.AxisThickness = 1;

            XAxis.Title.Shadow.Style = TextShadowStyle.None;
            XAxis.Title.Color = Colors.Black;
            // The title starts empty; UpdateXAxis and ApplyAxisMouseInteraction later fill it in
            // for the result view.
            XAxis.Title.Text = string.Empty;
            XAxis.Title.Font = new WpfFont(CommonDefinitions.XAxisTitleFont, CommonDefinitions.XAxisTitleFontSize);
            XAxis.Title.MouseInteraction = false;
            XAxis.LabelsFont = new WpfFont("Segoe UI", 12);
            // Mouse interaction and mouse scaling start off; ApplyAxisMouseInteraction turns
            // interaction on while the view is zoomed.
            XAxis.MouseInteraction = false;
            XAxis.MouseScaling = false;

            // Only the major gridlines and ticks are shown; the minor ones are configured but
            // hidden.
            XAxis.MajorGrid = new GridOptions
            {
                Pattern = LinePattern.Solid,
                Color = Colors.LightGray,
                PatternScale = 1,
                Visible = true
            };

            XAxis.MinorGrid = new GridOptions
            {
                Pattern = LinePattern.Solid,
                Color = Colors.LightGray,
                PatternScale = 1,
                Visible = false
            };

            XAxis.MajorDivTickStyle = new AxisTickStyle
            {
                Color = Colors.DarkGray,
                Visible = true,
                LineLength = 8
            };

            XAxis.MinorDivTickStyle = new AxisTickStyle
            {
                Color = Colors.DarkGray,
                Visible = false,
                LineLength = 4
            };

            // The return value is the instance held in XAxis, not a copy.
            return XAxis;
        }

        /// <summary>
        /// Setups the y axes.
        /// </summary>
        /// <returns>Setup of y axes.</returns>
        public List<AxisY> SetupYAxes()
        {
            // At least two Y axes are ensured because other methods index YAxes[1] for right-hand
            // data. Any axes beyond two are kept and styled too.
            while (YAxes.Count < 2)
            {
                YAxes.Add(new AxisY(View));
            }

            YAxes.ForEach(y =>
            {
                y.LabelsFont = new WpfFont("Segoe UI", 12);
                y.LabelsColor = Colors.Black;
                y.Title.Shadow.Style = TextShadowStyle.None;
                y.Title.Color = Colors.Black;
                y.Title.Font = new WpfFont(CommonDefinitions.YAxisTitleFont, CommonDefinitions.YAxisTitleFontSize);
                y.Title.MouseInteraction = false;
                y.AxisColor = Colors.Black;
                y.AxisThickness = 1;
                y.LogZeroClamp = CommonDefinitions.LogZeroClamp;
                y.MouseInteraction = false;
                y.MouseScaling = false;

                // Only the first Y axis draws major gridlines, so a right axis adds no second
                // grid.
                y.MajorGrid = new GridOptions
                {
                    Pattern = LinePattern.Solid,
                    Color = Colors.LightGray,
                    PatternScale = 1,
                    Visible = y == YAxes.First()
                };

                y.MinorGrid = new GridOptions
                {
                    Pattern = LinePattern.Solid,
                    Color = Colors.LightGray,
                    PatternScale = 1,
                    Visible = false
                };

                y.MajorDivTickStyle = new AxisTickStyle
                {
                    Color = Colors.DarkGray,
                    Visible = true,
                    LineLength = 8
                };

                y.MinorDivTickStyle = new AxisTickStyle
                {
                    Color = Colors.LightGray,
                    Visible = false,
                    LineLength = 6
                };
            });

            // The return value is the view's own list.
            return YAxes;
        }

        /// <summary>
        /// Sets the range.
        /// </summary>
        /// <param name="axis">The axis.</param>
        /// <param name="scale">The scale.</param>
        /// <param name="scaleTypeChangedAction">The scale type changed action.</param>
        /// <param name="minimum">The minimum.</param>
        /// <param name="maximum">The maximum.</param>
        /// <param name="updateChart">if set to <c>true</c> [update chart].</param>
        public void SetRange(AxisXYBase axis, ResultScale scale, Action<AxisXYBase> scaleTypeChangedAction, double? minimum, double? maximum, bool updateChart = false)
        {
            // When either bound is missing, the axis is left untouched, including its scale type
            // and its visibility.
            if (!minimum.HasValue || !maximum.HasValue)
            {
                return;
            }

            // The changes run on the chart dispatcher. updateChart wraps them in one
            // BeginUpdate/EndUpdate pair; callers that pass false get no batch of their own.
            Chart?.Dispatcher?.Invoke(() =>
            {
                if (updateChart) {
                    Chart.BeginUpdate();
                }

                // The scale type is set before the range, so the range is applied on the new
                // scale.
                SetScaleType(axis, scale, scaleTypeChangedAction);

                // The revert range equals the applied range, so right after this call
                // IsRangeZoomed reports no zoom.
                axis.RangeRevertMinimum = minimum.Value;
                axis.RangeRevertMaximum = maximum.Value;

                axis.ValueType = AxisValueType.Number;
                axis.SetRange(minimum.Value, maximum.Value);
                // Visibility is switched on here, and UpdateYAxes relies on this to tell axes that
                // received a range from those that did not.
                axis.Visible = true;

                if (updateChart) {
                    Chart.EndUpdate();
                }
            });
        }

        /// <summary>
        /// Sets the x and y range.
        /// </summary>
        /// <param name="scaleTypeChangedAction">The scale type changed action.</param>
        public void SetXAndYRange(Action<AxisXYBase> scaleTypeChangedAction, bool isYRight)
        {
            // isYRight selects the left (0) or right (1) Y axis; its scale and bounds come from
            // the same index in the axis settings.
            int index = isYRight ? 1 : 0;

            AxisY yAxisSetup = YAxes[index];
            SetRange(yAxisSetup, ChartSettings.CurrentAxisSettings.GetYScale(index), scaleTypeChangedAction, ChartSettings.CurrentAxisSettings.CalculateYMin(index), ChartSettings.CurrentAxisSettings.CalculateYMax(index), true);

            AxisX xAxisSetup = XAxis;
            // The X axis is reset after the Y axis, and each SetRange call redraws on its own.
            SetRange(xAxisSetup, ChartSettings.CurrentAxisSettings.XAxisResultScale, scaleTypeChangedAction, ChartSettings.CurrentAxisSettings.CalculateXMin(), ChartSettings.CurrentAxisSettings.CalculateXMax(), true);

            // Nyquist views then pad one axis to match the plot ratio.
            if (ChartSettings.DataResultView.IsOfTypeNyquist()) {
                UpdateNyquistAxes(false);
            }
        }

        /// <summary>
        /// Resets one Y axis from the current axis settings. In Nyquist views the X axis is reset
        /// as well, because the aspect fit may pad either axis and both must start again from their
        /// configured ranges.
        /// </summary>
        public void SetYRange(Action<AxisXYBase> scaleTypeChangedAction, bool isRight)
        {
            int index = isRight ? 1 : 0;

            AxisY yAxisSetup = YAxes[index];
            SetRange(yAxisSetup, ChartSettings.CurrentAxisSettings.GetYScale(index), scaleTypeChangedAction, ChartSettings.CurrentAxisSettings.CalculateYMin(index), ChartSettings.CurrentAxisSettings.CalculateYMax(index), true);

            if (ChartSettings.DataResultView.IsOfTypeNyquist()) {
                AxisX xAxisSetup = XAxis;
                SetRange(xAxisSetup, ChartSettings.CurrentAxisSettings.XAxisResultScale, scaleTypeChangedAction, ChartSettings.CurrentAxisSettings.CalculateXMin(), ChartSettings.CurrentAxisSettings.CalculateXMax(), true);

                UpdateNyquistAxes(false);
            }
        }

        /// <summary>
        /// Sets the x range.
        /// </summary>
        /// <param name="scaleTypeChangedAction">The scale type changed action.</param>
        public void SetXRange(Action<AxisXYBase> scaleTypeChangedAction)
        {
            // Resets the X axis. In Nyquist views the left Y axis, using the left Y scale, is
            // reset as well before the aspect fit.
            AxisX xAxisSetup = XAxis;
            SetRange(xAxisSetup, ChartSettings.CurrentAxisSettings.XAxisResultScale, scaleTypeChangedAction, ChartSettings.CurrentAxisSettings.CalculateXMin(), ChartSettings.CurrentAxisSettings.CalculateXMax(), true);

            if (ChartSettings.DataResultView.IsOfTypeNyquist()) {
                AxisY yAxisSetup = YAxes[0];
                SetRange(yAxisSetup, ChartSettings.CurrentAxisSettings.YAxisResultScale, scaleTypeChangedAction, ChartSettings.CurrentAxisSettings.CalculateYMin(0), ChartSettings.CurrentAxisSettings.CalculateYMax(0), true);

                UpdateNyquistAxes(false);
            }
        }

        /// <summary>
        /// Updates the x axis.
        /// </summary>
        ///  <param name="scaleTypeChangedAction">The scale type changed action.</param>
        public void UpdateXAxis(Action<AxisXYBase> scaleTypeChangedAction)
        {
            // Nothing happens until axis settings exist.
            if (XAxis != null && ChartSettings.CurrentAxisSettings != null)
            {
                // The X bounds are the defaults for the current result view and axis settings, not
                // a user zoom.
                Tuple<double?, double?> minMaxValues = GetXMinMaxValues(ChartSettings.CurrentAxisSettings, ChartSettings.DataResultView);

                // SetRange is called without updateChart, so the range change gets no
                // BeginUpdate/EndUpdate pair of its own.
                SetRange(XAxis, ChartSettings.CurrentAxisSettings.XAxisResultScale, scaleTypeChangedAction, minMaxValues.Item1,
                    minMaxValues.Item2);

                XAxis.Title.Text = ResultViewToXAxisText(ChartSettings.DataResultView);
                XAxis.ScrollMode = XAxisScrollMode.None;

                // A logarithmic scale labels every decade; a linear scale uses PowOf10Ticks.
                XAxis.LogLabelsType = ChartSettings.CurrentAxisSettings.XAxisResultScale == ResultScale.Logarithmic ? LogLabelsType.AllDecades : LogLabelsType.PowOf10Ticks;
            }
        }

        /// <summary>
        /// Updates the y axes.
        /// </summary>
        ///  <param name="scaleTypeChangedAction">The scale type changed action.</param>
        public void UpdateYAxes(Action<AxisXYBase> scaleTypeChangedAction)
        {
            // With no traces, the Y axes are left as they are.
            if (ChartManager.Traces.Count < 1)
            {
                return;
            }

            int numberOfAxis = GetNumberOfAxis(ChartSettings.DataResultView);

            // Every Y axis is hidden first, and SetRange shows only those that receive both
            // bounds, so the right axis stays hidden in one-axis views.
            YAxes.ForEach(y => { y.Visible = false; });

            // Without axis settings, every Y axis stays hidden.
            if (ChartSettings.CurrentAxisSettings == null)
            {
                return;
            }

            // numberOfAxis is 1 or 2 and SetupYAxes ensures two axes, so the index stays in range.
            for (int axis = 0; axis < numberOfAxis; axis++)
            {
                AxisY yAxisSetup = YAxes[axis];

                if (yAxisSetup != null)
                {
                    // Index 0 holds the left scale and index 1 the right scale, matching the axis
                    // index.
                    List<ResultScale> scaleTypes = new List<ResultScale>
                    {
                        ChartSettings.CurrentAxisSettings.YAxisResultScale,
                        ChartSettings.CurrentAxisSettings.YAxisRightResultScale
                    };

                    yAxisSetup.LogLabelsType = LogLabelsType.PowOf10Ticks;

                    // Bounds are computed for this axis index and its scale; a null bound makes
                    // SetRange skip the axis.
                    double? minimum = ChartSettings.CurrentAxisSettings.CalculateYMin(axis, scaleTypes[axis]);
                    double? maximum = ChartSettings.CurrentAxisSettings.CalculateYMax(axis, scaleTypes[axis]);

                    SetRange(yAxisSetup, scaleTypes[axis], scaleTypeChangedAction, minimum, maximum);

                    // The title is set even when the range was skipped.
                    yAxisSetup.Title.Text = ResultViewToYAxisText(ChartSettings.DataResultView)[axis];

                    if (scaleTypes[axis] == ResultScale.Linear)
                    {
                        // The linear scale is applied again here, so it takes effect even when
                        // SetRange skipped the axis for lack of bounds.
                        SetScaleType(yAxisSetup, scaleTypes[axis], scaleTypeChangedAction);
                        yAxisSetup.LogLabelsType = LogLabelsType.PowOf10Ticks;
                    }
                    else
                    {
                        // Log axes label every decade and space their divisions automatically with
                        // a 10 percent separation.
                        yAxisSetup.LogLabelsType = LogLabelsType.AllDecades;
                        yAxisSetup.AutoDivSpacing = true;
                        yAxisSetup.AutoDivSeparationPercent = 10;
                    }
                }
            }

            // In Nyquist views, every hidden axis, such as the unused right axis, gets the left Y
            // scale. SetZoomPanOptions checks all Y axes for a log scale, hidden or not.
            if (ChartSettings.DataResultView.IsOfTypeNyquist()) {
                YAxes.Where(y => !y.Visible).ToList().ForEach(y =>
                {
                    SetScaleType(y, ChartSettings.CurrentAxisSettings.YAxisResultScale, scaleTypeChangedAction);
                });
            }
        }

        /// <summary>
        /// Determines whether [is air reference] [the specified trace].
        /// </summary>
        /// <param name="trace">The trace.</param>
        /// <returns><c>true</c> if [is air reference] [the specified trace]; otherwise, <c>false</c>.</returns>
        public bool IsAirReference(Trace trace)
        {
            // Needs at least two air-reference measurements, because indices 0 and 1 are read
            // without a bounds check.
            AirReferenceMeasurements airReferenceMeasurements = SpectanoApp.GlobalDataManager.Get<MeasurementsManager>().AirReferenceMeasurements;

            if (airReferenceMeasurements.Measurements[0].Trace == trace)
            {
                return true;
            }

            if (airReferenceMeasurements.Measurements[1].Trace == trace)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks the y axes for allowed chart update.
        /// </summary>
        /// <param name="theChartSettings">The chart settings.</param>
        /// <returns><c>true</c> if the chart may be updated, <c>false</c> otherwise.</returns>
        public bool CheckYAxesForAllowedChartUpdate(ChartSettings theChartSettings)
        {
            // With no traces, no update is allowed.
            if (ChartManager.Traces.Count < 1)
            {
                return false;
            }

            int numberOfAxis = GetNumberOfAxis(theChartSettings.DataResultView);

            for (int axis = 0; axis < numberOfAxis; axis++)
            {
                if (YAxes[axis] != null)
                {
                    // In Nyquist views a logarithmic left Y scale blocks the update. The test does
                    // not depend on the loop index, so it is repeated once for each axis that
                    // exists, and the axis settings must not be null.
                    if (theChartSettings.DataResultView == ResultView.NyquistComplexC ||
                        theChartSettings.DataResultView == ResultView.NyquistComplexZ ||
                        theChartSettings.DataResultView == ResultView.NyquistComplexE)
                    {
                        if (theChartSettings.CurrentAxisSettings.YAxisResultScale == ResultScale.Logarithmic)
                        {
                            return false;
                        }
                    }
                }
            }

            // Views other than Nyquist pass whatever their scale is.
            return true;
        }

        /// <summary>
        /// Checks the x axis for allowed chart update.
        /// </summary>
        /// <param name="chartSettings">The chart settings.</param>
        /// <returns><c>true</c> if the chart may be updated, <c>false</c> otherwise.</returns>
        public bool CheckXAxisForAllowedChartUpdate(ChartSettings chartSettings)
        {
            // Only a Nyquist view with a logarithmic X scale is refused; the axis settings are
            // read only in that case.
            if (XAxis != null && IsNyquist(chartSettings.DataResultView) && IsXAxisLogarithmic(chartSettings.CurrentAxisSettings))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the automatic optimize context menu.
        /// </summary>
        /// <param name="chartControl">The chart control.</param>
        /// <param name="chartSettings">The chart settings.</param>
        /// <returns>MenuItem.</returns>
        public MenuItem CreateAutoOptimizeContextMenu(IBaseChartControl chartControl, ChartSettings chartSettings)
        {
            // The parent item only groups the checkable options beneath it.
            MenuItem autoOptimizeContextMenuItem = new MenuItem
            {
                Header = ControlLabels.AutoOptimize
            };
            autoOptimizeContextMenuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icons.Colored.Zoom.Auto");

            // The toggle for all measurements comes first and is added even without settings.
            autoOptimizeContextMenuItem.Items.Add(CreateAutoOptimizeAllMenuItem());

            if (chartSettings == null)
            {
                return autoOptimizeContextMenuItem;
            }

            // A measurement is listed only if it has a visible trace this view can show: its left
            // trace, or its right trace when the result view supports two axes.
            FilterContextRelatedMeasurements().ToList().ForEach(m =>
            {
                if (m.IsLeftTraceVisible || (m.IsRightTraceVisible && chartSettings.DataResultView.SupportsTwoAxes()))
                {
                    autoOptimizeContextMenuItem.Items.Add(CreateAutoOptimizeMeasurementMenuItem(m));
                }
            });

            return autoOptimizeContextMenuItem;
        }

        /// <summary>
        /// Creates the optimize context menu.
        /// </summary>
        /// <param name="chartControl">The chart control.</param>
        /// <param name="chartSettings">The chart settings.</param>
        /// <returns>MenuItem.</returns>
        public MenuItem CreateOptimizeContextMenu(IBaseChartControl chartControl, ChartSettings chartSettings)
        {
            // Both the parent item and its child for all measurements run OptimizeView with the
            // chart control as parameter.
            var optimizeContextMenuItem = new MenuItem
            {
                Header = ControlLabels.ChartContextMenuOptimizeView,
                Command = ChartCommands.OptimizeView,
                CommandParameter = chartControl
            };
            optimizeContextMenuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icons.Colored.New.Zoom.Optimize.Small");

            var filteredMeasurements = FilterContextRelatedMeasurements();
            var allMeasurementsLabel = ChartView == ChartView.Measurement
                ? ControlLabels.ChartContextMenuOptimizeAllMeasurements
                : ControlLabels.ChartContextMenuOptimizeAllReferences;
            var allMeasurementsMenuItem = new MenuItem
            {
                Header = allMeasurementsLabel,
                Command = ChartCommands.OptimizeView,
                CommandParameter = chartControl
            };
            allMeasurementsMenuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icons.Colored.New.Zoom.Optimize.Small");

            optimizeContextMenuItem.Items.Add(allMeasurementsMenuItem);

            if (chartSettings == null)
            {
                return optimizeContextMenuItem;
            }

            // Each per-measurement entry runs OptimizeMeasurementView with a tuple of the chart
            // control and the measurement.
            filteredMeasurements.ToList().ForEach(m =>
            {
                if (m.IsLeftTraceVisible || (m.IsRightTraceVisible && chartSettings.DataResultView.SupportsTwoAxes()))
                {
                    var subMenuItem = new MenuItem
                    {
                        Header = m.MeasurementName,
                        Command = ChartCommands.OptimizeMeasurementView,
                        CommandParameter = new Tuple<IBaseChartControl, Measurement>(chartControl, m)
                    };
                    subMenuItem.SetResourceReference(System.Windows.Controls.MenuItem.IconProperty, "Icons.Colored.New.Zoom.OptimizeSelected.Small");

                    optimizeContextMenuItem.Items.Add(subMenuItem);
                }
            });

            // When only the child for all measurements is present, the menu is disabled. The early
            // return for null settings comes before this check, so that menu stays enabled.
            if (optimizeContextMenuItem.Items.Count <= 1)
            {
                optimizeContextMenuItem.IsEnabled = false;
            }

            return optimizeContextMenuItem;
        }

        /// <summary>
        /// Synchronizes the optimizer settings.
        /// </summary>
        /// <param name="traceInformation">The trace information.</param>
        public void SynchronizeOptimizerSettings(TraceInformation traceInformation)
        {
            // A measurement that still has a visible trace in this view keeps its auto-optimize
            // selection.
            if (traceInformation.Measurement.IsLeftTraceVisible || (traceInformation.Measurement.IsRightTraceVisible && ChartSettings.DataResultView.SupportsTwoAxes()))
            {
                return;
            }

            // Otherwise, if it was the single auto-optimize target, the target is cleared, which
            // matches the rule that drops its entry from the auto-optimize menu.
            if (traceInformation.Measurement == ChartSettings.AutoOptimizeSingleParameter)
            {
                ChartSettings.AutoOptimizeSingleParameter = null;
            }
        }

        /// <summary>
        /// Gets the active point line series.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns>active point line series.</returns>
        public PointLineSeriesBase[] GetActivePointLineSeries(Measurement measurement)
        {
            // The first trace entry for the measurement supplies the series that are active for
            // the current result view.
            var activeSeries = ChartManager.Traces.Values.FirstOrDefault(kv => kv.Measurement == measurement)?.GetActivePointLineSeries(ChartSettings.DataResultView);

            // A missing entry and an empty result both give null, so callers never receive an
            // empty array.
            if (activeSeries == null || !activeSeries.Any())
            {
                return null;
            }

            return activeSeries;
        }

        /// <summary>
        /// Changes the point line style.
        /// </summary>
        /// <param name="t">The trace for which the point line style should be changed.</param>
        public void ChangePointLineStyle(Trace t)
        {
            // Traces without a style, or without series in the chart manager, are ignored.
            if (t?.Style == null || !ChartManager.Traces.ContainsKey(t))
            {
                return;
            }

            // All series of the trace get the same line style, whichever of them is visible.
            foreach (var pls in ChartManager.Traces[t].PointLineSeries) {
                pls.LineStyle.AntiAliasing = LineAntialias.NiceQuality;
                pls.LineStyle.Pattern = t.Style.Pattern;
                pls.LineStyle.Color = t.Style.Color;
                pls.LineStyle.Width = (float)t.Style.Weight;

                pls.PointsVisible = true;
                // The point style is replaced by a new object before its size is set; a size set
                // earlier would be lost with the old object.
                pls.PointStyle = GetPointShapeStyle(t, pls);
                pls.PointStyle.Width = CommonDefinitions.ChartPointSize;
                // Points are drawn square in size, because the height copies the width.
                pls.PointStyle.Height = pls.PointStyle.Width;
            }
        }

        /// <summary>
        /// Filters the result related measurements.
        /// </summary>
        /// <returns>List&lt;Measurement&gt;.</returns>
        private IList<Measurement> FilterContextRelatedMeasurements()
        {
            // The source list depends on the view: all measurements, or only the air references.
            var allMeasurements = ChartView == ChartView.Measurement ? MeasurementsManager.Measurements.MeasurementCollection : MeasurementsManager.AirReferenceMeasurements.Measurements;
            var filteredMeasurements = new List<Measurement>();

            if (ChartView == ChartView.AirReference)
            {
                // With the cylindrical cell and more than one air reference, only the first is
                // listed, matching the traces that ApplyVisibilityAndLegendBoxInformation shows.
                if (TestCellHelper.IsCylindricalSelected && allMeasurements.Count > 1)
                {
                    filteredMeasurements = allMeasurements.Take(1).ToList();
                }
                else if (TestCellHelper.IsDiskSelected)
                {
                    // The disk cell lists all air references. Any other case, including a
                    // cylindrical cell with one or no air reference and the others selection,
                    // lists none.
                    filteredMeasurements = allMeasurements.ToList();
                }
            }
            else
            {
                filteredMeasurements = allMeasurements.ToList();
            }

            // The result is always a new list, so callers can change it without touching the
            // manager's collections.
            return filteredMeasurements;
        }

        /// <summary>
        /// Determines whether [is air reference] [the specified measurement].
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns><c>true</c> if [is air reference] [the specified measurement]; otherwise, <c>false</c>.</returns>
        private bool IsAirReference(Measurement measurement)
        {
            // Compares with Equals and needs at least two air-reference measurements.
            AirReferenceMeasurements airReferenceMeasurements = SpectanoApp.GlobalDataManager.Get<MeasurementsManager>().AirReferenceMeasurements;
            return airReferenceMeasurements.Measurements[0].Equals(measurement) ||
                   airReferenceMeasurements.Measurements[1].Equals(measurement);
        }


        /// <summary>
        /// Determines whether [is first air reference] [the specified measurement].
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns><c>true</c> if [is first air reference] [the specified measurement]; otherwise, <c>false</c>.</returns>
        private bool IsFirstAirReference(Measurement measurement)
        {
            AirReferenceMeasurements airReferenceMeasurements =
            SpectanoApp.GlobalDataManager.Get<MeasurementsManager>().AirReferenceMeasurements;
            // Only index 0 counts as first; this is used to hide the later air references for the
            // cylindrical cell.
            return airReferenceMeasurements.Measurements[0].Equals(measurement);
        }
        /// <summary>
        /// Returns the default X bounds for the given settings and view, or null when no
        /// ChartSettings is assigned.
        /// </summary>
        private Tuple<double?, double?> GetXMinMaxValues(AxisSettings settings, ResultView resultView)
        {
            return ChartSettings?.GetDefaultX(settings, resultView);
        }

        /// <summary>
        /// Charts the view filter.
        /// </summary>
        /// <param name="traceInformation">The trace information.</param>
        /// <returns><c>true</c> if the trace type matches this chart view, <c>false</c> otherwise.</returns>
        private bool ChartViewFilter(KeyValuePair<Trace, TraceInformation> traceInformation)
        {
            // The runtime type must match exactly, so a subclass of DataTrace or
            // AirReferenceDataTrace matches neither view.
            if (traceInformation.Key.GetType() == typeof(DataTrace) && ChartView == ChartView.Measurement)
            {
                return true;
            }

            if (traceInformation.Key.GetType() == typeof(AirReferenceDataTrace) && ChartView == ChartView.AirReference)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Enables the aspect ratio.
        /// </summary>
        /// <param name="manualAspectRatio">The aspect ratio for the diagramm.</param>
        private void EnableAspectRatio(double manualAspectRatio = 1.0)
        {
            // Locks zooming to a manual width-to-height ratio, 1.0 unless another value is given.
            View.ZoomPanOptions.AspectRatioOptions.AspectRatio = ViewAspectRatio.FixByManualAspectRatioWH;
            View.ZoomPanOptions.AspectRatioOptions.ManualAspectRatioWH = manualAspectRatio;
        }

        /// <summary>
        /// Disables the aspect ratio.
        /// </summary>
        private void DisableAspectRatio()
        {
            // Removes any aspect lock.
            View.ZoomPanOptions.AspectRatioOptions.AspectRatio = ViewAspectRatio.None;
        }

        /// <summary>
        /// Reassigns the axes titles.
        /// </summary>
        private void ReassignAxesTitles()
        {
            // Only visible axes are refreshed.
            Chart.ViewXY.XAxes
                .Where(a => a.Visible)
                .ToList().ForEach(x =>
                {
                    string title = x.Title.Text;

                    // Clearing the title before restoring it turns the restore into a real change
                    // of value, even though the final text equals the old one.
                    x.Title.Text = string.Empty;
                    x.Title.Text = title;
                });

            Chart.ViewXY.YAxes
                .Where(a => a.Visible)
                .ToList().ForEach(y =>
                {
                    string title = y.Title.Text;

                    y.Title.Text = string.Empty;
                    y.Title.Text = title;
                });
        }

        /// <summary>
        /// Creates the automatic optimize measurement menu item.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        /// <returns>MenuItem.</returns>
        private MenuItem CreateAutoOptimizeMeasurementMenuItem(Measurement measurement)
        {
            // The bound settings object is taken from the measurements manager according to the
            // view, not from the ChartSettings property.
            ChartSettings chartSettings = ChartView == ChartView.Measurement ? MeasurementsManager.ChartSettings : MeasurementsManager.ReferenceChartSettings;

            var menuItem = new MenuItem
            {
                Header = measurement.MeasurementName,
                IsCheckable = true
            };

            // The icon follows AutoOptimizeSingleParameter one way, through a converter built from
            // this measurement, null and the selected-zoom icon.
            menuItem.SetBinding(System.Windows.Controls.MenuItem.IconProperty, new Binding
            {
                Path = new PropertyPath(nameof(ChartSettings.AutoOptimizeSingleParameter)),
                Source = chartSettings,
                Mode = BindingMode.OneWay,
                Converter = new EqualsCheckConverter(measurement, null, SpectanoApp.MainWindowManager.MainWindow.TryFindResource("Icons.Colored.New.Zoom.AutoSelected.Small"))
            });

            // IsChecked is bound both ways through a converter built from this measurement, true
            // and false, so checking the item passes back through the converter to
            // AutoOptimizeSingleParameter.
            Binding isChecked = new Binding
            {
                Path = new PropertyPath(nameof(ChartSettings.AutoOptimizeSingleParameter)),
                Source = chartSettings,
                Mode = BindingMode.TwoWay,
                Converter = new EqualsCheckConverter(measurement, true, false)
            };

            menuItem.SetBinding(System.Windows.Controls.MenuItem.IsCheckedProperty, isChecked);

            return menuItem;
        }

        /// <summary>
        /// Creates the automatic optimize all menu item.
        /// </summary>
        /// <returns>MenuItem.</returns>
        private MenuItem CreateAutoOptimizeAllMenuItem()
        {
            // Both the label and the settings object depend on whether this helper serves the
            // measurement view or the air-reference view.
            string label = ChartView == ChartView.Measurement ? ControlLabels.ChartContextMenuOptimizeAllMeasurements : ControlLabels.ChartContextMenuOptimizeAllReferences;

            ChartSettings chartSettings = ChartView == ChartView.Measurement ? MeasurementsManager.ChartSettings : MeasurementsManager.ReferenceChartSettings;

            var menuItem = new MenuItem
            {
                Header = label,
                IsCheckable = true
            };

            // The icon follows AutoOptimize through a converter built from true, null and the
            // auto-zoom icon.
            menuItem.SetBinding(System.Windows.Controls.MenuItem.IconProperty, new Binding
            {
                Path = new PropertyPath(nameof(ChartSettings.AutoOptimize)),
                Source = chartSettings,
                Mode = BindingMode.OneWay,
                Converter = new EqualsCheckConverter(true, null, SpectanoApp.MainWindowManager.MainWindow.TryFindResource("Icons.Colored.Zoom.Auto"))
            });

            // IsChecked binds directly, in both directions, to the boolean AutoOptimize, so
            // checking the item turns auto optimize on and unchecking turns it off.
            Binding isChecked = new Binding
            {
                Path = new PropertyPath(nameof(ChartSettings.AutoOptimize)),
                Source = chartSettings,
                Mode = BindingMode.TwoWay,
            };

            menuItem.SetBinding(System.Windows.Controls.MenuItem.IsCheckedProperty, isChecked);

            return menuItem;
        }

        /// <summary>
        /// Moves the cursor.
        /// </summary>
        /// <param name="cursor">The cursor.</param>
        /// <param name="expectedPosition">The expected position.</param>
        private void MoveCursor(LineSeriesCursor cursor, double? expectedPosition)
        {
            // A move without a value is ignored.
            if (!expectedPosition.HasValue)
            {
                return;
            }

            // The clamped value becomes the shared cursor position.
            CursorGridManager.CursorPosition = CalculateCursorPosition(expectedPosition.Value);
            // The marker of every trace is moved, including traces of the other chart view,
            // because the cursor position is shared.
            ChartManager.Traces.Values.ToList().ForEach(t => { t.PointUpdater.MarkerTestPoint = CursorGridManager.CursorPosition; });
            // Writing the value back keeps the chart cursor at the clamped position: a drag to
            // 2000 with an upper bound of 1000 leaves the cursor at 1000.
            cursor.ValueAtXAxis = CursorGridManager.CursorPosition;
        }
    }
}
