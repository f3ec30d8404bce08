/*
 * Groups three CalFreqData blocks as FDS measurement calibration data and converts between them
 * and the FDS_MeasurementCalibration message structure. The class subscribes to each block's
 * PropertyChanged and re-raises the event under the same property name. A listener on this object
 * therefore hears edits to any block but cannot tell which block changed. GetStruct packs the
 * blocks into the structure. SetFromStruct writes the structure back value by value through the
 * block setters, so each changed value surfaces as an event here.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Engine;
using SolbeLor.SpectanoEngine.Engine.Messages.Old;

namespace SolbeLor.SpectanoEngine.Engine.CalibrationData
{
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DescriptionAttribute("FDS measurement calibration data.")]
    public class FDS_Calibration : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Non-null after either constructor when given non-null blocks; the properties and
        /// SetFromStruct dereference these without checks.
        /// </summary>
        private CalFreqData freqData0;
        private CalFreqData freqData1;
        private CalFreqData freqData2;

        #endregion

        #region Constructors

        public FDS_Calibration()
        {
            freqData0 = new CalFreqData();
            freqData0.PropertyChanged += freqData_PropertyChanged;
            freqData1 = new CalFreqData();
            freqData1.PropertyChanged += freqData_PropertyChanged;
            freqData2 = new CalFreqData();
            freqData2.PropertyChanged += freqData_PropertyChanged;
        }

        /// <summary>
        /// The blocks are kept by reference, not copied, so later edits through the caller's
        /// references also raise events here. None of the arguments may be null, since subscribing
        /// dereferences them.
        /// </summary>
        public FDS_Calibration(CalFreqData data0, CalFreqData data1, CalFreqData data2)
        {
            freqData0 = data0;
            freqData0.PropertyChanged += freqData_PropertyChanged;
            freqData1 = data1;
            freqData1.PropertyChanged += freqData_PropertyChanged;
            freqData2 = data2;
            freqData2.PropertyChanged += freqData_PropertyChanged;
        }

        /// <summary>
        /// Forwards the inner name unchanged: an edit to Zi_Real on block 2 is raised here as
        /// "Zi_Real", exactly like one on block 0.
        /// </summary>
        void freqData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }
        #endregion

        #region Properties

        [DescriptionAttribute("FDS Calibration Frequency Block 0.")]
        public CalFreqData FreqData0
        {
            get
            {
                return freqData0;
            }
            set
            {
                // The value must not be null, because the next line subscribes to it. The event
                // fires on every assignment, even when the same block is assigned again.
                freqData0 = value;
                freqData0.PropertyChanged += freqData_PropertyChanged;
                NotifyPropertyChanged("FreqData0");
            }
        }

        [DescriptionAttribute("FDS Calibration Frequency Block 1.")]
        public CalFreqData FreqData1
        {
            get
            {
                return freqData1;
            }
            set
            {
                freqData1 = value;
                freqData1.PropertyChanged += freqData_PropertyChanged;
                NotifyPropertyChanged("FreqData1");
            }
        }

        [DescriptionAttribute("FDS Calibration Frequency Block 2.")]
        public CalFreqData FreqData2
        {
            get
            {
                return freqData2;
            }
            set
            {
                freqData2 = value;
                freqData2.PropertyChanged += freqData_PropertyChanged;
                NotifyPropertyChanged("FreqData2");
            }
        }
        #endregion

        #region Methods

        public override string ToString()
        {
            return GetType().Name;
        }

        #region Structure Handling

        /// <summary>
        /// Hands the three current block objects to the FDS_MeasurementCalibration constructor.
        /// </summary>
        internal FDS_MeasurementCalibration GetStruct()
        {
            return new FDS_MeasurementCalibration(freqData0, freqData1, freqData2);
        }

        /// <summary>
        /// Writes into the existing blocks rather than replacing them, so the subscriptions made at
        /// construction stay in place and references held elsewhere see the new values.
        /// </summary>
        internal void SetFromStruct(FDS_MeasurementCalibration fdsCalibration)
        {
            // Going through the setters means only values that differ from the current ones raise
            // events, block 0 first, then 1, then 2. One call can raise up to fifteen forwarded
            // events.
            freqData0.CalFreq = fdsCalibration.CalFreq_0;
            freqData0.Zvr_Real = fdsCalibration.Zvr_Real_0;
            freqData0.Zvr_Imag = fdsCalibration.Zvr_Imag_0;
            freqData0.Zi_Real = fdsCalibration.Zi_Real_0;
            freqData0.Zi_Imag = fdsCalibration.Zi_Imag_0;

            freqData1.CalFreq = fdsCalibration.CalFreq_1;
            freqData1.Zvr_Real = fdsCalibration.Zvr_Real_1;
            freqData1.Zvr_Imag = fdsCalibration.Zvr_Imag_1;
            freqData1.Zi_Real = fdsCalibration.Zi_Real_1;
            freqData1.Zi_Imag = fdsCalibration.Zi_Imag_1;

            freqData2.CalFreq = fdsCalibration.CalFreq_2;
            freqData2.Zvr_Real = fdsCalibration.Zvr_Real_2;
            freqData2.Zvr_Imag = fdsCalibration.Zvr_Imag_2;
            freqData2.Zi_Real = fdsCalibration.Zi_Real_2;
            freqData2.Zi_Imag = fdsCalibration.Zi_Imag_2;
        }
        #endregion

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when no handler is attached; forwarded block events reach listeners only
        /// through this method.
        /// </summary>
        private void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
