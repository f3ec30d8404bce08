/*
 * Finds attached and virtual devices, keeps a map from each verified serial number to its position
 * in the filtered device list, and drives one shared active device through connect, disconnect and
 * automatic reconnect. Enumeration goes through the driver wrapper, appends one entry per virtual
 * configuration file and filters by vendor and product ID. Each candidate is then confirmed by its
 * EEPROM or, for virtual serials, accepted directly, before a temporary device uploads its version
 * information. Both connect methods rebuild the mapping first, so devices, serialNumbers and
 * serialDeviceIdx reflect the latest enumeration only after UpdateDeviceMapping has run.
 * Reconnection is driven by the active device's TryReconnect event and targets either the serial
 * pinned by a successful ConnectToDevice or, after ConnectToDefault, the first device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolbeLor.SpectanoEngine.FtdiDriver;
using System.IO;
using SolbeLor.SpectanoEngine.Common;


namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Manages one or many DIRANA devices.
    /// </summary>
    public class DiranaDeviceManager
    {
        #region Constructors and properties

        /// <summary>
        /// Class constructor.
        /// </summary>
        public DiranaDeviceManager()
        {
            // The product ID table is a public static field that outside code can overwrite, so
            // construction stops with an ArgumentException if it has been set to null.
            CheckValidProductIdentifiers();
            // Both handlers are attached here and never detached in this class, so the active
            // device keeps calling back into this manager.
            activeDevice = DiranaDevice.Instance();
            activeDevice.TryReconnect += OnTryReconnect;
            activeDevice.StatusPollingError += OnStatusPollingError;

            // The collections start empty; NumberOfDIRANAs and SerialNumbers report nothing until
            // UpdateDeviceMapping has filled them.
            serialNumbers = new List<string>();
            devices = new List<DeviceInfo>();
            serialDeviceIdx = new Dictionary<string, int>();
        }

        /// <summary>
        /// Raised by the active device for a reconnect attempt; it does nothing unless auto
        /// reconnect is enabled, and a connect attempt that fails simply falls through without
        /// logging or retrying from this method.
        /// </summary>
        private void OnTryReconnect()
        {
            if (autoReconnect)
            {
                // Rebuilding the mapping also disconnects the active device, and a driver
                // enumeration failure turns autoReconnect off, so later events are then ignored.
                if (UpdateDeviceMapping())
                {
                    if (reconnectOnlyToSerialNumber)
                    {
                        // The pinned serial may be absent from the fresh mapping, for example when
                        // that device was unplugged; then no connection is tried.
                        if (serialDeviceIdx.ContainsKey(connectedSerialNumber))
                        {
                            // The stored value is an index into the filtered devices list, and the
                            // driver serial at that index is what Connect needs; for real devices
                            // the mapped key comes from uploaded version information instead.
                            int idx = (int)serialDeviceIdx[connectedSerialNumber];
                            if (activeDevice.Connect(devices[idx].SerialNumber, true))
                            {
                                EngineLogging.WriteInformation("Device Manager - (Re)connected to SPECTANO device: " + connectedSerialNumber);
                                return;
                            }
                        }
                    }
                    else
                    {
                        List<int> indices = new List<int>(serialDeviceIdx.Values);
                        List<string> serials = new List<string>(serialDeviceIdx.Keys);
                        // Same rule as ConnectToDefault: a non-empty mapping allows a connect to
                        // the first entry of the filtered devices list.
                        if ((indices.Count > 0) && (activeDevice.Connect(devices[0].SerialNumber, true)))
                        {
                            EngineLogging.WriteInformation("Device Manager - (Re)connected to default SPECTANO device.");
                            return;
                        }
                    }
                }
                else
                {
                    // A false result means the driver could not enumerate devices; DeviceDeadlock
                    // listeners are told instead of a reconnect being tried.
                    OnDeviceDeadlock();
                }
            }


        }

        private void OnStatusPollingError()
        {
            // A polling failure only restarts the active device's polling worker, leaving the
            // mapping and the connection state here untouched.
            activeDevice.StartStatusPollingWorker();
        }

        public string ConnectedSerialNumber
        {
            get
            {
                return connectedSerialNumber;
            }
        }
        /// <summary>
        /// Pass-through to the active device; the manager stores no copy of this value or of
        /// TryReconnectTimer.
        /// </summary>
        public int StatusPollingTimer
        {
            get
            {
                return activeDevice.StatusPollingTimer;
            }
            set
            {
                activeDevice.StatusPollingTimer = value;
            }
        }

        public int TryReconnectTimer
        {
            get
            {
                return activeDevice.TryReconnectTimer;
            }
            set
            {
                activeDevice.TryReconnectTimer = value;
            }
        }
        public bool AutoReconnect
        {
            get
            {
                return autoReconnect;
            }
            set
            {
                autoReconnect = value;
            }
        }

        /// <summary>
        /// The shared device used by every connect and reconnect call; the temporary devices
        /// created while mapping are never exposed.
        /// </summary>
        public IDiranaDevice ActiveDevice
        {
            get { return activeDevice; }
        }

        /// <summary>
        /// Holds the filtered list from the last enumeration, including entries whose EEPROM check
        /// or version upload failed; the indexes stored in serialDeviceIdx point into it.
        /// </summary>
        public List<DeviceInfo> Devices
        {
            get { return devices; }
        }

        public string[] SerialNumbers
        {
            get
            {
                // Returns a fresh copy of the mapped keys, so changing the array does not change
                // the mapping.
                string[] sn = new string[serialDeviceIdx.Count];
                serialDeviceIdx.Keys.CopyTo(sn, 0);
                return sn;
            }
        }

        /// <summary>
        /// Returns the number of all connected devices.
        /// </summary>
        public int NumberOfDevices
        {
            get
            {
                // Counts filtered enumeration entries, which can exceed NumberOfDIRANAs when some
                // entries were not verified.
                if (devices == null)
                {
                    return 0;
                }
                else
                {
                    return devices.Count;
                }
            }
        }
        /// <summary>
        /// Returns the number of counted DIRANA devices (Spectano).
        /// </summary>
        public int NumberOfDIRANAs
        {
            get
            {
                return serialDeviceIdx.Count;
            }
        }

        #endregion Constructors and properties

        #region static public methods

        /// <summary>
        /// Queries all connected devices.
        /// </summary>
        public static List<DeviceInfo> EnumerateDevices()
        {
            // Static query that leaves the manager's state untouched; it applies the same vendor
            // and product filter as UpdateDeviceMapping but makes no EEPROM check or connection.
            List<DeviceInfo> devices = new List<DeviceInfo>();
            // When the driver call fails, the list is returned without the filter step.
            if (GetDeviceInfos(ref devices, NumberOfVirtualDevices))
            {
                if ((devices != null) && (devices.Count > 0))
                {
                    //Filter the list:
                    devices = devices.Where(d => DeviceIdDirana.Contains(d.ToProductID()) && d.ToVendorID() == VendorIdOmicron).ToList();
                }
            }
            return devices;
        }
        #endregion static public methods

        /// <summary>
        /// Update the device mapping so that the serial number is mapped correctly to the connected device.
        /// </summary>
        public bool UpdateDeviceMapping()
        {
            // Each call disconnects the active device before enumerating and does not reconnect
            // it, so callers must connect again afterwards.
            EngineLogging.WriteInformation("Device Manager - Updating device mapping.");
            
            Disconnect();

            // Old entries are dropped before enumeration, so a driver failure leaves empty maps
            // rather than stale indexes.
            serialDeviceIdx.Clear();
            serialNumbers.Clear();

            // This is the only false result; an empty device list still reaches
            // OnDeviceMappingUpdated and returns true.
            if (!GetDeviceInfos(ref devices))
            {
                EngineLogging.WriteError("Device Manager - Error getting device information from FTDI driver (none BUG from FTDI -> driver is blocked!)");
                autoReconnect = false;
                return false;
            }
            // Any product ID in DeviceIdDirana passes, e.g. product 0x0008 with vendor 0x156D is
            // kept, while an entry with another vendor is dropped.
            if ((devices != null) && (devices.Count > 0))
            {
                //Filter the list:
                devices = devices.Where(d => DeviceIdDirana.Contains(d.ToProductID()) && d.ToVendorID() == VendorIdOmicron).ToList();


                List<string> eepromStrings = new List<string>();
                for (int i = 0; i < devices.Count; i++)
                {
                    // Virtual serials skip the EEPROM read; real devices are accepted only when
                    // the EEPROM's own vendor and product IDs match as well.
                    eepromStrings.Clear();
                    bool isDIRANA = false;
                    if (VirtualDiranaDevice.IsVirtualDeviceSerialNumber(devices[i].SerialNumber))
                    {
                        isDIRANA = true;
                    }
                    else
                    {
                        // ReadEEPROMData throws when it cannot open the device, and this call lies
                        // outside the try block, so that exception leaves UpdateDeviceMapping.
                        FT_PROGRAM_DATA ft_data = ReadEEPROMData(devices[i].SerialNumber, ref eepromStrings);
                        isDIRANA = (ft_data.VendorID == VendorIdOmicron) && (DeviceIdDirana.Contains(ft_data.ProductID));
                    }

                    if (isDIRANA)
                    {
                        // A separate device object probes each candidate, so the active device is
                        // not used for probing.
                        IDiranaDeviceInternal diranaDevice = CreateDevice(i);

                        if (diranaDevice.Connect(devices[i].SerialNumber, false))
                        {
                            try
                            {
                                // Only devices that answer the version upload get a mapping entry;
                                // a false result skips the device without a log entry.
                                if (diranaDevice.UploadVersionInformation())
                                {
                                    #region patch for the virtual device serial number (uploaded serial number is different regarding NumberOfVirtualDevices), to simplify the SpecREM settings
                                    string patchDeviceSerialNumber = diranaDevice.VersionInformation.DIRANA.SerialNumberString;
                                    // For virtual devices the enumeration serial becomes the key
                                    // instead of the uploaded one, so the key matches the serial
                                    // built from the virtual index.
                                    if (VirtualDiranaDevice.IsVirtualDeviceSerialNumber(devices[i].SerialNumber))
                                    {
                                        patchDeviceSerialNumber = devices[i].SerialNumber;
                                    }
                                    #endregion

                                    serialNumbers.Add(patchDeviceSerialNumber);
                                    // A duplicate key makes Dictionary.Add throw; the catch below
                                    // logs it as an error and the first index stays mapped.
                                    serialDeviceIdx.Add(patchDeviceSerialNumber, i);
                                    EngineLogging.WriteInformation("Device Manager - SPECTANO device with serial added: " + diranaDevice.VersionInformation.DIRANA.SerialNumberString);
                                }
                            }
                            catch (Exception)
                            {
                                EngineLogging.WriteError("Device Manager - Error getting serial number of connected DIRANA device " + i.ToString());
                            }
                        }
                        else
                        {
                            EngineLogging.WriteWarning("Device Manager - Error connection to device " + i.ToString());
                        }
                        // The probe device is closed with polling stopped whether or not connect
                        // or upload succeeded.
                        diranaDevice.Disconnect(true);
                    }
                }
            }
            OnDeviceMappingUpdated();
            return true;
        }

        /// <summary>
        /// Connects to the device (of a list of devices) by the given serial number.
        /// </summary>
        /// <param name="serial">The devices serial number that should be used to connect to it on auto-reconnect.</param>
        /// <param name="autoReconnect">If true, the device will try to reconnect automatically if the connection to the given serial number device is lost.</param>
        /// <returns>True on successfully connect to the device with the given serial number.</returns>
        public bool ConnectToDevice(string serial, bool autoReconnect)
        {
            // An enumeration failure is reported as a DiranaEngineException with FTDI_Driver
            // rather than a false result, and the mapping is then empty.
            if (!UpdateDeviceMapping())
            {
                autoReconnect = false; // do not cause a deadlock on driver interruption, try resume on next manual try only
                throw new DiranaEngineException(EngineError.FTDI_Driver); // indicate driver interruption
            }
            // UpdateDeviceMapping has already disconnected; this call makes sure the active device
            // is idle before the new attempt.
            Disconnect();

            // The flag is applied before the attempt, so with autoReconnect true a failed connect
            // still leaves later TryReconnect events active.
            AutoReconnect = autoReconnect;
            if (serialDeviceIdx.ContainsKey(serial))
            {
                int idx = Convert.ToInt32(serialDeviceIdx[serial]);
                if (activeDevice.Connect(devices[idx].SerialNumber, true))
                {
                    EngineLogging.WriteInformation("Device Manager - Connected to device with serial number: " + serial);
                    // Pins later reconnects to this serial; ConnectToDefault clears the pin again.
                    reconnectOnlyToSerialNumber = true;
                    connectedSerialNumber = serial;
                    return true;
                }
            }
            else
            {
                // Polling starts only when the serial is unknown; a known serial whose connect
                // fails goes straight to the warning.
                activeDevice.StartStatusPollingWorker(); //enable auto detection of os-status when not connectable
            }

            EngineLogging.WriteWarning("Device Manager - Failed to connect to device with serial number: " + serial);
            return false;
        }

        /// <summary>
        /// Connects to the first found device.
        /// </summary>
        /// <param name="autoReconnect">If true, the device will try to reconnect automatically to the first found (default) device.</param>
        /// <returns>True on successfully connect to the first found (default) device.</returns>
        public bool ConnectToDefault(bool autoReconnect)
        {
            if (!UpdateDeviceMapping())
            {
                autoReconnect = false; // do not cause a deadlock on driver interruption, try resume on next manual try only
                throw new DiranaEngineException(EngineError.FTDI_Driver); // indicate driver interruption
            }
            Disconnect();

            // Cleared before the attempt, so reconnects target the first device even when this
            // connect fails.
            reconnectOnlyToSerialNumber = false;

            AutoReconnect = autoReconnect;

            List<int> indices = new List<int>(serialDeviceIdx.Values);
            List<string> serials = new List<string>(serialDeviceIdx.Keys);
            // The connection goes to the first filtered device while the stored serial is the
            // first key of the mapping; with one verified device at index 0, both refer to it.
            if ((indices.Count > 0) && (activeDevice.Connect(devices[0].SerialNumber, true)))
            {
                connectedSerialNumber = serials[0];
                EngineLogging.WriteInformation("Device Manager - Connected to default device.");
                return true;
            }
            else
            {
                activeDevice.StartStatusPollingWorker(); //enable auto detection of os-status when not connectable
            }
            EngineLogging.WriteWarning("Device Manager - Failed to connect to default device.");
            return false;
        }

        /// <summary>
        /// Disconnect automatic reconnecting procedure and disconnect from the active device, if any.
        /// </summary>
        /// <param name="stopPolling">Optionally also stops the status polling.</param>
        public void Disconnect(bool stopPolling = false)
        {
            // The mapping and the autoReconnect flag are left unchanged by this call.
            activeDevice.Disconnect(stopPolling);
        }




        #region Virtual DIRANA device

        /// <summary>
        /// Static, so subscribers get notifications from virtual devices without a manager
        /// instance; the static constructor routes VirtualDiranaDevice's event into it.
        /// </summary>
        public static event EventHandler<VirtualDeviceNotifyEventArgs> VirtualDeviceNotify;

        public static string VirtualDiranaDevicePath
        {
            get { return VirtualDiranaDevice.VirtualDiranaDevicePath; }
            set { VirtualDiranaDevice.VirtualDiranaDevicePath = value; }
        }

        #endregion Virtual DIRANA device

        protected void CheckValidProductIdentifiers()
        {
            if (DeviceIdDirana == null)
            {
                throw new System.ArgumentException("Device ID's need to be initialized correctly in the static constructor!");
            }
        }

        static void VirtualDiranaDevice_VirtualDeviceNotify(object sender, VirtualDeviceNotifyEventArgs e)
        {
            if (VirtualDeviceNotify != null)
            {
                VirtualDeviceNotify(sender, e);
            } // if
        }

        /// <summary>
        /// Builds a driver-style entry so a virtual device passes the same vendor and product
        /// filter as hardware; its product ID comes from the first entry of DeviceIdDirana.
        /// </summary>
        static DeviceInfo CreateDeviceInfoForVirtualDevice(int virtualDeviceIndex)
        {
            ushort idFirst = DeviceIdDirana.FirstOrDefault();
            DeviceInfo di = new DeviceInfo()
            {
                SerialNumber = VirtualDiranaDevice.GetVirtualDeviceSerialNumber(virtualDeviceIndex),
                Type = DeviceType.Device_8UART,
                Id = CreateVirtualDeviceId(idFirst),
                LocId = 0x2154,
                Description = String.Format("Virtual Dirana #{0}", virtualDeviceIndex)
            };
            return di;
        }

        /// <summary>
        /// The result carries 0x156D in the upper 16 bits and the product ID in the lower 16, e.g.
        /// 0x0008 gives 0x156D0008; any product ID not listed gives 0.
        /// </summary>
        static uint CreateVirtualDeviceId(ushort productId)
        {
            if (productId == 0x0005)
            {
                return 0x156D0005;
            }
            else if (productId == 0x0008)
            {
                return 0x156D0008;
            }
            else if (productId == 0x0011)
            {
                return 0x156D0011;
            }
            return 0;
        }

        /// <summary>
        /// Virtual entries are appended after the driver's entries, so real devices come first and
        /// devices[0] is a real device whenever one passes the filter.
        /// </summary>
        static bool GetDeviceInfos(ref List<DeviceInfo> devices, int numberOfVirtualDevices)
        {
            if (!OMFTD2XXDriver.GetDeviceInfos(ref devices))
            {
                EngineLogging.WriteError("Device Manager - Error getting device information from FTDI driver (known BUG from FTDI -> driver is blocked!)");
                return false;
            }
            // A null list from the driver is replaced so virtual devices can still be added.
            if (devices == null)
            {
                devices = new List<DeviceInfo>();
            }
            for (int i = 0; i < numberOfVirtualDevices; ++i)
            {
                devices.Add(CreateDeviceInfoForVirtualDevice(i));
            }
            return true;
        }

		#region FTDI device layer wrapper methods
		private IDiranaDeviceInternal CreateDevice(int index)
        {
            return new DiranaDevice();
        }

        private IDiranaDeviceInternal CreateDevice()
        {
            return new DiranaDevice();
        }

        /// <summary>
        /// This instance overload adds one side effect to the static one: automatic reconnection is
        /// disabled when the driver call fails.
        /// </summary>
        private bool GetDeviceInfos(ref List<DeviceInfo> devices)
        {
            if (!GetDeviceInfos(ref devices, NumberOfVirtualDevices))
            {
                EngineLogging.WriteError("Device Manager - Error getting device information from FTDI driver (known BUG from FTDI -> driver is blocked!)");
                //Automatic reconnection doesn't make sence anymore (e.g. permanent state disconnect), disable it.
                autoReconnect = false;
                return false;
            }
            return true;
        }

		#endregion
		/// <summary>
		/// Fires after every successful rebuild, even when no device was found.
		/// </summary>
		void OnDeviceMappingUpdated()
        {
            if (DeviceMappingUpdated != null)
                DeviceMappingUpdated();
        }
        void OnDeviceDeadlock()
        {
            if (DeviceDeadlock != null)
                DeviceDeadlock();
        }
        /// <summary>
        /// Opens its own device object on the given serial, reads the EEPROM program data and
        /// appends its four strings as manufacturer, manufacturer ID, description and serial
        /// number, then closes it again.
        /// </summary>
        FT_PROGRAM_DATA ReadEEPROMData(string serial, ref List<string> eepromStrings)
        {
            IDiranaDeviceInternal dev = CreateDevice();
            if (dev.Connect(serial, false))
            {
                String Manufacturer = "";
                String ManufacturerID = "";
                String Description = "";
                String SerialNumber = "";
                FT_PROGRAM_DATA ft_Data = null;

                ft_Data = OMFTD2XXDriver.ReadEEPROM(dev.Handle, ref Manufacturer, ref ManufacturerID, ref Description, ref SerialNumber);
                EngineLogging.WriteInformation("EEPROM Information :" + Manufacturer + " | " + ManufacturerID + " | " + Description.ToSpectano() + " | " + SerialNumber);

                eepromStrings.Add(Manufacturer);
                eepromStrings.Add(ManufacturerID);
                eepromStrings.Add(Description);
                eepromStrings.Add(SerialNumber);
                dev.Disconnect(true);
                return ft_Data;
            }
            else
            {
                throw new Exception("ReadEEPROMData: Could not connect to device.");
            }
        }
        public static readonly ushort VendorIdOmicron = 0x156D;
        public static ushort[] DeviceIdDirana = null;

		
		public event DeviceMappingUpdated DeviceMappingUpdated;

        
        public event DeviceDeadlock DeviceDeadlock;



        private IDiranaDeviceInternal activeDevice;
        
        private List<DeviceInfo> devices;
 
        private List<String> serialNumbers;
   
        /// <summary>
        /// Maps each verified serial number to its index in devices; UpdateDeviceMapping rebuilds
        /// it from scratch.
        /// </summary>
        private Dictionary<String, int> serialDeviceIdx;
     
        /// <summary>
        /// Enabled by default, so OnTryReconnect acts even before a connect method has set it.
        /// </summary>
        private bool autoReconnect = true; // active by default
        private string connectedSerialNumber = "";
        private bool reconnectOnlyToSerialNumber;
        
        /// <summary>
        /// Runs before any member of the class is used, so DeviceIdDirana is set before the
        /// instance constructor's null check and virtual notifications are forwarded from the
        /// start.
        /// </summary>
        static DiranaDeviceManager()
        {
            DeviceIdDirana = new ushort[] { 0x0005, 0x0008, 0x000C }; // Spectano (EngSim), Spectano (EngSim version 2, dropped for SpeCam), Fibra (nEngSim, aka SpeCam)
            VirtualDiranaDevice.VirtualDeviceNotify += VirtualDiranaDevice_VirtualDeviceNotify;
        }

        public static int NumberOfVirtualDevices
        {
            get
            {
                try
                {
                    // Counts files matching Virtual*.ddconf in the configured folder on every
                    // access; a missing or invalid path makes GetFiles throw and the count is then
                    // 0.
                    return Directory.GetFiles(VirtualDiranaDevicePath, "Virtual*.ddconf").Length;
                }
                catch
                {
                    return 0;
                }
            }
        }
    }
}
