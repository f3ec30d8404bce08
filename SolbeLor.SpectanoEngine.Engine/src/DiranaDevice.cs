/*
 * Keeps local copies of the device's status, configuration, calibration, versions, logging blocks
 * and results, and moves them to and from the device. Each upload or download method first checks
 * IsVirtualDevice: the simulated side copies objects directly, the real side sends messages
 * through ProcessMessage. ProcessMessage runs each exchange under one lock, retries it, and picks
 * the answer class in CreateResponse. Commands go through SendCommand, which expects a status
 * answer and refreshes DeviceStatus from it. Requests go through Request<T>, which uses the long
 * timeout and a type check. Connect must come first, and the two workers share LockObject,
 * StatusToReport and results with this class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using SolbeLor.SpectanoEngine.Engine.Messages;
using SolbeLor.SpectanoEngine.Engine.Messages.New;
using SolbeLor.SpectanoEngine.Engine.Messages.Old;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// The measuring device. A "VirtualDirana…" serial is served by the simulated
    /// <see cref="VirtualDiranaDevice"/>; any other serial is driven over the USB driver with framed,
    /// CRC-checked messages. A status-polling worker keeps <see cref="Status"/> and the online state
    /// current and uploads results when the device flags them.
    /// </summary>
    internal class DiranaDevice : IDiranaDeviceInternal, IDisposable
    {
        /// <summary>
        /// Created lazily by Instance() and kept from then on; the public and transport
        /// constructors make separate devices that are not this one.
        /// </summary>
        private static DiranaDevice instance;

        /// <summary>
        /// One simulated device per device file, shared by every device connected to it (a probe
        /// and the active device): two instances of one file would reload each other's saved state.
        /// </summary>
        private static readonly Dictionary<string, VirtualDiranaDevice> virtualDevices = new Dictionary<string, VirtualDiranaDevice>();

        /// <summary>
        /// Its IsBusy state decides whether the Status getter reads the status itself and whether
        /// StartStatusPollingWorker starts a run.
        /// </summary>
        private readonly StatusPollingBackgroundWorker statusPollingWorker;
        private readonly UploadResultsBackgroundWorker uploadResultsWorker;
        /// <summary>
        /// Serializes whole request/answer exchanges, retries included, so frames from two threads
        /// cannot interleave on the transport; LockObject is a separate lock for the queue and
        /// results.
        /// </summary>
        private readonly object communicationLock = new object();
        /// <summary>
        /// Null until Connect or the transport constructor sets it, and replaced on every Connect;
        /// IsConnected, Handle, CyclePort and ProcessMessage all treat null as "no transport".
        /// </summary>
        private IDeviceCommand command;
        /// <summary>
        /// Never reassigned: loads refill this one object through SetResults under LockObject, so
        /// Results hands out the same instance every time.
        /// </summary>
        private MeasurementResults results = new MeasurementResults();
        private bool isOnline;

        /// <summary>
        /// Every data object starts empty so the getters never return null before the first upload.
        /// The logging arrays start empty, so an append-mode logging upload starts from no blocks.
        /// </summary>
        public DiranaDevice()
        {
            statusPollingWorker = new StatusPollingBackgroundWorker(this);
            uploadResultsWorker = new UploadResultsBackgroundWorker(this);
            DeviceStatus = new Status();
            VersionInformation = new VersionInformation();
            IOConfiguration = new IOConfiguration();
            MeasurementSettings = new MeasurementSettings();
            MeasurementTimeInformation = new MeasurementTimeInformation();
            Calibration = new Calibration();
            MainCalibration = new MainCalibrationData();
            PdcCalibration = new PdcCalibrationData();
            TestData = new TestData();
            DiagnosticData = new DiagnosticData();
            LoggingData_FDS = new LoggingData[0];
            LoggingData_Pol = new LoggingData[0];
            LoggingData_Depol = new LoggingData[0];
            StatusPollingTimer = 500;
            TryReconnectTimer = 2000;
        }

        /// <summary>
        /// A device on the given transport, already connected.
        /// </summary>
        internal DiranaDevice(IDeviceCommand command)
            : this()
        {
            // No Connect runs here, so no polling starts, and VirtualDiranaDevice stays null:
            // IsVirtualDevice is false and every method takes the message path, whatever the
            // transport is.
            this.command = command;
        }

        /// <summary>
        /// The device the manager drives.
        /// </summary>
        public static DiranaDevice Instance()
        {
            if (instance == null)
            {
                instance = new DiranaDevice();
            }
            return instance;
        }

        #region Events

        /// <summary>
        /// The events fire from the On… methods below, on the thread that calls those methods.
        /// </summary>
        public event OnlineStateChanged OnlineStateChanged;
        public event ResultsLoaded ResultsLoaded;
        public event StatusChanged StatusChanged;
        public event TryReconnect TryReconnect;
        public event StatusPollingError StatusPollingError;

        internal void OnOnlineStateChanged()
        {
            OnlineStateChanged?.Invoke(IsOnline);
        }

        /// <summary>
        /// Reports every status the polling worker queued, oldest first.
        /// </summary>
        internal void OnStatusChanged()
        {
            // Each status is dequeued under LockObject and reported outside it, so a slow handler
            // does not hold the lock the queue is filled under. Statuses queued while a handler
            // runs are still reported in this call, which returns only once the queue is empty.
            while (true)
            {
                Status status;
                lock (LockObject)
                {
                    if (StatusToReport.Count == 0)
                    {
                        return;
                    }
                    status = StatusToReport.Dequeue();
                }
                StatusChanged?.Invoke(status);
            }
        }

        internal void OnTryReconnect()
        {
            TryReconnect?.Invoke();
        }

        internal void OnStatusPollingError()
        {
            StatusPollingError?.Invoke();
        }

        internal void OnResultsLoaded(bool complete)
        {
            // Handlers get the shared Results object itself; the complete flag comes from the
            // caller.
            ResultsLoaded?.Invoke(Results, complete);
        }

        #endregion

        #region State used by the workers

        /// <summary>
        /// Guards StatusToReport and results; the transport uses communicationLock instead.
        /// </summary>
        internal object LockObject { get; } = new object();

        internal Queue<Status> StatusToReport { get; } = new Queue<Status>();

        /// <summary>
        /// The raw stored status, with no refresh; the public Status getter may request a new one
        /// first.
        /// </summary>
        internal Status DeviceStatus { get; private set; }

        internal VirtualDiranaDevice VirtualDiranaDevice { get; private set; }

        /// <summary>
        /// True while <see cref="DeviceStatus"/> may be stale (offline, or no report since).
        /// </summary>
        internal bool IsStatusDirty { get; set; } = true;

        internal bool IsConnected => command != null && command.IsConnected;

        public bool IsOnline
        {
            get { return isOnline; }
            internal set { isOnline = value; }
        }

        internal void SetDirtyFlags()
        {
            IsStatusDirty = true;
        }

        internal void CyclePort()
        {
            command?.CyclePort();
        }

        /// <summary>
        /// Reads configuration and versions from the device after it came online.
        /// </summary>
        internal void SynchronizeUp()
        {
            // Versions are read before configuration. Neither result is checked, and a failed read
            // leaves the previous values in place.
            UploadVersionInformation();
            UploadConfiguration();
        }

        /// <summary>
        /// Starts the upload of the results the device flagged, unless one is still running.
        /// </summary>
        internal void UploadMeasurementResults()
        {
            // A request made while an upload runs is dropped rather than queued.
            if (!uploadResultsWorker.IsBusy)
            {
                uploadResultsWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Takes all results from the device into <see cref="Results"/>; true when all were read.
        /// </summary>
        internal bool LoadMeasurementResults()
        {
            if (IsVirtualDevice)
            {
                // The simulated results are taken over in one step, and this path always reports
                // success.
                MeasurementResults virtualResults = VirtualDiranaDevice.Results;
                lock (LockObject)
                {
                    results.SetResults(virtualResults);
                }
                return true;
            }

            // Blocks are collected into a separate object and swapped into results only at the
            // end. A failed upload therefore leaves the previous results untouched, and readers
            // never see a half-filled set.
            var uploaded = new MeasurementResults();
            ResultType resultType = ResultType.SendFromStart;
            // The first request asks SendFromStart and every later one asks SendNext. Reading
            // stops at the block flagged LastMeasurementResults. If 10000 blocks arrive without
            // that flag, the blocks read so far are still stored and true is returned.
            for (int block = 0; block < 10000; block++)
            {
                var message = ProcessMessage(new RequestResultsMessage(resultType), EngineCommonDefs.Retries, EngineCommonDefs.RxTimeout)
                    as MeasurementResultsMessage;
                // Null covers both no valid answer and an answer of another message type, because
                // of the as-cast; either one discards everything read so far.
                if (message == null)
                {
                    return false;
                }
                uploaded.AppendResultsFromMessage(message);
                if (message.MeasurementStatus == MeasurementStatus.LastMeasurementResults)
                {
                    break;
                }
                resultType = ResultType.SendNext;
            }
            lock (LockObject)
            {
                results.SetResults(uploaded);
            }
            return true;
        }

        #endregion

        #region Message transport

        /// <summary>
        /// Sends a message and reads the answer: a whole frame from the right device with a valid
        /// CRC. Tries <paramref name="retries"/> more times on failure; null when no valid answer came.
        /// </summary>
        internal IMessage ProcessMessage(IMessage message, int retries, int rxTimeout)
        {
            lock (communicationLock)
            {
                // The message is sent retries + 1 times at most: with retries = 2 there are
                // attempts 0, 1 and 2.
                for (int attempt = 0; attempt <= retries; attempt++)
                {
                    // Checked on every attempt: a transport that is missing or disconnected ends
                    // the exchange at once, with no further retries.
                    if (command == null || !command.IsConnected)
                    {
                        EngineLogging.WriteWarning("ProcessMessage: " + new DiranaEngineException(EngineError.NotConnected).ErrorMessage, this);
                        return null;
                    }
                    try
                    {
                        // Purging drops bytes left over from an earlier answer that timed out, so
                        // the frame read next belongs to this request.
                        command.Purge();
                        if (!command.Write(message))
                        {
                            throw new DiranaEngineException(EngineError.Write);
                        }
                        // Only DiranaEngineException counts as a failed attempt. That covers short
                        // reads, a wrong device, a bad length, a bad CRC and an unknown ID from
                        // CreateResponse. Any other exception leaves this method.
                        byte[] frame = ReadFrame(rxTimeout);
                        // The first byte of the frame is the answer's message ID.
                        IMessage response = CreateResponse(message, (char)frame[0]);
                        response.SetMessageData(frame);
                        return response;
                    }
                    catch (DiranaEngineException e)
                    {
                        EngineLogging.WriteWarning($"ProcessMessage '{message.MessageID}' attempt {attempt + 1}: {e.ErrorMessage}", this);
                    }
                }
                // All attempts failed; each failure was logged with its attempt number.
                return null;
            }
        }

        /// <summary>
        /// Reads one frame: the four header bytes, then the rest the length word announces.
        /// </summary>
        private byte[] ReadFrame(int rxTimeout)
        {
            // The header is byte 0, the message ID, byte 1, the device ID, and bytes 2–3, a length
            // word. That word counts 16-bit words for the whole frame, header and CRC included.
            byte[] header = command.Read(4, rxTimeout);
            if (header.Length < 4)
            {
                throw new DiranaEngineException(EngineError.Read);
            }
            if (header[1] != EngineCommonDefs.DiranaDeviceID)
            {
                throw new DiranaEngineException(EngineError.WrongDevice);
            }
            // Example: a length word of 8 gives 16 bytes, so 12 more bytes are read after the
            // 4-byte header.
            int length = EngineHelper.GetUInt16(EngineHelper.GetWord(header, 2)) * 2;
            // Lengths below a simple message's size are rejected before the rest is read.
            if (length < EngineCommonDefs.SimpleMessageLength * 2)
            {
                throw new DiranaEngineException(EngineError.WrongMessageLength);
            }
            byte[] rest = command.Read(length - 4, rxTimeout);
            if (rest.Length < length - 4)
            {
                throw new DiranaEngineException(EngineError.Read);
            }
            byte[] frame = header.Concat(rest).ToArray();
            // The last two bytes hold the CRC, computed over every byte before them.
            ushort crc = EngineHelper.GetUInt16(EngineHelper.GetWord(frame, frame.Length - 2));
            if (crc != EngineHelper.CalculateCRC16(frame, 0, frame.Length - 2))
            {
                throw new DiranaEngineException(EngineError.CRC);
            }
            return frame;
        }

        /// <summary>
        /// The message class of an answer, chosen by the request and the answer's ID.
        /// </summary>
        internal static IMessage CreateResponse(IMessage request, char messageID)
        {
            // The status ID is checked first, because commands are answered with a status. The
            // calibration requests are then mapped by request type instead of by ID. Any other
            // answer to them is parsed as that request's calibration message.
            if (messageID == EngineCommonDefs.StatusInformationID)
                return new StatusInformationMessage();
            if (request is RequestCalibrationDataMessage)
                return new CalibrationMessage();
            if (request is RequestMainCalibrationMessage)
                return new MainCalibrationMessage();
            if (request is RequestPdcCalibrationMessage)
                return new PdcCalibrationMessage();
            switch (messageID)
            {
                case EngineCommonDefs.VersionInformationID:
                    return new VersionInformationMessage();
                case EngineCommonDefs.MeasurementResultsID:
                    return new MeasurementResultsMessage();
                case EngineCommonDefs.MeasurementTimeInfoId:
                    return new MeasurementTimeInformationMessage();
                case EngineCommonDefs.DiagnosticDataID:
                    return new DiagnosticDataMessage();
                case EngineCommonDefs.TestDataID:
                    return new TestDataMessage();
                case EngineCommonDefs.ResponseIOConfigurationID:
                    return new IOConfigurationMessage();
                case EngineCommonDefs.ResponseMeasurementSequenceID:
                    return new MeasurementSequenceMessage();
                case EngineCommonDefs.LoggingInformationId:
                    return new LoggingInfoMessage();
                // An unknown ID throws, and ProcessMessage counts that as a failed attempt and
                // retries.
                default:
                    throw new DiranaEngineException(EngineError.WrongFrame);
            }
        }

        /// <summary>
        /// Sends a command; the device acknowledges it with its status, whose communication error
        /// word is 0 when the command was taken.
        /// </summary>
        private bool SendCommand(IMessage message)
        {
            // The result is false when no valid answer came, when the answer was not a status, or
            // when its communication error word is nonzero. DeviceStatus is overwritten only when
            // the answer's status differs from it.
            var answer = ProcessMessage(message, EngineCommonDefs.Retries, EngineCommonDefs.RxTimeout) as StatusInformationMessage;
            if (answer == null)
            {
                return false;
            }
            if (DeviceStatus.IsDifferentToMessageStatus(answer))
            {
                DeviceStatus.SetStatusFromMessage(answer);
            }
            return answer.CommunicationError == 0;
        }

        /// <summary>
        /// Uses the long receive timeout. It returns null both on no answer and on an answer of
        /// another type than T.
        /// </summary>
        private T Request<T>(IMessage request) where T : class, IMessage
        {
            return ProcessMessage(request, EngineCommonDefs.Retries, EngineCommonDefs.RxTimeoutLong) as T;
        }

        #endregion

        #region IDiranaDeviceInternal

        public int TryReconnectTimer { get; set; }

        public int StatusPollingTimer { get; set; }

        public bool Connect(string serialNumber, bool statusPolling)
        {
            // A simulated serial is mapped to a device index, and the index to a key under the
            // simulated device path. Two serial numbers with the same index therefore share one
            // simulated device.
            if (VirtualDiranaDevice.IsVirtualDeviceSerialNumber(serialNumber))
            {
                int index = VirtualDiranaDevice.GetVirtualDeviceIndex(serialNumber);
                string key = Path.Combine(VirtualDiranaDevice.VirtualDiranaDevicePath, index.ToString());
                lock (virtualDevices)
                {
                    // The lookup and the creation happen under one lock, so concurrent connects to
                    // one file get the same instance.
                    if (!virtualDevices.TryGetValue(key, out var virtualDevice))
                    {
                        virtualDevices[key] = virtualDevice = new VirtualDiranaDevice(index);
                    }
                    // The last disconnect powered it off.
                    virtualDevice.IsPoweredOn = true;
                    VirtualDiranaDevice = virtualDevice;
                }
                command = new VirtualEngineCommand(VirtualDiranaDevice);
            }
            else
            {
                // Clearing this makes IsVirtualDevice false, so every method takes the message
                // path.
                VirtualDiranaDevice = null;
                command = new DiranaEngineCommand(this);
            }

            // On failure the new transport stays in command, so IsConnected reports its state; no
            // polling starts.
            if (!command.Connect(serialNumber))
            {
                EngineLogging.WriteWarning("Connect: could not connect to " + serialNumber, this);
                return false;
            }
            // Marks the status as stale, so the next Status read or poll fetches it from the
            // device.
            SetDirtyFlags();
            if (statusPolling)
            {
                StartStatusPollingWorker();
            }
            return true;
        }

        public bool StartStatusPollingWorker()
        {
            // A worker that was just told to stop polls again once it has completed.
            if (statusPollingWorker.IsBusy && !statusPollingWorker.CancellationPending)
            {
                // False only while a run is active and not cancelled. A busy worker that was told
                // to stop gets a new run queued behind the current one, and the result is true.
                return false;
            }
            statusPollingWorker.RunWorkerAsync();
            return true;
        }

        #endregion

        #region IDiranaDevice

        public LoggingData[] LoggingData_FDS { get; private set; }

        public LoggingData[] LoggingData_Pol { get; private set; }

        public LoggingData[] LoggingData_Depol { get; private set; }

        /// <summary>
        /// IntPtr.Zero when there is no transport yet.
        /// </summary>
        public IntPtr Handle => command?.DeviceHandle ?? IntPtr.Zero;

        public bool IsStatusPollingWorkerBusy => statusPollingWorker.IsBusy;

        public bool IsUploadResultsWorkerBusy => uploadResultsWorker.IsBusy;

        /// <summary>
        /// Taken from the last uploaded version information, so it holds the default until
        /// UploadVersionInformation succeeds.
        /// </summary>
        public int HWVersion => VersionInformation.DIRANA_HW;

        public int DeviceID => EngineCommonDefs.DiranaDeviceID;

        /// <summary>
        /// Only a real device keeps logging data; the simulated one has none.
        /// </summary>
        public bool SupportsLogging => !IsVirtualDevice;

        /// <summary>
        /// Goes through the Status getter, which may send a status request when the status is stale
        /// and no polling runs.
        /// </summary>
        public bool IsMeasurementRunning => Status.Runtime.MeasurementRunning;

        public bool IsVirtualDevice => VirtualDiranaDevice != null;

        public string VirtualDiranaDeviceFullName => VirtualDiranaDevice?.VirtualDiranaDeviceFullName;

        public bool Disconnect(bool stopPolling)
        {
            // Cancelling is only a request and does not wait for the workers. Without stopPolling
            // they keep running against the closed transport, where ProcessMessage logs and
            // returns null.
            if (stopPolling)
            {
                statusPollingWorker.CancelAsync();
                uploadResultsWorker.CancelAsync();
            }
            if (command == null)
            {
                // With no transport there is nothing to close, and that counts as success.
                return true;
            }
            bool disconnected = command.Disconnect();
            // The status is marked stale whether or not the disconnect worked.
            SetDirtyFlags();
            return disconnected;
        }

        public bool Start()
        {
            if (IsVirtualDevice)
            {
                // The simulated device answers with its status, as the device does.
                VirtualDiranaDevice.StartMeasurementSimulation();
                // Copying the simulated status right away matches the real device, whose
                // acknowledgement already carries its status.
                DeviceStatus.SetStatus(VirtualDiranaDevice.Status);
                return true;
            }
            // SendCommand refreshes DeviceStatus from the device's acknowledgement.
            return SendCommand(new SimpleMessage(EngineCommonDefs.StartMeasurementID));
        }

        public bool Stop()
        {
            if (IsVirtualDevice)
            {
                // Unlike Start, the simulated status is not copied here; it reaches DeviceStatus
                // on the next status update.
                VirtualDiranaDevice.StopMeasurementSimulation();
                return true;
            }
            return SendCommand(new SimpleMessage(EngineCommonDefs.AbortMeasurementID));
        }

        public bool Action(Messages.Action type, int data = 0)
        {
            if (IsVirtualDevice)
            {
                VirtualDiranaDevice.ApplyAction(type, data);
                return true;
            }
            return SendCommand(new ActionMessage(type, data));
        }

        /// <summary>
        /// Sends <see cref="IOConfiguration"/> and <see cref="MeasurementSettings"/> to the device.
        /// </summary>
        public bool DownloadConfiguration()
        {
            if (IsVirtualDevice)
            {
                VirtualDiranaDevice.DownloadConfiguration(IOConfiguration, MeasurementSettings);
                return true;
            }
            // The sequence is sent only when the I/O configuration was accepted; a rejected first
            // message stops the download.
            return SendCommand(new IOConfigurationMessage(IOConfiguration))
                && SendCommand(new MeasurementSequenceMessage(MeasurementSettings));
        }

        public bool UploadConfiguration()
        {
            if (IsVirtualDevice)
            {
                IOConfiguration = VirtualDiranaDevice.IOConfiguration;
                MeasurementSettings = VirtualDiranaDevice.MeasurementSettings;
                return true;
            }
            // Both requests are sent even when the first fails, and both answers are checked after
            // that. IOConfiguration is replaced by a new object, while MeasurementSettings is
            // filled in place through CopyTo. Existing references to the settings therefore see
            // the new values.
            var ioConfiguration = Request<IOConfigurationMessage>(new SimpleMessage(EngineCommonDefs.RequestIOConfigurationID));
            var sequence = Request<MeasurementSequenceMessage>(new SimpleMessage(EngineCommonDefs.RequestMeasurementSequenceID));
            if (ioConfiguration == null || sequence == null)
            {
                return false;
            }
            IOConfiguration = ioConfiguration.ToIOConfiguration();
            sequence.CopyTo(MeasurementSettings);
            return true;
        }

        public bool DownloadMainCalibration()
        {
            if (IsVirtualDevice)
            {
                VirtualDiranaDevice.MainCalibration = MainCalibration;
                return true;
            }
            return SendCommand(new MainCalibrationMessage(MainCalibration));
        }

        public bool UploadMainCalibration()
        {
            if (IsVirtualDevice)
            {
                // When the simulated device holds no calibration, the local one is kept.
                MainCalibration = VirtualDiranaDevice.MainCalibration ?? MainCalibration;
                return true;
            }
            var answer = Request<MainCalibrationMessage>(new RequestMainCalibrationMessage());
            if (answer == null)
            {
                return false;
            }
            MainCalibration = answer.CalibrationData;
            return true;
        }

        public bool DownloadPdcCalibration()
        {
            if (IsVirtualDevice)
            {
                VirtualDiranaDevice.PdcCalibration = PdcCalibration;
                return true;
            }
            return SendCommand(new PdcCalibrationMessage(PdcCalibration));
        }

        public bool UploadPdcCalibration()
        {
            if (IsVirtualDevice)
            {
                PdcCalibration = VirtualDiranaDevice.PdcCalibration ?? PdcCalibration;
                return true;
            }
            var answer = Request<PdcCalibrationMessage>(new RequestPdcCalibrationMessage());
            if (answer == null)
            {
                return false;
            }
            PdcCalibration = answer.CalibrationData;
            return true;
        }

        public bool DownloadCalibration()
        {
            if (IsVirtualDevice)
            {
                VirtualDiranaDevice.Calibration = Calibration;
                return true;
            }
            // Enum.GetValues lists the parts in ascending value order, and one message goes out
            // per part. The first rejected part stops the loop, and the parts before it have
            // already been sent.
            foreach (Calibration.DataType type in Enum.GetValues(typeof(Calibration.DataType)))
            {
                if (!SendCommand(new CalibrationMessage(type, GetCalibrationPart(type))))
                {
                    return false;
                }
            }
            return true;
        }

        public bool UploadCalibration()
        {
            if (IsVirtualDevice)
            {
                Calibration = VirtualDiranaDevice.Calibration ?? Calibration;
                return true;
            }
            foreach (Calibration.DataType type in Enum.GetValues(typeof(Calibration.DataType)))
            {
                // A failure midway returns false with the earlier parts already replaced locally.
                var answer = Request<CalibrationMessage>(new RequestCalibrationDataMessage(type));
                if (answer == null)
                {
                    return false;
                }
                // SetCalibrationPart casts the content to the part's type, so content of another
                // type throws an InvalidCastException.
                SetCalibrationPart(type, answer.MessageContent);
            }
            return true;
        }

        public bool DownloadSerialNumber(SerialNumberType type, SerialNumber serialNumber)
        {
            if (IsVirtualDevice)
            {
                // Only the serial string is copied into the simulated version information, which
                // is then saved to the device file.
                SerialNumber target = GetSerialNumber(VirtualDiranaDevice.VersionInformation, type);
                target.SerialNumberString = serialNumber.SerialNumberString;
                VirtualDiranaDevice.Save();
                return true;
            }
            return SendCommand(new SerialNumberMessage(type, serialNumber));
        }

        public bool UploadVersionInformation()
        {
            if (IsVirtualDevice)
            {
                VersionInformation.SetVersionInformation(VirtualDiranaDevice.VersionInformation);
                return true;
            }
            var answer = Request<VersionInformationMessage>(new SimpleMessage(EngineCommonDefs.VersionInformationID));
            if (answer == null)
            {
                return false;
            }
            VersionInformation.SetVersionInformationFromMessage(answer);
            return true;
        }

        public bool UploadTestData()
        {
            if (IsVirtualDevice)
            {
                TestData = VirtualDiranaDevice.TestData ?? TestData;
                return true;
            }
            var answer = Request<TestDataMessage>(new SimpleMessage(EngineCommonDefs.TestDataID));
            if (answer == null)
            {
                return false;
            }
            TestData.SetTestDataFromMessage(answer);
            return true;
        }

        public bool UploadDiagnosticData()
        {
            if (IsVirtualDevice)
            {
                DiagnosticData.SetDiagnosticData(VirtualDiranaDevice.DiagnosticData);
                return true;
            }
            var answer = Request<DiagnosticDataMessage>(new SimpleMessage(EngineCommonDefs.DiagnosticDataID));
            if (answer == null)
            {
                return false;
            }
            DiagnosticData.SetDiagnosticDataFromMessage(answer);
            return true;
        }

        public bool UploadMeasurementTimeInformation()
        {
            if (IsVirtualDevice)
            {
                MeasurementTimeInformation.SetMeasurementTimeInfo(VirtualDiranaDevice.MeasurementTimeInformation);
                return true;
            }
            var answer = Request<MeasurementTimeInformationMessage>(new RequestMeasurementTimeInformationMessage());
            if (answer == null)
            {
                return false;
            }
            MeasurementTimeInformation.SetMeasurementTimeInfoFromMessage(answer);
            return true;
        }

        public bool UploadLoggingInformation()
        {
            return UploadLoggingInformation(false);
        }

        public bool UploadLoggingInformation(bool fromStart)
        {
            // The kinds are read in this order: FDS, polarization, depolarization. The first
            // failure stops the rest, and the kinds before it are already updated.
            return UploadLoggingInformation(LoggingDataType.Fds, fromStart)
                && UploadLoggingInformation(LoggingDataType.Polarization, fromStart)
                && UploadLoggingInformation(LoggingDataType.Depolarization, fromStart);
        }

        public bool UploadLoggingInformation(LoggingDataType type)
        {
            return UploadLoggingInformation(type, false);
        }

        public bool UploadLoggingInformation(LoggingDataType type, bool fromStart)
        {
            return UploadLoggingInformation(type, fromStart, int.MaxValue);
        }

        /// <summary>
        /// Reads logging blocks of one kind until the device has no more or the limit is reached.
        /// From the start the kind's blocks are replaced, otherwise the new blocks are appended.
        /// </summary>
        public bool UploadLoggingInformation(LoggingDataType type, bool fromStart, int maximumNumberOfMessages)
        {
            if (!SupportsLogging)
            {
                // On the simulated device this throws instead of returning false.
                throw new DiranaEngineException(EngineError.LoggingNotSupported);
            }
            // From the start the list begins empty and the first request is SendFromStart.
            // Otherwise it begins with the kind's stored blocks and every request is SendNext.
            var blocks = new List<LoggingData>(fromStart ? new LoggingData[0] : GetLoggingData(type));
            ResultType resultType = fromStart ? ResultType.SendFromStart : ResultType.SendNext;
            for (int i = 0; i < maximumNumberOfMessages; i++)
            {
                var answer = Request<LoggingInfoMessage>(new RequestLoggingInfoMessage(type, resultType));
                if (answer == null)
                {
                    return false;
                }
                var block = new LoggingData();
                block.SetLoggingInfoFromMessage(answer);
                blocks.Add(block);
                // The block whose flag says no more data follows is still kept. With
                // maximumNumberOfMessages = 1, exactly one block is read whatever the flag says.
                if (!answer.LoggingInformationAvailable)
                {
                    break;
                }
                resultType = ResultType.SendNext;
            }
            // Stored only after the loop; a failed request returns false earlier and leaves the
            // stored blocks unchanged.
            SetLoggingData(type, blocks.ToArray());
            return true;
        }

        public bool DownloadFirmware(string fwFilePath)
        {
            return DownloadFirmware(File.OpenRead(fwFilePath));
        }

        /// <summary>
        /// The simulated device takes no firmware.
        /// </summary>
        public bool DownloadFirmware(Stream fwFileStream)
        {
            if (IsVirtualDevice)
            {
                return false;
            }
            // Null from the firmware parser means nothing is sent.
            List<FirmwareMessage> messages = new Firmware(fwFileStream).CreateFirmwareMessages();
            if (messages == null)
            {
                return false;
            }
            // All stops at the first rejected message, and the remaining ones are not sent. An
            // empty list counts as success.
            return messages.All(SendCommand);
        }

        /// <summary>
        /// Writes the device data in the form of a virtual device file.
        /// </summary>
        public void Serialize(XmlTextWriter xmlTextWriter)
        {
            // The same format is read back by Deserialize, which copies the values into this
            // device through CopyTo.
            new XmlSerializer(typeof(DiranaDeviceConfig)).Serialize(xmlTextWriter, new DiranaDeviceConfig(this));
        }

        public void Deserialize(XmlTextReader xmlTextReader)
        {
            var config = (DiranaDeviceConfig)new XmlSerializer(typeof(DiranaDeviceConfig)).Deserialize(xmlTextReader);
            config.CopyTo(this);
        }

        public void Dispose()
        {
            // Stops both workers and closes the transport.
            Disconnect(true);
        }

        #endregion

        #region IDiranaDeviceDataProvider

        public VersionInformation VersionInformation { get; private set; }

        /// <summary>
        /// The last status of the device; read afresh when stale and no polling keeps it current.
        /// </summary>
        public Status Status
        {
            get
            {
                // The getter reads the status itself only when it is stale, a transport is
                // connected and no polling run is active. While polling runs it returns the stored
                // status even if that is stale. A failed read leaves the status stale, so the next
                // read tries again.
                if (IsStatusDirty && IsConnected && !statusPollingWorker.IsBusy)
                {
                    UpdateStatus();
                }
                return DeviceStatus;
            }
        }

        public IOConfiguration IOConfiguration { get; set; }

        public MeasurementSettings MeasurementSettings { get; set; }

        public MeasurementTimeInformation MeasurementTimeInformation { get; private set; }

        public MeasurementResults Results
        {
            get
            {
                lock (LockObject)
                {
                    // Only handing out the reference is locked; callers use the object after the
                    // lock is released.
                    return results;
                }
            }
        }

        public Calibration Calibration { get; set; }

        public MainCalibrationData MainCalibration { get; set; }

        public PdcCalibrationData PdcCalibration { get; set; }

        public TestData TestData { get; private set; }

        public DiagnosticData DiagnosticData { get; private set; }

        #endregion

        #region Helpers

        private void UpdateStatus()
        {
            if (IsVirtualDevice)
            {
                DeviceStatus.SetStatus(VirtualDiranaDevice.Status);
                IsStatusDirty = false;
                return;
            }
            // No answer, or an answer other than a status, leaves the status stale.
            if (ProcessMessage(new RequestStatusMessage(), EngineCommonDefs.Retries, EngineCommonDefs.RxTimeout) is StatusInformationMessage answer)
            {
                DeviceStatus.SetStatusFromMessage(answer);
                IsStatusDirty = false;
            }
        }

        private static SerialNumber GetSerialNumber(VersionInformation version, SerialNumberType type)
        {
            switch (type)
            {
                case SerialNumberType.Main:
                    return version.DIRANA_MainBoard;
                case SerialNumberType.PDC:
                    return version.PDC_PCBoard;
                case SerialNumberType.DSP200:
                    return version.DSP200_PCBoard;
                default:
                    // Any other type, the main device's own serial number included, maps to the
                    // DIRANA entry.
                    return version.DIRANA;
            }
        }

        private LoggingData[] GetLoggingData(LoggingDataType type)
        {
            switch (type)
            {
                case LoggingDataType.Polarization:
                    return LoggingData_Pol;
                case LoggingDataType.Depolarization:
                    return LoggingData_Depol;
                default:
                    // Any type other than polarization or depolarization maps to the FDS blocks;
                    // SetLoggingData uses the same mapping.
                    return LoggingData_FDS;
            }
        }

        private void SetLoggingData(LoggingDataType type, LoggingData[] data)
        {
            switch (type)
            {
                case LoggingDataType.Polarization:
                    LoggingData_Pol = data;
                    break;
                case LoggingDataType.Depolarization:
                    LoggingData_Depol = data;
                    break;
                default:
                    LoggingData_FDS = data;
                    break;
            }
        }

        private ICalibrationData GetCalibrationPart(Calibration.DataType type)
        {
            switch (type)
            {
                case Calibration.DataType.MainInfo:
                    return Calibration.FdsCalibrationInfo;
                case Calibration.DataType.MainOutput:
                    return Calibration.OutputCalibration;
                case Calibration.DataType.MainFdsMeasurementCH1:
                    return Calibration.FdsCalibrationCH1;
                case Calibration.DataType.MainFdsMeasurementCH2:
                    return Calibration.FdsCalibrationCH2;
                case Calibration.DataType.MainInternalMeasurement:
                    return Calibration.InternalMeasurementCalibration;
                case Calibration.DataType.PdcInfo:
                    return Calibration.PdcCalibrationInfo;
                case Calibration.DataType.PdcMeasurementCH1:
                    return Calibration.PdcCalibrationCH1;
                default:
                    // Any type not listed above maps to PDC channel 2, and SetCalibrationPart uses
                    // the same mapping.
                    return Calibration.PdcCalibrationCH2;
            }
        }

        private void SetCalibrationPart(Calibration.DataType type, ICalibrationData data)
        {
            switch (type)
            {
                case Calibration.DataType.MainInfo:
                    Calibration.FdsCalibrationInfo = (CalibrationInfoData)data;
                    break;
                case Calibration.DataType.MainOutput:
                    Calibration.OutputCalibration = (OutputCalibrationData)data;
                    break;
                case Calibration.DataType.MainFdsMeasurementCH1:
                    Calibration.FdsCalibrationCH1 = (FdsCalibrationData)data;
                    break;
                case Calibration.DataType.MainFdsMeasurementCH2:
                    Calibration.FdsCalibrationCH2 = (FdsCalibrationData)data;
                    break;
                case Calibration.DataType.MainInternalMeasurement:
                    Calibration.InternalMeasurementCalibration = (InternalMeasurementCalibrationData)data;
                    break;
                case Calibration.DataType.PdcInfo:
                    Calibration.PdcCalibrationInfo = (CalibrationInfoData)data;
                    break;
                case Calibration.DataType.PdcMeasurementCH1:
                    Calibration.PdcCalibrationCH1 = (PdcCalibrationDataNew)data;
                    break;
                default:
                    Calibration.PdcCalibrationCH2 = (PdcCalibrationDataNew)data;
                    break;
            }
        }

        #endregion
    }
}
