/*
 * Measurement time reply, 20 bytes with Pack = 2: StartTime at 4, the stage and frequency index
 * bytes at 8 and 9, MeasurementStageStartTime at 10 (it would be 12 under natural alignment),
 * CurrentTime at 14 and Crc at 18.
 */
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct MeasurementTimeInformationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public uint StartTime;
        public byte MeasurementStage;
        public byte FdsFrequencyIndex;
        public uint MeasurementStageStartTime;
        public uint CurrentTime;
        public ushort Crc;
    }
}
