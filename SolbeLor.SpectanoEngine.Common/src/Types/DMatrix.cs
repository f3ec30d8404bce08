using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    /// <summary>
    /// DMatrix class.In constructor matrix has size 1x1, with dimension (0,0)
    /// setting any row or column value will add additional elements <c>rows</c>
    /// or <c>column</c>.
    /// </summary>
    public class DMatrix
    {
        /// <summary>
        /// number of rows in matrix
        /// </summary>
        private int rows = 1;

        /// <summary>
        /// number of columns in matrix
        /// </summary>
        private int columns = 1;

        /// <summary>
        /// Internal matrix representation
        /// </summary>
        private List<List<double>> matrixData = new List<List<double>>();


        /// <summary>
        /// Create matrix
        /// </summary>
        public DMatrix()
        {
            //create first row        
            matrixData.Add(new List<double>());
            // A new DMatrix always holds one zero element, matching rows = columns = 1.
            matrixData[0].Add(0.0);
        }

        /// <summary>
        /// Create matrix with specified size
        /// </summary>
        /// <param name="numRows">Number of rows</param>
        /// <param name="numCols">Number of columns</param>
        public DMatrix(int numRows, int numCols) : this ()
        {
            // The default constructor already made one row and one column, so only n-1 more are
            // added. A size of 0 or less leaves the 1x1 matrix, because AddRows ignores counts
            // below 1.
            AddRows(numRows - 1);
            AddColumns(numCols - 1);
        }

        /// <summary>
        /// Get or set matrix value by index 
        /// </summary>
        /// <param name="row">Index of row</param>
        /// <param name="col">Index of column</param>
        /// <returns></returns>
        public double this[int row, int col]
        {
            get
            {
                // Indices are zero-based. Reads outside the current size return 0.0 without
                // growing the matrix, so a DMatrix acts as an infinite zero-padded grid.
                if (row < rows && col < columns)
                    return matrixData[row][col];
                else
                    return 0.0;
            }

            set
            {
                //create new rows if needed
                if (row >= rows)
                {
                    // Writing past the edge grows the matrix. For example, writing [4,0] on a 2x2
                    // matrix adds 3 rows, making it 5x2.
                    AddRows(row - rows + 1);
                }

                //create new columns if needed
                if (col >= columns)
                {
                    // Rows are added before columns, so any new rows are widened too. Every row
                    // keeps the same length.
                    AddColumns(col - columns + 1);
                }

                matrixData[row][col] = value;
            }
        }

        /// <summary>
        /// Add number of rows to matrix
        /// </summary>
        /// <param name="numOfRows">Number of rows</param>
        /// <returns>Index of last new added rows</returns>
        public int AddRows(int numOfRows)
        {
            // Zero or negative counts change nothing and return -1 instead of an index.
            if (numOfRows < 1)
                return -1;

            for (int r = 0; r < numOfRows; r++)
            {
                List<double> newRow = new List<double>();
                // New rows are created at the current width so that all inner lists stay equal in
                // length.
                for (int c = 0; c < columns; c++)
                {
                    newRow.Add(0.0);
                }
                matrixData.Add(newRow);                    
            }            
            rows += numOfRows;
            // Returns the zero-based index of the last row. For example, adding 2 rows to 3 gives
            // 4.
            return rows - 1;
        }

        /// <summary>
        /// Adds number of columns to matrix
        /// </summary>
        /// <param name="numOfCols">Number of columns</param>
        /// <returns>Index of last added column</returns>
        public int AddColumns(int numOfCols)
        {
            if (numOfCols < 1)
                return -1;

            // Every existing row is widened, keeping the matrix rectangular.
            for (int r = 0; r < matrixData.Count; r++)
            {
                for (int c = 0; c < numOfCols; c++)
                {
                    matrixData[r].Add(0.0);
                }
            }
            columns += numOfCols;
            return columns - 1;
        }

        /// <summary>
        /// Set all values in given row. Other values are not changed.
        /// </summary>
        /// <param name="row">Row to set</param>
        /// <param name="value">Value for each column in given row</param>
        public void SetEveryValueInRow(int row, double value)
        {
            // The width is read once at the start. Writing through the indexer can grow the row
            // count, but never the width here.
            for (int c = 0; c < columns; c++)
            {
                this[row, c] = value;
            }
        }

        /// <summary>
        /// Set all values in given column. Other values are not changed.
        /// </summary>
        /// <param name="col">Column to set</param>
        /// <param name="value">Value for each row in given column</param>
        public void SetEveryValueInColumn(int col, double value)
        {
            // A column beyond the current width is created by the first write, padding all rows
            // with zeros.
            for (int r = 0; r < rows; r++)
            {
                this[r, col] = value;
            }
        }

        /// <summary>
        /// Set all values in matrix.
        /// </summary>
        /// <param name="value">Value for each element</param>
        public void SetEveryValue(double value)
        {
            for (int r = 0; r < rows; r++)
            {
                SetEveryValueInRow(r, value);
            }
        }

        /// <summary>
        /// Rows count of matrix
        /// </summary>
        public int RowsCount
        {
            get { return rows; }
        }

        /// <summary>
        /// Columns count of matrix
        /// </summary>
        public int ColumnsCount
        {
            get { return columns; }
        }

        /// <summary>
        /// LU matrix composition
        /// </summary>
        /// <param name="A">System of equations, decomposed in place</param>
        /// <param name="n">Number of rows and columns in <paramref name="A"/></param>
        /// <param name="index">The result array of integers who encode the row permutations from <paramref name="A"/></param>
        /// <param name="singular">True, if <paramref name="A"/> is singular</param>
        /// <returns>True, if <paramref name="A"/> is singular</returns>
        private static bool LUDecomposition(DMatrix A, int n, out int[] index, out bool singular)
        {
            #region Variables

            // Scratch value, reused for the absolute values, the scaled pivot test and row swaps.
            double obrTmp = 1.0;
            double vv;
            double dum;

            int imax = 0;
            int i;
            int j;
            int k;

            singular = false;

            index = new int[n + 1];
            // Holds 1/(largest absolute value) of each row, used to compare pivots on a common
            // scale.
            Vector vector= new Vector(n);
            #endregion

            #region Search for big element

            // Stops at the first all-zero row, since no scale can be formed and the matrix is
            // already singular.
            for (i = 1; i <= n && !singular; i++)
            {
                vv = 0.0;
                for (j = 1; j <= n; j++)
                {
                    obrTmp = Math.Abs(A[i, j]);
                    if (obrTmp > vv)
                        vv = obrTmp;
                }
                singular = (vv == 0.0);
                if (!singular)
                    vector[i] = 1.0 / vv;
            }
            #endregion

            #region LU decomposition

            if (!singular)
            {
                // Crout's method, column by column. Entries above the diagonal become U, and
                // entries below become L with an implicit unit diagonal.
                for (j = 1; j <= n; j++)
                {
                    if (j > 1)
                        for (i = 1; i <= j - 1; i++)
                        {
                            dum = A[i, j];
                            if (i > 1)
                            {
                                for (k = 1; k <= i - 1; k++)
                                    dum -= A[i, k] * A[k, j];
                                A[i, j] = dum;
                            }
                        }
                    vv = 0.0;
                    for (i = j; i <= n; i++)
                    {
                        dum = A[i, j];
                        if (j > 1)
                        {
                            for (k = 1; k <= j - 1; k++)
                                dum -= A[i, k] * A[k, j];
                            A[i, j] = dum;
                        }
                        // Each pivot candidate is weighted by its row scale. For example, 2 in a
                        // row whose largest element is 10 scores 0.2.
                        obrTmp = vector[i] * Math.Abs(dum);
                        if (obrTmp > vv)
                        {
                            vv = obrTmp;
                            imax = i;
                        }
                    }
                    if (vv == 0.0)
                    {
                        singular = true;
                    }
                    // The chosen pivot row is swapped into place. Its scale moves with it, but the
                    // old row j scale is not needed again.
                    if (j != imax)
                    {
                        for (k = 1; k <= n; k++)
                        {
                            obrTmp = A[imax, k];
                            A[imax, k] = A[j, k];
                            A[j, k] = obrTmp;
                        }
                        vector[imax] = vector[j];
                    }
                    // Records which row was swapped into position j. Back-substitution replays
                    // these swaps in the same order.
                    index[j] = imax;
                    if (j != n)
                    {
                        if (A[j, j] == 0.0)
                        {
                            // A zero pivot is replaced by a tiny value so the division below stays
                            // finite. The result is still reported as singular.
                            A[j, j] = 1e-200;
                            singular = true;
                        }
                        obrTmp = 1.0 / A[j, j];
                        for (i = j + 1; i <= n; i++)
                            A[i, j] *= obrTmp;
                    }
                }

                // The last pivot is never divided by inside the loop, so it gets its own check.
                if (A[n, n] == 0.0)
                {
                    A[n, n] = 1e-200;
                    singular = true;
                }

            }

            #endregion
            return singular;
        }

        #region Matrix operator overload

        /// <summary>
        /// Operator + between matrix 
        /// </summary>
        /// <param name="m1">First matrix</param>
        /// <param name="m2">Second matrix</param>
        /// <returns><paramref name="m1"/> + <paramref name="m2"/>Add</returns>
        public static DMatrix operator +(DMatrix m1, DMatrix m2)
        {
            //find maximal size for adding 
            int maxCols = Math.Max(m1.ColumnsCount,m2.ColumnsCount);
            // The sum takes the larger of each dimension. The missing cells of the smaller matrix
            // read as 0.0.
            int maxRows = Math.Max(m1.RowsCount,m2.RowsCount);

            DMatrix result = new DMatrix(maxRows, maxCols);
            
            for (int r = 0; r < maxRows; r++)
            {
                for (int c = 0; c < maxCols; c++)
                {
                    // Out-of-range reads on either operand return 0.0, so sizes need not match.
                    result[r, c] = m1[r, c] + m2[r, c];
                }
            }

            return result;
        }

        /// <summary>
        /// Operator * between matrix
        /// </summary>
        /// <param name="m1">First matrix</param>
        /// <param name="m2">Second matrix</param>
        /// <returns><paramref name="m1"/> * <paramref name="m2"/></returns>
        public static DMatrix operator *(DMatrix m1, DMatrix m2)
        {
            // Result size is m1 rows by m2 columns. The inner size is taken from m1, and m2 reads
            // past its rows count as zero.
            DMatrix result = new DMatrix(m1.RowsCount, m2.ColumnsCount);

            for (int rowRes = 0; rowRes < result.RowsCount; rowRes++)
            {
                //add multiple row of the first with col of the second
                for (int colRes = 0; colRes < result.ColumnsCount; colRes++)
                {
                    for (int mult = 0; mult < m1.ColumnsCount; mult++)
                    {
                        // Accumulates into the zero-filled result. This relies on the new matrix
                        // starting at 0.0.
                        result[rowRes, colRes] += m1[rowRes, mult] * m2[mult, colRes];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Operator * between matrix and scalar
        /// </summary>
        /// <param name="m1">Matrix</param>
        /// <param name="x">Scalar</param>
        /// <returns>Matrix <paramref name="m1"/> elements x</returns>
        public static DMatrix operator *(DMatrix m1, double x)
        {
            // Scalar multiplication commutes, so this delegates to the scalar-first form.
            return x * m1;
        }

        /// <summary>
        /// Operator * between scalar and matrix
        /// </summary>
        /// <param name="x">Scalar</param>
        /// <param name="m2">Matrix</param>
        /// <returns>Matrix <paramref name="m2"/> elements x</returns>
        public static DMatrix operator *(double x, DMatrix m2)
        {
            DMatrix result = new DMatrix(m2.RowsCount, m2.ColumnsCount);
            
            for (int r = 0; r < m2.RowsCount; r++)
            {
                for (int c = 0; c < m2.ColumnsCount; c++)
                {                    
                    result[r, c] = m2[r,c] * x;
                }
            }
            
            return result;
        }
        #endregion
    }
}
