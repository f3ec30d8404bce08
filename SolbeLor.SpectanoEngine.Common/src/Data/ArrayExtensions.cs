using System;
using System.Collections.Generic;

namespace SolbeLor.SpectanoEngine.Common.Data
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// Splits the array into consecutive groups of <paramref name="groupSize"/> elements, in
        /// order; the last group is shorter when the length is not a multiple of the size.
        /// </summary>
        public static IEnumerable<T[]> SplitIntoGroups<T>(this T[] array, int groupSize)
        {
            for (int start = 0; start < array.Length; start += groupSize)
            {
                var group = new T[Math.Min(groupSize, array.Length - start)];
                Array.Copy(array, start, group, 0, group.Length);
                yield return group;
            }
        }
    }
}
