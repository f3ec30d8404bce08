/*
 * Helpers for dictionaries, for ObservableCollection change streams built with Rx, and for lists
 * of IDisposable subscriptions. Subscriptions are gathered with Add or Subscribe and released
 * together by DisposeEntries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;

namespace SpectanoAnalyzerSuite.Common.Extensions
{
	/// <summary>
	///     Extensions methods for ICollection objects like SortedList, ObservableCollection, List.
	/// </summary>
	public static class CollectionExtensions
	{
		public static void AddOrReplace<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (dictionary.ContainsKey(key))
			{
				// Putting a value in its own place changes nothing: an air reference's corrected
				// values are its raw values, and the replace would call the calibration back.
				if (ReferenceEquals(dictionary[key], value)) return;
				dictionary[key] = value;
			}
			else
			{
				dictionary.Add(key, value);
			}
		}

		public static void AddIfNotExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
			if (!dictionary.ContainsKey(key))
			{
				dictionary[key] = value;
			}
		}

		/// <summary>
		/// createValue is called only when the key is missing, so the value is built at most once
		/// per absent key.
		/// </summary>
		public static void AddIfNotExists<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> createValue)
		{
			if (!dictionary.ContainsKey(key))
			{
				dictionary[key] = createValue();
			}
		}

		public static IObservable<NotifyCollectionChangedEventArgs> GetObservableChanges<T>(this ObservableCollection<T> collection)
		{
			// FromEvent attaches a CollectionChanged handler for each new subscriber and detaches
			// it when that subscription is disposed. The sender is dropped and only the args flow
			// on.
			return Observable.FromEvent<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
				handler => new NotifyCollectionChangedEventHandler((sender, args) => handler(args)),
				handler => { collection.CollectionChanged += handler; },
				handler => { collection.CollectionChanged -= handler; });
		}

		public static IObservable<T> ValuesAdded<T>(this ObservableCollection<T> collection)
		{
			// Only Add actions pass. An Add carrying several items yields each one separately,
			// while Remove, Replace, Move and Reset emit nothing.
			return collection.GetObservableChanges()
				.Where(e => e.Action == NotifyCollectionChangedAction.Add)
				.SelectMany(e => e.NewItems.Cast<T>());
		}

		public static void Add(this IDisposable disposable, ICollection<IDisposable> list)
		{
			list.Add(disposable);
		}

		public static void Subscribe<T>(this IObservable<T> observer, Action<T> onNext, ICollection<IDisposable> list)
		{
			observer.Subscribe(onNext).Add(list);
		}

		public static void DisposeEntries(this ICollection<IDisposable> disposableList)
		{
			// Disposes from a copy of the entries, then clears. If a Dispose throws, later entries
			// stay undisposed and the collection is not cleared.
			disposableList.ToList().ForEach(d => d.Dispose());
			disposableList.Clear();
		}
	}
}
