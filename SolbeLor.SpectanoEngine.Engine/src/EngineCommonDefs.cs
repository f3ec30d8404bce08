using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Protocol constants shared by the engine. Several IDs share a character ('C', 'B', 'R', 'D'),
    /// so the ID alone does not tell a request from a response; the message direction and length
    /// must be used too.
    /// </summary>
    internal static class EngineCommonDefs
    {
        public const char StartMeasurementID = 'S'; // Start command
        public const char AbortMeasurementID = 'A'; // Abort command
        public const char MeasurementResultsID = 'M'; // Measurement Results ID (from table 16)
        public const char MeasurementSequenceID = 'P'; // Potential Measuremetn Sequence
        public const char RequestMeasurementSequenceID = 'R'; // Send Measurement Sequence request to Dirana
        public const char IOConfigurationID = 'O'; // IO Config
        public const char RequestIOConfigurationID = 'D'; // Request IO Config
        public const char MainCalibrationID = 'C'; // Main Calibration
        public const char PDCCalibarationID = 'E'; // PDC Callibration
        public const char RequestMainCalibrationID = 'B'; // Request Main Calibration
        public const char RequestPDCCalibrationID = 'G'; // Request PDC Calibration
        /// <summary>
        /// Same character as MainCalibrationID, and RequestCalibrationID below matches
        /// RequestMainCalibrationID; changing one of a pair without the other splits codes the
        /// device treats as one.
        /// </summary>
        public const char CalibrationDataID = 'C';
        public const char RequestCalibrationID = 'B';
        public const char FirwareDownloadID = 'F';
        public const char StatusInformationID = 'I';
        public const char SerialNumberID = 'Z';
        public const char VersionInformationID = 'V';
        public const char ActionID = 'X';
        public const char TestDataID = 'T'; // Request and response. Maybe only for factory use.
        public const char DiagnosticDataID = 'Y';
        public const char MeasurementTimeInfoId = 'H';
        public const char LoggingInformationId = 'L';
        /// <summary>
        /// Same character as RequestMeasurementSequenceID; the response reuses the request code.
        /// </summary>
        public const char ResponseMeasurementSequenceID = 'R'; // Acknowledge to msg. Parameter set status in this msg
        public const char ResponseIOConfigurationID = 'D'; // Respones to msg. Parameter set status in this msg
        public const char ResponseMainCalibrationID = 'B'; // Respones to request. Calibration data
        public const char ResponsePDCCalibrationID = 'G'; // Respones to request. Calibration data
        public const char ResponseCalibrationID = 'B'; // Respones to request
        public const int MaxNumberOfFrequencyValues = 79;
        public const int MainCalibrationReservedWords = 49;
        public const int PdcCalibrationReservedWords = 123;
        public const int DiagnosticReservedWords = 7;
        public const int TestDataReservedWords = 162;

        /// <summary>
        /// Device address byte for this instrument.
        /// </summary>
        public static readonly Byte DiranaDeviceID = 5;

        public static readonly int PDC_TimeStep = 1; //for f>60Hz and f*PDC_TimeStep<=1 Time step 
                                                     //for f>2% of  fNyquist and f*PDC_TimeStep<=2 Time step 2
        public static readonly int RxTimeout = 5000; // in ms
        public static readonly int RxTimeoutLong = 10000; // in ms
        public static readonly int Retries = 2;

        /// <summary>
        /// Header is two bytes; the fixed lengths below include it, e.g. a simple message is header
        /// plus one byte, 3 in all.
        /// </summary>
        public static readonly ushort MessageHeaderLength = 2;
        public static readonly ushort SimpleMessageLength = 3;
        /// <summary>
        /// The 256-byte messages carry up to 252 data bytes after header and checksum-related
        /// overhead, matching MaxLoggingDataValues.
        /// </summary>
        public static readonly ushort SequenceMessageLength = 256;
        public static readonly ushort IOConfigurationMessageLength = 6;
        public static readonly ushort CalibrationMessageLength = 256;
        public static readonly ushort MeasurementResultsMessageLength = 256;
        public static readonly ushort TestDataMessageLength = 256;
        public static readonly ushort VersionInformationMessageLength = 17;
        public static readonly ushort StatusInformationMessageLength = 7;
        public static readonly ushort RequestResultsMessageLength = 4;
        public static readonly ushort FirmwareMessageLength = 256;
        public static readonly ushort ActionMessageLength = 5;
        public static readonly ushort SerialNumberMessageLength = 7;
        public static readonly ushort DiagnosticDataMessageLength = 32;
        public static readonly ushort MeasurementTimeInfoLength = 10;
        public static readonly ushort RequestMeasurementTimeInfoLength = 3;
        public static readonly ushort LogingInfoMessageLength = 256;
        public static readonly ushort RequestLoggingInfoLength = 3;

        /// <summary>
        /// Counted in words; firmware messages use the same limit as MaxFirmwareWords, so one
        /// message holds 252 * 2 = 504 bytes of payload.
        /// </summary>
        public static readonly int MaxLoggingDataValues = 252; //useful data words to be parsed to Measurement-/ Test- Data / Firmware
        /// <summary>
        /// Half of MaxLoggingDataValues, consistent with result values taking two words each.
        /// </summary>
        public static readonly int MaxResultDataValues = 126;

        public static readonly int MaxFirmwareWords = 252;

        public static readonly float MaxAmplitude = 220f;
        public static readonly float MinAmplitude = -220f;
        public static readonly float MaxFrequency = 5000f;
        public static readonly float MinFrequency = 0f;

        /// <summary>
        /// Range limits for user parameters; callers check input against these pairs before
        /// sending.
        /// </summary>
        public static readonly ushort MaxOutputTimePDC = 49150;
        public static readonly ushort MinOutputTimePDC = 0;

        public static readonly ushort MinNumberOfTransientOscillations = 0;
        public static readonly ushort MaxNumberOfTransientOscillations = 10000;

        public static readonly ushort MinFDS_PDC_Pause = 0;
        /// <summary>
        /// Full ushort range, so this pause needs no further bound check.
        /// </summary>
        public static readonly ushort MaxFDS_PDC_Pause = 65535;

        // USB Settings
        public static readonly uint Baudrate = 3000000;

    }
}
