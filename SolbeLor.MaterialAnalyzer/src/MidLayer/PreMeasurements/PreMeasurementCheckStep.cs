/*
 * Represents one step of a signal-quality check: it is built from an XML element and run
 * synchronously against the device through the measurement task handler. The constructor parses
 * the command and its attributes (time or count, channels, amplitude, frequency, message id, copy
 * source) and resolves "selected", "start" and "stop" against the parent check's measurement
 * setup. It also creates an empty result list for each selected channel. PerformStep runs the
 * command, blocking the calling thread with sleeps, and stores the values for each channel. It
 * reports progress as steps done out of TimeOrCount and turns any exception into DeviceError.
 * CopyResults steps instead take their results from another step through the parent check's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.SpectanoEngine.Engine.Messages;
using Action = SolbeLor.SpectanoEngine.Engine.Messages.Action;

namespace SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements
{
    public class PreMeasurementCheckStep
    {
        public delegate void ProgressReporter(int totalSteps, int stepsCompleted);

        /// <summary>
        /// Supplies the MeasurementSetup used to resolve attribute values and the ParentList that
        /// CopyResults reads from.
        /// </summary>
        private PreMeasurementSignalQualityCheck parentCheck;

        private bool useSelectedChannels;

        private bool channel1;

        private bool channel2;

        private SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command command;

        /// <summary>
        /// Holds seconds for wait, voltage output and current recording steps, and the number of
        /// values for capacitance and tan-delta steps.
        /// </summary>
        private int countOrTime;

        private double amplitude;

        private double frequency;

        private string messageId;

        private string copySource;

        /// <summary>
        /// The value -1 means no index attribute was given, so GetResultFrom is called without an
        /// index.
        /// </summary>
        private int copySourceIndex = -1;

        private bool deviceError;

        /// <summary>
        /// Keyed by channel number 1 or 2; only channels selected in the constructor get an entry.
        /// </summary>
        private Dictionary<int, List<double>> results = new Dictionary<int, List<double>>();

        private int fakeProgressStep;

        private int fakeProgressMax;

        private Timer fakeProgressTimer;

        public int TimeOrCount
        {
            get
            {
                // A Reset step the handler says is not needed has zero length, so ReportProgress
                // clamps every report for it to 0 of 0.
                if (this.command == SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.Reset && !this.MeasurementTaskHandler.IsResetNeeded)
                {
                    return 0;
                }
                return this.countOrTime;
            }
        }

        public bool IsWaitStep => this.command == SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.Wait;

        public bool DeviceError => this.deviceError;

        public IDictionary<int, List<double>> Results
        {
            get
            {
                // Wait steps expose no results, so consumers get null rather than an empty
                // dictionary.
                if (this.IsWaitStep)
                {
                    return null;
                }
                return this.results;
            }
        }

        public SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; private set; }

        public string StepDescription => PreMeasurementSignalQualityChecks.GetMessage(this.messageId, string.Empty);

        /// <summary>
        /// Used as the divisor for tan-delta and capacitance progress, so that both channels
        /// together still fit within TimeOrCount.
        /// </summary>
        private int ChannelsUsed
        {
            get
            {
                if (this.channel1 && this.channel2)
                {
                    return 2;
                }
                if (!this.channel1 && !this.channel2)
                {
                    return 0;
                }
                return 1;
            }
        }

        /// <summary>
        /// With no channel selected, MinChannel is 2 and MaxChannel is 1, so the recording loop in
        /// PerformStep runs zero times.
        /// </summary>
        private int MinChannel
        {
            get
            {
                if (!this.channel1)
                {
                    return 2;
                }
                return 1;
            }
        }

        private int MaxChannel
        {
            get
            {
                if (!this.channel2)
                {
                    return 1;
                }
                return 2;
            }
        }

        internal PreMeasurementCheckStep(XElement stepNode, PreMeasurementSignalQualityCheck parentCheck, SpectanoMeasurementTaskHandler measurementTaskHandler)
        {
            this.MeasurementTaskHandler = measurementTaskHandler;
            this.parentCheck = parentCheck;
            // An element without a command becomes a zero-length Wait step; all its other
            // attributes are ignored and no result lists are created.
            if (stepNode.Attribute("command") == null)
            {
                this.command = SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.Wait;
                this.countOrTime = 0;
                return;
            }
            // Enum.Parse throws on a name that matches no Command member, so a bad command fails
            // construction.
            this.command = (SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command)Enum.Parse(typeof(SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command), stepNode.Attribute("command").Value);
            // If both attributes are present, time wins over count; if neither is present,
            // countOrTime stays 0.
            if (stepNode.Attribute("time") != null)
            {
                this.countOrTime = int.Parse(stepNode.Attribute("time").Value);
            }
            else if (stepNode.Attribute("count") != null)
            {
                this.countOrTime = int.Parse(stepNode.Attribute("count").Value);
            }
            if (stepNode.Attribute("channels") != null)
            {
                // "selected" follows the channels that are active in the setup; any other value is
                // read as a semicolon list such as "1;2". Without the attribute, both channels
                // stay false.
                this.useSelectedChannels = stepNode.Attribute("channels").Value == "selected";
                if (this.useSelectedChannels)
                {
                    this.channel1 = this.parentCheck.MeasurementSetup.Channel1.IsActive;
                    this.channel2 = this.parentCheck.MeasurementSetup.Channel2.IsActive;
                }
                else
                {
                    string[] c = stepNode.Attribute("channels").Value.Split(';');
                    this.channel1 = c.Contains("1");
                    this.channel2 = c.Contains("2");
                }
            }
            if (stepNode.Attribute("amplitude") != null)
            {
                if (stepNode.Attribute("amplitude").Value == "selected")
                {
                    // This relies on command having been parsed above: capacitance and tan-delta
                    // steps take the FDS output voltage, and every other command takes the PDC
                    // voltage.
                    if (this.IsFdsMeasurement(this.command))
                    {
                        this.amplitude = (double)this.parentCheck.MeasurementSetup.OutputVoltageFds;
                    }
                    else
                    {
                        this.amplitude = (double)this.parentCheck.MeasurementSetup.OutputVoltagePdc;
                    }
                }
                else
                {
                    // The invariant culture makes "1.5" parse the same way on every system locale.
                    this.amplitude = double.Parse(stepNode.Attribute("amplitude").Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (stepNode.Attribute("frequency") != null)
            {
                // "start" and "stop" take the sweep limits from the setup; any other text is
                // parsed as a number in the invariant culture.
                if (stepNode.Attribute("frequency").Value == "start")
                {
                    this.frequency = (double)this.parentCheck.MeasurementSetup.SweepSettings.StartFrequency;
                }
                else if (stepNode.Attribute("frequency").Value == "stop")
                {
                    this.frequency = (double)this.parentCheck.MeasurementSetup.SweepSettings.StopFrequency;
                }
                else
                {
                    this.frequency = double.Parse(stepNode.Attribute("frequency").Value, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (stepNode.Attribute("messageId") != null)
            {
                this.messageId = stepNode.Attribute("messageId").Value;
            }
            if (stepNode.Attribute("source") != null)
            {
                this.copySource = stepNode.Attribute("source").Value;
                if (stepNode.Attribute("index") != null)
                {
                    this.copySourceIndex = int.Parse(stepNode.Attribute("index").Value);
                }
            }
            // A result list is only created for a selected channel, which is why the recording
            // code indexes results only for the channels that are flagged.
            if (this.channel1)
            {
                this.results.Add(1, new List<double>());
            }
            if (this.channel2)
            {
                this.results.Add(2, new List<double>());
            }
        }

        public void PerformStep(ProgressReporter progressReporter, CancellationToken cancellationToken)
        {
            // Reporting 0 first lets listeners show this step as started before any blocking
            // device call.
            this.ReportProgress(progressReporter, 0);
            try
            {
                switch (this.command)
                {
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.Reset:
                        {
                            if (this.MeasurementTaskHandler.IsResetNeeded)
                            {
                                // The device reset blocks, so a one-second timer advances progress
                                // up to TimeOrCount while it runs.
                                this.FakeProgress(this.TimeOrCount, progressReporter);
                                EngineLogging.WriteInformation("PMChecks: Executing command \"reset\"");
                                this.MeasurementTaskHandler.Device.Action(Action.ResetDevice, 0);
                                this.FakeProgressStop();
                            }
                            else
                            {
                                EngineLogging.WriteInformation("PMChecks: Not executing command \"reset\" because no reset is needed.");
                            }
                            break;
                        }
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.WaitForIdleMode:
                        this.FakeProgress(this.TimeOrCount, progressReporter);
                        EngineLogging.WriteInformation("PMChecks: Executing command \"waitForIdleMode\"");
                        // The wait for standby also blocks, so the same timer-driven progress
                        // covers it.
                        this.MeasurementTaskHandler.WaitForStandbyMode(true);
                        this.FakeProgressStop();
                        break;
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.CopyResults:
                        // Without a source, the selected channels are given new empty lists,
                        // discarding any earlier values.
                        if (string.IsNullOrEmpty(this.copySource))
                        {
                            if (this.channel1)
                            {
                                this.results[1] = new List<double>();
                            }
                            if (this.channel2)
                            {
                                this.results[2] = new List<double>();
                            }
                        }
                        else
                        {
                            EngineLogging.WriteInformation("PMChecks: Executing command \"copySource\" (source = \"" + this.copySource + "\" index = " + this.copySourceIndex + ")");
                            if (this.copySourceIndex >= 0)
                            {
                                // The step's results are replaced with what the parent list
                                // returns for the named step, optionally at the given index.
                                this.results = this.parentCheck.ParentList.GetResultFrom(this.copySource, this.copySourceIndex) as Dictionary<int, List<double>>;
                            }
                            else
                            {
                                this.results = this.parentCheck.ParentList.GetResultFrom(this.copySource) as Dictionary<int, List<double>>;
                            }
                        }
                        break;
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.OutputPolVoltage:
                        EngineLogging.WriteInformation("PMChecks: Executing command \"outputPolVoltage\" (duration = " + this.countOrTime + "s)");
                        this.StartVoltageOutput();
                        // The output stays on for countOrTime seconds, then the device is stopped
                        // and a fixed 3 s pause follows before the step ends.
                        this.Wait(this.countOrTime, progressReporter);
                        this.MeasurementTaskHandler.Device.Stop();
                        Thread.Sleep(3000);
                        break;
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordIdleCurrent:
                        EngineLogging.WriteInformation("PMChecks: Executing command \"recordIdleCurrent\" (duration = " + this.countOrTime + "s)");
                        this.RecordCurrents(progressReporter);
                        break;
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordPolCurrent:
                        EngineLogging.WriteInformation("PMChecks: Executing command \"recordPolCurrent\" (duration = " + this.countOrTime + "s)");
                        this.StartVoltageOutput();
                        this.RecordCurrents(progressReporter);
                        this.MeasurementTaskHandler.Device.Stop();
                        Thread.Sleep(3000);
                        break;
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordTanDelta:
                    case SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordCapacitance:
                        {
                            EngineLogging.WriteInformation("PMChecks: Executing command \"" + this.command + "\" (recording " + this.countOrTime + " values):");
                            // Progress is the integer stepsCompleted / channelsUsed; for example,
                            // with 10 values on two channels, the first channel reports 0 to 5 and
                            // the second 5 to 10.
                            int channelsUsed = this.ChannelsUsed;
                            int stepsCompleted = 0;
                            // Each channel gets up to four start attempts; an error reported by
                            // the handler ends the attempts at once.
                            int retries = 4;
                            for (int ch = this.MinChannel; ch <= this.MaxChannel; ch++)
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }
                                FdsCurveValue[] measurements = new FdsCurveValue[this.countOrTime];
                                retries = 4;
                                do
                                {
                                    if (this.MeasurementTaskHandler.QuickMeasurementStart(ch, this.frequency, this.amplitude))
                                    {
                                        // The first reading is seeded with a zero-impedance value
                                        // at the step frequency, and each later reading is passed
                                        // the previous one.
                                        measurements[0] = this.MeasurementTaskHandler.ReadSinglePoint(FdsCurveValue.FromImpedance(this.frequency, 0.0, 0.0), cancellationToken);
                                        this.ReportProgress(progressReporter, ++stepsCompleted / channelsUsed);
                                        for (int j = 1; j < this.countOrTime; j++)
                                        {
                                            if (cancellationToken.IsCancellationRequested)
                                            {
                                                break;
                                            }
                                            measurements[j] = this.MeasurementTaskHandler.ReadSinglePoint(measurements[j - 1], cancellationToken);
                                            this.ReportProgress(progressReporter, ++stepsCompleted / channelsUsed);
                                        }
                                        this.MeasurementTaskHandler.QuickMeasurementStop();
                                        // Setting retries to 0 and continuing jumps to the loop
                                        // condition, which is then false, so a successful start is
                                        // never repeated.
                                        retries = 0;
                                        Thread.Sleep(3000);
                                        continue;
                                    }
                                    if (this.MeasurementTaskHandler.GetLastError(true) != null)
                                    {
                                        break;
                                    }
                                    retries--;
                                    EngineLogging.WriteError("PMChecks: Start of FDS measurement failed! (" + retries + ")");
                                    Thread.Sleep(1000);
                                }
                                while (retries > 0 && !cancellationToken.IsCancellationRequested);
                                // On cancellation, nothing is added for this channel, so partial
                                // readings are dropped.
                                if (!cancellationToken.IsCancellationRequested)
                                {
                                    // Capacitance steps store the C1 of each reading, and
                                    // tan-delta steps store the TangentDelta.
                                    this.results[ch].AddRange((this.command == SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordCapacitance) ? ((IEnumerable<FdsCurveValue>)measurements).Select((Func<FdsCurveValue, double>)((FdsCurveValue cv) => cv.C1)) : ((IEnumerable<FdsCurveValue>)measurements).Select((Func<FdsCurveValue, double>)((FdsCurveValue cv) => cv.TangentDelta)));
                                }
                            }
                            break;
                        }
                    default:
                        // This branch also handles the Wait command and simply sleeps for
                        // countOrTime seconds.
                        EngineLogging.WriteInformation("PMChecks: Executing command \"wait\" (recording " + this.countOrTime + " values):");
                        this.Wait(this.countOrTime, progressReporter);
                        break;
                }
            }
            catch
            {
                // Any exception from the command is recorded only as a device error; the device is
                // still stopped and full progress is reported below.
                this.deviceError = true;
            }
            this.MeasurementTaskHandler.Device.Stop();
            // countOrTime is clamped to TimeOrCount, so listeners always see the step as complete.
            this.ReportProgress(progressReporter, this.countOrTime);
        }

        private bool IsFdsMeasurement(SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command command)
        {
            if (command != SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordCapacitance)
            {
                return command == SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordTanDelta;
            }
            return true;
        }

        /// <summary>
        /// Returns true for the three commands that drive the polarization voltage or record
        /// currents.
        /// </summary>
        private bool IsPdcMeasurement(SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command command)
        {
            if (command != SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.OutputPolVoltage && command != SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordIdleCurrent)
            {
                return command == SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements.Enumerations.Command.RecordPolCurrent;
            }
            return true;
        }

        private void Wait(int timeInSeconds, ProgressReporter progressReporter)
        {
            int waitingTime = 200;
            // With 200 ms sleeps there are 5 reports per second; for 3 seconds that is 15 sleeps
            // reporting 0, 0, … 2, and the final full value comes from PerformStep.
            int reportRate = (int)(1000.0 / (double)waitingTime);
            int iterations = timeInSeconds * reportRate;
            for (int i = 0; i < iterations; i++)
            {
                System.Threading.Thread.Sleep(waitingTime);
                this.ReportProgress(progressReporter, i / reportRate);
            }
        }

        private void FakeProgressStop()
        {
            // Disposing and clearing the timer lets FakeProgress start a fresh one and makes
            // repeated stops harmless.
            if (this.fakeProgressTimer != null)
            {
                this.fakeProgressTimer.Dispose();
                this.fakeProgressTimer = null;
            }
        }

        private void FakeProgress(int timeInSeconds, ProgressReporter progressReporter)
        {
            this.FakeProgressStop();
            this.fakeProgressStep = 0;
            this.fakeProgressMax = timeInSeconds;
            // The timer fires at once and then every second on a thread-pool thread, so the
            // progress reporter can be called off the step's own thread.
            this.fakeProgressTimer = new Timer(this.FakeProgressCallback, progressReporter, 0, 1000);
        }

        private void FakeProgressCallback(object state)
        {
            // Each tick advances one step until the maximum is reached; the next tick then
            // disposes the timer.
            if (this.fakeProgressStep < this.fakeProgressMax)
            {
                ProgressReporter reporter = state as ProgressReporter;
                this.ReportProgress(reporter, ++this.fakeProgressStep);
            }
            else
            {
                this.FakeProgressStop();
            }
        }

        private void StartVoltageOutput()
        {
            // The device is stopped and given 300 ms before being reconfigured, so the new output
            // starts from a stopped state.
            this.MeasurementTaskHandler.Device.Stop();
            System.Threading.Thread.Sleep(300);
            // The voltage is sent in hundredths as a truncated integer; for example, 5.0 becomes
            // 500.
            this.MeasurementTaskHandler.Device.Action(Action.OutputVoltage, (int)(parentCheck.MeasurementSetup.OutputVoltagePdc * 100.0));
            this.MeasurementTaskHandler.Device.Action(Action.SetDataAccumulationType, 0);
            this.MeasurementTaskHandler.Device.Action(Action.SetMeasurementFrequency, 5);
            this.MeasurementTaskHandler.Device.Action(Action.SetNumberOfMeasurementsPerSinglePoint, 1);
            System.Threading.Thread.Sleep(500);
            this.MeasurementTaskHandler.Device.Start();
            // The PSS frequency is set only after Start, unlike the other settings, which are
            // applied before it.
            this.MeasurementTaskHandler.Device.Action(Action.SetMeasurementFrequencyForPSS, 5);
        }

        private void RecordCurrents(ProgressReporter progressReporter)
        {
            // Takes one standby reading per selected channel per second, the first without delay;
            // for example, countOrTime = 5 gives 5 values over about 4 seconds.
            this.MeasurementTaskHandler.Device.Action(Action.SetNumberOfMeasurementsPerSinglePoint, 1);
            this.MeasurementTaskHandler.Device.Action(Action.SetMeasurementFrequency, 5);
            this.MeasurementTaskHandler.Device.Action(Action.SetMeasurementFrequencyForPSS, 5);
            for (int i = 0; i < this.countOrTime; i++)
            {
                if (i > 0)
                {
                    System.Threading.Thread.Sleep(1000);
                }
                if (this.channel1)
                {
                    this.results[1].Add(this.MeasurementTaskHandler.StandbyMeasurementChannel1);
                }
                if (this.channel2)
                {
                    this.results[2].Add(this.MeasurementTaskHandler.StandbyMeasurementChannel2);
                }
                this.ReportProgress(progressReporter, i + 1);
            }
        }

        private void ReportProgress(ProgressReporter progressReporter, int stepsCompleted)
        {
            if (progressReporter != null)
            {
                // Progress is clamped to 0..TimeOrCount; for example, with TimeOrCount = 10, a
                // report of 12 becomes 10 and a report of -1 becomes 0.
                progressReporter(this.TimeOrCount, Math.Max(Math.Min(stepsCompleted, this.TimeOrCount), 0));
            }
        }
    }
}
