using System.Linq;
using SolbeLor.MaterialAnalyzer;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SpectanoAnalyzerSuite.Common.Manager;
using SpectanoAnalyzerSuiteTest.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Automation
{
    /// <summary>
    /// The list of measurements uploaded from the device or saved to a file, which decides
    /// whether a new configuration would destroy unsaved results. The program keeps it in its
    /// user settings through the MeasurementsContainer its DeviceManager hands on.
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class RecentlyProcessedMeasurementsTest
    {
        [Fact]
        public void KeepsUploadAndSaveOfAMeasurementAndForgetsTheOldestBeyondTheLength()
        {
            var container = new MeasurementsContainer { RecentlyProcessedMeasurementsListLength = 2 };
            SpectanoMeasurementTaskHandler.InitializePersistencyContainer(container);
            try
            {
                RecentlyProcessedMeasurements.MarkAsUploaded(-5);
                RecentlyProcessedMeasurements.MarkAsSaved(-5, "a;b.spt");
                Assert.True(RecentlyProcessedMeasurements.WasRecentlyUploaded(-5));
                Assert.True(RecentlyProcessedMeasurements.WasRecentlySaved(-5));

                RecentlyProcessedMeasurements.MarkAsUploaded(7);
                Assert.False(RecentlyProcessedMeasurements.WasRecentlySaved(7));
                RecentlyProcessedMeasurements.MarkAsSaved(8, "c.spt");
                Assert.False(RecentlyProcessedMeasurements.WasRecentlyUploaded(-5));
                Assert.True(RecentlyProcessedMeasurements.WasRecentlyUploaded(7));

                // Saved to the user settings: read back, the list holds the two newest entries.
                SpectanoAnalyzerSuite.Common.Properties.Settings.Default.Reload();
                Assert.Equal(new[] { "8;0;c.spt", "7;1" }, container.RecentlyProcessedMeasurementsList.Cast<string>());
            }
            finally
            {
                SpectanoMeasurementTaskHandler.InitializePersistencyContainer(null);
            }
        }
    }
}
