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
using SpectanoAnalyzerSuiteTest.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.AppCore
{
    /// <summary>
    /// Measurement jobs of the program run by the ExecutionManager on the measurement suite of the
    /// device handler, which the measurement layer opens on the sample virtual device (a folder of
    /// the test's own). The sweep settings are the program's, the measurement and its trace too.
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class ExecutionManagerTest : IDisposable
    {
        private readonly string folder;
        private readonly SpectanoMeasurementTaskHandler handler;
        private readonly ExecutionManager manager;

        public ExecutionManagerTest()
        {
            folder = VirtualDeviceCollection.PrepareFolder();

            handler = SpectanoDevice.OpenAsync(Path.Combine(folder, "Firmware"), true).GetAwaiter().GetResult();
            SpinWait.SpinUntil(() => handler.Device?.IsOnline == true, 10000);

            manager = new ExecutionManager();
            manager.InitializeSuite(handler.CreateMeasurementSuite());
        }

        public void Dispose()
        {
            handler.ShutDownAsync().GetAwaiter().GetResult();
        }

        [Fact]
        public async Task SingleFdsMeasurementFillsTheTraceWithOneValuePerFrequency()
        {
            var measurement = new Measurement { Trace = new DataTrace() };

            var ran = await manager.RunAsync(new[] { measurement }, FdsSweep(1000, 100)).ConfigureAwait(false);

            Assert.True(ran);
            Assert.True(measurement.IsCompleted);
            Assert.NotNull(measurement.MeasurementStarted);
            Assert.NotEqual(0, measurement.MeasurementSequenceIdInDevice);
            Assert.Equal(new[] { 100.0, 1000.0 }, measurement.Trace.RawValues.FdsValues.Keys.OrderBy(f => f));
            Assert.All(measurement.Trace.RawValues.FdsValues, v => Assert.Equal(v.Key, v.Value.Result.Frequency));
            Assert.False(manager.IsExecuting);
            Assert.Null(manager.ActiveMeasurements);
        }

        [Fact]
        public async Task StoppingARunningMeasurementEndsIt()
        {
            var measurement = new Measurement { Trace = new DataTrace() };
            var running = new TaskCompletionSource<bool>();
            manager.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(ExecutionManager.ActiveMeasurements) && manager.ActiveMeasurements != null)
                {
                    running.TrySetResult(true);
                }
            };

            // The last points take the simulated device minutes; the job is stopped once the
            // first value is in.
            var job = manager.RunAsync(new[] { measurement }, FdsSweep(1000, 100, 1, 0.1, 0.01));
            Assert.True(running.Task.Wait(10000));
            Assert.True(manager.IsExecuting);
            Assert.Equal(new[] { measurement }, manager.ActiveMeasurements);
            Assert.True(SpinWait.SpinUntil(() => measurement.Trace.RawValues.FdsValues.Count > 0, 30000));

            await manager.StopMeasurementAsync().ConfigureAwait(false);

            Assert.True(job.Wait(30000));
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
            var job = manager.RunAsync(new[] { first }, FdsSweep(1000, 100, 1, 0.1, 0.01));
            Assert.True(SpinWait.SpinUntil(() => manager.IsExecuting, 10000));

            Assert.False(await manager.RunAsync(new[] { second }, FdsSweep(1000)).ConfigureAwait(false));
            Assert.Equal(new[] { first }, manager.ActiveMeasurements);

            await manager.StopMeasurementAsync().ConfigureAwait(false);
            Assert.True(job.Wait(30000));
            Assert.Empty(second.Trace.RawValues.FdsValues);
        }

        /// <summary>
        /// An FDS sweep over the given frequencies, as the sweep settings page sets one up.
        /// </summary>
        private static SweepSettings FdsSweep(params double[] frequencies)
        {
            var sweep = new SweepSettings { TestMode = TestMode.FdsOnly, UseCustomizedFrequencyList = true };
            sweep.CustomSamplingPoints.Clear();
            foreach (var frequency in frequencies)
            {
                sweep.CustomSamplingPoints.Add(frequency);
            }

            sweep.SelectedSamplingPointSettings.StartFrequency = frequencies.First();
            sweep.SelectedSamplingPointSettings.StopFrequency = frequencies.Last();

            return sweep;
        }
    }
}
