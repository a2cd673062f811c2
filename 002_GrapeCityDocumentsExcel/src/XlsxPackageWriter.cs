using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The xlsx (xlsm, xltx) save of a workbook (Workbook.Save's package writer).
    /// </summary>
    internal static class XlsxPackageWriter
    {
        public static void Save(SpreadsheetDocument document, Stream stream, bool hasMacros, FormatOptions2 settings, SaveFileFormat format)
        {
            WorkbookPackageWriter.SaveXlsx(document, stream, hasMacros, settings, format);
        }
    }

    /// <summary>
    /// A part the xlsx package takes as markup of its own, not from the part's JSON element form
    /// (the drawing, legacy drawing and pivot table parts, whose JSON form names their elements
    /// without the namespaces they stand in).
    /// </summary>
    internal interface IXlsxPart
    {
        void WriteXml(XmlWriter writer);

        /// <summary>Each relationship's id, type, target and target mode (null: internal).</summary>
        IEnumerable<string[]> GetRelationships();
    }

    internal partial class WorkbookPackageWriter
    {
        /// <summary>
        /// Writes the workbook as an xlsx package, composed as <see cref="SaveWorkbook"/> composes
        /// the JSON package: the same parts built in the same order (BuildPartList, with styles
        /// and formulas), each written as its part's XML at its place in the package (see
        /// <see cref="XlsxPackage"/>), its relationships beside it; the workbook part by the
        /// package's workbook writer with the save's settings, the form control, macro and
        /// embedded parts by the package model writer, then the package relationships and the
        /// content types of what was written.
        /// </summary>
        public static void SaveXlsx(SpreadsheetDocument document, Stream output, bool hasMacros, FormatOptions2 settings, SaveFileFormat format)
        {
            SjsSaveOptions options = new SjsSaveOptions { IncludeStyles = true, IncludeFormulas = true };
            RunWithWorkbook(document, delegate(SpreadsheetDocument workbook)
            {
                RunWithFreshValueTable(workbook, delegate
                {
                    List<PartEntry> list = BuildPartList(workbook, options);
                    using (IPackage package = PackageOpener.OpenPackage(output, FileAccessMode.Create, true))
                    {
                        XlsxPackage xlsx = new XlsxPackage(package, workbook);
                        xlsx.WriteParts(list, "");
                        WorkbookWriter.WriteWorkbook(package, workbook, settings ?? new FormatOptions2());
                        StyleSheetWriter.WriteStyleSheet(package, workbook, settings ?? new FormatOptions2());
                        DocumentPropertiesWriter.WriteDocumentProperties(package, workbook);
                        PackageModelWriter.WriteParts(package, workbook, hasMacros);
                        PackageModelWriter.WriteVbaRelationships(package, workbook, hasMacros);
                        xlsx.WritePackageRelationships();
                        xlsx.WriteContentTypes(format, hasMacros);
                    }
                });
            });
        }
    }

    /// <summary>
    /// The parts of a workbook's JSON part tree written into an xlsx package: each part's JSON
    /// element form ("n_" the element, attributes under their names, "c_" the children or text,
    /// "rels" the part's relationships) as XML, in the namespace of its part (prefixed names in
    /// the namespace of their prefix), at the package path its JSON path stands for, and its
    /// relationships in the part's _rels part. Media are written as they are; what only the JSON
    /// package keeps (attachments, data charts) and what other writers of the package write (the
    /// workbook part, the form control properties) are passed over, as are the chart parts, whose
    /// JSON form is the chart model's own and not their markup.
    /// </summary>
    internal sealed class XlsxPackage
    {
        private const string MainNamespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";

        private const string RelationshipsNamespace = "http://schemas.openxmlformats.org/package/2006/relationships";

        private const string DocumentRelationships = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";

        private static readonly Dictionary<string, string> Prefixes = new Dictionary<string, string>
        {
            { "r", DocumentRelationships },
            { "xml", "http://www.w3.org/XML/1998/namespace" },
            { "x", MainNamespace },
            { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
            { "a", "http://schemas.openxmlformats.org/drawingml/2006/main" },
            { "a14", "http://schemas.microsoft.com/office/drawing/2010/main" },
            { "x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main" },
            { "x14ac", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/ac" },
            { "x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main" },
            { "x15ac", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/ac" },
            { "xm", "http://schemas.microsoft.com/office/excel/2006/main" },
            { "xr", "http://schemas.microsoft.com/office/spreadsheetml/2014/revision" },
            { "xcalcf", "http://schemas.microsoft.com/office/spreadsheetml/2018/calcfeatures" },
            { "xda", "http://schemas.microsoft.com/office/spreadsheetml/2017/dynamicarray" },
            { "xfpb", "http://schemas.microsoft.com/office/spreadsheetml/2022/featurepropertybag" },
            { "xlrd", "http://schemas.microsoft.com/office/spreadsheetml/2017/richdata" },
            { "xltc2", "http://schemas.microsoft.com/office/spreadsheetml/2020/threadedcomments2" },
            { "sle15", "http://schemas.microsoft.com/office/drawing/2012/slicer" },
            { "tsle", "http://schemas.microsoft.com/office/drawing/2012/timeslicer" },
            { "vt", "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes" },
            { "cp", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties" },
            { "dc", "http://purl.org/dc/elements/1.1/" },
            { "dcterms", "http://purl.org/dc/terms/" },
            { "dcmitype", "http://purl.org/dc/dcmitype/" },
            { "xsi", "http://www.w3.org/2001/XMLSchema-instance" },
        };

        /// <summary>The content type of a part by its folder or name (the xml and rels parts' own defaults aside).</summary>
        private static readonly KeyValuePair<string, string>[] PartTypes =
        {
            new KeyValuePair<string, string>("xl/worksheets/", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"),
            new KeyValuePair<string, string>("xl/styles.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml"),
            new KeyValuePair<string, string>("xl/sharedStrings.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml"),
            new KeyValuePair<string, string>("xl/theme/", "application/vnd.openxmlformats-officedocument.theme+xml"),
            new KeyValuePair<string, string>("xl/tables/", "application/vnd.openxmlformats-officedocument.spreadsheetml.table+xml"),
            new KeyValuePair<string, string>("xl/pivotTables/", "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotTable+xml"),
            new KeyValuePair<string, string>("xl/pivotCache/pivotCacheDefinition", "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheDefinition+xml"),
            new KeyValuePair<string, string>("xl/pivotCache/pivotCacheRecords", "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheRecords+xml"),
            new KeyValuePair<string, string>("xl/drawings/vmlDrawing", "application/vnd.openxmlformats-officedocument.vmlDrawing"),
            new KeyValuePair<string, string>("xl/drawings/", "application/vnd.openxmlformats-officedocument.drawing+xml"),
            new KeyValuePair<string, string>("xl/charts/colors", "application/vnd.ms-office.chartcolorstyle+xml"),
            new KeyValuePair<string, string>("xl/comments", "application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml"),
            new KeyValuePair<string, string>("xl/threadedComments/", "application/vnd.ms-excel.threadedcomments+xml"),
            new KeyValuePair<string, string>("xl/persons/", "application/vnd.ms-excel.person+xml"),
            new KeyValuePair<string, string>("xl/slicerCaches/", "application/vnd.ms-excel.slicerCache+xml"),
            new KeyValuePair<string, string>("xl/slicers/", "application/vnd.ms-excel.slicer+xml"),
            new KeyValuePair<string, string>("xl/timelineCaches/", "application/vnd.ms-excel.timelineCache+xml"),
            new KeyValuePair<string, string>("xl/timelines/", "application/vnd.ms-excel.timeline+xml"),
            new KeyValuePair<string, string>("xl/externalLinks/", "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml"),
            new KeyValuePair<string, string>("xl/metadata.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheetMetadata+xml"),
            new KeyValuePair<string, string>("xl/richData/rdrichvaluestructure", "application/vnd.ms-excel.rdrichvaluestructure+xml"),
            new KeyValuePair<string, string>("xl/richData/rdrichvalue", "application/vnd.ms-excel.rdrichvalue+xml"),
            new KeyValuePair<string, string>("xl/richData/richValueRel", "application/vnd.ms-excel.richvaluerel+xml"),
            new KeyValuePair<string, string>("xl/richData/rdRichValueWebImage", "application/vnd.ms-excel.rdrichvaluewebimage+xml"),
            new KeyValuePair<string, string>("xl/ctrlProps/", "application/vnd.ms-excel.controlproperties+xml"),
            new KeyValuePair<string, string>("xl/vbaProject.bin", "application/vnd.ms-office.vbaProject"),
            new KeyValuePair<string, string>("docProps/app.xml", "application/vnd.openxmlformats-officedocument.extended-properties+xml"),
            new KeyValuePair<string, string>("docProps/core.xml", "application/vnd.openxmlformats-package.core-properties+xml"),
            new KeyValuePair<string, string>("docProps/custom.xml", "application/vnd.openxmlformats-officedocument.custom-properties+xml"),
        };

        private const string WorkbookPath = "xl/workbook.xml";

        private const string StylesPath = "xl/styles.xml";

        private readonly IPackage package;

        private readonly List<string> written = new List<string>();

        private readonly SpreadsheetDocument document;

        /// <summary>The sheet whose part is being written (its cells' style ids).</summary>
        private Worksheet2 sheet;

        public XlsxPackage(IPackage package, SpreadsheetDocument document)
        {
            this.package = package;
            this.document = document;
        }

        /// <summary>Writes the entries under the JSON path prefix (as WorkbookPackageWriter.WritePackage walks them).</summary>
        public void WriteParts(List<PartEntry> entries, string prefix)
        {
            foreach (PartEntry entry in entries)
            {
                if (entry.Part != null)
                {
                    WritePart(entry.Part, prefix + entry.Name, entry.Extension);
                }
                else if (entry.Entries != null)
                {
                    WriteParts(entry.Entries, prefix + entry.Name + "/");
                }
            }
        }

        private void WritePart(ExportPart part, string name, string extension)
        {
            string path = PathOf(name, extension);
            if (path == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(extension))
            {
                using (Stream stream = this.package.OpenEntry(path).Open())
                {
                    part.WriteTo(stream);
                }
                this.written.Add(path);
                return;
            }
            IXlsxPart markup = part as IXlsxPart;
            List<string[]> relationships = new List<string[]>();
            JObject root = null;
            JArray texts = null;
            if (markup == null)
            {
                string json = JsonOf(part);
                // The style part's JSON is the style model, not markup: it is built for what the
                // sheets' parts take from it, and the style sheet writer writes xl/styles.xml.
                if (string.IsNullOrWhiteSpace(json) || path == StylesPath)
                {
                    return;
                }
                JToken parsed = JToken.Parse(json);
                texts = parsed as JArray;
                root = parsed as JObject ?? new JObject();
                JArray rels = root[XmlNames.RelsSuffix]?[XmlNames.ColorPrefix] as JArray;
                if (rels != null)
                {
                    foreach (JObject item in rels.Children<JObject>())
                    {
                        if (((string)item["Type"] ?? string.Empty).EndsWith("/theme", StringComparison.Ordinal))
                        {
                            continue;
                        }
                        relationships.Add(new[] { (string)item["Id"], (string)item["Type"], (string)item["Target"], (string)item["TargetMode"] });
                    }
                }
            }
            // The workbook part's markup is the package workbook writer's (SaveXlsx); its
            // relationships are the JSON workbook part's, which number its parts as that writer does.
            if (path != WorkbookPath)
            {
                using (Stream stream = this.package.OpenEntry(path).Open())
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                {
                    writer.WriteStartDocument(true);
                    if (markup != null)
                    {
                        markup.WriteXml(writer);
                        relationships.AddRange(markup.GetRelationships());
                    }
                    else if (texts != null)
                    {
                        WriteSharedStrings(writer, texts);
                    }
                    else
                    {
                        // The sheet's place among the sheets ("order") is the JSON part's own:
                        // the package gives it by the workbook's sheet list.
                        JValue order = root["order"] as JValue;
                        this.sheet = order != null && order.Type == JTokenType.Integer ? this.document.Worksheets2[(int)order] : null;
                        root.Remove("order");
                        WriteElement(writer, root, NamespaceOfPart(path));
                    }
                    writer.WriteEndDocument();
                }
                this.written.Add(path);
            }
            if (relationships.Count > 0)
            {
                int slash = path.LastIndexOf('/');
                WriteRelationships(path.Substring(0, slash + 1) + "_rels/" + path.Substring(slash + 1) + ".rels", relationships);
            }
        }

        /// <summary>The part's JSON: its own text for a part written to a stream of its own, else its element.</summary>
        private static string JsonOf(ExportPart part)
        {
            if (part.IsStreamBased)
            {
                return part.ToStringValue();
            }
            using (MemoryStream text = new MemoryStream())
            {
                using (JsonWriterBase writer = new JsonStreamWriter(text))
                {
                    part.Write(writer);
                }
                return new UTF8Encoding(false).GetString(text.ToArray());
            }
        }

        /// <summary>
        /// The package path of a JSON part path ("sheets/sheet1" the worksheet part
        /// xl/worksheets/sheet1.xml, "docProps/docPropsApp" docProps/app.xml, a medium under its
        /// own name ...); null for what the xlsx package takes from elsewhere or not at all.
        /// </summary>
        private static string PathOf(string name, string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return name.StartsWith("media/", StringComparison.Ordinal) ? "xl/" + name : null;
            }
            int slash = name.IndexOf('/');
            string folder = slash < 0 ? string.Empty : name.Substring(0, slash);
            string file = name.Substring(slash + 1);
            switch (folder)
            {
                case "attachments":
                case "dataCharts":
                case "ctrlProps":
                    return null;
                case "charts":
                    return file.StartsWith("colors", StringComparison.Ordinal) ? "xl/charts/" + file + ".xml" : null;
                case "sheets":
                    return "xl/worksheets/" + file + ".xml";
                case "richdata":
                    return "xl/richData/" + file + ".xml";
                // The document properties' JSON form is their model, not markup: the package's
                // document properties writer writes them (SaveXlsx).
                case "docProps":
                    return null;
                case "":
                    switch (file)
                    {
                        case "workbook":
                            return "xl/workbook.xml";
                        // The theme's JSON form has no format scheme (fmtScheme), which a reader of
                        // the part needs; left out, the readers take the default theme.
                        case "theme":
                            return null;
                        case "personList":
                            return "xl/persons/person.xml";
                    }
                    if (file.StartsWith("threadedComment", StringComparison.Ordinal))
                    {
                        return "xl/threadedComments/" + file + ".xml";
                    }
                    return "xl/" + file + ".xml";
                default:
                    return "xl/" + name + ".xml";
            }
        }

        /// <summary>The namespace of a part's names without a prefix.</summary>
        private static string NamespaceOfPart(string path)
        {
            if (path.StartsWith("xl/theme/", StringComparison.Ordinal))
            {
                return Prefixes["a"];
            }
            if (path.StartsWith("xl/threadedComments/", StringComparison.Ordinal) || path.StartsWith("xl/persons/", StringComparison.Ordinal))
            {
                return "http://schemas.microsoft.com/office/spreadsheetml/2018/threadedcomments";
            }
            if (path.StartsWith("xl/slicer", StringComparison.Ordinal))
            {
                return Prefixes["x14"];
            }
            if (path.StartsWith("xl/timeline", StringComparison.Ordinal))
            {
                return Prefixes["x15"];
            }
            if (path.StartsWith("xl/charts/colors", StringComparison.Ordinal))
            {
                return "http://schemas.microsoft.com/office/drawing/2012/chartStyle";
            }
            if (path.StartsWith("xl/richData/", StringComparison.Ordinal))
            {
                return path.Contains("richValueRel") ? "http://schemas.microsoft.com/office/spreadsheetml/2022/richvaluerel"
                    : path.Contains("WebImage") ? "http://schemas.microsoft.com/office/spreadsheetml/2020/richdatawebimage"
                    : Prefixes["xlrd"];
            }
            switch (path)
            {
                case "docProps/app.xml":
                    return "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";
                case "docProps/custom.xml":
                    return "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
                case "docProps/core.xml":
                    return Prefixes["cp"];
            }
            return MainNamespace;
        }

        /// <summary>
        /// An element of the JSON form as XML: its attributes (the plain values; a value that is
        /// an object or a list, namespace declarations and "rels" are the JSON form's own), then
        /// its text or children.
        /// </summary>
        private void WriteElement(XmlWriter writer, JObject element, string defaultNamespace)
        {
            string name = (string)element[XmlNames.NodePrefix];
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            string prefix;
            string local = Split(name, out prefix);
            if (prefix == null)
            {
                writer.WriteStartElement(local, defaultNamespace);
            }
            else
            {
                writer.WriteStartElement(prefix, local, NamespaceOf(prefix));
            }
            // The cells' JSON form is no element form: its rows and counts are not attributes.
            if (local == "sheetData" && prefix == null && defaultNamespace == MainNamespace)
            {
                WriteRows(writer, element);
                writer.WriteEndElement();
                return;
            }
            foreach (JProperty property in element.Properties())
            {
                if (property.Name == XmlNames.NodePrefix || property.Name == XmlNames.ColorPrefix || property.Name == XmlNames.RelsSuffix
                    || property.Name == XmlNames.XmlnsAttribute || property.Name.StartsWith("xmlns:", StringComparison.Ordinal) || !(property.Value is JValue value))
                {
                    continue;
                }
                string attributePrefix;
                string attributeLocal = Split(property.Name, out attributePrefix);
                string text = TextOf(value);
                if (attributePrefix == null)
                {
                    writer.WriteAttributeString(attributeLocal, text);
                }
                else
                {
                    writer.WriteAttributeString(attributePrefix, attributeLocal, NamespaceOf(attributePrefix), text);
                }
            }
            JToken children = element[XmlNames.ColorPrefix];
            if (children is JArray list)
            {
                foreach (JToken child in list)
                {
                    if (child is JObject childElement)
                    {
                        WriteElement(writer, childElement, defaultNamespace);
                    }
                    else if (child is JValue content && content.Value != null)
                    {
                        writer.WriteString(TextOf(content));
                    }
                }
            }
            else if (children is JValue text && text.Value != null)
            {
                writer.WriteString(TextOf(text));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The shared string part, whose JSON form is the list of the texts by their ids: one si
        /// each (a text that is no plain string keeps its place with an empty one).
        /// </summary>
        private static void WriteSharedStrings(XmlWriter writer, JArray texts)
        {
            writer.WriteStartElement("sst", MainNamespace);
            writer.WriteAttributeString("count", texts.Count.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("uniqueCount", texts.Count.ToString(CultureInfo.InvariantCulture));
            foreach (JToken text in texts)
            {
                writer.WriteStartElement("si", MainNamespace);
                writer.WriteStartElement("t", MainNamespace);
                writer.WriteAttributeString("xml", "space", Prefixes["xml"], "preserve");
                writer.WriteString(text.Type == JTokenType.String ? (string)text : string.Empty);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// The sheet's cells, whose JSON form (SheetDataPart) is a map of rows by index, each a map of cells
        /// by column index: a row r with its height (h, the model's points: ht, customHeight), hidden (v), collapsed (f) and
        /// outline level (l); a cell c with its formula (f; r and a an array formula's range), its
        /// value (n a number, v a shared string id, b a logical). The rows' and cells' style
        /// indexes (e) are the JSON style model's: s is the sheet's own style id of the cell (the
        /// workbook's cell formats, as StyleSheetWriter writes cellXfs).
        /// </summary>
        private void WriteRows(XmlWriter writer, JObject sheetData)
        {
            SortedDictionary<int, JObject> rows = new SortedDictionary<int, JObject>();
            foreach (JProperty property in sheetData.Properties())
            {
                int index;
                if (property.Value is JObject row && int.TryParse(property.Name, NumberStyles.None, CultureInfo.InvariantCulture, out index))
                {
                    rows[index] = row;
                }
            }
            foreach (KeyValuePair<int, JObject> row in rows)
            {
                writer.WriteStartElement("row", MainNamespace);
                writer.WriteAttributeString("r", (row.Key + 1).ToString(CultureInfo.InvariantCulture));
                if (row.Value["h"] is JValue height)
                {
                    writer.WriteAttributeString("ht", TextOf(height));
                    writer.WriteAttributeString("customHeight", "1");
                }
                if (row.Value["v"] is JValue hidden && hidden.Type == JTokenType.Boolean && (bool)hidden)
                {
                    writer.WriteAttributeString("hidden", "1");
                }
                if (row.Value["l"] is JValue level)
                {
                    writer.WriteAttributeString("outlineLevel", TextOf(level));
                }
                if (row.Value["f"] is JValue collapsed && collapsed.Type == JTokenType.Boolean && (bool)collapsed)
                {
                    writer.WriteAttributeString("collapsed", "1");
                }
                SortedDictionary<int, JObject> cells = new SortedDictionary<int, JObject>();
                foreach (JProperty property in row.Value.Properties())
                {
                    int column;
                    if (property.Value is JObject cell && int.TryParse(property.Name, NumberStyles.None, CultureInfo.InvariantCulture, out column))
                    {
                        cells[column] = cell;
                    }
                }
                foreach (KeyValuePair<int, JObject> cell in cells)
                {
                    JValue formula = cell.Value["f"] as JValue;
                    JValue number = cell.Value["n"] as JValue;
                    JValue text = cell.Value["v"] as JValue;
                    JValue logical = cell.Value["b"] as JValue;
                    int style = this.sheet == null ? 0 : this.sheet.GetCellStyleIndex(row.Key, cell.Key);
                    if (formula == null && number == null && text == null && logical == null && style <= 0)
                    {
                        continue;
                    }
                    writer.WriteStartElement("c", MainNamespace);
                    writer.WriteAttributeString("r", CellReferenceHelper.e(cell.Key) + (row.Key + 1).ToString(CultureInfo.InvariantCulture));
                    if (style > 0)
                    {
                        writer.WriteAttributeString("s", style.ToString(CultureInfo.InvariantCulture));
                    }
                    if (text != null && text.Type == JTokenType.Integer && number == null)
                    {
                        writer.WriteAttributeString("t", formula == null ? "s" : "str");
                    }
                    else if (logical != null)
                    {
                        writer.WriteAttributeString("t", "b");
                    }
                    if (formula != null)
                    {
                        writer.WriteStartElement("f", MainNamespace);
                        if (cell.Value["a"] is JValue array && array.Type == JTokenType.Boolean && (bool)array)
                        {
                            writer.WriteAttributeString("t", "array");
                            writer.WriteAttributeString("ref", TextOf((JValue)cell.Value["r"]));
                        }
                        writer.WriteString(TextOf(formula).TrimStart('='));
                        writer.WriteEndElement();
                    }
                    if (number != null || logical != null || (text != null && text.Type == JTokenType.Integer && formula == null))
                    {
                        writer.WriteElementString("v", MainNamespace, TextOf(number ?? logical ?? text));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>A value as the markup writes it (true and false as 1 and 0).</summary>
        private static string TextOf(JValue value)
        {
            if (value.Value == null)
            {
                return string.Empty;
            }
            if (value.Type == JTokenType.Boolean)
            {
                return (bool)value.Value ? "1" : "0";
            }
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }

        private static string Split(string name, out string prefix)
        {
            int colon = name.IndexOf(':');
            if (colon <= 0)
            {
                prefix = null;
                return name;
            }
            prefix = name.Substring(0, colon);
            return name.Substring(colon + 1);
        }

        private static string NamespaceOf(string prefix)
        {
            string uri;
            return Prefixes.TryGetValue(prefix, out uri) ? uri : "urn:" + prefix;
        }

        private void WriteRelationships(string path, IEnumerable<string[]> relationships)
        {
            using (Stream stream = this.package.OpenEntry(path).Open())
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartDocument(true);
                writer.WriteStartElement("Relationships", RelationshipsNamespace);
                foreach (string[] relationship in relationships)
                {
                    writer.WriteStartElement("Relationship", RelationshipsNamespace);
                    writer.WriteAttributeString("Id", relationship[0]);
                    writer.WriteAttributeString("Type", relationship[1]);
                    writer.WriteAttributeString("Target", relationship[2]);
                    if (relationship.Length > 3 && relationship[3] != null)
                    {
                        writer.WriteAttributeString("TargetMode", relationship[3]);
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        /// <summary>The package's relationships: the workbook and the document properties written.</summary>
        public void WritePackageRelationships()
        {
            List<string[]> relationships = new List<string[]>
            {
                new[] { "rId1", DocumentRelationships + "/officeDocument", "xl/workbook.xml", null }
            };
            foreach (IPackageEntry entry in this.package.GetEntries())
            {
                this.written.Add(entry.Name.TrimStart('/'));
            }
            if (this.written.Contains("docProps/core.xml"))
            {
                relationships.Add(new[] { "rId" + (relationships.Count + 1), "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties", "docProps/core.xml", null });
            }
            if (this.written.Contains("docProps/app.xml"))
            {
                relationships.Add(new[] { "rId" + (relationships.Count + 1), DocumentRelationships + "/extended-properties", "docProps/app.xml", null });
            }
            if (this.written.Contains("docProps/custom.xml"))
            {
                relationships.Add(new[] { "rId" + (relationships.Count + 1), DocumentRelationships + "/custom-properties", "docProps/custom.xml", null });
            }
            WriteRelationships("_rels/.rels", relationships);
        }

        /// <summary>
        /// [Content_Types].xml of what the package holds: the relationship, xml, vml and picture
        /// extensions as defaults, the workbook by the format, each other part by its place.
        /// </summary>
        public void WriteContentTypes(SaveFileFormat format, bool hasMacros)
        {
            SortedDictionary<string, string> defaults = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "rels", "application/vnd.openxmlformats-package.relationships+xml" },
                { "xml", "application/xml" },
                { "vml", "application/vnd.openxmlformats-officedocument.vmlDrawing" }
            };
            List<KeyValuePair<string, string>> overrides = new List<KeyValuePair<string, string>>();
            string main = hasMacros || format == SaveFileFormat.Xlsm ? "application/vnd.ms-excel.sheet.macroEnabled.main+xml"
                : format == SaveFileFormat.Xltx ? "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml"
                : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml";
            overrides.Add(new KeyValuePair<string, string>("/xl/workbook.xml", main));
            foreach (IPackageEntry entry in this.package.GetEntries())
            {
                string path = entry.Name.TrimStart('/');
                if (path == "[Content_Types].xml" || path == "xl/workbook.xml" || path.EndsWith(".rels", StringComparison.Ordinal))
                {
                    continue;
                }
                string extension = Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
                if (path.StartsWith("xl/media/", StringComparison.Ordinal))
                {
                    if (extension.Length > 0 && !defaults.ContainsKey(extension))
                    {
                        defaults.Add(extension, ImageType(extension));
                    }
                    continue;
                }
                foreach (KeyValuePair<string, string> type in PartTypes)
                {
                    if (path.StartsWith(type.Key, StringComparison.Ordinal))
                    {
                        overrides.Add(new KeyValuePair<string, string>("/" + path, type.Value));
                        break;
                    }
                }
            }
            using (Stream stream = this.package.OpenEntry("[Content_Types].xml").Open())
            using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                const string types = "http://schemas.openxmlformats.org/package/2006/content-types";
                writer.WriteStartDocument(true);
                writer.WriteStartElement("Types", types);
                foreach (KeyValuePair<string, string> item in defaults)
                {
                    writer.WriteStartElement("Default", types);
                    writer.WriteAttributeString("Extension", item.Key);
                    writer.WriteAttributeString("ContentType", item.Value);
                    writer.WriteEndElement();
                }
                foreach (KeyValuePair<string, string> item in overrides)
                {
                    writer.WriteStartElement("Override", types);
                    writer.WriteAttributeString("PartName", item.Key);
                    writer.WriteAttributeString("ContentType", item.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        private static string ImageType(string extension)
        {
            switch (extension)
            {
                case "jpg":
                case "jpeg":
                    return "image/jpeg";
                case "emf":
                    return "image/x-emf";
                case "wmf":
                    return "image/x-wmf";
                case "tif":
                case "tiff":
                    return "image/tiff";
                case "ico":
                    return "image/x-icon";
                case "svg":
                    return "image/svg+xml";
                default:
                    return "image/" + extension;
            }
        }
    }
}
