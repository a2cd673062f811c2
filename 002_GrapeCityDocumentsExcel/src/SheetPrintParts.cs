using System;
using System.Collections.Generic;
using System.Globalization;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A sheet's page breaks in its JSON part (rowBreaks or colBreaks, by the name given): the
    /// count, the manual breaks' count and a brk per break (its row or column, the span of the
    /// other axis it covers, whether it is manual or a pivot table's), as PageBreaksReader reads
    /// them back.
    /// </summary>
    internal class PageBreaksPart : ExportPart
    {
        private readonly IList<Annotation> breaks;

        public PageBreaksPart(IList<Annotation> breaks, string name)
            : base(name)
        {
            this.breaks = breaks;
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            int manual = 0;
            foreach (Annotation item in breaks)
            {
                if (item.IsManual)
                {
                    manual++;
                }
            }
            writer.WriteIntProperty("count", breaks.Count);
            writer.WriteIntProperty("manualBreakCount", manual);
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (Annotation item in breaks)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "brk");
                writer.WriteIntProperty("id", item.Index);
                if (item.Min != 0)
                {
                    writer.WriteIntProperty("min", item.Min);
                }
                if (item.Max != 0)
                {
                    writer.WriteIntProperty("max", item.Max);
                }
                if (item.IsManual)
                {
                    writer.WriteStringProperty("man", "1");
                }
                if (item.SetByPivot)
                {
                    writer.WriteStringProperty("pt", "1");
                }
                writer.EndObject();
            }
            writer.EndArray();
        }
    }

    /// <summary>
    /// A sheet's page margins in its JSON part (inches: left, right, top, bottom, header, footer)
    /// with the print settings the JSON form keeps beside them (best fit rows and columns, the
    /// border, the maximum scale, the page range and the quality), as PageMarginsReader reads
    /// them back.
    /// </summary>
    internal class PageMarginsPart : ExportPart
    {
        private readonly PageMargins margins;

        private readonly SheetPageSetup pageSetup;

        public PageMarginsPart(PageMargins margins, SheetPageSetup pageSetup)
            : base("pageMargins")
        {
            this.margins = margins;
            this.pageSetup = pageSetup;
        }

        public override bool IsRequired => margins != null;

        public override void WriteAttributes(JsonWriterBase writer)
        {
            PageMargins value = margins ?? new PageMargins();
            writer.WriteDoubleProperty("left", value.Left);
            writer.WriteDoubleProperty("right", value.Right);
            writer.WriteDoubleProperty("top", value.Top);
            writer.WriteDoubleProperty("bottom", value.Bottom);
            writer.WriteDoubleProperty("header", value.Header);
            writer.WriteDoubleProperty("footer", value.Footer);
            if (pageSetup == null)
            {
                return;
            }
            if (pageSetup.v)
            {
                writer.WriteBoolProperty("bestFitRows", true);
            }
            if (pageSetup.u)
            {
                writer.WriteBoolProperty("bestFitColumns", true);
            }
            if (pageSetup.ShowBorder)
            {
                writer.WriteBoolProperty("showBorder", true);
            }
            if (pageSetup.UseMax)
            {
                writer.WriteBoolProperty("useMax", true);
            }
            if (!string.IsNullOrEmpty(pageSetup.PageRange))
            {
                writer.WriteStringProperty("pageRange", pageSetup.PageRange);
            }
            if (pageSetup.QualityFactor != 0)
            {
                writer.WriteIntProperty("qualityFactor", pageSetup.QualityFactor);
            }
        }
    }

    /// <summary>
    /// A sheet's header and footer in its JSON part: the first-page and odd/even switches, the
    /// scaling and margin alignment (written when they leave their defaults), and the six texts
    /// (odd, even and first page header and footer) that are set, as HeaderFooterReader reads
    /// them back.
    /// </summary>
    internal class SheetHeaderFooterPart : ExportPart
    {
        private readonly HeaderFooterOptions options;

        public SheetHeaderFooterPart(HeaderFooterOptions options)
            : base("headerFooter")
        {
            this.options = options;
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            if (options.DifferentOddEven)
            {
                writer.WriteStringProperty("differentOddEven", "1");
            }
            if (options.DifferentFirst)
            {
                writer.WriteStringProperty("differentFirst", "1");
            }
            if (!options.ScaleWithDoc)
            {
                writer.WriteStringProperty("scaleWithDoc", "0");
            }
            if (!options.AlignWithMargins)
            {
                writer.WriteStringProperty("alignWithMargins", "0");
            }
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            string[] names = { "oddHeader", "oddFooter", "evenHeader", "evenFooter", "firstHeader", "firstFooter" };
            string[] texts = { options.OddHeader, options.OddFooter, options.EvenHeader, options.EvenFooter, options.FirstHeader, options.FirstFooter };
            bool any = false;
            for (int index = 0; index < texts.Length; index++)
            {
                if (texts[index] == null)
                {
                    continue;
                }
                if (!any)
                {
                    writer.WritePropertyName2(XmlNames.ColorPrefix);
                    writer.BeginArray();
                    any = true;
                }
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, names[index]);
                writer.WriteStringProperty(XmlNames.ColorPrefix, texts[index]);
                writer.EndObject();
            }
            if (any)
            {
                writer.EndArray();
            }
        }
    }

    /// <summary>The element names of the sheet part writer (SheetPartElementNames.Worksheet: the part's root element).</summary>
    internal static class SheetPartElementNames
    {
        public const string Worksheet = "worksheet";
    }

    /// <summary>
    /// A sheet's merged ranges in its JSON part (mergeCells): the count and a mergeCell with the
    /// A1 reference of each merged range, as MergeCellsReader reads them back; nothing is written
    /// for a sheet without merged cells.
    /// </summary>
    internal class MergeCellsPart : ExportPart
    {
        private readonly List<CellRange5> ranges;

        public MergeCellsPart(Worksheet2 worksheet, WorkbookExportContext context)
            : base("mergeCells", context)
        {
            this.ranges = new List<CellRange5>(worksheet.GetCells(true));
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (ranges.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WriteIntProperty("count", ranges.Count);
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (CellRange5 range in ranges)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "mergeCell");
                writer.WriteStringProperty("ref", range.ToString());
                writer.EndObject();
            }
            writer.EndArray();
        }
    }

    /// <summary>
    /// A sheet's page setup in its JSON part (pageSetup): each setting that differs from a new
    /// page setup's (paper, scale, first page number, fit to pages, page order, orientation, the
    /// printer defaults, black and white, draft, comments, errors, resolutions, copies) and a
    /// user paper's size (customPaperSize, in hundredths as the reader divides them), as
    /// PageSetupReader reads them back.
    /// </summary>
    internal class PageSetupPart : ExportPart
    {
        private readonly SheetPageSetup pageSetup;

        public PageSetupPart(SheetPageSetup pageSetup)
            : base("pageSetup")
        {
            this.pageSetup = pageSetup;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (pageSetup != null)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            SheetPageSetup defaults = new SheetPageSetup();
            if (pageSetup.obq != defaults.obq && pageSetup.obq != PaperSize.User)
            {
                writer.WriteIntProperty("paperSize", (int)pageSetup.obq);
            }
            if (pageSetup.Scale != defaults.Scale)
            {
                writer.WriteIntProperty("scale", pageSetup.Scale);
            }
            if (pageSetup.FirstPageNumber != defaults.FirstPageNumber)
            {
                writer.WriteIntProperty("firstPageNumber", pageSetup.FirstPageNumber);
            }
            if (pageSetup.FitToPagesWide != defaults.FitToPagesWide)
            {
                writer.WriteIntProperty("fitToWidth", pageSetup.FitToPagesWide);
            }
            if (pageSetup.FitToPagesTall != defaults.FitToPagesTall)
            {
                writer.WriteIntProperty("fitToHeight", pageSetup.FitToPagesTall);
            }
            if (pageSetup.PageOrder != defaults.PageOrder)
            {
                writer.WriteStringProperty("pageOrder", CamelCase(pageSetup.PageOrder.ToString()));
            }
            if (pageSetup.Orientation != defaults.Orientation)
            {
                writer.WriteStringProperty("orientation", CamelCase(pageSetup.Orientation.ToString()));
            }
            WriteFlag(writer, "usePrinterDefaults", pageSetup.UsePrinterDefaults, defaults.UsePrinterDefaults);
            WriteFlag(writer, "blackAndWhite", pageSetup.BlackAndWhite, defaults.BlackAndWhite);
            WriteFlag(writer, "draft", pageSetup.Draft, defaults.Draft);
            if (pageSetup.PrintComments != defaults.PrintComments)
            {
                writer.WriteStringProperty("cellComments", CamelCase(pageSetup.PrintComments.ToString()));
            }
            WriteFlag(writer, "useFirstPageNumber", pageSetup.UseFirstPageNumber, defaults.UseFirstPageNumber);
            if (pageSetup.PrintErrors != defaults.PrintErrors)
            {
                writer.WriteStringProperty("errors", pageSetup.PrintErrors == ErrorDisplayMode.NA ? "NA" : CamelCase(pageSetup.PrintErrors.ToString()));
            }
            if (pageSetup.HorizontalDpi != defaults.HorizontalDpi)
            {
                writer.WriteIntProperty("horizontalDpi", Dpi(pageSetup.HorizontalDpi));
            }
            if (pageSetup.VerticalDpi != defaults.VerticalDpi)
            {
                writer.WriteIntProperty("verticalDpi", Dpi(pageSetup.VerticalDpi));
            }
            if (pageSetup.Copies != defaults.Copies)
            {
                writer.WriteIntProperty("copies", pageSetup.Copies);
            }
        }

        public override void WriteElement(JsonWriterBase writer)
        {
            if (pageSetup.obq != PaperSize.User)
            {
                return;
            }
            writer.WritePropertyName2("customPaperSize");
            writer.BeginObject();
            writer.WriteDoubleProperty("width", pageSetup.PaperWidth * 100);
            writer.WriteDoubleProperty("height", pageSetup.PaperHeight * 100);
            writer.EndObject();
        }

        private static void WriteFlag(JsonWriterBase writer, string name, bool value, bool defaultValue)
        {
            if (value != defaultValue)
            {
                writer.WriteStringProperty(name, value ? "1" : "0");
            }
        }

        /// <summary>A resolution's dots per inch (Dpi600 is 600).</summary>
        private static int Dpi(PrintDpi dpi) => int.Parse(dpi.ToString().Substring(3), CultureInfo.InvariantCulture);

        private static string CamelCase(string name) => char.ToLowerInvariant(name[0]) + name.Substring(1);
    }

    /// <summary>
    /// A sheet's dimension in its JSON part: the A1 reference of the range the part writes (from
    /// A1 to the last row and column of the sheet part's layout; A1 for an empty sheet), from
    /// which DimensionReader takes the sheet's row and column counts back.
    /// </summary>
    internal class DimensionPart : ExportPart
    {
        private readonly WorksheetPart part;

        public DimensionPart(Worksheet2 worksheet, WorksheetPart part)
            : base("dimension")
        {
            this.part = part;
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            WorksheetLayout layout = part.BuildLayout();
            int rows = Math.Max(1, layout.RowCount);
            int columns = Math.Max(1, layout.ColumnCount);
            writer.WriteStringProperty("ref", new CellRange5(0, 0, rows, columns).ToString());
        }
    }

    /// <summary>
    /// A sheet's row and column defaults in its JSON part (sheetFormatPr): the default row
    /// height, whether rows keep a custom height, the base column width (when set) and the default column width, and whether
    /// rows are hidden unless shown, as SheetFormatReader reads them back.
    /// </summary>
    internal class SheetFormatPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public SheetFormatPart(Worksheet2 worksheet)
            : base("sheetFormatPr")
        {
            this.worksheet = worksheet;
        }

        public override bool IsRequired => true;

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WriteDoubleProperty("defaultRowHeight", worksheet.Rows.RowHeight);
            if (worksheet.Rows.IsLocked)
            {
                writer.WriteStringProperty("customHeight", "1");
            }
            RowModel columns = worksheet.Columns as RowModel;
            if (columns != null && columns.BaseHeight >= 0)
            {
                writer.WriteDoubleProperty("baseColWidth", columns.BaseHeight);
            }
            writer.WriteDoubleProperty("defaultColWidth", worksheet.Columns.RowHeight);
            if (worksheet.Rows.IsDirty)
            {
                writer.WriteStringProperty("zeroHeight", "1");
            }
        }
    }

    /// <summary>
    /// A sheet's properties in its JSON part (sheetPr): the tab colour (when the sheet has one),
    /// the outline settings (summary rows below, summary columns right, automatic styles, outline
    /// symbols) and whether the sheet prints fitted to pages, as SheetPropertiesReader reads them
    /// back into the sheet's settings.
    /// </summary>
    internal class SheetPropertiesPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public SheetPropertiesPart(Worksheet2 worksheet)
            : base("sheetPr")
        {
            this.worksheet = worksheet;
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            WorksheetSettings settings = worksheet.Protection;
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            ThemeColor2 tab = settings.Sheet;
            if (tab.Kind != 0)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "tabColor");
                if (tab.Kind == ColorKind.RGB)
                {
                    writer.WriteStringProperty("rgb", ThemeColor2.FormatHex(tab.Value));
                }
                else if (tab.Kind == ColorKind.Index)
                {
                    writer.WriteIntProperty("indexed", tab.Value);
                }
                else if (tab.Kind == ColorKind.Theme)
                {
                    writer.WriteIntProperty("theme", tab.Value);
                }
                if (tab.Tint != 0)
                {
                    writer.WriteStringProperty("tint", tab.Tint.ToString(CultureInfo.InvariantCulture));
                }
                writer.EndObject();
            }
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "outlinePr");
            writer.WriteBoolProperty("summaryBelow", settings.View.ShowRowHeaders);
            writer.WriteBoolProperty("summaryRight", settings.View.ShowColumnHeaders);
            writer.WriteBoolProperty("applyStyles", settings.View.ShowFormulas);
            writer.WriteBoolProperty("showOutlineSymbols", settings.View.ShowGridlines);
            writer.EndObject();
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "pageSetUpPr");
            writer.WriteBoolProperty("fitToPage", settings.Calc.Recalculate);
            writer.EndObject();
            writer.EndArray();
        }
    }

    /// <summary>
    /// A sheet's column settings in its JSON part (cols): one col per run of columns that share
    /// their settings and have any (an explicit width, hidden, an outline level, marked to be
    /// fitted, collapsed), with its 1-based min and max and its width (the sheet's default width
    /// when it has none of its own, since ColumnReader hides a column of width 0), as ColumnsReader
    /// reads them back; nothing is written when no column has a setting.
    /// </summary>
    internal class ColumnsPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        private readonly List<KeyValuePair<int, int>> runs = new List<KeyValuePair<int, int>>();

        public ColumnsPart(Worksheet2 worksheet, WorkbookExportContext context)
            : base("cols", context)
        {
            this.worksheet = worksheet;
        }

        public override void Initialize()
        {
            runs.Clear();
            ISheet columns = worksheet.Columns;
            SortedSet<int> borders = new SortedSet<int>();
            foreach (RangeEntry<double> entry in columns.HeightOverrides)
            {
                borders.Add(entry.iuz);
                borders.Add(entry.iva);
            }
            foreach (IndexSpan span in columns.HiddenRanges)
            {
                borders.Add(span.iux);
                borders.Add(span.iuy);
            }
            foreach (RangeEntry<int> entry in columns.at)
            {
                borders.Add(entry.iuz);
                borders.Add(entry.iva);
            }
            foreach (IndexSpan span in columns.WrapRanges)
            {
                borders.Add(span.iux);
                borders.Add(span.iuy);
            }
            foreach (int index in columns.au)
            {
                borders.Add(index);
                borders.Add(index + 1);
            }
            int start = -1;
            foreach (int border in borders)
            {
                if (start >= 0 && border > start && HasSettings(start))
                {
                    runs.Add(new KeyValuePair<int, int>(start, border));
                }
                start = border;
            }
        }

        private bool HasSettings(int column)
        {
            ISheet columns = worksheet.Columns;
            bool noWidth;
            columns.HeightOverrides.GetValue(column, out noWidth);
            bool noLevel;
            int level = columns.at.GetValue(column, out noLevel);
            return !noWidth || columns.HiddenRanges.b(column) || (!noLevel && level > 0) || columns.WrapRanges.b(column) || columns.au.Contains(column);
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (runs.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            ISheet columns = worksheet.Columns;
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (KeyValuePair<int, int> run in runs)
            {
                int column = run.Key;
                bool noWidth;
                double width = columns.HeightOverrides.GetValue(column, out noWidth);
                bool noLevel;
                int level = columns.at.GetValue(column, out noLevel);
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "col");
                writer.WriteIntProperty("min", column + 1);
                writer.WriteIntProperty("max", run.Value);
                writer.WriteDoubleProperty("width", noWidth ? columns.RowHeight : width);
                if (!noWidth)
                {
                    writer.WriteStringProperty("customWidth", "1");
                }
                if (columns.HiddenRanges.b(column))
                {
                    writer.WriteStringProperty("hidden", "1");
                }
                if (columns.WrapRanges.b(column))
                {
                    writer.WriteStringProperty("bestFit", "1");
                }
                if (!noLevel && level > 0)
                {
                    writer.WriteIntProperty("outlineLevel", level);
                }
                if (columns.au.Contains(column))
                {
                    writer.WriteStringProperty("collapsed", "1");
                }
                writer.EndObject();
            }
            writer.EndArray();
        }
    }

    /// <summary>
    /// A sheet's views in its JSON part (sheetViews): a sheetView per view of the sheet with the
    /// flags, mode, top left cell, zooms and workbook view that leave their defaults, its pane
    /// and its selections, each value under the attribute SheetViewReader, PaneReader and
    /// SelectionReader read it from (so a view written here reads back as it was).
    /// </summary>
    internal class SheetViewsPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public SheetViewsPart(Worksheet2 worksheet)
            : base("sheetViews")
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (worksheet.Columns2 != null && worksheet.Columns2.Items.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (ViewOptions view in worksheet.Columns2.Items)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "sheetView");
                Flag(writer, "windowProtection", view.ShowRuler, false);
                Flag(writer, "showFormulas", view.ShowFormulaBar, false);
                Flag(writer, "showGridLines", view.Visible, true);
                Flag(writer, "showRowColHeaders", view.ShowHeaders, true);
                Flag(writer, "showZeros", view.ShowScrollBars, true);
                Flag(writer, "rightToLeft", view.ShowPageBreaks, false);
                Flag(writer, "tabSelected", view.ShowZeroValues, false);
                Flag(writer, "showRuler", view.ShowTabs, true);
                Flag(writer, "showOutlineSymbols", view.ShowOutline, true);
                Flag(writer, "defaultGridColor", view.ShowComments, true);
                Flag(writer, "showWhiteSpace", view.ShowObjects, true);
                if (view.ViewMode != ViewMode.Normal)
                {
                    writer.WriteStringProperty("view", CamelCase(view.ViewMode.ToString()));
                }
                if (view.Margins.X != 0 || view.Margins.Y != 0)
                {
                    writer.WriteStringProperty("topLeftCell", Cell(view.Margins));
                }
                if (view.RowHeight != 64)
                {
                    writer.WriteIntProperty("colorId", view.RowHeight);
                }
                if (view.Zoom != 100)
                {
                    writer.WriteIntProperty("zoomScale", view.Zoom);
                }
                if (!view.UseDefaults)
                {
                    writer.WriteIntProperty("zoomScaleNormal", view.NormalZoom);
                }
                if (view.PageBreakZoom != 60)
                {
                    writer.WriteIntProperty("zoomScaleSheetLayoutView", view.PageBreakZoom);
                }
                if (view.PageLayoutZoom != 100)
                {
                    writer.WriteIntProperty("zoomScalePageLayoutView", view.PageLayoutZoom);
                }
                writer.WriteIntProperty("workbookViewId", view.ZoomScaleLayout);
                WriteChildren(writer, view);
                writer.EndObject();
            }
            writer.EndArray();
        }

        private static void WriteChildren(JsonWriterBase writer, ViewOptions view)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            if (view.Pane != null)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "pane");
                writer.WriteIntProperty("xSplit", view.Pane.FrozenRows);
                writer.WriteIntProperty("ySplit", view.Pane.FrozenColumns);
                writer.WriteStringProperty("topLeftCell", Cell(view.Pane.FreezeOffset));
                writer.WriteStringProperty("activePane", CamelCase(view.Pane.Anchor.ToString()));
                writer.WriteStringProperty("state", CamelCase(view.Pane.State.ToString()));
                writer.EndObject();
            }
            foreach (Selection2 selection in view.Selections)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "selection");
                writer.WriteStringProperty("pane", CamelCase(selection.Anchor.ToString()));
                writer.WriteStringProperty("activeCell", Cell(selection.ActiveCell));
                writer.WriteIntProperty("activeCellId", selection.ActiveIndex);
                List<string> ranges = new List<string>();
                foreach (CellRange5 range in selection.Ranges)
                {
                    ranges.Add(range.ToString());
                }
                writer.WriteStringProperty("sqref", string.Join(" ", ranges));
                writer.EndObject();
            }
            writer.EndArray();
        }

        private static void Flag(JsonWriterBase writer, string name, bool value, bool defaultValue)
        {
            if (value != defaultValue)
            {
                writer.WriteStringProperty(name, value ? "1" : "0");
            }
        }

        /// <summary>The A1 reference of a cell kept as a point of its row (X) and column (Y).</summary>
        private static string Cell(IntPoint cell) => CellReferenceHelper.e(cell.Y) + (cell.X + 1).ToString(CultureInfo.InvariantCulture);

        private static string CamelCase(string name) => char.ToLowerInvariant(name[0]) + name.Substring(1);
    }

    /// <summary>
    /// A sheet's auto filter in its JSON part (autoFilter): its range (with the header row the
    /// reader takes away) and a filterColumn for each column with criteria (values and blanks,
    /// custom conditions, top 10, dynamic, colour or icon), as AutoFilterReader and its column
    /// readers read them back. The sort state is not written here.
    /// </summary>
    internal class AutoFilterPart : ExportPart
    {
        private readonly AutoFilterColumn filter;

        /// <summary>Whether the ref leaves out the filter range's first (header) row; null: as the sheet's filter says (IsDirty: none).</summary>
        private readonly bool? skipHeaderRow;

        public AutoFilterPart(Worksheet2 worksheet, WorkbookExportContext context)
            : base("autoFilter", context)
        {
            this.filter = worksheet.Hyperlinks.AutoFilter;
        }

        /// <summary>
        /// A filter given directly, with no sheet (a pivot field's filter, whose range is the
        /// one-cell placeholder its readers give it): skipHeaderRow says whether the ref leaves
        /// out a header row.
        /// </summary>
        public AutoFilterPart(AutoFilterColumn filter, bool skipHeaderRow)
            : base("autoFilter")
        {
            this.filter = filter;
            this.skipHeaderRow = skipHeaderRow;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (filter != null && !filter.Range.IsEmpty)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            int header = skipHeaderRow.HasValue ? (skipHeaderRow.Value ? 1 : 0) : (filter.IsDirty ? 0 : 1);
            CellRange5 range = new CellRange5(filter.Range.Row + header, filter.Range.Column, filter.Range.RowCount - header, filter.Range.ColumnCount);
            writer.WriteStringProperty("ref", range.ToString());
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            if (filter.Items == null)
            {
                return;
            }
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (FilterColumn column in filter.Items)
            {
                if (column?.Filter == null)
                {
                    continue;
                }
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "filterColumn");
                writer.WriteIntProperty("colId", column.ColumnIndex);
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                WriteCriteria(writer, column.Filter);
                writer.EndArray();
                writer.EndObject();
            }
            writer.EndArray();
        }

        private static void WriteCriteria(JsonWriterBase writer, FilterCriteria criteria)
        {
            writer.BeginObject();
            if (criteria is ValuesFilter values)
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, "filters");
                if (values.IncludeBlanks)
                {
                    writer.WriteStringProperty("blank", "1");
                }
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                foreach (object value in values.Values)
                {
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "filter");
                    writer.WriteStringProperty("val", Convert.ToString(value, CultureInfo.InvariantCulture));
                    writer.EndObject();
                }
                writer.EndArray();
            }
            else if (criteria is CustomFilter custom)
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, "customFilters");
                if (custom.IsAnd)
                {
                    writer.WriteStringProperty("and", "1");
                }
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                foreach (FilterCondition condition in custom.Conditions)
                {
                    writer.BeginObject();
                    writer.WriteStringProperty(XmlNames.NodePrefix, "customFilter");
                    writer.WriteStringProperty("operator", CamelCase(condition.Operator.ToString()));
                    writer.WriteStringProperty("val", condition.Value ?? string.Empty);
                    writer.EndObject();
                }
                writer.EndArray();
            }
            else if (criteria is Top10Filter top)
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, "top10");
                writer.WriteBoolProperty("top", top.IsTop);
                writer.WriteBoolProperty("percent", top.IsPercent);
                writer.WriteDoubleProperty("val", top.Amount);
                writer.WriteDoubleProperty("filterVal", top.Threshold);
            }
            else if (criteria is DynamicFilter dynamic)
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, "dynamicFilter");
                writer.WriteStringProperty("type", CamelCase(dynamic.DynamicType.ToString()));
                if (dynamic.FromValue != null)
                {
                    writer.WriteStringProperty("val", dynamic.FromValue);
                }
                if (dynamic.ToValue != null)
                {
                    writer.WriteStringProperty("maxVal", dynamic.ToValue);
                }
            }
            else if (criteria is ColorFilter color)
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, "colorFilter");
                writer.WriteIntProperty("dxfId", color.FormatIndex);
                writer.WriteBoolProperty("cellColor", color.IsEnabled);
            }
            else if (criteria is IconFilter icon)
            {
                writer.WriteStringProperty(XmlNames.NodePrefix, "iconFilter");
                writer.WriteStringProperty("iconSet", icon.IconSet.ToName());
                writer.WriteIntProperty("iconId", icon.IconIndex);
            }
            writer.EndObject();
        }

        private static string CamelCase(string name) => string.IsNullOrEmpty(name) ? name : char.ToLowerInvariant(name[0]) + name.Substring(1);
    }

    /// <summary>
    /// A sheet's protection in its JSON part (sheetProtection), written when the sheet is
    /// protected or has a password: the password or its hash (algorithm, hash, salt, spin count),
    /// the sheet flag and each action as the file keeps it ("1" where the action is protected,
    /// the inverse of the allowance SheetProtectionReader reads it back into).
    /// </summary>
    internal class SheetProtectionPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public SheetProtectionPart(Worksheet2 worksheet)
            : base("sheetProtection")
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            ProtectionSettings protection = worksheet.RowHeaders;
            if (protection != null && (protection.AllowFormatCells || protection.ProtectWindows))
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            ProtectionSettings protection = worksheet.RowHeaders;
            if (!string.IsNullOrEmpty(protection.PasswordVerifier))
            {
                writer.WriteStringProperty("password", protection.PasswordVerifier);
            }
            if (!string.IsNullOrEmpty(protection.PasswordHash))
            {
                writer.WriteStringProperty("algorithmName", protection.HashAlgorithm);
                writer.WriteStringProperty("hashValue", protection.PasswordHash);
                writer.WriteStringProperty("saltValue", protection.PasswordSalt);
                writer.WriteIntProperty("spinCount", protection.SpinCount);
            }
            writer.WriteStringProperty("sheet", protection.AllowFormatCells ? "1" : "0");
            Protected(writer, "objects", protection.AllowFormatColumns);
            Protected(writer, "scenarios", protection.AllowFormatRows);
            Protected(writer, "formatCells", protection.AllowInsertColumns);
            Protected(writer, "formatColumns", protection.AllowInsertRows);
            Protected(writer, "formatRows", protection.AllowInsertHyperlinks);
            Protected(writer, "insertColumns", protection.AllowDeleteColumns);
            Protected(writer, "insertRows", protection.AllowDeleteRows);
            Protected(writer, "insertHyperlinks", protection.AllowSort);
            Protected(writer, "deleteColumns", protection.AllowFilter);
            Protected(writer, "deleteRows", protection.AllowPivot);
            Protected(writer, "selectLockedCells", protection.AllowEditRanges);
            Protected(writer, "sort", protection.AllowSelectLocked);
            Protected(writer, "autoFilter", protection.AllowSelectUnlocked);
            Protected(writer, "pivotTables", protection.AllowObjects);
            Protected(writer, "selectUnlockedCells", protection.AllowScenarios);
            Protected(writer, "allowResizeRows", protection.ProtectRecalc);
            Protected(writer, "allowResizeColumns", protection.ProtectSheet);
            Protected(writer, "allowDragInsertColumns", protection.AllowAutoFilter);
            Protected(writer, "allowDragInsertRows", protection.AllowPivotTables);
            Protected(writer, "allowOutlineRows", protection.AllowInsertCells);
            Protected(writer, "allowOutlineColumns", protection.ProtectStructure);
        }

        private static void Protected(JsonWriterBase writer, string name, bool allowed)
        {
            writer.WriteStringProperty(name, allowed ? "0" : "1");
        }
    }

    /// <summary>
    /// A sheet's data validations in its JSON part (dataValidations): a dataValidation per rule
    /// with its kind, operator, error style, input mode, flags, titles and messages, its cells
    /// (sqref), its highlight style (lossless) and its formulas as the file keeps them (formulas
    /// without "=", a literal list quoted, dates and times as numbers), as DataValidationsReader
    /// reads them back; nothing is written for a sheet without rules.
    /// </summary>
    internal class DataValidationsPart : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public DataValidationsPart(Worksheet2 worksheet)
            : base("dataValidations")
        {
            this.worksheet = worksheet;
        }

        public override void WriteBody(JsonWriterBase writer)
        {
            if (worksheet.DataValidations?.Rules != null && worksheet.DataValidations.Rules.Count > 0)
            {
                base.WriteBody(writer);
            }
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            writer.WriteIntProperty("count", worksheet.DataValidations.Rules.Count);
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            foreach (DataValidationRule rule in worksheet.DataValidations.Rules)
            {
                writer.BeginObject();
                writer.WriteStringProperty(XmlNames.NodePrefix, "dataValidation");
                if (rule.Type != ValidationType.None)
                {
                    writer.WriteStringProperty("type", CamelCase(rule.Type.ToString()));
                }
                if (rule.Operator != ValidationOperator2.Between)
                {
                    writer.WriteStringProperty("operator", CamelCase(rule.Operator.ToString()));
                }
                if (rule.t != ValidationAlertStyle2.Stop)
                {
                    writer.WriteStringProperty("errorStyle", CamelCase(rule.t.ToString()));
                }
                if (rule.o != IMEModeType.NoControl)
                {
                    writer.WriteStringProperty("imeMode", CamelCase(rule.o.ToString()));
                }
                Flag(writer, "allowBlank", rule.p);
                Flag(writer, "showDropDown", rule.s);
                Flag(writer, "showInputMessage", rule.q);
                Flag(writer, "showErrorMessage", rule.r);
                Text(writer, "errorTitle", rule.u);
                Text(writer, "error", rule.v);
                Text(writer, "promptTitle", rule.w);
                Text(writer, "prompt", rule.x);
                Text(writer, "sqref", rule.Sqref);
                if (rule.HighlightStyle != null)
                {
                    writer.WritePropertyName2("lossless");
                    writer.BeginObject();
                    writer.WriteStringProperty("highlightStyle", HighlightJson(rule.HighlightStyle));
                    writer.EndObject();
                }
                writer.WritePropertyName2(XmlNames.ColorPrefix);
                writer.BeginArray();
                WriteFormula(writer, "formula1", rule, rule.Formula1);
                WriteFormula(writer, "formula2", rule, rule.Formula2);
                writer.EndArray();
                writer.EndObject();
            }
            writer.EndArray();
        }

        private void WriteFormula(JsonWriterBase writer, string name, DataValidationRule rule, ValidationValue formula)
        {
            if (formula == null)
            {
                return;
            }
            string text = formula.GetText(OutputFormat.File, FormatContext.e, worksheet);
            if (formula.IsFormula)
            {
                if (text.StartsWith("=", StringComparison.Ordinal))
                {
                    text = text.Substring(1);
                }
            }
            else if (rule.Type == ValidationType.List)
            {
                text = "\"" + text + "\"";
            }
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, name);
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            writer.WriteString(text);
            writer.EndArray();
            writer.EndObject();
        }

        /// <summary>The highlight style as the JSON text ParseHighlightStyle reads.</summary>
        private static string HighlightJson(HighlightStyle style)
        {
            Newtonsoft.Json.Linq.JObject json = new Newtonsoft.Json.Linq.JObject
            {
                ["position"] = (int)style.Position,
                ["type"] = (int)style.Type,
            };
            if (style.Color != null)
            {
                json["color"] = style.Color;
            }
            if (style.Image != null)
            {
                json["image"] = style.Image;
            }
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static void Flag(JsonWriterBase writer, string name, bool value)
        {
            if (value)
            {
                writer.WriteStringProperty(name, "1");
            }
        }

        private static void Text(JsonWriterBase writer, string name, string value)
        {
            if (value != null)
            {
                writer.WriteStringProperty(name, value);
            }
        }

        private static string CamelCase(string name) => char.ToLowerInvariant(name[0]) + name.Substring(1);
    }
}
