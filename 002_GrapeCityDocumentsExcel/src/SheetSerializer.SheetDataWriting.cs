/*
 * Turns a worksheet into JSON. WriteSheet gathers the sheet's cell formats into numbered ids. It
 * then builds per-cell, per-row and per-column maps of style key strings from those ids and from
 * hyperlink, layer and overlay ids. WriteSheetData writes the default data node, the dataTable of
 * cells and the two style arrays. WriteCells chooses which cells to visit and writes each one,
 * sending formulas through WriteFormula, which picks an array, dynamic-array, shared or plain
 * form. ThemeName and ExtraValues are instance state that WriteSheet sets before writing and
 * clears after, and exportOptions is changed only for the duration of that write.
 */
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel;

internal partial class SheetSerializer
{
    // ColorTheme, ExportOptions and ChartSource are SheetSerializer.cs's (which keep the values
    // they are given); this part's copies of them are built once, there.

    private void WriteSelection(Worksheet2 sheet, JsonWriter2 writer)
    {
        // Writes the selection properties onto the object already open in writer. The two colour
        // strings are written only when non-empty. Only when a Selection exists do activeRow,
        // activeCol and a nested selections object follow, so a sheet without a Selection gets at
        // most the colours.
        if (!string.IsNullOrEmpty(sheet.TextOption7))
        {
            writer.WriteProperty("selectionBackColor", sheet.TextOption7);
        }
        if (!string.IsNullOrEmpty(sheet.TextOption8))
        {
            writer.WriteProperty("selectionBorderColor", sheet.TextOption8);
        }
        if (sheet.Selection == null)
        {
            return;
        }
        // ActiveCell.X is written as the row and ActiveCell.Y as the column.
        writer.WriteProperty("activeRow", sheet.Selection.ActiveCell.X);
        writer.WriteProperty("activeCol", sheet.Selection.ActiveCell.Y);
        writer.WritePropertyName("selections");
        writer.WriteStartObject();
        writer.WriteProperty("activeSelectedRangeIndex", sheet.Selection.ActiveIndex);
        // length comes before the range entries, which are keyed by their position in Ranges as
        // text; two ranges give length 2 and keys "0" and "1".
        writer.WriteProperty("length", sheet.Selection.Ranges.Count);
        int index = 0;
        foreach (CellRange5 range in sheet.Selection.Ranges)
        {
            writer.WritePropertyName(index.ToString(FormatContext.e));
            writer.WriteStartObject();
            writer.WriteProperty("row", range.Row);
            writer.WriteProperty("col", range.Column);
            writer.WriteProperty("rowCount", range.RowCount);
            writer.WriteProperty("colCount", range.ColumnCount);
            writer.WriteEndObject();
            // Each value built by hand after WritePropertyName is closed with WriteEndObject
            // followed by WriteEmptyProperty, the pairing used for every such property here.
            writer.WriteEmptyProperty();
            index++;
        }
        // MultiRange and Cell are the cases left unwritten; any other RangeType or Scope is
        // written as its integer enum value.
        if (sheet.Selection.RangeType != SelectionType.MultiRange)
        {
            writer.WriteProperty("selectionPolicy", (int)sheet.Selection.RangeType);
        }
        if (sheet.Selection.Scope != CellScope.Cell)
        {
            writer.WriteProperty("selectionUnit", (int)sheet.Selection.Scope);
        }
        writer.WriteEndObject();
        writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Writes the sheet's data object. Under a tabular layout defaultDataNode is skipped entirely.
    /// Otherwise ThemeName, when set, is copied raw, so it must already be JSON text; only without
    /// it is a node built by WriteDefaultStyle, and only when sheet.Owner is HitTestArea.Cell.
    /// </summary>
    private void WriteSheetData(Worksheet2 sheet, int rowCount, int columnCount, JsonWriter2 writer, ReferenceSet styleRanges, RangeMap<int> styleIds, IReadOnlyDictionary<IntPoint, string> fileIds, StringCache cache)
    {
        writer.WriteStartObject();
        if (!IsTabularLayoutSet())
        {
            if (ThemeName != null)
            {
                writer.WritePropertyName("defaultDataNode");
                writer.WriteRawValue(ThemeName);
                writer.WriteEmptyProperty();
            }
            else if (sheet.Owner == HitTestArea.Cell)
            {
                writer.WritePropertyName("defaultDataNode");
                WriteDefaultStyle(sheet, writer);
                writer.WriteEmptyProperty();
            }
        }
        writer.WritePropertyName("dataTable");
        // dataTable uses styleRanges.First, the key map CollectStyleRanges built for
        // ReferenceTarget.Cell, and passes fileIds and cache on unchanged.
        WriteCells(sheet, rowCount, columnCount, writer, styleRanges.First, fileIds, cache);
        writer.WriteEmptyProperty();
        writer.WritePropertyName("columnDataArray");
        WriteRowStyles(sheet, columnCount, writer, styleRanges.Third);
        writer.WriteEmptyProperty();
        writer.WritePropertyName("rowDataArray");
        WriteColumnStyles(sheet, rowCount, writer, styleRanges.Second);
        writer.WriteEmptyProperty();
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes one object per column, from 0 up to the largest boundary, so an array position is the
    /// column index. Through sizes it returns pixel widths, with -1 stored for hidden segments.
    /// Columns are handled in segments between sorted boundaries; the custom flag, width and hidden
    /// state are read once, at each segment's start, and used for every column in it.
    /// </summary>
    private void WriteColumns(Worksheet2 sheet, JsonWriter2 writer, out AnchorCollection<double> sizes)
    {
        writer.WriteStartArray();
        double defaultWidth = WorkbookJsonSerializer.GetDefaultColumnWidth(sheet.Book);
        // Boundaries start with 0 and Item2 of the extent from CellFormats.g. They then take the
        // start and end of every entry in Columns.ap, ao and aq, so each such edge starts a new
        // segment.
        HashSet<int> boundaries = new HashSet<int>();
        boundaries.Add(0);
        boundaries.Add(sheet.CellFormats.g.GetExtent().Item2);
        foreach (RangeEntry<double> entry in sheet.Columns.ap)
        {
            boundaries.Add(entry.iuz);
            boundaries.Add(entry.iva);
        }
        foreach (IndexSpan span in sheet.Columns.ao)
        {
            boundaries.Add(span.iux);
            boundaries.Add(span.iuy);
        }
        foreach (RangeEntry<string> entry in sheet.Columns.aq)
        {
            boundaries.Add(entry.iuz);
            boundaries.Add(entry.iva);
        }
        List<int> pageBreaks = new List<int>();
        foreach (Annotation item in sheet.PrintSetup.zn)
        {
            pageBreaks.Add(item.nny);
        }
        // Adding both a break column and the one after it makes each break column a one-wide
        // segment; a break at 5 with boundaries {0, 10} gives the segments [0,5), [5,6) and
        // [6,10).
        foreach (int pageBreak in pageBreaks)
        {
            boundaries.Add(pageBreak);
            boundaries.Add(pageBreak + 1);
        }
        // The HashSet drops duplicate boundaries, so after sorting the values strictly increase
        // and no segment is empty.
        List<int> sortedBoundaries = boundaries.ToList();
        sortedBoundaries.Sort();
        double defaultPixelWidth = FontMetrics.ToPixelWidth(sheet.Columns.af, defaultWidth, false);
        // Any column that SetValue never covers keeps the default width converted to pixels here.
        sizes = new AnchorCollection<double>(defaultPixelWidth, isSizeZeroMeansHidden: true);
        CellRefSet visibleColumns = sheet.Columns.at.at();
        // The used range is fetched once before the loop and is only consulted when
        // ShouldWriteSourceRanges holds.
        SheetRange usedRange = SafeGetUsedRange(sheet, UsedRangeType.All);
        for (int i = 0; i < sortedBoundaries.Count - 1; i++)
        {
            int start = sortedBoundaries[i];
            int end = sortedBoundaries[i + 1];
            // The custom flag comes from GetCustomHeight at the segment start; a width property is
            // written per column only when that start column's size is custom.
            bool isDefaultSize = !sheet.Columns.GetCustomHeight(start, 1).Value;
            double width = sheet.Columns.GetSizeIn(RenderTarget.Screen, start, true);
            bool hidden = sheet.Columns.ao.b(start);
            // sizes is filled for the full segment before the clipping below, so the size map can
            // reach past the columns written as objects. A hidden segment stores -1 instead of its
            // width.
            sizes.SetValue(start, end - start, hidden ? (-1.0) : width);
            if (ShouldWriteSourceRanges(sheet))
            {
                // When source ranges are written, objects stop at the used range's right edge; a
                // used range at column 2 with 3 columns clips end to 5. After a failed lookup,
                // SafeGetUsedRange's 1x1 fallback clips end to 1.
                end = Math.Min(end, usedRange.Column + usedRange.ColumnCount);
            }
            for (int column = start; column < end; column++)
            {
                // Column info is looked up at row 0 for this column; when it is null, only
                // visibility, page break, size and star size can appear in the object.
                ExpressionValue info = sheet.CellFormats.g.GetCellValue(0, column);
                writer.WriteStartObject();
                if (info != null)
                {
                    string name = info.h;
                    string displayName = info.i;
                    string formatter = info.j;
                    bool resizable = info.l;
                    GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle cellType = info.k;
                    if (!string.IsNullOrEmpty(name))
                    {
                        writer.WriteProperty("name", name);
                    }
                    if (!string.IsNullOrEmpty(displayName))
                    {
                        writer.WriteProperty("displayName", displayName);
                    }
                    if (!string.IsNullOrEmpty(formatter))
                    {
                        writer.WriteProperty("formatter", formatter);
                    }
                    // resizable is written only when false; a true value leaves the property out.
                    if (!resizable)
                    {
                        writer.WriteProperty("resizable", false);
                    }
                    if (cellType != null)
                    {
                        CellTypeJson.WriteCellType(sheet.Book, cellType, writer);
                    }
                }
                // visible:false needs both the segment's hidden state and a false
                // visibleColumns.b(column), so a hidden column for which that check is true is
                // written without it.
                if (hidden && !visibleColumns.b(column))
                {
                    writer.WriteProperty("visible", false);
                }
                if (pageBreaks.Contains(column))
                {
                    writer.WriteProperty("pageBreak", true);
                }
                if (!isDefaultSize)
                {
                    writer.WriteProperty("size", width);
                }
                // A star size is written whenever aq.GetValue returns a non-empty string for the
                // column, independent of the custom-size flag and of visibility.
                if (!string.IsNullOrEmpty(sheet.Columns.aq.GetValue(column)))
                {
                    writer.WriteProperty("starSize", sheet.Columns.aq.GetValue(column));
                }
                writer.WriteEndObject();
            }
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes one object per row from 0 to rowCount - 1, empty ones included, so an array position
    /// is the row index. Through sizes it returns heights in points, set only for rows that have a
    /// custom height, are hidden or are collapsed; all other rows keep the default.
    /// </summary>
    private void WriteRows(Worksheet2 sheet, int rowCount, JsonWriter2 writer, out AnchorCollection<double> sizes)
    {
        writer.WriteStartArray();
        // Heights are kept in points: the default and each custom height are converted from pixels
        // before use.
        double defaultHeight = FontMetrics.PixelsToPoints(sheet.Rows.af);
        sizes = new AnchorCollection<double>(defaultHeight, isSizeZeroMeansHidden: true);
        CellRefSet visibleRows = sheet.Rows.at.at();
        List<int> pageBreaks = new List<int>();
        foreach (Annotation item in sheet.PrintSetup.zm)
        {
            pageBreaks.Add(item.nny);
        }
        // When source ranges are written, rows stop at the used range's bottom edge; a used range
        // starting at row 3 with 4 rows caps rowCount at 7.
        if (ShouldWriteSourceRanges(sheet))
        {
            SheetRange usedRange = SafeGetUsedRange(sheet, UsedRangeType.All);
            rowCount = Math.Min(rowCount, usedRange.Row + usedRange.RowCount);
        }
        for (int row = 0; row < rowCount; row++)
        {
            writer.WriteStartObject();
            bool isDefaultSize = false;
            double height = sheet.Rows.GetHeightPixels(row, out isDefaultSize);
            bool hidden = sheet.Rows.ao.b(row);
            bool collapsed = sheet.Rows.bc.b(row);
            // A row with the default height that is neither hidden nor collapsed gets no size,
            // sizes entry or visibility data.
            if (!isDefaultSize || hidden || collapsed)
            {
                if (!isDefaultSize)
                {
                    double size = FontMetrics.PixelsToPoints(height);
                    writer.WriteProperty("size", size);
                    // A hidden row with a custom height still writes its size but records -1. A
                    // default-height row that is hidden or collapsed records -1 without writing
                    // any size.
                    sizes.SetValue(row, 1, hidden ? (-1.0) : size);
                }
                else
                {
                    sizes.SetValue(row, 1, -1.0);
                }
                // A collapsed row is always marked invisible; a hidden one only when
                // visibleRows.b(row) is false.
                if (collapsed || (hidden && !visibleRows.b(row)))
                {
                    writer.WriteProperty("visible", false);
                    bool isFilter = false;
                    // isFilter marks invisible, non-collapsed rows that lie inside a filter range.
                    // The sheet's AutoFilter is checked first, and only when FilterMode is on and
                    // its range has rows; an AutoFilter range at row 2 with 5 rows covers rows 2
                    // to 6.
                    if (!collapsed && sheet.Hyperlinks.AutoFilter != null && sheet.Hyperlinks.FilterMode && sheet.Hyperlinks.AutoFilter.Range.RowCount > 0)
                    {
                        AutoFilterColumn autoFilter = sheet.Hyperlinks.AutoFilter;
                        int firstRow = autoFilter.Range.Row;
                        int lastRow = autoFilter.Range.Row + autoFilter.Range.RowCount - 1;
                        if (row >= firstRow && row <= lastRow && !isFilter)
                        {
                            writer.WriteProperty("isFilter", true);
                            isFilter = true;
                        }
                    }
                    if (!collapsed && sheet.Tables != null && sheet.Tables.Tables != null && sheet.Tables.Tables.Count > 0)
                    {
                        // Table filters are checked in order, and the loop stops at the first one
                        // whose range covers the row; the isFilter flag keeps the property to one
                        // write per row.
                        foreach (TableDefinition table in sheet.Tables.Tables)
                        {
                            if (table.AutoFilter != null)
                            {
                                AutoFilterColumn tableFilter = table.AutoFilter.AutoFilter;
                                int firstRow = tableFilter.Range.Row;
                                int lastRow = tableFilter.Range.Row + tableFilter.Range.RowCount - 1;
                                if (row >= firstRow && row <= lastRow && !isFilter)
                                {
                                    writer.WriteProperty("isFilter", true);
                                    isFilter = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Star size and page break are checked for every row, whatever its height or
            // visibility.
            if (!string.IsNullOrEmpty(sheet.Rows.aq.GetValue(row)))
            {
                writer.WriteProperty("starSize", sheet.Rows.aq.GetValue(row));
            }
            if (pageBreaks.Contains(row))
            {
                writer.WriteProperty("pageBreak", true);
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }

    /// <summary>
    /// Writes an array of the merged ranges from ChartObjects.GetMergedRanges, each one through
    /// StyleConverter3.WriteRangeAttributes. doCopy is true only when export options exist with
    /// ShowGrid off and ShowStatus on.
    /// </summary>
    private void WriteRangeItems(Worksheet2 sheet, JsonWriter2 writer, int rowCount, int columnCount)
    {
        List<CellRange5> ranges = new List<CellRange5>();
        bool doCopy = exportOptions != null && !exportOptions.ShowGrid && exportOptions.ShowStatus;
        ranges.AddRange(sheet.ChartObjects.GetMergedRanges(doCopy));
        writer.WriteStartArray();
        foreach (CellRange5 current in ranges)
        {
            StyleConverter3.WriteRangeAttributes(current, writer);
        }
        writer.WriteEndArray();
    }

    private void WriteGridlines(Worksheet2 sheet, JsonWriter2 writer)
    {
        // The gridline object appears only when a show flag has an explicit value, or when
        // SheetView.g or SheetView.o is false.
        if (sheet.SheetView.ShowHorizontalGridlines.HasValue || sheet.SheetView.ShowVerticalGridlines.HasValue || !sheet.SheetView.g || !sheet.SheetView.o)
        {
            writer.WritePropertyName("gridline");
            writer.WriteStartObject();
            // Explicit flags take priority: if either has a value, only the set ones are written.
            // Only when neither has a value does a false g write both directions as false.
            if (sheet.SheetView.ShowHorizontalGridlines.HasValue || sheet.SheetView.ShowVerticalGridlines.HasValue)
            {
                if (sheet.SheetView.ShowHorizontalGridlines.HasValue)
                {
                    writer.WriteProperty("showHorizontalGridline", sheet.SheetView.ShowHorizontalGridlines.Value);
                }
                if (sheet.SheetView.ShowVerticalGridlines.HasValue)
                {
                    writer.WriteProperty("showVerticalGridline", sheet.SheetView.ShowVerticalGridlines.Value);
                }
            }
            else if (!sheet.SheetView.g)
            {
                writer.WriteProperty("showHorizontalGridline", false);
                writer.WriteProperty("showVerticalGridline", false);
            }
            // The colour, taken from TabColor2, is added whenever o is false, independent of the
            // show flags.
            if (!sheet.SheetView.o)
            {
                ColorValue color = sheet.TabColor2;
                writer.WriteProperty("color", StyleConverter3.ToRgbString(color, 0.0));
            }
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }
    }

    /// <summary>
    /// Builds the default data node. It is an object holding the style from sheet.Charts.afs(0),
    /// with SetAllExceptBorder applied before conversion, followed by the sheet-level tag and alt
    /// text when present, in that order.
    /// </summary>
    private void WriteDefaultStyle(Worksheet2 sheet, JsonWriter2 writer)
    {
        writer.WriteStartObject();
        CellFormat4 format = sheet.Charts.afs(0);
        format.SetAllExceptBorder();
        writer.WritePropertyName("style");
        CellFormatState state = new CellFormatState
        {
            Format = format
        };
        StyleConverter3.WriteStyleEntry(sheet.Book, state, writer, sheet.CellType, sheet.CellStyles.d);
        writer.WriteEmptyProperty();
        if (sheet.Tag != null)
        {
            WriteTag(writer, sheet.Tag);
        }
        if (sheet.ColumnOptions.d != null)
        {
            WriteAltText(writer, sheet.ColumnOptions.d);
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Builds a map from ranges to style key strings for one target. For Cell the base ids are used
    /// as given and hyperlink ids are added. For Row and Column the base ids are first reduced as
    /// shown below. Base, hyperlink, layer and overlay ids are overlaid, and each region's id set
    /// becomes one key from BuildRangeKey; regions with no ids get no key.
    /// </summary>
    private RangeMap<string> CollectStyleRanges(Worksheet2 sheet, RangeMap<int> styleIds, ReferenceTarget target, int rowCount, int columnCount)
    {
        if (target == ReferenceTarget.Row)
        {
            RangeMap<int> rowIds = new RangeMap<int>();
            // Only the last span is inspected, and only when its ivo is int.MaxValue. Each of its
            // runs becomes a one-column range at column 0, starting at the run's iuz with height d
            // and carrying the run's id. With no spans the row map stays empty.
            if (styleIds.k > 0)
            {
                RowSpan<int> lastSpan = styleIds[styleIds.k - 1];
                if (lastSpan.ivo == int.MaxValue)
                {
                    foreach (RangeEntry<int> entry in lastSpan.e)
                    {
                        rowIds.ac(new CellRange5(entry.iuz, 0, entry.d, 1), entry.ivb);
                    }
                }
            }
            styleIds = rowIds;
        }
        else if (target == ReferenceTarget.Column)
        {
            RangeMap<int> columnIds = new RangeMap<int>();
            foreach (RowSpan<int> span in styleIds)
            {
                // Each span whose last run has iva equal to int.MaxValue adds a one-row range at
                // row 0, starting at the span's ivn, d wide, carrying that last run's id; other
                // spans add nothing.
                if (span.e[span.e.RunCount - 1].iva == int.MaxValue)
                {
                    columnIds.ac(new CellRange5(0, span.ivn, 1, span.d), span.e[span.e.RunCount - 1].ivb);
                }
            }
            styleIds = columnIds;
        }
        RangeMap<int> hyperlinkIds = new RangeMap<int>();
        // Hyperlink ids join only the cell map; the row and column maps overlay an empty hyperlink
        // map.
        if (target == ReferenceTarget.Cell)
        {
            hyperlinkIds = GetRangeStyleIds(sheet);
        }
        RangeMap<int> layerIds = GetLayerStyleIds(sheet, target);
        RangeMap<int> overlayIds = GetOverlayStyleIds(sheet, target);
        // The four maps are added in this order. Their offsets (none, 10000000, 20000000,
        // 30000000) keep ids from different maps distinct within one key.
        RangeMapOverlay<int> combined = new RangeMapOverlay<int>();
        combined.Add(styleIds);
        combined.Add(hyperlinkIds);
        combined.Add(layerIds);
        combined.Add(overlayIds);
        RangeMap<string> result = new RangeMap<string>();
        foreach (KeyValuePair<OverlayValues<int>, CalcOperand> item in combined.GetRegions())
        {
            // Each key ends with sheet.Index, so identical id sets on different sheets give
            // different keys.
            string key = BuildRangeKey(sheet.Index, item.Key.Values);
            if (key != null)
            {
                result.ad(item.Value, key);
            }
        }
        // For row and column maps with source ranges written, the counts are widened to the used
        // range, and ak is applied to everything from columnCount rightward and from rowCount
        // downward.
        if (ShouldWriteSourceRanges(sheet) && target != ReferenceTarget.Cell)
        {
            SheetRange usedRange = SafeGetUsedRange(sheet, UsedRangeType.All);
            rowCount = Math.Max(usedRange.Row + usedRange.RowCount, rowCount);
            columnCount = Math.Max(usedRange.Column + usedRange.ColumnCount, columnCount);
            // Each length is int.MaxValue minus the start, so the end lands exactly on
            // int.MaxValue without overflow; columnCount 5 gives CellRange5(0, 5, int.MaxValue,
            // int.MaxValue - 5).
            result.ak(new CellRange5(0, columnCount, int.MaxValue, int.MaxValue - columnCount));
            result.ak(new CellRange5(rowCount, 0, int.MaxValue - rowCount, int.MaxValue));
        }
        return result;
    }

    /// <summary>
    /// Returns the used range from sheet.dt. If that call throws any exception, it returns a 1x1
    /// cell-scope range at row 0, column 0 instead, so callers that clip by the used range still
    /// get a bounded result.
    /// </summary>
    private SheetRange SafeGetUsedRange(Worksheet2 sheet, UsedRangeType usedRangeType)
    {
        try
        {
            return sheet.dt(usedRangeType, null);
        }
        catch (Exception)
        {
            return new SheetRange(sheet, new CellRange5(0, 0, 1, 1), SelectionScope.Cell);
        }
    }

    /// <summary>
    /// Gives each styled region of the sheet an index into formats and returns a map from ranges to
    /// those indexes. formats[0] is the normalized format from sheet.Charts.afs(0), and id 0 always
    /// refers to it; every other region appends a format, so indexes follow the order in which
    /// regions are found.
    /// </summary>
    private static RangeMap<int> CollectStyles(Worksheet2 sheet, out List<CellFormat4> formats)
    {
        RangeMap<int> result = new RangeMap<int>();
        formats = new List<CellFormat4>();
        CellFormat4 defaultFormat = sheet.Charts.afs(0);
        defaultFormat.Normalize();
        formats.Add(defaultFormat);
        CalcOperand allCells = new CalcOperand();
        // The whole sheet, up to int.MaxValue rows and columns, is resolved at once;
        // ResolveRangeStyle also fills extraFormats, whose cells get the handling further down.
        allCells.o(new CellRange5(0, 0, int.MaxValue, int.MaxValue));
        CellFormatList<CellFormat4> extraFormats = new CellFormatList<CellFormat4>();
        CellFormatList<CellFormat4> cellFormats = sheet.ResolveRangeStyle(allCells, ref extraFormats, false, true, true, false, false, false);
        CalcOperand defaultRanges = sheet.Charts.ang();
        // When sheet.Charts.ang() returns ranges whose j flag is false, a list holding
        // defaultFormat over those ranges is built, the resolved formats are laid over it, and
        // that list replaces cellFormats.
        if (defaultRanges != null && !defaultRanges.j)
        {
            CellFormatList<CellFormat4> merged = new CellFormatList<CellFormat4>();
            merged.SetValue(defaultRanges.aa(), defaultFormat);
            merged.LayOver(cellFormats);
            cellFormats = merged;
        }
        CalcOperand extraRanges = extraFormats.GetCells();
        foreach (KeyValuePair<CellFormat4, CalcOperand> entry in cellFormats.GetValueRegions())
        {
            // A region equal to the default format maps to id 0 outright when there are no default
            // ranges. Otherwise the copy changed by v maps to 0 when its j flag is false, and the
            // region itself, after p, goes on to the steps below unless its j flag is then true.
            if (defaultFormat.Equals(entry.Key))
            {
                if (defaultRanges == null || defaultRanges.j)
                {
                    result.ad(entry.Value, 0);
                    continue;
                }
                CalcOperand remaining = entry.Value.aa();
                remaining.v(defaultRanges.aa());
                if (!remaining.j)
                {
                    result.ad(remaining, 0);
                }
                entry.Value.p(defaultRanges);
                if (entry.Value.j)
                {
                    continue;
                }
            }
            // Where a region meets cells of extraFormats, each overlapping sub-format is tested
            // against a clone of the region's format.
            if (!extraFormats.IsEmpty)
            {
                CalcOperand overlap = entry.Value.aa();
                overlap.p(extraRanges.aa());
                if (!overlap.j)
                {
                    CellFormatList<CellFormat4> overlapFormats = extraFormats.Copy();
                    overlapFormats.KeepRegion(overlap.aa());
                    foreach (KeyValuePair<CellFormat4, CalcOperand> overlapEntry in overlapFormats.GetValueRegions())
                    {
                        CellFormat4 combined = entry.Key.Clone();
                        // The overlap format loses its font and its Font flag before the Contains
                        // test, so font settings take no part in the match.
                        if (overlapEntry.Key != null && overlapEntry.Key.Font != null)
                        {
                            overlapEntry.Key.Font.Clear();
                            overlapEntry.Key.appliedFlags &= ~StyleParts.Font;
                        }
                        if (combined.Contains(overlapEntry.Key))
                        {
                            CalcOperand ranges = overlapEntry.Value.aa();
                            // A match gets id 0 when the clone equals the default format;
                            // otherwise the clone is appended and its new index is used. v then
                            // applies the overlap's cells to the region before the region's own id
                            // is given.
                            if (defaultFormat.Equals(combined))
                            {
                                result.ad(ranges, 0);
                            }
                            else
                            {
                                formats.Add(combined);
                                result.ad(ranges, formats.Count - 1);
                            }
                            entry.Value.v(overlapEntry.Value);
                        }
                    }
                }
            }
            // Whatever is left of the region, when its j flag is false, appends the region's
            // format and maps to the new last index.
            if (!entry.Value.j)
            {
                formats.Add(entry.Key);
                result.ad(entry.Value, formats.Count - 1);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the hyperlink index map with 10000000 added to every run value, after
    /// hyperlinks.Clear() has been called. Index 3 becomes 10000003, which BuildRangeKey does not
    /// count as a base id.
    /// </summary>
    private static RangeMap<int> GetRangeStyleIds(Worksheet2 sheet)
    {
        IHyperlinks2 hyperlinks = sheet.Names;
        hyperlinks.Clear();
        RangeMap<int> indexes = hyperlinks.RangeIndexes;
        foreach (RowSpan<int> span in indexes)
        {
            for (int i = 0; i < span.e.RunCount; i++)
            {
                span.e.Runs[i].ivb += 10000000;
            }
        }
        return indexes;
    }

    /// <summary>
    /// Returns the layer id map for the target, taken from CellTypes.f for Row, g for Column and e
    /// otherwise, with 20000000 added to every run value; id 4 appears as 20000004 in a key.
    /// </summary>
    private static RangeMap<int> GetLayerStyleIds(Worksheet2 sheet, ReferenceTarget target)
    {
        RangeMap<int> ids;
        if (target == ReferenceTarget.Row)
        {
            ids = sheet.CellTypes.f.Model.au();
        }
        else if (target == ReferenceTarget.Column)
        {
            ids = sheet.CellTypes.g.Model.au();
        }
        else
        {
            ids = sheet.CellTypes.e.Model.au();
        }
        foreach (RowSpan<int> span in ids)
        {
            for (int i = 0; i < span.e.RunCount; i++)
            {
                span.e.Runs[i].ivb += 20000000;
            }
        }
        return ids;
    }

    /// <summary>
    /// Returns the overlay id map for the target, taken from CellStyles.f for Row, g for Column and
    /// e otherwise, with 30000000 added to every run value, so these ids sort apart from layer and
    /// hyperlink ids in a key.
    /// </summary>
    private static RangeMap<int> GetOverlayStyleIds(Worksheet2 sheet, ReferenceTarget target)
    {
        RangeMap<int> ids;
        if (target == ReferenceTarget.Row)
        {
            ids = sheet.CellStyles.f.Model.au();
        }
        else if (target == ReferenceTarget.Column)
        {
            ids = sheet.CellStyles.g.Model.au();
        }
        else
        {
            ids = sheet.CellStyles.e.Model.au();
        }
        foreach (RowSpan<int> span in ids)
        {
            for (int i = 0; i < span.e.RunCount; i++)
            {
                span.e.Runs[i].ivb += 30000000;
            }
        }
        return ids;
    }

    /// <summary>
    /// Joins a region's ids into a key: "__b", then "-" and each id in order, then "-" and the
    /// sheet index. Null or empty ids give null.
    /// </summary>
    private static string BuildRangeKey(int sheetIndex, int[] ids)
    {
        if (ids == null || ids.Length == 0)
        {
            return null;
        }
        StringBuilder stringBuilder = new StringBuilder();
        bool hasBaseStyle = false;
        int[] array = ids;
        foreach (int id in array)
        {
            if (id < 10000000)
            {
                hasBaseStyle = true;
            }
            stringBuilder.Append("-");
            stringBuilder.Append(id);
        }
        string idText = stringBuilder.ToString();
        string prefix = "__b";
        string suffix = "-" + sheetIndex;
        // When no id is below 10000000, meaning no base-style id is present, "-0" follows the
        // prefix so the key still names base id 0. Sheet 2 with ids [3, 20000005] gives
        // "__b-3-20000005-2", and ids [10000001] give "__b-0-10000001-2".
        if (!hasBaseStyle)
        {
            int defaultId = 0;
            prefix = prefix + "-" + defaultId;
        }
        return prefix + idText + suffix;
    }

    /// <summary>
    /// Writes the dataTable object: row-index keys holding column-index keys, with each cell an
    /// object of binding path, formula, value, file id, hyperlink, style, tag and alt text, as
    /// present. The visited cells start from sheet.GetCellRange(), and cells.n is then called with
    /// the style, type, tag, alt-text and binding ranges. A row object is opened only when its
    /// first cell is written, so rows with nothing to write are left out.
    /// </summary>
    private void WriteCells(Worksheet2 sheet, int rowCount, int columnCount, JsonWriter2 writer, RangeMap<string> styles, IReadOnlyDictionary<IntPoint, string> fileIds, StringCache cache)
    {
        writer.WriteStartObject();
        CalcOperand cells = sheet.GetCellRange();
        if (!IsTabularLayoutSet())
        {
            // With ExtraValues set, cells.o gets ExtraValues.n, and none of the style-based
            // additions or count growth in the else branch happen.
            if (ExtraValues != null)
            {
                cells.o(ExtraValues.n);
            }
            else
            {
                RangeMap<int> styleSpans = sheet.Charts.amr();
                // The counts can grow to cover the last style spans, so styled cells beyond the
                // data still get written. A forced row count (ForcedColumns) or column count
                // (DefaultRowHeight2) is kept.
                if (!sheet.ForcedColumns.HasValue && styleSpans != null && styleSpans.k > 0)
                {
                    RowSpan<int> lastSpan = styleSpans[styleSpans.k - 1];
                    if (rowCount < lastSpan.ivo)
                    {
                        rowCount = lastSpan.ivo;
                    }
                }
                if (!sheet.DefaultRowHeight2.HasValue && styleSpans != null)
                {
                    foreach (RowSpan<int> span in styleSpans)
                    {
                        RangeEntry<int> lastEntry = span.e[span.e.RunCount - 1];
                        if (columnCount < lastEntry.iva)
                        {
                            columnCount = lastEntry.iva;
                        }
                    }
                }
                CalcOperand typeRanges = sheet.CellTypes.e.Model.av();
                if (typeRanges != null && typeRanges.i > 0)
                {
                    cells.n(typeRanges);
                }
                CalcOperand styleRanges = sheet.CellStyles.e.Model.av();
                if (styleRanges != null && styleRanges.i > 0)
                {
                    cells.n(styleRanges);
                }
                // The style key map's cells go through q with a range made from the possibly grown
                // counts before cells.n takes them.
                CalcOperand styledCells = styles.av();
                styledCells.q(new CellRange5(0, 0, rowCount, columnCount));
                cells.n(styledCells);
            }
        }
        // Tag, alt-text and binding ranges are added even under a tabular layout, so such cells
        // are still visited.
        CalcOperand tagRanges = sheet.RowOptions.e.Model.av();
        if (tagRanges != null && tagRanges.i > 0)
        {
            cells.n(tagRanges);
        }
        CalcOperand altTextRanges = sheet.ColumnOptions.e.Model.av();
        if (altTextRanges != null && altTextRanges.i > 0)
        {
            cells.n(altTextRanges);
        }
        CalcOperand bindingRanges = sheet.CellTexts.e.Model.av();
        if (bindingRanges != null && bindingRanges.i > 0)
        {
            cells.n(bindingRanges);
        }
        CalcOperand occupiedRanges = null;
        // Occupied ranges are built only when export options exist with ShowFooter off; cells
        // inside them are read without their value but can still be written for their other data.
        if (exportOptions != null && !exportOptions.ShowFooter)
        {
            occupiedRanges = sheet.BuildOccupiedRanges();
        }
        // The loops below treat each run's ivk to ivl as rows and each span's iux to iuy as
        // columns. Runs and spans starting at or past the counts are skipped, and the inner loops
        // break when they reach the counts.
        cells.Transpose();
        RangeMap<int> hyperlinkIndexes = sheet.Names.RangeIndexes;
        bool hasHyperlinks = !hyperlinkIndexes.l;
        QueryResult dynamicArrays = sheet.ChartObjects.GetPrintSettings();
        SearchContext sharedFormulas = null;
        // Shared formulas are looked up only when the layout is unrestricted; otherwise
        // WriteFormula receives null and never writes an si reference.
        if (IsLayoutUnrestricted())
        {
            sharedFormulas = sheet.Formulas.le(false);
        }
        foreach (CellRun run in cells)
        {
            if (run.ivk >= rowCount)
            {
                continue;
            }
            for (int row = run.ivk; row < run.ivl; row++)
            {
                if (row >= rowCount)
                {
                    break;
                }
                bool rowStarted = false;
                // The row's key and each column's key are used only to avoid repeating the same
                // key on cells.
                string rowStyle = GetLatestStyleValue(styles, row);
                foreach (IndexSpan span in run.e)
                {
                    if (span.iux >= columnCount)
                    {
                        continue;
                    }
                    for (int column = span.iux; column < span.iuy; column++)
                    {
                        if (column >= columnCount)
                        {
                            break;
                        }
                        IndexedValue cellValue = null;
                        string columnStyle = GetStyleValueAt(styles, column);
                        CellRange5 cell = new CellRange5(row, column, 1, 1);
                        if (exportOptions == null || exportOptions.ShowFooter || occupiedRanges == null || !occupiedRanges.t(row, column))
                        {
                            cellValue = sheet.GetCellTarget(row, column);
                        }
                        string style = styles.c(row, column);
                        // A key is written when present and no tabular layout is set; when
                        // ExtraValues is set, the presence of an ExtraValues entry decides
                        // instead.
                        bool writeStyle = !string.IsNullOrEmpty(style) && !IsTabularLayoutSet();
                        if (ExtraValues != null)
                        {
                            writeStyle = ExtraValues.c(row, column) != null;
                        }
                        // A cell's key is dropped when it equals a row key that is not a generated
                        // name. Without such a row key, it is dropped when it equals a column key
                        // that is not generated. Without either, it is dropped when the cell key
                        // is itself a generated name. Row keys are checked in place of column keys
                        // whenever both exist.
                        if (writeStyle)
                        {
                            bool hasRowStyle = !string.IsNullOrEmpty(rowStyle) && !WorkbookJsonSerializer.IsGeneratedStyleName(rowStyle);
                            bool hasColumnStyle = !string.IsNullOrEmpty(columnStyle) && !WorkbookJsonSerializer.IsGeneratedStyleName(columnStyle);
                            if (hasRowStyle)
                            {
                                if (style.Equals(rowStyle))
                                {
                                    writeStyle = false;
                                }
                            }
                            else if (hasColumnStyle)
                            {
                                if (style.Equals(columnStyle))
                                {
                                    writeStyle = false;
                                }
                            }
                            else if (style != null && WorkbookJsonSerializer.IsGeneratedStyleName(style))
                            {
                                writeStyle = false;
                            }
                        }
                        bool hasCellType = sheet.CellTypes.e.GetCellValue(row, column) != null && !IsTabularLayoutSet();
                        object tag = sheet.RowOptions.e.GetCellValue(row, column);
                        bool hasTag = tag != null;
                        object altText = sheet.ColumnOptions.e.GetCellValue(row, column);
                        string bindingPath = sheet.CellTexts.e.GetCellValue(row, column);
                        bool hasBindingPath = !string.IsNullOrEmpty(bindingPath);
                        bool hasExtras = hasCellType || hasTag || hasBindingPath || altText != null;
                        // skipValue suppresses only the formula and value; the cell object is
                        // still written for its other data.
                        bool skipValue = sheet.BoolCells.a(row, column, doIgnoreMergedCell: false);
                        // A cell is written when it has a value, a cell type, a tag, a binding
                        // path, alt text or a style key to write.
                        if (cellValue != null || hasExtras || writeStyle)
                        {
                            if (!rowStarted)
                            {
                                writer.WritePropertyName(row.ToString(FormatContext.e));
                                writer.WriteStartObject();
                                rowStarted = true;
                            }
                            writer.WritePropertyName(column.ToString(FormatContext.e));
                            writer.WriteStartObject();
                            if (hasBindingPath)
                            {
                                // With OutlineLevel 3 the binding path is copied raw, so it must
                                // already be JSON text; otherwise it is written as a string.
                                if (sheet.OutlineLevel == 3)
                                {
                                    writer.WritePropertyName("bindingPath");
                                    writer.WriteRaw(bindingPath);
                                    writer.WriteEmptyProperty();
                                }
                                else
                                {
                                    writer.WriteProperty("bindingPath", bindingPath);
                                }
                            }
                            if (cellValue != null && !skipValue)
                            {
                                // The formula is written before the value in the cell object, and
                                // is left out when export options have ShowHeaders on.
                                if (cellValue.Index >= 0 && (exportOptions == null || !exportOptions.ShowHeaders))
                                {
                                    WriteFormula(sheet, dynamicArrays, sharedFormulas, cellValue.Index, row, column, writer);
                                }
                                if (cellValue.Value is List<RichTextRun>)
                                {
                                    WriteValueRichText(sheet, cellValue.Value as List<RichTextRun>, row, column, writer);
                                }
                                else
                                {
                                    WriteValue(sheet, cellValue, row, column, writer, cache);
                                }
                            }
                            // fileIds is keyed by (row, column), so fileGUID appears only when an
                            // entry exists at exactly this point.
                            if (fileIds.TryGetValue(new IntPoint(row, column), out var fileId))
                            {
                                writer.WriteProperty("fileGUID", fileId);
                            }
                            if (hasHyperlinks && hyperlinkIndexes.ai(cell))
                            {
                                writer.WritePropertyName("hyperlink");
                                IList<Hyperlink2> items = sheet.Names.Items;
                                // The hyperlink map's value at this cell is used as a position in
                                // Names.Items.
                                int index = hyperlinkIndexes.c(row, column);
                                Hyperlink2 hyperlink = items[index];
                                HyperlinkJson.WriteHyperlink(sheet, hyperlink, writer);
                            }
                            if (writeStyle)
                            {
                                // ExtraValues style text is copied raw, so it must already be
                                // JSON; otherwise the key string is written as the style.
                                if (ExtraValues != null)
                                {
                                    string extraStyle = ExtraValues.c(row, column);
                                    if (!string.IsNullOrEmpty(extraStyle))
                                    {
                                        writer.WritePropertyName("style");
                                        writer.WriteRawValue(extraStyle);
                                        writer.WriteEmptyProperty();
                                    }
                                }
                                else
                                {
                                    writer.WriteProperty("style", style);
                                }
                            }
                            if (hasTag)
                            {
                                WriteTag(writer, tag);
                            }
                            if (altText != null)
                            {
                                WriteAltText(writer, altText);
                            }
                            writer.WriteEndObject();
                            writer.WriteEmptyProperty();
                        }
                    }
                }
                // The row object is closed only if one of its cells opened it.
                if (rowStarted)
                {
                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }
            }
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes a whole sheet's data object. Format ids are gathered first. The used range of data,
    /// styles and merges gives the counts as EndRow and EndColumn, one past the last used row and
    /// column; a used range starting at row 3 with 4 rows gives rowCount 7. All three key maps are
    /// built before anything is written.
    /// </summary>
    public void WriteSheet(Worksheet2 sheet, JsonWriter2 writer, IReadOnlyDictionary<IntPoint, string> fileIds)
    {
        ReferenceSet styleRanges = new ReferenceSet();
        RangeMap<int> styleIds = CollectStyles(sheet, out var formats);
        CellRange5 usedRange = sheet.GetUsedRange(UsedRangeType.Data | UsedRangeType.Style | UsedRangeType.Merge, CellRange5.MaxRange, ExportMode.Json, false);
        int rowCount = usedRange.EndRow;
        int columnCount = usedRange.EndColumn;
        styleRanges.First = CollectStyleRanges(sheet, styleIds, ReferenceTarget.Cell, rowCount, columnCount);
        styleRanges.Second = CollectStyleRanges(sheet, styleIds, ReferenceTarget.Row, rowCount, columnCount);
        styleRanges.Third = CollectStyleRanges(sheet, styleIds, ReferenceTarget.Column, rowCount, columnCount);
        // ThemeName and ExtraValues are read by WriteSheetData and WriteCells, so they must be set
        // before the write and are reset to null after it.
        ThemeName = sheet.DefaultDataNode;
        ExtraValues = sheet.Charts.tu;
        // ShowZoom is false during the write in every branch. When no options are set, a temporary
        // ViewOptions2 with ShowZoom false is installed and then removed, and while it is
        // installed the exportOptions != null checks in WriteCells see it. A true ShowZoom is
        // turned off for the write and then restored.
        if (exportOptions == null || exportOptions.ShowZoom)
        {
            if (exportOptions == null)
            {
                exportOptions = new ViewOptions2();
                exportOptions.ShowZoom = false;
                WriteSheetData(sheet, rowCount, columnCount, writer, styleRanges, styleIds, fileIds, null);
                exportOptions = null;
            }
            else
            {
                exportOptions.ShowZoom = false;
                WriteSheetData(sheet, rowCount, columnCount, writer, styleRanges, styleIds, fileIds, null);
                exportOptions.ShowZoom = true;
            }
        }
        else
        {
            WriteSheetData(sheet, rowCount, columnCount, writer, styleRanges, styleIds, fileIds, null);
        }
        ThemeName = null;
        ExtraValues = null;
    }

    /// <summary>
    /// Writes {"richText": [...]} with each run passed to WriteRichTextRun in list order; an empty
    /// list gives an empty array.
    /// </summary>
    internal static void WriteRichText(Worksheet2 sheet, List<RichTextRun> runs, int row, int column, JsonWriter2 writer)
    {
        writer.WriteStartObject();
        writer.WritePropertyName("richText");
        writer.WriteStartArray();
        foreach (RichTextRun run in runs)
        {
            WriteRichTextRun(sheet, run, writer);
        }
        writer.WriteEndArray();
        writer.WriteEmptyProperty();
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes only cells inside the given ranges, with full style objects in place of style keys.
    /// Formats come from CalculateRanges over those ranges. Unlike WriteCells, there is no count
    /// limit, no occupied-range, export-option or skip-value check and no file id, and formulas
    /// never use shared references.
    /// </summary>
    internal static void WriteCellsInRanges(Worksheet2 sheet, IList<CellRange5> ranges, JsonWriter2 writer)
    {
        writer.WriteStartObject();
        CalcOperand cells = new CalcOperand();
        foreach (CellRange5 range in ranges)
        {
            cells.o(range);
        }
        CellFormatList<CellFormat4> formats = sheet.CalculateRanges(cells, true, true, true, true, false, true);
        cells.Transpose();
        IndexedValue cellValue = null;
        RangeMap<int> hyperlinkIndexes = sheet.Names.RangeIndexes;
        bool hasHyperlinks = !hyperlinkIndexes.l;
        QueryResult dynamicArrays = sheet.ChartObjects.GetPrintSettings();
        foreach (CellRun run in cells)
        {
            for (int row = run.ivk; row < run.ivl; row++)
            {
                bool rowStarted = false;
                foreach (IndexSpan span in run.e)
                {
                    for (int column = span.iux; column < span.iuy; column++)
                    {
                        CellRange5 cell = new CellRange5(row, column, 1, 1);
                        cellValue = sheet.GetCellTarget(row, column);
                        CellFormat4 format = formats.b(row, column);
                        bool hasFormat = format != null;
                        GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle cellType = sheet.CellTypes.e.GetCellValue(row, column);
                        bool hasCellType = cellType != null;
                        CellStyleOptions styleOptions = sheet.CellStyles.e.GetCellValue(row, column);
                        bool hasStyleOptions = styleOptions != null;
                        object tag = sheet.RowOptions.e.GetCellValue(row, column);
                        bool hasTag = tag != null;
                        object altText = sheet.ColumnOptions.e.GetCellValue(row, column);
                        string bindingPath = sheet.CellTexts.e.GetCellValue(row, column);
                        bool hasBindingPath = !string.IsNullOrEmpty(bindingPath);
                        bool hasExtras = hasCellType || hasTag || hasBindingPath || hasStyleOptions || altText != null;
                        // A cell is written when it has a value, a format, a cell type, style
                        // options, a tag, a binding path or alt text.
                        if (cellValue != null || hasExtras || hasFormat)
                        {
                            if (!rowStarted)
                            {
                                writer.WritePropertyName(row.ToString(FormatContext.e));
                                writer.WriteStartObject();
                                rowStarted = true;
                            }
                            writer.WritePropertyName(column.ToString(FormatContext.e));
                            writer.WriteStartObject();
                            if (hasBindingPath)
                            {
                                writer.WriteProperty("bindingPath", bindingPath);
                            }
                            if (cellValue != null)
                            {
                                if (cellValue.Index >= 0)
                                {
                                    WriteFormula(sheet, dynamicArrays, null, cellValue.Index, row, column, writer);
                                }
                                if (cellValue.Value is List<RichTextRun>)
                                {
                                    WriteValueRichText(sheet, cellValue.Value as List<RichTextRun>, row, column, writer);
                                }
                                else
                                {
                                    WriteValue(sheet, cellValue, row, column, writer, null);
                                }
                            }
                            if (hasHyperlinks && hyperlinkIndexes.ai(cell))
                            {
                                writer.WritePropertyName("hyperlink");
                                IList<Hyperlink2> items = sheet.Names.Items;
                                int index = hyperlinkIndexes.c(row, column);
                                Hyperlink2 hyperlink = items[index];
                                HyperlinkJson.WriteHyperlink(sheet, hyperlink, writer);
                            }
                            // The style object takes three sources in order: format properties,
                            // then cell type, then style options.
                            if (hasFormat || hasCellType || hasStyleOptions)
                            {
                                writer.WritePropertyName("style");
                                writer.WriteStartObject();
                                if (hasFormat)
                                {
                                    // The last argument to WriteFormatProperties is true only when
                                    // style options exist and their Format has a non-null f.
                                    bool v = hasStyleOptions && styleOptions.Format?.f != null;
                                    StyleConverter3.WriteFormatProperties(sheet.Book, format, writer, false, false, null, v);
                                }
                                if (hasCellType)
                                {
                                    CellTypeJson.WriteCellType(sheet.Book, cellType, writer);
                                }
                                if (hasStyleOptions)
                                {
                                    CellStyleJson.WriteCellStyle(writer, styleOptions);
                                }
                                writer.WriteEndObject();
                            }
                            if (hasTag)
                            {
                                WriteTag(writer, tag);
                            }
                            if (altText != null)
                            {
                                WriteAltText(writer, altText);
                            }
                            writer.WriteEndObject();
                            writer.WriteEmptyProperty();
                        }
                    }
                }
                if (rowStarted)
                {
                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }
            }
        }
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes a tag property, chosen by runtime type. Strings and chars are written as text, the
    /// eleven boxed numeric types as numbers, bool as bool, and StringBuilder as given. A boxed
    /// enum matches none of these and goes to the serializer or to ToString.
    /// </summary>
    private static void WriteTag(JsonWriter2 writer, object value)
    {
        writer.WritePropertyName("tag");
        if (value is string || value is char)
        {
            writer.WriteValue(Convert.ToString(value, FormatContext.e));
        }
        else if (value is int || value is double || value is short || value is sbyte || value is long || value is uint || value is ushort || value is byte || value is ulong || value is float || value is decimal)
        {
            writer.WriteValue(value);
        }
        else if (value is DateTime)
        {
            // DateTime and TimeSpan become "/OADate(n)/" strings, where n is ToOaDateAdjusted's
            // day count or TotalDays; a twelve-hour TimeSpan gives "/OADate(0.5)/".
            writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "/OADate({0})/", OleDateConverter.ToOaDateAdjusted((DateTime)value).ToString(FormatContext.e)));
        }
        else if (value is TimeSpan)
        {
            writer.WriteValue(string.Format(CultureInfo.InvariantCulture, "/OADate({0})/", ((TimeSpan)value).TotalDays.ToString(FormatContext.e)));
        }
        else if (value is bool)
        {
            writer.WriteValue((bool)value);
        }
        else if (value is StringBuilder)
        {
            writer.WriteValue(value);
        }
        else if (SpreadsheetDocument.JsonSerializer != null)
        {
            // The serializer's output is passed to WriteValue as an object; only when
            // SpreadsheetDocument.JsonSerializer is null does ToString decide the text.
            writer.WriteValue((object)SpreadsheetDocument.JsonSerializer.Serialize(value));
        }
        else
        {
            writer.WriteValue(value.ToString());
        }
        writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Writes altText with a string value copied raw, so the string must already be JSON text.
    /// </summary>
    private static void WriteAltText(JsonWriter2 writer, object value)
    {
        writer.WritePropertyName("altText");
        if (value is string)
        {
            writer.WriteRaw(value);
        }
        writer.WriteEmptyProperty();
    }

    /// <summary>
    /// Writes sharedFormulas as an object keyed by item position, with each entry holding its text
    /// and the inclusive corners of its owner range. End values are exclusive, hence the minus one:
    /// an owner at row 2, column 1 with EndRow 5 and EndColumn 3 gives baseRow 2, baseColumn 1,
    /// lastRow 4, lastColumn 2. Nothing is written when there are no items.
    /// </summary>
    private static void WriteSharedFormulas(Worksheet2 sheet, JsonWriter2 writer)
    {
        SearchContext sharedFormulas = sheet.Formulas.le(false);
        if (sharedFormulas != null && sharedFormulas.Items.Count > 0)
        {
            writer.WritePropertyName("sharedFormulas");
            writer.WriteStartObject();
            for (int i = 0; i < sharedFormulas.Items.Count; i++)
            {
                SearchContext.SearchItem item = sharedFormulas.Items[i];
                writer.WritePropertyName(i.ToString());
                writer.WriteStartObject();
                writer.WriteProperty("formula", item.Text);
                writer.WriteProperty("baseRow", item.Owner.Row);
                writer.WriteProperty("baseColumn", item.Owner.Column);
                writer.WriteProperty("lastRow", item.Owner.EndRow - 1);
                writer.WriteProperty("lastColumn", item.Owner.EndColumn - 1);
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }
    }

    /// <summary>
    /// Adds a formula to the open cell object in the first form that applies: array formula,
    /// dynamic array, shared-formula reference, then plain text. Nothing is written when the text
    /// is empty.
    /// </summary>
    private static void WriteFormula(Worksheet2 sheet, QueryResult dynamicArrays, SearchContext sharedFormulas, int formulaIndex, int row, int column, JsonWriter2 writer)
    {
        string formula = ((IFormulaService)sheet.Formulas).ToText(formulaIndex, row, column, false, OutputFormat.Json, false, false);
        if (string.IsNullOrEmpty(formula))
        {
            return;
        }
        CellRange5? arrayRange = null;
        // A cell inside an array formula's range writes arrayInfo and the text only at the range's
        // top-left cell. Other cells in that range write no formula, because TryGetArrayRange
        // returns true with a null range for them.
        if (TryGetArrayRange(sheet, formulaIndex, row, column, ref arrayRange))
        {
            if (arrayRange.HasValue)
            {
                writer.WritePropertyName("arrayInfo");
                writer.WriteStartObject();
                writer.WriteProperty("col", arrayRange.Value.Column);
                writer.WriteProperty("colCount", arrayRange.Value.ColumnCount);
                writer.WriteProperty("row", arrayRange.Value.Row);
                writer.WriteProperty("rowCount", arrayRange.Value.RowCount);
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
                writer.WriteProperty("formula", formula);
            }
            return;
        }
        // A cell found in the dynamic-array lookup writes its entry's range with isDynamicArray
        // set, then the text.
        if (dynamicArrays != null)
        {
            bool found = false;
            int entryIndex = dynamicArrays.Counts.b(row, column, out found);
            if (found)
            {
                arrayRange = dynamicArrays.Entries[entryIndex];
                writer.WritePropertyName("arrayInfo");
                writer.WriteStartObject();
                writer.WriteProperty("col", arrayRange.Value.Column);
                writer.WriteProperty("colCount", arrayRange.Value.ColumnCount);
                writer.WriteProperty("row", arrayRange.Value.Row);
                writer.WriteProperty("rowCount", arrayRange.Value.RowCount);
                writer.WriteProperty("isDynamicArray", true);
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
                writer.WriteProperty("formula", formula);
                return;
            }
        }
        if (sharedFormulas != null)
        {
            // The lookup value is one-based: 1 becomes si 0, matching the zero-based keys
            // WriteSharedFormulas writes, and 0 or less falls through to the plain text.
            int sharedIndex = sharedFormulas.Lookup.c(row, column);
            if (sharedIndex > 0)
            {
                writer.WritePropertyName("formula");
                writer.WriteStartObject();
                writer.WriteProperty("si", sharedIndex - 1);
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
                return;
            }
        }
        writer.WriteProperty("formula", formula);
    }

    /// <summary>
    /// Searches the array-formula ranges grouped under formulaIndex for the first one containing
    /// the cell; ContainsCell takes the column first. Returns true for any cell in such a range,
    /// with arrayRange set to that range only at its top-left cell and null elsewhere. Returns
    /// false, leaving arrayRange as passed, when no range matches or the index has no group.
    /// </summary>
    private static bool TryGetArrayRange(Worksheet2 sheet, int formulaIndex, int row, int column, ref CellRange5? arrayRange)
    {
        List<CellRange5> ranges = null;
        if (sheet.ChartObjects.RangeGroups.TryGetValue(formulaIndex, out ranges))
        {
            foreach (CellRange5 range in ranges)
            {
                if (range.ContainsCell(column, row))
                {
                    if (range.StartRow == row && range.StartColumn == column)
                    {
                        arrayRange = range;
                        return true;
                    }
                    arrayRange = null;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Wraps the value as the cell's value property, passing Index &gt;= 0 as the last argument to
    /// the general overload.
    /// </summary>
    private static void WriteValue(Worksheet2 sheet, IndexedValue cellValue, int row, int column, JsonWriter2 writer, StringCache cache)
    {
        writer.WritePropertyName("value");
        WriteValue(sheet, cellValue.Value, row, column, writer, cache, cellValue.Index >= 0);
        writer.WriteEmptyProperty();
    }

    /// <summary>
    /// An error whose ToCalcErrorCode result is -1 is written as a plain string of its text. Any
    /// other code gives {"_error": text, "_code": code}.
    /// </summary>
    public static void WriteError(CalcError error, JsonWriter2 writer)
    {
        int code = StyleConverter3.ToCalcErrorCode(error);
        string text = CalcErrors.GetErrorText(error);
        if (code == -1)
        {
            writer.WriteValue(text);
            return;
        }
        writer.WriteStartObject();
        writer.WriteProperty("_error", text);
        writer.WriteProperty("_code", code);
        writer.WriteEndObject();
    }

    /// <summary>
    /// Writes a value with no string cache, going through WriteTypedValue.
    /// </summary>
    internal static void WriteObjectValue(Worksheet2 sheet, object value, int row, int column, JsonWriter2 writer)
    {
        WriteTypedValue(sheet, value, row, column, writer, null);
    }

    internal static void WriteTypedValue(Worksheet2 sheet, object value, int row, int column, JsonWriter2 writer, StringCache cache)
    {
        // Passes false as the final argument, the same flag that the IndexedValue overload of
        // WriteValue sets from Index >= 0.
        WriteValue(sheet, value, row, column, writer, cache, false);
    }
}
