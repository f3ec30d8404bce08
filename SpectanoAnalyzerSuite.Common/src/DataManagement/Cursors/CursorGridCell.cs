/*
 * Computes and publishes the value shown in one cursor-grid cell: the reading of a cursor's
 * measurement at its test point, for the result view, axis and quantity that the cell's column
 * selects. Once Cursor and Column are set, Initialize keeps typed copies of them as BaseCursor and
 * CursorGridColumn, fetches the managers from the GlobalDataManager and finds the two stored
 * sample keys that bracket the test point. UpdateValue then reads the FDS, PDC or DPDC sample
 * dictionary at those keys, interpolating when they differ. It may derive resistance, conductivity
 * or their specific forms before setting Value, DisplayResolution and the AsString formatter.
 * Polarization-index cells bypass this path and take the index straight from the cursor, refreshed
 * by the cursor's PropertyChanged event.
 */
using SolbeLor.Spectano.Common;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.CursorGrid.Interfaces;
using SolbeLor.Tools.GUI;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Cursors
{
    /// <summary>
    /// Grid cell bound to one cursor and one column; the public Value, DisplayResolution and
    /// AsString are what the grid renders, while the cached typed column and cursor drive how they
    /// are computed.
    /// </summary>
    public class CursorGridCell : ICursorGridCell
    {
        #region private fields

        private readonly GlobalDataManager globalDataManager;

        /// <summary>
        /// Stored sample keys that bracket the cursor's test point: both equal the test point when
        /// it is itself a key, otherwise the largest key below and the smallest key above it.
        /// Either is null when no key lies on that side, which makes UpdateValue clear the cell.
        /// </summary>
        private double? lowerTestPoint;
        private double? upperTestPoint;
        /// <summary>
        /// Typed copies of Column and Cursor taken in Initialize; they are null when those are
        /// unset or of another type, and several update methods return early in that case.
        /// </summary>
        private CursorGridColumn column;
        private double? value;
        private string unit;
        private int? displayResolution;
        private bool isEditable;
        private bool showBalloonTip;
        private object balloonTipContent;
        private BaseCursor cursor;
        private ICursor associatedCursor;
        private IColumn associatedColumn;
        /// <summary>
        /// Formatter the grid calls to render Value; null means the cell has no formatted text.
        /// </summary>
        private Func<string> asString;
        private MeasurementsManager measurementManager;
        private CursorGridManager cursorGridManager;
        private TestCellsManager testCellsManager;
        private GeneralSettingsManager generalSettingsManager;
        #endregion

        #region public fields

        /// <summary>
        /// Computed cell value; null when the test point lies outside the stored data or the
        /// quantity can't be computed. Setting it does not raise ValueChanged, which only
        /// OnValueChanged fires.
        /// </summary>
        public double? Value
        {
            get => this.value;
            set
            {
                if (Nullable.Equals(this.value, value))
                    return;

                this.value = value;
                OnPropertyChanged();
            }
        }

        public string Unit
        {
            get => this.unit;
            set
            {
                if (string.Equals(this.unit, value, StringComparison.Ordinal))
                    return;

                this.unit = value;
                OnPropertyChanged();
            }
        }

        public int? DisplayResolution
        {
            get => this.displayResolution;
            set
            {
                if (Nullable.Equals(this.displayResolution, value)) 
                    return;

                this.displayResolution = value;
                OnPropertyChanged();
            }
        }

        public bool IsEditable
        {
            get => this.isEditable;
            set
            {
                if (this.isEditable == value)
                    return;

                this.isEditable = value;
                OnPropertyChanged();
            }
        }

        public bool ShowBalloonTip
        {
            get => this.showBalloonTip;
            set
            {
                if (this.showBalloonTip == value) return;

                this.showBalloonTip = value;
                OnPropertyChanged();
            }
        }

        public object BalloonTipContent
        {
            get => this.balloonTipContent;
            set
            {
                if (Equals(this.balloonTipContent, value)) return;

                this.balloonTipContent = value;
                OnPropertyChanged();
            }
        }

        public int? Resolution { get; }
        public int? MaxDisplayResolution { get; }

        public ContextMenu ContextMenu { get; }
        /// <summary>
        /// Must be set before Initialize, which subscribes to its PropertyChanged through an
        /// INotifyPropertyChanged cast.
        /// </summary>
        public ICursor Cursor
        {
            get => this.associatedCursor;
            set
            {
                if (Equals(this.associatedCursor, value))
                    return;

                this.associatedCursor = value;
                OnPropertyChanged();
            }
        }

        public IColumn Column
        {
            get => this.associatedColumn;
            set
            {
                if (Equals(this.associatedColumn, value))
                    return;

                this.associatedColumn = value;
                OnPropertyChanged();
            }
        }

        public Func<string> AsString
        {
            get => this.asString;
            set
            {
                if (Equals(this.asString, value)) 
                    return;

                this.asString = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region INotifyPropertyChanged implementation

        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Passes the name through the priority event's Raise and hands its result to the standard
        /// PropertyChanged raise, so both channels report each change.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, PropertyChangedWithPriority.Raise(this, propertyName));
        }

        public event EventHandler<EventArgs<double>> ValueChanged;

        /// <summary>
        /// Not called by the Value setter; on a cell without a column, the handler attached in
        /// Initialize moves the grid manager's cursor position to the raised value.
        /// </summary>
        public void OnValueChanged(EventArgs<double> args)
        {
            this.ValueChanged?.Invoke(this, args);
        }

        #endregion

        #region private properties

        /// <summary>
        /// Managers resolved from the GlobalDataManager in Initialize; like the public properties,
        /// their setters raise PropertyChanged, here with these private property names.
        /// </summary>
        private MeasurementsManager MeasurementManager
        {
            get => this.measurementManager;
            set
            {
                if (Equals(this.measurementManager, value)) 
                    return;

                this.measurementManager = value;
                OnPropertyChanged();
            }
        }

        private CursorGridManager CursorGridManager
        {
            get => this.cursorGridManager;
            set
            {
                if (Equals(this.cursorGridManager, value))
                    return;

                this.cursorGridManager = value;
                OnPropertyChanged();
            }
        }

        private TestCellsManager TestCellsManager
        {
            get => this.testCellsManager;
            set
            {
                if (Equals(this.testCellsManager, value)) 
                    return;

                this.testCellsManager = value;
                OnPropertyChanged();
            }
        }

        private GeneralSettingsManager GeneralSettingsManager
        {
            get => this.generalSettingsManager;
            set
            {
                if (Equals(this.generalSettingsManager, value))
                    return;

                this.generalSettingsManager = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region constructor

        public CursorGridCell(GlobalDataManager dataManager)
        {
            // The priority event is created without an event manager.
            this.PropertyChangedWithPriority = new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority), (GlobalEventManager)null);
            this.globalDataManager = dataManager;
        }

        /// <summary>
        /// Must run after Cursor and Column are assigned, since it casts them and subscribes to the
        /// cursor at once.
        /// </summary>
        public void Initialize()
        {
            this.column = this.Column as CursorGridColumn;
            this.cursor = this.Cursor as BaseCursor;

            ((INotifyPropertyChanged)this.Cursor).PropertyChanged += (sender, args) =>
            {
                // For cells whose column uses the PropertyChanged provider, this handler is the
                // refresh path, and it acts only when the cursor's PolarizationIndex property
                // changes.
                if (this.column == null || this.column.UpdateProvider != CursorGridCellUpdateProvider.PropertyChanged)
                    return;

                if (args.PropertyName == "PolarizationIndex")
                    UpdatePolarizationIndex();
            };
            
            // Gives a polarization-index cell its first value without waiting for a change event.
            UpdatePolarizationIndex(); 
            
            // The managers must be in place before UpdateTestPoint, because GetResultView and the
            // specific-resistance path read them.
            this.MeasurementManager = this.globalDataManager.Get<MeasurementsManager>(true);
            this.CursorGridManager = this.globalDataManager.Get<CursorGridManager>(true);
            this.TestCellsManager = this.globalDataManager.Get<TestCellsManager>(true);
            this.GeneralSettingsManager = this.globalDataManager.Get<GeneralSettingsManager>(true);

            if (this.column != null)
            {
                UpdateTestPoint();
                DisplayResolution = column.DisplayResolution;
            }

            // A column-less cell serves as the cursor-position input: values raised through
            // OnValueChanged are written to CursorGridManager.CursorPosition.
            ValueChanged += (s, e) =>
            {
                if (Column == null)
                    this.CursorGridManager.CursorPosition = e.Value;
            };
        }

        #endregion

        #region public methods

        /// <summary>
        /// Columns with the PropertyChanged provider are left alone here. The others take the PDC
        /// path when the active result view is PdcIpol and the FDS path otherwise, and each path
        /// recomputes the value after finding the bracketing keys.
        /// </summary>
        public void UpdateTestPoint()
        {
            if (this.column.UpdateProvider == CursorGridCellUpdateProvider.PropertyChanged)
                return;

            if (GetResultView() != ResultView.PdcIpol)
            {
                UpdateFdsTestPoint();
                return;
            }

            UpdatePdcTestPoint();
        }

        /// <summary>
        /// Clears both Value and AsString when either bracket is missing. An
        /// ArgumentOutOfRangeException from the computation clears only AsString, leaving the
        /// previous Value.
        /// </summary>
        public void UpdateValue()
        {
            if (!this.lowerTestPoint.HasValue || !this.upperTestPoint.HasValue)
            {
                this.AsString = null;
                this.Value = null;
                return;
            }

            if (this.column == null)
                return;

            try
            {
                if (GetResultView() != ResultView.PdcIpol)
                    UpdateFdsValue();
                else
                    UpdatePdcValue();
            }
            catch (ArgumentOutOfRangeException)
            {
                this.AsString = null;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Compares the title with spaces removed to the enum member name, so a title of
        /// "Polarization Index" matches; a null column yields false.
        /// </summary>
        private static bool IsPolarizationIndex(IColumn gridColumn)
        {
            return gridColumn?.Title.Replace(" ", string.Empty).Equals(PdcCursorTableColumns.PolarizationIndex.ToString()) == true;
        }


        /// <summary>
        /// Dispatches on the column Tag, which must equal a PdcCursorTableColumns member name; an
        /// unmatched tag leaves Value and AsString unchanged. The conductivity variants reuse the
        /// resistance methods with the reciprocal flag.
        /// </summary>
        private void UpdatePdcValue()
        {
            if (this.column.Tag.Equals(PdcCursorTableColumns.PolarizationCurrent.ToString()))
            {
                UpdatePdcIpolValues();
                return;
            }
            if (this.column.Tag.Equals(PdcCursorTableColumns.Resistance.ToString()))
            {
                UpdatePdcResistorValue();
                return;
            }
            if (this.column.Tag.Equals(PdcCursorTableColumns.ElectricalConductivity.ToString()))
            {
                UpdatePdcResistorValue(true);
                return;
            }
            if (this.column.Tag.Equals(PdcCursorTableColumns.SpecificResistance.ToString()))
            {
                UpdatePdcSpecificResistorValue();
                return;
            }
            if (this.column.Tag.Equals(PdcCursorTableColumns.SpecificConductivity.ToString()))
            {
                UpdatePdcSpecificResistorValue(true);
                return;
            }
            if (this.column.Tag.Equals(PdcCursorTableColumns.DePolarizationCurrent.ToString()))
            {
                UpdatePdcIpolValues(false);
            }
        }

        /// <summary>
        /// Reads the sample at the lower key and, when the keys differ, the one at the upper key,
        /// then interpolates their results at the cursor's test point. A missing key returns before
        /// anything is set. Example: keys 20 and 30 with test point 25 interpolate the readings
        /// stored at 20 and 30.
        /// </summary>
        private void UpdateFdsValue()
        {
            if (!this.lowerTestPoint.HasValue || !this.cursor.FdsValues.TryGetValue(lowerTestPoint.Value, out var lower))
                return;

            // No interpolation on marker position
            if (this.lowerTestPoint.Equals(this.upperTestPoint))
                this.Value = lower.GetResultValue(column.ResultView, column.AxisNumber);
            else
            {
                if (!this.upperTestPoint.HasValue || !this.cursor.FdsValues.TryGetValue(upperTestPoint.Value, out var upper))
                    return;

                var lowerValue = lower.GetResultValue(column.ResultView, column.AxisNumber);
                var upperValue = upper.GetResultValue(column.ResultView, column.AxisNumber);

                this.Value = Cursor.TestPoint.Interpolate(this.lowerTestPoint.Value, this.upperTestPoint.Value, lowerValue, upperValue);
            }

            this.DisplayResolution = this.column.DisplayResolution;
            // The formatter reads Value when it is called, not when it is built, so it renders the
            // current value and shows "-" for NaN.
            if (this.Value.HasValue && this.column.FormatString.Length > 0)
                this.AsString = () => this.Value.HasValue && double.IsNaN(this.Value.Value)
                    ? "-" : ((double)this.Value.Value).ToString(column.FormatString);
        }

        /// <summary>
        /// Example: with keys 10, 20 and 30, a test point of 20 sets both bounds to 20, 25 gives 20
        /// and 30, and 5 gives null and 10, so UpdateValue then clears the cell. Max and Min over
        /// an empty nullable sequence yield null, which is how a missing side becomes null.
        /// </summary>
        private void UpdateFdsTestPoint()
        {
            if (this.column == null || cursor?.FdsValues == null)
                return;

            if (this.cursor.FdsValues.ContainsKey(Cursor.TestPoint))
            {
                this.lowerTestPoint = this.upperTestPoint = Cursor.TestPoint;
            }
            else
            {
                this.lowerTestPoint = (
                    from p in this.cursor.FdsValues.Keys where p < Cursor.TestPoint select p as double?
                    ).Max();
                this.upperTestPoint = (
                    from p in this.cursor.FdsValues.Keys where p > Cursor.TestPoint select p as double?
                    ).Min();
            }

            UpdateValue();
        }

        /// <summary>
        /// Polarization current and the quantities derived from it bracket against PdcValues, and
        /// the depolarization column brackets against DpdcValues. For any other tag, or a null
        /// cursor, the previous bounds are kept and UpdateValue still runs.
        /// </summary>
        private void UpdatePdcTestPoint()
        {
            ObservableDictionary<double, PdcMeasurementResult> dictionary = null; 
            if (column.Tag.Equals(PdcCursorTableColumns.PolarizationCurrent.ToString()) ||
                column.Tag.Equals(PdcCursorTableColumns.Resistance.ToString()) ||
                column.Tag.Equals(PdcCursorTableColumns.ElectricalConductivity.ToString()) ||
                column.Tag.Equals(PdcCursorTableColumns.SpecificResistance.ToString()) ||
                column.Tag.Equals(PdcCursorTableColumns.SpecificConductivity.ToString()))
            {
                dictionary = this.cursor?.PdcValues;
            }
            else if (column.Tag.Equals(PdcCursorTableColumns.DePolarizationCurrent.ToString()))
            {
                dictionary = this.cursor?.DpdcValues;
            }

            if (dictionary != null)
            {
                if (dictionary.ContainsKey(Cursor.TestPoint))
                {
                    this.lowerTestPoint = this.upperTestPoint = Cursor.TestPoint;
                }
                else
                {
                    this.lowerTestPoint = (
                        from p in dictionary.Keys where p < Cursor.TestPoint select p as double?
                    ).Max();
                    this.upperTestPoint = (
                        from p in dictionary.Keys where p > Cursor.TestPoint select p as double?
                    ).Min();
                }
            }

            UpdateValue();
        }

        /// <summary>
        /// With usePdc false the depolarization samples are read; a missing value clears the
        /// formatter and returns early.
        /// </summary>
        private void UpdatePdcIpolValues(bool usePdc = true)
        {
            this.Value = GetPdcResultValue(usePdc);
            // On a missing value, the formatter is cleared and the display resolution stays as it was.
            if (!this.Value.HasValue)
            {
                this.AsString = null;
                return;
            }

            this.DisplayResolution = this.column.DisplayResolution;
            if (this.Value.HasValue && this.column.FormatString.Length > 0)
                this.AsString = () => ((double)this.Value.Value).ToString(column.FormatString);
            else
                this.AsString = null;
        }

        /// <summary>
        /// Derives resistance from the polarization current at the test point through
        /// MeasurementsManager.CalculateResistance, and its reciprocal for conductivity; for
        /// example, a resistance of 2e9 gives a conductivity of 5e-10.
        /// </summary>
        private void UpdatePdcResistorValue(bool calculateConductivity = false)
        {
            var iPol = this.GetPdcResultValue(true);
            var resistance = MeasurementsManager.CalculateResistance(this.cursor.Measurement, iPol);

            this.Value = calculateConductivity ? 1 / resistance : resistance;
            this.DisplayResolution = this.column.DisplayResolution;

            if (this.Value.HasValue && this.column.FormatString.Length > 0)
                this.AsString = () => ((double)this.Value.Value).ToString(column.FormatString);
            else
                this.AsString = null;
        }

        /// <summary>
        /// Specific values are computed only when the selected test cell is of disk type; otherwise
        /// Value becomes null, which also clears AsString below.
        /// </summary>
        private void UpdatePdcSpecificResistorValue(bool calculateConductivity = false)
        {
            // No specific resistance available for non-disk test cells because of missing geometry values
            if (!this.TestCellsManager.IsDiskType(this.GeneralSettingsManager.TestCellSettings.SelectedTestCellSettingsId))
            {
                this.Value = null;
            }
            else
            {
                var iPol = this.GetPdcResultValue(true);
                var specResistance = this.MeasurementManager.CalculateSpecificResistance(this.cursor.Measurement, iPol);

                this.Value = calculateConductivity ? 1 / specResistance : specResistance;
            }
            this.DisplayResolution = this.column.DisplayResolution;

            if (this.Value.HasValue && this.column.FormatString.Length > 0)
                this.AsString = () => ((double)this.Value.Value).ToString(column.FormatString);
            else
                this.AsString = null;
        }

        /// <summary>
        /// Same bracketing lookup as the FDS path but on PDC or DPDC samples, returning null
        /// instead of exiting on a missing bound or key. DisplayResolution is set here only on the
        /// interpolation branch, and callers set it again themselves.
        /// </summary>
        private double? GetPdcResultValue(bool usePdc)
        {
            if (!this.lowerTestPoint.HasValue || !this.upperTestPoint.HasValue)
                return null;

            var dictionary = usePdc ? cursor.PdcValues : cursor.DpdcValues;
            if (!dictionary.TryGetValue(lowerTestPoint.Value, out var lower))
                return null;

            if (this.lowerTestPoint.Equals(this.upperTestPoint))
                return lower.GetResultValue(column.ResultView, column.AxisNumber);

            if (!dictionary.TryGetValue(upperTestPoint.Value, out var upper))
                return null;

            this.DisplayResolution = this.column.DisplayResolution;
            var lowerValue = lower.GetResultValue(column.ResultView, column.AxisNumber);
            var upperValue = upper.GetResultValue(column.ResultView, column.AxisNumber);
            return Cursor.TestPoint.Interpolate(this.lowerTestPoint.Value, this.upperTestPoint.Value, lowerValue, upperValue);
        }

        /// <summary>
        /// Acts only on polarization-index columns. It takes the index straight from the cursor,
        /// with no test-point bracketing, and builds a formatter only for a non-null value and a
        /// non-empty format string.
        /// </summary>
        private void UpdatePolarizationIndex()
        {
            if (this.column == null)
                return;

            if (IsPolarizationIndex(column))
            {
                this.Value = this.cursor?.PolarizationIndex;
                if (this.Value != null && this.column?.FormatString.Length > 0)
                    this.AsString = () => ((double)this.Value.Value).ToString(this.column.FormatString);
                else
                    this.AsString = null;
                this.DisplayResolution = this.column?.DisplayResolution;
            }
        }

        /// <summary>
        /// Uses the data result view of the measurement chart settings when the cursor shows the
        /// measurement chart, and that of the reference chart settings otherwise, including when
        /// the cursor is null.
        /// </summary>
        private ResultView GetResultView()
        {
            return this.cursor?.ChartView == ChartView.Measurement
                ? this.MeasurementManager.ChartSettings.DataResultView
                : this.MeasurementManager.ReferenceChartSettings.DataResultView;
        }
        #endregion
    }
}
