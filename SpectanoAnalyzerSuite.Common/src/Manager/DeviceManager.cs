using SolbeLor.MaterialAnalyzer;
using SolbeLor.MaterialAnalyzer.MidLayer.Events;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Properties;
using SpectanoAnalyzerSuite.ResourceLibrary;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SolbeLor.Tools.Common.Logging;

namespace SpectanoAnalyzerSuite.Common.Manager
{
	// Inside the namespace, so that Settings names the settings class and not the Settings namespace.
	using Settings = SpectanoAnalyzerSuite.Common.Properties.Settings;

	/// <remarks>This class should be the only point of communication between the GUI and hardware related classes.</remarks>
	/// <seealso cref="System.ComponentModel.INotifyPropertyChanged" />
	public class DeviceManager : INotifyPropertyChanged
	{
		#region Fields
		// If parameter change callbacks modify settings then you could create a self loop
		//   and crash the application. This is a helper to lock the loop on entrance.
		private bool updatingFirmware;
		private DeviceStatus deviceStatus;
		private string serialNumber;

		#endregion

		#region Properties

		public string FirmwareFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Firmware");

		#region GUI Variables

		public DeviceStatus DeviceStatus
		{
			get => deviceStatus;
			set
			{
				if (deviceStatus == value) return;
				deviceStatus = value;
				OnPropertyChanged();
			}
		}

		public string SerialNumber
		{
			get => serialNumber;
			set
			{
				if (string.Equals(serialNumber, value, StringComparison.Ordinal)) return;
				serialNumber = value;
				OnPropertyChanged(nameof(SerialNumber));
			}
		}

		#endregion

		/// <summary>
		/// Gets the spectano measurement task handler.
		/// </summary>
		public SpectanoMeasurementTaskHandler SpectanoMeasurementTaskHandler => MeasurementTaskHandler;

		/// <summary>
		/// Static, so every DeviceManager instance shares the same handler, and a connect through
		/// any instance replaces it for all of them.
		/// </summary>
		private static SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceManager"/> class.
		/// </summary>
		public DeviceManager()
		{
			SpectanoMeasurementTaskHandler.InitializePersistencyContainer(new MeasurementsContainer());
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Updates the <see cref="Device" /> status.
		/// </summary>
		public void UpdateDeviceStatus()
		{
			// With no handler yet, the status falls back to the enum default.
			DeviceStatus = MeasurementTaskHandler?.CurrentDeviceStatus.Convert() ?? default(DeviceStatus);
		}

		/// <summary>
		/// Connects to first device.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		public async Task ConnectToFirstDevice(int timeout, Action<uint> progressCallback = null)
		{
			try
			{
				// Transfer the flag to the engine.
				SpectanoMeasurementSuite.EnableAdvancedAccess = Settings.Default.EnableAdvancedDeviceAccess;

				// ConfigureAwait(false) lets the rest of this method run on a thread-pool thread,
				// so the status change raised by InitMeasurementTaskHandler may reach
				// PropertyChanged listeners off the UI thread.
				MeasurementTaskHandler = await SpectanoDevice.OpenAsync(FirmwareFilePath, true, progressCallback).ConfigureAwait(false);
				InitMeasurementTaskHandler();
				//Only update the firmware if there is a valid connection.
				UpdateFirmware();
			}
			catch (TaskCanceledException)
			{
				Log.Write(() => StatusMessages.NoDeviceFound, "Engine", LogLevel.Info, this);
			}
		}
		#endregion

		#region Events

		#region Event Invocators

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Raise(this, propertyName);
		}

		#endregion

		#region Event Delegates

		/// <summary>
		/// Occurs when [hardware error].
		/// </summary>
		public event EventHandler<DeviceErrorEventArgs> HardwareError;
		/// <summary>
		/// Occurs when [property changed].
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Update Firmware

		private void UpdateFirmware()
		{
			// Re-entry guard, because an online-state change arriving during an update would
			// call back into this method. It returns before the try, so its finally does not
			// clear the flag of the update that is running.
			if (updatingFirmware) return;
			try
			{
				updatingFirmware = true;
				if (SpectanoDevice.IsConnected(MeasurementTaskHandler))
				{
					MeasurementTaskHandler?.UpdateFirmwareIfNeeded(FirmwareFilePath);
				}
			}
			finally
			{
				// Runs in finally, so the versions are logged even when no update ran or the
				// update threw; the null checks keep it working without a device.
				Log.Write(() => $"HW: {MeasurementTaskHandler?.Device?.VersionInformation?.DIRANA_HW}; " +
								$"DSP_FW: {MeasurementTaskHandler?.Device?.VersionInformation?.DSP_FW}; " +
								$"FPGA_FW: {MeasurementTaskHandler?.Device?.VersionInformation?.DIRANA_FPGA_FW}", 
								"Hardware", LogLevel.Info);
				updatingFirmware = false;
			}
		}

		private void InitMeasurementTaskHandler()
		{
			MeasurementTaskHandler.OnlineStateChanged += status =>
			{
				DeviceStatus = MeasurementTaskHandler.CurrentDeviceStatus.Convert();
				// The firmware is checked again each time the device comes back online, not only
				// on the first connect.
				if (status) UpdateFirmware();
			};
			MeasurementTaskHandler.RuntimeError += args => HardwareError?.Invoke(this, args);
			MeasurementTaskHandler.StatusChanged += status => DeviceStatus = MeasurementTaskHandler.CurrentDeviceStatus.Convert();
			MeasurementTaskHandler.MeasurementProgress += progress => 
			DeviceStatus = MeasurementTaskHandler.CurrentDeviceStatus.Convert();

			// The events only report later changes, so the current status is read once here.
			DeviceStatus = MeasurementTaskHandler.CurrentDeviceStatus.Convert();
		}

		#endregion

		#endregion
	}
}
