/*
 * Keeps a list of style bags without duplicates, where an item's position in the list is its id.
 * GetOrAdd returns the position of an equal item already present, or appends the item and returns
 * its new position. A dictionary maps each item to that position. Update and Reset work on the
 * same list and dictionary, and the two must always change together.
 */
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class StyleCollection<T> : IEnumerable<T>, IEnumerable where T : PropertyBag
    {
        private List<T> items;

        /// <summary>
        /// Keyed by object, so lookups use each item's Equals(object) and GetHashCode. An item must
        /// not change after it is added, or its entry can no longer be found.
        /// </summary>
        private Dictionary<object, int> indexes;

        private string name;

        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            private set
            {
                this.name = value;
            }
        }

        public StyleCollection(string name)
        {
            this.items = new List<T>();
            this.indexes = new Dictionary<object, int>();
            this.Name = name;
        }

        public void Clear()
        {
            this.items.Clear();
            this.indexes.Clear();
        }

        /// <summary>
        /// A null item makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public int GetOrAdd(T item)
        {
            if (this.indexes.TryGetValue(item, out var value))
            {
                return value;
            }

            value = this.items.Count;
            this.items.Add(item);
            this.indexes.Add(item, value);
            return value;
        }

        /// <summary>
        /// Merges item into a copy of the stored entry at index, and returns the index of the merged
        /// entry after the equality lookup; the stored entry is left as it is.
        /// </summary>
        public int Update(int index, T item)
        {
            PropertyBag bag = (PropertyBag)this.ItemAt(index).CloneProperties();
            bag.MergeMissing(item, true);
            return this.GetOrAdd((T)bag);
        }

        /// <summary>
        /// Returns the stored object, not a copy. An index outside 0 to Count - 1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T ItemAt(int index)
        {
            return this.items[index];
        }

        /// <summary>
        /// Two equal items in source make Dictionary.Add throw ArgumentException after the list has
        /// already been filled.
        /// </summary>
        public void Reset(IEnumerable<T> source)
        {
            this.items.Clear();
            this.indexes.Clear();
            if (source != null)
            {
                this.items.AddRange(source);
                for (int i = 0; i < this.items.Count; i++)
                {
                    this.indexes.Add(this.items[i], i);
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
