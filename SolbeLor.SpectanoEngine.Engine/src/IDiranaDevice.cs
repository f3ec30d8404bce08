/*
 * Public contract for one device: online and worker state, identification, transfer operations and
 * change notifications. Control calls disconnect, start, stop and send numbered actions. Paired
 * Download and Upload calls move configuration, main and PDC calibration, serial numbers,
 * firmware, logging, test, diagnostic and timing data, each returning a bool. Loaded logging data
 * is exposed as one array per logging category. Subscribers learn of online, status and result
 * changes through the three events.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using SolbeLor.SpectanoEngine.Engine.Messages;
using SolbeLor.SpectanoEngine.Engine.Messages.Old;
using SolbeLor.SpectanoEngine.Engine.Messages.New;

namespace SolbeLor.SpectanoEngine.Engine
{
    public interface IDiranaDevice : IDiranaDeviceDataProvider
    {
        //*****************************************

        //  Properties

        //*****************************************

        //  FromChild
        bool IsOnline { get; }
        LoggingData[] LoggingData_FDS { get; }
        LoggingData[] LoggingData_Pol { get; }
        LoggingData[] LoggingData_Depol { get; }
        IntPtr Handle { get; }

        bool IsStatusPollingWorkerBusy { get; }

        bool IsUploadResultsWorkerBusy { get; }

        //  IDiranaDeviceProperties
        int HWVersion { get; }
        int DeviceID { get; }
        bool SupportsLogging { get; }

        //*****************************************

        //  Functions

        //*****************************************

        //  IDiranaDeviceControl
        bool Disconnect(bool stopPolling);
        bool Start();
        bool Stop();
        /// <summary>
        /// Messages.Action is qualified because the using of System also imports the System.Action
        /// delegate, which would make a bare Action ambiguous. data defaults to 0 at call sites
        /// that omit it.
        /// </summary>
        bool Action(Messages.Action type, int data = 0);

        //  IDiranaDeviceDataRequest
        bool DownloadConfiguration();
        bool UploadConfiguration();

        bool DownloadMainCalibration();
        bool UploadMainCalibration();

        bool DownloadPdcCalibration();
        bool UploadPdcCalibration();

        bool DownloadSerialNumber(SerialNumberType type, SerialNumber serialNumber);

        bool UploadVersionInformation();
        bool UploadTestData();
        bool UploadLoggingInformation();
        bool UploadLoggingInformation(bool fromStart);
        bool UploadLoggingInformation(LoggingDataType type);
        bool UploadLoggingInformation(LoggingDataType type, bool fromStart);
        /// <summary>
        /// These overloads let callers choose the logging category, the fromStart flag and a
        /// message limit, or leave them out.
        /// </summary>
        bool UploadLoggingInformation(LoggingDataType type, bool fromStart, int maximumNumberOfMessages);

        bool DownloadFirmware(string fwFilePath);
        /// <summary>
        /// Firmware can be given either as a file path or as an already open stream.
        /// </summary>
        bool DownloadFirmware(Stream fwFileStream);
        bool UploadDiagnosticData();
        bool UploadMeasurementTimeInformation();

        //  IEngineXML
        void Serialize(XmlTextWriter xmlTextWriter);
        void Deserialize(XmlTextReader xmlTextReader);

        //  IDisposable
        void Dispose();

        bool UploadCalibration();
        bool DownloadCalibration();

        bool IsMeasurementRunning { get; }
        bool IsVirtualDevice { get; }
        string VirtualDiranaDeviceFullName { get; }

        event OnlineStateChanged OnlineStateChanged;
        event ResultsLoaded ResultsLoaded;
        event StatusChanged StatusChanged;
    }
}
