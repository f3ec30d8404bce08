/*
 * Calls PerformMultiReferenceFdsCalibration with a calibration where only the second reference's
 * channel-2 capacitance is missing, and expects both returned capacitances to equal the raw ones
 * unchanged.
 */
using SolbeLor.Spectano.Common;
using SolbeLor.Spectano.Common.Interfaces;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Automation
{
    /// <summary>
    /// The two-reference air calibration when a reference capacitance is missing.
    /// </summary>
    public class CalibrationCalculationsTest
    {
        [Fact]
        public void MissingSecondChannelReferenceLeavesTheRawValues()
        {
            var calibration = new Calibration();

            var (capacitance1, capacitance2) = CalibrationCalculations.PerformMultiReferenceFdsCalibration(calibration);

            Assert.Equal(calibration.RawCapacitance1, capacitance1);
            Assert.Equal(calibration.RawCapacitance2, capacitance2);
        }

        /// <summary>
        /// Fixed values behind IMultiReferenceFdsCalibration. Every nullable reference is set
        /// except SecondReferenceCapacitance2, so that null is the only missing input the
        /// calculation sees.
        /// </summary>
        private class Calibration : IMultiReferenceFdsCalibration
        {
            public double AirGap1 => 0.002;
            public double AirGap2 => 0.001;
            public double SampleThickness => 0.0015;
            public double RawCapacitance1 => 30e-12;
            public double RawCapacitance2 => 1e-12;
            public double FirstRefVacuumCapacitance => 8e-12;
            public double SecondRefVacuumCapacitance => 16e-12;
            public double? FirstReferenceCapacitance1 => 10e-12;
            public double? FirstReferenceCapacitance2 => 0.1e-12;
            public double? SecondReferenceCapacitance1 => 18e-12;
            public double? SecondReferenceCapacitance2 => null;
        }
    }
}
