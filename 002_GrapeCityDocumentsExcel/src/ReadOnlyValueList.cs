/*
 * Copies a sequence into a read-only list that compares by content. Two lists are equal when they
 * hold equal items in the same order, and the hash is built so that such lists hash alike.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal class ReadOnlyValueList<T> : IReadOnlyList<T>
    {
        readonly List<T> items = new List<T>();

        public ReadOnlyValueList(IEnumerable<T> values)
        {
            // Items are copied once here, so later changes to the source sequence are not seen. A
            // null sequence throws.
            foreach (var obj in values)
            {
                this.items.Add(obj);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public override int GetHashCode()
        {
            // XOR ignores order and skips null items. For ints [5, 3], the hash is 2 ^ 5 ^ 3 = 4,
            // the same as for [3, 5].
            var hash = items.Count.GetHashCode();
            foreach (var x in items)
            {
                if (x != null)
                    hash ^= x.GetHashCode();
            }

            return hash;
        }
        public override bool Equals(object other)
        {
            var list = other as ReadOnlyValueList<T>;
            if (list != null)
            {
                if (Count != list.Count)
                    return false;
                for (int i = 0; i < Count; ++i)
                {
                    // The static object.Equals handles null items on either side.
                    if (!Equals(this[i], list[i]))
                        return false;
                }
                return true;
            }
            return false;
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public int Count => items.Count;
    }
}
