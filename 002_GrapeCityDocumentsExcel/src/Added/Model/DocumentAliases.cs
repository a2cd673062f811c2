// Joins (rule 1), staged with GrapeCity.Documents.Excel.5.cs (IWorkbookDocument):
// ICoreHost (a sheet's workbook as TableManager, PivotTable2, PivotLayoutEngine, FilterContext,
// the drawing hosts and the template nodes name it) is IWorkbookDocument: IWorksheet2.Workbook
// gives an IWorkbookDocument, and PivotTable2.cs:2350 takes Sheet.Workbook as an ICoreHost; the
// same Culture and Worksheets.
global using ICoreHost = GrapeCity.Documents.Excel.IWorkbookDocument;
