/*
 * Groups RegionCell entries under a worksheet and keeps them consistent with structural edits. A
 * region finds its own Index by looking itself up in workbook.Outline.Ranges, and Remove takes it
 * out of that list. Insert methods pass the shift on to every cell. Delete methods ask each cell
 * whether it fell inside the deleted span, remove those cells after the loop and report whether
 * the region is now empty. Apply writes an object computed from each cell's name back into the
 * sheet.
 */
#nullable disable
namespace GrapeCity.Documents.Excel
{
  using System;
  using System.Collections.Generic;

  internal class SheetRegion
  {
    private readonly IWorksheet2 workbook;
    private string name;
    private string description;
    private bool documentActive;
    private bool addToMru;
    private string provider;
    private int lcidVersion;
    private List<RegionCell> cells = new List<RegionCell>();

    public SheetRegion(IWorksheet2 workbook) => this.workbook = workbook;

    public SheetRegion(
      IWorksheet2 workbook,
      string name,
      string desc,
      bool docActive,
      bool addToMru)
    {
      this.workbook = workbook;
      this.name = name;
      this.documentActive = addToMru;
      this.addToMru = docActive;
      this.provider = "Document Solutions for Excel";
      // A null or empty desc is replaced by "Created by " plus AppName and the current date in the
      // workbook culture's short date format ("d").
      this.description = string.IsNullOrEmpty(desc) ? "Created by " + this.provider + " on " + DateTime.Now.ToString("d", (IFormatProvider) this.workbook.Workbook.Culture) : desc;
    }

    public IWorksheet2 Workbook => this.workbook;

    /// <summary>
    /// -1 when the region is not in the outline's range list.
    /// </summary>
    public int Index => this.workbook.Outline.Ranges.IndexOf(this);

    public string Title
    {
      get => this.name;
      set => this.name = value;
    }

    public string Description
    {
      get => this.description;
      set => this.description = value;
    }

    public bool IsProtected
    {
      get => this.documentActive;
      set => this.documentActive = value;
    }

    public bool IsVisible
    {
      get => this.addToMru;
      set => this.addToMru = value;
    }

    public string AppName
    {
      get => this.provider;
      set => this.provider = value;
    }

    public int Position
    {
      get => this.lcidVersion;
      set => this.lcidVersion = value;
    }

    public List<RegionCell> Items => this.cells;

    public void Remove() => this.workbook.Outline.Ranges.Remove(this);

    public void Apply()
    {
      foreach (RegionCell cell in this.cells)
      {
        string errorCode;
        // Each cell's Name is passed to ChartObjects.dp, and whatever object it returns is written
        // at the cell's Row and Column.
        object obj = this.workbook.ChartObjects.dp(cell.Name, true, out errorCode);
        this.workbook.SetCellObject(cell.Row, cell.Column, obj);
      }
      // Runs after all cells are written, storing the region's position in the outline list as
      // both StartColumn and StartRow.
      this.workbook.Outline.StartColumn = this.Index;
      this.workbook.Outline.StartRow = this.Index;
    }

    public SheetRegion Clone(Worksheet2 sheet)
    {
      // The single-argument constructor is used so the description is copied rather than
      // regenerated. The copy is not added to the sheet's outline list here.
      SheetRegion region = new SheetRegion((IWorksheet2) sheet);
      region.name = this.name;
      region.description = this.description;
      region.addToMru = this.addToMru;
      region.documentActive = this.documentActive;
      region.provider = this.provider;
      foreach (RegionCell cell in this.cells)
        region.cells.Add(cell.Clone(region));
      return region;
    }

    public void InsertRows(int row, int count)
    {
      foreach (RegionCell cell in this.cells)
        cell.ShiftRow(row, count);
    }

    public bool DeleteRows(int row, int count)
    {
      // Cells to drop are collected first and removed in a second pass, because removing from
      // this.cells inside the foreach would make the enumerator throw InvalidOperationException.
      // Each cell's Remove takes it out of this.cells through its owner reference.
      List<RegionCell> removed = new List<RegionCell>();
      foreach (RegionCell cell in this.cells)
      {
        if (cell.DeleteRowSpan(row, count))
          removed.Add(cell);
      }
      foreach (RegionCell cell in removed)
        cell.Remove();
      // True means no cells remain, so the caller can discard the whole region.
      return this.cells.Count == 0;
    }

    public void InsertColumns(int column, int count)
    {
      foreach (RegionCell cell in this.cells)
        cell.ShiftColumn(column, count);
    }

    public bool DeleteColumns(int column, int count)
    {
      List<RegionCell> removed = new List<RegionCell>();
      foreach (RegionCell cell in this.cells)
      {
        if (cell.DeleteColumnSpan(column, count))
          removed.Add(cell);
      }
      foreach (RegionCell cell in removed)
        cell.Remove();
      return this.cells.Count == 0;
    }

    public void InsertBlock(int row, int column, int rowCount, int columnCount, bool horizontal)
    {
      foreach (RegionCell cell in this.cells)
        cell.MoveBlock(row, column, rowCount, columnCount, horizontal);
    }

    public bool DeleteBlock(int row, int column, int rowCount, int columnCount, bool horizontal)
    {
      List<RegionCell> removed = new List<RegionCell>();
      foreach (RegionCell cell in this.cells)
      {
        if (cell.DeleteBlockSpan(row, column, rowCount, columnCount, horizontal))
          removed.Add(cell);
      }
      foreach (RegionCell cell in removed)
        cell.Remove();
      return this.cells.Count == 0;
    }
  }
}
