using System;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// A run of positions [Start, End) that carries a Label (for the layout lines, the shift from
    /// the template position to the output position).
    /// </summary>
    internal struct LabelSpan<T>
    {
        /// <summary>The first position.</summary>
        public int Start;

        /// <summary>The position after the last one.</summary>
        public int End;

        /// <summary>The label.</summary>
        public T Label;

        /// <summary>
        /// The length; setting it moves the end, e.g. start 95 and length 5 end at 100.
        /// </summary>
        public int Length
        {
            get { return End - Start; }
            set { End = Start + value; }
        }

        /// <summary>
        /// Moves the run by offset, keeping its length and label.
        /// </summary>
        public void Shift(int offset)
        {
            Start += offset;
            End += offset;
        }
    }

    /// <summary>
    /// Labelled runs in ascending position order. DefaultLabel is the list's default label and KeepEmpty whether empty
    /// runs are kept; lists built from this one take both over.
    /// </summary>
    internal class LabelList<T> : IEnumerable<LabelSpan<T>>
    {
        private readonly List<LabelSpan<T>> spans = new List<LabelSpan<T>>();
        private readonly T defaultLabel;
        private readonly bool keepEmpty;

        public LabelList(T defaultLabel, bool keepEmpty)
        {
            this.defaultLabel = defaultLabel;
            this.keepEmpty = keepEmpty;
        }

        public T DefaultLabel
        {
            get { return defaultLabel; }
        }

        public bool KeepEmpty
        {
            get { return keepEmpty; }
        }

        /// <summary>The number of runs.</summary>
        public int Count
        {
            get { return spans.Count; }
        }

        public LabelSpan<T> this[int index]
        {
            get { return spans[index]; }
            set { spans[index] = value; }
        }

        /// <summary>
        /// Appends a run after the last one; with merge, a run that starts where the last one ends
        /// and has the same label lengthens it instead. Empty runs are dropped unless KeepEmpty.
        /// </summary>
        public void Add(LabelSpan<T> span, bool merge)
        {
            if (span.End <= span.Start && !keepEmpty)
            {
                return;
            }
            int last = spans.Count - 1;
            if (merge && last >= 0 && spans[last].End == span.Start && EqualityComparer<T>.Default.Equals(spans[last].Label, span.Label))
            {
                LabelSpan<T> previous = spans[last];
                previous.End = span.End;
                spans[last] = previous;
                return;
            }
            spans.Add(span);
        }

        /// <summary>
        /// The index of the run holding position, or -1 when no run holds it.
        /// </summary>
        public int IndexOf(int position)
        {
            int low = 0;
            int high = spans.Count - 1;
            while (low <= high)
            {
                int middle = (low + high) / 2;
                LabelSpan<T> span = spans[middle];
                if (position < span.Start)
                {
                    high = middle - 1;
                }
                else if (position >= span.End)
                {
                    low = middle + 1;
                }
                else
                {
                    return middle;
                }
            }
            return -1;
        }

        /// <summary>
        /// A copy with the same settings and runs.
        /// </summary>
        public LabelList<T> Clone()
        {
            LabelList<T> copy = new LabelList<T>(defaultLabel, keepEmpty);
            copy.spans.AddRange(spans);
            return copy;
        }

        public IEnumerator<LabelSpan<T>> GetEnumerator()
        {
            return spans.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
