using System;
using SolbeLor.SpectanoEngine.FtdiDriver;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.MaterialAnalyzer.Engine
{
    /// <summary>
    /// Implements a class containing informaton about the Dirana-3000.
    /// </summary>
    public class DeviceInformation
    {
        /// <summary>
        /// Gets the type of the device.
        /// </summary>
        public DeviceType Type { get; private set; }

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        public string SerialNumber { get; private set; }

        /// <summary>
        /// Gets the description of the device.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets the vendor id of the device.
        /// </summary>
        public uint VendorId { get; private set; }

        /// <summary>
        /// Gets the product id of the device.
        /// </summary>
        public uint ProductId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceInformation"/> class.
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="description">The description.</param>
        /// <param name="type">The type.</param>
        /// <param name="vendorId">The vendor id.</param>
        /// <param name="productId">The product id.</param>
        internal DeviceInformation(string serialNumber, string description, DeviceType type, uint vendorId, uint productId)
        {
            // All values are fixed at construction; only this assembly can create instances.
            SerialNumber = serialNumber;
            Type = type;
            Description = description;
            VendorId = vendorId;
            ProductId = productId;
        }
    }
}
