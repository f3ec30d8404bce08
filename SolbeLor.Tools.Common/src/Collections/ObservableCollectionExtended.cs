using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using SolbeLor.Tools.Common.EventManagement;

namespace SolbeLor.Tools.Common.Collections
{
    /// <summary>
    /// An observable collection that adds and removes ranges and also reports its changes, before
    /// CollectionChanged, through <see cref="CollectionChangedWithPriority"/>, whose handlers run
    /// in order of priority.
    /// </summary>
    public class ObservableCollectionExtended<T> : ObservableCollection<T>
    {
        public ObservableCollectionExtended()
        {
            CollectionChangedWithPriority = new GlobalEvent<NotifyCollectionChangedEventArgs>(this, nameof(CollectionChangedWithPriority), null);
        }

        public GlobalEvent<NotifyCollectionChangedEventArgs> CollectionChangedWithPriority { get; }

        /// <summary>
        /// Adds the items one after the other, each with its own change notification.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                Add(item);
        }

        /// <summary>
        /// Removes the items one after the other, each with its own change notification.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            foreach (var item in items.ToList())
                Remove(item);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChangedWithPriority.Raise(this, e);
            base.OnCollectionChanged(e);
        }
    }
}
