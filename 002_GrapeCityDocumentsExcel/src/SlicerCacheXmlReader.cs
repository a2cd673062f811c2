/*
 * Reads slicer cache definitions into the workbook. Read walks the attributes of the element the
 * reader stands on and treats each attribute whose local name is id as a relationship id. It
 * resolves that id to a package entry and parses the entry with ReadDefinition. ReadDefinition
 * streams every element of the part and fills one SlicerCache3 according to each element's local
 * name. ReadTabular, ReadInt, ReadBool and ReadEnum turn attribute text into typed values and use
 * fallbacks when an attribute is missing or cannot be parsed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// The reader of a workbook's slicer caches (the workbook part's x14:slicerCache r:id, each a
    /// slicerCacheDefinition part), the inverse of SlicerCachePart: name and source name, the
    /// pivot tables it serves (tabId, name), its tabular data (pivotCacheId, sortOrder,
    /// customListSort, showMissing, crossFilter and the items: x, s, nd), a table's slicer cache
    /// (x15:tableSlicerCache: tableId, column, sortOrder, crossFilter) and whether items without
    /// data are hidden (x15:slicerCacheHideItemsWithNoData). Each cache read joins the workbook's
    /// slicer caches; the name of the last one read is returned (empty when none was read).
    /// </summary>
    internal static class SlicerCacheXmlReader
    {
        public static string Read(IPackage package, XmlReader reader, Dictionary<string, string> relationships, SpreadsheetDocument book)
        {
            string name = string.Empty;
            // Only the local name is compared, so a prefixed r:id matches as well as a plain id.
            // An id that is not in relationships, or that points at no entry, is skipped without
            // an error.
            while (reader.MoveToNextAttribute())
            {
                if (reader.LocalName != "id")
                {
                    continue;
                }
                string target;
                if (!relationships.TryGetValue(reader.Value, out target))
                {
                    continue;
                }
                // A target that starts with a slash is taken from the package root; any other
                // target is relative to xl/. For example, "/xl/slicerCaches/slicerCache1.xml" and
                // "slicerCaches/slicerCache1.xml" both become "xl/slicerCaches/slicerCache1.xml".
                IPackageEntry entry = package.GetEntry(target.StartsWith("/", StringComparison.Ordinal) ? target.Substring(1) : "xl/" + target);
                if (entry == null)
                {
                    continue;
                }
                // Each part gets its own reader, which is disposed once ReadDefinition has read
                // the part to its end.
                using (XmlReader part = XmlReader.Create(entry.Open()))
                {
                    SlicerCache3 cache = ReadDefinition(part, book);
                    // The name is overwritten on every cache, so with two ids the second cache's
                    // name is returned.
                    name = cache.Name;
                    book.Charts.pv.Add(cache);
                }
            }
            // This moves the reader back from the last attribute to its element, so the caller can
            // go on reading from the element.
            reader.MoveToElement();
            return name;
        }

        private static SlicerCache3 ReadDefinition(XmlReader reader, SpreadsheetDocument book)
        {
            SlicerCache3 cache = new SlicerCache3(book);
            // Every element of the part is seen at any depth, and no subtree is skipped. As a
            // result, an element such as pivotTable or i counts wherever it is nested.
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }
                switch (reader.LocalName)
                {
                    case "slicerCacheDefinition":
                        cache.Name = reader.GetAttribute("name");
                        cache.SourceName = reader.GetAttribute("sourceName");
                        break;
                    case "pivotTable":
                        // The list is created on the first pivotTable, so Sources stays null for a
                        // cache that serves no pivot table.
                        if (cache.Sources == null)
                        {
                            cache.Sources = new List<SlicerCacheSource>();
                        }
                        cache.Sources.Add(new SlicerCacheSource
                        {
                            SheetId = ReadInt(reader, "tabId", -1),
                            TableName = reader.GetAttribute("name"),
                        });
                        break;
                    case "tabular":
                        // A second tabular element would replace SortState, together with the
                        // items that were already collected under it.
                        cache.SortState = ReadTabular(reader);
                        break;
                    case "i":
                        // An i element is kept only after a tabular element has been read; one
                        // that comes earlier is dropped.
                        if (cache.SortState != null)
                        {
                            cache.SortState.SortItems.Add(new SlicerSortItem
                            {
                                ItemIndex = ReadInt(reader, "x", -1),
                                Descending = ReadBool(reader, "s", false),
                                IsHidden = ReadBool(reader, "nd", false),
                            });
                        }
                        break;
                    case "tableSlicerCache":
                        // Missing attributes give -1 for the table and column, Ascending for the
                        // sort order and showItemsWithDataAtTop for the cross filter.
                        cache.Filter = new SlicerCacheFilter
                        {
                            TableIndex = ReadInt(reader, "tableId", -1),
                            ColumnId = ReadInt(reader, "column", -1),
                            SortOrder = ReadEnum(reader, "sortOrder", SlicerSortOrder.Ascending),
                            FilterName = reader.GetAttribute("crossFilter") ?? "showItemsWithDataAtTop",
                        };
                        break;
                    case "slicerCacheHideItemsWithNoData":
                        // The element's presence alone sets the flag; its attributes are not read.
                        cache.IsFiltered = true;
                        break;
                }
            }
            return cache;
        }

        /// <summary>
        /// Only the tabular element's own attributes are read here; its i children reach SortItems
        /// later, through the "i" case of ReadDefinition.
        /// </summary>
        private static SlicerSortState ReadTabular(XmlReader reader)
        {
            return new SlicerSortState
            {
                SourceColumnIndex = ReadInt(reader, "pivotCacheId", 0),
                Order = ReadEnum(reader, "sortOrder", SlicerSortOrder.Ascending),
                ShowAllItems = ReadBool(reader, "customListSort", true),
                ShowMissingItems = ReadBool(reader, "showMissing", true),
                SortKind = ReadEnum(reader, "crossFilter", SlicerSortOrderKind.ShowItemsWithDataAtTop),
            };
        }

        private static int ReadInt(XmlReader reader, string name, int fallback)
        {
            int value;
            string text = reader.GetAttribute(name);
            // The text is parsed with the invariant culture. For example, "12" gives 12, while
            // "1.5", "" and a missing attribute all give the fallback.
            return text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
        }

        private static bool ReadBool(XmlReader reader, string name, bool fallback)
        {
            string text = reader.GetAttribute(name);
            // "1" and "TRUE" give true, "0" and "no" give false, and only a missing attribute
            // gives the fallback.
            return text == null ? fallback : text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static T ReadEnum<T>(XmlReader reader, string name, T fallback) where T : struct
        {
            T value;
            string text = reader.GetAttribute(name);
            // The match ignores case, so "descending" matches Descending. Numeric text such as "7"
            // also parses, because Enum.TryParse accepts numbers.
            return text != null && Enum.TryParse(text, true, out value) ? value : fallback;
        }
    }
}
