/*
 * Describes one cursor-grid column as a bindable object: its title, Tag, unit, display resolution,
 * format string, result view, axis number, trace, measurement and table types, and the update
 * provider that decides how its cells refresh. Each setter returns early on an equal value and
 * otherwise raises change notification through both the priority event and the standard
 * PropertyChanged event. CursorGridCell reads Tag, Title, FormatString, DisplayResolution,
 * ResultView, AxisNumber and UpdateProvider to choose, compute and format its value.
 */
using System; 
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SolbeLor.Tools.Common;
using SolbeLor.Tools.Common.EventManagement;
using SolbeLor.Tools.CursorGrid.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Cursors
{
    public class CursorGridColumn : IColumn
    {
        #region private fields

        private int index;
        private string title;
        private string tag; 
        private bool isEditable;
        private string unit;
        private int displayResolution;
        private Trace trace;
        private MeasurementType measurementType;
        private ResultView resultView;
        private int axisNumber;
        private FdsCursorTableColumns fdsType;
        private PdcCursorTableColumns pdcType;
        private string formatString;
        private CursorGridCellUpdateProvider updateProvider;

        #endregion

        #region constructor

        public CursorGridColumn()
        {
            // The priority event is created without an event manager, as in CursorGridCell.
            this.PropertyChangedWithPriority = new GlobalPropertyChangedEvent(this, nameof(PropertyChangedWithPriority), (GlobalEventManager)null);
        }

        #endregion

        #region public properties

        public int Index
        {
            get => this.index;
            set
            {
                if (this.index == value) 
                    return;

                this.index = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CursorGridCell removes spaces from the title and compares it with the PolarizationIndex
        /// member name to recognise polarization-index columns.
        /// </summary>
        public string Title
        {
            get => this.title;
            set
            {
                // Ordinal comparison, so a change of letter case alone still counts as a change
                // and notifies.
                if (string.Equals(this.title, value, StringComparison.Ordinal)) 
                    return;

                this.title = value;
                OnPropertyChanged(); 
            }
        }
        
        /// <summary>
        /// Cells compare the tag with PdcCursorTableColumns member names, exactly and
        /// case-sensitively, to pick the PDC quantity and the sample dictionary to read.
        /// </summary>
        public string Tag
        {
            get => this.tag;
            set
            {
                if (string.Equals(this.tag, value, StringComparison.Ordinal)) 
                    return;

                this.tag = value;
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

        /// <summary>
        /// Copied into each cell's nullable DisplayResolution whenever the cell recomputes its
        /// value.
        /// </summary>
        public int DisplayResolution
        {
            get => this.displayResolution;
            set
            {
                if (this.displayResolution == value) 
                    return;

                this.displayResolution = value;
                OnPropertyChanged();
            }
        }

        public Trace Trace
        {
            get => this.trace;
            set
            {
                if (Equals(this.trace, value)) 
                    return;

                this.trace = value;
                OnPropertyChanged();
            }
        }

        public MeasurementType MeasurementType
        {
            get => this.measurementType;
            set
            {
                if (this.measurementType == value) 
                    return;

                this.measurementType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ResultView and AxisNumber are passed to each sample's GetResultValue to choose which
        /// reading a cell shows.
        /// </summary>
        public ResultView ResultView
        {
            get => this.resultView;
            set
            {
                if (this.resultView == value) 
                    return;

                this.resultView = value;
                OnPropertyChanged();
            }
        }

        public int AxisNumber
        {
            get => this.axisNumber;
            set
            {
                if (this.axisNumber == value) 
                    return;

                this.axisNumber = value;
                OnPropertyChanged();
            }
        }

        public FdsCursorTableColumns FdsType
        {
            get => this.fdsType;
            set
            {
                if (this.fdsType == value) 
                    return;

                this.fdsType = value;
                OnPropertyChanged();
            }
        }

        public PdcCursorTableColumns PdcType
        {
            get => this.pdcType;
            set
            {
                if (this.pdcType == value) 
                    return;

                this.pdcType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cells read its Length, so an empty string means they build no formatter, while a
        /// non-empty string is handed to double.ToString.
        /// </summary>
        public string FormatString
        {
            get => this.formatString;
            set
            {
                if (string.Equals(this.formatString, value, StringComparison.Ordinal)) 
                    return;

                this.formatString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// With the PropertyChanged provider, cells skip test-point updates and refresh only when
        /// the cursor's PolarizationIndex changes.
        /// </summary>
        public CursorGridCellUpdateProvider UpdateProvider
        {
            get => this.updateProvider;
            set
            {
                if (this.updateProvider == value) 
                    return;

                this.updateProvider = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation

        public GlobalPropertyChangedEvent PropertyChangedWithPriority { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Hands the name first to the priority event's Raise and then passes its result to the
        /// standard PropertyChanged raise, so both channels report the same change.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged.Raise(this, PropertyChangedWithPriority.Raise(this, propertyName));
        }
        #endregion
    }
}
