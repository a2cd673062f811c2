/*
 * Measures cell text to produce per-index sizes for auto-fitting, writes those sizes into the
 * sheet's span stores, and also holds lazily created sheet collections, sheet-name checks,
 * unique-name generation and in-place sorting of a cell block. ApplyScope dispatches to
 * AutoFitColumns and SortRanges, which first build statistics with GetSumStatistic or
 * GetRangeStatistics. Those resolve styles once for the union of the requested ranges, then
 * measure each qualifying cell through the ExportConfig text measurer. ToPoints,
 * MeasureWrappedWidth and AdjustForZoom turn raw widths into character units. SortRange validates
 * a block, gets a permutation from bkk and replays it across the listed cell stores before
 * refreshing layout and the formula cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel;

internal partial class Worksheet : SheetBase, IWorksheet2, IRangeHost, IWorksheetContext, IDrawingHost, IDrawingHost2, FilterContext
{
    #region Fields&Publics

    #region Managed Objects

    #endregion Managed Objects

    #region Attached Objects

    #endregion

    #region Serialize

    private bool fitToPage = true;

    private bool autoCalculate = true;

    private bool showColumnOutline = true;

    private Visibility sheetVisibility = Visibility.Visible;
    #endregion Serialize

    #region Managed Object

    public oh formatOptions = new oh();

    public hw layoutState = new hw();

    public Dictionary<string, int> nameIndexMap = new Dictionary<string, int>();

    internal List<string> pendingNames = new List<string>();

    private int selectedIndex = -1;

    Dictionary<string, object> customData = new Dictionary<string, object>();

    public Dictionary<string, byte[]> binaryParts = new Dictionary<string, byte[]>();

    public List<cfi> formatItems = new List<cfi>();

    public List<cfo> outlineItems = new List<cfo>();

    private double defaultColumnWidth = 20d;

    /// <summary>
    /// Backs DefaultColumnWidth2, not a row-height property, despite the field name.
    /// </summary>
    private double defaultRowHeight2 = 40d;
    #endregion Managed Object
    #endregion Fields&Publics

    #region Columns

    /// <summary>
    /// Has no field of its own: reads and writes go straight to the shared RowSpans store.
    /// </summary>
    public double ColumnWidth
    {
        get { return RowSpans.ah; }
        set { RowSpans.ah = value; }
    }
    #endregion

    #region Style

    public double ColumnOffset
    {
        get { return RowSpans.af; }
        set { RowSpans.af = value; }
    }

    #endregion

    #region Formatting/AutoFit

    public double ColumnPadding
    {
        get { return RowSpans.ag; }
        set { RowSpans.ag = value; }
    }
    #endregion

    #region Autofit

    /// <summary>
    /// Also returned by MeasureTextHeight for short, non-justified text, so changing it changes
    /// what autofit writes for those cells.
    /// </summary>
    public double RowHeight
    {
        get { return ColumnSpans.af; }
        set { ColumnSpans.af = value; }
    }

    public double DefaultColumnWidth
    {
        get { return defaultColumnWidth; }
        set { defaultColumnWidth = value; }
    }
    /// <summary>
    /// Reads and writes defaultRowHeight2, which starts at 40, not defaultColumnWidth.
    /// </summary>
    public double DefaultColumnWidth2
    {
        get { return defaultRowHeight2; }
        set { defaultRowHeight2 = value; }
    }

    public bool RowHidden
    {
        get { return ColumnSpans.am; }
        set { ColumnSpans.am = value; }
    }

    #endregion

    #region Internal

    #region CRUD
    public bool HasCustomRows
    {
        get { return ColumnSpans.ac; }
    }

    public bool HasComments
    {
        get { return RowSpans.ac; }
    }

    #endregion

    /// <summary>
    /// Does nothing until a layout engine exists; when one does, aog(true) runs before aoh.
    /// </summary>
    public void RefreshLayout2()
    {
        if (layoutEngine != null)
        {
            layoutEngine.aog(true);
            layoutEngine.aoh();
        }
    }

    public AutoFilterSheet Pictures
    {
        // Created as bjm on first access; later reads return the same instance.
        get { if (autoFilterSheet == null) autoFilterSheet = new bjm(); return autoFilterSheet; }
    }

    /// <summary>
    /// Creates the table collection on first access, bound to this sheet and the book's shared
    /// style object that Context also returns. Pivots.dc runs on every read, not only the first.
    /// </summary>
    public TableCollection Drawings
    {
        get
        {
            if (tables == null)
                tables = new dbq(this, this.Book.kr.sy.up) { e = this };
            this.Pivots.dc();
            return tables;
        }
    }

    public CalcInfo Hyperlinks
    {
        get
        {
            if (null == calcInfo)
            {
                // Built with the same book-level style object as the table collection and kept for
                // later reads.
                calcInfo = new azf(this, this.Book.kr.sy.up) { e = this };
            }
            return calcInfo;
        }
    }

    /// <summary>
    /// Shares the columnWidths field with IDrawingHost.lo, so whichever is read first creates the
    /// single bip instance.
    /// </summary>
    public ColumnWidths2 Controls
    {
        get
        {
            if (null == columnWidths)
            {
                columnWidths = new bip(this);
            }
            return columnWidths;
        }
    }

    /// <summary>
    /// Shares the rowHeights field with IDrawingHost.lp; either accessor may create the bjb
    /// instance.
    /// </summary>
    public RowHeights2 Buttons
    {
        get
        {
            if (rowHeights == null)
            {
                rowHeights = new bjb(this);
            }
            return rowHeights;
        }
    }

    evp IDrawingHost.lo
    {
        get
        {
            if (null == columnWidths)
            {
                columnWidths = new bip(this);
            }

            // The as cast yields null if the stored instance does not implement evp.
            return columnWidths as evp;
        }
    }

    evq IDrawingHost.lp
    {
        get
        {
            if (rowHeights == null)
            {
                rowHeights = new bjb(this);
            }

            // The as cast yields null if the stored instance does not implement evq.
            return rowHeights as evq;
        }
    }

    #endregion Internal

    #region TEMP

    public TableStyleSheet Context
    {
        get { return this.Book.kr.sy.up; }
    }
    #endregion

    #region Sheet-level

    #region Formatting

    /// <summary>
    /// Created as td on first access and cached in cellStorage.
    /// </summary>
    public IDataValidation Charts
    {
        get
        {
            if (cellStorage == null)
                cellStorage = new td(this);
            return cellStorage;
        }
    }

    /// <summary>
    /// Created as fe on first access, given this sheet, the book's kr object and the book itself;
    /// SortRange calls di on it after reordering cells.
    /// </summary>
    public FormulaCache Cache2
    {
        get
        {
            if (drawingHost == null)
            {
                drawingHost = new fe(this, this.Book.kr, this.Book);
            }
            return drawingHost;
        }
    }

    #endregion

    #region Selection

    /// <summary>
    /// Created as DrawingHost on first access and cached in charts.
    /// </summary>
    public ChartCollection DrawingCollection
    {
        get
        {
            if (charts == null)
                charts = new DrawingHost();
            return charts;
        }
    }

    #endregion
    #endregion

    #region Formatting

    /// <summary>
    /// Column scope only fits through AutoFitColumns and Row scope only through SortRanges; any
    /// other scope runs both, AutoFitColumns first. scaleToFit is passed only to SortRanges.
    /// </summary>
    public void ApplyScope(IList<CellRange> items, SelectionScope axis, bool scaleToFit)
    {
        if (axis == SelectionScope.Column)
        {
            AutoFitColumns(items);
        }
        else if (axis == SelectionScope.Row)
        {
            this.SortRanges(items, scaleToFit);
        }
        else
        {
            AutoFitColumns(items);
            this.SortRanges(items, scaleToFit);
        }
    }

    /// <summary>
    /// An empty list returns at once. Each entry from GetSumStatistic has its value capped at 255
    /// before being written through RowSpans.ak and flagged through RowSpans.ba; a measured 300 is
    /// written as 255.
    /// </summary>
    private void AutoFitColumns(IList<CellRange> addresses)
    {
        if (addresses.Count == 0)
            return;

        foreach (PositionEntry<double> pair in this.GetSumStatistic(addresses))
        {
            var width = pair.jbt;
            var maxWidth = 255.0;
            if (width > maxWidth)
                width = maxWidth;
            RowSpans.ak(pair.jbr, pair.d, width);
            RowSpans.ba(pair.jbr, pair.d, true);
        }
    }

    /// <summary>
    /// The requested addresses are merged into one CellRange3 and combined with the data used
    /// range, so ComputeStyles runs once for all of them. For each index the value kept is the
    /// largest measured width among the cells walked. An index is recorded only when that maximum
    /// is above zero, so rows whose cells are all empty or skipped are absent from the result.
    /// </summary>
    public AnchorCollection<double> GetSumStatistic(IList<CellRange> addresses)
    {
        var usedRange = GetUsedRange(UsedRangeType.Data);

        //并集区域
        var unionRange = new CellRange3();
        foreach (var a in addresses)
            unionRange.o(a);
        unionRange.q(usedRange);

        var areaStyleInfos = ComputeStyles(unionRange, true, true, true, true, true, true);
        var result = new AnchorCollection<double>();
        foreach (var address in addresses)
        {
            // Each address goes through e with the used range before its cells are walked.
            address.e(usedRange);

            for (int row = address.h; row < address.h + address.j; row++)
            {
                double maxWidth = 0.0;
                // This scaled screen height is passed to the number formatter as its width
                // argument.
                double padding = GetScaledHeight(RenderTarget.Screen, row);
                for (var col = address.g; col < address.g + address.i; col++)
                {
                    double width;
                    CellStyle style = areaStyleInfos.b(col, row);
                    string format = style.nqz;
                    // Cells with no format string are formatted with the General format.
                    if (string.IsNullOrEmpty(format))
                        format = "General";

                    int numberColorScheme;
                    var text = FormatCellText(GetCellValue(col, row, false, true), format, padding, out numberColorScheme);
                    bool hasHorizentalIndent = IsJustified(style);
                    int indentValue = style.nqx == null ? 0 : style.nqx.non;

                    var csytCell = GetRangeAt(col, row);
                    // Empty text and cells whose GetRangeAt result reports j greater than 1
                    // contribute nothing to the maximum.
                    if (string.IsNullOrEmpty(text) || csytCell.j > 1)
                        continue;

                    // A non-negative index that Book.aj.f accepts selects the rich-text path,
                    // where the runs from Book.aj.d are measured together with the text.
                    var index = Pivots.bp(col, row);
                    var font = style.nqu;
                    if (index >= 0 && this.Book.aj.f(index))
                    {
                        var runs = this.Book.aj.d(index);
                        if (!hasHorizentalIndent)
                        {
                            width = MeasureTextWidth(text, font, indentValue, runs);
                            // The larger of the plain measure and the run-based measure from
                            // MeasureCellWidth wins, so only runs wider than their base text can
                            // raise the width.
                            width = Math.Max(width, MeasureCellWidth(col, row, index, text, numberColorScheme, font, indentValue, runs));
                        }
                        else
                        {
                            width = MeasureWrappedWidth(col, text, font, indentValue, runs, GetCellFont(col, row, index));
                            // A justified cell whose wrapped width is below the value already
                            // stored for this index is skipped, so it cannot lower the maximum.
                            if (RowSpans.@as.b(row) > width)
                                continue;
                        }
                    }
                    else if (!hasHorizentalIndent)
                    {
                        // When the formula cache entry for the cell has npg set, two characters
                        // are prepended and numberColorScheme grows by 2, so MeasureSubstring's
                        // leading measure covers them too.
                        if (this.drawingHost.dg(col, row).npg != null)
                        {
                            text = "00" + text;
                            numberColorScheme += 2;
                        }
                        width = MeasureTextWidth(text, font, indentValue);
                        width = Math.Max(width, MeasureCellWidth(col, row, index, text, numberColorScheme, font, indentValue));
                    }
                    else
                    {
                        width = MeasureWrappedWidth(col, text, font, indentValue, defaultFontStyle: GetCellFont(col, row, index));
                        if (RowSpans.@as.b(row) > width)
                            continue;
                    }

                    if (width > maxWidth)
                        maxWidth = width;
                }

                if (maxWidth > 0)
                    result.j(row, maxWidth, true);
            }
        }

        return result;
    }

    /// <summary>
    /// Shape, sparkline, web image and CellValue2 values, like null, format to empty text. Errors
    /// use their error text. Zero doubles are blanked when SheetView.j is false. A TryGetValue hit
    /// skips the formatter. numberColorScheme stays 0 on every early return and otherwise comes
    /// from the formatter's aks.
    /// </summary>
    string FormatCellText(
        object val,
        string format,
        double colWidth,
        out int numberColorScheme)
    {
        numberColorScheme = 0;
        if (val == null || val is ShapeValue || val is SparklineBase
            || val is WebImageValue || val is CellValue2)
            return string.Empty;

        if (val is CalcError)
            return ErrorText.a((CalcError) val);

        if (val is double && (double) val == 0 && !SheetView.j)
            return string.Empty;

        string result;
        if (TryGetValue(format, val, out result))
            return result;
        var formatter = Book.ask(format);
        result = formatter.akr(val, colWidth);
        numberColorScheme = formatter.aks(val);

        return result;
    }

    /// <summary>
    /// Measures with the book's ExportConfig, takes the jbb dimension of the result and converts it
    /// with ToPoints, adding the indentation.
    /// </summary>
    double MeasureTextWidth(string text, FontFormat clip, int indentation, List<CommentItem> runs = null)
    {
        var size = ((ExportConfig)Book.kw).cu(text, clip, runs, false, 0d, null);
        return ToPoints(size.jbb, indentation);
    }

    /// <summary>
    /// Returns 0 unless IsCjkCulture holds, index is non-negative and CellFlags.aok is set for the
    /// cell. It also needs a Book.ak entry with a non-empty run list b. The text used is that
    /// entry's a, else Book.aj.e(index), else the displayed value. Valid runs are sorted by start b
    /// and then end c. When the entry's c exists with c.c equal to 0 the runs are summed inline by
    /// MeasureRunsPlain, otherwise MeasureRuns takes a maximum. The width of the leading
    /// numberColorScheme characters is added before conversion.
    /// </summary>
    double MeasureCellWidth(
        int col,
        int row,
        int index,
        string value,
        int numberColorScheme,
        FontFormat clip,
        int indentation,
        List<CommentItem> runs = null)
    {
        if (!IsCjkCulture() || index < 0 || !CellFlags.aok(col, row))
            return 0d;

        var exCsyt = Book.ak.a(index);
        if (exCsyt == null || exCsyt.b == null || exCsyt.b.Count == 0)
            return 0d;

        var text = string.IsNullOrEmpty(exCsyt.a) ? Book.aj.e(index) : exCsyt.a;
        if (string.IsNullOrEmpty(text))
            text = value;
        if (string.IsNullOrEmpty(text))
            return 0d;

        var sortedCsytIndexRun = exCsyt.b
            .Where(x => IsValidRun(x, text.Length))
            .OrderBy(x => x.b)
            .ThenBy(x => x.c)
            .ToList();
        if (sortedCsytIndexRun.Count == 0)
            return 0d;

        var defaultFontStyle = ResolveDefaultFont(exCsyt);
        double result = exCsyt.c != null && (int)exCsyt.c.c == 0
            ? MeasureRunsPlain(text, defaultFontStyle, sortedCsytIndexRun)
            : MeasureRuns(text, clip, defaultFontStyle, sortedCsytIndexRun, runs);
        result += MeasureSubstring(value, numberColorScheme, clip);
        return ToPoints(result, indentation);
    }

    /// <summary>
    /// Measures only the first zerorsd characters, clamped to the string length: zerorsd 5 on "abc"
    /// measures "abc", and zero or less returns 0.
    /// </summary>
    double MeasureSubstring(string val, int zerorsd, FontFormat clip)
    {
        if (zerorsd <= 0)
            return 0;

        var rsdStart = Math.Min(zerorsd, val.Length);
        var text = val.Substring(0, rsdStart);
        return MeasureText(text, clip);
    }

    /// <summary>
    /// A run counts only when its text, in the default font, is wider than the base segment from b
    /// to c that it sits over. The result is the largest of base-prefix width plus run text width;
    /// with prefix 30 and run 14 over a base of 10 the candidate is 44. If no run is wider than its
    /// base, 0 is returned.
    /// </summary>
    double MeasureRuns(string text, FontFormat clip, FontFormat defaultfontstyle, IEnumerable<PhoneticRun> types, List<CommentItem> runs)
    {
        var width = 0d;
        foreach (var i in types)
        {
            var start = (int)i.b;
            var len = (int)i.c - (int)i.b;
            var widthA = MeasureSegment(text, clip, start, len, runs);
            var widthB = MeasureText(i.a, defaultfontstyle);
            if (widthB <= widthA) continue;
            var indent = MeasureSegment(text, clip, 0, start, runs);
            width = Math.Max(width, indent + widthB);
        }
        return width;
    }

    /// <summary>
    /// Runs must come sorted, because rstart only moves forward to each run's end. The base text
    /// between runs is added, then each run's text in place of the base it covers, then any tail.
    /// For a 6-character value and one run over 2 to 4, the width is base(0,2) plus run text plus
    /// base(4,2).
    /// </summary>
    double MeasureRunsPlain(string val, FontFormat clip, IEnumerable<PhoneticRun> types)
    {
        var width = 0d;
        var rstart = 0;
        foreach (var i in types)
        {
            var start = (int)i.b;
            var end = i.c;
            if (start > rstart)
                width += MeasureSegment(val, clip, rstart, start - rstart);
            width += MeasureText(i.a, clip);
            rstart = (int)end;
        }
        if (rstart < val.Length)
            width += MeasureSegment(val, clip, rstart, val.Length - rstart);
        return width;
    }

    #region RSD2Geo

    /// <summary>
    /// Rejects null runs, empty run text, empty or reversed ranges, bounds beyond int.MaxValue
    /// (they are cast to int later) and ends past the text; b 2, c 5 passes for length 5 but not
    /// for length 4.
    /// </summary>
    private static bool IsValidRun(PhoneticRun a, int b)
    {
        if (a == null || string.IsNullOrEmpty(a.a) || a.c <= a.b || a.c > int.MaxValue || a.b > int.MaxValue)
            return false;
        return a.c <= b;
    }

    /// <summary>
    /// True only when Book.Culture is set and either its ck or cq flag is set; this gates
    /// MeasureCellWidth and GetCellFont.
    /// </summary>
    private bool IsCjkCulture()
    {
        var cul = this.Book.Culture;
        return cul != null && (cul.ck || cul.cq);
    }

    /// <summary>
    /// The font index comes from exCsyt.c.a when present and within int range, otherwise from
    /// FilterInfo.b when FilterInfo exists. A missing or out-of-range index falls back to entry 0,
    /// so the book's font list must not be empty. The chosen entry's Clone result is returned.
    /// Culture-specific defaults are applied only when there is no exCsyt.c and no index was found.
    /// </summary>
    private FontFormat ResolveDefaultFont(StringItem exCsyt)
    {
        var defaultFonts = this.Book.kr.sy.uh;

        var defaultFontIndex = -1;
        var oInfo = exCsyt != null && exCsyt.c != null;
        if (oInfo && exCsyt.c.a <= int.MaxValue)
        {
            defaultFontIndex = (int)exCsyt.c.a;
        }
        else if (FilterInfo != null)
        {
            defaultFontIndex = FilterInfo.b;
        }
        var defaultFontStyle = (defaultFontIndex >= 0 && defaultFontIndex < defaultFonts.Count)
            ? defaultFonts[defaultFontIndex].Clone() : defaultFonts[0].Clone();

        if (!oInfo && defaultFontIndex < 0)
        {
            ApplyDefaultFont(defaultFontStyle);
        }

        return defaultFontStyle;
    }

    /// <summary>
    /// Zero or negative lengths measure as 0. With runs, only the parts overlapping start to
    /// start+len are measured along with the substring; if none overlap, or runs is null, a plain
    /// MeasureText is used.
    /// </summary>
    private double MeasureSegment(string text, FontFormat clip, int start, int len, List<CommentItem> runs = null)
    {
        if (len <= 0)
            return 0;
        var value = text.Substring(start, len);
        if (runs != null)
        {
            var slice = SliceRuns(runs, start, len);
            if (slice.Count > 0)
                return ((ExportConfig)this.Book.kw).cu(value, clip, slice, false, 0d, null).jbb;
        }
        return MeasureText(value, clip);
    }

    /// <summary>
    /// Walks runs while tracking each run's offset in the joined text. Null or empty runs are
    /// skipped without moving the offset, and the walk stops at the first run starting at or past
    /// the end. For runs "ab" and "cdef" with start 1 and len 3 the result holds "b" and "cd".
    /// </summary>
    private static List<CommentItem> SliceRuns(List<CommentItem> runs, int start, int len)
    {
        var result = new List<CommentItem>();
        var end = start + len;
        int sum = 0;
        foreach (var fi in runs)
        {
            if (fi == null || string.IsNullOrEmpty(fi.noh))
                continue;
            var run = fi.noh;
            var from = sum;
            var to = sum + run.Length;
            if (to <= start)
            {
                sum = to;
                continue;
            }
            if (from >= end)
                break;
            var bgn = Math.Max(start, from);
            var eff = Math.Min(end, to);
            var fragment = run.Substring(bgn - from, eff - bgn);
            result.Add(CloneRun(fi, fragment));
            sum = to;
        }
        return result;
    }

    /// <summary>
    /// Copies f, g and h as they are and noi through its Clone, keeping null as null, with the text
    /// replaced by the fragment.
    /// </summary>
    private static CommentItem CloneRun(CommentItem baseFont, string text)
    {
        return new CommentItem()
        {
            noh = text,
            noi = baseFont.noi == null ? null : baseFont.noi.Clone(),
            f = baseFont.f,
            g = baseFont.g,
            h = baseFont.h
        };
    }

    /// <summary>
    /// Leaves the font unchanged when there is no culture or when none of co, cp or cq is set.
    /// Otherwise the first matching flag sets a fixed face name, size r, nqn, charset f and the
    /// minor theme font.
    /// </summary>
    private void ApplyDefaultFont(FontFormat fs)
    {
        var cul = this.Book.Culture;
        if (cul == null)
            return;
        if (cul.co)
        {
            fs.nqm = "游ゴシック";
            fs.r = 6;
            fs.nqn = 2;
            fs.f = 128;
            fs.g = ThemeFont.Minor;
        }
        else if (cul.cp)
        {
            fs.nqm = "等线";
            fs.r = 9;
            fs.nqn = 2;
            fs.f = 134;
            fs.g = ThemeFont.Minor;
        }
        else if (cul.cq)
        {
            fs.nqm = "맑은 고딕";
            fs.r = 8;
            fs.nqn = 2;
            fs.f = 129;
            fs.g = ThemeFont.Minor;
        }
    }

    /// <summary>
    /// Empty text is 0; otherwise this is the jbb dimension of an ExportConfig measure with no
    /// runs.
    /// </summary>
    double MeasureText(string text, FontFormat clip)
    {
        if (string.IsNullOrEmpty(text)) return 0;
        return ((ExportConfig)this.Book.kw).cu(text, clip, null, false, 0d, null).jbb;
    }
    #endregion RSD2Geo

    /// <summary>
    /// Returns indentation plus width divided by the PDF character width. For example, character
    /// width 7, indentation 2 and width 35 give (14 + 35) / 7 = 7 before AdjustForZoom.
    /// </summary>
    double ToPoints(double width, int indentation)
    {
        var charWidth = MeasureWidth(RenderTarget.Pdf);
        var chs = (charWidth * indentation + width) / charWidth;
        return AdjustForZoom(chs);
    }

    /// <summary>
    /// Uses the size stored for col in ColumnSpans as the available height. One line is taken as
    /// 1.3 times the text's jbc, plus 1.5 times the default font's r when one is given. The floor
    /// of available over line height, at least 1, sets how many lines share the width. Available 60
    /// and jbc 15 give lines of 19.5, so 3 lines, and a width of 90 counts as 30 per line.
    /// </summary>
    double MeasureWrappedWidth(
        int col,
        string value,
        FontFormat font,
        int indentation,
        List<CommentItem> runs = null,
        FontFormat defaultFontStyle = null)
    {
        var size = ((ExportConfig)Book.kw).cu(value, font, runs, false, 0d, null);
        var rowHeight = ColumnSpans.@as.b(col);
        var rowHeightTemplate = size.jbc * 1.3;
        if (defaultFontStyle != null)
            rowHeightTemplate += defaultFontStyle.r * 1.5;
        var multi = (int) Math.Floor(rowHeight/rowHeightTemplate);
        multi = multi < 1 ? 1 : multi;
        var charWidth = MeasureWidth(RenderTarget.Pdf);

        var chs = (charWidth * indentation + size.jbb / multi) / charWidth;
        return AdjustForZoom(chs);
    }

    /// <summary>
    /// Only when Book.wf equals iz.Csyt is the width increased by itself divided by the screen
    /// character width; otherwise it is returned unchanged.
    /// </summary>
    private double AdjustForZoom(double width)
    {
        if (Book.wf == iz.Csyt)
            width += width / MeasureWidth(RenderTarget.Screen);
        return width;
    }
    /// <summary>
    /// False whenever CellStoreAccess.zq is null; otherwise zq's v flag.
    /// </summary>
    public bool HasData()
    {
        return CellStoreAccess.zq != null && CellStoreAccess.zq.v;
    }

    /// <summary>
    /// False whenever CellStoreAccess.zq is null; otherwise zq's u flag.
    /// </summary>
    public bool IsProtected()
    {
        return CellStoreAccess.zq != null && CellStoreAccess.zq.u;
    }

    public void SortRanges(IList<CellRange> items, bool scaleToFit = false)
    {
        if (items.Count == 0)
            return;

        var an = this.GetRangeStatistics(items, scaleToFit);
        foreach (var pair in an.Item1)
        {
            ColumnSpans.@as.w(pair.jbr, pair.d, pair.jbt);
            ColumnSpans.ar(pair.jbr, pair.d);
            if (scaleToFit && an.Item2.b(pair.jbr))
                ColumnSpans.ay.p(pair.jbr, pair.d);
            else
                ColumnSpans.ay.y(pair.jbr, pair.d);
        }
        ApplyRangeStyle(an.Item1.at(), true, ChangeOptions.Resize);
    }

    /// <summary>
    /// True when the alignment exists and either its noo flag is set or the horizontal or vertical
    /// alignment is Distributed or Justify.
    /// </summary>
    private bool IsJustified(CellStyle formatting)
    {
        return formatting.nqx != null && (formatting.nqx.noo || formatting.nqx.nol == HorizontalAlignment.Distributed
           || formatting.nqx.nol == HorizontalAlignment.Justify || formatting.nqx.nom == VerticalAlignment.Distributed
           || formatting.nqx.nom == VerticalAlignment.Justify);
    }

    /// <summary>
    /// Returns two collections keyed the same way: the largest measured value per index, and
    /// whether the cell giving that value had a span j greater than 1. Addresses whose s flag is
    /// set after clipping are skipped. Display texts are read once per address into a grid indexed
    /// from the address origin.
    /// </summary>
    public Tuple<AnchorCollection<double>, AnchorCollection<bool>> GetRangeStatistics(IList<CellRange> items, bool scaleToFit = false)
    {
        var usedRange = GetUsedRange(UsedRangeType.Data);

        //並集区域
        var unionRange = new CellRange3();
        foreach (var a in items)
            unionRange.o(a);

        var areaStyleInfos = ComputeStyles(unionRange, true, true, true, true, true, true);

        var vs = new AnchorCollection<double>();
        var we = new AnchorCollection<bool>();

        foreach (var address in items)
        {
            address.e(usedRange);
            if (address.s)
                continue;

            var texts = GetDisplayTextGrid(address.g, address.h, address.i, address.j);

            for (var row = address.g; row < address.g + address.i; row++)
            {
                double maxCached = 0;
                var w = false;
                for (var col = address.h; col < address.h + address.j; col++)
                {
                    var text = texts[row - address.g][col - address.h];
                    var cell = GetRangeAt(row, col);
                    // Only the top-left cell of a span gets its CellFormats entry; others see null
                    // and so never take the f path.
                    var formatting = row == cell.g && col == cell.h ? CellFormats.e.c(row, col) : null;
                    // Cells whose format bh is "11", "12" or "13" are measured even with empty
                    // text, through MeasureJustifiedWidth.
                    var f = formatting != null && (formatting.bh == "11" || formatting.bh == "12" || formatting.bh == "13");
                    if (!f && string.IsNullOrEmpty(text))
                        continue;

                    if (cell.i > 1)
                        continue;

                    var index = Pivots.bp(row, col);

                    var zbn = areaStyleInfos.b(row, col);
                    // Cells whose alignment has a non-zero g are left out of the measurement
                    // entirely.
                    if (zbn.nqx != null && zbn.nqx.g != 0)
                        continue;
                    var font = zbn.nqu;

                    var type = GetCellInfo(row, col);
                    var hasHorizentalIndent = IsJustified(zbn)
                        && type != CellInfo.Logical && type != CellInfo.Number && type != CellInfo.Error;
                    // Without scaleToFit, justified cells spanning more than one in the j
                    // direction are skipped.
                    if (!scaleToFit && cell.j > 1 && hasHorizentalIndent)
                        continue;

                    // A formula returning a bool, error or any numeric type is measured as
                    // non-justified even under a justified style.
                    if (type == CellInfo.Formula)
                    {
                        var value = GetCellValue(row, col, false, true);
                        if (value is bool || value is CalcError
                            || value is int || value is double
                            || value is short || value is sbyte
                            || value is long || value is uint
                            || value is ushort || value is byte
                            || value is ulong || value is float || value is decimal)
                        {
                            hasHorizentalIndent = false;
                        }
                    }

                    // indent starts as the width available to the text. Justified cells sum the
                    // non-hidden PDF widths of their span, or of the following empty
                    // CenterContinuous cells, or of their own cell plus none. col then jumps to
                    // the last covered column so those cells are not measured again. A cell at 4
                    // with j of 3 sums columns 4 to 6 and resumes at 7.
                    double indent = 0;
                    CellStyle lastXfi = zbn;
                    if (hasHorizentalIndent)
                    {
                        var maxColumn = col;
                        if (cell.j > 1)
                        {
                            maxColumn += cell.j;
                        }
                        else if (lastXfi.nqx != null && lastXfi.nqx.nol == HorizontalAlignment.CenterContinuous)
                        {
                            while (lastXfi.nqx != null && lastXfi.nqx.nol == HorizontalAlignment.CenterContinuous)
                            {
                                maxColumn++;
                                lastXfi = areaStyleInfos.b(row, maxColumn);
                                // Extension stops at a null style or a non-empty cell, and that
                                // stopping cell is left out of the sum because the range ends
                                // before maxColumn.
                                if (lastXfi == null || GetCellInfo(row, maxColumn) != CellInfo.Empty)
                                    break;
                            }
                        }
                        else
                        {
                            maxColumn++;
                        }

                        for (var i = col; i < maxColumn; i++)
                        {
                            var hidden = RowSpans.az(i, 1);
                            if (hidden != true)
                                indent += RowSpans.am(RenderTarget.Pdf, i, false);
                        }
                        col = maxColumn - 1;
                    }
                    else
                        indent += RowSpans.am(RenderTarget.Pdf, col, false);

                    if (zbn.nqx != null && zbn.nqx.non > 0)
                    {
                        // Each indent level removes one PDF character width from the available
                        // width.
                        indent -= MeasureWidth(RenderTarget.Pdf) * zbn.nqx.non;
                    }

                    double width_2;
                    if (f)
                    {
                        width_2 = this.MeasureJustifiedWidth(formatting, font, indent);
                    }
                    else if (index >= 0 && this.Book.aj.f(index))
                    {
                        var runs = this.Book.aj.d(index);
                        width_2 = MeasureTextHeight(text, font, indent, hasHorizentalIndent, runs, GetCellFont(row, col, index));
                    }
                    else
                    {
                        width_2 = MeasureTextHeight(text, font, indent, hasHorizentalIndent, null, GetCellFont(row, col, index));
                    }

                    if (width_2 > maxCached)
                    {
                        maxCached = width_2;
                        w = cell.j > 1;
                    }
                }

                if (maxCached > 0)
                {
                    vs.j(row, maxCached, true);
                    we.j(row, w, true);
                }
            }
        }
        return new Tuple<AnchorCollection<double>, AnchorCollection<bool>>(vs, we);
    }

    /// <summary>
    /// Returns 0 when TextLayoutHelper reports 0. Otherwise it adds a third of the font's line
    /// height and divides by 0.96, or by 1 when Book.kx exists with its b flag set.
    /// </summary>
    double MeasureJustifiedWidth(AutoIo.Styles.CellStyle formatting, FontFormat font, double indent)
    {
        var charWidth = (Book.kx == null || !Book.kx.b) ? 0.96f : 1f;
        var sxWidth = ((ExportConfig)this.Book.kw).ct(font.nqm, font.r, font.h, font.i).jbc / 3d;
        var val1 = TextLayoutHelper.ComputeHeight(formatting, (ExportConfig)this.Book.kw, font, indent);
        if (val1 == 0)
            return 0;
        else
            return (val1 + sxWidth) / charWidth;
    }

    /// <summary>
    /// Carriage returns are removed first, and the remaining text must be non-empty because Last is
    /// read from it. A trailing newline adds one more font line height. Non-justified text
    /// measuring 11 or less returns the sheet's RowHeight. All other cases add a third of the line
    /// height and divide by 0.96 or 1, as in MeasureJustifiedWidth.
    /// </summary>
    double MeasureTextHeight(string text, FontFormat font, double indent, bool hasHorizentalIndent, List<CommentItem> runs = null, FontFormat defaultFontStyle = null)
    {
        var charWidth = (Book.kx == null || !Book.kx.b) ? 0.96f : 1f;
        text = text.Replace("\r", "");
        var textWidthSize = ((ExportConfig)this.Book.kw).cu(text, font, runs, false, hasHorizentalIndent ? indent : 0d, defaultFontStyle);
        var sxSize = ((ExportConfig)this.Book.kw).ct(font.nqm, font.r, font.h, font.i);
        var sxWidth = sxSize.jbc / 3;
        var textWidth = textWidthSize.jbc;
        if (text.Last().Equals('\n'))
        {
            textWidth += sxSize.jbc;
        }
        if (!hasHorizentalIndent)
        {
            if (textWidth <= 11)
                return this.RowHeight;
            else
                return (textWidth + sxWidth) / charWidth;
        }
        else
            return (textWidth + sxWidth) / charWidth;
    }

    /// <summary>
    /// Same gate as MeasureCellWidth: null unless the culture check passes, index is non-negative
    /// and CellFlags.aok is set; otherwise the font is resolved from the Book.ak entry.
    /// </summary>
    private FontFormat GetCellFont(int col, int row, int index)
    {
        if (!IsCjkCulture() || index < 0
            || !CellFlags.aok(col, row))
            return null;
        return ResolveDefaultFont(Book.ak.a(index));
    }

    #endregion

    /// <summary>
    /// Backed by dirtyFlag.
    /// </summary>
    public bool ShowFormulas { get => dirtyFlag; set => dirtyFlag = value; }

    #region IFormattable

    /// <summary>
    /// Reads and writes go straight to Pivots.dp.
    /// </summary>
    public CellRange3 Selection2
    {
        get => Pivots.dp;

        set => Pivots.dp = value;
    }

    /// <summary>
    /// A null name starts from "field 1". Filter items from every sheet in the book are gathered,
    /// then the name is incremented while any item's y, or a bwl item's c.y, equals it. The loop
    /// ends only after a full pass finds no match, so with "field 1" and "field 2" taken the result
    /// is "field 3".
    /// </summary>
    public string GetHyperlinkTarget(string name)
    {
        if (name == null)
            name = "field 1";

        var items = new List<CellDataType>();
        foreach (Worksheet sheet in Book.al)
        {
            var filters = sheet.Filters.e;
            foreach (int key in filters.c.e())
            {
                var item = filters.a(key);
                if (item == null)
                    continue;

                items.Add(item);
            }
        }

        while (true)
        {
            bool any = false;

            foreach (var w in items)
            {
                bool xxTable = false;
                if (w is bwl)
                {
                    xxTable = ((bwl)w).c.y == name;
                }

                if (w.y == name || xxTable)
                {
                    any = true;
                    name = this.IncrementName(name);
                }
            }

            if (!any)
                break;
        }

        return name;
    }

    /// <summary>
    /// A numeric tail after the last space is incremented, so "Sales 9" becomes "Sales 10".
    /// Anything else gets " 1" appended: "Sales" and "Sales x" become "Sales 1" and "Sales x 1". A
    /// leading or trailing space also takes the append path.
    /// </summary>
    public string IncrementName(string name)
    {
        var i = name.LastIndexOf(" ", StringComparison.Ordinal);
        if (i > 0 && i < name.Length - 1)
        {
            var tail = name.Substring(i + 1);
            var no = 0;
            if (int.TryParse(tail, out no))
            {
                no++;
                name = name.Substring(0, i) + " " + no;
            }
            else
                name = name + " 1";
        }
        else
            name = name + " 1";

        return name;
    }
    #endregion

    #region Hyperlink

    /// <summary>
    /// Created on first access; after ClearNames the next read starts a new empty set.
    /// </summary>
    public HashSet<string> Names
    {
        get
        {
            if (hiddenNames == null)
                hiddenNames = new HashSet<string>();
            return hiddenNames;
        }
    }

    public void ClearNames()
    {
        hiddenNames = null;
    }

    #endregion

    #region Ctors

    /// <summary>
    /// The parameterless constructor uses HitTestArea.Cell, stored in core.
    /// </summary>
    public Worksheet() : this(HitTestArea.Cell) { }

    public Worksheet(HitTestArea kind)
    {
        this.core = kind;
    }

    #endregion

    #region 基本API
    /// <summary>
    /// Snaps the range outward to span boundaries: o and q go through RowSpans ie and ig, p and r
    /// through ColumnSpans. The end index is taken as the last covered index plus 1, and the result
    /// is built as left, top, width, height.
    /// </summary>
    public CellRange GetUnion(CellRange range)
    {
        var from = RowSpans.ie(range.o);
        var to = RowSpans.ig(range.q - 1) + 1;
        var left = ColumnSpans.ie(range.p);
        var right = ColumnSpans.ig(range.r - 1) + 1;

        return new CellRange(left, from, right - left, to - from);
    }

    /// <summary>
    /// Snaps range through GetUnion first, then moves each edge by the ay offset between that edge
    /// and the matching edge of bounds.
    /// </summary>
    public CellRange GetIntersection(CellRange bounds, CellRange range)
    {
        range = this.GetUnion(range);

        var top = range.o + RowSpans.ay(range.o, bounds.o);
        var bottom = range.q + RowSpans.ay(range.q, bounds.q);
        var left = range.p + ColumnSpans.ay(range.p, bounds.p);
        var right = range.r + ColumnSpans.ay(range.r, bounds.r);

        return new CellRange(left, top, right - left, bottom - top);
    }
    #endregion

    #region AppendMode
    /// <summary>
    /// Cuts the text at its first NUL character, so "ab\0cd" becomes "ab"; text without one is
    /// returned as is.
    /// </summary>
    private string TruncateAtNull(string text)
    {
        var ix = text.IndexOf('\0');
        if (ix >= 0)
            return text.Substring(0, ix);
        return text;
    }

    /// <summary>
    /// Throws ArgumentException with the resource message when IsValidSheetName rejects the name.
    /// </summary>
    private void ValidateSheetName(string name)
    {
        if (!IsValidSheetName(name))
        {
            throw new ArgumentException(ResourceStrings.ExceptionInvalidSheetName2);
        }
    }

    /// <summary>
    /// Null, empty and names over 31 characters fail. So do names containing * / : ? [ \ ] and
    /// names starting or ending with an apostrophe. Book.Culture is dereferenced without a check,
    /// so it must be set. When its cg flag is on, the full-width rules for its cl language also
    /// apply.
    /// </summary>
    private bool IsValidSheetName(string name)
    {
        if (string.IsNullOrEmpty(name) || name.Length > 31)
            return false;
        var cul = Book.Culture;
        var ex = cul.cg;
        for (var i = 0; i < name.Length; i++)
        {
            switch (name[i])
            {
                case '*':
                case '/':
                case ':':
                case '?':
                case '[':
                case '\\':
                case ']':
                    return false;
            }
        }
        if (name.StartsWith("'", StringComparison.Ordinal) || name.EndsWith("'", StringComparison.Ordinal))
            return false;
        if (ex && !IsValidSheetNameForLanguage(name, cul.cl))
            return false;
        return true;
    }

    /// <summary>
    /// Rejects full-width forms of the same characters and apostrophe. The full-width yen sign and
    /// the right single quote at either end are rejected only for ja_JP.
    /// </summary>
    private static bool IsValidSheetNameForLanguage(string name, FormatContext.LanguageCodeId languageId)
    {
        for (var i = 0; i < name.Length; i++)
        {
            switch (name[i])
            {
                case '＊':
                case '／':
                case '：':
                case '？':
                case '［':
                case '＼':
                case '］':
                    return false;
                case '￥':
                    if (languageId == FormatContext.LanguageCodeId.ja_JP)
                        return false;
                    break;
            }
        }
        if (name.StartsWith("＇", StringComparison.Ordinal) || name.EndsWith("＇", StringComparison.Ordinal))
            return false;
        if (languageId == FormatContext.LanguageCodeId.ja_JP && (name.StartsWith("’", StringComparison.Ordinal) || name.EndsWith("’", StringComparison.Ordinal)))
            return false;
        return true;
    }
    #endregion AppendMode

    #region Functionality
    #region Row/Column Adding/Deleting/Operating

    /// <summary>
    /// Unless ignoreFilter is set, a range inside a filtered table throws. A merged cell along the
    /// axis only logs a warning and leaves the sheet unchanged. Validation can also throw. The
    /// permutation dg from bkk is inverted into sourceDestMap, which must see each offset in the
    /// block exactly once. Every listed store is then permuted with the same map, before layout and
    /// the formula cache are refreshed for the block.
    /// </summary>
    public void SortRange(int column, int row, int columnCount, int rowCount, AxisKind axis, bool option, bjw[] keys, bool ignoreFilter)
    {
        var r = new CellRange(column, row, columnCount, rowCount);
        if (!ignoreFilter && IsInFilteredTable(r))
            throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);

        if (IsMergedAxisCell(r, axis))
        {
            logger.LogWarning(CellOperationResources.InvalidSortReferenceMessage);

            return;
        }

        if (!ValidateSortRange(ref column, ref row, ref columnCount, ref rowCount, axis, ref keys, ignoreFilter))
            return;

        var indexConverter = GetShiftedIndices(column, row, columnCount, rowCount, axis);
        int _shifted_index, _shifting_length;
        if (axis == AxisKind.Columns)
        {
            _shifted_index = column;
            _shifting_length = columnCount;
        }
        else
        {
            _shifted_index = row;
            _shifting_length = rowCount;
        }

        var dd = new bkk(keys.Select(x => x.cw()).ToArray(), this, axis, option, column, row, columnCount, rowCount) { c = this.Book.Culture };
        var dg = dd.a(_shifted_index, _shifting_length, indexConverter);

        var sourceDestMap = new int[_shifting_length];
        // Maps each original offset to its new position: with start 10 and dg {12, 10, 11}, offset
        // 2 maps to 0, 0 to 1 and 1 to 2.
        for (int j = 0; j < _shifting_length; j++)
            sourceDestMap[dg[j] - _shifted_index] = j;

        this.Pivots.yk(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.HiddenFlags.alq(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.Tables.yk(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.CellFlags.aol(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.CellValues.alq(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.CellFormulas.alq(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.CellFormats.alq(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.Filters.alq(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);
        this.Charts2.alq(column, row, columnCount, rowCount, axis == AxisKind.Columns, sourceDestMap);

        this.Layout.js();
        this.Layout.jt(new CellRange(column, row, columnCount, rowCount));

        this.Cache2.di(column, row, columnCount, rowCount);
    }

    /// <summary>
    /// Every key's rj must be this very sheet, on either axis, or InvalidOperationException is
    /// thrown. Merged ranges not aligned with the axis throw NotSupportedException, and blocks
    /// CanMoveCells refuses throw InvalidOperationException. Otherwise it returns true without
    /// changing its ref arguments.
    /// </summary>
    private bool ValidateSortRange(ref int column, ref int row, ref int columnCount, ref int rowCount, AxisKind axis, ref bjw[] keys, bool ignoreFilter)
    {
        if (axis == AxisKind.Columns)
        {
            if (keys.Any(x => !ReferenceEquals(x.rj, this)))
                throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
        }
        else if (keys.Any(x => !ReferenceEquals(x.rj, this)))
        {
            throw new InvalidOperationException(ResourceStrings.ExceptionInvalidOperation2);
        }

        var r = new CellRange(column, row, columnCount, rowCount);
        if (!IsMergedRangeAligned(axis, r))
            throw new NotSupportedException(ResourceStrings.ExceptionNotSupportedSortMerge2);

        if (!CanMoveCells(r, axis))
            throw new InvalidOperationException(ResourceStrings.ExceptionDataPartOfArrayIsChanged2);
        return true;
    }
    #endregion

    #endregion Functionality
}
