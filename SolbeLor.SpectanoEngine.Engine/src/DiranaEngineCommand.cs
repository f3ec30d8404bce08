using SolbeLor.SpectanoEngine.FtdiDriver;
using SolbeLor.SpectanoEngine.Common;
using System;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
    internal class DiranaEngineCommand : IDeviceCommand
    {
        #region Public properties

        public DiranaDevice Device { get; private set; }

        
        public IntPtr DeviceHandle { get; private set; }

        /// <summary>
        /// Returns true if device is connected.
        /// </summary>
        public bool IsConnected
        {
            get { return OMFTD2XXDriver.IsConnected(DeviceHandle); }
        }
        #endregion

        #region Constructors
        public DiranaEngineCommand(DiranaDevice device)
        {
            Device = device;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Connect device by device serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number of the device.</param>
        /// <returns>Returns true on success, false on any error.</returns>
        public bool Connect(string serialNumber)
        {
            DeviceHandle = OMFTD2XXDriver.GetDeviceHandleBySerialNumber(serialNumber);
            EngineLogging.WriteInformation($"{nameof(Connect)} to Device #{serialNumber} with handle {DeviceHandle}.");
            if (DeviceHandle != IntPtr.Zero)
            {
                FT_STATUS status = FT_STATUS.FT_OK;
                // The FT_STATUS codes are ORed, so any nonzero step makes the whole result fail,
                // but which step failed is lost.
                status |= OMFTD2XXDriver.SetDataCharacteristics(DeviceHandle, 8, 0, 0);
                try
                {
                    // A flow-control exception is logged and ignored, so setup continues without
                    // it.
                    status |= OMFTD2XXDriver.SetFlowControl(DeviceHandle, '\u0100', 0, 0);
                }
                catch (Exception e)
                {
                    EngineLogging.WriteWarning("Connect: SetFlowControl() failed (" + e.Message + ")");
                }
                // The buffers are purged before the baud rate and RTS are set, so stale bytes from
                // an earlier session are not read.
                status |= OMFTD2XXDriver.Purge(DeviceHandle);
                status |= OMFTD2XXDriver.SetBaudrate(DeviceHandle, EngineCommonDefs.Baudrate);
                status |= OMFTD2XXDriver.SetRTS(DeviceHandle);
                if (status != FT_STATUS.FT_OK)
                {
                    EngineLogging.WriteError("Connect: Device configuration error. Could not connect.");
                    return false;
                }
            }
            else
            {
                // A zero handle means no device with that serial could be opened.
                EngineLogging.WriteInformation("Connect: Device not connected. Device handle is 0.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        /// <returns>Returns true on success, false on any error.</returns>
        public bool Disconnect()
        {
            FT_STATUS status = FT_STATUS.FT_OK;
            if (DeviceHandle != IntPtr.Zero)
            {
                // The reset status is overwritten; only the close result decides success.
                status = OMFTD2XXDriver.ResetDevice(DeviceHandle);
                status = OMFTD2XXDriver.CloseDevice(DeviceHandle);
                
                EngineLogging.WriteInformation($"{nameof(Disconnect)} Device with handle {DeviceHandle} ({nameof(status)} = {status}).");
                if (status != FT_STATUS.FT_OK)
                {
                    EngineLogging.WriteError("Disconnect: Device error. Could not disconnect.");
                    // After a failed close the handle is kept, so IsConnected and later calls
                    // still use it.
                    return false;
                }
            }
            DeviceHandle = IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// Purge the device
        /// </summary>
        /// <returns>Returns true on success, false on any error.</returns>
        public bool Purge()
        {
            // These pass-through calls use the current handle, which is zero after Disconnect.
            return OMFTD2XXDriver.Purge(DeviceHandle) == FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Cycle the device port
        /// </summary>
        /// <returns>Returns true on success, false on any error.</returns>
        public bool CyclePort()
        {
            return OMFTD2XXDriver.CyclePort(DeviceHandle) == FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Write data to the device.
        /// </summary>
        /// <param name="data">The raw data to write to the device.</param>
        /// <returns>Returns true on success, false on any error.</returns>
        public bool Write(byte[] data)
        {
            return OMFTD2XXDriver.Write(DeviceHandle, data);
        }

        /// <summary>
        /// Write a message to the device
        /// </summary>
        /// <param name="message">The message to write.</param>
        /// <returns>Returns true on success, false on any error.</returns>
        public bool Write(IMessage message)
        {
            return Write(message.GetMessageData());
        }

        /// <summary>
        /// Read data from the device.
        /// </summary>
        /// <param name="numberOfBytes">The number of bytes to wait for.</param>
        /// <param name="rxTimeout">Timeout time in milliseconds.</param>
        /// <returns>Returns an array with the read data. If an error occured or not data is available, the returned array is empty.</returns>
        public byte[] Read(int numberOfBytes, int rxTimeout)
        {
            // An empty array means a timeout or an error; callers must check the length.
            return OMFTD2XXDriver.Read(DeviceHandle, numberOfBytes, rxTimeout);
        }
        #endregion
    }
}
