/*
 * Declares the data a device exposes: version, status, timing, results, test and diagnostic data
 * are read-only, while I/O configuration, measurement settings and the calibration sets can be
 * replaced.
 */
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// IDiranaDevice extends this interface, so every device exposes these members.
    /// </summary>
    public interface IDiranaDeviceDataProvider
    {
        VersionInformation VersionInformation { get; }
        Status Status { get; }
        IOConfiguration IOConfiguration { get; set; }
        MeasurementSettings MeasurementSettings { get; set; }
        MeasurementTimeInformation MeasurementTimeInformation { get; }
        MeasurementResults Results { get; }
        Calibration Calibration { get; set; }
        MainCalibrationData MainCalibration { get; set; }
        PdcCalibrationData PdcCalibration { get; set; }
        TestData TestData { get; }
        DiagnosticData DiagnosticData { get; }
    }
}
