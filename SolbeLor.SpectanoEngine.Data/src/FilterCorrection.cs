/*
 * Corrects calculated impedance points of a frequency-domain curve by multiplying each by a
 * complex filter response and subtracting the resistance ri, then marks the point as filtered.
 * Only points whose frequency lies in the interval 0 to 0.1 and whose source is Calculation or
 * CalculationUnstable are changed, so measured points are kept as they are. Points already marked
 * as filtered are not corrected again. The three filter coefficients are static and writable
 * through properties, so a change affects every later call in the process.
 */
using SolbeLor.SpectanoEngine.Common.Types;

namespace SolbeLor.SpectanoEngine.Data
{
    public static class FilterCorrection
    {
        static double alpha = 0.621169244;
        static double beta = 4.426689219;
        static double delta = 0.005047;
        static Interval frequencyRange = new Interval(0, 0.1);

        public static FdsCurve Calculate(FdsCurve uncorrectedCurve, double ri)
        {
            // The clone is changed while every test and input value is read from the uncorrected
            // curve.
            FdsCurve result = uncorrectedCurve.Clone() as FdsCurve;
            for (int i = 0; i < result.Count; i++)
            {
                if (frequencyRange.Includes(uncorrectedCurve[i].Frequency))
                {
                    if (uncorrectedCurve[i].ValueSource == CurvePointSource.Calculation || uncorrectedCurve[i].ValueSource == CurvePointSource.CalculationUnstable)
                    {
                        Complex dir = DiranaDeviceFilter(result[i].Omega);
                        result[i].Impedance = uncorrectedCurve[i].Impedance * dir - ri;
                        // Keeps the unstable mark apart from the stable one, so the filtered point
                        // still records that it came from an unstable calculation.
                        result[i].ValueSource = result[i].ValueSource == CurvePointSource.CalculationUnstable ? CurvePointSource.CalculationUnstableFiltered : CurvePointSource.CalculationFiltered;
                    }
                }
            }
            return result;
        }

        public static FdsCurveValue FilteredValue(FdsCurveValue cv, double ri)
        {
            // Single-value form of Calculate with the same range and source rules; the input value
            // itself is never changed.
            FdsCurveValue result = cv.Clone() as FdsCurveValue;
            if (frequencyRange.Includes(cv.Frequency))
            {
                if (cv.ValueSource == CurvePointSource.Calculation || cv.ValueSource == CurvePointSource.CalculationUnstable)
                {
                    result.Impedance = cv.Impedance * DiranaDeviceFilter(cv.Omega) - ri;
                    if (cv.ValueSource == CurvePointSource.CalculationUnstable)
                        result.ValueSource = CurvePointSource.CalculationUnstableFiltered;
                    else
                        result.ValueSource = CurvePointSource.CalculationFiltered;
                }
            }
            return result;
        }

        public static Complex DiranaDeviceFilter(double omega)
        {
            // The magnitude is exp(-alpha·ω²) and the phase -(beta·ω + delta·ω³); at ω = 0 the
            // factor is exactly 1.
            return Complex.Exp(-(alpha * omega * omega + Complex.ImaginaryUnit * (beta * omega + delta * omega * omega * omega)));
        }

        public static double Alpha
        {
            get { return alpha; }
            set { alpha = value; }
        }

        public static double Beta
        {
            get { return beta; }
            set { beta = value; }
        }

        public static double Delta
        {
            get { return delta; }
            set { delta = value; }
        }
    }
}
