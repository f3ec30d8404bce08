/*
 * Bundles what is needed to calibrate one FDS result against two reference measurements: the
 * sample's thickness and raw capacitance, and, for each reference, its air gap, vacuum capacitance
 * and capacitance at the same frequency. The struct only holds references and reads every value on
 * access, so each property reflects the objects' state at the moment it is read.
 */
namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    internal struct MultiReferenceFdsCalibration : Spectano.Common.Interfaces.IMultiReferenceFdsCalibration
    {
        private readonly MeasurementImplementation measurementImplementation;
        private readonly ReferenceMeasurementImplementation referenceMeasurementImplementation1;
        private readonly ReferenceMeasurementImplementation referenceMeasurementImplementation2;
        private readonly BaseFdsResult fdsResult;

        public MultiReferenceFdsCalibration(MeasurementImplementation measurement,
            ReferenceMeasurementsImplementation referenceMeasurements, BaseFdsResult result)
        {
            measurementImplementation = measurement;
            // These casts match the type that ReferenceMeasurementsImplementation constructs for
            // both of its get-only reference properties.
            referenceMeasurementImplementation1 = referenceMeasurements.ReferenceMeasurement1 as ReferenceMeasurementImplementation;
            referenceMeasurementImplementation2 = referenceMeasurements.ReferenceMeasurement2 as ReferenceMeasurementImplementation;
            fdsResult = result;
        }

        /// <summary>
        /// The reference test cell's sample thickness serves as that reference's air gap.
        /// </summary>
        public double AirGap1 => referenceMeasurementImplementation1.TestCellSampleReference.SampleThickness;
        public double AirGap2 => referenceMeasurementImplementation2.TestCellSampleReference.SampleThickness;
        public double SampleThickness => measurementImplementation.TestCellSample.SampleThickness;
        /// <summary>
        /// The real and imaginary parts of the sample's own result are handed out as two separate
        /// raw values.
        /// </summary>
        public double RawCapacitance1 => fdsResult.ComplexCapacitance.Real;
        public double RawCapacitance2 => fdsResult.ComplexCapacitance.Imaginary;
        public double FirstRefVacuumCapacitance => referenceMeasurementImplementation1.TestCellSampleReference.VacuumCapacitance;
        public double SecondRefVacuumCapacitance => referenceMeasurementImplementation2.TestCellSampleReference.VacuumCapacitance;
        /// <summary>
        /// The reference result is looked up with the sample result's frequency as the key, which
        /// pairs values measured at the same frequency.
        /// </summary>
        public double? FirstReferenceCapacitance1 => referenceMeasurementImplementation1.Results.FdsResults[fdsResult.Frequency].ComplexCapacitance.Real;
        public double? FirstReferenceCapacitance2 => referenceMeasurementImplementation1.Results.FdsResults[fdsResult.Frequency].ComplexCapacitance.Imaginary;
        public double? SecondReferenceCapacitance1 => referenceMeasurementImplementation2.Results.FdsResults[fdsResult.Frequency].ComplexCapacitance.Real;
        public double? SecondReferenceCapacitance2 => referenceMeasurementImplementation2.Results.FdsResults[fdsResult.Frequency].ComplexCapacitance.Imaginary;
    }
}
