namespace SolbeLor.SpectanoEngine.Engine
{
    using SolbeLor.SpectanoEngine.Engine.Messages;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Action = Messages.Action;

    /// <summary>
    /// Describes a virtual DIRANA device.
    /// <para />
    /// Since there is no use for all communication methods defined in <see cref="IDeviceCommand"/>,
    /// the <see cref="VirtualEngineCommand"/> implements the minimum amount of methods to be a valid DIRANA data provider.
    /// <para />
    /// This class implements a virtual device which is defined in a .ddconf file on the local machines "My Documents" folder.
    /// The implementation does a simple delta check so the viewer recognizes if there are any changes in the files relevant
    /// sections.
    /// <para />
    /// Calling any <see cref="IDeviceCommand"/> method has no effect on the virtual device.
    /// <para />
    /// Use <see cref="VirtualDiranaDevice"/> by calling Load() and Save().
    /// <para />
    /// Simulate a measurement by calling <see cref="StartMeasurementSimulation"/> and use <see cref="StopMeasurementSimulation"/>
    /// respectively.
    /// </summary>
    internal class VirtualDiranaDevice : IDiranaDeviceDataProvider, IPlaybackDataProvider
    {
        #region static

        // Static file watcher which watches for changes in our virtual device folder. It doesn't care about the
        // file extension so one can delete, copy and modify virtual device files.
        private static readonly FileSystemWatcher virtualDeviceWatcher;

        /// <summary>
        /// Occurs when a new virtual device becomes available.
        /// </summary>
        public static event EventHandler<VirtualDeviceNotifyEventArgs> VirtualDeviceNotify;

        /// <summary>
        /// IsVirtualDeviceSerialNumber and GetVirtualDeviceIndex both depend on this prefix.
        /// Changing it also changes which serial numbers are treated as virtual.
        /// </summary>
        public const string VirtualDeviceSerialNumber = "VirtualDirana";
        public const string VirtualDeviceFileExtension = ".ddconf";
        public const int NoVirtualDiranaDeviceIndex = -1;

        private static string virtualDiranaDevicePath;
        public static string VirtualDiranaDevicePath
        {
            get
            {
                return virtualDiranaDevicePath;
            }
            set
            {
                // The backing field is always updated, even when no watcher exists yet. The
                // watcher is only repointed when it has already been created.
                virtualDiranaDevicePath = value;

                if (virtualDeviceWatcher != null)
                {
                    virtualDeviceWatcher.Path = VirtualDiranaDevicePath;
                    Trace.WriteLine(String.Format("VirtualDiranaDevice: Initializing file watcher for path {0}", VirtualDiranaDevicePath));
                }
            }
        }

        /// <summary>
        /// Initializes the global file watcher for virtual device files.
        /// </summary>
        static VirtualDiranaDevice()
        {
            virtualDeviceWatcher = new FileSystemWatcher();

            // set default path to MyDocuments
            virtualDiranaDevicePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            Trace.WriteLine(String.Format("VirtualDiranaDevice: Installing file watcher for path {0}", VirtualDiranaDevicePath));
            virtualDeviceWatcher.Path = VirtualDiranaDevicePath;
            // Only files named like "VirtualDirana007.ddconf" raise events. ToSerialNumber depends
            // on this shape to parse the index.
            virtualDeviceWatcher.Filter = String.Format("VirtualDirana*{0}", VirtualDeviceFileExtension);
            virtualDeviceWatcher.EnableRaisingEvents = true;
            virtualDeviceWatcher.Changed += virtualDeviceWatcher_Changed;
            virtualDeviceWatcher.Renamed += virtualDeviceWatcher_Changed;
            virtualDeviceWatcher.Deleted += virtualDeviceWatcher_Changed;
            virtualDeviceWatcher.Created += virtualDeviceWatcher_Changed;
        }

        /// <summary>
        /// The same handler covers all four watcher events. Changed events are ignored here because
        /// per-instance watchers handle content changes. Renamed and Deleted both report
        /// DeviceRemoveComplete.
        /// </summary>
        private static void virtualDeviceWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created || e.ChangeType == WatcherChangeTypes.Deleted ||
                e.ChangeType == WatcherChangeTypes.Renamed)
            {
                // The event is read once for the null check and again for the call. It is raised
                // on a watcher thread with a null sender.
                if (VirtualDeviceNotify != null)
                    VirtualDeviceNotify(null, new VirtualDeviceNotifyEventArgs(ToSerialNumber(e.Name), e.FullPath,
                        e.ChangeType == WatcherChangeTypes.Created ? EventType.DeviceAdded : EventType.DeviceRemoved));
            }
        }

        /// <summary>
        /// This strips the extension and prefix and parses the rest as an integer, so leading zeros
        /// are dropped. For example, "VirtualDirana007.ddconf" gives "VirtualDirana7". A name whose
        /// remainder is not numeric makes Convert.ToInt32 throw.
        /// </summary>
        private static string ToSerialNumber(string virtualDeviceName)
        {
            virtualDeviceName = virtualDeviceName.Replace(VirtualDeviceFileExtension, "");
            string indexText = virtualDeviceName.Replace(VirtualDeviceSerialNumber, "");
            return string.Format("{0}{1}", VirtualDeviceSerialNumber, Convert.ToInt32(indexText));
        }
        #endregion

        private readonly FileSystemWatcher fileSystemWatcher = new FileSystemWatcher();

        /// <summary>
        /// The name of the virtual device file.
        /// </summary>
        private readonly string fileName;

        /// <summary>
        /// The index of the current FDS point.
        /// </summary>
        private byte fdsPointIndex = 0xFF;
        private MeasurementTimeInformation measurementTimeInformation;

        private bool poweredOn;

        // Playback fields
        private Queue<MeasurementStep> measurementSequence = new Queue<MeasurementStep>();
        private List<Tuple<Action, int>> actions = new List<Tuple<Action, int>>();
        private byte currentMeasurementStage;
        private uint measurementStartTime;
        private uint currentStageStartTime;
        private Task playbackTask;
        private readonly ManualResetEventSlim stopRequested = new ManualResetEventSlim();
        private MeasurementResults results;
        private string fileLockerKey = string.Empty;
        private DateTime savedFileTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDiranaDevice"/> class.
        /// </summary>
        /// <param name="virtualDeviceIndex">The index of the virtual device. This determines where to find the ddconf file.</param>
        /// <param name="poweredOn">
        ///     <c>true</c> to simulate a powered-on device; <c>false</c> to simulate a powered-off one.
        /// </param>
        /// <param name="hardwareVersion">The version of the hardware, e.g. DIRANA=1, MODS=2.</param>
        public VirtualDiranaDevice(int virtualDeviceIndex = 0, bool poweredOn = true, int hardwareVersion = 1)
        {
            // The range matches the three-digit D3 file name format used below.
            if (virtualDeviceIndex > 999 || virtualDeviceIndex < 0)
                throw new ArgumentException($"{nameof(virtualDeviceIndex)} must be >= 0 and <= 999");

            this.VirtualDeviceIndex = virtualDeviceIndex;

            fileName = Path.Combine(VirtualDiranaDevicePath, String.Format("VirtualDirana{0:D3}.ddconf", virtualDeviceIndex));

            // A named "Global\" mutex lets every process that uses the same device file share the
            // lock.
            this.fileLockerKey = "Global\\{" + Path.GetFileName(fileName) + "}";

            this.HardwareVersion = hardwareVersion;
            this.poweredOn = poweredOn;

            // Initialize the internal structure
            Calibration = new Calibration();
            Status = new Status();
            Results = new MeasurementResults();

            DiagnosticData = new DiagnosticData();
            MeasurementTimeInformation = new MeasurementTimeInformation();

            // Check if we have a file already. If not, create one from scratch
            if (File.Exists(fileName))
            {
                // create blank unit/device information and load .ddconf immediately
                VersionInformation = new VersionInformation();
                Load();
            }
            else
            {
                // Since the device config needs to be saved later on, take care of the version information
                // before saving the device config.
                VersionInformation = new VersionInformation($"VD{this.VirtualDeviceIndex:D3}T", HardwareVersion, null, null, null);

                // It is a complete new device, create a new device config
                IOConfiguration = new IOConfiguration();
                MeasurementSettings = new MeasurementSettings();
                Save();
            }

            // This per-instance watcher reloads the configuration when its own file changes. It is
            // subscribed only after the initial Load or Save, so that first write does not trigger
            // a reload.
            fileSystemWatcher.Path = Path.GetDirectoryName(fileName);
            fileSystemWatcher.Filter = Path.GetFileName(fileName);
            fileSystemWatcher.EnableRaisingEvents = true;
            fileSystemWatcher.Changed += OnFileSystemWatcherChanged;
        }

        public string VirtualDiranaDeviceFullName => fileName;

        #region IDataProvider implementation
        /// <summary>
        /// Actions are only recorded in a list. Nothing in the shown code reads them back.
        /// </summary>
        public void ApplyAction(Action type, int data)
        {
            this.actions.Add(new Tuple<Action, int>(type, data));
        }

        /// <summary>
        /// Gets the index of this virtual device.
        /// </summary>
        public int VirtualDeviceIndex { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this device is powered on.
        /// </summary>
        /// <value>
        /// <c>true</c> if this device is powered on; <c>false</c> otherwise.
        /// </value>
        public bool IsPoweredOn
        {
            get { return poweredOn; }
            set
            {
                // If we go from power on to power off, save device config to disk
                if (poweredOn && !value)
                    Save();

                // Save runs before the new state is stored, only on a transition from on to off.
                poweredOn = value;
            }
        }

        public int HardwareVersion { get; private set; }

        public Status Status { get; private set; }

        public VersionInformation VersionInformation { get; set; }

        public Calibration Calibration { get; set; }

        public MainCalibrationData MainCalibration { get; set; }

        public PdcCalibrationData PdcCalibration { get; set; }

        public IOConfiguration IOConfiguration { get; set; }

        public MeasurementSettings MeasurementSettings { get; set; }

        public MeasurementResults Results
        {
            get
            {
                // it's important we set the results available flag to false otherwise the viewer will
                // start chasing the device and won't stop. The PlaybackSequence task checks for results

                Status.Runtime.ResultsAvailable = false;

                // Every read of Results clears ResultsAvailable, so each batch is reported once
                // until playback sets the flag again.
                return results;
            }
            set { results = value; }
        }

        /// <summary>
        /// Gets or sets the reference plot results for simulating a measurement. This could be some
        /// measurement data from a real device.
        /// </summary>
        /// <value>
        /// The reference results.
        /// </value>
        /// <remarks>
        ///     Since we don't want to make <see cref="Results"/> settable, we need to provide another
        ///     channel for the reference plot results.
        /// </remarks>
        /// <seealso cref="SolbeLor.SpectanoEngine.Engine.VirtualDiranaDevice.StartMeasurementSimulation"/>
        public MeasurementResults PlaybackData { get; set; }

        public MeasurementTimeInformation MeasurementTimeInformation
        {
            get
            {
                // A fresh object is built from the live playback fields on every read. The value
                // stored by the setter is never returned.
                return new MeasurementTimeInformation(
                    // always try to presend the DIRANA device time
                    this.CurrentDeviceTime,
                    measurementStartTime,
                    currentMeasurementStage,
                    currentStageStartTime,
                    fdsPointIndex);
            }
            set { measurementTimeInformation = value; }
        }

        public DiagnosticData DiagnosticData { get; set; }

        public TestData TestData { get; set; }

        public bool IsMeasurementRunning
        {
            get { return Status.Runtime.MeasurementRunning; }
        }

        public void DownloadConfiguration(IOConfiguration ioConfiguration)
        {
            this.IOConfiguration = ioConfiguration;

            // Clear the results on every configuration download
            Results.ClearResults();
            Status.Runtime.ResultsAvailable = false;
        }

        public void DownloadConfiguration(MeasurementSettings measurementSettings)
        {
            this.MeasurementSettings = measurementSettings;

            // Clear the results on every configuration download
            Results.ClearResults();
            Status.Runtime.ResultsAvailable = false;
        }

        public void DownloadConfiguration(IOConfiguration ioConfiguration, MeasurementSettings measurementSettings)
        {
            this.IOConfiguration = ioConfiguration;
            this.MeasurementSettings = measurementSettings;

            // Clear the results on every configuration download
            Results.ClearResults();
            Status.Runtime.ResultsAvailable = false;
        }

        public void StartMeasurementSimulation()
        {
            // A second start while a measurement is running is ignored.
            if (IsMeasurementRunning)
                return;

            // Playback settings
            this.measurementStartTime = CurrentDeviceTime;
            this.currentMeasurementStage = 0;
            this.currentStageStartTime = measurementStartTime;
            // The index is reset to 0 here, but each dequeued step overwrites it during playback.
            // Non-FDS steps carry 0xFF.
            this.fdsPointIndex = 0;

            this.stopRequested.Reset();

            this.GenerateMeasurementSequence();

            Status.Runtime.ResultsAvailable = false;
            Status.Runtime.MeasurementAborted = false;
            Status.Runtime.MeasurementRunning = true;

            // The task is created and its continuation attached before Start, so the continuation
            // cannot miss completion. playbackTask is the continuation: the playback has ended
            // when it has.
            var playback = new Task(this.PlaybackSequence);
            playbackTask = playback.ContinueWith((t) => {
                // The continuation waits 3.5 s (cut short by a stop) before clearing
                // MeasurementRunning, which gives readers time to collect the last results. Steps
                // still queued at this point mean the loop exited early, so the run is marked
                // aborted.
                stopRequested.Wait(3500);

                // Was playback aborted prematurely? -> Probably cancelled
                if (this.measurementSequence.Count > 0)
                    Status.Runtime.MeasurementAborted = true;

                // Cleared before the run counts as ended, so a next start keeps its sequence.
                measurementSequence.Clear();
                Status.Runtime.MeasurementRunning = false;
            }, TaskScheduler.Default);
            playback.Start(TaskScheduler.Default);
        }

        public void StopMeasurementSimulation()
        {
            // The request ends the current step's wait and the tail at once; the playback is let
            // end before the stop returns, so a next start does not share the sequence with it.
            stopRequested.Set();
            playbackTask?.Wait();

            Status.Runtime.MeasurementRunning = false;
        }

        public void Save()
        {
            if (String.IsNullOrEmpty(fileName))
                return;

            bool createdNew = false;
            using (Mutex mutex = new Mutex(false, this.fileLockerKey))
            {
                try
                {
                    // The wait times out after 5 s. An abandoned mutex counts as acquired, but the
                    // save in that try block is then skipped.
                    createdNew = mutex.WaitOne(5000, false);
                    if (!createdNew)
                        throw new TimeoutException("Timeout waiting for exclusive write access!");

                    DiranaDeviceConfigFile.SaveDeviceConfiguration(fileName, new DiranaDeviceConfig(this));
                    savedFileTime = File.GetLastWriteTimeUtc(fileName);
                }
                catch (AbandonedMutexException)
                {
                    createdNew = true;
                }
                finally
                {
                    // The mutex is released only when it was actually acquired, because releasing
                    // an unowned mutex throws.
                    if (createdNew)
                        mutex.ReleaseMutex();
                }
            }
        }

        public void Load()
        {
            // At first try to load an existing file
            try
            {
                bool createdNew = false;
                using (Mutex mutex = new Mutex(false, this.fileLockerKey))
                {
                    try
                    {
                        Trace.WriteLine("VirtualDiranaDevice.Load: Loading configuration file " + fileName);

                        // This uses the same 5 s timeout and mutex name as Save, so reads and
                        // writes of the file are serialized across processes.
                        createdNew = mutex.WaitOne(5000, false);
                        if (!createdNew)
                            throw new TimeoutException("Timeout waiting for exclusive read access!");

                        DiranaDeviceConfig deviceConfigFile = DiranaDeviceConfigFile.ReadDeviceConfiguration(fileName);
                        // A TimeoutException thrown above is not an IOException, so it propagates
                        // out of Load.
                        deviceConfigFile.CopyTo(this, false, false);
                    }
                    catch (AbandonedMutexException)
                    {
                        createdNew = true;
                    }
                    finally
                    {
                        if (createdNew)
                            mutex.ReleaseMutex();
                    }
                }
            }
            catch (IOException)
            {
                // silently ignore I/O errors here (probably trying to read the config file while the simulator is writing
                // the new one).
            }
        }

        private void OnFileSystemWatcherChanged(object sender, FileSystemEventArgs e)
        {
            if (e.FullPath == fileName && e.ChangeType == WatcherChangeTypes.Changed)
            {
                // The short delay gives the writer time to finish before the reload. A failed read
                // is swallowed as an IOException. The device's own save is not read back: it may
                // have moved on since (a measurement started).
                Thread.Sleep(500);
                if (File.GetLastWriteTimeUtc(fileName) != savedFileTime)
                    Load();
            }

        }

        public static bool IsVirtualDeviceSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
                return false;

            return serialNumber.StartsWith(VirtualDeviceSerialNumber);
        }

        public static string GetVirtualDeviceSerialNumber(int virtualDeviceIndex)
        {
            // Unlike ToSerialNumber's result, this has no zero padding: index 7 gives
            // "VirtualDirana7".
            return string.Format("{0}{1}", VirtualDeviceSerialNumber, virtualDeviceIndex);
        }

        /// <summary>
        /// A suffix that is not numeric makes int.Parse throw. Names without the prefix return -1.
        /// </summary>
        public static int GetVirtualDeviceIndex(string serialNumber)
        {
            if (IsVirtualDeviceSerialNumber(serialNumber))
                return int.Parse(serialNumber.Substring(VirtualDeviceSerialNumber.Length));

            return VirtualDiranaDevice.NoVirtualDiranaDeviceIndex;
        }

        #endregion

        /// <summary>
        /// Gets a value indicating whether playback is currently running.
        /// </summary>
        /// <value>
        /// <c>true</c> if playback is running; <c>false</c> otherwise.
        /// </value>
        private bool IsPlaybackRunning
        {
            get { return measurementSequence.Count > 0; }
        }

        /// <summary>
        /// Gets the current device time in milliseconds.
        /// </summary>
        /// <value>
        /// The current device time in milliseconds.
        /// </value>
        private uint CurrentDeviceTime
        {
            // This is milliseconds since local midnight, so it wraps back to 0 each day. The
            // maximum is about 86,400,000, which fits in a uint.
            get { return (uint)DateTime.Now.TimeOfDay.TotalMilliseconds; }
        }

        /// <summary>
        /// Generates the measurement sequence.
        /// </summary>
        private void GenerateMeasurementSequence()
        {
            measurementSequence.Clear();

            // ** Frequency sweep
            measurementSequence.Enqueue(new MeasurementStep() { StageIndex = 0x01, LengthInMilliSeconds = 500 });

            bool ch1Active = IOConfiguration.Input1.Activate;
            bool ch2Active = IOConfiguration.Input2.Activate;

            byte FDS_PointIndex = 0;
            // Only points at or above FDS_EndFrequency are played. Each point waits 2000 ms plus
            // 3000/f. For example, 0.1 Hz gives 2000 + 30000 = 32000 ms.
            foreach (var point in MeasurementSettings.MeasurementPoints.Where(p => p.Frequency >= MeasurementSettings.FDS_EndFrequency))
            {
                int FDS_PointLength = 2000 + (int)Math.Round(3000.0 / point.Frequency);

                if (ch1Active)
                {
                    measurementSequence.Enqueue(new MeasurementStep()
                    {
                        StageIndex = 0x02,
                        FdsPointIndex = FDS_PointIndex,
                        LengthInMilliSeconds = FDS_PointLength,
                        Data = this.GetFdsResultPoint(0, point.Frequency)
                    });
                }

                if (ch2Active)
                {
                    measurementSequence.Enqueue(new MeasurementStep()
                    {
                        StageIndex = 0x03,
                        FdsPointIndex = FDS_PointIndex,
                        LengthInMilliSeconds = FDS_PointLength,
                        Data = this.GetFdsResultPoint(1, point.Frequency)
                    });
                }

                // The byte index wraps after 255 points.
                FDS_PointIndex++;
            }

            if (MeasurementSettings.PolarizationTime > 0)
            {
                // Pause
                measurementSequence.Enqueue(new MeasurementStep()
                {
                    StageIndex = 0x04,
                    LengthInMilliSeconds = MeasurementSettings.FDS_PDC_Pause * 200,
                });

                // Polarisation sweep
                for (int PDC_Time = 0; PDC_Time < MeasurementSettings.PolarizationTime; PDC_Time++)
                {
                    // A slot for an inactive channel stays default. PlaybackSequence uses a
                    // bitmask so it only appends active channels.
                    PDCResultPoint[] results = new PDCResultPoint[2];
                    if (ch1Active)
                    {
                        results[0] = GetPdcResultPoint(0, PDC_Time);
                    }

                    if (ch2Active)
                    {
                        results[1] = GetPdcResultPoint(1, PDC_Time);
                    }

                    measurementSequence.Enqueue(new MeasurementStep()
                    {
                        StageIndex = 0x05,
                        LengthInMilliSeconds = 200,
                        Data = results,
                    });
                }
            }

            if (MeasurementSettings.DepolarizationTime > 0)
            {
                // Depolarisation sweep
                for (int PDC_Time = 0; PDC_Time < MeasurementSettings.DepolarizationTime; PDC_Time++)
                {
                    // Depolarisation steps carry no data. They only advance the stage and time
                    // information.
                    measurementSequence.Enqueue(new MeasurementStep()
                    {
                        StageIndex = 0x06,
                        LengthInMilliSeconds = 200,
                    });
                }
            }
        }

        private FDSResultPoint GetFdsResultPoint(byte channel, double frequency)
        {
            switch (channel)
            {
                case 0:
                    if (this.PlaybackData != null)
                    {
                        // Find the closest matching point
                        return this.PlaybackData.FDS_Ch1.OrderBy(p => Math.Abs(p.Frequency - frequency)).FirstOrDefault();
                    }
                    else
                    {
                        return new FDSResultPoint(frequency, 1, 0);
                    }

                case 1:
                    if (this.PlaybackData != null)
                    {
                        // Find the closest matching point
                        return this.PlaybackData.FDS_Ch2.OrderBy(p => Math.Abs(p.Frequency - frequency)).FirstOrDefault();
                    }
                    else
                    {
                        return new FDSResultPoint(frequency, 1, 0);
                    }

                default:
                    return new FDSResultPoint(frequency, 1, 0);
            }
        }

        private PDCResultPoint GetPdcResultPoint(byte channel, int time)
        {
            if (this.PlaybackData != null)
            {
                switch (channel)
                {
                    case 0:
                        // This takes the last recorded point at or before the time. Its Time is
                        // then overwritten with the requested time.
                        var pointCh1 = this.PlaybackData.I_Pol_Ch1.LastOrDefault(p => p.Time <= time);
                        pointCh1.Time = time; // we don't want the time reference so we force it to 'time'
                        return pointCh1;

                    case 1:
                        var pointCh2 = this.PlaybackData.I_Pol_Ch2.LastOrDefault(p => p.Time <= time);
                        pointCh2.Time = time;
                        return pointCh2;

                    default:
                        var defaultPoint = default(PDCResultPoint);
                        defaultPoint.Time = time;
                        return defaultPoint;
                }
            }
            else
            {
                // The synthetic curve is 100 / ln(t). At t = 0 this is 100 / -Infinity, which
                // gives -0. At t = 1 it divides by zero and gives Infinity.
                return new PDCResultPoint(time, 100 / Math.Log(time));
            }
        }

        /// <summary>
        /// Plays back the recorded sequence in this.Results. This process is cancelable.
        /// </summary>
        private void PlaybackSequence()
        {
            // Bit 0 stands for input 1 and bit 1 for input 2. In the loop, i + 1 tests bit 1 for i
            // = 0 and bit 2 for i = 1.
            byte bitMask = 0;
            if (IOConfiguration.Input1.Activate)
                bitMask += 0x01;

            if (IOConfiguration.Input2.Activate)
                bitMask += 0x02;

            // A counter to off-delay setting results.present flag 
            byte PDC_Count = 0;

            // A stop ends the current step's wait at once; that step stays queued (no result).
            while (IsPlaybackRunning && !stopRequested.IsSet)
            {
                var step = measurementSequence.Peek();

                // Update time information

                if (step.StageIndex != currentMeasurementStage)
                {
                    currentStageStartTime = CurrentDeviceTime;
                    currentMeasurementStage = step.StageIndex;
                }

                fdsPointIndex = step.FdsPointIndex;

                if (stopRequested.Wait(step.LengthInMilliSeconds))
                    break;
                measurementSequence.Dequeue();

                if (step.Data != null)
                {
                    switch (currentMeasurementStage)
                    {
                           // Frequency sweep (FDS ch1)
                        case 2:
                            results.AppendResult(0, (FDSResultPoint)step.Data);
                            Status.Runtime.ResultsAvailable = true;
                            break;
                            // Frequency sweep (FDS ch2)
                        case 3:
                            results.AppendResult(1, (FDSResultPoint)step.Data);
                            Status.Runtime.ResultsAvailable = true;
                            break;
                            // Polarisation sweep
                        case 5:
                            var points = (PDCResultPoint[])step.Data;

                            for (byte i = 0; i < 2; i++)
                            {
                                if (((i + 1) & bitMask) > 0)
                                    results.AppendResult(i, points[i]);
                            }

                            PDC_Count++;
                            // Polarisation results are flagged every 10 steps. At 200 ms per step,
                            // that is about every 2 s.
                            if (PDC_Count >= 10)
                            {
                                Status.Runtime.ResultsAvailable = true;
                                PDC_Count = 0;
                            }


                            break;
                    }
                }
            }
        }

        private class MeasurementStep
        {
            public MeasurementStep()
            {
                // 0xFF marks a step that belongs to no FDS point.
                this.FdsPointIndex = 0xFF;
            }

            /// <summary>
            /// Gets or sets index of the stage, e.g 0x01 - Frequency sweep, 0x05 - Polarization
            /// </summary>
            /// <value>
            /// The index of the stage.
            /// </value>
            public byte StageIndex { get; set; }

            /// <summary>
            /// Gets or sets index of the FDS point.
            /// </summary>
            /// <value>
            /// The index of the FDS point.
            /// </value>
            public byte FdsPointIndex { get; set; }

            /// <summary>
            /// Gets or sets the length in milli seconds.
            /// </summary>
            /// <value>
            /// The length in milli seconds.
            /// </value>
            public int LengthInMilliSeconds { get; set; }

            /// <summary>
            /// Gets or sets the step's data. This could be a FDSResultPoint for FDS steps, an array of PDCResultPoints for
            /// PDC steps or null for unspecific steps.
            /// </summary>
            /// <value>
            /// The data.
            /// </value>
            public object Data { get; set; }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override string ToString()
            {
                return $"Stage: {StageIndex}; FDS point index: {FdsPointIndex}, Duration: {LengthInMilliSeconds}ms";
            }
        }
    }
}
