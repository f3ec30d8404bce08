/*
 * Stages a device monitor reports: initializing, processing, done.
 */
namespace SolbeLor.MaterialAnalyzer.DeviceMonitor
{
    public enum MonitorStatus
    {
        Initializing,
        Processing,
        Done
    }
}
