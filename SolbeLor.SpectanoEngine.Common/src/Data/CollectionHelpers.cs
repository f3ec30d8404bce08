using System.Collections.Generic;
using System.Linq;

namespace SolbeLor.SpectanoEngine.Common.Data
{
    public static class CollectionHelpers
    {
        /// <summary>
        /// A new dictionary with the same entries, enumerated in ascending key order.
        /// </summary>
        public static Dictionary<TKey, TValue> SortByKey<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            return dictionary.OrderBy(entry => entry.Key).ToDictionary(entry => entry.Key, entry => entry.Value);
        }

        /// <summary>
        /// A dictionary of the pairs; a key given twice throws.
        /// </summary>
        public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            return pairs.ToDictionary(pair => pair.Key, pair => pair.Value);
        }
    }
}
