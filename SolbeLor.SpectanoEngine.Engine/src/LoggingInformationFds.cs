namespace SolbeLor.SpectanoEngine.Engine
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using SolbeLor.SpectanoEngine.Common.Data;
    using SolbeLor.SpectanoEngine.Common.Units;

    /// <summary>
    /// Eine Messung ist in der Klasse in eine Liste aufgeteilt. Es gibt eine Pause, Ranging, Kalibration und die eigentliche Messungen.
    /// </summary>
    [System.Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class LoggingInformationFds
    {
        /// <summary>
        /// Gibt die Blockgröße in Bytes an.
        /// </summary>
        private const int blockSize = 316;

        /// <summary>
        /// Contains the raw data which was uploaded from the device logging memory.
        /// </summary>
        private byte[] rawData;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingInformationFds"/> class.
        /// </summary>
        /// <param name="loggingData">The logging data.</param>
        public LoggingInformationFds(IEnumerable<LoggingData> loggingData)
        {
            // The uploaded chunks are concatenated in the order given, so a block may span two
            // chunks; splitting happens only after the whole stream is joined.
            this.rawData = loggingData.SelectMany(l => l.DataBytes).ToArray();
            // Blocks are parsed once here, so Blocks and PointsCount never reflect later changes
            // to the source sequence.
            this.SetBlocks();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggingInformationFds"/> class.
        /// </summary>
        /// <param name="rawData">The raw data.</param>
        public LoggingInformationFds(IEnumerable<ushort> rawData)
        {
            // BitConverter uses the machine's byte order, which is little-endian on the usual .NET
            // Framework platforms, so each ushort becomes its low byte followed by its high byte.
            this.rawData = rawData.SelectMany(u => System.BitConverter.GetBytes(u)).ToArray();
            this.SetBlocks();
        }

        /// <summary>
        /// Each uint is expanded to four bytes in machine byte order and the result is parsed like
        /// any other raw stream.
        /// </summary>
        public LoggingInformationFds(IEnumerable<uint> rawData)
        {
            this.rawData = rawData.SelectMany(u => System.BitConverter.GetBytes(u)).ToArray();
            this.SetBlocks();
        }

        /// <summary>
        /// The byte sequence is copied into a new array, so the caller may reuse or change its own
        /// buffer afterwards.
        /// </summary>
        public LoggingInformationFds(IEnumerable<byte> rawData)
        {
            this.rawData = rawData.ToArray();
            this.SetBlocks();
        }

        /// <summary>
        /// Gets the count of the measuring points.
        /// </summary>
        /// <value>
        /// Anzahl der Messpunkte.
        /// </value>
        public int PointsCount
        {
            // Counts only the complete, non-empty blocks kept by SetBlocks, not the raw byte
            // length divided by the block size.
            get { return this.Blocks.Length; }
        }

        /// <summary>
        /// Set once by SetBlocks during construction; each element is a copy of the parsed
        /// structure.
        /// </summary>
        public FdsLogStruct[] Blocks { get; private set; }

        /// <summary>
        /// The first all-zero block ends the log: it and every block after it are dropped even if
        /// later blocks hold data. An empty input gives an empty array.
        /// </summary>
        private void SetBlocks()
        {
            // The order of the steps matters. Splitting comes first, then the cut at the first
            // zero block, then the mapping of each 316-byte slice onto FdsLogStruct.
            this.Blocks = this.SplitIntoBlocks()
                .TakeWhile(b => !b.All(bt => bt == 0))
                .Select(b => EngineHelper.SetStructureBytes<FdsLogStruct>(b)).ToArray();
        }

        /// <summary>
        /// Splits the array into array of 316 same size byte arrays. The order of the arrays is maintained.
        /// </summary>
        /// <returns>Array of Arrays of 316 bytes.</returns>
        private IEnumerable<byte[]> SplitIntoBlocks()
        {
            // A trailing partial group ends the sequence. For example, 700 bytes give two blocks
            // of 316 bytes, and the last 68 bytes are ignored.
            return this.rawData.SplitIntoGroups(LoggingInformationFds.blockSize).TakeWhile(b => b.Length == LoggingInformationFds.blockSize);
        }

        /// <summary>
        /// Pack = 1 leaves no padding between the members. The member order and sizes must match
        /// the device's block layout byte for byte, because reordering or adding a member shifts
        /// every following value.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct FdsLogStruct
        {
            /// <summary>
            /// Index des FDS-Loggingblocks
            /// </summary>
            private uint attempt;

            /// <summary>
            /// Entspricht der Struktur LOGFDS_MEASUREMENT_INTERNAL_STR. Nur intern.
            /// </summary>
            private InternalMeasurementLogStruct internalMeasurement;

            /// <summary>
            /// Aus Messung zutreffende Logdaten gefüllt.
            /// </summary>
            private RangingLogStruct ranging;

            /// <summary>
            /// Aus Messung zutreffende Logdaten gefüllt.
            /// </summary>
            private CalibrationLogStruct calibration;

            /// <summary>
            /// Aus Messung zutreffende Logdaten gefüllt.
            /// </summary>
            private MeasurementLogStruct measurement;

            /// <summary>
            /// Informationen zum Pausieren vor der Messung.
            /// </summary>
            private PauseStruct pause;

            #region public Properties

            /// <summary>
            /// <para>This member is zero based counter that is incremented during the execution of a measurement, calibration or ranging when the FDS is running in permanent logging mode.</para>
            /// <para>The attempt counter will be set zero at the start of a measurement, calibration or ranging.</para>
            /// </summary>
            /// <value>
            /// The attempt.
            /// </value>
            public ushort Attempt
            {
                // Only the low 16 bits of the stored 32-bit counter are returned, so a value above
                // 65535 wraps. For example, 65537 reads as 1.
                get { return (ushort)this.attempt; }
            }

            /// <summary>
            /// Internes Messungs-Structure, nur für interne Zwecken.
            /// </summary>
            /// <value>
            /// The internal measurement.
            /// </value>
            public InternalMeasurementLogStruct InternalMeasurement
            {
                get { return this.internalMeasurement; }
            }

            /// <summary>
            /// Wird ausgefüllt, wenn automatisches Ranging angewendet wurde.
            /// </summary>
            /// <value>
            /// The ranging.
            /// </value>
            public RangingLogStruct Ranging
            {
                get { return this.ranging; }
            }

            /// <summary>
            /// Wird ausgefüllt, wenn automatische Kalibration angewendet wurde.
            /// </summary>
            /// <value>
            /// The calibration.
            /// </value>
            public CalibrationLogStruct Calibration
            {
                get { return this.calibration; }
            }

            public MeasurementLogStruct Measurement
            {
                get { return this.measurement; }
            }

            public bool PauseMade
            {
                get { return this.pause.PauseMade; }
            }

            public int PauseTime
            {
                get { return this.pause.PauseTime; }
            }

            #endregion

            /// <summary>
            /// Used as the display text of a block: the channel and frequency of the measurement
            /// part, with the frequency formatted to four digits.
            /// </summary>
            public override string ToString()
            {
                // Reads only the measurement section; the ranging and calibration sections of the
                // same block are not shown here.
                return string.Format("CH{0}: {1}", this.measurement.Channel, ValueWithUnit.Format(this.measurement.Source.Frequency, "Hz", 4));
            }
        }

        /// <summary>
        /// A Pack of 32 does not add padding beyond each member's natural alignment, so the three
        /// floats and the bool follow one another. When these structures are marshalled, bool is
        /// treated as a four-byte value by default.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 32)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct SourceLogStruct
        {
            /// <summary>
            /// Frequency for measurement. Unit Hz.
            /// </summary>
            private float frequency;

            /// <summary>
            /// Amplitude for measurement. Unit V.
            /// </summary>
            private float amplitude;

            /// <summary>
            /// Normalization factor. The selected amplitude has been corrected with this value.
            /// </summary>
            private float correctionFactor;

            /// <summary>
            /// High impedance output mode. The output amplitude has to be corrected with real input impedance of the DUT.
            /// </summary>
            private bool highImpedance;

            #region public Properties

            public float Frequency
            {
                get { return this.frequency; }
            }

            public float Amplitude
            {
                get { return this.amplitude; }
            }

            public float CorrectionFactor
            {
                get { return this.correctionFactor; }
            }

            public bool HighImpedance
            {
                get { return this.highImpedance; }
            }

            #endregion

            /// <summary>
            /// The correction factor is printed as a plain number because it has no unit.
            /// </summary>
            public override string ToString()
            {
                return string.Format("f={0}, amp.={1}, corr.factor={2}, high.imp={3}", ValueWithUnit.Format(this.frequency, "Hz"), ValueWithUnit.Format(this.amplitude, "V"), this.correctionFactor, this.highImpedance);
            }
        }

        /// <summary>
        /// The whole signal-path report is one 32-bit word, and the properties below pick single
        /// bit fields out of it.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct SignalPathLogStruct
        {
            /// <summary>
            /// Struktur von <c>signalPathReport</c> von der Firmware.
            /// </summary>
            private uint value;

            /// <summary>
            /// The index is the four-bit range field, so all 16 values from 0 to 15 map to an
            /// entry. The table must keep exactly 16 entries in this order.
            /// </summary>
            private static string[] ranges = new[] { "50mA", "7mA", "1mA", "140µA", "20µA", "2.8µA", "400nA / 416nA", "57nA / 59nA", "8nA", "1.2nA", "1mA LPF", "140µA LPF", "20µA LPF", "2.8µA LPF", "400nA LPF", "57nA LPF" };

            /// <summary>
            /// This table has six entries while Path_Num can yield 0 to 7; Path returns the raw
            /// number and never indexes this table.
            /// </summary>
            private static string[] path = new[] { "default", "source calibration signal path", "FDS signal path CH1", "FDS signal path CH2", "FDS calibration signal path", "PDC signal path" };

            /// <summary>
            /// Bits 8 to 10 of the report. For example, 0x0530 gives (0x05 &amp; 7) = 5.
            /// </summary>
            private byte Path_Num
            {
                get { return (byte)((this.value >> 8) & 7); } // Path 5 = PDC
            }

            /// <summary>
            /// Bits 4 to 7 of the report. For example, 0x0530 gives 3, which is the "140µA" entry
            /// of ranges.
            /// </summary>
            private byte Range_Num
            {
                get { return (byte)((this.value >> 4) & 0x0F); }
            }

            #region public Properties

            public string Path
            {
                // Returns the path number as text, not a name from the path table.
                get { return this.Path_Num.ToString(); }
            }

            public string Range
            {
                // Prints the name first and then the index, e.g. "140µA (3)". The four-bit mask
                // keeps the index inside the 16-entry table.
                get { return string.Format("{1} ({0})", this.Range_Num, LoggingInformationFds.SignalPathLogStruct.ranges[this.Range_Num]); }
            }

            /// <summary>
            /// Bit 3 of the report.
            /// </summary>
            public bool LowFrequencyPath
            {
                get { return ((this.value >> 3) & 1) != 0; }
            }

            public bool LowFrequencyAttenuator
            {
                get { return ((this.value >> 2) & 1) != 0; }
            }

            public bool SignalAttenuator
            {
                get { return ((this.value >> 1) & 1) != 0; }
            }

            /// <summary>
            /// Bits 0 to 2 are single flags: reference attenuator, signal attenuator and
            /// low-frequency attenuator, from bit 0 upwards.
            /// </summary>
            public bool ReferenceAttenuator
            {
                get { return (this.value & 1) != 0; }
            }

            #endregion

            public override string ToString()
            {
                return string.Format("Path={0}, Range={1}, LowFrequencyPath={2}", this.Path, this.Range, this.LowFrequencyPath);
            }
        }

        /// <summary>
        /// Ranging section of a block, stored in device field order with no padding.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct RangingLogStruct
        {
            private SourceLogStruct source;

            /// <summary>
            /// Settlemetime in ms.
            /// </summary>
            private uint settlingTime;

            /// <summary>
            /// Automatic ranging calculated time [ms] for full range. One range more than required!
            /// </summary>
            private uint rangingTime;

            /// <summary>
            /// Signal path selected for measurement.
            /// </summary>
            private SignalPathLogStruct usedSignalPath;

            /// <summary>
            /// Signal path selected for Ranging.
            /// </summary>
            private SignalPathLogStruct selectedSignalPath;

            /// <summary>
            /// Output from device. Channel and if ranging was made.
            /// </summary>
            private uint channelAndRangingMade;

            /// <summary>
            /// Measured positive peak value at reference channel.
            /// </summary>
            private float posPeakReferenceValue;

            /// <summary>
            /// Measured negative peak value at reference channel.
            /// </summary>
            private float negPeakReferenceValue;

            /// <summary>
            /// Measured positive peak value at signal channel.
            /// </summary>
            private float posPeakSignalValue;

            /// <summary>
            /// Measured negative peak value at signal channel.
            /// </summary>
            private float negPeakSignalValue;

            /// <summary>
            /// Measured positive peak value at reference channel including peak detector and dcso.
            /// </summary>
            private float posPeakFastPeakDetectorValue;

            /// <summary>
            /// Measured negative peak value at reference channel including peak detector and dcso.
            /// </summary>
            private float negPeakFastPeakDetectorValue;

            /// <summary>
            /// Kein Fehler passiert.
            /// </summary>
            private StatusLogStruct status;

            #region public Properties

            public SourceLogStruct Source
            {
                get { return this.source; }
            }

            /// <summary>
            /// Settlemetime in ms.
            /// </summary>
            public int SetSettlingTime
            {
                // The device value is unsigned, and values above int.MaxValue turn negative after
                // this cast.
                get { return (int)this.settlingTime; }
            }

            /// <summary>
            /// Automatic wait time [ms] before valid measurement values are expected due to source signal path settlements.
            /// </summary>
            public int EffectiveRangingTime
            {
                // The raw ranging time, returned under a different name than the field.
                get { return (int)this.rangingTime; }
            }

            /// <summary>
            /// Signal path selected for measurement.
            /// </summary>
            public SignalPathLogStruct SignalPathUsedForRanging
            {
                // The property names swap the meanings of the field comments: the path logged as
                // used for measurement is returned as the path used for ranging.
                get { return this.usedSignalPath; }
            }

            /// <summary>
            /// Signal path selected for Ranging.
            /// </summary>
            public SignalPathLogStruct SignalPathSelectedForRanging
            {
                get { return this.selectedSignalPath; }
            }

            /// <summary>
            /// Bit 1 selects the channel: when it is set the channel is 2, otherwise it is 1. Bit 0
            /// is read separately by RangingMade.
            /// </summary>
            public byte Channel
            {
                // For example, 3 gives channel 2 with ranging made, and 0 gives channel 1 without
                // ranging.
                get { return (byte)((this.channelAndRangingMade & 2) > 0 ? 2 : 1); }
            }

            public bool RangingMade
            {
                get { return (this.channelAndRangingMade & 1) != 0; }
            }

            public float PeakReferenceValuePos
            {
                get { return this.posPeakReferenceValue; }
            }

            public float PeakReferenceValueNeg
            {
                get { return this.negPeakReferenceValue; }
            }

            public float PeakSignalValuePos
            {
                get { return this.posPeakSignalValue; }
            }

            public float PeakSignalValueNeg
            {
                get { return this.negPeakSignalValue; }
            }

            public float PeakFastPeakDetectorValuePos
            {
                get { return this.posPeakFastPeakDetectorValue; }
            }

            public float PeakFastPeakDetectorValueNeg
            {
                get { return this.negPeakFastPeakDetectorValue; }
            }

            /// <summary>
            /// Wird ausgefüllt, wenn automatisches Ranging angewendet wurde.
            /// </summary>
            /// <value>
            /// The status.
            /// </value>
            public StatusLogStruct StatusAfterAutoRanging
            {
                get { return this.status; }
            }

            #endregion

            public override string ToString()
            {
                return "Ranging";
            }
        }

        /// <summary>
        /// Pack = 2 caps alignment at two bytes, so the four-byte fields start on even offsets and
        /// no four-byte padding is inserted.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct CalibrationLogStruct
        {
            /// <summary>
            /// Source parameter used for calibration.
            /// </summary>
            private SourceLogStruct source;

            /// <summary>
            /// Settlemetime [ms] for shortcutted DUTs. This waiting time will executed after allowing input relais unplugged.
            /// </summary>
            private uint settlingTime;

            /// <summary>
            /// Calculated time [ms] for full calibration (transient phase). This waiting time will executed after closing output relais.
            /// </summary>
            private uint transientTime;

            /// <summary>
            /// Calculated time [ms] for shortcutted DUTs calibration. This waiting time will executed after allowing FDS input S- and S+.
            /// </summary>
            private uint time;

            /// <summary>
            /// Selected signal path for source.
            /// </summary>
            private SignalPathLogStruct usedSignalPath;

            /// <summary>
            /// Output from device. Channel and if calibration was made.
            /// </summary>
            private uint channelAndCalibrationMade;

            /// <summary>
            /// Measured positive peak value at reference channel.
            /// </summary>
            private float posPeakReferenceValue;

            /// <summary>
            /// Measured negative peak value at reference channel.
            /// </summary>
            private float negPeakReferenceValue;

            /// <summary>
            /// Measured positive peak value at signal channel.
            /// </summary>
            private float posPeakSignalValue;

            /// <summary>
            /// Measured negative peak value at signal channel.
            /// </summary>
            private float negPeakSignalValue;

            /// <summary>
            /// Measured rms value for reference.
            /// </summary>
            private float rmsBasicReferenceValue;

            /// <summary>
            /// Measured rms value for signal.
            /// </summary>
            private float rmsBasicSignalValue;

            /// <summary>
            /// Measured gain calibration factor real part.
            /// </summary>
            private float gainReal;

            /// <summary>
            /// Measured gain calibration factor imag part.
            /// </summary>
            private float gainImag;

            /// <summary>
            /// Kein Fehler passiert.
            /// </summary>
            private StatusLogStruct status;

            #region public Properies

            public SourceLogStruct Source
            {
                get { return this.source; }
            }

            /// <summary>
            /// Settlemetime [ms] for shortcutted DUTs. This waiting time will executed after allowing input relais unplugged.
            /// </summary>
            public int SetSettlingTime
            {
                get { return (int)this.settlingTime; }
            }

            /// <summary>
            /// Automatic wait time [ms] before valid measurement values are expected due to source signal path settlements with closed output relais (see phase 2).
            /// </summary>
            public int EffectiveTransientTime
            {
                get { return (int)this.transientTime; }
            }

            /// <summary>
            /// Automatic wait time [ms] before valid measurement values are expected due to source signal path settlements with shortcut (see phase 4).
            /// </summary>
            public int EffectiveCalibrationTime
            {
                // Returns the field named time. The comment on that field calls it the shortcut
                // calibration time.
                get { return (int)this.time; }
            }

            /// <summary>
            /// Signal path selected for measurement.
            /// </summary>
            public SignalPathLogStruct SignalPathUsedForCalibration
            {
                get { return this.usedSignalPath; }
            }

            /// <summary>
            /// Same bit layout as in ranging: bit 1 is the channel (2 if set) and bit 0 means
            /// calibration was made.
            /// </summary>
            public byte Channel
            {
                get { return (byte)((this.channelAndCalibrationMade & 2) > 0 ? 2 : 1); }
            }

            public bool CalibrationMade
            {
                get { return (this.channelAndCalibrationMade & 1) != 0; }
            }

            public float PeakReferenceValuePos
            {
                get { return this.posPeakReferenceValue; }
            }

            public float PeakReferenceValueNeg
            {
                get { return this.negPeakReferenceValue; }
            }

            public float PeakSignalValuePos
            {
                get { return this.posPeakSignalValue; }
            }

            public float PeakSignalValueNeg
            {
                get { return this.negPeakSignalValue; }
            }

            /// <summary>
            /// Wird ausgefüllt, wenn automatische Kalibration angewendet wurde.
            /// </summary>
            /// <value>
            /// The status.
            /// </value>
            public StatusLogStruct StatusAfterCalibration
            {
                get { return this.status; }
            }

            #endregion

            public override string ToString()
            {
                return "Calibration";
            }
        }

        /// <summary>
        /// Measurement section of a block. It keeps the same field order as the device record, and
        /// the complex values are stored as separate real and imaginary floats.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct MeasurementLogStruct
        {
            /// <summary>
            /// Source parameter parameter selected for measurement.
            /// </summary>
            private SourceLogStruct source;

            /// <summary>
            /// Settlemetime in ms.
            /// </summary>
            private uint settlingTime;

            /// <summary>
            /// Automatic wait time [ms] before valid measurement values are expected due to source signal path settlements.
            /// </summary>
            private uint transientTime;

            /// <summary>
            /// Automatic wait time [ms] before valid calibration factors are expected due to required signal phase difference observation in case of low frequency measurement.
            /// </summary>
            private uint time;

            /// <summary>
            /// Signal path selected for measurement
            /// </summary>
            private SignalPathLogStruct usedSignalPath;

            /// <summary>
            /// Output from device. Channel and if measurement was successful.
            /// </summary>
            private uint channelAndMeasurementMade;

            /// <summary>
            /// Measured positive peak value at reference channel.
            /// </summary>
            private float posPeakReferenceValue;

            /// <summary>
            /// Measured negative peak value at reference channel.
            /// </summary>
            private float negPeakReferenceValue;

            /// <summary>
            /// Measured positive peak value at signal channel.
            /// </summary>
            private float posPeakSignalValue;

            /// <summary>
            /// Measured negative peak value at signal channel.
            /// </summary>
            private float negPeakSignalValue;

            /// <summary>
            /// Measured positive peak value at reference channel including peak detector and dcso.
            /// </summary>
            private float posPeakFastPeakDetectorValue;

            /// <summary>
            /// Measured negative peak value at reference channel including peak detector and dcso.
            /// </summary>
            private float negPeakFastPeakDetectorValue;

            /// <summary>
            /// Measured rms value for reference.
            /// </summary>
            private float rmsBasicReferenceValue;

            /// <summary>
            /// Measured rms value for signal.
            /// </summary>
            private float rmsBasicSignalValue;

            /// <summary>
            /// Measured dc value of signal after removing relevant AC component.
            /// </summary>
            private float dcSignalValue;

            /// <summary>
            /// Measured rms value for signal after removing relevant AC component.
            /// </summary>
            private float rmsSignalValue;

            /// <summary>
            /// Uncorrected measured gain real part. Including channel transfer function.
            /// </summary>
            private float uncorrectedGainReal;

            /// <summary>
            /// Uncorrected measured gain imag part. Including channel transfer function.
            /// </summary>
            private float uncorrectedGainImag;

            /// <summary>
            /// Complex calibration factor for measurement (normalization / offset compensation) real part.
            /// </summary>
            private float usedCalibrationFactorGainReal;

            /// <summary>
            /// Complex calibration factor for measurement (normalization / offset compensation) imag part.
            /// </summary>
            private float usedCalibrationFactorGainImag;

            /// <summary>
            /// Corrected measured gain. Channel transfer function eliminated during normalization of the channels.
            /// </summary>
            private float correctedGainReal;

            /// <summary>
            /// Corrected measured gain. Channel transfer function eliminated during normalization of the channels.
            /// </summary>
            private float correctedGainImag;

            /// <summary>
            /// Complex impedance of DUT's reference resistor real part.
            /// </summary>
            private float correctedZvrReal;

            /// <summary>
            /// Complex impedance of DUT's reference resistor imag part.
            /// </summary>
            private float correctedZvrImag;

            /// <summary>
            /// Complex impedance of DUT real part.
            /// </summary>
            private float correctedZiReal;

            /// <summary>
            /// Complex impedance of DUT imag part.
            /// </summary>
            private float correctedZiImag;

            /// <summary>
            /// Complex impedance of DUT real part.
            /// </summary>
            private float zRealDut;

            /// <summary>
            /// Complex impedance of DUT imag part.
            /// </summary>
            private float zImagDut;

            /// <summary>
            /// Kein Fehler passiert.
            /// </summary>
            private StatusLogStruct status;

            #region public Properies

            public SourceLogStruct Source
            {
                get { return this.source; }
            }

            public int SetSettlingTime
            {
                get { return (int)this.settlingTime; }
            }

            /// <summary>
            /// Returns the transient time field under the name EffectiveMeasurementTime.
            /// </summary>
            public int EffectiveMeasurementTime
            {
                get { return (int)this.transientTime; }
            }

            public int EffectiveCalibrationTime
            {
                get { return (int)this.time; }
            }

            public byte Channel
            {
                // Bit 1 gives channel 2 when set, otherwise channel 1. Bit 0 is read by
                // MeasurementMade.
                get { return (byte)((this.channelAndMeasurementMade & 2) > 0 ? 2 : 1); }
            }

            public bool MeasurementMade
            {
                get { return (this.channelAndMeasurementMade & 1) != 0; }
            }

            public float PeakReferenceValuePos
            {
                get { return this.posPeakReferenceValue; }
            }

            public float PeakReferenceValueNeg
            {
                get { return this.negPeakReferenceValue; }
            }

            public float PeakSignalValuePos
            {
                get { return this.posPeakSignalValue; }
            }

            public float PeakSignalValueNeg
            {
                get { return this.negPeakSignalValue; }
            }

            public float PeakFastPeakDetectorValuePos
            {
                get { return this.posPeakFastPeakDetectorValue; }
            }

            public float PeakFastPeakDetectorValueNeg
            {
                get { return this.negPeakFastPeakDetectorValue; }
            }

            public float UncorrectedFdsGainReal
            {
                get { return this.uncorrectedGainReal; }
            }

            public float UncorrectedFdsGainImag
            {
                get { return this.uncorrectedGainImag; }
            }

            public float UsedCalibrationFactorOfFdsGainReal
            {
                get { return this.usedCalibrationFactorGainReal; }
            }

            public float UsedCalibrationFactorOfFdsGainImag
            {
                get { return this.usedCalibrationFactorGainImag; }
            }

            public float CorrectedFdsGainReal
            {
                get { return this.correctedGainReal; }
            }

            public float CorrectedFdsGainImag
            {
                get { return this.correctedGainImag; }
            }

            /// <summary>
            /// Z_vr, invert
            /// </summary>
            /// <value>
            /// The corrected FDS zvr real.
            /// </value>
            public float CorrectedFdsZvrReal
            {
                get { return this.correctedZvrReal; }
            }

            /// <summary>
            /// Z_vr, invert
            /// </summary>
            /// <value>
            /// The corrected FDS zvr imag.
            /// </value>
            public float CorrectedFdsZvrImag
            {
                get { return this.correctedZvrImag; }
            }

            /// <summary>
            /// Zi real
            /// </summary>
            /// <value>
            /// The corrected FDS zi real.
            /// </value>
            public float CorrectedFdsZiReal
            {
                get { return this.correctedZiReal; }
            }

            /// <summary>
            /// Zi imag
            /// </summary>
            /// <value>
            /// The corrected FDS zi imag.
            /// </value>
            public float CorrectedFdsZiImag
            {
                get { return this.correctedZiImag; }
            }

            /// <summary>
            /// Z, DUT invert
            /// </summary>
            /// <value>
            /// The FDS impedance real.
            /// </value>
            public float FdsImpedanceReal
            {
                get { return this.zRealDut; }
            }

            /// <summary>
            /// Z, DUT invert
            /// </summary>
            /// <value>
            /// The FDS impedance imag.
            /// </value>
            public float FdsImpedanceImag
            {
                get { return this.zImagDut; }
            }

            /// <summary>
            /// Wird ausgefüllt, wenn automatische Kalibration angewendet wurde.
            /// </summary>
            /// <value>
            /// The status.
            /// </value>
            public StatusLogStruct StatusAfterAutoRanging
            {
                get { return this.status; }
            }

            #endregion

            public override string ToString()
            {
                return "Measurement";
            }
        }

        /// <summary>
        /// The bool counts as four bytes when marshalled, so pauseTime follows it at an aligned
        /// offset.
        /// </summary>
        [System.Serializable]
        [StructLayout(LayoutKind.Sequential, Pack = 32)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public struct PauseStruct
        {
            /// <summary>
            /// Pause has been made before measurement.
            /// </summary>
            private bool pauseMade;

            /// <summary>
            /// Pause [ms] for thermal settlements.
            /// </summary>
            private uint pauseTime;

            #region public Properties

            public bool PauseMade
            {
                get { return this.pauseMade; }
            }

            public int PauseTime
            {
                // An unsigned device value; values above int.MaxValue become negative.
                get { return (int)this.pauseTime; }
            }

            #endregion
        }
    }
}
