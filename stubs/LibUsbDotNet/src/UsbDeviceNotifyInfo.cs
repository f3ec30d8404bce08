// Stand-in for the outside library LibUsbDotNet, written from its callers (the device list of
// the material analyser): the identity of a USB device that a plug notification names.
namespace LibUsbDotNet
{
    /// <summary>
    /// Vendor id, product id and serial number of a plugged or unplugged USB device.
    /// </summary>
    public class UsbDeviceNotifyInfo
    {
        public int IdVendor { get; }

        public int IdProduct { get; }

        public string SerialNumber { get; }
    }
}
