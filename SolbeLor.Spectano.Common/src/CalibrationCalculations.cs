/*
 * Removes reference offsets from raw capacitances on two channels. It uses either one reference
 * measurement or a linear interpolation between two references taken at different air gaps. The
 * channel 1 offset first subtracts the reference's vacuum capacitance. The channel 2 offset is the
 * reference capacitance as given.
 */
using System;
using SolbeLor.Spectano.Common.Interfaces;
using SolbeLor.Tools.Common.Logging;

namespace SolbeLor.Spectano.Common
{
    public static class CalibrationCalculations
    {
        public static (double? capacitance1DifferenceArray, double? capacitance2DifferenceArray) PerformSingleReferenceFdsCalibration(ISingleReferenceFdsCalibration calibration)
        {
            Log.Write(() => "PerformSingleReferenceFdsCalibration...");
            // This uses lifted nullable arithmetic, so a null ReferenceCapacitance1 makes this
            // difference null, and the channel 1 result with it. Example: reference 4 and vacuum 1
            // give an offset of 3, so a raw value of 10 returns 7.
            double? capacitance1DifferenceArray = calibration.ReferenceCapacitance1 - calibration.RefVacuumCapacitance;
            var capacitance2DifferenceArray = calibration.ReferenceCapacitance2;
            var capacitance1Array = calibration.RawCapacitance1;
            var capacitance2Array = calibration.RawCapacitance2;
            return (capacitance1Array - capacitance1DifferenceArray, capacitance2Array - capacitance2DifferenceArray);
        }

        public static (double? capacitance1Array, double? capacitance2Array) PerformMultiReferenceFdsCalibration(IMultiReferenceFdsCalibration calibration)
        {
            Log.Write(() => $"{nameof(PerformMultiReferenceFdsCalibration)}: {nameof(calibration.AirGap1)} = {calibration.AirGap1}; " +
                            $"{nameof(calibration.AirGap2)} = {calibration.AirGap2} ...");

            double airGap1 = calibration.AirGap1;
            // Equal gaps would make Interpolate throw or divide by zero, so the raw values are
            // returned uncorrected.
            if (airGap1.Equals(calibration.AirGap2))
                return (calibration.RawCapacitance1, calibration.RawCapacitance2);

            double zH = calibration.AirGap1;
            double? cH1 = calibration.FirstReferenceCapacitance1 - calibration.FirstRefVacuumCapacitance;
            double? cH2 = calibration.FirstReferenceCapacitance2;
            double zL = calibration.AirGap2;
            double? cL1 = calibration.SecondReferenceCapacitance1 - calibration.SecondRefVacuumCapacitance;
            double? cL2 = calibration.SecondReferenceCapacitance2;
            

            // A missing reference capacitance on either channel leaves the raw values unchanged.
            if (!cH1.HasValue || !cL1.HasValue || !cH2.HasValue || !cL2.HasValue)
                return (calibration.RawCapacitance1, calibration.RawCapacitance2);

            // The offset is linear in sample thickness between (AirGap1, offset) and (AirGap2,
            // offset), and extrapolates outside them. Example: gaps 1 and 3 with offsets 5 and 9
            // at thickness 2 give 7, so a raw value of 10 returns 3.
            double? cDifference1 = calibration.SampleThickness.Interpolate(zH, zL, cH1.Value, cL1.Value);
            double? cDifference2 = calibration.SampleThickness.Interpolate(zH, zL, cH2.Value, cL2.Value);
            
            return (calibration.RawCapacitance1 - cDifference1, calibration.RawCapacitance2 - cDifference2);
        }
    }
}
