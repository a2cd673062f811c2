/*
 * Turns a worksheet's spill entries into groups of cells to treat as single blocks, and moves
 * those entries when rows or columns are inserted or removed. For each entry, the area is walked
 * along its axis. Runs of neighbouring cells with the same non-empty text become Fragment2 blocks,
 * and a string-keyed dictionary maps every covered cell to its block so later steps can find and
 * grow it. The two-axis modes run one single-axis pass first, then join or widen blocks along the
 * other axis through that dictionary. The resulting ranges are cached in Ranges until Entries is
 * read or an entry is removed.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RangeSpanCollection
    {
        /// <summary>
        /// Worksheet that supplies cell text, index lookups and merge data. It may be null, and
        /// then Ranges stays empty.
        /// </summary>
        private readonly Worksheet4 sheet;
        /// <summary>
        /// Cached result of Ranges. Null means the next read rebuilds it from the entries.
        /// </summary>
        private List<CellRange5> ranges;
        /// <summary>
        /// Spill entries, created on first access through Entries. Each entry supplies a range,
        /// region, axis, protection level and source type.
        /// </summary>
        private List<IPivotCellInfo> entries;

        ///<summary>
        ///設定内容から実際のセル領域を表すリストを取得する
        ///</summary>
        public List<CellRange5> Ranges
        {
            get
            {
                // The range list is built on first read and then cached. The cache is cleared
                // whenever Entries is read or an entry is removed, so the next read rebuilds it.
                if (this.ranges == null)
                {
                    // The list is assigned before the build, so Ranges returns an empty list
                    // rather than null when sheet is null or there are no entries.
                    this.ranges = new List<CellRange5>();
                    if (this.sheet != null)
                    {
                        // Only each fragment's Range is kept. Its Scope is dropped, so two regions
                        // with equal ranges appear as two equal items.
                        foreach (var cellRange in this.BuildFragments())
                            this.ranges.Add(cellRange.Range);
                    }
                };
                return this.ranges;
            }
        }
        public RangeSpanCollection(Worksheet4 sheet)
        {
            this.sheet = sheet;
        }

        ///<summary>
        /// sheet の範囲指定されたセルのスピルに関する情報
        ///</summary>
        public List<IPivotCellInfo> Entries
        {
            get
            {
                // The list is created on demand, so callers can add to Entries without a separate
                // setup call.
                if (this.entries == null)
                    this.entries = new List<IPivotCellInfo>();
                // The list is handed out for editing, so the cache is dropped on every read. Even
                // a read-only access makes the next Ranges read rebuild everything.
                this.ranges = null;
                return this.entries;
            }
        }

        /// <summary>
        /// シートの自動スピル設定情報の範囲を、列の変更に合わせて更新します。
        /// </summary>
        /// <param name="column">変更された列の先頭の列インデックス</param>
        /// <param name="columnCount">変更された列の数</param>
        public void ApplyOffset(int column, int columnCount)
        {
            // Reading Entries here also drops the cached ranges, so Ranges reflects the moved
            // entries afterwards. The loop then uses the field directly, which is non-null by this
            // point. Each entry's range goes through RemoveColumns with the given column and count
            // and is assigned back to the entry.
            if (this.Entries.Count == 0)
                return;

            var n = this.entries.Count;
            for (int i = 0; i < n; i++)
            {
                CellRange5 originalCellRange = this.entries[i].Range;
                originalCellRange.RemoveColumns(column, columnCount);
                this.entries[i].Range = originalCellRange;
            }
        }

        /// <summary>
        /// シートの自動スピル設定情報の範囲を、行の変更に合わせて更新します。
        /// </summary>
        /// <param name="row">変更された行の先頭の行インデックス</param>
        /// <param name="rowCount">変更された行の数</param>
        public void ApplyResize(int row, int rowCount)
        {
            // Same pattern as ApplyOffset, but each entry's range goes through RemoveRows with the
            // given row and count.
            if (this.Entries.Count == 0)
                return;

            var n = this.entries.Count;
            for (int i = 0; i < n; i++)
            {
                CellRange5 originalCellRange = this.entries[i].Range;
                originalCellRange.RemoveRows(row, rowCount);
                this.entries[i].Range = originalCellRange;
            }
        }

        /// <summary>
        /// シートの自動スピル設定情報の範囲を、列の変更に合わせて更新します。
        /// </summary>
        /// <param name="column">変更された列の先頭の列インデックス</param>
        /// <param name="columnCount">変更された列の数</param>
        public void ApplyShift(int column, int columnCount)
        {
            // Same pattern as ApplyOffset, but each range goes through InsertColumns, so later
            // Ranges reads see the entries moved.
            if (this.Entries.Count == 0)
                return;

            var n = this.entries.Count;
            for (int i = 0; i < n; i++)
            {
                CellRange5 originalCellRange = this.entries[i].Range;
                originalCellRange.InsertColumns(column, columnCount);
                this.entries[i].Range = originalCellRange;
            }
        }

        /// <summary>
        /// シートの自動スピル設定情報の範囲を、行の変更に合わせて更新します。
        /// </summary>
        /// <param name="row">変更された行の先頭の行インデックス</param>
        /// <param name="rowCount">変更された行の数</param>
        public void ApplyStretch(int row, int rowCount)
        {
            // Same pattern again, with InsertRows applied to every entry's range.
            if (this.Entries.Count == 0)
                return;

            int n = this.entries.Count;
            for (int i = 0; i < n; i++)
            {
                CellRange5 originalCellRange = this.entries[i].Range;
                originalCellRange.InsertRows(row, rowCount);
                this.entries[i].Range = originalCellRange;
            }
        }
        public void Remove(PaneRegion2 region, CellRange5 range)
        {
            // The cache is dropped even when no entry matches.
            this.ranges = null;
            // The field is checked instead of Entries, so calling Remove on a collection that
            // never had entries does not create a list.
            if (this.entries != null)
                foreach (var item in this.entries)
                    if (item.Region == region)
                        if (item.Range.Equals(range))
                        {
                            // Only the first entry with the same region and an equal range is
                            // removed. The break is required because continuing a foreach over a
                            // List after Remove throws InvalidOperationException.
                            this.entries.Remove(item);
                            break;
                        }
        }

        ///<summary>
        ///範囲の重複判定
        ///</summary>
        public List<CellRange5> GetIntersecting(CellRange5 range)
        {
            // The result keeps the order of Ranges. It is empty, not null, when nothing
            // intersects.
            var result = new List<CellRange5>();
            // Goes through Ranges, the cached list, which is rebuilt after Entries is read or an
            // entry is removed.
            foreach (var spillRange in this.Ranges)
            {
                if (spillRange.Intersects(range))
                {
                    result.Add(spillRange);
                }
            }
            return result;
        }

        /// <summary>
        /// セルの範囲に含まれるスピル範囲を取得する
        /// </summary>
        /// <param name="cellRange">Cell範囲</param>
        /// <returns>含まれるスピル範囲の一覧</returns>
        public IEnumerable<CellRange5> FindContained(CalcOperand cellRange)
        {
            // Collects, in Ranges order, every cached range for which cellRange.r returns true.
            // Reading Ranges here may trigger a full rebuild.
            var result = new List<CellRange5>();
            foreach (var range in this.Ranges)
            {
                if (cellRange.r(range))
                {
                    result.Add(range);
                }
            }
            return result;
        }
        
        /// <summary>
        /// 設定内容から実際のセル領域リストを取得する
        /// </summary>
        /// <returns>セル領域のリスト</returns>
        public List<Fragment2> BuildFragments()
        {
            var cellRangeList = new List<Fragment2>();

            // Unlike Ranges, this method dereferences sheet without a null check, so it is only
            // called on a collection that has a sheet. Ranges guards its own call.
            CalcOperand cellsRange = this.sheet.GetIndexMap().av();

            if (this.entries != null)
            {
                foreach (var item in this.entries)
                {
                    // Each entry gets a fresh operand. The spill passes call Transpose on the
                    // operand they receive, so sharing one across entries would hand later entries
                    // a transposed area.
                    CalcOperand currentCellRange = new CalcOperand();
                    currentCellRange.o(item.Range);
                    currentCellRange.p(cellsRange);

                    // Merged-source entries go through UnmergeCells before their spill pass. That
                    // step only acts for the Viewport region.
                    if (item.Source == CellSourceType.Merged)
                        this.UnmergeCells(currentCellRange, item.Region);

                    // Axis values outside the four cases leave this null, so such entries
                    // contribute nothing.
                    SplitResult cellRanges = null;
                    switch (item.Axis)
                    {
                        case PivotAxis.Column:
                            cellRanges = this.SpillByColumn(currentCellRange, item.Protection, item.Range, item.Region);
                            break;
                        case PivotAxis.Row:
                            cellRanges = this.SpillByRow(currentCellRange, item.Protection, item.Range, item.Region);
                            break;
                        case PivotAxis.ColumnRow:
                            cellRanges = this.SpillByColumnRow(currentCellRange, item.Protection, item.Range, item.Region);
                            break;
                        case PivotAxis.RowColumn:
                            cellRanges = this.SpillByRowColumn(currentCellRange, item.Protection, item.Range, item.Region);
                            break;
                    }
                    // Fragments are appended in entry order. Overlaps between different entries
                    // are kept as they are.
                    if (cellRanges != null && cellRanges.Fragments.Count > 0)
                        cellRangeList.AddRange(cellRanges.Fragments);
                }
            }
            return cellRangeList;
        }

        /// <summary>
        /// 指定の範囲において、セルが結合されている場合は、それを解除する
        /// </summary>
        private void UnmergeCells(CalcOperand cellRange, PaneRegion2 type)
        {
            // Only Viewport areas are touched; other regions return unchanged. The operand's k
            // value is wrapped in a one-element list for RemoveRanges.
            if (type == PaneRegion2.Viewport)
                this.sheet.CellStore.RemoveRanges(new List<CellRange5> { cellRange.k });
        }

        ///<summary> 
        ///列単位で自動スピルするセル一覧を返す
        ///</summary>
        private SplitResult SpillByColumn(CalcOperand area, ProtectionLevel protection, CellRange5 spillRange, PaneRegion2 region)
        {
            var cellDict = new Dictionary<string, Fragment2>(); // 結合済みセルを管理する Dictionary 
            // Fragments in the order they are closed. Every cell of each fragment is also keyed in
            // cellDict, which IsMergedWithPrevious reads to check the earlier column.
            var combineAbleCells = new List<Fragment2>();

            int cellBottom = spillRange.Row + spillRange.RowCount - 1;// スピルさせるセルの下端
            // Despite its name, this is the first column of the spill range. In Restricted mode,
            // only columns after it are held to the blocks already formed in the previous column.
            int cellRight = spillRange.Column;
            // The outer index i is a column and the inner walk c1 is a row, as CanCombine(c1, i,
            // end, i) shows. The sheet calls pass false with i and true with c1 to match those
            // roles.
            foreach (CellRun rowRange in area)
                for (int i = rowRange.ivk; i < rowRange.ivl; i++) // α軸
                {
                    if (this.sheet.GetBoolValue(i, false) || this.sheet.GetDoubleValue(i, false) <= 0)
                        continue;

                    // isVisible is true only under Restricted protection for a column past the
                    // first. A pair in such a column combines only where IsMergedWithPrevious
                    // finds a block in the previous column covering the same rows.
                    bool isVisible = protection == ProtectionLevel.Restricted ? i > cellRight : false;
                    // The block still being grown in this column. It persists across the column's
                    // spans and is stored when a pair fails to combine, when the restricted check
                    // fails, or at the column's end.
                    CellRange5 holdingCell = CellRange5.Empty;
                    foreach (IndexSpan cellRange in rowRange.e)
                    {
                        int c1 = cellRange.iux;
                        while (c1 < cellRange.iuy)
                        {
                            // A row that fails the check moves the walk on by one. After a pair is
                            // handled, c1 jumps to end, so each step compares c1 with the row
                            // index GetIntValue(c1 + 1, true) returns.
                            if (this.sheet.GetBoolValue(c1, true) || this.sheet.GetDoubleValue(c1, true) <= 0)
                            {
                                c1++;
                                continue;
                            }

                            int end = this.sheet.GetIntValue(c1 + 1, true);
                            // A result of -1, or a row below the spill range's last row, ends this
                            // span. A block held so far is not stored here; it is stored later or
                            // when the column ends.
                            if (end == -1 || end > cellBottom)
                                break;

                            // CanCombine needs equal, non-empty text and neither cell reported as
                            // merged.
                            if (this.CanCombine(c1, i, end, i))
                            {
                                // In restricted mode, a pair that the previous column's block does
                                // not cover closes the current block and stays uncombined.
                                if (isVisible && !this.IsMergedWithPrevious(cellDict, c1, i, end, i, region))
                                {
                                    // 決まったセルを登録
                                    if (!holdingCell.IsEmpty)
                                    {
                                        var toCheckCell = new Fragment2(region, holdingCell);
                                        combineAbleCells.Add(toCheckCell);
                                        this.Register(cellDict, holdingCell, toCheckCell);
                                        holdingCell = CellRange5.Empty;
                                    }
                                    c1 = end;
                                    continue;
                                }

                                // Example: with an empty holder, c1 = 2 and end = 3 in column 5
                                // give rows 2–3 (row 2, column 5, 2 rows, 1 column). A next pair
                                // 3–4 adds length − 1 = 1 row, giving rows 2–4, because the shared
                                // row 3 is already counted.
                                var length = end - c1 + 1;
                                if (holdingCell.IsEmpty)
                                {
                                    holdingCell = new CellRange5(c1, i, length, 1);
                                }
                                else
                                {
                                    holdingCell.RowCount += length - 1;
                                }

                            }
                            else
                            {
                                // The texts differ, so the run ends. The held block is stored, and
                                // the next matching pair starts a new one.
                                if (!holdingCell.IsEmpty)
                                {
                                    var toCheckCell = new Fragment2(region, holdingCell);
                                    combineAbleCells.Add(toCheckCell);
                                    this.Register(cellDict, holdingCell, toCheckCell);
                                    holdingCell = CellRange5.Empty;
                                }
                            }

                            // The next comparison starts at end, which is the bottom row of any
                            // block just grown.
                            c1 = end;
                        }
                    }

                    // A block still open after the column's last span is stored here, so a run
                    // that reaches the final compared row is kept.
                    if (!holdingCell.IsEmpty)
                    {
                        var toCheckCell = new Fragment2(region, holdingCell);
                        combineAbleCells.Add(toCheckCell);
                        this.Register(cellDict, holdingCell, toCheckCell);
                        holdingCell = CellRange5.Empty;
                    }
                }

            // A lone cell never becomes a fragment. Every fragment spans at least the two cells of
            // one matching pair.
            return new SplitResult(combineAbleCells, cellDict);
        }
        ///<summary> 
        ///行単位で自動スピルするセル一覧を返す
        ///</summary>
        private SplitResult SpillByRow(CalcOperand area, ProtectionLevel protection, CellRange5 spillRange, PaneRegion2 region)
        {

            var cellDict = new Dictionary<string, Fragment2>(); // 結合済みセルを管理する Dictionary 
            var combineAbleCells = new List<Fragment2>();

            // Transpose is called on area itself. After it, the loops treat the outer index i as a
            // row and c1 as a column, as CanCombine(i, c1, i, end) shows.
            area.Transpose();

            // cellLeft is the first row of the spill range and cellDown is its last column. The
            // names do not follow the axes.
            int cellLeft = spillRange.Row;
            int cellDown = spillRange.Column + spillRange.ColumnCount - 1;
            foreach (CellRun colRange in area)
                for (int i = colRange.ivk; i < colRange.ivl; i++) // α軸
                {
                    if (this.sheet.GetBoolValue(i, true) || this.sheet.GetDoubleValue(i, true) <= 0)
                        continue;

                    // Under Restricted protection, rows after the first may combine a pair only
                    // where IsMergedWithAbove finds a block in the row above spanning the same
                    // columns.
                    bool isVisible = protection == ProtectionLevel.Restricted ? i > cellLeft : false;
                    CellRange5 holdingCell = CellRange5.Empty;
                    foreach (IndexSpan cellRange in colRange.e)
                    {
                        int c1 = cellRange.iux;
                        while (c1 < cellRange.iuy)
                        {
                            if (this.sheet.GetBoolValue(c1, false) || this.sheet.GetDoubleValue(c1, false) <= 0)
                            {
                                c1++;
                                continue;
                            }

                            int end = this.sheet.GetIntValue(c1 + 1, false);
                            if (end == -1 || end > cellDown)
                                break;

                            if (this.CanCombine(i, c1, i, end))
                            {
                                if (isVisible && !this.IsMergedWithAbove(cellDict, i, c1, i, end, region))
                                {
                                    // 決まったセルを登録
                                    if (!holdingCell.IsEmpty)
                                    {
                                        var toCheckCell = new Fragment2(region, holdingCell);
                                        combineAbleCells.Add(toCheckCell);
                                        this.Register(cellDict, holdingCell, toCheckCell);
                                        holdingCell = CellRange5.Empty;
                                    }
                                    c1 = end;
                                    continue;
                                }

                                // Example: c1 = 4 and end = 5 on row 7 start a block at row 7,
                                // column 4, 1 row, 2 columns. A following pair 5–6 adds length − 1
                                // = 1 column, giving columns 4–6.
                                var length = end - c1 + 1;
                                if (holdingCell.IsEmpty)
                                {
                                    holdingCell = new CellRange5(i, c1, 1, length);
                                }
                                else
                                {
                                    holdingCell.ColumnCount += length - 1;
                                }
                            }
                            else
                            {
                                if (!holdingCell.IsEmpty)
                                {
                                    var toCheckCell = new Fragment2(region, holdingCell);
                                    combineAbleCells.Add(toCheckCell);
                                    this.Register(cellDict, holdingCell, toCheckCell);
                                    holdingCell = CellRange5.Empty;
                                }
                            }

                            // Jumping to end keeps the holder's last column equal to the next
                            // pair's first column, which the length − 1 growth relies on.
                            c1 = end;
                        }
                    }

                    // As in the column pass, a block still open at the row's end is stored here.
                    if (!holdingCell.IsEmpty)
                    {
                        var toCheckCell = new Fragment2(region, holdingCell);
                        combineAbleCells.Add(toCheckCell);
                        this.Register(cellDict, holdingCell, toCheckCell);
                        holdingCell = CellRange5.Empty;
                    }
                }

            return new SplitResult(combineAbleCells, cellDict);
        }
        ///<summary> 
        ///列単位で優先自動スピルしたセルと独立したセルを纏める事で自動スピルするセル一覧を返す
        ///</summary>
        private SplitResult SpillByColumnRow(CalcOperand area, ProtectionLevel protection, CellRange5 spillRange, PaneRegion2 region)
        {
            // The column pass runs first. Its list and dictionary are extended in place below, so
            // the returned result shares those instances.
            SplitResult t = this.SpillByColumn(area, protection, spillRange, region);
            var cellDict = t.Index;
            var combineAbleCells = t.Fragments;

            // Transposing after the column pass makes the loop walk rows outside and columns
            // inside, comparing horizontal neighbours of the column blocks.
            area.Transpose();

            // The last column of the spill range bounds the horizontal walk.
            int cellDown = spillRange.Column + spillRange.ColumnCount - 1;
            foreach (CellRun colRange in area)
                for (int i = colRange.ivk; i < colRange.ivl; i++) // α軸
                {
                    if (this.sheet.GetBoolValue(i, true) || this.sheet.GetDoubleValue(i, true) <= 0)
                        continue;

                    foreach (IndexSpan cellRange in colRange.e)
                    {
                        // Here c1 steps by one instead of jumping to end, so every starting cell
                        // in the span is tried against the index GetIntValue returns.
                        for (int c1 = cellRange.iux; c1 < cellRange.iuy; c1++)
                        {
                            if (this.sheet.GetBoolValue(c1, false) || this.sheet.GetDoubleValue(c1, false) <= 0)
                                continue;

                            int end = this.sheet.GetIntValue(c1 + 1, false);
                            if (end == -1 || end > cellDown)
                                break;

                            if (this.CanCombine(i, c1, i, end))
                            {
                                // Both cells are looked up in the shared index. What they already
                                // belong to decides whether two blocks are joined, one is widened,
                                // or a new one starts.
                                var key1 = this.MakeKey(i, c1, region);
                                var key2 = this.MakeKey(i, end, region);
                                var obj1 = cellDict.TryGetValue(key1, out var value1) ? value1 : null;
                                var obj2 = cellDict.TryGetValue(key2, out var value2) ? value2 : null;

                                if (obj1 != null && obj2 != null)
                                {
                                    // Two blocks join only when both start on row i and have the
                                    // same height. Example: blocks covering rows 3–4 in columns 2
                                    // and 3, with c1 = 2 and end = 3 on row 3, make obj1 cover
                                    // columns 2–3. obj2 is then dropped from the list.
                                    if (obj1.Range.Row == i && obj2.Range.Row == i && obj1.Range.RowCount == obj2.Range.RowCount)
                                    {
                                        obj1.Range.ColumnCount = obj1.Range.ColumnCount + (end - c1);
                                        this.RemoveFragment(combineAbleCells, obj2);
                                        // Reassign walks obj2's own range, so every cell obj2
                                        // covered now maps to obj1.
                                        this.Reassign(cellDict, obj2, obj1);
                                    }
                                }
                                else if (obj1 != null)
                                {
                                    // A block taller than one row is left alone, because only row
                                    // i's text was compared.
                                    if (obj1.Range.RowCount == 1)
                                    {
                                        obj1.Range.ColumnCount += (end - c1);
                                        // Only the new cell (i, end) is registered; obj1's other
                                        // cells already map to it.
                                        this.Register(cellDict, new CellRange5(i, end, 1, 1), obj1);
                                    }
                                }
                                else if (obj2 != null)
                                {
                                    if (obj2.Range.RowCount == 1)
                                    {
                                        // obj2 grows leftwards. Example: a block at columns 5–6
                                        // with c1 = 4 and end = 5 becomes columns 4–6.
                                        obj2.Range.Column = c1;
                                        obj2.Range.ColumnCount = obj2.Range.ColumnCount + (end - c1);
                                        this.Register(cellDict, new CellRange5(i, c1, 1, 1), obj2);
                                    }
                                }
                                else
                                {
                                    // When neither cell is in a block, a new one-row block from c1
                                    // to end is added and both cells are keyed to it.
                                    var currentCellRange = new CellRange5(i, c1, 1, end - c1 + 1);
                                    var newTo = new Fragment2(region, currentCellRange);
                                    combineAbleCells.Add(newTo);
                                    this.Register(cellDict, currentCellRange, newTo);
                                }
                            }
                        }
                    }
                }

            return new SplitResult(combineAbleCells, cellDict);
        }
        ///<summary>
        ///行単位で優先自動スピルしたセルと独立したセルを纏める事で自動スピルするセル一覧を返す
        ///</summary>
        private SplitResult SpillByRowColumn(CalcOperand area, ProtectionLevel protection, CellRange5 spillRange, PaneRegion2 region)
        {
            // The row pass receives area.aa() instead of area. The loop below walks area without
            // calling Transpose, in SpillByColumn's order: column outside, row inside.
            SplitResult t = this.SpillByRow(area.aa(), protection, spillRange, region);
            var cellDict = t.Index;
            var combineAbleCells = t.Fragments;

            // Despite its name, cellRight is the last row of the spill range and bounds the
            // vertical walk.
            int cellRight = spillRange.Row + spillRange.RowCount - 1;
            foreach (CellRun rowRange in area)
                for (int i = rowRange.ivk; i < rowRange.ivl; i++) // α軸
                {
                    if (this.sheet.GetBoolValue(i, false) || this.sheet.GetDoubleValue(i, false) <= 0)
                        continue;

                    foreach (IndexSpan cellRange in rowRange.e)
                    {
                        for (int c1 = cellRange.iux; c1 < cellRange.iuy; c1++)
                        {
                            if (this.sheet.GetBoolValue(c1, true) || this.sheet.GetDoubleValue(c1, true) <= 0)
                                continue;

                            int end = this.sheet.GetIntValue(c1 + 1, true);
                            if (end == -1 || end > cellRight)
                                break;

                            if (this.CanCombine(c1, i, end, i))
                            {
                                var key1 = this.MakeKey(c1, i, region);
                                var key2 = this.MakeKey(end, i, region);
                                var obj1 = cellDict.TryGetValue(key1, out var value1) ? value1 : null;
                                var obj2 = cellDict.TryGetValue(key2, out var value2) ? value2 : null;

                                if (obj1 != null && obj2 != null)
                                {
                                    // This mirrors the column-row case. Two blocks join only when
                                    // both start in column i and have the same width; obj1 gains
                                    // end − c1 rows, and obj2's cells move to it.
                                    if (obj1.Range.Column == i && obj2.Range.Column == i && obj1.Range.ColumnCount == obj2.Range.ColumnCount)
                                    {
                                        obj1.Range.RowCount = obj1.Range.RowCount + (end - c1);
                                        this.RemoveFragment(combineAbleCells, obj2);
                                        this.Reassign(cellDict, obj2, obj1);
                                    }
                                }
                                else if (obj1 != null)
                                {
                                    if (obj1.Range.ColumnCount == 1)
                                    {
                                        obj1.Range.RowCount += (end - c1);
                                        // A throwaway Fragment2 covering only (end, i) is passed
                                        // to Reassign, which keys that one cell to obj1 under
                                        // obj1's region, the same effect Register would have.
                                        this.Reassign(cellDict, new Fragment2(region, new CellRange5(end, i, 1, 1)), obj1);
                                    }
                                }
                                else if (obj2 != null)
                                {
                                    if (obj2.Range.ColumnCount == 1)
                                    {
                                        // obj2 grows upwards: its top moves to c1 and its height
                                        // grows by end − c1.
                                        obj2.Range.Row = c1;
                                        obj2.Range.RowCount += (end - c1);
                                        this.Register(cellDict, new CellRange5(c1, i, 1, 1), obj2);
                                    }
                                }
                                else
                                {
                                    // When neither cell is in a block, a new one-column block from
                                    // row c1 to end is added and both cells are keyed to it.
                                    var newRange = new CellRange5(c1, i, end - c1 + 1, 1);
                                    var newTo = new Fragment2(region, newRange);
                                    combineAbleCells.Add(newTo);
                                    this.Register(cellDict, newRange, newTo);
                                }
                            }
                        }
                    }
                }

            return new SplitResult(combineAbleCells, cellDict);
        }
        ///<summary>
        ///一致した最初の要素を削除する
        ///</summary>
        private void RemoveFragment(List<Fragment2> list, Fragment2 target)
        {
            // Fragment2 does not override Equals, so the match is by instance. Only the first
            // occurrence is removed, and nothing happens when target is absent.
            for (int i = 0; i < list.Count; i++)
            {
                Fragment2 t = list[i];
                if (t.Scope == target.Scope && t.Equals(target))
                {
                    list.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// 文字を結合するか判定
        /// </summary>
        /// <param name="row1">結合する文字1の行数</param>
        /// <param name="column1">結合する文字1の列数</param>
        /// <param name="row2">結合する文字2の行数</param>
        /// <param name="column2">結合する文字2の列数</param>
        /// <returns>true:結合する false:結合しない</returns>
        private bool CanCombine(int row1, int column1, int row2, int column2)
        {
            // Text is fetched row first, so callers swap c1 and i by axis to pass (row, column).
            var c1text = this.sheet.GetStringValue(row1, column1);
            var c2text = this.sheet.GetStringValue(row2, column2);

            // Two null or empty texts never combine, so blank runs form no blocks. One empty and
            // one non-empty text differ and fail the next test.
            if (string.IsNullOrEmpty(c1text) && string.IsNullOrEmpty(c2text))
                return false;

            // The string != comparison is ordinal and case-sensitive, so "A" and "a" stay apart.
            if (c1text != c2text)
            {
                return false;
            }

            if (this.sheet.GetMergedIndexes(false).ai(new CellRange5(row1, column1, 1, 1)) || this.sheet.GetMergedIndexes(false).ai(new CellRange5(row2, column2, 1, 1))) // どちらかのセルがマージされていたら
                return false;

            return true;
        }

        /// <summary>
        /// cell(row, column) の隣のセルを探して、既に 隣のセルで結合されているか判定
        /// </summary>
        /// <param name="cells">セルの情報</param>
        /// <param name="row">行数</param>
        /// <param name="column">列数</param>
        /// <param name="endRow">終端のセル</param>
        /// <param name="endColumn">結合先のセルの終端</param>
        /// <param name="region">spill type 行または列</param>
        /// <returns>true:結合されている false:結合されていない</returns>
        private bool IsMergedWithPrevious(Dictionary<string, Fragment2> cells, int row, int column, int endRow, int endColumn, PaneRegion2 region)
        {
            // GetIntValueAlt(column - 1, false) gives the column to look in. A result of -1 means
            // there is none, and the pair counts as not covered.
            int previous = this.sheet.GetIntValueAlt(column - 1, false);
            if (previous == -1)
            {
                return false;
            }
            var toMergeCellKey = this.MakeKey(row, previous, region);
            // True only when the block at (row, previous) has this region and its rows span row
            // through endRow. Example: a previous block covering rows 2–5 and a pair 3–4 gives
            // true, since 2 ≤ 3 and 4 ≤ 5; a pair 5–6 gives false.
            return cells.TryGetValue(toMergeCellKey, out var t) && t != null && t.Scope == region && t.Range.Row <= row && endRow <= t.Range.Row + t.Range.RowCount - 1;
        }

        /// <summary>
        /// セル(row, column) の上隣のセルを探して、既に 隣のセルで結合されているか判定
        /// </summary>
        /// <param name="cells">セルの情報</param>
        /// <param name="row">行数</param>
        /// <param name="column">列数</param>
        /// <param name="endRow">終端のセル</param>
        /// <param name="endColumn">結合先のセルの終端</param>
        /// <param name="region">spill type 行または列</param>
        /// <returns>true:結合されている false:結合されていない</returns>
        private bool IsMergedWithAbove(Dictionary<string, Fragment2> cells, int row, int column, int endRow, int endColumn, PaneRegion2 region)
        {
            // GetIntValueAlt(row - 1, true) gives the row to look in. A result of -1 means there
            // is none, and the pair counts as not covered.
            int upper = this.sheet.GetIntValueAlt(row - 1, true);
            if (upper == -1)
            {
                return false;
            }
            var toMergeCellKey = this.MakeKey(upper, column, region);
            // Example: an upper block covering columns 1–3 and a pair 2–3 gives true. A pair 3–4
            // gives false, since 4 > 3.
            return cells.TryGetValue(toMergeCellKey, out var t) && t != null && t.Scope == region && t.Range.Column <= column && endColumn <= t.Range.Column + t.Range.ColumnCount - 1;
        }

        /// <summary>
        /// セル(row, column)を示すキーを作成
        /// </summary>
        /// <param name="row">行数</param>
        /// <param name="column">列数</param>
        /// <param name="region">spill type 行または列</param>
        /// <returns>キー</returns>
        private string MakeKey(int row, int column, PaneRegion2 region)
        {
            // Example: Viewport, row 3, column 12 gives "Viewport_3_12". The separators keep (31,
            // 2) and (3, 12) distinct, and the region prefix keeps different panes from sharing
            // entries.
            return $"{region}_{row}_{column}";
        }

        /// <summary>
        /// 指定 Cells 調べ cellDict に 登録します
        /// </summary>
        /// <param name="cells">登録先</param>
        /// <param name="range">Cellの範囲</param>
        /// <param name="fragment">処理対象</param>
        private void Register(Dictionary<string, Fragment2> cells, CellRange5 range, Fragment2 fragment)
        {
            // Keys every cell of range to fragment, overwriting earlier entries, so a cell maps to
            // the last block registered over it. Example: 3 rows by 1 column at (2, 5) writes
            // (2,5), (3,5) and (4,5). The range may be a single cell rather than fragment.Range.
            var type = fragment.Scope;
            for (var i = 0; i < range.RowCount; i++)
            {
                for (var j = 0; j < range.ColumnCount; j++)
                {
                    //ここで、関数の引数で受け取ったcellDictに、結合対象のセルの位置に結合の情報を書きます
                    cells[this.MakeKey(range.Row + i, range.Column + j, type)] = fragment;
                }
            }
        }

        /// <summary>
        /// 指定 Cells 調べ cellDict 内の Cellを 更新する
        /// </summary>
        /// <param name="cells">更新先</param>
        /// <param name="source">処理対象1</param>
        /// <param name="target">処理対象2</param>
        private void Reassign(Dictionary<string, Fragment2> cells, Fragment2 source, Fragment2 target)
        {
            // Walks source's range, not target's, so only cells that belonged to source are
            // redirected. Keys are built with target's region.
            var type = target.Scope;
            for (var i = 0; i < source.Range.RowCount; i++)
            {
                for (var j = 0; j < source.Range.ColumnCount; j++)
                {
                    //ここで、関数の引数で受け取ったcellDictに、結合対象のセルの位置に結合の情報を書きます
                    cells[this.MakeKey(source.Range.Row + i, source.Range.Column + j, type)] = target;
                }
            }
        }
    }
}
