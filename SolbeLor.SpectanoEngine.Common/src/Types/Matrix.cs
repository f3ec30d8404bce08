using System;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    /// <summary>
    /// Matrix class
    /// Stores matrix in a two-dimensional array with access by rows and columns
    /// Template matrix, we can construct matrix of basic type
    /// </summary>
    public class Matrix<T> where T : struct
    {
        /// <summary>
        /// Internal matrix data
        /// </summary>
        protected T[,] matrixData;

        /// <summary>
        /// Create matrix with given row , col
        /// </summary>
        /// <param name="rows">Matrix rows</param>
        /// <param name="cols">Matrix columns</param>
        public Matrix(int rows, int cols)
        {
            // Storage is zero-based, while the indexer below is one-based.
            matrixData = new T[rows, cols];
        }

        /// <summary>
        /// Access matrix element by index
        /// </summary>
        /// <param name="row">Index of row to access</param>
        /// <param name="col">Index of column to access</param>
        /// <returns>Value</returns>
        public T this[int row, int col]
        {
            get
            {
                // The indexer is one-based: [1,1] reads storage [0,0]. Index 0 or RowCount+1
                // throws.
                return matrixData[row - 1, col - 1];
            }
            set
            {
                // Uses the same one-based shift as the getter.
                matrixData[row - 1, col - 1] = value;
            }
        }

        /// <summary>
        /// Number of rows in matrix
        /// </summary>
        public int RowCount
        {
            get { return matrixData.GetLength(0); }
        }

        /// <summary>
        /// Number of columns in matrix
        /// </summary>
        public int ColumnCount
        {
            get { return matrixData.GetLength(1); }
        }

        /// <summary>
        /// Get value from matrix in safety mode
        /// </summary>
        /// <param name="row">Row to access</param>
        /// <param name="col">Column to access</param>
        /// <returns>Value from matrix</returns>
        /// <remarks>
        /// If index is out of range function will return zero value of type T
        /// </remarks>        
        public T GetValue(int row, int col)
        {
            // Bounds are checked in one-based terms, so row 0 or col 0 yields default(T) instead
            // of throwing.
            if ((row > 0) && (row <= RowCount) &&
                (col > 0) && (col <= ColumnCount))
            {
                return this[row, col];
            }
            // For numeric T this is zero, so reads outside the matrix behave like zero padding.
            return default(T);
        }

        /// <summary>
        /// Get one row as array
        /// </summary>
        /// <param name="row">Row number to access</param>
        /// <returns>Generic array</returns>
        public T[] GetRow(int row)
        {
            // Unlike the indexer, GetRow takes a zero-based row index directly into storage.
            int noCols = matrixData.GetLength(1);

            T[] result = new T[noCols];

            for (int col = 0; col < noCols; col++)
            {
                result[col] = matrixData[row, col];
            }
            return result;
        }

        /// <summary>
        /// Get one column as array
        /// </summary>
        /// <param name="col">Column index to get</param>
        /// <returns>One column as array</returns>
        public T[] GetColumn(int col)
        {
            // GetColumn also takes a zero-based column index.
            int noRows = matrixData.GetLength(0);

            T[] result = new T[noRows];

            for (int row = 0; row < noRows; row++)
            {
                result[row] = matrixData[row, col];
            }
            return result;
        }

        /// <summary>
        /// Set all values in row by given value
        /// </summary>
        /// <param name="row">Row number to set</param>
        /// <param name="value">Value to set</param>
        public void SetValuesInRow(int row, T value)
        {
            // SetValuesInRow indexes storage directly, so the row number is zero-based.
            int noCols = ColumnCount;
            for (int col = 0; col < noCols; col++)
            {
                matrixData[row, col] = value;
            }
        }

        /// <summary>
        /// Set all values in column by given value
        /// </summary>
        /// <param name="column">Column number to set</param>
        /// <param name="value">Values to set</param>
        public void SetValuesInColumn(int column, T value)
        {
            // The column number here is zero-based as well.
            int noRows = RowCount;
            for (int row = 0; row < noRows; row++)
            {
                matrixData[row, column] = value;
            }
        }

        /// <summary>
        /// Set given value to all elements in matrix
        /// </summary>
        /// <param name="value">Value to set</param>
        public void SetAllValues(T value)
        {
            int noRows = RowCount;
            int noCols = ColumnCount;
            
            for (int row = 0; row < noRows; row++)
            {
                for (int col = 0; col < noCols; col++)
                {
                    matrixData[row, col] = value;
                }
            }
        }
    }
}
