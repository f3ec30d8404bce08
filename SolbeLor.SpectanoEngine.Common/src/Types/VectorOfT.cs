/*
 * A 1-based vector over a zero-based array. Each constructor makes its own array, through new,
 * Clone or ToArray, and ToArray returns a clone, so no caller shares the storage. The array is the
 * only data member serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SolbeLor.SpectanoEngine.Common.Types
{
    /// <summary>
    /// Generic vector with 1-based indexing: [1] reads the first entry, [Dimension] the last.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Vector<T> where T : struct
    {
        /// <summary>
        /// Zero-based storage behind the one-based indexer.
        /// </summary>
        [DataMember]
        protected T[] vector;

        public Vector(int n)
        {
            // The entries start at default(T), for example 0.0 for double.
            vector = new T[n];
        }

        public Vector(params T[] d)
        {
            vector = (T[])d.Clone();
        }

        public Vector(Vector<T> a)
        {
            vector = (T[])a.vector.Clone();
        }

        public Vector(IEnumerable<T> enumerable)
        {
            vector = enumerable.ToArray();
        }

        public int Dimension
        {
            get { return vector.Length; }
        }

        public T this[int index]
        {
            // Index 1 maps to vector[0]. Index 0 or Dimension + 1 throws IndexOutOfRangeException.
            get { return vector[index - 1]; }
            set { vector[index - 1] = value; }
        }

        public T[] ToArray()
        {
            return (T[])vector.Clone();
        }

        public override string ToString()
        {
            // Entries joined by "; ", for example 1, 2 and 3 give "(1; 2; 3)".
            return "(" + string.Join("; ", vector) + ")";
        }
    }
}
