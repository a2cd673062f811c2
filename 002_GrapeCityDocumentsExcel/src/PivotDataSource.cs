using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What a pivot table's style and data fields give the cells it covers, as the sheet asks for
    /// it when it resolves a cell's look (PivotSheet: GetCellFormat, GetTableNameRanges,
    /// GetFilterAreas, GetTotalAreas): the formats of the pivot style's elements laid over the
    /// parts of the table they style (GetStyleFormats), the number formats of the data fields over their values
    /// (GetNumberFormats), and the border lines the style draws between rows (GetRowBorders) and between columns (GetColumnBorders).
    /// The style is the workbook's table style the table names (sourceRef, a built-in pivot style
    /// by default); its elements apply in the order of <see cref="PivotCalculations.TableStyleElementOrder"/>,
    /// a later element's parts over an earlier one's. Header rows and the first column are styled
    /// when the table shows column and row headers, the stripes when it shows row and column
    /// stripes (the style info's flags, held in showNumbers, showMixed, showBlanks and showDates).
    /// The table's own formats (cellFormats) go over the style's.
    /// </summary>
    internal class PivotDataSource
    {
        private readonly PivotTableModel table;

        public PivotDataSource(PivotTableModel table)
        {
            this.table = table;
        }

        /// <summary>The formats of the pivot style over the cells of the range the table covers.</summary>
        public CellFormatList<CellFormat4> GetStyleFormats(CellRange5 range)
        {
            CellFormatList<CellFormat4> result = new CellFormatList<CellFormat4>();
            TableStyleDefinition style = this.GetStyle();
            if (style == null)
            {
                return result;
            }
            foreach (TableStyleElementType type in PivotCalculations.TableStyleElementOrder)
            {
                CellFormat4 format = style.GetStyle(type);
                if (format == null)
                {
                    continue;
                }
                CellFormatList<CellFormat4> layer = new CellFormatList<CellFormat4>();
                foreach (CellRange5 part in this.GetParts(type, style))
                {
                    CellRange5 cells = part;
                    cells.Intersect(range);
                    if (!cells.IsEmpty)
                    {
                        layer.SetValue(cells, format);
                    }
                }
                result.MergeFrom(layer, Overlay);
            }
            this.AddFormatRules(result, range);
            result.KeepRange(range);
            return result;
        }

        /// <summary>
        /// Lays the table's own formats (its cellFormats: a workbook style over the cells of a pivot
        /// area, as SetCellFormat records them) over the style's, each over the ones before it.
        /// </summary>
        private void AddFormatRules(CellFormatList<CellFormat4> result, CellRange5 range)
        {
            if (this.table.cellFormats.Count == 0)
            {
                return;
            }
            WorkbookContext context = this.table.Host.Workbook.kh as WorkbookContext;
            IWorkbookModel styles = context == null ? null : context.sr;
            if (styles == null)
            {
                return;
            }
            PivotRangeBuilder builder = new PivotRangeBuilder(this.table);
            foreach (CellFormat3 rule in this.table.cellFormats)
            {
                if (rule.lxw == null || rule.c < 0)
                {
                    continue;
                }
                CellFormat4 format = styles.GetStyleAt(rule.c);
                List<CellRange5> ranges = format == null ? null : builder.BuildRanges(rule.lxw);
                if (ranges == null)
                {
                    continue;
                }
                CellFormatList<CellFormat4> layer = new CellFormatList<CellFormat4>();
                foreach (CellRange5 part in ranges)
                {
                    CellRange5 cells = part;
                    cells.Intersect(range);
                    if (!cells.IsEmpty)
                    {
                        layer.SetValue(cells, format);
                    }
                }
                result.MergeFrom(layer, Overlay);
            }
        }

        /// <summary>The number format codes of the data fields over their values in the range.</summary>
        public RangeMap<string> GetNumberFormats(CellRange5 range)
        {
            RangeMap<string> result = new RangeMap<string>();
            CellRange5 data = this.table.DataBounds;
            FormatContext culture = this.table.Host.Workbook.Culture;
            for (int index = 0; index < this.table.dataFields.Count; index++)
            {
                string code = NumberFormatCode(this.table.dataFields[index].i, culture);
                if (code == null)
                {
                    continue;
                }
                foreach (CellRange5 part in this.DataFieldCells(index, data))
                {
                    CellRange5 cells = part;
                    cells.Intersect(range);
                    if (!cells.IsEmpty)
                    {
                        result.Set(cells, code);
                    }
                }
            }
            return result;
        }

        /// <summary>The line under each cell of the range, from the bottom edge of its style format.</summary>
        public CellFormatList<BorderLine> GetRowBorders(CellRange5 range)
        {
            return this.Lines(range, true);
        }

        /// <summary>The line right of each cell of the range, from the right edge of its style format.</summary>
        public CellFormatList<BorderLine> GetColumnBorders(CellRange5 range)
        {
            return this.Lines(range, false);
        }

        private CellFormatList<BorderLine> Lines(CellRange5 range, bool bottom)
        {
            CellFormatList<BorderLine> lines = new CellFormatList<BorderLine>();
            IWorksheetOperations cells = this.table.Host.kh as IWorksheetOperations;
            if (cells == null)
            {
                return lines;
            }
            foreach (KeyValuePair<CellFormat4, CalcOperand> entry in this.GetStyleFormats(range).GetValueRegions())
            {
                if (entry.Key.Border == null)
                {
                    continue;
                }
                BorderEdge edge = bottom ? entry.Key.Border.Bottom : entry.Key.Border.Right;
                if (edge.Style == BorderLineStyle.None)
                {
                    continue;
                }
                lines.SetValue(entry.Value.aa(), cells.ParseTemplate(edge, false));
            }
            return lines;
        }

        private static CellFormat4 Overlay(CellFormat4 below, CellFormat4 above)
        {
            if (below == null)
            {
                return above == null ? null : above.Clone();
            }
            CellFormat4 merged = below.Clone();
            merged.Add(above, true);
            return merged;
        }

        private TableStyleDefinition GetStyle()
        {
            string name = this.table.sourceRef;
            INamedStyles styles = this.table.SheetBinding == null ? null : this.table.Definition;
            if (string.IsNullOrEmpty(name) || styles == null || !styles.HasStyle(name))
            {
                return null;
            }
            return styles.GetStyle(name);
        }

        /// <summary>The parts of the table a style element styles.</summary>
        private IEnumerable<CellRange5> GetParts(TableStyleElementType type, TableStyleDefinition style)
        {
            CellRange5 whole = this.table.DataRange;
            int top = this.table.TopRow;
            int left = this.table.LeftCol;
            int dataRow = this.table.DataStartRow;
            int dataColumn = this.table.DataStartCol;
            int endRow = whole.EndRow;
            int endColumn = whole.EndColumn;
            List<PivotFieldSettings> rows = this.table.RowLabels ?? new List<PivotFieldSettings>();
            List<PivotFieldSettings> columns = this.table.ColLabels ?? new List<PivotFieldSettings>();
            switch (type)
            {
                case TableStyleElementType.WholeTable:
                    yield return whole;
                    if (this.table.pageFields.Count > 0)
                    {
                        yield return this.table.PageRange;
                    }
                    break;
                case TableStyleElementType.PageFieldLabels:
                case TableStyleElementType.PageFieldValues:
                    {
                        CellRange5 page = this.table.PageRange;
                        int offset = type == TableStyleElementType.PageFieldLabels ? 0 : 1;
                        for (int column = page.Column + offset; column < page.EndColumn; column += 3)
                        {
                            yield return new CellRange5(page.Row, column, page.RowCount, 1);
                        }
                        break;
                    }
                case TableStyleElementType.HeaderRow:
                    if (this.table.showNumbers && dataRow > top)
                    {
                        yield return new CellRange5(top, left, dataRow - top, endColumn - left);
                    }
                    break;
                case TableStyleElementType.FirstHeaderCell:
                    if (this.table.showNumbers && dataRow > top)
                    {
                        yield return new CellRange5(top, left, 1, 1);
                    }
                    break;
                case TableStyleElementType.FirstColumn:
                    if (this.table.showMixed && dataColumn > left)
                    {
                        yield return new CellRange5(dataRow, left, endRow - dataRow, dataColumn - left);
                    }
                    break;
                case TableStyleElementType.FirstRowStripe:
                case TableStyleElementType.SecondRowStripe:
                    if (this.table.showBlanks)
                    {
                        foreach (CellRange5 stripe in Stripes(dataRow, endRow, style, type == TableStyleElementType.FirstRowStripe, TableStyleElementType.FirstRowStripe, TableStyleElementType.SecondRowStripe))
                        {
                            yield return new CellRange5(stripe.Row, left, stripe.RowCount, endColumn - left);
                        }
                    }
                    break;
                case TableStyleElementType.FirstColumnStripe:
                case TableStyleElementType.SecondColumnStripe:
                    if (this.table.showDates)
                    {
                        foreach (CellRange5 stripe in Stripes(dataColumn, endColumn, style, type == TableStyleElementType.FirstColumnStripe, TableStyleElementType.FirstColumnStripe, TableStyleElementType.SecondColumnStripe))
                        {
                            yield return new CellRange5(dataRow, stripe.Row, endRow - dataRow, stripe.RowCount);
                        }
                    }
                    break;
                case TableStyleElementType.GrandTotalRow:
                    for (int index = 0; index < rows.Count; index++)
                    {
                        if (rows[index].SortMode == PivotSummaryFunction.Grand)
                        {
                            yield return new CellRange5(dataRow + index, left, 1, endColumn - left);
                        }
                    }
                    break;
                case TableStyleElementType.GrandTotalColumn:
                    for (int index = 0; index < columns.Count; index++)
                    {
                        if (columns[index].SortMode == PivotSummaryFunction.Grand)
                        {
                            yield return new CellRange5(top, dataColumn + index, endRow - top, 1);
                        }
                    }
                    break;
                case TableStyleElementType.BlankRow:
                    for (int index = 0; index < rows.Count; index++)
                    {
                        if (rows[index].SortMode == PivotSummaryFunction.Blank)
                        {
                            yield return new CellRange5(dataRow + index, left, 1, endColumn - left);
                        }
                    }
                    break;
                case TableStyleElementType.FirstSubtotalRow:
                case TableStyleElementType.SecondSubtotalRow:
                case TableStyleElementType.ThirdSubtotalRow:
                    for (int index = 0; index < rows.Count; index++)
                    {
                        if (IsSubtotal(rows[index]) && Tier(rows[index]) == type - TableStyleElementType.FirstSubtotalRow)
                        {
                            yield return new CellRange5(dataRow + index, left, 1, endColumn - left);
                        }
                    }
                    break;
                case TableStyleElementType.FirstSubtotalColumn:
                case TableStyleElementType.SecondSubtotalColumn:
                case TableStyleElementType.ThirdSubtotalColumn:
                    for (int index = 0; index < columns.Count; index++)
                    {
                        if (IsSubtotal(columns[index]) && Tier(columns[index]) == type - TableStyleElementType.FirstSubtotalColumn)
                        {
                            yield return new CellRange5(dataRow, dataColumn + index, endRow - dataRow, 1);
                        }
                    }
                    break;
                case TableStyleElementType.FirstRowSubheading:
                case TableStyleElementType.SecondRowSubheading:
                case TableStyleElementType.ThirdRowSubheading:
                    for (int index = 0; index < rows.Count; index++)
                    {
                        if (IsSubheading(rows[index]) && Tier(rows[index]) == type - TableStyleElementType.FirstRowSubheading)
                        {
                            yield return new CellRange5(dataRow + index, left, 1, endColumn - left);
                        }
                    }
                    break;
                case TableStyleElementType.FirstColumnSubheading:
                case TableStyleElementType.SecondColumnSubheading:
                case TableStyleElementType.ThirdColumnSubheading:
                    for (int index = 0; index < columns.Count; index++)
                    {
                        if (IsSubheading(columns[index]) && Tier(columns[index]) == type - TableStyleElementType.FirstColumnSubheading)
                        {
                            yield return new CellRange5(top, dataColumn + index, dataRow - top, 1);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The stripes from start to end, the first kind and the second taking turns, each as many
        /// rows (or columns) as the style gives it; Row and RowCount hold the stripe's place.
        /// </summary>
        private static IEnumerable<CellRange5> Stripes(int start, int end, TableStyleDefinition style, bool first, TableStyleElementType firstType, TableStyleElementType secondType)
        {
            int firstSize = Math.Max(1, style.GetSize(firstType));
            int secondSize = Math.Max(1, style.GetSize(secondType));
            bool isFirst = true;
            for (int position = start; position < end;)
            {
                int size = isFirst ? firstSize : secondSize;
                if (isFirst == first)
                {
                    yield return new CellRange5(position, 0, Math.Min(size, end - position), 1);
                }
                position += size;
                isFirst = !isFirst;
            }
        }

        /// <summary>A subtotal line: a total or a subtotal function (not an item, the grand total or a blank).</summary>
        private static bool IsSubtotal(PivotFieldSettings line)
        {
            switch (line.SortMode)
            {
                case PivotSummaryFunction.Index:
                case PivotSummaryFunction.Data:
                case PivotSummaryFunction.Grand:
                case PivotSummaryFunction.Blank:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>An item line of an outer field, whose items go on below it.</summary>
        private static bool IsSubheading(PivotFieldSettings line)
        {
            return line.SortMode == PivotSummaryFunction.Index && line.Source != null && line.Source.Children.Count > 0;
        }

        /// <summary>The line's field level, the third tier standing for all below the second.</summary>
        private static int Tier(PivotFieldSettings line)
        {
            return Math.Min(line.Position + Math.Max(line.SubtotalIndexes.Count, 1) - 1, 2);
        }

        /// <summary>
        /// The cells of the data area that show a data field's values: all of it with one data
        /// field, else the lines of the axis the data fields stand on that name this one.
        /// </summary>
        private IEnumerable<CellRange5> DataFieldCells(int dataIndex, CellRange5 data)
        {
            if (this.table.dataFields.Count <= 1)
            {
                yield return data;
                yield break;
            }
            bool onRows = this.table.rowAxis.Contains(-2);
            List<PivotFieldSettings> lines = onRows ? this.table.RowLabels : this.table.ColLabels;
            if (lines == null)
            {
                yield break;
            }
            for (int index = 0; index < lines.Count; index++)
            {
                if (lines[index].AutoSortIndex == dataIndex)
                {
                    yield return onRows ? new CellRange5(data.Row + index, data.Column, 1, data.ColumnCount) : new CellRange5(data.Row, data.Column + index, data.RowCount, 1);
                }
            }
        }

        /// <summary>The code of a number format id (the built-in ids; -1 and unknown ids have none).</summary>
        private static string NumberFormatCode(int id, FormatContext culture)
        {
            if (id <= 0)
            {
                return null;
            }
            string[] standard = culture.StandardFormats;
            if (standard != null && id <= standard.Length)
            {
                return standard[id - 1];
            }
            return null;
        }
    }
}
