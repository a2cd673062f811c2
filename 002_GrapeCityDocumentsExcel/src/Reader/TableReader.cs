/*
 * Builds a worksheet table definition from a JSON object and fills its columns, auto filter, sort
 * state and style options. ReadJson creates the TableDefinition, adds it to the worksheet's table
 * list, copies the root's scalar properties and gives the table a name that doesn't collide with
 * any existing name. It then hands each child object in the root's "c_" array to a reader chosen
 * by the child's name, and calls FinishInitTableColumns last. Every dxf id passes through the map
 * shared from LoadOptions, and an id with no entry is dropped. Totals functions and column
 * formulas are read only when OpenOptions.IncludeFormulas is set. Auto filter lossless data is
 * turned into nested dictionaries and RowBatch lists, which are passed to
 * SheetSerializer.ApplyFilterConditions before button visibility is applied.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ct = GrapeCity.Documents.Excel.Core.Table;

namespace GrapeCity.Documents.Excel.Reader
{
    internal partial class TableReader : JsonConverterBase
    {
        #region
        /// <summary>
        /// Worksheet that receives every table read here. Name collisions are checked against its
        /// Book's CellMap, and ReadFilterButtonVisible passes it to
        /// SheetSerializer.ApplyFilterConditions.
        /// </summary>
        Worksheet2 m_worksheet;
        /// <summary>
        /// Load options. Only OpenOptions.IncludeFormulas is consulted, and it decides whether
        /// totals functions and column formulas are read at all.
        /// </summary>
        LoadOptions m_helper;
        /// <summary>
        /// Maps dxf ids as they appear in the JSON to the indexes stored on tables, columns and
        /// filters. Every lookup uses TryGetValue, so an id with no entry leaves the target
        /// property at its previous value.
        /// </summary>
        Dictionary<int, int> m_dicIdxDxfId;

        public TableReader(Worksheet2 worksheet, LoadOptions reader)
        {
            m_worksheet = worksheet;
            m_helper = reader;
            // The dictionary reference is shared with the LoadOptions, not copied, so entries the
            // options hold at lookup time are the ones used.
            m_dicIdxDxfId = reader.m_dicIdxDxfId;
        }
        #endregion

        public override void ReadJson(JsonReader2 op)
        {
            op.Context = Context;
            op.Reset();
            // Nothing is added to the worksheet when the reader does not yield a JSON object.
            JsonObject root = op.CreateReader() as JsonObject;
            if (root == null)
            {
                return;
            }
            // TotalsRowShown starts true, so JSON that omits "totalsRowShown" keeps it on.
            // IsShowResizeHandle starts false and only the lossless "showResizeHandle" can turn it
            // on.
            ct.TableDefinition table = new ct.TableDefinition() { TotalsRowShown = true };
            // The table joins the worksheet's collection before any property is read, so it is
            // already in the list while its fields are filled in.
            m_worksheet.Tables.Tables.Add(table);
            // Auto filter mode on the worksheet reached through the table is cleared here.
            // ReadAutoFilter later switches on the table's own AutoFilter when an "autoFilter"
            // child exists.
            table.Worksheet.AutoFilterMode = false;
            table.IsShowResizeHandle = false;
            // Collects the table name. "displayName" always overwrites it, while "name" only fills
            // it when nothing is set yet, so displayName wins in either order. Example:
            // {"name":"T1","displayName":"Sales"} and {"displayName":"Sales","name":"T1"} both
            // give "Sales".
            string name = null;
            int newIndex;
            foreach (PropertyEntry pv in root.Entries)
            {
                switch (pv.Name)
                {
                    case "id":
                        // Integer properties go through Convert.ToInt32, which turns a null value
                        // into 0, rounds a double to the nearest integer with midpoints to even,
                        // and throws on text that is not a number.
                        table.ID = Convert.ToInt32(pv.Value);
                        break;
                    case "name":
                        if (name == null)
                        {
                            name = pv.Value.ToString();
                        }
                        break;
                    case "displayName":
                        name = pv.Value.ToString();
                        break;
                    case "comment":
                        table.CommentArea = pv.Value.ToString();
                        break;
                    case "ref":
                        // The range text is stored as parsed, without the one-row widening that
                        // the auto filter and sort condition refs get.
                        table.ActualRange = CellRange5.Parse(pv.Value.ToString());
                        break;
                    case "connectionId":
                        table.ConnectionID = Convert.ToInt32(pv.Value);
                        break;
                    case "dataDxfId":
                        // An unmapped dataDxfId is ignored and DataDxfId keeps its default.
                        if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(pv.Value), out newIndex))
                        {
                            table.DataDxfId = newIndex;
                        }
                        break;
                    case "tableType":
                        // This Enum.Parse overload is case-sensitive and throws ArgumentException
                        // for a name that is not a TableSourceType member.
                        table.TableType = (ct.TableSourceType)Enum.Parse(typeof(ct.TableSourceType), pv.Value.ToString());
                        break;
                    case "headerRowCount":
                        table.HeaderRowCount = Convert.ToInt32(pv.Value);
                        break;
                    case "totalsRowCount":
                        table.TotalsRowCount = Convert.ToInt32(pv.Value);
                        break;
                    case "insertRow":
                        // Any nonzero number counts as true and 0 as false. The same rule applies
                        // to insertRowShift, totalsRowShown and published.
                        table.IsInsertRow = Convert.ToInt32(pv.Value) == 0 ? false : true;
                        break;
                    case "insertRowShift":
                        table.IsInsertRowShift = Convert.ToInt32(pv.Value) == 0 ? false : true;
                        break;
                    case "totalsRowShown":
                        table.TotalsRowShown = Convert.ToInt32(pv.Value) == 0 ? false : true;
                        break;
                    case "headerRowDxfId":
                        if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(pv.Value), out newIndex))
                        {
                            table.HeaderRowDxfId = newIndex;
                        }
                        break;
                    case "headerRowCellStyle":
                        // A null value stays null instead of throwing. The other style names are
                        // handled the same way.
                        table.HeaderRowCellStyle = pv.Value == null ? null : pv.Value.ToString();
                        break;
                    case "totalsRowDxfId":
                        if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(pv.Value), out newIndex))
                        {
                            table.TotalsRowDxfId = newIndex;
                        }
                        break;
                    case "dataCellStyle":
                        table.DataCellStyle = pv.Value?.ToString();
                        break;
                    case "totalsRowCellStyle":
                        table.TotalsRowCellStyle = pv.Value == null ? null : pv.Value.ToString();
                        break;
                    case "published":
                        table.IsPublished = Convert.ToInt32(pv.Value) == 0 ? false : true;
                        break;
                    // lossless element
                    case "lossless":
                        // The lossless block is skipped unless it is a JSON object. Each key
                        // inside is optional and only set when present, so the table keeps the
                        // defaults given at creation for any missing key.
                        if (pv.Value == null || !(pv.Value is JsonObject))
                        {
                            break;
                        }
                        JsonObject lossless = (JsonObject)pv.Value;
                        if (lossless.Entries["expandBoundRows"] != null)
                        {
                            table.IsExpandBoundRows = JsonHelper.ReadAsBool(lossless.Entries["expandBoundRows"]);
                        }
                        if (lossless.Entries["allowAutoExpand"] != null)
                        {
                            table.CanAutoExpand = JsonHelper.ReadAsBool(lossless.Entries["allowAutoExpand"]);
                        }
                        if (lossless.Entries["bindingPath"] != null)
                        {
                            table.BindingPath = lossless.Entries["bindingPath"].ToString();
                        }
                        if (lossless.Entries["autoGenerateColumns"] != null)
                        {
                            table.AutoColumnGeneration = JsonHelper.ReadAsBool(lossless.Entries["autoGenerateColumns"]);
                        }
                        if (lossless.Entries["useFooterDropDownList"] != null)
                        {
                            table.UseFooterDropDownList = JsonHelper.ReadAsBool(lossless.Entries["useFooterDropDownList"]);
                        }
                        if (lossless.Entries["showResizeHandle"] != null)
                        {
                            table.IsShowResizeHandle = JsonHelper.ReadAsBool(lossless.Entries["showResizeHandle"]);
                        }
                        if (lossless.Entries["dataManagerTableBinding"] != null)
                        {
                            table.DataManagerTableBinding = lossless.Entries["dataManagerTableBinding"].ToString();
                        }
                        if (lossless.Entries["dataManagerViewBinding"] != null)
                        {
                            table.DataManagerViewBinding = lossless.Entries["dataManagerViewBinding"].ToString();
                        }
                        break;
                }
            }
            // Makes the name unique against all names in the workbook's cell map by adding "_1",
            // "_2" and so on. The suffix is always appended to the original name, not to the
            // previous attempt. Example: "Sales", with "Sales" and "Sales_1" already defined,
            // becomes "Sales_2".
            if (name != null)
            {
                int i = 0;
                string newName = name;
                // A name equal to the table's current name, ignoring case, skips the collision
                // check and is kept as is.
                if (!newName.Equals(table.Name, StringComparison.OrdinalIgnoreCase))
                {
                    // Without a CellMap no collision check runs and the name is used unchanged.
                    if (m_worksheet.Book.CellMap != null)
                    {
                        INameCollection lst = m_worksheet.Book.CellMap.AllNames;
                        while (lst.Contains(newName))
                        {
                            newName = name + "_" + (++i);
                        }
                    }
                }
                table.Name = newName;
            }
            // Children are handled in array order. Entries that are not objects and names outside
            // the four known ones are ignored.
            JsonArray ps = root.Entries["c_"] as JsonArray;
            if (ps != null)
            {
                foreach (object o in ps)
                {
                    JsonObject child = o as JsonObject;
                    if (child == null)
                    {
                        continue;
                    }
                    if (child.Name == "tableColumns")
                    {
                        ReadTableColumns(table, child);
                    }
                    else if (child.Name == "autoFilter")
                    {
                        ReadAutoFilter(table, child);
                    }
                    else if (child.Name == "sortState")
                    {
                        ReadSortState(table, child);
                    }
                    else if (child.Name == "tableStyleInfo")
                    {
                        ReadTableStyleInfo(table, child);
                    }
                }
            }

            // Runs once after every child element has been read, so it sees all columns that
            // ReadTableColumns appended.
            table.FinishInitTableColumns();

        }

        #region

        #region ReadTableColumns

        /// <summary>
        /// Turns each "tableColumn" object in the element's "c_" array into a TableColumn and
        /// appends it to table.TableColumns in array order. Entries that are not objects or have
        /// another name are skipped. Scalar properties are copied first, then formula children are
        /// read, and the lossless dataField is stored last.
        /// </summary>
        void ReadTableColumns(ct.TableDefinition table, JsonObject tbC)
        {
            JsonArray ps = tbC.Entries["c_"] as JsonArray;
            // Reused as the out target for every dxf lookup. TryGetValue overwrites it on each
            // call and assignment happens only on a hit, so a value never carries over from one
            // column to the next.
            int newIndex = -1;
            if (ps != null)
            {
                foreach (object item in ps)
                {
                    JsonObject child = item as JsonObject;
                    if (child == null || child.Name != "tableColumn")
                    {
                        continue;
                    }

                    ct.TableColumn tc = new ct.TableColumn();
                    // Starts as an empty string, so a column without a lossless dataField gets an
                    // empty ColumnFormula rather than null.
                    string datafield = System.String.Empty;
                    foreach (PropertyEntry p in child.Entries)
                    {
                        switch (p.Name)
                        {
                            case "id":
                                // This is an unboxing cast: it succeeds only when the parsed value
                                // is a boxed int, and a long, double or string throws
                                // InvalidCastException.
                                tc.Options = (int)p.Value;
                                break;
                            case "uniqueName":
                                // uniqueName and name get the same two-step conversion,
                                // EscapeEncodedControlChars first and UnescapeXml second. A null
                                // value throws at ToString.
                                tc.Caption = FontMetrics.UnescapeXml(XmlEscaping.EscapeEncodedControlChars(p.Value.ToString()));
                                break;
                            case "name":
                                tc.Name = FontMetrics.UnescapeXml(XmlEscaping.EscapeEncodedControlChars(p.Value.ToString()));
                                break;
                            case "totalsRowFunction":
                                // Skipped entirely without IncludeFormulas. The parse ignores
                                // case, and a value that is not a string reaches Enum.Parse as
                                // null and throws.
                                if (m_helper.OpenOptions.IncludeFormulas)
                                {
                                    tc.TotalsFunctionValue = (ct.TotalsRowFunction)Enum.Parse(typeof(ct.TotalsRowFunction),
                                    p.Value as string, true);
                                }

                                break;
                            case "totalsRowLabel":
                                // The label is stored raw, without the unescaping applied to the
                                // column names.
                                tc.totalLabel = p.Value.ToString();
                                break;
                            case "headerRowDxfId":
                                // Header, data and totals dxf ids go to SourceIndex, UniqueId and
                                // TargetIndex. Unmapped ids are ignored.
                                if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(p.Value), out newIndex))
                                    tc.SourceIndex = newIndex;
                                break;
                            case "dataDxfId":
                                if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(p.Value), out newIndex))
                                    tc.UniqueId = newIndex;
                                break;
                            case "totalsRowDxfId":
                                if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(p.Value), out newIndex))
                                    tc.TargetIndex = newIndex;
                                break;
                            case "headerRowCellStyle":
                                // The null-conditional keeps a null style name as null, and the
                                // same holds for the data and totals style names.
                                tc.XmlDataName = p.Value?.ToString();
                                break;
                            case "dataCellStyle":
                                tc.DataStyleName = p.Value?.ToString();
                                break;
                            case "totalsRowCellStyle":
                                tc.TotalStyleName = p.Value?.ToString();
                                break;
                            // Only dataField and cellType are read from the lossless object. Other
                            // keys are ignored, and so is a value that is not an object.
                            case "lossless":
                                if (p.Value != null)
                                {
                                    JsonObject llps = p.Value as JsonObject;
                                    if (llps != null)
                                    {
                                        foreach (var c in llps.Entries)
                                        {
                                            switch (c.Name)
                                            {
                                                case "dataField":
                                                    datafield = c.Value.ToString();
                                                    break;
                                                case "cellType":
                                                    // A null cellType is still passed on, as a null
                                                    // string, to CellTypeJson.ParseCellType.
                                                    tc.Style = new CellTypeJson().ParseCellType(c.Value?.ToString());
                                                    break;
                                            }
                                        }
                                    }
                                }

                                break;
                        }
                    }
                    JsonArray sp = child.Entries["c_"] as JsonArray;
                    // Formula children share the IncludeFormulas gate with totalsRowFunction, so
                    // without it a column keeps no formulas at all.
                    if (m_helper.OpenOptions.IncludeFormulas && sp != null)
                    {
                        foreach (var o in sp)
                        {
                            JsonObject psFormula = o as JsonObject;
                            if (psFormula == null)
                            {
                                continue;
                            }
                            if (psFormula.Name == "calculatedColumnFormula")
                            {
                                object val = null;
                                // The "array" flag is optional, and IsArrayFormula keeps its
                                // default when the key is absent.
                                if ((val = psFormula.Entries["array"]) != null)
                                {
                                    tc.IsArrayFormula = JsonHelper.ReadAsBool(val);
                                }
                                JsonArray psF = psFormula.Entries["c_"] as JsonArray;
                                if (psF != null)
                                {
                                    // If several non-empty strings appear, the last one wins.
                                    // Empty strings and non-string entries are skipped, so an
                                    // empty string never clears an earlier formula. The totals
                                    // formula below follows the same rule.
                                    foreach (object subItem in psF)
                                    {
                                        string strF = subItem as string;
                                        if (strF == null)
                                        {
                                            continue;
                                        }
                                        if (!string.IsNullOrEmpty(strF))
                                        {
                                            tc.DataFormulaText = strF;
                                        }

                                    }
                                }
                            }
                            else if (psFormula.Name == "totalsRowFormula")
                            {
                                JsonArray psF = psFormula.Entries["c_"] as JsonArray;
                                if (psF != null)
                                {
                                    foreach (object subItem in psF)
                                    {
                                        string strF = subItem as string;
                                        if (strF == null)
                                        {
                                            continue;
                                        }
                                        if (!string.IsNullOrEmpty(strF))
                                        {
                                            tc.TotalFormulaText = strF;
                                        }

                                    }
                                }
                            }
                        }
                    }
                    // The column joins the table before ColumnFormula is set from the lossless
                    // dataField, or from the empty default when there is none.
                    table.TableColumns.Add(tc);
                    tc.ColumnFormula = datafield;
                }
            }
        }

        #endregion

        #region ReadAutoFilter

        /// <summary>
        /// Turns on the table's auto filter and fills it from the element. Filter criteria only
        /// attach to columns that already exist after the lossless block has built them.
        /// </summary>
        void ReadAutoFilter(ct.TableDefinition table, JsonObject tbF)
        {
            // The table's auto filter is switched on as soon as the element is seen, even if it
            // has no filter columns.
            table.AutoFilter.AutoFilterMode = true;
            AutoFilterColumn af = table.AutoFilter.AutoFilter;

            foreach (PropertyEntry p in tbF.Entries)
            {
                switch (p.Name)
                {
                    case "ref":
                        // Moves the top row up by one and adds one to the count, so the range
                        // grows upward by one row and keeps its bottom edge. Example: a parsed
                        // range starting at row 5 with 10 rows (rows 5 to 14) becomes row 4 with
                        // 11 rows (rows 4 to 14).
                        CellRange5 ra = CellRange5.Parse(p.Value.ToString());
                        ra.Row--;
                        ra.RowCount++;
                        af.Range = ra;
                        break;
                    case "lossless":
                        // A lossless object goes to ReadFilterButtonVisible, which applies the
                        // filter conditions and per-column button visibility. A value that is not
                        // an object is ignored.
                        if (p.Value is JsonObject)
                        {
                            ReadFilterButtonVisible(af, p.Value as JsonObject);

                        }
                        break;
                }
            }

            JsonArray ps = tbF.Entries["c_"] as JsonArray;
            if (ps != null)
            {
                foreach (object o in ps)
                {
                    JsonObject child = o as JsonObject;
                    if (child == null || child.Name != "filterColumn")
                    {
                        continue;
                    }
                    // colId defaults to 0, so a filterColumn without "colId" addresses column
                    // index 0.
                    int colId = 0;
                    bool showButton = false;
                    bool hasShowButtonValue = false;
                    foreach (PropertyEntry p in child.Entries)
                    {
                        switch (p.Name)
                        {
                            case "colId":
                                colId = Convert.ToInt32(p.Value);
                                break;
                            case "hiddenButton":
                                // hiddenButton is assigned directly while showButton is inverted
                                // and ORed in, so the outcome depends on key order. With
                                // hiddenButton false first and showButton false second, the result
                                // is true. If showButton comes first, a later hiddenButton
                                // overwrites it.
                                showButton = JsonHelper.ReadAsBool(p.Value);
                                hasShowButtonValue = true;
                                break;
                            case "showButton":
                                showButton |= !JsonHelper.ReadAsBool(p.Value);
                                hasShowButtonValue = true;
                                break;
                        }
                    }

                    FilterColumn filterColumn = null;
                    // Looks for the first item whose ColumnIndex equals colId. ShowButton changes
                    // only when one of the two button keys was present. With no matching item the
                    // whole filterColumn element, criteria included, is ignored.
                    foreach (FilterColumn item in af.Items)
                    {
                        if (item.ColumnIndex == colId)
                        {
                            if (hasShowButtonValue)
                            {
                                item.ShowButton = showButton;
                            }

                            filterColumn = item;
                            break;
                        }
                    }

                    if (filterColumn != null)
                    {
                        // Each recognized child assigns filterColumn.Filter, so when several
                        // appear only the last one stays on the column.
                        JsonArray childPs = child.Entries["c_"] as JsonArray;
                        if (childPs != null)
                        {
                            foreach (object oc in childPs)
                            {
                                JsonObject childP = oc as JsonObject;

                                if (childP == null)
                                {
                                    continue;
                                }

                                #region filter

                                if (childP.Name == "filters")
                                {
                                    // The new ValuesFilter replaces any earlier filter on the
                                    // column before its properties and values are read.
                                    ValuesFilter filters = new ValuesFilter();
                                    filterColumn.Filter = filters;
                                    foreach (PropertyEntry item in childP.Entries)
                                    {
                                        switch (item.Name)
                                        {
                                            case "blank":
                                                filters.IncludeBlanks = JsonHelper.ReadAsBool(item.Value);
                                                break;
                                            case "cellColor":
                                                filters.DateGrouping =
                                                    (DateGroupLevel)
                                                        Enum.Parse(typeof(DateGroupLevel), item.Value.ToString(), true);
                                                break;
                                        }
                                    }
                                    JsonArray childPsf = childP.Entries["c_"] as JsonArray;

                                    if (childPsf != null)
                                    {
                                        foreach (object item in childPsf)
                                        {
                                            JsonObject childPf = item as JsonObject;
                                            if (childPf == null)
                                            {
                                                continue;
                                            }

                                            if (childPf.Name == "filter")
                                            {
                                                object val = null;
                                                // A "filter" entry without "val" adds nothing.
                                                // Values are stored as their text form.
                                                if ((val = childPf.Entries["val"]) != null)
                                                {
                                                    filters.Values.Add(val.ToString());
                                                }
                                            }
                                            else if (childPf.Name == "dateGroupItem")
                                            {
                                                // The item joins DateItems before its fields are
                                                // read. Int32.Parse throws on a null or non-numeric
                                                // value, and the grouping unit is parsed ignoring
                                                // case.
                                                DateGroupItem itemGroup = new DateGroupItem();
                                                filters.DateItems.Add(itemGroup);
                                                foreach (PropertyEntry groupValue in childPf.Entries)
                                                {
                                                    switch (groupValue.Name)
                                                    {
                                                        case "year":
                                                            itemGroup.Year = Int32.Parse(groupValue.Value.ToString());
                                                            break;
                                                        case "month":
                                                            itemGroup.Month = Int32.Parse(groupValue.Value.ToString());
                                                            break;
                                                        case "day":
                                                            itemGroup.Day = Int32.Parse(groupValue.Value.ToString());
                                                            break;
                                                        case "hour":
                                                            itemGroup.Hour = Int32.Parse(groupValue.Value.ToString());
                                                            break;
                                                        case "minute":
                                                            itemGroup.Minute = Int32.Parse(groupValue.Value.ToString());
                                                            break;
                                                        case "second":
                                                            itemGroup.Second = Int32.Parse(groupValue.Value.ToString());
                                                            break;
                                                        case "dateTimeGrouping":
                                                            itemGroup.Unit =
                                                                (DateGroupUnit)
                                                                    Enum.Parse(typeof(DateGroupUnit),
                                                                        groupValue.Value.ToString(), true);
                                                            break;
                                                    }
                                                }
                                            }
                                        }

                                    }
                                }

                                #endregion

                                #region colorFilter

                                else if (childP.Name == "colorFilter")
                                {
                                    // Starts with no color and operator None. Only a mapped dxfId
                                    // sets FormatIndex, and "cellColor" sets IsEnabled.
                                    ColorFilter cf = new ColorFilter(null, AutoFilterOperator.None);
                                    filterColumn.Filter = cf;
                                    foreach (PropertyEntry item in childP.Entries)
                                    {
                                        if (item.Name == "dxfId")
                                        {
                                            int newIndex2 = -1;
                                            if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(item.Value), out newIndex2))
                                            {
                                                cf.FormatIndex = newIndex2;
                                            }
                                        }
                                        else if (item.Name == "cellColor")
                                        {
                                            cf.IsEnabled = JsonHelper.ReadAsBool(item.Value);
                                        }
                                    }
                                }

                                #endregion

                                #region customFilters

                                else if (childP.Name == "customFilters")
                                {
                                    // The operator starts as Or, and an "and" property overrides
                                    // IsAnd.
                                    CustomFilter tafc = new CustomFilter(AutoFilterOperator.Or);
                                    filterColumn.Filter = tafc;
                                    foreach (PropertyEntry item in childP.Entries)
                                    {
                                        if (item.Name == "and")
                                        {
                                            tafc.IsAnd = JsonHelper.ReadAsBool(item.Value);
                                        }
                                    }
                                    JsonArray childPscf = childP.Entries["c_"] as JsonArray;
                                    if (childPscf != null)
                                    {
                                        foreach (object item in childPscf)
                                        {
                                            JsonObject childPcf = item as JsonObject;
                                            if (childPcf == null || childPcf.Name != "customFilter")
                                            {
                                                continue;
                                            }

                                            // Each "customFilter" object adds one condition before
                                            // its properties are read. Other entries are skipped.
                                            FilterCondition tafcu = new FilterCondition();
                                            tafc.Conditions.Add(tafcu);

                                            foreach (PropertyEntry d in childPcf.Entries)
                                            {
                                                if (d.Name == "val")
                                                {
                                                    tafcu.Value = d.Value.ToString();
                                                }
                                                else if (d.Name == "operator")
                                                {
                                                    tafcu.Operator = (ComparisonOperator)Enum.Parse(typeof(ComparisonOperator), d.Value.ToString(), true);
                                                }

                                                // The wildcard check runs again after every
                                                // property, so the final state does not depend on
                                                // whether "val" or "operator" comes first. Example:
                                                // val "ab*" read first sets HasWildcard using the
                                                // default operator. A later operator notEqual then
                                                // reruns the check and sets IsExactMatch to true.
                                                if (tafcu.Value != null && Regex.Match(tafcu.Value, "[*?]", RegexOptions.CultureInvariant).Success)
                                                {
                                                    tafcu.ValuePattern = tafcu.Value;
                                                    tafcu.HasWildcard = true;
                                                    tafcu.IsExactMatch = tafcu.Operator == ComparisonOperator.NotEqual;
                                                }
                                            }
                                        }
                                    }
                                }

                                #endregion

                                #region dynamicFilter

                                else if (childP.Name == "dynamicFilter")
                                {
                                    // "val" goes to ToValue and "maxVal" to FromValue. The type
                                    // name is parsed ignoring case.
                                    DynamicFilter tafd = new DynamicFilter(DynamicFilterType.None);
                                    filterColumn.Filter = tafd;
                                    foreach (PropertyEntry item in childP.Entries)
                                    {
                                        if (item.Name == "type")
                                        {
                                            tafd.DynamicType = (DynamicFilterType)Enum.Parse(typeof(DynamicFilterType), item.Value.ToString(), true);
                                        }
                                        else if (item.Name == "val")
                                        {
                                            tafd.ToValue = item.Value.ToString();
                                        }
                                        else if (item.Name == "maxVal")
                                        {
                                            tafd.FromValue = item.Value.ToString();
                                        }
                                    }
                                }

                                #endregion

                                #region iconFilter

                                else if (childP.Name == "iconFilter")
                                {
                                    // The icon index starts at -1 and stays there unless "iconId"
                                    // is present.
                                    IconFilter tafi = new IconFilter(IconSetType2.IconNoIcons,
                                        -1, AutoFilterOperator.Icon);
                                    filterColumn.Filter = tafi;
                                    foreach (PropertyEntry item in childP.Entries)
                                    {
                                        if (item.Name == "iconId")
                                        {
                                            tafi.IconIndex = Convert.ToInt32(item.Value);
                                        }
                                        else if (item.Name == "iconSet")
                                        {
                                            tafi.IconSet = IconSetCatalog.ParseIconSet(item.Value.ToString());
                                        }
                                    }
                                }

                                #endregion

                                #region top10

                                else if (childP.Name == "top10")
                                {
                                    Top10Filter tafo = new Top10Filter(-1, false, true);
                                    filterColumn.Filter = tafo;
                                    foreach (PropertyEntry item in childP.Entries)
                                    {
                                        if (item.Name == "filterVal")
                                        {
                                            // The invariant culture makes "12.5" read as 12.5
                                            // whatever the current locale is.
                                            tafo.Threshold = Convert.ToDouble(item.Value, System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                        else if (item.Name == "percent")
                                        {
                                            tafo.IsPercent = JsonHelper.ReadAsBool(item.Value);
                                        }
                                        else if (item.Name == "top")
                                        {
                                            tafo.IsTop = JsonHelper.ReadAsBool(item.Value);
                                        }
                                        else if (item.Name == "val")
                                        {
                                            tafo.Amount = Convert.ToInt32(item.Value);
                                        }
                                    }
                                }

                                #endregion
                            }

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Gathers two lossless parts: "filterButtonVisibleInfo" becomes a map from column index
        /// text to a flag, and "filterItemMap" becomes a list of RowBatch objects. The batches go
        /// to SheetSerializer.ApplyFilterConditions first. Only then are the flags applied to the
        /// items af holds after that call.
        /// </summary>
        private void ReadFilterButtonVisible(AutoFilterColumn af, JsonObject property)
        {
            Dictionary<string, bool> dic = new Dictionary<string, bool>();
            List<RowBatch> columnInfos = new List<RowBatch>();
            foreach (PropertyEntry value in property.Entries)
            {
                if (value.Name == "filterButtonVisibleInfo" && value.Value is JsonObject)
                {
                    foreach (PropertyEntry pv in (value.Value as JsonObject).Entries)
                    {
                        // Dictionary.Add throws ArgumentException if the same key appears twice.
                        dic.Add(pv.Name, JsonHelper.ReadAsBool(pv.Value));
                    }
                }
                else if (value.Name == "filterItemMap"
                    && value.Value is JsonArray)
                {
                    ReadTableFilterInfos((JsonArray)value.Value, columnInfos);
                }
            }
            SheetSerializer.ApplyFilterConditions(m_worksheet, af, columnInfos);
            foreach (FilterColumn item in af.Items)
            {
                int index = item.ColumnIndex;
                bool visible;
                // Keys are matched against the invariant text of ColumnIndex, so column 3 matches
                // the key "3". Columns without a key keep their current ShowButton.
                if (dic.TryGetValue(index.ToString(FormatContext.Invariant), out visible))
                {
                    item.ShowButton = !visible;
                }
            }
        }

        /// <summary>
        /// Appends one RowBatch per array element before checking its type, so batch positions
        /// follow array positions and an element that is not an object yields an empty batch.
        /// </summary>
        private void ReadTableFilterInfos(JsonArray arr, List<RowBatch> fis)
        {
            if (arr == null)
            {
                return;
            }

            foreach (var o in arr)
            {
                RowBatch fi = new RowBatch();
                fis.Add(fi);
                JsonObject ps = o as JsonObject;
                if (ps == null)
                {
                    continue;
                }

                foreach (PropertyEntry value in ps.Entries)
                {
                    switch (value.Name)
                    {
                        case "index":
                            // Unboxing cast: "index" must be a boxed int or it throws
                            // InvalidCastException.
                            fi.RowCount = (int)value.Value;
                            break;
                        case "conditions":
                            // A null value returns early in ReadTableFilterConditions, while a
                            // value of another type fails this cast.
                            ReadTableFilterConditions(fi, (JsonArray)value.Value);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each object in the array becomes one dictionary appended to fi.Rows, in order. Entries
        /// that are not objects are skipped.
        /// </summary>
        private void ReadTableFilterConditions(RowBatch fi, JsonArray arr)
        {
            if (arr == null)
            {
                return;
            }

            foreach (var o in arr)
            {
                JsonObject ps = o as JsonObject;
                if (ps == null)
                {
                    continue;
                }

                Dictionary<string, object> dic = new Dictionary<string, object>();
                ReadResultAsHashTable(dic, ps);

                fi.Rows.Add(dic);
            }
        }

        /// <summary>
        /// Turns a JSON object into nested dictionaries. Objects become dictionaries, and arrays
        /// become lists of dictionaries, dropping elements that are not objects. A "ranges" array
        /// becomes a list of cell ranges.
        /// </summary>
        private void ReadResultAsHashTable(Dictionary<string, object> dic, JsonObject ps)
        {
            foreach (PropertyEntry pv in ps.Entries)
            {
                string key = pv.Name;
                if (pv.Value is JsonObject)
                {
                    Dictionary<string, object> child = new Dictionary<string, object>();
                    ReadResultAsHashTable(child, (JsonObject)pv.Value);
                    // Dictionary.Add throws if a key repeats within one object, here and in the
                    // branches below.
                    dic.Add(key, child);
                }
                else if (pv.Value is JsonArray && key != "ranges")
                {
                    List<Dictionary<string, object>> arr = new List<Dictionary<string, object>>();
                    ReadResultAsList(arr, (JsonArray)pv.Value);
                    dic.Add(key, arr);
                }
                else if (key == "ranges")
                {
                    dic.Add(key, ReadCellRange(pv.Value as JsonArray));
                }
                else
                {
                    dic.Add(key, pv.Value);
                }
            }
        }

        /// <summary>
        /// Builds one dictionary per object element through ReadResultAsHashTable. A null array
        /// adds nothing, and elements that are not objects are skipped.
        /// </summary>
        private void ReadResultAsList(List<Dictionary<string, object>> arr, JsonArray pa)
        {
            if (pa == null)
            {
                return;
            }

            foreach (var o in pa)
            {
                JsonObject ps = o as JsonObject;
                if (ps == null)
                {
                    continue;
                }

                Dictionary<string, object> dic = new Dictionary<string, object>();
                ReadResultAsHashTable(dic, ps);
                arr.Add(dic);
            }
        }

        /// <summary>
        /// A null array yields an empty list rather than null. Elements that are not objects are
        /// skipped.
        /// </summary>
        private List<CellRange5> ReadCellRange(JsonArray arr)
        {
            List<CellRange5> items = new List<CellRange5>();

            if (arr == null)
            {
                return items;
            }

            foreach (var o in arr)
            {
                JsonObject ps = o as JsonObject;

                if (ps == null)
                {
                    continue;
                }

                CellRange5? value = ReadCellRange(ps);
                if (value != null)
                {
                    items.Add(value.Value);
                }
            }

            return items;
        }

        private CellRange5? ReadCellRange(JsonObject psRange)
        {
            // A missing key leaves -1, while an explicit null row or col becomes 0. A null count
            // goes through Convert.ToInt32 and becomes 0. Example: {"row":null,"col":2} builds row
            // 0, column 2 and both counts -1 before Normalize.
            int iRow = -1, iColumn = -1, iRowCount = -1, iColumnCount = -1;

            foreach (var p in psRange.Entries)
            {
                switch (p.Name)
                {
                    case "row":
                        if (p.Value != null)
                        {
                            iRow = Convert.ToInt32(p.Value, FormatContext.Invariant);
                        }
                        else
                        {
                            iRow = 0;
                        }
                        break;
                    case "col":
                        if (p.Value != null)
                        {
                            iColumn = Convert.ToInt32(p.Value, FormatContext.Invariant);
                        }
                        else
                        {
                            iColumn = 0;
                        }

                        break;
                    case "rowCount":
                        iRowCount = Convert.ToInt32(p.Value, FormatContext.Invariant);
                        break;
                    case "colCount":
                        iColumnCount = Convert.ToInt32(p.Value, FormatContext.Invariant);
                        break;
                }
            }

            CellRange5 ra = new CellRange5(iRow, iColumn, iRowCount, iColumnCount);

            ra.Normalize();

            return ra;
        }

        #endregion

        #region ReadSortState

        /// <summary>
        /// Builds a fresh SortState2 and always assigns it to table.SortState at the end, replacing
        /// any earlier one, even when it holds no conditions.
        /// </summary>
        void ReadSortState(ct.TableDefinition table, JsonObject tbS)
        {
            SortState2 ss = new SortState2();

            foreach (PropertyEntry p in tbS.Entries)
            {
                switch (p.Name)
                {
                    case "columnSort":
                        ss.ColumnSort = JsonHelper.ReadAsBool(p.Value);
                        break;
                    case "caseSensitive":
                        ss.IsCheckCase = JsonHelper.ReadAsBool(p.Value);
                        break;
                    case "sortMethod":
                        // This parse is case-sensitive, and a value that is not a string reaches
                        // Enum.Parse as null and throws.
                        ss.SortMethod = (SortMethod)Enum.Parse(typeof(SortMethod), p.Value as string);
                        break;
                    case "ref":
                        ss.SortRange = CellRange5.Parse(p.Value.ToString());
                        break;
                }
            }

            JsonArray ps = tbS.Entries["c_"] as JsonArray;
            if (ps != null)
            {
                foreach (object o in ps)
                {
                    JsonObject child = o as JsonObject;
                    if (child == null || child.Name != "sortCondition")
                    {
                        continue;
                    }
                    // Each "sortCondition" object becomes one SortFieldData, appended only after
                    // all its properties are read. Other entries are skipped.
                    SortFieldData sc = new SortFieldData();
                    foreach (PropertyEntry p in child.Entries)
                    {
                        switch (p.Name)
                        {
                            case "descending":
                                sc.IsDescending = JsonHelper.ReadAsBool(p.Value);
                                break;
                            case "sortBy":
                                string strSortBy = p.Value.ToString();
                                // Only "cellColor", "fontColor" and "icon" change Type. Any other
                                // value leaves the default.
                                if (strSortBy == "cellColor")
                                {
                                    sc.Type = SortOnType.CellColor;
                                }
                                else if (strSortBy == "fontColor")
                                {
                                    sc.Type = SortOnType.FontColor;
                                }
                                else if (strSortBy == "icon")
                                {
                                    sc.Type = SortOnType.CellIcon;
                                }
                                break;
                            case "ref":
                                // Widened by one row upward, the same way as the auto filter ref.
                                // Example: row 2 with 5 rows becomes row 1 with 6 rows.
                                CellRange5 ra = CellRange5.Parse(p.Value.ToString());
                                ra.Row--;
                                ra.RowCount++;
                                sc.RangeAddress = ra;
                                break;
                            case "customList":
                                string customList = p.Value as string;
                                // The text is split on commas only and spaces are kept, so "Low,
                                // High" gives "Low" and " High". A value that is not a string
                                // makes customList null and throws here.
                                sc.CustomList = customList.Split(new char[] { ',' });
                                break;
                            case "dxfId":
                                int newIndex2 = -1;
                                if (m_dicIdxDxfId.TryGetValue(Convert.ToInt32(p.Value), out newIndex2))
                                {
                                    sc.DxfId = newIndex2;
                                }

                                break;
                            case "iconSet":
                                sc.IconSet = IconSetCatalog.ParseIconSet(p.Value.ToString());
                                break;
                            case "iconId":
                                sc.IconId = Convert.ToInt32(p.Value);
                                break;

                        }
                    }
                    ss.SortConditions.Add(sc);
                }
            }
            table.SortState = ss;
        }

        #endregion

        #region ReadTableStyleInfo

        /// <summary>
        /// Builds a fresh TableStyleOptions from the element and assigns it to the table, replacing
        /// any earlier style info.
        /// </summary>
        void ReadTableStyleInfo(ct.TableDefinition table, JsonObject tbS)
        {
            ct.TableStyleOptions info = new ct.TableStyleOptions();

            foreach (PropertyEntry vl in tbS.Entries)
            {
                switch (vl.Name)
                {
                    case "name":
                        string name = vl.Value as string;
                        // An empty name or "none" in any case leaves StyleName at its default.
                        // ToLower uses the current culture for this comparison.
                        if (!string.IsNullOrEmpty(name) && "none" != name.ToLower())
                        {
                            info.StyleName = name;
                        }
                        break;
                    case "showFirstColumn":
                        info.ShowFirstColumn = JsonHelper.ReadAsBool(vl.Value);
                        break;
                    case "showLastColumn":
                        info.ShowLastColumn = JsonHelper.ReadAsBool(vl.Value);
                        break;
                    case "showRowStripes":
                        info.ShowRowStripes = JsonHelper.ReadAsBool(vl.Value);
                        break;
                    case "showColumnStripes":
                        info.ShowColumnStripes = JsonHelper.ReadAsBool(vl.Value);
                        break;
                }
            }
            table.TableStyleInfo = info;
        }

        #endregion

        #endregion
    }
}
