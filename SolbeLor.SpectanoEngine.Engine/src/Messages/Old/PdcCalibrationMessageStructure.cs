/*
 * Older PDC calibration message layout: header, calibration date, and eight PDC calibration blocks
 * ordered channel 1 then channel 2, each from 20mA down to 10nA. A reserved block and a Crc
 * follow.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct PdcCalibrationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public CalibrationDate PdcCalibrationDate;
        public PDC_MeasurementCalibration PDC_Ch1_20mA;
        public PDC_MeasurementCalibration PDC_Ch1_100uA;
        public PDC_MeasurementCalibration PDC_Ch1_1uA;
        public PDC_MeasurementCalibration PDC_Ch1_10nA;
        public PDC_MeasurementCalibration PDC_Ch2_20mA;
        public PDC_MeasurementCalibration PDC_Ch2_100uA;
        public PDC_MeasurementCalibration PDC_Ch2_1uA;
        public PDC_MeasurementCalibration PDC_Ch2_10nA;
        /// <summary>
        /// Reserved is 123 16-bit words, or 246 bytes, marshaled inline before Crc.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 123)]
        public UInt16[] Reserved;
        public ushort Crc;
    }
}
