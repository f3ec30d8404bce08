/*
 * Lists device states, from connection status to measurement and data availability.
 */
namespace SolbeLor.MaterialAnalyzer.MidLayer.Enumerations
{
    public enum DeviceStatus
    {
        Online,
        Offline,
        Error,
        DataAvailable,
        NewDataAvailable,
        MeasurementRunning,
        Busy,
        AbortingMeasurement
    };
}
