/*
 * Holds nine float calibration values for the internal high-voltage and supply measurements: a
 * gain and an offset for the positive and negative side, a multiplier for each side, and three
 * supply-voltage coefficients. Each setter stores its value and then raises PropertyChanged with
 * the name ObjectHelpers.GetName returns for that property, even when the new value equals the old
 * one. CopyTo moves all nine values into another instance through those setters.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    /// <summary>
    /// Internal HV and voltage measurement calibration data
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class InternalMeasurementCalibrationData : ICalibrationData, INotifyPropertyChanged
    {
        /// <summary>
        /// No constructor sets these, so all nine start at 0; CopyTo is the shown way to fill an
        /// instance in one step.
        /// </summary>
        private float highVoltageGainPos;
        private float highVoltageOffsetPos;
        private float highVoltageGainNeg;
        private float highVoltageOffsetNeg;
        private float multiplierPos;
        private float multiplierNeg;
        private float supplyVoltageACoefficient;
        private float supplyVoltageBCoefficient;
        private float supplyVoltageCCoefficient;

        public float HighVoltageGainPos
        {
            get
            {
                return this.highVoltageGainPos;
            }
            set
            {
                highVoltageGainPos = value;
                // There is no equality check, so assigning the stored value still notifies;
                // OutputCalibrationData and PDC_Calibration skip unchanged values instead. The
                // name passed comes from an expression that refers to the property rather than
                // from a string literal.
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.HighVoltageGainPos));
            }
        }

        public float HighVoltageOffsetPos
        {
            get
            {
                return this.highVoltageOffsetPos;
            }
            set
            {
                this.highVoltageOffsetPos = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.HighVoltageOffsetPos));
            }
        }

        public float HighVoltageGainNeg
        {
            get
            {
                return this.highVoltageGainNeg;
            }
            set
            {
                this.highVoltageGainNeg = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.HighVoltageGainNeg));
            }
        }


        public float HighVoltageOffsetNeg
        {
            get
            {
                return this.highVoltageOffsetNeg;
            }
            set
            {
                this.highVoltageOffsetNeg = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.HighVoltageOffsetNeg));
            }
        }

        [Description("HW0: Positive 15 V multiplier / HW1: Positive peak signal multiplier")]
        public float MultiplierPos
        {
            get
            {
                return this.multiplierPos;
            }
            set
            {
                this.multiplierPos = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.MultiplierPos));
            }
        }
        [Description("HW0: Negative 15 V multiplier / HW1: Negative peak signal multiplier")]
        public float MultiplierNeg
        {
            get
            {
                return this.multiplierNeg;
            }
            set
            {
                this.multiplierNeg = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.MultiplierNeg));
            }
        }

        public float SupplyVoltageACoefficient
        {
            get { return supplyVoltageACoefficient; }
            set
            {
                supplyVoltageACoefficient = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.SupplyVoltageACoefficient));
            }
        }

        public float SupplyVoltageBCoefficient
        {
            get { return supplyVoltageBCoefficient; }
            set
            {
                supplyVoltageBCoefficient = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.SupplyVoltageBCoefficient));
            }
        }

        public float SupplyVoltageCCoefficient
        {
            get { return supplyVoltageCCoefficient; }
            set
            {
                supplyVoltageCCoefficient = value;
                RaisePropertyChanged(ObjectHelpers.GetName(() => this.SupplyVoltageCCoefficient));
            }
        }


        /// <summary>
        /// Only the type name is shown, so the values are seen by expanding the object in a
        /// property grid.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name;
        }

        /// <summary>
        /// Returns false and leaves the target untouched when data is null or of another type.
        /// Otherwise it assigns through the target's setters, so the target raises nine
        /// PropertyChanged events, one per property in the order of the assignments below, even for
        /// values that already match.
        /// </summary>
        public bool CopyTo(ICalibrationData data)
        {
            InternalMeasurementCalibrationData targetData = data as InternalMeasurementCalibrationData;
            if (targetData == null)
                return false;

            targetData.HighVoltageGainNeg = this.HighVoltageGainNeg;
            targetData.HighVoltageGainPos = this.HighVoltageGainPos;
            targetData.HighVoltageOffsetNeg = this.HighVoltageOffsetNeg;
            targetData.HighVoltageOffsetPos = this.HighVoltageOffsetPos;
            targetData.MultiplierNeg = this.MultiplierNeg;
            targetData.MultiplierPos = this.MultiplierPos;
            targetData.SupplyVoltageACoefficient = this.SupplyVoltageACoefficient;
            targetData.SupplyVoltageBCoefficient = this.SupplyVoltageBCoefficient;
            targetData.SupplyVoltageCCoefficient = this.SupplyVoltageCCoefficient;

            return true;
        }

        /// <summary>
        /// Sends one event per name in order and does nothing without subscribers; every setter
        /// here passes exactly one name.
        /// </summary>
        protected virtual void RaisePropertyChanged(params string[] propertyNames)
        {
            if (this.PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
