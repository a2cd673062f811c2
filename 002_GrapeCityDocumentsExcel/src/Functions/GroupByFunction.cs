/*
 * Implements the GROUPBY worksheet function, which groups rows by the key columns in the first
 * argument and applies one or more lambdas to the matching rows of the value columns. Evaluate
 * first checks each argument and reads the function layout, header mode, total depth, sort order,
 * filter and relationship. It then builds a GroupTree of key paths in which each node owns
 * per-value-column GroupColumn lists, and rolls leaf columns up into ancestors and the root to
 * form subtotals and the grand total. Each lambda runs per node and column, its results are stored
 * on the node, and after sorting, GroupTree.Walk (or a flat sort) decides the output row order.
 * Headers, row labels, function names and values are then written into one ResultArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// Spill function over 2D inputs; every check failure returns a #VALUE! result cell instead of
    /// throwing.
    /// </summary>
    internal class GroupByFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Registers the name GROUPBY with eight value arguments and marks the function as taking
        /// 2D arrays, so ranges arrive whole rather than per cell.
        /// </summary>
        public GroupByFunction()
            : base(new[] { "GROUPBY" })
        {
            // Argument positions: 0 row fields, 1 values, 2 function, 3 field headers, 4 total
            // depth, 5 sort order, 6 filter, 7 relationship.
            function = new ArgSpecList(new ArgSpec[]
            {
                new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value),
                new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value),
                new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value)
            });
            _isAccepts2DArrays = true;
        }

        /// <summary>
        /// Runs the whole pipeline in one pass; later steps read flags computed earlier
        /// (funcOnCols, funcsNum, hasHeaders, valid_rows), so the order of the blocks below
        /// matters.
        /// </summary>
        public override Operand Evaluate(EvalContext context, ArgumentList arguments)
        {
            // The function argument (index 2) is read later, after the row counts of keys and
            // values are checked.
            Operand v_row_fields = arguments.GetArgument(context, 0);
            Operand v_values = arguments.GetArgument(context, 1);
            Operand v_field_headers = arguments.GetArgument(context, 3);
            Operand v_total_depth = arguments.GetArgument(context, 4);
            Operand v_sort_order = arguments.GetArgument(context, 5);
            Operand v_filter = arguments.GetArgument(context, 6);
            Operand v_relationship = arguments.GetArgument(context, 7);
            // Relationship 1 selects flat output and 0 keeps the hierarchy; anything else is
            // rejected. Convert.ToInt32 rounds, so 0.6 counts as 1 and 1.4 is still accepted.
            var v_flat = v_relationship != null && Convert.ToInt32(v_relationship.GetNumber(context)) == 1;
            if (v_relationship != null && (Convert.ToInt32(v_relationship.GetNumber(context)) > 1 || Convert.ToInt32(v_relationship.GetNumber(context)) < 0))
                return CreateValueError(context);

            // At least one of row fields and values must be present.
            if (v_row_fields == null && v_values == null)
                return CreateValueError(context);

            bool isNoRow = false;
            // Without row fields, a single blank column as tall as the values stands in, so every
            // row falls into one group; isNoRow keeps rowFieldsNum at 0 so this column is never
            // labelled.
            if (v_row_fields == null)
            {
                isNoRow = true;
                v_row_fields = new CalcResultCell(context.Workbook, true);
                v_row_fields.SetArray(new ResultArray(v_values.Rows, 1, default(CellValue), ArrayLayout.Default, PoolMode.None));
            }

            bool isNoValues = false;
            // Without values, a blank column as tall as the row fields stands in; isNoValues later
            // suppresses value output and subtotals.
            if (v_values == null)
            {
                isNoValues = true;
                v_values = new CalcResultCell(context.Workbook, true);
                v_values.SetArray(new ResultArray(v_row_fields.Rows, 1, default(CellValue), ArrayLayout.Default, PoolMode.None));
            }

            // Multi-area references are rejected; each input must be a single block.
            if (v_row_fields == null || v_row_fields.AreaCount > 1 || v_values == null || v_values.AreaCount > 1)
                return CreateValueError(context);

            var rows = v_row_fields.Rows;
            var rowFieldsNum = isNoRow ? 0 : v_row_fields.Columns;
            var values_r = v_values.Rows;
            var values_c = v_values.Columns;
            // Keys and values must line up row for row.
            if (rows != values_r)
                return CreateValueError(context);

            Operand v_func = arguments.GetArgument(context, 2);
            if (v_func == null)
                return CreateValueError(context);

            // Depth is truncated here and checked for being an integer below. An omitted depth
            // reads as 0 but still enables totals; a negative depth puts totals first; |depth| >=
            // 2 with values means subtotals. Example: -2 gives enabled, totals first, subtotals.
            var rowTotalDepth = v_total_depth != null ? (int)v_total_depth.GetNumber(context) : 0;
            var rowTotalDepthEnabled = Math.Abs(rowTotalDepth) >= 1 || v_total_depth == null;
            var totalsFirst = rowTotalDepth < 0;
            var hasSubtotals = !isNoValues && !(Math.Abs(rowTotalDepth) < 2);
            var needNegativeTotalDepth = rowTotalDepth < 0;
            // Flat output cannot carry subtotals, and a non-integer depth fails because 1.5
            // truncates to 1, which differs from 1.5.
            if (v_flat && hasSubtotals ||
                (v_total_depth != null && rowTotalDepth != v_total_depth.GetNumber(context)))
            {
                return CreateValueError(context);
            }

            // Normalises the function argument to a 2D array so the layout logic below handles one
            // lambda and a lambda table alike.
            ResultArray v_funcArray = null;
            if (v_func.IsArray)
            {
                v_funcArray = v_func.GetArray2D(0, PoolMode.None);
            }
            else
            {
                v_funcArray = new ResultArray(1, 1, default(CellValue), ArrayLayout.Default, PoolMode.None);
                v_funcArray[0, 0] = v_func.GetValue2DAt(0, 0);

                // A scalar with no value sets #VALUE! only when no earlier error is recorded, so a
                // prior error code survives.
                if (!v_func.HasValue)
                {
                    var error = new CalcResultCell(context.Workbook, true);
                    if (context.Error == CalcError.None)
                    {
                        context.Error = CalcError.Value;
                    }
                    return error;
                }

                // A single lambda must take one argument (the group) or two (the group and the
                // grand-total column).
                if (!v_funcArray[0, 0].Lambda.AcceptsArgumentCount(1) && !v_funcArray[0, 0].Lambda.AcceptsArgumentCount(2))
                    return CreateValueError(context);
            }

            // The layout comes from the cell shapes. A second-row lambda means functions run down
            // rows, and a second-column lambda means they run across columns. Example: 1x3 lambdas
            // gives funcOnCols, funcsNum 1, funcValsNum 3 and a header row. 3x1 gives funcOnRows,
            // funcsNum 3 and a header column. In a 2x3 table with text in row 1, that row supplies
            // the header labels.
            var vfunc_r = v_funcArray.GetLength(0);
            var vfunc_c = v_funcArray.GetLength(1);

            var funcOnRows = vfunc_r > 1 && vfunc_c == 1 && v_func.GetValue2DAt(1, 0).Type == CellValueType.Lambda ||
                             vfunc_r > 1 && vfunc_c > 1 && v_func.GetValue2DAt(1, 0).Type == CellValueType.Lambda;
            var funcOnCols = vfunc_r == 1 && vfunc_c > 1 && v_func.GetValue2DAt(0, 1).Type == CellValueType.Lambda ||
                             vfunc_r > 1 && vfunc_c > 1 && v_func.GetValue2DAt(0, 1).Type == CellValueType.Lambda;
            var funcsNum = !funcOnCols ? (funcOnRows ? vfunc_r : 1) : 1;
            var funcValsNum = vfunc_c;
            var funcHeaderRow = funcOnCols || (!funcOnRows && vfunc_r > 1);
            var funcHeaderColumn = !funcOnCols && (funcOnRows || vfunc_c > 1);
            // With several value columns and several functions, the counts must match. Example:
            // three value columns with two column functions fail, while one value column with
            // three functions is fine.
            if (values_c > 1 && (funcOnCols ? funcValsNum : funcsNum) > 1 && values_c != (funcOnCols ? funcValsNum : funcsNum))
                return CreateValueError(context);

            // field_map collapses duplicate sort fields, while expanded_total_fields keeps the
            // given order and sign for flat sort keys.
            var field_map = new HashSet<int>();
            var expanded_total_fields = new List<int>();
            if (v_sort_order != null)
            {
                double t;
                var row_field_sorts = 0;
                var value_field_sorts = 0;
                // Each sort entry must be a nonzero integer no larger in magnitude than
                // rowFieldsNum + values_c. With functions on rows only, just the first value
                // column may be used. Example: two key columns and one value column accept 3 or -3
                // and reject 4.
                while (v_sort_order.TryGetNextNumber(out t))
                {
                    if (Math.Abs(t) <= rowFieldsNum)
                        ++row_field_sorts;
                    else
                        ++value_field_sorts;
                    if (t == 0.0 || Math.Abs(t) > rowFieldsNum + values_c || t != (int)t ||
                        !funcOnCols && funcOnRows && Math.Abs(t) > rowFieldsNum + 1)
                        return CreateValueError(context);
                    expanded_total_fields.Add((int)t);
                    field_map.Add((int)t);
                }

                // Any number of key sorts is allowed, but at most one value sort, and the two
                // kinds cannot be mixed; [1, 3] with two key columns fails.
                if (value_field_sorts > 1 || (row_field_sorts > 0 && value_field_sorts > 0))
                {
                    return CreateValueError(context);
                }
            }

            var rows_array = v_row_fields.GetArray2D(0, PoolMode.None);
            var rows_cells = rows_array.Cells;

            var values_array = v_values.GetArray2D(0, PoolMode.None);
            var values_cells = values_array.Cells;

            // Headers are detected when any value column has text in row 0 and a number in row 1;
            // this only matters when field_headers is omitted.
            var expandHeader = false;
            if (values_r > 1)
            {
                for (var i = 0; i < values_c; i++)
                {
                    if (values_cells[0, i].Type == CellValueType.Text && values_cells[1, i].Type == CellValueType.Number)
                    {
                        expandHeader = true;
                        break;
                    }
                }
            }

            // Field headers must be an integer from 0 to 3; -1 marks the argument as absent.
            var v_field_headers_val = v_field_headers != null ? (int)v_field_headers.GetNumber(context) : -1;
            if (v_field_headers != null && (v_field_headers_val != v_field_headers.GetNumber(context) ||
                                     v_field_headers_val < 0 || v_field_headers_val > 3))
            {
                return CreateValueError(context);
            }

            // Modes 1 and 3 treat row 0 as headers, modes 2 and 3 show headers, and an absent
            // argument relies on detection. With detected headers and several column functions,
            // display is forced on as mode 3.
            var hasHeaders = v_field_headers_val == 1 || v_field_headers_val == 3 ||
                             (v_field_headers_val == -1 && expandHeader);
            var showHeaders = v_field_headers_val == 2 || v_field_headers_val == 3;
            if (v_field_headers == null && (funcOnCols && !funcOnRows ? funcValsNum : 0) > 1 && hasHeaders)
            {
                showHeaders = true;
                v_field_headers_val = 3;
            }

            // columnHeadingLabel holds the key headings followed by the value headings.
            // columnValueLabel holds only the value headings, which are written beside each
            // function row when functions run down rows.
            var columnHeadingLabel = new List<CellValue>();
            var columnValueLabel = new List<CellValue>();
            if (showHeaders)
            {
                if (v_field_headers_val == 2)
                {
                    // Mode 2 makes up names as the localized field prefix plus a 1-based index.
                    for (var i = 0; i < rowFieldsNum; ++i)
                    {
                        columnHeadingLabel.Add(CreateText(ResourceStrings.FuncGroupPivotByRowField(context.Workbook.Culture) + " " + (i + 1).ToString()));
                    }

                    if (funcOnCols)
                    {
                        // Function columns take labels by i % values_c, so three functions over
                        // one value column all say "value 1".
                        for (var i = 0; i < funcValsNum; ++i)
                        {
                            columnHeadingLabel.Add(CreateText(ResourceStrings.FuncGroupPivotByValue(context.Workbook.Culture) + " " + (i % values_c + 1).ToString()));
                        }
                    }
                    else
                    {
                        for (var i = 0; i < values_c; i++)
                        {
                            var v = CreateText(ResourceStrings.FuncGroupPivotByValue(context.Workbook.Culture) + " " + (i + 1).ToString());
                            columnValueLabel.Add(v);
                            columnHeadingLabel.Add(v);
                        }
                    }
                }
                else
                {
                    // Modes 1 and 3 use the first row of the keys and values as labels.
                    for (var i = 0; i < rowFieldsNum; ++i)
                    {
                        columnHeadingLabel.Add(rows_cells[0, i]);
                    }

                    if (funcOnCols)
                    {
                        for (var i = 0; i < funcValsNum; ++i)
                        {
                            columnHeadingLabel.Add(values_cells[0, i % values_c]);
                        }
                    }
                    else
                    {
                        for (var i = 0; i < values_c; ++i)
                        {
                            columnHeadingLabel.Add(values_cells[0, i]);
                            columnValueLabel.Add(values_cells[0, i]);
                        }
                    }
                }
            }

            if (v_filter != null)
            {
                // The filter must be one column and either cover every row or be one shorter. The
                // shorter form only works when a header row exists, because it then skips that
                // header.
                if (v_filter.Rows != rows && v_filter.Rows != rows - 1 ||
                    (!hasHeaders && v_filter.Rows == rows - 1) || v_filter.Columns > 1)
                    return CreateValueError(context);
            }

            List<bool> row_is_included = null;
            // Scanning stops one past the larger used-row count of keys and values. Example: 1000
            // rows with 10 used gives valid_rows 11, and the remaining 989 are counted in bulk
            // below instead of being visited.
            var valid_rows = Math.Min(rows,
                Math.Max(rows_array != null ? rows_array.UsedRows : 0, values_array != null ? values_array.UsedRows : 0) + 1);

            var rows_excluded = 0;
            if (v_filter != null)
            {
                var num_true = false;
                var filter_array = v_filter.GetArray2D(0, PoolMode.None);
                row_is_included = new List<bool>();
                // For the shorter filter, a leading true is added so that filter indices line up
                // with data row indices, header included.
                if (hasHeaders && v_filter.Rows == rows - 1)
                    row_is_included.Add(true);
                for (var i = 0; i < v_filter.Rows; ++i)
                {
                    var val = filter_array[i, 0].GetValue(context.Workbook.Options);
                    // A row is kept when its filter value is numerically 1 (after rounding) or
                    // boolean true.
                    var is_included = ((val is int || val is double) && Convert.ToInt32(val) == 1) || (val is bool && (bool)val);
                    row_is_included.Add(is_included);
                    num_true |= is_included;
                    // Excluded rows past valid_rows are counted so they are taken out of the bulk
                    // blank-row total.
                    if (!is_included && i + (hasHeaders && v_filter.Rows == rows - 1 ? 1 : 0) >= valid_rows)
                        ++rows_excluded;
                }

                // A filter that keeps no row is an error.
                if (!num_true)
                    return CreateValueError(context);
            }

            // Each kept row walks from the root through its key values, creating nodes as needed.
            // The node it ends on gets one GroupColumn per value column, and the row index is
            // recorded in each. The loop starts at 1 to skip a header row.
            var heads_base_tree = new GroupTree.GroupNode(0);
            var max_tree_level = 0;
            var row_head_to_med_tree = new Dictionary<GroupTree.GroupNode, List<GroupTree.GroupColumn>>();
            GroupTree.GroupNode cur;
            for (var i = hasHeaders ? 1 : 0; i < valid_rows; ++i)
            {
                if (row_is_included != null && !row_is_included[i])
                    continue;
                cur = heads_base_tree;
                for (var j = 0; j < rowFieldsNum; ++j)
                {
                    var row = rows_cells[i, j];
                    cur = cur.Add(row, arguments);
                    max_tree_level = Math.Max(max_tree_level, cur.Level);
                }

                if (!row_head_to_med_tree.TryGetValue(cur, out List<GroupTree.GroupColumn> tree))
                {
                    tree = new List<GroupTree.GroupColumn>();
                    for (var j = 0; j < values_c; ++j)
                        tree.Add(new GroupTree.GroupColumn(values_cells));
                    row_head_to_med_tree.Add(cur, tree);
                }

                for (var j = 0; j < values_c; ++j)
                    tree[j].Add(i, j);
            }

            // Trailing unused rows all share the blank key path. Their count goes into ExtraCount
            // rather than into item lists, so a 989-row tail costs one addition per value column.
            if (rows - valid_rows - rows_excluded > 0)
            {
                var med_value = default(CellValue);
                cur = heads_base_tree;
                for (var j = 0; j < rowFieldsNum; ++j)
                {
                    cur = cur.Add(med_value, arguments);
                }

                if (!row_head_to_med_tree.TryGetValue(cur, out List<GroupTree.GroupColumn> blank_tree))
                {
                    blank_tree = new List<GroupTree.GroupColumn>();
                    for (var j = 0; j < values_c; ++j)
                        blank_tree.Add(new GroupTree.GroupColumn(values_cells));
                    row_head_to_med_tree.Add(cur, blank_tree);
                }

                for (var j = 0; j < values_c; ++j)
                    blank_tree[j].ExtraCount += rows - valid_rows - rows_excluded;
            }

            // The depth is checked against the key count only after the tree is built.
            if (Math.Abs(rowTotalDepth) > rowFieldsNum)
            {
                return CreateValueError(context);
            }

            int? first_sort_field = null;
            if (field_map != null && field_map.Count > 0)
            {
                first_sort_field = field_map.First();
                // When the first sort field is a value column and depth was omitted in
                // hierarchical mode, the depth becomes the key count, which changes the Walk limit
                // and the total label below.
                if (!isNoValues && !v_flat && v_total_depth == null &&
                    Math.Abs(first_sort_field.Value) > rowFieldsNum)
                    rowTotalDepth = rowFieldsNum;
            }

            // Every group's columns are added into the root's lists, giving the grand total, and
            // into each ancestor at levels 1 to k.Level as returned by GroupTree.GetAncestor,
            // giving subtotals.
            var min_headings_grouped_tree = new Dictionary<GroupTree.GroupNode, List<GroupTree.GroupColumn>>();
            foreach (var kvp in row_head_to_med_tree)
            {
                var k = kvp.Key;
                var val = kvp.Value;
                var val1 = GetList(min_headings_grouped_tree, heads_base_tree, values_c, values_cells);

                for (var i = 0; i < values_c; ++i)
                {
                    val1[i].Add(val[i]);
                }

                for (int i = rowFieldsNum + values_c + 1, j = 1; j < i; j++)
                {
                    if (j <= k.Level)
                    {
                        var key1 = GroupTree.GetAncestor(j, k);
                        var val2 = GetList(min_headings_grouped_tree, key1, values_c, values_cells);
                        for (var u = 0; u < values_c; ++u)
                        {
                            val2[u].Add(val[u]);
                        }
                    }
                }
            }

            // The merged lists replace or add dictionary entries, so the root and subtotal nodes
            // now map to their combined columns.
            foreach (var kvp in min_headings_grouped_tree)
            {
                row_head_to_med_tree[kvp.Key] = kvp.Value;
            }

            // For each node and value column, the group's values become a one-column array, padded
            // with default cells for ExtraCount or set to one blank cell when empty. The matching
            // grand-total column from the root becomes a second operand.
            foreach (var kvp in row_head_to_med_tree)
            {
                var med_heading = kvp.Key;
                var group_columns = kvp.Value;

                var total_index = 0;
                var func_index = 0;
                foreach (var column in group_columns)
                {
                    var items = column.GetItems();
                    // Max(1, …) keeps the array non-empty; rows beyond the items stay default and
                    // stand for blank tail rows.
                    var group_values = new ResultArray(Math.Max(1, items.Count + column.ExtraCount), 1, default(CellValue), ArrayLayout.Default, PoolMode.None);
                    var ld = 0;
                    foreach (var item in items)
                    {
                        group_values[ld++, 0] = item.GetValue();
                    }

                    var single_args = new List<Operand>();
                    Operand group_operand = new CalcResultCell(context.Workbook, true);
                    if (items.Count + column.ExtraCount > 0)
                    {
                        group_operand.SetArray(group_values);
                    }
                    else
                    {
                        group_values = new ResultArray(1, 1, default(CellValue), ArrayLayout.Default, PoolMode.None);
                        group_values[0, 0] = default(CellValue);
                        group_operand.SetArray(group_values);
                    }
                    single_args.Add(group_operand);

                    var pair_args = new List<Operand>(single_args);
                    // The two-argument form always receives the root's column at the same index,
                    // so ratio-style lambdas can compare a group with the grand total.
                    var total_column = row_head_to_med_tree[heads_base_tree][total_index];
                    items = total_column.GetItems();
                    var total_values = new ResultArray(Math.Max(1, items.Count + total_column.ExtraCount), 1, default(CellValue), ArrayLayout.Default, PoolMode.None);
                    var ld2 = 0;
                    foreach (var item in items)
                    {
                        total_values[ld2++, 0] = item.GetValue();
                    }

                    Operand total_operand = new CalcResultCell(context.Workbook, true);
                    if (items.Count + total_column.ExtraCount > 0)
                    {
                        total_operand.SetArray(total_values);
                    }
                    else
                    {
                        total_values = new ResultArray(1, 1, default(CellValue), ArrayLayout.Default, PoolMode.None);
                        total_values[0, 0] = default(CellValue);
                        total_operand.SetArray(total_values);
                    }
                    pair_args.Add(total_operand);

                    // With one value column, all functions run on it (vfunc_r of them down rows or
                    // vfunc_c across). Otherwise each column runs once, picking its function by
                    // func_index modulo the table size. Example: three columns with a 1x3 row give
                    // func_col 0, 1, 2.
                    for (var i = 0; i < (funcOnCols ? 1 : values_c == 1 ? funcOnRows ? vfunc_r : 1 : 1); ++i)
                    {
                        for (var j = 0; j < (!funcOnCols ? 1 : values_c == 1 ? vfunc_c : 1); ++j)
                        {
                            var func_row = funcOnCols ? 0 : (func_index + i) % vfunc_r;
                            var func_col = !funcOnCols ? 0 : (func_index + j) % vfunc_c;
                            // The same two operands are bound for every function in these loops,
                            // so each is reset before rebinding.
                            group_operand.Reset();
                            total_operand.Reset();
                            var lambda = v_funcArray[func_row, func_col].Lambda;
                            if (lambda.AcceptsArgumentCount(1))
                            {
                                lambda.Bind(single_args);
                            }
                            else if (lambda.AcceptsArgumentCount(2))
                            {
                                lambda.Bind(pair_args);
                            }
                            else
                            {
                                context.Error = CalcError.Value;
                                return new CalcResultCell(context.Workbook, true);
                            }

                            // A lambda error becomes an error cell and the error state is cleared,
                            // so one failing group does not abort the rest. Results are appended
                            // in column-then-function order.
                            var lambda_result = lambda.Evaluate(context);
                            if (context.Error != CalcError.None)
                            {
                                var error_cell = new CalcResultCell(context.Workbook, true);
                                error_cell.SetError(context.Error);
                                med_heading.Results.Add(error_cell);
                                context.ResetErrorState();
                            }
                            else
                            {
                                var result_cell = new CalcResultCell(context.Workbook, true);
                                result_cell.SetValue(lambda_result);
                                med_heading.Results.Add(result_cell);
                            }

                            // Bound arguments are cleared so the lambda can be bound again for the
                            // next group.
                            lambda.Arguments.Clear();
                        }
                    }

                    func_index++;
                    total_index++;
                }
            }

            if (!v_flat)
            {
                // Sorting by a value field passes rowFieldsNum and the signed field so nodes can
                // be ordered by their results; key-only sorts pass -1 and null. Flat mode sorts
                // its own keys afterwards.
                if (first_sort_field.HasValue && Math.Abs(first_sort_field.Value) > rowFieldsNum)
                {
                    heads_base_tree.Sort(new GroupTree.GroupNode.NodeSettings(field_map, context.Workbook.Options,
                        rowFieldsNum, first_sort_field.Value));
                }
                else
                {
                    heads_base_tree.Sort(new GroupTree.GroupNode.NodeSettings(field_map, context.Workbook.Options,
                        -1, null));
                }
            }
            else
            {
                heads_base_tree.Sort(new GroupTree.GroupNode.NodeSettings(field_map, context.Workbook.Options, -1, null));
            }

            // Walk yields nodes in output order from the stack, given whether totals are on,
            // whether they come first, the depth limit and the negative-depth flag. Only leaves at
            // max_tree_level and total nodes become rows.
            var flat_rows = new List<Tuple<GroupTree.GroupNode.GroupKey, GroupTree.GroupNode>>();
            var stack = new LinkedList<GroupTree.GroupNode>();

            stack.AddFirst(heads_base_tree);
            var final_rows = new List<GroupTree.GroupNode>();
            var row_starts = new Dictionary<GroupTree.GroupNode, int>();

            var t5 = 0;
            while (stack.Count > 0)
            {
                // With no row fields, max_tree_level stays 0, so the root itself is the single
                // output row.
                var t = GroupTree.Walk(stack, rowTotalDepthEnabled, totalsFirst,
                    Math.Abs(rowTotalDepth) - 1, needNegativeTotalDepth);
                if (t == null) break;
                if (t.Level == max_tree_level)
                {
                    if (v_flat)
                    {
                        if ((object)t != (object)heads_base_tree)
                            flat_rows.Add(new Tuple<GroupTree.GroupNode.GroupKey, GroupTree.GroupNode>(new GroupTree.GroupNode.GroupKey(), t));
                    }
                    else
                    {
                        // row_starts is the offset below the header rows. Each leaf takes funcsNum
                        // rows, so with three row functions leaves start at 0, 3 and 6.
                        final_rows.Add(t);
                        row_starts.Add(t, t5);
                        t5 += funcsNum;
                    }
                }
                else if (!isNoRow && t.IsTotal)
                {
                    if (v_flat)
                    {
                        if ((object)t != (object)heads_base_tree)
                            flat_rows.Add(new Tuple<GroupTree.GroupNode.GroupKey, GroupTree.GroupNode>(new GroupTree.GroupNode.GroupKey(), t));
                    }
                    else
                    {
                        final_rows.Add(t);
                        row_starts.Add(t, t5);
                        // A total row takes one row when there are no values, since no function
                        // rows are emitted.
                        t5 += isNoValues ? 1 : funcsNum;
                    }
                }
            }

            if (v_flat)
            {
                // Each flat row gets a key built from the sort fields. A value field maps to
                // Results[field - rowFieldsNum - 1], and a key field walks up parents until the
                // level equals the field. Example with two keys: field 3 reads Results[0], and
                // field 1 on a level-2 leaf reads its parent's value.
                foreach (var flat_row in flat_rows)
                {
                    var node = flat_row.Item2;
                    for (var i = 0; i < expanded_total_fields.Count; ++i)
                    {
                        var field = Math.Abs(expanded_total_fields[i]);
                        var level = node.Level;
                        if (field > rowFieldsNum)
                        {
                            flat_row.Item1.Add(node.Results[field - rowFieldsNum - 1], expanded_total_fields[i]);
                            continue;
                        }

                        while (level > field)
                        {
                            node = node.Parent;
                            level = node.Level;
                        }

                        var new_tree_key = new CalcResultCell(context.Workbook, true);
                        new_tree_key.SetValue(node.Value);
                        flat_row.Item1.Add(new_tree_key, expanded_total_fields[i]);
                    }
                }

                // The original index breaks ties, making the key sort stable.
                flat_rows = flat_rows.Select((a, index) => new { A = a, B = index })
                    .OrderBy(b => b.A.Item1, new GroupTree.GroupNode.GroupKey.GroupKeyComparer(context.Workbook.Options))
                    .ThenBy(c => c.B).Select(d => d.A).ToList();
                var w = 0;
                // The grand total is placed first or last, following the sign of the depth.
                if (!isNoRow && rowTotalDepthEnabled && totalsFirst)
                {
                    final_rows.Add(heads_base_tree);
                    row_starts.Add(heads_base_tree, w * funcsNum);
                    w++;
                }

                for (var i = 0; i < flat_rows.Count; i++)
                {
                    final_rows.Add(flat_rows[i].Item2);
                    row_starts.Add(flat_rows[i].Item2, w * funcsNum);
                    w++;
                }

                if (!isNoRow && rowTotalDepthEnabled && !totalsFirst)
                {
                    final_rows.Add(heads_base_tree);
                    row_starts.Add(heads_base_tree, w * funcsNum);
                    w++;
                }
            }

            // Header rows are one row of function names when funcHeaderRow holds, plus one row of
            // field headers when shown and the layout allows. Height is that count plus each
            // output row times funcsNum.
            var header_result_rows = (funcHeaderRow ? 1 : 0) +
                                     ((!isNoRow || funcOnCols || (!funcOnCols && !funcOnRows)) && (!isNoValues || !funcOnCols) && showHeaders ? 1 : 0);
            // Lambdas tagged with the localized custom name are counted; only when there are more
            // than one are they numbered in the headers.
            var custom_lambda_count = 0;
            if (funcHeaderRow)
            {
                if (!funcOnRows)
                    for (var i = 0; i < funcValsNum; ++i)
                        custom_lambda_count += (v_funcArray[0, i].Lambda.Tag as LocalizedTag).Name == ResourceStrings.FuncLambdaNameAsCustom(context.Workbook.Culture) ? 1 : 0;
            }
            else if (funcOnRows)
            {
                for (var i = 0; i < funcsNum; ++i)
                    custom_lambda_count += (v_funcArray[i, 0].Lambda.Tag as LocalizedTag).Name == ResourceStrings.FuncLambdaNameAsCustom(context.Workbook.Culture) ? 1 : 0;
            }

            // Width is result columns plus key columns plus a function-label column, which widens
            // to two when value labels also appear. Example: two keys, one value column and a 1x3
            // lambda row with no headers give 1 header row and width 5. Cells start as empty text.
            var funcs_across = funcOnCols || funcOnRows ? (funcOnCols ? funcValsNum : 1) : values_c;
            var array_height = header_result_rows + (isNoRow ? 1 : final_rows.Count) * (!isNoValues ? funcsNum : 1);
            var horz_heading_width = (!isNoValues ? funcs_across : 0) + (isNoRow ? 0 : rowFieldsNum) +
                                     (isNoValues ? 0 : funcHeaderColumn ? (showHeaders && values_c > 1 ? 2 : 1) : 0);
            var results = new ResultArray(array_height, horz_heading_width, CreateText(""), ArrayLayout.Default, PoolMode.None);
            if (funcHeaderRow)
            {
                for (var i = 0; i < funcs_across; ++i)
                {
                    // A one-row table shows lambda names; a taller one shows its second-row cells
                    // as labels, cycled by i % vfunc_c.
                    if (vfunc_r == 1)
                    {
                        var name = (v_funcArray[0, i % vfunc_c].Lambda.Tag as LocalizedTag).Name;
                        if (custom_lambda_count > 1 && name == ResourceStrings.FuncLambdaNameAsCustom(context.Workbook.Culture))
                        {
                            name = ResourceStrings.FuncLambdaNameAsCustom(context.Workbook.Culture) + " " + (i + 1).ToString();
                        }

                        results[0, rowFieldsNum + i] = CreateText(name);
                    }
                    else results[0, rowFieldsNum + i] = v_funcArray[1, i % vfunc_c];
                }
            }

            if (showHeaders)
            {
                // Field headers sit below the function-name row when there is one. With functions
                // on rows, the value headings are left out here because they are written beside
                // the results.
                var ln = !isNoValues && funcHeaderRow ? 1 : 0;
                var len = funcOnCols || !funcOnRows ? columnHeadingLabel.Count : columnHeadingLabel.Count - columnValueLabel.Count;
                var iu = 0;
                for (var i = 0; i < len; ++i)
                {
                    // With one value column and a function-label column, the value heading moves
                    // one cell right so it lands above the results rather than above the function
                    // names.
                    if (i == columnHeadingLabel.Count - columnValueLabel.Count && values_c == 1 && funcHeaderColumn)
                        ++iu;
                    results[ln, i + iu] = columnHeadingLabel[i];
                }
            }

            if (!isNoRow)
            {
                for (int i = 0; i < final_rows.Count; ++i)
                {
                    int firstRow = i * (isNoValues ? 1 : funcsNum) + header_result_rows;
                    var k = final_rows[i];
                    var temp_tree = heads_base_tree;
                    // The label for total rows is the grand-total wording when |depth| >= 2 and
                    // the plain total wording otherwise. Labels missing from a shorter path stay
                    // empty text.
                    var rr = CreateText(Math.Abs(rowTotalDepth) >= 2
                        ? ResourceStrings.OutlineGrandTotalSum(context.ExcelContext.Workbook.Culture)
                        : ResourceStrings.FuncGroupPivotByTotal(context.ExcelContext.Workbook.Culture));
                    var row_vals = GroupTree.GetLabels(k, temp_tree, rr);
                    for (int j = 0; j < rowFieldsNum; ++j)
                    {
                        var secondRow = 0;
                        // Each key label repeats on every function row of its group.
                        while (secondRow < (isNoValues ? 1 : funcsNum))
                        {
                            if (j < row_vals.Count)
                                results[firstRow + secondRow, j] = row_vals[j];
                            ++secondRow;
                        }
                    }
                }
            }

            if (!isNoValues)
            {
                for (var i = 0; i < final_rows.Count; ++i)
                {
                    var firstRow = i * funcsNum + header_result_rows;
                    if (funcHeaderColumn)
                    {
                        var rowHeadCount = 0;
                        for (var j = 0; j < funcsNum; ++j)
                        {
                            // A one-column function table shows lambda names (custom ones numbered
                            // when repeated); a wider one shows its column-1 cells as row labels.
                            if (vfunc_c == 1)
                            {
                                var name = (v_funcArray[j, 0].Lambda.Tag as LocalizedTag).Name;
                                if (custom_lambda_count > 1 && name == ResourceStrings.FuncLambdaNameAsCustom(context.Workbook.Culture))
                                {
                                    ++rowHeadCount;
                                    name = ResourceStrings.FuncLambdaNameAsCustom(context.Workbook.Culture) + rowHeadCount.ToString();
                                }

                                results[firstRow + j, rowFieldsNum] = CreateText(name);
                            }
                            else results[firstRow + j, rowFieldsNum] = v_funcArray[j % vfunc_r, 1];
                        }
                    }
                }
            }

            if (!isNoValues)
            {
                foreach (var path in row_head_to_med_tree.Keys)
                {
                    var treee = path;
                    // Nodes that Walk did not emit, such as subtotals beyond the depth, have no
                    // start row and are skipped.
                    if (!row_starts.ContainsKey(path))
                        continue;
                    var firstRow = row_starts[path];
                    var firstCol = (isNoRow ? 0 : rowFieldsNum) + (funcHeaderColumn ? 1 : 0);
                    // oneCol shifts the results one column right so that the value label can sit
                    // before them when functions run down rows over several value columns with
                    // headers.
                    var oneCol = !funcOnCols && funcOnRows && showHeaders && values_c > 1 ? 1 : 0;
                    for (var vi = 0; vi < treee.Results.Count; vi++)
                    {
                        var label = treee.Results[vi];
                        CellValue labelVal;
                        // Stored error cells are turned back into error values; other cells are
                        // evaluated into their values.
                        if (label.ValueType == CellValueType.Error && label.ErrorValue != CalcError.None)
                        {
                            labelVal = default(CellValue);
                            labelVal.Error = label.ErrorValue;
                        }
                        else
                            labelVal = label.Evaluate(context);
                        for (var i = 0; i < (funcOnCols ? 1 : values_c == 1 ? vfunc_r : 1); ++i)
                        {
                            for (var j = 0; j < (!funcOnCols ? 1 : values_c == 1 ? vfunc_c : 1); ++j)
                            {
                                // The row offset is the result index modulo the function rows, and
                                // the column offset is the index modulo the function columns.
                                var realRow = funcOnCols ? 0 : vi % vfunc_r;
                                var realCol = !funcOnCols ? 0 : vi % vfunc_c;
                                if (oneCol == 1)
                                {
                                    results[header_result_rows + firstRow + realRow, firstCol + realCol] = columnValueLabel[vi % columnValueLabel.Count];
                                }

                                results[header_result_rows + firstRow + realRow, firstCol + realCol + oneCol] = labelVal;
                            }
                        }

                        int qe;
                        // When each value column has its own single function (funcs_across > 1 and
                        // not across columns), firstCol steps once per result. Example: three
                        // value columns fill c, c+1 and c+2.
                        if (funcs_across <= 1 || funcOnCols)
                            qe = 0;
                        else qe = 1;
                        firstCol += qe;
                    }
                }
            }

            var wt = new CalcResultCell(context.Workbook, true);
            wt.SetArray(results);
            return wt;
        }

        /// <summary>
        /// Builds a standalone #VALUE! result without touching context.Error.
        /// </summary>
        private static Operand CreateValueError(EvalContext context)
        {
            var error = new CalcResultCell(context.Workbook, true);
            error.SetError(CalcError.Value);
            return error;
        }

        /// <summary>
        /// Wraps a string as a text CellValue.
        /// </summary>
        private static CellValue CreateText(string text)
        {
            var value = default(CellValue);
            value.Text = text;
            return value;
        }

        /// <summary>
        /// Returns the column list for key, creating size empty GroupColumns over cells on first
        /// use, so the roll-up can add into any ancestor without a prior check.
        /// </summary>
        private static List<GroupTree.GroupColumn> GetList(Dictionary<GroupTree.GroupNode, List<GroupTree.GroupColumn>> dict, GroupTree.GroupNode key,
            int size, ArrayBounds cells)
        {
            if (!dict.TryGetValue(key, out var list))
            {
                list = new List<GroupTree.GroupColumn>();
                for (var i = 0; i < size; ++i)
                    list.Add(new GroupTree.GroupColumn(cells));
                dict.Add(key, list);
            }

            return list;
        }
    }
}
