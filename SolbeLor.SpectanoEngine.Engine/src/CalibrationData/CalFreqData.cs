/*
 * Holds one calibration point: a frequency in hertz and two complex impedances, the virtual
 * reference impedance and the input impedance, each split into real and imaginary float parts.
 * Every property setter compares the new value with the stored one and raises PropertyChanged
 * under the property's own name only when they differ. A container subscribed to these events
 * therefore hears only edits that change a value. No range checks are made, so any float,
 * including negatives, is accepted.
 */
using System;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DescriptionAttribute("Calibration frequency data block.")]
    public class CalFreqData : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Set to EngineCommonDefs.MinFrequency by the parameterless constructor; the four
        /// impedance parts start at zero.
        /// </summary>
        private float calFreq;
        private float zvr_Real;
        private float zvr_Imag;
        private float zi_Real;
        private float zi_Imag;

        #endregion

        #region Constructors

        public CalFreqData()
        {
            calFreq = EngineCommonDefs.MinFrequency;
            zvr_Real = 0.0f;
            zvr_Imag = 0.0f;
            zi_Real = 0.0f;
            zi_Imag = 0.0f;
        }

        /// <summary>
        /// Stores the arguments as given, without range checks and without raising PropertyChanged,
        /// since no handler can be attached yet.
        /// </summary>
        public CalFreqData(float calFreq, float zvr_Real, float zvr_Imag, float zi_Real, float zi_Imag)
        {
            this.calFreq = calFreq;
            this.zvr_Real = zvr_Real;
            this.zvr_Imag = zvr_Imag;
            this.zi_Real = zi_Real;
            this.zi_Imag = zi_Imag;
        }

        #endregion

        #region Properties

        [DescriptionAttribute("At which calibration frequency in [Hz] the ZVR and ZI corresponds too.")]
        public float CalFreq
        {
            get
            {
                return calFreq;
            }
            set
            {
                // Float comparison means assigning the same number twice raises the event once,
                // while assigning NaN raises it on every set because NaN never equals itself.
                if (calFreq != value)
                {
                    calFreq = value;
                    NotifyPropertyChanged("CalFreq");
                }
            }
        }

        [DescriptionAttribute("Real part of the virtual reference impedance at calibration frequency.")]
        public float Zvr_Real
        {
            get
            {
                return zvr_Real;
            }
            set
            {
                if (zvr_Real != value)
                {
                    zvr_Real = value;
                    NotifyPropertyChanged("Zvr_Real");
                }
            }
        }

        [DescriptionAttribute("Imaginary part of the virtual reference impedance at calibration frequency.")]
        public float Zvr_Imag
        {
            get
            {
                return zvr_Imag;
            }
            set
            {
                if (zvr_Imag != value)
                {
                    zvr_Imag = value;
                    NotifyPropertyChanged("Zvr_Imag");
                }
            }
        }

        [DescriptionAttribute("Real part of input impedance at calibration frequency.")]
        public float Zi_Real
        {
            get
            {
                return zi_Real;
            }
            set
            {
                if (zi_Real != value)
                {
                    zi_Real = value;
                    NotifyPropertyChanged("Zi_Real");
                }
            }
        }

        [DescriptionAttribute("Imaginary part of input impedance at calibration frequency.")]
        public float Zi_Imag
        {
            get
            {
                return zi_Imag;
            }
            set
            {
                if (zi_Imag != value)
                {
                    zi_Imag = value;
                    NotifyPropertyChanged("Zi_Imag");
                }
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Returns only the type name, so every instance shows the same text whatever its values.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached; the name passed must match the property name
        /// so bound listeners refresh the right value.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
