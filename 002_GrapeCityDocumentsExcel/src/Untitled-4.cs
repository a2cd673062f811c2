/*
 * Loads workbook-level parts of an OPC package into a Workbook2: connections, custom XML items,
 * raw table bytes, the app, core and custom document properties, and external link parts with
 * their relationship files. Each static class looks up parts by package path through package.f,
 * treats a null result as an absent part, and reads the part's content from the stream that b()
 * returns. The custom XML and document property readers log an XmlException from an itemProps part
 * or from custom.xml and carry on; other parse errors reach the caller. The external link reader
 * reads each link part before its _rels part, because the relationship id found in the link part
 * picks which relationship target becomes the link's path.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Passes the stream of xl/connections.xml to PromptText.k and stores the result in
    /// workbook.aa; when the part is absent, aa is left as it was.
    /// </summary>
    internal static class ConnectionsPartReader
    {
        internal static void LoadConnections(OutputPackage package, Workbook2 workbook)
        {
            PackagePart part = package.f("xl/connections.xml");
            if (part != null)
            {
                // The stream is disposed once PromptText.k returns, so k must finish reading it
                // within this call.
                using (System.IO.Stream stream = part.b())
                {
                    workbook.aa = PromptText.k(stream);
                }
            }
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Loads customXml/itemN.xml parts, each paired with an optional itemPropsN.xml, into
    /// CustomXmlPartModel entries passed to workbook.g.
    /// </summary>
    internal static class CustomXmlPartReader
    {
        /// <summary>
        /// Shared by every call; it is assigned once, in the static constructor, from
        /// LoggerFactory.b for this type.
        /// </summary>
        static readonly Microsoft.Extensions.Logging.ILogger logger = null;
        static CustomXmlPartReader()
        {
            logger = LoggerFactory.b(typeof(CustomXmlPartReader));
        }

        internal static void LoadCustomXmlParts(OutputPackage package, Workbook2 workbook)
        {
            // Items are numbered from 1 and probed in order. The first missing index ends the
            // scan, so with item1 and item3 present but no item2, only item1 is loaded.
            int num = 1;
            // workbook.h() runs once before any item is added, even when the package has no custom
            // XML items.
            workbook.h();
            while (true)
            {
                // The part name is built from the counter, so item 2 is looked up as
                // "customXml/item2.xml".
                string text = "customXml/item" + num.ToString() + ".xml";
                PackagePart itemPart = package.f(text);
                if (itemPart == null)
                {
                    break;
                }
                byte[] itemData;
                using (System.IO.Stream stream = itemPart.b())
                {
                    // The whole item part is copied into a byte array, so the model holds the data
                    // after the part's stream is disposed.
                    System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                    stream.CopyTo(memoryStream);
                    itemData = memoryStream.ToArray();
                }
                // array stays null when itemPropsN.xml is absent, and ReadDataStoreItemId then
                // returns null.
                byte[] array = null;
                string text2 = "customXml/itemProps" + num.ToString() + ".xml";
                PackagePart propsPart = package.f(text2);
                if (propsPart != null)
                {
                    using (System.IO.Stream stream2 = propsPart.b())
                    {
                        System.IO.MemoryStream memoryStream2 = new System.IO.MemoryStream();
                        stream2.CopyTo(memoryStream2);
                        array = memoryStream2.ToArray();
                    }
                }
                string itemId = null;
                // Only XmlException is caught: a malformed props part is logged together with its
                // item number and its bytes are dropped, while any other exception reaches the
                // caller.
                try
                {
                    itemId = CustomXmlPartReader.ReadDataStoreItemId(array);
                }
                catch (System.Xml.XmlException ex)
                {
                    Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(logger, ex, "The xml structure of customXml/itemProps{FileIndex}.xml is abnormal.", new object[]
                    {
                        num
                    });
                    array = null;
                }
                // With no usable id (props absent, malformed, without a datastoreItem, or with an
                // empty itemID), the model gets its id from CustomXmlPartModel.a() and no props
                // bytes. Props bytes are therefore kept only when they gave a non-empty id.
                if (string.IsNullOrEmpty(itemId))
                {
                    itemId = CustomXmlPartModel.a();
                    array = null;
                }
                // Models are handed to workbook.g in item-number order.
                workbook.g(new CustomXmlPartModel(itemId, itemData, array));
                num++;
            }
        }

        /// <summary>
        /// Returns the itemID of the first datastoreItem element in the props bytes, or null for
        /// null or empty input or when the document has no such element.
        /// </summary>
        internal static string ReadDataStoreItemId(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            // The bytes are parsed from memory with a default XmlReader, so malformed XML raises
            // XmlException here, which LoadCustomXmlParts catches.
            using (System.IO.MemoryStream input = new System.IO.MemoryStream(data))
            {
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(input))
                {
                    while (xmlReader.Read())
                    {
                        // The element is matched by local name at any depth, whatever its prefix.
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.LocalName == "datastoreItem")
                        {
                            // The itemID attribute in the customXml namespace is tried first and
                            // the unqualified itemID is the fallback. If both are absent, null is
                            // returned without looking at later elements.
                            string text = xmlReader.GetAttribute("itemID", "http://schemas.openxmlformats.org/officeDocument/2006/customXml");
                            if (text == null)
                            {
                                text = xmlReader.GetAttribute("itemID");
                            }
                            return text;
                        }
                    }
                }
            }
            return null;
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Copies a table part's raw bytes into table.ge_ without parsing them.
    /// </summary>
    internal static class TablePartReader
    {
        internal static void LoadTablePart(OutputPackage package, Core.Table.TableItem table, string path)
        {
            // A null or empty path leaves the table untouched.
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // Every ".." in the path is replaced, not just a leading one: "../tables/table1.xml"
            // becomes "xl/tables/table1.xml", the form passed to package.f.
            path = path.Replace("..", "xl");
            PackagePart part = package.f(path);
            // When no part exists at the rewritten path, ge_ is left as it was.
            if (part == null)
            {
                return;
            }
            using (System.IO.Stream stream = part.b())
            {
                System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
                stream.CopyTo(memoryStream);
                // The buffer holds the complete part, so ge_ does not depend on the part's stream
                // after it is disposed.
                table.ge_ = memoryStream.ToArray();
            }
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Reads the docProps parts into workbook fields and records in BuiltInDocumentProperties the
    /// names of the built-in properties that were present.
    /// </summary>
    internal static class DocumentPropertiesReader
    {
        static readonly Microsoft.Extensions.Logging.ILogger logger = null;
        static DocumentPropertiesReader()
        {
            logger = LoggerFactory.b(typeof(DocumentPropertiesReader));
        }

        /// <summary>
        /// Parts are read in the order app, core, custom, and each one is optional.
        /// </summary>
        internal static void LoadDocumentProperties(OutputPackage package, Workbook2 workbook)
        {
            PackagePart appPart = package.f("docProps/app.xml");
            if (appPart != null)
            {
                DocumentPropertiesReader.ReadExtendedProperties(workbook, appPart);
            }
            PackagePart corePart = package.f("docProps/core.xml");
            if (corePart != null)
            {
                DocumentPropertiesReader.ReadCoreProperties(workbook, corePart);
            }
            // Only custom.xml is guarded. An XmlException there is logged and the properties read
            // so far are kept, while malformed app.xml or core.xml propagates to the caller.
            PackagePart customPart = package.f("docProps/custom.xml");
            try
            {
                if (customPart != null)
                {
                    DocumentPropertiesReader.ReadCustomProperties(workbook, customPart);
                }
            }
            catch (System.Xml.XmlException ex)
            {
                // The exception's HResult becomes the log event id.
                Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(logger, new Microsoft.Extensions.Logging.EventId(ex.HResult, null), ex, "The xml structure of custom.xml is abnormal.", Array.Empty<object>());
            }
        }

        /// <summary>
        /// Maps app.xml elements, by local name and at any depth, to workbook fields, and records a
        /// property name for each recognised element. Some names differ from the element: TotalTime
        /// is recorded as "TotalEditingTime", Application as "NameOfApplication", DocSecurity as
        /// "Security" and AppVersion as "ApplicationVersion".
        /// </summary>
        private static void ReadExtendedProperties(Workbook2 workbook, PackagePart part)
        {
            using (System.IO.Stream stream = part.b())
            {
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                {
                    // flag is true when the reader already sits on the next unhandled node.
                    // ReadElementContentAsString moves past the end tag, so calling Read again
                    // would skip a sibling that follows directly, as in
                    // <Pages>1</Pages><Words>5</Words>.
                    bool flag = false;
                    while (flag || xmlReader.Read())
                    {
                        // End tags and whitespace need no work; clearing flag makes the loop Read
                        // past them.
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement || xmlReader.NodeType == System.Xml.XmlNodeType.Whitespace)
                        {
                            flag = false;
                        }
                        else
                        {
                            if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                string localName = xmlReader.LocalName;
                                string text = null;
                                if (localName.Equals("Template"))
                                {
                                    // String properties are stored as read, so an empty element
                                    // stores an empty string.
                                    workbook.wu = xmlReader.ReadElementContentAsString();
                                    text = "Template";
                                }
                                else
                                {
                                    if (localName.Equals("TotalTime"))
                                    {
                                        int totalTime = 0;
                                        // A non-numeric value leaves the field unchanged, but
                                        // "TotalEditingTime" is still recorded as present; the
                                        // other integer properties below behave the same way.
                                        if (int.TryParse(xmlReader.ReadElementContentAsString(), out totalTime))
                                        {
                                            workbook.wv = totalTime;
                                        }
                                        text = "TotalEditingTime";
                                    }
                                    else
                                    {
                                        if (localName.Equals("Pages"))
                                        {
                                            int pages = 0;
                                            if (int.TryParse(xmlReader.ReadElementContentAsString(), out pages))
                                            {
                                                workbook.ww = pages;
                                            }
                                            text = "Pages";
                                        }
                                        else
                                        {
                                            if (localName.Equals("Words"))
                                            {
                                                int words = 0;
                                                if (int.TryParse(xmlReader.ReadElementContentAsString(), out words))
                                                {
                                                    workbook.wx = words;
                                                }
                                                text = "Words";
                                            }
                                            else
                                            {
                                                if (localName.Equals("Characters"))
                                                {
                                                    int characters = 0;
                                                    if (int.TryParse(xmlReader.ReadElementContentAsString(), out characters))
                                                    {
                                                        workbook.wy = characters;
                                                    }
                                                    text = "Characters";
                                                }
                                                else
                                                {
                                                    if (localName.Equals("Application"))
                                                    {
                                                        workbook.wz = xmlReader.ReadElementContentAsString();
                                                        text = "NameOfApplication";
                                                    }
                                                    else
                                                    {
                                                        if (localName.Equals("DocSecurity"))
                                                        {
                                                            int security = 0;
                                                            if (int.TryParse(xmlReader.ReadElementContentAsString(), out security))
                                                            {
                                                                workbook.xa = security;
                                                            }
                                                            text = "Security";
                                                        }
                                                        else
                                                        {
                                                            if (localName.Equals("PresentationFormat"))
                                                            {
                                                                // PresentationFormat and Paragraphs go to named
                                                                // workbook properties rather than the short-named
                                                                // fields used for the others.
                                                                workbook.Format = xmlReader.ReadElementContentAsString();
                                                                text = "PresentationFormat";
                                                            }
                                                            else
                                                            {
                                                                if (localName.Equals("Lines"))
                                                                {
                                                                    int lines = 0;
                                                                    if (int.TryParse(xmlReader.ReadElementContentAsString(), out lines))
                                                                    {
                                                                        workbook.xb = lines;
                                                                    }
                                                                    text = "Lines";
                                                                }
                                                                else
                                                                {
                                                                    if (localName.Equals("Paragraphs"))
                                                                    {
                                                                        int paragraphs = 0;
                                                                        if (int.TryParse(xmlReader.ReadElementContentAsString(), out paragraphs))
                                                                        {
                                                                            workbook.Paragraphs = paragraphs;
                                                                        }
                                                                        text = "Paragraphs";
                                                                    }
                                                                    else
                                                                    {
                                                                        if (localName.Equals("Slides"))
                                                                        {
                                                                            int slides = 0;
                                                                            if (int.TryParse(xmlReader.ReadElementContentAsString(), out slides))
                                                                            {
                                                                                workbook.xc = slides;
                                                                            }
                                                                            text = "Slides";
                                                                        }
                                                                        else
                                                                        {
                                                                            if (localName.Equals("Notes"))
                                                                            {
                                                                                int notes = 0;
                                                                                if (int.TryParse(xmlReader.ReadElementContentAsString(), out notes))
                                                                                {
                                                                                    workbook.xd = notes;
                                                                                }
                                                                                text = "Notes";
                                                                            }
                                                                            else
                                                                            {
                                                                                if (localName.Equals("HiddenSlides"))
                                                                                {
                                                                                    int hiddenSlides = 0;
                                                                                    if (int.TryParse(xmlReader.ReadElementContentAsString(), out hiddenSlides))
                                                                                    {
                                                                                        workbook.xe = hiddenSlides;
                                                                                    }
                                                                                    text = "HiddenSlides";
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (localName.Equals("MMClips"))
                                                                                    {
                                                                                        int clips = 0;
                                                                                        if (int.TryParse(xmlReader.ReadElementContentAsString(), out clips))
                                                                                        {
                                                                                            workbook.xf = clips;
                                                                                        }
                                                                                        text = "MMClips";
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (localName.Equals("ScaleCrop"))
                                                                                        {
                                                                                            bool scaleCrop = false;
                                                                                            // bool.TryParse accepts only "true" or "false", in
                                                                                            // any case and with surrounding whitespace. "1" or
                                                                                            // "0" therefore leave xg unchanged while "ScaleCrop"
                                                                                            // is still recorded; LinksUpToDate, SharedDoc and
                                                                                            // HyperlinksChanged behave the same way.
                                                                                            if (bool.TryParse(xmlReader.ReadElementContentAsString(), out scaleCrop))
                                                                                            {
                                                                                                workbook.xg = scaleCrop;
                                                                                            }
                                                                                            text = "ScaleCrop";
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (localName.Equals("Manager"))
                                                                                            {
                                                                                                workbook.xh = xmlReader.ReadElementContentAsString();
                                                                                                text = "Manager";
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (localName.Equals("Company"))
                                                                                                {
                                                                                                    workbook.xi = xmlReader.ReadElementContentAsString();
                                                                                                    text = "Company";
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (localName.Equals("LinksUpToDate"))
                                                                                                    {
                                                                                                        bool linksUpToDate = false;
                                                                                                        if (bool.TryParse(xmlReader.ReadElementContentAsString(), out linksUpToDate))
                                                                                                        {
                                                                                                            workbook.xj = linksUpToDate;
                                                                                                        }
                                                                                                        text = "LinksUpToDate";
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (localName.Equals("CharactersWithSpaces"))
                                                                                                        {
                                                                                                            int charactersWithSpaces = 0;
                                                                                                            if (int.TryParse(xmlReader.ReadElementContentAsString(), out charactersWithSpaces))
                                                                                                            {
                                                                                                                workbook.xk = charactersWithSpaces;
                                                                                                            }
                                                                                                            text = "CharactersWithSpaces";
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (localName.Equals("SharedDoc"))
                                                                                                            {
                                                                                                                bool sharedDoc = false;
                                                                                                                if (bool.TryParse(xmlReader.ReadElementContentAsString(), out sharedDoc))
                                                                                                                {
                                                                                                                    workbook.xl = sharedDoc;
                                                                                                                }
                                                                                                                text = "SharedDoc";
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                if (localName.Equals("HyperlinkBase"))
                                                                                                                {
                                                                                                                    workbook.xm = xmlReader.ReadElementContentAsString();
                                                                                                                    text = "HyperlinkBase";
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if (localName.Equals("HyperlinksChanged"))
                                                                                                                    {
                                                                                                                        bool hyperlinksChanged = false;
                                                                                                                        if (bool.TryParse(xmlReader.ReadElementContentAsString(), out hyperlinksChanged))
                                                                                                                        {
                                                                                                                            workbook.xn = hyperlinksChanged;
                                                                                                                        }
                                                                                                                        text = "HyperlinksChanged";
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        if (localName.Equals("AppVersion"))
                                                                                                                        {
                                                                                                                            workbook.xo = xmlReader.ReadElementContentAsString();
                                                                                                                            text = "ApplicationVersion";
                                                                                                                        }
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // An unrecognised element, such as the root or a container, leaves
                                // text null. flag is then cleared, and the next Read steps into
                                // its children, which are examined in turn.
                                if (!string.IsNullOrEmpty(text))
                                {
                                    // The name is recorded after the value is read, whether or not
                                    // parsing succeeded.
                                    workbook.BuiltInDocumentProperties.Add(text);
                                    flag = true;
                                    continue;
                                }
                                flag = false;
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks core.xml the same way ReadExtendedProperties walks app.xml, matching elements by
        /// local name so prefixes are ignored. The recorded names differ from the elements: creator
        /// is recorded as "Author", description as "Comments", lastModifiedBy as "LastSavedBy",
        /// revision as "RevisionNumber", created as "CreatedDate", modified as "LastSavedTime" and
        /// version as "DocumentVersion".
        /// </summary>
        private static void ReadCoreProperties(Workbook2 workbook, PackagePart part)
        {
            using (System.IO.Stream stream = part.b())
            {
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                {
                    bool flag = false;
                    // value holds only the raw text of the date element currently being handled.
                    string value = null;
                    while (flag || xmlReader.Read())
                    {
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement || xmlReader.NodeType == System.Xml.XmlNodeType.Whitespace)
                        {
                            flag = false;
                        }
                        else
                        {
                            if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                string localName = xmlReader.LocalName;
                                string text = null;
                                if (localName.Equals("title"))
                                {
                                    // Title and Comments go to named workbook properties; the
                                    // other text values go to short-named fields.
                                    workbook.Title = xmlReader.ReadElementContentAsString();
                                    text = "Title";
                                }
                                else
                                {
                                    if (localName.Equals("subject"))
                                    {
                                        workbook.xp = xmlReader.ReadElementContentAsString();
                                        text = "Subject";
                                    }
                                    else
                                    {
                                        if (localName.Equals("creator"))
                                        {
                                            workbook.wn = xmlReader.ReadElementContentAsString();
                                            text = "Author";
                                        }
                                        else
                                        {
                                            if (localName.Equals("keywords"))
                                            {
                                                workbook.xq = xmlReader.ReadElementContentAsString();
                                                text = "Keywords";
                                            }
                                            else
                                            {
                                                if (localName.Equals("description"))
                                                {
                                                    workbook.Comments = xmlReader.ReadElementContentAsString();
                                                    text = "Comments";
                                                }
                                                else
                                                {
                                                    if (localName.Equals("lastModifiedBy"))
                                                    {
                                                        workbook.xr = xmlReader.ReadElementContentAsString();
                                                        text = "LastSavedBy";
                                                    }
                                                    else
                                                    {
                                                        if (localName.Equals("revision"))
                                                        {
                                                            workbook.xs = xmlReader.ReadElementContentAsString();
                                                            text = "RevisionNumber";
                                                        }
                                                        else
                                                        {
                                                            if (localName.Equals("lastPrinted"))
                                                            {
                                                                value = xmlReader.ReadElementContentAsString();
                                                                // An empty date element leaves xt unchanged, but
                                                                // "LastPrinted" is still recorded.
                                                                if (!string.IsNullOrEmpty(value))
                                                                {
                                                                    // DateTime.Parse gives a local-kind value for text
                                                                    // with a Z or an offset, which ToLocalTime keeps.
                                                                    // Text without either gives an unspecified-kind
                                                                    // value, which ToLocalTime treats as UTC and shifts.
                                                                    // Text that does not parse throws FormatException
                                                                    // out of this reader.
                                                                    workbook.xt = System.DateTime.Parse(value).ToLocalTime();
                                                                }
                                                                text = "LastPrinted";
                                                            }
                                                            else
                                                            {
                                                                if (localName.Equals("created"))
                                                                {
                                                                    value = xmlReader.ReadElementContentAsString();
                                                                    if (!string.IsNullOrEmpty(value))
                                                                    {
                                                                        // Parsed and converted the same way as lastPrinted.
                                                                        workbook.xu = System.DateTime.Parse(value).ToLocalTime();
                                                                    }
                                                                    text = "CreatedDate";
                                                                }
                                                                else
                                                                {
                                                                    if (localName.Equals("modified"))
                                                                    {
                                                                        value = xmlReader.ReadElementContentAsString();
                                                                        if (!string.IsNullOrEmpty(value))
                                                                        {
                                                                            // Parsed and converted the same way as lastPrinted.
                                                                            workbook.xv = System.DateTime.Parse(value).ToLocalTime();
                                                                        }
                                                                        text = "LastSavedTime";
                                                                    }
                                                                    else
                                                                    {
                                                                        if (localName.Equals("category"))
                                                                        {
                                                                            workbook.xw = xmlReader.ReadElementContentAsString();
                                                                            text = "Category";
                                                                        }
                                                                        else
                                                                        {
                                                                            if (localName.Equals("contentType"))
                                                                            {
                                                                                workbook.xx = xmlReader.ReadElementContentAsString();
                                                                                text = "ContentType";
                                                                            }
                                                                            else
                                                                            {
                                                                                if (localName.Equals("contentStatus"))
                                                                                {
                                                                                    workbook.xy = xmlReader.ReadElementContentAsString();
                                                                                    text = "ContentStatus";
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (localName.Equals("language"))
                                                                                    {
                                                                                        workbook.xz = xmlReader.ReadElementContentAsString();
                                                                                        text = "Language";
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (localName.Equals("version"))
                                                                                        {
                                                                                            workbook.ya = xmlReader.ReadElementContentAsString();
                                                                                            text = "DocumentVersion";
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // As in ReadExtendedProperties, flag skips the next Read because
                                // ReadElementContentAsString has already moved on.
                                if (!string.IsNullOrEmpty(text))
                                {
                                    workbook.BuiltInDocumentProperties.Add(text);
                                    flag = true;
                                    continue;
                                }
                                flag = false;
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a CustomDocumentPropertyModel for each property element in custom.xml. Its name,
        /// fmtid and optional linkTarget come from attributes, and its type and value come from the
        /// first recognised value child.
        /// </summary>
        private static void ReadCustomProperties(Workbook2 workbook, PackagePart part)
        {
            using (System.IO.Stream stream = part.b())
            {
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(stream))
                {
                    while (xmlReader.Read())
                    {
                        // Only property start tags, matched by local name, begin a new model;
                        // every other node is passed over.
                        if (xmlReader.NodeType != System.Xml.XmlNodeType.EndElement && xmlReader.NodeType != System.Xml.XmlNodeType.Whitespace && xmlReader.NodeType == System.Xml.XmlNodeType.Element && xmlReader.LocalName == "property")
                        {
                            CustomDocumentPropertyModel property = new CustomDocumentPropertyModel();
                            // Attributes other than name, linkTarget and fmtid are ignored.
                            if (xmlReader.MoveToFirstAttribute())
                            {
                                do
                                {
                                    if (xmlReader.LocalName == "name")
                                    {
                                        property.i = xmlReader.ReadContentAsString();
                                    }
                                    else
                                    {
                                        if (xmlReader.LocalName == "linkTarget")
                                        {
                                            property.m = xmlReader.ReadContentAsString();
                                            // l marks the property as linked, and m holds the name
                                            // later used to look up its current value.
                                            property.l = true;
                                        }
                                        else
                                        {
                                            if (xmlReader.LocalName == "fmtid")
                                            {
                                                property.j = xmlReader.ReadContentAsString();
                                            }
                                        }
                                    }
                                }
                                while (xmlReader.MoveToNextAttribute());
                            }
                            // Returns from the attributes to the property element before its
                            // children are read.
                            xmlReader.MoveToElement();
                            // Reads the children until an end tag. ReadElementContentAsString
                            // leaves the reader on the node after the value element, normally the
                            // property's own end tag, where the check below stops.
                            while (xmlReader.Read())
                            {
                                if (xmlReader.NodeType != System.Xml.XmlNodeType.Whitespace)
                                {
                                    if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                                    {
                                        if (xmlReader.LocalName == "lpwstr")
                                        {
                                            // The element name fixes the type, even if the content
                                            // later fails to parse.
                                            property.h = DocumentPropertyType.String;
                                            property.k = xmlReader.ReadElementContentAsString();
                                        }
                                        else
                                        {
                                            if (xmlReader.LocalName == "i4")
                                            {
                                                property.h = DocumentPropertyType.Int32;
                                                int num = 0;
                                                // A value that fails to parse still sets the type to
                                                // Int32 but leaves k unset.
                                                if (int.TryParse(xmlReader.ReadElementContentAsString(), out num))
                                                {
                                                    property.k = num;
                                                }
                                            }
                                            else
                                            {
                                                if (xmlReader.LocalName == "r8")
                                                {
                                                    property.h = DocumentPropertyType.Double;
                                                    double num2 = 0;
                                                    // double.TryParse without a culture uses the current
                                                    // culture, so under a culture with a comma decimal
                                                    // separator "1.5" is not read as one and a half.
                                                    if (double.TryParse(xmlReader.ReadElementContentAsString(), out num2))
                                                    {
                                                        property.k = num2;
                                                    }
                                                }
                                                else
                                                {
                                                    if (xmlReader.LocalName == "filetime")
                                                    {
                                                        property.h = DocumentPropertyType.DateTime;
                                                        string text = xmlReader.ReadElementContentAsString();
                                                        if (!string.IsNullOrEmpty(text))
                                                        {
                                                            // filetime text is parsed with the invariant culture
                                                            // and adjusted to UTC, unlike the core dates, which
                                                            // become local time.
                                                            property.k = System.DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (xmlReader.LocalName == "bool")
                                                        {
                                                            property.h = DocumentPropertyType.Boolean;
                                                            bool flag = false;
                                                            // As with app.xml, only "true" or "false" parse; "1"
                                                            // leaves k unset with the type Boolean.
                                                            if (bool.TryParse(xmlReader.ReadElementContentAsString(), out flag))
                                                            {
                                                                property.k = flag;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // For an unrecognised value element nothing is consumed, so
                                    // reading continues into its content until its end tag stops
                                    // the loop.
                                    if (xmlReader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                }
                            }
                            // Properties without a name are dropped.
                            if (!string.IsNullOrEmpty(property.i))
                            {
                                // A linked property takes its value from the cell that its target
                                // name refers to, when that can be resolved, replacing any value
                                // read from the file.
                                if (property.m != null)
                                {
                                    // The name is looked up through workbook.dn.ey whenever m is
                                    // set, but the value is replaced only when l is true and the
                                    // result's p is non-null.
                                    DefinedName definedName = workbook.dn.ey(property.m);
                                    if (property.l && definedName != null && definedName.p != null)
                                    {
                                        CalcReferenceResult reference = definedName.r as CalcReferenceResult;
                                        // Only a reference result with at least one cell is used,
                                        // and only its first cell is read.
                                        if (reference != null && reference.ix == ResultKind.Reference && reference.jc != null && System.Linq.Enumerable.Any<CellResult>(reference.jc))
                                        {
                                            CellResult cell = System.Linq.Enumerable.First<CellResult>(reference.jc);
                                            // A positive iwd within workbook.mu selects the sheet
                                            // from workbook.jj[iwd - 1] through i(iwe); for
                                            // example, iwd 2 with mu 3 uses jj[1]. Any other iwd,
                                            // including 0, takes workbook.al[iwe].
                                            if (cell.iwd > 0 && cell.iwd - 1 < workbook.mu)
                                            {
                                                Worksheet sheet = workbook.jj[cell.iwd - 1].i(cell.iwe);
                                                // A null sheet leaves k as read from the file, and
                                                // the type mapping below still runs on that value.
                                                if (sheet != null)
                                                {
                                                    property.k = sheet.Pivots.GetCellValue(cell.m, cell.n, true);
                                                }
                                            }
                                            else
                                            {
                                                // This branch indexes workbook.al directly with iwe,
                                                // so iwe must be a valid index there.
                                                property.k = workbook.al[cell.iwe].Pivots.GetCellValue(cell.m, cell.n, true);
                                            }
                                            // The type follows the runtime type of the value: an
                                            // int 42 gives Int32 and a double 42.0 gives Double. A
                                            // value of any other type keeps the type set from the
                                            // value element.
                                            if (property.k is string)
                                            {
                                                property.h = DocumentPropertyType.String;
                                            }
                                            else
                                            {
                                                if (property.k is System.DateTime)
                                                {
                                                    property.h = DocumentPropertyType.DateTime;
                                                }
                                                else
                                                {
                                                    if (property.k is int)
                                                    {
                                                        property.h = DocumentPropertyType.Int32;
                                                    }
                                                    else
                                                    {
                                                        if (property.k is double)
                                                        {
                                                            property.h = DocumentPropertyType.Double;
                                                        }
                                                        else
                                                        {
                                                            if (property.k is bool)
                                                            {
                                                                property.h = DocumentPropertyType.Boolean;
                                                            }
                                                            else
                                                            {
                                                                if (property.k is GrapeCity.Documents.Excel.CalcError)
                                                                {
                                                                    // A CalcError is stored as the text ErrorText.a
                                                                    // returns for it and typed as String.
                                                                    property.k = ErrorText.a((GrapeCity.Documents.Excel.CalcError)property.k);
                                                                    property.h = DocumentPropertyType.String;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // Named properties are added whether or not a link was resolved.
                                workbook.CustomDocumentProperties.Add(property);
                            }
                        }
                    }
                }
            }
        }
    }
}

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Loads external link parts into ExternalLink objects appended to workbook.jj, together with
    /// their sheet names, cached sheet data, defined names and the file path from the link's
    /// relationships.
    /// </summary>
    internal static class ExternalLinkReader
    {
        internal static void LoadExternalLinks(OutputPackage package, Workbook2 workbook, System.Collections.Generic.List<string> paths)
        {
            // Paths are handled in list order, each producing one ExternalLink.
            using (System.Collections.Generic.List<string>.Enumerator enumerator = paths.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    string text = enumerator.Current;
                    string text2 = text;
                    string relationshipId = null;
                    ExternalLink link = null;
                    // A leading '/' marks a package-absolute path and is dropped. Any other path
                    // is taken as relative to xl/, so "externalLinks/externalLink1.xml" becomes
                    // "xl/externalLinks/externalLink1.xml".
                    if (text2.StartsWith("/"))
                    {
                        text2 = text2.Substring(1);
                    }
                    else
                    {
                        text2 = "xl/" + text2;
                    }
                    PackagePart linkPart = package.f(text2);
                    // A missing part returns from the method, so no later path in the list is
                    // loaded.
                    if (linkPart == null)
                    {
                        return;
                    }
                    // ReadExternalLink fills relationshipId from the externalBook element's r:id
                    // attribute, and that id then selects the relationship whose target becomes
                    // the link's path.
                    link = ExternalLinkReader.ReadExternalLink(workbook, ref relationshipId, linkPart);
                    // The rels path is always under xl/externalLinks/_rels/ and is built from the
                    // file name alone: "xl/externalLinks/externalLink1.xml" gives
                    // "xl/externalLinks/_rels/externalLink1.xml.rels".
                    string text3 = "xl/externalLinks/_rels/" + System.IO.Path.GetFileName(text2) + ".rels";
                    PackagePart relsPart = package.f(text3);
                    if (relsPart == null)
                    {
                        // Without a rels part the link is kept, but ReadRelationships does not
                        // run, so oda and odb are not set.
                        continue;
                    }
                    ExternalLinkReader.ReadRelationships(relationshipId, link, relsPart);
                }
            }
        }

        /// <summary>
        /// Creates an ExternalLink around a new Workbook2 built from the host's ms and Culture,
        /// then dispatches the externalBook, sheetNames, definedNames and sheetData elements to
        /// their readers.
        /// </summary>
        private static ExternalLink ReadExternalLink(Workbook2 workbook, ref string relationshipId, PackagePart part)
        {
            System.Collections.Generic.List<DefinedNameInfo> list = new System.Collections.Generic.List<DefinedNameInfo>();
            ExternalLink link = new ExternalLink(new Workbook2(workbook.ms, workbook.Culture));
            // The link is added to workbook.jj before its part is read, so it is already in the
            // list if reading throws.
            workbook.jj.Add(link);
            // list2 maps each sheetName's position in the file to its index in link.k, or to -1.
            // The sheetId attributes in sheetData and definedName are positions in this list.
            System.Collections.Generic.List<int> list2 = new System.Collections.Generic.List<int>();
            using (System.IO.Stream stream = part.b())
            {
                using (PullXmlReader reader = new PullXmlReader(new System.IO.StreamReader(stream)))
                {
                    while (reader.d())
                    {
                        if (reader.v == System.Xml.XmlNodeType.Element)
                        {
                            if (reader.u == "externalBook")
                            {
                                while (reader.j())
                                {
                                    // Only an attribute written exactly as "r:id" is read; a
                                    // different prefix for the same namespace does not match.
                                    if (reader.k() == "r:id")
                                    {
                                        relationshipId = reader.l();
                                    }
                                }
                            }
                            else
                            {
                                if (reader.u == "sheetNames")
                                {
                                    ExternalLinkReader.ReadSheetNames(link, reader, list2);
                                }
                                else
                                {
                                    if (reader.u == "definedNames")
                                    {
                                        ExternalLinkReader.ReadDefinedNames(reader, list, list2, link);
                                    }
                                    else
                                    {
                                        if (reader.u == "sheetData")
                                        {
                                            ExternalLinkReader.ReadSheetData(link, reader, list2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Defined names are applied only after the whole part is read, so sheets created while
            // reading sheetData already exist when sheet-scoped names are attached.
            ExternalLinkReader.ApplyDefinedNames(link, list);
            return link;
        }

        /// <summary>
        /// Reads the val attribute of each sheetName child until the matching sheetNames end tag,
        /// and records an index in sheetIndexes for every position.
        /// </summary>
        private static void ReadSheetNames(ExternalLink link, PullXmlReader reader, System.Collections.Generic.List<int> sheetIndexes)
        {
            // An empty sheetNames element adds no positions, so every later sheetId is out of
            // range.
            if (reader.w)
            {
                return;
            }
            // names is built with an ordinal, case-insensitive comparer and holds the names
            // checked so far.
            LookupList<string> names = new LookupList<string>(4, System.StringComparer.OrdinalIgnoreCase);
            // The start element's name is kept so the loop ends at its own end tag rather than a
            // child's.
            string elementName = reader.u;
            while (reader.d())
            {
                if (reader.v == System.Xml.XmlNodeType.Element)
                {
                    if (reader.u == "sheetName")
                    {
                        while (reader.j())
                        {
                            if (reader.k() == "val")
                            {
                                // The attribute text is passed through CellValues.b before it is
                                // checked against names.
                                string text = CellValues.b(reader.l());
                                // When names.c returns false, the position maps to -1 and no sheet
                                // is added. Otherwise it maps to the count of link.k taken before
                                // link.j adds the name, so names A and B give indexes 0 and 1.
                                if (!names.c(text))
                                {
                                    sheetIndexes.Add(-1);
                                }
                                else
                                {
                                    sheetIndexes.Add(link.k.Count);
                                    link.j(text);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (reader.v == System.Xml.XmlNodeType.EndElement && reader.u == elementName)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Loads the cached cells of one sheetData element into the worksheet its sheetId points
        /// to, or skips the element.
        /// </summary>
        private static void ReadSheetData(ExternalLink link, PullXmlReader reader, System.Collections.Generic.List<int> sheetIndexes)
        {
            bool flag = false;
            // i stays -1 when sheetId is absent, and the element is then skipped.
            int i = -1;
            while (reader.j())
            {
                string k = reader.k();
                if (k == "sheetId")
                {
                    i = reader.o();
                }
                else
                {
                    if (k == "refreshError")
                    {
                        flag = reader.m();
                    }
                }
            }
            // sheetId is a position in sheetIndexes. With sheetIndexes [0, -1, 1], sheetId 2 reads
            // into link.k[1], while sheetId 1 or 3 is skipped.
            if (i >= 0 && i < sheetIndexes.Count)
            {
                int num = sheetIndexes[i];
                if (num >= 0 && num < link.k.Count)
                {
                    ExternalSheet externalSheet = link.k[num];
                    // The refreshError value is stored on the external sheet before the check, so
                    // it is kept even when the data is skipped.
                    externalSheet.f = flag;
                    if (!externalSheet.f)
                    {
                        // Only data is imported, and CellValues.ag reads the element's content, so
                        // nothing is left to skip afterwards.
                        ImportOptions options = new ImportOptions() { h = ImportFlags.Data };
                        // link.h receives the external sheet's index and its e value to obtain the
                        // worksheet that receives the cells.
                        Worksheet sheet = link.h(num, externalSheet.e);
                        CellValues.ag(sheet, sheet.Book, reader, options);
                        return;
                    }
                }
            }
            if (reader.w)
            {
                return;
            }
            // The skip loop reads until kym is back at the sheetData element's level, so its rows
            // are not mistaken for top-level elements by ReadExternalLink's loop.
            int depth = reader.kym;
            while (reader.d() && reader.kym > depth)
            {
            }
        }

        /// <summary>
        /// Reads a link's _rels part and sets the link's oda and odb from the target of the
        /// relationship whose Id equals relationshipId. If a long path was listed for that target,
        /// it replaces both.
        /// </summary>
        private static void ReadRelationships(string relationshipId, ExternalLink link, PackagePart part)
        {
            // Maps the part after the last '?' of each long-path target to the part before it.
            System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>();
            using (System.IO.Stream stream = part.b())
            {
                using (PullXmlReader reader = new PullXmlReader(new System.IO.StreamReader(stream)))
                {
                    while (reader.d())
                    {
                        if (reader.v == System.Xml.XmlNodeType.Element && reader.u == "Relationship")
                        {
                            // Id, Target and Type are reset for each Relationship element.
                            string text = null;
                            string text2 = null;
                            string text3 = null;
                            while (reader.j())
                            {
                                string k = reader.k();
                                if (k == "Id")
                                {
                                    text = reader.l();
                                }
                                else
                                {
                                    if (k == "Type")
                                    {
                                        text3 = reader.l();
                                    }
                                    else
                                    {
                                        if (k == "Target")
                                        {
                                            // The target is passed through CellValues.b and then
                                            // URL-decoded, so "%20" becomes a space.
                                            text2 = System.Web.HttpUtility.UrlDecode(CellValues.b(reader.l()));
                                            if (text2.StartsWith("file:///", System.StringComparison.Ordinal))
                                            {
                                                text2 = text2.Substring(8);
                                            }
                                            // Targets not starting with "http", which also covers
                                            // "https", have each run of '/' or '\' collapsed into
                                            // one PathText.a. For example, "C:\dir//book.xlsx"
                                            // becomes "C:", PathText.a, "dir", PathText.a,
                                            // "book.xlsx".
                                            if (!text2.StartsWith("http", System.StringComparison.Ordinal))
                                            {
                                                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                                bool flag = false;
                                                string text4 = text2;
                                                for (int i = 0; i < text4.Length; i++)
                                                {
                                                    char c2 = text4[i];
                                                    if (c2 == '/' || c2 == '\\')
                                                    {
                                                        if (!flag)
                                                        {
                                                            stringBuilder.Append(PathText.a);
                                                            flag = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        stringBuilder.Append(c2);
                                                        flag = false;
                                                    }
                                                }
                                                text2 = stringBuilder.ToString();
                                            }
                                        }
                                    }
                                }
                            }
                            // Long-path relationships are split at the last '?', so "abc?xyz" maps
                            // "xyz" to "abc". A target with no '?' adds nothing.
                            if (text3 == "http://schemas.microsoft.com/office/2019/04/relationships/externalLinkLongPath")
                            {
                                int num = text2.LastIndexOf('?');
                                if (num >= 0)
                                {
                                    // Dictionary.Add throws ArgumentException when two long-path
                                    // entries share the same suffix.
                                    dictionary.Add(text2.Substring(num + 1), text2.Substring(0, num));
                                }
                            }
                            if (text == relationshipId)
                            {
                                // oda and odb come from PathText.b and PathText.c applied to the
                                // same cleaned target.
                                link.oda = PathText.b(text2);
                                link.odb = PathText.c(text2);
                                if (text3 == "http://schemas.microsoft.com/office/2006/relationships/xlExternalLinkPath/xlPathMissing")
                                {
                                    // The xlPathMissing relationship type also sets ocz, in
                                    // addition to the path fields.
                                    link.ocz = true;
                                }
                                // The matching relationship ends the loop, so long-path
                                // relationships listed after it are not collected.
                                break;
                            }
                        }
                    }
                }
            }
            if (dictionary.Count > 0)
            {
                // The PathText.b form of the odb chosen above is the key looked up among the long
                // paths.
                string text5 = PathText.b(link.odb);
                if (dictionary.ContainsKey(text5))
                {
                    // When found, the long value is split the same way as a normal target and
                    // replaces both odb and oda.
                    string text6 = dictionary[text5];
                    link.odb = PathText.c(text6);
                    link.oda = PathText.b(text6);
                }
            }
        }

        /// <summary>
        /// Collects definedName entries into names, strips a leading '=' from refersTo, and remaps
        /// sheetId through sheetIndexes.
        /// </summary>
        private static void ReadDefinedNames(PullXmlReader reader, System.Collections.Generic.List<DefinedNameInfo> names, System.Collections.Generic.List<int> sheetIndexes, ExternalLink link)
        {
            if (reader.w)
            {
                return;
            }
            // Reading stops at the first node back at the definedNames level, which is its end
            // tag.
            int depth = reader.kym;
            while (reader.d())
            {
                if (reader.kym <= depth)
                {
                    break;
                }
                if (reader.v == System.Xml.XmlNodeType.Element && reader.u == "definedName")
                {
                    DefinedNameInfo info = new DefinedNameInfo();
                    // Attributes are read in a do-while, so the first attribute is handled before
                    // j is called.
                    if (reader.i())
                    {
                        do
                        {
                            string k = reader.k();
                            if (k == "name")
                            {
                                info.a = reader.l();
                            }
                            else
                            {
                                if (k == "refersTo")
                                {
                                    info.c = reader.l();
                                    if (info.c.StartsWith("="))
                                    {
                                        // "=Sheet1!$A$1" becomes "Sheet1!$A$1"; a value without
                                        // '=' is kept as is.
                                        info.c = info.c.Substring(1);
                                    }
                                }
                                else
                                {
                                    if (k == "sheetId")
                                    {
                                        info.b = reader.p();
                                    }
                                }
                            }
                        }
                        while (reader.j());
                    }
                    // A non-negative b is a position in sheetNames. With sheetIndexes [0, -1, 1],
                    // sheetId 2 becomes 1, while sheetId 1 or 5 drops the name. Because
                    // ReadSheetNames fills sheetIndexes, a definedNames element read before
                    // sheetNames drops every sheet-scoped name.
                    if (info.b >= 0)
                    {
                        if (info.b >= sheetIndexes.Count)
                        {
                            continue;
                        }
                        int num = sheetIndexes[info.b];
                        if (num < 0 || num >= link.k.Count)
                        {
                            continue;
                        }
                        info.b = num;
                    }
                    names.Add(info);
                }
            }
        }

        /// <summary>
        /// Adds a DefinedName for each collected entry: workbook-scoped when b is negative,
        /// otherwise scoped to the sheet that link.g returns for b.
        /// </summary>
        private static void ApplyDefinedNames(ExternalLink link, System.Collections.Generic.List<DefinedNameInfo> names)
        {
            // The raw entry list is kept on link.odc as well as being turned into DefinedName
            // objects.
            link.odc = names;
            using (System.Collections.Generic.List<DefinedNameInfo>.Enumerator enumerator = names.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DefinedNameInfo current = enumerator.Current;
                    DefinedName definedName = new DefinedName();
                    // Only the name and refersTo text are copied; the scope is carried by which
                    // collection receives the definition.
                    definedName.l = current.a;
                    definedName.m = current.c;
                    if (current.b < 0)
                    {
                        // When lr reports the name, lp is called with it before the new definition
                        // is added, so entries with the same name are processed in list order.
                        if (!link.j.dn.em.lr(definedName.l))
                        {
                            link.j.dn.em.Add(definedName);
                        }
                        else
                        {
                            link.j.dn.em.lp(definedName.l);
                            link.j.dn.em.Add(definedName);
                        }
                    }
                    else
                    {
                        Worksheet sheet = link.g(current.b, false);
                        // Entries for which link.g returns no sheet are skipped.
                        if (sheet != null)
                        {
                            if (!sheet.Layout.em.lr(definedName.l))
                            {
                                sheet.Layout.em.Add(definedName);
                            }
                            else
                            {
                                sheet.Layout.em.lp(definedName.l);
                                sheet.Layout.em.Add(definedName);
                            }
                        }
                    }
                }
            }
        }
    }
}
