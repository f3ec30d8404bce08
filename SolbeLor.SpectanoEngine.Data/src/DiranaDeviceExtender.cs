/*
 * Adds an extension method that gives any device a measurement status object.
 */
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
    public static class DiranaDeviceExtender
    {
        public static MeasurementStatusInfo GetMeasurementStatus(this IDiranaDevice diranaDevice)
        {
            // Each call builds a new object, whose constructor records the sync time and asks the
            // device to upload timing data.
            return new MeasurementStatusInfo(diranaDevice);
        }
    }
}
