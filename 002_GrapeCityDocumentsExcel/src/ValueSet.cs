using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds a list of values. Values can be null.
    /// </summary>
    internal class ValueSet<T> : IEquatable<ValueSet<T>> where T : IEquatable<T>
    {
        /// <summary>
        /// The stored values.
        /// </summary>
        public List<T> Items
        {
            // This is the live list, so edits through it change equality and the hash.
            get { return items; }
        }

        /// <summary>
        /// True if there are no items.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return items.Count == 0;
            }
        }

        /// <summary>
        /// Private item store.
        /// </summary>
        private readonly List<T> items = new List<T>();

        public ValueSet()
        {
        }

        /// <summary>
        /// Add a single value.
        /// Values can be null.
        /// </summary>
        /// <param name="value"></param>
        public ValueSet(T value)
        {
            items.Add(value);
        }

        /// <summary>
        /// Allow adding an IEnumerable to the list.
        /// Values can be null.
        /// </summary>
        /// <param name="values">Must not be null yet the individual values can be null.</param>
        public ValueSet(IEnumerable<T> values)
        {
            // A null sequence makes AddRange throw ArgumentNullException.
            items.AddRange(values);
        }

        public bool Equals(ValueSet<T> other)
        {
            if ((other == null) || items.Count != other.items.Count)
            {
                return false;
            }

            for (int i = 0; i < this.items.Count; ++i)
            {
                // The comparison is order-sensitive: [1,2] and [2,1] are not equal.
                if (!EqualityComparer<T>.Default.Equals(this.items[i], other.items[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ValueSet<T>);
        }

        public override int GetHashCode()
        {
            int res = 0;
            if (this.items != null && this.items.Count > 0)
            {
                foreach (T value in this.items)
                {
                    // XOR ignores order, and duplicate pairs cancel. For example, [a,a] hashes to
                    // 0, the same as an empty set.
                    res = res ^ (value == null ? 0 : value.GetHashCode());
                }
            }
            return res;
        }

        /// <summary>
        /// Append the values of another set.
        /// </summary>
        /// <param name="other"></param>
        public void Append(ValueSet<T> other)
        {
            // other must not be null. Duplicates are appended as they are.
            if (other.items.Count == 0)
            {
                return;
            }

            items.AddRange(other.items);

        }

        /// <summary>
        /// Intersect two lists.
        /// </summary>
        /// <param name="other"></param>
        public void IntersectWith(ValueSet<T> other)
        {
            // An empty set stays empty whatever other holds. other must be non-null once this set
            // has items.
            if (items.Count == 0)
            {
                return;
            }

            if (other.items.Count == 0)
            {
                items.Clear();
                return;
            }

            // RemoveAt shifts the next item into the same slot, so index only advances on a keep.
            // Order and duplicates survive: {1,2,2,3} ∩ {2} gives {2,2}. Each Contains call scans
            // other linearly.
            int index = 0;
            while (index < items.Count)
            {
                if (!other.items.Contains(items[index]))
                {
                    items.RemoveAt(index);
                }
                else
                {
                    ++index;
                }
            }
        }

        /// <summary>
        /// Subtract elements. After the operation only holding elements that are unique to this array.
        /// </summary>
        public void ExceptWith(ValueSet<T> other)
        {
            // Unlike IntersectWith, a null or empty other leaves this set unchanged.
            if (this.items.Count == 0 || other == null || other.items.Count == 0)
            {
                return;
            }

            // For example, {1,2,2,3} except {2} gives {1,3}, keeping order.
            int index = 0;
            while (index < items.Count)
            {
                if (other.items.Contains(items[index]))
                {
                    items.RemoveAt(index);
                }
                else
                {
                    ++index;
                }
            }
        }

        /// <summary>
        /// Return a clone.
        /// </summary>
        public ValueSet<T> Copy()
        {
            var res = new ValueSet<T>();

            if (this.items.Count > 0)
            {
                // The copy gets its own list, but reference-type items are shared with this set.
                res.items.AddRange(this.items);
            }
            return res;
        }
    }
}
