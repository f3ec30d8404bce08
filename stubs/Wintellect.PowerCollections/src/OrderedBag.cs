// Stand-in for the outside library Wintellect.PowerCollections, written from its callers
// (the chart view optimisers): a sorted multiset with the members they use.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    /// <summary>
    /// A bag that keeps its items sorted by the default comparer of T and allows equal items
    /// more than once. Items are read in order by index or enumeration; the smallest and the
    /// largest are at hand through GetFirst and GetLast.
    /// </summary>
    public class OrderedBag<T> : ICollection<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly IComparer<T> comparer = Comparer<T>.Default;

        public int Count => items.Count;

        /// <summary>Gets the item at the given position in sorted order.</summary>
        public T this[int index] => items[index];

        /// <summary>Adds an item; an equal item already present stays, and the new one goes after it.</summary>
        public void Add(T item)
        {
            items.Insert(UpperBound(item), item);
        }

        /// <summary>Removes one copy of an item equal to the given one; false when there is none.</summary>
        public bool Remove(T item)
        {
            int index = LowerBound(item);
            if (index < items.Count && comparer.Compare(items[index], item) == 0)
            {
                items.RemoveAt(index);
                return true;
            }
            return false;
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>Gets the smallest item.</summary>
        public T GetFirst()
        {
            if (items.Count == 0) throw new InvalidOperationException("The bag is empty.");
            return items[0];
        }

        /// <summary>Gets the largest item.</summary>
        public T GetLast()
        {
            if (items.Count == 0) throw new InvalidOperationException("The bag is empty.");
            return items[items.Count - 1];
        }

        // ColeColeViewOptimizer takes the bag as an ICollection<T>; it calls none of these.
        bool ICollection<T>.IsReadOnly => false;

        bool ICollection<T>.Contains(T item) => items.Contains(item);

        void ICollection<T>.CopyTo(T[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // First position whose item is not less than the given one.
        private int LowerBound(T item)
        {
            int low = 0, high = items.Count;
            while (low < high)
            {
                int mid = low + (high - low) / 2;
                if (comparer.Compare(items[mid], item) < 0) low = mid + 1; else high = mid;
            }
            return low;
        }

        // First position whose item is greater than the given one.
        private int UpperBound(T item)
        {
            int low = 0, high = items.Count;
            while (low < high)
            {
                int mid = low + (high - low) / 2;
                if (comparer.Compare(items[mid], item) <= 0) low = mid + 1; else high = mid;
            }
            return low;
        }
    }
}
