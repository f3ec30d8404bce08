/*
 * Fixed binary layout of a diagnostic data message: the common four-byte header, eleven Single
 * readings (44 bytes), a reserved block and a trailing Crc.
 */
using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct DiagnosticDataMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public Single SupplyVoltage;
        public Single V_MEA_HV_POS;
        public Single V_MEA_HV_NEG;
        public Single Plus15V;
        public Single Minus15V;
        public Single PowerAmplifierTemp;
        public Single PDC_PCB_Temp;
        public Single Vst_Ch1;
        public Single Vst_Ch2;
        public Single FDS_ADC_peak;
        public Single Reference_ADC_peak;
        /// <summary>
        /// Marshaled inline as DiagnosticReservedWords 16-bit words, so the reserved block takes
        /// twice that count in bytes and Crc follows directly after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = EngineCommonDefs.DiagnosticReservedWords)]
        public UInt16[] Reserved;
        public ushort Crc;
    }

    #endregion
}
