/*
 * Converts between a VersionInformation and the version frame. The parameterless constructor is
 * for a received frame, which SetMessageData fills. The other constructor copies a
 * VersionInformation into the structure for sending. Each version number is narrowed to one byte,
 * and each serial number goes through SerialNumber.GetStruct.
 */
namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    /// <summary>
    /// Versions and serial numbers of the device ('V'). The frame has no DSP200 hardware version,
    /// which reads 0.
    /// </summary>
    internal class VersionInformationMessage : MessageBase<VersionInformationMessageStructure>
    {
        public VersionInformationMessage()
        {
        }

        public VersionInformationMessage(VersionInformation version)
            : base(EngineCommonDefs.VersionInformationID)
        {
            structure.HWVersion = (byte)version.DIRANA_HW;
            structure.DSP_FW = (byte)version.DSP_FW;
            structure.DIRANA_FPGA_FW = (byte)version.DIRANA_FPGA_FW;
            structure.DSP200_EPLD_FW = (byte)version.DSP200_EPLD_FW;
            // GetStruct cuts each serial number to six ASCII bytes, or pads it with zeros to that
            // length.
            structure.DIRANA = version.DIRANA.GetStruct();
            structure.Main_PCB = version.DIRANA_MainBoard.GetStruct();
            structure.PDC_PCB = version.PDC_PCBoard.GetStruct();
            structure.DSP200_PCB = version.DSP200_PCBoard.GetStruct();
        }

        public int DIRANA_HW => structure.HWVersion;

        public int DSP200_HW => 0;

        public int DSP_FW => structure.DSP_FW;

        public int DIRANA_FPGA_FW => structure.DIRANA_FPGA_FW;

        public int DSP200_EPLD_FW => structure.DSP200_EPLD_FW;

        public SerialNumberStruct DIRANA => structure.DIRANA;

        public SerialNumberStruct DIRANA_MainBoard => structure.Main_PCB;

        public SerialNumberStruct PDC_PCBoard => structure.PDC_PCB;

        public SerialNumberStruct DSP200_PCBoard => structure.DSP200_PCB;
    }
}
