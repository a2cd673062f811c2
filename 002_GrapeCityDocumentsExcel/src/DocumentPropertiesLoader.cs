/*
 * Reads the package's three document-property parts into the book. Values from app.xml and
 * core.xml are written to fixed book properties, and entries in custom.xml become
 * EmbeddedObjectInfo items in CustomDocumentProperties. Each part is optional and is skipped when
 * its entry is absent. The app and core readers share one pattern: a forward XmlReader loop reads
 * the text of known elements, records a built-in property name in BuiltInDocumentProperties, and
 * uses a flag so the node after a consumed element is not skipped. A custom property linked to a
 * defined name takes its value from the cell that name refers to, using the names, worksheets and
 * external books the book holds when this runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// 处理工作簿属性扩展 附加xml文件
    /// </summary>
    /// <remarks>
    /// app.xml 应用程序属性
    /// core.xml 核心属性
    /// custom.xml 自定义文档属性
    /// </remarks>
    internal static class DocumentPropertiesLoader
    {
        /// <summary>
        /// Shared logger for this static class; only XML errors from custom.xml are reported
        /// through it.
        /// </summary>
        private static readonly Microsoft.Extensions.Logging.ILogger Logger = AppLogger.CreateLogger(typeof(DocumentPropertiesLoader));

        /// <summary>
        /// The three parts are independent and are read in the order app, core, custom. A missing
        /// part is skipped and leaves the matching book properties as they were.
        /// </summary>
        internal static void LoadDocumentProperties(IPackage package, SpreadsheetDocument book)
        {
            var app = package.GetEntry("docProps/app.xml");
            if (app != null)
                ReadAppProperties(book, app);

            var core = package.GetEntry("docProps/core.xml");
            if (core != null)
                ReadCoreProperties(book, core);

            var cdp = package.GetEntry("docProps/custom.xml");
            if(cdp != null)
            {
                // Only an XmlException from custom.xml is caught and logged as a warning, and any
                // properties added before the error stay in place. Other exceptions, and any
                // exception from app.xml or core.xml, reach the caller.
                try
                {
                    ReadCustomProperties(book, cdp);
                }
                catch(System.Xml.XmlException xmle)
                {
                    Logger.LogWarning(new EventId(xmle.HResult), xmle, "The xml structure of custom.xml is abnormal.");
                }
            }
        }

        /// <summary>
        /// 读取应用程序 app.xml
        /// </summary>
        private static void ReadAppProperties(SpreadsheetDocument book, IPackageEntry entry)
        {
            // Both the stream and the reader are disposed when reading ends, including when an
            // exception is thrown.
            using (Stream file = entry.Open())
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    // ReadElementContentAsString consumes the whole element and leaves the reader
                    // on the node after its end tag. When that has happened, the next pass must
                    // examine the current node rather than call Read again. Otherwise a sibling
                    // directly after it, such as Pages right after TotalTime, would be skipped.
                    var is_skip_read = false;
                    while (is_skip_read || reader.Read())
                    {
                        // End tags and whitespace carry nothing; clearing the flag makes the next
                        // pass call Read.
                        if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Whitespace)
                        {
                            is_skip_read = false;
                            continue;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            var local_name = reader.LocalName;
                            string bipn = null;
                            // Matching is on the local name only, so any namespace prefix is
                            // accepted. Each case stores the element's text in one book property
                            // and sets bipn to the name recorded in BuiltInDocumentProperties.
                            // That name can differ from the element name; for example, TotalTime
                            // is recorded as TotalEditingTime.
                            switch (local_name)
                            {
                                case "Template":
                                    book.Category = reader.ReadElementContentAsString();
                                    bipn = "Template";
                                    break;
                                case "TotalTime":
                                    int totalTime = 0;
                                    // TryParse uses the current culture. Text that is not an
                                    // Int32, such as "abc" or "3000000000", leaves MajorVersion
                                    // unchanged, but TotalEditingTime is still recorded below. The
                                    // other integer cases behave the same way.
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out totalTime))
                                    {
                                        book.MajorVersion = totalTime;
                                    }
                                    bipn = "TotalEditingTime";
                                    break;
                                case "Pages":
                                    int pages = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out pages))
                                    {
                                        book.MinorVersion = pages;
                                    }
                                    bipn = "Pages";
                                    break;
                                case "Words":
                                    int words = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out words))
                                    {
                                        book.BuildNumber = words;
                                    }
                                    bipn = "Words";
                                    break;
                                case "Characters":
                                    int characters = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out characters))
                                    {
                                        book.LanguageId = characters;
                                    }
                                    bipn = "Characters";
                                    break;
                                case "Application":
                                    book.Keywords = reader.ReadElementContentAsString();
                                    bipn = "NameOfApplication";
                                    break;
                                case "DocSecurity":
                                    int docSecurity = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out docSecurity))
                                    {
                                        book.PageCount = docSecurity;
                                    }
                                    bipn = "Security";
                                    break;
                                case "PresentationFormat":
                                    book.Format = reader.ReadElementContentAsString();
                                    bipn = "PresentationFormat";
                                    break;
                                case "Lines":
                                    int lines = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out lines))
                                    {
                                        book.WordCount = lines;
                                    }
                                    bipn = "Lines";
                                    break;
                                case "Paragraphs":
                                    int pp = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out pp))
                                    {
                                        book.Paragraphs = pp;
                                    }
                                    bipn = "Paragraphs";
                                    break;
                                case "Slides":
                                    int slides = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out slides))
                                    {
                                        book.LineCount = slides;
                                    }
                                    bipn = "Slides";
                                    break;
                                case "Notes":
                                    int notes = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out notes))
                                    {
                                        book.CharCount = notes;
                                    }
                                    bipn = "Notes";
                                    break;
                                case "HiddenSlides":
                                    int hiddenSlides = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out hiddenSlides))
                                    {
                                        book.SlideCount = hiddenSlides;
                                    }
                                    bipn = "HiddenSlides";
                                    break;
                                case "MMClips":
                                    int mmClips = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out mmClips))
                                    {
                                        book.NoteCount = mmClips;
                                    }
                                    bipn = "MMClips";
                                    break;
                                case "ScaleCrop":
                                    bool scaleCrop = false;
                                    // bool.TryParse accepts only "true" or "false", in any case
                                    // and with surrounding spaces. "1" or "0" fail, leaving
                                    // HiddenSlides unchanged while ScaleCrop is still recorded.
                                    if (bool.TryParse(reader.ReadElementContentAsString(), out scaleCrop))
                                    {
                                        book.HiddenSlides = scaleCrop;
                                    }
                                    bipn = "ScaleCrop";
                                    break;
                                case "Manager":
                                    book.Manager = reader.ReadElementContentAsString();
                                    bipn = "Manager";
                                    break;
                                case "Company":
                                    book.Company = reader.ReadElementContentAsString();
                                    bipn = "Company";
                                    break;
                                case "LinksUpToDate":
                                    bool linksUpToDate = false;
                                    if (bool.TryParse(reader.ReadElementContentAsString(), out linksUpToDate))
                                    {
                                        book.LinksUpToDate = linksUpToDate;
                                    }
                                    bipn = "LinksUpToDate";
                                    break;
                                case "CharactersWithSpaces":
                                    int charactersWithSpaces = 0;
                                    if (Int32.TryParse(reader.ReadElementContentAsString(), out charactersWithSpaces))
                                    {
                                        book.Flags = charactersWithSpaces;
                                    }
                                    bipn = "CharactersWithSpaces";
                                    break;
                                case "SharedDoc":
                                    bool sharedDoc = false;
                                    if (bool.TryParse(reader.ReadElementContentAsString(), out sharedDoc))
                                    {
                                        book.IsTemplate = sharedDoc;
                                    }
                                    bipn = "SharedDoc";
                                    break;
                                case "HyperlinkBase":
                                    book.HyperlinkBase = reader.ReadElementContentAsString();
                                    bipn = "HyperlinkBase";
                                    break;
                                case "HyperlinksChanged":
                                    bool hyperlinksChanged = false;
                                    if (bool.TryParse(reader.ReadElementContentAsString(), out hyperlinksChanged))
                                    {
                                        book.HasPictures = hyperlinksChanged;
                                    }
                                    bipn = "HyperlinksChanged";
                                    break;
                                case "AppVersion":
                                    // AppVersion is stored as raw text, with no parsing.
                                    book.ContentStatus = reader.ReadElementContentAsString();
                                    bipn = "ApplicationVersion";
                                    break;
                                // Unmatched elements leave bipn null, so the loop steps into their
                                // children with a normal Read. Known element names nested inside
                                // them are therefore still matched.
                                default:

                                    break;
                            }
                            // A matched element is recorded even when its value failed to parse.
                            // Setting the flag tells the next pass that ReadElementContentAsString
                            // has already advanced the reader.
                            if (!string.IsNullOrEmpty(bipn))
                            {
                                book.BuiltInDocumentProperties.Add(bipn);
                                is_skip_read = true;
                            }
                            else
                            {
                                is_skip_read = false;
                            }
                        }
                        else
                        {
                            // Text, comments and other node kinds are passed over with a normal
                            // Read.
                            is_skip_read = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取核心属性 core.xml
        /// </summary>
        private static void ReadCoreProperties(SpreadsheetDocument book, IPackageEntry entry)
        {
            // Uses the same skip-read loop as ReadAppProperties, matching elements by local name
            // with any namespace prefix.
            using (Stream file = entry.Open())
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    var is_skip_read = false;
                    // Shared by the three date cases; each one overwrites it.
                    string text = null;
                    while (is_skip_read || reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Whitespace)
                        {
                            is_skip_read = false;
                            continue;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            var local_name = reader.LocalName;
                            string bipn = null;
                            switch (local_name)
                            {
                                case "title":
                                    book.Title = reader.ReadElementContentAsString();
                                    bipn = "Title";
                                    break;
                                case "subject":
                                    book.Subject = reader.ReadElementContentAsString();
                                    bipn = "Subject";
                                    break;
                                case "creator":
                                    // The creator element is stored in Location and recorded as
                                    // Author. Each case pairs one element with a book property and
                                    // a recorded name exactly as written here.
                                    book.Location = reader.ReadElementContentAsString();
                                    bipn = "Author";
                                    break;
                                case "keywords":
                                    book.Author = reader.ReadElementContentAsString();
                                    bipn = "Keywords";
                                    break;
                                case "description":
                                    book.Comments = reader.ReadElementContentAsString();
                                    bipn = "Comments";
                                    break;
                                case "lastModifiedBy":
                                    book.LastSavedBy = reader.ReadElementContentAsString();
                                    bipn = "LastSavedBy";
                                    break;
                                case "revision":
                                    book.RevisionText = reader.ReadElementContentAsString();
                                    bipn = "RevisionNumber";
                                    break;
                                case "lastPrinted":
                                    text = reader.ReadElementContentAsString();
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        // DateTime.Parse uses the current culture and throws
                                        // FormatException on unreadable text, which nothing here
                                        // catches. A timestamp ending in Z is already turned into
                                        // local time by Parse. One without a zone is treated as
                                        // UTC by ToLocalTime, so 05:06:07 becomes 13:06:07 on a
                                        // UTC+8 machine. Empty text skips parsing but the name is
                                        // still recorded.
                                        book.CreatedDate = DateTime.Parse(text).ToLocalTime();
                                    }
                                    bipn = "LastPrinted";
                                    break;
                                case "created":
                                    text = reader.ReadElementContentAsString();
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        book.ModifiedDate = DateTime.Parse(text).ToLocalTime();
                                    }
                                    bipn = "CreatedDate";
                                    break;
                                case "modified":
                                    text = reader.ReadElementContentAsString();
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        book.PrintedDate = DateTime.Parse(text).ToLocalTime();
                                    }
                                    bipn = "LastSavedTime";
                                    break;
                                case "category":
                                    book.TemplateName = reader.ReadElementContentAsString();
                                    bipn = "Category";
                                    break;
                                case "contentType":
                                    book.AppName = reader.ReadElementContentAsString();
                                    bipn = "ContentType";
                                    break;
                                case "contentStatus":
                                    book.DocumentStatus = reader.ReadElementContentAsString();
                                    bipn = "ContentStatus";
                                    break;
                                case "language":
                                    book.LanguageName = reader.ReadElementContentAsString();
                                    bipn = "Language";
                                    break;
                                case "version":
                                    book.DocumentVersion = reader.ReadElementContentAsString();
                                    bipn = "DocumentVersion";
                                    break;
                                default:
                                    break;
                            }
                            // As in app.xml, the recorded name comes from bipn. The flag stops the
                            // next Read from skipping the element that follows.
                            if (!string.IsNullOrEmpty(bipn))
                            {
                                book.BuiltInDocumentProperties.Add(bipn);
                                is_skip_read = true;
                            }
                            else
                            {
                                is_skip_read = false;
                            }
                        }
                        else
                        {
                            is_skip_read = false;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// 读取 custom.xml
        /// </summary>
        private static void ReadCustomProperties(SpreadsheetDocument book, IPackageEntry entry)
        { 
            // Unlike the other two readers, this loop always calls Read, because the property
            // element itself is never consumed by ReadElementContentAsString.
            using (Stream file = entry.Open())
            {
                using (XmlReader reader = XmlReader.Create(file))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement || reader.NodeType == XmlNodeType.Whitespace)
                        {
                            continue;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            var local_name = reader.LocalName;

                            // Only property elements are processed; other elements, including the
                            // root, are stepped through.
                            if (local_name == "property")
                            {

                                // A new object is created for each property. name goes to ProgId,
                                // linkTarget to Path and fmtid to Label, and the typed child
                                // element sets Storage and Data.
                                var doc_prop = new EmbeddedObjectInfo();

                                if (reader.MoveToFirstAttribute())
                                {
                                    do
                                    {
                                        if (reader.LocalName == "name")
                                        {
                                            doc_prop.ProgId = reader.ReadContentAsString();
                                        }
                                        else if (reader.LocalName == "linkTarget")
                                        {
                                            // A linkTarget attribute marks the property as linked,
                                            // and its Path is later looked up as a defined name.
                                            doc_prop.Path = reader.ReadContentAsString();
                                            doc_prop.IsLinked = true;
                                        }
                                        else if (reader.LocalName == "fmtid")
                                        {
                                            doc_prop.Label = reader.ReadContentAsString();
                                        }
                                    } while (reader.MoveToNextAttribute());
                                }

                                // Returns from the attribute to the element, so the Read below
                                // moves into the property's children.
                                reader.MoveToElement();
                                // Reads the property's children up to the first end tag. Normally
                                // that is the property's own end tag, reached right after
                                // ReadElementContentAsString consumes the single typed value: a
                                // vt:lpwstr value leaves the reader on the closing property tag,
                                // or on whitespace and then that tag.
                                while (reader.Read())
                                {
                                    if (reader.NodeType == XmlNodeType.Whitespace)
                                    {
                                        continue;
                                    }
                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        // The value element is matched by local name; a type not
                                        // listed here sets neither Storage nor Data.
                                        if (reader.LocalName == "lpwstr")//几个类型
                                        {
                                            doc_prop.Storage = PropertyValueType.String;
                                            doc_prop.Data = reader.ReadElementContentAsString();
                                        }
                                        else if (reader.LocalName == "i4")
                                        {
                                            doc_prop.Storage = PropertyValueType.Int32;

                                            int text_int = 0;
                                            // Uses the current culture. On failure, Storage is
                                            // already Int32 but Data keeps what the new
                                            // EmbeddedObjectInfo held.
                                            if (Int32.TryParse(reader.ReadElementContentAsString(), out text_int))
                                            {
                                                doc_prop.Data = text_int;
                                            }
                                        }
                                        else if (reader.LocalName == "r8")
                                        {
                                            doc_prop.Storage = PropertyValueType.Double;

                                            double text_double = 0;
                                            // Parsed with the invariant culture and the Float
                                            // style, so "1.5" and "1e3" (1000) read the same on
                                            // any machine. On failure, Data keeps its constructed
                                            // value.
                                            if (Double.TryParse(reader.ReadElementContentAsString(), NumberStyles.Float, CultureInfo.InvariantCulture, out text_double))
                                            {
                                                doc_prop.Data = text_double;
                                            }
                                        }
                                        else if (reader.LocalName == "filetime")
                                        {
                                            doc_prop.Storage = PropertyValueType.DateTime;

                                            var text_str = reader.ReadElementContentAsString();
                                            if (!string.IsNullOrEmpty(text_str))
                                            {
                                                // AdjustToUniversal converts a value that carries an
                                                // offset to UTC, so 08:00:00+08:00 becomes 00:00:00.
                                                // A value ending in Z stays as is, and one without a
                                                // zone is not converted. Unreadable text throws a
                                                // FormatException, which is not the XmlException
                                                // caught by the caller.
                                                doc_prop.Data = DateTime.Parse(text_str, CultureInfo.InvariantCulture,
                                                    DateTimeStyles.AdjustToUniversal);
                                            }
                                        }
                                        else if (reader.LocalName == "bool")
                                        {
                                            doc_prop.Storage = PropertyValueType.Boolean;
                                            bool text_bool = false;
                                            // Only "true" or "false" (any case) parse. "1" leaves
                                            // Data unset, with Storage already set to Boolean.
                                            if (bool.TryParse(reader.ReadElementContentAsString(), out text_bool))
                                            {
                                                doc_prop.Data = text_bool;
                                            }
                                        }

                                    }
                                    // Any end tag ends the child loop. It is checked after the
                                    // element branch because ReadElementContentAsString may have
                                    // just moved onto it.
                                    if (reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                }

                                // A property with no name attribute, or an empty one, is dropped.
                                if (!string.IsNullOrEmpty(doc_prop.ProgId))
                                {
                                    if (doc_prop.Path != null)//doc_prop.IsLinked == true代表doc_prop.Path是公式
                                    {
                                        // Path is looked up as a defined name in the book's
                                        // CellMap. Only a linked property whose name has a Value
                                        // and whose Extra is a RangeReference goes on to read a
                                        // cell.
                                        var nameInfo = book.CellMap.FindName(doc_prop.Path);
                                        if (doc_prop.IsLinked && nameInfo != null && nameInfo.Value != null)
                                        {
                                            var reference = nameInfo.Extra as RangeReference;
                                            // Only a reference with at least one cell is used, and
                                            // only its first cell supplies the value; a name over
                                            // A1:B2 yields A1.
                                            if (reference != null && reference.Kind == OperandKind.Reference
                                                && reference.Cells != null && reference.Cells.Any())
                                            {
                                                var cell = reference.Cells.First();
                                                // A SheetIndex above 0 points into the external
                                                // books, 1-based: SheetIndex 2 selects
                                                // ExternalReferences[1], where the sheet is found by
                                                // name. An index past the list keeps the value read
                                                // from the typed element. A SheetIndex of 0 or less
                                                // reads this workbook's sheet with that name.
                                                if (cell.SheetIndex > 0)
                                                {
                                                    var sheet = cell.SheetIndex - 1 < book.ExternalReferences.Count()
                                                        ? book.ExternalReferences[cell.SheetIndex - 1].GetSheetByName(cell.SheetName)
                                                        : null;
                                                    if (sheet != null)
                                                    {
                                                        doc_prop.Data = sheet.ChartObjects.GetCellValue(cell.StartRow, cell.StartColumn, true);
                                                    }
                                                }
                                                else
                                                {
                                                    // The sheet name is the key into Worksheets2.
                                                    doc_prop.Data = book.Worksheets2[cell.SheetName].ChartObjects.GetCellValue(cell.StartRow, cell.StartColumn, true);
                                                }

                                                // Storage is reset to match the cell value's runtime
                                                // type. A type not listed here keeps the Storage set
                                                // by the typed element, while Data holds the cell
                                                // value.
                                                if (doc_prop.Data is string)
                                                {
                                                    doc_prop.Storage = PropertyValueType.String;
                                                }
                                                else if (doc_prop.Data is DateTime)
                                                {
                                                    doc_prop.Storage = PropertyValueType.DateTime;
                                                }
                                                else if (doc_prop.Data is int)
                                                {
                                                    doc_prop.Storage = PropertyValueType.Int32;
                                                }
                                                else if (doc_prop.Data is double)
                                                {
                                                    doc_prop.Storage = PropertyValueType.Double;
                                                }
                                                else if (doc_prop.Data is bool)
                                                {
                                                    doc_prop.Storage = PropertyValueType.Boolean;
                                                }
                                                else if (doc_prop.Data is CalcError)
                                                {
                                                    // An error value is stored as its text, so the
                                                    // property becomes a string.
                                                    doc_prop.Data = CalcErrors.GetErrorText((CalcError)doc_prop.Data);
                                                    doc_prop.Storage = PropertyValueType.String;
                                                }
                                            }
                                        }
                                    }

                                    // Named properties are appended in document order, whether or
                                    // not their link resolved.
                                    book.CustomDocumentProperties.Add(doc_prop);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
