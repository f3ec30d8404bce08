/*
 * Holds one gain and offset pair, raises PropertyChanged only when a setter actually changes a
 * value, and converts to and from OutputCalibrationStruct for command packing.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages.Old;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OutputCalibration : INotifyPropertyChanged
    {
        /// <summary>
        /// Protected so a subclass can change them without raising notices.
        /// </summary>
        protected float gain;
        protected float offset;

        #region CTOR
        public OutputCalibration()
        {
            this.gain = 0f;
            this.offset = 0f;
        }

        public OutputCalibration(float gain, float offset)
        {
            this.gain = gain;
            this.offset = offset;
        }
        #endregion

        #region Public functions
        public float Gain
        {
            get { return this.gain; }
            // Compares with !=, so assigning the stored value raises nothing, while assigning NaN
            // always raises because NaN never equals itself.
            set { if (this.gain != value) { this.gain = value; this.NotifyPropertyChanged("Gain"); } }
        }

        public float Offset
        {
            get { return this.offset; }
            set { if (this.offset != value) { this.offset = value; this.NotifyPropertyChanged("Offset"); } }
        }

        public override string ToString()
        {
            return this.GetType().Name;
        }
        #endregion

        #region PropertyChanged
        /// <summary>
        /// Notify of a property change using the property name.
        /// </summary>
        /// <param name="name">propertyName</param>
        protected void NotifyPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region Commnad packing
        /// <summary>
        /// Passes gain then offset, in that order, to the struct constructor.
        /// </summary>
        internal OutputCalibrationStruct GetStruct()
        {
            OutputCalibrationStruct res = new OutputCalibrationStruct(this.gain, this.offset);
            return res;
        }

        /// <summary>
        /// Writes the fields directly, so loading from a struct raises no PropertyChanged and a
        /// bound view is not told that Gain or Offset changed.
        /// </summary>
        internal void SetFromStruct(OutputCalibrationStruct outCalStruct)
        {
            this.gain = outCalStruct.Gain;
            this.offset = outCalStruct.Offset;

        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
