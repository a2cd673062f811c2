namespace GrapeCity.Documents.Excel.ViewModel
{
    /// <summary>
    /// The border grids of a range of a sheet as the HTML export reads them: LeftLines holds the lines
    /// at the left of each cell (by row, then column; one column more than the range, for the right
    /// edge), TopLines those at the top of each cell (by column, then row; one row more, for the bottom
    /// edge). They are the range view's border lists (SheetData.Tables and SharedTables), the top
    /// lines turned column-first.
    /// </summary>
    internal class BorderCell : ViewModelItem
    {
        /// <summary>The lines at the left of the cells, by row and column.</summary>
        public readonly CellFormatList<BorderLine> LeftLines;

        /// <summary>The lines at the top of the cells, by column and row.</summary>
        public readonly CellFormatList<BorderLine> TopLines;

        /// <summary>The border grids of a range view (BuildRangeView's result).</summary>
        public BorderCell(SheetData view)
        {
            this.LeftLines = view.Tables ?? new CellFormatList<BorderLine>();
            this.TopLines = Transpose(view.SharedTables);
        }

        private static CellFormatList<BorderLine> Transpose(CellFormatList<BorderLine> lines)
        {
            CellFormatList<BorderLine> result = new CellFormatList<BorderLine>();
            if (lines == null)
            {
                return result;
            }
            foreach (var entry in lines.GetValueRegions())
            {
                foreach (CellRange5 range in entry.Value.ac())
                {
                    result.SetValue(new CellRange5(range.Column, range.Row, range.ColumnCount, range.RowCount), entry.Key);
                }
            }
            return result;
        }
    }
}
