/*
 * Manages the USB-connected measurement device through static members: it reports device arrival
 * and removal, and it keeps and opens one shared SpectanoMeasurementTaskHandler. The static
 * constructor subscribes to LibUsbDotNet's device notifier and to DiranaDeviceManager's
 * virtual-device notices, and turns both into the DeviceAdded and DeviceRemoved events. Each
 * OpenAsync validates its parameters and writes the embedded firmware images under the firmware
 * path. It reuses the shared handler while active or creates a new one, then may wait for the
 * device and update its firmware on a pool thread. ShutDownAsync releases the handler, so the next
 * open creates a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using SolbeLor.MaterialAnalyzer.Engine;
using SolbeLor.MaterialAnalyzer;
using SolbeLor.MaterialAnalyzer.MidLayer.Extensions;
using SolbeLor.MaterialAnalyzer.MidLayer.PreMeasurements;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.FtdiDriver;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Tools.Common;
using SolbeLor.MaterialAnalyzer.PreMeasurements;
using SolbeLor.MaterialAnalyzer.Properties;
using EventType = LibUsbDotNet.DeviceNotify.EventType;

namespace SolbeLor.MaterialAnalyzer
{
    public class SpectanoDevice
    {
        /// <summary>
        /// Kept in a static field so the notifier and its event subscription stay referenced.
        /// </summary>
        private static IDeviceNotifier usbDeviceNotifier;

        public static event EventHandler<DeviceAddedEventArgs> DeviceAdded;

        public static event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

        /// <summary>
        /// The one handler shared by every OpenAsync call; it is replaced only when null or no
        /// longer active, and cleared by ShutDownAsync.
        /// </summary>
        private static SpectanoMeasurementTaskHandler createdMeasurementTaskHandler;

        static SpectanoDevice()
        {
            usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
            usbDeviceNotifier.OnDeviceNotify += DeviceNotifier_OnDeviceNotify;
            DiranaDeviceManager.VirtualDeviceNotify += DiranaDeviceManager_VirtualDeviceNotify;
        }

        /// <summary>
        /// The value is stored in DiranaDeviceManager, not in this class.
        /// </summary>
        public static string VirtualDevicePath
        {
            set { DiranaDeviceManager.VirtualDiranaDevicePath = value; }
            get { return DiranaDeviceManager.VirtualDiranaDevicePath; }
        }

        /// <summary>
        /// Passes false to the handler's ShutDownAsync and clears the field even when there was no
        /// handler, so the next OpenAsync builds a new one.
        /// </summary>
        public static async Task ShutDownAsync()
        {
            if (createdMeasurementTaskHandler != null)
            {
                await createdMeasurementTaskHandler.ShutDownAsync(false).ConfigureAwait(false);
            }
            createdMeasurementTaskHandler = null;
        }

        /// <summary>
        /// Picks the first enumerated device; with program false or no device attached it only
        /// prepares the handler and never waits for a connection, though the progress callback
        /// still gets 0 and 100.
        /// </summary>
        public static async Task<SpectanoMeasurementTaskHandler> OpenAsync(
            string firmwarePath, 
            bool program = false, 
            Action<uint> progressCallback = null, 
            bool ignoreQualityChecksNotPassedState = false)
        {
            // An empty serial number skips the serial check, leaving only the firmware-path check
            // for an already active handler.
            CheckOpenParameters(String.Empty, firmwarePath);

            // The firmware files are written before the handler is created or programmed, so the
            // paths exist when ConnectToDevice uses them.
            PersistFirmwareToFilesystem(firmwarePath);

            if (progressCallback != null)
            {
                progressCallback(0);
            }

            var devices = ConnectedDevices;
            string deviceSerialNumber = null;
            if (devices.Count > 0)
            {
                // A null serial number means no device was found and is handed to the new handler
                // as is.
                deviceSerialNumber = devices.FirstOrDefault().Key; // use first found device
            }

            // An active handler is reused unchanged, so ignoreQualityChecksNotPassedState only
            // takes effect when a new handler is created.
            if (createdMeasurementTaskHandler == null || !createdMeasurementTaskHandler.IsActive)
            {
                createdMeasurementTaskHandler = new SpectanoMeasurementTaskHandler(deviceSerialNumber, ignoreQualityChecksNotPassedState);
            }

            if (program && !String.IsNullOrEmpty(deviceSerialNumber))
            {
                // Waiting for the connection blocks with Thread.Sleep, so it runs on a pool
                // thread; exceptions surface through the awaited task.
                await Task.Run(() =>
                {
                    try
                    {
                        ConnectToDevice(createdMeasurementTaskHandler, false, firmwarePath, progressCallback);
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }
                }).ConfigureAwait(false);
            }

            if (progressCallback != null)
            {
                progressCallback(100);
            }

            return createdMeasurementTaskHandler;
        }

        /// <summary>
        /// Unlike the other overload, this one always waits for the named device and then programs
        /// it, forcing the update when enforceProgramming is true; a new handler never ignores
        /// failed quality checks.
        /// </summary>
        public static async Task<SpectanoMeasurementTaskHandler> OpenAsync(string serialNumber, string firmwarePath, bool enforceProgramming)
        {
            CheckOpenParameters(serialNumber, firmwarePath);

            PersistFirmwareToFilesystem(firmwarePath);

            if (createdMeasurementTaskHandler == null || !createdMeasurementTaskHandler.IsActive)
            {
                createdMeasurementTaskHandler = new SpectanoMeasurementTaskHandler(serialNumber, false);
            }

            // try to connect and program
            await Task.Run(() =>
            {
                try
                {
                    ConnectToDevice(createdMeasurementTaskHandler, enforceProgramming, firmwarePath, null);
                }
                catch (Exception ex)
                {
                    throw;
                }
            }).ConfigureAwait(false);

            return createdMeasurementTaskHandler;
        }

        /// <summary>
        /// Checks if device is not connected (Device.IsOnline equals false)
        /// </summary>
        public static bool IsNotConnected(SpectanoMeasurementTaskHandler measurementTaskHandler)
        {
            // Only an active handler can count as not connected; an inactive one yields false
            // here, counts as connected in IsConnected, and so ends ConnectToDevice's wait loop at
            // once.
            return measurementTaskHandler.IsActive && 
                (measurementTaskHandler.Device == null || !measurementTaskHandler.Device.IsOnline);
        }

        /// <summary>
        /// Checks if device is connected (Device.IsOnline equals true)
        /// </summary>
        public static bool IsConnected(SpectanoMeasurementTaskHandler measurementTaskHandler)
        {
            return !IsNotConnected(measurementTaskHandler);
        }

        public static Dictionary<string, DeviceInformation> ConnectedDevices
        {
            get
            {
                // Null from the enumeration is passed on as null; duplicate serial numbers would
                // make ToDictionary throw.
                var devInfo = DiranaDeviceManager.EnumerateDevices(); // List<DeviceInfo>

                if (devInfo == null)
                {
                    return null;
                }

                return
                    devInfo.ToDictionary(
                        d => d.SerialNumber,
                        d =>
                            new DeviceInformation(d.SerialNumber, d.Description, d.Type, d.ToVendorID(),
                                d.ToProductID()));
            }
        }

        /// <summary>
        /// Every virtual-device event other than DeviceAdded is reported as a completed removal.
        /// </summary>
        private static void DiranaDeviceManager_VirtualDeviceNotify(object sender, VirtualDeviceNotifyEventArgs e)
        {
            if (e.EventType == SolbeLor.SpectanoEngine.Engine.EventType.DeviceAdded)
            {
                DeviceAdded.Raise(null, new DeviceAddedEventArgs(e.VendorId, e.ProductId, e.SerialNumber));
            }
            else
            {
                DeviceRemoved.Raise(null, new DeviceRemovedEventArgs(e.VendorId, e.ProductId, e.SerialNumber, RemoveType.Removed));
            }
        }

        /// <summary>
        /// Only use it internally
        /// </summary>
        private static void PersistFirmwareToFilesystem(string filePath)
        {
            // Extracts four embedded images into HW0 and HW1 subfolders of filePath; an empty path
            // throws before anything is written.
            Trace.WriteLine("SpectanoDevice.PersistFirmwareToFilesystem: filePath = " + filePath);

            if (String.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException("File path must not be empty.");
            }

            var hw0Root = Path.Combine(filePath, "HW0");
            var hw1Root = Path.Combine(filePath, "HW1");

            var hw0DspPath = Path.Combine(hw0Root, "DIRANA_DSP.bin");
            var hw0FpgaPath = Path.Combine(hw0Root, "DIRANA_FPGA.bin");
            var hw1DspPath = Path.Combine(hw1Root, "SPECTANO_DSP.bin");
            var hw1FpgaPath = Path.Combine(hw1Root, "SPECTANO_FPGA.bin");

            WriteToFile(hw0DspPath, Resources.HW0_DIRANA_DSP);
            WriteToFile(hw0FpgaPath, Resources.HW0_DIRANA_FPGA);
            WriteToFile(hw1DspPath, Resources.HW1_SPECTANO_DSP);
            WriteToFile(hw1FpgaPath, Resources.HW1_SPECTANO_FPGA);
        }

        private static void WriteToFile(string fileName, byte[] data)
        {
            var directory = Path.GetDirectoryName(fileName);

            Trace.WriteLine("SpectanoDevice.WriteToFile: fileName = " + fileName + ", numberOfBytes = " + data.Length);

            // A null directory, as for a root path, and a path that fails IsValidPath both throw
            // with the localized message.
            if (directory == null || !directory.IsValidPath())
            {
                throw new ArgumentException(String.Format(LocalizedTexts.InvalidPathName, directory));
            }

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // An existing file is left untouched, so a file already present under the path is kept
            // even if the embedded resource differs.
            if (!File.Exists(fileName))
            {
                File.WriteAllBytes(fileName, data);
            }
        }

        private static void DeviceNotifier_OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            // Events without a device object carry nothing to report.
            if (e.Device == null)
            {
                return;
            }

            try
            {
                // Only the vendor id and product ids listed in DiranaDeviceManager are forwarded;
                // other USB devices are ignored.
                if (e.Device.IdVendor != DiranaDeviceManager.VendorIdOmicron ||
                    !DiranaDeviceManager.DeviceIdDirana.Contains((ushort)e.Device.IdProduct))
                {
                    return;
                }

                if (e.EventType == EventType.DeviceArrival)
                {
                    DeviceAdded.Raise(null, new DeviceAddedEventArgs(e.Device.IdVendor, e.Device.IdProduct, e.Device.SerialNumber));
                }
                else if (e.EventType == EventType.DeviceRemoveComplete || e.EventType == EventType.DeviceRemovePending)
                {
                    // A pending removal is reported as Removing and a completed removal as
                    // Removed.
                    DeviceRemoved.Raise(null, new DeviceRemovedEventArgs(e.Device.IdVendor, e.Device.IdProduct, e.Device.SerialNumber, e.EventType == EventType.DeviceRemoveComplete ? RemoveType.Removed : RemoveType.Removing));
                }   
            }
            catch (Exception ex)
            {
                // Exceptions go to the shared ErrorHandler instead of escaping into the notifier's
                // callback.
                SolbeLor.Tools.Common.ErrorHandler.OnException(null, ExceptionDispatchInfo.Capture(ex));
            }
            
        }

        private static void ConnectToDevice(SpectanoMeasurementTaskHandler measurementTaskHandler, bool enforceProgramming, string firmwarePath, Action<uint> progressCallback)
        {
            // Polls every 300 ms for at most 300 * 10 = 3000 ms, timed by the
            // CancellationTokenSource.
            const int checkIntervalTimeout = 300;
            const int maximumReconnectionTime = 10;
            const int programmingTime = 2;
            const int maxTimeSpan = checkIntervalTimeout * maximumReconnectionTime;
            uint progressCounter = 0;
            int allSteps = maximumReconnectionTime + programmingTime;
            CancellationTokenSource connectToDeviceTimeout = new CancellationTokenSource(maxTimeSpan);
            while (IsNotConnected(measurementTaskHandler) && !connectToDeviceTimeout.IsCancellationRequested)
            {
                // wait until device connection is established or timeout is exceeded
                Thread.Sleep(checkIntervalTimeout);
                // Integer division gives 100 / 12 = 8 per poll, so about ten polls report up to
                // roughly 80 before OpenAsync sends 100; the two programmingTime steps in allSteps
                // are not reported here.
                progressCounter += (uint) (100/allSteps);
                if (progressCallback != null)
                {
                    progressCallback(progressCounter);
                }
            }

            // If the device never came online, the method returns without programming and without
            // an error.
            if (IsConnected(measurementTaskHandler))
            {
                bool succeeded = true;

                // Forced programming calls UpdateFirmware; otherwise UpdateFirmwareIfNeeded is
                // called with true as its second argument.
                if (enforceProgramming)
                {
                    succeeded = measurementTaskHandler.UpdateFirmware(firmwarePath);
                }
                else
                {
                    succeeded = measurementTaskHandler.UpdateFirmwareIfNeeded(firmwarePath, true);
                }
            }
        }

        private static string[] AllowedSerialNumberPrefixes
        {
            // A new array is built on each access.
            get { return new[] { "FT", "TE", "Virtual" }; }
        }


        private static void CheckOpenParameters(string serialNumber, string firmwarePath)
        {
            // Contains finds a prefix anywhere in the string, so "FT1234" and "XTE1" both pass,
            // while any serial number longer than 15 characters is rejected.
            if (!String.IsNullOrEmpty(serialNumber) && (!AllowedSerialNumberPrefixes.Any(serialNumber.Contains) || serialNumber.Length > 15))
            {
                throw new ArgumentException(String.Format("Device with Serial number {0} is not valid!", serialNumber), "serialNumber");
            }

            // Firmware files are checked only when a handler is already active, and this runs
            // before the current call writes the files.
            if (createdMeasurementTaskHandler != null && createdMeasurementTaskHandler.IsActive)
            {
                int hardwareVersion;
                int firmwareVersion;
                int dspVersion;
                int fpgaVersion;
                int senVersion;
                string[] firmwarePaths;
                createdMeasurementTaskHandler.CurrentFirmwareVersions(firmwarePath, out hardwareVersion, out firmwareVersion, out dspVersion, out fpgaVersion, out senVersion, out firmwarePaths, true);

                // At least two paths must come back and each must exist; otherwise the
                // ArgumentException names the firmware folder that was passed in.
                if (firmwarePaths.Length < 2)
                {
                    throw new ArgumentException(String.Format("Firmware file path '{0}' is not valid!", firmwarePath));
                }

                firmwarePaths.ToList().ForEach(s =>
                {
                    if (!File.Exists(s))
                    {
                        throw new ArgumentException(String.Format("Firmware file path '{0}' is not valid!", firmwarePath));
                    }
                });
            }
        }
    }
}
