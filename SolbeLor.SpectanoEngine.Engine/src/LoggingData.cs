using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
	/// <summary>
	/// Represents logging data retrieved from the TBU.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	[Description("Logging information")]
	public class LoggingData : INotifyPropertyChanged
	{
		/// <summary>
		/// This is set only by SetLoggingInfoFromMessage; ClearData leaves it unchanged.
		/// </summary>
		protected int dataValues;
		/// <summary>
		/// Occurs when a property of this object gets set.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Number of allocated 16bit-data values.
		/// </summary>
		[Description("Number of Values")]
		public int ValuesCount
		{
			get { return this.dataValues; }
		}
		/// <summary>
		/// Number of used 16bit-dataword values.
		/// </summary>
		public int ValuesUsed
		{
			// This can be smaller than ValuesCount when the message held fewer words than it
			// announced.
			get { return this.rawData.Length; }
		}

		/// <summary>
		/// Kind of data inside this instance enumeration.
		/// </summary>
		public LoggingDataType Type
		{
			get;
			private set;
		}

		/// <summary>
		/// True if the TBU returned valid LoggingInfoFrame.
		/// False if the TBU contains invalid data.
		/// </summary>
		public bool LoggingDataAvailable
		{
			get;
			private set;
		}

		/// <summary>
		/// The array starts empty, so ValuesUsed, IsEmpty and DataBytes work before any message
		/// arrives.
		/// </summary>
		protected ushort[] rawData = new ushort[0];
		protected int lastUsedWordIndex = -1;

		/// <summary>
		/// Returns the logging data joined to a byte array.
		/// </summary>
		public byte[] DataBytes
		{
			get
			{
				// Each word yields two bytes in machine byte order, so 0x1234 becomes 34 12 on
				// little-endian systems.
				return rawData.SelectMany((us) => BitConverter.GetBytes(us)).ToArray();
			}
		}

		/// <summary>
		/// Returns the logging data as ushort (so 16Bit) array.
		/// </summary>
		public ushort[] DataWords
		{
			// This returns the stored array itself, so changes made by callers alter this object's
			// data.
			get { return rawData; }
		}

        /// <summary>
        /// Raw data as string.
        /// </summary>
        [Description("Logging data")]
		public string RawData
		{
			get { return BitConverter.ToString(DataBytes); }
		}

		/// <summary>
		/// True if all allocated data values are 0x0000.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (rawData.Length == 0)
					return true;
				else
					return rawData.All((u) => u == 0);
			}
		}

        /// <summary>
        /// True if this is the last dataframe of this logging information retrieval.
        /// </summary>
		public bool IsLastPart
		{
			get
			{
                // With 252 allocated, 249 used gives true (3 unused) and 250 used gives false (2
                // unused).
                return (ValuesCount < EngineCommonDefs.MaxLoggingDataValues) || (ValuesCount-ValuesUsed > 2);
			}
		}

		/// <summary>
		/// Clears all data stored in the Logging Info object.
		/// </summary>
		public void ClearData()
		{
			// Only the words are cleared; ValuesCount, Type and LoggingDataAvailable keep their
			// values.
			this.rawData = new ushort[0];
		}

		internal void AppendDataFromMessage(LoggingInfoMessage loggingInfoMessage)
		{
			int oldLength = rawData.Length;
			Array.Resize(ref rawData, rawData.Length + loggingInfoMessage.Data.Length);
			Array.Copy(loggingInfoMessage.Data, 0, rawData, oldLength, loggingInfoMessage.Data.Length);
		}

		internal void SetLoggingInfoFromMessage(LoggingInfoMessage loggingInfoMessageData)
		{
			this.Type = loggingInfoMessageData.LoggingData;
			this.LoggingDataAvailable = loggingInfoMessageData.LoggingInformationAvailable;
			// Take keeps at most DataValues words, or fewer if the message holds fewer.
			this.rawData = loggingInfoMessageData.DataWords.Take(loggingInfoMessageData.DataValues).ToArray();
			this.dataValues = loggingInfoMessageData.DataValues;
		}

		/// <summary>
		/// This returns the index of the last non-zero word, or -1 when every word is zero or the
		/// array is empty.
		/// </summary>
		protected int GetLastUsedWord(ushort[] rawData)
		{
			for (int i = rawData.Length - 1; i >= 0; i--)
			{
				if (rawData[i] > 0)
					return i;
			}

			return -1;
		}

		public override string ToString()
		{
			return this.GetType().Name;
		}
	}
}
