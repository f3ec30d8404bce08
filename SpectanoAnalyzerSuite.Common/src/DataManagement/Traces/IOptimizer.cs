using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;
using SolbeLor.Tools.Common;
using SpectanoAnalyzerSuite.Common.Settings;
using System;
using System.Collections.Generic;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// Optimize direction.
    /// </summary>
    public enum OptimizeDirection
    {
        /// <summary>
        /// Optimize only the x axis.
        /// </summary>
        X,
        /// <summary>
        /// Optimize only the y axis.
        /// </summary>
        Y,
        /// <summary>
        /// Optimize the x and y axis.
        /// </summary>
        XAndY,
        /// <summary>
        /// Optimize automatically (auto zoom).
        /// </summary>
        Auto
    }

    /// <summary>
    /// Describes the interface for a chart optimizer.
    /// </summary>
    public interface IOptimizer : IDisposable
    {
        /// <summary>
        /// Indicates if the auto optimize is supported.
        /// </summary>
        bool IsAutoOptimizeSupported { get; }

        /// <summary>
        /// Gets the chart settings.
        /// </summary>
        /// <value>The chart settings.</value>
        ChartSettings ChartSettings { get; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is auto optimize active.
        /// </summary>
        /// <value><c>true</c> if this instance is auto optimize active; otherwise, <c>false</c>.</value>
        bool IsAutoOptimizeActive { get; set; }

        /// <summary>
        /// Gets or sets the auto optimize parameter.
        /// </summary>
        /// <value>The auto optimize parameter.</value>
        PointLineSeriesBase[] AutoOptimizeParameter { get; set; }

        /// <summary>
        /// Initializes the chart with the specified chart settings.
        /// </summary>
        /// <param name="pointLineSeries">The point line series.</param>
        void Initialize(IFeedablePointLineSeries[] pointLineSeries);

        /// <summary>
        /// Determines whether this instance [can optimize] the specified point line series.
        /// </summary>
        /// <param name="pointLineSeries">The point line series.</param>
        /// <returns></returns>
        bool IsOptimizable(IFeedablePointLineSeries pointLineSeries);

        /// <summary>
        /// Feeds the data.
        /// </summary>
        /// <param name="pointLineSeries">The point line series.</param>
        /// <param name="index">The index.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        void FeedData(PointLineSeriesBase pointLineSeries, int index, double x, double y);

        /// <summary>
        /// Feeds the data.
        /// </summary>
        /// <param name="pointLineSeries">The point line series.</param>
        /// <param name="seriesPoints">The series points.</param>
        void FeedData(PointLineSeriesBase pointLineSeries, SeriesPoint[] seriesPoints);

        /// <summary>
        /// Deletes the point line series.
        /// </summary>
        /// <param name="pointLineSeries">The point line series.</param>
        void DeletePointLineSeries(PointLineSeriesBase[] pointLineSeries);

        /// <summary>
        /// Optimizes the specified optimize direction.
        /// </summary>
        /// <param name="optimizeDirection">The optimize direction.</param>
        /// <param name="pointLineSeries">The point line series.</param>
        /// <param name="forceOptimize">if set to <c>true</c> [force redraw].</param>
        void Optimize(OptimizeDirection optimizeDirection, IEnumerable<PointLineSeriesBase> pointLineSeries = null, bool forceOptimize = false);

        /// <summary>
        /// Starts the data collecting.
        /// </summary>
        void BeginDataCollecting();

        /// <summary>
        /// Ends the data collecting.
        /// </summary>
        void EndDataCollecting();

        /// <summary>
        /// Determines whether the x axis is optimized.
        /// </summary>
        /// <returns><c>true</c> if x is optimized; otherwise, <c>false</c>.</returns>
        bool IsOptimizingXAxis(OptimizeDirection optimizeDirection);
    }
}
