using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The HTML export service the workbook finds in its application context (Workbook.HtmlExporter,
    /// AppContext.d.w): a sheet's style sheet, the frameset of a workbook, one sheet's page and the
    /// tab strip over the sheets. FormulaTextFormatter is the one that stands; the workbook and sheet
    /// call its methods under the letters aa, ac, ad and CreateWorksheetHtml.
    /// </summary>
    internal interface FormulaFormatterBase
    {
        string FormatFormula(Worksheet2 worksheet);

        string FormatCellFormula(SpreadsheetDocument document, string objName, HtmlExportOptions options, bool generateExceptionHandling);

        string FormatSharedFormula(Worksheet2 worksheet, string objName, ImageStore images, HtmlExportOptions options);

        string FormatSheetList(List<IWorksheet> worksheets);

        /// <summary>The sheet's CSS (ExportCssSeparately).</summary>
        string aa(Worksheet2 worksheet) => FormatFormula(worksheet);

        /// <summary>The workbook's main page: the frameset over the sheets' pages.</summary>
        string ac(SpreadsheetDocument document, string folder, HtmlExportOptions options, bool hasTabStrip)
            => FormatCellFormula(document, folder, options, hasTabStrip);

        /// <summary>The tab strip that lists the sheets.</summary>
        string ad(List<IWorksheet> worksheets) => FormatSheetList(worksheets);

        /// <summary>One sheet's page, its images kept in the given store.</summary>
        string CreateWorksheetHtml(Worksheet2 worksheet, string name, ImageStore images, HtmlExportOptions options)
            => FormatSharedFormula(worksheet, name, images, options);
    }
}
