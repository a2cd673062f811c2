/*
 * A run of consecutive line entries that each have their own PositionMapper, laid out one after
 * another. Start and End come from the first and last mapper, so they assume the list is not
 * empty, which LayoutLine ensures when it builds segments.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal class ContentSegment : Segment
    {
        public List<PositionMapper> items = new List<PositionMapper>();

        private int firstIndex;

        public int Start => items[0].StartPosition;

        public int End => items[items.Count - 1].EndPosition;

        public int Size => End - Start;

        public int FirstIndex
        {
            get => firstIndex;
            set => firstIndex = value;
        }

        public int Count => items.Count;

        public int EndIndex => FirstIndex + Count;

        /// <summary>
        /// With rebase, yields every mapper's segments. Without rebase, it yields only the first
        /// mapper's segments.
        /// </summary>
        public IEnumerable<PageMapper.AxisSegment> EnumerateRanges(bool rebase)
        {
            if (rebase)
            {
                foreach (PositionMapper mapper in items)
                {
                    foreach (PageMapper.AxisSegment range in mapper.EnumerateSegments(true))
                    {
                        yield return range;
                    }
                }
            }
            else
            {
                foreach (PageMapper.AxisSegment range in items[0].EnumerateSegments(false))
                {
                    yield return range;
                }
            }
        }

        /// <summary>
        /// Each mapper is laid out right after the previous one, so position ends after the last
        /// copy.
        /// </summary>
        public void Layout(ref int position)
        {
            foreach (PositionMapper mapper in items)
            {
                mapper.Relayout(ref position);
            }
        }

        public int ResolveOffset(int index, int offset)
        {
            return items[index].MapPosition(offset);
        }

        public int ResolvePosition(int index, int start, int end)
        {
            return items[index].MapRange(start, end);
        }
    }
}
