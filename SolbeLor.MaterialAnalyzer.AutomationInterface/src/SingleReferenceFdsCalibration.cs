/*
 * Pairs one frequency-domain measurement result with a reference measurement, exposing the raw
 * complex capacitance beside the reference capacitance recorded at the same frequency.
 */
using SolbeLor.Spectano.Common.Interfaces;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    internal struct SingleReferenceFdsCalibration : ISingleReferenceFdsCalibration
    {
        private readonly ReferenceMeasurementImplementation referenceMeasurementImplementation;
        private readonly BaseFdsResult fdsResult;

        public SingleReferenceFdsCalibration(ReferenceMeasurementImplementation referenceMeasurement,
            BaseFdsResult result)
        {
            referenceMeasurementImplementation = referenceMeasurement;
            fdsResult = result;
        }

        /// <summary>
        /// Vacuum capacitance comes from the reference test cell, not from the measured result.
        /// </summary>
        public double RefVacuumCapacitance => referenceMeasurementImplementation.TestCellSampleReference.VacuumCapacitance;
        public double RawCapacitance1 => fdsResult.ComplexCapacitance.Real;
        public double RawCapacitance2 => fdsResult.ComplexCapacitance.Imaginary;
        /// <summary>
        /// Indexes the reference results by this result's frequency on every read, so raw and
        /// reference values describe one frequency.
        /// </summary>
        public double? ReferenceCapacitance1 => referenceMeasurementImplementation.Results.FdsResults[fdsResult.Frequency].ComplexCapacitance.Real;
        public double? ReferenceCapacitance2 => referenceMeasurementImplementation.Results.FdsResults[fdsResult.Frequency].ComplexCapacitance.Imaginary;
    }
}
