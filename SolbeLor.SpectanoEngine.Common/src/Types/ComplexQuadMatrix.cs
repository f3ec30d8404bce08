/*
 * Holds a square matrix of Complex values addressed with 1-based row and column indices, and
 * solves linear systems with it. SolveLinearEquation copies the matrix and right-hand side. It
 * factors the copied matrix in place with LUDecomposition, using row scaling and partial pivoting.
 * LUBacksubstitution then uses those factors and the recorded row swaps to overwrite the copied
 * vector with the solution. The two private steps share the factored matrix and the pivot index
 * array, so they must run in that order. MatrixMultiply forms the product of the matrix with a
 * vector.
 */
using System;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    public class ComplexQuadMatrix
    {
        /// <summary>
        /// Backing store with 0-based indices; the indexer shifts by one, and the length of the
        /// first dimension is the Dimension.
        /// </summary>
        private Complex[,] complexQuadMatrix;

        public ComplexQuadMatrix(int n)
        {
            complexQuadMatrix = new Complex[n, n];
        }

        /// <summary>
        /// Every entry is copied into a newly allocated array, so factoring the copy does not write
        /// into A's storage.
        /// </summary>
        public ComplexQuadMatrix(ComplexQuadMatrix A)
        {
            int n = A.Dimension;
            complexQuadMatrix = new Complex[n, n];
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
            get { return complexQuadMatrix.GetLength(0); }
        }

        /// <summary>
        /// Indices run from 1 to Dimension; row or column 0 maps to -1, and the array access then
        /// throws IndexOutOfRangeException.
        /// </summary>
        public Complex this[int row, int column]
        {
            get
            {
                return complexQuadMatrix[row - 1, column - 1];
            }
            set
            {
                complexQuadMatrix[row - 1, column - 1] = value;
            }
        }

        /// <summary>
        /// Builds c with c[k] = sum over j of A[k,j]*b[j]; a vector of another length throws before
        /// any work is done.
        /// </summary>
        public static ComplexVector MatrixMultiply(ComplexQuadMatrix A, ComplexVector b)
        {
            int n = A.Dimension;
            if (b.Dimension != n)
            {
                throw new InvalidOperationException("Qmatrix.Matix_multiply: dimension error");
            }
            ComplexVector c = new ComplexVector(n);
            for (int k = 1; k <= n; k++)
            {
                c[k] = new Complex();
                for (int j = 1; j <= n; j++)
                {
                    c[k] += A[k, j] * b[j];
                }
            }
            return c;
        }

        /// <summary>
        /// Factors A in place: afterwards the entries below the diagonal hold L, whose unit
        /// diagonal is not stored, and those on and above it hold U, for the row-permuted A.
        /// index[j] records the row swapped into position j, and index[0] is unused. Returns true
        /// on failure: an all-zero row, a column with no nonzero pivot candidate, or a zero pivot.
        /// </summary>
        private static bool LUDecomposition(ComplexQuadMatrix A, out int[] index)
        {
            int i, j, k;
            int Imax = 0;
            Complex sum, dum;
            double amax, max;
            bool fail = false;
            int n = A.Dimension;
            index = new int[n + 1];
            // vv[i] holds 1 / (largest absolute entry of row i), so pivot candidates are compared
            // relative to their own row; row [2, -8] gives vv = 0.125. An all-zero row stops this
            // loop and skips factoring.
            Vector vv = new Vector(n);
            i = 0;
            while (i < n && !fail)
            {
                i++;
                amax = 0.0;
                j = 1;
                for (; j <= n; j++)
                {
                    if ((max = A[i, j].Abs()) > amax)
                    {
                        amax = max;
                    }
                }
                fail = (amax == 0.0);
                if (!fail)
                {
                    vv[i] = 1.0 / amax;
                }
            }
            if (!fail)
            {
                j = 1;
                for (; j <= n; j++)
                {
                    // Upper part of column j: for each i < j, subtract the products of the
                    // finished row i of L with column j of U; row 1 needs no change.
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
                    // Entries from row j down are reduced the same way, and the one with the
                    // largest scaled size becomes the pivot. For example, column [1, 4] with vv =
                    // [0.5, 0.25] scores 0.5 and 1.0, so row 2 is chosen.
                    amax = 0.0;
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
                        if ((max = vv[i] * sum.Abs()) > amax)
                        {
                            amax = max;
                            Imax = i;
                        }
                    }
                    // No nonzero candidate: failure is marked and row j is kept, so no swap
                    // happens.
                    if (amax == 0.0)
                    {
                        fail = true;
                        Imax = j;
                    }
                    // Whole rows are swapped, including finished L entries, and the row's scale
                    // factor moves with it; vv[j] is not read again, so it is left as is.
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
                    // Recorded so LUBacksubstitution can replay the same swaps on the right-hand
                    // side.
                    index[j] = Imax;
                    if (j != n)
                    {
                        // A zero pivot is replaced with a tiny value so the division below is
                        // defined, and failure is still reported.
                        if (A[j, j] == new Complex(0.0, 0.0))
                        {
                            A[j, j] = new Complex(1e-200, 0.0);
                            fail = true;
                        }
                        // Dividing the entries below the pivot turns them into the multipliers of
                        // L.
                        dum = 1.0 / A[j, j];
                        i = j + 1;
                        for (; i <= n; i++)
                        {
                            A[i, j] *= dum;
                        }
                    }
                }
                // The last pivot is not divided by inside the loop, but back substitution divides
                // by it, so it gets the same check.
                if (A[n, n] == new Complex(0.0, 0.0))
                {
                    A[n, n] = new Complex(1e-200, 0.0);
                    fail = true;
                }
            }
            return fail;
        }

        /// <summary>
        /// Overwrites b with the solution using the factors from LUDecomposition. The forward pass
        /// applies the swaps in indx and solves L y = b with L's unit diagonal. The backward pass
        /// then solves U x = y.
        /// </summary>
        private static void LUBacksubstitution(ComplexQuadMatrix A, int[] indx, ComplexVector b)
        {
            int i;
            Complex sum;
            int n = A.Dimension;
            int ii = 0;

            for (int j = 1; j <= n; j++)
            {
                // Replays the pivoting by taking the entry from row indx[j] and moving b[j] into
                // its place.
                i = indx[j];
                sum = b[i];
                b[i] = b[j];
                // ii marks the first nonzero value; every entry before it is zero, so those terms
                // are skipped in later sums.
                if (ii != 0)
                {
                    for (int k = ii; k <= j - 1; k++)
                    {
                        sum -= A[j, k] * b[k];
                    }
                }
                else if (sum != new Complex())
                {
                    ii = j;
                }
                b[j] = sum;
            }

            // Back substitution from the last row up, using the U part on and above the diagonal.
            for (int j = n; j >= 1; j--)
            {
                sum = b[j];
                if (j < n)
                {
                    for (int k = j + 1; k <= n; k++)
                    {
                        sum -= A[j, k] * b[k];
                    }
                }
                b[j] = sum / A[j, j];
            }
        }

        /// <summary>
        /// Returns true when factoring fails, and x is then an unchanged copy of b. The work is
        /// done on copies, so A is not modified. Throws when the dimensions differ.
        /// </summary>
        public static bool SolveLinearEquation(ComplexQuadMatrix A, ComplexVector b, out ComplexVector x)
        {
            if (A.Dimension != b.Dimension)
            {
                throw new InvalidOperationException("ComplexQuadMatrix.SolveLinearEquation: dimension error");
            }
            int[] index;
            ComplexQuadMatrix a = new ComplexQuadMatrix(A);
            x = new ComplexVector(b);
            bool fail = LUDecomposition(a, out index);
            if (!fail)
            {
                LUBacksubstitution(a, index, x);
            }
            return fail;
        }
    }
}
