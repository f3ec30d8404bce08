/*
 * Groups PDC calibration for four current ranges, each a PDC_Calibration, with two dynamic gain
 * factors and an input resistance. All seven are plain auto-properties, so setting them raises no
 * PropertyChanged and edits inside a range are not forwarded to this object's listeners. CopyTo
 * fills another instance, building each range through PdcRangeCalibrationStruct.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages.New;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    /// <summary>
    /// PDC measurement calibration data.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("PDC measurement calibration data.")]
    public class PdcCalibrationDataNew : ICalibrationData, INotifyPropertyChanged
    {
        /// <summary>
        /// Each range starts as a PDC_Calibration with all eight values at 0; the three float
        /// properties start at 0.
        /// </summary>
        public PdcCalibrationDataNew()
        {
            this.RangeCalibration0_20mA = new PDC_Calibration();
            this.RangeCalibration1_100uA = new PDC_Calibration();
            this.RangeCalibration2_1uA = new PDC_Calibration();
            this.RangeCalibration3_10nA = new PDC_Calibration();
        }

        public PDC_Calibration RangeCalibration0_20mA { get; set; }
        public PDC_Calibration RangeCalibration1_100uA { get; set; }
        public PDC_Calibration RangeCalibration2_1uA { get; set; }
        public PDC_Calibration RangeCalibration3_10nA { get; set; }

        public float DynamicGainFactor0_1uA { get; set; }
        public float DynamicGainFactor1_10nA { get; set; }
        public float PdcInputResistance { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns the type name for display in a property grid.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name;
        }

        /// <summary>
        /// The three float values are copied, and each range is copied into a new object, so an edit
        /// to a range through either object does not show in the other. Returns false for null or
        /// another type.
        /// </summary>
        public bool CopyTo(ICalibrationData data)
        {
            PdcCalibrationDataNew targetData = data as PdcCalibrationDataNew;
            if (targetData == null)
                return false;

            targetData.PdcInputResistance = this.PdcInputResistance;
            targetData.DynamicGainFactor0_1uA = this.DynamicGainFactor0_1uA;
            targetData.DynamicGainFactor1_10nA = this.DynamicGainFactor1_10nA;
            // Each range goes through PdcRangeCalibrationStruct and back out through GetData, the
            // same struct round trip that FdsCalibrationData.CopyTo uses with its own struct type.
            targetData.RangeCalibration0_20mA = new PdcRangeCalibrationStruct(this.RangeCalibration0_20mA).GetData();
            targetData.RangeCalibration1_100uA = new PdcRangeCalibrationStruct(this.RangeCalibration1_100uA).GetData();
            targetData.RangeCalibration2_1uA = new PdcRangeCalibrationStruct(this.RangeCalibration2_1uA).GetData();
            targetData.RangeCalibration3_10nA = new PdcRangeCalibrationStruct(this.RangeCalibration3_10nA).GetData();

            return true;
        }
    }
}
