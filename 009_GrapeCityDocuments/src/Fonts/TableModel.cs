/*
 * Holds a recognized table's rows, columns and cells in mutable lists for internal code. The same
 * lists are exposed read-only through the explicit ITable implementation, and GetCell delegates to
 * FindCell's linear scan over the cells.
 */
using GrapeCity.Documents.Common;
using GrapeCity.Documents.Pdf.Recognition.Model;
using System.Collections.Generic;

namespace GrapeCity.Documents.Fonts
{
  internal class TableModel : ITable
  {
    public readonly ListEx<TableRow, ITableRow> RowList = new ListEx<TableRow, ITableRow>();
    public readonly ListEx<TableColumn, ITableCol> ColList = new ListEx<TableColumn, ITableCol>();
    public readonly ListEx<TableCell, ITableCell> CellList = new ListEx<TableCell, ITableCell>();
    public Quadrilateral Bounds;

    /// <summary>
    /// Returns the first cell in list order whose span covers the position, or null when none does.
    /// For example, a cell with Row 1 and SpanRows 2 covers rows 1 and 2. A cell whose span is 0
    /// never matches.
    /// </summary>
    public TableCell FindCell(int row, int col)
    {
      foreach (TableCell cell in (List<TableCell>) this.CellList)
      {
        if (cell.Row <= row && row < cell.Row + cell.SpanRows && cell.Col <= col && col < cell.Col + cell.SpanCols)
          return cell;
      }
      return null;
    }

    Quadrilateral ITable.GetBounds()
    {
      return this.Bounds;
    }

    IReadOnlyList<ITableRow> ITable.Rows
    {
      get
      {
        return (IReadOnlyList<ITableRow>) this.RowList;
      }
    }

    IReadOnlyList<ITableCol> ITable.Cols
    {
      get
      {
        return (IReadOnlyList<ITableCol>) this.ColList;
      }
    }

    IReadOnlyList<ITableCell> ITable.Cells
    {
      get
      {
        return (IReadOnlyList<ITableCell>) this.CellList;
      }
    }

    ITableCell ITable.GetCell(int row, int col)
    {
      return this.FindCell(row, col);
    }
  }
}
