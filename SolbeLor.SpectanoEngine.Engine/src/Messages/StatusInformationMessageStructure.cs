/*
 * Status reply, 14 bytes: four 16-bit words at offsets 4 to 10, each wide enough for every bit of
 * RuntimeStatusEnum or RuntimeErrorEnum, then Crc.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct StatusInformationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public ushort RuntimeStatus;
        public ushort DeviceStatus;
        public ushort CommunicationError;
        public ushort RuntimeError;
        public ushort Crc;
    }
}
