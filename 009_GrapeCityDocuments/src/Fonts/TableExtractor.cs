/*
 * Rebuilds a table's grid and the text of its cells from a recognized page layout, in one of two
 * ways. ExtractTableFromModel starts from a given table definition: it assigns each text line of
 * the block with the most text, or runs of that line's glyphs, to the cells it overlaps, then
 * recognizes each cell's text. ExtractTableFromVectors has no definition: it turns that block's
 * lines and ruling images into segments and cuts them into row and column bands by calling
 * SplitRows and SplitCols in turn. It takes the leaf regions as cells, derives column widths and
 * row heights from the gaps between them with CalcGridSizes, places each cell on the grid with
 * FindSpan, and fills uncovered grid slots with blank cells. Both return a TableModel, or null
 * when the layout has no blocks; the vector path also returns null when nothing can be split.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Recognition;
using GrapeCity.Documents.Pdf.Recognition.Core;
using GrapeCity.Documents.Pdf.Recognition.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GrapeCity.Documents.Fonts
{
    internal static class TableExtractor
    {
        public const float MergeRatio = 0.95f;

        /// <remarks>
        /// <paramref name="rows"/> should be sorted by Box.Top in ascending order.
        /// </remarks>
        /// <returns>Minimum distance between rows</returns>
        private static float GetRowDistance(IEnumerable<Segment> rows, TableExtractOptions options)
        {
            // Each segment's Height is rounded to two decimals before the options object reduces
            // the values to the gap threshold that SplitRows compares against; the values are
            // heights, not gaps between rows.
            var dists = rows.Select(r => (float)Math.Round(r.Height, 2));
            return options.GetMinimumDistanceBetweenRows(dists);
        }

        /// <remarks>
        /// <paramref name="cols"/> should be sorted by Box.Left in ascending order.
        /// </remarks>
        /// <returns>Minimum distance between cols</returns>
        private static float GetColDistance(IEnumerable<Segment> cols, TableExtractOptions options)
        {
            // The values come from GetHeights, which yields each glyph's width for a text line and
            // the rectangle width for a ruling image; these are rounded to two decimals and
            // reduced by the options object to the gap threshold used by SplitCols.
            var dists = cols.SelectMany(c => c.GetHeights().Select(h => (float)Math.Round(h, 2)));
            return options.GetMinimumDistanceBetweenCols(dists);
        }

        /// <summary>
        /// Sorts the cell's segments by Y and groups them into horizontal bands, then hands each
        /// band, or the whole cell if only one band forms, to SplitCols. Cells with zero or one
        /// item stay as leaves without Children, and every child created here gets at least one
        /// item.
        /// </summary>
        private static void SplitRows(TableRegion cell,
            int requestedSplitMethod, TableExtractOptions options)
        {
            if (cell.Items.Count <= 1)
                return;

            var rows = cell.Items;
            int n = rows.Count;
            // Children are later filled by index ranges into this sorted list, so each band must
            // cover consecutive items; sorting first guarantees that.
            rows.Sort((a, b) => Math.Sign(a.Box.Y - b.Box.Y));

            float ditance = GetRowDistance(rows, options);

            var textQuad = rows[0];
            var rowRange = new Band()
            {
                Start = textQuad.Box.Top,
                End = textQuad.Box.Bottom,
                StartIndex = 0,
            };
            var rowRanges = new List<Band>();

            for (int i = 1; i < n; i++)
            {
                textQuad = rows[i];
                // A segment joins the current band if it overlaps it vertically, if the band is
                // still shorter than MinimumRowHeight, or if the gap above the segment is below
                // the threshold. The second and third cases set End to the segment's bottom
                // instead of taking the maximum.
                if (BitFlags.IsOverlap(rowRange.Start, rowRange.End,
                    textQuad.Box.Top, textQuad.Box.Bottom))
                {
                    rowRange.End = Math.Max(rowRange.End, textQuad.Box.Bottom);
                    continue;
                }

                // Example: with MinimumRowHeight 5, a band from 100 to 103 absorbs the next
                // segment even across a large gap, because it is too short to stand as a row.
                if (rowRange.End - rowRange.Start < options.MinimumRowHeight)
                {
                    rowRange.End = textQuad.Box.Bottom;
                    continue;
                }

                if (textQuad.Box.Top - rowRange.End < ditance)
                {
                    rowRange.End = textQuad.Box.Bottom;
                    continue;
                }

                // The band ends just before item i, so its Count is the number of items since
                // StartIndex.
                rowRange.Count = i - rowRange.StartIndex;
                rowRanges.Add(rowRange);

                rowRange = new Band()
                {
                    Start = textQuad.Box.Top,
                    End = textQuad.Box.Bottom,
                    StartIndex = i,
                };
            }

            // A trailing band shorter than MinimumRowHeight is folded into the previous band,
            // which then runs to the last item; with no previous band it is kept on its own.
            if (rowRanges.Count > 0 && rowRange.End - rowRange.Start < options.MinimumRowHeight)
            {
                var lastRange = rowRanges[rowRanges.Count - 1];
                lastRange.End = rowRange.End;
                lastRange.Count = n - lastRange.StartIndex;
                rowRanges[rowRanges.Count - 1] = lastRange;
            }
            else
            {
                rowRange.Count = n - rowRange.StartIndex;
                rowRanges.Add(rowRange);
            }

            // A single band means no row break was found, so the same cell is tried for column
            // breaks without creating a child level.
            if (rowRanges.Count == 1)
            {
                SplitCols(cell, requestedSplitMethod, options);
                return;
            }


            // Each child takes the contiguous run of sorted items recorded in its band, and is
            // then split by columns with the same requestedSplitMethod.
            cell.Children = new List<TableRegion>();

            foreach (var range in rowRanges)
            {
                var childCell = new TableRegion();
                childCell.Items = new List<Segment>();
                for (int i = 0; i < range.Count; i++)
                    childCell.Items.Add(cell.Items[i + range.StartIndex]);
                cell.Children.Add(childCell);

                SplitCols(childCell, requestedSplitMethod, options);
            }
        }

        /// <summary>
        /// Mirror of SplitRows along the X axis: sorts by X, groups into vertical bands using
        /// overlap, MinimumColWidth and the column gap threshold, and recurses into SplitRows for
        /// each child.
        /// </summary>
        private static void SplitCols(TableRegion cell,
            int requestedSplitMethod, TableExtractOptions options)
        {
            if (cell.Items.Count <= 1)
                return;

            var cols = cell.Items;
            int n = cols.Count;
            cols.Sort((a, b) => Math.Sign(a.Box.X - b.Box.X));

            float ditance = GetColDistance(cols, options);

            var textQuad = cols[0];
            var colRange = new Band()
            {
                Start = textQuad.Box.Left,
                End = textQuad.Box.Right,
                StartIndex = 0,
            };
            var colRanges = new List<Band>();

            for (int i = 1; i < n; i++)
            {
                textQuad = cols[i];
                if (BitFlags.IsOverlap(colRange.Start, colRange.End,
                    textQuad.Box.Left, textQuad.Box.Right))
                {
                    colRange.End = Math.Max(colRange.End, textQuad.Box.Right);
                    continue;
                }

                if (colRange.End - colRange.Start < options.MinimumColWidth)
                {
                    colRange.End = textQuad.Box.Right;
                    continue;
                }

                if (textQuad.Box.Left - colRange.End < ditance)
                {
                    colRange.End = textQuad.Box.Right;
                    continue;
                }

                colRange.Count = i - colRange.StartIndex;
                colRanges.Add(colRange);

                colRange = new Band()
                {
                    Start = textQuad.Box.Left,
                    End = textQuad.Box.Right,
                    StartIndex = i,
                };
            }

            if (colRanges.Count > 0 && colRange.End - colRange.Start < options.MinimumColWidth)
            {
                var lastRange = colRanges[colRanges.Count - 1];
                lastRange.End = colRange.End;
                lastRange.Count = n - lastRange.StartIndex;
                colRanges[colRanges.Count - 1] = lastRange;
            }
            else
            {
                colRange.Count = n - colRange.StartIndex;
                colRanges.Add(colRange);
            }

            // When neither direction splits, requestedSplitMethod stops endless recursion. A first
            // call with 0 tries rows once more with 1; with 1, SplitRows yields one band, calls
            // back here with 1, and the recursion ends. The value 1 is passed on to every child
            // below that point.
            if (colRanges.Count == 1)
            {
                if (requestedSplitMethod == 0)
                    SplitRows(cell, requestedSplitMethod + 1, options);
                return;
            }

            cell.Children = new List<TableRegion>();

            foreach (var range in colRanges)
            {
                var childCell = new TableRegion();
                childCell.Items = new List<Segment>();
                for (int i = 0; i < range.Count; i++)
                    childCell.Items.Add(cell.Items[i + range.StartIndex]);
                cell.Children.Add(childCell);

                SplitRows(childCell, requestedSplitMethod, options);
            }
        }


        /// <summary>
        /// Derives grid sizes along one axis from the leaf regions: pos and maxPtFunc give a cell's
        /// near and far edge on that axis, and the two ext functions give its extent on the other
        /// axis. minX receives the smallest near edge and minY the largest far edge over all cells.
        /// Sizes are passed to addItem in order: one per cut line, plus one for the remainder up to
        /// minY. cells is sorted in place and must not be empty.
        /// </summary>
        private static void CalcGridSizes(
            List<TableRegion> cells,
            out float minX, out float minY,
            Action<float> addItem,
            Func<TableRegion, float> pos, Func<TableRegion, float> maxPtFunc,
            Func<TableRegion, float> extFirstFunc, Func<TableRegion, float> extLastFunc)
        {
            Comparison<TableRegion> cmpPos = (a, b) => Math.Sign(pos(a) - pos(b));
            cells.Sort(cmpPos);

            var edges = new List<Interval>();
            int n = cells.Count;
            minX = pos(cells[0]);
            minY = maxPtFunc(cells[cells.Count - 1]);
            // For each cell except the last, the gap reaches from its far edge to the first later
            // cell that starts at or beyond that edge and overlaps it on the other axis; without
            // such a cell the gap is open-ended.
            for (int i = 0; i < n - 1; i++)
            {
                TableRegion cell = cells[i];
                float max = maxPtFunc(cell);
                minY = Math.Max(minY, max);

                float ext1 = extFirstFunc(cell);
                float ext2 = extLastFunc(cell);

                int j;
                for (j = i + 1 ; j < n; j++)
                {
                    var other = cells[j];
                    var pos2 = pos(other);
                    if (pos2 < max)
                        continue;
                    if (BitFlags.IsOverlap(ext1, ext2, extFirstFunc(other), extLastFunc(other)))
                        break;
                }

                if (j >= n)
                    edges.Add(new Interval { Start = max, End = float.PositiveInfinity });
                else
                    edges.Add(new Interval { Start = max, End = pos(cells[j]) });
            }

            // Gaps are sorted by start, and each run of consecutive overlapping gaps is reduced to
            // their common part, so one cut line serves all of them. Example: gaps 10–20 and 12–18
            // become 12–18, and the second entry is removed.
            edges.Sort((a, b) => Math.Sign(a.Start - b.Start));

            for (int i = 0; i < edges.Count; i++)
            {
                var edge = edges[i];
                int j;
                for (j = i + 1; j < edges.Count; j++)
                {
                    if (BitFlags.IsOverlap(edge.Start, edge.End, edges[j].Start, edges[j].End))
                    {
                        edge.Start = Math.Max(edge.Start, edges[j].Start);
                        edge.End = Math.Min(edge.End, edges[j].End);
                        continue;
                    }

                    break;
                }

                // Entries i+1 to j-1 were merged into edge, so j-i-1 entries are removed; each
                // removal shifts the next one to i+1.
                edges[i] = edge;

                for (int k = j - i - 1; k > 0; k--)
                    edges.RemoveAt(i + 1);
            }

            // A cut is placed at the middle of each merged gap, and each size is the distance from
            // the previous cut. Example: cells spanning 0–10 and 20–30 on the same band give a gap
            // of 10–20, a cut at 15, and sizes 15 and 15. The loop stops at the first open-ended
            // gap, because gaps are sorted by start and no cut follows it.
            float previous = minX;
            for (int i = 0; i < edges.Count; i++)
            {
                if (float.IsPositiveInfinity(edges[i].End))
                    break;

                var edge = edges[i];
                float center = edge.Start + (edge.End - edge.Start) / 2;
                addItem(center - previous);
                previous = center;
            }

            addItem(minY - previous);
        }

        /// <summary>
        /// Maps a range from–to onto consecutive slot sizes laid out from origin. index is the
        /// first slot whose end lies beyond from, span is the number of slots up to and including
        /// the first one whose end reaches to, and startPos and endPos are the outer edges of those
        /// slots. Example: sizes 15 and 15 from 0, with a range of 20–28, give index 1, span 1,
        /// startPos 15 and endPos 30.
        /// </summary>
        private static void FindSpan(float[] sizes, float origin, float from, float to,
            out int index, out int span, out float startPos, out float endPos)
        {
            int n = sizes.Length;
            index = 0;
            float current = origin;
            while (index < n && FloatComparer.IsGreaterOrEqual(from, sizes[index] + current))
            {
                current += sizes[index];
                index++;
            }
            startPos = current;

            int last = index;
            while (last < n && !FloatComparer.IsGreaterOrEqual(sizes[last] + current, to))
            {
                current += sizes[last];
                last++;
            }
            span = last - index + 1;
            endPos = current + sizes[last];
        }

        /// <summary>
        /// Builds a standalone layout for one leaf region so its text can be recognized apart from
        /// the page. Segments are grouped into blocks by equal angle; lines and images are cloned
        /// and attached to the new block so the source layout is left unchanged. Any other segment
        /// type throws.
        /// </summary>
        private static PageContentLayout BuildLayout(TableRegion region)
        {
            var layout = new PageContentLayout();
            foreach (var segment in region.Items)
            {
                var block = layout.Baselines.FirstOrDefault(b => FloatComparer.AreEqual(b.Angle, segment.Group.Angle));
                if (block == null)
                {
                    block = new PageLayout2(segment.Group.Angle);
                    layout.Baselines.Add(block);
                }

                if (segment is LineSegment lineSegment)
                {
                    var line = lineSegment.Line.Clone();
                    line.Block = block;
                    block.Lines.Add(line);
                }
                else if (segment is RulingSegment rulingSegment)
                {
                    var image = rulingSegment.Ruling.Clone();
                    image.Page = block;
                    block.Images.Add(image);
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            return layout;
        }

        /// <summary>
        /// Lazily creates the layout for a cell index, with one block that copies the angle of the
        /// source block, and returns that block; later calls for the same index return the same
        /// block.
        /// </summary>
        private static PageLayout2 GetCellBlock(PageContentLayout[] textQuadTrees, int colsIdx, PageLayout2 textQuadTree)
        {
            var colTree = textQuadTrees[colsIdx];
            if (colTree == null)
            {
                colTree = new PageContentLayout();
                var ttree1 = new PageLayout2(textQuadTree.Angle);
                colTree.Baselines.Add(ttree1);
                textQuadTrees[colsIdx] = colTree;
            }
            return colTree.Baselines[0];
        }

        /// <summary>
        /// Fills matchList with the cells that quadRect falls into, sorted by descending weight. A
        /// cell that fully contains the rectangle wins alone with weight 1 and stops the search.
        /// Otherwise each cell with a nonzero overlap ratio is listed with that ratio as its
        /// weight.
        /// </summary>
        private static void MatchCells(PageLayout2 parent, TableModel cellDefTree,
            Quadrilateral quadRect, List<CellCandidate> matchList)
        {
            matchList.Clear();

            var cellDefs = cellDefTree.CellList;
            for(int i = 0; i < cellDefs.Count; i++)
            {
                var cellDef = cellDefs[i];
                if (FloatComparer.Contains(cellDef.Bounds, quadRect))
                {
                    matchList.Clear();
                    matchList.Add(new CellCandidate() { Index = i, Weight = 1 });
                    return;
                }

                var r = FloatComparer.OverlapRatio(cellDef.Bounds, quadRect);
                if (!FloatComparer.AreEqual(r, 0))
                    matchList.Add(new CellCandidate() { Index = i, Weight = r });
            }

            matchList.Sort((CellCandidate a, CellCandidate b) => -Math.Sign(a.Weight - b.Weight));
        }

        /// <summary>
        /// Same matching as MatchCells, but for one glyph quad and only over the cells already
        /// listed in values, so the glyph-by-glyph split of a line checks only the cells its line
        /// touched.
        /// </summary>
        private static void RefineMatches(PageLayout2 parent, TableModel cellDefTree,
            List<CellCandidate> values, Quadrilateral testQuad, List<CellCandidate> matchList)
        {
            matchList.Clear();

            for (int i = 0; i < values.Count; i++)
            {
                var cur = values[i];
                var cellDef = cellDefTree.CellList[cur.Index];
                if (FloatComparer.Contains(cellDef.Bounds, testQuad))
                {
                    matchList.Clear();
                    matchList.Add(new CellCandidate() { Index = cur.Index, Weight = 1 });
                    return;
                }

                var r = FloatComparer.OverlapRatio(cellDef.Bounds, testQuad);
                if (!FloatComparer.AreEqual(r, 0))
                    matchList.Add(new CellCandidate() { Index = cur.Index, Weight = r });
            }
            matchList.Sort((CellCandidate a, CellCandidate b) => -Math.Sign(a.Weight - b.Weight));
        }

        /// <summary>
        /// Fills a copy of the given table definition with text. Only the block with the most text
        /// is used; on ties the earliest one wins. Returns null when the layout has no blocks, and
        /// leaves Text null for cells that receive no text.
        /// </summary>
        public static TableModel ExtractTableFromModel(Page page, PageContentLayout textQuadTree, TableDef tableDef, TableExtractOptions options, RecognitionOptions recogOpts)
        {
            if (textQuadTree.Baselines.Count <= 0)
                return null;

            options = options ?? TableExtractOptions.Default;

            int longestChildTreeIdx = 0;
            int maxTextCount = textQuadTree.Baselines[longestChildTreeIdx].GetTextLength();

            for (int i = 1; i < textQuadTree.Baselines.Count; i++)
            {
                int textCount = textQuadTree.Baselines[i].GetTextLength();
                if (textCount > maxTextCount)
                {
                    longestChildTreeIdx = i;
                    maxTextCount = textCount;
                }
            }

            var longestChildTree = textQuadTree.Baselines[longestChildTreeIdx];

            // result
            var tableDefTree = new TableModel();
            tableDefTree.Bounds = tableDef.Bounds;

            foreach (var t in tableDef.Rows)
                tableDefTree.RowList.Add(new TableRow() { Bounds = t.Bounds });
            foreach (var t in tableDef.Cols)
                tableDefTree.ColList.Add(new TableColumn() { Bounds = t.Bounds });
            foreach (var t in tableDef.Cells)
                tableDefTree.CellList.Add(new TableCell() { Bounds = t.Bounds, Row = t.Row, SpanRows = t.SpanRows, Col = t.Col, SpanCols = t.SpanCols });
            // Indexed like CellList; an entry stays null until some line or glyph run is assigned
            // to that cell.
            var colsList = new PageContentLayout[tableDefTree.CellList.Count];

            // 1. find a correspondent table cell for each text line.

            var matchedList_1 = new List<CellCandidate>();
            var matchedList_2 = new List<CellCandidate>();

            foreach (var textQuad in longestChildTree.Lines)
            {
                // Line bounds pass through the block's RotateRectangle so they can be compared
                // with the cell bounds of the definition.
                var rect = longestChildTree.RotateRectangle(textQuad.LineBounds);
                MatchCells(longestChildTree, tableDefTree, rect, matchedList_1);
                // Lines that overlap no cell are dropped.
                if (matchedList_1.Count <= 0)
                    continue;

                if (matchedList_1.Count == 1)
                {
                    var colsIdx = matchedList_1[0].Index;
                    var cols = GetCellBlock(colsList, colsIdx, longestChildTree);
                    var added = textQuad.Clone();
                    added.Block = cols;
                    cols.Lines.Add(added);
                    continue;
                }

                // split the line between the matched cells glyph by glyph.
                int n = 0;
                while (n < textQuad.Count)
                {
                    var q = textQuad.GetGlyphQuad(n);
                    RefineMatches(longestChildTree, tableDefTree, matchedList_1, q, matchedList_2);
                    if (matchedList_2.Count <= 0)
                    {
                        n++;
                        continue;
                    }

                    int first = n;
                    int cellIdx = matchedList_2[0].Index;
                    n++;
                    while (n < textQuad.Count)
                    {
                        q = textQuad.GetGlyphQuad(n);
                        RefineMatches(longestChildTree, tableDefTree, matchedList_1, q, matchedList_2);
                        if (matchedList_2.Count <= 0)
                        {
                            n++;
                            continue;
                        }
                        if (matchedList_2[0].Index != cellIdx)
                            break;
                        n++;
                    }
                    var colsIdx1 = GetCellBlock(colsList, cellIdx, longestChildTree);
                    var added1 = textQuad.Slice(first, n - first);
                    added1.Block = colsIdx1;
                    colsIdx1.Lines.Add(added1);
                }
            }

            // 2. extract the text of each cell from its layout.

            for(int i = 0; i < tableDefTree.CellList.Count; i++)
            {
                var cells = tableDefTree.CellList[i];
                // Cells that got no text keep a null Text instead of an empty string.
                var textQuadTree2 = colsList[i];
                if (textQuadTree2 == null)
                {
                    cells.Text = null;
                    continue;
                }

                var retval = RecognitionOptions.CreateContext(page, textQuadTree2, recogOpts);
                cells.Text = retval.GetText();
            }

            return tableDefTree;
        }

        /// <summary>
        /// Infers a table from layout alone. Segments come from the text lines of the block with
        /// the most text whose Order is 0, and from that block's images that lack the
        /// IntersectsWithText flag, which act as rulings. Returns null when the layout has no
        /// blocks or when the root region cannot be split at all.
        /// </summary>
        public static TableModel ExtractTableFromVectors(Page page, PageContentLayout textQuadTree,
            TableExtractOptions options, RecognitionOptions recogOpts)
        {
            if (textQuadTree.Baselines.Count <= 0)
                return null;

            options = options ?? TableExtractOptions.Default;

            int longestChildTreeIdx = 0;
            int maxTextCount = textQuadTree.Baselines[longestChildTreeIdx].GetTextLength();

            for (int i = 1; i < textQuadTree.Baselines.Count; i++)
            {
                int textCount = textQuadTree.Baselines[i].GetTextLength();
                if (textCount > maxTextCount)
                {
                    longestChildTreeIdx = i;
                    maxTextCount = textCount;
                }
            }

            var longestChildTree = textQuadTree.Baselines[longestChildTreeIdx];
            var textQuadList = new List<Segment>();
            textQuadList.AddRange(longestChildTree.Lines?.Where(r => r.Order == 0).Select(LineSegment.Create));
            textQuadList.AddRange(longestChildTree.Images?.Where(b => (b.Flags & ImageFlags.IntersectsWithText) == 0).Select(RulingSegment.Create));

            var tableBounds = new TableRegion()
            {
                Items = textQuadList
            };
            // The root is always split by rows first; if no split happens in either direction it
            // gets no Children and there is no table.
            SplitRows(tableBounds, 0, options);

            if (tableBounds.Children == null)
                return null;

            // Regions must be assigned before CollectLeafRegions, and Model before the
            // CalcGridSizes calls that feed AddColumn and AddRow.
            var result = new TableBuilder();
            result.Regions = new List<TableRegion>();
            result.CollectLeafRegions(tableBounds.Children);

            // 3. Calculate Rows and Cols
            result.Model = new TableModel();

            // Columns use the left and right edges, and cells block each other only if their
            // vertical extents overlap. The second out value is the rightmost edge. The rows call
            // below swaps the axes and yields the bottom edge.
            CalcGridSizes(result.Regions, out float minX, out float maxX,
                result.AddColumn,
                t => t.Bounds.Left, t => t.Bounds.Right,
                t => t.Bounds.Top, t => t.Bounds.Bottom);
            CalcGridSizes(result.Regions, out float minY, out float maxY,
                result.AddRow,
                t => t.Bounds.Top, t => t.Bounds.Bottom,
                t => t.Bounds.Left, t => t.Bounds.Right);

            result.Model.Bounds = longestChildTree.RotateRectangle(RectangleF.FromLTRB(minX, minY, maxX, maxY));

            // Column bounds are laid side by side from minX by adding up the widths, and each one
            // spans the full table height; rows are laid out the same way from minY.
            var lr = minX;
            for (int i = 0; i < result.Model.ColList.Count; i++)
            {
                result.Model.ColList[i].Bounds = longestChildTree.RotateRectangle(RectangleF.FromLTRB(lr, minY, lr + result.Model.ColList[i].LengthValue, maxY));
                lr += result.Model.ColList[i].LengthValue;
            }

            var rr = minY;
            for (int i = 0; i < result.Model.RowList.Count; i++)
            {
                result.Model.RowList[i].Bounds = longestChildTree.RotateRectangle(RectangleF.FromLTRB(minX, rr, maxX, rr + result.Model.RowList[i].LengthValue));
                rr += result.Model.RowList[i].LengthValue;
            }

            // 4. Calculate Cells

            var tcols = result.Model.ColList.Select(t => t.LengthValue).ToArray();
            var trows = result.Model.RowList.Select(t => t.LengthValue).ToArray();

            // Each leaf region becomes one cell. FindSpan snaps it to the slots it covers, so its
            // bounds grow to the grid lines. Its text is recognized from a layout built only from
            // its own segments.
            foreach (var cell in result.Regions)
            {
                var cellDef = new TableCell();

                FindSpan(tcols, minX, cell.Bounds.Left, cell.Bounds.Right,
                        out cellDef.Col, out cellDef.SpanCols, out float cxmin, out float cxmax);

                FindSpan(trows, minY, cell.Bounds.Top, cell.Bounds.Bottom,
                    out cellDef.Row, out cellDef.SpanRows, out float cymin, out float cymax);

                cellDef.Bounds = longestChildTree.RotateRectangle(RectangleF.FromLTRB(cxmin, cymin, cxmax, cymax));

                var list = BuildLayout(cell);
                var retval = RecognitionOptions.CreateContext(page, list, recogOpts);
                cellDef.Text = retval.GetText();
                result.Model.CellList.Add(cellDef);
            }

            // Walks every grid slot, row by row, and adds a blank 1×1 cell with null text wherever
            // FindCell returns no cell. The slot's bounds come from the accumulated column and row
            // sizes.
            float miny = minY;
            for (int i = 0; i < result.Model.RowList.Count; i++)
            {
                float minx = minX;
                for (int j = 0; j < result.Model.ColList.Count; j++)
                {
                    var blankCell = result.Model.FindCell(i, j);
                    if (blankCell != null)
                    {
                        minx += result.Model.ColList[j].LengthValue;
                        continue;
                    }

                    blankCell = new TableCell();
                    blankCell.Text = null;
                    blankCell.Row = i;
                    blankCell.Col = j;
                    blankCell.SpanRows = 1;
                    blankCell.SpanCols = 1;
                    blankCell.Bounds = longestChildTree.RotateRectangle(RectangleF.FromLTRB(minx, miny,
                        minx + result.Model.ColList[j].LengthValue,
                        miny + result.Model.RowList[i].LengthValue));
                    result.Model.CellList.Add(blankCell);
                    minx += result.Model.ColList[j].LengthValue;
                }
                miny += result.Model.RowList[i].LengthValue;
            }

            return result.Model;
        }

        /// <summary>
        /// A candidate cell for a line or glyph: Index points into TableModel.CellList, and Weight
        /// is the overlap ratio, or 1 when the cell fully contains it.
        /// </summary>
        private class CellCandidate
        {
            public int Index { get; set; }
            public float Weight { get; set; }
        }

        /// <summary>
        /// A node of the split tree: Items holds its segments, and Children is set only when
        /// SplitRows or SplitCols found more than one band. Bounds is filled by UpdateBounds for
        /// leaves only.
        /// </summary>
        private class TableRegion
        {
            public RectangleF Bounds { get; set; }
            public List<Segment> Items { get; set; }
            public List<TableRegion> Children { get; set; }

            /// <summary>
            /// Takes the union of all item boxes; it reads Items[0], so Items must not be empty,
            /// which holds for every leaf the split creates.
            /// </summary>
            public void UpdateBounds()
            {
                var rect = Items[0].Box;
                float minX = rect.Left;
                float minY = rect.Top;
                float maxX = rect.Right;
                float maxY = rect.Bottom;
                for (int i = 1; i < Items.Count; i++)
                {
                    rect = Items[i].Box;
                    minX = Math.Min(minX, rect.Left);
                    minY = Math.Min(minY, rect.Top);
                    maxX = Math.Max(maxX, rect.Right);
                    maxY = Math.Max(maxY, rect.Bottom);
                }

                Bounds = RectangleF.FromLTRB(minX, minY, maxX, maxY);
            }
        }

        /// <summary>
        /// Common view of a text line or a ruling image for splitting: Box is its rectangle, Height
        /// feeds the row gap threshold, GetHeights feeds the column threshold, and Group is the
        /// block it belongs to, used by BuildLayout.
        /// </summary>
        private abstract class Segment
        {
            public RectangleF Box;
            public float Height;

            public abstract IEnumerable<float> GetHeights();

            public abstract PageLayout2 Group { get; }
        }

        private class LineSegment : Segment
        {
            public readonly TextLine2 Line;
            LineSegment(TextLine2 line)
            {
                Line = line;
            }
            public override string ToString()
            {
                return Line.ToString();
            }

            public override PageLayout2 Group => Line.Block;

            /// <summary>
            /// Yields the width of every glyph in the line, so the column gap threshold follows
            /// character widths.
            /// </summary>
            public override IEnumerable<float> GetHeights()
            {
                foreach (var ch in Line)
                    yield return ch.Bounds.Width;
            }
            public static LineSegment Create(TextLine2 line)
            {
                var retval = new LineSegment(line);
                retval.Box = line.LineBounds;
                retval.Height = line.LineBounds.Height;
                return retval;
            }
        }

        /// <summary>
        /// Wraps an image element, treated as a ruling line, so it takes part in splitting like
        /// text; it counts toward GetColDistance with its full width.
        /// </summary>
        private class RulingSegment : Segment
        {
            public readonly ImageElement Ruling;
            private RulingSegment(ImageElement ruling)
            {
                Ruling = ruling;
            }

            public override PageLayout2 Group => Ruling.Page;

            public override IEnumerable<float> GetHeights()
            {
                yield return Ruling.Rect.Width;
            }
            public static RulingSegment Create(ImageElement ruling)
            {
                var retval = new RulingSegment(ruling);
                retval.Box = ruling.Rect;
                retval.Height = ruling.Rect.Height;
                return retval;
            }
        }

        /// <summary>
        /// Collects the leaf regions and the model that ExtractTableFromVectors builds; AddColumn
        /// and AddRow append sizes in the order CalcGridSizes reports them.
        /// </summary>
        private sealed class TableBuilder
        {
            public List<TableRegion> Regions;
            public TableModel Model;

            /// <summary>
            /// Walks the split tree depth-first and keeps only nodes without Children, computing
            /// each one's Bounds as it is added.
            /// </summary>
            internal void CollectLeafRegions(List<TableRegion> regions)
            {
                foreach (var region in regions)
                {
                    if (region.Children == null)
                    {
                        Regions.Add(region);
                        region.UpdateBounds();
                    }
                    else
                    {
                        CollectLeafRegions(region.Children);
                    }
                }
            }

            internal void AddColumn(float width)
            {
                Model.ColList.Add(new TableColumn() { LengthValue = width });
            }

            internal void AddRow(float height)
            {
                Model.RowList.Add(new TableRow() { LengthValue = height });
            }
        }

        /// <summary>
        /// A gap between two cells along one axis; End is positive infinity when no later cell
        /// closes it.
        /// </summary>
        private struct Interval
        {
            public float Start;
            public float End;
        }

        /// <summary>
        /// A run of sorted segments forming one row or column: Start and End are its extent along
        /// the split axis, and StartIndex and Count select its items in the sorted list.
        /// </summary>
        private struct Band
        {
            public float Start;
            public float End;
            public int StartIndex;
            public int Count;
        }
    }
}
