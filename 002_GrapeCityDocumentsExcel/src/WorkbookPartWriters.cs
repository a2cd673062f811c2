/*
 * Serializes a spreadsheet document's workbook-level data into a JSON-shaped export. Each section
 * is an ExportPart that writes its own property names, attributes or content through a
 * JsonWriterBase. WorkbookWriter2 is the root: its constructor queues writers for views, sheets,
 * calculation settings, external references, defined names, pivot caches and the extension list.
 * Its WriteElement emits a lossless block of options, most of them only when they differ from a
 * default. WriteRelationships numbers the rId values, while the sheet and external-reference
 * writers hand out matching ids from their own Index counters, so both sides must walk items in
 * the same order and skip the same protected sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Globalization;
using System.IO.Packaging;
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// Writes the "workbook" part. The order in which children are added in the constructor sets
    /// the order in which their sections are written. The version entry goes into the separate "d"
    /// list, which WriteElement writes inside the lossless block.
    /// </summary>
    internal class WorkbookWriter2 : ExportPart, IIndexable
    {
        /// <summary>
        /// Document that every section is built from; WriteRelationships and WriteElement read it
        /// again when they run.
        /// </summary>
        private SpreadsheetDocument book;
        /// <summary>
        /// Export context shared with DefinedNamesWriter; WriteElement reads its SaveOptions to
        /// decide whether a background image is emitted.
        /// </summary>
        private readonly WorkbookExportContext context;
        private int index;
        // The extra nodes written at the head of the lossless block (the version information).
        private readonly List<ExportPart> headParts = new List<ExportPart>();
        /// <summary>
        /// Builds the child list in write order; the condition on the pivot cache writer means the
        /// set of sections can differ from one document to another.
        /// </summary>
        public WorkbookWriter2(SpreadsheetDocument bookInternal, WorkbookExportContext ctx)
          : base("workbook")
        {
            book = bookInternal;
            context = ctx;
            // Starts the root's own counter at 1, the same first value WriteRelationships uses for
            // its rId numbering.
            Index = 1;
            nq.Add(new BookViewsWriter(bookInternal));
            nq.Add(new SheetsWriter(bookInternal));
            nq.Add(new CalcPrWriter(bookInternal));
            nq.Add(new ExternalReferencesWriter(bookInternal));
            nq.Add(new DefinedNamesWriter(bookInternal, ctx));
            // The pivot cache section is queued only when Styles is a PivotCacheSet that has at
            // least one cache to save, so a workbook with no caches gets no empty pivotCaches
            // section.
            var selectedPivotCacheBookInternal = bookInternal.Styles as PivotCacheSet;
            if (selectedPivotCacheBookInternal != null && selectedPivotCacheBookInternal.CachesToSave.Count > 0)
            {
                nq.Add(new PivotCachesWriter(selectedPivotCacheBookInternal));
            }
            nq.Add(new ExtLstWriter(bookInternal, ctx));
            // The version entry goes into headParts rather than nq, so it is written inside the
            // lossless object by WriteElement instead of as a separate child section.
            headParts.Add(new VersionWriter());
        }

        /// <summary>
        /// Reports true unconditionally to the ExportPart base, for every document.
        /// </summary>
        public override bool AlwaysWrite
        {
            get { return true; }
        }
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// Emits the relationship list in a fixed order: unprotected sheets, external links, pivot
        /// cache definitions, slicer caches, timeline caches, theme, styles, then the optional
        /// shared strings and persons parts. Example: three sheets with the second protected and
        /// one external reference give rId1 sheet1, rId2 sheet2, rId3 externalLinks/rId3.xml, rId4
        /// theme and rId5 styles.
        /// </summary>
        public override void WriteRelationships(JsonWriterBase c)
        {
            // num is the running relationship id across every part, and num2 numbers sheet files;
            // both advance only for unprotected sheets, so they stay equal through the sheet loop.
            int num = 1;
            int num2 = 1;
            foreach (Worksheet2 worksheet in book.GetSheets(false))
            {
                // Protected sheets get no relationship, which matches SheetsWriter writing an
                // empty r:id for them without advancing its counter.
                if (!worksheet.IsProtected)
                {
                    RelationshipWriter.WriteRelationship(c, "rId" + num, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet", "worksheets/sheet" + num2.ToString(FormatContext.e) + XmlNames.XmlExtension, null);
                    num2++;
                    num++;
                }
            }
            for (int i = 0; i < book.ExternalReferences.Count; i++)
            {
                // Takes the current id and then advances num by one, so the external link's file
                // name reuses its own id, e.g. rId4 becomes externalLinks/rId4.xml.
                string arg = "rId";
                int num3 = num;
                num = num3 + 1;
                string id = arg + num3;
                RelationshipWriter.WriteRelationship(c, id, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLink", "externalLinks/" + id + ".xml", null);
            }
            // Pivot cache, slicer and timeline file names count from 1 within each kind,
            // independent of the rId value, e.g. the first cache is pivotCacheDefinition1.xml even
            // at rId7.
            for (int i = 0; i < book.Styles.CachesToSave.Count; i++)
            {
                RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition", "pivotCache/pivotCacheDefinition" + (i + 1).ToString() + ".xml", null);
            }
            for (int i = 0; i < book.Charts.pv.Count; i++)
            {
                RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.microsoft.com/office/2007/relationships/slicerCache", "slicerCaches/slicerCache" + (i + 1).ToString() + ".xml", null);
            }
            for (int i = 0; i < book.Pictures.qe.Count; i++)
            {
                RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.microsoft.com/office/2011/relationships/timelineCache", "timelineCaches/timelineCache" + (i + 1).ToString() + ".xml", null);
            }
            // Theme and styles relationships are written for every workbook, after all the counted
            // parts.
            RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme", "theme/theme1.xml", null);
            RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles", "styles.xml", null);
            // The shared strings relationship is written only when FormulaContext holds at least
            // one entry.
            if (book.FormulaContext.Count > 0)
            {
                RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings", "sharedStrings.xml", null);
            }
            // The person relationship needs both a non-null ObjectModel and at least one item in
            // its Names list.
            var p = book.ObjectModel;
            if (p != null)
            {
                if (p.Names.Items.Count > 0)
                {
                    RelationshipWriter.WriteRelationship(c, "rId" + num++, "http://schemas.microsoft.com/office/2017/10/relationships/person", "persons/person.xml", null);
                }
            }
        }

        /// <summary>
        /// Writes the lossless object: the head parts first, then workbook options, most of them
        /// only when they differ from a default, then patterns, lists, format names and finally the
        /// custom properties. Every write goes into one object opened here and closed at the end,
        /// so an added option must stay between those two calls.
        /// </summary>
        public override void WriteElement(JsonWriterBase nsXmlWriter)
        {
            var dictionary = book.Validations.CustomProperties;
            // Skips the whole lossless object only when there are no head parts and no custom
            // properties to write.
            if (headParts.Count == 0 && book.Validations.CustomProperties.Count == 0)
            {
                return;
            }

            // Opens the lossless block as a property whose value is an object; the matching
            // EndObject is the last call in this method.
            nsXmlWriter.WritePropertyName2(XmlNames.LosslessFormat);
            nsXmlWriter.BeginObject();
            // Head parts, here the version entry, come before every other option in the block.
            foreach (ExportPart anhVar in headParts)
            {
                anhVar.WriteElement(nsXmlWriter);
            }

            // allowDynamicArray is written when either the cell map flag or the validation setting
            // is on.
            if (book.CellMap.dv || book.Validations.AllowDynamicArray)
            {
                nsXmlWriter.WriteBoolProperty("allowDynamicArray", true);
            }

            // scrollbarAppearance is written only for the value 1; other values of Number are not
            // written.
            if (book.Validations.Number == 1)
            {
                nsXmlWriter.WriteIntProperty("scrollbarAppearance", 1);
            }

            if (book.FitMode != 0)
            {
                nsXmlWriter.WriteIntProperty("numbersFitMode", (int)book.FitMode);
            }

            if (book.Validations.EnableAccessibility)
            {
                nsXmlWriter.WriteBoolProperty("enableAccessibility", true);
            }

            // pivotAreaReference is written as 0 only when the Validations count is zero.
            if (book.Validations.Count == 0)
            {
                nsXmlWriter.WriteIntProperty("pivotAreaReference", 0);
            }

            if (!book.Validations.FormulaFormatHint)
            {
                nsXmlWriter.WriteBoolProperty("formulaFormatHint", false);
            }

            if (book.Validations.AllowInvalidFormula)
            {
                nsXmlWriter.WriteBoolProperty("allowInvalidFormula", true);
            }

            if (!book.Views.TabStrip.j)
            {
                nsXmlWriter.WriteBoolProperty("allowSheetReorder", false);
            }

            if (book.Views.ShowHorizontalScroll == VisibilityMode.Hide)
            {
                nsXmlWriter.WriteBoolProperty("showHorizontalScrollbar", false);
            }
            else if (book.Views.ShowHorizontalScroll == VisibilityMode.Auto)
            {
                nsXmlWriter.WriteStringProperty("showHorizontalScrollbar", "auto");
            }

            if (book.Views.ShowVerticalScroll == VisibilityMode.Hide)
            {
                nsXmlWriter.WriteBoolProperty("showVerticalScrollbar", false);
            }
            else if (book.Views.ShowVerticalScroll == VisibilityMode.Auto)
            {
                nsXmlWriter.WriteStringProperty("showVerticalScrollbar", "auto");
            }

            if (!book.Views.ShowSheetTabs)
            {
                nsXmlWriter.WriteBoolProperty("tabStripVisible", false);
            }

            // Stored as thousandths and written as a fraction; 500 is the default and is left out,
            // while a TabRatio of 250 writes 0.25.
            if (book.Views.TabRatio != 500)
            {
                nsXmlWriter.WriteDoubleProperty("tabStripRatio", book.Views.TabRatio / 1000D);
            }

            // Tab strip position is written when non-zero, and width only when it is not 80.
            if (book.Views.TabStrip.m != 0)
            {
                nsXmlWriter.WriteIntProperty("tabStripPosition", (int)book.Views.TabStrip.m);
            }

            if (book.Views.TabStrip.n != 80)
            {
                nsXmlWriter.WriteIntProperty("tabStripWidth", book.Views.TabStrip.n);
            }

            if (!book.Views.TabStrip.i)
            {
                nsXmlWriter.WriteBoolProperty("tabEditable", false);
            }

            if (!book.Views.TabStrip.k)
            {
                nsXmlWriter.WriteBoolProperty("newTabVisible", false);
            }

            if (book.Views.TabStrip.l != HeaderVisibility.Auto)
            {
                nsXmlWriter.WriteIntProperty("allSheetsListVisible", (int)book.Views.TabStrip.l);
            }

            if (!book.Views.TabStrip.h)
            {
                nsXmlWriter.WriteBoolProperty("tabNavigationVisible", false);
            }

            // The back color is written only when its nbh field is non-zero; the gray-area color
            // below follows the same test.
            if (book.Validations.FirstColor.nbh != 0)
            {
                ColorWriter.WriteColor(book, "backColor", book.Validations.FirstColor, nsXmlWriter, false, true, false);
            }

            if (book.Validations.HighlightInvalidData)
            {
                nsXmlWriter.WriteBoolProperty("highlightInvalidData", book.Validations.HighlightInvalidData);
            }

            if (book.Validations.SecondColor.nbh != 0)
            {
                ColorWriter.WriteColor(book, "grayAreaBackColor", book.Validations.SecondColor, nsXmlWriter, false, true, false);
            }

            if (!book.Validations.AllowUserDragDrop)
            {
                nsXmlWriter.WriteBoolProperty("allowUserDragDrop", book.Validations.AllowUserDragDrop);
            }

            if (!book.Validations.AllowUserDragFill)
            {
                nsXmlWriter.WriteBoolProperty("allowUserDragFill", book.Validations.AllowUserDragFill);
            }

            if (!book.Validations.AllowUserZoom)
            {
                nsXmlWriter.WriteBoolProperty("allowUserZoom", book.Validations.AllowUserZoom);
            }

            if (!book.Validations.AllowUserResize)
            {
                nsXmlWriter.WriteBoolProperty("allowUserResize", book.Validations.AllowUserResize);
            }

            if (!book.Validations.AllowUndo)
            {
                nsXmlWriter.WriteBoolProperty("allowUndo", book.Validations.AllowUndo);
            }

            if (!book.Validations.AllowContextMenu)
            {
                nsXmlWriter.WriteBoolProperty("allowContextMenu", book.Validations.AllowContextMenu);
            }

            if (!book.Validations.AllowUserDeselect)
            {
                nsXmlWriter.WriteBoolProperty("allowUserDeselect", book.Validations.AllowUserDeselect);
            }

            if (book.Validations.Fill != FillMode.Auto)
            {
                nsXmlWriter.WriteIntProperty("defaultDragFillType", (int)book.Validations.Fill);
            }

            if (!book.Validations.ShowDragFillSmartTag)
            {
                nsXmlWriter.WriteBoolProperty("showDragFillSmartTag", book.Validations.ShowDragFillSmartTag);
            }

            if (!book.Validations.ScrollbarShowMax)
            {
                nsXmlWriter.WriteBoolProperty("scrollbarShowMax", book.Validations.ScrollbarShowMax);
            }

            if (book.Validations.ScrollbarMaxAlign)
            {
                nsXmlWriter.WriteBoolProperty("scrollbarMaxAlign", book.Validations.ScrollbarMaxAlign);
            }

            if (!book.Validations.CutCopyIndicatorVisible)
            {
                nsXmlWriter.WriteBoolProperty("cutCopyIndicatorVisible", book.Validations.CutCopyIndicatorVisible);
            }

            // The indicator border color is compared as a string against the default text and
            // written as-is when it differs.
            if (!book.Validations.Color.Equals("#217346"))
            {
                nsXmlWriter.WriteStringProperty("cutCopyIndicatorBorderColor", book.Validations.Color);
            }

            if (book.Validations.Resize != 0)
            {
                nsXmlWriter.WriteIntProperty("showResizeTip", (int)book.Validations.Resize);
            }

            if (!book.Validations.ShowDragDropTip)
            {
                nsXmlWriter.WriteBoolProperty("showDragDropTip", book.Validations.ShowDragDropTip);
            }

            if (!book.Validations.ShowDragFillTip)
            {
                nsXmlWriter.WriteBoolProperty("showDragFillTip", book.Validations.ShowDragFillTip);
            }

            if (book.Validations.ScrollIgnoreHidden)
            {
                nsXmlWriter.WriteBoolProperty("scrollIgnoreHidden", book.Validations.ScrollIgnoreHidden);
            }

            if (book.Validations.Gridlines != 0)
            {
                nsXmlWriter.WriteIntProperty("showScrollTip", (int)book.Validations.Gridlines);
            }

            if (book.Validations.ViewType != 0)
            {
                nsXmlWriter.WriteIntProperty("columnResizeMode", (int)book.Validations.ViewType);
            }

            if (book.Validations.SecondViewType != 0)
            {
                nsXmlWriter.WriteIntProperty("rowResizeMode", (int)book.Validations.SecondViewType);
            }

            if (book.Validations.UseTouchLayout)
            {
                nsXmlWriter.WriteBoolProperty("useTouchLayout", book.Validations.UseTouchLayout);
            }

            if (book.Validations.HideSelection)
            {
                nsXmlWriter.WriteBoolProperty("hideSelection", book.Validations.HideSelection);
            }

            if (!book.Validations.AllowUserEditFormula)
            {
                nsXmlWriter.WriteBoolProperty("allowUserEditFormula", book.Validations.AllowUserEditFormula);
            }

            if (!book.Validations.EnableFormulaTextbox)
            {
                nsXmlWriter.WriteBoolProperty("enableFormulaTextbox", book.Validations.EnableFormulaTextbox);
            }

            // resizeZeroIndicator is written whenever Calculation is anything other than Enhanced.
            if (book.Validations.Calculation != CalculationMode2.Enhanced)
            {
                nsXmlWriter.WriteIntProperty("resizeZeroIndicator", (int)book.Validations.Calculation);
            }

            if (book.Validations.Scope != 0)
            {
                nsXmlWriter.WriteIntProperty("autoFitType", (int)book.Validations.Scope);
            }

            if (book.Validations.CalcOnDemand)
            {
                nsXmlWriter.WriteBoolProperty("calcOnDemand", book.Validations.CalcOnDemand);
            }

            if (!book.Validations.DynamicReferences)
            {
                nsXmlWriter.WriteBoolProperty("dynamicReferences", book.Validations.DynamicReferences);
            }

            if (!book.Validations.AllowCopyPasteExcelStyle)
            {
                nsXmlWriter.WriteBoolProperty("allowCopyPasteExcelStyle", book.Validations.AllowCopyPasteExcelStyle);
            }

            if (book.Validations.AllowExtendPasteRange)
            {
                nsXmlWriter.WriteBoolProperty("allowExtendPasteRange", book.Validations.AllowExtendPasteRange);
            }

            if (book.Validations.Headers != HeaderMode.AllHeaders)
            {
                nsXmlWriter.WriteIntProperty("copyPasteHeaderOptions", (int)book.Validations.Headers);
            }

            if (book.Validations.AllowUserDragMerge)
            {
                nsXmlWriter.WriteBoolProperty("allowUserDragMerge", book.Validations.AllowUserDragMerge);
            }

            if (book.Validations.ScrollByPixel)
            {
                nsXmlWriter.WriteBoolProperty("scrollByPixel", book.Validations.ScrollByPixel);
            }

            // The scroll step defaults to 5 and is written only when it differs, e.g. a Step of 8
            // writes scrollPixel 8.
            if (book.Validations.Step != 5D)
            {
                nsXmlWriter.WriteDoubleProperty("scrollPixel", book.Validations.Step);
            }

            if (!book.Validations.AllowAutoCreateHyperlink)
            {
                nsXmlWriter.WriteBoolProperty("allowAutoCreateHyperlink", book.Validations.AllowAutoCreateHyperlink);
            }

            if (book.Validations.PasteSkipInvisibleRange)
            {
                nsXmlWriter.WriteBoolProperty("pasteSkipInvisibleRange", book.Validations.PasteSkipInvisibleRange);
            }

            if (book.Validations.AllowAutoExtendFilterRange)
            {
                nsXmlWriter.WriteBoolProperty("allowAutoExtendFilterRange", book.Validations.AllowAutoExtendFilterRange);
            }

            if (book.Validations.SaveChangesForSheet)
            {
                nsXmlWriter.WriteBoolProperty("saveChangesForSheet", book.Validations.SaveChangesForSheet);
            }

            // Creator and Company text is passed to WriteRawValue2 rather than to a string writer,
            // so the stored text is emitted directly as the property's value.
            if (book.Validations.Creator != null)
            {
                nsXmlWriter.WritePropertyName2("builtInFileIcons");
                nsXmlWriter.WriteRawValue2(book.Validations.Creator);
            }

            if (!string.IsNullOrEmpty(book.Validations.Company))
            {
                nsXmlWriter.WritePropertyName2("namedCellTemplates");
                nsXmlWriter.WriteRawValue2(book.Validations.Company);
            }

            // The background image is taken from the first sheet, in sheet order, whose first
            // background picture has non-empty Fill bytes; later sheets and later pictures are not
            // looked at.
            if (context.SaveOptions.IncludeStyles)
            {
                foreach (var worksheet in book.GetSheets(false))
                {
                    if (worksheet.BackgroundPictures.Count > 0)
                    {
                        var backgroundPicture = worksheet.BackgroundPictures[0];
                        var pictureFormat = backgroundPicture.PictureFormat;
                        if (pictureFormat.Fill != null && pictureFormat.Fill.Length > 0)
                        {
                            // The image bytes become a data URI whose format comes from the
                            // picture's Type.
                            nsXmlWriter.WriteStringProperty("backgroundImage", ImageDataUris.ToDataUri(pictureFormat.Fill, GrapeCity.Documents.Excel.Drawing.ChartConverter.ToImageFormat(pictureFormat.Type)));
                            int layout = 0;
                            // Maps the picture layout to a number: None 3, Center 1, Stretch 0,
                            // Zoom and ZoomToFill 2; Tile and any unlisted value keep the initial
                            // 0.
                            switch (((GrapeCity.Documents.Excel.Drawing.PictureFormat)backgroundPicture.PictureFormat).Layout)
                            {
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.None:
                                    layout = 3;
                                    break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Center:
                                    layout = 1;
                                    break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Stretch:
                                    layout = 0;
                                    break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Zoom:
                                    layout = 2;
                                    break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.ZoomToFill:
                                    layout = 2;
                                    break;
                                case GrapeCity.Documents.Excel.Drawing.ImageLayout.Tile:
                                    break;
                            }

                            nsXmlWriter.WriteIntProperty("backgroundImageLayout", layout);
                            // Leaves the sheet loop once one image has been written, so at most
                            // one backgroundImage property appears.
                            break;
                        }
                    }
                }
            }

            // namedPatterns is written only when the Values dictionary exists and has entries.
            if (book.Validations.Values != null && book.Validations.Values.Count > 0)
            {
                nsXmlWriter.WritePropertyName2("namedPatterns");
                WriteNamedPatterns(book, nsXmlWriter);
            }

            // customList is written in every lossless block, as an empty array when there are no
            // lists.
            nsXmlWriter.WritePropertyName2("customList");
            WriteCustomLists(book, nsXmlWriter);
            // sparklineExs is written whenever Tokens is non-null, even if it holds no tokens.
            if (book.Validations.Tokens != null)
            {
                nsXmlWriter.WritePropertyName2("sparklineExs");
                WriteSparklineTypes(book, nsXmlWriter);
            }

            if (!string.IsNullOrEmpty(book.hd))
            {
                nsXmlWriter.WritePropertyName2("dataManager");
                nsXmlWriter.WriteRawValue2(book.hd);
            }

            // The Protected flag is written under the key incrementalCalculation, and only when
            // true.
            if (book.Validations.Protected)
            {
                nsXmlWriter.WriteBoolProperty("incrementalCalculation", book.Validations.Protected);
            }

            // A non-zero Revision is written as the allowDragHeaderToMove value.
            if (book.Validations.Revision != 0)
            {
                nsXmlWriter.WriteIntProperty("allowDragHeaderToMove", book.Validations.Revision);
            }

            WriteFormatStringNames(book, nsXmlWriter);
            // Custom properties are written last, each key as a property name and its value
            // through ValueWriter, after all built-in settings.
            foreach (var entry in dictionary)
            {
                nsXmlWriter.WritePropertyName2(entry.Key);
                ValueWriter.WriteValue(nsXmlWriter, entry.Value);
            }

            nsXmlWriter.EndObject();
        }

        /// <summary>
        /// Writes an array of objects that each carry only a typeName taken from one token's Text.
        /// </summary>
        private void WriteSparklineTypes(SpreadsheetDocument book, JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.BeginArray();
            foreach (var at in book.Validations.Tokens)
            {
                nsXmlWriter.BeginObject();
                nsXmlWriter.WriteStringProperty("typeName", at.Text);
                nsXmlWriter.EndObject();
            }

            nsXmlWriter.EndArray();
        }

        /// <summary>
        /// Writes a flat object in which each Values key becomes a property holding its string
        /// value.
        /// </summary>
        private void WriteNamedPatterns(SpreadsheetDocument book, JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.BeginObject();
            foreach (var pair in book.Validations.Values)
            {
                nsXmlWriter.WriteStringProperty(pair.Key, pair.Value);
            }

            nsXmlWriter.EndObject();
        }

        /// <summary>
        /// Builds the style map and writes formatStringNames only when it has entries; an empty map
        /// writes nothing, not even the property name.
        /// </summary>
        private static void WriteFormatStringNames(SpreadsheetDocument book, JsonWriterBase nsXmlWriter)
        {
            var dictionary = SharedStyleCollector.BuildStyleMap(book);
            if (dictionary.Count > 0)
            {
                nsXmlWriter.WritePropertyName2("formatStringNames");
                nsXmlWriter.BeginArray();
                foreach (var value in dictionary.Values)
                {
                    nsXmlWriter.BeginObject();
                    nsXmlWriter.WriteStringProperty("name", value.f);
                    nsXmlWriter.WriteStringProperty("formula", value.g);
                    // The sheet tab name is optional and is left out when null or empty.
                    if (!string.IsNullOrEmpty(value.h))
                    {
                        nsXmlWriter.WriteStringProperty("sheetTabName", value.h);
                    }

                    // A missing row or column is written as 0 rather than being omitted.
                    nsXmlWriter.WriteIntProperty("row", value.i.GetValueOrDefault());
                    nsXmlWriter.WriteIntProperty("col", value.j.GetValueOrDefault());
                    nsXmlWriter.EndObject();
                }

                nsXmlWriter.EndArray();
            }
        }

        /// <summary>
        /// Writes an array of string arrays, one inner array per custom list, in collection order.
        /// </summary>
        private void WriteCustomLists(SpreadsheetDocument book, JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.BeginArray();
            var customListsCollection = book.Validations.Lists;
            foreach (var list in customListsCollection)
            {
                nsXmlWriter.WriteStringArray(list.ToArray());
            }

            nsXmlWriter.EndArray();
        }
    }

    /// <summary>
    /// Writes a property named by Name, here "version", whose object holds fixed file and product
    /// strings; it is used only as a head part of the lossless block.
    /// </summary>
    internal class VersionWriter : ExportPart
    {
        public VersionWriter()
          : base("version")
        {
        }

        public override void WriteElement(JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.WritePropertyName2(Name);
            nsXmlWriter.BeginObject();
            nsXmlWriter.WriteStringProperty("fileVer", "1.0");
            nsXmlWriter.WriteStringProperty("proName", "Document Solution for Excel-net");
            nsXmlWriter.WriteStringProperty("proVer", "9.1.4");
            nsXmlWriter.EndObject();
        }
    }
    /// <summary>
    /// Writes one pivot cache reference: its cache id and an rId taken from Index.
    /// </summary>
    internal class PivotCacheWriter : ExportPart, IIndexable
    {
        private readonly int cacheId;

        private int index;

        public PivotCacheWriter(int pivotCache)
          : base("pivotCache")
        {
            cacheId = pivotCache;
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public override void WriteAttributes(JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.WriteStringProperty("cacheId", cacheId.ToString(FormatContext.e));
            // Post-increment uses the current Index and then advances it, so a later call on the
            // same writer gets the next id.
            nsXmlWriter.WriteStringProperty("r:id", "rId" + (Index++));
        }
    }
    /// <summary>
    /// Queues one workbook view child for each item in Views3.Items, each built from root.Views.
    /// </summary>
    internal class BookViewsWriter : ExportPart
    {
        public BookViewsWriter(SpreadsheetDocument root)
          : base("bookViews")
        {
            for (int i = 0; i < root.Views3.Items.Count; i++)
            {
                nq.Add(new WorkbookViewWriter(root.Views));
            }
        }
    }
    /// <summary>
    /// Writes one workbook view's attributes; window position and size are always written, other
    /// attributes only when they differ from a default.
    /// </summary>
    internal class WorkbookViewWriter : ExportPart
    {
        private WorkbookViewModel view;

        public WorkbookViewWriter(WorkbookViewModel bookView)
          : base("workbookView")
        {
            view = bookView;
        }

        public override void WriteAttributes(JsonWriterBase nsXmlWriter)
        {
            // Visibility is written only when not Visible, after its enum name is passed through
            // VisibilityConverter.LowerFirst.
            if (view.Visibility != Visibility.Visible)
            {
                nsXmlWriter.WriteStringProperty("visibility", VisibilityConverter.LowerFirst(view.Visibility.ToString()));
            }

            // Written only when true, so the value is always "1"; showSheetTabs below is likewise
            // only ever written as "0".
            if (view.Minimized)
            {
                nsXmlWriter.WriteStringProperty("minimized", view.Minimized ? "1" : "0");
            }

            // Scrollbars are marked hidden only for the Hide mode; Auto and other modes write
            // nothing here.
            if (view.ShowHorizontalScroll == VisibilityMode.Hide)
            {
                nsXmlWriter.WriteStringProperty("showHorizontalScroll", "0");
            }

            if (view.ShowVerticalScroll == VisibilityMode.Hide)
            {
                nsXmlWriter.WriteStringProperty("showVerticalScroll", "0");
            }

            if (!view.ShowSheetTabs)
            {
                nsXmlWriter.WriteStringProperty("showSheetTabs", view.ShowSheetTabs ? "1" : "0");
            }

            nsXmlWriter.WriteStringProperty("xWindow", view.XWindow.ToString(FormatContext.e));
            nsXmlWriter.WriteStringProperty("yWindow", view.YWindow.ToString(FormatContext.e));
            nsXmlWriter.WriteStringProperty("windowWidth", view.WindowWidth.ToString(FormatContext.e));
            nsXmlWriter.WriteStringProperty("windowHeight", view.WindowHeight.ToString(FormatContext.e));
            // A tab ratio of 600 is the default here and is left out.
            if (view.TabRatio != 600)
            {
                nsXmlWriter.WriteStringProperty("tabRatio", view.TabRatio.ToString(FormatContext.e));
            }

            // firstSheet and activeTab are written only when non-zero.
            if (view.ai != 0)
            {
                nsXmlWriter.WriteStringProperty("firstSheet", view.ai.ToString(FormatContext.e));
            }

            if (view.aj != 0)
            {
                nsXmlWriter.WriteStringProperty("activeTab", view.aj.ToString(FormatContext.e));
            }

            if (!view.AutoFilterDateGrouping)
            {
                nsXmlWriter.WriteStringProperty("autoFilterDateGrouping", view.AutoFilterDateGrouping ? "1" : "0");
            }
        }
    }
    /// <summary>
    /// Writes the sheet list; its Index supplies rId values that must match those from
    /// WorkbookWriter2.WriteRelationships.
    /// </summary>
    internal class SheetsWriter : ExportPart, IIndexable
    {
        private SpreadsheetDocument book;
        private int index;
        public SheetsWriter(SpreadsheetDocument root)
          : base("sheets")
        {
            book = root;
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }
        /// <summary>
        /// Writes an array under the ColorPrefix name, with one object per sheet tagged with
        /// NodePrefix "sheet", in the order GetSheets returns them.
        /// </summary>
        public override void WriteContent(JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
            nsXmlWriter.BeginArray();
            var seipWorksheets = book.GetSheets(false);
            foreach (var worksheet in seipWorksheets)
            {
                nsXmlWriter.BeginObject();
                nsXmlWriter.WriteStringProperty(XmlNames.NodePrefix, "sheet");
                nsXmlWriter.WriteStringProperty("name", XmlEscaping.EscapeInvalidChars(worksheet.Name));
                // The sheetId value comes from the sheet's UsedRangeCount, formatted with
                // FormatContext.e.
                nsXmlWriter.WriteStringProperty("sheetId", worksheet.UsedRangeCount.ToString(FormatContext.e));
                if (worksheet.Visible != Visibility.Visible)
                {
                    nsXmlWriter.WriteStringProperty("state", VisibilityConverter.LowerFirst(worksheet.Visible.ToString()));
                }

                // Protected sheets get an empty r:id and leave Index unchanged, so the next
                // unprotected sheet takes the id it would have had without them.
                if (worksheet.IsProtected)
                {
                    nsXmlWriter.WriteStringProperty("r:id", string.Empty);
                }
                else
                {
                    nsXmlWriter.WriteStringProperty("r:id", "rId" + Index++);
                }

                // A selected tab adds a nested lossless object holding tabSelected "1".
                if (worksheet.SheetView.l)
                {
                    nsXmlWriter.WritePropertyName2(XmlNames.LosslessFormat);
                    nsXmlWriter.BeginObject();
                    nsXmlWriter.WriteStringProperty("tabSelected", "1");
                    nsXmlWriter.EndObject();
                }

                nsXmlWriter.EndObject();
            }

            nsXmlWriter.EndArray();
        }
    }
    /// <summary>
    /// Writes calculation settings; calcId is always written as "0", and the rest appear only when
    /// they differ from their defaults.
    /// </summary>
    internal class CalcPrWriter : ExportPart
    {
        private SpreadsheetDocument book;
        public CalcPrWriter(SpreadsheetDocument root)
          : base("calcPr")
        {
            book = root;
        }

        public override void WriteAttributes(JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.WriteStringProperty("calcId", "0");
            if (book.Tables.Mode == CalculationMode.Manual)
            {
                nsXmlWriter.WriteStringProperty("calcMode", "manual");
            }

            // refMode R1C1 is written when the document reports IsCalculating.
            if (book.IsCalculating)
            {
                nsXmlWriter.WriteStringProperty("refMode", "R1C1");
            }

            if (book.CellMap.ee)
            {
                nsXmlWriter.WriteStringProperty("iterate", "1");
            }

            // The iteration count is written only when it is not 100.
            if (book.CellMap.eg != 100)
            {
                nsXmlWriter.WriteStringProperty("iterateCount", book.CellMap.eg.ToString());
            }

            // The delta is compared exactly with 0.001 and formatted with the invariant culture,
            // so a value of 0.0005 writes "0.0005" with a dot as the decimal separator.
            if (book.CellMap.eh != 0.001)
            {
                nsXmlWriter.WriteStringProperty("iterateDelta", book.CellMap.eh.ToString(CultureInfo.InvariantCulture));
            }
        }
    }
    /// <summary>
    /// Writes the defined names section, skipping names that are hidden or filtered out as unused.
    /// </summary>
    internal class DefinedNamesWriter : ExportPart
    {
        private readonly SpreadsheetDocument book;
        private readonly WorkbookExportContext context;
        public DefinedNamesWriter(SpreadsheetDocument root, WorkbookExportContext ctx)
          : base("definedNames")
        {
            book = root;
            context = ctx;
        }

        public override void WriteContent(JsonWriterBase nsXmlWriter)
        {
            // Unused-name filtering applies when SaveOptions excludes unused names; the visibility
            // flags are computed once and stored on the shared context, so later writers using the
            // same context reuse them.
            var filterUnusedName = !context.SaveOptions.IncludeUnusedNames;
            if (filterUnusedName && context.VisibilityFlags == null)
            {
                context.VisibilityFlags = book.CellMap.gl();
            }

            // With no names, the method returns before writing any property, so the section has no
            // content.
            if (book.CellMap.ek.ez <= 0)
            {
                return;
            }
            nsXmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
            nsXmlWriter.BeginArray();
            foreach (var externDefinedName in book.CellMap.ek)
            {
                // Asks WorkbookWriter.IsDefinedNameExcluded whether this name should be dropped,
                // using the cached flags and the filter switch.
                var isUnusedName = WorkbookWriter.IsDefinedNameExcluded(context.VisibilityFlags, externDefinedName.FontName, null, filterUnusedName);
                if (externDefinedName.IsHidden || isUnusedName)
                {
                    continue;
                }

                nsXmlWriter.BeginObject();
                nsXmlWriter.WriteStringProperty(XmlNames.NodePrefix, "definedName");
                nsXmlWriter.WriteStringProperty("name", externDefinedName.FontName);
                if (!string.IsNullOrEmpty(externDefinedName.Color))
                {
                    // Comments are cut to at most 255 characters, e.g. a 300-character comment
                    // keeps its first 255 and a 40-character one is written whole.
                    nsXmlWriter.WriteStringProperty("comment", externDefinedName.Color.Substring(0, externDefinedName.Color.Length >= 255 ? 255 : externDefinedName.Color.Length));
                }

                // IsBold on a name is written as hidden "1".
                if (externDefinedName.IsBold)
                {
                    nsXmlWriter.WriteStringProperty("hidden", "1");
                }

                // isReadOnly is written for every name that is kept, true or false.
                nsXmlWriter.WriteBoolProperty("isReadOnly", externDefinedName.IsLocked);
                // The name's Text is written as the single element of an array under the
                // ColorPrefix name.
                nsXmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
                nsXmlWriter.BeginArray();
                nsXmlWriter.WriteString(externDefinedName.Text);
                nsXmlWriter.EndArray();
                nsXmlWriter.EndObject();
            }

            nsXmlWriter.EndArray();
        }
    }
    /// <summary>
    /// Writes one externalReference entry per external reference, each with an rId from Index.
    /// </summary>
    internal class ExternalReferencesWriter : ExportPart, IIndexable
    {
        private readonly SpreadsheetDocument book;
        private int index;
        public ExternalReferencesWriter(SpreadsheetDocument bookInternal)
          : base("externalReferences")
        {
            book = bookInternal;
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }
        public override void WriteContent(JsonWriterBase nsXmlWriter)
        {
            nsXmlWriter.WritePropertyName2(XmlNames.ColorPrefix);
            nsXmlWriter.BeginArray();
            for (int i = 0; i < book.ExternalReferences.Count; i++)
            {
                nsXmlWriter.BeginObject();
                nsXmlWriter.WriteStringProperty(XmlNames.NodePrefix, "externalReference");
                // These ids must line up with WriteRelationships, which numbers external links
                // right after the unprotected sheets.
                nsXmlWriter.WriteStringProperty("r:id", "rId" + Index++);
                nsXmlWriter.EndObject();
            }

            nsXmlWriter.EndArray();
        }
    }
}
