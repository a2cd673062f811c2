/*
 * Holds one axis line of expandable copies built from a SpanNode. Callers first size it with
 * SetLineCount and create mappers with ItemAt. The first Arrange then groups the entries into
 * ContentSegment and GapSegment runs, drops the entry list, and lays out the segments. After that,
 * position lookups go through the segments, and BuildSpans produces the spans that back
 * OffsetMapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Template
{
    internal class LayoutLine
    {
        private SpanNode context;
        private int lineCount;
        private List<PositionMapper> items = new List<PositionMapper>();
        private AxisLayout axis;
        public List<Segment> segments;

        public SpanNode Context
        {
            get => context;
            private set => context = value;
        }

        public AxisLayout Axis
        {
            get => axis;
            set => axis = value;
        }

        public int LineCount
        {
            get => lineCount;
            private set => lineCount = value;
        }

        public int Start => segments[0].Start;

        public int Length => End - Start;

        public int End => segments[segments.Count - 1].End;

        public LayoutLine(SpanNode node, AxisLayout axisLayout)
        {
            Context = node;
            Axis = axisLayout;
            SetLineCount(1);
        }

        /// <summary>
        /// Only grows the entry list, filling it with nulls. A smaller count lowers LineCount but
        /// keeps the existing entries, and Arrange segments all of them.
        /// </summary>
        public void SetLineCount(int count)
        {
            LineCount = count;
            if (items.Count < count)
            {
                items.AddRange(Enumerable.Repeat((PositionMapper)null, count - items.Count));
            }
        }

        /// <summary>
        /// Creates the mapper on first request. Must be called before the first Arrange, since that
        /// Arrange sets items to null.
        /// </summary>
        public PositionMapper ItemAt(int index)
        {
            if (items[index] == null)
            {
                items[index] = Context.CreateMapping(Axis);
            }

            return items[index];
        }

        /// <summary>
        /// The first call splits the entries into runs. For example, [null, m1, m2, null, null]
        /// gives Gap(0, 1), Content(1, m1 m2) and Gap(3, 2). Later calls only lay the existing
        /// segments out again from position.
        /// </summary>
        public void Arrange(ref int position)
        {
            if (segments == null)
            {
                segments = new List<Segment>();
                ContentSegment content = null;
                GapSegment gap = null;
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i] == null)
                    {
                        if (content != null)
                        {
                            segments.Add(content);
                            content = null;
                        }

                        if (gap == null)
                        {
                            gap = new GapSegment(Context);
                            gap.FirstIndex = i;
                        }

                        gap.Count = i - gap.FirstIndex + 1;
                    }
                    else
                    {
                        if (gap != null)
                        {
                            segments.Add(gap);
                            gap = null;
                        }

                        if (content == null)
                        {
                            content = new ContentSegment();
                            content.FirstIndex = i;
                        }

                        content.items.Add(items[i]);
                    }
                }

                if (gap != null)
                {
                    segments.Add(gap);
                    gap = null;
                }

                if (content != null)
                {
                    segments.Add(content);
                    content = null;
                }

                // Segments now own the mappers. SetLineCount and ItemAt will fail from here on.
                items = null;
            }

            for (int j = 0; j < segments.Count; j++)
            {
                segments[j].Layout(ref position);
            }
        }

        /// <summary>
        /// Produces one span per laid-out copy, labelled with the shift from template to output
        /// position. For example, Start 5, MappedStart 20 and Length 3 give span [20, 23) with
        /// label 15. Spans that reach past UnitSize are clipped, and enumeration stops once a span
        /// would start at or after it.
        /// </summary>
        public LabelList<int> BuildSpans()
        {
            LabelList<int> spans = new LabelList<int>(0, false);
            foreach (PageMapper.AxisSegment item in Enumerate(true))
            {
                if (item.MappedStart >= Axis.UnitSize)
                {
                    break;
                }

                LabelSpan<int> value = default(LabelSpan<int>);
                value.Start = item.MappedStart;
                if (item.MappedEnd > Axis.UnitSize)
                {
                    value.Length = Axis.UnitSize - value.Start;
                }
                else
                {
                    value.Length = item.Length;
                }

                value.Label = item.MappedStart - item.Start;
                spans.Add(value, true);
            }

            return spans;
        }

        public IEnumerable<PageMapper.AxisSegment> Enumerate(bool rebase)
        {
            if (rebase)
            {
                foreach (Segment item in segments)
                {
                    foreach (PageMapper.AxisSegment range in item.EnumerateRanges(true))
                    {
                        yield return range;
                    }
                }

                yield break;
            }

            foreach (PageMapper.AxisSegment range in segments[0].EnumerateRanges(false))
            {
                yield return range;
            }
        }

        public int ResolvePosition(int index, int start, int end)
        {
            Segment segment = SegmentAt(index);
            return segment.ResolvePosition(index - segment.FirstIndex, start, end);
        }

        public int ResolveOffset(int index, int offset)
        {
            Segment segment = SegmentAt(index);
            return segment.ResolveOffset(index - segment.FirstIndex, offset);
        }

        /// <summary>
        /// Returns null when no segment covers index.
        /// </summary>
        public Segment SegmentAt(int index)
        {
            foreach (Segment segment in segments)
            {
                if (segment.FirstIndex <= index && segment.EndIndex > index)
                {
                    return segment;
                }
            }

            return null;
        }
    }
}
