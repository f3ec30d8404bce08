/*
 * Checks the PDC-to-FDS conversion against a model whose answer is known in closed form.
 * ModelCapacitance gives the complex capacitance of a conductance in parallel with one Debye
 * relaxation, and PolarizationCurrents gives the current that model draws, sampled each second,
 * under the device's voltage step. The first test converts those currents with the Kaufmann
 * algorithm and compares each calculated frequency with the model. The other tests cover pieces of
 * the conversion: the exponential fit, interpolation between samples, curve sectioning and the
 * look-ahead frequency lists.
 */
using System;
using System.Linq;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Units;
using SolbeLor.SpectanoEngine.Data;
using Xunit;

namespace SpectanoAnalyzerSuiteTest.EngineData
{
    /// <summary>
    /// An FDS curve of a known insulation model, turned into the PDC currents the device records,
    /// converted back to FDS the way the task handler does after a combined run.
    /// </summary>
    public class FdsPdcConversionTests
    {
        // Model: conductance G in parallel with a Debye relaxation (C1, tau):
        // C(w) = C1 / (1 + j w tau) + G / (j w).
        private const double U0 = 200, G = 1e-12, C1 = 1e-9, Tau = 100;

        private static Complex ModelCapacitance(double frequency)
        {
            double w = 2 * Math.PI * frequency;
            // At w times Tau equal to 1, that is f about 0.0016 Hz, the Debye term is C1/2 minus
            // jC1/2; the conductance adds minus jG/w, which grows as the frequency falls.
            return new Complex(C1, 0) / new Complex(1, w * Tau) + new Complex(0, -G / w);
        }

        /// <summary>
        /// Current of the model, sampled once a second, for the voltage step the device applies
        /// (a raised-cosine rise to U0 within riseTime seconds).
        /// </summary>
        private static double[] PolarizationCurrents(int seconds, double riseTime)
        {
            var currents = new double[seconds];
            const int slices = 2000;
            // Midpoint rule over the rise: 2000 slices of riseTime/2000 seconds each, 0.0025 s for
            // a 5 s rise.
            double dt = riseTime / slices;
            for (int t = 0; t < seconds; t++)
            {
                double relaxation = 0;
                for (int j = 0; j < slices; j++)
                {
                    double tp = (j + 0.5) * dt;
                    // Only voltage changes before the sample time add to its current; at t = 0 the
                    // first midpoint already lies after t, so the first sample is 0.
                    if (tp > t) break;
                    // The slope of U0/2 times (1 minus cos(pi t/riseTime)) at the slice midpoint,
                    // zero at both ends of the rise.
                    double du = U0 / 2 * Math.PI / riseTime * Math.Sin(Math.PI * tp / riseTime);
                    // Each voltage increment charges the relaxation branch, whose current then
                    // decays with time constant Tau.
                    relaxation += Math.Exp(-(t - tp) / Tau) * du * dt;
                }
                double u = t >= riseTime ? U0 : U0 / 2 * (1 - Math.Cos(Math.PI * t / riseTime));
                // The conduction current follows the voltage directly; the relaxation current is
                // C1/Tau times the decayed sum.
                currents[t] = G * u + C1 / Tau * relaxation;
            }
            return currents;
        }

        [Fact]
        public void FdsModelThroughPdcCurrentsAndBackKeepsItsValues()
        {
            var setup = new MeasurementSetup();
            setup.SweepSettings.StartFrequencyValue = 1000;
            setup.SweepSettings.StopFrequencyValue = 0.0003;
            setup.SweepSettings.SamplingPointsList =
                new[] { 1000, 100, 10, 1, 0.1, 0.03, 0.01, 0.003, 0.001, 0.0003 }.Select(f => new ValueWithUnit(f, "Hz")).ToList();
            setup.SweepSettings.FDSEndFrequency = new ValueWithUnit(0.1, "Hz");
            var measurement = new Measurement("PDC") { MeasurementSetup = setup };
            // The currents run for the setup's polarisation time with a 5 s rise, and U0 gives the
            // voltage they belong to.
            measurement.PolData = new PdcCurve(PolarizationCurrents(setup.SweepSettings.PolarizationTime, 5), 0) { U0 = U0 };

            // The result lands in CurveData, which is read below.
            Assert.True(PdcToFds.Convert(measurement, ConversionSettings.Algorithm.Kaufmann, ConversionSettings.LookAhead.FixedList));

            // Every sweep frequency below the FDS end frequency is calculated from the currents.
            var calculated = measurement.CurveData.Select(v => v.Frequency).OrderBy(f => f).ToArray();
            // 0.1 Hz itself is not among them; the list is sorted, so the comparison ignores the
            // order in which Convert adds values.
            Assert.Equal(new[] { 0.0003, 0.001, 0.003, 0.01, 0.03 }, calculated);
            foreach (double f in calculated)
            {
                Complex expected = ModelCapacitance(f);
                Complex actual = measurement.CurveData.GetValueAtFrequency(f).ComplexC;
                // Real and imaginary parts must each agree with the model within 0.1 %.
                Assert.InRange(actual.Real / expected.Real, 0.999, 1.001);
                Assert.InRange(actual.Imag / expected.Imag, 0.999, 1.001);
            }
        }

        [Fact]
        public void ExponentialFitFindsTheDecayRatiosOfASumOfExponentials()
        {
            const int L = 60;
            double[] ratios = { 0.95, 0.85, 0.7 }, amplitudes = { 3, 2, 1 };
            // 61 samples of 0.1 + 3·0.95^k + 2·0.85^k + 0.7^k; at k = 0 that is 6.1, and by k = 60
            // only the constant and the 0.95 term, about 0.14, remain sizeable.
            var currents = Enumerable.Range(0, L + 1)
                .Select(k => 0.1 + Enumerable.Range(0, 3).Sum(i => amplitudes[i] * Math.Pow(ratios[i], k))).ToArray();

            KaufmannConverter.BasicExponentialApproximation(currents, L, 1e-12, out double d0, out int m, out Vector zi, out Vector di, false);

            Assert.Equal(3, m);
            // The ratios are sorted and rounded because only their set is checked, not the order
            // or the last digits the fit gives.
            Assert.Equal(new[] { 0.7, 0.85, 0.95 }, zi.ToArray().OrderBy(r => r).Select(r => Math.Round(r, 4)));
        }

        [Fact]
        public void CurrentBetweenTwoSamplesIsInterpolatedFromTheSamplesAroundIt()
        {
            var curve = new PdcCurve(new double[] { 16, 8, 4, 2, 1 }, 0);

            // Asked with 0.5, the curve gives values half a sample apart: 12 is the mean of 16 and
            // 8, and 6 the mean of 8 and 4.
            Assert.Equal(new double[] { 16, 12, 8, 6 }, curve.GetCurrents(0.5).Take(4));
        }

        [Fact]
        public void CurveWhoseFirstTwoPointsHaveTheSameTanDeltaIsSectioned()
        {
            var curve = new FdsCurve();
            double[] frequencies = { 0.001, 0.01, 0.1, 1, 10, 100, 1000 };
            double[] tanDelta = { 0.1, 0.1, 0.05, 0.02, 0.01, 0.008, 0.01 };
            for (int i = 0; i < frequencies.Length; i++)
            {
                // Real part 4.0 and imaginary part 4.0 times tan delta, so their ratio is exactly
                // the listed tan delta, and the first two points share 0.1.
                curve.Add(new FdsCurveValue(frequencies[i], 4.0, 4.0 * tanDelta[i]));
            }

            Assert.NotEmpty(CurveSection.GetCurveSections(curve));
        }

        [Fact]
        public void LookAheadNamesOfTheOtherLayersConvertLikeTheMemberTheyStandFor()
        {
            var setup = new MeasurementSetup();
            setup.SweepSettings.StopFrequencyValue = 0.0001;
            var measurement = new Measurement("PDC") { MeasurementSetup = setup };
            // 1000 s of currents reach far less low than the 0.0001 Hz stop, so rules bounded by
            // the currents give other lists than rules that go to the sweep end.
            measurement.PolData = new PdcCurve(PolarizationCurrents(1000, 5), 0) { U0 = U0 };

            Func<ConversionSettings.LookAhead, double[]> frequencies =
                lookAhead => ConversionSettings.GetFrequencyListForConversion(measurement, lookAhead, false);

            // Full reaches the last sweep point, Next only 1/t of the 1000 s of currents.
            Assert.NotEqual(frequencies(ConversionSettings.LookAhead.Full), frequencies(ConversionSettings.LookAhead.Next));
            // Each remaining name must give the same list as the member it pairs with.
            Assert.Equal(frequencies(ConversionSettings.LookAhead.Full), frequencies(ConversionSettings.LookAhead.Complete));
            Assert.Equal(frequencies(ConversionSettings.LookAhead.Full), frequencies(ConversionSettings.LookAhead.Last_Point_Of_Sweep_C_Inf));
            Assert.Equal(frequencies(ConversionSettings.LookAhead.Next), frequencies(ConversionSettings.LookAhead.Standard));
            Assert.Equal(frequencies(ConversionSettings.LookAhead.OneDecade), frequencies(ConversionSettings.LookAhead.TenthOfFrequency));
        }
    }
}
