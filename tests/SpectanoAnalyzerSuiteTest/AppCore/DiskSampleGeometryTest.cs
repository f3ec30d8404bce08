using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuiteTest.Gui;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.AppCore
{
    /// <summary>
    /// The sample of a disk cell: its thickness is the average of the readings taken at up to five
    /// positions. DiskSampleThickness holds a PresentationCore DrawingImage, so this runs where
    /// WPF is.
    /// </summary>
    public class DiskSampleGeometryTest
    {
        [WpfFact]
        public void ThicknessIsTheAverageOfTheReadings()
        {
            var thickness = new DiskSampleThickness { PositionA = 0.0009, PositionC = 0.001, PositionE = 0.0011 };

            Assert.Equal(0.001, thickness.SampleThickness.Value, 12);
            Assert.Equal(3, thickness.SampleThicknessCount);
            // 0.0009 is 90 % of the average: more than one point off, so the readings are reported.
            Assert.Equal(110, thickness.MaximalUniformity.Value, 9);

            // Without a reading there is no thickness.
            thickness.PositionA = thickness.PositionC = thickness.PositionE = null;
            Assert.Null(thickness.SampleThickness);
        }

        [Fact]
        public void ClonesOfCylindricalAndOtherSamplesKeepTheSampleCount()
        {
            SampleThicknessBase[] samples = { new CylindricalSampleThickness(), new OtherSampleThickness() };
            foreach (var sample in samples)
            {
                sample.SampleThickness = 0.002;
                sample.SampleThicknessCount = 3;

                var clone = sample.Clone();

                Assert.Equal(0.002, clone.SampleThickness);
                Assert.Equal(3, clone.SampleThicknessCount);
            }
        }
    }
}
