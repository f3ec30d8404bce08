namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using Tools.Common.Data;

    /// <summary>
    /// Simplifies creation and use of multi-dimension <see cref="Dictionary{TKey, TValue}"/>.
    /// </summary>
    /// <typeparam name="T1"> The type of the T1 dictionary. </typeparam>
    /// <typeparam name="T2"> The type of the T2 dictionary. </typeparam>
    [Serializable]
    public class EasyDictionary<T1, T2> : IEnumerable<KeyValuePair<T1, T2>>, IEnumerable, IEasyDictionary
    {
        /// <summary>
        /// The internal dictionary that is encapsulated.
        /// </summary>
        private Dictionary<T1, T2> internalDictionary;

        /// <summary>
        /// Not serialized; after deserialization it is set as the constructor would have set it.
        /// </summary>
        [NonSerialized]
        private bool autocreateValue;

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (typeof(T2).GetInterfaces().Contains(typeof(IEasyDictionary)))
            {
                this.autocreateValue = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EasyDictionary{T1, T2}"/> class.
        /// </summary>
        public EasyDictionary()
        {
            this.internalDictionary = new Dictionary<T1, T2>();

            // Nested dictionaries, where T2 itself implements IEasyDictionary, create inner levels
            // on first read, so d[a][b] = x works without setting up d[a] first.
            if (typeof(T2).GetInterfaces().Contains(typeof(IEasyDictionary)))
            {
                this.AutoCreateValues = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EasyDictionary{T1, T2}"/> class.
        /// </summary>
        /// <param name="pairs">
        /// The pairs to add to the dictionary.
        /// </param>
        public EasyDictionary(params KeyValuePair<T1, T2>[] pairs)
            : this()
        {
            // Duplicate keys make Dictionary.Add throw, so a pairs array with a repeated key fails
            // construction.
            foreach(var pair in pairs)
            {
                this.internalDictionary.Add(pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EasyDictionary{T1, T2}"/> class.
        /// </summary>
        /// <param name="keys">
        /// The T1 keys to use.
        /// </param>
        /// <param name="values">
        /// The T2 values to use.
        /// </param>
        public EasyDictionary(T1[] keys, T2[] values)
            : this()
        {
            // Extra entries in the longer array are ignored; for example 3 keys and 2 values add
            // only 2 pairs.
            for(var i = 0; i < keys.Length && i < values.Length; i++)
            {
                this.internalDictionary.Add(keys[i], values[i]);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EasyDictionary{T1, T2}"/> class.
        /// </summary>
        /// <param name="dictionary">
        /// The dictionary to initiate from.
        /// </param>
        public EasyDictionary(Dictionary<T1, T2> dictionary)
            : this()
        {
            foreach(var key in dictionary.Keys)
            {
                this.internalDictionary.Add(key, dictionary[key]);
            }
        }

        /// <summary>
        /// When true, reading a missing key inserts a new T2 and returns it instead of default(T2).
        /// </summary>
        public bool AutoCreateValues
        {
            get
            {
                return this.autocreateValue;
            }

            set
            {
                this.autocreateValue = value;
            }
        }

        /// <summary>
        /// Gets a value inside the dictionary.
        /// </summary>
        /// <param name="key">
        /// The key to search for.
        /// </param>
        /// <returns>
        /// The value of the dictionary at the given the key.
        /// </returns>
        public T2 this[T1 key]
        {
            get
            {
                if(this.internalDictionary.ContainsKey(key))
                {
                    return this.internalDictionary[key];
                }

                // A read has a side effect here: the key is added and Count grows.
                if(this.AutoCreateValues)
                {
                    var obj = ObjectHelpers.CreateObject<T2>();
                    this.internalDictionary.Add(key, obj);
                    return obj;
                }

                // Without auto-creation a missing key gives default(T2), so a stored default and
                // an absent key cannot be told apart.
                return default(T2);
            }

            // The setter is an upsert, so assigning to a new key never throws.
            set
            {
                if(this.internalDictionary.ContainsKey(key))
                {
                    this.internalDictionary[key] = value;
                }
                else
                {
                    this.internalDictionary.Add(key, value);
                }
            }
        }

        /// <summary>
        /// This is a position among the keys, not a key lookup, and it follows Dictionary's
        /// enumeration order, which is not guaranteed stable after removals. A negative index is
        /// not caught by the bounds check and fails in Keys[index].
        /// </summary>
        public T2 this[int index]
        {
            get
            {
                // Each call copies every key into a new array, so indexing in a loop is quadratic.
                return index < this.internalDictionary.Count ?
                    this[this.Keys[index]] :
                    default(T2);
            }
        }

        /// <summary>
        /// Gets the collection of keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        public T1[] Keys
        {
            get
            {
                // A snapshot copy, so the caller can change the dictionary while walking the
                // result.
                return new List<T1>(this.internalDictionary.Keys).ToArray();
            }
        }

        /// <summary>
        /// Gets the collection of values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public T2[] Values
        {
            get
            {
                return new List<T2>(this.internalDictionary.Values).ToArray();
            }
        }

        public int Count
        {
            get
            {
                return this.internalDictionary.Count;
            }
        }

        /// <summary>
        /// The remove.
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// The remove.
        /// </returns>
        public bool Remove(T1 key)
        {
            return this.internalDictionary.Remove(key);
        }

        /// <summary>
        /// Determines whether [contains key] [the specified key].
        /// </summary>
        /// <param name="key">
        /// The key.
        /// </param>
        /// <returns>
        /// true if it exists, else false.
        /// </returns>
        public bool KeyExists(T1 key)
        {
            return this.internalDictionary.ContainsKey(key);
        }

        /// <summary>
        /// Determines whether [contains value] [the specified value].
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <returns>
        /// true if exists, else false.
        /// </returns>
        public bool ValueExists(T2 value)
        {
            return this.internalDictionary.ContainsValue(value);
        }

        /// <summary>
        /// Finds the key for a value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The key for the given value.
        /// Null if not found.
        /// </returns>
        public T1 FindKeyForValue(T2 value)
        {
            // A linear scan that returns the first match in enumeration order; if several keys
            // share the value, which one comes back is not fixed.
            foreach(var key in this.internalDictionary.Keys)
            {
                if(EqualityComparer<T2>.Default.Equals(this.internalDictionary[key], value))
                {
                    return key;
                }
            }

            // When nothing matches the result is default(T1), which for value-type keys can look
            // like a real key, for example 0.
            return default(T1);
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// Returns the enumerator.
        /// </returns>
        public IEnumerator<KeyValuePair<T1, T2>> GetEnumerator()
        {
            // The dictionary must not be changed while this enumerator is in use.
            return this.internalDictionary.GetEnumerator();
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// Returns the enumerator.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.internalDictionary.GetEnumerator();
        }
    }
}
