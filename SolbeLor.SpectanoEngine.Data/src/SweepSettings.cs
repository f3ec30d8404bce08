using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Calculation;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data.Properties;
using SolbeLor.SpectanoEngine.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeLor.SpectanoEngine.Data
{
    [Serializable]
    public sealed class SweepSettings : ICloneable {
      /// <summary>
      /// Both means the sweep needs PDC and also starts above FDSEndFrequency. PauseBetweenModes is
      /// non-zero only in that mode.
      /// </summary>
      public enum MeasurementMode { Both, FDS, PDC };

      #region Static fields
      public static readonly ValueWithUnit StartFrequencyLowerLimit = new ValueWithUnit("0.05 Hz");
      public static readonly ValueWithUnit StopFrequencyUpperLimit = new ValueWithUnit("10 Hz");
      public static readonly ValueWithUnit MinimumFrequencyExtended = new ValueWithUnit("0.003 mHz");
      public static readonly ValueWithUnit MinimumFrequency = new ValueWithUnit("0.02 mHz");
      public static readonly ValueWithUnit MaximumFrequency = new ValueWithUnit("5 kHz");
      public static readonly ValueWithUnit StartFrequencyLowerLimitCombined = new ValueWithUnit("0.1 Hz");
      public static readonly ValueWithUnit MaximumSwitchFrequency = new ValueWithUnit(0.1, "Hz");

      /// <summary>
      /// Upper bound of polarization time in seconds; 1/49150 Hz is the lowest frequency it covers.
      /// </summary>
      public static readonly int MaximumNumberOfPdcPoints = 49150;
      /// <summary>
      /// Lower bound of polarization time in seconds.
      /// </summary>
      public static readonly int MinimumNumberOfPdcPoints = 21;

      private const double defaultStartPoint = 5000;
      private const double defaultStopPoint = 0.0001;
      private const int defaultPointsPerDecade = 3;
      #endregion
      #region Constructors
      static SweepSettings() {
        // Runs once before the type is first used. The reference curves are unlocked first if
        // locked, then the frequencies of the first curve become the shared default table.
        // Without a readable curve database (locked or not supplied) the table is built from the
        // default range and density instead, so that sweeps can still be set up.
        defaultSamplingPoints = new List<ValueWithUnit>();
        double[] frequencyList;
        try {
          if (ReferenceCurves.Locked) ReferenceCurves.Unlock();
          FdsCurves fdsCurves = ReferenceCurves.Get();
          frequencyList = fdsCurves[0].GetFrequencyList(true).ToArray();
        } catch (Exception x) {
          EngineLogging.WriteWarning("Reference curves not available, default frequencies are calculated: " + x.Message);
          frequencyList = CreateFrequencyArray(defaultStartPoint, defaultStopPoint, defaultPointsPerDecade, true);
        }
        foreach (double f in frequencyList)
          defaultSamplingPoints.Add(new ValueWithUnit(f, "Hz"));
      }

      /// <summary>
      /// Creates empty SweepSettings object
      /// </summary>
      public SweepSettings() {
        samplingPoints = new List<ValueWithUnit>();
      }


      /// <summary>
      /// Creates SweepSettings object with values equidistant with 
      /// defined number per decade
      /// </summary>
      /// <param name="startFrequency">Start frequency as double</param>
      /// <param name="stopFrequency">Stop frequency as double</param>
      /// <param name="pointsPerDecade">Points measured per decade</param>
      public SweepSettings(double startFrequency, double stopFrequency, int pointsPerDecade) : this(startFrequency, stopFrequency, pointsPerDecade, false) { }

      /// <summary>
      /// Create SweepSettings object with values equidistant with defined number 
      /// per decade. If exact decades are required, it takes orders of magnitude 
      /// in sync with the values in ReferenceCurves, otherwise will evenly
      /// distribute the values within defined number of orders of magnitude
      /// </summary>
      /// <param name="startFrequency">Start frequency as double</param>
      /// <param name="stopFrequency">Stop frequency as double</param>
      /// <param name="pointsPerDecade">Points measured per decade</param>
      /// <param name="fullDecades">Full decades</param>
      public SweepSettings(double startFrequency, double stopFrequency, int pointsPerDecade, bool fullDecades) {
        samplingPoints = new List<ValueWithUnit>();
        CreateSamplingPointsList(startFrequency, stopFrequency, pointsPerDecade, fullDecades);
      }

      /// <summary>
      /// Creates SweepSettings object with default list
      /// </summary>
      /// <param name="createDefaultList">Indicated wheter the default list should be applied</param>
      public SweepSettings(bool createDefaultList) {
        samplingPoints = new List<ValueWithUnit>();
        if (createDefaultList)
          CreateSamplingPointsList();
      }

      /// <summary>
      /// Creates SweepSettings object from FDSMeasurementPoint collection
      /// </summary>
      /// <param name="fdsMeasurementPoints">FDSMeasurementPoints collection</param>
      public SweepSettings(BindingList<MeasurementPoint> fdsMeasurementPoints, double switchFrequency) : this() {
        // Frequencies are rounded to 7 decimals and sorted descending, and start and stop are
        // taken from the ends. An empty collection throws at samplingPoints[0].
        foreach (MeasurementPoint mp in fdsMeasurementPoints)
          samplingPoints.Add(new ValueWithUnit(Math.Round(mp.Frequency, 7), "Hz"));
        samplingPoints.Sort();
        samplingPoints.Reverse();
        startFrequency = samplingPoints[0].Clone() as ValueWithUnit;
        stopFrequency = samplingPoints[samplingPoints.Count - 1].Clone() as ValueWithUnit;
        switchToPdc = new ValueWithUnit(switchFrequency, "Hz");
      }
      #endregion
      #region Public properties

      /// <summary>
      /// Returns measurement mode
      /// </summary>
      public MeasurementMode Mode {
        get {
          // PDC is needed when polarization time is positive or the stored depolarization field
          // exceeds 10. The field is read directly, so the shared-time flag is ignored here. With
          // the field defaults (stop 0.0001 Hz, switch 0.1 Hz, start 1000 Hz) polarization time is
          // 10000 and start is above the switch, so Mode is Both.
          if (PolarizationTime > 0 || depolarizationTime > 10)
            if (startFrequency > FDSEndFrequency) return MeasurementMode.Both;
          if (PolarizationTime > 0 || depolarizationTime > 10)
            return MeasurementMode.PDC;
          
          return MeasurementMode.FDS;
        }
      }
      /// <summary>
      /// Returns full frequencies list (step points + start and stop frequency)
      /// </summary>
      public List<ValueWithUnit> FullSamplingPointsList {
        get {
          List<ValueWithUnit> fullList = new List<ValueWithUnit>(samplingPoints);
          // Start and stop are added only when not already present. The result is a new descending
          // list on each call.
          if (!fullList.Contains(startFrequency)) fullList.Add(startFrequency);
          if (!fullList.Contains(stopFrequency)) fullList.Add(stopFrequency);
          fullList.Sort();
          fullList.Reverse();
          return fullList;
        }
      }
      /// <summary>
      /// Returns full frequency array as doubles (no units)
      /// </summary>
      public double[] FullFrequencyArray {
        get { return CreateArray(FullSamplingPointsList); }
      }
      /// <summary>
      /// Sampling points sweep settings list
      /// </summary>
      public List<ValueWithUnit> SamplingPointsList {
        // The list is shared by reference, not copied. A null list breaks every member that reads
        // the sampling points.
        get { return samplingPoints; }
        set { samplingPoints = value; }
      }
      /// <summary>
      /// Returns single step frequency array as doubles (no units)
      /// </summary>
      public double[] FrequencyArray {
        get { return CreateArray(samplingPoints); }
      }
      /// <summary>
      /// Returns array of calculated frequencies only
      /// </summary>
      public double[] CalculatedFrequenciesArray {
        get {
          List<ValueWithUnit> calculatedFreqs = new List<ValueWithUnit>();
          foreach (ValueWithUnit v in FullSamplingPointsList)
            if (v.Value <= switchToPdc.Value) calculatedFreqs.Add(v);
          return CreateArray(calculatedFreqs);
        }
      }
      /// <summary>
      /// Returns a list of FDS mode exclusive frequencies (excluding pdc)
      /// </summary>
      public List<ValueWithUnit> FDSFrequenciesList {
        get {
          // FDS points lie between max(stop, FDSEndFrequency) and start, inclusive. A point
          // exactly at FDSEndFrequency therefore also satisfies MustUsePdc.
          List<ValueWithUnit> fdsFreqs = samplingPoints.Where(f => { return IsPartOfFdsMeasurement(f); }).ToList();
          if (IsPartOfFdsMeasurement(startFrequency) && !fdsFreqs.Contains(startFrequency)) fdsFreqs.Add(startFrequency);
          if (IsPartOfFdsMeasurement(stopFrequency) && !fdsFreqs.Contains(stopFrequency)) fdsFreqs.Add(stopFrequency);
          return fdsFreqs.OrderByDescending(f => f.Value).ToList();
        }
      }

      /// <summary>
      /// Returns FDSMeasurement point list, with all points between
      /// start and stop frequency
      /// </summary>
      public BindingList<MeasurementPoint> FDSMeasurementPointsList {
        get {
          // Only points within stop..start are kept. The cast to float keeps about 7 significant
          // digits.
          return new BindingList<MeasurementPoint>(FullSamplingPointsList.Where(sp => sp <= StartFrequency && sp >= StopFrequency)
            .Select(sp => new MeasurementPoint((float)sp.Value, 0)).ToList());
        }
      }
      /// <summary>
      /// Returns start frequency
      /// </summary>
      public ValueWithUnit StartFrequency {
        get { return startFrequency; }
      }
      /// <summary>
      /// Returns stop frequency
      /// </summary>
      public ValueWithUnit StopFrequency {
        get { return stopFrequency; }
      }
      /// <summary>
      /// Returns or sets start frequency as double
      /// </summary>
      public double StartFrequencyValue {
        get { return startFrequency.Value; }
        // Clamps to 0.02 mHz..5 kHz and changes the existing startFrequency object in place.
        set { startFrequency.Value = Math.Max(Math.Min(value, MaximumFrequency.Value), MinimumFrequency.Value); }
      }
      /// <summary>
      /// Returns or sets stop frequency as double
      /// </summary>
      public double StopFrequencyValue {
        get { return stopFrequency.Value; }
        set {
          //tip: Limit the value of stop frequency within the limits of device frequency range
          stopFrequency.Value = Math.Max(Math.Min(value, MaximumFrequency.Value), MinimumFrequencyExtended.Value);
          // samplingPoints must not be empty here, because Min throws on an empty sequence.
          // Default points strictly between the new stop and the current lowest point are appended
          // at the end, so the list is no longer in descending order until SortSamplingPointsList
          // runs.
          double currentMinFrequency = samplingPoints.Select(v => v.Value).Min();
          if (stopFrequency < currentMinFrequency) {
            samplingPoints.AddRange(DefaultFrequenciesList.Where(f => f.Value < currentMinFrequency && f.Value > stopFrequency));
          }
        }
      }

      /// <summary>
      /// Returns or sets FDS end frequency
      /// </summary>
      public ValueWithUnit FDSEndFrequency {
        get { return switchToPdc; }
        set { switchToPdc = value; }
      }
      /// <summary>
      /// Indicates whether the settings contain a stop frequency lower
      /// than what is supported by SpectanoEngine.Calculation.ConversionManager
      /// </summary>
      public bool ExtendedFrequencyRange {
        // True when the stop frequency lies below 1/49150 ≈ 2.03e-5 Hz, the frequency whose period
        // in seconds equals MaximumNumberOfPdcPoints. Both sides are rounded to 14 decimals so
        // tiny floating-point differences at the boundary don't flip the result.
        get { return Math.Round(StopFrequencyValue, 14) < Math.Round(1.0 / MaximumNumberOfPdcPoints, 14); }
      }
      #endregion
      #region Public methods

      /// <summary>
      /// Creates sampling points list with default settings
      /// </summary>
      public void CreateSamplingPointsList() {
        // Uses a 5000 Hz start and a stop of at most 0.0001 Hz, so the default list always reaches
        // down to 0.0001 Hz.
        CreateSamplingPointsList(defaultStartPoint, Math.Min(StopFrequencyValue, defaultStopPoint));
      }
      /// <summary>
      /// Creates sampling points list from start to stop frequency
      /// with the same values as in calculation PreComputed curves
      /// </summary>
      /// <param name="startFrequency">Start frequency for the list</param>
      /// <param name="stopFrequency">Stop frequency for the list</param>
      public void CreateSamplingPointsList(double startFrequency, double stopFrequency) {
        // Swaps so startFrequency is the larger value; the rebuilt list keeps the default table's
        // order.
        if (startFrequency < stopFrequency) SimpleMath.Swap(ref startFrequency, ref stopFrequency);
        samplingPoints.Clear();
        foreach (ValueWithUnit v in defaultSamplingPoints) {
          // Both bounds are inclusive. Points are cloned so later edits through this list don't
          // alter the shared default table.
          if (v >= stopFrequency && v <= startFrequency) {
            samplingPoints.Add(v.Clone() as ValueWithUnit);
          }
        }
      }
      /// <summary>
      /// Creates sampling points list equidistant from previous
      /// start and stop frequency with the specified number of points per decade
      /// </summary>
      /// <param name="pointsPerDecade">Number of points per decade</param>
      /// <param name="exactDecades">Whether to diside the list according to its decades
      /// or to calculate its range in decade and put those decades inside</param>
      public void CreateSamplingPointsList(int pointsPerDecade, bool exactDecades) {
        //start with default values if none present
        double startFreq = defaultStartPoint;
        double stopFreq = defaultStopPoint;
        if (samplingPoints.Count >= 2) {
          // The last element is the lowest frequency in a descending list. The order doesn't
          // matter because the called overload swaps start and stop. With fewer than two points,
          // the 5000 Hz to 0.0001 Hz defaults are used.
          startFreq = samplingPoints[samplingPoints.Count - 1].Value;
          stopFreq = samplingPoints[0].Value;
        }
        CreateSamplingPointsList(startFreq, stopFreq, pointsPerDecade, exactDecades);
      }

      /// <summary>
      /// Create sampling points list equidistant according to
      /// specified start frequency, stop frequency and number
      /// of points per decade.
      /// </summary>
      /// <param name="startFrequency">Start frequency</param>
      /// <param name="stopFrequency">Stop frequency</param>
      /// <param name="pointsPerDecade">Number of points per decade</param>
      /// <param name="exactDecades">Whether to diside the list according to its decades
      /// or to calculate its range in decade and put those decades inside</param>
      public void CreateSamplingPointsList(double startFrequency, double stopFrequency, int pointsPerDecade, bool exactDecades) {
        CreateSamplingPointsList(startFrequency, stopFrequency, pointsPerDecade, exactDecades, -1);
      }

      /// <summary>
      /// Creates sampling points list equidistant according to
      /// start frequency, stop frequency and number of points
      /// per decade
      /// </summary>
      /// <param name="startFrequency">Start frequency</param>
      /// <param name="stopFrequency">Stop frequency</param>
      /// <param name="pointsPerDecade">Number of points per decade</param>
      /// <param name="exactDecades">Whether to diside the list according to its decades
      /// or to calculate its range in decade and put those decades inside</param>
      /// <param name="roundToDigits">Round all numbers to this digit</param>
      public void CreateSamplingPointsList(double startFrequency, double stopFrequency, int pointsPerDecade, bool exactDecades, int roundToDigits) {
        if (startFrequency < stopFrequency) SimpleMath.Swap(ref startFrequency, ref stopFrequency);
        samplingPoints.Clear();
        // Negative means the default of 6 digits, and anything above 12 is capped at 12.
        if (roundToDigits < 0) roundToDigits = 6;
        else if (roundToDigits > 12) roundToDigits = 12;
        // Both frequencies must be positive. Log10 of zero or a negative value is infinite or NaN,
        // and the cast to decimal then throws OverflowException.
        decimal logStart = (decimal)Math.Log10(startFrequency);
        decimal logStop = (decimal)Math.Log10(stopFrequency);
        decimal logTotal = logStart - logStop;
        decimal totalRangeInDecades = Math.Ceiling(logTotal);

        if (exactDecades) {
          //if there is a requirement for exact decimal point
          decimal step = (decimal)1.0 / (decimal)pointsPerDecade;
          // The loop stops below logStart and the start frequency is appended explicitly
          // afterwards. With start equal to stop, the list holds only that one point.
          for (decimal p = logStop; p < logStart; p += step)
            samplingPoints.Add(new ValueWithUnit(Math.Round(Math.Pow(10, (double)p), roundToDigits), "Hz"));
          samplingPoints.Add(new ValueWithUnit(startFrequency, "Hz"));
        }
        else {
          //otherwise round off the total number of decades, to calculate
          //a number of decades which will describe the frequency range,
          //so that decades will be equidistant
          decimal decadeStepSize = totalRangeInDecades == 0 ? 1 : logTotal / totalRangeInDecades;
          decimal step = decadeStepSize / pointsPerDecade;
          // The threshold sits a tenth of a step above logStart so that decimal rounding in the
          // accumulated p still yields a last point at the start frequency. For example, 5000 Hz
          // to 0.0001 Hz spans 7.699 decades, rounded up to 8. With 3 per decade the step is
          // 0.3208 decades, giving 25 points.
          decimal threshold = logStart + step / 10;
          for (decimal p = logStop; p < threshold; p += step)
            samplingPoints.Add(new ValueWithUnit(Math.Round(Math.Pow(10, (double)p), roundToDigits), "Hz"));
        }

        //TIP: Reverse the list since it was created in increasing order
        samplingPoints.Reverse();
      }

      /// <summary>
      /// Sorts the sampling points list
      /// </summary>
      public void SortSamplingPointsList() {
        samplingPoints.Sort();
        samplingPoints.Reverse();
      }
      /// <summary>
      /// Determines whether frequency list contains multiple entries with same value
      /// </summary>
      /// <param name="frequency">Frequency</param>
      /// <returns>True of false</returns>
      public bool FrequencyListContainsMultipleEntriesWithSameValue(double frequency) {
        // Uses exact double equality, so values that differ only by rounding count as distinct.
        int count = 0;
        foreach (ValueWithUnit v in samplingPoints)
          if (v.Value == frequency) count++;
        return count > 1;
      }
      /// <summary>
      /// Returns polarization time for sweep settings class
      /// </summary>
      public int PolarizationTime {
        get {
          if (StopFrequency < FDSEndFrequency)
            return Math.Max(Math.Min(MaximumNumberOfPdcPoints, (int)Math.Ceiling(1d / StopFrequencyValue)), MinimumNumberOfPdcPoints);
          return 0;
        }
      }
      /// <summary>
      /// Gets or sets depolarization time for sweep setting class
      /// </summary>
      public int DepolarizationTime {
        get {
          // While the flag is set, the stored depolarization time is ignored but kept.
          if (sameDepolarizationAsPolarizationTime) return PolarizationTime;
          else return depolarizationTime;
        }
        //Note: if polarization and depolarization time are the same,
        //this value must not neccesarilly be set, it's kept here for safekeeping
        set { depolarizationTime = value; }
      }
      /// <summary>
      /// Gets or sets whether depolarization should use the same time as polarization
      /// </summary>
      public bool SameTimeForPolarizationAndDepolarization {
        get { return sameDepolarizationAsPolarizationTime; }
        set { sameDepolarizationAsPolarizationTime = value; }
      }
      /// <summary>
      /// Returns the pause between last step of pdc and first step of fds mode
      /// or 0 if pdc and fds are not a part of the same measurement
      /// </summary>
      public int PauseBetweenModes {
        get {
          // The pause applies only in Both mode and comes from the saved application settings.
          if (Mode == MeasurementMode.Both) return Settings.Default.DefaultPauseBetweenModes;
          else return 0;
        }
      }
      /// <summary>
      /// Returns true or false, based on the fact that the pdc mode end point passed as 
      /// the parameter coincides with the end point of the pdc mode
      /// </summary>
      /// <param name="frequency">Specific frequency</param>
      /// <returns>True or false</returns>
      public bool MustUsePdc(double frequency) {
        // Returns false when no switch frequency is set. The comparison is inclusive.
        return switchToPdc != null && frequency <= switchToPdc;
      }
      /// <summary>
      /// Returns true or false, based on the fact that the pdc mode end point passed as 
      /// the parameter coincides with the end point of the pdc mode
      /// </summary>
      /// <param name="frequency">Specific frequency</param>
      /// <returns>True or false</returns>
      public bool MustUsePdc(ValueWithUnit frequency) {
        return MustUsePdc(frequency.Value);
      }
      /// <summary>
      /// Returns string describing two significant parameters of frequency sweep settings
      /// </summary>
      /// <returns>Descriptive string</returns>
      public override string ToString() {
        // The format string receives point count, start and stop as arguments 0, 1 and 2.
        return string.Format(LocalizedTexts.SweepSettingsString, samplingPoints.Count,
          StartFrequency, StopFrequency);
      }
      #endregion
      #region Private methods
      private static double[] CreateArray(List<ValueWithUnit> list) {
        return list.Select(v => v.Value).ToArray();
      }
      private bool IsPartOfFdsMeasurement(ValueWithUnit frequencyPoint) {
        return frequencyPoint.Value <= startFrequency.Value && frequencyPoint.Value >= switchToPdc.Value
          && frequencyPoint.Value >= stopFrequency.Value;
      }
      #endregion
      #region Static properties
      /// <summary>
      /// Returns string description of default sweep settings
      /// </summary>
      public static string DefaultSettingsString { get { return new SweepSettings(true).ToString(); } }
      /// <summary>
      /// Returns default frequency list as ValueWithUnit array
      /// </summary>
      public static List<ValueWithUnit> DefaultFrequenciesList { get { return defaultSamplingPoints; } }
      /// <summary>
      /// Returns default frequency array (only values in Hz, no metric prefixes)
      /// </summary>
      public static double[] DefaultFrequenciesArray { get { return CreateArray(defaultSamplingPoints); } }
      /// <summary>
      /// Returns default start frequency
      /// </summary>
      public static ValueWithUnit DefaultStartFrequency { get { return defaultSamplingPoints[0]; } }
      /// <summary>
      /// Returns default stop frequency
      /// </summary>
      public static ValueWithUnit DefaultStopFrequency { get { return defaultSamplingPoints[defaultSamplingPoints.Count - 1]; } }
      /// <summary>
      /// Returns or sets default pause between fds and pdc modes
      /// </summary>
      public static int DefaultPauseBetweenModes {
        get { return Settings.Default.DefaultPauseBetweenModes; }
        set {
          // Saves immediately, which changes PauseBetweenModes for every instance.
          Settings.Default.DefaultPauseBetweenModes = value;
          Settings.Default.Save();
        }
      }
      /// <summary>
      /// Gets minimum measured frequency (based on limits defined by maximum number of points and 
      /// time of 1 second per sample)
      /// </summary>
      public static ValueWithUnit MinimumMeasuredFrequency { get { return new ValueWithUnit(1d / MaximumNumberOfPdcPoints, "Hz"); } }
      #endregion
      #region Public static methods
      /// <summary>
      /// Creates an array of frequencies within the start and stop frequency
      /// in the same way as PreComputed curve values are created
      /// </summary>
      /// <param name="startFrequency">Start frequency</param>
      /// <param name="stopFrequency">Stop frequency</param>
      /// <returns>Array of selected frequencies (as doubles in Hz)</returns>
      public static double[] CreateFrequencyArray(double startFrequency, double stopFrequency) {
        SweepSettings sweepSettings = new SweepSettings();
        sweepSettings.CreateSamplingPointsList(startFrequency, stopFrequency);
        return CreateArray(sweepSettings.samplingPoints);
      }
      /// <summary>
      /// Create an array of frequencies within default start and stop frequency
      /// in the same way as PreComputed curve values are created, but with
      /// user defined points per decade and exact parameter
      /// </summary>
      /// <param name="pointsPerDecade">Number of points per decade</param>
      /// <param name="exactDecades">Exact parameter</param>
      /// <returns>Array of selected frequencies (as doubles in Hz)</returns>
      public static double[] CreateFrequencyArray(int pointsPerDecade, bool exactDecades) {
        SweepSettings sweepSettings = new SweepSettings();
        sweepSettings.CreateSamplingPointsList(pointsPerDecade, exactDecades);
        return CreateArray(sweepSettings.samplingPoints);
      }
      /// <summary>
      /// Create an array of frequencies within requested start and stop frequency
      /// in the same way as PreComputed curve values are created, but with
      /// user defined points per decade and exact parameter
      /// </summary>
      /// <param name="startFrequency">Start frequency (in Hz)</param>
      /// <param name="stopFrequency">Stop frequency (in Hz)</param>
      /// <param name="pointsPerDecade">Number of points per decade</param>
      /// <param name="exactDecades">Exact parameter</param>
      /// <returns></returns>
      public static double[] CreateFrequencyArray(double startFrequency, double stopFrequency, int pointsPerDecade, bool exactDecades) {
        SweepSettings sweepSettings = new SweepSettings();
        sweepSettings.CreateSamplingPointsList(startFrequency, stopFrequency, pointsPerDecade, exactDecades);
        return CreateArray(sweepSettings.samplingPoints);
      }
      /// <summary>
      /// Overriden equals operator
      /// </summary>
      /// <param name="sw1">Sweep settings #1</param>
      /// <param name="sw2">Sweep settings #2</param>
      /// <returns>True or false</returns>
      public static bool operator ==(SweepSettings sw1, SweepSettings sw2) {
        if ((object)sw1 == (object)sw2) return true;
        if ((object)sw1 == null || (object)sw2 == null) return false;
        // Start and stop are not compared directly. They only bound the frequency lists that are
        // compared.
        return sw1.depolarizationTime == sw2.depolarizationTime &&
          sw1.sameDepolarizationAsPolarizationTime == sw2.sameDepolarizationAsPolarizationTime &&
          sw1.switchToPdc == sw2.switchToPdc && FrequencyListsAreTheSame(sw1,sw2);
      }
      /// <summary>
      /// Overriden not equals operator
      /// </summary>
      /// <param name="sw1">Sweep settings #1</param>
      /// <param name="sw2">Sweep settings #2</param>
      /// <returns>True or false</returns>
      public static bool operator !=(SweepSettings sw1, SweepSettings sw2) {
        return !(sw1 == sw2);
      }
      private static bool FrequencyListsAreTheSame(SweepSettings sw1, SweepSettings sw2) {
        // Points outside stop..start are ignored. Sorting ascending makes the comparison
        // independent of list order, and values must match exactly as doubles.
        List<double> freqs1 = sw1.FullFrequencyArray.Where(f => f <= sw1.startFrequency && f >= sw1.stopFrequency).OrderBy(f => f).ToList();
        List<double> freqs2 = sw2.FullFrequencyArray.Where(f => f <= sw2.startFrequency && f >= sw2.stopFrequency).OrderBy(f => f).ToList();
        if (freqs1.Count != freqs2.Count) return false;
        for (int i = 0; i < freqs1.Count; i++) {
          if (freqs1[i] != freqs2[i]) return false;
        }
        return true;
      }

      /// <summary>
      /// Add additional points to list
      /// </summary>
      /// <param name="originalFrequencies">Original frequencies</param>
      /// <param name="pointsToAdd">Points to add</param>
      /// <returns>List of original and added points</returns>
      public static List<double> AddFrequencies(IEnumerable<double> originalFrequencies, int pointsToAdd) {
        // Null input or fewer than two frequencies gives an empty list. The result is ascending,
        // unlike the descending sampling lists.
        if (originalFrequencies != null && originalFrequencies.Count() > 1) {
          List<double> originalFreqs = originalFrequencies.ToList();
          List<double> newFrequencies = new List<double>();
          //Note: Need to sort in ascending order
          originalFreqs.Sort();
          // The lowest frequency is added once; each neighbouring interval then contributes its
          // own points.
          newFrequencies.Add(originalFreqs[0]);
          //Add the intervals
          for (int i = 0; i < originalFreqs.Count - 1; i++) {
            Interval interval = new Interval(originalFreqs[i], false, originalFreqs[i + 1], true); //last frequency excluded
            newFrequencies.AddRange(interval.ValueList(pointsToAdd,true));
          }
          return newFrequencies;
        }
        else
          return new List<double>();
      }

      /// <summary>
      /// Indicates whether the frequency list is one of default values
      /// </summary>
      /// <param name="frequencyList">Frequency list selected</param>
      /// <returns>True or false</returns>
      public static bool IsPredefinedValuesList(List<ValueWithUnit> frequencyList) {
        // frequencyList must not be empty. It matches only when it equals the default-table slice
        // between its first and last values, in the same order.
        SweepSettings ss = new SweepSettings();
        ss.CreateSamplingPointsList(frequencyList[0].Value, frequencyList[frequencyList.Count - 1].Value);
        if (ss.samplingPoints.Count != frequencyList.Count) return false;
        for (int i = 0; i < frequencyList.Count; i++)
          if (ss.samplingPoints[i] != frequencyList[i]) return false;
        return true;
      }
      #endregion
      #region Private fields
      private List<ValueWithUnit> samplingPoints;
      /// <summary>
      /// The defaults are a 0.1 Hz switch, a 0.0001 Hz stop and a 1000 Hz start.
      /// </summary>
      private ValueWithUnit switchToPdc = new ValueWithUnit(0.1, "Hz");
      private ValueWithUnit stopFrequency = new ValueWithUnit(0.0001, "Hz");
      [OptionalField]
      private ValueWithUnit startFrequency = new ValueWithUnit(1000.0, "Hz");
      [OptionalField]
      private int depolarizationTime = 10;
      [OptionalField]
      private bool sameDepolarizationAsPolarizationTime;

      [OnDeserialized]
      void OnDeserialized(StreamingContext context) {
        // Fields marked OptionalField may be missing from a serialized stream. Field initializers
        // don't run during deserialization, so a missing start frequency is null here and is
        // replaced with 5 kHz. A missing depolarizationTime stays 0.
        if (startFrequency == null) startFrequency = MaximumFrequency.Clone() as ValueWithUnit;
      }

      private static List<ValueWithUnit> defaultSamplingPoints;
      #endregion

      #region ICloneable Members
      
      /// <summary>
      /// Each point is copied into a new ValueWithUnit, so the clone's list shares no point objects
      /// with this one.
      /// </summary>
      public object Clone() {
        SweepSettings newSettings = new SweepSettings();
        newSettings.samplingPoints.Clear();
        foreach (ValueWithUnit v in samplingPoints)
          newSettings.samplingPoints.Add(new ValueWithUnit(v.Value, v.Unit));
        newSettings.startFrequency = startFrequency.Clone() as ValueWithUnit;
        newSettings.stopFrequency = stopFrequency.Clone() as ValueWithUnit;
        newSettings.switchToPdc = (switchToPdc == null ? null : switchToPdc.Clone()) as ValueWithUnit;
        newSettings.depolarizationTime = depolarizationTime;
        newSettings.sameDepolarizationAsPolarizationTime = sameDepolarizationAsPolarizationTime;
        return newSettings;
      }

      #endregion
    }
}
