namespace SolbeLor.SpectanoEngine.Engine
{
    using System;

    /// <summary>
    /// Describes a virtual device notification event.
    /// </summary>
    public class VirtualDeviceNotifyEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the product ID.
        /// </summary>
        public int ProductId { get; private set; }

        /// <summary>
        /// Gets the vendor ID.
        /// </summary>
        public int VendorId { get; private set; }

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the device path, if available.
        /// </summary>
        public string FullPath { get; private set; }

        /// <summary>
        /// Gets the event type.
        /// </summary>
        public EventType EventType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDeviceNotifyEventArgs"/> class.
        /// </summary>
        /// <param name="vendorId">The vendor id of the virtual device of this event.</param>
        /// <param name="productId">The product ID of the virtual device of this event.</param>
        /// <param name="serialNumber">The serial number of the virtual device of this event.</param>
        /// <param name="fullPath">The virtual device's path, if known.</param>
        /// <param name="eventType">The event type.</param>
        public VirtualDeviceNotifyEventArgs(int vendorId, int productId, string serialNumber, string fullPath, EventType eventType)
        {
            // This constructor sets every property from its arguments. The properties have private
            // setters, so the event data stays fixed once it is raised.
            this.VendorId = vendorId;
            this.ProductId = productId;
            this.SerialNumber = serialNumber;
            this.FullPath = fullPath;
            this.EventType = eventType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualDeviceNotifyEventArgs"/> class.
        /// </summary>
        /// <param name="serialNumber">The serial number of the device of this event.</param>
        /// <param name="fullName">The file path of the device of this event.</param>
        /// <param name="eventType">The event type.</param>
        public VirtualDeviceNotifyEventArgs(string serialNumber, string fullName, EventType eventType)
        {
            // Events raised by the file watcher carry no vendor or product ID, so both are set to
            // -1 to mark them as unknown.
            this.VendorId = -1;
            this.ProductId = -1;
            this.SerialNumber = serialNumber;
            this.FullPath = fullName;
            this.EventType = eventType;
        }
    }
}
