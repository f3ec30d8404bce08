/*
 * Keeps a cursor grid's rows and columns in step with the measurements of two chart views,
 * measurement and air reference, and holds each view's X-axis cursor position. Row additions,
 * removals and visibility changes are queued as (RowState, Measurement) tuples; buffered
 * subscriptions drain them on the main window's dispatcher under one lock, showing or hiding rows
 * and raising CursorGridStructureChanged. Positions are stored per view and per frequency or time
 * axis, recalculated from axis limits when settings change, and pushed into the cursor's
 * TestPoint. Initialize must run first; cursors and rows are built once the global data manager
 * reports ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Media;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.CommonGUI.Enumerations;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.CursorGrid.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement.Cursors;
using SpectanoAnalyzerSuite.Common.DataManagement.Helper;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.Settings;

namespace SpectanoAnalyzerSuite.Common.DataManagement
{
    /// <summary>
    /// The grid shows one view at a time. Rows and Columns are shared by both views and are rebuilt
    /// whenever UpdateGrid switches CurrentChartView. Dispose removes every handler that Initialize
    /// and InitializeManager attach.
    /// </summary>
    public class CursorGridManager : DataManagerBase<GlobalDataManager>
    {
        #region Fields

        private TracesManager tracesManager;
        private MeasurementsManager measurementsManager;
        private GeneralSettingsManager generalSettingsManager;
        /// <summary>
        /// Counts FDS values that arrive at or below the measurement cursor's frequency since the
        /// sweep was last above it. FdsUpdated refreshes the cursor only when this counter becomes
        /// exactly 1, so each downward crossing of the cursor triggers one refresh rather than one
        /// per value.
        /// </summary>
        private int fdsUpdateRequiredTopDown;
        /// <summary>
        /// PDC counterpart of the FDS counter. It counts values at or after the cursor time since
        /// the last value before it, and PdcUpdated refreshes only when the count becomes 1.
        /// </summary>
        private int pdcUpdateRequiredBottomUp;
        /// <summary>
        /// Maps each measurement shown in the measurement view to its row cursor. ShowRow and
        /// HideRow use it to reject duplicates, to find the row to remove and, through
        /// ConvertToRowIndex, to find where a new row goes.
        /// </summary>
        private Dictionary<Measurement, BaseCursor> measurementToRowTable;
        /// <summary>
        /// Same mapping for the air-reference view. It is kept apart from the measurement table, so
        /// one measurement can appear in both views.
        /// </summary>
        private Dictionary<Measurement, BaseCursor> referenceMeasurementToRowTable;
        /// <summary>
        /// Held so that Dispose can remove exactly this subscription from the ready event.
        /// </summary>
        private GlobalEventHandler globalDataManagerReadyHandler;

        #endregion

        #region Events

        /// <summary>
        /// Raised with the current view after rows are shown or hidden. A drained batch raises it
        /// once; a single ShowRow or HideRow call raises it only when raiseStructureChanged is
        /// true.
        /// </summary>
        public GlobalEvent<EventArgs<ChartView>> CursorGridStructureChanged { get; }
        #endregion

        #region Properties

        public ObservableCollectionExtended<IColumn> Columns { get; } =
            new ObservableCollectionExtended<IColumn>();

        /// <summary>
        /// Holds the row cursors of whichever view is current. When rows exist, the view's root
        /// cursor (MeasurementCursor or AirReferenceCursor) is among them, added by ShowRow or
        /// ShowReferenceRow when the grid was empty.
        /// </summary>
        public ObservableCollectionExtended<BaseCursor> Rows { get; } =
            new ObservableCollectionExtended<BaseCursor>();

        private BaseCursor MeasurementCursor_Backing;
        /// <summary>
        /// Root cursor of the measurement view. It is assigned only in InitializeCursors, and only
        /// while it is still null. It also owns the child cursors created for later rows through
        /// AddOrGetCursor.
        /// </summary>
        public BaseCursor MeasurementCursor
        {
            get
            {
                return MeasurementCursor_Backing;
            }
            private set
            {
                // Skips the notification when the same cursor is assigned again.
                if (Equals(MeasurementCursor_Backing, value))
                {
                    return;
                }

                MeasurementCursor_Backing = value;
                OnPropertyChanged("MeasurementCursor");
            }
        }

        private BaseCursor AirReferenceCursor_Backing;
        /// <summary>
        /// Root cursor of the air-reference view. It starts without a measurement and is bound to
        /// one only when ShowReferenceRow finds the grid empty.
        /// </summary>
        public BaseCursor AirReferenceCursor
        {
            get
            {
                return AirReferenceCursor_Backing;
            }
            private set
            {
                if (Equals(AirReferenceCursor_Backing, value))
                {
                    return;
                }

                AirReferenceCursor_Backing = value;
                OnPropertyChanged("AirReferenceCursor");
            }
        }

        /// <summary>
        /// Exposes the position of the view shown now. Reads and writes are routed to the
        /// measurement pair or to the air-reference pair, depending on CurrentChartView.
        /// </summary>
        public double CursorPosition
        {
            get
            {
                return (CurrentChartView == ChartView.Measurement) ?
                    MeasurementCursorPosition :
                    AirReferenceCursorPosition;
            }

            set
            {
                // Compares against the routed getter, so writing the value that is already in
                // effect raises nothing.
                if (CursorPosition == value)
                {
                    return;
                }

                if (CurrentChartView == ChartView.Measurement)
                {
                    MeasurementCursorPosition = value;
                }
                else
                {
                    AirReferenceCursorPosition = value;
                }

                OnPropertyChanged("CursorPosition");
            }
        }

        /// <summary>
        /// Position for the measurement chart: TimeCursorPosition while that chart shows PdcIpol,
        /// and FrequencyCursorPosition for every other result view. The setter writes the matching
        /// field, whose own setter raises the notification that CursorGridManager_PropertyChanged
        /// turns into a TestPoint update.
        /// </summary>
        public double MeasurementCursorPosition
        {
            get
            {
                return (measurementsManager.ChartSettings.DataResultView == ResultView.PdcIpol) ?
                    TimeCursorPosition :
                    FrequencyCursorPosition;
            }

            set
            {
                if (MeasurementCursorPosition == value)
                {
                    return;
                }

                if (measurementsManager.ChartSettings.DataResultView != ResultView.PdcIpol)
                {
                    FrequencyCursorPosition = value;
                }
                else
                {
                    TimeCursorPosition = value;
                }

                OnPropertyChanged("CursorPosition");
                OnPropertyChanged("MeasurementCursorPosition");
            }
        }

        /// <summary>
        /// Starts at -1 until CalculateDefaultCursorPosition assigns a value derived from axis
        /// limits. InitializeCursors calls that method before it creates the cursors.
        /// </summary>
        private double frequencyCursorPosition = -1;
        public double FrequencyCursorPosition
        {
            get
            {
                return frequencyCursorPosition;
            }

            set
            {
                if (frequencyCursorPosition == value)
                {
                    return;
                }

                frequencyCursorPosition = value;
                // MeasurementCursorPosition and CursorPosition are both computed from this field,
                // so they are announced as well to keep bindings on them current.
                OnPropertyChanged("MeasurementCursorPosition");
                OnPropertyChanged("CursorPosition");
                // CursorGridManager_PropertyChanged listens for this name, not for the derived
                // names, and copies the new value into MeasurementCursor.TestPoint.
                OnPropertyChanged("FrequencyCursorPosition");
            }
        }

        private double timeCursorPosition = -1;
        public double TimeCursorPosition
        {
            get
            {
                return timeCursorPosition;
            }

            set
            {
                if (timeCursorPosition == value)
                {
                    return;
                }

                timeCursorPosition = value;
                OnPropertyChanged("MeasurementCursorPosition");
                OnPropertyChanged("CursorPosition");
                OnPropertyChanged("TimeCursorPosition");
            }
        }

        /// <summary>
        /// Air-reference counterpart of MeasurementCursorPosition. It is selected by
        /// ReferenceChartSettings.DataResultView, so the two charts can sit on different axes at
        /// the same time.
        /// </summary>
        public double AirReferenceCursorPosition
        {
            get
            {
                return (measurementsManager.ReferenceChartSettings.DataResultView == ResultView.PdcIpol) ?
                    AirReferenceTimeCursorPosition :
                    AirReferenceFrequencyCursorPosition;
            }

            set
            {
                if (AirReferenceCursorPosition == value)
                {
                    return;
                }

                if (measurementsManager.ReferenceChartSettings.DataResultView != ResultView.PdcIpol)
                {
                    AirReferenceFrequencyCursorPosition = value;
                }
                else
                {
                    AirReferenceTimeCursorPosition = value;
                }

                OnPropertyChanged("CursorPosition");
                OnPropertyChanged("AirReferenceCursorPosition");
            }
        }

        /// <summary>
        /// Starts at -1, like the measurement positions, until CalculateDefaultCursorPosition
        /// assigns a value for the reference chart.
        /// </summary>
        private double airReferenceFrequencyCursorPosition = -1;
        public double AirReferenceFrequencyCursorPosition
        {
            get
            {
                return airReferenceFrequencyCursorPosition;
            }

            set
            {
                if (airReferenceFrequencyCursorPosition == value)
                {
                    return;
                }

                airReferenceFrequencyCursorPosition = value;
                OnPropertyChanged("AirReferenceCursorPosition");
                OnPropertyChanged("CursorPosition");
                // This name, and AirReferenceTimeCursorPosition, are the ones that make
                // CursorGridManager_PropertyChanged update AirReferenceCursor.TestPoint.
                OnPropertyChanged("AirReferenceFrequencyCursorPosition");
            }
        }

        private double airReferenceTimeCursorPosition = -1;
        public double AirReferenceTimeCursorPosition
        {
            get
            {
                return airReferenceTimeCursorPosition;
            }

            set
            {
                if (airReferenceTimeCursorPosition == value)
                {
                    return;
                }

                airReferenceTimeCursorPosition = value;
                OnPropertyChanged("AirReferenceCursorPosition");
                OnPropertyChanged("CursorPosition");
                OnPropertyChanged("AirReferenceTimeCursorPosition");
            }
        }

        /// <summary>
        /// View currently shown in the grid. It is set only by UpdateGrid. AddRow and
        /// AddAirReferenceRow ignore measurements that belong to the other view.
        /// </summary>
        private ChartView CurrentChartView_Backing;
        public ChartView CurrentChartView
        {
            get
            {
                return CurrentChartView_Backing;
            }
            private set
            {
                if(CurrentChartView_Backing == value)
                {
                    return;
                }

                CurrentChartView_Backing = value;
                // The getter of CursorPosition depends on the view, so a view change also changes
                // CursorPosition even though no stored value moved.
                OnPropertyChanged("CursorPosition");
                OnPropertyChanged("CurrentChartView");
            }
        }

        #endregion

        #region VisibilityCollectors

        /// <summary>
        /// Pending row changes for the measurement view. AddRow, RemoveRow and
        /// Measurement_PropertyChanged append tuples under traceVisibilityLock. The buffered
        /// subscription made in SubscribeVisibilityCollectors passes batches to
        /// TraceVisibilityCollectorHandler, which clears the collector after it has processed them.
        /// </summary>
        private readonly ObservableCollection<Tuple<RowState, Measurement>> traceVisibilityCollector =
            new ObservableCollection<Tuple<RowState, Measurement>>();

        /// <summary>
        /// Pending row changes for the air-reference view. It is filled by AddAirReferenceRow,
        /// RemoveReferenceRow and ReferenceMeasurement_PropertyChanged, and drained by
        /// ReferenceTraceVisibilityCollectorHandler.
        /// </summary>
        private readonly ObservableCollection<Tuple<RowState, Measurement>> referenceTraceVisibilityCollector =
            new ObservableCollection<Tuple<RowState, Measurement>>();

        /// <summary>
        /// One lock guards both collectors, and also the row updates made by both drain handlers. A
        /// tuple therefore cannot be appended while a batch is being applied and the collector
        /// cleared.
        /// </summary>
        private readonly object traceVisibilityLock = new object();

        /// <summary>
        /// Value-stream subscriptions per measurement. UnsubscribeMeasurementValuesListeners
        /// disposes and empties a measurement's list but keeps its key, so a later subscribe reuses
        /// that entry.
        /// </summary>
        private readonly Dictionary<Measurement, List<IDisposable>> subscribedMeasurementListeners =
            new Dictionary<Measurement, List<IDisposable>>();

        /// <summary>
        /// Disposable handles of the two buffered collector subscriptions. UpdateGrid disposes them
        /// and then recreates them around its reconciliation.
        /// </summary>
        private readonly List<IDisposable> subscribedVisibilityCollectors = new List<IDisposable>();

        #endregion

        public CursorGridManager()
        {
            this.CursorGridStructureChanged = new GlobalEvent<EventArgs<ChartView>>(this, "CursorGridStructureChanged");
        }

        #region Functions

        #region Public

        /// <summary>
        /// Order of setup: base initialization, collector subscriptions, the handler for this
        /// object's own PropertyChanged, then the manager lookups and the chart-settings handlers.
        /// Cursor creation, row filling and test-point setup are deferred to the global ready
        /// event.
        /// </summary>
        public override void Initialize(GlobalDataManagerBase globalDataManager)
        {
            base.Initialize(globalDataManager);

            SubscribeVisibilityCollectors();

            PropertyChanged += CursorGridManager_PropertyChanged;
            InitializeManager();

            // InitializeCursors has to run before the two dependent initializers. Both of them
            // dereference MeasurementCursor and AirReferenceCursor, through ShowRow,
            // InitializeCursorTestPoint and UpdateTestPointValues.
            this.globalDataManagerReadyHandler = new GlobalEventHandler(this, o =>
                {
                    InitializeCursors();
                    InitializeTraceManagerDependentComponents();
                    InitializeMeasurementManagerDependentComponents();
                },
                EventPriorities.TracesManagerInitialized,
                true);

            SpectanoApp.Current.GlobalDataManagerReady.Subscribe(this.globalDataManagerReadyHandler);

            this.measurementToRowTable = new Dictionary<Measurement, BaseCursor>();
            this.referenceMeasurementToRowTable = new Dictionary<Measurement, BaseCursor>();

            EndInitialization();
        }

        /// <summary>
        /// Switches the grid to a view and brings that view's row table in line with the current
        /// measurements. Collector subscriptions are dropped first, so tuples queued during
        /// reconciliation are not drained halfway through. The handler is then called directly with
        /// initializeGrid true: it rebuilds rows and columns from scratch, then clears the
        /// collector, which discards the tuples queued here. Finally the subscriptions are
        /// restored.
        /// </summary>
        public void UpdateGrid(ChartView view)
        {
            UnsubscribeVisibilityCollectors();

            CurrentChartView = view;

            if (view == ChartView.AirReference)
            {
                // Keys of the reference table that are also in the measurements' collection are
                // kept. Every other key is passed to RemoveReferenceRow, and every available
                // reference measurement outside the kept set is passed to AddAirReferenceRow.
                var referenceMeasurements = new List<Measurement>(referenceMeasurementToRowTable.Keys);
                var ovelap = referenceMeasurements.Intersect(measurementsManager.Measurements.MeasurementCollection);
                // Turns the intersection into an array once, so the two Except calls below do not
                // evaluate Intersect again.
                var enumerableMeasurements = ovelap as Measurement[] ?? ovelap.ToArray();
                var deletedMeasurements = referenceMeasurements.Except(enumerableMeasurements);
                var addedMeasurements =
                    measurementsManager.AvailableReferenceMeasurements.Except(enumerableMeasurements);

                deletedMeasurements.ToList().ForEach(RemoveReferenceRow);
                addedMeasurements.ToList().ForEach(AddAirReferenceRow);

                ReferenceTraceVisibilityCollectorHandler(referenceTraceVisibilityCollector, true);
            }
            else
            {
                // Example: table keys {A, B} and collection {B, C} give overlap {B}. RemoveRow(A)
                // then unhooks A and queues its removal, and AddRow(C) hooks C and queues its
                // addition before the grid is rebuilt.
                var allMeasurements = new List<Measurement>(measurementToRowTable.Keys);
                var overlap = allMeasurements.Intersect(measurementsManager.Measurements.MeasurementCollection);
                var enumerableMeasurements = overlap as Measurement[] ?? overlap.ToArray();
                var deletedMeasurements = allMeasurements.Except(enumerableMeasurements);
                var addedMeasurements =
                    measurementsManager.Measurements.MeasurementCollection.Except(enumerableMeasurements);

                deletedMeasurements.ToList().ForEach(RemoveRow);
                addedMeasurements.ToList().ForEach(AddRow);

                TraceVisibilityCollectorHandler(traceVisibilityCollector, true);
            }

            SubscribeVisibilityCollectors();
        }

        /// <summary>
        /// Rebuilds the column set for a view. The PdcIpol result view selects the
        /// PdcCursorTableColumns members; every other view selects FdsCursorTableColumns. Each enum
        /// member is filtered through IsValidColumn and turned into a CursorGridColumn, with
        /// format, unit and resolution from its GridFormatInfoAttribute.
        /// </summary>
        public void InitializeColumns(ChartView view)
        {
            if (Columns.Any())
            {
                Columns.Clear();
            }

            var colIndex = 0;

            var chartSettings = measurementsManager.ChartSettings;
            var isNyquist = view == ChartView.Measurement ?
                            chartSettings.DataResultView == ResultView.PdcIpol :
                            measurementsManager.ReferenceChartSettings.DataResultView == ResultView.PdcIpol;
            var impedanceCalculationType = view == ChartView.Measurement ?
                                           chartSettings.ImpedanceCalculation :
                                           measurementsManager.ReferenceChartSettings.ImpedanceCalculation;
            var enumValues = Enum.GetValues(isNyquist ? typeof(PdcCursorTableColumns) : typeof(FdsCursorTableColumns));
            // The columns were already cleared above, so with no measurements loaded the grid is
            // left without any columns.
            if (tracesManager.Measurements.MeasurementCollection.FirstOrDefault() == null)
            {
                return;
            }

            var columnsToAdd = new List<IColumn>();
            foreach (var enumValue in enumValues)
            {
                // Each enum member carries its grid format info and, optionally, a display name.
                // When the display name is missing, the title falls back to the member name.
                var info = ((Enum)enumValue).GetAttribute<GridFormatInfoAttribute>();
                var display = ((Enum)enumValue).GetAttribute<DisplayAttribute>();

                if (!IsValidColumn(enumValue, info, impedanceCalculationType))
                {
                    continue;
                }

                var format = GetColumnFormat(info);
                // Index counts only the columns that pass the filter, so indexes stay contiguous
                // from 0. Only one of FdsType and PdcType carries the member; the other is left at
                // its default value.
                var column = new CursorGridColumn
                {
                    Index = colIndex++,
                    Title = (display != null) ? display.GetName() : enumValue.ToString(),
                    Tag = enumValue.ToString(),
                    MeasurementType = isNyquist ? MeasurementType.Pdc : MeasurementType.Fds,
                    FdsType = isNyquist ? default(FdsCursorTableColumns) : (FdsCursorTableColumns)enumValue,
                    PdcType = isNyquist ? (PdcCursorTableColumns)enumValue : default(PdcCursorTableColumns),
                    DisplayResolution = format.Item2,
                    Unit = format.Item3,
                    FormatString = format.Item1,
                    IsEditable = false,
                    UpdateProvider = info.UpdateProvider,
                };
                SetResultViewAndAxis(column);
                columnsToAdd.Add(column);
            }

            // The filtered columns are added together, after the loop, instead of one at a time.
            Columns.AddRange(columnsToAdd);
        }

        /// <summary>
        /// Gives a cursor the dashed line style. The colour is looked up by resource key in the
        /// main window and cast to Color. A null cursor is ignored.
        /// </summary>
        public void SetCursorDefaultStyle(BaseCursor cursor)
        {
            if (cursor == null)
            {
                return;
            }

            cursor.Style = new LineStyle
            {
                Pattern = LinePattern.Dash_Dot_Dot_Dash_Dot_7px_7px_2px_1px_2px_1px_7px,
                Weight = 2,
                Color = (Color)SpectanoApp.Current.MainWindowManager.MainWindow.TryFindResource("Colors.OmicronRed")
            };
        }
        #endregion

        #region Protected

        /// <summary>
        /// Undoes the wiring done by Initialize and InitializeManager: collector subscriptions, the
        /// self PropertyChanged handler, the four chart and axis settings handlers, and the
        /// ready-event subscription. It also empties Rows and Columns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnsubscribeVisibilityCollectors();
                PropertyChanged -= CursorGridManager_PropertyChanged;
                measurementsManager.ChartSettings.PropertyChanged -= ChartSettings_PropertyChanged;
                measurementsManager.ChartSettings.AxesSettings.PropertyChanged -= AxesSettings_PropertyChanged;
                measurementsManager.ReferenceChartSettings.PropertyChanged -= ReferenceChartSettings_PropertyChanged;
                measurementsManager.ReferenceChartSettings.AxesSettings.PropertyChanged -= ReferenceAxesSettings_PropertyChanged;
                Rows?.Clear();
                Columns?.Clear();
                SpectanoApp.Current.GlobalDataManagerReady.Remove(this.globalDataManagerReadyHandler);
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private

        /// <summary>
        /// Applies three filters to a column. A column tied to the other circuit type is rejected,
        /// so in a parallel-circuit view a column marked SerialCircuit is dropped, while columns
        /// marked with any other value stay. A column whose enum name contains the loss-angle label
        /// that is not selected is rejected. A column whose name contains "Specific" is kept only
        /// when the selected test cell is of disk type.
        /// </summary>
        private bool IsValidColumn(object column, GridFormatInfoAttribute info, ImpedanceCalculationType circuit)
        {
            if ((circuit == ImpedanceCalculationType.ParallelCircuit && info.ImpedanceCalculation == ImpedanceCalculationType.SerialCircuit) ||
                (circuit == ImpedanceCalculationType.SerialCircuit && info.ImpedanceCalculation == ImpedanceCalculationType.ParallelCircuit))
            {
                return false;
            }
            if ((Properties.Settings.Default.ConfigLossAngleResult == LossAngleResult.PowerFactor && column.ToString().Contains("TanDelta")) ||
                (Properties.Settings.Default.ConfigLossAngleResult == LossAngleResult.TanDelta && column.ToString().Contains("PowerFactor")))
            {
                return false;
            }
            var selectedTestCellId = generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId;
            var isTestCellDisk = GlobalDataManager.SpectanoApp.GlobalDataManager
                .Get<TestCellsManager>().IsDiskType(selectedTestCellId);
            if (column.ToString().Contains("Specific") && !isTestCellDisk)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies the ResultView and AxisNumber from the ResultViewAxisAttribute of the column's
        /// FDS or PDC enum member. When that member has no such attribute, the column keeps its
        /// defaults.
        /// </summary>
        private static void SetResultViewAndAxis(CursorGridColumn col)
        {
            if (col.MeasurementType == MeasurementType.Fds)
            {
                var attribute = (ResultViewAxisAttribute)col.FdsType.GetAttribute<ResultViewAxisAttribute>();
                if (attribute == null)
                {
                    return;
                }

                col.ResultView = attribute.ResultView;
                col.AxisNumber = attribute.AxisNumber;
            }
            else
            {
                var attribute = (ResultViewAxisAttribute)col.PdcType.GetAttribute<ResultViewAxisAttribute>();
                if (attribute == null)
                {
                    return;
                }

                col.ResultView = attribute.ResultView;
                col.AxisNumber = attribute.AxisNumber;
            }
        }

        /// <summary>
        /// Returns (format string, resolution, unit). Unit and resolution switch to their percent
        /// variants when percent results are configured. Example: Off with resolution 3 and unit
        /// "F" gives "0.### F", while Scientific gives "0.##E+00 F". Any other multiplier format
        /// leaves the format string empty.
        /// </summary>
        private static Tuple<string, int, string> GetColumnFormat(GridFormatInfoAttribute attribute)
        {
            var showPercentResults =
                Properties.Settings.Default.ConfigCursorResultInpercent;
            var displayUnit = (showPercentResults)
                ? attribute.PercentUnit
                : attribute.Unit;

            var displayResolution = (showPercentResults)
                ? attribute.PercentResolution
                : attribute.Resolution;

            var displayFormat = string.Empty;
            if (attribute.MultiplierFormat == GridMultiplierFormat.Scientific)
            {
                displayFormat = "0.##E+00 " + displayUnit;
            }

            if (attribute.MultiplierFormat == GridMultiplierFormat.Off)
            {
                displayFormat = "0." + new string('#', displayResolution) + " " + displayUnit;
            }

            return new Tuple<string, int, string>(displayFormat, displayResolution, displayUnit);
        }

        /// <summary>
        /// Finds where a cursor belongs among the mapped cursors sorted by measurement Position.
        /// Example: the table holds A (Position 1) and C (Position 3), and B (Position 2) has just
        /// been added, so the sorted order is A, B, C and the index is 1. This matches Rows only
        /// while Rows holds exactly the table's cursors in that order.
        /// </summary>
        private static int ConvertToRowIndex(
            IEnumerable<KeyValuePair<Measurement, BaseCursor>> measurementToCursorMapping, BaseCursor rowItem)
        {
            return measurementToCursorMapping
                .OrderBy(m => m.Key.Position)
                .Select(kv => kv.Value)
                .ToList()
                .IndexOf(rowItem);
        }

        /// <summary>
        /// Hooks collection changes before adding the measurements that already exist, so that each
        /// measurement arriving afterwards also reaches AddRow. The cast requires the collection to
        /// be an ObservableCollection&lt;Measurement&gt;. Columns are built for the measurement
        /// view once the rows are queued.
        /// </summary>
        private void InitializeTraceManagerDependentComponents()
        {
            ((ObservableCollection<Measurement>)tracesManager.Measurements.MeasurementCollection).CollectionChanged +=
                MeasurementCollection_CollectionChanged;

            //
            // Add already available measurements to the grid
            //
            tracesManager.Measurements.MeasurementCollection.ToList().ForEach(AddRow);
            InitializeColumns(ChartView.Measurement);
        }

        private void InitializeMeasurementManagerDependentComponents()
        {
            // Sets the unit, display resolution and initial test point of both root cursors from
            // their chart's current result view.
            InitializeCursorTestPoint(ChartView.Measurement);
            InitializeCursorTestPoint(ChartView.AirReference);
        }

        /// <summary>
        /// Applies a batch of queued air-reference tuples synchronously on the main window's
        /// dispatcher. If the application, window manager, window or dispatcher is null, nothing
        /// runs and the collector keeps its tuples. With initializeGrid true the batch is ignored
        /// and the whole view is rebuilt instead.
        /// </summary>
        private void ReferenceTraceVisibilityCollectorHandler(IEnumerable<Tuple<RowState, Measurement>> measurements, bool initializeGrid = false)
        {
            SpectanoApp.Current?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(() =>
            {
                lock (traceVisibilityLock)
                {
                    if (initializeGrid)
                    {
                        InitializeGrid(ChartView.AirReference, true);
                    }
                    else
                    {
                        measurements.ToList().ForEach(m =>
                        {
                            // A Removed tuple always hides the row. Added and Changed tuples both
                            // fall through, so the measurement's current IsTraceVisible alone
                            // decides whether the row is shown or hidden.
                            if (m.Item1 == RowState.Removed)
                            {
                                HideReferenceRow(m.Item2, false);
                                return;
                            }

                            if (m.Item2.IsTraceVisible)
                            {
                                ShowReferenceRow(m.Item2, false);
                            }
                            else
                            {
                                HideReferenceRow(m.Item2, false);
                            }
                        });
                    }

                    // The structure event is raised once for the whole batch, and the collector is
                    // emptied while the lock is still held.
                    CursorGridStructureChanged.Raise(this, new EventArgs<ChartView>(CurrentChartView));
                    referenceTraceVisibilityCollector.Clear();
                }
            });
        }

        /// <summary>
        /// Measurement-view counterpart of ReferenceTraceVisibilityCollectorHandler, with the same
        /// dispatcher, lock and rebuild rules.
        /// </summary>
        private void TraceVisibilityCollectorHandler(IEnumerable<Tuple<RowState, Measurement>> measurements, bool initializeGrid = false)
        {
            SpectanoApp.Current?.MainWindowManager?.MainWindow?.Dispatcher?.Invoke(() =>
                {
                    lock (traceVisibilityLock)
                    {
                        if (initializeGrid)
                        {
                            InitializeGrid(ChartView.Measurement, true);
                        }
                        else
                        {
                            measurements.ToList().ForEach(m => 
                                {
                                    if (m.Item1 == RowState.Removed)
                                    {
                                        HideRow(m.Item2, false);
                                        return;
                                    }
                                    
                                    // A Changed tuple caused by a name change on a row that is
                                    // already visible reaches ShowRow, which returns early because
                                    // the row exists. No row is added twice.
                                    if (m.Item2.IsTraceVisible)
                                    {
                                        ShowRow(m.Item2, false);
                                    }
                                    else
                                    {
                                        HideRow(m.Item2, false);                         
                                    }                                 
                                });
                        }
                        
                        CursorGridStructureChanged.Raise(this, new EventArgs<ChartView>(CurrentChartView));
                        traceVisibilityCollector.Clear();
                    }
                });
        }

        /// <summary>
        /// Reads the test point straight from the chosen view's root cursor, so that cursor has to
        /// exist already.
        /// </summary>
        private double CalculateTestPoint(ChartView chartView)
        {
            return (chartView == ChartView.Measurement) ? MeasurementCursor.TestPoint : AirReferenceCursor.TestPoint;
        }

        /// <summary>
        /// FDS sweeps run from the first sampling point downward. A value above the cursor
        /// frequency resets the counter, and the first value at or below it refreshes the cursor
        /// once. Example: cursor at 100 Hz and values 1000, 500, 100, 50 give counters 0, 0, 1, 2,
        /// so only the value at 100 Hz refreshes. Reaching the first sampling point again restarts
        /// the cycle.
        /// </summary>
        private void FdsUpdated(FdsMeasurementResult point, ChartView chartView)
        {
            if (generalSettingsManager.SweepSettings.SelectedSamplingPointSettings.SamplingPoints.First().Equals(point.Result.Frequency))
            {
                // For the highest frequency update the UI every measurement, so reset the wait for next value update. 
                fdsUpdateRequiredTopDown = 0;
            }

            var testPoint = CalculateTestPoint(chartView);
            if (point.Result.Frequency > testPoint)
            {
                // As long as we are above the measurement cursor, no update required yet. 
                fdsUpdateRequiredTopDown = 0;
            }
            else
            {
                fdsUpdateRequiredTopDown++;
            }

            if (fdsUpdateRequiredTopDown == 1)
            {
                UpdateTestPointValues(chartView);
            }
        }

        /// <summary>
        /// PDC values run forward in time, so the refresh happens on the first value at or after
        /// the cursor time. Example: cursor at 10 s and values at 1, 5, 10, 20 s give counters 0,
        /// 0, 1, 2, so only the value at 10 s refreshes.
        /// </summary>
        private void PdcUpdated(PdcMeasurementResult point, ChartView chartView)
        {
            if (point.Result.Time.Equals(0))
            {
                fdsUpdateRequiredTopDown = 0;
            }

            var testPoint = CalculateTestPoint(chartView);
            if (point.Result.Time < testPoint)
            {
                // As long as we are below the measurement cursor, no update required yet. 
                pdcUpdateRequiredBottomUp = 0;
            }
            else
            {
                pdcUpdateRequiredBottomUp++;
            }

            if (pdcUpdateRequiredBottomUp == 1)
            {
                UpdateTestPointValues(chartView);
            }
        }

        /// <summary>
        /// Reacts to the measurement chart. A new axis settings object recalculates the position
        /// while keeping it where possible. A new result view resets the cursor's unit, resolution
        /// and test point and rebuilds the columns. A circuit-type change only rebuilds the
        /// columns.
        /// </summary>
        private void ChartSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAxisSettings")
            {
                CalculateDefaultCursorPosition(measurementsManager.ChartSettings, true);
            }
            else if (e.PropertyName == "DataResultView")
            {
                InitializeCursorTestPoint(ChartView.Measurement);
                InitializeColumns(ChartView.Measurement);
            }
            else if (e.PropertyName == "ImpedanceCalculation")
            {
                InitializeColumns(ChartView.Measurement);
            }
        }

        /// <summary>
        /// Pushes a new stored position into the matching root cursor's TestPoint. Only the leaf
        /// property names are handled, so the derived-name notifications raised alongside them do
        /// not set TestPoint a second time.
        /// </summary>
        private void CursorGridManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FrequencyCursorPosition" || e.PropertyName == "TimeCursorPosition")
            {
                if (MeasurementCursor != null)
                {
                    MeasurementCursor.TestPoint = MeasurementCursorPosition;
                }
            }

            if (e.PropertyName == "AirReferenceFrequencyCursorPosition" || e.PropertyName == "AirReferenceTimeCursorPosition")
            {
                if (AirReferenceCursor != null)
                {
                    AirReferenceCursor.TestPoint = AirReferenceCursorPosition;
                }
            }
        }

        /// <summary>
        /// Air-reference counterpart of ChartSettings_PropertyChanged. It recalculates positions
        /// and columns for the reference chart only.
        /// </summary>
        private void ReferenceChartSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentAxisSettings")
            {
                CalculateDefaultCursorPosition(measurementsManager.ReferenceChartSettings, true);
            }

            if (e.PropertyName == "DataResultView")
            {
                InitializeCursorTestPoint(ChartView.AirReference);
                InitializeColumns(ChartView.AirReference);
            }
            else if (e.PropertyName == "ImpedanceCalculation")
            {
                InitializeColumns(ChartView.AirReference);
            }
        }

        #region FillPdcRow

        /// <summary>
        /// Both root cursors have to exist before this is called. It is first reached from the
        /// ready handler, after InitializeCursors. Later calls come from the result-view change
        /// handlers.
        /// </summary>
        private void InitializeCursorTestPoint(ChartView chartView)
        {
            if (chartView == ChartView.Measurement)
            {
                MeasurementCursor.DisplayResolution = measurementsManager.ChartSettings.DataResultView.GetDisplayResolution();
                MeasurementCursor.TestPointUnit = measurementsManager.ChartSettings.DataResultView.GetTestPointUnit();
                MeasurementCursor.TestPoint = MeasurementCursorPosition;
            }
            else
            {
                AirReferenceCursor.DisplayResolution = measurementsManager.ReferenceChartSettings.DataResultView.GetDisplayResolution();
                AirReferenceCursor.TestPointUnit = measurementsManager.ReferenceChartSettings.DataResultView.GetTestPointUnit();
                AirReferenceCursor.TestPoint = AirReferenceCursorPosition;
            }
        }

        /// <summary>
        /// Only Add and Remove actions reach the grid. Replace, Move and Reset actions on the
        /// measurement collection are ignored.
        /// </summary>
        private void MeasurementCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var measurement in e.NewItems.OfType<Measurement>())
                {
                    AddRow(measurement);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (var measurement in e.OldItems.OfType<Measurement>())
                {
                    RemoveRow(measurement);
                }
            }
        }

        /// <summary>
        /// Hooks a measurement's value streams for one view. FDS added and replaced values go to
        /// FdsUpdated, and polarization and depolarization added values go to PdcUpdated, each with
        /// the view captured in the closure. The FDS Reset handler is chosen per view. Each call
        /// appends another set of subscriptions to the measurement's list.
        /// </summary>
        private void SubscribeMeasurementValuesListeners(Measurement measurement, ChartView chartView)
        {
            if (!subscribedMeasurementListeners.ContainsKey(measurement))
            {
                subscribedMeasurementListeners.Add(measurement, new List<IDisposable>());
            }

            var listeners = subscribedMeasurementListeners[measurement];
            listeners.Add(measurement.Trace.CorrectedValues.FdsValues.ValueAdded.Subscribe(p => FdsUpdated(p, chartView)));
            listeners.Add(measurement.Trace.CorrectedValues.FdsValues.ValueReplaced.Subscribe(p => FdsUpdated(p, chartView)));

            if (chartView == ChartView.AirReference)
            {
                measurement.Trace.CorrectedValues.FdsValues.CollectionChanged += FdsValuesForAirReference_CollectionChanged;
            }
            else
            {
                measurement.Trace.CorrectedValues.FdsValues.CollectionChanged += FdsValues_CollectionChanged;
            }

            listeners.Add(measurement.Trace.CorrectedValues.PolarizationValues.ValueAdded.Subscribe(p => PdcUpdated(p, chartView)));
            listeners.Add(measurement.Trace.CorrectedValues.DepolarizationValues.ValueAdded.Subscribe(p => PdcUpdated(p, chartView)));
        }

        /// <summary>
        /// Disposes and forgets the measurement's stream subscriptions. The view's FDS
        /// CollectionChanged handler is removed even when the measurement has no list entry.
        /// </summary>
        private void UnsubscribeMeasurementValuesListeners(Measurement measurement, ChartView chartView)
        {
            if (subscribedMeasurementListeners.ContainsKey(measurement))
            {
                var listeners = subscribedMeasurementListeners[measurement];

                listeners.ForEach(s => s.Dispose());
                listeners.Clear();
            }

            if (chartView == ChartView.AirReference)
            {
                measurement.Trace.CorrectedValues.FdsValues.CollectionChanged -= FdsValuesForAirReference_CollectionChanged;
            }
            else
            {
                measurement.Trace.CorrectedValues.FdsValues.CollectionChanged -= FdsValues_CollectionChanged;
            }
        }

        /// <summary>
        /// Buffers the appended tuples and hands each batch to the matching drain handler. The
        /// measurement view uses CursorGridUpdateDelayTime, and the reference view uses the short
        /// delay.
        /// </summary>
        private void SubscribeVisibilityCollectors()
        {
            subscribedVisibilityCollectors.Add(
                traceVisibilityCollector
                    .ValuesAdded()
                    .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.CursorGridUpdateDelayTime))
                    .Subscribe(v => TraceVisibilityCollectorHandler(v)));

            subscribedVisibilityCollectors.Add(
                referenceTraceVisibilityCollector
                    .ValuesAdded()
                    .BufferWhenAvailable(TimeSpan.FromMilliseconds(CommonDefinitions.CursorGridUpdateDelayTimeShort))
                    .Subscribe(v => ReferenceTraceVisibilityCollectorHandler(v)));
        }

        private void UnsubscribeVisibilityCollectors()
        {
           
            subscribedVisibilityCollectors.ForEach(d => d.Dispose());
            subscribedVisibilityCollectors.Clear();
        }

        /// <summary>
        /// Unhooks the measurement, queues its removal for the next drain and drops its value
        /// subscriptions. Any failure is logged and rethrown to the caller.
        /// </summary>
        private void RemoveRow(Measurement measurement)
        {
            try
            {
                measurement.PropertyChanged -= Measurement_PropertyChanged;
                lock(traceVisibilityLock)
                {
                    traceVisibilityCollector.Add(new Tuple<RowState, Measurement>(RowState.Removed, measurement));
                }
                UnsubscribeMeasurementValuesListeners(measurement, ChartView.Measurement);
            }
            catch (Exception ex)
            {
                Log.Write(() => string.Format("Error Remove CursorLine: " + ex.Message + " !"));
                throw;
            }
        }

        /// <summary>
        /// Air-reference counterpart of RemoveRow, using the reference handler, the reference
        /// collector and the reference FDS handler.
        /// </summary>
        private void RemoveReferenceRow(Measurement measurement)
        {
            try
            {
                measurement.PropertyChanged -= ReferenceMeasurement_PropertyChanged;
                lock (traceVisibilityLock)
                {
                    referenceTraceVisibilityCollector.Add(new Tuple<RowState, Measurement>(RowState.Removed, measurement));
                }
                UnsubscribeMeasurementValuesListeners(measurement, ChartView.AirReference);
            }
            catch (Exception ex)
            {
                Log.Write(() => string.Format("Error Remove CursorLine: " + ex.Message + " !"));
                throw;
            }
        }

        /// <summary>
        /// Detaches the measurement's cursor from the root cursor, removes its row and then its
        /// table entry. A measurement that is not in the table is ignored, which makes repeated
        /// hides harmless.
        /// </summary>
        private void HideRow(Measurement measurement, bool raiseStructureChanged = true)
        {
            if (!measurementToRowTable.ContainsKey(measurement))
            {
                return;
            }

            MeasurementCursor.RemoveCursor(measurement);

            Rows.Remove(measurementToRowTable[measurement]);

            measurementToRowTable.Remove(measurement);

            if (raiseStructureChanged)
            {
                CursorGridStructureChanged.Raise(this, new EventArgs<ChartView>(CurrentChartView));
            }
        }

        private void HideReferenceRow(Measurement measurement, bool raiseStructureChanged = true)
        {
            if (!referenceMeasurementToRowTable.ContainsKey(measurement))
            {
                return;
            }

            AirReferenceCursor.RemoveCursor(measurement);

            Rows.Remove(referenceMeasurementToRowTable[measurement]);

            referenceMeasurementToRowTable.Remove(measurement);

            if (raiseStructureChanged)
            {
                CursorGridStructureChanged.Raise(this, new EventArgs<ChartView>(CurrentChartView));
            }
        }

        /// <summary>
        /// Rebuilds the rows of one view from scratch. The row table and the root cursor's children
        /// are cleared, then the visible measurements are shown in ascending Position order.
        /// Because of that order, each child cursor's computed index is the end of Rows.
        /// </summary>
        private void InitializeGrid(ChartView view, bool initializeColumns)
        {
            Rows.Clear();

            if (initializeColumns)
            {
                Columns.Clear();
                InitializeColumns(view);
            }

            if (view == ChartView.Measurement)
            {
                measurementToRowTable.Clear();
                MeasurementCursor.ClearCursors();
                measurementsManager.Measurements.MeasurementCollection.Where(m => m.Trace.IsVisible).OrderBy(m => m.Position).
                    ToList().ForEach(m => ShowRow(m, false));
            }
            else
            {
                referenceMeasurementToRowTable.Clear();
                AirReferenceCursor.ClearCursors();
                measurementsManager.AvailableReferenceMeasurements.Where(m => m.Trace.IsVisible).OrderBy(m => m.Position)
                    .ToList().ForEach(m => ShowReferenceRow(m, false));
            }
        }

        /// <summary>
        /// The first row of an empty grid is the root cursor itself, bound to this measurement.
        /// Each later row is a child cursor from AddOrGetCursor, inserted at the Position-sorted
        /// index from ConvertToRowIndex. A measurement that already has a row is skipped.
        /// </summary>
        private void ShowRow(Measurement measurement, bool raiseStructureChanged = true)
        {
            if (Rows.FirstOrDefault(cursor => cursor.Measurement == measurement) != null)
            {
                return;
            }

            //
            // Add new measurement (row) to the CursorGrid
            // Note: and create the Cursors if not done before 
            //
            if (Rows.Count < 1)
            {
                MeasurementCursor.SetMeasurement(measurement);
                Rows.Add(MeasurementCursor);
                measurementToRowTable.Add(measurement, MeasurementCursor);
            }
            else if (!measurementToRowTable.ContainsKey(measurement))
            {
                var cursor = MeasurementCursor.AddOrGetCursor(measurement);
                measurementToRowTable.Add(measurement, cursor);
                var rowIndex = ConvertToRowIndex(measurementToRowTable, cursor);
                Rows.Insert(rowIndex, cursor);
            }

            if (raiseStructureChanged)
            {
                CursorGridStructureChanged.Raise(this, new EventArgs<ChartView>(CurrentChartView));
            }
        }

        /// <summary>
        /// Air-reference counterpart of ShowRow. It binds AirReferenceCursor to the first
        /// measurement shown, and inserts the later child cursors by Position.
        /// </summary>
        private void ShowReferenceRow(Measurement measurement, bool raiseStructureChanged = true)
        {
            if (Rows.FirstOrDefault(cursor => cursor.Measurement == measurement) != null)
            {
                return;
            }

            if (Rows.Count < 1)
            {
                AirReferenceCursor.SetMeasurement(measurement);
                Rows.Add(AirReferenceCursor);
                referenceMeasurementToRowTable.Add(measurement, AirReferenceCursor);
            }
            else
            {
                var cursor = AirReferenceCursor.AddOrGetCursor(measurement);
                referenceMeasurementToRowTable.Add(measurement, cursor);
                var rowIndex = ConvertToRowIndex(referenceMeasurementToRowTable, cursor);
                Rows.Insert(rowIndex, cursor);
            }

            if (raiseStructureChanged)
            {
                CursorGridStructureChanged.Raise(this, new EventArgs<ChartView>(CurrentChartView));
            }
        }

        /// <summary>
        /// Hooks and queues a measurement only while the measurement view is current. A skipped
        /// measurement never enters measurementToRowTable, so a later UpdateGrid for the
        /// measurement view passes it here again.
        /// </summary>
        private void AddRow(Measurement measurement)
        {
            if (CurrentChartView != ChartView.Measurement)
            {
                return;
            }

            measurement.PropertyChanged += Measurement_PropertyChanged;
            lock (traceVisibilityLock)
            {
                traceVisibilityCollector.Add(new Tuple<RowState, Measurement>(RowState.Added, measurement));
            }
            SubscribeMeasurementValuesListeners(measurement, ChartView.Measurement);
        }

        private void AddAirReferenceRow(Measurement measurement)
        {
            if (CurrentChartView != ChartView.AirReference)
            {
                return;
            }

            measurement.PropertyChanged += ReferenceMeasurement_PropertyChanged;
            lock (traceVisibilityLock)
            {
                referenceTraceVisibilityCollector.Add(new Tuple<RowState, Measurement>(RowState.Added, measurement));
            }
            SubscribeMeasurementValuesListeners(measurement, ChartView.AirReference);
        }

        /// <summary>
        /// Both a visibility change and a rename queue a Changed tuple. The next drain then shows
        /// or hides the row according to IsTraceVisible.
        /// </summary>
        private void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTraceVisible" || e.PropertyName == "MeasurementName")
            {
                var measurement = sender as Measurement;
                if (measurement != null)
                {
                    lock (traceVisibilityLock)
                    {
                        traceVisibilityCollector.Add(new Tuple<RowState, Measurement>(RowState.Changed, measurement));
                    }
                }
            }
        }

        /// <summary>
        /// Only visibility changes are queued for the air-reference view. Renames do not affect it.
        /// </summary>
        private void ReferenceMeasurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTraceVisible")
            {
                var measurement = sender as Measurement;
                if (measurement != null)
                {
                    lock (traceVisibilityLock)
                    {
                        referenceTraceVisibilityCollector.Add(new Tuple<RowState, Measurement>(RowState.Changed, measurement));
                    }
                }
            }
        }



        /// <summary>
        /// A Reset of the FDS values makes the measurement cursor refresh its values immediately,
        /// without the crossing logic in FdsUpdated.
        /// </summary>
        private void FdsValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateTestPointValues(ChartView.Measurement);
            }
        }

        private void FdsValuesForAirReference_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                UpdateTestPointValues(ChartView.AirReference);
            }
        }

        /// <summary>
        /// Positions are calculated first, so that the new cursors start with real positions
        /// instead of -1. The measurement root cursor is bound to the first trace measurement,
        /// which may be null, and the reference root cursor starts unbound. Both start in Hz with
        /// frequency positions until InitializeCursorTestPoint sets the actual unit.
        /// </summary>
        private void InitializeCursors()
        {
            // make sure default positions get calculated (chart gets laid out asynchronously AFTER first measurement)
            // do this so at least once so the cursor's value is updated
            CalculateDefaultCursorPosition(measurementsManager.ChartSettings, false);
            CalculateDefaultCursorPosition(measurementsManager.ReferenceChartSettings, false);

            if (MeasurementCursor == null)
            {
                var measurement = tracesManager?.Measurements?.MeasurementCollection?.FirstOrDefault();
                MeasurementCursor = new BaseCursor(measurement, GlobalDataManager, ChartView.Measurement)
                {
                    TestPointUnit = "Hz",
                    TestPoint = FrequencyCursorPosition
                };

                SetCursorDefaultStyle(MeasurementCursor);
            }


            if (AirReferenceCursor == null)
            {
                AirReferenceCursor = new BaseCursor(null, GlobalDataManager, ChartView.AirReference)
                {
                    TestPointUnit = "Hz",
                    TestPoint = AirReferenceFrequencyCursorPosition
                };

                SetCursorDefaultStyle(AirReferenceCursor);
            }
        }

        /// <summary>
        /// Fetches the managers this class depends on and listens to both charts and their axis
        /// settings. Dispose detaches these same four handlers.
        /// </summary>
        private void InitializeManager()
        {
            measurementsManager = GlobalDataManager.Get<MeasurementsManager>();
            tracesManager = GlobalDataManager.Get<TracesManager>();

            measurementsManager.ChartSettings.PropertyChanged += ChartSettings_PropertyChanged;
            measurementsManager.ChartSettings.AxesSettings.PropertyChanged += AxesSettings_PropertyChanged;
            measurementsManager.ReferenceChartSettings.PropertyChanged += ReferenceChartSettings_PropertyChanged;
            measurementsManager.ReferenceChartSettings.AxesSettings.PropertyChanged += ReferenceAxesSettings_PropertyChanged;

            generalSettingsManager = GlobalDataManager.Get<GeneralSettingsManager>();
        }

        /// <summary>
        /// Only changes to the scale or to the X and parametric limits recalculate the position,
        /// and the current position is kept when it still fits.
        /// </summary>
        private void ReferenceAxesSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (RequiresDefaultCursorPositionCalculation(e))
            {
                CalculateDefaultCursorPosition(measurementsManager.ReferenceChartSettings, true);
            }
        }

        private void AxesSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (RequiresDefaultCursorPositionCalculation(e))
            {
                CalculateDefaultCursorPosition(measurementsManager.ChartSettings, true);
            }
        }

        /// <summary>
        /// Calculates the defaults cursor position.
        /// </summary>
        /// <param name="chartSettings">The current ChartSettings</param>
        /// <param name="tryToKeepPosition">True: it try to keep the current cursor absolute position as long as the position is within the new calculated default min max.</param>
        /// <param name="resultView">Specific resultview to calculate default cursor position for. If null (default) this is indicated by Chartsettings.DataResultView</param>
        private void CalculateDefaultCursorPosition(ChartSettings chartSettings, bool tryToKeepPosition, ResultView? resultView = null)
        {
            // Which chart is meant is decided by reference identity with ReferenceChartSettings.
            // Any other settings object is treated as the measurement chart.
            var isReferenceChart = chartSettings == measurementsManager.ReferenceChartSettings;
            var axisSettings = (resultView == null) ?
                                chartSettings.CurrentAxisSettings :
                                chartSettings.GetAxisSettings((ResultView)resultView);
            var xScale = axisSettings.XAxisResultScale;
            var currentResultView = resultView ?? chartSettings.DataResultView;
            double? currentPos = null;
            // The position to keep is chosen from the chart and from whether the result view is
            // time-based, giving one of the four stored positions.
            if (tryToKeepPosition)
            {
                currentPos = isReferenceChart ?
                    currentResultView.IsTimeBasedType() ? AirReferenceTimeCursorPosition : AirReferenceFrequencyCursorPosition :
                    currentResultView.IsTimeBasedType() ? TimeCursorPosition : FrequencyCursorPosition;
            }
            var (min, max) = GetXMinMax(axisSettings, currentResultView, xScale);
            var calculatedPos = CalculateCursorPos(tryToKeepPosition, min, max, currentPos, xScale);

            // A null result means the limits were missing or the scale was neither linear nor
            // logarithmic. In that case the stored positions are left unchanged.
            if (calculatedPos != null)
            {
                if (isReferenceChart)
                {
                    if (currentResultView.IsTimeBasedType())
                    {
                        AirReferenceTimeCursorPosition = (double)calculatedPos;
                    }
                    else
                    {
                        AirReferenceFrequencyCursorPosition = (double)calculatedPos;
                    }
                }
                else
                {
                    if (currentResultView.IsTimeBasedType())
                    {
                        TimeCursorPosition = (double)calculatedPos;
                    }
                    else
                    {
                        FrequencyCursorPosition = (double)calculatedPos;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps currentPos when it is requested and lies within the limits as judged by IsBetween.
        /// Otherwise it uses the centre of the range. Example, linear from 0 to 10: 5. Logarithmic
        /// from 0.001 to 1000: log10 gives -3 and 3, their mean is 0, so the result is 10^0 = 1.
        /// </summary>
        private static double? CalculateCursorPos(bool tryToKeepPosition, double? min, double? max,
                                                  double? currentPos, ResultScale xScale)
        {
            double? calculatedPos = null;
            if (min != null && max != null)
            {
                if (tryToKeepPosition && currentPos.IsBetween(min, max))
                {
                    calculatedPos = currentPos;
                }
                else if (xScale == ResultScale.Linear)
                {
                    calculatedPos = ((double)min + (double)max) / 2;
                }
                else if (xScale == ResultScale.Logarithmic)
                {
                    var logmin = Math.Log10((double)min);
                    var logmax = Math.Log10((double)max);
                    var logaverage = (logmin + logmax) / 2;
                    calculatedPos = Math.Pow(10, logaverage);
                }
            }

            return calculatedPos;
        }

        /// <summary>
        /// Nyquist result views take their range from the parametric parameter limits, and other
        /// views from the linear or logarithmic X limits of their scale. Null settings, or any
        /// other scale, yield (null, null).
        /// </summary>
        private static (double? min, double? max) GetXMinMax(AxisSettings settings,
                                                             ResultView resultView, ResultScale xScale)
        {
            double? min = default(double?);
            double? max = default(double?);
            if (resultView.IsOfTypeNyquist())
            {
                min = settings?.ParametricParameterMin;
                max = settings?.ParametricParameterMax;
            }
            else if (xScale == ResultScale.Linear)
            {
                min = settings?.Xmin;
                max = settings?.Xmax;
            }
            else if (xScale == ResultScale.Logarithmic)
            {
                min = settings?.XminLog;
                max = settings?.XmaxLog;
            }

            return (min, max);
        }

        /// <summary>
        /// These are the axis properties whose change can move the X range or scale and so
        /// invalidate the cursor position.
        /// </summary>
        private static bool RequiresDefaultCursorPositionCalculation(PropertyChangedEventArgs eventArgs)
        {
            return eventArgs.PropertyName == "XAxisResultScale" ||
                eventArgs.PropertyName == "ParametricParameterMin" ||
                eventArgs.PropertyName == "ParametricParameterMax" ||
                IsXMin(eventArgs) || IsXMax(eventArgs);
        }

        private static bool IsXMin(PropertyChangedEventArgs eventArgs)
        {
            return eventArgs.PropertyName == "Xmin" ||
                    eventArgs.PropertyName == "XminLog";
        }

        private static bool IsXMax(PropertyChangedEventArgs eventArgs)
        {
            return eventArgs.PropertyName == "Xmax" ||
                    eventArgs.PropertyName == "XmaxLog";
        }
        #endregion FillPdcRow

        /// <summary>
        /// Asks the chosen view's root cursor to refresh its displayed value at the current test
        /// point.
        /// </summary>
        private void UpdateTestPointValues(ChartView chartView)
        {
            if (chartView == ChartView.Measurement)
            {
                MeasurementCursor.UpdateTestPointValue();
            }
            else
            {
                AirReferenceCursor.UpdateTestPointValue();
            }
        }
        #endregion

        #endregion
    }
}
