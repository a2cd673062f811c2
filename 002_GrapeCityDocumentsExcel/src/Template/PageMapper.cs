/*
 * Translates row and column indices of a template area into output positions, using one AxisMap
 * per axis. An AxisMap holds ordered AxisSegment entries, each shifting a run of source indices by
 * MappedStart minus Start. MapCells and MapLabels split incoming spans at segment edges and shift
 * the parts; spans past the last segment take the last shift and are clipped at Limit. MapRegions
 * and MapRanges split two-dimensional collections into per-axis sets, map each axis and rebuild
 * every row and column pairing. MapSpan and SplitOffsets also consult an OffsetMapper and cache
 * derived values on first use.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Numerics;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
#pragma warning disable
namespace GrapeCity.Documents.Excel.Template 
{
    internal partial class PageMapper
    {
        /// <summary>
        /// Both maps start as a single segment whose MappedStart equals its Start, so until
        /// segments are changed every index maps to itself.
        /// </summary>
        public PageMapper.AxisMap rowMap;
        public PageMapper.AxisMap columnMap;

        /// <summary>
        /// 1048576 and 16384 become the row and column Limit, the cap that MapCells and MapLabels
        /// apply to spans falling beyond the last segment.
        /// </summary>
        public PageMapper(CellRegion bounds)
        {
            this.rowMap = new PageMapper.AxisMap(bounds.Row, bounds.EndRow, 1048576);
            this.columnMap = new PageMapper.AxisMap(bounds.Column, bounds.EndColumn, 16384);
        }

        private PageMapper()
        {
        }

        public RegionCollection MapRegions(RegionCollection regions)
        {
            RegionCollection result = new RegionCollection();
            // Each entry's ivk and ivl go through columnMap, so they are wrapped into a one-span
            // CellRefSet to use the same MapCells path as the rows in entry.e.
            foreach (RegionEntry entry in regions)
            {
                IndexSpan span;
                span = default;
                span.iux = entry.ivk;
                span.iuy = entry.ivl;
                CellRefSet columns = new CellRefSet();
                columns.e(span, true);
                columns = this.columnMap.MapCells(columns);
                if (columns.SpanCount == 0)
                {
                    break;
                }

                // Rows are mapped once per entry and reused for every mapped column span; MapCells
                // assigns trimmed spans back into the set it is given, here entry.e itself.
                CellRefSet rows = this.rowMap.MapCells(entry.e);
                if (rows.SpanCount != 0)
                {
                    // A column range cut by segment edges comes back as several spans, and one
                    // RegionEntry is added for each, so one source entry can become several
                    // regions.
                    int remaining = columns.SpanCount;
                    foreach (IndexSpan mapped in columns)
                    {
                        remaining--;
                        RegionEntry region = new RegionEntry();
                        region.ivk = mapped.iux;
                        region.ivl = mapped.iuy;
                        if (remaining > 0)
                        {
                            region.e = rows.ae();
                        }
                        else
                        {
                            region.e = rows;
                        }

                        result.Add(region, true);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Rows are handled the way MapRegions handles columns, while columns go through
        /// columnMap.MapRuns so each run keeps its value; every mapped row span is then paired with
        /// every column run, so two row spans and three runs give six Set calls. The result keeps
        /// the source's DefaultValue.
        /// </summary>
        public RangeMap<T> MapRanges<T>(RangeMap<T> ranges) where T : IEquatable<T>
        {
            RangeMap<T> result = new RangeMap<T>(ranges.DefaultValue, true);
            foreach (RowSpan<T> entry in ranges)
            {
                IndexSpan span;
                span = default;
                span.iux = entry.ivn;
                span.iuy = entry.ivo;
                CellRefSet rows = new CellRefSet();
                rows.e(span, true);
                rows = this.rowMap.MapCells(rows);
                if (rows.SpanCount == 0)
                {
                    break;
                }

                AnchorCollection<T> columns = this.columnMap.MapRuns<T>(entry.e);
                foreach (IndexSpan mapped in rows)
                {
                    foreach (RangeEntry<T> column in columns)
                    {
                        // Sizes are end minus start on each axis, so a row span with iux 3 and iuy
                        // 5 passes 2.
                        result.Set(new CellRange5(mapped.iux, column.iuz, mapped.iuy - mapped.iux, column.iva - column.iuz), column.ivb);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each axis map is duplicated through AxisMap.Copy, so segments can change on the clone
        /// without affecting this mapper; the Tracker object is still shared.
        /// </summary>
        public PageMapper Clone()
        {
            return new PageMapper
            {
                rowMap = this.rowMap.Copy(),
                columnMap = this.columnMap.Copy()
            };
        }

        internal partial class AxisMap
        {
            /// <summary>
            /// Start and End bound the source indices MapIndex resolves through segments; anything
            /// outside clamps to FirstIndex or LastIndex.
            /// </summary>
            public int Start;
            public int End;
            public int Limit;
            /// <summary>
            /// Tracker, Origin and TotalLength are read only by MapSpan; with a null Tracker
            /// MapSpan relies on MapIndex alone.
            /// </summary>
            public OffsetMapper Tracker;
            public int Origin;
            public int TotalLength;
            /// <summary>
            /// -1 means not yet computed; MapSpan fills it on its first call and never recomputes
            /// it, and Copy carries the cached value over.
            /// </summary>
            private int originOffset = -1;
            /// <summary>
            /// Expected in ascending Start order without overlap, since MapCells and MapLabels walk
            /// segments in step with sorted input.
            /// </summary>
            public List<PageMapper.AxisSegment> Segments = new List<PageMapper.AxisSegment>();
            private Dictionary<int, (int, int)> splitOffsets;

            public AxisMap()
            {
            }

            /// <summary>
            /// Example: start 2 and end 5 give one segment with Start 2, MappedStart 2 and Length
            /// 4, so its End is 6 and LastIndex is 5.
            /// </summary>
            public AxisMap(int start, int end, int limit)
            {
                this.Start = start;
                this.End = end;
                this.Segments = new List<PageMapper.AxisSegment>();
                var segment = new PageMapper.AxisSegment();
                segment.Start = start;
                segment.MappedStart = start;
                segment.Length = end - start + 1;
                this.Segments.Add(segment);
                this.Limit = limit;
            }

            public int FirstIndex
            {
                get
                {
                    // Needs at least one segment; the bounds constructor adds one, while the
                    // parameterless one leaves the list empty.
                    return this.Segments[0].MappedStart;
                }
            }

            public int LastIndex
            {
                get
                {
                    return this.Segments[this.Segments.Count - 1].MappedEnd - 1;
                }
            }

            /// <summary>
            /// Indices below Start clamp to FirstIndex and indices at or past End clamp to
            /// LastIndex; otherwise the segment containing the index shifts it. Example: a segment
            /// with Start 5, Length 3 and MappedStart 20 maps 6 to 21. An index that lands in a gap
            /// between segments also returns LastIndex.
            /// </summary>
            public int MapIndex(int index)
            {
                if (index < this.Start)
                {
                    return this.FirstIndex;
                }

                if (index >= this.End)
                {
                    return this.LastIndex;
                }

                foreach (PageMapper.AxisSegment segment in this.Segments)
                {
                    if (index >= segment.Start && index < segment.End)
                    {
                        return segment.MappedStart + index - segment.Start;
                    }
                }

                return this.LastIndex;
            }

            /// <summary>
            /// For each boundary between neighbouring segments, the earlier segment's last index
            /// and the one after it go through MapSpan; where they land more than one apart, both
            /// mapped positions are stored under that last source index. Built once on first read
            /// and not refreshed if Segments changes afterwards; Copy leaves it unset so a copy
            /// rebuilds it.
            /// </summary>
            public Dictionary<int, (int, int)> SplitOffsets
            {
                get
                {
                    if (this.splitOffsets == null)
                    {
                        this.splitOffsets = new Dictionary<int, (int, int)>();
                        for (int i = 0; i < this.Segments.Count - 1; i++)
                        {
                            int last = this.Segments[i].End - 1;
                            var span = this.MapSpan(last, last + 1);
                            if (span.Item2 - span.Item1 > 1)
                            {
                                this.splitOffsets.Add(last, (span.Item1, span.Item2));
                            }
                        }
                    }

                    return this.splitOffsets;
                }
            }

            /// <summary>
            /// Returns mapped positions for start and end. When end maps below zero the Tracker
            /// walk is skipped and last becomes first plus the source length: first 4, start 10 and
            /// end 12 give (4, 6).
            /// </summary>
            public (int, int) MapSpan(int start, int end)
            {
                if (this.originOffset < 0)
                {
                    this.originOffset = this.TotalLength - this.MapIndex(this.Origin);
                }

                int first = this.MapIndex(start);
                int last = this.MapIndex(end);
                // Walks Tracker positions between the two mapped indices, ignoring negative
                // ToContentOffset results. The first value below start becomes the anchor: period
                // is previous plus one minus anchor, repeats counts whole periods between anchor
                // and end, and end shrinks to its remainder within one period. Example: previous
                // 12 and anchor 8 give period 5; with end 25, repeats is 3 and end becomes 10.
                if (last >= 0 && this.Tracker != null)
                {
                    int anchor = -1;
                    int repeats = -1;
                    int matches = 0;
                    int previous = start;
                    for (int i = first + this.originOffset; i < last + this.originOffset; i++)
                    {
                        int offset = this.Tracker.ToContentOffset(i);
                        if (offset >= 0)
                        {
                            if (anchor < 0 && offset < start)
                            {
                                anchor = offset;
                                int period = previous + 1 - offset;
                                repeats = (end - offset) / period;
                                end = (end - offset) % period + offset;
                            }

                            if (anchor >= 0)
                            {
                                if (offset == anchor)
                                {
                                    matches++;
                                }

                                // The walk stops, and last is set back in mapped coordinates, once
                                // the anchor has been seen repeats times and the value has reached
                                // the reduced end, or seen more than repeats times.
                                if ((matches == repeats && offset >= end) || matches > repeats)
                                {
                                    last = i - this.originOffset;
                                    break;
                                }
                            }

                            previous = offset;
                        }
                    }
                }

                if (last < 0)
                {
                    last = first + end - start;
                }

                return (first, last);
            }

            /// <summary>
            /// Segments are copied one by one so the copy can be edited on its own, and a null list
            /// becomes an empty one; Tracker is shared.
            /// </summary>
            public PageMapper.AxisMap Copy()
            {
                return new PageMapper.AxisMap
                {
                    Start = this.Start,
                    End = this.End,
                    Limit = this.Limit,
                    Tracker = this.Tracker,
                    Origin = this.Origin,
                    TotalLength = this.TotalLength,
                    originOffset = this.originOffset,
                    Segments = ((this.Segments == null) ? new List<PageMapper.AxisSegment>() : (from segment in this.Segments
                                                   select segment.Copy()).ToList<PageMapper.AxisSegment>())
                };
            }

            /// <summary>
            /// Walks spans and Segments together in ascending order. A span whose iuy is at or
            /// before the segment's Start is kept as is; one reaching into the segment is cut at
            /// Start, the head shifted by MappedStart minus Start; one inside is shifted whole; one
            /// running past End is cut there and the rest carried to the next segment. Example:
            /// segment Start 5, Length 3, MappedStart 20 and a span with iux 6 and iuy 10 give a
            /// part from 21 to 23, then the remainder from 8 moves on.
            /// </summary>
            public CellRefSet MapCells(CellRefSet spans)
            {
                int index = 0;
                int segmentIndex = 0;
                CellRefSet result = new CellRefSet();
                while (index < spans.SpanCount && segmentIndex < this.Segments.Count)
                {
                    IndexSpan span = spans[index];
                    var segment = this.Segments[segmentIndex];
                    if (span.iux < segment.Start)
                    {
                        if (span.iuy <= segment.Start)
                        {
                            result.e(span, true);
                            index++;
                        }
                        else
                        {
                            IndexSpan head;
                            head = default;
                            head.iux = span.iux;
                            head.iuy = segment.Start;
                            head.SetBounds(head.iux + (segment.MappedStart - segment.Start), head.iuy + (segment.MappedStart - segment.Start));
                            result.e(head, true);
                            span.iux = segment.Start;
                            // Writing the trimmed span back changes the caller's set and lets the
                            // next pass test the remainder against the same segment.
                            spans[index] = span;
                        }
                    }
                    else if (span.iux < segment.End)
                    {
                        if (span.iuy <= segment.End)
                        {
                            span.SetBounds(span.iux + (segment.MappedStart - segment.Start), span.iuy + (segment.MappedStart - segment.Start));
                            result.e(span, true);
                            index++;
                        }
                        else
                        {
                            IndexSpan part;
                            part = default;
                            part.iux = span.iux;
                            part.iuy = segment.End;
                            part.SetBounds(part.iux + (segment.MappedStart - segment.Start), part.iuy + (segment.MappedStart - segment.Start));
                            result.e(part, true);
                            span.iux = segment.End;
                            spans[index] = span;
                            segmentIndex++;
                        }
                    }
                    else
                    {
                        segmentIndex++;
                    }
                }

                // Spans left after the last segment take its shift; the first whose shifted iux
                // reaches Limit ends the loop, and an iuy past Limit is clipped. Example: Limit
                // 16384 and shift 10 turn iux 16370 and iuy 16380 into 16380 and 16384.
                if (index < spans.SpanCount)
                {
                    int shift = this.Segments.Last<PageMapper.AxisSegment>().MappedStart - this.Segments.Last<PageMapper.AxisSegment>().Start;
                    for (int k = index; k < spans.SpanCount; k++)
                    {
                        IndexSpan rest = spans[k];
                        rest.SetBounds(rest.iux + (shift), rest.iuy + (shift));
                        if (rest.iux >= this.Limit)
                        {
                            break;
                        }

                        if (rest.iuy > this.Limit)
                        {
                            rest.iuy = this.Limit;
                        }

                        result.e(rest, true);
                    }
                }

                return result;
            }

            /// <summary>
            /// Same walk as MapCells over a LabelList: each cut part keeps the Label of its source
            /// span, trimmed spans are written back into labels, and the result keeps DefaultLabel
            /// and KeepEmpty.
            /// </summary>
            public LabelList<T> MapLabels<T>(LabelList<T> labels) where T : IEquatable<T>
            {
                int index = 0;
                int segmentIndex = 0;
                LabelList<T> result = new LabelList<T>(labels.DefaultLabel, labels.KeepEmpty);
                while (index < labels.Count && segmentIndex < this.Segments.Count)
                {
                    LabelSpan<T> span = labels[index];
                    var segment = this.Segments[segmentIndex];
                    if (span.Start < segment.Start)
                    {
                        if (span.End <= segment.Start)
                        {
                            result.Add(span, true);
                            index++;
                        }
                        else
                        {
                            LabelSpan<T> head;
                            head = default;
                            head.Start = span.Start;
                            head.End = segment.Start;
                            head.Label = span.Label;
                            head.Shift(segment.MappedStart - segment.Start);
                            result.Add(head, true);
                            span.Start = segment.Start;
                            labels[index] = span;
                        }
                    }
                    else if (span.Start < segment.End)
                    {
                        if (span.End <= segment.End)
                        {
                            span.Shift(segment.MappedStart - segment.Start);
                            result.Add(span, true);
                            index++;
                        }
                        else
                        {
                            LabelSpan<T> part;
                            part = default;
                            part.Start = span.Start;
                            part.End = segment.End;
                            part.Label = span.Label;
                            part.Shift(segment.MappedStart - segment.Start);
                            result.Add(part, true);
                            span.Start = segment.End;
                            labels[index] = span;
                            segmentIndex++;
                        }
                    }
                    else
                    {
                        segmentIndex++;
                    }
                }

                if (index < labels.Count)
                {
                    int shift = this.Segments.Last<PageMapper.AxisSegment>().MappedStart - this.Segments.Last<PageMapper.AxisSegment>().Start;
                    for (int k = index; k < labels.Count; k++)
                    {
                        LabelSpan<T> rest = labels[k];
                        rest.Shift(shift);
                        if (rest.Start >= this.Limit)
                        {
                            break;
                        }

                        if (rest.End > this.Limit)
                        {
                            rest.End = this.Limit;
                        }

                        result.Add(rest, true);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Maps the half-open source range from Start to End onto MappedStart to MappedEnd; both
        /// share Length, so every index in it moves by MappedStart minus Start.
        /// </summary>
        internal class AxisSegment
        {
            public int Start;
            public int MappedStart;
            public int Length;

            public int End
            {
                get
                {
                    return this.Start + this.Length;
                }
            }

            public int MappedEnd
            {
                get
                {
                    return this.MappedStart + this.Length;
                }
            }

            public AxisSegment Copy()
            {
                return new AxisSegment
                {
                    Start = this.Start,
                    MappedStart = this.MappedStart,
                    Length = this.Length
                };
            }
        }
    }
}
