// Stand-in for the device's USB driver wrapper: the status codes the engine checks.
namespace SolbeLor.SpectanoEngine.FtdiDriver
{
    public enum FT_STATUS
    {
        FT_OK = 0,
        FT_DEVICE_NOT_OPENED = 3,
    }
}
