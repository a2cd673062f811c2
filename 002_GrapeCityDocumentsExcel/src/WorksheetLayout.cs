using System;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The extent of a sheet as its JSON part is written (WorksheetPart.BuildLayout): the data
    /// range (rows, columns; widened by the merged cells when styles are written), the cell
    /// spans to write (the sheet's cells, its bound, table and band ranges), the cell style
    /// ranges of a bound sheet, the row style ranges, the rows and columns that carry settings,
    /// the cell writers over the sheet's formulas (Cells), and the ranges that floating objects occupy
    /// (null when binding sources are written).
    /// </summary>
    internal sealed class WorksheetLayout
    {
        public WorksheetLayout(Tuple<int, int> dataRange, CalcOperand cellSpans, RangeMap<int> cellStyleRanges, AnchorCollection<int> rowStyleRanges, CellRefSet rows, CellRefSet columns, object cells, CalcOperand occupiedRanges)
        {
            this.DataRange = dataRange;
            this.CellSpans = cellSpans;
            this.CellStyleRanges = cellStyleRanges;
            this.RowStyleRanges = rowStyleRanges;
            this.Rows = rows;
            this.Columns = columns;
            this.Cells = cells;
            this.OccupiedRanges = occupiedRanges;
        }

        /// <summary>The rows (Item1) and columns (Item2) of the written range.</summary>
        public Tuple<int, int> DataRange { get; }

        public int RowCount => this.DataRange == null ? 0 : this.DataRange.Item1;

        public int ColumnCount => this.DataRange == null ? 0 : this.DataRange.Item2;

        public CalcOperand CellSpans { get; }

        public RangeMap<int> CellStyleRanges { get; }

        public AnchorCollection<int> RowStyleRanges { get; }

        public CellRefSet Rows { get; }

        public CellRefSet Columns { get; }

        public object Cells { get; }

        public CalcOperand OccupiedRanges { get; }
    }
}
