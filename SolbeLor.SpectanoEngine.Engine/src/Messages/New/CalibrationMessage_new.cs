/*
 * Converts calibration records between their object form and packed binary structs, and frames
 * them as device messages. Each struct here copies its values from a data object in its
 * constructor, and GetData builds a new object from the same fields. CalibrationMessage uses its
 * calibration data type to choose the data class and the struct. GetMessageData writes a 512-byte
 * frame of header, data and CRC, and SetMessageData parses such a frame back into a struct and a
 * content object. RequestCalibrationDataMessage builds the short 8-byte request that names which
 * calibration data type is wanted.
 */
#region using
using System;
using System.Linq;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

#endregion

namespace SolbeLor.SpectanoEngine.Engine.Messages.New
{
    /// <summary>
    /// Holds six calibration points of five floats each: a calibration frequency value, then Zvr
    /// and Zi as real and imaginary pairs. That is 30 floats, or 120 bytes. With sequential layout
    /// and Pack = 2 the declaration order is the byte order, so reordering fields changes the
    /// binary form.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
    internal struct FdsRangeCalibrationStruct
    {
        public float CalibrationFrequency0;
        public float ZvrReal0;
        public float ZvrImag0;
        public float ZiReal0;
        public float ZiImag0;
        public float CalibrationFrequency1;
        public float ZvrReal1;
        public float ZvrImag1;
        public float ZiReal1;
        public float ZiImag1;
        public float CalibrationFrequency2;
        public float ZvrReal2;
        public float ZvrImag2;
        public float ZiReal2;
        public float ZiImag2;
        public float CalibrationFrequency3;
        public float ZvrReal3;
        public float ZvrImag3;
        public float ZiReal3;
        public float ZiImag3;
        public float CalibrationFrequency4;
        public float ZvrReal4;
        public float ZvrImag4;
        public float ZiReal4;
        public float ZiImag4;
        public float CalibrationFrequency5;
        public float ZvrReal5;
        public float ZvrImag5;
        public float ZiReal5;
        public float ZiImag5;

        /// <summary>
        /// Copies point N of the argument into the five fields ending in N, using the same grouping
        /// that GetData uses to rebuild the points.
        /// </summary>
        public FdsRangeCalibrationStruct(FdsRangeCalibrationData rangeCalibrationData)
        {
            CalibrationFrequency0 = rangeCalibrationData.CalibrationFrequency0.CalFreq;
            ZvrReal0 = rangeCalibrationData.CalibrationFrequency0.Zvr_Real;
            ZvrImag0 = rangeCalibrationData.CalibrationFrequency0.Zvr_Imag;
            ZiReal0 = rangeCalibrationData.CalibrationFrequency0.Zi_Real;
            ZiImag0 = rangeCalibrationData.CalibrationFrequency0.Zi_Imag;

            CalibrationFrequency1 = rangeCalibrationData.CalibrationFrequency1.CalFreq;
            ZvrReal1 = rangeCalibrationData.CalibrationFrequency1.Zvr_Real;
            ZvrImag1 = rangeCalibrationData.CalibrationFrequency1.Zvr_Imag;
            ZiReal1 = rangeCalibrationData.CalibrationFrequency1.Zi_Real;
            ZiImag1 = rangeCalibrationData.CalibrationFrequency1.Zi_Imag;

            CalibrationFrequency2 = rangeCalibrationData.CalibrationFrequency2.CalFreq;
            ZvrReal2 = rangeCalibrationData.CalibrationFrequency2.Zvr_Real;
            ZvrImag2 = rangeCalibrationData.CalibrationFrequency2.Zvr_Imag;
            ZiReal2 = rangeCalibrationData.CalibrationFrequency2.Zi_Real;
            ZiImag2 = rangeCalibrationData.CalibrationFrequency2.Zi_Imag;

            CalibrationFrequency3 = rangeCalibrationData.CalibrationFrequency3.CalFreq;
            ZvrReal3 = rangeCalibrationData.CalibrationFrequency3.Zvr_Real;
            ZvrImag3 = rangeCalibrationData.CalibrationFrequency3.Zvr_Imag;
            ZiReal3 = rangeCalibrationData.CalibrationFrequency3.Zi_Real;
            ZiImag3 = rangeCalibrationData.CalibrationFrequency3.Zi_Imag;

            CalibrationFrequency4 = rangeCalibrationData.CalibrationFrequency4.CalFreq;
            ZvrReal4 = rangeCalibrationData.CalibrationFrequency4.Zvr_Real;
            ZvrImag4 = rangeCalibrationData.CalibrationFrequency4.Zvr_Imag;
            ZiReal4 = rangeCalibrationData.CalibrationFrequency4.Zi_Real;
            ZiImag4 = rangeCalibrationData.CalibrationFrequency4.Zi_Imag;

            CalibrationFrequency5 = rangeCalibrationData.CalibrationFrequency5.CalFreq;
            ZvrReal5 = rangeCalibrationData.CalibrationFrequency5.Zvr_Real;
            ZvrImag5 = rangeCalibrationData.CalibrationFrequency5.Zvr_Imag;
            ZiReal5 = rangeCalibrationData.CalibrationFrequency5.Zi_Real;
            ZiImag5 = rangeCalibrationData.CalibrationFrequency5.Zi_Imag;
        }

        /// <summary>
        /// Rebuilds the data object from the 30 floats, passing each group to CalFreqData as
        /// frequency, Zvr real, Zvr imag, Zi real, Zi imag; that order must match the CalFreqData
        /// constructor's parameters or values land in the wrong members.
        /// </summary>
        public FdsRangeCalibrationData GetData()
        {
            return new FdsRangeCalibrationData
                       {
                           CalibrationFrequency0 = new CalFreqData(CalibrationFrequency0, ZvrReal0, ZvrImag0, ZiReal0, ZiImag0),
                           CalibrationFrequency1 = new CalFreqData(CalibrationFrequency1, ZvrReal1, ZvrImag1, ZiReal1, ZiImag1),
                           CalibrationFrequency2 = new CalFreqData(CalibrationFrequency2, ZvrReal2, ZvrImag2, ZiReal2, ZiImag2),
                           CalibrationFrequency3 = new CalFreqData(CalibrationFrequency3, ZvrReal3, ZvrImag3, ZiReal3, ZiImag3),
                           CalibrationFrequency4 = new CalFreqData(CalibrationFrequency4, ZvrReal4, ZvrImag4, ZiReal4, ZiImag4),
                           CalibrationFrequency5 = new CalFreqData(CalibrationFrequency5, ZvrReal5, ZvrImag5, ZiReal5, ZiImag5),
                       };
        }
    }

    /// <summary>
    /// Binary form of the PDC calibration: four range blocks of 8 floats (32 bytes each), then the
    /// two dynamic gain factors and the input resistance, so 128 + 12 = 140 bytes, which fits the
    /// 502-byte data area that CalibrationMessage reads. Declaration order sets the byte layout.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
    internal struct PdcCalibrationStruct : ICalibrationMessageDataStruct
    {
        #region Fields

        /// <summary>
        /// Blocks 0 to 3 hold the 20 mA, 100 uA, 1 uA and 10 nA ranges in that order, as the
        /// constructor maps them; GetData must use the same mapping.
        /// </summary>
        private PdcRangeCalibrationStruct block0;
        private PdcRangeCalibrationStruct block1;
        private PdcRangeCalibrationStruct block2;
        private PdcRangeCalibrationStruct block3;

        private float dynamicGainFactor0;
        private float dynamicGainFactor1;

        private float pdcInputResistance;

        #endregion

        /// <summary>
        /// Maps range 0 of the data object to block0 and so on up to range 3 to block3; each nested
        /// constructor copies that range's eight values.
        /// </summary>
        public PdcCalibrationStruct(PdcCalibrationDataNew data)
        {
            block0 = new PdcRangeCalibrationStruct(data.RangeCalibration0_20mA);
            block1 = new PdcRangeCalibrationStruct(data.RangeCalibration1_100uA);
            block2 = new PdcRangeCalibrationStruct(data.RangeCalibration2_1uA);
            block3 = new PdcRangeCalibrationStruct(data.RangeCalibration3_10nA);

            dynamicGainFactor0 = data.DynamicGainFactor0_1uA;
            dynamicGainFactor1 = data.DynamicGainFactor1_10nA;

            pdcInputResistance = data.PdcInputResistance;
        }

        /// <summary>
        /// Builds a new PdcCalibrationDataNew from the stored fields; each block's GetData creates
        /// a fresh PDC_Calibration.
        /// </summary>
        public ICalibrationData GetData()
        {
            return new PdcCalibrationDataNew
                       {
                           PdcInputResistance = pdcInputResistance,
                           DynamicGainFactor0_1uA = dynamicGainFactor0,
                           DynamicGainFactor1_10nA = dynamicGainFactor1,
                           RangeCalibration0_20mA = block0.GetData(),
                           RangeCalibration1_100uA = block1.GetData(),
                           RangeCalibration2_1uA = block2.GetData(),
                           RangeCalibration3_10nA = block3.GetData(),
                       };
        }

        /// <summary>
        /// PdcRangeCalibrationStruct is a struct, so this getter returns a copy; changing a block
        /// means reading it, editing the copy and assigning it back through the setter.
        /// </summary>
        public PdcRangeCalibrationStruct RangeCalibrationBlock0_20mA
        {
            get { return block0; }
            set { block0 = value; }
        }

        public PdcRangeCalibrationStruct RangeCalibrationBlock1_100uA
        {
            get { return block1; }
            set { block1 = value; }
        }

        public PdcRangeCalibrationStruct RangeCalibrationBlock2_1uA
        {
            get { return block2; }
            set { block2 = value; }
        }

        public PdcRangeCalibrationStruct RangeCalibrationBlock3_10nA
        {
            get { return block3; }
            set { block3 = value; }
        }

        public float PdcInputResistance
        {
            get { return pdcInputResistance; }
            set { pdcInputResistance = value; }
        }

        public float DynamicGainFactor0
        {
            get { return dynamicGainFactor0; }
            set { dynamicGainFactor0 = value; }
        }

        public float DynamicGainFactor1
        {
            get { return dynamicGainFactor1; }
            set { dynamicGainFactor1 = value; }
        }
    }

    /// <summary>
    /// One PDC current range as 32 bytes; its layout follows the declaration order, not the order
    /// of assignments in the constructor.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
    internal struct PdcRangeCalibrationStruct
    {
        public float Gain;                      //Gain Factor
        public float N_max;                     //maximum load current in LSB       
        public float N_min;                     //minimum load current in LSB
        public float Epsilon;                   //Peak load current in LSB for transient current t < 5 µs
        public float N_stn;                     //steady State for negative Peak (+NPeak) in LSB
        public float N_stp;                     //steady State for positive Peak (-NPeak) in LSB
        public float V_stn;                     //steady State for negative Peak (+NPeak) in volt
        public float V_stp;                     //steady State for positive Peak (-NPeak) in volt

        /// <summary>
        /// The assignments run in a different order from the declarations, which does not affect
        /// the layout; each field takes the matching member of the argument.
        /// </summary>
        public PdcRangeCalibrationStruct(PDC_Calibration rangeCalibrationData)
        {
            Epsilon = rangeCalibrationData.Epsilon;
            Gain = rangeCalibrationData.Gain;
            N_max = rangeCalibrationData.N_Max;
            N_min = rangeCalibrationData.N_Min;
            N_stn = rangeCalibrationData.N_stn;
            N_stp = rangeCalibrationData.N_stp;
            V_stn = rangeCalibrationData.V_stn;
            V_stp = rangeCalibrationData.V_stp;
        }

        /// <summary>
        /// Passes the values by position in declaration order, Gain through V_stp, so the
        /// PDC_Calibration constructor has to take its parameters in that order.
        /// </summary>
        public PDC_Calibration GetData()
        {
            return new PDC_Calibration(Gain, N_max, N_min, Epsilon, N_stn, N_stp, V_stn, V_stp);
        }
    }

    /// <summary>
    /// Nine floats, or 36 bytes: high-voltage gain and offset for the positive and negative side,
    /// two multipliers, then three supply voltage coefficients. The layout follows this declaration
    /// order, even though the constructor and GetData assign Neg before Pos.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
    internal struct InternalMeasurementCalibrationStruct : ICalibrationMessageDataStruct
    {
        #region Fields

        public float HighVoltageGainPos;
        public float HighVoltageOffsetPos;
        public float HighVoltageGainNeg;
        public float HighVoltageOffsetNeg;
        public float MultiplierPos;
        public float MultiplierNeg;
        public float SupplyVoltageACoefficient;
        public float SupplyVoltageBCoefficient;
        public float SupplyVoltageCCoefficient;

        #endregion

        /// <summary>
        /// A field-by-field copy; any field added here must also be set in GetData, or a round trip
        /// through SetMessageData loses it.
        /// </summary>
        public InternalMeasurementCalibrationStruct(InternalMeasurementCalibrationData data)
        {
            HighVoltageGainNeg = data.HighVoltageGainNeg;
            HighVoltageGainPos = data.HighVoltageGainPos;
            HighVoltageOffsetNeg = data.HighVoltageOffsetNeg;
            HighVoltageOffsetPos = data.HighVoltageOffsetPos;
            MultiplierNeg = data.MultiplierNeg;
            MultiplierPos = data.MultiplierPos;
            SupplyVoltageACoefficient = data.SupplyVoltageACoefficient;
            SupplyVoltageBCoefficient = data.SupplyVoltageBCoefficient;
            SupplyVoltageCCoefficient = data.SupplyVoltageCCoefficient;
        }

        public ICalibrationData GetData()
        {
            return new InternalMeasurementCalibrationData
                       {
                           HighVoltageGainNeg = HighVoltageGainNeg,
                           HighVoltageGainPos = HighVoltageGainPos,
                           HighVoltageOffsetNeg = HighVoltageOffsetNeg,
                           HighVoltageOffsetPos = HighVoltageOffsetPos,
                           MultiplierNeg = MultiplierNeg,
                           MultiplierPos = MultiplierPos,
                           SupplyVoltageACoefficient = SupplyVoltageACoefficient,
                           SupplyVoltageBCoefficient = SupplyVoltageBCoefficient,
                           SupplyVoltageCCoefficient = SupplyVoltageCCoefficient,
                       };
        }
    }

    /// <summary>
    /// The full calibration message, tagged 'C'. The header length counts two-byte units: 256 gives
    /// a 512-byte frame with a 6-byte header at offset 0, the data struct from offset 6, and the
    /// CRC in bytes 510 and 511.
    /// </summary>
    internal class CalibrationMessage : IMessage
    {
        #region Fields

        private CalibrationMessageStructure messageStructure;
        /// <summary>
        /// Selects both the data class and the struct type; it must be set before MessageContent is
        /// assigned, since the setter checks and converts by it.
        /// </summary>
        private Calibration.DataType dataType;
        /// <summary>
        /// The object form of the data; it is replaced together with messageStructure.Data by the
        /// MessageContent setter and by SetMessageData.
        /// </summary>
        private ICalibrationData messageContent;

        #endregion

        #region Constructor

        /// <summary>
        /// Used for incoming messages: only the length is set, so SetMessageData accepts a 512-byte
        /// array, and the data type stays at the enum's default until the received header supplies
        /// it.
        /// </summary>
        public CalibrationMessage()
        {
            messageStructure.Header.Length = 256;
        }

        /// <summary>
        /// Order matters: dataType is stored first because the final MessageContent assignment
        /// validates the content against it and builds the data struct from it. With null content,
        /// a new instance of the class from GetValidType is created; for a data type outside that
        /// switch the class is null and Activator.CreateInstance throws ArgumentNullException.
        /// </summary>
        public CalibrationMessage(Calibration.DataType dataType, ICalibrationData messageContent)
        {
            this.dataType = dataType;
            if (messageContent == null)
            {
                messageContent = Activator.CreateInstance(GetValidType(dataType)) as ICalibrationData;
            }
            // Convert.ToByte on 'C' gives its character code; the cast of DeviceID to byte keeps
            // only its low 8 bits in an unchecked context.
            messageStructure.Header.MessageID = Convert.ToByte(MessageID);
            messageStructure.Header.DeviceID = (byte)DeviceID;
            // 256 two-byte units, the 512 bytes that GetMessageData produces.
            messageStructure.Header.Length = 256;
            messageStructure.Header.CalibrationDataType = (byte)dataType;
            messageStructure.Header.C = 1;
            MessageContent = messageContent;
        }

        public CalibrationMessage(Calibration.DataType dataType) : this(dataType, null)
        { }

        #endregion

        public ICalibrationData MessageContent
        {
            get
            {
                return messageContent;
            }
            set
            {
                // A null value throws NullReferenceException from GetType. A value whose runtime
                // type is neither the class from GetValidType nor derived from it throws
                // InvalidProgramException before anything is stored, leaving the old content and
                // struct in place.
                if (!GetValidType(dataType).IsAssignableFrom(value.GetType()))
                {
                    throw new InvalidProgramException();
                }
                messageContent = value;
                // Rebuilds the packed struct so GetMessageData serializes the new content; every
                // data type that GetValidType accepts has a case here, so after a successful set
                // the struct matches the content.
                switch (dataType)
                {
                    case Calibration.DataType.MainFdsMeasurementCH1:
                    case Calibration.DataType.MainFdsMeasurementCH2:
                        messageStructure.Data = new FdsCalibrationStruct(messageContent as FdsCalibrationData);
                        break;
                    case Calibration.DataType.MainInfo:
                    case Calibration.DataType.PdcInfo:
                        // Only Date is carried into the binary form of the info data.
                        messageStructure.Data = new CalibrationInfoStruct((messageContent as CalibrationInfoData).Date);
                        break;
                    case Calibration.DataType.MainInternalMeasurement:
                        messageStructure.Data = new InternalMeasurementCalibrationStruct((messageContent as InternalMeasurementCalibrationData));
                        break;
                    case Calibration.DataType.MainOutput:
                        OutputCalibrationData outputData = messageContent as OutputCalibrationData;
                        messageStructure.Data = new OutputCalibrationStruct(outputData.Gain, outputData.Offset, outputData.CorrectionFactors);
                        break;
                    case Calibration.DataType.PdcMeasurementCH1:
                    case Calibration.DataType.PdcMeasurementCH2:
                        messageStructure.Data = new PdcCalibrationStruct(messageContent as PdcCalibrationDataNew);
                        break;
                }
            }
        }

        public Calibration.DataType DataType
        {
            get { return dataType; }
        }

        #region Private Methods

        /// <summary>
        /// Maps a data type to the data class it needs; channels 1 and 2 of FDS and PDC share a
        /// class, as do the main and PDC info types. Any other value gives null.
        /// </summary>
        private Type GetValidType(Calibration.DataType dataType)
        {
            switch (dataType)
            {
                case Calibration.DataType.MainFdsMeasurementCH1:
                case Calibration.DataType.MainFdsMeasurementCH2:
                    return typeof(FdsCalibrationData);
                case Calibration.DataType.MainInfo:
                case Calibration.DataType.PdcInfo:
                    return typeof(CalibrationInfoData);
                case Calibration.DataType.MainInternalMeasurement:
                    return typeof(InternalMeasurementCalibrationData);
                case Calibration.DataType.MainOutput:
                    return typeof(OutputCalibrationData);
                case Calibration.DataType.PdcMeasurementCH1:
                case Calibration.DataType.PdcMeasurementCH2:
                    return typeof(PdcCalibrationDataNew);
            }
            return null;
        }

        /// <summary>
        /// Mirrors GetValidType: each case must name the struct that the MessageContent setter
        /// builds from that class, because SetMessageData decodes incoming bytes as this type.
        /// </summary>
        private Type GetStructType(Calibration.DataType dataType)
        {
            switch (dataType)
            {
                case Calibration.DataType.MainFdsMeasurementCH1:
                case Calibration.DataType.MainFdsMeasurementCH2:
                    return typeof(FdsCalibrationStruct);
                case Calibration.DataType.MainInfo:
                case Calibration.DataType.PdcInfo:
                    return typeof(CalibrationInfoStruct);
                case Calibration.DataType.MainInternalMeasurement:
                    return typeof(InternalMeasurementCalibrationStruct);
                case Calibration.DataType.MainOutput:
                    return typeof(OutputCalibrationStruct);
                case Calibration.DataType.PdcMeasurementCH1:
                case Calibration.DataType.PdcMeasurementCH2:
                    return typeof(PdcCalibrationStruct);
            }
            return null;
        }

        #endregion

        #region IMessage Members

        /// <summary>
        /// A fixed tag; the constructor writes its character code into the header.
        /// </summary>
        public char MessageID
        {
            get { return 'C'; }
        }

        public ushort DeviceID
        {
            get { return EngineCommonDefs.DiranaDeviceID; }
        }

        /// <summary>
        /// Counts two-byte units and comes from the header, so after SetMessageData it is whatever
        /// the received header carried.
        /// </summary>
        public ushort Length
        {
            get { return messageStructure.Header.Length; }
        }

        /// <summary>
        /// Holds the value last computed by GetMessageData or last read by SetMessageData.
        /// </summary>
        public ushort CRC
        {
            get { return messageStructure.Crc; }
        }

        /// <summary>
        /// Builds a fixed 512-byte frame whatever Header.Length says: header bytes from offset 0,
        /// data struct bytes from offset 6, and unused bytes left zero. For example, a 140-byte PDC
        /// struct fills offsets 6 to 145, and bytes 146 to 509 stay zero.
        /// </summary>
        public byte[] GetMessageData()
        {
            byte[] headerData = EngineHelper.GetStructureBytes(messageStructure.Header);
            byte[] contentData = EngineHelper.GetStructureBytes(messageStructure.Data);
            byte[] allData = new byte[512];
            headerData.CopyTo(allData, 0);
            Array.Copy(contentData, 0, allData, 6, contentData.Length);

            // The CRC is computed from offset 0 over 510 bytes, so it covers everything except its
            // own two bytes. It is kept in messageStructure so that CRC reflects the last frame
            // built.
            messageStructure.Crc = EngineHelper.CalculateCRC16(allData, 0, allData.Length - 2);
            // BitConverter follows the machine's byte order, so on a little-endian host byte 510
            // holds the low byte.
            byte[] crc = BitConverter.GetBytes(messageStructure.Crc);
            allData[510] = crc[0];
            allData[511] = crc[1];

            return allData;
        }

        /// <summary>
        /// The array must be Header.Length * 2 bytes long, which is 512 for a message made with the
        /// default constructor.
        /// </summary>
        public void SetMessageData(byte[] data)
        {
            if (data.Length == messageStructure.Header.Length * 2)
            {
                // The header is decoded first because it carries the data type that decides how
                // the following bytes are read.
                var calibrationMessageStructureHeaderBytes = data.Take(6).ToArray();
                messageStructure.Header = (CalibrationMessageStructureHeader)EngineHelper.SetStructureBytes(calibrationMessageStructureHeaderBytes, messageStructure.Header.GetType());// stuct type
                dataType = (Calibration.DataType)messageStructure.Header.CalibrationDataType;

                // Reads 502 bytes starting at offset 6, that is offsets 6 to 507, as the struct
                // type that GetStructType gives for the received data type.
                messageStructure.Data = GetDataStruct(data, 6, 502, GetStructType((Calibration.DataType)messageStructure.Header.CalibrationDataType));
                // The CRC is stored as received from the last two bytes of the frame.
                messageStructure.Crc = EngineHelper.GetUInt16(new[] { data[510], data[511] });
                // The content is rebuilt straight from the struct, so the MessageContent setter's
                // type check is not applied here.
                messageContent = messageStructure.Data.GetData();
            }
            else
            {
                // Both lengths are logged in bytes; a 500-byte array, for example, is reported
                // against 512 and rejected.
                EngineLogging.WriteCritical(string.Format("CalibartionMessage SetMessageData(byte[] data): Data array length {0} not matching message length {1}!", data.Length, messageStructure.Header.Length * 2), null);
                throw new DiranaEngineException(EngineError.WrongMessageLength);
            }
        }

        /// <summary>
        /// Copies length bytes from startIndex into a new array and converts them to a struct of
        /// the given type; the caller's length check ensures that the 508 bytes this needs exist.
        /// </summary>
        private ICalibrationMessageDataStruct GetDataStruct(byte[] allData, int startIndex, int length, Type type)
        {
            return (ICalibrationMessageDataStruct)EngineHelper.SetStructureBytes(allData.Skip(startIndex).Take(length).ToArray(), type);// stuct type
        }

        #endregion
    }

    /// <summary>
    /// A short request, tagged 'B', that asks for one calibration data type; its whole frame is the
    /// nested 8-byte struct, CRC included.
    /// </summary>
    internal class RequestCalibrationDataMessage : IMessage
    {
        #region Fields

        private RequestCalibrationMessageStructure messageStructure;

        #endregion

        #region Constructor

        /// <summary>
        /// The fields are filled before the CRC is computed from the structure, since the CRC
        /// depends on them. Length 4 means four two-byte units, the 8 bytes of the structure.
        /// </summary>
        public RequestCalibrationDataMessage(Calibration.DataType calibrationDataType)
        {
            messageStructure.MessageID = Convert.ToByte('B');
            messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
            messageStructure.Length = 4;
            messageStructure.CalibrationDataType = (byte)calibrationDataType;
            messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
        }

        #endregion

        #region IMessage Members

        public char MessageID
        {
            get { return Convert.ToChar(messageStructure.MessageID); }
        }

        public ushort DeviceID
        {
            get { return messageStructure.DeviceID; }
        }

        public ushort Length
        {
            get { return messageStructure.Length; }
        }

        public ushort CRC
        {
            get { return messageStructure.Crc; }
        }

        /// <summary>
        /// Writing this changes only CalibrationDataType; Crc keeps the value computed in the
        /// constructor.
        /// </summary>
        public Calibration.DataType DataType
        {
            get { return (Calibration.DataType)messageStructure.CalibrationDataType; }
            set { messageStructure.CalibrationDataType = (byte)value; }
        }

        /// <summary>
        /// Serializes the whole structure, CRC field included, so the frame is exactly the
        /// structure's bytes.
        /// </summary>
        public byte[] GetMessageData()
        {
            return EngineHelper.GetStructureBytes(messageStructure);
        }

        /// <summary>
        /// Requires Length * 2 bytes, which is 8 for a request built here, then replaces the entire
        /// structure, Length included, with the decoded bytes.
        /// </summary>
        public void SetMessageData(byte[] data)
        {
            if (data.Length == messageStructure.Length * 2)
            {
                messageStructure = (RequestCalibrationMessageStructure)EngineHelper.SetStructureBytes(data, messageStructure.GetType());// stuct type
            }
            else
            {
                EngineLogging.WriteCritical(string.Format("RequestCalibrationDataMessage SetMessageData(byte[] data): Data array length {0} not matching message length {1}!", data.Length, messageStructure.Length * 2), null);
                throw new DiranaEngineException(EngineError.WrongMessageLength);
            }
        }

        #endregion

        /// <summary>
        /// Byte layout of the request in declaration order with Pack = 2: 1 + 1 + 2 + 2 + 2 = 8
        /// bytes, matching a Length of 4.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
        private struct RequestCalibrationMessageStructure
        {
            public byte MessageID;             // 1 bytes
            public byte DeviceID;              // 1 bytes

            public ushort Length;              // 2 bytes
            public ushort CalibrationDataType; // 2 bytes

            public ushort Crc;                 // 2 bytes 
        }
    }
}
