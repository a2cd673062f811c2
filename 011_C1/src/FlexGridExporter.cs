/*
 * Exports a FlexGrid's cells either as delimited text or as an Excel workbook built with C1.Excel.
 * The text route picks column and row separators, then SaveTxt walks the rows and columns, applies
 * the flag filters and writes quoted cell text. The Excel route creates a C1XLBook, and loads an
 * existing workbook only when a sheet name is given. Save then replaces or creates that sheet,
 * changes some grid state for the export and restores it afterwards. SaveGridToExcel writes sizes,
 * values, styles, images, merged ranges and frozen panes, reusing converted styles through a
 * per-export cache. SelectedRowsOnly and SelectedRangesOnly cannot be combined: the Excel entry
 * points throw, and SaveTxt writes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text;
using C1.Excel;
using C1.Win.FlexGrid;
using C1.Win.FlexGrid.Util;
using C1.Win.FlexGrid.Util.Styles;
using GrapeCity.Documents.Imaging;
using C1.Win.FlexGrid.Util.BaseControls;
using Image = System.Drawing.Image;

/// <summary>
/// Holds one grid and reads its rows, columns, styles and events to write them out. Every path
/// writes grid rows in order and skips filtered rows entirely, so output positions count only the
/// rows and columns that were kept.
/// </summary>
internal class FlexGridExporter
{
    //=================================================================================
    #region ** ctor

    const int _indentPixels = 120;

    /// <summary>
    /// The grid and its Rows/Cols collections are read once at construction and used by every
    /// export method that follows.
    /// </summary>
    private C1FlexGridBase _g;
    private RowCollection _rows;
    private ColumnCollection _cols;

    internal FlexGridExporter(C1FlexGridBase g)
    {
        _g = g;
        _rows = g.Rows;
        _cols = g.Cols;
    }
    #endregion

    #region ** save (public methods)

    /// <summary>
    /// Excel output goes to SaveExcelFile with a null sheet name, so no existing workbook is loaded
    /// and the file is replaced by a single-sheet book. Text formats choose a column separator and
    /// always use CRLF between rows before handing off to SaveTxt.
    /// </summary>
    internal void SaveToFile(string fileName, FileFormatEnum fileFormat, FileFlags flags, Encoding encoding)
    {
        string colSep;
        string rowSep;
        switch (fileFormat)
        {
            case FileFormatEnum.Excel:
                SaveExcelFile(fileName, null, flags, null);
                return;

            case FileFormatEnum.TextComma:
                colSep = ",";
                rowSep = "\r\n";
                break;

            case FileFormatEnum.TextTab:
                colSep = "\t";
                rowSep = "\r\n";
                break;

            case FileFormatEnum.TextCustom:
                // TextCustom uses only the first character of ClipSeparators as the column
                // separator, formatted with the current culture.
                colSep = _g.ClipSeparators[0].ToString(System.Globalization.CultureInfo.CurrentCulture);
                rowSep = "\r\n";
                break;

            default:
                // An unsupported format throws before the StreamWriter is created, so no file is
                // created or truncated.
                throw new ArgumentException(RuntimeStrings.Errors.InvalidFileFormat, "fileFormat");
        }

        // Append is false, so an existing file is overwritten; disposing the writer flushes the
        // text to disk.
        using (var sw = new StreamWriter(fileName, false, encoding))
        {
            SaveTxt(sw, flags, colSep, rowSep);
        }
    }

    /// <summary>
    /// Same format switch as SaveToFile, but the output goes to the caller's stream.
    /// </summary>
    internal void SaveToStream(Stream stream, FileFormatEnum fileFormat, FileFlags flags, Encoding encoding)
    {
        string colSep;
        string rowSep;
        switch (fileFormat)
        {
            case FileFormatEnum.Excel:
                SaveExcelStream(stream, null, flags, null);
                return;

            case FileFormatEnum.TextComma:
                colSep = ",";
                rowSep = "\r\n";
                break;

            case FileFormatEnum.TextTab:
                colSep = "\t";
                rowSep = "\r\n";
                break;

            case FileFormatEnum.TextCustom:
                colSep = _g.ClipSeparators[0].ToString(System.Globalization.CultureInfo.CurrentCulture);
                rowSep = "\r\n";
                break;

            default:
                throw new ArgumentException(RuntimeStrings.Errors.InvalidFileFormat, "fileFormat");
        }

        // Disposing a StreamWriter built on a stream without leaveOpen also closes that stream, so
        // the caller cannot use it after this returns.
        using (var sw = new StreamWriter(stream, encoding))
        {
            SaveTxt(sw, flags, colSep, rowSep);
        }
    }

    /// <summary>
    /// Rejects the mutually exclusive selection flags, chooses the workbook format, and keeps the
    /// other sheets of an existing workbook when a sheet name is supplied. Without a sheet name,
    /// any existing file is overwritten by a fresh workbook.
    /// </summary>
    internal void SaveExcelFile(string fileName, string sheetName, FileFlags flags, PrinterSettings printerSettings)
    {
        if ((flags & FileFlags.SelectedRowsOnly) != 0 &&
            (flags & FileFlags.SelectedRangesOnly) != 0)
        {
            throw new ArgumentException(RuntimeStrings.Errors.InvalidFlagsFormat, "flags");
        }

        // The OpenXml flag or a ".xlsx" extension selects OpenXml; ToLower makes the extension
        // test case-insensitive, so "Report.XLSX" also gives OpenXml while "Report.xls" gives the
        // default format.
        var format = ((flags & FileFlags.OpenXml) != 0 || Path.GetExtension(fileName).ToLower() == ".xlsx") 
            ? FileFormat.OpenXml 
            : FileFormat.Default;

        var book = CreateWorkbook(format);
        bool existed = false;

        // A zero-length file is not loaded and is treated as a new workbook, so Save does not go
        // through the replace-existing-sheet branch.
        if (sheetName != null && File.Exists(fileName) && new FileInfo(fileName).Length > 0)
        {
            book.Load(fileName);
            existed = true;
        }

        Save(book, sheetName, flags, printerSettings, existed);

        book.Save(fileName, format);
    }

    /// <summary>
    /// Same as SaveExcelFile, but the format can come only from the OpenXml flag because there is
    /// no file name to inspect. With a sheet name, the stream is first tried as an existing
    /// workbook.
    /// </summary>
    internal void SaveExcelStream(Stream stream, string sheetName, FileFlags flags, PrinterSettings printerSettings)
    {
        if ((flags & FileFlags.SelectedRowsOnly) != 0 &&
            (flags & FileFlags.SelectedRangesOnly) != 0)
        {
            throw new ArgumentException(RuntimeStrings.Errors.InvalidFlagsFormat, "flags");
        }

        var format = ((flags & FileFlags.OpenXml) != 0)
            ? FileFormat.OpenXml
            : FileFormat.Default;

        var book = CreateWorkbook(format);
        bool existed = false;

        // Any load error is swallowed; existed then stays false and a fresh workbook is written to
        // the stream.
        if (sheetName != null)
        {
            try
            {
                book.Load(stream, format);
                existed = true;
                // Rewinding after a successful load makes book.Save write from the start of the
                // stream; this requires a seekable stream.
                stream.Seek(0, SeekOrigin.Begin);
            }
            catch { }
        }

        Save(book, sheetName, flags, printerSettings, existed);

        book.Save(stream, format);
    }
    #endregion

    #region ** private methods

    /// <summary>
    /// The default sheets are cleared so the only sheets present are those loaded from an existing
    /// workbook or added by Save. OpenXml books also get Excel2007 compatibility mode.
    /// </summary>
    private static C1XLBook CreateWorkbook(FileFormat format)
    {
        var book = new C1XLBook();
        book.Sheets.Clear();
        if (format == FileFormat.OpenXml)
        {
            // when writing .xlsx, force the engine to write required MS elements
            book.CompatibilityMode = CompatibilityMode.Excel2007;
        }
        return book;
    }

    /// <summary>
    /// Writes one output line per kept grid row. Fixed rows and columns are included only with
    /// IncludeFixedCells, detail rows are always left out, and the VisibleOnly, SelectedRowsOnly,
    /// SelectedRangesOnly and ExcludeEmptyRows flags filter further.
    /// </summary>
    void SaveTxt(StreamWriter sw, FileFlags flags, string colSep, string rowSep)
    {
        bool fixedCells = (flags & FileFlags.IncludeFixedCells) != 0;
        bool visibleCells = (flags & FileFlags.VisibleOnly) != 0;
        bool selectedRowsOnly = (flags & FileFlags.SelectedRowsOnly) != 0;
        bool excludeEmptyRows = (flags & FileFlags.ExcludeEmptyRows) != 0;
        bool selectedRangesOnly = (flags & FileFlags.SelectedRangesOnly) != 0;

        // The two selection flags together produce empty output here: the text entry points do not
        // check them, unlike the Excel ones.
        if (selectedRangesOnly && selectedRowsOnly)
        {
            return;
        }

        // The selected ranges are built once per export and are only read inside the column loop
        // when SelectedRangesOnly is set.
        List<CellRange> ranges = null;
        if (selectedRangesOnly)
        {
            ranges = GetSelectedRanges();
        }

        int row = fixedCells ? 0 : _rows.Fixed;

        while (row < _rows.Count)
        {
            Row r = _rows[row];

            // && binds tighter than ||, so a row is skipped if it is hidden under VisibleOnly, is
            // a DetailRow, or is an unselected non-fixed row under SelectedRowsOnly. Fixed rows
            // are never dropped by the selection test.
            if (visibleCells && !r.IsVisible || r is DetailRow ||
                (selectedRowsOnly && row >= _rows.Fixed && !GetRowselected(_g, row)))
            {
                row++;
                continue;
            }

            int col = fixedCells ? 0 : _cols.Fixed;

            // The empty test starts at the same first column as the output, so fixed columns count
            // toward "not empty" only when IncludeFixedCells is set.
            if (excludeEmptyRows && IsEmptyRow(row, col, _cols.Count))
            {
                row++;
                continue;
            }

            // id is true until the first cell of the row is written, so the separator goes before
            // every cell except the first. For example, cells A, B, C become "A,B,C".
            var id = true;
            while (col < _cols.Count)
            {
                Column c = _cols[col];
                // Filtered-out columns leave no empty field behind, so under SelectedRangesOnly
                // rows can have different field counts. The Excel path keeps such cells as empty
                // positions instead.
                if (visibleCells && !c.IsVisible ||
                    selectedRangesOnly && !ranges.Any(x => x.Contains(row, col)))
                {
                    col++;
                    continue;
                }

                // get cell data
                string s = _g.GetDataDisplay(row, col);
                if (s == null)
                {
                    s = string.Empty;
                }
                // quote values with column or row separators
                if (string.IsNullOrEmpty(s))
                {
                    // Boolean columns can have empty display text, for example when shown as check
                    // boxes. Their raw value is written instead: true becomes "True", and null
                    // becomes an empty string.
                    if (c.DataType == typeof(bool) || c.DataType == typeof(bool?))
                    {
                        var data = _g.GetData(row, col, true);
                        s = string.Format("{0}", data);
                    }
                }
                // CSV-style quoting: embedded quotes are doubled, and the field is wrapped in
                // quotes when it contains a quote, a newline, the column separator or the row
                // separator. Example: He said "hi" becomes "He said ""hi""".
                bool hasQuotes = s.IndexOf("\"") > -1;
                if (hasQuotes)
                {
                    s = s.Replace("\"", "\"\"");
                }
                if (hasQuotes ||
                    s.IndexOf('\n') > -1 ||
                    s.IndexOf(colSep) > -1 ||
                    s.IndexOf(rowSep) > -1)
                {
                    s = string.Format("\"{0}\"", s);
                }

                // indent, if its a node...
                var indent = GetNodeIndent(row, col);
                if (indent > 0)
                {
                    indent = indent / _g.Tree.Indent;
                    s = new string(' ', indent * 2) + s;
                }

                // write, add rowSep if last
                if (!id)
                    sw.Write(colSep);
                sw.Write(s);
                id = false;
                col++;
            }

            // The test uses the grid row index, so a CRLF follows every written row except when
            // that row is the grid's final row, Count - 1.
            if (row < _rows.Count - 1)
            {
                sw.Write(rowSep);
            }

            row++;
        }
    }

    /// <summary>
    /// Prepares the target sheet and then writes the grid into it. An existing sheet with the same
    /// name is removed and recreated after the other sheets' formulas are captured. Gridlines and
    /// print settings are set up, and grid state changed for the export is restored in the finally
    /// block even if writing fails.
    /// </summary>
    void Save(C1XLBook book, string sheetName, FileFlags flags, PrinterSettings printerSettings, bool sheetExists)
    {
        bool dataOnly = flags.HasFlag(FileFlags.DataOnly);

        // create workbook/sheet
        if (sheetName == null || sheetName == string.Empty)
        {
            // A null or empty sheet name falls back to "Sheet1".
            sheetName = "Sheet1";
        }
        // Formulas of every other sheet are read before the named sheet is removed and written
        // back after the new sheet is added, keyed by the same XLSheet objects.
        Dictionary<XLSheet, Dictionary<Point, string>> cachedFormulas = null;
        if (sheetExists && book.Sheets.Contains(sheetName))
        {
            cachedFormulas = GetCachedFormulas(book.Sheets, sheetName);
            book.Sheets.Remove(sheetName);
        }

        XLSheet sheet = book.Sheets.Add(sheetName);
        if (cachedFormulas != null)
        {
            RestoreFormulas(cachedFormulas);
        }

        // setup sheet
        if (!dataOnly)
        {
            // Unless DataOnly is set, the Normal style's border drives the sheet gridlines: no
            // border style or zero width hides them, and any colour other than
            // SystemColors.Control becomes the grid colour. Control keeps the sheet's default
            // colour.
            CellBorder b = _g.Styles.Normal.Border;
            if (b.Style == BorderStyleEnum.None || b.Width == 0)
            {
                sheet.ShowGridLines = false;
            }
            else if (!b.Color.Equals(SystemColors.Control))
            {
                sheet.GridColor = b.Color;
            }
        }

        // setup printer
        if (printerSettings != null)
        {
            // System.Drawing margins are in hundredths of an inch, so dividing by 100 gives
            // inches; a margin of 75 becomes 0.75.
            XLPrintSettings ps = sheet.PrintSettings;
            ps.PaperKind = (short)printerSettings.DefaultPageSettings.PaperSize.Kind;
            ps.Landscape = printerSettings.DefaultPageSettings.Landscape;
            Margins m = printerSettings.DefaultPageSettings.Margins;
            ps.MarginLeft = (double)m.Left / 100;
            ps.MarginRight = (double)m.Right / 100;
            ps.MarginTop = (double)m.Top / 100;
            ps.MarginBottom = (double)m.Bottom / 100;
        }

        // cache stuff to avoid funny side-effects
        var oldAddNew = _g.AllowAddNew;
        var oldHL = _g.HighLight;
        var oldFrzR = _rows.Frozen;
        var oldFrzC = _cols.Frozen;

        // save grid
        try
        {
            // BeginUpdate is paired with EndUpdate in the finally block. Highlighting is switched
            // off and the add-new row disabled while cell styles and data are read.
            _g.BeginUpdate();
            _g.HighLight = HighLightEnum.Never;
            _g.AllowAddNew = false;

            // NoFreezing zeroes the grid's frozen counts only for the duration of the export;
            // SaveGridToExcel also skips freeze panes for this flag.
            if ((flags & FileFlags.NoFreezing) != 0)
            {
                _rows.Frozen = 0;
                _cols.Frozen = 0;
            }

            SaveGridToExcel(sheet, flags);
        }
        finally
        {
            // restore all stuff we changed
            _g.AllowAddNew = oldAddNew;
            _rows.Frozen = oldFrzR;
            _cols.Frozen = oldFrzC;
            _g.HighLight = oldHL;
            _g.EndUpdate();
        }
    }

    /// <summary>
    /// Scans every cell of every sheet except the one being replaced and records non-empty
    /// formulas. Point.X holds the row and Point.Y the column, and RestoreFormulas reads them back
    /// the same way. Sheets without formulas get no entry.
    /// </summary>
    Dictionary<XLSheet, Dictionary<Point, string>> GetCachedFormulas(XLSheetCollection sheets, string skipSheetName)
    {
        var formulas = new Dictionary<XLSheet, Dictionary<Point, string>>();
        foreach (XLSheet sheet in sheets)
        {
            if (sheet.Name == skipSheetName)
                continue;
            for (int i = 0; i < sheet.Rows.Count; i++)
            {
                for (int j = 0; j < sheet.Columns.Count; j++)
                {
                    // cache the formula of this cell, if it has one
                    var f = sheet[i, j].Formula;
                    if (string.IsNullOrEmpty(f))
                        continue;
                    Dictionary<Point, string> sheetFormulas;
                    if (!formulas.TryGetValue(sheet, out sheetFormulas))
                    {
                        sheetFormulas = new Dictionary<Point, string>();
                        formulas.Add(sheet, sheetFormulas);
                    }
                    sheetFormulas.Add(new Point(i, j), f);
                }
            }
        }
        return formulas;
    }

    /// <summary>
    /// Writes each cached formula back to the same sheet object and cell position it was read from.
    /// </summary>
    void RestoreFormulas(Dictionary<XLSheet, Dictionary<Point, string>> formulas)
    {
        foreach (var sheetWithFormulas in formulas)
        {
            var s = sheetWithFormulas.Key;
            foreach (var rowCol in sheetWithFormulas.Value)
            {
                var pos = rowCol.Key;
                var r = pos.X;
                var c = pos.Y;
                var f = rowCol.Value;
                s[r, c].Formula = f;
            }
        }
    }

    /// <summary>
    /// Writes the grid into the sheet in three passes: row sizes, visibility and outline levels;
    /// column widths and visibility; then cell values, styles, images and merged ranges. Merged
    /// ranges and frozen panes are applied afterwards. When the grid is Transposed, grid rows
    /// become sheet columns and grid columns become sheet rows.
    /// </summary>
    void SaveGridToExcel(XLSheet sheet, FileFlags flags)
    {
        // setup
        bool fixedCells = flags.HasFlag(FileFlags.IncludeFixedCells);
        bool asDisplayed = flags.HasFlag(FileFlags.AsDisplayed);
        bool visibleCells = flags.HasFlag(FileFlags.VisibleOnly);
        bool selectedRowsOnly = flags.HasFlag(FileFlags.SelectedRowsOnly);
        bool saveMergedRanges = flags.HasFlag(FileFlags.SaveMergedRanges);
        bool freeze = !flags.HasFlag(FileFlags.NoFreezing);
        bool outline = flags.HasFlag(FileFlags.Outline);
        bool excludeEmptyRows = flags.HasFlag(FileFlags.ExcludeEmptyRows);
        bool selectedRangesOnly = flags.HasFlag(FileFlags.SelectedRangesOnly);
        bool dataOnly = flags.HasFlag(FileFlags.DataOnly);

        // Both selection flags together write nothing; the Excel entry points already throw for
        // this combination.
        if (selectedRangesOnly && selectedRowsOnly)
        {
            return;
        }

        List<CellRange> ranges = null;
        if (selectedRangesOnly)
        {
            ranges = GetSelectedRanges();
        }

        // start save
        if (saveMergedRanges)
        {
            // work for C1FlexGrid only
            var g = _g as C1FlexGrid;
            // Merged ranges need GetMergedRange from C1FlexGrid, so any other grid type, or
            // merging set to None, turns the option off.
            if (g == null || g.AllowMerging == AllowMergingEnum.None)
            {
                saveMergedRanges = false;
            }
        }
        var iStartRow = fixedCells ? 0 : _rows.Fixed;
        var iStartCol = fixedCells ? 0 : _cols.Fixed;
        var nRows = _rows.Count;
        var nCols = _cols.Count;
        // These are one less than the number of rows or columns from the start index. For example,
        // with one fixed row, no data rows and no IncludeFixedCells, rowCount is 1 - 1 - 1 = -1
        // and the sheet is left empty.
        int rowCount = nRows - iStartRow - 1;
        int colCount = nCols - iStartCol - 1;
        if (rowCount < 0 || colCount < 0)
        {
            return;
        }

        // use the grid's font and ForeColor as the default font
        if (!dataOnly)
        {
            // Grid font and fore colour become the workbook default font unless DataOnly is set.
            sheet.Book.DefaultFont = XLFontConverter.ToXLFont(_g.Font, _g.ForeColor);
        }

        // save row/col dimensions
        sheet.DefaultRowHeight = C1XLBook.PixelsToTwips(_rows.DefaultSize);
        sheet.DefaultColumnWidth = C1XLBook.PixelsToTwips(_cols.DefaultSize);

        // save cell styles and data
        Dictionary<Point, Dictionary<Style, XLStyle>> allXlStyles = new Dictionary<Point, Dictionary<Style, XLStyle>>();

        // cells in outline are below their header
        if (outline)
        {
            sheet.OutlinesBelow = false;
        }

        // check transposed and build sheet data accordingly
        bool isTransposed = _g.Transposed;
        // xlRow counts only rows that are kept, so skipped grid rows leave no gaps. The data pass
        // must skip exactly the same rows through SkipRow for the sheet rows to line up.
        int xlRow = 0;
        for (int row = iStartRow; row < nRows; row++)
        {
            // check for visible and empty rows
            Row r = _rows[row];
            if (this.SkipRow(r, row, visibleCells, selectedRowsOnly, excludeEmptyRows, iStartCol, nCols))
            {
                continue;
            }
            var xlR = isTransposed ? null : sheet.Rows[xlRow];
            var xlC = isTransposed ? sheet.Columns[xlRow] : null;
            int height = 0;
            var setHt = false;
            // Visible rows use their displayed height. Hidden rows keep an explicit Height when
            // one is set (greater than -1); otherwise no height is written and the sheet default
            // applies.
            if (r.IsVisible)
            {
                height = C1XLBook.PixelsToTwips(r.HeightDisplay);
                setHt = true;
            }
            else if (r.Height > -1)
            {
                height = C1XLBook.PixelsToTwips(r.Height);
                setHt = true;
            }
            // In transposed output, a grid row's height becomes the width of the matching sheet
            // column.
            if (isTransposed && setHt)
            {
                xlC.Width = height;
            }
            else if (!isTransposed && setHt)
            {
                xlR.Height = height;
            }

            // apply outline background information
            if (outline)
            {
                // Node rows carry their tree level and collapsed state, and data rows under a node
                // are placed one level deeper. With outline levels 0 and 1, a node row and its
                // child rows form one group.
                if (r.IsNode)
                {
                    xlR.OutlineLevel = r.Node.Level;
                    xlR.Collapsed = r.Node.Collapsed;
                }
                else if (r.Node != null)
                {
                    xlR.OutlineLevel = r.Node.Level + 1;
                }
            }

            // hide rows
            if (!isTransposed)
            {
                // Rows that are kept but not visible are still written and marked hidden in the
                // sheet, which happens only when VisibleOnly is not set.
                xlR.Visible = r.Visible;
            }
            else
            {
                xlC.Visible = r.Visible;
            }
            xlRow++;
        }

        // save column dimensions
        int xlCol = 0;
        // Only VisibleOnly filters columns in this pass. Selection filters never remove whole
        // columns, so xlCol matches the data pass, where unselected cells still advance xlCol.
        for (int col = iStartCol; col < nCols; col++)
        {
            Column c = _cols[col];

            // check visibility option
            if (visibleCells && !c.IsVisible)
            {
                continue;
            }

            // create column/row
            var xlC = isTransposed ? null : sheet.Columns[xlCol];      // 1:1 mapping of columns and rows
            var xlR = isTransposed ? sheet.Rows[xlCol] : null;       // 1:1 mapping of columns and rows

            // apply column Visibility information
            if (!isTransposed)
            {
                xlC.Visible = c.Visible;
            }
            else
            {
                xlR.Visible = c.Visible;
            }

            // set width
            int width = C1XLBook.PixelsToTwips(c.WidthDisplay);
            if (!isTransposed)
            {
                xlC.Width = width;
            }
            else
            {
                xlR.Height = width;
            }
            xlCol++;
        }

        // create locals to save bombarding the Excel object model
        var xlRows = new ArrayList(); // cellRanges
        var iFixedRow = fixedCells ? 0 : _rows.Fixed;
        var iFixedCol = fixedCells ? 0 : _cols.Fixed;

        // save data
        xlRow = 0;
        for (int row = iStartRow; row < nRows; row++)
        {
            // check for visible and empty rows
            Row r = _rows[row];
            if (SkipRow(r, row, visibleCells, selectedRowsOnly, excludeEmptyRows, iStartCol, nCols))
            {
                continue;
            }

            // push cells to Excel
            xlCol = 0;
            for (int col = iStartCol; col < nCols; col++)
            {
                Column cc = _cols[col];
                if (visibleCells && !cc.IsVisible)
                {
                    continue;
                }
                // Under SelectedRangesOnly an unselected cell still advances xlCol, so selected
                // cells keep their column position and the skipped ones stay empty.
                if (selectedRangesOnly && !ranges.Any(x => x.Contains(row, col)))
                {
                    xlCol++;
                    continue;
                }


                // get visual style
                var cs = _g.GetCellStyleDisplay(row, col);
                var value = _g.GetData(row, col, true);
                var cellImg = _g.GetCellImage(row, col);

                // AsDisplayed replaces the raw value with the data-map display value and any text
                // an owner-draw handler substitutes.
                if (asDisplayed)
                {
                    value = GetDisplayValue(cs, allXlStyles, row, col, value);
                }

                // Values whose TypeCode is Object are turned into strings. Primitives, decimal,
                // DateTime and strings keep their type, so numbers and dates reach the sheet as
                // values.
                if (value != null && Type.GetTypeCode(value.GetType()) == TypeCode.Object)
                {
                    value = value.ToString();
                }
                var s = value as string;
                if (s != null)
                {
                    // Carriage returns are removed and tabs become spaces, while line feeds are
                    // kept so the word-wrap check below can detect multi-line text.
                    s = s.Replace("\r", string.Empty);
                    s = s.Replace('\t', ' ');

                    // indent, if its a node...
                    var indent = GetNodeIndent(row, col);
                    // Here (Level + 1) - 1 gives the node level, so a level-2 node gets four
                    // spaces and a level-0 node none. A non-tree cell gives 0 / Indent - 1 = -1,
                    // which adds nothing.
                    indent = indent / _g.Tree.Indent - 1;
                    if (indent > 0)
                    {
                        s = new string(' ', indent * 2) + s;
                    }
                    value = s;
                }

                // use word wrap if there's a CR in the text
                if (cs.WordWrap == false && value is string && ((string)value).IndexOf('\n') > -1)
                {
                    // The style is cloned before WordWrap is changed so the grid's shared style
                    // object is left unchanged.
                    cs = cs.Clone();
                    cs.WordWrap = true;
                }

                // The OwnerDrawCell event is raised with no Graphics and an empty rectangle, and
                // the handler may change text, style or image. With AsDisplayed the event is also
                // raised earlier by TryApplyOwnerDrawToValue, so a handler runs twice for such
                // cells.
                if (_g.DrawMode == DrawModeEnum.OwnerDraw)
                {
                    // raise OwnerDrawCell event
                    var text = value == null ? string.Empty : value.ToString();
                    var e = new OwnerDrawCellEventArgs(_g, null, row, col, cs, Rectangle.Empty, text, null, default(DrawColorMode));
                    _g.RiseOwnerDrawCell(e);
                    if (e.Text != text)
                    {
                        value = e.Text;
                    }
                    if (e.Style != cs)
                    {
                        // The handler's style is merged onto a clone so the grid's style object is
                        // not modified.
                        cs = cs.Clone();
                        cs.MergeWith(e.Style);
                    }
                    if (e.Image != cellImg)
                    {
                        cellImg = e.Image;
                    }
                }

                // create/cache XLStyle
                var cell = isTransposed ? sheet[xlCol, xlRow] : sheet[xlRow, xlCol];
                cell.Value = value;
                // The returned style can be null: in DataOnly mode only DateTime values get a
                // style, one that carries just a number format.
                cell.Style = ConvertToXLStyle(sheet.Book, cs, allXlStyles, value, dataOnly);
                if (!dataOnly)
                {
                    SaveCellImage(cellImg, row, col, cs, sheet, cell, isTransposed ? xlCol : xlRow, isTransposed ? xlRow : xlCol, saveMergedRanges);
                }
                if (saveMergedRanges)
                {
                    // save merged cells if present
                    var mgRange = ((C1FlexGrid)_g).GetMergedRange(row, col);

                    // skip hidden leading columns and rows of the merged range
                    if (visibleCells)
                    {
                        // With VisibleOnly, hidden leading columns and rows of a merge are stepped
                        // over so the range starts at its first visible cell. Only the cell at
                        // that start records the range, so each merge is added once.
                        for (; mgRange.c1 < mgRange.c2 && !_cols[mgRange.c1].Visible; mgRange.c1++) ;
                        for (; mgRange.r1 < mgRange.r2 && !_rows[mgRange.r1].Visible; mgRange.r1++) ;
                    }

                    if (!mgRange.IsSingleCell && mgRange.r1 == row && mgRange.c1 == col)
                    {
                        // calculate merging row spanned
                        var rs = mgRange.r2 - mgRange.r1;
                        var cs1 = mgRange.c2 - mgRange.c1;

                        for (int i = mgRange.r1; i <= mgRange.r2 && visibleCells; i++)
                        {
                            if (!_rows[i].IsVisible)
                            {
                                rs--;
                            }
                        }

                        for (int i = mgRange.c1; i <= mgRange.c2 && visibleCells; i++)
                        {
                            if (!_cols[i].IsVisible)
                            {
                                cs1--;
                            }
                        }

                        mgRange.r1 = iFixedRow + xlRow;
                        mgRange.c1 = iFixedCol + xlCol;
                        mgRange.r2 = mgRange.r1 + rs;
                        mgRange.c2 = mgRange.c1 + cs1;
                        xlRows.Add(mgRange);
                    }
                }

                xlCol++;
            }

            xlRow++;
        }

        // clean up
        allXlStyles.Clear();

        // save cell ranges
        foreach (CellRange cellRange in xlRows)
        {
            // Undoes the fixed offsets added when the range was recorded. Transposed output swaps
            // rows and columns of the range.
            var newCellRange = isTransposed
                                   ? new XLCellRange(cellRange.c1 - iFixedCol, cellRange.c2 - iFixedCol, cellRange.r1 - iFixedRow, cellRange.r2 - iFixedRow)
                                   : new XLCellRange(cellRange.r1 - iFixedRow, cellRange.r2 - iFixedRow, cellRange.c1 - iFixedCol, cellRange.c2 - iFixedCol);
            sheet.MergedCells.Add(newCellRange);
        }

        // freeze panes (unless specified otherwise)
        if (freeze)
        {
            // Frozen counts lose one for each hidden frozen row or column under VisibleOnly, and
            // gain the fixed rows and columns under IncludeFixedCells, less hidden fixed ones. For
            // example, Fixed = 1, Frozen = 2 with one hidden frozen row, under both flags, gives 2
            // - 1 + 1 = 2 frozen sheet rows.
            var frozenRows = _rows.Frozen;
            var frozenCols = _cols.Frozen;

            if (visibleCells)
            {
                int topRowLimit;
                int leftColLimit;
                {
                    topRowLimit = _rows.Fixed + _rows.Frozen;

                    for (var row = _rows.Fixed; row < topRowLimit; row++)
                    {
                        if (!_rows[row].IsVisible)
                        {
                            frozenRows--;
                        }
                    }

                    leftColLimit = _cols.Fixed + _cols.Frozen;

                    for (var col = _cols.Fixed; col < leftColLimit; col++)
                    {
                        if (!_cols[col].IsVisible)
                        {
                            frozenCols--;
                        }
                    }
                }
            }

            if (fixedCells)
            {
                frozenRows += _rows.Fixed;
                frozenCols += _cols.Fixed;

                if (visibleCells)
                {
                    for (int row = 0; row < _rows.Fixed; row++)
                    {
                        if (!_rows[row].IsVisible)
                        {
                            frozenRows--;
                        }
                    }

                    for (int col = 0; col < _cols.Fixed; col++)
                    {
                        if (!_cols[col].IsVisible)
                        {
                            frozenCols--;
                        }
                    }
                }
            }

            sheet.Rows.Frozen = frozenRows;
            sheet.Columns.Frozen = frozenCols;
        }
    }

    /// <summary>
    /// Row filter shared by both Excel row passes, so the row dimension pass and the data pass skip
    /// the same rows and xlRow stays aligned. The rules match the text export: hidden rows under
    /// VisibleOnly, detail rows, unselected non-fixed rows under SelectedRowsOnly, and empty rows
    /// under ExcludeEmptyRows.
    /// </summary>
    bool SkipRow(Row r, int index, bool visibleCells, bool selectedRowsOnly, bool excludeEmptyRows, int iStartCol, int nCols)
    {
        if (visibleCells && !r.IsVisible)
        {
            return true;
        }
        if (r is DetailRow)
        {
            return true;
        }
        if (selectedRowsOnly && index >= _rows.Fixed && !GetRowselected(_g, index))
        {
            return true;
        }
        if (excludeEmptyRows && IsEmptyRow(index, iStartCol, nCols))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The data map is applied first; owner-draw text, when it differs from the grid's display
    /// text, then overrides the result.
    /// </summary>
    private object GetDisplayValue(CellStyle cs, Dictionary<Point, Dictionary<Style, XLStyle>> allXlStyles, int row, int col, object value)
    {
        value = ApplyDataMap(cs, value);
        value = TryApplyOwnerDrawToValue(cs, allXlStyles, row, col, value);

        return value;
    }

    /// <summary>
    /// A null value or a style without a DataMap returns the value unchanged. Multi-column
    /// dictionaries supply their own display value; any other map is indexed by the value, with the
    /// result returned as is and an exception from the indexer leaving the original value.
    /// </summary>
    private static object ApplyDataMap(CellStyle cs, object value)
    {
        if (value == null)
        {
            return value;
        }

        IDictionary map = cs?.DataMap;
        if (map == null)
        {
            return value;
        }

        IC1MultiColumnDictionary multiColDict = map as IC1MultiColumnDictionary;
        if (multiColDict != null)
        {
            return multiColDict.GetDisplayValue(value);
        }

        try
        {
            return map[value];
        }
        catch { }
        return value;
    }

    /// <summary>
    /// Raises OwnerDrawCell with a real Graphics when the grid is owner-drawn or has a renderer. A
    /// changed style becomes a new CellStyle whose cache key is removed from allXlStyles; the
    /// method returns only the text. The handler's text replaces the value only when it differs
    /// from GetDataDisplay.
    /// </summary>
    private object TryApplyOwnerDrawToValue(CellStyle cs, Dictionary<Point, Dictionary<Style, XLStyle>> allXlStyles, int row, int col, object value)
    {
        if (_g.DrawMode != DrawModeEnum.OwnerDraw && _g.GetRenderer() == null)
        {
            return value;
        }

        var orgText = _g.GetDataDisplay(row, col);

        using (Graphics g = _g.CreateGraphics())
        {
            var e = new OwnerDrawCellEventArgs(_g, g, row, col, cs, Rectangle.Empty, orgText, null, default(DrawColorMode));
            _g.RiseOwnerDrawCell(e);
            if (e.Style != cs)
            {
                cs = new CellStyle(e.StyleDisplay);
                var cachedStyleKey = GetStyleKey(cs);
                allXlStyles.Remove(cachedStyleKey);
            }

            if (e.Text != orgText)
            {
                return e.Text;
            }
        }

        return value;
    }

    /// <summary>
    /// With several selection ranges, the first two decide the mode: the same row span means the
    /// ranges share rows, otherwise columns. Every range must share rows (or columns) with the
    /// first; any mismatch replaces the result with just the current Selection. One range or none
    /// is copied as is.
    /// </summary>
    private List<CellRange> GetSelectedRanges()
    {
        var ranges = new List<CellRange>();
        var selectionRanges = _g.SelectionRanges;

        if (selectionRanges.Count > 1)
        {
            var prevRange = selectionRanges[0];
            var currRange = selectionRanges[1];

            bool isRowSelectionMode = currRange.r1 == prevRange.r1 && currRange.r2 == prevRange.r2;

            foreach (var currRange2 in selectionRanges)
            {
                if (isRowSelectionMode)
                {
                    if (currRange2.r1 != prevRange.r1 || currRange2.r2 != prevRange.r2)
                    {
                        ranges.Clear();
                        ranges.Add(_g.Selection);
                        break;
                    }
                }
                if (!isRowSelectionMode)
                {
                    if (currRange2.c1 != prevRange.c1 || currRange2.c2 != prevRange.c2)
                    {
                        ranges.Clear();
                        ranges.Add(_g.Selection);
                        break;
                    }
                }
                ranges.Add(currRange2);
            }
        }
        else
        {
            ranges.AddRange(selectionRanges);
        }
        return ranges;
    }

    #endregion

    #region ** private utility methods
    /// <summary>
    /// ListBox selection mode uses each row's Selected flag; other modes test whether the row falls
    /// inside the current Selection range.
    /// </summary>
    static bool GetRowselected(C1FlexGridBase g, int row)
    {
        if (g.SelectionMode == SelectionModeEnum.ListBox)
        {
            return g.Rows[row].Selected;
        }
        return g.Selection.ContainsRow(row);
    }

    /// <summary>
    /// Returns a cached XLStyle when a style with the same key and an equal style chain was
    /// converted before; otherwise builds one. Colours are copied only when they differ from the
    /// system window defaults, and the font takes the style's fore colour. TextDirection maps to
    /// rotation, and TextAlign maps to horizontal and vertical alignment. Boolean cells get no .NET
    /// format. DataOnly builds a format-only style for DateTime and returns null for everything
    /// else.
    /// </summary>
    static XLStyle ConvertToXLStyle(C1XLBook book, CellStyle cg, Dictionary<Point, Dictionary<Style, XLStyle>> allXlStyles, object value, bool dataOnly)
    {
        if (cg == null)
        {
            return null;
        }

        // check if this style was already written.
        Point cachedStyleKey = GetStyleKey(cg);
        Dictionary<Style, XLStyle> differentStyles = null;
        if (allXlStyles.TryGetValue(cachedStyleKey, out differentStyles))
        {
            var style = cg.Style;
            foreach (var kv in differentStyles)
            {
                Style diffStyle = kv.Key;
                if (StyleEquals(style, diffStyle))
                {
                    return kv.Value;
                }
            }
        }

        // get style's type
        var type = cg.DataType;
        // The column data type takes precedence; the runtime type of the value is used only when
        // the style has no DataType.
        if (type == null && value != null)
        {
            type = value.GetType();
        }

        // get style for this cell
        XLStyle xlSt = null;
        if (!dataOnly)
        {
            xlSt = new XLStyle(book);
            if (cg.ForeColor != SystemColors.WindowText)
            {
                xlSt.ForeColor = cg.ForeColor;
            }
            if (cg.BackColor != SystemColors.Window && cg.BackColor != SystemColors.Control)
            {
                xlSt.ForeColor = cg.ForeColor;
                xlSt.BackColor = cg.BackColor;
            }

            xlSt.Font = XLFontConverter.ToXLFont(cg.Font, xlSt.ForeColor);

            xlSt.WordWrap = cg.WordWrap;
            switch (cg.TextDirection)
            {
                case TextDirectionEnum.Up:
                    xlSt.Rotation = 90;
                    break;
                case TextDirectionEnum.Down:
                    xlSt.Rotation = 180;
                    break;
            }
            switch (cg.TextAlign)
            {
                case TextAlignEnum.CenterBottom:
                    xlSt.AlignHorz = XLAlignHorz.Center;
                    xlSt.AlignVert = XLAlignVert.Bottom;
                    break;
                case TextAlignEnum.CenterCenter:
                    xlSt.AlignHorz = XLAlignHorz.Center;
                    xlSt.AlignVert = XLAlignVert.Center;
                    break;
                case TextAlignEnum.CenterTop:
                    xlSt.AlignHorz = XLAlignHorz.Center;
                    xlSt.AlignVert = XLAlignVert.Top;
                    break;
                case TextAlignEnum.GeneralBottom:
                    xlSt.AlignHorz = XLAlignHorz.General;
                    xlSt.AlignVert = XLAlignVert.Bottom;
                    break;
                case TextAlignEnum.GeneralCenter:
                    xlSt.AlignHorz = XLAlignHorz.General;
                    xlSt.AlignVert = XLAlignVert.Center;
                    break;
                case TextAlignEnum.GeneralTop:
                    xlSt.AlignHorz = XLAlignHorz.General;
                    xlSt.AlignVert = XLAlignVert.Top;
                    break;
                case TextAlignEnum.LeftBottom:
                    xlSt.AlignHorz = XLAlignHorz.Left;
                    xlSt.AlignVert = XLAlignVert.Bottom;
                    break;
                case TextAlignEnum.LeftCenter:
                    xlSt.AlignHorz = XLAlignHorz.Left;
                    xlSt.AlignVert = XLAlignVert.Center;
                    break;
                case TextAlignEnum.LeftTop:
                    xlSt.AlignHorz = XLAlignHorz.Left;
                    xlSt.AlignVert = XLAlignVert.Top;
                    break;
                case TextAlignEnum.RightBottom:
                    xlSt.AlignHorz = XLAlignHorz.Right;
                    xlSt.AlignVert = XLAlignVert.Bottom;
                    break;
                case TextAlignEnum.RightCenter:
                    xlSt.AlignHorz = XLAlignHorz.Right;
                    xlSt.AlignVert = XLAlignVert.Center;
                    break;
                case TextAlignEnum.RightTop:
                    xlSt.AlignHorz = XLAlignHorz.Right;
                    xlSt.AlignVert = XLAlignVert.Top;
                    break;
            }
            var fmt = type == typeof(Boolean) ? string.Empty : cg.Format;
            xlSt.Format = XLStyle.FormatDotNetToXL(fmt, type);
            // An Excel format ending in a section separator gets a text section "@" appended; for
            // example "0.00;" becomes "0.00;@".
            if (xlSt.Format.EndsWith(";"))
                xlSt.Format += "@";
        }
        else if (type == typeof(DateTime))
        {
            xlSt = new XLStyle(book);
            xlSt.Format = XLStyle.FormatDotNetToXL(cg.Format, type);
        }

        // remember and return it
        if (xlSt != null)
        {
            SaveInDifferentStylesDict(cachedStyleKey, differentStyles, allXlStyles, cg, xlSt);
        }
        return xlSt;
    }

    /// <summary>
    /// Walks both parent chains in step. At each level the contexts must match, the attribute
    /// tables must have the same count, and every attribute value must be the very same object. The
    /// chains are equal only if they also end together.
    /// </summary>
    static bool StyleEquals(Style st1, Style st2)
    {
        Style pst1 = st1, pst2 = st2;
        for (; pst1 != null && pst2 != null; pst1 = pst1.GetParent(), pst2 = pst2.GetParent())
        {
            if (pst1.GetContext() != pst2.GetContext())
            {
                return false;
            }

            var hs1 = pst1.GetAttributeHashTable();
            var hs2 = pst2.GetAttributeHashTable();

            if (hs1.Count != hs2.Count)
            {
                return false;
            }
            foreach (System.Collections.DictionaryEntry de in hs1)
            {
                object pObj1 = de.Value;
                object pObj2 = hs2[de.Key];

                if (!Object.ReferenceEquals(pObj1, pObj2))
                {
                    return false;
                }

                var sb1 = pObj1 as SolidBrush;
                var sb2 = pObj2 as SolidBrush;
                if (!new SolidBrushComparer().Equals(sb1, sb2))
                {
                    return false;
                }
            }
        }
        
        if (!ReferenceEquals(pst1, pst2))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Creates the bucket for this key on first use. The stored key is a deep copy of the style
    /// chain, a separate object from the cell's live style.
    /// </summary>
    static void SaveInDifferentStylesDict(Point key, Dictionary<Style, XLStyle> differentStyles, Dictionary<Point, Dictionary<Style, XLStyle>> allXlStyles, CellStyle cs, XLStyle xlStyle)
    {
        if (differentStyles == null)
        {
            differentStyles = new Dictionary<Style, XLStyle>();
            allXlStyles[key] = differentStyles;
        }
        var styleKey = DeepClone(cs.Style);
        differentStyles[styleKey] = xlStyle;
    }

    /// <summary>
    /// Copies the style without its parent, then walks down the chain replacing each level's parent
    /// with its own copy, giving a fully separate chain.
    /// </summary>
    static Style DeepClone(Style style)
    {
        style = style.DeepClone(ignoreParent: true);
        for (Style st = style; st != null; st = st.GetParent())
        {
            var parent = st.GetParent();
            st.SetParent(parent?.DeepClone(true), clearCache: false);
        }
        return style;
    }

    /// <summary>
    /// Returns a point (x=hashCode(this), y = hashCode(this.getParent())
    /// to be used instead of the CellStyle as key for Hashtables... If you
    /// call this for two CellStyles with the same context and the same attribute values
    /// it returns the same point value...
    /// </summary>
    /// <param name="cs">The CellStyle that we want to obtain a hash's point of</param>
    /// <returns>The point representing this style.</returns>
    static Point GetStyleKey(CellStyle cs)
    {
        // Equal keys only narrow the search; ConvertToXLStyle still confirms each candidate in the
        // bucket with StyleEquals.
        var style = cs.Style;
        var parent = style.GetParent();
        var key = parent == null ? style : parent; // use parent to ignore style-specific attributes                        
        return new Point(style.GetHashCode(), key.GetHashCode());
    }

    // calculate indent required to align a hierarchical cell to its parent
    // return zero if the cell is not a hierarchical
    private int GetNodeIndent(int row, int col)
    {
        // check that this is an 'indent' column
        if (_g.Tree.Column != col || row < _rows.Fixed)
            return 0;

        // check that tree is visible
        if (_g.Tree.Style == TreeStyleFlags.None)
            return 0;

        // get column of node tree
        Node node = _rows[row].Node;
        // No node or a negative level gives no indent; a level-0 node returns one Tree.Indent and
        // a level-2 node three.
        if (node == null || node.Level < 0)
            return 0;

        // offset is level+1 indents
        return (node.Level + 1) * _g.Tree.Indent;
    }

    /// <summary>
    /// Places the cell's image as a picture shape anchored at the sheet cell, sized to the cell's
    /// displayed pixels converted to twips. With merged ranges, only the first cell of a merge gets
    /// the image, sized to the summed heights and widths of the whole range. Other cells in the
    /// merge add nothing.
    /// </summary>
    void SaveCellImage(Image cellImg, int row, int col, CellStyle cs, XLSheet sheet, XLCell cell, int xlRow, int xlCol, bool isMergedCell)
    {
        if (cellImg != null && cs.ImageAlign != ImageAlignEnum.Hide)
        {
            int width = _cols[col].WidthDisplay;
            int height = _rows[row].HeightDisplay;

            // working on merged cells
            if (isMergedCell)
            {
                var g = _g as C1FlexGrid;
                if (g != null)
                {
                    var mgRange = g.GetMergedRange(row, col);
                    if (!mgRange.IsSingleCell)
                    {
                        if (row == mgRange.r1 && col == mgRange.c1)
                        {
                            width = 0;
                            height = 0;
                            for (int i = mgRange.r1; i <= mgRange.r2; i++)
                            {
                                height += _rows[i].HeightDisplay;
                            }
                            for (int i = mgRange.c1; i <= mgRange.c2; i++)
                            {
                                width += _cols[i].WidthDisplay;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }


            Size size = new Size(C1XLBook.PixelsToTwips(width), C1XLBook.PixelsToTwips(height));
            ContentAlignment align = ContentAlignment.TopLeft;
            ImageScaling scal = ImageScaling.Scale;
            // AdjustImage supplies the scaling mode and, for Tile and TileStretch, a new bitmap
            // rendered at the cell's pixel size.
            cellImg = this.AdjustImage(cellImg, cs.ImageAlign, width, height, out align, out scal);

            // add image
            XLPictureShape img = new XLPictureShape(GrapeCity.Documents.Drawing.Image.FromBytes((byte[])new ImageConverter().ConvertTo(cellImg, typeof(byte[])), 0), size, XLAlignHorz.Left, XLAlignVert.Top, scal);
            img.Row = xlRow;
            img.Column = xlCol;
            sheet.Shapes.Add(img);

            // indent content to make room for the picture
            if (cs.Display == DisplayEnum.Stack)
            {
                // Stacked cells get an indent from the image width in twips divided by 120, so an
                // image 600 twips wide gives an indent of 5.
                cell.Style.Indent = C1XLBook.PixelsToTwips(cellImg.Width) / _indentPixels;
            }
        }
    }

    /// <summary>
    /// Maps the grid's image alignment to a ContentAlignment and a scaling mode. Scale shrinks
    /// only, Stretch shrinks and grows, and the fixed alignments keep ImageScaling.Scale. Tile and
    /// TileStretch return a new w-by-h bitmap in place of the original.
    /// </summary>
    Image AdjustImage(Image img, ImageAlignEnum align, int w, int h, out ContentAlignment ca, out ImageScaling scal)
    {
        // defaults
        ca = ContentAlignment.TopLeft; // maps to xlTopLeft
        scal = ImageScaling.Scale;

        // calculate alignment depending on the requested one
        switch (align)
        {
            // top left
            case ImageAlignEnum.LeftTop:
                ca = ContentAlignment.TopLeft; // maps to xlTopLeft
                break;

            // middle left
            case ImageAlignEnum.LeftCenter:
                ca = ContentAlignment.MiddleLeft; // maps to xlMiddleLeft
                break;

            // bottom left
            case ImageAlignEnum.LeftBottom:
                ca = ContentAlignment.BottomLeft; // maps to xlBottomLeft
                break;

            // top center
            case ImageAlignEnum.CenterTop:
                ca = ContentAlignment.TopCenter; // maps to xlTopCenter
                break;

            // middle center
            case ImageAlignEnum.CenterCenter:
                ca = ContentAlignment.MiddleCenter; // maps to xlMiddleCenter
                break;

            // bottom center
            case ImageAlignEnum.CenterBottom:
                ca = ContentAlignment.BottomCenter; // maps to xlBottomCenter
                break;

            // top right
            case ImageAlignEnum.RightTop:
                ca = ContentAlignment.TopRight; // maps to xlTopRight
                break;

            // middle right
            case ImageAlignEnum.RightCenter:
                ca = ContentAlignment.MiddleRight; // maps to xlMiddleRight
                break;

            // bottom right
            case ImageAlignEnum.RightBottom:
                ca = ContentAlignment.BottomRight; // maps to xlBottomRight
                break;

            // scale
            case ImageAlignEnum.Scale:
                ca = ContentAlignment.MiddleCenter; // maps to xlMiddleCenter
                scal = ImageScaling.Shrink;
                break;

            // stretch
            case ImageAlignEnum.Stretch:
                ca = ContentAlignment.MiddleCenter; // maps to xlMiddleCenter
                scal = ImageScaling.ShrinkAndGrow;
                break;

            // tile
            case ImageAlignEnum.Tile:
                img = this.TileImage(img, w, h);
                break;

            // nine-grid
            case ImageAlignEnum.TileStretch:
                img = this.NineGridImage(img, w, h);
                break;
        }

        // all done
        return img;
    }

    /// <summary>
    /// Returns a w-by-h bitmap in the source pixel format, filled by repeating the image from the
    /// top-left corner with a texture brush.
    /// </summary>
    Image TileImage(Image img, int w, int h)
    {
        // create bitmap of the right size
        var rc = new Rectangle(0, 0, w, h);
        var bmp = new Bitmap(w, h, img.PixelFormat);
        using (var g = Graphics.FromImage(bmp))
        {
            // fill rc by tiling img into it
            using (var brush = new TextureBrush(img))
            {
                g.FillRectangle(brush, rc);
            }

            //done
            return bmp;
        }
    }

    /// <summary>
    /// Stretches the image into w-by-h keeping its corners: corners are copied at size sz, edges
    /// stretch in one direction and the centre in both. For example, a 30x30 image into 100x40
    /// gives sz = 10x10, top and bottom edges 80x10 and a centre of 80x20. A target smaller than
    /// the image in both dimensions is simply scaled.
    /// </summary>
    Image NineGridImage(Image img, int w, int h)
    {
        // create bitmap of the right size
        var rc = new Rectangle(0, 0, w, h);
        var bmp = new Bitmap(w, h, img.PixelFormat);
        using (var g = Graphics.FromImage(bmp))
        {
            // if rc is smaller than img, just draw resized image
            if (rc.Width < img.Width && rc.Height < img.Height)
            {
                g.DrawImage(img, rc);
                return bmp;
            }

            // nine grid
            var sz = new Size(Math.Min(img.Width / 3, rc.Width / 3), Math.Min(img.Height / 3, rc.Height / 3));

            // use small clipping rectangles to reduce image size in the file (by 1/18)
            Rectangle rcSrc, rcDst;
            // A zero corner size in either direction skips the corners; the edge blocks below are
            // guarded separately by each dimension.
            if (sz.Height > 0 && sz.Width > 0)
            {
                // ---|---|---
                rcDst = new Rectangle(rc.Location, sz);
                rcSrc = new Rectangle(Point.Empty, sz);
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);

                rcDst.X = rc.Right - sz.Width;
                rcSrc.X = img.Width - sz.Width;
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);

                // ---
                rcDst = new Rectangle(new Point(rc.X, rc.Bottom - sz.Height), sz);
                rcSrc = new Rectangle(new Point(0, img.Height - sz.Height), sz);
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);

                rcDst.X = rc.Right - sz.Width;
                rcSrc.X = img.Width - sz.Width;
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);
            }

            if (sz.Height > 0)
            {
                //    |WW
                rcDst = new Rectangle(rc.X + sz.Width, rc.Y, rc.Width - 2 * sz.Width, sz.Height);
                rcSrc = new Rectangle(sz.Width, 0, img.Width - 2 * sz.Width, sz.Height);
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);

                rcDst.Y = rc.Bottom - sz.Height;
                rcSrc.Y = img.Height - sz.Height;
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);
            }

            if (sz.Width > 0)
            {
                // W
                // W
                rcDst = new Rectangle(rc.X, rc.Y + sz.Height, sz.Width, rc.Height - 2 * sz.Height);
                rcSrc = new Rectangle(0, sz.Height, sz.Width, img.Height - 2 * sz.Height);
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);

                rcDst.X = rc.Right - sz.Width;
                rcSrc.X = img.Width - sz.Width;
                g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);
            }

            // C
            rcDst = new Rectangle(rc.X + sz.Width, rc.Y + sz.Height, rc.Width - 2 * sz.Width, rc.Height - 2 * sz.Height);
            rcSrc = new Rectangle(sz.Width, sz.Height, img.Width - 2 * sz.Width, img.Height - 2 * sz.Height);
            g.DrawImage(img, rcDst, rcSrc, GraphicsUnit.Pixel);

            //done
            return bmp;
        }
    }

    /// <summary>
    /// Scans columns start up to end - 1 and stops at the first cell with data, an image or a check
    /// box. An empty column range counts as empty.
    /// </summary>
    bool IsEmptyRow(int row, int start, int end)
    {
        for (int col = start; col < end; col++)
        {
            // check data
            object o = _g.GetData(row, col);
            // Any value other than null, DBNull or an empty string counts as data; otherwise the
            // row is empty unless it has an image or a check box.
            if (o != null && !(o is DBNull) && !(o is string && ((string)o).Length == 0))
            {
                return false;
            }

            // check image
            if (_g.GetCellImage(row, col) != null)
            {
                return false;
            }

            // check check box
            if (_g.IsCellCheckBox(row, col))
            {
                return false;
            }
        }

        // empty as can be
        return true;
    }
    #endregion
}
