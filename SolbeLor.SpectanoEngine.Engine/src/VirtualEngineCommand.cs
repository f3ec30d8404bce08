namespace SolbeLor.SpectanoEngine.Engine
{
    using SolbeLor.SpectanoEngine.Engine.Messages;
    using System;

    /// <summary>
    /// Implements the <see cref="IDeviceCommand"/> interface to provide a virtual device.
    /// </summary>
    /// <seealso cref="VirtualDiranaDevice"/>
    internal class VirtualEngineCommand
        : IDeviceCommand
    {
        public VirtualDiranaDevice Device { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualEngineCommand"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public VirtualEngineCommand(VirtualDiranaDevice device)
        {
            this.Device = device;
        }

        #region IDeviceCommand interface implementation

        public IntPtr DeviceHandle { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the virtual device is connected.
        /// </summary>
        /// <value>
        /// <c>true</c> if the virtual device is connected; otherwise, <c>false</c>.
        /// </value>
        public bool IsConnected
        {
            get
            {
                // We need a device handle to simulate a connected device.
                if (this.DeviceHandle == IntPtr.Zero)
                    return false;

                // Simulates an unreachable device if the virtual devices power state is false.
                return this.Device.IsPoweredOn;
            }
        }

        /// <summary>
        /// Connects to a device with the specified serial number.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns>Always returns <c>true</c></returns>
        public bool Connect(string serialNumber)
        {
            // The handle is the index plus 1, so device 0 still gets a non-zero handle. A zero
            // handle means disconnected.
            this.DeviceHandle = new IntPtr(this.Device.VirtualDeviceIndex + 1);

            return true;
        }

        public bool Disconnect()
        {
            if (this.DeviceHandle == IntPtr.Zero)
                return true;

            // Simulates a physical device removal. Same could be done with a device watcher.
            // Device is kept, so the same command can connect again.
            this.Device.IsPoweredOn = false;

            this.DeviceHandle = IntPtr.Zero;

            return true;
        }

        public bool Purge()
        {
            // No-op
            return true;
        }

        public bool CyclePort()
        {
            // No-op
            return true;
        }

        public bool Write(byte[] data)
        {
            // No-op
            return true;
        }

        public bool Write(IMessage message)
        {
            // No-op
            return true;
        }

        /// <summary>
        /// Reads always return an empty array, whatever size or timeout is requested.
        /// </summary>
        public byte[] Read(int numberOfBytes, int rxTimeout)
        {
            // No-op
            // returns an empty array
            return new byte[] { };
        }

        #endregion
    }
}
