/*
 * Builds a SpreadsheetDocument from an OOXML package in two passes. LoadWorkbook first streams
 * xl/workbook.xml once, writing workbook settings onto the book and collecting sheet entries,
 * defined names, external link targets and the positions of pivot, slicer and timeline caches.
 * Only after that does it load each worksheet part. The cache position maps reach every worksheet
 * read through one shared dictionary, so they are complete before any sheet is parsed. Once the
 * sheets exist, the active sheet is chosen, defined names are attached by scope, table ranges are
 * refreshed, slicer caches are wired to tables or pivot tables, and form controls are bound.
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal static class WorkbookLoader
    {
        /// <summary>
        /// Fills book from package. externalLinks receives the resolved target of every
        /// externalReference in document order. options and saveRelCache are passed on to each
        /// worksheet read.
        /// </summary>
        internal static void LoadWorkbook(IPackage package, SpreadsheetDocument book, ImportOptions options, List<string> externalLinks, Dictionary<object, string> saveRelCache)
        {
            // Maps each relationship id of the workbook part to its target. Sheet, external
            // reference and cache lookups all resolve through this map, and an id it lacks makes
            // the indexer throw KeyNotFoundException.
            Dictionary<string, string> relationships = RelationshipReader.ReadTargetMap(package.GetEntry("xl/_rels/workbook.xml.rels"));
            var sheets = new List<SheetInfo>();
            // Defined names are grouped by localSheetId, with -1 for names that carry none. The
            // map is filled while reading and applied only after the sheets are created, because
            // sheet-scoped names are placed by indexing Worksheets2.
            var definedNames = new Dictionary<int, List<CellFormat5>>();
            var pivotCaches = new Dictionary<int, int>();
            Dictionary<string, int> slicerCaches = new Dictionary<string, int>();
            Dictionary<string, int> timelineCaches = new Dictionary<string, int>();
            // The three maps are shared by reference under fixed string keys and passed as
            // extraData to LoadSheets. Worksheet parts read later therefore see every entry added
            // during this parse.
            Dictionary<string, object> cacheMaps = new Dictionary<string, object>
            {
                { "pivotCaches", pivotCaches },
                { "slicerCaches", slicerCaches },
                { "timelineCaches", timelineCaches }
            };
            // Each counter is the zero-based position given to the next cache of its kind. It
            // advances only when that kind is actually loaded, so caches skipped by the import
            // options leave no gaps in the numbering.
            int pivotCacheIndex = 0;
            int slicerCacheIndex = 0;
            int timelineCacheIndex = 0;
            book.Hyperlinks.Index = 0; // may be changed when loading "workbookPr"
            IPackageEntry workbookPart = package.GetEntry("xl/workbook.xml");
            // With no workbook.xml the sheet list stays empty. LoadSheets then only clears the
            // existing sheets, and no active sheet is chosen.
            if (workbookPart != null)
            {
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(workbookPart.Open()))
                {
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            string localName = xmlReader.LocalName;
                            if (localName == "absPath")
                            {
                                while (xmlReader.MoveToNextAttribute())
                                {
                                    if (xmlReader.LocalName == "url")
                                    {
                                        // The url value passes through ExternalLinkHelper.Unescape
                                        // and then HttpUtility.UrlDecode, so percent-encoded
                                        // characters are decoded before the text is stored as the
                                        // caption.
                                        book.Caption = System.Web.HttpUtility.UrlDecode(ExternalLinkHelper.Unescape(xmlReader.ReadContentAsString()));
                                    }
                                }
                                // Returns the reader from the last attribute to the element node,
                                // so the enclosing Read loop resumes from the element and not from
                                // an attribute. Each attribute loop in this method ends the same
                                // way.
                                xmlReader.MoveToElement();
                            }
                            else if (localName == "sheet")
                            {
                                // Sheet entries are collected in document order. That order later
                                // becomes the Worksheets2 order, which is also the index space
                                // used by localSheetId and by the active tab.
                                SheetInfo sheetInfo = WorkbookLoader.ReadSheetInfo(xmlReader, relationships);
                                sheets.Add(sheetInfo);
                            }
                            else if (localName == "externalReference")
                            {
                                string relationshipId = xmlReader.GetAttribute("r:id");
                                // GetAttribute matches the qualified name r:id, so the id is found
                                // only under that prefix. Only the target path is kept, and an id
                                // absent from the workbook relationships throws.
                                externalLinks.Add(relationships[relationshipId]);
                            }
                            else if (localName == "workbookProtection")
                            {
                                WorkbookLoader.ReadWorkbookProtection(xmlReader, book);
                            }
                            else if (localName == "bookViews")
                            {
                                book.Views3 = WorkbookViewsReader.ReadBookViews(xmlReader);
                            }
                            else if (localName == "fileVersion")
                            {
                                while (xmlReader.MoveToNextAttribute())
                                {
                                    string attributeName = xmlReader.LocalName;
                                    // lastEdited and lowestEdited are read as integers, so
                                    // non-numeric text throws. appName and any other attribute are
                                    // skipped without being read.
                                    switch (attributeName)
                                    {
                                        case "lastEdited":
                                            book.Charts2.Value1 = xmlReader.ReadContentAsInt();
                                            continue;
                                        case "lowestEdited":
                                            book.Charts2.Value2 = xmlReader.ReadContentAsInt();
                                            continue;
                                        case "rupBuild":
                                            book.Charts2.Title = xmlReader.ReadContentAsString();
                                            continue;
                                        case "codeName":
                                            book.Charts2.Subject = xmlReader.ReadContentAsString();
                                            continue;
                                        case "appName":
                                            continue;
                                        default:
                                            continue;
                                    }
                                }
                                xmlReader.MoveToElement();
                            }
                            else if (localName == "fileSharing")
                            {
                                WorkbookLoader.ReadFileSharing(xmlReader, book);
                            }
                            else if (xmlReader.LocalName == "workbookPr")
                            {
                                WorkbookLoader.ReadWorkbookProperties(xmlReader, book);
                            }
                            else if (localName == "calcPr")
                            {
                                while (xmlReader.MoveToNextAttribute())
                                {
                                    string attributeName = xmlReader.LocalName;
                                    switch (attributeName)
                                    {
                                        case "refMode":
                                            {
                                                // Only the value R1C1 changes the book. Any other
                                                // refMode, or no refMode at all, leaves
                                                // IsCalculating as it was.
                                                if ("R1C1".Equals(xmlReader.ReadContentAsString()))
                                                {
                                                    book.IsCalculating = true;
                                                }
                                                break;
                                            }

                                        case "iterate":
                                            {
                                                book.CellMap.ee = xmlReader.ReadContentAsBoolean();
                                                break;
                                            }

                                        case "iterateCount":
                                            {
                                                book.CellMap.eg = xmlReader.ReadContentAsInt();
                                                break;
                                            }

                                        case "iterateDelta":
                                            {
                                                // A value that fails to parse as a double is ignored
                                                // and leaves book.CellMap.eh unchanged. Bad iterate
                                                // or iterateCount text, by contrast, still throws.
                                                try
                                                {
                                                    book.CellMap.eh = xmlReader.ReadContentAsDouble();
                                                }
                                                catch (System.Exception)
                                                {
                                                }
                                                break;
                                            }

                                        case "calcMode":
                                            {
                                                // The value manual maps to Manual and autoNoTable
                                                // maps to Semiautomatic. auto, or any unrecognised
                                                // value, becomes Automatic. Without the attribute
                                                // Tables.Mode is not touched.
                                                CalculationMode mode;
                                                string calcMode = xmlReader.ReadContentAsString();
                                                if (calcMode == "manual")
                                                {
                                                    mode = CalculationMode.Manual;
                                                }
                                                else if (calcMode == "autoNoTable")
                                                {
                                                    mode = CalculationMode.Semiautomatic;
                                                }
                                                else
                                                {
                                                    mode = CalculationMode.Automatic;
                                                }
                                                book.Tables.Mode = mode;
                                                break;
                                            }
                                    }
                                }
                                xmlReader.MoveToElement();
                            }
                            else if (localName == "definedNames")
                            {
                                // Consumes the whole definedNames element and leaves the reader on
                                // its end element, so this loop continues with the next sibling.
                                WorkbookLoader.ReadDefinedNames(xmlReader, definedNames);
                            }
                            else if (localName == "pivotCache")
                            {
                                if (options.IncludesPivotTable)
                                {
                                    // Pivot caches are read only when IncludesPivotTable is set.
                                    // The returned id becomes a key mapped to the cache's
                                    // position; for example, the third loaded cache gets 2. A
                                    // repeated id makes Dictionary.Add throw ArgumentException.
                                    pivotCaches.Add(PivotCacheReader.ReadWorkbookPivotCacheId(package, xmlReader, relationships, book), pivotCacheIndex);
                                    pivotCacheIndex++;
                                }
                            }
                            else if (localName == "slicerCache")
                            {
                                if (options.IncludesShapes)
                                {
                                    // Same scheme as pivot caches: the name returned by SlicerCacheXmlReader.Read maps
                                    // to its position among the loaded slicer caches, and a
                                    // repeated name throws.
                                    slicerCaches.Add(SlicerCacheXmlReader.Read(package, xmlReader, relationships, book), slicerCacheIndex);
                                    slicerCacheIndex++;
                                }
                            }
                            else if (localName == "timelineCacheRef")
                            {
                                if (options.IncludesShapes)
                                {
                                    // Timeline cache references use the same name-to-position
                                    // scheme and are also gated on IncludesShapes. They are keyed
                                    // by the pivot cache name read for the reference.
                                    timelineCaches.Add(PivotTimelineXmlReader.ReadPivotCacheName(package, xmlReader, relationships, book), timelineCacheIndex);
                                    timelineCacheIndex++;
                                }
                            }
                            else if (localName == "customWorkbookViews")
                            {
                                // Custom workbook views are read into book.PropertyLinks only when
                                // options.IsNoFlag is set.
                                if (options.IsNoFlag)
                                {
                                    WorkbookLoader.ReadCustomWorkbookViews(xmlReader, book.PropertyLinks);
                                }
                            }
                            else if (localName == "ext" && xmlReader.GetAttribute("uri") == "{FCE2AD5D-F65C-4FA6-A056-5C36A1767C68}")
                            {
                                // Only an ext element carrying exactly this uri is read as model
                                // tables. Other ext elements are not matched here, and their
                                // children continue through this loop.
                                WorkbookLoader.ReadModelTables(xmlReader, book);
                            }
                        }
                    }
                }
            }
            // Sheets are loaded only after workbook.xml is fully read, so the cache maps and
            // relationship targets are complete when worksheet parts refer to them.
            WorkbookLoader.LoadSheets(package, book, sheets, cacheMaps, options, saveRelCache);
            // Must run after LoadSheets, which resets ActiveWorksheet2 to null, and before
            // SaveSheetSelection.
            WorkbookLoader.SelectActiveSheet(book);
            book.SaveSheetSelection();
            
            if (definedNames != null && definedNames.Count > 0)
            {
                // Defined names go in only after the sheets exist, because sheet-scoped names are
                // placed by indexing Worksheets2 with their localSheetId.
                WorkbookLoader.AssignDefinedNames(book, definedNames);
            }
            // Each table's range route is refreshed once all sheets and defined names have been
            // loaded.
            foreach (Worksheet2 sheet in book.Worksheets2)
            {
                foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in sheet.Tables.Tables)
                {
                    table.UpdateRangeRoute();
                }
            }

            // Slicer links are applied after every sheet is loaded, since the tables and pivot
            // tables they attach to come from the worksheet parts. Form control binding comes
            // last.
            WorkbookLoader.ApplyDeferredDrawings(book);
            WorkbookLoader.FinalizeSheets(book);
        }

        /// <summary>
        /// Deserialization of 'workbookModel'
        /// </summary>
        private static void ReadModelTables(System.Xml.XmlReader reader, SpreadsheetDocument book)
        {
            var modelTables = new System.Collections.Generic.List<StringTriple>();
            string localName = reader.LocalName;
            // The loop ends once an end element with the starting element's local name has been
            // seen. Each modelTable element met before that point adds one entry.
            int depth = 1;
            while (reader.Read())
            {
                if (depth <= 0)
                {
                    break;
                }
                if (reader.NodeType == System.Xml.XmlNodeType.EndElement)
                {
                    if (reader.LocalName == localName)
                    {
                        depth--;
                    }
                }
                else if (reader.NodeType == System.Xml.XmlNodeType.Element &&
                    reader.LocalName == "modelTable")
                {
                    StringTriple result = new StringTriple();
                    // id, name and connection are copied as attribute strings. A missing attribute
                    // leaves null in that slot.
                    result.First = reader.GetAttribute("id");
                    result.Second = reader.GetAttribute("name");
                    result.Third = reader.GetAttribute("connection");
                    modelTables.Add(result);
                }
            }
            
            // The list replaces book.y even when no modelTable was found, in which case the list
            // is empty.
            book.y = modelTables;
        }
        /// <summary>
        /// Groups the entries of book.Styles.ox whose bb string is non-null by that string. Then,
        /// for every table on every sheet whose Name equals a key (ordinal, case-sensitive), it
        /// assigns the table to lol on each cache in that group. Several caches can share one
        /// table. Entries whose bb matches no table keep their existing lol.
        /// </summary>
        public static void LinkTableCaches(SpreadsheetDocument book)
        {
            var cachesByTable = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<PivotCache2>>();
            for (int i = 0; i < book.Styles.ox.Count; i++)
            {
                PivotCache2 cache = book.Styles.ox[i];
                if (cache.bb != null)
                {
                    System.Collections.Generic.List<PivotCache2> list = null;
                    if (!cachesByTable.TryGetValue(cache.bb, out list))
                    {
                        list = new System.Collections.Generic.List<PivotCache2>();
                        cachesByTable.Add(cache.bb, list);
                    }
                    list.Add(cache);
                }
            }
            foreach (Worksheet2 sheet in book.Worksheets2)
            {
                foreach (GrapeCity.Documents.Excel.Core.Table.TableDefinition table in sheet.Tables.Tables)
                {
                    System.Collections.Generic.List<PivotCache2> list;
                    if (cachesByTable.TryGetValue(table.Name, out list))
                    {
                        foreach (PivotCache2 cache in list)
                        {
                            cache.lol = table;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls Extents.BindFormControls on each sheet. LoadWorkbook runs this last, after the
        /// slicer links are applied.
        /// </summary>
        public static void FinalizeSheets(SpreadsheetDocument book)
        {
            foreach (Worksheet2 sheet in book.Worksheets2)
            {
                sheet.Extents.BindFormControls();
            }
        }

        /// <summary>
        /// Reads the attributes of one sheet element, resolves its part path and leaves the reader
        /// on the element. Attributes are matched by local name, so the prefixed r:id supplies Id.
        /// </summary>
        public static SheetInfo ReadSheetInfo(System.Xml.XmlReader reader, Dictionary<string, string> relationships)
        {
            var result = new SheetInfo();
            while (reader.MoveToNextAttribute())
            {
                string attributeName = reader.LocalName;
                if (attributeName != null)
                {
                    string state;
                    if (!(attributeName == "name"))
                    {
                        if (!(attributeName == "id"))
                        {
                            if (!(attributeName == "state"))
                            {
                                if (attributeName == "sheetId")
                                {
                                    result.SheetId = reader.ReadContentAsInt();
                                }
                            }
                            else if ((state = reader.ReadContentAsString()) != null)
                            {
                                // The value show is taken as Visible. Other values such as hidden
                                // or veryHidden are parsed case-insensitively into Visibility, and
                                // a name the enum lacks makes Enum.Parse throw ArgumentException.
                                if (state == "show")
                                {
                                    result.State = Visibility.Visible;
                                }
                                else
                                {
                                    var p = Enum.Parse(typeof(Visibility), state, true);
                                    result.State = (Visibility)p;
                                }
                            }
                        }
                        else
                        {
                            result.Id = reader.ReadContentAsString();
                        }
                    }
                    else
                    {
                        // The sheet name is passed through XmlEscaping.UnescapeOoxml before it is
                        // stored.
                        result.Name = XmlEscaping.UnescapeOoxml(reader.ReadContentAsString());
                    }
                }
            }
            reader.MoveToElement();
            if (!string.IsNullOrEmpty(result.Id))
            {
                // The id must exist in the workbook relationships, or the indexer throws. A
                // leading slash marks a package-absolute target, so /xl/worksheets/sheet1.xml
                // becomes xl/worksheets/sheet1.xml once the slash is dropped.
                string path = relationships[result.Id];
                if (path.StartsWith("/", StringComparison.Ordinal))
                {
                    result.Target = path.Substring(1);
                }
                else if (!path.StartsWith("xl/", StringComparison.Ordinal))
                {
                    result.Target = "xl/" + path;
                }
            }
            return result;
        }
        /// <summary>
        /// Collects every definedName child into definedNames under its localSheetId, or under -1
        /// when the attribute is absent. An empty container is skipped outright, since a Read from
        /// it would consume the following sibling that the caller's loop still needs.
        /// </summary>
        public static void ReadDefinedNames(System.Xml.XmlReader reader, Dictionary<int, List<CellFormat5>> definedNames)
        {
            if (!reader.IsEmptyElement)
            {
                var depth = reader.Depth;
                while (reader.Read())
                {
                   // A node at or above the container's depth is its end element. Reaching it ends
                   // the walk with the reader positioned on that end element.
                   if (reader.Depth <= depth)
                    {
                        break;
                    }
                   if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == "definedName")
                    {
                        int sheetIndex = -1;
                        var definedName = new CellFormat5();
                        if (reader.MoveToFirstAttribute())
                        {
                            do
                            {
                                // name, hidden and comment are stored in FontName, IsBold and
                                // Color. localSheetId selects the group, and any other attribute
                                // is ignored.
                                if (reader.LocalName == "name")
                                {
                                    definedName.FontName = reader.ReadContentAsString();
                                }
                                else if (reader.LocalName == "localSheetId")
                                {
                                    sheetIndex = reader.ReadContentAsInt();
                                }
                                else if (reader.LocalName == "hidden")
                                {
                                    definedName.IsBold = reader.ReadContentAsBoolean();
                                }
                                else if(reader.LocalName == "comment")
                                {
                                    definedName.Color = reader.ReadContentAsString();
                                }
                            }
                            while (reader.MoveToNextAttribute());
                        }
                        reader.MoveToElement();
                        // Moves to the element's first child. The name is recorded only when that
                        // child is a text node; for example, name Rate with localSheetId 1 and
                        // text Sheet2!$A$1 lands in list 1. An empty definedName is dropped.
                        reader.Read();
                        if (reader.NodeType == System.Xml.XmlNodeType.Text)
                        {
                            definedName.Text = reader.Value;
                            System.Collections.Generic.List<CellFormat5> list;
                            // Each list is created on first use of its key, so every sheet index,
                            // and -1, holds its names in document order.
                            if (!definedNames.TryGetValue(sheetIndex, out list))
                            {
                                list = new System.Collections.Generic.List<CellFormat5>();
                                definedNames.Add(sheetIndex, list);
                            }
                            list.Add(definedName);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Copies the fileSharing attributes into book.Names fields. Either reservationPassword or
        /// hashValue sets Names.i to true. userName, algorithm, salt, spin count and
        /// readOnlyRecommended are stored as read, and the last two throw on text that does not
        /// parse.
        /// </summary>
        private static void ReadFileSharing(System.Xml.XmlReader reader, SpreadsheetDocument book)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "reservationPassword":
                        book.Names.k = reader.ReadContentAsString();
                        book.Names.i = true;
                        break;
                    case "readOnlyRecommended":
                        book.Names.e = reader.ReadContentAsBoolean();
                        break;
                    case "userName":
                        book.Names.l = reader.ReadContentAsString();
                        break;
                    case "algorithmName":
                        book.Names.j = reader.ReadContentAsString();
                        break;
                    case "hashValue":
                        book.Names.g = reader.ReadContentAsString();
                        book.Names.i = true;
                        break;
                    case "saltValue":
                        book.Names.h = reader.ReadContentAsString();
                        break;
                    case "spinCount":
                        book.Names.f = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();
        }
        /// <summary>
        /// Copies workbookPr attributes onto book.Hyperlinks and skips unknown attributes.
        /// showObjects and updateLinks go through Enum.Parse with case ignored, so their text must
        /// name a member of ShapeSelection or ResizeMode, or ArgumentException is thrown.
        /// </summary>
        private static void ReadWorkbookProperties(System.Xml.XmlReader reader, SpreadsheetDocument book)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "date1904":
                        book.Hyperlinks.Date1904 = reader.ReadContentAsBoolean();
                        break;
                    case "showObjects":
                        book.Hyperlinks.Selection = (ShapeSelection)Enum.Parse(typeof(ShapeSelection), reader.ReadContentAsString(), true);
                        break;
                    case "showBorderUnselectedTables":
                        book.Hyperlinks.ShowBorderUnselectedTables = reader.ReadContentAsBoolean();
                        break;
                    case "filterPrivacy":
                        book.Hyperlinks.FilterPrivacy = reader.ReadContentAsBoolean();
                        break;
                    case "promptedSolutions":
                        book.Hyperlinks.PromptedSolutions = reader.ReadContentAsBoolean();
                        break;
                    case "showInkAnnotation":
                        book.Hyperlinks.ShowInkAnnotation = reader.ReadContentAsBoolean();
                        break;
                    case "backupFile":
                        book.Hyperlinks.BackupFile = reader.ReadContentAsBoolean();
                        break;
                    case "saveExternalLinkValues":
                        book.Hyperlinks.SaveExternalLinkValues = reader.ReadContentAsBoolean();
                        break;
                    case "updateLinks":
                        book.Hyperlinks.Resize = (ResizeMode)Enum.Parse(typeof(ResizeMode), reader.ReadContentAsString(), true);
                        break;
                    case "codeName":
                        book.Hyperlinks.Setting = reader.ReadContentAsString();
                        break;
                    case "hidePivotFieldList":
                        book.Hyperlinks.HidePivotFieldList = reader.ReadContentAsBoolean();
                        break;
                    case "showPivotChartFilter":
                        book.Hyperlinks.ShowPivotChartFilter = reader.ReadContentAsBoolean();
                        break;
                    case "allowRefreshQuery":
                        book.Hyperlinks.AllowRefreshQuery = reader.ReadContentAsBoolean();
                        break;
                    case "publishItems":
                        book.Hyperlinks.PublishItems = reader.ReadContentAsBoolean();
                        break;
                    case "checkCompatibility":
                        book.Hyperlinks.CheckCompatibility = reader.ReadContentAsBoolean();
                        break;
                    case "autoCompressPictures":
                        book.Hyperlinks.AutoCompressPictures = reader.ReadContentAsBoolean();
                        break;
                    case "refreshAllConnections":
                        book.Hyperlinks.RefreshAllConnections = reader.ReadContentAsBoolean();
                        break;
                    case "defaultThemeVersion":
                        // Overwrites the 0 that LoadWorkbook sets before reading workbook.xml.
                        // Without this attribute, Index stays 0.
                        book.Hyperlinks.Index = reader.ReadContentAsInt();
                        break;
                }
            }
            reader.MoveToElement();
        }
        /// <summary>
        /// Copies workbookProtection attributes onto book.Drawings. HasPassword becomes true when
        /// either the legacy workbookPassword or workbookHashValue is present. Salt, algorithm and
        /// spin count are stored independently, and lock flags absent from the element keep their
        /// prior values.
        /// </summary>
        private static void ReadWorkbookProtection(System.Xml.XmlReader reader, SpreadsheetDocument book)
        {
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "workbookPassword":
                        book.Drawings.LegacyHash = reader.ReadContentAsString();
                        book.Drawings.HasPassword = true;
                        break;
                    case "workbookAlgorithmName":
                        book.Drawings.AlgorithmName = reader.ReadContentAsString();
                        break;
                    case "workbookHashValue":
                        book.Drawings.HashValue = reader.ReadContentAsString();
                        book.Drawings.HasPassword = true;
                        break;
                    case "workbookSaltValue":
                        book.Drawings.SaltValue = reader.ReadContentAsString();
                        break;
                    case "workbookSpinCount":
                        book.Drawings.SpinCount = reader.ReadContentAsInt();
                        break;
                    case "lockStructure":
                        book.Drawings.LockStructure = reader.ReadContentAsBoolean();
                        break;
                    case "lockWindows":
                        book.Drawings.LockWindows = reader.ReadContentAsBoolean();
                        break;
                }
            }
            reader.MoveToElement();
        }
        /// <summary>
        /// Adds one CustomWorkbookView per customWorkbookView child, in document order, and leaves
        /// the reader on the container's end element. It returns at once on an empty container, so
        /// no sibling node is consumed.
        /// </summary>
        private static void ReadCustomWorkbookViews(System.Xml.XmlReader reader, List<CustomWorkbookView> views)
        {
            if (reader.IsEmptyElement)
            {
                return;
            }
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == "customWorkbookView")
                {
                    var item = new CustomWorkbookView();
                    if (reader.MoveToFirstAttribute())
                    {
                        do
                        {
                            if (reader.LocalName == "name")
                            {
                                item.Name = reader.ReadContentAsString();
                            }
                            if (reader.LocalName == "guid")
                            {
                                item.Guid = reader.ReadContentAsString();
                            }
                            else if (reader.LocalName == "maximized")
                            {
                                item.Maximized = reader.ReadContentAsBoolean();
                            }
                            else if (reader.LocalName == "includePrintSettings")
                            {
                                item.IncludePrintSettings = reader.ReadContentAsBoolean();
                            }
                            else if (reader.LocalName == "includeHiddenRowCol")
                            {
                                item.IncludeHiddenRowCol = reader.ReadContentAsBoolean();
                            }
                            else if(reader.LocalName == "activeSheetId")
                            {
                                item.ActiveSheetId = reader.ReadContentAsInt();
                            }
                            else if (reader.LocalName == "xWindow")
                            {
                                item.XWindow = reader.ReadContentAsInt();
                            }
                            else if (reader.LocalName == "yWindow")
                            {
                                item.YWindow = reader.ReadContentAsInt();
                            }
                            else if (reader.LocalName == "windowWidth")
                            {
                                // Window sizes are parsed as UInt32, so negative or non-numeric
                                // text throws, whereas xWindow and yWindow are read as signed
                                // ints.
                                item.WindowWidth = UInt32.Parse(reader.ReadContentAsString());
                            }
                            else if (reader.LocalName == "windowHeight")
                            {
                                item.WindowHeight = UInt32.Parse(reader.ReadContentAsString());
                            }
                        }
                        while (reader.MoveToNextAttribute());
                    }
                    // The view is added only after all its attributes are read. Attributes not
                    // present keep the CustomWorkbookView defaults.
                    views.Add(item);
                    reader.MoveToElement();
                }
            }
        }

        /// <summary>
        /// Replaces the book's sheets with one Worksheet2 per SheetInfo, in the given order.
        /// Clearing the list and nulling the active sheet first means only sheets from items
        /// remain, and SelectActiveSheet must choose again.
        /// </summary>
        private static void LoadSheets(IPackage package, SpreadsheetDocument book, IList<SheetInfo> items, Dictionary<string, object> extraData, ImportOptions options, Dictionary<object, string> saveRelCache)
        {
            book.Worksheets2.Clear();
            book.ActiveWorksheet2 = null;
            
            int index = 0;
            Worksheet4? prevSheet = null;
            foreach (var item in items)
            {
                var sheet = new Worksheet2();
                book.Worksheets2.Add(sheet);
                // Every sheet after the first receives as Data a copy of the previous sheet's
                // Data, reset with ResetBeginning before it is assigned. The first sheet keeps the
                // Data its constructor gives it.
                if (prevSheet != null)
                {
                    prevSheet.ResetBeginning();
                    sheet.Data = prevSheet;
                }
                sheet.SetName(item.Name);
                // The sheetId from the workbook is kept in UsedRangeCount.
                sheet.UsedRangeCount = item.SheetId;
                sheet.Visible = item.State;
                if (!string.IsNullOrEmpty(item.Target))
                {
                    string path = item.Target;
                    // Builds the sheet's relationship part path by inserting /_rels before the
                    // last slash and appending .rels. For example, xl/worksheets/sheet1.xml
                    // becomes xl/worksheets/_rels/sheet1.xml.rels.
                    string resPath = path.Insert(path.LastIndexOf("/", StringComparison.Ordinal), "/_rels") + ".rels";
                    Dictionary<string, string>? map = null;
                    var part = package.GetEntry(resPath);
                    if (part != null)
                    {
                        map = RelationshipReader.ReadTargetMap(part);
                    }
                    else
                    {
                        // A sheet without a .rels part gets an empty map, so any later lookup of a
                        // relationship id in it throws KeyNotFoundException.
                        map = new Dictionary<string, string>();
                    }
                    
                        var worksheet = package.GetEntry(path);
                        // The worksheet part is read with this sheet's relationship map and the
                        // shared cache maps. Drawing and diagram references are resolved against
                        // the same map only afterwards, once reading the part has populated them.
                        ExternalLinkHelper.ReadWorksheetPart(worksheet, sheet, book, map, package, extraData, options, saveRelCache);
                    if (map != null)
                    {
                        WorkbookLoader.ResolveDiagramImages(map, sheet, package);
                        WorkbookLoader.ResolveDrawingLayerLinks(map, sheet, package);
                    }
                }
                else
                {
                    // A sheet entry without a resolved target has no part to read and is marked
                    // IsProtected instead.
                    sheet.IsProtected = true;
                }

                // The copy is made only when another sheet follows, so the last sheet's Data is
                // never copied.
                if (index < (items.Count - 1))
                {
                    prevSheet = sheet.Data!.Copy();
                }

                sheet.dn();
                index++;
            }
        }

        /// <summary>
        /// Resolves links for every OLE object on the sheet's drawing layer. It covers both the
        /// Choice and the Fallback of each alternate-content pair, plus every plain object. A sheet
        /// with no drawing layer is left alone.
        /// </summary>
        private static void ResolveDrawingLayerLinks(Dictionary<string, string> resIdToPath, Worksheet2 sheet, IPackage package)
        {
            var drawingLayer = sheet.Drawing;
            if (drawingLayer != null)
            {
                foreach (GrapeCity.Documents.Excel.Drawing.AlternateContent<GrapeCity.Documents.Excel.Drawing.OleObjectElement> danmaku in drawingLayer.AlternateObjects)
                {
                    GrapeCity.Documents.Excel.Drawing.OleObjectElement f = danmaku.Choice;
                    if (f != null)
                    {
                        WorkbookLoader.ResolveDrawingLinks(resIdToPath, package, f);
                    }
                    GrapeCity.Documents.Excel.Drawing.OleObjectElement g = danmaku.Fallback;
                    if (g != null)
                    {
                        WorkbookLoader.ResolveDrawingLinks(resIdToPath, package, g);
                    }
                }
                foreach (GrapeCity.Documents.Excel.Drawing.OleObjectElement drawing2 in drawingLayer.PlainObjects)
                {
                    WorkbookLoader.ResolveDrawingLinks(resIdToPath, package, drawing2);
                }
            }
        }

        /// <summary>
        /// Sets PartPath from the object's relationship id and loads the picture whose relationship
        /// id is held in its Name. Any id missing from the map throws KeyNotFoundException.
        /// </summary>
        private static void ResolveDrawingLinks(Dictionary<string, string> resIdToPath, IPackage package, GrapeCity.Documents.Excel.Drawing.OleObjectElement drawing)
        {
            if (drawing.RelationshipId != null)
            {
                string target = resIdToPath[drawing.RelationshipId];
                drawing.PartPath = target;
            }
            GrapeCity.Documents.Excel.Drawing.DrawingInfo image = drawing.Picture;
            if (image != null)
            {
                if (image.Name != null)
                {
                    string imageTarget = resIdToPath[image.Name];
                    // The target's first two characters are replaced by xl, so ../media/image1.png
                    // becomes xl/media/image1.png, which is then fetched from the package.
                    string partUriRelativeTo = "xl" + imageTarget.Substring(2);
                    image.Payload = DrawingWriter.j(package.GetEntry(partUriRelativeTo));
                }
            }
        }

        /// <summary>
        /// For each control in sheet.Extents.cb whose RelationshipId is not a key of
        /// sheet.Extents.cc, this sets ShapeFound and loads the picture named by
        /// PictureRelationshipId. The target is mapped into the xl folder the same way
        /// ResolveDrawingLinks maps it.
        /// </summary>
        private static void ResolveDiagramImages(Dictionary<string, string> map, Worksheet2 sheet, IPackage package)
        {
            GrapeCity.Documents.Excel.Drawing.SheetControlList diagramLayouts = sheet.Extents.cb;
            if (diagramLayouts != null)
            {
                foreach (GrapeCity.Documents.Excel.Drawing.SheetControl current in diagramLayouts)
                {
                    if (!sheet.Extents.cc.ContainsKey(current.RelationshipId))
                    {
                        current.ShapeFound = true;
                        var image = current.Properties;
                        if (image != null)
                        {
                            string r = map[image.PictureRelationshipId];
                            if (r != null)
                            {
                                string path = "xl" + r.Substring(2);
                                var part = package.GetEntry(path);
                                image.PictureData = DrawingWriter.j(part);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clamps book.Views.aj into range before using it as an index. With three sheets, an aj of
        /// 5 or -1 becomes 0, while an aj of 2 selects the third sheet. With no sheets,
        /// ActiveWorksheet2 is left unchanged.
        /// </summary>
        public static void SelectActiveSheet(SpreadsheetDocument book)
        {
            if (book.Worksheets2.Count > 0)
            {
                if (book.Views.aj < 0 || book.Views.aj >= book.Worksheets2.Count)
                {
                    book.Views.aj = 0;
                }
                book.ActiveWorksheet2 = book.Worksheets2[book.Views.aj];
            }
        }

        /// <summary>
        /// Key -1 sends names to book.CellMap.ek, and any other key sends them to
        /// Worksheets2[key].Formulas.ek, so a localSheetId outside the loaded sheets throws
        /// ArgumentOutOfRangeException. Every name ends in Add; when lp returns true for its
        /// FontName, ln is called with that name first.
        /// </summary>
        public static void AssignDefinedNames(SpreadsheetDocument book, Dictionary<int, List<CellFormat5>> definedNames)
        {
            foreach (var item in definedNames)
            {
                if (item.Key == -1)
                {
                    foreach(CellFormat5 dfn in item.Value)
                    {
                        if(book.CellMap.ek.lp(dfn.FontName) == true)
                        {
                            book.CellMap.ek.ln(dfn.FontName);
                            book.CellMap.ek.Add(dfn);
                        }
                        else {
                            book.CellMap.ek.Add(dfn);
                        }
                    }
                }
                else
                {
                    Worksheet2 sheet = book.Worksheets2[item.Key];
                    foreach (CellFormat5 dfn in item.Value)
                    {
                        if (sheet.Formulas.ek.lp(dfn.FontName) == true)
                        {
                            sheet.Formulas.ek.ln(dfn.FontName);
                            sheet.Formulas.ek.Add(dfn);
                        }
                        else
                        {
                            sheet.Formulas.ek.Add(dfn);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Wires each SlicerCache3 in book.Charts.pv. A cache with a Filter is added to its Table
        /// through AddSlicerCache; otherwise each pivot table in its Tables list subscribes to it.
        /// A null list is skipped, and other ISlicerCache2 implementations are ignored.
        /// </summary>
        public static void ApplyDeferredDrawings(SpreadsheetDocument book)
        {
            foreach (GrapeCity.Documents.Excel.Drawing.ISlicerCache2 current in book.Charts.pv)
            {
                var cache = current as SlicerCache3;
                if (cache != null)
                {
                    if (cache.Filter != null)
                    {
                        cache.Table.AddSlicerCache(cache);
                    }
                    else
                    {
                        System.Collections.Generic.List<PivotTableModel>? pivotTables = cache.Tables;
                        if (pivotTables != null)
                        {
                            foreach (PivotTableModel pivotTable in pivotTables)
                            {
                                pivotTable.Subscribe(cache);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Holds the attributes of one workbook sheet entry plus its resolved part path in Target,
        /// which stays null when the entry has no relationship id.
        /// </summary>
        internal class SheetInfo
        {
            public string Id;
            public string Name;
            public int SheetId;
            /// <summary>
            /// Visible is the default when the sheet element has no state attribute.
            /// </summary>
            public Visibility State = Visibility.Visible;
            public string Target;
        }
    }
}
