/*
 * Renders a cell's embedded sheet template as page content. It makes an empty copy of the
 * workbook, loads the template JSON, binds or clears its data, and sizes and styles the template
 * range to fit the host cell. It then runs a layout pass over that range. Each call to BuildPage
 * or GetSheet rebuilds the whole sheet from scratch.
 */
namespace GrapeCity.Documents.Excel.ViewModel
{
  using System;
  using GrapeCity.Documents.Excel.AutoIo.Styles;

  internal class SheetPageContent : CellView
  {
    private CellStyle style;
    private object dataSource;
    /// <summary>
    /// Column and row of the host cell, used to read its width and height from the print context.
    /// </summary>
    private int cx, cy;

    public SheetPageContent(CellData header, PrintContext ef, PageSettings pageSetting)
      : base(ef, pageSetting)
    {
      this.style = header.Style;
      this.dataSource = header.Value;
      this.cx = header.Column;
      this.cy = header.Row;
    }

    protected override void BuildPage() => this.ModelContent = BuildSheet();

    internal RichTextNode BuildSheet()
    {
      var workbook = PrintContext.Settings.Workbook.CreateEmptyCopy();
      workbook.Model.Validations.HighlightInvalidData = true;

      IWorksheet sheet = workbook.ActiveSheet;
      sheet.FromJson(style.Resolver.i, null);

      // The four resolver values are converted to int and used by the Range indexer as start row,
      // start column, row count and column count.
      var cellRange = new CellRange5(
        Convert.ToInt32(style.Resolver.h.e), Convert.ToInt32(style.Resolver.h.f),
        Convert.ToInt32(style.Resolver.h.g), Convert.ToInt32(style.Resolver.h.h));
      sheet.PageSetup.PrintArea = sheet.Range[
        cellRange.StartRow, cellRange.StartColumn, cellRange.RowCount, cellRange.ColumnCount].ToString();
      sheet.PageSetup.PrintGridlines = sheet.SheetView.DisplayGridlines;

      // Without a bound value, the template's used cells have their contents cleared.
      if (dataSource != null)
      {
        sheet.DataSource = dataSource;
      }
      else
      {
        sheet.UsedRange.ClearContents();
      }

      // Each fraction applies to the width not yet used, scaled by the fraction not yet assigned.
      // Example: for a 200 px host with fractions 0.5 and 0.5, column 0 = 200×0.5/1 = 100 and
      // column 1 = (200-100)×0.5/0.5 = 100.
      double columnWidth = 0;
      double lastColumnWidth = 1;
      for (var c = 0; c < style.Layout.l.Count; c++)
      {
        sheet.Columns[c + cellRange.StartColumn].ColumnWidthInPixel =
          (PrintContext.h.Columns[cx].ColumnWidthInPixel - columnWidth) *
          (style.Layout.l[c].d.Value / lastColumnWidth);
        columnWidth += sheet.Columns[c + cellRange.StartColumn].ColumnWidthInPixel;
        lastColumnWidth -= style.Layout.l[c].d.Value;
      }

      // Row heights are plain fractions of the host row's height, with no running remainder.
      for (var r = 0; r < style.Layout.k.Count; r++)
      {
        sheet.Rows[r + cellRange.StartRow].RowHeight =
          PrintContext.h.Rows[cy].Height * style.Layout.k[r].d.Value;
      }

      for (int row = 0; row < cellRange.RowCount; row++)
      {
        for (int col = 0; col < cellRange.ColumnCount; col++)
        {
          // Requires layout m to hold at least RowCount rows, each with ColumnCount cells.
          var cell = style.Layout.m[row].b[col];

          CalcOperand cellPosition = new CalcOperand();
          cellPosition.o(new CellRange5(row + cellRange.StartRow, col + cellRange.StartColumn, 1, 1));

          Worksheet2 sheetData = (Worksheet2)((WorksheetImpl)sheet).SheetDataAccess;
          sheetData.Charts.ApplyStyleToRange(cellPosition, WorksheetStyleConverter.ToStyleDefinition(cell.Style));
          sheetData.CellStyles.e.Add(cellPosition, WorksheetStyleConverter.ToCellFormat(cell.Style));
          if (cell.Span != null)
          {
            var mergeRange = new CellRange5(
              Convert.ToInt32(cell.Span.e), Convert.ToInt32(cell.Span.f),
              Convert.ToInt32(cell.Span.g), Convert.ToInt32(cell.Span.h));
            // Only cells flagged as spanning, with a non-empty span, have that range cleared.
            if (cell.IsSpan == true && !CellRange5.Empty.Equals(mergeRange))
              sheetData.ClearCells(mergeRange);
          }
        }
      }
      // The end row and column are inclusive, start + count - 1, and the layout runs against a new
      // print context built on the template sheet.
      var block = new CellLayoutPass(false);
      block.LayoutCells(new PrintContext((WorksheetImpl)sheet), cellRange.StartRow, cellRange.StartColumn, cellRange.StartRow + cellRange.RowCount - 1,
        cellRange.StartColumn + cellRange.ColumnCount - 1, PageSettings, false, true, null, false);
      return block.GetPageViewModel();
    }

    internal RichTextNode GetSheet() => this.BuildSheet();
  }
}
