/*
 * Builds and normalises a tree of spans along one axis: rows for ExpansionDirection.V, columns
 * otherwise. AddCell grows the tree from ReportNodes. MergeOverlaps then joins overlapping
 * siblings at every level, and ComputeBounds recomputes each span's Start and End from its cells
 * and children. CreateMapping turns a span into a PositionMapper with one LayoutLine per child.
 * Until ComputeBounds runs, Start and End are the values set by AddCell and widened by
 * MergeOverlaps.
 */
using System;
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// 绘图单元为事物之间的对齐方式，本类描绘一条需要对齐的行（列）
    /// </summary>
    internal class SpanNode
    {
        public List<ReportNode> Cells = new List<ReportNode>();
        public List<SpanNode> Children = new List<SpanNode>();
        /// <summary>
        /// Orders spans by ascending Start.
        /// </summary>
        class RangeStartComparer : IComparer<SpanNode>
        {
            public int Compare(SpanNode x, SpanNode y)
            {
                return x.Start - y.Start;
            }
        }

        /// <summary>
        /// 该行（列）向量起始坐标
        /// </summary>
        public int Start;
        /// <summary>
        /// 该行（列）向量结束坐标
        /// </summary>
        public int End;
        /// <summary>
        /// 该行（列）长度
        /// </summary>
        public int Length => End - Start;

        /// <summary>
        /// Each surviving child absorbs every later sibling it overlaps, taking the union of their
        /// bounds, cells and children. The scan repeats because growth can reach siblings skipped
        /// earlier. With 0..3, 5..8 and 2..6, the first pass merges 2..6 into 0..6, and the second
        /// pass then merges 5..8 to give 0..8. Spans that only touch, such as 0..3 and 3..5, stay
        /// apart.
        /// </summary>
        public void MergeOverlaps()
        {
            if (Children.Count > 0)
            {
                bool[] isRemoved = new bool[Children.Count];
                List<SpanNode> result = new List<SpanNode>();
                for (int i = 0; i < Children.Count; i++)
                {
                    if (isRemoved[i]) continue;
                    SpanNode line = Children[i];
                    bool isInserted = true;
                    // 不断得到合并后的区域，因此要循环
                    while (isInserted)
                    {
                        isInserted = false;
                        for (int j = i + 1; j < Children.Count; j++)
                        {
                            if (isRemoved[j]) continue;
                            SpanNode item = Children[j];
                            // 边界处不算相交
                            if (item.End > line.Start && item.Start < line.End)
                            {
                                isRemoved[j] = true;
                                isInserted = true;
                                line.Start = Math.Min(line.Start, item.Start);
                                line.End = Math.Max(line.End, item.End);
                                line.Cells.AddRange(item.Cells);
                                line.Children.AddRange(item.Children);
                            }
                        }
                    }
                    result.Add(line);
                }
                // Children end up sorted by Start. Each child then merges its own children,
                // including those taken over from merged siblings.
                result.Sort(new RangeStartComparer());
                Children = result;
            }
            foreach (SpanNode item in Children)
            {
                item.MergeOverlaps();
            }
        }

        public void ComputeBounds(ExpansionDirection type)
        {
            // A span with no cells and no children ends with Start at int.MaxValue and End at 0.
            int start = int.MaxValue;
            int end = 0;
            if (Cells != null)
            {
                foreach (ReportNode item in Cells)
                {
                    if (type == ExpansionDirection.V)
                    {
                        if (start > item.FittedBounds.Row)
                        {
                            start = item.FittedBounds.Row;
                        }

                        if (end < item.FittedBounds.EndRow)
                        {
                            end = item.FittedBounds.EndRow;
                        }
                    }
                    else
                    {
                        if (start > item.FittedBounds.Column)
                        {
                            start = item.FittedBounds.Column;
                        }

                        if (end < item.FittedBounds.EndColumn)
                        {
                            end = item.FittedBounds.EndColumn;
                        }
                    }
                }
            }

            if (Children != null)
            {
                foreach (var item in Children)
                {
                    // Children are recomputed first, so the parent's bounds cover its children's
                    // fresh bounds.
                    item.ComputeBounds(type);
                    if (start > item.Start)
                    {
                        start = item.Start;
                    }
                    if (end < item.End)
                    {
                        end = item.End;
                    }
                }
            }
            this.Start = start;
            this.End = end;
        }

        /// <summary>
        /// Segments follow the order of Children, which PositionMapper walks as rising positions;
        /// MergeOverlaps leaves Children in that order.
        /// </summary>
        public PositionMapper CreateMapping(AxisLayout info)
        {
            PositionMapper gdi = new PositionMapper(this, info);
            if (Children != null)
            {
                foreach (SpanNode item in Children)
                {
                    gdi.Segments.Add(new LayoutLine(item, info));
                }
            }
            return gdi;
        }

        /// <summary>
        /// A root call (parent null) or a node whose FillKind equals the direction opens a new
        /// span. That span is added to parent's Children and bounded by the node's FittedBounds
        /// rows or columns. Any other node joins parent's Cells instead. In both cases, child nodes
        /// with FillMode Overwrite are skipped together with their whole subtree, and the rest are
        /// added under the span just chosen, which is returned.
        /// </summary>
        public static SpanNode AddCell(ReportNode graph, ExpansionDirection type, SpanNode parent)
        {
            if (parent == null || graph.FillKind == type)
            {
                var line = new SpanNode();
                if (parent != null)
                {
                    parent.Children.Add(line);
                }

                line.Cells.Add(graph);

                if (type == ExpansionDirection.V)
                {
                    line.Start = graph.FittedBounds.Row;
                    line.End = graph.FittedBounds.EndRow;
                }
                else
                {
                    line.Start = graph.FittedBounds.Column;
                    line.End = graph.FittedBounds.EndColumn;
                }

                foreach (ReportNode item in graph.EnumerateChildren(type))
                {
                    if (item.FillMode != FillMode2.Overwrite)
                    {
                        AddCell(item, type, line);
                    }
                }
                return line;
            }
            else
            {
                parent.Cells.Add(graph);

                foreach (ReportNode item in graph.EnumerateChildren(type))
                {
                    if (item.FillMode != FillMode2.Overwrite)
                    {
                        AddCell(item, type, parent);
                    }
                }

                return parent;
            }
        }
    }
}
