/*
 * Writes an evaluated sheet template into a target worksheet. The constructor expands the layout
 * tree and arranges it, either as one AxisPair or, in document layout, as CellSpanLayout blocks.
 * It then derives rowGaps and columnGaps, which are runs of target indexes paired with their shift
 * from the source index. WriteToSheet copies rows, columns, region styles and merge indexes
 * through those gaps and creates tables. It then walks the tree through FillGroup and FillRegion,
 * which write into targetRegion and record tracked cells, sparkline anchors, deferred overwrite
 * groups, pictures and deleted spans. Overwrite groups, pictures, shape deletion and the optional
 * feature copies follow, so the constructor must run before WriteToSheet.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.TemplateSpread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Acts as a CalcContext: NotifyParent hands this writer to RootNode.Recalculate. One instance
    /// serves one template sheet. Its layout fields are fixed by the constructor, while the
    /// dictionaries fill during WriteToSheet and are read by the feature copies and
    /// RestoreChartShapes afterwards.
    /// </summary>
    internal class SheetTemplateWriter : CalcContext
    {
        /// <summary>
        /// Template sheet taken from the EvalNode's SheetScope; every source read, from row data to
        /// tables, pivot tables, sparklines and validations, comes from it.
        /// </summary>
        private Worksheet3 sourceSheet;
        /// <summary>
        /// Source-side TemplateSpread region, bound to sourceSheet in the constructor; fill methods
        /// read template cells through GetDataCell and merge indexes through GetMergeIndex.
        /// </summary>
        private TemplateSpread.TemplateRegion sourceRegion;
        /// <summary>
        /// Target-side region, created at the start of WriteToSheet and detached and set to null
        /// before pictures are placed, so only the fill phase may use it. Values, text, merges and
        /// picture clearing all go through it.
        /// </summary>
        private TemplateSpread.TemplateRegion targetRegion;
        /// <summary>
        /// Arranged layout of the whole root, set only when no CellSpanLayout is used.
        /// </summary>
        private AxisPair axes;
        /// <summary>
        /// Runs of target row indexes. In each entry, Start and Count give the target run and Value
        /// the shift, so the source row is Start - Value. In document layout it stays null unless
        /// empty containers supply gaps.
        /// </summary>
        private AnchorCollection<int> rowGaps;
        /// <summary>
        /// Column counterpart of rowGaps, with the same Start, Count and Value rule.
        /// </summary>
        private AnchorCollection<int> columnGaps;
        /// <summary>
        /// Template area from row 0, column 0 down to the bottom-right of everything used on the
        /// source sheet; its row and column counts bound the Indexes lists built in the
        /// constructor.
        /// </summary>
        private CellRange5 templateRange;
        private TemplateRegion rootLayout;
        /// <summary>
        /// Block layout for ParserOptions.LayoutKind.Document, null in the other layouts. Several
        /// branches of the constructor and WriteToSheet test it to choose the document path.
        /// </summary>
        private CellSpanLayout spanLayout;
        /// <summary>
        /// For each region whose element IsEnabled, every rectangle it was filled at; read by
        /// RefreshTrackedCells to find the last cell of each repeat.
        /// </summary>
        private Dictionary<TemplateRegion, CalcOperand> trackedRanges = new Dictionary<TemplateRegion, CalcOperand>();
        /// <summary>
        /// Regions whose element IsSelected, keyed by (RowOffset, ColumnOffset). CopySparklines
        /// looks mapped sparkline cells up here, and an empty map makes it return at once.
        /// </summary>
        private Dictionary<ValueTuple<int, int>, List<TemplateRegion>> cellLayouts = new Dictionary<ValueTuple<int, int>, List<TemplateRegion>>();
        /// <summary>
        /// Per element Tag: Item1 holds every region carrying that tag, and Item2 holds the
        /// distinct elements in first-seen order. CopyTables starts from the first element and
        /// looks the source table up by the tag.
        /// </summary>
        private Dictionary<string, Tuple<List<TemplateRegion>, UniqueList<ReportNode>>> tableLayouts = new Dictionary<string, Tuple<List<TemplateRegion>, UniqueList<ReportNode>>>();
        /// <summary>
        /// Chart clones made by CopyDrawing, stored per slice of a region, with one slice per
        /// repeat in nested layouts; RestoreChartShapes remaps their series.
        /// </summary>
        private Dictionary<RangeSlice, List<ChartShape>> chartShapes = new Dictionary<RangeSlice, List<ChartShape>>();

        /// <summary>
        /// Options given to the constructor; Layout, CollapseEmptyContainers, ParserMode and
        /// ExpandFormulas are read from here, while WriteToSheet reads PreserveStyles,
        /// SkipRegionStyles, AllowCellEdit and Layout from its own options argument.
        /// </summary>
        public ParserOptions Options { get; set; }

        /// <summary>
        /// Both names are set to the same string at the end of the constructor.
        /// </summary>
        public string SourceName { get; set; }
        public string TargetName { get; set; }

        public Worksheet3 SourceSheet { get { return this.sourceSheet; } }
        public TemplateRegion RootNode { get { return this.rootLayout; } }

        /// <summary>
        /// Builds the layout before any sheet is written. It requires evalNode.Template to be a
        /// SheetScope; the direct cast throws InvalidCastException otherwise. The order matters:
        /// sizes are recorded from the untouched template, the tree is rendered, and then either
        /// the single axis pair or the document blocks are arranged. Only after that are the gap
        /// lists read, because they come from the arranged axes.
        /// </summary>
        public SheetTemplateWriter(EvalNode evalNode, ParserOptions options)
        {
            this.Options = options;
            sourceSheet = ((SheetScope)evalNode.Template).Sheet;
            // The TemplateContext is local, but the region it adds stays reachable through
            // sourceRegion and is bound to the source sheet for later reads.
            TemplateContext c = new TemplateContext(sourceSheet.Workbook as SpreadsheetDocument, options.PreserveStyles);
            sourceRegion = c.Regions.Add(sourceSheet.Name);
            sourceRegion.BindSheet(sourceSheet as Worksheet2);

            // The page tree gets evalNode as its Binding and a SizeTable per axis over the source
            // sheet. The size tables are filled just below and get their Indexes once the gaps are
            // known.
            rootLayout = evalNode.Template.BuildPageTree(false);
            rootLayout.Binding = evalNode;
            rootLayout.ColumnSizes = new SizeTable(sourceSheet, true);
            rootLayout.RowSizes = new SizeTable(sourceSheet, false);

            // The template area must cover data, charts, merges, pictures and shapes, the chart
            // model's current range and the template's content bounds. templateRange then keeps
            // only the bottom-right corner of that union and starts at row 0, column 0, so blank
            // leading rows and columns are inside it too.
            CellRange5 used = sourceSheet.GetUsedRange(UsedRangeType.Data | UsedRangeType.Chart | UsedRangeType.Merge | UsedRangeType.Picture | UsedRangeType.Shape, default(CellRange5?), ExportMode.Default, false);
            used.ExpandTo((sourceSheet.Charts as SheetModel).GetCurrentRange().Bounds);
            used.ExpandTo(evalNode.Template.ContentBounds);
            templateRange = new CellRange5(0, 0, used.EndRow, used.EndColumn);

            ExpansionQueue rowsLayout;
            // One size entry is recorded per template row and per template column, keyed by the
            // template index; Indexes later maps each target index back to one of these keys.
            for (int i = 0; i < templateRange.RowCount; i++)
            {
                rootLayout.ColumnSizes.Add(i, sourceSheet.GetRowSum(i, 1, true));
            }
            for (int i = 0; i < templateRange.ColumnCount; i++)
            {
                rootLayout.RowSizes.Add(i, sourceSheet.GetColumnWidthInUnits(RenderTarget.Pdf, i, 1, true));
            }

            // Document layout treats each child of the root element as a block. Child content
            // bounds go in the first list and the cells of the root's PrimaryRegions, when
            // present, in the second. CellSpanLayout positions the blocks inside a grid of 1048576
            // rows by 16384 columns.
            if (Options.Layout == ParserOptions.LayoutKind.Document)
            {
                List<CellRange5> colBreaks = new List<CellRange5>();
                foreach (ReportNode child in rootLayout.Element.Children)
                {
                    colBreaks.Add(child.ContentBounds);
                }
                List<CellRange5> rowBreaks = new List<CellRange5>();
                if (rootLayout.Element.PrimaryRegions != null && !rootLayout.Element.PrimaryRegions.IsEmpty)
                {
                    rowBreaks.AddRange(sourceSheet.GetCells(rootLayout.Element.PrimaryRegions.ToCollection()));
                }
                spanLayout = new CellSpanLayout(1048576, 16384, colBreaks, rowBreaks);
            }

            // Marking the root Expanded before Render starts the state that FillRegion later moves
            // to Filled; Render writes the expanded tree into rowsLayout.
            rowsLayout = new ExpansionQueue();
            rootLayout.Bounds = ExpandState.Expanded;
            rootLayout.Render(rowsLayout);
            // Single-layout path: the whole tree is arranged from the top-left corner, and the gap
            // lists come straight from its two axes.
            if (spanLayout == null)
            {
                axes = new AxisPair(rootLayout);
                axes.Arrange(0, 0);
                rowGaps = axes.VerticalAxis.GetGaps();
                // The gap list is made to reach row 1048576: if the final run ends earlier, a run
                // from its end to that limit is added with the same shift. E.g. a last run at
                // Start 10, Count 5, Value 3 ends at 15, so the new run covers rows from 15 on
                // with Value 3, and target row 20 reads source row 17.
                RangeEntry<int> last = rowGaps.Last();
                if (last.End < 1048576)
                {
                    RangeEntry<int> gap;
                    gap = new RangeEntry<int>();
                    gap.Start = last.End;
                    gap.Count = 1048576 - gap.Start;
                    gap.Value = last.Value;
                    rowGaps.AddEntry(gap, true);
                }
                // Same extension for columns, up to 16384.
                columnGaps = axes.HorizontalAxis.GetGaps();
                last = columnGaps.Last();
                if (last.End < 16384)
                {
                    RangeEntry<int> gap;
                    gap = new RangeEntry<int>();
                    gap.Start = last.End;
                    gap.Count = 16384 - gap.Start;
                    gap.Value = last.Value;
                    columnGaps.AddEntry(gap, true);
                }

                // Builds the row Indexes: each target row, in gap order, maps to the source index
                // i - Value, and the walk stops at the first source index at or past the
                // template's row count. E.g. runs {Start 0, Count 4, Value 0} and {Start 4, Count
                // 6, Value 2} over 6 template rows give 0,1,2,3,2,3,4,5; target row 8 then maps to
                // 6 and ends the list. A repeated source index marks a repeated template row.
                List<int> list = new List<int>();
                bool hit = false;
                foreach (RangeEntry<int> item in rowGaps)
                {
                    for (int i = item.Start; i < item.End; i++)
                    {
                        int xpos = i - item.Value;
                        if (xpos >= templateRange.RowCount)
                        {
                            hit = true;
                            break;
                        }
                        list.Add(xpos);
                    }
                    if (hit)
                        break;
                }
                rootLayout.ColumnSizes.Indexes = list;

                // Same walk for columns, bounded by the template's column count.
                list = new List<int>();
                hit = false;
                foreach (RangeEntry<int> item in columnGaps)
                {
                    for (int i = item.Start; i < item.End; i++)
                    {
                        int xpos = i - item.Value;
                        if (xpos >= templateRange.ColumnCount)
                        {
                            hit = true;
                            break;
                        }
                        list.Add(xpos);
                    }
                    if (hit)
                        break;
                }
                rootLayout.RowSizes.Indexes = list;
            }
            else
            {
                // Document path: each block's first LayoutGroup is arranged at the top-left of its
                // span entry. ApplyResize then gives entry i the group's arranged size, which may
                // move the entries after it. Entries are indexed in step with the root element's
                // Children.
                AxisPair[] layouts = new AxisPair[rootLayout.Element.Children.Count];
                for (int i = 0; i < rootLayout.Element.Children.Count; i++)
                {
                    LayoutGroup group = rootLayout.LinksByElement[rootLayout.Element.Children[i]][0];
                    CellRange5 range = spanLayout.Entries[i].Range;
                    AxisPair axis = new AxisPair(group);
                    axis.Arrange(range.Row, range.Column);
                    
                    spanLayout.ApplyResize(i, group.Bounds.RowCount, group.Bounds.ColumnCount);

                    layouts[i] = axis;
                }
                AnchorCollection<int> xGaps = new AnchorCollection<int>();
                AnchorCollection<int> yGaps = new AnchorCollection<int>();
                // Second pass, run after every resize: a group whose entry moved is shifted by the
                // difference between the entry's top-left and the group's current top-left. E.g.
                // an entry now at row 12 for a group arranged at row 10 gives dx = 2 and Shift(2,
                // 0).
                for (int i = 0; i < rootLayout.Element.Children.Count; i++)
                {
                    LayoutGroup group = rootLayout.LinksByElement[rootLayout.Element.Children[i]][0];
                    int dx = spanLayout.Entries[i].Range.Row - group.Bounds.Row;
                    int dy = spanLayout.Entries[i].Range.Column - group.Bounds.Column;
                    if (dx != 0 || dy != 0)
                    {
                        group.Shift(dx, dy);
                    }
                }

                // With CollapseEmptyContainers, the blocks that contribute their axis gaps are
                // those whose first group's first child element has a span somewhere below it, as
                // IsEmptyContainer tests. Other blocks contribute none, and without the option
                // both lists stay empty.
                if (Options.CollapseEmptyContainers)
                {
                    List<int> fakeBreaks = new List<int>();
                    for (int i = 0; i < rootLayout.Element.Children.Count; i++)
                    {
                        if (IsEmptyContainer(rootLayout.LinksByElement[rootLayout.Element.Children[i]][0].Children[0].Element))
                        {
                            fakeBreaks.Add(i);
                        }
                    }

                    // For the vertical gaps, blocks are chained in ascending column order: each
                    // block's gap list receives the lists gathered so far and then replaces them.
                    fakeBreaks.Sort(CompareByColumn);
                    foreach (int fakeBreakIndex in fakeBreaks)
                    {
                        AnchorCollection<int> gap = layouts[fakeBreakIndex].VerticalAxis.GetGaps();
                        gap.Append(xGaps);
                        xGaps = gap;
                    }

                    // For the horizontal gaps, blocks are chained the same way in ascending row
                    // order.
                    fakeBreaks.Sort(CompareByRow);
                    foreach (int fakeBreakIndex in fakeBreaks)
                    {
                        AnchorCollection<int> gap = layouts[fakeBreakIndex].HorizontalAxis.GetGaps();
                        gap.Append(yGaps);
                        yGaps = gap;
                    }
                }

                // An empty result leaves rowGaps or columnGaps null, and WriteToSheet then skips
                // the gap copies for that axis.
                xGaps.Normalize();
                if (xGaps.Count > 0)
                    rowGaps = xGaps;
                yGaps.Normalize();
                if (yGaps.Count > 0)
                    columnGaps = yGaps;

                // For each non-Report entry, the move from its anchor to its placed range is
                // packed into one uint stored at the anchor. The row shift goes in the low 16 bits
                // and the column shift is shifted left 16. E.g. an anchor at row 10 placed at row
                // 30, with a column shift of 2, gives 0x00020014. The row shift is kept modulo
                // 65536, so a shift of -1 stores 0xFFFF.
                RangeMap<uint> bounds = new RangeMap<uint>();
                foreach (CellSpanLayout.LayoutEntry item in spanLayout.Entries)
                {
                    if (item.Kind == CellSpanLayout.EntryKind.Report)
                        continue;

                    uint val = (uint)((item.Range.Row - item.Anchor.Row) & 0xFFFF);
                    val |= (uint)((item.Range.Column - item.Anchor.Column) << 16);
                    bounds.Set(item.Anchor, val);
                }
                rootLayout.keyedRanges = bounds;
            }

            // A non-empty ResultValue names the sheet. Otherwise the template's own Value is used,
            // and Convert.ToString turns a null Value into an empty string.
            if (evalNode.ResultValue != null && !String.IsNullOrEmpty(evalNode.ResultValue.ToString()))
            {
                this.SourceName = evalNode.ResultValue.ToString();
                this.TargetName = this.SourceName;
            }
            else
            {
                string defaultSheetName = Convert.ToString(evalNode.Template.Value);
                this.SourceName = defaultSheetName;
                this.TargetName = defaultSheetName;
            }
        }

        /// <summary>
        /// Reports true when the node or any descendant HasSpan, searching depth-first and stopping
        /// at the first hit; a node without Children and without a span gives false.
        /// </summary>
        private static bool IsEmptyContainer(ReportNode node)
        {
            if (node.HasSpan)
                return true;
            if (node.Children != null)
            {
                foreach (ReportNode child in node.Children)
                {
                    if (IsEmptyContainer(child))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Size queries delegate to rootLayout's size tables, which hold the template's source
        /// sizes and, outside document layout, the Indexes built from the gaps.
        /// </summary>
        public double GetColumnsTotalSize() { return rootLayout.ColumnSizes.GetTotal(); }
        public double GetColumnsSizeRange(int start, int count) { return this.rootLayout.ColumnSizes.GetRange(start, count); }
        public int GetColumnCount() { return this.rootLayout.ColumnSizes.Count; }

        public double GetRowsTotalSize() { return rootLayout.RowSizes.GetTotal(); }
        public double GetRowsSizeRange(int start, int count) { return this.rootLayout.RowSizes.GetRange(start, count); }
        public int GetRowCount() { return this.rootLayout.RowSizes.Count; }

        /// <summary>
        /// Returns a clone of the first item's entries, or null for a missing or empty map, so the
        /// rewriting done by WriteToSheet works on the clone.
        /// </summary>
        private static AnchorCollection<int> GetFirstEntries(RangeMap<int> a)
        {
            if (a == null || a.IsEmpty) return null;
            return a[0].Entries.Clone();
        }

        /// <summary>
        /// Builds one span per map item, from the item's Start and Count with the Value of its
        /// first entry; returns null for a missing or empty map.
        /// </summary>
        private static AnchorCollection<int> CollectEntries(RangeMap<int> a)
        {
            if (a == null || a.IsEmpty) return null;
            AnchorCollection<int> b = new AnchorCollection<int>();
            foreach (var i in a)
            {
                b.AddSpan(i.Start, i.Count, i.Entries[0].Value, true);
            }
            return b;
        }

        /// <summary>
        /// Writes the template into targetSheet in a fixed order. It sets up targetRegion, then
        /// copies row and column data, region styles and merge indexes, then creates tables and
        /// runs the recursive fill. After that come worksheet template ranges, deferred overwrite
        /// groups and table headers, then Detach, pivot tables, pictures, deletions and feature
        /// copies. Steps after Detach must not touch targetRegion. The cancellation token is
        /// checked once per region during the fill.
        /// </summary>
        public void WriteToSheet(Worksheet3 targetSheet, ParserOptions options, bool copyFeatures, CancellationToken cancellationToken)
        {            
            // A fresh TemplateContext is made on every call; the target region keeps both sheets
            // so that copies can read the source and write the target.
            TemplateContext x = new TemplateContext(targetSheet.Workbook as SpreadsheetDocument, options.PreserveStyles);
            this.targetRegion = x.Regions.Add(targetSheet.Name);
            this.targetRegion.SourceSheet = this.SourceSheet as Worksheet2;
            this.targetRegion.TargetSheet = targetSheet as Worksheet2;

            List<PictureInfo.PictureSource> shapes = new List<PictureInfo.PictureSource>();
            // Row and column index lists come from the source sheet's model and are normalized
            // before the gap copies rewrite them; either may be null.
            AnchorCollection<int> rowIndexes = (this.SourceSheet.Charts as SheetModel).GetIndexRangeList();
            if (rowIndexes != null) rowIndexes.Normalize();
            AnchorCollection<int> columnIndexes = (this.SourceSheet.Charts as SheetModel).GetIndexRanges();
            if (columnIndexes != null) columnIndexes.Normalize();
            AnchorCollection<int> rowCellTypes = null;
            AnchorCollection<int> rowCellStyles = null;
            AnchorCollection<int> columnCellTypes = null;
            AnchorCollection<int> columnCellStyles = null;

            // Region-level cell types and styles are copied only when styles are kept and region
            // styles are not skipped. Otherwise these four stay null, and every block that uses
            // them is skipped.
            if (options.PreserveStyles && !options.SkipRegionStyles)
            {
                rowCellTypes = GetFirstEntries(((Worksheet2)this.SourceSheet).CellTypes.Rows.Model);
                rowCellStyles = GetFirstEntries(((Worksheet2)this.SourceSheet).CellStyles.Rows.Model);
                columnCellTypes = CollectEntries(((Worksheet2)this.SourceSheet).CellTypes.Columns.Model);
                columnCellStyles = CollectEntries(((Worksheet2)this.SourceSheet).CellStyles.Columns.Model);
            }

            // Processors see the gaps before any data is copied; in document layout the gaps may
            // be null.
            ApplyProcessors(this.SourceSheet, targetSheet);

            // Each row run copies Count source rows, starting at Start - Value, to the target rows
            // from Start. E.g. Start 8, Count 4, Value 3 copies source rows 5 to 8 onto target
            // rows 8 to 11.
            if (this.rowGaps != null && this.rowGaps.Count > 0)
            {
                var srcData = this.SourceSheet.Rows as RowModel;
                var dstData = targetSheet.Rows as RowModel;
                foreach (var i in this.rowGaps)
                {
                    srcData.Copy(i.Start - i.Value, i.Count, i.Start, dstData);
                }
                // For each index list, CopyRange runs on a clone taken before any run is applied,
                // with the original list as the destination argument, so every run reads the list
                // as it was before the copies.
                if (rowIndexes != null && rowIndexes.Count > 0)
                {
                    AnchorCollection<int> cp = rowIndexes.Clone();
                    foreach (var i in this.rowGaps)
                    {
                        cp.CopyRange(i.Start - i.Value, i.Count, i.Start, i.Count, rowIndexes);
                    }
                }
                if (rowCellTypes != null && rowCellTypes.Count > 0)
                {
                    AnchorCollection<int> cp = rowCellTypes.Clone();
                    foreach (var i in this.rowGaps)
                    {
                        cp.CopyRange(i.Start - i.Value, i.Count, i.Start, i.Count, rowCellTypes);
                    }
                }
                if (rowCellStyles != null && rowCellStyles.Count > 0)
                {
                    AnchorCollection<int> cp = rowCellStyles.Clone();
                    foreach (var i in this.rowGaps)
                    {
                        cp.CopyRange(i.Start - i.Value, i.Count, i.Start, i.Count, rowCellStyles);
                    }
                }
            }
            // Each row span then gets its region cell type in the target, as a range of Count rows
            // and one column, starting at column 0. Without row gaps the spans are added at their
            // source positions.
            if (rowCellTypes != null && rowCellTypes.Count > 0)
            {
                foreach (var i in rowCellTypes)
                {
                    CellStyle newRowRegionStyle = ((Worksheet2)this.SourceSheet).CellTypes.Rows.GetItem(i.Value);
                    ((Worksheet2)targetSheet).CellTypes.Rows.Add(new CellRange5(i.Start, 0, i.Count, 1), newRowRegionStyle);
                }
            }
            // Row region styles are added the same way as the row cell types.
            if (rowCellStyles != null && rowCellStyles.Count > 0)
            {
                foreach (var i in rowCellStyles)
                {
                    CellStyleOptions newRowRegionStyle = ((Worksheet2)this.SourceSheet).CellStyles.Rows.GetItem(i.Value);
                    ((Worksheet2)targetSheet).CellStyles.Rows.Add(new CellRange5(i.Start, 0, i.Count, 1), newRowRegionStyle);
                }
            }

            // Column counterpart of the row copies above, driven by columnGaps.
            if (this.columnGaps != null && this.columnGaps.Count > 0)
            {
                var srcData = this.SourceSheet.Columns as RowModel;
                var dstData = targetSheet.Columns as RowModel;
                foreach (var i in this.columnGaps)
                {
                    srcData.Copy(i.Start - i.Value, i.Count, i.Start, dstData);
                }
                if (columnIndexes != null && columnIndexes.Count > 0)
                {
                    AnchorCollection<int> cp = columnIndexes.Clone();
                    foreach (var i in this.columnGaps)
                    {
                        cp.CopyRange(i.Start - i.Value, i.Count, i.Start, i.Count, columnIndexes);
                    }
                }
                if (columnCellTypes != null && columnCellTypes.Count > 0)
                {
                    AnchorCollection<int> cp = columnCellTypes.Clone();
                    foreach (var i in this.columnGaps)
                    {
                        cp.CopyRange(i.Start - i.Value, i.Count, i.Start, i.Count, columnCellTypes);
                    }
                }
                if (columnCellStyles != null && columnCellStyles.Count > 0)
                {
                    AnchorCollection<int> cp = columnCellStyles.Clone();
                    foreach (var i in this.columnGaps)
                    {
                        cp.CopyRange(i.Start - i.Value, i.Count, i.Start, i.Count, columnCellStyles);
                    }
                }
            }
            // Column spans are added one row tall at row 0 and Count columns wide.
            if (columnCellTypes != null && columnCellTypes.Count > 0)
            {
                foreach (var i in columnCellTypes)
                {
                    CellStyle newColRegionStyle = ((Worksheet2)this.SourceSheet).CellTypes.Columns.GetItem(i.Value);
                    ((Worksheet2)targetSheet).CellTypes.Columns.Add(new CellRange5(0, i.Start, 1, i.Count), newColRegionStyle);
                }
            }
            if (columnCellStyles != null && columnCellStyles.Count > 0)
            {
                foreach (var i in columnCellStyles)
                {
                    CellStyleOptions newColRegionStyle = ((Worksheet2)this.SourceSheet).CellStyles.Columns.GetItem(i.Value);
                    ((Worksheet2)targetSheet).CellStyles.Columns.Add(new CellRange5(0, i.Start, 1, i.Count), newColRegionStyle);
                }
            }
            // The target's merge index map is rebuilt only when the source has one. Column spans
            // are set over every row first and row spans over every column after, so where both
            // cover a cell the row value is the one kept. In document layout the ranges of Report
            // entries are then removed.
            RangeMap<int> mergeSpanBegins = (this.SourceSheet.Charts as SheetModel).GetIndices();
            if (mergeSpanBegins != null && !mergeSpanBegins.IsEmpty)
            {
                RangeMap<int> newMergeSpanBegins = new RangeMap<int>();
                if (columnIndexes != null && columnIndexes.Count > 0)
                {
                    foreach (var i in columnIndexes)
                    {
                        newMergeSpanBegins.Set(new CellRange5(0, i.Start, int.MaxValue, i.Count), i.Value);
                    }
                }
                if (rowIndexes != null && rowIndexes.Count > 0)
                {
                    foreach (var i in rowIndexes)
                    {
                        newMergeSpanBegins.Set(new CellRange5(i.Start, 0, i.Count, int.MaxValue), i.Value);
                    }
                }
                if (spanLayout != null)
                {
                    foreach (var i in spanLayout.Entries)
                    {
                        if (i.Kind == CellSpanLayout.EntryKind.Report)
                            newMergeSpanBegins.Remove(i.Range);
                    }
                }
                (targetSheet.Charts as SheetModel).SetMergeIndexMap(newMergeSpanBegins);
            }

            // Accumulators shared by the whole fill: the overwrite groups deferred by FillRegion,
            // the deleted row and column spans, and the ranges whose Sizing is DeleteColumns.
            var shapeList1 = new List<LayoutGroup>();
            var deletedRows = new CellRefSet();
            var deletedColumns = new CellRefSet();
            var activeX = new CalcOperand();

            // Tables are gathered over the full tree and created before any cell is filled;
            // CopyTables reads only region positions already fixed by the layout.
            foreach (var i in rootLayout.Children)
            {
                this.CollectTables(i);
            }

            this.CopyTables(targetSheet);

            // Fills every group linked to the root; the recursion reaches every region that is not
            // in an Overwrite group.
            foreach (LayoutGroup i in rootLayout.Links)
            {
                this.FillGroup(i, targetSheet, shapeList1, deletedRows, deletedColumns, activeX, options.AllowCellEdit, cancellationToken, copyFeatures, shapes);
            }
            // Outside document layout, the root element's worksheet template region is duplicated,
            // mapped through rootLayout's range mapper and copied into the target.
            if (options.Layout != ParserOptions.LayoutKind.Document && rootLayout.rangeMapper != null)
            {
                TemplateSpread.TemplateRegion s = rootLayout.Element.Worksheet.Duplicate();
                s.ApplyTemplateScope(rootLayout.rangeMapper);
                this.targetRegion.CopyFrom(s);
            }
            // In document layout, when the root element has a worksheet template, each non-Report
            // entry gets a clone of that template for its anchor, shifted by the entry's move from
            // anchor to placed range.
            if (this.spanLayout != null && rootLayout.Element.Worksheet != null)
            {
                foreach (CellSpanLayout.LayoutEntry item in spanLayout.Entries)
                {
                    if (item.Kind != CellSpanLayout.EntryKind.Report)
                    {
                        TemplateSpread.TemplateRegion clone = rootLayout.Element.Worksheet.CloneForRange(item.Anchor);
                        clone.ShiftAll(item.Range.Row - item.Anchor.Row, item.Range.Column - item.Anchor.Column);
                        targetRegion.CopyFrom(clone);
                    }
                }
            }
            // Overwrite groups run after the whole normal fill, so their values and formats land
            // over what the fill wrote.
            foreach (var i in shapeList1)
            {
                this.FillOverwriteGroup(i, targetSheet, shapes);
            }

            // Header cells of every target table that shows a header row take the value
            // targetRegion holds for them, written straight to the sheet; null values leave the
            // cell alone. This must run before Detach clears targetRegion. The loop variable walks
            // columns from StartColumn up to, but not including, EndColumn.
            foreach (TableDefinition table in ((Worksheet2)targetSheet).Tables.Tables)
            {
                if (table.ShowHeaderRow)
                {
                    CellRange5 bound = table.Range;
                    for (var row = bound.StartColumn; row < bound.EndColumn; row++)
                    {
                        object temp = targetRegion.GetDataValue(bound.Row, row);
                        if (temp != null)
                        {
                            targetSheet.SetCellValue(bound.Row, row, temp);
                        }
                    }
                }
            }
            // From here on targetRegion is null.
            targetRegion.Detach((Worksheet2)targetSheet);
            targetRegion = null;
            // Pivot tables are copied before the clearing steps that follow.
            if (copyFeatures)
            {
                CopyPivotTables(targetSheet);
            }
            // clear
            ((Worksheet2)sourceSheet).NameMap = new Dictionary<string, string>();
            ((SlicerCacheList)((Worksheet2)targetSheet).Book.Pictures.qe).Clear();
            ((Worksheet2)targetSheet).Merges.Items.Clear();
            // Flattens the queued pictures: each linked source yields one entry per drawing with
            // its Top, and each embedded source yields one entry with Top 0 and no shape. zOrder
            // numbers the entries in queue order.
            List<PictureInfo> list = new List<PictureInfo>();
            int zOrder = 0;
            foreach (PictureInfo.PictureSource i in shapes)
            {
                if (i is PictureInfo.LinkedPicture linked)
                {
                    foreach (Shape2 j in linked.Link.Drawings)
                    {
                        list.Add(new PictureInfo(j.Top, zOrder++, j, linked));
                    }
                }
                else if (i is PictureInfo.EmbeddedPicture embedded)
                {
                    list.Add(new PictureInfo(0, zOrder++, null, embedded));
                }
            }

            if (list.Count > 0)
            {
                // Linked entries are sorted by Top, then by queue order.
                var propIter = list.Where(o => o.Source is PictureInfo.LinkedPicture)
                    .OrderBy(o => o.Top)
                    .ThenBy(o => o.ZIndex).GetEnumerator();

                // Each embedded entry keeps its slot, and each linked slot takes the next linked
                // entry in sorted order, so linked drawings go in top to bottom while embedded
                // pictures keep their places. E.g. [linked Top 50, embedded, linked Top 10]
                // becomes [linked Top 10, embedded, linked Top 50]. The || short-circuit calls
                // MoveNext only for linked entries, and ToList runs the whole projection before
                // any drawing is copied.
                foreach (PictureInfo i in (from p in list select (p.Source is PictureInfo.EmbeddedPicture || !propIter.MoveNext()) ? p : propIter.Current).ToList())
                {
                    if (i.Source is PictureInfo.LinkedPicture linked)
                    {
                        this.CopyDrawing(targetSheet, linked.Link, linked.IsExternal, i.Shape);
                    }
                    else if (i.Source is PictureInfo.EmbeddedPicture embedded)
                    {
                        // The embedded bytes are added through a stream that is disposed once
                        // AddPicture returns.
                        using (MemoryStream m = new MemoryStream(embedded.Data))
                        {
                            targetSheet.AddPicture(m, embedded.FileName, embedded.Left, embedded.Top, embedded.Width, embedded.Height);
                        }
                    }
                }
            }

            // Ranges recorded for DeleteColumns sizing are passed together to SetRangesValue with
            // PartKinds.All.
            if (!activeX.IsEmpty)
            {
                var nos = new List<CellRange5>();
                foreach (var i in activeX.GetRanges())
                {
                    nos.Add(i);
                }
                targetSheet.SetRangesValue(nos, PartKinds.All, true);
            }

            // Runs after the pictures are added, so shapes created above are tested as well. A
            // shape is removed when its top-left lies in a deleted row span, a deleted column span
            // or a recorded range.
            this.DeleteShapesInRanges(targetSheet, deletedRows, deletedColumns, activeX);

            // Each set is walked from its last span back to its first.
            for (int i = deletedRows.Count - 1; i >= 0; i--)
            {
                var span = deletedRows.Items[i];
                targetSheet.HideColumns(span.Start, span.Count, false);
            }
            for (int i = deletedColumns.Count - 1; i >= 0; i--)
            {
                var span = deletedColumns.Items[i];
                targetSheet.ShowColumns(span.Start, span.Count, false);
            }

            // These copies run only when copyFeatures is set. They all map source ranges through rootLayout,
            // so they depend on the fill being complete.
            if (copyFeatures)
            {
                CopySparklines(targetSheet);
                CopyConditionalFormats(targetSheet);
                CopyDataValidations(targetSheet);
                RefreshTrackedCells(targetSheet);
                CopyAutoFilter(targetSheet);

                // Slicer caches are adjusted last, after tables and the auto filter exist in the
                // target.
                RefreshSlicerCaches(targetSheet);
            }
        }

        /// <summary>
        /// Adjusts the slicer caches held by the target workbook in two passes; the second pass
        /// clears the PivotTable of every table slicer cache that has a Filter.
        /// </summary>
        private void RefreshSlicerCaches(Worksheet3 targetSheet)
        {   
            Worksheet2 sheet = (Worksheet2)targetSheet;
            var items = sheet.Book.Charts.pv;
            for (var cnt = 0; cnt < items.Count; cnt++)
            {
                SlicerCache3 cache = items[cnt] as SlicerCache3;
                var series = cache.Tables;
                // The sort state follows the first linked table's cache (its id, as RefreshSortState takes it).
                if (cache.SortState != null && series != null && series.Count >= 1)
                    cache.SortState.SourceColumnIndex = series[0].SheetIndex;
            }

            var items1 = (SlicerCacheList)sheet.Book.Pictures.qe;
            for (var i = 0; i < items1.Count; i++)
            {
                SlicerCache4 tableCache = items1[i] as SlicerCache4;
                if (tableCache.Filter != null)
                {
                    tableCache.PivotTable = null;
                }
            }
        }

        /// <summary>
        /// Lets each processor of the root element's worksheet template merge span changes from a
        /// into b using both gap lists, which can be null in document layout; nothing happens when
        /// the root element has no worksheet.
        /// </summary>
        void ApplyProcessors(Worksheet3 a, Worksheet3 b)
        {
            if (this.RootNode.Element.Worksheet == null)
            {
                return;
            }
            foreach (SheetFragmentBase item in this.RootNode.Element.Worksheet.Processors)
            {
                item.MergeSpanChanges(a, b, this.rowGaps, this.columnGaps);
            }
        }

        /// <summary>
        /// Removes shapes anchored inside deleted areas, testing only each shape's top row and left
        /// column. Returns at once when all three sets are empty. Shapes are collected first and
        /// deleted afterwards, so the collection is not changed while it is enumerated.
        /// </summary>
        public void DeleteShapesInRanges(Worksheet3 targetSheet, CellRefSet rp, CellRefSet cp, CalcOperand n)
        {
            if (cp.Count == 0 && rp.Count == 0 && n.IsEmpty) return;
            ShapeCollection shapes = targetSheet.Shapes as ShapeCollection;
            List<Shape2> toDeletes = new List<Shape2>();
            foreach (Shape2 item in shapes)
            {
                int leftCol = item.LeftColumn;
                int topRow = item.TopRow;
                if (rp.Contains(topRow) || cp.Contains(leftCol) || n.Contains(topRow, leftCol))
                {
                    toDeletes.Add(item);
                }
            }
            foreach (Shape2 item in toDeletes)
            {
                item.Delete(true);
            }
        }

        /// <summary>
        /// Remaps the series of every chart clone stored by CopyDrawing; the dictionary's slice
        /// keys play no part here.
        /// </summary>
        public void RestoreChartShapes(Worksheet3 targetSheet, SheetTemplateWriter rootWriter)
        {
            foreach (var i in this.chartShapes)
            {
                foreach (ChartShape j in i.Value)
                {
                    // Every stored chart is remapped against the root of rootWriter, not against the
                    // slice it was cloned for.
                    this.RemapChartSeries(targetSheet, new RangeSlice(rootWriter.RootNode), j);
                }
            }
        }

        /// <summary>
        /// Creates one target table per distinct bounding range of each tagged group. For a tag,
        /// only the regions of its first element are starting points. Each starting region's parent
        /// is its Upper, else its Lower, else the region itself. Each parent is handled once,
        /// GetCellsForGroups collects the regions of all the tag's elements under it, and the
        /// HashSet drops duplicate bounds.
        /// </summary>
        void CopyTables(Worksheet3 targetSheet)
        {
            if (this.tableLayouts.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<string, Tuple<List<TemplateRegion>, UniqueList<ReportNode>>> i in this.tableLayouts)
            {
                if (i.Value != null)
                {
                    if (i.Value.Item1 != null && i.Value.Item2 != null)
                    {
                        HashSet<CellRange5> boundSet = new HashSet<CellRange5>();
                        HashSet<TemplateRegion> parentSet = new HashSet<TemplateRegion>();
                        ReportNode item =  i.Value.Item2.First();
                        foreach (TemplateRegion j in i.Value.Item1)
                        {
                            if (object.ReferenceEquals(j.Element, item))
                            {
                                TemplateRegion parentLayout = j.Upper == null ? (j.Lower == null ? j: j.Lower) : j.Upper;
                                if (!parentSet.Contains(parentLayout))
                                {
                                    parentSet.Add(parentLayout);
                                    List<TemplateRegion> lay = WorkbookTemplateProcessor.GetCellsForGroups(parentLayout, i.Value.Item2.ToList());
                                    boundSet.Add(GetTableBounds(lay, targetSheet));
                                }
                            }
                        }
                        // Each table copies the settings of the source table, looked up by the
                        // tag. The source name is reused only when no table in the workbook has it
                        // yet; otherwise the name given by AddTable stays.
                        foreach (CellRange5 j in boundSet)
                        {
                            TableDefinition output = (targetSheet.Tables as TableContainer).AddTable(j);
                            TableDefinition source = (this.sourceSheet.Tables as TableContainer).Tables[i.Key];
                            if (!targetSheet.Workbook.CellMap.TableNames.Exists(source.Name))
                            {
                                output.Name = source.Name;
                            }
                            
                            output.SortState = source.SortState.Clone();
                            output.Comment = source.Comment;
                            output.TableStyle = source.TableStyle;
                            output.HeaderRowCount = source.HeaderRowCount;
                            output.TotalsRowCount = source.TotalsRowCount;
                            output.ShowTotals = source.ShowTotals;
                            output.ShowFirstColumn = source.ShowFirstColumn;
                            output.ShowLastColumn = source.ShowLastColumn;
                            output.ShowRowStripes = source.ShowRowStripes;
                            output.ShowColumnStripes = source.ShowColumnStripes;
                            output.HeaderRowFormatId = source.HeaderRowFormatId;
                            output.DataFormatIndex = source.DataFormatId;
                            output.TotalsRowFormatId = source.TotalsRowFormatId;
                            output.HeaderRowBorderFormatId = source.HeaderRowBorderFormatId;
                            output.TableBorderFormatId = source.TableBorderFormatId;
                            output.ShowHeaderRow = source.ShowHeaderRow;
                            output.TotalsRowBorderFormatId = source.TotalsRowBorderFormatId;
                            output.HeaderRowStyleName = source.HeaderRowStyleName;
                            output.DataStyleName = source.DataStyleName;
                            output.TotalsRowStyleName = source.TotalsRowStyleName;
                            output.TableType = source.TableType;
                            output.InsertRow = source.InsertRow;
                            output.InsertRowShift = source.InsertRowShift;
                            output.Published = source.Published;
                            output.ConnectionId = source.ConnectionId;
                            output.IsQueryTable = source.IsQueryTable;
                            output.AltText = source.AltText;
                            output.ConnectionId = source.ConnectionId;
                            output.AltTextSummary = source.AltTextSummary;
                            output.ShowAutoFilter = source.ShowAutoFilter;
                            output.ExtensionData = source.ExtensionData;
                            // The filter is cloned for the new table, and columns are copied by
                            // index over the source's column count; Refresh runs after everything
                            // is set.
                            output.AutoFilter = source.AutoFilter.CloneFor(output);
                            for (int n = 0; n < source.Columns.Count; n++)
                            {
                                Core.Table.TableColumn newColumn = output.Columns[n];
                                Core.Table.TableColumn oldColumn = source.Columns[n];
                                newColumn.CopyFrom(oldColumn);
                            }
                            output.Refresh();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the target's pivot tables with clones of the source's. Only the top-left cell
        /// is mapped through rootLayout, and the clone is moved there, so its DataRange is read
        /// after the move. The target data range is unmerged before values and number formats are
        /// pasted from the source data range.
        /// </summary>
        void CopyPivotTables(Worksheet3 targetSheet)
        {
            PivotSheet workbookData = (PivotSheet)targetSheet.Conditions;
            workbookData.Tables.Clear();
            foreach (PivotTableModel item in ((Worksheet2)this.sourceSheet).Conditions.Tables)
            {
                CalcOperand cv = new CalcOperand();
                cv.Add(new CellRange5(item.TopRow, item.LeftCol, 1, 1));
                CellRange5 target = rootLayout.CollectRanges(cv, true, null).Bounds;
                PivotTableModel table2 = item.Clone();
                table2.TopRow = target.Row;
                table2.LeftCol = target.Column;
                ((DocumentBase)table2).Parent = null;
                table2.Host = targetSheet;
                workbookData.Tables.Add(table2);
                ((Worksheet2)targetSheet).Unmerge(new List<CellRange5>() { table2.DataRange });
                ((Worksheet2)this.sourceSheet).Copy(item.DataRange, table2.DataRange, (Worksheet2)targetSheet, PasteType.Values | PasteType.NumberFormats);
            }
        }

        /// <summary>
        /// Copies conditional formats whose ranges map to at least one target cell; rules that map
        /// to nothing are dropped. The clone takes the mapped ranges. The formulas of cell-value
        /// rules (up to two) and of blank-or-error rules are rebased from the old bounds' top-left
        /// to the new bounds' top-left; other rule kinds keep their formulas.
        /// </summary>
        private void CopyConditionalFormats(Worksheet3 targetSheet)
        {
            foreach (IValueRow item in ((Worksheet2)this.sourceSheet).PivotTables.Rules)
            {
                if (item is ConditionalFormat2 shape)
                {
                    CalcOperand loc = rootLayout.CollectRanges(shape.Range, true, null);
                    if (!loc.IsEmpty)
                    {
                        ConditionalFormat2 c = shape.Clone();
                        c.Ranges = loc;
                        CellRange5 newPos = loc.Bounds;
                        CellRange5 oldPos = shape.Range.Bounds;
                        if (c is CellValueRule arrow)
                        {
                            if (arrow.Formulas != null)
                            {
                                if (arrow.Formulas.Count >= 1)
                                    this.ShiftConditionalFormats(arrow.Formulas[0], oldPos, newPos, targetSheet);
                                if (arrow.Formulas.Count >= 2)
                                    this.ShiftConditionalFormats(arrow.Formulas[1], oldPos, newPos, targetSheet);
                            }
                        }
                        if (c is BlankOrErrorRule arrow2)
                        {
                            if (arrow2.Formula != null)
                            {
                                this.ShiftConditionalFormats(arrow2.Formula, oldPos, newPos, targetSheet);
                            }
                        }
                        ((Worksheet2)targetSheet).PivotTables.Rules.Add(c);
                    }
                }

            }
        }

        /// <summary>
        /// Copies the sheet auto filter when the source has one. The target's mode is switched on
        /// even if the filter range maps to nothing; only when it maps somewhere are the range,
        /// dirty state, filter columns, definition and flags copied. The range becomes the bounding
        /// box of all mapped ranges, and the cloned definition is reparented to the target filter.
        /// </summary>
        private void CopyAutoFilter(Worksheet3 targetSheet)
        {
            var sheetBase = ((Worksheet2)this.sourceSheet).Hyperlinks;
            if (sheetBase.AutoFilterMode)
            {
                var af1 = ((Worksheet2)targetSheet).Hyperlinks;
                af1.AutoFilterMode = true;

                var af0 = sheetBase.AutoFilter;
                var pane = new CalcOperand();
                pane.Add(af0.Range);
                var paneToChange = rootLayout.CollectRanges(pane, true, null);
                if (!paneToChange.IsEmpty)
                {
                    var af = af1.AutoFilter;
                    af.Range = paneToChange.Bounds;
                    af.IsDirty = af0.IsDirty;

                    if (af0.Items != null)
                    {
                        af.Items = new List<FilterColumn>();
                        foreach (var i in af0.Items)
                        {
                            af.Items.Add(i.Clone());
                        }
                    }
                    if (af0.Definition != null)
                    {
                        af.Definition = af0.Definition.Clone();
                        ((DocumentBase)af.Definition).Parent = af;
                    }
                    if (af0.Flags != null)
                    {
                        af.Flags = af0.Flags.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Rebases each cell reference in formulaValue from the old range to the new one. A
        /// relative part is stored from the formula's base, so adding oldRange's top-left gives the
        /// source cell. That single cell is resolved through rootLayout and the first result is
        /// taken. Relative parts are then stored from newRange's top-left, and a range keeps its
        /// original height and width. E.g. relative row 2 with oldRange at row 5 gives source row
        /// 7; if it resolves to row 20 and newRange starts at row 15, row 5 is stored, and a 3-row
        /// range ends at 7. References that do not resolve stay unchanged.
        /// </summary>
        public void ShiftConditionalFormats(ValidationValue formulaValue, CellRange5 oldRange, CellRange5 newRange, Worksheet3 targetSheet)
        {
            FormulaArrayContext formulas = (FormulaArrayContext)formulaValue.GetParsedFormula(targetSheet.Formulas);
            if (formulas != null)
            {
                foreach (CellReferenceToken formula in formulas.GetNodes<CellReferenceToken>())
                {
                    CellReference refer = formula.Reference;
                    CellReference target = new CellReference();
                    target.StartRow = refer.IsRowRelative ? refer.StartRow + oldRange.Row : refer.StartRow;
                    target.StartColumn = refer.IsColumnRelative ? refer.StartColumn + oldRange.Column : refer.StartColumn;
                    target.SheetName = refer.SheetName;
                    target.Flags = CellReferenceFlags.Row | CellReferenceFlags.Column;

                    var targetList = this.rootLayout.ResolveReferences(null, target, false, false, false);
                    if (targetList.Count > 0)
                    {
                        target = targetList[0];

                        // The size is captured before the starts are rewritten below.
                        int h = refer.RowCount;
                        int w = refer.ColumnCount;
                        refer.StartRow = refer.IsRowRelative ? target.StartRow - newRange.Row : target.StartRow;
                        refer.StartColumn = refer.IsColumnRelative ? target.StartColumn - newRange.Column : target.StartColumn;
                        if ((refer.Flags & CellReferenceFlags.Range) == CellReferenceFlags.Range)
                        {
                            refer.EndRow = refer.IsLastRowRelative ? target.StartRow + h - 1 - newRange.Row : target.StartRow + h - 1;
                            refer.EndColumn = refer.IsLastColumnRelative ? target.StartColumn + w - 1 - newRange.Column : target.StartColumn + w - 1;
                        }
                        formula.Reference = refer;
                    }
                }
                // The formula's base moves to the new top-left, to match the rebased references, and the
                // formula is stored again as text from there.
                formulaValue.Row = newRange.Row;
                formulaValue.Column = newRange.Column;
                formulaValue.SetFormula(formulas, targetSheet.Formulas);
            }
        }

        /// <summary>
        /// Rebuilds each source sparkline group on the target. It returns at once when no region
        /// was marked IsSelected, and then no group is copied. Each sparkline's location is mapped
        /// through rootLayout. For every mapped cell that has a selected region at that key, one
        /// sparkline is added per repeat slice (nested layout) or per region, with its data
        /// reference resolved against that region. A group is added even if it gets no sparklines.
        /// </summary>
        private void CopySparklines(Worksheet3 targetSheet)
        {
            if (this.cellLayouts.Count == 0)
            {
                return;
            }
            foreach (SparklineGroup c in ((SparklineGroupCollection)this.sourceSheet.SparklineGroups).Groups)
            {
                SparklineGroup sheetToChange = c.CloneTo(targetSheet.SparklineGroups as SparklineGroupCollection);
                sheetToChange.Sparklines.Clear();
                foreach (Sparkline2 item in c.Sparklines)
                {
                    CalcOperand p1 = new CalcOperand();
                    p1.Add(item.Range);
                    CalcOperand changedPn = rootLayout.CollectRanges(p1, true, null);
                    // CellReference is a value type here, since it is used as CellReference?
                    // elsewhere, so orgV is a copy and renaming its sheet leaves item.Cell
                    // unchanged. A reference to no sheet or to the source sheet counts as local,
                    // and a named one is renamed to the target sheet.
                    CellReference orgV = item.Cell;
                    bool sameContainerRef = false;
                    if (orgV.SheetName == null || this.sourceSheet.Name == orgV.SheetName)
                    {
                        sameContainerRef = true;
                        if (orgV.SheetName != null)
                        {
                            orgV.SheetName = targetSheet.Name;
                        }
                        
                    }
                    var referTemp = orgV;
                    // Absolute position of the data reference, found by adding the sparkline's own
                    // cell to each relative part. E.g. a relative start row of -3 for a sparkline
                    // at row 10 gives row 7.
                    CellReference shifted = new CellReference();
                    shifted.StartRow = referTemp.IsRowRelative ? referTemp.StartRow + item.Range.Row : referTemp.StartRow;
                    shifted.StartColumn = referTemp.IsColumnRelative ? referTemp.StartColumn + item.Range.Column : referTemp.StartColumn;
                    shifted.EndRow = referTemp.IsLastRowRelative ? referTemp.EndRow + item.Range.Row : referTemp.EndRow;
                    shifted.EndColumn = referTemp.IsLastColumnRelative ? referTemp.EndColumn + item.Range.Column : referTemp.EndColumn;
                    foreach (CellRun subP in changedPn)
                    {
                        for (int m = subP.Start; m < subP.End; m++)
                        {
                            foreach (IndexSpan pp in subP.Spans)
                            {
                                for (int n = pp.Start; n < pp.End; n++)
                                {
                                    if (this.cellLayouts.TryGetValue((n, m), out List<TemplateRegion> hits))
                                    {
                                        foreach (TemplateRegion hit in hits)
                                        {
                                            if (hit.RowOffset == n && hit.ColumnOffset == m)
                                            {
                                                if (hit.NestedLayout != null)
                                                {
                                                    for (int l = 0; l < hit.NestedLayout.Count; l++)
                                                    {
                                                        RangeSlice sr = new RangeSlice(hit, l, 1);
                                                        var fv = sr.ExpandReferences(shifted, false, false, sameContainerRef);
                                                        if (fv.Count > 0)
                                                        {
                                                            Sparkline2 formula = item.Clone(null);
                                                            formula.Range = new CellRange5(n, m, 1, 1);
                                                            formula.Cell = BuildSparklineReference(referTemp, n, m, fv);
                                                            sheetToChange.Sparklines.Add(formula);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    var list = hit.ResolveReferences(null, shifted, false, false, sameContainerRef);
                                                    if (list.Count > 0)
                                                    {
                                                        Sparkline2 formula = item.Clone(null);
                                                        formula.Range = new CellRange5(n, m, 1, 1);
                                                        formula.Cell = BuildSparklineReference(referTemp, n, m, list);
                                                        sheetToChange.Sparklines.Add(formula);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                (targetSheet.SparklineGroups as SparklineGroupCollection).Groups.Add(sheetToChange);
            }
        }

        /// <summary>
        /// Builds the new data reference from the union of resolved ranges. Relative parts are
        /// stored relative to the sparkline cell (row, column).
        /// </summary>
        private static CellReference BuildSparklineReference(CellReference dataReference, int row, int column, List<CellReference> references)
        {
            // result starts as a copy of dataReference, keeping its sheet name and flags.
            CellReference result = dataReference;
             // lo becomes the bounding box of every resolved reference.
             CellRange5 lo = new CellRange5(references[0].StartRow, references[0].StartColumn, references[0].RowCount, references[0].ColumnCount);
             foreach (CellReference i in references)
             {
                 lo.ExpandTo(new CellRange5(i.StartRow, i.StartColumn, i.RowCount, i.ColumnCount));
             }

             result.StartRow = dataReference.IsRowRelative ? lo.Row - row: lo.Row;
             result.StartColumn = dataReference.IsColumnRelative ? lo.Column - column: lo.Column;
             // A multi-row data reference keeps its own last-row relativity. A single-row one may
             // now span several rows, so its end follows the start's relativity and, when
             // relative, gets LastRowIsRelative to match; columns follow the same rule.
             if (dataReference.RowCount > 1)
             {
                 result.EndRow = dataReference.IsLastRowRelative ? lo.Row + lo.RowCount - 1 - row: lo.Row + lo.RowCount - 1;
             }
             else
             {
                 result.EndRow = dataReference.IsRowRelative ? lo.Row + lo.RowCount - 1 - row: lo.Row + lo.RowCount - 1;
                 if (dataReference.IsRowRelative)
                     result.Flags |= CellReferenceFlags.LastRowIsRelative;
             }
             if (dataReference.ColumnCount > 1)
             {
                 result.EndColumn = dataReference.IsLastColumnRelative ? lo.Column + lo.ColumnCount - 1 - column: lo.Column + lo.ColumnCount - 1;
             }
             else
             {
                 result.EndColumn = dataReference.IsColumnRelative ? lo.Column + lo.ColumnCount - 1 - column : lo.Column + lo.ColumnCount - 1;
                 if (dataReference.IsColumnRelative)
                     result.Flags |= CellReferenceFlags.LastColumnIsRelative;
             }

             // A box both taller and wider than one cell is cut to one line: a sparkline below the
             // box keeps one column, otherwise one row. E.g. take a data reference relative in
             // every part, lo covering rows 2 to 4 and columns 1 to 3, and the sparkline at row
             // 10, column 5. The start becomes -8, -4; row 10 lies below row 4, so EndColumn
             // becomes StartColumn, -4.
             if (result.RowCount > 1 && result.ColumnCount > 1)
             {
                 if (row > lo.Row + lo.RowCount - 1)
                 {
                     if (result.IsColumnRelative == result.IsLastColumnRelative)
                     {
                         result.EndColumn = result.StartColumn;
                     }
                     else
                     {
                         result.EndColumn = result.IsColumnRelative ? lo.Column : (lo.Column - column);
                     }
                 }
                 else
                 {
                     if (result.IsRowRelative == result.IsLastRowRelative)
                     {
                         result.EndRow = result.StartRow;
                     }
                     else
                     {
                         result.EndRow = result.IsRowRelative ? lo.Row : (lo.Row - row);
                     }
                 }
             }
             return result;
        }

        /// <summary>
        /// For each tracked region, takes the bounding box of its filled rectangles and reads the
        /// sheet at the bottom-right cell, then at each further repeat Step * j past it along the
        /// layout direction. E.g. EndRow 4 with Step 3 and Count 3 in direction V gives rows 4, 7
        /// and 10. A box starting at row 0 skips the value reads, and one starting at column 0
        /// skips the formula reads.
        /// </summary>
        private void RefreshTrackedCells(Worksheet3 targetSheet)
        {
            if (this.trackedRanges.Count == 0)
            {
                return;
            }
            foreach (KeyValuePair<TemplateRegion, CalcOperand> i in this.trackedRanges)
            {
                CellRange5 changedPn = i.Value.Bounds;
                if (changedPn.Row != 0)
                {
                    targetSheet.GetCellValue(changedPn.EndRow, changedPn.EndColumn);
                    if (i.Key.NestedLayout != null)
                    {
                        for (int j = 1; j < i.Key.NestedLayout.Count; j++)
                        {
                            int r = changedPn.EndRow;
                            int c = changedPn.EndColumn;
                            if (i.Key.NestedLayout.Direction == ExpansionDirection.V)
                            {
                                r = changedPn.EndRow + i.Key.NestedLayout.Step * j;
                            }
                            else
                            {
                                c = changedPn.EndColumn + i.Key.NestedLayout.Step * j;
                            }
                            targetSheet.GetCellValue(r, c);
                        }
                    }
                }
                if (changedPn.Column != 0)
                {
                    targetSheet.GetCellFormula(changedPn.EndColumn, changedPn.EndRow);
                    if (i.Key.NestedLayout != null)
                    {
                        for (int j = 1; j < i.Key.NestedLayout.Count; j++)
                        {
                            int r = changedPn.EndRow;
                            int c = changedPn.EndColumn;
                            if (i.Key.NestedLayout.Direction == ExpansionDirection.V)
                            {
                                r = changedPn.EndRow + i.Key.NestedLayout.Step * j;
                            }
                            else
                            {
                                c = changedPn.EndColumn + i.Key.NestedLayout.Step * j;
                            }
                            targetSheet.GetCellFormula(c, r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies data validations whose ranges map to at least one target cell. The clone's
        /// formulas are rebased from the source rule's bounds to the mapped bounds, and then its
        /// ranges become the mapped ones.
        /// </summary>
        private void CopyDataValidations(Worksheet3 targetSheet)
        {
            foreach (DataValidationRule item in ((DataValidationList)this.sourceSheet.DataValidations).Rules)
            {
                CalcOperand p = rootLayout.CollectRanges(item.Ranges.ToGrid(), true, null);
                if (!p.IsEmpty)
                {
                    DataValidationRule clone = item.Clone();
                    if (clone.Formula1 != null)
                        ShiftConditionalFormats(clone.Formula1, item.Range.ToGrid().Bounds, p.Bounds, targetSheet);
                    if (clone.Formula2 != null)
                        ShiftConditionalFormats(clone.Formula2, item.Range.ToGrid().Bounds, p.Bounds, targetSheet);

                    clone.Ranges = CellRangeList.FromGrid(p);
                    ((DataValidationList)targetSheet.DataValidations).Rules.Add(clone);
                }
            }
        }

        /// <summary>
        /// Gathers tagged regions into tableLayouts. Regions of defined elements are not recorded,
        /// only their children are visited. Container regions pass on to the children of linked
        /// groups, skipping Overwrite ones. Any other region with a Tag is recorded before its
        /// children are visited.
        /// </summary>
        private void CollectTables(TemplateRegion templateRegion)
        {
            if (templateRegion.Element.IsDefined)
            {
                foreach (TemplateRegion item in templateRegion.Children)
                {
                    this.CollectTables(item);
                }
                return;
            }
            if (templateRegion.Element.FillMode == FillMode2.Container)
            {
                foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> kvp in templateRegion.LinksByElement)
                {
                    if (kvp.Key.FillMode != FillMode2.Overwrite)
                    {
                        foreach (LayoutGroup item2 in kvp.Value)
                        {
                            foreach (TemplateRegion item3 in item2.Children)
                            {
                                this.CollectTables(item3);
                            }
                        }
                    }
                }
                return;
            }
            string key = templateRegion.Element.Tag;
            if (key != null)
            {
                if (!this.tableLayouts.TryGetValue(key, out Tuple<List<TemplateRegion>, UniqueList<ReportNode>> output))
                {
                    output = new Tuple<List<TemplateRegion>, UniqueList<ReportNode>>(new List<TemplateRegion>(), new UniqueList<ReportNode>());
                    this.tableLayouts[key] = output;
                }
                output.Item1.Add(templateRegion);
                output.Item2.TryAdd(templateRegion.Element);
            }
            foreach (TemplateRegion i in templateRegion.Children)
            {
                this.CollectTables(i);
            }
        }

        /// <summary>
        /// Fills a group's regions in order, passing the same shared accumulators to each.
        /// </summary>
        private void FillGroup(LayoutGroup group, Worksheet3 targetSheet, List<LayoutGroup> shapeGroups, CellRefSet deletedRows, CellRefSet deletedColumns, CalcOperand activeXRanges, bool allowCellEdit, CancellationToken cancellationToken, bool copyFeatures, List<PictureInfo.PictureSource> pictures)
        {
            foreach (TemplateRegion item in group.Children)
            {
                this.FillRegion(item, targetSheet, shapeGroups, deletedRows, deletedColumns, activeXRanges, allowCellEdit, cancellationToken, copyFeatures, pictures);
            }
        }

        /// <summary>
        /// Fills one region and, recursively, its linked groups; the region is marked Filled first,
        /// so one reached through several links is written once. Defined elements only copy the
        /// worksheet template and recurse. Placement-limited regions may be recorded as deleted
        /// instead. Containers defer Overwrite groups and recurse into the rest. Any other region
        /// writes styles, content, formula, cell type, one-time attachments and then its links, and
        /// a Parent region finally repeats its block.
        /// </summary>
        private void FillRegion(TemplateRegion templateRegion, Worksheet3 targetSheet, List<LayoutGroup> shapeGroups, CellRefSet deletedRows, CellRefSet deletedColumns, CalcOperand activeXRanges, bool allowCellEdit, CancellationToken cancellationToken, bool copyFeatures, List<PictureInfo.PictureSource> pictures)
        {
            if (templateRegion.Bounds == ExpandState.Filled) return;
            templateRegion.Bounds = ExpandState.Filled;
            // Cancellation is checked once per region, after the Filled mark.
            cancellationToken.ThrowIfCancellationRequested();

            if (templateRegion.Element.IsDefined)
            {
                // The element's worksheet template is mapped and then moved by the region's
                // position minus the mapped anchor. E.g. an anchor mapped to row 3 with the region
                // at row 10 moves it down 7 rows.
                if (templateRegion.rangeMapper != null)
                {
                    int left = templateRegion.rangeMapper.rowMap.Map(templateRegion.Element.RowIndex);
                    int top = templateRegion.rangeMapper.columnMap.Map(templateRegion.Element.ColumnIndex);
                    TemplateSpread.TemplateRegion i2 = templateRegion.Element.Worksheet.Duplicate();
                    i2.ApplyTemplateScope(templateRegion.rangeMapper);
                    i2.ShiftAll(templateRegion.Row - left, templateRegion.Column - top);
                    this.targetRegion.CopyFrom(i2);
                }
                foreach (LayoutGroup m in templateRegion.Links)
                {
                    this.FillGroup(m, targetSheet, shapeGroups, deletedRows, deletedColumns, activeXRanges, allowCellEdit, cancellationToken, copyFeatures, pictures);
                }
                return;
            }

            // A FirstPage region appears only on the sheet region with Ordinal 0, and a LastPage
            // region only on the one whose Ordinal is Binding.Row - 1; e.g. with Binding.Row 3,
            // only Ordinal 2 keeps it. Elsewhere the region is not filled, and its origin range is
            // recorded by Sizing: DeleteColumns into activeXRanges, DeleteRows into deletedRows,
            // anything else into deletedColumns. When no sheet region is found, the region is
            // filled.
            if (templateRegion.Element.Placement != PlacementMode.None)
            {
                TemplateRegion top3 = this.FindSheetRegion(templateRegion);
                if (top3 != null && (templateRegion.Element.Placement == PlacementMode.FirstPage && top3.Ordinal != 0 || templateRegion.Element.Placement == PlacementMode.LastPage && top3.Ordinal != top3.Binding.Row - 1))
                {
                    CellRange5 item2 = new CellRange5(templateRegion.Origin.Row, templateRegion.Origin.Column, templateRegion.Origin.RowCount, templateRegion.Origin.ColumnCount);
                    if (templateRegion.Element.Sizing == NoRepeatAction.DeleteColumns)
                    {
                        activeXRanges.Add(item2);
                        return;
                    }
                    if (templateRegion.Element.Sizing == NoRepeatAction.DeleteRows)
                    {
                        deletedRows.Add(item2.Row, item2.RowCount);
                        return;
                    }
                    deletedColumns.Add(item2.Column, item2.ColumnCount);
                    return;
                }
            }

            // Overwrite groups are only queued here and filled after the whole pass; other groups
            // are filled now.
            if (templateRegion.Element.FillMode == FillMode2.Container)
            {
                foreach (KeyValuePair<ReportNode, IList<LayoutGroup>> keyValuePair in templateRegion.LinksByElement)
                {
                    if (keyValuePair.Key.FillMode == FillMode2.Overwrite)
                    {
                        foreach (LayoutGroup item3 in keyValuePair.Value)
                        {
                            shapeGroups.Add(item3);
                        }
                    }
                    else
                    {
                        foreach (LayoutGroup item4 in keyValuePair.Value)
                        {
                            this.FillGroup(item4, targetSheet, shapeGroups, deletedRows, deletedColumns, activeXRanges, allowCellEdit, cancellationToken, copyFeatures, pictures);
                        }
                    }
                }
                return;
            }
            // The region's offsets and spans place every write below.
            int key = templateRegion.RowOffset;
            int key2 = templateRegion.ColumnOffset;
            int rowSpan = templateRegion.RowSpan;
            int columnSpan = templateRegion.ColumnSpan;
            // The element's Ordinal is stored at the top-left cell through ShiftMerges; the
            // per-cell pass below may replace it for multi-cell regions.
            this.targetRegion.ShiftMerges(key, key2, templateRegion.Element.Ordinal);
            CellRange5 region = new CellRange5(key, key2, rowSpan, columnSpan);
            // Element.Region grows to cover every rectangle the element was filled at.
            if (templateRegion.Element.Region.IsEmpty)
            {
                templateRegion.Element.Region = region;
            }
            else
            {
                templateRegion.Element.Region.ExpandTo(region);
            }
            // Multi-cell regions may need pictures cleared, repeated content, and a style index
            // for every cell.
            if (region.RowCount > 1 || region.ColumnCount > 1)
            {
                // Pictures are cleared when the region keeps the element's own size, and always
                // for GroupMode.Merge.
                if (region.RowCount == templateRegion.Element.RowSpan && region.ColumnCount == templateRegion.Element.ColumnSpan || templateRegion.Element.Border == GroupMode.Merge)
                {
                    this.targetRegion.ClearPictures(region);
                }
                // When a Repeat or Normal element grows vertically by a whole multiple of its
                // height, the region is handled as copies of it. E.g. RowSpan 2 in a 6-row region
                // gives 3 copies, the extra ones at key + 2 and key + 4. Repeat writes the content
                // into each copy, while Normal only clears their pictures.
                if ((templateRegion.Element.Border == GroupMode.Repeat || templateRegion.Element.Border == GroupMode.Normal) && templateRegion.Element.Direction == ExpansionDirection.V && region.RowCount > templateRegion.Element.RowSpan && region.RowCount % templateRegion.Element.RowSpan == 0)
                {
                    this.FillRepeatedCell(templateRegion, key, key2);
                    int repeatCount = region.RowCount / templateRegion.Element.RowSpan;
                    for (int n = 1; n < repeatCount; n++)
                    {
                        int num = key + n * templateRegion.Element.RowSpan;
                        if (templateRegion.Element.Border == GroupMode.Repeat)
                        {
                            if (templateRegion.Element.Items != null && !templateRegion.Element.HasSpan)
                            {
                                this.targetRegion.SetDataCell(num, key2, this.sourceRegion.GetDataCell(templateRegion.Element.RowIndex, templateRegion.Element.ColumnIndex));
                            }
                            else
                            {
                                this.targetRegion.SetDataValue(num, key2, templateRegion.Content);
                            }
                        }
                        this.FillRepeatedCell(templateRegion, num, key2);
                    }
                }
                else if ((templateRegion.Element.Border == GroupMode.Repeat || templateRegion.Element.Border == GroupMode.Normal) && templateRegion.Element.Direction == ExpansionDirection.H && region.ColumnCount > templateRegion.Element.ColumnSpan && region.ColumnCount % templateRegion.Element.ColumnSpan == 0)
                {
                    // Horizontal counterpart, stepping by the element's ColumnSpan.
                    this.FillRepeatedCell(templateRegion, key, key2);
                    int repeatCount = region.ColumnCount / templateRegion.Element.ColumnSpan;
                    for (int n = 1; n < repeatCount; n++)
                    {
                        int num = key2 + n * templateRegion.Element.ColumnSpan;
                        if (templateRegion.Element.Border == GroupMode.Repeat)
                        {
                            if (templateRegion.Element.Items != null && !templateRegion.Element.HasSpan)
                            {
                                this.targetRegion.SetDataCell(key, num, this.sourceRegion.GetDataCell(templateRegion.Element.RowIndex, templateRegion.Element.ColumnIndex));
                            }
                            else
                            {
                                this.targetRegion.SetDataValue(key, num, templateRegion.Content);
                            }
                        }
                        this.FillRepeatedCell(templateRegion, key, num);
                    }
                }
                // Every target cell takes the style index of a source cell. Rows map one to one up
                // to the element's second-to-last row, further rows reuse that row, and the
                // region's last row takes the element's last row. E.g. element rows 5 to 7 filled
                // into a 6-row region from row 20 map as 5, 6, 6, 6, 6, 7. Columns map the same
                // way, and Math.Max keeps one-row elements on their first row.
                for (int n = region.StartRow; n < region.EndRow; n++)
                {
                    int num = templateRegion.Element.RowIndex + n - region.StartRow;
                    if (num >= templateRegion.Element.EndRow - 1)
                    {
                        if (n == region.EndRow - 1)
                        {
                            num = templateRegion.Element.EndRow - 1;
                        }
                        else
                        {
                            num = Math.Max(templateRegion.Element.RowIndex, templateRegion.Element.EndRow - 2);
                        }
                    }
                    for (int num2 = region.StartColumn; num2 < region.EndColumn; num2++)
                    {
                        int num3 = templateRegion.Element.ColumnIndex + num2 - region.StartColumn;
                        if (num3 >= templateRegion.Element.EndColumn - 1)
                        {
                            if (num2 == region.EndColumn - 1)
                            {
                                num3 = templateRegion.Element.EndColumn - 1;
                            }
                            else
                            {
                                num3 = Math.Max(templateRegion.Element.ColumnIndex, templateRegion.Element.EndColumn - 2);
                            }
                        }
                        this.targetRegion.ShiftMerges(n, num2, this.sourceSheet.GetStyleIndex(num, num3));
                    }
                }
            }
            // Content is written in one of four ways: a picture when the element has a Size; text
            // without its first character for strings of IsLast elements; the whole source cell
            // when the element has Items and no span; otherwise the plain value. Null and DBNull
            // write nothing.
            if (templateRegion.Content != null && !(templateRegion.Content is DBNull))
            {
                if (templateRegion.Element.Size != null)
                {
                    // Pictures are only queued here; WriteToSheet adds them after the fill.
                    this.AddCellPicture(targetSheet, pictures, templateRegion.Element, templateRegion.Content, key, key2, rowSpan, columnSpan);
                }
                else if (templateRegion.Content is string text && templateRegion.Element.IsLast)
                {
                    this.targetRegion.SetDataText(key, key2, text.Substring(1), true, true, new bool?(templateRegion.Element.IsFirst));
                }
                else if (templateRegion.Element.Items != null && !templateRegion.Element.HasSpan)
                {
                    this.targetRegion.SetDataCell(key, key2, this.sourceRegion.GetDataCell(templateRegion.Element.RowIndex, templateRegion.Element.ColumnIndex));
                }
                else
                {
                    this.targetRegion.SetDataValue(key, key2, templateRegion.Content);
                }
            }
            // Outside Excel mode the element's formula is cloned and expanded against this region,
            // leaving Document as it was.
            if (templateRegion.Element.Context != null)
            {
                FormulaArrayContext formula = templateRegion.Element.Context.Document;
                if (this.Options.ParserMode != ParserMode.Excel)
                {
                    formula = formula.Clone();
                    bool only = templateRegion.Element.Context.AllowDuplicates;
                    formula.RootNode = templateRegion.Expand(formula.RootNode, templateRegion, true, true, only, this.Options.ExpandFormulas, true).First<FormulaToken>();
                }
                ParsedFormula position = new ParsedFormula();
                position.StartIndex = key;
                position.EndIndex = key2;
                // ParsedFormula carries the target row in StartIndex and the column in EndIndex;
                // the formula text is produced for that cell.
                string value = FormulaParser.ToFormulaString(formula, position);
                this.targetRegion.SetDataText(key, key2, value, false, true, null);
            }

            // IsEnabled regions record each filled rectangle for RefreshTrackedCells, and
            // IsSelected regions register under their offsets for CopySparklines.
            if (templateRegion.Element.IsEnabled)
            {
                CalcOperand value2;
                if (!this.trackedRanges.TryGetValue(templateRegion, out value2))
                {
                    value2 = new CalcOperand();
                    this.trackedRanges.Add(templateRegion, value2);
                }
                value2.Add(new CellRange5(key, key2, rowSpan, columnSpan));
            }
            if (templateRegion.Element.IsSelected)
            {
                List<TemplateRegion> list2;
                if (!this.cellLayouts.TryGetValue((templateRegion.RowOffset, templateRegion.ColumnOffset), out list2))
                {
                    list2 = new List<TemplateRegion>();
                    this.cellLayouts.Add((templateRegion.RowOffset, templateRegion.ColumnOffset), list2);
                }
                list2.Add(templateRegion);
            }
            // copyFeatures becomes the isExternal flag that CopyDrawing checks before copying
            // comments and slicers.
            this.CollectDrawings(templateRegion, copyFeatures, pictures);
            // AllowEditInCell is set on the shared element style before CreateCellType runs. An
            // empty Value is filled from the content: bool types parse it, and text that fails to
            // parse gives false; image types keep no value; list types also take the content as
            // Text.
            if (templateRegion.Element.Style != null)
            {
                templateRegion.Element.Style.AllowEditInCell = allowCellEdit;
                string value3 = (templateRegion.Content == null) ? null : templateRegion.Content.ToString();
                CellFormat2 cellType = templateRegion.Element.Style.CreateCellType();
                cellType.Kind = targetSheet.ResolveKind(cellType.Kind);
                if (cellType.Value == null)
                {
                    if (cellType is BoolCellFormat)
                    {
                        bool s;
                        bool.TryParse(value3, out s);
                        cellType.Value = s;
                    }
                    else if (!(cellType is ImageCellFormat))
                    {
                        cellType.Value = value3;
                    }
                }
                if (cellType is ListCellFormat)
                {
                    ListCellFormat listType = cellType as ListCellFormat;
                    listType.Text = value3;
                    if (listType.Inner != null && listType.Inner.Kind == null)
                    {
                        listType.Inner.Kind = targetSheet.ResolveKind(null);
                    }
                }
                ((Worksheet2)targetSheet).RowStyles.Cells.Add(templateRegion.Row, templateRegion.Column, cellType);
            }
            // Same worksheet template copy as for defined elements above.
            if (templateRegion.rangeMapper != null)
            {
                int left2 = templateRegion.rangeMapper.rowMap.Map(templateRegion.Element.RowIndex);
                int top2 = templateRegion.rangeMapper.columnMap.Map(templateRegion.Element.ColumnIndex);
                TemplateSpread.TemplateRegion i3 = templateRegion.Element.Worksheet.Duplicate();
                i3.ApplyTemplateScope(templateRegion.rangeMapper);
                i3.ShiftAll(templateRegion.Row - left2, templateRegion.Column - top2);
                this.targetRegion.CopyFrom(i3);
            }
            // Payload, Formula, Filter, CellStyle and Hyperlink each attach at most once per
            // element. The element's flag is set after the first region writes it, so later
            // regions of the same element add nothing. The hyperlink clone is narrowed to the
            // top-left cell.
            if (!templateRegion.Element.IsDirty && templateRegion.Element.Payload != null)
            {
                ((Worksheet2)targetSheet).RowOptions.Cells.Add(key, key2, templateRegion.Element.Payload);
                templateRegion.Element.IsDirty = true;
            }
            if (!templateRegion.Element.IsSubtotal && templateRegion.Element.Formula != null)
            {
                ((Worksheet2)targetSheet).CellTexts.Cells.Add(key, key2, templateRegion.Element.Formula);
                templateRegion.Element.IsSubtotal = true;
            }
            if (!templateRegion.Element.IsExcluded && templateRegion.Element.Filter != null)
            {
                ((Worksheet2)targetSheet).CellStyles.Cells.Add(key, key2, templateRegion.Element.Filter);
                templateRegion.Element.IsExcluded = true;
            }
            if (!templateRegion.Element.IsBlank && templateRegion.Element.CellStyle != null)
            {
                ((Worksheet2)targetSheet).CellTypes.Cells.Add(key, key2, templateRegion.Element.CellStyle);
                templateRegion.Element.IsBlank = true;
            }
            if (!templateRegion.Element.IsCollapsed && templateRegion.Element.Hyperlink != null)
            {
                Hyperlink2 link = templateRegion.Element.Hyperlink.Clone();
                link.Range = new CellRange5(key, key2, 1, 1);
                ((Worksheet2)targetSheet).Names.Add(link);
                templateRegion.Element.IsCollapsed = true;
            }
            // Linked groups are filled only after this region's own cell is complete.
            foreach (LayoutGroup k in templateRegion.Links)
            {
                this.FillGroup(k, targetSheet, shapeGroups, deletedRows, deletedColumns, activeXRanges, allowCellEdit, cancellationToken, copyFeatures, pictures);
            }
            // A Parent region repeats its block. The ranges are this region, its children and
            // their mapped worksheet template ranges. With more than one repeat, RepeatRegion
            // copies them Count - 1 times, Step apart along the element's direction, and
            // FillRepeatedValues then writes each repeat's values.
            if (templateRegion.Element.Relation == NodeRelation.Parent)
            {
                CalcOperand ranges = new CalcOperand();
                this.CollectRegionRanges(templateRegion, ranges);
                foreach (TemplateRegion item in templateRegion.Children)
                {
                    this.CollectRegionRanges(item, ranges);
                }
                if (templateRegion.NestedLayout.Count > 1)
                {
                    if (templateRegion.Element.Direction == ExpansionDirection.V)
                    {
                        this.targetRegion.RepeatRegion(ranges, templateRegion.NestedLayout.Step, templateRegion.NestedLayout.Count - 1, true, this.targetRegion);
                    }
                    else
                    {
                        this.targetRegion.RepeatRegion(ranges, templateRegion.NestedLayout.Step, templateRegion.NestedLayout.Count - 1, false, this.targetRegion);
                    }
                }
                this.FillRepeatedValues(templateRegion, ranges, targetSheet, pictures);
                foreach (TemplateRegion item in templateRegion.Children)
                {
                    this.FillRepeatedValues(item, ranges, targetSheet, pictures);
                }
            }
        }

        /// <summary>
        /// Queues an embedded picture fitted into a cell range, unless every row or every column of
        /// the range is hidden. Byte content is used as it is, with type png. Other content is read
        /// as text whose part after the last comma is Base64, with the type taken from the text;
        /// text without a comma is decoded whole. Width and left come in pixels from column widths,
        /// and height and top from row sums.
        /// </summary>
        private void AddCellPicture(Worksheet3 targetSheet, List<PictureInfo.PictureSource> pictures, ReportNode node, object cellContent, int firstRow, int firstColumn, int rowSpan, int columnSpan)
        {
            if (!IsRangeHidden(targetSheet, firstRow, firstColumn, rowSpan, columnSpan))
            {
                byte[] array = null;
                string text = "png";
                ExtentInfo x = node.Size;
                if (cellContent is byte[])
                {
                    array = (byte[])cellContent;
                }
                else
                {
                    string text2 = cellContent.ToString();
                    int num = text2.LastIndexOf(",", StringComparison.Ordinal);
                    array = Convert.FromBase64String(text2.Substring(num + 1));
                    text = DataUriHelper.GetImageType(text2);
                }

                double value = targetSheet.GetColumnWidthInUnits(RenderTarget.Screen, firstColumn, columnSpan, false);
                value = FontMetrics.PointsToPixels(value, -1);

                double value2 = targetSheet.GetRowSum(firstRow, rowSpan, false);

                double value3 = targetSheet.GetColumnWidthInUnits(RenderTarget.Screen, 0, firstColumn, false);
                value3 = FontMetrics.PointsToPixels(value3, -1);

                double value4 = targetSheet.GetRowSum(0, firstRow, false);

                int num9 = node.Ordinal;
                if (num9 < 0)
                {
                    num9 = 0;
                }

                // Alignment comes from the workbook style at the element's Ordinal, with negative
                // values treated as 0.
                AlignmentInfo alignment = (targetSheet.Charts as SheetModel).GetWorkbookStyle(num9).Alignment;

                (targetSheet.Charts as SheetModel).SetMergeIndex(firstRow, firstColumn, this.targetRegion.GetMergeIndex(firstRow, firstColumn));

                // The merge index is stored on the sheet cell before the format is read; the
                // widest border edge then sets the inset.
                CellFormat4 format = (CellFormat4)targetSheet.GetValueOrBlank(firstRow, firstColumn, true, true, true);
                double num10 = 0d;
                if (format.Border != null)
                {
                    double num11 = GetBorderWidth(format.Border.Left);
                    double num12 = GetBorderWidth(format.Border.Right);
                    double num13 = GetBorderWidth(format.Border.Top);
                    double num14 = GetBorderWidth(format.Border.Bottom);
                    num10 = Math.Max(Math.Max(num11, num12), Math.Max(num13, num14));
                }              

                // A width or height that is not above 0 becomes the cell size minus the inset on
                // both sides. IsFixed always uses that box and scales the image's pixel size into
                // it through FitSizeToBounds.
                if (x.Width <= 0d)
                {
                    x.Width = value - 2d * num10;
                }
                if (x.Height <= 0d)
                {
                    x.Height = value2 - 2d * num10;
                }
                if (x.IsFixed)
                {
                    x.Width = value - 2d * num10;
                    x.Height = value2 - 2d * num10;
                    double num15 = 0d;
                    double num17 = 0d;
                    using (MemoryStream stream = new MemoryStream(array))
                    {
                        GrapeCity.Documents.Drawing.Image image = GrapeCity.Documents.Drawing.Image.FromStream(stream, false, 0);
                        num15 = FontMetrics.PointsToPixels(image.Width, -1);
                        num17 = FontMetrics.PointsToPixels(image.Height, -1);
                    }

                    ExtentInfo x2 = x;
                    ExtentInfo x3 = x;
                    ValueTuple<double, double> imageScale = Worksheet2.FitSizeToBounds(num15, num17, x.Width, x.Height);

                    x2.Width = imageScale.Item1;
                    x3.Height = imageScale.Item2;
                }

                // Item1 of the aligned offsets moves the picture down and Item2 moves it right,
                // both measured from the range's top-left.
                Tuple<double, double> tuple = Worksheet2.ComputeAlignedOffsets(x.Width, x.Height, value, value2, alignment, num10);
                double item = tuple.Item1;
                double item2 = tuple.Item2;
                pictures.Add(new PictureInfo.EmbeddedPicture
                {
                    Data = array,
                    FileName = text,
                    Left = value3 + item2,
                    Top = value4 + item,
                    Width = x.Width,
                    Height = x.Height
                });
            }
        }

        /// <summary>
        /// Clears pictures over one element-sized block at row b, column c; a single-cell element
        /// clears nothing.
        /// </summary>
        public void FillRepeatedCell(LayoutItem2 a, int b, int c)
        {
            if (a.Element.RowSpan > 1 || a.Element.ColumnSpan > 1)
            {
                this.targetRegion.ClearPictures(new CellRange5(b, c, a.Element.RowSpan, a.Element.ColumnSpan));
            }
        }

        /// <summary>
        /// Adds the region's rectangle and, when it has a range mapper, the worksheet template's
        /// ranges, mapped and moved by the same shift FillRegion applies.
        /// </summary>
        private void CollectRegionRanges(TemplateRegion templateRegion, CalcOperand regionRanges)
        {
            regionRanges.Add(new CellRange5(templateRegion.RowOffset, templateRegion.ColumnOffset, templateRegion.RowSpan, templateRegion.ColumnSpan));
            if (templateRegion.rangeMapper != null)
            {
                CalcOperand v = templateRegion.Element.Worksheet.RangeSet.ToCollection();
                v = templateRegion.rangeMapper.MapRegions(v);
                int left = templateRegion.rangeMapper.rowMap.Map(templateRegion.Element.RowIndex);
                int top = templateRegion.rangeMapper.columnMap.Map(templateRegion.Element.ColumnIndex);
                v.Offset(templateRegion.Row - left, templateRegion.Column - top);
                regionRanges.AddRange(v);
            }
        }

        /// <summary>
        /// Writes each repeat's value at the cell NestedLayout gives for it, then the formula and
        /// the cell types. Values follow FillRegion's four ways, and null and DBNull values are
        /// skipped. For IsLast strings, repeat 0 is written as text and its data span is kept;
        /// later repeats reuse that span through ShiftData.
        /// </summary>
        private void FillRepeatedValues(TemplateRegion region, CalcOperand ranges, Worksheet3 targetSheet, List<PictureInfo.PictureSource> pictures)
        {
            int k = region.RowOffset;
            int l = region.ColumnOffset;
            int rowSpan = region.RowSpan;
            int columnSpan = region.ColumnSpan;
            int num = 0;
            for (int i = 0; i < region.NestedLayout.Count; i++)
            {
                object obj = region.NestedLayout.GetValue(i);
                if (obj != null && !(obj is DBNull))
                {
                    int num2 = region.NestedLayout.GetRow(i);
                    int num3 = region.NestedLayout.GetColumn(i);
                    if (region.Element.Size != null)
                    {
                        this.AddCellPicture(targetSheet, pictures, region.Element, obj, num2, num3, rowSpan, columnSpan);
                    }
                    else if (obj is string text && region.Element.IsLast)
                    {
                        if (i == 0)
                        {
                            this.targetRegion.SetDataText(num2, num3, text.Substring(1), true, true, new bool?(region.Element.IsFirst));
                            num = this.targetRegion.GetDataSpan(num2, num3);
                        }
                        else
                        {
                            this.targetRegion.ShiftData(num2, num3, num);
                        }
                    }
                    else if (region.Element.Items != null && !region.Element.HasSpan)
                    {
                        this.targetRegion.SetDataCell(num2, num3, this.sourceRegion.GetDataCell(region.Element.RowIndex, region.Element.ColumnIndex));
                    }
                    else
                    {
                        this.targetRegion.SetDataValue(num2, num3, obj);
                    }
                }
            }
            // In Excel mode the formula is always shared. Otherwise it is expanded first and
            // shared only when CanShareFormula allows. A shared formula is written once at the
            // region's offsets and spread with ShiftData over FormulaCount repeats. An unshared
            // one is rebuilt for each repeat by AdjustFormula and written at the region's offsets
            // plus that repeat's offsets.
            if (region.Element.Context != null)
            {
                FormulaArrayContext formula = region.Element.Context.Document;
                bool flag = true;
                if (this.Options.ParserMode != ParserMode.Excel)
                {
                    formula = formula.Clone();
                    bool only = region.Element.Context.AllowDuplicates;
                    formula.RootNode = region.Expand(formula.RootNode, region, true, true, only, this.Options.ExpandFormulas, true).First<FormulaToken>();
                    flag = this.CanShareFormula(formula, region.NestedLayout.Direction, ranges, region.RowOffset, region.ColumnOffset);
                }
                ParsedFormula position = new ParsedFormula();
                position.StartIndex = k;
                position.EndIndex = l;
                string vp = FormulaParser.ToFormulaString(formula, position);
                this.targetRegion.SetDataText(k, l, vp, false, true, new bool?(region.Element.IsFirst));
                if (flag)
                {
                    num = this.targetRegion.GetDataSpan(k, l);
                    for (int j = 1; j < region.NestedLayout.FormulaCount; j++)
                    {
                        int num2 = region.NestedLayout.GetRow(j);
                        int num3 = region.NestedLayout.GetColumn(j);
                        this.targetRegion.ShiftData(num2, num3, num);
                    }
                }
                else
                {
                    for (int j = 1; j < region.NestedLayout.FormulaCount; j++)
                    {
                        int num4 = region.NestedLayout.GetRowOffset(j);
                        int num5 = region.NestedLayout.GetColumnOffset(j);
                        FormulaArrayContext formula2 = this.AdjustFormula(formula, region.NestedLayout.Direction, ranges, region.RowOffset, region.ColumnOffset, num4, num5);
                        ParsedFormula position2 = new ParsedFormula();
                        position2.StartIndex = k + num4;
                        position2.EndIndex = l + num5;
                        string vp2 = FormulaParser.ToFormulaString(formula2, position2);
                        this.targetRegion.SetDataText(position2.StartIndex, position2.EndIndex, vp2, false, true, new bool?(region.Element.IsFirst));
                    }
                }
            }
            // Cell types are built for repeats from 1 on, with values set as in FillRegion, which
            // writes the type for repeat 0 at the region's own cell.
            if (region.Element.Style != null)
            {
                for (int m = 1; m < region.NestedLayout.Count; m++)
                {
                    object obj2 = region.NestedLayout.GetValue(m);
                    string value = (obj2 == null) ? null : obj2.ToString();
                    CellFormat2 cellType = region.Element.Style.CreateCellType();
                    cellType.Kind = targetSheet.ResolveKind(cellType.Kind);
                    if (cellType.Value == null)
                    {
                        if (cellType is BoolCellFormat)
                        {
                            bool s;
                            bool.TryParse(value, out s);
                            cellType.Value = s;
                        }
                        else if (!(cellType is ImageCellFormat))
                        {
                            cellType.Value = value;
                        }
                    }
                    if (cellType is ListCellFormat)
                    {
                        ListCellFormat listType = cellType as ListCellFormat;
                        listType.Text = value;
                        if (listType.Inner != null && listType.Inner.Kind == null)
                        {
                            listType.Inner.Kind = targetSheet.ResolveKind(null);
                        }
                    }
                    ((Worksheet2)targetSheet).RowStyles.Cells.Add(region.NestedLayout.GetRow(m), region.NestedLayout.GetColumn(m), cellType);
                }
            }
        }

        /// <summary>
        /// Decides whether one formula text can serve every repeat. Along the expansion axis, each
        /// relative reference must land inside the repeated ranges and each absolute one outside
        /// them, and a range's end is checked the same way. References without a part on that axis
        /// are ignored. E.g. in direction V with rowOffset 10, a relative start row of 1 lands on
        /// row 11 and must be inside, while an absolute reference to row 0 must lie outside.
        /// </summary>
        private bool CanShareFormula(FormulaArrayContext formula, ExpansionDirection direction, CalcOperand ranges, int rowOffset, int columnOffset)
        {
            if (direction == ExpansionDirection.V)
            {
                foreach (var item in formula.GetNodes<CellReferenceToken>())
                {
                    if (item.Reference.HasRow)
                    {
                        int num = item.Reference.IsRowRelative ? item.Reference.StartRow + rowOffset : item.Reference.StartRow;
                        int num2 = item.Reference.IsColumnRelative ? item.Reference.StartColumn + columnOffset : item.Reference.StartColumn;
                        if (item.Reference.IsRowRelative)
                        {
                            if (!ranges.Contains(num, num2))
                            {
                                return false;
                            }
                        }
                        else if (ranges.Contains(num, num2))
                        {
                            return false;
                        }
                        if (item.Reference.IsRange)
                        {
                            int x = item.Reference.IsLastRowRelative ? item.Reference.EndRow + rowOffset : item.Reference.EndRow;
                            int y = item.Reference.IsLastColumnRelative ? item.Reference.EndColumn + columnOffset : item.Reference.EndColumn;
                            if (item.Reference.IsLastRowRelative)
                            {
                                if (ranges.Contains(x, y))
                                {
                                    continue;
                                }
                                return false;
                            }
                            else if (ranges.Contains(x, y))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var item in formula.GetNodes<CellReferenceToken>())
                {
                    if (item.Reference.HasColumn)
                    {
                        int num = item.Reference.IsRowRelative ? item.Reference.StartRow + rowOffset : item.Reference.StartRow;
                        int num2 = item.Reference.IsColumnRelative ? item.Reference.StartColumn + columnOffset : item.Reference.StartColumn;
                        if (item.Reference.IsColumnRelative)
                        {
                            if (!ranges.Contains(num, num2))
                            {
                                return false;
                            }
                        }
                        else if (ranges.Contains(num, num2))
                        {
                            return false;
                        }
                        if (item.Reference.IsRange)
                        {
                            int x = item.Reference.IsLastRowRelative ? item.Reference.EndRow + rowOffset : item.Reference.EndRow;
                            int y = item.Reference.IsLastColumnRelative ? item.Reference.EndColumn + columnOffset : item.Reference.EndColumn;
                            if (item.Reference.IsLastColumnRelative)
                            {
                                if (ranges.Contains(x, y))
                                {
                                    continue;
                                }
                                return false;
                            }
                            else if (ranges.Contains(x, y))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Works on a clone, so the shared formula is left unchanged. Relative references outside
        /// the repeated ranges are rebased against the current repeat's row (rowOffset +
        /// repeatRowOffset), which keeps them pointing at the same absolute cell. Fixed references
        /// inside the ranges are set to their absolute position.
        /// </summary>
        private FormulaArrayContext AdjustFormula(FormulaArrayContext formula, ExpansionDirection direction, CalcOperand ranges, int rowOffset, int columnOffset, int repeatRowOffset, int repeatColumnOffset)
        {
            // E.g. in direction V, rowOffset 10 and repeatRowOffset 3 give row 13. A relative
            // start row of -5 lands on row 5, outside the ranges, and becomes 5 - 13 = -8, which
            // from row 13 still reaches row 5.
            formula = formula.Clone();
            if (direction == ExpansionDirection.V)
            {
                int num = rowOffset + repeatRowOffset;
                foreach (var item in formula.GetNodes<CellReferenceToken>())
                {
                    if (item.Reference.HasRow)
                    {
                        int num2 = item.Reference.IsRowRelative ? item.Reference.StartRow + rowOffset : item.Reference.StartRow;
                        int num3 = item.Reference.IsColumnRelative ? item.Reference.StartColumn + columnOffset : item.Reference.StartColumn;
                        if (item.Reference.IsRowRelative)
                        {
                            if (!ranges.Contains(num2, num3))
                            {
                                item.Reference.StartRow = num2 - num;
                            }
                        }
                        else if (ranges.Contains(num2, num3))
                        {
                            item.Reference.StartRow = num2;
                        }
                        if (item.Reference.IsRange)
                        {
                            int x = item.Reference.IsLastRowRelative ? item.Reference.EndRow + rowOffset : item.Reference.EndRow;
                            int y = item.Reference.IsLastColumnRelative ? item.Reference.EndColumn + columnOffset : item.Reference.EndColumn;
                            if (item.Reference.IsLastRowRelative)
                            {
                                if (!ranges.Contains(x, y))
                                {
                                    item.Reference.EndRow = x - num;
                                }
                            }
                            else if (ranges.Contains(x, y))
                            {
                                item.Reference.EndRow = x;
                            }
                        }
                    }
                }
            }
            else
            {
                // Column counterpart, measured from columnOffset + repeatColumnOffset.
                int num4 = columnOffset + repeatColumnOffset;
                foreach (var item in formula.GetNodes<CellReferenceToken>())
                {
                    if (item.Reference.HasColumn)
                    {
                        int num2 = item.Reference.IsRowRelative ? item.Reference.StartRow + rowOffset : item.Reference.StartRow;
                        int num3 = item.Reference.IsColumnRelative ? item.Reference.StartColumn + columnOffset : item.Reference.StartColumn;
                        if (item.Reference.IsColumnRelative)
                        {
                            if (!ranges.Contains(num2, num3))
                            {
                                item.Reference.StartColumn = num3 - num4;
                            }
                        }
                        else if (ranges.Contains(num2, num3))
                        {
                            item.Reference.StartColumn = num3;
                        }
                        if (item.Reference.IsRange)
                        {
                            int x = item.Reference.IsLastRowRelative ? item.Reference.EndRow + rowOffset : item.Reference.EndRow;
                            int y = item.Reference.IsLastColumnRelative ? item.Reference.EndColumn + columnOffset : item.Reference.EndColumn;
                            if (item.Reference.IsLastColumnRelative)
                            {
                                if (!ranges.Contains(x, y))
                                {
                                    item.Reference.EndColumn = y - num4;
                                }
                            }
                            else if (ranges.Contains(x, y))
                            {
                                item.Reference.EndColumn = y;
                            }
                        }
                    }
                }
            }
            return formula;
        }

        /// <summary>
        /// Keeps the element's drawings for this region, dropping charts unless the region is first
        /// in its chain. It queues a linked picture source for the region even if every drawing was
        /// dropped; isExternal travels with that source to CopyDrawing.
        /// </summary>
        private void CollectDrawings(TemplateRegion templateRegion, bool isExternal, List<PictureInfo.PictureSource> pictures)
        {
            if (templateRegion.Element.Drawings != null)
            {
                List<Shape2> list = new List<Shape2>();
                foreach (var item in templateRegion.Element.Drawings)
                {
                    if (!(item is ChartShape) || this.IsFirstInChain(templateRegion))
                    {
                        list.Add(item);
                    }
                }
                templateRegion.Drawings = list;
                pictures.Add(new PictureInfo.LinkedPicture(templateRegion, isExternal));
            }
        }

        /// <summary>
        /// Reports whether the region is the first child of its parent link at every level up to a
        /// worksheet-level element, following both Upper and Lower. A missing parent link gives
        /// false, while null and worksheet-level regions give true. The loop body returns on its
        /// first pass unless it stops at a worksheet-level element.
        /// </summary>
        private bool IsFirstInChain(TemplateRegion templateRegion)
        {
            while (templateRegion != null)
            {
                if (templateRegion.Element is SheetScope || templateRegion.Element.NodeType == ScopeLevel.Worksheet)
                {
                    break;
                }
                LayoutGroup parent = templateRegion.ParentLink;
                if (parent == null)
                {
                    return false;
                }
                if (parent.Children.Count == 0 || !object.ReferenceEquals(parent.Children[0], templateRegion))
                {
                    return false;
                }
                bool result = this.IsFirstInChain(templateRegion.Upper);
                bool result2 = this.IsFirstInChain(templateRegion.Lower);
                return result & result2;
            }
            return true;
        }

        /// <summary>
        /// Copies one drawing to the target for each place the region was filled: one clone per
        /// repeat at that repeat's cell in nested layouts, else one at the region's cell.
        /// IsCopyingShapes stays on while cloning. Chart clones are kept for RestoreChartShapes; a
        /// repeat adds an entry only when it produced charts, while the single case always adds
        /// one.
        /// </summary>
        private void CopyDrawing(Worksheet3 targetSheet, TemplateRegion region, bool isExternal, Shape2 shape)
        {
            Worksheet2 sheet = (Worksheet2)targetSheet;
            if (shape is CommentShape2)
            {
                // Comments and slicers are copied only when isExternal is set, and only once per element:
                // the flag is cleared after the first copy.
                if (!isExternal || !region.Element.IsLocked)
                {
                    return;
                }
                region.Element.IsLocked = false;
            }
            if (shape is ThreadedCommentShape)
            {
                if (!isExternal || !region.Element.IsPrinting)
                {
                    return;
                }
                region.Element.IsPrinting = false;
            }
            if (shape is SlicerShape)
            {
                if (!isExternal || !region.Element.IsRepeatable)
                {
                    return;
                }
                region.Element.IsRepeatable = false;
            }
            if (shape is TableSlicerShape)
            {
                if (!isExternal || !region.Element.IsFrozen)
                {
                    return;
                }
                region.Element.IsFrozen = false;
            }
            targetSheet.Workbook.CellMap.IsCopyingShapes = true;
            if (region.NestedLayout != null)
            {
                for (int i = 0; i < region.NestedLayout.Count; i++)
                {
                    int num = region.NestedLayout.GetRow(i);
                    int num2 = region.NestedLayout.GetColumn(i);
                    List<ChartShape> list = new List<ChartShape>();
                    CloneShape(region, num, num2, shape, sheet, list);
                    if (list.Count > 0)
                    {
                        this.chartShapes.Add(new RangeSlice(region, i, 1), list);
                    }
                }
            }
            else
            {
                int row = region.Row;
                int column = region.Column;
                List<ChartShape> list2 = new List<ChartShape>();
                CloneShape(region, row, column, shape, sheet, list2);
                this.chartShapes.Add(new RangeSlice(region), list2);
            }
            targetSheet.Workbook.CellMap.IsCopyingShapes = false;
        }

        /// <summary>
        /// Clones one drawing to the target, moved so that it keeps its offset from the element's
        /// first row and column. Returns false when there is neither a clone nor a same-named
        /// target shape. Each clone's name takes the element's report suffix, and ReportNumber is
        /// incremented after each clone. E.g. a shape at TopRow 7 on an element whose FirstRow is
        /// 5, cloned for row 20, lands at row 22.
        /// </summary>
        private static bool CloneShape(TemplateRegion templateRegion, int row, int column, Shape2 sourceShape, Worksheet2 targetSheet, List<ChartShape> charts)
        {
            Shape2 shape = sourceShape.CloneForSheet(targetSheet);
            if (shape == null)
            {
                // When CloneForSheet returns null, an existing shape with the same name on the target is
                // used instead.
                shape = targetSheet.Shapes.FindShapeByName(sourceShape.Name);
            }
            if (shape == null)
            {
                return false;
            }
            shape.Name = templateRegion.Element.WithReportSuffix(sourceShape.Name);
            templateRegion.Element.ReportNumber++;
            if (shape is CommentShape2)
            {
                // Comments are moved to the clone's row and column with their size kept and
                // registered with the target; threaded comments are moved the same way.
                LegacyComment comment = (shape as CommentShape2).Comment as LegacyComment;
                if (comment != null)
                {
                    CellRange5 h = comment.Range;
                    comment.Range = new CellRange5(row, column, h.RowCount, h.ColumnCount);
                    targetSheet.Comments.Add(comment);
                }
            }
            if (shape is ThreadedCommentShape)
            {
                CommentThread thread = (shape as ThreadedCommentShape).CommentThread as CommentThread;
                if (thread != null)
                {
                    CellRange5 o = thread.Range;
                    thread.Range = new CellRange5(row, column, o.RowCount, o.ColumnCount);
                }
            }
            shape.TopRow = row + shape.TopRow - templateRegion.Element.FirstRow;
            shape.LeftColumn = column + shape.LeftColumn - templateRegion.Element.FirstColumn;
            // MoveAndSize shapes move both corners and recompute everything from them. Other
            // shapes keep the source size and recompute position and bottom-right from the new
            // anchors.
            if (shape.PlacementOption == Placement.MoveAndSize)
            {
                shape.BottomRow = row + shape.BottomRow - templateRegion.Element.FirstRow;
                shape.RightColumn = column + shape.RightColumn - templateRegion.Element.FirstColumn;
                shape.RecalculateAll();
            }
            else
            {
                shape.Width = sourceShape.Width;
                shape.Height = sourceShape.Height;
                shape.RecalculatePositionFromAnchors();
                shape.RecalculateBottomRight();
            }
            // Picture crops take the final shape size.
            if (shape.PictureFormat != null)
            {
                shape.PictureFormat.Crop.PictureHeight = shape.Height;
                shape.PictureFormat.Crop.PictureWidth = shape.Width;
            }
            targetSheet.Shapes.AddShapeInternal(shape);
            if (shape.Type == ShapeType.Chart)
            {
                charts.Add(shape as ChartShape);
            }
            return true;
        }

        /// <summary>
        /// Points a chart clone's series at the target cells of rangeSlice. The series count is
        /// captured first, so series added here are not visited. When the name reference resolves
        /// to slices of a repeated chain, the first such slice keeps the original series and each
        /// further slice gets a new series built from its model. dictionary records which series
        /// belongs to which slice.
        /// </summary>
        private void RemapChartSeries(Worksheet3 targetSheet, RangeSlice rangeSlice, ChartShape chartShape)
        {
            SeriesCollection2 group = chartShape.Core.SeriesCollection;
            int count = group.Count;
            for (int i = 0; i < count; i++)
            {
                ChartSeries series = group[i];
                Dictionary<RangeSlice, ChartSeries> dictionary = new Dictionary<RangeSlice, ChartSeries>();
                CellReference? nameRef = series.NameReference;
                if (nameRef != null)
                {
                    CellReference value = series.NameReference.Value;
                    // A name reference to no sheet or to the chart's own sheet is treated as local
                    // when resolving.
                    bool flag = value.SheetName == null || value.SheetName == chartShape.Worksheet?.Name;
                    var list = rangeSlice.ResolveReference(value, false, flag);
                    bool flag2 = true;
                    foreach (RangeSlice c2 in list)
                    {
                        if (c2 != null)
                        {
                            if (c2.Cell.Upper != null || c2.Cell.Lower != null)
                            {
                                CellReference firstValue = c2.ExpandReferences(value, false, false, flag).First();
                                if (flag2)
                                {
                                    flag2 = false;
                                    series.NameReference = firstValue;
                                    string POriginForCache = firstValue.ToR1C1String(null, null);
                                    series.SetNameFormula(POriginForCache, true);
                                    dictionary.Add(c2, series);
                                }
                                else
                                {
                                    // New series get PlotOrder and IndexOverride -1 and are
                                    // appended after the counted range.
                                    ChartSeries series2 = new ChartSeries(group, null, null, -1);
                                    DataLabelsBase model = series.BuildModel(targetSheet.Workbook, false);
                                    // A series model of this version keeps no link to the series it was built from, so nothing is detached before the new series takes it.
                                    series2.baf(model, targetSheet.Workbook);
                                    series2.PlotOrder = -1;
                                    series2.IndexOverride = -1;
                                    group.Items.Add(series2);
                                    series2.NameReference = firstValue;
                                    string POriginForCache2 = firstValue.ToR1C1String(null, null);
                                    series2.SetNameFormula(POriginForCache2, true);
                                    dictionary.Add(c2, series2);
                                }
                            }
                        }
                    }
                }
                // Category references, with no per-slice series: each reference is expanded
                // against the whole slice and the list is replaced. If the first expansion yields
                // fewer references than the series had, the remaining ones are expanded and added,
                // and the loop stops after the rewrite. With per-slice series, each one's list is
                // replaced by the expansion against its own slice. ii is checked against the live
                // count because the list is replaced inside the loop.
                if (series.CategoryReferences != null && series.CategoryReferences.Count > 0)
                {
                    var iiCount = series.CategoryReferences.Count;
                    for (var ii = 0; ii < iiCount; ii++)
                    {
                        if (ii < series.CategoryReferences.Count)
                        {
                            CellReference yca = series.CategoryReferences[ii];
                            if (dictionary.Count == 0)
                            {
                                bool flag3 = yca.SheetName == null || yca.SheetName == chartShape.Worksheet?.Name;
                                var list2 = rangeSlice.ExpandReferences(yca, false, false, flag3);
                                var flag4 = false;
                                if (list2.Count < iiCount)
                                {
                                    for (var iii = 1; iii < iiCount; iii++)
                                    {
                                        var temp = series.CategoryReferences[iii];
                                        flag3 = temp.SheetName == null || temp.SheetName == chartShape.Worksheet?.Name;
                                        list2.AddRange(rangeSlice.ExpandReferences(temp, false, false, flag3));
                                    }
                                    flag4 = true;
                                }
                                series.CategoryReferences.Clear();
                                series.CategoryReferences.AddRange(list2);
                                var POriginForCache3 = ChartConverter.ToFormula(series.CategoryReferences, true);
                                series.SetXValuesFormula(POriginForCache3, true);
                                if (flag4)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                foreach (var keyValuePair in dictionary)
                                {
                                    RangeSlice key = keyValuePair.Key;
                                    ChartSeries value3 = keyValuePair.Value;
                                    bool flag5 = yca.SheetName == null || yca.SheetName == chartShape.Worksheet?.Name;
                                    var list3 = key.ExpandReferences(yca, false, false, flag5);
                                    value3.CategoryReferences.Clear();
                                    value3.CategoryReferences.AddRange(list3);
                                    var POriginForCache3 = ChartConverter.ToFormula(value3.CategoryReferences, true);
                                    value3.SetXValuesFormula(POriginForCache3, true);
                                }
                            }
                        }
                    }
                }
                // Value references follow the same rules as category references.
                if (series.ValueReferences != null && series.ValueReferences.Count > 0)
                {
                    var iiCount = series.ValueReferences.Count;
                    for (var ii = 0; ii < iiCount; ii++)
                    {
                        if (ii < series.ValueReferences.Count)
                        {
                            CellReference yca = series.ValueReferences[ii];
                            if (dictionary.Count == 0)
                            {
                                bool flag3 = yca.SheetName == null || yca.SheetName == chartShape.Worksheet?.Name;
                                var list2 = rangeSlice.ExpandReferences(yca, false, false, flag3);
                                var flag4 = false;
                                if (list2.Count < iiCount)
                                {
                                    for (var iii = 1; iii < iiCount; iii++)
                                    {
                                        var temp = series.ValueReferences[iii];
                                        flag3 = temp.SheetName == null || temp.SheetName == chartShape.Worksheet?.Name;
                                        list2.AddRange(rangeSlice.ExpandReferences(temp, false, false, flag3));
                                    }
                                    flag4 = true;
                                }
                                series.ValueReferences.Clear();
                                series.ValueReferences.AddRange(list2);
                                var POriginForCache3 = ChartConverter.ToFormula(series.ValueReferences, true);
                                series.SetValuesFormula(POriginForCache3, true);
                                if (flag4)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                foreach (var keyValuePair in dictionary)
                                {
                                    RangeSlice key = keyValuePair.Key;
                                    ChartSeries value3 = keyValuePair.Value;
                                    bool flag5 = yca.SheetName == null || yca.SheetName == chartShape.Worksheet?.Name;
                                    var list3 = key.ExpandReferences(yca, false, false, flag5);
                                    value3.ValueReferences.Clear();
                                    value3.ValueReferences.AddRange(list3);
                                    var POriginForCache3 = ChartConverter.ToFormula(value3.ValueReferences, true);
                                    value3.SetValuesFormula(POriginForCache3, true);
                                }
                            }
                        }
                    }
                }
                // Bubble size references follow the same rules as category references.
                if (series.BubbleSizeReferences != null && series.BubbleSizeReferences.Count > 0)
                {
                    var iiCount = series.BubbleSizeReferences.Count;
                    for (var ii = 0; ii < iiCount; ii++)
                    {
                        if (ii < series.BubbleSizeReferences.Count)
                        {
                            CellReference yca = series.BubbleSizeReferences[ii];
                            if (dictionary.Count == 0)
                            {
                                bool flag3 = yca.SheetName == null || yca.SheetName == chartShape.Worksheet?.Name;
                                var list2 = rangeSlice.ExpandReferences(yca, false, false, flag3);
                                var flag4 = false;
                                if (list2.Count < iiCount)
                                {
                                    for (var iii = 1; iii < iiCount; iii++)
                                    {
                                        var temp = series.BubbleSizeReferences[iii];
                                        flag3 = temp.SheetName == null || temp.SheetName == chartShape.Worksheet?.Name;
                                        list2.AddRange(rangeSlice.ExpandReferences(temp, false, false, flag3));
                                    }
                                    flag4 = true;
                                }
                                series.BubbleSizeReferences.Clear();
                                series.BubbleSizeReferences.AddRange(list2);
                                var POriginForCache3 = ChartConverter.ToFormula(series.BubbleSizeReferences, true);
                                series.SetBubbleSizesFormula(POriginForCache3, true);
                                if (flag4)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                foreach (var keyValuePair in dictionary)
                                {
                                    RangeSlice key = keyValuePair.Key;
                                    ChartSeries value3 = keyValuePair.Value;
                                    bool flag5 = yca.SheetName == null || yca.SheetName == chartShape.Worksheet?.Name;
                                    var list3 = key.ExpandReferences(yca, false, false, flag5);
                                    value3.BubbleSizeReferences.Clear();
                                    value3.BubbleSizeReferences.AddRange(list3);
                                    var POriginForCache3 = ChartConverter.ToFormula(value3.BubbleSizeReferences, true);
                                    value3.SetBubbleSizesFormula(POriginForCache3, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True for a null or empty list; false as soon as one node HasSpan.
        /// </summary>
        private bool HasNoSpans(List<ReportNode> a)
        {
            if (a == null || a.Count == 0)
            {
                return true;
            }
            foreach (ReportNode i in a)
            {
                if (i.HasSpan)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Bounding box of the regions' top-left cells, with each nested region extended by Step *
        /// Count along its direction. E.g. a region at row 4 with Step 1 and Count 5 in direction V
        /// reaches row 9. A null or empty list gives CellRange5.Empty.
        /// </summary>
        private CellRange5 GetTableBounds(List<TemplateRegion> tableRegions, Worksheet3 targetSheet)
        {
            if (tableRegions == null || tableRegions.Count == 0)
            {
                return CellRange5.Empty;
            }
            CellRange5 result = new CellRange5(tableRegions[0].Row, tableRegions[0].Column, 1, 1);
            foreach (TemplateRegion i in tableRegions)
            {
                result.ExpandTo(new CellRange5(i.Row, i.Column, 1, 1));
                if (i.NestedLayout != null)
                {
                    if (i.NestedLayout.Direction == ExpansionDirection.V)
                    {
                        result.ExpandTo(new CellRange5(i.Row + i.NestedLayout.Step * i.NestedLayout.Count, i.Column, 1, 1));
                    }
                    else
                    {
                        result.ExpandTo(new CellRange5(i.Row, i.Column + i.NestedLayout.Step * i.NestedLayout.Count, 1, 1));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Finds the worksheet-level region for a region. It first takes the first region that
        /// GetCellsForGroup returns for the Owner; failing that, it does a breadth-first search
        /// through Upper and Lower. Returns null when neither finds one.
        /// </summary>
        private TemplateRegion FindSheetRegion(TemplateRegion templateRegion)
        {
            if (templateRegion.Element.Owner != null)
            {
                List<TemplateRegion> list = WorkbookTemplateProcessor.GetCellsForGroup(templateRegion, templateRegion.Element.Owner);
                if (list.Count > 0)
                {
                    return list[0];
                }
            }
            Queue<TemplateRegion> queue = new Queue<TemplateRegion>();
            queue.Enqueue(templateRegion);
            while (queue.Count > 0)
            {
                templateRegion = queue.Dequeue();
                if (templateRegion.Element.NodeType == ScopeLevel.Worksheet)
                {
                    return templateRegion;
                }
                if (templateRegion.Upper != null)
                {
                    queue.Enqueue(templateRegion.Upper);
                }
                if (templateRegion.Lower != null)
                {
                    queue.Enqueue(templateRegion.Lower);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes an Overwrite group over the already filled sheet. With OverwriteWithFormat, the
        /// group's rectangle starts at the anchor's position moved by the element's content offset
        /// and loses its pictures. Each cell then takes the source merge index found by mapping its
        /// row through Margin and its column through Padding. Every child region is then
        /// overwritten, with the format flag passed down.
        /// </summary>
        private void FillOverwriteGroup(LayoutGroup layoutGroup, Worksheet3 targetSheet, List<PictureInfo.PictureSource> pictures)
        {
            TemplateRegion u = layoutGroup.HorizontalAnchor;
            if (u.Element.Background == FillMode.OverwriteWithFormat)
            {
                int num = u.Row + (u.Element.ContentBounds.Row - u.Element.RowIndex);
                int num2 = u.Column + (u.Element.ContentBounds.Column - u.Element.ColumnIndex);
                CellRange5 range = new CellRange5(num, num2, layoutGroup.GroupBounds.RowCount, layoutGroup.GroupBounds.ColumnCount);
                this.targetRegion.ClearPicturesIn(range);
                for (int i = 0; i < range.RowCount; i++)
                {
                    for (int j = 0; j < range.ColumnCount; j++)
                    {
                        int num3 = i + num;
                        int num4 = j + num2;
                        this.targetRegion.ShiftMerges(num3, num4, this.sourceRegion.GetMergeIndex(layoutGroup.Margin.OffsetMapper.ToContentOffset(i), layoutGroup.Padding.OffsetMapper.ToContentOffset(j)));
                    }
                }
            }
            foreach (TemplateRegion i2 in layoutGroup.Children)
            {
                this.FillOverwriteRegion(i2, targetSheet, u.Element.Background == FillMode.OverwriteWithFormat, pictures);
            }
        }

        /// <summary>
        /// Overwrites one region and its children. Unlike FillRegion, it has no Filled guard and no
        /// style, attachment or cell-type steps, and it clears the data range when Content is null.
        /// Strings starting with '=' go in as text without that sign. Drawings are queued with
        /// isExternal false, so comments and slicers are not copied from here. Children are
        /// overwritten before the Parent repeat, which copies blocks only when the format is kept.
        /// </summary>
        private void FillOverwriteRegion(TemplateRegion templateRegion, Worksheet3 targetSheet, bool withFormat, List<PictureInfo.PictureSource> pictures)
        {
            int num = templateRegion.Row;
            int num2 = templateRegion.Column;
            if (templateRegion.RowSpan > 1 || templateRegion.ColumnSpan > 1)
            {
                if (withFormat)
                {
                    this.targetRegion.ClearPictures(new CellRange5(num, num2, templateRegion.RowSpan, templateRegion.ColumnSpan));
                }
                else if (templateRegion.Element.Border == GroupMode.Repeat)
                {
                    // Repeated content applies only when the element's height equals its content
                    // bounds' height and the region is a whole multiple of it. E.g. RowSpan 2 over
                    // a 6-row region gives copies at num + 2 and num + 4, written only when
                    // Content is not null.
                    if (templateRegion.Element.Direction == ExpansionDirection.V && templateRegion.Element.RowSpan == templateRegion.Element.ContentBounds.RowCount && templateRegion.RowSpan > templateRegion.Element.RowSpan && templateRegion.RowSpan % templateRegion.Element.RowSpan == 0)
                    {
                        this.FillRepeatedCell(templateRegion, num, num2);
                        int num3 = templateRegion.RowSpan / templateRegion.Element.RowSpan;
                        for (int i = 1; i < num3; i++)
                        {
                            if (templateRegion.Content != null)
                            {
                                int num4 = num + i * templateRegion.Element.RowSpan;
                                if (templateRegion.Element.Items != null && !templateRegion.Element.HasSpan)
                                {
                                    this.targetRegion.SetDataCell(num4, num2, this.sourceRegion.GetDataCell(templateRegion.Element.RowIndex, templateRegion.Element.ColumnIndex));
                                }
                                else
                                {
                                    this.targetRegion.SetDataValue(num4, num2, templateRegion.Content);
                                }
                                this.FillRepeatedCell(templateRegion, num4, num2);
                            }
                        }
                    }
                    else if (templateRegion.Element.Direction == ExpansionDirection.H && templateRegion.Element.ColumnSpan == templateRegion.Element.ContentBounds.ColumnCount && templateRegion.ColumnSpan > templateRegion.Element.ColumnSpan && templateRegion.ColumnSpan % templateRegion.Element.ColumnSpan == 0)
                    {
                        this.FillRepeatedCell(templateRegion, num, num2);
                        int num5 = templateRegion.ColumnSpan / templateRegion.Element.ColumnSpan;
                        for (int j = 1; j < num5; j++)
                        {
                            if (templateRegion.Content != null)
                            {
                                int num6 = num2 + j * templateRegion.Element.ColumnSpan;
                                if (templateRegion.Element.Items != null && !templateRegion.Element.HasSpan)
                                {
                                    this.targetRegion.SetDataCell(num, num6, this.sourceRegion.GetDataCell(templateRegion.Element.RowIndex, templateRegion.Element.ColumnIndex));
                                }
                                else
                                {
                                    this.targetRegion.SetDataValue(num, num6, templateRegion.Content);
                                }
                                this.FillRepeatedCell(templateRegion, num, num6);
                            }
                        }
                    }
                }
            }
            if (templateRegion.Content != null)
            {
                if (templateRegion.Content is string text && text.StartsWith("="))
                {
                    this.targetRegion.SetDataText(num, num2, text.Substring(1), true, true, null);
                }
                else if (templateRegion.Element.Items != null && !templateRegion.Element.HasSpan)
                {
                    this.targetRegion.SetDataCell(num, num2, this.sourceRegion.GetDataCell(templateRegion.Element.RowIndex, templateRegion.Element.ColumnIndex));
                }
                else
                {
                    this.targetRegion.SetDataValue(num, num2, templateRegion.Content);
                }
            }
            else
            {
                this.targetRegion.ClearData(new CellRange5(num, num2, templateRegion.RowSpan, templateRegion.ColumnSpan));
            }
            if (templateRegion.Element.Context != null)
            {
                FormulaArrayContext formula = templateRegion.Element.Context.Document;
                if (this.Options.ParserMode != ParserMode.Excel)
                {
                    formula = formula.Clone();
                    bool only = templateRegion.Element.Context.AllowDuplicates;
                    formula.RootNode = templateRegion.Expand(formula.RootNode, templateRegion, true, true, only, this.Options.ExpandFormulas, true).First<FormulaToken>();
                }
                ParsedFormula position = new ParsedFormula();
                position.StartIndex = num;
                position.EndIndex = num2;
                string value = FormulaParser.ToFormulaString(formula, position);
                this.targetRegion.SetDataText(num, num2, value, false, true, null);
            }
            this.CollectDrawings(templateRegion, false, pictures);
            foreach (TemplateRegion item in templateRegion.Children)
            {
                this.FillOverwriteRegion(item, targetSheet, withFormat, pictures);
            }
            if (templateRegion.Element.Relation == NodeRelation.Parent)
            {
                CalcOperand ranges = new CalcOperand();
                this.CollectRegionRanges(templateRegion, ranges);
                foreach (TemplateRegion item in templateRegion.Children)
                {
                    this.CollectRegionRanges(item, ranges);
                }
                if (templateRegion.NestedLayout.Count > 1 && templateRegion.Element.Background == FillMode.OverwriteWithFormat)
                {
                    if (templateRegion.Element.Direction == ExpansionDirection.V)
                    {
                        this.targetRegion.RepeatRegion(ranges, templateRegion.NestedLayout.Step, templateRegion.NestedLayout.Count - 1, true, this.targetRegion);
                    }
                    else
                    {
                        this.targetRegion.RepeatRegion(ranges, templateRegion.NestedLayout.Step, templateRegion.NestedLayout.Count - 1, false, this.targetRegion);
                    }
                }
                this.FillRepeatedValues(templateRegion, ranges, targetSheet, pictures);
                foreach (TemplateRegion item in templateRegion.Children)
                {
                    this.FillRepeatedValues(item, ranges, targetSheet, pictures);
                }
            }
        }

        /// <summary>
        /// Recalculates the root with this writer as context when a root exists and its element is
        /// visible.
        /// </summary>
        public void NotifyParent(IList<CalcContext> a)
        {
            if (this.RootNode != null && this.RootNode.Element.IsVisible)
            {
                this.RootNode.Recalculate(this, a);
            }
        }

        /// <summary>
        /// Maps a border line style to the width AddCellPicture uses to inset pictures; styles not
        /// listed give 0.
        /// </summary>
        private static double GetBorderWidth(BorderEdge a)
        {
            double num = 0.0;
            switch (a.LineStyle)
            {
                case BorderLineStyle.None:
                case BorderLineStyle.Hair:
                    num = 0.15;
                    break;
                case BorderLineStyle.Dotted:
                case BorderLineStyle.Dashed:
                case BorderLineStyle.Thin:
                case BorderLineStyle.DashDot:
                case BorderLineStyle.DashDotDot:
                    num = 0.43;
                    break;
                case BorderLineStyle.MediumDashed:
                case BorderLineStyle.MediumDashDot:
                case BorderLineStyle.MediumDashDotDot:
                case BorderLineStyle.Medium:
                case BorderLineStyle.SlantDashDot:
                    num = 0.78;
                    break;
                case BorderLineStyle.Thick:
                    num = 1.1;
                    break;
                case BorderLineStyle.Double:
                    num = 1.13;
                    break;
            }
            return num;
        }

        /// <summary>
        /// True when every row or every column of the range is hidden. A count of 0 on either axis
        /// also counts as hidden, since the axis loop then finds no visible index.
        /// </summary>
        public static bool IsRangeHidden(Worksheet3 targetSheet, int firstRow, int firstColumn, int rowCount, int columnCount)
        {
            if (IsRangeHiddenInAxis(targetSheet, firstRow, rowCount, true) || IsRangeHiddenInAxis(targetSheet, firstColumn, columnCount, false))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// isRow defaults to false, so the call tests columns unless told otherwise.
        /// </summary>
        public static bool IsRangeHiddenInAxis(Worksheet3 targetSheet, int start, int count, bool isRow = false)
        {
            for (int i = 0; i < count; i++)
            {
                if (!targetSheet.IsHiddenAt(start + i, isRow))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Orders span entries by column, ascending; used to sort block indexes before chaining
        /// vertical gaps.
        /// </summary>
        private int CompareByColumn(int a, int b)
        {
            return this.spanLayout.Entries[a].Range.Column - this.spanLayout.Entries[b].Range.Column;
        }

        /// <summary>
        /// Orders span entries by row, ascending; used before chaining horizontal gaps.
        /// </summary>
        private int CompareByRow(int a, int b)
        {
            return this.spanLayout.Entries[a].Range.Row - this.spanLayout.Entries[b].Range.Row;
        }
    }
}
