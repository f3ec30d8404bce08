/*
 * Dual COM root for one device. It reports status, online state and serial number, and gives
 * access to the Sweep and Recording modes. It also controls shutdown and stopping, configures
 * logging, and raises status-change and runtime-error events.
 */
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces
{
    [Guid("53C76EBE-256F-4193-B4AD-FEFBEFDC6BD9")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface SpectanoDevice
    {
        [DispId(1)]
        DeviceStatus CurrentDeviceStatus { get; }

        [DispId(2)]
        SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.Sweep Sweep { get; }

        [DispId(3)]
        SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Recording.Recording Recording { get; }

        [DispId(4)]
        bool IsDown { get; }

        [DispId(5)]
        bool IsOnline { get; }

        /// <summary>
        /// Takes an int delay, whereas IsOnline takes nothing. The Task twin below is hidden from
        /// COM like the other async members, so COM clients call this blocking form.
        /// </summary>
        [DispId(6)]
        bool IsOnlineDelayed(int delayTime);

        [ComVisible(false)]
        Task<bool> IsOnlineDelayedAsync(int delayTime);

        [DispId(7)]
        void ShutDown(bool keepMeasurementRunning);

        [ComVisible(false)]
        Task ShutDownAsync(bool keepMeasurementRunning);

        [DispId(8)]
        bool Stop();

        [ComVisible(false)]
        Task<bool> StopAsync();

        [DispId(9)]
        void SetLogToFile(string path, LogLevel logLevel);

        /// <summary>
        /// Logging goes either to a file path or to a stream on a ushort port, each with its own
        /// LogLevel.
        /// </summary>
        [DispId(10)]
        void SetLogToStream(ushort port, LogLevel logLevel);

        [DispId(11)]
        string SerialNumber { get; }

        [DispId(12)]
        event DeviceEventDelegates.DeviceStatusChangedDelegate DeviceStatusChanged;

        [DispId(13)]
        event DeviceEventDelegates.RuntimeErrorDelegate RuntimeError;
    }
}
