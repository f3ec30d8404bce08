/*
 * Keeps the entries in a Dictionary for lookup and in a List of keys for insertion order. Both are
 * changed together under one lock, so the indexes in change notifications match positions in the
 * list. Each mutation updates the two stores inside the lock. Watching of values, notifications
 * and stream events all happen after the lock is released, so the lock is never held while
 * handlers run. Reading XML clears the dictionary and sets each entry through the indexer, so it
 * raises the same events as changes made in code.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolbeLor.Tools.Common.Collections
{
    /// <summary>
    /// A dictionary that keeps the order in which keys were added and reports its changes:
    /// CollectionChanged and PropertyChanged (Count, Item[], Keys, Values and the property changes of
    /// its values), and the added and replaced values as streams. It is written to XML as one
    /// <c>Item</c> element per entry with the key in its <c>key</c> attribute; the value is written
    /// by <see cref="SerializeValue"/> (onto the same element) when set, else as a child element.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : ObservableListBase<KeyValuePair<TKey, TValue>>, IDictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// WriteXml and ReadXml share these names; changing one makes XML written under the other
        /// name unreadable.
        /// </summary>
        private const string ItemElement = "Item";
        private const string KeyAttribute = "key";

        /// <summary>
        /// Guards values and keys together. Every member that reads or changes them directly takes
        /// this lock.
        /// </summary>
        private readonly object sync = new object();
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Holds exactly the keys of values, in the order they were added. Its positions are the
        /// indexes reported in CollectionChanged.
        /// </summary>
        private readonly List<TKey> keys = new List<TKey>();
        /// <summary>
        /// Subject.Synchronize serializes OnNext calls, so subscribers get one value at a time even
        /// when several threads add at once.
        /// </summary>
        private readonly ISubject<TValue> valueAdded = Subject.Synchronize(new Subject<TValue>());
        private readonly ISubject<TValue> valueReplaced = Subject.Synchronize(new Subject<TValue>());

        /// <summary>
        /// Writes a value's XML attributes and content, for all dictionaries with these type arguments.
        /// </summary>
        public static Action<XmlWriter, TValue> SerializeValue { get; set; }

        /// <summary>
        /// Reads a value from its <c>Item</c> element, for all dictionaries with these type arguments.
        /// </summary>
        public static Func<XmlReader, TValue> DeserializeValue { get; set; }

        /// <summary>
        /// The values added under a new key.
        /// </summary>
        public IObservable<TValue> ValueAdded => valueAdded.AsObservable();

        /// <summary>
        /// The values that replaced the value of a key.
        /// </summary>
        public IObservable<TValue> ValueReplaced => valueReplaced.AsObservable();

        public int Count
        {
            get
            {
                lock (sync)
                    return keys.Count;
            }
        }

        public bool IsReadOnly => false;

        /// <summary>
        /// Returns a copy in insertion order. Later changes to the dictionary do not show in it,
        /// and adding to the copy does not add to the dictionary.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get
            {
                lock (sync)
                    return keys.ToList();
            }
        }

        /// <summary>
        /// Returns the values in key insertion order, copied under the lock.
        /// </summary>
        public ICollection<TValue> Values
        {
            get
            {
                lock (sync)
                    return keys.Select(k => values[k]).ToList();
            }
        }

        public TValue this[TKey key]
        {
            // A missing key throws KeyNotFoundException, as Dictionary does.
            get
            {
                lock (sync)
                    return values[key];
            }
            // For an existing key, the value is replaced under the lock and a Replace is reported
            // at the key's position. For a new key, the setter falls through to Add. Example: with
            // keys a and b, setting b reports Replace at index 1, while setting c reports Add at
            // index 2.
            set
            {
                TValue oldValue;
                int index;
                lock (sync)
                {
                    if (!values.TryGetValue(key, out oldValue))
                    {
                        index = -1;
                    }
                    else
                    {
                        index = keys.IndexOf(key);
                        values[key] = value;
                    }
                }

                if (index < 0)
                {
                    Add(key, value);
                    return;
                }

                // Watching moves from the old value to the new one before any notification goes
                // out.
                UnwatchItem(oldValue);
                WatchItem(value);
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                    new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue), index));
                // Count and Keys do not change on a replace, so only the indexer and Values are
                // reported.
                OnPropertyChanged(IndexerName);
                OnPropertyChanged(nameof(Values));
                valueReplaced.OnNext(value);
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null key before keys is touched, so the two
        /// stores stay matched and no event is raised. A new key always goes last, so its index is
        /// Count - 1.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            int index;
            lock (sync)
            {
                values.Add(key, value);
                keys.Add(key);
                index = keys.Count - 1;
            }

            WatchItem(value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value), index));
            OnCountChanged();
            valueAdded.OnNext(value);
        }

        /// <summary>
        /// Returns false with no events for a missing key. The index is taken before removal, so
        /// the Remove notification names the position the entry had.
        /// </summary>
        public bool Remove(TKey key)
        {
            TValue value;
            int index;
            lock (sync)
            {
                if (!values.TryGetValue(key, out value))
                    return false;

                index = keys.IndexOf(key);
                values.Remove(key);
                keys.RemoveAt(index);
            }

            UnwatchItem(value);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value), index));
            OnCountChanged();
            return true;
        }

        /// <summary>
        /// Values are collected under the lock and unwatched after it is released. A single Reset
        /// stands in for per-entry notifications, and it is raised even if the dictionary was
        /// already empty.
        /// </summary>
        public void Clear()
        {
            List<TValue> removed;
            lock (sync)
            {
                removed = values.Values.ToList();
                values.Clear();
                keys.Clear();
            }

            removed.ForEach(v => UnwatchItem(v));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            OnCountChanged();
        }

        public bool ContainsKey(TKey key)
        {
            lock (sync)
                return values.ContainsKey(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (sync)
                return values.TryGetValue(key, out value);
        }

        /// <summary>
        /// The entries in the order their keys were added (a copy, so the dictionary may change
        /// meanwhile).
        /// </summary>
        public override IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            List<KeyValuePair<TKey, TValue>> entries;
            lock (sync)
                entries = keys.Select(k => new KeyValuePair<TKey, TValue>(k, values[k])).ToList();
            return entries.GetEnumerator();
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Matches key and value together. The value is compared with the default equality comparer
        /// of TValue.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
        {
            lock (sync)
                return ((ICollection<KeyValuePair<TKey, TValue>>)values).Contains(item);
        }

        /// <summary>
        /// Copies in insertion order through the enumerator's snapshot. An array that is too short
        /// throws IndexOutOfRangeException after part of the entries has been copied.
        /// </summary>
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (KeyValuePair<TKey, TValue> entry in this)
                array[arrayIndex++] = entry;
        }

        /// <summary>
        /// Removes only when both the key and the value match. A pair with the right key but
        /// another value stays in place, and false is returned.
        /// </summary>
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)this).Contains(item) && Remove(item.Key);
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// The hook is read once, so every entry is written the same way. An XmlSerializer is
        /// created only when no hook is set. With the hook, the value goes straight onto the Item
        /// element; without it, the value becomes a child element.
        /// </summary>
        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            var serializeValue = SerializeValue;
            var valueSerializer = serializeValue == null ? new XmlSerializer(typeof(TValue)) : null;

            foreach (var entry in this)
            {
                writer.WriteStartElement(ItemElement);
                writer.WriteAttributeString(KeyAttribute, KeyToString(entry.Key));
                if (serializeValue != null)
                    serializeValue(writer, entry.Value);
                else
                    valueSerializer.Serialize(writer, entry.Value);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Clear runs first, so afterwards the dictionary holds only what the XML holds. A Reset is
        /// raised even when nothing is read. An empty wrapper element is consumed and leaves no
        /// entries.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            var deserializeValue = DeserializeValue;
            var valueSerializer = deserializeValue == null ? new XmlSerializer(typeof(TValue)) : null;

            Clear();
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // Each pass reads one Item element. The wrapper's end tag ends the loop and is
            // consumed after it.
            while (reader.MoveToContent() == XmlNodeType.Element)
            {
                // The key is read while the reader is still on the Item element, before the value
                // is consumed.
                var key = KeyFromString(reader.GetAttribute(KeyAttribute));
                TValue value;
                if (deserializeValue != null)
                {
                    // The hook is given the reader on the Item element. Skip then steps over that
                    // element.
                    value = deserializeValue(reader);
                    reader.Skip();
                }
                else if (reader.IsEmptyElement)
                {
                    // An empty Item stands for the default of TValue, for example null for a
                    // reference type or 0 for int.
                    value = default(TValue);
                    reader.Skip();
                }
                else
                {
                    // Steps inside Item, lets XmlSerializer read the single child element, skips
                    // whitespace, then reads the Item end tag.
                    reader.ReadStartElement();
                    reader.MoveToContent();
                    value = (TValue)valueSerializer.Deserialize(reader);
                    reader.MoveToContent();
                    reader.ReadEndElement();
                }

                // Setting through the indexer means a duplicate key in the XML replaces the
                // earlier value instead of throwing.
                this[key] = value;
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Adding, removing or clearing changes Count, the indexer, Keys and Values, so all four
        /// are reported.
        /// </summary>
        private void OnCountChanged()
        {
            OnPropertyChanged(CountName);
            OnPropertyChanged(IndexerName);
            OnPropertyChanged(nameof(Keys));
            OnPropertyChanged(nameof(Values));
        }

        /// <summary>
        /// Doubles use the round-trip format "R", so the exact value comes back on reading; for
        /// example, 0.1 + 0.2 is written as 0.30000000000000004. Other keys go through their
        /// TypeConverter with the invariant culture, so the text does not depend on the machine's
        /// culture.
        /// </summary>
        private static string KeyToString(TKey key)
        {
            if (key is double number)
                return number.ToString("R", CultureInfo.InvariantCulture);
            return TypeDescriptor.GetConverter(typeof(TKey)).ConvertToInvariantString(key);
        }

        /// <summary>
        /// Reverses KeyToString through the same converter and the invariant culture; a double
        /// written with "R" parses back to the same bits.
        /// </summary>
        private static TKey KeyFromString(string text)
        {
            return (TKey)TypeDescriptor.GetConverter(typeof(TKey)).ConvertFromInvariantString(text);
        }
    }
}
