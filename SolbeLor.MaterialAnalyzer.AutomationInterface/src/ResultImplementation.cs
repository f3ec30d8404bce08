/*
 * Collects the results of one measurement: frequency domain (FDS) values are kept in a
 * ResultValueHolder sorted by frequency, and polarization and depolarization current points are
 * kept in dictionaries keyed by time. AddFds and AddPdc fill these stores from a Measurement.
 * RecalculateCorrectionResults clears everything. When the test cell and the executed air
 * references allow it, it then refills the FDS store with corrected copies of the FDS results held
 * by measurementImplementation.ResultsImplementation. The array properties expose the stored
 * values as new arrays, with resistance and specific resistance derived from the polarization
 * currents. listLockFds guards FDS updates and listLockPdc guards the PDC dictionaries.
 */
using SolbeLor.MaterialAnalyzer.AutomationInterface.DataTypes;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Extensions;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Interfaces.MeasurementModes.Sweep.FrequencySweep;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Spectano.Common;
using SolbeLor.MaterialAnalyzer.AutomationInterface.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MeasurementMode = SolbeLor.MaterialAnalyzer.AutomationInterface.Enumerations.MeasurementMode;

namespace SolbeLor.MaterialAnalyzer.AutomationInterface
{
    internal class ResultImplementation : Results
    {
        /// <summary>
        /// May be null, in which case IsCalibrationAllowed is false, so CalculateAirReference,
        /// which uses it without a null check, is never reached.
        /// </summary>
        private readonly ReferenceMeasurementsImplementation airReference;
        private readonly MeasurementImplementation measurementImplementation;
        private readonly ResultValueHolder resultValueHolder;
        private readonly object listLockFds = new object();
        /// <summary>
        /// Keyed by each point's Time, so a repeated time replaces the earlier point instead of
        /// adding a second one.
        /// </summary>
        public Dictionary<double, BasePdcResult> PolarizationResults { get; }
        public Dictionary<double, BasePdcResult> DepolarizationResults { get; }
        private readonly object listLockPdc = new object();

        public Dictionary<double, BaseFdsResult> FdsResults
        {
            // Builds a new dictionary from the holder on every read, so callers can change it
            // without touching the stored values, but each read costs a full copy.
            get => resultValueHolder.FdsResultValues.ToDictionary(kv => kv.Key, kv => kv.Value);
        }

        public ResultImplementation(MeasurementImplementation measurementImplementation, ReferenceMeasurementsImplementation airReference)
        {
            resultValueHolder = new ResultValueHolder();
            PolarizationResults = new Dictionary<double, BasePdcResult>();
            DepolarizationResults = new Dictionary<double, BasePdcResult>();
            this.airReference = airReference;
            this.measurementImplementation = measurementImplementation;
        }


        /// <summary>
        /// Clears the FDS store and both PDC stores, then refills only the FDS store with corrected
        /// values if calibration is allowed; PDC points stay empty until AddPdc runs again.
        /// </summary>
        public void RecalculateCorrectionResults()
        {
            lock (listLockFds)
            {
                ClearResults();
                if (IsCalibrationAllowed)
                    UpdateCalibratedValues();
            }
        }

        public int Count(ResultType resultType)
        {
            switch (resultType)
            {
                // Counts the holder's frequency keys, one per stored FDS result; any result type
                // not listed yields 0.
                case ResultType.Fds: return resultValueHolder.Frequency.Length;
                case ResultType.Polarization: return PolarizationResults.Count;
                case ResultType.Depolarization: return DepolarizationResults.Count;
            }
            return 0;
        }

        /// <summary>
        /// Also called by RecalculateCorrectionResults, so a recalculation discards PDC points as
        /// well as FDS values.
        /// </summary>
        public void ClearResults()
        {
            resultValueHolder.FdsResultValues.Clear();
            PolarizationResults.Clear();
            DepolarizationResults.Clear();
        }

        public void AddFds(Measurement measurement, double vacuumCapacitance)
        {
            lock (listLockFds)
            {
                // Measured values come first and calculated values are appended, so when both
                // share a frequency the calculated one is added last and replaces the measured one
                // in the holder.
                var values = measurement.CurveData.MeasuredValues.ToList();
                values.AddRange(measurement.CurveData.CalculatedValues);
                // Earlier FDS values are dropped, so each call replaces the whole FDS set instead
                // of merging into it.
                resultValueHolder.ClearResults();
                // Keeps values whose frequency lies in the inclusive range of the sweep's sampling
                // points; e.g. points 1, 10 and 1000 keep any value from 1 to 1000, even
                // frequencies not in the list. An empty sampling point list makes Max throw
                // InvalidOperationException as soon as a value is tested.
                foreach (var value in values.Where(d => d.Frequency <= measurement.MeasurementSetup.SweepSettings.SamplingPointsList.Max() && d.Frequency >= measurement.MeasurementSetup.SweepSettings.SamplingPointsList.Min()))
                {
                    resultValueHolder.AddResult(value.ToBaseFdsResult(vacuumCapacitance));
                }
            }
        }

        /// <summary>
        /// Unlike AddFds, nothing is cleared first: points are merged into the dictionary chosen by
        /// isDepolarized, and a repeated time overwrites the older point.
        /// </summary>
        public void AddPdc(Measurement measurement, bool isDepolarized)
        {
            lock (listLockPdc)
            {
                var list = isDepolarized ? measurement.DepolData : measurement.PolData;

                foreach (var r in list)
                {
                    var baseResult = new BasePdcResult { Time = r.Time, Current = r.Current, IsDepolarization = isDepolarized };

                    if (!isDepolarized)
                    {
                        if (!PolarizationResults.ContainsKey(r.Time))
                            PolarizationResults.Add(r.Time, baseResult);
                        else
                            PolarizationResults[r.Time] = baseResult;
                    }
                    else
                    {
                        if (!DepolarizationResults.ContainsKey(r.Time))
                            DepolarizationResults.Add(r.Time, baseResult);
                        else
                            DepolarizationResults[r.Time] = baseResult;
                    }
                }
            }
        }


        /// <summary>
        /// FDS arrays come from the holder in ascending frequency order, so the same index refers
        /// to the same frequency in every FDS array.
        /// </summary>
        public double[] FrequencyPoints => resultValueHolder.Frequency;

        public Complex[] ComplexCapacitance => resultValueHolder.ComplexCapacitance;

        public double[] Omega => resultValueHolder.Omega;

        public double[] TangentDelta => resultValueHolder.TangentDelta;

        public Complex[] Impedance => resultValueHolder.Impedance;

        public Complex[] Admittance => resultValueHolder.Admittance;

        public Complex[] EpsilonRelative => resultValueHolder.EpsilonRelative;

        public double[] PowerFactor => resultValueHolder.PowerFactor;

        public double[] SerialResistance => resultValueHolder.SerialResistance;

        public double[] SerialCapacitance => resultValueHolder.SerialCapacitance;

        public double[] ParallelResistance => resultValueHolder.ParallelResistance;

        public double[] ParallelCapacitance => resultValueHolder.ParallelCapacitance;

        /// <summary>
        /// PDC arrays are rebuilt on each read and sorted by time; polarization and depolarization
        /// arrays can differ in length.
        /// </summary>
        public double[] PolarizationCurrent => GetPolarizationCurrent();

        public double[] DepolarizationCurrent => GetDepolarizationCurrent();

        public double[] PolarizationTime => GetPolarizationTime();

        public double[] DepolarizationTime => GetDepolarizationTime();

        public double[] Resistance => GetResistance();

        public double[] Conductivity => GetResistance(true);

        public double[] SpecificResistance => GetSpecificResistance();

        public double[] SpecificConductivity => GetSpecificResistance(true);

        /// <summary>
        /// With two mandatory references, calibration needs both references executed or executing
        /// and a disk test cell. Otherwise it needs one or both references executed or executing
        /// and a disk or cylindrical cell. A null airReference yields false. A TestCell that is not
        /// a TestCellImplementation makes the cast throw.
        /// </summary>
        internal bool IsCalibrationAllowed
        {
            get
            {
                var testCell = (TestCellImplementation)measurementImplementation.TestCell;
                if (measurementImplementation.TwoReferenceMeasurementsAreMandatory)
                {
                    if ((this.airReference?.AreBothExecutedOrExecuting ?? false) && testCell.IsDiskTestCell)
                        return true;
                }
                else if ((this.airReference?.IsSingleExecutedOrExecuting ?? false) || (this.airReference?.AreBothExecutedOrExecuting ?? false))
                {
                    if (testCell.IsDiskTestCell || testCell.IsCylindricalTestCell)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Without calibration there is nothing to correct, so the result counts as complete.
        /// Otherwise every source FDS result must have produced a corrected value; e.g. 20 source
        /// frequencies but 18 stored means two were skipped for lack of reference data.
        /// </summary>
        internal bool IsFullyCalibrated()
        {
            if (IsCalibrationAllowed == false)
                return true;

            return measurementImplementation.ResultsImplementation.FdsResults.Count == resultValueHolder.FdsResultValues.Count;
        }

        private double[] GetDepolarizationTime()
        {
            lock (listLockPdc)
            {
                return DepolarizationResults.OrderBy(r => r.Key).Select(r => r.Value.Time).ToArray();
            }
        }

        /// <summary>
        /// Divides the PDC output voltage by each polarization current in time order; e.g. 100 and
        /// 1e-9 give 1e11, and inverted gives 1e-11. A zero current yields infinity, since double
        /// division does not throw.
        /// </summary>
        private double[] GetResistance(bool inverted = false)
        {
            lock (listLockPdc)
            {
                var resistances = new List<double>();
                PolarizationResults.OrderBy(r => r.Key).Select(r => r.Value.Current).ToList().ForEach(c =>
                {
                    var result = this.measurementImplementation.MeasurementSettings.PdcOutputVoltage / c;
                    resistances.Add(inverted ? 1 / result : result);
                });
                return resistances.ToArray();
            }
        }

        private double[] GetSpecificResistance(bool inverted = false)
        {
            // Only disk test cells in Combined or PDC mode are supported; otherwise
            // NotSupportedException names the requested property together with the cell type or
            // the mode.
            if (!((TestCellImplementation)measurementImplementation.TestCell).IsDiskTestCell)
                throw new NotSupportedException(string.Format(Resources.ResultNotSupported, inverted ? nameof(this.SpecificConductivity) : nameof(this.SpecificResistance), measurementImplementation.TestCell.TestCellType));

            if (!measurementImplementation.MeasurementFrequencySweepSettings.MeasurementMode.IsOneOf(MeasurementMode.Combined, MeasurementMode.PDC))
                throw new NotSupportedException(string.Format(Resources.ResultNotSupported, inverted ? nameof(this.SpecificConductivity) : nameof(this.SpecificResistance), measurementImplementation.MeasurementFrequencySweepSettings.MeasurementMode));

            lock (listLockPdc)
            {
                var specResistances = new List<double>();
                // Reading Resistance takes listLockPdc again on the same thread, which is allowed
                // because the lock is reentrant; the per-point values are inverted here, not the
                // Resistance values.
                this.Resistance.ToList().ForEach(r =>
                {
                    var sampleThickness = measurementImplementation.TestCellSample.SampleThickness;
                    var mainElectrodeArea = ((TestCellImplementation)measurementImplementation.TestCell).CalculateDiskCellArea();

                    // Scales resistance by electrode area over thickness; e.g. 1e11 with area
                    // 0.002 and thickness 0.001 gives 2e11, and inverted gives 5e-12.
                    var result = r * mainElectrodeArea / sampleThickness;
                    specResistances.Add(inverted ? 1 / result : result);
                });
                return specResistances.ToArray();
            }
        }

        private double[] GetPolarizationTime()
        {
            lock (listLockPdc)
            {
                return PolarizationResults.OrderBy(r => r.Key).Select(r => r.Value.Time).ToArray();
            }
        }

        private double[] GetDepolarizationCurrent()
        {
            lock (listLockPdc)
            {
                return DepolarizationResults.OrderBy(r => r.Key).Select(r => r.Value.Current).ToArray();
            }
        }

        private double[] GetPolarizationCurrent()
        {
            lock (listLockPdc)
            {
                return PolarizationResults.OrderBy(r => r.Key).Select(r => r.Value.Current).ToArray();
            }
        }

        /// <summary>
        /// Returns null when the needed reference has no FDS result at this frequency, which makes
        /// UpdateCalibratedValues skip the point.
        /// </summary>
        private BaseFdsResult CalculateAirReference(BaseFdsResult result)
        {
            (double? c, double? tand) calibrationResult;
            if (airReference.IsSingleExecutedOrExecuting)
            {
                // Uses the first reference if it is executed or executing, otherwise the second.
                var selectedAirReference = airReference.IsFirstExecutedOrExecuting ? airReference.ReferenceMeasurement1 : airReference.ReferenceMeasurement2;
                if (!selectedAirReference.Results.FdsResults.ContainsKey(result.Frequency))
                    return null;

                calibrationResult = CalibrationCalculations.PerformSingleReferenceFdsCalibration(new SingleReferenceFdsCalibration(selectedAirReference as ReferenceMeasurementImplementation, result));

            }
            else
            {
                // With both references, the point is skipped only when neither of them has this
                // frequency.
                if (!airReference.ReferenceMeasurement1.Results.FdsResults.ContainsKey(result.Frequency) && !airReference.ReferenceMeasurement2.Results.FdsResults.ContainsKey(result.Frequency))
                    return null;

                calibrationResult = CalibrationCalculations.PerformMultiReferenceFdsCalibration(new MultiReferenceFdsCalibration(measurementImplementation, airReference, result));
            }

            // If the calibration returns no capacitance or no tangent delta, the point is kept as
            // an uncorrected copy built from the original complex capacitance.
            var correctedResult = new BaseFdsResult(result.Frequency, result.ComplexCapacitance.Real, result.ComplexCapacitance.Imaginary, result.VacuumCapacitance);
            if (calibrationResult.c.HasValue && calibrationResult.tand.HasValue)
                correctedResult = new BaseFdsResult(result.Frequency, calibrationResult.c.Value, calibrationResult.tand.Value, result.VacuumCapacitance);
            return correctedResult;
        }

        private void UpdateCalibratedValues()
        {
            // Reads from the measurement's ResultsImplementation, not from this instance's cleared
            // store, and ToList takes a snapshot before iterating. Descending order does not
            // change the stored order, since the holder keeps frequencies ascending.
            foreach (var fdsResult in measurementImplementation.ResultsImplementation.FdsResults.OrderByDescending(r => r.Key).ToList())
            {
                var result = fdsResult.Value;
                var correctedResult = CalculateAirReference(result);
                if (correctedResult == null)
                    continue;

                resultValueHolder.AddResult(correctedResult);
            }
        }
    }
}
