/*
 * Batches LightningChart changes between BeginUpdate and EndUpdate, optionally on the chart's
 * dispatcher thread, and handles FreeformPointLineSeries and PointLineSeries through their shared
 * base. Each series helper switches on the runtime type, forwards to the matching concrete member,
 * and throws NotSupportedException with the type name for any other subclass. The Invoke variants
 * wrap the plain helpers in Dispatcher.Invoke, so the batched work runs synchronously on the
 * chart's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting.Views.ViewXY;
using SolbeLor.Spectano.Common;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
	/// <summary>
	/// Extension methods for chart related types
	/// </summary>
	public static class ChartExtensions
	{
		public static void RunUpdate(this LightningChartUltimate chart, Action action)
		{
			// EndUpdate sits in finally so that an exception from the action still closes the
			// batch; without it the chart would stay suspended.
			try
			{
				chart.BeginUpdate();
				action.Invoke();
			}
			finally
			{
				chart.EndUpdate();
			}
		}

		public static void RunUpdateInvoke(this LightningChartUltimate chart, Action action)
		{
			// Dispatcher.Invoke blocks the caller until the action has run on the chart's thread.
			// A null chart or dispatcher makes the call do nothing.
			chart?.Dispatcher?.Invoke(() => chart.RunUpdate(action));
		}

		public static void AddPoints(this PointLineSeriesBase pointLineSeries, SeriesPoint[] points, bool invalidate)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					freeformPointLine.AddPoints(points, invalidate);
					break;
				case PointLineSeries pointLine:
					pointLine.AddPoints(points, invalidate);
					break;
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		/// <summary>
		/// Gets the last point on the line or the default value (0, 0, null) when there are no points present.
		/// </summary>
		public static SeriesPoint LastOrDefault(this PointLineSeriesBase pointLineSeries)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					// The last point is read at index PointCount - 1 rather than from the array
					// length. With PointCount 0, default(SeriesPoint) is returned.
					return freeformPointLine.PointCount > 0 ? freeformPointLine.Points[freeformPointLine.PointCount - 1] : default(SeriesPoint);
				case PointLineSeries pointLine:
					return pointLine.PointCount > 0 ? pointLine.Points[pointLine.PointCount - 1] : default(SeriesPoint);
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		/// <summary>
		/// Gets the first point on the line or the default value (0, 0, null) when there are no points present.
		/// </summary>
		public static SeriesPoint FirstOrDefault(this PointLineSeriesBase pointLineSeries)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					// LINQ FirstOrDefault on the Points array yields default(SeriesPoint) when the
					// array is empty.
					return freeformPointLine.Points.FirstOrDefault();
				case PointLineSeries pointLine:
					return pointLine.Points.FirstOrDefault();
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		public static SeriesPoint[] GetPoints(this PointLineSeriesBase pointLineSeries)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					return freeformPointLine.Points;
				case PointLineSeries pointLine:
					return pointLine.Points;
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		public static void SetYValue(this PointLineSeriesBase pointLineSeries, int index, double value)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					freeformPointLine.SetYValue(index, value);
					break;
				case PointLineSeries pointLine:
					pointLine.SetYValue(index, value);
					break;
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		public static void SetXValue(this PointLineSeriesBase pointLineSeries, int index, double value)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					freeformPointLine.SetXValue(index, value);
					break;
				case PointLineSeries pointLine:
					pointLine.SetXValue(index, value);
					break;
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		public static bool RemovePointLineSeries(this ViewXY chartView, PointLineSeriesBase pointLineSeries)
		{
			switch (pointLineSeries)
			{
				case FreeformPointLineSeries freeformPointLine:
					// Each series kind lives in its own collection on the view, so removal must
					// target the matching list. The result is false when the series was not in it.
					return chartView.FreeformPointLineSeries.Remove(freeformPointLine);
				case PointLineSeries pointLine:
					return chartView.PointLineSeries.Remove(pointLine);
				default:
					throw new NotSupportedException(pointLineSeries.GetType().ToString());
			}
		}

		public static PointLineSeriesBase[] ToPointLineSeries(this IFeedablePointLineSeries[] seriesToBeConverted)
		{
			var pls = new List<PointLineSeriesBase>();
			// Order is kept: position i of the result holds the LineSeries of input i.
			seriesToBeConverted.ToList().ForEach(f => pls.Add(f.LineSeries));
			return pls.ToArray();
		}

		public static void BeginEndUpdate(this LightningChartUltimate chart, Action action, bool handleChartUpdateExternally = false)
		{
			try
			{
				// When handleChartUpdateExternally is true, the caller owns the Begin/End pairing
				// and only the action runs. A null chart is tolerated: the action still runs, just
				// without batching.
				if (!handleChartUpdateExternally)
				{
					chart?.BeginUpdate();
				}

				action.Invoke();
			}
			finally
			{
				if (!handleChartUpdateExternally)
				{
					chart?.EndUpdate();
				}
			}
		}

		public static void InvokeBeginEndUpdate(this LightningChartUltimate chart, Action action)
		{
			chart?.Dispatcher?.Invoke(() => chart.BeginEndUpdate(action));
		}

		public static bool IsEmpty(this SeriesPoint point)
		{
			// A point counts as empty only when X, Y, Tag and PointColor all equal those of
			// default(SeriesPoint), which is what LastOrDefault and FirstOrDefault return for a
			// series without points. A real point at (0, 0) with no tag and the default colour is
			// also reported empty.
			return point.X.Equals(default(SeriesPoint).X) &&
				   point.Y.Equals(default(SeriesPoint).Y) &&
				   point.Tag == default(SeriesPoint).Tag &&
				   point.PointColor == default(SeriesPoint).PointColor;
		}
	}
}
