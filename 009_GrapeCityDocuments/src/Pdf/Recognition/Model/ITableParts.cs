using GrapeCity.Documents.Common;

namespace GrapeCity.Documents.Pdf.Recognition.Model
{
    /// <summary>
    /// A row or a column of a table found on a page: its bounds and its length across the table.
    /// </summary>
    public interface ITableVector
    {
        /// <summary>Gets the bounds of the row or column in page coordinates.</summary>
        Quadrilateral GetBounds();

        /// <summary>Gets the height of a row or the width of a column.</summary>
        float Length { get; }
    }

    /// <summary>A row of a table found on a page.</summary>
    public interface ITableRow : ITableVector
    {
    }

    /// <summary>A column of a table found on a page.</summary>
    public interface ITableCol : ITableVector
    {
    }

    /// <summary>
    /// A cell of a table found on a page: its text, position in the grid and how many rows and
    /// columns it spans.
    /// </summary>
    public interface ITableCell
    {
        /// <summary>Gets the bounds of the cell in page coordinates.</summary>
        Quadrilateral GetBounds();

        /// <summary>Gets the text of the cell.</summary>
        string Text { get; }

        /// <summary>Gets the index of the row the cell starts in.</summary>
        int Row { get; }

        /// <summary>Gets the index of the column the cell starts in.</summary>
        int Col { get; }

        /// <summary>Gets the number of rows the cell spans.</summary>
        int SpanRows { get; }

        /// <summary>Gets the number of columns the cell spans.</summary>
        int SpanCols { get; }
    }
}
