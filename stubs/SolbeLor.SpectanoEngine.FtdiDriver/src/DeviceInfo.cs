// Stand-in for the device's USB driver wrapper: one entry of the device list.
namespace SolbeLor.SpectanoEngine.FtdiDriver
{
    public class DeviceInfo
    {
        public string SerialNumber { get; set; }

        public DeviceType Type { get; set; }

        /// <summary>
        /// Vendor id in the high 16 bits, product id in the low 16 bits.
        /// </summary>
        public uint Id { get; set; }

        public uint LocId { get; set; }

        public string Description { get; set; }

        public ushort ToVendorID()
        {
            return (ushort)(Id >> 16);
        }

        public ushort ToProductID()
        {
            return (ushort)(Id & 0xFFFF);
        }
    }
}
