using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.Messages;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Defines the EventTypes which can be triggered by the device.
    /// </summary>
    public enum EventType
    {
        DeviceAdded,
        DeviceRemoved
    }

    /// <summary>
    /// Low-level transport contract for one device; every call reports failure by its return value
    /// instead of throwing.
    /// </summary>
    internal interface IDeviceCommand
    {
        /// <summary>
        /// Value true, if the device is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Connect the device to DLL.
        /// </summary>
        /// <param name="serialNumber">Serial number of the device.</param>
        bool Connect(string serialNumber);

        /// <summary>
        /// Disconnect the device.
        /// </summary>
        bool Disconnect();

        /// <summary>
        /// The device handle of currently connected device, if no device is connected its IntPtr.Zero.
        /// </summary>
        IntPtr DeviceHandle { get; }

        /// <summary>
        /// Purge RX and TX data.
        /// </summary>
        bool Purge();

        /// <summary>
        /// Cycle port.
        /// </summary>
        bool CyclePort();

        /// <summary>
        /// Write data to device.
        /// </summary>
        /// <param name="data">Byte array to be written to device.</param>
        /// <returns>True if successful write.</returns>
        bool Write(byte[] data);

        /// <summary>
        /// Write <see cref="IMessage"/> to device.
        /// </summary>
        /// <param name="message"><see cref="IMessage"/> to be written to device.</param>
        /// <returns>True if successful write.</returns>
        bool Write(IMessage message);

        /// <summary>
        /// Read respose from the device.
        /// </summary>
        /// <param name="numberOfBytes">Numbers of bytes to read.</param>
        /// <param name="rxTimeout">Timeout value.</param>
        /// <returns>Byte array of response.</returns>
        byte[] Read(int numberOfBytes, int rxTimeout);
    }

    internal interface IDiranaBackgroundWorker
    {
        /// <summary>
        /// The device this worker runs against.
        /// </summary>
        DiranaDevice Device { get; }

        /// <summary>
        /// True while a run is in progress; check it before calling RunWorkerAsync again.
        /// </summary>
        bool IsBusy { get; }

        /// <summary>
        /// Set by CancelAsync; the work loop has to poll it and stop on its own.
        /// </summary>
        bool CancellationPending { get; }

        /// <summary>
        /// Run the background worker.
        /// </summary>
        void RunWorkerAsync();

        /// <summary>
        /// Cancel the background worker.
        /// </summary>
        void CancelAsync();

        /// <summary>
        /// Scheduler used to hand results back to the thread that owns the worker, usually the UI
        /// thread.
        /// </summary>
        TaskScheduler SynchronizationContext { get; }
    }
}
