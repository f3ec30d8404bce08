/*
 * Binary layout of a measurement sequence message: the header, a 32-bit SequenceID at offset 4, a
 * fixed array of MeasurementPointStruct, then FDS and PDC settings and a Crc.
 */
using System;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct MeasurementSequenceMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public int SequenceID;
        /// <summary>
        /// Marshaled inline as exactly MaxNumberOfFrequencyValues points, so every later field sits
        /// at an offset fixed by that constant.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = EngineCommonDefs.MaxNumberOfFrequencyValues)]
        public MeasurementPointStruct[] MeasurementPoints;
        public Single FDS_Amplitude;
        public Single FDS_StopbandFrequency;
        public Single FDS_IntegrationTime;
        public Single FDS_EndFrequency;
        public ushort FDS_PDC_Pause;
        /// <summary>
        /// With Pack = 2 this Single follows the two-byte FDS_PDC_Pause with no padding, even where
        /// that is not a four-byte boundary.
        /// </summary>
        public Single PDC_Amplitude;
        public ushort PolarizationTime;
        public ushort DepolarizationTime;
        public short Reserve;
        public ushort Crc;
    }

    #endregion
}
