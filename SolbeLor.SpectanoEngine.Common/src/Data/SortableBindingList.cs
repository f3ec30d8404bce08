/*
 * A List<T> that exposes the IBindingList members a data-binding control uses. It supports sorting
 * by any public property through PropertyComparer, and it creates new items through the
 * parameterless constructor that T must have. ApplySort sorts the list in place and records the
 * property and direction. Find, RemoveIndex and RemoveSort throw, AddIndex does nothing, and
 * change notification is reported as unsupported.
 */
namespace SolbeLor.SpectanoEngine.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    [Serializable]
    public class SortableBindingList<T> : List<T>, IBindingList
        where T : new()
    {
        protected bool allowEdit = true;
        protected bool allowNew = true;
        protected bool allowRemove = true;
        protected bool allowFind = false;
        protected bool isSorted = false;
        private ListSortDirection sortDirection = ListSortDirection.Ascending;
        /// <summary>
        /// The sort property and the handler field are NonSerialized, so a deserialized list has no
        /// SortProperty and no ListChanged subscribers, while isSorted and sortDirection are kept.
        /// </summary>
        [NonSerialized()]
        private PropertyDescriptor sortProperty = null;
        [NonSerialized()]
        private ListChangedEventHandler listChangedEvent = null;

        public SortableBindingList()
        { }

        public SortableBindingList(IEnumerable<T> collection)
            : base(collection)
        {

        }

        #region IBindingList Members

        public void AddIndex(PropertyDescriptor property)
        {

        }

        /// <summary>
        /// Adds through base.Add, so no ListChanged event is raised, and the item goes to the end
        /// even when the list is sorted.
        /// </summary>
        public object AddNew()
        {
            T item = new T();
            base.Add(item);
            return item;
        }

        public bool AllowEdit
        {
            get { return this.allowEdit; }
        }

        public bool AllowNew
        {
            get { return this.allowNew; }
        }

        public bool AllowRemove
        {
            get { return this.allowRemove; }
        }

        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            // The comparer is built from the descriptor's name alone, so the name must match a
            // public property of T; the culture-sensitive comparison is used.
            IComparer<T> comparer = new PropertyComparer<T>(property.Name, direction == ListSortDirection.Descending);
            // List<T>.Sort is not stable, so items with equal values may change their relative
            // order between sorts.
            this.Sort(comparer);
            this.isSorted = true;
            this.sortProperty = property;
            this.sortDirection = direction;
        }

        public virtual int Find(PropertyDescriptor property, object key)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool IsSorted
        {
            get { return this.isSorted; }
        }

        public event ListChangedEventHandler ListChanged
        {
            // Synchronized locks on the instance while handlers are added or removed.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { this.listChangedEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { this.listChangedEvent -= value; }
        }

        public virtual void RemoveIndex(PropertyDescriptor property)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public virtual void RemoveSort()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public ListSortDirection SortDirection
        {
            get { return this.sortDirection; }
        }

        public PropertyDescriptor SortProperty
        {
            get { return this.sortProperty; }
        }

        public virtual bool SupportsChangeNotification
        {
            get
            {
                return false;
            }
        }

        public bool SupportsSearching
        {
            get { return this.allowFind; }
        }

        public bool SupportsSorting
        {
            get { return true; }
        }

        #endregion

        protected virtual void RaiseListChanged(ListChangedEventArgs e)
        {
            // Does nothing when no handler is attached.
            if (listChangedEvent != null)
                this.listChangedEvent(this, e);
        }
    }
}
