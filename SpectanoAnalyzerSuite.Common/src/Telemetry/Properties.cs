/*
 * Builds telemetry properties as string-to-string dictionaries, in parallel with Metrics but with
 * every value turned into text. Each public method adds its keys to the given dictionary or to a
 * new one, so results can be chained, as in IsValid(x, IsActive(y)). Measurement records the
 * selected test cell, the sweep settings and counts of measurements per option. Overload
 * resolution picks the private CreateOrAdd: ints and doubles go through the double overload, and
 * other values go through the object overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SpectanoAnalyzerSuite.Common.DataManagement;
using SpectanoAnalyzerSuite.Common.Enumerations;
using SpectanoAnalyzerSuite.Common.SampleThickness;

namespace SpectanoAnalyzerSuite.Common.Telemetry
{
    public static class Properties
    {
        public static IDictionary<string, string> IsActive(bool activeState, IDictionary<string, string> properties = null)
        {
            return CreateOrAdd("IsActive", activeState, properties);
        }

        public static IDictionary<string, string> IsValid(bool validityState, IDictionary<string, string> properties = null)
        {
            return CreateOrAdd("IsValid", validityState, properties);
        }

        public static IDictionary<string, string> Success(bool successState, IDictionary<string, string> properties = null)
        {
            return CreateOrAdd("Success", successState, properties);
        }

        /// <summary>
        /// An int converts implicitly to double, and that overload wins over object, so the number
        /// is written in invariant-culture form, for example 7 becomes "7".
        /// </summary>
        public static IDictionary<string, string> Number(int value, IDictionary<string, string> properties = null)
        {
            return CreateOrAdd("Number", value, properties);
        }

        public static IDictionary<string, string> ChartView(ResultView view, IDictionary<string, string> properties = null)
        {
            // The enum is boxed into the object overload, so the value is stored as its ToString
            // text.
            return CreateOrAdd("ChartView", view, properties);
        }

        public static IDictionary<string, string> Measurement(GlobalDataManager globalDataManager, IDictionary<string, string> properties = null)
        {
            var gsMgr = globalDataManager.Get<GeneralSettingsManager>();
            // The test cell manager is taken through SpectanoApp.GlobalDataManager rather than
            // directly from the manager passed in.
            var tcMgr = globalDataManager.SpectanoApp.GlobalDataManager.Get<TestCellsManager>();
            var selectedTestCell = tcMgr.GetTestCell(gsMgr.TestCellSettings.SelectedTestCellSettingsId);

            properties = CreateOrAdd("TestCellId", selectedTestCell.Id, properties);
            properties = CreateOrAdd("TestMode", gsMgr.SweepSettings.TestMode, properties);
            // A nullable double has no implicit conversion to double, so it goes through the
            // object overload. Null becomes an empty string here, where Metrics records 0.0, and a
            // present value is formatted with the current culture.
            properties = CreateOrAdd("StartFrequency", gsMgr.SweepSettings.StartFrequency, properties);
            properties = CreateOrAdd("StopFrequency", gsMgr.SweepSettings.StopFrequency, properties);

            var msMgr = globalDataManager.Get<MeasurementsManager>();
            var measurements = msMgr.Measurements.MeasurementCollection;
            properties = CreateOrAdd("measurements", measurements.Count, properties);
            // The ?? 0 turns a missing count into 0, so those measurements count as multi, which
            // gives the same split as Metrics.
            var singleSampleThicknessMeasurements = measurements.Count(m => (m.Settings?.SampleThickness?.SampleThicknessCount ?? 0) == 1);
            var multiSampleThicknessMeasurements = measurements.Count - singleSampleThicknessMeasurements;
            // The two counts are joined as "single:multi", for example 3 single and 2 multi give
            // "3:2" under the key SampleThicknessCount.
            properties = CreateOrAdd(nameof(SampleThicknessBase.SampleThicknessCount), $"{singleSampleThicknessMeasurements}:{multiSampleThicknessMeasurements}", properties);
            var delayStartCheckCurrent = measurements.Count(m => m.Settings.DelayMeasurementStartCheckCurrent);
            properties = CreateOrAdd("delayMeasurementStartCheckCurrentActive", delayStartCheckCurrent, properties);
            var delayStartCheckTime = measurements.Count(m => m.Settings.DelayMeasurementStartCheckTime);
            properties = CreateOrAdd("delayMeasurementStartCheckTimeActive", delayStartCheckTime, properties);
            var checkNoiseConnectivity = measurements.Count(m => m.Settings.CheckForNoiseAndConnectivityProblems);
            properties = CreateOrAdd("checkForNoiseAndConnectivityProblemsActive", checkNoiseConnectivity, properties);
            var recordDepolarization = measurements.Count(m => m.Settings.RecordDepolarizationData);
            properties = CreateOrAdd("recordDepolarizationDataActive", recordDepolarization, properties);
            var noiseSuppression = measurements.Count(m => m.Settings.IsNoiseSuppressionImproved);
            properties = CreateOrAdd("isNoiseSuppressionImproved", noiseSuppression, properties);
            properties = CreateOrAdd("ConvertFdsFromPdcDataUntil", gsMgr.SweepSettings.ConvertFdsFromPdcDataUntil, properties);

            properties = CreateOrAdd("PdcModeStartPoint", gsMgr.SweepSettings.PdcModeStartPoint, properties);

            return properties;
        }

        /// <summary>
        /// A null value is stored as an empty string, and anything else as its ToString result, so
        /// bools become "True" or "False".
        /// </summary>
        private static IDictionary<string, string> CreateOrAdd(string key, object value, IDictionary<string, string> properties = null)
        {
            return CreateOrAdd(key, value?.ToString() ?? string.Empty, properties);
        }

        /// <summary>
        /// The invariant culture keeps the decimal separator a dot whatever the user's culture, so
        /// 1.5 becomes "1.5".
        /// </summary>
        private static IDictionary<string, string> CreateOrAdd(string key, double value, IDictionary<string, string> properties = null)
        {
            return CreateOrAdd(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture), properties);
        }

        private static IDictionary<string, string> CreateOrAdd(string key, string value, IDictionary<string, string> properties = null)
        {
            // A null dictionary starts a new one. Add then throws on a key that is already
            // present, so a chained dictionary must not receive the same key twice.
            var p = properties ?? new Dictionary<string, string>();

            p.Add(key, value);

            return p;
        }
    }
}
