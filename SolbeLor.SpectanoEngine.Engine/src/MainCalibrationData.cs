/*
 * Holds the calibration values of the main board: a date, one output-stage calibration, six FDS
 * calibrations (two channels times three current ranges) and nine float coefficients for
 * high-voltage, 15V and supply-voltage scaling. Every property setter stores the value and raises
 * PropertyChanged with the property's name only when the value differs from the stored one. The
 * nested calibration objects have their own PropertyChanged events. This class subscribes to them
 * and re-raises each inner change under a compound name built from the sender's text and the inner
 * property name. Listeners on this object therefore see changes made inside any sub-object as well
 * as direct assignments.
 */
using System;
using System.ComponentModel;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Marked serializable and shown expandable in property grids through
    /// ExpandableObjectConverter. The Description attributes on the class and its properties are
    /// the texts such a grid displays.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Main calibration data.")]
    public class MainCalibrationData : INotifyPropertyChanged
    {
        #region Private members

        /// <summary>
        /// Backing variable of property <see cref="MainCalDate"/>.
        /// </summary>
        private DateTime mainCalDate;
        /// <summary>
        /// Backing variable of property <see cref="OutputCal"/>.
        /// </summary>
        private CalibrationData.OutputCalibration outputCal;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Ch1_50mA"/>.
        /// </summary>
        private CalibrationData.FDS_Calibration fdsCal_Ch1_50mA;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Ch1_1mA"/>.
        /// </summary>
        private CalibrationData.FDS_Calibration fdsCal_Ch1_1mA;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Ch1_20uA"/>.
        /// </summary>
        private CalibrationData.FDS_Calibration fdsCal_Ch1_20uA;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Ch2_50mA"/>.
        /// </summary>
        private CalibrationData.FDS_Calibration fdsCal_Ch2_50mA;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Ch2_1mA"/>.
        /// </summary>
        private CalibrationData.FDS_Calibration fdsCal_Ch2_1mA;
        /// <summary>
        /// Backing variable of property <see cref="FDS_Ch2_20uA"/>.
        /// </summary>
        private CalibrationData.FDS_Calibration fdsCal_Ch2_20uA;
        /// <summary>
        /// Backing variable of property <see cref="PositiveHighVoltageGain"/>.
        /// </summary>
        private float positiveHighVoltageGain;
        /// <summary>
        /// Backing variable of property <see cref="PositiveHighVoltageOffset"/>.
        /// </summary>
        private float positiveHighVoltageOffset;
        /// <summary>
        /// Backing variable of property <see cref="NegativeHighVoltageGain"/>.
        /// </summary>
        private float negativeHighVoltageGain;
        /// <summary>
        /// Backing variable of property <see cref="NegativeHighVoltageOffset"/>.
        /// </summary>
        private float negativeHighVoltageOffset;
        /// <summary>
        /// Backing variable of property <see cref="Positive15Vmultiplier"/>.
        /// </summary>
        private float positive15Vmultiplier;
        /// <summary>
        /// Backing variable of property <see cref="Negative15Vmultiplier"/>.
        /// </summary>
        private float negative15Vmultiplier;
        /// <summary>
        /// Backing variable of property <see cref="SupplyVoltageCoefficientA"/>.
        /// </summary>
        private float supplyVoltageCoefficientA;
        /// <summary>
        /// Backing variable of property <see cref="SupplyVoltageCoefficientB"/>.
        /// </summary>
        private float supplyVoltageCoefficientB;
        /// <summary>
        /// Backing variable of property <see cref="SupplyVoltageCoefficientC"/>.
        /// </summary>
        private float supplyVoltageCoefficientC;

        #endregion Private members

        #region Constructors & destructors

        /// <summary>
        /// Builds a complete default set so that no property returns null after construction. It
        /// creates every nested calibration object and wires its change event before any caller can
        /// reach it. All float coefficients start at zero.
        /// </summary>
        public MainCalibrationData()
        {
            // Date part of the local current time, with the time of day set to midnight.
            mainCalDate = DateTime.Now.Date;
            outputCal = new CalibrationData.OutputCalibration();
            // Subscribing here lets edits made inside the output calibration reach this object's
            // listeners. Without it, only whole-object replacement through OutputCal would raise
            // an event.
            outputCal.PropertyChanged += outputCalibration_PropertyChanged;
            fdsCal_Ch1_50mA = new CalibrationData.FDS_Calibration();
            // All six FDS instances share one handler. The forwarded name can only tell them apart
            // by what each sender's ToString returns.
            fdsCal_Ch1_50mA.PropertyChanged += fdsCalibration_PropertyChanged;
            fdsCal_Ch1_1mA = new CalibrationData.FDS_Calibration();
            fdsCal_Ch1_1mA.PropertyChanged += fdsCalibration_PropertyChanged;
            fdsCal_Ch1_20uA = new CalibrationData.FDS_Calibration();
            fdsCal_Ch1_20uA.PropertyChanged += fdsCalibration_PropertyChanged;
            fdsCal_Ch2_50mA = new CalibrationData.FDS_Calibration();
            fdsCal_Ch2_50mA.PropertyChanged += fdsCalibration_PropertyChanged;
            fdsCal_Ch2_1mA = new CalibrationData.FDS_Calibration();
            fdsCal_Ch2_1mA.PropertyChanged += fdsCalibration_PropertyChanged;
            fdsCal_Ch2_20uA = new CalibrationData.FDS_Calibration();
            fdsCal_Ch2_20uA.PropertyChanged += fdsCalibration_PropertyChanged;
            // Zero is the starting value for every gain, offset, multiplier and coefficient until
            // real calibration values are assigned.
            positiveHighVoltageGain = 0.0f;
            positiveHighVoltageOffset = 0.0f;
            negativeHighVoltageGain = 0.0f;
            negativeHighVoltageOffset = 0.0f;
            positive15Vmultiplier = 0.0f;
            negative15Vmultiplier = 0.0f;
            supplyVoltageCoefficientA = 0.0f;
            supplyVoltageCoefficientB = 0.0f;
            supplyVoltageCoefficientC = 0.0f;
        }

        #endregion Constructors & destructors

        #region Object event handling

        /// <summary>
        /// Re-raises an inner change as "&lt;sender text&gt;.&lt;inner property&gt;". For example,
        /// a sender whose ToString returns "X" and an inner property "Gain" produce the name
        /// "X.Gain". The sender is cast with "as", so this handler expects only OutputCalibration
        /// senders.
        /// </summary>
        private void outputCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged((sender as CalibrationData.OutputCalibration).ToString() + "." + e.PropertyName);
        }

        /// <summary>
        /// Same forwarding scheme as the output handler, used by all six FDS calibration objects.
        /// The prefix comes from the sending instance's ToString, not from the name of the property
        /// that holds it.
        /// </summary>
        private void fdsCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged((sender as CalibrationData.FDS_Calibration).ToString() + "." + e.PropertyName);
        }

        #endregion Object event handling

        #region External properties

        /// <summary>
        /// Gets/sets the calibration date of the DIRANA main PCB.
        /// </summary>
        [Description("DIRANA main PCB calibration date.")]
        public DateTime MainCalDate
        {
            get
            {
                return mainCalDate;
            }

            set
            {
                // DateTime.Equals compares ticks only, so assigning the same instant again raises
                // no event.
                if (!value.Equals(mainCalDate))
                {
                    mainCalDate = value;
                    NotifyPropertyChanged("MainCalDate");
                }
            }
        }

        /// <summary>
        /// Gets/sets the output stage calibration
        /// </summary>
        [Description("Output calibration data.")]
        public CalibrationData.OutputCalibration OutputCal
        {
            get
            {
                return outputCal;
            }

            set
            {
                // Equals is called on the new value, so value must not be null. Whether two
                // distinct calibration objects count as equal depends on the Equals that
                // OutputCalibration defines; if it does not override Equals, this is reference
                // equality.
                if (!value.Equals(outputCal))
                {
                    outputCal = value;
                    // The replacement object is wired to the forwarding handler so its inner
                    // changes keep reaching this object's listeners. Its own event is raised after
                    // the swap, so handlers read the new object.
                    outputCal.PropertyChanged += outputCalibration_PropertyChanged;
                    NotifyPropertyChanged("OutputCal");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS measurement calibration 50mA (Channel 1)
        /// </summary>
        [Description("FDS measurement calibration 50mA (Channel 1).")]
        public CalibrationData.FDS_Calibration FDS_Ch1_50mA
        {
            get
            {
                return fdsCal_Ch1_50mA;
            }

            set
            {
                // Same pattern as OutputCal: value must not be null, and equality follows
                // FDS_Calibration's Equals.
                if (!value.Equals(fdsCal_Ch1_50mA))
                {
                    fdsCal_Ch1_50mA = value;
                    // Wires the replacement object, so later edits inside it are forwarded as
                    // compound names.
                    fdsCal_Ch1_50mA.PropertyChanged += fdsCalibration_PropertyChanged;
                    NotifyPropertyChanged("FDS_Ch1_50mA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS measurement calibration 1mA (Channel 1)
        /// </summary>
        [Description("FDS measurement calibration 1mA (Channel 1).")]
        public CalibrationData.FDS_Calibration FDS_Ch1_1mA
        {
            get
            {
                return fdsCal_Ch1_1mA;
            }

            set
            {
                // Channel 1, 1mA range; replaces and rewires the instance exactly like the 50mA
                // property.
                if (!value.Equals(fdsCal_Ch1_1mA))
                {
                    fdsCal_Ch1_1mA = value;
                    fdsCal_Ch1_1mA.PropertyChanged += fdsCalibration_PropertyChanged;
                    NotifyPropertyChanged("FDS_Ch1_1mA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS measurement calibration 20uA (Channel 1)
        /// </summary>
        [Description("FDS measurement calibration 20uA (Channel 1).")]
        public CalibrationData.FDS_Calibration FDS_Ch1_20uA
        {
            get
            {
                return fdsCal_Ch1_20uA;
            }

            set
            {
                // Channel 1, 20uA range; same replace-and-rewire sequence.
                if (!value.Equals(fdsCal_Ch1_20uA))
                {
                    fdsCal_Ch1_20uA = value;
                    fdsCal_Ch1_20uA.PropertyChanged += fdsCalibration_PropertyChanged;
                    NotifyPropertyChanged("FDS_Ch1_20uA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS measurement calibration 50mA (Channel 2)
        /// </summary>
        [Description("FDS measurement calibration 50mA (Channel 2).")]
        public CalibrationData.FDS_Calibration FDS_Ch2_50mA
        {
            get
            {
                return fdsCal_Ch2_50mA;
            }

            set
            {
                // Channel 2, 50mA range; same replace-and-rewire sequence as the channel 1
                // properties.
                if (!value.Equals(fdsCal_Ch2_50mA))
                {
                    fdsCal_Ch2_50mA = value;
                    fdsCal_Ch2_50mA.PropertyChanged += fdsCalibration_PropertyChanged;
                    NotifyPropertyChanged("FDS_Ch2_50mA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS measurement calibration 1mA (Channel 2)
        /// </summary>
        [Description("FDS measurement calibration 1mA (Channel 2).")]
        public CalibrationData.FDS_Calibration FDS_Ch2_1mA
        {
            get
            {
                return fdsCal_Ch2_1mA;
            }

            set
            {
                // Channel 2, 1mA range; same replace-and-rewire sequence.
                if (!value.Equals(fdsCal_Ch2_1mA))
                {
                    fdsCal_Ch2_1mA = value;
                    fdsCal_Ch2_1mA.PropertyChanged += fdsCalibration_PropertyChanged;
                    NotifyPropertyChanged("FDS_Ch2_1mA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the FDS measurement calibration 20uA (Channel 2)
        /// </summary>
        [Description("FDS measurement calibration 2uA (Channel 2).")]
        public CalibrationData.FDS_Calibration FDS_Ch2_20uA
        {
            get
            {
                return fdsCal_Ch2_20uA;
            }

            set
            {
                // Channel 2, 20uA range; same replace-and-rewire sequence.
                if (!value.Equals(fdsCal_Ch2_20uA))
                {
                    fdsCal_Ch2_20uA = value;
                    fdsCal_Ch2_20uA.PropertyChanged += fdsCalibration_PropertyChanged;
                    NotifyPropertyChanged("FDS_Ch2_20uA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the positive high voltage supply gain.
        /// </summary>
        [Description("Positive high voltage gain.")]
        public float PositiveHighVoltageGain
        {
            get
            {
                return positiveHighVoltageGain;
            }

            set
            {
                // float.Equals treats NaN as equal to NaN, unlike ==. Assigning NaN twice
                // therefore raises only one event. No range clamping is applied to any of the
                // float coefficients.
                if (!value.Equals(positiveHighVoltageGain))
                {
                    positiveHighVoltageGain = value;
                    NotifyPropertyChanged("PositiveHighVoltageGain");
                }
            }
        }

        /// <summary>
        /// Gets/sets the positive high voltage supply offset.
        /// </summary>
        [Description("Positive high voltage offset.")]
        public float PositiveHighVoltageOffset
        {
            get
            {
                return positiveHighVoltageOffset;
            }

            set
            {
                if (!value.Equals(positiveHighVoltageOffset))
                {
                    positiveHighVoltageOffset = value;
                    NotifyPropertyChanged("PositiveHighVoltageOffset");
                }
            }
        }

        /// <summary>
        /// Gets/sets the negative high voltage supply gain.
        /// </summary>
        [Description("Negative high voltage gain.")]
        public float NegativeHighVoltageGain
        {
            get
            {
                return negativeHighVoltageGain;
            }

            set
            {
                if (!value.Equals(negativeHighVoltageGain))
                {
                    negativeHighVoltageGain = value;
                    NotifyPropertyChanged("NegativeHighVoltageGain");
                }
            }
        }

        /// <summary>
        /// Gets/sets the negative high voltage supply offset.
        /// </summary>
        [Description("Negative high voltage offset.")]
        public float NegativeHighVoltageOffset
        {
            get
            {
                return negativeHighVoltageOffset;
            }

            set
            {
                if (!value.Equals(negativeHighVoltageOffset))
                {
                    negativeHighVoltageOffset = value;
                    NotifyPropertyChanged("NegativeHighVoltageOffset");
                }
            }
        }

        /// <summary>
        /// Gets/sets the positive 15V supply voltage multiplier.
        /// </summary>
        [Description("Positive 15V multiplier.")]
        public float Positive15Vmultiplier
        {
            get
            {
                return positive15Vmultiplier;
            }

            set
            {
                // The multipliers are stored as given; a zero, negative or very large value is
                // accepted unchanged.
                if (!value.Equals(positive15Vmultiplier))
                {
                    positive15Vmultiplier = value;
                    NotifyPropertyChanged("Positive15Vmultiplier");
                }
            }
        }

        /// <summary>
        /// Gets/sets the negative 15V supply voltage multiplier.
        /// </summary>
        [Description("Negative 15V multiplier.")]
        public float Negative15Vmultiplier
        {
            get
            {
                return negative15Vmultiplier;
            }

            set
            {
                if (!value.Equals(negative15Vmultiplier))
                {
                    negative15Vmultiplier = value;
                    NotifyPropertyChanged("Negative15Vmultiplier");
                }
            }
        }

        /// <summary>
        /// Gets/sets the supply voltage A coefficient.
        /// </summary>
        [Description("Supply voltage A coefficient.")]
        public float SupplyVoltageCoefficientA
        {
            get
            {
                return supplyVoltageCoefficientA;
            }

            set
            {
                // The three supply-voltage coefficients are independent setters. Each assignment
                // raises its own event, so setting A, B and C produces three separate
                // notifications.
                if (!value.Equals(supplyVoltageCoefficientA))
                {
                    supplyVoltageCoefficientA = value;
                    NotifyPropertyChanged("SupplyVoltageCoefficientA");
                }
            }
        }

        /// <summary>
        /// Gets/sets the supply voltage B coefficient.
        /// </summary>
        [Description("Supply voltage B coefficient.")]
        public float SupplyVoltageCoefficientB
        {
            get
            {
                return supplyVoltageCoefficientB;
            }

            set
            {
                if (!value.Equals(supplyVoltageCoefficientB))
                {
                    supplyVoltageCoefficientB = value;
                    NotifyPropertyChanged("SupplyVoltageCoefficientB");
                }
            }
        }

        /// <summary>
        /// Gets/sets the supply voltage C coefficient.
        /// </summary>
        [Description("Supply voltage C coefficient.")]
        public float SupplyVoltageCoefficientC
        {
            get
            {
                return supplyVoltageCoefficientC;
            }

            set
            {
                if (!value.Equals(supplyVoltageCoefficientC))
                {
                    supplyVoltageCoefficientC = value;
                    NotifyPropertyChanged("SupplyVoltageCoefficientC");
                }
            }
        }

        #endregion External properties

        #region Other methods

        /// <summary>
        /// Returns only the runtime type name, e.g. "MainCalibrationData", not any of the stored
        /// values.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }

        #endregion Other methods

        #region INotifyPropertyChanged members

        /// <summary>
        /// The delegate field behind the event is excluded from serialization, so subscribers are
        /// not written out. A deserialized instance starts with no listeners on this event.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event synchronously on the calling thread; with no subscribers it does
        /// nothing.
        /// </summary>
        private void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #endregion INotifyPropertyChanged members
    }
}
