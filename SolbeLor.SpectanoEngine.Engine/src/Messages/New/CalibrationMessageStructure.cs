/*
 * Newer calibration message shape. Its six-byte header adds CalibrationDataType and C to the
 * common fields. Data is typed as ICalibrationMessageDataStruct, whose GetData yields an
 * ICalibrationData, and a Crc follows it.
 */
using System.Runtime.InteropServices;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine.Messages.New
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct CalibrationMessageStructure
    {
        public CalibrationMessageStructureHeader Header;
        public ICalibrationMessageDataStruct Data;
        public ushort Crc;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct CalibrationMessageStructureHeader
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public byte CalibrationDataType;
        public byte C;
    }

    internal interface ICalibrationMessageDataStruct
    {
        ICalibrationData GetData();
    }
}
