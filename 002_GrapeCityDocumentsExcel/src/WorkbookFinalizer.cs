/*
 * Runs a fixed sequence of steps over a package opened in read mode on a stream, with several
 * steps gated by option flags. While the steps run, workbook.mw is swapped for options.l. Two
 * steps are local. ResolveCellValues follows each cell value reference through blocks, records and
 * descriptors, and passes the descriptor's property list to one of three builders.
 * ApplyCheckboxStyles finds format records flagged t, adds one of two checkbox styles over the
 * cells, rows and columns that use them, and then resets those formats' u to -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    static class WorkbookFinalizer
    {
        /// <summary>
        /// The as cast gives null when ApplicationContext.d.q is not a WorkbookPackage.
        /// </summary>
        public static WorkbookPackage CurrentPackage
        {
            get
            {
                return ApplicationContext.d.q as WorkbookPackage;
            }
        }
        internal static void Save(Workbook2 workbook, System.IO.Stream stream, ImportOptions options, bool preserve)
        {
            // The package is opened in PackageFileMode.Read. The using block disposes it once
            // every step finishes or one of them throws.
            using (OutputPackage package = WorkbookFinalizer.CurrentPackage.a(stream, PackageFileMode.Read, true))
            {
                // options.l replaces workbook.mw only while the steps run. The finally block puts
                // the previous value back, even after an early return or an exception.
                var previousHandling = workbook.mw;
                workbook.mw = options.l;
                try
                {
                    // When RuntimeFlags.nzn.k is set, no step runs, but the finally block still
                    // restores workbook.mw.
                    if (RuntimeFlags.nzn.k)
                    {
                        return;
                    }
                    CellStorageWriter.a(package, stream, workbook);
                    if (options.r)
                    {
                        ThemeWriter.a(package, workbook.kr.sz);
                        DocumentPropsWriter.a(package, workbook.kr.sy, workbook.Culture);
                    }
                    RichDataLoader.LoadRichData(package, workbook);
                    DrawingWriter.a(package, workbook);
                    ChartWriter.a(package, workbook);
                    // Placed after the rich data, drawing and chart steps. It reads workbook.g and
                    // workbook.kn.u and returns without any change when either one is absent or
                    // empty.
                    WorkbookFinalizer.ResolveCellValues(workbook);
                    if (options.n)
                    {
                        SharedStringsReader.LoadSharedStrings(package, workbook.ai, workbook.aj, workbook.ak);
                    }
                    if (options.m)
                    {
                        PrintSettingsWriter.a(package, workbook, preserve);
                    }
                    PersonsPartReader.Read(package, workbook);
                    // Both collections start empty and are passed to SheetContentWriter.a. The
                    // same instances then go to ImageEmbedder.EmbedImages and
                    // ExternalLinkReader.LoadExternalLinks, each under its own option flag.
                    System.Collections.Generic.List<string> externalLinks =
                        new System.Collections.Generic.List<string>();
                    System.Collections.Generic.Dictionary<object, string> images =
                        new System.Collections.Generic.Dictionary<object, string>();
                    SheetContentWriter.a(package, workbook, options, externalLinks, images);
                    // Runs after SheetContentWriter.a. It reads each worksheet's format tables and
                    // the style sheet's format records.
                    ApplyCheckboxStyles(workbook);
                    if (options.m)
                    {
                        CustomXmlPartReader.LoadCustomXmlParts(package, workbook);
                        ConnectionsPartReader.LoadConnections(package, workbook);
                        ImageEmbedder.EmbedImages(package, workbook, images);
                        CellStorageWriter.b(package, workbook);
                    }
                    if (options.o)
                    {
                        ExternalLinkReader.LoadExternalLinks(package, workbook, externalLinks);
                        foreach (Worksheet worksheet in workbook.al)
                        {
                            worksheet.Drawings.ayp();
                        }
                    }
                    if (options.m)
                    {
                        DocumentPropertiesReader.LoadDocumentProperties(package, workbook);
                    }
                    if (!options.i && !workbook.dn.eg)
                    {
                        workbook.ash();
                    }
                }
                finally
                {
                    workbook.mw = previousHandling;
                }
            }
        }
        /// <summary>
        /// Builds workbook.g.g as a list parallel to workbook.g.f: one entry per reference, in the
        /// same order. An entry is null where no builder applies, so positions still line up. Each
        /// value is also passed to workbook.kn.db.g together with 1.
        /// </summary>
        static void ResolveCellValues(Workbook2 workbook)
        {
            if (workbook.g == null || workbook.g.f == null || workbook.g.f.Count == 0)
            {
                return;
            }
            if (workbook.kn == null || workbook.kn.u == null || workbook.kn.u.Cells == null)
            {
                return;
            }
            // RichValueReader.Create may return null. In that case processing ends and
            // workbook.g.g is left unchanged.
            RichValueReader reader = RichValueReader.Create(workbook.kn.u);
            if (reader == null)
            {
                return;
            }
            System.Collections.Generic.List<object> list = new System.Collections.Generic.List<object>();
            foreach (CellValueRef valueRef in workbook.g.f)
            {
                object value = ResolveCellValue(workbook, valueRef, reader);
                list.Add(value);
                workbook.kn.db.g(value, 1);
            }
            workbook.g.g = list;
        }
        /// <summary>
        /// Follows a chain of lookups. valueRef.a is a one-based index into workbook.g.d, so an a
        /// of 1 reads d[0]. valueRef.b picks an IndexHolder from that block, and the holder's
        /// Position picks the cell record. The record's DescriptorIndex then picks its descriptor.
        /// The descriptor name chooses the builder; an entry that is not a ValueBlock, or any other
        /// name, gives null.
        /// </summary>
        static object ResolveCellValue(Workbook2 workbook, CellValueRef valueRef, RichValueReader reader)
        {
            ValueBlock block = workbook.g.d[(int)valueRef.a - 1] as ValueBlock;
            if (block == null)
            {
                return null;
            }
            IndexHolder holder = block.c[valueRef.b];
            CellRecord record = workbook.kn.u.Cells[holder.Position];
            ValueDescriptor descriptor = workbook.kn.u.job[record.DescriptorIndex];
            if (descriptor.Name == "_error")
            {
                return CreateError(record, descriptor);
            }
            else if (descriptor.Name == "_webimage")
            {
                return CreateWebImage(record, descriptor);
            }
            else if (descriptor.Name == "_localImage")
            {
                return CreateLocalImage(record, descriptor);
            }
            return null;
        }
        /// <summary>
        /// Descriptor properties and record values are matched by position: the property at index i
        /// names record.Values[i]. Only three property names are read; the rest are skipped, and
        /// their fields keep their defaults.
        /// </summary>
        static object CreateLocalImage(CellRecord record, ValueDescriptor descriptor)
        {
            LocalImageValue image = new LocalImageValue();
            for (int index = 0; index < descriptor.Properties.Count; index++)
            {
                switch (descriptor.Properties[index].a)
                {
                    case "_rvRel:LocalImageIdentifier":
                        image.d = Convert.ToInt32(record.Values[index]);
                        break;
                    case "CalcOrigin":
                        image.e = Convert.ToInt32(record.Values[index]);
                        break;
                    case "Text":
                        image.f = record.Values[index];
                        break;
                }
            }
            return image;
        }
        /// <summary>
        /// Uses the same positional matching as CreateLocalImage, over five property names.
        /// ComputedImage goes through FormulaDecoder.ae instead of a numeric conversion.
        /// </summary>
        static object CreateWebImage(CellRecord record, ValueDescriptor descriptor)
        {
            WebImageValue image = new WebImageValue();
            for (int index = 0; index < descriptor.Properties.Count; index++)
            {
                switch (descriptor.Properties[index].a)
                {
                    case "WebImageIdentifier":
                        image.i = Convert.ToInt32(record.Values[index]);
                        break;
                    case "CalcOrigin":
                        image.j = Convert.ToInt32(record.Values[index]);
                        break;
                    case "ComputedImage":
                        image.k = FormulaDecoder.ae(record.Values[index]);
                        break;
                    case "ImageSizing":
                        image.l = Convert.ToInt32(record.Values[index]);
                        break;
                    case "Text":
                        image.o = record.Values[index];
                        break;
                }
            }
            return image;
        }
        /// <summary>
        /// Only the first errorType property is used. Its value selects one of five CalcError
        /// values: 8 Spill, 9 Connect, 10 Blocked, 13 Calc, 15 Busy. Any other value, or no
        /// errorType property at all, gives null.
        /// </summary>
        static object CreateError(CellRecord record, ValueDescriptor descriptor)
        {
            int errorIndex = -1;
            for (int index = 0; index < descriptor.Properties.Count; index++)
            {
                if (descriptor.Properties[index].a == "errorType")
                {
                    errorIndex = index;
                    break;
                }
            }
            if (errorIndex == -1)
            {
                return null;
            }
            if (record.Values[errorIndex] == "8")
            {
                return CalcError.Spill;
            }
            if (record.Values[errorIndex] == "13")
            {
                return CalcError.Calc;
            }
            if (record.Values[errorIndex] == "15")
            {
                return CalcError.Busy;
            }
            if (record.Values[errorIndex] == "10")
            {
                return CalcError.Blocked;
            }
            if (record.Values[errorIndex] == "9")
            {
                return CalcError.Connect;
            }
            return null;
        }
        /// <summary>
        /// Indexes of format records with t set are gathered first; if there are none, nothing
        /// changes. For each worksheet the same two styles are applied over three sources: cell
        /// formats from Tables.anc into CellFormats.e, row formats from Tables.ane into
        /// CellFormats.f, and column formats from Tables.and into CellFormats.g.
        /// </summary>
        static void ApplyCheckboxStyles(Workbook2 workbook)
        {
            DxfTable styles = workbook.kr.sy;
            CellFormatRecord[] formats = styles.um;
            if (formats == null)
            {
                return;
            }
            System.Collections.Generic.HashSet<int> checkboxFormats = new System.Collections.Generic.HashSet<int>();
            for (int i = 0; i < formats.Length; i++)
            {
                if (formats[i].t)
                {
                    checkboxFormats.Add(i);
                }
            }
            if (checkboxFormats.Count == 0)
            {
                return;
            }
            // firstStyle has af false and secondStyle has af true. AddCheckboxStyles chooses
            // between them range by range.
            var firstStyle = CreateCheckboxStyle(false);
            var secondStyle = CreateCheckboxStyle(true);
            foreach (Worksheet worksheet in workbook.al)
            {
                IntervalSet<int> cellFormats = worksheet.Tables.anc();
                if (cellFormats != null && !cellFormats.l)
                {
                    foreach (var pair in cellFormats.ay())
                    {
                        if (checkboxFormats.Contains(pair.Key))
                        {
                            AddCheckboxStyles(worksheet, pair.Value.ac(), worksheet.CellFormats.e, firstStyle, secondStyle);
                        }
                    }
                }
                AnchorCollection<int> rowFormats = worksheet.Tables.ane();
                if (rowFormats != null && rowFormats.h > 0)
                {
                    // Each matching row entry becomes CellRange(entry.jbr, 0, entry.d, 1). Column
                    // entries below swap the first pair and the second pair of arguments.
                    CellRange3 rowRanges = new CellRange3();
                    foreach (PositionEntry<int> entry in rowFormats)
                    {
                        if (checkboxFormats.Contains(entry.jbt))
                        {
                            rowRanges.o(new CellRange(entry.jbr, 0, entry.d, 1));
                        }
                    }
                    if (!rowRanges.j)
                    {
                        AddCheckboxStyles(worksheet, rowRanges.ac(), worksheet.CellFormats.f, firstStyle, secondStyle);
                    }
                }
                AnchorCollection<int> columnFormats = worksheet.Tables.@and();
                if (columnFormats != null && columnFormats.h > 0)
                {
                    CellRange3 columnRanges = new CellRange3();
                    foreach (PositionEntry<int> entry in columnFormats)
                    {
                        if (checkboxFormats.Contains(entry.jbt))
                        {
                            columnRanges.o(new CellRange(0, entry.jbr, 1, entry.d));
                        }
                    }
                    if (!columnRanges.j)
                    {
                        AddCheckboxStyles(worksheet, columnRanges.ac(), worksheet.CellFormats.g, firstStyle, secondStyle);
                    }
                }
            }
            // The cast requires workbook.kr.sy to be an ExtendedStyleSheet.
            ExtendedStyleSheet styleSheet = (ExtendedStyleSheet)styles;
            // Each flagged format's u is reset to -1 between y and z on the same index. This is
            // the same order RestoreCheckboxes uses in WorkbookSerializer.
            foreach (int formatIndex in checkboxFormats)
            {
                styleSheet.y(formatIndex);
                formats[formatIndex].u = -1;
                styleSheet.z(formatIndex);
            }
        }
        /// <summary>
        /// Both styles share bh "5", which WorkbookSerializer.PrepareCheckboxes tests to recognise
        /// checkbox styles. Only af differs, and it takes the value passed in.
        /// </summary>
        static GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle CreateCheckboxStyle(bool value)
        {
            return new GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle
            {
                bh = "5",
                ay = new GrapeCity.Documents.Excel.AutoIo.CellStyleExtension
                {
                    d = "auto"
                },
                ag = "modern",
                ah = "checkbox",
                ai = false,
                bi = false,
                af = value
            };
        }
        /// <summary>
        /// The ranges are turned into a list once because they are enumerated twice. Ranges chosen
        /// by SelectRanges get firstStyle. The rest of the input, with the selected areas taken out
        /// by Subtract, gets secondStyle. Either Add is skipped when its list is empty.
        /// </summary>
        static void AddCheckboxStyles(Worksheet worksheet, System.Collections.Generic.IEnumerable<CellRange> ranges, CommentIndex<GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle> styleIndex, GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle firstStyle, GrapeCity.Documents.Excel.AutoIo.Styles.CellStyle secondStyle)
        {
            List<CellRange> list = (ranges == null) ? null : ranges.ToList();
            if (list == null || list.Count == 0)
            {
                return;
            }
            List<CellRange> selected = SelectRanges(worksheet, list).ToList();
            if (selected.Count > 0)
            {
                styleIndex.Add(selected, firstStyle);
            }
            List<CellRange> remaining = Subtract(list, selected).ToList();
            if (remaining.Count > 0)
            {
                styleIndex.Add(remaining, secondStyle);
            }
        }
        /// <summary>
        /// Starts from the set given by worksheet.Pivots.s().av() and adds the ranges that
        /// HiddenFlags.e.d yields for the input. It then calls p with the input as a range set
        /// before returning the result's ranges.
        /// </summary>
        static IEnumerable<CellRange> SelectRanges(Worksheet worksheet, IEnumerable<CellRange> ranges)
        {
            CellRange3 result = worksheet.Pivots.s().av();
            foreach (CellRange range in worksheet.HiddenFlags.e.d(ranges, true))
            {
                result.o(range);
            }
            result.p(ToRangeSet(ranges));
            return result.ac();
        }
        static IEnumerable<CellRange> Subtract(IEnumerable<CellRange> ranges, IEnumerable<CellRange> removed)
        {
            CellRange3 result = ToRangeSet(ranges);
            foreach (CellRange range in removed)
            {
                result.u(range);
            }
            return result.ac();
        }
        static CellRange3 ToRangeSet(IEnumerable<CellRange> ranges)
        {
            CellRange3 result = new CellRange3();
            foreach (CellRange range in ranges)
            {
                result.o(range);
            }
            return result;
        }
    }
}
