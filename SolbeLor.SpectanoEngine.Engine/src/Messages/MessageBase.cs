using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// A message whose frame is one fixed-layout structure: message ID, device ID, length in words,
    /// the payload and a trailing CRC-16 over all bytes before it.
    /// </summary>
    internal abstract class MessageBase<T> : IMessage where T : struct
    {
        protected T structure;
        private char messageID;
        private ushort deviceID;
        private ushort length;
        private ushort crc;

        /// <summary>
        /// For a received frame; the header is taken from the data.
        /// </summary>
        protected MessageBase()
        {
        }

        protected MessageBase(char messageID)
        {
            this.messageID = messageID;
            deviceID = EngineCommonDefs.DiranaDeviceID;
            length = (ushort)(Marshal.SizeOf(typeof(T)) / 2);
        }

        internal T Structure => structure;

        public char MessageID => messageID;

        public ushort DeviceID => deviceID;

        public ushort Length => length;

        public ushort CRC => crc;

        public virtual byte[] GetMessageData()
        {
            byte[] data = EngineHelper.GetStructureBytes(structure);
            data[0] = (byte)messageID;
            data[1] = (byte)deviceID;
            data[2] = (byte)length;
            data[3] = (byte)(length >> 8);
            crc = EngineHelper.CalculateCRC16(data, 0, data.Length - 2);
            data[data.Length - 2] = (byte)crc;
            data[data.Length - 1] = (byte)(crc >> 8);
            return data;
        }

        public virtual void SetMessageData(byte[] data)
        {
            if (data.Length < Marshal.SizeOf(typeof(T)))
            {
                throw new DiranaEngineException(EngineError.WrongMessageLength);
            }
            structure = EngineHelper.SetStructureBytes<T>(data);
            messageID = (char)data[0];
            deviceID = data[1];
            length = EngineHelper.GetUInt16(EngineHelper.GetWord(data, 2));
            crc = EngineHelper.GetUInt16(EngineHelper.GetWord(data, data.Length - 2));
        }
    }
}
