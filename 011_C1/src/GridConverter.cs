using System;
using System.IO;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;

using C1.Excel;
using C1.Win.FlexGrid;

/// <summary>
/// Internal class used by the controls to load
/// "serialized grid" files.
/// </summary>
class GridLoader
{
	#region constants
	// height of a FlexGrid row in default Excel XLRow
	const int _rowHeight = 300;  
	#endregion
	#region fields

	// target grid
	C1.Win.FlexGrid.C1FlexGridBase _grid;
	// rows and columns of the target grid
	RowCollection _rows;
	/// <summary>
	/// These are cached once in the constructor, so they must stay the grid's live collections for
	/// the loader's lifetime.
	/// </summary>
	ColumnCollection _cols;
	// "zero" date when importing dates from Excel (OA <-> DateTime)
	readonly DateTime _zeroDate = new DateTime(1899, 12, 31);  
	#endregion

	#region ** public methods

	/// <summary>
	/// A loader is bound to one grid; create a new one for a different grid.
	/// </summary>
	internal GridLoader(C1.Win.FlexGrid.C1FlexGridBase g)
	{
		_grid = g;
		_rows = _grid.Rows;
		_cols = _grid.Cols;
	}
	#endregion

	#region ** loading

	 // Loads the whole data from the given file (format depending on the file format).
	 internal void LoadFromFile(string fileName, FileFormatEnum fileFormat, FileFlags flags, Encoding encoding)
	{
		// The comma is only a placeholder; every non-Excel branch overwrites it or throws.
		char delimiter = ',';
		switch (fileFormat)
		{
			case FileFormatEnum.Excel:
				this.LoadExcelFile(fileName, null, flags);
				return;
			case FileFormatEnum.TextComma:
				delimiter = ',';
				break;
			case FileFormatEnum.TextTab:
				delimiter = '\t';
				break;
			case FileFormatEnum.TextCustom:
				// Only the first separator character is used, so ClipSeparators must not be empty.
				delimiter = _grid.ClipSeparators[0];
				break;
			default:
				// Any format other than Excel or the three text formats is rejected before the
				// file is opened.
				throw new ArgumentException(RuntimeStrings.Errors.InvalidFileFormat, "fileFormat");
		}
		// load text
		using (StreamReader text = new StreamReader(fileName, encoding, true))
		{
			// The third reader argument lets a byte-order mark override the given encoding.
			LoadCsv(text, flags, delimiter);
		}
	}
	internal void LoadFromStream(Stream stream, FileFormatEnum fileFormat, FileFlags flags, Encoding encoding)
	{
		char delimiter = ',';
		switch (fileFormat)
		{
			case FileFormatEnum.Excel:
				this.LoadExcelStream(stream, null, flags);
				return;
			case FileFormatEnum.TextComma:
				delimiter = ',';
				break;
			case FileFormatEnum.TextTab:
				delimiter = '\t';
				break;
			case FileFormatEnum.TextCustom:
				// Only the first character of ClipSeparators is used, so it must not be empty.
				delimiter = _grid.ClipSeparators[0];
				break;
			default:
				throw new ArgumentException(RuntimeStrings.Errors.InvalidFileFormat, "fileFormat");
		}
		// load text
		using (StreamReader text = new StreamReader(stream, encoding, true))
		{
			// Disposing the reader also disposes the caller's stream.
			LoadCsv(text, flags, delimiter);
		}
	}

	// Loads the data from a given Excel file.
	internal void LoadExcelFile(string fileName, string sheetName, FileFlags flags)
	{
		C1XLBook book = new C1XLBook();
		if ((flags & FileFlags.OpenXml) != 0)
		{
			book.Load(fileName, FileFormat.OpenXml);
		}
		else
		{
			book.Load(fileName);
		}
		// Only the extension decides the legacy row height, so a ".xls" file loaded with the
		// OpenXml flag still gets the fixed height.
		LoadExcel(book, sheetName, flags, Path.GetExtension(fileName).ToLower() == ".xls");
	}

	internal void LoadExcelStream(Stream stream, string sheetName, FileFlags flags)
	{
		C1XLBook book = new C1XLBook();
		if ((flags & FileFlags.OpenXml) != 0)
		{
			book.Load(stream, FileFormat.OpenXml);
		}
		else
		{
			book.Load(stream);
		}
		// For streams there is no extension, so any load without the OpenXml flag counts as legacy
		// format.
		LoadExcel(book, sheetName, flags, (flags & FileFlags.OpenXml) == 0);
	}

	// Loads the data from a Comma-separated-values (CSV)
	void LoadCsv(StreamReader sr, FileFlags flags, char delimiter)
	{
		try
		{
			bool includeFixedCells = (flags & FileFlags.IncludeFixedCells) != 0;
			// The matching EndUpdate runs in finally, so redraw resumes even when parsing throws.
			_grid.BeginUpdate();
			if (_grid.DataSource != null)
			{
				// A bound grid is unbound and cut back to its fixed rows and columns so the text
				// can grow it freely.
				_grid.DataSource = null;
				_cols.Count = _cols.Fixed;
				_rows.Count = _rows.Fixed;
			}
			// The whole input is held in memory at once.
			string txt = sr.ReadToEnd();
			int row = includeFixedCells ? 0 : _rows.Fixed;
			int col = includeFixedCells ? 0 : _cols.Fixed;
			StringBuilder sb = new StringBuilder();
			// special treatment for the quotes
			bool quoted = false;
			for (int i = 0; i < txt.Length; i++)
			{
				char ch = txt[i];
				// '\0' marks end of input so the lookahead never reads past the string.
				char chN = (i < txt.Length - 1) ? txt[i + 1] : '\0';
				if (quoted == false)
				{
					// detecting beginning of quoted field
					if (ch == '"' && sb.Length == 0) { quoted = true; continue; }
					// new cell
					if (ch == delimiter) { this.Load1(row, col++, sb.ToString()); sb.Remove(0, sb.Length); continue; }
					// new row
					if (ch == '\r' || ch == '\n') 
					{ 
						// Every line break ends a row, including empty lines, so a trailing
						// newline adds no row only because the final flush below needs text.
						this.Load1(row++, col, sb.ToString()); 
						col = includeFixedCells ? 0 : _cols.Fixed;
						sb.Remove(0, sb.Length); 
						// A CRLF pair counts as one break rather than two rows.
						if (ch == '\r' && chN == '\n') i++;
						continue;
					}
					// append character to current cell
					sb.Append(ch);
				}
				else
				{
					// detecting end of quoted field
					if (ch == '"')
					{
						// Inside quotes, a doubled quote is an escaped quote character, so '""'
						// yields '"'.
						if (chN == ch)// two quotes == one quote
						{
							sb.Append(ch);
							i++;
							continue;
						}
						// A closing quote is dropped; characters after it up to the delimiter are
						// still appended.
						quoted = false; // end of quotes
						continue;
					}
					// append character to current cell
					sb.Append(ch);
				}
			}
			// finish last cell
			if (sb.Length > 0) { this.Load1(row++, col++, sb.ToString()); }
		}
		finally
		{
			// Balances BeginUpdate even on failure.
			_grid.EndUpdate();
		}
	}

	/// <summary>
	/// Writes one parsed value and grows the grid so the target cell exists.
	/// </summary>
	void Load1(int row, int col, string value)
	{
		// expand grid as necessary
		if (col >= _cols.Count) _cols.Count = col + 1;
		// Growing rows keeps the grid large enough for row; rows already there are never shrunk.
		if (row >= _rows.Count) _rows.Count = row + 1;
		// Line breaks inside a value are normalized to CRLF; for example "a\nb" becomes "a\r\nb".
		value = Regex.Replace(value, @"\r\n|\n|\r", "\r\n");
		// empty values in numeric or boolean cells become null
		Type t = _grid.GetCellStyleDisplay(row, col).DataType;
		if (value.Length == 0)
		{
			if (IsNumericType(t) || t == typeof(Boolean))
			{
				// An empty string cannot convert to a number or Boolean, so it is stored as null
				// instead.
				value = null;
			}
		}
		_grid[row, col] = value;
	}

	// Whether this type represents a number.
	static bool IsNumericType(Type t)
	{
		// Nullable types are unwrapped, so int? counts as numeric just like int.
		if (IsNullable(t))
		{
			t = t.GetGenericArguments()[0];
		}
		// Covers the primitive integer and floating types plus decimal; char and Boolean are not
		// numeric.
		return t == typeof(double) || t == typeof(float)
		|| t == typeof(Int32) || t == typeof(UInt32)
		|| t == typeof(Int64) || t == typeof(UInt64)
		|| t == typeof(Int16) || t == typeof(UInt16)
		|| t == typeof(sbyte) || t == typeof(byte) || t == typeof(decimal);
	}

	// Whether this type represents nullable value.
	static bool IsNullable(Type t)
	{
		// A null type is treated as not nullable.
		return t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
	}
	// Loads the data from the given Excel workbook.
	void LoadExcel(C1XLBook book, string sheetName, FileFlags flags, bool isXlsFormat)
	{
		// get sheet to load
		XLSheet dov = (!string.IsNullOrEmpty(sheetName)) ? book.Sheets[sheetName] : book.Sheets[0];

		// don't allow the grid to re-create the columns we've built
		bool allowAddNew = _grid.AllowAddNew;

		// AllowAddNew is turned off while columns are built and restored in finally, even when
		// loading fails.
		try
		{
			// prepare grid
			_grid.BeginUpdate();
			_grid.AllowAddNew = false;
			// Clearing first keeps nothing from an earlier load in the grid.
			_grid.Clear();

			// load the view
			this.LoadView(dov, flags, isXlsFormat);
		}
		finally
		{
			// restore settings
			_grid.AllowAddNew = allowAddNew;
			_grid.EndUpdate();
		}
	}

	// Loads the data from the given sheet into the current control.
	void LoadView(XLSheet dov, FileFlags flags, bool isXlsFormat)
	{
		bool includeFixedCells = (flags & FileFlags.IncludeFixedCells) != 0;
		bool visibleOnly = (flags & FileFlags.VisibleOnly) != 0;
		bool doMerged = (flags & FileFlags.LoadMergedRanges) != 0;
		// The flag is inverted: freezing is on unless NoFreezing is set.
		bool doFreeze = (flags & FileFlags.NoFreezing) == 0;
		bool transposed = flags.HasFlag(FileFlags.LoadAsTransposed);

		// Sheet rows and columns are offset by the grid's fixed rows and columns unless fixed
		// cells are included.
		int r0 = includeFixedCells ? 0 : _rows.Fixed;
		int c0 = includeFixedCells ? 0 : _cols.Fixed;

		// When transposed, sheet columns become grid rows and sheet rows become grid columns.
		_rows.Count = (transposed ? dov.Columns.Count : dov.Rows.Count) + r0;
		_cols.Count = (transposed ? dov.Rows.Count : dov.Columns.Count) + c0;
		_grid.Font = XLFontConverter.ToFont(dov.Book.DefaultFont);
		// Legacy files use a fixed 300 twips default row height instead of the sheet's value.
		int defaultRowHeight = isXlsFormat ? _rowHeight : dov.DefaultRowHeight;
		_rows.DefaultSize = (int)C1XLBook.TwipsToPixels(defaultRowHeight);
		_cols.DefaultSize = (int)C1XLBook.TwipsToPixels(dov.DefaultColumnWidth);

		// load style dictionary
		// (We will be building many cells that share a same style,
		// and attaching the style instance to those cells, rather
		// than having a distinct style instance for each cell.)
		Hashtable styleDictionary = new Hashtable();

		// load rows and columns
		List<int> autoSizeRows = new List<int>();
		// Setting row height and style here must come before cell styles, which then override per
		// cell.
		for (int r = 0; r < dov.Rows.Count; r++)
		{
			// get FlexGrid row and XLRow
			Row rr = transposed ? null : _rows[r + r0];
			// In transposed mode a sheet row maps to a grid column, so its height becomes a column
			// width.
			Column cc = transposed ? _cols[r + r0] : null; 
			// A negative height marks an unspecified size; such rows are queued for autosizing.
			XLRow xr = dov.Rows[r];

			// convert xl row height in twips to pixels
			int rh = (int)C1XLBook.TwipsToPixels(xr.Height);

			// set flex grid row height
			if (xr.Height >= 0 && !transposed)	rr.Height = rh;
			else if (xr.Height >= 0 && transposed) cc.Width = rh;
            else autoSizeRows.Add(transposed ? cc.Index : rr.Index);

			// set style and visibility
			CellStyle st = GetCellStyle(styleDictionary, xr.Style);
			// Row visibility is copied so the VisibleOnly pass below can remove hidden rows.
			if (!transposed)
			{
				rr.Visible = xr.Visible;
				rr.Style = st;
			}
			else
			{
				cc.Visible = xr.Visible;
				cc.Style = st;
			}
		}

		// Sheet columns follow the same rules as the rows above, with width and height swapped in
		// transposed mode.
		List<int> autoSizeCols = new List<int>();
		for (int c = 0; c < dov.Columns.Count; c++)
		{
			// get FlexGrid column and XLColumn
			Column cc = transposed ? null : _cols[c + c0];
			Row rr = transposed ? _rows[c + c0] : null;

			// A negative width marks an unspecified size, and that column is autosized later.
			XLColumn xc = dov.Columns[c];

			// convert xl column width in twips to pixels
			int cw = (int)C1XLBook.TwipsToPixels(xc.Width);

			// set flex grid column width
			if (xc.Width >= 0 && !transposed) cc.Width = cw;
			else if (xc.Width >= 0 && transposed)	rr.Height = cw;
            else autoSizeCols.Add(transposed ? rr.Index : cc.Index);

			// set style and visibility
			CellStyle st = GetCellStyle(styleDictionary, xc.Style);
			// Column visibility and style are applied to whichever grid axis the sheet column maps
			// to.
			if (!transposed)
			{
				cc.Visible = xc.Visible;
				cc.Style = st;
			}
			else
			{
				rr.Visible = xc.Visible;
				rr.Style = st;
			}
		}

        // count trailing empty columns
        int totalFilledCols = 0;
        // Despite its name, totalFilledCols counts the run of empty columns at the end and resets
        // after any column with a cell.
        for (int c = 0; c < dov.Columns.Count; c++)
        {
            bool colEmpty = true;
            // check for at least one cell in column
            for (int r = 0; r < dov.Rows.Count; r++)
            {
                // A null cell means nothing is stored at that position.
                XLCell cell = dov.GetCell(r, c);
                if (cell != null)
                {
                    colEmpty = false;
                    // determine datatype
                    object val = cell.Value;
                    if (val is string)
                    {
                        // String values are replaced by the cell's displayed text.
                        val = cell.Text;
                    }
                    // Dates before 1900 are time-only values, so they are converted to a TimeSpan
                    // from the zero date; for example 1899-12-31 06:00 becomes 06:00:00.
                    if(val is DateTime dt && dt.Year < 1900)
                    {
                        // change date from 1899 to TimeSpan type
                        val = dt.Subtract(_zeroDate); // zero date is also 1899, Dec 31
                    }
                    // Matches only when no '\r' appears after the first character, so text with
                    // lone LF breaks becomes CRLF.
                    if(val is string s3 && s3.IndexOf('\n') > -1 && s3.IndexOf('\r') < 1) 
                    {
                        // if string has only linefeed char
                        // convert it to linefeed and carriage return chars
                        val = s3.Replace("\n", "\r\n");
                    }
                    // Excel error values arrive as exceptions whose message starts with '#';
                    // wrapping them makes ToString show only that message.
                    if (val is Exception exceptionVal && exceptionVal.Message.StartsWith("#"))
                    {
                        // this is used to display error values, e.g. #REF, #VALUE, etc.
                        val = new CellErrorException(exceptionVal.Message);
                    }
                    // set cell content and style
                    int rowIndex = transposed ? c + c0 : r + r0;
                    int colIndex = transposed ? r + r0 : c + c0;
                    // The value is written before its style, and the style is keyed to the raw
                    // value's type.
                    _grid[rowIndex, colIndex] = val;
                    CellStyle s = this.GetCellStyle(styleDictionary, cell.Style, cell.Value);
                    _grid.SetCellStyle(rowIndex, colIndex, s);
                }
            }
            // An empty column extends the trailing run; any filled column resets it to zero.
            if (colEmpty)
            {
                totalFilledCols++;
            }
            else
            {
                totalFilledCols = 0;
            }
        }
        // The whole grid is autosized only when every grid row was queued, including fixed rows,
        // which are never queued.
        if (autoSizeRows.Count == _grid.Rows.Count)
        {
            // autofit all rows
            _grid.AutoSizeRows();
        }
        else
        {
            // individually set AutoSize for those rows that were not specified with Height
            foreach (var idx in autoSizeRows)
            {
                if (!transposed)
                {
                    _grid.AutoSizeRow(idx);
                }
                else
                {
                    _grid.AutoSizeCol(idx);
                }
            }
        }
        // The same rule applies to columns: all-at-once autosizing only when every grid column was
        // queued.
        if (autoSizeCols.Count == _grid.Cols.Count)
        {
            _grid.AutoSizeCols();
        }
        else
        {
            foreach (var idx in autoSizeCols)
            {
                if (!transposed)
                {
                    _grid.AutoSizeCol(idx);
                }
                else
                {
                    _grid.AutoSizeRow(idx);
                }
            }
        }
        // remove trailing empty columns
        _cols.Count -= totalFilledCols;

        // Merged ranges are imported only for C1FlexGrid and only when the LoadMergedRanges flag
        // is set.
        if (doMerged && _grid is C1FlexGrid)
		{
			C1FlexGrid grid = (C1FlexGrid)_grid;
			XLCellRangeCollection srcMerges = dov.MergedCells;
			if (srcMerges != null && srcMerges.Count > 0)
			{
				CellRangeCollection dstMerges = grid.MergedRanges;
				foreach (XLCellRange srcRgSource in srcMerges)
				{
					// Merge coordinates get the same offsets and axis swap as the cells.
					CellRange dstRg = transposed ? 
						grid.GetCellRange(srcRgSource.ColumnFrom + c0, srcRgSource.RowFrom + r0, srcRgSource.ColumnTo + c0, srcRgSource.RowTo + r0) :
						grid.GetCellRange(srcRgSource.RowFrom + r0, srcRgSource.ColumnFrom + c0, srcRgSource.RowTo + r0, srcRgSource.ColumnTo + c0);
					dstMerges.Add(dstRg);
				}
				// Custom merging makes the grid use the MergedRanges collection just filled.
				grid.AllowMerging = AllowMergingEnum.Custom;
			}
		}

		// remove invisible rows
		if (visibleOnly)
		{
			// Removing at r shifts later rows down, so the index steps back to recheck that
			// position.
			for (int r = 0; r < _rows.Count; r++)
			{
				if (!_rows[r].Visible)
				{
					_rows.Remove(r);
					r--;
				}
			}

			// remove invisible columns
			for (int c = 0; c < _cols.Count; c++)
			{
				if (!_cols[c].Visible)
				{
					_cols.Remove(c);
					c--;
				}
			}
		}

		// freeze cells
		if (doFreeze)
		{
			// Frozen counts come from the sheet; when fixed cells are included, the fixed rows and
			// columns are subtracted so the freeze does not count them twice.
			int fr = dov.Rows.Frozen;
			int fc = dov.Columns.Frozen;
			if (includeFixedCells)
			{
				fr -= _rows.Fixed;
				fc -= _cols.Fixed;
			}
			_rows.Frozen = fr;
			_cols.Frozen = fc;
		}
        // Transposed is set last, after sizes, merges and freezing have been applied in swapped
        // coordinates.
        _grid.Transposed = transposed;
	}

	// Builds (or finds) a CellStyle instance that expresses the given style info
	CellStyle GetCellStyle(Hashtable styleDictionary, XLStyle style)
	{
		// A row or column style has no value, so its key uses 0 for the type part.
		return GetCellStyle(styleDictionary, style, null);
	}

	/// <summary>
	/// Identical styles share one CellStyle, keyed by the style's hash code and the value's type
	/// hash code.
	/// </summary>
	CellStyle GetCellStyle(Hashtable styleDictionary, XLStyle style, object value)
	{
		// nothing? return null
		if (style == null) return null;

		// check if we have a style like this
		string key = string.Format("{0:x}#{1:x}", style.GetHashCode(), value?.GetType().GetHashCode() ?? 0);
		// Two distinct styles with equal hash codes would share one CellStyle.
		CellStyle cs = (CellStyle)styleDictionary[key];
		if (cs != null) return cs;

        // create new CellStyle
        cs = _grid.Styles.Add(null);
        if (value != null)
        {
            cs.DataType = value.GetType();
        }

		// set font
		if (style.Font != null) cs.Font = XLFontConverter.ToFont(style.Font);

		// set colors (XL colors are black by default, CellStyle colors are 0 by default)
		if (style.ForeColor.A != 0) cs.ForeColor = style.ForeColor;
		else if (style.BackPattern == XLPattern.None)
		{
			if (style.BackColor.A == 0) cs.ForeColor = Color.FromArgb(255, 0, 0, 0);
		}
		if (style.BackPattern != XLPattern.None)
		{
			// The back color is used only when a fill pattern is set.
			if (style.BackColor.A != 0) cs.BackColor = style.BackColor;
		}

		// Vertical text in Excel has 90 or 180 rotation
		if (style.Rotation == 90) cs.TextDirection = TextDirectionEnum.Up;
		else if (style.Rotation == 180) cs.TextDirection = TextDirectionEnum.Down;

		// set format, if specified
		if (!String.IsNullOrEmpty(style.Format))
		{
			// converting Excel's format to .NET format (used internally by FlexGrid)
			cs.Format = XLStyle.FormatXLToDotNet(style.Format);
		}

		// set wordwrap and alignment
		switch (style.AlignHorz)
		{
			case XLAlignHorz.Center:
				cs.WordWrap = style.WordWrap;
				switch (style.AlignVert)
				{
					case XLAlignVert.Top: cs.TextAlign = TextAlignEnum.CenterTop; break;
					case XLAlignVert.Center: cs.TextAlign = TextAlignEnum.CenterCenter; break;
					default: cs.TextAlign = TextAlignEnum.CenterBottom; break;
				}
				break;
			case XLAlignHorz.Left:
				cs.WordWrap = style.WordWrap;
				switch (style.AlignVert)
				{
					case XLAlignVert.Top: cs.TextAlign = TextAlignEnum.LeftTop; break;
					case XLAlignVert.Center: cs.TextAlign = TextAlignEnum.LeftCenter; break;
					default: cs.TextAlign = TextAlignEnum.LeftBottom; break;
				}
				break;
			case XLAlignHorz.Right:
				cs.WordWrap = style.WordWrap;
				switch (style.AlignVert)
				{
					case XLAlignVert.Top: cs.TextAlign = TextAlignEnum.RightTop; break;
					case XLAlignVert.Center: cs.TextAlign = TextAlignEnum.RightCenter; break;
					default: cs.TextAlign = TextAlignEnum.RightBottom; break;
				}
				break;
			default:
				cs.WordWrap = style.WordWrap;
				switch (style.AlignVert)
				{
					case XLAlignVert.Top: cs.TextAlign = TextAlignEnum.GeneralTop; break;
					case XLAlignVert.Center: cs.TextAlign = TextAlignEnum.GeneralCenter; break;
					default: cs.TextAlign = TextAlignEnum.GeneralBottom; break;
				}
				break;
		}

        // center check boxes of boolean cells
        if (cs.DataType == typeof(bool))
        {
            cs.ImageAlign = ImageAlignEnum.CenterCenter;
        }
        
        // save style to dictionary
		styleDictionary[key] = cs;
		return cs;
	}
	#endregion

	#region ** sheet names
	/// <summary>
	/// Returns a list of worksheet names contained in the given Excel document.
	/// </summary>
	/// <param name="fileName">File name of the Excel document containing the worksheets.</param>
	/// <returns>A list of worksheet names contained in the Excel document.</returns>
	internal static string[] GetExcelSheetNames(string fileName)
	{
		C1XLBook book = new C1XLBook();
		book.Load(fileName, false);
		return FillSheetNames(book);
	}

	/// <summary>
	/// Returns a list of worksheet names contained in the given Excel document.
	/// </summary>
	/// <param name="stream">Stream of the Excel document containing the worksheets.</param>
	/// <returns>A list of worksheet names contained in the Excel document.</returns>
	internal static string[] GetExcelSheetNamesFromStream(Stream stream)
	{
		C1XLBook book = new C1XLBook();
		book.Load(stream, false);
		return FillSheetNames(book);
	}

	// Collects the names of the worksheets found within the given Excel workbook.
	static string[] FillSheetNames(C1XLBook book)
	{
		string[] sheets = new string[book.Sheets.Count];
		for (int i = 0; i < book.Sheets.Count; i++)
		{
			sheets[i] = book.Sheets[i].Name;
		}
		return sheets;
	}
	#endregion

	#region ** other utils
	/// <summary>
	/// An exception whose ToString returns only its message, so error cells display text like
	/// "#REF!".
	/// </summary>
	private class CellErrorException : Exception
	{
		public CellErrorException(string message) : base(message)
		{
		}

		public override string ToString()
		{
			return Message;
		}
	}
	#endregion
}

/// <summary>
/// Brushes are equal when their colors match; two nulls are equal.
/// </summary>
internal class SolidBrushComparer : IEqualityComparer<SolidBrush>
{
    public bool Equals(SolidBrush x, SolidBrush y)
    {
		if (x == null && y == null) return true;
		else if (x == null || y == null) return false;
		return x.Color == y.Color;
    }

    public int GetHashCode(SolidBrush obj)
    {
        // Hashing by color keeps the hash consistent with Equals.
        return new UniqueHasher<Color>(obj.Color).GetHashCode();
    }
}
