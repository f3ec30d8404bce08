using System;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    public class QuadMatrix
    {
        private double[,] quadMatrix;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="n"></param>
        public QuadMatrix(int n)
        {
            // Storage is zero-based, while the indexer is one-based from 1 to n.
            quadMatrix = new double[n, n];
        }

        /// <summary>
        /// Makes a deep element copy, so decomposing the copy leaves A unchanged.
        /// </summary>
        public QuadMatrix(QuadMatrix A)
        {
            int n = A.Dimension;

            //napravi matricu na koju se kopira
            this.quadMatrix = new double[n, n];

            for (int i = 1; i <= n; i++)
            {
                for (int j = 1; j <= n; j++)
                {
                    this[i, j] = A[i, j];
                }
            }
        }

        /// <summary>
        /// Dimenzija kvadratne matrice
        /// </summary>
        public int Dimension
        {
            get { return quadMatrix.GetLength(0); }
        }

        /// <summary>
        /// Indekser matrice
        /// </summary>
        /// <param name="row">Indeks reda</param>
        /// <param name="column">Indeks kolone</param>
        /// <returns></returns>
        public double this[int row, int column]
        {
            get
            {
                //one based array
                return quadMatrix[row - 1, column - 1];
            }
            set
            {
                quadMatrix[row - 1, column - 1] = value;
            }
        }

        /// <summary>
        /// Množi matricu sa vektorom
        /// </summary>
        /// <param name="A">Matrica</param>
        /// <param name="b">Vektor</param>
        /// <returns>Proizvod Ab</returns>
        public static Vector MatixMultiply(QuadMatrix A, Vector b)
        {

            int n = A.Dimension;

            // Throws instead of padding when sizes differ.
            if (b.Dimension != n)
            {
                throw new InvalidOperationException("QuadMatrix.MatixMultiply: dimension error");
            }

            Vector result = new Vector(n);

            for (int i = 1; i <= n; i++)
            {
                // Each entry is cleared before accumulating, so the result does not depend on
                // Vector's initial contents.
                result[i] = 0.0;
                for (int j = 1; j <= n; j++)
                {
                    result[i] += A[i, j] * b[j];
                }
            }
            return result;
        }

        /// <summary>
        /// Izvodi dekompoziciju kvadratne (n x n) matrice u prvom parametru
        /// DLU[1..N, 1..N] = PLU pomoću djelomičnine (sa vodećim elementima)
        /// </summary>
        /// <param name="A">Sistem jednačina jedne dimenzije</param>
        /// <param name="index">Rezultat je niz cijelih brojeva koji kodiraju izmjene redova</param>
        /// <returns> False ukoliko je A regularana</returns>
        /// 
        /// <remarks>
        /// DLU recompozicija vraća vrijednosti LU matrice u arrayu A
        /// array "index" je rezultat izmjena redova
        /// djelomičnin (poluprečnik = 1) sa vodećim elementima pornalaženja skaliranih elemenata
        /// algoritam je raađen u skladu sa Numerical Recipes in C, 2nd ed.(page 48)
        /// </remarks>
        public static bool LUDecomposition(QuadMatrix A, out int[] index)
        {
            bool singular;
            // Uses the full dimension. The singular flag is both returned and passed out.
            LUDecomposition(A, A.Dimension, out index, out singular);
            return singular;
        }

        /// <summary>
        /// Izvodi dekompoziciju kvadratne (n x n) matrice u prvom parametru
        /// DLU[1..N, 1..N] = PLU pomoću djelomičnine (sa vodećim elementima)
        /// </summary>
        /// <param name="A">Sistem jednačina jedne dimenzije</param>
        /// <param name="n">Dimenzija matrice</param>
        /// <param name="indx">Rezultat je niz cijelih brojeva koji kodiraju izmjene redova</param>
        /// <param name="singular">True ukoliko je A singularna</param>
        /// 
        /// <remarks>
        /// DLU recompozicija vraća vrijednosti LU matrice u arrayu A
        /// array "indx" je rezultat izmjena redova
        /// djelomičnin (poluprečnik = 1) sa vodećim elementima pornalaženja skaliranih elemenata
        /// algoritam je raađen u skladu sa Numerical Recipes in C, 2nd ed.(page 48)
        /// </remarks>
        public static void LUDecomposition(QuadMatrix A, int n, out int[] indx, out bool singular)
        {
            #region Varijable

            int imax = 0;
            int i,j, k;
            double big, dum, sum;
            // Holds the reciprocal of each row's largest magnitude, used for scaled partial
            // pivoting.
            Vector vv = new Vector(n);

            // Sized n+1 so entries 1..n can be used one-based. Entry 0 is never set.
            indx = new int[n + 1];
            singular = false;

            #endregion

            #region Search for big element

            // An all-zero row ends the scan early and skips the whole decomposition.
            for (i = 1; i <= n && !singular; i++)
            {
                big = 0.0;
                for (j = 1; j <= n; j++)
                {
                    if (Math.Abs(A[i, j]) > big)
                        big = Math.Abs(A[i, j]);
                }

                //Matrica je singularna
                singular = (big == 0.0);
                if (!singular)
                    vv[i] = 1.0 / big;
            }
            #endregion

            #region LU decomposition

            if (!singular)
            {
                for (j = 1; j <= n; j++)
                {
                    if (j > 1)
                    {
                        // Forms the U entries above the diagonal in column j from the rows already
                        // finished.
                        for (i = 1; i < j; i++)
                        {
                            sum = A[i, j];
                            if (i > 1)
                            {
                                for (k = 1; k < i; k++)
                                {
                                    sum -= A[i, k] * A[k, j];
                                }
                                A[i, j] = sum;
                            }
                        }
                    }

                    big = 0.0;
                    imax = j;
                    for (i = j; i <= n; i++)
                    {
                        sum = A[i, j];
                        if (j > 1)
                        {
                            for (k = 1; k < j; k++)
                            {
                                sum -= A[i, k] * A[k, j];
                            }
                            A[i, j] = sum;
                        }

                        // The scaled magnitude selects the pivot, so rows with large entries do
                        // not win just by scale.
                        dum = vv[i] * Math.Abs(sum);
                        if (dum > big)
                        {
                            big = dum;
                            imax = i;
                        }
                    }

                    //Mora biti nenula da bi bila regularna
                    if (big == 0.0)
                    {
                        singular = true;
                    }

                    if (j != imax)
                    {
                        for (k = 1; k <= n; k++)
                        {
                            dum = A[imax, k];
                            A[imax, k] = A[j, k];
                            A[j, k] = dum;
                        }
                        // Only the scale of the pivot row moves to slot imax. Row j's scale is
                        // finished and is not needed again.
                        vv[imax] = vv[j];
                    }
                    indx[j] = imax;
                    if (j != n)
                    {
                        // Pivots below 1e-200 in magnitude count as zero. The diagonal is set to
                        // 1e-200 so the reciprocal stays finite, and singular is raised.
                        if (Math.Abs(A[j,j]) < 1e-200)
                        {
                            A[j, j] = 1e-200;
                            singular = true;
                        }
                        dum = 1.0 / A[j, j];
                        // Divides the entries below the diagonal by the pivot, giving the L
                        // multipliers.
                        for (i = j + 1; i <= n; i++)
                            A[i, j] *= dum;
                    }
                }

                // The last diagonal is checked separately, since the loop never divides by it.
                if (Math.Abs(A[n, n]) < 1e-200)
                {
                    A[n, n] = 1e-200;
                    singular = true;
                }

            }

            #endregion
        }

        /// <summary>
        /// Expects A and index exactly as left by LUDecomposition. The vector b is overwritten with
        /// the solution.
        /// </summary>
        public static void LUBacksubstitution(QuadMatrix A, int[] index, Vector b)
        {
            LUBacksubstitution(A, A.Dimension, index, b);
        }

        public static void LUBacksubstitution(QuadMatrix A, int n, int[] index, Vector b)
        {
            int i, ii, ll, j;
            double sum;

            ii = 0;
            for (i = 1; i <= n; i++)
            {
                // Undoes the pivoting by applying the recorded row swaps to b in decomposition
                // order.
                ll = index[i];
                sum = b[ll];
                b[ll] = b[i];

                // The variable ii marks the first nonzero entry of b. Terms before it are zero, so
                // the forward pass skips them.
                if (ii != 0)
                {
                    for (j = ii; j <= i - 1; j++)
                        sum -= A[i, j] * b[j];
                }
                else if (sum != 0.0)
                    ii = i; 	/* nonzero value, where encountered, is stored */
                b[i] = sum;
            }

            // Back-substitution with U, from the last row upward. It divides by the diagonal,
            // which the decomposition keeps nonzero.
            for (i = n; i >= 1; i--)
            {
                sum = b[i];
                if (i < n)
                {
                    for (j = i + 1; j <= n; j++)
                        sum -= A[i, j] * b[j];
                }

                b[i] = (sum / A[i, i]);
            }
        }

        public static bool SolveLinearEquation(QuadMatrix A, Vector b, out Vector x)
        {
            if (A.Dimension != b.Dimension)
            {
                throw new InvalidOperationException("QuadMatrix.SolveLinearEquation: dimension error");
            }

            int[] index;
            // Decomposes a copy, so the caller's A keeps its values.
            QuadMatrix _tempMatrix = new QuadMatrix(A);

            // The solution is built in a copy of b, leaving the caller's b untouched.
            x = new Vector(b);

            bool singular = LUDecomposition(_tempMatrix, out index);

            // When singular, x is returned holding a copy of b, not a solution. Callers must check
            // the returned flag.
            if (!singular)
            {
                LUBacksubstitution(_tempMatrix, index, x);
            }
            return singular;
        }
    }
}
