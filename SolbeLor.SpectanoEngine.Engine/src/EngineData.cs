using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using static SolbeLor.SpectanoEngine.Engine.Status;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Log-Structure with device Status and errors
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public struct StatusLogStruct
    {
        /// <summary>
        /// Field order and Pack = 2 give the byte layout, four ushorts in 8 bytes. Reordering
        /// fields changes how device data is decoded.
        /// </summary>
        private UInt16 deviceStatusFlags;
        private UInt16 runtimeStatusFlags;
        private UInt16 runtimeErrorFlags;
        private UInt16 communicationErrorFlags;

        /// <summary>
        /// Runtime Status Flags
        /// </summary>
        public RuntimeStatus RuntimeStatus
        {
            get
            {
                // Each getter returns a new wrapper around the raw flag word; changes to it do not
                // flow back into this struct.
                return new RuntimeStatus { Status = runtimeStatusFlags };
            }
        }

        /// <summary>
        /// Device Status Flags
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            get
            {
                return new DeviceStatus { Status = deviceStatusFlags };
            }
        }

        /// <summary>
        /// Communication Error Flags
        /// </summary>
        public CommunicationError CommunicationError
        {
            get
            {
                return new CommunicationError { Error = communicationErrorFlags };
            }
        }

        /// <summary>
        /// Run Time Error Flags
        /// </summary>
        public RuntimeError RuntimeError
        {
            get
            {
                return new RuntimeError { Error = runtimeErrorFlags };
            }
        }

        /// <summary>
        /// Display text of the structure
        /// </summary>
        /// <returns>Fixed display text</returns>
        public override string ToString()
        {
            return "Status and Errors";
        }
    }

    /// <summary>
    /// Structure with internal measurement values of the device
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [TypeConverter(typeof (ExpandableObjectConverter))]
    public struct InternalMeasurementLogStruct
    {
        /// <summary>
        /// Pack = 1 with seven floats gives a 28-byte layout read from device data; field order
        /// must match the device's order.
        /// </summary>
        private float hvPos; // positive high voltage supply
        private float hvNeg; // negative high voltage supply
        private float rawSignalPeakPos; // positive output raw signal peak
        private float rawSignalPeakNeg; // negative output raw signal peak
        /// <summary>
        /// inputSupply has no public property, but it must stay so later fields keep their offsets.
        /// </summary>
        private float inputSupply; // input supply voltage
        private float ampTempreature; // amplifier board temperature
        private float pdcTemperature; // pdc board temperature

        /// <summary>
        /// Positive High voltage power supply [V]
        /// </summary>
        public float HighVoltagePositive
        {
            get { return hvPos; }
        }

        /// <summary>
        /// Negative High voltage power supply [V]
        /// </summary>
        public float HighVoltageNegative
        {
            get { return hvNeg; }
        }

        /// <summary>
        /// Positive output raw signal [V]
        /// </summary>
        public float RawSignalPeakPositive
        {
            get { return rawSignalPeakPos; }
        }

        /// <summary>
        /// Negative output raw signal [V]
        /// </summary>
        public float RawSignalPeakNegative
        {
            get { return rawSignalPeakNeg; }
        }

        /// <summary>
        /// Amplifier board temperature [°C] 
        /// </summary>
        public float TemperatureAmplifier
        {
            get { return ampTempreature; }
        }

        /// <summary>
        /// Waveform generator board temperature [°C] 
        /// </summary>
        public float TemperaturePdcBoard
        {
            get { return pdcTemperature; }
        }

        public override string ToString()
        {
            return "Internal Measurement";
        }
    }
}
