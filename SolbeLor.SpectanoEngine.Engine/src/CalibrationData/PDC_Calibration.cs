/*
 * Holds eight float calibration values for one PDC measurement range, each a property that
 * notifies only when its value changes. GetStruct and SetFromStruct translate between this object
 * and the PDC_MeasurementCalibration message, using the same eight values in the same order as the
 * full constructor. PdcCalibrationDataNew keeps four of these, one per range.
 */
using System;
using System.ComponentModel;

using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages.Old;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    /// <summary>
    /// PDC measurement calibration data.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("PDC measurement calibration data.")]
    public class PDC_Calibration : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// All 0 after the parameterless constructor; SetFromStruct overwrites all eight at once.
        /// </summary>
        private float gain;
        private float n_Max;
        private float n_Min;
        private float epsilon;
        private float n_stn;
        private float n_stp;
        private float v_stn;
        private float v_stp;
        #endregion

        #region CTOR
        public PDC_Calibration()
        {
            this.gain = 0f;
            this.n_Max = 0f;
            this.n_Min = 0f;
            this.epsilon = 0f;
            this.n_stn = 0f;
            this.n_stp = 0f;
            this.v_stn = 0f;
            this.v_stp = 0f;
        }

        /// <summary>
        /// All parameters are positional floats, so swapping two arguments still compiles; the
        /// order is gain, nMax, nMin, epsilon, n_stn, n_stp, v_stn, v_stp, the same order GetStruct
        /// passes to PDC_MeasurementCalibration.
        /// </summary>
        public PDC_Calibration(float gain, float nMax, float nMin, float epsilon, float n_stn, float n_stp, float v_stn, float v_stp)
        {
            this.gain = gain;
            this.n_Max = nMax;
            this.n_Min = nMin;
            this.epsilon = epsilon;
            this.n_stn = n_stn;
            this.n_stp = n_stp;
            this.v_stn = v_stn;
            this.v_stp = v_stp;
        }
        #endregion

        #region Public functions

        [Description("Input signal gain.")]
        public float Gain
        {
            get { return this.gain; }
            // As with every setter here, assigning the stored value raises nothing and assigning
            // NaN always raises, since NaN != NaN. The notified name is a string literal that has
            // to match the property name.
            set { if (this.gain != value) { this.gain = value; this.NotifyPropertyChanged("Gain"); } }
        }

        [Description("Max limit of the ADC result for the current range.")]
        public float N_Max
        {
            get { return this.n_Max; }
            set { if (this.n_Max != value) { this.n_Max = value; this.NotifyPropertyChanged("N_Max"); } }
        }

        [Description("Min limit of the ADC result for the current range.")]
        public float N_Min
        {
            get { return this.n_Min; }
            set { if (this.n_Min != value) { this.n_Min = value; this.NotifyPropertyChanged("N_Min"); } }
        }

        [Description("Gain for the dynamic current correction.")]
        public float Epsilon
        {
            get { return this.epsilon; }
            set { if (this.epsilon != value) { this.epsilon = value; this.NotifyPropertyChanged("Epsilon"); } }
        }

        [Description("Negative limit of the ADC result for reconstructing of the Vst (dynamic current correction).")]
        public float N_stn
        {
            get { return this.n_stn; }
            set { if (this.n_stn != value) { this.n_stn = value; this.NotifyPropertyChanged("N_stn"); } }
        }

        [Description("Positive limit of the ADC result for reconstructing of the Vst (dynamic current correction).")]
        public float N_stp
        {
            get { return this.n_stp; }
            set { if (this.n_stp != value) { this.n_stp = value; this.NotifyPropertyChanged("N_stp"); } }
        }

        [Description("Negative offset voltage for Vst reconstruction (dynamic current correction).")]
        public float V_stn
        {
            get { return this.v_stn; }
            set { if (this.v_stn != value) { this.v_stn = value; this.NotifyPropertyChanged("V_stn"); } }
        }

        [Description("Positive offset voltage for Vst reconstruction (dynamic current correction).")]
        public float V_stp
        {
            get { return this.v_stp; }
            set { if (this.v_stp != value) { this.v_stp = value; this.NotifyPropertyChanged("V_stp"); } }
        }

        /// <summary>
        /// Type name only, shown as the collapsed label in a property grid.
        /// </summary>
        public override string ToString()
        {
            return this.GetType().Name;
        }
        #endregion

        #region Command packing
        internal PDC_MeasurementCalibration GetStruct()
        {
            // Values go positionally into PDC_MeasurementCalibration, so reordering these
            // arguments, or that constructor's parameters, without the other would store values in
            // the wrong fields.
            PDC_MeasurementCalibration res = new PDC_MeasurementCalibration(this.gain, this.n_Max, this.n_Min, this.epsilon, this.n_stn, this.n_stp, this.v_stn, this.v_stp);
            return res;
        }

        /// <summary>
        /// Fields are written directly, so loading a received calibration raises no PropertyChanged
        /// and bound views are not told of the new values.
        /// </summary>
        internal void SetFromStruct(PDC_MeasurementCalibration pdcCalibration)
        {
            this.gain = pdcCalibration.Gain;
            this.n_Max = pdcCalibration.N_Max;
            this.n_Min = pdcCalibration.N_Min;
            this.epsilon = pdcCalibration.Epsilon;
            this.n_stn = pdcCalibration.N_stn;
            this.n_stp = pdcCalibration.N_stp;
            this.v_stn = pdcCalibration.V_stn;
            this.v_stp = pdcCalibration.V_stp;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Private, so a subclass cannot raise PropertyChanged through it; each call raises one
        /// event.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
