/*
 * Holds version-1 air reference settings and their measurements, and rewrites them into the
 * version-2 layout of a file container. Convert removes the old entry by its fixed name and fills
 * a version-2 AirReferenceMeasurements object with the scalar settings. It then converts each
 * measurement into a separate measurements container. The constructor wires the Measurements
 * collection so that changes to the measurements are reported through this object's own
 * property-changed notification.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using SolbeLor.Tools.Common.Helper;
using SolbeLor.Tools.FileManagement.FileContent;
using SolbeLor.Tools.FileManagement.Interfaces;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.FileComponents.Interfaces;
using SpectanoAnalyzerSuite.ResourceLibrary;

namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version1
{
    public class AirReferenceMeasurements : FileContentBase, IConvertFile
    {
        #region Constructor(s)

        public AirReferenceMeasurements()
        {
            // The collection is created once and has no setter, so the CollectionChanged
            // subscription made here stays attached for the object's life.
            Measurements = new ObservableCollection<Measurement>();
            Measurements.CollectionChanged += Measurements_CollectionChanged;
        }

        #endregion

        #region Propertie(s)

        /// <summary>
        /// Static and fixed, so every instance reports this same Name. Convert uses it both to
        /// remove the old entry and as the parameter handed to each measurement's Convert.
        /// </summary>
        public static string FileName { get; } = "AirReferenceMeasurements.xml";

        public override string Name
        {
            get
            {
                return FileName;
            }
        }

        public bool ActiveAirReference { get; set; }

        public double? AirGapHeight1 { get; set; }

        public double? AirGapHeight2 { get; set; }

        public double? C0Reference1 { get; set; }

        public double? C0Reference2 { get; set; }

        public ObservableCollection<Measurement> Measurements { get; }

        [Required(
            ErrorMessageResourceType = typeof(ErrorMessages),
            ErrorMessageResourceName = nameof(ErrorMessages.FieldIsMandatory))]
        public double? C0OtherReference1 { get; set; } = 1;

        public double? C0OtherReference2 { get; set; } = 1;

        #region Debug-Only

        /// <summary>
        /// XmlIgnore keeps these flags out of XML serialization of this file; none of them is read
        /// in the code here.
        /// </summary>
        [XmlIgnore]
        public bool EnableGeneralSettings { get; set; } = true;

        [XmlIgnore]
        public bool EnableReferenceSettings1 { get; set; } = true;

        [XmlIgnore]
        public bool EnableReferenceSettings2 { get; set; } = true;

        [XmlIgnore]
        public bool EnableReferenceSettings { get; set; } = true;

        #endregion

        #endregion

        #region Method(s)

        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            file.Remove(FileName);
            var airMeasurements = file.GetOrCreateFile<Version2.AirReferenceMeasurements>();
            airMeasurements.ActiveAirReference = ActiveAirReference;
            airMeasurements.AirGapHeight1 = AirGapHeight1;
            airMeasurements.AirGapHeight2 = AirGapHeight2;
            airMeasurements.C0OtherReference1 = C0OtherReference1;
            airMeasurements.C0OtherReference2 = C0OtherReference2;
            var airMeasurementsDataContainer = file.OpenContainer(MeasurementsManager.AirReferenceMeasurementsContainerName);

            foreach (var measurement in Measurements)
            {
                airMeasurementsDataContainer.AddOrUpdate(measurement.Convert(file, FileName));
            }

            // Returns this version-1 object, not the version-2 object filled above.
            return this;
        }

        #region Event handling

        private void Measurement_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises a measurement's change with the measurement as sender and the same
            // property name.
            OnPropertyChanged(sender, e.PropertyName);
        }

        private void Measurements_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Passes the change arguments and the item handler above to the
            // OnPropertyCollectionChanged helper.
            this.OnPropertyCollectionChanged<Measurement>(e, Measurement_PropertyChanged);
        }

        #endregion

        #endregion
    }
}
