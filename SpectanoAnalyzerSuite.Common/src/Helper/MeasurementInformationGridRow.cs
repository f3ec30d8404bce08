/*
 * Groups the three cells of a measurement information row and disposes them together, once.
 */
using System;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class MeasurementInformationGridRow : IDisposable
    {
        private bool disposed;

        public MeasurementNameGridCell MeasurementNameCell { get; set; }
        public MeasurementStartedGridCell MeasurementStartedCell { get; set; }
        public MeasurementTypeGridCell MeasurementTypeCell { get; set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag is set first, so repeated calls do nothing. All three cells must be
            // assigned before disposal because each one is called directly.
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    MeasurementNameCell.Dispose();
                    MeasurementStartedCell.Dispose();
                    MeasurementTypeCell.Dispose();
                }
            }
        }
    }
}
