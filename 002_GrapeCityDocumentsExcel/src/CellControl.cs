/*
 * Reports and applies checkbox cell types for a worksheet selection, and offers static helpers for
 * A1-style names, range rectangles and color strings. CellControl reads whole-row selections from
 * CellTypes.f at column 0 and whole-column selections from CellTypes.g at row 0. Other selections
 * are read cell by cell, and SetCheckbox writes back to the matching store. CellInfo converts
 * indexes within 1048576 rows and 16384 columns and sums run-length size collections.
 * ColorUtilities parses color text and falls back to transparent black.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
  /// <summary>
  /// The counts decide the mode: Row scope with columnCount 16384 means whole rows, Column scope
  /// with rowCount 1048576 means whole columns, and anything else is handled per cell.
  /// </summary>
  internal class CellControl : ICellControl
  {
    private readonly WorksheetImpl sheet;
    private readonly IList<CellRange5> ranges;
    private readonly SelectionScope scope;
    private readonly int rowCount;
    private readonly int columnCount;

    public CellControl(WorksheetImpl worksheet, IList<CellRange5> rangeAddrs, SelectionScope scope, int rowCount, int columnCount)
    {
      this.sheet = worksheet;
      this.ranges = rangeAddrs;
      this.scope = scope;
      this.rowCount = rowCount;
      this.columnCount = columnCount;
    }

    /// <summary>
    /// Checkbox means at least one cell was inspected and every one carries the tag "5" set by
    /// CheckBoxCellType; anything else gives None. flag1 marks that a checkbox was seen and flag2
    /// that nothing else was. Once both kinds have appeared the scan stops with None, and empty
    /// ranges also give None.
    /// </summary>
    public CellControlType Type
    {
      get
      {
        if (this.scope == SelectionScope.Row && this.columnCount == 16384)
          return this.GetLineControlType(this.sheet.SheetDataAccess.CellTypes.f, true);
        if (this.scope == SelectionScope.Column && this.rowCount == 1048576)
          return this.GetLineControlType(this.sheet.SheetDataAccess.CellTypes.g, false);
        bool flag1 = false;
        bool flag2 = true;
        foreach (CellRange5 range in (IEnumerable<CellRange5>) this.ranges)
        {
          for (int index1 = range.Row; index1 < range.Row + range.RowCount; ++index1)
          {
            for (int index2 = range.Column; index2 < range.Column + range.ColumnCount; ++index2)
            {
              AutoIo.Styles.CellStyle style = this.sheet.SheetDataAccess.CellTypes.a(index1, index2, true);
              if (style != null && style.bh == "5")
                flag1 = true;
              else {
                flag2 = false;
              }
              // With A1 a checkbox and B1 plain, A1 sets flag1 and B1 clears flag2, so None is
              // returned at B1. A null style counts as plain, and a selection with no checkbox at
              // all is scanned to the end.
              if (flag1 &&  !flag2)
                return CellControlType.None;
            }
          }
        }
        if (flag1 & flag2)
          return CellControlType.Checkbox;
        return CellControlType.None;
      }
    }

    /// <summary>
    /// Applies the same rule as Type to whole lines: each selected row is read at column 0 of the
    /// grid and each column at row 0, which is where SetCheckbox stores them.
    /// </summary>
    private CellControlType GetLineControlType(
      CellGrid2<AutoIo.Styles.CellStyle> grid,
      bool isRow)
    {
      bool flag1 = false;
      bool flag2 = true;
      foreach (CellRange5 range in (IEnumerable<CellRange5>) this.ranges)
      {
        int num1 = isRow ? range.Row : range.Column;
        int num2 = isRow ? range.RowCount : range.ColumnCount;
        for (int index = num1; index < num1 + num2; ++index)
        {
          AutoIo.Styles.CellStyle style = isRow ? grid.GetCellValue(index, 0) : grid.GetCellValue(0, index);
          if (style != null && style.bh == "5")
            flag1 = true;
          else
            flag2 = false;
          if (flag1 && !flag2)
            return CellControlType.None;
        }
      }
      if (flag1 & flag2)
        return CellControlType.Checkbox;
      return CellControlType.None;
    }

    public void SetCheckbox()
    {
      // A fresh CheckBoxCellType supplies a style already tagged "5" with an automatic box size;
      // the remaining settings below are the same for every checkbox made here.
      AutoIo.Styles.CellStyle style = new CheckBoxCellType() { AutoBoxSize = true }.Style;
      style.Mode = "modern";
      style.HitTestMode = "checkbox";
      style.TextEditable = new bool?(false);
      style.ThreeStateChecked = false;
      // Whole rows are collapsed to one column, so a range with Row 5 and RowCount 3 is stored as
      // CellRange5(5, 0, 3, 1); whole columns go to row 0 of g in the same way.
      if (this.scope == SelectionScope.Row && this.columnCount == 16384)
      {
        CalcOperand rangeAddrs = new CalcOperand();
        foreach (CellRange5 range in (IEnumerable<CellRange5>) this.ranges)
          rangeAddrs.o(new CellRange5(range.Row, 0, range.RowCount, 1));
        this.sheet.SheetDataAccess.CellTypes.f.Add(rangeAddrs, style);
      }
      else if (this.scope == SelectionScope.Column && this.rowCount == 1048576)
      {
        CalcOperand rangeAddrs = new CalcOperand();
        foreach (CellRange5 range in (IEnumerable<CellRange5>) this.ranges)
          rangeAddrs.o(new CellRange5(0, range.Column, 1, range.ColumnCount));
        this.sheet.SheetDataAccess.CellTypes.g.Add(rangeAddrs, style);
      }
      else
        this.sheet.SheetDataAccess.CellTypes.e.Add((IEnumerable<CellRange5>) this.ranges, style);
    }
  }

  /// <summary>
  /// The name parsers check for empty input and length before the regex and check the sheet limits
  /// after parsing. They throw ArgumentException for malformed text and ArgumentOutOfRangeException
  /// for values past the limits.
  /// </summary>
  public static class CellInfo
  {
    public static string RowIndexToName(int index)
    {
      if (index < 0 || index >= 1048576)
        throw new ArgumentOutOfRangeException(nameof (index), (object) index, "Row index must be between 0 and MaxRowCount - 1.");
      // Names are one-based: index 0 gives "1" and 1048575 gives "1048576".
      return (index + 1).ToString();
    }

    public static int RowNameToIndex(string name)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentException("Invalid row name.", nameof (name));
      // The cap is eight characters, the length of "$1048576". Eight digits cannot overflow
      // int.Parse, so "99999999" reaches the range check instead. An optional $ is dropped, so
      // "$12" gives 11, while "0" gives -1 and is rejected.
      int length = "$1048576".Length;
      if (name.Length > length)
        throw new ArgumentException("Invalid row name.", nameof (name));
      Match match = Regex.Match(name, "^\\$?(\\d+)$", RegexOptions.CultureInvariant);
      if (!match.Success)
        throw new ArgumentException("Invalid row name.", nameof (name));
      int num = int.Parse(match.Groups[1].Value, (IFormatProvider) FormatContext.e) - 1;
      if (num < 0 || num >= 1048576)
        throw new ArgumentOutOfRangeException(nameof (name), (object) name, "Row name is out of valid range.");
      return num;
    }

    public static string ColumnIndexToName(int index)
    {
      if (index < 0 || index >= 16384)
        throw new ArgumentOutOfRangeException(nameof (index), (object) index, "Column index must be between 0 and MaxColumnCount - 1.");
      return CellReferenceHelper.e(index);
    }

    public static int ColumnNameToIndex(string name)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentException("Invalid column name.", nameof (name));
      // The cap is four characters, the length of "$XFD". Letters of either case pass the regex,
      // but the index from CellReferenceHelper.GetColumn must still fall in 0 to 16383.
      int length = "$XFD".Length;
      if (name.Length > length)
        throw new ArgumentException("Invalid column name.", nameof (name));
      Match match = Regex.Match(name, "^\\$?([a-zA-Z]+)$", RegexOptions.CultureInvariant);
      if (!match.Success)
        throw new ArgumentException("Invalid column name.", nameof (name));
      int num = CellReferenceHelper.GetColumn(match.Groups[1].Value);
      if (num < 0 || num >= 16384)
        throw new ArgumentOutOfRangeException(nameof (name), (object) name, "Column name is out of valid range.");
      return num;
    }

    public static string CellIndexToName(int row, int column)
    {
      return CellInfo.ColumnIndexToName(column) + CellInfo.RowIndexToName(row);
    }

    /// <summary>
    /// Splits a name such as "$B$3" into its letters and digits, each with an optional $, and hands
    /// the parts to the row and column parsers so their rules apply; "$B$3" gives row 2. The cap is
    /// the length of "$XFD$1048576".
    /// </summary>
    public static void CellNameToIndex(string name, out int row, out int column)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentException("Invalid cell name.", nameof (name));
      int length = "$XFD$1048576".Length;
      if (name.Length > length)
        throw new ArgumentException("Invalid cell name.", nameof (name));
      Match match = Regex.Match(name, "^\\$?([a-zA-Z]+)\\$?(\\d+)$", RegexOptions.CultureInvariant);
      if (!match.Success)
        throw new ArgumentException("Invalid cell name.", nameof (name));
      string columnName = match.Groups[1].Value;
      string rowName = match.Groups[2].Value;
      row = CellInfo.RowNameToIndex(rowName);
      column = CellInfo.ColumnNameToIndex(columnName);
    }

    /// <summary>
    ///  Use GetAccurateRangeBoundary instead.
    /// </summary>
    [Obsolete("Use GetAccurateRangeBoundary instead.")]
    public static System.Drawing.Rectangle GetRangeBoundary(IRange range)
    {
      Worksheet2 worksheet = (Worksheet2) ((WorksheetImpl) range.Worksheet).SheetDataAccess;
      AnchorCollection<double> columns = worksheet.Columns.GetSizes(RenderTarget.Screen);
      AnchorCollection<double> rows = worksheet.Rows.GetSizes(RenderTarget.Pdf);
      int num1 = worksheet.Columns.GetHeightOffset(range.Column);
      int num2 = worksheet.Columns.GetHeightOffset(range.Column + range.ColumnCount) - 1;
      int num3 = worksheet.Rows.GetHeightOffset(range.Row);
      int num4 = worksheet.Rows.GetHeightOffset(range.Row + range.RowCount) - 1;
      double num5 = CellInfo.SumSizes(columns, 0, num1 - 1);
      double size1 = CellInfo.SumSizes(columns, num1, num2);
      double num6 = FontMetrics.PixelsToPoints(CellInfo.SumSizes(rows, 0, num3 - 1));
      double num7 = FontMetrics.PixelsToPoints(CellInfo.SumSizes(rows, num3, num4));
      // These are the same values as GetAccurateRangeBoundary, truncated to int, so an x of 12.7
      // becomes 12.
      return new System.Drawing.Rectangle((int) num5, (int) num6, (int) size1, (int) num7);
    }

    /// <summary>
    ///  Gets the accurate boundary of the range.
    /// </summary>
    public static System.Drawing.RectangleF GetAccurateRangeBoundary(IRange range)
    {
      // Column sizes come from RenderTarget.Screen and row sizes from RenderTarget.Pdf, and only
      // the row sums pass through FontMetrics.PixelsToPoints.
      Worksheet2 worksheet = (Worksheet2) ((WorksheetImpl) range.Worksheet).SheetDataAccess;
      AnchorCollection<double> columns = worksheet.Columns.GetSizes(RenderTarget.Screen);
      AnchorCollection<double> rows = worksheet.Rows.GetSizes(RenderTarget.Pdf);
      // The offset just past the range, minus one, gives the inclusive end index that SumSizes
      // expects.
      int num1 = worksheet.Columns.GetHeightOffset(range.Column);
      int num2 = worksheet.Columns.GetHeightOffset(range.Column + range.ColumnCount) - 1;
      int num3 = worksheet.Rows.GetHeightOffset(range.Row);
      int num4 = worksheet.Rows.GetHeightOffset(range.Row + range.RowCount) - 1;
      // x sums everything before the first column, which is 0 when nothing precedes it, and width
      // sums the range itself; rows follow the same pattern.
      double num5 = CellInfo.SumSizes(columns, 0, num1 - 1);
      double size1 = CellInfo.SumSizes(columns, num1, num2);
      double y = FontMetrics.PixelsToPoints(CellInfo.SumSizes(rows, 0, num3 - 1));
      double num6 = FontMetrics.PixelsToPoints(CellInfo.SumSizes(rows, num3, num4));
      return new System.Drawing.RectangleF((float) num5, (float) y, (float) size1, (float) num6);
    }

    /// <summary>
    /// Sums sizes over the inclusive span first..last in a run-length collection. Each entry's d
    /// extends a running end index, and its ivb is multiplied by the number of span indexes inside
    /// that run. With runs (d 3, ivb 20) and (d 2, ivb 15), first 2 and last 3 give 20 + 15 = 35.
    /// With last below first, as with first 0 and last -1, nothing overlaps and the result is 0.
    /// The loop stops once a run starts past last.
    /// </summary>
    private static double SumSizes(AnchorCollection<double> sizes, int first, int last)
    {
      int index = 0;
      int num1 = 0;
      double num2 = 0.0;
      for (int index1 = 0; index1 < sizes.RunCount; ++index1)
      {
        num1 += sizes[index1].d;
        if (first < num1 && last >= index)
        {
          int num3 = Math.Max(index, first);
          int num4 = Math.Min(num1 - 1, last);
          num2 += sizes[index1].ivb * (double) (num4 - num3 + 1);
        }
        index = num1;
        if (last < index)
          break;
      }
      return num2;
    }
  }

  /// <summary>
  /// Provides the static methods that convert derivative types of <see cref="T:System.Drawing.Color" /> and <see cref="T:System.String" />. 
  /// </summary>
  public static class ColorUtilities
  {
    private static readonly Microsoft.Extensions.Logging.ILogger logger;

    /// <summary>
    /// Converts the given string to the <see cref="T:System.Drawing.Color" /> object. 
    /// </summary>
    /// <param name="colorString">
    /// The string that contains the individual color, 
    /// such as #FF000000, rgb(0, 0, 255), rgba(0, 0, 255, 0.5), rgb(.6 40% 60%), rgba(122.0 40% 60% 0.5), 
    /// transparent, grey, darkSlateGray, etc. 
    /// </param>
    public static System.Drawing.Color StringToColor(string colorString)
    {
      try
      {
        return (System.Drawing.Color) ColorValue.b(ThemeColor2.Parse(colorString).Value);
      }
      catch (Exception ex)
      {
        // An exception from parsing or conversion is logged at Information level together with the
        // input and turned into Color.FromArgb(0, 0, 0, 0), transparent black.
        ColorUtilities.logger.LogInformation(ex, "The color string is invalid: {ColorString}", (object) colorString);
        return System.Drawing.Color.FromArgb(0, 0, 0, 0);
      }
    }

    /// <summary>
    /// Creates the shared logger once for all calls.
    /// </summary>
    static ColorUtilities()
    {
      ColorUtilities.logger = AppLogger.CreateLogger(typeof (ColorUtilities));
    }
  }
}
