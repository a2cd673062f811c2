using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Holds a span & the list of items for the segment.
    /// </summary>
    internal class RowSpanGroup<T> : IEquatable<RowSpanGroup<T>> where T : IEquatable<T>
    {
        /// <summary>
        /// Start position of the segment.
        /// </summary>
        public int Start;

        /// <summary>
        /// Length of the segment.
        /// </summary>
        public int Length;

        /// <summary>
        /// Holds zero or more SpanItems.
        /// </summary>
        public List<pj<T>> Segments;

        /// <summary>
        /// End position of the segment. This does not count in the segment.
        /// </summary>
        public int End
        {
            get { return this.Start + this.Length; }
        }

        public bool Equals(RowSpanGroup<T> other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.Start != Start || other.Length != Length)
            {
                return false;
            }

            // A null list and an empty list of segments count as equal.
            if (this.Segments == null || this.Segments.Count == 0)
            {
                if (other.Segments == null || other.Segments.Count == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if ( other.Segments == null || other.Segments.Count != this.Segments.Count)
            {
                return false;
            }

            // Segments are compared in order, element by element, with their own Equals.
            for (var i = 0; i < this.Segments.Count; i++)
            {
                if (!this.Segments[i].Equals(other.Segments[i]))
                {
                    return false;
                }
            }
            return true;
        }

        public RowSpanGroup<T> Clone()
        {
            var segment = new RowSpanGroup<T>();
            segment.Start = Start;
            segment.Length = Length;
            // A null list stays null, and an empty list yields a new empty list. Each element is
            // replaced by the result of its c().
            if (this.Segments != null)
            {
                segment.Segments = new List<pj<T>>();
                foreach (var item in this.Segments)
                {
                    segment.Segments.Add(item.c());
                }
            }
            return segment;
        }

        public void Set(int start, int end)
        {
            this.Start = start;
            // End is turned into a Length. For example, Set(4,10) gives Length 6 and End 10, and
            // an end below start gives a negative Length.
            this.Length = end - this.Start;
        }
    }
}
