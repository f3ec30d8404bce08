using System;
using System.Threading;
using SolbeLor.MaterialAnalyzer.AutomationInterface;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SpectanoAnalyzerSuiteTest.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Automation
{
    /// <summary>
    /// The air-reference correction of the automation library with two references: the stray
    /// capacitance the empty cell shows (reference minus its vacuum capacitance) at the two air
    /// gaps is interpolated at the sample's thickness and taken off the sample's capacitances.
    /// Sample and air are played back alike by the sample simulated device.
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class AirReferenceCorrectionTest : IDisposable
    {
        private readonly Spectano100 spectano;

        public AirReferenceCorrectionTest()
        {
            VirtualDeviceCollection.PrepareFolder();
            spectano = new Spectano100();
            Assert.True(spectano.IsOnlineDelayed(10000));
            // The simulated device reloads its file a moment after opening (see AutomationTests).
            Thread.Sleep(3000);
        }

        public void Dispose()
        {
            spectano.ShutDown(false);
        }

        [Fact]
        public void TwoReferencesAreInterpolatedAtTheSampleThickness()
        {
            var sweep = spectano.Sweep.CreateFrequencySweepMeasurement();
            sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 100, 1);
            sweep.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.ReferenceMeasurements.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            sweep.TestCellSample.SampleThickness = 0.0015;
            sweep.ReferenceMeasurements.ReferenceMeasurement1.TestCellSampleReference.SampleThickness = 0.002;
            sweep.ReferenceMeasurements.ReferenceMeasurement2.TestCellSampleReference.SampleThickness = 0.001;

            Assert.Equal(ExecutionState.Ok, sweep.ReferenceMeasurements.ReferenceMeasurement1.ExecuteMeasurement());
            Assert.Equal(ExecutionState.Ok, sweep.ReferenceMeasurements.ReferenceMeasurement2.ExecuteMeasurement());
            Assert.Equal(ExecutionState.Ok, sweep.ExecuteMeasurement());

            // A = pi/4 * 0.05^2 = 1.9635e-3 m^2: C0 = 8.6924 pF at 2 mm, 17.385 pF at 1 mm. Halfway
            // between the gaps the stray capacitance is the mean of the two, so what is left of
            // the sample is the mean of the two C0, 13.04 pF.
            var corrected = sweep.CorrectedResults;
            Assert.NotEmpty(corrected.FrequencyPoints);
            Assert.All(corrected.ComplexCapacitance, c => Assert.Equal(13.04, 1e12 * c.Real, 2));
        }
    }
}
