/*
 * Builds and parses one firmware download block. Callers fill the fixed-size Data buffer and set
 * DataWords and FWDownload. GetMessageData then packs the header, the data and a CRC into one byte
 * array, while SetMessageData fills the same properties back from received bytes.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// One block of a firmware image ('F'): header with the number of data words and the target
    /// (<see cref="FWDownload"/>), MaxFirmwareWords words of data, CRC.
    /// </summary>
    internal class FirmwareMessage : IMessage
    {
        public FirmwareMessage()
        {
            // Data always holds room for MaxFirmwareWords words, whatever DataWords says is in
            // use.
            Data = new byte[EngineCommonDefs.MaxFirmwareWords * 2];
        }

        public char MessageID => EngineCommonDefs.FirwareDownloadID;

        public ushort DeviceID => EngineCommonDefs.DiranaDeviceID;

        public ushort Length => EngineCommonDefs.FirmwareMessageLength;

        public ushort CRC { get; private set; }

        public byte[] Data { get; private set; }

        public byte DataWords { get; set; }

        public FWDownload FWDownload { get; set; }

        public byte[] GetMessageData()
        {
            var header = new FirmwareMessageHeaderStructure
            {
                MessageID = (byte)MessageID,
                DeviceID = (byte)DeviceID,
                Length = Length,
                DataWords = DataWords,
                Control = (byte)FWDownload
            };
            // Length counts 16-bit words, so the buffer is twice that in bytes. The last two bytes
            // are kept for the CRC, and Data is cut off if it would run into them.
            byte[] data = new byte[Length * 2];
            byte[] headerBytes = EngineHelper.GetStructureBytes(header);
            headerBytes.CopyTo(data, 0);
            Array.Copy(Data, 0, data, headerBytes.Length, Math.Min(Data.Length, data.Length - headerBytes.Length - 2));
            // The CRC covers every byte before it and is stored low byte first, so 0x1234 becomes
            // 0x34, 0x12.
            CRC = EngineHelper.CalculateCRC16(data, 0, data.Length - 2);
            data[data.Length - 2] = (byte)CRC;
            data[data.Length - 1] = (byte)(CRC >> 8);
            return data;
        }

        public void SetMessageData(byte[] data)
        {
            var header = EngineHelper.SetStructureBytes<FirmwareMessageHeaderStructure>(data);
            DataWords = header.DataWords;
            FWDownload = (FWDownload)header.Control;
            // Data starts right after the header at byte 6 and ends before the two CRC bytes; the
            // received CRC is kept as read from the last two bytes.
            Array.Copy(data, 6, Data, 0, Math.Min(Data.Length, data.Length - 8));
            CRC = EngineHelper.GetUInt16(EngineHelper.GetWord(data, data.Length - 2));
        }
    }
}
