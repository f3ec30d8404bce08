/*
 * Older main calibration message layout: header, calibration date, output calibration and six FDS
 * calibration blocks. Nine Single coefficients follow for high voltage, the ±15 V rails and supply
 * voltage, then a reserved block and a Crc.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct CalibrationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public CalibrationDate MainCalibrationDate;
        public OutputCalibrationStruct OutputCalibration;
        /// <summary>
        /// The six blocks cover both channels across the three current ranges in the field names,
        /// channel 1 first.
        /// </summary>
        public FDS_MeasurementCalibration FDS_Ch1_50mA;
        public FDS_MeasurementCalibration FDS_Ch1_1mA;
        public FDS_MeasurementCalibration FDS_Ch1_20uA;
        public FDS_MeasurementCalibration FDS_Ch2_50mA;
        public FDS_MeasurementCalibration FDS_Ch2_1mA;
        public FDS_MeasurementCalibration FDS_Ch2_20uA;
        public Single PositiveHighVoltageGain;
        public Single PositiveHighVoltageOffset;
        public Single NegativeHighVoltageGain;
        public Single NegativeHighVoltageOffset;
        public Single Positive15Vmultiplier;
        public Single Negative15Vmultiplier;
        public Single SupplyVoltageCoefficientA;
        public Single SupplyVoltageCoefficientB;
        public Single SupplyVoltageCoefficientC;
        /// <summary>
        /// Reserved is 49 16-bit words, or 98 bytes, marshaled inline before Crc.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 49)]
        public UInt16[] Reserved;
        public ushort Crc;
    }
}
