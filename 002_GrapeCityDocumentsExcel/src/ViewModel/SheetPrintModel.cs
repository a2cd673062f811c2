/*
 * Renders a cell whose style holds a sheet template. It does this by creating a new workbook in
 * print mode, loading the template JSON into the active sheet, and setting the print area from the
 * template area. It then binds the data source or clears the sheet's contents, and resizes
 * template columns and rows to this cell by the layout ratios. Finally it applies each template
 * cell's named style and optional clear range, and returns the sheet's layout as the content.
 */
using System;
using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.Styles;
namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class SheetPrintModel : CellIconRenderer
    {
        readonly AutoIo.Styles.CellStyle style;
        readonly object dataSource;
        public SheetPrintModel(CellEntry2 entry, CellContext context, PageSettings settings) : base(context, settings)
        {
            style = entry.Style;
            dataSource = entry.DataSource;
        }
        protected override void RenderCellShapes()
        {
            this.Content = BuildSheet();
        }

        internal RenderItem BuildSheet()
        {
            Workbook workbook = Book.Context.CreateWorkbook();
            workbook.Model.Settings.IsPrintMode = true;
            IWorksheet _ActiveSheet = workbook.ActiveSheet;
            _ActiveSheet.FromJson(style.SheetTemplate.Json);
            CellRange area = new CellRange(Convert.ToInt32(style.SheetTemplate.Area.Row), Convert.ToInt32(style.SheetTemplate.Area.Column), Convert.ToInt32(style.SheetTemplate.Area.RowCount), Convert.ToInt32(style.SheetTemplate.Area.ColumnCount));
            _ActiveSheet.PageSetup.PrintArea = _ActiveSheet.Range[area.Row, area.Column, area.RowCount, area.ColumnCount].ToString();
            _ActiveSheet.PageSetup.PrintGridlines = _ActiveSheet.SheetView.DisplayGridlines;
            // With a data source, the sheet is bound to it; without one, the contents of the used
            // range are cleared.
            if (dataSource != null)
            {
                _ActiveSheet.DataSource = dataSource;
            }
            else
            {
                _ActiveSheet.UsedRange.ClearContents();
            }
            var usedWidth = 0.0;
            var remainingRatio = 1.0;
            // Each column takes its ratio's share of the width still unassigned. For a 200-pixel
            // cell with ratios 0.5, 0.3 and 0.2: 200 * 0.5 = 100, then 100 * 0.3 / 0.5 = 60, then
            // 40 * 0.2 / 0.2 = 40, for a total of 200. Every Ratio must have a value.
            for (int i = 0; i < style.Layout.Columns.Count; i++)
            {
                _ActiveSheet.Columns[i + area.Column].ColumnWidthInPixel = (Book.Columns[Column].ColumnWidthInPixel - usedWidth) * (style.Layout.Columns[i].Ratio.Value / remainingRatio);
                usedWidth += _ActiveSheet.Columns[i + area.Column].ColumnWidthInPixel;
                remainingRatio -= style.Layout.Columns[i].Ratio.Value;
            }
            // Each row height is its ratio times this cell's row height, not a share of a
            // remainder as with columns.
            for (int i = 0; i < style.Layout.Rows.Count; i++)
            {
                _ActiveSheet.Rows[i + area.Row].RowHeight = Book.Rows[Row].Height * style.Layout.Rows[i].Ratio.Value;
            }
            // Needs style.Layout.CellRows to cover area.RowCount rows and area.ColumnCount cells
            // per row. A ClearArea is cleared only when Clear is true and the range is not
            // CellRange.Empty.
            for (int row = 0; row < area.RowCount; row++)
            {
                for (int column = 0; column < area.ColumnCount; column++)
                {
                    var cell = style.Layout.CellRows[row].Cells[column];
                    CellRange3 cellRanges = new CellRange3();
                    cellRanges.Add(new CellRange(row + area.Row, column + area.Column, 1, 1));
                    Worksheet sheet = (Worksheet)((WorkbookContext)_ActiveSheet).Sheet;
                    sheet.Tables.SetStyle(cellRanges, StyleLookup.GetStyle(cell.StyleName));
                    sheet.Charts2.Entries.Add(cellRanges, StyleLookup.GetFormat(cell.StyleName));
                    if (cell.ClearArea != null)
                    {
                        CellRange clearRange = new CellRange(Convert.ToInt32(cell.ClearArea.Row), Convert.ToInt32(cell.ClearArea.Column), Convert.ToInt32(cell.ClearArea.RowCount), Convert.ToInt32(cell.ClearArea.ColumnCount));
                        if (cell.Clear.GetValueOrDefault())
                        {
                            if (!CellRange.Empty.Equals(clearRange))
                            {
                                sheet.ClearContents(clearRange);
                            }
                        }
                    }
                }
            }
            // The sheet's layout is returned through an 'as' cast, so a result that is not a
            // RenderItem becomes null.
            return ((WorkbookContext)_ActiveSheet).CreateLayout() as RenderItem;
        }

        /// <summary>
        /// Builds a new workbook and sheet on every call, exactly as BuildSheet does.
        /// </summary>
        internal RenderItem BuildShapes()
        {
            return BuildSheet();
        }
    }
}
