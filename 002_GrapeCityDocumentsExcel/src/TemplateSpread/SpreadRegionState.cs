/*
 * Tracks a RangeMap<int> of per-cell values taken from a worksheet for one TemplateRegion,
 * reshapes it while the template is expanded, and writes it back with ApplyToSheet. Initialize or
 * SetRegion loads styleMap and also fills originalStyleMap, which CopyRange reads while it writes
 * into styleMap, so one of them must run before CopyRanges. With Context.SkipDefaults,
 * BuildCellMap combines three layers of the sheet into a CellFormatList of CellKey triples.
 * styleMap then holds positions in that list, and ApplyToSheet splits each triple back into its
 * three layers.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.Template;

namespace GrapeCity.Documents.Excel.TemplateSpread
{
    internal class SpreadRegionState
    {
        private AnchorCollection<int> rowAnchors;
        private AnchorCollection<int> columnAnchors;
        private RangeMap<int> styleMap;
        /// <summary>
        /// originalStyleMap is set at the end of Initialize and in SetRegion, replaced by Reset,
        /// and read only by CopyRange.
        /// </summary>
        private RangeMap<int> originalStyleMap;

        private TemplateRegion context;

        public TemplateRegion Context
        {
            get
            {
                return this.context;
            }
            private set
            {
                this.context = value;
            }
        }

        /// <summary>
        /// Returns the live styleMap rather than a copy, so changes made through it reach later
        /// ApplyToSheet calls.
        /// </summary>
        public RangeMap<int> Region
        {
            get
            {
                return this.styleMap;
            }
        }

        /// <summary>
        /// Filled by Initialize only when SkipDefaults is set. Under SkipDefaults, ApplyToSheet
        /// builds it from Context.SourceSheet if it is still null.
        /// </summary>
        public CellFormatList<CellKey> cellMap;

        public SpreadRegionState(TemplateRegion context)
        {
            this.styleMap = new RangeMap<int>(0, false);
            this.Context = context;
        }

        /// <summary>
        /// styleMap can be null after SetRegion(null), and in that case this returns 0.
        /// </summary>
        public int GetRegionValue(int row, int column)
        {
            if (this.styleMap != null)
            {
                return this.styleMap.c(row, column);
            }

            return 0;
        }

        public void SetRegionValue(int row, int column, int value)
        {
            this.styleMap.aa(row, column, value);
        }

        /// <summary>
        /// Steps run in this order. First, range is widened by the sheet's current selection if one
        /// exists. Next, the source map is chosen and given ah with a CellRange5 from (0, 0) sized
        /// range.EndRow by range.EndColumn, then am with ranges. Last, originalStyleMap is taken
        /// from the result.
        /// </summary>
        public void Initialize(Worksheet2 sheet, CellRange5 range, CalcOperand ranges)
        {
            CalcOperand selection;
            selection = sheet.Charts.GetCurrentRange();
            if (selection != null)
            {
                range.ExpandTo(selection.k);
            }

            // With SkipDefaults the map comes from the Positions of the cell map that BuildCellMap
            // builds, so its values index cellMap.Values. Otherwise the map comes straight from
            // sheet.Charts.
            if (this.Context.SkipDefaults)
            {
                this.cellMap = BuildCellMap(sheet); //获得源数据;
                this.styleMap = this.cellMap.Positions.au();
            }
            else
            {
                this.styleMap = sheet.Charts.ahe();
            }

            if (this.styleMap != null)
            {
                this.styleMap.ah(new CellRange5(0, 0, range.EndRow, range.EndColumn));
                this.styleMap.am(ranges);
            }
            else
            {
                this.styleMap = new RangeMap<int>(0, false);
            }

            // Taken last, so the copy reflects styleMap after the steps above, including the fresh
            // map used when the source was null.
            this.originalStyleMap = this.styleMap.au();
        }

        /// <summary>
        /// 获得多个区域合并后的结果
        /// </summary>
        public static CellFormatList<CellKey> BuildCellMap(Worksheet2 sheet)
        {
            CellRange5 fullRange;
            RangeGroups<int> groups;
            RangeMap<int> map;
            CellFormatList<CellKey> result;
            // The full 1048576-row by 16384-column grid. Each layer map first gets this range with
            // the layer's fill value through ac: 0 for the Charts layer, -1 for CellTypes and
            // CellStyles. ApplyToSheet uses the same values when it writes those layers back.
            fullRange = new CellRange5(0, 0, 1048576, 16384);
            groups = new RangeGroups<int>();
            map = new RangeMap<int>();
            map.ac(fullRange, 0);
            RangeMap<int> styles = sheet.Charts.ahe();
            if (styles != null && !styles.l)
            {
                styles.ah(fullRange);
                map.z(styles);
            }

            // The layers go to groups.e in the order Charts, CellTypes, CellStyles. ApplyToSheet
            // writes RowIndex, ColumnIndex and SheetIndex back in that same order, so the two must
            // be kept in step.
            groups.e(map);
            map = new RangeMap<int>(-1, false);
            map.ac(fullRange, -1);
            if (!sheet.CellTypes.e.Model.l)
            {
                RangeMap<int> cellTypes = sheet.CellTypes.e.Model.au();
                cellTypes.ah(fullRange);
                map.z(cellTypes);
            }

            groups.e(map);
            map = new RangeMap<int>(-1, false);
            map.ac(fullRange, -1);
            if (!sheet.CellStyles.e.Model.l)
            {
                RangeMap<int> cellStyles = sheet.CellStyles.e.Model.au();
                cellStyles.ah(fullRange);
                map.z(cellStyles);
            }

            groups.e(map);
            result = new CellFormatList<CellKey>();
            // Each pair from groups.c() becomes one CellKey whose fields are the three layer
            // values, stored against the ranges in item.Value.
            foreach (KeyValuePair<RangeKey<int>, CalcOperand> item in groups.c())
            {
                CellKey key = new CellKey();
                key.RowIndex = item.Key.Values[0];
                key.ColumnIndex = item.Key.Values[1];
                key.SheetIndex = item.Key.Values[2];
                result.SetValue(item.Value, key);
            }

            return result;
        }

        /// <summary>
        /// Does nothing when styleMap is null. With SkipDefaults, every entry of styleMap.ay()
        /// gives an index into cellMap.Values and a CalcOperand. The Charts layer is always
        /// written. CellTypes and CellStyles are written only when the source sheet's model passes
        /// the same l test that BuildCellMap applies before reading that layer.
        /// </summary>
        public void ApplyToSheet(Worksheet2 sheet)
        {
            if (this.styleMap != null)
            {
                if (this.Context.SkipDefaults)
                {
                    if (this.cellMap == null)
                    {
                        this.cellMap = BuildCellMap(this.Context.SourceSheet);
                    }

                    CellFormatList<CellKey> keys = this.cellMap;
                    RangeMap<int> map = new RangeMap<int>(0, false);
                    foreach (KeyValuePair<int, CalcOperand> item in this.styleMap.ay())
                    {
                        // Example: an entry with key 7, where cellMap.Values[7] holds RowIndex 3,
                        // ColumnIndex -1 and SheetIndex 5, sends 3 to the Charts map, -1 to
                        // CellTypes and 5 to CellStyles, each over the same CalcOperand.
                        int num = keys.Values[item.Key].RowIndex;
                        map.ad(item.Value, num);
                    }

                    (sheet.Charts as SheetModel).aa(map);
                    if (!this.Context.SourceSheet.CellTypes.e.Model.l)
                    {
                        map = new RangeMap<int>(-1, true);
                        foreach (KeyValuePair<int, CalcOperand> item2 in this.styleMap.ay())
                        {
                            int num2 = keys.Values[item2.Key].ColumnIndex;
                            map.ad(item2.Value, num2);
                        }

                        sheet.CellTypes.e.Model.z(map);
                    }

                    if (!this.Context.SourceSheet.CellStyles.e.Model.l)
                    {
                        map = new RangeMap<int>(-1, true);
                        foreach (KeyValuePair<int, CalcOperand> item3 in this.styleMap.ay())
                        {
                            int num3 = keys.Values[item3.Key].SheetIndex;
                            map.ad(item3.Value, num3);
                        }

                        sheet.CellStyles.e.Model.z(map);
                    }
                }
                else
                {
                    (sheet.Charts as SheetModel).aa(this.styleMap.au());
                }
            }
        }

        /// <summary>
        /// Copies the anchors with Copy and both maps with au into a state bound to the given
        /// context. cellMap is not carried over, so ApplyToSheet on the clone rebuilds it from the
        /// source sheet.
        /// </summary>
        public SpreadRegionState Clone(TemplateRegion context)
        {
            SpreadRegionState state = new SpreadRegionState(context);
            if (this.rowAnchors != null)
            {
                state.rowAnchors = this.rowAnchors.Copy();
            }

            if (this.columnAnchors != null)
            {
                state.columnAnchors = this.columnAnchors.Copy();
            }

            if (this.styleMap != null)
            {
                state.styleMap = this.styleMap.au();
            }

            if (this.originalStyleMap != null)
            {
                state.originalStyleMap = this.originalStyleMap.au();
            }

            return state;
        }

        /// <summary>
        /// Returns early when other is null, when its map is null, or when that map has l set. When
        /// this state has no map, it takes other's map through au; otherwise it folds other's map
        /// in with z.
        /// </summary>
        public void MergeFrom(SpreadRegionState other)
        {
            if (other == null || other.styleMap == null || other.styleMap.l)
            {
                return;
            }

            if (this.styleMap == null)
            {
                this.styleMap = other.styleMap.au();
                return;
            }

            this.styleMap.z(other.styleMap);
        }

        /// <summary>
        /// Returns null instead of an empty state, both when this map is null or has l set and when
        /// the filtered copy has l set, so callers must check for null. The new state shares
        /// Context and gets originalStyleMap from SetRegion.
        /// </summary>
        public SpreadRegionState FilterByRanges(CalcOperand ranges)
        {
            if (this.styleMap == null || this.styleMap.l)
            {
                return null;
            }

            RangeMap<int> map = this.styleMap.au();
            map.ag(ranges);
            if (map.l)
            {
                return null;
            }

            SpreadRegionState state = new SpreadRegionState(this.Context);
            state.SetRegion(map);
            return state;
        }

        /// <summary>
        /// destination must not be null, because its styleMap is read on both paths. When this
        /// state has no map, v(target) runs on destination's map instead of x.
        /// </summary>
        public void ReplaceRange(CellRange5 source, CellRange5 target, SpreadRegionState destination)
        {
            if (this.styleMap != null)
            {
                this.styleMap.x(source, target, destination.styleMap);
                return;
            }

            if (destination.styleMap != null)
            {
                destination.styleMap.v(target);
            }
        }

        /// <summary>
        /// Filters a copy of styleMap to ranges and calls Repeat on it before handing it to target.
        /// target is read only after the copy passes the l test. When target has no map, it takes
        /// this copy as its map.
        /// </summary>
        public void ApplyStyleToRanges(CalcOperand ranges, int start, int count, bool option, SpreadRegionState target)
        {
            if (this.styleMap == null)
            {
                return;
            }

            RangeMap<int> map = this.styleMap.au();
            map.ag(ranges);
            if (map.l)
            {
                return;
            }

            map.Repeat(start, count, option);
            if (target.styleMap == null)
            {
                target.styleMap = map;
                return;
            }

            target.styleMap.z(map);
        }

        /// <summary>
        /// Anchors are trimmed rather than dropped, but both maps are replaced. A later CopyRange
        /// therefore reads from the new original map, not from the one Initialize took.
        /// </summary>
        public void Reset()
        {
            if (this.rowAnchors != null)
            {
                this.rowAnchors.TrimExcess();
            }

            if (this.columnAnchors != null)
            {
                this.columnAnchors.TrimExcess();
            }

            this.styleMap = new RangeMap<int>(0, false);
            this.originalStyleMap = new RangeMap<int>(0, false);
        }

        /// <summary>
        /// Moves the anchors with MoveRuns and the map with ar, row offset first. Then it calls ah
        /// with the full 1048576 by 16384 grid.
        /// </summary>
        public void Offset(int rowOffset, int columnOffset)
        {
            if (this.rowAnchors != null)
            {
                this.rowAnchors.MoveRuns(rowOffset);
            }

            if (this.columnAnchors != null)
            {
                this.columnAnchors.MoveRuns(columnOffset);
            }

            if (this.styleMap != null)
            {
                this.styleMap.ar(rowOffset, columnOffset);
                this.styleMap.ah(new CellRange5(0, 0, 1048576, 16384));
            }
        }

        /// <summary>
        /// Builds one full-height, one-column range for each split column and one full-width,
        /// one-row range for each split row from the mapper's SplitOffsets. It pulls the cells of
        /// styleMap that fall in those ranges and writes each into the block its split target
        /// covers. The whole map then goes through mapper.MapRanges, and the split blocks are laid
        /// on top with z afterwards.
        /// </summary>
        public void ApplyTemplateRanges(PageMapper mapper)
        {
            RangeMap<int> mapped = new RangeMap<int>();
            var columns = mapper.columnMap.SplitOffsets;
            var rows = mapper.rowMap.SplitOffsets;
            if (columns.Count > 0 || rows.Count > 0)
            {
                CalcOperand ranges = new CalcOperand();
                foreach (KeyValuePair<int, (int, int)> item in columns)
                {
                    ranges.o(new CellRange5(0, item.Key, int.MaxValue, 1));
                }

                if (rows != null)
                {
                    foreach (var (key, value) in rows)
                    {
                        ranges.o(new CellRange5(key, 0, 1, int.MaxValue));
                    }
                }

                RangeMap<int> filtered = this.styleMap.au();
                filtered.ag(ranges);
                foreach (RowSpan<int> span in filtered)
                {
                    // Each cell picks its target per axis: the SplitOffsets tuple (start, end) if
                    // that index is split, otherwise (MapIndex, MapIndex + 1). Example: column 3
                    // split to (5, 8) and row 2 mapped to 4 give CellRange5(4, 5, 1, 3), a
                    // one-row, three-column block filled with entry.ivb.
                    for (int i = span.ivn; i < span.ivo; i++)
                    {
                        if (!columns.TryGetValue(i, out var columnTarget))
                        {
                            int num = mapper.columnMap.MapIndex(i);
                            columnTarget = new ValueTuple<int, int>(num, num + 1);
                        }

                        foreach (RangeEntry<int> entry in span.e)
                        {
                            for (int j = entry.iuz; j < entry.iva; j++)
                            {
                                if (rows == null || !rows.TryGetValue(j, out var rowTarget))
                                {
                                    int num2 = mapper.rowMap.MapIndex(j);
                                    rowTarget = new ValueTuple<int, int>(num2, num2 + 1);
                                }

                                mapped.ac(new CellRange5(rowTarget.Item1, columnTarget.Item1, rowTarget.Item2 - rowTarget.Item1, columnTarget.Item2 - columnTarget.Item1), entry.ivb);
                            }
                        }
                    }
                }
            }

            // MapRanges runs only after the split cells were read, so mapped is built from
            // positions before mapping.
            this.styleMap = mapper.MapRanges(this.styleMap);
            if (!mapped.l)
            {
                this.styleMap.z(mapped);
            }
        }

        /// <summary>
        /// Pairs sources[i] with targets[i]. targets needs at least as many items as sources, or
        /// the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public void CopyRanges(List<CellRange5> sources, List<CellRange5> targets)
        {
            for (int i = 0; i < sources.Count; i++)
            {
                this.CopyRange(sources[i], targets[i]);
            }
        }

        /// <summary>
        /// For each cell of source, finds the cell at the same offset in target. When that offset
        /// reaches the target's last row or column, only the source's last row or column lands
        /// there, and every other one lands on the one before it, never above target.Row or
        /// target.Column. The source cell in styleMap then gets the value originalStyleMap holds at
        /// that target cell.
        /// </summary>
        private void CopyRange(CellRange5 source, CellRange5 target)
        {
            for (int i = source.StartRow; i < source.EndRow; i++)
            {
                int num = target.Row + (i - source.StartRow);
                // Example: source rows 0 to 4 (EndRow 5) and target rows 10 to 12 (Row 10, EndRow
                // 13) map 0 to 10, 1 to 11, 2 to 11, 3 to 11 and 4 to 12. Extra middle rows repeat
                // the second-to-last target row.
                if (num >= target.EndRow - 1)
                {
                    if (i == source.EndRow - 1)
                    {
                        num = target.EndRow - 1;
                    }
                    else
                    {
                        num = Math.Max(target.Row, target.EndRow - 2);
                    }
                }

                for (int j = source.StartColumn; j < source.EndColumn; j++)
                {
                    int num2 = target.Column + (j - source.StartColumn);
                    if (num2 >= target.EndColumn - 1)
                    {
                        if (j == source.EndColumn - 1)
                        {
                            num2 = target.EndColumn - 1;
                        }
                        else
                        {
                            num2 = Math.Max(target.Column, target.EndColumn - 2);
                        }
                    }

                    if (this.originalStyleMap != null)
                    {
                        this.styleMap.aa(i, j, this.originalStyleMap.c(num, num2));
                    }
                }
            }
        }

        /// <summary>
        /// The band given to ah starts at row source and spans count rows across all 16384 columns.
        /// CellRange5 takes row, column, row count and column count, as in ApplyTemplateRanges. ar
        /// gets target - source in the first position, as Offset passes its row offset. The moved
        /// copy is bounded to the full grid and folded into styleMap with z.
        /// </summary>
        public void ShiftColumns(int source, int target, int count)
        {
            RangeMap<int> result = this.styleMap.au();
            result.ah(new CellRange5(source, 0, count, 16384));
            result.ar(target - source, 0);
            result.ah(new CellRange5(0, 0, 1048576, 16384));
            this.styleMap.z(result);
        }

        /// <summary>
        /// Same steps as ShiftColumns with the axes swapped. The band starts at column source with
        /// count columns over all 1048576 rows, and the offset goes in the second position of ar.
        /// </summary>
        public void ShiftRows(int source, int target, int count)
        {
            RangeMap<int> result = this.styleMap.au();
            result.ah(new CellRange5(0, source, 1048576, count));
            result.ar(0, target - source);
            result.ah(new CellRange5(0, 0, 1048576, 16384));
            this.styleMap.z(result);
        }

        public RangeMap<int> Snapshot()
        {
            if (this.styleMap != null)
            {
                return this.styleMap.au();
            }

            return null;
        }

        /// <summary>
        /// Accepts null, which leaves originalStyleMap as it was. A non-null map becomes styleMap
        /// itself, and its au result becomes the original that CopyRange reads.
        /// </summary>
        public void SetRegion(RangeMap<int> map)
        {
            this.styleMap = map;
            if (this.styleMap != null)
            {
                this.originalStyleMap = this.styleMap.au();
            }
        }
    }
}
