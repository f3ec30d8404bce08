/*
 * Keeps a gain and offset plus a fixed array of ten CorrectionFactor slots for output calibration.
 * The slots are exposed both as the live array and as CorrectionFactor0 to CorrectionFactor9,
 * which read and write the same elements by index. Gain and Offset notify only on change, while
 * each slot setter always notifies under two names, its own and "CorrectionFactors". CopyTo writes
 * another instance's fields directly.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Engine;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    /// <summary>
    /// Contains output calibration data for each range in device
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class OutputCalibrationData : ICalibrationData, INotifyPropertyChanged
    {
        #region Fields
        private float gain;
        private float offset;
        /// <summary>
        /// Length 10 matches the ten indexed properties: a shorter array makes the higher
        /// CorrectionFactorN properties throw, and a longer one leaves slots reachable only through
        /// the array.
        /// </summary>
        private CorrectionFactor[] correctionFactors = new CorrectionFactor[10];
        #endregion

        #region CTOR
        public OutputCalibrationData()
        {
            // Both constructors fill all ten slots with new CorrectionFactor instances before
            // anything reads them.
            InitializeCorrectionFactors();
        }

        public OutputCalibrationData(float gain, float offset)
        {
            InitializeCorrectionFactors();
            // Fields are set directly; no listener can be attached yet during construction.
            this.gain = gain;
            this.offset = offset;
        }

        #region Methods
        protected void InitializeCorrectionFactors()
        {
            for (int i = 0; i < this.correctionFactors.Length; ++i)
                this.correctionFactors[i] = new CorrectionFactor();
        }
        #endregion
        #endregion

        #region Public properties

        public float Gain
        {
            get
            {
                return this.gain;
            }
            set
            {
                // Skips equal values, so re-assigning the same gain raises nothing; NaN never
                // compares equal and so always raises.
                if (value == this.gain)
                    return;

                this.gain = value;
                RaisePropertyChanged("Gain");
            }
        }

        public float Offset
        {
            get
            {
                return this.offset;
            }
            set
            {
                if (value == this.offset)
                    return;

                this.offset = value;
                RaisePropertyChanged("Offset");
            }
        }

        /// <summary>
        /// Returns the stored array itself, not a copy: writing an element through it changes the
        /// slot that CorrectionFactorN reads but raises no PropertyChanged.
        /// </summary>
        public CorrectionFactor[] CorrectionFactors
        {
            get
            {
                return this.correctionFactors;
            }
        }

        public CorrectionFactor CorrectionFactor0
        {
            get { return correctionFactors[0]; }
            set
            {
                correctionFactors[0] = value;
                // Both names are raised so listeners bound to the single slot and to the whole
                // array each refresh; there is no equality check, so re-assigning the same factor
                // still notifies.
                RaisePropertyChanged("CorrectionFactor0", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor1
        {
            get { return correctionFactors[1]; }
            set
            {
                correctionFactors[1] = value;
                RaisePropertyChanged("CorrectionFactor1", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor2
        {
            get { return correctionFactors[2]; }
            set
            {
                correctionFactors[2] = value;
                RaisePropertyChanged("CorrectionFactor2", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor3
        {
            get { return correctionFactors[3]; }
            set
            {
                correctionFactors[3] = value;
                RaisePropertyChanged("CorrectionFactor3", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor4
        {
            get { return correctionFactors[4]; }
            set
            {
                correctionFactors[4] = value;
                RaisePropertyChanged("CorrectionFactor4", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor5
        {
            get { return correctionFactors[5]; }
            set
            {
                correctionFactors[5] = value;
                RaisePropertyChanged("CorrectionFactor5", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor6
        {
            get { return correctionFactors[6]; }
            set
            {
                correctionFactors[6] = value;
                RaisePropertyChanged("CorrectionFactor6", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor7
        {
            get { return correctionFactors[7]; }
            set
            {
                correctionFactors[7] = value;
                RaisePropertyChanged("CorrectionFactor7", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor8
        {
            get { return correctionFactors[8]; }
            set
            {
                correctionFactors[8] = value;
                RaisePropertyChanged("CorrectionFactor8", "CorrectionFactors");
            }
        }

        public CorrectionFactor CorrectionFactor9
        {
            get { return correctionFactors[9]; }
            set
            {
                correctionFactors[9] = value;
                RaisePropertyChanged("CorrectionFactor9", "CorrectionFactors");
            }
        }
        #endregion



        /// <summary>
        /// The target receives a copy of this array, so later CorrectionFactorN assignments through
        /// either object do not affect the other. The fields are written directly, so the target raises no
        /// PropertyChanged. Returns false for null or another type.
        /// </summary>
        public bool CopyTo(ICalibrationData data)
        {
            OutputCalibrationData targetData = data as OutputCalibrationData;
            if (targetData == null)
                return false;

            // The array is replaced rather than filled in place, so anyone who took the target's
            // array from CorrectionFactors before the copy still holds the old array and does not
            // see the copied values.
            targetData.correctionFactors = (CorrectionFactor[])this.correctionFactors.Clone();
            targetData.gain = this.gain;
            targetData.offset = this.offset;
            return true;
        }

        /// <summary>
        /// One event per name, in order; slot setters pass two names, Gain and Offset pass one.
        /// </summary>
        protected virtual void RaisePropertyChanged(params string[] propertyNames)
        {
            if (this.PropertyChanged != null)
            {
                foreach (string propertyName in propertyNames)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
