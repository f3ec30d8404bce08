/*
 * Converts version-2 air reference settings, read from AirReferenceSettings.xml, into the current
 * air reference settings inside a file container. Convert removes the old entry and creates the
 * new settings under the same name. It stores each non-null air gap height under the key of the
 * selected test cell entry, copies the material kinds and the first C0 reference, and clears the
 * second. The properties marked XmlIgnore are runtime flags only and are not serialized.
 * InitializeMeasurements prepares the measurement collection and adds two reference measurements.
 */
namespace SpectanoAnalyzerSuite.FileComponents.Spectano2Converter.Helper.Version2
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Xml.Serialization;

    using SolbeLor.Tools.Common.Collections;
    using SolbeLor.Tools.FileManagement.Interfaces;

    using SpectanoAnalyzerSuite.Common.DataManagement;
    using SpectanoAnalyzerSuite.Common.Helper;
    using SpectanoAnalyzerSuite.Common.Settings;
    using SpectanoAnalyzerSuite.FileComponents.Interfaces;
    using SpectanoAnalyzerSuite.ResourceLibrary;
    #endregion

    public class AirReferenceMeasurements : Common.Settings.AirReferenceMeasurementsBase, IConvertFile
    {
        #region Public properties
        public static string FileName { get; } = "AirReferenceSettings.xml";
        public override string Name => FileName;

        #region "Air reference"
        /// <summary>
        /// By default there is one entry, mapping the disk electrodes plugin id to the Air label.
        /// </summary>
        public ObservableDictionary<Guid, string> MaterialKinds { get; set; } = new ObservableDictionary<Guid, string>
                                                                      {
                                                                          { CommonDefinitions.DiskElectrodesPluginId, ControlLabels.Air }
                                                                      };
        public bool ActiveAirReference { get; set; }

        public double? AirGapHeight1 { get; set; }
        public double? AirGapHeight2 { get; set; }
        /// <summary>
        /// The first C0 reference defaults to 1, while the second defaults to null.
        /// </summary>
        public double? C0OtherReference1 { get; set; } = 1;
        public double? C0OtherReference2 { get; set; }
        #endregion

        [XmlIgnore]
        public bool IsDiskTestCell { get; set; }

        [XmlIgnore]
        public bool EnableGeneralSettings { get; set; } = true;
        [XmlIgnore]
        public bool EnableReferenceSettings1 { get; set; } = true;
        [XmlIgnore]
        public bool EnableReferenceSettings2 { get; set; } = true;
        [XmlIgnore]
        public bool EnableReferenceSettings { get; set; } = true;
        #endregion

        #region Public methods
        /// <summary>
        /// Runs CleanUp before anything else, then reuses the existing collection or creates one.
        /// It finally adds reference measurements 1 and 2 in that order.
        /// </summary>
        public void InitializeMeasurements()
        {
            CleanUp();
            if (Measurements == null)
            {
                Measurements = new ObservableCollection<Measurement>();
            }
            // The handler is attached only after the null check, so the subscription never targets
            // a missing collection.
            Measurements.CollectionChanged += Measurements_CollectionChanged;

            // CreateStyles returns a pair of styles: Item1 colors reference 1 and Item2 colors
            // reference 2.
            var airReferenceMeasurements = Common.Settings.AirReferenceMeasurements.CreateStyles();
            AddReferenceMeasurement(airReferenceMeasurements.Item1.Color, ControlLabels.Reference1, 1);
            AddReferenceMeasurement(airReferenceMeasurements.Item2.Color, ControlLabels.Reference2, 2);
        }

        public IFileContent Convert(IFileContainer file, object parameter = null)
        {
            // A non-null parameter is cast to string and used as the file name instead of Name; a
            // non-string parameter makes the cast throw.
            var filename = parameter == null ? Name : (string)parameter;
            // The old entry is removed first, so the converted settings are then created under
            // that same name.
            file.Remove(filename);
            var converted = parameter == null ? file.GetOrCreateFile<Common.Settings.AirReferenceMeasurements>() : file.GetOrCreateFile<Common.Settings.AirReferenceMeasurements>((string)parameter);
            var testCellSettings = file.GetOrCreateFile<Common.Settings.TestCellSettings>();
            // The entry is found by matching its value against the selected id, and its key then
            // indexes the air gap heights. First throws if no entry matches.
            var testCellSettingsEntry = testCellSettings.SelectedTestCellSettings.First(kv => kv.Value.Equals(testCellSettings.SelectedTestCellSettingsId));
            if (AirGapHeight1 != null)
            {
                converted.AirGapHeight1.Add(testCellSettingsEntry.Key, AirGapHeight1);
            }
            if (AirGapHeight2 != null)
            {
                converted.AirGapHeight2.Add(testCellSettingsEntry.Key, AirGapHeight2);
            }
            converted.ActiveAirReference = ActiveAirReference;
            // Clearing first means the converted instance ends up holding exactly the old material
            // kinds, not its own defaults plus them.
            converted.MaterialKinds.Clear();
            MaterialKinds.ToList().ForEach(kv => converted.MaterialKinds.Add(kv.Key, kv.Value));
            converted.C0OtherReference1 = C0OtherReference1;
            // Only the first C0 reference is carried over; the second is always reset.
            converted.C0OtherReference2 = null;
            // When the "other" test cell is selected, the air reference is switched off, whatever
            // value was copied above.
            if (testCellSettings.SelectedTestCellSettingsId == CommonDefinitions.OtherTestSettingsId)
            {
                converted.ActiveAirReference = false;
            }
            return converted;
        }
        #endregion
    }
}
