/*
 * Turns cell values into display text and works out which cell texts may spill into neighbouring
 * cells when a block of rows is drawn. GetFormattedValues and the Format* methods pick a format
 * code from a cell's computed format, a style index or the caller. They try TryGetCellText first
 * and otherwise use the number-format cache from Charts.Options under a culture.
 * GetTextOverflowCells runs BuildBlockedRanges, then AddOverflowEntries over the edges of each
 * run, then FilterOverflowCells to keep only entries it can align. BuildRangeView assembles a
 * SheetData snapshot of formats, fills, merged cells and border lines for a range, and
 * GetColumnOutlineState fills a settings object from OutlineColumn for one index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GrapeCity.Documents.Excel;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor, IDrawingHost, ICalcHost
    {
        #region >>> Properties
        #endregion

        /// <summary>
        /// Builds a grid of c rows by d columns of display strings for the block whose top-left
        /// cell is (a, b); cell (i, j) of the grid is read at sheet position (a + i, b + j). When c
        /// or d is 0 the loops do not run and an empty list, or rows with no entries, comes back.
        /// Example: a=2, b=3, c=1, d=2 looks up formats at (2,3) and (2,4) and returns one row of
        /// two strings.
        /// </summary>
        public List<List<string>> GetFormattedValues(int a, int b, int c, int d)
        {
            List<List<string>> rows = new List<List<string>>();
            object[,] values = GetValuesArray(a, b, c, d, false);
            CalcOperand ranges = new CalcOperand();
            // The same block is wrapped in one operand so that CalculateRanges computes the format
            // of every cell in a single call instead of once per cell.
            ranges.o(new CellRange5(a, b, c, d));
            // Sheet format 0 is the fallback for positions where the computed format list holds no
            // entry.
            CellFormat4 defaultFormat = Book.GetSheetFormat(0);
            CellFormatList<CellFormat4> formats = CalculateRanges(ranges, true, true, true, true, true, true);
            for (int i = 0; i < c; i++)
            {
                List<string> line = new List<string>();
                for (int j = 0; j < d; j++)
                {
                    // A null value gives "" before any format lookup happens, so an empty cell
                    // prints as empty whatever its format code would show.
                    if (values[i, j] == null)
                    {
                        line.Add("");
                        continue;
                    }
                    CellFormat4 cellFormat = formats.b(a + i, b + j);
                    if (cellFormat == null)
                    {
                        cellFormat = defaultFormat;
                    }
                    // A missing or empty format code is treated as "General" so the formatter
                    // always gets a code.
                    string formatCode = string.IsNullOrEmpty(cellFormat.FormatCode) ? "General" : cellFormat.FormatCode;
                    line.Add(FormatWithCurrentCulture(formatCode, values[i, j]));
                }

                rows.Add(line);
            }

            return rows;
        }

        #region >>> Foramt FormatText
        /// <summary>
        /// Formats value b with format code a under the book culture, passing c on as the second
        /// argument of aki. Text from TryGetCellText wins over the formatter. FormatWithCulture
        /// differs in calling aki without c and in taking the culture from its caller.
        /// </summary>
        public string FormatValue(string a, object b, double c)
        {
            if (TryGetCellText(a, b, out var result))
            {
                return result;
            }
            NumberFormatCache options = Charts.Options;
            FormatContext culture = Book.Culture;
            return options.aky(a, culture).aki(b, c);
        }
        /// <summary>
        /// Only values for which ValueConverter.IsEmptyValue returns true are turned into text
        /// here. Array values are flattened with ArrayToString and anything else goes through
        /// Convert.ToString. The format code a is not read. If the conversion throws, the exception
        /// is swallowed, c is set to null and false is returned, so callers fall through to the
        /// number formatter.
        /// </summary>
        public bool TryGetCellText(string a, object b, out string c)
        {
            if (ValueConverter.IsEmptyValue(b))
            {
                try
                {
                    if (b != null && b.GetType().IsArray)
                    {
                        c = ArrayToString(b);
                        return true;
                    }
                    c = Convert.ToString(b);
                    return true;
                }
                catch (Exception)
                {
                }
            }

            c = null;
            return false;
        }
        /// <summary>
        /// Flattens an array into comma-separated text, recursing into nested arrays, and writes
        /// booleans in lower case. Arrays with more than one dimension are handed to
        /// AppendArrayElements. Commas are decided by whether the builder already holds text, so
        /// empty leading items vanish. Example: {1, null, 2} gives "1,,2", but {null, 1} gives "1".
        /// </summary>
        public static string ArrayToString(object a)
        {
            if (a == null)
            {
                return string.Empty;
            }
            // The cast throws when a is not an Array; TryGetCellText and the recursive calls below
            // check IsArray before calling.
            Array array = (Array)a;
            StringBuilder stringBuilder = new StringBuilder();
            if (array.Rank > 1)
            {
                int[] indices = new int[array.Rank];
                AppendArrayElements(array, indices, 0, stringBuilder);
            }
            else
            {
                for (int i = 0; i < array.Length; i++)
                {
                    object value = array.GetValue(i);
                    // A nested array that flattens to nothing adds neither text nor a comma, so
                    // {1, new object[0], 2} gives "1,2".
                    if (value != null && value.GetType().IsArray)
                    {
                        string text = ArrayToString(value);
                        if (!string.IsNullOrEmpty(text))
                        {
                            if (stringBuilder.Length > 0)
                            {
                                stringBuilder.Append(',');
                            }

                            stringBuilder.Append(text);
                        }

                        continue;
                    }
                    if (stringBuilder.Length > 0)
                    {
                        stringBuilder.Append(',');
                    }
                    if (value is bool)
                    {
                        // bool.ToString yields "True" or "False"; ToLower turns these into "true"
                        // and "false".
                        stringBuilder.Append(value.ToString().ToLower());
                    }
                    else
                    {
                        stringBuilder.Append(value?.ToString() ?? "");
                    }
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Walks a multi-dimensional array in row-major order, one recursion level per dimension. c
        /// is the dimension being stepped and b is the index vector shared by all levels. Elements
        /// are appended only at the last dimension. Example: the 2x2 array {{1,2},{3,4}} gives
        /// "1,2,3,4". Unlike the one-dimensional path, a nested array that flattens to empty text
        /// still gets its comma.
        /// </summary>
        private static void AppendArrayElements(Array a, int[] b, int c, StringBuilder d)
        {
            int length = a.GetLength(c);
            for (int i = 0; i < length; i++)
            {
                // Only slot c is written here; deeper slots are rewritten as the inner loops
                // restart, so the single index array can be reused without copying.
                b[c] = i;
                if (c == a.Rank - 1)
                {
                    if (d.Length > 0)
                    {
                        d.Append(',');
                    }
                    // GetValue takes the full index vector, which at this depth holds one valid
                    // index per dimension.
                    object value = a.GetValue(b);
                    if (value != null && value.GetType().IsArray)
                    {
                        d.Append(ArrayToString(value));
                    }
                    else if (value is bool)
                    {
                        d.Append(value.ToString().ToLower());
                    }
                    else
                    {
                        d.Append(value?.ToString() ?? "");
                    }
                }
                else
                {
                    AppendArrayElements(a, b, c + 1, d);
                }
            }
        }
        /// <summary>
        /// The format code is read from Book.Events.sr.uc at index a, then formatted with the
        /// numeric c through FormatValue.
        /// </summary>
        public string FormatStyledValue(int a, object b, double c)
        {
            string text = Book.Events.sr.uc[a].g;
            return FormatValue(text, b, c);
        }
        /// <summary>
        /// Uses the same lookup by index a as FormatStyledValue, but formats under the current book
        /// culture and without a numeric argument.
        /// </summary>
        public string FormatWithStyleIndex(int a, object b)
        {
            string text = Book.Events.sr.uc[a].g;
            return FormatWithCurrentCulture(text, b);
        }
        public string FormatWithCurrentCulture(string a, object b)
        {
            FormatContext c = Book.Culture;
            return FormatWithCulture(a, b, c);
        }
        /// <summary>
        /// Same two-step order as FormatValue: TryGetCellText first, then aky with the given
        /// culture and aki with the value alone.
        /// </summary>
        public string FormatWithCulture(string a, object b, FormatContext c)
        {
            if (TryGetCellText(a, b, out var result))
            {
                return result;
            }
            return Charts.Options.aky(a, c).aki(b);
        }
        #endregion

        /// <summary>
        /// The four ints go unchanged to ChartObjects.HasCells.
        /// </summary>
        public bool IsRangeMerged(int a, int b, int c, int d)
        {
            return ChartObjects.HasCells(a, b, c, d);
        }

        /// <summary>
        /// Returns the icon-set value for cell (a, b), or null. Indices of rules that are
        /// IconSetRule or have t set are collected first. When none qualify, null is returned
        /// without reading the cell. Otherwise only those rules are applied through AddRule to the
        /// cell's value.
        /// </summary>
        public object GetDisplayValue(int a, int b)
        {
            IList<int> arr = new List<int>();
            int count = PivotTables.Rules.Count;
            for (int i = 0; i < count; i++)
            {
                ConditionalFormat2 rule = PivotTables.Rules[i];
                if (rule is IconSetRule || rule.t)
                    arr.Add(i);
            }

            if (arr.Count == 0)
                return null;

            object obj = GetCellValue(a, b, false, true);
            ConditionalFormat xi = PivotTables.AddRule(arr, a, b, obj);
            if (xi.IconSet.HasValue)
                return xi.IconSet.Value;
            return null;
        }

        /// <summary>
        /// Finds cells in rows b through b + c - 1 whose text can run past their own column. d
        /// receives the entries from the edges of each run, e receives entries for cells with
        /// rotated alignment, and the filtered subset of d is returned. A row count of 0 or less
        /// returns an empty list at once and leaves d, e and f untouched. The blocked and shifted
        /// maps must be built before the entries are collected, because they drive which cells are
        /// visited and where spans stop.
        /// </summary>
        public List<CellFormatInfo> GetTextOverflowCells(bool a, int b, int c, List<CellFormatInfo> d, List<CellFormatInfo> e, ref bool f)
        {
            if (c <= 0)
                return new List<CellFormatInfo>();
            BuildBlockedRanges(a, b, c, out var blocked, out var shifted);
            CalcOperand rowRange = new CalcOperand();
            // The row band starts at column 0 and has 16384 columns, so the formats of every
            // column in these rows are computed.
            rowRange.o(new CellRange5(b, 0, c, 16384));
            CellFormatList<CellFormat4> formats = CalculateRanges(rowRange, true, true, true, true, true, true);
            CalcOperand centered = GetCenterContinuousRanges(formats);
            // f is handed to AddOverflowEntries as its first argument; there a true value lets
            // every run be visited whatever its stored value.
            f = !centered.j;
            AddOverflowEntries(f, shifted, centered, formats, d, e);
            return FilterOverflowCells(a, blocked, centered, d, formats);
        }
        /// <summary>
        /// Keeps only entries that can be drawn as overflow and fills in their format, font,
        /// alignment and bounds. Cells inside merged ranges are dropped, as are formats with a
        /// nonzero Alignment.g and entries with empty text. The entry fields are used as cell slots
        /// here: indentLevel is the row, borderLeft the column, borderTop the run column, and
        /// borderBottom and rotation the left and right bounds.
        /// </summary>
        List<CellFormatInfo> FilterOverflowCells(bool a, RangeMap<int> b, CalcOperand c, List<CellFormatInfo> d, CellFormatList<CellFormat4> e)
        {
            var merged = new CalcOperand();
            var mergedRanges = ChartObjects.GetMergedRanges(a);
            foreach (var item in mergedRanges)
            {
                merged.o(item);
            }
            var formats = e;
            var list = new List<CellFormatInfo>();
            foreach (var item in d)
            {
                // A one-cell range at the entry's row and column is tested against the merged
                // ranges.
                var cell = new CellRange5(item.indentLevel, item.borderLeft, 1, 1);
                if (merged.r(cell))
                {
                    continue;
                }
                var cellFormat = formats.b(item.indentLevel, item.borderLeft);
                if (cellFormat.Alignment != null && cellFormat.Alignment.g != 0.0 || string.IsNullOrEmpty(item.format))
                {
                    continue;
                }
                item.fill = cellFormat;
                item.border = cellFormat.Font;
                HorizontalAlignment horizontal = HorizontalAlignment.Left;
                VerticalAlignment vertical = VerticalAlignment.Bottom;
                bool centerContinuous = false;
                bool flag = Book.FitMode == NumbersFitMode.Overflow;
                // A default AlignmentInfo is put in place so the checks below can read alignment
                // fields without null tests.
                if (cellFormat.Alignment == null)
                {
                    cellFormat.Alignment = new AlignmentInfo();
                }
                AlignmentInfo alignment = cellFormat.Alignment;
                // Hidden is set for a number when the fit mode is not Overflow, when alignment nax
                // or f is set, or when the vertical alignment is Justify or Distributed.
                item.Hidden = item.value is double && !flag || (alignment.nax || alignment.f || alignment.nav == VerticalAlignment.Justify) || alignment.nav == VerticalAlignment.Distributed;
                // Any horizontal alignment not listed in this switch drops the entry.
                switch (alignment.nau)
                {
                    default:
                        continue;
                    // General alignment puts numbers on the right only under the Overflow fit
                    // mode; all other values go left.
                    case HorizontalAlignment.General:
                        if (item.value is double && flag)
                        {
                            horizontal = HorizontalAlignment.Right;
                        }
                        else
                        {
                            horizontal = HorizontalAlignment.Left;
                        }
                        break;
                    case HorizontalAlignment.Left:
                        horizontal = HorizontalAlignment.Left;
                        break;
                    case HorizontalAlignment.Center:
                        horizontal = HorizontalAlignment.Center;
                        break;
                    case HorizontalAlignment.Right:
                        horizontal = HorizontalAlignment.Right;
                        break;
                    case HorizontalAlignment.CenterContinuous:
                        horizontal = HorizontalAlignment.CenterContinuous;
                        centerContinuous = true;
                        break;
                }
                // Entries that are not center-continuous are also dropped when nax or f is set or
                // the vertical alignment is Justify or Distributed, matching the Hidden rules
                // above.
                if (!(centerContinuous || (!alignment.nax && !alignment.f && alignment.nau != HorizontalAlignment.Justify && alignment.nau != HorizontalAlignment.Distributed && alignment.nav != VerticalAlignment.Justify && alignment.nav != VerticalAlignment.Distributed)))
                {
                    continue;
                }
                vertical = alignment.nav;
                item.padding = alignment.naw;
                item.horizontalAlignment = horizontal;
                item.verticalAlignment = vertical;
                // Left-aligned text can only spill rightward, so it is kept only when its right
                // bound lies past its own column, and the left bound then collapses onto that
                // column. Example: borderTop 3 and rotation 7 is kept with borderBottom 3;
                // rotation 3 is dropped.
                if (horizontal == HorizontalAlignment.Left)
                {
                    if (item.rotation > item.borderTop)
                    {
                        item.borderBottom = item.borderTop;
                        list.Add(item);
                    }
                }
                else if (horizontal == HorizontalAlignment.Right)
                {
                    // Right-aligned text is the mirror case: it is kept when the left bound lies
                    // before its own column, and the right bound then collapses onto that column.
                    if (item.borderBottom < item.borderTop)
                    {
                        item.rotation = item.borderTop;
                        list.Add(item);
                    }
                }
                else
                {
                    // Center-continuous entries get their span width from FindOverflowSpan in
                    // Indent and have Shrink set; other centered entries keep their bounds
                    // unchanged.
                    if (centerContinuous)
                    {
                        var num = FindOverflowSpan(b, c, item);
                        item.Indent = num;
                        item.Shrink = true;
                    }
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// Counts columns to the right of the entry's cell until one is not inside the
        /// center-continuous ranges b, or until a.ai reports the column. The count starts at 1.
        /// Example: for a cell in column 5 where columns 6 and 7 are center-continuous and 8 is
        /// not, it returns 3. If every step up to 16383 passes both tests, 1 is returned.
        /// </summary>
        private static int FindOverflowSpan(RangeMap<int> a, CalcOperand b, CellFormatInfo c)
        {
            for (int i = 1; i < 16384; i++)
            {
                CellRange5 next = new CellRange5(c.indentLevel, c.borderLeft + i, 1, 1);
                if (!b.r(next))
                {
                    return i;
                }
                if (a.ai(next))
                {
                    return i;
                }
            }
            return 1;
        }

        /// <summary>
        /// Visits every run of every row span in the shifted map. A run is skipped unless a is
        /// true, its value is 2, 32 or 128, or its value is 1 under the Overflow fit mode. A run
        /// whose start is not flush with the end of the previous run gets right-side entries for
        /// its first column. A run whose end is not flush with the start of the next run gets
        /// left-side entries for its last column.
        /// </summary>
        private void AddOverflowEntries(bool a, RangeMap<int> b, CalcOperand c, CellFormatList<CellFormat4> d, List<CellFormatInfo> e, List<CellFormatInfo> f)
        {
            foreach (RowSpan<int> item in b)
            {
                for (int i = 0; i < item.e.RunCount; i++)
                {
                    RangeEntry<int> entry = item.e[i];
                    if (!a && (entry.ivb != 1 || Book.FitMode != NumbersFitMode.Overflow) && entry.ivb != 2 && entry.ivb != 32 && entry.ivb != 128)
                    {
                        continue;
                    }
                    bool flag = false;
                    // Example: runs ending at 4 and starting at 4 touch, so the second run gets no
                    // right-side pass; a run starting at 6 after one ending at 4 does.
                    if (i == 0 || entry.iuz != item.e[i - 1].iva)
                    {
                        AddRightOverflowEntries(a, c, d, e, f, item, i, ref entry, ref flag);
                    }
                    // flag comes back true when AddRightOverflowEntries has already given a
                    // one-column run its right bound, so that run is not visited a second time.
                    if (!flag && (i == item.e.RunCount - 1 || entry.iva != item.e[i + 1].iuz))
                    {
                        AddLeftOverflowEntries(a, c, d, e, f, item, i, entry);
                    }
                }
            }
        }
        /// <summary>
        /// Adds entries for the last column of run h, mapped through Columns.GetRowAtOffset, for
        /// each row from f.ivn up to but not including f.ivo. Each cell can add a plain entry to d
        /// and, if its alignment is rotated, a second entry to e. Cells whose style options show an
        /// ellipsis are skipped entirely.
        /// </summary>
        private void AddLeftOverflowEntries(bool a, CalcOperand b, CellFormatList<CellFormat4> c, List<CellFormatInfo> d, List<CellFormatInfo> e, RowSpan<int> f, int g, RangeEntry<int> h)
        {
            int column = h.iva - 1;
            int columnIndex = Columns.GetRowAtOffset(column);
            for (int i = f.ivn; i < f.ivo; i++)
            {
                CellStyleOptions options = CellStyles.e.GetCellValue(i, columnIndex);
                if (options != null && options.ShowEllipsis)
                    continue;
                // Only when a is set does a cell inside the center-continuous ranges count as
                // forced text.
                bool flag = a && b.r(new CellRange5(i, columnIndex, 1, 1));
                string text;
                object obj = GetCellValue(i, columnIndex, false, true);
                string bwKey = GetDisplayText2(i, columnIndex);
                // Text comes from GetAddress when the cell is center-continuous, holds something
                // other than a number, bool or error, or the fit mode is Overflow. Otherwise only
                // string values yield text, so a plain number, bool or error adds no entry to d.
                bool flag2 = flag || !(obj is double) && !(obj is bool) && !(obj is CalcError) || Book.FitMode == NumbersFitMode.Overflow;
                text = ((!flag2) ? (obj as string) : GetAddress(i, columnIndex));
                if (text != null)
                {
                    CellFormatInfo info = new CellFormatInfo();
                    info.format = text;
                    info.indentLevel = i;
                    info.borderLeft = columnIndex;
                    // Both bounds start at the run's last column; rotation below then sets the
                    // right bound.
                    info.borderTop = h.iva - 1;
                    info.borderBottom = info.borderTop;
                    int styleId = ChartObjects.GetStringIdAt(i, columnIndex);
                    if (!string.IsNullOrEmpty(bwKey))
                    {
                        info.pattern = bwKey;
                    }
                    // When Book.Defaults.f accepts the cell's string id, the stored value from
                    // Book.Defaults.d replaces the cell value.
                    if (Book.Defaults.f(styleId))
                    {
                        info.value = Book.Defaults.d(styleId);
                    }
                    else if (flag2)
                    {
                        info.value = GetCellValue(i, columnIndex, false, true);
                    }
                    else
                    {
                        info.value = text;
                    }
                    // The right bound reaches column 16383 after the last run, or stops one column
                    // before the next run. Example: a next run starting at 9 gives rotation 8.
                    if (g == f.e.RunCount - 1)
                    {
                        info.rotation = 16383;
                    }
                    else
                    {
                        info.rotation = f.e[g + 1].iuz - 1;
                    }
                    d.Add(info);
                }
                // The text is recomputed for the rotated pass: numbers are formatted with the
                // cell's format code only under the Overflow fit mode, and otherwise only string
                // values go on.
                TextFormatter formatter = Book.GetNames(Charts.GetCellFormat(i, columnIndex).FormatCode);
                bool flag3 = Book.FitMode == NumbersFitMode.Overflow;
                if (flag3 && obj is double)
                {
                    text = formatter.aki(GetCellValue(i, columnIndex, false, true));
                }
                else
                {
                    text = obj as string;
                }
                if (text == null)
                {
                    continue;
                }
                CellFormat4 cellFormat = c.b(i, columnIndex);
                // Only alignment values g strictly between 0 and 90, or strictly between 90 and
                // 180, go on. Example: 45 and 135 pass, while 0, 90 and 180 do not.
                if (cellFormat.Alignment == null || (!(cellFormat.Alignment.g > 0.0) || !(cellFormat.Alignment.g < 90.0)) && (!(cellFormat.Alignment.g > 90.0) || !(cellFormat.Alignment.g < 180.0)))
                {
                    continue;
                }
                CellFormatInfo rotated = new CellFormatInfo();
                rotated.format = text;
                rotated.indentLevel = i;
                rotated.borderLeft = columnIndex;
                rotated.borderTop = column;
                rotated.fill = cellFormat;
                rotated.border = cellFormat.Font;
                rotated.Shrink = true;
                if (cellFormat.Alignment != null)
                {
                    AlignmentInfo alignment = cellFormat.Alignment;
                    HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;
                    VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
                    // Distributed maps to Left and CenterContinuous to Center. General picks Left
                    // for g between 0 and 90 and Right otherwise. Any unlisted alignment skips
                    // this cell's rotated entry.
                    switch (alignment.nau)
                    {
                        default:
                            continue;
                        case HorizontalAlignment.Left:
                        case HorizontalAlignment.Distributed:
                            horizontalAlignment = HorizontalAlignment.Left;
                            break;
                        case HorizontalAlignment.Center:
                        case HorizontalAlignment.CenterContinuous:
                            horizontalAlignment = HorizontalAlignment.Center;
                            break;
                        case HorizontalAlignment.Right:
                            horizontalAlignment = HorizontalAlignment.Right;
                            break;
                        case HorizontalAlignment.General:
                            if (alignment.g > 0.0 && alignment.g < 90.0)
                            {
                                horizontalAlignment = HorizontalAlignment.Left;
                            }
                            else
                            {
                                horizontalAlignment = HorizontalAlignment.Right;
                            }
                            break;
                    }
                    rotated.padding = alignment.naw;
                    rotated.verticalAlignment = verticalAlignment;
                    rotated.horizontalAlignment = horizontalAlignment;
                    rotated.borderBottom = rotated.borderTop;
                    rotated.rotation = rotated.borderTop;
                    // This branch runs only for a one-column run. Its left bound becomes 0 for the
                    // first run of the span, or the previous run's end when the two runs do not
                    // touch.
                    if (column == h.iuz)
                    {
                        if (g == 0)
                        {
                            rotated.borderBottom = 0;
                        }
                        if (g > 0 && h.iuz != f.e[g - 1].iva)
                        {
                            rotated.borderBottom = f.e[g - 1].iva;
                        }
                    }
                    // The right bound opens to 16383 after the last run, or to one column before
                    // the next run when the two do not touch.
                    if (column == h.iva - 1)
                    {
                        if (g == f.e.RunCount - 1)
                        {
                            rotated.rotation = 16383;
                        }
                        else if (h.iva != f.e[g + 1].iuz)
                        {
                            rotated.rotation = f.e[g + 1].iuz - 1;
                        }
                    }
                    // As in FilterOverflowCells, left alignment collapses the left bound and right
                    // alignment collapses the right bound, so the text spills in one direction
                    // only.
                    if (horizontalAlignment == HorizontalAlignment.Left)
                    {
                        if (rotated.rotation >= rotated.borderTop)
                        {
                            rotated.borderBottom = rotated.borderTop;
                        }
                    }
                    else if (horizontalAlignment == HorizontalAlignment.Right && rotated.borderBottom <= rotated.borderTop)
                    {
                        rotated.rotation = rotated.borderTop;
                    }
                }
                if (!string.IsNullOrEmpty(bwKey))
                {
                    rotated.pattern = bwKey;
                }
                // The value follows the same order as in d: stored defaults first, then the raw
                // number under Overflow fit mode, then the text.
                int num = ChartObjects.GetStringIdAt(i, columnIndex);
                if (Book.Defaults.f(num))
                {
                    rotated.value = Book.Defaults.d(num);
                }
                else if (flag3 && obj is double)
                {
                    rotated.value = obj;
                }
                else
                {
                    rotated.value = text;
                }
                e.Add(rotated);
            }
        }
        /// <summary>
        /// Mirror of AddLeftOverflowEntries for the first column of run h. The left bound comes
        /// from the previous run's end when g &gt; 0. For a run with d equal to 1 that has no
        /// touching run after it, the right bound is set here and i is set to true. The caller then
        /// skips the left-side pass for that run.
        /// </summary>
        private void AddRightOverflowEntries(bool a, CalcOperand b, CellFormatList<CellFormat4> c, List<CellFormatInfo> d, List<CellFormatInfo> e, RowSpan<int> f, int g, ref RangeEntry<int> h, ref bool i)
        {
            int column = h.iuz;
            int columnIndex = Columns.GetRowAtOffset(column);
            for (int j = f.ivn; j < f.ivo; j++)
            {
                CellStyleOptions options = CellStyles.e.GetCellValue(j, columnIndex);
                if (options != null && options.ShowEllipsis)
                    continue;
                bool flag = a && b.r(new CellRange5(j, columnIndex, 1, 1));
                string text;
                object obj = GetCellValue(j, columnIndex, false, true);
                // Uses the same rule as the left-side pass: text comes from GetAddress unless the
                // cell holds a plain number, bool or error outside Overflow fit mode and
                // center-continuous ranges.
                bool flag2 = flag || !(obj is double) && !(obj is bool) && !(obj is CalcError) || Book.FitMode == NumbersFitMode.Overflow;
                string bwKey = GetDisplayText2(j, columnIndex);
                text = ((!flag2) ? (obj as string) : GetAddress(j, columnIndex));
                if (text != null)
                {
                    CellFormatInfo info = new CellFormatInfo();
                    info.format = text;
                    info.indentLevel = j;
                    info.borderLeft = columnIndex;
                    info.borderTop = h.iuz;
                    if (!string.IsNullOrEmpty(bwKey))
                    {
                        info.pattern = bwKey;
                    }
                    int styleId = ChartObjects.GetStringIdAt(j, columnIndex);
                    if (Book.Defaults.f(styleId))
                    {
                        info.value = Book.Defaults.d(styleId);
                    }
                    else if (!flag && obj is double && Book.FitMode != NumbersFitMode.Overflow)
                    {
                        info.value = text;
                    }
                    else
                    {
                        info.value = GetCellValue(j, columnIndex, false, true);
                    }
                    if (g > 0)
                    {
                        info.borderBottom = f.e[g - 1].iva;
                    }
                    // Example: a one-column run whose next run starts at 7 sets i and gives
                    // rotation 6; with no run after it, rotation is 16383.
                    if (h.d == 1 && (g == f.e.RunCount - 1 || h.iva != f.e[g + 1].iuz))
                    {
                        i = true;
                        if (g == f.e.RunCount - 1)
                        {
                            info.rotation = 16383;
                        }
                        else
                        {
                            info.rotation = f.e[g + 1].iuz - 1;
                        }
                    }
                    else
                    {
                        // Otherwise the right bound equals the run's first column, so the entry
                        // can only spill leftward.
                        info.rotation = info.borderTop;
                    }
                    d.Add(info);
                }
                TextFormatter formatter = Book.GetNames(Charts.GetCellFormat(j, columnIndex).FormatCode);
                bool flag3 = Book.FitMode == NumbersFitMode.Overflow;
                if (flag3 && obj is double)
                {
                    text = formatter.aki(GetCellValue(j, columnIndex, false, true));
                }
                else
                {
                    text = obj as string;
                }
                if (text == null)
                {
                    continue;
                }
                CellFormat4 cellFormat = c.b(j, columnIndex);
                // Uses the same angle window as the left-side pass: strictly between 0 and 90 or
                // strictly between 90 and 180.
                if (cellFormat.Alignment != null && ((cellFormat.Alignment.g > 0.0 && cellFormat.Alignment.g < 90.0) || (cellFormat.Alignment.g > 90.0 && cellFormat.Alignment.g < 180.0)))
                {
                    CellFormatInfo rotated = new CellFormatInfo();
                    rotated.format = text;
                    rotated.indentLevel = j;
                    rotated.borderLeft = columnIndex;
                    rotated.borderTop = column;
                    rotated.fill = cellFormat;
                    rotated.border = cellFormat.Font;
                    rotated.Shrink = true;
                    if (cellFormat.Alignment != null)
                    {
                        AlignmentInfo alignment = cellFormat.Alignment;
                        HorizontalAlignment horizontalAlignment = HorizontalAlignment.Left;
                        VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
                        // Alignment mapping is the same as in AddLeftOverflowEntries; an unlisted
                        // alignment skips the rotated entry for this cell.
                        switch (alignment.nau)
                        {
                            default:
                                continue;
                            case HorizontalAlignment.Left:
                            case HorizontalAlignment.Distributed:
                                horizontalAlignment = HorizontalAlignment.Left;
                                break;
                            case HorizontalAlignment.Center:
                            case HorizontalAlignment.CenterContinuous:
                                horizontalAlignment = HorizontalAlignment.Center;
                                break;
                            case HorizontalAlignment.Right:
                                horizontalAlignment = HorizontalAlignment.Right;
                                break;
                            case HorizontalAlignment.General:
                                if (alignment.g > 0.0 && alignment.g < 90.0)
                                {
                                    horizontalAlignment = HorizontalAlignment.Left;
                                }
                                else
                                {
                                    horizontalAlignment = HorizontalAlignment.Right;
                                }
                                break;
                        }
                        rotated.padding = alignment.naw;
                        rotated.verticalAlignment = verticalAlignment;
                        rotated.horizontalAlignment = horizontalAlignment;
                        rotated.borderBottom = rotated.borderTop;
                        rotated.rotation = rotated.borderTop;
                        // Bound rules match the left-side pass. Because column is the run's first
                        // column here, the left-bound branch runs for every run, and the
                        // right-bound branch runs only for one-column runs.
                        if (column == h.iuz)
                        {
                            if (g == 0)
                            {
                                rotated.borderBottom = 0;
                            }
                            if (g > 0 && h.iuz != f.e[g - 1].iva)
                            {
                                rotated.borderBottom = f.e[g - 1].iva;
                            }
                        }
                        if (column == h.iva - 1)
                        {
                            if (g == f.e.RunCount - 1)
                            {
                                rotated.rotation = 16383;
                            }
                            else if (h.iva != f.e[g + 1].iuz)
                            {
                                rotated.rotation = f.e[g + 1].iuz - 1;
                            }
                        }
                        if (horizontalAlignment == HorizontalAlignment.Left)
                        {
                            if (rotated.rotation >= rotated.borderTop)
                            {
                                rotated.borderBottom = rotated.borderTop;
                            }
                        }
                        else if (horizontalAlignment == HorizontalAlignment.Right && rotated.borderBottom <= rotated.borderTop)
                        {
                            rotated.rotation = rotated.borderTop;
                        }
                    }
                    if (!string.IsNullOrEmpty(bwKey))
                    {
                        rotated.pattern = bwKey;
                    }
                    int num = ChartObjects.GetStringIdAt(j, columnIndex);
                    if (Book.Defaults.f(num))
                    {
                        rotated.value = Book.Defaults.d(num);
                    }
                    else if (flag3 && obj is double)
                    {
                        rotated.value = obj;
                    }
                    else
                    {
                        rotated.value = text;
                    }
                    e.Add(rotated);
                }
            }
        }
        /// <summary>
        /// Fills d with the sheet index map and marks merged ranges, cell-type ranges, cell-style
        /// ranges with buttons or drop-downs, and row-style ranges, each with value 10. Then e is
        /// built from the parts of d inside rows b through b + c - 1, taken span by span. offset is
        /// the running sum of earlier column span widths. Example: column spans starting at 0 with
        /// width 3 and at 5 with width 2 call ar with 0 - 0 and 3 - 5 = -2.
        /// </summary>
        private void BuildBlockedRanges(bool a, int b, int c, out RangeMap<int> d, out RangeMap<int> e)
        {
            d = ChartObjects.GetIndexMap();
            e = new RangeMap<int>(0, true);
            foreach (var item in ChartObjects.GetMergedRanges(a))
            {
                d.ac(item, 10);
            }
            if (!CellTypes.e.Model.l)
            {
                CalcOperand typeRanges = CellTypes.e.Model.av();
                d.ad(typeRanges, 10);
            }
            if (!CellStyles.e.Model.l)
            {
                var buttonRanges = new CalcOperand();
                foreach (var item2 in CellStyles.e.Model)
                {
                    foreach (var item3 in item2.e)
                    {
                        var options = CellStyles.e.GetValue(item3.ivb);
                        if (options != null &&
                             ((options.CellButtons != null && options.CellButtons.Count > 0) ||
                              (options.DropDowns != null && options.DropDowns.Count > 0)))
                        {
                            buttonRanges.o(new CellRange5(item3.iuz, item2.ivn, item3.d, item2.d));
                        }
                    }
                }
                // Ranges are added to d only when at least one style range carried buttons or
                // drop-downs.
                if (!buttonRanges.j)
                {
                    d.ad(buttonRanges, 10);
                }
            }
            if (!RowStyles.e.Model.l)
            {
                var styleRanges = RowStyles.e.Model.av();
                d.ad(styleRanges, 10);
            }
            // Row spans are listed once and reused for every column span.
            List<IndexSpan> list = Rows.GetSpans(b, c, false).ToList();
            int offset = 0;
            foreach (var item4 in Columns.GetSpans(0, ChartObjects.GetTotalColumnCount(), false).ToList())
            {
                foreach (var item5 in list)
                {
                    var map = d.au();
                    map.ah(new CellRange5(item5.iux, item4.iux, item5.c, item4.c));
                    // Empty pieces are not merged into e.
                    if (!map.l)
                    {
                        map.ar(0, offset - item4.iux);
                        e.z(map);
                    }
                }

                offset += item4.c;
            }
            // Compact is called once after every piece has been merged.
            e.Compact();
        }
        /// <summary>
        /// Collects the regions of every format whose horizontal alignment is CenterContinuous into
        /// one operand. Null formats and null regions are skipped, so an empty result means no such
        /// alignment in the band.
        /// </summary>
        private static CalcOperand GetCenterContinuousRanges(CellFormatList<CellFormat4> a)
        {
            var array = a.q();
            var result = new CalcOperand();
            foreach (var keyValuePair in array)
            {
                CellFormat4 key = keyValuePair.Key;
                if (key == null)
                {
                    continue;
                }
                AlignmentInfo alignment = key.Alignment;
                if (alignment != null && alignment.nau == HorizontalAlignment.CenterContinuous)
                {
                    CalcOperand value = keyValuePair.Value;
                    if (value != null)
                    {
                        result.n(value);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Builds one block per pairing of a row span with a column span of a. Example: 2 row spans
        /// and 3 column spans give 6 blocks.
        /// </summary>
        private CalcOperand GetRangeBlocks(CellRange5 a)
        {
            CalcOperand blocks = new CalcOperand();
            List<IndexSpan> list = Rows.GetSpans(a.Row, a.RowCount, false).ToList();
            IList<IndexSpan> list2 = Columns.GetSpans(a.Column, a.ColumnCount, false).ToList();
            foreach (IndexSpan item in list)
            {
                foreach (IndexSpan item2 in list2)
                {
                    blocks.o(new CellRange5(item.iux, item2.iux, item.c, item2.c));
                }
            }
            return blocks;
        }
        /// <summary>
        /// Builds a SheetData view of range a sized by ToRowColumnRange(a). It holds the cell data,
        /// the computed formats, fills in coordinates relative to the range origin, gridlines,
        /// merged-cell anchors and border lines. Border and fill maps from these steps share the
        /// same objects, so later steps add to what earlier ones produced.
        /// </summary>
        public SheetData BuildRangeView(CellRange5 a, bool b, bool c, bool d, bool e, bool f = false)
        {
            SheetData result = new SheetData();
            CellRange5 range = ToRowColumnRange(a);
            result.RowCount = range.RowCount;
            result.ColumnCount = range.ColumnCount;
            result.Cells = GetRangeFormats2(a.Row, a.Column, range.RowCount, range.ColumnCount);
            CellFormatList<CellFormat4> formats = CalculateRanges(GetCellsInRange(a.Row, a.Column, range.RowCount, range.ColumnCount), true, true, true, true, true, true);
            CellFormatList<CellFormat4> relativeFormats = new CellFormatList<CellFormat4>();
            int num = 0;
            // Each stored run is re-placed from 0: run widths accumulate in num2 and span heights
            // in num. Example: a first span of height 2 with runs of widths 3 and 1 stores
            // CellRange5(0, 0, 3, 2) and then CellRange5(3, 0, 1, 2).
            for (int i = 0; i < formats.Positions.k; i++)
            {
                var item = formats.Positions[i];
                int num2 = 0;
                for (int j = 0; j < item.e.RunCount; j++)
                {
                    RangeEntry<int> entry = item.e[j];
                    relativeFormats.SetValue(new CellRange5(num2, num, entry.d, item.d), formats.Values[entry.ivb]);
                    num2 += entry.d;
                }
                num += item.d;
            }
            result.LineFormats = formats;
            CellFormatList<SortFormat> fills = new CellFormatList<SortFormat>();
            foreach (KeyValuePair<CellFormat4, CalcOperand> keyValuePair in relativeFormats.GetValueRegions())
            {
                if (keyValuePair.Key.Fill != null)
                {
                    PatternFill patternFill = keyValuePair.Key.Fill as PatternFill;
                    // A pattern fill whose ncj, ncl.nbh and nck.nbh are all zero is left out;
                    // every other fill, including fills that are not PatternFill, is kept.
                    if (patternFill == null || patternFill.ncj != 0 || patternFill.ncl.nbh != 0 || patternFill.nck.nbh != 0)
                    {
                        fills.SetValue(keyValuePair.Value, keyValuePair.Key.Fill);
                    }
                }
            }
            result.NamedRanges = fills;
            // Gridlines come from c and not e when f is set, and from SheetView.Visible otherwise.
            bool flag = false;
            if (f)
            {
                flag = c && !e;
            }
            else
            {
                flag = SheetView.Visible;
            }
            CellFormatList<BorderLine> horizontalBorders = new CellFormatList<BorderLine>();
            CellFormatList<BorderLine> verticalBorders = new CellFormatList<BorderLine>();
            if (flag)
            {
                // The horizontal line range is one column wider and the vertical range one row
                // taller, giving an edge line after the last cell.
                horizontalBorders.LayOver(GetGridLines(new CellRange5(a.Row, a.Column, range.RowCount, range.ColumnCount + 1), b, false, f));
                verticalBorders.LayOver(GetGridLines(new CellRange5(a.Row, a.Column, range.RowCount + 1, range.ColumnCount), b, true, f));
                // When d and e are both false, each filled region, widened the same way, is passed
                // to ak on both gridline maps.
                if (!d && !e && !fills.IsEmpty)
                {
                    foreach (CellRange5 item2 in fills.Positions.av().ac())
                    {
                        horizontalBorders.Positions.ak(new CellRange5(item2.Row, item2.Column, item2.RowCount, item2.ColumnCount + 1));
                        verticalBorders.Positions.ak(new CellRange5(item2.Row, item2.Column, item2.RowCount + 1, item2.ColumnCount));
                    }
                }
            }
            List<CellRange5> list = new List<CellRange5>();
            list.AddRange(ChartObjects.GetRangeOverlaps(a, b));
            CellFormatList<CellFormat4> mergedFormats = null;
            if (list != null && list.Count > 0)
            {
                // Formats for the merged ranges are resolved in one call and read per anchor
                // below.
                mergedFormats = ResolveRangesStyle(list);
            }
            if (list != null)
            {
                foreach (CellRange5 item3 in list)
                {
                    if (item3.IsEmpty)
                    {
                        continue;
                    }
                    CellRange5 merged = ToRowColumnRange(item3);
                    if (!merged.IsEmpty && merged.Intersects(range))
                    {
                        // The merged range is moved into view coordinates and clipped: columns
                        // num3 to num5 and rows num4 to num6. Cells is indexed column first.
                        merged.Offset(-range.Column, -range.Row);
                        int num3 = Math.Max(0, merged.StartColumn);
                        int num4 = Math.Max(0, merged.StartRow);
                        int num5 = Math.Min(merged.EndColumn, range.ColumnCount);
                        int num6 = Math.Min(merged.EndRow, range.RowCount);
                        // If the anchor cell is null the whole merged range is skipped and its
                        // covered cells are kept.
                        CellData cell = result.Cells[num3, num4];
                        if (cell == null)
                        {
                            continue;
                        }
                        for (int k = num3; k < num5; k++)
                        {
                            for (int l = num4; l < num6; l++)
                            {
                                // The top-left cell holds all of the merged range's data and every
                                // other covered cell is set to null. Example: a 2x2 merge at the
                                // view origin keeps Cells[0,0] and clears [0,1], [1,0] and [1,1].
                                if (k == num3 && l == num4)
                                {
                                    cell.RowRepeat = item3.RowCount;
                                    cell.ColumnRepeat = item3.ColumnCount;
                                    cell.RowSpan = merged.Row;
                                    cell.ColumnSpan = merged.Column;
                                    cell.RowOutline = merged.RowCount;
                                    cell.ColumnOutline = merged.ColumnCount;
                                    cell.Flag = true;
                                    cell.Border = mergedFormats.b(item3.Row, item3.Column);
                                    cell.Value = ChartObjects.GetValue(item3.Row, item3.Column, true);
                                    int styleId = ChartObjects.GetStringIdAt(item3.Row, item3.Column);
                                    // A non-negative string id accepted by Book.y.f replaces the
                                    // value with Book.y.d.
                                    if (styleId >= 0 && ChartObjects.Book.y.f(styleId))
                                    {
                                        cell.Value = ChartObjects.Book.y.d(styleId);
                                    }
                                    CellStyleOptions resource = CellStyles.a(item3.Row, item3.Column, false);
                                    if (resource != null)
                                    {
                                        cell.Hyperlink = resource;
                                    }
                                    CellStyle resource2 = CellTypes.a(item3.Row, item3.Column, false);
                                    if (resource2 != null)
                                    {
                                        cell.Style = resource2;
                                    }
                                }
                                else
                                {
                                    result.Cells[k, l] = null;
                                }
                            }
                        }
                        // The anchor's fill is spread over the clipped merged area in NamedRanges,
                        // which is the same map as fills.
                        if (cell.Border != null && cell.Border.Fill != null)
                        {
                            result.NamedRanges.SetValue(new CellRange5(num4, num3, num6 - num4, num5 - num3), cell.Border.Fill);
                        }
                    }
                }
            }
            // Cell borders are laid over the gridlines after them unless e is set, so where both
            // exist the border is applied last.
            bool flag2 = true;
            if (e)
            {
                flag2 = false;
            }
            if (flag2)
            {
                horizontalBorders.LayOver(GetHorizontalBorderLines(new CellRange5(a.Row, a.Column, range.RowCount, range.ColumnCount), b, f));
                verticalBorders.LayOver(GetVerticalBorderLines(new CellRange5(a.Row, a.Column, range.RowCount, range.ColumnCount), b, f));
            }
            result.Tables = NormalizeBorders(horizontalBorders);
            result.SharedTables = NormalizeBorders(verticalBorders);
            return result;
        }
        /// <summary>
        /// Returns the input itself when no line has Kind 0. Otherwise it returns a new map holding
        /// every region except those with Kind 0. Example: a map with one Kind 0 region and one
        /// Kind 1 region comes back with only the Kind 1 region.
        /// </summary>
        private static CellFormatList<BorderLine> NormalizeBorders(CellFormatList<BorderLine> inputHBorder)
        {
            bool flag = false;
            foreach (var item in inputHBorder.Values)
            {
                if (item.Kind == 0)
                {
                    flag = true;
                }
            }
            if (!flag)
            {
                return inputHBorder;
            }
            CellFormatList<BorderLine> borders = new CellFormatList<BorderLine>();
            foreach (KeyValuePair<BorderLine, CalcOperand> keyValuePair in inputHBorder.GetValueRegions())
            {
                if (keyValuePair.Key.Kind != 0)
                {
                    borders.SetValue(keyValuePair.Value, keyValuePair.Key);
                }
            }
            return borders;
        }
        /// <summary>
        /// Builds a settings object for index a from OutlineColumn. Under AutoRelease, IsSigned is
        /// set, and a group-summary index gets HasKey with the Primary bytes when collapsed or
        /// HasSalt with the Secondary bytes when expanded. IsRequired is cleared when either
        /// Primary or Secondary holds a byte array.
        /// </summary>
        private EncryptionSettings GetColumnOutlineState(int a)
        {
            EncryptionSettings state = new EncryptionSettings();
            if (OutlineColumn.AutoRelease)
            {
                state.IsSigned = true;
                if (Rows.IsRowInGroupSummary(a))
                {
                    if (Rows.IsCollapsed(a))
                    {
                        state.HasKey = true;
                        if (OutlineColumn.Primary != null)
                        {
                            if (OutlineColumn.Primary.Item1 is byte[])
                            {
                                state.Key = (byte[])OutlineColumn.Primary.Item1;
                            }
                        }
                    }
                    else
                    {
                        state.HasSalt = true;
                        if (OutlineColumn.Secondary != null)
                        {
                            if (OutlineColumn.Secondary.Item1 is byte[])
                            {
                                state.Key = (byte[])OutlineColumn.Secondary.Item1;
                            }
                        }
                    }
                }
            }
            if (OutlineColumn.Primary != null && OutlineColumn.Primary.Item1 is byte[] || OutlineColumn.Secondary != null && OutlineColumn.Secondary.Item1 is byte[])
                state.IsRequired = false;
            state.IsEncrypted = OutlineColumn.IsLoaded;
            state.UseStrongEncryption = OutlineColumn.Ids.Contains(a);
            int count = OutlineColumn.Entries.Count;
            if (OutlineColumn.IsEnabled && count > 0)
            {
                state.UseCompat = true;
                // The loop walks down from the level index and stops at the first value below
                // count: it takes that entry's bytes when present and breaks either way. Example:
                // level 5 with count 3 reads only Entries[2].
                for (int num = Rows.GetOutlineLevelIndex(a); num >= 0; num--)
                {
                    if (num < count)
                    {
                        if (OutlineColumn.Entries[num] == null || !(OutlineColumn.Entries[num].Item1 is byte[]))
                        {
                            break;
                        }
                        state.Salt = (byte[])OutlineColumn.Entries[num].Item1;
                        break;
                    }
                }
            }
            return state;
        }
    }
}
