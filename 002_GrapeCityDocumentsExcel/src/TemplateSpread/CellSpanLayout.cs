/*
 * Keeps a grid of rectangular entries (report ranges, merged cells, and the plain cell ranges left
 * between them) and reflows the grid when an entry grows. An entry is identified by its index in
 * entries, and map stores, for each column span, runs of rows tagged with the index of the entry
 * that owns them. GrowRows lengthens an entry's runs, pushes the runs below it down, and records
 * in pending the row that each column slice of every pushed entry now needs. ResolvePending then
 * settles the pushed entries, moving reports and merged cells as whole blocks and splitting plain
 * cells when their slices disagree. Column growth reuses the row logic by transposing every range
 * and the map before and after.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class CellSpanLayout
    {
        internal class LayoutEntry
        {
            /// <summary>
            /// Range is the entry's current position. Anchor starts equal to Range, and moves or
            /// growth change only Range. When an entry is split, Anchor is narrowed to the matching
            /// columns.
            /// </summary>
            public EntryKind Kind;

            public CellRange5 Range;

            public CellRange5 Anchor;
        }

        public IReadOnlyList<LayoutEntry> Entries
        {
            get { return entries; }
        }

        internal enum EntryKind
        {
            Report,
            MergeCell,
            Cell
        }

        /// <summary>
        /// Entry indices are stored in map and used as keys in pending, so entries are only ever
        /// appended, never removed or reordered.
        /// </summary>
        List<LayoutEntry> entries = new List<LayoutEntry>();

        RangeMap<int> map = new RangeMap<int>();

        /// <summary>
        /// Maps an entry index to the target rows of its column slices. Each run's Start is a
        /// column and its Value is a row.
        /// </summary>
        Dictionary<int, AnchorCollection<int>> pending = new Dictionary<int, AnchorCollection<int>>();

        /// <summary>
        /// Reports are added first, then merged cells, then one Cell entry for each range left in
        /// the free area. Each entry's index therefore follows this order.
        /// </summary>
        public CellSpanLayout(int rowCount, int columnCount, List<CellRange5> reports, List<CellRange5> mergedCells)
        {
            CalcOperand free = new CalcOperand();
            free.Add(new CellRange5(0, 0, rowCount, columnCount));
            foreach (CellRange5 report in reports)
            {
                AddEntry(report, EntryKind.Report, true);
                free.Remove(report);
            }
            if (mergedCells != null)
            {
                foreach (CellRange5 merged in mergedCells)
                {
                    AddEntry(merged, EntryKind.MergeCell, true);
                    free.Remove(merged);
                }
            }
            foreach (CellRange5 cell in free.GetRanges())
            {
                AddEntry(cell, EntryKind.Cell, true);
            }
        }

        /// <summary>
        /// Only growth is handled: a row or column count at or below the current one leaves the
        /// layout unchanged.
        /// </summary>
        public void ApplyResize(int index, int rowCount, int columnCount)
        {
            CellRange5 range = entries[index].Range;
            if (rowCount > range.RowCount)
            {
                this.GrowRows(index, rowCount);
            }
            if (columnCount > range.ColumnCount)
            {
                // Column growth reuses GrowRows by swapping rows with columns. The second
                // Transpose is needed to restore the row orientation that every other method
                // assumes.
                this.Transpose();
                this.GrowRows(index, columnCount);
                this.Transpose();
            }
        }

        private void Transpose()
        {
            for (int i = 0; i < entries.Count; i++)
            {
                entries[i].Range = this.Swap(entries[i].Range);
                entries[i].Anchor = this.Swap(entries[i].Anchor);
            }
            this.map.Transpose();
        }

        private CellRange5 Swap(CellRange5 range)
        {
            return new CellRange5(range.Column, range.Row, range.ColumnCount, range.RowCount);
        }

        /// <summary>
        /// For each column span the entry covers, the entry's run is extended to the new length.
        /// Each following run that now overlaps the run before it is shifted to start at that run's
        /// end. The first gap stops the cascade in that span.
        /// </summary>
        private void GrowRows(int index, int rowCount)
        {
            CellRange5 range = entries[index].Range;
            // The old range stays in the local copy for the column bounds below. Changing RowCount
            // does not change the columns.
            entries[index].Range.RowCount = rowCount;
            for (int i = 0; i < map.Count; i++)
            {
                RowSpan<int> span = map[i];
                if (span.End > range.StartColumn)
                {
                    if (span.Start >= range.EndColumn)
                    {
                        break;
                    }
                    int next = -1;
                    for (int j = 0; j < span.Items.Count; j++)
                    {
                        if (span.Items[j].Value == index)
                        {
                            RangeEntry<int> item = span.Items[j];
                            item.Length = rowCount;
                            span.Items.Runs[j] = item;
                            next = j + 1;
                            break;
                        }
                    }
                    if (next >= 1)
                    {
                        for (int j = next; j < span.Items.Count; j++)
                        {
                            // For example, if entry 0 grows from 2 to 4 rows, a run starting at
                            // row 2 moves to row 4. A run starting at row 8 is left alone once the
                            // previous run ends at 7.
                            if (span.Items[j].Start >= span.Items[j - 1].End)
                            {
                                break;
                            }
                            RangeEntry<int> moved = span.Items[j];
                            moved.Offset(span.Items[j - 1].End - moved.Start);
                            span.Items.Runs[j] = moved;
                            AnchorCollection<int> anchors;
                            // The first time an entry is pushed, its whole column width is seeded
                            // with its current row. The pushed span then overwrites its own
                            // columns with the new row, so unpushed slices keep the old one.
                            if (!pending.TryGetValue(moved.Value, out anchors))
                            {
                                anchors = new AnchorCollection<int>();
                                pending.Add(moved.Value, anchors);
                                LayoutEntry owner = entries[moved.Value];
                                anchors.SetValue(owner.Range.Column, owner.Range.ColumnCount, owner.Range.Row);
                            }
                            anchors.SetValue(span.Start, span.Length, moved.Start);
                        }
                    }
                }
            }
            this.ResolvePending();
        }

        /// <summary>
        /// Runs in three phases: reports and merged cells are moved as blocks, then cells with a
        /// single slice are moved, then cells with several slices are split. pending is cleared at
        /// the end.
        /// </summary>
        private void ResolvePending()
        {
            if (pending.Count == 0)
            {
                return;
            }
            // Each loop takes the pushed report or merged entry with the smallest current row and
            // moves it down to the largest row any of its slices needs. MoveEntry can push more
            // entries, so the loop repeats until only Cell entries are left pending.
            while (true)
            {
                List<int> keys = new List<int>();
                foreach (KeyValuePair<int, AnchorCollection<int>> pair in pending)
                {
                    if (entries[pair.Key].Kind != EntryKind.Cell)
                    {
                        keys.Add(pair.Key);
                    }
                }
                if (keys.Count == 0)
                {
                    break;
                }
                keys.Sort(CompareByRow);
                int row = entries[keys[0]].Range.Row;
                foreach (RangeEntry<int> anchor in pending[keys[0]])
                {
                    if (row < anchor.Value)
                    {
                        row = anchor.Value;
                    }
                }
                MoveEntry(keys[0], row);
            }

            // Single-slice cells are collected first because MoveEntry removes keys from pending,
            // and that cannot happen while pending is being enumerated.
            List<(int, int)> singles = new List<(int, int)>();
            foreach (KeyValuePair<int, AnchorCollection<int>> pair in pending)
            {
                if (pair.Value.Count == 1)
                {
                    singles.Add((pair.Key, pair.Value[0].Value));
                }
            }
            foreach ((int, int) single in singles)
            {
                MoveEntry(single.Item1, single.Item2);
            }
            // A cell still pending has slices that need different rows, so each slice after the
            // first becomes a new Cell entry at its own row.
            foreach (KeyValuePair<int, AnchorCollection<int>> pair in pending)
            {
                LayoutEntry entry = entries[pair.Key];
                for (int i = 1; i < pair.Value.Count; i++)
                {
                    RangeEntry<int> part = pair.Value[i];
                    CellRange5 range = new CellRange5(part.Value, part.Start, entry.Range.RowCount, part.Length);
                    // The anchor column is shifted by the slice's offset within the entry. For an
                    // entry at column 3 anchored at column 3, a slice starting at column 5 is
                    // anchored at column 5.
                    CellRange5 anchor = new CellRange5(entry.Anchor.Row, part.Start - entry.Range.Column + entry.Anchor.Column, entry.Anchor.RowCount, part.Length);
                    AddEntry(range, anchor, entry.Kind, false);
                    // The new entry is not registered through map.Set. Instead, its columns'
                    // existing runs are relabelled from the old index to the new one.
                    ReassignOwner(part.Start, part.End, pair.Key, entries.Count - 1);
                }
                RangeEntry<int> first = pair.Value[0];
                // The original entry keeps only the first slice, at that slice's row and width.
                entry.Range = new CellRange5(first.Value, first.Start, entry.Range.RowCount, first.Length);
                entry.Anchor = new CellRange5(entry.Anchor.Row, entry.Anchor.Column, entry.Anchor.RowCount, first.Length);
            }
            pending.Clear();
        }

        /// <summary>
        /// Within each span overlapping columns [start, end), relabels the first run owned by
        /// oldIndex so that it points to newIndex.
        /// </summary>
        private void ReassignOwner(int start, int end, int oldIndex, int newIndex)
        {
            for (int i = 0; i < map.Count; i++)
            {
                RowSpan<int> span = map[i];
                if (span.End > start)
                {
                    if (span.Start >= end)
                    {
                        break;
                    }
                    for (int j = 0; j < span.Items.Count; j++)
                    {
                        if (span.Items[j].Value == oldIndex)
                        {
                            RangeEntry<int> item = span.Items[j];
                            item.Value = newIndex;
                            span.Items.Runs[j] = item;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves an entry to a new row, pushing overlapping runs below it down, using the same
        /// cascade and pending bookkeeping as GrowRows. The moved entry is then dropped from
        /// pending.
        /// </summary>
        private void MoveEntry(int index, int row)
        {
            LayoutEntry entry = entries[index];
            // An entry already at the target row needs no map changes; it is only taken off
            // pending.
            if (row == entry.Range.Row)
            {
                pending.Remove(index);
                return;
            }
            CellRange5 range = entry.Range;
            for (int i = 0; i < map.Count; i++)
            {
                RowSpan<int> span = map[i];
                if (span.End > range.StartColumn)
                {
                    if (span.Start >= range.EndColumn)
                    {
                        break;
                    }
                    int next = -1;
                    for (int j = 0; j < span.Items.Count; j++)
                    {
                        if (span.Items[j].Value == index)
                        {
                            RangeEntry<int> item = span.Items[j];
                            item.Offset(row - item.Start);
                            span.Items.Runs[j] = item;
                            next = j + 1;
                            break;
                        }
                    }
                    if (next >= 1)
                    {
                        for (int j = next; j < span.Items.Count; j++)
                        {
                            if (span.Items[j].Start >= span.Items[j - 1].End)
                            {
                                break;
                            }
                            RangeEntry<int> moved = span.Items[j];
                            moved.Offset(span.Items[j - 1].End - moved.Start);
                            span.Items.Runs[j] = moved;
                            AnchorCollection<int> anchors;
                            if (!pending.TryGetValue(moved.Value, out anchors))
                            {
                                anchors = new AnchorCollection<int>();
                                pending.Add(moved.Value, anchors);
                                LayoutEntry owner = entries[moved.Value];
                                anchors.SetValue(owner.Range.Column, owner.Range.ColumnCount, owner.Range.Row);
                            }
                            anchors.SetValue(span.Start, span.Length, moved.Start);
                        }
                    }
                }
            }
            entries[index].Range = new CellRange5(row, range.Column, range.RowCount, range.ColumnCount);
            pending.Remove(index);
        }

        private void AddEntry(CellRange5 range, EntryKind kind, bool register)
        {
            AddEntry(range, range, kind, register);
        }

        private void AddEntry(CellRange5 range, CellRange5 anchor, EntryKind kind, bool register)
        {
            LayoutEntry entry = new LayoutEntry();
            entry.Range = range;
            entry.Anchor = anchor;
            entry.Kind = kind;
            entries.Add(entry);
            // Split entries pass false here, because their cells are already in map under the old
            // owner and are relabelled instead.
            if (register)
            {
                map.Set(range, entries.Count - 1);
            }
        }

        /// <summary>
        /// Orders entry indices by their current start row, ascending, so blocks higher up are
        /// settled first.
        /// </summary>
        private int CompareByRow(int x, int y)
        {
            return entries[x].Range.Row.CompareTo(entries[y].Range.Row);
        }
    }
}
