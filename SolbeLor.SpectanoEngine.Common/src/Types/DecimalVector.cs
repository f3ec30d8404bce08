/*
 * Adds decimal-specific arithmetic to the generic 1-based Vector base: element-wise and scalar
 * operators, dot and cross products, and a Euclidean length. Each operation that returns a vector
 * builds a new DecimalVector and writes its results there. Operations taking two vectors throw
 * ArgumentException when their dimensions differ, before computing anything.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    [Serializable]
    [DataContract]
    public class DecimalVector : Vector<decimal>
    {
        public DecimalVector(int n)
            : base(n)
        {
        }

        public DecimalVector(params decimal[] d)
            : base(d)
        {
        }

        /// <summary>
        /// Each double is cast into the base storage at 0-based positions. NaN, infinity or a value
        /// outside decimal's range throws OverflowException.
        /// </summary>
        public DecimalVector(params double[] d) : base(d.Length)
        {
            for (int i = 0; i < d.Length; i++)
            {
                this.vector[i] = (decimal)d[i];
            }
        }

        public DecimalVector(DecimalVector a)
            : base(a)
        {
        }

        public DecimalVector(IEnumerable<decimal> enumerable)
             : base(enumerable)
        {
        }

        /// <summary>
        /// Computed as the square root of the vector's dot product with itself, taken in double;
        /// (3, 4) gives sqrt(25) = 5.
        /// </summary>
        public double DecimalVectorLength
        {
            get { return Math.Sqrt((double)(this * this)); }
        }

        /// <summary>
        /// Uses the cyclic formula result[i] = v1[j]*v2[k] - v1[k]*v2[j], where j and k are the
        /// next two indices, wrapping past Dimension. In dimension 3, i=1 uses j=2, k=3; i=2 uses
        /// j=3, k=1; and i=3 uses j=1, k=2.
        /// </summary>
        public static DecimalVector CrossProduct(DecimalVector v1, DecimalVector v2)
        {
            if (v1.Dimension != v2.Dimension)
            {
                throw new ArgumentException();
            }
            DecimalVector result = new DecimalVector(v1.Dimension);
            for (int i = 1; i <= result.Dimension; i++)
            {
                int j = i + 1 <= result.Dimension ? i + 1 : i + 1 - result.Dimension;
                int k = i + 2 <= result.Dimension ? j + 1 : i + 2 - result.Dimension;
                result[i] = v1[j] * v2[k] - v1[k] * v2[j];
            }
            return result;
        }

        public static decimal DotProduct(DecimalVector v1, DecimalVector v2)
        {
            return v1 * v2;
        }

        /// <summary>
        /// Entry-wise product; DivideEntries below throws DivideByZeroException when any entry of
        /// v2 is zero.
        /// </summary>
        public static DecimalVector MultiplyEntries(DecimalVector v1, DecimalVector v2)
        {
            if (v1.Dimension != v2.Dimension)
            {
                throw new ArgumentException();
            }
            DecimalVector result = new DecimalVector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result[i] *= v2[i];
            }
            return result;
        }

        public static DecimalVector DivideEntries(DecimalVector v1, DecimalVector v2)
        {
            if (v1.Dimension != v2.Dimension)
            {
                throw new ArgumentException();
            }
            DecimalVector result = new DecimalVector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result[i] /= v2[i];
            }
            return result;
        }

        public static DecimalVector operator +(DecimalVector v1, DecimalVector v2)
        {
            if (v1.Dimension != v2.Dimension)
            {
                throw new ArgumentException();
            }
            DecimalVector result = new DecimalVector(v1);
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result[i] += v2[i];
            }
            return result;
        }

        /// <summary>
        /// Adds the scalar to every entry; the operator with operands reversed delegates here.
        /// </summary>
        public static DecimalVector operator +(DecimalVector v, decimal scalar)
        {
            DecimalVector result = new DecimalVector(v);
            for (int i = 1; i <= v.Dimension; i++)
            {
                result[i] += scalar;
            }
            return result;
        }

        public static DecimalVector operator +(decimal scalar, DecimalVector v)
        {
            return v + scalar;
        }

        public static DecimalVector operator *(DecimalVector v, decimal scalar)
        {
            DecimalVector result = new DecimalVector(v);
            for (int i = 1; i <= v.Dimension; i++)
            {
                result[i] *= scalar;
            }
            return result;
        }

        public static DecimalVector operator *(decimal scalar, DecimalVector v)
        {
            return v * scalar;
        }

        /// <summary>
        /// Multiplies by the reciprocal after rounding it to decimal precision: dividing by 3
        /// scales by 0.3333333333333333333333333333, so an entry of 3 becomes
        /// 0.9999999999999999999999999999. A zero scalar throws DivideByZeroException.
        /// </summary>
        public static DecimalVector operator /(DecimalVector v, decimal scalar)
        {
            return v * (1.0m / scalar);
        }

        /// <summary>
        /// Divides the scalar by each entry: scalar 8 with (2, 4) gives (4, 2); a zero entry throws
        /// DivideByZeroException.
        /// </summary>
        public static DecimalVector operator /(decimal scalar, DecimalVector v)
        {
            DecimalVector result = new DecimalVector(v.Dimension);
            for (int i = 1; i <= v.Dimension; i++)
            {
                result[i] = scalar / v[i];
            }
            return result;
        }

        /// <summary>
        /// Dot product; DotProduct and DecimalVectorLength both go through this operator.
        /// </summary>
        public static decimal operator *(DecimalVector v1, DecimalVector v2)
        {
            if (v1.Dimension != v2.Dimension)
            {
                throw new ArgumentException();
            }
            decimal result = 0m;
            for (int i = 1; i <= v1.Dimension; i++)
            {
                result += v1[i] * v2[i];
            }
            return result;
        }
    }
}
