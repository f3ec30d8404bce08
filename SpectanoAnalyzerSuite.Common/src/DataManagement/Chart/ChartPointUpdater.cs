/*
 * Keeps four chart series in step with a DataTrace's corrected values: FDS results feed series 0
 * and 1 (left and right axis values, each point tagged with its frequency), polarization results
 * feed series 2 and depolarization results feed series 3. The constructor loads every existing
 * value in one batch and then subscribes to the trace's added and replaced streams. Live handlers
 * insert or update points on the chart's dispatcher, and a collection Reset clears the matching
 * series. Lookup tables remember the series index given to each frequency or time so that later
 * replacements update the same point. Setting PrepareForBatchProcessing pauses live drawing and
 * only records which families changed, and PerformBatchProcessing redraws those families and
 * resumes live updates.
 */
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.SpectanoEngine.Common.Calculation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Threading;
using Arction.Wpf.Charting;
using SpectanoAnalyzerSuite.Common.Helper;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Chart
{
    public class ChartPointUpdater : IDisposable
    {
        /// <summary>
        /// Name handed to the NyquistChartCursor created in the constructor.
        /// </summary>
        private const string CursorName = "Cursor";

        /// <summary>
        /// Maps an FDS frequency to the index it was given in series 0 and 1, assigned in
        /// first-seen order by AddFrequencyToTable and read back by ReplaceFdsPointsInChart.
        /// </summary>
        private readonly Dictionary<double, int> frequencyToIndexTable;
        /// <summary>
        /// Two time-to-index tables: slot 0 for polarization points (series 2), slot 1 for
        /// depolarization points (series 3).
        /// </summary>
        private readonly Dictionary<double, int>[] timeToIndexTable;
        /// <summary>
        /// Next free index for each of the two time tables, kept in the same slot order as
        /// timeToIndexTable.
        /// </summary>
        private readonly int[] indexTimeCounter;
        /// <summary>
        /// Subscriptions that only raise the batch flags; created once in the constructor and
        /// disposed only in Dispose, so changes are still recorded while batch mode pauses live
        /// drawing.
        /// </summary>
        private readonly List<IDisposable> valueBatchChangedSubscribers = new List<IDisposable>();
        /// <summary>
        /// Subscriptions that draw live changes; PerformBatchProcessing disposes and recreates
        /// them, and Dispose releases them.
        /// </summary>
        private readonly List<IDisposable> valueChangedSubscribers = new List<IDisposable>();

        /// <summary>
        /// Set by the FDS signal handlers while batch mode is on; read and cleared by
        /// PerformBatchProcessing through the PrepareForBatchProcessing setter.
        /// </summary>
        private bool fdsBatchUpdateRequired;
        /// <summary>
        /// Shared by both the polarization and depolarization signal handlers, because a batch
        /// redraw rebuilds series 2 and 3 together.
        /// </summary>
        private bool pdcBatchUpdateRequired;
        private bool prepareForBatchProcessing;
        private int indexFrequencyCounter;
        /// <summary>
        /// Position of the Nyquist cursor; compared with incoming FDS frequencies to decide whether
        /// the cursor must be placed again.
        /// </summary>
        private double markerTestPoint;

        #region Properties

        public NyquistChartCursor NyquistChartCursor { get; private set; }
        private DataTrace Trace { get; set; }
        private IFeedablePointLineSeries[] PointSeries { get; set; }
        private LightningChartUltimate Chart { get; set; }
        public IOptimizer Optimizer { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Shows the cursor only when visible is true and the current view is a Nyquist view; the
        /// last argument is false, the same flag that AddNewFdsPointsToChart sets from
        /// recalculateCursorPosition.
        /// </summary>
        public void ChangeMarkerVisibility(bool visible)
        {
            bool isNyquist = Optimizer.ChartSettings.DataResultView.IsOfTypeNyquist();
            NyquistChartCursor.ShowCursor(markerTestPoint, 0, visible && isNyquist, false);
        }

        /// <summary>
        /// Hands the new optimizer to every series first, then initializes it with only the series
        /// that the current result view keeps after filtering.
        /// </summary>
        public void InitializeOptimizer(IOptimizer optimizer)
        {
            Optimizer = optimizer;
            PointSeries.ToList().ForEach(p => p.Optimizer = Optimizer);

            var resultView = Optimizer.ChartSettings.DataResultView;
            Optimizer?.Initialize(resultView.FilterPointLineSeries(PointSeries));
        }

        public double MarkerTestPoint
        {
            get => markerTestPoint;
            // Stores the value and redraws the cursor there with the position flag set to true; in
            // a view that is not Nyquist the visibility argument is false.
            set
            {
                var resultView = Optimizer.ChartSettings.DataResultView;

                markerTestPoint = value;
                bool isNyquist = resultView.IsOfTypeNyquist();
                NyquistChartCursor.ShowCursor(markerTestPoint, 0, isNyquist, true);
            }
        }

        public bool PrepareForBatchProcessing
        {
            get => prepareForBatchProcessing;
            // Changing the mode in either direction clears both change flags, so entering batch
            // mode starts clean. Setting it back to false directly, without
            // PerformBatchProcessing, discards the recorded changes, and the points skipped by the
            // live handlers stay undrawn.
            set
            {
                if (value == prepareForBatchProcessing)
                {
                    return;
                }

                fdsBatchUpdateRequired = false;
                pdcBatchUpdateRequired = false;
                prepareForBatchProcessing = value;
            }
        }

        /// <summary>
        /// Ends batch mode: redraws the families that changed, or were forced, while live drawing
        /// was paused. It does nothing unless PrepareForBatchProcessing is true, and
        /// handleChartUpdateExternally is passed on to the chart's BeginEndUpdate call.
        /// </summary>
        public void PerformBatchProcessing(bool handleChartUpdateExternally = false, bool forceUpdateFds = false,
            bool forceUpdatePdc = false)
        {
            if (!PrepareForBatchProcessing)
            {
                return;
            }

            // Dropping the live subscriptions first means values they were still buffering are not
            // delivered on top of the full redraw.
            valueChangedSubscribers.ForEach(d => d.Dispose());
            valueChangedSubscribers.Clear();

            bool pdcUpdateRequired = pdcBatchUpdateRequired;
            bool fdsUpdateRequired = fdsBatchUpdateRequired;
            if (forceUpdateFds)
            {
                fdsUpdateRequired = true;
            }

            if (forceUpdatePdc)
            {
                pdcUpdateRequired = true;
            }

            // Example: with only pdcBatchUpdateRequired set and forceUpdateFds true, both families
            // are requested. In a view other than PdcIpol, AddBatchPointsToChart rebuilds only the
            // FDS series in that call.
            AddBatchPointsToChart(fdsUpdateRequired, pdcUpdateRequired, handleChartUpdateExternally);
            // Live drawing is resubscribed before batch mode is switched off. The setter then
            // clears the flags that were read above.
            SubscribeForChartUpdate();
            PrepareForBatchProcessing = false;
        }

        /// <summary>
        /// The order matters. Optimizer, cursor and index tables must exist before the initial
        /// AddBatchPointsToChart, because building points writes the tables and the batch draw uses
        /// the cursor and the optimizer. Subscriptions come after the load so the initial points
        /// are drawn once.
        /// </summary>
        public ChartPointUpdater(DataTrace trace, IFeedablePointLineSeries[] series, LightningChartUltimate chart,
            IOptimizer optimizer)
        {
            Trace = trace;
            Chart = chart;
            PointSeries = series;
            Optimizer = optimizer;

            var resultView = Optimizer.ChartSettings.DataResultView;
            Optimizer?.Initialize(resultView.FilterPointLineSeries(PointSeries));

            NyquistChartCursor = new NyquistChartCursor(CursorName, chart, series.ToPointLineSeries());

            frequencyToIndexTable = new Dictionary<double, int>();
            indexFrequencyCounter = 0;

            // One table per PDC series; the number 2 is also hard-coded in the loop in
            // ResetTimeToIndexTable.
            timeToIndexTable = new Dictionary<double, int>[2];
            timeToIndexTable[0] = new Dictionary<double, int>();
            timeToIndexTable[1] = new Dictionary<double, int>();
            indexTimeCounter = new int[2];

            AddBatchPointsToChart(true, true);

            SubscribeForChartProcessing();

            Trace.CorrectedValues.FdsValues.CollectionChanged += FdsValues_CollectionChanged;
            Trace.CorrectedValues.PolarizationValues.CollectionChanged += PolarizationValues_CollectionChanged;
            Trace.CorrectedValues.DepolarizationValues.CollectionChanged += DePolarizationValues_CollectionChanged;
        }

        /// <summary>
        /// Restarts frequency numbering at 0 so the next full FDS load assigns indices matching the
        /// new series order.
        /// </summary>
        public void ResetFrequencyToIndexTable()
        {
            frequencyToIndexTable.Clear();
            indexFrequencyCounter = 0;
        }

        public void ResetTimeToIndexTable()
        {
            for (int i = 0; i < 2; i++)
            {
                timeToIndexTable[i].Clear();
                indexTimeCounter[i] = 0;
            }
        }

        /// <summary>
        /// Clears the frequency table before the full reload, so indices follow the reloaded order
        /// instead of keeping those from earlier loads.
        /// </summary>
        public void UpdateFdsPointsForNewFormat()
        {
            ResetFrequencyToIndexTable();
            AddBatchPointsToChart(true, false);
        }

        public void UpdatePdcPointsForNewFormat()
        {
            ResetTimeToIndexTable();
            AddBatchPointsToChart(false, true);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The Trace null check makes a second Dispose call a no-op, because the first call sets
        /// Trace to null after unhooking everything.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (!isDisposing)
            {
                return;
            }

            if (Trace == null)
            {
                return;
            }

            Trace.CorrectedValues.FdsValues.CollectionChanged -= FdsValues_CollectionChanged;
            Trace.CorrectedValues.PolarizationValues.CollectionChanged -= PolarizationValues_CollectionChanged;
            Trace.CorrectedValues.DepolarizationValues.CollectionChanged -= DePolarizationValues_CollectionChanged;
            valueBatchChangedSubscribers?.ForEach(d => d?.Dispose());
            valueBatchChangedSubscribers?.Clear();
            valueChangedSubscribers?.ForEach(d => d?.Dispose());
            valueChangedSubscribers?.Clear();
            Trace = null;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Only a Reset is handled here. Additions and replacements arrive through the ValueAdded
        /// and ValueReplaced streams.
        /// </summary>
        private void FdsValues_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                ClearFdsPointsInChart();
            }
        }

        private void PolarizationValues_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                ClearPdcPointsInChart();
            }
        }

        private void DePolarizationValues_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                ClearDpdcPointsInChart();
            }
        }

        #endregion

        #region Modifiers

        /// <summary>
        /// X is the measurement time and Y is the view's value for axis 0 on the left axis scale.
        /// As a side effect the time is registered in time table 0, so the point can be replaced
        /// later.
        /// </summary>
        private SeriesPoint CreatePdcSeriesPoint(PdcMeasurementResult point)
        {
            var resultView = Optimizer.ChartSettings.DataResultView;
            var series = new SeriesPoint(point.Result.Time,
                point.GetResultValue(resultView, 0, Optimizer.ChartSettings.CurrentAxisSettings.YAxisResultScale));
            AddTimeToTable(point.Result.Time, 0);
            return series;
        }

        /// <summary>
        /// Same as CreatePdcSeriesPoint, but it uses axis 1, the right axis scale and time table 1.
        /// </summary>
        private SeriesPoint CreateDpdcSeriesPoint(PdcMeasurementResult point)
        {
            var resultView = Optimizer.ChartSettings.DataResultView;
            var series = new SeriesPoint(point.Result.Time,
                point.GetResultValue(resultView, 1,
                    Optimizer.ChartSettings.CurrentAxisSettings.YAxisRightResultScale));
            AddTimeToTable(point.Result.Time, 1);
            return series;
        }

        /// <summary>
        /// Both points share X (the view's value for axis 2) and use the frequency as their Tag.
        /// They differ only in Y: the left-axis value for series 0 and the right-axis value for
        /// series 1. index is the frequency's table slot, existing or new.
        /// </summary>
        private Tuple<SeriesPoint, SeriesPoint> CreateFdsSeriesPoint(FdsMeasurementResult point, out int index)
        {
            index = AddFrequencyToTable(point.Result.Frequency);
            var resultView = Optimizer.ChartSettings.DataResultView;
            var series = new SeriesPoint(point.GetResultValue(resultView, 2),
                point.GetResultValue(resultView, 0, Optimizer.ChartSettings.CurrentAxisSettings.YAxisResultScale),
                point.Result.Frequency);
            var seriesRight = new SeriesPoint(point.GetResultValue(resultView, 2),
                point.GetResultValue(resultView, 1,
                    Optimizer.ChartSettings.CurrentAxisSettings.YAxisRightResultScale),
                point.Result.Frequency);

            return new Tuple<SeriesPoint, SeriesPoint>(series, seriesRight);
        }

        /// <summary>
        /// Rebuilds whole series synchronously on the chart's dispatcher and does nothing if
        /// neither family is requested. If Chart or its dispatcher is null, nothing is drawn.
        /// </summary>
        private void AddBatchPointsToChart(bool fdsUpdateRequired, bool pdcUpdateRequired,
            bool handleChartUpdateExternally = false)
        {
            if (!(fdsUpdateRequired || pdcUpdateRequired))
            {
                return;
            }

            Log.Write(() => $"AddBatchPointsToChart: {Trace.TraceName}", "Generic", LogLevel.Info);

            var resultView = Optimizer.ChartSettings.DataResultView;
            Chart?.Dispatcher?.Invoke(() =>
            {
                bool isNyquist = resultView.IsOfTypeNyquist();
                // Everything inside runs within a single chart update bracket, so the series are
                // cleared and refilled before the chart redraws.
                Chart.BeginEndUpdate(() =>
                {
                    if (!isNyquist)
                    {
                        NyquistChartCursor.HideCursor(0);
                    }

                    // When FDS is requested and the view is not PdcIpol, this branch rebuilds
                    // series 0 and 1 and returns, so the PDC series are left unchanged in that
                    // call.
                    if (resultView != ResultView.PdcIpol && fdsUpdateRequired)
                    {
                        // Points are built in descending key order, and each is given a table
                        // index as it goes; the array is complete before either series is cleared.
                        var pointsCollection = Trace.CorrectedValues.FdsValues
                            .OrderByDescending(fds => fds.Key).Select(fds => CreateFdsSeriesPoint(fds.Value, out _))
                            .ToArray();
                        var seriesPoints = pointsCollection.Select(p => p.Item1).ToArray();
                        var seriesPointsRight = pointsCollection.Select(p => p.Item2).ToArray();

                        Optimizer.BeginDataCollecting();
                        // Tags are computed from the collection in its own order, so
                        // CreatePointLineSeriesTag checks the first stored value, not the first
                        // sorted one.
                        CreatePointLineSeriesTag(0,
                            Trace.CorrectedValues.FdsValues.Select(fds => fds.Value).ToList());
                        CreatePointLineSeriesTag(1,
                            Trace.CorrectedValues.FdsValues.Select(fds => fds.Value).ToList());

                        PointSeries[0].ClearData(false);
                        PointSeries[1].ClearData(false);
                        PointSeries[0].InsertData(seriesPoints);
                        PointSeries[1].InsertData(seriesPointsRight);
                        NyquistChartCursor.ShowCursor(markerTestPoint, 0, isNyquist, true);
                        Optimizer.EndDataCollecting();
                        return;
                    }

                    // Reached either in the PdcIpol view or when FDS was not requested.
                    if (!pdcUpdateRequired)
                    {
                        return;
                    }

                    var polarizationPoints = Trace.CorrectedValues.PolarizationValues.Select(p => CreatePdcSeriesPoint(p.Value))
                        .ToArray();
                    var depolarizationPoints = Trace.CorrectedValues.DepolarizationValues
                        .Select(p => CreateDpdcSeriesPoint(p.Value)).ToArray();

                    Optimizer.BeginDataCollecting();
                    PointSeries[2].ClearData(false);
                    PointSeries[3].ClearData(false);
                    PointSeries[2].InsertData(polarizationPoints);
                    PointSeries[3].InsertData(depolarizationPoints);
                    Optimizer.EndDataCollecting();
                }, handleChartUpdateExternally);
            });
        }

        /// <summary>
        /// The point itself is ignored; outside batch mode nothing is recorded, because the live
        /// subscriptions draw the change.
        /// </summary>
        private void SignalFdsBatchPointChanged(FdsMeasurementResult point)
        {
            if (prepareForBatchProcessing)
            {
                fdsBatchUpdateRequired = true;
            }
        }

        private void SignalPdcBatchPointChanged(PdcMeasurementResult point)
        {
            if (prepareForBatchProcessing)
            {
                pdcBatchUpdateRequired = true;
            }
        }

        private void SignalDpdcBatchPointChanged(PdcMeasurementResult point)
        {
            if (prepareForBatchProcessing)
            {
                pdcBatchUpdateRequired = true;
            }
        }

        /// <summary>
        /// Returns the base value of the series' last point: its X outside Nyquist views, otherwise
        /// its Tag as a nullable double, which is null when the Tag holds no double.
        /// </summary>
        private double? LastMeasurementBasePoint(int pointLineSeriesIndex)
        {
            var resultView = Optimizer.ChartSettings.DataResultView;

            var lastPoint = PointSeries[pointLineSeriesIndex].LineSeries.LastOrDefault();
            if (!resultView.IsOfTypeNyquist())
            {
                return lastPoint.X;
            }

            return lastPoint.Tag as double?;
        }

        /// <summary>
        /// Incremental FDS insert from a buffered list. It is skipped in batch mode, for a null or
        /// empty list, and in the PdcIpol view.
        /// </summary>
        private void AddNewFdsPointsToChart(IList<FdsMeasurementResult> points)
        {
            if (prepareForBatchProcessing)
            {
                return;
            }

            var resultView = Optimizer.ChartSettings.DataResultView;

            if (points == null || !points.Any() || resultView == ResultView.PdcIpol)
            {
                return;
            }

            Chart.Dispatcher.Invoke(() =>
            {
                bool isNyquist = resultView.IsOfTypeNyquist();
                bool recalculateCursorPosition = false;
                // Read before any insert, so the comparison below uses the last point already on
                // the chart.
                var currentFrequencyPoint = LastMeasurementBasePoint(0);
                Chart?.BeginUpdate();

                Optimizer.BeginDataCollecting();
                CreatePointLineSeriesTag(0, points);
                CreatePointLineSeriesTag(1, points);
                points.ToList().ForEach(point =>
                {
                    // Example: with markerTestPoint 50, last base point 100 and a new frequency
                    // 10, 50 lies between 10 and 100 (both ends included), so the cursor is placed
                    // again after the inserts.
                    if (currentFrequencyPoint != null &&
                        SimpleMath.IsBetween(markerTestPoint, point.Result.Frequency, currentFrequencyPoint.Value, true, true))
                    {
                        recalculateCursorPosition = true;
                    }

                    Log.Write(() =>
                        $"AddNewFdsPointsToChart: Frequency = {point.Result.Frequency}; Point = ({point.Result.Real}; {point.Result.Imaginary})");
                    // Each point goes in at its frequency's table index; a repeated frequency gets
                    // the index it already had.
                    var seriesPoints = CreateFdsSeriesPoint(point, out int index);

                    PointSeries[0].InsertData(index, seriesPoints.Item1.X, seriesPoints.Item1.Y,
                        seriesPoints.Item1.Tag);
                    PointSeries[1].InsertData(index, seriesPoints.Item2.X, seriesPoints.Item2.Y,
                        seriesPoints.Item2.Tag);
                });
                NyquistChartCursor.ShowCursor(markerTestPoint, 0, isNyquist, recalculateCursorPosition);
                Optimizer.EndDataCollecting();

                Chart?.EndUpdate();
            });
        }

        /// <summary>
        /// Builds the points, and registers their times in table 0, on the calling thread. Only the
        /// insertion into series 2 runs inside the chart update.
        /// </summary>
        private void AddNewPdcPointsToChart(IList<PdcMeasurementResult> points)
        {
            if (prepareForBatchProcessing)
            {
                return;
            }

            if (points == null || !points.Any())
            {
                return;
            }

            var seriesPoints = new List<SeriesPoint>();
            points.ToList().ForEach(p =>
            {
                Log.Write(() => $"AddNewPdcPointsToChart: Time = {p.Result.Time}; Current = {p.Result.Current};");
                seriesPoints.Add(CreatePdcSeriesPoint(p));
            });
            this.Chart.InvokeBeginEndUpdate(() => { PointSeries[2].InsertData(seriesPoints.ToArray()); });
        }

        /// <summary>
        /// Mirror of AddNewPdcPointsToChart for depolarization: it uses time table 1 and series 3.
        /// </summary>
        private void AddNewDpdcPointsToChart(IList<PdcMeasurementResult> points)
        {
            if (prepareForBatchProcessing)
            {
                return;
            }

            if (points == null || !points.Any())
            {
                return;
            }

            var seriesPointsRight = new List<SeriesPoint>();
            points.ToList().ForEach(p =>
            {
                Log.Write(() => $"AddNewDpdcPointsToChart: Time = {p.Result.Time}; Current = {p.Result.Current};");
                seriesPointsRight.Add(CreateDpdcSeriesPoint(p));
            });
            this.Chart.InvokeBeginEndUpdate(() => { PointSeries[3].InsertData(seriesPointsRight.ToArray()); });
        }

        /// <summary>
        /// Updates a single depolarization point in place at the index its time received when it
        /// was added.
        /// </summary>
        private void ReplaceDpdcPointInChart(PdcMeasurementResult point)
        {
            if (prepareForBatchProcessing)
            {
                return;
            }

            if (point == null)
            {
                return;
            }

            // GetIndexForTime returns -1 for a time never added, and that value is passed on to
            // UpdateData unchanged.
            int index = GetIndexForTime(point.Result.Time, 1);
            this.Chart.InvokeBeginEndUpdate(() =>
            {
                var resultView = Optimizer.ChartSettings.DataResultView;
                double time = point.Result.Time;
                double resultValue = point.GetResultValue(resultView, 1,
                    Optimizer.ChartSettings.CurrentAxisSettings.YAxisRightResultScale);
                PointSeries[3].UpdateData(index, time, resultValue);
            });
        }

        /// <summary>
        /// Same as ReplaceDpdcPointInChart, but for polarization: time table 0, the left axis scale
        /// and series 2.
        /// </summary>
        private void ReplacePdcPointInChart(PdcMeasurementResult point)
        {
            if (prepareForBatchProcessing)
            {
                return;
            }

            if (point == null)
            {
                return;
            }

            int index = GetIndexForTime(point.Result.Time, 0);
            this.Chart.InvokeBeginEndUpdate(() =>
            {
                var resultView = Optimizer.ChartSettings.DataResultView;
                double time = point.Result.Time;
                double resultValue = point.GetResultValue(resultView, 0,
                    Optimizer.ChartSettings.CurrentAxisSettings.YAxisResultScale);
                PointSeries[2].UpdateData(index, time, resultValue);
            });
        }

        /// <summary>
        /// Updates existing FDS points in place in series 0 and 1, reusing the index each frequency
        /// received on insertion. It has the same skip conditions as AddNewFdsPointsToChart.
        /// </summary>
        private void ReplaceFdsPointsInChart(IList<FdsMeasurementResult> points)
        {
            if (prepareForBatchProcessing)
            {
                return;
            }

            var resultView = Optimizer.ChartSettings.DataResultView;
            if (points == null || !points.Any() || resultView == ResultView.PdcIpol)
            {
                return;
            }

            this.Chart.InvokeBeginEndUpdate(() =>
            {
                Optimizer.BeginDataCollecting();
                CreatePointLineSeriesTag(0, points);
                CreatePointLineSeriesTag(1, points);
                points.ToList().ForEach(point =>
                {
                    int index = GetIndexForFrequency(point.Result.Frequency);
                    double value = point.GetResultValue(Optimizer.ChartSettings.DataResultView, 0,
                        Optimizer.ChartSettings.CurrentAxisSettings.YAxisResultScale);
                    double valueRight = point.GetResultValue(Optimizer.ChartSettings.DataResultView, 1,
                        Optimizer.ChartSettings.CurrentAxisSettings.YAxisRightResultScale);
                    PointSeries[0].UpdateData(index, point.GetResultValue(resultView, 2), value);
                    PointSeries[1].UpdateData(index, point.GetResultValue(resultView, 2), valueRight);
                });
                Optimizer.EndDataCollecting();
            });
        }

        /// <summary>
        /// Sets a HasValidDataTag on series 0 or 1 from the first result, or clears the Tag when
        /// the list is empty. Callers in this class pass only 0 or 1.
        /// </summary>
        private void CreatePointLineSeriesTag(int index, IList<FdsMeasurementResult> results)
        {
            if (!results.Any())
            {
                PointSeries[index].Tag = null;
                return;
            }

            var point = results.First();
            if (index == 0 || index == 1)
            {
                // The flag is false only when the axis scale is logarithmic, the first result's
                // vacuum capacitance is NaN and the view is BodeEe. Any one condition failing
                // makes it true.
                var hasValidTag = new HasValidDataTag((index == 0
                    ? Optimizer.ChartSettings.CurrentAxisSettings.YAxisResultScale
                    : Optimizer.ChartSettings.CurrentAxisSettings.YAxisRightResultScale) != ResultScale.Logarithmic ||
                                                      !double.IsNaN(point.Result.VacuumCapacitance) ||
                                                      Optimizer.ChartSettings.DataResultView != ResultView.BodeEe);

                PointSeries[index].Tag = hasValidTag;
                return;
            }

            PointSeries[index].Tag = null;
        }

        /// <summary>
        /// Runs when the FDS collection is reset. It clears both FDS series and hides the cursor,
        /// because no frequency points remain for it.
        /// </summary>
        private void ClearFdsPointsInChart()
        {
            this.Chart.InvokeBeginEndUpdate(() =>
            {
                PointSeries[0].ClearData();
                PointSeries[1].ClearData();
                this.NyquistChartCursor.HideCursor(0);
            });
        }

        private void ClearPdcPointsInChart()
        {
            this.Chart.InvokeBeginEndUpdate(() => { PointSeries[2].ClearData(); });
        }

        private void ClearDpdcPointsInChart()
        {
            this.Chart.InvokeBeginEndUpdate(() => { PointSeries[3].ClearData(); });
        }

        /// <summary>
        /// Returns -1 when the frequency was never added; callers pass the result straight to
        /// UpdateData.
        /// </summary>
        private int GetIndexForFrequency(double frequency)
        {
            if (!frequencyToIndexTable.TryGetValue(frequency, out var index))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Example: adding 1000, 100 and 10 gives indices 0, 1 and 2. Adding 1000 again returns 0
        /// without advancing the counter.
        /// </summary>
        private int AddFrequencyToTable(double frequency)
        {
            if (!frequencyToIndexTable.ContainsKey(frequency))
            {
                frequencyToIndexTable[frequency] = indexFrequencyCounter++;
            }

            return frequencyToIndexTable[frequency];
        }

        private int GetIndexForTime(double time, int tableIndex)
        {
            if (!timeToIndexTable[tableIndex].TryGetValue(time, out var index))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// Unlike AddFrequencyToTable, this returns nothing; replacements look the index up later
        /// with GetIndexForTime.
        /// </summary>
        private void AddTimeToTable(double time, int tableIndex)
        {
            if (!timeToIndexTable[tableIndex].ContainsKey(time))
            {
                timeToIndexTable[tableIndex][time] = indexTimeCounter[tableIndex]++;
            }
        }

        #endregion

        #region Reactive Programming

        /// <summary>
        /// Batch-signal subscriptions are made once, here. Live-update subscriptions are also made
        /// again by PerformBatchProcessing.
        /// </summary>
        private void SubscribeForChartProcessing()
        {
            SubscribeForBatchProcessing();
            SubscribeForChartUpdate();
        }

        private void SubscribeForChartUpdate()
        {
            // Added and replaced FDS values are buffered over FdsUpdateDelayTime, so the handlers
            // receive lists and update the chart once per buffer.
            valueChangedSubscribers.Add(Trace.CorrectedValues.FdsValues.ValueAdded
                .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.FdsUpdateDelayTime))
                .Subscribe(AddNewFdsPointsToChart));

            valueChangedSubscribers.Add(Trace.CorrectedValues.FdsValues.ValueReplaced
                .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.FdsUpdateDelayTime))
                .Subscribe(ReplaceFdsPointsInChart));

            valueChangedSubscribers.Add(Trace.CorrectedValues.PolarizationValues.ValueAdded
                .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.PdcUpdateDelayTime))
                .Subscribe(AddNewPdcPointsToChart));

            // Replacements of PDC values are not buffered; each one reaches ReplacePdcPointInChart
            // as a single point.
            valueChangedSubscribers.Add(Trace.CorrectedValues.PolarizationValues.ValueReplaced
                .Subscribe(ReplacePdcPointInChart));

            valueChangedSubscribers.Add(Trace.CorrectedValues.DepolarizationValues.ValueAdded
                .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.PdcUpdateDelayTime))
                .Subscribe(AddNewDpdcPointsToChart));

            valueChangedSubscribers.Add(Trace.CorrectedValues.DepolarizationValues.ValueReplaced
                .Subscribe(ReplaceDpdcPointInChart));
        }

        /// <summary>
        /// Both flags are cleared before subscribing. These subscriptions are unbuffered and only
        /// set flags, so they stay cheap while batch mode is on.
        /// </summary>
        private void SubscribeForBatchProcessing()
        {
            this.fdsBatchUpdateRequired = false;
            this.pdcBatchUpdateRequired = false;

            valueBatchChangedSubscribers.Add(Trace.CorrectedValues.FdsValues.ValueAdded
                .Subscribe(SignalFdsBatchPointChanged));

            valueBatchChangedSubscribers.Add(Trace.CorrectedValues.FdsValues.ValueReplaced
                .Subscribe(SignalFdsBatchPointChanged));

            valueBatchChangedSubscribers.Add(Trace.CorrectedValues.PolarizationValues.ValueAdded
                .Subscribe(SignalPdcBatchPointChanged));

            valueBatchChangedSubscribers.Add(Trace.CorrectedValues.PolarizationValues.ValueReplaced
                .Subscribe(SignalPdcBatchPointChanged));

            valueBatchChangedSubscribers.Add(Trace.CorrectedValues.DepolarizationValues.ValueAdded
                .Subscribe(SignalDpdcBatchPointChanged));

            valueBatchChangedSubscribers.Add(Trace.CorrectedValues.DepolarizationValues.ValueReplaced
                .Subscribe(SignalDpdcBatchPointChanged));
        }

        #endregion
    }
}
