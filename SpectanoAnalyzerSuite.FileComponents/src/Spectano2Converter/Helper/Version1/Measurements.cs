using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version1
{
    /// <summary>
    /// Represents a collection of measurements.
    /// </summary>
    public class Measurements : FileContentBase, IConvertFile
    {
        private ObservableCollection<Measurement> measurementCollection;

        /// <summary>
        /// Gets the filename.
        /// </summary>
        /// <value>
        /// The filename.
        /// </value>
        public static string FileName { get; } = "Measurements.xml";

        /// <summary>
        /// Gets the name of the file to be used.
        /// </summary>
        /// <value>
        /// The name of the file.
        /// </value>
        public override string Name => FileName;

        /// <summary>
        /// Gets or sets the measurement collection.
        /// </summary>
        /// <value>
        /// The measurement collection.
        /// </value>
        public ObservableCollection<Measurement> MeasurementCollection
        {
            get => measurementCollection;
            // UpdateProperty wires two handlers: one for changes to the collection and one for
            // property changes of each measurement in it.
            set => this.UpdateProperty(value, ref measurementCollection, MeasurementCollection_PropertyChanged, Measurement_PropertyChanged);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Measurements"/> class.
        /// </summary>
        public Measurements() => MeasurementCollection = new ObservableCollection<Measurement>();

        /// <summary>
        /// Converts the specified <paramref name="file" />.
        /// </summary>
        /// <param name="file">The file to be converted.</param>
        /// <param name="parameter">The optional parameter.</param>
        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            // Every converted measurement goes into the measurements container of the current
            // format. AddOrUpdate means an entry that already exists is updated, not duplicated.
            var container = file.OpenContainer(Common.DataManagement.MeasurementsManager.MeasurementsContainerName);

            foreach (var m in MeasurementCollection)
            {
                // No parameter is passed, so each measurement becomes a plain DataTrace, never an
                // air reference trace.
                container.AddOrUpdate(m.Convert(file));
            }

            // The old list file is removed only after all entries have converted; an exception
            // above leaves it in place.
            file.Remove(FileName);

            // The old instance is returned, not the container.
            return this;
        }

        /// <summary>
        /// Handles the collection changed event of the measurement collection.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void MeasurementCollection_PropertyChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Moves the per-item handler onto added items, then raises a change for the collection
            // property itself.
            this.OnPropertyCollectionChanged(e, Measurement_PropertyChanged);
            OnPropertyChanged(this, nameof(MeasurementCollection));
        }

        /// <summary>
        /// Handles the <see cref="INotifyPropertyChanged.PropertyChanged"/> event of the <see cref="Measurement"/> instance.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e) => OnPropertyChanged(sender, e.PropertyName);
    }
}
