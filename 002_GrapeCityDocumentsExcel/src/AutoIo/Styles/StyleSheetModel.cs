using System.Collections.Generic;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using Newtonsoft.Json;

namespace GrapeCity.Documents.Excel.AutoIo.Styles
{
    /// <summary>
    /// The style part of a workbook kept as JSON (StyleSchema.a): the tables the style collection
    /// builds (StyleCollection.Build / StyleConverter2.BuildModel) and loads back
    /// (StyleCollection.Load): the named style tags (CellStyles), number formats, texts, the
    /// format, font, fill and border tables, the cell formats (WorkbookRecords, the xlsx
    /// converter's WorkbookRecordsSaved, the style formats WorkSheetRecords), the names of the
    /// styles and their indexes; the extended (cell level) model (Extended), the table styles (ah) and
    /// the extended styles: column and row style models, slicer and timeline styles (@as).
    /// An xlsx style sheet read as JSON also brings its cell formats as the file has them
    /// (CellXfs, CellStyleXfs with their named style's format, FixupCellStyles the built-in
    /// styles), which WorkbookStyleWriter turns into the workbook's differential formats.
    /// A list left null is not written.
    /// </summary>
    internal class StyleSheet
    {
        [JsonProperty("cellStyles")]
        public List<NameModel> CellStyles { get; set; }

        [JsonProperty("numFmts")]
        public List<NumberFormatStyle> NumberFormats { get; set; }

        [JsonProperty("texts")]
        public List<string> Formats { get; set; }

        [JsonProperty("formats")]
        public List<NumberFormat> Borders { get; set; }

        [JsonProperty("fontFamilies")]
        public List<string> Fills { get; set; }

        [JsonProperty("fontStyles")]
        public List<string> Fonts { get; set; }

        [JsonProperty("fontWeights")]
        public List<string> Indices0 { get; set; }

        [JsonProperty("fontSizes")]
        public List<string> Indices1 { get; set; }

        [JsonProperty("themes")]
        public List<RuleEntry> Themes { get; set; }

        [JsonProperty("fonts")]
        public List<FontData> Fonts0 { get; set; }

        [JsonProperty("fills")]
        public List<StyleRecordBase> Protections { get; set; }

        [JsonProperty("borderStyles")]
        public List<BorderStyle> Indices2 { get; set; }

        [JsonProperty("borders")]
        public List<BorderSet> Indices3 { get; set; }

        [JsonProperty("formatIndexes")]
        public List<AlignmentDataModel> Indices4 { get; set; }

        [JsonProperty("cellFormats")]
        public List<CellFormat2> WorkbookRecords { get; set; }

        [JsonProperty("extendedCellFormats")]
        public List<CellFormat2> WorkbookRecordsSaved { get; set; }

        [JsonProperty("styleFormats")]
        public List<CellFormat2> WorkSheetRecords { get; set; }

        [JsonProperty("styleIndexes")]
        public Dictionary<string, int> IdxStyles { get; set; }

        [JsonProperty("styleNames")]
        public List<string> StyleNames { get; set; }

        [JsonProperty("cellXfs")]
        public List<XfRecord> CellXfs { get; set; }

        [JsonProperty("cellStyleXfs")]
        public List<XfRecord> CellStyleXfs { get; set; }

        [JsonProperty("builtInCellStyles")]
        public List<CellStyleRecord> FixupCellStyles { get; set; }

        /// <summary>The extended (cell level) style model.</summary>
        [JsonProperty("extended")]
        public ExtendedStyleSheetModel Extended;

        /// <summary>The table styles (tableStyles).</summary>
        [JsonProperty("tableStyles")]
        public TableStylesPart ah;

        /// <summary>The extended styles: column and row models, slicer and timeline styles.</summary>
        [JsonProperty("extendedStyles")]
        public ExtendedStylesModel ExtendedStyles;

        [JsonIgnore]
        public TableStylesPart TableStyles { get => ah; set => ah = value; }

        /// <summary>The slicer styles (RowStyles) and timeline styles (ColumnStyles).</summary>
        [JsonIgnore]
        public ExtendedStylesModel PivotStyles { get => ExtendedStyles; set => ExtendedStyles = value; }
    }

    /// <summary>
    /// The style model of the xlsx converter (the cell level formats that the base model's cell
    /// formats refer to; StyleConverter2 made with isXlsx).
    /// </summary>
    internal class ExtendedStyleSheetModel : StyleSheet
    {
    }

    /// <summary>
    /// A format index entry of the style model: the standard format index (RangeStartIndex)
    /// or, read from older files, the automatic one (WorkSheetStyleIndex).
    /// </summary>
    internal class AlignmentDataModel
    {
        [JsonProperty("standard")]
        public int? RangeStartIndex { get; set; }

        [JsonProperty("auto")]
        public int? WorkSheetStyleIndex { get; set; }
    }

    /// <summary>
    /// A cell format of an xlsx style sheet (xf): its named style's format (XfId), number format
    /// id, the built-in style it stands for and its format (its number format code and its
    /// differential format, if it carries one).
    /// </summary>
    internal class XfRecord
    {
        [JsonProperty("xfId")]
        public int? XfId { get; set; }

        [JsonProperty("numFmtId")]
        public int? NumFmtId { get; set; }

        [JsonProperty("builtinId")]
        public int? StylesBuiltinId { get; set; }

        [JsonProperty("format")]
        public XfFormat Format { get; set; }
    }

    /// <summary>The format of a cell format record: its number format code and differential format.</summary>
    internal class XfFormat
    {
        [JsonProperty("formatCode")]
        public string FormatCode { get; set; }

        [JsonProperty("dxf")]
        public IWorksheetStyleData DxfStyle { get; set; }
    }

    /// <summary>A named cell style (cellStyle): its name, built-in id and format.</summary>
    internal class CellStyleRecord
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("builtinId")]
        public int? BuiltinId { get; set; }

        [JsonProperty("xf")]
        public XfFormat XfStyle { get; set; }
    }

    /// <summary>
    /// The extended styles of the style model: the column level style model (i) with its tags
    /// (ColumnTags) and texts (ColumnTexts), the slicer styles (SlicerStyles), the row level style
    /// model (m) with its tags (RowTags) and texts (RowTexts), and the timeline styles
    /// (TimelineStyles). An empty list is left null.
    /// </summary>
    internal class ExtendedStylesModel
    {
        [JsonProperty("columnStyles")]
        public ExtendedStyleSheetModel i;

        [JsonProperty("columnTags")]
        public List<NameModel> ColumnTags;

        [JsonProperty("columnTexts")]
        public List<string> ColumnTexts;

        [JsonProperty("slicerStyles")]
        public List<PivotRowStyleEntry> SlicerStyles;

        [JsonProperty("rowStyles")]
        public ExtendedStyleSheetModel m;

        [JsonProperty("rowTags")]
        public List<NameModel> RowTags;

        [JsonProperty("rowTexts")]
        public List<string> RowTexts;

        [JsonProperty("timelineStyles")]
        public List<PivotColumnStyleEntry> TimelineStyles;

        /// <summary>The slicer styles, whose elements go to highlighted table styles.</summary>
        [JsonIgnore]
        public List<PivotRowStyleEntry> RowStyles { get => SlicerStyles; set => SlicerStyles = value; }

        /// <summary>The timeline styles, whose elements go to striped table styles.</summary>
        [JsonIgnore]
        public List<PivotColumnStyleEntry> ColumnStyles { get => TimelineStyles; set => TimelineStyles = value; }
    }

    /// <summary>A slicer style (x14:slicerStyle): its name (c) and elements (d).</summary>
    internal class PivotRowStyleEntry
    {
        [JsonProperty("name")]
        public string c;

        [JsonProperty("elements")]
        public List<PivotRowElementEntry> d;

        [JsonIgnore]
        public string Name { get => c; set => c = value; }

        [JsonIgnore]
        public List<PivotRowElementEntry> Elements { get => d; set => d = value; }
    }

    /// <summary>
    /// An element of a slicer style (x14:slicerStyleElement): the element's tag (Tag), its type
    /// (e) and its differential format (f).
    /// </summary>
    internal class PivotRowElementEntry
    {
        [JsonProperty("tag")]
        public string Tag;

        [JsonProperty("type")]
        public string e;

        [JsonProperty("dxfId")]
        public ElementModel f;

        [JsonIgnore]
        public string Type { get => e; set => e = value; }

        [JsonIgnore]
        public ElementModel DxfId { get => f; set => f = value; }
    }

    /// <summary>A timeline style (x15:timelineStyle): its name (c) and elements (d).</summary>
    internal class PivotColumnStyleEntry
    {
        [JsonProperty("name")]
        public string c;

        [JsonProperty("elements")]
        public List<PivotColumnElementEntry> d;

        [JsonIgnore]
        public string Name { get => c; set => c = value; }

        [JsonIgnore]
        public List<PivotColumnElementEntry> Elements { get => d; set => d = value; }
    }

    /// <summary>
    /// An element of a timeline style (x15:timelineStyleElement): its tag (Tag), type (e) and
    /// differential format (f).
    /// </summary>
    internal class PivotColumnElementEntry
    {
        [JsonProperty("tag")]
        public string Tag;

        [JsonProperty("type")]
        public string e;

        [JsonProperty("dxfId")]
        public ElementModel f;

        [JsonIgnore]
        public string Type { get => e; set => e = value; }

        [JsonIgnore]
        public ElementModel DxfId { get => f; set => f = value; }
    }

    /// <summary>
    /// The table styles of the style model (tableStyles): its tag (Tag), the styles (Styles), the
    /// default pivot style (h) and default table style (i), and the count (Count).
    /// </summary>
    internal class TableStylesPart
    {
        [JsonProperty("tag")]
        public string Tag;

        [JsonProperty("styles")]
        public List<TableStyleEntry> Styles;

        [JsonProperty("defaultPivotStyle")]
        public string h;

        [JsonProperty("defaultTableStyle")]
        public string i;

        [JsonProperty("count")]
        public int Count;

        [JsonIgnore]
        public List<TableStyleEntry> TableStyle { get => Styles; set => Styles = value; }

        [JsonIgnore]
        public string DefaultPivotStyle { get => h; set => h = value; }

        [JsonIgnore]
        public string DefaultTableStyle { get => i; set => i = value; }
    }

    /// <summary>
    /// A table style (tableStyle): its tag (Tag), name (i), elements (Elements) and their count (Count),
    /// whether it serves tables (k, Table) and pivot tables (l, Pivot); both unset mean yes.
    /// </summary>
    internal class TableStyleEntry
    {
        [JsonProperty("tag")]
        public string Tag;

        [JsonProperty("elements")]
        public List<TableStyleElementEntry> Elements;

        [JsonProperty("name")]
        public string i;

        [JsonProperty("count")]
        public int Count;

        [JsonProperty("table")]
        public bool? k;

        [JsonProperty("pivot")]
        public bool? l;

        [JsonIgnore]
        public string Name { get => i; set => i = value; }

        [JsonIgnore]
        public bool? Table { get => k; set => k = value; }

        [JsonIgnore]
        public bool? Pivot { get => l; set => l = value; }

        [JsonIgnore]
        public List<TableStyleElementEntry> TableStyleElement { get => Elements; set => Elements = value; }
    }

    /// <summary>
    /// An element of a table style (tableStyleElement): its tag (Tag), type (f), differential
    /// format (g) and band size (h).
    /// </summary>
    internal class TableStyleElementEntry
    {
        [JsonProperty("tag")]
        public string Tag;

        [JsonProperty("type")]
        public string f;

        [JsonProperty("dxfId")]
        public int? g;

        [JsonProperty("size")]
        public int? h;

        [JsonIgnore]
        public string Type { get => f; set => f = value; }

        [JsonIgnore]
        public int? DxfId { get => g; set => g = value; }

        [JsonIgnore]
        public int? Size { get => h; set => h = value; }
    }
}
