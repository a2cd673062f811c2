namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Represents a cell of a pivot line (IPivotLine.PivotLineCells): the field and item the cell
    /// stands for on its axis, and the data field it shows when it is a values cell.
    /// </summary>
    public interface IPivotCell
    {
        /// <summary>
        /// Gets the pivot field the cell belongs to, or null for a values cell.
        /// </summary>
        IPivotField PivotField { get; }

        /// <summary>
        /// Gets the pivot item the cell stands for, or null when it stands for none (a values cell
        /// or a grand total).
        /// </summary>
        IPivotItem PivotItem { get; }

        /// <summary>
        /// Gets the data field of a values cell, or null for a cell of a row or column field.
        /// </summary>
        IPivotField DataField { get; }
    }
}
