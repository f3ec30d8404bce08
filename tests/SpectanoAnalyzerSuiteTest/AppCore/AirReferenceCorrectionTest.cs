using SolbeLor.Spectano.Common;
using SolbeLor.Spectano.Common.Interfaces;
using SpectanoAnalyzerSuite.Common.Values;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.AppCore
{
    /// <summary>
    /// The air-reference correction of a measured point: the stray capacitance the empty cell shows
    /// (reference minus its vacuum capacitance) is taken off the sample's capacitances, with two
    /// references interpolated at the sample's thickness; the corrected point gives the
    /// permittivity over the sample's vacuum capacitance.
    /// </summary>
    public class AirReferenceCorrectionTest
    {
        private sealed class SingleReference : ISingleReferenceFdsCalibration
        {
            public double RefVacuumCapacitance { get; set; }
            public double RawCapacitance1 { get; set; }
            public double RawCapacitance2 { get; set; }
            public double? ReferenceCapacitance1 { get; set; }
            public double? ReferenceCapacitance2 { get; set; }
        }

        private sealed class TwoReferences : IMultiReferenceFdsCalibration
        {
            public double AirGap1 { get; set; }
            public double AirGap2 { get; set; }
            public double SampleThickness { get; set; }
            public double RawCapacitance1 { get; set; }
            public double RawCapacitance2 { get; set; }
            public double FirstRefVacuumCapacitance { get; set; }
            public double SecondRefVacuumCapacitance { get; set; }
            public double? FirstReferenceCapacitance1 { get; set; }
            public double? FirstReferenceCapacitance2 { get; set; }
            public double? SecondReferenceCapacitance1 { get; set; }
            public double? SecondReferenceCapacitance2 { get; set; }
        }

        [Fact]
        public void OneReferenceTakesTheStrayCapacitanceOffTheMeasuredPoint()
        {
            // Empty cell: C' = 5 pF of which 4 pF vacuum, C'' = -0.1 pF; sample: 9 pF, -0.5 pF.
            var (c1, c2) = CalibrationCalculations.PerformSingleReferenceFdsCalibration(new SingleReference
            {
                RefVacuumCapacitance = 4e-12, ReferenceCapacitance1 = 5e-12, ReferenceCapacitance2 = -0.1e-12,
                RawCapacitance1 = 9e-12, RawCapacitance2 = -0.5e-12
            });

            var corrected = new FdsValue(50, c1.Value, c2.Value, 2e-12);
            Assert.Equal(8e-12, corrected.Capacitance1, 15);
            Assert.Equal(-0.4e-12, corrected.Capacitance2, 15);
            // eps' = C'/C0 = 4, tan delta = -C''/C' = 0.05
            Assert.Equal(4.0, corrected.Epsilon1, 9);
            Assert.Equal(0.05, corrected.TangentDelta, 9);

            // A reference without a value at this point gives no corrected value.
            Assert.Null(CalibrationCalculations.PerformSingleReferenceFdsCalibration(new SingleReference
            {
                RefVacuumCapacitance = 4e-12, RawCapacitance1 = 9e-12, RawCapacitance2 = -0.5e-12
            }).capacitance1DifferenceArray);
        }

        [Fact]
        public void TwoReferencesAreInterpolatedAtTheSampleThickness()
        {
            // Stray capacitance 10 pF at a 2 mm gap, 6 pF at 1 mm: 8 pF at 1.5 mm (C''s: 4 and 2 -> 3 pF).
            var references = new TwoReferences
            {
                AirGap1 = 0.002, AirGap2 = 0.001, SampleThickness = 0.0015,
                FirstRefVacuumCapacitance = 1e-12, FirstReferenceCapacitance1 = 11e-12, FirstReferenceCapacitance2 = 4e-12,
                SecondRefVacuumCapacitance = 2e-12, SecondReferenceCapacitance1 = 8e-12, SecondReferenceCapacitance2 = 2e-12,
                RawCapacitance1 = 20e-12, RawCapacitance2 = 10e-12
            };

            var (c1, c2) = CalibrationCalculations.PerformMultiReferenceFdsCalibration(references);
            Assert.Equal(12e-12, c1.Value, 15);
            Assert.Equal(7e-12, c2.Value, 15);

            // Both references at the same gap can't be interpolated: the point stays as measured.
            references.AirGap2 = references.AirGap1;
            (c1, c2) = CalibrationCalculations.PerformMultiReferenceFdsCalibration(references);
            Assert.Equal(20e-12, c1.Value);
            Assert.Equal(10e-12, c2.Value);
        }
    }
}
