/*
 * List that ties each contained item to an owner: while an item sits in the list its Value holds
 * the owner, and once it leaves by Remove, RemoveAt, Clear or being replaced through the indexer,
 * Value is reset to default(TOwner), which is null since TOwner is a class. Null entries are
 * accepted only when allowNull is set. Lookups, copying and enumeration pass straight to the inner
 * List<TItem> and use its default equality.
 */
namespace GrapeCity.Documents.Excel {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    internal class OwnedList2<TItem, TOwner> : IList<TItem> where TItem : class, IValueHolder<TOwner> where TOwner : class {
        private readonly TOwner owner;
        private readonly bool allowNull;
        readonly List<TItem> items = new List<TItem>();
        public TItem this[int index] {
            get {
                return this.items[index];
            }
            set {
                // Assigning the item already in that slot does nothing, so its owner is not
                // cleared and set again. Otherwise the null check runs before the old item is
                // detached, so a rejected null leaves the slot and its item unchanged.
                if (!ReferenceEquals( this.items[index], value ) ) {
                    if (!this.allowNull && value == null) {
                        throw new ArgumentNullException("value");
                    }
                    if (this.items[index] != null) {
                        this.items[index].Value = default(TOwner);
                    }
                    this.items[index] = value;
                    if (value != null) {
                        value.Value = this.owner;
                    }
                }
            }
        }
        public int Count {
            get {
                return this.items.Count;
            }
        }
        public bool IsReadOnly {
            get {
                return false;
            }
        }
        public OwnedList2(TOwner owner, bool allowNull = false) {
            this.owner = owner;
            this.allowNull = allowNull;
        }
        public void Add(TItem item) {
            this.items.Add(item);
            if ( item != null ) {
                item.Value = this.owner;
            }
            else if (!this.allowNull) {
                throw new ArgumentNullException("item");
            }
        }
        /// <summary>
        /// Every item is detached before the list is emptied; the loop changes only each item's
        /// Value, not the list, so the enumeration stays valid.
        /// </summary>
        public void Clear() {
            foreach (TItem item in this.items) {
                if (item != null) {
                    item.Value = default(TOwner);
                }
            }
            this.items.Clear();
        }
        public bool Contains(TItem item) {
            return this.items.Contains(item);
        }
        public void CopyTo(TItem[] array, int arrayIndex) {
            this.items.CopyTo(array, arrayIndex);
        }
        public IEnumerator<TItem> GetEnumerator() {
            return this.items.GetEnumerator();
        }
        public int IndexOf(TItem item) {
            return this.items.IndexOf(item);
        }
        public void Insert(int index, TItem item) {
            this.items.Insert(index, item);
            if (item != null) {
                item.Value = this.owner;
            }
            else if (!this.allowNull) {
                throw new ArgumentNullException("item");
            }
        }
        /// <summary>
        /// Only an item actually found and removed is detached; a miss returns false and leaves the
        /// item's Value as it was, even if another list set it.
        /// </summary>
        public bool Remove(TItem item) {
            if (this.items.Remove(item)) {
                if (item != null) {
                    item.Value = default(TOwner);
                }
                return true;
            }
            return false;
        }
        public void RemoveAt(int index) {
            // The item is read before removal so its owner can be cleared; an out-of-range index
            // throws on this read, before anything changes.
            TItem removed = this.items[index];
            if (removed != null) {
                removed.Value = default(TOwner);
            }
            this.items.RemoveAt(index);
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return ((IEnumerable)this.items).GetEnumerator();
        }
    }
}
