/*
 * Tracks, for every registered chart series, its X and Y values keyed by point index plus the same
 * values kept in sorted order, so the smallest and largest are read cheaply when the axes are
 * fitted to the data. Feeds and deletes change these four dictionaries under one lock, and both
 * always keep their key sets in step. An optimize pass first resets any empty series, then merges
 * the sorted extremes of the chosen series. It rounds that range and only shrinks an axis when the
 * change is larger than a hysteresis share of the current limit. The axis settings are flagged as
 * updating for the whole pass, and a property change is raised once at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using Wintellect.PowerCollections;

namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
	public class ColeColeViewOptimizer : ViewOptimizerBase, IOptimizer
	{
		#region Fields

		/// <summary>
		/// Guards all four value dictionaries; every read or write of them below takes it.
		/// </summary>
		private readonly object valuesLock = new object();

		#endregion

		#region Properties

		public bool IsAutoOptimizeSupported => true;

		/// <summary>
		/// Per-series X values in sorted order, so GetFirst and GetLast give the minimum and
		/// maximum; duplicates are kept.
		/// </summary>
		private Dictionary<PointLineSeriesBase, OrderedBag<double>> SortedXValues { get; } = new Dictionary<PointLineSeriesBase, OrderedBag<double>>();

		private Dictionary<PointLineSeriesBase, OrderedBag<double>> SortedYValues { get; } = new Dictionary<PointLineSeriesBase, OrderedBag<double>>();

		/// <summary>
		/// Per-series X value by point index, used to find the old value to pull out of the sorted
		/// bag when an index is fed again.
		/// </summary>
		private Dictionary<PointLineSeriesBase, Dictionary<int, double>> XValuesList { get; } = new Dictionary<PointLineSeriesBase, Dictionary<int, double>>();

		private Dictionary<PointLineSeriesBase, Dictionary<int, double>> YValuesList { get; } = new Dictionary<PointLineSeriesBase, Dictionary<int, double>>();

		#endregion

		#region Constructors

		public ColeColeViewOptimizer(ISpectanoApp spectanoApp, ChartSettings chartSettings) : base(spectanoApp, chartSettings) { }

		#endregion

		#region Methods

		/// <summary>
		/// Registers the series, or clears them if already known, via the private Initialize.
		/// </summary>
		public void Initialize(IFeedablePointLineSeries[] pointLineSeries)
		{
			this.Initialize(pointLineSeries.ToPointLineSeries());
		}

		/// <summary>
		/// A series counts as optimizable only once it has been registered here.
		/// </summary>
		public bool IsOptimizable(IFeedablePointLineSeries pointLineSeries)
		{
			return SortedXValues.ContainsKey(pointLineSeries.LineSeries);
		}

		public void FeedData(PointLineSeriesBase pointLineSeries, int index, double x, double y)
		{
			// NaN Y values are skipped entirely, so they never reach the sorted bags and cannot
			// become a minimum or maximum.
			if (double.IsNaN(y)) return;

			lock (valuesLock)
			{
				// Unregistered series are ignored; checking one dictionary is enough because all
				// four hold the same keys.
				if (!YValuesList.ContainsKey(pointLineSeries)) return;

				UpdateValue(index, x, XValuesList[pointLineSeries], SortedXValues[pointLineSeries]);
				UpdateValue(index, y, YValuesList[pointLineSeries], SortedYValues[pointLineSeries]);
			}
		}

		public void FeedData(PointLineSeriesBase pointLineSeries, SeriesPoint[] seriesPoints)
		{
			lock (valuesLock)
			{
				if (!YValuesList.ContainsKey(pointLineSeries)) return;

				// Positions in this array are used as keys, starting at 0, and a NaN point still
				// uses up its index.
				var index = 0;
				foreach (var point in seriesPoints)
				{
					if (double.IsNaN(point.Y)) { index++; continue; }
					UpdateValue(index, point.X, XValuesList[pointLineSeries], SortedXValues[pointLineSeries]);
					UpdateValue(index, point.Y, YValuesList[pointLineSeries], SortedYValues[pointLineSeries]);
					index++;
				}
			}
		}

		public void DeletePointLineSeries(PointLineSeriesBase[] pointLineSeries)
		{
			lock (valuesLock)
			{
				foreach (var series in pointLineSeries)
				{
					// Removing from all four dictionaries together keeps their keys in step for
					// the lookups in FeedData.
					if (!YValuesList.ContainsKey(series)) continue;

					YValuesList.Remove(series);
					XValuesList.Remove(series);
					SortedXValues.Remove(series);
					SortedYValues.Remove(series);
				}
			}

			// When auto optimization is on, the axes are fitted again without the removed series.
			if (IsAutoOptimizeActive) Optimize(OptimizeDirection.Auto, null, true);
		}

		public bool IsOptimizingXAxis(OptimizeDirection optimizeDirection) => true;

		#endregion

		#region Virtual Methods

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Inner collections are cleared before the outer dictionaries are emptied.
				XValuesList.ToList().ForEach(v => v.Value.Clear());
				XValuesList.Clear();
				YValuesList.ToList().ForEach(v => v.Value.Clear());
				YValuesList.Clear();
				SortedXValues.ToList().ForEach(v => v.Value.Clear());
				SortedXValues.Clear();
				SortedYValues.ToList().ForEach(v => v.Value.Clear());
				SortedYValues.Clear();
			}

			base.Dispose(disposing);
		}

		protected override void PerformOptimize(OptimizeDirection optimizeDirection, IEnumerable<PointLineSeriesBase> pointLineSeries)
		{
			optimizeDirection = this.ConvertOptimizeDirection(optimizeDirection);
			// With no series given, all visible registered series are used.
			var lineSeries = pointLineSeries == null ? XValuesList.Keys.Where(k => k.Visible).ToArray() : pointLineSeries.ToArray();
			// Lazy query: it is evaluated inside the lock by ToArray, so series that are empty at
			// that moment get their stored values reset.
			var series = lineSeries.Where(t => t.PointCount == 0);

			lock (ChartSettings.CurrentAxisSettings.ChangeLock)
			{
				ChartSettings.CurrentAxisSettings.IsUpdating = true;
				this.Initialize(series.ToArray());

				// Any direction other than X, Y or XAndY, after conversion, changes no axis.
				switch (optimizeDirection)
				{
					case OptimizeDirection.X:
						this.OptimizeX(lineSeries);
						break;
					case OptimizeDirection.Y:
						this.OptimizeY(lineSeries);
						break;
					case OptimizeDirection.XAndY:
						this.OptimizeX(lineSeries);
						this.OptimizeY(lineSeries);
						break;
				}

				ChartSettings.CurrentAxisSettings.IsUpdating = false;
				ChartSettings.CurrentAxisSettings.OnPropertyChanged(string.Empty);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Replaces the value stored for an index: for example, if index 3 held 5.0 and 7.0
		/// arrives, one 5.0 is removed from the bag, 7.0 is added and index 3 maps to 7.0, so
		/// re-fed indexes leave no stale extremes.
		/// </summary>
		private static void UpdateValue(int index, double value, IDictionary<int, double> valuesList, ICollection<double> sortedList)
		{
			if (valuesList.ContainsKey(index)) sortedList.Remove(valuesList[index]);
			sortedList.Add(value);
			valuesList[index] = value;
		}

		private void GetMinMaxValues(PointLineSeriesBase[] pointLineSeries, IDictionary<PointLineSeriesBase, OrderedBag<double>> sortedValues, out double min, out double max)
		{
			// Starting at the opposite extremes means min stays above max when no series has
			// values, which callers use to detect empty data.
			min = double.MaxValue;
			max = double.MinValue;

			lock (valuesLock)
			{
				foreach (var series in pointLineSeries)
				{
					if (!sortedValues.ContainsKey(series)) continue;

					var values = sortedValues[series];
					if (!values.Any()) continue;

					var lowest = values.GetFirst();
					var highest = values.GetLast();
					if (lowest < min) min = lowest;
					if (highest > max) max = highest;
				}
			}
		}

		private void OptimizeX(PointLineSeriesBase[] pointLineSeries)
		{
			this.GetMinMaxValues(pointLineSeries, this.SortedXValues, out var xMin, out var xMax);
			// No values found (min still above max), so the axis is left unchanged.
			if (xMin > xMax) return;

			var optRange = new Range { Xmin = xMin, Xmax = xMax }.Round(RoundMode.Linear);
			xMin = optRange.Xmin ?? xMin;
			xMax = optRange.Xmax ?? xMax;

			// Current axis limits are taken for the last series in the array.
			var (minX, maxX) = GetXAxisMinMax(pointLineSeries.LastOrDefault());

			// Shrink hysteresis: a tighter minimum is ignored while the gap is below |minX| times
			// the factor; with minX = 10 and xMin = 10.5 the axis stays at 10 when 0.5 < 10 ×
			// factor. Growing is never held back.
			if (xMin > minX && Math.Abs(xMin - minX) < Math.Abs(minX) * CommonDefinitions.OptimizerShrinkHysteresis) xMin = minX;
			if (xMax < maxX && Math.Abs(xMax - maxX) < Math.Abs(maxX) * CommonDefinitions.OptimizerShrinkHysteresis) xMax = maxX;
			// Skips the axis update when nothing would change.
			if (xMin.Equals(minX) && xMax.Equals(maxX)) return;

			this.SetXAxis(xMin, xMax);
		}

		private void OptimizeY(PointLineSeriesBase[] pointLineSeries)
		{
			this.GetMinMaxValues(pointLineSeries, this.SortedYValues, out var yMin, out var yMax);
			if (yMin > yMax) return;

			var optRange = new Range { Ymin = yMin, Ymax = yMax }.Round(RoundMode.Linear);
			yMin = optRange.Ymin ?? yMin;
			yMax = optRange.Ymax ?? yMax;

			var (minY, maxY) = GetYAxisMinMax(pointLineSeries.LastOrDefault());

			if (yMin > minY && Math.Abs(yMin - minY) < Math.Abs(minY) * CommonDefinitions.OptimizerShrinkHysteresis) yMin = minY;
			if (yMax < maxY && Math.Abs(yMax - maxY) < Math.Abs(maxY) * CommonDefinitions.OptimizerShrinkHysteresis) yMax = maxY;
			if (yMin.Equals(minY) && yMax.Equals(maxY)) return;

			// The flag passed says whether the last series uses a Y axis with an index above 0.
			this.SetYAxis(yMin, yMax, GetYAxisIndex(pointLineSeries.LastOrDefault()) > 0);
		}

		/// <summary>
		/// Registers new series with empty collections in all four dictionaries, or clears the
		/// collections of series already registered; null or empty input does nothing.
		/// </summary>
		private void Initialize(PointLineSeriesBase[] pointLineSeries)
		{
			if (pointLineSeries == null || !pointLineSeries.Any()) return;

			lock (valuesLock)
			{
				foreach (var series in pointLineSeries)
				{
					if (this.SortedXValues.ContainsKey(series))
					{
						this.SortedXValues[series].Clear();
						this.SortedYValues[series].Clear();
						this.XValuesList[series].Clear();
						this.YValuesList[series].Clear();

					}
					else
					{
						this.SortedXValues.Add(series, new OrderedBag<double>());
						this.SortedYValues.Add(series, new OrderedBag<double>());
						this.XValuesList.Add(series, new Dictionary<int, double>());
						this.YValuesList.Add(series, new Dictionary<int, double>());
					}
				}
			}
		}

		#endregion
	}
}
