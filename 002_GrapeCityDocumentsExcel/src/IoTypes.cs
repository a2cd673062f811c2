// An array constant's values are written to the formula text writer under this name.
global using ValueWriter = GrapeCity.Documents.Excel.FormulaWriter;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Where the HTML export puts the style sheet of the cells: in the page's head (Internal), in a
    /// file of its own (External) or on each element (Inline).
    /// </summary>
    public enum CssExportType
    {
        Internal,
        External,
        Inline,
    }

    /// <summary>
    /// Parses a CSV field in place of the built-in detection: it is given the field's text and
    /// position and the value and number format found for it, and may set others on the result
    /// (a null value keeps the one found).
    /// </summary>
    public interface ICsvParser
    {
        void Parse(CsvParseResult result, CsvParseContext context);
    }

    /// <summary>
    /// A mention in a threaded comment: the mentioned person's id (e) and the mention's id (f),
    /// both without their braces, and where it stands in the text: start (g) and length (h).
    /// </summary>
    internal class Mention
    {
        public string e;

        public string f;

        public int g;

        public int h;

        public string PersonId => e;

        public string Id => f;

        public int StartIndex => g;

        public int Length => h;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A file attached to a cell as the sheet JSON keeps it: its content type (f), name (e) and
    /// content as a data URL (d).
    /// </summary>
    internal class AttachmentData2
    {
        public string Type { get; set; }

        public string Name { get; set; }

        public string DataUrl { get; set; }

        public string f
        {
            get => Type;
            set => Type = value;
        }

        public string e
        {
            get => Name;
            set => Name = value;
        }

        public string d
        {
            get => DataUrl;
            set => DataUrl = value;
        }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.TimelineCache
{
    /// <summary>
    /// A timeline cache's period (CT_TimelineCacheTimePeriod): its start and end dates as written,
    /// "yyyy-MM-ddTHH:mm:ss" (c and d in the schema).
    /// </summary>
    internal class TimePeriod2
    {
        public string StartDate { get; set; }

        public string EndDate { get; set; }

        public string c
        {
            get => StartDate;
            set => StartDate = value;
        }

        public string d
        {
            get => EndDate;
            set => EndDate = value;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The next number of each kind of part the sheets of a workbook point at (tables, drawings,
    /// comments ...), shared by all sheets so that every part gets a name of its own: the first
    /// table of the workbook is table1.xml, the next one, on whatever sheet, table2.xml.
    /// </summary>
    internal class RelationshipCounters
    {
        public int pivotTableIndex = 1;

        public int tableIndex = 1;

        public int drawingIndex = 1;

        public int vmlDrawingIndex = 1;

        public int ctrlPropIndex = 1;

        public int slicerIndex = 1;

        public int timelineIndex = 1;

        public int commentsIndex = 1;

        public int threadedCommentIndex = 1;
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// What the package model reader and writer share: a part name as [Content_Types].xml writes
    /// it ("/xl/activeX/activeX1.xml", escaped as a URI) turned into the name of the package entry
    /// ("xl/activeX/activeX1.xml").
    /// </summary>
    internal abstract class PackageHelpers
    {
        public static string a(string partName)
        {
            if (string.IsNullOrEmpty(partName))
            {
                return partName;
            }
            string name = System.Uri.UnescapeDataString(partName);
            return name.StartsWith("/", System.StringComparison.Ordinal) ? name.Substring(1) : name;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A cell value kept as JSON text of its own (sparkline and barcode formulas' results): the
    /// text, which one version of the values gives as GetRawJson and the other as ToJsonString;
    /// each value writes one of them and the other follows it.
    /// </summary>
    internal interface RawJsonBase
    {
        string GetRawJson() => ToJsonString();

        string ToJsonString() => GetRawJson();
    }

    /// <summary>
    /// Opens the resources embedded in the library by name; b is the loader in use.
    /// </summary>
    internal abstract class ResourceLoaderBase
    {
        public static ResourceLoaderBase b;

        /// <summary>
        /// The resource of that name, or null when there is none.
        /// </summary>
        public abstract System.IO.Stream OpenResource(string a);
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A size given either as a number (c, Value) or as a word such as "auto" (d); the number wins
    /// when both are set.
    /// </summary>
    internal class BoxSizeInfo
    {
        public double? c;

        public string d;

        public double? Value
        {
            get => c;
            set => c = value;
        }

        /// <summary>
        /// The size as it is written: the number, else the word, else null.
        /// </summary>
        public static object GetWrittenValue(BoxSizeInfo size)
        {
            if (size == null)
            {
                return null;
            }
            if (size.c.HasValue)
            {
                return size.c.Value;
            }
            return size.d;
        }
    }
}

namespace GrapeCity.Documents.Excel.AutoIo.SlicerCache
{
    /// <summary>
    /// The x15 slicerCacheHideItemsWithNoData extension of a slicer cache: an empty element whose
    /// presence says that items without data are hidden.
    /// </summary>
    internal sealed class HideItemsWithNoDataElement
    {
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A page break of a sheet (CT_Break): the row or column it comes before (obs, id), the
    /// extent it spans on the other axis (b, min; c, max), and whether it was set by hand (d, man)
    /// or by a pivot table (e, pt). a() is a copy.
    /// </summary>
    internal class ObjectSettings
    {
        public int obs;

        public int b;

        public int c;

        public bool d;

        public bool e;

        public int Id
        {
            get => obs;
            set => obs = value;
        }

        public int Min
        {
            get => b;
            set => b = value;
        }

        public int Max
        {
            get => c;
            set => c = value;
        }

        public bool Manual
        {
            get => d;
            set => d = value;
        }

        public ObjectSettings a()
        {
            return (ObjectSettings)MemberwiseClone();
        }
    }
}
