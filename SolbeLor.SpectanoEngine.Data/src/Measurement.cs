/*
 * Holds a single recorded measurement: a frequency-domain (FDS) curve, polarization and
 * depolarization (PDC) curves, the setup used, assessment results, a device log and descriptive
 * metadata, all stored through data-contract serialization. The properties derive state from these
 * fields, such as whether real data exists or the object is only a template. Several dependent
 * objects (quality assessment, log, polarization curve, setup, attributes) are created lazily on
 * first read. Only some setters raise PropertyChanged. After deserialization, a hook rebuilds or
 * migrates the log, and Dispose releases that log.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Assemblies;
using SolbeLor.SpectanoEngine.Common.Data;
using SolbeLor.SpectanoEngine.Common.Units;

namespace SolbeLor.SpectanoEngine.Data {
    /// <summary>
    /// The data contract serializer writes members by ascending Order, then alphabetically within
    /// the same Order. Renaming a DataMember Name breaks reading of stored files, while renaming a
    /// field does not.
    /// </summary>
    [Serializable]
    [DataContract(Name = "MeasurementData")]
    public class Measurement : IMeasurementSetupContainer, INotifyPropertyChanged, IDisposable {
        #region DataMember

        [DataMember(Name = "Name", Order = 1)]
        private string name;

        /// <summary>
        /// Field initializers such as this one only run when the constructor runs. The data
        /// contract serializer creates objects without calling constructors, so a stored record
        /// that lacks this member comes back as null rather than the current user name.
        /// </summary>
        [DataMember(Name = "Tester", Order = 3, IsRequired = false)]
        private string tester = Environment.UserName;

        [DataMember(Name = "Date", Order = 2)]
        private DateTime date;

        /// <summary>
        /// A null value never reaches callers, because the Comment getter maps null to an empty
        /// string.
        /// </summary>
        [DataMember(Name = "Comment", Order = 4, IsRequired = false)]
        private string comment = LocalizedTexts.MeasurementCommentDefault;

        [DataMember(Name = "MeasurementSequenceId", Order = 5, IsRequired = false)]
        private int measurementSequenceId;

        [DataMember(Name = "MeasurementChannel", Order = 5, IsRequired = false)]
        private int measurementChannelIndex;

        [DataMember(Name = "MeasurementSetup", Order = 5, IsRequired = false)]
        private MeasurementSetup measurementSetup;

        [DataMember(Name = "DIRANADeviceSerial", Order = 5, IsRequired = false)]
        private string diranaDeviceSerial;

        [DataMember(Name = "FirmwareVersion", Order = 5, IsRequired = false)]
        private int firmwareVersion;
        [DataMember(Name = "HardwareVersion", Order = 5, IsRequired = false)]
        private int hardwareVersion;

        [DataMember(Name = "TestObjectSerial", Order = 5, IsRequired = false)]
        private string testObjectSerial;

        [DataMember(Name = "List", Order = 5)]
        private MeasurementCollection resultList;

        [DataMember(Name = "FdsData", Order = 7)]
        private FdsCurve curveData;

        [DataMember(Name = "PolData", IsRequired = false, Order = 8)]
        private PdcCurve polData;

        [DataMember(Name = "DepolData", IsRequired = false, Order = 9)]
        private PdcCurve depolData;

        [DataMember(Name = "CalculationParameters", Order = 6)]
        private AssessmentData calculationParameters;

        [DataMember(Name = "ConversionSettings", Order = 6, IsRequired = false)]
        private ConversionSettings conversionSettings;

        [DataMember(Name = "MeasurementQuality", Order = 6, IsRequired = false)]
        private MeasurementQualityAssessment measurementQuality;

        /// <summary>
        /// Holds the older log format only so it can still be read. OnDeserialized converts a
        /// non-null value into logData and then clears this field.
        /// </summary>
        [DataMember(Name = "MeasurementLog", Order = 16, IsRequired = false)]
        private LogData logDataOld = new LogData();

        /// <summary>
        /// Set by SuspendQualityCalculation. While it is true, the MeasurementQuality getter
        /// returns null instead of building a new assessment.
        /// </summary>
        private bool qualityCalculationSuspended;

        [DataMember(Name = "MeasurementLogData", Order = 16, IsRequired = false)]
        private DeviceLogData logData;

        [DataMember(Name = "TooManyResultPointsOk", Order = 4)]
        private bool tooManyResultPointsOk;

        [DataMember(Name = "Displayed", Order = 4)]
        private bool displayed = true;

        [DataMember(Name = "Attributes", Order = 4)]
        private EasyDictionary<string, object> attributes;

        /// <summary>
        /// Records the application version at the time the object was constructed, not at the time
        /// it was saved.
        /// </summary>
        [DataMember(Name = "SWVersion", Order = 4, IsRequired = false)]
        private string swVersion = ApplicationInfo.Version.ToString();
        [DataMember(Name = "DeviceSerial", Order = 4, IsRequired = false)]
        private string deviceSerial;
        #endregion

        [NonSerialized]
        private bool conversionInProgress;

        [NonSerialized]
        private bool disposed;
        [NonSerialized]
        private object tag;

        #region Constructors

        /// <summary>
        /// Every public construction path goes through here, so a new measurement always starts
        /// with a quality assessment and a log bound to this instance. Deserialized objects skip
        /// this constructor and get their log in OnDeserialized.
        /// </summary>
        public Measurement() {
            measurementQuality = new MeasurementQualityAssessment(this);
            logData = new DeviceLogData(this);
        }

        public Measurement(string name)
            : this() {
            this.name = name;
        }

        internal Measurement(string name, MeasurementCollection resultList)
            : this() {
            this.name = name;
            this.resultList = resultList;
        }

        #endregion
        ~Measurement() {
        }

        /// <summary>
        /// Counting points is opt-in through the static flag. With the flag on, a measurement named
        /// M1 with 12 FDS points and no polarization curve prints as "M1 (12 / 0)". With it off,
        /// only the name is returned.
        /// </summary>
        public override string ToString() {
            if (includeNumberOfPointsInToString) {
                return name + " (" + (curveData == null ? 0 : curveData.Count) + " / " + (polData == null ? 0 : polData.Count) + ")";
            }
            return name;
        }

        /// <summary>
        /// Both overrides keep reference identity, so two measurements with identical content are
        /// still different keys in sets and dictionaries.
        /// </summary>
        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Creates empty assessment data only when none exists, so existing results are never
        /// overwritten.
        /// </summary>
        public void InitializeCalculationParameters() {
            if (!HasAssessmentData)
                calculationParameters = new AssessmentData();
        }

        /// <summary>
        /// Dropping the assessment here and blocking its lazy rebuild means the quality is not
        /// recomputed while bulk changes are made. Pair each call with ResumeQualiyCalculation,
        /// which builds a fresh assessment right away.
        /// </summary>
        public void SuspendQualityCalculation() {
            qualityCalculationSuspended = true;
            measurementQuality = null;
        }

        public void ResumeQualiyCalculation() {
            qualityCalculationSuspended = false;
            measurementQuality = new MeasurementQualityAssessment(this);
        }

        /// <summary>
        /// Requires MeasurementSetup and its SweepSettings to be set whenever more than one FDS
        /// point exists. Points whose frequencies are not in the full frequency array of the sweep
        /// are removed from the curve in place.
        /// </summary>
        public void RemoveTemporaryPoints() {
            if (HasFdsData) {
                curveData.RemovePointsWithInvalidFrequencies(measurementSetup.SweepSettings.FullFrequencyArray, true, true);
            }
        }
        /// <summary>
        /// Lets callers raise change events for properties whose values changed without going
        /// through a notifying setter, such as Mode or Insulation.
        /// </summary>
        public void ForceChangeNotification(params string[] propertyNames) {
            RaisePropertyChanged(propertyNames);
        }
        #region Properties



        /// <summary>True if RecalculateParameters method was called before</summary>
        public bool CalculationResultsAvailable {
            get {
                return calculationParameters != null;
            }
        }
        public object Tag {
            get { return tag; }
            set {
                if (value != tag) {
                    tag = value;
                    RaisePropertyChanged("Tag");
                }
            }
        }
       
        /// <summary>
        /// DisplayName is raised alongside Name because DisplayName is built from name.
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                if (value != name) {
                    name = value;
                    RaisePropertyChanged("Name", "DisplayName");
                }
            }
        }

        /// <summary>
        /// For a template with a named setup, setup "Std" and name "HV" give "Std: HV". Otherwise
        /// only the name is shown. Evaluating IsTemplate can create an empty setup as a side
        /// effect.
        /// </summary>
        public string DisplayName {
            get {
                if (IsTemplate && measurementSetup != null && !string.IsNullOrEmpty(measurementSetup.Name))
                    return measurementSetup.Name + ": " + name;
                return name;
            }
        }
       

        // if measurement is written into a template - the measurement date does not matter
        public DateTime Date {
            // Templates always report DateTime.MinValue, while the stored date is kept untouched
            // and is still serialized.
            get {
                if (!IsTemplate)
                    return this.date;
                else
                    return DateTime.MinValue;
            }
            set {
                if (this.date != value) {
                    this.date = value;
                    RaisePropertyChanged("Date");
                }
            }
        }
        public string Tester {
            get { return this.tester; }
            set {
                if (this.tester != value) {
                    this.tester = value;
                    RaisePropertyChanged("Tester");
                }
            }
        }
        public string TestObjectSerial {
            get { return this.testObjectSerial; }
            set {
                if (this.testObjectSerial != value) {
                    testObjectSerial = value;
                    RaisePropertyChanged("TestObjectSerial");
                }
            }
        }
        /// <summary>
        /// Created on first read so callers never get null, including after deserializing a record
        /// without attributes.
        /// </summary>
        public EasyDictionary<string, object> Attributes {
            get {
                if (attributes == null) {
                    attributes = new EasyDictionary<string, object>();
                }
                return attributes;
            }
        }
        public string Comment {
            get {
                if (comment != null) {
                    return comment;
                }
                return "";
            }
            set {
                if (comment != value) {
                    comment = value;
                    RaisePropertyChanged("Comment");
                }
            }
        }

        /// <summary>Measurement Sequence Id</summary>
        public int MeasurementSequenceId {
            get {
                return measurementSequenceId;
            }
            // No change event is raised. An empty or missing log is replaced by a new one bound to
            // this measurement. A log with content is kept, and only UpdateTempFiles is called on
            // it.
            set {
                measurementSequenceId = value;
                if (logData == null || logData.IsEmpty) {
                    logData = new DeviceLogData(this);
                } else {
                    logData.UpdateTempFiles();
                }
            }
        }        

        public int MeasurementChannelIndex {
            get { return measurementChannelIndex; }
            set {
                measurementChannelIndex = value;
            }
        }

        public string MeasurementDeviceSerial {
            get { return deviceSerial; }
            set { deviceSerial = value; }
        }
        public int MeasurementDeviceFWVersion {
            get { return firmwareVersion; }
            set { firmwareVersion = value; }
        }

        public int MeasurementDeviceHWVersion {
            get { return hardwareVersion; }
            set { hardwareVersion = value; }
        }

        /// <summary>Curve data</summary>
        public FdsCurve CurveData {
            get {
                return curveData;
            }
            set {
                curveData = value;
            }
        }

        /// <summary>Polarization data</summary>
        public PdcCurve PolData {
            // Reading this property never yields null, because an empty curve is attached on first
            // read. Code that must not create one should test HasPolarizationData, which looks at
            // the field.
            get {
                if (polData == null)
                    polData = new PdcCurve();
                return polData;
            }
            set {
                polData = value;
            }
        }

        /// <summary>Depolarization data</summary>
        public PdcCurve DepolData {
            get {
                return depolData;
            }
            set {
                depolData = value;
            }
        }

        /// <summary>Depolarization data (shifted)</summary>
        public PdcCurve DepolDataShifted {
            // Shifts the depolarization curve in time by the end time of the polarization curve,
            // so both can be drawn on one time axis. Both curves must be present.
            get {
                return depolData.TimeShifted(polData.EndTime);
            }
        }

        /// <summary> Gets the interpolated fds curve. If the measurement has PDC Data then the original 
        /// curve will be replaced by a new fds curve converted with the passed parameter as 
        /// sampling point list. If the measurement consists only of a FDS measurement only normal interpolation 
        /// will be executed.</summary>
        /// <param name="frequencies">Frequences for  fds curve</param>
        /// <returns></returns>
        public FdsCurve GetInterpolatedFdsCurve(IEnumerable<double> frequencies)
        {
            // Mixing data only happens when both PDC data and at least two FDS points exist.
            // Without PDC data, the FDS curve is interpolated directly. With fewer than two FDS
            // points, an empty curve is returned.
            if (HasPdcData && HasFdsData)
            {

                // Requested frequencies at or above the lowest measured FDS frequency can come
                // from FDS interpolation. Lower ones must come from PDC conversion. For example,
                // if the last measured frequency is 0.1 Hz and the request is {0.001, 0.01, 1,
                // 10}, then diFrequencies is {1, 10}.
                double lastFdsFrequency = curveData.LastMeasuredFrequency;
                var diFrequencies = frequencies.Where(f => f >= lastFdsFrequency);

                // If no requested frequency is below the FDS range, plain interpolation is enough.
                // This branch is also taken for an empty request, so Min and Max below are never
                // called on an empty sequence.
                if (frequencies.Where(f => f < lastFdsFrequency).Count() == 0)
                    return CurveData.FrequencyInterpolation(frequencies);

                // The work is done on a clone so that the setup and FDS curve of this measurement
                // stay unchanged. The clone's sampling points become the full request in Hz, and
                // its FDS curve is reduced to the interpolated upper part.
                Measurement copyMess = ObjectCloner.Clone(this);
                copyMess.MeasurementSetup.SweepSettings.SamplingPointsList = frequencies.Select(d => new ValueWithUnit(d, "Hz")).ToList();
                copyMess.curveData = copyMess.curveData.FrequencyInterpolation(diFrequencies);
                // Conversion from the PDC data fills the clone's curve with the frequencies below
                // the FDS range, following the fixed sampling list set just above.
                PdcToFds.ReConvert(copyMess, ConversionSettings.LookAhead.FixedList);

                // Points outside the requested span are then dropped. In the example, anything
                // below 0.001 Hz or above 10 Hz is removed before sorting.
                double min = frequencies.Min();
                double max = frequencies.Max();
                copyMess.curveData.RemoveAll(cv => cv.Frequency < min || cv.Frequency > max);
                copyMess.curveData.SortByFrequency(true);
                return copyMess.curveData;
            }
            if (HasFdsData)
                return CurveData.FrequencyInterpolation(frequencies);
            return new FdsCurve();

        }

        /// <summary>Measurement Quality Calculator</summary>  
        public MeasurementQualityAssessment MeasurementQuality {
            get {
                // Lazily rebuilds an assessment that was cleared. Returns null only while quality
                // calculation is suspended.
                if (measurementQuality == null && !qualityCalculationSuspended)
                    measurementQuality = new MeasurementQualityAssessment(this);
                return measurementQuality;
            }
        }

        public DeviceLogData LogData {
            get {
                if (logData == null) {
                    logData = new DeviceLogData(this);
                }
                return logData;
            }
        }


        /// <summary>
        /// Returns true if either log format held content before the call. Afterwards both fields
        /// are null, and the LogData getter creates an empty log on the next read.
        /// </summary>
        public bool ResetLogData() {
            bool retVal = (logDataOld != null && !logDataOld.IsEmpty) || (logData != null && !logData.IsEmpty);

            logDataOld = null;
            // Only a log with content is asked to remove its data from memory before the reference
            // is dropped.
            if (logData != null && !logData.IsEmpty) {
                logData.RemoveFromMemory();
            }
            logData = null;
            return retVal;
        }

        /// <summary>
        /// Requires at least two points, so a curve with a single FDS point counts as no FDS data.
        /// The PDC checks below need just one point.
        /// </summary>
        public bool HasFdsData {
            get { return curveData != null && curveData.Count > 1; }
        }

        public bool HasMeasuredFdsData {
            get { return curveData != null && curveData.MeasuredValues.Any(); }
        }

        public bool HasCalculatedFdsData {
            get { return curveData != null && curveData.CalculatedValues.Any(); }
        }

        public bool HasPdcData {
            get { return HasPolarizationData || HasDepolarizationData; }
        }

        public bool HasPolarizationData {
            get { return polData != null && polData.Count > 0; }
        }

        public bool HasDepolarizationData {
            get { return depolData != null && depolData.Count > 0; }
        }

        public bool HasData {
            get { return HasFdsData || HasPdcData; }
        }

        public bool IsEmpty {
            // Empty means there is neither FDS nor PDC data and the setup is missing or equal to
            // the default setup, so a template with a custom setup is not empty.
            get { return !HasData && (measurementSetup == null || MeasurementSetup.IsDefaultSetup(measurementSetup)); }
        }

        /// <summary>
        /// Reading Mode and Insulation goes through GetCurrentChannelSetting, which creates a
        /// default setup if none exists. Checking this property, and therefore IsTemplate, can
        /// change measurementSetup.
        /// </summary>
        public bool HasChannelInfo {
            get {
                return Insulation != MeasurementCapacitance.Unknown && Mode != MeasurementMode.Unknown;
            }
        }
        public ValueWithUnit CapacitanceAt50Hz {
            get {
                if (curveData == null) {
                    return null;
                }
                // Takes the real part of the complex capacitance at 50 Hz in farads. Any exception
                // from the lookup yields null instead of propagating. The 60 Hz variant behaves
                // the same way.
                try {
                    var c = curveData
                        .GetValueAtFrequency(50, true)
                        .ComplexC;

                    return new ValueWithUnit(c.Real, "F", 4);
                } catch {
                    return null;
                }
            }
        }
        public ValueWithUnit CapacitanceAt60Hz {
            get {
                if (curveData == null) {
                    return null;
                }
                try {
                    var c = curveData
                        .GetValueAtFrequency(60, true)
                        .ComplexC;
                    return new ValueWithUnit(c.Real, "F", 4);
                } catch {
                    return null;
                }
            }
        }
        /// <summary>
        /// Unlike the capacitance properties, the tan delta lookups do not catch exceptions from
        /// GetValueAtFrequency.
        /// </summary>
        public double? TanDeltaAt50Hz {
            get {
                if (curveData == null) {
                    return null;
                }
                return curveData.GetValueAtFrequency(50, true).TangentDelta;
            }
        }
        public double? TanDeltaAt60Hz {
            get {
                if (curveData == null) {
                    return null;
                }
                return curveData.GetValueAtFrequency(60, true).TangentDelta;
            }
        }

        /// <summary>Results of calculation</summary>  
        public AssessmentData AssessmentData {
            // When no results are stored, a new unattached object is returned, so changes made to
            // it are lost. Use the setter or InitializeCalculationParameters to store results.
            get {
                if (calculationParameters == null)
                    return new AssessmentData();
                return calculationParameters;
            }
            set { calculationParameters = value; }
        }

        /// <summary>
        /// True if the Object contains calculation parameters
        /// </summary>
        public bool HasAssessmentData {
            get { return calculationParameters != null; }
        }

        /// <summary>
        /// Depends only on the stored firmware version: 31 gives false and 32 or higher gives true.
        /// </summary>
        public bool MeasuredWithSlowStep {
            get { return MeasurementDeviceFWVersion >= 32; }
        }

        /// <summary>
        /// Conversion settings to convert a measurement to the current settings
        /// </summary>
		public ConversionSettings ConversionSettings
		{
			get { return conversionSettings;}
			set { conversionSettings = value; }
		}
        /// <summary>
        /// Value to resave channel settings to the persistent storage
        /// </summary>
        [DataMember(Name = "ChannelSetting", IsRequired = false)]
        private ChannelSetting ChannelSettingInternal {
            // This private member is serialized as ChannelSetting. Reading it creates a default
            // setup if none exists and returns the setting of the current channel.
            get {
                return GetCurrentChannelSetting();
            }
            // The value is applied only when no setup exists yet, so a setup that is already
            // present is never overwritten by this stored copy.
            set {
                if (measurementSetup == null)
                    SetCurrentChannelSetting(value);
            }
        }

        public string ChannelSetting {
            get {
                return GetCurrentChannelSetting().SettingString;
            }
            // Replaces the whole channel setting object of the current channel with one parsed
            // from the string, then notifies listeners.
            set {
                SetCurrentChannelSetting(new ChannelSetting(value));
                RaisePropertyChanged("ChannelSetting");
            }
        }

        public string ModeString {
            get {
                return GetCurrentChannelSetting().Mode.ToString();
            }
        }

        
		/// <summary>
		/// Measurement mode (Single / Dual)
		/// </summary>
		public MeasurementMode Mode 
		{
            get { return GetCurrentChannelSetting().Mode; }
            // Mode and Insulation change the current channel setting in place and raise no change
            // event. Use ForceChangeNotification if listeners need to know.
            set { GetCurrentChannelSetting().Mode = value; }
        }

        public MeasurementCapacitance Insulation {
            get {
                return GetCurrentChannelSetting().Capacitance;
            }
            set {
                GetCurrentChannelSetting().Capacitance = value;
            }
        }
        

		/// <summary>
		/// Calculated moisture of a measurement
		/// </summary>
		public double? CalculatedMoisture
		{
			// Moisture counts as available only when assessment data exists and reports that
			// moisture was calculated. A stored value is otherwise ignored.
			get {
				if ( calculationParameters == null || ! calculationParameters.MoistureCalculated )
					return null;
				else
					return calculationParameters.Moisture;
			}
		}
		/// <summary>
		/// Category of a measurement
		/// </summary>
		public string MoistureCategory
		{
			get { 
				// Without calculated moisture, the localized not-available text is shown instead
				// of a level.
				if ( !CalculatedMoisture.HasValue )
					return LocalizedTexts.NotAvailable;
				else
					return MoistureRanges.GetMoistureLevelText(CalculatedMoisture.Value, true); 
			}
		}		

		/// <summary>Measurement should be considered in stats calculations</summary>
		public bool Displayed 
		{
			// Templates are never reported as displayed, whatever the stored flag says.
			get { return displayed && !IsTemplate; }
			set {
				displayed = value;
                RaisePropertyChanged("Displayed");
			}
		}
        public bool TooManyResultPointsOk
        {
            get { return tooManyResultPointsOk; }
            set { tooManyResultPointsOk = value; }
        }

		/// <summary>true if measurement is not a anything but measurement settings</summary>
		public bool IsTemplate 
		{
			// A template has known mode and capacitance for its channel but no FDS or PDC data.
			get {  return HasChannelInfo && !HasData; }
		}

		public bool IsImported 
		{
			// Goes through the PolData getter, so calling this attaches an empty polarization
			// curve if none existed. Only the first FDS point is checked for the import source.
			get {  return (PolData != null && PolData.ValueSource == CurvePointSource.Import) || (CurveData != null && CurveData.Count > 0 && CurveData[0].ValueSource == CurvePointSource.Import); }
		}

        public bool IsConversionInProgress {
            get { return conversionInProgress; }
            set { conversionInProgress = value; }
        }
        /// <summary>
        /// True if conversion between PDC and FDS is possible for the measurement 
        /// </summary>
		public bool IsConversionPossible 
		{
			// Needs at least one polarization point. Depolarization data alone is not enough for
			// conversion.
			get {  return polData != null && polData.Count > 0; }
		}

        /// <summary>
        /// Measurements list
        /// </summary>
        public MeasurementCollection MeasurementResultList {
            get { return resultList; }
            internal set { resultList = value; }
        }

        public MeasurementSetup MeasurementSetup {
            get { return measurementSetup; }
            set {
                measurementSetup = value;
            }
        }

        public ValueWithUnit FDSVoltage {
            get {
                if (measurementSetup != null)
                    return new ValueWithUnit(measurementSetup.OutputVoltageFds, "V");
                else
                    return null;
            }
        }

        public ValueWithUnit PDCVoltage {
            get {
                if (measurementSetup != null)
                    return new ValueWithUnit(measurementSetup.OutputVoltagePdc, "V");
                else
                    return null;
            }
        }

        public ValueWithUnit SwitchFrequency {
            get {
                // Assumes a setup with sweep settings exists, because unlike FDSVoltage and
                // PDCVoltage there is no null check here.
                return measurementSetup.SweepSettings.FDSEndFrequency;
            }
        }

        public string DiranaDeviceSerial {
            get { return diranaDeviceSerial; }
            set { diranaDeviceSerial = value; }
        }

        public ValueWithUnit Temperature {
            get {
                if (calculationParameters != null)
                    return new ValueWithUnit(calculationParameters.Temperature, "°C");
                else
                    return null;
            }
        }

        public string TemperatureString {
            get {
                // Without assessment data the result is an empty string. Otherwise the result is
                // the Celsius value followed by its Fahrenheit conversion, separated by " / ".
                if (calculationParameters == null)
                    return "";
                var c = Temperature;
                return c + " / " + c.ConvertTo("°F");
            }
        }

        public string OilConductivityString {
            get {
                // A conductivity of exactly zero is treated as not available.
                if (calculationParameters != null && calculationParameters.OilConductivity != 0.0) {
                    // Values below 1e-14 S/m, which is 10 fS/m, are shown as a bound rather than a
                    // number. For example, 5e-15 gives "< 10 fS/m", while 2e-12 is formatted with
                    // three significant figures.
                    if (calculationParameters.OilConductivity < 0.00000000000001)
                        return "< 10 fS/m";
                    return ValueWithUnit.Format(calculationParameters.OilConductivity, "S/m", 3);
                }
                return LocalizedTexts.NotAvailable;
            }
        }

        public double Barriers {
            get {
                if (calculationParameters == null)
                    return double.NaN;
                return calculationParameters.Barriers;
            }
        }

        public double Spacers {
            get {
                if (calculationParameters == null)
                    return double.NaN;
                return calculationParameters.Spacers;
            }
        }

        public string BarriersString {
            get {
                // The fractions are formatted as whole percentages, so 0.25 is shown as 25
                // percent.
                if (calculationParameters == null)
                    return LocalizedTexts.NotAvailable; ;
                return String.Format("{0:p0}", calculationParameters.Barriers);
            }
        }

        public string SpacersString {
            get {
                if (calculationParameters == null)
                    return LocalizedTexts.NotAvailable;
                return String.Format("{0:p0}", calculationParameters.Spacers);
            }
        }

        /// <summary>
        /// Channel index 2 selects Channel2. Every other value, including the default 0, selects
        /// Channel1. A missing setup is created here, so callers always get a setting.
        /// </summary>
        ChannelSetting GetCurrentChannelSetting() {
            if (measurementSetup == null)
                measurementSetup = new MeasurementSetup();
            if (measurementChannelIndex == 2)
                return measurementSetup.Channel2;
            else
                return measurementSetup.Channel1;
        }
        /// <summary>
        /// Uses the same channel choice as GetCurrentChannelSetting, so a value written here is
        /// read back there for the same index.
        /// </summary>
        void SetCurrentChannelSetting(ChannelSetting setting) {
            if (measurementSetup == null)
                measurementSetup = new MeasurementSetup();
            if (measurementChannelIndex == 2)
                measurementSetup.Channel2 = setting;
            else
                measurementSetup.Channel1 = setting;
        }

        /// <summary>
        /// global parameter which controls if the number of point is included in the ToString() method.
        /// Counting the points can be slow when lists of measurements are sorted in the UI thread,
        /// so the point calculation is avoided by default.
        /// </summary>
        static bool includeNumberOfPointsInToString;
        /// <summary>
        /// This static flag applies to every instance, so changing it affects ToString on all
        /// measurements at once.
        /// </summary>
        public static bool IncludeNumberOfPointsInToString { get { return includeNumberOfPointsInToString; } set { includeNumberOfPointsInToString = value; } }

        #endregion

        #region  event handling

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises one event per name, in the order given, and nothing when there are no
        /// subscribers.
        /// </summary>
        protected virtual void RaisePropertyChanged(params string[] propertyNames) {
            if (PropertyChanged != null )
                foreach (string propertyName in propertyNames)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Is called after deserialization of the object
        /// </summary>
        /// <param name="context"></param>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context) {
            // Because constructors do not run on deserialization, the log is restored here. A
            // stored log is set not to be kept in memory, an older log is migrated and then
            // dropped, and otherwise an empty log is created. Exceptions are swallowed, so a
            // failed migration leaves the log fields as they were.
            try {
                if (logData != null) {
                    logData.KeepInMemory = false;
                } else if (logDataOld != null) {
                    logData = new DeviceLogData(this, logDataOld);
                    logDataOld = null;
                } else if (logData == null) {
                    logData = new DeviceLogData(this);
                }
            } catch { }
        }

        #endregion

        #region IDisposable Members

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose() {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the 
        // runtime from inside the finalizer and you should not reference 
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing) {
            // Check to see if Dispose has already been called.
            if (!this.disposed) {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing) {
                    // Only the log holds resources to release. The disposed flag makes repeated
                    // calls do nothing.
                    if (logData != null)
                        logData.Dispose();
                    GC.Collect();
                }

                // Note disposing has been done.
                disposed = true;
            }
        }


        #endregion


    }
}
