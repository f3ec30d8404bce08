/*
 * Runs one background polling loop at a time that watches either PDC currents or one FDS point of
 * a Spectano device and reports readings through events. A start method takes a lock, moves the
 * status out of Done, swaps in a new cancellation source and queues the loop. The loop sends the
 * device commands and then reads once per second. Each reading sets the status to Initializing or
 * Processing, and the loop sets Done when it exits. StopMonitoringAsync cancels that source, stops
 * a running device measurement and waits for Done. For a virtual device, readings are replayed
 * from a zipped recording beside its configuration file instead of being read from hardware.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.SpectanoEngine;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine;
using static SolbeLor.SpectanoEngine.Data.TrendAnalysis;
using DeviceAction = SolbeLor.SpectanoEngine.Engine.Messages.Action;

namespace SolbeLor.MaterialAnalyzer.DeviceMonitor
{
    /// <summary>
    /// The loop raises status and result events on its thread-pool thread; the first Initializing
    /// of a run is raised on the thread that called the start method.
    /// </summary>
    public class SpectanoDeviceMonitor
    {
        /// <summary>
        /// Replaced with a fresh source before every loop task starts, so a monitor can be
        /// started again after a stop.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Makes the IsRunning check and the status change one step, so of two concurrent start
        /// calls only one gets past the check.
        /// </summary>
        private readonly object startLock = new object();
        private CircularBuffer<double> channel1PdcData;
        private CircularBuffer<double> channel2PdcData;
        /// <summary>
        /// Starts at Done, so IsRunning stays false until a start method succeeds.
        /// </summary>
        private MonitorStatus currentMonitorStatus = MonitorStatus.Done;
        /// <summary>
        /// Replay rows as (channel 1, channel 2) pairs taken from the recorded PDC log.
        /// </summary>
        private List<Tuple<double, double>> virtualPdcResults = new List<Tuple<double, double>>();
        /// <summary>
        /// Replay rows for the FDS point; null until the first virtual FDS start loads them.
        /// </summary>
        private List<FdsCurveValue> virtualFdsResults;
        private float virtualFdsAmplitude;
        /// <summary>
        /// Cursor into whichever replay list is active; each load of a recording resets it to 0.
        /// </summary>
        private int virtualResultIndex;

        /// <summary>
        /// Both buffers are created with capacity maximumTime (100 by default); trends use only the
        /// newest preMeasurementNoiseCheckTime readings (20 by default).
        /// </summary>
        internal SpectanoDeviceMonitor(SpectanoMeasurementTaskHandler measurementTaskHandler, int maximumTime = 100,
            int preMeasurementNoiseCheckTime = 20)
        {
            PreMeasurementNoiseCheckTime = preMeasurementNoiseCheckTime;
            MaximumTime = maximumTime;
            MeasurementTaskHandler = measurementTaskHandler;
            cancellationTokenSource = new CancellationTokenSource();
            channel1PdcData = new CircularBuffer<double>(MaximumTime);
            channel2PdcData = new CircularBuffer<double>(MaximumTime);
        }

        public bool IsRunning => CurrentMonitorStatus != MonitorStatus.Done;

        public MonitorStatus CurrentMonitorStatus
        {
            get => currentMonitorStatus;
            private set
            {
                // StatusChanged fires only on a real change, so a loop that stays in Processing
                // raises it once, not every second.
                if (currentMonitorStatus != value)
                {
                    currentMonitorStatus = value;
                    StatusChanged?.Invoke(this, new MonitorStatusEventArgs(currentMonitorStatus));
                }
            }
        }

        /// <summary>
        ///     Gets an instance of the SpectanoMeasurementTaskHandler which is used to access the device.
        /// </summary>
        public SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; private set; }

        /// <summary>
        ///     Defines how many measurements are kept for the trend analysis.
        /// </summary>
        public int MaximumTime { get; private set; }

        public int PreMeasurementNoiseCheckTime { get; private set; }

        public bool StartPdcMonitoring(bool polarize, double pdcVoltage)
        {
            try
            {
                // If a loop is already running, the call returns false and leaves that loop alone;
                // otherwise the new source is in place before the task is queued, so the loop
                // reads this run's token.
                lock (startLock)
                {
                    if (IsRunning)
                        return false;
                    CurrentMonitorStatus = MonitorStatus.Initializing;
                    cancellationTokenSource = new CancellationTokenSource();
                }
                // The task is not awaited, so an exception inside the loop ends it through its
                // finally block and never reaches the catch below.
                Task.Run(() => PdcMonitor(polarize, pdcVoltage));
                
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same start steps as StartPdcMonitoring; channel, frequency and amplitude go
        /// straight to the FDS loop.
        /// </summary>
        public bool StartFdsMonitoring(int channel, double frequency, double fdsAmplitude)
        {
            try
            {
                lock (startLock)
                {
                    if (IsRunning)
                        return false;
                    CurrentMonitorStatus = MonitorStatus.Initializing;
                    cancellationTokenSource = new CancellationTokenSource();
                }
                Task.Run(() => FdsMonitor(channel, frequency, fdsAmplitude));

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the result of the device stop, or true when no measurement was running, and
        /// completes only after the loop has set Done.
        /// </summary>
        public async Task<bool> StopMonitoringAsync()
        {
            // Signals the loop's one-second wait at once, so the loop leaves before its next read.
            cancellationTokenSource.Cancel();
            var ok = true;
            if (await MeasurementTaskHandler.IsMeasurementRunningDelayedAsync(500).ConfigureAwait(false))
            {
                ok = MeasurementTaskHandler.Device.Stop();
                await Task.Delay(500).ConfigureAwait(false);
            }

            // Polls every millisecond; if no loop was ever started, IsRunning is already false and
            // this falls through.
            while (IsRunning)
                await Task.Delay(1).ConfigureAwait(false);

            return ok;
        }

        private bool IsVirtualDevice => MeasurementTaskHandler != null && MeasurementTaskHandler.Device != null && MeasurementTaskHandler.Device.IsVirtualDevice;

        /// <summary>
        /// Returns null when no FDS value exists yet; the amplitude comes back by ref, from the
        /// replay or from the device test data.
        /// </summary>
        private FdsCurveValue ReadFdsData(ref float amplitude)
        {
            FdsCurveValue fds;
            if (IsVirtualDevice)
            {
                // An empty recording yields null, which the caller treats as no valid value yet.
                if (virtualFdsResults.Count > 0)
                {
                    fds = virtualFdsResults[virtualResultIndex++];

                    // Clamps the cursor so reads past the end keep returning the last row: with 3
                    // rows, successive reads give rows 0, 1, 2, 2, 2.
                    if (virtualResultIndex >= virtualFdsResults.Count)
                        virtualResultIndex = virtualFdsResults.Count - 1;
                }
                else
                {
                    fds = null;
                }

                amplitude = virtualFdsAmplitude;
            }
            else
            {
                // Refreshes the device test data before building the value from its test frequency
                // and its real and imaginary impedance.
                MeasurementTaskHandler.Device.UploadTestData();
                fds = FdsCurveValue.FromImpedance(MeasurementTaskHandler.Device.TestData.TestFrequency,
                    MeasurementTaskHandler.Device.TestData.FDS_Impedance_Real, MeasurementTaskHandler.Device.TestData.FDS_Impedance_Imag);
                amplitude = MeasurementTaskHandler.Device.TestData.TestAmplitude;
            }

            return fds;
        }

        /// <summary>
        /// For a virtual device the requested voltage becomes the replayed amplitude; for hardware
        /// the amplitude comes from the device, so the stored value is cleared.
        /// </summary>
        private void SendFdsCommand(int channel, double frequency, double voltage)
        {
            if (IsVirtualDevice)
            {
                ReadVirtualFdsResults(frequency);
                virtualFdsAmplitude = (float)voltage;
            }
            else
            {
                virtualFdsAmplitude = 0;
                MeasurementTaskHandler.QuickMeasurementStart(channel, frequency, voltage);
            }
        }

        private void FdsMonitor(int channel, double frequency, double voltage)
        {
            try
            {
                CurrentMonitorStatus = MonitorStatus.Initializing;
                SendFdsCommand(channel, frequency, voltage);

                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    // WaitOne returns true as soon as cancellation is signalled, so a stop ends
                    // the wait early instead of after a full second; the first read happens one
                    // second after start.
                    if (cancellationTokenSource.Token.WaitHandle.WaitOne(1000))
                        break;

                    var amplitude = 0f;
                    var fds = ReadFdsData(ref amplitude);
                    // A NaN amplitude, a missing value or a NaN tangent delta counts as not ready
                    // and puts the status back to Initializing.
                    if (float.IsNaN(amplitude) || fds == null || double.IsNaN(fds.TangentDelta))
                        CurrentMonitorStatus = MonitorStatus.Initializing;
                    else
                    {
                        CurrentMonitorStatus = MonitorStatus.Processing;
                        // The handler is copied to a local so the null check and the call see the
                        // same value.
                        var fdsAvailable = FdsResultAvailable;
                        fdsAvailable?.Raise(this, new MonitorFdsResultEventArgs(amplitude, fds));
                    }
                }

            }
            finally
            {
                // Sent whether the loop ends normally or an exception escapes; Done is set even
                // if the stop itself fails.
                try
                {
                    MeasurementTaskHandler.QuickMeasurementStop();
                }
                finally
                {
                    CurrentMonitorStatus = MonitorStatus.Done;
                }
            }
        }

        private string GetMonitoringFileName()
        {
            // Expects the recording beside the virtual device configuration, with ".ddconf"
            // replaced by ".ddmoni"; a missing file throws and ends the monitoring loop.
            var monitoringFileFullName = MeasurementTaskHandler.Device.VirtualDiranaDeviceFullName.Replace(".ddconf", ".ddmoni");
            if (!File.Exists(monitoringFileFullName))
                throw new InvalidOperationException($"There is no virtual monitoring data available for the virtual device '{MeasurementTaskHandler.Device.VirtualDiranaDeviceFullName}'!");
            return monitoringFileFullName;
        }

        private void ReadVirtualPdcResults()
        {
            virtualResultIndex = 0;
            var monitoringFileFullName = GetMonitoringFileName();

            using (var archive = ZipFile.OpenRead(monitoringFileFullName))
            {
                var pdcEntry = archive.GetEntry("DiranaMonitorPDC.log");

                if(virtualPdcResults == null)
                    virtualPdcResults = new List<Tuple<double, double>>();
                else
                    virtualPdcResults.Clear();

                using (var reader = new StreamReader(pdcEntry.Open()))
                {
                    // The first line is skipped as a header; every following line must hold at
                    // least two semicolon-separated numbers.
                    reader.ReadLine();
                    while (reader.ReadLine() is string line)
                    {
                        var str = line.Split(';');
                        virtualPdcResults.Add(new Tuple<double, double>(Convert.ToDouble(str[0]), Convert.ToDouble(str[1])));
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only the recorded rows at the frequency nearest to the requested one and relabels
        /// them with the requested frequency.
        /// </summary>
        private void ReadVirtualFdsResults(double frequency)
        {
            virtualResultIndex = 0;
            var monitoringFileFullName = GetMonitoringFileName();

            using (var archive = ZipFile.OpenRead(monitoringFileFullName))
            {
                var fdsEntry = archive.GetEntry("DiranaMonitorFDS.log");

                if (virtualFdsResults == null)
                    virtualFdsResults = new List<FdsCurveValue>();
                else
                    virtualFdsResults.Clear();

                var bestDelta = double.MaxValue;    // The delta between the requested frequency and the found frequency
                var nearestFrequency = 0d;          // The found frequency in the virtual data file.

                using (var reader = new StreamReader(fdsEntry.Open()))
                {
                    reader.ReadLine();
                    while (reader.ReadLine() is string line)
                    {
                        var str = line.Split(';');

                        var result = new FdsCurveValue(Convert.ToDouble(str[0]), Convert.ToDouble(str[1]),
                            Convert.ToDouble(str[2]), FdsCurveValue.CurveValueType.None);

                        virtualFdsResults.Add(result);

                        // The strict less-than keeps the first of two equally near frequencies:
                        // for a request of 50 with rows at 49 and 51, 49 wins.
                        if (Math.Abs(frequency - result.Frequency) < bestDelta)
                        {
                            bestDelta = Math.Abs(frequency - result.Frequency);
                            nearestFrequency = result.Frequency;
                        }
                    }

                    // Select all results with the nearest frequency and modify the frequency of those results to the requested frequency.
                    virtualFdsResults = virtualFdsResults.Where(r => r.Frequency.Equals(nearestFrequency)).Select(x =>
                    {
                        // Example: a request of 50 with rows at 10, 50.5 and 60 keeps every 50.5
                        // row and sets its Frequency to 50.
                        x.Frequency = frequency;
                        return x;
                    }).ToList();
                }
            }
        }

        /// <summary>
        /// A virtual device only loads its recording. Hardware gets a fixed sequence of actions:
        /// first the PDC monitoring setup, then either the polarisation steps or only the run
        /// steps.
        /// </summary>
        private void SendPdcCommand(bool polarize, double pdcVoltage)
        {
            if (IsVirtualDevice)
            {
                ReadVirtualPdcResults();
            }
            else
            {
                MeasurementTaskHandler.Device.Action(DeviceAction.PdcMonitoring, 0x00);
                MeasurementTaskHandler.Device.Action(DeviceAction.ClearResults, 0x01);
                MeasurementTaskHandler.Device.Action(DeviceAction.SetMasterInnerStep, 0x03);
                MeasurementTaskHandler.Device.Action(DeviceAction.SetMasterInnerStep, 0x04);

                if (polarize)
                {
                    // The voltage is sent as an integer in hundredths and truncated: 5.0 becomes
                    // 500 and 1.234 becomes 123.
                    MeasurementTaskHandler.Device.Action(DeviceAction.PolarisationVoltage, (int)(pdcVoltage * 100));
                    MeasurementTaskHandler.Device.Action(DeviceAction.PolarisationStart, 0x00);
                    MeasurementTaskHandler.Device.Action(DeviceAction.SetMasterSubStep, 0x05);
                    MeasurementTaskHandler.Device.Action(DeviceAction.MeasurementRun, 0x05);
                    MeasurementTaskHandler.Device.Start();
                }
                else
                {
                    MeasurementTaskHandler.Device.Action(DeviceAction.SetMasterSubStep, 0x05);
                    MeasurementTaskHandler.Device.Action(DeviceAction.MeasurementRun, 0x05);
                }
            }
        }

        /// <summary>
        /// Both channels are set to 0 first, so an empty recording yields 0 and 0, which the caller
        /// treats as no data yet.
        /// </summary>
        private void ReadPdcData(ref double channel1, ref double channel2)
        {
            if (IsVirtualDevice)
            {
                channel1 = 0.0;
                channel2 = 0.0;

                if (virtualPdcResults.Count > 0)
                {
                    var result = virtualPdcResults[virtualResultIndex++];

                    if (virtualResultIndex >= virtualPdcResults.Count)
                        virtualResultIndex = virtualPdcResults.Count - 1;

                    channel1 = result.Item1;
                    channel2 = result.Item2;
                }
            }
            else
            {
                channel1 = MeasurementTaskHandler.StandbyMeasurementChannel1;
                channel2 = MeasurementTaskHandler.StandbyMeasurementChannel2;
            }
        }

        private void PdcMonitor(bool polarize, double pdcVoltage)
        {
            try
            {
                CurrentMonitorStatus = MonitorStatus.Initializing;
                // New buffers on every run, so trends never mix readings from an earlier run.
                channel1PdcData = new CircularBuffer<double>(MaximumTime);
                channel2PdcData = new CircularBuffer<double>(MaximumTime);

                // A measurement that is still running is stopped first, with a 500 ms pause before
                // the configuration upload and the PDC commands.
                if (MeasurementTaskHandler.IsMeasurementRunning)
                {
                    MeasurementTaskHandler.Device.Stop();
                    Thread.Sleep(500);
                }

                MeasurementTaskHandler.Device.UploadConfiguration();
                SendPdcCommand(polarize, pdcVoltage);

                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    if (cancellationTokenSource.Token.WaitHandle.WaitOne(1000))
                        break;

                    double channel1 = 0, channel2 = 0;
                    ReadPdcData(ref channel1, ref channel2);

                    // Only exactly zero on both channels counts as no data yet; one nonzero
                    // channel is enough to report.
                    if (channel1 == 0 && channel2 == 0)
                    {
                        CurrentMonitorStatus = MonitorStatus.Initializing;
                    }
                    else
                    {
                        CurrentMonitorStatus = MonitorStatus.Processing;

                        // The buffers store magnitudes for the trend, while the event carries the
                        // signed readings.
                        channel1PdcData.Enqueue(Math.Abs(channel1));
                        channel2PdcData.Enqueue(Math.Abs(channel2));

                        var trend1 = GetTrend(channel1PdcData.ToArray());
                        var trend2 = GetTrend(channel2PdcData.ToArray());

                        PdcResultAvailable.Raise(this, new MonitorPdcResultEventArgs(polarize, channel1, trend1, channel2, trend2));
                    }
                }
            }
            finally
            {
                CurrentMonitorStatus = MonitorStatus.Done;
            }
        }

        /// <summary>
        /// Reverse, Take and Reverse keep the newest PreMeasurementNoiseCheckTime values in their
        /// original order: with 100 buffered and 20 requested, values 81 to 100; with fewer
        /// buffered, all of them.
        /// </summary>
        private Trend GetTrend(double[] values)
        {
            return TrendAnalysis.GetTrend(values.Reverse().Take(PreMeasurementNoiseCheckTime).Reverse(), 1e-13, 0.95);
        }

        public event EventHandler<MonitorStatusEventArgs> StatusChanged;
        public event EventHandler<MonitorPdcResultEventArgs> PdcResultAvailable;
        public event EventHandler<MonitorFdsResultEventArgs> FdsResultAvailable;
    }

    public class MonitorPdcResultEventArgs : EventArgs
    {
        /// <summary>
        ///     Gets the trend analysis of the last received PDC data of channel 1.
        /// </summary>
        public Trend TrendChannel1 { get; private set; }

        /// <summary>
        ///     Gets the trend analysis of the last received PDC data of channel 2.
        /// </summary>
        public Trend TrendChannel2 { get; private set; }

        /// <summary>
        ///     Gets a value indicating of the values has been measured during the polarization phase.
        /// </summary>
        public bool PolarizationCurrent { get; private set; }

        /// <summary>
        ///     Gets the last received PDC data of channel 1.
        /// </summary>
        public double ValueChannel1 { get; private set; }

        /// <summary>
        ///     Gets the last received PDC data of channel 2.
        /// </summary>
        public double ValueChannel2 { get; private set; }

        /// <summary>
        /// The polarization flag is the polarize argument of the run, so it is the same for every
        /// event of one run.
        /// </summary>
        internal MonitorPdcResultEventArgs(bool polarization, double valueChannel1, Trend trendChannel1, double valueChannel2, Trend trendChannel2)
        {
            PolarizationCurrent = polarization;
            ValueChannel1 = valueChannel1;
            ValueChannel2 = valueChannel2;
            TrendChannel1 = trendChannel1;
            TrendChannel2 = trendChannel2;
        }
    }
}
