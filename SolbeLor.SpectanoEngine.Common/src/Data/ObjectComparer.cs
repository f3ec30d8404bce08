namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Compares two objects. Can be used to sort arrays.
    /// </summary>
    public class ObjectComparer : IComparer
    {
        /// <summary>
        /// The sort direction.
        /// </summary>
        public enum SortDirection
        {
            /// <summary>
            /// Ascending sorting.
            /// </summary>
            Ascending = 1, // Net comparer sorts ascending by default.

            /// <summary>
            /// Also known as reverse sorting.
            /// </summary>
            Descending = -1
        }

        /// <summary>
        /// Holds +1 or -1; multiplying flips the sign of the base comparison to reverse the order.
        /// </summary>
        private int sortDirectionFactor;

        public ObjectComparer(SortDirection sortDirection)
        {
            // Casting any other integer into SortDirection scales the result instead of only
            // flipping its sign.
            this.sortDirectionFactor = (int)sortDirection;
        }

        /// <summary>
        /// Compares two objects.
        /// </summary>
        /// <param name="a"> The first object. </param>
        /// <param name="b"> The second object. </param>
        /// <returns> The comparison result. </returns>
        public int Compare(object a, object b)
        {
            // Comparer.Default needs IComparable on the arguments and throws otherwise; null sorts
            // before any non-null value.
            return this.sortDirectionFactor * System.Collections.Comparer.Default.Compare(a, b);
        }
    }

    /// <summary>
    /// Compares two objects. Can be used to sort arrays.
    /// </summary>
    /// <typeparam name="T">Type to be compared</typeparam>
    public class ObjectComparer<T> : IComparer<T>
    {
        /// <summary>
        /// Sort direction varibale.
        /// </summary>
        private int sortDirectionFactor = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectComparer{T}"/> class.
        /// </summary>
        /// <param name="sortDirection">
        /// The sort direction.
        /// </param>
        public ObjectComparer(ObjectComparer.SortDirection sortDirection)
        {
            this.sortDirectionFactor = (int)sortDirection;
        }

        /// <summary>
        /// Compares two objects.
        /// </summary>
        /// <param name="a"> The first object. </param>
        /// <param name="b"> The second object. </param>
        /// <returns> The comparison result, multiplied by the sort direction. </returns>
        public int Compare(T a, T b)
        {
            // Values are boxed into the non-generic comparer, so T must implement non-generic
            // IComparable.
            return this.sortDirectionFactor * System.Collections.Comparer.Default.Compare(a, b);
        }
    }
}
