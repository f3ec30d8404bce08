/*
 * Stores a calibration date as separate year, month and day fields and exposes them both one by
 * one and as a single DateTime. The Month and Day setters clamp into 1 to 12 and 1 to 31. The Date
 * getter caps the day at the month's length, so a stored day past the month's end still reads
 * without failing. Every change raises PropertyChanged for all four properties, because Date
 * depends on each field and the Date setter rewrites all three. CopyTo transfers the value through
 * Date.
 */
using System;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DescriptionAttribute("Calibration info data block.")]
    public class CalibrationInfoData : ICalibrationData, INotifyPropertyChanged
    {
        #region Fields

        private UInt16 year;
        private byte month;
        private byte day;

        #endregion

        #region Constructors

        public CalibrationInfoData()
            : this(DateTime.MinValue)
        {
        }

        public CalibrationInfoData(DateTime dateTime)
        {
            this.Date = dateTime;
        }

        /// <summary>
        /// The casts truncate to the field widths and do not clamp as the Month and Day setters do,
        /// and no event is raised.
        /// </summary>
        public CalibrationInfoData(int year, int month, int day)
        {
            this.year = (UInt16)year;
            this.month = (byte)month;
            this.day = (byte)day;
        }

        #endregion

        #region Properties

        /// <summary>
        ///  Calibration year.
        /// </summary>
        public UInt16 Year
        {
            get
            {
                return year;
            }
            set
            {
                // Not clamped, but the Date getter builds a DateTime from it, which accepts only
                // years 1 through 9999.
                year = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///  Calibration month.
        /// </summary>
        public byte Month
        {
            get
            {
                return month;
            }
            set
            {
                // Clamps rather than rejects: 0 becomes 1 and 13 becomes 12.
                month = Math.Min((byte)12, Math.Max((byte)1, value));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///  Calibration day.
        /// </summary>
        public byte Day
        {
            get
            {
                return day;
            }
            set
            {
                // Clamps to 31 only, not to the month's length: 0 becomes 1, 40 becomes 31, and 31
                // is kept even for month 4.
                day = Math.Min((byte)31, Math.Max((byte)1, value));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        ///  Calibration date.
        /// </summary>
        public DateTime Date
        {
            get
            {
                // A day past the end of the month, e.g. month 2 with day 30, reads as the month's
                // last day.
                return new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)));
            }
            set
            {
                // A DateTime always yields parts in range, so nothing is clamped here; the time of
                // day is dropped.
                year = (UInt16)value.Year;
                month = (byte)value.Month;
                day = (byte)value.Day;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises all four names unconditionally, even when the assigned value equals the stored
        /// one.
        /// </summary>
        protected virtual void RaisePropertyChanged()
        {
            RaisePropertyChanged("Year");
            RaisePropertyChanged("Month");
            RaisePropertyChanged("Day");
            RaisePropertyChanged("Date");
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region ICalibrationData

        public bool CopyTo(ICalibrationData data)
        {
            // The as cast yields null both for a null argument and for any other ICalibrationData
            // type, and both cases return false.
            CalibrationInfoData destination = data as CalibrationInfoData;
            if (destination == null)
                return false;
            // Copies through Date, so the destination receives the capped day. A stored month 2
            // with day 30 arrives as day 28 or 29, and the destination raises its four change
            // events.
            destination.Date = Date;
            return true;
        }

        #endregion

        #region Overrides

        public override string ToString()
        {
            // The text follows the current culture's short date pattern.
            return Date.ToShortDateString();
        }

        #endregion
    }
}
