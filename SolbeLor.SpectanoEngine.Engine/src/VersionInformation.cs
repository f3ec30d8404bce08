/*
 * Holds the version numbers and serial numbers of one device, five integer versions and four
 * SerialNumber objects, and shows them as an expandable object that can be serialized. Each
 * SerialNumber has serialNumber_PropertyChanged subscribed, so a change inside one is reported
 * again through this object's own PropertyChanged event with the sender's text prefixed. Values
 * arrive through the constructors, through SetVersionInformationFromMessage from a
 * VersionInformationMessage, or through SetVersionInformation from another instance. The last two
 * fill the existing SerialNumber objects in place rather than replacing them.
 */
using System;
using System.ComponentModel;
using SolbeLor.SpectanoEngine.Engine.Messages;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Versionsinformationen ueber Dirana
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class VersionInformation : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Versionsnummer Hardware Dirana
        /// </summary>
        private int dirana_HW;
        /// <summary>
        /// Versionsnummer Hardware DSP200
        /// </summary>
        private int dsp200_HW;
        /// <summary>
        /// Versionsnummer Firmware DSP200
        /// </summary>
        private int dsp_FW;
        /// <summary>
        /// Versionsnummer Firmware Dirana FPGA 
        /// </summary>
        private int dirana_FPGA_FW;
        /// <summary>
        /// Versionsnummer Firmware DSP200 EPLD 
        /// </summary>
        private int dsp200_EPLD_FW;
        /// <summary>
        /// Seriennummer Dirana
        /// </summary>
        private SerialNumber dirana;
        /// <summary>
        /// Seriennummer der Main PCB
        /// </summary>
        private SerialNumber main_PCB;
        /// <summary>
        /// Seriennummer der PDC PCB
        /// </summary>
        private SerialNumber pdc_PCB;
        /// <summary>
        /// Seriennummer der DSP200 PCB
        /// </summary>
        private SerialNumber dsp200_PCB;
        #endregion

        #region Constructors
        /// <summary>
        /// Konstruktor
        /// </summary>
        public VersionInformation()
        {
            // Each serial number is created before anything is read, so the getters,
            // VersionInformationString and the copy methods never see a null field on an instance
            // built this way.
            dirana = new SerialNumber();
            dirana.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            main_PCB = new SerialNumber();
            main_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            pdc_PCB = new SerialNumber();
            pdc_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            dsp200_PCB = new SerialNumber();
            dsp200_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
        }

        /// <summary>
        /// Auswertung der Dirana Versionsinformationen (nur bis Dirana HW rev.14) und 
        /// der Seriennummer (nur bis DSP200 FW 174, Dirana FPGA-FW 47)
        /// </summary>
        internal VersionInformation(string serialNumber, int hardwareVersion, string mainSerialNumber = null, string pdcSerialNumber=null, string dsp200SerialNumber=null)
        {
            // Only the Dirana hardware version is taken here; the other four integer versions keep
            // their default of 0 until a message or another instance is copied in.
            dirana_HW = hardwareVersion;
            // A null argument falls back to the literal "DUMMY0", so each of the four serial
            // numbers gets a string value even when the caller passes none of them.
            dirana = new SerialNumber() { SerialNumberString = serialNumber ?? "DUMMY0"};
            dirana.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            main_PCB = new SerialNumber() { SerialNumberString = mainSerialNumber ?? "DUMMY0"};
            main_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            pdc_PCB = new SerialNumber() { SerialNumberString = pdcSerialNumber ?? "DUMMY0" };
            pdc_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            dsp200_PCB = new SerialNumber()  { SerialNumberString = dsp200SerialNumber ?? "DUMMY0" };
            dsp200_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
         }

        /// <summary>
        /// Event Handler serialNumber_PropertyChanged Veraenderung der Properties der Seriennummer
        /// </summary>
        /// <param name="sender">Property wird aktuell von diesem Objekt veraendert</param>
        /// <param name="e">Name der Property die veraendert wird</param>
        private void serialNumber_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The forwarded name has the form "<sender text>.<changed property>", using whatever
            // SerialNumber.ToString returns. The sender must be a SerialNumber, because the cast
            // with "as" yields null for any other type and the ToString call would then throw.
            NotifyPropertyChanged((sender as SerialNumber).ToString() + "." + e.PropertyName);
        }

        #endregion
        #region Properties
        /// <summary>
        /// DIRANA HW version
        /// </summary>
        [Description("DIRANA HW version.")]
        public int DIRANA_HW
        {
            get { return dirana_HW; }
            // The integer setters store the value without raising PropertyChanged, so bound views
            // do not learn of changes made through these five properties.
            set { dirana_HW = value; }
        }
        /// <summary>
        /// DSP200 HW version
        /// </summary>
        [Description("DSP200 HW version.")]
        public int DSP200_HW
        {
            get { return dsp200_HW; }
            set { dsp200_HW = value; }
        }
        /// <summary>
        /// DSP FW version
        /// </summary>
        [Description("DSP FW version.")]
        public int DSP_FW
        {
            get { return dsp_FW; }
            set { dsp_FW = value; }
        }
        /// <summary>
        /// DIRANA FPGA FW version
        /// </summary>
        [Description("DIRANA FPGA FW version.")]
        public int DIRANA_FPGA_FW
        {
            get { return dirana_FPGA_FW; }
            set { dirana_FPGA_FW = value; }
        }
        /// <summary>
        /// DSP200 EPLD FW version
        /// </summary>
        [Description("DSP200 EPLD FW version.")]
        public int DSP200_EPLD_FW
        {
            get { return dsp200_EPLD_FW; }
            set { dsp200_EPLD_FW = value; }
        }
        /// <summary>
        /// DIRANA device serial number
        /// </summary>
        [Description("Dirana device serial number.")]
        public SerialNumber DIRANA
        {
            get { return dirana; }
            set
            {
                // The new object is stored, subscribed and announced only when Equals reports a
                // difference from the current one; an equal value leaves the field and its
                // subscription unchanged and raises no event.
                if (dirana.Equals(value) == false)
                {
                    dirana = value;
                    dirana.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
                    // The event names the property itself, not a nested serial number property, so
                    // listeners see that the whole object was replaced.
                    NotifyPropertyChanged("DIRANA");
                }
            }
        }
        /// <summary>
        /// DIRANA main PCB serial number
        /// </summary>
        [Description("Dirana main PCB serial number.")]
        public SerialNumber DIRANA_MainBoard
        {
            get { return main_PCB; }
            set
            {
                // This works like the DIRANA setter. The replacement is stored and subscribed, and
                // "DIRANA_MainBoard" is raised, only when Equals reports a difference.
                if (main_PCB.Equals(value) == false)
                {
                    main_PCB = value;
                    main_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
                    NotifyPropertyChanged("DIRANA_MainBoard");
                }
            }
        }
        /// <summary>
        /// PDC main PCB serial number
        /// </summary>
        [Description("Dirana PDC PCB serial number.")]
        public SerialNumber PDC_PCBoard
        {
            get { return pdc_PCB; }
            set
            {
                // This works like the DIRANA setter, raising "PDC_PCBoard" only when the new
                // object differs by Equals.
                if (pdc_PCB.Equals(value) == false)
                {
                    pdc_PCB = value;
                    pdc_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
                    NotifyPropertyChanged("PDC_PCBoard");
                }
            }
        }
        /// <summary>
        /// DSP200 main PCB serial number
        /// </summary>
        [Description("Dirana DSP200 PCB serial number.")]
        public SerialNumber DSP200_PCBoard
        {
            get { return dsp200_PCB; }
            set
            {
                // This works like the DIRANA setter, raising "DSP200_PCBoard" only when the new
                // object differs by Equals.
                if (dsp200_PCB.Equals(value) == false)
                {
                    dsp200_PCB = value;
                    dsp200_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
                    NotifyPropertyChanged("DSP200_PCBoard");
                }
            }
        }
        #endregion

        /// <summary>
        /// Ausgabe der einzelnen Versionen als Zeichenkette
        /// </summary>
        [Browsable(false)]
        public string VersionInformationString
        {
            get 
            {
                // The nine values are joined with "; " in a fixed order: five versions, then the
                // Dirana, main, PDC and DSP200 serial numbers. For example, after the internal
                // constructor with hardware version 14, the string begins "14; 0; 0; 0; 0; " and
                // continues with the four serial number strings.
                return dirana_HW + "; " + dsp200_HW + "; " + dsp_FW + "; " + dirana_FPGA_FW + "; " + dsp200_EPLD_FW +
                "; " + dirana.ToString() + "; " + main_PCB.ToString() + "; " + pdc_PCB.ToString() + "; " + dsp200_PCB.ToString();
            }
        }

        #region Setter/Getter
        /// <summary>
        /// Versionsinformationen von Message uebernehmen
        /// </summary>
        internal void SetVersionInformationFromMessage(VersionInformationMessage versionInfoMsg)
        {
            // The integer fields are written directly, not through the properties, so no change
            // notification is raised for them.
            dirana_HW = versionInfoMsg.DIRANA_HW;
            dsp200_HW = versionInfoMsg.DSP200_HW;
            dsp_FW = versionInfoMsg.DSP_FW;
            dirana_FPGA_FW = versionInfoMsg.DIRANA_FPGA_FW;
            dsp200_EPLD_FW = versionInfoMsg.DSP200_EPLD_FW;
            // The serial number is copied into the existing object rather than replaced, so anyone
            // holding a reference to it sees the new value. Any PropertyChanged that SetFromStruct
            // raises reaches serialNumber_PropertyChanged through the subscription made in the
            // constructor.
            dirana.SetFromStruct(versionInfoMsg.DIRANA);
            dirana.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            main_PCB.SetFromStruct(versionInfoMsg.DIRANA_MainBoard);
            main_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            pdc_PCB.SetFromStruct(versionInfoMsg.PDC_PCBoard);
            pdc_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            dsp200_PCB.SetFromStruct(versionInfoMsg.DSP200_PCBoard);
            dsp200_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
        }

        /// <summary>
        /// Versionsinformationen von anderem Objekt uebernehmen
        /// </summary>
        internal void SetVersionInformation(VersionInformation versionInfo)
        {
            // The source instance's properties are read and its five integer versions are written
            // to the fields without notification, the same way a message is copied.
            dirana_HW = versionInfo.DIRANA_HW;
            dsp200_HW = versionInfo.DSP200_HW;
            dsp_FW = versionInfo.DSP_FW;
            dirana_FPGA_FW = versionInfo.DIRANA_FPGA_FW;
            dsp200_EPLD_FW = versionInfo.DSP200_EPLD_FW;
            // The copy goes through GetStruct and SetFromStruct instead of assigning the source's
            // objects, so this instance keeps its own SerialNumber objects and shares none with
            // the source.
            dirana.SetFromStruct(versionInfo.DIRANA.GetStruct());
            dirana.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            main_PCB.SetFromStruct(versionInfo.DIRANA_MainBoard.GetStruct());
            main_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            pdc_PCB.SetFromStruct(versionInfo.PDC_PCBoard.GetStruct());
            pdc_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
            dsp200_PCB.SetFromStruct(versionInfo.DSP200_PCBoard.GetStruct());
            dsp200_PCB.PropertyChanged += new PropertyChangedEventHandler(serialNumber_PropertyChanged);
        }

        /// <summary>
        /// Liefert ein String fuer die Anzeige!
        /// </summary>
        /// <returns>PropertyToString</returns>
        public override string ToString()
        {
            // The result is the type name only, "VersionInformation", which becomes the collapsed
            // label when the object is shown through ExpandableObjectConverter.
            // VersionInformationString carries the actual values.
            return this.GetType().Name;
        }
        #endregion
        #region INotifyPropertyChanged Members
        /// <summary>
        /// The event's backing field is excluded from serialization, so subscribers are not written
        /// out along with the object that has [Serializable].
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string name)
        {
            // Nothing is raised while no handler is attached, which holds during construction and
            // while the copy methods run before anyone subscribes.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
