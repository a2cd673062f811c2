/*
 * Holds a laid-out table as rows of cells, vertical grid lines with border spans, horizontal grid
 * lines with fill runs, and joint records at grid points. A fragment is built empty, copied whole,
 * or cut to a row range, optionally with the header rows repeated ahead of it. The cutting
 * constructor clips spans to the range, rebuilds the top and bottom lines from the cells' edges,
 * and adds joints where a span meets a line or a run changes edge. Index i of gridRows is the line
 * above row i, and the extra last entry is the line below the last row. Before rows are copied,
 * ClearCellLinks must run on every source row. Draw paints the frame, the lines, the joints and
 * then the rows, in that order.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Imaging;
using GrapeCity.Documents.Layout;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Text;
using Q=GrapeCity.Documents.Rendering;

namespace GrapeCity.Documents.Word.Layout
{
    /// <summary>
    /// A table or a page-sized slice of one. The height and break figures come from summing rows
    /// and the lines between them.
    /// </summary>
    public class TableFragment:BlockElement
    {
        public Table WordTable => table;

        readonly Table table;

        public List<TableRow> Rows => rows;

        readonly List<TableRow> rows;

        public List<TableColumn> Columns => columns;

        /// <summary>
        /// Not readonly, because CopyFrom, which is called from both copy constructors, assigns a
        /// fresh list.
        /// </summary>
        List<TableColumn> columns;

        public float ActualWidth { get => actualWidth; internal set => actualWidth = value; }

        float actualWidth;

        public float ActualHeight { get => actualHeight; internal set => actualHeight = value; }

        float actualHeight;

        public List<TableGridColumn> GridColumns => gridColumns;

        /// <summary>
        /// One entry per vertical line, so the cutting constructor treats its count minus one as
        /// the column count.
        /// </summary>
        readonly List<TableGridColumn> gridColumns;

        public List<TableGridRow> GridRows => gridRows;

        /// <summary>
        /// Holds one more entry than rows. UpdateActualHeight reads gridRows[rows.Count] as the
        /// line under the last row.
        /// </summary>
        readonly List<TableGridRow> gridRows;

        /// <summary>
        /// Joints keyed by columnIndex and rowIndex on the grid. GetOrCreateCellBorders searches
        /// them linearly, and Draw paints them after both line lists.
        /// </summary>
        readonly List<Q.CellBorders2> cellBorders=new List<Q.CellBorders2>();
        internal List<Q.CellBorders2> CellBorders=>cellBorders;

        internal ObjectRect ClipRect{ get => clipRect; set => clipRect = value; }

        ObjectRect clipRect;

        internal ObjectRect BodyRect { get => bodyRect; set => bodyRect = value; }

        ObjectRect bodyRect;

        Q.RectBox frameBorder;
        internal Q.RectBox FrameBorder { get => frameBorder; set => frameBorder = value; }

        Q.RectBox captionSpacing =new Q.RectBox();
        internal Q.RectBox CaptionSpacing => captionSpacing;

        Q.RectBox cellSpacing =new Q.RectBox();
        internal Q.RectBox CellSpacing => cellSpacing;

        Q.BorderEdge leftBorder;

        internal Q.BorderEdge LeftBorder { get => leftBorder; set => leftBorder = value; }

        Q.BorderEdge rightBorder;

        internal Q.BorderEdge RightBorder { get => rightBorder; set => rightBorder = value; }

        Q.BorderEdge topBorder;

        internal Q.BorderEdge TopBorder { get => topBorder; set => topBorder = value; }

        Q.BorderEdge firstRowBorder;

        internal Q.BorderEdge FirstRowBorder { get => firstRowBorder; set => firstRowBorder = value; }

        Q.BorderEdge lastRowBorder;

        internal Q.BorderEdge LastRowBorder { get => lastRowBorder; set => lastRowBorder = value; }

        Q.Shading2 shading;

        internal Q.Shading2 Shading { get => shading; set => shading = value; }

        internal Q.AnchorReference HorizontalTrack { get => horizontalTrack; set => horizontalTrack = value; }

        Q.AnchorReference horizontalTrack;

        internal Q.AnchorReference VerticalTrack { get => verticalTrack; set => verticalTrack = value; }

        Q.AnchorReference verticalTrack;

        internal Q.FragmentAlignment StartPadding { get => startPadding; set => startPadding = value; }
        Q.FragmentAlignment startPadding;

        internal Q.FragmentAlignment EndPadding { get => endPadding; set => endPadding = value; }
        Q.FragmentAlignment endPadding;

        Q.ColumnWidthMode fragmentState;

        internal Q.ColumnWidthMode FragmentState { get => fragmentState; set => fragmentState = value; }

        /// <summary>
        /// Number of leading rows repeated at the top of a slice. It is exposed through
        /// EndsNewPage, which hides the base member. CopyFrom sets it before the cutting
        /// constructor reads it as headerCount.
        /// </summary>
        int repeatedRowCount;

        /// <summary>
        /// 需要显示的标题行。
        /// </summary>
        internal new int EndsNewPage { get => repeatedRowCount; set => repeatedRowCount = value; }

        internal float BottomOffset { get => bottomOffset; set => bottomOffset = value; }
        float bottomOffset;

        internal float TopOffset { get => topOffset; set => topOffset = value; }
        float topOffset;

        internal float ContentOffset { get => contentOffset; set => contentOffset = value; }
        float contentOffset;

        internal float Indent { get => indent; set => indent = value; }
        float indent;

        internal bool HasBorders => hasBorders;
        /// <summary>
        /// Setting the thickness also sets hasBorders to thickness != 0, so a value of 0 turns off
        /// the frame in Draw and the bottom frame in UpdateActualHeight.
        /// </summary>
        internal float BorderThickness { get => borderThickness; set { hasBorders=value != 0; borderThickness = value; } }
        float borderThickness;

        internal bool IsContinued { get => isContinued ; set => isContinued=value; }
        bool isContinued;

        /// <summary>
        /// Assigning a width also raises isWidthSpecified. IsWidthSpecified can clear the flag
        /// again without touching the width.
        /// </summary>
        internal float SpecifiedWidth { get => specifiedWidth; set { specifiedWidth = value; isWidthSpecified = true; } }
        float specifiedWidth;

        bool isWidthSpecified;

        internal bool IsWidthSpecified { get => isWidthSpecified; set => isWidthSpecified = value; }

        internal bool HasOverflow { get => hasOverflow; set => hasOverflow = value; }
        bool hasOverflow;

        internal bool IsReversed { get => isReversed; set => isReversed = value; }
        /// <summary>
        /// Swaps which side, topBorder or leftBorder, a new joint takes from a run that starts or
        /// ends at its column in GetOrCreateCellBorders.
        /// </summary>
        bool isReversed;

        internal bool IsFixedLayout { get => isFixedLayout; set => isFixedLayout = value; }
        bool isFixedLayout;

        bool hasBorders;

        /// <summary>
        /// Starts with empty row, column and line lists that the layout code fills afterwards.
        /// </summary>
        internal TableFragment(Table table)
        {
            this.table = table;
            columns = new List<TableColumn>();
            gridColumns = new List<TableGridColumn>();
            rows = new List<TableRow>();
            gridRows = new List<TableGridRow>();
        }

        /// <summary>
        /// Makes a full copy. Rows, grid lines and joints are copied entry by entry, so later edits
        /// to this fragment's lists leave the source lists unchanged.
        /// </summary>
        internal TableFragment(TableFragment source)
        {
            table = source.table;
            CopyFrom(source);

            int count = source.rows.Count;
            rows = new List<TableRow>(count);
            // All links are cleared in a separate pass first. The TableRow copy constructor stores
            // each new cell in the old cell's link, so a cell shared by several rows is copied
            // once and reused. Clearing inside the copy loop would reset links that earlier rows
            // had already set, and the shared cell would be duplicated.
            for (int index = 0; index < count; index++)
                source.rows[index].ClearCellLinks();
            for (int index = 0; index < count; index++)
                rows.Add(new TableRow(source.rows[index], this, index));

            count = source.gridColumns.Count;
            gridColumns = new List<TableGridColumn>(count);
            for (int index = 0; index < count; index++)
                gridColumns.Add(new TableGridColumn(source.gridColumns[index], this));

            count = source.gridRows.Count;
            gridRows = new List<TableGridRow>(count);
            for (int index = 0; index < count; index++)
                gridRows.Add(new TableGridRow(source.gridRows[index], this));

            count = source.cellBorders.Count;
            cellBorders = new List<Q.CellBorders2>(count);
            for (int index = 0; index < count; index++)
                cellBorders.Add(new Q.CellBorders2(source.cellBorders[index]));
        }

        /// <summary>
        /// Cuts rows from startRow (inclusive) to endRow (exclusive) into a new fragment. With
        /// repeatHeader, the source's first repeatedRowCount rows are placed ahead of them. It
        /// reads rows[rowCount - 1], so the range must hold at least one row.
        /// </summary>
        internal TableFragment(TableFragment source, int startRow, int endRow, bool repeatHeader)
        {
            table = source.table;
            CopyFrom(source);

            int rowCount = endRow - startRow;
            int lineCount = source.gridColumns.Count;
            int columnCount = lineCount - 1;
            // Read after CopyFrom, so it is the source's header count.
            int headerCount = repeatedRowCount;
            Q.BorderEdge edge;
            TableGridRow gridRow;
            // bottomJoints marks, per vertical line, a span that ends on the new bottom line.
            // bottomEdges holds the edge each column shows on that line.
            var bottomJoints = new Q.BorderEdge[lineCount];
            var bottomEdges = new Q.BorderEdge[columnCount];
            int fillStart;
            float bottomHeight = 0;

            // No header prefix is used when the slice starts at row 0, the table has no header
            // rows, or repetition is off.
            if (startRow == 0 || headerCount == 0 || !repeatHeader)
            {
                rows = new List<TableRow>(rowCount);
                for (int index = startRow; index < endRow; index++)
                    source.rows[index].ClearCellLinks();
                for (int index = startRow; index < endRow; index++)
                    rows.Add(new TableRow(source.rows[index], this, index - startRow));

                Q.BorderEdge[] topEdges = null;
                float topHeight = 0;
                // A slice that begins mid-table gets a new top line built from its first row's
                // cells. An edge that IsSameAs the source's LeftBorder is replaced by
                // FirstRowBorder, and topHeight becomes the largest Length among the edges.
                if (startRow > 0)
                {
                    topEdges = new Q.BorderEdge[columnCount];
                    var firstCells = rows[0].Cells;
                    for (int column = 0; column < columnCount; column++)
                    {
                        edge = firstCells[column].RightBorder;
                        if (edge.IsSameAs(source.LeftBorder))
                            edge = source.FirstRowBorder;
                        topHeight = System.Math.Max(topHeight, edge.Length);
                        topEdges[column] = edge;
                    }
                }

                // Same for the bottom, using LastRowBorder. For example, edge lengths 0.5, 1.5 and
                // 1 give a bottomHeight of 1.5.
                var lastCells = rows[rowCount - 1].Cells;
                for (int column = 0; column < columnCount; column++)
                {
                    edge = lastCells[column].BottomBorder;
                    if (edge.IsSameAs(source.LeftBorder))
                        edge = source.LastRowBorder;
                    bottomHeight = System.Math.Max(bottomHeight, edge.Length);
                    bottomEdges[column] = edge;
                }

                int borderCount = source.cellBorders.Count;
                cellBorders = new List<Q.CellBorders2>(borderCount);
                gridColumns = new List<TableGridColumn>(lineCount);
                Q.BorderEdge[] topJoints = null;
                if (startRow > 0)
                    topJoints = new Q.BorderEdge[lineCount];

                for (int line = 0; line < lineCount; line++)
                {
                    var gridColumn = new TableGridColumn(source.gridColumns[line], this);
                    var spans = gridColumn.HasMinimumSize;
                    for (int index = spans.Count - 1; index >= 0; index--)
                    {
                        var span = spans[index];
                        // Spans wholly outside the range are dropped, and the rest are rebased.
                        // With startRow 3 and endRow 6 (rowCount 3), [1,3] and [6,8] are dropped.
                        // [2,5] becomes [0,2], and [4,9] becomes [1,3], which reaches the bottom.
                        if (span.lastRow <= startRow || span.firstRow >= endRow)
                        {
                            spans.RemoveAt(index);
                        }
                        else
                        {
                            span.firstRow = System.Math.Max(0, span.firstRow - startRow);
                            span.lastRow = System.Math.Min(rowCount, span.lastRow - startRow);
                            // A span cut at the new top gets a joint at (line, 0) carrying its
                            // painter. The top and left edges come from the columns on either
                            // side. The outer lines have only one neighbour, hence the bounds
                            // checks.
                            if (span.firstRow == 0 && startRow > 0)
                            {
                                topJoints[line] = span.painter;
                                var borders = new Q.CellBorders2(line, 0) { rightBorder = span.painter };
                                if (line > 0)
                                    borders.topBorder = topEdges[line - 1];
                                if (line < columnCount)
                                    borders.leftBorder = topEdges[line];
                                cellBorders.Add(borders);
                            }
                            // A span reaching the new bottom is recorded in bottomJoints, so the
                            // bottom line is split at this line below. A joint at (line, rowCount)
                            // is added the same way.
                            if (span.lastRow == rowCount)
                            {
                                bottomJoints[line] = span.painter;
                                var borders = new Q.CellBorders2(line, rowCount) { bottomBorder = span.painter };
                                if (line > 0)
                                    borders.topBorder = bottomEdges[line - 1];
                                if (line < columnCount)
                                    borders.leftBorder = bottomEdges[line];
                                cellBorders.Add(borders);
                            }
                        }
                    }
                    gridColumns.Add(gridColumn);
                }

                gridRows = new List<TableGridRow>(rowCount + 1);
                // Starting at row 0 keeps the original top line and keeps joint row numbers
                // unchanged. Joints at endRow or below are dropped because the bottom line is
                // rebuilt.
                if (startRow == 0)
                {
                    gridRows.Add(new TableGridRow(source.gridRows[0], this));
                    for (int index = 0; index < borderCount; index++)
                    {
                        var borders = source.cellBorders[index];
                        if (borders.rowIndex < endRow)
                            cellBorders.Add(new Q.CellBorders2(borders));
                    }
                }
                else
                {
                    // Builds the top line as runs of one edge each. A run ends where a span meets
                    // the line or the edge object changes, by reference. A change without a span
                    // also adds a joint. For example, three columns with edges A, A, B give a run
                    // (A,0,2), a joint at column 2, and a run (B,2,3).
                    gridRow = new TableGridRow(this) { Height = topHeight };
                    fillStart = 0;
                    edge = topEdges[0];
                    for (int column = 1; column < columnCount; column++)
                    {
                        if (topJoints[column] != null)
                        {
                            gridRow.HasMinimumSize.Add(new Q.ColumnFill(edge, fillStart, column));
                            fillStart = column;
                            edge = topEdges[column];
                        }
                        else if (!ReferenceEquals(topEdges[column], edge))
                        {
                            gridRow.HasMinimumSize.Add(new Q.ColumnFill(edge, fillStart, column));
                            fillStart = column;
                            var joint = new Q.CellBorders2(column, 0) { topBorder = edge };
                            edge = topEdges[column];
                            joint.leftBorder = edge;
                            cellBorders.Add(joint);
                        }
                    }
                    gridRow.HasMinimumSize.Add(new Q.ColumnFill(edge, fillStart, columnCount));
                    gridRows.Add(gridRow);

                    // Keeps only joints strictly inside the range, rebased by startRow. The row at
                    // startRow is replaced by the rebuilt top line.
                    for (int index = 0; index < borderCount; index++)
                    {
                        var borders = source.cellBorders[index];
                        int row = borders.rowIndex;
                        if (row > startRow && row < endRow)
                            cellBorders.Add(new Q.CellBorders2(borders) { rowIndex = row - startRow });
                    }
                }

                // Copies the inner lines. Together with the top line this gives rowCount lines,
                // and the shared code below appends the bottom line as entry rowCount.
                for (int index = startRow + 1; index < endRow; index++)
                    gridRows.Add(new TableGridRow(source.gridRows[index], this));
            }
            else
            {
                // Source row index minus shift gives the new index. With headerCount 2, startRow
                // 10 and endRow 14, shift is 8, source row 10 becomes 2, row 13 becomes 5, and
                // rows holds 6 entries.
                rows = new List<TableRow>(headerCount + rowCount);
                for (int index = 0; index < headerCount; index++)
                    source.rows[index].ClearCellLinks();
                for (int index = startRow; index < endRow; index++)
                    source.rows[index].ClearCellLinks();
                for (int index = 0; index < headerCount; index++)
                    rows.Add(new TableRow(source.rows[index], this, index));
                int shift = startRow - headerCount;
                for (int index = startRow; index < endRow; index++)
                    rows.Add(new TableRow(source.rows[index], this, index - shift));

                gridRows = new List<TableGridRow>(headerCount + rowCount + 1);
                for (int index = 0; index <= headerCount; index++)
                    gridRows.Add(new TableGridRow(source.gridRows[index], this));
                for (int index = startRow + 1; index < endRow; index++)
                    gridRows.Add(new TableGridRow(source.gridRows[index], this));

                var lastCells = rows[rows.Count - 1].Cells;
                for (int column = 0; column < columnCount; column++)
                {
                    edge = lastCells[column].BottomBorder;
                    if (edge.IsSameAs(source.LeftBorder))
                        edge = source.LastRowBorder;
                    bottomHeight = System.Math.Max(bottomHeight, edge.Length);
                    bottomEdges[column] = edge;
                }

                int borderCount = source.cellBorders.Count;
                cellBorders = new List<Q.CellBorders2>(borderCount);
                // Keeps joints in the header block, rows 0 to headerCount, or strictly inside the
                // body range, rebasing the body ones by shift. The joint on the line below the
                // header has its rightBorder reset to Default.
                for (int index = 0; index < borderCount; index++)
                {
                    var borders = source.cellBorders[index];
                    int row = borders.rowIndex;
                    if (row <= headerCount || row > startRow && row < endRow)
                    {
                        var copy = new Q.CellBorders2(borders);
                        if (row > startRow)
                            copy.rowIndex = row - shift;
                        if (row == headerCount)
                            copy.rightBorder = Q.BorderEdge.Default;
                        cellBorders.Add(copy);
                    }
                }

                gridColumns = new List<TableGridColumn>(lineCount);
                for (int line = 0; line < lineCount; line++)
                {
                    var gridColumn = new TableGridColumn(source.gridColumns[line], this);
                    var spans = gridColumn.HasMinimumSize;
                    for (int index = spans.Count - 1; index >= 0; index--)
                    {
                        var span = spans[index];
                        // Drops spans starting at or after endRow, and spans lying wholly in the
                        // skipped rows, that is, starting at or after headerCount and ending at or
                        // before startRow.
                        if (span.firstRow >= endRow || span.firstRow >= headerCount && span.lastRow <= startRow)
                        {
                            spans.RemoveAt(index);
                        }
                        else
                        {
                            if (span.lastRow > endRow)
                                span.lastRow = endRow;
                            // Case 1: a span starting in the header. If it reaches the body, only
                            // its end is shifted, so with shift 8, [0,12] becomes [0,4]. If it
                            // ends in the skipped rows, it is cut at headerCount and its painter
                            // becomes that joint's bottomBorder.
                            if (span.firstRow < headerCount)
                            {
                                if (span.lastRow > startRow)
                                {
                                    span.lastRow -= shift;
                                }
                                else if (span.lastRow >= headerCount)
                                {
                                    span.lastRow = headerCount;
                                    var joint = GetOrCreateCellBorders(line, headerCount);
                                    joint.bottomBorder = span.painter;
                                }
                            }
                            else
                            {
                                // Case 2: a span starting in the body or the skipped rows. One
                                // that began at or before startRow is clipped there, and its
                                // painter becomes the rightBorder of the joint at headerCount.
                                // With shift 8 and endRow 14, [7,12] becomes [2,4].
                                if (span.firstRow <= startRow)
                                {
                                    span.firstRow = startRow;
                                    var joint = GetOrCreateCellBorders(line, headerCount);
                                    joint.rightBorder = span.painter;
                                }
                                span.firstRow -= shift;
                                span.lastRow -= shift;
                                if (span.lastRow == rows.Count)
                                {
                                    bottomJoints[line] = span.painter;
                                    var borders = new Q.CellBorders2(line, rows.Count) { bottomBorder = span.painter };
                                    if (line > 0)
                                        borders.topBorder = bottomEdges[line - 1];
                                    if (line < columnCount)
                                        borders.leftBorder = bottomEdges[line];
                                    cellBorders.Add(borders);
                                }
                            }
                        }
                    }
                    gridColumns.Add(gridColumn);
                }
            }

            // Builds the bottom line for both branches, using the same run splitting as the top
            // line, with joints placed at row rows.Count.
            gridRow = new TableGridRow(this) { Height = bottomHeight };
            fillStart = 0;
            edge = bottomEdges[0];
            for (int column = 1; column < columnCount; column++)
            {
                if (bottomJoints[column] != null)
                {
                    gridRow.HasMinimumSize.Add(new Q.ColumnFill(edge, fillStart, column));
                    fillStart = column;
                    edge = bottomEdges[column];
                }
                else if (!ReferenceEquals(bottomEdges[column], edge))
                {
                    gridRow.HasMinimumSize.Add(new Q.ColumnFill(edge, fillStart, column));
                    fillStart = column;
                    var joint = new Q.CellBorders2(column, rows.Count) { topBorder = edge };
                    edge = bottomEdges[column];
                    joint.leftBorder = edge;
                    cellBorders.Add(joint);
                }
            }
            gridRow.HasMinimumSize.Add(new Q.ColumnFill(edge, fillStart, columnCount));
            gridRows.Add(gridRow);

            // Recomputes the height, since the source's value was copied by CopyFrom and no longer
            // fits the new rows.
            UpdateActualHeight();
        }

        /// <summary>
        /// Deep-copies the column list and copies the remaining fields by assignment. The rows,
        /// lines and joints are built by the calling constructor.
        /// </summary>
        private void CopyFrom(TableFragment source)
        {
            int count = source.columns.Count;
            columns = new List<TableColumn>(count);
            for (int index = 0; index < count; index++)
                columns.Add(new TableColumn(source.columns[index]));

            frameBorder = source.frameBorder;
            captionSpacing = source.captionSpacing;
            cellSpacing = source.cellSpacing;
            clipRect = source.clipRect;
            bodyRect = source.bodyRect;
            leftBorder = source.leftBorder;
            rightBorder = source.rightBorder;
            topBorder = source.topBorder;
            firstRowBorder = source.firstRowBorder;
            lastRowBorder = source.lastRowBorder;
            shading = source.shading;
            horizontalTrack = source.horizontalTrack;
            verticalTrack = source.verticalTrack;
            startPadding = source.startPadding;
            endPadding = source.endPadding;
            fragmentState = source.fragmentState;
            repeatedRowCount = source.repeatedRowCount;
            actualWidth = source.actualWidth;
            actualHeight = source.actualHeight;
            contentOffset = source.contentOffset;
            bottomOffset = source.bottomOffset;
            topOffset = source.topOffset;
            specifiedWidth = source.specifiedWidth;
            indent = source.indent;
            borderThickness = source.borderThickness;
            isWidthSpecified = source.isWidthSpecified;
            isContinued = source.isContinued;
            hasOverflow = source.hasOverflow;
            isReversed = source.isReversed;
            isFixedLayout = source.isFixedLayout;
            hasBorders = source.hasBorders;
            // The cast reaches the base member, because this class's EndsNewPage hides it and
            // stands for repeatedRowCount.
            base.EndsNewPage = ((BlockElement)source).EndsNewPage;
            base.StartsNewPage = source.StartsNewPage;
        }

        /// <summary>
        /// Finds the joint at a grid point or makes a new one. A new one takes its edges from the
        /// row line's fill runs. A run that passes through the point is split there, so the line is
        /// drawn in two parts on either side of the joint. The new joint is added to
        /// cellBorders.
        /// </summary>
        private Q.CellBorders2 GetOrCreateCellBorders(int column, int row)
        {
            var borderList = cellBorders;
            for (int index = 0; index < borderList.Count; index++)
            {
                var borders = borderList[index];
                if (borders.columnIndex == column && borders.rowIndex == row)
                    return borders;
            }

            // gridRows[row] must already exist. The header branch calls this while the lines up to
            // headerCount are present.
            var fills = gridRows[row].HasMinimumSize;
            var created = new Q.CellBorders2(column, row);
            for (int index = 0; index < fills.Count; index++)
            {
                var segment = fills[index];
                // A run crossing the column is split in two there. For example, run [1,4) at
                // column 2 becomes [1,2) and [2,4), and the joint takes that run's edge for both
                // its sides.
                if (segment.startColumn < column && segment.endColumn > column)
                {
                    var tail = new Q.ColumnFill(segment);
                    segment.endColumn = column;
                    tail.startColumn = column;
                    fills.Insert(index + 1, tail);
                    created.topBorder = segment.fill;
                    created.leftBorder = segment.fill;
                    break;
                }
                // Only the first run that touches the column is used. A run starting or ending
                // exactly there fills one side of the joint, and isReversed flips which side.
                if (segment.startColumn == column)
                {
                    if (!isReversed)
                        created.leftBorder = segment.fill;
                    else
                        created.topBorder = segment.fill;
                    break;
                }
                if (segment.endColumn == column)
                {
                    if (!isReversed)
                        created.topBorder = segment.fill;
                    else
                        created.leftBorder = segment.fill;
                    break;
                }
            }
            cellBorders.Add(created);
            return created;
        }

        /// <summary>
        /// Releases each owned row, column and line before the base release.
        /// </summary>
        internal override void Release()
        {
            var columnList = columns;
            for (int index = 0; index<columnList.Count; index++)
                columnList[index].Release();

            var rowList=rows;
            for (int index = 0; index < rowList.Count; index++)
                rowList[index].Release();

            var gridColumnList = gridColumns;
            for (int index = 0; index < gridColumnList.Count; index++)
                gridColumnList[index].Release();

            var gridRowList = gridRows;
            for (int index = 0; index < gridRowList.Count; index++)
                gridRowList[index].Release();

            base.Release();
        }

        /// <summary>
        /// Paints only rows whose IsVisible is true. Cells are painted through TableRow.Paint.
        /// </summary>
        internal override void Paint(GcGraphics g)
        {
            {
                var tableRows = rows;
                for (int index = 0; index < tableRows.Count; index++)
                {
                    var row = tableRows[index];
                    if (row.IsVisible)
                        row.Paint(g);
                }
            }
        }

        /// <summary>
        /// The order sets what overlaps what: frame edges first, then vertical spans, horizontal
        /// runs, joints (which read both line lists), and row contents last. The casts reach the
        /// base IsVisible, because the grid line classes hide it.
        /// </summary>
        internal override void Draw(GcGraphics g)
        {
            var borderRect = Rect.ToRectangleF(null);

            if (hasBorders)//draw table borders
                Q.BorderEdge.DrawEdges(g, borderRect, rightBorder, topBorder, firstRowBorder, lastRowBorder, false);

            var columnLines = gridColumns;
            for (int index = 0; index < columnLines.Count; index++)
            {
                var column = columnLines[index];
                if (((LayoutElement)column).IsVisible)
                    column.Draw(g);
            }

            var rowLines = gridRows;
            for (int index = 0; index < rowLines.Count; index++)
            {
                var row = rowLines[index];
                if (((LayoutElement)row).IsVisible)
                    row.Draw(g);
            }

            var cornerGridLines = cellBorders;
            for (int index = 0; index < cornerGridLines.Count; index++)
                cornerGridLines[index].DrawCell(g, columnLines, rowLines);
            
            var tableRows = rows;
            for (int index = 0; index < tableRows.Count; index++)
            {
                var row = tableRows[index];
                if (row.IsVisible)
                    row.Draw(g);
            }
        }

        /// <summary>
        /// Adds the line under the last row, the bottom frame when borders are on, and each row
        /// with the line above it. For example, rows of 20 and 30, lines of 1, 1 and 2, and a frame
        /// bottom of 0.5 give 2 + 0.5 + 20 + 1 + 30 + 1 = 54.5.
        /// </summary>
        internal void UpdateActualHeight()
        {
            int rowCount = rows.Count;
            float height = gridRows[rowCount].Height;
            if (hasBorders)
                height += frameBorder.Bottom;
            for (int index = 0; index < rowCount; index++)
            {
                height += rows[index].ActualHeight;
                height += gridRows[index].Height;
            }
            actualHeight=height;
        }

        /// <summary>
        /// Fills item with the heights needed to decide a page break at row item.LastRowIndex, with
        /// 0 meaning the body's first row. The Kind field gets the exclusive end of the smallest
        /// block that cannot be split because of merged cells. It reads actualHeight, so
        /// UpdateActualHeight must have run first.
        /// </summary>
        internal void ComputeBreakInfo(Q.TableCellItem item)
        {
            int rowCount = rows.Count;
            int columnCount = columns.Count;
            float height = actualHeight;
            item.LeftOffset = height;
            item.RightOffset = height;

            int headerCount = repeatedRowCount;
            // A table made only of header rows cannot be split, so every figure is the full
            // height.
            if (headerCount == rowCount)
            {
                item.KeepWithNext = height;
                item.IsPinned = height;
                return;
            }
            //计算顶部重复行的高度
            float headerHeight = 0;
            for (int index = 0; index < headerCount; index++)
            {
                headerHeight += gridRows[index].Height;
                headerHeight += rows[index].ActualHeight;
            }

            float headerLineHeight = gridRows[headerCount].Height;

            //计算包含单元格垂直合并的行
            int startRow = item.LastRowIndex;
            // A LastRowIndex of 0 means the break starts right after the header rows.
            if (startRow == 0)
                startRow = headerCount;
            float startLineHeight = gridRows[startRow].Height;
            int lastRow = startRow;
            // Extends the block to cover vertical merges. Each pass checks only row lastRow and
            // jumps to the furthest row any of its cells reaches, stopping once nothing reaches
            // further. For example, a cell in row 4 with RowSpan 3 moves lastRow to 6, and row 6
            // is then checked.
            while (true)
            {
                bool done = true;
                var cells = rows[lastRow].Cells;
                int maxRow = lastRow;
                for (int column = 0; column < columnCount; column++)
                {
                    var cell = cells[column];
                    maxRow = System.Math.Max(maxRow, cell.RowIndex + cell.RowSpan - 1);
                }
                if (lastRow < maxRow)
                {
                    lastRow = maxRow;
                    done = false;
                }
                if (done == true)
                    break;
            }
            lastRow = lastRow + 1;
            item.Kind = lastRow;

            // segmentHeight covers the block's rows and the line below each. remainingHeight adds
            // every row after the block up to the end.
            float segmentHeight = 0;
            for (int index = startRow; index < lastRow; index++)
            {
                segmentHeight += rows[index].ActualHeight;
                segmentHeight += gridRows[index + 1].Height;
            }

            float remainingHeight = segmentHeight;
            for (int index=lastRow;index<rowCount; index++)
            {
                remainingHeight += rows[index].ActualHeight;
                remainingHeight += gridRows[index + 1].Height;
            }

            float borderHeight = 0;
            if (hasBorders)
                borderHeight =frameBorder.Bottom;

            // For example, with a header row of 10, a line above it of 1, a line below it of 1,
            // two block rows of 20 each with 1-high lines and no frame, this gives 11 + 1 + 42 =
            // 54.
            item.IsPinned = headerHeight + headerLineHeight + segmentHeight + borderHeight;
            if (item.LastRowIndex == 0)
            {
                item.KeepWithNext = item.IsPinned;
                return;
            }

            // LeftOffset prices all remaining rows under a repeated header. RightOffset prices
            // them under only the starting line.
            item.LeftOffset = headerHeight + headerLineHeight + remainingHeight + borderHeight;
            item.RightOffset = startLineHeight + remainingHeight + borderHeight;

            //绘制除重复行之外的表格高度
            item.KeepWithNext = startLineHeight + segmentHeight + borderHeight;
        }
    }

    /// <summary>
    /// A vertical grid line. HasMinimumSize is its list of border spans and IsVisible returns the
    /// owning fragment. Draw passes both the fragment and this line's Rect to each span.
    /// </summary>
    public class TableGridColumn : LayoutElement
    {
        internal new TableFragment IsVisible => fragment;

        readonly TableFragment fragment;

        internal new List<Q.TableBorderSpan> HasMinimumSize => spans;

        readonly List<Q.TableBorderSpan> spans=new List<Q.TableBorderSpan>();

        internal float Width { get => width; set => width = value; }

        float width;

        internal TableGridColumn(TableFragment fragment)
        {
            this.fragment = fragment;
        }

        /// <summary>
        /// Spans are copied one by one into a fresh list, so the cutting constructor can remove
        /// spans without changing the source line's list.
        /// </summary>
        internal TableGridColumn(TableGridColumn source, TableFragment fragment)
        {
            this.fragment = fragment;
            var sourceSpans = source.HasMinimumSize;
            int count = sourceSpans.Count;
            spans = new List<Q.TableBorderSpan>(count);
            for (int index = 0; index < count; index++)
                spans.Add(new Q.TableBorderSpan(sourceSpans[index]));
            width = source.width;
        }

        internal override void Draw(GcGraphics g)
        {
            foreach (var span in spans)
                span.DrawBorder(g,fragment, Rect);
        }
    }

    /// <summary>
    /// A horizontal grid line. HasMinimumSize is its list of column runs, each with an edge and a
    /// start and end column, and Height is the space it takes in the height sums.
    /// </summary>
    public class TableGridRow : LayoutElement
    {
        internal new TableFragment IsVisible => fragment;

        readonly TableFragment fragment;

        internal new List<Q.ColumnFill> HasMinimumSize => fills;

        readonly List<Q.ColumnFill> fills=new List<Q.ColumnFill>();

        internal float Height { get => height; set => height = value; }
        float height;

        internal TableGridRow(TableFragment fragment)
        {
            this.fragment = fragment;
        }

        /// <summary>
        /// Runs are copied into a fresh list, so GetOrCreateCellBorders can insert split runs
        /// without changing the source line.
        /// </summary>
        internal TableGridRow(TableGridRow source, TableFragment fragment)
        {
            this.fragment = fragment;
            var sourceFills = source.HasMinimumSize;
            int count = sourceFills.Count;
            fills = new List<Q.ColumnFill>(count);
            for (int index = 0; index < count; index++)
                fills.Add(new Q.ColumnFill(sourceFills[index]));
            height = source.height;
        }

        internal override void Draw(GcGraphics g)
        {
            foreach (var line in this.fills)
                line.Draw(g, fragment, Rect);
        }
    }

    /// <summary>
    /// One laid-out row. Cells holds an entry per column, and a merged cell appears in every slot
    /// it covers. Paint and Draw act only at the cell's own origin slot, so a merged cell is drawn
    /// once.
    /// </summary>
    public class TableRow : LayoutElement
    {
        public Row WordRow => wordRow;

        public List<TableCell> Cells => cells;

        public int RowIndex => rowIndex;

        public bool HeadingRow { get => headingRow; internal set => headingRow = value; }

        /// <summary>
        /// Setting a height also raises hasActualHeight. The copy constructor copies both fields
        /// directly.
        /// </summary>
        public float ActualHeight { get => actualHeight; internal set { actualHeight = value; hasActualHeight = true; } }

        readonly Row wordRow;

        readonly List<TableCell> cells;

        readonly int rowIndex;

        float actualHeight;

        internal float MinimumHeight { get => minimumHeight; set { minimumHeight = value;hasMinimumHeight = true; } }
        float minimumHeight;

        /// <summary>
        /// Setting a specified height raises hasMinimumSize, the flag exposed as HasMinimumSize.
        /// </summary>
        internal float SpecifiedHeight { get => specifiedHeight; set { specifiedHeight = value; hasMinimumSize = true; } }
        float specifiedHeight;

        internal bool IsFirstOnPage { get => isFirstOnPage; set => isFirstOnPage = value; }
        bool isFirstOnPage;

        internal float TopMargin { get => topMargin; set => topMargin = value; }
        float topMargin;

        internal float BottomMargin { get => bottomMargin; set => bottomMargin = value; }
        float bottomMargin;

        internal bool HasMinimumHeight { get => hasMinimumHeight; set => hasMinimumHeight = value; }
        bool hasMinimumHeight;

        bool headingRow;

        internal bool IsContinuation { get => isContinuation; set => isContinuation = value; }
        bool isContinuation;

        internal bool HasActualHeight { get => hasActualHeight; set => hasActualHeight = value; }
        bool hasActualHeight;

        /// <summary>
        /// 是否此行的高度已经被表格设置应用过。
        /// </summary>
        internal new bool HasMinimumSize { get => hasMinimumSize; set => hasMinimumSize = value; }
        bool hasMinimumSize;

        internal TableRow(Row row, int rowIndex)
        {
            wordRow = row;
            cells = new List<TableCell>();
            this.rowIndex = rowIndex;
        }

        /// <summary>
        /// The cell link decides sharing. The first row that meets a source cell creates its copy
        /// with this row's new index and stores it in the link. Later rows holding the same cell
        /// reuse that copy, which is why all links must be cleared first.
        /// </summary>
        internal TableRow(TableRow source, TableFragment fragment, int rowIndex)
        {
            wordRow = source.WordRow;
            var sourceCells = source.Cells;
            int count = sourceCells.Count;
            cells = new List<TableCell>(count);
            this.rowIndex = rowIndex;
            for (int index = 0; index < count; index++)
            {
                var cell = sourceCells[index];
                if (cell.IsVisible == null)
                    cell.IsVisible = new TableCell(cell, fragment, rowIndex);
                cells.Add(cell.IsVisible);
            }
            actualHeight = source.actualHeight;
            minimumHeight = source.minimumHeight;
            specifiedHeight = source.specifiedHeight;
            topMargin = source.topMargin;
            bottomMargin = source.bottomMargin;
            isFirstOnPage = source.isFirstOnPage;
            headingRow = source.headingRow;
            isContinuation = source.isContinuation;
            hasMinimumSize = source.hasMinimumSize;
            hasActualHeight = source.hasActualHeight;
            hasMinimumHeight = source.hasMinimumHeight;
        }

        /// <summary>
        /// Resets every cell's link to null, so the next copy creates fresh cells instead of
        /// reusing ones made for an earlier fragment.
        /// </summary>
        internal void ClearCellLinks()
        {
            var cellList = cells;
            int count = cellList.Count;
            for (int index = 0; index < count; index++)
                cellList[index].IsVisible = null;
        }

        internal override void Release()
        {
            var cellList=cells;
            for (int index = 0; index < cellList.Count; index++)
                cellList[index].Release();

            base.Release();
        }

        internal override void Paint(GcGraphics g)
        {
            var cellList = cells;
            for (int index = 0; index < cellList.Count; index++)
            {
                var cell = cellList[index];
                // Only the slot at the cell's own column and row is painted. Other slots holding
                // the same merged cell are skipped.
                if (cell.ColumnIndex == index && cell.RowIndex == rowIndex)
                {
                    if (((LayoutElement)cell).IsVisible)
                        cell.Paint(g);
                }
            }
        }

        internal override void Draw(GcGraphics g)
        {
            var cellList = cells;
            for (int index = 0; index < cellList.Count; index++)
            {
                var cell = cellList[index];
                // Same origin check as Paint, so a merged cell spanning several slots is drawn
                // once.
                if (cell.ColumnIndex == index && cell.RowIndex == rowIndex)
                {
                    if (((LayoutElement)cell).IsVisible)
                        cell.Draw(g);
                }
            }
        }
    }
}
