using SpectanoAnalyzerSuite.GuiComponents.Optimizer;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.GuiComponents
{
    /// <summary>
    /// The "optimise view" command fits an axis to the lowest and highest trace values and rounds
    /// them with <see cref="RoundExtensions"/> (the view optimisers call <c>Range.Round</c>): the
    /// limits snap outwards to the power of ten of the data span, and a logarithmic axis never
    /// gets a zero limit.
    /// </summary>
    public class AxisRangeRoundingTest
    {
        [Fact]
        public void LinearRangeSnapsOutwardsAndFallsBackToAFinerStep()
        {
            // Span 12: at step 10 the limits would be 0..30, more than 1.4 times the span, so
            // they are rounded again at step 1.
            var y = new Range { Ymin = 9, Ymax = 21 }.Round();
            // Negative limits round away from zero too.
            var x = new Range { Xmin = -47.8, Xmax = 12.3 }.Round();

            Assert.Equal(8, y.Ymin.Value, 9);
            Assert.Equal(21, y.Ymax.Value, 9);
            Assert.Equal(-50, x.Xmin.Value, 9);
            Assert.Equal(20, x.Xmax.Value, 9);
            Assert.Null(y.Xmin);
        }

        [Fact]
        public void LogarithmicRangeKeepsTheMinimumAboveZero()
        {
            var source = new Range { Ymin = 0.003, Ymax = 0.047 };

            var linear = source.Round(RoundMode.Linear, true);
            var logarithmic = source.Round(RoundMode.Logarithmic, true);

            Assert.Equal(0, linear.Ymin.Value, 12);
            Assert.Equal(0.05, linear.Ymax.Value, 12);
            Assert.Equal(0.002, logarithmic.Ymin.Value, 12);
            Assert.Equal(0.05, logarithmic.Ymax.Value, 12);
            // newInstance leaves the source as it was.
            Assert.Equal(0.003, source.Ymin);
        }

        [Fact]
        public void EqualLimitsAreWidened()
        {
            var range = new Range { Xmin = 5, Xmax = 5 }.Round();

            Assert.Equal(4.9, range.Xmin.Value, 9);
            Assert.Equal(5.1, range.Xmax.Value, 9);
        }

        [Fact]
        public void ValueWithoutLevelKeepsTwoSignificantDigits()
        {
            Assert.Equal(1300, 1234d.Round(), 9);
            Assert.Equal(1200, 1234d.Round(direction: RoundDirection.Down), 9);
            Assert.Equal(-1300, (-1234d).Round(direction: RoundDirection.Down), 9);
        }
    }
}
