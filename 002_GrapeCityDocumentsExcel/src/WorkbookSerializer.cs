/*
 * Writes a workbook into a package created on a stream by calling a long, fixed sequence of part
 * writers from WriteParts. Before the writers run, pivot tables with calculated items are
 * regrouped, an optional temporary-sheet state is saved, and the workbook's rich value table is
 * swapped for an empty one. Unless options.t is set, PrepareCheckboxes sets the checkbox control
 * id on formats used by cells, rows and columns that carry checkbox styles, and records its
 * changes in a CheckboxState. After the last writer, RestoreCheckboxes clears those settings, and
 * the saved sheet state is put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    class WorkbookSerializer
    {
        /// <summary>
        /// Holds what RestoreCheckboxes needs to undo PrepareCheckboxes. RowRanges keeps one ahn()
        /// snapshot per worksheet in workbook.al order. PrimaryCells keeps the format indexes
        /// returned by CloneFormatWithControl. SecondaryCells keeps the existing axis formats whose
        /// u was set in place.
        /// </summary>
        class CheckboxState
        {
            public List<IntervalSet<int>> RowRanges;
            public HashSet<int> PrimaryCells;
            public HashSet<int> SecondaryCells;
        }
        public static WorkbookPackage CurrentPackage
        {
            get
            {
                return ApplicationContext.d.q as WorkbookPackage;
            }
        }
        public static void Save(Workbook2 workbook, System.IO.Stream stream, bool withTemporarySheet, WriteOptions options, SaveFileFormat format)
        {
            // PackageFileMode.Create starts a new package. The using block disposes it after
            // WriteParts returns or throws.
            using (OutputPackage package = WorkbookSerializer.CurrentPackage.a(stream, PackageFileMode.Create, true))
            {
                WorkbookSerializer.WriteParts(package, workbook, withTemporarySheet, options, format);
            }
        }
        /// <summary>
        /// Order matters where values are passed along. drawingRelations feeds
        /// ExternalDataWriter.qt and ImageWriter.b. externalData feeds three later writers, and so
        /// does styleIndex from StyleIndexWriter.a. isMacroEnabled is true only for Xlsm.
        /// </summary>
        public static void WriteParts(OutputPackage package, Workbook2 workbook, bool withTemporarySheet, WriteOptions options, SaveFileFormat format)
        {
            bool isMacroEnabled = format == SaveFileFormat.Xlsm;
            foreach (Worksheet worksheet in workbook.al)
            {
                // Hyperlinks is cast to PivotTableManager to reach the pivot tables, and only
                // those with calculated items are regrouped.
                foreach (PivotTableModel pivotTable in ((PivotTableManager)worksheet.Hyperlinks).Tables)
                {
                    if (pivotTable.HasCalculated)
                    {
                        pivotTable.RebuildGroups();
                    }
                }
            }
            workbook.am();
            var activeSheet = null as Worksheet;
            var selectedNames = null as HashSet<string>;
            // The active sheet and the selected names are kept before asc(false), so the end of
            // this method can put them back.
            if (withTemporarySheet)
            {
                activeSheet = workbook.an;
                selectedNames = workbook.yd;
                workbook.asc(false);
            }
            // The current rich value table is held aside and replaced by an empty one while the
            // writers run. The old table goes to WorkbookViewWriter.a, and kn.u is set to null
            // after the last writer.
            RichValueTable richValues = workbook.kn.u;
            workbook.kn.u = new RichValueTable();
            PackageRelationshipsWriter.WriteRootRelationships(package, workbook);
            var drawingRelations = DrawingRelationsResolver.a(package, workbook);
            var externalData = ExternalDataWriter.qt(package, workbook, drawingRelations);
            // workbook.mx exists only while the next four calls run. Its count then feeds
            // hasSharedStrings, and it is set back to null.
            workbook.mx = new Dictionary<string, int>();
            // Prepared after the drawing and external data writers, but before the image, name and
            // string writers and everything after them. It is null when options.t is set or when
            // no checkbox change was made, and RestoreCheckboxes then does nothing.
            CheckboxState checkboxState = options.t ? null : WorkbookSerializer.PrepareCheckboxes(workbook);
            ImageWriter.b(package, workbook, options, drawingRelations);
            NamedRangeWriter.a(package, workbook);
            SharedStringsWriter.WriteSharedStrings(package, workbook);

            // True when workbook.ai.p plus the entries in mx is above zero: 0 + 2 gives true, 0 +
            // 0 gives false.
            var hasSharedStrings = workbook.ai.p + workbook.mx.Count > 0;
            workbook.mx = null;
            ConditionalFormatWriter.a(package, workbook, options);
            ColorXmlWriter.a(package, workbook, options);
            WorkbookViewWriter.a(workbook, richValues);
            var styleIndex = StyleIndexWriter.a(workbook);
            WorkbookPropsWriter.a(package, workbook, isMacroEnabled, hasSharedStrings, styleIndex);
            PivotCacheWriter.b(package, workbook, isMacroEnabled);
            ColumnWriter.a(package, workbook.kr.sz.vp);
            RowWriter.a(package, workbook.kr.sz.vp);
            var fontMap = SharedStringWriter.c(package, workbook);
            ThemeColorWriter.a(package, workbook);
            FontWriter.a(package, workbook, fontMap);
            SheetViewWriter.b(package, workbook);
            SheetViewWriter.a(package, workbook);
            SheetViewWriter.s(package, workbook);
            SheetViewWriter.t(package, workbook);
            SheetViewWriter.v(package, workbook);
            SheetViewWriter.u(package, workbook);
            MergeWriter.a(package, workbook);
            FormulaWriter.a(package, workbook);
            DataValidationWriter.a(package, workbook);
            CommentWriter.a(package, workbook);
            PrinterSettingsWriter.WritePrinterSettings(package, workbook);
            ProtectionWriter.a(package, workbook);
            ProtectionWriter.f(package, workbook);
            PageSetupWriter.a(package, workbook);
            PageSetupWriter.c(package, workbook);
            WorkbookSerializer.WriteCustomProperties(package, workbook);
            PropertyWriter.a(package, workbook, externalData);
            PivotCacheWriter.a(package, workbook, isMacroEnabled);
            ChartSheetWriter.a(package, workbook);
            StyleIndexWriter.b(package, workbook, externalData, styleIndex);
            ImageRelWriter.a(package, workbook);
            PackageRelWriter.a(package, workbook, format, hasSharedStrings, externalData, styleIndex);
            // Runs after every part writer, so all of them see the checkbox control ids set by
            // PrepareCheckboxes.
            WorkbookSerializer.RestoreCheckboxes(workbook, checkboxState);
            CacheFlushWriter.e();
            workbook.kn.u = null;
            if (withTemporarySheet)
            {
                workbook.an = activeSheet;
                workbook.yd.Clear();
                foreach (string name in selectedNames)
                {
                    workbook.yd.Add(name);
                }
                workbook.al.RemoveAt(workbook.al.Count - 1);
            }
        }
        /// <summary>
        /// index runs across all worksheets, so parts are numbered from 1 without gaps. A first
        /// sheet with two properties and a second with one give xl/customProperty1.bin,
        /// customProperty2.bin and customProperty3.bin. Only the byte values are written; the
        /// string keys are not stored in any part.
        /// </summary>
        static void WriteCustomProperties(OutputPackage package, Workbook2 workbook)
        {
            int index = 1;
            foreach (var worksheet in workbook.j(false))
            {
                foreach (KeyValuePair<string, byte[]> property in worksheet.ofc)
                {
                    // The writer is flushed before the using block disposes the part stream, so no
                    // bytes are left in its buffer.
                    using (var stream = package.g("xl/customProperty" + index++.ToString() + ".bin").b())
                    {
                        var writer = new System.IO.BinaryWriter(stream);
                        writer.Write(property.Value);
                        writer.Flush();
                    }
                }
            }
        }
        /// <summary>
        /// Works in two passes. The first pass returns null, with nothing changed, when the style
        /// sheet has no format records or when no worksheet has a cell, row or column style with bh
        /// "5". The second pass records each worksheet's ahn() snapshot and sets checkbox control
        /// ids through ApplyCellCheckboxes and ApplyAxisCheckboxes. One clones map is shared across
        /// all sheets, so each source format is turned into a new one only once.
        /// </summary>
        static CheckboxState PrepareCheckboxes(Workbook2 workbook)
        {
            ExtendedStyleSheet styleSheet = (ExtendedStyleSheet)workbook.kr.sy;
            if (styleSheet.um == null)
            {
                return null;
            }

            // found ends the cell, row and column scans and the worksheet loop at the first match.
            bool found = false;
            foreach (var worksheet in workbook.al)
            {
                IntervalSet<int> cellStyles = worksheet.CellFormats.e.c;
                if (cellStyles != null && !cellStyles.l)
                {
                    foreach (var item in cellStyles.ay())
                    {
                        var style = worksheet.CellFormats.e.a(item.Key);
                        if (style != null && style.bh == "5")
                        {
                            found = true;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    IntervalSet<int> rowStyles = worksheet.CellFormats.f.c;
                    if (rowStyles != null && !rowStyles.l)
                    {
                        foreach (var item in rowStyles.ay())
                        {
                            var style = worksheet.CellFormats.f.a(item.Key);
                            if (style != null && style.bh == "5")
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }
                if (!found)
                {
                    IntervalSet<int> columnStyles = worksheet.CellFormats.g.c;
                    if (columnStyles != null && !columnStyles.l)
                    {
                        foreach (var item in columnStyles.ay())
                        {
                            var style = worksheet.CellFormats.g.a(item.Key);
                            if (style != null && style.bh == "5")
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                }
                if (found)
                {
                    break;
                }
            }
            if (!found)
            {
                return null;
            }

            // The checkbox control id is fetched from the style sheet once, and the same id is set
            // on every format produced or changed below.
            int checkboxControl = styleSheet.at(CellControlType.Checkbox);
            Dictionary<int, int> clones = new Dictionary<int, int>();
            HashSet<int> clonedFormats = new HashSet<int>();
            HashSet<int> changedFormats = new HashSet<int>();
            List<IntervalSet<int>> rowRanges = new List<IntervalSet<int>>();
            foreach (Worksheet worksheet in workbook.al)
            {
                // The snapshot is taken before any format change on this sheet. RestoreCheckboxes
                // hands it back to this sheet's table by position.
                rowRanges.Add(worksheet.Tables.ahn());
                IntervalSet<int> cellStyles = worksheet.CellFormats.e.c;
                if (cellStyles != null && !cellStyles.l)
                {
                    ApplyCellCheckboxes(worksheet, cellStyles, styleSheet, checkboxControl, clones, clonedFormats);
                }
                IntervalSet<int> rowStyles = worksheet.CellFormats.f.c;
                if (rowStyles != null && !rowStyles.l)
                {
                    ApplyAxisCheckboxes(worksheet, rowStyles, true, styleSheet, checkboxControl, clones, clonedFormats, changedFormats);
                }
                IntervalSet<int> columnStyles = worksheet.CellFormats.g.c;
                if (columnStyles != null && !columnStyles.l)
                {
                    ApplyAxisCheckboxes(worksheet, columnStyles, false, styleSheet, checkboxControl, clones, clonedFormats, changedFormats);
                }
            }
            // All three collections are empty only when no cell table write and no format change
            // happened, so the snapshots need not be kept.
            if (clonedFormats.Count == 0 && clones.Count == 0 && changedFormats.Count == 0)
            {
                return null;
            }
            // au is called once after all changes here, and again at the end of RestoreCheckboxes.
            styleSheet.au();
            return new CheckboxState
            {
                RowRanges = rowRanges,
                PrimaryCells = clonedFormats,
                SecondaryCells = changedFormats
            };
        }
        /// <summary>
        /// For each style entry with bh "5", walks the rectangle of pair.Value.k, rows g to g+i-1
        /// and columns h to h+j-1, and checks each cell's own style again. A cell whose format
        /// lacks t gets the index from CloneFormatWithControl, made once per source index through
        /// clones: two cells on format 7 both move to the same new index. Cells whose format
        /// already has t keep it.
        /// </summary>
        static void ApplyCellCheckboxes(Worksheet worksheet, IntervalSet<int> styles, ExtendedStyleSheet styleSheet, int checkboxControl, Dictionary<int, int> clones, HashSet<int> clonedFormats)
        {
            CellStyleTable cellTable = (CellStyleTable)worksheet.Tables;
            foreach (var pair in styles.ay())
            {
                var style = worksheet.CellFormats.e.a(pair.Key);
                if (style != null && !(style.bh != "5"))
                {
                    var range = pair.Value.k;
                    for (int row = range.g; row < range.g + range.i; row++)
                    {
                        for (int column = range.h; column < range.h + range.j; column++)
                        {
                            var cellStyle = worksheet.CellFormats.e.c(row, column);
                            if (cellStyle != null && !(cellStyle.bh != "5"))
                            {
                                int formatIndex = cellTable.anu(row, column);
                                if (!styleSheet.um[formatIndex].t)
                                {
                                    int value;
                                    if (!clones.TryGetValue(formatIndex, out value))
                                    {
                                        value = WorkbookSerializer.CloneFormatWithControl(styleSheet, formatIndex, checkboxControl);
                                        clones[formatIndex] = value;
                                        clonedFormats.Add(value);
                                    }
                                    cellTable.y(row, column, value);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// For each row (isRow) or column style with bh "5", first marks every position covered by
        /// the axis format entries. It sets the checkbox control id in place on each entry's format
        /// that lacks t, and records that format in changedFormats. Positions in the styled range
        /// with no axis format instead get a whole-row or whole-column range on a format derived
        /// from format 0. That format is made once and cached under key 0 in clones.
        /// </summary>
        static void ApplyAxisCheckboxes(Worksheet worksheet, IntervalSet<int> styles, bool isRow, ExtendedStyleSheet styleSheet, int checkboxControl, Dictionary<int, int> clones, HashSet<int> clonedFormats, HashSet<int> changedFormats)
        {
            foreach (var pair in styles.ay())
            {
                var style = isRow ? worksheet.CellFormats.f.a(pair.Key) : worksheet.CellFormats.g.a(pair.Key);
                if (style != null && !(style.bh != "5"))
                {
                    var axisFormats = isRow ? worksheet.Tables.ane() : worksheet.Tables.@and();
                    var range = pair.Value.k;
                    var formatted = new HashSet<int>();
                    if (axisFormats != null)
                    {
                        foreach (var entry in axisFormats)
                        {
                            for (int i = entry.jbr; i < entry.jbr + entry.d; i++)
                            {
                                formatted.Add(i);
                            }
                            int formatIndex = entry.jbt;
                            if (!styleSheet.um[formatIndex].t)
                            {
                                styleSheet.um[formatIndex].u = checkboxControl;
                                changedFormats.Add(formatIndex);
                            }
                        }
                    }
                    // range.g and range.i give start and count for rows, and h and j for columns,
                    // matching the loops in ApplyCellCheckboxes.
                    int start = isRow ? range.g : range.h;
                    int count = isRow ? range.i : range.j;
                    bool hasUnformatted = false;
                    for (int k = start; k < start + count; k++)
                    {
                        if (!formatted.Contains(k))
                        {
                            hasUnformatted = true;
                            break;
                        }
                    }
                    if (hasUnformatted)
                    {
                        int defaultFormat;
                        if (!clones.TryGetValue(0, out defaultFormat))
                        {
                            defaultFormat = WorkbookSerializer.CloneFormatWithControl(styleSheet, 0, checkboxControl);
                            clones[0] = defaultFormat;
                        }
                        // The add sits outside the cache check; the HashSet keeps a single entry.
                        clonedFormats.Add(defaultFormat);
                        var cellTable = (CellStyleTable)worksheet.Tables;
                        IntervalSet<int> existing = null;
                        for (int l = start; l < start + count; l++)
                        {
                            if (!formatted.Contains(l))
                            {
                                CellRange axisRange;
                                if (isRow)
                                {
                                    axisRange = new CellRange(l, 0, 1, int.MaxValue);
                                }
                                else
                                {
                                    axisRange = new CellRange(0, l, int.MaxValue, 1);
                                }
                                // A copy of the table's current set is taken before this
                                // position's write, passed through ah with the axis range and then
                                // w, and kept when non-empty. Kept copies are merged into existing
                                // with z.
                                var current = cellTable.ahn();
                                if (current != null)
                                {
                                    var copy = current.au();
                                    copy.ah(axisRange);
                                    copy.w();
                                    if (!copy.l)
                                    {
                                        if (existing == null)
                                        {
                                            existing = copy;
                                        }
                                        else
                                        {
                                            existing.z(copy);
                                        }
                                    }
                                }
                                cellTable.aa(WorkbookSerializer.CreateRangeStyle(axisRange, defaultFormat));
                            }
                        }
                        // The merged copies are applied after all default-format writes, so theirs
                        // is the last write to the table for these rows or columns.
                        if (existing != null)
                        {
                            cellTable.aa(existing);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// A one-entry set that maps range to formatIndex, in the form cellTable.aa takes.
        /// </summary>
        static IntervalSet<int> CreateRangeStyle(CellRange range, int formatIndex)
        {
            IntervalSet<int> set = new IntervalSet<int>();
            set.ac(range, formatIndex);
            return set;
        }
        /// <summary>
        /// Sets u on the object returned by um[formatIndex].b() rather than on the record itself,
        /// then returns the index that x gives for it.
        /// </summary>
        static int CloneFormatWithControl(ExtendedStyleSheet styleSheet, int formatIndex, int control)
        {
            var format = styleSheet.um[formatIndex].b();
            format.u = control;
            return styleSheet.x(format);
        }
        /// <summary>
        /// Snapshots are handed back by worksheet position, bounded by both counts. Formats in
        /// PrimaryCells get u reset to -1 and p set true, while SecondaryCells formats only get u
        /// reset. Each change sits between y and z on its index, and au runs once at the end.
        /// </summary>
        static void RestoreCheckboxes(Workbook2 workbook, CheckboxState state)
        {
            if (state == null)
            {
                return;
            }
            for (int i = 0; i < workbook.al.Count && i < state.RowRanges.Count; i++)
            {
                ((CellStyleTable)workbook.al[i].Tables).z(state.RowRanges[i]);
            }
            ExtendedStyleSheet styleSheet = (ExtendedStyleSheet)workbook.kr.sy;
            if (state.PrimaryCells != null)
            {
                foreach (int formatIndex in state.PrimaryCells)
                {
                    styleSheet.y(formatIndex);
                    styleSheet.um[formatIndex].u = -1;
                    styleSheet.um[formatIndex].p = true;
                    styleSheet.z(formatIndex);
                }
            }
            if (state.SecondaryCells != null)
            {
                foreach (int formatIndex in state.SecondaryCells)
                {
                    styleSheet.y(formatIndex);
                    styleSheet.um[formatIndex].u = -1;
                    styleSheet.z(formatIndex);
                }
            }
            styleSheet.au();
        }
    }
}
