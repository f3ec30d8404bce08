/*
 * Six-byte header placed before measurement results: the common fields plus one-byte DataValues
 * and MeasurementInformation fields, and no Crc.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct MeasurementResultsMessageHeaderStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public byte DataValues;
        public byte MeasurementInformation;
    }
}
