namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// One-based list.
    /// </summary>
    /// <typeparam name="T">The type of the T.</typeparam>
    public class OneBasedList<T> : List<T>
    {
        /// <summary>
        /// Every index parameter is one-based (first item is 1); counts are unchanged. Members that
        /// are not redeclared, and calls made through a List&lt;T&gt; reference, stay zero-based.
        /// </summary>
        public OneBasedList()
        {
        }

        public OneBasedList(IEnumerable<T> collection)
            : base(collection)
        {
        }

        public OneBasedList(int capacity)
            : base(capacity)
        {
        }

        public new T this[int index]
        {
            get
            {
                // Index 0 maps to -1 and throws ArgumentOutOfRangeException.
                return base[index - 1];
            }

            set
            {
                base[index - 1] = value;
            }
        }

        /// <summary>
        /// One-based list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>The single based list.</returns>
        public new int BinarySearch(T item)
        {
            // Adding 1 to a base miss result shifts it; for example base -3 (the complement of
            // insert point 2) becomes -2, so negative results are no longer the plain complement
            // of a one-based insert position.
            return base.BinarySearch(item) + 1;
        }

        /// <summary>
        /// One-based list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="comparer">The comparer.</param>
        /// <returns>The single based list.</returns>
        public new int BinarySearch(T item, IComparer<T> comparer)
        {
            return base.BinarySearch(item, comparer) + 1;
        }

        /// <summary>
        /// One-based list.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <param name="item">The item.</param>
        /// <param name="comparer">The comparer.</param>
        /// <returns>One based sequence.</returns>
        public new int BinarySearch(int index, int count, T item, IComparer<T> comparer)
        {
            return base.BinarySearch(index - 1, count, item, comparer) + 1;
        }

        /// <summary>
        /// One-based sequence.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <returns>The sequence.</returns>
        public new int FindIndex(Predicate<T> match)
        {
            // Not found gives 0, since -1 + 1 = 0.
            return base.FindIndex(match) + 1;
        }

        /// <summary>
        /// One-based sequence.
        /// </summary>
        /// <param name="startIndex">Start index.</param>
        /// <param name="match">The match.</param>
        /// <returns>One based sequence.</returns>
        public new int FindIndex(int startIndex, Predicate<T> match)
        {
            // The search runs from startIndex to the end, counting one-based; startIndex may be
            // Count + 1, which maps to the end of the list.
            return base.FindIndex(startIndex - 1, match) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="startIndex">Start index.</param>
        /// <param name="count">The count.</param>
        /// <param name="match">The match.</param>
        /// <returns>One based sequence.</returns>
        public new int FindIndex(int startIndex, int count, Predicate<T> match)
        {
            return base.FindIndex(startIndex - 1, count, match) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="match">The match.</param>
        /// <returns>One based sequence.</returns>
        public new int FindLastIndex(Predicate<T> match)
        {
            return base.FindLastIndex(match) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="startIndex">Starting index.</param>
        /// <param name="match">The match.</param>
        /// <returns>One based sequence.</returns>
        public new int FindLastIndex(int startIndex, Predicate<T> match)
        {
            // startIndex is the one-based position where the backward search begins.
            return base.FindLastIndex(startIndex - 1, match) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="startIndex">Starting index.</param>
        /// <param name="count">The count.</param>
        /// <param name="match">The match.</param>
        /// <returns>One based sequence.</returns>
        public new int FindLastIndex(int startIndex, int count, Predicate<T> match)
        {
            return base.FindLastIndex(startIndex - 1, count, match) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <returns>Sequence.</returns>
        public new List<T> GetRange(int index, int count)
        {
            // The result is an ordinary zero-based List<T>, not a OneBasedList.
            return base.GetRange(index - 1, count);
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="item">The item in search.</param>
        /// <returns>The sequence matching the item in search.</returns>
        public new int IndexOf(T item)
        {
            // Absent items give 0.
            return base.IndexOf(item) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="item">The item in search.</param>
        /// <param name="index">The starting sequence.</param>
        /// <returns>The sequence.</returns>
        public new int IndexOf(T item, int index)
        {
            return base.IndexOf(item, index - 1) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="item">The item in search.</param>
        /// <param name="index">The starting sequence.</param>
        /// <param name="count">The number of items.</param>
        /// <returns>The sequence.</returns>
        public new int IndexOf(T item, int index, int count)
        {
            return base.IndexOf(item, index - 1, count) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="item">The item in search.</param>
        /// <returns>The sequence.</returns>
        public new int LastIndexOf(T item)
        {
            return base.LastIndexOf(item) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="item">The item in search.</param>
        /// <param name="index">Starting index.</param>
        /// <returns>The sequence from the last.</returns>
        public new int LastIndexOf(T item, int index)
        {
            // The backward search begins at the one-based position index.
            return base.LastIndexOf(item, index - 1) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="item">The item in search.</param>
        /// <param name="index">Starting index.</param>
        /// <param name="count">The count.</param>
        /// <returns>The sequence from the last.</returns>
        public new int LastIndexOf(T item, int index, int count)
        {
            return base.LastIndexOf(item, index - 1, count) + 1;
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="item">The item.</param>
        public new void Insert(int index, T item)
        {
            // Index Count + 1 appends at the end.
            base.Insert(index - 1, item);
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="collection">The collection.</param>
        public new void InsertRange(int index, IEnumerable<T> collection)
        {
            base.InsertRange(index - 1, collection);
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index - 1);
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        public new void RemoveRange(int index, int count)
        {
            base.RemoveRange(index - 1, count);
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        public new void Reverse(int index, int count)
        {
            base.Reverse(index - 1, count);
        }

        /// <summary>
        /// One based sequence.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The count.</param>
        /// <param name="comparer">The comparer.</param>
        public new void Sort(int index, int count, IComparer<T> comparer)
        {
            base.Sort(index - 1, count, comparer);
        }
    }
}
