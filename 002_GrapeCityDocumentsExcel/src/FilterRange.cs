using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Defines a range and value
    /// A Range may not be null but its Value might be.
    /// Span starts at zero index.
    /// </summary>
    /// <typeparam name="T">Value type must implement IComparable and IEquatable. Nullable.</typeparam>
    internal class FilterRange<T> : IEquatable<FilterRange<T>> where T : IComparable<T>, IEquatable<T>
    {
        /// <summary>
        /// Start of range.
        /// </summary>
        public int Start;

        /// <summary>
        /// End of range - this excludes the end item.
        /// </summary>
        public int End;

        /// <summary>
        /// Value. CanBeNull. Null indicates that there was nothing set.
        /// </summary>
        public NestedRanges<T> Nested;

        /// <summary>
        /// Length of the item - calculated from Start and End.
        /// </summary>
        public int Length
        {
            get { return End - Start; }
            set { End = Start + value; }
        }

        /// <summary>
        /// Set Position and End. Does not set Run or Value.
        /// </summary>
        public void Set(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Adjust the range.
        /// </summary>
        /// <param name="amount">Range amount. Can be negative to reduce the item.</param>
        public void Offset(int amount)
        {
            Start += amount;
            // The length is unchanged, and there is no overflow check.
            End += amount;
        }

        public FilterRange<T> Clone()
        {
            var span = new FilterRange<T>();
            span.Start = Start;
            // Start must be set first, because the Length setter computes End from Start.
            span.Length = Length;
            // A null Nested stays null in the clone.
            if (Nested != null)
            {
                span.Nested = Nested.DeepCopy();
            }
            return span;
        }


        public bool Equals(FilterRange<T> other)
        {
            if (other == null)
                return false;

            if (Start == other.Start
                && End == other.End)
            {
                // Equal positions with both Nested non-null and equal are a match.
                if (this.Nested != null && other.Nested != null && this.Nested.Equals(other.Nested))
                {
                    return true;
                }

                // Otherwise a null Nested and one with c set count as equal to each other, so
                // either side may be either form.
                if (Nested == null || Nested.IsEmpty)
                {
                    if (other.Nested == null || other.Nested.IsEmpty)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
