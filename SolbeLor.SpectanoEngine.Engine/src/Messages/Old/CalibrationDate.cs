using System;
using System.Runtime.InteropServices;

namespace SolbeLor.SpectanoEngine.Engine.Messages.Old
{
    /// <summary>
    /// A calibration date on the wire (two words): year, month, day.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    internal struct CalibrationDate
    {
        public ushort Year;
        public byte Month;
        public byte Day;

        public CalibrationDate(DateTime date)
        {
            Year = (ushort)date.Year;
            Month = (byte)date.Month;
            Day = (byte)date.Day;
        }

        /// <summary>
        /// The date; an unset (all zero) date reads as DateTime.MinValue.
        /// </summary>
        public DateTime DateTime
        {
            get { return Year == 0 || Month == 0 || Day == 0 ? DateTime.MinValue : new DateTime(Year, Month, Day); }
            set { this = new CalibrationDate(value); }
        }
    }
}
