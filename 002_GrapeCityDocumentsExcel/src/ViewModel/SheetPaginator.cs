/*
 * Splits worksheet print ranges into printed pages. Paginate takes a given range or the context's
 * print areas and works out one row-heading width for all of them. For each range,
 * BuildPageSegments picks a scale, either a percent zoom or a fit-to-pages scale from GetFitScale
 * and ComputeFitScale, and cuts the range at manual breaks and page sizes in PaginateRows and
 * PaginateColumns. BuildSheetPages crosses the two segment lists into pages, trims trailing empty
 * pages and applies the page-range setting. AssignPageNumbers then numbers the pages and picks
 * their header and footer settings.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class SheetPaginator
    {
        /// <summary>
        /// One logger is shared by every instance; pagination counts and failures are logged
        /// through it.
        /// </summary>
        private readonly static ILogger Logger = AppLogger.CreateLogger<SheetPaginator>();

        /// <summary>
        /// Built on first use by the PageRangeRegex property and reused afterwards.
        /// </summary>
        private Regex pageRangeRegex;

        private const string StartGroup = "start";

        private const string EndGroup = "end";

        /// <summary>
        /// Supplies the grid, worksheet and settings read by most members; it is also written to,
        /// since GetPrintRanges sets its LastRowEnd.
        /// </summary>
        private readonly PrintContext context;

        public SheetPaginator(PrintContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Leaves context null, so members that read it, such as Paginate, can't be used on this
        /// instance; GetLastRowEnd doesn't read it.
        /// </summary>
        public SheetPaginator()
        {
        }

        private SizeD GetPaperSize(PageSetupImpl pageSetup)
        {
            // Paper dimensions are multiplied by 72 and swapped for landscape; e.g. 8.5 by 11
            // gives 612 by 792, or 792 by 612 in landscape.
            double paperWidth = pageSetup.PaperWidth * 72;
            double paperHeight = pageSetup.PaperHeight * 72;
            if (pageSetup.Orientation == PageOrientation.Landscape)
            {
                double temp = paperWidth;
                paperWidth = paperHeight;
                paperHeight = temp;
            }
            return new SizeD(paperWidth, paperHeight);
        }

        private SizeD GetPrintableSize(PageSetupImpl pageSetup)
        {
            SizeD paperSize = this.GetPaperSize(pageSetup);
            double leftMargin = pageSetup.LeftMargin;
            double topMargin = pageSetup.TopMargin;
            double rightMargin = pageSetup.RightMargin;
            double bottomMargin = pageSetup.BottomMargin;
            // Margins are subtracted without the factor of 72, so they have to be in the scaled
            // unit already. A margin sum larger than the paper clamps the size to 0; e.g. 612 − 36
            // − 36 gives 540.
            double width = Math.Max(0, paperSize.Width - leftMargin - rightMargin);
            double height = Math.Max(0, paperSize.Height - topMargin - bottomMargin);
            return new SizeD(width, height);
        }

        public IList<PageInfo> Paginate(IRange range = null)
        {
            int count;
            // Besides choosing the ranges, this sets context.LastRowEnd when the context has none
            // yet.
            IList<CellRange5> printRanges = this.GetPrintRanges(range);
            ILogger logger = Logger;
            string str = "Count of print ranges: ";
            count = printRanges.Count;
            logger.LogDebug(str + count.ToString(), Array.Empty<object>());
            foreach (CellRange5 printRange in printRanges)
            {
                Logger.LogDebug("Print range: " + printRange.ToString(), Array.Empty<object>());
            }
            // No print ranges gives an empty page list, before any heading width is computed.
            if (printRanges.Count <= 0)
            {
                return new List<PageInfo>();
            }
            // One heading width, taken from the largest row end across all ranges, is shared by
            // the column pagination of every range, so all those pages reserve the same width for
            // row headings.
            double rowHeaderWidth = this.GetDefaultRowHeaderWidth(printRanges);
            Logger.LogDebug(string.Concat("defaultRowHeaderColumnWidth: ", rowHeaderWidth.ToString(CultureInfo.InvariantCulture)), Array.Empty<object>());
            IList<PageInfo> pageInfos = new List<PageInfo>();
            foreach (CellRange5 printRange in printRanges)
            {
                // Row segments get 0 as the heading width because row headings take horizontal
                // space only; the column pass receives the shared width.
                List<RowPageSegment> rowSegments = this.BuildPageSegments<RowPageSegment>(this.context, printRange, 0, true);
                List<ColumnPageSegment> columnSegments = this.BuildPageSegments<ColumnPageSegment>(this.context, printRange, rowHeaderWidth, false);
                // DownThenOver makes pages run down the row segments of one column strip before
                // moving across; otherwise they run across first.
                foreach (PageInfo page in this.BuildSheetPages(rowSegments, columnSegments, this.context.Worksheet.PageSetup.Order == Order.DownThenOver))
                {
                    pageInfos.Add(page);
                }
                // Numbering is redone over the whole growing list after each range, so the final
                // pass numbers every page of every range in one sequence, with the total page
                // count.
                SheetPaginator.AssignPageNumbers(pageInfos, null, null);
            }
            ILogger logger1 = Logger;
            string str1 = "Count of pages: ";
            count = pageInfos.Count;
            logger1.LogDebug(str1 + count.ToString(), Array.Empty<object>());
            return pageInfos;
        }

        /// <summary>
        /// Returns the largest exclusive row end, Row + RowCount; e.g. a range starting at row 4
        /// with 10 rows gives 14. An empty list gives 0.
        /// </summary>
        public int GetLastRowEnd(IList<CellRange5> ranges)
        {
            int lastRowEnd = 0;
            foreach (CellRange5 range in ranges)
            {
                lastRowEnd = Math.Max(range.Row + range.RowCount, lastRowEnd);
            }
            return lastRowEnd;
        }

        public IList<CellRange5> GetPrintRanges(IRange range = null)
        {
            IList<CellRange5> ranges = new List<CellRange5>();
            // With no range given, the context's print areas are used; otherwise the given range's
            // cell ranges are paginated instead.
            if (range == null)
            {
                ranges = this.context.GetPrintAreas();
            }
            else
            {
                ranges = ((RangeImpl)range).CellRanges;
            }
            // LastRowEnd is filled only the first time, so a value already in the context is kept.
            if (!this.context.HasLastRowEnd)
            {
                this.context.LastRowEnd = this.GetLastRowEnd(ranges);
            }
            return ranges;
        }

        public double GetDefaultRowHeaderWidth(IList<CellRange5> ranges)
        {
            // Starting at 1 means an empty list still yields the three-digit minimum.
            int lastRow = 1;
            foreach (CellRange5 range in ranges)
            {
                lastRow = Math.Max(lastRow, range.Row + range.RowCount);
            }
            // The width is the digit count of the largest exclusive row end, at least 3, times the
            // workbook's model width, plus 0.3636… of the normal font size. For example, a row end
            // of 12000 has 5 digits, and with a model width of 7 and font size 11 the result is 35
            // + 4 = 39.
            int length = Math.Max(lastRow.ToString().Length, 3);
            return (double)(this.context.Settings.Workbook.GetModelWidth(RenderTarget.Pdf) * length) + 0.36363636363636365 * NormalFontSize(this.context.Settings.Workbook);
        }

        /// <summary>
        /// Numbers pages in list order and picks each page's header and footer settings. Numbering
        /// starts at firstPageNumber, or at 1. With no explicit first number, the first page met of
        /// each worksheet whose print setup has UseFirstPageNumber set restarts the count at that
        /// sheet's FirstPageNumber, once per sheet. PageCount is pageCount when given, otherwise
        /// the list's length.
        /// </summary>
        public static void AssignPageNumbers(IList<PageInfo> pages, int? firstPageNumber, int? pageCount)
        {
            HashSet<WorksheetImpl> numberedSheets = new HashSet<WorksheetImpl>();
            int startIndex = 0;
            int pageNumber = (firstPageNumber.HasValue ? firstPageNumber.Value : 1);
            for (int i = 0; i < pages.Count; i++)
            {
                bool isFirstPage = false;
                bool isEvenPage = false;
                // Parity is by position in the whole list: index 0 is the first page, and odd
                // indices (pages 2, 4, …) are even pages. With both header options on, indices 0–3
                // get FirstPage, EvenPage, OddPage and EvenPage settings; without
                // DifferentFirstPageHeaderFooter, index 0 gets OddPage.
                if (startIndex + i == 0)
                {
                    isFirstPage = true;
                }
                else if ((startIndex + i + 1) % 2 == 0)
                {
                    isEvenPage = true;
                }
                PageInfo item = pages[i];
                WorksheetImpl worksheet = (WorksheetImpl)item.PageContent.Range.Worksheet;
                IPageSetup pageSetup = worksheet.PageSetup;
                if (!firstPageNumber.HasValue)
                {
                    if ((worksheet.SheetDataAccess.PrintSetup.PaperSize != null && worksheet.SheetDataAccess.PrintSetup.PaperSize.UseFirstPageNumber) && !numberedSheets.Contains(worksheet))
                    {
                        numberedSheets.Add(worksheet);
                        pageNumber = pageSetup.FirstPageNumber;
                    }
                }
                int currentNumber = pageNumber;
                pageNumber = currentNumber + 1;
                item.PageNumber = currentNumber;
                item.PageCount = (!pageCount.HasValue ? pages.Count : pageCount.Value);
                WorksheetImpl pageSheet = item.PageContent.Range.Worksheet as WorksheetImpl;
                if (pageSetup.DifferentFirstPageHeaderFooter & isFirstPage)
                {
                    item.PageSettings = pageSheet.GetPageSettings(PageType.FirstPage);
                }
                else if (!pageSetup.OddAndEvenPagesHeaderFooter || !isEvenPage)
                {
                    item.PageSettings = pageSheet.GetPageSettings(PageType.OddPage);
                }
                else
                {
                    item.PageSettings = pageSheet.GetPageSettings(PageType.EvenPage);
                }
            }
        }

        /// <summary>
        /// A percent scale returns Zoom / 100 directly. Otherwise the scale is the smaller of the
        /// row and column fit scales, never above 1, floored at 0.1 and truncated to two decimals.
        /// For example, fits of 0.857 and 0.93 give 0.85, and a fit of 0.05 gives 0.1.
        /// </summary>
        private double GetScale(PrintContext printContext, CellRange5 range, int titleRowStart, int titleRowEnd, int titleColumnStart, int titleColumnEnd, int tailRowStart, int tailRowEnd, int tailColumnStart, int tailColumnEnd, SizeD printableSize, double rowHeaderWidth, bool printColumnHeader, bool printRowHeader)
        {
            double zoom = 1;
            if (printContext.Worksheet.PageSetup.IsPercentScale)
            {
                zoom = (double)printContext.Worksheet.PageSetup.Zoom / 100;
            }
            else
            {
                double rowScale = this.GetFitScale(printContext, range.Row, range.Row + range.RowCount - 1, titleRowStart, titleRowEnd, tailRowStart, tailRowEnd, printableSize, rowHeaderWidth, true, printColumnHeader);
                double columnScale = this.GetFitScale(printContext, range.Column, range.Column + range.ColumnCount - 1, titleColumnStart, titleColumnEnd, tailColumnStart, tailColumnEnd, printableSize, rowHeaderWidth, false, printRowHeader);
                zoom = Math.Min(zoom, Math.Min(rowScale, columnScale));
                zoom = Math.Max(0.1, zoom);
                zoom = Math.Truncate(zoom * 100) / 100;
            }
            return zoom;
        }

        /// <summary>
        /// Computes the fit scale for one direction. The space per page is the printable extent
        /// minus any heading on that edge, and the repeated title and tail sizes are passed on so
        /// ComputeFitScale can add them for each repeating page.
        /// </summary>
        private double GetFitScale(PrintContext printContext, int start, int end, int titleStart, int titleEnd, int tailStart, int tailEnd, SizeD printableSize, double rowHeaderWidth, bool isRow, bool printHeader)
        {
            ColumnCellList cells = null;
            int pageCount = 1;
            double available;
            double headerSize;
            PrintGrid grid = printContext.Grid;
            if (isRow)
            {
                cells = grid.Rows;
                pageCount = printContext.Worksheet.PageSetup.FitToPagesTall;
                // A FitToPagesTall (or FitToPagesWide) of 0 sets no limit in that direction, so it
                // doesn't shrink the scale.
                if (pageCount == 0)
                {
                    return 1;
                }
                // Only the row direction divides the printable height by the zoom factor; the
                // column direction uses the printable width as it is.
                available = printableSize.Height / this.context.Settings.ZoomFactor;
                headerSize = grid.ColumnHeaderHeight;
            }
            else
            {
                cells = grid.Columns;
                pageCount = printContext.Worksheet.PageSetup.FitToPagesWide;
                if (pageCount == 0)
                {
                    return 1;
                }
                available = printableSize.Width;
                headerSize = rowHeaderWidth;
            }
            // The heading on the crossing edge takes room from every page in this direction: the
            // column headings' height for rows, or the row headings' width for columns.
            if (printHeader)
            {
                available = available - headerSize;
            }
            double repeatSize = 0;
            // Title and tail sizes are added to repeatSize only when both ends of each are set; -1
            // marks an absent one.
            if (titleStart != -1 && titleEnd != -1)
            {
                repeatSize = cells.GetSize(titleStart, titleEnd);
            }
            if (tailStart != -1 && tailEnd != -1)
            {
                repeatSize = repeatSize + cells.GetSize(tailStart, tailEnd);
            }
            double totalSize = cells.GetSize(start, end);
            // The search starts with a repeat count of 0, so ComputeFitScale runs another pass
            // whenever any page needs repeated titles or tails.
            return this.ComputeFitScale(totalSize, pageCount, titleEnd, tailStart, 0, repeatSize, available, start, end, cells);
        }

        /// <summary>
        /// Finds the scale at which the range fits into pageCount pages. Each pass splits totalSize
        /// into equal shares, lets FindFit cut pages of one share each, and keeps the smallest
        /// available / page size. If the number of pages needing repeats differs from the previous
        /// pass, totalSize grows by that many copies of repeatSize and the search runs again, until
        /// two passes agree. For example, a total of 1000 over 2 pages with one repeating page and
        /// repeatSize 50 reruns with 1050.
        /// </summary>
        private double ComputeFitScale(double totalSize, int pageCount, int titleEnd, int tailStart, int repeatCount, double repeatSize, double available, int start, int end, ColumnCellList cells)
        {
            double grownSize;
            double result;
            double pageSize = totalSize / pageCount;
            // Without title rows, a share that fits in the available space needs no shrinking;
            // e.g. 1000 over 2 pages is 500 per page, which 600 of space holds, giving 1. A total
            // of 0 with positive space makes the ratio infinite and also returns 1.
            if (titleEnd == -1 && available / pageSize > 1)
            {
                return 1;
            }
            int first = start;
            int last = end;
            int repeats = 0;
            double scale = 1;
            for (int i = 0; i < pageCount; i++)
            {
                Tuple<int, int> fit = cells.FindFit(first, pageSize, false);
                first = fit.Item1;
                last = fit.Item2;
                double size = cells.GetSize(first, last);
                // A page counts as repeating when it starts after the title block or ends before
                // the tail block.
                if (titleEnd != -1 && first > titleEnd || tailStart != -1 && last < tailStart)
                {
                    repeats++;
                }
                // A page that comes up short of its share while cells remain is measured as if it
                // also took the next cell, so the scale leaves room for that cell.
                if (size < pageSize && last < end)
                {
                    size = size + cells.GetSizeAt(cells.IndexOf(last) + 1);
                }
                // The scale only ever falls from its starting value of 1 here.
                scale = Math.Min(scale, available / size);
                first = last + 1;
            }
            if (repeats == repeatCount)
            {
                return scale;
            }
            else
            {
                grownSize = totalSize + (double)repeats * repeatSize;
                result = this.ComputeFitScale(grownSize, pageCount, titleEnd, tailStart, repeats, repeatSize, available, start, end, cells);
            }
            return result;
        }

        private TitleRange CreateTitleRange(string address, bool isRow, ColumnCellList cells)
        {
            TitleRange titleRange = new TitleRange();
            titleRange.Parse(address, isRow, cells);
            return titleRange;
        }

        /// <summary>
        /// Cuts one print range into page segments in one direction. T must match isRow,
        /// RowPageSegment for rows and ColumnPageSegment for columns, because the results are cast
        /// through object to IEnumerable&lt;T&gt; and a mismatch throws. The range is first split
        /// at manual breaks, then each piece is paginated at the chosen scale, with every page
        /// given the same size.
        /// </summary>
        public List<T> BuildPageSegments<T>(PrintContext printContext, CellRange5 range, double rowHeaderWidth, bool isRow)
        {
            SheetPaginator.RowColumnSizes<T> sizes = new SheetPaginator.RowColumnSizes<T>();
            PageSetupImpl pageSetup = printContext.Worksheet.PageSetup as PageSetupImpl;
            ColumnCellList cells = (isRow ? printContext.Grid.Rows : printContext.Grid.Columns);
            // Each title or tail range gets the cell list only when its orientation matches the
            // direction being paginated, and null otherwise.
            TitleRange titleRows = this.CreateTitleRange(pageSetup.PrintTitleRows, true, (isRow ? cells : null));
            TitleRange tailRows = this.CreateTitleRange(pageSetup.PrintTailRows, true, (isRow ? cells : null));
            TitleRange titleColumns = this.CreateTitleRange(pageSetup.PrintTitleColumns, false, (isRow ? null : cells));
            TitleRange tailColumns = this.CreateTitleRange(pageSetup.PrintTailColumns, false, (isRow ? null : cells));
            List<T> segments = new List<T>();
            List<int> breaks = new List<int>();
            // The list holds the range start and its exclusive end, so consecutive pairs give
            // inclusive spans. For example, rows 0–99 with a break at 40 become [0, 40, 100] and
            // are paginated as 0–39 and 40–99.
            breaks.Add((isRow ? range.Row : range.Column));
            breaks.Add((isRow ? range.Row + range.RowCount : range.Column + range.ColumnCount));
            // Manual breaks apply only with percent scaling or when no fit-to-pages count is set
            // for this direction.
            if (pageSetup.IsPercentScale || (isRow ? pageSetup.FitToPagesTall : pageSetup.FitToPagesWide) <= 0)
            {
                foreach (Annotation pageBreak in (isRow ? printContext.Worksheet.SheetDataAccess.PrintSetup.PrintTitleRows : printContext.Worksheet.SheetDataAccess.PrintSetup.PrintTitleColumns))
                {
                    // A break is kept when its Index is past the range's start and no greater than
                    // EndRow − 1 (or EndColumn − 1), and its Min–Max span overlaps the range in
                    // the other direction. Repeated indices aren't removed; a repeated index makes
                    // a span whose end is before its start, so its pagination loop doesn't run.
                    if (pageBreak.Index > (isRow ? range.StartRow : range.StartColumn)
                        && pageBreak.Index <= (isRow ? range.EndRow - 1 : range.EndColumn - 1)
                        && pageBreak.Min <= (isRow ? range.EndColumn - 1 : range.EndRow - 1)
                        && pageBreak.Max >= (isRow ? range.StartColumn : range.StartRow))
                    {
                        breaks.Add(pageBreak.Index);
                    }
                }
            }
            // Sorting puts the breaks in order so each pair runs forward.
            breaks.Sort();
            double headerWidth = rowHeaderWidth;
            if (isRow)
            {
                // In the row direction the heading width is recomputed from this range's own last
                // row, Row + RowCount − 1, with at least 3 digits, by the same formula as
                // GetDefaultRowHeaderWidth.
                int length = Math.Max((range.Row + range.RowCount - 1).ToString().Length, 3);
                headerWidth = (double)(printContext.Settings.Workbook.GetModelWidth(RenderTarget.Pdf) * length) + 0.36363636363636365 * NormalFontSize(printContext.Settings.Workbook);
            }
            SizeD printableSize = this.GetPrintableSize(pageSetup);
            int printHeadings = pageSetup.ColumnHeaderPrintMode;
            int rowHeadings = pageSetup.RowHeaderPrintMode;
            // The first-page-only mode (3) is read crosswise. Row pagination follows the
            // column-heading mode, since column headings take vertical space, and column
            // pagination follows the row-heading mode.
            bool headerOnFirstPageOnly = (!isRow ? rowHeadings == 3 : printHeadings == 3);
            bool printColumnHeader = this.ShouldPrintHeader(printHeadings, printContext.Worksheet.SheetDataAccess.SheetView.ShowColumnHeaders);
            bool printRowHeader = this.ShouldPrintHeader(rowHeadings, printContext.Worksheet.SheetDataAccess.SheetView.ShowRowHeaders);
            // PrintHeadings is OR'd in only for the scale; the pagination calls below get the
            // mode-based flags alone.
            bool printColumnHeaders = printContext.Worksheet.PageSetup.PrintHeadings | printColumnHeader;
            bool printRowHeaders = printContext.Worksheet.PageSetup.PrintHeadings | printRowHeader;
            double scale = this.GetScale(printContext, range, titleRows.Start, titleRows.End, titleColumns.Start, titleColumns.End, tailRows.Start, tailRows.End, tailColumns.Start, tailColumns.End, printableSize, headerWidth, printColumnHeaders, printRowHeaders);
            // Every page in this direction gets the printable extent divided by the scale; e.g. a
            // height of 720 at scale 0.8 holds 900 of sheet size per page.
            sizes.DefaultSize = (isRow ? printableSize.Height : printableSize.Width) / scale;
            for (int i = 1; i < breaks.Count; i++)
            {
                if (isRow)
                {
                    // The provider delegate is created on the first break pair and reused for the
                    // rest; it returns DefaultSize for any page index.
                    segments.AddRange((IEnumerable<T>)(object)this.PaginateRows(printContext, breaks[i - 1], breaks[i] - 1, titleRows.Start, titleRows.End, titleRows.Size, tailRows.Start, tailRows.End, tailRows.Size, scale, sizes.RowHeightProvider ?? (sizes.RowHeightProvider = new Func<int, double>(sizes.GetRowHeight)), headerOnFirstPageOnly, printColumnHeader));
                }
                else
                {
                    segments.AddRange((IEnumerable<T>)(object)this.PaginateColumns(printContext, breaks[i - 1], breaks[i] - 1, titleColumns.Start, titleColumns.End, titleColumns.Size, tailColumns.Start, tailColumns.End, tailColumns.Size, scale, headerWidth, sizes.ColumnWidthProvider ?? (sizes.ColumnWidthProvider = new Func<int, double>(sizes.GetColumnWidth)), headerOnFirstPageOnly, printRowHeader));
                }
            }
            return segments;
        }

        /// <summary>
        /// Mode 0 follows the sheet view's visibility flag, modes 2 and 3 always print, and any
        /// other mode prints nothing.
        /// </summary>
        private bool ShouldPrintHeader(int mode, bool visible)
        {
            if (mode == 0)
            {
                return visible;
            }
            return (mode == 2 ? true : mode == 3);
        }

        /// <summary>
        /// Cuts rows start..end into pages. The page height is read once from the provider, for
        /// page 0, and divided by the zoom factor. Each page reserves the column-heading height
        /// while headings print, then any repeated title rows, then takes as many rows as FindFit
        /// allows, reserving the tail size when the page ends before the tail block. Repeats that
        /// fill the page throw. When FindFit finds no fit the loop ends, so later rows get no
        /// segment.
        /// </summary>
        private List<RowPageSegment> PaginateRows(PrintContext printContext, int start, int end, int titleStart, int titleEnd, double titleSize, int tailStart, int tailEnd, double tailSize, double scale, Func<int, double> pageSizeProvider, bool headerOnFirstPageOnly, bool printHeader)
        {
            double headerHeight = printContext.Grid.ColumnHeaderHeight;
            ColumnCellList rows = printContext.Grid.Rows;
            List<RowPageSegment> segments = new List<RowPageSegment>();
            int row = start;
            double pageHeight = pageSizeProvider(segments.Count) / this.context.Settings.ZoomFactor;
            // hasHeader keeps the first page's heading state for every segment, while printHeader
            // can turn off after the first page.
            bool hasHeader = printHeader;
            while (row <= end)
            {
                double available = pageHeight;
                double headerSize = 0;
                if (printHeader)
                {
                    headerSize = headerHeight;
                    available = available - headerSize;
                }
                // Repeated rows must leave room for content; e.g. 100 of height with title rows of
                // 60 and tail rows of 40 throws.
                if (titleSize >= available || tailSize >= available || titleSize + tailSize >= available)
                {
                    InvalidOperationException invalidOperationException = new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionPDFRepeatHeightTooLarge);
                    Logger.LogError(invalidOperationException, "Vertical paginate failed.", Array.Empty<object>());
                    throw invalidOperationException;
                }
                else
                {
                    RowPageSegment segment = new RowPageSegment();
                    segment.Context = printContext;
                    segment.PrintHeader = printHeader;
                    segment.HasHeader = hasHeader;
                    segment.Worksheet = printContext.Worksheet;
                    double contentSize = available;
                    double repeatedSize = 0;
                    if (titleStart >= 0)
                    {
                        // Past the title block, the whole block repeats. Inside it, only the title
                        // rows already passed repeat, titleStart..row − 1. At or before
                        // titleStart, nothing repeats.
                        if (row > titleEnd)
                        {
                            repeatedSize = titleSize;
                            segment.TitleStart = titleStart;
                            segment.TitleEnd = titleEnd;
                        }
                        else if (row > titleStart)
                        {
                            repeatedSize = rows.GetSize(titleStart, row - 1);
                            segment.TitleStart = titleStart;
                            segment.TitleEnd = row - 1;
                        }
                        contentSize = contentSize - repeatedSize;
                    }
                    // For example, 100 of available height with 20 of repeated title rows leaves
                    // 80 for FindFit, enough for eight rows of height 10.
                    Tuple<int, int> fit = rows.FindFit(row, contentSize, false);
                    if (fit.Item1 == -1 || fit.Item1 > end)
                    {
                        break;
                    }
                    // When the page would end before the tail block, the tail size is reserved and
                    // the fit is redone from the same row.
                    if (tailStart >= 0 && Math.Min(end, fit.Item2) < tailEnd)
                    {
                        segment.TailStart = tailStart;
                        segment.TailEnd = tailEnd;
                        contentSize = contentSize - tailSize;
                        fit = rows.FindFit(row, contentSize, false);
                        if (fit.Item1 == -1 || fit.Item1 > end)
                        {
                            break;
                        }
                    }
                    segment.Start = fit.Item1;
                    // The end is clamped to this piece's end so that a page never crosses a manual
                    // break.
                    segment.End = Math.Min(end, fit.Item2);
                    segment.Scale = scale;
                    segments.Add(segment);
                    // The next page resumes right after this one.
                    row = segment.End + 1;
                    // In first-page-only mode the headings are dropped for all later pages.
                    if (printHeader && headerOnFirstPageOnly)
                    {
                        printHeader = false;
                    }
                }
            }
            return segments;
        }

        /// <summary>
        /// Mirrors PaginateRows for columns, with two differences. The page width isn't divided by
        /// the zoom factor, and each segment records the row-heading width it reserves in
        /// HeaderWidth, which is 0 once headings stop printing.
        /// </summary>
        private List<ColumnPageSegment> PaginateColumns(PrintContext printContext, int start, int end, int titleStart, int titleEnd, double titleSize, int tailStart, int tailEnd, double tailSize, double scale, double rowHeaderWidth, Func<int, double> pageSizeProvider, bool headerOnFirstPageOnly, bool printHeader)
        {
            ColumnCellList columns = printContext.Grid.Columns;
            List<ColumnPageSegment> segments = new List<ColumnPageSegment>();
            int column = start;
            double pageWidth = pageSizeProvider(segments.Count);
            bool hasHeader = printHeader;
            while (column <= end)
            {
                double available = pageWidth;
                double headerSize = 0;
                if (printHeader)
                {
                    headerSize = rowHeaderWidth;
                    available = available - headerSize;
                }
                if (titleSize >= available || tailSize >= available || titleSize + tailSize >= available)
                {
                    InvalidOperationException invalidOperationException = new InvalidOperationException(GrapeCity.Documents.Excel.Resources.LocalizedMessages.ExceptionPDFRepeatWidthTooLarge);
                    Logger.LogError(invalidOperationException, "Horizontal paginate failed.", Array.Empty<object>());
                    throw invalidOperationException;
                }
                else
                {
                    ColumnPageSegment segment = new ColumnPageSegment();
                    segment.Context = printContext;
                    segment.HeaderWidth = headerSize;
                    segment.PrintHeader = printHeader;
                    segment.HasHeader = hasHeader;
                    segment.Worksheet = printContext.Worksheet;
                    double contentSize = available;
                    double repeatedSize = 0;
                    if (titleStart >= 0)
                    {
                        if (column > titleEnd)
                        {
                            repeatedSize = titleSize;
                            segment.TitleStart = titleStart;
                            segment.TitleEnd = titleEnd;
                        }
                        else if (column > titleStart)
                        {
                            repeatedSize = columns.GetSize(titleStart, column - 1);
                            segment.TitleStart = titleStart;
                            segment.TitleEnd = column - 1;
                        }
                        contentSize = contentSize - repeatedSize;
                    }
                    Tuple<int, int> fit = columns.FindFit(column, contentSize, false);
                    if (fit.Item1 == -1 || fit.Item1 > end)
                    {
                        break;
                    }
                    if (tailStart >= 0 && Math.Min(end, fit.Item2) < tailEnd)
                    {
                        segment.TailStart = tailStart;
                        segment.TailEnd = tailEnd;
                        contentSize = contentSize - tailSize;
                        fit = columns.FindFit(column, contentSize, false);
                        if (fit.Item1 == -1 || fit.Item1 > end)
                        {
                            break;
                        }
                    }
                    segment.Start = fit.Item1;
                    segment.End = Math.Min(end, fit.Item2);
                    segment.Scale = scale;
                    segments.Add(segment);
                    column = segment.End + 1;
                    if (printHeader && headerOnFirstPageOnly)
                    {
                        printHeader = false;
                    }
                }
            }
            return segments;
        }

        /// <summary>The size of the workbook's normal style font (points; 11 when the style has none), which the row headings' width grows with.</summary>
        private static double NormalFontSize(Workbook workbook)
        {
            FontInfo2 font = workbook.GetSheetStyleInfo(0).ndc;
            return font != null && font.Size > 0d ? font.Size : 11d;
        }

        /// <summary>
        /// Crosses row and column segments into pages, across first unless downThenOver. For
        /// example, 2 row and 3 column segments give R0C0, R0C1, R0C2, R1C0… or, down then over,
        /// R0C0, R1C0, R0C1… Any pairing of segments from different worksheets throws.
        /// </summary>
        public List<PageInfo> BuildSheetPages(IList<RowPageSegment> rowSegments, IList<ColumnPageSegment> columnSegments, bool downThenOver)
        {
            List<PageInfo> pageInfos = new List<PageInfo>();
            if (!downThenOver)
            {
                for (int i = 0; i < rowSegments.Count; i++)
                {
                    for (int j = 0; j < columnSegments.Count; j++)
                    {
                        if (!columnSegments[j].Worksheet.Equals(rowSegments[i].Worksheet))
                        {
                            InvalidOperationException invalidOperationException = new InvalidOperationException("Error on getSheetPages.");
                            Logger.LogError(invalidOperationException, "Get sheet pages failed.", Array.Empty<object>());
                            throw invalidOperationException;
                        }
                        pageInfos.Add(new PageInfo()
                        {
                            PageContent = new PageContentInfo(rowSegments[i], columnSegments[j])
                        });
                    }
                }
            }
            else
            {
                for (int k = 0; k < columnSegments.Count; k++)
                {
                    for (int l = 0; l < rowSegments.Count; l++)
                    {
                        if (!columnSegments[k].Worksheet.Equals(rowSegments[l].Worksheet))
                        {
                            InvalidOperationException invalidOperationException1 = new InvalidOperationException("Error on getSheetPages.");
                            Logger.LogError(invalidOperationException1, "Get sheet pages failed.", Array.Empty<object>());
                            throw invalidOperationException1;
                        }
                        pageInfos.Add(new PageInfo()
                        {
                            PageContent = new PageContentInfo(rowSegments[l], columnSegments[k])
                        });
                    }
                }
            }
            if (pageInfos.Count <= 0)
            {
                return pageInfos;
            }
            // Trailing pages without content are removed only when the sheet sets no print area,
            // title rows or title columns. Removal runs from the end backwards until a page has
            // content, so every page can be removed this way.
            if (string.IsNullOrEmpty(rowSegments[0].Worksheet.PageSetup.PrintArea) && string.IsNullOrEmpty(rowSegments[0].Worksheet.PageSetup.PrintTitleRows) && string.IsNullOrEmpty(rowSegments[0].Worksheet.PageSetup.PrintTitleColumns))
            {
                while (pageInfos.Count > 0)
                {
                    PageInfo pageInfo = pageInfos[pageInfos.Count - 1];
                    if (this.context.HasContent(pageInfo.PageContent.Range))
                    {
                        break;
                    }
                    pageInfos.RemoveAt(pageInfos.Count - 1);
                }
            }
            // The page range is read against the page count left after trimming; an empty or
            // invalid setting returns null and leaves every page included.
            List<int> pageRange = this.ParsePageRange(rowSegments[0].Worksheet.PageSetup.PrintPageRange, pageInfos.Count);
            if (pageRange != null && pageRange.Count > 0)
            {
                // With a usable range, every page is excluded first and then the listed 1-based
                // pages are included again; e.g. "2-3" on 5 pages keeps pages 2 and 3. The list is
                // sorted, so the first number past the page count ends the loop.
                for (int m = 0; m < pageInfos.Count; m++)
                {
                    pageInfos[m].IsExcluded = true;
                }
                for (int n = 0; n < pageRange.Count; n++)
                {
                    int item = pageRange[n] - 1;
                    if (item < 0)
                    {
                        continue;
                    }
                    if (item >= pageInfos.Count)
                    {
                        break;
                    }
                    pageInfos[item].IsExcluded = false;
                }
            }
            return pageInfos;
        }

        /// <summary>
        /// Parses with no upper limit on page numbers.
        /// </summary>
        private List<int> ParsePageRange(string pageRange)
        {
            return this.ParsePageRange(pageRange, int.MaxValue);
        }

        /// <summary>
        /// Parses a comma-separated page list into sorted, distinct page numbers, and returns null
        /// for the whole string if any part fails the pattern. A part with a hyphen needs both
        /// numbers and adds the span between them, in either order, clamped to 1..pageCount; e.g.
        /// "5-2" on 4 pages adds 2, 3 and 4. A lone number above 0 adds itself. Open ends such as
        /// "3-" or "-3", and empty parts, add nothing.
        /// </summary>
        private List<int> ParsePageRange(string pageRange, int pageCount)
        {
            if (string.IsNullOrEmpty(pageRange))
            {
                return null;
            }
            if (!this.IsValidPageRange(pageRange))
            {
                return null;
            }
            HashSet<int> pages = new HashSet<int>();
            string[] parts = pageRange.Split(new char[] { ',' });
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i].Trim();
                if (!string.IsNullOrEmpty(part))
                {
                    Match match = this.PageRangeRegex.Match(part);
                    int start = -1;
                    int end = -1;
                    if (match.Groups["start"].Success && !string.IsNullOrEmpty(match.Groups["start"].Value))
                    {
                        // A number too large for int throws while parsing; that part is skipped.
                        try
                        {
                            start = int.Parse(match.Groups["start"].Value);
                        }
                        catch (Exception exception)
                        {
                            Logger.LogDebug(exception, "Parse Error on getPageRange.", Array.Empty<object>());
                            continue;
                        }
                    }
                    if (match.Groups["end"].Success && !string.IsNullOrEmpty(match.Groups["end"].Value))
                    {
                        try
                        {
                            end = int.Parse(match.Groups["end"].Value);
                        }
                        catch (Exception exception)
                        {
                            Logger.LogDebug(exception, "Parse Error on getPageRange.", Array.Empty<object>());
                            continue;
                        }
                    }
                    if (part.IndexOf('-') >= 0)
                    {
                        if (start >= 0 && end >= 0)
                        {
                            int low = Math.Max(Math.Min(start, end), 1);
                            int high = Math.Min(Math.Max(start, end), pageCount);
                            if (low <= high)
                            {
                                // Stopping below high and then adding high separately keeps j from
                                // overflowing when high is int.MaxValue.
                                for (int j = low; j < high; j++)
                                {
                                    pages.Add(j);
                                }
                                pages.Add(high);
                            }
                        }
                    }
                    else if (start > 0)
                    {
                        pages.Add(start);
                    }
                }
            }
            List<int> list = pages.ToList<int>();
            list.Sort();
            return list;
        }

        /// <summary>
        /// Checks each trimmed comma-separated part against the pattern. For example, "1-3, 5"
        /// passes, while "1-3-5" or "a" fails and makes ParsePageRange ignore the whole setting. An
        /// empty part matches, since every piece of the pattern is optional.
        /// </summary>
        private bool IsValidPageRange(string pageRange)
        {
            if (string.IsNullOrEmpty(pageRange))
            {
                return true;
            }
            string[] parts = pageRange.Split(new char[] { ',' });
            if (parts.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < parts.Length; i++)
            {
                string str = parts[i].Trim();
                if (!this.PageRangeRegex.IsMatch(str))
                {
                    return false;
                }
            }
            return true;
        }

        private Regex PageRangeRegex
        {
            get
            {
                if (this.pageRangeRegex == null)
                {
                    // The pattern allows optional digits captured as start, an optional hyphen
                    // with optional whitespace around it, and optional digits captured as end.
                    this.pageRangeRegex = new Regex(string.Format(CultureInfo.InvariantCulture, "^(?<{0}>[0-9]*)\\s*[-]?\\s*(?<{1}>[0-9]*)$", new object[]
                    {
                        "start",
                        "end"
                    }), RegexOptions.CultureInvariant);
                }
                return this.pageRangeRegex;
            }
        }

        /// <summary>
        /// Holds one page size for the pagination calls; both providers ignore the index and return
        /// DefaultSize, so every page in a direction has the same extent.
        /// </summary>
        private sealed class RowColumnSizes<T>
        {
            public double DefaultSize;

            public Func<int, double> RowHeightProvider;

            public Func<int, double> ColumnWidthProvider;

            public RowColumnSizes()
            {
            }

            internal double GetRowHeight(int index)
            {
                return this.DefaultSize;
            }

            internal double GetColumnWidth(int index)
            {
                return this.DefaultSize;
            }
        }
    }
}
