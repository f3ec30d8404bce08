using System;
using System.Linq;
namespace SolbeLor.SpectanoEngine.Data
{
    public static class MoistureAssessment
    {
        /// <summary>
        /// Unknown is included, so a measurement with no object type set still qualifies.
        /// </summary>
        private static MeasurementSpecimen[] validTestObjectTypes = new MeasurementSpecimen[]{MeasurementSpecimen.Unknown,
            MeasurementSpecimen.AutoTransformer, MeasurementSpecimen.AutoTransformerTertiary,
            MeasurementSpecimen.Transformer2W, MeasurementSpecimen.Transformer3W};
        private static MeasurementCapacitance[] recommendedCapacitances = new MeasurementCapacitance[]{ MeasurementCapacitance.CHL };
        private static MeasurementCapacitance[] lowCapacitanceWarning = new MeasurementCapacitance[]{ MeasurementCapacitance.CHT };
        /// <summary>
        /// Indicates whether measurement curve fitting and moisture assessment is possible for the specified measurement.
        /// </summary>
        public static bool IsMoistureAssessmentPossible(this Measurement measurement)
        {
            // Both FDS data and one of the listed object types are required.
            return measurement.HasFdsData && validTestObjectTypes.Contains(measurement.MeasurementSetup.MeasurementObjectType);
        }
        /// <summary>
        /// Indicates whether curve fitting and moisture assessment for the specified measurement
        /// can give more accurate result.
        /// </summary>
        public static bool IsMoistureAssessmentRecommended(this Measurement measurement)
        {
            return IsMoistureAssessmentPossible(measurement) && recommendedCapacitances.Contains(measurement.Insulation);
        }
        /// <summary>
        /// This checks only the insulation, not whether an assessment is possible.
        /// </summary>
        public static bool LowCapacitanceWarning(this Measurement measurement)
        {
            return lowCapacitanceWarning.Contains(measurement.Insulation);
        }
    }
}
