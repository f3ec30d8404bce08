using System;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Engine.CalibrationData;

namespace SolbeLor.SpectanoEngine.Engine.Messages.New
{
	/// <summary>
	/// Struct describing the calibration info of the data block
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(
		System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 2)]
	internal struct CalibrationInfoStruct : ICalibrationMessageDataStruct
	{
		/// <summary>
		/// Year of calibration
		/// </summary>
		private ushort year;

		/// <summary>
		/// Month of calibration (1-12)
		/// </summary>
		private byte month;

		/// <summary>
		/// Day of calibration (1 - 31)
		/// </summary>
		private byte day;

		/// <summary>
		/// Constructor from DateTime
		/// </summary>
		public CalibrationInfoStruct(DateTime date)
		{
			// The narrowing casts cannot truncate here because DateTime always yields a year from
			// 1 to 9999, a month from 1 to 12 and a day from 1 to 31.
			this.year = (ushort)date.Year;
			this.month = (byte)date.Month;
			this.day = (byte)date.Day;
		}

		/// <summary>
		/// Constructor from calibration info data
		/// </summary>
		public CalibrationInfoStruct(CalibrationInfoData data)
		{
			// The values are copied as they are, without the clamping that the Day and Month
			// setters apply.
			this.year = data.Year;
			this.month = data.Month;
			this.day = data.Day;
		}

		/// <summary>
		/// Goes through the DateTime property, so an invalid stored date comes back as today's date
		/// rather than throwing.
		/// </summary>
		public ICalibrationData GetData()
		{
			return new CalibrationInfoData(this.DateTime);
		}

		/// <summary>
		/// Get or set the day
		/// </summary>
		public int Day
		{
			get { return Convert.ToInt32(this.day); }
			set
			{
				// Clamps to the range 1 to 31, for example 0 becomes 1 and 40 becomes 31; it does
				// not check against the month, so 31 can still be stored for February.
				if (value < 1)
				{
					this.day = 1;
				}
				else if (value > 31)
				{
					this.day = 31;
				}
				else
				{
					this.day = (byte)(value);
				}
			}
		}

		/// <summary>
		/// Get or set the month
		/// </summary>
		public int Month
		{
			get { return this.month; }
			set
			{
				// Clamps to the range 1 to 12, for example 13 becomes 12.
				if (value < 1)
				{
					this.month = 1;
				}
				else if (value > 12)
				{
					this.month = 12;
				}
				else
				{
					this.month = (byte)value;
				}
			}
		}

		/// <summary>
		/// Get or set the year
		/// </summary>
		public int Year
		{
			get { return this.year; }
			// The cast is unchecked, so a value outside 0 to 65535 wraps around; for example 70000
			// becomes 4464.
			set { this.year = (ushort)value; }
		}

		/// <summary>
		/// Get or set the date as DateTime
		/// </summary>
		public DateTime DateTime
		{
			get
			{
				try
				{
					// An invalid combination such as 31 February, or a year of 0, makes this
					// constructor throw.
					return new DateTime(this.year, this.month, this.day);

				}
				catch (ArgumentOutOfRangeException arEx)
				{
					// An invalid stored date is logged and replaced by today's date, so a read
					// never throws but can silently return a different date.
					EngineLogging.WriteWarning(
					    "MainCalibraion Date was changed because: " + arEx.Message, null);
					
					//Default
					return DateTime.Today;

				}
			}
			set
			{
				this.year = (ushort)value.Year;
				this.month = (byte)value.Month;
				this.day = (byte)value.Day;
			}
		}
	}



}
