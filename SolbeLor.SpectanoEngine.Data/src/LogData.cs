/*
 * Keeps three logs of 16-bit words, one per LoggingDataType, each with the time it was last set.
 * Set flattens the incoming entries into words, and for BeforeExecution it also parses them into
 * FDS blocks. For data-contract serialization the word arrays are not written directly.
 * LogDataSerialized turns each array into a Base64 string and back, and OnDeserialized then
 * rebuilds the FDS blocks from the restored BeforeExecution words.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Data
{
	[Serializable]
	[DataContract]
	public class LogData
	{
		/// <summary>
		/// All three keys start out present with null, so the indexer and IsEmpty can look up these
		/// types without a missing-key error.
		/// </summary>
		private Dictionary<LoggingDataType, ushort[]> logData = new Dictionary<LoggingDataType, ushort[]>
		{
			{LoggingDataType.BeforeExecution, null},
			{LoggingDataType.AfterExecution, null},
			{LoggingDataType.FullFillState, null},
		};

		[DataMember] private Dictionary<LoggingDataType, DateTime> timeStamps = new Dictionary<LoggingDataType, DateTime>
		{
			{LoggingDataType.BeforeExecution, DateTime.MinValue},
			{LoggingDataType.AfterExecution, DateTime.MinValue},
			{LoggingDataType.FullFillState, DateTime.MinValue},
		};

		public LogData()
		{
			LoggingInformationFDS = new LoggingInformationFds.FdsLogStruct[] {};
		}

		public void Set(LoggingDataType type, IEnumerable<LoggingData> loggingInformation)
		{
			// Words are taken only up to the first empty entry, so later entries are dropped even
			// if they are not empty.
			logData[type] = loggingInformation
				.TakeWhile(l => !l.IsEmpty)
				.SelectMany(l => l.DataWords)
				.ToArray();
			timeStamps[type] = DateTime.Now;

			if (type == LoggingDataType.BeforeExecution)
			{
				// The blocks are built from the whole sequence, not the truncated one.
				LoggingInformationFDS = new LoggingInformationFds(loggingInformation).Blocks;
			}
		}

		public ushort[] this[LoggingDataType type]
		{
			get { return logData[type]; }
			internal set { logData[type] = value; }
		}

		public DateTime GetTimestamp(LoggingDataType type)
		{
			return timeStamps[type];
		}


		public LoggingInformationFds.FdsLogStruct[] LoggingInformationFDS { get; private set; }

		public bool IsEmpty
		{
			// An array of length zero, as Set produces when the first entry is empty, counts as
			// data.
			get { return logData.All(l => (l.Value == null)); }
		}

		[DataMember]
		private Dictionary<LoggingDataType, string> LogDataSerialized
		{
			get
			{
				return logData
					.ToDictionary(
						k => (k.Key),
						v => (GetString(v.Value))
					);
			}
			set
			{
				logData = value
					.ToDictionary(
						k => (k.Key),
						v => (GetWords(v.Value))
					);

				// Keys missing from the stored data are added back as null, so lookups on the
				// three types keep working.
				if (!logData.ContainsKey(LoggingDataType.BeforeExecution))
				{
					logData.Add(LoggingDataType.BeforeExecution, null);
				}

				if (!logData.ContainsKey(LoggingDataType.AfterExecution))
				{
					logData.Add(LoggingDataType.AfterExecution, null);
				}

				if (!logData.ContainsKey(LoggingDataType.FullFillState))
				{
					logData.Add(LoggingDataType.FullFillState, null);
				}
			}
		}

		private string GetString(IEnumerable<UInt16> data)
		{
			if (data == null)
			{
				return null;
			}

			// Each word becomes two bytes in the machine's byte order; on little-endian, 0x0203
			// gives 03 02.
			return Convert.ToBase64String(
				data
					.SelectMany(w => BitConverter.GetBytes(w))
					.ToArray(),
				Base64FormattingOptions.InsertLineBreaks
			);
		}

		private UInt16[] GetWords(string dataString)
		{
			// Null and empty strings both restore as null.
			if (string.IsNullOrEmpty(dataString))
			{
				return null;
			}

			return Convert.FromBase64String(dataString)
				.SplitIntoGroups(2)
				.Select(b => BitConverter.ToUInt16(b, 0))
				.ToArray();
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// logData may still be null here if no stored log data was read.
			if (logData != null
			    && logData.ContainsKey(LoggingDataType.BeforeExecution)
			    && logData[LoggingDataType.BeforeExecution] != null)
			{
				LoggingInformationFDS = new LoggingInformationFds(logData[LoggingDataType.BeforeExecution]).Blocks;
			}
			else
			{
				LoggingInformationFDS = new LoggingInformationFds.FdsLogStruct[] {};
			}
		}
	}
}
