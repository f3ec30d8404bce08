/*
 * Holds one channel's measurement mode and capacitance and converts the pair to and from the text
 * "capacitance [mode]", built from enum descriptions. ToString writes that text and the
 * SettingString setter reads it back, so the two formats must stay in step. Equality, the ==
 * operator and the hash all use the same two fields.
 */
using SolbeLor.SpectanoEngine.Common.Data;
using static SolbeLor.SpectanoEngine.Engine.IOConfiguration;
using System;

namespace SolbeLor.SpectanoEngine.Data
{
    [Serializable]
    public sealed class ChannelSetting
    {
        #region Private Field Declaration

        private MeasurementMode mode;
        private MeasurementCapacitance capacitance;

        #endregion

        #region Constructor
        public ChannelSetting()
        { }

        public ChannelSetting(MeasurementMode mode, MeasurementCapacitance capacitance)
        {
            this.mode = mode;
            this.capacitance = capacitance;
        }

        public ChannelSetting(string modeString, string capacitanceString)
        {
            // Enum.Parse matches enum member names, not descriptions, and throws on an unknown
            // name, unlike the single-string constructor.
            this.mode = (MeasurementMode)Enum.Parse(typeof(MeasurementMode), modeString);
            this.capacitance = (MeasurementCapacitance)Enum.Parse(typeof(MeasurementCapacitance), capacitanceString);
        }

        public ChannelSetting(string settingString)
        {
            // Goes through the SettingString setter, so malformed text falls back to Unknown/None
            // instead of throwing.
            this.SettingString = settingString;
        }

        #endregion

        #region Public Property

        public MeasurementMode Mode { get { return mode; } set { mode = value; } }
        public MeasurementCapacitance Capacitance { get { return capacitance; } set { capacitance = value; } }
        /// <summary>
        /// Looks only at capacitance, while InputConfiguration's Activate looks only at mode.
        /// </summary>
        public bool IsActive { get { return capacitance != MeasurementCapacitance.None; } }

        public InputConfiguration InputConfiguration
        {
            get
            {
                // A new object on each read; Activate is false only when mode is None.
                return new InputConfiguration()
                {
                    Activate = mode != MeasurementMode.None,
                    AutoFDSRanging = true
                };
            }
        }

        /// <summary>
        /// Intended for Serialization/Deserialization
        /// </summary>
        public string SettingString
        {
            get { return this.ToString(); }
            set
            {
                try
                {
                    // For text "A [B]" splitting on the brackets gives "A " and "B", so parts[0]
                    // holds the capacitance description and parts[1] the mode description.
                    var parts = value.Split(new string[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries);
                    this.mode = (MeasurementMode)EnumDescription.GetEnumForDescription(typeof(MeasurementMode), parts[1].Trim());
                    this.capacitance = (MeasurementCapacitance)EnumDescription.GetEnumForDescription(typeof(MeasurementCapacitance), parts[0].Trim());
                }
                catch
                {
                    // Any exception lands here, including a null value or text without brackets,
                    // since parts[1] is then out of range; ToString's output for a None field has
                    // no brackets and ends up here.
                    this.mode = MeasurementMode.Unknown;
                    this.capacitance = MeasurementCapacitance.None;
                }
            }
        }
        #endregion

        #region Public Override Method

        public override string ToString()
        {
            if (this.capacitance == MeasurementCapacitance.None || this.mode == MeasurementMode.None)
                return EnumDescription.Get(MeasurementMode.Unknown);
            return EnumDescription.Get(this.capacitance) + " [" + EnumDescription.Get(this.mode) + "]";
        }
        public override bool Equals(object obj)
        {
            // A non-ChannelSetting or null casts to null, and this is never null, so the result is
            // false.
            return (obj as ChannelSetting) == this;
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // The multiply may overflow; unchecked lets it wrap instead of throwing.
                return (mode.GetHashCode() * 397) ^ capacitance.GetHashCode();
            }
        }
        public static bool operator ==(ChannelSetting s1, ChannelSetting s2)
        {
            if (ReferenceEquals(s1, s2))
                return true;

            if((object)s1 == null && (object)s2 == null)
                return true;

            // Casting to object keeps these null checks from re-entering this operator.
            if ((object)s1 == null || (object)s2 == null)
                return false;

            return s1.mode == s2.mode && s1.capacitance == s2.capacitance;
        }
        public static bool operator !=(ChannelSetting s1, ChannelSetting s2)
        {
            return !(s1 == s2);
        }
        #endregion

        #region Static Property
        /// <summary>
        /// Returns a fresh instance on each read, with both fields at their enum defaults.
        /// </summary>
        public static ChannelSetting Empty { get { return new ChannelSetting(); } }
        #endregion
    }
}
