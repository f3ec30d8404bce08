using System.Collections.Specialized;
using SolbeLor.MaterialAnalyzer.MidLayer;
using SolbeLor.MaterialAnalyzer.MidLayer.Interfaces;
using SpectanoAnalyzerSuiteTest.Engine;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Automation
{
    /// <summary>
    /// The list of measurements uploaded from the device or saved to a file, which decides
    /// whether a new configuration would destroy unsaved results.
    /// </summary>
    [Collection(VirtualDeviceCollection.Name)]
    public class RecentlyProcessedMeasurementsTest
    {
        [Fact]
        public void KeepsUploadAndSaveOfAMeasurementAndForgetsTheOldestBeyondTheLength()
        {
            var container = new Container { RecentlyProcessedMeasurementsListLength = 2 };
            RecentlyProcessedMeasurements.InitializeContainer(container);

            RecentlyProcessedMeasurements.MarkAsUploaded(-5);
            RecentlyProcessedMeasurements.MarkAsSaved(-5, "a;b.spt");
            Assert.True(RecentlyProcessedMeasurements.WasRecentlyUploaded(-5));
            Assert.True(RecentlyProcessedMeasurements.WasRecentlySaved(-5));

            RecentlyProcessedMeasurements.MarkAsUploaded(7);
            Assert.False(RecentlyProcessedMeasurements.WasRecentlySaved(7));
            RecentlyProcessedMeasurements.MarkAsSaved(8, "c.spt");
            Assert.False(RecentlyProcessedMeasurements.WasRecentlyUploaded(-5));
            Assert.True(RecentlyProcessedMeasurements.WasRecentlyUploaded(7));
            Assert.Equal(2, container.RecentlyProcessedMeasurementsList.Count);
            Assert.True(container.Saved > 0);
        }

        private class Container : IRecentlyProcessedMeasurementsContainer
        {
            public StringCollection RecentlyProcessedMeasurementsList { get; set; }

            public int RecentlyProcessedMeasurementsListLength { get; set; }

            public int Saved { get; private set; }

            public void Save()
            {
                Saved++;
            }
        }
    }
}
