/*
 * Base class for settings files that carry a live list of Measurement objects and report changes
 * inside it as property changes of the settings object. The constructor creates the list and
 * subscribes to CollectionChanged. CleanUp removes both kinds of subscription and empties the
 * list. AddReferenceMeasurement builds a styled measurement and subscribes to it before adding it.
 * A derived class that rebuilds the list, as AirReferenceMeasurements.InitializeMeasurements does,
 * calls CleanUp and then subscribes to CollectionChanged again.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;

using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.CommonGUI.Styling;
using SolbeLor.Tools.FileManagement.FileContent;

using SpectanoAnalyzerSuite.Common.DataManagement.Traces;

namespace SpectanoAnalyzerSuite.Common.Settings
{
    public abstract class AirReferenceMeasurementsBase : FileContentBase
    {
        #region Properties

        /// <summary>
        /// Not written to the settings file; only the setter's callers in derived classes can
        /// replace the list.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ObservableCollection<Measurement> Measurements
        {
            get => measurements;
            protected set
            {
                if (Equals(measurements, value))
                {
                    return;
                }

                measurements = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region Constructors

        protected AirReferenceMeasurementsBase()
        {
            Measurements = new ObservableCollection<Measurement>();
            Measurements.CollectionChanged += Measurements_CollectionChanged;
        }

        #endregion Constructors

        #region Event Handling

        /// <summary>
        /// Re-raises a measurement's change with the measurement as sender and the same property
        /// name, so listeners on the settings object see edits made to individual items.
        /// </summary>
        protected void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(sender, e.PropertyName);
        }

        /// <summary>
        /// Hands each collection change to the OnPropertyCollectionChanged extension together with
        /// the item handler.
        /// </summary>
        protected void Measurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnPropertyCollectionChanged<Measurement>(e, Measurement_PropertyChanged);
        }

        #endregion Event Handling

        #region Methods

        protected void CleanUp()
        {
            if (Measurements == null)
            {
                return;
            }

            // The collection handler is detached before Clear, so emptying the list does not run
            // it. ToList gives a List so that ForEach can detach the item handler from every
            // measurement.
            Measurements.CollectionChanged -= Measurements_CollectionChanged;
            Measurements.ToList().ForEach(m => m.PropertyChanged -= Measurement_PropertyChanged);
            Measurements.Clear();
        }

        protected void AddReferenceMeasurement(System.Windows.Media.Color traceColor, string measurementName, int position)
        {
            var measurement = new Measurement
                              {
                                  Trace = new AirReferenceDataTrace
                                          {
                                              Style = new LineStyle
                                                      {
                                                          Color = traceColor,
                                                          Pattern = SolbeLor.Tools.CommonGUI.Enumerations.LinePattern.Solid
                                                      }
                                          },

                                  MeasurementName = measurementName,
                                  Position = position
                              };

            // The item handler is attached before the add, so property changes of the new
            // measurement reach this object.
            measurement.PropertyChanged += Measurement_PropertyChanged;
            Measurements.Add(measurement);
        }

        #endregion Methods

        #region Member Fields

        private ObservableCollection<Measurement> measurements;

        #endregion Member Fields
    }
}
