/*
 * Six-byte firmware message header: the common ID, device and length fields plus one-byte
 * DataWords and Control values, with no Crc.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct FirmwareMessageHeaderStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public UInt16 Length;
        public byte DataWords;
        public byte Control;
    }

    #endregion
}
