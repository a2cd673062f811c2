// Joins to the workbook document and sheet interfaces (IWorksheetOperations.cs: IWorkbookDocument):
// ICoreHost (a sheet's workbook as TableManager, PivotTable2, PivotLayoutEngine, FilterContext,
// the drawing hosts and the template nodes name it) is IWorkbookDocument: IWorksheet2.Workbook
// gives an IWorkbookDocument, and PivotTable2.cs:2350 takes Sheet.Workbook as an ICoreHost; the
// same Culture and Worksheets.
global using ICoreHost = GrapeCity.Documents.Excel.IWorkbookDocument;
// SheetModel (the style writer's, the template writer's and the print region's sheet) is
// IWorksheetOperations (Worksheet2.Charts): the same Owner, Layout (StyleSheet), GetIndexRanges,
// GetIndexRangeList and GetRowIndices; IWorksheetOperations.GetPrintArea itself gives a SheetModel.
global using SheetModel = GrapeCity.Documents.Excel.IWorksheetOperations;
// Workbook2 (the other version's internal workbook model, Workbook.cs kept out) is, in the files
// that stay, SpreadsheetDocument: CheckBoxStyles.cs's style map over a workbook's sheets and
// ImageEmbedder.cs take the workbook model under that name.
global using Workbook2 = GrapeCity.Documents.Excel.SpreadsheetDocument;
