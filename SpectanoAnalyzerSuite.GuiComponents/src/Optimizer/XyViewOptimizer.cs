/*
 * Caches the Y values fed into each registered chart series, keyed by X, and uses them to fit the
 * X and Y axes of an XY chart. Each series gets two cache pairs, each a dictionary of X to Y plus
 * an ordered bag of the same Y values. The raw pair stores every fed point, including NaN; the
 * other pair stores only non-NaN points. A series must be registered through Initialize before
 * FeedData stores anything for it. The PerformOptimize override may set X from chart-setting
 * defaults, then fits each Y axis to its visible series with rounding and shrink hysteresis, while
 * HasNegativeValues checks raw minimums on logarithmic axes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arction.Wpf.Charting.Axes;
using Arction.Wpf.Charting.Views.ViewXY;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting;
using SolbeLor.Tools.Common.EventManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using Wintellect.PowerCollections;

namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
    /// <summary>
    /// Optimizer for XY views; all cache access outside Dispose goes through valuesLock.
    /// </summary>
    public class XyViewOptimizer : ViewOptimizerBase, IOptimizer, IDisposable, ICheckForNegativeValues
    {
        /// <summary>
        /// Raised by PerformCheckForNegativeValues, carrying the value HasNegativeValues had at
        /// that moment.
        /// </summary>
        public GlobalEvent<EventArgs<bool>> NegativeValuesChecked { get; }

        public XyViewOptimizer(ISpectanoApp spectanoApp, ChartSettings chartSettings) : base(spectanoApp, chartSettings)
        {
            NegativeValuesChecked = new GlobalEvent<EventArgs<bool>>(this, nameof(NegativeValuesChecked));
        }

        /// <summary>
        /// Always true, so in HysteresisDelta only IsAutoOptimizeActive decides whether hysteresis
        /// applies.
        /// </summary>
        public bool IsAutoOptimizeSupported => true;

        /// <summary>
        /// Guards all four cache dictionaries; taken by FeedData, DeletePointLineSeries,
        /// Initialize, OptimizeY and HasNegativeValues.
        /// </summary>
        private readonly object valuesLock = new object();

        /// <summary>
        /// Per series, the latest non-NaN Y at each X; having a key here is what FeedData and
        /// DeletePointLineSeries treat as registered.
        /// </summary>
        private Dictionary<PointLineSeriesBase, Dictionary<double, double>> ValuesList { get; } =
            new Dictionary<PointLineSeriesBase, Dictionary<double, double>>();

        /// <summary>
        /// The same Y values as ValuesList, sorted and with duplicates, so index 0 and the last
        /// index give the full-range minimum and maximum.
        /// </summary>
        private Dictionary<PointLineSeriesBase, OrderedBag<double>> SortedValues { get; } =
            new Dictionary<PointLineSeriesBase, OrderedBag<double>>();

        /// <summary>
        /// Per series, the latest Y at each X including NaN values.
        /// </summary>
        private Dictionary<PointLineSeriesBase, Dictionary<double, double>> RawValuesList { get; } =
            new Dictionary<PointLineSeriesBase, Dictionary<double, double>>();

        /// <summary>
        /// Sorted raw Y values; under the default double comparison NaN sorts before every number,
        /// so the first element also reveals NaN.
        /// </summary>
        private Dictionary<PointLineSeriesBase, OrderedBag<double>> SortedRawValues { get; } =
            new Dictionary<PointLineSeriesBase, OrderedBag<double>>();

        /// <summary>
        /// Only visible series with points on a logarithmic Y axis are tested; a series whose tag
        /// is a HasValidDataTag with value false is skipped. An empty raw bag yields 0 from
        /// FirstOrDefault and so counts as non-positive. Example: raw Ys {-3, 5} give first value
        /// -3, so the result is true.
        /// </summary>
        public bool HasNegativeValues
        {
            get
            {
                lock (valuesLock)
                {
                    return ValuesList.Keys
                        .Where(k => k.Visible && k.PointCount > 0 && IsLogarithmic(k))
                        .ToArray()
                        .Where(l =>
                        {
                            if (!(l.Tag is HasValidDataTag tag) || tag.Value == true)
                            {
                                double firstValue = SortedRawValues[l].FirstOrDefault();
                                return firstValue <= 0 || double.IsNaN(firstValue);
                            }
                            return false;
                        }).Any();
                }
            }
        }

        /// <summary>
        /// Runs the check through the base's ApplyPluginAction, which receives the method that
        /// computes the flag and raises the event.
        /// </summary>
        public void CheckForNegativeValues()
        {
            ApplyPluginAction(PerformCheckForNegativeValues);
        }

        /// <summary>
        /// Converts to the underlying line series and registers them, clearing any caches they
        /// already had.
        /// </summary>
        public void Initialize(IFeedablePointLineSeries[] pointLineSeries)
        {
            Initialize(pointLineSeries.ToPointLineSeries());
        }

        /// <summary>
        /// True once Initialize has registered the series; this read is not under valuesLock.
        /// </summary>
        public bool IsOptimizable(IFeedablePointLineSeries pointLineSeries)
        {
            return SortedValues.ContainsKey(pointLineSeries.LineSeries);
        }

        /// <summary>
        /// Points for unregistered series are dropped. The raw cache always takes the point; the
        /// value cache skips NaN, so a NaN fed at an X that already held a number leaves that
        /// number in ValuesList.
        /// </summary>
        public void FeedData(PointLineSeriesBase pointLineSeries, int index, double x, double y)
        {
            lock (valuesLock)
            {
                if (!ValuesList.ContainsKey(pointLineSeries))
                {
                    return;
                }

                var point = new SeriesPoint(x, y);
                AddRawValuePoint(pointLineSeries, point);

                if (!double.IsNaN(y))
                {
                    AddValuePoint(pointLineSeries, point);
                }
            }
        }

        /// <summary>
        /// Same rules as the single-point overload, with one lock held for the whole array.
        /// </summary>
        public void FeedData(PointLineSeriesBase pointLineSeries, SeriesPoint[] seriesPoints)
        {
            lock (valuesLock)
            {
                if (!ValuesList.ContainsKey(pointLineSeries))
                {
                    return;
                }

                foreach (var point in seriesPoints)
                {
                    AddRawValuePoint(pointLineSeries, point);
                    if (double.IsNaN(point.Y) == false)
                    {
                        AddValuePoint(pointLineSeries, point);
                    }
                }
            }
        }

        /// <summary>
        /// Series that were never registered are skipped; all four caches of a known series go
        /// together so they stay in step.
        /// </summary>
        public void DeletePointLineSeries(PointLineSeriesBase[] pointLineSeries)
        {
            lock (valuesLock)
            {
                foreach (PointLineSeriesBase t in pointLineSeries)
                {
                    if (ValuesList.ContainsKey(t))
                    {
                        ValuesList.Remove(t);
                        SortedValues.Remove(t);
                        RawValuesList.Remove(t);
                        SortedRawValues.Remove(t);
                    }
                }
            }

            // Runs after the lock is released; with auto-optimize active the remaining series are
            // fitted again, passing no series list.
            if (IsAutoOptimizeActive)
            {
                Optimize(OptimizeDirection.Auto, null, true);
            }
        }

        /// <summary>
        /// True when the base conversion of the direction yields X or XAndY.
        /// </summary>
        public bool IsOptimizingXAxis(OptimizeDirection optimizeDirection)
        {
            OptimizeDirection computedDirection = ConvertOptimizeDirection(optimizeDirection);
            return computedDirection == OptimizeDirection.X || computedDirection == OptimizeDirection.XAndY;
        }

        /// <summary>
        /// Clears inner collections before their dictionaries; valuesLock is not taken here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ValuesList.ToList().ForEach(v => v.Value.Clear());
                ValuesList.Clear();
                SortedValues.ToList().ForEach(v => v.Value.Clear());
                SortedValues.Clear();
                RawValuesList.ToList().ForEach(v => v.Value.Clear());
                RawValuesList.Clear();
                SortedRawValues.ToList().ForEach(v => v.Value.Clear());
                SortedRawValues.Clear();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A null list means every visible registered series; an empty selection ends here. After
        /// the direction is resolved, series with no points get their caches reset. Y alone fits Y
        /// to the current X range; XAndY sets X first and then fits Y over all cached values. Any
        /// other direction only re-initializes empty series.
        /// </summary>
        protected override void PerformOptimize(OptimizeDirection optimizeDirection,
            IEnumerable<PointLineSeriesBase> pointLineSeries)
        {
            var lineSeries = pointLineSeries == null
                ? ValuesList.Keys.Where(k => k.Visible).ToArray()
                : pointLineSeries.ToArray();
            if (lineSeries.Any() == false)
            {
                return;
            }

            optimizeDirection = ConvertOptimizeDirection(optimizeDirection, lineSeries);
            // Lazily evaluated; ToArray materializes it inside the ChangeLock below.
            var uninitialized = lineSeries.Where(t => t.PointCount == 0);

            // Holds the axis settings' ChangeLock across the cache reset and every axis read and
            // write that follows.
            lock (ChartSettings.CurrentAxisSettings.ChangeLock)
            {
                Initialize(uninitialized.ToArray());

                if (optimizeDirection == OptimizeDirection.Y)
                {
                    OptimizeY(lineSeries, true);
                }
                else if (optimizeDirection == OptimizeDirection.XAndY)
                {
                    OptimizeX(lineSeries);
                    OptimizeY(lineSeries, false);
                }
            }
        }

        /// <summary>
        /// Uses AssignYAxisIndex directly, while the other Y helpers go through GetYAxisIndex.
        /// </summary>
        private static bool IsYAxisLinear(SeriesBaseXY pointLineSeries)
        {
            ViewXY ownerView = pointLineSeries.OwnerView;
            int yAxisIndex = pointLineSeries.AssignYAxisIndex;
            AxisY yAxis = ownerView.YAxes[yAxisIndex];

            return yAxis.ScaleType == ScaleType.Linear;
        }

        /// <summary>
        /// Any index above 0 counts as the right axis when calling SetYAxis.
        /// </summary>
        private static bool IsRightAxis(SeriesBaseXY pointLineSeries)
        {
            return GetYAxisIndex(pointLineSeries) > 0;
        }

        private static double GetYAxisMinimum(SeriesBaseXY pointLineSeries)
        {
            return pointLineSeries.OwnerView.YAxes[GetYAxisIndex(pointLineSeries)].Minimum;
        }

        private static double GetYAxisMaximum(SeriesBaseXY pointLineSeries)
        {
            return pointLineSeries.OwnerView.YAxes[GetYAxisIndex(pointLineSeries)].Maximum;
        }

        /// <summary>
        /// Top and bottom are the axis maximum and minimum; the grow and shrink checks are written
        /// in those terms.
        /// </summary>
        private static double GetYAxisTop(SeriesBaseXY pointLineSeries)
        {
            return GetYAxisMaximum(pointLineSeries);
        }

        private static double GetYAxisBottom(SeriesBaseXY pointLineSeries)
        {
            return GetYAxisMinimum(pointLineSeries);
        }

        /// <summary>
        /// When an X already has a value, one copy of the old Y is removed from the bag before the
        /// new one is added, so the bag mirrors the dictionary. Example: X=10 held 4 and now gets
        /// 7, so the bag loses one 4 and gains a 7.
        /// </summary>
        private void AddValuePoint(PointLineSeriesBase pointLineSeries, SeriesPoint point)
        {
            Dictionary<double, double> values = ValuesList[pointLineSeries];
            OrderedBag<double> sortedValues = SortedValues[pointLineSeries];

            if (values.ContainsKey(point.X))
            {
                sortedValues.Remove(values[point.X]);
            }

            sortedValues.Add(point.Y);
            values[point.X] = point.Y;
        }

        /// <summary>
        /// Same replacement rule as AddValuePoint, applied to the raw caches.
        /// </summary>
        private void AddRawValuePoint(PointLineSeriesBase pointLineSeries, SeriesPoint point)
        {
            Dictionary<double, double> values = RawValuesList[pointLineSeries];
            OrderedBag<double> sortedValues = SortedRawValues[pointLineSeries];

            if (values.ContainsKey(point.X))
            {
                sortedValues.Remove(values[point.X]);
            }

            sortedValues.Add(point.Y);
            values[point.X] = point.Y;
        }

        /// <summary>
        /// Index 0 follows the left result scale; every other index follows the right one.
        /// </summary>
        private bool IsLogarithmic(SeriesBaseXY lineSeries)
        {
            if (lineSeries.AssignYAxisIndex == 0)
            {
                return ChartSettings.CurrentAxisSettings.YAxisResultScale == ResultScale.Logarithmic;
            }
            else
            {
                return ChartSettings.CurrentAxisSettings.YAxisRightResultScale == ResultScale.Logarithmic;
            }
        }

        /// <summary>
        /// Only the first visible series supplies the current X range. If chart settings give no
        /// default minimum or maximum, the axis is left unchanged.
        /// </summary>
        private void OptimizeX(PointLineSeriesBase[] pointLineSeries)
        {
            if (pointLineSeries == null || !pointLineSeries.Any())
            {
                return;
            }

            PointLineSeriesBase lineSeries = pointLineSeries.Where(t => t.Visible).ToArray().FirstOrDefault();
            if (lineSeries == null)
            {
                return;
            }

            var defaultValue = ChartSettings.GetDefaultX(ChartSettings.CurrentAxisSettings, ChartSettings.DataResultView);
            if (!defaultValue.Item1.HasValue || !defaultValue.Item2.HasValue)
            {
                return;
            }

            double defaultXMinimum = defaultValue.Item1.Value;
            double defaultXMaximum = defaultValue.Item2.Value;
            // For time-based views the maximum becomes the largest X among the series' last
            // points; if that is not above the minimum, the default sweep maximum is used, or 0
            // when it has none.
            if (ChartSettings.DataResultView.IsTimeBasedType())
            {
                defaultXMaximum = pointLineSeries.Max(pls => pls.LastOrDefault().X);
                if (defaultXMaximum <= defaultXMinimum)
                {
                    defaultXMaximum = ChartSettings.GetDefaultSweepSettings(ChartSettings.DataResultView).Item2.GetValueOrDefault();
                }
            }

            Tuple<double, double> currentXMinMax = GetXAxisMinMax(lineSeries);
            double currentXMinimum = currentXMinMax.Item1;
            // Shrinking the minimum is suppressed when the change is under the hysteresis fraction
            // of the current minimum. Example: with a factor of 0.1, current 100 and default 105,
            // the difference 5 is below 10, so the minimum stays 100. Widening is never held back.
            if (defaultXMinimum > currentXMinimum &&
                Math.Abs(defaultXMinimum - currentXMinimum) < Math.Abs(currentXMinimum) * CommonDefinitions.OptimizerShrinkHysteresis)
            {
                defaultXMinimum = currentXMinimum;
            }

            double currentXMaximum = currentXMinMax.Item2;
            // Mirror rule for the maximum: a small inward move keeps the current maximum.
            if (defaultXMaximum < currentXMaximum &&
                Math.Abs(defaultXMaximum - currentXMaximum) < Math.Abs(currentXMaximum) * CommonDefinitions.OptimizerShrinkHysteresis)
            {
                defaultXMaximum = currentXMaximum;
            }

            SetXAxis(defaultXMinimum, defaultXMaximum);
        }

        /// <summary>
        /// Uses the ends of the sorted bag. An unknown or empty series yields {MaxValue, MinValue},
        /// which fails the min &lt;= max test in CheckForYChanges and adds nothing.
        /// </summary>
        private double[] GetFullRange(PointLineSeriesBase lineSeries)
        {
            double min = double.MaxValue;
            double max = double.MinValue;

            if (SortedValues.ContainsKey(lineSeries) && SortedValues[lineSeries].Count > 0)
            {
                OrderedBag<double> values = SortedValues[lineSeries];
                min = SortedValues[lineSeries][0];
                max = SortedValues[lineSeries][values.Count - 1];
            }

            return new[] { min, max };
        }

        /// <summary>
        /// Uses only the Y bounds of points inside the current X range. When no point falls inside,
        /// an empty array is returned and CheckForYChanges skips the series. Unknown or empty
        /// series still yield {MaxValue, MinValue}.
        /// </summary>
        private double[] GetZoomedRange(PointLineSeriesBase lineSeries)
        {
            double min = double.MaxValue;
            double max = double.MinValue;

            if (ValuesList.ContainsKey(lineSeries) && ValuesList[lineSeries].Any())
            {
                (double lowerBorderNotTouched, double upperBorderNotTouched, double lowerBorderTouched,
                    double upperBorderTouched) = PrepareZoomedRange(lineSeries);

                min = lowerBorderTouched;
                max = upperBorderTouched;
                if (min.Equals(double.MaxValue) || max.Equals(double.MinValue))
                {
                    return Array.Empty<double>();
                }
            }

            return new[] { min, max };
        }

        /// <summary>
        /// Makes a single pass over the X→Y cache. It finds the Y bounds of points whose X lies
        /// within the axis range inclusively, plus the nearest keys just outside each edge.
        /// Example: keys 1, 2, 5, 9 with axis 3..8 give outside keys 2 and 9, and both Y bounds
        /// come from X=5. Outside edges stay MaxValue/MinValue when no key lies beyond them.
        /// </summary>
        private (double lowerBorderNotTouched, double upperBorderNotTouched, double lowerBorder, double upperBorder)
            PrepareZoomedRange(PointLineSeriesBase lineSeries)
        {
            double minBorder = double.MaxValue;
            double maxBorder = double.MinValue;

            Tuple<double, double> xMinMax = GetXAxisMinMax(lineSeries);
            double currentXMinimum = xMinMax.Item1;
            double currentXMaximum = xMinMax.Item2;

            double currentXMinimumApprox = double.MaxValue;
            double currentXMaximumApprox = double.MinValue;
            foreach (var entry in ValuesList[lineSeries])
            {
                if (entry.Key < currentXMinimum && Math.Abs(currentXMinimumApprox - currentXMinimum) > Math.Abs(entry.Key - currentXMinimum))
                {
                    currentXMinimumApprox = entry.Key;
                }

                if (entry.Key > currentXMaximum && Math.Abs(currentXMaximumApprox - currentXMaximum) > Math.Abs(entry.Key - currentXMaximum))
                {
                    currentXMaximumApprox = entry.Key;
                }

                if (entry.Key >= currentXMinimum && entry.Key <= currentXMaximum)
                {
                    if (entry.Value < minBorder)
                    {
                        minBorder = entry.Value;
                    }

                    if (entry.Value > maxBorder)
                    {
                        maxBorder = entry.Value;
                    }
                }
            }

            return (currentXMinimumApprox, currentXMaximumApprox, minBorder, maxBorder);
        }

        /// <summary>
        /// If any passed series is unregistered, no Y axis is changed at all; this also keeps the
        /// ValuesList lookups below from missing.
        /// </summary>
        private void OptimizeY(PointLineSeriesBase[] pointLineSeries, bool currentXRange)
        {
            lock (valuesLock)
            {
                if (pointLineSeries.ToList().TrueForAll(IsInitialized) == false)
                {
                    return;
                }

                CheckForYChanges(pointLineSeries, (currentXRange ? (Func<PointLineSeriesBase, double[]>)GetZoomedRange : GetFullRange));
            }
        }

        /// <summary>
        /// Visible series are grouped by Y axis index. Each group collects candidate borders and
        /// sets its axis to the lowest minimum and highest maximum. A group with no candidates
        /// keeps its axis, and the first series decides left or right.
        /// </summary>
        private void CheckForYChanges(PointLineSeriesBase[] pointLineSeries, Func<PointLineSeriesBase, double[]> minMaxCalc)
        {
            pointLineSeries.Where(t => t.Visible).GroupBy(GetYAxisIndex).ToList().ForEach(lineSeriesByAxis =>
            {
                var maxBorders = new List<double>();
                var minBorders = new List<double>();
                lineSeriesByAxis.ToList().ForEach(t => CheckForYChanges(t, minMaxCalc, maxBorders, minBorders));
                if (maxBorders.Any() && minBorders.Any())
                {
                    SetYAxis(minBorders.Min(), maxBorders.Max(), IsRightAxis(lineSeriesByAxis.FirstOrDefault()));
                }
            });
        }

        /// <summary>
        /// Growth and shrink may both add borders. If neither applies, the current axis bounds are
        /// added, so this series holds the axis steady while others in the group can still widen
        /// it.
        /// </summary>
        private void CheckForYChanges(PointLineSeriesBase pointLineSeries, Func<PointLineSeriesBase, double[]> minMaxCalc, ICollection<double> maxBorders, ICollection<double> minBorders)
        {
            double[] minMaxValues = minMaxCalc(pointLineSeries);
            if (minMaxValues == null || !minMaxValues.Any())
            {
                return;
            }

            if (ValuesList[pointLineSeries].Count > 0 && minMaxValues[0] <= minMaxValues[1])
            {
                bool isShrinkOrGrow = false;
                if (CheckForGrowing(pointLineSeries, minMaxValues, out double min, out double max))
                {
                    isShrinkOrGrow = true;
                    maxBorders.Add(max);
                    minBorders.Add(min);
                }

                if (CheckForShrinking(pointLineSeries, minMaxValues, out min, out max))
                {
                    isShrinkOrGrow = true;
                    maxBorders.Add(max);
                    minBorders.Add(min);
                }

                if (!isShrinkOrGrow)
                {
                    maxBorders.Add(GetYAxisTop(pointLineSeries));
                    minBorders.Add(GetYAxisBottom(pointLineSeries));
                }
            }
        }

        /// <summary>
        /// Grows when the rounded data range passes either axis edge. Example: axis 0..100 and
        /// rounded data 0..120 means max &gt; top, so it grows.
        /// </summary>
        private bool CheckForGrowing(SeriesBaseXY pointLineSeries, double[] minMaxValues, out double min, out double max)
        {
            if (!CalculateMinMax(pointLineSeries, minMaxValues, out min, out max, out double top, out double bottom))
            {
                return false;
            }

            return max > top || min < bottom;
        }

        /// <summary>
        /// Shrinks when the rounded range sits inside either edge by more than the hysteresis.
        /// Example: axis 0..100 with delta 10 and data 0..85 gives 85 + 10 &lt; 100, so it shrinks;
        /// with data 0..95 it does not.
        /// </summary>
        private bool CheckForShrinking(SeriesBaseXY pointLineSeries, double[] minMaxValues, out double min, out double max)
        {
            if (!CalculateMinMax(pointLineSeries, minMaxValues, out min, out max, out double top, out double bottom))
            {
                return false;
            }

            double hysteresis = HysteresisDelta(pointLineSeries);
            return (min - hysteresis > bottom || max + hysteresis < top);
        }

        /// <summary>
        /// Top and bottom are always filled from the axis. Min and max stay 0 and false is returned
        /// unless exactly two values are given. Rounding uses linear or logarithmic mode to match
        /// the axis, and a null rounded bound falls back to the unrounded value.
        /// </summary>
        private bool CalculateMinMax(SeriesBaseXY pointLineSeries, double[] minMaxValues, out double min, out double max,
            out double top, out double bottom)
        {
            min = max = 0;
            top = GetYAxisTop(pointLineSeries);
            bottom = GetYAxisBottom(pointLineSeries);
            if (minMaxValues?.Length != 2)
            {
                return false;
            }

            min = minMaxValues[0];
            max = minMaxValues[1];
            RoundMode roundMode = IsYAxisLinear(pointLineSeries) ? RoundMode.Linear : RoundMode.Logarithmic;
            Range rounded = new Range { Ymin = min, Ymax = max }.Round(roundMode);
            min = rounded.Ymin ?? min;
            max = rounded.Ymax ?? max;

            return true;
        }

        /// <summary>
        /// Returns zero when auto-optimize is inactive, so a manual optimize shrinks to any tighter
        /// range. Otherwise it is the hysteresis fraction of the current axis span, taken as an
        /// absolute value.
        /// </summary>
        private double HysteresisDelta(SeriesBaseXY trace)
        {
            if (IsAutoOptimizeActive == false || IsAutoOptimizeSupported == false)
            {
                return 0;
            }

            var top = GetYAxisTop(trace);
            var bottom = GetYAxisBottom(trace);
            return Math.Abs((top - bottom) * CommonDefinitions.OptimizerShrinkHysteresis);
        }

        /// <summary>
        /// Checks both the value dictionary and the sorted bag; the raw caches are not consulted.
        /// </summary>
        private bool IsInitialized(PointLineSeriesBase pointLienSeries)
        {
            return ValuesList.ContainsKey(pointLienSeries) && SortedValues.ContainsKey(pointLienSeries);
        }

        /// <summary>
        /// Registering an already known series clears its caches rather than replacing them. Each
        /// of the two cache pairs is created together, keeping dictionary and bag in step.
        /// </summary>
        private void Initialize(PointLineSeriesBase[] pointLineSeries)
        {
            if (pointLineSeries == null || !pointLineSeries.Any())
            {
                return;
            }

            lock (valuesLock)
            {
                foreach (PointLineSeriesBase lineSeries in pointLineSeries)
                {
                    if (SortedValues.ContainsKey(lineSeries))
                    {
                        SortedValues[lineSeries].Clear();
                        ValuesList[lineSeries].Clear();
                    }
                    else
                    {
                        SortedValues.Add(lineSeries, new OrderedBag<double>());
                        ValuesList.Add(lineSeries, new Dictionary<double, double>());
                    }

                    if (SortedRawValues.ContainsKey(lineSeries))
                    {
                        SortedRawValues[lineSeries].Clear();
                        RawValuesList[lineSeries].Clear();
                    }
                    else
                    {
                        SortedRawValues.Add(lineSeries, new OrderedBag<double>());
                        RawValuesList.Add(lineSeries, new Dictionary<double, double>());
                    }
                }
            }
        }

        /// <summary>
        /// Reads the X range of the first series. When chart settings report the X axis as zoomed,
        /// XAndY becomes Y, so X is left alone and Y is fitted to the visible X range.
        /// </summary>
        private OptimizeDirection ConvertOptimizeDirection(OptimizeDirection optimizeDirection, PointLineSeriesBase[] lineSeries)
        {
            optimizeDirection = ConvertOptimizeDirection(optimizeDirection);
            Tuple<double, double> xMinMax = GetXAxisMinMax(lineSeries.FirstOrDefault());
            bool? isZoomed = ChartSettings?.IsXAxisZoomed(ChartSettings.CurrentAxisSettings, xMinMax.Item1, xMinMax.Item2, ChartSettings.DataResultView);
            if (isZoomed == true && optimizeDirection == OptimizeDirection.XAndY)
            {
                optimizeDirection = OptimizeDirection.Y;
            }

            return optimizeDirection;
        }

        /// <summary>
        /// Reads the flag under valuesLock first, then raises the event outside it.
        /// </summary>
        private void PerformCheckForNegativeValues()
        {
            bool hasNegativeValues = HasNegativeValues;
            NegativeValuesChecked?.Raise(this, new EventArgs<bool>(hasNegativeValues));
        }
    }
}
