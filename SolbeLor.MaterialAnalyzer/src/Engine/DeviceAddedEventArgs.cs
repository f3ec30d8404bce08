using System;
using SolbeLor.SpectanoEngine.FtdiDriver;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.MaterialAnalyzer.Engine
{
    /// <summary>
    /// Implemets the event args used when device added or removed.
    /// </summary>
    public class DeviceAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the vendor id.
        /// </summary>
        public int VendorId { get; set; }

        /// <summary>
        /// Gets or sets the product id.
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAddedEventArgs"/> class.
        /// </summary>
        /// <param name="vid">vid.</param>
        /// <param name="pid">The pid.</param>
        /// <param name="serialNumber">The serial number.</param>
        public DeviceAddedEventArgs(int vid, int pid, string serialNumber)
        {
            // The ids are stored as int, while DeviceInformation keeps them as uint.
            this.VendorId = vid;
            this.ProductId = pid;
            this.SerialNumber = serialNumber;
        }
    }
}
