/*
 * Routes workbook saving, printing and image requests to a single PdfExporter. That exporter is
 * created on first use, kept in an object-typed field and cast back on every call. Most layout
 * methods take an untyped print unit, cast it to the view type they expect, and pass it along with
 * an object produced from it. CreatePrintPreview and BuildPageLayout build printable view models
 * directly: the first lays out a sheet's first print area, and the second lays out a given range
 * or that area, reports its page size and can add a grid rectangle. The last two methods load an
 * image and report its size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.ViewModel;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// Adapter that hands every save, print and image request to one lazily created PdfExporter, so
  /// callers depend only on PdfExporterBase.
  /// </summary>
  internal class WorkbookPdfExporter : PdfExporterBase
  {
    #region PdfExporterBase members

/// <summary>
/// Typed as object, so each method casts it back with as; it stays null until the first call.
/// </summary>
private object _importer;

    /// <summary>
    /// A null index leaves the choice of sheet to the PdfExporter; otherwise it selects the worksheet
    /// to save.
    /// </summary>
    public void SaveAsPdf(Stream stream, Workbook workbook, PdfSaveOptions options, int? index=null)
    {
      if (_importer==null) _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SavePdf(stream,workbook, options, index);
    }

    /// <summary>
    /// PrintOutPdfWriter calls this through PdfExporterBase with the printer's hard margins; index
    /// follows the same rule as SaveAsPdf.
    /// </summary>
    public void SaveAsPdfForPrint(Stream stream, Workbook workbook, PrintOutOptions options, float cutMarginX, float cutMarginY, int? index=null)
    {
      if (_importer==null) _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).PrintWorkbook(stream, workbook, options, cutMarginX, cutMarginY, index);
    }

    public void SaveWorkbooksAsPdf(Stream stream, System.Collections.Generic.IEnumerable<Workbook> workbooks)
    {
      if (_importer==null) _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SavePdfWorkbooks(stream, workbooks);
    }

    public void SaveRangeAsImage(Stream stream, WorksheetImpl sheet, GrapeCity.Documents.Excel.Drawing.ImageType imageType, IRange range=null, bool shapes=false, bool ignorePrintArea=true, ImageSaveOptions options=null)
    {
      if (_importer==null) _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveRangeAsImage(stream, sheet, imageType, range, shapes, ignorePrintArea, options);
    }

    public void SaveDrawingAsImage(Stream stream, GrapeCity.Documents.Excel.Drawing.Shape2 shape, GrapeCity.Documents.Excel.Drawing.ImageType imageType, ImageSaveOptions options)
    {
      if (_importer==null) _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveShapeAsImage(stream, shape, imageType, options);
    }

    public void SaveDrawingAsPdf(Stream stream, GrapeCity.Documents.Excel.Drawing.Shape2 shape)
    {
      if (_importer==null) _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveShapeAsPng(stream, shape);
    }

    /// <summary>
    /// printUnit must be a CellView: the direct cast throws InvalidCastException for another type,
    /// and null leads to a NullReferenceException, both before the export runs.
    /// </summary>
    public void SaveSheetPageAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as CellView, ((CellView)printUnit).GetSaveObjectPrint());
    }

    public void SaveSheetPreviewAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as CellView, ((CellView)printUnit).GetSaveObjectPDF());
    }

    public void SaveSheetFooterAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as CellView, ((CellView)printUnit).GetSaveObjectImage());
    }

    public void SaveCellsAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as CellBlockView, ((CellBlockView)printUnit).GetSaveObjectImageWithHD());
    }

    public void SaveSparklineAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as ImageCell, ((ImageCell)printUnit).GetSaveDataChart());
    }

    /// <summary>
    /// printUnit must be a ClippedGroupShape; the slicer width and height are passed on unchanged.
    /// </summary>
    public void SaveLayoutAsPdf(Stream stream, double slicerWidth, double slicerHeight, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsSvg(stream,slicerWidth, slicerHeight, (ClippedGroupShape)printUnit);
    }

    /// <summary>
    /// These as casts give null instead of throwing when printUnit is not a BarcodeBase or obj is
    /// not a WorksheetImpl.
    /// </summary>
    public void SaveChartAsPdf(Stream stream, GrapeCity.Documents.Excel.Drawing.ImageType imageType, object printUnit, object obj, double drawingObjectWidth, double drawingObjectHeight)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveSizedImage(stream,imageType,printUnit as BarcodeBase,obj as WorksheetImpl, drawingObjectWidth, drawingObjectHeight);
    }

    public void SaveTableAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as ChartCell, ((ChartCell)printUnit).GetSaveObjectPivotTable_Slicer());
    }

    public void SaveRangeAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as CellView, ((CellView)printUnit).GetSaveObjectImagesheet());
    }

    /// <summary>
    /// The second argument comes from casting printUnit to SheetPageContent, so printUnit must be a
    /// SheetPageContent; the first argument is null unless it is also a CellView.
    /// </summary>
    public void SaveCellRangeAsPdf(Stream stream, object printUnit)
    {
      if (_importer==null)
        _importer= new GrapeCity.Documents.Excel.PDF.PdfExporter();
      (_importer as GrapeCity.Documents.Excel.PDF.PdfExporter).SaveLayoutAsPng(stream, printUnit as CellView, ((SheetPageContent)printUnit).GetSheet());
    }

    /// <summary>
    /// Lays out only the first print area, using odd-page settings, and groups the resulting page
    /// view model before returning it.
    /// </summary>
    public object CreatePrintPreview(WorksheetImpl sheet)
    {
      PrintManager printMgr = new PrintManager();
      PrintContext tag = printMgr.GetPrintTag(sheet);

      var pageRange = printMgr.GetPrintAreas(sheet)[0];

      PageSettings pageSettings =
          printMgr.GetPageSettings(pageRange.Worksheet, PageType.OddPage);
      CellLayoutPass sheetPrintVm = new CellLayoutPass(false);
      // Passes the same flag values as BuildPageLayout, where the true argument is the one named
      // ignorePrintArea.
      sheetPrintVm.AddData(tag,
          pageRange.Row,
          pageRange.Column,
          pageRange.LastRow,
          pageRange.LastColumn,
          pageSettings, false, true, null, false);
      RichTextNode pageVM = sheetPrintVm.GetPageViewModel();
      pageVM.DataGroup();
      return pageVM;
    }

    /// <summary>
    /// Lays out a range as a single print page and returns its view model, with the page size given
    /// through pageSize. A given range is used as is unless it spans every row or every column.
    /// With no range the first print area is used, and if there is none an
    /// InvalidOperationException with a localized message is thrown.
    /// </summary>
    public object BuildPageLayout(WorksheetImpl sheet, IRange range, bool shape, out SizeD pageSize)
    {
      PrintManager printManager = new PrintManager();
      IRange printRange = null;
      if (range != null)
      {
        // 1048576 rows and 16384 columns are the sheet limits, so a whole-row or whole-column
        // range is cut down to the used range. The used range's EndRow is exclusive, so whole
        // columns with the used range ending at row 50 keep 50 rows.
        if (range.RowCount == 1048576 || range.ColumnCount == 16384)
        {
          CellRange5 usedRange = sheet.SheetDataAccess.GetUsedRange(UsedRangeType.All, default(CellRange5?), ExportMode.Default, false);
          int rowCount = range.RowCount;
          int columnCount = range.ColumnCount;
          if (range.RowCount == 1048576)
          {
            // Example: a whole column starting at row 10, with a used range whose EndRow is 50,
            // keeps 40 rows.
            rowCount = usedRange.EndRow - range.Row;
          }
          if (range.ColumnCount == 16384)
          {
            // Example: a whole row starting at column 2, with a used range whose EndColumn is 8,
            // keeps 6 columns.
            columnCount = usedRange.EndColumn - range.Column;
          }
          printRange = sheet.Range[range.Row, range.Column, rowCount, columnCount];
        }
        else
        {
          printRange = range;
        }
      }
      else
      {
        var area = printManager.GetPrintAreas(sheet);
        if (area.Count > 0)
        {
          printRange = area[0];
        }
        else throw new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionPDFNoContentToPrint);
      }
      PrintContext tag = printManager.GetPrintTag(printRange.Worksheet);
      // Cleared on the context before layout uses it.
      tag.IsPreview = false;
      // This size is then divided by the preview scale, e.g. 600 by 400 at scale 2 gives 300 by
      // 200.
      System.Drawing.SizeF size = printManager.GetSize(printRange);
      // Both the width and the height are divided by the preview scale.
      size.Width /= (float)tag.Options.PrintPreviewScale;
      size.Height /= (float)tag.Options.PrintPreviewScale;
      PageSettings pageSettings = printManager.GetPageSettings(printRange.Worksheet, PageType.OddPage);

      bool ignorePrintArea = true;
      System.Drawing.Color gridColor = sheet.SheetView.GridlineColor;
      PrintPageModel printVM = new PrintPageModel(pageSettings);
      CellLayoutPass sheetPrintVm = new CellLayoutPass(false);
      sheetPrintVm.AddData(tag,
          printRange.Row,
          printRange.Column,
          printRange.LastRow,
          printRange.LastColumn,
          pageSettings, false, ignorePrintArea, null, false);
      printVM.sheets.Add(sheetPrintVm);

      // The scaled size becomes both the model's page size and the pageSize out value.
      printVM.pageWidth = size.Width;
      printVM.pageHeight = size.Height;
      pageSize = new SizeD(size.Width, size.Height);
      RichTextNode printViewModel = printVM.GetSaveObjectPrintDualMode();
      // With gridlines on and draft off, a rectangle the size of the page, drawn in the sheet's
      // gridline colour at width 1, is put after the page content in a new group, and that group
      // is returned instead.
      if (pageSettings.PrintGridlines && !pageSettings.Draft)
      {
        var gridLineGroup = new RectangleShape2(new RectD(0, 0, printVM.pageWidth, printVM.pageHeight), (ColorValue)gridColor, 1d);
        printViewModel = new ClippedGroupShape()
        {
          Items = { printViewModel, (RichTextNode)gridLineGroup }
        };
      }

      return printViewModel;
    }

    /// <summary>
    /// Loads the image from the file to read its size and returns width then height, each passed
    /// through FontMetrics.PointsToPixels.
    /// </summary>
    public Tuple<double, double> GetImageSizeFromFile(string path)
    {
      var image= GrapeCity.Documents.Drawing.Image.FromFile(path, default(GrapeCity.Documents.Drawing.ImageBinding), 0);
      return new Tuple<double, double>(FontMetrics.PointsToPixels(image.Width, -1), FontMetrics.PointsToPixels(image.Height, -1));
    }

    public Tuple<double, double> GetImageSizeFromStream(Stream stream)
    {
      // Seekable streams are rewound, so the image is read from the start even if the stream was
      // read before; a non-seekable stream is read from its current position.
      if (stream.CanSeek)
        stream.Seek(0, SeekOrigin.Begin);
      var image= GrapeCity.Documents.Drawing.Image.FromStream(stream, false, 0);
      return new Tuple<double, double>(FontMetrics.PointsToPixels(image.Width, -1), FontMetrics.PointsToPixels(image.Height, -1));
    }

    #endregion

  }
}
