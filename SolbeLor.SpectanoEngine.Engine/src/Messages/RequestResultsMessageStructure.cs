/*
 * Eight-byte request: the common header, one 16-bit Result word at offset 4, and Crc at offset 6.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct RequestResultsMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public ushort Result;
        public ushort Crc;
    }
}
