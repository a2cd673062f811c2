/*
 * Reads timeline data from a spreadsheet package with forward-only XmlReader passes.
 * ReadPivotCacheName starts on an element whose "id" attribute is looked up in a relationship map.
 * It opens the matching "xl/" entry, parses the timeline cache into a SlicerCache4, registers it
 * on the document and returns its name. LoadTimelines opens a timeline part and adds one ShapeItem
 * per "timeline" element to the worksheet. The helpers read the current element's attributes;
 * where they also read its children, they stop at that element's end tag so the caller's loop
 * carries on after it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    internal class PivotTimelineXmlReader
    {
        /// <summary>
        /// Walks every attribute of the current element, and only an "id" whose value is a key in
        /// map leads to a cache being read. If the key is absent or the entry is missing,
        /// string.Empty is returned. If several attributes named "id" match, each cache is added
        /// and the name of the last one is returned.
        /// </summary>
        public static string ReadPivotCacheName(IPackage part, XmlReader reader, Dictionary<string, string> map, SpreadsheetDocument worksheet)
        {
            // Stays empty unless a cache entry is found and parsed, so callers get string.Empty
            // rather than null on every failure path.
            string deleteId = string.Empty;
            string relId = string.Empty;

            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName == "id")
                {
                    string resourceName = reader.ReadContentAsString();
                    if (map.TryGetValue(resourceName, out relId))
                    {
                        // The mapped target is treated as relative to the "xl/" folder. For
                        // example, a target "timelineCaches/timelineCache1.xml" opens
                        // "xl/timelineCaches/timelineCache1.xml".
                        string filename = "xl/" + relId;
                        var packagePart = part.GetEntry(filename);
                        if (packagePart != null)
                        {
                            using (var xmlReader = XmlReader.Create(packagePart.Open()))
                            {
                                SlicerCache4 slicerCache = ReadTimelineCache(xmlReader, worksheet);
                                deleteId = slicerCache.FieldName;
                                // The cache is appended to the document's collection before its
                                // name is returned, so it stays registered even if the caller
                                // ignores the result.
                                worksheet.Pictures.qe.Add(slicerCache);
                            }
                        }
                    }
                }
            }

            // Moves back from the last attribute to the element, so the caller's next Read
            // continues from this element.
            reader.MoveToElement();

            return deleteId;
        }

        /// <summary>
        /// Parses an entire cache part in one loop, dispatching on element names, and stops at the
        /// timelineCacheDefinition end tag or at end of stream.
        /// </summary>
        private static SlicerCache4 ReadTimelineCache(XmlReader reader, SpreadsheetDocument worksheet)
        {
            // Items starts as an empty list, so a part without pivotTables yields zero items
            // rather than null.
            SlicerCache4 slicerCache = new SlicerCache4(worksheet)
            {
                Items = new List<PivotFieldItem>()
            };

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string readerLocalName = reader.LocalName;
                    switch (readerLocalName)
                    {
                        // Root attributes go to FieldName (name), Caption (uid) and PivotFieldName
                        // (sourceName); any other attribute is passed over.
                        case "timelineCacheDefinition":
                            while (reader.MoveToNextAttribute())
                            {
                                switch (reader.LocalName)
                                {
                                    case "name":
                                        slicerCache.FieldName = reader.ReadContentAsString();
                                        break;
                                    case "uid":
                                        slicerCache.Caption = reader.ReadContentAsString();
                                        break;
                                    case "sourceName":
                                        slicerCache.PivotFieldName = reader.ReadContentAsString();
                                        break;
                                }
                            }
                            reader.MoveToElement();
                            break;
                        case "pivotTables":
                            // This inner loop consumes the nodes up to the pivotTables end tag.
                            // Each pivotTable element inside becomes one PivotFieldItem, in
                            // document order.
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "pivotTable")
                                {
                                    PivotFieldItem slicerCacheItem = new PivotFieldItem();
                                    while (reader.MoveToNextAttribute())
                                    {
                                        switch (reader.LocalName)
                                        {
                                            case "name":
                                                slicerCacheItem.ItemName = reader.ReadContentAsString();
                                                break;
                                            case "tabId":
                                                // ReadContentAsInt throws if tabId is not an
                                                // integer, which aborts reading the whole cache
                                                // part.
                                                slicerCacheItem.Index = reader.ReadContentAsInt();
                                                break;
                                        }
                                    }
                                    // An item is added even when it has neither name nor tabId,
                                    // leaving those properties at their defaults.
                                    slicerCache.Items.Add(slicerCacheItem);
                                }
                                else if (reader.NodeType == XmlNodeType.EndElement &&
                                         reader.LocalName == "pivotTables")
                                {
                                    break;
                                }
                            }
                            break;
                        case "state":
                            // ReadFilter consumes the state element, including its children when
                            // it is not self-closing.
                            slicerCache.Filter = ReadFilter(reader);
                            break;
                        case "timelinePivotFilter":
                            // The settings are bound to this cache through the owner argument
                            // passed to their constructor.
                            slicerCache.Settings = ReadDisplaySettings(reader, slicerCache);
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "timelineCacheDefinition")
                {
                    break;
                }
            }
            return slicerCache;
        }

        /// <summary>
        /// Builds a SlicerFilter from the attributes of a state element. Unless the element is
        /// self-closing, it then scans the children for selection and bounds ranges until the state
        /// end tag.
        /// </summary>
        private static SlicerFilter ReadFilter(XmlReader reader)
        {
            SlicerFilter state = new SlicerFilter();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "filterType":
                        PivotFilterType slicerCacheFilterType;
                        // The name is matched case-insensitively, and a value that matches no
                        // PivotFilterType member leaves FilterType null instead of throwing.
                        if (Enum.TryParse(reader.ReadContentAsString(), true, out slicerCacheFilterType))
                        {
                            state.FilterType = slicerCacheFilterType;
                        }
                        else
                        {
                            state.FilterType = null;
                        }
                        break;
                    case "minimalRefreshVersion":

                        // Integer attributes are stored under differently named properties:
                        // minimalRefreshVersion to TopCount, lastRefreshVersion to Rank and
                        // pivotCacheId to Limit. A non-integer value throws from ReadContentAsInt.
                        state.TopCount = reader.ReadContentAsInt();
                        break;
                    case "lastRefreshVersion":
                        state.Rank = reader.ReadContentAsInt();
                        break;
                    case "pivotCacheId":
                        state.Limit = reader.ReadContentAsInt();
                        break;
                    case "singleRangeFilterState":
                        state.IsActive = reader.ReadContentAsBoolean();
                        break;
                }
            }

            // The empty-element test must come after this move, because IsEmptyElement is false
            // while the reader is positioned on an attribute.
            reader.MoveToElement();
            if (reader.IsEmptyElement)
            {
                return state;
            }

            // This loop is not bounded by depth. An empty state element has no closing tag, so it
            // returns above before this loop.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "selection":
                            // ReadDateRange reads attributes only and never advances past the
                            // element, so continuing lets the next Read step onward.
                            state.ValueRange = ReadDateRange(reader);
                            continue;
                        case "bounds":
                            state.DynamicRange = ReadDateRange(reader);
                            continue;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == "state")
                {
                    break;
                }
            }

            return state;
        }

        /// <summary>
        /// Maps timelinePivotFilter attributes onto a SlicerDisplaySettings tied to owner, then
        /// consumes and discards all of the element's content. The reader ends on the element's end
        /// tag, which the caller's next Read steps past.
        /// </summary>
        private static SlicerDisplaySettings ReadDisplaySettings(XmlReader reader, SlicerCache4 owner)
        {
            var filter = new SlicerDisplaySettings(owner);

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "useWholeDay":
                        filter.ShowNoData = reader.ReadContentAsBoolean();
                        break;
                    case "fld":
                        filter.ItemIndex = reader.ReadContentAsInt();
                        break;
                    case "id":
                        filter.SortOrder = reader.ReadContentAsInt();
                        break;
                    case "name":
                        filter.Caption = reader.ReadContentAsString();
                        break;
                    case "description":
                        filter.Header = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();

            if (!reader.IsEmptyElement)
            {
                // The element's own depth bounds the scan: any node deeper than this is content,
                // and the first node at this depth is the end tag.
                int timelinePivotFilterDepth = reader.Depth;
                while (reader.Read() && reader.Depth > timelinePivotFilterDepth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "autoFilter")
                    {
                        // Skip jumps past the autoFilter subtree and can land directly on the
                        // closing tag. The depth check below then stops there instead of letting
                        // Read step over it.
                        reader.Skip();
                    }
                    if (reader.Depth <= timelinePivotFilterDepth)
                        break;
                }
                reader.MoveToElement();
            }

            return filter;
        }

        /// <summary>
        /// Parses startDate and endDate with the invariant culture, so the result does not depend
        /// on the machine's locale. A missing attribute leaves that end at the DateRange default,
        /// and an unparseable value throws FormatException from DateTime.Parse.
        /// </summary>
        private static DateRange ReadDateRange(XmlReader reader)
        {
            DateRange bounds = new DateRange();

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "startDate":
                        // Each value is parsed by itself, and nothing checks that Start comes
                        // before End.
                        bounds.Start = DateTime.Parse(reader.ReadContentAsString(), CultureInfo.InvariantCulture);
                        break;
                    case "endDate":
                        bounds.End = DateTime.Parse(reader.ReadContentAsString(), CultureInfo.InvariantCulture);
                        break;
                }
            }

            return bounds;
        }

        /// <summary>
        /// Turns a relationship path into a package entry name and reads every "timeline" element
        /// in that entry. If the entry does not exist, nothing is loaded.
        /// </summary>
        public static void LoadTimelines(IPackage part, Worksheet2 worksheet, string relId, Dictionary<string, int> tableMap)
        {
            // Drops the first two characters and prefixes "xl". For example,
            // "../timelines/timeline1.xml" becomes "xl/timelines/timeline1.xml". A relId shorter
            // than two characters throws from Substring.
            string filename = "xl" + relId.Substring(2);
            var packagePart = part.GetEntry(filename);
            if (packagePart != null)
            {
                using (var reader = XmlReader.Create(packagePart.Open()))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "timeline")
                        {
                            var slicerData = ReadTimeline(reader, worksheet);
                            // Each timeline becomes a ShapeItem in the worksheet's Merges.Items
                            // collection, in document order.
                            worksheet.Merges.Items.Add(slicerData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps timeline attributes onto ShapeItem properties; unknown attributes are ignored.
        /// Booleans and integers throw when malformed. An extLst child is kept verbatim as raw XML
        /// in Formula; all other children are skipped.
        /// </summary>
        private static ShapeItem ReadTimeline(XmlReader reader, Worksheet2 worksheet)
        {
            var timelineData = new ShapeItem(worksheet);

            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "name":
                        timelineData.Name = reader.ReadContentAsString();
                        break;
                    case "uid":
                        timelineData.AlternativeText = reader.ReadContentAsString();
                        break;
                    case "cache":
                        timelineData.Tag = reader.ReadContentAsString();
                        break;
                    case "caption":
                        timelineData.Label = reader.ReadContentAsString();
                        break;
                    case "showHeader":
                        timelineData.Visible = reader.ReadContentAsBoolean();
                        break;
                    case "showSelectionLabel":
                        timelineData.Locked = reader.ReadContentAsBoolean();
                        break;
                    case "showTimeLevel":
                        timelineData.Printable = reader.ReadContentAsBoolean();
                        break;
                    case "showHorizontalScrollbar":
                        timelineData.Selectable = reader.ReadContentAsBoolean();
                        break;
                    case "level":
                        timelineData.Id = reader.ReadContentAsInt();
                        break;
                    case "selectionLevel":
                        timelineData.ZIndex = reader.ReadContentAsInt();
                        break;
                    case "scrollPosition":
                        // The scrollPosition value is parsed as a date with the invariant culture,
                        // and a value that is not a date throws.
                        timelineData.LastModified = DateTime.Parse(reader.ReadContentAsString(), CultureInfo.InvariantCulture);
                        break;
                    case "style":
                        timelineData.Comment = reader.ReadContentAsString();
                        break;
                }
            }

            reader.MoveToElement();

            if (!reader.IsEmptyElement)
            {
                int timelineDepth = reader.Depth;
                while (reader.Read() && reader.Depth > timelineDepth)
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.LocalName == "extLst")
                    {
                        // ReadOuterXml leaves the reader on the node after extLst, which may
                        // already be the timeline end tag. The depth check below catches that
                        // case.
                        timelineData.Formula = reader.ReadOuterXml();
                    }
                    // Stopping at the timeline's own depth leaves the reader at its end, so the
                    // loop in LoadTimelines resumes with the next sibling.
                    if (reader.Depth <= timelineDepth)
                        break;
                }
            }

            return timelineData;
        }
    }
}
