/*
 * Hosts one LightningChart XY view that draws the traces of either the measurement view or the air
 * reference view, as chosen by the ChartView passed to the constructor. The constructor pulls
 * managers from the app's data manager, subscribes to settings, cursor, calibration and
 * measurement changes, then builds the axes, the optimizer and one trace per existing measurement,
 * and ties disposal to the owning window's Closing event. Change notifications feed into range
 * setters, optimizer rebuilds or UpdateChart, while most layout work goes through
 * BaseChartControlHelper. Zoom flags and the auto-optimize settings are shared state: a user zoom
 * or axis drag switches auto-optimize off so the optimizer does not undo it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views;
using Arction.Wpf.Charting.Views.ViewXY;
using SolbeLor.Tools.Chart.TicksGeneration;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using SpectanoAnalyzerSuite.Common;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Chart;
using SpectanoAnalyzerSuite.Common.DataManagement.Cursors;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.GuiComponents.Optimizer;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls.Chart
{
    using SweepSettings = SpectanoAnalyzerSuite.Common.Settings.SweepSettings;

    /// <summary>
    /// Interaction logic for BaseChartControl.xaml
    /// </summary>
    public partial class BaseChartControl : IBaseChartControl, ICustomTicksChart
    {
        #region Events

        /// <summary>
        /// Raised, mostly delayed, when the result view or an axis scale type changes; the
        /// constructor's subscription clears zoom state, rebuilds the optimizer and redraws the
        /// chart on the chart's thread.
        /// </summary>
        public GlobalEvent ChartTypeChanged { get; }

        /// <summary>
        /// Kept in a field so the subscription made in the constructor can stay attached for the
        /// life of the control.
        /// </summary>
        private readonly GlobalEventHandler chartTypeChangedHandler;

        /// <summary>
        /// Raised with the affected axis whenever the helper changes an axis scale through
        /// UpdateXAxis, UpdateYAxes, SetRange or the X and Y range setters.
        /// </summary>
        public GlobalEvent<EventArgs<Arction.Wpf.Charting.Axes.AxisXYBase>> ScaleTypeChanged { get; }

        /// <summary>
        /// Subscribed to ChartManager.ChartStructureHasChanged to refresh render options; removed
        /// again in BaseChartControlDispose.
        /// </summary>
        private readonly GlobalEventHandler chartStructureHasChangedHandler;

        /// <summary>
        /// Attached to each XyViewOptimizer's NegativeValuesChecked event by InitializeOptimizer
        /// and detached by DisposeOptimizer, so only the current optimizer drives the
        /// negative-value warning.
        /// </summary>
        private readonly GlobalEventHandler<EventArgs<bool>> negativeLogValuesHandler;

        #endregion

        #region Properties

        /// <summary>
        /// The chart declared in XAML; it is null after BaseChartControlDispose, so callers
        /// reaching a closed control see null.
        /// </summary>
        public Arction.Wpf.Charting.LightningChartUltimate Chart => chart;

        /// <summary>
        /// Created by AddChartRenderMessage at the end of construction.
        /// </summary>
        public TextBlock ChartRenderMessage { get; private set; }

        public ViewXY View => selectedChartView;

        /// <summary>
        /// Assigned by SetupXAxis while SetupChart runs; every trace series and the PDC band are
        /// bound to it.
        /// </summary>
        public AxisX XAxis { get; private set; }

        /// <summary>
        /// Assigned by SetupYAxes; index 0 carries left-side series and index 1 right-side series,
        /// and AddTrace indexes both, so it needs at least two axes.
        /// </summary>
        public AxisY[] YAxis { get; private set; }


        /// <summary>
        /// Created and initialized before the constructor's early return, so it exists even when
        /// the app has no data manager.
        /// </summary>
        public LogarithmicTicksGeneratorBase TicksGenerator { get; }

        #region Private Properties

        /// <summary>
        /// Selects the chart settings, cursor, trace source and optimizer settings this instance
        /// works with; it keeps its default value when the constructor returns early.
        /// </summary>
        private ChartView ChartView { get; }

        /// <summary>
        /// Created inside SetupChart before the axes, because axis, cursor and menu setup all go
        /// through it; its ChartSettings is assigned later in the constructor.
        /// </summary>
        private BaseChartControlHelper ChartControlHelper { get; set; }

        /// <summary>
        /// Replaced each time the result view or a scale type changes; it can be null until
        /// InitializeOptimizer has run, hence the null-conditional calls.
        /// </summary>
        private IOptimizer ChartOptimizer { get; set; }

        #endregion

        #endregion

        #region Classes

        /// <summary>
        /// Order matters: the chart and helper must exist before the optimizer, cursor and traces;
        /// the optimizer must exist before InitializeTraces so each new updater receives it; and
        /// sweepSettings must be set before AddOrChangePdcBlock reads it. Without a global data
        /// manager the constructor stops after creating the events and ticks generator, and no
        /// chart setup or subscriptions happen.
        /// </summary>
        public BaseChartControl(ISpectanoApp app, ChartView view)
            : base()
        {
            InitializeComponent();

            negativeLogValuesHandler = new GlobalEventHandler<EventArgs<bool>>(this, Optimizer_NegLogValuesChanged, 100);

            ScaleTypeChanged = new GlobalEvent<EventArgs<Arction.Wpf.Charting.Axes.AxisXYBase>>(this, nameof(ScaleTypeChanged));
            
            ChartTypeChanged = new GlobalEvent(this, nameof(ChartTypeChanged));
            // Zoom flags are reset first so the rebuilt chart is not treated as zoomed; then
            // optimizer creation and UpdateChart run through chart.Invoke, because a new result
            // view may need a different optimizer type.
            chartTypeChangedHandler = new GlobalEventHandler(this, _ =>
            {
                ResetZoomState();

                chart.Invoke(() =>
                {
                    InitializeOptimizer();
                    UpdateChart();
                });
            });

            ChartTypeChanged.Subscribe(chartTypeChangedHandler);

            TicksGenerator = new DefaultLogarithmicTicksGenerator(this, true);
            TicksGenerator.Initialize();

            if (app.GlobalDataManager == null)
            {
                return;
            }

            spectanoApp = app;
            ChartView = view;

            // Creates the helper and axes; everything below that touches ChartControlHelper, XAxis
            // or YAxis depends on this call.
            SetupChart();

            chartManager = app.GlobalDataManager.Get<ChartManager>();

            chartStructureHasChangedHandler = new GlobalEventHandler(this, _ =>
            {
                UpdateChartRenderOptions();
            });

            chartManager.ChartStructureHasChanged.Subscribe(chartStructureHasChangedHandler);

            cursorGridManager = app.GlobalDataManager.Get<CursorGridManager>();
            calibrationManager = app.GlobalDataManager.Get<CalibrationManager>();

            calibrationManager.PropertyChanged += CalibrationManager_PropertyChanged;

            // Filled by AddCursor with the cursor of this view only.
            chartCursor = new Dictionary<BaseCursor, LineSeriesCursor>();

            generalSettingsManager = spectanoApp.GlobalDataManager.Get<GeneralSettingsManager>();
            measurementsManager = spectanoApp.GlobalDataManager.Get<MeasurementsManager>();

            InitializeOptimizer();

            // Any change to the application settings re-evaluates which result views are offered,
            // through DefaultSettings_PropertyChanged.
            SpectanoAnalyzerSuite.Common.Properties.Settings.Default.PropertyChanged += DefaultSettings_PropertyChanged;
            // Each view takes its own chart settings and cursor but shares the general sweep
            // settings; any other ChartView value throws.
            switch (view)
            {
                case ChartView.Measurement:
                    chartSettings = measurementsManager.ChartSettings;
                    chartSettings.PropertyChanged += ChartSettings_PropertyChanged;
                    sweepSettings = generalSettingsManager.SweepSettings;
                    sweepSettings.PropertyChanged += SweepSettings_PropertyChanged;
                    cursorGridManager.MeasurementCursor.PropertyChanged += Cursor_PropertyChanged;

                    AddCursor(cursorGridManager.MeasurementCursor);

                    break;

                case ChartView.AirReference:
                    chartSettings = measurementsManager.ReferenceChartSettings;
                    chartSettings.PropertyChanged += ChartSettings_PropertyChanged;
                    sweepSettings = generalSettingsManager.SweepSettings;
                    sweepSettings.PropertyChanged += SweepSettings_PropertyChanged;
                    cursorGridManager.AirReferenceCursor.PropertyChanged += Cursor_PropertyChanged;

                    AddCursor(cursorGridManager.AirReferenceCursor);

                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(view), view, null);
            }

            ChartControlHelper.ChartSettings = chartSettings;

            // Runs before the sweep defaults below so the offered result views match the current
            // sweep settings and view.
            chartSettings.InitializeAvailableDataResultViewEntries(sweepSettings, view);

            // Must follow the assignment of chartSettings, since it attaches to that object's
            // current axis settings.
            ApplyCurrentAxisSettingsListener();

            // X ranges are only filled from the sweep settings when the current axis settings hold
            // none yet, so stored ranges are kept.
            if (!chartSettings.CurrentAxisSettings.HasXValues)
            {
                ApplySweepSettingsToAxesSettings(true);
            }

            InitializeTraces();

            AddOrChangePdcBlock();

            // The window is only reachable once the control is loaded. Disposal is skipped when
            // another handler has cancelled the close, so a cancelled close leaves the chart
            // working; the null check in BaseChartControlDispose keeps repeated runs from acting
            // twice.
            Loaded += (s1, e1) =>
            {
                var window = Window.GetWindow(this);
                if (window != null)
                {
                    window.Closing += (s2, e2) =>
                    {
                        if (e2.Cancel)
                        {
                            return;
                        }
                        BaseChartControlDispose();
                    };
                }
            };

            AddChartRenderMessage();

            // Bindings in the XAML resolve against the control itself.
            DataContext = this;
        }

        /// <summary>
        /// Toggles the legend box; see ShowHideLegendBox for how visibility is derived.
        /// </summary>
        public void ShowOrHideLegendBox()
        {
            ShowHideLegendBox();
        }

        /// <summary>
        /// Auto-optimize is switched off first so the optimizer does not immediately overwrite the
        /// reset values; then the current axis settings get their defaults and, if that leaves no X
        /// values, X is refilled from the sweep settings.
        /// </summary>
        public void ResetAxes()
        {
            DisableAutoOptimize();

            if (selectedChartView == null)
            {
                return;
            }

            chartSettings.ResetAxisSettings(chartSettings.CurrentAxisSettings);

            if (!chartSettings.CurrentAxisSettings.HasXValues)
            {
                ApplySweepSettingsToAxesSettings(true);
            }
        }

        /// <summary>
        /// Clears the zoom flags and auto-optimize, then recomputes both axes from the current
        /// settings, which discards any user zoom.
        /// </summary>
        public void ResetFromZoom()
        {
            ResetZoomState();
            DisableAutoOptimize();

            if (selectedChartView == null)
            {
                return;
            }

            UpdateXAxis();

            UpdateYAxes();
        }

        /// <summary>
        /// The trace is looked up by its measurement; when no trace matches, null is passed on as
        /// the series. Only the Y direction is optimized.
        /// </summary>
        public void OptimizeYView(Measurement measurement = null)
        {
            var pointLineSeries = chartManager.Traces.Values.FirstOrDefault(kv => kv.Measurement == measurement)
                ?.GetActivePointLineSeries(chartSettings.DataResultView);

            DisableAutoOptimize();

            ChartOptimizer?.Optimize(OptimizeDirection.Y, pointLineSeries);
        }

        /// <summary>
        /// While X is zoomed only Y is optimized, so the user's X zoom survives; otherwise both
        /// directions are optimized.
        /// </summary>
        public void OptimizeView(Measurement measurement = null)
        {
            var pointLineSeries = chartManager.Traces.Values.FirstOrDefault(kv => kv.Measurement == measurement)
                ?.GetActivePointLineSeries(chartSettings.DataResultView);

            DisableAutoOptimize();

            if (IsXAxisZoomed)
            {
                OptimizeYView(measurement);
                return;
            }

            ChartOptimizer?.Optimize(OptimizeDirection.XAndY, pointLineSeries);
        }

        /// <summary>
        /// Same decision as OptimizeView, but the zoomed case calls the optimizer directly instead
        /// of going through OptimizeYView.
        /// </summary>
        public void OptimizeMeasurementView(Measurement measurement)
        {
            var pointLineSeries = chartManager.Traces.Values.FirstOrDefault(kv => kv.Measurement == measurement)
                ?.GetActivePointLineSeries(chartSettings.DataResultView);

            DisableAutoOptimize();

            if (IsXAxisZoomed)
            {
                ChartOptimizer?.Optimize(OptimizeDirection.Y, pointLineSeries);
                return;
            }

            ChartOptimizer?.Optimize(OptimizeDirection.XAndY, pointLineSeries);
        }

        /// <summary>
        /// Series 0 and 2 of a trace sit on YAxis[0] and series 1 and 3 on YAxis[1], as built by
        /// AddTrace. The series' Visible flag is copied to the matching side of the measurement,
        /// then only this trace's points are refreshed inside its own data-collecting bracket. A
        /// series belonging to neither pair changes no flag but still triggers the refresh.
        /// </summary>
        public void SynchronizeVisibility(TraceInformation traceInfo,
            SeriesBaseXY pointLineSeries)
        {
            var leftSeries = ReferenceEquals(pointLineSeries, traceInfo.PointLineSeries[0]) ||
                             ReferenceEquals(pointLineSeries, traceInfo.PointLineSeries[2]);

            var rightSeries = ReferenceEquals(pointLineSeries, traceInfo.PointLineSeries[1]) ||
                              ReferenceEquals(pointLineSeries, traceInfo.PointLineSeries[3]);

            if (leftSeries)
            {
                traceInfo.Measurement.IsLeftTraceVisible = pointLineSeries.Visible;
            }

            if (rightSeries)
            {
                traceInfo.Measurement.IsRightTraceVisible = pointLineSeries.Visible;
            }

            UpdatePointSeries(traceInfo, true);
        }

        /// <summary>
        /// Sets both sides visible for every measurement of this view, then refreshes all filtered
        /// traces in one data-collecting bracket.
        /// </summary>
        public void ShowAllMeasurements()
        {
            GetMeasurements(ChartView).ForEach(m =>
            {
                m.IsLeftTraceVisible = true;
                m.IsRightTraceVisible = true;
            });

            UpdatePointSeries();
        }

        /// <summary>
        /// Mirror of ShowAllMeasurements, hiding both sides of every measurement of this view.
        /// </summary>
        public void HideAllMeasurements()
        {
            GetMeasurements(ChartView).ToList().ForEach(m =>
            {
                m.IsLeftTraceVisible = false;
                m.IsRightTraceVisible = false;
            });

            UpdatePointSeries();
        }

        #endregion

        #region private methods

        /// <summary>
        /// The flags are set by Chart_BeforeZooming and cleared by ResetZoomState; they decide
        /// whether optimizing keeps X, how axis mouse interaction is applied and whether Nyquist
        /// axes are reapplied on resize.
        /// </summary>
        private bool IsZoomed => IsXAxisZoomed || IsYAxisZoomed;

        private bool IsXAxisZoomed { get; set; }

        private bool IsYAxisZoomed { get; set; }

        /// <summary>
        /// Views are told apart by trace type: the measurement view takes every trace that is not
        /// an AirReferenceDataTrace, the air reference view only those that are.
        /// </summary>
        private List<Measurement> GetMeasurements(ChartView view)
        {

            return view == ChartView.Measurement
                ? chartManager.Traces.Values.Where(t => !(t.Measurement.Trace is AirReferenceDataTrace))
                    .Select(v => v.Measurement).ToList()
                : chartManager.Traces.Values.Where(t => t.Measurement.Trace is AirReferenceDataTrace)
                    .Select(v => v.Measurement).ToList();
        }

        /// <summary>
        /// Inserted as the first child of GridMain; with equal ZIndex, earlier grid children render
        /// beneath later ones.
        /// </summary>
        private void AddChartRenderMessage()
        {
            ChartRenderMessage = new TextBlock
            {
                Name = "ChartRenderMessage",
                Text = StatusMessages.ChartRenderMessage,
                FontSize = 14,
                Margin = new Thickness
                {
                    Left = 10,
                    Top = 10,
                    Right = 10,
                    Bottom = 10
                }
            };

            this.GridMain.Children.Insert(0, ChartRenderMessage);
        }

        /// <summary>
        /// Air reference traces come from the fixed list of available reference measurements and
        /// also follow test cell changes; measurement traces follow add and remove events of the
        /// measurement collection.
        /// </summary>
        private void InitializeTraces()
        {
            if (ChartView == ChartView.AirReference)
            {
                measurementsManager.AvailableReferenceMeasurements.ForEach(AddTrace);

                generalSettingsManager.TestCellSettings.PropertyChanged += TestCellSettings_PropertyChanged;
            }
            else
            {
                measurementsManager.Measurements.MeasurementCollection.CollectionChanged +=
                    MeasurementCollection_CollectionChanged;

                measurementsManager.Measurements.MeasurementCollection.ToList().ForEach(AddTrace);
            }
        }

        #region Optimizer

        /// <summary>
        /// Delegates to the helper; called after the chart structure changes and once the render
        /// device is ready.
        /// </summary>
        private void UpdateChartRenderOptions()
        {
            ChartControlHelper.UpdateChartRenderOptions();
        }

        /// <summary>
        /// Disposes the old optimizer first so its negative-value event no longer reaches this
        /// control, builds a new one from the current view's chart settings, and hands it to every
        /// trace that passes the helper's filter, so all updaters share the same optimizer.
        /// </summary>
        private void InitializeOptimizer()
        {
            DisposeOptimizer();

            ChartOptimizer = CreateOptimizer(
                ChartView == ChartView.Measurement ? measurementsManager.ChartSettings : measurementsManager.ReferenceChartSettings);

            if (ChartOptimizer is XyViewOptimizer xyViewOptimizer)
            {
                xyViewOptimizer.NegativeValuesChecked.Subscribe(negativeLogValuesHandler);
            }

            chartManager?.Traces?.Where(ChartControlHelper.TraceFilterCondition).ToList().ForEach(kv =>
            {
                kv.Value.PointUpdater.InitializeOptimizer(ChartOptimizer);
            });
        }

        /// <summary>
        /// Detaches the negative-value handler before disposing, so a disposed optimizer cannot
        /// toggle the warning.
        /// </summary>
        private void DisposeOptimizer()
        {
            if (ChartOptimizer is XyViewOptimizer xyViewOptimizer)
            {
                xyViewOptimizer.NegativeValuesChecked.Remove(negativeLogValuesHandler);
            }

            ChartOptimizer?.Dispose();
        }

        private void Optimizer_NegLogValuesChanged(object sender,
            EventArgs<bool> args)
        {
            UpdateNegativeValueIndicator(args.Value);
        }

        /// <summary>
        /// With no measurement, as when AutoOptimize changes or the single target is cleared, the
        /// global flag is copied and any single target is dropped. With a measurement,
        /// auto-optimize is switched on and aimed at that measurement's active series while a
        /// single target is set, and switched off otherwise.
        /// </summary>
        private void UpdateOptimizer(Measurement measurement = null)
        {
            if (measurement == null)
            {
                ChartOptimizer.IsAutoOptimizeActive = chartSettings.AutoOptimize;
                ChartOptimizer.AutoOptimizeParameter = null;
                return;
            }

            if (chartSettings.AutoOptimizeSingleParameter != null)
            {
                var pointLineSeries =
                    ChartControlHelper.GetActivePointLineSeries(measurement);

                ChartOptimizer.AutoOptimizeParameter = pointLineSeries;
                ChartOptimizer.IsAutoOptimizeActive = true;
            }
            else
            {
                ChartOptimizer.AutoOptimizeParameter = null;
                ChartOptimizer.IsAutoOptimizeActive = false;
            }
        }

        #endregion

        #region Context Menu

        private System.Windows.Controls.MenuItem AutoOptimizeContextMenuItem { get; set; }

        private System.Windows.Controls.MenuItem OptimizeContextMenuItem { get; set; }

        /// <summary>
        /// Called on every right-click so the items match the current settings and optimizer.
        /// </summary>
        private void SetupContextMenu()
        {
            SetupOptimizeContextMenu();

            SetupAutoOptimizeContextMenu();
        }

        /// <summary>
        /// The previous item is removed before a new one is created, so repeated right-clicks never
        /// stack duplicates; a null from the helper adds nothing.
        /// </summary>
        private void SetupOptimizeContextMenu()
        {
            if (OptimizeContextMenuItem != null)
            {
                this.ChartContextMenu?.Items.Remove(OptimizeContextMenuItem);
            }

            OptimizeContextMenuItem = ChartControlHelper.CreateOptimizeContextMenu(this, chartSettings);

            if (OptimizeContextMenuItem != null)
                this.ChartContextMenu?.Items.Add(OptimizeContextMenuItem);
        }

        /// <summary>
        /// The item is only rebuilt when the current optimizer supports auto-optimize; otherwise
        /// the menu is left as it is.
        /// </summary>
        private void SetupAutoOptimizeContextMenu()
        {
            if (ChartOptimizer?.IsAutoOptimizeSupported ?? false)
            {
                if (AutoOptimizeContextMenuItem != null)
                {
                    this.ChartContextMenu?.Items.Remove(AutoOptimizeContextMenuItem);
                }

                AutoOptimizeContextMenuItem = ChartControlHelper.CreateAutoOptimizeContextMenu(this, chartSettings);

                this.ChartContextMenu?.Items.Add(AutoOptimizeContextMenuItem);
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Senders that are not cursors mapped by AddCursor are ignored. Style properties map one
        /// to one onto the chart cursor line. Any other property name is treated as a position
        /// change: cursors are hidden in Nyquist views, the line moves to the test point, and every
        /// valid trace of this view moves its marker there.
        /// </summary>
        private void Cursor_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            var theCursor = sender as BaseCursor;

            if (theCursor == null)
            {
                return;
            }

            if (!chartCursor.ContainsKey(theCursor))
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "IsEnabled":
                    chartCursor[theCursor].Visible = theCursor.IsEnabled;
                    break;

                case "Style.Pattern":
                    chartCursor[theCursor].LineStyle.Pattern = theCursor.Style.Pattern;
                    break;

                case "Style.Color":
                    chartCursor[theCursor].LineStyle.Color = theCursor.Style.Color;
                    break;

                case "Style.Weight":
                    chartCursor[theCursor].LineStyle.Width = (float)theCursor.Style.Weight;
                    break;

                default:
                    chartCursor.Values.ToList().ForEach(c => c.Visible =
                        !chartSettings.DataResultView.IsOfTypeNyquist());
                    chartCursor[theCursor].ValueAtXAxis = theCursor.TestPoint;

                    chartManager.Traces.Values.Where(info => IsValidMeasurement(info.Measurement, ChartView))
                        .ToList()
                        .ForEach(t => { t.PointUpdater.MarkerTestPoint = theCursor.TestPoint; });
                    break;
            }
        }

        /// <summary>
        /// When exactly one of the air reference measurements already has a trace on this chart,
        /// the measurement at index 1 gets a trace too; visibility and legend entries are then
        /// reapplied for all traces.
        /// </summary>
        private void TestCellSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SelectedTestCellSettingsId":
                    if (chartManager.Traces.Count(t =>
                            measurementsManager.AirReferenceMeasurements.Measurements.Any(m =>
                                ReferenceEquals(m, t.Value.Measurement))) == 1)
                    {
                        AddTrace(measurementsManager.AirReferenceMeasurements.Measurements[1]);
                    }

                    ChartControlHelper.ApplyVisibilityAndLegendBoxInformation();
                    break;
            }
        }

        /// <summary>
        /// Only Add and Remove actions are handled; other actions change nothing here. Removal also
        /// clears a single-parameter auto-optimize that pointed at the removed measurement, and the
        /// negative-value warning is re-evaluated afterwards.
        /// </summary>
        private void MeasurementCollection_CollectionChanged(object sender,
            NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var item in e.NewItems)
                    {
                        if (item is Measurement measurement)
                            AddTrace(measurement);
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (var item in e.OldItems)
                    {
                        if (item is Measurement measurement)
                        {
                            RemoveTrace(measurement);

                            if (chartSettings.AutoOptimizeSingleParameter == measurement)
                            {
                                chartSettings.AutoOptimizeSingleParameter = null;
                            }
                        }
                    }

                    UpdateNegativeValueIndicator();
                    break;
            }
        }

        /// <summary>
        /// The change runs through the chart's dispatcher; after disposal Chart is null and nothing
        /// happens.
        /// </summary>
        private void UpdateNegativeValueIndicator(bool isVisible)
        {
            this.Chart?.Dispatcher?.Invoke(() =>
                this.TextBlockNegativeLogWarning.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// Optimizers that do not check for negative values always hide the warning.
        /// </summary>
        private void UpdateNegativeValueIndicator()
        {
            if (ChartOptimizer is ICheckForNegativeValues checkForNegativeValues)
            {
                UpdateNegativeValueIndicator(checkForNegativeValues.HasNegativeValues);
            }
            else
            {
                UpdateNegativeValueIndicator(false);
            }
        }

        /// <summary>
        /// Detaches from every axis settings object and attaches only to the current one, so
        /// exactly one set of axis settings drives the chart and running this again never doubles
        /// the subscription.
        /// </summary>
        private void ApplyCurrentAxisSettingsListener()
        {
            chartSettings.AxesSettings.ToList()
                .ForEach(a => a.Value.PropertyChanged -= CurrentAxisSettings_PropertyChanged);

            chartSettings.CurrentAxisSettings.PropertyChanged += CurrentAxisSettings_PropertyChanged;
        }

        /// <summary>
        /// A result view change refreshes cursor visibility and the warning, then raises
        /// ChartTypeChanged delayed, which rebuilds the optimizer and redraws; auto-optimize
        /// changes go to UpdateOptimizer.
        /// </summary>
        private void ChartSettings_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentAxisSettings":
                    ApplyCurrentAxisSettingsListener();
                    break;

                case "DataResultView":
                    UpdateCursorValues();
                    UpdateNegativeValueIndicator();

                    ChartTypeChanged.RaiseDelayed(this);
                    break;

                case "AutoOptimize":
                    UpdateOptimizer();
                    break;

                case "AutoOptimizeSingleParameter":
                    UpdateOptimizer(chartSettings.AutoOptimizeSingleParameter);
                    break;
            }
        }

        /// <summary>
        /// Leaves the settings alone while auto-optimize is on and the optimizer controls the X
        /// axis. Time-based views only fill missing X limits with defaults. Sweep-based and Nyquist
        /// views take the sweep frequencies when both are set, and otherwise both defaults for the
        /// view, with a missing default read as 0; for example, a start frequency set but no stop
        /// frequency yields the defaults. Nyquist views store them as parametric limits, all others
        /// overwrite the linear and logarithmic X limits.
        /// </summary>
        private void ApplySweepSettingsToAxisSettings(AxisSettings settings, ResultView resultView)
        {
            if (chartSettings.AutoOptimize &&
                ChartOptimizer.IsOptimizingXAxis(OptimizeDirection.XAndY))
            {
                return;
            }

            if (resultView.IsTimeBasedType())
            {
                settings.Xmin ??= ChartSettings.GetDefaultXMinimum(resultView);
                settings.Xmax ??= ChartSettings.GetDefaultXMaximum(resultView);
            }
            else if (resultView.IsSweepBasedType() || resultView.IsOfTypeNyquist())
            {
                var freqs = sweepSettings.StopFrequency == null || sweepSettings.StartFrequency == null
                    ? new Tuple<double?, double?>(ChartSettings.GetDefaultSweepSettings(resultView).Item1 ?? 0,
                        ChartSettings.GetDefaultSweepSettings(resultView).Item2 ?? 0)
                    : new Tuple<double?, double?>(sweepSettings.StopFrequency, sweepSettings.StartFrequency);

                if (resultView.IsOfTypeNyquist())
                {
                    settings.ParametricParameterMin = freqs.Item1;
                    settings.ParametricParameterMax = freqs.Item2;
                }
                else
                {
                    settings.Xmin = freqs.Item1;
                    settings.Xmax = freqs.Item2;

                    settings.XminLog = freqs.Item1;
                    settings.XmaxLog = freqs.Item2;
                }
            }
        }

        /// <summary>
        /// With true only the current axis settings are changed, using the current result view;
        /// with false each AxesSettings entry is updated with its own result view key.
        /// </summary>
        private void ApplySweepSettingsToAxesSettings(bool onlyCurrentAxis)
        {
            if (onlyCurrentAxis)
            {
                ApplySweepSettingsToAxisSettings(chartSettings.CurrentAxisSettings, chartSettings.DataResultView);
                return;
            }

            chartSettings.AxesSettings.ToList().ForEach(s => ApplySweepSettingsToAxisSettings(s.Value, s.Key));
        }

        /// <summary>
        /// Nyquist Z, C and E views get a ColeColeViewOptimizer and all other views an
        /// XyViewOptimizer; in both cases auto-optimize starts active when either the global flag
        /// or a single-parameter target is set.
        /// </summary>
        private IOptimizer CreateOptimizer(ChartSettings settings)
        {
            switch (settings.DataResultView)
            {
                case ResultView.NyquistComplexZ:
                case ResultView.NyquistComplexC:
                case ResultView.NyquistComplexE:
                {
                    return new ColeColeViewOptimizer(spectanoApp, settings)
                    {
                        IsAutoOptimizeActive = settings.AutoOptimize || settings.AutoOptimizeSingleParameter != null,
                        AutoOptimizeParameter =
                            ChartControlHelper.GetActivePointLineSeries(settings.AutoOptimizeSingleParameter)
                    };
                }

                default:
                {
                    return new XyViewOptimizer(spectanoApp, settings)
                    {
                        IsAutoOptimizeActive = settings.AutoOptimize || settings.AutoOptimizeSingleParameter != null,
                        AutoOptimizeParameter =
                            ChartControlHelper.GetActivePointLineSeries(settings.AutoOptimizeSingleParameter)
                    };
                }
            }
        }

        /// <summary>
        /// A test mode change alters the offered result views, so they are reinitialized before the
        /// PDC block and all axis settings are refreshed; the PDC start point only moves the band,
        /// and frequency changes refresh the band and the axis settings.
        /// </summary>
        private void SweepSettings_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "PdcModeStartPoint":
                    AddOrChangePdcBlock();
                    break;

                case "TestMode":
                    chartSettings.InitializeAvailableDataResultViewEntries((SweepSettings)sender, ChartView);
                    AddOrChangePdcBlock();
                    ApplySweepSettingsToAxesSettings(false);
                    break;

                case "StartFrequency":
                case "StopFrequency":
                    AddOrChangePdcBlock();
                    ApplySweepSettingsToAxesSettings(false);
                    break;
            }
        }

        /// <summary>
        /// Renames only affect legends; depolarization changes refresh the X limits of all axis
        /// settings.
        /// </summary>
        private void Measurement_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MeasurementName":
                    UpdateTraceLegend();
                    break;
                case "RecordDepolarizationData":
                case "DepolarizationTime":
                    ApplySweepSettingsToAxesSettings(false);
                    break;
            }
        }

        /// <summary>
        /// A different active air reference changes legend text and the Y axes.
        /// </summary>
        private void CalibrationManager_PropertyChanged(object sender,
            PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveAirReference")
            {
                UpdateTraceLegend();
                UpdateYAxes();
            }
        }

        #endregion

        #region Setup Axes

        /// <summary>
        /// Mouse handlers feed xAxisFocusedByMouse so XAxis_RangeChanged can tell user drags from
        /// programmatic changes.
        /// </summary>
        private void SetupXAxis()
        {
            XAxis = ChartControlHelper.SetupXAxis();

            XAxis.RangeChanged += XAxis_RangeChanged;
            XAxis.MouseDown += XAxis_MouseDown;
            XAxis.MouseUp += XAxis_MouseUp;
        }

        /// <summary>
        /// Every Y axis gets the same handlers, which share the single yAxisFocusedByMouse flag.
        /// </summary>
        private void SetupYAxes()
        {
            YAxis = ChartControlHelper.SetupYAxes().ToArray();

            YAxis.ToList().ForEach(y =>
            {
                y.RangeChanged += YAxis_RangeChanged;

                y.MouseDown += YAxis_MouseDown;
                y.MouseUp += YAxis_MouseUp;
            });
        }

        #endregion

        #region Chart Events

        /// <summary>
        /// In a non-zoomed Nyquist view a resize reapplies the configured ranges to YAxis[0] and
        /// the X axis and reruns the Nyquist axis update; other views only log the new size.
        /// </summary>
        private void Chart_SizeChanged(object sender,
            SizeChangedEventArgs e)
        {
            Log.Write(() => string.Format(CommonMessages.ChartSizeChanged, e.NewSize), "Chart",
                SolbeLor.Tools.Common.Logging.LogLevel.Info);

            if (chartSettings.DataResultView.IsOfTypeNyquist() && !IsZoomed)
            {
                SetRange(YAxis[0], chartSettings.CurrentAxisSettings.YAxisResultScale,
                    chartSettings.CurrentAxisSettings.Ymin, chartSettings.CurrentAxisSettings.Ymax);
                SetRange(XAxis, chartSettings.CurrentAxisSettings.XAxisResultScale,
                    chartSettings.CurrentAxisSettings.Xmin, chartSettings.CurrentAxisSettings.Xmax);

                this.UpdateNyquistAxes();
            }
        }

        /// <summary>
        /// Any mouse-up on the chart ends axis dragging for both axes, even when the button is
        /// released away from the axis.
        /// </summary>
        private void Chart_MouseUp(object sender,
            MouseButtonEventArgs e)
        {
            xAxisFocusedByMouse = false;
            yAxisFocusedByMouse = false;

            PrepareContextMenuOnMouseUp(e);
        }

        /// <summary>
        /// Non-right buttons do nothing; the menu is hidden while its items are rebuilt, then shown
        /// again.
        /// </summary>
        private void PrepareContextMenuOnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Right)
            {
                return;
            }

            ChartContextMenu.Visibility = Visibility.Collapsed;

            SetupContextMenu();

            ChartContextMenu.Visibility = Visibility.Visible;
        }

        private void XAxis_MouseUp(object sender,
            MouseEventArgs e)
        {
            xAxisFocusedByMouse = false;
        }

        private void XAxis_MouseDown(object sender,
            MouseEventArgs e)
        {
            xAxisFocusedByMouse = true;
        }

        private void YAxis_MouseUp(object sender,
            MouseEventArgs e)
        {
            yAxisFocusedByMouse = false;
        }

        private void YAxis_MouseDown(object sender,
            MouseEventArgs e)
        {
            yAxisFocusedByMouse = true;
        }

        #endregion

        /// <summary>
        /// Event handlers are attached outside the update batch. Inside it the helper is created
        /// before SetupXAxis and SetupYAxes because both call it, and the legend box is forced
        /// visible at the end.
        /// </summary>
        private void SetupChart()
        {
            chart.SizeChanged += Chart_SizeChanged;
            chart.Loaded += Chart_Loaded;

            chart.MouseUp += Chart_MouseUp;

            chart.ViewXY.BeforeZooming += Chart_BeforeZooming;

            chart.MouseDoubleClick += Chart_MouseDoubleClick;

            chart.Name = "chart";

            chart.BeginEndUpdate(() =>
            {
                chart.ChartMessage += Chart_ChartMessage;
                chart.ColorTheme = ColorTheme.LightGray;
                chart.Title.Text = string.Empty;
                chart.UseLayoutRounding = true;

                selectedChartView = chart.ViewXY;
                chart.ActiveView = ActiveView.ViewXY;
                ChartControlHelper = new BaseChartControlHelper(spectanoApp, ChartView, chart);

                chart.ChartBackground.Color = Colors.White;
                chart.ChartBackground.GradientFill = GradientFill.Solid;

                // xy chart
                SetupXAxis();

                SetupYAxes();

                // y axis should be automatically placed
                selectedChartView.AxisLayout.YAxisAutoPlacement = YAxisAutoPlacement.RightLeftAltRight;
                selectedChartView.AxisLayout.AxisGridStrips = XYAxisGridStrips.Both;

                // default zoom panning options
                ChartControlHelper.SetupDefaultZoomPanOptions();

                ShowHideLegendBox(true);

            }, false);

        }

        private void Chart_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ChartControlHelper.HandleChartMouseDoubleClick(e);
        }

        /// <summary>
        /// Only when the render device exists: the maximum anti-alias level is read once, 1 if
        /// unknown, and replaced by a Lazy that returns that fixed value; render options are then
        /// applied.
        /// </summary>
        private void Chart_Loaded(object sender,
            RoutedEventArgs e)
        {
            var renderDeviceInfo = chart.GetRenderDeviceInfo();
            if (!renderDeviceInfo.Created)
            {
                return;
            }

            var maxAntiAlias = renderDeviceInfo.MaxAntiAliasLevel?.Value ?? 1;
            renderDeviceInfo.MaxAntiAliasLevel = new Lazy<uint>(() => maxAntiAlias);

            UpdateChartRenderOptions();
        }

        /// <summary>
        /// Every chart message is logged twice, as summary and as details. Engine init results are
        /// fetched only when the details mention GetLastEngineInitResults, and logging is capped at
        /// 10 results with at most 10 exceptions each, so at most 100 extra lines.
        /// </summary>
        private void Chart_ChartMessage(ChartMessageInfo info)
        {
            Log.Write(() => string.Format(StatusMessages.ErrorOccurredInChart, info.MessageType, info.MessageSeverity,
                info.Description), "Chart", SolbeLor.Tools.Common.Logging.LogLevel.Error, info.Source);

            Log.Write(() => string.Format(StatusMessages.ErrorOccurredInChartDetail, info.Details), "Chart",
                SolbeLor.Tools.Common.Logging.LogLevel.Error, info.Source, info.InternalError);

            if (!info.Details.Contains("GetLastEngineInitResults"))
            {
                return;
            }

            var engineResults = info.Chart.GetLastEngineInitResults();
            var max = 10;
            foreach (var resultException in engineResults.Take(max)
                .SelectMany(result => result.Exceptions.Take(max)))
            {
                Log.Write(() => string.Format(StatusMessages.ErrorOccurredInChartEngineResult, resultException.Message),
                    "Chart", SolbeLor.Tools.Common.Logging.LogLevel.Error, info.Source);
            }
        }

        /// <summary>
        /// The X flag comes from the first X range only; the Y flag is set when any visible Y axis
        /// range is zoomed. Auto-optimize is then switched off so the optimizer does not undo the
        /// zoom.
        /// </summary>
        private void Chart_BeforeZooming(object sender,
            BeforeZoomingXYEventArgs e)
        {
            IsXAxisZoomed = BaseChartControlHelper.IsRangeZoomed(e.XRanges.FirstOrDefault());

            var isYZoomed = false;

            // Handle YAxes Right and Left
            e.YRanges.Where(r => r.Axis.Visible).ToList().ForEach(r =>
            {
                if (BaseChartControlHelper.IsRangeZoomed(r))
                {
                    isYZoomed = true;
                }
            });

            IsYAxisZoomed = isYZoomed;

            DisableAutoOptimize();
        }

        /// <summary>
        /// The chart null check makes this act once. It unsubscribes from every source, including
        /// both cursors and the test cell settings whichever view this is, then disposes the chart
        /// and clears the field.
        /// </summary>
        private void BaseChartControlDispose()
        {
            if (chart != null)
            {
                SpectanoAnalyzerSuite.Common.Properties.Settings.Default.PropertyChanged -= DefaultSettings_PropertyChanged;
                calibrationManager.PropertyChanged -= CalibrationManager_PropertyChanged;
                chartManager.ChartStructureHasChanged.Remove(chartStructureHasChangedHandler);
                chartSettings.PropertyChanged -= ChartSettings_PropertyChanged;
                chartSettings.AxesSettings.ToList()
                    .ForEach(a => a.Value.PropertyChanged -= CurrentAxisSettings_PropertyChanged);
                sweepSettings.PropertyChanged -= SweepSettings_PropertyChanged;
                cursorGridManager.MeasurementCursor.PropertyChanged -= Cursor_PropertyChanged;
                cursorGridManager.AirReferenceCursor.PropertyChanged -= Cursor_PropertyChanged;
                generalSettingsManager.TestCellSettings.PropertyChanged -= TestCellSettings_PropertyChanged;
                measurementsManager.Measurements.MeasurementCollection.CollectionChanged -=
                    MeasurementCollection_CollectionChanged;
                chartManager.Traces.Values.ToList()
                    .ForEach(t => t.Measurement.PropertyChanged -= Measurement_PropertyChanged);

                chart.Dispose();
                chart = null;
            }
        }

        /// <summary>
        /// Visible becomes !Visible | forceShow: shown and false gives hidden, hidden and false
        /// gives shown, and forceShow true always shows. The handler is removed before it is added,
        /// so it stays attached exactly once however often this runs.
        /// </summary>
        private void ShowHideLegendBox(bool forceShow = false)
        {
            var legendBox = selectedChartView?.LegendBoxes.FirstOrDefault();

            if (legendBox == null)
            {
                return;
            }

            legendBox.CheckBoxStateChanged -= LegendBoxCheckBoxStateChanged;
            legendBox.Visible = !legendBox.Visible | forceShow;
            legendBox.CheckBoxStateChanged += LegendBoxCheckBoxStateChanged;
        }

        /// <summary>
        /// Only the first trace owning the clicked series is synchronized, including its optimizer
        /// settings and markers; afterwards the global auto-optimize runs if enabled.
        /// </summary>
        private void LegendBoxCheckBoxStateChanged(object sender, CheckBoxStateChangedEventArgs e)
        {
            var checkedState = e.IsChecked;
            var clickedSeries = e.Series;

            foreach (var traceInfo in chartManager.Traces.Values)
            {
                if (!traceInfo.PointLineSeries.Contains(clickedSeries))
                {
                    continue;
                }

                SynchronizeVisibility(traceInfo, e.Series as PointLineSeriesBase);
                ChartControlHelper.SynchronizeOptimizerSettings(traceInfo);

                traceInfo.PointUpdater?.ChangeMarkerVisibility(checkedState);
                break;
            }

            PerformAutoOptimize();
        }

        /// <summary>
        /// Each trace gets four series: freeform series 0 and 1 on the left and right Y axes, which
        /// break their lines at NaN values, and plain point series 2 and 3 without cursor tracking.
        /// The updater feeds them, the trace is registered in ChartManager, styled and drawn.
        /// UpdateChart(false) avoids a nested update batch since this already runs inside
        /// BeginEndUpdate.
        /// </summary>
        private void AddTrace(Measurement measurement)
        {
            var trace = measurement.Trace;

            chart.BeginEndUpdate(() =>
            {
                var dataTrace = trace as DataTrace;

                var newPointLineSeries = new PointLineSeriesBase[4]
                {
                    new FreeformPointLineSeries(selectedChartView, XAxis, YAxis[0]),
                    new FreeformPointLineSeries(selectedChartView, XAxis, YAxis[1]),
                    new PointLineSeries(selectedChartView, XAxis, YAxis[0]) {CursorTrackEnabled = false},
                    new PointLineSeries(selectedChartView, XAxis, YAxis[1]) {CursorTrackEnabled = false}
                };

                newPointLineSeries[0].DataBreaking.Value = double.NaN;
                newPointLineSeries[0].DataBreaking.Enabled = true;
                newPointLineSeries[1].DataBreaking.Value = double.NaN;
                newPointLineSeries[1].DataBreaking.Enabled = true;

                selectedChartView.FreeformPointLineSeries.AddRange(newPointLineSeries.OfType<FreeformPointLineSeries>());
                selectedChartView.PointLineSeries.AddRange(newPointLineSeries.OfType<PointLineSeries>());

                var updater = new ChartPointUpdater(dataTrace, BaseChartControlHelper.ToFeedableLineSeries(newPointLineSeries, ChartOptimizer),
                    this.chart, ChartOptimizer);

                // Marker moves on the Nyquist cursor are passed to the cursor grid manager through
                // PointUpdater_CursorMarkerChanged.
                updater.NyquistChartCursor.CursorMarkerChanged += PointUpdater_CursorMarkerChanged;

                var traceInfo = new TraceInformation(Chart, newPointLineSeries, updater, measurement);

                chartManager.AddTrace(trace, traceInfo);

                this.ChartControlHelper.ChangePointLineStyle(trace);

                UpdateChart(false);

                measurement.PropertyChanged += Measurement_PropertyChanged;

            }, false);
        }

        /// <summary>
        /// Cursor lines are hidden in Nyquist views and shown in all others.
        /// </summary>
        private void UpdateCursorValues()
        {
            chartCursor.Values.ToList().ForEach(c => c.Visible = !chartSettings.DataResultView.IsOfTypeNyquist());
        }

        private void PointUpdater_CursorMarkerChanged(object sender,
            EventArgs<double> e)
        {
            cursorGridManager.CursorPosition = e.Value;
        }

        /// <summary>
        /// Series are removed from the chart and the optimizer before the entry leaves
        /// ChartManager, because the removal looks the entry up there.
        /// </summary>
        private void RemoveTrace(Measurement measurement)
        {
            RemoveTraceFormChart(measurement);
            chartManager.RemoveTrace(measurement);
        }

        /// <summary>
        /// The entry is found by trace key equality; a missing entry or series array leaves nothing
        /// to remove.
        /// </summary>
        private void RemoveTraceFormChart(Measurement measurement)
        {
            var traces = chartManager.Traces.FirstOrDefault(kv => kv.Key.Equals(measurement.Trace)).Value;

            if (traces?.PointLineSeries == null)
            {
                return;
            }

            foreach (var series in traces.PointLineSeries)
            {
                traces.Chart.ViewXY.RemovePointLineSeries(series);
            }

            traces.PointUpdater.Optimizer.DeletePointLineSeries(traces.PointLineSeries);
        }

        /// <summary>
        /// One band at index 0 is created once and reused. It shows only in Bode views with PDC
        /// mode on and a positive PdcModeStartPoint, spanning X from 0 to that point; a start point
        /// of 5 gives a band from 0 to 5. Otherwise the band is hidden but kept. Its color comes
        /// from a main window resource with the alpha from CommonDefinitions.
        /// </summary>
        private void AddOrChangePdcBlock()
        {
            const int start = 0;
            double end = sweepSettings?.PdcModeStartPoint ?? 0;

            var show = useBodeView && end > 0 && sweepSettings?.IsPdc == true;

            Band band;

            if (selectedChartView.Bands.Count > 0)
            {
                band = selectedChartView.Bands[0];
            }
            else
            {
                band = new Band(selectedChartView, XAxis, YAxis[0])
                {
                    Behind = true,
                    Binding = AxisBinding.XAxis,
                    MoveByMouse = false,
                    MouseResize = false,
                    ShowInLegendBox = false,
                    MouseInteraction = false
                };

                selectedChartView.Bands.Add(band);
            }

            if (!show)
            {
                band.Visible = false;
                return;
            }

            var color = (Color)SpectanoApp.Current.MainWindowManager.MainWindow.TryFindResource("Colors.SolbeLorYellow");

            band.Fill.Color = Color.FromArgb(CommonDefinitions.PdcBlockColorTransparency, color.R, color.G, color.B);
            band.Fill.Style = RectFillStyle.GradientFill;
            band.Fill.GradientFill = GradientFill.Solid;
            band.ValueBegin = start;
            band.ValueEnd = end;
            band.Title.Visible = true;
            band.Title.Text = ControlLabels.PDCBlockText;
            band.Title.Angle = 90;
            band.Title.Color = Colors.Black;
            band.Title.MouseInteraction = false;
            band.Visible = true;
        }

        /// <summary>
        /// Values that are not BaseCursor and cursors already mapped are ignored. The new line
        /// starts visible at X value 1 until the cursor reports a position.
        /// </summary>
        private void AddCursor(SolbeLor.Tools.CursorGrid.Interfaces.ICursor cursor)
        {
            var c = cursor as BaseCursor;

            if (c == null || chartCursor.ContainsKey(c))
            {
                return;
            }

            var lineSeriesCursor = ChartControlHelper.CreateChartCursor(cursor);

            selectedChartView.LineSeriesCursors.Add(lineSeriesCursor);
            chartCursor.Add((BaseCursor)cursor, lineSeriesCursor);

            chartCursor[(BaseCursor)cursor].Visible = true;
            chartCursor[(BaseCursor)cursor].ValueAtXAxis = 1;
        }

        /// <summary>
        /// One data-collecting bracket covers all filtered traces; the per-trace overload is called
        /// without its own bracket, so none nests.
        /// </summary>
        private void UpdatePointSeries()
        {
            ChartOptimizer?.BeginDataCollecting();

            chartManager.Traces.Where(ChartControlHelper.TraceFilterCondition)
                .ToList().ForEach(kv => { UpdatePointSeries(kv.Value); });

            ChartOptimizer?.EndDataCollecting();
        }

        /// <summary>
        /// With dataCollecting true the bracket is opened here and closed in finally, so it is
        /// closed even when point updating throws.
        /// </summary>
        private void UpdatePointSeries(TraceInformation traceInfo, bool dataCollecting = false)
        {
            try
            {
                if (dataCollecting)
                {
                    ChartOptimizer?.BeginDataCollecting();
                }

                var theDataResultView = chartSettings.DataResultView;

                ChartControlHelper.ApplyVisibilityAndLegendBoxInformation(traceInfo);

                // Only PdcIpol uses the PDC point path; every other view uses the FDS path.
                if (theDataResultView != ResultView.PdcIpol)
                {
                    traceInfo.PointUpdater.UpdateFdsPointsForNewFormat();
                }
                else
                {
                    traceInfo.PointUpdater.UpdatePdcPointsForNewFormat();
                }
            }
            finally
            {
                if (dataCollecting)
                {
                    ChartOptimizer?.EndDataCollecting();
                }
            }
        }

        private void UpdateTraceLegend()
        {
            ChartControlHelper.UpdateTraceLegend();
        }

        private void SetZoomPanOptions(ResultView resultView)
        {
            ChartControlHelper.SetZoomPanOptions(resultView);
        }

        /// <summary>
        /// Only the global flag triggers this; a single-parameter target does not.
        /// </summary>
        private void PerformAutoOptimize()
        {
            if (chartSettings.AutoOptimize)
            {
                ChartOptimizer.Optimize(OptimizeDirection.XAndY);
            }
        }

        /// <summary>
        /// Reapplied on every range change because the helper bases axis mouse interaction on the
        /// current zoom flags.
        /// </summary>
        private void ApplyAxisMouseInteraction(Arction.Wpf.Charting.Axes.AxisX xAxis)
        {
            ChartControlHelper.ApplyAxisMouseInteraction(xAxis, IsXAxisZoomed);
        }

        private void ApplyAxisMouseInteraction(Arction.Wpf.Charting.Axes.AxisY yAxis)
        {
            ChartControlHelper.ApplyAxisMouseInteraction(yAxis, IsYAxisZoomed);
        }

        /// <summary>
        /// Auto-optimize is only switched off while the mouse is pressed on the X axis, so ranges
        /// set by the optimizer itself keep it active. Interaction is then refreshed for the X axis
        /// and every Y axis.
        /// </summary>
        private void XAxis_RangeChanged(object sender,
            RangeChangedEventArgs e)
        {
            if (xAxisFocusedByMouse)
            {
                DisableAutoOptimize();
            }

            ApplyAxisMouseInteraction(XAxis);
            YAxis.ToList().ForEach(ApplyAxisMouseInteraction);
        }

        /// <summary>
        /// Same rule for Y, refreshing the Y axis that changed and the X axis.
        /// </summary>
        private void YAxis_RangeChanged(object sender,
            RangeChangedEventArgs e)
        {
            if (yAxisFocusedByMouse)
            {
                DisableAutoOptimize();
            }

            ApplyAxisMouseInteraction(sender as Arction.Wpf.Charting.Axes.AxisY);
            ApplyAxisMouseInteraction(XAxis);
        }

        /// <summary>
        /// Clears both auto-optimize modes, the global flag and the single-parameter target.
        /// </summary>
        private void DisableAutoOptimize()
        {
            chartSettings.AutoOptimize = false;
            chartSettings.AutoOptimizeSingleParameter = null;
        }

        private void DisableAspectRatio()
        {
            selectedChartView.ZoomPanOptions.AspectRatioOptions.AspectRatio = ViewAspectRatio.Off;
        }

        private void UpdateXAxis()
        {
            ChartControlHelper.UpdateXAxis(a => this.ScaleTypeChanged?.Raise(this, new EventArgs<AxisXYBase>(a)));
        }

        private void UpdateYAxes()
        {
            ChartControlHelper.UpdateYAxes(axis => this.ScaleTypeChanged?.Raise(this, new EventArgs<AxisXYBase>(axis)));
        }

        /// <summary>
        /// The lock serializes chart updates. When the helper rejects the current axis settings
        /// nothing changes. Otherwise the aspect ratio is turned off, then axes, Nyquist axes, zoom
        /// options, points, legend, PDC block and sweep defaults are applied in that order.
        /// EndUpdate runs only when BeginUpdate was called here, and the lock is released on every
        /// path.
        /// </summary>
        private void UpdateChart(bool useBeginEndUpdate = true)
        {
            var beginUpdateCalled = false;

            Monitor.Enter(synchronizationContext);
            try
            {
                if (!IsChartUpdateAllowed(chartSettings))
                {
                    return;
                }

                if (useBeginEndUpdate)
                {
                    chart.BeginUpdate();
                }

                // Set even without BeginUpdate; the finally block checks useBeginEndUpdate as
                // well.
                beginUpdateCalled = true;

                DisableAspectRatio();

                UpdateXAxis();

                UpdateYAxes();

                UpdateNyquistAxes();

                SetZoomPanOptions(chartSettings.DataResultView);

                // This relies on enum declaration order: every ResultView declared at or before
                // BodeYPhase counts as a Bode view. It must be set before AddOrChangePdcBlock
                // below, which reads it.
                useBodeView = chartSettings.DataResultView <= ResultView.BodeYPhase;

                UpdatePointSeries();

                UpdateTraceLegend();
                AddOrChangePdcBlock();

                ApplySweepSettingsToAxesSettings(false);
            }
            finally
            {
                if (beginUpdateCalled && useBeginEndUpdate)
                {
                    chart.EndUpdate();
                }

                Monitor.Exit(synchronizationContext);
            }
        }

        /// <summary>
        /// Both axis checks must pass; the Y check is skipped once the X check fails.
        /// </summary>
        private bool IsChartUpdateAllowed(ChartSettings theChartSettings)
        {
            return ChartControlHelper.CheckXAxisForAllowedChartUpdate(theChartSettings) &&
                   ChartControlHelper.CheckYAxesForAllowedChartUpdate(theChartSettings);
        }

        private void SetRange(AxisXYBase axis, ResultScale scale, double? minimum, double? maximum,
            bool updateChart = false)
        {
            ChartControlHelper.SetRange(axis, scale, a => this.ScaleTypeChanged?.Raise(this, new EventArgs<AxisXYBase>(a)), minimum, maximum, updateChart);
        }

        /// <summary>
        /// Any change of any application setting re-evaluates the offered result views.
        /// </summary>
        private void DefaultSettings_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            chartSettings.InitializeAvailableDataResultViewEntries(sweepSettings, ChartView);
        }

        private bool IsValidMeasurement(Measurement measurement,
            ChartView view)
        {
            return ChartControlHelper.IsValidMeasurement(measurement, view);
        }

        private void ResetZoomState()
        {
            IsXAxisZoomed = IsYAxisZoomed = false;
        }

        /// <summary>
        /// Each range change resets zoom state before applying the range. An empty property name,
        /// the usual sign that all properties changed, reapplies X and Y with isYRight false. Scale
        /// type changes raise ChartTypeChanged delayed, so the optimizer and chart are rebuilt.
        /// </summary>
        private void CurrentAxisSettings_PropertyChanged(object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Ymin":
                case "Ymax":
                case "YminLog":
                case "YmaxLog":
                    SetYRange(false);
                    break;

                case "YminRight":
                case "YmaxRight":
                case "YminRightLog":
                case "YmaxRightLog":
                    SetYRange(true);
                    break;

                case "Xmin":
                case "Xmax":
                case "XminLog":
                case "XmaxLog":
                    SetXRange();
                    break;

                case "":
                    SetXAndYRange(false);
                    break;

                case "XAxisResultScale":
                case "YAxisResultScale":
                case "YAxisRightResultScale":
                    ChartTypeChanged.RaiseDelayed(this);
                    break;
            }
        }

        private void SetXAndYRange(bool isYRight)
        {
            ResetZoomState();

            ChartControlHelper.SetXAndYRange(a => this.ScaleTypeChanged?.Raise(this, new EventArgs<AxisXYBase>(a)), isYRight);
        }

        private void SetYRange(bool isRight)
        {
            ResetZoomState();

            ChartControlHelper.SetYRange(axis => this.ScaleTypeChanged?.Raise(this, new EventArgs<AxisXYBase>(axis)), isRight);
        }

        private void SetXRange()
        {
            ResetZoomState();

            ChartControlHelper.SetXRange(a => ScaleTypeChanged?.Raise(this, new EventArgs<AxisXYBase>(a)));
        }

        /// <summary>
        /// Passes the zoom state so the helper can keep a user zoom; iteration is handed through
        /// unchanged.
        /// </summary>
        private void UpdateNyquistAxes(int iteration = 1)
        {
            ChartControlHelper.UpdateNyquistAxes(IsZoomed, iteration);
        }

        #region Private Fields

        /// <summary>
        /// The shared general sweep settings; both views use the same object.
        /// </summary>
        private SweepSettings sweepSettings;
        /// <summary>
        /// The per-view chart settings picked in the constructor; they hold the result view, axis
        /// settings and auto-optimize state.
        /// </summary>
        private ChartSettings chartSettings;

        private readonly ChartManager chartManager;
        private readonly SpectanoAnalyzerSuite.Common.Interfaces.ISpectanoApp spectanoApp;

        private readonly CalibrationManager calibrationManager;

        private readonly CursorGridManager cursorGridManager;

        /// <summary>
        /// Maps each cursor added by AddCursor to its chart line.
        /// </summary>
        private Dictionary<BaseCursor, LineSeriesCursor> chartCursor;

        private ViewXY selectedChartView;

        private MeasurementsManager measurementsManager;

        private GeneralSettingsManager generalSettingsManager;

        /// <summary>
        /// Set on axis mouse-down and cleared on mouse-up, so the range handlers can tell user
        /// drags from programmatic range changes.
        /// </summary>
        private bool xAxisFocusedByMouse;
        private bool yAxisFocusedByMouse;

        /// <summary>
        /// Lock object used only by UpdateChart.
        /// </summary>
        private readonly object synchronizationContext = new object();

        /// <summary>
        /// Set by UpdateChart from the result view. AddOrChangePdcBlock also runs in the
        /// constructor before any UpdateChart, so this default lets the PDC band show at startup.
        /// </summary>
        private bool useBodeView = true;

        #endregion

        #endregion
    }
}
