/*
 * Holds the instrument calibration set: info records for FDS and PDC, output and
 * internal-measurement data, and per-channel FDS and PDC data, all exposed as properties for a
 * property grid and for data binding. Each info, output, internal and FDS channel object is
 * watched through its own PropertyChanged event. A change inside one of them is raised again as a
 * change of the owning property, so a listener on Calibration only hears the top-level names.
 * Setters detach the handler from the old object before attaching it to the new one. The PDC
 * channel objects are stored without forwarding, so only replacing them is reported.
 */
namespace SolbeLor.SpectanoEngine.Engine
{
    using System;
    using System.ComponentModel;
    using SolbeLor.SpectanoEngine.Common.Data;
    using System.Linq.Expressions;
    using SolbeLor.SpectanoEngine.Engine.CalibrationData;

    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid unfold each nested calibration block.
    /// Serializable allows the whole set to be written with runtime serialization, which is why the
    /// event at the end is kept out of the serialized data.
    /// </summary>
    [
        Serializable
    ]
    [
        TypeConverter(typeof(ExpandableObjectConverter)), Description("Calibration data. (for FW version >=41)")
    ]
    public class Calibration: INotifyPropertyChanged
    {
        /// <summary>
        /// Keys for calibration data
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// MainInfo is pinned to 0 and the rest count up in order, so PdcMeasurementCH2 is 7.
            /// Inserting or reordering members shifts the numeric value of every later member.
            /// </summary>
            MainInfo = 0,
            MainOutput,
            MainFdsMeasurementCH1,
            MainFdsMeasurementCH2,
            MainInternalMeasurement,
            PdcInfo,
            PdcMeasurementCH1,
            PdcMeasurementCH2,
        };

        #region attributes
        /// <summary>
        /// Created here so these properties do not start out null; their handlers are attached in
        /// the constructor rather than through the setters.
        /// </summary>
        private CalibrationInfoData fdsCalibrationInfo = new CalibrationInfoData();
        private CalibrationInfoData pdcCalibrationInfo = new CalibrationInfoData();

        private OutputCalibrationData outputCalibration = new OutputCalibrationData();
        private InternalMeasurementCalibrationData internalCalibration = new InternalMeasurementCalibrationData();
        /// <summary>
        /// Index 0 holds channel 1 and index 1 holds channel 2. Both slots start null and are
        /// filled by the constructor through the channel setters.
        /// </summary>
        private FdsCalibrationData[] fdsCalibration = new FdsCalibrationData[2];
        /// <summary>
        /// Same layout as the FDS array: index 0 is CH1 and index 1 is CH2, both null until the
        /// constructor assigns them.
        /// </summary>
        private PdcCalibrationDataNew[] pdcCalibration = new PdcCalibrationDataNew[2];
        #endregion

        #region constructor
        public Calibration()
        {
            // The four single objects already exist from the field initializers, so their handlers
            // are attached directly. Going through the setters would attach the same handlers but
            // also raise PropertyChanged when nothing can be listening yet.
            fdsCalibrationInfo.PropertyChanged += fdsCalibrationInfo_PropertyChanged;
            pdcCalibrationInfo.PropertyChanged += pdcCalibrationInfo_PropertyChanged;

            outputCalibration.PropertyChanged += outputCalibration_PropertyChanged;
            internalCalibration.PropertyChanged += internalCalibration_PropertyChanged;

            // The channel objects go through the setters so that the FDS ones get their forwarding
            // handlers; the old slot is still null, so the detach step is skipped.
            FdsCalibrationCH1 = new FdsCalibrationData();
            FdsCalibrationCH2 = new FdsCalibrationData();
            PdcCalibrationCH1 = new PdcCalibrationDataNew();
            PdcCalibrationCH2 = new PdcCalibrationDataNew();
        }

        #endregion

        /// <summary>
        /// On FDS channel 1 calibration changed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">Not used</param>
        private void OnFdsChannel1Changed(object sender, PropertyChangedEventArgs e)
        {
            // Reports any change inside the CH1 object as a change of FdsCalibrationCH1; the inner
            // property name carried in e is not passed on.
            RaisePropertyChanged(ObjectHelpers.GetName(() => this.FdsCalibrationCH1));
        }

        /// <summary>
        /// On FDS channel 2 calibration changed
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">Not used</param>
        private void OnFdsChannel2Changed(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(ObjectHelpers.GetName(() => this.FdsCalibrationCH2));
        }

        /// <summary>
        /// This handler and the three after it follow the same pattern: whatever changed inside the
        /// child object, listeners are told that the whole owning property changed.
        /// </summary>
        private void internalCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(ObjectHelpers.GetName(() => this.InternalMeasurementCalibration));
        }

        private void outputCalibration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(ObjectHelpers.GetName(() => this.OutputCalibration));
        }

        private void pdcCalibrationInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(ObjectHelpers.GetName(() => this.PdcCalibrationInfo));
        }

        private void fdsCalibrationInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(ObjectHelpers.GetName(() => this.FdsCalibrationInfo));
        }

        /// <summary>
        /// Make string from class
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // For a plain instance this yields "Calibration (valid for HW 1 and higher)". A
            // derived type shows its own name instead, because GetType() is used.
            return (GetType().Name + " (valid for HW 1 and higher)");
        }

        #region properties
        #region properties - Calibration
        [Description("Date of the FDS calibration")]
        public CalibrationInfoData FdsCalibrationInfo
        {
            get
            {
                return fdsCalibrationInfo;
            }
            set
            {
                // Detaching first stops the replaced object from forwarding its changes here; a
                // null old value skips this step. Null may also be assigned, which leaves the
                // property with nothing to forward. The other object setters follow this order
                // too.
                if (fdsCalibrationInfo != null)
                {
                    fdsCalibrationInfo.PropertyChanged -= fdsCalibrationInfo_PropertyChanged;
                }

                fdsCalibrationInfo = value;

                if (fdsCalibrationInfo != null)
                {
                    fdsCalibrationInfo.PropertyChanged += fdsCalibrationInfo_PropertyChanged;
                }

                // Raised after the swap, so a listener that reads the property gets the new
                // object.
                RaisePropertyChanged("FdsCalibrationInfo");
            }
        }

        /// <summary>
        /// PDC calibration info
        /// </summary>
        [Description("Date of the PDC calibration")]
        public CalibrationInfoData PdcCalibrationInfo
        {
            get
            {
                return pdcCalibrationInfo;
            }
            set
            {
                if (pdcCalibrationInfo != null)
                {
                    pdcCalibrationInfo.PropertyChanged -= pdcCalibrationInfo_PropertyChanged;
                }

                pdcCalibrationInfo = value;

                if (pdcCalibrationInfo != null)
                {
                    pdcCalibrationInfo.PropertyChanged += pdcCalibrationInfo_PropertyChanged;
                }

                RaisePropertyChanged("PdcCalibrationInfo");
            }
        }

        [Description("Output calibration data")]
        public OutputCalibrationData OutputCalibration
        {
            get
            {
                return outputCalibration;
            }
            set
            {
                if (outputCalibration != null)
                {
                    outputCalibration.PropertyChanged -= outputCalibration_PropertyChanged;
                }

                outputCalibration = value;

                if (outputCalibration != null)
                {
                    outputCalibration.PropertyChanged += outputCalibration_PropertyChanged;
                }

                RaisePropertyChanged("OutputCalibration");
            }
        }

        /// <summary>
        /// Calibration data for FDS measurements
        /// </summary>
        [Description("FDS calibration data for CH1")]
        public FdsCalibrationData FdsCalibrationCH1
        {
            get
            {
                return fdsCalibration[0];
            }
            set
            {
                // Uses the same detach, assign and attach order on slot 0 with
                // OnFdsChannel1Changed. The handler removed must be the one that was attached, or
                // the removal does nothing and the old object keeps forwarding.
                if (fdsCalibration[0] != null)
                {
                    fdsCalibration[0].PropertyChanged -= OnFdsChannel1Changed;
                }

                fdsCalibration[0] = value;
                
                if (fdsCalibration[0] != null)
                {
                    fdsCalibration[0].PropertyChanged += OnFdsChannel1Changed;
                }

                RaisePropertyChanged("FdsCalibrationCH1");
            }
        }

        /// <summary>
        /// Calibration data for FDS measurements
        /// </summary>
        [Description("FDS calibration data for CH2")]
        public FdsCalibrationData FdsCalibrationCH2
        {
            get
            {
                return fdsCalibration[1];
            }
            set
            {

                // Slot 1 pairs with OnFdsChannel2Changed; swapping it with the CH1 handler would
                // report CH2 edits under the CH1 name.
                if (fdsCalibration[1] != null)
                {
                    fdsCalibration[1].PropertyChanged -= OnFdsChannel2Changed;
                }

                fdsCalibration[1] = value;
                
                if (fdsCalibration[1] != null)
                {
                    fdsCalibration[1].PropertyChanged += OnFdsChannel2Changed; 
                }

                RaisePropertyChanged("FdsCalibrationCH2");
            }
        }

        [Description("Internal measurement calibration data")]
        public InternalMeasurementCalibrationData InternalMeasurementCalibration
        {
            get
            {
                return internalCalibration;
            }
            set
            {
                if (internalCalibration != null)
                {
                    internalCalibration.PropertyChanged -= internalCalibration_PropertyChanged;
                }

                internalCalibration = value;

                if (internalCalibration != null)
                {
                    internalCalibration.PropertyChanged += internalCalibration_PropertyChanged;
                }

                RaisePropertyChanged("InternalMeasurementCalibration");
            }
        }

        #region properties - PdcCalibration
        [Description("PDC calibration data for CH1")]
        public PdcCalibrationDataNew PdcCalibrationCH1
        {
            get
            {
                return pdcCalibration[0];
            }
            set
            {
                // No handler is attached here, so edits inside the PDC CH1 object raise nothing on
                // Calibration; only assigning a new object is reported.
                pdcCalibration[0] = value;
                RaisePropertyChanged("PdcCalibrationCH1");
            }
        }

        [Description("PDC calibration data for CH2")]
        public PdcCalibrationDataNew PdcCalibrationCH2
        {
            get
            {
                return pdcCalibration[1];
            }
            set
            {
                // Like CH1, this stores slot 1 and reports only the assignment itself.
                pdcCalibration[1] = value;
                RaisePropertyChanged("PdcCalibrationCH2");
            }
        }
        #endregion
        #endregion
        #endregion
        #region INotifyPropertyChanged Members
        /// <summary>
        /// Virtual so that a derived class can intercept or extend notification. When no handler is
        /// attached, nothing happens.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The field: target applies NonSerialized to the event's backing delegate, which keeps
        /// subscribers such as bound controls out of the serialized data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
