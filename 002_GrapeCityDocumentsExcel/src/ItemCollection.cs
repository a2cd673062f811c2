using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// An ordered list of items that belongs to an owner (a sheet's tables, a table's columns) and
    /// lets the derived list check and complete each item as it comes and goes: an added item is
    /// checked (ValidateAdd), completed (InitializeAdded), stored and announced (OnItemAdded); an item
    /// put in place of another is checked against the one it replaces (ValidateItem); a removed item
    /// is announced before (OnRemoving) and after (OnItemRemoved) it leaves. An item that is a
    /// model part belongs to the list's owner while it is in the list (a table to its sheet's table
    /// list, a column to its table).
    /// Another version names the owner lx and the items c.
    /// </summary>
    internal class ItemCollection<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> items = new List<T>();
        private readonly object owner;

        public ItemCollection(object owner)
        {
            this.owner = owner;
        }

        /// <summary>What the list belongs to.</summary>
        public object Owner
        {
            get { return this.owner; }
        }

        public object lx
        {
            get { return this.owner; }
        }

        /// <summary>The items, in order.</summary>
        public IList<T> Items
        {
            get { return this.items; }
        }

        public IList<T> c
        {
            get { return this.items; }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        /// <summary>
        /// The item at a position, or null past the end; setting replaces it (set at Count adds the
        /// item at the end).
        /// </summary>
        public T this[int index]
        {
            get { return index >= 0 && index < this.items.Count ? this.items[index] : null; }
            set
            {
                if (index < 0 || index > this.items.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                this.ValidateItem(index, value);
                if (index == this.items.Count)
                {
                    this.InitializeAdded(value);
                    this.items.Add(value);
                    this.Attach(value);
                    this.OnItemAdded(value);
                    return;
                }
                T old = this.items[index];
                if (old != null)
                {
                    this.OnRemoving(old);
                }
                this.InitializeAdded(value);
                this.items[index] = value;
                this.Attach(value);
                if (old != null)
                {
                    this.OnItemRemoved(old);
                    this.Detach(old);
                }
                this.OnItemAdded(value);
            }
        }

        public void Add(T item)
        {
            this.Insert(this.items.Count, item);
        }

        public void Insert(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
            this.ValidateAdd(item);
            this.InitializeAdded(item);
            this.items.Insert(index, item);
            this.Attach(item);
            this.OnItemAdded(item);
        }

        public bool Remove(T item)
        {
            int index = this.items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            this.RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = this.items[index];
            this.OnRemoving(item);
            this.items.RemoveAt(index);
            this.OnItemRemoved(item);
            this.Detach(item);
        }

        private void Attach(T item)
        {
            DocumentBase part = item as DocumentBase;
            DocumentBase parent = this.owner as DocumentBase;
            if (part != null && parent != null)
            {
                part.e = parent;
            }
        }

        private void Detach(T item)
        {
            DocumentBase part = item as DocumentBase;
            if (part != null && !this.items.Contains(item) && ReferenceEquals(part.e, this.owner))
            {
                part.e = null;
            }
        }

        public void Clear()
        {
            for (int i = this.items.Count - 1; i >= 0; i--)
            {
                this.RemoveAt(i);
            }
        }

        public bool Contains(T item)
        {
            return this.items.Contains(item);
        }

        public int IndexOf(T item)
        {
            return this.items.IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>Checks an item put in place of the one at index (Count when it is added at the end).</summary>
        protected virtual void ValidateItem(int index, T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }
        }

        /// <summary>Checks an item before it is added.</summary>
        protected virtual void ValidateAdd(T item)
        {
        }

        /// <summary>Completes an item that passed the checks, before it is stored.</summary>
        protected virtual void InitializeAdded(T value)
        {
        }

        /// <summary>An item was stored.</summary>
        protected virtual void OnItemAdded(T value)
        {
        }

        /// <summary>An item is about to leave the list.</summary>
        protected virtual void OnRemoving(T item)
        {
        }

        /// <summary>An item left the list.</summary>
        protected virtual void OnItemRemoved(T value)
        {
        }
    }
}
