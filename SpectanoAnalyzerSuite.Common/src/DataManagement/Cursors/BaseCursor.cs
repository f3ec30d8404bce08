/*
 * Links a user-set test point, such as a temperature, to one measurement's corrected FDS, PDC and
 * DPDC values, its polarization index and its line style, and raises each change both as
 * PropertyChanged and as a prioritized global event. A cursor made through the public constructor
 * is a root; AddOrGetCursor makes descendant cursors for further measurements that share its Id
 * and follow its test point, unit and display resolution. When the root's TestPoint changes, its
 * own handler pushes the value into its test point cell, into every registered descendant and into
 * every grid cell so they re-evaluate. Cells stays null until PrepareCells runs, and cell updates
 * skip it until then.
 */
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Interfaces;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.CursorGrid.Interfaces;
using SolbeLor.Tools.GUI.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Settings;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Cursors
{
    /// <summary>
    /// Cursors are set on evaluation values to get the evaluation results corresponding to
    /// a measured temperature. Cursors are meant to be changed by the user. They also give
    /// the option to design own cursor classes to perform a different evaluation.
    /// </summary>
    public class BaseCursor : ICursor, IGlobalNotifyPropertyChanged, INotifyPropertyChanged, IBalloonTipHost
    {
        #region Property and field definitions

        /// <summary>
        /// A grid cell which holds information about the set temperature which should 
        /// be evaluated.
        /// </summary>

        private readonly CursorGridCell testPointCell;

        /// <summary>
        /// The GlobalDataManager is something global content is passed through. It should be
        /// used to store global contents including, but not limited to user settings,
        /// app internal information, window structure and logfile filepath.
        /// </summary>
        private readonly GlobalDataManager globalDataManager;

        /// <summary>
        /// Indicates whether this item is enabled. Only enabled items
        /// will be visible anywhere.
        /// </summary>
        private bool idIsEnabled;

        /// <summary>
        /// Indicates whether IsEnabled can be modified by the user.
        /// </summary>
        private bool idIsEnabledChangeable;

        /// <summary>
        /// The title of this item. This property is the display name.
        /// </summary>
        private string idTitle;

        /// <summary>
        /// The value of the test point cell.
        /// </summary>
        private double idTestPoint;

        /// <summary>
        /// The unit of the testpoint value.
        /// </summary>
        private string idTestPointUnit;

        /// <summary>
        /// Backing fields of ShowBalloonTip and BalloonTipContent; changing either raises
        /// PropertyChanged so a bound balloon tip can show or hide.
        /// </summary>
        private bool isShowBalloonTip;
        private object balloonTipContent;

        /// <summary>
        /// The line style associated with this item.
        /// </summary>
        private LineStyle style;

        /// <summary>
        /// The ID of the cursor.
        /// </summary>
        private Guid id;

        /// <summary>
        /// Holds the information about all FDS data points to be evaluated if the cursors performs further evaluation.
        /// </summary>
        private ObservableDictionary<double, FdsMeasurementResult> idFdsValues;

        /// <summary>
        /// Holds the information about all PDC data points to be evaluated if the cursors performs further evaluation.
        /// </summary>
        private ObservableDictionary<double, PdcMeasurementResult> idPdcValues;

        /// <summary>
        /// Holds the information about all DPDC data points to be evaluated if the cursors performs further evaluation.
        /// </summary>
        private ObservableDictionary<double, PdcMeasurementResult> idDpdcValues;

        /// <summary>
        /// Stays null when there is no measurement or the measurement's trace has no raw values.
        /// </summary>
        private double? polarizationIndex;
        /// <summary>
        /// The list of cells associated with this cursor.
        /// </summary>
        private ICursorGridCell[] cells;

        /// <summary>
        /// The measurement instance this cursor instance belongs to.
        /// </summary>
        private Measurement measurement;

        /// <summary>
        /// Removes the polarization index handler from the raw values it was added to.
        /// </summary>
        private Action detachRawValuesHandler;

        #endregion

        #region Property definitions

        /// <summary>
        /// Like the setters that follow, this returns early on an unchanged value, so notifications
        /// fire only on real changes. That matters for descendants, whose TestPoint is set both by
        /// their subscription to the root and by SynchronizeTestCells: whichever runs second finds
        /// the value unchanged and causes no second re-evaluation.
        /// </summary>
        public bool IsEnabled
        {
            get => idIsEnabled;
            set
            {
                if (idIsEnabled == value)
                {
                    return;
                }

                idIsEnabled = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Excluded from XML serialization; the root constructor sets it to false and descendants
        /// copy it from their parent.
        /// </summary>
        [XmlIgnore]
        public bool IsEnabledChangeable
        {
            get => idIsEnabledChangeable;
            protected set
            {
                if (idIsEnabledChangeable == value)
                {
                    return;
                }

                idIsEnabledChangeable = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => idTitle;
            set
            {
                // Titles are compared ordinally, so a change only in letter case still counts as a
                // change.
                if (string.Equals(idTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                idTitle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not serialized; it starts at 4 from its field initializer and is copied into the test
        /// point cell on every synchronization.
        /// </summary>
        [XmlIgnore]
        public int DisplayResolution
        {
            get => displayResolution;
            set
            {
                if (displayResolution == value)
                {
                    return;
                }

                displayResolution = value;
                OnPropertyChanged();
            }
        }

        public double TestPoint
        {
            get => idTestPoint;
            set
            {
                // Exact floating-point comparison: any difference, however small, raises
                // PropertyChanged and so triggers a full cell update through
                // Cursor_PropertyChanged.
                if (idTestPoint == value)
                {
                    return;
                }

                idTestPoint = value;
                OnPropertyChanged();
            }
        }

        public string TestPointUnit
        {
            get => idTestPointUnit;
            set
            {
                if (string.Equals(idTestPointUnit, value, StringComparison.Ordinal))
                {
                    return;
                }

                idTestPointUnit = value;
                OnPropertyChanged();
            }
        }

        public bool ShowBalloonTip
        {
            get => isShowBalloonTip;
            set
            {
                if (isShowBalloonTip == value)
                {
                    return;
                } 

                isShowBalloonTip = value;
                OnPropertyChanged();
            }
        }

        public object BalloonTipContent
        {
            get => balloonTipContent;
            set
            {
                if (Equals(balloonTipContent, value))
                {
                    return;
                }

                balloonTipContent = value;
                OnPropertyChanged();
            }
        }

        public System.Windows.Controls.ContextMenu ContextMenu { get; }

        /// <summary>
        /// Unsubscribes from the old style before swapping, so only the current style forwards its
        /// changes; a replaced style that stayed subscribed would keep raising Style.*
        /// notifications on this cursor.
        /// </summary>
        public LineStyle Style
        {
            get => style;
            set
            {
                if (style == value)
                {
                    return;
                }

                if (style != null)
                {
                    style.PropertyChanged -= Style_PropertyChanged;
                }

                style = value;
                OnPropertyChanged();

                if (style != null)
                {
                    style.PropertyChanged += Style_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Always false, so the line style cannot be edited through this cursor; it comes from the
        /// measurement's trace in SetMeasurement.
        /// </summary>
        public bool IsStyleChangeable => false;

        /// <summary>
        /// The ID of this cursor.
        /// </summary>
        public Guid Id
        {
            // Descendants copy this Id from their root, so all cursors of one group share the same
            // Id.
            get => id;
            set
            {
                if (EqualityComparer<Guid>.Default.Equals(id, value))
                {
                    return;
                }

                id = value;
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<double, FdsMeasurementResult> FdsValues
        {
            get => idFdsValues;
            set
            {
                if (Equals(idFdsValues, value))
                {
                    return;
                }

                idFdsValues = value;
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<double, PdcMeasurementResult> PdcValues
        {
            get => idPdcValues;
            set
            {
                if (Equals(idPdcValues, value))
                {
                    return;
                }

                idPdcValues = value;
                OnPropertyChanged();
            }
        }

        public ObservableDictionary<double, PdcMeasurementResult> DpdcValues
        {
            get => idDpdcValues;
            set
            {
                if (Equals(idDpdcValues, value))
                {
                    return;
                }

                idDpdcValues = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept current by the raw values handler attached in SetMeasurement, not only when a
        /// measurement is assigned.
        /// </summary>
        public double? PolarizationIndex
        {
            get => polarizationIndex;
            set
            {
                if (Equals(polarizationIndex, value))
                {
                    return;
                }

                polarizationIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Assigned once in the constructor; descendants take the root's view rather than the view
        /// argument.
        /// </summary>
        [XmlIgnore]
        public ChartView ChartView { get; }

        [XmlIgnore]
        public ICursorGridCell TestPointCell => testPointCell;

        /// <summary>
        /// Null until PrepareCells runs; SynchronizeTestCells skips any cursor whose Cells is still
        /// null.
        /// </summary>
        [XmlIgnore]
        public ICursorGridCell[] Cells
        {
            get => cells;
            protected set
            {
                if (Equals(cells, value))
                {
                    return;
                }

                cells = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Only SetMeasurement and RemoveCursor assign this.
        /// </summary>
        public Measurement Measurement
        {
            get => measurement;
            private set
            {
                if (Equals(measurement, value))
                {
                    return;
                }

                measurement = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor and destructor definitions

        /// <summary>
        /// Creates a root cursor: passing a null parent makes the private constructor give it a new
        /// Id and its own descendant list.
        /// </summary>
        public BaseCursor(Measurement measurement, GlobalDataManager dataManager, ChartView view)
            : this(measurement, dataManager, view, null)
        {
        }

        #endregion

        #region BaseCursor(Measurement measurement, GlobalDataManager dataManager, ChartView view, BaseCursor cursor)

        /// <summary>
        /// Field initializers run before the constructor body, so the test point cell created there
        /// already gets this resolution of 4.
        /// </summary>
        private int displayResolution = 4;
        /// <summary>
        /// Cursors for other measurements created through AddOrGetCursor; it is filled only on the
        /// cursor passed as parent.
        /// </summary>
        private readonly List<BaseCursor> descendants = new List<BaseCursor>();

        /// <summary>
        /// A null cursor creates a root; a non-null cursor creates a descendant that follows that
        /// cursor and registers itself in its descendant list.
        /// </summary>
        private BaseCursor(Measurement measurement, GlobalDataManager dataManager, ChartView view, BaseCursor cursor)
        {
            // set up the property changed event for this cursor  
            PropertyChangedWithPriority = new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority), null);
            // Assigned before the cells are created, since each CursorGridCell receives it.
            globalDataManager = dataManager;

            if (cursor == null)
            {
                Id = Guid.NewGuid();
                IsEnabled = true;
                IsEnabledChangeable = false;
                ChartView = view;
                // TestPointUnit is still unset at this point; later unit changes reach the cell
                // through Cursor_PropertyChanged and UpdateTestPointUnit.
                testPointCell = new CursorGridCell(globalDataManager)
                {
                    IsEditable = true,
                    Unit = TestPointUnit,
                    DisplayResolution = DisplayResolution,
                    Cursor = this
                };
                testPointCell.Initialize();
                // Subscribed only after testPointCell exists, because the handler writes to that
                // cell.
                PropertyChanged += Cursor_PropertyChanged;
                descendants.Clear();
            }
            else
            {
                // Shares the parent's Id, so root and descendant identify as the same cursor.
                Id = cursor.Id;
                IsEnabledChangeable = cursor.IsEnabledChangeable;
                IsEnabled = cursor.IsEnabled;
                ChartView = cursor.ChartView;
                testPointCell = new CursorGridCell(globalDataManager)
                {
                    IsEditable = true,
                    Unit = TestPointUnit,
                    DisplayResolution = DisplayResolution,
                    Cursor = this
                };
                testPointCell.Initialize();
                // Subscribed before the unit and test point are copied, so copying them also
                // updates this cursor's own test point cell.
                PropertyChanged += Cursor_PropertyChanged;
                TestPointUnit = cursor.TestPointUnit;
                TestPoint = cursor.TestPoint;

                // Keeps this descendant in step with its parent; when TestPoint changes the unit
                // is copied first, so the new value is shown with the parent's current unit.
                cursor.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(TestPointUnit))
                    {
                        TestPointUnit = cursor.TestPointUnit;
                    }

                    if (e.PropertyName == nameof(DisplayResolution))
                    {
                        DisplayResolution = cursor.DisplayResolution;
                    }

                    if (e.PropertyName == nameof(TestPoint))
                    {
                        TestPointUnit = cursor.TestPointUnit;
                        TestPoint = cursor.TestPoint;
                    }
                };

                // Registration is what lets the parent reach this cursor in SynchronizeTestCells,
                // UpdateTestPointUnit, RemoveCursor and AddOrGetCursor.
                cursor.descendants.Add(this);
            }

            // Runs last, after the test point cell exists, so the title, values, polarization
            // index and style notifications all come from a finished cursor.
            SetMeasurement(measurement);
        }

        #endregion
        /// <summary>
        /// If a descendant holds the measurement, only that descendant is dropped. Otherwise the
        /// root gives up its own measurement: with descendants B and C it takes over B's
        /// measurement and keeps only C; with none left it clears Measurement.
        /// </summary>
        public void RemoveCursor(Measurement measurement)
        {
            var descendant = descendants.Find(d => d.Measurement == measurement);
            if (descendant != null)
            {
                descendants.Remove(descendant);
                return;
            }

            var first = descendants.FirstOrDefault();
            if (first == null)
            {
                // Only Measurement is cleared here; title, values and style keep what the last
                // SetMeasurement assigned.
                Measurement = null;
                return;
            }

            descendants.Remove(first);
            // SetMeasurement also moves the polarization index handler to the raw values of the
            // adopted measurement.
            SetMeasurement(first.Measurement);
        }
        /// <summary>
        /// Cleared descendants no longer get test point or unit pushes from this cursor's
        /// synchronization.
        /// </summary>
        public void ClearCursors()
        {
            descendants?.Clear();
        }
        /// <summary>
        /// Reuses the descendant already holding this measurement, compared with ==, or builds one;
        /// the constructor registers the new one, so nothing is added here.
        /// </summary>
        public BaseCursor AddOrGetCursor(Measurement measurement)
        {
            var descendant = descendants.Find(d => d.Measurement == measurement);
            if (descendant == null)
            {
                descendant = new BaseCursor(measurement, globalDataManager, ChartView, this);
            }
            descendant.TestPointUnit = TestPointUnit;
            descendant.TestPoint = TestPoint;
            descendant.DisplayResolution = DisplayResolution;
            // Called directly because the copies above may all be unchanged for a reused
            // descendant, and unchanged setters raise nothing to trigger the update.
            descendant.UpdateTestPointValue();
            return descendant;
        }

        #region INotifyPropertyChanged members

        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name. The prioritized global event is
        /// raised first, and its return value is what is handed on to PropertyChanged's Raise.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Raise(this, PropertyChangedWithPriority.Raise(this, propertyName));
        }

        #endregion

        #region Public method definitions

        /// <summary>
        /// Each value is read through null-conditional access, so a null measurement, trace or
        /// value set leaves the matching property null instead of throwing.
        /// </summary>
        public void SetMeasurement(Measurement measurement)
        {
            // set the title
            Measurement = measurement;
            Title = measurement?.MeasurementName;
            FdsValues = measurement?.Trace?.CorrectedValues?.FdsValues;
            PdcValues = measurement?.Trace?.CorrectedValues?.PolarizationValues;
            PolarizationIndex = measurement?.Trace?.RawValues?.PolarizationIndex;
            // The previous measurement's handler is detached before a new one is attached, so only
            // the current measurement's raw values can change PolarizationIndex.
            detachRawValuesHandler?.Invoke();
            detachRawValuesHandler = null;
            if (measurement?.Trace?.RawValues != null)
            {
                var rawValues = measurement.Trace.RawValues;
                // Re-reads the index through the measurement on each change rather than using a
                // stored value.
                PropertyChangedEventHandler rawValuesHandler = (sender, args) =>
                {
                    if (args.PropertyName == nameof(TraceValues.PolarizationIndex))
                    {
                        // update the polarization index
                        PolarizationIndex = measurement.Trace?.RawValues?.PolarizationIndex;
                    }
                };
                rawValues.PropertyChanged += rawValuesHandler;
                // Captures the exact raw values instance it subscribed to, so detaching works even
                // if the trace later holds other raw values.
                detachRawValuesHandler = () => rawValues.PropertyChanged -= rawValuesHandler;
            }

            DpdcValues = measurement?.Trace?.CorrectedValues?.DepolarizationValues;
            // Without a trace style, a new LineStyle keeps the previous style's color, read before
            // the assignment, or black when there was none.
            Style = measurement?.Trace?.Style ?? new LineStyle
            {
                Color = Style?.Color ?? System.Windows.Media.Colors.Black
            };
        }

        /// <summary>
        /// Slots are laid out by column Index, not by list position. With indexes 0, 2 and 5 the
        /// array has length 6, slots 1, 3 and 4 stay null, and a repeated index keeps the last
        /// column's cell. With no columns it has length 0.
        /// </summary>
        public void PrepareCells(IEnumerable<IColumn> columns)
        {
            if (columns == null)
            {
                throw new ArgumentNullException(nameof(columns));
            }

            // Materialized once, because the columns are enumerated twice, for Max and for
            // ForEach.
            var cols = columns as List<IColumn> ?? columns.ToList();
            // Cells raises PropertyChanged here, before the loop below has filled the new array.
            Cells = new ICursorGridCell[cols.Count > 0 ? cols.Max(c => c.Index) + 1 : 0];
            cols.ForEach(c => Cells[c.Index] = GetValue(c));
        }

        /// <summary>
        /// Returns null for columns that are not CursorGridColumn, which leaves their slot empty in
        /// PrepareCells.
        /// </summary>
        public ICursorGridCell GetValue(IColumn column)
        {
            if (!(column is CursorGridColumn cgc))
            {
                return null;
            }

            var cell = new CursorGridCell(globalDataManager)
            {
                IsEditable = column.IsEditable,
                DisplayResolution = cgc.DisplayResolution,
                Unit = cgc.Unit,
                Cursor = this,
                Column = column
            };
            // Initialize runs after every property is set, so the cell starts with its column,
            // unit and resolution.
            cell.Initialize();
            return cell;
        }

        /// <summary>
        /// Virtual so derived cursors can run their own evaluation when the test point changes.
        /// </summary>
        public virtual void UpdateTestPointValue()
        {
            SynchronizeTestCells(TestPoint);
        }

        #endregion

        #region Private method definitions

        /// <summary>
        /// Reacts to TestPoint and TestPointUnit only and ignores all other property names.
        /// </summary>
        protected void Cursor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(TestPoint))
            {
                UpdateTestPointValue();
            }
            else if (e.PropertyName == nameof(TestPointUnit))
            {
                UpdateTestPointUnit();
            }
        }

        private void UpdateTestPointUnit()
        {
            // Descendants' cells are set here too, in addition to whatever their own subscriptions
            // to this cursor do.
            testPointCell.Unit = TestPointUnit;
            descendants.ForEach(d => d.testPointCell.Unit = TestPointUnit);
        }

        private void SynchronizeTestCells(double cursorValue)
        {
            try
            {
                // AsString is reset before Value is set.
                testPointCell.AsString = null;
                testPointCell.Value = cursorValue;
                testPointCell.DisplayResolution = DisplayResolution;

                // Descendants are updated before this cursor's own cells; the return inside the
                // lambda skips only a descendant whose cells are not yet prepared.
                descendants.ForEach(d =>
                {
                    // set the test point value
                    d.TestPoint = cursorValue;

                    // get the cells
                    var cells = d.Cells;
                    if (cells == null)
                    {
                        return;
                    }

                    // get cursor grid cells
                    var gridCells = cells.OfType<CursorGridCell>().ToList();

                    // update the test point
                    gridCells.ForEach(c => c.UpdateTestPoint());
                });
                
                if (Cells == null)
                {
                    return;
                }

                // Only CursorGridCell entries are updated, so empty null slots left by
                // PrepareCells are passed over.
                foreach (var cell in Cells.OfType<CursorGridCell>())
                {
                    cell.UpdateTestPoint();
                }
            }
            catch (ArgumentOutOfRangeException exp)
            {
                // An ArgumentOutOfRangeException is logged under the Chart category and stops the
                // rest of the synchronization; the message is built lazily by the lambda.
                Log.Write(() => exp.ToString(), "Chart", LogLevel.Error, this, exp);
            }
        }

        /// <summary>
        /// Is called if the style of any cursor changes.
        /// </summary>
        /// <param name="sender">LineStyle</param>
        /// <param name="e">PropertyChanged event arguments</param>
        private void Style_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards a style change as, for example, "Style.Color", so listeners on the cursor
            // can tell a style detail from the Style property itself.
            OnPropertyChanged("Style." + e.PropertyName);
        }

        #endregion
    }
}
