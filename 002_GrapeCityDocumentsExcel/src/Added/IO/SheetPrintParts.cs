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
    internal class apr : ExportPart
    {
        private readonly IList<Annotation> breaks;

        public apr(IList<Annotation> breaks, string name)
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
                if (item.e)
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
    internal class apm : ExportPart
    {
        private readonly PageMargins margins;

        private readonly SheetPageSetup pageSetup;

        public apm(PageMargins margins, SheetPageSetup pageSetup)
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
            if (pageSetup.x)
            {
                writer.WriteBoolProperty("showBorder", true);
            }
            if (pageSetup.w)
            {
                writer.WriteBoolProperty("useMax", true);
            }
            if (!string.IsNullOrEmpty(pageSetup.s))
            {
                writer.WriteStringProperty("pageRange", pageSetup.s);
            }
            if (pageSetup.y != 0)
            {
                writer.WriteIntProperty("qualityFactor", pageSetup.y);
            }
        }
    }

    /// <summary>
    /// A sheet's header and footer in its JSON part: the first-page and odd/even switches, the
    /// scaling and margin alignment (written when they leave their defaults), and the six texts
    /// (odd, even and first page header and footer) that are set, as HeaderFooterReader reads
    /// them back.
    /// </summary>
    internal class apn : ExportPart
    {
        private readonly HeaderFooterOptions options;

        public apn(HeaderFooterOptions options)
            : base("headerFooter")
        {
            this.options = options;
        }

        public override void WriteAttributes(JsonWriterBase writer)
        {
            if (options.nnx)
            {
                writer.WriteStringProperty("differentOddEven", "1");
            }
            if (options.b)
            {
                writer.WriteStringProperty("differentFirst", "1");
            }
            if (!options.c)
            {
                writer.WriteStringProperty("scaleWithDoc", "0");
            }
            if (!options.d)
            {
                writer.WriteStringProperty("alignWithMargins", "0");
            }
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            string[] names = { "oddHeader", "oddFooter", "evenHeader", "evenFooter", "firstHeader", "firstFooter" };
            string[] texts = { options.e, options.f, options.g, options.h, options.i, options.j };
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

    /// <summary>The element names of the sheet part writer (aoq.Worksheet: the part's root element).</summary>
    internal static class aoq
    {
        public const string Worksheet = "worksheet";
    }

    /// <summary>
    /// A sheet's merged ranges in its JSON part (mergeCells): the count and a mergeCell with the
    /// A1 reference of each merged range, as MergeCellsReader reads them back; nothing is written
    /// for a sheet without merged cells.
    /// </summary>
    internal class apc : ExportPart
    {
        private readonly List<CellRange5> ranges;

        public apc(Worksheet2 worksheet, WorkbookExportContext context)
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
    internal class apk : ExportPart
    {
        private readonly SheetPageSetup pageSetup;

        public apk(SheetPageSetup pageSetup)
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
            if (pageSetup.d != defaults.d)
            {
                writer.WriteIntProperty("scale", pageSetup.d);
            }
            if (pageSetup.e != defaults.e)
            {
                writer.WriteIntProperty("firstPageNumber", pageSetup.e);
            }
            if (pageSetup.f != defaults.f)
            {
                writer.WriteIntProperty("fitToWidth", pageSetup.f);
            }
            if (pageSetup.g != defaults.g)
            {
                writer.WriteIntProperty("fitToHeight", pageSetup.g);
            }
            if (pageSetup.h != defaults.h)
            {
                writer.WriteStringProperty("pageOrder", CamelCase(pageSetup.h.ToString()));
            }
            if (pageSetup.i != defaults.i)
            {
                writer.WriteStringProperty("orientation", CamelCase(pageSetup.i.ToString()));
            }
            WriteFlag(writer, "usePrinterDefaults", pageSetup.j, defaults.j);
            WriteFlag(writer, "blackAndWhite", pageSetup.k, defaults.k);
            WriteFlag(writer, "draft", pageSetup.l, defaults.l);
            if (pageSetup.m != defaults.m)
            {
                writer.WriteStringProperty("cellComments", CamelCase(pageSetup.m.ToString()));
            }
            WriteFlag(writer, "useFirstPageNumber", pageSetup.n, defaults.n);
            if (pageSetup.o != defaults.o)
            {
                writer.WriteStringProperty("errors", pageSetup.o == ErrorDisplayMode.NA ? "NA" : CamelCase(pageSetup.o.ToString()));
            }
            if (pageSetup.p != defaults.p)
            {
                writer.WriteIntProperty("horizontalDpi", Dpi(pageSetup.p));
            }
            if (pageSetup.q != defaults.q)
            {
                writer.WriteIntProperty("verticalDpi", Dpi(pageSetup.q));
            }
            if (pageSetup.r != defaults.r)
            {
                writer.WriteIntProperty("copies", pageSetup.r);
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
            writer.WriteDoubleProperty("width", pageSetup.b * 100);
            writer.WriteDoubleProperty("height", pageSetup.c * 100);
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
    internal class aov : ExportPart
    {
        private readonly WorksheetPart part;

        public aov(Worksheet2 worksheet, WorksheetPart part)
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
    internal class aoy : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public aoy(Worksheet2 worksheet)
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
    internal class aou : ExportPart
    {
        private readonly Worksheet2 worksheet;

        public aou(Worksheet2 worksheet)
            : base("sheetPr")
        {
            this.worksheet = worksheet;
        }

        public override void WriteContent(JsonWriterBase writer)
        {
            WorksheetSettings settings = worksheet.Protection;
            writer.WritePropertyName2(XmlNames.ColorPrefix);
            writer.BeginArray();
            ThemeColor2 tab = settings.k;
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
            writer.WriteBoolProperty("summaryBelow", settings.l.d);
            writer.WriteBoolProperty("summaryRight", settings.l.e);
            writer.WriteBoolProperty("applyStyles", settings.l.b);
            writer.WriteBoolProperty("showOutlineSymbols", settings.l.c);
            writer.EndObject();
            writer.BeginObject();
            writer.WriteStringProperty(XmlNames.NodePrefix, "pageSetUpPr");
            writer.WriteBoolProperty("fitToPage", settings.m.b);
            writer.EndObject();
            writer.EndArray();
        }
    }
}
