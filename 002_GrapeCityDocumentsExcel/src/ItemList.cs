/*
 * Wraps a fixed-length array of IconSetSpec entries for indexing and enumeration. A write through
 * the indexer marks the list as modified. Clone gives the copy a new array holding the same
 * entries.
 */
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class ItemList : IEnumerable<IconSetSpec>
    {
        private IconSetSpec[] items;
        /// <summary>
        /// Set only by the indexer setter or the property setter; nothing here clears it.
        /// </summary>
        private bool isModified;

        public bool IsModified
        {
            get
            {
                return isModified;
            }

            set
            {
                isModified = value;
            }
        }

        public int Count
        {
            get
            {
                // The length of the array given to the constructor; the list can't grow or shrink.
                return items.Length;
            }
        }

        public IconSetSpec this[int index]
        {
            get
            {
                return items[index];
            }

            set
            {
                // Writes go into the array passed to the constructor, which is stored without
                // copying, so anyone else holding that array sees the change.
                items[index] = value;
                IsModified = true;
            }
        }

        public ItemList(IconSetSpec[] a)
        {
            this.items = a;
        }

        public IEnumerator<IconSetSpec> GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item;
            }
        }

        public ItemList Clone()
        {
            var clone = (ItemList)MemberwiseClone();
            if (items != null)
            {
                // A new array lets the clone's slots be replaced on their own; the entries are
                // assigned one by one, not cloned, and IsModified carries over through
                // MemberwiseClone.
                clone.items = new IconSetSpec[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    clone.items[i] = items[i];
                }
            }

            return clone;
        }
    }
}
