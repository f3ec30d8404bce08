using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using SolbeLor.MaterialAnalyzer.AutomationInterface;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.SpectanoEngine.Engine;
using SpectanoAnalyzerSuiteTest.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Automation
{
    /// <summary>
    /// The automation library on the engine's simulated device, whose .ddconf in a folder of the
    /// test's own plays back a lossy capacitor (C = 100 pF, tan δ = 0.01).
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class AutomationTests : IDisposable
    {
        /// <summary>
        /// The device plays this capacitance back, so a measured C' matches it no matter which test
        /// cell geometry a test sets.
        /// </summary>
        private const double Capacitance = 100e-12;
        private const double TanDelta = 0.01;
        /// <summary>
        /// The playback list holds every frequency the FDS sweeps here ask for, from 1000 Hz down
        /// to 100 Hz.
        /// </summary>
        private static readonly double[] PlaybackFrequencies = { 1000, 200, 100, 10, 1 };

        private readonly string folder;
        private Spectano100 spectano;

        public AutomationTests()
        {
            // A fresh folder for each instance, because the folders are never deleted and a device
            // writes its state back into its folder later.
            folder = Path.Combine(Path.GetTempPath(), "AutomationTest" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The time function stays positive: 1e-9 at t = 0 and 5e-10 at t = 3.
            VirtualDeviceCollection.WriteDevice(folder, Capacitance, TanDelta, PlaybackFrequencies, time => 1e-9 / Math.Sqrt(time + 1));
            // This is a static path that the next Spectano100 picks up, so it must be set before
            // Connect. Because it is shared, the collection attribute keeps these tests from
            // running in parallel.
            DiranaDeviceManager.VirtualDiranaDevicePath = folder;
        }

        /// <summary>
        /// Only one instance may run at a time (see SecondInstanceIsRefusedWhileOneRuns), so the
        /// next test can connect only after this one has shut down.
        /// </summary>
        public void Dispose()
        {
            // The folder stays: a device left connected writes its state back there later.
            spectano?.ShutDown(false);
        }

        [Fact]
        public void FdsSweepGivesOneResultPerFrequencyFromTheDeviceData()
        {
            var sweep = Connect().Sweep.CreateFrequencySweepMeasurement();
            // A combined sweep takes its FDS points per decade above the switch frequency and its
            // PDC points per decade below it.
            var combined = sweep.FrequencySweepSettings.ConfigureCombinedFrequencyRange(1000, 0.001, 0.1, 1, 3);
            Assert.Equal(new[] { 0.02, 0.002, 0.001 }, combined.SamplingPoints.Where(f => f < 0.1));
            // The FDS range replaces the combined range, and only its points are measured, as the
            // frequency check below requires.
            var settings = sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 100, 1);
            sweep.MeasurementSettings.FdsOutputVoltage = 200;
            // A disk without guard ring keeps no guard gap of an earlier configuration:
            // C0 = 8.854e-12 * pi/4 * 0.05^2 / 0.001 = 17.385 pF.
            sweep.TestCell.ConfigureDiskElectrodeWithGuardRingTestCell(0.05, 0.001);
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            sweep.TestCellSample.SampleThickness = 0.001;
            Assert.Equal(17.385, 1e12 * sweep.TestCellSample.VacuumCapacitance, 3);

            Assert.Equal(ExecutionState.Ok, sweep.ExecuteMeasurement());

            var results = sweep.Results;
            // Both lists are sorted because the results need not come in the order of the
            // settings.
            Assert.Equal(settings.SamplingPoints.OrderBy(f => f), results.FrequencyPoints.OrderBy(f => f));
            for (int i = 0; i < results.FrequencyPoints.Length; i++)
            {
                // Fifteen decimals on 1e-10 F allow about 5e-16 F, which is 0.0005 pF.
                Assert.Equal(Capacitance, results.ComplexCapacitance[i].Real, 15);
                Assert.Equal(TanDelta, results.TangentDelta[i], 6);
            }
        }

        [Fact]
        public void PdcMeasurementWaitsTheDelayReportsEachCheckAndGivesPolarisationCurrents()
        {
            var sweep = Connect().Sweep.CreateFrequencySweepMeasurement();
            sweep.FrequencySweepSettings.ConfigurePdcFrequencyRange(0.099, 0.05, 1);
            sweep.MeasurementSettings.PdcOutputVoltage = 100;
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            sweep.TestCellSample.SampleThickness = 0.001;
            sweep.PreMeasurement.EnableDelayTime = true;
            // A delay of 2 gives three delay reports, 0, 1 and 2, as asserted below.
            sweep.PreMeasurement.DelayTime = 2;
            sweep.PreMeasurement.CheckNoiseAndConnectivityProblems = true;
            var delays = new List<string>();
            // The state is nullable, so if no delay event is raised it stays null and the
            // Completed check fails.
            PreMeasurementState? lastDelayState = null;
            var checks = new List<string>();
            // Every report updates the last state, but only time delay reports are listed. Current
            // checker reports are left out of the list.
            sweep.PreMeasurement.TimeDelayAndCurrentCheckerState += (state, value, threshold, type) =>
            {
                lastDelayState = state;
                if (type == PreMeasurementDelayType.TimeDelay)
                {
                    delays.Add(value + " of " + threshold);
                }
            };
            sweep.PreMeasurement.QualityCheckerState += (name, state, count) =>
            {
                // The lock and the sorted comparison below allow quality reports that arrive
                // concurrently and in any order.
                lock (checks)
                {
                    checks.Add(name + " " + state + " " + count);
                }
            };

            Assert.Equal(ExecutionState.Ok, sweep.ExecuteMeasurement());

            // The reports are compared in order, one per step from 0 to the delay of 2.
            Assert.Equal(new[] { "0 of 2", "1 of 2", "2 of 2" }, delays);
            Assert.Equal(PreMeasurementState.Completed, lastDelayState);
            // The PDC checks of the PmChecks resource, all passed on the simulated device.
            Assert.Equal(new[] { "Depolarisation current Passed 3", "Polarisation current Passed 3", "Preparation Passed 3" }, checks.OrderBy(c => c));
            var results = sweep.Results;
            Assert.NotEmpty(results.PolarizationCurrent);
            // Times and currents are paired by index, so the two arrays must have the same length.
            Assert.Equal(results.PolarizationTime.Length, results.PolarizationCurrent.Length);
            Assert.All(results.PolarizationCurrent, current => Assert.True(current > 0));
        }

        [Fact]
        public void ReferenceMeasurementCorrectsTheResults()
        {
            var sweep = Connect().Sweep.CreateFrequencySweepMeasurement();
            sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 100, 1);
            sweep.MeasurementSettings.FdsOutputVoltage = 200;
            // The reference measurements have their own settings, so their output voltage is set
            // separately from the sample's.
            sweep.ReferenceMeasurements.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            sweep.TestCellSample.SampleThickness = 0.001;
            var reference = sweep.ReferenceMeasurements.ReferenceMeasurement1;
            // The reference gap equals the sample thickness, so both have the same vacuum
            // capacitance.
            reference.TestCellSampleReference.SampleThickness = 0.001;

            // The reference runs before the sweep, so its data is there when the sweep's corrected
            // results are read.
            Assert.Equal(ExecutionState.Ok, reference.ExecuteMeasurement());
            Assert.Equal(ExecutionState.Ok, sweep.ExecuteMeasurement());

            // Sample and air were measured alike, so the correction leaves the reference's
            // vacuum capacitance.
            double vacuumCapacitance = reference.TestCellSampleReference.VacuumCapacitance;
            var corrected = sweep.CorrectedResults;
            // The range from 1000 Hz down to 100 Hz at one point per decade gives three points.
            Assert.Equal(3, corrected.FrequencyPoints.Length);
            Assert.All(corrected.ComplexCapacitance, c => Assert.Equal(vacuumCapacitance, c.Real, 15));
        }

        [Fact]
        public void TwoReferencesAreInterpolatedAtTheSampleThickness()
        {
            var sweep = Connect().Sweep.CreateFrequencySweepMeasurement();
            sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 100, 1);
            sweep.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.ReferenceMeasurements.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            // A thickness of 1.5 mm lies halfway between the 2 mm and 1 mm reference gaps.
            sweep.TestCellSample.SampleThickness = 0.0015;
            sweep.ReferenceMeasurements.ReferenceMeasurement1.TestCellSampleReference.SampleThickness = 0.002;
            sweep.ReferenceMeasurements.ReferenceMeasurement2.TestCellSampleReference.SampleThickness = 0.001;

            Assert.Equal(ExecutionState.Ok, sweep.ReferenceMeasurements.ReferenceMeasurement1.ExecuteMeasurement());
            Assert.Equal(ExecutionState.Ok, sweep.ReferenceMeasurements.ReferenceMeasurement2.ExecuteMeasurement());
            Assert.Equal(ExecutionState.Ok, sweep.ExecuteMeasurement());

            // A = pi/4 * 0.05^2 = 1.9635e-3 m^2: C0 = 8.6924 pF at 2 mm, 17.385 pF at 1 mm. Halfway
            // between the gaps the stray capacitance (reference minus its C0) is the mean of the two,
            // so what is left of the sample is the mean of the two C0, 13.04 pF.
            var corrected = sweep.CorrectedResults;
            Assert.NotEmpty(corrected.FrequencyPoints);
            // The check is to two decimals in pF: (8.6924 + 17.385) / 2 = 13.039 pF lies within
            // 0.005 pF of 13.04.
            Assert.All(corrected.ComplexCapacitance, c => Assert.Equal(13.04, 1e12 * c.Real, 2));
        }

        [Fact]
        public void RecordingDeliversResultsAndStops()
        {
            var recorder = Connect().Recording.CreateRecorder();
            // The result handler may run on another thread, so the test waits on this event
            // instead of polling.
            var received = new ManualResetEventSlim();
            double frequency = 0, tanDelta = 0;
            recorder.FdsResultAvailable += result =>
            {
                frequency = result.Frequency;
                tanDelta = result.TangentDelta;
                received.Set();
            };

            // A stop while nothing records is answered, and the recording after it still runs.
            Assert.Equal(StopState.Stopped, recorder.StopRecording());
            Assert.Equal(ApplyState.Started, recorder.ApplyContinuousWaveSettings(50, 10));
            // Wait returns false after 20 s, so a missing result fails the test instead of hanging
            // it.
            Assert.True(received.Wait(20000));
            Assert.Equal(StopState.Stopped, recorder.StopRecording());

            // The shipped VirtualDirana000.ddmoni's 50 Hz row: C' 100 pF, C'' 1 pF.
            Assert.Equal(50, frequency);
            // Here tan δ = C'' / C' = 1 pF / 100 pF = 0.01, which is the TanDelta constant.
            Assert.Equal(TanDelta, tanDelta, 6);
            Assert.Equal(RecorderState.Idle, recorder.CurrentRecorderStatus);
            Assert.False(recorder.IsRunning);
        }

        [Fact]
        public void StoppingARunningSweepEndsItAsStopped()
        {
            var sweep = Connect().Sweep.CreateFrequencySweepMeasurement();
            sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 1, 2);
            sweep.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            sweep.TestCellSample.SampleThickness = 0.001;
            var firstResult = new ManualResetEventSlim();
            sweep.NewFdsResultAvailable += () => firstResult.Set();

            // The sweep runs asynchronously so that this thread is free to stop it.
            var execution = sweep.ExecuteMeasurementAsync();
            // Waiting for the first FDS result makes the stop hit a sweep that is already running.
            Assert.True(firstResult.Wait(30000));
            Assert.Equal(StopState.Stopped, sweep.StopMeasurement());

            // Result is read only after Wait has returned true, so reading it cannot block without
            // limit.
            Assert.True(execution.Wait(30000));
            Assert.Equal(ExecutionState.Stopped, execution.Result);
            // Only the points measured before the stop are kept.
            Assert.True(sweep.Results.FrequencyPoints.Length < 11);
        }

        [Fact]
        public void SecondInstanceIsRefusedWhileOneRuns()
        {
            // Connect keeps the instance in the field, so Dispose shuts it down.
            Connect();

            // Creating a second instance throws while the first one is still alive.
            Assert.Throws<ArgumentException>(() => new Spectano100());
        }

        [Fact]
        public void WithoutADeviceTheInterfaceStaysOfflineAndASweepDoesNotRun()
        {
            // Deleting the .ddconf that WriteDevice wrote leaves no virtual device to connect to.
            File.Delete(Path.Combine(folder, "VirtualDirana000.ddconf"));
            // The instance is assigned to the field so that Dispose shuts it down even though it
            // never came online.
            spectano = new Spectano100();

            Assert.False(spectano.IsOnlineDelayed(1000));
            Assert.Equal(DeviceStatus.Offline, spectano.CurrentDeviceStatus);
            var sweep = spectano.Sweep.CreateFrequencySweepMeasurement();
            sweep.FrequencySweepSettings.ConfigureFdsFrequencyRange(1000, 100, 1);
            sweep.MeasurementSettings.FdsOutputVoltage = 200;
            sweep.TestCell.ConfigureDiskElectrodeWithoutGuardRingTestCell(0.05);
            sweep.TestCellSample.SampleThickness = 0.001;
            // Without a device, the sweep ends as Stopped and returns no frequency points.
            Assert.Equal(ExecutionState.Stopped, sweep.ExecuteMeasurement());
            Assert.Empty(sweep.Results.FrequencyPoints);
        }

        /// <summary>
        /// Creates the instance, stores it for Dispose and fails the test unless it comes online
        /// within the wait passed here.
        /// </summary>
        private Spectano100 Connect()
        {
            spectano = new Spectano100();
            Assert.True(spectano.IsOnlineDelayed(10000));
            return spectano;
        }
    }
}
