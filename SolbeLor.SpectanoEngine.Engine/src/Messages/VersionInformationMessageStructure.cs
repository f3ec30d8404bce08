/*
 * Version reply layout: the header, four one-byte version values at offsets 4 to 7, four
 * SerialNumberStruct blocks from offset 8, then a Crc. Offset 8 is already aligned, so Pack = 2
 * adds no padding before the first block.
 */
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region structures

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    struct VersionInformationMessageStructure
    {
        public byte MessageID;
        public byte DeviceID;
        public ushort Length;
        public byte HWVersion;
        public byte DSP_FW;
        public byte DIRANA_FPGA_FW;
        public byte DSP200_EPLD_FW;

        public SerialNumberStruct DIRANA;
        public SerialNumberStruct Main_PCB;
        public SerialNumberStruct PDC_PCB;
        public SerialNumberStruct DSP200_PCB;
        public ushort Crc;
    }

    #endregion
}
