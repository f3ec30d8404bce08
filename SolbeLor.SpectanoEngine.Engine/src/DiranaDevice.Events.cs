using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Delegate to service a device connection lost event.
    /// </summary>
    public delegate void DeviceDeadlock();

    /// <summary>
    /// Delegate to service a device mapping update event.
    /// </summary>
    public delegate void DeviceMappingUpdated();
}
