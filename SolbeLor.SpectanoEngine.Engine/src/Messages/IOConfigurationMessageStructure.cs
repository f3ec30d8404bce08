/*
 * Binary layout of an IO configuration message: the common four-byte header, one
 * IOConfigurationBlock, then a trailing 16-bit Crc.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct IOConfigurationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public IOConfigurationBlock IOConfiguration;
        public ushort Crc;
    }

    #endregion
}
