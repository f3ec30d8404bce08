/*
 * An icon cell for a chart view type that looks up two DrawingImage resources from the main
 * window, a colored one and an inverted one. It holds no subscriptions, so disposal releases
 * nothing.
 */
using System;
using System.Windows.Media;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class MeasurementTypeGridCell : IDataGridCell
    {
        public MeasurementInformationGridRow Row { get; }
        public object Content { get; set; }

        public object InvertedContent { get; set; }

        public MeasurementTypeGridCell(MeasurementInformationGridRow row, ChartView type)
        {
            // The result is null when the app, window manager or window is missing, or when the
            // key is not found. A resource of another type makes the cast throw
            // InvalidCastException.
            Content = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?
                .TryFindResource(GetResourceKey(type));

            InvertedContent = (DrawingImage)SpectanoApp.Current?.MainWindowManager?.MainWindow?
                .TryFindResource(GetResourceKey(type, true));

            Row = row;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The Measurement view maps to the MaterialAnalysis icon key and every other view maps to
        /// the New.Calibration key. The theme segment is Colored, or Inverted when requested, so a
        /// Measurement view inverted gives Icons.Inverted.MaterialAnalysis.Small.
        /// </summary>
        private static string GetResourceKey(ChartView type, bool isInverted = false)
        {
            string colorTheme = "Colored";
            if (isInverted)
            {
                colorTheme = "Inverted";
            }

            string resourceKey = "Icons.{0}.New.Calibration.Small";
            if (type == ChartView.Measurement)
            {
                resourceKey = "Icons.{0}.MaterialAnalysis.Small";
            }

            return string.Format(resourceKey, colorTheme);
        }
    }
}
