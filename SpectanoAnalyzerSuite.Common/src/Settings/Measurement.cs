/*
 * Models one measurement as file content named after its Id, holding run metadata, settings, a
 * trace and a nullable completion state. Setters return early on unchanged values and raise
 * PropertyChanged for the property and any property derived from it. Settings and Trace are
 * assigned through UpdateProperty with Property_PropertyChanged, which re-raises a change under
 * the sender it came from. Initialize subscribes to this object's own PropertyChanged so that
 * renaming the measurement pushes the name into the Trace, then creates default Settings.
 * Execution validity runs Validate first and then reads the error flags, and Dispose unsubscribes
 * and disposes Settings and Trace.
 */
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public class Measurement : FileContentBase, IDisposable, ICloneable<Measurement>
    {
        #region Properties

        public override string Name
        {
            // For example, an Id g yields "g.Measurement.xml", so the name changes whenever Id
            // does.
            get { return string.Format("{0}.{1}.xml", Id, nameof(Measurement)); }
        }

        public Guid Id
        {
            get { return m_Id; }
            set
            {
                if (EqualityComparer<Guid>.Default.Equals(m_Id, value)) { return; }

                m_Id = value;
                // Name is derived from Id, so listeners are told about both.
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(Id));
            }
        }

        public int Position
        {
            get { return m_Position; }
            set
            {
                if (m_Position == value) { return; }

                m_Position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        public string MeasurementName
        {
            get { return m_MeasurementName; }
            set
            {
                if (string.Equals(m_MeasurementName, value, StringComparison.Ordinal)) { return; }

                m_MeasurementName = value;
                OnPropertyChanged(nameof(MeasurementName));
            }
        }

        public DateTime? MeasurementStarted
        {
            get { return m_MeasurementStarted; }
            set
            {
                if (Nullable.Equals(m_MeasurementStarted, value)) { return; }

                m_MeasurementStarted = value;
                OnPropertyChanged(nameof(MeasurementStarted));
            }
        }

        public MeasurementSettings Settings
        {
            get { return m_Settings; }
            set
            {
                if (Equals(m_Settings, value)) { return; }

                this.UpdateProperty(value, ref m_Settings, Property_PropertyChanged);
                // IsValidForExecution is computed from Settings, so it is re-announced when
                // Settings is replaced.
                OnPropertyChanged(nameof(IsValidForExecution));
                OnPropertyChanged(nameof(Settings));
            }
        }

        public Trace Trace
        {
            get { return m_Trace; }
            set
            {
                if (Equals(m_Trace, value)) { return; }

                this.UpdateProperty(value, ref m_Trace, Property_PropertyChanged);

                // The visibility properties read straight through Trace, so they must be
                // re-announced when Trace is replaced.
                OnPropertyChanged(nameof(IsTraceVisible));
                OnPropertyChanged(nameof(IsLeftTraceVisible));
                OnPropertyChanged(nameof(IsRightTraceVisible));

                OnPropertyChanged(nameof(Trace));
            }
        }

        public int MeasurementSequenceIdInDevice
        {
            get { return m_MeasurementSequenceId; }
            set
            {
                if (m_MeasurementSequenceId == value) { return; }

                m_MeasurementSequenceId = value;
                OnPropertyChanged(nameof(MeasurementSequenceIdInDevice));
            }
        }

        public bool? IsCompleted
        {
            get { return m_IsCompleted; }
            set
            {
                if (Nullable.Equals(m_IsCompleted, value)) { return; }
                if (value == IsCompleted) { return; }

                m_IsCompleted = value;

                // ContainsResults is derived from IsCompleted and is announced before IsCompleted
                // itself.
                OnPropertyChanged(nameof(ContainsResults));
                OnPropertyChanged(nameof(IsCompleted));

                // Fires after the property notifications and carries the new value, which can be
                // null.
                CompletionChanged?.Invoke(this, new EventArgs<bool?>(m_IsCompleted));
            }
        }

        [XmlIgnore]
        public bool ContainsResults
        {
            // True for both true and null, so only an explicit false means there are no results.
            get { return IsCompleted != false; }
        }

        [XmlIgnore]
        public bool IsTraceVisible
        {
            // Trace is dereferenced directly, so reading any of these visibility properties while
            // Trace is null throws a NullReferenceException.
            get { return Trace.IsVisible; }
        }

        [XmlIgnore]
        public bool IsLeftTraceVisible
        {
            get { return Trace.IsLeftVisible; }
            set
            {
                // The value is written through to Trace; IsTraceVisible is raised as well because
                // it may combine the left and right sides.
                if (IsLeftTraceVisible == value) { return; }

                Trace.IsLeftVisible = value;
                OnPropertyChanged(nameof(IsTraceVisible));
                OnPropertyChanged(nameof(IsLeftTraceVisible));
            }
        }

        [XmlIgnore]
        public bool IsRightTraceVisible
        {
            get { return Trace.IsRightVisible; }
            set
            {
                if (IsRightTraceVisible == value) { return; }

                Trace.IsRightVisible = value;
                OnPropertyChanged(nameof(IsTraceVisible));
                OnPropertyChanged(nameof(IsRightTraceVisible));
            }
        }

        /// <summary>
        /// Evaluated on every read and does not ignore vacuum capacitance errors.
        /// </summary>
        [XmlIgnore]
        public bool IsValidForExecution => CheckForValidExecutionState(false);

        #endregion

        #region Events

        public event EventHandler<EventArgs<bool?>> CompletionChanged;

        #endregion

        #region Constructors

        public Measurement()
        {
            // Assigning through the setter raises Id and Name change notifications for the new
            // Guid.
            Id = Guid.NewGuid();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies everything except Id, so the clone gets its own Guid and file name.
        /// </summary>
        public Measurement Clone()
        {
            // Settings must be non-null, because it is cloned unconditionally; Trace is optional.
            return new Measurement()
                       {
                           MeasurementName = MeasurementName,
                           Position = Position,
                           MeasurementStarted = MeasurementStarted,
                           MeasurementSequenceIdInDevice = MeasurementSequenceIdInDevice,
                           IsCompleted = IsCompleted,
                           Settings = Settings.Clone(),
                           Trace = Trace?.Clone()
                       };
        }

        public override void Validate()
        {
            // Only the settings are validated, and a null Settings validates nothing.
            Settings?.Validate();
        }

        /// <summary>
        /// Duplicates this measurement settings.
        /// </summary>
        /// <param name="measurementName">Name of the measurement.</param>
        /// <param name="setToCompleted">if set to <c>true</c> [set to completed].</param>
        public Measurement DuplicateMeasurementSettings(string measurementName = null, bool setToCompleted = false)
        {
            // Only the settings are carried over, while Trace stays null and Position keeps its
            // default of 1. A null measurementName replaces the default name, and setToCompleted
            // false matches the default, so no CompletionChanged fires.
            return new Measurement()
                       {
                           MeasurementName = measurementName,
                           IsCompleted = setToCompleted,
                           Settings = Settings.Clone()
                       };
        }

        public void ClearResults()
        {
            // Clears both the raw and the corrected results; the reset of IsCompleted below raises
            // CompletionChanged only if it was not already false.
            Trace?.RawValues.ClearResults();
            Trace?.CorrectedValues.ClearResults();

            IsCompleted = false;
            MeasurementStarted = null;
            MeasurementSequenceIdInDevice = 0;
        }

        public void RecalculateRawResults(double? vacuumCapacitance)
        {
            // The lock keeps concurrent recalculations on the same instance from interleaving. The
            // null-conditional chain makes this a no-op when Trace, RawValues or FdsValues is
            // null, and ToList takes a snapshot before each value is updated with the capacitance.
            lock (recalculateResultsLock)
            {
                Trace?
                    .RawValues?
                    .FdsValues?
                    .ToList()
                    .ForEach((f) => { f.Value.Update(vacuumCapacitance); });
            }
        }

        public bool CheckForValidExecutionState(bool ignoreVacuumCapacitance, Func<bool> additionalCheckForValidity = null)
        {
            // Validating first makes the HasErrors checks below reflect the current settings.
            Validate();

            if (HasErrors) { return false; }
            if (Settings?.HasErrors == true) { return false; }
            if (Settings?.SampleThickness?.HasErrors == true) { return false; }
            // Vacuum capacitance errors block execution only when ignoreVacuumCapacitance is
            // false.
            if (Settings?.VacuumCapacitance?.HasErrors == true && !ignoreVacuumCapacitance) { return false; }

            // The optional callback is consulted only after every built-in check passes, and a
            // null callback counts as valid.
            return additionalCheckForValidity == null
                   || additionalCheckForValidity();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Privates

        private void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Called for this object's own change notifications, as subscribed in Initialize.
            HandlePropertyChanges(e.PropertyName);
        }

        private void HandlePropertyChanges(string propertyName)
        {
            SynchronizeChanges(propertyName);
        }

        private void SynchronizeChanges(string propertyName)
        {
            // Only a MeasurementName change is synchronized, copying the name to the Trace when
            // one exists.
            if (propertyName.Equals(nameof(MeasurementName)) && Trace != null)
            {
                Trace.TraceName = MeasurementName;
            }
        }

        private void Property_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises a child's change with the child as sender rather than this measurement.
            OnPropertyChanged(sender, e.PropertyName);
        }

        #endregion

        #region Fields

        private bool disposed;

        private readonly object recalculateResultsLock = new object();

        private Guid m_Id;
        /// <summary>
        /// New measurements start at position 1, and the default name is the localized format
        /// filled with 1.
        /// </summary>
        private int m_Position = 1;
        private string m_MeasurementName = string.Format(General.DefaultMeasurementName, 1);
        private DateTime? m_MeasurementStarted;
        private MeasurementSettings m_Settings;
        private Trace m_Trace;
        private int m_MeasurementSequenceId;
        /// <summary>
        /// Starting at false means a new measurement reports no results.
        /// </summary>
        private bool? m_IsCompleted = false;

        #endregion

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls no-ops.
            if (!disposed)
            {
                disposed = true;

                if (disposing)
                {
                    //Managed resources

                    // ReSharper disable once DelegateSubtraction
                    base.PropertyChanged -= Measurement_PropertyChanged;
                    Settings?.Dispose();
                    Trace?.Dispose();
                }
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // The subscription is made before Settings is created, so later MeasurementName
            // changes reach the Trace.
            PropertyChanged += Measurement_PropertyChanged;
            Settings = new MeasurementSettings();
        }

        #endregion
    }
}
