/*
 * Lazily creates the sheet's helper collections, sizes columns and rows to fit their content,
 * validates sheet names, reorders a block of cells by sort keys, and shifts sheet state when rows
 * are inserted at a position. Auto-fit runs through ComputeColumnWidths and ComputeRowHeights.
 * They resolve cell formats for the requested ranges in one CalculateRanges call and measure
 * formatted text with the TextMeasurerBase held in Book.Tag. Each returns per-index anchors, which
 * AutoFitColumns and AutoFitRows write into Columns and Rows. ApplyValidation checks the sort
 * request, builds an order and applies one position map to every cell store. HideRows captures
 * table-edge rule ranges before shifting, re-adds them afterwards and repeats the work on
 * PreviousSheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel
{
    internal partial class Worksheet2 : DocumentBase, Worksheet3, IWorksheet2, IWorksheet4, IDrawingAnchor, IDrawingHost, ICalcHost
    {

        /// <summary>
        /// Created on first read from the workbook's FormatCache and kept in cachedLayouts, so
        /// every later read, including the InsertRows call in HideRows, works on the same instance.
        /// </summary>
        public SheetShiftBase<AlignmentRecord> Alignments
        {
            get
            {
                if (cachedLayouts == null)
                {
                    cachedLayouts = new SheetShiftBase<AlignmentRecord>(this.Book.FormatCache);
                }
                return cachedLayouts;
            }
        }

        /// <summary>
        /// Explicit interface view of RowStyles, handed out as object so callers of Worksheet3 see
        /// no concrete type.
        /// </summary>
        object Worksheet3.RowStyles
        {
            get
            {
                return this.RowStyles;
            }
        }

        /// <summary>
        /// Builds a name that matches no row-style format in any sheet of the book. A match is a
        /// format whose Name equals the candidate, or a DerivedCellFormat whose parent's Name does.
        /// A null name starts from "field 1". Example: if formats named "field 1" and "field 2"
        /// exist, the first pass bumps the candidate to "field 2" and then to "field 3", and a
        /// second pass finds nothing, giving "field 3".
        /// </summary>
        public string MakeUniqueName(string name)
        {
            string result = name;
            if (result == null)
            {
                result = "field 1";
            }
            // Formats from every sheet's RowStyles grid are gathered once up front, skipping null
            // grid slots, because the loop below only changes the candidate name and never the set
            // it is compared against.
            List<CellFormat2> formats = new List<CellFormat2>();
            bool found;
            foreach (Worksheet2 sheet in this.Book.Worksheets2)
            {
                CellGrid2<CellFormat2> grid = sheet.RowStyles.Grid;
                foreach (int index in grid.Model.e())
                {
                    CellFormat2 format = grid.GetAt(index);
                    if (format != null)
                    {
                        formats.Add(format);
                    }
                }
            }
            // One pass can increment the name several times, and a new name may equal a format
            // already passed over earlier in the list. Repeating until a whole pass finds no match
            // guarantees the result clashes with none of them.
            do
            {
                found = false;
                foreach (CellFormat2 format in formats)
                {
                    bool parentMatches = false;
                    if (format is DerivedCellFormat derived)
                    {
                        parentMatches = derived.Parent.Name == result;
                    }
                    if (format.Name == result || parentMatches)
                    {
                        found = true;
                        result = this.IncrementName(result);
                    }
                }
            } while (found);
            return result;
        }

        /// <summary>
        /// Bumps a trailing space-separated integer, or appends " 1". Examples: "Style" gives
        /// "Style 1", "Style 9" gives "Style 10", "My Style" gives "My Style 1", and "Style "
        /// (space as the last character) gives "Style  1". A space at index 0 is treated like no
        /// space, so " 5" gives " 5 1". MakeUniqueName replaces null before calling this, since
        /// LastIndexOf needs an instance.
        /// </summary>
        public string IncrementName(string name)
        {
            int spaceIndex = name.LastIndexOf(" ", StringComparison.Ordinal);
            if (spaceIndex <= 0 || spaceIndex >= name.Length - 1)
            {
                name += " 1";
            }
            else
            {
                string suffix = name.Substring(spaceIndex + 1);
                int number = 0;
                // int.TryParse also accepts a sign, so "Style -1" becomes "Style 0".
                if (int.TryParse(suffix, out number))
                {
                    number++;
                    name = name.Substring(0, spaceIndex) + " " + number.ToString();
                }
                else
                {
                    name += " 1";
                }
            }
            return name;
        }

        /// <summary>
        /// Does nothing until a layout engine exists; otherwise auto-fit is switched on before the
        /// reset is requested.
        /// </summary>
        public void RefreshLayout()
        {
            if (layoutEngine != null)
            {
                layoutEngine.SetAutoFit(true);
                layoutEngine.ResetLayout();
            }
        }

        /// <summary>
        /// Returns the conditional-format collection, created on first read with this sheet, the
        /// book's events and the book, and stored in conditionalFormats, which other members read
        /// directly.
        /// </summary>
        public IConditionalFormats PivotTables
        {
            get
            {
                if (this.conditionalFormats == null)
                {
                    this.conditionalFormats = new ConditionalFormatCollection(this, this.Book.Events, this.Book);
                }
                return this.conditionalFormats;
            }
        }

        /// <summary>
        /// Created on first read and kept in dataValidations; HideRows tests that field to know
        /// whether any validation rules can exist.
        /// </summary>
        public IDataValidation DataValidations
        {
            get
            {
                if (this.dataValidations == null)
                {
                    this.dataValidations = new DataValidationList(this);
                }
                return this.dataValidations;
            }
        }

        /// <summary>
        /// The container is built once with the document's named styles, and its Worksheet is set
        /// to this sheet. ChartObjects.Recalculate runs on every read, not only the first, so each
        /// access to Tables pays for that call.
        /// </summary>
        public TableCollection2 Tables
        {
            get
            {
                if (this.pivotTables == null)
                {
                    this.pivotTables = new TableContainer(this, this.Book.Events.Document.NamedStyles) { Worksheet = this };
                }
                this.ChartObjects.Recalculate();
                return this.pivotTables;
            }
        }

        /// <summary>
        /// No caching: each read goes straight to the document's named styles.
        /// </summary>
        public INamedStyles Comments3
        {
            get
            {
                return this.Book.Events.Document.NamedStyles;
            }
        }

        /// <summary>
        /// AutoFilterSheet created on first read and held in the sparklines field.
        /// </summary>
        public ISheetModel Hyperlinks
        {
            get
            {
                if (sparklines == null)
                {
                    sparklines = new AutoFilterSheet();
                }
                return sparklines;
            }
        }

        /// <summary>
        /// PivotSheet created on first read with the document's named styles and held in chartList.
        /// </summary>
        public IPivotEngine Conditions
        {
            get
            {
                if (this.chartList == null)
                {
                    this.chartList = new PivotSheet(this, this.Book.Events.Document.NamedStyles);
                }
                return this.chartList;
            }
        }

        /// <summary>
        /// The ShapeHolder lives in printSettings, which the explicit IDrawingAnchor.Outlines below
        /// shares, so both properties hand out the same object whichever is read first.
        /// </summary>
        public ShapeOwnerBase Outlines
        {
            get
            {
                if (printSettings == null)
                {
                    printSettings = new ShapeHolder(this);
                }
                return printSettings;
            }
        }

        /// <summary>
        /// The TableSlicerHolder lives in printerLayout, shared with the explicit
        /// IDrawingAnchor.Merges below.
        /// </summary>
        public SlicerOwnerBase Merges
        {
            get
            {
                if (printerLayout == null)
                {
                    printerLayout = new TableSlicerHolder(this);
                }
                return printerLayout;
            }
        }

        /// <summary>
        /// Same lazy field as the public Outlines; the as-cast yields null if the holder does not
        /// implement IShapeOwner.
        /// </summary>
        IShapeOwner IDrawingAnchor.Outlines
        {
            get
            {
                if (printSettings == null)
                {
                    printSettings = new ShapeHolder(this);
                }
                return printSettings as IShapeOwner;
            }
        }

        /// <summary>
        /// Same lazy field as the public Merges; the as-cast yields null if the holder does not
        /// implement ISlicerOwner.
        /// </summary>
        ISlicerOwner IDrawingAnchor.Merges
        {
            get
            {
                if (printerLayout == null)
                {
                    printerLayout = new TableSlicerHolder(this);
                }
                return printerLayout as ISlicerOwner;
            }
        }

        /// <summary>
        /// DefaultDrawingLayout created on first read and kept in shapeGroup.
        /// </summary>
        public DrawingLayout Pictures
        {
            get
            {
                if (this.shapeGroup == null)
                {
                    this.shapeGroup = new DefaultDrawingLayout();
                }
                return this.shapeGroup;
            }
        }

        /// <summary>
        /// Reads the row axis's HasHeights flag; IsColumnWidthAuto below reads the same flag on the
        /// column axis.
        /// </summary>
        public bool IsColumnScaled
        {
            get
            {
                return this.Rows.HasHeights;
            }
        }

        public bool IsColumnWidthAuto
        {
            get
            {
                return this.Columns.HasHeights;
            }
        }

        /// <summary>
        /// ZoomScale and ColumnWidthPoints both read and write Columns.DefaultSize, so setting one
        /// changes what the other returns.
        /// </summary>
        public double ZoomScale
        {
            get
            {
                return this.Columns.DefaultSize;
            }
            set
            {
                this.Columns.DefaultSize = value;
            }
        }

        public double ColumnWidthPoints
        {
            get
            {
                return this.Columns.DefaultSize;
            }
            set
            {
                this.Columns.DefaultSize = value;
            }
        }

        /// <summary>
        /// Maps directly onto Columns.HeightInPixels with no conversion.
        /// </summary>
        public double ColumnOffsetPoints
        {
            get
            {
                return this.Columns.HeightInPixels;
            }
            set
            {
                this.Columns.HeightInPixels = value;
            }
        }

        /// <summary>
        /// Wraps Rows.DefaultSize, which GetTextHeight returns for short unwrapped text. It is
        /// separate from the DefaultRowHeight field below.
        /// </summary>
        public double DefaultRowHeight4
        {
            get
            {
                return this.Rows.DefaultSize;
            }
            set
            {
                this.Rows.DefaultSize = value;
            }
        }

        /// <summary>
        /// Plain field, starting at 20, with no range check on assignment.
        /// </summary>
        public double BaseRowHeight
        {
            get
            {
                return this.baseRowHeight;
            }
            set
            {
                this.baseRowHeight = value;
            }
        }

        /// <summary>
        /// Plain field, starting at 40, independent of Rows.DefaultSize.
        /// </summary>
        public double DefaultRowHeight
        {
            get
            {
                return this.defaultRowHeight;
            }
            set
            {
                this.defaultRowHeight = value;
            }
        }

        /// <summary>
        /// Gridline visibility is stored on the Rows axis object.
        /// </summary>
        public bool ShowGridlines
        {
            get
            {
                return this.Rows.GridlinesVisible;
            }
            set
            {
                this.Rows.GridlinesVisible = value;
            }
        }

        /// <summary>
        /// Column kind fits widths only and Row kind fits heights only. Any other kind fits both,
        /// columns first, because ComputeRowHeights measures wrapped text against current column
        /// extents, so row heights then use the new widths.
        /// </summary>
        public void AutoFit(IList<CellRange5> ranges, SelectionKinds kind, bool includeMerged)
        {
            if (kind == SelectionKinds.Column)
            {
                AutoFitColumns(ranges);
                return;
            }
            if (kind == SelectionKinds.Row)
            {
                this.AutoFitRows(ranges, includeMerged);
                return;
            }
            AutoFitColumns(ranges);
            this.AutoFitRows(ranges, includeMerged);
        }

        /// <summary>
        /// An empty list returns before any used-range or format work. Each computed width is
        /// capped at 255 before being written, so a cell measuring 300 yields a width of 255. The
        /// same span is then marked in Columns.FormatRanges.
        /// </summary>
        private void AutoFitColumns(IList<CellRange5> ranges)
        {
            if (ranges.Count == 0)
            {
                return;
            }
            foreach (RangeEntry<double> entry in this.ComputeColumnWidths(ranges))
            {
                double width = entry.Value;
                if (width > 255d)
                {
                    width = 255d;
                }
                this.Columns.SetSize(entry.Start, entry.Count, width);
                this.Columns.FormatRanges.Set(entry.Start, entry.Count, true);
            }
        }

        /// <summary>
        /// Returns, per column, the widest measured cell across the given ranges. The ranges are
        /// merged into one CalcOperand and clipped to the data used range, so CalculateRanges
        /// resolves formats in a single call. Columns where no cell yields text keep no entry and
        /// are therefore left untouched by AutoFitColumns.
        /// </summary>
        public AnchorCollection<double> ComputeColumnWidths(IList<CellRange5> ranges)
        {
            CellRange5 usedRange = GetUsedRange(UsedRangeType.Data, null, ExportMode.Default, false);
            CalcOperand area = new CalcOperand();
            CellFormatList<CellFormat4> formats;
            AnchorCollection<double> widths;
            foreach (CellRange5 range in ranges)
            {
                area.Add(range);
            }
            // Clipping before CalculateRanges limits format resolution to cells inside the data
            // used range.
            area.IntersectWith(usedRange);
            formats = this.CalculateRanges(area, true, true, true, true, true, true);
            widths = new AnchorCollection<double>();
            foreach (CellRange5 range in ranges)
            {
                range.Intersect(usedRange);
                for (int column = range.Column; column < range.Column + range.ColumnCount; column++)
                {
                    double maxWidth = 0d;
                    // This per-column value is passed through FormatDisplayValue to FormatValue as
                    // its size argument.
                    double size = this.GetHeightInPoints(RenderTarget.Screen, column);
                    for (int row = range.Row; row < range.Row + range.RowCount; row++)
                    {
                        double width;
                        CellFormat4 format = formats.Get(row, column);
                        // An empty or null format code is formatted as "General".
                        string formatCode = string.IsNullOrEmpty(format.FormatCode) ? "General" : format.FormatCode;
                        string text = FormatDisplayValue(this.GetCellValue(row, column, false, true), formatCode, size);
                        bool justify = NeedsJustify(format);
                        int indent = format.Alignment == null ? 0 : format.Alignment.Indent;
                        CellRange5 region = this.GetCellRegion(row, column);
                        // Cells that produce no text, and cells whose merged region spans more
                        // than one column, are skipped because their width is not owned by this
                        // single column.
                        if (!string.IsNullOrEmpty(text) && region.ColumnCount <= 1)
                        {
                            int stringId = this.ChartObjects.GetStringIdAt(row, column);
                            FontInfo2 font = format.Font;
                            // A non-negative string id with stored runs means the cell holds rich
                            // text, so the runs are passed to the measurer instead of measuring
                            // with the cell font alone.
                            if (stringId >= 0 && this.Book.Defaults.HasRuns(stringId))
                            {
                                List<RichTextRun> runs = this.Book.Defaults.GetRuns(stringId);
                                if (!justify)
                                {
                                    width = GetCellWidth(text, font, indent, runs);
                                }
                                else
                                {
                                    // Wrapped or justified text is measured as if split over the
                                    // lines the current row height allows. If the column is
                                    // already wider than that, continue drops the cell so it can
                                    // neither widen the column nor count toward maxWidth.
                                    width = GetJustifiedWidth(row, text, font, indent, runs);
                                    if (this.Columns.Sizes.GetSize(column) > width)
                                    {
                                        continue;
                                    }
                                }
                            }
                            else if (!justify)
                            {
                                // When the rule at this cell has a Prefix value, two characters
                                // are prepended before measuring, so the fitted width leaves room
                                // for them.
                                if (this.conditionalFormats.AddRuleAt(row, column).Prefix.HasValue)
                                {
                                    text = string.Concat("00", text);
                                }
                                width = GetCellWidth(text, font, indent, null);
                            }
                            else
                            {
                                width = GetJustifiedWidth(row, text, font, indent, null);
                                if (this.Columns.Sizes.GetSize(column) > width)
                                {
                                    continue;
                                }
                            }
                            if (width > maxWidth)
                            {
                                maxWidth = width;
                            }
                        }
                    }
                    // Columns whose maxWidth stayed 0 get no entry.
                    if (maxWidth > 0d)
                    {
                        widths.Set(column, maxWidth, true);
                    }
                }
            }
            return widths;
        }

        /// <summary>
        /// Null values, barcodes, shapes and item-property values render as empty text, so they
        /// never widen a column. Errors use their error text. A numeric zero renders empty when
        /// SheetView.ShowScrollBars is false. Everything else goes through FormatValue with the
        /// resolved format code.
        /// </summary>
        private string FormatDisplayValue(object value, string formatCode, double size)
        {
            if (value == null || value is BarcodeBase || value is ShapeInfo || value is ItemProperties)
            {
                return string.Empty;
            }
            if (value is CalcError error)
            {
                return CalcErrors.GetErrorText(error);
            }
            if (value is double number && number == 0d && !SheetView.ShowScrollBars)
            {
                return string.Empty;
            }
            return this.FormatValue(formatCode, value, size);
        }

        /// <summary>
        /// Converts measured text to character units: (charWidth × indent + textWidth) / charWidth,
        /// i.e. indent + textWidth / charWidth. Example: charWidth 7, indent 2 and text width 70
        /// give 2 + 10 = 12, which ScaleForZoom may then enlarge.
        /// </summary>
        private double GetCellWidth(string text, FontInfo2 font, int indent, List<RichTextRun> runs = null)
        {
            SizeD textSize = ((TextMeasurerBase)this.Book.Tag).MeasureTextWithOptions(text, font, runs, false, 0d);
            double charWidth = this.GetCharWidth(RenderTarget.Pdf);
            double width = (charWidth * indent + textSize.Width) / charWidth;
            return ScaleForZoom(width);
        }

        /// <summary>
        /// Estimates the width needed when text wraps. The line count is floor(rowHeight /
        /// (textHeight × HeightFactor)), at least 1. Example: row height 45 and textHeight ×
        /// HeightFactor of 15 give 3 lines, so the result is indent + (textWidth / 3) / charWidth
        /// before ScaleForZoom.
        /// </summary>
        private double GetJustifiedWidth(int row, string text, FontInfo2 font, int indent, List<RichTextRun> runs = null)
        {
            SizeD textSize = ((TextMeasurerBase)this.Book.Tag).MeasureTextWithOptions(text, font, runs, false, 0d);
            int lines = (int)Math.Floor(this.Rows.Sizes.GetSize(row) / (textSize.Height * Worksheet2.HeightFactor));
            // A row shorter than one line would give 0 lines and a division by zero below, so the
            // count is raised to 1.
            if (lines <= 0)
            {
                lines = 1;
            }
            double charWidth = this.GetCharWidth(RenderTarget.Pdf);
            double width = (charWidth * indent + textSize.Width / lines) / charWidth;
            return ScaleForZoom(width);
        }

        /// <summary>
        /// When Book.PageInfo equals its default value, the width grows by value divided by the
        /// screen character width. Example: 12 with a screen char width of 6 becomes 14. Otherwise
        /// the value is returned unchanged.
        /// </summary>
        private double ScaleForZoom(double value)
        {
            if (this.Book.PageInfo == default)
            {
                value += value / this.GetCharWidth(RenderTarget.Screen);
            }
            return value;
        }

        /// <summary>
        /// False whenever PaperSize is null; CanSelectUnlockedCells below follows the same rule for
        /// its flag.
        /// </summary>
        public bool CanSelectLockedCells()
        {
            return this.PrintSetup.PaperSize != null && this.PrintSetup.PaperSize.SelectLockedCells;
        }

        public bool CanSelectUnlockedCells()
        {
            return this.PrintSetup.PaperSize != null && this.PrintSetup.PaperSize.SelectUnlockedCells;
        }

        /// <summary>
        /// An empty list returns at once. Each computed height is written, then the span's format
        /// flags are cleared. When includeMerged is set and the height came from a cell merged
        /// across columns, FormatRanges.p is applied to that span instead of the second clear. The
        /// flag looked up at the entry's Start stands for the whole span.
        /// </summary>
        public void AutoFitRows(IList<CellRange5> ranges, bool includeMerged = false)
        {
            if (ranges.Count == 0)
            {
                return;
            }
            Tuple<AnchorCollection<double>, AnchorCollection<bool>> result = this.ComputeRowHeights(ranges, includeMerged);
            foreach (RangeEntry<double> entry in result.Item1)
            {
                this.Rows.Sizes.SetSize(entry.Start, entry.Count, entry.Value);
                this.Rows.FormatRanges.ClearRange(entry.Start, entry.Count);
                if (includeMerged && result.Item2.GetValue(entry.Start))
                {
                    this.Rows.FormatRanges.p(entry.Start, entry.Count);
                }
                else
                {
                    this.Rows.FormatRanges.ClearRange(entry.Start, entry.Count);
                }
            }
            // Drawings anchored to the resized rows are then moved or resized to follow the new
            // heights.
            this.ApplyDrawingPositions(result.Item1.ToSpans(), true, RangeAction.Resize);
        }

        /// <summary>
        /// True only when an alignment exists and it wraps text or uses Distributed or Justify,
        /// horizontally or vertically. A null alignment yields false.
        /// </summary>
        private bool NeedsJustify(CellFormat4 format)
        {
            return format.Alignment != null && (format.Alignment.WrapText || format.Alignment.Horizontal == HorizontalAlignment.Distributed || format.Alignment.Horizontal == HorizontalAlignment.Justify || format.Alignment.Vertical == VerticalAlignment.Distributed || format.Alignment.Vertical == VerticalAlignment.Justify);
        }

        /// <summary>
        /// Returns, per row, the tallest measured cell, plus a parallel flag telling whether that
        /// height came from a region merged across columns. Unlike ComputeColumnWidths, the merged
        /// operand is not clipped to the used range before formats are resolved. Rows that yield no
        /// height get no entry in either collection.
        /// </summary>
        public Tuple<AnchorCollection<double>, AnchorCollection<bool>> ComputeRowHeights(IList<CellRange5> ranges, bool includeMerged = false)
        {
            CellRange5 usedRange = GetUsedRange(UsedRangeType.Data, null, ExportMode.Default, false);
            CalcOperand area = new CalcOperand();
            CellFormatList<CellFormat4> formats;
            AnchorCollection<double> heights;
            AnchorCollection<bool> mergedFlags;
            foreach (CellRange5 range in ranges)
            {
                area.Add(range);
            }
            formats = this.CalculateRanges(area, true, true, true, true, true, true);
            heights = new AnchorCollection<double>();
            mergedFlags = new AnchorCollection<bool>();
            foreach (CellRange5 range in ranges)
            {
                range.Intersect(usedRange);
                if (!range.IsEmpty)
                {
                    // Formatted texts for the whole range are fetched in one call and indexed
                    // relative to the range origin, hence row - Range.Row and column -
                    // Range.Column below.
                    List<List<string>> texts = this.GetFormattedValues(range.Row, range.Column, range.RowCount, range.ColumnCount);
                    for (int row = range.Row; row < range.Row + range.RowCount; row++)
                    {
                        double maxHeight = 0d;
                        bool fromMerged = false;
                        for (int column = range.Column; column < range.Column + range.ColumnCount; column++)
                        {
                            string text = texts[row - range.Row][column - range.Column];
                            CellRange5 region = this.GetCellRegion(row, column);
                            // A cell type is read only at the top-left cell of a region; other
                            // cells of a merged region get null here.
                            CellStyle cellType = row == region.Row && column == region.Column ? this.CellTypes.Grid.GetCellValue(row, column) : null;
                            // Cells whose type id is "11", "12" or "13" are measured through
                            // TextLayoutHelper even when they have no formatted text.
                            bool isRichType = cellType != null && (cellType.CellTypeId == "11" || cellType.CellTypeId == "12" || cellType.CellTypeId == "13");
                            if (isRichType || !string.IsNullOrEmpty(text))
                            {
                                // Cells in regions spanning more than one row are skipped, since
                                // their height is spread over several rows.
                                if (region.RowCount <= 1)
                                {
                                    int stringId = this.ChartObjects.GetStringIdAt(row, column);
                                    CellFormat4 format = formats.Get(row, column);
                                    // Rotated text is skipped; only a null alignment or rotation 0
                                    // is measured.
                                    if (format.Alignment == null || format.Alignment.Rotation == 0d)
                                    {
                                        FontInfo2 font = format.Font;
                                        ValueFlags dataType = this.GetCellData(row, column);
                                        // Wrapping applies only to data that is not logical,
                                        // number or error.
                                        bool justify = NeedsJustify(format) && (dataType != ValueFlags.Logical && dataType != ValueFlags.Number && !(dataType == ValueFlags.Error));
                                        // Without includeMerged, a wrapping cell merged across
                                        // columns is skipped entirely.
                                        if (!(!includeMerged && region.ColumnCount > 1 && justify))
                                        {
                                            double width;
                                            CellFormat4 current;
                                            double height;
                                            // A formula whose current value is a boolean, an error
                                            // or any numeric type is measured on one line, like a
                                            // literal of that type.
                                            if (dataType == ValueFlags.Formula)
                                            {
                                                object value = this.GetCellValue(row, column, false, true);
                                                if (value is bool || value is CalcError || value is int || value is double || value is short || value is sbyte || value is long || value is uint || value is ushort || value is byte || value is ulong || value is float || value is decimal)
                                                {
                                                    justify = false;
                                                }
                                            }
                                            width = 0d;
                                            current = format;
                                            // For wrapped text the available width may span
                                            // several columns. A merged region covers column to
                                            // column + ColumnCount. CenterContinuous extends right
                                            // while the next cell is empty and still
                                            // CenterContinuous, stopping at a cell with data or no
                                            // format. Otherwise the span is one column.
                                            if (justify)
                                            {
                                                int endColumn = column;
                                                if (region.ColumnCount > 1)
                                                {
                                                    endColumn += region.ColumnCount;
                                                }
                                                else if (current.Alignment != null && current.Alignment.Horizontal == HorizontalAlignment.CenterContinuous)
                                                {
                                                    // Example: column 2 is CenterContinuous, column 3 is
                                                    // empty and CenterContinuous, and column 4 holds
                                                    // data. endColumn reaches 4, so the extents of
                                                    // columns 2 and 3 are summed.
                                                    while (current.Alignment != null && current.Alignment.Horizontal == HorizontalAlignment.CenterContinuous)
                                                    {
                                                        endColumn++;
                                                        current = formats.Get(row, endColumn);
                                                        if (current == null || this.GetCellData(row, endColumn) != default)
                                                        {
                                                            break;
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    endColumn++;
                                                }
                                                // Hidden columns add nothing; a null hidden state
                                                // counts as visible.
                                                for (int spanColumn = column; spanColumn < endColumn; spanColumn++)
                                                {
                                                    bool? hidden = this.Columns.GetHiddenState(spanColumn, 1);
                                                    if (!hidden.HasValue || !hidden.Value)
                                                    {
                                                        width += this.Columns.GetExtent(RenderTarget.Pdf, spanColumn, false);
                                                    }
                                                }
                                                // The loop index jumps to the span's last column, so
                                                // the for loop's increment resumes after it.
                                                // Example: a 3-column merge at column 4 gives
                                                // endColumn 7, sums columns 4 to 6 and sets column
                                                // to 6.
                                                column = endColumn - 1;
                                            }
                                            else
                                            {
                                                width += this.Columns.GetExtent(RenderTarget.Pdf, column, false);
                                            }
                                            // The indent, in PDF character widths, is removed from
                                            // the width the text can wrap into.
                                            if (format.Alignment != null && format.Alignment.Indent > 0)
                                            {
                                                width -= this.GetCharWidth(RenderTarget.Pdf) * format.Alignment.Indent;
                                            }
                                            // Rich cell types use TextLayoutHelper. Cells with
                                            // stored runs are measured with those runs, and all
                                            // others with the cell font.
                                            if (isRichType)
                                            {
                                                height = GetRichTextHeight(cellType, font, width);
                                            }
                                            else if (stringId >= 0 && this.Book.Defaults.HasRuns(stringId))
                                            {
                                                List<RichTextRun> runs = this.Book.Defaults.GetRuns(stringId);
                                                height = GetTextHeight(text, font, width, justify, runs);
                                            }
                                            else
                                            {
                                                height = GetTextHeight(text, font, width, justify, null);
                                            }
                                            // fromMerged records whether the cell that set the
                                            // current maximum sits in a region merged across
                                            // columns.
                                            if (height > maxHeight)
                                            {
                                                maxHeight = height;
                                                fromMerged = region.ColumnCount > 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (maxHeight > 0d)
                        {
                            heights.Set(row, maxHeight, true);
                            mergedFlags.Set(row, fromMerged, true);
                        }
                    }
                }
            }
            return new Tuple<AnchorCollection<double>, AnchorCollection<bool>>(heights, mergedFlags);
        }

        /// <summary>
        /// Padding is one third of the font's single-line height. The result is divided by 1 when
        /// printing is enabled and by 0.96 otherwise. A zero layout height returns 0 without
        /// padding. Example: height 30 with a 15-point line gives (30 + 5) / 0.96 ≈ 36.46.
        /// </summary>
        private double GetRichTextHeight(CellStyle style, FontInfo2 font, double width)
        {
            double factor = this.Book.Printing != null && this.Book.Printing.IsEnabled ? 1f : 0.96f;
            double padding = ((TextMeasurerBase)this.Book.Tag).MeasureText(font.FontName, font.Size, font.Bold, font.Italic).Height / 3d;
            double height = TextLayoutHelper.ComputeHeight(style, (TextMeasurerBase)this.Book.Tag, font, width);
            if (height == 0d)
            {
                return 0d;
            }
            return (height + padding) / factor;
        }

        /// <summary>
        /// Carriage returns are dropped before measuring, and a wrap width is passed only for
        /// justified text (0 otherwise). A trailing newline adds one line height. Unjustified
        /// results of 11 or less return DefaultRowHeight4. Otherwise the result is (height +
        /// line/3) / factor; e.g. 15 with a 15-point line and factor 0.96 gives ≈ 20.83.
        /// </summary>
        private double GetTextHeight(string text, FontInfo2 font, double width, bool justify, List<RichTextRun> runs = null)
        {
            double factor = this.Book.Printing != null && this.Book.Printing.IsEnabled ? 1f : 0.96f;
            text = text.Replace("\r", "");
            SizeD textSize = ((TextMeasurerBase)this.Book.Tag).MeasureTextWithOptions(text, font, runs, false, justify ? width : 0d);
            SizeD lineSize = ((TextMeasurerBase)this.Book.Tag).MeasureText(font.FontName, font.Size, font.Bold, font.Italic);
            double padding = lineSize.Height / 3d;
            double height = textSize.Height;
            // Last requires non-empty text; ComputeRowHeights reaches this only with non-empty
            // text, since text-less cells take the rich-type branch.
            if (text.Last() == '\n')
            {
                height += lineSize.Height;
            }
            if (!justify)
            {
                if (height <= 11d)
                {
                    return this.DefaultRowHeight4;
                }
                return (height + padding) / factor;
            }
            return (height + padding) / factor;
        }

        /// <summary>
        /// Backed by the isDirty2 field, with no side effects on set.
        /// </summary>
        public bool ShowFormulas
        {
            get
            {
                return this.isDirty2;
            }
            set
            {
                this.isDirty2 = value;
            }
        }

        /// <summary>
        /// Forwards to ChartObjects.SelectedRanges in both directions.
        /// </summary>
        public CalcOperand Selection2
        {
            get
            {
                return this.ChartObjects.SelectedRanges;
            }
            set
            {
                this.ChartObjects.SelectedRanges = value;
            }
        }

        /// <summary>
        /// Created empty on first read; ResetPendingNames below discards it, so the next read
        /// starts a fresh empty set.
        /// </summary>
        public HashSet<string> PendingNameSet
        {
            get
            {
                if (this.hiddenNames == null)
                {
                    this.hiddenNames = new HashSet<string>();
                }
                return this.hiddenNames;
            }
        }

        public void ResetPendingNames()
        {
            this.hiddenNames = null;
        }

        /// <summary>
        /// The parameterless constructor chains to the HitTestArea overload with Cell.
        /// </summary>
        public Worksheet2() : this(HitTestArea.Cell)
        {
        }

        /// <summary>
        /// Field initializers run before either constructor body, so every instance starts with
        /// these values, including zoomLevel -1, baseRowHeight 20 and defaultRowHeight 40.
        /// </summary>
        private bool autoGenerateColumns = true;
        private bool autoGenerateRows = true;
        private bool isEnabled = true;
        private Visibility visibility = Visibility.Visible;
        public NumberFormatCache Workbook2 = new NumberFormatCache();
        public DateParser formulaParser = new DateParser();
        public Dictionary<string, int> NameIndexes = new Dictionary<string, int>();
        internal List<string> nameList = new List<string>();
        private int zoomLevel = -1;
        private Dictionary<string, object> properties = new Dictionary<string, object>();
        public Dictionary<string, byte[]> ImageData = new Dictionary<string, byte[]>();
        public List<DataTable2> DataTables = new List<DataTable2>();
        public List<LinkInfo> Links = new List<LinkInfo>();
        private double baseRowHeight = 20d;
        private double defaultRowHeight = 40d;

        /// <summary>
        /// Stores the argument in the book field and does nothing else.
        /// </summary>
        public Worksheet2(HitTestArea area)
        {
            this.book = area;
        }

        /// <summary>
        /// Shrinks a range to its first and last visible columns and rows, with exclusive ends.
        /// Example: columns 2 to 5 (EndColumn 6) with columns 2 and 5 hidden give start 3, previous
        /// visible from 5 is 4, end 5, column count 2.
        /// </summary>
        public CellRange5 ToVisibleRange(CellRange5 range)
        {
            int startColumn = this.Columns.GetNextVisibleRow(range.StartColumn);
            int endColumn = this.Columns.GetPrevVisibleRow(range.EndColumn - 1) + 1;
            int startRow = this.Rows.GetNextVisibleRow(range.StartRow);
            int endRow = this.Rows.GetPrevVisibleRow(range.EndRow - 1) + 1;
            return new CellRange5(startRow, startColumn, endRow - startRow, endColumn - startColumn);
        }

        /// <summary>
        /// The target is first shrunk to its visible cells. Each edge is then shifted by the
        /// visible offset between that target edge and the matching source edge, so the result
        /// keeps the source's visible extent measured from the target.
        /// </summary>
        public CellRange5 ToVisibleRange(CellRange5 source, CellRange5 target)
        {
            target = this.ToVisibleRange(target);
            int startColumn = target.StartColumn + this.Columns.GetVisibleOffset(target.StartColumn, source.StartColumn);
            int endColumn = target.EndColumn + this.Columns.GetVisibleOffset(target.EndColumn, source.EndColumn);
            int startRow = target.StartRow + this.Rows.GetVisibleOffset(target.StartRow, source.StartRow);
            int endRow = target.EndRow + this.Rows.GetVisibleOffset(target.EndRow, source.EndRow);
            return new CellRange5(startRow, startColumn, endRow - startRow, endColumn - startColumn);
        }

        /// <summary>
        /// Cuts the text at its first NUL character; "abc\0def" gives "abc", and text without NUL
        /// is returned unchanged.
        /// </summary>
        private string TrimAtNull(string text)
        {
            int index = text.IndexOf('\0');
            if (index >= 0)
            {
                return text.Substring(0, index);
            }
            return text;
        }

        /// <summary>
        /// Throws ArgumentException with the localized invalid-name message when IsValidSheetName
        /// rejects the name.
        /// </summary>
        private void ValidateSheetName(string name)
        {
            if (!IsValidSheetName(name))
            {
                throw new ArgumentException(LocalizedMessages.ExceptionInvalidSheetName);
            }
        }

        /// <summary>
        /// A valid name is non-empty, at most 31 characters, free of * / : ? [ \ ], and neither
        /// starts nor ends with an apostrophe. For East Asian cultures the full-width forms are
        /// checked as well.
        /// </summary>
        private bool IsValidSheetName(string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 31)
            {
                return false;
            }
            FormatContext culture = this.Book.Culture;
            bool checkFullWidth = culture.IsEastAsian;
            for (int i = 0; i < name.Length; i++)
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
            {
                return false;
            }
            if (checkFullWidth && !IsValidSheetNameForLocale(name, culture.LanguageCode))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rejects the full-width forms of the forbidden characters and a full-width apostrophe at
        /// either end. Only for ja_JP, it also rejects the full-width yen sign anywhere and a right
        /// single quotation mark at either end.
        /// </summary>
        private static bool IsValidSheetNameForLocale(string name, FormatContext.LanguageCodeId language)
        {
            for (int i = 0; i < name.Length; i++)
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
                        if (language == FormatContext.LanguageCodeId.ja_JP)
                        {
                            return false;
                        }
                        break;
                }
            }
            if (name.StartsWith("＇", StringComparison.Ordinal) || name.EndsWith("＇", StringComparison.Ordinal))
            {
                return false;
            }
            if (language == FormatContext.LanguageCodeId.ja_JP)
            {
                if (name.StartsWith("’", StringComparison.Ordinal) || name.EndsWith("’", StringComparison.Ordinal))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sorts a block in place. Unless force is set, a range filtered inside a table throws. If
        /// CanGroupRange reports true, a warning is logged and nothing changes. Columns orientation
        /// reorders rows (start = row); any other orientation reorders columns.
        /// </summary>
        public void ApplyValidation(int row, int column, int rowCount, int columnCount, SortOrientation orientation, bool caseSensitive, SortState[] sortStates, bool force)
        {
            CellRange5 range = new CellRange5(row, column, rowCount, columnCount);
            if (!force && this.IsFilteredInTable(range))
            {
                throw new InvalidOperationException(CellOperationResources.InvalidSortReferenceMessage);
            }
            if (this.CanGroupRange(range, orientation))
            {
                logger.LogWarning(WorkbookMessages.InvalidSortReference);
                return;
            }
            if (!ValidateInsert(ref row, ref column, ref rowCount, ref columnCount, orientation, ref sortStates, force))
            {
                return;
            }
            IList<int> skipped = BuildShiftedIndices(row, column, rowCount, columnCount, orientation);
            int start, count;
            if (orientation == SortOrientation.Columns)
            {
                start = row;
                count = rowCount;
            }
            else
            {
                start = column;
                count = columnCount;
            }
            // ComputeOrder gets the skipped indices so hidden, outlined and merged-tail lines are
            // handled apart from the sorted ones.
            int[] order = new RangeSorter(sortStates.ToArray(), this, orientation, caseSensitive, row, column, rowCount, columnCount) { Culture = this.Book.Culture }.ComputeOrder(start, count, skipped);
            int[] positions = new int[count];
            // Inverts the order into a position map. Example: start 10 and order [12, 10, 11] give
            // positions[2] = 0, positions[0] = 1 and positions[1] = 2.
            for (int i = 0; i < count; i++)
            {
                positions[order[i] - start] = i;
            }
            // Every cell store is reordered with the same position map, so values, styles, types
            // and related data stay aligned.
            this.ChartObjects.FillRange(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.BoolCells.Reorder(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.Charts.FillRange(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.Styles.FillSelection(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.RowOptions.Reorder(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.ColumnOptions.Reorder(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.CellTypes.Reorder(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.RowStyles.Reorder(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            this.CellStyles.Reorder(row, column, rowCount, columnCount, orientation == SortOrientation.Columns, positions);
            // Formulas are detached and re-registered for the block so dependencies follow the
            // moved cells; conditional rules over the block are then reapplied.
            this.Formulas.Detach();
            this.Formulas.Register(new CellRange5(row, column, rowCount, columnCount));
            this.PivotTables.ApplyRuleRange(row, column, rowCount, columnCount);
        }

        /// <summary>
        /// With Columns orientation every sort key must be one row high; otherwise every key must
        /// be one column wide. Merged areas must pass ValidateMergedAreas and grouped ranges must
        /// pass CanShiftArea. Every failure throws, so the method only ever returns true.
        /// </summary>
        private bool ValidateInsert(ref int row, ref int column, ref int rowCount, ref int columnCount, SortOrientation orientation, ref SortState[] sortStates, bool force)
        {
            if (orientation == SortOrientation.Columns)
            {
                if (sortStates.Any(state => state.Range.RowCount > 1))
                {
                    throw new InvalidOperationException(CellOperationResources.InvalidSortReferenceMessage);
                }
            }
            else if (sortStates.Any(state => state.Range.ColumnCount > 1))
            {
                throw new InvalidOperationException(CellOperationResources.InvalidSortReferenceMessage);
            }
            CellRange5 range = new CellRange5(row, column, rowCount, columnCount);
            if (!ValidateMergedAreas(orientation, range))
            {
                throw new NotSupportedException(LocalizedMessages.ExceptionNotSupportedSortMerge);
            }
            if (!CanShiftArea(range, orientation))
            {
                throw new InvalidOperationException(LocalizedMessages.ExceptionNotSupportedSortMerge);
            }
            return true;
        }

        /// <summary>
        /// With no groups the block may move. Each grouped range touching the block must lie wholly
        /// inside it and must be at most one row high for Columns orientation, or at most one
        /// column wide otherwise.
        /// </summary>
        private bool CanShiftArea(CellRange5 range, SortOrientation orientation)
        {
            IDictionary<int, List<CellRange5>> groups = this.ChartObjects.RangeGroups;
            if (groups == null || groups.Count == 0)
            {
                return true;
            }
            foreach (List<CellRange5> group in groups.Values)
            {
                if (group != null)
                {
                    foreach (CellRange5 item in group)
                    {
                        if (item.Intersects(range))
                        {
                            if (!range.ContainsRange(item))
                            {
                                return false;
                            }
                            if (orientation == SortOrientation.Columns)
                            {
                                if (item.RowCount <= 1)
                                {
                                    continue;
                                }
                                return false;
                            }
                            if (item.ColumnCount > 1)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Passes when there are no custom formats or SplitRange yields no pieces. Otherwise every
        /// piece must match the first piece's size, and their combined extent must equal the block
        /// exactly. Example: a 4×2 block covered by two stacked 2×2 pieces passes, while a 2×2 plus
        /// a 1×2 piece fails.
        /// </summary>
        private bool ValidateMergedAreas(SortOrientation orientation, CellRange5 range)
        {
            if (!this.HasCustomFormats)
            {
                return true;
            }
            IEnumerable<CellRange5> merged = this.SplitRange(range);
            if (!merged.Any())
            {
                return true;
            }
            CellRange5 union = CellRange5.Empty;
            CellRange5 first = CellRange5.Empty;
            bool isFirst = true;
            foreach (CellRange5 item in merged)
            {
                if (isFirst)
                {
                    isFirst = false;
                    first = item;
                    union = item;
                }
                else
                {
                    if (item.RowCount != first.RowCount || item.ColumnCount != first.ColumnCount)
                    {
                        return false;
                    }
                    union.ExpandTo(item);
                }
            }
            return union.Equals(range);
        }

        /// <summary>
        /// Collects indices to hold out of the sort. For Columns orientation these are hidden rows
        /// and every row after the first in each SplitRange piece. Otherwise they are hidden
        /// columns, columns with an outline level above 0 and every column after the first in each
        /// piece. Example: a piece at row 5 spanning 3 rows adds 6 and 7. Indices may repeat.
        /// </summary>
        private IList<int> BuildShiftedIndices(int row, int column, int rowCount, int columnCount, SortOrientation orientation)
        {
            IList<int> indices = new List<int>();
            int offset, index;
            bool? hidden;
            if (orientation == SortOrientation.Columns)
            {
                for (offset = 0; offset < rowCount; offset++)
                {
                    index = offset + row;
                    hidden = this.Rows.GetHiddenState(index, 1);
                    if (hidden.GetValueOrDefault())
                    {
                        indices.Add(row + offset);
                    }
                }
                foreach (CellRange5 merged in this.SplitRange(new CellRange5(row, column, rowCount, columnCount)))
                {
                    for (int i = 1; i < merged.RowCount; i++)
                    {
                        indices.Add(merged.Row + i);
                    }
                }
            }
            else
            {
                for (int i = 0; i < columnCount; i++)
                {
                    int current = column + i;
                    hidden = this.Columns.GetHiddenState(current, 1);
                    if (hidden.GetValueOrDefault())
                    {
                        indices.Add(current);
                    }
                    else if (this.Columns.GetOutlineLevelIndex(i + column) > 0)
                    {
                        indices.Add(current);
                    }
                }
                foreach (CellRange5 merged in this.SplitRange(new CellRange5(row, column, rowCount, columnCount)))
                {
                    for (int i = 1; i < merged.ColumnCount; i++)
                    {
                        indices.Add(merged.Column + i);
                    }
                }
            }
            return indices;
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so later stores are queried only while earlier ones report
        /// the span free. PreviousSheet is then checked recursively, and the chain passes only if
        /// every sheet agrees. CanClearCell below follows the same pattern with the span checks.
        /// </summary>
        public bool CanEditCell(int row, int count)
        {
            bool result = this.ChartObjects.IsColumnFree(row, count) && this.Charts.IsCellEmpty(row, count) && this.Tables.IsColumnFree(row, count) && this.Conditions.IsColumnFree(row, count);
            if (result && this.PreviousSheet != null)
            {
                return this.PreviousSheet.CanEditCell(row, count);
            }
            return result;
        }

        public bool CanClearCell(int row, int count)
        {
            bool result = this.ChartObjects.IsColumnSpanFree(row, count) && this.Tables.IsColumnSpanFree(row, count) && this.Conditions.IsColumnSpanFree(row, count);
            if (result && this.PreviousSheet != null)
            {
                return this.PreviousSheet.CanClearCell(row, count);
            }
            return result;
        }

        /// <summary>
        /// Same pattern as CanEditCell for columns, but the chain follows NextSheet; CanDeleteCell
        /// below does the same with span checks.
        /// </summary>
        public bool CanMoveCell(int column, int count)
        {
            bool result = this.ChartObjects.IsRowFree(column, count) && this.Charts.IsRangeEmpty(column, count) && this.Tables.IsRowFree(column, count) && this.Conditions.IsRowFree(column, count);
            if (result && this.NextSheet != null)
            {
                return this.NextSheet.CanMoveCell(column, count);
            }
            return result;
        }

        public bool CanDeleteCell(int column, int count)
        {
            bool result = this.ChartObjects.IsRowSpanFree(column, count) && this.Tables.IsRowSpanFree(column, count) && this.Conditions.IsRowSpanFree(column, count);
            if (result && this.NextSheet != null)
            {
                return this.NextSheet.CanDeleteCell(column, count);
            }
            return result;
        }

        /// <summary>
        /// All four owners must accept the insert or delete of the area; unlike the checks above,
        /// no linked sheet is consulted.
        /// </summary>
        public bool CanWriteRange(CellRange5 range, bool shiftDown)
        {
            return this.ChartObjects.CanInsertOrDeleteArea(range, shiftDown) && this.Tables.CanInsertOrDeleteArea(range, shiftDown) && this.Conditions.CanInsertOrDeleteArea(range, shiftDown) && this.Hyperlinks.CanInsertCells(range, shiftDown);
        }

        public bool CanClearRange(CellRange5 range, bool shiftUp)
        {
            return this.ChartObjects.CanInsertOrDeleteCells(range, shiftUp) && this.Tables.CanInsertOrDeleteCells(range, shiftUp) && this.Conditions.CanInsertOrDeleteCells(range, shiftUp) && this.Hyperlinks.CanDeleteCells(range, shiftUp);
        }

        /// <summary>
        /// Shifts the sheet's state at row by count rows. Unless force is set, CanEditCell must
        /// pass for this sheet and its PreviousSheet chain, or InvalidOperationException is thrown.
        /// Rule ranges touching the first table edge at row are captured before the stores shift
        /// and added back afterwards.
        /// </summary>
        public void HideRows(int row, int count, bool force = false)
        {
            if (!force && !CanEditCell(row, count))
            {
                throw new InvalidOperationException(LocalizedMessages.PrimaryText);
            }
            List<Tuple<ConditionalFormat2, CellRange5>> formatUpdates = null;
            List<Tuple<DataValidationRule, CellRange5>> validationUpdates = null;
            if (this.pivotTables != null)
            {
                foreach (TableDefinition table in this.Tables.Tables)
                {
                    CellRange5 tableRange = table.Range;
                    // Only a table whose first or last row equals row is considered.
                    if (row == tableRange.StartRow || row == tableRange.EndRow)
                    {
                        bool atStart = row == tableRange.StartRow;
                        if (this.conditionalFormats != null)
                        {
                            foreach (ConditionalFormat2 format in this.PivotTables.Rules)
                            {
                                foreach (CellRange5 formatRange in format.RangeSet.GetRanges())
                                {
                                    // At the table's end row, any rule range ending on that row
                                    // inside the table's columns qualifies. At the start row, the
                                    // range must also start on the table's first row. The captured
                                    // range is clipped to the table and moved to cover the count
                                    // new rows.
                                    if (!atStart || formatRange.StartRow == tableRange.StartRow)
                                    {
                                        if (formatRange.EndRow == tableRange.EndRow && formatRange.StartColumn >= tableRange.StartColumn && formatRange.EndColumn <= tableRange.EndColumn)
                                        {
                                            CellRange5 added = formatRange;
                                            added.Intersect(tableRange);
                                            added.RowCount = count;
                                            added.Row = row;
                                            if (formatUpdates == null)
                                            {
                                                formatUpdates = new List<Tuple<ConditionalFormat2, CellRange5>>();
                                            }
                                            formatUpdates.Add(new Tuple<ConditionalFormat2, CellRange5>(format, added));
                                            // break keeps one captured range per conditional
                                            // format.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // With no validation collection there is nothing more to capture, so the
                        // table loop ends here.
                        if (this.dataValidations == null)
                        {
                            break;
                        }
                        foreach (DataValidationRule rule in this.DataValidations.Rules)
                        {
                            foreach (CellRange5 ruleRange in rule.Ranges.ToGrid().GetRanges())
                            {
                                if (!atStart || ruleRange.StartRow == tableRange.StartRow)
                                {
                                    if (ruleRange.EndRow == tableRange.EndRow && ruleRange.StartColumn >= tableRange.StartColumn && ruleRange.EndColumn <= tableRange.EndColumn)
                                    {
                                        CellRange5 added = ruleRange;
                                        added.Intersect(tableRange);
                                        added.RowCount = count;
                                        added.Row = row;
                                        if (validationUpdates == null)
                                        {
                                            validationUpdates = new List<Tuple<DataValidationRule, CellRange5>>();
                                        }
                                        validationUpdates.Add(new Tuple<DataValidationRule, CellRange5>(rule, added));
                                        // break keeps one captured range per validation rule.
                                        break;
                                    }
                                }
                            }
                        }
                        // Only the first table touching row is handled.
                        break;
                    }
                }
            }
            // Every store is shifted with the same row and count so cell data, styles, rules,
            // names, tables and outlines stay aligned.
            this.ChartObjects.InsertRows(row, count);
            this.PageSetup.InsertRows(row, count);
            this.BoolCells.InsertRows(row, count);
            this.Charts.ShiftRows(row, count);
            this.Styles.RemoveCell(row, count);
            this.RowOptions.InsertRows(row, count);
            this.ColumnOptions.InsertRows(row, count);
            this.CellTypes.InsertRows(row, count);
            this.CellStyles.InsertRows(row, count);
            this.CellIndexes.InsertRows(row, count);
            this.Alignments.InsertRows(row, count);
            this.Comments4.ExtendRight(row, count);
            this.RowStyles.InsertRows(row, count);
            this.CellTexts.InsertRows(row, count);
            this.DataValidations.OffsetRows(row, count);
            this.PivotTables.MoveRuleUp(row, count);
            this.Rows.InsertRows(row, count);
            this.Hyperlinks.ShiftRange(row, count);
            this.Tables.InsertRows(row, count);
            this.Names.OffsetRows(row, count);
            this.CellComments.InsertRows(row, count);
            this.Sparklines.InsertRows(row, count);
            this.Filters.InsertRows(row, count);
            this.Conditions.InsertRows(row, count);
            this.PrintSetup.SetPrintTitleRow(row, count);
            this.Outline.ApplyRowOffset(row, count);
            this.Book.Styles.InsertRows(row, count, this);
            // Drawings are shifted too; if their range becomes empty the holder is dropped.
            if (drawings != null)
            {
                drawings.InsertRows(row, count);
                if (drawings.Range.IsEmpty)
                {
                    drawings = null;
                }
            }
            // Pane freeze values at or after row move down by count. FreezeOffset.X is capped at
            // 1048575, so 1048570 plus 10 gives 1048575.
            foreach (ViewOptions view in Columns2.Items)
            {
                if (view.Pane != null)
                {
                    if (row < view.Pane.FrozenColumns)
                    {
                        view.Pane.FrozenColumns += count;
                    }
                    if (row < view.Pane.FreezeOffset.X)
                    {
                        view.Pane.FreezeOffset = new IntPoint() { X = Math.Min(view.Pane.FreezeOffset.X + count, 1048575), Y = view.Pane.FreezeOffset.Y };
                    }
                }
            }
            // Captured ranges are added only now, after the stores have shifted, so the new span
            // at row is not itself moved by the updates above.
            if (formatUpdates != null)
            {
                foreach (Tuple<ConditionalFormat2, CellRange5> update in formatUpdates)
                {
                    CalcOperand ranges = update.Item1.RangeSet;
                    ranges.Add(update.Item2);
                    update.Item1.RangeList = CellRangeList.FromGrid(ranges);
                }
            }
            if (validationUpdates != null)
            {
                foreach (Tuple<DataValidationRule, CellRange5> update in validationUpdates)
                {
                    CalcOperand ranges = update.Item1.Ranges.ToGrid();
                    ranges.Add(update.Item2);
                    update.Item1.Ranges = CellRangeList.FromGrid(ranges);
                }
            }
            // The same rows, with the same force flag, are applied to the PreviousSheet chain,
            // which CanEditCell already checked.
            if (this.PreviousSheet != null)
            {
                this.PreviousSheet.HideRows(row, count, force);
            }
            // ClearState on the book runs after this sheet and its chain have all been shifted.
            this.Book.ClearState();
        }
    }
}
