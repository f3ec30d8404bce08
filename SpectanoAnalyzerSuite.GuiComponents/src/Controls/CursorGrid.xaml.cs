/*
 * Feeds a cursor grid control with the cursor rows and columns held by CursorGridManager and keeps
 * its test point label and row titles current. The constructor subscribes to the manager's row and
 * column collections and to changes in the measurements and in both sets of chart settings. Each
 * collection change copies the affected collection into the control, reinitializes the control
 * when that copy is non-empty and then refreshes the label. Updates are applied only while the
 * manager's current chart view equals the view this instance was created for, so instances built
 * for other views ignore the change.
 */
using System.Linq;
using SolbeLor.Tools.CursorGrid.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Cursors;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.GuiComponents.Controls
{
    /// <summary>
    ///     Interaction logic for CursorGrid.xaml
    /// </summary>
    public partial class CursorGrid
    {
        #region Fields

        private readonly CursorGridManager cursorGridManager;
        private readonly MeasurementsManager measurementsManager;
        /// <summary>
        /// Fixed at construction; it selects which chart settings drive the label and gates every
        /// UpdateGrid call.
        /// </summary>
        private readonly ChartView actualView;
        #endregion

        #region Constructor

        public CursorGrid(ISpectanoApp app, ChartView view)
        {
            InitializeComponent();
            actualView = view;
            // Default label, kept until a settings change or a collection change calls
            // UpdateTestPointName.
            CursorGridControl.TestPointName = ControlLabels.TestPointNameFrequency;
            measurementsManager = app.GlobalDataManager.Get<MeasurementsManager>();
            measurementsManager.ChartSettings.PropertyChanged += ChartSettings_PropertyChanged;
            measurementsManager.ReferenceChartSettings.PropertyChanged += ReferenceSettings_PropertyChanged;
            measurementsManager.Measurements.PropertyChanged += Measurements_PropertyChanged;
            cursorGridManager = app.GlobalDataManager.Get<CursorGridManager>();
            cursorGridManager.Rows.CollectionChanged += Rows_CollectionChanged;
            cursorGridManager.Columns.CollectionChanged += Columns_CollectionChanged;
        }

        #endregion

        #region Event Handler

        private void Measurements_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Measurement.MeasurementName))
            {
                UpdateMeasurementNames();
            }
        }

        private void ReferenceSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Fires for changes to the reference view's settings; UpdateTestPointName reads only
            // the settings that belong to actualView, so a change to the other view's settings
            // leaves the label as it was.
            if (e.PropertyName == nameof(ChartSettings.DataResultView))
            {
                SwitchTestPointName();
            }
        }

        private void ChartSettings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ChartSettings.DataResultView))
            {
                SwitchTestPointName();
            }
        }

        /// <summary>
        ///     Switchs the test point name.
        /// </summary>
        private void SwitchTestPointName()
        {
            UpdateTestPointName();
        }

        /// <summary>
        ///     Updates the grid.
        /// </summary>
        /// <param name="updateColumns">if set to <c>true</c> [update columns].</param>
        /// <param name="updateRows">if set to <c>true</c> [update rows].</param>
        private void UpdateGrid(bool updateColumns, bool updateRows)
        {
            // Events raised while another chart view is current are dropped, and the grid catches
            // up only on a later row or column collection change.
            if (actualView != cursorGridManager.CurrentChartView)
                return;

            if (updateRows)
                CursorGridControl.Rows = cursorGridManager.Rows.Cast<ICursor>().ToList();

            if (updateColumns)
                CursorGridControl.Columns = cursorGridManager.Columns.ToList();

            // Only the collection just updated is checked: a column change that leaves zero
            // columns skips InitializeGrid even if rows exist.
            if ((updateColumns && CursorGridControl?.Columns?.Any() == true) ||
                updateRows && CursorGridControl?.Rows?.Any() == true)
            {
                // Runs InitializeGrid synchronously on the control's dispatcher thread.
                CursorGridControl?.Dispatcher?.Invoke(() => { CursorGridControl.InitializeGrid(); });
            }

            UpdateTestPointName();
        }

        /// <summary>
        ///     Handles changes of the cursor rows.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Instance containing the event data.</param>
        private void Rows_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateGrid(false, true);
        }

        /// <summary>
        ///     Handles changes of the grid columns.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Instance containing the event data.</param>
        private void Columns_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateGrid(true, false);
        }

        /// <summary>
        ///     Updates the name of the test point.
        /// </summary>
        private void UpdateTestPointName()
        {
            // Example: with actualView set to Reference and a time-based reference DataResultView,
            // the label becomes TestPointNameTime, whatever the measurement chart shows.
            var dataView = actualView == ChartView.Measurement
                ? measurementsManager.ChartSettings.DataResultView
                : measurementsManager.ReferenceChartSettings.DataResultView;

            // Only the time-based view (PDC currents) is labelled by time; every other result view
            // uses frequency.
            CursorGridControl.TestPointName = dataView.IsTimeBasedType()
                ? ControlLabels.TestPointNameTime
                : ControlLabels.TestPointNameFrequency;
        }

        /// <summary>
        ///     Updates the name of the measurements.
        /// </summary>
        private void UpdateMeasurementNames()
        {
            if (CursorGridControl?.Rows == null)
                return;

            // The foreach casts each row to BaseCursor, so a row of any other ICursor type throws
            // InvalidCastException.
            foreach (BaseCursor cursor in CursorGridControl.Rows)
            {
                // The Title of every row is overwritten, not only the title of the renamed
                // measurement's row.
                cursor.Title = cursor.Measurement.MeasurementName;
            }
        }

        #endregion
    }
}
