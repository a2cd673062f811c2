/*
 * Builds [Content_Types].xml by walking the document model. It writes one Default element per file
 * extension and one Override element per individual part. A first pass over the sheets decides
 * whether the vml extension is needed. Then come the Defaults, and after them the Overrides in a
 * fixed sequence, starting with the workbook and sheets. Most part numbers come from counters that
 * advance only when a part exists, so each counter must follow the same rule the matching part
 * writer uses to name its files; otherwise an Override names a part that is not in the package.
 */
namespace GrapeCity.Documents.Excel;

using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using GrapeCity.Documents.Excel.Core;

internal static class ContentTypesWriter
{
    internal static void WriteContentTypes(IPackage package, SpreadsheetDocument document, SaveFileFormat format, bool hasSharedStrings, DrawingPartWriter.ExportContext exportContext, RichValueParts.PartSelection richValueParts)
    {
        // Set when any sheet has legacy or threaded comments, a non-null Footer, a drawing context
        // from either source, hidden shapes, or a non-empty list reached through Pictures. The
        // loop stops at the first such sheet, since one is enough to need the vml Default.
        bool needsVml = false;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            LegacyCommentsSheet comments = sheet.CellComments;
            CommentsSheet threadedComments = sheet.Sparklines;
            IPageSetup2 pageSetup = sheet.PrintSetup;
            IDrawingSheet drawingSheet = sheet.Extents;
            IHasDrawingContext drawingHost = sheet.Pivots;
            GrapeCity.Documents.Excel.Drawing.DrawingLayout pictures = sheet.Pictures;
            if (comments.Comments.g.Count > 0 || threadedComments.Count > 0 || pageSetup.Footer != null || drawingSheet.DrawingContext != null || drawingHost.DrawingContext != null || sheet.Shapes.HasHiddenShapes || pictures.aex.e.Count > 0)
            {
                needsVml = true;
                break;
            }
        }
        IPackageEntry entry = package.OpenEntry("[Content_Types].xml");
        XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
        xmlWriterSettings.Encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
        using System.IO.Stream output = entry.Open();
        using XmlWriter xmlWriter = XmlWriter.Create(output, xmlWriterSettings);
        xmlWriter.WriteStartDocument(standalone: true);
        xmlWriter.WriteStartElement("Types", "http://schemas.openxmlformats.org/package/2006/content-types");
        // The bin Default depends on ExternalLinkBlobs being non-empty and carries the
        // printerSettings type, so any .bin part without its own Override takes that type.
        if (document.ExternalLinkBlobs.Count > 0)
        {
            ContentTypesWriter.WriteDefaultElement(xmlWriter, "bin", "application/vnd.openxmlformats-officedocument.spreadsheetml.printerSettings");
        }
        // emf, tiff and ico get explicit MIME types. Any other registered format uses image/ plus
        // its enum name, so a format named png maps to image/png.
        foreach (ImageFormat2 imageFormat in ImageCache.RegisteredImages)
        {
            if (imageFormat == ImageFormat2.emf)
            {
                ContentTypesWriter.WriteDefaultElement(xmlWriter, imageFormat.ToString(), "image/x-emf");
            }
            else if (imageFormat == ImageFormat2.tiff)
            {
                ContentTypesWriter.WriteDefaultElement(xmlWriter, imageFormat.ToString(), "image/tiff");
            }
            else if (imageFormat == ImageFormat2.ico)
            {
                ContentTypesWriter.WriteDefaultElement(xmlWriter, imageFormat.ToString(), "image/x-icon");
            }
            else
            {
                ContentTypesWriter.WriteDefaultElement(xmlWriter, imageFormat.ToString(), "image/" + imageFormat.ToString());
            }
        }
        // The rels and xml Defaults are always written; rels covers every relationships part in
        // the package.
        ContentTypesWriter.WriteDefaultElement(xmlWriter, "rels", "application/vnd.openxmlformats-package.relationships+xml");
        if (needsVml)
        {
            ContentTypesWriter.WriteDefaultElement(xmlWriter, "vml", "application/vnd.openxmlformats-officedocument.vmlDrawing");
        }
        ContentTypesWriter.WriteDefaultElement(xmlWriter, "xml", "application/xml");
        if (document.a())
        {
            ContentTypesWriter.WriteDefaultElement(xmlWriter, "data", "application/vnd.openxmlformats-officedocument.model+data");
        }
        // Embedded objects that are not .bin are typed here by extension; the .bin ones get their
        // own Overrides later, in WriteOleObjectOverrides.
        if (document.m != null)
        {
            ContentTypesWriter.WriteEmbeddedDefaults(document, xmlWriter);
        }
        // Only Xlsm, Xlsx and Xltx produce a workbook Override; any other format value writes
        // none.
        switch (format)
        {
            case SaveFileFormat.Xlsm:
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/workbook.xml", "application/vnd.ms-excel.sheet.macroEnabled.main+xml");
                break;
            case SaveFileFormat.Xlsx:
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
                break;
            case SaveFileFormat.Xltx:
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml");
                break;
        }
        // Worksheets and chartsheets have separate counters, and a sheet with IsProtected set is
        // skipped without taking a number. For the sheets normal, IsSelected, normal, this writes
        // worksheets sheet1 and sheet2 and chartsheets sheet1.
        int worksheetIndex = 1;
        int chartsheetIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            if (sheet.IsProtected)
            {
                continue;
            }
            if (sheet.IsSelected)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/chartsheets/sheet" + chartsheetIndex++ + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.chartsheet+xml");
            }
            else
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/worksheets/sheet" + worksheetIndex++ + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
            }
        }
        // External link parts are numbered 1 to Count with no gaps.
        for (int i = 1; i <= document.ExternalReferences.Count; i++)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/externalLinks/externalLink" + i + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.externalLink+xml");
        }
        // cacheRecordsIndex advances for every cache even when no records part is written, so it
        // always equals the definition number. The third cache therefore writes
        // pivotCacheDefinition3 and, if any, pivotCacheRecords3 or richPivotRecords3.
        int cacheDefinitionIndex = 1;
        int cacheRecordsIndex = 1;
        foreach (PivotCache2 pivotCache in document.Styles.CachesToSave)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/pivotCache/pivotCacheDefinition" + cacheDefinitionIndex + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheDefinition+xml");
            cacheDefinitionIndex++;
            // A plain records part needs lnw to be true and Groups2 to be null, while a non-null
            // Groups2 selects the rich records part instead, so at most one of the two is written
            // per cache.
            if (pivotCache.lnw && pivotCache.PrivateData.Groups2 == null)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/pivotCache/pivotCacheRecords" + cacheRecordsIndex + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotCacheRecords+xml");
            }
            if (pivotCache.PrivateData.Groups2 != null)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/pivotCache/richPivotRecords" + cacheRecordsIndex + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.richPivotRecords+xml");
            }
            cacheRecordsIndex++;
        }
        // Slicer caches here, and timeline caches below, are numbered from 1 up to the count of
        // their collections.
        for (int j = 1; j <= document.Charts.pv.Count; j++)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/slicerCaches/slicerCache" + j + ".xml", "application/vnd.ms-excel.slicerCache+xml");
        }
        for (int k = 1; k <= document.Pictures.qe.Count; k++)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/timelineCaches/timelineCache" + k + ".xml", "application/vnd.ms-excel.timelineCache+xml");
        }
        // One slicer part is written per sheet with entries in Outlines.qa, and the counter runs
        // on across sheets.
        int slicerIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            if (sheet.Outlines.qa.Count <= 0)
            {
                continue;
            }
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/slicers/slicer" + slicerIndex + ".xml", "application/vnd.ms-excel.slicer+xml");
            slicerIndex++;
            bool hasPivotSlicer = false;
            bool hasTableSlicer = false;
            // Each slicer's cache is looked up by CacheName. A cache with a Table counts as a
            // table slicer; otherwise, one with at least one entry in Tables counts as a pivot
            // slicer. A cache that is missing or of another type counts as neither.
            foreach (Slicer3 slicer in sheet.Outlines.qa)
            {
                if (sheet.Book.Charts.pv[slicer.CacheName] is SlicerCache3 slicerCache)
                {
                    if (slicerCache.Table != null)
                    {
                        hasTableSlicer = true;
                    }
                    else if (slicerCache.Tables != null && slicerCache.Tables.Count > 0)
                    {
                        hasPivotSlicer = true;
                    }
                }
            }
            // A sheet mixing both kinds gets a second slicer part. With sheet A mixed and sheet B
            // not, A takes slicer1 and slicer2 and B takes slicer3.
            if (hasPivotSlicer && hasTableSlicer)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/slicers/slicer" + slicerIndex + ".xml", "application/vnd.ms-excel.slicer+xml");
                slicerIndex++;
            }
        }
        int timelineIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            // Each sheet with entries in Merges.qj gets one timeline part, numbered over those
            // sheets only.
            if (sheet.Merges.qj.Count > 0)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/timelines/timeline" + timelineIndex + ".xml", "application/vnd.ms-excel.timeline+xml");
                timelineIndex++;
            }
        }
        ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/theme/theme1.xml", "application/vnd.openxmlformats-officedocument.theme+xml");
        ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/styles.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml");
        // metadata.xml is listed only when Renderer is non-null.
        if (document.Renderer != null)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/metadata.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheetMetadata+xml");
        }
        ValueTable valueTable = document.Protection.u;
        // The three core rich value parts are listed together when RowRecords is non-empty. Each
        // rich data part below has its own condition and can appear without them.
        if (valueTable != null && valueTable.RowRecords != null && valueTable.RowRecords.Count > 0)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdrichvalue.xml", "application/vnd.ms-excel.rdrichvalue+xml");
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdrichvaluestructure.xml", "application/vnd.ms-excel.rdrichvaluestructure+xml");
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdRichValueTypes.xml", "application/vnd.ms-excel.rdrichvaluetypes+xml");
        }
        // When richValueParts is null, neither the web image part nor the relationship part is
        // listed.
        if (richValueParts != null && richValueParts.WritesWebImages())
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdRichValueWebImage.xml", "application/vnd.ms-excel.rdrichvaluewebimage+xml");
        }
        if (richValueParts != null && richValueParts.WritesRelationships())
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/richValueRel.xml", "application/vnd.ms-excel.richvaluerel+xml");
        }
        if (valueTable != null && valueTable.ExtensionGroups != null && valueTable.ExtensionGroups.Count > 0)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdarray.xml", "application/vnd.ms-excel.rdarray+xml");
        }
        if (valueTable != null && valueTable.OtherItems != null && valueTable.OtherItems.Count > 0)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdsupportingpropertybagstructure.xml", "application/vnd.ms-excel.rdsupportingpropertybagstructure+xml");
        }
        // The supporting property bag part is listed when either ItemLists or MetaEntries has
        // entries.
        if (valueTable != null && (valueTable.ItemLists != null && valueTable.ItemLists.Count > 0 || valueTable.MetaEntries != null && valueTable.MetaEntries.Count > 0))
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/richData/rdsupportingpropertybag.xml", "application/vnd.ms-excel.rdsupportingpropertybag+xml");
        }
        if (document.Events.sr.aqa())
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/featurePropertyBag/featurePropertyBag.xml", "application/vnd.ms-excel.featurepropertybag+xml");
        }
        // The caller decides through hasSharedStrings whether the shared strings part is listed.
        if (hasSharedStrings)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/sharedStrings.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml");
        }
        // Pivot tables are numbered across all sheets in sheet order, one per entry in
        // Conditions.Tables.
        int pivotTableIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            foreach (PivotTableModel pivotTable in sheet.Conditions.Tables)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/pivotTables/pivotTable" + pivotTableIndex + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.pivotTable+xml");
                pivotTableIndex++;
            }
        }
        // Every table takes the next table number. A query table part is added only for a table
        // with RawPartData, and it uses its own counter, so table3 can pair with queryTable1.
        int tableIndex = 1;
        int queryTableIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in sheet.Tables.Tables)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/tables/table" + tableIndex++ + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.table+xml");
                if (table.RawPartData != null)
                {
                    ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/queryTables/queryTable" + queryTableIndex++ + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.queryTable+xml");
                }
            }
        }
        // Comments parts are numbered over the sheets that have legacy comments or threads, so a
        // sheet with neither takes no number.
        int commentsIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            if (sheet.CellComments.Comments.g.Count > 0 || sheet.Sparklines.Count > 0)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/comments" + commentsIndex++ + ".xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.comments+xml");
            }
        }
        // Threaded comment parts use a separate counter over sheets with threads, so a sheet with
        // only legacy comments advances the comments number but not this one.
        int threadedCommentsIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            if (sheet.Sparklines.Count > 0)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/threadedComments/threadedComment" + threadedCommentsIndex++ + ".xml", "application/vnd.ms-excel.threadedcomments+xml");
            }
        }
        // A single person part is listed when the Names collection under ObjectModel has items.
        if (document.ObjectModel.Names.Items.Count > 0)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/persons/person.xml", "application/vnd.ms-excel.person+xml");
        }
        // A slash is put in front of each collected entry, because the PartName values in this
        // part are absolute paths.
        string[] drawings = exportContext.f.ToArray();
        for (int l = 0; l < drawings.Length; l++)
        {
            string drawing = drawings[l];
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + drawing, "application/vnd.openxmlformats-officedocument.drawing+xml");
        }
        string[] charts = exportContext.g.ToArray();
        for (int i = 0; i < charts.Length; i++)
        {
            string chart = charts[i];
            // The test is a case-sensitive substring match anywhere in the path, so chartEx1.xml
            // gets the chartex type and chart1.xml gets the standard chart type.
            if (chart.Contains("Ex"))
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + chart, "application/vnd.ms-office.chartex+xml");
            }
            else
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + chart, "application/vnd.openxmlformats-officedocument.drawingml.chart+xml");
            }
        }
        string[] chartStyles = exportContext.h.ToArray();
        for (int i = 0; i < chartStyles.Length; i++)
        {
            string chartStyle = chartStyles[i];
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + chartStyle, "application/vnd.ms-office.chartstyle+xml");
        }
        string[] chartColorStyles = exportContext.i.ToArray();
        for (int i = 0; i < chartColorStyles.Length; i++)
        {
            string chartColorStyle = chartColorStyles[i];
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + chartColorStyle, "application/vnd.ms-office.chartcolorstyle+xml");
        }
        string[] chartShapes = exportContext.j.ToArray();
        for (int i = 0; i < chartShapes.Length; i++)
        {
            string chartShape = chartShapes[i];
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + chartShape, "application/vnd.openxmlformats-officedocument.drawingml.chartshapes+xml");
        }
        // Uses the same condition as ConnectionsWriter, which writes the part only when
        // ConnectionsXml is non-null.
        if (document.ConnectionsXml != null)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/connections.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.connections+xml");
        }
        // One customProperty bin is listed per entry in each sheet's ImageData, numbered without a
        // break across sheets.
        int customPropertyIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            for (int m = 0; m < sheet.ImageData.Count; m++)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/customProperty" + customPropertyIndex + ".bin", "application/vnd.openxmlformats-officedocument.spreadsheetml.customProperty");
                customPropertyIndex++;
            }
        }
        // customXml itemProps parts are numbered from 1 up to the count of ExternalLinkCache.
        for (int n = 0; n < document.ExternalLinkCache.Count; n++)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/customXml/itemProps" + (n + 1) + ".xml", "application/vnd.openxmlformats-officedocument.customXmlProperties+xml");
        }
        // Each key is written after a slash as the part name; keys from l take the binary activeX
        // type, and keys from j take the activeX+xml type.
        if (document.l != null)
        {
            foreach (KeyValuePair<string, byte[]> keyValuePair in document.l)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + keyValuePair.Key, "application/vnd.ms-office.activeX");
            }
        }
        if (document.j != null)
        {
            foreach (KeyValuePair<string, byte[]> keyValuePair2 in document.j)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/" + keyValuePair2.Key, "application/vnd.ms-office.activeX+xml");
            }
        }
        int controlIndex = 1;
        foreach (Worksheet2 sheet in document.Worksheets2)
        {
            foreach (GrapeCity.Documents.Excel.Forms.FormControlState control in sheet.Extents.FormControls)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/ctrlProps/ctrlProp" + controlIndex++ + ".xml", "application/vnd.ms-excel.controlproperties+xml");
            }
        }
        // VBA project and signature parts are listed only for Xlsm, even when their data is
        // present while saving in another format.
        if (format == SaveFileFormat.Xlsm)
        {
            if (document.o != null)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/vbaProject.bin", "application/vnd.ms-office.vbaProject");
            }
            if (document.p != null)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/vbaProjectSignature.bin", "application/vnd.ms-office.vbaProjectSignature");
            }
            if (document.q != null)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/vbaProjectSignatureAgile.bin", "application/vnd.ms-office.vbaProjectSignatureAgile");
            }
            if (document.r != null)
            {
                ContentTypesWriter.WriteOverrideElement(xmlWriter, "/xl/vbaProjectSignatureV3.bin", "application/vnd.ms-office.vbaProjectSignatureV3");
            }
        }
        // Only .bin keys get OLE Overrides; keys with any other ending were handled by extension
        // in WriteEmbeddedDefaults.
        if (document.m != null)
        {
            ContentTypesWriter.WriteOleObjectOverrides(document, xmlWriter);
        }
        // core.xml and app.xml are listed together, and both depend on BuiltInDocumentProperties
        // being non-empty.
        if (document.BuiltInDocumentProperties.Count > 0)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/docProps/core.xml", "application/vnd.openxmlformats-package.core-properties+xml");
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/docProps/app.xml", "application/vnd.openxmlformats-officedocument.extended-properties+xml");
        }
        if (document.CustomDocumentProperties.Count > 0)
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/docProps/custom.xml", "application/vnd.openxmlformats-officedocument.custom-properties+xml");
        }
        NamedBinaryPart attachedToolbars = document.n;
        if (attachedToolbars != null)
        {
            // PartName is used exactly as stored, without a slash added in front.
            ContentTypesWriter.WriteOverrideElement(xmlWriter, attachedToolbars.PartName, "application/vnd.ms-excel.attachedToolbars");
        }
        if (!string.IsNullOrEmpty(document.z))
        {
            ContentTypesWriter.WriteOverrideElement(xmlWriter, "/docMetadata/LabelInfo.xml", "application/vnd.ms-office.classificationlabels+xml");
        }
        // WriteEndDocument also closes the still-open Types element.
        xmlWriter.WriteEndDocument();
    }

    /// <summary>
    /// The suffix test is ordinal and case-sensitive, so a key ending in .BIN is not listed here
    /// and is instead handled by extension in WriteEmbeddedDefaults.
    /// </summary>
    private static void WriteOleObjectOverrides(SpreadsheetDocument document, XmlWriter writer)
    {
        foreach (KeyValuePair<string, byte[]> keyValuePair in document.m)
        {
            string value = "application/vnd.openxmlformats-officedocument.oleObject";
            if (keyValuePair.Key.EndsWith(".bin", System.StringComparison.Ordinal))
            {
                ContentTypesWriter.WriteOverrideElement(writer, "/" + keyValuePair.Key, value);
            }
        }
    }

    /// <summary>
    /// Builds extension Defaults for non-.bin embedded objects. Entries are keyed by the value
    /// PartContentInfo.a returns, so objects sharing a key produce a single Default element. Keys not found in
    /// NamedStyleMap are skipped.
    /// </summary>
    private static void WriteEmbeddedDefaults(SpreadsheetDocument document, XmlWriter writer)
    {
        // Keyed by extension, so several objects with one extension produce a single Default; a
        // later object just sets the same mapping again.
        System.Collections.Generic.Dictionary<string, PartContentInfo> dictionary = new System.Collections.Generic.Dictionary<string, PartContentInfo>();
        System.Collections.Generic.Dictionary<string, PartContentInfo> styleMap = document.NamedStyleMap;
        foreach (KeyValuePair<string, byte[]> keyValuePair in document.m)
        {
            if (keyValuePair.Key.EndsWith(".bin", System.StringComparison.Ordinal))
            {
                continue;
            }
            // The written Extension and ContentType both come from the mapped PartContentInfo, not
            // from the part key itself.
            string text = PartContentInfo.GetExtension(keyValuePair.Key);
            if (styleMap.TryGetValue(text, out var value))
            {
                dictionary[text] = value;
            }
        }
        foreach (PartContentInfo value2 in dictionary.Values)
        {
            ContentTypesWriter.WriteDefaultElement(writer, value2.Extension, value2.ContentType);
        }
    }

    /// <summary>
    /// A Default gives the content type to every part with this extension that has no Override of
    /// its own.
    /// </summary>
    internal static void WriteDefaultElement(XmlWriter writer, string extension, string contentType)
    {
        writer.WriteStartElement("Default");
        writer.WriteAttributeString("Extension", extension);
        writer.WriteAttributeString("ContentType", contentType);
        writer.WriteEndElement();
    }

    /// <summary>
    /// An Override gives the content type of one part, named by its absolute PartName.
    /// </summary>
    internal static void WriteOverrideElement(XmlWriter writer, string partName, string contentType)
    {
        writer.WriteStartElement("Override");
        writer.WriteAttributeString("PartName", partName);
        writer.WriteAttributeString("ContentType", contentType);
        writer.WriteEndElement();
    }
}
