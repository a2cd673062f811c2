/*
 * Serializes the workbook's pivot caches and pivot tables into SpreadsheetML package parts. Each
 * cache gets a definition, a relationships part, and either a plain or a rich records part. Each
 * pivot table gets a table definition and a relationships part. The public writers each walk
 * document.Styles.Caches, or every table of every sheet, in the same order and number parts from
 * 1. That is what keeps part names, relationship targets and r:id values in agreement even though
 * the methods are called separately. Private helpers each emit one element subtree on a shared
 * XmlWriter, mostly writing an attribute only when it differs from a default or sentinel, and some
 * splice in stored raw XML fragments unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal static partial class PivotXmlWriter
    {
        /// <summary>
        /// Writes xl/pivotCache/_rels/pivotCacheDefinition{n}.xml.rels for each cache. The
        /// relationship Ids follow a fixed order that WritePivotCacheDefinitions reproduces by
        /// arithmetic rather than lookup. First comes a plain records link when Groups2 is null,
        /// then one External link per entry of au, then the rich records link last when Groups2 is
        /// set. Example: au holds two entries and Groups2 is set, so the links take rId1 and rId2
        /// and richPivotRecords takes rId3, the same 1 + au.Count the definition writer computes.
        /// </summary>
        public static void WritePivotCacheRelationships(IPackage package, SpreadsheetDocument document)
        {
            // index numbers the definition part and pivotCacheRecordsIndex numbers the records
            // target. Both start at 1 and step together once per cache, so the records target for
            // the n-th cache is always pivotCacheRecords{n}.xml or richPivotRecords{n}.xml,
            // matching the names the records writers use.
            var index = 1;
            var pivotCacheRecordsIndex = 1;

            // UTF-8 without a byte order mark; one settings object serves every part written in
            // the loop.
            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = new UTF8Encoding(false);

            foreach (var pivotCache in document.Styles.Caches)
            {
                // rid restarts at 1 for each cache because relationship Ids only have to be unique
                // within one .rels part.
                int rid = 1;

                var path = $"xl/pivotCache/_rels/pivotCacheDefinition{index}.xml.rels";
                // The entry path is relative to the package root. The Targets written below are
                // relative to the folder of the definition part (xl/pivotCache), which is why they
                // carry no directory and resolve to the same files the records writers create.
                var part = package.OpenEntry(path);
                using (var stream = part.Open())
                {
                    // The writer is nested inside the stream's using block, so it is disposed
                    // first and flushes its buffered output into the entry before the entry's
                    // stream closes.
                    using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                    {
                        // Emits the XML declaration with standalone="yes".
                        xmlWriter.WriteStartDocument(true);

                        xmlWriter.WriteStartElement("Relationships",
                            "http://schemas.openxmlformats.org/package/2006/relationships");

                        // A non-null Groups2 selects the rich records form. It decides which
                        // records relationship is written here, whether the definition carries a
                        // root r:id, and which of the two records parts exists.
                        bool richPivotRecordsAdded = pivotCache.PrivateData.Groups2 != null;

                        if (!richPivotRecordsAdded)
                        {
                            // The post-increment makes this rId1 whenever it is written, which is
                            // the Id WritePivotCacheDefinitions hard-codes for the definition's
                            // root r:id.
                            RelationshipWriter.WriteRelationship(xmlWriter, "rId" + rid++,
                                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheRecords",
                                $"pivotCacheRecords{pivotCacheRecordsIndex}.xml", null);
                        }

                        // Each entry of au is written as-is as an External target. These entries
                        // take the Ids after the records link, for example rId2 and rId3 when the
                        // plain link took rId1.
                        foreach (var externalLink in pivotCache.au)
                        {
                            RelationshipWriter.WriteRelationship(xmlWriter, "rId" + rid++,
                                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath",
                                externalLink,
                                "External");
                        }

                        // Written after the external links, so its Id is always rId(1 + au.Count).
                        // WritePivotCacheDefinitions recomputes that Id and passes it to the
                        // richInfo extension written by WriteExtLst.
                        if (richPivotRecordsAdded)
                        {
                            RelationshipWriter.WriteRelationship(xmlWriter, "rId" + rid++,
                                "http://schemas.openxmlformats.org/officeDocument/2006/relationships/richPivotRecords",
                                $"richPivotRecords{pivotCacheRecordsIndex}.xml", null);
                        }

                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndDocument();
                    }
                }

                // Both counters advance for every cache, so part numbers stay tied to the cache's
                // position in Caches.
                index++;
                pivotCacheRecordsIndex++;
            }
        }

        /// <summary>
        /// Writes xl/pivotCache/pivotCacheDefinition{n}.xml for each cache. XmlWriter throws if an
        /// attribute is added after an element has content, so every root attribute is written
        /// before cacheSource starts. The children follow in a fixed sequence: cacheSource and
        /// cacheFields always, then each optional collection only when non-empty, then the
        /// extension list, which is always written. The root r:id and the richInfo r:id depend on
        /// the relationship order set by WritePivotCacheRelationships.
        /// </summary>
        public static void WritePivotCacheDefinitions(IPackage package, SpreadsheetDocument document)
        {
            var index = 1;

            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = new UTF8Encoding(false);

            foreach (var pivotCache in document.Styles.Caches)
            {
                // Same 1-based index as the relationships part, so
                // pivotCacheDefinition{n}.xml.rels belongs to this file.
                var path = $"xl/pivotCache/pivotCacheDefinition{index}.xml";

                var part = package.OpenEntry(path);

                using (var stream = part.Open())
                {
                    using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                    {
                        xmlWriter.WriteStartDocument(true);

                        xmlWriter.WriteStartElement("pivotCacheDefinition",
                            "http://schemas.openxmlformats.org/spreadsheetml/2006/main");

                        // Declares the r prefix used later by r:id on the root, on worksheetSource
                        // and on rangeSet. WriteAttributeString with the xmlns prefix emits a
                        // namespace declaration rather than an ordinary attribute.
                        xmlWriter.WriteAttributeString("xmlns", "r", null,
                            "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                        // The mc and xr declarations appear only when lob is set, the same
                        // condition that guards xr:uid below. mc:Ignorable="xr" lets readers that
                        // don't know the xr namespace skip that attribute instead of rejecting the
                        // file.
                        if (pivotCache.lob != null)
                        {
                            xmlWriter.WriteAttributeString("xmlns", "mc", null, "http://schemas.openxmlformats.org/markup-compatibility/2006");
                            xmlWriter.WriteAttributeString("xmlns", "xr", null, "http://schemas.microsoft.com/office/spreadsheetml/2014/revision");
                            xmlWriter.WriteAttributeString("mc", "Ignorable", null, "xr");
                        }

                        // r:id points at rId1, the plain records relationship, which the
                        // relationships writer emits under exactly this condition. With rich
                        // records, the link goes into the extension list instead.
                        if (pivotCache.PrivateData.Groups2 == null)
                        {
                            xmlWriter.WriteAttributeString("r", "id", null, "rId1");
                        }

                        // Flags here are written only in their non-default form. A true SaveData
                        // or EnableRefresh adds nothing, and neither does a false BackgroundQuery.
                        if (!pivotCache.SaveData)
                        {
                            xmlWriter.WriteAttributeString("saveData", "0");
                        }

                        // refreshedBy and refreshedDate are always written; the date goes out as a
                        // number formatted through FormatContext.Invariant.
                        xmlWriter.WriteAttributeString("refreshedBy", pivotCache.RefreshedBy);
                        xmlWriter.WriteAttributeString("refreshedDate", pivotCache.RefreshedDate.ToString(FormatContext.Invariant));

                        if (pivotCache.BackgroundQuery)
                        {
                            xmlWriter.WriteAttributeString("backgroundQuery", "1");
                        }

                        // createdVersion and refreshedVersion are unconditional, unlike
                        // minRefreshableVersion below, which is checked against createdVersion.
                        xmlWriter.WriteAttributeString("createdVersion", pivotCache.CreatedVersion.ToString(FormatContext.Invariant));
                        xmlWriter.WriteAttributeString("refreshedVersion", pivotCache.RefreshedVersion.ToString(FormatContext.Invariant));

                        if (!pivotCache.EnableRefresh)
                        {
                            xmlWriter.WriteAttributeString("enableRefresh", "0");
                        }

                        if (pivotCache.IsInvalid)
                        {
                            xmlWriter.WriteAttributeString("invalid", "1");
                        }

                        // minRefreshableVersion is kept only in the range 1..CreatedVersion.
                        // Example: CreatedVersion 6 with MinRefreshableVersion 3 writes 3, while a
                        // value of 0 or 8 writes nothing.
                        if (pivotCache.MinRefreshableVersion > 0 && pivotCache.MinRefreshableVersion <= pivotCache.CreatedVersion)
                        {
                            xmlWriter.WriteAttributeString("minRefreshableVersion", pivotCache.MinRefreshableVersion.ToString(FormatContext.Invariant));
                        }

                        // missingItemsLimit is written only when positive, so zero and negative
                        // values leave it out.
                        if (pivotCache.MissingItemsLimit > 0)
                        {
                            xmlWriter.WriteAttributeString("missingItemsLimit", pivotCache.MissingItemsLimit.ToString(FormatContext.Invariant));
                        }

                        if (pivotCache.OptimizeMemory)
                        {
                            xmlWriter.WriteAttributeString("optimizeMemory", "1");
                        }

                        // recordCount comes from GetRecordCount, which falls back to the rich
                        // record count when there are no plain records.
                        xmlWriter.WriteAttributeString("recordCount", GetRecordCount(pivotCache).ToString(FormatContext.Invariant));

                        // xr:uid relies on the xr prefix declared above under the same lob check;
                        // without that declaration the prefix would be unbound.
                        if (pivotCache.lob != null)
                        {
                            xmlWriter.WriteAttributeString("xr", "uid", null, pivotCache.lob);
                        }

                        if (pivotCache.RefreshOnLoad)
                        {
                            xmlWriter.WriteAttributeString("refreshOnLoad", "1");
                        }

                        if (pivotCache.SupportSubquery)
                        {
                            xmlWriter.WriteAttributeString("supportSubquery", "1");
                        }

                        if (pivotCache.SupportAdvancedDrill)
                        {
                            xmlWriter.WriteAttributeString("supportAdvancedDrill", "1");
                        }

                        if (pivotCache.TupleCache)
                        {
                            xmlWriter.WriteAttributeString("tupleCache", "1");
                        }

                        if (pivotCache.UpgradeOnRefresh)
                        {
                            xmlWriter.WriteAttributeString("upgradeOnRefresh", "1");
                        }

                        // cacheSource is the first child, so every root attribute must already be
                        // written by this point; adding one later would throw.
                        xmlWriter.WriteStartElement("cacheSource");

                        // The type value is the enum member name of loh converted to camel case by
                        // VisibilityConverter. The switch below then writes the body that belongs
                        // to that type.
                        xmlWriter.WriteAttributeString("type", VisibilityConverter.ToCamelCase(pivotCache.loh.ToString()));

                        switch (pivotCache.loh)
                        {
                            // A worksheet source is named either by SourceName alone or by a range
                            // plus sheet. When SourceName is set, neither ref nor sheet is
                            // written.
                            case PivotCacheSourceType.Worksheet:
                                xmlWriter.WriteStartElement("worksheetSource");

                                if (pivotCache.SourceName != null)
                                {
                                    xmlWriter.WriteAttributeString("name", pivotCache.SourceName);
                                } else
                                {
                                    // No ref is written when the bc range spans entire rows; the
                                    // sheet attribute can still appear.
                                    if (!pivotCache.bc.IsEntireRow)
                                    {
                                        xmlWriter.WriteAttributeString("ref", pivotCache.bc.ToString());
                                    }

                                    if (pivotCache.SourceSheetName != null)
                                    {
                                        xmlWriter.WriteAttributeString("sheet", pivotCache.SourceSheetName);
                                    }
                                }

                                // The r:id here is independent of the name-or-range choice and is
                                // written whenever loj is non-null.
                                if (pivotCache.loj != null)
                                {
                                    xmlWriter.WriteAttributeString("r", "id", null, pivotCache.loj);
                                }

                                xmlWriter.WriteEndElement();
                                break;
                            // A null loo writes no consolidation element, leaving cacheSource with
                            // only its type attribute.
                            case PivotCacheSourceType.Consolidation:
                                if (pivotCache.loo != null)
                                {
                                    xmlWriter.WriteStartElement("consolidation");

                                    // autoPage appears only as 0, when IsActive is false.
                                    if (!pivotCache.loo.IsActive)
                                    {
                                        xmlWriter.WriteAttributeString("autoPage", "0");
                                    }

                                    // pages is written only when there are segments. Each
                                    // non-empty segment becomes a page listing its strings as
                                    // pageItem names, and an empty segment produces no page
                                    // element.
                                    if (pivotCache.loo.Segments.Count > 0)
                                    {
                                        xmlWriter.WriteStartElement("pages");
                                        xmlWriter.WriteAttributeString("count", pivotCache.loo.Segments.Count.ToString(FormatContext.Invariant));

                                        foreach (var source in pivotCache.loo.Segments)
                                        {
                                            if (source.Count > 0)
                                            {
                                                xmlWriter.WriteStartElement("page");
                                                xmlWriter.WriteAttributeString("count", source.Count.ToString(FormatContext.Invariant));

                                                foreach (var pageItem in source)
                                                {
                                                    xmlWriter.WriteStartElement("pageItem");
                                                    xmlWriter.WriteAttributeString("name", pageItem);
                                                    xmlWriter.WriteEndElement();
                                                }

                                                xmlWriter.WriteEndElement();
                                            }
                                        }

                                        xmlWriter.WriteEndElement(); //pages
                                    }

                                    // rangeSets is written only when there are references.
                                    if (pivotCache.loo.References.Count > 0)
                                    {
                                        xmlWriter.WriteStartElement("rangeSets");

                                        xmlWriter.WriteAttributeString("count", pivotCache.loo.References.Count.ToString(FormatContext.Invariant));

                                        // Each reference becomes a rangeSet. Start, End, Offset
                                        // and Length always go to i1 through i4, while ref, name,
                                        // sheet and r:id appear only when their source value is
                                        // non-null.
                                        foreach (var pcRange in pivotCache.loo.References)
                                        {
                                            xmlWriter.WriteStartElement("rangeSet");

                                            xmlWriter.WriteAttributeString("i1", pcRange.Start.ToString(FormatContext.Invariant));
                                            xmlWriter.WriteAttributeString("i2", pcRange.End.ToString(FormatContext.Invariant));
                                            xmlWriter.WriteAttributeString("i3", pcRange.Offset.ToString(FormatContext.Invariant));
                                            xmlWriter.WriteAttributeString("i4", pcRange.Length.ToString(FormatContext.Invariant));

                                            if (pcRange.Source != null)
                                            {
                                                xmlWriter.WriteAttributeString("ref", pcRange.Source);
                                            }

                                            if (pcRange.Target != null)
                                            {
                                                xmlWriter.WriteAttributeString("name", pcRange.Target);
                                            }

                                            if (pcRange.Section != null)
                                            {
                                                xmlWriter.WriteAttributeString("sheet", pcRange.Section);
                                            }

                                            if (pcRange.Alias != null)
                                            {
                                                xmlWriter.WriteAttributeString("r", "id", null, pcRange.Alias);
                                            }

                                            xmlWriter.WriteEndElement();
                                        }

                                        xmlWriter.WriteEndElement(); //rangeSets
                                    }

                                    xmlWriter.WriteEndElement(); //consolidation
                                }
                                break;
                            // External sources write no child element. connectionId is added to
                            // cacheSource itself, which is still allowed because no child has been
                            // started on it.
                            case PivotCacheSourceType.External:
                                xmlWriter.WriteAttributeString("connectionId", pivotCache.ConnectionId.ToString(FormatContext.Invariant));
                                break;
                            // Scenario sources need nothing beyond the type attribute.
                            case PivotCacheSourceType.Scenario:
                                break;
                        }

                        // AdditionalMetadata is stored XML inserted unchanged inside cacheSource,
                        // after any source element. WriteRaw neither escapes nor checks it, so it
                        // must already be well-formed for this position.
                        if (pivotCache.AdditionalMetadata != null)
                        {
                            xmlWriter.WriteRaw(pivotCache.AdditionalMetadata);
                        }

                        xmlWriter.WriteEndElement(); //cacheSource

                        // cacheFields is always written, even for zero fields, in which case it is
                        // count="0" with no children.
                        WriteCacheFields(xmlWriter, pivotCache);

                        if (pivotCache.CacheHierarchies.Count > 0)
                        {
                            WriteCacheHierarchies(xmlWriter, pivotCache);
                        }

                        if (pivotCache.Kpis.Count > 0)
                        {
                            WriteKpis(xmlWriter, pivotCache);
                        }

                        // The tuple cache is written from al whenever al is non-null, while the
                        // neighbouring collections are gated on their counts instead.
                        if (pivotCache.al != null)
                        {
                            WriteTupleCache(xmlWriter, pivotCache.al);
                        }

                        if (pivotCache.CalculatedItems.Count > 0)
                        {
                            WriteCalculatedItems(xmlWriter, pivotCache);
                        }

                        if (pivotCache.CalculatedMembers.Count > 0)
                        {
                            WriteCalculatedMembers(xmlWriter, pivotCache);
                        }

                        if (pivotCache.Dimensions.Count > 0)
                        {
                            WriteDimensions(xmlWriter, pivotCache);
                        }

                        if (pivotCache.MeasureGroups.Count > 0)
                        {
                            WriteMeasureGroups(xmlWriter, pivotCache);
                        }

                        if (pivotCache.Maps.Count > 0)
                        {
                            WriteMaps(xmlWriter, pivotCache);
                        }

                        // relId stays null for plain records, so WriteExtLst leaves r:id off
                        // richInfo. For rich records it recomputes the Id the relationships writer
                        // gave richPivotRecords: the external links occupy rId1 through
                        // rId(au.Count) and the rich link follows. Example: no external links
                        // gives rId1; three give rId4.
                        string relId = null;

                        if (pivotCache.PrivateData.Groups2 != null)
                        {
                            var j = 1 + pivotCache.au.Count;
                            relId = "rId" + j;
                        }

                        WriteExtLst(xmlWriter, pivotCache, relId);

                        xmlWriter.WriteEndElement(); //pivotCacheDefinition

                        xmlWriter.WriteEndDocument();
                    }
                }

                // index advances once per cache, matching the numbering in the other cache
                // writers.
                index++;
            }
        }

        /// <summary>
        /// Writes the definition's extLst. The x14 pivotCacheDefinition extension is always
        /// present, and the other three are added only when their stored value is set. On
        /// PrivateData, -1 marks an integer as unset and null marks a string as unset; any other
        /// value, including 0, is written. Each ext declares the prefix its child uses, and the uri
        /// GUIDs are written as fixed strings.
        /// </summary>
        private static void WriteExtLst(XmlWriter xmlWriter, PivotCache2 pivotCache, string relId)
        {
            xmlWriter.WriteStartElement("extLst");

            xmlWriter.WriteStartElement("ext");

            xmlWriter.WriteAttributeString("uri",
                "{725AE2AE-9491-48be-B2B4-4EB974FC3084}");

            xmlWriter.WriteAttributeString("xmlns", "x14", null,
                "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");

            xmlWriter.WriteStartElement("x14", "pivotCacheDefinition", null);

            // pivotCacheId is tested with > 0 rather than the -1 marker, so 0 is omitted here.
            if (pivotCache.PivotCacheId > 0)
            {
                xmlWriter.WriteAttributeString("pivotCacheId", pivotCache.PivotCacheId.ToString(FormatContext.Invariant));
            }

            // Example: a Scale2 of 0 writes supportSubqueryNonVisual="0"; only -1 suppresses it.
            // The three attributes after it follow the same rule.
            if (pivotCache.PrivateData.Scale2 != -1)
            {
                xmlWriter.WriteAttributeString("supportSubqueryNonVisual", pivotCache.PrivateData.Scale2.ToString(FormatContext.Invariant));
            }

            if (pivotCache.PrivateData.Copies != -1)
            {
                xmlWriter.WriteAttributeString("supportSubqueryCalcMem", pivotCache.PrivateData.Copies.ToString(FormatContext.Invariant));
            }

            if (pivotCache.PrivateData.Orientation != -1)
            {
                xmlWriter.WriteAttributeString("supportAddCalcMems", pivotCache.PrivateData.Orientation.ToString(FormatContext.Invariant));
            }

            if (pivotCache.PrivateData.PaperSize != -1)
            {
                xmlWriter.WriteAttributeString("slicerData", pivotCache.PrivateData.PaperSize.ToString(FormatContext.Invariant));
            }

            // Closes x14:pivotCacheDefinition and then its ext, before any optional ext is
            // started.
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            // implicitMeasureSupport carries the number as element text rather than as an
            // attribute.
            if (pivotCache.PrivateData.StartPage != -1)
            {
                xmlWriter.WriteStartElement("ext");

                xmlWriter.WriteAttributeString("uri",
                    "{48A13866-0669-42A6-8768-4E36796AE8C3}");

                xmlWriter.WriteAttributeString("xmlns", "xxpim", null,
                    "http://schemas.microsoft.com/office/spreadsheetml/2020/pivotNov2020");

                xmlWriter.WriteElementString("xxpim",
                    "implicitMeasureSupport",
                    null,
                    pivotCache.PrivateData.StartPage.ToString(FormatContext.Invariant));

                xmlWriter.WriteEndElement();
            }

            // Header becomes the text of lastRefreshFeature inside cacheVersionInfo. WriteString
            // escapes it, unlike the WriteRaw fragments elsewhere.
            if (pivotCache.PrivateData.Header != null)
            {
                xmlWriter.WriteStartElement("ext");

                xmlWriter.WriteAttributeString("uri",
                    "{9F748A41-CAEA-4470-BF7A-CE61E8FFA7F9}");

                xmlWriter.WriteAttributeString("xmlns", "xxpvi", null,
                    "http://schemas.microsoft.com/office/spreadsheetml/2022/pivotVersionInfo");

                xmlWriter.WriteStartElement("xxpvi", "cacheVersionInfo",
                    null);

                xmlWriter.WriteStartElement("xxpvi", "lastRefreshFeature",
                    null);

                xmlWriter.WriteString(pivotCache.PrivateData.Header);

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            // richInfo carries Footer2 as pivotCacheGuid and, for rich records, r:id with relId.
            // The r prefix resolves to the relationships namespace declared on the root.
            if (pivotCache.PrivateData.Footer2 != null)
            {
                xmlWriter.WriteStartElement("ext");

                xmlWriter.WriteAttributeString("uri",
                    "{2C874A73-7782-4A18-856F-96AC7E287872}");

                xmlWriter.WriteAttributeString("xmlns", "xprd", null,
                    "http://schemas.microsoft.com/office/spreadsheetml/2022/pivotRichData");

                xmlWriter.WriteStartElement("xprd",
                    "richInfo",
                    null);

                xmlWriter.WriteAttributeString("pivotCacheGuid",
                    pivotCache.PrivateData.Footer2);

                if (pivotCache.PrivateData.Margin != -1)
                {
                    xmlWriter.WriteAttributeString("pivotIgnoreInvalidCache",
                    pivotCache.PrivateData.Margin.ToString(FormatContext.Invariant));
                }

                // relId is null whenever Groups2 is null, so a cache with plain records never
                // links from here.
                if (relId != null)
                {
                    xmlWriter.WriteAttributeString("r", "id", null,
                    relId);
                }

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Returns the plain record count. When that count is zero and rich records exist, it
        /// returns the rich record count instead. Example: 0 plain and 120 rich records give 120; 5
        /// plain records give 5 whatever the rich count is.
        /// </summary>
        private static int GetRecordCount(PivotCache2 pivotCache)
        {
            var i = pivotCache.Records.Groups.Count;
            if (i == 0 && pivotCache.PrivateData.Groups2 != null)
            {
                i = pivotCache.PrivateData.Groups2.Groups.Count;
            }

            return i;
        }

        /// <summary>
        /// Writes cacheFields with one cacheField per entry of Fields, in list order.
        /// WritePivotCacheRecords relies on that order when it pairs the i-th value of a record
        /// with Fields[i]. Each cacheField writes its attributes first, then an optional
        /// sharedItems, fieldGroup, mpMap list and raw tail fragment, in that order.
        /// </summary>
        private static void WriteCacheFields(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("cacheFields");
            xmlWriter.WriteAttributeString("count", pivotCache.Fields.Count.ToString(FormatContext.Invariant));

            foreach (var pivotField in pivotCache.Fields)
            {
                xmlWriter.WriteStartElement("cacheField");

                // name, caption and formula are each written only when their source string is
                // non-null.
                if (pivotField.Text != null)
                {
                    xmlWriter.WriteAttributeString("name", pivotField.Text);
                }

                if (pivotField.Tag != null)
                {
                    xmlWriter.WriteAttributeString("caption", pivotField.Tag);
                }

                if (pivotField.Name != null)
                {
                    xmlWriter.WriteAttributeString("formula", pivotField.Name);
                }

                // numFmtId is written for Length >= 0, so 0 is written and a negative value omits
                // it.
                if (pivotField.Length >= 0)
                {
                    xmlWriter.WriteAttributeString("numFmtId", pivotField.Length.ToString(FormatContext.Invariant));
                }

                if (!pivotField.IsActive)
                {
                    xmlWriter.WriteAttributeString("databaseField", "0");
                }

                // hierarchy, level, mappingCount and sqlType need positive values; 0 leaves them
                // out.
                if (pivotField.Weight > 0)
                {
                    xmlWriter.WriteAttributeString("hierarchy", pivotField.Weight.ToString(FormatContext.Invariant));
                }

                if (pivotField.Level > 0)
                {
                    xmlWriter.WriteAttributeString("level", pivotField.Level.ToString(FormatContext.Invariant));
                }

                if (pivotField.Depth > 0)
                {
                    xmlWriter.WriteAttributeString("mappingCount", pivotField.Depth.ToString(FormatContext.Invariant));
                }

                if (pivotField.IsLocked)
                {
                    xmlWriter.WriteAttributeString("memberPropertyField", "1");
                }

                if (pivotField.Pattern != null)
                {
                    xmlWriter.WriteAttributeString("propertyName", pivotField.Pattern);
                }

                if (pivotField.IsVolatile)
                {
                    xmlWriter.WriteAttributeString("serverField", "1");
                }

                if (pivotField.Mode > 0)
                {
                    xmlWriter.WriteAttributeString("sqlType", pivotField.Mode.ToString(FormatContext.Invariant));
                }

                if (!pivotField.IsVisible)
                {
                    xmlWriter.WriteAttributeString("uniqueList", "0");
                }

                // sharedItems appears when the field has items or IsRequired is set. IsRequired
                // alone gives an element with containsBlank="1" and no item list.
                if (pivotField.Items.Count > 0 || pivotField.IsRequired)
                {
                    xmlWriter.WriteStartElement("sharedItems");

                    // The contains* flags that default to true appear only as 0, and those that
                    // default to false appear only as 1.
                    if (!pivotField.IsResizable)
                    {
                        xmlWriter.WriteAttributeString("containsSemiMixedTypes", "0");
                    }

                    if (!pivotField.IsSelectable)
                    {
                        xmlWriter.WriteAttributeString("containsNonDate", "0");
                    }

                    // containsDate needs IsAbsolute plus items that are not just a single M item.
                    // Example: items [M] write nothing, while [M, D] or [D] write
                    // containsDate="1".
                    if (pivotField.IsAbsolute)
                    {
                        if (pivotField.Items.Count > 1 || (pivotField.Items.Count == 1 && pivotField.Items.First().Kind != PivotAxisCode.M))
                        {
                            xmlWriter.WriteAttributeString("containsDate", "1");
                        }
                    }

                    if (!pivotField.IsEditable)
                    {
                        xmlWriter.WriteAttributeString("containsString", "0");
                    }

                    if (pivotField.IsRequired)
                    {
                        xmlWriter.WriteAttributeString("containsBlank", "1");
                    }

                    if (pivotField.IsMerged)
                    {
                        xmlWriter.WriteAttributeString("containsMixedTypes", "1");
                    }

                    // The number and integer flags are suppressed for IsAbsolute fields, which get
                    // the date range below instead.
                    if (pivotField.IsWrapped && !pivotField.IsAbsolute)
                    {
                        xmlWriter.WriteAttributeString("containsNumber", "1");
                    }

                    if (pivotField.IsRelative && !pivotField.IsAbsolute)
                    {
                        xmlWriter.WriteAttributeString("containsInteger", "1");
                    }

                    // longText="0" is written only for fields that are both IsDirty and IsSealed.
                    if (pivotField.IsDirty && pivotField.IsSealed)
                    {
                        xmlWriter.WriteAttributeString("longText", "0");
                    }

                    // minDate comes from ModifiedAt and maxDate from CreatedAt, both in the "s"
                    // sortable pattern (yyyy-MM-ddTHH:mm:ss, no offset). A date range takes
                    // precedence, so numeric bounds are never written for an IsAbsolute field.
                    if (pivotField.IsAbsolute)
                    {
                        xmlWriter.WriteAttributeString("minDate", pivotField.ModifiedAt.ToString("s"));
                        xmlWriter.WriteAttributeString("maxDate", pivotField.CreatedAt.ToString("s"));
                    }
                    else if (pivotField.IsWrapped || pivotField.IsRelative)
                    {
                        // Numeric bounds come from Offset as the minimum and Scale as the maximum.
                        xmlWriter.WriteAttributeString("minValue", pivotField.Offset.ToString(FormatContext.Invariant));
                        xmlWriter.WriteAttributeString("maxValue", pivotField.Scale.ToString(FormatContext.Invariant));
                    }

                    // Only IsDirty fields list their items here. The same flag makes
                    // WritePivotCacheRecords write record values as x indexes into this list.
                    // Fields without it keep no list in the definition, and their record values
                    // are written inline.
                    if (pivotField.IsDirty)
                    {
                        xmlWriter.WriteAttributeString("count", pivotField.Items.Count.ToString(FormatContext.Invariant));

                        foreach (var item in pivotField.Items)
                        {
                            WriteSharedItem(xmlWriter, item);
                        }
                    }

                    xmlWriter.WriteEndElement();
                }

                // fieldGroup follows sharedItems and holds, in order, an optional rangePr,
                // discretePr and groupItems.
                if (pivotField.Shared != null)
                {
                    xmlWriter.WriteStartElement("fieldGroup");

                    // par is written for ColumnIndex > 0 and base for TopCount >= 0, so base="0"
                    // can appear but par="0" cannot.
                    if (pivotField.Shared.ColumnIndex > 0)
                    {
                        xmlWriter.WriteAttributeString("par", pivotField.Shared.ColumnIndex.ToString(FormatContext.Invariant));
                    }

                    if (pivotField.Shared.TopCount >= 0)
                    {
                        xmlWriter.WriteAttributeString("base", pivotField.Shared.TopCount.ToString(FormatContext.Invariant));
                    }

                    var pfg = pivotField.Shared;
                    // rangePr is written only when Descending is set; inside it, autoStart and
                    // autoEnd appear only as 0.
                    if (pfg.Descending)
                    {
                        xmlWriter.WriteStartElement("rangePr");

                        if (!pfg.IsEnabled)
                        {
                            xmlWriter.WriteAttributeString("autoStart", "0");
                        }

                        if (!pfg.IgnoreCase)
                        {
                            xmlWriter.WriteAttributeString("autoEnd", "0");
                        }

                        // groupBy is the GroupByType member name in camel case, omitted for None.
                        if (pfg.Format != GroupByType.None)
                        {
                            xmlWriter.WriteAttributeString("groupBy", VisibilityConverter.ToCamelCase(pfg.Format.ToString()));
                        }

                        // startNum and endNum are written only when positive, so a bound of 0 or
                        // below is left out.
                        if (pfg.LowerBound > 0)
                        {
                            xmlWriter.WriteAttributeString("startNum", pfg.LowerBound.ToString(FormatContext.Invariant));
                        }

                        if (pfg.UpperBound > 0)
                        {
                            xmlWriter.WriteAttributeString("endNum", pfg.UpperBound.ToString(FormatContext.Invariant));
                        }

                        // A DateTime equal to default(DateTime) counts as unset and is not
                        // written.
                        if (pfg.StartDate != default(DateTime))
                        {
                            xmlWriter.WriteAttributeString("startDate", pfg.StartDate.ToString("s"));
                        }

                        if (pfg.EndDate != default(DateTime))
                        {
                            xmlWriter.WriteAttributeString("endDate", pfg.EndDate.ToString("s"));
                        }

                        // groupInterval is omitted only for exactly 1.0; any other value, such as
                        // 0.5 or 7, is written.
                        if (pfg.Scale != 1.0)
                        {
                            xmlWriter.WriteAttributeString("groupInterval", pfg.Scale.ToString(FormatContext.Invariant));
                        }

                        xmlWriter.WriteEndElement();
                    }

                    // discretePr lists ColumnIndexes as x v values in list order.
                    if (pfg.ColumnIndexes.Count > 0)
                    {
                        xmlWriter.WriteStartElement("discretePr");
                        xmlWriter.WriteAttributeString("count", pfg.ColumnIndexes.Count.ToString(FormatContext.Invariant));

                        foreach (var item in pfg.ColumnIndexes)
                        {
                            xmlWriter.WriteStartElement("x");
                            xmlWriter.WriteAttributeString("v", item.ToString(FormatContext.Invariant));
                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }

                    // groupItems reuses WriteSharedItem, so group values use the same typed
                    // elements as shared items.
                    if (pfg.Values.Count > 0)
                    {
                        xmlWriter.WriteStartElement("groupItems");
                        xmlWriter.WriteAttributeString("count", pfg.Values.Count.ToString(FormatContext.Invariant));

                        foreach (var item in pfg.Values)
                        {
                            WriteSharedItem(xmlWriter, item);
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                // mpMap elements go directly under cacheField, one per index, with no wrapper and
                // no count.
                if (pivotField.Indexes.Count > 0)
                {
                    foreach (var index in pivotField.Indexes)
                    {
                        xmlWriter.WriteStartElement("mpMap");
                        xmlWriter.WriteAttributeString("v", index.ToString(FormatContext.Invariant));
                        xmlWriter.WriteEndElement();
                    }
                }

                // Source is appended raw as the last child of cacheField.
                if (pivotField.Source != null)
                {
                    xmlWriter.WriteRaw(pivotField.Source);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one typed value element whose name is chosen by Kind: b, d, e, m, n or s. The v
        /// attribute carries the value, and m has none. The remaining attributes come from flags
        /// and indexes, each omitted at its default. Shared items, group items, tuple cache entries
        /// and inline record values all pass through here, so they share one format.
        /// </summary>
        private static void WriteSharedItem(XmlWriter xmlWriter, CellValue2 item)
        {
            string value = null;

            switch (item.Kind)
            {
                case PivotAxisCode.B:
                    xmlWriter.WriteStartElement("b");
                    // Booleans are written as 1 or 0.
                    value = item.BoolValue ? "1" : "0";
                    break;
                case PivotAxisCode.D:
                    xmlWriter.WriteStartElement("d");
                    // Dates use the "s" pattern, for example 2021-03-04T05:06:07.
                    value = item.DateValue.ToString("s");
                    break;
                case PivotAxisCode.E:
                    xmlWriter.WriteStartElement("e");
                    // The error text comes from CalcErrors.GetErrorText.
                    value = CalcErrors.GetErrorText(item.ErrorValue);
                    break;
                case PivotAxisCode.M:
                    xmlWriter.WriteStartElement("m");
                    break;
                case PivotAxisCode.N:
                    xmlWriter.WriteStartElement("n");
                    // The "R" round-trip format keeps enough digits that reading the text back
                    // yields the same double. For example, 0.1 stays "0.1" and 1E+20 stays
                    // "1E+20".
                    value = item.NumberValue.ToString("R", FormatContext.Invariant);
                    break;
                case PivotAxisCode.S:
                    xmlWriter.WriteStartElement("s");
                    value = item.StringValue;
                    break;
            }

            // value stays null for m items, so they get no v attribute; an s item with a null
            // StringValue gets none either.
            if (value != null)
            {
                xmlWriter.WriteAttributeString("v", value);
            }

            if (item.DisplayText != null)
            {
                xmlWriter.WriteAttributeString("c", item.DisplayText);
            }

            // cp is written only for a positive Index. bc and fc are written whenever Row or
            // Column is non-zero, so negative values are written too.
            if (item.Index > 0)
            {
                xmlWriter.WriteAttributeString("cp", item.Index.ToString(FormatContext.Invariant));
            }

            if (item.IsVolatile)
            {
                xmlWriter.WriteAttributeString("f", "1");
            }

            if (item.IsArray)
            {
                xmlWriter.WriteAttributeString("u", "1");
            }

            if (item.IsNull)
            {
                xmlWriter.WriteAttributeString("b", "1");
            }

            if (item.Row != 0)
            {
                xmlWriter.WriteAttributeString("bc", item.Row.ToString(FormatContext.Invariant));
            }

            if (item.Column != 0)
            {
                xmlWriter.WriteAttributeString("fc", item.Column.ToString(FormatContext.Invariant));
            }

            if (item.IsReadOnly)
            {
                xmlWriter.WriteAttributeString("i", "1");
            }

            // in is written only for a positive SheetIndex; the boolean flags around it appear
            // only as 1.
            if (item.SheetIndex > 0)
            {
                xmlWriter.WriteAttributeString("in", item.SheetIndex.ToString(FormatContext.Invariant));
            }

            if (item.IsError)
            {
                xmlWriter.WriteAttributeString("st", "1");
            }

            if (item.IsText)
            {
                xmlWriter.WriteAttributeString("un", "1");
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes calculatedItems, one per entry. Each item writes its field and formula, then an
        /// optional pivotArea through WritePivotArea, then a raw Label fragment last.
        /// </summary>
        private static void WriteCalculatedItems(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("calculatedItems");
            xmlWriter.WriteAttributeString("count", pivotCache.CalculatedItems.Count.ToString(FormatContext.Invariant));

            foreach (var calculatedItem in pivotCache.CalculatedItems)
            {
                xmlWriter.WriteStartElement("calculatedItem");

                // field is written for Position >= 0, so 0 is written.
                if (calculatedItem.Position >= 0)
                {
                    xmlWriter.WriteAttributeString("field", calculatedItem.Position.ToString(FormatContext.Invariant));
                }

                // The presence check is on rawText but the value written is UnescapedText.
                // XmlWriter then applies XML escaping to that text itself.
                if (calculatedItem.rawText != null)
                {
                    xmlWriter.WriteAttributeString("formula", calculatedItem.UnescapedText);
                }

                if (calculatedItem.Criteria != null)
                {
                    // WritePivotArea is called with writeAxis false.
                    WritePivotArea(xmlWriter, calculatedItem.Criteria, false);
                }

                if (calculatedItem.Label != null)
                {
                    xmlWriter.WriteRaw(calculatedItem.Label);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes cacheHierarchies with one cacheHierarchy per entry. Each one writes its
        /// attributes, then fieldsUsage and groupLevels when non-empty, then a raw Notes fragment
        /// last. Only attributes whose value differs from the default that needs no attribute are
        /// written.
        /// </summary>
        private static void WriteCacheHierarchies(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("cacheHierarchies");
            xmlWriter.WriteAttributeString("count", pivotCache.CacheHierarchies.Count.ToString(FormatContext.Invariant));

            foreach (var cacheHierarchy in pivotCache.CacheHierarchies)
            {
                xmlWriter.WriteStartElement("cacheHierarchy");

                if (cacheHierarchy.Title != null)
                {
                    xmlWriter.WriteAttributeString("uniqueName", cacheHierarchy.Title);
                }

                if (cacheHierarchy.Name != null)
                {
                    xmlWriter.WriteAttributeString("caption", cacheHierarchy.Name);
                }

                if (cacheHierarchy.Visible)
                {
                    xmlWriter.WriteAttributeString("measure", "1");
                }

                if (cacheHierarchy.IsLocked)
                {
                    xmlWriter.WriteAttributeString("set", "1");
                }

                // parentSet and count use >= 0, so 0 is written; iconSet and memberValueDatatype
                // use > 0, so 0 is not.
                if (cacheHierarchy.StartRow >= 0)
                {
                    xmlWriter.WriteAttributeString("parentSet", cacheHierarchy.StartRow.ToString(FormatContext.Invariant));
                }

                if (cacheHierarchy.Depth > 0)
                {
                    xmlWriter.WriteAttributeString("iconSet", cacheHierarchy.Depth.ToString(FormatContext.Invariant));
                }

                if (cacheHierarchy.IsMerged)
                {
                    xmlWriter.WriteAttributeString("attribute", "1");
                }

                if (cacheHierarchy.IsBold)
                {
                    xmlWriter.WriteAttributeString("time", "1");
                }

                if (cacheHierarchy.IsItalic)
                {
                    xmlWriter.WriteAttributeString("keyAttribute", "1");
                }

                if (cacheHierarchy.Caption != null)
                {
                    xmlWriter.WriteAttributeString("defaultMemberUniqueName", cacheHierarchy.Caption);
                }

                if (cacheHierarchy.Prefix != null)
                {
                    xmlWriter.WriteAttributeString("allUniqueName", cacheHierarchy.Prefix);
                }

                if (cacheHierarchy.Suffix != null)
                {
                    xmlWriter.WriteAttributeString("allCaption", cacheHierarchy.Suffix);
                }

                if (cacheHierarchy.Pattern != null)
                {
                    xmlWriter.WriteAttributeString("dimensionUniqueName", cacheHierarchy.Pattern);
                }

                if (cacheHierarchy.Description != null)
                {
                    xmlWriter.WriteAttributeString("displayFolder", cacheHierarchy.Description);
                }

                if (cacheHierarchy.Footer != null)
                {
                    xmlWriter.WriteAttributeString("measureGroup", cacheHierarchy.Footer);
                }

                if (cacheHierarchy.IsRequired)
                {
                    xmlWriter.WriteAttributeString("measures", "1");
                }

                if (cacheHierarchy.EndRow >= 0)
                {
                    xmlWriter.WriteAttributeString("count", cacheHierarchy.EndRow.ToString(FormatContext.Invariant));
                }

                if (cacheHierarchy.Wrap)
                {
                    xmlWriter.WriteAttributeString("oneField", "1");
                }

                if (cacheHierarchy.Precision > 0)
                {
                    xmlWriter.WriteAttributeString("memberValueDatatype", cacheHierarchy.Precision.ToString(FormatContext.Invariant));
                }

                // unbalanced and unbalancedGroup appear only as 0, when ShowHeader or ShowTotals
                // is false.
                if (!cacheHierarchy.ShowHeader)
                {
                    xmlWriter.WriteAttributeString("unbalanced", "0");
                }

                if (!cacheHierarchy.ShowTotals)
                {
                    xmlWriter.WriteAttributeString("unbalancedGroup", "0");
                }

                if (cacheHierarchy.IsFrozen)
                {
                    xmlWriter.WriteAttributeString("hidden", "1");
                }

                // fieldsUsage lists ItemIndexes as fieldUsage x values in order.
                if (cacheHierarchy.ItemIndexes.Count > 0)
                {
                    xmlWriter.WriteStartElement("fieldsUsage");
                    xmlWriter.WriteAttributeString("count", cacheHierarchy.ItemIndexes.Count.ToString(FormatContext.Invariant));

                    foreach (var fieldIndex in cacheHierarchy.ItemIndexes)
                    {
                        xmlWriter.WriteStartElement("fieldUsage");
                        xmlWriter.WriteAttributeString("x", fieldIndex.ToString(FormatContext.Invariant));
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                // groupLevels delegates each section to WriteGroupLevel, preserving the order of
                // Sections.
                if (cacheHierarchy.Sections.Count > 0)
                {
                    xmlWriter.WriteStartElement("groupLevels");
                    xmlWriter.WriteAttributeString("count", cacheHierarchy.Sections.Count.ToString(FormatContext.Invariant));

                    foreach (var groupLevel in cacheHierarchy.Sections)
                    {
                        WriteGroupLevel(xmlWriter, groupLevel);
                    }

                    xmlWriter.WriteEndElement();
                }

                if (cacheHierarchy.Notes != null)
                {
                    xmlWriter.WriteRaw(cacheHierarchy.Notes);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one groupLevel: uniqueName, caption and two flags, then a groups list in which
        /// each group writes its own attributes and groupMembers, and finally a raw Summary
        /// fragment.
        /// </summary>
        private static void WriteGroupLevel(XmlWriter xmlWriter, SheetSection pivotGroupLevel)
        {
            xmlWriter.WriteStartElement("groupLevel");
            if (pivotGroupLevel.Key != null)
            {
                xmlWriter.WriteAttributeString("uniqueName", pivotGroupLevel.Key);
            }

            if (pivotGroupLevel.Title2 != null)
            {
                xmlWriter.WriteAttributeString("caption", pivotGroupLevel.Title2);
            }

            if (pivotGroupLevel.IsVisible)
            {
                xmlWriter.WriteAttributeString("user", "1");
            }

            if (pivotGroupLevel.IsExpanded)
            {
                xmlWriter.WriteAttributeString("customRollUp", "1");
            }

            // groups is written only when Rows has entries; its count is the number of group
            // elements that follow.
            if (pivotGroupLevel.Rows.Count > 0)
            {
                xmlWriter.WriteStartElement("groups");
                xmlWriter.WriteAttributeString("count", pivotGroupLevel.Rows.Count.ToString(FormatContext.Invariant));

                foreach (var group in pivotGroupLevel.Rows)
                {
                    xmlWriter.WriteStartElement("group");

                    if (group.Name2 != null)
                    {
                        xmlWriter.WriteAttributeString("name", group.Name2);
                    }

                    if (group.Description2 != null)
                    {
                        xmlWriter.WriteAttributeString("uniqueName", group.Description2);
                    }

                    if (group.Tag != null)
                    {
                        xmlWriter.WriteAttributeString("caption", group.Tag);
                    }

                    if (group.Path != null)
                    {
                        xmlWriter.WriteAttributeString("uniqueParent", group.Path);
                    }

                    // id is written only for Level > 0, so a group with Level 0 has no id.
                    if (group.Level > 0)
                    {
                        xmlWriter.WriteAttributeString("id", group.Level.ToString(FormatContext.Invariant));
                    }

                    if (group.Items2.Count > 0)
                    {
                        xmlWriter.WriteStartElement("groupMembers");
                        xmlWriter.WriteAttributeString("count", group.Items2.Count.ToString(FormatContext.Invariant));

                        foreach (var member in group.Items2)
                        {
                            xmlWriter.WriteStartElement("groupMember");

                            if (member.Text != null)
                            {
                                xmlWriter.WriteAttributeString("uniqueName", member.Text);
                            }

                            // group="1" appears only for selected members.
                            if (member.IsSelected)
                            {
                                xmlWriter.WriteAttributeString("group", "1");
                            }

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }

            if (pivotGroupLevel.Summary != null)
            {
                xmlWriter.WriteRaw(pivotGroupLevel.Summary);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes kpis, one kpi per entry. Every attribute is an optional string written when
        /// non-null, and a kpi has no child elements.
        /// </summary>
        private static void WriteKpis(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("kpis");
            xmlWriter.WriteAttributeString("count", pivotCache.Kpis.Count.ToString(FormatContext.Invariant));

            foreach (var kpi in pivotCache.Kpis)
            {
                xmlWriter.WriteStartElement("kpi");

                if (kpi.Id != null)
                {
                    xmlWriter.WriteAttributeString("uniqueName", kpi.Id);
                }

                if (kpi.Code != null)
                {
                    xmlWriter.WriteAttributeString("caption", kpi.Code);
                }

                if (kpi.Type != null)
                {
                    xmlWriter.WriteAttributeString("displayFolder", kpi.Type);
                }

                if (kpi.Source2 != null)
                {
                    xmlWriter.WriteAttributeString("measureGroup", kpi.Source2);
                }

                if (kpi.Target2 != null)
                {
                    xmlWriter.WriteAttributeString("parent", kpi.Target2);
                }

                if (kpi.Alias2 != null)
                {
                    xmlWriter.WriteAttributeString("value", kpi.Alias2);
                }

                if (kpi.Prefix2 != null)
                {
                    xmlWriter.WriteAttributeString("goal", kpi.Prefix2);
                }

                if (kpi.Suffix2 != null)
                {
                    xmlWriter.WriteAttributeString("status", kpi.Suffix2);
                }

                if (kpi.Format2 != null)
                {
                    xmlWriter.WriteAttributeString("trend", kpi.Format2);
                }

                if (kpi.Note != null)
                {
                    xmlWriter.WriteAttributeString("weight", kpi.Note);
                }

                if (kpi.Version != null)
                {
                    xmlWriter.WriteAttributeString("time", kpi.Version);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes tupleCache from the object held in al. It writes entries through WriteSharedItem,
        /// sets through WritePivotCacheSet, a queryCache with per-query tuple lists, serverFormats,
        /// and a raw trailing fragment, in that order. Each list is written only when non-empty, so
        /// a cache with nothing stored gives an empty tupleCache element.
        /// </summary>
        private static void WriteTupleCache(XmlWriter xmlWriter, SnapshotState pivotTupleCache)
        {
            xmlWriter.WriteStartElement("tupleCache");

            if (pivotTupleCache.Cells.Count > 0)
            {
                xmlWriter.WriteStartElement("entries");
                xmlWriter.WriteAttributeString("count", pivotTupleCache.Cells.Count.ToString(FormatContext.Invariant));

                // Tuple cache entries are typed values with the same layout as shared items.
                foreach (var item in pivotTupleCache.Cells)
                {
                    WriteSharedItem(xmlWriter, item);
                }

                xmlWriter.WriteEndElement();
            }

            if (pivotTupleCache.RowGroups.Count > 0)
            {
                xmlWriter.WriteStartElement("sets");
                xmlWriter.WriteAttributeString("count", pivotTupleCache.RowGroups.Count.ToString(FormatContext.Invariant));

                foreach (var item in pivotTupleCache.RowGroups)
                {
                    WritePivotCacheSet(xmlWriter, item);
                }

                xmlWriter.WriteEndElement();
            }

            if (pivotTupleCache.Merges.Count > 0)
            {
                xmlWriter.WriteStartElement("queryCache");
                xmlWriter.WriteAttributeString("count", pivotTupleCache.Merges.Count.ToString(FormatContext.Invariant));

                foreach (var item in pivotTupleCache.Merges)
                {
                    xmlWriter.WriteStartElement("query");

                    if (item.Name4 != null)
                    {
                        xmlWriter.WriteAttributeString("mdx", item.Name4);
                    }

                    // A query's tpls is written only when it has tuples; the tuple count goes in
                    // c, not count.
                    if (item.Cells3.Count > 0)
                    {
                        xmlWriter.WriteStartElement("tpls");

                        xmlWriter.WriteAttributeString("c", item.Cells3.Count.ToString(FormatContext.Invariant));
                        WritePivotCacheTuples(xmlWriter, item.Cells3);

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }

            if (pivotTupleCache.NamedRanges.Count > 0)
            {
                xmlWriter.WriteStartElement("serverFormats");
                xmlWriter.WriteAttributeString("count", pivotTupleCache.NamedRanges.Count.ToString(FormatContext.Invariant));

                foreach (var item in pivotTupleCache.NamedRanges)
                {
                    xmlWriter.WriteStartElement("serverFormat");

                    // culture and format are each written only when non-null.
                    if (item.Key2 != null)
                    {
                        xmlWriter.WriteAttributeString("culture", item.Key2);
                    }

                    if (item.Target3 != null)
                    {
                        xmlWriter.WriteAttributeString("format", item.Target3);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }

            if (pivotTupleCache.Label2 != null)
            {
                xmlWriter.WriteRaw(pivotTupleCache.Label2);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one set. maxRank is always written, while count appears only when positive. Each
        /// non-null, non-empty entry of Levels becomes its own tpls element, and null or empty
        /// entries are skipped without a placeholder. sortByTuple follows when Cells2 has tuples.
        /// </summary>
        private static void WritePivotCacheSet(XmlWriter xmlWriter, RowGroup item)
        {
            xmlWriter.WriteStartElement("set");

            if (item.StartRow2 > 0)
            {
                xmlWriter.WriteAttributeString("count", item.StartRow2.ToString(FormatContext.Invariant));
            }

            xmlWriter.WriteAttributeString("maxRank", item.EndRow2.ToString(FormatContext.Invariant));

            if (item.Name3 != null)
            {
                xmlWriter.WriteAttributeString("setDefinition", item.Name3);
            }

            // sortType is the PivotSortType member name in camel case, omitted for None.
            if (item.Category != PivotSortType.None)
            {
                xmlWriter.WriteAttributeString("sortType", VisibilityConverter.ToCamelCase(item.Category.ToString()));
            }

            // queryFailed appears only as 1.
            if (item.IsCollapsed)
            {
                xmlWriter.WriteAttributeString("queryFailed", "1");
            }

            foreach (var tuple in item.Levels)
            {
                if (tuple != null && tuple.Count > 0)
                {
                    xmlWriter.WriteStartElement("tpls");
                    xmlWriter.WriteAttributeString("c", tuple.Count.ToString(FormatContext.Invariant));
                    WritePivotCacheTuples(xmlWriter, tuple);
                    xmlWriter.WriteEndElement();
                }
            }

            if (item.Cells2.Count > 0)
            {
                xmlWriter.WriteStartElement("sortByTuple");
                xmlWriter.WriteAttributeString("c", item.Cells2.Count.ToString(FormatContext.Invariant));
                WritePivotCacheTuples(xmlWriter, item.Cells2);
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one tpl per tuple, with no wrapper; the caller supplies the enclosing tpls or
        /// sortByTuple and its c count. fld, hier and item are each written when non-negative, so
        /// -1 omits them while 0 is written.
        /// </summary>
        private static void WritePivotCacheTuples(XmlWriter xmlWriter, List<PivotTuple> tuples)
        {
            foreach (var tuple in tuples)
            {
                xmlWriter.WriteStartElement("tpl");

                if (tuple.Row2 >= 0)
                {
                    xmlWriter.WriteAttributeString("fld", tuple.Row2.ToString(FormatContext.Invariant));
                }

                if (tuple.Column2 >= 0)
                {
                    xmlWriter.WriteAttributeString("hier", tuple.Column2.ToString(FormatContext.Invariant));
                }

                if (tuple.Span >= 0)
                {
                    xmlWriter.WriteAttributeString("item", tuple.Span.ToString(FormatContext.Invariant));
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes calculatedMembers, one per entry. String attributes are written when non-null,
        /// solveOrder only when positive and set only as 1, followed by a raw Source3 fragment.
        /// </summary>
        private static void WriteCalculatedMembers(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("calculatedMembers");
            xmlWriter.WriteAttributeString("count", pivotCache.CalculatedMembers.Count.ToString(FormatContext.Invariant));

            foreach (var calculatedMember in pivotCache.CalculatedMembers)
            {
                xmlWriter.WriteStartElement("calculatedMember");

                if (calculatedMember.Name5 != null)
                {
                    xmlWriter.WriteAttributeString("name", calculatedMember.Name5);
                }

                if (calculatedMember.Formula != null)
                {
                    xmlWriter.WriteAttributeString("mdx", calculatedMember.Formula);
                }

                if (calculatedMember.Comment2 != null)
                {
                    xmlWriter.WriteAttributeString("memberName", calculatedMember.Comment2);
                }

                if (calculatedMember.Caption2 != null)
                {
                    xmlWriter.WriteAttributeString("hierarchy", calculatedMember.Caption2);
                }

                if (calculatedMember.Address != null)
                {
                    xmlWriter.WriteAttributeString("parent", calculatedMember.Address);
                }

                if (calculatedMember.Order > 0)
                {
                    xmlWriter.WriteAttributeString("solveOrder", calculatedMember.Order.ToString(FormatContext.Invariant));
                }

                if (calculatedMember.IsVisible2)
                {
                    xmlWriter.WriteAttributeString("set", "1");
                }

                if (calculatedMember.Source3 != null)
                {
                    xmlWriter.WriteRaw(calculatedMember.Source3);
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes dimensions, one attribute-only dimension element per entry; measure appears only
        /// as 1 and the strings only when non-null.
        /// </summary>
        private static void WriteDimensions(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("dimensions");
            xmlWriter.WriteAttributeString("count",
                pivotCache.Dimensions.Count.ToString(FormatContext.Invariant));

            foreach (var dimension in pivotCache.Dimensions)
            {
                xmlWriter.WriteStartElement("dimension");

                if (dimension.IsRequired2)
                {
                    xmlWriter.WriteAttributeString("measure", "1");
                }

                if (dimension.Message != null)
                {
                    xmlWriter.WriteAttributeString("name", dimension.Message);
                }

                if (dimension.Title3 != null)
                {
                    xmlWriter.WriteAttributeString("uniqueName", dimension.Title3);
                }

                if (dimension.Formula2 != null)
                {
                    xmlWriter.WriteAttributeString("caption", dimension.Formula2);
                }

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes measureGroups, one measureGroup per entry, with name from Range and caption from
        /// Caption3, each when non-null.
        /// </summary>
        private static void WriteMeasureGroups(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("measureGroups");
            xmlWriter.WriteAttributeString("count", pivotCache.MeasureGroups.Count.ToString(FormatContext.Invariant));
            foreach (var measureGroup in pivotCache.MeasureGroups)
            {
                xmlWriter.WriteStartElement("measureGroup");

                if (measureGroup.Range != null)
                {
                    xmlWriter.WriteAttributeString("name", measureGroup.Range);
                }

                if (measureGroup.Caption3 != null)
                {
                    xmlWriter.WriteAttributeString("caption", measureGroup.Caption3);
                }

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes maps, one map per entry. measureGroup comes from FirstPage and dimension from
        /// LastPage, each written when non-negative.
        /// </summary>
        private static void WriteMaps(XmlWriter xmlWriter, PivotCache2 pivotCache)
        {
            xmlWriter.WriteStartElement("maps");
            xmlWriter.WriteAttributeString("count", pivotCache.Maps.Count.ToString(FormatContext.Invariant));
            foreach (var map in pivotCache.Maps)
            {
                xmlWriter.WriteStartElement("map");

                if (map.FirstPage >= 0)
                {
                    xmlWriter.WriteAttributeString("measureGroup", map.FirstPage.ToString(FormatContext.Invariant));
                }

                if (map.LastPage >= 0)
                {
                    xmlWriter.WriteAttributeString("dimension", map.LastPage.ToString(FormatContext.Invariant));
                }

                xmlWriter.WriteEndElement();
            }
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes a pivotArea element. When writeAxis is true, axis is emitted even for
        /// PivotFieldPlacement.Hidden. Every caller in this file passes false.
        /// </summary>
        private static void WritePivotArea(XmlWriter xmlWriter, Condition pivotArea, bool writeAxis = false)
        {
            xmlWriter.WriteStartElement("pivotArea");

            // field is written unless Priority is exactly -1, so 0 and other negative numbers are
            // written.
            if (pivotArea.Priority != -1)
            {
                xmlWriter.WriteAttributeString("field", pivotArea.Priority.ToString(FormatContext.Invariant));
            }

            // type is the FieldButtonMode member name in camel case, omitted for Normal.
            if (pivotArea.Mode != FieldButtonMode.Normal)
            {
                xmlWriter.WriteAttributeString("type", VisibilityConverter.ToCamelCase(pivotArea.Mode.ToString()));
            }

            // dataOnly and outline appear only as 0; the other flags appear only as 1.
            if (!pivotArea.IsEnabled)
            {
                xmlWriter.WriteAttributeString("dataOnly", "0");
            }

            if (pivotArea.IsCaseSensitive)
            {
                xmlWriter.WriteAttributeString("labelOnly", "1");
            }

            if (pivotArea.IsNegated)
            {
                xmlWriter.WriteAttributeString("grandRow", "1");
            }

            if (pivotArea.IsWildcard)
            {
                xmlWriter.WriteAttributeString("grandCol", "1");
            }

            if (pivotArea.IsExact)
            {
                xmlWriter.WriteAttributeString("cacheIndex", "1");
            }

            if (!pivotArea.IsCompound)
            {
                xmlWriter.WriteAttributeString("outline", "0");
            }

            if (pivotArea.IsOptional)
            {
                xmlWriter.WriteAttributeString("collapsedLevelsAreSubtotals", "1");
            }

            // With writeAxis false, axis is omitted for Hidden and otherwise written as the
            // camel-cased PivotFieldPlacement name.
            if (writeAxis || pivotArea.Operator != PivotFieldPlacement.Hidden)
            {
                xmlWriter.WriteAttributeString("axis", VisibilityConverter.ToCamelCase(pivotArea.Operator.ToString()));
            }

            // fieldPosition is written for Weight >= 0; offset is written as the Expression string
            // when non-null.
            if (pivotArea.Weight >= 0)
            {
                xmlWriter.WriteAttributeString("fieldPosition", pivotArea.Weight.ToString(FormatContext.Invariant));
            }

            if (pivotArea.Expression != null)
            {
                xmlWriter.WriteAttributeString("offset", pivotArea.Expression);
            }

            // references holds one reference per item. Each reference writes all its attributes
            // before its x children, as XmlWriter requires attributes before content.
            if (pivotArea.Items.Count > 0)
            {
                xmlWriter.WriteStartElement("references");
                xmlWriter.WriteAttributeString("count", pivotArea.Items.Count.ToString(FormatContext.Invariant));

                foreach (var reference in pivotArea.Items)
                {
                    xmlWriter.WriteStartElement("reference");

                    // The index is cast to uint before formatting, so a negative value other than
                    // the -1 sentinel is written as its unsigned 32-bit equivalent. Example: -2 is
                    // written as 4294967294.
                    if (reference.Index != -1)
                    {
                        xmlWriter.WriteAttributeString("field", ((uint)reference.Index).ToString(FormatContext.Invariant));
                    }

                    // count is always written and equals the number of x children written below.
                    xmlWriter.WriteAttributeString("count", reference.Targets.Count.ToString(FormatContext.Invariant));

                    if (reference.IsInverse)
                    {
                        xmlWriter.WriteAttributeString("avgSubtotal", "1");
                    }

                    if (reference.IsAbsolute)
                    {
                        xmlWriter.WriteAttributeString("byPosition", "1");
                    }

                    if (reference.IsRelative)
                    {
                        xmlWriter.WriteAttributeString("countASubtotal", "1");
                    }

                    if (reference.IsLocal)
                    {
                        xmlWriter.WriteAttributeString("countSubtotal", "1");
                    }

                    if (reference.IsStrict)
                    {
                        xmlWriter.WriteAttributeString("defaultSubtotal", "1");
                    }

                    if (reference.IsHidden)
                    {
                        xmlWriter.WriteAttributeString("maxSubtotal", "1");
                    }

                    if (reference.IsLocked2)
                    {
                        xmlWriter.WriteAttributeString("minSubtotal", "1");
                    }

                    if (reference.IsBlank)
                    {
                        xmlWriter.WriteAttributeString("productSubtotal", "1");
                    }

                    if (reference.IsDeleted)
                    {
                        xmlWriter.WriteAttributeString("relative", "1");
                    }

                    // selected appears only as 0; the subtotal and position flags around it appear
                    // only as 1.
                    if (!reference.IsCanonical)
                    {
                        xmlWriter.WriteAttributeString("selected", "0");
                    }

                    if (reference.IsTerminal)
                    {
                        xmlWriter.WriteAttributeString("stdDevPSubtotal", "1");
                    }

                    if (reference.IsGrouped)
                    {
                        xmlWriter.WriteAttributeString("stdDevSubtotal", "1");
                    }

                    if (reference.IsSorted)
                    {
                        xmlWriter.WriteAttributeString("sumSubtotal", "1");
                    }

                    if (reference.IsPrimary)
                    {
                        xmlWriter.WriteAttributeString("varPSubtotal", "1");
                    }

                    if (reference.IsFallback)
                    {
                        xmlWriter.WriteAttributeString("varSubtotal", "1");
                    }

                    foreach (var target in reference.Targets)
                    {
                        xmlWriter.WriteStartElement("x");
                        xmlWriter.WriteAttributeString("v", target.ToString(FormatContext.Invariant));
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }

            // Comment is appended raw after references as the last child of pivotArea.
            if (pivotArea.Comment != null)
            {
                xmlWriter.WriteRaw(pivotArea.Comment);
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes xl/pivotCache/pivotCacheRecords{n}.xml for caches that save data and have no rich
        /// records. Each record becomes an r element whose values are positional: value i belongs
        /// to Fields[i]. For IsDirty fields the value is an index into the field's shared items and
        /// is written as x v. For other fields, the shared item at that index is written inline
        /// through WriteSharedItem.
        /// </summary>
        public static void WritePivotCacheRecords(IPackage package, SpreadsheetDocument document)
        {
            // index counts every cache, including the ones skipped below, so the records file
            // keeps the same n as its definition and relationship target.
            var index = 1;
            foreach (var pivotCache in document.Styles.Caches)
            {
                // Rich-record caches are written by WriteRichPivotCacheRecords instead, and caches
                // with SaveData false get no records part from this method.
                if (pivotCache.SaveData && pivotCache.PrivateData.Groups2 == null)
                {
                    var path = $"xl/pivotCache/pivotCacheRecords{index}.xml";
                    var part = package.OpenEntry(path);

                    var xmlWriterSettings = new XmlWriterSettings();
                    xmlWriterSettings.Encoding = new UTF8Encoding(false);

                    using (var stream = part.Open())
                    {
                        using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                        {
                            xmlWriter.WriteStartDocument(true);

                            // The same root name and namespace are used by the rich records
                            // writer; only the part name differs.
                            xmlWriter.WriteStartElement("pivotCacheRecords",
                                "http://schemas.openxmlformats.org/spreadsheetml/2006/main");

                            xmlWriter.WriteAttributeString("xmlns", "r", null,
                                "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                            // count is the plain record count, the same figure GetRecordCount puts
                            // into the definition's recordCount for these caches.
                            xmlWriter.WriteAttributeString("count",
                                pivotCache.Records.Groups.Count.ToString(
                                    FormatContext.Invariant));

                            foreach (var record in pivotCache.Records.Groups)
                            {
                                xmlWriter.WriteStartElement("r");
                                // fieldIndex restarts at 0 for each record, because the values are
                                // matched to fields by position.
                                var fieldIndex = 0;

                                foreach (var recordValue in record)
                                {
                                    var pivotField = pivotCache.Fields[fieldIndex];

                                    if (pivotField.IsDirty)
                                    {
                                        xmlWriter.WriteStartElement("x");
                                        xmlWriter.WriteAttributeString("v",
                                            recordValue.ToString(FormatContext.Invariant));
                                        xmlWriter.WriteEndElement();
                                    } else
                                    {
                                        // A value at or past Items.Count writes nothing for that
                                        // position, so the r element then has one child fewer than
                                        // the record has values.
                                        if (pivotField.Items.Count > recordValue)
                                        {
                                            WriteSharedItem(xmlWriter, pivotField.Items[recordValue]);
                                        }
                                    }

                                    fieldIndex++;
                                }

                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndDocument();
                        }
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Uses the same layout as the plain records part, but reads from Groups2 and writes
        /// richPivotRecords{n}.xml, only for caches whose Groups2 is set. Record values whose
        /// position is at or past Fields.Count are skipped rather than looked up.
        /// </summary>
        public static void WriteRichPivotCacheRecords(IPackage package, SpreadsheetDocument document)
        {
            var index = 1;
            foreach (var pivotCache in document.Styles.Caches)
            {
                if (pivotCache.PrivateData.Groups2 != null)
                {
                    var path = $"xl/pivotCache/richPivotRecords{index}.xml";
                    var part = package.OpenEntry(path);

                    var xmlWriterSettings = new XmlWriterSettings();
                    xmlWriterSettings.Encoding = new UTF8Encoding(false);

                    using (var stream = part.Open())
                    {
                        using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                        {
                            xmlWriter.WriteStartDocument(true);

                            xmlWriter.WriteStartElement("pivotCacheRecords",
                                "http://schemas.openxmlformats.org/spreadsheetml/2006/main");

                            xmlWriter.WriteAttributeString("xmlns", "r", null,
                                "http://schemas.openxmlformats.org/officeDocument/2006/relationships");

                            // count is the rich record count. The definition's recordCount equals
                            // it only when there are no plain records, per GetRecordCount.
                            xmlWriter.WriteAttributeString("count",
                                pivotCache.PrivateData.Groups2.Groups.Count.ToString(
                                    FormatContext.Invariant));

                            foreach (var record in pivotCache.PrivateData.Groups2.Groups)
                            {
                                xmlWriter.WriteStartElement("r");
                                var fieldIndex = 0;

                                foreach (var recordValue in record)
                                {
                                    // Example: with 4 fields and a record of 6 values, the values
                                    // at positions 4 and 5 write nothing, while fieldIndex still
                                    // advances past them.
                                    if (fieldIndex < pivotCache.Fields.Count)
                                    {
                                        var pivotField = pivotCache.Fields[fieldIndex];

                                        if (pivotField.IsDirty)
                                        {
                                            xmlWriter.WriteStartElement("x");
                                            xmlWriter.WriteAttributeString("v",
                                                recordValue.ToString(FormatContext.Invariant));
                                            xmlWriter.WriteEndElement();
                                        }
                                        else
                                        {
                                            if (pivotField.Items.Count > recordValue)
                                            {
                                                WriteSharedItem(xmlWriter, pivotField.Items[recordValue]);
                                            }
                                        }
                                    }

                                    fieldIndex++;
                                }

                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndDocument();
                        }
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Writes xl/pivotTables/_rels/pivotTable{n}.xml.rels for each pivot table. Tables are
        /// numbered across all sheets in GetSheets(false) order, the same walk WritePivotTables
        /// uses, so rels n belongs to pivotTable n. Each part holds a single relationship to the
        /// table's cache definition.
        /// </summary>
        public static void WritePivotTableRelationships(IPackage package, SpreadsheetDocument document)
        {
            var index = 1;

            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = new UTF8Encoding(false);

            foreach (var worksheet in document.GetSheets(false))
            {
                // Numbering continues across sheets instead of restarting per sheet. Example: two
                // tables on the first sheet and one on the second give pivotTable1 through
                // pivotTable3.
                foreach (var pivotTable in worksheet.Conditions.Tables)
                {
                    var path = $"xl/pivotTables/_rels/pivotTable{index}.xml.rels";
                    var part = package.OpenEntry(path);
                    // The single relationship in each part takes rId1.
                    int rid = 1;

                    using (var stream = part.Open())
                    {
                        using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                        {
                            xmlWriter.WriteStartDocument(true);

                            xmlWriter.WriteStartElement("Relationships",
                                "http://schemas.openxmlformats.org/package/2006/relationships");

                            xmlWriter.WriteStartElement("Relationship");
                            xmlWriter.WriteAttributeString("Id", "rId" + rid);
                            rid++;
                            xmlWriter.WriteAttributeString("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition");

                            // The definition number is the cache's position in Caches plus 1, the
                            // same 1-based numbering the cache writers use. Example: a table whose
                            // cache is Caches[2] targets ../pivotCache/pivotCacheDefinition3.xml.
                            var i = 1;
                            i += document.Styles.Caches.IndexOf(pivotTable.cache);

                            // The target is relative to xl/pivotTables, hence the ../ step into
                            // the pivotCache folder.
                            xmlWriter.WriteAttributeString("Target", "../pivotCache/pivotCacheDefinition" + i + ".xml");
                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndDocument();
                        }
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Writes xl/pivotTables/pivotTable{n}.xml for each pivot table, in the same order and
        /// numbering as WritePivotTableRelationships. A table flagged IsDeferred is written from
        /// its Snapshot, and the flag is cleared once its part is written, so a later call writes
        /// the live model. The helpers are called in the order SpreadsheetML defines for the
        /// children of pivotTableDefinition, with all root attributes written first.
        /// </summary>
        public static void WritePivotTables(IPackage package, SpreadsheetDocument document)
        {
            var index = 1;

            var xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Encoding = new UTF8Encoding(false);

            foreach (var worksheet in document.GetSheets(false))
            {
                foreach (var pivotTable in worksheet.Conditions.Tables)
                {
                    var pivotTableToWrite = pivotTable;
                    // Snapshot is read only when IsDeferred is set; otherwise the live model is
                    // written.
                    if (pivotTable.IsDeferred)
                    {
                        pivotTableToWrite = pivotTableToWrite.Snapshot;
                    }
                    var path = $"xl/pivotTables/pivotTable{index}.xml";
                    var part = package.OpenEntry(path);

                    using (var stream = part.Open())
                    {
                        using (var xmlWriter = XmlWriter.Create(stream, xmlWriterSettings))
                        {
                            xmlWriter.WriteStartDocument(true);

                            xmlWriter.WriteStartElement(
                                "pivotTableDefinition",
                                "http://schemas.openxmlformats.org/spreadsheetml/2006/main");

                            // Must run before WriteLocation: it writes only root attributes, which
                            // XmlWriter accepts only while the element still has no content.
                            WritePivotTableDefinition(xmlWriter, document, pivotTableToWrite);

                            WriteLocation(xmlWriter, pivotTableToWrite);

                            WritePivotFields(xmlWriter, pivotTableToWrite);

                            WriteRowFields(xmlWriter, pivotTableToWrite);

                            WriteRowItems(xmlWriter, pivotTableToWrite);

                            WriteColumnFields(xmlWriter, pivotTableToWrite);

                            WriteColumnItems(xmlWriter, pivotTableToWrite);

                            WritePageFields(xmlWriter, pivotTableToWrite);

                            WriteDataFields(xmlWriter, pivotTableToWrite);

                            WriteFormats(xmlWriter, pivotTableToWrite);

                            // Conditional formats come after plain formats and before chart
                            // formats, matching the schema sequence.
                            WriteConditionalFormats(xmlWriter, pivotTableToWrite);

                            WriteChartFormats(xmlWriter, pivotTableToWrite);

                            WritePivotCacheHierarchies(xmlWriter, pivotTableToWrite);

                            WritePivotTableStyleInfo(xmlWriter, pivotTableToWrite);

                            WriteFilters(xmlWriter, pivotTableToWrite);

                            // Row hierarchy usage precedes column hierarchy usage; the boolean
                            // picks which list is written.
                            WritePivotHierarchyUsage(xmlWriter, pivotTableToWrite, true);

                            WritePivotHierarchyUsage(xmlWriter, pivotTableToWrite, false);

                            // The extension list is written from pivotTable rather than
                            // pivotTableToWrite, so for a deferred table it reflects the live
                            // model while the other children reflect the snapshot.
                            WriteExtLst(xmlWriter, pivotTable);

                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndDocument();
                        }
                    }

                    index++;
                    // Cleared only after the part has been written completely.
                    if (pivotTable.IsDeferred)
                    {
                        pivotTable.IsDeferred = false;
                    }
                }
            }
        }

        /// <summary>
        /// Writes the table's extLst. It contains an x14 extension when any of its four values is
        /// set, the xpdl layout-default extension always, and an xxpvi version extension when
        /// dataRoot is set.
        /// </summary>
        private static void WriteExtLst(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            xmlWriter.WriteStartElement("extLst");

            // The guard is the union of the four conditions inside, so the x14 ext is never
            // written empty.
            if (pivotTable.showRowTotals || pivotTable.showColTotals || !string.IsNullOrEmpty(pivotTable.title) || !string.IsNullOrEmpty(pivotTable.altText))
            {
                xmlWriter.WriteStartElement("ext");

                xmlWriter.WriteAttributeString("uri", "{962EF5D1-5CA2-4c93-8EF4-DBF5C05439D2}");

                xmlWriter.WriteAttributeString("xmlns", "x14", null,
                    "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");

                xmlWriter.WriteStartElement("x14", "pivotTableDefinition", null);

                if (pivotTable.showColTotals)
                {
                    xmlWriter.WriteAttributeString("fillDownLabelsDefault", "1");
                }

                if (pivotTable.showRowTotals)
                {
                    xmlWriter.WriteAttributeString("hideValuesRow", "1");
                }

                // title supplies altText and altText supplies altTextSummary; null and empty
                // strings both count as unset.
                if (!string.IsNullOrEmpty(pivotTable.title))
                {
                    xmlWriter.WriteAttributeString("altText", pivotTable.title);
                }

                if (!string.IsNullOrEmpty(pivotTable.altText))
                {
                    xmlWriter.WriteAttributeString("altTextSummary", pivotTable.altText);
                }

                // The xm declaration is added after the other attributes, which is still valid
                // because x14:pivotTableDefinition has no content yet.
                xmlWriter.WriteAttributeString("xmlns", "xm", null,
                    "http://schemas.microsoft.com/office/excel/2006/main");

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteStartElement("ext");

            xmlWriter.WriteAttributeString("uri",
                "{747A6164-185A-40DC-8AA5-F01512510D54}");

            xmlWriter.WriteAttributeString("xmlns", "xpdl", null,
                "http://schemas.microsoft.com/office/spreadsheetml/2016/pivotdefaultlayout");

            xmlWriter.WriteStartElement("xpdl", "pivotTableDefinition16",
                null);

            // These defaults appear only in their non-default form: 0 for the first two and 1 for
            // InsertBlankRowDefault.
            if (!pivotTable.RowsHidden)
            {
                xmlWriter.WriteAttributeString("SubtotalsOnTopDefault", "0");
            }

            if (!pivotTable.ColsHidden)
            {
                xmlWriter.WriteAttributeString("EnabledSubtotalsDefault", "0");
            }

            if (pivotTable.DataHidden)
            {
                xmlWriter.WriteAttributeString("InsertBlankRowDefault", "1");
            }

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            // dataRoot is written as escaped text of lastUpdateFeature inside pivotVersionInfo.
            if (pivotTable.dataRoot != null)
            {
                xmlWriter.WriteStartElement("ext");

                xmlWriter.WriteAttributeString("uri",
                    "{9F748A41-CAEA-4470-BF7A-CE61E8FFA7F9}");

                xmlWriter.WriteAttributeString("xmlns", "xxpvi", null,
                    "http://schemas.microsoft.com/office/spreadsheetml/2022/pivotVersionInfo");

                xmlWriter.WriteStartElement("xxpvi", "pivotVersionInfo",
                    null);

                xmlWriter.WriteStartElement("xxpvi", "lastUpdateFeature",
                    null);

                xmlWriter.WriteString(pivotTable.dataRoot);

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes every attribute of the pivotTableDefinition root from the model; the caller has
        /// already started the root and writes the children after this returns. Most flags are
        /// written only in their non-default form, either a 0 when the field is false or a 1 when
        /// it is true. The model field that feeds each attribute is the one tested in its
        /// condition.
        /// </summary>
        private static void WritePivotTableDefinition(XmlWriter xmlWriter, SpreadsheetDocument document,
            PivotTableModel spxPivotTable)
        {
            if (spxPivotTable.customListName != null)
            {
                xmlWriter.WriteAttributeString("name", spxPivotTable.customListName);
            }

            // cacheId is always written, taken from SheetIndex.
            xmlWriter.WriteAttributeString("cacheId",
            spxPivotTable.SheetIndex.ToString(FormatContext.Invariant));

            if (!spxPivotTable.showColGrand)
            {
                xmlWriter.WriteAttributeString("applyNumberFormats", "0");
            }

            if (!spxPivotTable.showColHeaders)
            {
                xmlWriter.WriteAttributeString("applyBorderFormats", "0");
            }

            if (!spxPivotTable.showRowGrand)
            {
                xmlWriter.WriteAttributeString("applyFontFormats", "0");
            }

            if (!spxPivotTable.showFilters)
            {
                xmlWriter.WriteAttributeString("applyPatternFormats", "0");
            }

            if (!spxPivotTable.showRowHeaders)
            {
                xmlWriter.WriteAttributeString("applyAlignmentFormats", "0");
            }

            if (spxPivotTable.showSubtotals)
            {
                xmlWriter.WriteAttributeString("applyWidthHeightFormats", "1");
            }

            // dataCaption is always written, taken from valuesFieldName.
            xmlWriter.WriteAttributeString("dataCaption", spxPivotTable.valuesFieldName);

            // The comparison is ordinal and case-sensitive, so only the exact string "Grand Total"
            // suppresses grandTotalCaption; "grand total", for example, is written.
            if (!("Grand Total".Equals(spxPivotTable.errorCaption)))
            {
                xmlWriter.WriteAttributeString("grandTotalCaption", spxPivotTable.errorCaption);
            }

            if (spxPivotTable.DataCaption != null)
            {
                xmlWriter.WriteAttributeString("errorCaption", spxPivotTable.DataCaption);
            }

            if (spxPivotTable.IsRowOrientation)
            {
                xmlWriter.WriteAttributeString("showError", "1");
            }

            if (spxPivotTable.ValuesLabel != null)
            {
                xmlWriter.WriteAttributeString("missingCaption", spxPivotTable.ValuesLabel);
            }

            if (!spxPivotTable.IsColOrientation)
            {
                xmlWriter.WriteAttributeString("showMissing", "0");
            }

            // updatedVersion needs a positive value.
            if (spxPivotTable.refreshOnOpenCount > 0)
            {
                xmlWriter.WriteAttributeString("updatedVersion", spxPivotTable.refreshOnOpenCount.ToString(FormatContext.Invariant));
            }

            // minRefreshableVersion is bounded by maxRowCount, the value written as createdVersion
            // below. Example: pageColumns 3 with maxRowCount 6 writes 3, while pageColumns 7 or 0
            // writes nothing.
            if (spxPivotTable.pageColumns > 0 && spxPivotTable.pageColumns <= spxPivotTable.maxRowCount)
            {
                xmlWriter.WriteAttributeString("minRefreshableVersion", spxPivotTable.pageColumns.ToString(FormatContext.Invariant));
            }

            if (spxPivotTable.showOutline)
            {
                xmlWriter.WriteAttributeString("printDrill", "1");
            }

            if (!spxPivotTable.allowSort)
            {
                xmlWriter.WriteAttributeString("showDrill", "0");
            }

            if (!spxPivotTable.allowRefresh)
            {
                xmlWriter.WriteAttributeString("showDataTips", "0");
            }

            if (!spxPivotTable.fillLabels)
            {
                xmlWriter.WriteAttributeString("enableDrill", "0");
            }

            if (!spxPivotTable.showCompact)
            {
                xmlWriter.WriteAttributeString("preserveFormatting", "0");
            }

            if (spxPivotTable.autoRefresh)
            {
                xmlWriter.WriteAttributeString("useAutoFormatting", "1");
            }

            // pageWrap is written only when PageSize is positive.
            if (spxPivotTable.PageSize > 0)
            {
                xmlWriter.WriteAttributeString("pageWrap", spxPivotTable.PageSize.ToString(FormatContext.Invariant));
            }

            if (spxPivotTable.ShowGridLines)
            {
                xmlWriter.WriteAttributeString("pageOverThenDown", "1");
            }

            if (!spxPivotTable.showDrillIndicators)
            {
                xmlWriter.WriteAttributeString("rowGrandTotals", "0");
            }

            if (!spxPivotTable.showValuesAxis)
            {
                xmlWriter.WriteAttributeString("colGrandTotals", "0");
            }

            if (spxPivotTable.rowGrandVisible)
            {
                xmlWriter.WriteAttributeString("itemPrintTitles", "1");
            }

            if (spxPivotTable.saveData)
            {
                xmlWriter.WriteAttributeString("fieldPrintTitles", "1");
            }

            if (spxPivotTable.ShowPageField)
            {
                xmlWriter.WriteAttributeString("mergeItem", "1");
            }

            // createdVersion is written only when positive.
            if (spxPivotTable.maxRowCount > 0)
            {
                xmlWriter.WriteAttributeString("createdVersion", spxPivotTable.maxRowCount.ToString(FormatContext.Invariant));
            }

            // indent is always written: a negative pageIndex becomes 127 and any other value is
            // written as it is. Example: -1 gives 127, 0 gives 0 and 2 gives 2.
            if (spxPivotTable.pageIndex < 0)
            {
                xmlWriter.WriteAttributeString("indent", "127");
            }
            else if (spxPivotTable.pageIndex >= 0)
            {
                xmlWriter.WriteAttributeString("indent",
                    spxPivotTable.pageIndex.ToString(
                        FormatContext.Invariant));
            }

            if (spxPivotTable.compactLayout)
            {
                xmlWriter.WriteAttributeString("asteriskTotals", "1");
            }

            // autoFormatId is written only for a positive dataFieldIndex.
            if (spxPivotTable.dataFieldIndex > 0)
            {
                xmlWriter.WriteAttributeString("autoFormatId", spxPivotTable.dataFieldIndex.ToString(FormatContext.Invariant));
            }

            if (spxPivotTable.valuesCaption != null)
            {
                xmlWriter.WriteAttributeString("colHeaderCaption", spxPivotTable.valuesCaption);
            }

            if (!spxPivotTable.isSingleData)
            {
                xmlWriter.WriteAttributeString("compact", "0");
            }

            if (!spxPivotTable.hasGrandTotals)
            {
                xmlWriter.WriteAttributeString("compactData", "0");
            }

            if (spxPivotTable.HasHiddenRow)
            {
                xmlWriter.WriteAttributeString("dataOnRows", "1");
            }

            // dataPosition is written only for a positive PageRowIndex, so 0 is left out.
            if (spxPivotTable.PageRowIndex > 0)
            {
                xmlWriter.WriteAttributeString("dataPosition", spxPivotTable.PageRowIndex.ToString(FormatContext.Invariant));
            }

            if (spxPivotTable.mergeLabels)
            {
                xmlWriter.WriteAttributeString("disableFieldList", "1");
            }

            if (spxPivotTable.repeatLabels)
            {
                xmlWriter.WriteAttributeString("editData", "1");
            }

            if (!spxPivotTable.showErrorValues)
            {
                xmlWriter.WriteAttributeString("enableFieldProperties", "0");
            }

            if (!spxPivotTable.showEmptyCells)
            {
                xmlWriter.WriteAttributeString("enableWizard", "0");
            }

            if (spxPivotTable.pageOverThenDown)
            {
                xmlWriter.WriteAttributeString("gridDropZones", "1");
            }

            if (spxPivotTable.printTitles)
            {
                xmlWriter.WriteAttributeString("immersive", "1");
            }

            if (spxPivotTable.colGrandVisible)
            {
                xmlWriter.WriteAttributeString("mdxSubqueries", "1");
            }

            if (!spxPivotTable.ShowButtons)
            {
                xmlWriter.WriteAttributeString("showHeaders", "0");
            }

            if (spxPivotTable.showDataHeaders)
            {
                xmlWriter.WriteAttributeString("outline", "1");
            }

            if (spxPivotTable.showEmptyRows)
            {
                xmlWriter.WriteAttributeString("outlineData", "1");
            }

            if (!spxPivotTable.useCustomList)
            {
                xmlWriter.WriteAttributeString("multipleFieldFilters", "0");
            }

            // chartFormat is written only for a positive pageFieldIndex.
            if (spxPivotTable.pageFieldIndex > 0)
            {
                xmlWriter.WriteAttributeString("chartFormat",
                    spxPivotTable.pageFieldIndex.ToString(FormatContext.Invariant));
            }

            if (spxPivotTable.enableDrill)
            {
                xmlWriter.WriteAttributeString("fieldListSortAscending", "1");
            }

            if (!spxPivotTable.autoFit)
            {
                xmlWriter.WriteAttributeString("customListSort", "0");
            }

            if (spxPivotTable.rowHeaderText != null)
            {
                xmlWriter.WriteAttributeString("pageStyle",
                    spxPivotTable.rowHeaderText);
            }

            if (spxPivotTable.showTotals)
            {
                xmlWriter.WriteAttributeString("published", "1");
            }

            if (spxPivotTable.drillCaption != null)
            {
                xmlWriter.WriteAttributeString("rowHeaderCaption",
                    spxPivotTable.drillCaption);
            }

            if (!spxPivotTable.showFieldHeaders)
            {
                xmlWriter.WriteAttributeString("showCalcMbrs", "0");
            }

            if (!spxPivotTable.showDataCaption)
            {
                xmlWriter.WriteAttributeString("showDataDropDown", "0");
            }

            if (!spxPivotTable.allowFilter)
            {
                xmlWriter.WriteAttributeString("showDropZones", "0");
            }

            if (!spxPivotTable.allowGroup)
            {
                xmlWriter.WriteAttributeString("showEmptyCol", "0");
            }

            if (!spxPivotTable.allowLayout)
            {
                xmlWriter.WriteAttributeString("showEmptyRow", "0");
            }

            if (!spxPivotTable.autoSize)
            {
                xmlWriter.WriteAttributeString("showItems", "0");
            }

            if (!spxPivotTable.autoFormat)
            {
                xmlWriter.WriteAttributeString("showMemberPropertyTips", "0");
            }

            if (!spxPivotTable.preserveFormatting)
            {
                xmlWriter.WriteAttributeString("showMultipleLabel", "0");
            }

            if (spxPivotTable.showDrillDown)
            {
                xmlWriter.WriteAttributeString("subtotalHiddenItems", "1");
            }

            if (spxPivotTable.name != null)
            {
                xmlWriter.WriteAttributeString("tag",
                    spxPivotTable.name);
            }

            if (spxPivotTable.dataSourceName != null)
            {
                xmlWriter.WriteAttributeString("vacatedStyle",
                    spxPivotTable.dataSourceName);
            }

            if (!spxPivotTable.showHeaders)
            {
                xmlWriter.WriteAttributeString("visualTotals", "0");
            }
        }

        /// <summary>
        /// Writes pivotFields, or nothing at all when the table has no fields. Each pivotField gets
        /// its attributes from WriteField, followed by items, autoSortScope and extLst, in that
        /// order.
        /// </summary>
        private static void WritePivotFields(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.fields.Count == 0)
            {
                return;
            }

            xmlWriter.WriteStartElement("pivotFields");
            xmlWriter.WriteAttributeString("count", pivotTable.fields.Count.ToString(FormatContext.Invariant));

            foreach (var field in pivotTable.fields)
            {
                xmlWriter.WriteStartElement("pivotField");

                WriteField(xmlWriter, field);

                // Fields on the values axis never write an items list, even when they hold items.
                if (field.Items.Count > 0 && field.Axis != PivotFieldPlacement.AxisValues)
                {
                    xmlWriter.WriteStartElement("items");
                    xmlWriter.WriteAttributeString("count", field.Items.Count.ToString(FormatContext.Invariant));

                    foreach (var pi in field.Items)
                    {
                        xmlWriter.WriteStartElement("item");

                        // d sits inside the c condition, so it never appears without c.
                        if (pi.h)
                        {
                            xmlWriter.WriteAttributeString("c", "1");

                            if (pi.i)
                            {
                                xmlWriter.WriteAttributeString("d", "1");
                            }
                        }

                        if (!pi.j)
                        {
                            xmlWriter.WriteAttributeString("e", "0");
                        }

                        if (pi.DataOnly)
                        {
                            xmlWriter.WriteAttributeString("f", "1");
                        }

                        if (pi.r)
                        {
                            xmlWriter.WriteAttributeString("h", "1");
                        }

                        if (pi.k)
                        {
                            xmlWriter.WriteAttributeString("m", "1");
                        }

                        // n is written only when Name is non-null.
                        if (pi.Name != null)
                        {
                            xmlWriter.WriteAttributeString("n", pi.Name);
                        }

                        if (pi.m)
                        {
                            xmlWriter.WriteAttributeString("s", "1");
                        }

                        if (!pi.s)
                        {
                            xmlWriter.WriteAttributeString("sd", "0");
                        }

                        // Each item carries either t, the ItemType name in camel case, or x from
                        // pi.x, never both. x is written only for Index items.
                        if (pi.ItemType != PivotSummaryFunction.Index)
                        {
                            xmlWriter.WriteAttributeString("t",
                                VisibilityConverter.ToCamelCase(pi.ItemType.ToString()));
                        }
                        else
                        {
                            xmlWriter.WriteAttributeString("x",
                                pi.x.ToString(FormatContext.Invariant));
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement(); //items
                }

                // autoSortScope wraps the pivotArea written from Filter.
                if (field.Filter != null)
                {
                    xmlWriter.WriteStartElement("autoSortScope");
                    WritePivotArea(xmlWriter, field.Filter, false);
                    xmlWriter.WriteEndElement();
                }

                // extLst appears when either extension is needed, and each ext inside is then
                // written only under its own condition.
                if (field.IsOutlineCollapsed || field.LastSortIndex != -1)
                {
                    xmlWriter.WriteStartElement("extLst");

                    if (field.IsOutlineCollapsed)
                    {
                        xmlWriter.WriteStartElement("ext");

                        xmlWriter.WriteAttributeString("uri",
                            "{2946ED86-A175-432a-8AC1-64E0C546D7DE}");

                        xmlWriter.WriteAttributeString("xmlns", "x14", null,
                            "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");

                        xmlWriter.WriteStartElement("x14", "pivotField", null);

                        xmlWriter.WriteAttributeString("fillDownLabels", "1");
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                    }

                    // LastSortIndex becomes the version attribute of ignorableAfterVersion; -1
                    // leaves the extension out.
                    if (field.LastSortIndex != -1)
                    {
                        xmlWriter.WriteStartElement("ext");

                        xmlWriter.WriteAttributeString("uri",
                            "{7ABAD63E-2A86-4513-9825-C419ED9F8A65}");

                        xmlWriter.WriteAttributeString("xmlns", "xxpim", null,
                            "http://schemas.microsoft.com/office/spreadsheetml/2020/pivotNov2020");

                        xmlWriter.WriteStartElement("xxpim",
                            "ignorableAfterVersion", null);
                        xmlWriter.WriteAttributeString("version",
                            field.LastSortIndex.ToString(FormatContext.Invariant));
                        xmlWriter.WriteEndElement();

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement(); //pivot field
            }

            xmlWriter.WriteEndElement(); //pivotFields
        }

        /// <summary>
        /// Writes the attributes of one pivotField from a PivotField. It writes no elements, so it
        /// must run while the pivotField element still has no content.
        /// </summary>
        private static void WriteField(XmlWriter xmlWriter, PivotField field)
        {
            // name is written only when DisplayName differs from SourceName.
            if (!field.DisplayName.Equals(field.SourceName))
            {
                xmlWriter.WriteAttributeString("name", field.DisplayName);
            }

            // axis is omitted for both AxisValues and Hidden; other placements are written as
            // camel-cased member names.
            if (field.Axis != PivotFieldPlacement.AxisValues && field.Axis != PivotFieldPlacement.Hidden)
            {
                xmlWriter.WriteAttributeString(
                    "axis",
                    VisibilityConverter.ToCamelCase(field.Axis.ToString()));
            }

            if (field.IsLayoutLocked)
            {
                xmlWriter.WriteAttributeString(
                    "allDrilled", "1");
            }

            if (field.IsFilterLocked)
            {
                xmlWriter.WriteAttributeString(
                    "autoShow", "1");
            }

            if (field.IsDataField)
            {
                xmlWriter.WriteAttributeString("dataField", "1");
            }

            if (!field.IsCompact)
            {
                xmlWriter.WriteAttributeString("compact", "0");
            }

            // numFmtId uses >= 0, so 0 is written.
            if (field.NumberFormatId >= 0)
            {
                xmlWriter.WriteAttributeString("numFmtId", field.NumberFormatId.ToString(FormatContext.Invariant));
            }

            if (!field.UseTabularLayout)
            {
                xmlWriter.WriteAttributeString("outline", "0");
            }

            if (!field.IsIncluded)
            {
                xmlWriter.WriteAttributeString("subtotalTop", "0");
            }

            if (field.NeedsRebuild)
            {
                xmlWriter.WriteAttributeString("multipleItemSelectionAllowed", "1");
            }

            if (!field.IsVisibleInLayout)
            {
                xmlWriter.WriteAttributeString("showAll", "0");
            }

            if (field.ShowEmptyItems)
            {
                xmlWriter.WriteAttributeString("insertBlankRow", "1");
            }

            if (field.IsOutline)
            {
                xmlWriter.WriteAttributeString("insertPageBreak", "1");
            }

            if (field.IsRepeatLabels)
            {
                xmlWriter.WriteAttributeString("includeNewItemsInFilter", "1");
            }

            // Each subtotal flag appears only as 1, and the drag flags further down only as 0.
            if (field.HasSumSubtotal)
            {
                xmlWriter.WriteAttributeString("sumSubtotal", "1");
            }

            if (field.HasCountSubtotal)
            {
                xmlWriter.WriteAttributeString("countASubtotal", "1");
            }

            if (field.HasAverageSubtotal)
            {
                xmlWriter.WriteAttributeString("avgSubtotal", "1");
            }

            if (field.HasMaxSubtotal)
            {
                xmlWriter.WriteAttributeString("maxSubtotal", "1");
            }

            if (field.HasMinSubtotal)
            {
                xmlWriter.WriteAttributeString("minSubtotal", "1");
            }

            if (field.HasProductSubtotal)
            {
                xmlWriter.WriteAttributeString("productSubtotal", "1");
            }

            if (field.HasCountNumsSubtotal)
            {
                xmlWriter.WriteAttributeString("countSubtotal", "1");
            }

            if (field.HasStdDevSubtotal)
            {
                xmlWriter.WriteAttributeString("stdDevSubtotal", "1");
            }

            if (field.HasStdDevPSubtotal)
            {
                xmlWriter.WriteAttributeString("stdDevPSubtotal", "1");
            }

            if (field.ShowDetail)
            {
                xmlWriter.WriteAttributeString("dataSourceSort", "1");
            }

            if (field.ShowSubtotalsAtTop)
            {
                xmlWriter.WriteAttributeString("defaultAttributeDrillState", "1");
            }

            if (!field.AllowHiddenAxis)
            {
                xmlWriter.WriteAttributeString("dragOff", "0");
            }

            if (!field.AllowColumnAxis)
            {
                xmlWriter.WriteAttributeString("dragToCol", "0");
            }

            if (!field.AllowValuesAxis)
            {
                xmlWriter.WriteAttributeString("dragToData", "0");
            }

            if (!field.AllowPageAxis)
            {
                xmlWriter.WriteAttributeString("dragToPage", "0");
            }

            if (!field.AllowRowAxis)
            {
                xmlWriter.WriteAttributeString("dragToRow", "0");
            }

            if (field.IsCalculated)
            {
                xmlWriter.WriteAttributeString("hiddenLevel", "1");
            }

            if (field.IsMissingItemsHidden)
            {
                xmlWriter.WriteAttributeString("hideNewItems", "1");
            }

            // itemPageCount is omitted when TopNCount is exactly 10; for example, 20 writes
            // itemPageCount="20".
            if (field.TopNCount != 10)
            {
                xmlWriter.WriteAttributeString("itemPageCount", field.TopNCount.ToString(FormatContext.Invariant));
            }

            if (field.IsSorted)
            {
                xmlWriter.WriteAttributeString("measureFilter", "1");
            }

            if (field.IsSortedByValue)
            {
                xmlWriter.WriteAttributeString("nonAutoSortDefault", "1");
            }

            if (field.IsTopTen)
            {
                xmlWriter.WriteAttributeString("serverField", "1");
            }

            if (!field.IsPaginated)
            {
                xmlWriter.WriteAttributeString("showDropDowns", "0");
            }

            if (field.IsFiltered)
            {
                xmlWriter.WriteAttributeString("showPropAsCaption", "1");
            }

            if (field.IsDateGrouped)
            {
                xmlWriter.WriteAttributeString("showPropCell", "1");
            }

            if (field.HasCustomFormat)
            {
                xmlWriter.WriteAttributeString("showPropTip", "1");
            }

            // sortType is omitted for Manual.
            if (field.LayoutMode != PivotSortMode.Manual)
            {
                xmlWriter.WriteAttributeString("sortType", VisibilityConverter.ToCamelCase(field.LayoutMode.ToString()));
            }

            // rankBy is written for ValueSortIndex >= 0, so 0 is written.
            if (field.ValueSortIndex >= 0)
            {
                xmlWriter.WriteAttributeString("rankBy", field.ValueSortIndex.ToString(FormatContext.Invariant));
            }

            if (!field.IsAutomaticSubtotal)
            {
                xmlWriter.WriteAttributeString("defaultSubtotal", "0");
            }

            if (field.CustomName != null)
            {
                xmlWriter.WriteAttributeString("subtotalCaption", field.CustomName);
            }

            if (!field.ShowTotals)
            {
                xmlWriter.WriteAttributeString("topAutoShow", "0");
            }

            if (field.Caption != null)
            {
                xmlWriter.WriteAttributeString("uniqueMemberProperty", field.Caption);
            }

            if (field.HasVarSubtotal)
            {
                xmlWriter.WriteAttributeString("varSubtotal", "1");
            }

            if (field.HasVarPSubtotal)
            {
                xmlWriter.WriteAttributeString("varPSubtotal", "1");
            }
        }

        /// <summary>
        /// Writes location, whose ref is always the DataRange text. The three offsets are written
        /// for values &gt;= 0, and the two page counts only when positive.
        /// </summary>
        private static void WriteLocation(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            xmlWriter.WriteStartElement("location");

            xmlWriter.WriteAttributeString("ref", pivotTable.DataRange.ToString());

            if (pivotTable.PageSpan >= 0)
            {
                xmlWriter.WriteAttributeString("firstHeaderRow", pivotTable.PageSpan.ToString(FormatContext.Invariant));
            }

            if (pivotTable.RowLabelWidth >= 0)
            {
                xmlWriter.WriteAttributeString(
                    "firstDataRow", pivotTable.RowLabelWidth.ToString(FormatContext.Invariant));
            }

            if (pivotTable.ColLabelHeight >= 0)
            {
                xmlWriter.WriteAttributeString("firstDataCol", pivotTable.ColLabelHeight.ToString(FormatContext.Invariant));
            }

            if (pivotTable.RowNestingDepth > 0)
            {
                xmlWriter.WriteAttributeString("rowPageCount", pivotTable.RowNestingDepth.ToString(FormatContext.Invariant));
            }

            if (pivotTable.GridDepth > 0)
            {
                xmlWriter.WriteAttributeString("colPageCount", pivotTable.GridDepth.ToString(FormatContext.Invariant));
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// rowFields lists rowAxis entries as field x values in axis order; nothing is written for
        /// an empty axis.
        /// </summary>
        private static void WriteRowFields(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.rowAxis.Count > 0)
            {
                xmlWriter.WriteStartElement("rowFields");
                xmlWriter.WriteAttributeString("count", pivotTable.rowAxis.Count.ToString(FormatContext.Invariant));

                foreach (var rowField in pivotTable.rowAxis)
                {
                    xmlWriter.WriteStartElement("field");
                    xmlWriter.WriteAttributeString("x", rowField.ToString(FormatContext.Invariant));
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// rowItems is skipped when RowLabels is null or empty; each entry goes through WriteItem.
        /// </summary>
        private static void WriteRowItems(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            var rowItems = pivotTable.RowLabels;

            if (rowItems != null && rowItems.Count > 0)
            {
                xmlWriter.WriteStartElement("rowItems");
                xmlWriter.WriteAttributeString("count", rowItems.Count.ToString(FormatContext.Invariant));

                foreach (var value in rowItems)
                {
                    WriteItem(xmlWriter, value);
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes one i element with optional t, r and i attributes, then one x per SubtotalIndexes
        /// entry. An entry of 0 or below gives a bare x with no v. Example: [0, 2] writes
        /// &lt;x/&gt;&lt;x v="2"/&gt;.
        /// </summary>
        private static void WriteItem(XmlWriter xmlWriter, PivotFieldSettings value)
        {
            xmlWriter.WriteStartElement("i");

            // t is omitted for Index.
            if (value.SortMode != PivotSummaryFunction.Index)
            {
                xmlWriter.WriteAttributeString("t", VisibilityConverter.ToCamelCase(value.SortMode.ToString()));
            }

            // r and i are written only when positive.
            if (value.Position > 0)
            {
                xmlWriter.WriteAttributeString("r", value.Position.ToString(FormatContext.Invariant));
            }

            if (value.AutoSortIndex > 0)
            {
                xmlWriter.WriteAttributeString("i", value.AutoSortIndex.ToString(FormatContext.Invariant));
            }

            if (value.SubtotalIndexes.Count > 0)
            {
                foreach (var pterv in value.SubtotalIndexes)
                {
                    xmlWriter.WriteStartElement("x");

                    if (pterv > 0)
                    {
                        xmlWriter.WriteAttributeString("v", pterv.ToString(FormatContext.Invariant));
                    }

                    xmlWriter.WriteEndElement();
                }
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// colFields lists colAxis entries as field x values in axis order; nothing is written for
        /// an empty axis.
        /// </summary>
        private static void WriteColumnFields(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.colAxis.Count > 0)
            {
                xmlWriter.WriteStartElement("colFields");
                xmlWriter.WriteAttributeString("count", pivotTable.colAxis.Count.ToString(FormatContext.Invariant));

                foreach (var colField in pivotTable.colAxis)
                {
                    xmlWriter.WriteStartElement("field");
                    xmlWriter.WriteAttributeString("x", colField.ToString(FormatContext.Invariant));
                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// colItems is skipped when ColLabels is null or empty and otherwise uses the same
        /// WriteItem layout as rowItems.
        /// </summary>
        private static void WriteColumnItems(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            var colItems = pivotTable.ColLabels;

            if (colItems != null && colItems.Count > 0)
            {
                xmlWriter.WriteStartElement("colItems");
                xmlWriter.WriteAttributeString("count", colItems.Count.ToString(FormatContext.Invariant));

                foreach (var value in colItems)
                {
                    WriteItem(xmlWriter, value);
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes pageFields, one pageField per entry. The strings are written when non-null, and
        /// fld, item and hier are written when non-negative.
        /// </summary>
        private static void WritePageFields(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.pageFields.Count > 0)
            {
                xmlWriter.WriteStartElement("pageFields");
                xmlWriter.WriteAttributeString("count", pivotTable.pageFields.Count.ToString(FormatContext.Invariant));

                foreach (var dataField in pivotTable.pageFields)
                {
                    xmlWriter.WriteStartElement("pageField");

                    if (dataField.Caption != null)
                    {
                        xmlWriter.WriteAttributeString("name", dataField.Caption);
                    }

                    if (dataField.RowIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString("fld", dataField.RowIndex.ToString(FormatContext.Invariant));
                    }

                    if (dataField.Name != null)
                    {
                        xmlWriter.WriteAttributeString("cap", dataField.Name);
                    }

                    if (dataField.Order >= 0)
                    {
                        xmlWriter.WriteAttributeString("item", dataField.Order.ToString(FormatContext.Invariant));
                    }

                    if (dataField.ColumnIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString("hier",
                            dataField.ColumnIndex.ToString(FormatContext.Invariant));
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes dataFields, one dataField per entry. The display calculation is handled in one of
        /// two ways: the first case group is written as showDataAs on the dataField, and the second
        /// as pivotShowAs inside an x14 extension. NoAdditionalCalculation and any unlisted value
        /// write neither. The extLst follows the attributes and holds whichever extensions are
        /// needed.
        /// </summary>
        private static void WriteDataFields(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.dataFields.Count > 0)
            {
                xmlWriter.WriteStartElement("dataFields");
                xmlWriter.WriteAttributeString("count", pivotTable.dataFields.Count.ToString(FormatContext.Invariant));

                foreach (var dataField in pivotTable.dataFields)
                {
                    xmlWriter.WriteStartElement("dataField");

                    if (dataField.Name != null)
                    {
                        xmlWriter.WriteAttributeString("name", dataField.Name);
                    }

                    if (dataField.FieldIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString("fld", dataField.FieldIndex.ToString(FormatContext.Invariant));
                    }

                    // subtotal is omitted for Sum; other functions are written as camel-cased
                    // member names.
                    if (dataField.Function != ConsolidationFunction.Sum)
                    {
                        xmlWriter.WriteAttributeString("subtotal", VisibilityConverter.ToCamelCase(dataField.Function.ToString()));
                    }

                    if (dataField.BaseFieldIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString("baseField", dataField.BaseFieldIndex.ToString(FormatContext.Invariant));
                    }

                    if (dataField.BaseItemIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString("baseItem", dataField.BaseItemIndex.ToString(FormatContext.Invariant));
                    }

                    if (dataField.NumberFormatIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString("numFmtId", dataField.NumberFormatIndex.ToString(FormatContext.Invariant));
                    }

                    // writeExtLstExt records that the calculation belongs in the extension,
                    // because the extLst cannot start until every dataField attribute has been
                    // written.
                    var writeExtLstExt = false;

                    if (dataField.Calculation != PivotFieldCalculation.NoAdditionalCalculation)
                    {
                        switch (dataField.Calculation)
                        {
                            case PivotFieldCalculation.DifferenceFrom:
                            case PivotFieldCalculation.Index:
                            case PivotFieldCalculation.PercentDifferenceFrom:
                            case PivotFieldCalculation.PercentOf:
                            case PivotFieldCalculation.PercentOfColumn:
                            case PivotFieldCalculation.PercentOfRow:
                            case PivotFieldCalculation.PercentOfTotal:
                            case PivotFieldCalculation.RunningTotal:
                                xmlWriter.WriteAttributeString("showDataAs",
                                    CellKey.GetShowDataAs(dataField.Calculation));
                                break;
                            case PivotFieldCalculation.PercentOfParent:
                            case PivotFieldCalculation.PercentOfParentColumn:
                            case PivotFieldCalculation.PercentOfParentRow:
                            case PivotFieldCalculation.PercentRunningTotal:
                            case PivotFieldCalculation.RankAscending:
                            case PivotFieldCalculation.RankDecending:
                                writeExtLstExt = true;
                                break;
                        }
                    }

                    // FutureData of -1 means none. Any other value adds the xxpim ext, either
                    // alone or after the x14 ext.
                    if (writeExtLstExt || dataField.FutureData != -1)
                    {
                        xmlWriter.WriteStartElement("extLst");

                        if (writeExtLstExt)
                        {
                            WriteExtLstExt(xmlWriter, dataField.Calculation);
                        }

                        if (dataField.FutureData != -1)
                        {
                            xmlWriter.WriteStartElement("ext");

                            xmlWriter.WriteAttributeString("uri",
                                "{122EB659-6506-43C2-A71E-23821C81ECCF}");

                            xmlWriter.WriteAttributeString("xmlns", "xxpim", null,
                                "http://schemas.microsoft.com/office/spreadsheetml/2020/pivotNov2020");

                            xmlWriter.WriteStartElement("xxpim",
                                "dataFieldFutureData",
                                null);

                            xmlWriter.WriteAttributeString("version",
                                dataField.FutureData.ToString(FormatContext.Invariant));

                            // sourceField is written unless FutureDataSourceField is -1.
                            if (dataField.FutureDataSourceField != -1)
                            {
                                xmlWriter.WriteAttributeString("sourceField",
                                    dataField.FutureDataSourceField.ToString(FormatContext.Invariant));
                            }

                            xmlWriter.WriteEndElement();

                            xmlWriter.WriteEndElement();
                        }

                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement(); //dataField
                }

                xmlWriter.WriteEndElement(); //dataFields
            }
        }

        /// <summary>
        /// Writes the x14 dataField extension. pivotShowAs comes from the same
        /// CellKey.GetShowDataAs mapping used for showDataAs, so both routes spell a calculation
        /// the same way.
        /// </summary>
        private static void WriteExtLstExt(XmlWriter xmlWriter, PivotFieldCalculation calculation)
        {
            xmlWriter.WriteStartElement("ext");

            xmlWriter.WriteAttributeString("uri",
                "{E15A36E0-9728-4e99-A89B-3F7291B0FE68}");

            xmlWriter.WriteAttributeString("xmlns", "x14", null,
                "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");

            xmlWriter.WriteStartElement("x14",
                "dataField",
                null);

            xmlWriter.WriteAttributeString("pivotShowAs",
                CellKey.GetShowDataAs(calculation));

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes pivotHierarchies from sortKeys, one pivotHierarchy per entry. Each entry writes
        /// its attributes, then mps and members children when present, then a raw tail fragment.
        /// </summary>
        private static void WritePivotCacheHierarchies(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.sortKeys.Count > 0)
            {
                xmlWriter.WriteStartElement("pivotHierarchies");
                xmlWriter.WriteAttributeString("count", pivotTable.sortKeys.Count.ToString(FormatContext.Invariant));

                foreach (var cacheHierarchy in pivotTable.sortKeys)
                {
                    xmlWriter.WriteStartElement("pivotHierarchy");

                    if (cacheHierarchy.Caption != null)
                    {
                        xmlWriter.WriteAttributeString("caption", cacheHierarchy.Caption);
                    }

                    // dragOff, dragToRow, dragToCol and dragToPage appear only as 0, while
                    // dragToData appears only as 1.
                    if (!cacheHierarchy.DragOff)
                    {
                        xmlWriter.WriteAttributeString("dragOff", "0");
                    }

                    if (!cacheHierarchy.DragToRow)
                    {
                        xmlWriter.WriteAttributeString("dragToRow", "0");
                    }

                    if (!cacheHierarchy.DragToColumn)
                    {
                        xmlWriter.WriteAttributeString("dragToCol", "0");
                    }

                    if (!cacheHierarchy.DragToPage)
                    {
                        xmlWriter.WriteAttributeString("dragToPage", "0");
                    }

                    if (cacheHierarchy.DragToData)
                    {
                        xmlWriter.WriteAttributeString(
                            "dragToData", "1");
                    }

                    if (cacheHierarchy.IncludeNewItemsInFilter)
                    {
                        xmlWriter.WriteAttributeString("includeNewItemsInFilter", "1");
                    }

                    if (cacheHierarchy.MultipleItemSelectionAllowed)
                    {
                        xmlWriter.WriteAttributeString("multipleItemSelectionAllowed", "1");
                    }

                    if (cacheHierarchy.Outline)
                    {
                        xmlWriter.WriteAttributeString("outline", "1");
                    }

                    if (cacheHierarchy.ShowInFieldList)
                    {
                        xmlWriter.WriteAttributeString("showInFieldList", "1");
                    }

                    if (cacheHierarchy.SubtotalTop)
                    {
                        xmlWriter.WriteAttributeString("subtotalTop", "1");
                    }

                    // mps comes before the members elements, and both come before the raw
                    // ExtLstRaw fragment.
                    if (cacheHierarchy.MemberProperties.Count > 0)
                    {
                        WriteMemberProperties(xmlWriter, cacheHierarchy);
                    }

                    if (cacheHierarchy.MemberPropertiesData.Count > 0)
                    {
                        WriteMemberPropertiesData(xmlWriter, cacheHierarchy);
                    }

                    if (cacheHierarchy.ExtLstRaw != null)
                    {
                        xmlWriter.WriteRaw(cacheHierarchy.ExtLstRaw);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Always writes pivotTableStyleInfo, even when no attribute is set; name comes from
        /// sourceRef.
        /// </summary>
        private static void WritePivotTableStyleInfo(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            xmlWriter.WriteStartElement("pivotTableStyleInfo");

            if (pivotTable.sourceRef != null)
            {
                xmlWriter.WriteAttributeString("name", pivotTable.sourceRef);
            }

            if (pivotTable.showMixed)
            {
                xmlWriter.WriteAttributeString(
                    "showRowHeaders", "1");
            }

            if (pivotTable.showNumbers)
            {
                xmlWriter.WriteAttributeString(
                    "showColHeaders", "1");
            }

            if (pivotTable.showBlanks)
            {
                xmlWriter.WriteAttributeString(
                    "showRowStripes", "1");
            }

            if (pivotTable.showDates)
            {
                xmlWriter.WriteAttributeString("showColStripes", "1");
            }

            if (pivotTable.showNulls)
            {
                xmlWriter.WriteAttributeString("showLastColumn", "1");
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// row selects between hiddenRows, written as rowHierarchiesUsage, and hiddenCols, written
        /// as colHierarchiesUsage. The caller invokes it once for each, rows first.
        /// </summary>
        private static void WritePivotHierarchyUsage(XmlWriter xmlWriter, PivotTableModel pivotTable, bool row)
        {
            if (row)
            {
                if (pivotTable.hiddenRows.Count > 0)
                {
                    xmlWriter.WriteStartElement("rowHierarchiesUsage");
                    xmlWriter.WriteAttributeString("count", pivotTable.hiddenRows.Count.ToString(FormatContext.Invariant));

                    foreach (var i in pivotTable.hiddenRows)
                    {
                        xmlWriter.WriteStartElement("rowHierarchyUsage");
                        xmlWriter.WriteAttributeString(
                            "hierarchyUsage", i.ToString(FormatContext.Invariant));
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }
            }
            else
            {
                if (pivotTable.hiddenCols.Count > 0)
                {
                    xmlWriter.WriteStartElement("colHierarchiesUsage");
                    xmlWriter.WriteAttributeString("count", pivotTable.hiddenCols.Count.ToString(FormatContext.Invariant));

                    foreach (var i in pivotTable.hiddenCols)
                    {
                        xmlWriter.WriteStartElement("colHierarchyUsage");
                        xmlWriter.WriteAttributeString("hierarchyUsage", i.ToString(FormatContext.Invariant));
                        xmlWriter.WriteEndElement();
                    }

                    xmlWriter.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// Writes formats from cellFormats. Each format writes action (omitted for Formatting),
        /// dxfId when non-negative, an optional pivotArea and a raw tail fragment.
        /// </summary>
        private static void WriteFormats(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.cellFormats.Count > 0)
            {
                xmlWriter.WriteStartElement("formats");
                xmlWriter.WriteAttributeString("count", pivotTable.cellFormats.Count.ToString(FormatContext.Invariant));

                foreach (var pivotFormat in pivotTable.cellFormats)
                {
                    xmlWriter.WriteStartElement("format");

                    if (pivotFormat.Action != PivotChangeKind.Formatting)
                    {
                        xmlWriter.WriteAttributeString("action",
                            VisibilityConverter.ToCamelCase(pivotFormat.Action.ToString()));
                    }

                    if (pivotFormat.DxfIndex >= 0)
                    {
                        xmlWriter.WriteAttributeString(
                            "dxfId",
                            pivotFormat.DxfIndex.ToString(FormatContext.Invariant));
                    }

                    if (pivotFormat.PivotArea != null)
                    {
                        WritePivotArea(
                            xmlWriter, pivotFormat.PivotArea, false);
                    }

                    if (pivotFormat.ExtLstRaw != null)
                    {
                        xmlWriter.WriteRaw(pivotFormat.ExtLstRaw);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes conditionalFormats only for subtotalBlocks whose Rule and NativeFormat are both
        /// set; entries failing either test are left out. Each conditionalFormat writes scope and
        /// type unless they are Selection or None, then priority from the rule, pivotAreas and a
        /// raw tail fragment.
        /// </summary>
        private static void WriteConditionalFormats(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            // The Rule is cast to ConditionalFormat2 both in this filter and for priority below.
            var ncf = pivotTable.subtotalBlocks.Where(cf => cf.Rule != null && ((ConditionalFormat2)cf.Rule).NativeFormat != null).ToList();
            // Nothing is written when no entry passes the filter.
            if (ncf.Any())
            {
                xmlWriter.WriteStartElement("conditionalFormats");
                xmlWriter.WriteAttributeString("count", pivotTable.subtotalBlocks.Count.ToString(FormatContext.Invariant));

                foreach (var cf in ncf)
                {
                    xmlWriter.WriteStartElement("conditionalFormat");

                    if (cf.Scope != PivotSelectionScope.Selection)
                    {
                        xmlWriter.WriteAttributeString("scope", VisibilityConverter.ToCamelCase(cf.Scope.ToString()));
                    }

                    if (cf.Type != PivotSubtotalScope.None)
                    {
                        xmlWriter.WriteAttributeString(
                            "type", VisibilityConverter.ToCamelCase(cf.Type.ToString()));
                    }

                    xmlWriter.WriteAttributeString("priority", ((ConditionalFormat2)cf.Rule).Priority.ToString(FormatContext.Invariant));

                    if (cf.PivotAreas.Count > 0)
                    {
                        xmlWriter.WriteStartElement("pivotAreas");
                        xmlWriter.WriteAttributeString("count", cf.PivotAreas.Count.ToString(FormatContext.Invariant));

                        foreach (var area in cf.PivotAreas)
                        {
                            WritePivotArea(xmlWriter, area, false);
                        }

                        xmlWriter.WriteEndElement();
                    }

                    if (cf.ExtLstRaw != null)
                    {
                        xmlWriter.WriteRaw(cf.ExtLstRaw);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// chartFormats come from the filters list. chart and format are written when non-negative,
        /// series only as 1, and then an optional pivotArea.
        /// </summary>
        private static void WriteChartFormats(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.filters.Count > 0)
            {
                xmlWriter.WriteStartElement("chartFormats");
                xmlWriter.WriteAttributeString("count", pivotTable.filters.Count.ToString(FormatContext.Invariant));

                foreach (var cf in pivotTable.filters)
                {
                    xmlWriter.WriteStartElement("chartFormat");

                    if (cf.Chart >= 0)
                    {
                        xmlWriter.WriteAttributeString("chart",
                            cf.Chart.ToString(FormatContext.Invariant));
                    }

                    if (cf.Format >= 0)
                    {
                        xmlWriter.WriteAttributeString("format",
                            cf.Format.ToString(FormatContext.Invariant));
                    }

                    if (cf.Series)
                    {
                        xmlWriter.WriteAttributeString("series", "1");
                    }

                    if (cf.PivotArea != null)
                    {
                        WritePivotArea(xmlWriter, cf.PivotArea, false);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes mps inside pivotHierarchy, one mp per property. nameLen, pLen and level need
        /// positive values, while pPos and field accept 0.
        /// </summary>
        private static void WriteMemberProperties(XmlWriter xmlWriter, PivotHierarchy cacheHierarchy)
        {
            xmlWriter.WriteStartElement("mps");
            xmlWriter.WriteAttributeString("count", cacheHierarchy.MemberProperties.Count.ToString(FormatContext.Invariant));

            foreach (var memberProperty in cacheHierarchy.MemberProperties)
            {
                xmlWriter.WriteStartElement("mp");

                if (memberProperty.Name != null)
                {
                    xmlWriter.WriteAttributeString("name", memberProperty.Name);
                }

                if (memberProperty.ShowCell)
                {
                    xmlWriter.WriteAttributeString("showCell", "1");
                }

                if (memberProperty.ShowTip)
                {
                    xmlWriter.WriteAttributeString("showTip", "1");
                }

                if (memberProperty.ShowAsCaption)
                {
                    xmlWriter.WriteAttributeString("showAsCaption", "1");
                }

                if (memberProperty.NameLength > 0)
                {
                    xmlWriter.WriteAttributeString("nameLen",
                        memberProperty.NameLength.ToString(FormatContext.Invariant));
                }

                if (memberProperty.PropertyPosition >= 0)
                {
                    xmlWriter.WriteAttributeString("pPos", memberProperty.PropertyPosition.ToString(FormatContext.Invariant));
                }

                if (memberProperty.PropertyLength > 0)
                {
                    xmlWriter.WriteAttributeString("pLen", memberProperty.PropertyLength.ToString(FormatContext.Invariant));
                }

                if (memberProperty.Level > 0)
                {
                    xmlWriter.WriteAttributeString("level", memberProperty.Level.ToString(FormatContext.Invariant));
                }

                if (memberProperty.Field >= 0)
                {
                    xmlWriter.WriteAttributeString("field", memberProperty.Field.ToString(FormatContext.Invariant));
                }

                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Writes one members element per entry directly under pivotHierarchy, with no wrapping
        /// list. count is the MemberNames count, and a null name gives a member with no name
        /// attribute.
        /// </summary>
        private static void WriteMemberPropertiesData(XmlWriter xmlWriter, PivotHierarchy cacheHierarchy)
        {
            foreach (var memberPropertyData in cacheHierarchy.MemberPropertiesData)
            {
                xmlWriter.WriteStartElement("members");
                xmlWriter.WriteAttributeString("count", memberPropertyData.MemberNames.Count.ToString(FormatContext.Invariant));

                if (memberPropertyData.Level > 0)
                {
                    xmlWriter.WriteAttributeString("level", memberPropertyData.Level.ToString(FormatContext.Invariant));
                }

                foreach (var memberName in memberPropertyData.MemberNames)
                {
                    xmlWriter.WriteStartElement("member");

                    if (memberName != null)
                    {
                        xmlWriter.WriteAttributeString("name", memberName);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes filters when Renderer.TotalCount is positive, enumerating Renderer for the filter
        /// entries. Each filter writes its attributes first, with type from
        /// FilterTypeNames.GetTypeName. It then writes an autoFilter through
        /// TableStylesWriter.WriteAutoFilter and the useWholeDay extension, in that order.
        /// </summary>
        private static void WriteFilters(XmlWriter xmlWriter, PivotTableModel pivotTable)
        {
            if (pivotTable.Renderer.TotalCount > 0)
            {
                xmlWriter.WriteStartElement("filters");
                xmlWriter.WriteAttributeString("count", pivotTable.Renderer.TotalCount.ToString(FormatContext.Invariant));

                foreach (var pivotFilter in pivotTable.Renderer)
                {
                    xmlWriter.WriteStartElement("filter");

                    if (pivotFilter.Field >= 0)
                    {
                        xmlWriter.WriteAttributeString("fld", pivotFilter.Field.ToString(FormatContext.Invariant));
                    }

                    if (pivotFilter.MemberPropertyField >= 0)
                    {
                        xmlWriter.WriteAttributeString("mpFld", pivotFilter.MemberPropertyField.ToString(FormatContext.Invariant));
                    }

                    // type is always written; the index attributes around it are written only when
                    // non-negative or, for evalOrder, positive.
                    xmlWriter.WriteAttributeString("type", FilterTypeNames.GetTypeName(pivotFilter));

                    if (pivotFilter.EvalOrder > 0)
                    {
                        xmlWriter.WriteAttributeString("evalOrder", pivotFilter.EvalOrder.ToString(FormatContext.Invariant));
                    }

                    if (pivotFilter.Id >= 0)
                    {
                        xmlWriter.WriteAttributeString("id", pivotFilter.Id.ToString(FormatContext.Invariant));
                    }

                    if (pivotFilter.MeasureHierarchy >= 0)
                    {
                        xmlWriter.WriteAttributeString("iMeasureHier", pivotFilter.MeasureHierarchy.ToString(FormatContext.Invariant));
                    }

                    if (pivotFilter.MeasureField >= 0)
                    {
                        xmlWriter.WriteAttributeString("iMeasureFld", pivotFilter.MeasureField.ToString(FormatContext.Invariant));
                    }

                    if (pivotFilter.Name != null)
                    {
                        xmlWriter.WriteAttributeString("name", pivotFilter.Name);
                    }

                    if (pivotFilter.Description != null)
                    {
                        xmlWriter.WriteAttributeString("description", pivotFilter.Description);
                    }

                    if (pivotFilter.StringValue1 != null)
                    {
                        xmlWriter.WriteAttributeString("stringValue1", pivotFilter.StringValue1);
                    }

                    if (pivotFilter.StringValue2 != null)
                    {
                        xmlWriter.WriteAttributeString("stringValue2", pivotFilter.StringValue2);
                    }

                    // autoFilter must come before the extLst that WriteUseWholeDayExtLst adds.
                    if (pivotFilter.AutoFilter != null)
                    {
                        TableStylesWriter.WriteAutoFilter(xmlWriter, pivotFilter.AutoFilter, null);
                    }

                    if (pivotFilter.WholeDays)
                    {
                        WriteUseWholeDayExtLst(xmlWriter);
                    }

                    xmlWriter.WriteEndElement();
                }

                xmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes a complete extLst holding one x15 pivotFilter ext with useWholeDay="1". It takes
        /// no input, so every caller gets the same fragment.
        /// </summary>
        private static void WriteUseWholeDayExtLst(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("extLst");

            xmlWriter.WriteStartElement("ext");

            xmlWriter.WriteAttributeString("uri",
                "{0605FD5F-26C8-4aeb-8148-2DB25E43C511}");

            xmlWriter.WriteAttributeString("xmlns", "x15", null,
                "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");

            xmlWriter.WriteStartElement("x15", "pivotFilter", null);

            xmlWriter.WriteAttributeString("useWholeDay", "1");

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
        }
    }
}
