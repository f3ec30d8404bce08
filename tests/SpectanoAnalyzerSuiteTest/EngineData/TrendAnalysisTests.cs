using System.Linq;
using SolbeLor.SpectanoEngine.Data;
using Xunit;
using Trend = SolbeLor.SpectanoEngine.Data.TrendAnalysis.Trend;

namespace SpectanoAnalyzerSuiteTest.EngineData
{
    /// <summary>
    /// The trend the device monitor judges the PDC currents by before a measurement
    /// (noise level 1e-13 A, 95 % of the steps one way).
    /// </summary>
    public class TrendAnalysisTests
    {
        private static Trend MonitorTrend(params double[] currents)
        {
            return TrendAnalysis.GetTrend(currents, 1e-13, 0.95);
        }

        [Fact]
        public void MonitoredCurrentsAreJudgedByTheirCourse()
        {
            // A decaying depolarization current.
            Assert.Equal(Trend.SteadilyDescending, MonitorTrend(Enumerable.Range(0, 20).Select(t => 1e-9 / (1 + t)).ToArray()));
            // A current charging up.
            Assert.Equal(Trend.SteadilyAscending, MonitorTrend(Enumerable.Range(0, 20).Select(t => 1e-10 * (1 + t)).ToArray()));
            // Steps within the noise level around a settled current.
            Assert.Equal(Trend.Constant, MonitorTrend(5e-12, 5.05e-12, 4.98e-12, 5.02e-12, 5e-12));
            // Jumping up and down beyond the noise.
            Assert.Equal(Trend.Unsteady, MonitorTrend(1e-11, 3e-11, 1e-11, 4e-11, 0.5e-11, 3e-11));
            // Too few readings, or a reading missing.
            Assert.Equal(Trend.Undetermined, MonitorTrend(1e-11, 2e-11));
            Assert.Equal(Trend.NotReliable, MonitorTrend(1e-11, double.NaN, 2e-11));
        }
    }
}
