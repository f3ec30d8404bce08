// Stand-in for the device's USB driver wrapper (the native FTDI D2XX layer is not available here).
// It enumerates no USB devices and opens none, so only the engine's virtual devices can connect.
using System;
using System.Collections.Generic;

namespace SolbeLor.SpectanoEngine.FtdiDriver
{
    public static class OMFTD2XXDriver
    {
        /// <summary>
        /// Lists the USB devices of the driver: here always none, which counts as success.
        /// </summary>
        public static bool GetDeviceInfos(ref List<DeviceInfo> devices)
        {
            devices = new List<DeviceInfo>();
            return true;
        }

        /// <summary>
        /// Opens the device with the given serial; IntPtr.Zero when it can't be opened (always here).
        /// </summary>
        public static IntPtr GetDeviceHandleBySerialNumber(string serialNumber)
        {
            return IntPtr.Zero;
        }

        public static bool IsConnected(IntPtr handle)
        {
            return false;
        }

        /// <summary>
        /// Reads the EEPROM of an open device; null when there is none.
        /// </summary>
        public static FT_PROGRAM_DATA ReadEEPROM(IntPtr handle, ref string manufacturer, ref string manufacturerId,
            ref string description, ref string serialNumber)
        {
            return null;
        }

        public static FT_STATUS SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS SetFlowControl(IntPtr handle, char flowControl, byte xOn, byte xOff)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS Purge(IntPtr handle)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS SetBaudrate(IntPtr handle, uint baudrate)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS SetRTS(IntPtr handle)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS ResetDevice(IntPtr handle)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS CloseDevice(IntPtr handle)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static FT_STATUS CyclePort(IntPtr handle)
        {
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public static bool Write(IntPtr handle, byte[] data)
        {
            return false;
        }

        /// <summary>
        /// Waits for the given number of bytes; an empty array on timeout or error (always here).
        /// </summary>
        public static byte[] Read(IntPtr handle, int numberOfBytes, int rxTimeout)
        {
            return new byte[0];
        }
    }
}
