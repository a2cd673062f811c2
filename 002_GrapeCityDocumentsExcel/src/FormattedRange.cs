using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Half-open range [Start, End) that carries a FilterRangeCollection payload.
    /// </summary>
    internal class FormattedRange : IEquatable<FormattedRange>
    {
        public int Start;
        public int End;
        public FilterRangeCollection Format;

        /// <summary>
        /// Length of this item.
        /// Sets End based on the new value.
        /// </summary>
        public int Length
        {
            get { return End - Start; }
            set { End = Start + value; }
        }

        public FilterRangeCollection Formatting
        {
            // Reading Formatting creates and stores an empty collection when Format is null. As a
            // result, Equals and both merge methods populate Format on the items they touch.
            get { return Format ?? (Format = new FilterRangeCollection()); }
            set { Format = value; }
        }

        /// <summary>
        /// Remove 'length' items from position.
        /// Returns true if the items overlapped.
        /// </summary>
        public bool RemoveRange(int itemPosition, int itemLength)
        {
            // Calculate the position where the span ends.
            int endPosition = (itemPosition + itemLength);
            // Uses the same half-open removal rules as IndexRange.RemoveRange. For example,
            // [10,20) minus (12, length 3) becomes [10,17).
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
                    this.Start = endPosition;
                }
                else
                {
                    this.End = Start;
                }
            }
            else if (endPosition < End)
            {
                this.End -= itemLength;
            }
            else
            {
                this.End = itemPosition;
            }

            return true;
        }

        public bool Equals(FormattedRange other)
        {
            if (other == null)
            {
                return false;
            }

            if (Start != other.Start || End != other.End)
            {
                return false;
            }

            return Formatting.Equals(other.Formatting);
        }

        /// <summary>
        /// Clone the item.
        /// </summary>
        public FormattedRange Clone()
        {
            var newSpan = new FormattedRange();
            newSpan.Start = Start;
            newSpan.End = End;
            // Reads Format rather than Formatting, so cloning allocates nothing, and a null Format
            // stays null.
            if (Format != null)
            {
                newSpan.Format = Format.ae();
            }
            return newSpan;
        }

        /// <summary>
        /// Alters the span position.
        /// Does not set runs.
        /// </summary>
        public void Set(int start, int end)
        {
            this.Start = start;
            End = end;
        }

        /// <summary>
        /// Attempt to combine with another item.
        /// If it works this item becomes bigger.
        /// </summary>
        /// <param name="other"></param>
        public bool MergeWith(FormattedRange other)
        {
            // Overlapping or touching ranges can merge, but only when their formatting is equal.
            if (End < other.Start || other.End < Start)
            {
                return false;
            }

            if (!Formatting.Equals(other.Formatting))
            {
                return false;
            }

            Set(Math.Min(this.Start, other.Start), Math.Max(End, other.End));

            return true;
        }

        /// <summary>
        /// Supports index grid merging.
        /// </summary>
        public bool TryMergeWith(CellRange cell)
        {
            if (End < cell.h || cell.q < Start)
            {
                return false;
            }

            // The cell's interval is cell.h to cell.q. It merges only when the formatting holds
            // exactly one entry whose Start and Length equal cell.g and cell.i, which is the shape
            // FromCell builds.
            if (Formatting.g != 1 || Formatting[0].Start != cell.g || Formatting[0].Length != cell.i)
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
            Start += amount;
            End += amount;
        }

        public static FormattedRange FromCell(CellRange cell)
        {
            // Initializer assignments run in order, so Start is set before the Length setter
            // computes End = cell.h + cell.j.
            var returnValue = new FormattedRange()
            {
                Start = cell.h,
                Length = cell.j,
                Formatting = new FilterRangeCollection()
            };
            // The formatting starts with the single entry built from cell.g and cell.i.
            returnValue.Formatting.e(new IndexRange
            {
                Start = cell.g,
                Length = cell.i
            }, true);
            return returnValue;
        }
    }
}
