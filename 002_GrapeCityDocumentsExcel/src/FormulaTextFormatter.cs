/*
 * Forwards each formatting request to one HtmlSheetExporter that is created on the first call and
 * then reused. The four methods share that instance and can be called in any order. Each returns
 * the string the exporter renders: a style sheet, a frameset, a sheet's HTML or a tab strip.
 */
using System.Collections.Generic;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel
{
  internal class FormulaTextFormatter : FormulaFormatterBase
  {
    #region FormulaFormatterBase members

/// <summary>
/// Starts as null; whichever method runs first creates it, and it is never replaced after that.
/// </summary>
private HtmlSheetExporter _importer;

    public  string FormatFormula(Worksheet2 worksheet)
    {
      if (_importer==null) _importer= new HtmlSheetExporter();
      return (_importer as HtmlSheetExporter).RenderStyleSheet(worksheet);
    }

    public string FormatCellFormula(SpreadsheetDocument document, string objName, HtmlExportOptions options, bool generateExceptionHandling)
    {
      if (_importer==null) _importer= new HtmlSheetExporter();
      return (_importer as HtmlSheetExporter).RenderFrameset(document, objName, options, generateExceptionHandling);
    }

    public string FormatSharedFormula(Worksheet2 worksheet, string objName, ImageStore images, HtmlExportOptions options)
    {
      if (_importer==null) _importer= new HtmlSheetExporter();
      return (_importer as HtmlSheetExporter).ExportSheetToHtml(worksheet, objName, images, options);
    }

    public string FormatSheetList(System.Collections.Generic.List<IWorksheet> worksheets)
    {
      if (_importer==null) _importer= new HtmlSheetExporter();
      return (_importer as HtmlSheetExporter).RenderTabStrip(worksheets);
    }
    #endregion
  }
}
