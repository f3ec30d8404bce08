/*
 * Serial number message layout: the header, a 16-bit UpdateBlock at offset 4, a SerialNumberStruct
 * from offset 6, then the Crc.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct SerialNumberMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public ushort UpdateBlock;
        public SerialNumberStruct SerialNumber;
        public ushort Crc;
    }

    #endregion
}
