using JetBrains.Annotations;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.Common.Interfaces
{
    /// <summary>
    /// Defines the basic functionality for a <see cref="Controls.BaseChartControl" />.
    /// </summary>
    public interface IBaseChartControl
    {
        /// <summary>
        /// Resets the axes.
        /// </summary>
        void ResetAxes();

        /// <summary>
        /// Resets the axes from zoom.
        /// </summary>
        void ResetFromZoom();

        /// <summary>
        /// Shows or hides the legend box.
        /// </summary>
        void ShowOrHideLegendBox();

        /// <summary>
        /// Optimizes the Y view.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        void OptimizeYView([CanBeNull] Measurement measurement = null);

        /// <summary>
        /// Optimizes the view.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        void OptimizeView([CanBeNull] Measurement measurement = null);

        /// <summary>
        /// Optimizes the measurement view.
        /// </summary>
        /// <param name="measurement">The measurement.</param>
        void OptimizeMeasurementView(Measurement measurement);

        /// <summary>
        /// Shows all measurements.
        /// </summary>
        void ShowAllMeasurements();

        /// <summary>
        /// Hides all measurements.
        /// </summary>
        void HideAllMeasurements();
    }
}
