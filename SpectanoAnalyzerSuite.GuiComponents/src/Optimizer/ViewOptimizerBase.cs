/*
 * Defers chart axis optimization while data is being collected. Callers bracket updates with
 * BeginDataCollecting and EndDataCollecting, which maintain a nesting counter guarded by one lock,
 * and any Optimize or ApplyPluginAction calls made in the meantime are queued. When the counter
 * returns to zero, the queued plugin actions run and only the most recent optimize request is
 * passed to the derived class's PerformOptimize. Auto-optimize mode swaps the requested series for
 * AutoOptimizeParameter. Static helpers read axis ranges from series, and SetXAxis and SetYAxis
 * write ranges back through ChartSettings.
 */
namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Arction.Wpf.Charting.SeriesXY;

	using SolbeLor.Tools.Common.Logging;

	using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
	using SpectanoAnalyzerSuite.Common.Enumerations;
	using SpectanoAnalyzerSuite.Common.Interfaces;
	using SpectanoAnalyzerSuite.Common.Settings;

	public abstract class ViewOptimizerBase : IDisposable
	{
		#region Members

		protected readonly object lockDataCollecting = new object();
		/// <summary>
		/// Nesting depth of BeginDataCollecting/EndDataCollecting pairs; zero means requests run
		/// immediately. It is read and written only while holding lockDataCollecting.
		/// </summary>
		protected int collectingData;

		/// <summary>
		/// Requests queued while collecting; EndDataCollecting uses only the last entry and
		/// discards the rest.
		/// </summary>
		protected readonly List<Tuple<OptimizeDirection, IEnumerable<PointLineSeriesBase>>> optimizeRequests = new List<Tuple<OptimizeDirection, IEnumerable<PointLineSeriesBase>>>();
		protected readonly List<Action> waitingPluginActionRequests = new List<Action>();
		#endregion

		#region Properties
		public bool IsAutoOptimizeActive
		{
			get => isAutoOptimizeActive;
			set
			{
				if (isAutoOptimizeActive == value)
				{
					return;
				}

				isAutoOptimizeActive = value;
				if (!isAutoOptimizeActive)
				{
					return;
				}

				// Only the off-to-on transition triggers a forced optimize of both axes; Optimize
				// replaces the null series list with AutoOptimizeParameter when that is set.
				Optimize(OptimizeDirection.XAndY, null, true);
			}
		}

		public PointLineSeriesBase[] AutoOptimizeParameter
		{
			get => autoOptimizeParameter;
			set
			{
				// Arrays compare by reference, so assigning a new array with identical contents
				// still counts as a change and re-optimizes in auto mode.
				if (autoOptimizeParameter == value)
				{
					return;
				}

				autoOptimizeParameter = value;
				if (!isAutoOptimizeActive)
				{
					return;
				}

				Optimize(OptimizeDirection.XAndY, null, true);
			}
		}

		public ChartSettings ChartSettings { get; set; }
		#endregion

		protected ViewOptimizerBase(ISpectanoApp spectanoApp, ChartSettings chartSettings)
		{
			SpectanoApp = spectanoApp;
			ChartSettings = chartSettings;
		}

		protected ISpectanoApp SpectanoApp { get; private set; }

		private bool isAutoOptimizeActive;
		private PointLineSeriesBase[] autoOptimizeParameter;

		protected static Tuple<double, double> GetXAxisMinMax(SeriesBaseXY pointLineSeries)
		{
			double xMin;
			double xMax;
			// Only the first and last points are read, so the range matches the data only when
			// points are ordered in X; e.g. X values 10, 5, 0 give (0, 10).
			if (pointLineSeries is PointLineSeries lineSeries && (lineSeries.PointCount > 0))
			{
				double x0 = lineSeries.Points[0].X;
				double x1 = lineSeries.Points[lineSeries.PointCount - 1].X;
				xMin = Math.Min(x0, x1);
				xMax = Math.Max(x0, x1);
			}
			else
			{
				if (pointLineSeries is FreeformPointLineSeries axisLineSeries && (axisLineSeries.PointCount > 0))
				{
					double x0 = axisLineSeries.Points[0].X;
					double x1 = axisLineSeries.Points[axisLineSeries.PointCount - 1].X;
					xMin = Math.Min(x0, x1);
					xMax = Math.Max(x0, x1);
				}
				else
				{
					// Empty series and other series types fall back to the current range of their
					// assigned X axis.
					int assignXAxisIndex = pointLineSeries.AssignXAxisIndex;
					var xAxis = pointLineSeries.OwnerView.XAxes[assignXAxisIndex];
					xMin = xAxis.Minimum;
					xMax = xAxis.Maximum;
				}
			}
			return new Tuple<double, double>(xMin, xMax);
		}

		protected static int GetYAxisIndex(SeriesBaseXY pointLineSeries)
		{
			int assignYAxisIndex = pointLineSeries.AssignYAxisIndex;
			return assignYAxisIndex;
		}

		protected static Arction.Wpf.Charting.Axes.AxisY GetYAxis(SeriesBaseXY pointLineSeries)
		{
			int assignYAxisIndex = GetYAxisIndex(pointLineSeries);
			return pointLineSeries.OwnerView.YAxes[assignYAxisIndex];
		}

		protected static Tuple<double, double> GetYAxisMinMax(SeriesBaseXY pointLineSeries)
		{
			// Returns the Y axis's current range, not the range of the series data.
			var axisY = GetYAxis(pointLineSeries);
			double yMin = axisY.Minimum;
			double yMax = axisY.Maximum;
			return new Tuple<double, double>(yMin, yMax);
		}

		protected OptimizeDirection ConvertOptimizeDirection(OptimizeDirection optimizeDirection)
		{
			// In auto mode, both axes (and the Auto requests that only come in auto mode) are
			// narrowed to the Y axis: the result views of this program all scale only Y.
			if (isAutoOptimizeActive && (optimizeDirection == OptimizeDirection.XAndY || optimizeDirection == OptimizeDirection.Auto))
			{
				return OptimizeDirection.Y;
			}
			return optimizeDirection;
		}

		protected void SetXAxis(double min, double max)
		{
			Log.Write(() => $"ViewOptimizerBase.SetXAxis: min: {min} max: {max}", "Chart", LogLevel.Debug, this);
			ChartSettings.CurrentAxisSettings.SetXRange(min, max, ChartSettings.CurrentAxisSettings.XAxisResultScale);
		}

		protected void SetYAxis(double min, double max, bool isRight)
		{
			// isRight picks the right Y axis's result scale, and the same flag is passed on to
			// SetYRange.
			var scale = isRight
				? ChartSettings.CurrentAxisSettings.YAxisRightResultScale
				: ChartSettings.CurrentAxisSettings.YAxisResultScale;
			Log.Write(() => "ViewOptimizerBase.SetYAxis: scale:  " + $"{scale} isRight: {isRight} min: {min} max: {max}", "Chart", LogLevel.Debug, this);
			ChartSettings.CurrentAxisSettings.SetYRange(min, max, scale, isRight);
		}

		public void BeginDataCollecting()
		{
			lock (lockDataCollecting)
			{
				collectingData++;
			}
		}

		public void EndDataCollecting()
		{
			Tuple<OptimizeDirection, IEnumerable<PointLineSeriesBase>> result = null;
			List<Action> pluginAction = null;
			lock (lockDataCollecting)
			{
				// The guard keeps an unmatched EndDataCollecting from driving the counter
				// negative; a call made at zero still flushes both queues.
				if (collectingData > 0)
				{
					collectingData--;
				}

				if (collectingData == 0)
				{
					// Only the most recent queued request survives; e.g. queued X then Y requests
					// yield a single Y optimize.
					result = OptimizeRequest;

					// Distinct drops delegates that compare equal, so the same action queued twice
					// runs once.
					pluginAction = waitingPluginActionRequests.Distinct().ToList();
					waitingPluginActionRequests.Clear();
					optimizeRequests.Clear();
				}

				// These run while the lock is still held; because the counter is already zero, an
				// ApplyPluginAction made from them on the same thread runs at once instead of
				// queueing.
				pluginAction?.ForEach(a => a.Invoke());

				if (result != null)
				{
					PerformOptimize(result.Item1, result.Item2);
				}
			}
		}

		public void Optimize(OptimizeDirection optimizeDirection, IEnumerable<PointLineSeriesBase> pointLineSeries = null, bool forceOptimize = false)
		{
			OptimizeDirection? optimizeDirectionAction = null;
			lock (lockDataCollecting)
			{
				// A forced request ends every open collecting session by resetting the counter, so
				// a later EndDataCollecting finds nothing to optimize and flushes only plugin
				// actions.
				if (collectingData == 0 || forceOptimize)
				{
					collectingData = 0;
					if (forceOptimize)
					{
						optimizeRequests.Clear();
					}
					optimizeDirectionAction = optimizeDirection;
				}
				else
				{
					// Substitution happens at queue time, so the stored request carries the auto
					// series that were current then.
					if (IsAutoOptimizeActive && AutoOptimizeParameter != null)
					{
						pointLineSeries = AutoOptimizeParameter;
					}
					optimizeRequests.Add(new Tuple<OptimizeDirection, IEnumerable<PointLineSeriesBase>>(optimizeDirection, pointLineSeries));
				}
			}

			if (optimizeDirectionAction.HasValue)
			{
				if (IsAutoOptimizeActive && AutoOptimizeParameter != null)
				{
					pointLineSeries = AutoOptimizeParameter;
				}
				// Runs outside the lock, unlike the flush path in EndDataCollecting.
				PerformOptimize(optimizeDirectionAction.Value, pointLineSeries);
			}
		}

		protected Tuple<OptimizeDirection, IEnumerable<PointLineSeriesBase>> OptimizeRequest
		{
			get
			{
				if (optimizeRequests.Any())
				{
					return optimizeRequests.Last();
				}
				return null;
			}
		}

		protected void ApplyPluginAction(Action pluginAction)
		{
			lock (lockDataCollecting)
			{
				// Runs the action immediately when no collecting session is open; otherwise it
				// waits for the EndDataCollecting that brings the counter to zero.
				if (collectingData == 0)
				{
					pluginAction();
				}
				else
				{
					waitingPluginActionRequests.Add(pluginAction);
				}
			}
		}

		/// <summary>
		/// Receives the caller's direction unchanged, either from Optimize or, after a collecting
		/// session, from EndDataCollecting while the lock is held.
		/// </summary>
		protected abstract void PerformOptimize(OptimizeDirection optimizeDirection, IEnumerable<PointLineSeriesBase> pointLineSeries);
		#region Dispose

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the queued optimize requests are cleared; waiting plugin actions stay in
				// their list.
				optimizeRequests.Clear();
			}
		}
		#endregion
	}
}
