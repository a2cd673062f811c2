using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A list of the model objects an owner holds (the sheets of a document, the pivot tables of a
    /// sheet). Every way an item enters the list goes through <see cref="OnAdded"/> and every way it
    /// leaves through <see cref="OnRemoved"/>, so a derived list can keep its indexes in step.
    /// </summary>
    internal class ObjectCollection<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> items = new List<T>();

        public ObjectCollection(object owner)
        {
            Owner = owner;
        }

        /// <summary>The document or sheet that holds the list.</summary>
        public object Owner { get; }

        public int Count => items.Count;

        /// <summary>The collection takes adds and removes (what ICollection implementers give as IsReadOnly).</summary>
        public bool IsReadOnly => false;

        public T this[int index]
        {
            get { return items[index]; }
            set
            {
                T old = items[index];
                items[index] = value;
                if (old != null)
                    OnRemoved(old);
                if (value != null)
                    OnAdded(value);
            }
        }

        public void Add(T item)
        {
            items.Add(item);
            OnAdded(item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            OnAdded(item);
        }

        public bool Remove(T item)
        {
            if (!items.Remove(item))
                return false;
            OnRemoved(item);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = items[index];
            items.RemoveAt(index);
            OnRemoved(item);
        }

        public void Clear()
        {
            List<T> removed = new List<T>(items);
            items.Clear();
            foreach (T item in removed)
                OnRemoved(item);
        }

        /// <summary>
        /// Moves the item at <paramref name="oldIndex"/> to <paramref name="newIndex"/>; the item
        /// stays in the list, so neither hook is called.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            T item = items[oldIndex];
            items.RemoveAt(oldIndex);
            items.Insert(newIndex, item);
        }

        public bool Contains(T item) => items.Contains(item);

        public int IndexOf(T item) => items.IndexOf(item);

        public bool Any() => items.Count > 0;

        public List<T>.Enumerator GetEnumerator() => items.GetEnumerator();

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        /// <summary>
        /// Called after an item entered the list: a model part becomes the list owner's part.
        /// </summary>
        protected virtual void OnAdded(T item)
        {
            if (item is DocumentBase part && Owner is DocumentBase owner)
                part.e = owner;
        }

        /// <summary>
        /// Called after an item left the list: a model part the list's owner held is released.
        /// </summary>
        protected virtual void OnRemoved(T item)
        {
            if (item is DocumentBase part && ReferenceEquals(part.e, Owner))
                part.e = null;
        }
    }
}
