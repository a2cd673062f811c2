/*
 * Reads one pivot table from a JSON token stream into a PivotTableModel attached to an
 * IPivotEngine, together with its nested parts. ReadPivotTable walks the properties of the table
 * object and hands each nested array to a reader here: data fields, page fields, row and column
 * items, cell formats, conditional formats, chart formats and filters. The three format readers
 * share ReadPivotArea. Each reading loop records reader.nz on entry, calls reader.abq()
 * repeatedly, and stops at the EndObject or EndArray whose reader.nz equals the recorded value, so
 * nested structures do not end the outer loop early. Scalar values come from reader.nx after one
 * more abq() call, while text values come from reader.abs().
 */
using System;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal partial class SheetSerializer
    {
        /// <summary>
        /// Builds one PivotTableModel from the object whose properties follow. The table is added
        /// to engine.Tables before any property is read, so it is already in that collection while
        /// it is being filled. isLocked stays true for the whole read and is cleared only after the
        /// loop and the pageIndex default have run.
        /// </summary>
        private void ReadPivotTable(JsonTokenReader reader, IPivotEngine engine)
        {
            // The closing EndObject counts only when reader.nz matches this value again, so the
            // closing braces of nested objects inside the table do not stop the loop.
            var depth = reader.nz;
            var table = new PivotTableModel(engine.Sheet);
            // autoRefresh and showRowTotals both start false and keep that value unless the
            // useAutoFormatting or hideValuesRow property is present in the input.
            table.autoRefresh = false;
            // isLocked is set before reading and cleared only when the loop finishes normally; an
            // exception thrown by any Convert or Parse call below leaves it set.
            table.isLocked = true;
            engine.Tables.Add(table);
            table.showRowTotals = false;
            // Records whether an indent property appeared, so the default pageIndex of 1 after the
            // loop is applied only when the property was absent.
            var hasIndent = false;
            while (reader.abq())
            {
                // Ends at the EndObject that matches the table's own level; a nested EndObject has
                // a different reader.nz and is ignored here.
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;
                // Value tokens, and any start or end tokens not consumed by a case, are passed
                // over, so only property names reach the switch.
                if (reader.nw != JsonTokenType2.PropertyName)
                    continue;
                // The table member each JSON name sets is fixed by its case, not by any rule
                // relating the two names, so read each case before changing how a property is
                // stored.
                switch (reader.nx as string)
                {
                    // cacheId is read through abs() and converted with Convert.ToInt32, unlike the
                    // other integer properties, which read reader.nx after an extra abq() call.
                    case "cacheId":
                        table.sheetIndex = Convert.ToInt32(reader.abs());
                        break;

                    case "compact":
                        // Boolean and integer properties call abq() once more and then read
                        // reader.nx. Convert.ToBoolean and Convert.ToInt32 turn a null value into
                        // false or 0.
                        reader.abq();
                        table.isSingleData = Convert.ToBoolean(reader.nx);
                        break;

                    case "compactData":
                        reader.abq();
                        table.hasGrandTotals = Convert.ToBoolean(reader.nx);
                        break;

                    case "outline":
                        reader.abq();
                        table.showDataHeaders = Convert.ToBoolean(reader.nx);
                        break;

                    case "outlineData":
                        reader.abq();
                        table.showEmptyRows = Convert.ToBoolean(reader.nx);
                        break;

                    case "name":
                        table.customListName = reader.abs();
                        break;

                    case "ref":
                        // The parsed range is kept in rowRange, and its start cell also sets
                        // TopRow and LeftCol. For example, a range with Row 3 and Column 1 gives
                        // TopRow 3 and LeftCol 1.
                        table.rowRange = CellRange5.Parse(reader.abs());
                        table.TopRow = table.rowRange.Row;
                        table.LeftCol = table.rowRange.Column;
                        break;

                    case "firstHeaderRow":
                        reader.abq();
                        table.PageSpan = Convert.ToInt32(reader.nx);
                        break;

                    case "firstDataRow":
                        reader.abq();
                        table.RowLabelWidth = Convert.ToInt32(reader.nx);
                        break;

                    case "firstDataCol":
                        reader.abq();
                        table.ColLabelHeight = Convert.ToInt32(reader.nx);
                        break;

                    case "rowPageCount":
                        reader.abq();
                        table.RowNestingDepth = Convert.ToInt32(reader.nx);
                        break;

                    case "colPageCount":
                        reader.abq();
                        table.GridDepth = Convert.ToInt32(reader.nx);
                        break;

                    case "applyAlignmentFormats":
                        reader.abq();
                        table.showRowHeaders = Convert.ToBoolean(reader.nx);
                        break;

                    case "applyBorderFormats":
                        reader.abq();
                        table.showColHeaders = Convert.ToBoolean(reader.nx);
                        break;

                    case "applyFontFormats":
                        reader.abq();
                        table.showRowGrand = Convert.ToBoolean(reader.nx);
                        break;

                    case "applyNumberFormats":
                        reader.abq();
                        table.showColGrand = Convert.ToBoolean(reader.nx);
                        break;

                    case "applyPatternFormats":
                        reader.abq();
                        table.showFilters = Convert.ToBoolean(reader.nx);
                        break;

                    case "applyWidthHeightFormats":
                        reader.abq();
                        table.showSubtotals = Convert.ToBoolean(reader.nx);
                        break;

                    case "asteriskTotals":
                        reader.abq();
                        table.compactLayout = Convert.ToBoolean(reader.nx);
                        break;

                    case "autoFormatId":
                        reader.abq();
                        table.dataFieldIndex = Convert.ToInt32(reader.nx);
                        break;

                    case "chartFormat":
                        reader.abq();
                        table.pageFieldIndex = Convert.ToInt32(reader.nx);
                        break;

                    case "colGrandTotals":
                        reader.abq();
                        table.showValuesAxis = Convert.ToBoolean(reader.nx);
                        break;

                    case "colHeaderCaption":
                        table.valuesCaption = reader.abs();
                        break;

                    case "createdVersion":
                        reader.abq();
                        table.maxRowCount = Convert.ToInt32(reader.nx);
                        break;

                    case "customListSort":
                        reader.abq();
                        table.autoFit = Convert.ToBoolean(reader.nx);
                        break;

                    case "dataCaption":
                        table.valuesFieldName = reader.abs();
                        break;

                    case "disableFieldList":
                        reader.abq();
                        table.mergeLabels = Convert.ToBoolean(reader.nx);
                        break;

                    case "editData":
                        reader.abq();
                        table.repeatLabels = Convert.ToBoolean(reader.nx);
                        break;

                    case "enableDrill":
                        reader.abq();
                        table.fillLabels = Convert.ToBoolean(reader.nx);
                        break;

                    case "enableFieldProperties":
                        reader.abq();
                        table.showErrorValues = Convert.ToBoolean(reader.nx);
                        break;

                    case "enableWizard":
                        reader.abq();
                        table.showEmptyCells = Convert.ToBoolean(reader.nx);
                        break;

                    case "errorCaption":
                        table.DataCaption = reader.abs();
                        break;

                    case "fieldListSortAscending":
                        reader.abq();
                        table.enableDrill = Convert.ToBoolean(reader.nx);
                        break;

                    case "fieldPrintTitles":
                        reader.abq();
                        table.saveData = Convert.ToBoolean(reader.nx);
                        break;

                    case "grandTotalCaption":
                        table.errorCaption = reader.abs();
                        break;

                    case "gridDropZones":
                        reader.abq();
                        table.pageOverThenDown = Convert.ToBoolean(reader.nx);
                        break;

                    case "immersive":
                        reader.abq();
                        table.printTitles = Convert.ToBoolean(reader.nx);
                        break;

                    case "indent":
                        // hasIndent is set first so the post-loop default does not overwrite the
                        // value. An indent of 127 is stored as pageIndex -1; any other value is
                        // kept, so 2 stays 2 and 0 stays 0.
                        reader.abq();
                        hasIndent = true;
                        var indent = Convert.ToInt32(reader.nx);
                        table.pageIndex = indent == 127 ? -1 : indent;
                        break;

                    case "itemPrintTitles":
                        reader.abq();
                        table.rowGrandVisible = Convert.ToBoolean(reader.nx);
                        break;

                    case "mdxSubqueries":
                        reader.abq();
                        table.colGrandVisible = Convert.ToBoolean(reader.nx);
                        break;

                    case "mergeItem":
                        reader.abq();
                        table.ShowPageField = Convert.ToBoolean(reader.nx);
                        break;

                    case "minRefreshableVersion":
                        reader.abq();
                        table.pageColumns = Convert.ToInt32(reader.nx);
                        break;

                    case "missingCaption":
                        table.ValuesLabel = reader.abs();
                        break;

                    case "multipleFieldFilters":
                        reader.abq();
                        table.useCustomList = Convert.ToBoolean(reader.nx);
                        break;

                    case "pageOverThenDown":
                        reader.abq();
                        table.ShowGridLines = Convert.ToBoolean(reader.nx);
                        break;

                    case "pageStyle":
                        table.rowHeaderText = reader.abs();
                        break;

                    case "pageWrap":
                        reader.abq();
                        table.PageSize = Convert.ToInt32(reader.nx);
                        break;

                    case "preserveFormatting":
                        reader.abq();
                        table.showCompact = Convert.ToBoolean(reader.nx);
                        break;

                    case "printDrill":
                        reader.abq();
                        table.showOutline = Convert.ToBoolean(reader.nx);
                        break;

                    case "published":
                        reader.abq();
                        table.showTotals = Convert.ToBoolean(reader.nx);
                        break;

                    case "rowGrandTotals":
                        reader.abq();
                        table.showDrillIndicators = Convert.ToBoolean(reader.nx);
                        break;

                    case "rowHeaderCaption":
                        table.drillCaption = reader.abs();
                        break;

                    case "showCalcMbrs":
                        reader.abq();
                        table.showFieldHeaders = Convert.ToBoolean(reader.nx);
                        break;

                    case "showDataDropDown":
                        reader.abq();
                        table.showDataCaption = Convert.ToBoolean(reader.nx);
                        break;

                    case "showDataTips":
                        reader.abq();
                        table.allowRefresh = Convert.ToBoolean(reader.nx);
                        break;

                    case "showDrill":
                        reader.abq();
                        table.allowSort = Convert.ToBoolean(reader.nx);
                        break;

                    case "showDropZones":
                        reader.abq();
                        table.allowFilter = Convert.ToBoolean(reader.nx);
                        break;

                    case "showEmptyCol":
                        reader.abq();
                        table.allowGroup = Convert.ToBoolean(reader.nx);
                        break;

                    case "showEmptyRow":
                        reader.abq();
                        table.allowLayout = Convert.ToBoolean(reader.nx);
                        break;

                    case "showError":
                        reader.abq();
                        table.IsRowOrientation = Convert.ToBoolean(reader.nx);
                        break;

                    case "showHeaders":
                        reader.abq();
                        table.ShowButtons = Convert.ToBoolean(reader.nx);
                        break;

                    case "showItems":
                        reader.abq();
                        table.autoSize = Convert.ToBoolean(reader.nx);
                        break;

                    case "showMemberPropertyTips":
                        reader.abq();
                        table.autoFormat = Convert.ToBoolean(reader.nx);
                        break;

                    case "showMissing":
                        reader.abq();
                        table.IsColOrientation = Convert.ToBoolean(reader.nx);
                        break;

                    case "showMultipleLabel":
                        reader.abq();
                        table.preserveFormatting = Convert.ToBoolean(reader.nx);
                        break;

                    case "subtotalHiddenItems":
                        reader.abq();
                        table.showDrillDown = Convert.ToBoolean(reader.nx);
                        break;

                    case "tag":
                        table.name = reader.abs();
                        break;

                    case "updatedVersion":
                        reader.abq();
                        table.refreshOnOpenCount = Convert.ToInt32(reader.nx);
                        break;

                    case "useAutoFormatting":
                        reader.abq();
                        table.autoRefresh = Convert.ToBoolean(reader.nx);
                        break;

                    case "vacatedStyle":
                        table.dataSourceName = reader.abs();
                        break;

                    case "visualTotals":
                        reader.abq();
                        table.showHeaders = Convert.ToBoolean(reader.nx);
                        break;

                    case "styleName":
                        table.sourceRef = reader.abs();
                        break;

                    case "showColHeaders":
                        reader.abq();
                        table.showNumbers = Convert.ToBoolean(reader.nx);
                        break;

                    case "showColStripes":
                        reader.abq();
                        table.showDates = Convert.ToBoolean(reader.nx);
                        break;

                    case "showLastColumn":
                        reader.abq();
                        table.showNulls = Convert.ToBoolean(reader.nx);
                        break;

                    case "showRowHeaders":
                        reader.abq();
                        table.showMixed = Convert.ToBoolean(reader.nx);
                        break;

                    case "showRowStripes":
                        reader.abq();
                        table.showBlanks = Convert.ToBoolean(reader.nx);
                        break;

                    case "fields":
                        reader.abq();
                        // Nested arrays go to their own readers after one abq() call. Each of
                        // those readers returns once it reaches the EndArray that matches its own
                        // start, and the table loop then continues.
                        ReadPivotFields(reader, table);
                        break;

                    case "rowFields":
                        reader.abq();
                        // rowFields and columnFields are read as integer lists through
                        // StyleConverter3.ReadIntList, and each assignment replaces any list set
                        // earlier.
                        table.rowAxis = StyleConverter3.ReadIntList(reader);
                        break;

                    case "rowItems":
                        reader.abq();
                        // Row items and column items use the same reader. Each call returns a new
                        // list that replaces RowLabels or ColLabels rather than appending to it.
                        table.RowLabels = ReadRowItems(reader);
                        break;

                    case "columnFields":
                        reader.abq();
                        table.colAxis = StyleConverter3.ReadIntList(reader);
                        break;

                    case "columnItems":
                        reader.abq();
                        table.ColLabels = ReadRowItems(reader);
                        break;

                    case "pageFields":
                        reader.abq();
                        ReadPageFields(reader, table);
                        break;

                    case "dataFields":
                        reader.abq();
                        ReadDataFields(reader, table);
                        break;

                    case "hideValuesRow":
                        reader.abq();
                        table.showRowTotals = Convert.ToBoolean(reader.nx);
                        break;

                    case "fillDownLabelsDefault":
                        reader.abq();
                        table.showColTotals = Convert.ToBoolean(reader.nx);
                        break;

                    case "altText":
                        table.title = reader.abs();
                        break;

                    case "altTextSummary":
                        table.altText = reader.abs();
                        break;

                    case "formats":
                        reader.abq();
                        // engine.Sheet is cast with as, so a sheet that is not a Worksheet2
                        // reaches the format readers as null.
                        ReadFormats(table.cellFormats, engine.Sheet as Worksheet2, reader);
                        break;

                    case "pivotTableConditionFormats":
                        reader.abq();
                        // Conditional formats are appended to table.subtotalBlocks and chart
                        // formats to table.filters, so a repeated property adds more entries to
                        // the same list.
                        ReadConditionalFormats(table.subtotalBlocks, engine.Sheet as Worksheet2, reader);
                        break;

                    case "chartFormats":
                        reader.abq();
                        ReadChartFormats(table.filters, reader);
                        break;

                    case "style":
                        reader.abq();
                        // The style is read against table.Definition and then appended to the
                        // Source collection reached through it, so each style property adds one
                        // entry.
                        var tableStyle = WorkbookJsonSerializer.ReadPivotTableStyle(table.Definition, reader);
                        table.Definition.vk.Source.Add(tableStyle);
                        break;

                    case "views":
                        // views is handed on without an extra abq() call, so PivotViewReader.n
                        // starts on the property-name token, not on the value.
                        PivotViewReader.n(table, reader);
                        break;

                    case "pivotFilters":
                        reader.abq();
                        ReadPivotFilters(table, reader);
                        break;

                    case "subtotalsOnTopDefault":
                        reader.abq();
                        table.RowsHidden = Convert.ToBoolean(reader.nx);
                        break;

                    case "enabledSubtotalsDefault":
                        reader.abq();
                        table.ColsHidden = Convert.ToBoolean(reader.nx);
                        break;

                    case "insertBlankRowDefault":
                        reader.abq();
                        table.DataHidden = Convert.ToBoolean(reader.nx);
                        break;
                }
            }

            // This runs after the loop so that an indent value is never overwritten, wherever it
            // appears in the object; with no indent, pageIndex ends as 1.
            if (!hasIndent)
                table.pageIndex = 1;
            // Clearing isLocked last means the table is unlocked only once every property and the
            // pageIndex default are in place.
            table.isLocked = false;
        }

        /// <summary>
        /// Reads an array of filter objects. Each StartObject is passed to ReadPivotFilter, which
        /// reads up to that object's closing brace, and the loop stops at the EndArray whose
        /// reader.nz matches the entry value.
        /// </summary>
        private void ReadPivotFilters(PivotTableModel table, JsonTokenReader reader)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw == JsonTokenType2.StartObject)
                    ReadPivotFilter(reader, table);
            }
        }

        /// <summary>
        /// Reads a filter's properties into a new PivotFieldInfo and keeps conType, operator and
        /// any autoFilter row batches in locals, then passes them all to ApplyFieldSubtotal.
        /// Nothing in this method adds the filter to the table directly.
        /// </summary>
        private void ReadPivotFilter(JsonTokenReader reader, PivotTableModel table)
        {
            var filter = new PivotFieldInfo();
            var depth = reader.nz;
            // conditionType and filterOperator stay -1 when their properties are absent. A
            // conditionType of -1 also falls under the below-2 rule after the loop.
            var conditionType = -1;
            var filterOperator = -1;
            var autoFilterFlag = false;
            var autoFilterIndex = -1;
            // batches is filled from the autoFilter object, and ApplyFieldSubtotal later inspects
            // it for exactly one batch holding exactly one row.
            var batches = new List<RowBatch>();
            CellRange5? autoFilterRange = null;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.PropertyName)
                    continue;
                switch (reader.nx as string)
                {
                    // Integer properties in a filter come from abr().Value, not from the abq() and
                    // reader.nx pair used in the other readers.
                    case "fld":
                        filter.Field = reader.abr().Value;
                        break;

                    case "mpFld":
                        filter.MemberPropertyField = reader.abr().Value;
                        break;

                    case "evalOrder":
                        filter.EvalOrder = reader.abr().Value;
                        break;

                    case "id":
                        filter.Id = reader.abr().Value;
                        break;

                    case "iMeasureHier":
                        filter.MeasureHierarchy = reader.abr().Value;
                        break;

                    case "iMeasureFld":
                        filter.MeasureField = reader.abr().Value;
                        break;

                    case "name":
                        filter.Name = reader.abs();
                        break;

                    case "description":
                        filter.Description = reader.abs();
                        break;

                    case "operator":
                        filterOperator = reader.abr().Value;
                        break;

                    case "conType":
                        conditionType = reader.abr().Value;
                        break;

                    case "autoFilter":
                        reader.abq();
                        // The autoFilter object is read by the shared auto-filter reader. It fills
                        // batches and updates the ref locals in place, and null is passed for the
                        // parameters not needed here.
                        ReadAutoFilterProperties(reader, ref autoFilterFlag, ref autoFilterIndex, null, batches, null, null, ref autoFilterRange);
                        break;
                }
            }

            // For conType values below 2, including the -1 default, MeasureField is reset to -1
            // even if iMeasureFld was read; a conType of 2 or more keeps the value read.
            if (conditionType < 2)
                filter.MeasureField = -1;

            ApplyFieldSubtotal(table, filter, conditionType, filterOperator, batches);
        }

        /// <summary>
        /// Sets the filter's Kind, then reads comparison values from the auto-filter data and
        /// registers the filter through table.Renderer.AddFromJson. If the kind is Unknown, the
        /// method returns before Kind is set. If there is not exactly one batch with exactly one
        /// row, it keeps Kind but returns before AddFromJson.
        /// </summary>
        private void ApplyFieldSubtotal(PivotTableModel table, PivotFieldInfo filter, int conditionType, int filterOperator, List<RowBatch> batches)
        {
            var filterType = FilterTypeNames.a(conditionType, filterOperator);
            if (filterType == PivotFilterKind.Unknown)
                return;
            filter.Kind = filterType;
            // A null list and any count other than one both return early. For example, two
            // batches, or one batch with two rows, leave the filter with only its Kind set.
            if (batches == null || batches.Count != 1)
                return;
            var batch = batches[0];
            if (batch.Rows == null || batch.Rows.Count != 1)
                return;
            // values is the only row of the only batch. Its keys are looked up with TryGetValue,
            // so an absent key leaves that value at its default.
            var values = batch.Rows[0];
            object firstValue = null;
            object secondValue = null;
            var typeFlag = false;
            // expected stays -1 and typeFlag stays false unless the row supplies them. Both are
            // read only for the Sum, Count and Percent kinds.
            double expected = -1;
            if (filterType == PivotFilterKind.Sum || filterType == PivotFilterKind.Count || filterType == PivotFilterKind.Percent)
            {
                // InvariantCulture makes a text such as "12.5" convert to 12.5 whatever the
                // decimal separator of the current culture.
                if (values.TryGetValue("expected", out var expectedValue))
                    expected = System.Convert.ToDouble(expectedValue, System.Globalization.CultureInfo.InvariantCulture);
                // typeFlag becomes true only when type converts to exactly 1; 0, 2 or any other
                // number leaves it false.
                if (values.TryGetValue("type", out var typeValue))
                    typeFlag = Convert.ToInt32(typeValue) == 1;
            }
            else
            {
                // Other kinds read an item1 and an item2 sub-dictionary, each with its own
                // expected entry. For example, item1 {expected: 5} and item2 {expected: 9} give 5
                // and 9, and a missing item leaves its value null.
                if (values.TryGetValue("item1", out var firstItem))
                    (firstItem as System.Collections.Generic.Dictionary<string, object>).TryGetValue("expected", out firstValue);
                if (values.TryGetValue("item2", out var secondItem))
                    (secondItem as System.Collections.Generic.Dictionary<string, object>).TryGetValue("expected", out secondValue);
            }

            // The values become text through ToString, so the number 5 becomes "5". For Sum, Count
            // and Percent both strings are null, because neither item is read for those kinds.
            filter.StringValue1 = firstValue?.ToString();
            filter.StringValue2 = secondValue?.ToString();

            table.Renderer.AddFromJson(filter, typeFlag, expected);
        }

        /// <summary>
        /// Reads an array of chart format objects into PivotChartFormat entries and appends each
        /// one after its closing EndObject at itemDepth. Its pivotArea case calls ReadPivotArea
        /// without first calling abq(), unlike ReadFormats.
        /// </summary>
        private void ReadChartFormats(List<PivotChartFormat> formats, JsonTokenReader reader)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                // itemDepth marks the current object, so only its own closing EndObject ends the
                // inner loop.
                var itemDepth = reader.nz;
                var format = new PivotChartFormat();
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && reader.nz == itemDepth)
                        break;
                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "chart":
                            reader.abq();
                            format.a = Convert.ToInt32(reader.nx);
                            break;

                        case "format":
                            reader.abq();
                            format.b = Convert.ToInt32(reader.nx);
                            break;

                        case "series":
                            reader.abq();
                            format.c = Convert.ToBoolean(reader.nx);
                            break;

                        case "pivotArea":
                            format.d = ReadPivotArea(reader);
                            break;
                    }
                }

                // The format is appended even if no property matched, so an empty object still
                // adds an entry with default values.
                formats.Add(format);
            }
        }

        /// <summary>
        /// Reads conditional format objects. The properties of each rule object are gathered into a
        /// dictionary and turned into a rule with the worksheet, and each pivotAreas entry becomes
        /// a Condition appended to format.e.
        /// </summary>
        private void ReadConditionalFormats(List<PivotConditionalFormat> formats, Worksheet2 worksheet, JsonTokenReader reader)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                var itemDepth = reader.nz;
                var format = new PivotConditionalFormat();
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && reader.nz == itemDepth)
                        break;
                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "rule":
                            // ruleDepth is taken on the rule property-name token. Every token up
                            // to the EndObject at that level is offered to
                            // ConditionalFormatReader.ReadProperty together with the properties
                            // dictionary.
                            var ruleDepth = reader.nz;
                            var properties = new Dictionary<string, object>();
                            while (reader.abq())
                            {
                                if (reader.nw == JsonTokenType2.EndObject && ruleDepth == reader.nz)
                                    break;
                                ConditionalFormatReader.ReadProperty(properties, reader);
                            }

                            // BuildRule runs once, after the whole rule object has been read, so
                            // the rule uses every collected property whatever order they arrived
                            // in.
                            format.d = ConditionalFormatReader.BuildRule(worksheet, properties, reader);
                            break;

                        case "pivotAreas":
                            reader.abq();
                            // areasDepth marks the pivotAreas array itself. Each StartObject
                            // inside it yields one ReadPivotArea call, whose result is appended to
                            // format.e.
                            var areasDepth = reader.nz;
                            while (reader.abq())
                            {
                                if (reader.nw == JsonTokenType2.EndArray && areasDepth == reader.nz)
                                    break;
                                if (reader.nw == JsonTokenType2.StartObject)
                                    format.e.Add(ReadPivotArea(reader));
                            }

                            break;
                    }
                }

                formats.Add(format);
            }
        }

        /// <summary>
        /// Reads cell format objects. Each style is resolved through the worksheet's workbook into
        /// format.c, each pivotArea is read with ReadPivotArea into format.lxw, and only formats
        /// that end with a pivot area are kept.
        /// </summary>
        private void ReadFormats(List<CellFormat3> formats, Worksheet2 worksheet, JsonTokenReader reader)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                var itemDepth = reader.nz;
                var format = new CellFormat3();
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && reader.nz == itemDepth)
                        break;
                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "style":
                            // ReadStyle reads the style object. Its style member is passed to the
                            // aow method reached through worksheet.Book, and the result is stored
                            // in format.c.
                            var styleReference = ReadStyle(reader, null);
                            format.c = worksheet.Book.kh.sr.aow(styleReference.style);
                            break;

                        case "pivotArea":
                            reader.abq();
                            format.lxw = ReadPivotArea(reader);
                            break;
                    }
                }

                // A format is dropped when lxw is null, either because no pivotArea property
                // appeared or because ReadPivotArea returned null for an area marked missed.
                if (format.lxw != null)
                    formats.Add(format);
            }
        }

        /// <summary>
        /// Builds a Condition from a pivot area object. Enum texts are parsed without regard to
        /// case, and boolean and integer flags come from reader.nx. Returns null instead of a
        /// Condition when missed is true, and is static so any caller can use it without a
        /// serializer instance.
        /// </summary>
        public static Condition ReadPivotArea(JsonTokenReader reader)
        {
            var area = new Condition();
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.PropertyName)
                    continue;
                switch (reader.nx as string)
                {
                    case "axis":
                        // Enum.Parse with ignoreCase true accepts a member name in any letter
                        // case; empty text or text matching no member throws ArgumentException.
                        area.Operator = (PivotFieldPlacement)Enum.Parse(typeof(PivotFieldPlacement), reader.abs(), true);
                        break;

                    case "cacheIndex":
                        reader.abq();
                        area.IsExact = Convert.ToBoolean(reader.nx);
                        break;

                    case "collapsedLevelsAreSubtotals":
                        reader.abq();
                        area.IsOptional = Convert.ToBoolean(reader.nx);
                        break;

                    case "dataOnly":
                        reader.abq();
                        area.IsEnabled = Convert.ToBoolean(reader.nx);
                        break;

                    case "field":
                        reader.abq();
                        area.Priority = Convert.ToInt32(reader.nx);
                        break;

                    case "fieldPosition":
                        reader.abq();
                        area.Weight = Convert.ToInt32(reader.nx);
                        break;

                    case "grandCol":
                        reader.abq();
                        area.IsWildcard = Convert.ToBoolean(reader.nx);
                        break;

                    case "grandRow":
                        reader.abq();
                        area.IsNegated = Convert.ToBoolean(reader.nx);
                        break;

                    case "labelOnly":
                        reader.abq();
                        area.IsCaseSensitive = Convert.ToBoolean(reader.nx);
                        break;

                    case "offset":
                        area.Expression = reader.abs();
                        break;

                    case "outline":
                        reader.abq();
                        area.IsCompound = Convert.ToBoolean(reader.nx);
                        break;

                    case "type":
                        area.Mode = (FieldButtonMode)Enum.Parse(typeof(FieldButtonMode), reader.abs(), true);
                        break;

                    case "references":
                        reader.abq();
                        // References are appended to area.Items rather than replacing it, so a
                        // repeated references property adds to the same list.
                        ReadFieldReferences(area.Items, reader);
                        break;

                    case "missed":
                        reader.abq();
                        // When missed is true, the rest of the area object is consumed up to its
                        // EndObject at the entry level, so the caller resumes after it, and null
                        // is returned. A false value changes nothing.
                        if (Convert.ToBoolean(reader.nx))
                        {
                            while (reader.abq())
                            {
                                if (reader.nw == JsonTokenType2.EndObject && depth == reader.nz)
                                    break;
                            }

                            return null;
                        }
                        break;
                }
            }

            return area;
        }

        /// <summary>
        /// Appends one ConditionItem per object in the references array. Each subtotal flag is read
        /// as a boolean, field becomes Index, and indexes becomes Targets.
        /// </summary>
        private static void ReadFieldReferences(List<ConditionItem> references, JsonTokenReader reader)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                // itemDepth marks the current reference object, so only its own closing EndObject
                // ends the inner loop.
                var itemDepth = reader.nz;
                var reference = new ConditionItem();
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && reader.nz == itemDepth)
                        break;
                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "avgSubtotal":
                            reader.abq();
                            reference.IsInverse = Convert.ToBoolean(reader.nx);
                            break;

                        case "byPosition":
                            reader.abq();
                            reference.IsAbsolute = Convert.ToBoolean(reader.nx);
                            break;

                        case "countASubtotal":
                            reader.abq();
                            reference.IsRelative = Convert.ToBoolean(reader.nx);
                            break;

                        case "countSubtotal":
                            reader.abq();
                            reference.IsLocal = Convert.ToBoolean(reader.nx);
                            break;

                        case "defaultSubtotal":
                            reader.abq();
                            reference.IsStrict = Convert.ToBoolean(reader.nx);
                            break;

                        case "field":
                            // field arrives as text and is parsed with uint.Parse, so "3" gives 3,
                            // while negative or non-numeric text throws before the cast to int.
                            reference.Index = (int)uint.Parse(reader.abs());
                            break;

                        case "maxSubtotal":
                            reader.abq();
                            reference.IsHidden = Convert.ToBoolean(reader.nx);
                            break;

                        case "minSubtotal":
                            reader.abq();
                            reference.IsLocked2 = Convert.ToBoolean(reader.nx);
                            break;

                        case "productSubtotal":
                            reader.abq();
                            reference.IsBlank = Convert.ToBoolean(reader.nx);
                            break;

                        case "relative":
                            reader.abq();
                            reference.IsDeleted = Convert.ToBoolean(reader.nx);
                            break;

                        case "selected":
                            reader.abq();
                            reference.IsCanonical = Convert.ToBoolean(reader.nx);
                            break;

                        case "stdDevPSubtotal":
                            reader.abq();
                            reference.IsTerminal = Convert.ToBoolean(reader.nx);
                            break;

                        case "stdDevSubtotal":
                            reader.abq();
                            reference.IsGrouped = Convert.ToBoolean(reader.nx);
                            break;

                        case "sumSubtotal":
                            reader.abq();
                            reference.IsSorted = Convert.ToBoolean(reader.nx);
                            break;

                        case "varPSubtotal":
                            reader.abq();
                            reference.IsPrimary = Convert.ToBoolean(reader.nx);
                            break;

                        case "varSubtotal":
                            reader.abq();
                            reference.IsFallback = Convert.ToBoolean(reader.nx);
                            break;

                        case "indexes":
                            reader.abq();
                            reference.Targets = StyleConverter3.ReadIntList(reader);
                            break;
                    }
                }

                // The reference is added after the inner loop, so an object with no recognised
                // properties still adds a default ConditionItem.
                references.Add(reference);
            }
        }

        /// <summary>
        /// Creates one CellKey per data field object, bound to the table, and appends it to
        /// table.dataFields in input order.
        /// </summary>
        private void ReadDataFields(JsonTokenReader reader, PivotTableModel table)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                var itemDepth = reader.nz;
                var field = new CellKey(table);
                // lxu is set before any property is assigned and is cleared only after the field
                // has been added to table.dataFields.
                field.lxu = true;
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && reader.nz == itemDepth)
                        break;
                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "baseField":
                            reader.abq();
                            field.p = Convert.ToInt32(reader.nx);
                            break;

                        case "baseItem":
                            reader.abq();
                            field.q = Convert.ToInt32(reader.nx);
                            break;

                        case "fld":
                            reader.abq();
                            field.h = Convert.ToInt32(reader.nx);
                            break;

                        case "name":
                            field.m = reader.abs();
                            break;

                        case "numberFormat":
                            // The numberFormat text is not stored as text; it is turned into an
                            // index by GetNumberFormatIndex, using the table.
                            field.i = GetNumberFormatIndex(table, reader.abs());
                            break;

                        case "showDataAs":
                            field.o = CellKey.ParseShowDataAs(reader.abs());
                            break;

                        case "subtotal":
                            // The subtotal name is matched to a ConsolidationFunction member
                            // without regard to case; a name that matches no member throws.
                            field.r = (ConsolidationFunction)Enum.Parse(typeof(ConsolidationFunction), reader.abs(), true);
                            break;
                    }
                }

                table.dataFields.Add(field);
                field.lxu = false;
            }
        }

        /// <summary>
        /// Each page field object becomes a PivotItemSettings, with fld in RowIndex and name in
        /// Caption, and is appended to table.pageFields in input order.
        /// </summary>
        private void ReadPageFields(JsonTokenReader reader, PivotTableModel table)
        {
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                var itemDepth = reader.nz;
                var item = new PivotItemSettings();
                while (reader.abq())
                {
                    if (reader.nw == JsonTokenType2.EndObject && reader.nz == itemDepth)
                        break;
                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "fld":
                            reader.abq();
                            item.RowIndex = Convert.ToInt32(reader.nx);
                            break;

                        case "name":
                            item.Caption = reader.abs();
                            break;
                    }
                }

                // The item is appended even when neither fld nor name appeared, leaving RowIndex
                // and Caption at their defaults.
                table.pageFields.Add(item);
            }
        }

        /// <summary>
        /// Returns a new list of PivotFieldSettings read from a row or column items array; an empty
        /// array gives an empty list.
        /// </summary>
        private List<PivotFieldSettings> ReadRowItems(JsonTokenReader reader)
        {
            var items = new List<PivotFieldSettings>();
            var depth = reader.nz;
            while (reader.abq())
            {
                if (reader.nw == JsonTokenType2.EndArray && depth == reader.nz)
                    break;
                if (reader.nw != JsonTokenType2.StartObject)
                    continue;
                var item = new PivotFieldSettings(null);
                var itemDepth = reader.nz;
                while (reader.abq())
                {
                    // Unlike the other readers here, an item is added only when its own closing
                    // EndObject is reached, so an object cut off before that brace is not added.
                    if (reader.nw == JsonTokenType2.EndObject && itemDepth == reader.nz)
                    {
                        items.Add(item);
                        break;
                    }

                    if (reader.nw != JsonTokenType2.PropertyName)
                        continue;
                    switch (reader.nx as string)
                    {
                        case "pivotItemIndexes":
                            reader.abq();
                            var indexes = StyleConverter3.ReadIntList(reader);
                            // An empty pivotItemIndexes array is stored as a single 0, so []
                            // becomes [0], and SubtotalIndexes is never empty when set from this
                            // property.
                            if (indexes.Count == 0)
                                indexes.Add(0);
                            item.SubtotalIndexes = indexes;
                            break;

                        case "dataFieldIndex":
                            reader.abq();
                            item.AutoSortIndex = Convert.ToInt32(reader.nx);
                            break;

                        case "type":
                            // The type text is matched to a PivotSummaryFunction member without
                            // regard to case, and the result is stored in SortMode.
                            item.SortMode = (PivotSummaryFunction)Enum.Parse(typeof(PivotSummaryFunction), reader.abs(), true);
                            break;

                        case "repeatCount":
                            reader.abq();
                            item.Position = Convert.ToInt32(reader.nx);
                            break;
                    }
                }
            }

            return items;
        }
    }
}
