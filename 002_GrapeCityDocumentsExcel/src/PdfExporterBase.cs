/*
 * Declares the export operations behind PDF saving, printing, page layout and image output for
 * workbooks, sheets, ranges, drawings, barcodes and image measuring. The first group has no bodies
 * and is what an implementing class must supply. The later members have default bodies that only
 * pass their arguments on to one of those, so callers can use either name and get the same result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The PDF and image export the workbook and its sheets hand their saves, prints and pictures to
    /// (WorkbookPdfExporter, set in the application context). The names another version calls the
    /// same operations by forward to them.
    /// </summary>
    internal interface PdfExporterBase
    {
        void SaveAsPdf(Stream stream, Workbook workbook, PdfSaveOptions options, int? index = null);

        void SaveAsPdfForPrint(Stream stream, Workbook workbook, PrintOutOptions options, float cutMarginX, float cutMarginY, int? index = null);

        void SaveWorkbooksAsPdf(Stream stream, IEnumerable<Workbook> workbooks);

        /// <summary>
        /// The defaults are no range, no shapes, print area ignored and no options. The
        /// seven-argument ToImage overload below passes every one of these explicitly.
        /// </summary>
        void SaveRangeAsImage(Stream stream, WorksheetImpl sheet, ImageType imageType, IRange range = null, bool shapes = false, bool ignorePrintArea = true, ImageSaveOptions options = null);

        void SaveDrawingAsImage(Stream stream, Shape2 shape, ImageType imageType, ImageSaveOptions options);

        void SaveDrawingAsPdf(Stream stream, Shape2 shape);

        /// <summary>
        /// These page and part savers take the print unit as a plain object, so the implementation
        /// decides which concrete types it accepts.
        /// </summary>
        void SaveSheetPageAsPdf(Stream stream, object printUnit);

        void SaveSheetPreviewAsPdf(Stream stream, object printUnit);

        void SaveSheetFooterAsPdf(Stream stream, object printUnit);

        void SaveCellsAsPdf(Stream stream, object printUnit);

        void SaveSparklineAsPdf(Stream stream, object printUnit);

        void SaveLayoutAsPdf(Stream stream, double slicerWidth, double slicerHeight, object printUnit);

        void SaveChartAsPdf(Stream stream, ImageType imageType, object printUnit, object obj, double drawingObjectWidth, double drawingObjectHeight);

        void SaveTableAsPdf(Stream stream, object printUnit);

        void SaveRangeAsPdf(Stream stream, object printUnit);

        void SaveCellRangeAsPdf(Stream stream, object printUnit);

        object CreatePrintPreview(WorksheetImpl sheet);

        object BuildPageLayout(WorksheetImpl sheet, IRange range, bool shape, out SizeD pageSize);

        Tuple<double, double> GetImageSizeFromFile(string path);

        Tuple<double, double> GetImageSizeFromStream(Stream stream);

        /// <summary>
        /// From here on the members are default interface methods. An implementing class gets these
        /// bodies without writing them, and each one calls a member above with its arguments in the
        /// same order.
        /// </summary>
        void m(Stream stream, Workbook workbook, PdfSaveOptions options, int? index) => this.SaveAsPdf(stream, workbook, options, index);

        /// <summary>
        /// The int index converts implicitly to int?, so this always forwards a concrete sheet
        /// position.
        /// </summary>
        void SaveSheet(Stream stream, Workbook workbook, PdfSaveOptions options, int index) => this.SaveAsPdf(stream, workbook, options, index);

        void o(Stream stream, Shape2 shape) => this.SaveDrawingAsPdf(stream, shape);

        object GetPrintLayout(WorksheetImpl sheet) => this.CreatePrintPreview(sheet);

        object RenderRange(WorksheetImpl sheet, IRange range, bool shape, out SizeD pageSize) => this.BuildPageLayout(sheet, range, shape, out pageSize);

        /// <summary>
        /// The float width and height widen to double when they are passed on.
        /// </summary>
        void RenderBarcode(Stream stream, ImageType imageType, object barcode, WorksheetImpl sheet, float width, float height) => this.SaveChartAsPdf(stream, imageType, barcode, sheet, width, height);

        /// <summary>
        /// The two MeasureImage overloads are chosen by argument type. A string path goes to
        /// GetImageSizeFromFile, and a Stream goes to GetImageSizeFromStream.
        /// </summary>
        Tuple<double, double> MeasureImage(string path) => this.GetImageSizeFromFile(path);

        Tuple<double, double> MeasureImage(Stream stream) => this.GetImageSizeFromStream(stream);

        /// <summary>
        /// The ToImage overloads split on their second argument. A Shape2 goes to
        /// SaveDrawingAsImage, and a WorksheetImpl goes to SaveRangeAsImage.
        /// </summary>
        void ToImage(Stream stream, Shape2 shape, ImageType imageType, ImageSaveOptions options) => this.SaveDrawingAsImage(stream, shape, imageType, options);

        void ToImage(Stream stream, WorksheetImpl sheet, ImageType imageType, IRange range, bool shapes, bool ignorePrintArea, ImageSaveOptions options) => this.SaveRangeAsImage(stream, sheet, imageType, range, shapes, ignorePrintArea, options);
    }
}
