/*
 * Runs ExecutionManager jobs end to end against the simulated device. Each test's constructor
 * writes a fresh device folder whose playback data comes from Capacitance, TanDelta,
 * PlaybackFrequencies and PolarisationCurrent, opens the device handler on it, waits for the
 * device to come online, and gives the handler's measurement suite to a new ExecutionManager. The
 * tests build sweeps with Sweep and compare the traces against the same constants through
 * AssertPlayed and AssertPlayedPolarisation. Dispose shuts the handler down, and the collection
 * attribute keeps these tests from running alongside others that repoint the engine's device
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer;
using SolbeLor.SpectanoEngine.Engine;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Values;
using SpectanoAnalyzerSuiteTest.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.AppCore
{
    /// <summary>
    /// Measurement jobs of the program run by the ExecutionManager on the measurement suite of the
    /// device handler, which the measurement layer opens on the simulated device (a folder of the
    /// test's own, playing a capacitor of 150 pF with tan δ 0.02 and a polarisation current of
    /// 3 nA/(t+1 s)). The sweep settings are the program's, the measurement and its trace too.
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class ExecutionManagerTest : IDisposable
    {
        /// <summary>
        /// WriteDevice turns these two values into the played impedances, and AssertPlayed checks
        /// against them, so changing either one changes both sides.
        /// </summary>
        private const double Capacitance = 150e-12;
        private const double TanDelta = 0.02;
        /// <summary>
        /// Every frequency that a sweep in this class asks for is in this list, from 1000 Hz down
        /// to 0.01 Hz.
        /// </summary>
        private static readonly double[] PlaybackFrequencies = { 1000, 100, 50, 10, 1, 0.5, 0.2, 0.1, 0.05, 0.02, 0.01 };

        private readonly SpectanoMeasurementTaskHandler handler;
        private readonly SpectanoMeasurementSuite suite;
        private readonly ExecutionManager manager;

        public ExecutionManagerTest()
        {
            // WriteDevice needs the folder that PrepareFolder has just created and pointed the
            // engine at, so these two calls must stay in this order.
            string folder = VirtualDeviceCollection.PrepareFolder();
            VirtualDeviceCollection.WriteDevice(folder, Capacitance, TanDelta, PlaybackFrequencies, PolarisationCurrent);

            // An xUnit constructor cannot await, so the open and the shutdown in Dispose block on
            // GetAwaiter().GetResult().
            handler = SpectanoDevice.OpenAsync(Path.Combine(folder, "Firmware"), true).GetAwaiter().GetResult();
            // SpinUntil returns false after 10 s instead of throwing, so a device that never comes
            // online shows up as failures inside the test rather than here.
            SpinWait.SpinUntil(() => handler.Device?.IsOnline == true, 10000);

            manager = new ExecutionManager();
            suite = handler.CreateMeasurementSuite();
            manager.InitializeSuite(suite);
        }

        public void Dispose()
        {
            handler.ShutDownAsync().GetAwaiter().GetResult();
        }

        [Fact]
        public async Task TwoFdsMeasurementsRunOneAfterTheOtherWithTheDevicesValues()
        {
            var first = new Measurement { Trace = new DataTrace() };
            var second = new Measurement { Trace = new DataTrace() };

            // Both measurements go into one RunAsync call. Its bool is true when the job ran to
            // the end; after a stop it is false.
            var ran = await manager.RunAsync(new[] { first, second }, Sweep(TestMode.FdsOnly, 1000, 100)).ConfigureAwait(false);

            Assert.True(ran);
            foreach (var measurement in new[] { first, second })
            {
                Assert.True(measurement.IsCompleted);
                Assert.NotNull(measurement.MeasurementStarted);
                Assert.NotEqual(0, measurement.MeasurementSequenceIdInDevice);
                Assert.Equal(new[] { 100.0, 1000.0 }, measurement.Trace.RawValues.FdsValues.Keys.OrderBy(f => f));
                Assert.All(measurement.Trace.RawValues.FdsValues, v => AssertPlayed(v.Key, v.Value.Result));
            }
            // Different nonzero sequence ids show that the device ran two separate measurements,
            // not one measurement shared by both traces.
            Assert.NotEqual(first.MeasurementSequenceIdInDevice, second.MeasurementSequenceIdInDevice);
            // After the job the manager has cleared its state: it is no longer executing and
            // ActiveMeasurements is null.
            Assert.False(manager.IsExecuting);
            Assert.Null(manager.ActiveMeasurements);
        }

        [Fact]
        public async Task PdcOnlyRunGivesThePlayedPolarisationCurrentsAndMeasuresNoFdsPoint()
        {
            var measurement = new Measurement { Trace = new DataTrace() };

            // 1 / 0.02 Hz: 50 s of polarisation, below the PDC start point of 0.1 Hz.
            var job = manager.RunAsync(new[] { measurement }, Sweep(TestMode.PdcOnly, 0.05, 0.02));

            // Racing the job against a 90 s delay works as a timeout. If the delay finishes first,
            // Assert.Same fails.
            Assert.Same(job, await Task.WhenAny(job, Task.Delay(90000)).ConfigureAwait(false));
            Assert.True(job.Result);
            // The sweep stops at 0.02 Hz, so 1 / 0.02 gives 50 s of polarisation, with keys 0 to
            // 49.
            AssertPlayedPolarisation(measurement, 50);
            Assert.Empty(handler.Device.Results.FDS_Ch1);
            Assert.Empty(handler.Device.Results.FDS_Ch2);
        }

        [Fact]
        public async Task CombinedRunMeasuresAboveThePdcStartPointAndConvertsBelowIt()
        {
            var measurement = new Measurement { Trace = new DataTrace() };
            SolbeLor.SpectanoEngine.Data.Measurement engineMeasurement = null;
            // Keeps the last channel-2 engine measurement seen. When an event carries none, the
            // previous one is kept; its CurveData is compared with the trace at the end of the
            // test.
            suite.NewResultAvailable += (s, e) => engineMeasurement = e.Value.FirstOrDefault(m => m?.MeasurementChannelIndex == 2) ?? engineMeasurement;
            var sweep = Sweep(TestMode.Combined, 50, 10, 1, 0.5, 0.2, 0.1, 0.05, 0.02);
            // With the start point at 1 Hz, 50 Hz and 10 Hz are measured as FDS points, and the
            // points below 1 Hz come from the converted polarisation current.
            sweep.PdcModeStartPoint = 1;

            var job = manager.RunAsync(new[] { measurement }, sweep);

            Assert.Same(job, await Task.WhenAny(job, Task.Delay(90000)).ConfigureAwait(false));
            Assert.True(job.Result);
            AssertPlayedPolarisation(measurement, 50);
            var fdsValues = measurement.Trace.RawValues.FdsValues;
            // Only the points above 1 Hz must match the played capacitor. Below 1 Hz the test only
            // requires some points, and the whole key set must equal the engine curve's
            // frequencies.
            Assert.All(fdsValues.Where(v => v.Key > 1), v => AssertPlayed(v.Key, v.Value.Result));
            Assert.Equal(new[] { 10.0, 50.0 }, fdsValues.Keys.Where(f => f > 1).OrderBy(f => f));
            Assert.Contains(fdsValues.Keys, f => f < 1);
            Assert.Equal(engineMeasurement.CurveData.Select(v => v.Frequency).OrderBy(f => f), fdsValues.Keys.OrderBy(f => f));
        }

        [Fact]
        public async Task StoppingARunningMeasurementEndsIt()
        {
            var measurement = new Measurement { Trace = new DataTrace() };
            var running = new TaskCompletionSource<bool>();
            // The first raise of ActiveMeasurements with a non-null value marks the job as
            // started; TrySetResult ignores any later raise.
            manager.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ExecutionManager.ActiveMeasurements) && manager.ActiveMeasurements != null)
                {
                    running.TrySetResult(true);
                }
            };

            // The last points take the simulated device minutes; the job is stopped once the
            // first value is in.
            var job = manager.RunAsync(new[] { measurement }, Sweep(TestMode.FdsOnly, 1000, 100, 1, 0.1, 0.01));
            // Task.Wait with a timeout returns false rather than throwing, so a job that never
            // starts fails this assert.
            Assert.True(running.Task.Wait(10000));
            Assert.True(manager.IsExecuting);
            Assert.Equal(new[] { measurement }, manager.ActiveMeasurements);
            // Waiting for the first FDS value makes sure the stop hits a measurement that is
            // actually running.
            Assert.True(SpinWait.SpinUntil(() => measurement.Trace.RawValues.FdsValues.Count > 0, 30000));

            await manager.StopMeasurementAsync().ConfigureAwait(false);

            Assert.True(job.Wait(30000));
            // A stopped job returns false. NotEqual(true, …) also accepts a null IsCompleted, and
            // fewer than all five frequencies end up in the trace.
            Assert.False(job.Result);
            Assert.NotEqual(true, measurement.IsCompleted);
            Assert.False(manager.IsExecuting);
            Assert.True(measurement.Trace.RawValues.FdsValues.Count < 5);
        }

        [Fact]
        public async Task SecondJobIsRefusedWhileOneRuns()
        {
            var first = new Measurement { Trace = new DataTrace() };
            var second = new Measurement { Trace = new DataTrace() };
            var job = manager.RunAsync(new[] { first }, Sweep(TestMode.FdsOnly, 1000, 100, 1, 0.1, 0.01));
            Assert.True(SpinWait.SpinUntil(() => manager.IsExecuting, 10000));

            // While the first job is executing, a second RunAsync returns false straight away and
            // does not touch ActiveMeasurements.
            Assert.False(await manager.RunAsync(new[] { second }, Sweep(TestMode.FdsOnly, 1000)).ConfigureAwait(false));
            Assert.Equal(new[] { first }, manager.ActiveMeasurements);

            // The first job is stopped and awaited before the test ends; the refused measurement
            // got no value.
            await manager.StopMeasurementAsync().ConfigureAwait(false);
            Assert.True(job.Wait(30000));
            Assert.Empty(second.Trace.RawValues.FdsValues);
        }

        [Fact]
        public async Task SuiteRunsASingleConfiguredTest()
        {
            var measurement = new Measurement { Trace = new DataTrace() };
            var results = new TaskCompletionSource<double[]>();
            suite.NewResultAvailable += (s, e) =>
            {
                // Takes the first engine measurement whose curve has two points, one for each
                // frequency of the sweep.
                var curve = e.Value.FirstOrDefault(m => m?.CurveData?.Count == 2)?.CurveData;
                if (curve != null) results.TrySetResult(curve.Select(v => v.Frequency).ToArray());
            };
            // Goes around the manager: CreateTest builds the test from the sweep and the
            // measurement, and the suite is configured and executed directly.
            suite.ConfigureMeasurement(ExecutionManager.CreateTest(Sweep(TestMode.FdsOnly, 1000, 100), measurement, id => { }), null, false, false, false);

            await suite.ExecuteAllAsync(false).ConfigureAwait(false);

            Assert.Same(results.Task, await Task.WhenAny(results.Task, Task.Delay(30000)).ConfigureAwait(false));
            Assert.Equal(new[] { 100.0, 1000.0 }, results.Task.Result.OrderBy(f => f));
        }

        [Fact]
        public async Task QualityCheckThatThrowsFailsTheChecks()
        {
            var setup = ExecutionManager.CreateTest(Sweep(TestMode.FdsOnly, 1000), new Measurement(), id => { }).MeasurementSetup;
            var checks = new SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.PreMeasurementSignalQualityChecks(setup, handler);

            // The progress callback throws, and PerformChecksAsync is expected to report Failed
            // instead of passing the exception on.
            var result = await checks.PerformChecksAsync(null, null, (total, completed) => throw new InvalidOperationException("device")).ConfigureAwait(false);

            Assert.Equal(SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.PreMeasurementCheckResult.Failed, result);
        }

        /// <summary>
        /// I(t) = 3 nA / (t + 1 s); for example t = 0 gives 3e-9 A and t = 2 gives 1e-9 A.
        /// </summary>
        private static double PolarisationCurrent(int time) => 3e-9 / (time + 1);

        private static void AssertPlayed(double frequency, FdsValue value)
        {
            Assert.Equal(frequency, value.Frequency);
            // Precision 15 means an absolute tolerance of about 1e-15 F on 150e-12 F. tan δ is
            // compared to 6 decimal places.
            Assert.Equal(Capacitance, value.Capacitance1, 15);
            Assert.Equal(TanDelta, value.TangentDelta, 6);
        }

        /// <summary>
        /// The trace holds the device's polarisation current of each second of the run.
        /// </summary>
        private static void AssertPlayedPolarisation(Measurement measurement, int seconds)
        {
            var polarisation = measurement.Trace.RawValues.PolarizationValues;
            Assert.Equal(Enumerable.Range(0, seconds).Select(t => (double)t), polarisation.Keys.OrderBy(t => t));
            // Each current is compared with the generator at its whole-second key.
            Assert.All(polarisation, p => Assert.Equal(PolarisationCurrent((int)p.Key), p.Value.Result.Current, 15));
        }

        /// <summary>
        /// A sweep over the given frequencies in the given mode, as the sweep settings page sets one
        /// up.
        /// </summary>
        private static SweepSettings Sweep(TestMode mode, params double[] frequencies)
        {
            var sweep = new SweepSettings { TestMode = mode, UseCustomizedFrequencyList = true };
            // The default custom list is cleared first, so the sweep holds only the given
            // frequencies.
            sweep.CustomSamplingPoints.Clear();
            foreach (var frequency in frequencies)
            {
                sweep.CustomSamplingPoints.Add(frequency);
            }

            // Start and stop come from the first and last arguments, so callers list frequencies
            // from highest to lowest; for example, (1000, 100) gives start 1000 and stop 100.
            sweep.SelectedSamplingPointSettings.StartFrequency = frequencies.First();
            sweep.SelectedSamplingPointSettings.StopFrequency = frequencies.Last();

            return sweep;
        }
    }
}
