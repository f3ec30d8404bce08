using System;
using System.Linq;
using SolbeLor.SpectanoEngine.Common;



namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
	//************************************************************
	//Request main calibration data message
	internal class RequestMainCalibrationMessage : IMessage
	{
		/// <summary>
		/// Construction of message with default values
		/// </summary>
		public RequestMainCalibrationMessage()
		{
			// 'B' requests the main calibration data; the request carries only the header and the
			// CRC.
			this.messageStructure.MessageID = Convert.ToByte('B');
			// A request carries no payload, so the short SimpleMessageLength is used instead of
			// the calibration length.
			this.messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
			this.messageStructure.Length = EngineCommonDefs.SimpleMessageLength;
			// The CRC is computed once here since nothing can change afterwards except through
			// SetMessageData.
			this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
		}

		/// <summary>
		/// Get the message identifier
		/// </summary>
		public char MessageID
		{
			get
			{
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
			// Serialises only the simple header structure and its CRC.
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
				this.messageStructure = (SimpleMessageStructure)EngineHelper.SetStructureBytes(data,
					messageStructure.GetType());
			}
			else
			{
				// The expected byte count is twice Length because Length counts 16-bit words; for
				// example a Length of 3 expects 6 bytes.
				EngineLogging.WriteCritical(
					string.Format("RequestMainCalibrationDataMessage SetMessageData(byte[] data): Data array length {0} not matching message length {1}!",
					data.Length, this.messageStructure.Length * 2), null);
				// Nothing is copied when the length does not match.
				throw new DiranaEngineException(EngineError.WrongMessageLength);

			}
		}

		#region Private data
		// Private Variables
		private SimpleMessageStructure messageStructure;
		#endregion
	}

	//Request PDC calibration data message
	internal class RequestPdcCalibrationMessage : IMessage
	{
		/// <summary>
		/// Construction of message with default values
		/// </summary>
		public RequestPdcCalibrationMessage()
		{
			// 'G' requests the PDC calibration data; it is otherwise identical to the main
			// request.
			this.messageStructure.MessageID = Convert.ToByte('G');
			this.messageStructure.DeviceID = EngineCommonDefs.DiranaDeviceID;
			this.messageStructure.Length = EngineCommonDefs.SimpleMessageLength;
			// The CRC covers the header fields set above, so they must all be set first.
			this.messageStructure.Crc = EngineHelper.CalculateCRC(messageStructure);
		}

		/// <summary>
		/// Get the message identifier
		/// </summary>
		public char MessageID
		{
			get
			{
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
			// Same simple byte layout as the main request; only MessageID differs.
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
				this.messageStructure = (SimpleMessageStructure)EngineHelper.SetStructureBytes(data,
					messageStructure.GetType());
			}
			else
			{
				// Logged before throwing, so the mismatch is recorded even if the caller swallows
				// the exception.
				EngineLogging.WriteCritical(
					string.Format("RequestPdcCalibrationDataMessage SetMessageData(byte[] data): Data array length {0} not matching message length {1}!",
					data.Length, this.messageStructure.Length * 2), null);
				// The structure is left unchanged on failure.
				throw new DiranaEngineException(EngineError.WrongMessageLength);

			}
		}

		#region Private data
		// Private Variables
		private SimpleMessageStructure messageStructure;
		#endregion
	}
}
