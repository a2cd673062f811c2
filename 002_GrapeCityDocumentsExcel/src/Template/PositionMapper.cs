/*
 * Maps original positions along one axis of a SpanNode to their positions after the node's child
 * LayoutLines have been arranged. Range holds the original span, StartPosition and EndPosition
 * hold the arranged one, and Segments holds one LayoutLine per child span in order. Relayout sets
 * the arranged positions by walking the segments. Mapping, MapPosition and GetVisibleSpans then
 * read them through EnumerateSegments or CalcAsGraphLayout. Mapping and MapPosition keep what they
 * compute and nothing here clears it, so Relayout has to run before their first call.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// 表达一行（列）
    /// </summary>
    internal class PositionMapper
    {
        private PageMapper.AxisMap _result;
        private Dictionary<ReportNode, LayoutLine> _graphToGraphLayout;
        private Dictionary<int, int> _originalToNew = new Dictionary<int, int>();
        public List<LayoutLine> Segments = new List<LayoutLine>();
        /// <summary>
        /// 所属表
        /// </summary>
        public AxisLayout Source { get; private set; }
        /// <summary>
        /// 该行（列）的对齐线
        /// </summary>
        public SpanNode Range { get; set; }
        public int EndPosition;
        public int StartPosition;
        public int Length => EndPosition - StartPosition;
        /// <summary>
        /// 计算结果
        /// </summary>
        public PageMapper.AxisMap Mapping
        {
            get
            {
                // Built once. Runs of segments that continue each other in both original and
                // mapped coordinates are joined. For example, (Start 5, MappedStart 10, Length 2)
                // followed by (7, 12, 3) becomes (5, 10, 5), with the extra length added to the
                // segment already in the list.
                if (_result == null)
                {
                    _result = new PageMapper.AxisMap();
                    _result.Tracker = Source.OffsetMapper;
                    _result.Origin = Range.Start;
                    _result.TotalLength = StartPosition;
                    _result.Start = Range.Start;
                    _result.End = Range.End;
                    PageMapper.AxisSegment pH = null;
                    foreach (var item in EnumerateSegments(false))
                    {
                        if (pH != null && item.Start == pH.End && item.MappedStart == pH.MappedEnd)
                        {
                            pH.Length += item.Length;
                        }
                        else
                        {
                            _result.Segments.Add(item);
                            pH = item;
                        }
                    }
                    // A closing segment of length 1 maps Range.End to EndPosition, so the end of
                    // the span also has an entry.
                    var last = new PageMapper.AxisSegment();
                    last.MappedStart = EndPosition;
                    last.Start = Range.End;
                    last.Length = 1;
                    _result.Segments.Add(last);
                }
                return _result;
            }
        }

        /// <summary>
        /// Lists the mapped spans that fit inside Source.UnitSize, each labelled with its shift
        /// from original to mapped. It stops at the first segment that starts at or past UnitSize,
        /// which assumes mapped starts rise from one segment to the next. It also cuts a segment
        /// that runs past UnitSize. For example, with UnitSize 20, a segment at Start 15,
        /// MappedStart 18, Length 5 gives Start 18, Length 2, Label 3.
        /// </summary>
        public LabelList<int> GetVisibleSpans()
        {
            var result = new LabelList<int>(0, false);
            foreach (var item in EnumerateSegments(true))
            {
                if (item.MappedStart >= Source.UnitSize)
                {
                    break;
                }
                var v = default(LabelSpan<int>);
                v.Start = item.MappedStart;
                if (item.MappedEnd > Source.UnitSize)
                {
                    v.Length = Source.UnitSize - v.Start;
                }
                else
                {
                    v.Length = item.Length;
                }
                v.Label = item.MappedStart - item.Start;
                result.Add(v, true);
            }
            return result;
        }


        public IEnumerable<PageMapper.AxisSegment> EnumerateSegments(bool includeHidden)
        {
            // Without segments, one piece covers the whole range. Its Length is the arranged
            // length, which can differ from Range.Length after Relayout.
            if (Segments == null || Segments.Count == 0)
            {
                yield return new PageMapper.AxisSegment { Start = Range.Start, MappedStart = StartPosition, Length = Length };
                yield break;
            }

            int nextOrignal = Range.Start;
            int nextNew = StartPosition;
            //创建向量
            foreach (LayoutLine graph in Segments)
            {
                // A gap before a segment keeps the current offset. For example, with Range 0..10,
                // StartPosition 0 and one segment over 3..5 arranged to end at 8, this yields 0..3
                // mapped at 0, then the segment's own pieces, then 5..10 placed so it ends at
                // EndPosition.
                if (graph.Context.Start > nextOrignal)
                {
                    yield return new PageMapper.AxisSegment { Start = nextOrignal, MappedStart = nextNew, Length = graph.Context.Start - nextOrignal };
                }
                foreach (var item in graph.Enumerate(includeHidden))
                {
                    yield return item;
                }
                nextNew = graph.End;
                nextOrignal = graph.Context.End;
            }
            if (Range.End > nextOrignal)
            {
                // The tail is placed backwards from EndPosition rather than forwards from the last
                // segment's End.
                yield return new PageMapper.AxisSegment { Start = nextOrignal, Length = Range.End - nextOrignal, MappedStart = EndPosition - (Range.End - nextOrignal) };
            }
        }

        public LayoutLine GetSegmentForCell(ReportNode graphInfo)
        {
            // On first use, builds a lookup from each cell to its segment using each segment's
            // Context.Cells. A cell listed by two segments maps to the later one, and a cell
            // listed by none makes the dictionary indexer throw KeyNotFoundException.
            if (_graphToGraphLayout == null)
            {
                _graphToGraphLayout = new Dictionary<ReportNode, LayoutLine>();
                foreach (LayoutLine item in Segments)
                {
                    foreach (var info in item.Context.Cells)
                    {
                        _graphToGraphLayout[info] = item;
                    }
                }
            }
            return _graphToGraphLayout[graphInfo];
        }

        /// <summary>
        /// 获取原始对应的新增坐标
        /// </summary>
        public int MapPosition(int location)
        {
            // Results are cached per original position, so a later Relayout does not change the
            // answer for positions already asked for.
            if (!_originalToNew.TryGetValue(location, out var result))
            {
                result = CalcAsGraphLayout(location);
                _originalToNew.Add(location, result);
            }
            return result;
        }

        /// <summary>
        /// 从对齐线起始位置开始过分割线得到某一段的长度
        /// </summary>
        public int MapRange(int index, int count)
        {
            // index and count are treated as original positions. Segments that end at or before
            // index, or lie wholly between index and count, only advance the running offsets. A
            // segment that reaches past count is resolved by its own ResolvePosition.
            int originalStart = Range.Start;
            int newStart = StartPosition;
            foreach (LayoutLine graph in Segments)
            {
                if (graph.Context.Start >= count)
                    return newStart + count - originalStart;

                if (graph.Context.End <= index)
                {
                    originalStart = graph.Context.End;
                    newStart = graph.End;
                    continue;
                }

                if (graph.Context.Start >= index && graph.Context.End <= count)
                {
                    originalStart = graph.Context.End;
                    newStart = graph.End;
                    continue;
                }

                if (graph.Context.End > count)
                    return graph.ResolvePosition(0, index, count);

                if (graph.Context.Start < index)
                {
                    // This picks the repeat that count falls in, counted from the segment's start.
                    // For example, Context.Start 4, Context.Length 3 and count 10 give 6 / 3 = 2,
                    // minus 1 because the division is exact, so 1.
                    int item = (count - graph.Context.Start) / graph.Context.Length;
                    if ((count - graph.Context.Start) % graph.Context.Length == 0) item--;

                    if (graph.LineCount <= item)
                    {
                        originalStart = graph.Context.Start + graph.Length;
                        newStart = graph.End;
                    }
                    else
                    {
                        return graph.ResolvePosition(item, index, count);
                    }
                }
            }

            // Past every segment, the shift is the one between Range.End and EndPosition.
            return EndPosition + count - Range.End;
        }

        /// <summary>
        /// Before a segment, the running offset applies; inside one, the segment resolves the
        /// position; after all of them, the last offset applies. For example, with Range.Start and
        /// StartPosition both 0 and one segment over 3..5 ending at 8, location 2 gives 2 and
        /// location 7 gives 7 - 5 + 8 = 10.
        /// </summary>
        private int CalcAsGraphLayout(int location)
        {
            int nextOriginal = Range.Start;
            int nextNew = StartPosition;
            if (Segments != null)
            {
                foreach (LayoutLine graph in Segments)
                {
                    //如果行（列）的起始坐标在前
                    if (location < graph.Context.Start)
                        return location - nextOriginal + nextNew;

                    //包含关系
                    if (location < graph.Context.End)
                        return graph.ResolveOffset(0, location);

                    nextOriginal = graph.Context.End;
                    nextNew = graph.End;
                }
            }

            return location - nextOriginal + nextNew;
        }

        /// <summary>
        /// Starts as the identity mapping: the arranged start and end equal the original ones until
        /// Relayout runs.
        /// </summary>
        public PositionMapper(SpanNode r, AxisLayout info)
        {
            this.Range = r;
            Source = info;
            this.StartPosition = r.Start;
            this.EndPosition = r.End;
        }

        /// <summary>
        /// 查找图形
        /// </summary>
        public LayoutLine FindSegment(SpanNode align)
        {
            foreach (var item in Segments)
            {
                // Compares references, so only the very SpanNode object passed in matches. Returns
                // null when none does.
                if ((object)item.Context == (object)align)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 修改指向，以便reset
        /// </summary>
        /// <param name="start"></param>
        public void Relayout(ref int start)
        {
            // start comes in as the arranged position where this span begins and goes out as where
            // it ends, so mappers can be chained. For example, with start 100, Range 0..10 and one
            // segment over 3..5, the segment begins at 103. Arrange moves start to the segment's
            // end, say 108, and EndPosition becomes 108 + 10 - 5 = 113.
            this.StartPosition = start;
            int next = Range.Start;
            if (Segments != null)
            {
                foreach (var graph in Segments)
                {
                    //图形前部
                    start = start + (graph.Context.Start - next);
                    //计算图形的变化
                    graph.Arrange(ref start);
                    next = graph.Context.End;
                }
            }
            EndPosition = start + Range.End - next;
            start = EndPosition;
        }
    }
}
