/*
 * Models the status a device reports as four integer bitfields: runtime status, device status,
 * communication errors and runtime errors. Each bitfield is wrapped in a nested class whose
 * boolean properties test one bit apiece. The outer Status owns one instance of each group.
 * SetStatusFromMessage and SetStatus copy raw integers in from a StatusInformationMessage or
 * another Status, note which of the four groups changed, then raise PropertyChanged naming only
 * the changed groups. RuntimeStatus also raises its own notifications for its enum view and for
 * every boolean property whenever its whole value changes, and it does so before the outer
 * notification. The XmlIgnore marks leave the raw integer properties, not the derived flags, as
 * what XML serialization carries, with PowerFail the one flag left unmarked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace SolbeLor.SpectanoEngine.Engine
{
    /// <summary>
    /// Holds the four status groups. Each group object is set once at construction, and afterwards
    /// only its integer is overwritten, so the references handed out by Runtime, Device,
    /// CommunicationErrors and RuntimeErrors stay valid and keep their subscribers across updates.
    /// </summary>
    [Serializable]
    [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
    public class Status : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Each of these four fields is assigned only in a constructor and is never replaced later;
        /// updates go through the group's Status or Error integer property.
        /// </summary>
        private RuntimeStatus runtimeStatus;
        private DeviceStatus deviceStatus;
        private CommunicationError communicationError;
        private RuntimeError runtimeError;

        /// <summary>
        /// Wraps the runtime status word, where bits 0 to 15 each back one boolean property. It is
        /// the only group whose integer setter raises PropertyChanged.
        /// </summary>
        [Serializable]
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public class RuntimeStatus : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// The field: target applies NonSerialized to the compiler-generated delegate field, so
            /// binary serialization skips subscribers and a deserialized instance starts with none.
            /// </summary>
            [field: NonSerialized]
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Raw status value and the single source of truth; every boolean property below is a
            /// view of one bit of it.
            /// </summary>
            private int runtimeStatus;
            /// <summary>
            /// Names of the public bool properties, gathered once in the constructor so that
            /// RaisePropertyChanged can notify each of them without using reflection on every
            /// change.
            /// </summary>
            private string[] propertyNames;

            #region properties

            public RuntimeStatus()
            {
                // generate list of properties used to raise change notifications
                List<string> list = new List<string>();
                // GetProperties returns the public properties in no guaranteed order. Only the
                // booleans are kept, so StatusEnum and Status are left out, and StatusEnum is
                // raised separately.
                foreach (System.Reflection.PropertyInfo prop in typeof(RuntimeStatus).GetProperties())
                {
                    if (prop.PropertyType == typeof(System.Boolean))
                    {
                        list.Add(prop.Name);
                    }
                }

                propertyNames = list.ToArray();
            }

            /// <summary>
            /// Each flag maps to a fixed bit. SourceOverload reads bit 0 and the following
            /// properties count up to PDC_Ch2_Overload at bit 15; the mapping comes from the bit
            /// arguments, not from the order of the declarations.
            /// </summary>
            [System.ComponentModel.Description("Source overload occurred.")]
            [XmlIgnore]
            public bool SourceOverload
            {
                get 
                {
                    return GetRuntimeStatusBit(0);
                }
            }

            [System.ComponentModel.Description("FDS overflow occurred.")]
            [XmlIgnore]
            public bool FDS_Overflow
            {
                get
                {
                    return GetRuntimeStatusBit(1);
                }
            }

            [System.ComponentModel.Description("Reference overflow occurred.")]
            [XmlIgnore]
            public bool ReferenceOverflow
            {
                get
                {
                    return GetRuntimeStatusBit(2);
                }
            }

            [System.ComponentModel.Description("PDC channel 1 overflow occurred.")]
            [XmlIgnore]
            public bool PDC_Ch1_Overflow
            {
                get
                {
                    return GetRuntimeStatusBit(3);
                }
            }

            [System.ComponentModel.Description("PDC channel 2 overflow occurred.")]
            [XmlIgnore]
            public bool PDC_Ch2_Overflow
            {
                get
                {
                    return GetRuntimeStatusBit(4);
                }
            }

            [System.ComponentModel.Description("Measurement running.")]
            [XmlIgnore]
            public bool MeasurementRunning
            {
                get
                {
                    return GetRuntimeStatusBit(5);
                }

                // MeasurementRunning, ResultsAvailable and MeasurementAborted are the only flags
                // with setters. They change the field through SetRuntimeStatusBit and raise no
                // change notification, unlike assigning Status.
                internal set
                {
                    SetRuntimeStatusBit(value, 5);
                }
            }

            [System.ComponentModel.Description("Measurement results available.")]
            [XmlIgnore]
            public bool ResultsAvailable
            {
                get
                {
                    return GetRuntimeStatusBit(6);
                }

                internal set
                {
                    SetRuntimeStatusBit(value, 6);
                }
            }

            [System.ComponentModel.Description("Measurement aborted.")]
            [XmlIgnore]
            public bool MeasurementAborted
            {
                get
                {
                    return GetRuntimeStatusBit(7);
                }

                // This setter is public, while MeasurementRunning and ResultsAvailable keep theirs
                // internal.
                set
                {
                    SetRuntimeStatusBit(value, 7);
                }
            }

            [System.ComponentModel.Description("Power fail.")]
            public bool PowerFail
            {
                get
                {
                    return GetRuntimeStatusBit(8);
                }
            }

            [System.ComponentModel.Description("Button pressed.")]
            [XmlIgnore]
            public bool ButtonPressed
            {
                get
                {
                    return GetRuntimeStatusBit(9);
                }
            }

            [System.ComponentModel.Description("Test field state active.")]
            [XmlIgnore]
            public bool TestFieldState
            {
                get
                {
                    return GetRuntimeStatusBit(10);
                }
            }

            [System.ComponentModel.Description("Result buffer overflow.")]
            [XmlIgnore]
            public bool ResultBufferOverflow
            {
                get
                {
                    return GetRuntimeStatusBit(11);
                }
            }

            [System.ComponentModel.Description("Time counter overflow.")]
            [XmlIgnore]
            public bool TimeCounterOverflow
            {
                get
                {
                    return GetRuntimeStatusBit(12);
                }
            }

            [System.ComponentModel.Description("Measurement start disabled.")]
            [XmlIgnore]
            public bool MeasurementStartDisabled
            {
                get
                {
                    return GetRuntimeStatusBit(13);
                }
            }

            [System.ComponentModel.Description("PDC channel 1 overload occurred.")]
            [XmlIgnore]
            public bool PDC_Ch1_Overload
            {
                get
                {
                    return GetRuntimeStatusBit(14);
                }
            }

            [System.ComponentModel.Description("PDC channel 2 overload occurred.")]
            [XmlIgnore]
            public bool PDC_Ch2_Overload
            {
                get
                {
                    return GetRuntimeStatusBit(15);
                }
            }

            /// <summary>
            /// Casts the raw value straight to RuntimeStatusEnum without checking it, so any bit
            /// pattern, including one with no named member, gives a value; ToString below shows it
            /// as enum text.
            /// </summary>
            public RuntimeStatusEnum StatusEnum
            {
                get
                {
                    return (RuntimeStatusEnum)runtimeStatus;
                }
            }

            public override string ToString()
            {
                return StatusEnum.ToString();
            }
            #endregion

            #region internal use
            /// <summary>
            /// Assigning a different value replaces all sixteen flags at once and raises StatusEnum
            /// plus every boolean property name. Assigning the same value raises nothing.
            /// </summary>
            public int Status
            {
                get
                {
                    return runtimeStatus;
                }

                set
                {
                    // Despite its name, this is true when the value changes. It must be computed
                    // before the store, because afterwards the comparison would always find the
                    // values equal.
                    bool oldValueOfWholeRTStatus = runtimeStatus != value;

                    runtimeStatus = value;

                    if (oldValueOfWholeRTStatus)
                    {
                        RaisePropertyChanged();
                    }
                }
            }
            #endregion

            #region helping methods

            /// <summary>
            /// Shifts a one into position bit and masks the field with it. Example: bit 6 on 0x0060
            /// gives the mask 0x0040, and 0x0040 &amp; 0x0060 is non-zero, so the result is true.
            /// The UInt16 operand is promoted to int before the shift.
            /// </summary>
            private bool GetRuntimeStatusBit(int bit)
            {
                return (((UInt16)1 << bit) & runtimeStatus) != 0;
            }

            /// <summary>
            /// Sets a bit with OR and clears it with AND of the inverted mask. Example: clearing
            /// bit 5 of 0x0060 uses (UInt16)~0x0020 = 0xFFDF and leaves 0x0040. Because the
            /// inverted mask is cut to 16 bits, a clear also zeroes any bits above 15 in the int
            /// field.
            /// </summary>
            private void SetRuntimeStatusBit(bool val, int bit)
            {
                if (val)
                {
                    runtimeStatus |= (UInt16)((UInt16)1 << bit);
                }
                else
                {
                    runtimeStatus &= (UInt16)~((UInt16)1 << bit);
                }
            }

            #endregion

            /// <summary>
            /// Raises StatusEnum first, then each name in propertyNames, so a bound view refreshes
            /// every flag. Nothing is raised when there are no subscribers.
            /// </summary>
            protected virtual void RaisePropertyChanged()
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("StatusEnum"));
                    foreach (string propName in this.propertyNames)
                    {
                        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName)); 
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the device status word, bits 0 to 7. It has no change event, so observers learn of
        /// changes only when the outer Status raises Device.
        /// </summary>
        [Serializable]
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public class DeviceStatus
        {
            private int deviceStatus;

            #region properties

            [System.ComponentModel.Description("FDS ADC synchronized.")]
            [XmlIgnore]
            public bool FDS_ADC_Synchronized
            {
                get
                {
                    return GetDeviceStatusBit(0);
                }
            }

            [System.ComponentModel.Description("PDC ADC synchronized.")]
            [XmlIgnore]
            public bool PDC_ADC_Synchronized
            {
                get
                {
                    return GetDeviceStatusBit(1);
                }
            }

            [System.ComponentModel.Description("MEA ADC synchronized.")]
            [XmlIgnore]
            public bool MEA_ADC_Synchronized
            {
                get
                {
                    return GetDeviceStatusBit(2);
                }
            }

            [System.ComponentModel.Description("FRAM write protection activated.")]
            [XmlIgnore]
            public bool FRAM_WriteProtection
            {
                get
                {
                    return GetDeviceStatusBit(3);
                }
            }

            [System.ComponentModel.Description("Temperature sensor available. ")]
            [XmlIgnore]
            public bool TemperatureSensor
            {
                get
                {
                    return GetDeviceStatusBit(4);
                }
            }

            [System.ComponentModel.Description("DAC available.")]
            [XmlIgnore]
            public bool DAC
            {
                get
                {
                    return GetDeviceStatusBit(5);
                }
            }

            [System.ComponentModel.Description("Main FRAM available.")]
            [XmlIgnore]
            public bool Main_FRAM
            {
                get
                {
                    return GetDeviceStatusBit(6);
                }
            }

            [System.ComponentModel.Description("PDC FRAM available.")]
            [XmlIgnore]
            public bool PDC_FRAM
            {
                get
                {
                    return GetDeviceStatusBit(7);
                }
            }

            #endregion

            /// <summary>
            /// Returns only the type name, so a property grid shows a group label rather than the
            /// raw value; the flags appear when the node is expanded.
            /// </summary>
            public override string ToString()
            {
                return this.GetType().Name;
            }

            #region internal use

            /// <summary>
            /// Plain store with no comparison or notification. SetStatusFromMessage and SetStatus
            /// compare before assigning in order to decide whether to raise Device.
            /// </summary>
            public int Status
            {
                get
                {
                    return deviceStatus;
                }

                set
                {
                    deviceStatus = value;
                }
            }

            #endregion

            #region helping methods

            /// <summary>
            /// Same mask test as in RuntimeStatus; bits above 7 stay in the field, but no property
            /// reads them.
            /// </summary>
            private bool GetDeviceStatusBit(int bit)
            {
                return (((UInt16)1 << bit) & deviceStatus) != 0;
            }

            private void SetDeviceStatusBit(bool val, int bit)
            {
                if (val)
                {
                    deviceStatus |= (UInt16)((UInt16)1 << bit);
                }
                else
                {
                    deviceStatus &= (UInt16)~((UInt16)1 << bit);
                }
            }
            #endregion
        }

        /// <summary>
        /// Wraps the communication error word, bits 0 to 10. Any non-zero value, including bits
        /// without a property, makes Status.HasCommunicaitonError true.
        /// </summary>
        [Serializable]
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public class CommunicationError
        {
            private int communicationError;

            #region properties

            [System.ComponentModel.Description("Device ID error.")]
            [XmlIgnore]
            public bool DeviceIDError
            {
                get
                {
                    return GetCommunicationErrorBit(0);
                }
            }

            [System.ComponentModel.Description("CRC error.")]
            [XmlIgnore]
            public bool CRCError
            {
                get
                {
                    return GetCommunicationErrorBit(1);
                }
            }

            [System.ComponentModel.Description("Unknown message error.")]
            [XmlIgnore]
            public bool UnknownMessageError
            {
                get
                {
                    return GetCommunicationErrorBit(2);
                }
            }

            [System.ComponentModel.Description("IO configuration update error.")]
            [XmlIgnore]
            public bool IOConfigurationUpdateError
            {
                get
                {
                    return GetCommunicationErrorBit(3);
                }
            }

            [System.ComponentModel.Description("Firmware update error.")]
            [XmlIgnore]
            public bool FirmwareUpdateError
            {
                get
                {
                    return GetCommunicationErrorBit(4);
                }
            }

            [System.ComponentModel.Description("Unknown firmware error.")]
            [XmlIgnore]
            public bool UnknownFirmwareError
            {
                get
                {
                    return GetCommunicationErrorBit(5);
                }
            }

            [System.ComponentModel.Description("Start measurement error.")]
            [XmlIgnore]
            public bool StartMeasurementError
            {
                get
                {
                    return GetCommunicationErrorBit(6);
                }
            }

            [System.ComponentModel.Description("Unknown request error.")]
            [XmlIgnore]
            public bool UnknownRequestError
            {
                get
                {
                    return GetCommunicationErrorBit(7);
                }
            }

            [System.ComponentModel.Description("Sequence update error.")]
            [XmlIgnore]
            public bool SequenceUpdateError
            {
                get
                {
                    return GetCommunicationErrorBit(8);
                }
            }

            [System.ComponentModel.Description("Calibration update error.")]
            [XmlIgnore]
            public bool CalibrationUpdateError
            {
                get
                {
                    return GetCommunicationErrorBit(9);
                }
            }

            [System.ComponentModel.Description("Unknown action error.")]
            [XmlIgnore]
            public bool UnknownActionError
            {
                get
                {
                    return GetCommunicationErrorBit(10);
                }
            }

            #endregion

            public override string ToString()
            {
                return this.GetType().Name;
            }

            #region internal use

            /// <summary>
            /// Stores the raw error value unchecked, where zero means no communication error. There
            /// is no notification; the outer Status raises CommunicationErrors when the value
            /// changes through SetStatus or SetStatusFromMessage.
            /// </summary>
            public int Error
            {
                get
                {
                    return communicationError;
                }

                set
                {
                    communicationError = value;
                }
            }

            #endregion

            #region helping methods

            /// <summary>
            /// Same bit test as the other groups, applied to the communication error word.
            /// </summary>
            private bool GetCommunicationErrorBit(int bit)
            {
                return (((UInt16)1 << bit) & communicationError) != 0;
            }

            private void SetCommunicationErrorBit(bool val, int bit)
            {
                if (val)
                {
                    communicationError |= (UInt16)((UInt16)1 << bit);
                }
                else
                {
                    communicationError &= (UInt16)~((UInt16)1 << bit);
                }
            }

            #endregion
        }

        /// <summary>
        /// Wraps the runtime error word, bits 0 to 10, and also exposes it as RuntimeErrorEnum
        /// through ErrorEnum. Its own PropertyChanged event only ever carries the ErrorEnum name.
        /// </summary>
        [Serializable]
        [System.ComponentModel.TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
        public class RuntimeError : System.ComponentModel.INotifyPropertyChanged
        {
            [field: NonSerialized]
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            private int runtimeError;

            #region properties

            [System.ComponentModel.Description("Flash program error.")]
            [XmlIgnore]
            public bool FlashProgramError
            {
                get
                {
                    return GetRuntimeErrorBit(0);
                }
            }

            [System.ComponentModel.Description("FRAM program error.")]
            [XmlIgnore]
            public bool FRAMProgramError
            {
                get
                {
                    return GetRuntimeErrorBit(1);
                }
            }

            [System.ComponentModel.Description("Synchronization error.")]
            [XmlIgnore]
            public bool SynchronousError
            {
                get
                {
                    return GetRuntimeErrorBit(2);
                }
            }

            [System.ComponentModel.Description("Source overload error.")]
            [XmlIgnore]
            public bool OverloadError
            {
                get
                {
                    return GetRuntimeErrorBit(3);
                }
            }

            [System.ComponentModel.Description("Over temperature error.")]
            [XmlIgnore]
            public bool OverTemperatureError
            {
                get
                {
                    return GetRuntimeErrorBit(4);
                }
            }

            [System.ComponentModel.Description("DAC program error.")]
            [XmlIgnore]
            public bool DACProgramError
            {
                get
                {
                    return GetRuntimeErrorBit(5);
                }
            }

            [System.ComponentModel.Description("Temperature sensor error.")]
            [XmlIgnore]
            public bool TemperatureSensorError
            {
                get
                {
                    return GetRuntimeErrorBit(6);
                }
            }

            [System.ComponentModel.Description("PDC overload error.")]
            [XmlIgnore]
            public bool PdcOverloadError
            {
                get
                {
                    return GetRuntimeErrorBit(7);
                }
            }

            [System.ComponentModel.Description("Power fail error.")]
            [XmlIgnore]
            public bool PowerFailError
            {
                get
                {
                    return GetRuntimeErrorBit(8);
                }
            }

            [System.ComponentModel.Description("Input overflow error.")]
            [XmlIgnore]
            public bool InputOverflowError
            {
                get
                {
                    return GetRuntimeErrorBit(9);
                }
            }

            [System.ComponentModel.Description("Buffer overflow error.")]
            [XmlIgnore]
            public bool BufferOverflowError
            {
                get
                {
                    return GetRuntimeErrorBit(10);
                }
            }

            #endregion

            /// <summary>
            /// Shows the enum text of the raw value, unlike DeviceStatus and CommunicationError,
            /// which show only their type name.
            /// </summary>
            public override string ToString()
            {
                return this.ErrorEnum.ToString();
            }

            #region internal use

            /// <summary>
            /// Stores the value without comparing it or raising PropertyChanged. Change
            /// notification for this group comes from the outer Status as RuntimeErrors.
            /// </summary>
            public int Error
            {
                get
                {
                    return runtimeError;
                }

                set
                {
                    runtimeError = value;
                }
            }

            #endregion

            /// <summary>
            /// Unchecked cast, so combinations of bits or unnamed bits still produce an enum value.
            /// </summary>
            public RuntimeErrorEnum ErrorEnum
            {
                get
                {
                    return (RuntimeErrorEnum)runtimeError;
                }
            }

            /// <summary>
            /// Same mask test as the other groups. Example: bit 4 on 0x0011 gives the mask 0x0010,
            /// so OverTemperatureError is true.
            /// </summary>
            private bool GetRuntimeErrorBit(int bit)
            {
                return (((UInt16)1 << bit) & runtimeError) != 0;
            }

            private void SetRuntimeErrorBit(bool val, int bit)
            {
                if (val)
                {
                    runtimeError |= (UInt16)((UInt16)1 << bit);
                }
                else
                {
                    runtimeError &= (UInt16)~((UInt16)1 << bit);
                }
            }

            /// <summary>
            /// Copies the delegate to a local before the null check, so the check and the call use
            /// the same subscriber list even if a handler unsubscribes in between.
            /// </summary>
            protected virtual void RaisePropertyChanged()
            {
                System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs("ErrorEnum"));
                }
            }
        }

        #region public stuff

        #region constructors

        /// <summary>
        /// Creates fresh groups with all values zero; RuntimeStatus builds its property-name list
        /// during this call.
        /// </summary>
        public Status()
        {
            this.runtimeStatus = new RuntimeStatus();
            this.deviceStatus = new DeviceStatus();
            this.communicationError = new CommunicationError();
            this.runtimeError = new RuntimeError();
        }
        /// <summary>
        /// Chains to this() so the copy gets its own group objects and takes over only their
        /// integers. Subscribers on the original's groups are not carried over, and assigning the
        /// runtime status here raises nothing because the new object has no subscribers yet.
        /// </summary>
        internal Status(Status original)
            : this()
        {
            this.runtimeStatus.Status = original.runtimeStatus.Status;
            this.deviceStatus.Status = original.deviceStatus.Status;
            this.communicationError.Error = original.communicationError.Error;
            this.runtimeError.Error = original.runtimeError.Error;
        }
        /// <summary>
        /// Does not chain to this(), so no group objects are created here. The fields take whatever
        /// the four StatusSerializable properties return.
        /// </summary>
        internal Status(StatusSerializable status)
        {
            this.runtimeStatus = status.RuntimeStatus;
            this.deviceStatus = status.DeviceStatus;
            this.communicationError = status.CommunicationError;
            this.runtimeError = status.RuntimeError;
        }

        #endregion

        #endregion
        #region properties

        /// <summary>
        /// Returns the live group object, so callers see later updates and can subscribe to its
        /// PropertyChanged.
        /// </summary>
        [System.ComponentModel.Description("Runtime status of the Dirana device.")]
        public RuntimeStatus Runtime
        {
            get { return runtimeStatus; }
        }

        [System.ComponentModel.Description("Device status of the Dirana device.")]
        public DeviceStatus Device
        {
            get { return deviceStatus; }
        }

        [System.ComponentModel.Description("Communication errors of the Dirana device.")]
        public CommunicationError CommunicationErrors
        {
            get { return communicationError; }
        }

        [System.ComponentModel.Description("Runtime error of the Dirana device.")]
        public RuntimeError RuntimeErrors
        {
            get { return runtimeError; }
        }

        /// <summary>
        /// True for any non-zero communication error value, whether or not a named flag covers the
        /// set bit. Browsable(false) hides it from a property grid.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool HasCommunicaitonError
        {
            get { return communicationError.Error != 0; }
        }

        /// <summary>
        /// True for any non-zero runtime error value, including bits with no named flag.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool HasRuntimeError
        {
            get { return runtimeError.Error != 0; }
        }

        #endregion

        #region methods

        /// <summary>
        /// True when either error word is non-zero; runtime status and device status bits never
        /// count as errors here.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool HasError()
        {
            return HasCommunicaitonError || HasRuntimeError;
        }

        public override string ToString()
        {
            return this.GetType().Name;
        }
        #endregion

        /// <summary>
        /// Builds a one-line summary: the four raw values in unpadded upper-case hex, followed by
        /// enum text for the runtime status and the runtime error. The placeholders are numbered
        /// out of order so each enum lands next to its own hex value. Example: runtime 0x60, device
        /// 0x3 and both errors 0 give Runtime(60) (text), Device(3), CommunicationError(0),
        /// RuntimeError(0) (text). A negative value prints as eight hex digits.
        /// </summary>
        internal string GetStatusString()
        {
            return string.Format("Runtime({0}) ({4}), Device({1}), CommunicationError({2}), RuntimeError({3}) ({5})",
                runtimeStatus.Status.ToString("X"),
                deviceStatus.Status.ToString("X"),
                communicationError.Error.ToString("X"),
                runtimeError.Error.ToString("X"),
                this.runtimeStatus.StatusEnum,
                this.runtimeError.ErrorEnum);
        }

        /// <summary>
        /// Copies the four raw values from a received status message. Each changed flag is taken
        /// before its assignment. The RuntimeStatus setter raises its own notifications during the
        /// copy, while the outer notifications wait until all four groups are updated, so handlers
        /// read a consistent whole.
        /// </summary>
        internal void SetStatusFromMessage(Messages.StatusInformationMessage statusMsg)
        {
            bool runtimeStatusChanged = runtimeStatus.Status != statusMsg.RuntimeStatus;
            this.runtimeStatus.Status = statusMsg.RuntimeStatus;

            bool deviceStatusChanged = deviceStatus.Status != statusMsg.DeviceStatus;
            this.deviceStatus.Status = statusMsg.DeviceStatus;

            bool communicaitonErrorChanged = communicationError.Error != statusMsg.CommunicationError;

            this.communicationError.Error = statusMsg.CommunicationError;

            bool runtimeErrorChanged = runtimeError.Error != statusMsg.RuntimeError;
            this.runtimeError.Error = statusMsg.RuntimeError;

            RaisePropertyChanged(runtimeStatusChanged, deviceStatusChanged, communicaitonErrorChanged, runtimeErrorChanged);
        }

        /// <summary>
        /// Same update as SetStatusFromMessage, with another Status as the source. Only the
        /// integers are copied, so this instance keeps its own group objects and their subscribers.
        /// </summary>
        internal void SetStatus(Status status)
        {
            bool runtimeStatusChanged = runtimeStatus.Status != status.runtimeStatus.Status;
            this.runtimeStatus.Status = status.runtimeStatus.Status;

            bool deviceStatusChanged = deviceStatus.Status != status.deviceStatus.Status;
            this.deviceStatus.Status = status.deviceStatus.Status;

            bool communicaitonErrorChanged = communicationError.Error != status.communicationError.Error;

            this.communicationError.Error = status.communicationError.Error;

            bool runtimeErrorChanged = runtimeError.Error != status.runtimeError.Error;
            this.runtimeError.Error = status.runtimeError.Error;

            RaisePropertyChanged(runtimeStatusChanged, deviceStatusChanged, communicaitonErrorChanged, runtimeErrorChanged);
        }

        /// <summary>
        /// True when any of the four raw values differs from the message. It gives the same answer
        /// as OR-ing the four changed flags that SetStatusFromMessage computes, and it stops at the
        /// first difference found.
        /// </summary>
        internal bool IsDifferentToMessageStatus(Messages.StatusInformationMessage msg)
        {
            return runtimeStatus.Status != msg.RuntimeStatus ||
                deviceStatus.Status != msg.DeviceStatus ||
                communicationError.Error != msg.CommunicationError ||
                runtimeError.Error != msg.RuntimeError;
        }

        /// <summary>
        /// Same four-way comparison against another Status; the order of the operands in each test
        /// does not matter, since each tests inequality.
        /// </summary>
        internal bool IsDifferent(Status status)
        {
            return status.runtimeStatus.Status != runtimeStatus.Status ||
                status.deviceStatus.Status != deviceStatus.Status ||
                status.communicationError.Error != communicationError.Error ||
                status.runtimeError.Error != runtimeError.Error;
        }

        /// <summary>
        /// Raises one notification per changed group, using the names of the public properties
        /// Runtime, Device, CommunicationErrors and RuntimeErrors so that bindings on those
        /// properties refresh. Nothing is raised when there are no subscribers or when no group
        /// changed.
        /// </summary>
        protected virtual void RaisePropertyChanged(bool runtimeStatusChanged, bool deviceStatusChanged, bool communicatinErrorChanged, bool runtimeErrorChanged)
        {
            if (PropertyChanged != null)
            {
                if (runtimeStatusChanged) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Runtime"));
                if (deviceStatusChanged) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Device"));
                if (communicatinErrorChanged) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("CommunicationErrors"));
                if (runtimeErrorChanged) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("RuntimeErrors"));
            }
        }

        /// <summary>
        /// As in the nested classes, this keeps subscribers out of binary serialization, so a
        /// deserialized Status starts with none.
        /// </summary>
        [field: NonSerialized]
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
