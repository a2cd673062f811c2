namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The outline column's index refresh as the outline column facade (OutlineColumnAdapter) asks
    /// the sheet for it.
    /// </summary>
    internal partial interface IWorksheet2
    {
        void RefreshOutlineColumnIndex(CalcOperand ranges);
    }

    /// <summary>
    /// The outline column's index over a range set, and whether the row and column axes fit their
    /// sizes to the cells' contents when their sizes are built (Worksheet3.ur/ut, RowModel).
    /// </summary>
    internal partial class Worksheet2
    {
        /// <summary>
        /// The rows of the ranges that cover the outline column (OutlineColumn.SelectedIndex) drop
        /// the outline levels the column's indents gave them, so that OutlineColumnAdapter.Refresh
        /// builds the groups again from level 0 instead of stacking them on the last build's. With
        /// no outline column (index -1) no range covers it and the rows' groups stay as they are.
        /// </summary>
        public void RefreshOutlineColumnIndex(CalcOperand ranges)
        {
            int column = this.OutlineColumn.SelectedIndex;
            if (column < 0 || ranges == null)
            {
                return;
            }
            foreach (CellRange5 range in ranges.ac())
            {
                if (column >= range.StartColumn && column < range.EndColumn)
                {
                    this.Rows.ClearOutlineLevels(range.Row, range.RowCount);
                }
            }
        }

        /// <summary>
        /// Whether the rows take the heights their contents need whenever the row axis' sizes are
        /// built (RowModel.BuildHeightBoundaries): set when the workbook was opened with auto fit
        /// (XlsxOpenOptions.DoNotAutoFitAfterOpened off).
        /// </summary>
        public bool AutoFitRowsOnLayout { get; set; }

        /// <summary>Whether the columns take the widths their contents need whenever the column axis' sizes are built.</summary>
        public bool AutoFitColumnsOnLayout { get; set; }

        bool Worksheet3.ur() => this.AutoFitRowsOnLayout;

        bool Worksheet3.ut() => this.AutoFitColumnsOnLayout;
    }
}
