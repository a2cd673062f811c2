/*
 * Holds a half-open span of positions, Start through End with End excluded, as a value type. Shift
 * moves the span, UnionWith grows it to cover a touching or overlapping span, and RemoveRange cuts
 * an overlapping stretch out of it. Because it is a struct, these methods change only the copy
 * they are called on.
 */
using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represent a span with start and end positions.
    /// </summary>
    internal struct IndexRange : IEquatable<IndexRange>
    {
        public int Start;
        public int End;

        /// <summary>
        /// Length of the Span.
        /// </summary>
        public int Length
        {
            get { return End - Start; }
            // Setting Length keeps Start and moves End.
            set { End = Start + value; }
        }

        public bool Equals(IndexRange other)
        {
            return Start == other.Start && End == other.End;
        }

        public void Set(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// An End above zero whose sum comes out negative is set to int.MaxValue. For example, End
        /// int.MaxValue shifted by 1 stays int.MaxValue. An End of zero or below is shifted without
        /// this check, and Start is never clamped.
        /// </summary>
        public void Shift(int index)
        {
            Start += index;
            if (End > 0)
            {
                End += index;
                if (End < 0)
                {
                    End = int.MaxValue;
                }
            }
            else
            {
                End += index;
            }
        }

        public bool UnionWith(IndexRange span)
        {
            // Touching spans also merge: [0,3) with [3,5) gives [0,5). If there is a gap, it
            // returns false and the span is unchanged.
            if (span.Start > End || span.End < Start)
            {
                return false;
            }

            Start = Math.Min(Start, span.Start);
            End = Math.Max(End, span.End);

            return true;

        }

        /// <summary>
        /// Remove the specified Span.
        /// </summary>
        /// <param name="span">Span to remove.</param>
        /// <returns>True if the items overlapped</returns>
        public bool RemoveSpan(IndexRange span)
        {
            return RemoveRange(span.Start, span.Length);
        }

        /// <summary>
        /// Allows overlap removal.
        /// </summary>
        /// <returns>True if the items overlapped</returns>
        public bool RemoveRange(int itemPosition, int itemLength)
        {
            int endPosition = (itemPosition + itemLength);
            // A removal that only touches Start or End does not overlap, so it returns false and
            // leaves the span unchanged.
            if (itemPosition >= End || endPosition <= Start)
            {
                return false;
            }

            // Perform removal & contraction.
            if (itemPosition <= Start)
            {
                // Remove the span.
                if (endPosition < End)
                {
                    // The removal covers the front, so the remaining positions keep their values:
                    // [2,8) minus position 0 with length 5 gives [5,8).
                    Start = endPosition;
                }
                else
                {
                    // The removal covers the whole span, which becomes empty at its old Start.
                    End = Start;
                }
            }
            else if (endPosition < End)
            {
                // The removal lies strictly inside, so the span shrinks by the removed length:
                // [2,8) minus position 4 with length 2 gives [2,6).
                End -= itemLength;
            }
            else
            {
                // The removal covers the tail: [2,8) minus position 5 with length 10 gives [2,5).
                End = itemPosition;
            }

            return true;
        }
    }
}
