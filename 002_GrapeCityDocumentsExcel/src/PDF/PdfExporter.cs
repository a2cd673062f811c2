/*
 * Turns worksheet content into PDF documents and into PNG, JPEG, GIF, ICO or SVG images. Every
 * renderer draws through one static font collection, which is rebuilt under a lock whenever
 * Workbook.FontsFolderPath changes. Image output builds a view model, either a PrintPageModel for
 * a cell range or a per-type shape view, and draws it through a renderer with points scaled to
 * pixels by 4/3. PDF output paginates workbooks or sheets into PageInfo lists, numbers them
 * through SheetPaginator, then creates the PDF document lazily when the first page is actually
 * drawn and composes each page with PageComposer. When the license state yields non-empty text, it
 * is drawn in red over each page or image.
 */
using GrapeCity.Documents.Drawing;
using GrapeCity.Documents.Excel.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Globalization;
using GrapeCity.Documents.Excel.ViewModel;
using GrapeCity.Documents.Pdf;
using GrapeCity.Documents.Pdf.Security;
using GrapeCity.Documents.Pdf.Actions;
using System.Numerics;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Resources;
using GrapeCity.Documents.Text;
using GrapeCity.Documents.Svg;
using GrapeCity.Documents.Imaging;
using ImageType = GrapeCity.Documents.Excel.Drawing.ImageType;

namespace GrapeCity.Documents.Excel.PDF
{
    /// <summary>
    /// Holds no instance state: instance methods differ from the static ones only in how callers
    /// reach them, and all shared data (fonts, license key) lives in static fields.
    /// </summary>
    internal class PdfExporter
    {
        private static readonly ILogger logger = AppLogger.CreateLogger<PdfExporter>();

        /// <summary>
        /// The same value is applied to every GcBitmap, GcSvgGraphics and EldeRaDocument created in
        /// this class through the LicenseKey property.
        /// </summary>
        private static readonly string licenseKey = "LICENSE-KEY-PLACEHOLDER";
        private const double PixelsPerPoint = 4.0 / 3.0;
        /// <summary>
        /// Guards the rebuild of fontCollection and fontsFolderPath so that only one thread at a
        /// time builds a new collection.
        /// </summary>
        private static readonly object fontLock = new object();
        /// <summary>
        /// Volatile so the unlocked fast-path read in GetFontCollection sees a fully assigned
        /// reference published by another thread.
        /// </summary>
        private static volatile IFontCollection fontCollection;
        /// <summary>
        /// Records the folder the cached collection was built from; IsFontsFolderChanged compares
        /// it with the current Workbook.FontsFolderPath.
        /// </summary>
        private static string fontsFolderPath;
        public static string FontsFolderPath => fontsFolderPath;

        internal static string LicenseKey => licenseKey;

        /// <summary>
        /// Double-checked locking: the first test avoids the lock on the common path, and the
        /// second test inside the lock stops a thread that waited from rebuilding a collection
        /// another thread has just built. The folder path is stored before the collection, so a
        /// later check compares against the folder that produced the cached collection.
        /// </summary>
        public static IFontCollection GetFontCollection()
        {
            if (fontCollection != null && !IsFontsFolderChanged())
                return fontCollection;
            lock (fontLock)
            {
                if (fontCollection != null && !IsFontsFolderChanged())
                    return fontCollection;
                fontsFolderPath = Workbook.FontsFolderPath;
                fontCollection = CreateFontCollection(fontsFolderPath);
                return fontCollection;
            }
        }

        /// <summary>
        /// Null and empty count as the same setting. If the cache was built with an empty path and
        /// the workbook setting is now null, nothing changed; if the cache was built from a folder
        /// and the setting is now empty, it changed and the system fonts are used again.
        /// </summary>
        static bool IsFontsFolderChanged()
        {
            if (String.IsNullOrEmpty(Workbook.FontsFolderPath))
            {
                return !String.IsNullOrEmpty(fontsFolderPath);
            }
            else
            {
                return fontsFolderPath != Workbook.FontsFolderPath;
            }
        }

        /// <summary>
        /// Either returns the shared system font collection or builds a new collection from a
        /// folder, then makes sure DefaultFont is set. A non-empty folder that does not exist is
        /// logged and raised as InvalidOperationException, so GetFontCollection leaves the old
        /// cache in place when that happens.
        /// </summary>
        static IFontCollection CreateFontCollection(string fontFolder)
        {
            IFontCollection f = null;
            if (String.IsNullOrEmpty(fontFolder))
            {
                f = FontCollection.SystemFonts;
            }
            else
            {
                if (!Directory.Exists(fontFolder))
                {
                    string ex1 = LocalizedMessages.ExceptionPDFFontsFolderPathNotExist;
                    logger.LogError(ex1);
                    throw new InvalidOperationException(ex1);
                }
                // Clears the system collection's fallback list before the append below, so each
                // rebuild starts from the same list instead of adding onto entries from an earlier
                // rebuild.
                FontCollection.SystemFonts.ClearFallbackFontFamilies();

                // The new collection is populated only from files found by RegisterDirectory in
                // the configured folder.
                var fc = new FontCollection();
                fc.RegisterDirectory(fontFolder, true);
                f = fc;

                var fallBackFonts = new[] {
                    "Arial",
                    "Arial Unicode MS",
                    "Batang",
                    "Cambria Math",
                    "Courier New",
                    "Dotum",
                    "Ebrima",
                    "Gadugi",
                    "Gulim",
                    "Gungsuh",
                    "Javanese Text",
                    "Khmer UI",
                    "Lao UI",
                    "Leelawadee UI",
                    "Lucida Sans Unicode",
                    "Malgun Gothic",
                    "Meiryo",
                    "Microsoft Himalaya",
                    "Microsoft JhengHei",
                    "Microsoft New Tai Lue",
                    "Microsoft PhagsPa",
                    "Microsoft Tai Le",
                    "Microsoft YaHei",
                    "Microsoft Yi Baiti",
                    "MingLiU",
                    "Mongolian Baiti",
                    "MS PMincho",
                    "MS UI Gothic",
                    "MV Boli",
                    "Myanmar Text",
                    "Nirmala UI",
                    "Segoe MDL2 Assets",
                    "Segoe UI",
                    "Segoe UI Emoji",
                    "Segoe UI Historic",
                    "Segoe UI Symbol",
                    "SimSun",
                    "Tahoma",
                    "Times New Roman",
                    "Verdana",
                    "Yu Gothic",
                    "Yu Mincho"
                };

                // The fallback family names are attached to FontCollection.SystemFonts, not to the
                // folder collection fc.
                FontCollection.SystemFonts.AppendFallbackFontFamilies(fallBackFonts);
            }

            // Only fills in a missing default. With fonts present, the list is sorted by
            // FullFontName so the pick is stable, then the first Calibri family face is taken,
            // else the first Arial face, else the first font overall; an empty collection gets
            // StandardFonts.Times. Example: fonts "Verdana", "Arial Bold" and "Arial" sort to
            // "Arial", "Arial Bold", "Verdana", there is no Calibri, so "Arial" becomes the
            // default.
            if (f.DefaultFont == null)
            {
                if (f.Any())
                {
                    var fonts = f.OrderBy(x => x.FullFontName);
                    var foundFonts = fonts.Where(x => x.FontFamilyName == "Calibri");
                    if (!foundFonts.Any())
                    {
                        foundFonts = fonts.Where(x => x.FontFamilyName == "Arial");
                    }
                    f.DefaultFont = foundFonts.Any() ? foundFonts.First() : fonts.First();
                }
                else
                {
                    f.DefaultFont = StandardFonts.Times;
                }
            }

            return f;
        }

        /// <summary>
        /// Returns null when the license manager reports IsUsable false, which means no watermark
        /// is drawn on PDF pages. Otherwise State 0 picks one message, a negative State picks one
        /// of two messages depending on IsTimedOut, and a positive State picks a third; each goes
        /// through avj.a before being returned.
        /// </summary>
        private static string GetPdfWatermarkText(SpreadsheetDocument a)
        {
            string text = null;
            LicenseManager licenseManager = a.GetLicenseManager();
            if (licenseManager.IsUsable)
            {
                _ = a.Culture.ch;
                if (licenseManager.State == 0)
                {
                    text = avj.a(LocalizedMessages.PdfWatermarkProductLicenseExpiredText);
                }
                else if (licenseManager.State < 0)
                {
                    if (licenseManager.IsTimedOut)
                    {
                        text = avj.a(LocalizedMessages.PdfWatermarkNoLicenseText);
                    }
                    else
                    {
                        text = avj.a(LocalizedMessages.PdfWatermarkEvaluationLicenseExpiredText);
                    }
                }
                else
                {
                    text = avj.a(LocalizedMessages.PivotBlankText);
                }
            }
            return text;
        }
        /// <summary>
        /// Same decision as GetPdfWatermarkText but with the image message set; DrawPageContent and
        /// DrawShape draw its result on images.
        /// </summary>
        private static string GetImageWatermarkText(SpreadsheetDocument a)
        {
            string text = null;
            LicenseManager licenseManager = a.GetLicenseManager();
            if (licenseManager.IsUsable)
            {
                _ = a.Culture.ch;
                if (licenseManager.State == 0)
                {
                    text = avj.a(LocalizedMessages.ImageWatermarkProductLicenseExpiredText);
                }
                else if (licenseManager.State < 0)
                {
                    if (licenseManager.IsTimedOut)
                    {
                        text = avj.a(LocalizedMessages.ImageWatermarkNoLicenseText);
                    }
                    else
                    {
                        text = avj.a(LocalizedMessages.ImageWatermarkEvaluationLicenseExpiredText);
                    }
                }
                else
                {
                    text = avj.a(LocalizedMessages.LicenseNoLicenseOpenSaveCountErrorText);
                }
            }
            return text;
        }

        /// <summary>
        /// Renders a cell range, or the sheet's first print area when range is null, into one image
        /// written to outputStream. Option overrides are written into the sheet's page settings and
        /// sheet view for the duration of the call; the gridline color and gridline flag are put
        /// back at the end.
        /// </summary>
        public void SaveRangeAsImage(Stream outputStream, WorksheetImpl sheet, ImageType imageType,
            IRange range = null, bool transparent = false, bool showPrintedPageWatermark = true,
            ImageSaveOptions options = null)
        {
            PrintManager pm = new PrintManager();

            IRange rangeToUse = null;

            // Auto-merged cells are excluded unless options say otherwise.
            bool includeAutoMergedCells = options != null ? options.IncludeAutoMergedCells : false;

            if (range != null)
            {
                // A range spanning all 1048576 rows or all 16384 columns is cut down to the used
                // range, so a whole-column or whole-row selection does not produce an image sized
                // for the entire grid. Only the full dimension is replaced; the other keeps its
                // requested count.
                if (range.RowCount == 1048576 || range.ColumnCount == 16384)
                {
                    // The used range covers all content kinds (UsedRangeType.All), so drawing
                    // objects and formatting count as well as values.
                    CellRange5 r = sheet.SheetDataAccess.GetUsedRange(UsedRangeType.All, null, ExportMode.Default, false);

                    int rowCount = range.RowCount;
                    int colCount = range.ColumnCount;

                    if (range.RowCount == 1048576)
                    {
                        // The new count is the distance from the range's first row to the used
                        // range's EndRow.
                        rowCount = r.EndRow - range.Row;
                    }
                    if (range.ColumnCount == 16384)
                    {
                        colCount = r.EndColumn - range.Column;
                    }
                    rangeToUse = sheet.Range[range.Row, range.Column, rowCount, colCount];
                }
                else
                {
                    rangeToUse = range;
                }
            }
            else
            {
                // With no explicit range, the first print area reported by PrintManager is drawn
                // and any later ones are ignored; with none at all the call logs and throws before
                // anything is drawn.
                IList<IRange> printAreas = pm.GetPrintAreas(sheet);

                if (printAreas.Count > 0)
                {
                    rangeToUse = printAreas[0];
                }
                else
                {
                    string ex1 = LocalizedMessages.ExceptionPDFNoContentToPrint;
                    logger.LogError(ex1);
                    throw new InvalidOperationException(ex1);
                }
            }

            // Copies the option onto the shared print context before any layout, because the
            // layout pass and header builders below read that context.
            PrintContext activeSheetObject = pm.b(rangeToUse.Worksheet);
            activeSheetObject.f = includeAutoMergedCells;
            // The measured size is in points. The height is divided by activeSheetObject.g.g here
            // and multiplied back in the bitmap height and in DrawPageContent's vertical scale, so
            // the page model keeps the undivided height.
            System.Drawing.SizeF printAreaSize = pm.GetSize(rangeToUse);
            printAreaSize.Height /= (float)activeSheetObject.g.g;

            // Settings for an odd page are used for the single image; option overrides below
            // change this object, not the sheet's page setup.
            PageSettings psView = pm.aa(rangeToUse.Worksheet, PageType.OddPage);

            bool showDrawingObjects = true;
            // Saved so the GridlineColor override from options can be undone at the end of the
            // method.
            Color gridlineColor = sheet.SheetView.GridlineColor;
            bool showGridlines = sheet.SheetDataAccess.SheetView.o;
            // Headings are only drawn by default when no explicit range was passed and the sheet
            // prints headings; options may still turn them on or off.
            bool showRowHeadings = range == null && sheet.PageSetup.PrintHeadings;
            bool showColumnHeadings = range == null && sheet.PageSetup.PrintHeadings;
            double scaleX = 1;
            // With percent scaling the sheet zoom becomes the scale, for example Zoom 75 gives
            // 0.75; otherwise 1. The vertical scale starts equal to the horizontal one until
            // options override either.
            if (sheet.PageSetup.IsPercentScale)
                scaleX = GetPDFScale(activeSheetObject);
            double scaleY = scaleX;

            Color backgroundColor = transparent
                ? Color.Transparent
                : Color.White;

            if (options != null)
            {
                if (options.ShowGridlines != null) psView.PrintGridlines = options.ShowGridlines.Value;
                if (options.BlackAndWhite != null) psView.BlackAndWhite = options.BlackAndWhite.Value;
                if (options.ShowDrawingObjects != null) showDrawingObjects = options.ShowDrawingObjects.Value;
                if (options.GridlineColor != null) sheet.SheetView.GridlineColor = options.GridlineColor.Value;
                if (options.ShowRowHeadings != null) showRowHeadings = options.ShowRowHeadings.Value;
                if (options.ShowColumnHeadings != null) showColumnHeadings = options.ShowColumnHeadings.Value;
                if (options.ScaleX != null) scaleX = options.ScaleX.Value;
                if (options.ScaleY != null) scaleY = options.ScaleY.Value;
                // A background color from options is ignored in black-and-white mode, so the
                // grayscale pass later starts from white or transparent.
                if (options.BackgroundColor != null && !psView.BlackAndWhite) backgroundColor = options.BackgroundColor.Value;
            }

            PrintPageModel printPage = new PrintPageModel(psView);
            CellLayoutPass chartPageView = new CellLayoutPass(includeAutoMergedCells);
            // Lays out exactly the chosen rows and columns using the possibly overridden page
            // settings and the drawing-objects flag.
            chartPageView.LayoutCells(activeSheetObject, rangeToUse.Row, rangeToUse.Column, rangeToUse.LastRow, rangeToUse.LastColumn, psView, false, showDrawingObjects, null, false);
            printPage.i.Add(chartPageView);

            // header area
            Workbook workbook = activeSheetObject.g.h;

            // The row header is wide enough for the largest row number shown, and never narrower
            // than three characters. Example: LastRow 9 displays 10, two digits, so three
            // characters are used; LastRow 12344 displays 12345, so five.
            const int EXTRA_CHARWIDTH = 3;
            int number = rangeToUse.LastRow + 1;
            int rowHeadWidthChar = Math.Max(number.ToString().Length, EXTRA_CHARWIDTH);
            // Width is the workbook's PDF model width per character times that count, plus a fixed
            // fraction of a value taken from the first sheet style's font info.
            double rowHeadersWidth = workbook.GetModelWidth(RenderTarget.Pdf) * rowHeadWidthChar + 0.36363636363636365 * workbook.GetSheetStyleInfo(0).ndc.r;

            RowBand rowHeader = new RowBand();
            ColumnBand columnsHeaderModel = new ColumnBand();
            if (showRowHeadings)
            {
                // Row indices are mapped through the print context before building header cells;
                // the end index is one less than the mapped position of the row after LastRow.
                int startRow = activeSheetObject.i.m.m(rangeToUse.Row);
                int endRow = activeSheetObject.i.m.m(rangeToUse.LastRow + 1) - 1;
                rowHeader.a(activeSheetObject, activeSheetObject.i.m.g(startRow, endRow), rowHeadersWidth);
                printPage.i.Add(rowHeader);
                // The header width is stored on the cell layout and added to the image width so
                // the cells are not drawn under the header column.
                chartPageView.j = rowHeader.l;
                printAreaSize.Width += (float)rowHeader.l;
            }
            if (showColumnHeadings)
            {
                // Column headers use the same mapping as rows; the header height is stored on the
                // cell layout and added to the image height.
                int startColumn = activeSheetObject.i.n.m(rangeToUse.Column);
                int endColumn = activeSheetObject.i.n.m(rangeToUse.LastColumn + 1) - 1;
                ColumnCell[] columnHeaders = activeSheetObject.i.n.g(startColumn, endColumn);
                columnsHeaderModel.a(activeSheetObject, columnHeaders, activeSheetObject.i.s, psView.Draft);
                printPage.i.Add(columnsHeaderModel);
                chartPageView.k = columnsHeaderModel.m;
                printAreaSize.Height += (float)columnsHeaderModel.m;
            }

            // With both header bands present, each is told the other's size and a corner cell
            // fills the top-left square where they meet.
            if (showRowHeadings && showColumnHeadings)
            {
                columnsHeaderModel.j = rowHeader.l;
                rowHeader.k = columnsHeaderModel.m;
                CornerBand cornerHeaderModel = new CornerBand();
                cornerHeaderModel.l = rowHeader.l;
                cornerHeaderModel.m = columnsHeaderModel.m;
                printPage.i.Add(cornerHeaderModel);
            }

            // Stores the final page size, including any header bands, on the page model;
            // DrawPageContent uses it for the gridline border rectangle.
            printPage.l = printAreaSize.Width;
            printPage.m = printAreaSize.Height;

            // Pixel size is points times 4/3 times the scale, rounded, plus one. Example: a
            // 300-point-wide area at scale 1 gives 400, so the bitmap is 401 pixels wide; the
            // height also multiplies activeSheetObject.g.g back in.
            GcBitmap bitmap = new GcBitmap(
                            (int)Math.Round(printAreaSize.Width * 4d / 3d * scaleX) + 1,
                            (int)Math.Round(printAreaSize.Height * 4d / 3d * scaleY * activeSheetObject.g.g) + 1);
            bitmap.ApplyLicenseKey(LicenseKey);

            // Raster formats are drawn on the bitmap; SVG is drawn on a vector canvas of the same
            // size in the else branch.
            if (imageType != ImageType.SVG)
            {
                using (GcBitmapGraphics g = bitmap.CreateGraphics(backgroundColor))
                {
                    DrawPageContent(g, printPage, workbook, showPrintedPageWatermark, scaleX, scaleY, activeSheetObject, psView.PrintGridlines && !psView.Draft);
                }

                // Grayscale is applied to the finished pixels, after the content has been drawn in
                // color.
                if (psView.BlackAndWhite)
                {
                    ConvertToGrayscale(bitmap);
                }

                switch (imageType)
                {
                    case ImageType.PNG:
                        bitmap.SaveAsPng(outputStream);
                        break;
                    case ImageType.JPG:
                    case ImageType.JPEG:
                        // Only JPEG output takes the Resolution option, written as equal
                        // horizontal and vertical DPI before saving at quality 95.
                        if (options != null && options.Resolution != null)
                        {
                            bitmap.SetDpi(options.Resolution.Value, options.Resolution.Value);
                        }
                        bitmap.SaveAsJpeg(outputStream, null, 95);
                        break;
                    case ImageType.GIF:
                        bitmap.SaveAsGif(outputStream);
                        break;
                    // Any other non-SVG type, for example ICO, falls back to PNG here.
                    default:
                        bitmap.SaveAsPng(outputStream);
                        break;
                }
            }
            else
            {
                GcSvgGraphics g = new GcSvgGraphics((int)Math.Round(printAreaSize.Width * 4d / 3d * scaleX) + 1,
                                                                (int)Math.Round(printAreaSize.Height * 4d / 3d * scaleY * activeSheetObject.g.g) + 1);
                g.ApplyLicenseKey(LicenseKey);

                // The SVG canvas starts empty, so a non-transparent background has to be painted
                // as a rectangle covering the whole canvas.
                if (backgroundColor != Color.Transparent)
                {
                    g.FillRectangle(new RectangleF(new PointF(0, 0),
                                                    new SizeF((int)Math.Round(printAreaSize.Width * 4d / 3d * scaleX) + 1,
                                                                (int)Math.Round(printAreaSize.Height * 4d / 3d * scaleY * activeSheetObject.g.g) + 1)), backgroundColor);
                }
                // Text is written as SVG text elements rather than converted to outlines, with
                // exact per-character positions.
                g.DrawTextAsPath = false;
                g.PreciseCharPositions = true;

                DrawPageContent(g, printPage, workbook, showPrintedPageWatermark, scaleX, scaleY, activeSheetObject, psView.PrintGridlines && !psView.Draft);
                GcSvgDocument svgDoc = g.ToSvgDocument();
                if (psView.BlackAndWhite)
                {
                    // SVG content cannot be recolored pixel by pixel, so black-and-white is
                    // applied as a filter on the document root instead.
                    ApplyGrayscaleFilter(svgDoc);
                }

                svgDoc.Save(outputStream);
            }

            // Restores the values captured before the option overrides, even when no override was
            // given.
            sheet.SheetView.GridlineColor = gridlineColor;
            sheet.SheetDataAccess.SheetView.o = showGridlines;
        }

        /// <summary>
        /// Draws the prepared page model onto any graphics target, scaled from points to pixels.
        /// The parameter named showRange controls whether the image watermark is drawn; the last
        /// flag adds a one-point border around the whole page in the sheet's gridline color.
        /// </summary>
        public void DrawPageContent(GcGraphics g, PrintPageModel a, Workbook b, bool showRange, double scaleX, double scaleY, PrintContext c, bool showGridLines)
        {
            ViewModelRenderer gd_;
            // SVG targets get the closed-path renderer; bitmap targets get PdfShapeRenderer. Both
            // use the shared font collection.
            if (g is GcSvgGraphics)
            {
                gd_ = new PdfClosedPathShapeRenderer(g, GetFontCollection(), null, b.ModelCulture.cn);
            }
            else
            {
                gd_ = new PdfShapeRenderer(g, GetFontCollection(), null, b.ModelCulture.cn);
            }

            RichTextNode pageContent = a.a();

            if (showGridLines)
            {
                ColorValue gridlineColor = ColorValue.b(c.h.SheetView.GridlineColor.ToArgb());
                var outBorderView = new RectangleShape2(new RectD(0, 0, a.l, a.m), gridlineColor, 1);
                // Content and border are wrapped in one clipped group so they are drawn as a
                // single item.
                pageContent = new ClippedGroupShape() { f = { pageContent, outBorderView } };
            }

            string printingMessage = showRange ? GetImageWatermarkText(b.Model as SpreadsheetDocument) : null;

            if (pageContent != null)
            {
                // Transforms compose onto whatever transform the graphics already has: first the
                // user scale with the vertical factor activeSheetObject.g.g, then 4/3 to turn
                // points into pixels. The transform is not reset afterwards, so the watermark
                // below is drawn under it as well.
                g.Transform *= Matrix3x2.CreateScale((float)scaleX, (float)(scaleY * c.g.g));

                g.Transform *= Matrix3x2.CreateScale(4.0f / 3.0f, 4.0f / 3.0f);
                pageContent.ApplyPending();
                // Sets LastFontSize to -1 before the first item is drawn.
                gd_.LastFontSize = -1;
                gd_.DrawItem(pageContent);

                if (!string.IsNullOrEmpty(printingMessage))
                {
                    TextFormat textFormat = new TextFormat();
                    textFormat.RecalcFontSizeForFallbackFonts = false;
                    textFormat.SkipNormalization = true;
                    textFormat.Font = GrapeCity.Documents.Pdf.StandardFonts.Times;
                    textFormat.FontSize = 11;
                    textFormat.ForeColor = Color.Red;
                    TextLayout textLayout = g.CreateTextLayout();
                    // The text layout only takes a concrete FontCollection; when the shared
                    // collection is another IFontCollection the layout keeps its own default.
                    if (GetFontCollection() is FontCollection)
                    {
                        textLayout.FontCollection = GetFontCollection() as FontCollection;
                    }
                    // The watermark is centered both ways from the origin, in red 11-point Times,
                    // with fallback font size recalculation and normalization switched off.
                    textLayout.Append(printingMessage, textFormat);
                    textLayout.TextAlignment = TextAlignment.Center;
                    textLayout.ParagraphAlignment = ParagraphAlignment.Center;
                    textLayout.JustifiedTextExtension = 0;

                    textLayout.PerformLayout(true);

                    g.DrawTextLayout(textLayout, new PointF(0, 0));
                }
            }
        }

        /// <summary>
        /// Turns the sheet's percent zoom into a factor; Zoom 100 gives 1.0, Zoom 150 gives 1.5.
        /// </summary>
        private double GetPDFScale(PrintContext sheet)
        {
            double scale = 1;
            scale = sheet.h.PageSetup.Zoom / 100.0d;

            return scale;
        }

        /// <summary>
        /// PNG export for internal use; passes skipWatermark true so no license text is drawn and
        /// no options apply.
        /// </summary>
        public void SaveShapeAsPng(Stream objectStream, Shape2 shape)
        {
            SaveShape(objectStream, shape, ImageType.PNG, true, null);
        }

        /// <summary>
        /// Public image export; the watermark is not skipped, and options supply scale, background
        /// and black-and-white settings.
        /// </summary>
        public void SaveShapeAsImage(Stream objectStream, Shape2 shape, ImageType imageType, ImageSaveOptions options)
        {
            SaveShape(objectStream, shape, imageType, false, options);
        }

        /// <summary>
        /// For a group, recurses into every item using that item's own DrawnBox and PlacementBox
        /// and constructs nothing for the group itself. For a single shape it constructs a
        /// ShapeContext from the given boxes and discards it, so its constructor runs once per leaf
        /// shape before drawing begins.
        /// </summary>
        private void SetShapeOffset(Shape2 shape, RectD baseOffset, RectD refOffset)
        {
            if (shape is Drawing.ShapeGroup groupShape)
            {
                var shapes = groupShape.GroupItems;
                for (int index = 0; index < shapes.Count; index++)
                {
                    SetShapeOffset(shapes[index], shapes[index].DrawnBox, shapes[index].PlacementBox);
                }
                return;
            }

            new ShapeContext(shape, baseOffset, refOffset);
            refOffset = shape.PlacementBox;
        }

        /// <summary>
        /// Renders one shape into an image stream. The canvas is sized from PlacementBox widened by
        /// the line weight on both sides, and drawing uses copies of the boxes moved to the origin.
        /// A canvas that would be zero or negative in either dimension writes nothing to the
        /// stream.
        /// </summary>
        public void SaveShape(Stream imageStream, Shape2 shape, ImageType imageType,
            bool skipWatermark, ImageSaveOptions options)
        {
            var shapeOffset = shape.DrawnBox;
            var groupShapeOffset = shape.PlacementBox;

            SetShapeOffset(shape, shapeOffset, groupShapeOffset);

            // Drawing boxes keep the shape's width and height but start at (0, 0), so the shape is
            // drawn at the image origin wherever it sits on the sheet.
            RectD baseOffset = new RectD(
                0, 0,
                shapeOffset.Width, shapeOffset.Height);
            RectD refOffset = new RectD(
                0, 0,
                groupShapeOffset.Width, groupShapeOffset.Height);

            // A missing line or a non-positive weight adds no padding.
            double shapeWidth = shape.Line != null && shape.Line.Weight > 0
                    ? shape.Line.Weight
                    : 0;
            double scaleX = 1;
            double scaleY = 1;
            Color backgroundColor = Color.Transparent;
            if (options != null)
            {
                if (options.ScaleX != null) scaleX = options.ScaleX.Value;
                if (options.ScaleY != null) scaleY = options.ScaleY.Value;
                if (options.BackgroundColor != null) backgroundColor = options.BackgroundColor.Value;
            }

            if (imageType != ImageType.SVG)
            {
                // Example: PlacementBox width 90 points with a 1.5-point line gives 90 + 3 = 93
                // points, times 4/3 = 124, so the bitmap is 124 pixels wide at scale 1;
                // Math.Ceiling rounds any fraction up.
                int width = (int)Math.Ceiling((groupShapeOffset.Width + shapeWidth * 2) * 4 / 3.0 * scaleX);
                int height = (int)Math.Ceiling((groupShapeOffset.Height + shapeWidth * 2) * 4 / 3.0 * scaleY);
                if (width <= 0 || height <= 0)
                    return;

                using (GcBitmap inputImage = new GcBitmap(width, height))
                {
                    inputImage.ApplyLicenseKey(LicenseKey);
                    using (GcBitmapGraphics graphic = inputImage.CreateGraphics(backgroundColor))
                    {
                        DrawShape(graphic, shapeOffset, groupShapeOffset, baseOffset, refOffset,
                                shape, imageType, skipWatermark,
                                scaleX, scaleY);
                    }
                    // Unlike SaveRangeAsImage, black-and-white here comes only from options, and
                    // only when it is set to true.
                    if (options != null)
                    {
                        if (options.BlackAndWhite != null)
                        {
                            if (options.BlackAndWhite.Value)
                            {
                                ConvertToGrayscale(inputImage);
                            }
                        }
                    }

                    switch (imageType)
                    {
                        case ImageType.PNG:
                            inputImage.SaveAsPng(imageStream);
                            break;
                        case ImageType.JPG:
                        case ImageType.JPEG:
                            // JPEG is saved at quality 95, with the Resolution option written as
                            // DPI when present; unknown types fall back to PNG.
                            if (options != null && options.Resolution != null)
                            {
                                inputImage.SetDpi(options.Resolution.Value, options.Resolution.Value);
                            }
                            inputImage.SaveAsJpeg(imageStream, null, 95);
                            break;
                        case ImageType.GIF:
                            inputImage.SaveAsGif(imageStream);
                            break;
                        default:
                            inputImage.SaveAsPng(imageStream);
                            break;
                    }
                }
                return;
            }

            // The SVG canvas uses the same padded size as the bitmap, but as unrounded-down
            // doubles rather than integers.
            double svgWidth = Math.Ceiling((groupShapeOffset.Width + shapeWidth * 2) * 4d / 3d * scaleX);
            double svgHeight = Math.Ceiling((groupShapeOffset.Height + shapeWidth * 2) * 4d / 3d * scaleY);
            if (svgWidth <= 0 || svgHeight <= 0)
                return;

            using (GcSvgGraphics graphic = new GcSvgGraphics((float)svgWidth, (float)svgHeight))
            {
                graphic.ApplyLicenseKey(LicenseKey);
                // The background rectangle is sized with Math.Round plus one, so it covers the
                // whole canvas even after rounding.
                if (backgroundColor != Color.Transparent)
                {
                    graphic.FillRectangle(new RectangleF(new PointF(0, 0), new SizeF((int)Math.Round((groupShapeOffset.Width + shapeWidth * 2) * 4d / 3d * scaleX) + 1,
                                                       (int)Math.Round((groupShapeOffset.Height + shapeWidth * 2) * 4d / 3d * scaleY) + 1)), backgroundColor);
                }

                graphic.DrawTextAsPath = false;

                DrawShape(graphic, shapeOffset, groupShapeOffset, baseOffset, refOffset,
                        shape, imageType, skipWatermark,
                        scaleX, scaleY);

                GcSvgDocument svgDoc = graphic.ToSvgDocument();
                if (options != null)
                {
                    if (options.BlackAndWhite != null)
                    {
                        if (options.BlackAndWhite.Value)
                        {
                            ApplyGrayscaleFilter(svgDoc);
                        }
                    }
                }
                svgDoc.Save(imageStream);
            }
        }

        /// <summary>
        /// Grays an SVG by pointing the root element's filter attribute at an element with id
        /// grayscale and appending that filter as a child of the root. Does nothing for a null
        /// document or missing root; creates the attribute list if the root has none.
        /// </summary>
        public void ApplyGrayscaleFilter(GcSvgDocument src)
        {
            if (src == null || src.RootSvg == null)
                return;
            if (src.RootSvg.CustomAttributes == null)
                src.RootSvg.CustomAttributes = new List<SvgCustomAttribute>();

            src.RootSvg.CustomAttributes.Add(new SvgCustomAttribute("filter", "url(#grayscale)", null));

            var filter = new SvgCustomElement("filter", "http://www.w3.org/2000/svg");
            filter.CustomAttributes = new List<SvgCustomAttribute>() { new SvgCustomAttribute("id", "grayscale", null) };

            var colorMatrix = new SvgCustomElement("feColorMatrix", "http://www.w3.org/2000/svg");
            // The matrix gives each of R, G and B one third of the sum of the three channels and
            // keeps alpha unchanged. Example: pure red (1, 0, 0) becomes (0.333, 0.333, 0.333).
            colorMatrix.CustomAttributes = new List<SvgCustomAttribute>()
            {
                new SvgCustomAttribute("type", "matrix", null),
                new SvgCustomAttribute("values", "0.3333 0.3333 0.3333 0 0 0.3333 0.3333 0.3333 0 0 0.3333 0.3333 0.3333 0 0 0 0 0 1 0", null)
            };

            filter.Children.Add(colorMatrix);

            src.RootSvg.Children.Add(filter);
        }

        /// <summary>
        /// Grays a bitmap in place, pixel by pixel, using weights 0.299 for bits 16 to 23, 0.587
        /// for bits 8 to 15 and 0.114 for the low byte, and keeps the top byte as alpha. Example:
        /// 0xFFFF0000 gives 255 × 0.299 = 76.245, truncated to 76 = 0x4C, so the pixel becomes
        /// 0xFF4C4C4C. A null bitmap is ignored.
        /// </summary>
        public void ConvertToGrayscale(GcBitmap src)
        {
            if (src != null)
            {
                for (int i = 0; i < src.Width; i++)
                {
                    for (int j = 0; j < src.Height; j++)
                    {
                        uint color = src[i, j];
                        uint blueColor = (uint)((((color) & 0xFF) * 0.114) +
                                                (((color >> 8) & 0xFF) * 0.587) +
                                                (((color >> 16) & 0xFF) * 0.299)) & 0xFF;
                        // The gray value is copied into all three color bytes and the original
                        // alpha byte is added back unchanged.
                        src[i, j] = blueColor + (blueColor << 8) + (blueColor << 16) + (color & 0xFF000000);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one shape onto the target with the caller's transform saved and restored. The type
        /// checks run in order and the first match wins; a shape that matches none of them draws
        /// nothing, but the watermark is still added unless skipped.
        /// </summary>
        public void DrawShape(GcGraphics g, RectD shapeOffset, RectD groupShapeOffset, RectD baseOffset, RectD refOffset,
            Shape2 shape, ImageType imageType, bool skipWatermark,
            double scaleX, double scaleY)
        {
            // Saved so the offset and scale added below can be undone before the watermark, which
            // is therefore laid out in unscaled canvas units.
            Matrix3x2 lastTransform = g.Transform;

            ViewModelRenderer svgCanvas;
            if (imageType == ImageType.SVG)
            {
                svgCanvas = new PdfClosedPathShapeRenderer(g, GetFontCollection(), null, false);
            }
            else
            {
                svgCanvas = new PdfShapeRenderer(g, GetFontCollection(), null, false);
            }

            // When PlacementBox starts above or left of DrawnBox, content is shifted by the
            // difference. Example: DrawnBox Left 10 and PlacementBox Left 4 give xOffset 6; both
            // offsets are computed whenever either side is smaller.
            if (groupShapeOffset.Top < shapeOffset.Top || groupShapeOffset.Left < shapeOffset.Left)
            {
                double xOffset = shapeOffset.Left - groupShapeOffset.Left;
                double yOffset = shapeOffset.Top - groupShapeOffset.Top;

                g.Transform *= Matrix3x2.CreateTranslation((float)xOffset, (float)yOffset);
            }

            // The user scale is applied first and the 4/3 point-to-pixel factor second, matching
            // DrawPageContent.
            g.Transform *= Matrix3x2.CreateScale((float)scaleX, (float)scaleY);
            g.Transform *= Matrix3x2.CreateScale(4.0f / 3.0f, 4.0f / 3.0f);

            if (shape is PictureShape)
            {
                // GIF output is flagged so DrawPicture draws the picture with transparency 0.
                DrawPicture(shape, svgCanvas, baseOffset, imageType == ImageType.GIF);
            }
            else if (shape is AutoShapeElement || shape is ConnectorShape)
            {
                DrawSimpleShape(shape, baseOffset, refOffset, svgCanvas);
            }
            else if (shape is Drawing.ChartShape)
            {
                // Charts that ChartConverter.HasViewModelPlot rejects draw nothing, though the watermark is
                // still added.
                if (ChartConverter.HasViewModelPlot(((Drawing.ChartShape)shape).Core.ChartType))
                {
                    DrawChart(shape, baseOffset, svgCanvas);
                }
            }
            else if (shape is Drawing.ShapeGroup)
            {
                // A group is drawn by walking its items; the outer canvas transform covers them
                // all.
                DrawGroupShape(shape as Drawing.ShapeGroup, svgCanvas, imageType == ImageType.GIF);
            }
            else if (shape is SlicerShape)
            {
                DrawSlicer(shape, baseOffset, svgCanvas);
            }
            else if (shape is TableSlicerShape)
            {
                DrawTableSlicer(shape, baseOffset, svgCanvas);
            }
            else if (shape is SignatureShape)
            {
                DrawSignatureLine(shape, baseOffset, svgCanvas);
            }
            else if (shape is DrawingShape)
            {
                DrawControl(shape, baseOffset, svgCanvas);
            }

            g.Transform = lastTransform;
            // The watermark text comes from the shape's workbook unless the caller asked to skip
            // it.
            string printingMessage = skipWatermark ? null : GetImageWatermarkText(shape.Worksheet.Workbook as SpreadsheetDocument);

            if (!string.IsNullOrEmpty(printingMessage))
            {
                TextFormat textFormat = new TextFormat();
                textFormat.RecalcFontSizeForFallbackFonts = false;
                textFormat.Font = GrapeCity.Documents.Pdf.StandardFonts.Times;
                textFormat.FontSize = 11;
                textFormat.ForeColor = Color.Red;
                TextLayout textLayout = g.CreateTextLayout();
                if (GetFontCollection() is FontCollection)
                {
                    textLayout.FontCollection = GetFontCollection() as FontCollection;
                }
                textLayout.Append(printingMessage, textFormat);
                textLayout.TextAlignment = TextAlignment.Center;
                textLayout.ParagraphAlignment = ParagraphAlignment.Center;
                textLayout.JustifiedTextExtension = 0;

                textLayout.PerformLayout(true);

                g.DrawTextLayout(textLayout, new PointF(0, 0));
            }
        }

        /// <summary>
        /// Looks up the form control whose key is the shape's name in the worksheet's Controls,
        /// builds its view with font metrics from the first sheet style, and draws it into the
        /// given box.
        /// </summary>
        private static void DrawControl(Shape2 shape, RectD shapeOffset, ViewModelRenderer t)
        {
            WorksheetImpl worksheet = (WorksheetImpl)shape.Worksheet.bp;
            FontInfo2 metricProvider = worksheet.ParentWorkbook.GetSheetStyleInfo(0).ndc;
            RichTextNode controlView = ControlRenderFactory.Create(worksheet.Controls[shape.Name], t, shapeOffset, metricProvider, null).Build();
            controlView.ApplyPending();
            t.DrawItem(controlView);
        }

        /// <summary>
        /// Searches every workbook signature for one whose line shape has the same ShapeId as this
        /// shape and draws only the first match. Signatures without a line shape are skipped, and
        /// with no match nothing is drawn.
        /// </summary>
        private void DrawSignatureLine(Shape2 a, RectD b, ViewModelRenderer c)
        {
            foreach (ISignature item in (((SpreadsheetDocument)a.Worksheet.Workbook).Workbook as Workbook).Signatures)
            {
                var signatureLine = item.SignatureLineShape;
                if (signatureLine != null && ((ShapeFormat)signatureLine).a.ShapeId == ((SignatureShape)a).ShapeId)
                {
                    var signatureLineView = new SignatureRender(item, b, c, null, ((WorksheetImpl)a.Worksheet.bp).ParentWorkbook.GetSheetStyleInfo(0).ndc);

                    var view = signatureLineView.Build();
                    view.ApplyPending();
                    c.DrawItem(view);
                    return;
                }
            }
        }

        /// <summary>
        /// Renders a prepared view into a transparent PNG whose size is the cell view's width and
        /// height times 4/3, truncated; for example 150 by 30 becomes 200 by 40 pixels. The 4/3
        /// transform makes the content fill that canvas.
        /// </summary>
        internal void SaveLayoutAsPng(Stream fileName, CellView a, RichTextNode content)
        {
            GcBitmap gcBmp = new GcBitmap((int)(((ViewModelItem)a).Width * 4.0 / 3.0), (int)(((ViewModelItem)a).Height * 4.0 / 3.0));
            gcBmp.ApplyLicenseKey(LicenseKey);
            using (GcBitmapGraphics g = gcBmp.CreateGraphics(Color.Transparent))
            {
                ViewModelRenderer t = new PdfShapeRenderer(g, GetFontCollection(), null, false);
                ((GcGraphics)g).Transform *= Matrix3x2.CreateScale(4.0f / 3.0f, 4.0f / 3.0f);
                t.DrawItem(content);
            }
            gcBmp.SaveAsPng(fileName);
        }

        /// <summary>
        /// The width and height are in pixels and are converted to points for the SVG canvas; no
        /// extra 4/3 transform is applied, unlike SaveLayoutAsPng.
        /// </summary>
        internal void SaveLayoutAsSvg(Stream fileName, double w, double h, RichTextNode a)
        {
            var g = new GcSvgGraphics((float)FontMetrics.PixelsToPoints(w), (float)FontMetrics.PixelsToPoints(h));
            g.ApplyLicenseKey(LicenseKey);
            ViewModelRenderer t = new PdfClosedPathShapeRenderer(g, GetFontCollection(), null, false);
            a.ApplyPending();
            t.LastFontSize = -1;
            t.DrawItem(a);

            var doc = g.ToSvgDocument();
            doc.Save(fileName);
        }

        /// <summary>
        /// Builds the barcode view at the pixel size w and h times 4/3 and draws it without any
        /// scale transform. SVG rounds the canvas up with Math.Ceiling while bitmaps truncate; JPEG
        /// is saved at quality 100, ICO is supported, and a format matching none of the branches
        /// writes nothing to the stream.
        /// </summary>
        internal void SaveSizedImage(Stream fileName, ImageType format, BarcodeBase a, WorksheetImpl sheet, double w, double h)
        {
            RichTextNode cBmp = BarcodeViewBuilder.Build(a, sheet, w * 4.0 / 3.0, h * 4.0 / 3.0);
            if (format == ImageType.SVG)
            {
                using (var g = new GcSvgGraphics((float)Math.Ceiling(w * 4.0 / 3.0), (float)Math.Ceiling(h * 4.0 / 3.0)))
                {
                    g.ApplyLicenseKey(LicenseKey);
                    ViewModelRenderer t = new PdfClosedPathShapeRenderer(g, GetFontCollection(), null, sheet.ParentWorkbook.ModelCulture.cn);
                    t.DrawItem(cBmp);
                    var doc = g.ToSvgDocument();
                    doc.Save(fileName);
                }
            }
            else
            {
                GcBitmap gcBmp = new GcBitmap((int)(w * 4.0 / 3.0), (int)(h * 4.0 / 3.0));
                gcBmp.ApplyLicenseKey(LicenseKey);
                using (GcBitmapGraphics g = gcBmp.CreateGraphics(Color.Transparent))
                {
                    ViewModelRenderer t = new PdfShapeRenderer(g, GetFontCollection(), null, sheet.ParentWorkbook.ModelCulture.cn);
                    t.DrawItem(cBmp);
                }
                if (format == ImageType.PNG)
                {
                    gcBmp.SaveAsPng(fileName);
                }
                else if (format == ImageType.JPG || format == ImageType.JPEG)
                {
                    gcBmp.SaveAsJpeg(fileName, null, 100);
                }
                else if (format == ImageType.GIF)
                {
                    gcBmp.SaveAsGif(fileName);
                }
                else if (format == ImageType.ICO)
                {
                    gcBmp.SaveAsIco(fileName);
                }
            }
        }

        /// <summary>
        /// Both rectangles shift by the line weight so the stroke starts inside the image. PlacementBox is
        /// put back afterwards, so drawing leaves the shape's group offset as it found it.
        /// </summary>
        private void DrawSimpleShape(Shape2 shape, RectD shapeOffset, RectD groupOffset, ViewModelRenderer gd_)
        {
            RectD lastGroupOffset = shape.PlacementBox;
            double weight = (shape.Line.Weight > 0.0) ? shape.Line.Weight : 0.0;
            shapeOffset.Move(weight, weight);
            groupOffset.Move(weight, weight);
            // The builder gets the shifted drawing box, a reference box of the group size placed
            // at the origin, and default page settings rather than the sheet's.
            ShapeDrawingBuilder builder = new ShapeDrawingBuilder(new ShapeContext(shape, shapeOffset, groupOffset), shapeOffset, new RectD(0, 0, groupOffset.Width, groupOffset.Height), new PageSettings());
            RichTextNode view = builder.a();
            gd_.DrawItem(view);
            shape.PlacementBox = lastGroupOffset;
        }

        /// <summary>
        /// Draws the chart into the box moved by its line weight. A box with zero or negative width
        /// or height draws nothing, although the option builder is still created.
        /// </summary>
        private void DrawChart(Shape2 shape, RectD shapeOffset, ViewModelRenderer t)
        {
            double weight = (shape.Line.Weight > 0.0) ? shape.Line.Weight : 0.0;
            shapeOffset.Move(weight, weight);
            // The option builder is given the box height, measured after the weight shift.
            ChartOptionBuilder optionBuilder = new ChartOptionBuilder(shape as Drawing.ChartShape, shape.Worksheet as IDrawingAnchor, shapeOffset.Height);
            if (shapeOffset.Width > 0.0d && shapeOffset.Height > 0.0d)
            {
                ViewModel.ChartShape chartView = new ViewModel.ChartShape(shapeOffset, shape.Worksheet.bp as WorksheetImpl, optionBuilder.TextStyles, optionBuilder.ExtraOptions, optionBuilder.RuleActions);
                chartView.fz = ((Drawing.ChartShape)shape).Core;
                chartView.fy = optionBuilder.Options;
                t.DrawItem(chartView);
                // The border comes from the chart's plot area line and is drawn only when that
                // line has a color whose type is not None, using its weight, cap, join and dash.
                ILineFormat line = ((Drawing.ChartShape)shape).Core.PlotArea.Format.Line;
                if (line.Color != null && line.Color.ColorType != SolidColorType.None)
                {
                    RectangleShape2 shapeBorderView = new RectangleShape2(shapeOffset, (ColorValue)line.Color.RGB, line.Weight);
                    shapeBorderView.et = line.CapStyle;
                    shapeBorderView.eu = line.JoinStyle;
                    shapeBorderView.ev = line.DashStyle;
                    t.DrawItem(shapeBorderView);
                }
            }
        }

        /// <summary>
        /// Draws a picture fill clipped to an optional rounded outline, then a border depending on
        /// the line's fill type. EMF and WMF pictures return before anything is drawn. The last
        /// parameter is the GIF flag from DrawShape, and it forces transparency to 0.
        /// </summary>
        void DrawPicture(Shape2 a, ViewModelRenderer c, RectD b, bool d)
        {
            PictureShape pictureShape = (PictureShape)a;
            // The picture rectangle starts at the base box origin plus the picture's own offsets,
            // and its width and height come from GetScaleX and GetScaleY; it then moves by the
            // line weight.
            double baseX = b.X + ((PictureData)pictureShape.PictureFormat).GetOffsetX();
            double baseY = b.Y + ((PictureData)pictureShape.PictureFormat).GetOffsetY();
            double baseWidth = ((PictureData)pictureShape.PictureFormat).GetScaleX();
            double baseHeight = ((PictureData)pictureShape.PictureFormat).GetScaleY();
            RectD shapeOffset = new RectD(baseX, baseY, baseWidth, baseHeight);
            double num = (pictureShape.Line.Weight > 0.0) ? pictureShape.Line.Weight : 0.0;
            shapeOffset.Move(num, num);

            List<Tuple<double, int, Vector2>> tupleList = new List<Tuple<double, int, Vector2>>();
            // Collects rotation and flip entries for the picture and each parent group; the same
            // list is applied to the fill and to the border.
            ReadGrayLine(tupleList, pictureShape, pictureShape.DrawnBox);

            // The outline box keeps the base origin but grows by one line weight in width and
            // height.
            RectD boundOffset = new RectD(b.X, b.Y, b.Width + num, b.Height + num);

            PictureData pictureData = pictureShape.PictureFormat as PictureData;
            if (pictureData.Type == ImageType.EMF ||
                pictureData.Type == ImageType.WMF)
            {
                return;
            }
            List<FreeformPath> itModels = new List<FreeformPath>();
            // With a non-zero corner radius, the radius is converted with
            // FontMetrics.PointsToPixels and used to build a rounded-rectangle outline; otherwise
            // the outline list stays empty and no clip is applied.
            if (pictureData.CornerRadius != 0)
            {
                double rotateAngle = FontMetrics.PointsToPixels(pictureData.CornerRadius, -1);
                itModels = PictureOutlines.RoundedRectangle(boundOffset, rotateAngle);
            }

            PictureFillData cko = new PictureFillData(shapeOffset);
            cko.ew = shapeOffset;

            cko.ex = shapeOffset;

            // Grayscale and black-and-white picture color types both set the same flag on the
            // fill.
            cko.ey = pictureData.ColorType == PictureColorType.Grayscale || pictureData.ColorType == PictureColorType.BlackAndWhite;
            cko.ez = pictureData.PictureData;

            cko.ShapeName = pictureShape.Rotation;
            cko.aj = pictureShape.Fill;
            cko.fb = (d) ? 0 : pictureData.Transparency;

            cko.Transforms = tupleList;

            cko.fj = pictureData.Layout;
            cko.fk = pictureData.Type;

            List<FreeformPath> transPicture = new List<FreeformPath>();
            foreach (var itemModel in itModels)
            {
                transPicture.Add(itemModel.a());
            }

            cko.ClipPaths = transPicture;

            // The fill is inset by half the line weight on each side so it lies inside the stroke,
            // which is centered on the outline.
            cko.ApplyInset(num / 2.0, num / 2.0);
            c.DrawItem(cko);

            switch (pictureShape.Line.Type)
            {
                case FillType.Solid:
                    {
                        // A solid line with no color, or any SVG picture, gets no border at all.
                        if (pictureShape.Line.Color.ColorType == SolidColorType.None
                            || pictureData.PictureType == ImageType.SVG)
                        {
                            return;
                        }
                        // Rounded pictures get their border as a group shape built from the same
                        // outline paths as the clip; square ones get a plain rectangle. In both
                        // cases it moves by half the weight to line up with the inset fill.
                        if (pictureData.CornerRadius != 0)
                        {
                            ViewModel.GroupShape shapeBorderView = new ViewModel.GroupShape();
                            shapeBorderView.Box = new RectD(0, 0, boundOffset.Width, boundOffset.Height);
                            shapeBorderView.gj = pictureShape.Line;
                            shapeBorderView.gk = pictureShape.Line.Weight;
                            shapeBorderView.ShapeName = pictureShape.Rotation;
                            List<FreeformPath> transBorder = new List<FreeformPath>();
                            foreach (var itemModel in itModels)
                            {
                                transBorder.Add(itemModel.a());
                            }
                            shapeBorderView.gi = transBorder;

                            shapeBorderView.Move(num / 2.0, num / 2.0);
                            shapeBorderView.gn = true;
                            foreach (var grayLine in tupleList)
                            {
                                shapeBorderView.Transforms.Add(new Tuple<double, int, Vector2>(grayLine.Item1, grayLine.Item2, grayLine.Item3));
                            }
                            c.DrawItem(shapeBorderView);
                        }
                        else
                        {
                            RectangleShape2 shapeBorderView = new RectangleShape2(boundOffset, (ColorValue)pictureShape.Line.Color.RGB, pictureShape.Line.Weight);
                            shapeBorderView.et = pictureShape.Line.CapStyle;
                            shapeBorderView.eu = pictureShape.Line.JoinStyle;
                            shapeBorderView.ev = pictureShape.Line.DashStyle;
                            shapeBorderView.ShapeName = pictureShape.Rotation;
                            foreach (var grayLine in tupleList)
                            {
                                shapeBorderView.Transforms.Add(new Tuple<double, int, Vector2>(grayLine.Item1, grayLine.Item2, grayLine.Item3));
                            }
                            shapeBorderView.Move(num / 2.0, num / 2.0);
                            c.DrawItem(shapeBorderView);
                        }
                        break;
                    }

                case FillType.Gradient:
                    {
                        if (pictureData.CornerRadius != 0)
                        {
                            ViewModel.GroupShape shapeBorderView = new ViewModel.GroupShape();
                            shapeBorderView.Box = new RectD(0, 0, boundOffset.Width, boundOffset.Height);
                            shapeBorderView.gj = pictureShape.Line;
                            shapeBorderView.gk = pictureShape.Line.Weight;
                            shapeBorderView.ShapeName = pictureShape.Rotation;
                            List<FreeformPath> transBorder = new List<FreeformPath>();
                            foreach (var itemModel in itModels)
                            {
                                transBorder.Add(itemModel.a());
                            }
                            shapeBorderView.gi = transBorder;

                            shapeBorderView.Move(num / 2.0, num / 2.0);
                            shapeBorderView.gn = true;
                            foreach (var grayLine in tupleList)
                            {
                                shapeBorderView.Transforms.Add(new Tuple<double, int, Vector2>(grayLine.Item1, grayLine.Item2, grayLine.Item3));
                            }
                            c.DrawItem(shapeBorderView);
                        }
                        else
                        {
                            // The gradient rectangle border uses only the first gradient stop's
                            // color.
                            RectangleShape2 shapeBorderView = new RectangleShape2(boundOffset, (ColorValue)pictureShape.Line.GradientStops[0].Color.RGB, pictureShape.Line.Weight);
                            shapeBorderView.et = pictureShape.Line.CapStyle;
                            shapeBorderView.eu = pictureShape.Line.JoinStyle;
                            shapeBorderView.ev = pictureShape.Line.DashStyle;
                            shapeBorderView.ShapeName = pictureShape.Rotation;
                            foreach (var grayLine in tupleList)
                            {
                                shapeBorderView.Transforms.Add(new Tuple<double, int, Vector2>(grayLine.Item1, grayLine.Item2, grayLine.Item3));
                            }
                            shapeBorderView.Move(num / 2.0, num / 2.0);
                            c.DrawItem(shapeBorderView);
                        }
                        break;
                    }
                // Line fill types other than solid and gradient draw no border.
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds an entry for the shape, then walks up through ParentGroup using each ancestor's own bounds.
        /// The flip code is 1 for IsFlippedVertical alone, 2 for IsFlippedHorizontal alone, and 3 for both. An entry is added
        /// only when the fill's ag.iu_ is set.
        /// </summary>
        private void ReadGrayLine(List<Tuple<double, int, Vector2>> lines, Shape2 shape, RectD offset)
        {
            if (shape.Rotation != 0 || shape.IsFlippedHorizontal || shape.IsFlippedVertical)
            {
                RectD bound = offset;
                // The pivot is the center of the given box. Example: Left 10 and Width 100 give cx
                // 60.
                double cx = bound.Left + bound.Width * 0.5;
                double cy = bound.Top + bound.Height * 0.5;

                var rotate = shape.Rotation;
                int flip = 0;
                if (shape.IsFlippedVertical && shape.IsFlippedHorizontal)
                {
                    flip = 3;
                }
                else if (shape.IsFlippedVertical)
                {
                    flip = 1;
                }
                else if (shape.IsFlippedHorizontal)
                {
                    flip = 2;
                }
                var center = new Vector2((float)cx, (float)cy);

                if (((ShapeFill)shape.Fill).ag.iu_)
                {
                    lines.Add(new Tuple<double, int, Vector2>(rotate, flip, center));
                }
            }
            // Recurses outward, so entries are ordered from the shape itself to its outermost
            // group.
            if (shape.ParentGroup != null)
                ReadGrayLine(lines, shape.ParentGroup, shape.ParentGroup.DrawnBox);
        }

        /// <summary>
        /// Draws each item of a group in its place relative to the outermost group. Only pictures,
        /// auto shapes, connectors, charts, nested groups, slicers and table slicers are drawn;
        /// other item kinds are skipped, and charts here are drawn without the plot check DrawShape
        /// makes.
        /// </summary>
        private void DrawGroupShape(Drawing.ShapeGroup groupShape, ViewModelRenderer gd_, bool isGif)
        {
            Shape2 shape = groupShape;
            // Walks up to the top-level group, whose boxes define the origin for every nested
            // item.
            while (shape.ParentGroup != null)
            {
                shape = shape.ParentGroup;
            }

            foreach (Shape2 item in (IEnumerable<Shape2>)groupShape.GroupItems)
            {
                RectD shapeOffset = item.DrawnBox;
                RectD shapeOffset2 = item.PlacementBox;
                // Item boxes are made relative to the top-level group and then moved back by the
                // item's line weight. Example: group DrawnBox Left 100, item Left 130 and weight 2
                // give an item Left of 28.
                shapeOffset.Move(-shape.DrawnBox.Left, -shape.DrawnBox.Top);
                shapeOffset2.Move(-shape.PlacementBox.Left, -shape.PlacementBox.Top);

                if (item.Line.Weight > 0.0)
                {
                    shapeOffset.Move(-item.Line.Weight, -item.Line.Weight);
                    shapeOffset2.Move(-item.Line.Weight, -item.Line.Weight);
                }

                if (item is PictureShape)
                {
                    DrawPicture(item, gd_, shapeOffset, isGif);
                }
                else if (item is AutoShapeElement || item is ConnectorShape)
                {
                    DrawSimpleShape(item, shapeOffset, shapeOffset2, gd_);
                }
                else if (item is Drawing.ChartShape)
                {
                    DrawChart(item, shapeOffset, gd_);
                }
                else if (item is Drawing.ShapeGroup)
                {
                    DrawGroupShape(item as Drawing.ShapeGroup, gd_, isGif);
                }
                else if (item is SlicerShape)
                {
                    DrawSlicer(item, shapeOffset, gd_);
                }
                else if (item is TableSlicerShape)
                {
                    DrawTableSlicer(item, shapeOffset, gd_);
                }
            }
        }

        /// <summary>
        /// Finds the slicer whose name equals the shape name and draws it with metrics from the
        /// first sheet style. The break only leaves the loop over the current cache's slicers; the
        /// remaining caches are still searched.
        /// </summary>
        private void DrawSlicer(Shape2 shape, RectD shapeOffset, ViewModelRenderer gd_)
        {
            foreach (var slicerCacheAny in ((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.SlicerCaches)
            {
                ISlicerCache slicerCache = (ISlicerCache)slicerCacheAny;
                foreach (ISlicer slicerEx in slicerCache.Slicers)
                {
                    if (shape.Name == slicerEx.Name)
                    {
                        SlicerRender slicerView = new SlicerRender(slicerEx, shapeOffset, gd_, null, ((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.GetSheetStyleInfo(0).ndc);

                        var view = ((ViewModelItem)slicerView).Build();
                        view.ApplyPending();
                        gd_.DrawItem(view);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Matches the shape name against tableInfo.qk across the workbook's drawing objects and
        /// builds a TimelineRenderer view. When the style named by tableInfo.qv is not found, the
        /// workbook's fallback table style is used instead.
        /// </summary>
        private void DrawTableSlicer(Shape2 shape, RectD shapeOffset, ViewModelRenderer gd_)
        {
            foreach (DrawingObject tableCharchartXmlInfo in (IEnumerable<DrawingObject>)((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.Model.Pictures.qe)
            {
                foreach (IShape2 tableInfo in tableCharchartXmlInfo.Tables)
                {
                    if (shape.Name == tableInfo.qk)
                    {
                        ITableStyle tableStyleObj = ((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.TableStyles[tableInfo.qv];

                        if (tableStyleObj == null)
                        {
                            tableStyleObj = ((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.TableStyles[((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.Model.Events.sr.uh.vo];
                        }
                        var tableView = new TimelineRenderer(tableInfo, tableCharchartXmlInfo, shapeOffset, gd_, ((WorksheetImpl)shape.Worksheet.bp).ParentWorkbook.GetSheetStyleInfo(0).ndc, tableStyleObj);

                        var view = ((ViewModelItem)tableView).Build();
                        view.ApplyPending();
                        gd_.DrawItem(view);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Concatenates the pages of all workbooks in enumeration order, numbers them as one
        /// sequence, and writes them without save options.
        /// </summary>
        public void SavePdfWorkbooks(Stream outputStream, IEnumerable<Workbook> wbs)
        {
            PrintManager pm = new PrintManager();
            List<WorkbookPrintData> printTargets = new List<WorkbookPrintData>();
            foreach (var wb in wbs)
            {
                // Each workbook gets its print data from the same PrintManager, whose print
                // contexts WritePdf reuses when composing pages.
                var printTarget = pm.GetPrintData(wb);
                printTargets.Add(printTarget);
            }
            IList<PageInfo> pageInfos = GetAllPages(printTargets);
            ApplyDefaultPageLayout(pageInfos);
            WritePdf(pm, outputStream, pageInfos, null);
        }

        /// <summary>
        /// Writes the whole workbook, or one sheet when pageIndexOrNull is set, to a PDF. Row and
        /// column collections flagged in a sheet's print setup are copied before paginating and
        /// written back after the PDF is saved.
        /// </summary>
        public void SavePdf(Stream outputStream, Workbook wb, PdfSaveOptions options, int? pageIndexOrNull = null)
        {
            if (!pageIndexOrNull.HasValue)
            {
                logger.LogDebug("Save pdf of the workbook.");
            }
            else
            {
                logger.LogDebug("Save pdf of the worksheet(index): " + pageIndexOrNull);
            }

            if (options != null)
            {
                logger.LogDebug("PdfSaveOptions: " + options);
            }

            IList<PageInfo> pageInfos = new List<PageInfo>();

            PrintManager pm = new PrintManager();

            // Maps each sheet to copies of its row collection (Item1) and column collection
            // (Item2); a copy is taken only when the matching zj flag is set, and a sheet with
            // neither flag is left out.
            Dictionary<IWorksheet2, Tuple<AnchorCollection<double>, AnchorCollection<double>>> plus = new Dictionary<IWorksheet2, Tuple<AnchorCollection<double>, AnchorCollection<double>>>();
            foreach (IWorksheet2 sheet in wb.Model.Worksheets)
            {
                AnchorCollection<double> landscapePageBreaks = null;
                AnchorCollection<double> portraitPageBreaks = null;

                if (sheet.PrintSetup.zj != null)
                {
                    if (sheet.PrintSetup.zj.v)
                    {
                        landscapePageBreaks = sheet.Rows.ap.Copy();
                    }
                    if (sheet.PrintSetup.zj.u)
                    {
                        portraitPageBreaks = sheet.Columns.ap.Copy();
                    }
                }

                if (landscapePageBreaks != null || portraitPageBreaks != null)
                {
                    plus.Add(sheet, new Tuple<AnchorCollection<double>, AnchorCollection<double>>(landscapePageBreaks, portraitPageBreaks));
                }
            }

            var printTarget = pm.GetPrintData(wb);

            if (pageIndexOrNull != null)
            {
                // The index selects a print context directly, so a hidden sheet is still printed
                // when asked for by index; whole-workbook output keeps only visible sheets.
                pageInfos = GetSheetPages(printTarget.Contexts[pageIndexOrNull.Value]);
            }
            else
            {
                logger.LogDebug("Paginate Start(Workbook)");
                pageInfos = GetWorkbookPages(printTarget);
                logger.LogDebug("Paginate End(Workbook)");
            }

            ApplyDefaultPageLayout(pageInfos);
            // Options are passed through, so page events, document properties, security and form
            // fields apply.
            WritePdf(pm, outputStream, pageInfos, options);

            if (plus.Count > 0)
            {
                // After writing, TrimExcess is called on each saved collection and every saved
                // entry is written back into it.
                foreach (var itemKV in plus)
                {
                    var sheet = itemKV.Key;
                    var landscape = itemKV.Value.Item1;
                    var portrait = itemKV.Value.Item2;
                    if (landscape != null)
                    {
                        sheet.Rows.ap.TrimExcess();
                        foreach (RangeEntry<double> item in (IEnumerable<RangeEntry<double>>)landscape)
                        {
                            sheet.Rows.ap.SetValue(item.iuz, item.d, item.ivb);
                        }
                    }

                    if (portrait != null)
                    {
                        sheet.Columns.ap.TrimExcess();
                        foreach (RangeEntry<double> item in (IEnumerable<RangeEntry<double>>)portrait)
                        {
                            sheet.Columns.ap.SetValue(item.iuz, item.d, item.ivb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Produces a print-ready PDF for a 1-based page span from printOutOptions. Pages whose f
        /// flag is set are dropped before the span is applied, so From and To count only the
        /// remaining pages.
        /// </summary>
        public void PrintWorkbook(Stream outputStream, Workbook wb, PrintOutOptions printOutOptions, float backImageOffsetX, float backImageOffsetY, int? pageIndexOrNull = default)
        {
            if (!pageIndexOrNull.HasValue)
            {
                logger.LogDebug("Print the workbook.");
            }
            else
            {
                logger.LogDebug("Print the worksheet(index): " + pageIndexOrNull);
            }
            IList<PageInfo> pageInfos = new List<PageInfo>();

            PrintManager pm = new PrintManager();

            var printTarget = pm.GetPrintData(wb);

            if (pageIndexOrNull != null)
            {
                pageInfos = GetSheetPages(printTarget.Contexts[pageIndexOrNull.Value]);
            }
            else
            {
                logger.LogDebug("Paginate Start(Workbook)");
                pageInfos = GetWorkbookPages(printTarget);
                logger.LogDebug("Paginate End(Workbook)");
            }
            ApplyDefaultPageLayout(pageInfos);

            IList<PageInfo> targetPageInfos = new List<PageInfo>();
            foreach (var item in pageInfos)
            {
                if (item.f == false)
                {
                    targetPageInfos.Add(item);
                }
            }

            {
                int startIndex = 1;
                int endIndex = targetPageInfos.Count;

                int? from = printOutOptions.From;
                int? to = printOutOptions.To;

                // A reversed span is swapped. The comparison is false when either bound is null,
                // so a single bound is never swapped.
                if (from > to)
                {
                    from = printOutOptions.To;
                    to = printOutOptions.From;
                }

                if (from != null)
                {
                    var v1 = from.Value;
                    // Both bounds are clamped to 1 through the page count. Example: 12 pages with
                    // From 15 and To 3 swap to 3 and 15, then clamp to 3 and 12.
                    startIndex = Math.Max(1, Math.Min(targetPageInfos.Count, v1));
                }

                if (to != null)
                {
                    var v1 = to.Value;
                    endIndex = Math.Max(1, Math.Min(targetPageInfos.Count, v1));
                }

                WritePrintPages(pm, outputStream, targetPageInfos, printOutOptions, backImageOffsetX, backImageOffsetY, startIndex, endIndex);
            }
        }

        /// <summary>
        /// Pages from each workbook are appended in order; numbering is left to the caller.
        /// </summary>
        public static IList<PageInfo> GetAllPages(IEnumerable<WorkbookPrintData> a)
        {
            List<PageInfo> list = new List<PageInfo>();
            foreach (WorkbookPrintData item in a)
            {
                list.AddRange(GetWorkbookPages(item));
            }
            return list;
        }

        /// <summary>
        /// Only sheets whose Visible is exactly Visibility.Visible contribute pages, so hidden and
        /// very-hidden sheets are skipped.
        /// </summary>
        public static IList<PageInfo> GetWorkbookPages(WorkbookPrintData a)
        {
            List<PageInfo> list = new List<PageInfo>();
            using (IEnumerator<PrintContext> enumerator = a.Contexts.a())
            {
                while (enumerator.MoveNext())
                {
                    PrintContext current = enumerator.Current;
                    if (current.h.Visible == Visibility.Visible)
                    {
                        list.AddRange(GetSheetPages(current));
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// A null range paginates according to the sheet's own print setup.
        /// </summary>
        public static IList<PageInfo> GetSheetPages(PrintContext a)
        {
            SheetPaginator pagePaginator = new SheetPaginator(a);
            return pagePaginator.Paginate(null);
        }

        public static IList<PageInfo> GetRangePages(PrintContext a, IRange b)
        {
            SheetPaginator pagePaginator = new SheetPaginator(a);
            return pagePaginator.Paginate(b);
        }

        /// <summary>
        /// Passing nulls to AssignPageNumbers applies the default numbering; ApplyPageLayout passes
        /// explicit values instead.
        /// </summary>
        public static void ApplyDefaultPageLayout(IList<PageInfo> a)
        {
            SheetPaginator.AssignPageNumbers(a, null, null);
        }

        public static void ApplyPageLayout(IList<PageInfo> a, int b, int c)
        {
            SheetPaginator.AssignPageNumbers(a, b, c);
        }

        /// <summary>
        /// Writes the given pages into a new PDF and saves it to the stream. It throws when the
        /// list is null or empty, and again when every page was skipped so no document was created.
        /// The workbook, watermark text and font collection are taken once, from the first page.
        /// </summary>
        public static void WritePdf(PrintManager printManager, Stream outputStream, IList<PageInfo> pageInfos, PdfSaveOptions options = null)
        {
            if (pageInfos == null || pageInfos.Count == 0)
            {
                string ex1 = LocalizedMessages.ExceptionPDFNoContentToPrint;
                logger.LogError(ex1);
                throw new InvalidOperationException(ex1);
            }

            EldeRaDocument pdfDocument = null;
            var plusEx = new PdfDocumentState();
            var wb = (Workbook)pageInfos[0].PageContent.Range.Worksheet.Workbook;
            var gx = GetPdfWatermarkText(wb.Model as SpreadsheetDocument);
            var fontC = GetFontCollection();

            var allCount = pageInfos.Count;
            for (int pageIndex = 0; pageIndex < pageInfos.Count; pageIndex++)
            {
                // Pages whose f flag is set are skipped without events, but they still count
                // toward the page number, because it is the list index plus one.
                if (!pageInfos[pageIndex].f)
                {
                    int pageNumber = pageIndex + 1;
                    if (options != null)
                    {
                        var eventObj = new PagePrintingEventArgs();
                        eventObj.PageCount = allCount;
                        eventObj.PageNumber = pageNumber;
                        options.OnPagePrinting(eventObj);
                        // A PagePrinting handler can set SkipThisPage to leave a page out; the PDF
                        // is not created until some page is actually kept.
                        if (eventObj.SkipThisPage) continue;
                    }

                    // The document is created on the first kept page, with Type0 fonts and full
                    // embedding. Every font style listed in the workbook's Context is resolved and
                    // given a full-font handler up front, which also makes ApplyDocumentProperties
                    // keep this embed mode.
                    if (pdfDocument == null)
                    {
                        pdfDocument = new EldeRaDocument(LicenseKey);
                        pdfDocument.PdfFontFormat = PdfFontFormat.Type0;
                        pdfDocument.FontEmbedMode = FontEmbedMode.EmbedAll;
                        foreach (FontStyle2 i in (wb.Model as SpreadsheetDocument).Context as List<FontStyle2>)
                        {
                            var font = ViewModelRenderer.ResolveFont(fontC, i.FontName, i.Bold, i.Italic);

                            FontHandler fh = null;
                            if (!pdfDocument.FontHandlers.TryGetFontHandler(font, out fh))
                            {
                                fh = new FontHandler(font);
                                fh.EmbedMode = FontEmbedMode.EmbedFullFont;
                                pdfDocument.FontHandlers.Add(fh);
                            }
                        }
                        // Workbook properties are applied first so DocumentProperties from options
                        // can override them field by field.
                        ApplyDocumentInfo(pdfDocument, wb);
                        if (options != null)
                        {
                            if (options.DocumentProperties != null)
                            {
                                ApplyDocumentProperties(pdfDocument, options.DocumentProperties);
                            }
                            if (options.SecurityOptions != null)
                            {
                                ApplySecurity(pdfDocument, options.SecurityOptions);
                            }
                            if (options.ViewerPreferences != null)
                            {
                                if (options.ViewerPreferences.PickTrayByPDFSize != null)
                                {
                                    if (options.ViewerPreferences.PickTrayByPDFSize.Value == true)
                                    {
                                        pdfDocument.ViewerPreferences.PickTrayByPDFSize = true;
                                    }
                                }
                            }
                            // JPEG quality is always copied from options once options exist.
                            pdfDocument.ImageOptions.JpegQuality = options.ImageQuality;
                            if (options.OpenActionScript != null)
                            {
                                pdfDocument.OpenAction = new ActionJavaScript(options.OpenActionScript);
                            }
                        }
                    }
                    GrapeCity.Documents.Pdf.Page pdfPage = pdfDocument.Pages.Add();
                    var sheetPage = pageInfos[pageIndex];
                    // Each PDF page takes the paper size from its sheet page's settings, in
                    // points.
                    pdfPage.Size = new SizeF((float)sheetPage.PageSettings.PaperWidth, (float)sheetPage.PageSettings.PaperHeight);

                    bool backPicCheck = options != null ? options.PrintBackgroundPicture : false;
                    bool cellCheck = options != null ? options.PrintTransparentCell : false;
                    bool includeAutoMergedCells = options != null ? options.IncludeAutoMergedCells : false;

                    var activeSheetObject = printManager.b(sheetPage.PageContent.Range.Worksheet);
                    activeSheetObject.f = includeAutoMergedCells;

                    PageComposer document = new PageComposer(activeSheetObject, includeAutoMergedCells,
                        sheetPage, pageIndex, sheetPage.PageCount,
                        backPicCheck, cellCheck, options?.BorderOptions, options?.FormFields ?? false);

                    // The same PdfDocumentState is passed to every page renderer, so state built
                    // while drawing one page is available to later pages.
                    document.Draw(new PdfPageRenderer(pdfPage, fontC, options, plusEx, wb.ModelCulture.cn));

                    if (!string.IsNullOrEmpty(gx))
                    {
                        TextFormat textFormat = new TextFormat();
                        textFormat.RecalcFontSizeForFallbackFonts = false;
                        textFormat.SkipNormalization = true;
                        textFormat.Font = GrapeCity.Documents.Pdf.StandardFonts.Times;
                        textFormat.FontSize = 11;
                        textFormat.ForeColor = Color.Red;
                        TextLayout textLayout = new TextLayout(72);
                        if (fontC is FontCollection)
                        {
                            textLayout.FontCollection = fontC as FontCollection;
                        }
                        textLayout.Append(gx, textFormat);
                        textLayout.TextAlignment = TextAlignment.Center;
                        textLayout.ParagraphAlignment = ParagraphAlignment.Center;
                        textLayout.JustifiedTextExtension = 0;
                        // The watermark is limited to the paper width minus 40 points and starts
                        // at x = 20, which leaves 20 points on each side. Example: 612-point paper
                        // gives a 572-point line.
                        textLayout.MaxWidth = (float)(sheetPage.PageSettings.PaperWidth - 40);
                        textLayout.WrapMode = WrapMode.NoWrap;

                        textLayout.PerformLayout(true);

                        pdfPage.Graphics.DrawTextLayout(textLayout, new PointF(20, 0));
                    }

                    if (options != null)
                    {
                        var eventObj = new PagePrintedEventArgs();
                        eventObj.PageCount = allCount;
                        eventObj.PageNumber = pageNumber;
                        eventObj.HasMorePages = pageNumber < allCount;
                        options.OnPagePrinted(eventObj);
                        // A PagePrinted handler that clears HasMorePages ends the loop early. For
                        // the last page of 5, HasMorePages is already false.
                        if (!eventObj.HasMorePages) break;
                    }
                }
            }

            if (pdfDocument == null)
            {
                string ex1 = LocalizedMessages.ExceptionPDFNoContentToPrint;
                logger.LogError(ex1);
                throw new InvalidOperationException(ex1);
            }

            // Form fields are sorted by the page of their first widget, then its top edge, then
            // its X, so field order follows reading order. Each field is assumed to have at least
            // one widget.
            pdfDocument.AcroForm.Fields.Sort((x, y) =>
            {
                int comp;
                var paCompare = pdfDocument.Pages.IndexOf(x.Widgets[0].Page);
                comp = paCompare.CompareTo(pdfDocument.Pages.IndexOf(y.Widgets[0].Page));
                if (comp != 0)
                    return comp;

                float a2 = x.Widgets[0].Rect.Top;
                comp = a2.CompareTo(y.Widgets[0].Rect.Top);
                if (comp != 0)
                    return comp;

                a2 = x.Widgets[0].Rect.X;
                return a2.CompareTo(y.Widgets[0].Rect.X);
            });

            foreach (var page in pdfDocument.Pages)
            {
                // Within each page, annotations are sorted by top edge and then X.
                page.Annotations.Sort((x, y) =>
                {
                    int comp;
                    float a2 = x.Rect.Top;
                    comp = a2.CompareTo(y.Rect.Top);
                    if (comp != 0)
                        return comp;

                    a2 = x.Rect.X;
                    return a2.CompareTo(y.Rect.X);
                });
            }

            pdfDocument.Save(outputStream);
        }

        /// <summary>
        /// Uses the first page, so the list must not be empty.
        /// </summary>
        private static Workbook GetWorkbook(IList<PageInfo> a)
        {
            return a[0].PageContent.Range.Worksheet.Workbook as Workbook;
        }

        /// <summary>
        /// Writes the 1-based inclusive page span startIndex..endIndex. The options object d must
        /// not be null because its events are raised for every page. Events report endIndex as
        /// PageCount: with start 3 and end 5, list indices 2 to 4 are written and reported as pages
        /// 3, 4 and 5 of 5.
        /// </summary>
        public static void WritePrintPages(PrintManager b, Stream a, IList<PageInfo> c, PrintOutOptions d, float backImageOffsetX, float backImageOffsetY, int startIndex, int endIndex)
        {
            if (c == null || c.Count == 0)
            {
                throw new InvalidOperationException(LocalizedMessages.ExceptionPDFNoContentToPrint);
            }
            PdfSaveOptions pdfSaveOptions = CreatePdfSaveOptions(d);
            EldeRaDocument pdfDocument = null;
            PdfDocumentState plusEx = new PdfDocumentState();

            var gx = GetPdfWatermarkText(GetWorkbook(c).Model as SpreadsheetDocument);
            var fontC = GetFontCollection();
            for (int pageIndex = startIndex - 1; pageIndex < endIndex; pageIndex++)
            {
                var pageNumber = pageIndex + 1;

                PagePrintingEventArgs eventObj = new PagePrintingEventArgs();
                eventObj.PageCount = endIndex;
                eventObj.PageNumber = pageNumber;
                d.OnPagePrinting(eventObj);
                if (!eventObj.SkipThisPage)
                {
                    // The document is created on the first page that is not skipped and is reused
                    // for later pages.
                    pdfDocument = EnsurePdfDocument(pdfSaveOptions, pdfDocument);
                    WritePrintPage(b, c, pdfSaveOptions, pdfDocument, plusEx, gx, fontC, pageIndex, backImageOffsetX, backImageOffsetY);

                    PagePrintedEventArgs eventObj2 = new PagePrintedEventArgs();
                    eventObj2.PageCount = endIndex;
                    eventObj2.PageNumber = pageNumber;
                    eventObj2.HasMorePages = (pageNumber < endIndex);
                    d.OnPagePrinted(eventObj2);
                    if (!eventObj2.HasMorePages) break;
                }
            }

            if (pdfDocument == null)
            {
                throw new InvalidOperationException(LocalizedMessages.ExceptionPDFNoContentToPrint);
            }
            pdfDocument.Save(a);
        }

        /// <summary>
        /// Converts print options into save options with image quality fixed at 100, copying the
        /// background-picture, transparent-cell and shrink-to-fit settings. IncludeAutoMergedCells
        /// keeps its default.
        /// </summary>
        private static PdfSaveOptions CreatePdfSaveOptions(PrintOutOptions a)
        {
            PdfSaveOptions result = new PdfSaveOptions
            {
                ImageQuality = 100,
                PrintBackgroundPicture = a.PrintBackgroundPicture,
                PrintTransparentCell = a.PrintTransparentCell
            };

            result.ShrinkToFitSettings.CanShrinkToFitWrappedText = a.ShrinkToFitSettings.CanShrinkToFitWrappedText;
            result.ShrinkToFitSettings.Ellipsis = a.ShrinkToFitSettings.Ellipsis;
            result.ShrinkToFitSettings.MinimumFont = a.ShrinkToFitSettings.MinimumFont;

            return result;
        }

        /// <summary>
        /// Draws one page at pageIndex into a newly added PDF page. Border options and form fields
        /// are not used for printing.
        /// </summary>
        private static void WritePrintPage(PrintManager b, IList<PageInfo> c, PdfSaveOptions d, EldeRaDocument pdfDocument, PdfDocumentState plusEx, string gx, IFontCollection fontC, int pageIndex, float offsetX = 0f, float offsetY = 0f)
        {
            GrapeCity.Documents.Pdf.Page pdfPage = pdfDocument.Pages.Add();
            var firstPage = c[pageIndex];
            pdfPage.Size = new SizeF((float)firstPage.PageSettings.PaperWidth, (float)firstPage.PageSettings.PaperHeight);

            bool backPicCheck = d != null ? d.PrintBackgroundPicture : false;
            bool cellCheck = d != null ? d.PrintTransparentCell : false;
            bool includeAutoMergedCells = d != null ? d.IncludeAutoMergedCells : false;

            var activeSheetObject = b.b(firstPage.PageContent.Range.Worksheet);
            PageComposer document = new PageComposer(activeSheetObject, includeAutoMergedCells,
                firstPage, pageIndex, firstPage.PageCount,
                backPicCheck, cellCheck, null, false);

            document.Draw(new PdfPageRenderer(pdfPage, fontC, d, plusEx, activeSheetObject.g.h.ModelCulture.cn));

            if (!string.IsNullOrEmpty(gx))
            {
                TextFormat textFormat = new TextFormat();
                textFormat.RecalcFontSizeForFallbackFonts = false;
                textFormat.SkipNormalization = true;
                textFormat.Font = GrapeCity.Documents.Pdf.StandardFonts.Times;
                textFormat.FontSize = 11;
                textFormat.ForeColor = Color.Red;
                TextLayout textLayout = new TextLayout(72);
                if (fontC is FontCollection)
                {
                    textLayout.FontCollection = fontC as FontCollection;
                }
                textLayout.Append(gx, textFormat);
                textLayout.TextAlignment = TextAlignment.Center;
                textLayout.ParagraphAlignment = ParagraphAlignment.Center;
                textLayout.JustifiedTextExtension = 0;
                // The watermark margin is offsetY, but at least 20 points; the line is drawn at x
                // equal to that margin and y equal to offsetX. Example: offsetY 10 on 612-point
                // paper gives a 20-point margin and a 572-point width.
                float offset = Math.Max(offsetY, 20);
                textLayout.MaxWidth = (float)(firstPage.PageSettings.PaperWidth) - offset * 2;
                textLayout.WrapMode = WrapMode.NoWrap;

                textLayout.PerformLayout(true);

                PointF position = new PointF(offset, offsetX);
                pdfPage.Graphics.DrawTextLayout(textLayout, position);
            }
        }

        /// <summary>
        /// Returns b unchanged when it already exists. Otherwise it creates the document with Type0
        /// fonts and applies only the settings that come from the options.
        /// </summary>
        private static EldeRaDocument EnsurePdfDocument(PdfSaveOptions a, EldeRaDocument b)
        {
            if (b == null)
            {
                b = new EldeRaDocument(LicenseKey);
                b.PdfFontFormat = PdfFontFormat.Type0;
                if (a != null)
                {
                    if (a.DocumentProperties != null)
                    {
                        ApplyDocumentProperties(b, a.DocumentProperties);
                    }
                    if (a.SecurityOptions != null)
                    {
                        ApplySecurity(b, a.SecurityOptions);
                    }
                    if (a.ViewerPreferences != null)
                    {
                        if (a.ViewerPreferences.PickTrayByPDFSize != null)
                        {
                            if (a.ViewerPreferences.PickTrayByPDFSize.Value == true)
                            {
                                b.ViewerPreferences.PickTrayByPDFSize = true;
                            }
                        }
                    }
                    b.ImageOptions.JpegQuality = a.ImageQuality;
                }
            }
            return b;
        }

        /// <summary>
        /// Copies the workbook's built-in properties into the PDF information dictionary. A
        /// non-empty Producer is read from the existing metadata first, because the metadata is
        /// removed at the end.
        /// </summary>
        internal static void ApplyDocumentInfo(EldeRaDocument a, Workbook b)
        {
            a.DocumentInfo.Author = b.BuiltInDocumentProperties.Author;
            a.DocumentInfo.Title = b.BuiltInDocumentProperties.Title;
            a.DocumentInfo.Subject = b.BuiltInDocumentProperties.Subject;
            a.DocumentInfo.Keywords = b.BuiltInDocumentProperties.Keywords;
            a.DocumentInfo.Creator = b.BuiltInDocumentProperties.NameOfApplication;
            a.DocumentInfo.CreationDate = (PdfDateTime)b.BuiltInDocumentProperties.CreatedDate;
            a.DocumentInfo.ModifyDate = (PdfDateTime)b.BuiltInDocumentProperties.LastSavedTime;
            if (a.Metadata != null && !string.IsNullOrEmpty(a.Metadata.Producer))
            {
                a.DocumentInfo.Producer = a.Metadata.Producer;
            }
            a.Metadata = null;
        }

        internal static void ApplyDocumentProperties(EldeRaDocument a, DocumentProperties b)
        {
            // A PdfVersion of 0 leaves the version to the library; any other value is formatted
            // with the invariant culture, so 1.7 becomes "1.7" whatever the current culture.
            a.PdfVersion = (b.PdfVersion == 0.0f) ? null : b.PdfVersion.ToString(CultureInfo.InvariantCulture);

            // The embed mode is only decided here when no font handlers exist yet, so the full
            // embedding set up by WritePdf stays in place.
            if (a.FontHandlers == null || a.FontHandlers.Count == 0)
            {
                a.FontEmbedMode = (b.EmbedStandardWindowsFonts == true) ? FontEmbedMode.EmbedAll : FontEmbedMode.NotEmbed;
            }

            // Null strings leave the current values, for example those copied from the workbook.
            // The two dates are always overwritten.
            if (b.Title != null)
            {
                a.DocumentInfo.Title = b.Title;
            }
            if (b.Author != null)
            {
                a.DocumentInfo.Author = b.Author;
            }
            if (b.Subject != null)
            {
                a.DocumentInfo.Subject = b.Subject;
            }
            if (b.Keywords != null)
            {
                a.DocumentInfo.Keywords = b.Keywords;
            }
            if (b.Creator != null)
            {
                a.DocumentInfo.Creator = b.Creator;
            }
            if (b.Producer != null)
            {
                a.DocumentInfo.Producer = b.Producer;
            }
            a.DocumentInfo.CreationDate = (PdfDateTime)b.CreationDate;
            a.DocumentInfo.ModifyDate = (PdfDateTime)b.ModifyDate;
        }

        /// <summary>
        /// When PDF/A conformance is enabled, document information is mirrored into XMP properties,
        /// title and producer; otherwise the metadata is removed entirely. Metadata must not be
        /// null when this is called.
        /// </summary>
        internal static void ApplyPdfAMetadata(EldeRaDocument a)
        {
            if (a.Metadata.PdfA != PdfAConformanceLevel.Disabled)
            {
                a.Metadata.AddProperty("http://ns.adobe.com/pdf/1.3/", "Author", a.DocumentInfo.Author);
                a.Metadata.AddProperty("http://ns.adobe.com/pdf/1.3/", "Subject", a.DocumentInfo.Subject);
                a.Metadata.AddProperty("http://ns.adobe.com/pdf/1.3/", "Keywords", a.DocumentInfo.Keywords);
                a.Metadata.AddProperty("http://ns.adobe.com/pdf/1.3/", "Creator", a.DocumentInfo.Creator);
                a.Metadata.AddProperty("http://ns.adobe.com/pdf/1.3/", "CreateDate", a.DocumentInfo.CreationDate.ToString());
                a.Metadata.AddProperty("http://ns.adobe.com/pdf/1.3/", "ModifyDate", a.DocumentInfo.ModifyDate.ToString());
                a.Metadata.Title = a.DocumentInfo.Title;
                a.Metadata.Producer = a.DocumentInfo.Producer;
            }
            else
            {
                a.Metadata = null;
            }
        }

        /// <summary>
        /// Uses the revision 3 standard security handler. The extract-content permission controls
        /// both plain copying and copying for accessibility.
        /// </summary>
        internal static void ApplySecurity(EldeRaDocument a, PdfSecurityOptions b)
        {
            StandardSecurityHandlerRev3 encryptHandler = new StandardSecurityHandlerRev3();
            encryptHandler.UserPassword = b.UserPassword;
            encryptHandler.OwnerPassword = b.OwnerPassword;
            encryptHandler.PrintingPermissions = GetPrintingPermissions(b.PrintPermission, b.FullQualityPrintPermission);
            encryptHandler.CopyContent = b.ExtractContentPermission;
            encryptHandler.CopyContentAccessibility = b.ExtractContentPermission;
            encryptHandler.EditingPermissions = GetEditingPermissions(b);
            a.Security.EncryptHandler = encryptHandler;
        }

        /// <summary>
        /// Printing is off unless the first flag is set; with it, the second flag picks
        /// high-resolution rather than low-resolution printing.
        /// </summary>
        private static PrintingPermissions GetPrintingPermissions(bool a, bool b)
        {
            if (a)
            {
                if (b)
                {
                    return PrintingPermissions.HighResolutionPrint;
                }
                return PrintingPermissions.LowResolutionPrint;
            }
            return PrintingPermissions.No;
        }

        /// <summary>
        /// Each permission flag adds its own bit to the result; with none set the result stays
        /// EditingPermissions.No. Example: annotations and form filling together give
        /// AddOrModifyTextAnnotations | FillInFormFields.
        /// </summary>
        private static EditingPermissions GetEditingPermissions(PdfSecurityOptions a)
        {
            EditingPermissions editingPermissions = EditingPermissions.No;
            if (a.ModifyAnnotationsPermission)
            {
                editingPermissions |= EditingPermissions.AddOrModifyTextAnnotations;
            }
            if (a.AssembleDocumentPermission)
            {
                editingPermissions |= EditingPermissions.InsertOrDeletePages;
            }
            if (a.FillFormsPermission)
            {
                editingPermissions |= EditingPermissions.FillInFormFields;
            }
            if (a.ModifyDocumentPermission)
            {
                editingPermissions |= EditingPermissions.General;
            }
            return editingPermissions;
        }

        /// <summary>
        /// Builds RowPageSegment values for the range with a header width of 0 and the flag set to
        /// true.
        /// </summary>
        public static List<RowPageSegment> GetColumnPageBreaks(PrintContext a, CellRange5 b)
        {
            SheetPaginator pagePaginator = new SheetPaginator(a);
            return pagePaginator.BuildPageSegments<RowPageSegment>(a, b, 0, true);
        }

        public static List<ColumnPageSegment> GetRowPageBreaks(PrintContext a, CellRange5 b)
        {
            SheetPaginator pagePaginator = new SheetPaginator(a);
            // The header width matches SaveRangeAsImage: at least three characters, taken from the
            // digits of Row plus RowCount. Example: Row 0 and RowCount 1500 give "1500", four
            // characters.
            int strLen = Math.Max((b.Row + b.RowCount).ToString().Length, 3);
            double headWidth = a.g.h.GetModelWidth(RenderTarget.Pdf) * strLen
                + 0.36363636363636365 * a.g.h.GetSheetStyleInfo(0).ndc.r;
            return pagePaginator.BuildPageSegments<ColumnPageSegment>(a, b, headWidth, false);
        }

        /// <summary>
        /// Returns null, not an empty list, when the sheet has no print ranges. Otherwise it lists
        /// the v value of every segment over all ranges, in range order, using the paginator's
        /// default row header width.
        /// </summary>
        public static List<int> GetRowBreakIndices(PrintContext a)
        {
            SheetPaginator pagePaginator = new SheetPaginator(a);
            IList<CellRange5> a2 = pagePaginator.GetPrintRanges(null);
            if (a2.Count <= 0)
            {
                return null;
            }

            double b = pagePaginator.GetDefaultRowHeaderWidth(a2);
            List<int> list = new List<int>();
            foreach (CellRange5 unit2 in a2)
            {
                foreach (ColumnPageSegment item in pagePaginator.BuildPageSegments<ColumnPageSegment>(a, unit2, b, false))
                {
                    list.Add(item.v);
                }
            }
            return list;
        }

        /// <summary>
        /// Same pattern as GetRowBreakIndices, but it collects u from RowPageSegment values built
        /// with header width 0; it also returns null when there are no print ranges.
        /// </summary>
        public static List<int> GetColumnBreakIndices(PrintContext a)
        {
            SheetPaginator pagePaginator = new SheetPaginator(a);
            IList<CellRange5> a2 = pagePaginator.GetPrintRanges(null);
            if (a2.Count <= 0)
            {
                return null;
            }

            List<int> list = new List<int>();
            foreach (CellRange5 unit2 in a2)
            {
                foreach (RowPageSegment item in pagePaginator.BuildPageSegments<RowPageSegment>(a, unit2, 0, true))
                {
                    list.Add(item.u);
                }
            }
            return list;
        }

        /// <summary>
        /// Composes one sheet page and draws it centered inside constraint on an existing PDF page.
        /// It also applies workbook information, which clears that document's metadata, and then
        /// any option properties, security and viewer preferences to the page's document.
        /// </summary>
        public static void DrawSheetOnPage(PrintContext a, GrapeCity.Documents.Pdf.Page b, System.Drawing.RectangleF constraint, PageInfo c, PdfSaveOptions d = null)
        {
            bool backPicCheck = d != null ? d.PrintBackgroundPicture : false;
            bool cellCheck = d != null ? d.PrintTransparentCell : false;
            bool includeAutoMergedCells = d != null ? d.IncludeAutoMergedCells : false;

            PageComposer a2 = new PageComposer(a, includeAutoMergedCells, c, c.PageNumber, c.PageCount, backPicCheck, cellCheck, null, false);
            var vm = a2.Compose();
            ApplyDocumentInfo(b.Doc, a.g.h);
            if (d != null)
            {
                if (d.DocumentProperties != null)
                {
                    ApplyDocumentProperties(b.Doc, d.DocumentProperties);
                }
                if (d.SecurityOptions != null)
                {
                    ApplySecurity(b.Doc, d.SecurityOptions);
                }
                if (d.ViewerPreferences != null)
                {
                    if (d.ViewerPreferences.PickTrayByPDFSize != null)
                    {
                        if (d.ViewerPreferences.PickTrayByPDFSize.Value == true)
                        {
                            b.Doc.ViewerPreferences.PickTrayByPDFSize = true;
                        }
                    }
                }
            }

            if (vm != null)
            {
                double scale = 1;
                // Pages are only scaled down, never up, and one uniform factor keeps the aspect
                // ratio. Example: a 600 by 300 page in a 500 by 400 box gives 0.833 and 1, so
                // 0.833 is used and the page becomes 500 by 250.
                if (a2.PageWidth > constraint.Width)
                {
                    scale = constraint.Width / a2.PageWidth;
                }

                double scale2 = 1;
                if (a2.PageHeight > constraint.Height)
                {
                    scale2 = constraint.Height / a2.PageHeight;
                }

                double w = a2.PageWidth;
                double h = a2.PageHeight;

                if (scale < 1 || scale2 < 1)
                {
                    double uniformScale = Math.Min(scale, scale2);
                    w *= uniformScale;
                    h *= uniformScale;

                    vm.Scale(uniformScale, uniformScale);
                }

                // The scaled page is centered in the box; in the example above, offsetY is
                // constraint.Y plus 75.
                double offsetX = constraint.X + (constraint.Width - w) / 2.0;
                double offsetY = constraint.Y + (constraint.Height - h) / 2.0;

                // No shared PdfDocumentState is passed here, unlike WritePdf.
                PdfPageRenderer zContext = new PdfPageRenderer(b, GetFontCollection(), d, null, a.g.h.ModelCulture.cn);
                zContext.ApplyColorValue(ColorValue.ey);
                vm.Move(offsetX, offsetY);
                vm.ApplyPending();
                zContext.DrawItem(vm);
            }
        }
    }
}
