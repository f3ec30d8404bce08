/*
 * Converts between time-domain current and frequency-domain C2 by pairing a frequency f with the
 * time 0.1/f, one method for each direction.
 */
using System;
using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Types;

namespace SolbeLor.SpectanoEngine.Data
{
    public static class HammonApproximation
    {
        public static double GetC2(double f, double u0, PdcCurve pdcData)
        {
            return GetC2(f, 0.0, u0, pdcData);
        }
        public static double GetC2(double f, double timeOffset, double u0, PdcCurve pdcData)
        {
            // Example: f = 0.01 and no offset give t = 10; an offset of 5 moves it to 10.5.
            double t = 0.1 / f + 0.1 * timeOffset;
            double omega = 2 * Math.PI * f;
            double nominator = pdcData.GetCurrentForTime(t);
            double denominator = omega * u0;
            return nominator / denominator;
        }

        /// <summary>
        /// Reverse of GetC2: the curve point at 0.1/t gives current ω·u0·(−C2), or NaN when the
        /// curve has no value there.
        /// </summary>
        public static double GetIApproximation(double t, double u0, FdsCurve fdsData)
        {
            double f = 0.1 / t;
            FdsCurveValue cv = fdsData.GetValueAtFrequency(f, true);
            if (cv == null)
                return Double.NaN;
            var c2 = -cv.C2;
            return cv.Omega * u0 * c2;
        }
    }
}
