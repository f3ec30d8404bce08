/*
 * Six-byte message: the common header with Crc at offset 4 and no payload.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct SimpleMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public ushort Crc;
    }
}
