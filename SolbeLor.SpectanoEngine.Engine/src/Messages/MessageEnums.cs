/*
 * Enums naming the values used in device messages: measurement records, input signal paths, serial
 * number targets, result status, calibration modes, channels, test field modes, action codes,
 * miscellaneous control bits and firmware targets. A member without an explicit value takes the
 * previous value plus one, or 0 if it comes first. Reordering such members therefore changes their
 * numbers.
 */
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.FtdiDriver;
using System;

namespace SolbeLor.SpectanoEngine.Engine.Messages
{
    #region enums

    #region Measurement records

    /// <summary>
    /// The implicit values 0 to 5 alternate channel 1 and channel 2 for each of FDS, PC and DPC.
    /// </summary>
    public enum Measurement
    {
        Ch1FDS,
        Ch2FDS,
        Ch1PC,
        Ch2PC,
        Ch1DPC,
        Ch2DPC
    }

    #endregion

    #region Input signal paths

    public enum InputSignalPath
    {
        Default,
        SourceCalibration,
        FDSmeasurementCH1,
        FDSmeasurementCH2,
        FDSCalibration,
        PDCmeasurementBothCH,
    }

    #endregion

    #region Serial Number types

    public enum SerialNumberType
    {
        Device,
        Main,
        PDC,
        DSP200
    }

    #endregion

    #region Measurement status

    public enum MeasurementStatus
    {
        MoreMeasurementResultsAvailable = 0,
        LastMeasurementResults = 1,
    }
    #endregion
    #region Calibration mode

    public enum CalibrationMode
    {
        Source = 0,
        FDS = 1,
        PDC_Complete = 2,
        PDC_OffsetVoltage = 3,
        PDC_OffsetCurrent = 4,
    }

    #endregion

    #region Channels

    /// <summary>
    /// Numbering starts at 1, so default(Channel) is 0 and matches no named member.
    /// </summary>
    public enum Channel
    {
        CH1 = 1,
        CH2 = 2,
    }

    #endregion

    #region

    /// <summary>
    /// None is 0, and the remaining modes take 1 to 6 in order.
    /// </summary>
    public enum TestFieldMeasurementMode
    {
        None = 0,
        FdsMeasurementCh1,
        FdsMeasurementCh2,
        FdsMeasurementWithAutorangingCh1,
        FdsMeasurementWithAutoRangingCh2,
        PdcMeasurement,
        PdcMeasurementWithIbCalculation,
    }

    #endregion

    #region actions

    /// <summary>
    /// Codes are explicit from 0 to 33. ResetDevice is an alias of DeviceReset, so both are 20 and
    /// a switch can list only one of them as a case.
    /// </summary>
    public enum Action
    {
        ResetAllActions = 0,
        Calibration = 1,
        InputSignalPaths = 2,
        SWandHWchecks = 3,
        Miscellaneous = 4,
        TestAmplitude = 5,
        TestFrequency = 6,
        ZeroOffsetVcorrCH1 = 7,
        ZeroOffsetVcorrCH2 = 8,
        TestFDSstopbandFrequency = 9,
        TestFieldState = 10,
        TestFielMeasurement = 11,
        MiscallaneousPlus = 12,
        StartStopAcquisition = 13,
        Amplitude = 14,
        FrequencyGenerStart = 15,
        FrequencyGenerStop = 16,
        AdjustCompensation = 17,
        DCTest = 18,
        Acquire_FDS = 19,
        DeviceReset = 20,
        ResetDevice = DeviceReset,
        PdcMonitoring = 21,
        ClearResults = 22,
        SetMasterInnerStep = 23,
        SetMasterSubStep = 24,
        PolarisationVoltage = 25,
        PolarisationStart = 26,
        MeasurementRun = 27,
        OperationPowerOff = 28,
        OutputVoltage = 29,
        SetDataAccumulationType = 30,
        SetMeasurementFrequency = 31,
        SetMeasurementFrequencyForPSS = 32,
        SetNumberOfMeasurementsPerSinglePoint = 33,
    }

    #endregion

    #region miscellaneous

    /// <summary>
    /// Each member is a single bit, with 0x4000 skipped, so members can be combined with |. Without
    /// [Flags], ToString on a combination prints the number instead of the names.
    /// </summary>
    public enum MiscellaneousAction
    {
        SourceLED = 0x0001,
        Channel1LED = 0x0002,
        Channel2LED = 0x0004,
        EnableWatchdogReset = 0x0008,
        ManualMuxSelection = 0x0010,
        ManuallyActivatedMUX1 = 0x0020,
        ManuallyActivatedMUX2 = 0x0040,
        ManuallyActivatedMUX3 = 0x0080,
        ReferenceAttenuator = 0x0100,
        LowFrequencyFilterPdcCH1 = 0x0200,
        LowFrequencyFilterPdcCH2 = 0x0400,
        ZeroOffsetRelayCH1 = 0x0800,
        ZeroOffsetRelayCH2 = 0x1000,
        TestFrequencyAttenuator = 0x2000,
        SoftReset = 0x8000,
    }

    #endregion

    public enum FWDownload
    {
        DSP = 0,
        FPGA = 1,
    }

    #endregion
}
