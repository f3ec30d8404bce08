using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace SolbeLor.Tools.Common.Collections
{
    /// <summary>
    /// Base of observable collections of <typeparamref name="T"/>: raises CollectionChanged for its
    /// changes and PropertyChanged for its own properties and for the property changes of the items
    /// it watches (with the item as sender).
    /// </summary>
    public abstract class ObservableListBase<T> : IEnumerable<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        protected const string CountName = "Count";
        protected const string IndexerName = "Item[]";

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public abstract IEnumerator<T> GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Passes the property changes of <paramref name="item"/> on, if it reports any.
        /// </summary>
        protected void WatchItem(object item)
        {
            if (item is INotifyPropertyChanged notifying)
                notifying.PropertyChanged += Item_PropertyChanged;
        }

        protected void UnwatchItem(object item)
        {
            if (item is INotifyPropertyChanged notifying)
                notifying.PropertyChanged -= Item_PropertyChanged;
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
        }
    }
}
