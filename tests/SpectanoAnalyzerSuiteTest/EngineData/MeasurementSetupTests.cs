using System;
using System.ComponentModel;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.EngineData
{
    /// <summary>
    /// The measurement setup as the automation interface builds it and the task handler hands it
    /// to the device (frequency points, end frequency, PDC times, inputs) and to the time estimate.
    /// </summary>
    public class MeasurementSetupTests
    {
        private static readonly double[] Sweep = { 1000, 100, 10, 1, 0.1, 0.01, 0.001 };

        /// <summary>Built the way MeasurementImplementation.CreateMeasurementSetup does it.</summary>
        private static MeasurementSetup CombinedSetup()
        {
            var setup = new MeasurementSetup
            {
                SweepSettings = { SameTimeForPolarizationAndDepolarization = false },
            };
            setup.SweepSettings.StartFrequencyValue = Sweep.Max();
            setup.SweepSettings.StopFrequencyValue = Sweep.Min();
            setup.SweepSettings.SamplingPointsList.Clear();
            setup.SweepSettings.SamplingPointsList = Sweep.Select(f => new ValueWithUnit(f, "Hz")).ToList();
            setup.SweepSettings.FDSEndFrequency = new ValueWithUnit(0.1, "Hz");
            setup.SweepSettings.DepolarizationTime = 500;
            setup.Channel1.Mode = MeasurementMode.Voltage;
            setup.Channel1.Capacitance = MeasurementCapacitance.None;
            setup.Channel2.Mode = MeasurementMode.Current;
            setup.Channel2.Capacitance = MeasurementCapacitance.Range_20nF;
            setup.IntegrationTime = MeasurementSetup.DefaultIntegrationTime;
            setup.StopbandFrequency = MeasurementSetup.DefaultStopbandFrequency;
            return setup;
        }

        [Fact]
        public void SweepGivesTheDeviceItsPointsAndTheRunItsTimes()
        {
            var setup = CombinedSetup();

            // What DownloadConfiguration writes into the device settings.
            Assert.Equal(Sweep, setup.SweepSettings.FDSMeasurementPointsList.Select(p => Math.Round(p.Frequency, 6)).ToArray());
            Assert.Equal(0.1, (double)setup.SweepSettings.FDSEndFrequency);
            Assert.Equal(1000, setup.SweepSettings.PolarizationTime);
            Assert.Equal(500, setup.SweepSettings.DepolarizationTime);
            Assert.Equal(SweepSettings.MeasurementMode.Both, setup.SweepSettings.Mode);
            Assert.Equal(SweepSettings.DefaultPauseBetweenModes, setup.SweepSettings.PauseBetweenModes);
            IOConfiguration io = setup.DeviceIOConfiguration;
            Assert.True(io.Input1.Activate);
            Assert.True(io.Input2.Activate);
            Assert.Equal(1, setup.ActiveChannels);

            // The run estimate: high voltage on, one FDS step per FDS frequency on the one measuring
            // channel, pause, PDC calibration, polarization, depolarization, high voltage off.
            var times = new MeasurementTimes(setup);
            Assert.Equal(new[] { 1000, 100, 10, 1, 0.1 }, times.FrequencyList);
            Assert.Equal(11, times.TotalNumberOfSteps);
            Assert.Equal(TimeSpan.FromSeconds(1000), times.GetTimeForPhase(MeasurementPhase.Polarization));
            Assert.Equal(TimeSpan.FromSeconds(500), times.GetTimeForPhase(MeasurementPhase.Depolarization));
            // A lower frequency takes longer: at least one period of it is measured.
            Assert.True(times.GetTimeForFrequency(0.1d) > times.GetTimeForFrequency(1000.0));
            Assert.True(times.GetTimeForFrequency(0.1d) >= TimeSpan.FromSeconds(10));
            Assert.True(MeasurementTimes.GetTotalTime(setup) > TimeSpan.FromSeconds(1500));
        }

        [Fact]
        public void SweepEndingInTheMainsBandGetsTheFixedPointInsteadOfItsGridPoints()
        {
            // 10 points per decade from 1 kHz to 45 Hz: 63.1 Hz and 50.1 Hz lie between 40 and
            // 70 Hz and give way to 70 Hz; the stop point stays.
            var points = SolbeLor.Spectano.Common.SamplingPointsCalculator.CalculateFrequencies(1000, 45, 10);

            Assert.Contains(70.0, points);
            Assert.DoesNotContain(points, f => f > 45 && f < 70);
        }

        [Fact]
        public void SetupReadBackFromTheDeviceRunsTheSameSweep()
        {
            var setup = CombinedSetup();

            // As SpectanoMeasurementTaskHandler.DownloadConfiguration fills the device settings ...
            var settings = new MeasurementSettings
            {
                FDS_EndFrequency = (float)setup.SweepSettings.FDSEndFrequency,
                FDS_IntegrationTime = setup.IntegrationTime,
                FDS_StopbandFrequency = setup.StopbandFrequency,
                FDS_Amplitude = (float)setup.OutputVoltageFds,
                PDC_Amplitude = (float)setup.OutputVoltagePdc,
                MeasurementPoints = setup.SweepSettings.FDSMeasurementPointsList,
                PolarizationTime = setup.SweepSettings.PolarizationTime,
                DepolarizationTime = setup.SweepSettings.DepolarizationTime,
            };

            // ... and CreateNewMeasurement reads them back for the measured data.
            var readBack = new MeasurementSetup(setup.DeviceIOConfiguration, settings);

            Assert.Equal(setup.SweepSettings.FDSFrequenciesList.Select(f => f.Value),
                readBack.SweepSettings.FDSFrequenciesList.Select(f => Math.Round(f.Value, 6)));
            Assert.Equal(setup.SweepSettings.PolarizationTime, readBack.SweepSettings.PolarizationTime);
            Assert.Equal(setup.SweepSettings.DepolarizationTime, readBack.SweepSettings.DepolarizationTime);
            Assert.Equal(SweepSettings.MeasurementMode.Both, readBack.SweepSettings.Mode);
            Assert.Equal(setup.StopbandFrequency, readBack.StopbandFrequency);
            Assert.True(readBack.Channel2.Mode != MeasurementMode.None && readBack.Channel1.Mode != MeasurementMode.None);
            Assert.Equal(new MeasurementTimes(setup).FrequencyList, new MeasurementTimes(readBack).FrequencyList.Select(f => Math.Round(f, 6)));
        }

        [Fact]
        public void SetupSurvivesTheCloneOfTheTaskHandler()
        {
            var setup = CombinedSetup();
            setup.PreMeasurementDelayTime = 30;

            // SpectanoMeasurementTaskHandler clones the setup into each new measurement.
            var clone = ObjectCloner.Clone(setup);

            Assert.NotSame(setup, clone);
            Assert.True(clone.SweepSettings == setup.SweepSettings);
            Assert.Equal(setup.SweepSettings.FullFrequencyArray, clone.SweepSettings.FullFrequencyArray);
            Assert.Equal(setup.SweepSettings.FDSEndFrequency.Value, clone.SweepSettings.FDSEndFrequency.Value);
            Assert.Equal(500, clone.SweepSettings.DepolarizationTime);
            Assert.True(clone.Channel2 == setup.Channel2);
            Assert.True(clone.PreMeasurementDelay);
            Assert.Equal(MeasurementTimes.GetTotalTime(setup), MeasurementTimes.GetTotalTime(clone));
            Assert.False(MeasurementSetup.IsDefaultSetup(clone));
        }

        [Fact]
        public void TemplatesOfTheSetupCarryTheSequenceIdAndAreDroppedFromTestCopies()
        {
            var test = new Test("Test 1");
            var templates = MeasurementSetup.AddTemplates(test, CombinedSetup(), 42).ToList();

            // One template for the one measuring channel (channel 2), named after its insulation.
            var template = Assert.Single(templates);
            Assert.True(template.IsTemplate);
            Assert.Equal(2, template.MeasurementChannelIndex);
            Assert.Equal(42, template.MeasurementSequenceId);
            Assert.Same(template, test.MeasurementResults.GetMeasurementsWithSequenceId(42).Single());

            var replaced = MeasurementSetup.ReplaceTemplates(test, CombinedSetup(), 42, 43).ToList();
            Assert.Empty(test.MeasurementResults.GetMeasurementsWithSequenceId(42));
            Assert.Single(test.MeasurementResults.GetMeasurementsWithSequenceId(43));

            var copy = test.GetCopyWithoutTemplates();
            Assert.Empty(copy.MeasurementResults);
            Assert.True(test.HasTemplate);
        }

        [Fact]
        public void InvalidSweepIsRefusedAsTheSweepSettingsRefuseIt()
        {
            var sweep = CombinedSetup().SweepSettings;

            // Frequencies outside the device range are clamped, not taken.
            sweep.StartFrequencyValue = 20000;
            Assert.Equal(SweepSettings.MaximumFrequency.Value, sweep.StartFrequencyValue);
            sweep.StopFrequencyValue = 1e-9;
            Assert.Equal(SweepSettings.MinimumFrequencyExtended.Value, sweep.StopFrequencyValue);

            // A sweep down to 0 Hz cannot be laid out in decades.
            Assert.Throws<OverflowException>(() => sweep.CreateSamplingPointsList(1000, 0, 3, false));

            // A device configuration without FDS points gives no sweep.
            Assert.Throws<ArgumentOutOfRangeException>(() => new SweepSettings(new BindingList<MeasurementPoint>(), 0.1));
        }
    }
}
