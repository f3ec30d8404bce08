/*
 * Enumerates the error kinds the engine reports, with None meaning no error.
 */
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using SolbeLor.SpectanoEngine.Engine.Messages;
using SolbeLor.SpectanoEngine.FtdiDriver;
using System.IO.Ports;

namespace SolbeLor.SpectanoEngine.Engine
{
    public enum EngineError
    {
        /// <summary>
        /// None is -1, so NotConnected is 0 and later members count up by one, e.g. CRC is 3.
        /// </summary>
        None = -1,
        NotConnected,
        Write,
        Read,
        CRC,
        WrongMessageLength,
        WrongFrame,
        WrongDevice,
        FTDI_Driver,
        LoggingNotSupported,
        DownloadCancelled

    }
}
