/*
 * Maintains an observable list of rows describing measurements. Each row holds a name cell and a
 * start-time cell tied to a Measurement, plus an icon cell for the chart view. AddRow appends a
 * row and InsertRow places one at an index; both build the cells in the same order. Rows own their
 * cells, so RemoveRow and Clear dispose each row before dropping it, and Dispose delegates to
 * Clear.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Interfaces;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class MeasurementInformationGrid : IDisposable
    {
        public ISpectanoApp SpectanoApp { get; }
        public ObservableCollection<MeasurementInformationGridRow> Rows { get; set; } = new ObservableCollection<MeasurementInformationGridRow>();


        public MeasurementInformationGrid(ISpectanoApp spectanoApp)
        {
            SpectanoApp = spectanoApp;
        }

        /// <summary>
        /// Removes the row of the measurement.
        /// </summary>
        /// <param name="measurement">The measurement, of which the row should be removed.</param>
        public void RemoveRow(Settings.Measurement measurement)
        {
            // Rows are matched on the name cell's measurement. Only the first match is removed, so
            // a measurement added twice keeps its other row. If nothing matches, the call does
            // nothing.
            var row = Rows.FirstOrDefault(r => r.MeasurementNameCell.Measurement == measurement);
            if (row == null)
            {
                return;
            }

            // Disposing first detaches the cells from the measurement's change events, so the
            // removed row stops updating.
            row.Dispose();
            Rows.Remove(row);
        }

        /// <summary>
        /// Adds a new row to the grid.
        /// </summary>
        /// <param name="measurement">The measurement</param>
        /// <param name="measurementType">The measurement type.</param>
        public void AddRow(Settings.Measurement measurement, ChartView measurementType)
        {
            // The new row is empty until the helpers below attach its three cells; each cell also
            // receives the row as its owner.
            MeasurementInformationGridRow row = new MeasurementInformationGridRow();

            CreateMeasurementNameGridCell(row, measurement);
            CreateMeasurementStartTimeGridCell(row, measurement);
            CreateMeasurementTypeGridCell(row, measurementType);

            Rows.Add(row);
        }

        /// <summary>
        /// Inserts a new row at the given row index.
        /// </summary>
        /// <param name="rowIndex">The row index.</param>
        /// <param name="measurement">The measurement.</param>
        /// <param name="measurementType">The measurement type.</param>
        public void InsertRow(int rowIndex, Settings.Measurement measurement, ChartView measurementType)
        {
            MeasurementInformationGridRow row = new MeasurementInformationGridRow();

            CreateMeasurementNameGridCell(row, measurement);
            CreateMeasurementStartTimeGridCell(row, measurement);
            CreateMeasurementTypeGridCell(row, measurementType);

            // Insert throws ArgumentOutOfRangeException when rowIndex is below zero or greater
            // than Rows.Count.
            Rows.Insert(rowIndex, row);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears all rows
        /// </summary>
        public void Clear()
        {
            // Rows has a public setter, so it can be null, hence the guards. A row disposed twice
            // does nothing the second time because the row tracks its own disposal.
            if (Rows != null)
            {
                foreach (var row in Rows)
                {
                    row.Dispose();
                }
            }
            Rows?.Clear();
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Clear();
            }
        }

        /// <summary>
        /// Each helper creates one cell bound to the row and stores it in the row's matching
        /// property.
        /// </summary>
        private static void CreateMeasurementStartTimeGridCell(MeasurementInformationGridRow row, Settings.Measurement measurement)
        {
            MeasurementStartedGridCell measurementStartedCell = new MeasurementStartedGridCell(row, measurement);
            row.MeasurementStartedCell = measurementStartedCell;
        }

        private static void CreateMeasurementNameGridCell(MeasurementInformationGridRow row, Settings.Measurement measurement)
        {
            MeasurementNameGridCell measurementNameCell = new MeasurementNameGridCell(row, measurement);
            row.MeasurementNameCell = measurementNameCell;
        }

        private static void CreateMeasurementTypeGridCell(MeasurementInformationGridRow row, ChartView type)
        {
            MeasurementTypeGridCell measurementNameCell = new MeasurementTypeGridCell(row, type);
            row.MeasurementTypeCell = measurementNameCell;
        }
    }
}
