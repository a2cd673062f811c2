using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The spans nested in a FilterRange: an ordered list of ranges, each of which may nest its
    /// own (IsEmpty: whether there are none; DeepCopy: a deep copy).
    /// </summary>
    internal class NestedRanges<T> : IEquatable<NestedRanges<T>> where T : IComparable<T>, IEquatable<T>
    {
        public readonly List<FilterRange<T>> Items = new List<FilterRange<T>>();

        /// <summary>Whether no span is nested.</summary>
        public bool IsEmpty => Items.Count == 0;

        /// <summary>A copy whose spans (and theirs) are copies.</summary>
        public NestedRanges<T> DeepCopy()
        {
            var copy = new NestedRanges<T>();
            foreach (FilterRange<T> item in Items)
                copy.Items.Add(item.Clone());
            return copy;
        }

        public bool Equals(NestedRanges<T> other)
        {
            if (other == null || other.Items.Count != Items.Count)
                return false;
            for (int i = 0; i < Items.Count; i++)
            {
                if (!Items[i].Equals(other.Items[i]))
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as NestedRanges<T>);

        public override int GetHashCode() => Items.Count;
    }
}
