using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A table of object values that cells hold by index (user-defined values, rich values and
    /// the like): each distinct object is kept once, with the number of cells that use it.
    /// </summary>
    internal class DynamicTable
    {
        private readonly List<object> items = new List<object>();
        private readonly List<int> uses = new List<int>();
        private readonly Dictionary<object, int> lookup = new Dictionary<object, int>();
        private readonly List<Type> types = new List<Type>();

        /// <summary>The number of objects the table holds.</summary>
        public int Count => items.Count;

        /// <summary>
        /// Names a kind of object the table holds.
        /// </summary>
        public void AddType(Type type)
        {
            if (!types.Contains(type))
            {
                types.Add(type);
            }
        }

        /// <summary>
        /// The index of an object, added when the table does not hold it yet; its use count grows
        /// by <paramref name="useCount"/>.
        /// </summary>
        public int AddValue(object value, int useCount)
        {
            int index;
            if (value != null && lookup.TryGetValue(value, out index))
            {
                uses[index] += useCount;
                return index;
            }
            index = items.Count;
            items.Add(value);
            uses.Add(useCount);
            if (value != null)
            {
                lookup[value] = index;
            }
            return index;
        }

        /// <summary>
        /// Puts an object in place of the one at an index (a placeholder the loader registered
        /// before the value was resolved); the use count stays. An index out of the table is passed over.
        /// </summary>
        public void ReplaceValue(int index, object value)
        {
            if (index < 0 || index >= items.Count)
            {
                return;
            }
            object old = items[index];
            if (old != null && lookup.TryGetValue(old, out int oldIndex) && oldIndex == index)
            {
                lookup.Remove(old);
            }
            items[index] = value;
            if (value != null && !lookup.ContainsKey(value))
            {
                lookup[value] = index;
            }
        }

        /// <summary>
        /// The object at an index; null for an index out of the table.
        /// </summary>
        public object GetValue(int index)
        {
            if (index < 0 || index >= items.Count)
            {
                return null;
            }
            return items[index];
        }
    }
}
