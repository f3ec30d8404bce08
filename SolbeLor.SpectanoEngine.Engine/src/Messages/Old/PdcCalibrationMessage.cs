using System;
using System.Linq;
using SolbeLor.SpectanoEngine.Common;



namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
	//************************************************************
	#region structure of the PDC calibration message
	//structure of the PDC calibration message:
	[Serializable()]
	[System.Runtime.InteropServices.StructLayoutAttribute(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct PdcCalibrationMessageStructure : IMessageStructure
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
		public CalibrationDate PdcCalibrationDate;

		/// <summary>
		/// Calibration for PDC Channel 1
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch1_20mA;
		/// <summary>
		/// Calibration for PDC Channel 1
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch1_100uA;
		/// <summary>
		/// Calibration for PDC Channel 1
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch1_1uA;
		/// <summary>
		/// Calibration for PDC Channel 1
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch1_10nA;

		/// <summary>
		/// Calibration for PDC Channel 2
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch2_20mA;
		/// <summary>
		/// Calibration for PDC Channel 2
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch2_100uA;
		/// <summary>
		/// Calibration for PDC Channel 2
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch2_1uA;
		/// <summary>
		/// Calibration for PDC Channel 2
		/// </summary>
		public PDC_MeasurementCalibration PDC_Ch2_10nA;

		/// <summary>
		/// Reserved for future use
		/// </summary>
		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = EngineCommonDefs.PdcCalibrationReservedWords)]
		public ushort[] Reserved;

		/// <summary>
		/// 16 bit CRC value
		/// </summary>
		public ushort Crc;
	}
	#endregion

	//************************************************************
	#region Class used to store PDC calibration on Dirana
	/// <summary>
	/// Message used to store PDC calibration on Dirana
	/// </summary>
	internal class PdcCalibrationMessage : IMessage
	{
		/// <summary>
		/// Construction of message with default values
		/// </summary>
		public PdcCalibrationMessage()
		{
			//prepare calibration message structure with default data
			this.messageStructure.MessageID = Convert.ToByte('E');
			// Uses the same length constant as the main calibration message, so both structures
			// must marshal to the same size; the larger Reserved block here makes up for the
			// smaller payload.
			this.messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
			this.messageStructure.Length = EngineCommonDefs.CalibrationMessageLength;
			// Unlike the main message, the default date here is DateTime.Now, which includes the
			// current time; only the parts that CalibrationDate keeps end up in the message.
			this.messageStructure.PdcCalibrationDate = new CalibrationDate(DateTime.Now);

			//fill calibartion data for various ranges with default data and array dimensions matching Dirana Hardware
			messageStructure.PDC_Ch1_20mA = new PDC_MeasurementCalibration();
			// Eight ranges, four per channel, are each given a zeroed calibration block as a
			// default.
			messageStructure.PDC_Ch1_100uA = new PDC_MeasurementCalibration();
			messageStructure.PDC_Ch1_1uA = new PDC_MeasurementCalibration();
			messageStructure.PDC_Ch1_10nA = new PDC_MeasurementCalibration();

			messageStructure.PDC_Ch2_20mA = new PDC_MeasurementCalibration();
			messageStructure.PDC_Ch2_100uA = new PDC_MeasurementCalibration();
			messageStructure.PDC_Ch2_1uA = new PDC_MeasurementCalibration();
			messageStructure.PDC_Ch2_10nA = new PDC_MeasurementCalibration();

			// 123 reserved words fill the structure up to CalibrationMessageLength; changing the
			// number of range blocks means adjusting this count.
			messageStructure.Reserved = new ushort[EngineCommonDefs.PdcCalibrationReservedWords];

			//calculate and store CRC value according to the set data
			this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
		}

		/// <summary>
		/// Construction of message with given parameters
		/// </summary>
		public PdcCalibrationMessage(PdcCalibrationData calData)
		{
			//prepare calibration message structure with given data
			this.messageStructure.MessageID = Convert.ToByte('E');
			this.messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
			this.messageStructure.Length = EngineCommonDefs.CalibrationMessageLength;
			this.messageStructure.PdcCalibrationDate = new CalibrationDate(calData.PdcCalDate);

			//fill calibartion data for various ranges with given data and array dimensions matching Dirana Hardware
			messageStructure.PDC_Ch1_20mA = calData.PdcCal_Ch1_20mA.GetStruct();
			// The order of the struct fields, not the order of these assignments, decides the byte
			// layout.
			messageStructure.PDC_Ch1_100uA = calData.PdcCal_Ch1_100uA.GetStruct();
			messageStructure.PDC_Ch1_1uA = calData.PdcCal_Ch1_1uA.GetStruct();
			messageStructure.PDC_Ch1_10nA = calData.PdcCal_Ch1_10nA.GetStruct();

			messageStructure.PDC_Ch2_20mA = calData.PdcCal_Ch2_20mA.GetStruct();
			messageStructure.PDC_Ch2_100uA = calData.PdcCal_Ch2_100uA.GetStruct();
			messageStructure.PDC_Ch2_1uA = calData.PdcCal_Ch2_1uA.GetStruct();
			messageStructure.PDC_Ch2_10nA = calData.PdcCal_Ch2_10nA.GetStruct();

			// Reserved words are always sent as zeros, whatever calData contains.
			messageStructure.Reserved = new ushort[EngineCommonDefs.PdcCalibrationReservedWords];

			//calculate and store CRC value according to the set data
			this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
		}

		/// <summary>
		/// Get/set the date of PDC calibration
		/// </summary>
		public CalibrationDate PdcCalibrationDate
		{
			get
			{
				return this.messageStructure.PdcCalibrationDate;
			}
			set
			{
				// The CRC must be recomputed after every write to the struct.
				this.messageStructure.PdcCalibrationDate = value;
				//update CRC value
				this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
			}
		}

		/// <summary>
		/// Get/set the whole calibration data set
		/// </summary>
		public PdcCalibrationData CalibrationData
		{
			get
			{
				// Returns a new data object built from the current struct content; the struct
				// itself is not shared with it.
				PdcCalibrationData data = new PdcCalibrationData();
				data.PdcCalDate = messageStructure.PdcCalibrationDate.DateTime;
				data.PdcCal_Ch1_20mA.SetFromStruct(messageStructure.PDC_Ch1_20mA);
				data.PdcCal_Ch1_100uA.SetFromStruct(messageStructure.PDC_Ch1_100uA);
				data.PdcCal_Ch1_1uA.SetFromStruct(messageStructure.PDC_Ch1_1uA);
				data.PdcCal_Ch1_10nA.SetFromStruct(messageStructure.PDC_Ch1_10nA);
				data.PdcCal_Ch2_20mA.SetFromStruct(messageStructure.PDC_Ch2_20mA);
				data.PdcCal_Ch2_100uA.SetFromStruct(messageStructure.PDC_Ch2_100uA);
				data.PdcCal_Ch2_1uA.SetFromStruct(messageStructure.PDC_Ch2_1uA);
				data.PdcCal_Ch2_10nA.SetFromStruct(messageStructure.PDC_Ch2_10nA);
				return data;
			}
			set
			{
				// Only DateTime is set on the existing date; Reserved keeps its current content
				// and the CRC is refreshed below.
				this.messageStructure.PdcCalibrationDate.DateTime = value.PdcCalDate;
				this.messageStructure.PDC_Ch1_20mA = value.PdcCal_Ch1_20mA.GetStruct();
				this.messageStructure.PDC_Ch1_100uA = value.PdcCal_Ch1_100uA.GetStruct();
				this.messageStructure.PDC_Ch1_1uA = value.PdcCal_Ch1_1uA.GetStruct();
				this.messageStructure.PDC_Ch1_10nA = value.PdcCal_Ch1_10nA.GetStruct();
				this.messageStructure.PDC_Ch2_20mA = value.PdcCal_Ch2_20mA.GetStruct();
				this.messageStructure.PDC_Ch2_100uA = value.PdcCal_Ch2_100uA.GetStruct();
				this.messageStructure.PDC_Ch2_1uA = value.PdcCal_Ch2_1uA.GetStruct();
				this.messageStructure.PDC_Ch2_10nA = value.PdcCal_Ch2_10nA.GetStruct();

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
				// Returns 'E' for messages built here, or whatever byte the last SetMessageData
				// loaded.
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
			// The full byte image, including the CRC as last computed.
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
				this.messageStructure = (PdcCalibrationMessageStructure)EngineHelper.SetStructureBytes(data,
					messageStructure.GetType());
			}
			else
			{
				// The logged text names the main calibration message, but it comes from the PDC
				// message; the thrown error is the same.
				EngineLogging.WriteCritical(
					string.Format("CalibartionMessage SetMessageData(byte[] data): Data array length {0} not matching message length {1}!",
					data.Length, this.messageStructure.Length * 2), null);
				// The structure is left unchanged when the length does not match.
				throw new DiranaEngineException(EngineError.WrongMessageLength);

			}
		}

		#region Private data
		/// <summary>
		/// Mutable value-type struct; every setter writes into it directly and then recomputes Crc.
		/// </summary>
		private PdcCalibrationMessageStructure messageStructure;
		#endregion
	}
	#endregion
}
