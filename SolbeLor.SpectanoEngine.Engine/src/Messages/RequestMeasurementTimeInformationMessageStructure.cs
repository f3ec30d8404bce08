/*
 * Six-byte request: the common header followed directly by a 16-bit Crc, with no payload.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct RequestMeasurementTimeInformationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public ushort Crc;
    }
}
