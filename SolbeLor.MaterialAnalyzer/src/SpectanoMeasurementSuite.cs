/*
 * Wraps a SpectanoMeasurementTaskHandler as a measurement session: it forwards the handler's
 * result and test-start events, stores one of two exclusive configurations and runs or stops
 * measurements. ConfigureMeasurement sets a single test with its options. ConfigureMeasurements
 * sets a test collection and resets those options. ExecuteAllAsync runs whichever was set last,
 * and configuring or executing throws while a measurement or pre-measurement is running.
 */
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Data;
using SolbeLor.Tools.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SolbeLor.SpectanoEngine.Engine;

using Test = SolbeLor.MaterialAnalyzer.MidLayer.Test;
namespace SolbeLor.MaterialAnalyzer {
    public class SpectanoMeasurementSuite {

        public event EventHandler<EventArgs<IEnumerable<Measurement>>> NewResultAvailable;
        public event EventHandler<EventArgs<Test>> NextTestStarted;

        #region Constructors

        internal SpectanoMeasurementSuite(SpectanoMeasurementTaskHandler measurementTaskHandler)
        {
            MeasurementTaskHandler = measurementTaskHandler;
            // The handler's sender and arguments are passed through unchanged to this object's
            // subscribers.
            MeasurementTaskHandler.NewResultAvailable += (s, e) => { NewResultAvailable.Raise(s, e); };
            MeasurementTaskHandler.NextTestStarted += (s, e) => { NextTestStarted.Raise(s, e); };
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Enable this only for internal service work! Otherwise you could destroy data. 
        /// </summary>
        public static bool EnableAdvancedAccess { get { return SpectanoMeasurementTaskHandler.EnableAdvancedAccess; } set { SpectanoMeasurementTaskHandler.EnableAdvancedAccess = value; } }

        public SpectanoMeasurementTaskHandler MeasurementTaskHandler { get; private set; }

        public IDiranaDevice Device { get { return MeasurementTaskHandler.Device; } }

        public Test TestData { get; private set; }

        public IEnumerable<Test> TestDataCollection { get; private set; }

        public bool SkipQualityChecks { get; private set; }

        public bool SkipSettlingTime { get; private set; }

        public bool ReplaceTemplates { get; private set; }

        public IEnumerable<Measurement> SelectedMeasurements { get; private set; }

        #endregion Properties

        #region Methods

        public void ConfigureMeasurement(Test testData, IEnumerable<Measurement> selectedMeasurements, bool skipQualityChecks, bool skipSettling, bool replaceTemplate)
        {
            ThrowOnRunning();

            TestData = testData;

            // Clearing the collection makes ExecuteAllAsync run this single test.
            TestDataCollection = null;

            SelectedMeasurements = selectedMeasurements;
            SkipQualityChecks = skipQualityChecks;
            SkipSettlingTime = skipSettling;
            ReplaceTemplates = replaceTemplate;
        }

        public void ConfigureMeasurements(IEnumerable<Test> testData)
        {
            ThrowOnRunning();

            // Clearing TestData and the per-test options means the collection runs with
            // ReplaceTemplates false.
            TestData = null;
            TestDataCollection = testData;

            SelectedMeasurements = null;
            SkipQualityChecks = false;
            SkipSettlingTime = false;
            ReplaceTemplates = false;
        }

        public async Task<bool> ReadMeasurementResultsFromDeviceAsync(Test test, bool clearDataInDevice)
        {
            // The test and the clear flag go straight to the handler; the stored configuration is
            // not used here.
            return await MeasurementTaskHandler.ReadMeasurementResultsIntoAsync(test, clearDataInDevice).ConfigureAwait(false);
        }

        public async Task ExecuteAllAsync(bool checkIfConfigDownloadDestroysData)
        {
            // Runs the configured TestDataCollection, or else the single test from
            // ConfigureMeasurement with its selected measurements and options.
            ThrowOnRunning();

            // Failures are written to EngineLogging and not rethrown, so the returned task
            // completes normally; with neither configuration set, nothing runs.
            try
            {
                // Run this in the background to prevent SDC lag
                if (TestDataCollection != null)
                {
                    // The collection takes precedence; only ReplaceTemplates and the destroy check
                    // are passed along with it.
                    await MeasurementTaskHandler.RunMultipleMeasurementsAsync(TestDataCollection, ReplaceTemplates, checkIfConfigDownloadDestroysData).ConfigureAwait(false);
                }
                else if (TestData != null)
                {
                    await MeasurementTaskHandler.RunMeasurementAsync(TestData, SelectedMeasurements, SkipQualityChecks, SkipSettlingTime, ReplaceTemplates, checkIfConfigDownloadDestroysData).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                EngineLogging.WriteException(e, this);
            }
        }

        public async Task<bool> StopAsync()
        {
            // Returns true at once when nothing is running; otherwise the abort runs on a pool
            // thread and its result is returned.
            return !IsRunning || await Task.Run(() => MeasurementTaskHandler.AbortRunningMeasurement()).ConfigureAwait(false);
        }

        #endregion Methods
        
        #region Helper
        
        public bool IsRunning {
            get
            {
                if (MeasurementTaskHandler == null)
                {
                    return false;
                }
                // A running pre-measurement also counts as running, so configuration is blocked
                // during it as well.
                return MeasurementTaskHandler.AreMeasurementsRunning || MeasurementTaskHandler.PreMeasurement.IsRunning;
            }
        }

        /// <summary>
        /// Throws ArgumentException with requirement as its message, or with a default message when
        /// requirement is null or empty.
        /// </summary>
        private void ThrowOnRunning(string requirement = null)
        {
            string errorMessage = String.IsNullOrEmpty(requirement) ? "Measurement must be stopped!" : requirement;
            if (IsRunning)
            {
                throw new ArgumentException(errorMessage);
            }
        }

        #endregion Helper
    }
}
