/*
 * Gives each distinct item a position in insertion order and finds it again through a dictionary
 * from item to position. GetOrAddIndex and ReplaceAll keep the list and the dictionary in step,
 * while AppendUnindexed adds to the list alone.
 */
using System.Collections.Generic;
using System.Collections;

namespace GrapeCity.Documents.Excel
{
    internal class IndexedList<T> : IEnumerable<T>
    {
        private List<T> items = new List<T>();
        private Dictionary<object, int> indexes = new Dictionary<object, int>();
        /// <summary>
        /// Dictionary keys cannot be null, so null items are stored under this shared object
        /// instead.
        /// </summary>
        private static readonly object nullKey = new object();
        public int Count
        {
            get { return items.Count; }
        }
        public void Clear()
        {
            items.Clear();
            indexes.Clear();
        }
        public int GetOrAddIndex(T item)
        {
            // Equal items share one slot: adding A, B, A, null, null returns 0, 1, 0, 2, 2.
            object key = item == null ? nullKey : item;
            int index;
            if (indexes.TryGetValue(key, out index))
                return index;
            index = items.Count;
            items.Add(item);
            indexes.Add(key, index);
            return index;
        }
        public T GetAt(int index)
        {
            return items[index];
        }
        public void ReplaceAll(IEnumerable<T> values)
        {
            items.Clear();
            indexes.Clear();
            if (values == null)
                return;
            items.AddRange(values);
            for (int index = 0; index < items.Count; index++)
            {
                object key = items[index] == null ? nullKey : items[index];
                // If the input holds two equal values, this Add throws ArgumentException.
                indexes.Add(key, index);
            }
        }
        public void AppendUnindexed(T item)
        {
            // No dictionary entry is made here, so an equal item passed later to GetOrAddIndex
            // gets a new slot.
            items.Add(item);
        }
        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
