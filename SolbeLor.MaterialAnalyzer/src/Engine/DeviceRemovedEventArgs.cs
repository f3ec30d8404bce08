using System;

namespace SolbeLor.MaterialAnalyzer.Engine
{
    /// <summary>
    /// Implemets the event args used when the device has been removed.
    /// </summary>
    public class DeviceRemovedEventArgs : DeviceAddedEventArgs
    {
        /// <summary>
        /// Gets the type of the remove.
        /// </summary>
        public RemoveType RemoveType { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceRemovedEventArgs"/> class.
        /// </summary>
        /// <param name="vid">The vid.</param>
        /// <param name="pid">The pid.</param>
        /// <param name="serialNumber">The serial number.</param>
        /// <param name="removeType">Type of the remove.</param>
        public DeviceRemovedEventArgs(int vid, int pid, string serialNumber, RemoveType removeType) : base(vid, pid, serialNumber) {
            // RemoveType is the one thing added to the inherited vid, pid and serial number.
            this.RemoveType = removeType;
        }
    }
}
