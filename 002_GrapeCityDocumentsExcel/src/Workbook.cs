/*
 * Serializes a workbook's top-level settings and the entries that point at its other parts, using
 * a tree of ExcelPartBase nodes that each override one Write method. The WorkbookPart constructor
 * builds the child parts in a fixed order in oc, and puts a version part in d, which
 * WriteWorkbookSettings later walks. WriteRelationships numbers each relationship from one running
 * rId counter, in this order: sheets, external links, pivot caches, slicer caches, timeline
 * caches, theme, styles, shared strings, persons. ExternalReferencesPart, ExtensionListPart and
 * PivotCacheRefPart take their rIds from their own NextRelId counters instead, and those start at
 * zero unless assigned. Their ids therefore match those relationships only if each counter is set
 * to the right starting number before writing. Most settings are written only when they differ
 * from a fixed default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GrapeCity.Documents.Excel
{
#region WorkbookPart
    /// <summary>
    /// Represents the info in &lt;workbook>
    /// </summary>
    internal class WorkbookPart : ExcelPartBase, IIdSequence
    {
        /// <summary>
        /// Source of every value written; the Write methods read it when they run, not at
        /// construction.
        /// </summary>
        private Workbook2 workbook;
        /// <summary>
        /// Save settings also passed to DefinedNamesPart and ExtensionListPart;
        /// WriteWorkbookSettings reads w.IncludeStyles from it to decide whether background
        /// pictures are written.
        /// </summary>
        private readonly SaveOptions context;

        /// <summary>
        /// Backing field for NextRelId, set to 1 by the constructor.
        /// </summary>
        private int nextRelId;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkbookPart"/> class.
        /// </summary>
        /// <param name="workbook">the workbook</param>
        public WorkbookPart(Workbook2 workbook, SaveOptions context) : base("workbook")
        {
            this.workbook = workbook;
            this.context = context;
            this.NextRelId = 1;

            // Children are added in a fixed order, and the pivot cache list, when present, sits
            // between defined names and the extension list.
            this.oc.Add(new BookViewList(workbook));
            this.oc.Add(new SheetList(workbook));
            this.oc.Add(new CalcPropertiesPart(workbook));
            this.oc.Add(new ExternalReferencesPart(workbook));
            this.oc.Add(new DefinedNamesPart(workbook, context));
            // PivotCacheList is added only when ko is a TableManager with at least one filtered
            // table; otherwise there is no pivot cache child at all.
            if (workbook.ko is TableManager pt && pt.FilteredTables.Count > 0)
                this.oc.Add(new PivotCacheList(pt));

            this.oc.Add(new ExtensionListPart(workbook, context));
            // The version part goes into d rather than oc, and WriteWorkbookSettings walks d
            // first, so the version info comes out at the start of the settings block.
            base.d.Add(new DocumentVersionPart());
        }

        public override bool IsRoot { get { return true; } }

        /// <summary>
        /// Gets or sets starting index for the relationship ids in key store for workbook.
        /// </summary>
        public int NextRelId
        {
            get
            {
                return nextRelId;
            }
            set
            {
                nextRelId = value;
            }
        }


        /// <summary>
        /// Serialize the relationships of the workbook.
        /// </summary>
        /// <param name="writer">the writer</param>
        public override void WriteRelationships(XmlPartWriter writer)
        {
            // keyOffset is the running rId number for every relationship below, and fc numbers
            // only the sheet files. Both start at 1 and advance only for unlocked sheets, so
            // locked sheets leave no gap. With three sheets where the second is locked, the output
            // is rId1 to worksheets/sheet1 and then rId2 to worksheets/sheet2 for the third sheet.
            int keyOffset = 1;
            int fc = 1;
            foreach (var item in workbook.j(false))
            {
                if (!item.IsLocked)
                {
                    RelationshipWriter.a(writer, string.Concat("rId", keyOffset), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet", string.Concat("worksheets/sheet", fc.ToString(FormatContext.e), XmlNames.b), null);
                    fc += 1;
                    keyOffset += 1;
                }
            }

            // One external link per jj item, and its target file is named after its own rId. With
            // two unlocked sheets, the first link is rId3 pointing to externalLinks/rId3.xml.
            for (int i = 0; i < workbook.jj.Count; i++)
            {
                string rid = string.Concat("rId", keyOffset++);
                RelationshipWriter.a(writer, rid, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLink", $"externalLinks/{rid}.xml", null);
            }

            // Pivot, slicer and timeline cache files are numbered from 1 by loop index,
            // independent of rId. With two sheets and no external links, the first pivot cache is
            // rId3 pointing to pivotCache/pivotCacheDefinition1.xml.
            for (int i = 0; i < workbook.ko.FilteredTables.Count; i++)
                RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition", $"pivotCache/pivotCacheDefinition{i + 1}.xml", null);
            // Slicer caches and then timeline caches get consecutive rIds in this order;
            // ExtensionListPart emits its references in the same order.
            for (int i = 0; i < workbook.kp.qc.Count; i++)
                RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.microsoft.com/office/2007/relationships/slicerCache", $"slicerCaches/slicerCache{i + 1}.xml", null);
            for (int i = 0; i < workbook.kq.ql.Count; i++)
                RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.microsoft.com/office/2011/relationships/timelineCache", $"timelineCaches/timelineCache{i + 1}.xml", null);

            // Theme and styles relationships are written for every workbook, after all the counted
            // parts, so their rIds shift whenever any count above changes.
            RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme", @"theme/theme1.xml", null);
            RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles", @"styles.xml", null);
            // The shared strings relationship is added only when ai.p is positive.
            if (workbook.ai.p > 0)
                RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings", @"sharedStrings.xml", null);
            // The persons relationship needs ba to be non-null with at least one entry in ba.d.c;
            // because it comes last, it takes the highest rId.
            var sss = workbook.ba;
            if (sss is not null && sss.d.c.Count > 0)
            {
                RelationshipWriter.a(writer, string.Concat("rId", keyOffset++), "http://schemas.microsoft.com/office/2017/10/relationships/person", "persons/person.xml", null);
            }
        }

        /// <summary>
        /// Serialize the workbook settings.
        /// </summary>
        /// <param name="writer">the writer</param>
        public override void WriteWorkbookSettings(XmlPartWriter writer)
        {
            // wj.bl holds extra key/value pairs that are appended at the very end of the settings
            // block.
            var userData = workbook.wj.bl;
            // Nothing is written when there are no d children and no user data; the constructor
            // puts one entry into d, so a freshly built part does not take this return.
            if (base.d.Count == 0 && userData.Count == 0)
                return;
            // Everything from here to the final abh must stay balanced: each abg is closed by abh
            // and each abj by abk, including inside the helper methods called below.
            writer.abm(XmlNames.e);
            writer.abg();

            foreach (var child in base.d)
            {
                child.aay(writer);
            }
            // allowDynamicArray is written when either dn.dx or wj.e is set, and never as false.
            if (workbook.dn.dx || workbook.wj.e)
                writer.abf("allowDynamicArray", true);

            // From here on, each setting is written only when it differs from its default. A flag
            // therefore appears only with its non-default value: allowUserZoom only ever as false,
            // useTouchLayout only as true.
            if (workbook.wj.ay == 1)
                writer.abf("scrollbarAppearance", 1);

            if ((int)workbook.yf != 0)
                writer.abf("numbersFitMode", (int)workbook.yf);

            if (workbook.wj.b)
                writer.abf("enableAccessibility", true);

            if (workbook.wj.c == 0)
                writer.abf("pivotAreaReference", 0);

            if (!workbook.wj.d)
                writer.abf("formulaFormatHint", false);

            if (workbook.wj.f)
                writer.abf("allowInvalidFormula", true);

            if (!workbook.wm.al.j)
                writer.abf("allowSheetReorder", false);
            // Scrollbar visibility writes false for Hide and the string auto for Auto; any other
            // value writes nothing.
            if (workbook.wm.w == ScrollbarVisibility.Hide)
                writer.abf("showHorizontalScrollbar", false);
            else if (workbook.wm.w == ScrollbarVisibility.Auto)
                writer.abf("showHorizontalScrollbar", "auto");
            if (workbook.wm.x == ScrollbarVisibility.Hide)
                writer.abf("showVerticalScrollbar", false);
            else if (workbook.wm.x == ScrollbarVisibility.Auto)
                writer.abf("showVerticalScrollbar", "auto");
            if (!workbook.wm.y)
                writer.abf("tabStripVisible", false);
            // tabStripRatio is stored in thousandths and written as a fraction: the default 500 is
            // skipped, while 750 is written as 0.75.
            if (workbook.wm.ah != 500)
                writer.abf("tabStripRatio", workbook.wm.ah / 1000.0);
            if ((int)workbook.wm.al.m != 0)
                writer.abf("tabStripPosition", (int)workbook.wm.al.m);
            // Any tabStripWidth other than 80 is written unchanged.
            if (workbook.wm.al.n != 80)
                writer.abf("tabStripWidth", workbook.wm.al.n);
            if (!workbook.wm.al.i)
                writer.abf("tabEditable", false);
            if (!workbook.wm.al.k)
                writer.abf("newTabVisible", false);
            // allSheetsListVisible and the other enum settings are written as their integer value.
            if (workbook.wm.al.l != AllSheetsListMode.Auto)
                writer.abf("allSheetsListVisible", (int)workbook.wm.al.l);
            if (!workbook.wm.al.h)
                writer.abf("tabNavigationVisible", false);

            // Colors go through ColorWriter only when noz is non-zero; a zero noz leaves the color
            // out entirely.
            if ((byte)workbook.wj.av.noz != 0)
            {
                ColorWriter.a(workbook, "backColor", workbook.wj.av, writer, false, true, false);
            }
            if (workbook.wj.au)
                writer.abf("highlightInvalidData", workbook.wj.au);
            if ((byte)workbook.wj.aw.noz != 0)
            {
                ColorWriter.a(workbook, "grayAreaBackColor", workbook.wj.aw, writer, false, true, false);
            }
            if (!workbook.wj.g)
                writer.abf("allowUserDragDrop", workbook.wj.g);
            if (!workbook.wj.h)
                writer.abf("allowUserDragFill", workbook.wj.h);
            if (!workbook.wj.i)
                writer.abf("allowUserZoom", workbook.wj.i);
            if (!workbook.wj.j)
                writer.abf("allowUserResize", workbook.wj.j);
            if (!workbook.wj.k)
                writer.abf("allowUndo", workbook.wj.k);
            if (!workbook.wj.l)
                writer.abf("allowContextMenu", workbook.wj.l);
            if (!workbook.wj.m)
                writer.abf("allowUserDeselect", workbook.wj.m);
            if (workbook.wj.n != DragFillType.Auto)
                writer.abf("defaultDragFillType", (int)workbook.wj.n);
            if (!workbook.wj.o)
                writer.abf("showDragFillSmartTag", workbook.wj.o);
            if (!workbook.wj.p)
                writer.abf("scrollbarShowMax", workbook.wj.p);
            if (workbook.wj.q)
                writer.abf("scrollbarMaxAlign", workbook.wj.q);
            if (!workbook.wj.r)
                writer.abf("cutCopyIndicatorVisible", workbook.wj.r);
            // This is an exact, case-sensitive string comparison, so the same color spelled in
            // another case is still written.
            if (!workbook.wj.s.Equals("#217346"))
                writer.abf("cutCopyIndicatorBorderColor", workbook.wj.s);
            if ((int)workbook.wj.t != 0)
                writer.abf("showResizeTip", (int)workbook.wj.t);
            if (!workbook.wj.u)
                writer.abf("showDragDropTip", workbook.wj.u);
            if (!workbook.wj.v)
                writer.abf("showDragFillTip", workbook.wj.v);
            if (workbook.wj.w)
                writer.abf("scrollIgnoreHidden", workbook.wj.w);
            if ((int)workbook.wj.x != 0)
                writer.abf("showScrollTip", (int)workbook.wj.x);
            if ((int)workbook.wj.y != 0)
                writer.abf("columnResizeMode", (int)workbook.wj.y);
            if ((int)workbook.wj.z != 0)
                writer.abf("rowResizeMode", (int)workbook.wj.z);
            if (workbook.wj.aa)
                writer.abf("useTouchLayout", workbook.wj.aa);
            if (workbook.wj.ab)
                writer.abf("hideSelection", workbook.wj.ab);
            if (!workbook.wj.ac)
                writer.abf("allowUserEditFormula", workbook.wj.ac);
            if (!workbook.wj.ad)
                writer.abf("enableFormulaTextbox", workbook.wj.ad);
            // resizeZeroIndicator is skipped only for ResizeIndicatorMode.Enhanced.
            if (workbook.wj.ae != ResizeIndicatorMode.Enhanced)
                writer.abf("resizeZeroIndicator", (int)workbook.wj.ae);
            if ((int)workbook.wj.af != 0)
                writer.abf("autoFitType", (int)workbook.wj.af);
            if (workbook.wj.ag)
                writer.abf("calcOnDemand", workbook.wj.ag);
            if (!workbook.wj.ah)
                writer.abf("dynamicReferences", workbook.wj.ah);
            if (!workbook.wj.ai)
                writer.abf("allowCopyPasteExcelStyle", workbook.wj.ai);
            if (workbook.wj.aj)
                writer.abf("allowExtendPasteRange", workbook.wj.aj);
            if (workbook.wj.ak != CopyPasteHeaderOption.AllHeaders)
                writer.abf("copyPasteHeaderOptions", (int)workbook.wj.ak);
            if (workbook.wj.al)
                writer.abf("allowUserDragMerge", workbook.wj.al);
            if (workbook.wj.am)
                writer.abf("scrollByPixel", workbook.wj.am);
            // scrollPixel uses an exact double comparison against 5.0, so a value such as
            // 5.0000001 is written.
            if (workbook.wj.an != 5.0)
                writer.abf("scrollPixel", workbook.wj.an);
            if (!workbook.wj.ao)
                writer.abf("allowAutoCreateHyperlink", workbook.wj.ao);
            if (workbook.wj.ap)
                writer.abf("pasteSkipInvisibleRange", workbook.wj.ap);
            if (workbook.wj.aq)
                writer.abf("allowAutoExtendFilterRange", workbook.wj.aq);
            if (workbook.wj.@as)
                writer.abf("saveChangesForSheet", workbook.wj.@as);

            // The blocks below are written only when their source is set; builtInFileIcons and
            // focusCell hand off to helpers that open and close their own block.
            if (workbook.wj.bh != null)
            {
                writer.abm("builtInFileIcons");
                WriteFileIcons(workbook, writer);
            }
            if (workbook.wj.ax != null)
            {
                writer.abm("focusCell");
                WorkbookPart.WriteColorOptions(workbook.wj.ax, writer);
            }
            // namedCellTemplates is passed to abe as it is, and skipped when null or empty.
            if (!string.IsNullOrEmpty(workbook.wj.bi))
            {
                writer.abm("namedCellTemplates");
                writer.abe(workbook.wj.bi);
            }

            // Background images are written only when IncludeStyles is on. The loop stops at the
            // first sheet whose first background picture has a non-empty fill, so at most one
            // image is written, taken from the earliest such sheet in j(false) order.
            if (context.w.IncludeStyles)
            {
                foreach (var sheet in workbook.j(false))
                {
                    if (sheet.BackgroundPictures.e > 0)
                    {
                        // Only the first background picture of each sheet is looked at.
                        Drawing.Shape2 pic = sheet.BackgroundPictures[0];
                        Drawing.IPictureFormatCore format = pic.PictureFormat;
                        if (format.Fill != null && format.Fill.Length > 0)
                        {
                            // The fill bytes are encoded together with a value that
                            // AnchorHelper.de derives from format.Type.
                            writer.abf("backgroundImage", ImageDataEncoder.a(format.Fill, GrapeCity.Documents.Excel.Drawing.AnchorHelper.de(format.Type)));
                            int v = 0;
                            // Layout maps to a code: None is 3, Center is 1, Zoom and ZoomToFill
                            // are 2, Stretch and Tile are 0; any other layout keeps the initial 0.
                            switch(((Drawing.PictureFormat)pic.PictureFormat).Layout)
                            {
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.None: v = 3; break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Center: v = 1; break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch: v = 0; break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Zoom: v = 2; break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.ZoomToFill: v = 2; break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Tile: v = 0; break;
                            }
                            writer.abf("backgroundImageLayout", v);
                            // This break leaves the sheet loop, not the switch, so later sheets
                            // are not examined.
                            break;
                        }
                    }
                }
            }

            // namedPatterns is skipped when its dictionary is null or empty.
            if (workbook.wj.az != null && workbook.wj.az.Count != 0)
            {
                writer.abm("namedPatterns");
                this.WriteNamedPatterns(workbook, writer);
            }
            // Scenario info is skipped when bm is null or bm.g is true.
            if (workbook.wj.bm != null && !workbook.wj.bm.g)
            {
                writer.abm("scenarioAdditionalInfo");
                WriteScenarioInfo(workbook.wj.bm, writer);
            }
            // customList is written even when wj.ar has no entries, in which case the sequence is
            // empty.
            writer.abm("customList");
            WriteCustomLists(workbook, writer);

            // sparklineExs is written whenever wj.at is not null, even if it holds no entries.
            if (workbook.wj.at != null)
            {
                writer.abm("sparklineExs");
                this.WriteSparklines(workbook, writer);
            }
            // dataManager content is passed to abe unchanged, and only when non-empty.
            if (!string.IsNullOrEmpty(workbook.hb))
            {
                writer.abm("dataManager");
                writer.abe(workbook.hb);
            }
            if (workbook.wj.bj)
                writer.abf("incrementalCalculation", workbook.wj.bj);
            // allowDragHeaderToMove is written with its raw value whenever bk is non-zero.
            if(workbook.wj.bk != 0)
                writer.abf("allowDragHeaderToMove", workbook.wj.bk);

            // Format string names come after the fixed settings and before the user data.
            WriteFormatStringNames(writer, workbook);

            // Each user data key becomes a name of its own, and its value goes through
            // ValueWriter.c.
            foreach (var item in userData)
            {
                writer.abm(item.Key);
                ValueWriter.c(writer, item.Value);
            }
            writer.abh();
        }

        /// <summary>
        /// Writes only the members that are set: a and c when they have a value, b when not null.
        /// An options object with nothing set becomes an empty block.
        /// </summary>
        private static void WriteColorOptions(ColorOptions options, XmlPartWriter writer)
        {
            writer.abg();
            if (options.a.HasValue)
                writer.abf("enabled", options.a.Value);
            if (options.b != null)
                writer.abf("color", options.b);
            if (options.c.HasValue)
                writer.abf("opacity", options.c.Value);
            writer.abh();
        }

        /// <summary>
        /// Writes each file icon as a name and value, in the dictionary's enumeration order.
        /// </summary>
        private static void WriteFileIcons(Workbook2 workbook, XmlPartWriter writer)
        {
            writer.abg();
            foreach (var fileIcon in workbook.wj.bh)
            {
                writer.abf(fileIcon.Key, fileIcon.Value);
            }
            writer.abh();
        }

        /// <summary>
        /// Each sparkline entry becomes its own block holding only a typeName taken from gr.a.
        /// </summary>
        private void WriteSparklines(Workbook2 workbook, XmlPartWriter writer)
        {
            writer.abj();
            foreach (var gr in workbook.wj.at)
            {
                writer.abg();
                writer.abf("typeName", gr.a);
                writer.abh();
            }
            writer.abk();
        }

        /// <summary>
        /// Same shape as WriteFileIcons, but over wj.az.
        /// </summary>
        private void WriteNamedPatterns(Workbook2 workbook, XmlPartWriter writer)
        {
            writer.abg();
            foreach (var pat in workbook.wj.az)
            {
                writer.abf(pat.Key, pat.Value);
            }
            writer.abh();
        }

        /// <summary>
        /// Writes appliedScenarios and baseValues only when their dictionaries are non-empty, and
        /// activeScenario only when e is not null, all inside one enclosing block.
        /// </summary>
        private static void WriteScenarioInfo(ScenarioSet value, XmlPartWriter writer)
        {
            writer.abg();
            if (value.d.Count > 0)
            {
                writer.abm("appliedScenarios");
                writer.abg();
                foreach (var item in value.d)
                {
                    writer.abf(item.Key, item.Value);
                }
                writer.abh();
            }

            if (value.e != null)
                writer.abf("activeScenario", value.e);

            // Each baseValues entry is named by its key, and WriteBaseValues writes its nested
            // dictionary.
            if(value.f.Count > 0)
            {
                writer.abm("baseValues");
                writer.abg();
                foreach (var item in value.f)
                {
                    writer.abm(item.Key);
                    WriteBaseValues(item.Value, writer);
                }

                writer.abh();
            }
            writer.abh();
        }

        private static void WriteBaseValues(Dictionary<int, Dictionary<int, object>> value, XmlPartWriter writer)
        {
            writer.abg();
            // Both key levels are sorted ascending so the output does not depend on dictionary
            // order. Keys are written as strings using the FormatContext.e format.
            foreach (var item in value.OrderBy(e => e.Key))
            {
                // For {3: {5: x}, 1: {9: y, 2: z}}, the output order is 1 with 2 then 9, followed
                // by 3 with 5. Each innermost value is wrapped under the name value.
                writer.abm(item.Key.ToString(FormatContext.e));
                writer.abg();
                foreach(var item2 in item.Value.OrderBy(e => e.Key))
                {
                    writer.abm(item2.Key.ToString(FormatContext.e));
                    writer.abg();
                    writer.abm("value");
                    WriteCellValue(writer, item2.Value);
                    writer.abh();
                }
                writer.abh();
            }
            writer.abh();
        }

        /// <summary>
        /// Writes a single value, checked in the order shown. Null goes through abi. CalcError
        /// becomes its error text. Any type not listed is written as a string via Convert.ToString
        /// with FormatContext.e.
        /// </summary>
        internal static void WriteCellValue(XmlPartWriter writer, object val)
        {
            if (val is null)
            {
                writer.abi();
                return;
            }

            if (val is bool b)
            {
                writer.abd(b);
                return;
            }

            if (val is string s)
            {
                writer.abd(s);
                return;
            }

            if(val is CalcError err)
            {
                writer.abd(ErrorText.a(err));
                return;
            }

            if (val is double dd)
            {
                writer.abd(dd);
                return;
            }
            if(val is float f)
            {
                writer.abd((double)f);
                return;
            }
            if(val is decimal dec)
            {
                writer.abd((double)dec);
                return;
            }

            // Longs inside int range are written as int, and larger ones as double, which rounds
            // above 2^53: 9007199254740993 is written as 9007199254740992.
            if(val is long l)
            {
                if(l >= int.MinValue && l <= int.MaxValue)
                {
                    writer.abd((int)l);
                }
                else
                {
                    writer.abd((double)l);
                }
                return;
            }

            // Among integer types only int and long are handled; short, byte, uint and ulong fall
            // through to the string conversion below.
            if(val is int i)
            {
                writer.abd(i);
                return;
            }

            writer.abd(Convert.ToString(val, FormatContext.e));
        }

        private static void WriteFormatStringNames(XmlPartWriter writer, Workbook2 workbook)
        {
            // Only the Values of the collector's result are written, and nothing at all, not even
            // the name, when the result is empty.
            var seriesFormats = FormatStringNameCollector.a(workbook);
            if (seriesFormats.Count > 0)
            {
                writer.abm("formatStringNames");
                writer.abj();
                foreach (var item in seriesFormats.Values)
                {
                    writer.abg();
                    writer.abf("name", item.Key);
                    writer.abf("formula", item.Label);
                    // sheetTabName is left out when Note is null or empty.
                    if (!string.IsNullOrEmpty(item.Note))
                        writer.abf("sheetTabName", item.Note);
                    // A null Index or Count becomes 0 through GetValueOrDefault, so row and col
                    // are written for every entry.
                    writer.abf("row", item.Index.GetValueOrDefault());
                    writer.abf("col", item.Count.GetValueOrDefault());
                    writer.abh();
                }
                writer.abk();
            }
        }

        /// <summary>
        /// Each custom list is copied to an array and written through abl as one entry of the
        /// sequence.
        /// </summary>
        private void WriteCustomLists(Workbook2 workbook, XmlPartWriter writer)
        {
            writer.abj();
            foreach (var arr in workbook.wj.ar)
            {
                writer.abl(arr.ToArray());
            }

            writer.abk();
        }

    }
    #endregion WorkbookPart

    #region DocumentVersionPart
    /// <summary>
    /// Writes fixed file and product version values under the part's own name a; none of them
    /// depend on the workbook.
    /// </summary>
    internal class DocumentVersionPart : ExcelPartBase
    {
        public DocumentVersionPart() : base("version")
        {
        }

        public override void WriteVersionInfo(XmlPartWriter writer)
        {
            writer.abm(this.a);
            writer.abg();
            writer.abf("fileVer", "1.0");
            writer.abf("proName", "Document Solution for Excel-net");
            writer.abf("proVer", "9.2.2");
            writer.abh();
        }
    }

    #endregion DocumentVersionPart

    #region ExtensionListPart
    /// <summary>
    /// Writes the workbook extension list. It holds an ext entry only when there is at least one
    /// slicer or timeline cache, and is otherwise empty.
    /// </summary>
    internal class ExtensionListPart : ExcelPartBase, IIdSequence
    {
        /// <summary>
        /// Running rId number for the slicer and timeline references; it is zero unless assigned
        /// and advances once per reference written.
        /// </summary>
        private int nextRelId;

        private Workbook2 workbook;
        private SaveOptions context;

        /// <summary>
        /// Gets or sets starting index for the relationship ids in key store for the workbook.
        /// </summary>
        public int NextRelId
        {
            get
            {
                return nextRelId;
            }
            set
            {
                nextRelId = value;
            }
        }

        public ExtensionListPart(Workbook2 workbook, SaveOptions context) : base("extLst")
        {
            this.workbook = workbook;
            this.context = context;
        }

        public override void WriteExtensionList(XmlPartWriter writer)
        {
            writer.abm(XmlNames.d);
            writer.abj();

            if (workbook.kp.qc.Count > 0 || workbook.kq.ql.Count > 0)
            {
                writer.abg();
                writer.abf("n_", "ext");
                writer.abm("c_");
                writer.abj();
                // Each slicer cache gets its own x15:slicerCaches wrapper holding a single
                // x14:slicerCache reference, so two slicer caches produce two wrappers with
                // consecutive rIds.
                foreach (var sc in workbook.kp.qc)
                {
                    writer.abg();
                    writer.abf("n_", "x15:slicerCaches");
                    writer.abm("c_");
                    writer.abj();
                    writer.abg();
                    writer.abf("n_", "x14:slicerCache");
                    writer.abf("r:id", string.Concat("rId", NextRelId++));
                    writer.abh();
                    writer.abk();
                    writer.abh();
                }
                // Timeline references continue the same counter after the slicer ones, matching
                // the order used in WorkbookPart.WriteRelationships.
                foreach(var tl in workbook.kq.ql)
                {
                    writer.abg();
                    writer.abf("n_", "x15:timelineCacheRefs");
                    writer.abm("c_");
                    writer.abj();
                    writer.abg();
                    writer.abf("n_", "x14:timelineCacheRef");
                    writer.abf("r:id", string.Concat("rId", NextRelId++));
                    writer.abh();
                    writer.abk();
                    writer.abh();
                }
                writer.abk();
                writer.abh();
            }

            writer.abk();
        }
    }
    #endregion ExtensionListPart

    #region PivotCacheRefPart
    /// <summary>
    /// Writes one pivot cache reference: its cache id and the next rId from its own counter.
    /// </summary>
    internal class PivotCacheRefPart : ExcelPartBase, IIdSequence
    {
        private readonly int cacheId;

        private int nextRelId;

        /// <summary>
        /// Initializes a new instance of the <see cref="PivotCacheRefPart"/> class.
        /// </summary>
        /// <param name="cacheid"></param>
        public PivotCacheRefPart(int cacheid) : base("pivotCache")
        {
            this.cacheId = cacheid;
        }

        /// <summary>
        /// Gets or sets starting index for the relationship ids in key store for pivotcache.
        /// </summary>
        public int NextRelId
        {
            get
            {
                return nextRelId;
            }
            set
            {
                nextRelId = value;
            }
        }

        public override void WritePivotCacheRef(XmlPartWriter writer)
        {
            writer.abf("cacheId", this.cacheId.ToString(FormatContext.e));
            // The counter advances on every call, so writing the same part twice gives two
            // different rIds.
            writer.abf("r:id", string.Concat("rId", this.NextRelId++));
        }
    }
    #endregion PivotCacheRefPart

    #region WorkbookViewPart
    internal class WorkbookViewPart : ExcelPartBase
    {
        private BookView view;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkbookViewPart"/> class.
        /// </summary>
        /// <param name="window">window info</param>
        public WorkbookViewPart(BookView window) : base("workbookView")
        {
            this.view = window;
        }

        /// <summary>
        /// Most view attributes are written only when non-default, but xWindow, yWindow,
        /// windowWidth and windowHeight are always written.
        /// </summary>
        public override void WriteWorkbookView(XmlPartWriter writer)
        {
            // Visibility is turned into attribute text by passing the enum's name to
            // VisibilityNames.d.
            if (this.view.u != Visibility.Visible)
                writer.abf("visibility", VisibilityNames.d(this.view.u.ToString()));

            // minimized is written only when set, so its value is always "1"; likewise,
            // showSheetTabs and autoFilterDateGrouping below only ever appear as "0".
            if (this.view.v)
                writer.abf("minimized", this.view.v ? "1" : "0");
            if (this.view.w == ScrollbarVisibility.Hide)
                writer.abf("showHorizontalScroll", "0");
            if (this.view.x == ScrollbarVisibility.Hide)
                writer.abf("showVerticalScroll", "0");
            if (!this.view.y)
                writer.abf("showSheetTabs", this.view.y ? "1" : "0");
            writer.abf("xWindow", this.view.z.ToString(FormatContext.e));
            writer.abf("yWindow", this.view.ab.ToString(FormatContext.e));
            writer.abf("windowWidth", this.view.ad.ToString(FormatContext.e));
            writer.abf("windowHeight", this.view.af.ToString(FormatContext.e));
            // The default skipped here is 600, unlike the 500 skipped for tabStripRatio in the
            // workbook settings.
            if (this.view.ah != 600)
                writer.abf("tabRatio", this.view.ah.ToString(FormatContext.e));
            if (this.view.ai != 0)
                writer.abf("firstSheet", this.view.ai.ToString(FormatContext.e));
            if (this.view.aj != 0)
                writer.abf("activeTab", this.view.aj.ToString(FormatContext.e));
            if (!this.view.ak)
                writer.abf("autoFilterDateGrouping", this.view.ak ? "1" : "0");
        }
    }
    #endregion WorkbookViewPart

    #region CalcPropertiesPart
    /// <summary>
    /// Write info for CalculationProperties
    /// </summary>
    internal class CalcPropertiesPart : ExcelPartBase
    {
        private Workbook2 workbook;
        public CalcPropertiesPart(Workbook2 workbook) : base("calcPr")
        {
            this.workbook = workbook;
        }

        public override void WriteCalcProperties(XmlPartWriter writer)
        {
            // calcId is always written, as "0".
            writer.abf("calcId", "0");

            if (this.workbook.yg.b == CalculationMode.Manual)
                writer.abf("calcMode", "manual");
            if (this.workbook.wd)
                writer.abf("refMode", "R1C1");
            if (this.workbook.dn.eg)
                writer.abf("iterate", "1");
            // The iteration settings are each written on their own, whether or not iterate is on;
            // iterateCount is written when it is not 100.
            if (this.workbook.dn.ei != 100)
                writer.abf("iterateCount", (this.workbook.dn.ei).ToString());
            // An exact double comparison with 0.001 decides whether to write, and the invariant
            // culture keeps the decimal separator a period.
            if (this.workbook.dn.ej != 0.001)
                writer.abf("iterateDelta", this.workbook.dn.ej.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
    #endregion CalcPropertiesPart

    #region DefinedNamesPart
    /// <summary>
    /// Writes the workbook's defined names as a sequence, each entry with its name, an optional
    /// comment, hidden and read-only flags and its formula text.
    /// </summary>
    internal class DefinedNamesPart : ExcelPartBase
    {
        private readonly Workbook2 workbook;
        private readonly SaveOptions context;

        public DefinedNamesPart(Workbook2 workbook, SaveOptions context) : base("definedNames")
        {
            this.workbook = workbook;
            this.context = context;
        }

        public override void WriteDefinedNames(XmlPartWriter writer)
        {
            // showUnusedNames is true when IncludeUnusedNames is off. In that case context.x is
            // computed from dn.gh on first use and stored on the SaveOptions, so later writes with
            // the same context reuse it.
            bool showUnusedNames = !context.w.IncludeUnusedNames;
            if (showUnusedNames && context.x == null)
                context.x = this.workbook.dn.gh();
            // The whole block, including its opening name, is skipped unless em.fb is positive.
            if (this.workbook.dn.em.fb > 0)
            {
                writer.abm(XmlNames.d);
                writer.abj();
                foreach (var definedName in this.workbook.dn.em)
                {
                    // A name is left out when its s flag is set or when ConditionalFormatWriter.j
                    // returns true for it, given context.x and showUnusedNames.
                    bool isCalcColumnName = ConditionalFormatWriter.j(context.x, definedName.l, null, showUnusedNames);
                    if (!(definedName.s || isCalcColumnName))
                    {
                        writer.abg();
                        writer.abf(XmlNames.c, "definedName");
                        writer.abf("name", definedName.l);
                        if (!string.IsNullOrEmpty(definedName.n))
                        {
                            // Comments are cut to at most 255 characters: a 300-character comment
                            // keeps its first 255.
                            writer.abf("comment", definedName.n.Substring(0, (definedName.n.Length >= 255 ? 255 : definedName.n.Length)));
                        }
                        // hidden is written only when o is true, while isReadOnly is written for
                        // every name.
                        if (definedName.o != false) writer.abf("hidden", "1");
                        writer.abf("isReadOnly", definedName.t);
                        writer.abm(XmlNames.d);


                        writer.abj();
                        // The formula text is fetched from em by name through md with
                        // TextSourceKind.Json.
                        writer.abd(this.workbook.dn.em.md(definedName.l, false, TextSourceKind.Json, false));
                        writer.abk();

                        writer.abh();
                    }
                }
                writer.abk();
            }
        }
    }
    #endregion DefinedNamesPart

    #region ExternalReferencesPart
    /// <summary>
    /// Writes one externalReference entry per jj item, each with an rId from its own counter.
    /// </summary>
    internal class ExternalReferencesPart : ExcelPartBase, IIdSequence
    {
        private readonly Workbook2 workbook;
        /// <summary>
        /// Zero unless assigned. For these ids to name the same files as
        /// WorkbookPart.WriteRelationships, it must start right after the unlocked sheets' rIds,
        /// for example 3 for two unlocked sheets.
        /// </summary>
        private int nextRelId;

        public ExternalReferencesPart(Workbook2 workbook) : base("externalReferences")
        {
            this.workbook = workbook;
        }

        /// <summary>
        /// Gets or sets starting index for the relationship ids in key store for externalreferences.
        /// </summary>
        public int NextRelId
        {
            get
            {
                return nextRelId;
            }
            set
            {
                nextRelId = value;
            }
        }

        public override void WriteExternalReferences(XmlPartWriter writer)
        {
            writer.abm(XmlNames.d);
            writer.abj();
            for (int i = 0; i < workbook.jj.Count; i += 1)
            {
                writer.abg();
                writer.abf(XmlNames.c, "externalReference");
                writer.abf("r:id", string.Concat("rId", NextRelId++));
                writer.abh();
            }
            writer.abk();
        }
    }
    #endregion ExternalReferencesPart
}
