using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Core.Table
{
    internal partial class TableDefinition
    {
        /// <summary>
        /// The order the elements of a table style apply in, a later element's parts over an
        /// earlier one's: the whole table, the stripes, the first and last columns, the header and
        /// totals rows and their corner cells (as a pivot style's elements apply, PivotDataSource).
        /// </summary>
        private static readonly TableStyleElementType[] StyleElementOrder = new TableStyleElementType[]
        {
            TableStyleElementType.WholeTable,
            TableStyleElementType.FirstColumnStripe,
            TableStyleElementType.SecondColumnStripe,
            TableStyleElementType.FirstRowStripe,
            TableStyleElementType.SecondRowStripe,
            TableStyleElementType.LastColumn,
            TableStyleElementType.FirstColumn,
            TableStyleElementType.HeaderRow,
            TableStyleElementType.TotalRow,
            TableStyleElementType.FirstHeaderCell,
            TableStyleElementType.LastHeaderCell,
            TableStyleElementType.FirstTotalCell,
            TableStyleElementType.LastTotalCell,
        };

        /// <summary>
        /// Lays into formats the formats the table's style (TableStyle, a workbook table style)
        /// gives the parts of the table within range: the whole table, the row and column stripes
        /// (when the table shows them, each stripe as many rows or columns as the style gives
        /// it), the first and last columns (when shown), the header and totals rows and their
        /// first and last cells; a later element over an earlier one. Nothing is laid when the
        /// workbook has no style of that name.
        /// </summary>
        public void ApplyStyleFormats(CellFormatList<CellFormat4> formats, CellRange5 range)
        {
            TableStyleDefinition style = this.GetTableStyle();
            if (style == null)
            {
                return;
            }
            foreach (TableStyleElementType type in StyleElementOrder)
            {
                CellFormat4 format = style.GetStyle(type);
                if (format == null)
                {
                    continue;
                }
                CellFormatList<CellFormat4> layer = new CellFormatList<CellFormat4>();
                foreach (CellRange5 part in this.GetStyleParts(type, style))
                {
                    CellRange5 cells = part;
                    cells.Intersect(range);
                    if (!cells.IsEmpty)
                    {
                        layer.SetValue(cells, format);
                    }
                }
                formats.MergeFrom(layer, Overlay);
            }
            formats.KeepRange(range);
        }

        private TableStyleDefinition GetTableStyle()
        {
            string name = this.TableStyle;
            INamedStyles styles = this.Worksheet?.Book?.kh?.NamedStyles;
            if (string.IsNullOrEmpty(name) || styles == null || !styles.HasStyle(name))
            {
                return null;
            }
            return styles.GetStyle(name);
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

        /// <summary>The cells of the table an element of its style formats.</summary>
        private IEnumerable<CellRange5> GetStyleParts(TableStyleElementType type, TableStyleDefinition style)
        {
            CellRange5 whole = this.Range;
            CellRange5 header = this.HeaderRange;
            CellRange5 data = this.DataRange;
            CellRange5 totals = this.TotalsRange;
            switch (type)
            {
                case TableStyleElementType.WholeTable:
                    yield return whole;
                    break;
                case TableStyleElementType.HeaderRow:
                    if (header.RowCount > 0)
                    {
                        yield return header;
                    }
                    break;
                case TableStyleElementType.TotalRow:
                    if (totals.RowCount > 0)
                    {
                        yield return totals;
                    }
                    break;
                case TableStyleElementType.FirstColumn:
                    if (this.ShowFirstColumn)
                    {
                        yield return new CellRange5(whole.Row, whole.Column, whole.RowCount, Math.Min(1, whole.ColumnCount));
                    }
                    break;
                case TableStyleElementType.LastColumn:
                    if (this.ShowLastColumn && whole.ColumnCount > 0)
                    {
                        yield return new CellRange5(whole.Row, whole.EndColumn - 1, whole.RowCount, 1);
                    }
                    break;
                case TableStyleElementType.FirstRowStripe:
                case TableStyleElementType.SecondRowStripe:
                    if (this.ShowRowStripes)
                    {
                        foreach (CellRange5 stripe in Stripes(data.Row, data.EndRow, style, type == TableStyleElementType.FirstRowStripe, TableStyleElementType.FirstRowStripe, TableStyleElementType.SecondRowStripe))
                        {
                            yield return new CellRange5(stripe.Row, data.Column, stripe.RowCount, data.ColumnCount);
                        }
                    }
                    break;
                case TableStyleElementType.FirstColumnStripe:
                case TableStyleElementType.SecondColumnStripe:
                    if (this.ShowColumnStripes)
                    {
                        foreach (CellRange5 stripe in Stripes(data.Column, data.EndColumn, style, type == TableStyleElementType.FirstColumnStripe, TableStyleElementType.FirstColumnStripe, TableStyleElementType.SecondColumnStripe))
                        {
                            yield return new CellRange5(data.Row, stripe.Row, data.RowCount, stripe.RowCount);
                        }
                    }
                    break;
                case TableStyleElementType.FirstHeaderCell:
                    if (header.RowCount > 0 && header.ColumnCount > 0)
                    {
                        yield return new CellRange5(header.Row, header.Column, 1, 1);
                    }
                    break;
                case TableStyleElementType.LastHeaderCell:
                    if (header.RowCount > 0 && header.ColumnCount > 0)
                    {
                        yield return new CellRange5(header.Row, header.EndColumn - 1, 1, 1);
                    }
                    break;
                case TableStyleElementType.FirstTotalCell:
                    if (totals.RowCount > 0 && totals.ColumnCount > 0)
                    {
                        yield return new CellRange5(totals.Row, totals.Column, 1, 1);
                    }
                    break;
                case TableStyleElementType.LastTotalCell:
                    if (totals.RowCount > 0 && totals.ColumnCount > 0)
                    {
                        yield return new CellRange5(totals.Row, totals.EndColumn - 1, 1, 1);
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
    }
}
