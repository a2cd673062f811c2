using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Defines a range and value
    /// A Range may not be null but its Value might be.
    /// Span starts at zero index.
    /// </summary>
    /// <typeparam name="T">Value type must implement IEquatable. Nullable.</typeparam>
    internal class ValuedRange<T> : IEquatable<ValuedRange<T>> where T : IEquatable<T>
    {
        /// <summary>
        /// Start of the Span.
        /// </summary>
        public int Start;

        /// <summary>
        /// End of the Span.
        /// </summary>
        public int End;

        private AnchorCollection<T> content;

        /// <summary>
        /// Length of the item.
        /// </summary>
        public int Length
        {
            get { return End - Start; }
            set { End = Start + value; }
        }

        /// <summary>
        /// Content is never null after construction unless a caller assigns null.
        /// </summary>
        public AnchorCollection<T> Content
        {
            get { return content; }
            set
            {
                _ = content.k;
                content = value;
            }
        }

        public ValuedRange(T value, bool isNull)
        {
            content = new AnchorCollection<T>(value, isNull);
        }

        public bool Equals(ValuedRange<T> other)
        {
            if (other == null)
            {
                return false;
            }

            if (Start != other.Start || End != other.End)
            {
                return false;
            }

            return Content.Equals(other.Content);
        }

        /// <summary>
        /// Clone the item.
        /// </summary>
        public ValuedRange<T> Clone()
        {
            // The clone always gets its own content, built from content.j and content.k, and
            // replaced by content.au() when content.h is positive.
            var newSpan = new ValuedRange<T>(this.content.j, this.content.k);
            newSpan.Start = Start;
            newSpan.End = End;
            if (content.h > 0)
            {
                newSpan.content = content.au();
            }
            return newSpan;
        }

        /// <summary>
        /// Helper method to reuse.
        /// </summary>
        public void Reset()
        {
            Start = 0;
            End = 0;
            // Reset keeps the same content object and calls u on it, instead of replacing it.
            if (Content != null)
            {
                Content.u();
            }
        }

        /// <summary>
        /// Alters the span position.
        /// Does not set runs.
        /// </summary>
        public void Set(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Attempt to combine with another item.
        /// If it works this item becomes bigger.
        /// </summary>
        /// <param name="other"></param>
        public bool MergeWith(ValuedRange<T> other)
        {
            // Overlapping or touching ranges can merge, but only when their Content is equal.
            if (End < other.Start || other.End < Start)
            {
                return false;
            }

            if (!Content.Equals(other.Content))
            {
                return false;
            }

            Set(Math.Min(this.Start, other.Start), Math.Max(End, other.End));

            return true;
        }

        /// <summary>
        /// Supports index grid merging.
        /// </summary>
        public bool TryMergeWith(CellRange cell, T value)
        {
            if (End < cell.h || cell.q < Start)
            {
                return false;
            }

            // The cell's interval is cell.h to cell.q. The content must hold exactly one entry
            // whose jbr and d equal cell.g and cell.i.
            if (Content.h != 1 || Content.g[0].jbr != cell.g || Content.g[0].d != cell.i)
            {
                return false;
            }

            // The entry's jbt and value must match: either both are null, or jbt.Equals(value).
            if (Content.g[0].jbt != null && !Content.g[0].jbt.Equals(value))
            {
                return false;
            }

            if (Content.g[0].jbt == null && value != null)
            {
                return false;
            }

            Set(Math.Min(Start, cell.h), Math.Max(End, cell.q));

            return true;
        }

        /// <summary>
        /// Move the item along a certain amount.
        /// </summary>
        /// <param name="amount"></param>
        public void Shift(int amount)
        {
            // Start and End move together, and there is no overflow check.
            Start += amount;
            End += amount;
        }
    }
}
