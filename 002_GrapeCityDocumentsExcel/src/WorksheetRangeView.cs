/*
 * Holds two range stores for one sheet, a RangeCollection2 of stored ranges and a
 * RangeSpanCollection of spans, and implements the pivot and filter sheet interfaces by forwarding
 * to them. Row and column insertions and deletions are applied to the stored ranges first and then
 * to the spans with the same index and count. Members that take includeSpans use the stored ranges
 * alone when it is false; when it is true they combine the stored ranges with the spans, stored
 * ranges first. Offset uses the combined set to grow a range until it fully covers every range it
 * overlaps.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class WorksheetRangeView : IPivotSheet, IFilterSheet
    {
        private RangeCollection2 ranges;
        private RangeSpanCollection spans;

        /// <summary>
        /// With spans, the result is a new list: stored ranges first, then each span that the
        /// stored range index does not match through ai. For example, 2 stored ranges and 3 spans,
        /// one of them matched, give 4 entries.
        /// </summary>
        public List<CellRange5> GetRanges(bool includeSpans)
        {
            if (!includeSpans)
            {
                return ranges.Ranges;
            }
            List<CellRange5> result = new List<CellRange5>();
            List<CellRange5> spanRanges = spans.Ranges;
            result.AddRange(ranges.Ranges);
            foreach (CellRange5 range in spanRanges)
            {
                if (!ranges.RangeIndex.ai(range))
                {
                    result.Add(range);
                }
            }
            return result;
        }

        /// <summary>
        /// The index counterpart of GetRanges: the stored index is copied through z and kept spans
        /// are numbered from the stored count, so with 2 stored ranges the first kept span gets 2.
        /// </summary>
        public RangeMap<int> GetIndexes(bool includeSpans)
        {
            if (!includeSpans)
            {
                return ranges.RangeIndex;
            }
            RangeMap<int> result = new RangeMap<int>();
            List<CellRange5> spanRanges = spans.Ranges;
            result.z(ranges.RangeIndex);
            int next = ranges.Ranges.Count;
            for (int i = 0; i < spanRanges.Count; i++)
            {
                CellRange5 range = spanRanges[i];
                if (!ranges.RangeIndex.ai(range))
                {
                    // The value is the span's position in the merged list, after the stored
                    // ranges; skipped spans take no index.
                    result.ac(range, next++);
                }
            }
            return result;
        }

        public List<IPivotCellInfo> Infos
        {
            get
            {
                return spans.Entries;
            }
        }

        public RangeCollection2 CellStore
        {
            get
            {
                return ranges;
            }
        }

        public RangeSpanCollection ShapeStore
        {
            get
            {
                return spans;
            }
        }

        public CellRange5 UsedRange
        {
            get
            {
                return ranges.UsedRange;
            }
        }

        public void IncludeRange(CellRange5 range)
        {
            ranges.RemoveIntersecting(range);
        }

        public CellRange5 GetUsedRange(CellRange5 range)
        {
            return ranges.GetBoundingBox(range);
        }

        public WorksheetRangeView(Worksheet4 sheet)
        {
            ranges = new RangeCollection2(sheet);
            spans = new RangeSpanCollection(sheet);
        }

        public bool IsRowExpanded(int index, int count)
        {
            return ranges.CanInsertRows(index, count);
        }

        /// <summary>
        /// Row insertion and deletion shift the stored ranges first and then the spans, using the
        /// same index and count.
        /// </summary>
        public void ExpandRow(int index, int count)
        {
            ranges.InsertRows(index, count);
            spans.ApplyStretch(index, count);
        }

        public void CollapseRow(int index, int count)
        {
            ranges.DeleteRows(index, count);
            spans.ApplyResize(index, count);
        }

        public bool IsColumnExpanded(int index, int count)
        {
            return ranges.CanInsertColumns(index, count);
        }

        /// <summary>
        /// These two members change columns, not rows: stored ranges get InsertColumns or
        /// DeleteColumns, and spans are shifted or offset to match.
        /// </summary>
        public void ShowRow(int index, int count)
        {
            ranges.InsertColumns(index, count);
            spans.ApplyShift(index, count);
        }

        public void SetRowLevel(int index, int count)
        {
            ranges.DeleteColumns(index, count);
            spans.ApplyOffset(index, count);
        }

        public bool SetExpanded(CellRange5 range, bool flag)
        {
            return ranges.IsRegionFree(range, flag);
        }

        public bool SetCollapsed(CellRange5 range, bool flag)
        {
            return ranges.IsRegionFreeOfRanges(range, flag);
        }

        public void ApplyGrouping(int row, int column, int rowCount, int columnCount, bool flag)
        {
            ranges.InsertRegion(row, column, rowCount, columnCount, flag);
        }

        public void RemoveGrouping(int row, int column, int rowCount, int columnCount, bool flag)
        {
            ranges.RemoveRegion(row, column, rowCount, columnCount, flag);
        }

        public bool Merge(CellRange5 source, CellRange5 target, IPivotSheet targetSheet)
        {
            return ranges.CanMoveTo(source, target, targetSheet);
        }

        public bool Merge(CellRange5 source, int row, int column, IPivotSheet targetSheet)
        {
            return ranges.CanPasteAt(source, row, column, targetSheet);
        }

        public bool MergeArea(CellRange5 source, int row, int column, IPivotSheet targetSheet)
        {
            return ranges.CanMoveAt(source, row, column, targetSheet);
        }

        public void Copy(CellRange5 source, CellRange5 target, IPivotSheet targetSheet)
        {
            ranges.TileRanges(source, target, targetSheet);
        }

        public void Copy(CellRange5 source, int row, int column, IPivotSheet targetSheet)
        {
            ranges.CopyRangeTo(source, row, column, targetSheet);
        }

        public void PasteInto(CellRange5 source, int row, int column, IPivotSheet targetSheet)
        {
            ranges.MoveRange(source, row, column, targetSheet);
        }

        /// <summary>
        /// Without spans, the stored store normalizes the range. With spans, the range is returned
        /// unchanged when there are no ranges at all or when both Row and Column are negative.
        /// </summary>
        public CellRange5 Offset(CellRange5 range, bool includeSpans)
        {
            if (!includeSpans)
            {
                return ranges.NormalizeRange(range);
            }
            if (GetRanges(includeSpans).Count == 0)
            {
                return range;
            }
            if (range.Row < 0 && range.Column < 0)
            {
                return range;
            }
            // Repeats because growing can reach new overlaps. For example, A1:B2 meeting B2:C3
            // grows to A1:C3; if C3:D4 also exists, the next round grows the range to A1:D4. The
            // loop stops once every overlap lies inside the range.
            bool expanded = true;
            while (expanded)
            {
                expanded = false;
                IEnumerable<CellRange5> overlaps = GetExpanded(range, includeSpans);
                foreach (CellRange5 overlap in overlaps)
                {
                    if (!range.ContainsRange(overlap))
                    {
                        expanded = true;
                        break;
                    }
                }
                if (expanded)
                {
                    foreach (CellRange5 overlap in overlaps)
                    {
                        range.ExpandTo(overlap);
                    }
                }
            }
            return range;
        }

        public bool ContainsAll(IEnumerable<CellRange5> items)
        {
            return ranges.IntersectsAny(items);
        }

        public CellRange5 GetRangeAt(int row, int column)
        {
            return ranges.FindRangeAt(row, column);
        }

        public bool ContainsRanges(IEnumerable<CellRange5> items)
        {
            return ranges.AreDisjoint(items);
        }

        public void Clear(IEnumerable<CellRange5> items)
        {
            ranges.AddRangesExpanded(items);
        }

        public void SelectAll(IEnumerable<CellRange5> items)
        {
            ranges.RemoveRanges(items);
        }

        public void Expand(CellRange5 range)
        {
            ranges.RemoveRange(range);
        }

        public void Refresh()
        {
            ranges.RemoveDuplicates();
        }

        public void AddRange(CellRange5 range)
        {
            ranges.AppendRange(range);
        }

        public void AddInfo(IPivotCellInfo info)
        {
            spans.Entries.Add(info);
        }

        public void RemoveRange(CellRange5 range)
        {
            spans.Remove(PaneRegion2.Viewport, range);
        }

        /// <summary>
        /// The combined list is stored matches followed by the spans that FindContained returns;
        /// unlike GetRanges, duplicates are not removed.
        /// </summary>
        public IEnumerable<CellRange5> GetExpanded(CalcOperand operand, bool includeSpans)
        {
            if (!includeSpans)
            {
                return ranges.GetMatching(operand);
            }
            List<CellRange5> result = new List<CellRange5>();
            result.AddRange(ranges.GetMatching(operand));
            result.AddRange(spans.FindContained(operand));
            return result;
        }

        /// <summary>
        /// Same combination for intersecting ranges; a range present in both stores appears twice,
        /// and Offset only needs each entry to be contained.
        /// </summary>
        public IEnumerable<CellRange5> GetExpanded(CellRange5 range, bool includeSpans)
        {
            if (!includeSpans)
            {
                return ranges.GetIntersecting(range);
            }
            List<CellRange5> result = new List<CellRange5>();
            result.AddRange(ranges.GetIntersecting(range));
            result.AddRange(spans.GetIntersecting(range));
            return result;
        }

        public CellRange5? FindRange(int row, int column)
        {
            return ranges.FindRangeOrNull(row, column);
        }

        public void Flush()
        {
            ranges.RemoveFlagged();
        }

        internal void Flush2()
        {
            ranges.Reset();
        }
    }
}
