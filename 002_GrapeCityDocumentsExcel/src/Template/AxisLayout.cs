/*
 * Computes one axis, vertical or horizontal, of a template's expanded layout, for either a single
 * TemplateRegion or a LayoutGroup. The constructor builds a SpanNode tree from the template and
 * wraps it in a LayoutLine. MarkSummary and the Prepare methods then decide how many line entries
 * are needed and which entries get their own PositionMapper. Arrange assigns the final positions
 * and writes them back. Entries with a mapper go through MapRegion, and entries without one go
 * through OffsetRegion, which shifts the template positions by a fixed amount. The constructor
 * must run its preparation before Arrange, because LayoutLine drops its entry list during its
 * first Arrange.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Template
{
    internal class AxisLayout
    {
        private LayoutLine layout;

        /// <summary>
        /// Built lazily from the current spans, and cleared by Arrange so that the next read
        /// rebuilds it from the new positions.
        /// </summary>
        private OffsetMapper offsetMapper;

        /// <summary>
        /// Only one of region and group is set, depending on which constructor ran; Arrange checks
        /// group for null to pick the path.
        /// </summary>
        private TemplateRegion region;

        private LayoutGroup group;

        private ExpansionDirection direction;

        /// <summary>
        /// Upper bound for positions on this axis: BuildSpans stops or clips spans at this value.
        /// </summary>
        private int unitSize;

        public LayoutLine Layout
        {
            get => layout;
            set => layout = value;
        }

        public ExpansionDirection Direction
        {
            get => direction;
            private set => direction = value;
        }

        public int UnitSize
        {
            get => unitSize;
            private set => unitSize = value;
        }

        /// <summary>
        /// Built on first read from Layout.BuildSpans(), so reading it before Arrange maps against
        /// positions that are not final yet.
        /// </summary>
        public OffsetMapper OffsetMapper
        {
            get
            {
                if (offsetMapper == null)
                {
                    offsetMapper = new OffsetMapper(Layout.BuildSpans());
                }

                return offsetMapper;
            }
        }

        /// <summary>
        /// Single-region axis: a line with one entry, which receives a mapper only when the region
        /// is a summary, meaning something linked to it expands on this axis.
        /// </summary>
        public AxisLayout(TemplateRegion templateRegion, ExpansionDirection axisDirection)
        {
            region = templateRegion;
            Direction = axisDirection;
            if (Direction == ExpansionDirection.V)
            {
                UnitSize = 1048576;
            }
            else
            {
                UnitSize = 16384;
            }

            // Must run before the IsSummary check below and before PrepareRegion, because both
            // depend on the IsSummary flags set here across the whole link tree.
            MarkSummary(templateRegion);
            SpanNode spanNode = SpanNode.AddCell(templateRegion.Element, axisDirection, null);
            spanNode.ComputeBounds(axisDirection);
            // The span tree is given bounds for this axis and overlapping spans are merged before
            // LayoutLine segments it.
            spanNode.MergeOverlaps();
            Layout = new LayoutLine(spanNode, this);
            Layout.SetLineCount(1);
            if (templateRegion.IsSummary)
            {
                PrepareRegion(templateRegion, Layout.ItemAt(0));
            }
        }

        /// <summary>
        /// Group axis: the vertical instance registers itself as the group's Margin and the
        /// horizontal one as its Padding.
        /// </summary>
        public AxisLayout(LayoutGroup layoutGroup, ExpansionDirection axisDirection)
        {
            group = layoutGroup;
            Direction = axisDirection;
            if (Direction == ExpansionDirection.V)
            {
                UnitSize = 1048576;
                layoutGroup.Margin = this;
            }
            else
            {
                UnitSize = 16384;
                layoutGroup.Padding = this;
            }

            // Every child's summary flags are set before preparation, since preparation decides
            // per child whether it needs a mapper.
            foreach (TemplateRegion child in layoutGroup.Children)
            {
                MarkSummary(child);
            }

            SpanNode spanNode = SpanNode.AddCell(layoutGroup.Template, axisDirection, null);
            spanNode.ComputeBounds(axisDirection);
            spanNode.MergeOverlaps();
            Layout = new LayoutLine(spanNode, this);
            // When the group's template expands along this axis, each child gets its own line
            // entry. Otherwise all children share entry 0, because along this axis they sit in the
            // same copy.
            if (layoutGroup.Template.Direction == Direction)
            {
                PrepareGroup(layoutGroup, Layout);
                return;
            }

            Layout.SetLineCount(1);
            PositionMapper mapper = Layout.ItemAt(0);
            foreach (TemplateRegion child2 in layoutGroup.Children)
            {
                PrepareRegion(child2, mapper);
            }
        }

        /// <summary>
        /// Lays out the line starting at position, which advances past the laid-out length. It then
        /// pushes the results into the group's or region's children through the same branch choice
        /// the constructor made.
        /// </summary>
        public void Arrange(ref int position)
        {
            Layout.Arrange(ref position);
            // Spans have moved, so the cached mapper is dropped.
            offsetMapper = null;
            if (group != null)
            {
                if (group.Template.Direction == Direction)
                {
                    ArrangeGroup(group, Layout);
                }
                else
                {
                    ArrangeGroupAt(group, Layout, 0);
                }
            }
            else
            {
                ArrangeRegionAt(region, Layout, 0);
            }
        }

        /// <summary>
        /// Places a copy that had no mapper: every template position is moved by the same offset.
        /// For example, fitted start row 4 with offset 20 gives origin.g 24 on the vertical axis.
        /// </summary>
        private void OffsetRegion(TemplateRegion target, int offset)
        {
            if (Direction == ExpansionDirection.V)
            {
                target.origin.g = target.Element.FittedBounds.Row + offset;
                target.origin.i = target.Element.FittedBounds.RowCount;
                target.RowOffset = target.Element.RowIndex + offset;
                if (!target.Element.IsDefined && target.Element.HasContent)
                {
                    target.RowSpan = target.Element.RowSpan;
                }
                else
                {
                    target.RowSpan = target.Element.RowSpan;
                }
            }
            else
            {
                target.origin.h = target.Element.FittedBounds.Column + offset;
                target.origin.j = target.Element.FittedBounds.ColumnCount;
                target.ColumnOffset = target.Element.ColumnIndex + offset;
                if (!target.Element.IsDefined && target.Element.HasContent)
                {
                    target.ColumnSpan = target.Element.ColumnSpan;
                }
                else
                {
                    target.ColumnSpan = target.Element.ColumnSpan;
                }
            }

            // Regions without links have nothing further to move.
            if (target.LinksByElement == null)
            {
                return;
            }

            foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item in target.GetLinksByKind(Direction))
            {
                // Overwrite links do not take part in expansion. Their groups are only shifted so
                // that their start lines up with the region's new offset. For example, RowOffset
                // 30 and Bounds.g 10 shift the group by 20.
                if (item.Key.FillMode == FillMode2.Overwrite)
                {
                    foreach (LayoutGroup item2 in item.Value)
                    {
                        if (Direction == ExpansionDirection.V)
                        {
                            item2.Shift(target.RowOffset - item2.Bounds.g, 0);
                        }
                        else
                        {
                            item2.Shift(0, target.ColumnOffset - item2.Bounds.h);
                        }
                    }

                    continue;
                }

                // Other links move rigidly with the region, so every child of the linked groups
                // gets the same offset, recursively.
                foreach (LayoutGroup item3 in item.Value)
                {
                    for (int i = 0; i < item3.Children.Count; i++)
                    {
                        OffsetRegion(item3.Children[i], offset);
                    }
                }
            }
        }

        /// <summary>
        /// Places a region through a mapper: start, end and offset positions go through
        /// MapPosition, and lengths are the difference of mapped end and mapped start. Links are
        /// then followed: overwrite groups are aligned, groups that expand on this axis are
        /// arranged on their own nested line, and the rest are mapped with the same mapper.
        /// </summary>
        private void MapRegion(TemplateRegion target, PositionMapper mapper)
        {
            if (Direction == ExpansionDirection.V)
            {
                target.origin.g = mapper.MapPosition(target.Element.FittedBounds.Row);
                target.origin.i = mapper.MapPosition(target.Element.FittedBounds.EndRow) - mapper.MapPosition(target.Element.FittedBounds.Row);
                target.RowOffset = mapper.MapPosition(target.Element.RowIndex);
                // An element that is not defined but has content takes its span from MapRange over
                // its full index range. Any other element keeps its template span.
                if (!target.Element.IsDefined && target.Element.HasContent)
                {
                    target.RowSpan = mapper.MapRange(target.Element.RowIndex, target.Element.EndRow) - target.RowOffset;
                }
                else
                {
                    target.RowSpan = target.Element.RowSpan;
                }

                // The region's range mapper is given this axis's mapping and capped at the axis
                // limit.
                if (target.rangeMapper != null)
                {
                    target.rangeMapper.rowMap = mapper.Mapping;
                    target.rangeMapper.rowMap.Limit = 1048576;
                }
            }
            else
            {
                target.origin.h = mapper.MapPosition(target.Element.FittedBounds.Column);
                target.origin.j = mapper.MapPosition(target.Element.FittedBounds.EndColumn) - mapper.MapPosition(target.Element.FittedBounds.Column);
                target.ColumnOffset = mapper.MapPosition(target.Element.ColumnIndex);
                if (!target.Element.IsDefined && target.Element.HasContent)
                {
                    target.ColumnSpan = mapper.MapRange(target.Element.ColumnIndex, target.Element.EndColumn) - target.ColumnOffset;
                }
                else
                {
                    target.ColumnSpan = target.Element.ColumnSpan;
                }

                if (target.rangeMapper != null)
                {
                    target.rangeMapper.columnMap = mapper.Mapping;
                    target.rangeMapper.columnMap.Limit = 16384;
                }
            }

            if (target.LinksByElement == null)
            {
                return;
            }

            foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item in target.GetLinksByKind(Direction))
            {
                if (item.Key.FillMode == FillMode2.Overwrite)
                {
                    foreach (LayoutGroup item2 in item.Value)
                    {
                        if (Direction == ExpansionDirection.V)
                        {
                            item2.Shift(target.RowOffset - item2.Bounds.g, 0);
                        }
                        else
                        {
                            item2.Shift(0, target.ColumnOffset - item2.Bounds.h);
                        }
                    }

                    continue;
                }

                // A link that fills along this axis owns a nested line inside the mapper, created
                // during PrepareRegion, and the linked groups are spread over it.
                if (item.Key.FillKind == Direction)
                {
                    LayoutLine line = mapper.GetSegmentForCell(item.Key);
                    foreach (LayoutGroup item3 in item.Value)
                    {
                        ArrangeGroup(item3, line);
                    }

                    continue;
                }

                foreach (LayoutGroup item4 in item.Value)
                {
                    for (int i = 0; i < item4.Children.Count; i++)
                    {
                        MapRegion(item4.Children[i], mapper);
                    }
                }
            }
        }

        /// <summary>
        /// Places the group that occupies entry index of line. Content entries use that entry's
        /// mapper for the bounds and the children. Gap entries reuse template positions shifted by
        /// one copy length per step into the gap.
        /// </summary>
        private void ArrangeGroupAt(LayoutGroup target, LayoutLine line, int index)
        {
            Segment segment = line.SegmentAt(index);
            ContentSegment content = segment as ContentSegment;
            if (content != null)
            {
                PositionMapper mapper = content.items[index - content.FirstIndex];
                if (Direction == ExpansionDirection.V)
                {
                    target.Bounds.g = mapper.StartPosition;
                    target.Bounds.i = mapper.Length;
                }
                else
                {
                    target.Bounds.h = mapper.StartPosition;
                    target.Bounds.j = mapper.Length;
                }

                {
                    foreach (TemplateRegion child in target.Children)
                    {
                        MapRegion(child, mapper);
                    }

                    return;
                }
            }

            GapSegment gap = segment as GapSegment;
            if (gap != null)
            {
                // Offset of this repetition. For example, gap Start 100, context Start 10, context
                // Length 4 and index 2 steps into the gap give 100 + 8 - 10 = 98.
                int num = gap.Start + line.Context.Length * (index - gap.FirstIndex) - line.Context.Start;
                if (Direction == ExpansionDirection.V)
                {
                    target.Bounds.g = target.Template.RowIndex + num;
                    target.Bounds.i = target.Template.RowSpan;
                }
                else
                {
                    target.Bounds.h = target.Template.ColumnIndex + num;
                    target.Bounds.j = target.Template.ColumnSpan;
                }

                {
                    foreach (TemplateRegion child2 in target.Children)
                    {
                        OffsetRegion(child2, num);
                    }

                    return;
                }
            }

            // Reached when no segment covers index, because SegmentAt returned null.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Same segment dispatch as ArrangeGroupAt, for a single region without group bounds.
        /// </summary>
        private void ArrangeRegionAt(TemplateRegion target, LayoutLine line, int index)
        {
            Segment segment = line.SegmentAt(index);
            ContentSegment content = segment as ContentSegment;
            if (content != null)
            {
                MapRegion(target, content.items[index - content.FirstIndex]);
                return;
            }

            GapSegment gap = segment as GapSegment;
            if (gap != null)
            {
                int offset = gap.Start + line.Context.Length * (index - gap.FirstIndex) - line.Context.Start;
                OffsetRegion(target, offset);
                return;
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// The group's bounds on this axis become the whole line's extent, and the children are
        /// then distributed over the line's entries.
        /// </summary>
        private void ArrangeGroup(LayoutGroup target, LayoutLine line)
        {
            if (Direction == ExpansionDirection.V)
            {
                target.Bounds.g = line.Start;
                target.Bounds.i = line.Length;
            }
            else
            {
                target.Bounds.h = line.Start;
                target.Bounds.j = line.Length;
            }

            if (target.Template.Relation == NodeRelation.Parent)
            {
                ArrangeParentChildren(target, line);
            }
            else
            {
                ArrangeChildren(target, line);
            }
        }

        /// <summary>
        /// Child n takes line entry n, which means the mapper of a content segment or one
        /// repetition of a gap. The loop stops once the children run out.
        /// </summary>
        private void ArrangeChildren(LayoutGroup target, LayoutLine line)
        {
            foreach (Segment segment in line.segments)
            {
                // Segments are in index order, so a segment starting beyond the last child ends
                // the loop.
                if (segment.FirstIndex >= target.Children.Count)
                {
                    break;
                }

                ContentSegment content = segment as ContentSegment;
                if (content != null)
                {
                    for (int i = 0; i < segment.Count; i++)
                    {
                        int num = segment.FirstIndex + i;
                        if (num >= target.Children.Count)
                        {
                            break;
                        }

                        MapRegion(target.Children[num], content.items[i]);
                    }

                    continue;
                }

                for (int j = 0; j < segment.Count; j++)
                {
                    int num2 = segment.FirstIndex + j;
                    if (num2 >= target.SpanLength)
                    {
                        break;
                    }

                    // Same value as GapSegment.ResolveOffset(j, 0): the gap start plus j copy
                    // lengths, minus the template start.
                    int num3 = segment.Start + line.Context.Length * j - line.Context.Start;
                    OffsetRegion(target.Children[num2], num3);
                }
            }
        }

        /// <summary>
        /// Children are consumed one after another instead of by entry index. Each content entry
        /// takes one child, but a whole gap segment takes a single child, whose nested layout end
        /// is set to one copy length.
        /// </summary>
        private void ArrangeParentChildren(LayoutGroup target, LayoutLine line)
        {
            int childIndex = 0;
            foreach (Segment segment in line.segments)
            {
                ContentSegment content = segment as ContentSegment;
                int num;
                if (content != null)
                {
                    target.SplitRange(content.FirstIndex, content.Count);
                    for (num = 0; num < segment.Count; num++)
                    {
                        MapRegion(target.Children[childIndex], content.items[num]);
                        childIndex++;
                        if (childIndex >= target.Children.Count)
                        {
                            break;
                        }
                    }

                    if (childIndex >= target.Children.Count)
                    {
                        break;
                    }

                    continue;
                }

                // A gap child is offset to the gap's first repetition only.
                int offset = segment.Start - line.Context.Start;
                OffsetRegion(target.Children[childIndex], offset);
                target.Children[childIndex].NestedLayout.End = line.Context.Length;
                childIndex++;
                if (childIndex >= target.Children.Count)
                {
                    break;
                }
            }
        }

        public LabelList<int> BuildSpans()
        {
            return Layout.BuildSpans();
        }

        /// <summary>
        /// Creates mappers and sizes nested lines for a summary region before Arrange, walking the
        /// same links that MapRegion later follows.
        /// </summary>
        private void PrepareRegion(TemplateRegion target, PositionMapper mapper)
        {
            if (target.LinksByElement == null || target.LinksByElement.Count == 0)
            {
                return;
            }

            foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item2 in target.GetLinksByKind(Direction))
            {
                if (item2.Key.FillMode == FillMode2.Overwrite)
                {
                    continue;
                }

                // The nested line needs as many entries as the longest linked group. For example,
                // groups spanning 3 and 5 give 5 entries, and child j of each group shares entry
                // j.
                if (item2.Key.FillKind == Direction)
                {
                    int num = 0;
                    foreach (LayoutGroup item3 in item2.Value)
                    {
                        num = Math.Max(num, item3.SpanLength);
                    }

                    LayoutLine line = mapper.GetSegmentForCell(item2.Key);
                    line.SetLineCount(num);
                    foreach (LayoutGroup item4 in item2.Value)
                    {
                        for (int j = 0; j < item4.Children.Count; j++)
                        {
                            // Only summary children get a mapper; the others stay null and become
                            // gap copies.
                            if (item4.Children[j].IsSummary)
                            {
                                PrepareRegion(item4.Children[j], line.ItemAt(j));
                            }
                        }
                    }

                    continue;
                }

                // Links that do not fill along this axis pass the same mapper down.
                foreach (LayoutGroup item5 in item2.Value)
                {
                    for (int i = 0; i < item5.Children.Count; i++)
                    {
                        PrepareRegion(item5.Children[i], mapper);
                    }
                }
            }
        }

        /// <summary>
        /// Sizes the line to the group's span and creates mappers only for the children that are
        /// summaries.
        /// </summary>
        private void PrepareGroup(LayoutGroup target, LayoutLine line)
        {
            line.SetLineCount(target.SpanLength);
            for (int m = 0; m < target.Children.Count; m++)
            {
                if (target.Children[m].IsSummary)
                {
                    PrepareRegion(target.Children[m], line.ItemAt(m));
                }
            }
        }

        /// <summary>
        /// A region becomes a summary when a non-overwrite link leads to a summary descendant, or
        /// when a link whose Direction matches this axis has a group with SpanLength above 1.
        /// Descendants are marked first, so the flags are computed bottom-up.
        /// </summary>
        private void MarkSummary(TemplateRegion target)
        {
            bool flag = false;
            foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> item in target.GetLinksByKind(Direction))
            {
                if (item.Key.FillMode == FillMode2.Overwrite)
                {
                    continue;
                }

                {
                    foreach (LayoutGroup item2 in item.Value)
                    {
                        foreach (TemplateRegion item3 in item2.Children)
                        {
                            MarkSummary(item3);
                            if (!flag && item3.IsSummary)
                            {
                                flag = true;
                            }
                        }
                    }

                    // Once the flag is set, or the link runs along the other axis, the span-length
                    // check is skipped.
                    if (flag || item.Key.Direction != Direction)
                    {
                        continue;
                    }

                    foreach (LayoutGroup item4 in item.Value)
                    {
                        if (item4.SpanLength > 1)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
            }

            target.IsSummary = flag;
        }
    }
}
