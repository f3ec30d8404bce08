// Stand-in for the device's USB driver wrapper: the EEPROM ids of a device.
namespace SolbeLor.SpectanoEngine.FtdiDriver
{
    public class FT_PROGRAM_DATA
    {
        public ushort VendorID { get; set; }

        public ushort ProductID { get; set; }
    }
}
