using System;
using System.Linq;
using System.Text;
#if WINDOWS
#endif


namespace GrapeCity.Documents.Excel
{
    static class DocumentPropertiesWriter
    {
        internal const string CorePropertiesPrefix = "cp";
        internal const string DublinCorePrefix = "dc";
        internal const string DublinCoreTermsPrefix = "dcterms";
        internal const string DublinCoreTypePrefix = "dcmitype";
        internal const string SchemaInstancePrefix = "xsi";
        internal const string CustomPropertyFormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}";


        internal static void WriteDocumentProperties(IPackage package, SpreadsheetDocument document)
        {
            if (document.BuiltInDocumentProperties.Count > 0)
            {
                // 写入 docProps/app.xml
                IPackageEntry appEntry = package.OpenEntry("docProps/app.xml");
                var settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = new UTF8Encoding();

                using (var appStream = appEntry.Open())
                using (var appWriter = System.Xml.XmlWriter.Create(appStream, settings))
                {
                    appWriter.WriteStartDocument(true);
                    appWriter.WriteStartElement("Properties", "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties");
                    appWriter.WriteAttributeString("xmlns", "vt", null, "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");
                    
                    if (!string.IsNullOrEmpty(document.Category))
                        appWriter.WriteElementString("Template", document.Category);

                    if (document.MajorVersion > 0)
                        appWriter.WriteElementString("TotalTime", document.MajorVersion.ToString());

                    if (document.MinorVersion > 0)
                        appWriter.WriteElementString("Pages", document.MinorVersion.ToString());

                    if (document.BuildNumber > 0)
                        appWriter.WriteElementString("Words", document.BuildNumber.ToString());

                    if (document.LanguageId > 0)
                        appWriter.WriteElementString("Characters", document.LanguageId.ToString());

                    if (!string.IsNullOrEmpty(document.Keywords))
                        appWriter.WriteElementString("Application", document.Keywords);

                    appWriter.WriteElementString("DocSecurity", document.PageCount.ToString());

                    if (!string.IsNullOrEmpty(document.Format))
                        appWriter.WriteElementString("PresentationFormat", document.Format);

                    if (document.WordCount > 0)
                        appWriter.WriteElementString("Lines", document.WordCount.ToString());

                    if (document.Paragraphs > 0)
                        appWriter.WriteElementString("Paragraphs", document.Paragraphs.ToString());

                    if (document.LineCount > 0)
                        appWriter.WriteElementString("Slides", document.LineCount.ToString());

                    if (document.CharCount > 0)
                        appWriter.WriteElementString("Notes", document.CharCount.ToString());

                    if (document.SlideCount > 0)
                        appWriter.WriteElementString("HiddenSlides", document.SlideCount.ToString());

                    if (document.NoteCount > 0)
                        appWriter.WriteElementString("MMClips", document.NoteCount.ToString());

                    appWriter.WriteElementString("ScaleCrop", document.HiddenSlides ? "true" : "false");

                    appWriter.WriteStartElement("HeadingPairs");
                    appWriter.WriteStartElement("vt", "vector", null);
                    INameCollection names = document.CellMap.ek;
                    appWriter.WriteAttributeString("size", names.Count > 0 ? "4" : "2");
                    appWriter.WriteAttributeString("baseType", "variant");

                    appWriter.WriteStartElement("vt", "variant", null);
                    appWriter.WriteElementString("vt", "lpstr", null, "Worksheets");
                    appWriter.WriteEndElement();

                    appWriter.WriteStartElement("vt", "variant", null);
                    appWriter.WriteElementString("vt", "i4", null, document.Worksheets2.Count.ToString());
                    appWriter.WriteEndElement();

                    if (names.Count > 0)
                    {
                        appWriter.WriteStartElement("vt", "variant", null);
                        appWriter.WriteElementString("vt", "lpstr", null, "Named Ranges");
                        appWriter.WriteEndElement();

                        appWriter.WriteStartElement("vt", "variant", null);
                        appWriter.WriteElementString("vt", "i4", null, names.Count.ToString());
                        appWriter.WriteEndElement();
                    }

                    appWriter.WriteEndElement();

                    appWriter.WriteEndElement();


                    appWriter.WriteStartElement("TitlesOfParts");

                    appWriter.WriteStartElement("vt", "vector", null);
                    appWriter.WriteAttributeString("size", (document.Worksheets2.Count + names.Count).ToString());
                    appWriter.WriteAttributeString("baseType", "lpstr");

                    foreach (Worksheet2 sheet in document.Worksheets2)
                    {
                        appWriter.WriteElementString("vt", "lpstr", null, XmlEscaping.EscapeInvalidChars(sheet.Name));
                    }

                    foreach (CellFormat5 name in names)
                    {
                        appWriter.WriteElementString("vt", "lpstr", null, name.FontName);
                    }

                    appWriter.WriteEndElement();
                    appWriter.WriteEndElement();

                    if (!string.IsNullOrEmpty(document.Manager))
                        appWriter.WriteElementString("Manager", document.Manager);
                    
                    if (!string.IsNullOrEmpty(document.Company))
                        appWriter.WriteElementString("Company", document.Company);
                    
                    appWriter.WriteElementString("LinksUpToDate", document.LinksUpToDate ? "true" : "false");

                    if (document.Flags > 0)
                        appWriter.WriteElementString("CharactersWithSpaces", document.Flags.ToString());
                    
                    appWriter.WriteElementString("SharedDoc", document.IsTemplate ? "true" : "false");
                    
                    if (!string.IsNullOrEmpty(document.HyperlinkBase))
                        appWriter.WriteElementString("HyperlinkBase", document.HyperlinkBase);
                    
                    appWriter.WriteElementString("HyperlinksChanged", document.HasPictures ? "true" : "false");
                    
                    if (!string.IsNullOrEmpty(document.ContentStatus))
                        appWriter.WriteElementString("AppVersion", document.ContentStatus);


                    appWriter.WriteEndDocument();
                }


                IPackageEntry coreEntry = package.OpenEntry("docProps/core.xml");
                settings = new System.Xml.XmlWriterSettings();
                settings.Encoding = new UTF8Encoding();

                using (var coreStream = coreEntry.Open())
                using (var coreWriter = System.Xml.XmlWriter.Create(coreStream, settings))
                {
                    coreWriter.WriteStartDocument(true);

                    coreWriter.WriteStartElement("cp", "coreProperties", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties");

                    coreWriter.WriteAttributeString("xmlns", DublinCorePrefix, null, "http://purl.org/dc/elements/1.1/");
                    coreWriter.WriteAttributeString("xmlns", DublinCoreTermsPrefix, null, "http://purl.org/dc/terms/");
                    coreWriter.WriteAttributeString("xmlns", DublinCoreTypePrefix, null, "http://purl.org/dc/dcmitype/");
                    coreWriter.WriteAttributeString("xmlns", SchemaInstancePrefix, null, "http://www.w3.org/2001/XMLSchema-instance");

                    if (!string.IsNullOrEmpty(document.Title))
                        coreWriter.WriteElementString(DublinCorePrefix, "title", null, document.Title);

                    if (!string.IsNullOrEmpty(document.Subject))
                        coreWriter.WriteElementString(DublinCorePrefix, "subject", null, document.Subject);

                    if (!string.IsNullOrEmpty(document.Location))
                        coreWriter.WriteElementString(DublinCorePrefix, "creator", null, document.Location);

                    if (!string.IsNullOrEmpty(document.Author))
                        coreWriter.WriteElementString("cp", "keywords", null, document.Author);

                    if (!string.IsNullOrEmpty(document.Comments))
                        coreWriter.WriteElementString(DublinCorePrefix, "description", null, document.Comments);

                    if (!string.IsNullOrEmpty(document.LastSavedBy))
                        coreWriter.WriteElementString("cp", "lastModifiedBy", null, document.LastSavedBy);

                    if (!string.IsNullOrEmpty(document.RevisionText))
                        coreWriter.WriteElementString("cp", "revision", null, document.RevisionText);

                    if (document.CreatedDate != DateTime.MinValue)
                        coreWriter.WriteElementString("cp", "lastPrinted", null, document.CreatedDate.ToUniversalTime().ToString("s") + "Z");

                    if (document.ModifiedDate != DateTime.MinValue)
                    {
                        coreWriter.WriteStartElement(DublinCoreTermsPrefix, "created", null);
                        coreWriter.WriteAttributeString(SchemaInstancePrefix, "type", null, "dcterms:W3CDTF");
                        coreWriter.WriteValue(document.ModifiedDate.ToUniversalTime().ToString("s") + "Z");
                        coreWriter.WriteEndElement();
                    }

                    if (document.PrintedDate != DateTime.MinValue)
                    {
                        coreWriter.WriteStartElement(DublinCoreTermsPrefix, "modified", null);
                        coreWriter.WriteAttributeString(SchemaInstancePrefix, "type", null, "dcterms:W3CDTF");
                        coreWriter.WriteValue(document.PrintedDate.ToUniversalTime().ToString("s") + "Z");
                        coreWriter.WriteEndElement();
                    }

                    if (!string.IsNullOrEmpty(document.TemplateName))
                        coreWriter.WriteElementString("cp", "category", null, document.TemplateName);

                    if (!string.IsNullOrEmpty(document.AppName))
                        coreWriter.WriteElementString("cp", "contentType", null, document.AppName);

                    if (!string.IsNullOrEmpty(document.DocumentStatus))
                        coreWriter.WriteElementString("cp", "contentStatus", null, document.DocumentStatus);

                    if (!string.IsNullOrEmpty(document.LanguageName))
                        coreWriter.WriteElementString(DublinCorePrefix, "language", null, document.LanguageName);

                    if (!string.IsNullOrEmpty(document.DocumentVersion))
                        coreWriter.WriteElementString("cp", "version", null, document.DocumentVersion);

                    coreWriter.WriteEndDocument();
                }
            }
            // BuiltInDocumentProperties

            // CustomDocumentProperties
            if (document.CustomDocumentProperties.Count > 0)
            {
                IPackageEntry customEntry = package.OpenEntry("docProps/custom.xml");
                System.Xml.XmlWriterSettings customSettings = new System.Xml.XmlWriterSettings();
                customSettings.Encoding = new UTF8Encoding();

                using (var customStream = customEntry.Open())
                using (var customWriter = System.Xml.XmlWriter.Create(customStream, customSettings))
                {
                    customWriter.WriteStartDocument(true);

                    customWriter.WriteStartElement("Properties", "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties");
                    customWriter.WriteAttributeString("xmlns", "vt", null, "http://schemas.openxmlformats.org/officeDocument/2006/docPropsVTypes");


                    int pid = 2;
                    foreach (EmbeddedObjectInfo property in document.CustomDocumentProperties)
                    {
                        if (property.Data == null)
                            continue;

                        customWriter.WriteStartElement("property");

                        customWriter.WriteAttributeString("fmtid", property.Label ?? CustomPropertyFormatId);
                        customWriter.WriteAttributeString("pid", pid.ToString());
                        pid++;

                        customWriter.WriteAttributeString("name", property.ProgId);

                        if (property.IsLinked)
                        {
                            customWriter.WriteAttributeString("linkTarget", property.Path);
                        }

                        switch (property.Storage)
                        {
                            case PropertyValueType.Int32:
                                customWriter.WriteElementString("vt", "i4", null, ((int)property.Data).ToString());
                                break;
                            case PropertyValueType.Boolean:
                                customWriter.WriteElementString("vt", "bool", null, (bool)property.Data ? "true" : "false");
                                break;
                            case PropertyValueType.DateTime:
                                customWriter.WriteElementString("vt", "filetime", null, ((DateTime)property.Data).ToString("s") + "Z");
                                break;
                            case PropertyValueType.String:
                                customWriter.WriteElementString("vt", "lpwstr", null, (string)property.Data);
                                break;
                            case PropertyValueType.Double:
                                customWriter.WriteElementString("vt", "r8", null, ((double)property.Data).ToString(System.Globalization.CultureInfo.InvariantCulture));
                                break;
                        }

                        customWriter.WriteEndElement();
                    }

                    customWriter.WriteEndDocument();
                }
            }
            // CustomDocumentProperties
        }
    }
}
