/*
 * Byte layout of a test data reply: the header, raw and derived float readings, 16-bit state words
 * and test settings. Impedance, gain and Ib values follow, with eight extra test values, a
 * reserved block and a Crc.
 */
using System;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    /// <summary>
    /// Pack = 1 removes all padding. Every field after the two header bytes is 2 or 4 bytes wide,
    /// so the offsets match those under Pack = 2. For example, the seven shorts end at 90, so
    /// TestAmplitude sits at 90 rather than the 92 that natural alignment would give.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    struct TestDataMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public float Reference;
        public float FDS;
        public float Ch1PDC10nA;
        public float Ch1PDC1uA;
        public float Ch1PDC100uA;
        public float Ch1PDC20mA;
        public float Ch2PDC10nA;
        public float Ch2PDC1uA;
        public float Ch2PDC100uA;
        public float Ch2PDC20mA;
        public float V_MEA_VINPUT;
        public float V_MEA_HV_POS;
        public float V_MEA_HV_NEG;
        public float Plus15V;
        public float Minus15V;
        public float V_TEMPERATURE;
        public float GND;
        public float V_REF;
        public short PDC_PCB_TEMP;
        public short Ch1AmpOffset;
        public short Ch2AmpOffset;
        public short LastActivatedCalibration;
        public short InputSignalPaths;
        public short SWandHWChecks;
        public short Miscellaneous;
        public Single TestAmplitude;
        public Single TestFrequency;
        public Single TestFDSstopbandFrequency;
        public short TestFieldState;
        public Single FDS_Impedance_Real;
        public Single FDS_Impedance_Imag;
        public Single Ch1PDC_I;
        public Single Ch2PDC_I;
        public Single FDS_Gain_Real;
        public Single FDS_Gain_Imag;

        //  New values
        public Single TestValue0;
        public Single TestValue1;
        public Single TestValue2;
        public Single TestValue3;
        public Int32 TestValue4;
        public Int32 TestValue5;
        public Int32 TestValue6;
        public Int32 TestValue7;
        public Single FieldCallibrationRealGain;
        public Single FieldCallibrationImagGain;
        public ushort MiscallaneousPlus;

        public Single IbRealCh1;
        public Single IbImagCh1;
        public Single IbRealCh2;
        public Single IbImagCh2;

        /// <summary>
        /// Reserved begins at offset 186, so the whole message is 188 plus twice
        /// TestDataReservedWords bytes, Crc included.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = EngineCommonDefs.TestDataReservedWords)]
        public short[] Reserved;
        public ushort Crc;
    }
    #endregion
}
