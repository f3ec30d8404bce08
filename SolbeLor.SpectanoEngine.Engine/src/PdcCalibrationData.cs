/*
 * Groups a calibration date with eight PDC_Calibration objects, one for each of four current
 * ranges on each of two channels, and reports every change through a single PropertyChanged event.
 * The constructor creates all eight children and subscribes the shared handler to each, so an edit
 * inside any child is re-raised here as a dotted name. Replacing a child through its setter
 * subscribes the new object and raises that property's own name, while a date change raises an
 * empty name. Listeners are kept out of serialized state because the event's backing field is
 * marked non-serialized.
 */
using SolbeLor.SpectanoEngine.Engine.CalibrationData;
using System;
using System.ComponentModel;
using System.Windows.Forms.Design;


namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show this object as an expandable node
    /// listing the date and the eight calibrations.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("PDC calibration data.")]
    public class PdcCalibrationData : INotifyPropertyChanged
    {
        #region private fields.
        /// <summary>
        /// Starts as the construction day with its time part at midnight, because the constructor
        /// takes DateTime.Now.Date.
        /// </summary>
        private DateTime pdcCalDate;
        private CalibrationData.PDC_Calibration pdcCal_Ch1_20mA;
        private CalibrationData.PDC_Calibration pdcCal_Ch1_100uA;
        private CalibrationData.PDC_Calibration pdcCal_Ch1_1uA;
        private CalibrationData.PDC_Calibration pdcCal_Ch1_10nA;
        private CalibrationData.PDC_Calibration pdcCal_Ch2_20mA;
        private CalibrationData.PDC_Calibration pdcCal_Ch2_100uA;
        private CalibrationData.PDC_Calibration pdcCal_Ch2_1uA;
        private CalibrationData.PDC_Calibration pdcCal_Ch2_10nA;
        #endregion

        public PdcCalibrationData ()
        {
            // Date drops the time of day, so an object built at 14:35 holds that day at 00:00:00.
            pdcCalDate = DateTime.Now.Date;
            
            // Each child is subscribed right after it is created, so nested edits are relayed from
            // the start without a setter ever being called.
            pdcCal_Ch1_20mA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch1_20mA.PropertyChanged += pdcCalibration_PropertyChanged;
            
            pdcCal_Ch1_100uA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch1_100uA.PropertyChanged += pdcCalibration_PropertyChanged;

            pdcCal_Ch1_1uA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch1_1uA.PropertyChanged += pdcCalibration_PropertyChanged;

            pdcCal_Ch1_10nA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch1_10nA.PropertyChanged += pdcCalibration_PropertyChanged;

            pdcCal_Ch2_20mA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch2_20mA.PropertyChanged += pdcCalibration_PropertyChanged;

            pdcCal_Ch2_100uA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch2_100uA.PropertyChanged += pdcCalibration_PropertyChanged;

            pdcCal_Ch2_1uA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch2_1uA.PropertyChanged += pdcCalibration_PropertyChanged;

            pdcCal_Ch2_10nA = new CalibrationData.PDC_Calibration();
            pdcCal_Ch2_10nA.PropertyChanged += pdcCalibration_PropertyChanged;
        }

        /// <summary>
        /// Shared by all eight children, so the raised name depends only on the sender's ToString
        /// and the inner property name, not on which slot holds the sender.
        /// </summary>
        private void pdcCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If the child's ToString returned "Cal" and its "Gain" property changed, listeners
            // here would receive "Cal.Gain". A sender that is not a PDC_Calibration makes the cast
            // null and throws here.
            NotifyPropertyChanged((sender  as CalibrationData.PDC_Calibration).ToString() + "." + e.PropertyName);
        }

        #region public properties.
        [Description("DIRANA PDC PCB calibration date.")]
        public DateTime PdcCalDate
        {
            get { return pdcCalDate; }
            // An empty property name is the INotifyPropertyChanged way of saying that every
            // property may have changed. Equals compares the full value including time, so
            // assigning the same instant raises nothing.
            set { if (!value.Equals(pdcCalDate)) { pdcCalDate = value; NotifyPropertyChanged(""); } }
        }

        [Description("PDC measurement calibration 0 (Channel 1 - 20mA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch1_20mA
        {
            get { return pdcCal_Ch1_20mA; }
            set
            {
                // Relies on PDC_Calibration's Equals: an equal value changes nothing and raises no
                // event, and a null value throws before anything is assigned.
                if (!value.Equals(pdcCal_Ch1_20mA))
                {
                    pdcCal_Ch1_20mA = value;
                    // The new child needs the same subscription the constructor gives, or edits
                    // inside it would no longer be relayed.
                    pdcCal_Ch1_20mA.PropertyChanged += pdcCalibration_PropertyChanged;
                    // Replacing the whole object raises the plain property name, unlike nested
                    // edits, which arrive as dotted names.
                    NotifyPropertyChanged("PdcCal_Ch1_20mA");
                }
            }
        }

        [Description("PDC measurement calibration 1 (Channel 1 - 100uA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch1_100uA
        {
            get { return pdcCal_Ch1_100uA; }
            set
            {
                // Same compare, subscribe and notify steps as the channel 1 20mA property.
                if (!value.Equals(pdcCal_Ch1_100uA))
                {
                    pdcCal_Ch1_100uA = value;
                    pdcCal_Ch1_100uA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch1_100uA");
                }
            }
        }

        [Description("PDC measurement calibration 2 (Channel 1 - 1uA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch1_1uA
        {
            get { return pdcCal_Ch1_1uA; }
            set
            {
                if (!value.Equals(pdcCal_Ch1_1uA))
                {
                    pdcCal_Ch1_1uA = value;
                    pdcCal_Ch1_1uA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch1_1uA");
                }
            }
        }

        [Description("PDC measurement calibration 3 (Channel 1 - 10nA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch1_10nA
        {
            get { return pdcCal_Ch1_10nA; }
            set
            {
                if (!value.Equals(pdcCal_Ch1_10nA))
                {
                    pdcCal_Ch1_10nA = value;
                    pdcCal_Ch1_10nA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch1_10nA");
                }
            }
        }

        /// <summary>
        /// Channel 2 mirrors channel 1's four ranges with the same setter pattern and its own
        /// property names.
        /// </summary>
        [Description("PDC measurement calibration 0 (Channel 2 - 20mA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch2_20mA
        {
            get { return pdcCal_Ch2_20mA; }
            set
            {
                if (!value.Equals(pdcCal_Ch2_20mA))
                {
                    pdcCal_Ch2_20mA = value;
                    pdcCal_Ch2_20mA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch2_20mA");
                }
            }
        }

        [Description("PDC measurement calibration 1 (Channel 2 - 100uA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch2_100uA
        {
            get { return pdcCal_Ch2_100uA; }
            set
            {
                if (!value.Equals(pdcCal_Ch2_100uA))
                {
                    pdcCal_Ch2_100uA = value;
                    pdcCal_Ch2_100uA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch2_100uA");
                }
            }
        }

        [Description("PDC measurement calibration 2 (Channel 2 - 1uA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch2_1uA
        {
            get { return pdcCal_Ch2_1uA; }
            set
            {
                if (!value.Equals(pdcCal_Ch2_1uA))
                {
                    pdcCal_Ch2_1uA = value;
                    pdcCal_Ch2_1uA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch2_1uA");
                }
            }
        }

        [Description("PDC measurement calibration 3 (Channel 2 - 10nA).")]
        public CalibrationData.PDC_Calibration PdcCal_Ch2_10nA
        {
            get { return pdcCal_Ch2_10nA; }
            set
            {
                if (!value.Equals(pdcCal_Ch2_10nA))
                {
                    pdcCal_Ch2_10nA = value;
                    pdcCal_Ch2_10nA.PropertyChanged += pdcCalibration_PropertyChanged;
                    NotifyPropertyChanged("PdcCal_Ch2_10nA");
                }
            }
        }
        #endregion

        /// <summary>
        /// GetType returns the runtime type, so this yields "PdcCalibrationData" and a subclass
        /// would give its own name.
        /// </summary>
        public override string ToString()
        {
            return GetType().Name;
        }

        #region INotifyPropertyChanged Member
        /// <summary>
        /// The field: target applies the attribute to the delegate field behind the event, so
        /// subscribers are left out when the object is serialized.
        /// </summary>
        [field: NonSerializedAttribute]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            // With no subscribers the delegate is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
