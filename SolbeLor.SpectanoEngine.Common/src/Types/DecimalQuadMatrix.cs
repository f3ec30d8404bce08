/*
 * Holds a square matrix of decimal values with 1-based indexing and solves linear systems in
 * decimal arithmetic. SolveLinearEquation works on copies of the matrix and the right-hand side.
 * LUDecomposition factors the copied matrix in place with row scaling and partial pivoting,
 * filling a pivot index array. LUBacksubstitution then needs both the factored matrix and that
 * array to turn the copied vector into the solution. MatixMultiply computes a matrix-vector
 * product. Decimal overflow in any of these throws OverflowException rather than yielding
 * infinity.
 */
using System;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    public class DecimalQuadMatrix
    {
        /// <summary>
        /// 0-based storage behind the 1-based indexer; its first dimension is the Dimension.
        /// </summary>
        private decimal[,] quadMatrix;

        public DecimalQuadMatrix(int n)
        {
            quadMatrix = new decimal[n, n];
        }

        /// <summary>
        /// Copies each entry into a new array so the factoring in SolveLinearEquation leaves the
        /// caller's storage untouched.
        /// </summary>
        public DecimalQuadMatrix(DecimalQuadMatrix A)
        {
            int n = A.Dimension;
            quadMatrix = new decimal[n, n];
            for (int i = 1; i <= n; i++)
            {
                for (int j = 1; j <= n; j++)
                {
                    this[i, j] = A[i, j];
                }
            }
        }

        public int Dimension
        {
            get { return quadMatrix.GetLength(0); }
        }

        public decimal this[int row, int column]
        {
            get
            {
                return quadMatrix[row - 1, column - 1];
            }
            set
            {
                quadMatrix[row - 1, column - 1] = value;
            }
        }

        /// <summary>
        /// c[k] is the sum of A[k,j]*b[j] over j; a length mismatch throws before any arithmetic.
        /// </summary>
        public static DecimalVector MatixMultiply(DecimalQuadMatrix A, DecimalVector b)
        {
            int n = A.Dimension;
            if (b.Dimension != n)
            {
                throw new InvalidOperationException("QuadMatrix.MatixMultiply: dimension error");
            }
            DecimalVector c = new DecimalVector(n);
            for (int k = 1; k <= n; k++)
            {
                c[k] = 0;
                for (int j = 1; j <= n; j++)
                {
                    c[k] = c[k] + A[k, j] * b[j];
                }
            }
            return c;
        }

        /// <summary>
        /// Factors A in place into L below the diagonal, with an implied unit diagonal, and U on
        /// and above it, for the row-permuted A. index[j] is the row swapped into position j, and
        /// index[0] is unused. Returns true on failure: an all-zero row, a column without a nonzero
        /// candidate, or a zero pivot.
        /// </summary>
        private static bool LUDecomposition(DecimalQuadMatrix A, out int[] index)
        {
            int i, j, k;
            int Imax = 0;
            decimal sum, dum, max, amax;
            bool fail = false;
            // Smallest positive decimal, 1e-28, put in place of a zero pivot so that 1 / pivot
            // does not throw DivideByZeroException.
            decimal TINY = 0.0000000000000000000000000001m;
            int n = A.Dimension;
            index = new int[n + 1];
            // vv[i] = 1 / (largest absolute entry of row i); row [5, -10] gives 0.1. An all-zero
            // row ends the loop with failure and skips the factoring.
            DecimalVector vv = new DecimalVector(n);
            i = 0;
            while (i < n && !fail)
            {
                i++;
                amax = 0.0m;
                j = 1;
                for (; j <= n; j++)
                {
                    if ((max = Math.Abs(A[i, j])) > amax)
                    {
                        amax = max;
                    }
                }
                fail = (amax == 0.0m);
                if (!fail)
                {
                    vv[i] = 1.0m / amax;
                }
            }
            if (!fail)
            {
                j = 1;
                for (; j <= n; j++)
                {
                    // For rows above the diagonal, subtract the products of finished L and U
                    // entries; row 1 stays as it is.
                    if (j > 1)
                    {
                        i = 1;
                        for (; i <= j - 1; i++)
                        {
                            sum = A[i, j];
                            if (i > 1)
                            {
                                k = 1;
                                for (; k <= i - 1; k++)
                                {
                                    sum -= A[i, k] * A[k, j];
                                }
                                A[i, j] = sum;
                            }
                        }
                    }
                    amax = 0.0m;
                    // Starting at j means no swap happens when every candidate is zero.
                    Imax = j;
                    i = j;
                    for (; i <= n; i++)
                    {
                        sum = A[i, j];
                        if (j > 1)
                        {
                            k = 1;
                            for (; k <= j - 1; k++)
                            {
                                sum -= A[i, k] * A[k, j];
                            }
                            A[i, j] = sum;
                        }
                        // Candidates are scored by absolute value times their row's scale: column
                        // [1, 4] with vv = [0.5, 0.25] scores 0.5 and 1.0, so row 2 becomes the
                        // pivot.
                        if ((dum = vv[i] * Math.Abs(sum)) > amax)
                        {
                            amax = dum;
                            Imax = i;
                        }
                    }
                    if (amax == 0.0m)
                    {
                        fail = true;
                    }
                    // Swaps entire rows, finished L entries included, and carries the row's scale
                    // factor along.
                    if (j != Imax)
                    {
                        k = 1;
                        for (; k <= n; k++)
                        {
                            dum = A[Imax, k];
                            A[Imax, k] = A[j, k];
                            A[j, k] = dum;
                        }
                        vv[Imax] = vv[j];
                    }
                    index[j] = Imax;
                    // Entries below the pivot are divided by it to become L's multipliers; the
                    // last column has none.
                    if (j != n)
                    {
                        if (A[j, j] == 0.0m)
                        {
                            A[j, j] = TINY;
                            fail = true;
                        }
                        dum = 1 / A[j, j];
                        i = j + 1;
                        for (; i <= n; i++)
                        {
                            A[i, j] *= dum;
                        }
                    }
                }
                // The last pivot is used only as a divisor in back substitution, so it is checked
                // here too.
                if (A[n, n] == 0.0m)
                {
                    A[n, n] = TINY;
                    fail = true;
                }
            }
            return fail;
        }

        /// <summary>
        /// Overwrites b with the solution. First it replays the swaps in index and solves L y = b
        /// with a unit diagonal, starting the sums at ii, the first nonzero entry. Then it solves U
        /// x = y from the last row up.
        /// </summary>
        private static void LUBacksubstitution(DecimalQuadMatrix A, int[] index, DecimalVector b)
        {
            int i;
            decimal sum;
            int n = A.Dimension;
            int ii = 0;

            for (int j = 1; j <= n; j++)
            {
                i = index[j];
                sum = b[i];
                b[i] = b[j];
                if (ii != 0)
                {
                    for (int k = ii; k <= j - 1; k++)
                    {
                        sum -= A[j, k] * b[k];
                    }
                }
                else if (sum != 0.0m)
                {
                    ii = j;
                }
                b[j] = sum;
            }

            for (int j = n; j >= 1; j--)
            {
                sum = b[j];
                if (j < n)
                {
                    for (int k = j + 1; k <= n; k++)
                    {
                        sum = sum - A[j, k] * b[k];
                    }
                }
                b[j] = sum / A[j, j];
            }
        }

        /// <summary>
        /// Returns true if factoring fails, in which case x is just a copy of b. A is never
        /// modified because the factoring uses a copy. Throws when the dimensions differ.
        /// </summary>
        public static bool SolveLinearEquation(DecimalQuadMatrix A, DecimalVector b, out DecimalVector x)
        {
            if (A.Dimension != b.Dimension)
            {
                throw new InvalidOperationException("QuadMatrix.SolveLinearEquation: dimension error");
            }
            int[] index;
            DecimalQuadMatrix a = new DecimalQuadMatrix(A);
            x = new DecimalVector(b);
            bool fail = LUDecomposition(a, out index);
            if (!fail)
            {
                LUBacksubstitution(a, index, x);
            }
            return fail;
        }
    }
}
