/*
 * Contract for calibration data that can copy itself into another ICalibrationData instance,
 * returning a bool.
 */
namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    public interface ICalibrationData
    {
        bool CopyTo(ICalibrationData data);
    }
}
