/*
 * Common message contract exposing the header fields and Crc, and moving the message to and from
 * raw bytes.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    public interface IMessage
    {
        char MessageID { get; }
        UInt16 DeviceID { get; }
        UInt16 Length { get; }
        UInt16 CRC { get; }

        byte[] GetMessageData();
        void SetMessageData(byte[] data);
    }
}
