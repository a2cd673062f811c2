/*
 * Reads pivot cache definitions, their record parts and pivot table definitions from a spreadsheet
 * package into in-memory models. ReadWorkbookPivotCacheId handles one workbook pivotCache element.
 * It resolves the relationship id to a definition part and parses it with
 * ReadPivotCacheDefinition, which loads the records part through ReadCacheRecords and the
 * extension list through ReadDefinitionExtensions. It then links rich-value image items and
 * appends the cache to the list on xlsx.Styles. ReadPivotTable later parses a table part and finds
 * its cache through a cacheId-to-index map stored in dependentObjects under "pivotCaches", so
 * caches must be loaded before tables. Nearly every reader here walks attributes with
 * MoveToNextAttribute, steps back with MoveToElement, then reads children while Depth stays
 * greater than the starting depth.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using GrapeCity.Documents.Excel.Drawing;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Every member is static and works only on the reader and objects passed in, so calls share no
    /// state beyond their arguments.
    /// </summary>
    internal static class PivotCacheReader
    {
        /// <summary>
        /// Reads the attributes of one workbook-level pivot cache reference; the reader must sit on
        /// that element and is left on it. The id attribute is resolved through partPaths to a
        /// definition part, which is parsed, linked to rich values and appended to the workbook's
        /// cache list. The cacheId attribute is returned. An unknown id or a missing part adds no
        /// cache, but cacheId is still returned.
        /// </summary>
        public static int ReadWorkbookPivotCacheId(IPackage xlsxStreamContainer, XmlReader reader, Dictionary<string, string> partPaths, SpreadsheetDocument xlsx)
        {
            // cacheId starts at -1 and is returned unchanged when the element has no cacheId
            // attribute, so callers can tell a missing id from a real one such as 0.
            int cacheId = -1;
            string path = string.Empty;
            // Attributes are visited in document order, and id and cacheId are handled
            // independently, so the cache loads whether cacheId comes before or after id.
            while (reader.MoveToNextAttribute())
            {
                string localName = reader.LocalName;
                switch(localName)
                {
                    case "id":
                        string id = reader.ReadContentAsString();
                        // An id missing from partPaths only exits the switch. The loop goes on to
                        // the remaining attributes, so cacheId is still returned even though no
                        // cache is added.
                        if (!partPaths.TryGetValue(id, out path))
                        {
                            break;
                        }

                        // Targets in partPaths are relative to the xl folder, so the entry name
                        // gets an "xl/" prefix: "pivotCache/pivotCacheDefinition1.xml" becomes
                        // "xl/pivotCache/pivotCacheDefinition1.xml". A missing entry again just
                        // skips loading.
                        IPackageEntry defPart = xlsxStreamContainer.GetEntry("xl/" + path);
                        if (defPart == null)
                        {
                            break;
                        }

                        // The using block disposes the reader over the entry stream once the
                        // definition, and any records part it pulls in, has been read.
                        using (XmlReader defReader = XmlReader.Create(defPart.Open()))
                        {
                            // Inserts "/_rels" before the file name and appends ".rels", so
                            // "pivotCache/pivotCacheDefinition1.xml" becomes
                            // "xl/pivotCache/_rels/pivotCacheDefinition1.xml.rels". Both Substring
                            // calls rely on path holding at least one '/', since LastIndexOf
                            // otherwise returns -1.
                            string relsPath = "xl/" + path.Substring(0, path.LastIndexOf("/", StringComparison.Ordinal)) + "/_rels" + path.Substring(path.LastIndexOf("/", StringComparison.Ordinal)) + ".rels";
                            // This second map resolves relationship ids found inside the
                            // definition part, such as the records part id and the richInfo id.
                            // ReadPivotCacheDefinition removes the ids it consumes and keeps the
                            // rest.
                            Dictionary<string, string> partPaths2 = RelationshipReader.ReadTargetMap(xlsxStreamContainer.GetEntry(relsPath));
                            // The workbook-level cache list lives on the object returned by
                            // xlsx.Styles, viewed as a PivotCacheSet. The same object is handed to
                            // the new cache as its owner.
                            PivotCacheSet wb = (PivotCacheSet)(xlsx.Styles);
                            PivotCache2 newItem = ReadPivotCacheDefinition(defReader, xlsxStreamContainer, partPaths2, wb);
                            // This runs only after the definition is fully parsed, because it
                            // needs the pivotCacheGuid stored in bi.Footer2 and the finished field
                            // item lists.
                            ResolveRichValueItems(newItem, xlsx);
                            // The cache is appended, so its position in ox equals the count before
                            // this call. ReadPivotTableAttributes reaches it through
                            // cacheId2IndexMap, which must map the cacheId to that position.
                            wb.ox.Add(newItem);
                        }

                        break;
                    case "cacheId":
                        cacheId = reader.ReadContentAsInt();
                        break;
                }
            }

            // Returns the reader from the last attribute to the element, so the caller's read loop
            // continues from a consistent position.
            reader.MoveToElement();
            return cacheId;
        }

        /// <summary>
        /// Parses a whole pivotCacheDefinition part with a flat Read loop that reacts to element
        /// names at any depth, then loads the records part named by the root id attribute.
        /// newPartPaths is changed in place: the ids used for the records part and for richInfo are
        /// removed, and every target left over is copied into au. Field order matters, because the
        /// records reader and ResolveRichValueItems index fields by their position in be.
        /// </summary>
        internal static PivotCache2 ReadPivotCacheDefinition(XmlReader reader, IPackage part, Dictionary<string, string> newPartPaths, PivotCacheSet workbookpart)
        {
            // lof is set true at construction, and nothing in this method clears it.
            PivotCache2 cacheInfo = new PivotCache2(workbookpart, null) { lof = true };
            // Holds the root element's id attribute, a relationship id to be resolved through
            // newPartPaths. It stays null when the root has none, and then no records are loaded.
            string recordsPath = null;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Elements not listed here, including containers such as cacheFields, are passed
                // over without being consumed, so the outer loop still reaches their children.
                // Sub-readers that walk their own subtree keep those children from being
                // dispatched twice.
                switch (reader.LocalName)
                {
                    case "pivotCacheDefinition":
                        recordsPath = ReadDefinitionAttributes(reader, cacheInfo);
                        break;
                    case "cacheSource":
                        ReadCacheSource(reader, cacheInfo);
                        break;
                    // Each cacheField is read and appended in document order, so the nth
                    // cacheField becomes be[n].
                    case "cacheField":
                        ReadCacheField(reader, cacheInfo);
                        break;
                    case "cacheHierarchy":
                        cacheInfo.aj.Add(ReadCacheHierarchy(reader));
                        break;
                    case "kpi":
                        cacheInfo.ak.Add(ReadKpi(reader));
                        break;
                    case "tupleCache":
                        ReadTupleCache(reader, cacheInfo);
                        break;
                    case "calculatedItem":
                        ReadCalculatedItem(reader, cacheInfo);
                        break;
                    case "calculatedMember":
                        ReadCalculatedMember(reader, cacheInfo);
                        break;
                    case "dimension":
                        ReadDimension(reader, cacheInfo);
                        break;
                    case "measureGroup":
                        ReadMeasureGroup(reader, cacheInfo);
                        break;
                    case "map":
                        ReadMeasureDimensionMap(reader, cacheInfo);
                        break;
                    // Reached by any extLst that no sub-reader consumed, including the one
                    // directly under the root. cacheSource and cacheField capture their own extLst
                    // as raw markup before this loop can see it.
                    case "extLst":
                        ReadDefinitionExtensions(reader, cacheInfo, part, newPartPaths);
                        break;
                }
            }

            // Records are read only after the loop, so be holds every field. ReadCacheRecords
            // sizes its per-field lookups from be.Count and appends new values to those fields'
            // item lists.
            if (recordsPath != null)
            {
                string pivotCacheRecordsPath = string.Empty;
                if (newPartPaths.TryGetValue(recordsPath, out pivotCacheRecordsPath))
                {
                    // GetRecordsEntry returns null for a target outside xl/pivotCache/ or absent
                    // from the package; ar then keeps its constructed value.
                    IPackageEntry recordsPart = GetRecordsEntry(part, pivotCacheRecordsPath);
                    if (recordsPart != null)
                    {
                        using (XmlReader recordsReader = XmlReader.Create(recordsPart.Open()))
                        {
                            cacheInfo.ar = ReadCacheRecords(recordsReader, cacheInfo);
                        }
                    }
                    // The id is removed even when the part could not be opened, so the records
                    // target never ends up in au.
                    newPartPaths.Remove(recordsPath);
                }
            }

            // Builds bg, keyed by field index, holding (item index, item) pairs for each entry of
            // EffectiveItems whose IsVolatile was set by an "f" attribute. For field 2 with items
            // A, B (f="1") and C (f="1"), bg[2] becomes [(1, B), (2, C)]. Fields without such
            // items get no key.
            for (int i = 0; i < cacheInfo.be.Count; i++)
            {
                for (int j = 0; j < cacheInfo.be[i].EffectiveItems.Count; j++)
                {
                    CellValue2 d = cacheInfo.be[i].EffectiveItems[j];
                    if (d.IsVolatile)
                    {
                        if (!cacheInfo.bg.ContainsKey(i))
                        {
                            cacheInfo.bg.Add(i, new List<KeyValuePair<int, CellValue2>>());
                        }

                        cacheInfo.bg[i].Add(new KeyValuePair<int, CellValue2>(j, d));
                    }
                }
            }

            // Relationships not consumed above are kept by target path in au, in the dictionary's
            // enumeration order.
            foreach (var path in newPartPaths)
            {
                cacheInfo.au.Add(path.Value);
            }

            return cacheInfo;
        }

        /// <summary>
        /// Links a cache's field items to image values held in the workbook's rich value table.
        /// First it finds a "_datasourcecontainer" record whose "%XLUID" value equals the cache's
        /// pivotCacheGuid. In that record, the key named like a field with type "r" gives the index
        /// of an "_array" record. That record's first value indexes ExtensionGroups, and each "r"
        /// entry of that group is the index of a record that becomes an image value. Every lookup
        /// is bounds-checked, and any miss silently ends or skips work.
        /// </summary>
        private static void ResolveRichValueItems(PivotCache2 cacheInfo, SpreadsheetDocument xlsx)
        {
            PrintSettings cachePartInfo = cacheInfo.bi;
            // Without a pivotCacheGuid there is nothing to match, so a cache that had no richInfo
            // element is left untouched.
            if (cachePartInfo == null || cachePartInfo.Footer2 == null)
            {
                return;
            }

            // The table is reached through xlsx.Protection.u. A workbook without it, or with
            // either of its lists missing, yields no change.
            if (xlsx.Protection == null || xlsx.Protection.u == null)
            {
                return;
            }

            ValueTable connectionPart = xlsx.Protection.u;
            if (connectionPart.RowRecords == null || connectionPart.UniqueItems == null)
            {
                return;
            }

            string cacheId = cachePartInfo.Footer2;
            int connectionIndex = -1;
            // Records are scanned in order and the first match wins, so a repeated guid in a later
            // record is never used.
            for (int i = 0; i < connectionPart.RowRecords.Count; i++)
            {
                RowRecord con = connectionPart.RowRecords[i];
                // con.Row selects the structure that names this record's keys; values out of range
                // are skipped rather than used as indexes.
                if (con.Row >= 0 && con.Row < connectionPart.UniqueItems.Count)
                {
                    RichValueStructure conType = connectionPart.UniqueItems[con.Row];
                    if (conType.jhs == "_datasourcecontainer")
                    {
                        for (int j = 0; j < conType.jht.Count; j++)
                        {
                            // Key j of the structure pairs with value j of the record, and j <
                            // Values.Count guards records shorter than their structure. The guid
                            // comparison is exact, ordinal and case-sensitive.
                            if (conType.jht[j].a == "%XLUID" && j < con.Values.Count && cacheId == con.Values[j])
                            {
                                connectionIndex = i;
                                break;
                            }
                        }

                        // Leaves the outer loop as soon as the inner search has succeeded.
                        if (connectionIndex >= 0)
                        {
                            break;
                        }
                    }
                }
            }

            // With no container record for this guid, no items are changed.
            if (connectionIndex < 0)
            {
                return;
            }

            RowRecord db = connectionPart.RowRecords[connectionIndex];
            RichValueStructure dbType = connectionPart.UniqueItems[db.Row];
            List<CellFormula> fields = cacheInfo.be;
            // Fields whose Items list is null are skipped; the rest are matched by name one at a
            // time.
            for (int i = 0; i < fields.Count; i++)
            {
                CellFormula f = fields[i];
                if (f.Items != null)
                {
                    int indexOfRTieField = -1;
                    for (int j = 0; j < dbType.jht.Count; j++)
                    {
                        // f.Text comes from the cacheField name attribute, so a field named
                        // "Photo" matches only a key "Photo" whose type b is "r". The first such
                        // key wins.
                        if (f.Text != null && f.Text == dbType.jht[j].a && dbType.jht[j].b == "r")
                        {
                            indexOfRTieField = j;
                            break;
                        }
                    }

                    // The matching key must also have a value in the container record, or the
                    // field is skipped.
                    if (indexOfRTieField >= 0 && indexOfRTieField < db.Values.Count)
                    {
                        int xi = 0;
                        // The value is the index of another record, so "7" selects RowRecords[7].
                        // Non-numeric or out-of-range values skip the field.
                        if (int.TryParse(db.Values[indexOfRTieField], out xi) && xi >= 0 && xi < connectionPart.RowRecords.Count)
                        {
                            RowRecord tuples = connectionPart.RowRecords[xi];
                            // That record must use the "_array" structure and hold at least one
                            // value.
                            if (tuples.Row >= 0 && tuples.Row < connectionPart.UniqueItems.Count && connectionPart.UniqueItems[tuples.Row].jhs == "_array" && tuples.Values.Count != 0)
                            {
                                // Its first value indexes ExtensionGroups: "0" selects
                                // ExtensionGroups[0]. Non-numeric text, a null list or an
                                // out-of-range index skip the field.
                                if (int.TryParse(tuples.Values[0], out int h) && connectionPart.ExtensionGroups != null && h >= 0 && h < connectionPart.ExtensionGroups.Count)
                                {
                                    ExtensionGroup ts = connectionPart.ExtensionGroups[h];
                                    // Group entry j is paired with field item j, bounded by the
                                    // shorter list. With five entries and three items, only j = 0,
                                    // 1 and 2 are visited.
                                    for (int j = 0; j < Math.Min(ts.Items.Count, f.Items.Count); j++)
                                    {
                                        NamedValue t = ts.Items[j];
                                        // Entries whose key is not "r", or whose value is not an
                                        // integer, leave that item's Reference as it was.
                                        if (t.Key == "r" && int.TryParse(t.Value, out int ti))
                                        {
                                            if (ti >= 0 && ti < connectionPart.RowRecords.Count)
                                            {
                                                // The entry's integer is again a record index,
                                                // checked against RowRecords and then against
                                                // UniqueItems before use.
                                                RowRecord tuple = connectionPart.RowRecords[ti];
                                                if (tuple.Row >= 0 && tuple.Row < connectionPart.UniqueItems.Count)
                                                {
                                                    RichValueStructure tupleType = connectionPart.UniqueItems[tuple.Row];
                                                    // CreateImageValue returns null for structures other
                                                    // than the two image types, and null never
                                                    // overwrites Reference.
                                                    object value = CreateImageValue(tuple, tupleType);
                                                    if (value != null)
                                                    {
                                                        f.Items[j].Reference = value;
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

        /// <summary>
        /// Turns one rich value record into an image description by pairing key k of the structure
        /// with value k of the record. "_localImage" yields a KeyedValue, "_webimage" yields an
        /// ItemProperties, and any other structure yields null. Unknown key names are ignored, and
        /// integer keys whose values fail to parse keep the object's default.
        /// </summary>
        private static object CreateImageValue(RowRecord tuple, RichValueStructure tupleType)
        {
            if (tupleType.jhs == "_localImage")
            {
                KeyedValue li = new KeyedValue();
                for (int k = 0; k < tupleType.jht.Count; k++)
                {
                    // Stops at the shorter of the key list and the value list, so a record with
                    // two values under a structure of four keys fills only the first two keys.
                    if (k >= tuple.Values.Count)
                    {
                        break;
                    }

                    string name = tupleType.jht[k].a;
                    string value = tuple.Values[k];
                    switch (name)
                    {
                        // A non-numeric identifier leaves Id unchanged instead of throwing.
                        case "_rvRel:LocalImageIdentifier":
                            if (!int.TryParse(value, out int imgid))
                            {
                                break;
                            }

                            li.Id = imgid;
                            break;
                        case "CalcOrigin":
                            if (!int.TryParse(value, out int computedOrigin))
                            {
                                break;
                            }

                            li.Rank = computedOrigin;
                            break;
                        case "Text":
                            // Text needs no conversion and is copied as is.
                            li.Name = value;
                            break;
                    }
                }

                return li;
            }
            else if (tupleType.jhs == "_webimage")
            {
                ItemProperties wi = new ItemProperties();
                for (int k = 0; k < tupleType.jht.Count; k++)
                {
                    if (k >= tuple.Values.Count)
                    {
                        break;
                    }

                    string name = tupleType.jht[k].a;
                    string value = tuple.Values[k];
                    switch (name)
                    {
                        case "WebImageIdentifier":
                            if (!int.TryParse(value, out int imgid))
                            {
                                break;
                            }

                            wi.Index = imgid;
                            break;
                        case "CalcOrigin":
                            if (!int.TryParse(value, out int computedOrigin))
                            {
                                break;
                            }

                            wi.Version = computedOrigin;
                            break;
                        case "ComputedImage":
                            // FontMetrics.IsTrueString decides the boolean from the raw string.
                            wi.IsActive = FontMetrics.IsTrueString(value);
                            break;
                        case "ImageHeight":
                            // ImageHeight and ImageWidth use double.Parse with the invariant
                            // culture, so "12.5" parses the same in any locale. Unlike the integer
                            // keys, a non-numeric value here throws FormatException.
                            wi.Weight = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "ImageSizing":
                            if (!int.TryParse(value, out int imageSizing))
                            {
                                break;
                            }

                            wi.Priority = imageSizing;
                            break;
                        case "ImageWidth":
                            wi.Scale = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            break;
                        case "Text":
                            wi.Label = value;
                            break;
                    }
                }

                return wi;
            }

            // null tells ResolveRichValueItems to leave the field item alone.
            return null;
        }

        /// <summary>
        /// Walks the definition's extLst up to its matching end tag. implicitMeasureSupport text
        /// becomes bi.StartPage, cacheVersionInfo goes to ReadCacheVersionInfo and richInfo goes to
        /// ReadRichInfo. Any other element has its attributes checked for five known names.
        /// </summary>
        private static void ReadDefinitionExtensions(XmlReader reader, PivotCache2 cacheInfo, IPackage part, Dictionary<string, string> newPartPaths)
        {
            // The element name is captured so the loop can stop at the end tag with the same name.
            string localName = reader.LocalName;
            // advanced records that the reader already sits on the next unread node, so the
            // following pass must not call Read again.
            bool advanced = false;
            // When advanced is true the || short-circuits and Read is skipped; otherwise Read
            // supplies the next node.
            while (advanced || reader.Read())
            {
                advanced = false;
                if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == localName)
                {
                    break;
                }

                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (reader.LocalName == "implicitMeasureSupport")
                {
                    // ReadElementContentAsString consumes the element and its end tag and leaves
                    // the reader on the node after it, hence advanced = true. Without the flag,
                    // that node would be skipped by the next Read.
                    string value = reader.ReadElementContentAsString();
                    advanced = true;
                    // An empty element leaves StartPage unchanged; non-numeric text makes
                    // int.Parse throw.
                    if (string.IsNullOrEmpty(value))
                    {
                        continue;
                    }

                    cacheInfo.bi.StartPage = int.Parse(value);
                    continue;
                }

                if (reader.LocalName == "cacheVersionInfo")
                {
                    ReadCacheVersionInfo(reader, cacheInfo);
                    continue;
                }

                // Any element other than those three, such as an ext wrapper or an extension's own
                // element, is scanned for these attribute names whatever its name or namespace.
                if (reader.LocalName != "richInfo")
                {
                    while (reader.MoveToNextAttribute())
                    {
                        switch (reader.LocalName)
                        {
                            case "pivotCacheId":
                                cacheInfo.loe = reader.ReadContentAsInt();
                                break;
                            case "supportSubqueryNonVisual":
                                cacheInfo.bi.Scale2 = reader.ReadContentAsInt();
                                break;
                            case "supportSubqueryCalcMem":
                                cacheInfo.bi.Copies = reader.ReadContentAsInt();
                                break;
                            case "supportAddCalcMems":
                                cacheInfo.bi.Orientation = reader.ReadContentAsInt();
                                break;
                            case "slicerData":
                                cacheInfo.bi.PaperSize = reader.ReadContentAsInt();
                                break;
                        }
                    }

                    // Steps back from the last attribute to the element before the next Read.
                    reader.MoveToElement();
                    continue;
                }

                // Only richInfo elements reach this call.
                ReadRichInfo(reader, cacheInfo, part, newPartPaths);
            }
        }

        /// <summary>
        /// Reads the children of cacheVersionInfo until the reader returns to the starting depth.
        /// Each lastRefreshFeature element's text is stored in bi.Header, so when several are
        /// present the last one wins.
        /// </summary>
        private static void ReadCacheVersionInfo(XmlReader reader, PivotCache2 cacheInfo)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (reader.LocalName != "lastRefreshFeature")
                {
                    continue;
                }

                cacheInfo.bi.Header = reader.ReadElementContentAsString();
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// Reads the richInfo attributes: pivotCacheGuid into bi.Footer2, which
        /// ResolveRichValueItems later matches, pivotIgnoreInvalidCache into bi.Margin, and id, a
        /// relationship id. When the id resolves, its target is parsed as a records part into
        /// bi.Groups2 by the same ReadCacheRecords used for the main records. cacheField elements
        /// must therefore already have been read, since that reader sizes its lookups from
        /// be.Count.
        /// </summary>
        private static void ReadRichInfo(XmlReader reader, PivotCache2 cacheInfo, IPackage part, Dictionary<string, string> newPartPaths)
        {
            string RecordPartId = null;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "pivotCacheGuid":
                        cacheInfo.bi.Footer2 = reader.ReadContentAsString();
                        break;
                    case "pivotIgnoreInvalidCache":
                        cacheInfo.bi.Margin = reader.ReadContentAsInt();
                        break;
                    case "id":
                        RecordPartId = reader.ReadContentAsString();
                        break;
                }
            }

            // Returns to the element after the attribute scan, so the caller's loop continues from
            // the richInfo element.
            reader.MoveToElement();
            string newPartPath = null;
            if (RecordPartId != null)
            {
                // newPartPaths is checked for null here before the lookup.
                if (newPartPaths != null && newPartPaths.TryGetValue(RecordPartId, out newPartPath))
                {
                    IPackageEntry recordsPart = GetRecordsEntry(part, newPartPath);
                    if (recordsPart != null)
                    {
                        try
                        {
                            using (XmlReader recordsReader = XmlReader.Create(recordsPart.Open()))
                            {
                                // New values met in this part are appended to the same field item
                                // lists as the main records, after whatever those lists already
                                // hold.
                                cacheInfo.bi.Groups2 = ReadCacheRecords(recordsReader, cacheInfo);
                            }
                        }
                        catch (Exception e)
                        {
                            // Any failure while parsing is rethrown as ArgumentException, carrying
                            // the original message and the original exception as inner exception.
                            throw new ArgumentException(e.Message, e);
                        }
                    }

                    // The id is removed even when the entry was missing, so this target never
                    // reaches au.
                    newPartPaths.Remove(RecordPartId);
                }
            }
        }

        /// <summary>
        /// Opens a records part only inside the xl/pivotCache folder. The relationship target is
        /// combined with "xl/pivotCache" by XmlEscaping.CombinePartPath, and the result must begin
        /// with "xl/pivotCache/". A null package, an empty target or a combined path outside that
        /// prefix gives null, which callers treat like a missing entry.
        /// </summary>
        private static IPackageEntry GetRecordsEntry(IPackage part, string recordsPathRelativeToPackageRoot)
        {
            if (part == null || string.IsNullOrEmpty(recordsPathRelativeToPackageRoot))
            {
                return null;
            }

            string path = XmlEscaping.CombinePartPath("xl/pivotCache", recordsPathRelativeToPackageRoot);
            // The prefix check is ordinal, so a folder name that differs only in case also fails.
            if (string.IsNullOrEmpty(path) || !path.StartsWith("xl/pivotCache/", StringComparison.Ordinal))
            {
                return null;
            }

            return part.GetEntry(path);
        }

        /// <summary>
        /// Copies the root element's attributes onto the cache and returns its id attribute, the
        /// relationship id of the records part, or null if absent. Booleans go through
        /// ReadContentAsBoolean, which accepts "true", "false", "1" and "0" and throws on other
        /// text. refreshedDate is kept as a double rather than converted to a date.
        /// </summary>
        private static string ReadDefinitionAttributes(XmlReader reader, PivotCache2 cacheInfo)
        {
            string id = null;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "backgroundQuery":
                        cacheInfo.lnl = reader.ReadContentAsBoolean();
                        break;
                    case "createdVersion":
                        cacheInfo.lnm = reader.ReadContentAsInt();
                        break;
                    case "enableRefresh":
                        cacheInfo.lnn = reader.ReadContentAsBoolean();
                        break;
                    case "id":
                        id = reader.ReadContentAsString();
                        break;
                    case "invalid":
                        cacheInfo.lno = reader.ReadContentAsBoolean();
                        break;
                    case "minRefreshableVersion":
                        cacheInfo.lnp = reader.ReadContentAsInt();
                        break;
                    case "missingItemsLimit":
                        cacheInfo.lnq = reader.ReadContentAsInt();
                        break;
                    case "optimizeMemory":
                        cacheInfo.lnr = reader.ReadContentAsBoolean();
                        break;
                    case "refreshedBy":
                        cacheInfo.lns = reader.ReadContentAsString();
                        break;
                    case "refreshedDate":
                        cacheInfo.lnt = reader.ReadContentAsDouble();
                        break;
                    case "refreshedVersion":
                        cacheInfo.lnu = reader.ReadContentAsInt();
                        break;
                    case "refreshOnLoad":
                        cacheInfo.lnv = reader.ReadContentAsBoolean();
                        break;
                    case "saveData":
                        cacheInfo.lnw = reader.ReadContentAsBoolean();
                        break;
                    case "supportAdvancedDrill":
                        cacheInfo.lnx = reader.ReadContentAsBoolean();
                        break;
                    case "supportSubquery":
                        cacheInfo.lny = reader.ReadContentAsBoolean();
                        break;
                    case "tupleCache":
                        cacheInfo.lnz = reader.ReadContentAsBoolean();
                        break;
                    case "upgradeOnRefresh":
                        cacheInfo.loa = reader.ReadContentAsBoolean();
                        break;
                    case "uid":
                        cacheInfo.lob = reader.ReadContentAsString();
                        break;
                }
            }

            // Leaves the reader on the root element, so the outer Read loop moves on into its
            // children.
            reader.MoveToElement();
            return id;
        }

        /// <summary>
        /// Reads cacheSource: the type attribute is parsed case-insensitively into
        /// PivotCacheSourceType, then connectionId, then the worksheetSource and consolidation
        /// children, with extLst kept as raw markup. An unrecognized type name makes Enum.Parse
        /// throw ArgumentException.
        /// </summary>
        private static void ReadCacheSource(XmlReader reader, PivotCache2 cacheInfo)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "type":
                        cacheInfo.loh = (PivotCacheSourceType)Enum.Parse(typeof(PivotCacheSourceType), reader.ReadContentAsString(), true);
                        break;
                    case "connectionId":
                        cacheInfo.loi = reader.ReadContentAsInt();
                        break;
                }
            }

            reader.MoveToElement();
            // An empty cacheSource has no children, and entering the loop would read into the
            // following siblings.
            if (!reader.IsEmptyElement)
            {
                // depth is the cacheSource depth. Every descendant is deeper, so the loop ends on
                // the first node back at that level, normally its end tag.
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "worksheetSource":
                            ReadWorksheetSource(reader, cacheInfo);
                            break;
                        case "consolidation":
                            ReadConsolidation(reader, cacheInfo);
                            break;
                        case "extLst":
                            // ReadOuterXml returns the element with its markup and moves the
                            // reader past it.
                            cacheInfo.lop = reader.ReadOuterXml();
                            break;
                    }

                    // After ReadOuterXml the reader may already be on a node at or above the
                    // starting depth, such as the end tag of cacheSource; this check stops the
                    // loop there instead of reading further.
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Copies worksheetSource attributes onto the cache: ref is parsed by CellRange5.Parse, and
        /// sheet, id and name are kept as strings. Only attributes are read.
        /// </summary>
        private static void ReadWorksheetSource(XmlReader reader, PivotCache2 cacheInfo)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "ref":
                        cacheInfo.bc = CellRange5.Parse(reader.ReadContentAsString());
                        break;
                    case "sheet":
                        cacheInfo.bd = reader.ReadContentAsString();
                        break;
                    case "id":
                        cacheInfo.loj = reader.ReadContentAsString();
                        break;
                    case "name":
                        cacheInfo.bb = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// Builds the consolidation description. Each page element opens a new list in Segments,
        /// and later pageItem names go into the most recent list. For page, pageItem A, pageItem B,
        /// page, pageItem C, the result is [[A, B], [C]]. A pageItem before any page is dropped
        /// because ps is still null. Each rangeSet adds one ReferenceEntry, and the table is stored
        /// on loo even when no children exist.
        /// </summary>
        private static void ReadConsolidation(XmlReader reader, PivotCache2 cacheInfo)
        {
            ReferenceTable c = new ReferenceTable();
            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "autoPage")
                {
                    c.IsActive = reader.ReadContentAsBoolean();
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                List<string> ps = null;
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "page":
                            // The new list is added to Segments before it is filled, so later
                            // pageItem names appear in it through the shared reference.
                            ps = new List<string>();
                            c.Segments.Add(ps);
                            break;
                        case "pageItem":
                            while (reader.MoveToNextAttribute())
                            {
                                if (reader.LocalName == "name" && ps != null)
                                {
                                    ps.Add(reader.ReadContentAsString());
                                }
                            }

                            break;
                        case "rangeSet":
                            // Unlisted attributes are ignored, and missing ones keep
                            // ReferenceEntry's defaults.
                            ReferenceEntry rs = new ReferenceEntry();
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.LocalName)
                                {
                                    case "i1":
                                        rs.Start = reader.ReadContentAsInt();
                                        break;
                                    case "i2":
                                        rs.End = reader.ReadContentAsInt();
                                        break;
                                    case "i3":
                                        rs.Offset = reader.ReadContentAsInt();
                                        break;
                                    case "i4":
                                        rs.Length = reader.ReadContentAsInt();
                                        break;
                                    case "ref":
                                        rs.Source = reader.ReadContentAsString();
                                        break;
                                    case "name":
                                        rs.Target = reader.ReadContentAsString();
                                        break;
                                    case "sheet":
                                        rs.Section = reader.ReadContentAsString();
                                        break;
                                    case "id":
                                        rs.Alias = reader.ReadContentAsString();
                                        break;
                                }
                            }

                            c.References.Add(rs);
                            break;
                    }
                }

                reader.MoveToElement();
            }

            cacheInfo.loo = c;
        }

        /// <summary>
        /// Reads one cacheField into a CellFormula whose position is fixed by passing be.Count
        /// before the field is added. Attributes are copied, and the formula is stored without a
        /// leading '='. Children supply shared items, grouping, mpMap indexes and raw extension
        /// markup. Fields that end up with a non-empty formula are also listed in bf.
        /// </summary>
        private static void ReadCacheField(XmlReader reader, PivotCache2 cacheInfo)
        {
            CellFormula fd = new CellFormula(cacheInfo, cacheInfo.be.Count);
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "caption":
                        fd.Tag = reader.ReadContentAsString();
                        break;
                    case "databaseField":
                        fd.IsActive = reader.ReadContentAsBoolean();
                        break;
                    case "formula":
                        // A single leading '=' is removed, so "=Sales*2" is stored as "Sales*2"
                        // and "Sales*2" is stored unchanged.
                        string f = reader.ReadContentAsString();
                        if (f.StartsWith("="))
                        {
                            f = f.Substring(1);
                        }

                        fd.Name = f;
                        break;
                    case "hierarchy":
                        fd.Weight = reader.ReadContentAsInt();
                        break;
                    case "level":
                        fd.Level = reader.ReadContentAsInt();
                        break;
                    case "mappingCount":
                        fd.Depth = reader.ReadContentAsInt();
                        break;
                    case "memberPropertyField":
                        fd.IsLocked = reader.ReadContentAsBoolean();
                        break;
                    case "name":
                        fd.Text = reader.ReadContentAsString();
                        break;
                    case "numFmtId":
                        fd.Length = reader.ReadContentAsInt();
                        break;
                    case "propertyName":
                        fd.Pattern = reader.ReadContentAsString();
                        break;
                    case "serverField":
                        fd.IsVolatile = reader.ReadContentAsBoolean();
                        break;
                    case "sqlType":
                        fd.Mode = reader.ReadContentAsInt();
                        break;
                    case "uniqueList":
                        fd.IsVisible = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "sharedItems":
                            ReadSharedItems(reader, fd);
                            break;
                        case "fieldGroup":
                            ReadFieldGroup(reader, fd);
                            break;
                        case "mpMap":
                            // An mpMap without a v attribute adds nothing; otherwise its integer
                            // is appended to Indexes in document order.
                            if (!reader.MoveToAttribute("v"))
                            {
                                break;
                            }

                            fd.Indexes.Add(reader.ReadContentAsInt());

                            break;
                        case "extLst":
                            // ReadOuterXml moves the reader past extLst, which is why the depth
                            // check follows.
                            fd.Source = reader.ReadOuterXml();
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            // Added only after all children are read, so be.Count during ReadSharedItems and
            // ReadFieldGroup still equals this field's index.
            cacheInfo.be.Add(fd);
            // bf gets only fields with formula text; the same object appears in both lists.
            if (!string.IsNullOrEmpty(fd.Name))
            {
                cacheInfo.bf.Add(fd);
            }
        }

        /// <summary>
        /// Reads sharedItems flags and ranges, then turns each child element into a CellValue2
        /// appended to field.Items. ReadCacheRecords appends any new inline values after these
        /// items, so document order must be kept. maxDate and minDate use DateTime.Parse with the
        /// current culture, so an unreadable date throws FormatException.
        /// </summary>
        private static void ReadSharedItems(XmlReader reader, CellFormula field)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "containsBlank":
                        field.IsRequired = reader.ReadContentAsBoolean();
                        break;
                    case "containsDate":
                        field.IsAbsolute = reader.ReadContentAsBoolean();
                        break;
                    case "containsInteger":
                        field.IsRelative = reader.ReadContentAsBoolean();
                        break;
                    case "containsMixedTypes":
                        field.IsMerged = reader.ReadContentAsBoolean();
                        break;
                    case "containsNonDate":
                        field.IsSelectable = reader.ReadContentAsBoolean();
                        break;
                    case "containsNumber":
                        field.IsWrapped = reader.ReadContentAsBoolean();
                        break;
                    case "containsSemiMixedTypes":
                        field.IsResizable = reader.ReadContentAsBoolean();
                        break;
                    case "containsString":
                        field.IsEditable = reader.ReadContentAsBoolean();
                        break;
                    case "longText":
                        field.IsSealed = reader.ReadContentAsBoolean();
                        break;
                    case "maxDate":
                        field.CreatedAt = DateTime.Parse(reader.ReadContentAsString());
                        break;
                    case "maxValue":
                        field.Scale = reader.ReadContentAsDouble();
                        break;
                    case "minDate":
                        field.ModifiedAt = DateTime.Parse(reader.ReadContentAsString());
                        break;
                    case "minValue":
                        field.Offset = reader.ReadContentAsDouble();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    // ReadCacheValue reads attributes only, so every element below sharedItems, at
                    // any depth, becomes an item.
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // IsDirty turns true once an item is read; an empty list leaves it as it
                        // was.
                        field.IsDirty = true;
                        field.Items.Add(ReadCacheValue(reader));
                    }
                }

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads fieldGroup: par goes into ColumnIndex and base into TopCount, then the rangePr
        /// settings, discretePr indexes and groupItems values are read. The LookupOptions is
        /// assigned to field.Shared even when the element is empty, replacing any earlier value.
        /// </summary>
        private static void ReadFieldGroup(XmlReader reader, CellFormula field)
        {
            LookupOptions fg = new LookupOptions();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "par":
                        fg.ColumnIndex = reader.ReadContentAsInt();
                        break;
                    case "base":
                        fg.TopCount = reader.ReadContentAsInt();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "rangePr":
                            // Descending is set whenever a rangePr element is seen, whatever its
                            // attributes.
                            fg.Descending = true;
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.LocalName)
                                {
                                    case "autoStart":
                                        fg.IsEnabled = reader.ReadContentAsBoolean();
                                        break;
                                    case "autoEnd":
                                        fg.IgnoreCase = reader.ReadContentAsBoolean();
                                        break;
                                    case "groupBy":
                                        // groupBy is parsed case-insensitively into GroupByType;
                                        // an unknown name throws ArgumentException.
                                        fg.Format = (GroupByType)Enum.Parse(typeof(GroupByType), reader.ReadContentAsString(), true);
                                        break;
                                    case "startNum":
                                        fg.LowerBound = reader.ReadContentAsDouble();
                                        break;
                                    case "endNum":
                                        fg.UpperBound = reader.ReadContentAsDouble();
                                        break;
                                    case "startDate":
                                        // Dates use DateTime.Parse with the current culture,
                                        // unlike the numeric bounds, which use XML number rules.
                                        fg.StartDate = DateTime.Parse(reader.ReadContentAsString());
                                        break;
                                    case "endDate":
                                        fg.EndDate = DateTime.Parse(reader.ReadContentAsString());
                                        break;
                                    case "groupInterval":
                                        fg.Scale = reader.ReadContentAsDouble();
                                        break;
                                }
                            }

                            break;
                        case "discretePr":
                            // Inside the switch, continue resumes the outer while, so an empty
                            // discretePr adds nothing and its siblings are still read.
                            if (reader.IsEmptyElement)
                            {
                                continue;
                            }

                            // Collects each x element's v attribute into ColumnIndexes in order;
                            // elements other than x are ignored.
                            int discreteDepth = reader.Depth;
                            while (reader.Read() && reader.Depth > discreteDepth)
                            {
                                if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "x")
                                {
                                    continue;
                                }

                                reader.MoveToAttribute("v");
                                fg.ColumnIndexes.Add(reader.ReadContentAsInt());
                            }

                            reader.MoveToElement();
                            break;
                        case "groupItems":
                            if (reader.IsEmptyElement)
                            {
                                continue;
                            }

                            int groupItemDepth = reader.Depth;
                            // Each element inside groupItems becomes a group value through
                            // ReadCacheValue, in document order.
                            while (reader.Read() && reader.Depth > groupItemDepth)
                            {
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    fg.Values.Add(ReadCacheValue(reader));
                                }
                            }

                            reader.MoveToElement();
                            break;
                    }
                }

                reader.MoveToElement();
            }

            field.Shared = fg;
        }

        /// <summary>
        /// Builds one cached value from an element whose name gives its kind: b, d, e, m, n or s.
        /// Other names leave Kind at its default. Flag attributes are read for every kind, while
        /// the v attribute is read according to the element name; an m element ignores v.
        /// </summary>
        private static CellValue2 ReadCacheValue(XmlReader reader)
        {
            CellValue2 av = new CellValue2();
            // nodeName is saved because moving onto attributes changes LocalName to the
            // attribute's name.
            string nodeName = reader.LocalName;
            switch (nodeName)
            {
                case "b":
                    av.Kind = PivotAxisCode.B;
                    break;
                case "d":
                    av.Kind = PivotAxisCode.D;
                    break;
                case "e":
                    av.Kind = PivotAxisCode.E;
                    break;
                case "m":
                    av.Kind = PivotAxisCode.M;
                    break;
                case "n":
                    av.Kind = PivotAxisCode.N;
                    break;
                case "s":
                    av.Kind = PivotAxisCode.S;
                    break;
            }

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "c":
                        av.DisplayText = reader.ReadContentAsString();
                        break;
                    case "cp":
                        av.Index = reader.ReadContentAsInt();
                        break;
                    case "f":
                        av.IsVolatile = reader.ReadContentAsBoolean();
                        break;
                    case "u":
                        av.IsArray = reader.ReadContentAsBoolean();
                        break;
                    case "b":
                        // The attribute named b is read into IsNull for every element kind, apart
                        // from the value, which always arrives in v.
                        av.IsNull = reader.ReadContentAsBoolean();
                        break;
                    case "bc":
                        av.Row = reader.ReadContentAsInt();
                        break;
                    case "fc":
                        av.Column = reader.ReadContentAsInt();
                        break;
                    case "i":
                        av.IsReadOnly = reader.ReadContentAsBoolean();
                        break;
                    case "in":
                        av.SheetIndex = reader.ReadContentAsInt();
                        break;
                    case "st":
                        av.IsError = reader.ReadContentAsBoolean();
                        break;
                    case "un":
                        av.IsText = reader.ReadContentAsBoolean();
                        break;
                    case "v":
                        switch (nodeName)
                        {
                            case "b":
                                av.BoolValue = reader.ReadContentAsBoolean();
                                break;
                            case "d":
                                // DateTime.Parse uses the current culture; ISO-style timestamps
                                // parse the same in any culture.
                                av.DateValue = DateTime.Parse(reader.ReadContentAsString());
                                break;
                            case "e":
                                // The return value is ignored, so unrecognized error text leaves
                                // ce at its default, which is stored anyway.
                                CalcErrors.TryParseErrorText(reader.ReadContentAsString(), out CalcError ce);
                                av.ErrorValue = ce;
                                break;
                            case "n":
                                // ReadContentAsDouble follows XML number rules, so a thousands
                                // separator is rejected here, unlike in ReadCacheRecords.
                                av.NumberValue = reader.ReadContentAsDouble();
                                break;
                            case "s":
                                av.StringValue = reader.ReadContentAsString();
                                break;
                        }

                        break;
                }
            }

            return av;
        }

        /// <summary>
        /// Reads one cacheHierarchy: attributes are copied onto a new TableOptions, then fieldUsage
        /// indexes, groupLevel entries and raw extension markup come from its children. The caller
        /// appends the result to aj.
        /// </summary>
        private static TableOptions ReadCacheHierarchy(XmlReader reader)
        {
            TableOptions ch = new TableOptions();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "uniqueName":
                        ch.Title = reader.ReadContentAsString();
                        break;
                    case "caption":
                        ch.Name = reader.ReadContentAsString();
                        break;
                    case "measure":
                        ch.Visible = reader.ReadContentAsBoolean();
                        break;
                    case "set":
                        ch.IsLocked = reader.ReadContentAsBoolean();
                        break;
                    case "parentSet":
                        ch.StartRow = reader.ReadContentAsInt();
                        break;
                    case "iconSet":
                        ch.Depth = reader.ReadContentAsInt();
                        break;
                    case "attribute":
                        ch.IsMerged = reader.ReadContentAsBoolean();
                        break;
                    case "time":
                        ch.IsBold = reader.ReadContentAsBoolean();
                        break;
                    case "keyAttribute":
                        ch.IsItalic = reader.ReadContentAsBoolean();
                        break;
                    case "defaultMemberUniqueName":
                        ch.Caption = reader.ReadContentAsString();
                        break;
                    case "allUniqueName":
                        ch.Prefix = reader.ReadContentAsString();
                        break;
                    case "allCaption":
                        ch.Suffix = reader.ReadContentAsString();
                        break;
                    case "dimensionUniqueName":
                        ch.Pattern = reader.ReadContentAsString();
                        break;
                    case "displayFolder":
                        ch.Description = reader.ReadContentAsString();
                        break;
                    case "measureGroup":
                        ch.Footer = reader.ReadContentAsString();
                        break;
                    case "measures":
                        ch.IsRequired = reader.ReadContentAsBoolean();
                        break;
                    case "count":
                        ch.EndRow = reader.ReadContentAsInt();
                        break;
                    case "oneField":
                        ch.Wrap = reader.ReadContentAsBoolean();
                        break;
                    case "memberValueDatatype":
                        ch.Precision = reader.ReadContentAsInt();
                        break;
                    case "unbalanced":
                        ch.ShowHeader = reader.ReadContentAsBoolean();
                        break;
                    case "unbalancedGroup":
                        ch.ShowTotals = reader.ReadContentAsBoolean();
                        break;
                    case "hidden":
                        ch.IsFrozen = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "fieldUsage":
                            // fieldUsage x values are added to ItemIndexes in document order.
                            reader.MoveToAttribute("x");
                            ch.ItemIndexes.Add(reader.ReadContentAsInt());
                            break;
                        case "groupLevel":
                            // ReadGroupLevel walks its own subtree, so its group elements are not
                            // seen by this loop.
                            ch.Sections.Add(ReadGroupLevel(reader));
                            break;
                        case "extLst":
                            ch.Notes = reader.ReadOuterXml();
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            return ch;
        }

        /// <summary>
        /// Reads calculatedItem: field goes into Position and formula is stored with each single
        /// quote doubled, followed by its pivotArea and raw extension markup. The item is added to
        /// am after its children are read.
        /// </summary>
        private static void ReadCalculatedItem(XmlReader reader, PivotCache2 cacheInfo)
        {
            FormulaNode ci = new FormulaNode(cacheInfo);
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "field":
                        ci.Position = reader.ReadContentAsInt();
                        break;
                    case "formula":
                        // Each ' becomes '', so 'North' is stored as ''North''.
                        ci.rawText = reader.ReadContentAsString().Replace("'", "''");
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "pivotArea":
                            // When several pivotArea children exist, the last one read is kept.
                            ci.Criteria = ReadPivotArea(reader);
                            break;
                        case "extLst":
                            ci.Label = reader.ReadOuterXml();
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            cacheInfo.am.Add(ci);
        }

        /// <summary>
        /// Parses a pivotArea into a Condition. axis and type are parsed case-insensitively into
        /// enums and throw on unknown names. Each reference child becomes a ConditionItem whose
        /// Targets collect the v values of its x children. Unlike most readers here, it does not
        /// step back to the element after its child loop.
        /// </summary>
        private static Condition ReadPivotArea(XmlReader reader)
        {
            // IsCompound starts true, so an area without an outline attribute reads as true.
            Condition pa = new Condition
            {
                IsCompound = true
            };

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "axis":
                        pa.Operator = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), reader.ReadContentAsString(), true);
                        break;
                    case "cacheIndex":
                        pa.IsExact = reader.ReadContentAsBoolean();
                        break;
                    case "collapsedLevelsAreSubtotals":
                        pa.IsOptional = reader.ReadContentAsBoolean();
                        break;
                    case "dataOnly":
                        pa.IsEnabled = reader.ReadContentAsBoolean();
                        break;
                    case "field":
                        pa.Priority = reader.ReadContentAsInt();
                        break;
                    case "fieldPosition":
                        pa.Weight = reader.ReadContentAsInt();
                        break;
                    case "grandCol":
                        pa.IsWildcard = reader.ReadContentAsBoolean();
                        break;
                    case "grandRow":
                        pa.IsNegated = reader.ReadContentAsBoolean();
                        break;
                    case "labelOnly":
                        pa.IsCaseSensitive = reader.ReadContentAsBoolean();
                        break;
                    case "offset":
                        pa.Expression = reader.ReadContentAsString();
                        break;
                    case "outline":
                        pa.IsCompound = reader.ReadContentAsBoolean();
                        break;
                    case "type":
                        pa.Mode = (FieldButtonMode)Enum.Parse(typeof(FieldButtonMode), reader.ReadContentAsString(), true);
                        break;
                }
            }

            // Returning to the pivotArea element makes IsEmptyElement and Depth describe it rather
            // than its last attribute.
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (reader.LocalName.Equals("reference"))
                    {
                        ConditionItem pr = new ConditionItem();
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName)
                            {
                                case "avgSubtotal":
                                    pr.IsInverse = reader.ReadContentAsBoolean();
                                    break;
                                case "byPosition":
                                    pr.IsAbsolute = reader.ReadContentAsBoolean();
                                    break;
                                case "countASubtotal":
                                    pr.IsRelative = reader.ReadContentAsBoolean();
                                    break;
                                case "countSubtotal":
                                    pr.IsLocal = reader.ReadContentAsBoolean();
                                    break;
                                case "defaultSubtotal":
                                    pr.IsStrict = reader.ReadContentAsBoolean();
                                    break;
                                case "field":
                                    // field is parsed as unsigned and cast to int, so "4294967294"
                                    // becomes -2 while small values keep their number. Negative or
                                    // non-numeric text makes uint.Parse throw.
                                    pr.Index = (int)uint.Parse(reader.ReadContentAsString());
                                    break;
                                case "maxSubtotal":
                                    pr.IsHidden = reader.ReadContentAsBoolean();
                                    break;
                                case "minSubtotal":
                                    pr.IsLocked2 = reader.ReadContentAsBoolean();
                                    break;
                                case "productSubtotal":
                                    pr.IsBlank = reader.ReadContentAsBoolean();
                                    break;
                                case "relative":
                                    pr.IsDeleted = reader.ReadContentAsBoolean();
                                    break;
                                case "selected":
                                    pr.IsCanonical = reader.ReadContentAsBoolean();
                                    break;
                                case "stdDevPSubtotal":
                                    pr.IsTerminal = reader.ReadContentAsBoolean();
                                    break;
                                case "stdDevSubtotal":
                                    pr.IsGrouped = reader.ReadContentAsBoolean();
                                    break;
                                case "sumSubtotal":
                                    pr.IsSorted = reader.ReadContentAsBoolean();
                                    break;
                                case "varPSubtotal":
                                    pr.IsPrimary = reader.ReadContentAsBoolean();
                                    break;
                                case "varSubtotal":
                                    pr.IsFallback = reader.ReadContentAsBoolean();
                                    break;
                            }
                        }

                        reader.MoveToElement();
                        // Targets are read from the reference's own x children, and x elements
                        // without v are skipped.
                        if (!reader.IsEmptyElement)
                        {
                            int prDepth = reader.Depth;
                            while (reader.Read() && reader.Depth > prDepth)
                            {
                                if (reader.NodeType != XmlNodeType.Element || !reader.LocalName.Equals("x"))
                                {
                                    continue;
                                }

                                if (!reader.MoveToAttribute("v"))
                                {
                                    continue;
                                }

                                pr.Targets.Add(reader.ReadContentAsInt());
                                // Returning to the x element keeps the next Read moving forward
                                // through the reference's children.
                                reader.MoveToElement();
                            }
                        }

                        pa.Items.Add(pr);
                    }
                    else if (reader.LocalName.Equals("extLst"))
                    {
                        // Raw extension markup is kept; ReadOuterXml moves past it, which is why
                        // the depth check follows.
                        pa.Comment = reader.ReadOuterXml();
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }
            }

            return pa;
        }

        /// <summary>
        /// Reads one groupLevel: the uniqueName, caption, user and customRollUp attributes, then
        /// each group child through ReadGroup, plus raw extension markup. Groups are appended to
        /// Rows in document order.
        /// </summary>
        private static SheetSection ReadGroupLevel(XmlReader reader)
        {
            SheetSection cg = new SheetSection();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "uniqueName":
                        cg.Key = reader.ReadContentAsString();
                        break;
                    case "caption":
                        cg.Title2 = reader.ReadContentAsString();
                        break;
                    case "user":
                        cg.IsVisible = reader.ReadContentAsBoolean();
                        break;
                    case "customRollUp":
                        cg.IsExpanded = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "group":
                            cg.Rows.Add(ReadGroup(reader));
                            break;
                        case "extLst":
                            cg.Summary = reader.ReadOuterXml();
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            return cg;
        }

        /// <summary>
        /// Reads a group's attributes into a SectionColumn. It then adds one ColumnFlag per
        /// groupMember element found at any depth below the group, with uniqueName and group copied
        /// from each.
        /// </summary>
        private static SectionColumn ReadGroup(XmlReader reader)
        {
            SectionColumn cgg = new SectionColumn();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "name":
                        cgg.Name2 = reader.ReadContentAsString();
                        break;
                    case "uniqueName":
                        cgg.Description2 = reader.ReadContentAsString();
                        break;
                    case "caption":
                        cgg.Tag = reader.ReadContentAsString();
                        break;
                    case "uniqueParent":
                        cgg.Path = reader.ReadContentAsString();
                        break;
                    case "id":
                        cgg.Level = reader.ReadContentAsInt();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "groupMember")
                    {
                        ColumnFlag ch = new ColumnFlag();
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName)
                            {
                                case "uniqueName":
                                    ch.Text = reader.ReadContentAsString();
                                    break;
                                case "group":
                                    ch.IsSelected = reader.ReadContentAsBoolean();
                                    break;
                            }
                        }

                        reader.MoveToElement();
                        cgg.Items2.Add(ch);
                    }
                }

                reader.MoveToElement();
            }

            return cgg;
        }

        /// <summary>
        /// Copies the attributes of one kpi element into an ExternalLink as strings, including
        /// weight and time, without converting them. Children are not read here; the calling loop
        /// still visits them.
        /// </summary>
        private static ExternalLink ReadKpi(XmlReader reader)
        {
            ExternalLink cgk = new ExternalLink();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "uniqueName":
                        cgk.Id = reader.ReadContentAsString();
                        break;
                    case "caption":
                        cgk.Code = reader.ReadContentAsString();
                        break;
                    case "displayFolder":
                        cgk.Type = reader.ReadContentAsString();
                        break;
                    case "measureGroup":
                        cgk.Source2 = reader.ReadContentAsString();
                        break;
                    case "parent":
                        cgk.Target2 = reader.ReadContentAsString();
                        break;
                    case "value":
                        cgk.Alias2 = reader.ReadContentAsString();
                        break;
                    case "goal":
                        cgk.Prefix2 = reader.ReadContentAsString();
                        break;
                    case "status":
                        cgk.Suffix2 = reader.ReadContentAsString();
                        break;
                    case "trend":
                        cgk.Format2 = reader.ReadContentAsString();
                        break;
                    case "weight":
                        cgk.Note = reader.ReadContentAsString();
                        break;
                    case "time":
                        cgk.Version = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();
            return cgk;
        }

        /// <summary>
        /// Builds the tupleCache snapshot. entries become cached values, each set and query element
        /// adds a group, and each serverFormats element adds one NamedRange built from that
        /// element's own attributes. extLst is kept as raw markup. The snapshot replaces al even
        /// when the element is empty.
        /// </summary>
        private static void ReadTupleCache(XmlReader reader, PivotCache2 cacheInfo)
        {
            SnapshotState et = new SnapshotState();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "entries":
                            if (!reader.IsEmptyElement)
                            {
                                int entriesDepth = reader.Depth;
                                while (reader.Read() && reader.Depth > entriesDepth)
                                {
                                    if (reader.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }

                                    // Values are read in document order, so an entry's position in
                                    // Cells is its index.
                                    et.Cells.Add(ReadCacheValue(reader));
                                }
                            }

                            break;
                        case "set":
                            // ReadTupleSet walks its own subtree, so its tpls children are not
                            // seen here.
                            et.RowGroups.Add(ReadTupleSet(reader));
                            break;
                        case "query":
                            et.Merges.Add(ReadQuery(reader));
                            break;
                        case "serverFormats":
                            et.NamedRanges.Add(ReadServerFormat(reader));
                            break;
                        case "extLst":
                            et.Label2 = reader.ReadOuterXml();
                            break;
                    }

                    // Sub-readers and ReadOuterXml can leave the reader back at tupleCache's
                    // level, so this check ends the loop there.
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            cacheInfo.al = et;
        }

        /// <summary>
        /// Reads one set: count, maxRank, setDefinition, sortType (an enum, case-insensitive) and
        /// queryFailed. Each tpls child then adds a new list to Levels, and sortByTuple goes into
        /// Cells2, where a later one replaces an earlier one.
        /// </summary>
        private static RowGroup ReadTupleSet(XmlReader reader)
        {
            RowGroup cge = new RowGroup();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "count":
                        cge.StartRow2 = reader.ReadContentAsInt();
                        break;
                    case "maxRank":
                        cge.EndRow2 = reader.ReadContentAsInt();
                        break;
                    case "setDefinition":
                        cge.Name3 = reader.ReadContentAsString();
                        break;
                    case "sortType":
                        cge.Category = (PivotSortType)Enum.Parse(typeof(PivotSortType), reader.ReadContentAsString(), true);
                        break;
                    case "queryFailed":
                        cge.IsCollapsed = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "tpls":
                            cge.Levels.Add(ReadTuples(reader));
                            break;
                        case "sortByTuple":
                            cge.Cells2 = ReadTuples(reader);
                            break;
                    }
                }

                reader.MoveToElement();
            }

            return cge;
        }

        /// <summary>
        /// Collects each tpl element below the current one, at any depth, into a PivotTuple with
        /// fld, hier and item. An empty element yields an empty list rather than null.
        /// </summary>
        private static List<PivotTuple> ReadTuples(XmlReader reader)
        {
            List<PivotTuple> cgi = new List<PivotTuple>();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "tpl")
                    {
                        PivotTuple cgj = new PivotTuple();
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName)
                            {
                                case "fld":
                                    cgj.Row2 = reader.ReadContentAsInt();
                                    break;
                                case "hier":
                                    cgj.Column2 = reader.ReadContentAsInt();
                                    break;
                                case "item":
                                    // item is parsed as unsigned and cast, so "4294967295" becomes
                                    // -1; negative text throws.
                                    cgj.Span = (int)uint.Parse(reader.ReadContentAsString());
                                    break;
                            }
                        }

                        cgi.Add(cgj);
                    }
                }

                reader.MoveToElement();
            }

            return cgi;
        }

        /// <summary>
        /// Reads a query: the mdx attribute and, from its children, the tuples of the last tpls
        /// element.
        /// </summary>
        private static MergeGroup ReadQuery(XmlReader reader)
        {
            MergeGroup cgn = new MergeGroup();
            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "mdx")
                {
                    cgn.Name4 = reader.ReadContentAsString();
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (reader.LocalName == "tpls")
                    {
                        cgn.Cells3 = ReadTuples(reader);
                    }
                }

                reader.MoveToElement();
            }

            return cgn;
        }

        /// <summary>
        /// Reads the culture and format attributes of the current element into a NamedRange; its
        /// children are left to the caller's loop.
        /// </summary>
        private static NamedRange ReadServerFormat(XmlReader reader)
        {
            NamedRange cgo = new NamedRange();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "culture":
                        cgo.Key2 = reader.ReadContentAsString();
                        break;
                    case "format":
                        cgo.Target3 = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();

            return cgo;
        }

        /// <summary>
        /// Reads calculatedMember attributes into a CalculatedMember, keeps extLst as raw markup,
        /// and appends the result to an; solveOrder is read as an integer.
        /// </summary>
        private static void ReadCalculatedMember(XmlReader reader, PivotCache2 cacheInfo)
        {
            CalculatedMember cm = new CalculatedMember();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "name":
                        cm.Name5 = reader.ReadContentAsString();
                        break;
                    case "mdx":
                        cm.Formula = reader.ReadContentAsString();
                        break;
                    case "memberName":
                        cm.Comment2 = reader.ReadContentAsString();
                        break;
                    case "hierarchy":
                        cm.Caption2 = reader.ReadContentAsString();
                        break;
                    case "parent":
                        cm.Address = reader.ReadContentAsString();
                        break;
                    case "solveOrder":
                        cm.Order = reader.ReadContentAsInt();
                        break;
                    case "set":
                        cm.IsVisible2 = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
                    {
                        cm.Source3 = reader.ReadOuterXml();
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            cacheInfo.an.Add(cm);
        }

        /// <summary>
        /// Reads a dimension's measure, name, uniqueName and caption attributes and appends the
        /// resulting ValidationRule to ao in document order.
        /// </summary>
        private static void ReadDimension(XmlReader reader, PivotCache2 cacheInfo)
        {
            ValidationRule cp = new ValidationRule();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "measure":
                        cp.IsRequired2 = reader.ReadContentAsBoolean();
                        break;
                    case "name":
                        cp.Message = reader.ReadContentAsString();
                        break;
                    case "uniqueName":
                        cp.Title3 = reader.ReadContentAsString();
                        break;
                    case "caption":
                        cp.Formula2 = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();
            cacheInfo.ao.Add(cp);
        }

        /// <summary>
        /// Reads a measureGroup's name and caption and appends a PrintTitle to ap in document
        /// order.
        /// </summary>
        private static void ReadMeasureGroup(XmlReader reader, PivotCache2 cacheInfo)
        {
            PrintTitle aw = new PrintTitle();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "name":
                        aw.Range = reader.ReadContentAsString();
                        break;
                    case "caption":
                        aw.Caption3 = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();
            cacheInfo.ap.Add(aw);
        }

        /// <summary>
        /// Reads one map element's measureGroup and dimension indexes into a PageBreak and appends
        /// it to aq.
        /// </summary>
        private static void ReadMeasureDimensionMap(XmlReader reader, PivotCache2 cacheInfo)
        {
            PageBreak mea = new PageBreak();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "measureGroup":
                        mea.FirstPage = reader.ReadContentAsInt();
                        break;
                    case "dimension":
                        mea.LastPage = reader.ReadContentAsInt();
                        break;
                }
            }

            reader.MoveToElement();
            cacheInfo.aq.Add(mea);
        }

        /// <summary>
        /// Turns a records part into rows of item indexes, one index per field in order. An x child
        /// gives the index directly. Any other child is a value looked up among the values already
        /// met in this part for that field, and appended to the field's Items when new. With two
        /// fields, &lt;r&gt;&lt;x v="0"/&gt;&lt;n v="5"/&gt;&lt;/r&gt;&lt;r&gt;&lt;x
        /// v="1"/&gt;&lt;n v="5"/&gt;&lt;/r&gt; and field 1 initially empty give rows [0, 0] and
        /// [1, 0], with 5 added once. Lookups start empty on each call and use CellValue2's own
        /// equality.
        /// </summary>
        internal static IndexGroups ReadCacheRecords(XmlReader reader, PivotCache2 cacheInfo)
        {
            // One dictionary per field, indexed by field position, so every position below
            // be.Count has a lookup.
            Dictionary<CellValue2, int>[] dicArray = new Dictionary<CellValue2, int>[cacheInfo.be.Count];
            for (int i = 0; i < dicArray.Length; i++)
            {
                dicArray[i] = new Dictionary<CellValue2, int>();
            }

            IndexGroups re = new IndexGroups();
            while (reader.Read())
            {
                // Only r elements start a row; any other element, including the root, is skipped
                // by the outer loop.
                if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "r")
                {
                    continue;
                }

                List<int> cv = new List<int>();
                if (!reader.IsEmptyElement)
                {
                    // numOfItemsInLastRecord grows together with cv, one step per child handled,
                    // so it always equals the number of cells so far and names the field the
                    // current child belongs to.
                    int numOfItemsInLastRecord = 0;
                    int depth = reader.Depth;
                    while (reader.Read() && reader.Depth > depth)
                    {
                        // Once a row holds one cell per field, further children are ignored, which
                        // keeps numOfItemsInLastRecord below be.Count and within dicArray.
                        if (reader.NodeType != XmlNodeType.Element || cv.Count == cacheInfo.be.Count)
                        {
                            continue;
                        }

                        string nodeName = reader.LocalName;
                        if ("x".Equals(nodeName))
                        {
                            reader.MoveToAttribute("v");
                            // Index values pass through uint.Parse, so negative text throws and
                            // values above int.MaxValue wrap when cast.
                            cv.Add((int)uint.Parse(reader.ReadContentAsString()));
                        }
                        else
                        {
                            CellValue2 v = new CellValue2();
                            switch (nodeName)
                            {
                                case "b":
                                    v.Kind = PivotAxisCode.B;
                                    break;
                                case "d":
                                    v.Kind = PivotAxisCode.D;
                                    break;
                                case "e":
                                    v.Kind = PivotAxisCode.E;
                                    break;
                                case "m":
                                    v.Kind = PivotAxisCode.M;
                                    break;
                                case "n":
                                    v.Kind = PivotAxisCode.N;
                                    break;
                                case "s":
                                    v.Kind = PivotAxisCode.S;
                                    break;
                            }

                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.LocalName)
                                {
                                    case "c":
                                        v.DisplayText = reader.ReadContentAsString();
                                        break;
                                    case "cp":
                                        v.Index = reader.ReadContentAsInt();
                                        break;
                                    case "f":
                                        v.IsVolatile = reader.ReadContentAsBoolean();
                                        break;
                                    case "u":
                                        v.IsArray = reader.ReadContentAsBoolean();
                                        break;
                                    case "b":
                                        v.IsNull = reader.ReadContentAsBoolean();
                                        break;
                                    case "bc":
                                        v.Row = reader.ReadContentAsInt();
                                        break;
                                    case "fc":
                                        v.Column = reader.ReadContentAsInt();
                                        break;
                                    case "i":
                                        v.IsReadOnly = reader.ReadContentAsBoolean();
                                        break;
                                    case "in":
                                        v.SheetIndex = reader.ReadContentAsInt();
                                        break;
                                    case "st":
                                        v.IsError = reader.ReadContentAsBoolean();
                                        break;
                                    case "un":
                                        v.IsText = reader.ReadContentAsBoolean();
                                        break;
                                    case "v":
                                        switch (nodeName)
                                        {
                                            case "b":
                                                v.BoolValue = reader.ReadContentAsBoolean();
                                                break;
                                            case "d":
                                                v.DateValue = DateTime.Parse(reader.ReadContentAsString());
                                                break;
                                            case "e":
                                                CalcErrors.TryParseErrorText(reader.ReadContentAsString(), out CalcError ce);
                                                v.ErrorValue = ce;
                                                break;
                                            case "n":
                                                // Unlike ReadCacheValue, numbers here use TryParse
                                                // with the invariant culture and allow thousands
                                                // separators, so "1,234.5" reads as 1234.5.
                                                // Unparsable text leaves NumberValue at its default
                                                // instead of throwing.
                                                if (!double.TryParse(reader.ReadContentAsString(), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double d))
                                                {
                                                    break;
                                                }

                                                v.NumberValue = d;
                                                break;
                                            case "s":
                                                v.StringValue = reader.ReadContentAsString();
                                                break;
                                        }

                                        break;
                                }
                            }

                            // A value not yet seen in this column is appended to the field's
                            // Items, and its new position is recorded. With three items already
                            // present, the first new value gets index 3.
                            if (!dicArray[numOfItemsInLastRecord].TryGetValue(v, out int index))
                            {
                                List<CellValue2> av = cacheInfo.be[numOfItemsInLastRecord].Items;
                                av.Add(v);
                                index = av.Count - 1;
                                dicArray[numOfItemsInLastRecord].Add(v, index);
                            }

                            cv.Add(index);
                        }

                        // Steps back from the value's last attribute to its element before the
                        // next Read.
                        reader.MoveToElement();

                        numOfItemsInLastRecord++;
                    }
                }

                // Each r adds exactly one row, in document order. An empty r adds an empty row,
                // and a row with fewer children than fields is shorter than be.Count.
                re.Groups.Add(cv);
            }

            return re;
        }

        /// <summary>
        /// Reads one pivot table part and adds the resulting model to the worksheet's table list.
        /// The cache map is taken from dependentObjects under "pivotCaches" and must be a
        /// Dictionary&lt;int, int&gt;; anything else, or a missing entry, passes null on.
        /// </summary>
        public static void ReadPivotTable(IPackageEntry defPart, Worksheet2 worksheet, Dictionary<string, object> dependentObjects, IEnumerable<ConditionalFormat2> dxfs, ImportOptions wbFmt)
        {
            using (XmlReader r = XmlReader.Create(defPart.Open()))
            {
                object cacheId2IndexMap;
                // TryGetValue leaves cacheId2IndexMap null when the key is missing, and the "as"
                // cast below turns a value of another type into null.
                dependentObjects.TryGetValue("pivotCaches", out cacheId2IndexMap);
                ((PivotSheet)(worksheet.Conditions)).Tables.Add(ReadPivotTableDefinition(r, worksheet, cacheId2IndexMap as Dictionary<int, int>, dxfs, wbFmt));
            }
        }

        /// <summary>
        /// Reads a pivotTableDefinition part with a flat Read loop that dispatches on element names
        /// at any depth, filling a new PivotTableModel. isLocked stays true while reading and is
        /// cleared just before returning. showRowTotals and autoRefresh start false, so a missing
        /// attribute leaves them false.
        /// </summary>
        private static PivotTableModel ReadPivotTableDefinition(XmlReader reader, Worksheet2 worksheet, Dictionary<int, int> cacheId2IndexMap, IEnumerable<ConditionalFormat2> dxfs, ImportOptions wbFmt)
        {
            PivotTableModel pt = new PivotTableModel(worksheet)
            {
                isLocked = true,
                showRowTotals = false,
                autoRefresh = false
            };
            // Counts pivotField elements, so each one gets its ordinal: the first is field 0 and
            // the third is field 2.
            int fieldIndexAccumulation = 0;
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Containers such as pivotFields or formats are not listed, so the loop reaches
                // their children directly. Readers that walk their own subtree keep nested names
                // from being dispatched a second time.
                switch (reader.LocalName)
                {
                    case "pivotTableDefinition":
                        // The table's cache is resolved here from the cacheId attribute, using the
                        // caches already loaded on worksheet.Book.
                        ReadPivotTableAttributes(reader, pt, worksheet.Book, cacheId2IndexMap);
                        break;
                    case "location":
                        ReadLocation(reader, pt);
                        break;
                    case "pivotField":
                        pt.fields.Add(ReadPivotField(reader, pt, fieldIndexAccumulation));
                        fieldIndexAccumulation++;
                        break;
                    case "format":
                        ReadFormat(reader, pt, wbFmt);
                        break;
                    case "conditionalFormat":
                        ReadConditionalFormat(reader, pt, dxfs);
                        break;
                    case "chartFormat":
                        ReadChartFormat(reader, pt);
                        break;
                    case "filter":
                        ReadFilter(reader, pt);
                        break;
                    case "pivotTableStyleInfo":
                        ReadStyleInfo(reader, pt, wbFmt);
                        break;
                    case "rowFields":
                        ReadRowFields(reader, pt);
                        break;
                    case "rowItems":
                        ReadRowItems(reader, pt);
                        break;
                    case "colFields":
                        ReadColumnFields(reader, pt);
                        break;
                    case "colItems":
                        ReadColumnItems(reader, pt);
                        break;
                    case "pageFields":
                        ReadPageFields(reader, pt);
                        break;
                    case "dataFields":
                        ReadDataFields(reader, pt);
                        break;
                    case "pivotHierarchies":
                        ReadPivotHierarchies(reader, pt);
                        break;
                    case "rowHierarchiesUsage":
                        ReadHierarchiesUsage(reader, pt, true);
                        break;
                    case "colHierarchiesUsage":
                        ReadHierarchiesUsage(reader, pt, false);
                        break;
                    // Also reached by extLst elements that no sub-reader consumed; ReadPivotField
                    // and ReadDataFields handle the extension lists nested in their own elements.
                    case "extLst":
                        ReadPivotTableExtensions(reader, pt);
                        break;
                }
            }

            // Every element of the part has been applied by this point.
            pt.isLocked = false;
            return pt;
        }

        /// <summary>
        /// Reads table-level extensions by qualified element name, prefix included, so only
        /// x14:pivotTableDefinition, xpdl:pivotTableDefinition16 and xxpvi:pivotVersionInfo are
        /// recognized. Flag attributes are read as integers and converted with Convert.ToBoolean,
        /// so "0" is false and any other integer is true.
        /// </summary>
        private static void ReadPivotTableExtensions(XmlReader reader, PivotTableModel pivotTable)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Name, not LocalName, is compared, so the same element under another prefix is
                // ignored.
                if (reader.Name == "x14:pivotTableDefinition")
                {
                    if (reader.MoveToAttribute("hideValuesRow"))
                    {
                        pivotTable.showRowTotals = Convert.ToBoolean(reader.ReadContentAsInt());
                    }

                    if (reader.MoveToAttribute("fillDownLabelsDefault"))
                    {
                        pivotTable.showColTotals = Convert.ToBoolean(reader.ReadContentAsInt());
                    }

                    if (reader.MoveToAttribute("altText"))
                    {
                        pivotTable.title = reader.ReadContentAsString();
                    }

                    if (reader.MoveToAttribute("altTextSummary"))
                    {
                        pivotTable.altText = reader.ReadContentAsString();
                    }
                }
                else if (reader.Name == "xpdl:pivotTableDefinition16")
                {
                    if (reader.MoveToAttribute("SubtotalsOnTopDefault"))
                    {
                        pivotTable.RowsHidden = Convert.ToBoolean(reader.ReadContentAsInt());
                    }

                    if (reader.MoveToAttribute("EnabledSubtotalsDefault"))
                    {
                        pivotTable.ColsHidden = Convert.ToBoolean(reader.ReadContentAsInt());
                    }

                    if (reader.MoveToAttribute("InsertBlankRowDefault"))
                    {
                        pivotTable.DataHidden = Convert.ToBoolean(reader.ReadContentAsInt());
                    }
                }
                else if (reader.Name == "xxpvi:pivotVersionInfo")
                {
                    ReadPivotVersionInfo(reader, pivotTable);
                }

                // Each MoveToAttribute leaves the reader on an attribute; this returns it to the
                // element before the next Read.
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Stores the text of every lastUpdateFeature below pivotVersionInfo in dataRoot, so the
        /// last one wins.
        /// </summary>
        private static void ReadPivotVersionInfo(XmlReader reader, PivotTableModel pivotTable)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "lastUpdateFeature")
                {
                    pivotTable.dataRoot = reader.ReadElementContentAsString();
                }
            }
        }

        /// <summary>
        /// Copies pivotTableDefinition attributes onto the table and resolves its cache. Defaults
        /// are set before the loop so that attributes present in the element override them:
        /// showDataHeaders and showEmptyRows start false and useCustomList true, and pageIndex
        /// becomes 1 when indent is absent.
        /// </summary>
        private static void ReadPivotTableAttributes(XmlReader reader, PivotTableModel pt, SpreadsheetDocument xlsx, Dictionary<int, int> cacheId2IndexMap)
        {
            pt.showDataHeaders = false;
            pt.showEmptyRows = false;

            pt.useCustomList = true;
            // Tracks whether indent appeared, because pageIndex gets its separate default only
            // when it did not.
            bool indentInXml = false;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "applyAlignmentFormats":
                        pt.showRowHeaders = reader.ReadContentAsBoolean();
                        break;
                    case "applyBorderFormats":
                        pt.showColHeaders = reader.ReadContentAsBoolean();
                        break;
                    case "applyFontFormats":
                        pt.showRowGrand = reader.ReadContentAsBoolean();
                        break;
                    case "applyNumberFormats":
                        pt.showColGrand = reader.ReadContentAsBoolean();
                        break;
                    case "applyPatternFormats":
                        pt.showFilters = reader.ReadContentAsBoolean();
                        break;
                    case "applyWidthHeightFormats":
                        pt.showSubtotals = reader.ReadContentAsBoolean();
                        break;
                    case "asteriskTotals":
                        pt.compactLayout = reader.ReadContentAsBoolean();
                        break;
                    case "autoFormatId":
                        pt.dataFieldIndex = reader.ReadContentAsInt();
                        break;
                    case "cacheId":
                        // The cacheId value is kept in sheetIndex and used as the map key. With
                        // cacheId 5 and map {5: 0}, the table gets ox[0]. A cacheId missing from
                        // the map throws KeyNotFoundException.
                        pt.sheetIndex = reader.ReadContentAsInt();
                        pt.cache = xlsx.Styles.ox[cacheId2IndexMap[pt.sheetIndex]];
                        break;
                    case "chartFormat":
                        pt.pageFieldIndex = reader.ReadContentAsInt();
                        break;
                    case "colGrandTotals":
                        pt.showValuesAxis = reader.ReadContentAsBoolean();
                        break;
                    case "colHeaderCaption":
                        pt.valuesCaption = reader.ReadContentAsString();
                        break;
                    case "compact":
                        pt.isSingleData = reader.ReadContentAsBoolean();
                        break;
                    case "compactData":
                        pt.hasGrandTotals = reader.ReadContentAsBoolean();
                        break;
                    case "createdVersion":
                        pt.maxRowCount = reader.ReadContentAsInt();
                        break;
                    case "customListSort":
                        pt.autoFit = reader.ReadContentAsBoolean();
                        break;
                    case "dataCaption":
                        pt.valuesFieldName = reader.ReadContentAsString();
                        break;
                    case "disableFieldList":
                        pt.mergeLabels = reader.ReadContentAsBoolean();
                        break;
                    case "editData":
                        pt.repeatLabels = reader.ReadContentAsBoolean();
                        break;
                    case "enableDrill":
                        pt.fillLabels = reader.ReadContentAsBoolean();
                        break;
                    case "enableFieldProperties":
                        pt.showErrorValues = reader.ReadContentAsBoolean();
                        break;
                    case "enableWizard":
                        pt.showEmptyCells = reader.ReadContentAsBoolean();
                        break;
                    case "errorCaption":
                        pt.DataCaption = reader.ReadContentAsString();
                        break;
                    case "fieldListSortAscending":
                        pt.enableDrill = reader.ReadContentAsBoolean();
                        break;
                    case "fieldPrintTitles":
                        pt.saveData = reader.ReadContentAsBoolean();
                        break;
                    case "grandTotalCaption":
                        pt.errorCaption = reader.ReadContentAsString();
                        break;
                    case "gridDropZones":
                        pt.pageOverThenDown = reader.ReadContentAsBoolean();
                        break;
                    case "immersive":
                        pt.printTitles = reader.ReadContentAsBoolean();
                        break;
                    case "indent":
                        indentInXml = true;
                        int i = reader.ReadContentAsInt();
                        // indent "0" gives 0, "3" gives 3, and "127" is stored as -1.
                        pt.pageIndex = i == 127 ? -1 : i;
                        break;
                    case "itemPrintTitles":
                        pt.rowGrandVisible = reader.ReadContentAsBoolean();
                        break;
                    case "mdxSubqueries":
                        pt.colGrandVisible = reader.ReadContentAsBoolean();
                        break;
                    case "mergeItem":
                        pt.ShowPageField = reader.ReadContentAsBoolean();
                        break;
                    case "minRefreshableVersion":
                        pt.pageColumns = reader.ReadContentAsInt();
                        break;
                    case "missingCaption":
                        pt.ValuesLabel = reader.ReadContentAsString();
                        break;
                    case "multipleFieldFilters":
                        pt.useCustomList = reader.ReadContentAsBoolean();
                        break;
                    case "name":
                        pt.customListName = reader.ReadContentAsString();
                        break;
                    case "outline":
                        pt.showDataHeaders = reader.ReadContentAsBoolean();
                        break;
                    case "outlineData":
                        pt.showEmptyRows = reader.ReadContentAsBoolean();
                        break;
                    case "pageOverThenDown":
                        pt.ShowGridLines = reader.ReadContentAsBoolean();
                        break;
                    case "pageStyle":
                        pt.rowHeaderText = reader.ReadContentAsString();
                        break;
                    case "pageWrap":
                        pt.PageSize = reader.ReadContentAsInt();
                        break;
                    case "preserveFormatting":
                        pt.showCompact = reader.ReadContentAsBoolean();
                        break;
                    case "printDrill":
                        pt.showOutline = reader.ReadContentAsBoolean();
                        break;
                    case "published":
                        pt.showTotals = reader.ReadContentAsBoolean();
                        break;
                    case "rowGrandTotals":
                        pt.showDrillIndicators = reader.ReadContentAsBoolean();
                        break;
                    case "rowHeaderCaption":
                        pt.drillCaption = reader.ReadContentAsString();
                        break;
                    case "showCalcMbrs":
                        pt.showFieldHeaders = reader.ReadContentAsBoolean();
                        break;
                    case "showDataDropDown":
                        pt.showDataCaption = reader.ReadContentAsBoolean();
                        break;
                    case "showDataTips":
                        pt.allowRefresh = reader.ReadContentAsBoolean();
                        break;
                    case "showDrill":
                        pt.allowSort = reader.ReadContentAsBoolean();
                        break;
                    case "showDropZones":
                        pt.allowFilter = reader.ReadContentAsBoolean();
                        break;
                    case "showEmptyCol":
                        pt.allowGroup = reader.ReadContentAsBoolean();
                        break;
                    case "showEmptyRow":
                        pt.allowLayout = reader.ReadContentAsBoolean();
                        break;
                    case "showError":
                        pt.IsRowOrientation = reader.ReadContentAsBoolean();
                        break;
                    case "showHeaders":
                        pt.ShowButtons = reader.ReadContentAsBoolean();
                        break;
                    case "showItems":
                        pt.autoSize = reader.ReadContentAsBoolean();
                        break;
                    case "showMemberPropertyTips":
                        pt.autoFormat = reader.ReadContentAsBoolean();
                        break;
                    case "showMissing":
                        pt.IsColOrientation = reader.ReadContentAsBoolean();
                        break;
                    case "showMultipleLabel":
                        pt.preserveFormatting = reader.ReadContentAsBoolean();
                        break;
                    case "subtotalHiddenItems":
                        pt.showDrillDown = reader.ReadContentAsBoolean();
                        break;
                    case "tag":
                        pt.name = reader.ReadContentAsString();
                        break;
                    case "updatedVersion":
                        pt.refreshOnOpenCount = reader.ReadContentAsInt();
                        break;
                    case "useAutoFormatting":
                        pt.autoRefresh = reader.ReadContentAsBoolean();
                        break;
                    case "vacatedStyle":
                        pt.dataSourceName = reader.ReadContentAsString();
                        break;
                    case "visualTotals":
                        pt.showHeaders = reader.ReadContentAsBoolean();
                        break;
                }
            }

            // When indent is absent, pageIndex is 1.
            if (!indentInXml)
            {
                pt.pageIndex = 1;
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// Reads location: ref is parsed once, and its Row and Column are copied into TopRow and
        /// LeftCol. The remaining attributes are integers copied as is.
        /// </summary>
        private static void ReadLocation(XmlReader reader, PivotTableModel pt)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "ref":
                        pt.rowRange = CellRange5.Parse(reader.ReadContentAsString());
                        pt.TopRow = pt.rowRange.Row;
                        pt.LeftCol = pt.rowRange.Column;
                        break;
                    case "firstHeaderRow":
                        pt.PageSpan = reader.ReadContentAsInt();
                        break;
                    case "firstDataRow":
                        pt.RowLabelWidth = reader.ReadContentAsInt();
                        break;
                    case "firstDataCol":
                        pt.ColLabelHeight = reader.ReadContentAsInt();
                        break;
                    case "rowPageCount":
                        pt.RowNestingDepth = reader.ReadContentAsInt();
                        break;
                    case "colPageCount":
                        pt.GridDepth = reader.ReadContentAsInt();
                        break;
                }
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// Reads one pivotField into a PivotField at position fieldIndex. isLoaded is true during
        /// reading and cleared at the end. IsVisibleInLayout starts true, so a missing showAll
        /// leaves it true. Children supply items, an autoSortScope area and extensions.
        /// </summary>
        private static PivotField ReadPivotField(XmlReader reader, PivotTableModel pt, int fieldIndex)
        {
            PivotField pf = new PivotField(pt, fieldIndex)
            {
                isLoaded = true,
                IsVisibleInLayout = true
            };
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "allDrilled":
                        pf.IsLayoutLocked = reader.ReadContentAsBoolean();
                        break;
                    case "autoShow":
                        pf.IsFilterLocked = reader.ReadContentAsBoolean();
                        break;
                    case "avgSubtotal":
                        pf.HasAverageSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "axis":
                        // axis is parsed case-insensitively; an unknown name throws
                        // ArgumentException.
                        pf.Axis = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), reader.ReadContentAsString(), true);
                        break;
                    case "compact":
                        pf.IsCompact = reader.ReadContentAsBoolean();
                        break;
                    case "countASubtotal":
                        pf.HasCountSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "countSubtotal":
                        pf.HasCountNumsSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "dataField":
                        pf.IsDataField = reader.ReadContentAsBoolean();
                        break;
                    case "dataSourceSort":
                        pf.ShowDetail = reader.ReadContentAsBoolean();
                        break;
                    case "defaultAttributeDrillState":
                        pf.ShowSubtotalsAtTop = reader.ReadContentAsBoolean();
                        break;
                    case "defaultSubtotal":
                        pf.IsAutomaticSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "dragOff":
                        pf.AllowHiddenAxis = reader.ReadContentAsBoolean();
                        break;
                    case "dragToCol":
                        pf.AllowColumnAxis = reader.ReadContentAsBoolean();
                        break;
                    case "dragToData":
                        pf.AllowValuesAxis = reader.ReadContentAsBoolean();
                        break;
                    case "dragToPage":
                        pf.AllowPageAxis = reader.ReadContentAsBoolean();
                        break;
                    case "dragToRow":
                        pf.AllowRowAxis = reader.ReadContentAsBoolean();
                        break;
                    case "hiddenLevel":
                        pf.IsCalculated = reader.ReadContentAsBoolean();
                        break;
                    case "hideNewItems":
                        pf.IsMissingItemsHidden = reader.ReadContentAsBoolean();
                        break;
                    case "includeNewItemsInFilter":
                        pf.IsRepeatLabels = reader.ReadContentAsBoolean();
                        break;
                    case "insertBlankRow":
                        pf.ShowEmptyItems = reader.ReadContentAsBoolean();
                        break;
                    case "insertPageBreak":
                        pf.IsOutline = reader.ReadContentAsBoolean();
                        break;
                    case "itemPageCount":
                        pf.TopNCount = reader.ReadContentAsInt();
                        break;
                    case "maxSubtotal":
                        pf.HasMaxSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "measureFilter":
                        pf.IsSorted = reader.ReadContentAsBoolean();
                        break;
                    case "minSubtotal":
                        pf.HasMinSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "multipleItemSelectionAllowed":
                        pf.NeedsRebuild = reader.ReadContentAsBoolean();
                        break;
                    case "name":
                        pf.DisplayName = reader.ReadContentAsString();
                        break;
                    case "nonAutoSortDefault":
                        pf.IsSortedByValue = reader.ReadContentAsBoolean();
                        break;
                    case "numFmtId":
                        pf.NumberFormatId = reader.ReadContentAsInt();
                        break;
                    case "outline":
                        pf.UseTabularLayout = reader.ReadContentAsBoolean();
                        break;
                    case "productSubtotal":
                        pf.HasProductSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "rankBy":
                        pf.ValueSortIndex = reader.ReadContentAsInt();
                        break;
                    case "serverField":
                        pf.IsTopTen = reader.ReadContentAsBoolean();
                        break;
                    case "showAll":
                        pf.IsVisibleInLayout = reader.ReadContentAsBoolean();
                        break;
                    case "showDropDowns":
                        pf.IsPaginated = reader.ReadContentAsBoolean();
                        break;
                    case "showPropAsCaption":
                        pf.IsFiltered = reader.ReadContentAsBoolean();
                        break;
                    case "showPropCell":
                        pf.IsDateGrouped = reader.ReadContentAsBoolean();
                        break;
                    case "showPropTip":
                        pf.HasCustomFormat = reader.ReadContentAsBoolean();
                        break;
                    case "sortType":
                        pf.LayoutMode = (PivotSortMode)Enum.Parse(typeof(PivotSortMode), reader.ReadContentAsString(), true);
                        break;
                    case "stdDevPSubtotal":
                        pf.HasStdDevPSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "stdDevSubtotal":
                        pf.HasStdDevSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "subtotalCaption":
                        pf.CustomName = reader.ReadContentAsString();
                        break;
                    case "subtotalTop":
                        pf.IsIncluded = reader.ReadContentAsBoolean();
                        break;
                    case "sumSubtotal":
                        pf.HasSumSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "topAutoShow":
                        pf.ShowTotals = reader.ReadContentAsBoolean();
                        break;
                    case "uniqueMemberProperty":
                        pf.Caption = reader.ReadContentAsString();
                        break;
                    case "varPSubtotal":
                        pf.HasVarPSubtotal = reader.ReadContentAsBoolean();
                        break;
                    case "varSubtotal":
                        pf.HasVarSubtotal = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "items":
                            // Each element inside items becomes one FilterItem in document order,
                            // whatever its name.
                            if (!reader.IsEmptyElement)
                            {
                                int itemsDepth = reader.Depth;
                                while (reader.Read() && reader.Depth > itemsDepth)
                                {
                                    if (reader.NodeType != XmlNodeType.Element)
                                    {
                                        continue;
                                    }

                                    FilterItem item = new FilterItem(pf);
                                    bool sdAttribueFound = false;
                                    // item.f is true only while the attributes are copied, and it
                                    // is cleared before the item is added.
                                    item.f = true;
                                    while (reader.MoveToNextAttribute())
                                    {
                                        string attrName = reader.LocalName;
                                        switch (attrName)
                                        {
                                            case "c":
                                                item.h = reader.ReadContentAsBoolean();
                                                break;
                                            case "d":
                                                item.i = reader.ReadContentAsBoolean();
                                                break;
                                            case "e":
                                                item.j = reader.ReadContentAsBoolean();
                                                break;
                                            // Attributes f, g, i, j, k and l are recognized but
                                            // not stored, just like unlisted names.
                                            case "f":
                                                break;
                                            case "h":
                                                item.r = reader.ReadContentAsBoolean();
                                                break;
                                            case "g":
                                                break;
                                            case "i":
                                                break;
                                            case "j":
                                                break;
                                            case "k":
                                                break;
                                            case "l":
                                                break;
                                            case "m":
                                                item.k = reader.ReadContentAsBoolean();
                                                break;
                                            case "n":
                                                item.l = reader.ReadContentAsString();
                                                break;
                                            case "s":
                                                item.m = reader.ReadContentAsBoolean();
                                                break;
                                            case "sd":
                                                item.s = reader.ReadContentAsBoolean();
                                                sdAttribueFound = true;
                                                break;
                                            case "t":
                                                item.n = (PivotSummaryFunction)Enum.Parse(typeof(PivotSummaryFunction), reader.ReadContentAsString(), true);
                                                break;
                                            case "x":
                                                item.x = reader.ReadContentAsInt();
                                                break;
                                        }
                                    }

                                    // A missing sd attribute gives s = true, while an explicit
                                    // sd="0" gives false.
                                    if (!sdAttribueFound)
                                    {
                                        item.s = true;
                                    }

                                    reader.MoveToElement();
                                    item.f = false;
                                    pf.Items.Add(item);
                                }

                                // IsBuilt becomes true only when at least one item was added; an
                                // empty items list leaves it unchanged.
                                if (pf.Items.Count > 0)
                                {
                                    pf.IsBuilt = true;
                                }
                            }

                            break;
                        case "autoSortScope":
                            // ReadToDescendant moves to the first pivotArea inside autoSortScope,
                            // whose settings then become the field's Filter.
                            reader.ReadToDescendant("pivotArea");
                            pf.Filter = ReadPivotArea(reader);
                            break;
                        case "extLst":
                            ReadPivotFieldExtensions(reader, pf);
                            break;
                    }

                    // Extension reading and the area reader move the reader by themselves, so this
                    // check ends the loop once it is back at the pivotField's level.
                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            pf.isLoaded = false;
            return pf;
        }

        /// <summary>
        /// Reads a pivotField extension list: fillDownLabels on a nested pivotField element sets
        /// IsOutlineCollapsed, and the version attribute of ignorableAfterVersion sets
        /// LastSortIndex.
        /// </summary>
        private static void ReadPivotFieldExtensions(XmlReader reader, PivotField pivotField)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                switch (reader.LocalName)
                {
                    case "pivotField":
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.LocalName == "fillDownLabels")
                            {
                                pivotField.IsOutlineCollapsed = reader.ReadContentAsBoolean();
                            }
                        }

                        reader.MoveToElement();
                        break;

                    case "ignorableAfterVersion":
                        if (reader.MoveToAttribute("version"))
                        {
                            pivotField.LastSortIndex = reader.ReadContentAsInt();
                            reader.MoveToElement();
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Appends the x attribute of each rowFields child to rowAxis in order; for field elements
        /// with x "2" and "-2", the axis becomes [2, -2]. Children without x are skipped, and
        /// rowAxis is appended to rather than replaced.
        /// </summary>
        private static void ReadRowFields(XmlReader reader, PivotTableModel pivotTable)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (reader.MoveToAttribute("x"))
                {
                    pivotTable.rowAxis.Add(reader.ReadContentAsInt());
                    reader.MoveToElement();
                }
            }
        }

        /// <summary>
        /// Replaces rowLabels with a fresh list and adds one line per row item, read by
        /// ReadItemLine.
        /// </summary>
        private static void ReadRowItems(XmlReader reader, PivotTableModel pivotTable)
        {
            pivotTable.rowLabels = new List<PivotFieldSettings>();
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                PivotFieldSettings r = ReadItemLine(reader);
                pivotTable.rowLabels.Add(r);
            }
        }

        /// <summary>
        /// Reads one item line: t into SortMode, r into Position and i into AutoSortIndex, then one
        /// entry per child element, taking its v attribute or 0 when v is missing. For &lt;i
        /// r="1"&gt;&lt;x/&gt;&lt;x v="3"/&gt;&lt;/i&gt;, the result has Position 1 and
        /// SubtotalIndexes [0, 3].
        /// </summary>
        private static PivotFieldSettings ReadItemLine(XmlReader reader)
        {
            PivotFieldSettings line = new PivotFieldSettings(null);
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "t":
                        // t is parsed case-insensitively into PivotSummaryFunction; an unknown
                        // name throws.
                        line.SortMode = (PivotSummaryFunction)Enum.Parse(typeof(PivotSummaryFunction), reader.ReadContentAsString(), true);
                        break;
                    case "r":
                        line.Position = reader.ReadContentAsInt();
                        break;
                    case "i":
                        line.AutoSortIndex = reader.ReadContentAsInt();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    if (reader.MoveToAttribute("v"))
                    {
                        line.SubtotalIndexes.Add(reader.ReadContentAsInt());
                    }
                    else
                    {
                        // A child without v still adds 0, so every child keeps its place in the
                        // list.
                        line.SubtotalIndexes.Add(0);
                    }

                    reader.MoveToElement();
                }
            }

            return line;
        }

        /// <summary>
        /// Column counterpart of ReadRowFields: each child's x attribute is appended to colAxis in
        /// order.
        /// </summary>
        private static void ReadColumnFields(XmlReader reader, PivotTableModel pivotTable)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                if (reader.MoveToAttribute("x"))
                {
                    pivotTable.colAxis.Add(reader.ReadContentAsInt());
                    reader.MoveToElement();
                }
            }
        }

        /// <summary>
        /// Column counterpart of ReadRowItems: colLabels is replaced and filled with one line per
        /// column item.
        /// </summary>
        private static void ReadColumnItems(XmlReader reader, PivotTableModel pivotTable)
        {
            pivotTable.colLabels = new List<PivotFieldSettings>();
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                PivotFieldSettings r = ReadItemLine(reader);
                pivotTable.colLabels.Add(r);
            }
        }

        /// <summary>
        /// Adds one PivotItemSettings per pageFields child, copying cap, fld, hier, item and name;
        /// missing attributes keep the object's defaults.
        /// </summary>
        private static void ReadPageFields(XmlReader reader, PivotTableModel pivotTable)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                PivotItemSettings r = new PivotItemSettings();
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "cap":
                            r.Name = reader.ReadContentAsString();
                            break;
                        case "fld":
                            r.RowIndex = reader.ReadContentAsInt();
                            break;
                        case "hier":
                            r.ColumnIndex = reader.ReadContentAsInt();
                            break;
                        case "item":
                            r.Order = reader.ReadContentAsInt();
                            break;
                        case "name":
                            r.Caption = reader.ReadContentAsString();
                            break;
                    }
                }

                reader.MoveToElement();
                pivotTable.pageFields.Add(r);
            }
        }

        /// <summary>
        /// Reads each dataFields child into a CellKey. lxu is true while the key is being filled
        /// and false once it is added to dataFields. showDataAs goes through
        /// CellKey.ParseShowDataAs, and subtotal is parsed case-insensitively into
        /// ConsolidationFunction.
        /// </summary>
        private static void ReadDataFields(XmlReader reader, PivotTableModel pt)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                CellKey pdf = new CellKey(pt)
                {
                    lxu = true
                };
                while (reader.MoveToNextAttribute())
                {
                    switch (reader.LocalName)
                    {
                        case "baseField":
                            pdf.p = reader.ReadContentAsInt();
                            break;
                        case "baseItem":
                            pdf.q = reader.ReadContentAsInt();
                            break;
                        case "fld":
                            pdf.h = reader.ReadContentAsInt();
                            break;
                        case "name":
                            pdf.m = reader.ReadContentAsString();
                            break;
                        case "numFmtId":
                            pdf.i = reader.ReadContentAsInt();
                            break;
                        case "showDataAs":
                            pdf.o = CellKey.ParseShowDataAs(reader.ReadContentAsString());
                            break;
                        case "subtotal":
                            pdf.r = (ConsolidationFunction)Enum.Parse(typeof(ConsolidationFunction), reader.ReadContentAsString(), true);
                            break;
                    }
                }

                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int dataFieldDepth = reader.Depth;
                    while (reader.Read() && reader.Depth > dataFieldDepth)
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        if (reader.LocalName == "extLst")
                        {
                            // Runs after the attributes, so a pivotShowAs value in the extension
                            // replaces the showDataAs attribute.
                            ReadDataFieldExtensions(reader, pdf);
                        }

                        if (reader.Depth <= dataFieldDepth)
                        {
                            break;
                        }
                    }

                    reader.MoveToElement();
                }

                pdf.lxu = false;
                pt.dataFields.Add(pdf);
            }
        }

        /// <summary>
        /// Reads a data field's extensions: pivotShowAs on a nested dataField element, and version
        /// and sourceField on dataFieldFutureData.
        /// </summary>
        private static void ReadDataFieldExtensions(XmlReader reader, CellKey dataField)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                string name = reader.LocalName;
                switch (name)
                {
                    case "dataField":
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.LocalName == "pivotShowAs")
                            {
                                dataField.o = CellKey.ParseShowDataAs(reader.ReadContentAsString());
                            }
                        }

                        reader.MoveToElement();
                        break;
                    case "dataFieldFutureData":
                        while (reader.MoveToNextAttribute())
                        {
                            switch (reader.LocalName)
                            {
                                case "version":
                                    dataField.j = reader.ReadContentAsInt();
                                    break;
                                case "sourceField":
                                    dataField.k = reader.ReadContentAsInt();
                                    break;
                            }
                        }

                        reader.MoveToElement();
                        break;
                }
            }
        }

        /// <summary>
        /// Reads pivotTableStyleInfo attributes. When the import options exclude styles, a named
        /// style is replaced by "PivotStyleLight16", while a missing name stays null.
        /// </summary>
        private static void ReadStyleInfo(XmlReader reader, PivotTableModel pivotTable, ImportOptions wbFmt)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "name":
                        pivotTable.sourceRef = reader.ReadContentAsString();
                        break;
                    case "showColHeaders":
                        pivotTable.showNumbers = reader.ReadContentAsBoolean();
                        break;
                    case "showColStripes":
                        pivotTable.showDates = reader.ReadContentAsBoolean();
                        break;
                    case "showLastColumn":
                        pivotTable.showNulls = reader.ReadContentAsBoolean();
                        break;
                    case "showRowHeaders":
                        pivotTable.showMixed = reader.ReadContentAsBoolean();
                        break;
                    case "showRowStripes":
                        pivotTable.showBlanks = reader.ReadContentAsBoolean();
                        break;
                }
            }

            // The replacement happens after all attributes are read, so it overrides the name
            // whatever attribute order the element uses.
            if (!wbFmt.IncludesStyle && pivotTable.sourceRef != null)
            {
                pivotTable.sourceRef = "PivotStyleLight16";
            }

            reader.MoveToElement();
        }

        /// <summary>
        /// Adds one PivotHierarchy per child element to sortKeys. Attributes become flags and a
        /// caption. Children add member properties from mp, member lists from members, and raw
        /// extLst markup.
        /// </summary>
        private static void ReadPivotHierarchies(XmlReader reader, PivotTableModel pivotTable)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                PivotHierarchy h = new PivotHierarchy();
                while (reader.MoveToNextAttribute())
                {
                    string attributename = reader.LocalName;
                    switch (attributename)
                    {
                        case "caption":
                            h.lxv = reader.ReadContentAsString();
                            break;
                        case "dragOff":
                            h.b = reader.ReadContentAsBoolean();
                            break;
                        case "dragToCol":
                            h.c = reader.ReadContentAsBoolean();
                            break;
                        case "dragToData":
                            h.d = reader.ReadContentAsBoolean();
                            break;
                        case "dragToPage":
                            h.e = reader.ReadContentAsBoolean();
                            break;
                        case "dragToRow":
                            h.f = reader.ReadContentAsBoolean();
                            break;
                        case "includeNewItemsInFilter":
                            h.g = reader.ReadContentAsBoolean();
                            break;
                        case "multipleItemSelectionAllowed":
                            h.h = reader.ReadContentAsBoolean();
                            break;
                        case "outline":
                            h.i = reader.ReadContentAsBoolean();
                            break;
                        case "showInFieldList":
                            h.j = reader.ReadContentAsBoolean();
                            break;
                        case "subtotalTop":
                            h.k = reader.ReadContentAsBoolean();
                            break;
                    }
                }

                reader.MoveToElement();
                if (!reader.IsEmptyElement)
                {
                    int depth2 = reader.Depth;
                    while (reader.Read() && reader.Depth > depth2)
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }

                        string attributename = reader.LocalName;
                        switch (attributename)
                        {
                            case "mp":
                                PivotMemberProperty mp = new PivotMemberProperty();
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "name":
                                            mp.a = reader.ReadContentAsString();
                                            break;
                                        case "showCell":
                                            mp.b = reader.ReadContentAsBoolean();
                                            break;
                                        case "showTip":
                                            mp.c = reader.ReadContentAsBoolean();
                                            break;
                                        case "showAsCaption":
                                            mp.d = reader.ReadContentAsBoolean();
                                            break;
                                        case "nameLen":
                                            mp.e = reader.ReadContentAsInt();
                                            break;
                                        case "pPos":
                                            mp.f = reader.ReadContentAsInt();
                                            break;
                                        case "pLen":
                                            mp.g = reader.ReadContentAsInt();
                                            break;
                                        case "level":
                                            mp.h = reader.ReadContentAsInt();
                                            break;
                                        case "field":
                                            mp.i = reader.ReadContentAsInt();
                                            break;
                                    }
                                }

                                h.l.Add(mp);
                                break;
                            case "members":
                                PivotMemberSet cmbrs = new PivotMemberSet();
                                // level is optional; without it the set keeps its default level.
                                if (reader.MoveToAttribute("level"))
                                {
                                    cmbrs.a = reader.ReadContentAsInt();
                                    reader.MoveToElement();
                                }

                                if (!reader.IsEmptyElement)
                                {
                                    int membersDepth = reader.Depth;
                                    while (reader.Read() && reader.Depth > membersDepth)
                                    {
                                        if (reader.NodeType != XmlNodeType.Element || reader.LocalName != "member")
                                        {
                                            continue;
                                        }

                                        // member elements without a name attribute are skipped.
                                        if (!reader.MoveToAttribute("name"))
                                        {
                                            continue;
                                        }

                                        cmbrs.b.Add(reader.ReadContentAsString());
                                    }
                                }

                                h.m.Add(cmbrs);
                                break;
                            case "extLst":
                                h.n = reader.ReadOuterXml();
                                break;
                        }

                        if (reader.Depth <= depth2)
                        {
                            break;
                        }
                    }

                    reader.MoveToElement();
                }

                pivotTable.sortKeys.Add(h);
            }
        }

        /// <summary>
        /// Reads hierarchyUsage from each child and appends it to hiddenRows when isrow is true,
        /// otherwise to hiddenCols, in document order.
        /// </summary>
        private static void ReadHierarchiesUsage(XmlReader reader, PivotTableModel pivotTable, bool isrow)
        {
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                // Each child is expected to carry hierarchyUsage, and its value is read as an
                // integer.
                reader.MoveToAttribute("hierarchyUsage");
                int hu = reader.ReadContentAsInt();
                if (isrow)
                {
                    pivotTable.hiddenRows.Add(hu);
                }
                else
                {
                    pivotTable.hiddenCols.Add(hu);
                }

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads one format entry: action is parsed case-insensitively and dxfId is kept only when
        /// styles are imported, followed by a pivotArea and raw extension markup. The entry is
        /// added to cellFormats even without a style index.
        /// </summary>
        private static void ReadFormat(XmlReader reader, PivotTableModel pivotTable, ImportOptions wbFmt)
        {
            CellFormat3 fm = new CellFormat3();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "action":
                        fm.b = (PivotChangeKind)Enum.Parse(typeof(PivotChangeKind), reader.ReadContentAsString(), true);
                        break;
                    case "dxfId":
                        // When styles are excluded, the attribute value is not read and c keeps
                        // its default.
                        if (wbFmt.IncludesStyle)
                        {
                            fm.c = reader.ReadContentAsInt();
                        }

                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "pivotArea":
                            fm.lxw = ReadPivotArea(reader);
                            break;
                        case "extLst":
                            fm.d = reader.ReadOuterXml();
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            pivotTable.cellFormats.Add(fm);
        }

        /// <summary>
        /// Reads conditionalFormat: scope and type are parsed case-insensitively, priority is
        /// matched against the supplied formats, and every pivotArea child is appended to e. The
        /// result goes into subtotalBlocks.
        /// </summary>
        private static void ReadConditionalFormat(XmlReader reader, PivotTableModel pivotTable, IEnumerable<ConditionalFormat2> dxfs)
        {
            PivotConditionalFormat cf = new PivotConditionalFormat();
            while (reader.MoveToNextAttribute())
            {
                string attributename = reader.LocalName;
                switch (attributename)
                {
                    case "scope":
                        cf.a = (PivotSelectionScope)Enum.Parse(typeof(PivotSelectionScope), reader.ReadContentAsString(), true);
                        break;
                    case "type":
                        cf.b = (PivotSubtotalScope)Enum.Parse(typeof(PivotSubtotalScope), reader.ReadContentAsString(), true);
                        break;
                    case "priority":
                        // The first format in dxfs whose a equals priority is linked; with
                        // priority 3, the first one with a == 3 wins. No match leaves d unset.
                        int id = reader.ReadContentAsInt();
                        foreach (ConditionalFormat2 dxf in dxfs)
                        {
                            if (dxf.a == id)
                            {
                                cf.d = dxf;
                                break;
                            }
                        }

                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    string attributename = reader.LocalName;
                    switch (attributename)
                    {
                        case "pivotArea":
                            cf.e.Add(ReadPivotArea(reader));
                            break;
                        case "extLst":
                            cf.c = reader.ReadOuterXml();
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            pivotTable.subtotalBlocks.Add(cf);
        }

        /// <summary>
        /// Reads chartFormat: the chart and format indexes, the series flag, then the last
        /// pivotArea child. The result is appended to filters.
        /// </summary>
        private static void ReadChartFormat(XmlReader reader, PivotTableModel pivotTable)
        {
            PivotChartFormat cfmt = new PivotChartFormat();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "chart":
                        cfmt.a = reader.ReadContentAsInt();
                        break;
                    case "format":
                        cfmt.b = reader.ReadContentAsInt();
                        break;
                    case "series":
                        cfmt.c = reader.ReadContentAsBoolean();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "pivotArea")
                    {
                        cfmt.d = ReadPivotArea(reader);
                    }
                }

                reader.MoveToElement();
            }

            pivotTable.filters.Add(cfmt);
        }

        /// <summary>
        /// Reads one filter: its attributes, an autoFilter read by AutoFilterReader.ReadXml, and
        /// its extensions. A filter whose Kind is PivotFilterKind.Unknown after reading is
        /// discarded rather than added.
        /// </summary>
        private static void ReadFilter(XmlReader reader, PivotTableModel pivotTable)
        {
            PivotFieldInfo pf = new PivotFieldInfo();
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "fld":
                        pf.Field = reader.ReadContentAsInt();
                        break;
                    case "mpFld":
                        pf.MemberPropertyField = reader.ReadContentAsInt();
                        break;
                    case "type":
                        pf.Kind = (PivotFilterKind)Enum.Parse(typeof(PivotFilterKind), reader.ReadContentAsString(), true);
                        break;
                    case "evalOrder":
                        pf.EvalOrder = reader.ReadContentAsInt();
                        break;
                    case "id":
                        pf.Id = reader.ReadContentAsInt();
                        break;
                    case "iMeasureHier":
                        pf.MeasureHierarchy = reader.ReadContentAsInt();
                        break;
                    case "iMeasureFld":
                        pf.MeasureField = reader.ReadContentAsInt();
                        break;
                    case "name":
                        pf.Name = reader.ReadContentAsString();
                        break;
                    case "description":
                        pf.Description = reader.ReadContentAsString();
                        break;
                    case "stringValue1":
                        pf.StringValue1 = reader.ReadContentAsString();
                        break;
                    case "stringValue2":
                        pf.StringValue2 = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }

                    switch (reader.LocalName)
                    {
                        case "autoFilter":
                            pf.AutoFilter = new AutoFilterColumn();
                            AutoFilterReader.ReadXml(reader, pf.AutoFilter);
                            break;
                        case "extLst":
                            ReadFilterExtensions(reader, pf);
                            break;
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }

            // Kind keeps its constructed value when type is absent, so whether such a filter is
            // kept depends on that initial value.
            if (pf.Kind == PivotFilterKind.Unknown)
            {
                return;
            }

            pivotTable.Renderer.Add(pf, false);
        }

        /// <summary>
        /// Walks an extLst and hands each ext child to ReadFilterExtension.
        /// </summary>
        private static void ReadFilterExtensions(XmlReader reader, PivotFieldInfo pf)
        {
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "ext")
                    {
                        ReadFilterExtension(reader, pf);
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Walks one ext element and hands each pivotFilter child to ReadPivotFilterExtension.
        /// </summary>
        private static void ReadFilterExtension(XmlReader reader, PivotFieldInfo pf)
        {
            reader.MoveToElement();
            if (!reader.IsEmptyElement)
            {
                int depth = reader.Depth;
                while (reader.Read() && reader.Depth > depth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "pivotFilter")
                    {
                        ReadPivotFilterExtension(reader, pf);
                    }

                    if (reader.Depth <= depth)
                    {
                        break;
                    }
                }

                reader.MoveToElement();
            }
        }

        /// <summary>
        /// Reads useWholeDay from a pivotFilter extension into WholeDays; other attributes are
        /// ignored.
        /// </summary>
        private static void ReadPivotFilterExtension(XmlReader reader, PivotFieldInfo pf)
        {
            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "useWholeDay")
                {
                    pf.WholeDays = reader.ReadContentAsBoolean();
                }
            }

            reader.MoveToElement();
        }
    }
}
