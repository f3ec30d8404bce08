/*
 * Wraps one 'L' logging block. The constructor packs a data type, a more-data flag and up to
 * MaxLoggingDataValues words, and the properties unpack the same fields from the stored structure.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct LoggingInfoMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public byte DataValues;
        /// <summary>Low nibble: the <see cref="LoggingDataType"/>; bit 4: more logging data available.</summary>
        public byte Information;
        /// <summary>
        /// A fixed 252-word array is marshalled inline, so the structure has the same size on the
        /// wire whatever the count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 252)]
        public ushort[] DataWords;
        public ushort Crc;
    }

    /// <summary>
    /// One block of logging data ('L').
    /// </summary>
    internal class LoggingInfoMessage : MessageBase<LoggingInfoMessageStructure>
    {
        public LoggingInfoMessage()
        {
        }

        public LoggingInfoMessage(LoggingDataType type, bool moreAvailable, ushort[] words)
            : base(EngineCommonDefs.LoggingInformationId)
        {
            // Longer input is cut to MaxLoggingDataValues words; DataValues records how many were
            // copied.
            structure.DataValues = (byte)Math.Min(words.Length, EngineCommonDefs.MaxLoggingDataValues);
            // The type goes in the low nibble and the flag in bit 4: type 2 with more data
            // available gives 0x12.
            structure.Information = (byte)((int)type | (moreAvailable ? 0x10 : 0));
            structure.DataWords = new ushort[EngineCommonDefs.MaxLoggingDataValues];
            Array.Copy(words, structure.DataWords, structure.DataValues);
        }

        public LoggingDataType LoggingData => (LoggingDataType)(structure.Information & 0x0F);

        public bool LoggingInformationAvailable => (structure.Information & 0x10) != 0;

        public int DataValues => structure.DataValues;

        /// <summary>
        /// An unset array reads as empty, so Data is then empty too.
        /// </summary>
        public ushort[] DataWords => structure.DataWords ?? new ushort[0];

        public ushort[] Data => DataWords.Take(DataValues).ToArray();
    }
}
