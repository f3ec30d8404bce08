/*
 * Models one measured curve as serializable file content. It owns a raw TraceValues set, leaves
 * the corrected set to derived classes, and carries display state: visibility, index, line style
 * and cursor flag. Each setter skips equal values, so a PropertyChanged notification goes out only
 * on a real change. Changes inside RawValues and Style are raised again on the trace under a
 * prefixed name, so a listener on the trace can follow nested edits. Dispose releases both nested
 * objects through the same UpdateProperty helper the setters use.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using JetBrains.Annotations;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SolbeLor.SpectanoEngine.Common;

namespace SpectanoAnalyzerSuite.Common.DataManagement.Traces
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read the two listed derived types wherever a Trace
    /// is declared.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(AirReferenceDataTrace))]
    [XmlInclude(typeof(DataTrace))]
    public abstract class Trace : FileContentBase, IDisposable, ICloneable<Trace>
    {
        protected TraceValues rawValues;

        #region abstract members

        /// <summary>
        /// Excluded from XML, so a serialized trace carries only the raw values; derived types
        /// supply the storage.
        /// </summary>
        [XmlIgnore]
        public abstract TraceValues CorrectedValues { get; set; }

        public abstract Trace Clone();

        #endregion abstract members

        #region INamed

        [NotNull]
        public override string Name => $"{Id}.{GetType().Name}";

        #endregion INamed

        #region IActive

        bool isActive = true;

        /// <summary>
        ///     Determines if this instance should be treated, e.g. measured or calculated.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }
            set
            {
                if (isActive == value) return;

                isActive = value;
                OnPropertyChanged();
            }
        }

        #endregion IActive

        #region IVisible

        /// <summary>
        /// Not stored: it is true while either side is shown. Both side setters announce it before
        /// announcing their own name.
        /// </summary>
        [XmlIgnore]
        public bool IsVisible => IsLeftVisible || IsRightVisible;

        bool isLeftVisible = true;
        public bool IsLeftVisible
        {
            get { return isLeftVisible; }
            set
            {
                if (isLeftVisible == value) return;

                isLeftVisible = value;
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged();
            }
        }

        bool isRightVisible = true;
        public bool IsRightVisible
        {
            get { return isRightVisible; }
            set
            {
                if (isRightVisible == value) return;

                isRightVisible = value;
                OnPropertyChanged(nameof(IsVisible));
                OnPropertyChanged();
            }
        }

        #endregion IVisible

        #region IIndexed

        int index;

        public int Index
        {
            get { return index; }
            set
            {
                if (index == value) return;

                index = value;
                OnPropertyChanged();
            }
        }

        #endregion IIndexed

        #region trace specific

        System.Guid id;

        public System.Guid Id
        {
            get { return id; }
            set
            {
                if (Equals(id, value)) return;

                id = value;
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged();
            }
        }

        string traceName;

        public string TraceName
        {
            get { return traceName; }
            set
            {
                if (string.Equals(traceName, value, StringComparison.Ordinal)) return;

                traceName = value;
                OnPropertyChanged();
            }
        }

        public TraceValues RawValues
        {
            get { return rawValues; }
            set
            {
                if (Equals(rawValues, value)) return;
                // The new value, the backing field and TraceValues_PropertyChanged (the handler
                // that forwards nested changes) all go through UpdateProperty. The equality check
                // above makes assigning the same instance again do nothing.
                this.UpdateProperty(value, ref rawValues, TraceValues_PropertyChanged);
                OnPropertyChanged();
            }
        }

        LineStyle style;

        public LineStyle Style
        {
            get { return style; }
            set
            {
                if (Equals(style, value)) return;
                this.UpdateProperty(value, ref style, Style_PropertyChanged);
                OnPropertyChanged();
            }
        }

        bool hasCursor = true;

        public bool HasCursor
        {
            get { return hasCursor; }
            set
            {
                if (hasCursor == value) return;

                hasCursor = value;
                OnPropertyChanged();
            }
        }

        #endregion trace specific

        #region construction and destructions

        /// <summary>
        /// Initializes a new instance of the <see cref="Trace"/> class.
        /// </summary>
        protected Trace()
        {
            // Both are set through the properties, so a new trace starts with an empty value set
            // passed through UpdateProperty and a fresh Guid. Both raise change notifications
            // during construction.
            RawValues = new TraceValues();
            Id = System.Guid.NewGuid();
        }

        #endregion construction and destructions

        #region event responses

        protected void TraceValues_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Prefixes the nested name with the type name, so a PolarizationIndex change in the
            // raw values is raised as "TraceValues.PolarizationIndex".
            OnPropertyChanged($"{nameof(TraceValues)}.{e.PropertyName}");
        }

        #endregion event responses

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
            // The flag is set before the disposing check, so any second call returns at once,
            // whichever path it comes from.
            disposed = true;

            if (!disposing) return;

            // Passing null through UpdateProperty clears both fields together with their
            // forwarding handlers, mirroring the setters.
            this.UpdateProperty<LineStyle>(null, ref style, Style_PropertyChanged);
            this.UpdateProperty<TraceValues>(null, ref rawValues, TraceValues_PropertyChanged);
        }

        private void Style_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged($"{nameof(Style)}.{e.PropertyName}");
        }

        #endregion IDisposable
    }
}
