/*
 * Estimates the moisture of a measurement by running the curve fit and returning only its Moisture
 * value.
 */
using SolbeLor.SpectanoEngine.Common;
namespace SolbeLor.SpectanoEngine.Data
{
    public static class MeasurementQuickDiagnosis
    {
        public static double GetMoistureEstimation(Measurement measurement)
        {
            return CurveFitting.GetFittingResult(measurement).Moisture;
        }
    }
}
