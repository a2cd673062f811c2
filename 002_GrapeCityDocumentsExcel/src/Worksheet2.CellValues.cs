/*
 * Reads and writes the cell content of a worksheet. GetRangeFormats2 builds a grid of CellData for
 * a block of cells in layers: stored values first, then three per-cell lookups, formats resolved
 * by CalculateRanges, conditional-format results, sparkline settings and finally display text. The
 * setters write numbers, booleans, errors, text, formulas or arbitrary objects through
 * ChartObjects, many of them inside a disposable Book.CellMap.jf scope. They then call RefreshCell
 * so that PivotTables.ApplyRuleRange and Tables.UpdateHeaderNames run over each changed area.
 * Several setters also add ranges to BoolCells.e or remove them, and ExpandRanges widens a request
 * with spill ranges and ranges that BoolCells.e already holds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor, IDrawingHost, ICalcHost
    {
        /// <summary>
        /// Returns a grid indexed [column, row] with columnCount by rowCount entries, where every
        /// entry carries its sheet row and column and whatever the layered passes below assign. The
        /// passes run in a fixed order. Values come first because the later passes read cell.Row
        /// and cell.Column, which only the value pass sets.
        /// </summary>
        public CellData[,] GetRangeFormats2(int row, int column, int rowCount, int columnCount)
        {
            // The two span lists drive all later indexing: columnOffset + k and rowOffset + n
            // address the cells array. The span lengths must therefore add up to no more than
            // columnCount and rowCount, or the indexing goes past the array bounds.
            IList<IndexSpan> columnSpans = Columns.GetSpans(column, columnCount, true).ToList();
            IList<IndexSpan> rowSpans = Rows.GetSpans(row, rowCount, true).ToList();
            // Every grid slot is created up front, so later passes can assign fields without null
            // checks. RowSpan and ColumnSpan start as the slot's grid position; for example,
            // cells[2, 5] gets ColumnSpan 2 and RowSpan 5.
            CellData[,] cells = new CellData[columnCount, rowCount];
            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    cells[i, j] = new CellData { RowSpan = j, ColumnSpan = i };
                }
            }

            // This runs on the whole requested block before any column store is read.
            ChartObjects.SpillStore.ak(new CellRange5(row, column, rowCount, columnCount));

            // columnOffset is the grid column where the current column span starts. It grows by
            // each span's length c, so the second span starts right after the first.
            int columnOffset = 0;
            for (int spanIndex = 0; spanIndex < columnSpans.Count; spanIndex++)
            {
                IndexSpan columnSpan = columnSpans[spanIndex];
                for (int k = 0; k < columnSpan.c; k++)
                {
                    int currentColumn = columnSpan.iux + k;
                    // Columns at or past ChartObjects.ColumnCount plus the SpillStore column count
                    // get no value lookup. The else branch only stamps their sheet coordinates.
                    if (currentColumn < ChartObjects.ColumnCount + ChartObjects.SpillStore.Columns.Count)
                    {
                        // One store per sheet column is fetched here and reused for every row span
                        // of that column.
                        CellValueStore store = ChartObjects.GetColumn(currentColumn, true);
                        int rowOffset = 0;
                        for (int r = 0; r < rowSpans.Count; r++)
                        {
                            IndexSpan rowSpan = rowSpans[r];
                            // A c-by-1 buffer receives the stored values of one row span in this
                            // single column. FillValueArray writes them starting at buffer
                            // position (0, 0).
                            object[,] values = new object[rowSpan.c, 1];
                            ChartObjects.FillValueArray(rowSpan.iux, currentColumn, rowSpan.c, store, values, 0, 0);
                            for (int n = 0; n < values.Length; n++)
                            {
                                // The grid row is rowOffset + n. rowOffset counts the rows of the
                                // spans already handled, so the row spans stack one after another
                                // down the grid.
                                CellData cell = cells[columnOffset + k, rowOffset + n];
                                cell.Row = rowSpan.iux + n;
                                cell.Column = currentColumn;
                                // When GetStringIdAt returns a non-negative id that Book.y.f
                                // accepts, the cell value comes from Book.y.d for that id instead
                                // of from the filled buffer. A negative id always uses the buffer
                                // value.
                                int stringId = ChartObjects.GetStringIdAt(cell.Row, cell.Column);
                                if (stringId >= 0 && ChartObjects.Book.y.f(stringId))
                                {
                                    cell.Value = ChartObjects.Book.y.d(stringId);
                                }
                                else
                                {
                                    cell.Value = values[n, 0];
                                }
                                // Only cells in the column at OutlineColumn.SelectedIndex get a
                                // Protection value, read from GetColumnOutlineState for the cell's
                                // row. Other cells keep the default.
                                if (cell.Column == OutlineColumn.SelectedIndex)
                                {
                                    cell.Protection = GetColumnOutlineState(cell.Row);
                                }
                            }
                            for (int n = values.Length; n < rowSpan.c; n++)
                            {
                                CellData cell = cells[columnOffset + k, rowOffset + n];
                                cell.Row = rowSpan.iux + n;
                                cell.Column = currentColumn;
                                if (cell.Column == OutlineColumn.SelectedIndex)
                                {
                                    cell.Protection = GetColumnOutlineState(cell.Row);
                                }
                            }
                            // rowOffset moves past this span, so the next row span fills the grid
                            // rows directly below it.
                            rowOffset += rowSpan.c;
                        }
                    }
                    else
                    {
                        // These columns get no values, but their sheet Row and Column are still
                        // set. The format, conditional-format, sparkline and text passes depend on
                        // those coordinates.
                        int rowOffset = 0;
                        for (int r = 0; r < rowSpans.Count; r++)
                        {
                            IndexSpan rowSpan = rowSpans[r];
                            for (int n = 0; n < rowSpan.c; n++)
                            {
                                CellData cell = cells[columnOffset + k, rowOffset + n];
                                cell.Row = rowSpan.iux + n;
                                cell.Column = currentColumn;
                            }
                            rowOffset += rowSpan.c;
                        }
                    }
                }
                // The next column span's cells start right after this span's c columns in the
                // grid.
                columnOffset += columnSpan.c;
            }

            for (int i = 0; i < columnCount; i++)
            {
                for (int j = 0; j < rowCount; j++)
                {
                    CellData cell = cells[i, j];
                    // Each of the three lookups below runs only while its own cache field is
                    // non-null, so any of Style, Format and Hyperlink can stay unset on its own.
                    // Each call passes the sheet coordinates from the value pass.
                    if (styleCache != null)
                    {
                        cell.Style = CellTypes.a(cell.Row, cell.Column, true);
                    }
                    if (fontCache != null)
                    {
                        cell.Format = RowStyles.a(cell.Row, cell.Column, true);
                    }
                    if (borderCache != null)
                    {
                        cell.Hyperlink = CellStyles.a(cell.Row, cell.Column, true);
                    }
                }
            }

            // The operand holds one range per pair of row span and column span. For example, 2 row
            // spans and 3 column spans give 6 ranges, which together cover the sheet cells behind
            // the grid.
            CalcOperand ranges = new CalcOperand();
            for (int r = 0; r < rowSpans.Count; r++)
            {
                for (int c = 0; c < columnSpans.Count; c++)
                {
                    ranges.o(new CellRange5(rowSpans[r].iux, columnSpans[c].iux, rowSpans[r].c, columnSpans[c].c));
                }
            }

            // The result stores formats as Positions, which are runs of rows, each holding column
            // runs. Each column run points into Values through ivb. All six options are passed as
            // true.
            CellFormatList<CellFormat4> formats = CalculateRanges(ranges, true, true, true, true, true, true);
            int rowBase = 0;
            // rowBase and columnBase start at 0, so positions are counted relative to the grid,
            // not to the sheet. For example, a position with d = 2 and runs (d = 3, ivb = 0) and
            // (d = 1, ivb = 4) gives Values[0] to the first three columns of two rows and
            // Values[4] to the fourth.
            for (int i = 0; i < formats.Positions.k; i++)
            {
                RowSpan<int> span = formats.Positions[i];
                for (int j = 0; j < span.d; j++)
                {
                    // columnBase is reset for every row inside a position, because each row of the
                    // position repeats the same column runs.
                    int columnBase = 0;
                    for (int m = 0; m < span.e.RunCount; m++)
                    {
                        RangeEntry<int> entry = span.e[m];
                        for (int n = 0; n < entry.d; n++)
                        {
                            cells[j + rowBase, n + columnBase].Border = formats.Values[entry.ivb];
                        }
                        columnBase += entry.d;
                    }
                }
                rowBase += span.d;
            }

            // Unlike the format list above, these spans and entries are compared with cell.Column
            // and cell.Row, so they are in sheet coordinates. ivn and ivo bound a span's columns,
            // and iuz and iva bound an entry's rows, each as a half-open interval.
            CellFormatList<ConditionalFormat> conditions = EvaluateConditionalFormats(row, column, rowCount, columnCount);
            if (!conditions.IsEmpty)
            {
                // startSpan carries over between grid columns. For columns visited in ascending
                // order, the span list is then not rescanned from the start for each column.
                int startSpan = 0;
                for (int i = 0; i < columnCount; i++)
                {
                    // The sheet column is read from row 0, since every slot in grid column i was
                    // given the same sheet column by the value pass.
                    int cellColumn = cells[i, 0].Column;
                    for (int s = startSpan; s < conditions.Positions.k; s++)
                    {
                        RowSpan<int> span = conditions.Positions[s];
                        // The early break relies on the spans being ordered by ascending start
                        // column. Once a span starts after this column, no later span can contain
                        // it.
                        if (cellColumn < span.ivn)
                        {
                            break;
                        }
                        // Here ivn <= cellColumn < ivo. A span that ends at or before the column
                        // is passed over and the scan goes on.
                        if (cellColumn < span.ivo)
                        {
                            int startEntry = 0;
                            for (int j = 0; j < rowCount; j++)
                            {
                                CellData cell = cells[i, j];
                                int cellRow = cell.Row;
                                // Entries are searched from startEntry, the last entry that
                                // matched in this column. This relies on grid rows appearing in
                                // ascending sheet-row order. A row below an entry's iuz stops the
                                // search with no match.
                                for (int m = startEntry; m < span.e.RunCount; m++)
                                {
                                    RangeEntry<int> entry = span.e[m];
                                    if (cellRow < entry.iuz)
                                    {
                                        break;
                                    }
                                    if (cellRow < entry.iva)
                                    {
                                        ConditionalFormat format = conditions.Values[entry.ivb];
                                        // DataBar and IconSet are copied only when present, so an
                                        // earlier value on the cell is kept otherwise.
                                        if (format.DataBar != null)
                                        {
                                            cell.Comment = format.DataBar;
                                        }
                                        if (format.IconSet.HasValue)
                                        {
                                            cell.ValueType = format.IconSet;
                                        }
                                        // IsLocked is always written for a matched cell: it takes
                                        // HideText when set and false when not.
                                        if (format.HideText.HasValue)
                                        {
                                            cell.IsLocked = format.HideText.Value;
                                        }
                                        else
                                        {
                                            cell.IsLocked = false;
                                        }
                                        // The next row resumes from this entry instead of index 0.
                                        // A row that matches the same entry again is found at
                                        // once.
                                        startEntry = m;
                                        break;
                                    }
                                }
                            }
                            // The next grid column starts its span search here. A span that also
                            // covers the next column does not have to be found again.
                            startSpan = s;
                        }
                    }
                }
            }

            // The sparkline query starts at the first row span's and first column span's iux. Its
            // counts are the last span's iuy minus that start. At least one span of each kind must
            // exist, or indexing [0] throws.
            IList<Tuple<SparklineGroup, Sparkline2>> sparklines = GetSparklineData(
                rowSpans[0].iux,
                columnSpans[0].iux,
                rowSpans[rowSpans.Count - 1].iuy - rowSpans[0].iux,
                columnSpans[columnSpans.Count - 1].iuy - columnSpans[0].iux);
            if (sparklines != null)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    for (int j = 0; j < rowCount; j++)
                    {
                        CellData cell = cells[i, j];
                        CellPicture2 picture = null;
                        // A cell takes the first sparkline whose g range equals the 1x1 range at
                        // that cell. The break at the end of the match stops the search, so later
                        // duplicates for the same cell are ignored.
                        foreach (Tuple<SparklineGroup, Sparkline2> item in sparklines)
                        {
                            if (item.Item2.g.Equals(new CellRange5(cell.Row, cell.Column, 1, 1)))
                            {
                                SparklineGroup group = item.Item1;
                                // A new picture is built for each matching cell, and every display
                                // setting is copied from the sparkline's group.
                                picture = new CellPicture2();
                                picture.SeriesColor = group.ah;
                                picture.NegativeColor = group.ai;
                                picture.AxisColor = group.aj;
                                picture.FirstMarkerColor = group.ak;
                                picture.LastMarkerColor = group.al;
                                picture.HighMarkerColor = group.am;
                                picture.LowMarkerColor = group.an;
                                picture.Type = group.az;
                                picture.MarkersColor = group.ao;
                                picture.LineWeight = group.ax;
                                picture.ShowFirst = group.ap;
                                picture.ShowLast = group.aq;
                                picture.ShowNegative = group.ar;
                                picture.ShowHigh = group.@as;
                                picture.ShowLow = group.at;
                                picture.ShowMarkers = group.au;
                                picture.DisplayBlanksAs = group.ay;
                                picture.RightToLeft = group.ba;
                                picture.DisplayXAxis = group.bb;
                                picture.DisplayHidden = group.bc;
                                picture.IsCustomized = group.bf;
                                // When group.ae is set, its gi and gj serve as the offsets for
                                // resolving group.ag. Otherwise the sparkline's own cell row and
                                // column are the offsets.
                                if (group.ae != null)
                                {
                                    picture.DateValues = GetValues(group.ag, group.ae.gi, group.ae.gj, group.bc);
                                }
                                else
                                {
                                    picture.DateValues = GetValues(group.ag, item.Item2.g.Row, item.Item2.g.Column, group.bc);
                                }
                                // The sparkline's values come from its reference f, resolved
                                // relative to the sparkline's own cell, with group.bc passed as
                                // the asValues argument of GetValues.
                                picture.Values = GetValues(item.Item2.f, item.Item2.g.Row, item.Item2.g.Column, group.bc);

                                // The axis maximum depends on the string group.be, matched
                                // case-sensitively. "individual" takes the max of this sparkline's
                                // values, "group" pools the values of every sparkline in group.af,
                                // and "custom" uses group.av. Any other string leaves
                                // double.MinValue.
                                double maximum = double.MinValue;
                                switch (group.be)
                                {
                                    case "individual":
                                        maximum = GetMinMax(picture.Values).Item1;
                                        break;
                                    case "group":
                                        List<object> groupValues = new List<object>();
                                        for (int g = 0; g < group.af.Count; g++)
                                        {
                                            Sparkline2 sparkline = group.af[g];
                                            groupValues.AddRange(GetValues(sparkline.f, sparkline.g.Row, sparkline.g.Column, group.bc));
                                        }
                                        maximum = GetMinMax(groupValues).Item1;
                                        break;
                                    case "custom":
                                        maximum = group.av;
                                        break;
                                }
                                picture.Maximum = maximum;

                                // The minimum follows the same scheme with group.bd and group.aw,
                                // using Item2 of GetMinMax. An unmatched string leaves
                                // double.MaxValue.
                                double minimum = double.MaxValue;
                                switch (group.bd)
                                {
                                    case "individual":
                                        minimum = GetMinMax(picture.Values).Item2;
                                        break;
                                    case "group":
                                        List<object> groupValues = new List<object>();
                                        for (int g = 0; g < group.af.Count; g++)
                                        {
                                            Sparkline2 sparkline = group.af[g];
                                            groupValues.AddRange(GetValues(sparkline.f, sparkline.g.Row, sparkline.g.Column, group.bc));
                                        }
                                        minimum = GetMinMax(groupValues).Item2;
                                        break;
                                    case "custom":
                                        minimum = group.aw;
                                        break;
                                }
                                picture.Minimum = minimum;
                                break;
                            }
                        }
                        // picture stays null when no sparkline matched, so cells without one get a
                        // null Picture.
                        cell.Picture = picture;
                    }
                }
            }

            // Text is filled only while filters is non-null. Each cell then gets its stored
            // string, or failing that a hyperlink URL, through GetDisplayText2.
            if (filters != null)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    for (int j = 0; j < rowCount; j++)
                    {
                        CellData cell = cells[i, j];
                        cell.Text = GetDisplayText2(cell.Row, cell.Column);
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// Returns (maximum, minimum), in that order, over the numeric view of the values. Nulls
        /// and CalcError values are skipped, while strings, ItemProperties and KeyedValue count as
        /// 0. For example, [3, "x", null, -2] gives (3, -2), and ["a"] gives (0, 0). An empty or
        /// all-skipped list returns (double.MinValue, double.MaxValue).
        /// </summary>
        public Tuple<double, double> GetMinMax(List<object> values)
        {
            double maximum = double.MinValue;
            double minimum = double.MaxValue;
            for (int i = 0; i < values.Count; i++)
            {
                object value = values[i];
                if (value == null)
                {
                    continue;
                }
                double number;
                if (value is string || value is ItemProperties || value is KeyedValue)
                {
                    number = 0d;
                }
                else
                {
                    if (value is CalcError)
                    {
                        continue;
                    }
                    number = Convert.ToDouble(value);
                }
                if (number < minimum)
                {
                    minimum = number;
                }
                if (number > maximum)
                {
                    maximum = number;
                }
            }
            return new Tuple<double, double>(maximum, minimum);
        }

        /// <summary>
        /// A string stored at the cell takes priority. Only without one are the Hyperlink2 items of
        /// filters searched for an item whose range is exactly this single cell, and then the URL
        /// built from that item is returned. Returns null when neither is found.
        /// </summary>
        private string GetDisplayText2(int row, int column)
        {
            string text = ChartObjects.GetStringAt(row, column);
            if (text != null)
            {
                return text;
            }
            if (filters == null || filters.Items == null)
            {
                return null;
            }
            CellRange5 cellRange = new CellRange5(row, column, 1, 1);
            foreach (Hyperlink2 link in filters.Items)
            {
                if (link.Range.Equals(cellRange))
                {
                    return Hyperlink2.BuildUrl(link);
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves a reference to a flat list of cell contents. asValues chooses GetValuesArray
        /// over GetTextArray. An absolute reference reads this sheet at its stored coordinates. A
        /// relative one reads the sheet named by reference.SheetName after shifting each relative
        /// part by the offsets.
        /// </summary>
        public List<object> GetValues(CellReference reference, int rowOffset, int columnOffset, bool asValues)
        {
            object[,] values = null;
            if (reference.IsAbsolute)
            {
                if (asValues)
                {
                    values = GetValuesArray(reference.StartRow, reference.StartColumn, reference.RowCount, reference.ColumnCount, false);
                }
                else
                {
                    values = GetTextArray(reference.StartRow, reference.StartColumn, reference.RowCount, reference.ColumnCount, false);
                }
            }
            else
            {
                int startRow = reference.StartRow;
                int startColumn = reference.StartColumn;
                int endRow = reference.EndRow;
                int endColumn = reference.EndColumn;
                int rowCount = reference.RowCount;
                int columnCount = reference.ColumnCount;
                // For a range, each of the four corner parts is shifted only if that part is
                // relative, and the counts are recomputed from the shifted ends. For example, rows
                // 0 to 1 with both row parts relative and rowOffset 5 become rows 5 to 6, giving
                // rowCount 2.
                if (reference.IsRange)
                {
                    if (reference.IsRowRelative)
                    {
                        startRow += rowOffset;
                    }
                    if (reference.IsColumnRelative)
                    {
                        startColumn += columnOffset;
                    }
                    if (reference.IsLastRowRelative)
                    {
                        endRow += rowOffset;
                    }
                    if (reference.IsLastColumnRelative)
                    {
                        endColumn += columnOffset;
                    }
                    rowCount = endRow - startRow + 1;
                    columnCount = endColumn - startColumn + 1;
                }
                else
                {
                    if (reference.IsRowRelative)
                    {
                        startRow += rowOffset;
                    }
                    if (reference.IsColumnRelative)
                    {
                        startColumn += columnOffset;
                    }
                }
                Worksheet2 sheet = Book.Worksheets2[reference.SheetName];
                // When no sheet has that name, values stays null and an empty list is returned.
                if (sheet != null)
                {
                    if (asValues)
                    {
                        values = sheet.GetValuesArray(startRow, startColumn, rowCount, columnCount, false);
                    }
                    else
                    {
                        values = sheet.GetTextArray(startRow, startColumn, rowCount, columnCount, false);
                    }
                }
            }

            List<object> result = new List<object>();
            if (values != null)
            {
                // The 2D result is flattened with the first array dimension outermost. A 2x2 array
                // gives [0,0], [0,1], [1,0], [1,1].
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    for (int j = 0; j < values.GetLength(1); j++)
                    {
                        result.Add(values[i, j]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// After cell content changes, this runs both follow-up updates over the given area. The
        /// defaults cover a single cell.
        /// </summary>
        private void RefreshCell(int row, int column, int rowCount = 1, int columnCount = 1)
        {
            PivotTables.ApplyRuleRange(row, column, rowCount, columnCount);
            Tables.UpdateHeaderNames(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// Runs the same two updates as RefreshCell for each range produced by ranges.ac().
        /// </summary>
        private void RefreshRanges(CalcOperand ranges)
        {
            foreach (CellRange5 range in ranges.ac())
            {
                PivotTables.ApplyRuleRange(range.Row, range.Column, range.RowCount, range.ColumnCount);
                Tables.UpdateHeaderNames(range.Row, range.Column, range.RowCount, range.ColumnCount);
            }
        }

        /// <summary>
        /// The write and the refresh run inside the scope returned by Book.CellMap.jf(false,
        /// false). The using block disposes that scope even if either call throws. The boolean and
        /// error setters below use the same pattern.
        /// </summary>
        public void SetCellDouble(int row, int column, double value)
        {
            using (Book.CellMap.jf(false, false))
            {
                ChartObjects.SetNumberCell(row, column, value);
                RefreshCell(row, column, 1, 1);
            }
        }

        public void SetCellBool(int row, int column, bool value)
        {
            using (Book.CellMap.jf(false, false))
            {
                ChartObjects.SetBoolCell(row, column, value);
                RefreshCell(row, column, 1, 1);
            }
        }

        public void SetError(int row, int column, CalcError error)
        {
            using (Book.CellMap.jf(false, false))
            {
                ChartObjects.SetErrorCell(row, column, error);
                RefreshCell(row, column, 1, 1);
            }
        }

        /// <summary>
        /// Same pattern as SetCellDouble, except that refresh false skips RefreshCell. flag is
        /// passed to SetTextCell as is.
        /// </summary>
        public void SetCellString(int row, int column, string text, bool refresh = true, bool flag = false)
        {
            using (Book.CellMap.jf(false, false))
            {
                ChartObjects.SetTextCell(row, column, text, flag);
                if (refresh)
                {
                    RefreshCell(row, column, 1, 1);
                }
            }
        }

        public void SetCellText(int row, int column, string formula, bool flag1, bool flag2, bool? flag3 = default)
        {
            SetRangesText(new[] { new CellRange5(row, column, 1, 1) }, formula, flag1, flag2, flag3);
        }

        /// <summary>
        /// A null or empty formula clears the content of the ranges through SetRangesValue and
        /// returns. In that case Book.CellMap.im is not called and no refresh happens here.
        /// </summary>
        public void SetRangesText(IEnumerable<CellRange5> ranges, string formula, bool flag1, bool flag2, bool? flag3 = default)
        {
            using (Book.CellMap.jf(true, true))
            {
                if (string.IsNullOrEmpty(formula))
                {
                    SetRangesValue(ranges, PartKinds.Content, true);
                    return;
                }
                Book.CellMap.im();
                string formatCode, functionName;
                // The out values drive two follow-ups on the changed ranges. A non-null formatCode
                // is applied as a style carrying only the FormatCode part, and a function name
                // equal to "HYPERLINK" (exact case) assigns the text "Hyperlink".
                RangeMap<int> changed = ChartObjects.SetArrayFormulaText(ranges, formula, flag1, flag2, flag3, out formatCode, out functionName, default(CellRange5));
                if (formatCode != null)
                {
                    CellFormat4 format = new CellFormat4 { FormatCode = formatCode, appliedFlags = StyleParts.FormatCode };
                    Charts.ApplyStyle(changed.av(), format, false, false);
                }
                if (functionName == "HYPERLINK")
                {
                    Charts.AssignText(changed.av(), "Hyperlink");
                }
                // The written ranges are removed from BoolCells.e before the refresh.
                // SetRangesStyleText instead adds its ranges there.
                BoolCells.e.RemoveRanges(ranges);
                foreach (CellRange5 range in ranges)
                {
                    RefreshCell(range.Row, range.Column, range.RowCount, range.ColumnCount);
                }
            }
        }

        /// <summary>
        /// Unlike SetRangesText, this records the formula through PageSetup.SetRangesFormula and
        /// writes to the expanded ranges. It passes the first original range as the last argument,
        /// so ranges must not be empty: First throws on an empty sequence.
        /// </summary>
        public void SetRangesStyleText(IEnumerable<CellRange5> ranges, string formula, bool flag1, bool flag2, bool? flag3 = default)
        {
            using (Book.CellMap.jf(true, true))
            {
                if (string.IsNullOrEmpty(formula))
                {
                    SetRangesValue(ranges, PartKinds.Content, true);
                    return;
                }
                Book.CellMap.im();
                PageSetup.SetRangesFormula(ranges, formula);
                string formatCode, functionName;
                // Enumerable.Union is deferred, so each later enumeration of expanded computes the
                // distinct union of both sequences again.
                IEnumerable<CellRange5> expanded = ExpandRanges(ranges);
                RangeMap<int> changed = ChartObjects.SetArrayFormulaText(expanded, formula, flag1, flag2, flag3, out formatCode, out functionName, ranges.First());
                // The expanded ranges are added to BoolCells.e with true, so later ExpandRanges
                // calls for these cells find them again through FindValueRanges.
                BoolCells.e.Add(expanded, true);
                if (formatCode != null)
                {
                    CellFormat4 format = new CellFormat4 { FormatCode = formatCode, appliedFlags = StyleParts.FormatCode };
                    Charts.ApplyStyle(changed.av(), format, false, false);
                }
                if (functionName == "HYPERLINK")
                {
                    Charts.AssignText(changed.av(), "Hyperlink");
                }
                foreach (CellRange5 range in expanded)
                {
                    RefreshCell(range.Row, range.Column, range.RowCount, range.ColumnCount);
                }
            }
        }

        /// <summary>
        /// This is the single-range variant that goes through SetFormulaFromRange. It does not call
        /// Book.CellMap.im or change BoolCells.e, and it applies only the format code.
        /// </summary>
        public void SetRangeText(CellRange5 range, string formula, bool flag1, bool flag2)
        {
            using (Book.CellMap.jf(true, true))
            {
                if (string.IsNullOrEmpty(formula))
                {
                    SetRangesValue(new[] { range }, PartKinds.Content, true);
                    return;
                }
                string formatCode;
                ChartObjects.SetFormulaFromRange(range, formula, flag1, flag2, out formatCode);
                if (formatCode != null)
                {
                    CellFormat4 format = new CellFormat4 { FormatCode = formatCode, appliedFlags = StyleParts.FormatCode };
                    Charts.ApplyStyle((IEnumerable<CellRange5>)new[] { range }, format, false);
                }
                RefreshCell(range.Row, range.Column, range.RowCount, range.ColumnCount);
            }
        }

        public void SetCellValue(int row, int column, object value, bool flag = false)
        {
            SetRangesValueObject(new[] { new CellRange5(row, column, 1, 1) }, value, flag, true);
        }

        /// <summary>
        /// ChartObjects writes the value first. RefreshAfterSet then updates BoolCells.e, and the
        /// pivot and table refresh runs last for every range.
        /// </summary>
        public void SetRangesValueObject(IEnumerable<CellRange5> ranges, object value, bool flag = false, bool notify = true)
        {
            using (Book.CellMap.jf(true, true))
            {
                ChartObjects.SetValues(ranges, value, flag, notify);
                RefreshAfterSet(ranges, value);
                foreach (CellRange5 range in ranges)
                {
                    RefreshCell(range.Row, range.Column, range.RowCount, range.ColumnCount);
                }
            }
        }

        /// <summary>
        /// A null value writes back stored cell data through ClearCells for each range. Any other
        /// value removes the ranges from BoolCells.e.
        /// </summary>
        private void RefreshAfterSet(IEnumerable<CellRange5> ranges, object value)
        {
            if (value == null)
            {
                foreach (CellRange5 range in ranges)
                {
                    ClearCells(range, value);
                }
            }
            else
            {
                BoolCells.e.RemoveRanges(ranges);
            }
        }

        /// <summary>
        /// A non-null value only calls BoolCells.e.Model.v on the range. A null value walks the
        /// range, clipped to the extent of PageSetup.cg_.e, and writes each cell's stored data
        /// back.
        /// </summary>
        private void ClearCells(CellRange5 range, object value)
        {
            if (value != null)
            {
                BoolCells.e.Model.v(range);
                return;
            }
            // The loop ends are the smaller of the extent and the range ends. For example, extent
            // (10, 4) and a range ending at row 50 and column 2 visit rows up to 9 and columns up
            // to 1.
            Tuple<int, int> extent = PageSetup.cg_.e.GetExtent();
            int rowEnd = Math.Min(extent.Item1, range.EndRow);
            int columnEnd = Math.Min(extent.Item2, range.EndColumn);
            for (int currentColumn = range.Column; currentColumn < columnEnd; currentColumn++)
            {
                for (int currentRow = range.Row; currentRow < rowEnd; currentRow++)
                {
                    global::CellData data = PageSetup.cg_.e.GetCellValue(currentRow, currentColumn);
                    if (data != null)
                    {
                        // Formula cells are reformatted through Formulas.jm and set as text with
                        // Book.IsCalculating as the first flag. Other values are set through
                        // SetCellObject.
                        if (data.n == ValueKind2.Formula)
                        {
                            string formula = ((IFormulaService)Formulas).jm(data.Formula.Text, currentRow, currentColumn, default(bool?), OutputFormat.General, true);
                            SetCellText(currentRow, currentColumn, formula, Book.IsCalculating, true, default(bool?));
                        }
                        else
                        {
                            SetCellObject(currentRow, currentColumn, data.a());
                        }
                        // Every cell that had stored data is added to BoolCells.e after it is
                        // written back.
                        BoolCells.e.Add(currentRow, currentColumn, true);
                    }
                }
            }
        }

        private void ClearCell(int row, int column, object value)
        {
            ClearCells(new CellRange5(row, column, 1, 1), value);
        }

        /// <summary>
        /// The value is stored in PageSetup for the original ranges, but ChartObjects receives it
        /// for each expanded range. For null, BoolCells.e drops the original ranges; otherwise it
        /// gains the expanded ones. The ValueChanged notification is raised once at the end, after
        /// all refreshes.
        /// </summary>
        public void SetRangesObject(IEnumerable<CellRange5> ranges, object value, bool flag = false, bool notify = true)
        {
            using (Book.CellMap.jf(true, true))
            {
                PageSetup.SetRanges(ranges, ToCellData(value));
                IEnumerable<CellRange5> expanded = ExpandRanges(ranges);
                foreach (CellRange5 range in expanded)
                {
                    ChartObjects.SetValueInRange(range.Row, range.Column, range.RowCount, range.ColumnCount, value, flag, notify);
                }
                if (value == null)
                {
                    BoolCells.e.RemoveRanges(ranges);
                }
                else
                {
                    BoolCells.e.Add(expanded, true);
                }
                foreach (CellRange5 range in expanded)
                {
                    RefreshCell(range.Row, range.Column, range.RowCount, range.ColumnCount);
                }
                ChartObjects.NotifyChanged(WorksheetChangeFlags.ValueChanged);
            }
        }

        /// <summary>
        /// Returns the distinct union of the spill ranges for the request and the ranges that
        /// BoolCells.e finds for it. Duplicates are dropped using the default equality of
        /// CellRange5.
        /// </summary>
        private IEnumerable<CellRange5> ExpandRanges(IEnumerable<CellRange5> ranges)
        {
            IEnumerable<CellRange5> spillRanges = ChartObjects.GetRangesForSpill(ranges);
            IEnumerable<CellRange5> trackedRanges = BoolCells.e.FindValueRanges(ranges, true);
            return spillRanges.Union(trackedRanges);
        }

        /// <summary>
        /// Writes one number to every cell of the block, then refreshes the same block. SetBool,
        /// SetErrorValue and SetText follow the same pattern.
        /// </summary>
        public void SetNumber(int row, int column, int rowCount, int columnCount, double value)
        {
            ChartObjects.SetNumbers(row, column, rowCount, columnCount, value);
            RefreshCell(row, column, rowCount, columnCount);
        }

        public void SetBool(int row, int column, int rowCount, int columnCount, bool value)
        {
            ChartObjects.SetBooleans(row, column, rowCount, columnCount, value);
            RefreshCell(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// The checks run in a fixed order that decides how text is read. parse false stores the
        /// text as is. Empty text only applies a range format. A leading apostrophe stores the rest
        /// as text, so "'=1" becomes the text "=1". A leading "=" makes the rest a formula.
        /// Otherwise the text is tried as a number (with Book.Culture), then as a boolean, then as
        /// an error, and falls back to plain text.
        /// </summary>
        public void SetParsedValue(int row, int column, int rowCount, int columnCount, string text, bool parse)
        {
            if (!parse)
            {
                SetText(row, column, rowCount, columnCount, text);
                return;
            }
            if (string.IsNullOrEmpty(text))
            {
                ApplyRangeFormat(row, column, rowCount, columnCount, true);
                return;
            }
            if (text.StartsWith("'", StringComparison.Ordinal))
            {
                text = text.Substring(1);
                SetText(row, column, rowCount, columnCount, text);
                return;
            }
            if (text.StartsWith("=", StringComparison.Ordinal))
            {
                text = text.Substring(1);
                SetRangesText(new[] { new CellRange5(row, column, rowCount, columnCount) }, text, false, false, default(bool?));
                return;
            }
            CalcError error = CalcError.None;
            double number = 0d;
            if (ValueConverter.TryParseNumberOrError(ref error, text, out number, Book.Culture))
            {
                SetNumber(row, column, rowCount, columnCount, number);
                return;
            }
            bool logical;
            // bool.TryParse ignores case and surrounding whitespace, but it is reached only when
            // the number parser has rejected the text.
            if (bool.TryParse(text, out logical))
            {
                SetBool(row, column, rowCount, columnCount, logical);
                return;
            }
            if (CalcErrors.TryParseErrorText(text, out error))
            {
                SetErrorValue(row, column, rowCount, columnCount, error);
                return;
            }
            SetText(row, column, rowCount, columnCount, text);
        }

        public void SetErrorValue(int row, int column, int rowCount, int columnCount, CalcError error)
        {
            ChartObjects.SetErrors(row, column, rowCount, columnCount, error);
            RefreshCell(row, column, rowCount, columnCount);
        }

        private void SetText(int row, int column, int rowCount, int columnCount, string text)
        {
            ChartObjects.SetStrings(row, column, rowCount, columnCount, text, false);
            RefreshCell(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// Sums the size of each index in the inclusive range first..last over runs of d indices
        /// that share the size ivb. For example, runs (3, 10) and (2, 20) with first 2 and last 3
        /// give 10 + 20 = 30. When last &lt; first, as with first 0 and last -1, the result is 0.
        /// </summary>
        private static double SumOverlap(AnchorCollection<double> spans, int first, int last)
        {
            int start = 0;
            int end = 0;
            double total = 0d;
            for (int i = 0; i < spans.RunCount; i++)
            {
                end += spans[i].d;
                if (first < end && last >= start)
                {
                    int from = Math.Max(start, first);
                    int to = Math.Min(end - 1, last);
                    total += spans[i].ivb * (to - from + 1);
                }
                start = end;
                // Once a run starts past last, no later run can overlap, so the scan stops.
                if (last < start)
                {
                    break;
                }
            }
            return total;
        }

        /// <summary>
        /// Note the parameter order: the column arguments come before the row arguments. Column
        /// widths come from the Screen size set and are converted with PointsToPixels, while row
        /// heights come from the Pdf size set and are returned unconverted. x and y sum every size
        /// before the first index, so the first index gives 0.
        /// </summary>
        public RectangleF GetRangeBounds(int column, int columnCount, int row, int rowCount)
        {
            AnchorCollection<double> widths = Columns.GetSizes(RenderTarget.Screen);
            AnchorCollection<double> heights = Rows.GetSizes(RenderTarget.Pdf);
            int firstColumn = Columns.GetHeightOffset(column);
            // GetHeightOffset maps the exclusive end to an index, so subtracting 1 makes lastColumn inclusive,
            // as SumOverlap expects.
            int lastColumn = Columns.GetHeightOffset(column + columnCount) - 1;
            int firstRow = Rows.GetHeightOffset(row);
            int lastRow = Rows.GetHeightOffset(row + rowCount) - 1;
            double x = FontMetrics.PointsToPixels(SumOverlap(widths, 0, firstColumn - 1), -1);
            double width = FontMetrics.PointsToPixels(SumOverlap(widths, firstColumn, lastColumn), -1);
            double y = SumOverlap(heights, 0, firstRow - 1);
            double height = SumOverlap(heights, firstRow, lastRow);
            return new RectangleF((float)x, (float)y, (float)width, (float)height);
        }

        /// <summary>
        /// cellsHost is created on first use and linked back to this sheet through Views. After the
        /// value is written through it, ClearCell passes the same value on to ClearCells.
        /// </summary>
        public void SetCellObject(int row, int column, object value)
        {
            if (cellsHost == null)
            {
                cellsHost = Book.Protection.c(Owner);
                cellsHost.Views = this;
            }
            cellsHost.SetCellValue(row, column, value, 0);
            ClearCell(row, column, value);
        }

        /// <summary>
        /// The value always goes to PageSetup. It is written to ChartObjects and added to
        /// BoolCells.e only when GetShapeAt returns 0 for the cell.
        /// </summary>
        public void SetCellOrigin(int row, int column, object value)
        {
            PageSetup.SetCell(row, column, ToCellData(value));
            if (ChartObjects.GetShapeAt(row, column) == 0)
            {
                ChartObjects.SetCellValue(row, column, value, 0);
                BoolCells.e.Add(row, column, true);
            }
        }

        public global::CellData ToCellData(object value)
        {
            global::CellData data = new global::CellData();
            if (value is int)
            {
                data.Number = (int)value;
            }
            else if (value is double)
            {
                data.Number = (double)value;
            }
            else if (value is string)
            {
                data.Text = (string)value;
            }
            else if (value is short || value is sbyte || value is long || value is uint || value is ushort || value is byte || value is ulong || value is float || value is decimal)
            {
                data.Number = Convert.ToDouble(value);
            }
            else if (value is bool)
            {
                data.Logical = (bool)value;
            }
            else if (value is CalcError)
            {
                data.Error = (CalcError)value;
            }
            else if (value is char)
            {
                data.Number = (char)value;
            }
            else
            {
                if (value == null)
                {
                    return null;
                }
                data.Other = value;
            }
            return data;
        }

        public CellRange5 GetUsedRange()
        {
            return ChartObjects.GetUsedRange2(true);
        }

        public CellRange5 GetUsedRange(CellRange5 range)
        {
            return ChartObjects.GetUsedRangeIn(range, true);
        }

        public CalcOperand GetCellRange()
        {
            return ChartObjects.GetIndexMap().av();
        }

        /// <summary>
        /// Scans the first row of the used part of the range and returns the first cell whose value
        /// is non-null. When the used part is empty or no such cell is found, it falls back to the
        /// range's top-left cell.
        /// </summary>
        public CellRange5 GetVisibleCell(CellRange5 range)
        {
            CellRange5 used = GetUsedRange(range);
            if (!used.IsEmpty)
            {
                for (int currentColumn = used.StartColumn; currentColumn < used.EndColumn; currentColumn++)
                {
                    if (GetCellValue(used.StartRow, currentColumn, false, true) != null)
                    {
                        return new CellRange5(used.StartRow, currentColumn, 1, 1);
                    }
                }
            }
            return new CellRange5(range.Row, range.Column, 1, 1);
        }

        public CalcOperand GetLayoutRanges()
        {
            return Tables.GetCells();
        }

        /// <summary>
        /// A single 1x1 range uses GetCellFormat, which recalculates first. Any other selection,
        /// including several ranges, goes to Charts.CreateSelection.
        /// </summary>
        public CellFormat4 GetRangesStyle(IEnumerable<CellRange5> ranges)
        {
            List<CellRange5> list = ranges.ToList();
            if (list.Count == 1 && list[0].RowCount == 1 && list[0].ColumnCount == 1)
            {
                return GetCellFormat(list[0].Row, list[0].Column);
            }
            return Charts.CreateSelection(ranges);
        }

        public CellFormat4 GetRangesFormat(IEnumerable<CellRange5> ranges)
        {
            return Charts.CreateFormat(ranges);
        }

        public CellFormat4 GetRangesOutline(IEnumerable<CellRange5> ranges)
        {
            return Charts.CreateBorder(ranges);
        }

        /// <summary>
        /// Recalculation runs before every lookup. The format store is created once per sheet, and
        /// SetAutoFit(true) is called on each request.
        /// </summary>
        public CellFormat4 GetCellFormat(int row, int column)
        {
            ChartObjects.Recalculate();
            if (layoutEngine == null)
            {
                layoutEngine = Book.Events.CreateFormatStore(this);
            }
            layoutEngine.SetAutoFit(true);
            return layoutEngine.GetCellFormat(row, column);
        }

        public CellFormat4[,] GetRangeFormats(int row, int column, int rowCount, int columnCount)
        {
            return Charts.GetFormatGrid(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// Without Charts, this returns an empty map instead of throwing.
        /// </summary>
        private RangeMap<int> FindRanges(IList<IndexSpan> rows, IList<IndexSpan> columns, bool resolve = true)
        {
            if (Charts != null)
            {
                return Charts.ResolveRanges(rows, columns, resolve);
            }
            return new RangeMap<int>();
        }

        /// <summary>
        /// Forwards to CalculateRanges with the last two options fixed to true.
        /// </summary>
        object Worksheet3.tp(CalcOperand ranges, bool option1, bool option2, bool option3, bool option4)
        {
            return CalculateRanges(ranges, option1, option2, option3, option4, true, true);
        }

        /// <summary>
        /// The result starts from Book.GetSheetFormat(0). When the ranges resolve to formats, it is
        /// replaced by the normalized format of the first entry of the first position. Then each
        /// normalized region format is passed to result.Remove, and the loop stops as soon as
        /// result.appliedFlags is 0.
        /// </summary>
        public CellFormat4 GetRangesStyleInfo(IEnumerable<CellRange5> ranges)
        {
            CalcOperand operand = new CalcOperand();
            foreach (CellRange5 range in ranges)
            {
                operand.o(range);
            }
            CellFormatList<CellFormat4> formats = CalculateRanges(operand, true, true, true, true, true, true);
            CellFormat4 result = Book.GetSheetFormat(0);
            if (!formats.IsEmpty)
            {
                result = formats.Values[formats.Positions[0].e[0].ivb];
                result.Normalize();
                foreach (KeyValuePair<CellFormat4, CalcOperand> pair in formats.GetValueRegions())
                {
                    CellFormat4 format = pair.Key;
                    format.Normalize();
                    result.Remove(format);
                    if (result.appliedFlags == 0)
                    {
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A fresh empty list is passed by ref to ResolveRangeStyle, and that call's return value
        /// is what the caller receives.
        /// </summary>
        public CellFormatList<CellFormat4> CalculateRanges(CalcOperand ranges, bool option1 = true, bool option2 = true, bool option3 = true, bool option4 = true, bool option5 = true, bool option6 = true)
        {
            CellFormatList<CellFormat4> result = new CellFormatList<CellFormat4>();
            return ResolveRangeStyle(ranges, ref result, option1, option2, option3, option4, option5, option6);
        }
    }
}
