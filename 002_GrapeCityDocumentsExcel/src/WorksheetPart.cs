/*
 * Turns one worksheet into a JSON-shaped part written through JsonWriterBase. The constructor
 * builds an ordered list of sub-part serializers. WriteAttributes writes the sheet's order number.
 * WriteRelationships writes numbered rId entries for pivot tables, hyperlinks, tables, drawings,
 * control properties, slicers, timelines and comments, and WriteElement writes the lossless sheet
 * settings such as defined names, header data, row and column infos, styles and extra properties.
 * BuildLayout separately computes and caches a WorksheetLayout from the data extent, style ranges
 * and save options, and can set Parent.Mode on the way. The drawing parts' rId numbers are fixed
 * in the constructor by FirstDrawingRelationship and must match the order in which
 * WriteRelationships later emits them; the attachments node is filled in the constructor and read
 * back by WriteElement.
 */
using GrapeCity.Documents.Excel.Reader;
using GrapeCity.Documents.Excel.Drawing;
using GrapeCity.Documents.Excel.AutoIo;
using GrapeCity.Documents.Excel.AutoIo.Styles;
using GrapeCity.Documents.Excel.AutoIo.WorksheetStyles;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

#nullable disable
namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// IsRequired returns true unconditionally, and Index is exposed through IIndexable starting at
    /// the sheet's pivot table count plus one.
    /// </summary>
    internal class WorksheetPart : ExportPart, IIndexable
    {
        private readonly Worksheet2 ws;
        private readonly SpreadsheetDocument bookInfo;

        /// <summary>
        /// Set in the constructor when VmlShapeBuilder.b returns non-null for the sheet; it decides
        /// both the LegacyDrawingPart and the first vmlDrawing relationship.
        /// </summary>
        private readonly bool hasDrawings;
        /// <summary>
        /// Copied from Pictures.HasDrawingPart; it decides the DrawingPart and the drawing
        /// relationship, and shifts the rId numbers of both legacy drawing parts up by one.
        /// </summary>
        private readonly bool useVmlDrawing;
        /// <summary>
        /// True only when PrintSetup.zl is non-null and its b.h is set; it decides the
        /// LegacyDrawingHFPart and the second vmlDrawing relationship, which always comes last of
        /// the three drawing entries.
        /// </summary>
        private readonly bool useVmlDrawingRight;
        /// <summary>
        /// Passed in by the caller; WriteRelationships advances its index fields each time it
        /// writes a target, so file numbers keep rising across every use of the same counters
        /// object.
        /// </summary>
        private RelationshipCounters rels;
        /// <summary>
        /// Key under which the constructor registers the collected attachments in Parent.Notes.
        /// </summary>
        private readonly string sheetStyleInsert;
        /// <summary>
        /// Filled by CollectAttachments in the constructor when the sheet has alignment entries;
        /// WriteElement later writes this same node as "attachments", and both sides test the same
        /// condition.
        /// </summary>
        private readonly JObjectNode attachments = new JObjectNode();
        /// <summary>
        /// Written as the "order" attribute by WriteAttributes.
        /// </summary>
        private readonly int sheetNumber;
        /// <summary>
        /// Backing field of Index; the constructor sets it to the pivot table count plus one and
        /// the public setter can replace it.
        /// </summary>
        private int excelSheetIndex;
        /// <summary>
        /// Cache for BuildLayout; once set, later calls return it even if the sheet or the save
        /// options have changed since.
        /// </summary>
        private WorksheetLayout result;

        public WorksheetPart(SpreadsheetDocument bookInfo, Worksheet2 worksheet, RelationshipCounters relationshipsSerializer, WorkbookExportContext parent, string sheetStyleInsert, int sheetNo)
            : base(SheetPartElementNames.Worksheet)
        {
            // Parent is assigned first because ColumnsPart, SheetDataPart and several later
            // sub-parts are handed Parent as they are built.
            this.Parent = parent;
            this.ws = worksheet;
            this.bookInfo = bookInfo;
            this.sheetNumber = sheetNo;
            this.rels = relationshipsSerializer;
            // With two pivot tables in Conditions.Tables the initial Index is 3.
            this.Index = worksheet.Conditions.Tables.Count + 1;
            this.sheetStyleInsert = sheetStyleInsert;

            // Sub-parts are added in a fixed sequence; conditional ones are left out entirely
            // rather than added empty.
            Serializers.Add(new SheetPropertiesPart(worksheet));
            Serializers.Add(new DimensionPart(worksheet, this));
            Serializers.Add(new SheetViewsPart(worksheet));
            Serializers.Add(new SheetFormatPart(worksheet));
            Serializers.Add(new ColumnsPart(worksheet, Parent));

            // Attachments are collected only when the alignment model's k is above zero, the same
            // test WriteElement uses before writing them.
            if (this.ws.Alignments.e.Model.k > 0)
            {
                var attachmentList = new List<AttachmentEntry>();
                this.attachments.CollectAttachments(this.ws.Alignments, attachmentList);
                // The collected list and the attachments node's d dictionary are registered with
                // the parent context under this sheet's style key.
                Parent.Notes.Add(new NoteItem(this.sheetStyleInsert, attachmentList, this.attachments.d));
            }

            // SheetDataPart is created after the collection step, so it receives the attachments
            // node's f member after CollectAttachments has run.
            Serializers.Add(new SheetDataPart(worksheet, Parent, this.attachments.f, this));

            Serializers.Add(new SheetProtectionPart(worksheet));

            if (this.ws.AutoFilterMode)
            {
                Serializers.Add(new AutoFilterPart(worksheet, Parent));
            }

            Serializers.Add(new MergeCellsPart(worksheet, Parent));

            Serializers.Add(new ConditionalFormattingPart(worksheet) { Parent = Parent });

            Serializers.Add(new DataValidationsPart(worksheet));

            Serializers.Add(new PrintOptionsPart(worksheet.PrintSetup.zh));
            Serializers.Add(new PageMarginsPart(worksheet.PrintSetup.zi, worksheet.PrintSetup.zj));

            Serializers.Add(new PageSetupPart(worksheet.PrintSetup.zj));

            // The header/footer part is added only when PrintSetup.zk is non-null.
            if (worksheet.PrintSetup.zk != null)
            {
                Serializers.Add(new SheetHeaderFooterPart(worksheet.PrintSetup.zk));
            }

            var autofilterChangeSerializer = new IgnoredErrorsPart(worksheet);
            Serializers.Add(autofilterChangeSerializer);

            useVmlDrawing = worksheet.Pictures.HasDrawingPart;
            if (useVmlDrawing)
            {
                // This Index is the rId number WriteRelationships gives the drawing relationship,
                // since that entry directly follows the pivot table, hyperlink and table entries.
                Serializers.Add(new DrawingPart() { Index = FirstDrawingRelationship() });
            }

            hasDrawings = VmlShapeBuilder.b(worksheet, null) != null;
            if (hasDrawings)
            {
                // Worked example: one pivot table, no qualifying hyperlinks and one table give
                // FirstDrawingRelationship() = 3; with a drawing part this legacy drawing gets
                // rId4, without one it gets rId3.
                Serializers.Add(new LegacyDrawingPart() { Index = FirstDrawingRelationship() + (useVmlDrawing ? 1 : 0) });
            }

            useVmlDrawingRight = worksheet.PrintSetup.zl != null && worksheet.PrintSetup.zl.b.h;
            if (useVmlDrawingRight)
            {
                // The header/footer legacy drawing follows both other drawing relationships;
                // continuing the example with both present it gets rId5. These offsets must stay
                // in step with the order of the three drawing blocks in WriteRelationships.
                Serializers.Add(new LegacyDrawingHFPart() { Index = FirstDrawingRelationship() + (useVmlDrawing ? 1 : 0) + (hasDrawings ? 1 : 0) });
            }

            Serializers.Add(new HyperlinksPart(worksheet, Parent));

            // Page breaks are added only for non-null, non-empty lists, row breaks before column
            // breaks.
            var rowBreaks = worksheet.PrintSetup.zm;
            if (rowBreaks != null && rowBreaks.Count > 0)
                Serializers.Add(new PageBreaksPart(rowBreaks, "rowBreaks"));

            var colBreaks = worksheet.PrintSetup.zn;
            if (colBreaks != null && colBreaks.Count > 0)
                Serializers.Add(new PageBreaksPart(worksheet.PrintSetup.zn, "colBreaks"));

            Serializers.Add(new TablePartsPart(worksheet, Parent));
            // The extension list part is added last, and its Parent is set through the ExportPart
            // cast.
            var lastSerializer = new SheetExtensionListPart(worksheet);
            ((ExportPart)lastSerializer).Parent = Parent;
            Serializers.Add(lastSerializer);
        }

        /// <summary>
        /// The number of the drawing's relationship id, as WriteRelationships numbers the part's
        /// relationships: after the pivot tables', the hyperlinks' and the tables' (the legacy
        /// drawings' follow it, in the order they are written).
        /// </summary>
        private int FirstDrawingRelationship()
        {
            // Counting starts at 1, as relNum does in WriteRelationships.
            int number = ws.Conditions.Tables.Count + ws.Tables.Tables.Count + 1;
            foreach (Hyperlink2 hyperlink in ws.Names.Items)
            {
                // This filter must stay identical to the hyperlink filter in WriteRelationships,
                // or the drawing parts will carry rId numbers that point at other entries.
                if (!hyperlink.IsExternal && !String.IsNullOrEmpty(hyperlink.SubAddress))
                {
                    number++;
                }
            }
            return number;
        }

        public override bool IsRequired
        {
            get
            {
                return true;
            }
        }

        public int Index { get => excelSheetIndex; set => excelSheetIndex = value; }

        public Worksheet2 Worksheet
        {
            get { return this.ws; }
        }

        public WorksheetLayout BuildLayout()
        {
            // The first computed layout is returned to every later caller.
            if (result != null)
            {
                return result;
            }
            // When empty region cells are left out, Parent.Mode is replaced by a range from the
            // origin to the used range's end; this is shared state on the parent context, and it
            // is read back several times further down.
            if (!Parent.SaveOptions.IncludeEmptyRegionCells)
            {
                UsedRangeType option = UsedRangeType.All;
                // This version's used range kinds hold no "ignore empty level / merged border
                // settings" flags to take out of All: every kind counts.
                var usedRange = ws.GetUsedRange(option, null, ExportMode.Default, false);
                Parent.Mode = new CellRange5(0, 0, usedRange.EndRow, usedRange.EndColumn);
            }

            var dataRange = GetSheetDataRange(ws);
            // A selected sheet reports at least 200 rows and 20 columns: a data range of (50, 5)
            // becomes (200, 20), while (300, 25) stays as is.
            if (ws.IsSelected)
            {
                dataRange = new Tuple<int, int>(Math.Max(dataRange.Item1, 200), Math.Max(dataRange.Item2, 20));
            }
            var resultDataRange = dataRange;
            // With styles included the result range is the element-wise maximum of the data range
            // and the merge extent: data (200, 20) and merge extent (150, 30) give (200, 30). Only
            // the IgnoreRangeOutOfRowColumnCount clipping and the returned layout use this wider
            // range; everything else keeps dataRange.
            if (Parent.SaveOptions.IncludeStyles)
            {
                Tuple<int, int> styleRange = ws.GetMergeExtent();
                resultDataRange = new Tuple<int, int>(Math.Max(dataRange.Item1, styleRange.Item1), Math.Max(dataRange.Item2, styleRange.Item2));
            }

            // The sparkline operand receives the sheet's cell range first and then each model
            // range that exists; the CellStyleRanges result is passed through q with the data
            // range before it is added.
            var sparkline = new CalcOperand();

            sparkline.n(ws.GetCellRange());
            var bindingSparklineGroup = Parent.Model.GetOrAddEntry(ws.Name).Builder.CellStyleRanges;
            if (bindingSparklineGroup != null)
            {
                var bindingSparkline = bindingSparklineGroup.av();
                bindingSparkline.q(new CellRange5(0, 0, dataRange.Item1, dataRange.Item2));
                sparkline.n(bindingSparkline);
            }
            var tableRowSparkline = ws.RowOptions.e.Model.av();
            // The row, column, cell and band models are added only when av returns non-null and
            // its i is above zero.
            if (tableRowSparkline != null && tableRowSparkline.i > 0)
            {
                sparkline.n(tableRowSparkline);
            }
            var tableColSparkline = ws.ColumnOptions.e.Model.av();
            if (tableColSparkline != null && tableColSparkline.i > 0)
            {
                sparkline.n(tableColSparkline);
            }
            var tableCellSparkline = ws.RowOptions.f.Model.av();
            if (tableCellSparkline != null && tableCellSparkline.i > 0)
            {
                sparkline.n(tableCellSparkline);
            }
            var bandSparklineGroup = ws.CellTexts.e.Model.av();
            if (bandSparklineGroup != null && bandSparklineGroup.i > 0)
            {
                sparkline.n(bandSparklineGroup);
            }
            // With empty region cells excluded, q is applied with the Parent.Mode set above,
            // before Transpose.
            if (!Parent.SaveOptions.IncludeEmptyRegionCells)
            {
                sparkline.q(Parent.Mode);
            }
            sparkline.Transpose();

            var rowOffsetsHolder = Parent.Model.Entries[ws.Name].Builder.RowStyleRanges;
            var rowOffsets = rowOffsetsHolder == null ? new CellRefSet() : rowOffsetsHolder.at();
            var rowSizes = ws.Rows.HeightsWithOutline.Copy();
            rowSizes.JoinEqualRuns();
            rowOffsets.r(rowSizes.at());
            rowOffsets.r(ws.Rows.ao);
            rowOffsets.r(ws.Rows.FontRanges);
            rowOffsets.r(ws.Rows.aw);
            rowOffsets.r(ws.Rows.ax);
            rowOffsets.r(ws.Rows.at.at());
            // For a dirty row collection each span in ay is added one at a time, skipping spans
            // whose start gives ah equal to af; otherwise ay is added whole and, with empty region
            // cells excluded, u is applied with Parent.Mode's row and positive row count.
            if (ws.Rows.IsDirty)
            {
                foreach (IndexSpan iv in (IEnumerable<IndexSpan>)ws.Rows.ay)
                {
                    if (ws.Rows.ah(iv.iux, true) == ws.Rows.af)
                        continue;

                    // Span length is clipped to Parent.Mode.EndRow only when empty region cells
                    // are excluded: a span starting at row 10 with c = 8 and EndRow 15 gives 18 >
                    // 15, so m = 15 - 10 = 5; with EndRow 20 it keeps 8.
                    int m = !Parent.SaveOptions.IncludeEmptyRegionCells
                        ? iv.iux + iv.c <= Parent.Mode.EndRow
                        ? iv.c
                        : Parent.Mode.EndRow - iv.iux
                        : iv.c;
                    rowOffsets.p(iv.iux, m);
                }
            }
            else
            {
                rowOffsets.r(ws.Rows.ay);
                if (!Parent.SaveOptions.IncludeEmptyRegionCells)
                {
                    if (Parent.Mode.RowCount > 0)
                    {
                        rowOffsets.u(Parent.Mode.Row, Parent.Mode.RowCount);
                    }
                }
            }
            // Each row listed in au is added as a single row.
            foreach (var i in ws.Rows.au)
                rowOffsets.p(i, 1);

            // rows is built from the set's ae() and then receives the sparkline operand's spans,
            // so the layout's row list covers both.
            var rows = rowOffsets.ae();
            foreach (var sparklineRow in sparkline)
                rows.p(sparklineRow.ivk, sparklineRow.d);

            // The sheet data is refreshed before the stored columns and the formula writer are
            // taken.
            ws.Data.Refresh();

            var cols = ws.ChartObjects.GetStoredColumns();

            var allCellSerializers = new FormulaXmlWriter(ws.Formulas, false);

            // u is applied with the data range first; with IgnoreRangeOutOfRowColumnCount it is
            // applied again with the result range, which the steps above make at least as large.
            rows.u(0, dataRange.Item1);
            sparkline.q(new CellRange5(0, 0, dataRange.Item1, dataRange.Item2));
            if (Parent.SaveOptions.IgnoreRangeOutOfRowColumnCount)
            {
                rows.u(0, resultDataRange.Item1);
                sparkline.q(new CellRange5(0, 0, resultDataRange.Item1, resultDataRange.Item2));
            }


            CalcOperand floatingObject = null;
            // floatingObject stays null when binding sources are included; the layout receives it
            // either way.
            if (!Parent.SaveOptions.IncludeBindingSource)
            {
                floatingObject = ws.BuildOccupiedRanges();
            }
            result = new WorksheetLayout(resultDataRange, sparkline, bindingSparklineGroup, rowOffsetsHolder, rows, cols, allCellSerializers, floatingObject);
            return result;
        }

        Tuple<int, int> GetSheetDataRange(Worksheet2 a)
        {
            // IncludeStyles and IncludeEmptyRegionCells are both passed negated, and the last
            // argument is always true.
            SjsSaveOptions options = Parent.SaveOptions;
            return a.GetPrintMargins(!options.IncludeStyles, !options.IncludeEmptyRegionCells, options.IgnoreRangeOutOfRowColumnCount, true);
        }

        public override void WriteAttributes(JsonWriterBase a)
        {
            a.WriteIntProperty("order", sheetNumber);
        }

        public override void WriteRelationships(JsonWriterBase a)
        {
            // With styles excluded, no relationship entries are written at all and the counters
            // object is left unchanged.
            if (!Parent.SaveOptions.IncludeStyles)
                return;

            // Ids run rId1, rId2 and so on in this fixed order: pivot tables, hyperlinks, tables,
            // drawing, the two vml drawings, control properties, slicers, timeline, comments,
            // threaded comments.
            int relNum = 1;

            var sheet = ws.Conditions;

            // Each pivot table target takes the current pivotTableIndex, which increments once per
            // entry.
            for (int i = 0; i < sheet.Tables.Count; ++i)
            {
                RelationshipWriter.WriteRelationship(a, string.Concat("rId", (relNum++).ToString()), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotTable", string.Concat("../pivotTables/pivotTable", rels.pivotTableIndex++.ToString(), ".xml"), null);
            }

            IHyperlinks2 hyperlinks = ws.Names;

            for (int i = 0; i < ws.Names.Items.Count; i++)
            {
                Hyperlink2 hyperlink = hyperlinks.Items[i];
                // Only internal hyperlinks with a non-empty SubAddress get an entry, each marked
                // External with its SubAddress as the target.
                if (!hyperlink.IsExternal && !String.IsNullOrEmpty(hyperlink.SubAddress))
                {
                    // A SubAddress starting with "mailto:" and a ScreenTip other than "" gets the
                    // tip appended as a subject: "mailto:x" with tip "Hi" becomes
                    // "mailto:x?subject=Hi".
                    if (hyperlink.SubAddress.IndexOf("mailto:", System.StringComparison.Ordinal) == 0 && hyperlink.ScreenTip != "")
                        RelationshipWriter.WriteRelationship(a, string.Concat("rId", (relNum++).ToString()), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink", hyperlink.SubAddress + "?subject=" + hyperlink.ScreenTip, "External");
                    else
                        RelationshipWriter.WriteRelationship(a, string.Concat("rId", (relNum++).ToString()), "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink", hyperlink.SubAddress, "External");
                }
            }

            // Table entries are written field by field with the same four properties the drawing
            // entries below use.
            for (int i = 0; i < ws.Tables.Tables.Count; ++i)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", string.Concat("rId", (relNum++).ToString()));
                a.WriteStringProperty("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/table");
                a.WriteStringProperty("Target", string.Concat("../tables/table", rels.tableIndex++.ToString(), ".xml"));
                a.EndObject();
            }

            if (this.useVmlDrawing)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", string.Concat("rId", (relNum++).ToString()));
                a.WriteStringProperty("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing");
                a.WriteStringProperty("Target", string.Concat("../drawings/drawing", rels.drawingIndex++.ToString(), ".xml"));
                a.EndObject();
            }

            if (hasDrawings)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", string.Concat("rId", (relNum++).ToString()));
                a.WriteStringProperty("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing");
                a.WriteStringProperty("Target", string.Concat("../drawings/vmlDrawing", rels.vmlDrawingIndex++.ToString(), ".xml"));
                a.EndObject();
            }

            // The header/footer vml drawing shares vmlDrawingIndex with the entry above, so with
            // both present they target consecutive vmlDrawing file numbers.
            if (this.useVmlDrawingRight)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", string.Concat("rId", (relNum++).ToString()));
                a.WriteStringProperty("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing");
                a.WriteStringProperty("Target", string.Concat("../drawings/vmlDrawing", rels.vmlDrawingIndex++.ToString(), ".xml"));
                a.EndObject();
            }

            // One control properties entry is written per item in Extents.ce.
            foreach (var pair in this.ws.Extents.ce)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", "rId" + relNum++);
                a.WriteStringProperty("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/ctrlProp");
                a.WriteStringProperty("Target", "../ctrlProps/ctrlProp" + rels.ctrlPropIndex++ + ".xml");
                a.EndObject();
            }

            // At most two slicer entries are written, however many slicers there are: one if any
            // slicer's cache has a Table, one if any cache has no Table but a non-empty Tables
            // list; lookups that are not a SlicerCache3 count for neither.
            if (this.ws.Outlines.qa.Count > 0)
            {
                bool hasSlicerDef = false, hasSlicerSource = false;
                foreach (Slicer3 item in this.ws.Outlines.qa)
                {
                    var sli = this.ws.Book.Charts.pv[item.CacheName] as SlicerCache3;
                    if (sli != null)
                    {
                        if (sli.Table != null)
                            hasSlicerDef = true;
                        else if (sli.Tables != null && sli.Tables.Count > 0)
                            hasSlicerSource = true;
                    }
                }
                if (hasSlicerDef)
                {
                    a.BeginObject();
                    a.WriteStringProperty("n_", "Relationship");
                    a.WriteStringProperty("Id", "rId" + relNum++);
                    a.WriteStringProperty("Type", "http://schemas.microsoft.com/office/2007/relationships/slicer");
                    a.WriteStringProperty("Target", "../slicers/slicer" + rels.slicerIndex++ + ".xml");
                    a.EndObject();
                }
                if (hasSlicerSource)
                {
                    a.BeginObject();
                    a.WriteStringProperty("n_", "Relationship");
                    a.WriteStringProperty("Id", "rId" + relNum++);
                    a.WriteStringProperty("Type", "http://schemas.microsoft.com/office/2007/relationships/slicer");
                    a.WriteStringProperty("Target", "../slicers/slicer" + rels.slicerIndex++ + ".xml");
                    a.EndObject();
                }
            }

            // A single timeline entry is written when Merges.qj is non-empty.
            if (this.ws.Merges.qj.Count > 0)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", "rId" + relNum++);
                a.WriteStringProperty("Type", "http://schemas.microsoft.com/office/2011/relationships/timeline");
                a.WriteStringProperty("Target", "../timelines/timeline" + rels.timelineIndex++ + ".xml");
                a.EndObject();
            }

            // The comments entry is written when bl.g has items or Sparklines is non-empty; the
            // threaded comments entry below depends on Sparklines alone.
            if (this.ws.Comments2.bl.g.Count > 0 || this.ws.Sparklines.Count > 0)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", "rId" + relNum++);
                a.WriteStringProperty("Type", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments");
                a.WriteStringProperty("Target", "../comments" + rels.commentsIndex++ + ".xml");
                a.EndObject();
            }

            if (this.ws.Sparklines.Count > 0)
            {
                a.BeginObject();
                a.WriteStringProperty("n_", "Relationship");
                a.WriteStringProperty("Id", "rId" + relNum++);
                a.WriteStringProperty("Type", "http://schemas.microsoft.com/office/2017/10/relationships/threadedComment");
                a.WriteStringProperty("Target", "../threadedComments/threadedComment" + rels.threadedCommentIndex++ + ".xml");
                a.EndObject();
            }
        }

        public override void WriteElement(JsonWriterBase a)
        {
            // Every setting below is written inside one object under the lossless-format property
            // name, closed at the end of this method.
            a.WritePropertyName2(XmlNames.LosslessFormat);
            a.BeginObject();
            a.WriteBoolProperty(XmlNames.AllowCellOverflowAttribute, true);
            // ApplyTransform is switched on only while the sheet-scoped defined names array is
            // written, and switched back off right after it.
            if (this.ws.Formulas.ek.ez > 0)
            {
                a.ApplyTransform = true;
                var flag = !Parent.SaveOptions.IncludeUnusedNames;
                // VisibilityFlags is computed from the book's CellMap only when unused names are
                // to be excluded, and is then kept on Parent for later sheets.
                if (flag && Parent.VisibilityFlags == null)
                {
                    Parent.VisibilityFlags = bookInfo.CellMap.gl();
                }
                a.WritePropertyName2("definedNames");
                a.BeginArray();
                foreach (var name in this.ws.Formulas.ek)
                {
                    // Each kept defined name carries the sheet's Index as localSheetId and its
                    // Text as the single element of an array.
                    if (!WorkbookWriter.IsDefinedNameExcluded(Parent.VisibilityFlags, name.FontName, this.ws.Name, flag))
                    {
                        a.BeginObject();
                        a.WriteStringProperty(XmlNames.NodePrefix, "definedName");
                        a.WriteStringProperty("name", name.FontName);
                        if (!String.IsNullOrEmpty(name.Color))
                        {
                            // Comments are capped at 255 characters: a 300-character Color value
                            // keeps its first 255, a 40-character one is written whole.
                            a.WriteStringProperty("comment", name.Color.Substring(0, name.Color.Length >= 255 ? 255 : name.Color.Length));
                        }
                        a.WriteBoolProperty("isReadOnly", name.IsLocked);
                        a.WriteIntProperty("localSheetId", this.ws.Index);
                        a.WritePropertyName2(XmlNames.ColorPrefix);
                        a.BeginArray();
                        a.WriteString(name.Text);
                        a.EndArray();
                        a.EndObject();
                    }
                }
                a.EndArray();
                a.ApplyTransform = false;
            }

            if (this.Parent.SaveOptions.IncludeStyles)
            {
                EmitDefaultStyle(a);
            }

            if (this.ws.SheetView.Pane != null)
            {
                // Frozen row and column counts are written only for Frozen and FrozenSplit panes.
                if (this.ws.SheetView.Pane.State == PaneType.Frozen || this.ws.SheetView.Pane.State == PaneType.FrozenSplit)
                {
                    a.WriteIntProperty("frozenRowCount", this.ws.SheetView.Pane.FrozenRows);
                    a.WriteIntProperty("frozenColCount", this.ws.SheetView.Pane.FrozenColumns);
                }
            }

            // The frozen line colour is omitted when it equals ColorValue.mre.
            if (this.ws.SheetView.FrozenLineColor != ColorValue.mre)
                a.WriteStringProperty("frozenlineColor", StyleConverter3.ToRgbString(this.ws.SheetView.FrozenLineColor, 0));

            // selectionPolicy is omitted for MultiRange and selectionUnit for Cell, so only the
            // other values reach the output.
            if (this.ws.Selection.RangeType != SelectionType.MultiRange)
            {
                a.WriteIntProperty("selectionPolicy", (int)this.ws.Selection.RangeType);
            }
            if (this.ws.Selection.Scope != CellScope.Cell)
            {
                a.WriteIntProperty("selectionUnit", (int)this.ws.Selection.Scope);
            }
            if (Parent.SaveOptions.IncludeStyles)
            {
                a.WriteIntProperty("frozenTrailingRowCount", ws.SheetView.FrozenTrailingRowCount);
                a.WriteBoolProperty("frozenTrailingRowStickToEdge", ws.SheetView.FrozenTrailingRowStickToEdge);
                a.WriteIntProperty("frozenTrailingColCount", ws.SheetView.FrozenTrailingColumnCount);
                a.WriteBoolProperty("frozenTrailingColumnStickToEdge", ws.SheetView.FrozenTrailingColumnStickToEdge);
            }
            // The gridline object is written when either explicit gridline flag is set or
            // SheetView's g or o is false. Explicit flags take precedence; without them, g being
            // false turns both directions off. The colour is TabColor2 when o is false, otherwise
            // the fixed grey value.
            if (this.ws.SheetView.ShowHorizontalGridlines != null ||
                this.ws.SheetView.ShowVerticalGridlines != null ||
                (!this.ws.SheetView.g || !this.ws.SheetView.o))
            {
                a.WritePropertyName2("gridline");
                a.BeginObject();
                if (this.ws.SheetView.ShowHorizontalGridlines != null || this.ws.SheetView.ShowVerticalGridlines != null)
                {
                    if (this.ws.SheetView.ShowHorizontalGridlines != null)
                        a.WriteBoolProperty("showHorizontalGridline", this.ws.SheetView.ShowHorizontalGridlines.Value);
                    if (this.ws.SheetView.ShowVerticalGridlines != null)
                        a.WriteBoolProperty("showVerticalGridline", this.ws.SheetView.ShowVerticalGridlines.Value);
                }
                else
                {
                    if (!this.ws.SheetView.g)
                    {
                        a.WriteBoolProperty("showHorizontalGridline", false);
                        a.WriteBoolProperty("showVerticalGridline", false);
                    }
                }

                if (!this.ws.SheetView.o)
                {
                    var color = this.ws.TabColor2;
                    a.WriteStringProperty("color", StyleConverter3.ToHexString(color, 0));
                }
                else
                    a.WriteStringProperty("color", "rgb(212, 212, 212)");
                a.EndObject();
            }

            // Row header data comes from serializing PreviousSheet when it exists; otherwise
            // TextOption1 is written as raw JSON when non-empty.
            if (this.ws.PreviousSheet != null)
            {
                a.WritePropertyName2("rowHeaderData");
                JsonStringBuilder sb = new JsonStringBuilder();
                var du = new SheetSerializer();
                du.WriteSheet(this.ws.PreviousSheet, sb, JObjectNode.e);
                string str = sb.ToString();
                a.WriteRawValue2(str);
            }
            else if (!String.IsNullOrEmpty(this.ws.TextOption1))
            {
                a.WritePropertyName2("rowHeaderData");
                a.WriteRawValue2(this.ws.TextOption1);
            }

            if (this.ws.NextSheet != null)
            {
                a.WritePropertyName2("colHeaderData");
                JsonStringBuilder sb = new JsonStringBuilder();
                var du = new SheetSerializer();
                du.WriteSheet(this.ws.NextSheet, sb, JObjectNode.e);
                a.WriteRawValue2(sb.ToString());
            }
            else
            {
                // Without NextSheet, column header data is considered when TextOption2 is
                // non-empty or the av result's j is false.
                var skRes = this.ws.CellFormats.g.Model.av();
                if (!String.IsNullOrEmpty(this.ws.TextOption2) ||
                    !skRes.j)
                {
                    string data = null;

                    // TextOption2 passes through unchanged when j is true or binding sources are
                    // excluded; otherwise it is parsed and merged with the column header texts.
                    if (skRes.j || !this.Parent.SaveOptions.IncludeBindingSource)
                    {
                        data = this.ws.TextOption2;
                    }
                    else
                    {
                        // A non-null TextOption2 must parse to a JSON object for this cast to
                        // hold.
                        var obj = this.ws.TextOption2 != null ? (JObject)JsonConvert.DeserializeObject(this.ws.TextOption2) : null;
                        var dataTable = obj != null && obj["dataTable"] != null ? obj["dataTable"] : null;
                        if (dataTable != null)
                        {
                            // For each range from ivk up to but not including d, a non-empty
                            // header text from row 0 overwrites or adds "value" under that
                            // column's key in dataTable "0": a range 2..4 touches keys "2" and "3"
                            // only.
                            var dataObj = dataTable["0"];
                            foreach (var rng in skRes)
                            {
                                for (int i = rng.ivk; i < rng.d; i++)
                                {
                                    string headerText = this.ws.CellFormats.g.GetCellValue(0, i).h;
                                    if (!String.IsNullOrEmpty(headerText))
                                    {
                                        if (dataObj[i.ToString()] != null)
                                        {
                                            dataObj[i.ToString()]["value"] = headerText;
                                        }
                                        else
                                        {
                                            (dataObj as JObject).Add(new JProperty(i.ToString(), new JObject(new JProperty("value", headerText))));
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without a dataTable, one is built from the header texts and added to
                            // the parsed object, or to a new object when TextOption2 was null.
                            var json = GetDefaultTableJson();
                            if (obj == null)
                                obj = new JObject();
                            obj.Add(new JProperty("dataTable", json));
                        }

                        data = JsonConvert.SerializeObject(obj);
                    }

                    // No colHeaderData is written when the resulting text is null or empty.
                    if (!String.IsNullOrEmpty(data))
                    {
                        a.WritePropertyName2("colHeaderData");
                        a.WriteRawValue2(data);
                    }
                }
            }

            // Spans from a header sheet are written as row/col/rowCount/colCount objects, and only
            // when there is at least one; raw TextOption3 is used only when PreviousSheet is null.
            if (this.ws.PreviousSheet != null)
            {
                var span = ws.PreviousSheet.GetCells(true).ToList();
                if (span.Count > 0)
                {
                    a.WritePropertyName2("rowHeaderSpan");
                    a.BeginArray();
                    foreach (var m in span)
                    {
                        a.BeginObject();
                        a.WriteIntProperty("row", m.Row);
                        a.WriteIntProperty("col", m.Column);
                        a.WriteIntProperty("rowCount", m.RowCount);
                        a.WriteIntProperty("colCount", m.ColumnCount);
                        a.EndObject();
                    }
                    a.EndArray();
                }
            }
            else if (!String.IsNullOrEmpty(this.ws.TextOption3))
            {
                a.WritePropertyName2("rowHeaderSpan");
                a.WriteRawValue2(this.ws.TextOption3);
            }

            // Same rule for column header spans: NextSheet's spans when it exists, otherwise raw
            // TextOption4.
            if (this.ws.NextSheet != null)
            {
                var span = ws.NextSheet.GetCells(true).ToList();
                if (span.Count > 0)
                {
                    a.WritePropertyName2("colHeaderSpan");
                    a.BeginArray();
                    foreach (var m in span)
                    {
                        a.BeginObject();
                        a.WriteIntProperty("row", m.Row);
                        a.WriteIntProperty("col", m.Column);
                        a.WriteIntProperty("rowCount", m.RowCount);
                        a.WriteIntProperty("colCount", m.ColumnCount);
                        a.EndObject();
                    }
                    a.EndArray();
                }
            }
            else if (!String.IsNullOrEmpty(this.ws.TextOption4))
            {
                a.WritePropertyName2("colHeaderSpan");
                a.WriteRawValue2(this.ws.TextOption4);
            }

            if (!String.IsNullOrEmpty(this.ws.TextOption5))
            {
                a.WritePropertyName2("rowHeaderColInfos");
                a.WriteRawValue2(this.ws.TextOption5);
            }

            if (!String.IsNullOrEmpty(this.ws.TextOption6))
            {
                a.WritePropertyName2("colHeaderRowInfos");
                a.WriteRawValue2(this.ws.TextOption6);
            }

            // Same condition the constructor used, so the node written here is the one
            // CollectAttachments filled.
            if (this.ws.Alignments.e.Model.k > 0)
            {
                a.WritePropertyName2("attachments");
                Attach(a, this.attachments);
            }

            // When PreviousSheet exists its DefaultRowHeight2 decides alone: if that is null
            // nothing is written and IntOption1 is not consulted.
            if (ws.PreviousSheet != null)
            {
                var rowHeaderCount = ws.PreviousSheet.DefaultRowHeight2;
                if (rowHeaderCount != null)
                    a.WriteIntProperty("rowHeaderColCount", rowHeaderCount.Value);
            }
            else if (ws.IntOption1 != null)
                a.WriteIntProperty("rowHeaderColCount", ws.IntOption1.Value);

            // Likewise NextSheet.ForcedColumns decides alone when NextSheet exists; IntOption2 is
            // the fallback only without it.
            if (ws.NextSheet != null)
            {
                var columnHeaderCount = ws.NextSheet.ForcedColumns;
                if (columnHeaderCount != null)
                    a.WriteIntProperty("colHeaderRowCount", columnHeaderCount.Value);
            }
            else if (ws.IntOption2 != null)
                a.WriteIntProperty("colHeaderRowCount", ws.IntOption2.Value);

            // autoGenerateColumns is written only when it is false.
            if (!ws.AutoGenerateColumns)
                a.WriteBoolProperty("autoGenerateColumns", false);

            // Rows are written before columns; the date rules, sparkline rules and cell states
            // that follow are written only with styles included.
            EmitRows(a);
            EmitColumns(a);
            if (this.Parent.SaveOptions.IncludeStyles)
            {
                new DateOccurringRulesPart(ws).WriteElement(a);
                new SparklineRulesPart(ws).WriteElement(a);
                EmitColumnIndicators(a);
            }


            // Outline column options are written only when SelectedIndex is not -1.
            if (ws.OutlineColumn != null)
            {
                if (ws.OutlineColumn.SelectedIndex != -1)
                {
                    a.WritePropertyName2("outlineColumnOptions");
                    SerializeColumnOption(ws.OutlineColumn, a);
                }
            }
            if (!ws.ShowRowOutline && this.Parent.SaveOptions.IncludeStyles)
                a.WriteBoolProperty("showRowOutline", false);

            if (!ws.ShowColumnOutline && this.Parent.SaveOptions.IncludeStyles)
                a.WriteBoolProperty("showColumnOutline", false);

            // Each floating object name is written as a raw JSON value, so each entry must already
            // be serialized JSON.
            if (ws.nameList.Count > 0 && this.Parent.SaveOptions.IncludeStyles)
            {
                a.WritePropertyName2("floatingObjects");
                a.BeginArray();
                foreach (string floatingObjectName in ws.nameList)
                {
                    a.WriteRawValue2(floatingObjectName);
                }
                a.EndArray();
            }

            if (ws.Tag != null)
                SheetSerializer.WriteTag(a, ws.Tag);
            var autoMergeRanges = ws.ChartObjects.ar_.Infos;

            // autoMerge is written when Infos has any entries, but only DrawingAnchor items become
            // array elements, so the array can be empty.
            if (autoMergeRanges.Count != 0)
            {
                a.WritePropertyName2("autoMerge");
                a.BeginObject();
                {
                    a.WritePropertyName2("autoMergeRangeInfos");
                    a.BeginArray();
                    foreach (DrawingAnchor info in autoMergeRanges.OfType<DrawingAnchor>())
                    {
                        a.BeginObject();
                        a.WritePropertyName2("range");
                        JsonHelper.a(info.Range, a);
                        a.WriteIntProperty("direction", (int)info.Axis);
                        a.WriteIntProperty("mode", (int)info.Protection);
                        a.WriteIntProperty("sheetArea", (int)info.Region);
                        a.WriteIntProperty("selectionMode", (int)info.Source);
                        a.EndObject();
                    }
                    a.EndArray();
                }

                a.EndObject();
            }
            // The theme is written for every sheet, whatever the save options.
            a.WritePropertyName2("theme");
            ThemeSerializer.WriteTheme(bookInfo, new JsonWriterBridge(a));
            if (this.ws.IntOption7 != null)
            {
                a.WritePropertyName2("shapeCollectionOption");
                a.BeginObject();
                a.WriteIntProperty("snapMode", this.ws.IntOption7.Value);
                a.EndObject();
            }
            if (this.Parent.SaveOptions.IncludeStyles)
            {
                if (this.ws.TextOption9 != null)
                {
                    a.WritePropertyName2("states");
                    a.WriteRawValue2(this.ws.TextOption9);
                }

                StateRulesSerializer.WriteStateRules(ws, a);
            }
            // Both defaults are written together when either truncated value differs from 20 and
            // 40: a BaseRowHeight of 20.9 counts as 20, so 20.9 with 40 writes nothing, while 24
            // with 40 writes both.
            if ((int)ws.BaseRowHeight != 20 || (int)ws.DefaultRowHeight != 40)
            {
                a.WritePropertyName2("defaults");
                a.BeginObject();
                a.WriteIntProperty("colHeaderRowHeight", (int)ws.BaseRowHeight);
                a.WriteIntProperty("rowHeaderColWidth", (int)ws.DefaultRowHeight);
                a.EndObject();
            }

            // defaultData is written when the model exists and its l is false, using the two items
            // of the extent.
            var rangeStyles = ws.PageSetup.cg_.e.Model;
            if (rangeStyles != null)
            {
                if (!rangeStyles.l)
                {
                    var defaultRange = ws.PageSetup.cg_.e.GetExtent();
                    a.WritePropertyName2("defaultData");
                    a.WriteRawValue2(SheetSerializer.GetCellsJson(ws, defaultRange.Item1, defaultRange.Item2));
                }
            }

            JsonObject sheetOptions = null;
            // The sheetOptions object is taken from ExtraProperties or created and stored there,
            // so the worksheet itself is changed and a later call finds and updates the same
            // object. This must happen before the ExtraProperties loop below, which is what writes
            // it; a stored value of another type yields null and is left untouched.
            if (this.ws.ExtraProperties.TryGetValue("sheetOptions", out object so))
            {
                sheetOptions = so as JsonObject;
            }
            else
            {
                sheetOptions = new JsonObject(null, new List<PropertyEntry>());
                this.ws.ExtraProperties.Add("sheetOptions", sheetOptions);
            }
            if (sheetOptions != null)
            {
                if (this.ws.IntOption3 != null)
                {
                    sheetOptions.Entries.Set("rowHeaderAutoText", this.ws.IntOption3.Value);
                }
                if (this.ws.IntOption5 != null)
                {
                    sheetOptions.Entries.Set("colHeaderAutoText", this.ws.IntOption5.Value);
                }
                if (this.ws.IntOption4 != null)
                {
                    sheetOptions.Entries.Set("rowHeaderAutoTextIndex", this.ws.IntOption4.Value);
                }
                if (this.ws.IntOption6 != null)
                {
                    sheetOptions.Entries.Set("colHeaderAutoTextIndex", this.ws.IntOption6.Value);
                }
                sheetOptions.Entries.Set("rowHeaderVisible", ws.SheetView.ShowRowHeaders);
                sheetOptions.Entries.Set("colHeaderVisible", ws.SheetView.ShowColumnHeaders);
                // Empty selection colours are removed so a value set earlier on the same object is
                // not written again.
                if (!String.IsNullOrEmpty(this.ws.TextOption7))
                {
                    sheetOptions.Entries.Set("selectionBackColor", this.ws.TextOption7);
                }
                else
                {
                    sheetOptions.Entries.Remove("selectionBackColor");
                }
                if (!String.IsNullOrEmpty(this.ws.TextOption8))
                {
                    sheetOptions.Entries.Set("selectionBorderColor", this.ws.TextOption8);
                }
                else
                {
                    sheetOptions.Entries.Remove("selectionBorderColor");
                }
                // sheetAreaOffset is rebuilt and set only when a left or top offset exists;
                // otherwise an earlier one stays in the object.
                if (this.ws.DoubleOption1 != null || this.ws.DoubleOption2 != null)
                {
                    var sheetAreaOffset = new JsonObject(null, new List<PropertyEntry>());
                    if (this.ws.DoubleOption1 != null)
                    {
                        sheetAreaOffset.Entries.Set("left", this.ws.DoubleOption1.Value);
                    }
                    if (this.ws.DoubleOption2 != null)
                    {
                        sheetAreaOffset.Entries.Set("top", this.ws.DoubleOption2.Value);
                    }
                    sheetOptions.Entries.Set("sheetAreaOffset", sheetAreaOffset);
                }
            }

            if (this.ws.imageData != null)
            {
                a.WritePropertyName2("backgroundImage");
                a.BeginObject();
                // layout is written only for None and Repeat; other values write no layout.
                if (this.ws.imageData.Kind != null)
                {
                    RepeatMode v = this.ws.imageData.Kind.Value;
                    if (v == RepeatMode.None)
                        a.WriteStringProperty("layout", "none");
                    else if (v == RepeatMode.Repeat)
                        a.WriteStringProperty("layout", "repeat");
                }
                if (this.ws.imageData.HasAlpha != null)
                    a.WriteBoolProperty("fitScreenDPI", this.ws.imageData.HasAlpha.Value);
                // A non-empty Uri is preferred; otherwise ImageInfo.c is turned into a data URI
                // with ImageInfo.d.
                if (!String.IsNullOrEmpty(this.ws.imageData.Uri))
                    a.WriteStringProperty("src", this.ws.imageData.Uri);
                else if (this.ws.imageData.ImageInfo != null && this.ws.imageData.ImageInfo.c != null)
                {
                    a.WriteStringProperty("src", ImageDataUris.ToDataUri(this.ws.imageData.ImageInfo.c, this.ws.imageData.ImageInfo.d));
                }
                a.EndObject();
            }

            // Every extra property, sheetOptions included, is written under its key: strings as
            // raw JSON, JsonObject values through ValueWriter.
            foreach (var asoPair in this.ws.ExtraProperties)
            {
                a.WritePropertyName2(asoPair.Key);
                if (asoPair.Value is String)
                {
                    string s = asoPair.Value as String;
                    a.WriteRawValue2(s);
                }
                else if (asoPair.Value is JsonObject)
                {
                    ValueWriter.WriteValue(a, (asoPair.Value as JsonObject));
                }
            }

            // type is written only when ReadOrder is nonzero, sheetType only when OutlineLevel is
            // nonzero, and the report block only when OutlineLevel is 3.
            if (this.ws.ReadOrder != 0)
            {
                a.WriteIntProperty("type", this.ws.ReadOrder);
            }
            if (this.ws.OutlineLevel != 0)
            {
                a.WriteIntProperty("sheetType", this.ws.OutlineLevel);
                if (this.ws.OutlineLevel == 3)
                {
                    a.WritePropertyName2("reportLossless");
                    a.BeginObject();

                    a.WriteStringProperty("reportName", this.ws.DisplayPrefix);
                    a.WriteStringProperty("renderMode", this.ws.CalcState.ToString());
                    if (!string.IsNullOrEmpty(this.ws.TextOption11))
                    {
                        a.WritePropertyName2("parameter");
                        a.WriteRawValue2(this.ws.TextOption11);
                    }
                    if (!string.IsNullOrEmpty(this.ws.TextOption12))
                    {
                        a.WritePropertyName2("parameterUI");
                        a.WriteRawValue2(this.ws.TextOption12);
                    }
                    // printAllPages and showHiddenRowCol are written only when true.
                    if (this.ws.IsDirty)
                    {
                        a.WriteBoolProperty("printAllPages", this.ws.IsDirty);
                    }
                    if (this.ws.IsLoading)
                    {
                        a.WriteBoolProperty("showHiddenRowCol", this.ws.IsLoading);
                    }
                    SheetStyleWriter availHiddenRowColStyle = Parent.Model.GetOrAddEntry(this.ws.Name).Builder;
                    // hiddenRowColStyle is written only when PendingIndex is not -1.
                    if (availHiddenRowColStyle.PendingIndex != -1)
                    {
                        a.WriteIntProperty("hiddenRowColStyle", availHiddenRowColStyle.PendingIndex);
                    }
                    a.EndObject();
                }
            }
            a.EndObject();
        }

        /// <summary>
        /// Writes the node's d dictionary as an object keyed by its own keys and drops null values,
        /// so the null branch of the other overload is never reached from here.
        /// </summary>
        static void Attach(JsonWriterBase a, JObjectNode b)
        {
            a.BeginObject();
            foreach (KeyValuePair<string, AttachmentData2> pair in b.d)
            {
                if (pair.Value != null)
                {
                    a.WritePropertyName2(pair.Key);
                    Attach(a, pair.Value);
                }
            }

            a.EndObject();
        }

        /// <summary>
        /// Writes the entry's f, e and d under "type", "name" and "dataUrl", each only when
        /// non-null; a null entry becomes JSON null.
        /// </summary>
        static void Attach(JsonWriterBase a, AttachmentData2 b)
        {
            if (b == null)
            {
                a.WriteNull2();
                return;
            }
            a.BeginObject();

            if (b.f != null)
            {
                a.WritePropertyName2("type");
                a.WriteString(b.f);
            }
            if (b.e != null)
            {
                a.WritePropertyName2("name");
                a.WriteString(b.e);
            }
            if (b.d != null)
            {
                a.WritePropertyName2("dataUrl");
                a.WriteString(b.d);
            }
            a.EndObject();
        }

        /// <summary>
        /// Builds {"0": {"&lt;column&gt;": {"value": header}}} for every column of every range,
        /// even when the header text is null or empty, unlike the merge in WriteElement which skips
        /// those: one range 0..2 gives keys "0" and "1".
        /// </summary>
        private JObject GetDefaultTableJson()
        {
            var json = new JObject();
            var plist = new List<JProperty>();

            foreach (var rng in this.ws.CellFormats.g.Model.av())
            {
                for (int i = rng.ivk; i < rng.d; i++)
                {
                    string headerText = this.ws.CellFormats.g.GetCellValue(0, i).h;
                    plist.Add(new JProperty(i.ToString(), new JObject(new JProperty("value", headerText))));
                }
            }

            json.Add(new JProperty("0", new JObject(plist)));
            return json;
        }

        void EmitColumns(JsonWriterBase a)
        {
            a.WritePropertyName2("colInfos");
            a.BeginArray();
            // get sheet wide column default width
            var sheetWideColumnDefaultWidth = WorkbookJsonSerializer.GetDefaultColumnWidth(ws.Book);

            // Boundaries split the columns into segments that share custom flag, width and hidden
            // state; zero and the two extents are always included, and star size runs add their
            // ends.
            var borders = new HashSet<int>();
            borders.Add(0);
            borders.Add(this.ws.CellFormats.g.GetExtent().Item2);
            borders.Add(this.ws.RowOptions.g.GetExtent().Item2);
            foreach (RangeEntry<string> s in (IEnumerable<RangeEntry<string>>)this.ws.Columns.aq)
            {
                borders.Add(s.iuz);
                borders.Add(s.iva);
            }
            // Width and hidden runs add boundaries only when at least two distinct values exist;
            // with only zero the loop below writes nothing and colInfos stays an empty array.
            if (borders.Count > 1)
            {
                foreach (RangeEntry<double> cs in (IEnumerable<RangeEntry<double>>)this.ws.Columns.ap)
                {
                    borders.Add(cs.iuz);
                    borders.Add(cs.iva);
                }
                foreach (IndexSpan cs in (IEnumerable<IndexSpan>)this.ws.Columns.ao)
                {
                    borders.Add(cs.iux);
                    borders.Add(cs.iuy);
                }
            }
            // Sorted boundaries {0, 3, 5} give segments [0, 3) and [3, 5), so columns 0 to 4 get
            // entries and column 5 does not.
            var pos = borders.ToList();
            pos.Sort();
            FontMetrics.ToPixelWidth(this.ws.Columns.af, sheetWideColumnDefaultWidth, false);
            var columnsOrder = this.ws.Columns.at.at();
            for (int i = 0; i < pos.Count - 1; ++i)
            {
                int from = pos[i];
                int until = pos[i + 1];
                // Custom flag, width and hidden state are read once at the segment's first column
                // and applied to every column in it.
                var non_auto = this.ws.Columns.GetCustomHeight(from, 1).Value;
                var width = this.ws.Columns.am(RenderTarget.Screen, from, true);
                var hidden = this.ws.Columns.ao.b(from);
                for (int j = from; j < until; j++)
                {
                    a.BeginObject();

                    // A tag stored at row 0 of this column in RowOptions.g is written first.
                    object followObj = this.ws.RowOptions.g.GetCellValue(0, j);
                    if (followObj != null)
                    {
                        SheetSerializer.WriteTag(a, followObj);
                    }

                    // From the header value: l false writes resizable false, g gives width, j
                    // formatter, h name, i displayName, and k the cellType.
                    ExpressionValue header = this.ws.CellFormats.g.GetCellValue(0, j);
                    if (header != null)
                    {
                        if (!header.l)
                        {
                            a.WriteBoolProperty("resizable", false);
                        }
                        if (header.g != null)
                        {
                            a.WriteDoubleProperty("width", header.g.Value);
                        }
                        if (!String.IsNullOrEmpty(header.j))
                        {
                            a.WriteStringProperty("formatter", header.j);
                        }
                        if (!String.IsNullOrEmpty(header.h))
                        {
                            a.WriteStringProperty("name", header.h);
                        }
                        if (!String.IsNullOrEmpty(header.i))
                        {
                            a.WriteStringProperty("displayName", header.i);
                        }

                        CellStyle type = header.k;
                        if (type != null)
                        {
                            a.WritePropertyName2("cellType");
                            GeneratedJsonBridge.WriteModel<CellStyle>(a, type, StyleJsonSerializer.WriteCellTypeOptions);
                        }
                    }

                    // visible false is written only when the segment is hidden and columnsOrder's
                    // b is false for this column.
                    if (hidden && !columnsOrder.b(j))
                    {
                        a.WriteBoolProperty("visible", false);
                    }

                    // size is written only when GetCustomHeight's value was false.
                    if (!non_auto)
                    {
                        a.WriteDoubleProperty("size", width);
                    }

                    if (!String.IsNullOrEmpty(this.ws.Columns.aq.GetValue(j)))
                    {
                        a.WriteStringProperty("starSize", this.ws.Columns.aq.GetValue(j));
                    }

                    a.EndObject();
                }

            }
            a.EndArray();
        }

        void EmitRows(JsonWriterBase a)
        {
            var rowcnt = 0;
            // The row count is the end of the last star-size run: a last run at iuz = 10 with d =
            // 3 gives 13 entries, rows 0 to 12; with no runs no rowInfos property is written.
            if (this.ws.Rows.aq.RunCount > 0)
            {
                RangeEntry<string> row = this.ws.Rows.aq.Runs[this.ws.Rows.aq.RunCount - 1];
                rowcnt = row.iuz + row.d;
            }
            if (rowcnt > 0)
            {
                a.WritePropertyName2("rowInfos");
                a.BeginArray();
                for (int i = 0; i < rowcnt; ++i)
                {
                    // Rows without a star size are written as null so each entry stays at its
                    // row's position.
                    string size_star = this.ws.Rows.aq.GetValue(i);
                    if (String.IsNullOrEmpty(size_star))
                    {
                        a.WriteNull2();
                        continue;
                    }
                    a.BeginObject();

                    if (!String.IsNullOrEmpty(size_star))
                    {
                        a.WriteStringProperty("starSize", size_star);
                    }

                    a.EndObject();
                }
                a.EndArray();
            }
        }

        void EmitDefaultStyle(JsonWriterBase a)
        {
            a.WritePropertyName2("defaultStyle");

            // The default style is apf(0) from bookInfo.Events.sr, normalized, combined with the
            // sheet's CellStyles.d and CellType, then normalized again as a worksheet style before
            // it is written.
            CellFormat4 defaultStyle = bookInfo.Events.sr.apf(0);
            defaultStyle.Normalize();
            CellStyleData styleData = WorksheetStyleConverter.BuildWorksheetStyle(ws.CellStyles.d, ws.CellType, defaultStyle, bookInfo, null);
            WorksheetStyleConverter.NormalizeWorksheetStyle(styleData);

            GeneratedJsonBridge.WriteModel<CellStyleData>(a, styleData, StyleJsonSerializer.WriteCellStyle);
        }

        /// <summary>
        /// columnIndex is always written; showImage and showCheckBox only when true, showIndicator
        /// only when false, and maxLevel only when it differs from 10.
        /// </summary>
        void SerializeColumnOption(ImageCache2 a, JsonWriterBase b)
        {
            b.BeginObject();
            b.WriteIntProperty("columnIndex", a.SelectedIndex);
            if (a.IsEnabled)
            {
                b.WriteBoolProperty("showImage", a.IsEnabled);
            }
            if (a.IsLoaded)
            {
                b.WriteBoolProperty("showCheckBox", a.IsLoaded);
            }
            if (!a.AutoRelease)
            {
                b.WriteBoolProperty("showIndicator", a.AutoRelease);
            }
            if (a.Entries.Count > 0)
            {
                SerializeColumnOption_Images(a.Entries, b);
            }
            // Expand and collapse indicators are skipped when GetString gives null or an empty
            // string.
            if (a.Primary != null)
            {
                string imageString = GetString(a.Primary);
                if (!String.IsNullOrEmpty(imageString))
                {
                    b.WriteStringProperty("expandIndicator", imageString);
                }
            }
            if (a.Secondary != null)
            {
                string imageString = GetString(a.Secondary);
                if (!String.IsNullOrEmpty(imageString))
                {
                    b.WriteStringProperty("collapseIndicator", imageString);
                }
            }
            if (a.MaxSize != 10)
            {
                b.WriteIntProperty("maxLevel", a.MaxSize);
            }
            // data maps each id to {"checked": true}.
            if (a.Ids.Count > 0)
            {
                b.WritePropertyName2("data");
                SerializeColumnOption_ShowState(a.Ids, b);
            }
            b.EndObject();
        }

        /// <summary>
        /// Entries are converted in order; one that GetString cannot convert contributes null to
        /// the array.
        /// </summary>
        void SerializeColumnOption_Images(List<Tuple<object, ImageType>> imageList, JsonWriterBase b)
        {
            b.WritePropertyName2("images");
            List<String> imageStrings = new List<String>();
            foreach (Tuple<object, ImageType> imageTuple in imageList)
            {
                imageStrings.Add(GetString(imageTuple));
            }
            b.WriteStringArray(imageStrings.ToArray());
        }

        /// <summary>
        /// A null tuple gives "", a string item is used as is, a byte array becomes a data URI in
        /// the format ChartConverter derives from the ImageType, and any other item gives null.
        /// </summary>
        String GetString(Tuple<object, ImageType> tuple)
        {
            String imageString = null;
            if (tuple == null)
            {
                imageString = "";
            }
            else
            {
                if (tuple.Item1 is string)
                {
                    imageString = tuple.Item1 as string;
                }
                else if (tuple.Item1 is byte[])
                {
                    imageString = ImageDataUris.ToDataUri((byte[])tuple.Item1, ChartConverter.ToImageFormat(tuple.Item2));
                }
            }
            return imageString;
        }

        /// <summary>
        /// Keys appear in the HashSet's enumeration order, which is not sorted.
        /// </summary>
        void SerializeColumnOption_ShowState(HashSet<int> stateList, JsonWriterBase b)
        {
            b.BeginObject();
            foreach (int showState in stateList)
            {
                b.WritePropertyName2(showState.ToString());
                SerializeColumnOption_Node(b);
            }
            b.EndObject();
        }

        void SerializeColumnOption_Node(JsonWriterBase a)
        {
            a.BeginObject();
            a.WriteBoolProperty("checked", true);
            a.EndObject();
        }

        /// <summary>
        /// Nothing, not even the property name, is written when CellIndex is empty; otherwise the
        /// output nests row key, column key and an array of entries, each with its range and
        /// optional style.
        /// </summary>
        void EmitColumnIndicators(JsonWriterBase output)
        {
            var stateDictionary = this.ws.Comments4.CellIndex;
            if (this.ws.Comments4.CellIndex.Count == 0)
            {
                return;
            }
            output.WritePropertyName2("cellStates");
            output.BeginObject();
            foreach (var row in stateDictionary)
            {
                output.WritePropertyName2(row.Key.ToString());
                output.BeginObject();
                foreach (var col in row.Value)
                {
                    output.WritePropertyName2(col.Key.ToString());
                    output.BeginArray();
                    foreach (var stl in col.Value)
                    {
                        output.BeginObject();

                        output.WritePropertyName2("range");
                        ValueWriter.d(stl.Owner, output);

                        // A style is built only when Data, Style or NumberFormat is present, and
                        // its at flag carries IsDefault.
                        if (stl.Data != null || stl.Style != null || stl.NumberFormat != null)
                        {
                            CellStyleData dataModel = WorksheetStyleConverter.BuildWorksheetStyle(stl.Data, stl.NumberFormat, stl.Style, bookInfo, null);
                            dataModel.at = stl.IsDefault;
                            output.WritePropertyName2("style");
                            GeneratedJsonBridge.WriteModel<CellStyleData>(output, dataModel, StyleJsonSerializer.WriteCellStyle);
                        }

                        output.EndObject();
                    }
                    output.EndArray();
                }
                output.EndObject();
            }
            output.EndObject();
        }
    }
}
