/*
 * Converts a sampled current record into frequency-domain impedance values. Convert can smooth the
 * currents with FilterSignal, transforms them with CalcLaplace, divides a modelled voltage
 * spectrum by the result and writes the values into the measurement's FDS curve. CalcLaplace sums
 * the samples directly and adds an analytic tail from a fitted model d0 + Σ di·zi^k with up to
 * three terms. ExponentialApproximation gets that model by block averaging and a Prony fit, solved
 * by least squares through normal equations and LU decomposition. Vectors and matrices here are
 * indexed from 1, plain double arrays from 0, and each sample counts as one time unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolbeLor.SpectanoEngine.Common;
using SolbeLor.SpectanoEngine.Common.Types;
using SolbeLor.SpectanoEngine.Common.Calculation;

namespace SolbeLor.SpectanoEngine.Data
{
    /// <summary>
    /// Static class offering methods to convert a time domain signal
    /// into frequency domain.
    /// </summary>
    public static class KaufmannConverter
    {
        /// <summary>
        /// Passed as tc to GetVoltage; with tc = 5 the slow-step factor reaches its special point
        /// 2·f·tc = 1 at f = 0.1.
        /// </summary>
        static readonly double tConst = 5;
        /// <summary>
        /// Added to the modelled current magnitude before it is inverted for the second-pass
        /// weights, so a model value of zero cannot give an infinite weight.
        /// </summary>
        static readonly double iE0 = 1e-9;

        /// <summary>
        /// Returns false without touching CurveData when polarization data is missing, has fewer
        /// than SweepSettings.MinimumNumberOfPdcPoints currents, or the frequency list is empty.
        /// Otherwise it replaces the curve points in the computed frequency range and returns true.
        /// Exceptions from the fit, such as too few samples for ExponentialApproximation, are not
        /// caught here.
        /// </summary>
        [DiranaTestable]
        public static bool Convert(
               Measurement measurement,
               double[] frequencyList,
               ConversionSettings.ApplyFilterCorrection applyFilterCorrection,
               double resistanceCorrection,
               int currentsMaxIndex,
               byte averagingFilterN,
               byte smoothingFilterValue
            )
        {
            if (measurement.PolData == null)
            {
                return false;
            }

            double[] currents = measurement.PolData.GetCurrents();
            if (currents.Length < SweepSettings.MinimumNumberOfPdcPoints)
            {
                return false;
            }
            // The minimum-length check above counts the untruncated array; a currentsMaxIndex of
            // 500 keeps currents[0..499].
            if (currentsMaxIndex < currents.Length)
            {
                Array.Resize(ref currents, currentsMaxIndex);
            }
            // A null list falls back to the sweep's calculated frequencies, and an empty list,
            // given or derived, aborts the conversion.
            if (frequencyList == null)
            {
                frequencyList = measurement.MeasurementSetup.SweepSettings.CalculatedFrequenciesArray;
            }
            if (frequencyList.Length == 0)
            {
                EngineLogging.WriteInformation("PdcToFds: Frequency list is empty - conversion aborted.", null);
                return false;
            }
            EngineLogging.WriteVerbose(
                () => "Frequencies to be calculated  : "
                        + string.Join(", ", frequencyList.Select(d => d.ToString()).ToArray()),
                    null
                );
            EngineLogging.WriteVerbose(
                () => "Frequencies in the measurement: "
                        + string.Join(", ", measurement.CurveData.Select(cv => cv.Frequency.ToString()).ToArray()),
                    null
                );

            bool removeCapacity;
            // In automatic mode, filter correction is applied only to currents whose source is a
            // measurement.
            switch (applyFilterCorrection)
            {
                case ConversionSettings.ApplyFilterCorrection.always:
                    removeCapacity = true;
                    break;
                case ConversionSettings.ApplyFilterCorrection.never:
                    removeCapacity = false;
                    break;
                default:
                    removeCapacity = (
                            measurement.PolData != null &&
                            measurement.PolData.ValueSource == CurvePointSource.Measurement
                        );
                    break;
            }
            // Each FilterSignal pass smooths the array in place, so averagingFilterN = 0 leaves
            // the currents unchanged and larger values compound the smoothing.
            for (int filterIterationN = 0; filterIterationN < averagingFilterN; filterIterationN++)
            {
                FilterSignal(ref currents);
            }
            List<double> definedFrequencies = frequencyList.ToList();
            bool applyFdsSmoothing = (smoothingFilterValue > 0);
            // The calculation runs on a denser grid that SweepSettings.AddFrequencies builds from
            // the defined frequencies with the switch frequency placed first. The grid's last
            // entry is dropped, and definedFrequencies is restored to the caller's list so the
            // result can be interpolated back onto it.
            if (applyFdsSmoothing)
            {
                definedFrequencies.Insert(0, measurement.SwitchFrequency);
                List<double> calcFrequencies = SweepSettings.AddFrequencies(definedFrequencies, smoothingFilterValue);
                calcFrequencies.Remove(calcFrequencies.Last());
                frequencyList = calcFrequencies.ToArray();
                definedFrequencies.RemoveAt(0);
            }
            // The range is taken after any smoothing change, so it spans the dense grid. It sets
            // both the points removed from CurveData and the range that is filtered and
            // interpolated later.
            double toFrequency = frequencyList.Max();
            double fromFrequency = frequencyList.Min();

            Vector frequencyVector = new Vector(frequencyList);
            // L is the last index, so all currents.Length samples enter the sum; AbsTail is not
            // used here.
            CalcLaplace(currents, currents.Length - 1, frequencyVector.Dimension, frequencyVector, out ComplexVector laplace, out double absTail);

            if (measurement.CurveData == null)
            {
                measurement.CurveData = new FdsCurve();
            }

            measurement.CurveData.ConversionAlgorithmIndex = 2;
            // The range is cleared before inserting, and the per-point check below also removes
            // any remaining value at the same frequency, so each frequency keeps one point.
            measurement.CurveData.RemoveFrequencyRange(fromFrequency, toFrequency);
            EngineLogging.WriteDebug(() => $"{nameof(KaufmannConverter)}.{nameof(Convert)}: Frequencies removed [{fromFrequency} .. {toFrequency}] " +
                        $"from {nameof(measurement.CurveData)} containing now {measurement.CurveData.Count} points");

            double u0 = measurement.PolData.U0;
            // Points below 0.98 / EndTime are tagged Calculation and the rest
            // CalculationExtrapolation; for EndTime = 1000 the limit is 0.00098.
            double limitFrequency = 0.98 / measurement.PolData.EndTime;

            for (int i = 1; i <= laplace.Dimension; i++)
            {
                FdsCurveValue fdsValue = new FdsCurveValue();
                fdsValue.Frequency = frequencyVector[i];
                // Impedance is the modelled voltage spectrum divided by the current spectrum at
                // the same 1-based frequency index.
                Complex impedance = (GetVoltage(u0, fdsValue.Frequency, tConst, true) / laplace[i]);

                fdsValue.Impedance = impedance;
                fdsValue.ValueSource = fdsValue.Frequency < limitFrequency ? CurvePointSource.Calculation : CurvePointSource.CalculationExtrapolation;

                if (removeCapacity)
                {
                    fdsValue = FilterCorrection.FilteredValue(fdsValue, resistanceCorrection);
                }
                if (measurement.CurveData.GetValueAtFrequency(fdsValue.Frequency) != null)
                {
                        measurement.CurveData.Remove(fdsValue.Frequency);
                }
                measurement.CurveData.InsertSorted(fdsValue);
                EngineLogging.WriteDebug($"{nameof(KaufmannConverter)}.{nameof(Convert)}: Inserting FDSValue @ frequency {fdsValue.Frequency}: Impedance = {impedance}; " +
                    $"u0 = {u0}; resistanceCorrection = {resistanceCorrection}; " +
                    $"applyFilterCorrection = {removeCapacity}; applyFdsSmoothing = {applyFdsSmoothing}; limitFrequency = {limitFrequency}");
            }
            // The dense values are averaged with smoothingFilterValue and then interpolated onto
            // the defined frequencies within [fromFrequency, toFrequency]. The returned curve
            // replaces CurveData.
            if (applyFdsSmoothing)
            {
                measurement.CurveData.ApplyAveragingFilter(fromFrequency, toFrequency, smoothingFilterValue);
                measurement.CurveData = measurement.CurveData.FrequencyInterpolation(
                    definedFrequencies, fromFrequency, toFrequency
                );
            }
            return true;
        }


        /// <summary>
        /// Fits the exponential model with second-pass weighting and returns it sampled at the same
        /// indices, giving a smoothed curve of equal length. The record is truncated only when 20
        /// &lt; useSeconds &lt; length; for example, 60 on a 3600-sample record keeps 60 samples,
        /// and any other value keeps all of them.
        /// </summary>
        public static PdcCurve GetApproximatedCurrents(Measurement measurement, int useSeconds)
        {
            double[] currents = measurement.PolData.GetCurrents();
            if (useSeconds > 20 && useSeconds < currents.Length)
            {
                Array.Resize(ref currents, useSeconds);
            }
            double[] Ik = new double[currents.Length];

            ExponentialApproximation(currents, currents.Length - 1, iE0, out double d0, out int M, out Vector zi, out Vector di, true);
            CalcApproximateCurrent(currents.Length - 1, d0, M, zi, di, out Ik);
            return new PdcCurve(Ik, 1);
        }


        /// <summary>
        /// Returns the step spectrum u0/s with s = i·2πf. With slowStep it is multiplied by a delay
        /// of tc/2 and the real factor cos(π·f·tc)/(1 − (2·f·tc)²).
        /// </summary>
        private static Complex GetVoltage(double u0, double f, double tc, bool slowStep)
        {
            Complex s = new Complex(0, 1) * 2 * Math.PI * f;
            Complex u = u0 / s;

            if (slowStep)
            {
                double sTCHalf = Math.Abs(2 * f * tc);
                var tmp = Math.PI / 4;

                // At 2·f·tc = 1 the numerator and denominator both vanish, and the factor's limit
                // there is π/4, which is used whenever the value is within 1e-6 of 1.
                if (Math.Abs(sTCHalf - 1) > 0.000001)
                {
                    tmp = Math.Cos(sTCHalf * Math.PI / 2) / (1 - sTCHalf * sTCHalf);
                }
                return u * Complex.Exp(-s * tc / 2) * tmp;
            }
            return u;
        }

        /// <summary>
        /// Computes the same factor in complex form: for imaginary s, (1 + e^(−s·tc))/2 equals
        /// e^(−s·tc/2)·cos(π·f·tc), and 1 + (s·tc/π)² equals 1 − (2·f·tc)².
        /// </summary>
        private static Complex GetVoltageOld(double u0, double f, double tc, bool slowStep)
        {
            Complex s = new Complex(0, 1) * 2 * Math.PI * f;
            Complex u = u0 / s;

            if (slowStep)
            {
                Complex sTCPi = s * tc / Math.PI;

                return u
                    * ((1 + Complex.Exp(-s * tc)) / 2)
                    * (1 / (1 + sTCPi * sTCPi));
            }
            return u;
        }

        /// <summary>
        /// Factors the n×n matrix A in place, with unit lower-triangle multipliers below the
        /// diagonal and the upper triangle on and above it. Rows are permuted by scaled partial
        /// pivoting, and indx[j] records the row swapped with row j. singular is set on an all-zero
        /// row, which stops before factoring, or on a pivot below 1e-200, which is replaced by
        /// 1e-200 so the factoring can finish.
        /// </summary>
        static void LUDecomposition(QuadMatrix A, int n, out Vector<int> indx, out bool singular)
        {
            int i, imax = 0, j, k;
            double big, dum, sum, temp;
            Vector vv = new Vector(n);
            singular = false;
            indx = new Vector<int>(n);
            k = 0;
            // vv holds the reciprocal of each row's largest magnitude, so pivot candidates are
            // compared relative to their row's scale.
            while (k < n && !singular)
            {
                k++;
                big = 0;
                for (j = 1; j <= n; j++)
                {
                    if (Math.Abs(A[k, j]) > big)
                    {
                        big = Math.Abs(A[k, j]);
                    }
                }
                singular = (big == 0);
                if (!singular)
                {
                    vv[k] = 1 / big;
                }
            }
            if (!singular)
            {
                // Column j first gets its upper-triangle entries from the rows above. The entries
                // from the diagonal down follow, and their scaled size picks the pivot row.
                for (j = 1; j <= n; j++)
                {
                    if (j > 1)
                    {
                        for (i = 1; i < j; i++)
                        {
                            sum = A[i, j];
                            if (i > 1)
                            {
                                for (k = 1; k < i; k++)
                                {
                                    sum = sum - A[i, k] * A[k, j];
                                }
                                A[i, j] = sum;
                            }
                        }
                    }
                    big = 0;
                    imax = j;
                    for (i = j; i <= n; i++)
                    {
                        sum = A[i, j];
                        if (j > 1)
                        {
                            for (k = 1; k < j; k++)
                            {
                                sum = sum - A[i, k] * A[k, j];
                            }
                            A[i, j] = sum;
                        }
                        dum = vv[i] * (Math.Abs(sum));
                        if (dum > big)
                        {
                            big = dum;
                            imax = i;
                        }
                    }
                    // Rows are swapped whole; vv[imax] takes row j's scale, while vv[j] is not
                    // read again.
                    if (j != imax)
                    {
                        for (k = 1; k <= n; k++)
                        {
                            dum = A[imax, k];
                            A[imax, k] = A[j, k];
                            A[j, k] = dum;
                        }
                        vv[imax] = vv[j];
                    }
                    indx[j] = imax;
                    // Entries below the pivot are divided by it to become multipliers. The last
                    // column has none, so its pivot is only checked after the loop.
                    if (j != n)
                    {
                        if (Math.Abs(A[j, j]) < 1e-200)
                        {
                            A[j, j] = 1e-200;
                            singular = true;
                        }
                        dum = 1 / A[j, j];
                        for (i = j + 1; i <= n; i++)
                        {
                            A[i, j] = A[i, j] * dum;
                        }
                    }
                }
                if (Math.Abs(A[n, n]) < 1e-200)
                {
                    A[n, n] = 1e-200;
                    singular = true;
                }
            }
        }

        /// <summary>
        /// Solves A·x = b with the factors and indx from LUDecomposition, overwriting b with x. The
        /// forward pass applies the row swaps in the order they were made.
        /// </summary>
        static void LUBacksubstitution(QuadMatrix A, int n, Vector<int> indx, ref Vector b)
        {
            int i, ii = 0, ip, j;
            double sum;
            for (i = 1; i <= n; i++)
            {
                ip = indx[i];
                sum = b[ip];
                b[ip] = b[i];
                // ii marks the first nonzero entry of the permuted b; forward sums start there
                // because the earlier terms are zero.
                if (ii != 0)
                {
                    for (j = ii; j < i; j++)
                    {
                        sum = sum - A[i, j] * b[j];
                    }
                }
                else if (sum != 0)
                {
                    ii = i;
                }
                b[i] = sum;
            }
            // Back substitution with the upper triangle; a zero diagonal leaves b[i] at its
            // forward-pass value.
            for (i = n; i >= 1; i--)
            {
                sum = b[i];
                if (i < n)
                {
                    for (j = i + 1; j <= n; j++)
                    {
                        sum = sum - A[i, j] * b[j];
                    }
                }
                if (A[i, i] != 0)
                {
                    b[i] = sum / A[i, i];
                }
            }
        }

        /// <summary>
        /// Finds the roots of z^M + a[1]·z^(M−1) + … + a[M] for M from 1 to 3 and returns false
        /// unless all roots are real and distinct; any other M returns false.
        /// </summary>
        static bool Calcroots(Vector a, int M, out Vector z0)
        {
            double p, q;
            z0 = new Vector(M);
            switch (M)
            {
                case 1:
                    z0[1] = -a[1];
                    return true;
                case 2:
                    // q ≤ 0 means a repeated or complex pair and is rejected. The roots come out
                    // ascending; for example, a = (−1, 0.21) gives q = 0.04 and roots 0.3 and 0.7.
                    q = SimpleMath.Square(a[1]) / 4 - a[2];
                    if (q <= 0)
                    {
                        return false;
                    }
                    z0[1] = -a[1] / 2 - Math.Sqrt(q);
                    z0[2] = -a[1] / 2 + Math.Sqrt(q);
                    return true;
                case 3:
                    // Substituting z = x − a[1]/3 turns the cubic into x³ + p·x + q with these p
                    // and q.
                    p = a[2] - SimpleMath.Square(a[1]) / 3;
                    q = 2 * SimpleMath.Cube(a[1]) / 27 - a[1] * a[2] / 3 + a[3];
                    // disc holds the discriminant of the depressed cubic; only a negative value,
                    // meaning three distinct real roots, is accepted.
                    double disc = SimpleMath.Cube(p / 3) + SimpleMath.Square(q / 2);
                    if (disc >= 0)
                    {
                        return false;
                    }
                    double r = Math.Sqrt(-SimpleMath.Cube(p / 3));
                    double s = SimpleMath.Sqrt3(r);
                    double Phi = Math.Acos(-q / 2 / r);

                    // Three real roots use the trigonometric form: the angles Phi/3 and Phi/3 ±
                    // 2π/3 give the three cosines, each shifted back by a[1]/3.
                    z0[1] = 2 * s * Math.Cos((Phi + 2 * Math.PI) / 3) - a[1] / 3;
                    z0[2] = 2 * s * Math.Cos((Phi - 2 * Math.PI) / 3) - a[1] / 3;
                    z0[3] = 2 * s * Math.Cos(Phi / 3) - a[1] / 3;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts only roots strictly inside (0, 1), so every fitted term decays without sign
        /// changes and the later logarithm of zi is defined.
        /// </summary>
        static bool CheckRoots(Vector z0, int M)
        {
            for (int i = 1; i <= M; i++)
            {
                if (z0[i] <= 0 || z0[i] >= 1)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Solves the overdetermined system A·x ≈ b with row equations and col unknowns, both
        /// 1-based and with b[0] unused. It forms the normal equations AᵀA·x = Aᵀb and solves them
        /// by LU; on failure, x holds Aᵀb rather than a solution.
        /// </summary>
        static bool LeastSquareOptimize(Matrix<double> A, double[] b, int row, int col, out Vector x)
        {
            QuadMatrix G = new QuadMatrix(col);
            x = new Vector(col);
            double dum;
            // AᵀA is symmetric, so each inner product is computed once for j ≥ i and mirrored.
            for (int i = 1; i <= col; i++)
            {
                for (int j = i; j <= col; j++)
                {
                    dum = 0;
                    for (int k = 1; k <= row; k++)
                    {
                        dum = dum + A[k, j] * A[k, i];
                    }
                    G[i, j] = dum;
                    G[j, i] = dum;
                }
                dum = 0;
                for (int m = 1; m <= row; m++)
                {
                    dum = dum + A[m, i] * b[m];
                }
                x[i] = dum;
            }
            Vector<int> indx;
            bool singular;
            LUDecomposition(G, col, out indx, out singular);
            if (!singular)
            {
                LUBacksubstitution(G, col, indx, ref x);
            }
            return !singular;
        }

        /// <summary>
        /// Fits Ik[k] ≈ d0 + Σ di·zi^k over samples R to L with weights wk, starting with M = 3 and
        /// dropping a term whenever a step fails. Step one finds the zi by weighted linear
        /// prediction on first differences, which cancel d0. Step two fixes the zi and solves
        /// d1..dM and d0 by weighted least squares. If even the constant-only fit fails, it returns
        /// d0 = 0 and M = 0.
        /// </summary>
        public static void PronyApproximation(
            double[] Ik, double[] wk,
            int R, int L,
            out double d0, out int M, out Vector zi, out Vector di
        )
        {
            Matrix<double> A = new Matrix<double>(L, 4);
            Vector izi = new Vector(3);
            double[] b = new double[L + 1];
            M = 3;
            di = new Vector(M);
            zi = new Vector(M);

            Vector d;
            bool ok;
            while (true)
            {
                ok = true;
                if (M > 0)
                {
                    // n equations are available, and the last one reaches Ik[L]. Both n and R must
                    // be at least M.
                    int n = L - R - M;
                    if (n < M || R < M)
                    {
                        ok = false;
                    }
                    else
                    {
                        // Each model difference Δk = Ik[k+1] − Ik[k] is a sum of di·(zi − 1)·zi^k,
                        // so Δidx + a1·Δidx−1 + … + aM·Δidx−M = 0, and the zi are the roots of the
                        // polynomial with these ai.
                        for (int k = 1; k <= n; k++)
                        {
                            int idx = R + M + k - 1;
                            var dum = wk[idx];
                            b[k] = -dum * (Ik[idx + 1] - Ik[idx]);
                            for (int i = 1; i <= M; i++)
                            {
                                A[k, i] = dum * (Ik[idx + 1 - i] - Ik[idx - i]);
                            }
                        }
                        ok = LeastSquareOptimize(A, b, n, M, out d);
                        if (ok)
                        {
                            ok = Calcroots(d, M, out zi);
                        }
                        if (ok)
                        {
                            ok = CheckRoots(zi, M);
                        }
                    }
                }
                // A failure lowers M; once M = 1 fails, M becomes 0 and step two fits the constant
                // d0 alone.
                if (!ok)
                {
                    M = M - 1;
                }
                if (!ok && M >= 1)
                {
                    continue;
                }

                // izi starts at zi^R and is multiplied by zi on each row, so row k uses
                // zi^(R+k−1).
                for (int i = 1; i <= M; i++)
                {
                    izi[i] = Math.Pow(zi[i], R);
                }
                // row = L − R + 1 equations cover every sample from R to L, and column M+1 carries
                // the constant d0.
                int row = L - R + 1;
                for (int k = 1; k <= row; k++)
                {
                    int idx = R + k - 1;
                    var dum = wk[idx];
                    b[k] = dum * Ik[idx];
                    for (int i = 1; i <= M; i++)
                    {
                        A[k, i] = dum * izi[i];
                        izi[i] = izi[i] * zi[i];
                    }
                    A[k, M + 1] = dum;
                }
                ok = LeastSquareOptimize(A, b, row, M + 1, out d);
                // A failure here also lowers M and restarts step one with fewer terms; M below 0
                // ends the search.
                if (!ok)
                {
                    M = M - 1;
                }
                if (ok || M < 0)
                {
                    break;
                }
            }

            if (!ok)
            {
                d0 = 0;
                M = 0;
                return;
            }
            // d holds d1..dM followed by d0.
            d0 = d[M + 1];
            for (int i = 1; i <= M; i++)
            {
                di[i] = d[i];
            }
        }

        /// <summary>
        /// Evaluates d0 + Σ di·zi^n for n = 0 to L into a new array of L+1 values, with tmp[i]
        /// holding zi^n. tmp has L entries, so M must not exceed L. For example, d0 = 1, M = 1, d1
        /// = 2 and z1 = 0.5 give 3, 2, 1.5, 1.25, and so on.
        /// </summary>
        public static void CalcApproximateCurrent(int L, double d0, int M, Vector zi, Vector di, out double[] Ik)
        {
            Vector tmp = new Vector(L);
            tmp.Fill(1);
            Ik = new double[L + 1];
            for (int n = 0; n <= L; n++)
            {
                double sum = d0;
                for (int i = 1; i <= M; i++)
                {
                    sum = sum + di[i] * tmp[i];
                    tmp[i] = tmp[i] * zi[i];
                }
                Ik[n] = sum;
            }
        }


        /// <summary>
        /// Throws InvalidOperationException when L &lt; 20, then fits samples from R = L/3 on (L =
        /// 30 gives R = 10). With twostep, a second fit weights each sample by 1/(|model| + IE0),
        /// so residuals count relative to the current's size.
        /// </summary>
        public static void BasicExponentialApproximation(
                double[] Ik, int L, double IE0,
                out double d0, out int M, out Vector zi, out Vector di,
                bool twostep)
        {
            if (L < 20)
            {
                throw new InvalidOperationException("Approximation not possible with less than 20 values!");
            }

            double[] wk = new double[L + 1];
            double[] tmp = new double[L + 1];
            int R = L / 3;

            for (int i = 0; i <= L; i++)
            {
                wk[i] = 1;
            }
            PronyApproximation(Ik, wk, R, L, out d0, out M, out zi, out di);
            if (twostep)
            {
                CalcApproximateCurrent(L, d0, M, zi, di, out tmp);
                for (int i = 0; i <= L; i++)
                {
                    wk[i] = 1 / (Math.Abs(tmp[i]) + IE0);
                }
                PronyApproximation(Ik, wk, R, L, out d0, out M, out zi, out di);
            }
        }

        /// <summary>
        /// Approximates the current
        /// </summary>
        public static void ExponentialApproximation(
                double[] Ik, int L, double IE0,
                out double d0, out int M, out Vector zi, out Vector di,
                bool twostep)
        {
            // Averages the samples in blocks of g = max(1, L/20), so the fit sees NSch = L/g
            // points, which is between 20 and 39 for L ≥ 20; for example, L = 100 gives g = 5 and
            // NSch = 20. The fitted ratios and amplitudes are then mapped back to one-sample
            // spacing.
            double[] dIk = new double[L + 1];
            double x;

            int g = Math.Max(1, L / 20);
            int NSch = L / g;

            // The m = L − g·NSch leftover samples lead the record (L = 101 and g = 5 give m = 1).
            // Samples 0..m go into dIk[0], and each block n covers g samples ending at n·g + m.
            int m = L - g * NSch;
            double davg = 0;
            for (int i = 0; i <= m; i++)
            {
                davg = davg + Ik[i];
            }
            dIk[0] = davg / g;

            for (int n = 1; n <= NSch; n++)
            {
                davg = 0;
                for (int k = (n - 1) * g + m + 1; k <= (n * g + m); k++)
                {
                    davg = davg + Ik[k];
                }
                dIk[n] = davg / g;
            }
            BasicExponentialApproximation(dIk, NSch, IE0, out d0, out M, out zi, out di, twostep);

            for (int i = 1; i <= M; i++)
            {
                // A block-to-block ratio equals zi^g, so taking the g-th root restores the
                // per-sample ratio.
                zi[i] = Math.Exp(Math.Log(zi[i]) / g);
                davg = 0;
                x = 1;
                for (int k = 0; k < g; k++)
                {
                    davg = davg + x;
                    x = x / zi[i];
                }
                // Block n averages di·zi^k over its g samples, which equals di·zi^(n·g+m)·davg/g
                // with davg = Σ zi^(−k) for k < g, and this line divides that factor out. For g =
                // 1 and m = 0, di stays unchanged. d0 needs no mapping because the average of a
                // constant is the constant.
                di[i] = di[i] * g * Math.Pow(zi[i], -m) / davg;
            }
        }

        /// <summary>
        /// Unused alternative slow conversion algorithm
        /// </summary>
        public static void CalcLaplace_slow(double[] Ik, int L, int Nf, Vector Freq, out ComplexVector Laplace, out double AbsTail)
        {
            // Gives the same result as CalcLaplace but evaluates cos and sin for every sample.
            Laplace = new ComplexVector(Nf);

            AbsTail = 0;
            double d0;
            int M;
            Vector zi;
            Vector di;

            ExponentialApproximation(Ik, L, iE0, out d0, out M, out zi, out di, true);

            for (int n = 1; n <= Nf; n++)
            {
                double omega = 2 * Math.PI * Freq[n];
                Complex lz = new Complex(Math.Cos((L + 1) * omega), -Math.Sin((L + 1) * omega));
                Complex nz = new Complex(1 - Math.Cos(omega), Math.Sin(omega));
                Complex quotient = lz / nz;
                Complex l = d0 * quotient;

                for (int i = 1; i <= M; i++)
                {
                    double fact = Math.Pow(zi[i], L + 1);

                    lz.Real = fact * Math.Cos((L + 1) * omega);
                    lz.Imag = -fact * Math.Sin((L + 1) * omega);

                    nz.Real = 1 - zi[i] * Math.Cos(omega);
                    nz.Imag = zi[i] * Math.Sin(omega);

                    quotient = lz / nz;
                    l += di[i] * quotient;
                }

                AbsTail = l.Abs();
                for (int k = 0; k <= L; k++)
                {
                    l.Real += (Ik[k] * Math.Cos(omega * k));
                    l.Imag -= (Ik[k] * Math.Sin(omega * k));
                }
                Laplace[n] = l;
            }
        }


        public static void CalcLaplace(double[] Ik, int L, int Nf, Vector Freq, out ComplexVector Laplace, out double AbsTail)
        {
            // For each of the Nf frequencies, computes Σ Ik[k]·e^(−iωk) over k = 0..L with ω =
            // 2πf, plus the fitted model summed from k = L+1 to infinity. The tail uses the
            // closed-form geometric sums d0·e^(−iω(L+1))/(1 − e^(−iω)) and
            // di·zi^(L+1)·e^(−iω(L+1))/(1 − zi·e^(−iω)). AbsTail is overwritten per frequency and
            // ends up holding the last frequency's tail magnitude.
            Laplace = new ComplexVector(Nf);

            AbsTail = 0;
            ExponentialApproximation(Ik, L, iE0, out double d0, out int M, out Vector zi, out Vector di, true);
            
            for (int n = 1; n <= Nf; n++)
            {
                double omega = 2 * Math.PI * Freq[n];
                Complex lz = new Complex(Math.Cos((L + 1) * omega), -Math.Sin((L + 1) * omega));
                Complex nz = new Complex(1 - Math.Cos(omega), Math.Sin(omega));
                Complex quotient = lz / nz;
                Complex l = d0 * quotient;

                for (int i = 1; i <= M; i++)
                {
                    double fact = Math.Pow(zi[i], L + 1);

                    lz.Real = fact * Math.Cos((L + 1) * omega);
                    lz.Imag = -fact * Math.Sin((L + 1) * omega);

                    nz.Real = 1 - zi[i] * Math.Cos(omega);
                    nz.Imag = zi[i] * Math.Sin(omega);

                    quotient = lz / nz;
                    l += di[i] * quotient;
                }

                AbsTail = l.Abs();

                // kReal + i·kImag holds e^(−iωk) and is advanced by one complex multiplication per
                // sample instead of evaluating cos and sin at each k.
                double kReal = 1;
                double kImag = 0;
                double cosW = Math.Cos(omega);
                double sinW = -Math.Sin(omega);
                for (int k = 0; k <= L; k++)
                {
                    l.Real += (Ik[k] * kReal);
                    l.Imag += (Ik[k] * kImag);

                    var newKReal = kReal * cosW - kImag * sinW;
                    kImag = kReal * sinW + kImag * cosW;
                    kReal = newKReal;
                }
                Laplace[n] = l;
            }
        }


        /// <summary>
        /// Applies an internal filter signal.
        /// </summary>
        /// <param name="currents">Array of inout currents</param>
        public static void FilterSignal(ref double[] currents)
        {
            // Smooths in place in one forward pass, leaving currents[0] as it is. Each later value
            // blends the already smoothed previous value with the raw one, giving weight Qm to the
            // raw value. qmin is the smallest positive relative drop seen, starting at 1 and never
            // below 0.01, and Qm moves 1% per sample toward it. For example, 100 then 90 gives Q =
            // 0.1, Qm = 0.991 and a result of 90.09.
            double Q = 0;
            double qmin = 1;
            double Qm = 1;
            for (int i = 1; i < currents.Length; i++)
            {
                // After a zero previous value, Q keeps its last value, and rises give Q ≤ 0, which
                // leaves qmin unchanged.
                if (currents[i - 1] != 0)
                {
                    Q = (currents[i - 1] - currents[i]) / currents[i - 1];
                }
                if (Q > 0 && Q < qmin)
                {
                    qmin = Math.Max(0.01, Q);
                }
                Qm = Qm * 0.99 + qmin * 0.01;
                currents[i] = currents[i - 1] * (1 - Qm) + currents[i] * Qm;
            }
        }

    }
}
