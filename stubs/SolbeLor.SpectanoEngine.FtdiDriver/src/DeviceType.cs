// Stand-in for the device's USB driver wrapper: the kind of USB chip.
namespace SolbeLor.SpectanoEngine.FtdiDriver
{
    public enum DeviceType
    {
        Unknown,
        Device_8UART,
    }
}
