/*
 * A run of consecutive line entries without mappers. Each entry is a plain copy of the context
 * span, repeated Count times from Start.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal class GapSegment : Segment
    {
        public SpanNode context;

        private int start;

        private int end;

        private int firstIndex;

        private int count;

        public int Start
        {
            get => start;
            private set => start = value;
        }

        public int End
        {
            get => end;
            private set => end = value;
        }

        public int Size => End - Start;

        public int FirstIndex
        {
            get => firstIndex;
            set => firstIndex = value;
        }

        public int Count
        {
            get => count;
            set => count = value;
        }

        public int EndIndex => FirstIndex + Count;

        public GapSegment(SpanNode node)
        {
            context = node;
        }

        /// <summary>
        /// With rebase, yields one range per repetition: repetition i starts at Start + Length * i
        /// and maps back to the context's Start. Without rebase, it yields only the first
        /// repetition.
        /// </summary>
        public IEnumerable<PageMapper.AxisSegment> EnumerateRanges(bool rebase)
        {
            if (rebase)
            {
                for (int i = 0; i < Count; i++)
                {
                    PageMapper.AxisSegment range = default(PageMapper.AxisSegment);
                    range.MappedStart = Start + context.Length * i;
                    range.Length = context.Length;
                    range.Start = context.Start;
                    yield return range;
                }
            }
            else
            {
                PageMapper.AxisSegment range = default(PageMapper.AxisSegment);
                range.MappedStart = Start;
                range.Length = context.Length;
                range.Start = context.Start;
                yield return range;
            }
        }

        /// <summary>
        /// Occupies Count copies of the context length. For example, position 40, length 3 and
        /// count 4 give Start 40 and End 52.
        /// </summary>
        public void Layout(ref int position)
        {
            Start = position;
            position += context.Length * Count;
            End = position;
        }

        /// <summary>
        /// Maps a template position into repetition index. For example, Start 100, context Start
        /// 10, length 4, index 2 and offset 11 give 100 - 10 + 11 + 8 = 109.
        /// </summary>
        public int ResolveOffset(int index, int offset)
        {
            return Start - context.Start + offset + context.Length * index;
        }

        /// <summary>
        /// Ignores start and maps only end.
        /// </summary>
        public int ResolvePosition(int index, int start, int end)
        {
            return ResolveOffset(index, end);
        }
    }
}
