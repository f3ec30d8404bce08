/*
 * A double vector with 1-based indexing that adds element-wise and scalar arithmetic to
 * Vector<double>. Every operation copies its left operand with the copy constructor and changes
 * only the copy, so the operands are left unchanged. Operations on two vectors check that their
 * lengths match first. Scalar operations need no check. Vector * Vector is a dot product that
 * returns a double, while Vector * double returns a new Vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    /// <summary>
    /// Real vector with 1-based indexing, used by the matrix solvers and the PDC/FDS converters.
    /// </summary>
    [Serializable]
    public class Vector : Vector<double>
    {
        public Vector(int n)
            : base(n)
        {
        }

        /// <summary>
        /// The base constructor clones the array, so later changes to the caller's array do not
        /// reach this vector.
        /// </summary>
        public Vector(params double[] d)
            : base(d)
        {
        }

        public Vector(Vector a)
            : base(a)
        {
        }

        /// <summary>
        /// A List goes to the base IEnumerable constructor, which takes its own copy with ToArray.
        /// </summary>
        public Vector(List<double> list)
            : base(list)
        {
        }

        /// <summary>
        /// Sets every entry to the given value.
        /// </summary>
        public void Fill(double value)
        {
            // Fill works on the zero-based backing array directly, so it runs from 0 to Length -
            // 1, unlike the 1-based indexer loops below.
            for (int i = 0; i < vector.Length; i++)
            {
                vector[i] = value;
            }
        }

        public static Vector MultiplyEntries(Vector v1, Vector v2)
        {
            CheckDimensions(v1, v2);
            // Working on a copy keeps v1 unchanged. For example, (1, 2, 3) and (4, 5, 6) give (4,
            // 10, 18).
            Vector result = new Vector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result[i] *= v2[i];
            }
            return result;
        }

        public static Vector DivideEntries(Vector v1, Vector v2)
        {
            CheckDimensions(v1, v2);
            Vector result = new Vector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                // A zero entry in v2 follows double rules rather than throwing: 1/0 gives infinity
                // and 0/0 gives NaN.
                result[i] /= v2[i];
            }
            return result;
        }

        public static Vector operator +(Vector v1, Vector v2)
        {
            CheckDimensions(v1, v2);
            Vector result = new Vector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result[i] += v2[i];
            }
            return result;
        }

        public static Vector operator -(Vector v1, Vector v2)
        {
            CheckDimensions(v1, v2);
            Vector result = new Vector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result[i] -= v2[i];
            }
            return result;
        }

        public static Vector operator +(Vector v, double scalar)
        {
            Vector result = new Vector(v);
            for (int i = 1; i <= v.Dimension; i++)
            {
                result[i] += scalar;
            }
            return result;
        }

        public static Vector operator +(double scalar, Vector v)
        {
            // Adding a scalar is commutative, so this reuses the vector-first operator.
            return v + scalar;
        }

        public static Vector operator *(Vector v, double scalar)
        {
            Vector result = new Vector(v);
            for (int i = 1; i <= v.Dimension; i++)
            {
                result[i] *= scalar;
            }
            return result;
        }

        public static Vector operator *(double scalar, Vector v)
        {
            return v * scalar;
        }

        public static Vector operator /(Vector v, double scalar)
        {
            Vector result = new Vector(v);
            for (int i = 1; i <= v.Dimension; i++)
            {
                // Dividing by 0 gives infinite or NaN entries, not an exception.
                result[i] /= scalar;
            }
            return result;
        }

        /// <summary>
        /// Dot product.
        /// </summary>
        public static double operator *(Vector v1, Vector v2)
        {
            CheckDimensions(v1, v2);
            double result = 0.0;
            for (int i = 1; i <= v1.Dimension; i++)
            {
                // For example, (1, 2, 3) · (4, 5, 6) = 4 + 10 + 18 = 32.
                result += v1[i] * v2[i];
            }
            return result;
        }

        private static void CheckDimensions(Vector v1, Vector v2)
        {
            // Vectors of different lengths throw ArgumentException before any entry is read or
            // written.
            if (v1.Dimension != v2.Dimension)
            {
                throw new ArgumentException();
            }
        }
    }
}
