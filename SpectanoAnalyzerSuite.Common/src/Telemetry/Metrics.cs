/*
 * Builds numeric telemetry metrics as string-to-double dictionaries. Each public method adds fixed
 * keys to the dictionary it is given, or to a new one when given null, so calls can be chained by
 * passing one result into the next. Measurement reads the sweep settings and counts how many
 * measurements have each option switched on.
 */
using System.Collections.Generic;
using System.Linq;
using SolbeLor.Tools.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.DataManagement;

namespace SpectanoAnalyzerSuite.Common.Telemetry
{
    public static class Metrics
    {
        /// <summary>
        /// Passing an existing dictionary adds both keys to it, so the same dictionary can also
        /// hold the Measurement keys, but calling this twice on one dictionary fails on the
        /// duplicate keys.
        /// </summary>
        public static IDictionary<string, double> TraceStatus(int tracesExecuted, int tracesNotExecuted, IDictionary<string, double> metrics = null)
        {
            metrics = CreateOrAdd("tracesExecuted", tracesExecuted, metrics);
            metrics = CreateOrAdd("tracesNotExecuted", tracesNotExecuted, metrics);

            return metrics;
        }

        public static IDictionary<string, double> Measurement(GlobalDataManagerBase globalDataManager, IDictionary<string, double> metrics = null)
        {
            var gsMgr = globalDataManager.Get<GeneralSettingsManager>();
            // A double dictionary cannot hold null, so a missing frequency is recorded as 0.0.
            metrics = CreateOrAdd("StartFrequency", gsMgr.SweepSettings.StartFrequency ?? 0.0, metrics);
            metrics = CreateOrAdd("StopFrequency", gsMgr.SweepSettings.StopFrequency ?? 0.0, metrics);

            var msMgr = globalDataManager.Get<MeasurementsManager>();
            var measurements = msMgr.Measurements.MeasurementCollection;
            metrics = CreateOrAdd("measurements", measurements.Count, metrics);
            // The lifted comparison is false when Settings, SampleThickness or the count is null,
            // so such measurements fall into the multi group. For example, with 5 measurements, 3
            // with count 1, one with count 2 and one without SampleThickness, single is 3 and
            // multi is 2.
            var singleSampleThicknessMeasurements = measurements.Count(m => m.Settings?.SampleThickness?.SampleThicknessCount == 1);
            var multiSampleThicknessMeasurements = measurements.Count - singleSampleThicknessMeasurements;
            metrics = CreateOrAdd("singleSampleThickness", singleSampleThicknessMeasurements, metrics);
            metrics = CreateOrAdd("multiSampleThickness", multiSampleThicknessMeasurements, metrics);
            // Each of these counts gives the number of measurements whose settings flag is true.
            var delayStartCheckCurrent = measurements.Count(m => m.Settings.DelayMeasurementStartCheckCurrent);
            metrics = CreateOrAdd("delayMeasurementStartCheckCurrentActive", delayStartCheckCurrent, metrics);
            var delayStartCheckTime = measurements.Count(m => m.Settings.DelayMeasurementStartCheckTime);
            metrics = CreateOrAdd("delayMeasurementStartCheckTimeActive", delayStartCheckTime, metrics);
            var checkNoiseConnectivity = measurements.Count(m => m.Settings.CheckForNoiseAndConnectivityProblems);
            metrics = CreateOrAdd("checkForNoiseAndConnectivityProblemsActive", checkNoiseConnectivity, metrics);
            var recordDepolarization = measurements.Count(m => m.Settings.RecordDepolarizationData);
            metrics = CreateOrAdd("recordDepolarizationDataActive", recordDepolarization, metrics);
            var noiseSuppression = measurements.Count(m => m.Settings.IsNoiseSuppressionImproved);
            metrics = CreateOrAdd("isNoiseSuppressionImproved", noiseSuppression, metrics);

            metrics = CreateOrAdd("PdcModeStartPoint", gsMgr.SweepSettings.PdcModeStartPoint ?? 0.0, metrics);

            return metrics;
        }

        private static IDictionary<string, double> CreateOrAdd(string key, double value, IDictionary<string, double> metrics = null)
        {
            // A null dictionary starts a new one, which every later call in the chain then fills.
            var m = metrics ?? new Dictionary<string, double>();

            // Dictionary.Add throws ArgumentException when the key is already present, so each key
            // can be added only once per dictionary.
            m.Add(key, value);

            return m;
        }
    }
}
