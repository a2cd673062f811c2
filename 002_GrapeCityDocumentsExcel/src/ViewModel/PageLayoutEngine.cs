/*
 * Splits a worksheet's print ranges into printed pages and prepares what each page needs for
 * output. GetPages collects the print ranges and runs PaginateSection once for rows and once for
 * columns. PaginateSection picks a zoom, either the sheet's percent scale or a fit-to-pages scale
 * from GetFitScale and GetScale. It then cuts rows and columns into bands and reserves room on
 * each band for repeated title and tail areas. BuildPageInfos combines the bands into PageInfo
 * objects, drops trailing pages and flags pages outside the print page range, and SetPageNumbers
 * numbers the pages and picks header and footer settings. The other classes here measure text for
 * zoom, test rich cell values, stack row blocks for a page and draw the selection outline.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel.ViewModel
{
    internal class PageLayoutEngine
    {
        #region logger
        static readonly ILogger logger = AppLogger.CreateLogger<PageLayoutEngine>();
        #endregion

        private const string OPTION_START = "start";

        private const string OPTION_END = "end";

        /// <summary>
        /// Cache for the pagesRegex property; it stays null until the property is first read.
        /// </summary>
        private Regex _pagesRegex;

        #region ctor

        /// <summary>
        /// Context read by GetPages, GetPrintRanges, GetDefaultRowHeaderColumnWidth, GetFitScale,
        /// PaginateRows and BuildPageInfos.
        /// </summary>
        private readonly CellContext _pageSetupContext;

        public PageLayoutEngine(CellContext pageSetupContext)
        {
            _pageSetupContext = pageSetupContext;
        }

        /// <summary>
        /// Leaves _pageSetupContext null, so only members that never read it work on an instance
        /// built this way, such as ParsePageRange or the static SetPageNumbers.
        /// </summary>
        public PageLayoutEngine()
        {
        }

        #endregion ctor

        #region Paginate

        /// <summary>
        /// Multiplies both paper dimensions by 72 and swaps them for landscape, so the first
        /// MeasuredSize component then comes from PaperHeight; for example 8.5 by 11 gives (612,
        /// 792) in portrait and (792, 612) in landscape.
        /// </summary>
        private MeasuredSize GetPaperSize(bdi pageSetting)
        {
            double num = pageSetting.PaperWidth * 72.0;
            double num2 = pageSetting.PaperHeight * 72.0;
            if (pageSetting.Orientation == PageOrientation.Landscape)
            {
                double num3 = num;
                double num4 = num2;
                num2 = num3;
                num = num4;
            }

            return new MeasuredSize(num, num2);
        }

        private MeasuredSize GetPrintableSize(bdi pageSetting)
        {
            var pagesize = this.GetPaperSize(pageSetting);
            double num = pageSetting.LeftMargin;
            double num2 = pageSetting.TopMargin;
            double num3 = pageSetting.RightMargin;
            double num4 = pageSetting.BottomMargin;

            // Each dimension is the paper extent minus the two opposite margins, floored at zero;
            // for example 612 - 54 - 54 = 504, and margins larger than the paper give 0 rather
            // than a negative size.
            double num5 = Math.Max(0.0, pagesize.jbb - num - num3);
            double num6 = Math.Max(0.0, pagesize.jbc - num2 - num4);
            return new MeasuredSize(num5, num6);
        }

        /// <summary>
        /// Paginate the worksheet.
        /// </summary>
        /// <param name="range">A range specifing paginate area. This value can be null.</param>
        /// <returns>Page info list.</returns>
        public IList<PageInfo> GetPages(IRange range = null)
        {
            // With no argument the context's own print ranges are used; otherwise the passed
            // range's areas are used.
            IList<CellRange> rangesList = GetPrintRanges(range);
            logger.LogDebug("Count of print ranges: " + rangesList.Count.ToString());

            foreach (var rangetest in rangesList)
            {
                logger.LogDebug("Print range: " + rangetest.ToString());
            }

            if (rangesList.Count <= 0)
            {
                // An empty range list yields an empty page list, and no numbering pass runs.
                return new List<PageInfo>();
            }

            // Computed once over all ranges, so the column pass of every range reserves the same
            // header width even when ranges end on rows with different digit counts.
            double defaultRowHeaderColumnWidth = GetDefaultRowHeaderColumnWidth(rangesList);

            logger.LogDebug("defaultRowHeaderColumnWidth: " + defaultRowHeaderColumnWidth.ToString(CultureInfo.InvariantCulture));

            IList<PageInfo> list = new List<PageInfo>();
            foreach (CellRange printRange in rangesList)
            {
                // The row pass gets 0.0 because PaginateSection computes its own row-header
                // allowance for rows; only the column pass uses the shared width.
                List<cis> titleRowsBreakList = this.PaginateSection<cis>(_pageSetupContext, printRange, 0.0, isRow: true);
                List<cit> titleColumnsBreakList = this.PaginateSection<cit>(_pageSetupContext, printRange, defaultRowHeaderColumnWidth, isRow: false);
                // The flag is true only for DownThenOver, which makes BuildPageInfos emit all row
                // bands of one column band before moving to the next column band.
                auj.b<PageInfo>(list, BuildPageInfos(titleRowsBreakList, titleColumnsBreakList, _pageSetupContext.h.PageSetup.Order == Order.DownThenOver));
                // This runs inside the loop, so each pass renumbers the whole accumulated list;
                // after the last range every page carries its final number, with PageCount equal
                // to the total list size.
                SetPageNumbers(list, null, null);
            }

            logger.LogDebug("Count of pages: " + list.Count.ToString());

            return list;
        }

        /// <summary>
        /// Get the max row end of the print ranges.
        /// </summary>
        /// <param name="rangesList">Print range list.</param>
        /// <returns>The max row end.</returns>
        public int GetTotalEnd(IList<CellRange> rangesList)
        {
            // Starts at 0, so an empty list returns 0; ranges with g + i of 10 and 25 return 25.
            int num = 0;
            foreach (CellRange range in rangesList)
            {
                num = Math.Max(range.g + range.i, num);
            }

            return num;
        }

        public IList<CellRange> GetPrintRanges(IRange range = null)
        {
            IList<CellRange> list = new List<CellRange>();
            if (range == null)
            {
                // The null case reads the context's own list through n().
                list = _pageSetupContext.n();
            }
            else
            {
                // The range must be a TableBodyRange; for any other IRange the as-cast yields null
                // and reading bt_ throws a NullReferenceException.
                list = (range as TableBodyRange).bt_;
            }

            // When k is false, j is overwritten with the largest g + i over the returned ranges.
            if (!_pageSetupContext.k)
            {
                _pageSetupContext.j = GetTotalEnd(list);
            }

            return list;
        }

        /// <summary>
        /// Calculate the constant width of row number column.
        /// </summary>
        /// <param name="rangesList">Print rang list.</param>
        /// <returns>The width of Row number column.</returns>
        public double GetDefaultRowHeaderColumnWidth(IList<CellRange> rangesList)
        {
            // Starting at 1 means an empty list still gets the 3-digit minimum below.
            int num = 1;
            foreach (CellRange ranges in rangesList)
            {
                num = Math.Max(num, ranges.g + ranges.i);
            }

            // Digit count of the largest g + i, at least 3; 42 gives 3 and 12345 gives 5.
            int num2 = Math.Max(num.ToString().Length, 3);
            // Width is digits times af(OutputFormat.Pdf) plus 4/11 of bf(0).nqu.r; for 5 digits
            // that is 5 * af(...) + 0.3636... * r.
            return (double)num2 * _pageSetupContext.g.h.af(OutputFormat.Pdf) + 4.0 / 11.0 * _pageSetupContext.g.h.bf(0).nqu.r;
        }

        /// <summary>
        /// Update page number of pages. Must be called after SetPages.
        /// </summary>
        /// <param name="pages">Page info list of one workbook.</param>
        /// <param name="firstPageNumber">If null, section display should use sheet setting.</param>
        /// <param name="pagecount">Total page count. If null, the count of pages is used.</param>
        public static void SetPageNumbers(IList<PageInfo> pages, int? firstPageNumber, int? pagecount)
        {
            // Tracks worksheets whose FirstPageNumber has already been applied, so the restart
            // happens only at the first page met for each sheet.
            HashSet<WorkbookContext> sheetSet = new HashSet<WorkbookContext>();

            //print operation(including print preview) should use the sheet page number setting.
            int currentPageNumber = 0;
            // An explicit firstPageNumber starts the sequence there and is never overridden per
            // sheet; null starts at 1 until a sheet setting replaces it.
            int fpn = firstPageNumber == null ? 1 : (int)firstPageNumber;
            for (int i = 0; i < pages.Count; i++)
            {
                bool isOddPage = false;
                bool isEvenPage = false;
                // currentPageNumber stays 0, so parity comes from the list index alone: index 0 is
                // the first page, and indexes 1, 3, 5 (page positions 2, 4, 6) count as even; the
                // other indexes fall through to the odd settings.
                if (currentPageNumber + i == 0) //0base, means the first page.
                {
                    isOddPage = true;
                }
                else if ((currentPageNumber + i + 1) % 2 == 0)
                {
                    isEvenPage = true;
                }

                PageInfo page = pages[i];
                WorkbookContext s = (WorkbookContext)page.PageContent.Range.Worksheet;
                IPageSetup ps = s.PageSetup;

                #region set the page number of the first page for the worksheet

                if (firstPageNumber == null)
                {
                    // The restart needs zq to exist with n set, and it happens once per sheet;
                    // later pages of the same sheet keep counting from the restarted value.
                    if (s.ca_.zl.zq != null && s.ca_.zl.zq.n && !sheetSet.Contains(s))
                    {
                        sheetSet.Add(s);

                        fpn = ps.FirstPageNumber;
                    }
                }

                #endregion

                // Post-increment gives this page the current number and advances the counter for
                // the next page.
                page.PageNumber = fpn++;
                // With no explicit count, every page reports the size of the whole list, which may
                // span several sheets.
                page.PageCount = pagecount == null ? pages.Count: (int)pagecount;

                WorkbookContext sheet = page.PageContent.Range.Worksheet as WorkbookContext;
                // The first-page settings win over even-page settings; because parity is taken
                // from the list position, the page at index 0 uses the first-page settings even
                // when its sheet restarts at another FirstPageNumber.
                if (ps.DifferentFirstPageHeaderFooter && isOddPage)
                {
                    //pageNumber 1, 0base 0
                    page.PageSettings = sheet.cv(PageType.FirstPage);
                }
                else if (ps.OddAndEvenPagesHeaderFooter && isEvenPage)
                {
                    //pageNumber 2, 0base 1
                    page.PageSettings = sheet.cv(PageType.EvenPage);
                }
                else
                {
                    page.PageSettings = sheet.cv(PageType.OddPage);
                }
            }
        }

        private double GetZoom(CellContext resource, CellRange area, int start, int tempend, int currentStart, int currentEnd, int repeatStart2,
            int repeatEnd2, int empty, int emptyEnd, MeasuredSize pageSizeWithMargine, double defaultWidth, bool showRowHeader,
            bool showColumnHeader)
        {
            var zoom = 1.0;
            if (resource.h.PageSetup.IsPercentScale)
            {
                // A percent scale converts directly, for example a Zoom of 85 gives 0.85, and the
                // fit limits are ignored.
                zoom = resource.h.PageSetup.Zoom / 100.0;
            }
            else
            {
                // Vertical fit uses title rows as the head repeat and tail rows as the trailing
                // repeat; PaginateSection passes these in as start/tempend and
                // repeatStart2/repeatEnd2.
                var zoomVertical = GetFitScale(resource, area.g, area.g + area.i - 1, start, tempend,
                                repeatStart2, repeatEnd2, pageSizeWithMargine, defaultWidth, true, showRowHeader);

                // Horizontal fit uses title columns (currentStart/currentEnd) and tail columns
                // (empty/emptyEnd) in the same way.
                var zoomHorizontal = GetFitScale(resource, area.h, area.h + area.j - 1, currentStart, currentEnd,
                               empty, emptyEnd, pageSizeWithMargine, defaultWidth, false, showColumnHeader);

                // Starting from 1.0 means a fit scale can only shrink content, never enlarge it.
                zoom = Math.Min(zoom, Math.Min(zoomVertical, zoomHorizontal));
                // The result is floored at 0.1 before rounding, so even very large content keeps
                // at least a 10% scale.
                zoom = Math.Max(0.1, zoom);

                // Truncates to two decimals, so 0.4567 becomes 0.45 and never rounds up past the
                // fitted value.
                zoom = Math.Truncate(zoom * 100) / 100;
            }

            return zoom;
        }

        private double GetFitScale(CellContext resource, int start, int end, int titleStart, int titleEnd, int empty, int emptyEnd, MeasuredSize pageSizeWithMargine, double defaultWidth, bool isRow, bool showHeader)
        {
            cpt cpt = null;
            int fitRows = 1;
            double printSize;
            double min;
            SheetModel bp = resource.i;
            if (isRow)
            {
                cpt = bp.m;
                fitRows = resource.h.PageSetup.FitToPagesTall;

                // A FitToPagesTall of 0 puts no limit on the vertical page count, so the axis
                // keeps scale 1.0.
                if (fitRows == 0)
                {
                    return 1.0;
                }

                // The row extent is divided by _pageSetupContext.g.g even when another resource is
                // passed in; PaginateRows divides its per-page height by the same value.
                printSize = pageSizeWithMargine.jbc / _pageSetupContext.g.g;
                min = bp.s;
            }
            else
            {
                cpt = bp.n;
                fitRows = resource.h.PageSetup.FitToPagesWide;

                if (fitRows == 0)
                {
                    return 1.0;
                }

                // Columns use the raw jbb extent and reserve defaultWidth as the header allowance.
                printSize = pageSizeWithMargine.jbb;
                min = defaultWidth;
            }

            if (showHeader)
            {
                // When headings show, their allowance is taken off every page before fitting.
                printSize -= min;
            }

            double repeatWidth = 0;
            // A start or end of -1 means that repeat area is absent and adds nothing.
            if (titleStart != -1 && titleEnd != -1)
            {
                repeatWidth = cpt.e(titleStart, titleEnd);
            }

            if (empty != -1 && emptyEnd != -1)
            {
                repeatWidth += cpt.e(empty, emptyEnd);
            }

            // Despite its name, this is the e() result over the whole start..end span, passed as
            // the total length to fit.
            double zoom = cpt.e(start, end);

            // titleEnd and the tail start are passed so GetScale can tell which pages sit past the
            // title or before the tail.
            return GetScale(zoom, fitRows, titleEnd, empty, 0, repeatWidth, printSize, start, end, cpt);
        }

        private double GetScale(double length, int page, int currentEnd, int empty, int currentCount, double repeatSize, double size, int currentstart, int currenttempEnd, cpt map)
        {
            //size of each page
            double patternSize = length / page;

            // patternSize is the share of the length that each page should hold; 1000 over 2 pages
            // gives 500.
            if (currentEnd == -1)
            {
                // With no title area, if one page's extent exceeds that share (for example 600 /
                // 500 = 1.2) the content already fits unscaled and 1 is returned.
                if (size / patternSize > 1)
                {
                    return 1;
                }
            }

            int tempStart = currentstart; //page's start
            int tempEnd = currenttempEnd; // page's end
            int emptyPageCount = 0;

            double scale = 1.0;
            // Walks the requested number of pages, each time asking o() for the span that starts
            // at tempStart within patternSize.
            for (int i = 0; i < page; i++)
            {
                var range = map.o(tempStart, patternSize, false);
                tempStart = range.Item1;
                tempEnd = range.Item2;
                double tempSize = map.e(tempStart, tempEnd);

                // Counts pages that start after the title ends or end before the tail starts;
                // these pages must still carry the repeated area.
                if ((currentEnd != -1 && tempStart > currentEnd) ||
                    (empty != -1 && tempEnd < empty))
                {
                    emptyPageCount += 1;
                }

                if (tempSize < patternSize && tempEnd < currenttempEnd)
                {
                    // A page that came out short of patternSize and did not reach the last index
                    // is charged the extra b(...) amount after its end, so the scale allows for
                    // the next item spilling onto it.
                    tempSize = tempSize + map.b(map.m(tempEnd) + 1);
                }

                // The scale is the tightest page-size-to-content ratio seen; a page needing 800
                // against a size of 400 forces 0.5.
                scale = Math.Min(scale, size / tempSize);
                tempStart = tempEnd + 1;
            }

            // Stops once the count of pages needing a repeat matches the count from the previous
            // call; the first call passes 0, so a layout needing no repeats returns at once.
            if (emptyPageCount == currentCount)
            {
                return scale;
            }

            // Otherwise recurses with the length grown by one repeat size per such page, e.g. 1000
            // + 2 * 50 = 1100, and compares against the new count.
            return GetScale(length + emptyPageCount * repeatSize, page, currentEnd, empty, emptyPageCount, repeatSize,
                size, currentstart, currenttempEnd, map);
        }

        private ciu CreateRepeatRange(string address, bool isRow, cpt map)
        {
            ciu repeatRange = new ciu();
            // The cpt map is passed only for the axis being paginated; PaginateSection passes null
            // for the other axis.
            repeatRange.a(address, isRow, map);
            return repeatRange;
        }

        public List<T> PaginateSection<T>(CellContext pageSetupContext, CellRange range, double initWidthHeight, bool isRow)
        {
            // Shared holder whose Scale feeds the size selector handed to PaginateRows or
            // PaginateColumns.
            var converter = new ScaleState<T>();

            bdi pageSetting = pageSetupContext.h.PageSetup as bdi;

            var pageStyle = pageSetupContext.h.ca_;

            cpt cpt = isRow ? pageSetupContext.i.m : pageSetupContext.i.n;

            // Title and tail rows are read even for a column pass, but they get the map only when
            // isRow is true; columns follow the reverse rule.
            ciu titleStart = this.CreateRepeatRange(pageSetting.PrintTitleRows, true, isRow ? cpt : null);
            ciu titleEnd = this.CreateRepeatRange(pageSetting.PrintTailRows, true, isRow ? cpt : null);

            ciu currentStart = this.CreateRepeatRange(pageSetting.PrintTitleColumns, false, isRow ? null : cpt);
            ciu currentEnd = this.CreateRepeatRange(pageSetting.PrintTailColumns, false, isRow ? null : cpt);

            List<T> breakList = new List<T>();
            List<int> pageRangeList = new List<int>();
            // Boundaries start as the range's first index and its exclusive end (first + count);
            // each adjacent pair later becomes a segment from the first value to the second minus
            // one.
            pageRangeList.Add(isRow ? range.g : range.h);
            pageRangeList.Add(isRow ? range.g + range.i : range.h + range.j);

            // Manual positions are honoured only when scaling by percent or when the fit count on
            // this axis is 0 or less; a fit-to-pages layout ignores them.
            if (pageSetting.IsPercentScale || ((isRow ? pageSetting.FitToPagesTall : pageSetting.FitToPagesWide) <= 0))
            {
                foreach (ObjectSettings item in isRow ? pageStyle.zl.zt : pageStyle.zl.zu)
                {
                    // An entry's obs must fall strictly after the range's p (or o) bound and no
                    // later than r - 1 (or q - 1), and its b..c span must overlap the cross-axis
                    // bounds; only then does obs split the range.
                    if (item.obs > (isRow ? range.p : range.o) &&
                        item.obs <= (isRow ? range.r - 1 : range.q - 1) &&
                        item.b <= (isRow ? range.q - 1 : range.r - 1) &&
                        item.c >= (isRow ? range.o : range.p))
                    {
                        pageRangeList.Add(item.obs);
                    }
                }
            }

            // Sorting puts added positions in order; for example boundaries {0, 100} plus 40 give
            // segments 0..39 and 40..99.
            pageRangeList.Sort();

            double defaultWidth = initWidthHeight;
            if (isRow)
            {
                // Rows compute their own header allowance from the digit count of the last row
                // index, with a minimum of 3; this replaces initWidthHeight, which is 0.0 from
                // GetPages.
                int count = Math.Max((range.g + range.i - 1).ToString().Length, 3);
                defaultWidth = pageSetupContext.g.h.af(OutputFormat.Pdf) * (double)count + 4.0 / 11.0 * pageSetupContext.g.h.bf(0).nqu.r;
            }

            MeasuredSize pageSize = this.GetPrintableSize(pageSetting);
            int horizontalCentered = pageSetting.n;
            int verticalCentered = pageSetting.l;

            // horizontal is true only when the relevant setting (n for rows, l for columns) equals
            // 3; the paginators then show the header on the first band only.
            bool horizontal = isRow ? horizontalCentered == 3 : verticalCentered == 3;
            // Settings of 0 defer to the sheet view flags; see IsHeaderShown.
            bool hm = IsHeaderShown(horizontalCentered, pageStyle.SheetView.w);
            bool hez = IsHeaderShown(verticalCentered, pageStyle.SheetView.v);

            // PrintHeadings forces the header allowance on either axis, whatever the other
            // settings say.
            bool gridHorizontal = pageSetupContext.h.PageSetup.PrintHeadings || hm;
            bool gridvertical = pageSetupContext.h.PageSetup.PrintHeadings || hez;

            // Argument order pairs title and tail ranges as GetZoom expects: title rows, title
            // columns, tail rows, tail columns.
            double zoom = this.GetZoom(pageSetupContext, range, titleStart.ogv, titleStart.b, currentStart.ogv,
                currentStart.b, titleEnd.ogv, titleEnd.b, currentEnd.ogv, currentEnd.b,
                pageSize, defaultWidth, gridHorizontal, gridvertical);

            // The page extent is divided by zoom, so a 720 extent at zoom 0.5 gives room for 1440
            // of sheet content on each band.
            converter.Scale = (isRow ? pageSize.jbc : pageSize.jbb) / zoom;

            // Each boundary segment is paginated separately, so no band crosses a boundary, and
            // the results are appended in order.
            for (int i = 1; i < pageRangeList.Count; i++)
            {
                if (isRow)
                {
                    // The selector is created once and cached in the ScaleState, so later segments
                    // reuse the same delegate.
                    breakList.AddRange(this.PaginateRows(pageSetupContext, pageRangeList[i - 1], pageRangeList[i] - 1,
                    titleStart.ogv, titleStart.b, titleStart.c,
                    titleEnd.ogv, titleEnd.b, titleEnd.c, zoom, converter.RowScaleSelector ?? (converter.RowScaleSelector = converter.ScaleForRow), horizontal, hm)
                    .Cast<T>());
                }
                else
                {
                    breakList.AddRange(this.PaginateColumns(pageSetupContext, pageRangeList[i - 1], pageRangeList[i] - 1,
                      currentStart.ogv, currentStart.b, currentStart.c,
                      currentEnd.ogv, currentEnd.b, currentEnd.c, zoom, initWidthHeight, converter.ColumnScaleSelector ?? (converter.ColumnScaleSelector = converter.ScaleForColumn), horizontal, hez)
                      .Cast<T>());
                }
            }

            return breakList;
        }

        private bool IsHeaderShown(int centerType, bool checkIsNotExistValue)
        {
            // A value of 0 falls back to the sheet view flag; otherwise only 2 or 3 show the
            // header, so 1 hides it.
            if (centerType == 0)
            {
                return checkIsNotExistValue;
            }
            else
            {
                return centerType == 2 || centerType == 3;
            }
        }

        private List<cis> PaginateRows(CellContext resource, int startRow, int endRow,
            int repeatHeaderStart, int repeatHeaderEnd, double repeatHeaderSize, int repeatTailStart, int repeatTailEnd, double repeatTailSize, double zoom, Func<int, double> GetRowHeight, bool horizontal, bool showRowHeader)
        {
            // Header height reserved on bands that show the row header.
            double width = resource.i.s;

            cpt rm = resource.i.m;

            List<cis> rows = new List<cis>();

            int currentRow = startRow;

            // The selector returns the same value for any index, so the size per band is computed
            // once and divided by the same g.g factor as in GetFitScale.
            double rowSum = GetRowHeight(rows.Count) / _pageSetupContext.g.g;
            // Keeps the header state of the first band after showRowHeader is switched off below.
            bool startColumnHeader = showRowHeader;

            while (currentRow <= endRow)
            {
                double sizeInPage = rowSum;
                double gridSize = 0;
                if (showRowHeader)
                {
                    gridSize = width;//with column number's size
                    sizeInPage -= gridSize;
                }

                // If either repeat area, or both together, leaves no room for body rows,
                // pagination cannot make progress, so it throws instead of looping.
                if (repeatHeaderSize >= sizeInPage || repeatTailSize >= sizeInPage || (repeatHeaderSize + repeatTailSize) >= sizeInPage)
                {
                    System.InvalidOperationException exception = new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.ResourceStrings.ExceptionPDFRepeatHeightTooLarge2);
                    logger.LogError(exception, "Vertical paginate failed.");

                    throw exception;
                }

                cis pagelist = new cis();
                pagelist.n = resource;
                pagelist.w = showRowHeader;
                pagelist.x = startColumnHeader;
                pagelist.o = resource.h;
                double endSize = sizeInPage;
                double repeatStart = 0;
                if (repeatHeaderStart >= 0)
                {
                    // Once past the title rows, the whole title is repeated on this band.
                    if (currentRow > repeatHeaderEnd)
                    {
                        repeatStart = repeatHeaderSize;
                        pagelist.p = repeatHeaderStart;
                        pagelist.q = repeatHeaderEnd;
                    }
                    else if (currentRow > repeatHeaderStart)
                    {
                        // When the band starts inside the title, only the title rows already
                        // printed (repeatHeaderStart..currentRow-1) are repeated, measured with
                        // e(); a band starting at or before the title start reserves nothing.
                        repeatStart = rm.e(repeatHeaderStart, currentRow - 1);

                        pagelist.p = repeatHeaderStart;
                        pagelist.q = currentRow - 1;
                    }

                    endSize -= repeatStart;
                }

                // Asks o() for the rows from currentRow that fit in the remaining size.
                var range2 = rm.o(currentRow, endSize, false);

                // An Item1 of -1, or one past the segment end, means no further band can start, so
                // pagination ends.
                if (range2.Item1 == -1 || range2.Item1 > endRow)
                {
                    break;
                }

                //When the page does not reach the repeated tail area, reserve space for it.
                if (repeatTailStart >= 0 && Math.Min(endRow, range2.Item2) < repeatTailEnd)
                {
                    // The tail is reserved, and the band is measured again with less room, only
                    // when this band would end before the tail's last row.
                    repeatStart += repeatTailSize;

                    pagelist.r = repeatTailStart;
                    pagelist.s = repeatTailEnd;

                    endSize -= repeatTailSize;
                    range2 = rm.o(currentRow, endSize, false);

                    if (range2.Item1 == -1 || range2.Item1 > endRow)
                    {
                        break;
                    }
                }

                pagelist.t = range2.Item1;
                // The band end is clamped to the segment end so rows of the next segment are never
                // pulled in.
                pagelist.u = Math.Min(endRow, range2.Item2);

                pagelist.v = zoom;

                rows.Add(pagelist);

                // The next band starts just after this one, so bands tile the segment without gaps
                // or overlap.
                currentRow = pagelist.u + 1;

                // When horizontal is set, only the first band keeps the header; x keeps the first
                // band's original value.
                if (showRowHeader & horizontal)
                {
                    showRowHeader = false;
                }
            }

            return rows;
        }

        private List<cit> PaginateColumns(CellContext resource, int start, int end,
            int repeatHeaderStart,
            int repeatHeaderEnd,
            double repeatHeaderSize, int repeatTailStart, int repeatTailEnd, double repeatTailSize, double zoom, double commonRepeatHeaderWidth,
            Func<int, double> GetColumnWidth, bool horizontal, bool showHeader)
        {
            // Mirrors PaginateRows for columns, with the differences noted below.
            cpt cm = resource.i.n;

            List<cit> cols = new List<cit>();

            int startCol = start;

            // Unlike the row path, the selector value is used without dividing by g.g.
            double colSum = GetColumnWidth(cols.Count);
            bool startRowHeader = showHeader;

            while (startCol <= end)
            {
                double sizeInPage = colSum;
                double gridSize = 0;

                if (showHeader)
                {
                    gridSize = commonRepeatHeaderWidth;
                    sizeInPage -= gridSize;
                }

                // Throws when the repeated title or tail columns leave no room for body columns.
                if (repeatHeaderSize >= sizeInPage || repeatTailSize >= sizeInPage || repeatHeaderSize + repeatTailSize >= sizeInPage)
                {
                    System.InvalidOperationException exception = new System.InvalidOperationException(GrapeCity.Documents.Excel.Resources.ResourceStrings.ExceptionPDFRepeatWidthTooLarge2);
                    logger.LogError(exception, "Horizontal paginate failed.");

                    throw exception;
                }

                cit pagelist = new cit();
                pagelist.o = resource;
                // The reserved header width is stored on the band, and it stays 0 on bands without
                // the header.
                pagelist.x = gridSize;
                pagelist.y = showHeader;
                pagelist.z = startRowHeader;
                pagelist.p = resource.h;

                double repeatStart = 0;
                double endSize = sizeInPage;
                if (repeatHeaderStart >= 0)
                {
                    if (startCol > repeatHeaderEnd)
                    {
                        repeatStart = repeatHeaderSize;
                        pagelist.q = repeatHeaderStart;
                        pagelist.r = repeatHeaderEnd;
                    }
                    else if (startCol > repeatHeaderStart)
                    {
                        repeatStart = cm.e(repeatHeaderStart, startCol - 1);

                        pagelist.q = repeatHeaderStart;
                        pagelist.r = startCol - 1;
                    }

                    endSize -= repeatStart;
                }

                // Same title and tail reservation as rows: the whole title once past it, a partial
                // title when starting inside it, and the tail only when the band ends before it.
                var range2 = cm.o(startCol, endSize, false);

                if (range2.Item1 == -1 || range2.Item1 > end)
                {
                    break;
                }

                //When the page does not reach the repeated tail area, reserve space for it.
                if (repeatTailStart >= 0 && Math.Min(end, range2.Item2) < repeatTailEnd)
                {
                    repeatStart += repeatTailSize;

                    pagelist.s = repeatTailStart;
                    pagelist.t = repeatTailEnd;

                    endSize -= repeatTailSize;
                    range2 = cm.o(startCol, endSize, false);

                    if (range2.Item1 == -1 || range2.Item1 > end)
                    {
                        break;
                    }
                }

                pagelist.u = range2.Item1;
                pagelist.v = Math.Min(end, range2.Item2);

                pagelist.w = zoom;

                cols.Add(pagelist);

                // The next band starts right after the clamped end of this one.
                startCol = pagelist.v + 1;

                // After the first band, the header is dropped when horizontal is set.
                if (showHeader & horizontal)
                {
                    showHeader = false;
                }
            }

            return cols;
        }

        /// <summary>
        /// Get the sheet page list by start, end pos.
        /// </summary>
        /// <param name="rows">Row break info.</param>
        /// <param name="cols">Col break info.</param>
        /// <param name="horizontal">Order of the print is horizontal first. </param>
        /// <returns>page list.</returns>
        public List<PageInfo> BuildPageInfos(IList<cis> rows, IList<cit> cols, bool horizontal)
        {
            // Produces one page per row band and column band pair; for example 3 row bands and 2
            // column bands give 6 pages.
            List<PageInfo> pages = new List<PageInfo>();

            if (horizontal)
            {
                // Column-major order: for each column band, every row band is emitted before
                // moving right.
                for (int j = 0; j < cols.Count; j++)
                {
                    for (int i = 0; i < rows.Count; i++)
                    {
                        // Every row band and column band must refer to the same worksheet object,
                        // or building fails with an exception.
                        if (!cols[j].p.Equals(rows[i].o))
                        {
                            System.InvalidOperationException exception = new System.InvalidOperationException("Error on getSheetPages.");
                            logger.LogError(exception, "Get sheet pages failed.");

                            throw exception;
                        }
                        pages.Add(new PageInfo()
                        {
                            PageContent = new PageContentInfo(rows[i], cols[j]),
                        });
                    }
                }
            }
            else
            {
                // Row-major order: for each row band, every column band is emitted before moving
                // down.
                for (int i = 0; i < rows.Count; i++)
                {
                    for (int j = 0; j < cols.Count; j++)
                    {
                        if (!cols[j].p.Equals(rows[i].o))
                        {
                            System.InvalidOperationException exception = new System.InvalidOperationException("Error on getSheetPages.");
                            logger.LogError(exception, "Get sheet pages failed.");

                            throw exception;
                        }

                        pages.Add(new PageInfo()
                        {
                            PageContent = new PageContentInfo(rows[i], cols[j]),
                        });
                    }
                }
            }

            // With no pages, rows[0] would not exist, so the method returns before the trimming
            // and range steps.
            if (pages.Count <= 0)
            {
                return pages;
            }

            // Trailing pages are trimmed only when the sheet sets no print area, title rows or
            // title columns.
            if (string.IsNullOrEmpty(rows[0].o.PageSetup.PrintArea) &&
                string.IsNullOrEmpty(rows[0].o.PageSetup.PrintTitleRows) &&
                string.IsNullOrEmpty(rows[0].o.PageSetup.PrintTitleColumns))
            {
                // Drops pages from the end until one whose range passes _pageSetupContext.m; pages
                // before that one are kept even if they would fail the same test.
                while (pages.Count > 0)
                {
                    PageInfo p = pages[pages.Count - 1];
                    if (_pageSetupContext.m(p.PageContent.Range))
                    {
                        break;
                    }
                    else
                    {
                        pages.RemoveAt(pages.Count - 1);
                    }
                }
            }

            var printPageRange = ParsePageRange(rows[0].o.PageSetup.PrintPageRange);
            if (printPageRange != null && printPageRange.Count > 0)
            {
                // When a page range is given, every page is flagged first and only the listed
                // pages are then cleared.
                for (int i = 0; i < pages.Count; i++)
                {
                    pages[i].f = true;
                }
                for (int i = 0; i < printPageRange.Count; i++)
                {
                    // Listed numbers are 1-based; 0 is skipped, and because the list is sorted,
                    // the first number past the page count ends the loop. For "2-3" on 5 pages,
                    // indexes 1 and 2 end up false and the rest true.
                    int index = printPageRange[i] - 1;
                    if (index < 0)
                    {
                        continue;
                    }
                    if (index >= pages.Count)
                    {
                        break;
                    }
                    pages[index].f = false;
                }
            }

            return pages;
        }

        private List<int> ParsePageRange(string optionValue)
        {
            // An empty option, or any invalid piece, yields null, which BuildPageInfos treats as
            // "no page range".
            if (string.IsNullOrEmpty(optionValue))
            {
                return null;
            }

            if (!IsValidPageRange(optionValue))
            {
                return null;
            }

            // A set removes duplicates, so "1,1-3" gives 1, 2, 3 once each.
            HashSet<int> pages = new HashSet<int>();
            string[] pageArray = optionValue.Split(',');
            foreach (string pageNumber in pageArray)
            {
                string number = pageNumber.Trim();
                // Empty pieces such as the middle of "1,,3" pass validation and are skipped here.
                if (string.IsNullOrEmpty(number))
                {
                    continue;
                }

                Match match = pagesRegex.Match(number);

                int start = -1;
                int end = -1;
                // A group that is empty stays at -1; digits too large for int make int.Parse
                // throw, and that piece is logged and skipped.
                if (match.Groups[OPTION_START].Success && !string.IsNullOrEmpty(match.Groups[OPTION_START].Value))
                {
                    try
                    {
                        start = int.Parse(match.Groups[OPTION_START].Value);
                    }
                    catch (Exception e)
                    {
                        logger.LogDebug(e, "Parse Error on getPageRange.");

                        continue;
                    }
                }
                if (match.Groups[OPTION_END].Success && !string.IsNullOrEmpty(match.Groups[OPTION_END].Value))
                {
                    try
                    {
                        end = int.Parse(match.Groups[OPTION_END].Value);
                    }
                    catch (Exception e)
                    {
                        logger.LogDebug(e, "Parse Error on getPageRange.");

                        continue;
                    }
                }

                // Without a hyphen, only a positive single number is added, so "0" is ignored.
                if (number.IndexOf('-') < 0)
                {
                    if (start > 0)
                    {
                        pages.Add(start);
                    }
                }
                else if (start >= 0 && end >= 0)
                {
                    // A range needs both ends; "5-3" counts down and adds 5, 4, 3, while "3-" or
                    // "-5" leave one end at -1 and add nothing.
                    int direction = end >= start ? 1 : -1;
                    int value = start;
                    while (value != end)
                    {
                        pages.Add(value);
                        value += direction;
                    }
                    pages.Add(end);
                }
            }

            // Sorting ascending is what allows BuildPageInfos to stop at the first number past the
            // page count.
            var pageList = pages.ToList();
            pageList.Sort();

            return pageList;
        }

        private bool IsValidPageRange(string optionValue)
        {
            // Reports valid for an empty option, though ParsePageRange returns null before calling
            // it in that case.
            if (string.IsNullOrEmpty(optionValue))
            {
                return true;
            }
            string[] pages = optionValue.Split(',');
            if (pages.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < pages.Length; i++)
            {
                string number = pages[i].Trim();
                // Every trimmed piece must match the pattern, so one bad piece such as "a" rejects
                // the whole option.
                if (!pagesRegex.IsMatch(number))
                {
                    return false;
                }
            }
            return true;
        }

        private Regex pagesRegex
        {
            get
            {
                if (this._pagesRegex == null)
                {
                    // Built on first use: optional digits, an optional hyphen with optional spaces
                    // around it, then optional digits. "7", "2 - 4" and "" all match, while
                    // "1-2-3" does not.
                    this._pagesRegex = new Regex(string.Format(CultureInfo.InvariantCulture, @"^(?<{0}>[0-9]*)\s*[-]?\s*(?<{1}>[0-9]*)$", OPTION_START, OPTION_END), RegexOptions.CultureInvariant);
                }

                return this._pagesRegex;
            }
        }

        #endregion

        /// <summary>
        /// Gives a constant size per index: ScaleForRow and ScaleForColumn both return Scale, which
        /// PaginateSection sets before the selectors are used.
        /// </summary>
        private sealed class ScaleState<T>
        {
            public double Scale;
            public Func<int, double> RowScaleSelector;
            public Func<int, double> ColumnScaleSelector;

            internal double ScaleForRow(int index)
            {
                return Scale;
            }

            internal double ScaleForColumn(int index)
            {
                return Scale;
            }
        }
    }

    /// <summary>
    /// The resource for calculating zoom.
    /// </summary>
    internal class PageLayoutProvider : brt
    {
        /// <summary>
        /// Measures through the renderer with one fixed font info, given at construction.
        /// </summary>
        private readonly ICellRenderer resource;
        private readonly CellFontInfo format;

        public PageLayoutProvider(ICellRenderer resource, CellFontInfo format)
        {
            this.resource = resource;
            this.format = format;
        }

        public double PrintableWidth
        {
            get
            {
                // Both printable properties call ct with the same format fields and read different
                // components of the result.
                return resource.ct(format.nqm, format.r, format.h, format.i).jbb;
            }
        }

        public double PrintableHeight
        {
            get
            {
                return resource.ct(format.nqm, format.r, format.h, format.i).jbc;
            }
        }

        /// <summary>
        /// Always false for this provider.
        /// </summary>
        public bool IsScalingDisabled
        {
            get
            {
                return false;
            }
        }

        public double GetWidthOf(string text)
        {
            // Measures text by calling cu with the stored format and reading the jbb component of
            // the result.
            var cs = resource.cu(text, format, null, false, 0, null);
            return cs.jbb;
        }

        public MeasuredSize GetPageSize(string text)
        {
            return resource.cu(text, format, null, false, 0, null);
        }

        public double GetWidthOf(ny text)
        {
            // Copies ly characters out through wt into a new buffer, then measures them as a plain
            // string.
            char[] buf = new char[text.ly];
            text.wt(buf);
            return GetWidthOf(new string(buf));
        }
    }

    /// <summary>
    /// Checking if cell is an entity by miscellaneous functions.
    /// </summary>
    internal static class RichValueHelper
    {
        const string InnerID_LinkedEntity2FormattedNumber = "_formattednumber";
        const string InnerID_LinkedEntity2Core = "_linkedentity2core";
        const string InnerID_LinkedEntityCore = "_linkedentitycore";
        const string InnerID_LinkedEntity2 = "_linkedentity2";
        const string InnerID_WebImage = "_webimage";

        const int EntityServiceId_HealthPhysicsEntityService = 805306368;

        /// <summary>
        /// Each check compares the cell's d?.e identifier case-insensitively; a null d gives null,
        /// which never equals a constant, so the check returns false.
        /// </summary>
        internal static bool IsFormattedNumber(CellValue2 cell)
        {
            return String.Equals(cell.d?.e, InnerID_LinkedEntity2FormattedNumber, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsLinkedEntity2(CellValue2 cell)
        {
            // Besides the identifier, the cell must carry a %EntityServiceId property whose value
            // converts to EntityServiceId_HealthPhysicsEntityService.
            if (!String.Equals(cell.d?.e, InnerID_LinkedEntity2, StringComparison.OrdinalIgnoreCase)) return false;
            object value;
            CustomProperty2 uv;
            if (!cell.b("%EntityServiceId", out uv, out value)) return false;

            if (Convert.ToInt32(value) == EntityServiceId_HealthPhysicsEntityService)
                return true;

            return false;
        }

        internal static bool IsLinkedEntityCore(CellValue2 cell)
        {
            // Either of two core identifiers counts as a linked entity core.
            return String.Equals(cell.d?.e, InnerID_LinkedEntity2Core, StringComparison.OrdinalIgnoreCase) ||
                String.Equals(cell.d?.e, InnerID_LinkedEntityCore, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool IsWebImage(CellValue2 cell)
        {
            return String.Equals(cell.d?.e, InnerID_WebImage, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool TryGetWebImage(CellValue2 cell, out WebImageValue info)
        {
            // info is null whenever false is returned.
            info = null;
            if (!IsWebImage(cell))
            {
                return false;
            }

            object obj;
            CustomProperty2 iuservalue;
            // A web image without a WebImageIdentifier property is rejected; the identifier is
            // then unboxed as int, so it must be stored as an int.
            if (!cell.b("WebImageIdentifier", out iuservalue, out obj))
            {
                return false;
            }

            object obj2;
            // CalcOrigin and ComputedImage are optional and default to 0 and false.
            bool flag = cell.b("CalcOrigin", out iuservalue, out obj2);
            object obj3;
            bool computedImage = cell.b("ComputedImage", out iuservalue, out obj3);

            //the ID of the web image
            info = new WebImageValue()
            {
                i = ((int)obj),
                j = (flag ? Convert.ToInt32(obj2) : 0),
                k = (computedImage ? ((bool)obj3) : false)
            };
            //the sizing of the web image if set
            object obj4;
            // Sizing, height and width are set only when present; the nullable height and width
            // otherwise keep their defaults.
            if (cell.b("ImageSizing", out iuservalue, out obj4))
            {
                info.l = Convert.ToInt32(obj4);
            };
            //the height of the web image if set
            object obj5;
            if (cell.b("ImageHeight", out iuservalue, out obj5))
            {
                info.m = new Double?(Convert.ToDouble(obj5));
            }
            //the width of the web image if set
            object obj6;
            if (cell.b("ImageWidth", out iuservalue, out obj6))
            {
                info.n = new Double?(Convert.ToDouble(obj6));
            };
            return true;
        }

        internal static string GetIconName(CellValue2 cell)
        {
            object value;
            CustomProperty2 uv;
            // Returns the _Icon property cast to string, or an empty string when the property is
            // absent.
            if (cell.b("_Icon", out uv, out value))
            {
                return (string)value;
            }


            return string.Empty;
        }
    }

    /// <summary>
    /// Stacks a page's row blocks top to bottom: the title rows if any, then the body rows, then
    /// the tail rows if any.
    /// </summary>
    internal class PageRowsLayout : LayoutBase
    {
        public PageRowsLayout(CellContext resource, PageContentInfo p)
        {
            TableBodyRange r = (p.Range as TableBodyRange);

            int r1 = r.Row;
            int r2 = r.LastRow;

            // One row header width, from p.f, is applied to every block.
            double rowHeaderWidth = p.f(resource);

            List<cps[]> data = new List<cps[]>();

            // A TitleRowStart of -1 (any negative value) means there is no title block; tail rows
            // follow the same rule.
            if (p.TitleRowStart >= 0)
            {
                data.Add(GetRowLines(resource, p.TitleRowStart, p.TitleRowEnd));
            }

            data.Add(GetRowLines(resource, r1, r2));

            if (p.TailRowStart >= 0)
            {
                data.Add(GetRowLines(resource, p.TailRowStart, p.TailRowEnd));
            }

            LayoutRows(resource, data.ToArray(), rowHeaderWidth);
        }

        private cps[] GetRowLines(CellContext resource, int lineStart, int lineEnd)
        {
            // Converts the first row and the row after the last through m.m; subtracting 1 from
            // the second gives an inclusive end.
            int start = resource.i.m.m(lineStart);
            int end = resource.i.m.m(lineEnd + 1) - 1;

            cps[] data = resource.i.m.g(start, end);

            return data;
        }

        public void LayoutRows(CellContext resource, cps[][] rows, double width)
        {
            // Clears any earlier blocks, so calling this again rebuilds the layout instead of
            // appending.
            i.Clear();

            double listY = 0;
            foreach (cps[] row in rows)
            {
                // Null entries are skipped without adding height.
                if (row != null)
                {
                    cnv block = new cnv();
                    block.a(resource, row, width);
                    block.k = listY;
                    this.i.Add(block);

                    // Each block's offset is the total height of the blocks above it; with a title
                    // of 30 and a body of 400, the body sits at 30 and a tail at 430.
                    listY += this.GetTotalHeight(row);
                }
            }
            // m holds the stacked total and l the shared row header width.
            this.m = listY;
            this.l = width;
        }

        /// <summary>
        /// Adds up the b value of every line in the block.
        /// </summary>
        private double GetTotalHeight(cps[] linelist)
        {
            double rSum = 0;
            foreach (cps lineinfo in linelist)
            {
                rSum += lineinfo.b;
            }

            return rSum;
        }
    }

    /// <summary>
    /// Draws the outline of the current selection and shades the parts of the selection outside the
    /// active cell.
    /// </summary>
    internal class SelectionBorderLayout : LayoutBase
    {
        readonly CellContext resource;

        CellRange area;
        CellRange range;

        readonly bool isOnlyWorksheetRow;

        public SelectionBorderLayout(CellContext resource, bool wordSheetModel, CellRange area, CellRange range)
        {
            this.isOnlyWorksheetRow = wordSheetModel;
            // Sets b to false and f to true on the base layout.
            this.b = false;
            this.f = true;

            this.resource = resource;
            this.area = area;
            this.range = range;
        }

        protected override void BuildSelectionBorder()
        {
            base.BuildSelectionBorder();

            // Only the first area of the selection is outlined, even when the selection has
            // several areas.
            CellRange newArea = (resource.h.Selection as TableBodyRange).bt_[0];
            RectF selectionRect = resource.i.m(newArea);
            RectF cellRect = resource.i.k(resource.h.ActiveCell.Row, resource.h.ActiveCell.Column, this.isOnlyWorksheetRow);

            // Both rects are shifted by the negated origin of range, so drawing is relative to
            // that range's top-left.
            double left = resource.i.n.j(range.h);
            double top = resource.i.m.j(range.g);

            selectionRect.a(-left, -top);
            cellRect.a(-left, -top);

            DeferredTransform drawList = new DeferredTransform();

            //outline for active cell
            selectionRect.g(0.5);
            // Two outlines are drawn around the selection, a 2-wide one and then a 1-wide one,
            // with g applied to the rect before each step.
            drawList.Children.Add(new BorderCommand(selectionRect, ColorValue.bq, 2));
            selectionRect.g(-1.5);
            drawList.Children.Add(new BorderCommand(selectionRect, ColorValue.ey, 1));
            selectionRect.g(-0.5);
            cellRect.g(-0.5);

            // The cell rect is reduced through e against the selection rect before the shading
            // strips are measured.
            cellRect = cellRect.e(selectionRect);

            //back
            ColorValue gray = ColorValue.d(0x80, 0x80, 0x80, 0x80);

            //left
            if (cellRect.e > selectionRect.e)
            {
                // Left strip: spans from the selection's left edge to the cell's left edge, over
                // the full selection height.
                RectF pr = new RectF(selectionRect.e, selectionRect.g, cellRect.e - selectionRect.e, selectionRect.jbg);

                drawList.Children.Add(new PathShape(pr, gray, null));
            }
            //right
            if (cellRect.f < selectionRect.f)
            {
                // Right strip: spans from the cell's right edge to the selection's right edge,
                // over the full selection height.
                RectF pr = new RectF(cellRect.f, selectionRect.g, selectionRect.f - cellRect.f, selectionRect.jbg);

                drawList.Children.Add(new PathShape(pr, gray, null));
            }
            //top
            if (cellRect.g > selectionRect.g)
            {
                // The top and bottom strips take the cell's width only, so they do not overlap the
                // side strips.
                RectF pr = new RectF(cellRect.e, selectionRect.g, cellRect.jbf, cellRect.g - selectionRect.g);

                drawList.Children.Add(new PathShape(pr, gray, null));
            }
            //bottom
            if (cellRect.h < selectionRect.h)
            {
                RectF pr = new RectF(cellRect.e, cellRect.h, cellRect.jbf, selectionRect.h - cellRect.h);

                drawList.Children.Add(new PathShape(pr, gray, null));
            }

            // The finished command list is stored in fq_; an active cell that fills the whole
            // selection leaves only the two outlines.
            fq_ = drawList;
        }
    }
}
