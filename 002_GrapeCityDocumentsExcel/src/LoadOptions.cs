// The other version's name for the load context.
global using DxfXmlWriter = GrapeCity.Documents.Excel.LoadOptions;

using System.Collections.Generic;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Drawing.OOModels;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the readers of a workbook's JSON parts share while one workbook loads: the workbook
    /// and its open options, what the workbook part lists (relationships, pivot caches, external
    /// links, defined names, the person list), what the sheets gather for the steps after them
    /// (per-sheet relationships, format strings, chart colours, attachments, floating objects)
    /// and the pictures made along the way.
    /// </summary>
    internal class LoadOptions
    {
        public LoadOptions(SpreadsheetDocument workbook)
        {
            Workbook = workbook;
            StyleContexts = new StyleConverter(workbook);
        }

        /// <summary>
        /// The sheets' style builders by sheet name (a sheet's is made the first time it is asked
        /// for) over the shared style store the sheet parts' styles go into; the loader lays each
        /// builder's styles on its sheet once every part is read.
        /// </summary>
        public StyleConverter StyleContexts { get; }

        public SpreadsheetDocument Workbook { get; }

        public SpreadsheetDocument Document => Workbook;

        public SjsOpenOptions OpenOptions { get; set; }

        /// <summary>
        /// The open options the readers test (IncludeStyles, IncludeFormulas).
        /// </summary>
        public SjsOpenOptions Settings => OpenOptions;

        public List<PictureModel> Pictures { get; set; } = new List<PictureModel>();

        /// <summary>
        /// The floating objects (pictures, shapes) the sheets read, made after the sheets.
        /// </summary>
        public List<PictureModel> FloatingObjects { get; } = new List<PictureModel>();

        /// <summary>
        /// The workbook part's relationships by id.
        /// </summary>
        public Dictionary<string, Relationship> Relationships { get; } = new Dictionary<string, Relationship>();

        /// <summary>
        /// The relationship to the person list, when the workbook has one.
        /// </summary>
        public Relationship PersonRelationship { get; set; }

        public Relationship PersonList => PersonRelationship;

        /// <summary>
        /// The pivot caches' relationship ids by cache id.
        /// </summary>
        public Dictionary<int, string> PivotCacheIds { get; } = new Dictionary<int, string>();

        /// <summary>
        /// The position each pivot cache is read at, by cache id.
        /// </summary>
        public Dictionary<int, int> PivotCacheIndexMap { get; } = new Dictionary<int, int>();

        public List<string> ExternalLinkIds { get; } = new List<string>();

        /// <summary>
        /// The sheets the workbook part lists, in its order (be in the other version's names).
        /// </summary>
        public List<SheetInfo> Sheets { get; } = new List<SheetInfo>();

        public List<SheetInfo> be => Sheets;

        /// <summary>
        /// The defined names by the index of their sheet (-1 for the workbook).
        /// </summary>
        public Dictionary<int, List<CellFormat5>> DefinedNames { get; } = new Dictionary<int, List<CellFormat5>>();

        public Dictionary<string, FormatOptions> FormatStrings { get; } = new Dictionary<string, FormatOptions>();

        public Dictionary<Worksheet2, RangeMap<string>> MetaStyleMap { get; } = new Dictionary<Worksheet2, RangeMap<string>>();

        /// <summary>
        /// The sheets' cell format texts (each sheet's loader publishes its map here; the loader
        /// applies them once all sheets are read): MetaStyleMap under the sheet loader's name.
        /// </summary>
        public Dictionary<Worksheet2, RangeMap<string>> CellIndexes => MetaStyleMap;

        /// <summary>
        /// The form controls' property parts read before the sheets, by part file name.
        /// </summary>
        public Dictionary<string, Forms.FormControlState> ControlProperties { get; } = new Dictionary<string, Forms.FormControlState>();

        /// <summary>
        /// The chart colour styles by part name.
        /// </summary>
        public Dictionary<string, DataLabelBlock> ChartColors { get; } = new Dictionary<string, DataLabelBlock>();

        public Dictionary<string, byte[]> Attachments { get; } = new Dictionary<string, byte[]>();

        public Dictionary<string, List<AttachmentEntry>> AttachmentGroups { get; } = new Dictionary<string, List<AttachmentEntry>>();

        public Dictionary<string, List<ImageSource2>> ExternalPictureFilesMap { get; } = new Dictionary<string, List<ImageSource2>>();

        /// <summary>The pictures of the drawings by their image part (ExternalPictureFilesMap) under the letter the VML drawing reader uses.</summary>
        public Dictionary<string, List<ImageSource2>> bq => ExternalPictureFilesMap;

        /// <summary>
        /// The date-occurring rules read with a format not yet in the workbook's style table: each
        /// format becomes the rule's style once the whole workbook is read (aoj.ApplyRuleStyles).
        /// </summary>
        public Dictionary<DateOccurringRule, CellFormat4> PendingRuleFormats { get; } = new Dictionary<DateOccurringRule, CellFormat4>();

        public Dictionary<DateOccurringRule, CellFormat4> ca => PendingRuleFormats;

        /// <summary>The workbook being loaded, under the letter the rule readers use.</summary>
        public SpreadsheetDocument bb => Workbook;

        /// <summary>
        /// The built-in names of the workbook's named styles (a style's name to the built-in
        /// style it stands for), when the load gives them; null groups the styles by name alone.
        /// </summary>
        public Dictionary<string, string> BuiltInStyleNames { get; set; }

        public RichValueTable RichValues { get; set; } = new RichValueTable();

        public Dictionary<Worksheet2, List<Relationship>> TableRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<Worksheet2, List<Relationship>> SlicerRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<Worksheet2, List<Relationship>> TimelineRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<Worksheet2, List<Relationship>> DrawingRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<Worksheet2, List<Relationship>> VmlDrawingRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<Worksheet2, List<Relationship>> CommentRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<Worksheet2, List<Relationship>> ThreadedCommentRelationships { get; } = new Dictionary<Worksheet2, List<Relationship>>();

        public Dictionary<GraphicData, Relationship> ChartRelationships { get; } = new Dictionary<GraphicData, Relationship>();

        public Dictionary<GraphicData, Relationship> ChartExRelationships { get; } = new Dictionary<GraphicData, Relationship>();

        public Dictionary<GraphicData, Relationship> DataChartRelationships { get; } = new Dictionary<GraphicData, Relationship>();

        /// <summary>
        /// The differential formats read from the style part, by index, and the maps from the
        /// indexes the sheets use to them.
        /// </summary>
        public List<GrapeCity.Documents.Excel.AutoIo.WorksheetStyles.IWorksheetStyleData> Dxf { get; set; }

        public Dictionary<int, int> DxfStyleMap { get; set; }

        public Dictionary<int, int> XfTranslateToDxf { get; set; }

        public Dictionary<int, int> m_dicIdxDxfId => DxfStyleMap;

        /// <summary>
        /// The differential formats' ids as the sheets name them, mapped to the book's: the style
        /// part's differential formats as WorkbookStyleWriter maps them (XfTranslateToCellStyle),
        /// which the sheets' conditional formats name.
        /// </summary>
        public Dictionary<int, int> DifferentialFormats => XfTranslateToCellStyle;

        /// <summary>
        /// The style maps of the other version: cell format index to style (bf), style index to
        /// the book's (bh), a format's parent style to its indent (bg), and the cell formats that
        /// take the default style (bw).
        /// </summary>
        public Dictionary<int, int> bf = new Dictionary<int, int>();

        public Dictionary<int, int> bg = new Dictionary<int, int>();

        public Dictionary<int, int> bh = new Dictionary<int, int>();

        /// <summary>
        /// The number format ids of the JSON package's style part mapped to the workbook's number
        /// format ids (XfTranslateToDxf, as the style part reader registers each number format;
        /// null until then; a pivot data field whose id is missing keeps no format).
        /// </summary>
        public Dictionary<int, int> bj
        {
            get { return XfTranslateToDxf; }
            set { XfTranslateToDxf = value; }
        }

        /// <summary>
        /// The style part's differential formats by index mapped to the workbook's cell format
        /// indexes (filled as the style part is read).
        /// </summary>
        public Dictionary<int, int> XfTranslateToCellStyle { get; } = new Dictionary<int, int>();

        /// <summary>
        /// The workbook's user-defined cell values by index (a cell's "u" entry points into it),
        /// when the package gives them; null otherwise, and the cells keep their own values.
        /// </summary>
        public SheetContext<object> UserValues;

        /// <summary>
        /// The default style of the package's first sheet (its "defaultStyle"), read before the
        /// sheets; null when the sheet gives none.
        /// </summary>
        public StyleReference DefaultStyle { get; set; }

        public HashSet<int> bw = new HashSet<int>();

        /// <summary>
        /// The attachments the sheet data's cells name (a cell's "d": the id of its attachment),
        /// by the cell each belongs to; the sheet data reader clears it for each sheet.
        /// </summary>
        public List<PendingAttachment> cd = new List<PendingAttachment>();

        public List<PendingAttachment> DocumentParts => cd;

        /// <summary>
        /// The product that wrote the file and its version, as the workbook part's version entry
        /// gives them (Producer, ProducerVersion; null when the version does not parse).
        /// </summary>
        public WorkbookProducer Producer;

        public System.Version ProducerVersion;

        /// <summary>
        /// What the file's producer version says about its content (Features.b: whether it comes from a
        /// current version, SpreadJS 17.0.0 or later, this library 7.1.0 or later, or an unknown
        /// one; the workbook part reader clears it for older files).
        /// </summary>
        public LoadFeatures Features = new LoadFeatures();

        /// <summary>
        /// The workbook's renamed named styles (old name to new name), when it gives any.
        /// </summary>
        public Dictionary<string, string> ci;

        /// <summary>
        /// The workbook part's lists under the workbook part reader's names: bd the relationships
        /// by id, bo the person list's relationship, bl the defined names by sheet, bm the pivot
        /// caches' relationship ids, bt the external links' relationship ids, cj the format
        /// strings by name.
        /// </summary>
        public Dictionary<string, Relationship> bd => Relationships;

        public Relationship bo
        {
            get => PersonRelationship;
            set => PersonRelationship = value;
        }

        public Dictionary<int, List<CellFormat5>> bl => DefinedNames;

        public Dictionary<int, string> bm => PivotCacheIds;

        public List<string> bt => ExternalLinkIds;

        public Dictionary<string, FormatOptions> cj => FormatStrings;

        /// <summary>
        /// The open options, under the other version's names.
        /// </summary>
        public SjsOpenOptions Options => OpenOptions;

        public SjsOpenOptions bs => OpenOptions;

        /// <summary>
        /// The workbook's background picture as the workbook part's "backgroundImage" and
        /// "backgroundImageLayout" options give it; once the sheets are loaded, each sheet gets it
        /// as its background picture.
        /// </summary>
        public BackgroundPicture BackgroundPicture { get; } = new BackgroundPicture();

        /// <summary>
        /// The relationship ids of the sheets' background pictures (a sheet part's picture element,
        /// SheetBackgroundReader), by sheet: the picture part each names becomes the sheet's
        /// background (Worksheet2.LoadFromBytes) once the sheets are read.
        /// </summary>
        public Dictionary<Worksheet2, string> BackgroundPictureIds { get; } = new Dictionary<Worksheet2, string>();
    }

    /// <summary>
    /// A background picture read from a data URI: its bytes, its image type, how it is laid out
    /// and the decoded bitmap (for its pixel size). Data stays null when none was given.
    /// </summary>
    /// <summary>
    /// The version features of a loaded file (LoadOptions.Features): b whether the file comes from a
    /// current version of its producer (true unless the version entry says an older one).
    /// </summary>
    internal class LoadFeatures
    {
        public bool b = true;
    }

    internal class BackgroundPicture
    {
        public System.IO.MemoryStream Data { get; set; }

        public ImageType ImageType { get; set; }

        public ImageLayout Layout { get; set; } = ImageLayout.Stretch;

        public GrapeCity.Documents.Imaging.GcBitmap Image { get; set; }
    }

    /// <summary>
    /// A file attached to a sheet or a cell: its name (c) and bytes (d).
    /// </summary>
    internal class AttachmentEntry
    {
        public AttachmentEntry(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }

        public byte[] Data { get; }

        public string c => Name;

        public byte[] d => Data;
    }
}
