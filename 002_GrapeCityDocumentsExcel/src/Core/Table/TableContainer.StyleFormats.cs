using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Core.Table
{
    /// <summary>
    /// The formats the tables' styles give their cells, as the sheet's style resolution and its
    /// border and number format passes read them (Worksheet2.BordersAndFormats.cs).
    /// </summary>
    internal partial interface TableCollection2
    {
        /// <summary>The formats the tables' styles give the cells of the ranges (with clip, only those cells; else the tables' cells over the ranges' bounds).</summary>
        CellFormatList<CellFormat4> GetStyleFormats(CalcOperand ranges, bool clip);

        /// <summary>The format the tables' styles give one cell, null when no table style formats it.</summary>
        CellFormat4 GetStyleFormats(int row, int column);

        /// <summary>The number format codes the tables' styles give the cells of the range.</summary>
        RangeMap<string> GetStyleNumberFormats(CellRange5 range);

        /// <summary>The tables' style lines at the cells' left and right edges over the range (a cell's right edge on the next column's boundary).</summary>
        CellFormatList<BorderLine> GetStyleVerticalLines(CellRange5 range);

        /// <summary>The tables' style lines at the cells' top and bottom edges over the range (a cell's bottom edge on the next row's boundary).</summary>
        CellFormatList<BorderLine> GetStyleHorizontalLines(CellRange5 range);
    }

    internal partial class TableContainer
    {
        public CellFormatList<CellFormat4> GetStyleFormats(CalcOperand ranges, bool clip)
        {
            CellFormatList<CellFormat4> formats = new CellFormatList<CellFormat4>();
            if (ranges == null || ranges.IsEmpty)
            {
                return formats;
            }
            CellRange5 bounds = ranges.Bounds;
            foreach (TableDefinition table in this.tables)
            {
                if (table.Range.Intersects(bounds))
                {
                    table.ApplyStyleFormats(formats, bounds);
                }
            }
            if (clip && !formats.IsEmpty)
            {
                formats.KeepRegion(ranges);
            }
            return formats;
        }

        public CellFormat4 GetStyleFormats(int row, int column)
        {
            CellFormatList<CellFormat4> formats = this.GetStyleFormats(new CalcOperand(new CellRange5(row, column, 1, 1)), true);
            return formats.IsEmpty ? null : formats.b(row, column);
        }

        public RangeMap<string> GetStyleNumberFormats(CellRange5 range)
        {
            RangeMap<string> codes = new RangeMap<string>(null, true);
            CellFormatList<CellFormat4> formats = this.GetStyleFormats(new CalcOperand(range), true);
            foreach (KeyValuePair<CellFormat4, CalcOperand> part in formats.GetValueRegions())
            {
                if (part.Key != null && part.Key.FormatCode != null)
                {
                    codes.ad(part.Value, part.Key.FormatCode);
                }
            }
            return codes;
        }

        public CellFormatList<BorderLine> GetStyleVerticalLines(CellRange5 range)
        {
            return this.StyleLines(range, true);
        }

        public CellFormatList<BorderLine> GetStyleHorizontalLines(CellRange5 range)
        {
            return this.StyleLines(range, false);
        }

        /// <summary>
        /// The lines the tables' style formats draw over the range, at the cells' left and right
        /// edges (columns) or their top and bottom edges; where two meet the heavier stays.
        /// </summary>
        private CellFormatList<BorderLine> StyleLines(CellRange5 range, bool columns)
        {
            CellFormatList<BorderLine> first = new CellFormatList<BorderLine>();
            CellFormatList<BorderLine> second = new CellFormatList<BorderLine>();
            CellFormatList<CellFormat4> formats = this.GetStyleFormats(new CalcOperand(range), true);
            foreach (KeyValuePair<CellFormat4, CalcOperand> part in formats.GetValueRegions())
            {
                BorderCollection border = part.Key == null ? null : part.Key.Border;
                if (border == null)
                {
                    continue;
                }
                BorderEdge near = columns ? border.naz : border.nbb;
                BorderEdge far = columns ? border.nba : border.nbc;
                if (near.nbf != 0)
                {
                    BorderLine line = this.Worksheet.Charts.ParseTemplate(near, true);
                    if (line != null)
                    {
                        first.SetValue(part.Value, line);
                    }
                }
                if (far.nbf != 0)
                {
                    BorderLine line = this.Worksheet.Charts.ParseTemplate(far, true);
                    if (line != null)
                    {
                        second.SetValue(part.Value, line);
                    }
                }
            }
            if (columns)
            {
                second.Offset(0, 1);
            }
            else
            {
                second.Offset(1, 0);
            }
            first.MergeFrom(second, (a, b) => a > b || ReferenceEquals(a, b) ? a : b);
            return first;
        }
    }
}
