/*
 * Implements the recently processed measurements container by reading and writing both properties
 * straight through to the application's default Settings object. Values are therefore shared with
 * any other code that uses those settings. Changes are persisted only when Save is called, and
 * Save writes all default settings, not just these two.
 */
using SolbeLor.MaterialAnalyzer.MidLayer.Interfaces;
using SpectanoAnalyzerSuite.Common.Properties;
using System.Collections.Specialized;

namespace SpectanoAnalyzerSuite.Common.Manager
{
    public class MeasurementsContainer : IRecentlyProcessedMeasurementsContainer
    {
        #region Properties

            public StringCollection RecentlyProcessedMeasurementsList
            {
                get { return Properties.Settings.Default.RecentlyProcessedMeasurementsList; }
                set { Properties.Settings.Default.RecentlyProcessedMeasurementsList = value; }
            }

            public int RecentlyProcessedMeasurementsListLength
            {
                get { return Properties.Settings.Default.RecentlyProcessedMeasurementsListLength; }
                set { Properties.Settings.Default.RecentlyProcessedMeasurementsListLength = value; }
            }

        #endregion

        #region Methods

            public void Save()
            {
                Properties.Settings.Default.Save();
            }
        #endregion

    }
}
