using Arction.Wpf.Charting;
using Arction.Wpf.Charting.SeriesXY;

// ReSharper disable once CheckNamespace
namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// Provides the interface for a feedable pointline series.
    /// </summary>
    public interface IFeedablePointLineSeries
    {
        /// <summary>
        /// Gets or sets the optimizer.
        /// </summary>
        /// <value>The optimizer.</value>
        IOptimizer Optimizer { get; set; }

        /// <summary>
        /// Gets the line series.
        /// </summary>
        /// <value>The line series.</value>
        PointLineSeriesBase LineSeries { get; }

        /// <summary>
        /// Inserts the data.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="invalidate">if set to <c>true</c> [invalidate].</param>
        void InsertData(SeriesPoint[] points, bool invalidate = true);

        /// <summary>
        /// Inserts the data.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="tag">The tag.</param>
        /// <param name="invalidate">if set to <c>true</c> [invalidate].</param>
        void InsertData(int index, double x, double y, object tag, bool invalidate = true);

        /// <summary>
        /// Updates the data.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="invalidate">if set to <c>true</c> [invalidate].</param>
        void UpdateData(int index, double x, double y, bool invalidate = true);

        /// <summary>
        /// Clears the data.
        /// </summary>
        /// <param name="invalidate">if set to <c>true</c> [invalidate].</param>
        void ClearData(bool invalidate = true);

        /// <summary>
        /// Gets or sets the tag.
        /// This can be used to store additional information in this series.
        /// </summary>
        object Tag { get; set; }
    }
}
