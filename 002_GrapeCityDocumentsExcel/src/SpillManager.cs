/*
 * Works out which formula cells on a worksheet may spread their result matrix over neighbouring
 * cells and which are held to their own cell, then answers queries about those areas and their
 * values. Refresh rebuilds the state lazily while pendingChanges is not None. It seeds blockedMap,
 * collects candidate cells into spillCells (indexed by cellIndex), groups cells whose candidate
 * areas meet, and then assigns areas in occupiedMap and resultMap. Most public queries call
 * Refresh first, and many call AddRegion so that the cells touching a position are computed
 * through EnsureCalculated before the maps are read. Cells whose placement changes are added to
 * dirtyRegion, which callers read and replace through DirtyRegion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel
{
    internal partial class SpillManager
    {
        /// <summary>
        /// Set once by the constructor; its columns, formula engine, calculator and book are read
        /// throughout.
        /// </summary>
        private Worksheet4 sheet;
        /// <summary>
        /// Candidate cells from the last rebuild. Every non-negative value stored in cellIndex,
        /// groupMap, occupiedMap and resultMap is an index into this list, so the list must not be
        /// reordered between rebuilds.
        /// </summary>
        private List<CellInfo3> spillCells;
        /// <summary>
        /// Built with a default of -1, it maps each tracked cell's own position to its spillCells
        /// index; IsSpillCell and GetSpillBounds treat a negative value as "not tracked".
        /// </summary>
        private RangeMap<int> cellIndex;
        /// <summary>
        /// The sheet's formula ranges plus the views' spill ranges; ComputeExtent and ClipToExtent
        /// use it as the baseline extent.
        /// </summary>
        private CalcOperand formulaRanges;
        /// <summary>
        /// Holds tag 1 over formula ranges, 2 over merged indexes and 3 over each range in the
        /// sheet's spill list; CollectSpillCells and GetSpillArea read these tags to drop or cut
        /// back candidates.
        /// </summary>
        private RangeMap<int> blockedMap;
        /// <summary>
        /// After BuildGroups, only groups of two or more cells. A group's position in this list is
        /// the OutlineLevel of each member.
        /// </summary>
        private List<IndexedRange> groups;
        /// <summary>
        /// Union of the candidate areas (Style) of all collected cells; EnsureColumns reads overlay
        /// spans from it.
        /// </summary>
        private CalcOperand spillArea;
        /// <summary>
        /// Holds a cell's own non-negative index for ungrouped cells and a negative code -(position
        /// + 1) for a whole group; GetAffectedCells turns a code back into groups[-item - 1].
        /// </summary>
        private RangeMap<int> groupMap;
        /// <summary>
        /// Defaults to -1, holds -2 over blocked cells, and otherwise holds the index of the cell
        /// that has claimed the area, whether or not that cell is already calculated.
        /// </summary>
        private RangeMap<int> occupiedMap;
        /// <summary>
        /// Starts with the same seeding as occupiedMap but is updated from results as well; value
        /// lookups, error text and GetOccupiedRegion read it.
        /// </summary>
        private RangeMap<int> resultMap;
        /// <summary>
        /// Accumulates areas whose displayed placement changed; created on first use by whichever
        /// method records a change.
        /// </summary>
        private CalcOperand dirtyRegion;
        /// <summary>
        /// Stores for columns past sheet.ColumnCount; null means stale and is rebuilt by
        /// EnsureColumns on the next Columns read.
        /// </summary>
        private List<CellValueStore> extraColumns;
        /// <summary>
        /// Cached GetExtent result; cleared by Refresh and by SetCellValue since both can move
        /// claimed areas.
        /// </summary>
        private CellRange5? cachedExtent;
        /// <summary>
        /// Starting at All makes the first Refresh do a full rebuild.
        /// </summary>
        private WorksheetChangeFlags pendingChanges = WorksheetChangeFlags.All;
        public Worksheet4 Sheet
        {
            get
            {
                return sheet;
            }
        }
        public CalcOperand DirtyRegion
        {
            get
            {
                // Refresh can add to dirtyRegion, so it runs before the field is read; the getter
                // never returns null.
                Refresh();
                if (dirtyRegion == null)
                {
                    dirtyRegion = new CalcOperand();
                }
                return dirtyRegion;
            }
            set
            {
                dirtyRegion = value;
            }
        }
        public bool HasSpillCells
        {
            get
            {
                // Null-conditional compare: a null list gives false.
                Refresh();
                return spillCells?.Count > 0;
            }
        }
        public bool HasOverflow
        {
            get
            {
                // Reads spillArea from the last rebuild without calling Refresh. A true result
                // makes EnsureFullRowSpan compute every cell in the columns beyond
                // sheet.ColumnCount.
                if (spillArea != null)
                {
                    return spillArea.k.EndColumn > sheet.ColumnCount;
                }
                return false;
            }
        }
        public IReadOnlyList<CellValueStore> Columns
        {
            get
            {
                // Rebuilt only after Invalidate or ResetColumnCache nulled the list.
                if (extraColumns == null)
                {
                    EnsureColumns();
                }
                return extraColumns;
            }
        }
        public SpillManager(Worksheet4 worksheet)
        {
            sheet = worksheet;
        }
        public void Invalidate(WorksheetChangeFlags flags = WorksheetChangeFlags.All)
        {
            // Flags are ORed, so several invalidations made before the next Refresh all count; the
            // column cache is dropped at once.
            pendingChanges |= flags;
            ResetColumnCache();
        }
        public void ResetColumnCache()
        {
            extraColumns = null;
        }
        /// <summary>
        /// A lazy iterator, so nothing below runs until enumeration. startColumn must be at least
        /// sheet.ColumnCount, because subtracting that count turns it into an index into Columns.
        /// </summary>
        public IEnumerable<CellValueStore> EnumerateColumns(CellRange5 range, int startColumn)
        {
            // When the range reaches past the materialised extra columns, every cell in the block
            // right of the sheet's columns, over the range's rows, is computed first. 16384 -
            // ColumnCount makes the block end at the last sheet column.
            if (range.EndColumn > sheet.ColumnCount + Columns.Count)
            {
                AddRegion(new CellRange5(range.Row, sheet.ColumnCount, range.RowCount, 16384 - sheet.ColumnCount));
            }
            // Example: ColumnCount 10, 5 extra columns, range.EndColumn 20 gives num 15; with
            // startColumn 12 the loop yields Columns[2], Columns[3] and Columns[4].
            int num = System.Math.Min(sheet.ColumnCount + Columns.Count, range.EndColumn);
            if (num > startColumn)
            {
                int num2 = startColumn - sheet.ColumnCount;
                int num3 = num - sheet.ColumnCount;
                for (int num4 = num2; num4 < num3; num4++)
                {
                    yield return Columns[num4];
                }
            }
        }
        public void Refresh()
        {
            // Nothing pending means the existing maps are kept as they are.
            if (pendingChanges == WorksheetChangeFlags.None)
            {
                return;
            }
            // The rebuild is skipped and the flags cleared when no spill cells existed before and
            // either the pending flags lack AddCanSpillDynamicArrayFormula or the calculator's dx
            // flag is off.
            if ((pendingChanges & WorksheetChangeFlags.AddCanSpillDynamicArrayFormula) == 0 || !sheet.Calculator.dx)
            {
                if (spillCells == null || spillCells.Count == 0)
                {
                    pendingChanges = WorksheetChangeFlags.None;
                    return;
                }
            }
            pendingChanges = WorksheetChangeFlags.None;
            cachedExtent = null;
            // The previous list is kept so that MarkRemoved can dirty the areas of cells that are
            // no longer collected.
            List<CellInfo3> list = spillCells;
            spillCells = new List<CellInfo3>();
            cellIndex = new RangeMap<int>(-1, true);
            formulaRanges = sheet.GetFormulaRanges();
            CalcOperand viewRanges = sheet.Views.GetSpillRanges();
            if (viewRanges != null)
            {
                // View spill ranges are combined into formulaRanges through v before the tags are
                // laid.
                formulaRanges.v(viewRanges);
            }
            // Tag order matters for CollectSpillCells: a value above 1 marks merged or spill-list
            // cells and drops a candidate outright.
            blockedMap = new RangeMap<int>();
            blockedMap.ad(formulaRanges.aa(), 1);
            blockedMap.ad(sheet.GetMergedIndexes(false).av(), 2);
            foreach (CellRange5 item in sheet.GetSpillList())
            {
                blockedMap.ac(item, 3);
            }
            spillArea = new CalcOperand();
            groupMap = new RangeMap<int>();
            // occupiedMap marks every blocked cell with -2, and resultMap starts from that
            // seeding; ResolveSpills repeats this step.
            occupiedMap = new RangeMap<int>(-1, true);
            occupiedMap.ad(blockedMap.av(), -2);
            resultMap = occupiedMap.au();
            // With the calculator's dx flag off, no cells are collected. Columns are reset if
            // cells existed before, and MarkRemoved dirties the areas of the old spilled cells
            // because the new list is empty.
            if (!sheet.Calculator.dx)
            {
                if (list != null && list.Count > 0)
                {
                    sheet.ResetColumns();
                }
                MarkRemoved(spillCells, list);
                return;
            }
            // Order is required: MarkRemoved compares against the new list, BuildGroups reads each
            // Style set during collection, and ResolveSpills reads the OutlineLevel set by
            // BuildGroups.
            CollectSpillCells();
            MarkRemoved(spillCells, list);
            BuildGroups();
            ResolveSpills();
        }
        /// <summary>
        /// Walks every formula cell of every column. For each cell it either drops it as blocked,
        /// re-adopts the CellInfo3 already set as its Owner, or creates a new CellInfo3 for
        /// IsFullRow, IsRelative references. It then computes each cell's candidate area.
        /// </summary>
        private void CollectSpillCells()
        {
            // Guards against adding the same CellInfo3 twice when one Owner is reached from more
            // than one position.
            HashSet<CellInfo3> hashSet = new HashSet<CellInfo3>();
            for (int i = 0; i < sheet.ColumnCount; i++)
            {
                CellValueStore store = sheet.Columns[i];
                if (store == null || store.FormulaCount == 0)
                {
                    continue;
                }
                SpanList runs = store.GetRuns(true, false);
                for (int j = 0; j < runs.Count; j++)
                {
                    SegmentInfo segment = runs[j];
                    if (segment.iml != ValueFlags.Formula)
                    {
                        continue;
                    }
                    for (int k = segment.c; k < segment.e; k++)
                    {
                        // Index into FormulaValues. Example: with segment.b 4 and segment.c 10,
                        // row k 12 maps to 4 + 12 - 10 = 6.
                        int num = segment.b + k - segment.c;
                        CellInfo3 cell;
                        int referenceId;
                        ITableReference reference;
                        // The cell is dropped when blockedMap.c gives more than 1 at (k, i), or
                        // more than 0 at both (k, i + 1) and (k + 1, i).
                        if (blockedMap.c(k, i) > 1 || (blockedMap.c(k, i + 1) > 0 && blockedMap.c(k + 1, i) > 0))
                        {
                            // A dropped cell loses its Owner. If its holder still claimed a
                            // single-cell value while holding a matrix larger than 1x1, that flag
                            // is cleared and the matrix area is dirtied.
                            if (store.FormulaValues[num].Owner != null)
                            {
                                cell = store.FormulaValues[num].Owner;
                                CellValueHolder holder = cell.Holder;
                                if (holder.IsSingleCellValue && (holder.Matrix.Rows > 1 || holder.Matrix.Columns > 1))
                                {
                                    holder.IsSingleCellValue = false;
                                    if (dirtyRegion == null)
                                    {
                                        dirtyRegion = new CalcOperand();
                                    }
                                    dirtyRegion.o(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
                                }
                                holder.Owner = null;
                            }
                            continue;
                        }
                        // A re-adopted owner has its row and column rewritten to the position
                        // where it is found in this scan.
                        cell = store.FormulaValues[num].Owner;
                        if (cell != null && !hashSet.Contains(cell))
                        {
                            cell.row = k;
                            cell.column = i;
                            hashSet.Add(cell);
                            spillCells.Add(cell);
                            cellIndex.aa(k, i, spillCells.Count - 1);
                            continue;
                        }
                        referenceId = store.FormulaValues[num].ReferenceId;
                        reference = sheet.FormulaEngine.gm(referenceId);
                        // Only references that are both IsFullRow and IsRelative get a new
                        // tracking object; other formula cells without an Owner are not collected.
                        if (reference.IsFullRow && reference.IsRelative)
                        {
                            // The holder is created on demand and shared by the FormulaValues slot
                            // and the new CellInfo3, so results written through one are seen by
                            // the other.
                            if (store.FormulaValues[num].holder == null)
                            {
                                store.FormulaValues[num].holder = new CellValueHolder();
                            }
                            cell = new CellInfo3(referenceId, k, i, reference.Size.Item1, reference.Size.Item2, store.FormulaValues[num].holder)
                            {
                                IsMerged = reference.IsNamed,
                                row = k,
                                column = i
                            };
                            hashSet.Add(cell);
                            spillCells.Add(cell);
                            cellIndex.aa(k, i, spillCells.Count - 1);
                        }
                    }
                }
            }
            // Each cell's Style holds its candidate area from GetSpillArea; spillArea is their
            // union and is handed to sheet.ApplyRangeValues.
            spillArea = new CalcOperand();
            for (int l = 0; l < spillCells.Count; l++)
            {
                spillCells[l].Style = GetSpillArea(spillCells[l]);
                spillArea.n(spillCells[l].Style.aa());
            }
            sheet.ApplyRangeValues(spillArea);
        }
        /// <summary>
        /// Merges cells whose candidate areas meet into groups, using map to record which group
        /// number covers which area. When a new area meets several existing groups, they fold into
        /// the lowest-numbered one and the others are nulled. Only groups of two or more survive;
        /// their members get OutlineLevel set to the group's position, and all other cells get -1.
        /// </summary>
        private void BuildGroups()
        {
            if (spillCells == null || spillCells.Count == 0)
            {
                return;
            }
            groupMap = new RangeMap<int>();
            groups = new List<IndexedRange>();
            RangeMap<int> map = new RangeMap<int>();
            for (int i = 0; i < spillCells.Count; i++)
            {
                CalcOperand value = spillCells[i].Style.aa();
                // Example: cell 0 starts group 0 and cell 1 starts group 1 apart from it. Cell 2
                // meets both, so list is [0, 1]: group 1's members and area join group 0,
                // groups[1] becomes null, and the whole area is retagged with 0.
                if (map.aj(value))
                {
                    RangeMap<int> overlap = map.au();
                    overlap.ag(value.aa());
                    List<int> list = overlap.e().ToList();
                    list.Sort();
                    IndexedRange group = groups[list[0]];
                    group.Indexes.Add(i);
                    group.Style.n(value);
                    for (int j = 1; j < list.Count; j++)
                    {
                        IndexedRange other = groups[list[j]];
                        group.Indexes.AddRange(other.Indexes);
                        group.Style.n(other.Style);
                        groups[list[j]] = null;
                    }
                    group.Indexes.Sort();
                    map.ad(group.Style.aa(), list[0]);
                    continue;
                }
                IndexedRange created = new IndexedRange();
                created.Indexes.Add(i);
                created.Style = value.aa();
                groups.Add(created);
                map.ad(value.aa(), groups.Count - 1);
            }
            // Compaction renumbers the groups, so groupMap stores -groups.Count: -1 for the first
            // kept group, -2 for the second.
            List<IndexedRange> list2 = groups;
            groups = new List<IndexedRange>();
            foreach (IndexedRange item in list2)
            {
                if (item != null && item.Indexes.Count > 1)
                {
                    groups.Add(item);
                    groupMap.ad(item.Style.aa(), -groups.Count);
                }
            }
            // Every cell is reset first so that a cell leaving a group does not keep a stale
            // OutlineLevel.
            for (int k = 0; k < spillCells.Count; k++)
            {
                spillCells[k].OutlineLevel = -1;
            }
            for (int l = 0; l < groups.Count; l++)
            {
                foreach (int item2 in groups[l].Indexes)
                {
                    spillCells[item2].OutlineLevel = l;
                }
            }
            // Ungrouped cells enter groupMap under their own non-negative index, beside the
            // negative group codes.
            for (int m = 0; m < spillCells.Count; m++)
            {
                if (spillCells[m].OutlineLevel < 0)
                {
                    groupMap.ad(spillCells[m].Style.aa(), m);
                }
            }
        }
        /// <summary>
        /// Decides for each cell whether its whole matrix may be placed (IsSingleCell true) or only
        /// its own position. Ungrouped cells go first in list order, so an earlier cell wins a
        /// contested area. Uncalculated cells must find the area free in occupiedMap and claim both
        /// maps. Calculated cells test and claim resultMap only.
        /// </summary>
        private void ResolveSpills()
        {
            occupiedMap = new RangeMap<int>(-1, true);
            occupiedMap.ad(blockedMap.av(), -2);
            resultMap = occupiedMap.au();
            if (spillCells == null || spillCells.Count == 0)
            {
                return;
            }
            for (int i = 0; i < spillCells.Count; i++)
            {
                CellInfo3 cell = spillCells[i];
                // Grouped cells are handled in the group passes below; cells without a matrix have
                // nothing to place.
                if (cell.OutlineLevel >= 0 || cell.CellMatrix == null)
                {
                    continue;
                }
                CalcOperand area = new CalcOperand();
                area.o(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
                // The cell's own position is taken out of the tested area so that its own blocked
                // tag does not count against it.
                area.SubtractRange(new CellRange5(cell.row, cell.column, 1, 1));
                bool flag = false;
                if (!cell.IsCalculated)
                {
                    if (!occupiedMap.aj(area))
                    {
                        flag = true;
                        occupiedMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), i);
                        resultMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), i);
                    }
                }
                else if (!resultMap.aj(area))
                {
                    flag = true;
                    resultMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), i);
                }
                // Any change of placement dirties the full matrix area, since both the spilled and
                // the held layouts draw over it.
                if (cell.IsSingleCell != flag)
                {
                    cell.IsSingleCell = flag;
                    if (dirtyRegion == null)
                    {
                        dirtyRegion = new CalcOperand();
                    }
                    dirtyRegion.o(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
                }
            }
            // Three passes per group give priority in order to uncalculated cells already placed,
            // then uncalculated cells not placed, and then calculated placed cells, which only
            // test resultMap.
            foreach (IndexedRange item in groups)
            {
                // Records the members handled in the first two passes so that the second pass does
                // not retry a cell the first pass already saw.
                HashSet<int> hashSet = new HashSet<int>();
                foreach (int item2 in item.Indexes)
                {
                    CellInfo3 cell2 = spillCells[item2];
                    if (cell2.CellMatrix == null || cell2.IsCalculated || !cell2.IsSingleCell)
                    {
                        continue;
                    }
                    hashSet.Add(item2);
                    CalcOperand area2 = new CalcOperand();
                    area2.o(new CellRange5(cell2.row, cell2.column, cell2.CellMatrix.Rows, cell2.CellMatrix.Columns));
                    area2.SubtractRange(new CellRange5(cell2.row, cell2.column, 1, 1));
                    bool flag2 = false;
                    if (!occupiedMap.aj(area2))
                    {
                        flag2 = true;
                        occupiedMap.ac(new CellRange5(cell2.row, cell2.column, cell2.CellMatrix.Rows, cell2.CellMatrix.Columns), item2);
                        resultMap.ac(new CellRange5(cell2.row, cell2.column, cell2.CellMatrix.Rows, cell2.CellMatrix.Columns), item2);
                    }
                    if (cell2.IsSingleCell != flag2)
                    {
                        cell2.IsSingleCell = flag2;
                        if (dirtyRegion == null)
                        {
                            dirtyRegion = new CalcOperand();
                        }
                        dirtyRegion.o(new CellRange5(cell2.row, cell2.column, cell2.CellMatrix.Rows, cell2.CellMatrix.Columns));
                    }
                }
                foreach (int item3 in item.Indexes)
                {
                    CellInfo3 cell3 = spillCells[item3];
                    if (cell3.CellMatrix == null || cell3.IsCalculated || cell3.IsSingleCell || hashSet.Contains(item3))
                    {
                        continue;
                    }
                    hashSet.Add(item3);
                    CalcOperand area3 = new CalcOperand();
                    area3.o(new CellRange5(cell3.row, cell3.column, cell3.CellMatrix.Rows, cell3.CellMatrix.Columns));
                    area3.SubtractRange(new CellRange5(cell3.row, cell3.column, 1, 1));
                    bool flag3 = false;
                    if (!occupiedMap.aj(area3))
                    {
                        flag3 = true;
                        occupiedMap.ac(new CellRange5(cell3.row, cell3.column, cell3.CellMatrix.Rows, cell3.CellMatrix.Columns), item3);
                        resultMap.ac(new CellRange5(cell3.row, cell3.column, cell3.CellMatrix.Rows, cell3.CellMatrix.Columns), item3);
                    }
                    if (cell3.IsSingleCell != flag3)
                    {
                        cell3.IsSingleCell = flag3;
                        if (dirtyRegion == null)
                        {
                            dirtyRegion = new CalcOperand();
                        }
                        dirtyRegion.o(new CellRange5(cell3.row, cell3.column, cell3.CellMatrix.Rows, cell3.CellMatrix.Columns));
                    }
                }
                foreach (int item4 in item.Indexes)
                {
                    CellInfo3 cell4 = spillCells[item4];
                    if (cell4.CellMatrix == null || !cell4.IsCalculated || !cell4.IsSingleCell)
                    {
                        continue;
                    }
                    CalcOperand area4 = new CalcOperand();
                    area4.o(new CellRange5(cell4.row, cell4.column, cell4.CellMatrix.Rows, cell4.CellMatrix.Columns));
                    area4.SubtractRange(new CellRange5(cell4.row, cell4.column, 1, 1));
                    bool flag4 = false;
                    if (!resultMap.aj(area4))
                    {
                        flag4 = true;
                        resultMap.ac(new CellRange5(cell4.row, cell4.column, cell4.CellMatrix.Rows, cell4.CellMatrix.Columns), item4);
                    }
                    if (cell4.IsSingleCell != flag4)
                    {
                        cell4.IsSingleCell = flag4;
                        if (dirtyRegion == null)
                        {
                            dirtyRegion = new CalcOperand();
                        }
                        dirtyRegion.o(new CellRange5(cell4.row, cell4.column, cell4.CellMatrix.Rows, cell4.CellMatrix.Columns));
                    }
                }
            }
        }
        /// <summary>
        /// Candidate area of a cell: a span of 0 means "to the sheet limit", and the rectangle is
        /// clipped to the sheet. Example: row 1048570 with rowSpan 0 gives min(1048576, 1048576 -
        /// 1048570) = 6 rows. The cell's own position is removed from the area.
        /// </summary>
        private CalcOperand GetSpillArea(CellInfo3 cell)
        {
            int rows = ((cell.rowSpan == 0) ? MaxRows() : cell.rowSpan);
            int columns = ((cell.columnSpan == 0) ? MaxColumns() : cell.columnSpan);
            CellRange5 range = new CellRange5(cell.row, cell.column, System.Math.Min(rows, MaxRows() - cell.row), System.Math.Min(columns, MaxColumns() - cell.column));
            CalcOperand area = new CalcOperand();
            area.o(range);
            area.SubtractRange(new CellRange5(range.Row, range.Column, 1, 1));
            // The blocked tags inside the area are isolated, and the area is then cut back in
            // steps. Each entry whose first run starts before the current cut point num lowers num
            // and removes everything from (num, ivn) to the sheet limits, so the candidate stops
            // before blocked cells.
            RangeMap<int> blocked = blockedMap.au();
            blocked.ag(area.aa());
            if (!blocked.l)
            {
                int num = range.EndRow;
                foreach (RowSpan<int> item in blocked)
                {
                    if (item.e.RunCount > 0 && item.e[0].iuz < num)
                    {
                        num = item.e[0].iuz;
                        area.SubtractRange(new CellRange5(num, item.ivn, MaxRows(), MaxColumns()));
                    }
                }
            }
            return area;
        }
        private int MaxRows()
        {
            // 1048576 rows and 16384 columns are the standard Excel worksheet limits.
            return 1048576;
        }
        private int MaxColumns()
        {
            return 16384;
        }
        /// <summary>
        /// Dirties the matrix area of each previous cell that was uncalculated, placed in full, and
        /// is absent from the new list. Absence is judged by the HashSet equality of CellInfo3.
        /// </summary>
        private void MarkRemoved(List<CellInfo3> current, List<CellInfo3> previous)
        {
            if (previous == null || previous.Count == 0)
            {
                return;
            }
            HashSet<CellInfo3> hashSet = new HashSet<CellInfo3>();
            foreach (CellInfo3 item in current)
            {
                hashSet.Add(item);
            }
            foreach (CellInfo3 item2 in previous)
            {
                if (!item2.IsCalculated && item2.IsSingleCell && !hashSet.Contains(item2))
                {
                    if (dirtyRegion == null)
                    {
                        dirtyRegion = new CalcOperand();
                    }
                    dirtyRegion.o(new CellRange5(item2.row, item2.column, item2.CellMatrix.Rows, item2.CellMatrix.Columns));
                }
            }
        }
        /// <summary>
        /// Extends extraColumns from the current end up to occupiedMap.m, giving each new store the
        /// overlay spans of the first spillArea entry whose column bounds contain the store's
        /// index. An absent or empty occupiedMap leaves an empty list.
        /// </summary>
        private void EnsureColumns()
        {
            if (extraColumns == null)
            {
                extraColumns = new List<CellValueStore>();
            }
            if (occupiedMap == null || occupiedMap.l)
            {
                return;
            }
            int last = occupiedMap.m;
            int num = sheet.ColumnCount + extraColumns.Count;
            while (num < last)
            {
                CellValueStore item = new CellValueStore
                {
                    Sheet = sheet,
                    StoreIndex = num
                };
                extraColumns.Add(item);
                foreach (CellRun item2 in spillArea)
                {
                    if (num >= item2.ivk && num < item2.ivl)
                    {
                        foreach (IndexSpan span in item2.e)
                        {
                            item.AddOverlay(span.iux, span.c);
                        }
                        break;
                    }
                }
                num++;
            }
        }
        /// <summary>
        /// Walks every formula cell with a holder and writes its matrix into the column stores
        /// through ApplySpill.
        /// </summary>
        public void RefreshFormulaSpills()
        {
            // Does nothing unless the formula engine's dx flag is set.
            if (!sheet.FormulaEngine.dx)
            {
                return;
            }
            for (int i = 0; i < sheet.ColumnCount; i++)
            {
                CellValueStore store = sheet.Columns[i];
                if (store == null || store.FormulaCount == 0)
                {
                    continue;
                }
                SpanList runs = store.GetRuns(true, false);
                for (int j = 0; j < runs.Count; j++)
                {
                    SegmentInfo segment = runs[j];
                    if (segment.iml != ValueFlags.Formula)
                    {
                        continue;
                    }
                    for (int k = segment.c; k < segment.e; k++)
                    {
                        int index = segment.b + k - segment.c;
                        CellValueHolder holder = store.FormulaValues[index].holder;
                        if (holder != null)
                        {
                            ApplySpill(holder, k, i);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Spreads a holder's matrix into the sheet's column stores. A missing or 1x1 matrix is
        /// left alone. Example: a 3x2 matrix at (5, 2) copies into columns 2 and 3, then clears
        /// rows 6 and 7 in column 2 and rows 5 to 7 in column 3. Columns for which GetColumn
        /// returns null are skipped.
        /// </summary>
        private void ApplySpill(CellValueHolder holder, int row, int column)
        {
            CellGrid3 matrix = holder.Matrix;
            if (matrix == null || (matrix.Rows <= 1 && matrix.Columns <= 1))
            {
                return;
            }
            int rows = matrix.Rows;
            int columns = matrix.Columns;
            for (int i = 0; i < columns; i++)
            {
                CellValueStore store = sheet.GetColumn(column + i, false);
                if (store != null)
                {
                    // The last argument is 1 only for the first column, the one holding the
                    // formula cell itself.
                    store.CopyToGrid(matrix, row, rows, i, (i == 0) ? 1 : 0);
                }
            }
            if (rows > 1)
            {
                CellValueStore store2 = sheet.GetColumn(column, false);
                if (store2 != null)
                {
                    store2.ClearRange(row + 1, rows - 1);
                }
            }
            if (columns <= 1)
            {
                return;
            }
            for (int j = 1; j < columns; j++)
            {
                CellValueStore store3 = sheet.GetColumn(column + j, false);
                if (store3 != null)
                {
                    store3.ClearRange(row, rows);
                }
            }
        }
        /// <summary>
        /// Marks every tracked cell anchored inside region as calculated. It does not call Refresh,
        /// so it acts on the maps from the last rebuild.
        /// </summary>
        public void InvalidateRegion(CalcOperand region)
        {
            if (cellIndex != null && cellIndex.aj(region))
            {
                RangeMap<int> map = cellIndex.au();
                map.ag(region);
                foreach (int item in map.e())
                {
                    MarkCalculated(item);
                }
            }
        }
        /// <summary>
        /// Stores a freshly computed matrix for the formula at (row, column). For an untracked cell
        /// it stores the array directly, setting IsSingleCellValue only for a 1x1 result. For a
        /// tracked cell it releases the old claims, writes the value and reclaims either the full
        /// matrix or only the cell's own position.
        /// </summary>
        public void SetCellValue(int row, int column, int storeIndex, CellValue3 value, CellGrid3 values)
        {
            // occupiedMap.m is captured before Refresh and the changes below, so the extra columns
            // are extended only if it moved.
            int num = 0;
            if (occupiedMap != null)
            {
                num = occupiedMap.m;
            }
            Refresh();
            int num2 = cellIndex.c(row, column);
            if (num2 < 0)
            {
                value.SetArray(values);
                if (values.Rows > 1 || values.Columns > 1)
                {
                    value.holder.IsSingleCellValue = false;
                }
                else
                {
                    value.holder.IsSingleCellValue = true;
                }
                Sheet.SetStyle(column, storeIndex, value);
                return;
            }
            CellInfo3 cell = spillCells[num2];
            // CalcValue is a struct, so each change is written back into values.
            for (int i = 0; i < values.GetLength(0); i++)
            {
                for (int j = 0; j < values.GetLength(1); j++)
                {
                    CalcValue item = values[i, j];
                    if (item.Kind == CellValueType2.Empty)
                    {
                        item.Number = 0.0;
                        values[i, j] = item;
                    }
                    // User-defined values without an index are registered with AddValue on the
                    // book's da, and the index it returns is stored as UserIndex.
                    if (item.RawKind == CellValueType2.UserDefined && item.UserIndex < 0)
                    {
                        int num3 = sheet.Book.da.AddValue(item.ObjectValue, 1);
                        item.UserIndex = num3;
                        values[i, j] = item;
                    }
                }
            }
            // The cell's previous claim (its full matrix if placed, else its own position) is
            // released before being reclaimed below.
            if (cell.IsSingleCell && cell.CellMatrix != null)
            {
                occupiedMap.ak(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
                resultMap.ak(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
            }
            else
            {
                occupiedMap.ak(new CellRange5(cell.row, cell.column, 1, 1));
                resultMap.ak(new CellRange5(cell.row, cell.column, 1, 1));
            }
            value.SetArray(values);
            sheet.Columns[column].FormulaValues[storeIndex] = value;
            if (cell.OutlineLevel < 0)
            {
                // A matrix running past row 1048576 or column 16384, or one that occupiedMap.ai
                // reports for the rectangle, holds the cell to its own position.
                if (cell.RowEnd > MaxRows() || cell.ColumnEnd > MaxColumns() || occupiedMap.ai(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns)))
                {
                    cell.IsSingleCell = false;
                    occupiedMap.ac(new CellRange5(cell.row, cell.column, 1, 1), num2);
                    resultMap.ac(new CellRange5(cell.row, cell.column, 1, 1), num2);
                }
                else
                {
                    cell.IsSingleCell = true;
                    occupiedMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), num2);
                    resultMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), num2);
                }
            }
            else
            {
                // Calculated, placed members of the group with a matrix larger than 1x1 are shrunk
                // to their own position in resultMap first, so the newly computed cell is tested
                // before them.
                IndexedRange group = groups[cell.OutlineLevel];
                List<int> list = new List<int>();
                foreach (int item in group.Indexes)
                {
                    CellInfo3 member = spillCells[item];
                    if (member.IsSingleCell && member.IsCalculated && (member.CellMatrix.Rows > 1 || member.CellMatrix.Columns > 1))
                    {
                        list.Add(item);
                        resultMap.ak(new CellRange5(member.row, member.column, member.CellMatrix.Rows, member.CellMatrix.Columns));
                        resultMap.ac(new CellRange5(member.row, member.column, 1, 1), item);
                    }
                }
                if (cell.RowEnd > MaxRows() || cell.ColumnEnd > MaxColumns() || occupiedMap.ai(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns)))
                {
                    cell.IsSingleCell = false;
                    occupiedMap.ac(new CellRange5(cell.row, cell.column, 1, 1), num2);
                    resultMap.ac(new CellRange5(cell.row, cell.column, 1, 1), num2);
                }
                else
                {
                    cell.IsSingleCell = true;
                    occupiedMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), num2);
                    resultMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), num2);
                }
                // The shrunk members are then retried in resultMap; a member whose area (excluding
                // its own position) is already taken is marked not placed.
                foreach (int item2 in list)
                {
                    CellInfo3 member2 = spillCells[item2];
                    CalcOperand area = new CalcOperand();
                    area.o(new CellRange5(member2.row, member2.column, member2.CellMatrix.Rows, member2.CellMatrix.Columns));
                    area.SubtractRange(new CellRange5(member2.row, member2.column, 1, 1));
                    if (resultMap.aj(area))
                    {
                        member2.IsSingleCell = false;
                        continue;
                    }
                    resultMap.ac(new CellRange5(member2.row, member2.column, member2.CellMatrix.Rows, member2.CellMatrix.Columns), item2);
                }
            }
            if (occupiedMap.m != num)
            {
                EnsureColumns();
            }
            cachedExtent = null;
        }
        /// <summary>
        /// Marks a cell as calculated and moves its claims. For an ungrouped cell, am is applied to
        /// occupiedMap over its candidate area.
        /// </summary>
        private void MarkCalculated(int index)
        {
            CellInfo3 cell = spillCells[index];
            cell.IsCalculated = true;
            if (cell.OutlineLevel < 0)
            {
                occupiedMap.am(cell.Style.aa());
                ResetColumnCache();
                return;
            }
            IndexedRange group = groups[cell.OutlineLevel];
            // A grouped cell that was placed with a matrix larger than 1x1 shrinks to its own
            // position in both maps. Uncalculated, unplaced members of its group whose areas are
            // now free claim them and become placed.
            if (cell.IsSingleCell && cell.CellMatrix != null && (cell.CellMatrix.Rows > 1 || cell.CellMatrix.Columns > 1) && cell.OutlineLevel >= 0)
            {
                occupiedMap.ak(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
                resultMap.ak(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns));
                occupiedMap.ac(new CellRange5(cell.row, cell.column, 1, 1), index);
                resultMap.ac(new CellRange5(cell.row, cell.column, 1, 1), index);
                bool flag = false;
                foreach (int item in group.Indexes)
                {
                    if (!spillCells[item].IsCalculated && !spillCells[item].IsSingleCell && spillCells[item].CellMatrix != null)
                    {
                        CalcOperand area = new CalcOperand();
                        area.o(new CellRange5(spillCells[item].row, spillCells[item].column, spillCells[item].CellMatrix.Rows, spillCells[item].CellMatrix.Columns));
                        area.SubtractRange(new CellRange5(spillCells[item].row, spillCells[item].column, 1, 1));
                        if (!occupiedMap.aj(area))
                        {
                            occupiedMap.ac(new CellRange5(spillCells[item].row, spillCells[item].column, spillCells[item].CellMatrix.Rows, spillCells[item].CellMatrix.Columns), item);
                            resultMap.ac(new CellRange5(spillCells[item].row, spillCells[item].column, spillCells[item].CellMatrix.Rows, spillCells[item].CellMatrix.Columns), item);
                            spillCells[item].IsSingleCell = true;
                            flag = true;
                        }
                    }
                }
                // If any member took space, this cell stays held to its own position; otherwise it
                // reclaims its full area in resultMap only.
                if (flag)
                {
                    cell.IsSingleCell = false;
                }
                else
                {
                    resultMap.ac(new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns), index);
                }
            }
            ResetColumnCache();
        }
        /// <summary>
        /// Area reported for a cell. With the engine's eo flag set, the area is the cell's own
        /// position when it has no matrix or ep is set. Otherwise it is the full matrix, unless
        /// occupiedMap.aj reports the matrix minus the cell's position, in which case it is again
        /// the cell's own position.
        /// </summary>
        private CalcOperand GetAffectedRange(CellInfo3 cell)
        {
            CalcOperand result = new CalcOperand();
            if (sheet.FormulaEngine.eo)
            {
                if (cell.CellMatrix == null || sheet.FormulaEngine.ep)
                {
                    result.o(new CellRange5(cell.row, cell.column, 1, 1));
                }
                else
                {
                    CellRange5 range = new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns);
                    CalcOperand area = new CalcOperand();
                    area.o(range);
                    area.SubtractRange(new CellRange5(cell.row, cell.column, 1, 1));
                    if (occupiedMap.aj(area))
                    {
                        result.o(new CellRange5(cell.row, cell.column, 1, 1));
                    }
                    else
                    {
                        result.o(range);
                    }
                }
            }
            else if (cell.Style != null)
            {
                result = cell.Style.aa();
                if (occupiedMap.aj(result))
                {
                    RangeMap<int> map = occupiedMap.au();
                    map.ag(result.aa());
                    int num = result.k.EndRow;
                    foreach (RowSpan<int> item in map)
                    {
                        if (item.e.RunCount > 0 && item.e[0].iuz < num)
                        {
                            num = item.e[0].iuz;
                            result.SubtractRange(new CellRange5(num, item.ivn, MaxRows(), MaxColumns()));
                        }
                    }
                }
                result.o(new CellRange5(cell.row, cell.column, 1, 1));
            }
            else
            {
                result.o(new CellRange5(cell.row, cell.column, 1, 1));
            }
            return result;
        }
        /// <summary>
        /// Returns null when the engine's dv flag is off or when nothing is found. Entries first
        /// lists each tracked cell, in spillCells order, as its full matrix when placed or its own
        /// position otherwise. Counts starts as cellIndex's values, so for those entries the stored
        /// index matches the Entries index.
        /// </summary>
        public QueryResult GetSpillSnapshot()
        {
            if (!sheet.FormulaEngine.dv)
            {
                return null;
            }
            Refresh();
            QueryResult result = new QueryResult();
            result.Entries = new List<CellRange5>();
            result.Counts = new RangeMap<int>();
            if (spillCells != null && spillCells.Count > 0)
            {
                for (int i = 0; i < spillCells.Count; i++)
                {
                    CellInfo3 cell = spillCells[i];
                    if (cell.IsCalculated)
                    {
                        // Calculated cells are brought up to date before IsSingleCell is read,
                        // since computing them can change it.
                        EnsureCalculated(cell);
                    }
                    CellRange5 item = new CellRange5(cell.row, cell.column, 1, 1);
                    if (cell.IsSingleCell)
                    {
                        item = new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns);
                    }
                    result.Entries.Add(item);
                }
                result.Counts = cellIndex.au();
            }
            // IsFullRow formula cells with no Owner are then appended as 1x1 entries, with Counts
            // mapping each one to its position in Entries.
            for (int j = 0; j < Sheet.ColumnCount; j++)
            {
                CellValueStore store = Sheet.Columns[j];
                if (store == null || store.FormulaCount == 0)
                {
                    continue;
                }
                SpanList runs = store.GetRuns(true, true);
                for (int k = 0; k < runs.Count; k++)
                {
                    SegmentInfo segment = runs[k];
                    if (segment.iml != ValueFlags.Formula)
                    {
                        continue;
                    }
                    for (int l = segment.c; l < segment.e; l++)
                    {
                        int index = segment.b + l - segment.c;
                        CellValue3 value = store.FormulaValues[index];
                        int referenceId = value.ReferenceId;
                        if (Sheet.FormulaEngine.gm(referenceId).IsFullRow && value.Owner == null)
                        {
                            CellRange5 item2 = new CellRange5(l, j, 1, 1);
                            result.Entries.Add(item2);
                            result.Counts.ac(item2, result.Entries.Count - 1);
                        }
                    }
                }
            }
            if (result.Entries.Count > 0)
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// Collects, for tracked cells whose position region.t accepts, the full matrix of
        /// uncalculated placed cells and only the cell's own position for the rest. Calculated
        /// cells are brought up to date first but still contribute just their own position. Returns
        /// null when the engine's dv flag is off.
        /// </summary>
        public CalcOperand GetSpillCellsWithin(CalcOperand region)
        {
            if (!sheet.FormulaEngine.dv)
            {
                return null;
            }
            Refresh();
            CalcOperand result = new CalcOperand();
            if (spillCells != null && spillCells.Count > 0)
            {
                for (int i = 0; i < spillCells.Count; i++)
                {
                    CellInfo3 cell = spillCells[i];
                    if (region.t(cell.row, cell.column))
                    {
                        if (cell.IsCalculated)
                        {
                            EnsureCalculated(cell);
                        }
                        CellRange5 range = new CellRange5(cell.row, cell.column, 1, 1);
                        if (!cell.IsCalculated && cell.IsSingleCell)
                        {
                            range = new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns);
                        }
                        result.o(range);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns Empty when (row, column) is not a tracked cell, the single cell when its matrix
        /// is not placed, and otherwise the matrix rectangle at that position.
        /// </summary>
        public CellRange5 GetSpillBounds(int row, int column)
        {
            Refresh();
            if (cellIndex == null)
            {
                return CellRange5.Empty;
            }
            int num = cellIndex.c(row, column);
            if (num < 0)
            {
                return CellRange5.Empty;
            }
            CellInfo3 cell = spillCells[num];
            if (cell.IsCalculated)
            {
                EnsureCalculated(cell);
            }
            if (!cell.IsSingleCell)
            {
                return new CellRange5(row, column, 1, 1);
            }
            return new CellRange5(row, column, cell.CellMatrix.Rows, cell.CellMatrix.Columns);
        }
        /// <summary>
        /// Combines the affected ranges of tracked cells inside region. Unless keepPending is set,
        /// uncalculated cells are marked calculated first, which can move claims before
        /// GetAffectedRange reads them.
        /// </summary>
        public CalcOperand GetSpillRegions(CalcOperand region, bool keepPending)
        {
            Refresh();
            CalcOperand result = new CalcOperand();
            if (cellIndex != null && cellIndex.aj(region))
            {
                RangeMap<int> map = cellIndex.au();
                map.ag(region);
                foreach (int item in map.e())
                {
                    CellInfo3 cell = spillCells[item];
                    if (!cell.IsCalculated && !keepPending)
                    {
                        MarkCalculated(item);
                    }
                    result.n(GetAffectedRange(cell));
                }
            }
            return result;
        }
        public int GetVisibleRowCount()
        {
            return GetExtent().EndRow;
        }
        /// <summary>
        /// The result is cached only when the engine's ec flag is off, because in that case
        /// ComputeExtent also computes cells outside the baseline before measuring.
        /// </summary>
        public CellRange5 GetExtent()
        {
            Refresh();
            if (cachedExtent.HasValue)
            {
                return cachedExtent.Value;
            }
            bool deferred = sheet.FormulaEngine.ec;
            CellRange5 extent = ComputeExtent(deferred);
            if (!deferred)
            {
                cachedExtent = extent;
            }
            return extent;
        }
        /// <summary>
        /// Starts from the k rectangle of formulaRanges and returns it when every candidate area
        /// lies inside the block from the origin to that rectangle's end.
        /// </summary>
        private CellRange5 ComputeExtent(bool deferred)
        {
            CellRange5 result = formulaRanges.k;
            if (spillArea == null || spillArea.j)
            {
                return result;
            }
            CalcOperand outside = spillArea.aa();
            outside.SubtractRange(new CellRange5(0, 0, result.EndRow, result.EndColumn));
            if (outside.j)
            {
                return result;
            }
            // Otherwise, unless deferred, every cell in the rest of the sheet is computed first so
            // that the maps hold settled claims.
            if (!deferred)
            {
                CalcOperand region = new CalcOperand();
                region.o(new CellRange5(0, 0, 1048576, 16384));
                region.SubtractRange(new CellRange5(0, 0, result.EndRow, result.EndColumn));
                RecalculateRegion(region);
            }
            if (occupiedMap == null || occupiedMap.l)
            {
                return result;
            }
            // The result is the k rectangle of occupied, blocked and formula areas combined.
            CalcOperand used = occupiedMap.av();
            used.v(blockedMap.av());
            used.n(formulaRanges.aa());
            return used.k;
        }
        /// <summary>
        /// Measures the same combined area as ComputeExtent, passed through q with range; when the
        /// engine's ec flag is off, cells touching range are computed first.
        /// </summary>
        public CellRange5 ClipToExtent(CellRange5 range)
        {
            Refresh();
            if (!sheet.FormulaEngine.ec)
            {
                AddRegion(range);
            }
            CalcOperand used = occupiedMap.av();
            used.v(blockedMap.av());
            used.n(formulaRanges.aa());
            used.q(range);
            return used.k;
        }
        /// <summary>
        /// No Refresh here: the answer reflects the last rebuild, and it is false before any
        /// rebuild.
        /// </summary>
        public bool IsSpillCell(int row, int column)
        {
            if (cellIndex == null)
            {
                return false;
            }
            return cellIndex.c(row, column) >= 0;
        }
        /// <summary>
        /// resultMap entries combined with the blocked tags; null before the first rebuild.
        /// </summary>
        public CalcOperand GetOccupiedRegion()
        {
            Refresh();
            if (resultMap == null)
            {
                return null;
            }
            CalcOperand result = resultMap.av();
            result.v(blockedMap.av());
            return result;
        }
        /// <summary>
        /// Returns the reference Address of the cell that claims (row, column) in resultMap; free
        /// cells (-1) and blocked cells (-2) give an empty string.
        /// </summary>
        public string GetSpillErrorText(int row, int column)
        {
            Refresh();
            if (resultMap == null)
            {
                return string.Empty;
            }
            int num = resultMap.c(row, column);
            if (num >= 0)
            {
                CellInfo3 cell = spillCells[num];
                return sheet.FormulaEngine.gm(cell.index).Address;
            }
            return string.Empty;
        }
        public CalcValue GetCell(int row, int column, bool ensureCalculated = true)
        {
            if (ensureCalculated)
            {
                // With ensureCalculated, fi(true) is called on the book's cz before anything else.
                sheet.Book.cz.fi(true);
            }
            Refresh();
            if (cellIndex == null || cellIndex.l)
            {
                return default(CalcValue);
            }
            // Cells touching the position are computed first so that resultMap holds settled
            // claims. Example: a 4x2 matrix placed at (2, 3) makes GetCell(4, 4) return
            // CellMatrix[2, 1].
            AddRegion(new CellRange5(row, column, 1, 1));
            int num = resultMap.c(row, column);
            if (num >= 0)
            {
                CellInfo3 cell = spillCells[num];
                return GetSpillValue(num, row - cell.row, column - cell.column);
            }
            return default(CalcValue);
        }
        public (int i, CalcValue[] values)[] GetCellValues(int row, int column, int count)
        {
            // A single row goes through GetCell and gives null when the value's Kind is Empty.
            if (count == 1)
            {
                CalcValue value = GetCell(row, column);
                if (value.Kind == CellValueType2.Empty)
                {
                    return null;
                }
                return new (int, CalcValue[])[1] { (row, new CalcValue[1] { value }) };
            }
            Refresh();
            AddRegion(new CellRange5(row, column, count, 1));
            // resultMap is narrowed to a one-column strip, so only its first row entry map[0] is
            // read. Example: a 5x1 matrix at (10, 2) with a call for (12, 2, 10) gives one run
            // starting at row 12 with 3 values, taken from matrix rows 2 to 4.
            RangeMap<int> map = resultMap.au();
            map.ah(new CellRange5(row, column, count, 1));
            if (map.l)
            {
                return null;
            }
            List<(int, CalcValue[])> list = new List<(int, CalcValue[])>();
            foreach (RangeEntry<int> entry in map[0].e)
            {
                if (entry.ivb >= 0)
                {
                    CellInfo3 cell = spillCells[entry.ivb];
                    CalcValue[] array = new CalcValue[entry.d];
                    for (int i = 0; i < entry.d; i++)
                    {
                        array[i] = cell.CellMatrix[entry.iuz + i - cell.row, column - cell.column];
                    }
                    list.Add((entry.iuz, array));
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// Only cells already marked calculated are examined. A value in Calculating state with ef
        /// off is marked Interative when ee is set, or Circle when en is set, and saved. Circle or
        /// Interative then calls iy, and Dirty calls go on the position.
        /// </summary>
        private bool EnsureCalculated(CellInfo3 cell)
        {
            if (cell.IsCalculated)
            {
                StackPosition position = sheet.GetCell(cell.row, cell.column);
                CellValue3 value = position.Source.GetStyle(position.Column, position.Offset);
                if (value.State == CalcState.Calculating && !Sheet.FormulaEngine.ef)
                {
                    if (Sheet.FormulaEngine.ee)
                    {
                        value.State = CalcState.Interative;
                        position.Source.SetStyle(position.Column, position.Offset, value);
                    }
                    else if (Sheet.FormulaEngine.en)
                    {
                        value.State = CalcState.Circle;
                        position.Source.SetStyle(position.Column, position.Offset, value);
                    }
                }
                if (value.State == CalcState.Circle || value.State == CalcState.Interative)
                {
                    sheet.FormulaEngine.iy();
                }
                else if (value.State == CalcState.Dirty)
                {
                    sheet.FormulaEngine.go(position);
                    // The return is true only after the Dirty path ran and left the cell not
                    // marked calculated.
                    return !cell.IsCalculated;
                }
            }
            return false;
        }
        /// <summary>
        /// A placed cell returns the matrix value at the offset. A held cell shows a Spill error at
        /// its own position and a default value elsewhere.
        /// </summary>
        private CalcValue GetSpillValue(int index, int rowOffset, int columnOffset)
        {
            CellInfo3 cell = spillCells[index];
            if (cell.IsSingleCell)
            {
                return cell.CellMatrix[rowOffset, columnOffset];
            }
            CalcValue result = default(CalcValue);
            if (rowOffset == 0 && columnOffset == 0)
            {
                result.Error = CalcError.Spill;
            }
            return result;
        }
        /// <summary>
        /// Reads occupiedMap, so a claim by a cell not yet calculated is also reported; otherwise
        /// Empty.
        /// </summary>
        public CellRange5 GetSpillExtent(int row, int column)
        {
            Refresh();
            if (spillArea == null)
            {
                return CellRange5.Empty;
            }
            AddRegion(new CellRange5(row, column, 1, 1));
            int num = occupiedMap.c(row, column);
            if (num >= 0)
            {
                CellInfo3 cell = spillCells[num];
                return new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns);
            }
            return CellRange5.Empty;
        }
        /// <summary>
        /// ranges is enumerated twice, once to compute cells and once to test occupiedMap, so it
        /// must give the same items both times.
        /// </summary>
        public bool IntersectsAny(IEnumerable<CellRange5> ranges)
        {
            Refresh();
            if (spillArea == null)
            {
                return false;
            }
            AddRegions(ranges);
            return occupiedMap.g(ranges).Any((int x) => x >= 0);
        }
        internal void AddRegions(IEnumerable<CellRange5> ranges)
        {
            CalcOperand region = new CalcOperand();
            foreach (CellRange5 item in ranges)
            {
                region.o(item);
            }
            RecalculateRegion(region);
        }
        internal void AddRegion(CellRange5 range)
        {
            CalcOperand region = new CalcOperand();
            region.o(range);
            RecalculateRegion(region);
        }
        /// <summary>
        /// Lazily yields the spillCells indexes of calculated cells found through groupMap within
        /// region. A non-negative entry is a single cell; a negative entry expands to the members
        /// of groups[-item - 1].
        /// </summary>
        private IEnumerable<int> GetAffectedCells(CalcOperand region)
        {
            if (groupMap != null && groupMap.aj(region))
            {
                foreach (int item in groupMap.h(region))
                {
                    if (item >= 0)
                    {
                        CellInfo3 cell = spillCells[item];
                        if (!cell.IsCalculated)
                        {
                            continue;
                        }
                        // With the engine's eo flag, a cell is yielded only when region.r accepts
                        // its matrix area (or its own position when ep is set or it has no
                        // matrix); without eo, every calculated ungrouped cell found is yielded.
                        if (Sheet.FormulaEngine.eo)
                        {
                            CellRange5 range = new CellRange5(cell.row, cell.column, 1, 1);
                            if (cell.CellMatrix != null && !sheet.FormulaEngine.ep)
                            {
                                range = new CellRange5(cell.row, cell.column, cell.CellMatrix.Rows, cell.CellMatrix.Columns);
                            }
                            if (region.r(range))
                            {
                                yield return item;
                            }
                        }
                        else
                        {
                            yield return item;
                        }
                        continue;
                    }
                    foreach (int item2 in groups[-item - 1].Indexes)
                    {
                        CellInfo3 member = spillCells[item2];
                        if (!member.IsCalculated)
                        {
                            continue;
                        }
                        // For group members with eo, the matrix area is used whenever one exists;
                        // without eo, a member is yielded only when its Style passes s for region.
                        if (Sheet.FormulaEngine.eo)
                        {
                            CellRange5 range2 = new CellRange5(member.row, member.column, 1, 1);
                            if (member.CellMatrix != null)
                            {
                                range2 = new CellRange5(member.row, member.column, member.CellMatrix.Rows, member.CellMatrix.Columns);
                            }
                            if (region.r(range2))
                            {
                                yield return item2;
                            }
                        }
                        else if (member.Style.s(region))
                        {
                            yield return item2;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refresh runs first so that GetAffectedCells reads indexes that match the current
        /// spillCells.
        /// </summary>
        internal void RecalculateRegion(CalcOperand region)
        {
            Refresh();
            foreach (int item in GetAffectedCells(region))
            {
                EnsureCalculated(spillCells[item]);
            }
        }
        /// <summary>
        /// When a candidate area runs past the sheet's columns, all rows in every column from
        /// ColumnCount to the last sheet column are computed.
        /// </summary>
        internal void EnsureFullRowSpan()
        {
            Refresh();
            if (HasOverflow)
            {
                AddRegion(new CellRange5(0, sheet.ColumnCount, 1048576, 16384 - sheet.ColumnCount));
            }
        }
    }
}
