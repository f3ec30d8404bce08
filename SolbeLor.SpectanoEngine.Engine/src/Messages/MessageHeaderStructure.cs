/*
 * Four-byte header matching the leading ID, device and 16-bit length fields of the other message
 * structures.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct MessageHeaderStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
    }
}
