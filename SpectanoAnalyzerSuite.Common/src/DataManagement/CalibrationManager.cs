/*
 * Keeps a calibrated ("corrected") copy of each measurement's trace by subtracting stray
 * capacitance, derived from one or two completed air reference measurements, from raw FDS points,
 * while polarization and depolarization points are stored unchanged. Wiring to the traces,
 * measurements and general settings managers happens once the suites exist, and every known
 * measurement is then calibrated. Adding measurements, changing a sample thickness, completing an
 * air reference or toggling ActiveAirReference triggers a consistency check and a full
 * recalibration. New raw points of the measurement active in the traces manager are calibrated one
 * by one, and calibrationLock keeps those writes apart from batch runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

using SolbeLor.Tools.Common.Logging;
using SolbeLor.Tools.Common.Collections;
using SolbeLor.Tools.Common.DataManagement;
using SolbeLor.Spectano.Common;

using SpectanoAnalyzerSuite.Common.DataManagement.Traces;
using SpectanoAnalyzerSuite.Common.Extensions;
using SpectanoAnalyzerSuite.Common.Helper;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.Common.Values;
using SpectanoAnalyzerSuite.ResourceLibrary;
using SpectanoAnalyzerSuite.TestCells.Common;

#endregion

namespace SpectanoAnalyzerSuite.Common.DataManagement
  {
  /// <summary>
  /// The manager fields are null until InitializeDataManagerDependentComponents runs, so most
  /// members need initialization to have completed.
  /// </summary>
  public class CalibrationManager : DataManagerBase<GlobalDataManager>
    {
    #region Constructors

    /// <summary>
    /// Listening to its own PropertyChanged is what makes a change of ActiveAirReference
    /// recalibrate all measurements; Dispose removes this handler.
    /// </summary>
    public CalibrationManager()
      {
      PropertyChanged += CalibrationManager_PropertyChanged;
      }

    #endregion

    #region Properties

    /// <summary>
    /// For any test cell setting other than OtherTestSettingsId, the value is computed by
    /// MeasurementsManager from the first air reference measurement; otherwise the stored
    /// C0OtherReference1 is returned. Either way the air reference measurements must already be
    /// assigned.
    /// </summary>
    public double? FirstReferenceVacuumCapacitance
      {
      get
        {
        return generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId != CommonDefinitions.OtherTestSettingsId ? measurementsManager.CalculateVacuumCapacitance(airReferenceMeasurements.Measurements[0]) : airReferenceMeasurements.C0OtherReference1;
        }
      }

    /// <summary>
    /// The null-conditional chain yields false both before initialization and when there are no
    /// reference measurements.
    /// </summary>
    public bool HasAirReferenceSettings => airReferenceMeasurements?.Measurements?.Any() == true;

    /// <summary>
    /// Same rule as the first reference, using the second air reference measurement and
    /// C0OtherReference2.
    /// </summary>
    public double? SecondReferenceVacuumCapacitance
      {
      get
        {
        return generalSettingsManager.TestCellSettings.SelectedTestCellSettingsId != CommonDefinitions.OtherTestSettingsId ? measurementsManager.CalculateVacuumCapacitance(airReferenceMeasurements.Measurements[1]) : airReferenceMeasurements.C0OtherReference2;
        }
      }

    /// <summary>
    /// The getter reports false while no air reference data is assigned. The setter returns early
    /// on an unchanged value, so PropertyChanged, and with it a full recalibration, fires only on a
    /// real change.
    /// </summary>
    public bool ActiveAirReference
      {
      get
        {
        return airReferenceMeasurements != null && airReferenceMeasurements.ActiveAirReference;
        }
      set
        {
        if (ActiveAirReference == value)
          {
          return;
          }

        airReferenceMeasurements.ActiveAirReference = value;

        OnPropertyChanged(nameof(ActiveAirReference));
        }
      }

    #endregion

    #region Public methods

    /// <summary>
    /// When the measurement suite does not exist yet, wiring is deferred to the SuitesInitialized
    /// event; EndInitialization is still called right away, so initialization can end before the
    /// dependent managers are set.
    /// </summary>
    public override void Initialize(GlobalDataManagerBase globalDataManager)
      {
      base.Initialize(globalDataManager);

      if (GlobalDataManager.MeasurementSuite == null)
        {
        GlobalDataManager.SuitesInitialized += GlobalDataManager_SuitesInitialized;
        }
      else
        {
        InitializeDataManagerDependentComponents();
        }

      EndInitialization();
      }

    /// <summary>
    /// Covers the measurement collection only; air reference measurements are recalibrated only
    /// where they are part of that collection.
    /// </summary>
    public Task CalibrateMeasurementsAsync()
      {
      return CalibrateMeasurementsAsync(measurementsManager.Measurements.MeasurementCollection);
      }

    /// <summary>
    /// The input is enumerated once, reusing it when it already is an array. Trace results are
    /// prepared on the calling thread, the calibration loop runs on the thread pool under
    /// calibrationLock, and one results-available event is raised for all traces with the same
    /// FDS/PDC flags.
    /// </summary>
    public async Task CalibrateMeasurementsAsync(
      IEnumerable<Measurement> measurements,
      bool calibrateFdsValues = true,
      bool calibratePdcValues = true)
      {
      var measurementsArray = measurements as Measurement[] ?? measurements.ToArray();
      tracesManager.PrepareTraceResults(measurementsArray);
      var meas = measurementsArray.ToList();

      await Task.Run(() =>
      {
        lock (calibrationLock)
          {
          // Passing notify as false skips the per-measurement prepare and fire steps, so listeners
          // get a single event for the whole batch.
          meas.ForEach(m => CalibrateMeasurement(m, false, calibrateFdsValues, calibratePdcValues));
          }
      }).ConfigureAwait(false);

      // Because of ConfigureAwait(false) this notification may be raised on a thread pool thread
      // rather than the caller's context.
      tracesManager.FireTracesResultsAvailable(measurementsArray.Select(m => m.Trace).ToList(), calibrateFdsValues, calibratePdcValues);
      }

    /// <summary>
    /// The caller's list is cleared and refilled with the completed reference measurements, so it
    /// acts as an output; the return value is its count.
    /// </summary>
    public int GetNumberOfPerformedAirReferenceMeasurements(List<Measurement> referenceMeasurements)
      {
      referenceMeasurements.Clear();
      referenceMeasurements.AddRange(airReferenceMeasurements.Measurements.Where(m => m.IsCompleted == true));

      return referenceMeasurements.Count;
      }

    /// <summary>
    /// Heights are looked up by the Id of the current test cell type: the first reference maps to
    /// AirGapHeight1 and the second to AirGapHeight2. Null is returned when the measurement is
    /// neither reference or no height is stored for that type.
    /// </summary>
    public double? GetSampleThicknessOfAirReferenceMeasurement(Measurement airReferenceMeasurement)
      {
      var testCell = GlobalDataManager.File.GetFile<TestCellSettings>();
      var testCellType = GlobalDataManager.Get<TestCellsManager>(true).GetTestCellType(testCell.SelectedTestCellSettingsId).Id;

      if (airReferenceMeasurements.Measurements[0].Equals(airReferenceMeasurement))
        {
        return !airReferenceMeasurements.AirGapHeight1.ContainsKey(testCellType)
          ? (double?)null
          : airReferenceMeasurements.AirGapHeight1[testCellType];
        }

      if (airReferenceMeasurements.Measurements[1].Equals(airReferenceMeasurement))
        {
        return !airReferenceMeasurements.AirGapHeight2.ContainsKey(testCellType)
          ? (double?)null
          : airReferenceMeasurements.AirGapHeight2[testCellType];
        }

      return null;
      }

    /// <summary>
    /// An empty string means the air reference setup is usable; otherwise a ControlLabels message
    /// is returned, and callers react to a non-empty result by switching ActiveAirReference off.
    /// With one completed reference, cylindrical cells always pass, and other cells require every
    /// measurement's thickness to equal that reference's air gap height.
    /// </summary>
    public string CheckAirReferenceSettings()
      {
      var airRefMeasurements = new List<Measurement>();
      var numOfAirRefMeasurements = GetNumberOfPerformedAirReferenceMeasurements(airRefMeasurements);

      if (numOfAirRefMeasurements == 0)
        {
        return ControlLabels.NoAirGapReferenceAivalableInformation;
        }

      if (numOfAirRefMeasurements == 1)
        {
        var testCellManager = GlobalDataManager.Get<TestCellsManager>(true);
        var testCell = GlobalDataManager.File.GetFile<TestCellSettings>();
        var cell = testCellManager.GetTestCell(testCell.SelectedTestCellSettingsId);
        if (testCellManager.IsCylindricalType(cell.Settings.Id))
          {
          return string.Empty;
          }

        var airReferenceSampleThickness = GetSampleThicknessOfAirReferenceMeasurement(airRefMeasurements[0]);

        if (!AreAllMeasurementThicknessesEqualTo(airReferenceSampleThickness))
          {
          return ControlLabels.UnequalAirGapHeightInformation;
          }
        }

      // Both selected heights must be set and differ: for example 1.0 and 2.0 yields an empty
      // string, while 1.0 and 1.0 yields the "must not be equal" message.
      if (numOfAirRefMeasurements == 2)
        {
        if (airReferenceMeasurements?.SelectedAirGapHeight1 != null &&
            airReferenceMeasurements?.SelectedAirGapHeight2 != null)
          {
          return !airReferenceMeasurements.SelectedAirGapHeight1.Equals(airReferenceMeasurements.SelectedAirGapHeight2)
            ? string.Empty
            : ControlLabels.AirGapHightMustNotBeEqualInformation;
          }

        return ControlLabels.BothAirRefMeasurementsPerformedButNotAllHeightsDefined;
        }

      return string.Empty;
      }

    /// <summary>
    /// Indexing positions 0 and 1 assumes the air reference list holds at least two measurements.
    /// </summary>
    public bool IsAirReferenceMeasurement(Measurement measurement)
      {
      return airReferenceMeasurements.Measurements[0].Equals(measurement) ||
             airReferenceMeasurements.Measurements[1].Equals(measurement);
      }

    #endregion

    #region Protected methods

    /// <summary>
    /// Removes every handler added in the constructor and during initialization, including the
    /// per-measurement settings handlers, and disposes the live point subscriptions before the base
    /// class cleans up.
    /// </summary>
    protected override void Dispose(bool disposing)
      {
      if (disposing)
        {
        PropertyChanged -= CalibrationManager_PropertyChanged;

        GlobalDataManager.SuitesInitialized -= GlobalDataManager_SuitesInitialized;

        tracesManager.PropertyChanged -= TracesManager_PropertyChanged;
        measurementsManager.Measurements.MeasurementCollection.CollectionChanged -=
          MeasurementCollection_CollectionChanged;

        airReferenceMeasurements.Measurements[0].CompletionChanged -=
          AirReferenceMeasurements_CompletionChanged;
        airReferenceMeasurements.Measurements[1].CompletionChanged -=
          AirReferenceMeasurements_CompletionChanged;

        measurementsManager.Measurements.MeasurementCollection.ToList()
          .ForEach(m => m.Settings.PropertyChanged -= MeasurementSettings_PropertyChanged);

        valueChangedSubscribers.DisposeEntries();
        }

      base.Dispose(disposing);
      }

    #endregion

    #region Private methods

    /// <summary>
    /// Depolarization points get no correction: the raw result is stored in the corrected series
    /// under its time, replacing any entry with that key.
    /// </summary>
    private static void CalibrateDepolarizationValue(
      Measurement measurement,
      PdcMeasurementResult rawData,
      double time)
      {
      measurement.Trace.CorrectedValues.DepolarizationValues.AddOrReplace(time, rawData);
      }

    /// <summary>
    /// Polarization points are handled the same way as depolarization points: stored raw under
    /// their time key.
    /// </summary>
    private static void CalibratePolarizationValue(
      Measurement measurement,
      PdcMeasurementResult rawData,
      double time)
      {
      measurement.Trace.CorrectedValues.PolarizationValues.AddOrReplace(time, rawData);
      }

    /// <summary>
    /// At the same frequency, the reference's first capacitance minus the vacuum capacitance gives
    /// the stray part air1, and its second capacitance is used in full. Example: reference 10 with
    /// vacuum 8 gives air1 = 2, so a measured 50 becomes 48; for the second component, reference
    /// 0.1 and measured 0.5 give 0.4. The reference must hold a point at this frequency.
    /// </summary>
    private static void PerformSingleReferenceFdsCalibration(
      Measurement refMeasurement,
      double? refVacuumCapacitance,
      Measurement measurement,
      FdsMeasurementResult rawData)
      {
      Log.Write(() => $"{nameof(PerformSingleReferenceFdsCalibration)} @ {rawData.Result.Frequency}Hz ...");

      var frequency = rawData.Result.Frequency;

      var airRef = refMeasurement.Trace.RawValues.FdsValues[frequency].Result;
      var air1 = airRef.Capacitance1 - refVacuumCapacitance;
      double? air2 = airRef.Capacitance2;

      var data1 = rawData.Result.Capacitance1 - air1;
      var data2 = rawData.Result.Capacitance2 - air2;

      // A null vacuum capacitance makes air1, and therefore data1, null; in that case the raw
      // point is kept uncorrected.
      if (data1 != null)
        {
        var calibratedValue = new FdsValue(
          frequency,
          data1.Value,
          data2.Value,
          rawData.Result.VacuumCapacitance);
        // The corrected point keeps the vacuum capacitance of the measured point.
        var correctedData = new FdsMeasurementResult(null, calibratedValue);

        measurement.Trace.CorrectedValues.FdsValues.AddOrReplace(frequency, correctedData);
        }
      else
        {
        measurement.Trace.CorrectedValues.FdsValues.AddOrReplace(frequency, rawData);
        }
      }

    /// <summary>
    /// Returns null when the dictionary is null, the id is missing or no value is stored.
    /// </summary>
    private static double? GetThickness(IDictionary<Guid, double?> referenceThickness, Guid id)
      {
      return referenceThickness != null && referenceThickness.ContainsKey(id)
        ? (referenceThickness[id].HasValue ? referenceThickness[id] : null)
        : null;
      }

    /// <summary>
    /// All is true for an empty collection. Any measurement without sample thickness settings makes
    /// the result false.
    /// </summary>
    private bool AreAllMeasurementThicknessesEqualTo(double? airReferenceSampleThickness)
      {
      return measurementsManager.Measurements.MeasurementCollection.All(
        m => m.Settings?.SampleThickness != null &&
             m.Settings != null &&
             m.Settings.SampleThickness.SampleThickness.EqualsTo(
               airReferenceSampleThickness));
      }

    /// <summary>
    /// Air reference measurements get their raw values assigned as corrected values. For other
    /// measurements, FDS points are processed in descending frequency order and PDC points are
    /// copied; ToList snapshots each raw series before iterating.
    /// </summary>
    private void CalibrateMeasurement(Measurement measurement, bool notify, bool calibrateFdsValues = true, bool calibratePdcValues = true)
      {
      if (notify)
        {
        tracesManager.PrepareTraceResults(new List<Measurement> { measurement });
        }

      if (!IsAirReferenceMeasurement(measurement))
        {
        if (calibrateFdsValues)
          {
          measurement.Trace.RawValues.FdsValues.OrderByDescending(kv => kv.Key).ToList()
            .ForEach(fds => CalibrateFdsValue(measurement, fds.Value, fds.Key));
          }

        if (calibratePdcValues)
          {
          measurement.Trace.RawValues.DepolarizationValues.ToList().ForEach(pdc => CalibrateDepolarizationValue(measurement, pdc.Value, pdc.Key));
          measurement.Trace.RawValues.PolarizationValues.ToList().ForEach(pdc => CalibratePolarizationValue(measurement, pdc.Value, pdc.Key));
          }
        }
      else
        {
        measurement.Trace.CorrectedValues = measurement.Trace.RawValues;
        }

      if (notify)
        {
        tracesManager.FireTracesResultsAvailable(new List<Trace> { measurement.Trace }, calibrateFdsValues, calibratePdcValues);
        }
      }

    /// <summary>
    /// This is the deferred path taken when Initialize ran before the suites existed.
    /// </summary>
    private void GlobalDataManager_SuitesInitialized(object sender, EventArgs args)
      {
      InitializeDataManagerDependentComponents();
      }

    /// <summary>
    /// Indexing AirGapHeight1 and AirGapHeight2 by the type Id throws on a missing key;
    /// CalibrateFdsValue calls this method only after CheckForBothAirReferenceMeasurements has
    /// found both heights.
    /// </summary>
    private void PerformMultiReferenceFdsCalibration(Measurement measurement, FdsMeasurementResult rawData)
      {
      var frequency = rawData.Result.Frequency;
      Log.Write(() => $"{nameof(PerformMultiReferenceFdsCalibration)} @ {frequency}Hz ...");

      var sampleThickness = measurement.Settings.SampleThickness;

      var testCell = GlobalDataManager.File.GetFile<TestCellSettings>();
      var testCellType = GlobalDataManager.Get<TestCellsManager>(true).GetTestCellType(testCell.SelectedTestCellSettingsId).Id;

      // When IsEqual reports a match with the reference heights, or when any value below is
      // missing, the raw point is stored unchanged.
      if (!sampleThickness.IsEqual(airReferenceMeasurements.AirGapHeight1[testCellType], airReferenceMeasurements.AirGapHeight2[testCellType]))
      {
        var airData1 = airReferenceMeasurements.Measurements[0].Trace.RawValues.FdsValues[frequency];
        var t1Ref1 = airReferenceMeasurements.AirGapHeight1;
        var air1A = airData1.Result.Capacitance1 - FirstReferenceVacuumCapacitance;
        double? air1B = airData1.Result.Capacitance2;

        var airData2 = airReferenceMeasurements.Measurements[1].Trace.RawValues.FdsValues[frequency];
        var t1Ref2 = airReferenceMeasurements.AirGapHeight2;
        var air2A = airData2.Result.Capacitance1 - SecondReferenceVacuumCapacitance;
        double? air2B = airData2.Result.Capacitance2;

        var t1 = measurement.Settings.SampleThickness.SampleThickness;
        var t2Ref1 = GetThickness(t1Ref1, testCellType);
        var t2Ref2 = GetThickness(t1Ref2, testCellType);

        if (air1A != null && air2A != null && t2Ref1 != null && t2Ref2 != null &&
            t1 != null)
        {
          // Each stray component is interpolated between the two references, according to where
          // the sample thickness lies relative to the two air gap heights, and then subtracted
          // from the measured point.
          var interpolatedAir1 = t1.Value.Interpolate(t2Ref1.Value, t2Ref2.Value, air1A.Value, air2A.Value);
          var interpolatedAir2 = t1.Value.Interpolate(t2Ref1.Value, t2Ref2.Value, air1B.Value, air2B.Value);

          var data1 = rawData.Result.Capacitance1 - interpolatedAir1;
          var data2 = rawData.Result.Capacitance2 - interpolatedAir2;

          var calibratedValue = new FdsValue(
            frequency,
            data1,
            data2,
            rawData.Result.VacuumCapacitance);
          var correctedData = new FdsMeasurementResult(null, calibratedValue);

          measurement.Trace.CorrectedValues.FdsValues.AddOrReplace(frequency, correctedData);

          return;
        }
      }

      measurement.Trace.CorrectedValues.FdsValues.AddOrReplace(frequency, rawData);
      }

    /// <summary>
    /// Picks the correction in priority order: pass the point through for references, interpolate
    /// between two usable references, subtract the most recent single reference, or store the raw
    /// point. Batch runs and live point handlers both call this method while holding
    /// calibrationLock.
    /// </summary>
    private void CalibrateFdsValue(Measurement measurement, FdsMeasurementResult rawData, double frequency)
      {
      if (IsAirReferenceMeasurement(measurement))
        {
        // Simply pass through air reference data points.
        measurement.Trace.CorrectedValues.FdsValues.AddOrReplace(frequency, rawData);
        }
      else if (CheckForBothAirReferenceMeasurements(measurement))
        {
        PerformMultiReferenceFdsCalibration(measurement, rawData);
        }
      else if (CheckForOneAirReferenceMeasurement(out var referenceMeasurement, out var referenceVacuumCapacitance))
        {
        PerformSingleReferenceFdsCalibration(referenceMeasurement, referenceVacuumCapacitance, measurement, rawData);
        }
      else
        {
        measurement.Trace.CorrectedValues.FdsValues.AddOrReplace(frequency, rawData);
        }
      }

      /// <summary>
      /// The managers are fetched before anything is calibrated, because CalibrateMeasurement and
      /// the vacuum capacitance getters depend on them. Ordinary measurements are calibrated with
      /// notifications first and the air references afterwards; live listeners are attached only
      /// when the traces manager already has an active measurement.
      /// </summary>
      private void InitializeDataManagerDependentComponents()
        {
        tracesManager = GlobalDataManager.Get<TracesManager>(true);
        tracesManager.PropertyChanged += TracesManager_PropertyChanged;

        measurementsManager = GlobalDataManager.Get<MeasurementsManager>(true);
        measurementsManager.Measurements.MeasurementCollection.CollectionChanged +=
          MeasurementCollection_CollectionChanged;
        generalSettingsManager = GlobalDataManager.Get<GeneralSettingsManager>(true);
        airReferenceMeasurements = measurementsManager.AirReferenceMeasurements;
        airReferenceMeasurements.Measurements[0].CompletionChanged += AirReferenceMeasurements_CompletionChanged;
        airReferenceMeasurements.Measurements[1].CompletionChanged += AirReferenceMeasurements_CompletionChanged;

        measurementsManager.Measurements.MeasurementCollection.ToList().ForEach(
          m =>
          {
          m.Settings.PropertyChanged += MeasurementSettings_PropertyChanged;

          CalibrateMeasurement(m, true);
          });

        measurementsManager.AirReferenceMeasurements.Measurements.ToList().ForEach
          (m => CalibrateMeasurement(m, true));

        if (tracesManager.Measurement != null)
          {
          SubscribeListeners();
          }
      }

    /// <summary>
    /// Only a sample thickness change that makes CheckAirReferenceSettings fail turns off the air
    /// reference; that change recalibrates everything through the manager's own PropertyChanged
    /// handler.
    /// </summary>
    private void MeasurementSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      if (e.PropertyName == nameof(Settings.MeasurementSettings.SampleThickness)
          && !string.IsNullOrEmpty(CheckAirReferenceSettings()))
        {
        ActiveAirReference = false;
        }
      }

    /// <summary>
    /// Only Add and Remove are handled: added measurements get the settings handler and a
    /// consistency check, and removed ones lose the handler.
    /// </summary>
    private void MeasurementCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
      if (e.Action == NotifyCollectionChangedAction.Add)
        {
        e.NewItems.OfType<Measurement>()
          .ToList()
          .ForEach(m => m.Settings.PropertyChanged += MeasurementSettings_PropertyChanged);

        if (!string.IsNullOrEmpty(CheckAirReferenceSettings()))
          {
          ActiveAirReference = false;
          }
        }
      else if (e.Action == NotifyCollectionChangedAction.Remove)
        {
        e.OldItems.OfType<Measurement>()
          .ToList()
          .ForEach(m => m.Settings.PropertyChanged -= MeasurementSettings_PropertyChanged);
        }
      }

    /// <summary>
    /// Switching the active measurement moves the live point subscriptions to the new measurement's
    /// raw series.
    /// </summary>
    private void TracesManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      if (e.PropertyName == nameof(tracesManager.Measurement))
        {
        SubscribeListeners();
        }
      }

    /// <summary>
    /// Old subscriptions are disposed first, so only one measurement feeds live points. Six
    /// subscriptions follow, for added and replaced points of the FDS, depolarization and
    /// polarization series, and their tokens are kept for later disposal.
    /// </summary>
    private void SubscribeListeners()
      {
      valueChangedSubscribers.DisposeEntries();

      if (tracesManager.Measurement == null)
        {
        return;
        }

      tracesManager.Measurement.Trace.RawValues.FdsValues.ValueAdded.Subscribe(AddOrReplaceFdsPointsToCalibratedValues, valueChangedSubscribers);
      tracesManager.Measurement.Trace.RawValues.FdsValues.ValueReplaced.Subscribe(AddOrReplaceFdsPointsToCalibratedValues, valueChangedSubscribers);
      tracesManager.Measurement.Trace.RawValues.DepolarizationValues.ValueAdded.Subscribe(AddOrReplaceDepolarizationPointsToCalibratedValues, valueChangedSubscribers);
      tracesManager.Measurement.Trace.RawValues.DepolarizationValues.ValueReplaced.Subscribe(AddOrReplaceDepolarizationPointsToCalibratedValues, valueChangedSubscribers);
      tracesManager.Measurement.Trace.RawValues.PolarizationValues.ValueAdded.Subscribe(AddOrReplacePolarizationPointsToCalibratedValues, valueChangedSubscribers);
      tracesManager.Measurement.Trace.RawValues.PolarizationValues.ValueReplaced.Subscribe(AddOrReplacePolarizationPointsToCalibratedValues, valueChangedSubscribers);
    }

    /// <summary>
    /// Completing or resetting a reference first re-checks consistency. A resulting deactivation
    /// starts a recalibration of its own, so two runs can follow, and calibrationLock makes them
    /// run one after the other.
    /// </summary>
    private async void AirReferenceMeasurements_CompletionChanged(object sender, EventArgs<bool?> e)
      {
      if (!string.IsNullOrEmpty(CheckAirReferenceSettings()))
        {
        ActiveAirReference = false;
        }

      await CalibrateMeasurementsAsync().ConfigureAwait(false);
      }

    /// <summary>
    /// Called for each added or replaced raw polarization point; it is ignored when the point is
    /// null or no measurement is active.
    /// </summary>
    private void AddOrReplacePolarizationPointsToCalibratedValues(PdcMeasurementResult point)
      {
      var activeMeasurement = tracesManager.Measurement;

      if (point == null || activeMeasurement == null)
        {
        return;
        }

      lock (calibrationLock)
        {
        CalibratePolarizationValue(activeMeasurement, point, point.Result.Time);
        }
      }

    /// <summary>
    /// Same as the polarization handler, writing to the corrected depolarization series.
    /// </summary>
    private void AddOrReplaceDepolarizationPointsToCalibratedValues(PdcMeasurementResult point)
      {
      var activeMeasurement = tracesManager.Measurement;

      if (point == null || activeMeasurement == null)
        {
        return;
        }

      lock (calibrationLock)
        {
        CalibrateDepolarizationValue(activeMeasurement, point, point.Result.Time);
        }
      }

    /// <summary>
    /// Uses the full FDS dispatch, so each live point reflects the reference state at the moment it
    /// arrives.
    /// </summary>
    private void AddOrReplaceFdsPointsToCalibratedValues(FdsMeasurementResult point)
      {
      var activeMeasurement = tracesManager.Measurement;

      if (point == null || activeMeasurement == null)
        {
        return;
        }

      lock (calibrationLock)
        {
        CalibrateFdsValue(activeMeasurement, point, point.Result.Frequency);
        }
      }

    /// <summary>
    /// True only when both heights are defined for the current cell type, IsEqual reports no match
    /// with the measurement thickness, exactly two references are completed and ActiveAirReference
    /// is on. Example: heights 1 and 3 with thickness 2, both references complete and the flag set,
    /// gives true.
    /// </summary>
    private bool CheckForBothAirReferenceMeasurements(Measurement measurement)
      {
      var testCell = GlobalDataManager.File.GetFile<TestCellSettings>();
      var testCellType = GlobalDataManager.Get<TestCellsManager>(true).GetTestCellType(testCell.SelectedTestCellSettingsId);

      double? explicitThickness1 = null;
      double? explicitThickness2 = null;

      if (airReferenceMeasurements.AirGapHeight1.ContainsKey(testCellType.Id))
      {
        explicitThickness1 = airReferenceMeasurements.AirGapHeight1[testCellType.Id];
      }

      if (airReferenceMeasurements.AirGapHeight2.ContainsKey(testCellType.Id))
      {
        explicitThickness2 = airReferenceMeasurements.AirGapHeight2[testCellType.Id];
      }

      if (explicitThickness1 == null || explicitThickness2 == null)
      {
        return false;
      }

      if (measurement.Settings.SampleThickness.IsEqual(explicitThickness1, explicitThickness2))
      {
        return false;
      }

      return airReferenceMeasurements.Measurements.Count(m => m.IsCompleted == true) == 2 && ActiveAirReference;
      }

    /// <summary>
    /// Picks the completed reference that started last. Example: when both are complete and the
    /// second started later, the second is returned with SecondReferenceVacuumCapacitance. False is
    /// returned when the feature is off or no reference is complete.
    /// </summary>
    private bool CheckForOneAirReferenceMeasurement(out Measurement referenceMeasurement, out double? referenceVacuumCapacitance)
      {
      referenceMeasurement = null;
      referenceVacuumCapacitance = null;

      if (!ActiveAirReference)
        {
        return false;
        }

      var lastReferenceMeasurement = airReferenceMeasurements.Measurements
        .OrderBy(m => m.MeasurementStarted)
        .LastOrDefault(m => m.IsCompleted == true);

      if (lastReferenceMeasurement == null)
        {
        return false;
        }

      if (lastReferenceMeasurement == airReferenceMeasurements.Measurements[0])
        {
        referenceMeasurement = airReferenceMeasurements.Measurements[0];
        referenceVacuumCapacitance = FirstReferenceVacuumCapacitance;

        return true;
        }

      if (lastReferenceMeasurement == airReferenceMeasurements.Measurements[1])
        {
        referenceMeasurement = airReferenceMeasurements.Measurements[1];
        referenceVacuumCapacitance = SecondReferenceVacuumCapacitance;

        return true;
        }

      return false;
      }

    /// <summary>
    /// Every change of ActiveAirReference, either way, recalibrates the whole measurement
    /// collection.
    /// </summary>
    private async void CalibrationManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
      if (e.PropertyName == nameof(ActiveAirReference))
        {
        await CalibrateMeasurementsAsync().ConfigureAwait(false);
        }
      }

    #endregion

    #region Private members

    private MeasurementsManager measurementsManager;
    private GeneralSettingsManager generalSettingsManager;
    private TracesManager tracesManager;

    /// <summary>
    /// Taken from MeasurementsManager; the code indexes its Measurements at 0 and 1 throughout.
    /// </summary>
    private AirReferenceMeasurements airReferenceMeasurements;

    /// <summary>
    /// Holds the live point subscription tokens, disposed on each resubscription and in Dispose.
    /// </summary>
    private readonly List<IDisposable> valueChangedSubscribers = new List<IDisposable>();

    /// <summary>
    /// Keeps batch calibration on the thread pool and live point handlers from writing the same
    /// corrected series at the same time.
    /// </summary>
    private readonly object calibrationLock = new object();

    #endregion
    }
  }
