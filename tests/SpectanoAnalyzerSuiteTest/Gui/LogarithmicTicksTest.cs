using System.Globalization;
using System.Threading;
using SolbeLor.Tools.Chart.Helper;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.Gui
{
    /// <summary>
    /// The labels of the charts' logarithmic axes: DefaultLogarithmicTicksGenerator sets a tick at
    /// each power of ten and labels it through ChartExtensions.
    /// </summary>
    public class LogarithmicTicksTest
    {
        [Fact]
        public void AxisLabelsOfLogarithmicTicks()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Plain numbers from 0.1 up to 999, powers of ten beyond as "1e3" or with an SI prefix.
                Assert.Equal("0.3", 0.3.FormatAxisLabel(2));
                Assert.Equal("200", 200d.FormatAxisLabel(2));
                Assert.Equal("1e3", 1000d.FormatAxisLabel(2));
                Assert.Equal("10e-3", 0.01.FormatAxisLabel(2));
                Assert.Equal("25e-6", 2.5e-5.FormatAxisLabel());
                Assert.Equal("1k", 1000d.FormatAxisLabel(2, true));
                Assert.Equal("300m", 0.3.FormatAxisLabel(2, true));

                // Decimals for a tick spacing: two at least, one more than the spacing's decade below 1.
                Assert.Equal(2, 10d.DisplayResolution());
                Assert.Equal(3, 0.05.DisplayResolution());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
