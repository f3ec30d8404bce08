/*
 * Builds and parses one 'M' results block without MessageBase, keeping the header structure and
 * the float values separately. GetMessageData writes the header at the front, then the floats into
 * a fixed area ending just before the CRC, then the CRC. SetMessageData reads the same layout
 * back, so both rely on the float area sitting right before the final two bytes, however many
 * values are used.
 */
using System;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// One block of results ('M'): header, up to MaxResultDataValues floats, CRC. The information
    /// byte holds the record (<see cref="Messages.Measurement"/>) in its low nibble and the
    /// <see cref="MeasurementStatus"/> in bit 4.
    /// </summary>
    internal class MeasurementResultsMessage : IMessage
    {
        private MeasurementResultsMessageHeaderStructure header;

        public MeasurementResultsMessage()
        {
            // Starts with no values rather than null.
            Data = new float[0];
        }

        public MeasurementResultsMessage(Measurement measurement, MeasurementStatus status, float[] data)
        {
            header.MessageID = (byte)EngineCommonDefs.MeasurementResultsID;
            header.DeviceID = EngineCommonDefs.DiranaDeviceID;
            header.Length = EngineCommonDefs.MeasurementResultsMessageLength;
            // The count is cast to a byte, and only the first MaxResultDataValues values are
            // written later.
            header.DataValues = (byte)data.Length;
            // Record 3 with status 1 gives 0x13; the getters below take the low nibble and bit 4
            // back out.
            header.MeasurementInformation = (byte)((int)measurement | ((int)status << 4));
            Data = data;
        }

        public char MessageID => (char)header.MessageID;

        public ushort DeviceID => header.DeviceID;

        public ushort Length => header.Length;

        public ushort CRC { get; private set; }

        public float[] Data { get; private set; }

        public int DataValues => header.DataValues;

        public Measurement Measurement => (Measurement)(header.MeasurementInformation & 0x0F);

        public MeasurementStatus MeasurementStatus => (MeasurementStatus)((header.MeasurementInformation >> 4) & 0x01);

        public byte[] GetMessageData()
        {
            byte[] data = new byte[header.Length * 2];
            EngineHelper.GetStructureBytes(header).CopyTo(data, 0);
            // The float area is anchored to the end of the buffer: value i lies at offset + 4·i,
            // so i = 2 sits at offset + 8.
            int offset = data.Length - 2 - EngineCommonDefs.MaxResultDataValues * 4;
            for (int i = 0; i < Math.Min(Data.Length, EngineCommonDefs.MaxResultDataValues); i++)
            {
                BitConverter.GetBytes(Data[i]).CopyTo(data, offset + i * 4);
            }
            CRC = EngineHelper.CalculateCRC16(data, 0, data.Length - 2);
            data[data.Length - 2] = (byte)CRC;
            data[data.Length - 1] = (byte)(CRC >> 8);
            return data;
        }

        public void SetMessageData(byte[] data)
        {
            // Rejects input shorter than the full message before any field is read.
            if (data.Length < EngineCommonDefs.MeasurementResultsMessageLength * 2)
            {
                throw new DiranaEngineException(EngineError.WrongMessageLength);
            }
            header = EngineHelper.SetStructureBytes<MeasurementResultsMessageHeaderStructure>(data);
            int offset = data.Length - 2 - EngineCommonDefs.MaxResultDataValues * 4;
            Data = Enumerable.Range(0, Math.Min((int)header.DataValues, EngineCommonDefs.MaxResultDataValues))
                .Select(i => BitConverter.ToSingle(data, offset + i * 4)).ToArray();
            CRC = EngineHelper.GetUInt16(EngineHelper.GetWord(data, data.Length - 2));
        }
    }
}
