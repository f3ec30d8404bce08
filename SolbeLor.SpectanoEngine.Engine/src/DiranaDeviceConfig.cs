using System;
using System.Linq;
using System.Text;

namespace SolbeLor.SpectanoEngine.Engine
{
#region Public class definitions

    /// <summary>
    /// Contains the complete device configuration of the DIRANA device.
    /// It should be uses as the top level device configuration file.
    /// </summary>
    [Serializable()]
    public class DiranaDeviceConfig
    {
        #region Constructors and properties

        /// <summary>
        /// Device configuration for use with the .Net XML serialization,
        /// e.g. use with <code>System.Xml.Serialization.XmlSerializer</code>.
        /// </summary>
        public DiranaDeviceConfig()
        {
            // The parameterless constructor fills every settings block so a file lacking an
            // element still yields non-null settings; blocks not created here stay null unless the
            // file supplies them.
            IOConfiguration = new IOConfiguration();
            MeasurementSettings = new MeasurementSettings();
            MainCalibration = new MainCalibrationData();
            PdcCalibration = new PdcCalibrationData();
            Calibration = new Calibration();
        }

        /// <summary>
        /// Capture the configuration of the DIRANA device.
        /// </summary>
        /// <param name="diranaDeviceData">The DIRANA device to capture the configuration from.</param>
        public DiranaDeviceConfig(IDiranaDeviceDataProvider diranaDeviceData)
        {
            // Settings and calibration are taken by reference, so later changes on the device show
            // up in this object until it is serialized.
            IOConfiguration = diranaDeviceData.IOConfiguration;
            MeasurementSettings = diranaDeviceData.MeasurementSettings;
            MainCalibration = diranaDeviceData.MainCalibration;
            PdcCalibration = diranaDeviceData.PdcCalibration;
            Calibration = diranaDeviceData.Calibration;
            Version = diranaDeviceData.VersionInformation;
            // Status, results, diagnostics and timing are wrapped in serializable forms; a null
            // source stays null instead of being wrapped.
            DeviceStatus = (diranaDeviceData.Status == null) ? null : new StatusSerializable(diranaDeviceData.Status);
            MeasurementResults = (diranaDeviceData.Results == null) ? null : new MeasurementResultsSerializable(diranaDeviceData.Results);
            DiagnosticData = (diranaDeviceData.DiagnosticData == null) ? null : new DiagnosticDataSerializable(diranaDeviceData.DiagnosticData);
            TestData = diranaDeviceData.TestData;
            MeasurementTime = (diranaDeviceData.MeasurementTimeInformation == null) ? null : new MeasurementTimeInformationSerializable(diranaDeviceData.MeasurementTimeInformation);
            // Only devices that also implement the playback interface carry playback data; for
            // others PlaybackData stays null.
            IPlaybackDataProvider pdp = diranaDeviceData as IPlaybackDataProvider;
            if ((pdp != null) && (pdp.PlaybackData != null))
            {
                PlaybackData = new MeasurementResultsSerializable(pdp.PlaybackData);
            }
        }

        /// <summary>
        /// Holds the (static) configuration of the DIRANA device.
        /// </summary>
        public IOConfiguration IOConfiguration { get; set; }

        /// <summary>
        /// Contains the user setting as defined by the user.
        /// </summary>
        public MeasurementSettings MeasurementSettings { get; set; }

        /// <summary>
        /// Hold the calibration values.
        /// </summary>
        public MainCalibrationData MainCalibration { get; set; }

        /// <summary>
        /// Hold the calibration values for the PDC (if any).
        /// </summary>
        public PdcCalibrationData PdcCalibration { get; set; }

        /// <summary>
        /// Contains FDS calibration info (the name of the used calibration file), calibration data for the pump laser and the output.
        /// </summary>
        public Calibration Calibration { get; set; }

        /// <summary>
        /// Holds the version information of the device.
        /// </summary>
        public VersionInformation Version { get; set; }

        /// <summary>
        /// Holds the device status.
        /// </summary>
        public StatusSerializable DeviceStatus { get; set; }

        /// <summary>
        /// Holds the measurement results.
        /// </summary>
        public MeasurementResultsSerializable MeasurementResults { get; set; }

        /// <summary>
        /// Holds the playback data (if any).
        /// </summary>
        public MeasurementResultsSerializable PlaybackData { get; set; }

        /// <summary>
        /// Holds the diagnostic data.
        /// </summary>
        public DiagnosticDataSerializable DiagnosticData { get; set; }

        /// <summary>
        /// Holds the test data.
        /// </summary>
        public TestData TestData { get; set; }

        /// <summary>
        /// Holds the measurement time information.
        /// </summary>
        public MeasurementTimeInformationSerializable MeasurementTime { get; set; }

        #endregion

        #region Public method definitions
        /// <summary>
        /// Copy the settings to the DIRANA device.
        /// </summary>
        /// <param name="diranaDeviceData">The DIRANA device to copy the settings to.</param>
        /// <param name="excludeResults">If true, the results are excluded, that means when loading a device configuration it is not copied to the device.</param>
        /// <param name="excludeAdditionalInformation">If true, the additional device data is excluded, that means when loading a device configuration it is not copied to the device.</param>
        public void CopyTo(IDiranaDeviceDataProvider diranaDeviceData, bool excludeResults = false, bool excludeAdditionalInformation = false)
        {
            // Settings and main/PDC calibration are replaced by reference, while the device's
            // Calibration object is kept and only its members are overwritten.
            diranaDeviceData.IOConfiguration = IOConfiguration;
            diranaDeviceData.MeasurementSettings = MeasurementSettings;
            diranaDeviceData.Calibration.FdsCalibrationInfo = Calibration.FdsCalibrationInfo;
            diranaDeviceData.Calibration.FdsCalibrationCH1 = Calibration.FdsCalibrationCH1;
            diranaDeviceData.Calibration.FdsCalibrationCH2 = Calibration.FdsCalibrationCH2;
            diranaDeviceData.Calibration.InternalMeasurementCalibration = Calibration.InternalMeasurementCalibration;
            diranaDeviceData.Calibration.OutputCalibration = Calibration.OutputCalibration;
            diranaDeviceData.Calibration.PdcCalibrationInfo = Calibration.PdcCalibrationInfo;
            diranaDeviceData.Calibration.PdcCalibrationCH1 = Calibration.PdcCalibrationCH1;
            diranaDeviceData.Calibration.PdcCalibrationCH2 = Calibration.PdcCalibrationCH2;
            diranaDeviceData.MainCalibration = MainCalibration;
            diranaDeviceData.PdcCalibration = PdcCalibration;
            // A file written from a device with a null status carries no DeviceStatus, so the
            // device status is then left as it is.
            if (DeviceStatus != null)
                diranaDeviceData.Status.SetStatus(DeviceStatus.ToStatus());
            if(excludeResults == false)
            {
                // MeasurementResults is converted only when the file holds them; otherwise the
                // device results are left as they are.
                if (MeasurementResults != null)
                    diranaDeviceData.Results.SetResults(MeasurementResults.ToMeasurementResults());
                IPlaybackDataProvider pdp = diranaDeviceData as IPlaybackDataProvider;
                if (pdp != null)
                {
                    // A null PlaybackData clears any playback data already on the device rather
                    // than leaving it.
                    pdp.PlaybackData = (PlaybackData == null) ? null : new MeasurementResults(PlaybackData);
                }
            }
            if (excludeAdditionalInformation == false)
            {
                diranaDeviceData.VersionInformation.SetVersionInformation(this.Version);
                diranaDeviceData.DiagnosticData.SetDiagnosticData(new DiagnosticData(this.DiagnosticData));
            }
            // Timing information belongs to both results and additional information, so it is
            // copied only when neither is excluded.
            if ((excludeAdditionalInformation == false) && (excludeResults == false))
            {
                diranaDeviceData.MeasurementTimeInformation.SetMeasurementTimeInfo(new MeasurementTimeInformation(this.MeasurementTime));
            }

        }
        #endregion



    }

    /// <summary>
    /// Takes care of persisting a <see cref="DiranaDeviceConfig"/> class object. It can be used to read and write the configuration file.
    /// </summary>
    static class DiranaDeviceConfigFile
    {
        /// <summary>
        /// Read <code>DiranaDeviceConfig</code> configuration.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns>Returns <code>DiranaDeviceConfig</code> object valid parse, otherwise throws exception.</returns>
        public static DiranaDeviceConfig ReadDeviceConfiguration(string fileName)
        {
            DiranaDeviceConfig config;
            // FileShare.Read lets other readers open the file at the same time but keeps writers
            // out while it is parsed.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Open,
                                                                                  System.IO.FileAccess.Read,
                                                                                  System.IO.FileShare.Read))
            {
                config = ReadDeviceConfiguration(stream);
                stream.Close();
            }
            return config;
        }

        /// <summary>
        /// Read <code>DiranaDeviceConfig</code> configuration.
        /// </summary>
        /// <param name="stream">The input stream.</param>
        /// <returns>Returns <code>DiranaDeviceConfig</code> object valid parse, otherwise throws exception.</returns>
        public static DiranaDeviceConfig ReadDeviceConfiguration(System.IO.Stream stream)
        {
            using (System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(stream))
            {
                // Clearing the resolver stops the reader from fetching external DTDs or entities
                // referenced by the file.
                reader.XmlResolver = null;
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(DiranaDeviceConfig));
                // Malformed XML or a wrong root element makes Deserialize throw
                // InvalidOperationException; no partial object is returned.
                DiranaDeviceConfig config = (DiranaDeviceConfig)serializer.Deserialize(reader);
                return config;
            }
        }

        /// <summary>
        /// Save <code>DiranaDeviceConfig</code> configuration.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <param name="diranaDeviceConfiguration">The <code>DiranaDeviceConfig</code> object when you want to save.</param>
        public static void SaveDeviceConfiguration(string fileName, DiranaDeviceConfig diranaDeviceConfiguration)
        {
            // FileMode.Create truncates an existing file, so a failed serialization leaves a
            // partial file behind.
            using (System.IO.FileStream stream = System.IO.File.Open(fileName, System.IO.FileMode.Create,
                                                                                  System.IO.FileAccess.Write,
                                                                                  System.IO.FileShare.ReadWrite))
            {
                SaveDeviceConfiguration(stream, diranaDeviceConfiguration);
                stream.Close();
            }
        }

        /// <summary>
        /// Save <code>DiranaDeviceConfig</code> configuration.
        /// </summary>
        /// <param name="stream">The output stream.</param>
        /// <param name="diranaDeviceConfiguration">The <code>DiranaDeviceConfig</code> object when you want to save.</param>
        public static void SaveDeviceConfiguration(System.IO.Stream stream, DiranaDeviceConfig diranaDeviceConfiguration)
        {
            // The writer is UTF-8 with a byte order mark; reading back relies on the XML reader
            // detecting that encoding.
            using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(stream, Encoding.UTF8))
            {
                writer.Formatting = System.Xml.Formatting.Indented;
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(DiranaDeviceConfig));
                serializer.Serialize(writer, diranaDeviceConfiguration);
                // Flush before Close makes sure the indented output reaches the stream before the
                // using block ends.
                writer.Flush();
                writer.Close();
            }
        }
    }

#endregion
}
