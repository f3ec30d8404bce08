/*
 * Wraps one chart series so every insert, update or clear of its points is also passed to an
 * attached optimizer, which can then fit the axes automatically. Whether the optimizer accepts the
 * series is asked once and cached, and refreshed whenever the optimizer is swapped or the data is
 * cleared. After each data change the wrapper may trigger an auto optimization and a
 * negative-value check.
 */
using System.Linq;
using Arction.Wpf.Charting.SeriesXY;
using Arction.Wpf.Charting;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;

namespace SpectanoAnalyzerSuite.GuiComponents.Optimizer
{
	public class FeedablePointLineSeries<T> : IFeedablePointLineSeries where T : PointLineSeriesBase
	{
		#region Fields

		private IOptimizer optimizer;
		/// <summary>
		/// Cached answer of Optimizer.IsOptimizable; null when there is no optimizer, so the ==
		/// true checks treat that as not optimizable.
		/// </summary>
		private bool? isOptimizable;

		#endregion

		#region Properties

		public IOptimizer Optimizer
		{
			get => this.optimizer;
			set
			{
				// Assigning the same optimizer again does not re-query optimizability.
				if (this.optimizer == value) return;

				this.optimizer = value;
				this.Initialize();
			}
		}

		public PointLineSeriesBase LineSeries { get; }

		public object Tag
		{
			get => this.LineSeries.Tag;
			set
			{
				// Writes only when the series exists and the tag differs, and only then runs the
				// negative-value check.
				if (this.LineSeries?.Tag != value && this.LineSeries != null)
				{
					this.LineSeries.Tag = value;
					this.CheckForNegativeValues();
				}
			}
		}

		#endregion

		#region Constructors

		public FeedablePointLineSeries(T lineSeries, IOptimizer pointOptimizer)
		{
			this.optimizer = pointOptimizer;
			this.LineSeries = lineSeries;

			// Caches optimizability for the optimizer passed in.
			this.Initialize();
		}

		#endregion

		#region Methods

		public void InsertData(SeriesPoint[] points, bool invalidate)
		{
			// Null or empty input returns before touching the series or the optimizer.
			if (points == null || !points.Any()) return;

			this.LineSeries.AddPoints(points, invalidate);
			if (this.isOptimizable == true) this.Optimizer?.FeedData(this.LineSeries, points);
			this.PerformAutoOptimize();
			this.CheckForNegativeValues();
		}

		public void InsertData(int index, double x, double y, object tag, bool invalidate)
		{
			if (index < 0) return;

			this.LineSeries.AddPoints(new SeriesPoint[] { new SeriesPoint(x, y, tag) }, invalidate);
			// The caller's index is fed to the optimizer as the key for this point.
			if (this.isOptimizable == true) this.Optimizer?.FeedData(this.LineSeries, index, x, y);
			this.PerformAutoOptimize();
			this.CheckForNegativeValues();
		}

		public void UpdateData(int index, double x, double y, bool invalidate)
		{
			if (index < 0) return;

			this.LineSeries.SetXValue(index, x);
			this.LineSeries.SetYValue(index, y);

			if (invalidate) this.LineSeries.InvalidateData();
			// Feeding the same index replaces the optimizer's stored value for that point rather
			// than adding a second one.
			if (this.isOptimizable == true) this.Optimizer?.FeedData(this.LineSeries, index, x, y);
			this.PerformAutoOptimize();
			this.CheckForNegativeValues();
		}

		public void ClearData(bool invalidate)
		{
			this.LineSeries.Clear();
			if (invalidate) this.LineSeries.InvalidateData();

			// Only recomputes the cached optimizability flag.
			this.Initialize();
			this.CheckForNegativeValues();
		}

		private void Initialize()
		{
			this.isOptimizable = this.Optimizer?.IsOptimizable(this);
		}

		private void PerformAutoOptimize()
		{
			// Auto optimization runs only when the series is optimizable, the optimizer reports
			// auto optimize active, and the chart settings enable full or single-parameter auto
			// optimize.
			if (this.isOptimizable == true && this.Optimizer?.IsAutoOptimizeActive == true && (this.Optimizer?.ChartSettings?.AutoOptimize == true || this.Optimizer?.ChartSettings?.AutoOptimizeSingleParameter != null)) this.Optimizer?.Optimize(OptimizeDirection.Auto, null, false);
		}

		/// <summary>
		/// Runs only when the optimizer is an XyViewOptimizer; for any other optimizer it does
		/// nothing.
		/// </summary>
		private void CheckForNegativeValues()
		{
			(this.Optimizer as XyViewOptimizer)?.CheckForNegativeValues();
		}

		#endregion
	}
}
