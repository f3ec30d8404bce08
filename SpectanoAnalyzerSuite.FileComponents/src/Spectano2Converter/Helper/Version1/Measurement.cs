using SolbeLor.Spectano.Common;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version1
{
    /// <summary>
    /// Represents a measurement.
    /// </summary>
    public class Measurement : FileContentBase, IConvertFile
    {
        /// <summary>
        /// Backing field for Settings; assigned through UpdateProperty so changes inside the
        /// settings are forwarded as property changes of this measurement.
        /// </summary>
        private MeasurementSettings settings;
        private Common.DataManagement.Traces.Trace trace;

        /// <summary>
        /// Creates the trace using the dummy parameter.
        /// </summary>
        /// <param name="parameter">The dummy parameter.</param>
        /// <returns>Return a trace.</returns>
        private static Common.DataManagement.Traces.Trace CreateTrace(object parameter) =>
            parameter is null ? new Common.DataManagement.Traces.DataTrace() : (Common.DataManagement.Traces.Trace)new Common.DataManagement.Traces.AirReferenceDataTrace();

        /// <summary>
        /// Gets or sets the position.
        /// </summary>
        /// <value>
        /// The position.
        /// </value>
        private static int Position { get; set; }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
        public static string FileName { get; } = "Measurement.xml";

        /// <summary>
        /// Gets the name of the file to be used.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public override string Name => FileName;

        /// <summary>
        /// Gets or sets measurement settings.
        /// </summary>
        /// <value>
        /// The measurement settings.
        /// </value>
        public MeasurementSettings Settings { get => settings; set => this.UpdateProperty(value, ref settings, Property_PropertyChanged); }

        /// <summary>
        /// Gets or sets the name of the measurement.
        /// </summary>
        /// <value>
        /// The name of the measurement.
        /// </value>
        public string MeasurementName { get; set; } = string.Format(General.DefaultMeasurementName, 1);

        /// <summary>
        /// Gets or sets the trace.
        /// </summary>
        /// <value>
        /// The trace.
        /// </value>
        public Common.DataManagement.Traces.Trace Trace { get => trace; set => this.UpdateProperty(value, ref trace, Property_PropertyChanged); }

        /// <summary>
        /// Gets or sets the measurement sequence identifier in device.
        /// </summary>
        /// <value>
        /// The measurement sequence identifier in device.
        /// </value>
        public int MeasurementSequenceIdInDevice { get; set; }

        /// <summary>
        /// Occurs when <see cref="IsCompleted"/> changed.
        /// </summary>
        public event EventHandler<EventArgs<bool?>> IsCompletedChanged;

        /// <summary>
        /// Starts as false rather than null, so a new measurement reads as not completed until told
        /// otherwise.
        /// </summary>
        private bool? isCompleted = false;

        /// <summary>
        /// Indicates, whether the measurement is completed.
        /// </summary>
        public System.Nullable<bool> IsCompleted
        {
            get => isCompleted;
            set
            {
                // Assigning the same value is a no-op, so IsCompletedChanged fires only on a real
                // change, including to or from null.
                if (isCompleted == value)
                {
                    return;
                }

                isCompleted = value;
                IsCompletedChanged?.Invoke(this, new EventArgs<bool?>(isCompleted));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current object is valid for triggering a measurement.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid for execution; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsValidForExecution => CheckForValidExecutionState(ignoreVacuumCapacitance: false);

        /// <summary>
        /// Initializes a new instance of the <see cref="Measurement"/> class.
        /// </summary>
        public Measurement() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Measurement"/> class.
        /// </summary>
        /// <param name="measurementName">Name of the measurement.</param>
        public Measurement(string measurementName) : this() => MeasurementName = measurementName;

        /// <summary>
        /// Validates this instance. Triggers the data error process.
        /// </summary>
        public override void Validate() => Settings?.Validate();

        /// <summary>
        /// Checks if this instance is in a valid state for execution.
        /// </summary>
        /// <param name="ignoreVacuumCapacitance">if set to <c>true</c> the vacuum capacitance is not considered in the validity check.</param>
        /// <param name="additionalCheckForValidity">A function implementing an additional check for validity. If the passed function returns <c>true</c> the instance is valid for execution.</param>
        /// <returns>
        ///   <c>true</c> if the instance is in valid state for executing a measurement; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckForValidExecutionState(bool ignoreVacuumCapacitance, Func<bool> additionalCheckForValidity = null)
        {
            // Validation runs first so that HasErrors on this instance and on Settings reflect the
            // current values before they are checked below.
            Validate();

            // HasErrors is nullable; null counts as invalid just like true, because only an
            // explicit false passes.
            if (HasErrors != false)
            {
                return false;
            }

            // A missing Settings object makes the expression null, which also fails this check.
            if (Settings?.HasErrors != false)
            {
                return false;
            }

            // The sample thickness must both have a value and be free of errors; a null thickness
            // object fails here before its HasErrors is read.
            if (!(Settings?.SampleThickness?.SampleThickness).HasValue || Settings.SampleThickness.HasErrors != false)
            {
                return false;
            }

            // A missing vacuum capacitance counts as an error, but the whole check is skipped when
            // ignoreVacuumCapacitance is true.
            if (Settings?.VacuumCapacitance?.HasErrors != false && !ignoreVacuumCapacitance)
            {
                return false;
            }

            // The extra check only decides the result once every built-in check has passed;
            // without it the instance is valid.
            if (additionalCheckForValidity is object)
            {
                return additionalCheckForValidity() == true;
            }

            return true;
        }

        /// <summary>
        /// Converts the specified <paramref name="file" /> to a measurement of the current file format.
        /// </summary>
        /// <param name="file">The file to be converted.</param>
        /// <param name="parameter">The optional parameter.</param>
        /// <returns>Returns the converted measurement.</returns>
        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            // The general test settings may be missing; then MeasurementStarted stays null even
            // for a completed measurement.
            var generalTestSettings = file.GetFile<GeneralTestSettings>();
            // Position comes from a static counter shared by all instances, so measurements get
            // consecutive positions in the order they are converted, and the counter keeps rising
            // across later conversions. A null parameter yields a DataTrace, any other value an
            // AirReferenceDataTrace.
            var converted = new Common.Settings.Measurement
            {
                MeasurementName = MeasurementName,
                Position = Position++,
                MeasurementSequenceIdInDevice = MeasurementSequenceIdInDevice,
                IsCompleted = IsCompleted,
                Settings = Settings.Clone(),
                Trace = CreateTrace(parameter),
                MeasurementStarted = IsCompleted == true ? generalTestSettings?.DateCreated : null
            };

            // Raw values are copied item by item into the new trace's collections instead of
            // replacing those collections. ToList takes a snapshot of the source first.
            Trace.RawValues.FdsValues.ToList().ForEach(fds => converted.Trace.RawValues.FdsValues.Add(fds));
            Trace.RawValues.PolarizationValues.ToList().ForEach(pdc => converted.Trace.RawValues.PolarizationValues.Add(pdc));
            converted.Trace.RawValues.PolarizationIndex = Trace.RawValues.PolarizationIndex;
            Trace.RawValues.DepolarizationValues.ToList().ForEach(pdc => converted.Trace.RawValues.DepolarizationValues.Add(pdc));
            converted.Trace.Id = Trace.Id;
            converted.Trace.TraceName = Trace.TraceName;
            converted.Trace.IsActive = Trace.IsActive;
            converted.Trace.Index = Trace.Index;
            converted.Trace.HasCursor = Trace.HasCursor;
            // The style object is assigned, not rebuilt, so a change to Style.Color below is made
            // on the object held by both traces.
            converted.Trace.Style = Trace.Style;

            // A non-null parameter marks an air reference measurement. The colour is picked by
            // whether the trace name ends in "1", the air label is removed from the name, and the
            // thickness and vacuum capacitance are cleared because they do not apply.
            if (parameter is object)
            {
                var styles = Common.Settings.AirReferenceMeasurements.CreateStyles();
                converted.Trace.Style.Color = converted.Trace.TraceName.EndsWith("1") ? styles.Item1.Color : styles.Item2.Color;
                converted.MeasurementName = converted.MeasurementName.Replace(ControlLabels.Air, "").Trim().ConvertToDisplayName();
                converted.Settings.SampleThickness = null;
                converted.Settings.VacuumCapacitance = null;
            }

            return converted;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // This subscription must exist before Settings is assigned, so that the settings
            // assignment and later changes already go through HandlePropertyChanges.
            PropertyChanged += (s, e) => HandlePropertyChanges(e.PropertyName);

            Settings = new MeasurementSettings();
        }

        /// <summary>
        /// Handles the property changes of the model and synchronizes changes.
        /// </summary>
        private void HandlePropertyChanges(string propertyName) => SynchronizeChanges(propertyName);

        /// <summary>
        /// Synchronizes changes.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private void SynchronizeChanges(string propertyName)
        {
            // Renaming the measurement renames its trace too, but only when a trace is present.
            if (propertyName.Equals(nameof(MeasurementName)) && Trace is object)
            {
                Trace.TraceName = MeasurementName;
            }
        }

        /// <summary>
        /// Handles the <see cref="INotifyPropertyChanged.PropertyChanged" /> event of the <see cref="Settings" /> instance.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Property_PropertyChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(sender, e.PropertyName);
    }
}
