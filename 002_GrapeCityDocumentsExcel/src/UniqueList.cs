/*
 * Keeps an ordered list and a hash set in step so that each value appears at most once. The list
 * provides order and indexes, and the set answers membership checks and rejects duplicates. The
 * Try methods report whether a change happened, and the inherited Add, Insert and indexer setter
 * call them and drop the result.
 */
namespace GrapeCity.Documents.Excel
{
    using System.Collections.Generic;

    internal class UniqueList<j> : System.Collections.Generic.IList<j>, System.Collections.Generic.ICollection<j>, System.Collections.Generic.IEnumerable<j>, System.Collections.IEnumerable
    {    
        private readonly System.Collections.Generic.List<j> list;

        private readonly System.Collections.Generic.HashSet<j> set;

        /// <summary>
        /// Starts with a list capacity of 2 and the default equality comparer for the set.
        /// </summary>
        public UniqueList() : this(2, (System.Collections.Generic.IEqualityComparer<j>)System.Collections.Generic.EqualityComparer<j>.Default)
        {

        }

        /// <summary>
        /// The given list is stored as is, not copied, so changes made later through that list do
        /// not reach the set. The set here uses the default comparer.
        /// </summary>
        public UniqueList(System.Collections.Generic.List<j> list)
        {
            this.list = list;
            this.set = new System.Collections.Generic.HashSet<j>();
            foreach (var item in list)
            {
                this.set.Add(item);
            }
        }

        public UniqueList(int capacity, System.Collections.Generic.IEqualityComparer<j> comparer)
        {
            this.list = new System.Collections.Generic.List<j>(capacity);
            this.set = new System.Collections.Generic.HashSet<j>(comparer);
        }

        public System.Collections.Generic.List<j> AsList()
        {
            return this.list;
        }

        [System.Obsolete("The use of this member could cause problem in For or For Each loops. Consider using TrySetValue")]
        public j this[int index]
        {
            get => this.list[index];
            // The result of TrySetValue is discarded, so an assignment can silently shorten the
            // list, as described there.
            set => _ = this.TrySetValue(index, value);
        }

        public bool TrySetValue(int index, j item)
        {
            // The old value leaves the set first, so assigning the same value back succeeds. With
            // [a, b, c], TrySetValue(1, b) leaves the list unchanged and returns true.
            this.set.Remove(this.list[index]);
            if (this.set.Add(item))
            {
                this.list[index] = item;
                return true;
            }
            else
            {
                // If the new value already exists elsewhere, the slot is removed rather than left
                // stale. With [a, b, c], TrySetValue(1, c) leaves [a, c] and returns false.
                this.list.RemoveAt(index);
                return false;
            }
        }

        public int Count => this.list.Count;

        /// <summary>
        /// Gets a value indicating whether the collection is read-only. This property always return false.
        /// </summary>
        public bool IsReadOnly => ((ICollection<j>)this.list).IsReadOnly;

        [System.Obsolete("The use of this member could cause problem when building indexes. Consider using TryAdd or AddOrIndexOf instead.")]
        public void Add(j item)
        {
            this.TryAdd(item);
        }

        /// <summary>
        /// The set decides whether the item is new, and only new items are appended to the list.
        /// </summary>
        public bool TryAdd(j item)
        {
            if (this.set.Add(item))
            {
                this.list.Add(item);
                return true;
            }

            return false;
        }

        /// <summary>
        ///   <para>Adds an object to the end of the list, if the object doesn't already exists in the list, and returns index.</para>
        ///   <para>Returns the index of newly added item or the existing index of item if exists in the list.</para>
        /// </summary>
        public int AddOrIndexOf(j item)
        {
            // A successful TryAdd appends to the end, so the new index is Count - 1. A duplicate
            // falls back to a linear search of the list.
            if (this.TryAdd(item))
            {
                return this.Count - 1;
            }
            else
            {
                return IndexOf(item);
            }
        }

        public void Clear()
        {
            this.set.Clear();
            this.list.Clear();
        }

        public bool Contains(j item)
        {
            return this.set.Contains(item);
        }

        public void CopyTo(j[] array, int arrayIndex)
        {
            this.list.CopyTo(array, arrayIndex);
        }

        public System.Collections.Generic.IEnumerator<j> GetEnumerator()
        {
            return this.list.GetEnumerator();
        }

        public int IndexOf(j item)
        {
            return this.list.IndexOf(item);
        }

        [System.Obsolete("The use of this member could cause problem when building indexes. Consider using TryInsert instead.")]
        public void Insert(int index, j item)
        {
            this.TryInsert(index, item);
        }

        /// <summary>
        /// A duplicate leaves both collections untouched and returns false. Otherwise the item goes
        /// in at index, shifting later items up.
        /// </summary>
        public bool TryInsert(int index, j item)
        {
            if (this.set.Add(item))
            {
                this.list.Insert(index, item);
                return true;
            }
            return false;
        }

        public bool Remove(j item)
        {
            // The list is searched only when the set confirms the item is present, which avoids a
            // linear scan for absent items.
            if (this.set.Remove(item))
            {
                return this.list.Remove(item);
            }

            return false;
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index throws here, when the list is read, before either collection
            // changes.
            j item = this.list[index];
            if (this.set.Remove(item))
            {
                this.list.RemoveAt(index);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)this.list).GetEnumerator();
        }
    }
}
