/*
 * Shared callback signatures and enums for device events, logging categories and 16-bit runtime
 * error and status words. The public delegates carry logging data, online changes, loaded results
 * with a completion flag, and device status. The internal delegates, which signal polling errors
 * and reconnect attempts, are visible only inside this assembly. The two [Flags] enums give each
 * condition its own bit, so one value can report several conditions at once.
 */
using System;

namespace SolbeLor.SpectanoEngine.Engine
{
    #region delegates

    public delegate void LogDataAvailableHandler(LoggingData loggingInformation);
    public delegate void OnlineStateChanged(bool online);
    public delegate void ResultsLoaded(MeasurementResults results, bool complete);
    public delegate void StatusChanged(Status devStatus);
    internal delegate void StatusPollingError();
    internal delegate void TryReconnect();

    #endregion

    #region enums

    public enum LoggingDataType
    {
        Fds = 0,
        Polarization = 1,
        Depolarization = 2,
        /// <summary>
        /// LogFDS and FDS share the value 0 with Fds, and the same holds for the polarization and
        /// depolarization aliases. Enum.ToString or GetName on such a value may return any of the
        /// aliased names, so compare values, not names.
        /// </summary>
        LogFDS = Fds,
        LogPol = Polarization,
        LogDepol = Depolarization,
        FDS = Fds,
        PC = Polarization,
        DPC = Depolarization,
        BeforeExecution = 3,
        AfterExecution = 4,
        FullFillState = 5,
    }

    [Flags]
    public enum RuntimeErrorEnum
    {
        None = 0x0000,
        FlashProgramError = 0x0001,
        FramProgramError = 0x0002,
        SynchronousError = 0x0004,
        OverloadError = 0x0008,
        OverTemperatureError = 0x0010,
        DacProgramError = 0x0020,
        TemperatureSensorError = 0x0040,
        PdcOverloadError = 0x0080,
        PowerFailError = 0x0100,
        InputOverflowError = 0x0200,
        BufferOverflowError = 0x0400,
    }

    /// <summary>
    /// The sixteen flags cover bits 0x0001 through 0x8000, exactly filling an unsigned 16-bit
    /// value.
    /// </summary>
    [Flags]
    public enum RuntimeStatusEnum
    {
        None = 0x0000,
        SourceOverload = 0x0001,
        FdsOverflow = 0x0002,
        ReferenceOverflow = 0x0004,
        PdcCh1Overflow = 0x0008,
        PdcCh2Overflow = 0x0010,
        MeasurementRunning = 0x0020,
        ResultsAvailable = 0x0040,
        Aborted = 0x0080,
        Powerfail = 0x0100,
        ButtonPressed = 0x0200,
        TestfieldState = 0x0400,
        ResultBufferOverflow = 0x0800,
        TimeCounterOverflow = 0x1000,
        MeasurementStartDisabled = 0x2000,
        PdcCh1Overload = 0x4000,
        PdcCh2Overload = 0x8000,
    }

    #endregion
}
