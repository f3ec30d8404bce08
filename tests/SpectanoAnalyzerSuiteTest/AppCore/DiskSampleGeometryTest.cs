using System;
using SpectanoAnalyzerSuite.Common.SampleThickness;
using SpectanoAnalyzerSuite.Common.Settings;
using SpectanoAnalyzerSuite.TestCells.DiskElectrodes.Cells;
using SpectanoAnalyzerSuiteTest.Gui;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.AppCore
{
    /// <summary>
    /// The sample of a disk cell: its thickness is the average of the readings taken at up to five
    /// positions, and the measurement job takes the vacuum capacitance C0 = eps0 * A / h of the cell
    /// at that thickness. DiskSampleThickness holds a PresentationCore DrawingImage, so this runs
    /// where WPF is.
    /// </summary>
    public class DiskSampleGeometryTest
    {
        [WpfFact]
        public void ThicknessIsTheAverageOfTheReadingsAndGivesTheCellsC0()
        {
            var measurement = new Measurement();
            var thickness = new DiskSampleThickness { PositionA = 0.0009, PositionC = 0.001, PositionE = 0.0011 };
            measurement.Settings.SampleThickness = thickness;

            Assert.Equal(0.001, thickness.SampleThickness.Value, 12);
            Assert.Equal(3, thickness.SampleThicknessCount);
            // 0.0009 is 90 % of the average: more than one point off, so the readings are reported.
            Assert.Equal(110, thickness.MaximalUniformity.Value, 9);

            // A = pi/4 * 0.05^2 = 1.9635e-3 m^2; C0 = 8.854e-12 * A / 0.001 = 17.385 pF
            var c0 = new Disk(Guid.Empty, new DiskSettings { ElectrodeCoatingDiameter = 0.05 })
                .CalculateVacuumCapacity(measurement.Settings.SampleThickness.SampleThickness);
            Assert.Equal(17.385, 1e12 * c0.Value, 3);

            // Without a reading there is no thickness.
            thickness.PositionA = thickness.PositionC = thickness.PositionE = null;
            Assert.Null(thickness.SampleThickness);
        }
    }
}
