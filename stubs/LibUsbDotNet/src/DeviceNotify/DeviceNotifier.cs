// Stand-in for the outside library LibUsbDotNet, written from its callers (the device list of
// the material analyser). USB plug notifications do not arrive here: the notifier it opens
// never raises its event.
using System;

namespace LibUsbDotNet.DeviceNotify
{
    /// <summary>What happened to a USB device.</summary>
    public enum EventType
    {
        DeviceArrival,
        DeviceRemovePending,
        DeviceRemoveComplete
    }

    /// <summary>Tells a listener that a USB device was plugged in or removed.</summary>
    public class DeviceNotifyEventArgs : EventArgs
    {
        /// <summary>The device concerned; null when the notice is not about a device.</summary>
        public UsbDeviceNotifyInfo Device { get; }

        public EventType EventType { get; }
    }

    /// <summary>Raises OnDeviceNotify when a USB device is plugged in or removed.</summary>
    public interface IDeviceNotifier
    {
        event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
    }

    public static class DeviceNotifier
    {
        /// <summary>Opens a notifier for the plug events of this machine.</summary>
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new SilentDeviceNotifier();
        }

        // No source of USB plug events exists here, so nothing is ever raised.
        private sealed class SilentDeviceNotifier : IDeviceNotifier
        {
            public event EventHandler<DeviceNotifyEventArgs> OnDeviceNotify;
        }
    }
}
