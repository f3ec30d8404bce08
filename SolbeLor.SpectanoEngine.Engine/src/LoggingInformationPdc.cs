namespace SolbeLor.SpectanoEngine.Engine
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Holds one PDC log: a calibration record, then a configuration record, then the value records
    /// that follow to the end of the data.
    /// </summary>
    [System.Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LoggingInformationPdc
    {
        /// <summary>
        /// Contains the raw data which was uploaded from the device logging memory.
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// Stays at its default value when the raw data is empty.
        /// </summary>
        private CalibrationLogStruct calibration;

        private ConfigurationLogStruct configPc;

        /// <summary>
        /// Stays null when the constructor received no bytes, and IsSequencevalid then treats it as
        /// an empty array.
        /// </summary>
        private PdcValueLogStruct[] valuesPc;

        /// <summary>
        /// Caches the result of the sequence check the first time it is read.
        /// </summary>
        private bool? isSequenceValid;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingInformationPdc"/> class.
        /// </summary>
        /// <param name="loggingData">The logging data.</param>
        public LoggingInformationPdc(IEnumerable<LoggingData> loggingData)
        {
            // The chunks are joined in the order given before parsing, because the records span
            // chunk boundaries.
            this.rawData = loggingData.SelectMany(l => l.DataBytes).ToArray();
            // ToArray never returns null, so the length test is the check that matters here: empty
            // input leaves all parsed fields unset.
            if (this.rawData != null && this.rawData.Length != 0)
            {
                // This first read of the calibration record is overwritten by the out argument of
                // the fluent chain on the next line.
                this.calibration = EngineHelper.SetStructureBytes<CalibrationLogStruct>(this.rawData);
                // The calls run from the inside out. Calibration is read at the start, the
                // configuration record follows it, and the value records fill the rest.
                EngineHelper.SetArrayFluent<PdcValueLogStruct>(EngineHelper.SetStructureFluent<ConfigurationLogStruct>(EngineHelper.SetStructureFluent<CalibrationLogStruct>(this.rawData, out this.calibration), out this.configPc), out this.valuesPc);
            }
        }

        /// <summary>
        /// Parses the bytes the same way as the LoggingData constructor.
        /// </summary>
        public LoggingInformationPdc(IEnumerable<byte> rawData)
        {
            this.rawData = rawData.ToArray();
            if (this.rawData != null && this.rawData.Length != 0)
            {
                // This assignment is overwritten by the out argument on the following line.
                this.calibration = EngineHelper.SetStructureBytes<CalibrationLogStruct>(this.rawData);
                EngineHelper.SetArrayFluent<PdcValueLogStruct>(EngineHelper.SetStructureFluent<ConfigurationLogStruct>(EngineHelper.SetStructureFluent<CalibrationLogStruct>(this.rawData, out this.calibration), out this.configPc), out this.valuesPc);
            }
        }
        #endregion

        #region Public Properties

        public CalibrationLogStruct Calibration
        {
            get { return this.calibration; }
        }

        public ConfigurationLogStruct ConfigurationPolarization
        {
            get { return this.configPc; }
        }

        public PdcValueLogStruct[] PolarizationValues
        {
            get { return this.valuesPc; }
        }

        /// <summary>
        /// True when each record's logged index equals its position (0, 1, 2, ...). The first
        /// mismatch makes it false, and an empty array counts as valid.
        /// </summary>
        public bool IsSequencevalid
        {
            get
            {
                if (!this.isSequenceValid.HasValue)
                {
                    // The check runs only once, because the arrays are not changed after
                    // construction.
                    int l = this.valuesPc == null ? 0 : this.valuesPc.Length;
                    this.isSequenceValid = true;
                    for (int i = 0; i < l; i++)
                    {
                        if (this.valuesPc[i].LoggedValueIndex != i)
                        {
                            this.isSequenceValid = false;
                            break;
                        }
                    }
                }
                return this.isSequenceValid.Value;
            }
        }

        #endregion

        /// <summary>
        /// Used as the fixed element count when the whole PDC log is marshalled as one structure.
        /// </summary>
        internal const int maxPdcLogData = 20001;

        /// <summary>
        /// The layout of the complete PDC log: calibration, then configuration, then exactly
        /// maxPdcLogData value records.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct PdcLogStruct
        {
            /// <summary>
            /// Calibration of offsat and zero voltage.
            /// </summary>
            private CalibrationLogStruct calibration;

            /// <summary>
            /// Configuration of measurement parameters.
            /// </summary>
            private ConfigurationLogStruct pcConfiguration;

            /// <summary>
            /// List of logged measurement values.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxPdcLogData)]
            private PdcValueLogStruct[] pcValues;

            #region public Properties

            /// <summary>
            /// Calibration of offsat and zero voltage.
            /// </summary>
            /// <value>
            /// The calibraton.
            /// </value>
            public CalibrationLogStruct Calibraton
            {
                get { return this.calibration; }
            }

            /// <summary>
            /// Configuration of measurement parameters.
            /// </summary>
            /// <value>
            /// The configuration polarization.
            /// </value>
            public ConfigurationLogStruct ConfigurationPolarization
            {
                get { return this.pcConfiguration; }
            }

            /// <summary>
            /// List of logged measurement values.
            /// </summary>
            /// <value>
            /// The values polarization.
            /// </value>
            public PdcValueLogStruct[] ValuesPolarization
            {
                get { return this.pcValues; }
            }

            #endregion
        }

        /// <summary>
        /// The field order and the two-byte packing must match the device record. The two-byte
        /// field and the two sbytes together fill four bytes, so the next uint starts on an aligned
        /// offset.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct CalibrationLogStruct
        {
            /// <summary>
            /// Settling time for zero offset voltage calibration.
            /// </summary>
            private uint zeroOffsetVoltageSettlingTime;

            /// <summary>
            /// Duration time for zero offset voltage calibration.
            /// </summary>
            private uint zeroOffsetVoltageCalibrationTime;

            /// <summary>
            /// A placeholder that keeps the following offsets in line with the device layout.
            /// </summary>
            private ushort notUsed;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private sbyte zeroOffsetVoltageCh1;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private sbyte zeroOffsetVoltageCh2;

            /// <summary>
            /// Settling time for zero offset current calibration.
            /// </summary>
            private uint offsetCurrentSettlingTime;

            /// <summary>
            /// Duration time for zero offset current calibration.
            /// </summary>
            private uint offsetCurrentCalibrationTime;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh1_10mA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh1_100uA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh1_1uA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh1_10nA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh2_10mA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh2_100uA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh2_1uA;

            /// <summary>
            /// Measured zero offset input value.
            /// </summary>
            private float offsetCurrentCh2_10nA;

            /// <summary>
            /// The status closes the calibration record, and the configuration record starts
            /// directly after it.
            /// </summary>
            private StatusLogStruct status;

            #region public Properties

            /// <summary>
            /// Zero offset voltage settling time [ms]
            /// </summary>
            /// <value>
            /// The zero offset voltage settling time.
            /// </value>
            public int ZeroOffsetVoltageSettlingTime
            {
                get { return (int)this.zeroOffsetVoltageSettlingTime; }
            }

            /// <summary>
            /// Time [ms] of Zero Offset Voltage Calibration, 5x summed.
            /// </summary>
            /// <value>
            /// The zero offset voltage calibration time.
            /// </value>
            public int ZeroOffsetVoltageCalibrationTime
            {
                get { return (int)this.zeroOffsetVoltageCalibrationTime; }
            }

            /// <summary>
            /// Measured value for Ch1, dec.
            /// </summary>
            /// <value>
            /// The zero offset voltage CH1.
            /// </value>
            public int ZeroOffsetVoltageCh1
            {
                // The signed byte widens to int, keeping negative offsets, e.g. 0xFF reads as -1.
                get { return this.zeroOffsetVoltageCh1; }
            }

            /// <summary>
            /// Measured value for Ch2, dec.
            /// </summary>
            /// <value>
            /// The zero offset voltage CH2.
            /// </value>
            public int ZeroOffsetVoltageCh2
            {
                get { return this.zeroOffsetVoltageCh2; }
            }

            /// <summary>
            /// Zero offset current settling time [ms]
            /// </summary>
            /// <value>
            /// The offset current settling time.
            /// </value>
            public int OffsetCurrentSettlingTime
            {
                get { return (int)this.offsetCurrentSettlingTime; }
            }

            /// <summary>
            /// Time [ms] of Offset Current Calibration, 5x summed.
            /// </summary>
            /// <value>
            /// The offset current calibration time.
            /// </value>
            public int OffsetCurrentCalibrationTime
            {
                get { return (int)this.offsetCurrentCalibrationTime; }
            }

            /// <summary>
            /// Measured value for Ch1 and 10mA signal range. Unit A.
            /// </summary>
            /// <value>
            /// The offset current CH1_10mA.
            /// </value>
            public float OffsetCurrentCh1_10mA
            {
                get { return this.offsetCurrentCh1_10mA; }
            }

            /// <summary>
            /// Gets the offset current CH1_100uA.
            /// </summary>
            /// <value>
            /// The offset current CH1_100uA.
            /// </value>
            public float OffsetCurrentCh1_100uA
            {
                get { return this.offsetCurrentCh1_100uA; }
            }

            /// <summary>
            /// Gets the offset current CH1_1uA.
            /// </summary>
            /// <value>
            /// The offset current CH1_1uA.
            /// </value>
            public float OffsetCurrentCh1_1uA
            {
                get { return this.offsetCurrentCh1_1uA; }
            }

            /// <summary>
            /// Gets the offset current CH1_10nA.
            /// </summary>
            /// <value>
            /// The offset current CH1_10nA.
            /// </value>
            public float OffsetCurrentCh1_10nA
            {
                get { return this.offsetCurrentCh1_10nA; }
            }

            /// <summary>
            /// Gets the offset current CH2_10mA.
            /// </summary>
            /// <value>
            /// The offset current CH2_10mA.
            /// </value>
            public float OffsetCurrentCh2_10mA
            {
                get { return this.offsetCurrentCh2_10mA; }
            }

            /// <summary>
            /// Gets the offset current CH2_100uA.
            /// </summary>
            /// <value>
            /// The offset current CH2_100uA.
            /// </value>
            public float OffsetCurrentCh2_100uA
            {
                get { return this.offsetCurrentCh2_100uA; }
            }

            /// <summary>
            /// Gets the offset current CH2_1uA.
            /// </summary>
            /// <value>
            /// The offset current CH2_1uA.
            /// </value>
            public float OffsetCurrentCh2_1uA
            {
                get { return this.offsetCurrentCh2_1uA; }
            }

            /// <summary>
            /// Gets the offset current CH2_10nA.
            /// </summary>
            /// <value>
            /// The offset current CH2_10nA.
            /// </value>
            public float OffsetCurrentCh2_10nA
            {
                get { return this.offsetCurrentCh2_10nA; }
            }

            public StatusLogStruct StatusAfterCalibration
            {
                get { return this.status; }
            }

            #endregion
        }

        /// <summary>
        /// The configuration record that follows the calibration record in the PDC log.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct ConfigurationLogStruct
        {
            /// <summary>
            /// Settling time [ms]
            /// </summary>
            private uint settlingTime;

            /// <summary>
            /// PDC amplitude, selected [V].
            /// </summary>
            private float amplitude;

            /// <summary>
            /// Slow step speed [ms].
            /// </summary>
            private float slowStepTime;

            /// <summary>
            /// PDC measuement time [ms]
            /// </summary>
            private uint time;

            /// <summary>
            /// Flags, if channel selected or something wrong and so on.
            /// </summary>
            private uint flags;

            #region public Properties

            /// <summary>
            /// Settling time [ms]
            /// </summary>
            /// <value>
            /// The settling time.
            /// </value>
            public int SettlingTime
            {
                get { return (int)this.settlingTime; }
            }

            /// <summary>
            /// PDC amplitude, selected [V].
            /// </summary>
            /// <value>
            /// The amplitude.
            /// </value>
            public float Amplitude
            {
                get { return this.amplitude; }
            }

            /// <summary>
            /// Slow step speed [ms].
            /// </summary>
            /// <value>
            /// The slow step time.
            /// </value>
            public float SlowStepTime
            {
                get { return this.slowStepTime; }
            }

            /// <summary>
            /// PDC measuement time [ms]
            /// </summary>
            /// <value>
            /// The time.
            /// </value>
            public int Time
            {
                get { return (int)this.time; }
            }

            /// <summary>
            /// Gets a value indicating whether [channel1].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [channel1]; otherwise, <c>false</c>.
            /// </value>
            public bool Channel1
            {
                // The flag bits, from high to low: 16 is channel 1, 8 channel 2, 4 input filter
                // channel 1, 2 input filter channel 2, and 1 means made. For example, 0x19 means
                // channel 1 and channel 2 are selected and the record is made.
                get { return (this.flags & 16) != 0; }
            }

            /// <summary>
            /// Gets a value indicating whether [channel2].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [channel2]; otherwise, <c>false</c>.
            /// </value>
            public bool Channel2
            {
                get { return (this.flags & 8) != 0; }
            }

            /// <summary>
            /// Gets a value indicating whether [input filter channel1].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [input filter channel1]; otherwise, <c>false</c>.
            /// </value>
            public bool InputFilterChannel1
            {
                get { return (this.flags & 4) != 0; }
            }

            /// <summary>
            /// Gets a value indicating whether [input filter channel2].
            /// </summary>
            /// <value>
            ///   <c>true</c> if [input filter channel2]; otherwise, <c>false</c>.
            /// </value>
            public bool InputFilterChannel2
            {
                get { return (this.flags & 2) != 0; }
            }

            /// <summary>
            /// Gets a value indicating whether this <see cref="ConfigurationLogStruct"/> is made.
            /// </summary>
            /// <value>
            ///   <c>true</c> if made; otherwise, <c>false</c>.
            /// </value>
            public bool Made
            {
                get { return (this.flags & 1) != 0; }
            }

            #endregion
        }

        /// <summary>
        /// Logged PDC measurement value struct.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct PdcValueLogStruct
        {
            /// <summary>
            /// Comes first in each value record, so a change to its size shifts every value that
            /// follows.
            /// </summary>
            private InternalMeasurementLogStruct internalMeasurement;

            /// <summary>
            /// Logged value index.
            /// </summary>
            private uint loggedValueIndex;

            /// <summary>
            /// Positive peak measured at Channel1, Range 10mA.
            /// </summary>
            private float maxPeak_10mA_Ch1;

            /// <summary>
            /// Positive peak measured at Channel1, Range 100uA.
            /// </summary>
            private float maxPeak_100uA_Ch1;

            /// <summary>
            /// Positive peak measured at Channel1, Range 1uA.
            /// </summary>
            private float maxPeak_1uA_Ch1;

            /// <summary>
            /// Positive peak measured at Channel1, Range 10nA.
            /// </summary>
            private float maxPeak_10nA_Ch1;

            /// <summary>
            /// Negative peak measured at Channel1, Range 10mA.
            /// </summary>
            private float minPeak_10mA_Ch1;

            /// <summary>
            /// Negative peak measured at Channel1, Range 100uA.
            /// </summary>
            private float minPeak_100uA_Ch1;

            /// <summary>
            /// Negative peak measured at Channel1, Range 1uA.
            /// </summary>
            private float minPeak_1uA_Ch1;

            /// <summary>
            /// Negative peak measured at Channel1, Range 10nA.
            /// </summary>
            private float minPeak_10nA_Ch1;

            /// <summary>
            /// Positive peak measured at Channel2, Range 10mA.
            /// </summary>
            private float maxPeak_10mA_Ch2;

            /// <summary>
            /// Positive peak measured at Channel2, Range 100uA.
            /// </summary>
            private float maxPeak_100uA_Ch2;

            /// <summary>
            /// Positive peak measured at Channel2, Range 1uA.
            /// </summary>
            private float maxPeak_1uA_Ch2;

            /// <summary>
            /// Positive peak measured at Channel2, Range 10nA.
            /// </summary>
            private float maxPeak_10nA_Ch2;

            /// <summary>
            /// Negative peak measured at Channel2, Range 10mA.
            /// </summary>
            private float minPeak_10mA_Ch2;

            /// <summary>
            /// Negative peak measured at Channel2, Range 100uA.
            /// </summary>
            private float minPeak_100uA_Ch2;

            /// <summary>
            /// Negative peak measured at Channel2, Range 1uA.
            /// </summary>
            private float minPeak_1uA_Ch2;

            /// <summary>
            /// Negative peak measured at Channel2, Range 10nA.
            /// </summary>
            private float minPeak_10nA_Ch2;

            /// <summary>
            /// The status ends each record, and the next value record starts directly after it.
            /// </summary>
            private StatusLogStruct status;

            #region public Properties

            public InternalMeasurementLogStruct InternalMeasurement
            {
                get { return this.internalMeasurement; }
            }

            public int LoggedValueIndex
            {
                // IsSequencevalid compares this index with the record's position in the array.
                get { return (int)this.loggedValueIndex; }
            }

            public float MaxPeak_10mA_Ch1
            {
                get { return this.maxPeak_10mA_Ch1; }
            }

            public float MaxPeak_100uA_Ch1
            {
                get { return this.maxPeak_100uA_Ch1; }
            }

            public float MaxPeak_1uA_Ch1
            {
                get { return this.maxPeak_1uA_Ch1; }
            }

            public float MaxPeak_10nA_Ch1
            {
                get { return this.maxPeak_10nA_Ch1; }
            }

            public float MinPeak_10mA_Ch1
            {
                get { return this.minPeak_10mA_Ch1; }
            }

            public float MinPeak_100uA_Ch1
            {
                get { return this.minPeak_100uA_Ch1; }
            }

            public float MinPeak_1uA_Ch1
            {
                get { return this.minPeak_1uA_Ch1; }
            }

            public float MinPeak_10nA_Ch1
            {
                get { return this.minPeak_10nA_Ch1; }
            }

            public float MaxPeak_10mA_Ch2
            {
                get { return this.maxPeak_10mA_Ch2; }
            }

            public float MaxPeak_100uA_Ch2
            {
                get { return this.maxPeak_100uA_Ch2; }
            }

            public float MaxPeak_1uA_Ch2
            {
                get { return this.maxPeak_1uA_Ch2; }
            }

            public float MaxPeak_10nA_Ch2
            {
                get { return this.maxPeak_10nA_Ch2; }
            }

            public float MinPeak_10mA_Ch2
            {
                get { return this.minPeak_10mA_Ch2; }
            }

            public float MinPeak_100uA_Ch2
            {
                get { return this.minPeak_100uA_Ch2; }
            }

            public float MinPeak_1uA_Ch2
            {
                get { return this.minPeak_1uA_Ch2; }
            }

            public float MinPeak_10nA_Ch2
            {
                get { return this.minPeak_10nA_Ch2; }
            }

            public StatusLogStruct Status
            {
                get { return this.status; }
            }

            #endregion
            public override string ToString()
            {
                return string.Format("Logged value index = {0}", this.loggedValueIndex);
            }
        }
    }
}
