/*
 * Internal extension of the device contract used to manage the connection. Connect takes a serial
 * number and a flag for status polling, and the polling worker has its own start call.
 * TryReconnectTimer and StatusPollingTimer are settable, and events report polling errors and
 * reconnect requests. IPlaybackDataProvider exposes a settable MeasurementResults.
 */
using SolbeLor.SpectanoEngine.Engine.Messages;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine
{
    //*******************************

    //  Interface

    //*******************************

    internal interface IDiranaDeviceInternal : IDiranaDevice, IDiranaDeviceDataProvider
    {
        //*****************************************

        //  Events

        //*****************************************

        event TryReconnect TryReconnect;
        event StatusPollingError StatusPollingError;
        //*****************************************

        //  Functions

        //*****************************************

        bool StartStatusPollingWorker();

        int TryReconnectTimer { get; set; }
        int StatusPollingTimer { get; set; }
        bool Connect(string serialNumber, bool statusPolling);
    }

    internal interface IPlaybackDataProvider
    {
        MeasurementResults PlaybackData { get; set; }
    }
}
