/*
 * Represents one cell entry of a SheetRegion: a row and column position, a name string, two flags
 * and a format index. It keeps that position in step when rows, columns or blocks are inserted or
 * deleted. The owning region calls the Shift and Move methods on insertion and the Delete methods
 * on deletion. A Delete method that returns true tells the owner the cell lay inside the removed
 * span, and the owner drops it after its loop. IsFixed (the reverse field) makes every shift and
 * delete do nothing.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System;
  using System.Collections.Generic;

  internal class RegionCell
  {
    private int colIndex;
    private int rowIndex;
    private string formulaInA1RefStyle;
    private bool useFilename;
    private bool reverse;
    private SheetRegion scenario;
    private int absrefId = -1;

    public RegionCell(SheetRegion scenario) => this.scenario = scenario;

    /// <summary>
    /// This constructor also reads the cell's FormatCode from the worksheet and stores the result
    /// of Workbook.Charts.ty.apb for it as FormatIndex. The single-argument constructor leaves
    /// FormatIndex at -1.
    /// </summary>
    public RegionCell(SheetRegion scenario, int row, int col, string formula)
    {
      this.absrefId = -1;
      this.scenario = scenario;
      this.rowIndex = row;
      this.colIndex = col;
      this.formulaInA1RefStyle = formula;
      string xr1CFormula = scenario.Workbook.GetCellFormat(row, col).FormatCode;
      this.absrefId = scenario.Workbook.Charts.ty.apb(xr1CFormula);
    }

    public void MoveTo(int row, int column)
    {
      this.rowIndex = row;
      this.colIndex = column;
    }

    /// <summary>
    /// Found by a linear search of the owner's Items list, so it is -1 once the cell has been
    /// removed.
    /// </summary>
    public int Index => this.scenario.Items.IndexOf(this);

    public int Column => this.colIndex;

    public int Row => this.rowIndex;

    public string Name
    {
      get => this.formulaInA1RefStyle;
      set => this.formulaInA1RefStyle = value;
    }

    public bool IsAbsolute
    {
      get => this.useFilename;
      set => this.useFilename = value;
    }

    public bool IsFixed
    {
      get => this.reverse;
      set => this.reverse = value;
    }

    public int FormatIndex
    {
      get => this.absrefId;
      set => this.absrefId = value;
    }

    public void Remove() => this.scenario.Items.Remove(this);

    /// <summary>
    /// Copies every field into a cell owned by region without repeating the format lookup and
    /// without adding it to region.Items; the caller adds it.
    /// </summary>
    public RegionCell Clone(SheetRegion region)
    {
      return new RegionCell(region)
      {
        rowIndex = this.rowIndex,
        colIndex = this.colIndex,
        formulaInA1RefStyle = this.formulaInA1RefStyle,
        useFilename = this.useFilename,
        reverse = this.reverse,
        absrefId = this.absrefId
      };
    }

    /// <summary>
    /// Cells at or below the insert point move. With Row 5, ShiftRow(3, 2) and ShiftRow(5, 2) both
    /// give 7, while ShiftRow(6, 2) leaves it at 5.
    /// </summary>
    public void ShiftRow(int row, int count)
    {
      if (this.reverse || row > this.rowIndex)
        return;
      this.rowIndex += count;
    }

    /// <summary>
    /// With Row 5, DeleteRowSpan(3, 2) removes rows 3 and 4, moves the cell to 3 and returns false.
    /// DeleteRowSpan(4, 2) covers row 5 and returns true with Row unchanged. DeleteRowSpan(6, 2)
    /// does nothing.
    /// </summary>
    public bool DeleteRowSpan(int row, int count)
    {
      if (this.reverse || this.rowIndex < row)
        return false;
      if (this.rowIndex < row + count)
        return true;
      this.rowIndex -= count;
      return false;
    }

    public void ShiftColumn(int column, int count)
    {
      if (this.reverse || column > this.colIndex)
        return;
      this.colIndex += count;
    }

    public bool DeleteColumnSpan(int column, int count)
    {
      if (this.reverse || this.colIndex < column)
        return false;
      if (this.colIndex < column + count)
        return true;
      this.colIndex -= count;
      return false;
    }

    /// <summary>
    /// A horizontal move affects only cells in rows row to row+rowCount-1 at or right of column,
    /// pushing them right by columnCount. A vertical move affects cells in the matching column band
    /// at or below row, pushing them down by rowCount.
    /// </summary>
    public void MoveBlock(int row, int column, int rowCount, int columnCount, bool horizontal)
    {
      if (this.reverse)
        return;
      if (horizontal)
      {
        if (this.colIndex < column || this.rowIndex < row || this.rowIndex >= row + rowCount)
          return;
        this.colIndex += columnCount;
      }
      else
      {
        if (this.rowIndex < row || this.colIndex < column || this.colIndex >= column + columnCount)
          return;
        this.rowIndex += rowCount;
      }
    }

    public bool DeleteBlockSpan(int row, int column, int rowCount, int columnCount, bool horizontal)
    {
      if (this.reverse)
        return false;
      if (horizontal)
      {
        if (this.colIndex < column || this.rowIndex < row || this.rowIndex >= row + rowCount)
          return false;
        if (this.colIndex < column + columnCount)
          return true;
        this.colIndex -= columnCount;
      }
      else
      {
        if (this.rowIndex < row || this.colIndex < column || this.colIndex >= column + columnCount)
          return false;
        if (this.rowIndex < row + rowCount)
          return true;
        this.rowIndex -= rowCount;
      }
      return false;
    }
  }
}
