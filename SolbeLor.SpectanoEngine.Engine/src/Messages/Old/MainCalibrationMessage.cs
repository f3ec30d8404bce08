using System;
using System.Linq;
using SolbeLor.SpectanoEngine.Common;



namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
	//structure of the main calibration message:
	[Serializable()]
	[System.Runtime.InteropServices.StructLayoutAttribute(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct CalibrationMessageStructure : IMessageStructure
	{
		/// <summary>
		/// The main message ID
		/// </summary>
		public byte MessageID;

		/// <summary>
		/// The main device ID
		/// </summary>
		public byte DeviceID;

		/// <summary>
		/// The data length
		/// </summary>
		public ushort Length;

		/// <summary>
		/// Date of Calibration
		/// </summary>
		public CalibrationDate MainCalibrationDate;

		/// <summary>
		/// Data for full scale output calibration
		/// </summary>
		public OutputCalibrationStruct OutputCalibration;

		/// <summary>
		/// FDS calibration for ranges 50mA to 55uA
		/// </summary>
		public FDS_MeasurementCalibration FDS_Ch1_50mA;

		/// <summary>
		/// FDS calibration for ranges 1mA to 1.1uA
		/// </summary>
		public FDS_MeasurementCalibration FDS_Ch1_1mA;

		/// <summary>
		/// FDS calibration for ranges 20uA to 21nA
		/// </summary>
		public FDS_MeasurementCalibration FDS_Ch1_20uA;

		/// <summary>
		/// FDS calibration for ranges 50mA to 55uA
		/// </summary>
		public FDS_MeasurementCalibration FDS_Ch2_50mA;

		/// <summary>
		/// FDS calibration for ranges 1mA to 1.1uA
		/// </summary>
		public FDS_MeasurementCalibration FDS_Ch2_1mA;

		/// <summary>
		/// FDS calibration for ranges 20uA to 21nA
		/// </summary>
		public FDS_MeasurementCalibration FDS_Ch2_20uA;

		/// <summary>
		/// Gain for positive high voltage output
		/// </summary>
		public float PositiveHighVoltageGain;

		/// <summary>
		/// Offset for positive high voltage output
		/// </summary>
		public float PositiveHighVoltageOffset;

		/// <summary>
		/// Gain for negative high voltage output
		/// </summary>
		public float NegativeHighVoltageGain;

		/// <summary>
		/// Offset for negative high voltage output
		/// </summary>
		public float NegativeHighVoltageOffset;

		/// <summary>
		/// Multiplier for +15V VCC
		/// </summary>
		public float Positive15Vmultiplier;

		/// <summary>
		/// Multiplier for -15V VEE
		/// </summary>
		public float Negative15Vmultiplier;

		/// <summary>
		/// Coefficient A for supply voltage calculation
		/// </summary>
		public float SupplyVoltageCoefficientA;

		/// <summary>
		/// Coefficient B for supply voltage calculation
		/// </summary>
		public float SupplyVoltageCoefficientB;

		/// <summary>
		/// Coefficient C for supply voltage calculation
		/// </summary>
		public float SupplyVoltageCoefficientC;

		/// <summary>
		/// Reserved for future use
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = EngineCommonDefs.MainCalibrationReservedWords)]
		public ushort[] Reserved;

		/// <summary>
		/// 16 bit CRC value
		/// </summary>
		public ushort Crc;
	}

	/// <summary>
	/// Calibration and conversion data for PDC measurement
	/// </summary>
	[Serializable()]
	[System.Runtime.InteropServices.StructLayoutAttribute(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct PDC_MeasurementCalibration
	{
		/// <summary>
		/// gain of max. range (range dependend)
		/// </summary>
		public float Gain;

		/// <summary>
		/// "N_Max": max. ADC-value (range dependend)
		/// </summary>
		public float N_Max;

		/// <summary>
		/// "N_Min": min. ADC-value (range dependend)
		/// </summary>
		public float N_Min;

		/// <summary>
		/// "epsilon": coastant.  (range independent)
		/// </summary>
		public float Epsilon;

		/// <summary>
		/// "n_stn": negative offset calibration ADC-value. (range dependend)
		/// </summary>
		public float N_stn;

		/// <summary>
		/// n_stp: positive offset calibration ADC-value (range dependend)
		/// </summary>
		public float N_stp;

		/// <summary>
		/// V_stn: neg. calibration voltage (range dependend)
		/// </summary>
		public float V_stn;

		/// <summary>
		/// V_stp: pos. calibration voltage (range dependend)
		/// </summary>
		public float V_stp;

		/// <summary>
		/// Construction wit parameters
		/// </summary>
		public PDC_MeasurementCalibration(float gain, float n_max,
			float n_min, float epsilon,
			float n_stn, float n_stp,
			float v_stn, float v_stp)
		{
			// Field order matters because the struct uses sequential layout with 2-byte packing,
			// so the eight floats are marshalled in exactly this order; reordering these
			// assignments is harmless, but reordering the fields changes the wire format.
			this.Gain = gain;
			this.N_Max = n_max;
			this.N_Min = n_min;
			this.Epsilon = epsilon;
			this.N_stn = n_stn;
			this.N_stp = n_stp;
			this.V_stn = v_stn;
			this.V_stp = v_stp;
		}
	}

	/// <summary>
	/// Message used to store main calibration data on Dirana
	/// </summary>
	internal class MainCalibrationMessage : IMessage
	{

		/// <summary>
		/// Value-type struct, so every change to a field must be followed by recomputing Crc or the
		/// stored checksum stops matching the data.
		/// </summary>
		private CalibrationMessageStructure messageStructure;

		/// <summary>
		/// Construction of message with default values
		/// </summary>
		public MainCalibrationMessage()
		{
			//prepare calibration message structure with default data
			this.messageStructure.MessageID = Convert.ToByte('C');
			// Each constructor sets every field once before the CRC, so the checksum covers the
			// final content; computing it any earlier would leave it stale.
			this.messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
			this.messageStructure.Length = EngineCommonDefs.CalibrationMessageLength;
			// Today's date stands in as the calibration date for a freshly built default message.
			this.messageStructure.MainCalibrationDate = new CalibrationDate(System.DateTime.Today);
			// All calibration values start at zero (default structs and 0.0f floats), so a default
			// message carries no usable correction until CalibrationData is set.
			this.messageStructure.OutputCalibration = new OutputCalibrationStruct();
			this.messageStructure.FDS_Ch1_50mA = new FDS_MeasurementCalibration();
			this.messageStructure.FDS_Ch1_1mA = new FDS_MeasurementCalibration();
			this.messageStructure.FDS_Ch1_20uA = new FDS_MeasurementCalibration();
			this.messageStructure.FDS_Ch2_50mA = new FDS_MeasurementCalibration();
			this.messageStructure.FDS_Ch2_1mA = new FDS_MeasurementCalibration();
			this.messageStructure.FDS_Ch2_20uA = new FDS_MeasurementCalibration();
			this.messageStructure.PositiveHighVoltageGain = 0.0f;
			this.messageStructure.PositiveHighVoltageOffset = 0.0f;
			this.messageStructure.NegativeHighVoltageGain = 0.0f;
			this.messageStructure.NegativeHighVoltageOffset = 0.0f;
			this.messageStructure.Positive15Vmultiplier = 0.0f;
			this.messageStructure.Negative15Vmultiplier = 0.0f;
			this.messageStructure.SupplyVoltageCoefficientA = 0f;
			this.messageStructure.SupplyVoltageCoefficientB = 0f;
			this.messageStructure.SupplyVoltageCoefficientC = 0f;
			// The reserved block must be allocated with this fixed size so the marshalled message
			// size stays consistent with CalibrationMessageLength; leaving it null or changing 49
			// alters the byte image the device expects.
			this.messageStructure.Reserved = new ushort[EngineCommonDefs.MainCalibrationReservedWords];

			//calculate and store CRC value according to the set data
			this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
		}

		/// <summary>
		/// Construction of message with given parameters
		/// </summary>
		public MainCalibrationMessage(MainCalibrationData calData)
		{
			//prepare calibration message structure with given data
			this.messageStructure.MessageID = Convert.ToByte('C');
			this.messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
			this.messageStructure.Length = EngineCommonDefs.CalibrationMessageLength;
			// The date is wrapped in a new CalibrationDate built from the given data rather than
			// copied field by field.
			this.messageStructure.MainCalibrationDate = new CalibrationDate(calData.MainCalDate);
			this.messageStructure.OutputCalibration = calData.OutputCal.GetStruct();
			this.messageStructure.FDS_Ch1_50mA = calData.FDS_Ch1_50mA.GetStruct();
			this.messageStructure.FDS_Ch1_1mA = calData.FDS_Ch1_1mA.GetStruct();
			this.messageStructure.FDS_Ch1_20uA = calData.FDS_Ch1_20uA.GetStruct();
			this.messageStructure.FDS_Ch2_50mA = calData.FDS_Ch2_50mA.GetStruct();
			this.messageStructure.FDS_Ch2_1mA = calData.FDS_Ch2_1mA.GetStruct();
			this.messageStructure.FDS_Ch2_20uA = calData.FDS_Ch2_20uA.GetStruct();
			this.messageStructure.PositiveHighVoltageGain = calData.PositiveHighVoltageGain;
			this.messageStructure.PositiveHighVoltageOffset = calData.PositiveHighVoltageOffset;
			this.messageStructure.NegativeHighVoltageGain = calData.NegativeHighVoltageGain;
			this.messageStructure.NegativeHighVoltageOffset = calData.NegativeHighVoltageOffset;
			this.messageStructure.Positive15Vmultiplier = calData.Positive15Vmultiplier;
			this.messageStructure.Negative15Vmultiplier = calData.Negative15Vmultiplier;
			this.messageStructure.SupplyVoltageCoefficientA = calData.SupplyVoltageCoefficientA;
			this.messageStructure.SupplyVoltageCoefficientB = calData.SupplyVoltageCoefficientB;
			this.messageStructure.SupplyVoltageCoefficientC = calData.SupplyVoltageCoefficientC;
			// Reserved content is never taken from calData; it is always sent as 49 zero words.
			this.messageStructure.Reserved = new ushort[EngineCommonDefs.MainCalibrationReservedWords];

			//calculate and store CRC value according to the set data
			this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
		}

		/// <summary>
		/// Get/set the date of main calibration
		/// </summary>
		public CalibrationDate MainCalibrationDate
		{
			get
			{
				return this.messageStructure.MainCalibrationDate;
			}
			set
			{
				// Replacing the date changes the checksummed content, so the CRC is recomputed
				// right after.
				this.messageStructure.MainCalibrationDate = value;
				//update CRC value
				this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
			}
		}

		/// <summary>
		/// Get/set the whole calibration data set
		/// </summary>
		public MainCalibrationData CalibrationData
		{
			get
			{
				// Builds a fresh data object on every read, so changing the returned object does
				// not change this message until it is assigned back.
				MainCalibrationData data = new MainCalibrationData();
				data.MainCalDate = messageStructure.MainCalibrationDate.DateTime;
				data.OutputCal.SetFromStruct(messageStructure.OutputCalibration);
				data.FDS_Ch1_50mA.SetFromStruct(messageStructure.FDS_Ch1_50mA);
				data.FDS_Ch1_1mA.SetFromStruct(messageStructure.FDS_Ch1_1mA);
				data.FDS_Ch1_20uA.SetFromStruct(messageStructure.FDS_Ch1_20uA);
				data.FDS_Ch2_50mA.SetFromStruct(messageStructure.FDS_Ch2_50mA);
				data.FDS_Ch2_1mA.SetFromStruct(messageStructure.FDS_Ch2_1mA);
				data.FDS_Ch2_20uA.SetFromStruct(messageStructure.FDS_Ch2_20uA);
				data.PositiveHighVoltageGain = messageStructure.PositiveHighVoltageGain;
				data.PositiveHighVoltageOffset = messageStructure.PositiveHighVoltageOffset;
				data.NegativeHighVoltageGain = messageStructure.NegativeHighVoltageGain;
				data.NegativeHighVoltageOffset = messageStructure.NegativeHighVoltageOffset;
				data.Positive15Vmultiplier = messageStructure.Positive15Vmultiplier;
				data.Negative15Vmultiplier = messageStructure.Negative15Vmultiplier;
				data.SupplyVoltageCoefficientA = messageStructure.SupplyVoltageCoefficientA;
				data.SupplyVoltageCoefficientB = messageStructure.SupplyVoltageCoefficientB;
				data.SupplyVoltageCoefficientC = messageStructure.SupplyVoltageCoefficientC;
				return data;
			}
			set
			{
				// Only the DateTime of the existing date field is replaced, not the whole
				// CalibrationDate; Reserved is left untouched by this setter.
				this.messageStructure.MainCalibrationDate.DateTime = value.MainCalDate;
				this.messageStructure.OutputCalibration = value.OutputCal.GetStruct();
				this.messageStructure.FDS_Ch1_50mA = value.FDS_Ch1_50mA.GetStruct();
				this.messageStructure.FDS_Ch1_1mA = value.FDS_Ch1_1mA.GetStruct();
				this.messageStructure.FDS_Ch1_20uA = value.FDS_Ch1_20uA.GetStruct();
				this.messageStructure.FDS_Ch2_50mA = value.FDS_Ch2_50mA.GetStruct();
				this.messageStructure.FDS_Ch2_1mA = value.FDS_Ch2_1mA.GetStruct();
				this.messageStructure.FDS_Ch2_20uA = value.FDS_Ch2_20uA.GetStruct();
				this.messageStructure.PositiveHighVoltageGain = value.PositiveHighVoltageGain;
				this.messageStructure.PositiveHighVoltageOffset = value.PositiveHighVoltageOffset;
				this.messageStructure.NegativeHighVoltageGain = value.NegativeHighVoltageGain;
				this.messageStructure.NegativeHighVoltageOffset = value.NegativeHighVoltageOffset;
				this.messageStructure.Positive15Vmultiplier = value.Positive15Vmultiplier;
				this.messageStructure.Negative15Vmultiplier = value.Negative15Vmultiplier;
				this.messageStructure.SupplyVoltageCoefficientA = value.SupplyVoltageCoefficientA;
				this.messageStructure.SupplyVoltageCoefficientB = value.SupplyVoltageCoefficientB;
				this.messageStructure.SupplyVoltageCoefficientC = value.SupplyVoltageCoefficientC;

				//update CRC value
				this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
			}
		}

		/// <summary>
		/// Get the message identifier
		/// </summary>
		public char MessageID
		{
			get
			{
				// MessageID is stored as one byte and returned as the matching char, here 'C'.
				return Convert.ToChar(this.messageStructure.MessageID);
			}
		}

		/// <summary>
		/// Get the device identifier
		/// </summary>
		public ushort DeviceID
		{
			get
			{
				return this.messageStructure.DeviceID;
			}
		}

		/// <summary>
		/// Get the length of message without Message ID and CRC
		/// </summary>
		public ushort Length
		{
			get
			{
				return this.messageStructure.Length;
			}
		}

		/// <summary>
		/// Get the calculated CRC value of the message
		/// </summary>
		public ushort CRC
		{
			get
			{
				return this.messageStructure.Crc;
			}
		}

		/// <summary>
		/// Get the message data as byte array
		/// </summary>
		public byte[] GetMessageData()
		{
			// The returned bytes include MessageID, DeviceID, Length, the payload, Reserved and
			// Crc in field order.
			return EngineHelper.GetStructureBytes(messageStructure);
		}

		/// <summary>
		/// Set the message data from a byte stream
		/// </summary>
		public void SetMessageData(
			byte[] data)
		{
			// Byte-Array Length should be message length words (e.g. in variable byte[6] -> word[3] -> length 3)
			if (data.Length == (this.messageStructure.Length) * 2)
			{
				//copy data to message structure
				this.messageStructure = (CalibrationMessageStructure)EngineHelper.SetStructureBytes(data,
					messageStructure.GetType());
			}
			else
			{
				// A length mismatch is logged as critical and then thrown, so the existing
				// structure is never partly overwritten.
				EngineLogging.WriteCritical(
					string.Format("CalibartionMessage SetMessageData(byte[] data): Data array length {0} not matching message length {1}!",
					data.Length, this.messageStructure.Length * 2), null);
				// Callers must handle this exception; on a mismatch the message keeps its previous
				// content.
				throw new DiranaEngineException(EngineError.WrongMessageLength);

			}
		}
	}
}
