/*
 * Serializes pivot-table parts and worksheet view and filter state to JSON through a JsonWriter2.
 * Pivot data goes through condition formats, formats, pivot areas with their references, data,
 * page, row and column fields, and per-field attributes. Sheet state covers protection, frozen
 * panes, size defaults, expandable columns with images and checked ids, and the auto filter with
 * its criteria. Most properties are written only when they differ from a default, and every named
 * nested array or object is followed by WriteEmptyProperty once it closes. In the filter path
 * WriteFilterItemMap must run first, because it fills the skipped-column list that later steps
 * read.
 */
using GrapeCity.Documents.Excel.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GrapeCity.Documents.Excel
{
    internal partial class SheetSerializer
    {
        /// <summary>
        /// Writes a "pivotTableConditionFormats" array with one object per format. Each object
        /// holds the rule, passed to ConditionalFormatReader.WriteRule as item.d cast with `as` to
        /// ConditionalFormat2, and a "pivotAreas" array with one WritePivotArea object per
        /// Condition in item.e.
        /// </summary>
        private void WritePivotConditionFormats(List<PivotConditionalFormat> formats, Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName("pivotTableConditionFormats");
            writer.WriteStartArray();
            foreach (PivotConditionalFormat item in formats)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("rule");
                ConditionalFormatReader.WriteRule(sheet, item.d as ConditionalFormat2, writer);
                // Each named nested value here is closed with WriteEmptyProperty, the same pairing
                // used for every property-name-plus-container sequence in this file; keep it when
                // adding properties.
                writer.WriteEmptyProperty();
                writer.WritePropertyName("pivotAreas");
                writer.WriteStartArray();
                foreach (Condition pivotArea in item.e)
                {
                    WritePivotArea(pivotArea, writer);
                }
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes a "formats" array with one object per CellFormat3. Each object holds an optional
        /// "style" object and a required "pivotArea".
        /// </summary>
        private void WriteFormats(List<CellFormat3> formats, Worksheet2 sheet, JsonWriter2 writer)
        {
            writer.WritePropertyName("formats");
            writer.WriteStartArray();
            foreach (CellFormat3 item in formats)
            {
                writer.WriteStartObject();
                // A negative c means the entry has no style, so the object holds only pivotArea;
                // zero or more is resolved through the workbook before the style properties are
                // written.
                if (item.c >= 0)
                {
                    CellFormat4 style = sheet.Book.kh.sr.apn(item.c);
                    writer.WritePropertyName("style");
                    writer.WriteStartObject();
                    StyleConverter3.WriteFormatProperties(sheet.Book, style, writer, false, true, null, false);
                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }
                writer.WritePropertyName("pivotArea");
                // writeAxis is true here, so "axis" is always present for formats, even when the
                // area's Operator is 0.
                WritePivotArea(item.lxw, writer, true);
                writer.WriteEmptyProperty();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes one pivot-area object. Each flag or number is emitted only when it differs from
        /// its resting value: field only when Priority is not -1, type only when Mode is not
        /// Normal, dataOnly only when IsEnabled is false. Other booleans are written only when set.
        /// Used for conditional formats, cell formats and a field's autoSortScope.
        /// </summary>
        internal static void WritePivotArea(Condition area, JsonWriter2 writer, bool writeAxis = false)
        {
            writer.WriteStartObject();
            if (area.Priority != -1)
            {
                writer.WriteProperty("field", area.Priority);
            }
            if (area.Mode != FieldButtonMode.Normal)
            {
                writer.WriteProperty("type", VisibilityConverter.LowerFirst(area.Mode.ToString()));
            }
            if (!area.IsEnabled)
            {
                writer.WriteProperty("dataOnly", false);
            }
            if (area.IsCaseSensitive)
            {
                writer.WriteProperty("labelOnly", true);
            }
            if (area.IsNegated)
            {
                writer.WriteProperty("grandRow", true);
            }
            if (area.IsWildcard)
            {
                writer.WriteProperty("grandCol", true);
            }
            if (area.IsExact)
            {
                writer.WriteProperty("cacheIndex", true);
            }
            // Unlike its neighbours, "outline" is written unconditionally, so it appears as true
            // or false in every area object.
            writer.WriteProperty("outline", area.IsCompound);
            if (area.IsOptional)
            {
                writer.WriteProperty("collapsedLevelsAreSubtotals", true);
            }
            // An Operator of 0 is left out unless the caller forces it. Only WriteFormats passes
            // writeAxis true; condition formats and autoSortScope get "axis" only for non-zero
            // operators.
            if (writeAxis || area.Operator != 0)
            {
                writer.WriteProperty("axis", VisibilityConverter.LowerFirst(area.Operator.ToString()));
            }
            // Any negative Weight means no position, and the property is omitted.
            if (area.Weight >= 0)
            {
                writer.WriteProperty("fieldPosition", area.Weight);
            }
            if (area.Expression != null)
            {
                writer.WriteProperty("offset", area.Expression);
            }
            // An empty Items list omits "references" entirely rather than writing an empty array.
            if (area.Items.Count > 0)
            {
                WriteReferences(area.Items, writer);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the "references" array, one object per ConditionItem, with each flag emitted only
        /// in its non-default state.
        /// </summary>
        private static void WriteReferences(List<ConditionItem> references, JsonWriter2 writer)
        {
            writer.WritePropertyName("references");
            writer.WriteStartArray();
            foreach (ConditionItem item in references)
            {
                writer.WriteStartObject();
                // Only -1 counts as absent. The value is then cast to uint, so any other negative
                // Index would come out as its unsigned wrap-around; for example, -2 would be
                // written as 4294967294.
                if (item.Index != -1)
                {
                    writer.WriteProperty("field", (uint)item.Index);
                }
                if (item.IsInverse)
                {
                    writer.WriteProperty("avgSubtotal", true);
                }
                if (item.IsAbsolute)
                {
                    writer.WriteProperty("byPosition", true);
                }
                if (item.IsRelative)
                {
                    writer.WriteProperty("countASubtotal", true);
                }
                if (item.IsLocal)
                {
                    writer.WriteProperty("countSubtotal", true);
                }
                if (item.IsStrict)
                {
                    writer.WriteProperty("defaultSubtotal", true);
                }
                if (item.IsHidden)
                {
                    writer.WriteProperty("maxSubtotal", true);
                }
                if (item.IsLocked2)
                {
                    writer.WriteProperty("minSubtotal", true);
                }
                if (item.IsBlank)
                {
                    writer.WriteProperty("productSubtotal", true);
                }
                if (item.IsDeleted)
                {
                    writer.WriteProperty("relative", true);
                }
                // "selected" is the one flag here whose default is true. It is written, as false,
                // only when IsCanonical is false.
                if (!item.IsCanonical)
                {
                    writer.WriteProperty("selected", false);
                }
                if (item.IsTerminal)
                {
                    writer.WriteProperty("stdDevPSubtotal", true);
                }
                if (item.IsGrouped)
                {
                    writer.WriteProperty("stdDevSubtotal", true);
                }
                if (item.IsSorted)
                {
                    writer.WriteProperty("sumSubtotal", true);
                }
                if (item.IsPrimary)
                {
                    writer.WriteProperty("varPSubtotal", true);
                }
                if (item.IsFallback)
                {
                    writer.WriteProperty("varSubtotal", true);
                }
                // The "indexes" array is written only when Targets has entries, so an empty list
                // leaves the property out.
                if (item.Targets.Count > 0)
                {
                    writer.WritePropertyName("indexes");
                    writer.WriteArray(item.Targets.ToArray());
                    writer.WriteEmptyProperty();
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes one unnamed object per PivotFieldSettings and returns without writing anything
        /// when the list is null. No property name or array is opened here, so the caller must
        /// already have opened the container these objects belong in.
        /// </summary>
        private void WritePivotItemIndexes(List<PivotFieldSettings> items, JsonWriter2 writer, PivotTableModel pivotTable)
        {
            if (items == null)
            {
                return;
            }
            foreach (PivotFieldSettings item in items)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("pivotItemIndexes");
                // "pivotItemIndexes" is always present, even as an empty array. The properties
                // after it are optional.
                writer.WriteArray(item.SubtotalIndexes.ToArray());
                writer.WriteEmptyProperty();
                if (item.AutoSortIndex != -1)
                {
                    writer.WriteProperty("dataFieldIndex", item.AutoSortIndex);
                }
                // Only positive positions are written as repeatCount; zero and negatives are
                // omitted.
                if (item.Position > 0)
                {
                    writer.WriteProperty("repeatCount", item.Position);
                }
                if (item.SortMode != PivotSummaryFunction.Index)
                {
                    writer.WriteProperty("type", VisibilityConverter.LowerFirst(item.SortMode.ToString()));
                }
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Writes the "dataFields" array. Each object always carries name, decoded through
        /// DecodeControlChars, plus fld and subtotal. baseField and baseItem appear only when
        /// non-zero, numberFormat only when the format id is not -1, and showDataAs only for
        /// calculations other than NoAdditionalCalculation.
        /// </summary>
        private void WriteDataFields(List<CellKey> dataFields, JsonWriter2 writer, PivotTableModel pivotTable)
        {
            writer.WritePropertyName("dataFields");
            writer.WriteStartArray();
            foreach (CellKey item in dataFields)
            {
                writer.WriteStartObject();
                writer.WriteProperty("name", StyleConverter3.DecodeControlChars(item.m));
                writer.WriteProperty("fld", item.h);
                if (item.p != 0)
                {
                    writer.WriteProperty("baseField", item.p);
                }
                if (item.q != 0)
                {
                    writer.WriteProperty("baseItem", item.q);
                }
                if (item.i != -1)
                {
                    // The resolved name can be null when the id lies beyond the workbook's format
                    // table; see GetNumberFormatName.
                    writer.WriteProperty("numberFormat", GetNumberFormatName(pivotTable, item.i));
                }
                writer.WriteProperty("subtotal", VisibilityConverter.LowerFirst(item.r.ToString()));
                if (item.o != PivotFieldCalculation.NoAdditionalCalculation)
                {
                    writer.WriteProperty("showDataAs", GetShowDataAsName(item.o));
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Eight calculations have explicit JSON names that do not follow their enum names. Every
        /// other calculation falls back to its enum name passed through
        /// VisibilityConverter.LowerFirst.
        /// </summary>
        private string GetShowDataAsName(PivotFieldCalculation calculation)
        {
            switch (calculation)
            {
                case PivotFieldCalculation.DifferenceFrom:
                    return "difference";
                case PivotFieldCalculation.PercentDifferenceFrom:
                    return "percentDiff";
                case PivotFieldCalculation.PercentOf:
                    return "percent";
                case PivotFieldCalculation.PercentOfColumn:
                    return "percentOfCol";
                case PivotFieldCalculation.PercentOfParentColumn:
                    return "percentOfParentCol";
                case PivotFieldCalculation.PercentRunningTotal:
                    return "percentOfRunningTotal";
                case PivotFieldCalculation.RankDecending:
                    return "rankDescending";
                case PivotFieldCalculation.RunningTotal:
                    return "runTotal";
                default:
                    return VisibilityConverter.LowerFirst(calculation.ToString());
            }
        }

        /// <summary>
        /// Looks up a format's text by index in the array held by the workbook context. The host
        /// workbook's kh must be a WorkbookContext, or the cast throws. An id at or past the array
        /// length yields null; for example, id 7 with five entries returns null. The field path
        /// calls it only with ids of zero or more.
        /// </summary>
        private string GetNumberFormatName(PivotTableModel source, int formatId)
        {
            DeferredValueType[] formats = ((WorkbookContext)source.Host.Workbook.kh).sr.uc;
            string text = null;
            if (formatId < formats.Length)
            {
                text = formats[formatId].FormulaText;
            }
            // The null check and the final return produce the same result as returning text
            // directly. Either way, a missing entry or a null FormulaText gives null.
            if (text == null)
            {
                return null;
            }
            return text;
        }

        /// <summary>
        /// Writes the "pageFields" array. Each entry has only a name, taken from Caption, and fld,
        /// taken from RowIndex.
        /// </summary>
        private void WritePageFields(List<PivotItemSettings> fields, JsonWriter2 writer)
        {
            writer.WritePropertyName("pageFields");
            writer.WriteStartArray();
            foreach (PivotItemSettings item in fields)
            {
                writer.WriteStartObject();
                writer.WriteProperty("name", item.Caption);
                writer.WriteProperty("fld", item.RowIndex);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Both axis lists are always written, as empty arrays when a pivot table has no column or
        /// row fields.
        /// </summary>
        private void WriteColumnAndRowFields(PivotTableModel pivotTable, JsonWriter2 writer)
        {
            writer.WritePropertyName("columnFields");
            writer.WriteArray(pivotTable.colAxis.ToArray());
            writer.WriteEmptyProperty();
            writer.WritePropertyName("rowFields");
            writer.WriteArray(pivotTable.rowAxis.ToArray());
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes the "fields" array, one object per PivotField, and delegates each object's
        /// contents to WriteFieldAttributes.
        /// </summary>
        private void WriteFields(List<PivotField> fields, JsonWriter2 writer, PivotTableModel pivotTable)
        {
            writer.WritePropertyName("fields");
            writer.WriteStartArray();
            foreach (PivotField item in fields)
            {
                writer.WriteStartObject();
                WriteFieldAttributes(item, writer, pivotTable);
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes one field's properties into an object the caller has already opened. name and fld
        /// are always written. The other attributes appear only when they leave their defaults,
        /// some written as true when set and others as false when cleared. autoSortScope follows,
        /// then the items list. The matcher is prepared up front but used only when the field has
        /// no number format of its own.
        /// </summary>
        private void WriteFieldAttributes(PivotField field, JsonWriter2 writer, PivotTableModel pivotTable)
        {
            ItemMatcher matcher = new ItemMatcher();
            matcher.ExpectedTarget = field;
            writer.WriteProperty("name", StyleConverter3.DecodeControlChars(field.DisplayName));
            writer.WriteProperty("fld", field.FieldIndex);
            // Fields on the values axis and fields whose Axis is the enum's zero value both omit
            // "axis".
            if (field.Axis != PivotFieldPlacement.AxisValues && field.Axis != 0)
            {
                writer.WriteProperty("axis", VisibilityConverter.LowerFirst(field.Axis.ToString()));
            }
            if (field.IsLayoutLocked)
            {
                writer.WriteProperty("allDrilled", true);
            }
            if (field.IsFilterLocked)
            {
                writer.WriteProperty("autoShow", true);
            }
            if (field.IsDataField)
            {
                writer.WriteProperty("dataField", true);
            }
            if (!field.IsCompact)
            {
                writer.WriteProperty("compact", false);
            }
            // A field's own NumberFormatId wins when it is zero or more. Otherwise the first data
            // field accepted by matcher.Matches supplies its format, and only if that field's
            // format id is zero or more; with no match, no numberFormat is written.
            if (field.NumberFormatId >= 0)
            {
                writer.WriteProperty("numberFormat", GetNumberFormatName(pivotTable, field.NumberFormatId));
            }
            else
            {
                CellKey item = pivotTable.dataFields.Find(matcher.Matches);
                if (item != null && item.i >= 0)
                {
                    writer.WriteProperty("numberFormat", GetNumberFormatName(pivotTable, item.i));
                }
            }
            if (!field.UseTabularLayout)
            {
                writer.WriteProperty("outline", false);
            }
            if (!field.IsIncluded)
            {
                writer.WriteProperty("subtotalTop", false);
            }
            if (field.NeedsRebuild)
            {
                writer.WriteProperty("multipleItemSelectionAllowed", true);
            }
            if (!field.IsVisibleInLayout)
            {
                writer.WriteProperty("showAll", false);
            }
            if (field.ShowEmptyItems)
            {
                writer.WriteProperty("insertBlankRow", true);
            }
            if (field.IsOutline)
            {
                writer.WriteProperty("insertPageBreak", true);
            }
            if (field.IsRepeatLabels)
            {
                writer.WriteProperty("includeNewItemsInFilter", true);
            }
            if (field.HasSumSubtotal)
            {
                writer.WriteProperty("sumSubtotal", true);
            }
            if (field.HasCountSubtotal)
            {
                writer.WriteProperty("countASubtotal", true);
            }
            if (field.HasAverageSubtotal)
            {
                writer.WriteProperty("avgSubtotal", true);
            }
            if (field.HasMaxSubtotal)
            {
                writer.WriteProperty("maxSubtotal", true);
            }
            if (field.HasMinSubtotal)
            {
                writer.WriteProperty("minSubtotal", true);
            }
            if (field.HasProductSubtotal)
            {
                writer.WriteProperty("productSubtotal", true);
            }
            if (field.HasCountNumsSubtotal)
            {
                writer.WriteProperty("countSubtotal", true);
            }
            if (field.HasStdDevSubtotal)
            {
                writer.WriteProperty("stdDevSubtotal", true);
            }
            if (field.HasStdDevPSubtotal)
            {
                writer.WriteProperty("stdDevPSubtotal", true);
            }
            if (field.ShowDetail)
            {
                writer.WriteProperty("dataSourceSort", true);
            }
            if (field.ShowSubtotalsAtTop)
            {
                writer.WriteProperty("defaultAttributeDrillState", true);
            }
            if (!field.AllowHiddenAxis)
            {
                writer.WriteProperty("dragOff", false);
            }
            if (!field.AllowColumnAxis)
            {
                writer.WriteProperty("dragToCol", false);
            }
            if (!field.AllowValuesAxis)
            {
                writer.WriteProperty("dragToData", false);
            }
            if (!field.AllowPageAxis)
            {
                writer.WriteProperty("dragToPage", false);
            }
            if (!field.AllowRowAxis)
            {
                writer.WriteProperty("dragToRow", false);
            }
            if (field.IsCalculated)
            {
                writer.WriteProperty("hiddenLevel", true);
            }
            if (field.IsMissingItemsHidden)
            {
                writer.WriteProperty("hideNewItems", true);
            }
            // A TopNCount of 10 is treated as the default and omitted. For example, 25 is written
            // as itemPageCount 25, while 10 writes nothing.
            if (field.TopNCount != 10)
            {
                writer.WriteProperty("itemPageCount", field.TopNCount);
            }
            if (field.IsSorted)
            {
                writer.WriteProperty("measureFilter", true);
            }
            if (field.IsSortedByValue)
            {
                writer.WriteProperty("nonAutoSortDefault", true);
            }
            if (field.IsTopTen)
            {
                writer.WriteProperty("serverField", true);
            }
            if (!field.IsPaginated)
            {
                writer.WriteProperty("showDropDowns", false);
            }
            if (field.IsFiltered)
            {
                writer.WriteProperty("showPropAsCaption", true);
            }
            if (field.IsDateGrouped)
            {
                writer.WriteProperty("showPropCell", true);
            }
            if (field.HasCustomFormat)
            {
                writer.WriteProperty("showPropTip", true);
            }
            // Manual sorting is the default and is omitted. Any other mode is written by its
            // lower-first enum name.
            if (field.LayoutMode != PivotSortMode.Manual)
            {
                writer.WriteProperty("sortType", VisibilityConverter.LowerFirst(field.LayoutMode.ToString()));
            }
            if (field.ValueSortIndex >= 0)
            {
                writer.WriteProperty("rankBy", field.ValueSortIndex);
            }
            if (!field.IsAutomaticSubtotal)
            {
                writer.WriteProperty("defaultSubtotal", false);
            }
            if (field.CustomName != null)
            {
                writer.WriteProperty("subtotalCaption", field.CustomName);
            }
            if (!field.ShowTotals)
            {
                writer.WriteProperty("topAutoShow", false);
            }
            if (field.Caption != null)
            {
                writer.WriteProperty("uniqueMemberProperty", field.Caption);
            }
            if (field.HasVarSubtotal)
            {
                writer.WriteProperty("varSubtotal", true);
            }
            if (field.HasVarPSubtotal)
            {
                writer.WriteProperty("varPSubtotal", true);
            }
            if (field.IsOutlineCollapsed)
            {
                writer.WriteProperty("fillDownLabels", true);
            }
            // The scope goes through WritePivotArea without writeAxis, so its axis appears only
            // when its Operator is non-zero.
            if (field.Filter != null)
            {
                writer.WritePropertyName("autoSortScope");
                WritePivotArea(field.Filter, writer);
            }
            // Fields with no items, or fields on the values axis, end here without an "items"
            // property. Because items are written last, this early return skips nothing else.
            if (field.Items.Count <= 0 || field.Axis == PivotFieldPlacement.AxisValues)
            {
                return;
            }
            writer.WritePropertyName("items");
            writer.WriteStartArray();
            foreach (FilterItem pivotItem in field.Items)
            {
                writer.WriteStartObject();
                // "collapse" is written when s is false. "hidden" is written when r is set.
                if (!pivotItem.s)
                {
                    writer.WriteProperty("collapse", true);
                }
                if (pivotItem.r)
                {
                    writer.WriteProperty("hidden", true);
                }
                // Items of kind Index carry their numeric indexValue. Every other kind is written
                // as a "type" name instead, so each item has exactly one of the two.
                if (pivotItem.n == PivotSummaryFunction.Index)
                {
                    writer.WriteProperty("indexValue", pivotItem.x);
                }
                else
                {
                    writer.WriteProperty("type", VisibilityConverter.LowerFirst(pivotItem.n.ToString()));
                }
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Builds a JObject shaped as {"0": {"&lt;index&gt;": {"value": text}}}. Each CellRun
        /// covers the half-open index range from ivk up to, but not including, d; for example, ivk
        /// 2 and d 5 produce keys "2", "3" and "4". The text comes from GetCellValue(0, index).h.
        /// </summary>
        private JObject BuildPivotCacheJson(Worksheet2 sheet)
        {
            JObject jObject = new JObject();
            List<JProperty> list = new List<JProperty>();
            foreach (CellRun item in sheet.CellFormats.g.Model.av())
            {
                for (int index = item.ivk; index < item.d; index++)
                {
                    string text = sheet.CellFormats.g.GetCellValue(0, index).h;
                    list.Add(new JProperty(index.ToString(), new JObject(new JProperty("value", text))));
                }
            }
            jObject.Add(new JProperty("0", new JObject(list)));
            return jObject;
        }

        /// <summary>
        /// Returns true when there are no export options. With options, it returns false if
        /// ShowHeaders is set or ShowZoom is cleared; for example, ShowHeaders false with ShowZoom
        /// true returns true.
        /// </summary>
        private bool IsLayoutUnrestricted()
        {
            if (exportOptions != null && (exportOptions.ShowHeaders || !exportOptions.ShowZoom))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when export options exist and ShowGrid is set. With no options, the
        /// answer is false.
        /// </summary>
        private bool IsTabularLayoutSet()
        {
            if (exportOptions != null && exportOptions.ShowGrid)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads importOptions rather than exportOptions. Returns true only when they exist and
        /// ShowValues is set.
        /// </summary>
        private bool HasFilterState()
        {
            if (importOptions != null && importOptions.ShowValues)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the sheet has no "dataRanges" extra property and either there are
        /// no export options or ShowRuler is set. A present "dataRanges" entry returns false
        /// whatever its value.
        /// </summary>
        private bool ShouldWriteSourceRanges(Worksheet2 sheet)
        {
            bool enabled = exportOptions == null || exportOptions.ShowRuler;
            object value;
            return !sheet.ExtraProperties.TryGetValue("dataRanges", out value) && enabled;
        }

        /// <summary>
        /// Returns true only when export options exist and ShowFormulas is set.
        /// </summary>
        private bool IsLayoutOverridden()
        {
            if (exportOptions != null && exportOptions.ShowFormulas)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks a shape group depth-first, keeping only items that
        /// ShapeFilters.Instance.IsDrawable admits. Pictures and charts are appended to their lists
        /// in visit order, and nested contents follow their group's position.
        /// </summary>
        private void CollectDrawingShapes(ShapeGroup group, List<ChartShape> charts, List<PictureShape> pictures)
        {
            foreach (Shape2 item in group.GroupItems.Where(ShapeFilters.Instance.IsDrawable))
            {
                if (item as PictureShape != null)
                {
                    pictures.Add(item as PictureShape);
                }
                else if (item as ChartShape != null)
                {
                    charts.Add(item as ChartShape);
                }
                else
                {
                    CollectDrawingShapes(item as ShapeGroup, charts, pictures);
                }
            }
        }

        /// <summary>
        /// Protection is written only when RowHeaders.AllowFormatCells is true, so "isProtected" is
        /// always true whenever it appears. The options object is filled by
        /// SheetProtectionSerializer.
        /// </summary>
        private void WriteSheetProtection(Worksheet2 sheet, JsonWriter2 writer)
        {
            if (sheet.RowHeaders.AllowFormatCells)
            {
                writer.WriteProperty("isProtected", sheet.RowHeaders.AllowFormatCells);
                writer.WritePropertyName("protectionOptions");
                SheetProtectionSerializer.WriteProtectionAttributes(sheet.RowHeaders, writer);
                writer.WriteEmptyProperty();
            }
        }

        private void WriteFrozenPane(Worksheet2 sheet, JsonWriter2 writer)
        {
            // Frozen counts are written only when a pane exists and its state is Frozen or
            // FrozenSplit. Split or absent panes write neither count.
            if (sheet.SheetView.Pane != null && (sheet.SheetView.Pane.State == PaneType.Frozen || sheet.SheetView.Pane.State == PaneType.FrozenSplit))
            {
                writer.WriteProperty("frozenRowCount", sheet.SheetView.Pane.FrozenColumns);
                writer.WriteProperty("frozenColCount", sheet.SheetView.Pane.FrozenRows);
            }
            // The line color is omitted when it equals ColorValue.mre. Any other color is written
            // as an RGB string.
            if (sheet.SheetView.FrozenLineColor != ColorValue.mre)
            {
                writer.WriteProperty("frozenlineColor", StyleConverter3.ToRgbString(sheet.SheetView.FrozenLineColor, 0d));
            }
            if (sheet.SheetView.FrozenTrailingRowCount != 0)
            {
                writer.WriteProperty("frozenTrailingRowCount", sheet.SheetView.FrozenTrailingRowCount);
            }
            if (sheet.SheetView.FrozenTrailingColumnCount != 0)
            {
                writer.WriteProperty("frozenTrailingColCount", sheet.SheetView.FrozenTrailingColumnCount);
            }
            // The two stick-to-edge flags are written unconditionally, even when no trailing rows
            // or columns are frozen.
            writer.WriteProperty("frozenTrailingRowStickToEdge", sheet.SheetView.FrozenTrailingRowStickToEdge);
            writer.WriteProperty("frozenTrailingColumnStickToEdge", sheet.SheetView.FrozenTrailingColumnStickToEdge);
        }

        /// <summary>
        /// The "defaults" object is skipped unless the rows or the columns have a positive af.
        /// Since `!(x &gt; 0.0)` also holds for NaN, a NaN af counts as unset. Once either side is
        /// positive, all five values are written.
        /// </summary>
        private void WriteSheetDefaults(Worksheet2 sheet, JsonWriter2 writer)
        {
            if (!(sheet.Rows.af > 0.0) && !(sheet.Columns.af > 0.0))
            {
                return;
            }
            writer.WritePropertyName("defaults");
            writer.WriteStartObject();
            // The int casts truncate toward zero, so a value of 20.7 would be written as 20.
            writer.WriteProperty("colHeaderRowHeight", (int)sheet.BaseRowHeight);
            writer.WriteProperty("rowHeaderColWidth", (int)sheet.DefaultRowHeight);
            // A side whose af is not positive falls back to its DefaultSize. For example, rows af
            // 0 with columns af 30 still writes rowHeight, converted from Rows.DefaultSize.
            double rowHeight = FontMetrics.PixelsToPoints((sheet.Rows.af > 0.0) ? sheet.Rows.af : sheet.Rows.DefaultSize);
            writer.WriteProperty("rowHeight", rowHeight);
            // Column width is converted with the book's default column width as the reference,
            // with the last argument false.
            double columnWidth = FontMetrics.ToPixelWidth((sheet.Columns.af > 0.0) ? sheet.Columns.af : sheet.Columns.DefaultSize, WorkbookJsonSerializer.GetDefaultColumnWidth(sheet.Book), false);
            writer.WriteProperty("colWidth", columnWidth);
            writer.WriteEndObject();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes one expandable-column object. columnIndex is always written. showImage and
        /// showCheckBox appear only when true, and showIndicator only when false. Images,
        /// indicators, maxLevel and checked data each appear only when present or non-default.
        /// </summary>
        private void WriteExpandableColumn(ImageCache2 column, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            writer.WriteProperty("columnIndex", column.SelectedIndex);
            if (column.IsEnabled)
            {
                writer.WriteProperty("showImage", column.IsEnabled);
            }
            if (column.IsLoaded)
            {
                writer.WriteProperty("showCheckBox", column.IsLoaded);
            }
            if (!column.AutoRelease)
            {
                writer.WriteProperty("showIndicator", column.AutoRelease);
            }
            if (column.Entries.Count > 0)
            {
                WriteImages(column.Entries, writer);
            }
            if (column.Primary != null)
            {
                // ResolveImageSource returns "" for a null tuple and null for unknown payloads.
                // The IsNullOrEmpty check drops both, so an unresolved indicator writes no
                // property.
                string expandIndicator = ResolveImageSource(column.Primary);
                if (!string.IsNullOrEmpty(expandIndicator))
                {
                    writer.WriteProperty("expandIndicator", expandIndicator);
                }
            }
            if (column.Secondary != null)
            {
                string collapseIndicator = ResolveImageSource(column.Secondary);
                if (!string.IsNullOrEmpty(collapseIndicator))
                {
                    writer.WriteProperty("collapseIndicator", collapseIndicator);
                }
            }
            // A MaxSize of 10 is treated as the default and omitted.
            if (column.MaxSize != 10)
            {
                writer.WriteProperty("maxLevel", column.MaxSize);
            }
            if (column.Ids.Count > 0)
            {
                writer.WritePropertyName("data");
                WriteCheckedItems(column.Ids, writer);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes the "images" array with one entry per tuple. Entries that resolve to null or ""
        /// stay in their slots, so the array length always matches the entry count.
        /// </summary>
        private void WriteImages(List<Tuple<object, ImageType>> images, JsonWriter2 writer)
        {
            writer.WritePropertyName("images");
            List<string> list = new List<string>();
            foreach (Tuple<object, ImageType> item in images)
            {
                list.Add(ResolveImageSource(item));
            }
            writer.WriteArray(list.ToArray());
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Turns an image tuple into a string. A string payload is returned unchanged, and a byte
        /// array becomes a data URI whose format is derived from Item2 by
        /// ChartConverter.ToImageFormat. A null tuple gives "", and any other payload gives null
        /// because text is never reassigned.
        /// </summary>
        private string ResolveImageSource(Tuple<object, ImageType> image)
        {
            string text = null;
            if (image == null)
            {
                return "";
            }
            if (image.Item1 is string)
            {
                return image.Item1 as string;
            }
            if (image.Item1 is byte[])
            {
                return ImageDataUris.ToDataUri((byte[])image.Item1, ChartConverter.ToImageFormat(image.Item2));
            }
            return text;
        }

        /// <summary>
        /// Writes an object keyed by each id's decimal string, in the set's enumeration order.
        /// Every value is the same {"checked": true} object, so ids only ever mark items as
        /// checked.
        /// </summary>
        private void WriteCheckedItems(HashSet<int> ids, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            foreach (int item in ids)
            {
                writer.WritePropertyName(item.ToString());
                WriteCheckedItem(writer);
                writer.WriteEmptyProperty();
            }
            writer.WriteEndObject();
        }

        private void WriteCheckedItem(JsonWriter2 writer)
        {
            writer.WriteStartObject();
            writer.WriteProperty("checked", true);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes nothing when the sheet has no auto filter, or when its range has no rows.
        /// </summary>
        private void WriteAutoFilter(Worksheet2 sheet, JsonWriter2 writer)
        {
            if (sheet.Hyperlinks.AutoFilter == null)
            {
                return;
            }
            if (sheet.Hyperlinks.AutoFilter.Range.RowCount > 0)
            {
                AutoFilterColumn autoFilter = sheet.Hyperlinks.AutoFilter;
                writer.WritePropertyName("rowFilter");
                writer.WriteStartObject();
                writer.WriteProperty("showFilterButton", true);
                // An entire-row range is written with col -1 and colCount 0, in place of its real
                // column bounds.
                bool isEntireRow = autoFilter.Range.IsEntireRow;
                writer.WritePropertyName("range");
                writer.WriteStartObject();
                // When IsDirty is false, the first row of the range is excluded. For example, Row
                // 4 with RowCount 10 is written as row 5 and rowCount 9; when IsDirty is true both
                // are written unchanged.
                writer.WriteProperty("row", autoFilter.Range.Row + ((!autoFilter.IsDirty) ? 1 : 0));
                writer.WriteProperty("col", isEntireRow ? (-1) : autoFilter.Range.Column);
                writer.WriteProperty("rowCount", autoFilter.Range.RowCount - ((!autoFilter.IsDirty) ? 1 : 0));
                writer.WriteProperty("colCount", isEntireRow ? 0 : autoFilter.Range.ColumnCount);
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
                // Only the first sort condition is exported. "ascending" is the negation of its b
                // flag.
                if (autoFilter.Definition != null && autoFilter.Definition.Conditions != null && autoFilter.Definition.Conditions.Count > 0)
                {
                    writer.WritePropertyName("sortInfo");
                    writer.WriteStartObject();
                    writer.WriteProperty("index", autoFilter.Definition.Conditions[0].ex.h);
                    writer.WriteProperty("ascending", !autoFilter.Definition.Conditions[0].b);
                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }
                // Per-column filter detail is written only for ranges that are not entire-row and
                // only in FilterMode. WriteFilterItemMap runs first because it fills
                // skippedColumns, which the next two steps read.
                if (!isEntireRow && sheet.Hyperlinks.FilterMode)
                {
                    List<int> skippedColumns = new List<int>();
                    WriteFilterItemMap(sheet, writer, autoFilter, skippedColumns);
                    WriteFilteredColumns(autoFilter, writer, skippedColumns);
                    writer.WritePropertyName("filterButtonVisibleInfo");
                    writer.WriteStartObject();
                    foreach (FilterColumn item in autoFilter.Items)
                    {
                        if (!skippedColumns.Contains(item.ColumnIndex))
                        {
                            // The keys here are column positions relative to the range, not offset
                            // by Range.Column as in filterItemMap. The value is !ShowButton, so
                            // true marks a column whose button is not shown.
                            writer.WriteProperty(item.ColumnIndex.ToString(FormatContext.e), !item.ShowButton);
                        }
                    }
                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                    writer.WritePropertyName("dialogVisibleInfo");
                    writer.WriteStartObject();
                    writer.WriteProperty("sortByValue", autoFilter.Flags.c);
                    writer.WriteProperty("sortByColor", autoFilter.Flags.d);
                    writer.WriteProperty("filterByColor", autoFilter.Flags.mpd);
                    writer.WriteProperty("filterByValue", autoFilter.Flags.b);
                    writer.WriteProperty("listFilterArea", autoFilter.Flags.e);
                    writer.WriteEndObject();
                    writer.WriteEmptyProperty();
                }
                writer.WriteEndObject();
                writer.WriteEmptyProperty();
            }
        }

        /// <summary>
        /// Writes "filterItemMap" with one object per filterable column and appends the ColumnIndex
        /// of each column it leaves out to skippedColumns. Nothing is written, and the list stays
        /// untouched, when Items is null or empty.
        /// </summary>
        public static void WriteFilterItemMap(Worksheet2 sheet, JsonWriter2 writer, AutoFilterColumn autoFilter, List<int> skippedColumns)
        {
            if (autoFilter.Items == null || autoFilter.Items.Count <= 0)
            {
                return;
            }
            writer.WritePropertyName("filterItemMap");
            writer.WriteStartArray();
            for (int i = 0; i < autoFilter.Items.Count; i++)
            {
                FilterColumn item = autoFilter.Items[i];
                // Icon filters and columns without a filter are not exported. Recording them lets
                // the filtered-column list and button map skip the same columns.
                if (item.Filter is IconFilter)
                {
                    skippedColumns.Add(item.ColumnIndex);
                    continue;
                }
                if (item.Filter == null)
                {
                    skippedColumns.Add(item.ColumnIndex);
                    continue;
                }
                writer.WriteStartObject();
                // The index is absolute; for example, Range.Column 3 with ColumnIndex 2 is written
                // as 5.
                writer.WriteProperty("index", autoFilter.Range.Column + item.ColumnIndex);
                writer.WritePropertyName("conditions");
                writer.WriteStartArray();
                WriteFilterCriterion(writer, item.Filter, sheet, autoFilter.Range);
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
                writer.WriteEndObject();
            }
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
        }

        /// <summary>
        /// Writes zero or more condition objects into an array the caller has already opened,
        /// dispatching on the filter's runtime type. Filter types not listed here write nothing.
        /// </summary>
        public static void WriteFilterCriterion(JsonWriter2 writer, FilterCriteria filter, Worksheet2 sheet, CellRange5 range)
        {
            if (filter is ValuesFilter)
            {
                ValuesFilter valuesFilter = (ValuesFilter)filter;
                HashSet<object> values = valuesFilter.Values;
                // An empty value set with IncludeBlanks produces a single blanks-only condition.
                // An empty set without IncludeBlanks falls through the loop and writes nothing.
                if (values.Count == 0 && valuesFilter.IncludeBlanks)
                {
                    writer.WriteStartObject();
                    writer.WriteProperty("compareType", 0);
                    writer.WriteProperty("conType", 2);
                    writer.WriteProperty("ignoreBlank", valuesFilter.IncludeBlanks);
                    writer.WriteEndObject();
                    return;
                }
                foreach (object value in values)
                {
                    writer.WriteStartObject();
                    writer.WriteProperty("compareType", 0);
                    int conditionType = 2;
                    // Numeric values get conType 1 and all others conType 2. The value itself is
                    // written unchanged as "expected".
                    if (ValidationValue.IsNumeric(value))
                    {
                        conditionType = 1;
                    }
                    writer.WriteProperty("conType", conditionType);
                    writer.WriteProperty("expected", value);
                    writer.WriteProperty("ignoreBlank", valuesFilter.IncludeBlanks);
                    writer.WriteEndObject();
                }
            }
            else if (filter is CustomFilter)
            {
                CustomFilter customFilter = (CustomFilter)filter;
                // With two or more conditions, the first two are wrapped as item1 and item2, with
                // compareType 1 for And and 0 otherwise; any later conditions are not written. The
                // single-condition branch reads Conditions[0], so it expects at least one
                // condition.
                if (customFilter.Conditions.Count > 1)
                {
                    writer.WriteStartObject();
                    writer.WriteProperty("conType", 0);
                    int compareType = ((customFilter.Operator == AutoFilterOperator.And) ? 1 : 0);
                    writer.WriteProperty("compareType", compareType);
                    writer.WritePropertyName("item1");
                    WriteCustomFilterItem(customFilter.Conditions[0], writer);
                    writer.WriteEmptyProperty();
                    writer.WritePropertyName("item2");
                    WriteCustomFilterItem(customFilter.Conditions[1], writer);
                    writer.WriteEmptyProperty();
                    writer.WriteEndObject();
                }
                else
                {
                    WriteCustomFilterItem(((CustomFilter)filter).Conditions[0], writer);
                }
            }
            else if (filter is Top10Filter)
            {
                WriteTopNFilter(filter as Top10Filter, range, writer);
            }
            else if (filter is ColorFilter)
            {
                WriteColorFilter(sheet, filter as ColorFilter, writer);
            }
            else if (filter is DynamicFilter)
            {
                WriteDynamicFilter(filter as DynamicFilter, range, writer);
            }
        }

        /// <summary>
        /// Writes "filteredColumns" as absolute column indexes of every column not in
        /// skippedColumns. It uses raw writes, placing a comma between entries but not after the
        /// last. For example, Range.Column 2 with columns 0 and 3 left gives [2,5]. If no columns
        /// remain, the property is omitted.
        /// </summary>
        public static void WriteFilteredColumns(AutoFilterColumn autoFilter, JsonWriter2 writer, List<int> skippedColumns)
        {
            if (autoFilter.Items == null)
            {
                return;
            }
            List<FilterColumn> list = new List<FilterColumn>();
            foreach (FilterColumn item in autoFilter.Items)
            {
                if (!skippedColumns.Contains(item.ColumnIndex))
                {
                    list.Add(item);
                }
            }
            if (list.Count > 0)
            {
                writer.WritePropertyName("filteredColumns");
                writer.WriteStartArray();
                for (int j = 0; j < list.Count - 1; j++)
                {
                    writer.WriteRaw(autoFilter.Range.Column + list[j].ColumnIndex);
                    writer.WriteRaw(",");
                }
                writer.WriteRaw(autoFilter.Range.Column + list[list.Count - 1].ColumnIndex);
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
            }
        }

        /// <summary>
        /// Returns false for above or below average and for the day, week and month types it names.
        /// It returns true for every other type, including quarters, years and the Q and M types.
        /// </summary>
        private static bool IsPlainDynamicFilter(DynamicFilter filter)
        {
            if (filter.DynamicType != DynamicFilterType.AboveAverage && filter.DynamicType != DynamicFilterType.BelowAverage && filter.DynamicType != DynamicFilterType.Today && filter.DynamicType != DynamicFilterType.Yesterday && filter.DynamicType != DynamicFilterType.Tomorrow && filter.DynamicType != DynamicFilterType.ThisMonth && filter.DynamicType != DynamicFilterType.LastMonth && filter.DynamicType != DynamicFilterType.NextMonth && filter.DynamicType != DynamicFilterType.ThisWeek && filter.DynamicType != DynamicFilterType.LastWeek)
            {
                return filter.DynamicType != DynamicFilterType.NextWeek;
            }
            return false;
        }

        private static void WriteDynamicFilter(DynamicFilter filter, CellRange5 range, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            // Above-average gets type 0 and below-average type 1, both with conType 10. The range
            // always skips the first row, whatever IsDirty is; for example, Row 4 and RowCount 10
            // become row 5 and rowCount 9.
            if (filter.DynamicType == DynamicFilterType.AboveAverage || filter.DynamicType == DynamicFilterType.BelowAverage)
            {
                int averageType = ((filter.DynamicType != DynamicFilterType.AboveAverage) ? 1 : 0);
                writer.WriteProperty("conType", 10);
                writer.WriteProperty("type", averageType);
                writer.WritePropertyName("ranges");
                writer.WriteStartArray();
                writer.WriteStartObject();
                writer.WriteProperty("row", range.Row + 1);
                writer.WriteProperty("col", range.Column);
                writer.WriteProperty("rowCount", range.RowCount - 1);
                writer.WriteProperty("colCount", range.ColumnCount);
                writer.WriteEndObject();
                writer.WriteEndArray();
                writer.WriteEmptyProperty();
            }
            else
            {
                writer.WriteProperty("conType", 6);
                // Types with no case in the switch keep expected -1 and write no expectTypeId.
                int expected = -1;
                int expectTypeId = 0;
                switch (filter.DynamicType)
                {
                    case DynamicFilterType.Today:
                        expected = 0;
                        break;
                    case DynamicFilterType.Yesterday:
                        expected = 1;
                        break;
                    case DynamicFilterType.Tomorrow:
                        expected = 2;
                        break;
                    case DynamicFilterType.ThisMonth:
                        expected = 4;
                        break;
                    case DynamicFilterType.LastMonth:
                        expected = 5;
                        break;
                    case DynamicFilterType.NextMonth:
                        expected = 6;
                        break;
                    case DynamicFilterType.ThisWeek:
                        expected = 7;
                        break;
                    case DynamicFilterType.LastWeek:
                        expected = 8;
                        break;
                    case DynamicFilterType.NextWeek:
                        expected = 9;
                        break;
                    case DynamicFilterType.NextQuarter:
                        expected = 10;
                        break;
                    case DynamicFilterType.ThisQuarter:
                        expected = 11;
                        break;
                    case DynamicFilterType.LastQuarter:
                        expected = 12;
                        break;
                    case DynamicFilterType.NextYear:
                        expected = 13;
                        break;
                    case DynamicFilterType.ThisYear:
                        expected = 14;
                        break;
                    case DynamicFilterType.LastYear:
                        expected = 15;
                        break;
                    // The Q and M cases set expectTypeId 2 or 3 and a zero-based ordinal; for
                    // example, M3 writes expectTypeId 3 with expected 2. expectTypeId is written
                    // only when it is non-zero.
                    case DynamicFilterType.Q1:
                        expectTypeId = 2;
                        expected = 0;
                        break;
                    case DynamicFilterType.Q2:
                        expectTypeId = 2;
                        expected = 1;
                        break;
                    case DynamicFilterType.Q3:
                        expectTypeId = 2;
                        expected = 2;
                        break;
                    case DynamicFilterType.Q4:
                        expectTypeId = 2;
                        expected = 3;
                        break;
                    case DynamicFilterType.M1:
                        expectTypeId = 3;
                        expected = 0;
                        break;
                    case DynamicFilterType.M2:
                        expectTypeId = 3;
                        expected = 1;
                        break;
                    case DynamicFilterType.M3:
                        expectTypeId = 3;
                        expected = 2;
                        break;
                    case DynamicFilterType.M4:
                        expectTypeId = 3;
                        expected = 3;
                        break;
                    case DynamicFilterType.M5:
                        expectTypeId = 3;
                        expected = 4;
                        break;
                    case DynamicFilterType.M6:
                        expectTypeId = 3;
                        expected = 5;
                        break;
                    case DynamicFilterType.M7:
                        expectTypeId = 3;
                        expected = 6;
                        break;
                    case DynamicFilterType.M8:
                        expectTypeId = 3;
                        expected = 7;
                        break;
                    case DynamicFilterType.M9:
                        expectTypeId = 3;
                        expected = 8;
                        break;
                    case DynamicFilterType.M10:
                        expectTypeId = 3;
                        expected = 9;
                        break;
                    case DynamicFilterType.M11:
                        expectTypeId = 3;
                        expected = 10;
                        break;
                    case DynamicFilterType.M12:
                        expectTypeId = 3;
                        expected = 11;
                        break;
                }
                writer.WriteProperty("expected", expected);
                if (expectTypeId != 0)
                {
                    writer.WriteProperty("expectTypeId", expectTypeId);
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Gradient fills produce no condition at all. Any other Color must be a ThemeColor2 or a
        /// PatternFill, or the cast throws. compareType is 1 when the filter is not enabled and 0
        /// otherwise.
        /// </summary>
        private static void WriteColorFilter(Worksheet2 sheet, ColorFilter filter, JsonWriter2 writer)
        {
            if (!(filter.Color is GradientFill3))
            {
                writer.WriteStartObject();
                writer.WriteProperty("compareType", (!filter.IsEnabled) ? 1 : 0);
                writer.WriteProperty("conType", 3);
                // Apply is called on the sheet before the color is read.
                filter.Apply(sheet);
                bool isPattern = false;
                ThemeColor2 color;
                if (filter.Color is ThemeColor2)
                {
                    color = (ThemeColor2)filter.Color;
                }
                else
                {
                    PatternFill fill = (PatternFill)filter.Color;
                    // A solid pattern contributes its nck color. Any other pattern contributes ncl
                    // and sets isPattern, which is passed on to WriteColor.
                    isPattern = fill.ncj != PatternType2.Solid;
                    color = ((!isPattern) ? fill.nck : fill.ncl);
                }
                StyleConverter3.WriteColor(sheet.Book, "expected", color, writer, true, isPattern, false);
                writer.WriteEndObject();
            }
        }

        /// <summary>
        /// Writes a top-or-bottom condition: type 0 for top and 1 for bottom, with the amount as
        /// "expected" and the isPercent flag. The range always skips the first row of the filter
        /// range, as the average filters do.
        /// </summary>
        private static void WriteTopNFilter(Top10Filter filter, CellRange5 range, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            writer.WriteProperty("type", (!filter.IsTop) ? 1 : 0);
            writer.WriteProperty("conType", 8);
            writer.WriteProperty("isPercent", filter.IsPercent);
            writer.WriteProperty("expected", filter.Amount);
            writer.WritePropertyName("ranges");
            writer.WriteStartArray();
            writer.WriteStartObject();
            writer.WriteProperty("row", range.Row + 1);
            writer.WriteProperty("col", range.Column);
            writer.WriteProperty("rowCount", range.RowCount - 1);
            writer.WriteProperty("colCount", range.ColumnCount);
            writer.WriteEndObject();
            writer.WriteEndArray();
            writer.WriteEmptyProperty();
            writer.WriteEndObject();
        }

        /// <summary>
        /// Values that parse as numbers under NumberStyles.Float with FormatContext.e take the
        /// numeric path; for example, "12.5" writes conType 11 with 12.5. Everything else is
        /// treated as text. Float does not allow thousands separators, so "1,000" is treated as
        /// text.
        /// </summary>
        private static void WriteCustomFilterItem(FilterCondition condition, JsonWriter2 writer)
        {
            writer.WriteStartObject();
            if (double.TryParse(condition.Value, NumberStyles.Float, FormatContext.e, out var number))
            {
                WriteNumericCustomFilter(condition, writer, number);
            }
            else
            {
                WriteTextCustomFilter(condition, writer);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// conType is 2 when the condition has a wildcard and 1 otherwise. The value is written as
        /// the unparsed string.
        /// </summary>
        internal static void WriteSimpleCustomFilter(FilterCondition condition, JsonWriter2 writer)
        {
            int compareType = GetCompareOperatorCode(condition.Operator);
            writer.WriteProperty("compareType", compareType);
            writer.WriteProperty("conType", condition.HasWildcard ? 2 : 1);
            writer.WriteProperty("expected", condition.Value);
        }

        /// <summary>
        /// The compare type encodes the wildcard shape, and the written value has one leading and
        /// one trailing asterisk removed. ignoreCase is always true.
        /// </summary>
        internal static void WriteTextCustomFilter(FilterCondition condition, JsonWriter2 writer)
        {
            int compareType = GetTextCompareType(condition.Value, condition.Operator);
            writer.WriteProperty("compareType", compareType);
            writer.WriteProperty("conType", 2);
            writer.WriteProperty("ignoreCase", true);
            writer.WriteProperty("expected", TrimWildcards(condition.Value));
        }

        /// <summary>
        /// Numeric conditions use the operator code from GetCompareOperatorCode, conType 11 and the
        /// parsed double as expected.
        /// </summary>
        internal static void WriteNumericCustomFilter(FilterCondition condition, JsonWriter2 writer, double value)
        {
            int compareType = GetCompareOperatorCode(condition.Operator);
            writer.WriteProperty("compareType", compareType);
            writer.WriteProperty("conType", 11);
            writer.WriteProperty("expected", value);
        }

        /// <summary>
        /// Removes at most one asterisk from each end. "*ab*" becomes "ab", "**ab" becomes "*ab",
        /// and "*" becomes "". Null or empty input is returned as is.
        /// </summary>
        internal static string TrimWildcards(string value)
        {
            string text = value;
            if (string.IsNullOrEmpty(value))
            {
                return text;
            }
            if (value.StartsWith("*", StringComparison.Ordinal))
            {
                text = value.Substring(1);
            }
            if (text.EndsWith("*", StringComparison.Ordinal))
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text;
        }

        /// <summary>
        /// Maps a text value's wildcard shape and operator to a code. "*x" gives 4 (5 for
        /// NotEqual), "x*" gives 2 (3), and "*x*" gives 6 (7); a lone "*" starts and ends with an
        /// asterisk, so it also gives 6. A plain value gives 1 only for NotEqual, and null, empty
        /// and all other cases give 0.
        /// </summary>
        internal static int GetTextCompareType(string value, ComparisonOperator comparison)
        {
            int compareType = 0;
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("*", StringComparison.Ordinal) && !value.EndsWith("*", StringComparison.Ordinal))
                {
                    if (comparison == ComparisonOperator.NotEqual)
                    {
                        return 5;
                    }
                    return 4;
                }
                if (!value.StartsWith("*", StringComparison.Ordinal) && value.EndsWith("*", StringComparison.Ordinal))
                {
                    if (comparison == ComparisonOperator.NotEqual)
                    {
                        return 3;
                    }
                    return 2;
                }
                if (value.StartsWith("*", StringComparison.Ordinal) && value.EndsWith("*", StringComparison.Ordinal))
                {
                    if (comparison == ComparisonOperator.NotEqual)
                    {
                        return 7;
                    }
                    return 6;
                }
                if (!value.StartsWith("*", StringComparison.Ordinal) && !value.EndsWith("*", StringComparison.Ordinal) && comparison == ComparisonOperator.NotEqual)
                {
                    return 1;
                }
            }
            return compareType;
        }

        /// <summary>
        /// Equal maps to 0, NotEqual to 1, GreaterThan to 2, GreaterThanOrEqual to 3, LessThan to 4
        /// and LessThanOrEqual to 5. Any other operator falls back to 0, the same code as Equal.
        /// </summary>
        internal static int GetCompareOperatorCode(ComparisonOperator comparison)
        {
            int compareType = 0;
            switch (comparison)
            {
                case ComparisonOperator.Equal:
                    return 0;
                case ComparisonOperator.GreaterThan:
                    return 2;
                case ComparisonOperator.GreaterThanOrEqual:
                    return 3;
                case ComparisonOperator.LessThan:
                    return 4;
                case ComparisonOperator.LessThanOrEqual:
                    return 5;
                case ComparisonOperator.NotEqual:
                    return 1;
                default:
                    return compareType;
            }
        }
    }
}
