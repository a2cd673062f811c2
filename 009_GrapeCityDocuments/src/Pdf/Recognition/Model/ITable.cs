using System.Collections.Generic;
using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Pdf.Recognition.Model
{
    /// <summary>
    /// A table found on a page: its rows, columns and cells.
    /// </summary>
    public interface ITable
    {
        /// <summary>
        /// Gets the bounds of the table on the page.
        /// </summary>
        Quadrilateral GetBounds();

        /// <summary>
        /// Gets the rows, top to bottom.
        /// </summary>
        IReadOnlyList<ITableRow> Rows { get; }

        /// <summary>
        /// Gets the columns, left to right.
        /// </summary>
        IReadOnlyList<ITableCol> Cols { get; }

        /// <summary>
        /// Gets the cells.
        /// </summary>
        IReadOnlyList<ITableCell> Cells { get; }

        /// <summary>
        /// Gets the cell that covers a row and a column (a merged cell covers several), or null.
        /// </summary>
        ITableCell GetCell(int row, int col);
    }
}
