/*
 * Builds an observable list of rows, one for each custom sampling point in the sweep settings, and
 * gives each row a single frequency cell in hertz that is bounded by MinimumFrequency and
 * MaximumFrequency. The constructor resolves the general settings manager from the app's global
 * data manager and subscribes a handler to the global data-manager-ready event. InitializeRows
 * rebuilds the rows on the main window's dispatcher, sorted from highest to lowest frequency, and
 * can append an empty row for new input. Dispose removes the subscription and clears the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.Common.EventManagement;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Values;

namespace SpectanoAnalyzerSuite.Common.Helper
{
    public class FrequencyGrid : IDisposable
    {
        private readonly GlobalEventHandler globalDataManagerReadyHandler;
        private readonly GeneralSettingsManager generalSettingsManager;
        public ObservableCollection<FrequencyGridRow> Rows { get; set; } = new ObservableCollection<FrequencyGridRow>();

        public ISpectanoApp SpectanoApp { get; }
        /// <summary>
        /// These defaults are non-null, so the range checks in each cell are active, but they are
        /// too wide to reject or clamp any finite frequency until narrower bounds are set.
        /// </summary>
        public double? MinimumFrequency { get; set; } = double.MinValue;
        public double? MaximumFrequency { get; set; } = double.MaxValue;

        public FrequencyGrid(ISpectanoApp spectanoApp)
        {
            SpectanoApp = spectanoApp;
            if (SpectanoApp != null)
            {
                globalDataManagerReadyHandler = new GlobalEventHandler(spectanoApp, s => InitializeManagers(), 100, false);
                SpectanoApp.GlobalDataManagerReady.Subscribe(globalDataManagerReadyHandler);
                // The settings manager is only resolved when an app is given. InitializeRows uses
                // it inside the dispatcher call, and that call is skipped in the same case.
                generalSettingsManager = SpectanoApp.GlobalDataManager.Get<GeneralSettingsManager>();
            }
        }

        public void InitializeRows(bool appendEmptyRow)
        {
            int rowIndex = 0;

            // The rebuild runs only if the app, main window manager, main window and dispatcher
            // all exist; otherwise Rows is left untouched. Invoke is synchronous, so the rows are
            // complete when this method returns. The lambda captures rowIndex and increments it
            // for each point. For example, sampling points 10, 1000 and 100 give rows 1000 at 0,
            // 100 at 1 and 10 at 2, and an appended empty row gets index 3.
            SpectanoApp?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(
                () =>
                {
                    Rows.Clear();
                    generalSettingsManager.SweepSettings.CustomSamplingPoints.OrderByDescending(l => l)
                        .ToList().ForEach(f => CreateRow(f, rowIndex++));

                    if (appendEmptyRow)
                    {
                        CreateEmptyRow(rowIndex);
                    }
                });
        }

        public FrequencyGridRow CreateEmptyRow(int rowIndex)
        {
            // An empty row has no Point, but its cell still gets the current bounds, so whatever
            // the user types is range-checked.
            var row = new FrequencyGridRow(Rows, rowIndex) { Point = null };
            CreateFrequencyCell(row, null, MinimumFrequency, MaximumFrequency);
            Rows.Add(row);
            return row;
        }

        public FrequencyGridRow CreateRow(double? frequency, int rowIndex)
        {
            // The point and the cell both start from the same frequency.
            var row = new FrequencyGridRow(Rows, rowIndex) { Point = new FrequencyPoint(frequency) };
            CreateFrequencyCell(row, frequency, MinimumFrequency, MaximumFrequency);
            Rows.Add(row);
            return row;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void Clear()
        {
            Rows.Clear();
        }

        protected virtual void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Only SpectanoApp is null-checked here, so it must still have its ready event
                // when disposed.
                SpectanoApp?.GlobalDataManagerReady.Remove(globalDataManagerReadyHandler);
                Clear();
            }
        }

        private void InitializeManagers()
        {
        }

        private void CreateFrequencyCell(FrequencyGridRow row,
            double? frequency = null,
            double? minimumFrequency = null,
            double? maximumFrequency = null)
        {
            // Initializer order matters. Value is assigned before the bounds while CorrectRange is
            // still false, so the bound setters only flag an out-of-range value. Setting
            // CorrectRange last then clamps it. Zero entries are stored as null.
            var frequencyCell = new FrequencyGridCell(row)
            {
                InterpretZeroAsNull = true,
                Unit = "Hz",
                Value = frequency,
                MinimumValue = minimumFrequency,
                MaximumValue = maximumFrequency,
                CorrectRange = true
            };

            row.FrequencyCell = frequencyCell;
        }
    }
}
