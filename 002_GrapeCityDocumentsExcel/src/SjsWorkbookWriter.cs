/*
 * Loads a spreadsheet document from a package of JSON parts. The package is either opened by the
 * application's package opener or built in memory by cutting one JSON document into named entries.
 * LoadWorkbook resets the workbook and creates one LoadOptions context that every part reader
 * shares. It reads "workbook.json" first, then the remaining parts in a fixed order, looking each
 * up by path through WritePart, which quietly skips absent parts. The order matters: later readers
 * walk maps in that context, such as relationships keyed by worksheet or chart, and worksheets
 * exist only once ReadSheets has created them. After the package is disposed, the context drives
 * final passes over attachments, tables, background pictures, deferred drawings and named
 * formulas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.IO;
using GrapeCity.Documents.Excel.Core.Table;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.Reader;
using System.Text;
using GrapeCity.Documents.Excel.Drawing.OOModels;
using Microsoft.Extensions.Logging;

namespace GrapeCity.Documents.Excel
{
    using JsonTokenType = System.Text.Json.JsonTokenType;
    /// <summary>
    /// Holds no instance state; every method is static and works only through the workbook, package
    /// and LoadOptions context passed to it.
    /// </summary>
    internal class SjsWorkbookWriter
    {
        /// <summary>
        /// Receives a warning when updating table ranges fails, and a debug message for each
        /// attachment path with an unexpected depth.
        /// </summary>
        private static readonly ILogger _logger = AppLogger.CreateLogger<SjsWorkbookWriter>();

        /// <summary>
        /// Package opener taken from the current application context; the `as` cast gives null when
        /// that opener does not implement IPackageOpener. LoadWorkbook uses it for every stream
        /// that is not a JSON stream.
        /// </summary>
        public static IPackageOpener Factory
        {
            get
            {
                return AppContext.Current.PackageOpener as IPackageOpener;
            }
        }

        /// <summary>
        /// In-memory package whose entries are either slices of one shared buffer (the JSON
        /// document) or separate byte arrays (decoded media and attachments). Entries are kept
        /// twice: in a list, in the order they were added, for enumeration, and in a dictionary for
        /// lookup by exact path.
        /// </summary>
        internal class MemoryPackage : IPackage, System.IDisposable
        {
            /// <summary>
            /// The whole JSON document; AddSlice entries point into this array rather than copying
            /// their part of it.
            /// </summary>
            private byte[] _buf;
            /// <summary>
            /// Keys are exact, case-sensitive paths such as "sheets/sheet1.json"; Dictionary.Add
            /// throws on a second entry with the same path.
            /// </summary>
            private Dictionary<string, IPackageEntry> _itemMap = new Dictionary<string, IPackageEntry>();
            private List<IPackageEntry> _itemList = new List<IPackageEntry>();

            public MemoryPackage(byte[] buf)
            {
                _buf = buf;
            }

            /// <summary>
            /// Registers an entry under its path; a duplicate path makes the map's Add throw
            /// ArgumentException.
            /// </summary>
            internal void AddEntry(string path, IPackageEntry item)
            {
                _itemList.Add(item);
                _itemMap.Add(path, item);
            }

            /// <summary>
            /// Used for content decoded from base64, which no longer lies in the shared buffer.
            /// </summary>
            internal void AddBytes(string path, byte[] buf, int offset, int count)
            {
                var item = new PackageEntry(path, buf, offset, count);
                this.AddEntry(path, item);
            }
            /// <summary>
            /// Used for JSON parts, whose bytes are still in the shared buffer; offset and count
            /// are byte positions in that buffer.
            /// </summary>
            internal void AddSlice(string path, int offset, int count)
            {
                var item = new PackageEntry(path, _buf, offset, count);
                this.AddEntry(path, item);
            }

            public IPackageEntry OpenEntry(string itemName)
            {
                return null;
            }

            public void Dispose()
            {
            }

            /// <summary>
            /// Yields entries in insertion order, which for JSON-stream packages is the order the
            /// properties appear in the document; the prefix scans in ReadChartColors,
            /// ReadCtrlProps and ReadAttachments see them in that order.
            /// </summary>
            public IEnumerable<IPackageEntry> GetEntries()
            {
                return _itemList.AsEnumerable<IPackageEntry>();
            }

            // IPackage
            public IPackageEntry GetEntry(string path)
            {
                // An unknown path gives null rather than an exception; WritePart relies on this to
                // skip optional parts.
                if (_itemMap.TryGetValue(path, out var item))
                {
                    return item;
                }
                return null;
            }
        }

        /// <summary>
        /// Read-only view of a byte range: a name, a buffer, an offset and a count.
        /// </summary>
        internal class PackageEntry : IPackageEntry
        {
            private byte[] _buf;
            private int _offset;
            private int _count;
            private string _path;


            /// <summary>
            /// Stores the buffer reference as given, so entries created by AddSlice all share the
            /// package's buffer.
            /// </summary>
            internal PackageEntry(string path, byte[] buf, int offset, int count)
            {
                _path = path;
                _buf = buf;
                _offset = offset;
                _count = count;
            }

            public string Name
            {
                get
                {
                    return _path;
                }
            }

            /// <summary>
            /// Byte count of the range, not of the whole buffer.
            /// </summary>
            public long Length
            {
                get { return _count; }
            }

            /// <summary>
            /// Each call returns a fresh stream positioned at the start of the range, so a part can
            /// be opened more than once and callers never share a position; reads end at offset +
            /// count.
            /// </summary>
            public Stream Open()
            {
                return new MemoryStream(_buf, _offset, _count);
            }
        }

        /// <summary>
        /// Fills the given workbook from a package of JSON parts. With isJsonStream set, the stream
        /// is expected to be a MemoryStream whose buffer OpenPackage splits into entries; otherwise
        /// the application's package opener reads it. IncludeStyles gates pivot caches, styles,
        /// theme, tables, comments, drawings, charts, slicers and timelines; IncludeFormulas gates
        /// external links. Shared strings, attachments, control properties, sheets and document
        /// properties are read whatever the options say.
        /// </summary>
        internal static void LoadWorkbook(SpreadsheetDocument workbook, Stream stream, SjsOpenOptions openOptions, List<PictureModel> pictures, bool isJsonStream = false)
        {
            // Declared outside the using block because the passes that run after the package is
            // disposed still read the context.
            LoadOptions data = null;
            using (IPackage package = isJsonStream ? OpenPackage(stream as MemoryStream) : Factory.OpenPackage(stream, FileAccessMode.Read, true))
            {
                // Runs before any part is read, so hyperlink ids handed out during this load start
                // again at 0.
                Reset(workbook);

                // The single context shared by every reader below; readers store what they find in
                // it, and later steps read it back.
                data = new LoadOptions(workbook)
                {
                    OpenOptions = openOptions,
                    Pictures = pictures,
                };

                // Read first: later steps look up data.Relationships, data.Sheets,
                // data.PivotCacheIds and data.ExternalLinkIds in the context this reader is given.
                WritePart(package, new WorkbookPartReader() { Context = data }, "workbook.json");
                RichDataLoader2.LoadRichData(package, data);

                // Runs before ReadSheets because the pivot table readers created for each sheet
                // take the PivotCacheIndexMap that this step fills.
                if (openOptions.IncludeStyles)
                {
                    ReadPivotCaches(package, data, workbook);
                }
                if (openOptions.IncludeFormulas)
                {
                    // Builds one extra workbook per external link before any sheet is read.
                    ReadExternalLinks(package, data, workbook);
                }
                if (openOptions.IncludeStyles)
                {
                    // The default style comes from the first sheet's part and is read ahead of
                    // "styles.json" and the theme.
                    ReadDefaultStyle(workbook, package, data);
                    WritePart(package, new WorkbookStyleWriter(data), "styles.json");
                    WritePart(package, new ThemePartReader(workbook.Events.WorkbookTheme), "theme.json");
                }
                // Shared strings are read whatever the options say, and ahead of ReadSheets.
                WritePart(package, new SharedStringsJsonReader(workbook.FormulaContext, workbook.Defaults), "sharedStrings.json");
                // Attachments and control properties are gathered into the context before the
                // sheets are read.
                ReadAttachments(package, data);
                ReadCtrlProps(workbook, package, data);
                // Replaces every worksheet in the workbook with the sheets listed in the context.
                ReadSheets(workbook, package, data);
                // These steps run after ReadSheets because they walk maps keyed by the Worksheet2
                // objects it created; within them, drawings and chart colours come before charts,
                // and slicer and timeline caches before the slicers and timelines on sheets.
                if (openOptions.IncludeStyles)
                {
                    ReadTables(workbook, package, data);
                    // Deferred styles and named format strings are applied once tables exist, and
                    // before comments and drawings are read.
                    ApplyDeferredStyles(data);
                    ApplyFormatStrings(data);
                    ReadPersonList(package, data);
                    ReadComments(workbook, package, data);
                    ReadThreadedComments(package, data);
                    ReadDrawings(workbook, package, data);
                    ReadVmlDrawings(workbook, package, data);
                    ReadChartColors(workbook, package, data);
                    ReadCharts(workbook, package, data);
                    ReadChartExs(package, data);
                    ReadDataCharts(package, data);
                    ReadSlicerCaches(workbook, package, data);
                    ReadTimelineCaches(workbook, package, data);
                    ReadSlicers(package, data);
                    ReadTimelines(package, data);
                    DateOccurringRulesReader.ApplyRuleStyles(workbook, data);
                }

                // Read for every load; each of the three property parts is optional.
                ReadDocumentProps(workbook, package);

                // Each key is a package path shared by one or more pictures; all of them receive
                // the same bytes, and the image type follows from the path's extension, for
                // example ".png".
                foreach (var externalPictureFiles in data.ExternalPictureFilesMap)
                {
                    var partLocation = package.GetEntry(externalPictureFiles.Key);
                    var ext = Path.GetExtension(externalPictureFiles.Key);
                    foreach (ImageSource2 picture in externalPictureFiles.Value)
                    {
                        // Null entries in a picture list are skipped.
                        if (picture != null)
                        {
                            picture.Data = XmlEscaping.GetPartBytes(partLocation, package);
                            picture.ImageType = AnchorFlagsConverter.GetImageType(ext);
                        }
                    }
                }
            }

            // The workbook's embedded files are replaced only when at least one flat attachment
            // was found; grouped attachments in data.AttachmentGroups are not assigned here.
            if (data.Attachments.Count > 0)
            {
                workbook.EmbeddedFiles = data.Attachments;
            }

            // The try surrounds both loops, so an InvalidFormulaException from one table stops
            // updating every table after it; the exception is logged as a warning and loading goes
            // on.
            try
            {
                foreach (Worksheet2 sheet in workbook.Worksheets2)
                {
                    foreach (TableDefinition zttabl in sheet.Tables.Tables)
                    {
                        zttabl.UpdateRangeRoute();
                    }
                }
            }
            catch (InvalidFormulaException ex)
            {
                _logger.LogWarning(ex, "Catch InvalidFormulaException in Read() of SJSReader");
            }

            // Invalidated after every sheet and table range has been set, before the passes below.
            workbook.CellMap.Invalidate();

            // The same background picture is added to every worksheet at position 0, 0. When the
            // decoded image is unavailable, 100 by 100 pixels is used; otherwise the image's own
            // pixel size, for example 640 by 480. The layout from the context is copied onto each
            // picture's format.
            if (data.BackgroundPicture != null && data.BackgroundPicture.Data != null)
            {
                foreach (Worksheet2 sheet in workbook.Worksheets2)
                {
                    ((PictureData)sheet.BackgroundPictures.AddPictureDefaultSize(
                        data.BackgroundPicture.Data,
                        data.BackgroundPicture.ImageType,
                        0d,
                        0d,
                        data.BackgroundPicture.Image == null ? 100 : data.BackgroundPicture.Image.PixelWidth,
                        data.BackgroundPicture.Image == null ? 100 : data.BackgroundPicture.Image.PixelHeight,
                        true).PictureFormat).Layout = data.BackgroundPicture.Layout;
                }
            }

            // Drawings and sheet finishing run before the format texts, data tables and deferred
            // sheet data below.
            WorkbookLoader.ApplyDeferredDrawings(workbook);
            WorkbookLoader.FinalizeSheets(workbook);

            // The cells' number format texts gathered while the sheets were read (their
            // "/OADate(...)/" and boolean texts) are applied once all sheets are finalized.
            foreach (KeyValuePair<Worksheet2, RangeMap<string>> kv in data.MetaStyleMap)
            {
                kv.Key.Charts.SetItemNames(kv.Value, false);
            }
            // Data tables and deferred sheet data are applied before table caches are linked;
            // named formulas are evaluated only after all of that, and table filters are reset
            // last.
            WorkbookJsonSerializer.ApplyDataTables(workbook);
            WorkbookJsonSerializer.ApplyDeferredSheetData(workbook);
            WorkbookLoader.LinkTableCaches(workbook);
            workbook.EvaluateNamedFormulas();
            workbook.ResetTableFilters();
        }

        /// <summary>
        /// Two passes. First, every style context writes the styles its builder holds into the
        /// Charts collection of that context's workbook. Then each sheet's Names items that carry a
        /// style are outlined with it; each item must be a Hyperlink2, since the foreach casts
        /// every item to that type.
        /// </summary>
        private static void ApplyDeferredStyles(LoadOptions data)
        {
            foreach (KeyValuePair<string, StyleContext> item in data.StyleContexts.Entries)
            {
                item.Value.Builder.WriteStyles(item.Value.Workbook.Charts, data);
            }
            foreach (Worksheet2 sheet in data.Workbook.Worksheets2)
            {
                foreach (Hyperlink2 hyperlink in sheet.Names.Items)
                {
                    if (hyperlink.Style != null)
                    {
                        // SetRangesOutline takes a list, so the single range is wrapped in one.
                        List<CellRange5> ranges = new List<CellRange5>() { hyperlink.Range };
                        CellFormat4 style = hyperlink.Style;
                        sheet.SetRangesOutline(ranges, style, true);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces named formats with their definitions in every cell, row and column style.
        /// Returns at once when no named formats were collected. Sheets in Worksheets2 and in
        /// SheetTabs2 are both processed.
        /// </summary>
        private static void ApplyFormatStrings(LoadOptions data)
        {
            if (data.FormatStrings.Count == 0)
            {
                return;
            }
            foreach (Worksheet2 sheet in data.Workbook.Worksheets2)
            {
                ApplySheetFormatStrings(sheet, data.FormatStrings);
            }
            foreach (Worksheet2 sheet in data.Workbook.SheetTabs2)
            {
                ApplySheetFormatStrings(sheet, data.FormatStrings);
            }
        }

        private static void ApplySheetFormatStrings(Worksheet2 sheet, Dictionary<string, FormatOptions> formats)
        {
            ApplyStyleFormatStrings(sheet.CellStyles.Cells, formats);
            ApplyStyleFormatStrings(sheet.CellStyles.RowStyles, formats);
            ApplyStyleFormatStrings(sheet.CellStyles.ColumnStyles, formats);
        }

        /// <summary>
        /// Walks every run of every row span; each run's value is an index that GetValue turns into
        /// a style. When the style's format has an f value naming a collected format, the style
        /// gets its own clone, so no two styles replaced here share one FormatOptions object. For
        /// example, a style whose format f is "Currency", with "Currency" collected, gets a copy of
        /// that format; a null style, a null format or an unknown name is left alone.
        /// </summary>
        private static void ApplyStyleFormatStrings(CellGrid2<CellStyleOptions> styles, Dictionary<string, FormatOptions> formats)
        {
            foreach (RowSpan<int> span in styles.Model)
            {
                foreach (RangeEntry<int> entry in span.e)
                {
                    CellStyleOptions style = styles.GetValue(entry.Value);
                    string formatName = style?.Format?.f;
                    if (formatName != null && formats.TryGetValue(formatName, out FormatOptions format))
                    {
                        style.Format = (FormatOptions)format.Clone();
                    }
                }
            }
        }

        /// <summary>
        /// Reads every chart colour scheme part. A name such as "/charts/colors1.json" loses its
        /// one leading separator, becomes "colors1.json" once "charts" and the next character are
        /// cut off, and is stored under the key "colors1". The "colors" prefix and ".json" suffix
        /// are matched ignoring case; a later part with the same key overwrites an earlier one.
        /// </summary>
        private static void ReadChartColors(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (IPackageEntry item in package.GetEntries())
            {
                string itemName = item.Name;
                if (itemName.StartsWith("/") || itemName.StartsWith("\\"))
                {
                    itemName = itemName.Substring(1);
                }
                if (itemName.StartsWith("charts"))
                {
                    string fileName = itemName.Substring("charts".Length + 1);
                    if (fileName.StartsWith("colors", StringComparison.OrdinalIgnoreCase) && fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
                    {
                        string key = fileName.Substring(0, fileName.Length - ".json".Length);
                        ColorSchemeReader reader = new ColorSchemeReader();
                        using (Stream dataStream = item.Open())
                        {
                            reader.Read(dataStream);
                        }
                        data.ChartColors[key] = reader.ColorScheme;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the default style from the first listed sheet only; with no sheets, or a null
        /// list, nothing is read. The sheet name from GetSheetPartPath is not needed here.
        /// </summary>
        private static void ReadDefaultStyle(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            SheetInfo firstSheet = data.Sheets?.FirstOrDefault();
            if (firstSheet != null)
            {
                string partPath = GetSheetPartPath(data, firstSheet, out string sheetName);
                WritePart(package, new DefaultStyleReader() { Context = data }, partPath);
            }
        }

        /// <summary>
        /// Every entry whose name, after dropping one leading separator, starts with "ctrlProps" is
        /// read by its own reader, which is given a name derived from the entry name by
        /// JsonHelper.TrimJsonFromItemName.
        /// </summary>
        private static void ReadCtrlProps(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (var item in package.GetEntries())
            {
                string itemName = item.Name;
                if (itemName.StartsWith("/") || itemName.StartsWith("\\"))
                {
                    itemName = itemName.Substring(1);
                }
                if (itemName.StartsWith("ctrlProps"))
                {
                    CtrlPropReader reader = new CtrlPropReader(JsonHelper.TrimJsonFromItemName(itemName), data);
                    using (Stream dataStream = item.Open())
                    {
                        reader.Read(dataStream);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts attachment entries by depth under "attachments". The rest of the name is split on
        /// '/' and '\'; one level goes to the flat Attachments map by file name, where a later
        /// duplicate overwrites, and two levels go to a per-folder list, where duplicates are kept.
        /// For example "attachments/report/v1" adds v1 to the "report" group. Any other depth is
        /// logged and skipped. In JSON-stream packages ReadAttachment_nonZeroDepth creates exactly
        /// these one- and two-level names.
        /// </summary>
        private static void ReadAttachments(IPackage package, LoadOptions data)
        {
            foreach (IPackageEntry item in package.GetEntries())
            {
                string itemName = item.Name;
                if (itemName.StartsWith("/") || itemName.StartsWith("\\"))
                {
                    itemName = itemName.Substring(1);
                }
                if (itemName.StartsWith("attachments"))
                {
                    string[] pathLevels = itemName.Substring("attachments".Length + 1).Split(new char[] { '/', '\\' });
                    if (pathLevels.Length != 1 && pathLevels.Length != 2)
                    {
                        _logger.LogDebug("Skipping invalid attachment path: {ItemName} (expected 1 or 2 levels, got {PathLevelCount})", itemName, pathLevels.Length);
                    }
                    else
                    {
                        byte[] bytes = DrawingWriter.ReadEntryBytes(item);
                        if (pathLevels.Length == 2)
                        {
                            string folderName = pathLevels[0];
                            string fileName = pathLevels[1];
                            // The folder's list is created on first use.
                            if (!data.AttachmentGroups.TryGetValue(folderName, out List<AttachmentEntry> entries))
                            {
                                entries = new List<AttachmentEntry>();
                                data.AttachmentGroups[folderName] = entries;
                            }
                            entries.Add(new AttachmentEntry(fileName, bytes));
                        }
                        else
                        {
                            string fileName = pathLevels[0];
                            data.Attachments[fileName] = bytes;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only the hyperlink id counter is reset here.
        /// </summary>
        private static void Reset(SpreadsheetDocument workbook)
        {
            workbook.Hyperlinks.NextId = 0;
        }

        /// <summary>
        /// One PivotCacheInfo and one PivotCacheContext serve every cache in turn. Caches whose
        /// relationship id is unknown are skipped without using an index, so PivotCacheIndexMap
        /// maps each cache id to a dense position. For example, ids 3 → "rId5" and 7 → "rId9" with
        /// only "rId9" known give 7 → 0.
        /// </summary>
        private static void ReadPivotCaches(IPackage package, LoadOptions data, SpreadsheetDocument workbook)
        {
            if (data.PivotCacheIds.Count > 0)
            {
                PivotCacheInfo cacheInfo = new PivotCacheInfo();
                PivotCacheContext reader = new PivotCacheContext(workbook, cacheInfo, data);
                int index = 0;
                foreach (KeyValuePair<int, string> cache in data.PivotCacheIds)
                {
                    if (data.Relationships.ContainsKey(cache.Value))
                    {
                        string path = data.Relationships[cache.Value].Target;
                        path = JsonHelper.ToJsonPartPath(path, "pivotCache/");
                        WritePart(package, reader, path);
                        data.PivotCacheIndexMap.Add(cache.Key, index++);
                        // ReadPivotCacheRecords clears cacheInfo.RecordsId, so the shared info
                        // starts the next cache without this cache's records id.
                        ReadPivotCacheRecords(package, reader, cacheInfo);
                    }
                }
            }
        }

        /// <summary>
        /// For each link id with a known relationship, an empty workbook with the same options and
        /// culture is added to ExternalReferences and then filled from its part. The path is built
        /// from the link id, not from the relationship target: id "rId2" reads "externalLinks/rId2"
        /// followed by XmlNames.JsonExtension.
        /// </summary>
        private static void ReadExternalLinks(IPackage package, LoadOptions data, SpreadsheetDocument workbook)
        {
            if (data.OpenOptions.IncludeFormulas && data.ExternalLinkIds.Count > 0)
            {
                foreach (string linkId in data.ExternalLinkIds)
                {
                    if (data.Relationships.ContainsKey(linkId))
                    {
                        string path = "externalLinks/" + linkId + XmlNames.JsonExtension;
                        WorkbookBuilder externalWorkbook = new WorkbookBuilder(new SpreadsheetDocument(workbook.Options, workbook.Culture));
                        // Added before the read, so ExternalReferences keeps the order of
                        // ExternalLinkIds.
                        workbook.ExternalReferences.Add(externalWorkbook);
                        WritePart(package, new ExternalLinkReader(externalWorkbook), path);
                    }
                }
            }
        }

        /// <summary>
        /// For each worksheet whose column size collection still has -1 as its default, the runs
        /// are copied aside, the collection is trimmed, its default becomes 62 and every saved run
        /// is written back. Copies of the row and column collections are then recorded by sheet
        /// name; Dictionary.Add throws if two sheets share a name or a name is already present.
        /// </summary>
        public static void CollectSheetMetrics(SpreadsheetDocument workbook, Dictionary<string, AnchorCollection<double>> rowHeights, Dictionary<string, AnchorCollection<double>> columnWidths)
        {
            foreach (Worksheet2 sheet in workbook.Worksheets2)
            {
                if (sheet.Columns.HeightOverrideValue.DefaultValue == -1d)
                {
                    double defaultWidth = 62d;
                    AnchorCollection<double> widths = sheet.Columns.HeightOverrideValue.Copy();
                    sheet.Columns.HeightOverrideValue.TrimExcess();
                    sheet.Columns.HeightOverrideValue.DefaultValue = defaultWidth;
                    foreach (RangeEntry<double> entry in widths)
                    {
                        sheet.Columns.HeightOverrideValue.SetRun(entry, true);
                    }
                }
                rowHeights.Add(sheet.Name, sheet.Rows.HeightOverrideValue.Copy());
                columnWidths.Add(sheet.Name, sheet.Columns.HeightOverrideValue.Copy());
            }
        }

        /// <summary>
        /// Reads the records part of the cache whose definition was just read. The id is looked up
        /// among the reader's gathered relationships; a found relationship is read and then removed
        /// so it is not matched again. RecordsId is cleared whether or not it was found.
        /// </summary>
        private static void ReadPivotCacheRecords(IPackage package, PivotCacheContext reader, PivotCacheInfo cacheInfo)
        {
            string recordsId = cacheInfo.RecordsId;
            if (!string.IsNullOrEmpty(recordsId))
            {
                Relationship relationship = reader.Relationships.Find(r => r.Id == recordsId);
                if (relationship != null)
                {
                    string path = JsonHelper.ToJsonPartPath(relationship.Target, "pivotCache/");
                    WritePart(package, new PivotCacheRecordsReader(reader.Cache), path);
                    reader.Relationships.Remove(relationship);
                }
                cacheInfo.RecordsId = null;
            }
        }

        /// <summary>
        /// Rebuilds the sheet list from the context. Each sheet starts Visible and takes its State
        /// text instead when that parses case-insensitively as a Visibility; null or unknown text
        /// keeps Visible. The first selected sheet becomes active only while ActiveSheetIndex is
        /// -1. Defined names are assigned after the loop, once every sheet exists, and the "frc"
        /// custom property is removed from the validations last.
        /// </summary>
        private static void ReadSheets(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            workbook.Worksheets2.Clear();
            workbook.ActiveWorksheet2 = null;
            foreach (SheetInfo sheetInfo in data.Sheets)
            {
                Worksheet2 sheet = new Worksheet2();
                workbook.Worksheets2.Add(sheet);
                sheet.SetName(sheetInfo.Name);
                sheet.UsedRangeCount = sheetInfo.UsedRangeCount;
                sheet.Visible = Visibility.Visible;
                // The sheet view keeps its tabSelected flag in ShowZeroValues, as SheetViewReader.2.cs reads it.
                sheet.SheetView.ShowZeroValues = sheetInfo.IsSelected;
                if (Enum.TryParse<Visibility>(sheetInfo.State, true, out Visibility visibility))
                {
                    sheet.Visible = visibility;
                }
                // The sheet part is read, then its pivot table relationships; the filter mode is
                // applied after both.
                string partPath = GetSheetPartPath(data, sheetInfo, out string sheetName);
                WorksheetLoader loader = new WorksheetLoader(sheet, data, sheetName);
                WritePart(package, loader, partPath);
                ReadSheetRelationships(workbook, sheet, package, loader, data);
                // Count - 1 is the index of the sheet just added.
                if (workbook.Views.ActiveSheetIndex == -1 && sheetInfo.IsSelected)
                {
                    workbook.Views.ActiveSheetIndex = workbook.Worksheets2.Count - 1;
                }
                sheet.ApplyFilterMode();
            }
            // The active sheet is chosen and the selection saved only once all sheets exist.
            WorkbookLoader.SelectActiveSheet(workbook);
            workbook.SaveSheetSelection();
            if (data.DefinedNames != null && data.DefinedNames.Count > 0)
            {
                WorkbookLoader.AssignDefinedNames(workbook, data.DefinedNames);
            }
            workbook.Validations.CustomProperties.Remove("frc");
        }

        /// <summary>
        /// Maps a sheet's relationship target to its JSON part. For target "worksheets/sheet2.xml",
        /// start is 11 and the last '.' is at 17, so sheetName is "sheet2" and the path is
        /// "sheets/sheet2.json". The relationship id must be in data.Relationships, and the target
        /// needs a '.' after its last '/'.
        /// </summary>
        private static string GetSheetPartPath(LoadOptions data, SheetInfo sheetInfo, out string sheetName)
        {
            string path = data.Relationships[sheetInfo.RelationshipId].Target;
            int start = path.LastIndexOf('/') + 1;
            int length = path.LastIndexOf('.') - start;
            sheetName = path.Substring(start, length);
            path = "sheets/" + sheetName + ".json";
            return path;
        }

        /// <summary>
        /// Reads every workbook relationship whose Type contains "slicerCache" (an ordinal,
        /// case-sensitive match), using the target's file name without extension under
        /// "slicerCaches/"; each part gets a new reader.
        /// </summary>
        private static void ReadSlicerCaches(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<string, Relationship> item in data.Relationships)
            {
                Relationship relationship = item.Value;
                if (relationship.Type.Contains("slicerCache"))
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "slicerCaches/" + path.Substring(start, length) + ".json";
                    SlicerCacheReader reader = new SlicerCacheReader(workbook);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Same scheme as ReadSlicerCaches, for types containing "timelineCache" and the
        /// "timelineCaches/" folder.
        /// </summary>
        private static void ReadTimelineCaches(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<string, Relationship> item in data.Relationships)
            {
                Relationship relationship = item.Value;
                if (relationship.Type.Contains("timelineCache"))
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "timelineCaches/" + path.Substring(start, length) + ".json";
                    TimelineCacheReader reader = new TimelineCacheReader(workbook);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// For each sheet's table relationships, the target's file name without extension is read
        /// from "tables/"; for example "../tables/table1.xml" reads "tables/table1.json" with a
        /// reader bound to that sheet.
        /// </summary>
        private static void ReadTables(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.TableRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "tables/" + path.Substring(start, length) + ".json";
                    TableReader reader = new TableReader(sheet, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Per-sheet slicer parts are read from "slicers/" with the same name rule, each with a
        /// reader bound to its sheet.
        /// </summary>
        private static void ReadSlicers(IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.SlicerRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "slicers/" + path.Substring(start, length) + ".json";
                    SlicerReader reader = new SlicerReader(sheet);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Per-sheet timeline parts, read from "timelines/" with the same name rule.
        /// </summary>
        private static void ReadTimelines(IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.TimelineRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "timelines/" + path.Substring(start, length) + ".json";
                    TimelineReader reader = new TimelineReader(sheet);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Per-sheet drawing parts, read from "drawings/"; ReadCharts, ReadChartExs and
        /// ReadDataCharts run after this in LoadWorkbook.
        /// </summary>
        private static void ReadDrawings(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.DrawingRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "drawings/" + path.Substring(start, length) + ".json";
                    DrawingPartReader reader = new DrawingPartReader(sheet, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// VML parts are looked up under the same "drawings/" folder as the parts in ReadDrawings,
        /// so the two kinds reach distinct entries only when their file names differ.
        /// </summary>
        private static void ReadVmlDrawings(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.VmlDrawingRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "drawings/" + path.Substring(start, length) + ".json";
                    VmlDrawingReader reader = new VmlDrawingReader(sheet, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Runs only when the context already holds a person list; the part path is fixed.
        /// </summary>
        private static void ReadPersonList(IPackage package, LoadOptions data)
        {
            if (data.PersonList != null)
            {
                string path = "personList.json";
                PersonListReader2 reader = new PersonListReader2(data.Workbook, data);
                WritePart(package, reader, path);
            }
        }

        /// <summary>
        /// Comment parts have no folder prefix: "../comments1.xml" gives start 3 and length 9, so
        /// the part read is "comments1.json" at the package root.
        /// </summary>
        private static void ReadComments(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.CommentRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = path.Substring(start, length) + ".json";
                    CommentsReader reader = new CommentsReader(sheet, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Threaded comment parts also resolve to a root-level "&lt;name&gt;.json".
        /// </summary>
        private static void ReadThreadedComments(IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<Worksheet2, List<Relationship>> item in data.ThreadedCommentRelationships)
            {
                Worksheet2 sheet = item.Key;
                foreach (Relationship relationship in item.Value)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = path.Substring(start, length) + ".json";
                    ThreadedCommentsReader reader = new ThreadedCommentsReader(sheet, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Each chart object with a relationship is read from "charts/&lt;name&gt;.json"; entries
        /// with a null relationship are skipped.
        /// </summary>
        private static void ReadCharts(SpreadsheetDocument workbook, IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<GraphicData, Relationship> item in data.ChartRelationships)
            {
                GraphicData chart = item.Key;
                Relationship relationship = item.Value;
                if (relationship != null)
                {
                    string path = relationship.Target;
                    int start = path.LastIndexOf('/') + 1;
                    int length = path.LastIndexOf('.') - start;
                    path = "charts/" + path.Substring(start, length) + ".json";
                    ChartReader reader = new ChartReader(chart, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Unlike ReadCharts, the path comes from JsonHelper.ToJsonPartPath with the "charts/"
        /// folder.
        /// </summary>
        private static void ReadChartExs(IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<GraphicData, Relationship> item in data.ChartExRelationships)
            {
                GraphicData chart = item.Key;
                Relationship relationship = item.Value;
                if (relationship != null)
                {
                    string path = relationship.Target;
                    path = JsonHelper.ToJsonPartPath(path, "charts/");
                    ChartExReader reader = new ChartExReader(chart, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// Data chart parts are found through JsonHelper.ToJsonPartPath under "dataCharts/"; null
        /// relationships are skipped.
        /// </summary>
        private static void ReadDataCharts(IPackage package, LoadOptions data)
        {
            foreach (KeyValuePair<GraphicData, Relationship> item in data.DataChartRelationships)
            {
                GraphicData chart = item.Key;
                Relationship relationship = item.Value;
                if (relationship != null)
                {
                    string path = relationship.Target;
                    path = JsonHelper.ToJsonPartPath(path, "dataCharts/");
                    Reader.JsonStreamReader reader = new Reader.JsonStreamReader(chart, data);
                    WritePart(package, reader, path);
                }
            }
        }

        /// <summary>
        /// One pivot table reader serves all of this sheet's pivot table parts. Only relationships
        /// whose Type equals the OOXML pivot table relationship type exactly are read, and only
        /// when styles are included; the loader's other relationships are ignored here.
        /// </summary>
        private static void ReadSheetRelationships(SpreadsheetDocument workbook, Worksheet2 sheet, IPackage package, WorksheetLoader loader, LoadOptions data)
        {
            PivotTableDefinitionReader reader = new PivotTableDefinitionReader(workbook, sheet, loader.Context.PivotCacheIndexMap, data);
            foreach (Relationship relationship in loader.Relationships)
            {
                string path = null;
                if (relationship.Type == "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotTable" && data.OpenOptions.IncludeStyles)
                {
                    path = JsonHelper.ToJsonPartPath(relationship.Target, "pivotTables/");
                    WritePart(package, reader, path);
                }
            }
        }

        #region DocumentProperties

        /// <summary>
        /// A missing property part leaves the workbook's properties as they were, since WritePart
        /// does nothing for it.
        /// </summary>
        private static void ReadDocumentProps(SpreadsheetDocument workbook, IPackage package)
        {
            WritePart(package, new DocPropsAppReader(workbook), "docProps/docPropsApp.json");
            WritePart(package, new DocPropsCoreReader(workbook), "docProps/docPropsCore.json");
            WritePart(package, new DocPropsCustomReader(workbook), "docProps/docPropsCustom.json");
        }
        #endregion

        #region PackageReader
        /// <summary>
        /// Looks up the exact path; when no entry exists, the writer is not called, which is how
        /// every optional part is skipped.
        /// </summary>
        internal static void WritePart(IPackage package, IPartWriter writer, String path)
        {
            var item = package.GetEntry(path);
            if (item != null)
            {
                writer.Read(item.Open());
            }
        }

        /// <summary>
        /// Cuts one JSON object into package entries. Each property of the root object is
        /// dispatched by name: names in requiredMap are folders whose child properties become
        /// "&lt;folder&gt;/&lt;child&gt;.json", "media" children are decoded from base64,
        /// "attachments" has its own reader, and any other property becomes "&lt;name&gt;.json", so
        /// "workbook" yields the "workbook.json" that LoadWorkbook reads first.
        /// </summary>
        internal static IPackage OpenPackage(MemoryStream allData)
        {
            HashSet<string> requiredMap = new HashSet<string>()
            {
                "sheets",
                "tables",
                "pivotTables",
                "pivotCache",
                "docProps",
                "slicerCaches",
                "slicers",
                "drawings",
                "charts",
                "richdata",
                "ctrlProps"
            };
            // GetBuffer hands over the stream's own array, which can be longer than the data; the
            // parser below is limited to Length bytes.
            MemoryPackage package = new MemoryPackage(allData.GetBuffer());

            var bytes = allData.GetBuffer();
            Utf8JsonReader reader = new Utf8JsonReader(bytes.AsSpan(0, (int)allData.Length));

            while (reader.Read())
            {
                // Depth 1 means a property of the root object; deeper properties are handled
                // inside the helpers or skipped along with their parent.
                if ((reader.TokenType == JsonTokenType.PropertyName) &&
                    (reader.CurrentDepth == 1))
                {
                    var itemName = reader.GetString();
                    if (requiredMap.Contains(itemName))
                    {
                        ReadItem_nonZeroDepth(itemName, ref reader, package);
                    }
                    else if (itemName == "media")
                    {
                        ReadMedia_nonZeroDepth(itemName, ref reader, package);
                    }
                    else if (itemName == "attachments")
                    {
                        ReadAttachment_nonZeroDepth(itemName, ref reader, package);
                    }
                    else
                    {
                        // Skip moves past the whole value, so the slice covers the bytes from the
                        // end of the name to the end of its value.
                        var startPos = reader.BytesConsumed;
                        reader.Skip();
                        var endPos = reader.BytesConsumed;
                        package.AddSlice(itemName + ".json", (int)startPos, (int)(endPos - startPos));
                    }
                }
            }

            return package;
        }
        /// <summary>
        /// Builds attachment entries; a non-object value is skipped. Within the object, a string
        /// value becomes "attachments/&lt;name&gt;"; an object value is scanned for inner
        /// properties, and each one's "dataUrl" string is decoded and stored as
        /// "attachments/&lt;name&gt;/&lt;inner&gt;". For example
        /// {"report":{"v1":{"dataUrl":"..."}}} adds "attachments/report/v1" when the data URL
        /// decodes. Other value kinds add nothing.
        /// </summary>
        private static void ReadAttachment_nonZeroDepth(string itemName, ref Utf8JsonReader reader, MemoryPackage pkg)
        {
            reader.Read();
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                reader.Skip();
            }
            else
            {
                // The start and end tokens of an object share one depth, so the loop ends at this
                // object's own EndObject and not at a nested one.
                var objDepth = reader.CurrentDepth;
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == objDepth)
                    {
                        break;
                    }
                    if (reader.TokenType == JsonTokenType.PropertyName)
                    {
                        var attachmentName = reader.GetString();
                        reader.Read();
                        if (reader.TokenType == JsonTokenType.String)
                        {
                            // JSON文字列の場合、base64文字列のままdataに格納する
                            var data = Encoding.UTF8.GetBytes(reader.GetString());

                            //base64データをファイル名でPackageItemにAddする
                            pkg.AddBytes(itemName + "/" + attachmentName, data, 0, data.Length);
                        }
                        else if (reader.TokenType == JsonTokenType.StartObject)
                        {
                            var subObjDepth = reader.CurrentDepth;
                            while (reader.Read())
                            {
                                if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == subObjDepth)
                                {
                                    break;
                                }
                                if (reader.TokenType == JsonTokenType.PropertyName)
                                {
                                    var name = reader.GetString();
                                    byte[] data = null;
                                    // Taken at the inner name, which has the same depth as the
                                    // start and end of its object value, so the scan stops at that
                                    // object's end.
                                    var attachmentObjDepth = reader.CurrentDepth;
                                    while (reader.Read())
                                    {
                                        if (reader.TokenType == JsonTokenType.EndObject && reader.CurrentDepth == attachmentObjDepth)
                                        {
                                            break;
                                        }
                                        else if (reader.TokenType == JsonTokenType.PropertyName && "dataUrl" == reader.GetString())
                                        {
                                            reader.Read();
                                            // A data URL that is empty, has no "base64," marker or
                                            // does not decode gives null, and no entry is added.
                                            data = Base64StringToByteArray(reader.GetString());
                                            if (data != null)
                                            {
                                                pkg.AddBytes(
                                                    $"{itemName}/{attachmentName}/{name}",
                                                    data, 0, data.Length);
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
        /// Returns the decoded bytes after the first "base64," marker, found ignoring case; null,
        /// empty text, a missing marker or invalid base64 all give null instead of an exception.
        /// </summary>
        private static byte[] Base64StringToByteArray(string v)
        {
            if (String.IsNullOrEmpty(v))
            {
                return null;
            }

            int pos = v.IndexOf("base64,", StringComparison.OrdinalIgnoreCase);
            if (pos < 0)
            {
                return null;
            }
            int start = pos + "base64,".Length;
            try
            {
                return Convert.FromBase64String(v.Substring(start));
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// Turns each child property of a folder object into a slice named
        /// "&lt;folder&gt;/&lt;child&gt;.json", so "sheets": {"sheet1": {...}} yields
        /// "sheets/sheet1.json", the path GetSheetPartPath builds. A non-object value is skipped
        /// and adds nothing.
        /// </summary>
        private static void ReadItem_nonZeroDepth(string itemName, ref Utf8JsonReader reader, MemoryPackage pkg)
        {
            reader.Read();
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                reader.Skip();
                return;
            }
            // The loop ends when the reader reaches the folder's EndObject at depth 1, leaving the
            // caller's loop to continue with the next root property.
            while (reader.Read() && reader.CurrentDepth > 1)
            {
                // Only depth-2 names are children; Skip consumes each child's value, so deeper
                // names are never seen here.
                if (reader.TokenType == JsonTokenType.PropertyName && reader.CurrentDepth == 2)
                {
                    var name = reader.GetString();

                    var startPos = reader.BytesConsumed;
                    reader.Skip();
                    var endPos = reader.BytesConsumed;
                    pkg.AddSlice(itemName + "/" + name + ".json", (int)startPos, (int)(endPos - startPos));
                }
            }
        }

        /// <summary>
        /// Each depth-2 property with a string value is decoded from base64 into an entry
        /// "media/&lt;name&gt;", with no ".json" suffix. Convert.FromBase64String throws
        /// FormatException on invalid text, unlike Base64StringToByteArray. Non-string values add
        /// nothing.
        /// </summary>
        private static void ReadMedia_nonZeroDepth(string itemName, ref Utf8JsonReader reader, MemoryPackage pkg)
        {
            reader.Read();
            if (reader.TokenType != JsonTokenType.StartObject)
            {
                reader.Skip();
                return;
            }
            while (reader.Read() && reader.CurrentDepth > 1)
            {
                if (reader.TokenType == JsonTokenType.PropertyName && reader.CurrentDepth == 2)
                {
                    var name = reader.GetString();
                    reader.Read();
                    if (reader.TokenType == JsonTokenType.String)
                    {
                        var data = Convert.FromBase64String(reader.GetString());
                        //base64データをファイル名でPackageItemにAddする
                        pkg.AddBytes(itemName + "/" + name, data, 0, data.Length);
                    }
                }
            }
        }
        #endregion

    }
}
