/*
 * Bundles a chart with its point-line series, point updater and measurement, so callers can pick
 * the series to show and release them together. The series array is read in pairs: entries 0 and 1
 * for most views, 2 and 3 for the PdcIpol view, with the left axis first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arction.Wpf.Charting.SeriesXY;
using JetBrains.Annotations;
using SpectanoAnalyzerSuite.Common.DataManagement.Chart;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    [PublicAPI]
    public class TraceInformation : IDisposable
    {
        #region construction and destruction

        public TraceInformation([NotNull]Arction.Wpf.Charting.LightningChartUltimate chart, [CanBeNull]PointLineSeriesBase[] pointLineSeries = null, [CanBeNull]ChartPointUpdater pointUpdater = null, [CanBeNull]Measurement measurement = null)
        {
            Chart = chart;
            PointLineSeries = pointLineSeries;
            PointUpdater = pointUpdater;
            Measurement = measurement;
        }

        #endregion construction and destruction

        #region auto properties

        [NotNull] public Arction.Wpf.Charting.LightningChartUltimate Chart { get; set; }

        [CanBeNull] public PointLineSeriesBase[] PointLineSeries { get; set; }

        [CanBeNull] public ChartPointUpdater PointUpdater { get; set; }

        [CanBeNull] public Measurement Measurement { get; set; }

        #endregion auto properties

        #region methods

        /// <summary>
        /// Gets the active point line series for the given result view
        /// </summary>
        /// <param name="resultView">The result view.</param>
        /// <returns></returns>
        public PointLineSeriesBase[] GetActivePointLineSeries(Enumerations.ResultView resultView)
        {
            var activePointLineSeries = new List<PointLineSeriesBase>();

            // With PdcIpol, both traces visible and two axes supported, the result is series 2 and
            // 3. With only the left trace visible, it is series 2 alone. Measurement and
            // PointLineSeries are dereferenced directly, so both must be set and must hold the
            // indices read.
            if (resultView == Enumerations.ResultView.PdcIpol)
            {
                if (Measurement.IsLeftTraceVisible)
                    activePointLineSeries.Add(PointLineSeries[2]);
                // The right series needs both its visibility flag and a view that supports a
                // second axis.
                if (Measurement.IsRightTraceVisible && resultView.SupportsTwoAxes()) activePointLineSeries.Add(PointLineSeries[3]);
            }
            else
            {
                if (Measurement.IsLeftTraceVisible) activePointLineSeries.Add(PointLineSeries[0]);
                if (Measurement.IsRightTraceVisible && resultView.SupportsTwoAxes()) activePointLineSeries.Add(PointLineSeries[1]);
            }
            return activePointLineSeries.ToArray();
        }

        #endregion methods

        #region IDisposable

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;

        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;
            // Set before the disposing check, so repeated calls do nothing.
            disposed = true;

            if (disposing == false) return;
            // The chart reference is only dropped, not disposed. The series and the updater are
            // disposed, skipping null entries.
            Chart = null;
            PointLineSeries?.ToList().ForEach(p => p?.Dispose());
            PointLineSeries = null;
            PointUpdater?.Dispose();
            PointUpdater = null;
            Measurement = null;
        }

        #endregion IDisposable
    }
}
