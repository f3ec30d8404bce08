/*
 * Holds the four parts of a Status as settable properties so it can be serialized, and converts
 * back through the Status constructor that takes this object.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    [Serializable]
    public class StatusSerializable
    {
        public StatusSerializable()
        {
        }

        public StatusSerializable(Status status)
        {
            RuntimeStatus = status.Runtime;
            DeviceStatus = status.Device;
            CommunicationError = status.CommunicationErrors;
            RuntimeError = status.RuntimeErrors;
        }

        public Status.RuntimeStatus RuntimeStatus { get; set; }

        public Status.DeviceStatus DeviceStatus { get; set; }

        public Status.CommunicationError CommunicationError { get; set; }

        public Status.RuntimeError RuntimeError { get; set; }

        /// <summary>
        /// Objects made with the parameterless constructor pass their properties' default values to
        /// Status.
        /// </summary>
        public Status ToStatus()
        {
            return new Status(this);
        }
    }
}
