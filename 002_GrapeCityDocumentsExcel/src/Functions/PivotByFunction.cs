/*
 * Evaluates the PIVOTBY worksheet function. It groups the rows of a values range by the distinct
 * keys in the row-field and column-field ranges, applies one or more lambdas to each group, and
 * returns the result grid as a single range. Evaluate2 validates the eleven arguments and builds
 * two PivotNode key trees, one for rows and one for columns. Each leaf pair of those trees keys a
 * list of CellGroup objects that hold source cell coordinates, and every leaf group is then folded
 * into the totals of its ancestors. The trees are sorted, either by key or by lambda results
 * gathered in CollectSortValues, and DequeueNode walks them to assign output offsets. Finally
 * every displayed group is evaluated into a matrix, with Transform supplying a second lambda
 * argument taken from a comparison group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;
using CalcFunctionBase = GrapeCity.Documents.Excel.FunctionBase;
using CellValueComparer = GrapeCity.Documents.Excel.ValueComparer;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// Has no fields of its own; all working data lives in locals of Evaluate2 and in the CellGroup
    /// and PivotNode instances created for each call.
    /// </summary>
    internal class PivotByFunction : ValueFunction
    {
        public PivotByFunction()
            : base(new string[] { "PIVOTBY" })
        {
            // Eleven descriptors, one for each argument position that Evaluate2 reads by index 0
            // through 10. AcceptsBlanks lets omitted arguments through, and the null checks below
            // treat them as not given.
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value) });
            AcceptsBlanks = true;
        }

        /// <summary>
        /// Returns a one-area range holding the pivot grid, or a range flagged with CalcError.Value
        /// when validation fails. The order of steps matters. Shapes are checked before any area is
        /// read. The filter and header mode are resolved before rows are grouped. Totals are merged
        /// into groups before sorting, because a value sort evaluates those totals. Sorting comes
        /// before the DequeueNode walk that fixes the output offsets.
        /// </summary>
        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext args)
        {
            // Index 3, the function argument, is read only after the shape checks below.
            RangeReference rowFields = args.GetValue(state, 0);
            RangeReference colFields = args.GetValue(state, 1);
            RangeReference values = args.GetValue(state, 2);
            RangeReference fieldHeaders = args.GetValue(state, 4);
            RangeReference rowTotalDepth = args.GetValue(state, 5);
            RangeReference rowSortOrder = args.GetValue(state, 6);
            RangeReference colTotalDepth = args.GetValue(state, 7);
            RangeReference colSortOrder = args.GetValue(state, 8);
            RangeReference filterArray = args.GetValue(state, 9);
            RangeReference relativeTo = args.GetValue(state, 10);

            // At least one of row fields, column fields and values must be given. Each one given
            // must be a single area, since only area 0 is read later.
            if ((rowFields == null && colFields == null && values == null) ||
                (rowFields != null && rowFields.AreaCount > 1 || colFields != null && colFields.AreaCount > 1 ||
                 values != null && values.AreaCount > 1))
            {
                // Validation failures return a new CellRange4 that carries CalcError.Value rather
                // than throwing.
                var result = new CellRange4(state.Options, true);
                result.OnSetError(CalcError.Value);
                return result;
            }

            int rowFieldRows = rowFields != null ? rowFields.RowCount : 0;
            int rowFieldColumns = rowFields != null ? rowFields.ColumnCount : 0;
            int colFieldRows = colFields != null ? colFields.RowCount : 0;
            int colFieldColumns = colFields != null ? colFields.ColumnCount : 0;
            int valueRows = values != null ? values.RowCount : 0;
            int valueColumns = values != null ? values.ColumnCount : 0;
            // relative_to defaults to mode 0 when omitted. The check below compares this
            // Convert.ToInt32 result with the value ri returns, so a mode that changes when
            // converted to int is rejected.
            int relativeMode = relativeTo != null ? Convert.ToInt32(relativeTo.ri(state)) : 0;
            // Every given field and value range must have the same row count, because one source
            // row index addresses all three. The relative mode must lie between 0 and 4, which are
            // the cases Transform handles.
            if ((rowFields != null && colFields != null && rowFieldRows != colFieldRows) ||
                (rowFields != null && values != null && rowFieldRows != valueRows) ||
                (colFields != null && values != null && colFieldRows != valueRows) ||
                (relativeTo != null && relativeMode != relativeTo.ri(state) ||
                (relativeMode < 0 || relativeMode > 4)))
            {
                var result = new CellRange4(state.Options, true);
                result.OnSetError(CalcError.Value);
                return result;
            }

            // The function argument is required; without it there is no lambda to aggregate with.
            RangeReference function = args.GetValue(state, 3);
            if (function == null)
            {
                var result = new CellRange4(state.Options, true);
                result.OnSetError(CalcError.Value);
                return result;
            }

            CellGrid3 functions;
            // When the argument reports IsSingleCell, its first area becomes the function grid,
            // and the grid's dimensions decide the layout flags below.
            if (function.IsSingleCell)
            {
                functions = function.GetArea(0, PoolMode.None);
            }
            else
            {
                // Otherwise only cell (0,0) is kept, in a new 1x1 grid. Both layout flags below
                // therefore come out false for this branch.
                functions = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                functions[0, 0] = function.GetCell(0, 0);

                // A range that is not whole sets the error on the state instead of on the result,
                // and it keeps any error already recorded there.
                if (!function.IsWhole)
                {
                    var result = new CellRange4(state.Options, true);
                    if (state.Error == CalcError.None)
                    {
                        state.Error = CalcError.Value;
                    }
                    return result;
                }
                // The call is rejected when the Listener reports neither position 1 nor position 2
                // as optional.
                if (!function.Listener.IsOptionalAt(1) && !function.Listener.IsOptionalAt(2))
                {
                    var result = new CellRange4(state.Options, true);
                    result.OnSetError(CalcError.Value);
                    return result;
                }
            }

            // A single column of lambdas, or a grid whose cell (1,0) is a lambda, is vertical:
            // each row group gets one output row per function. A single row, or a grid whose cell
            // (0,1) is a lambda, is horizontal: each gets one output column per function. In a
            // two-column vertical grid, column 1 holds the labels. In a two-row horizontal grid,
            // row 1 does. A 1x1 grid sets neither flag.
            bool verticalFunctions = functions.GetLength(0) > 1 && functions.GetLength(1) == 1 ||
                (functions.GetLength(0) > 1 && functions.GetLength(1) > 1 && function.GetCell(1, 0).Kind == CellValueType2.Lambda);
            bool horizontalFunctions = (functions.GetLength(0) == 1 && functions.GetLength(1) > 1) ||
                (functions.GetLength(0) > 1 && functions.GetLength(1) > 1 && function.GetCell(0, 1).Kind == CellValueType2.Lambda);

            // functionRows is how many output rows each row leaf takes. For horizontal layout it
            // is forced to 1, so row labels occupy a single row.
            int functionRows = !horizontalFunctions ? functions.GetLength(0) : 1;
            int functionColumns = functions.GetLength(1);

            // The sets hold signed sort-order entries. A negative field entry reverses that
            // level's key order. A negative value entry gives a descending value sort.
            var rowSortFields = new HashSet<int>();
            var colSortFields = new HashSet<int>();
            double sortNumber;
            if (rowSortOrder != null)
            {
                int countPos = 0;
                int countNeg = 0;
                // Each number is either a field index, when |n| is at most the number of row
                // fields, or a value index beyond that, which sorts rows by a result column. The
                // bound adds the result columns per row: the function count for horizontal layout,
                // 1 for vertical, and otherwise the value column count. Example: 2 row fields and
                // 3 value columns with one lambda allow |n| from 1 to 5, and -4 sorts descending
                // by the second value column's result.
                while (rowSortOrder.TryGetNumber(out sortNumber))
                {
                    if (Math.Abs(sortNumber) <= rowFieldColumns)
                        countPos++;
                    else
                        countNeg++;
                    // Zero, a fraction, or a magnitude past the bound is rejected as soon as it is
                    // read.
                    if (sortNumber == 0 || Math.Abs(sortNumber) > rowFieldColumns +
                        (horizontalFunctions ? functions.GetLength(1) : verticalFunctions ? 1 : valueColumns) || sortNumber != (int)sortNumber)
                    {
                        var result = new CellRange4(state.Options, true);
                        result.OnSetError(CalcError.Value);
                        return result;
                    }
                    // Duplicate entries collapse in the set.
                    rowSortFields.Add((int)sortNumber);
                }
                // At most one value-index entry is allowed, and it cannot be mixed with field
                // entries. So a value sort always leaves exactly one entry in the set.
                if (countNeg > 1 || (countPos > 0 && countNeg > 0))
                {
                    var result = new CellRange4(state.Options, true);
                    result.OnSetError(CalcError.Value);
                    return result;
                }
            }
            if (colSortOrder != null)
            {
                int countPos = 0;
                int countNeg = 0;
                // Same rules for the column axis. Here the bound counts vertical functions, which
                // lie along the columns, and horizontal layout counts as 1.
                while (colSortOrder.TryGetNumber(out sortNumber))
                {
                    if (Math.Abs(sortNumber) <= colFieldColumns)
                        countPos++;
                    else
                        countNeg++;
                    if (sortNumber == 0 || Math.Abs(sortNumber) > colFieldColumns +
                        (verticalFunctions ? functions.GetLength(0) : horizontalFunctions ? 1 : valueColumns) || sortNumber != (int)sortNumber)
                    {
                        var result = new CellRange4(state.Options, true);
                        result.OnSetError(CalcError.Value);
                        return result;
                    }
                    colSortFields.Add((int)sortNumber);
                }
                if (countNeg > 1 || (countPos > 0 && countNeg > 0))
                {
                    var result = new CellRange4(state.Options, true);
                    result.OnSetError(CalcError.Value);
                    return result;
                }
            }

            // Only area 0 of each range is read. The same valueCells grid is shared by every
            // CellGroup built below, which stores coordinates into it.
            CellGrid3 rowArea = rowFields != null ? rowFields.GetArea(0, PoolMode.None) : null;
            CellRange3 rowCells = rowArea != null ? rowArea.AllCells : null;
            CellGrid3 colArea = colFields != null ? colFields.GetArea(0, PoolMode.None) : null;
            CellRange3 colCells = colArea != null ? colArea.AllCells : null;
            CellGrid3 valueArea = values != null ? values.GetArea(0, PoolMode.None) : null;
            CellRange3 valueCells = valueArea != null ? valueArea.AllCells : null;

            // A text cell above a number cell means the data has a header row
            bool headersInData = false;
            // Only value columns are inspected, and a single row of values never counts as
            // headers. The detection is used only when field_headers is omitted.
            if (valueRows > 1)
            {
                for (int j = 0; j < valueColumns; j++)
                {
                    if (valueCells[0, j].Kind == CellValueType2.Text && valueCells[1, j].Kind == CellValueType2.Number)
                    {
                        headersInData = true;
                        break;
                    }
                }
            }

            // field_headers must be a whole number from 0 to 3; -1 marks it as omitted.
            int headerMode = fieldHeaders != null ? (int)fieldHeaders.ri(state) : -1;
            if (fieldHeaders != null)
            {
                if (headerMode != fieldHeaders.ri(state) || headerMode < 0 || headerMode > 3)
                {
                    var result = new CellRange4(state.Options, true);
                    result.OnSetError(CalcError.Value);
                    return result;
                }
            }

            // Modes 1 and 3 treat row 0 as a header row and skip it. Modes 2 and 3 show headers.
            // Mode 2 therefore keeps row 0 as data and shows generated names.
            bool hasHeaders = headerMode == 1 || headerMode == 3 || (headerMode == -1 && headersInData);
            bool showHeaders = headerMode == 2 || headerMode == 3;
            // When field_headers is omitted, headers were detected, and more than one function is
            // laid out horizontally, the data's own first row is shown as headers (mode 3).
            if (fieldHeaders == null && (horizontalFunctions && !verticalFunctions ? functionColumns : 0) > 1 && hasHeaders)
            {
                showHeaders = true;
                headerMode = 3;
            }

            if (filterArray != null)
            {
                // The filter must be a single column. It has either one entry per source row or,
                // only when row 0 is a header, one fewer, so that it covers the data rows alone.
                // With no row fields, rowFieldRows is 0 here.
                if (filterArray.RowCount != rowFieldRows && filterArray.RowCount != rowFieldRows - 1 ||
                    (!hasHeaders && filterArray.RowCount == rowFieldRows - 1 || filterArray.ColumnCount > 1))
                {
                    var result = new CellRange4(state.Options, true);
                    result.OnSetError(CalcError.Value);
                    return result;
                }
            }

            // These label lists stay empty unless headers are shown. rowHeaders.Count is later
            // used as a column position for the function and value labels.
            var rowHeaders = new List<CalcValue>();
            var colHeaders = new List<CalcValue>();
            var valueHeaders = new List<CalcValue>();

            if (showHeaders)
            {
                if (headerMode == 3)
                {
                    // Mode 3: the labels are the header-row cells of each range, one per column.
                    for (int i = 0; i < rowFieldColumns; i++) { rowHeaders.Add(rowCells[0, i]); }
                    for (int i = 0; i < colFieldColumns; i++) { colHeaders.Add(colCells[0, i]); }
                    for (int i = 0; i < valueColumns; i++) { valueHeaders.Add(valueCells[0, i]); }
                }
                else
                {
                    // Mode 2: each label is a localized prefix followed by a space and a 1-based
                    // column number, so the second row field gets the prefix plus " 2".
                    for (int i = 0; i < rowFieldColumns; i++)
                        rowHeaders.Add(new CalcValue { Text = LocalizedMessages.GetFuncGroupPivotByRowField((CultureInfo)state.Options.Culture) + " " + (i + 1).ToString() });
                    for (int i = 0; i < colFieldColumns; i++)
                        colHeaders.Add(new CalcValue { Text = LocalizedMessages.GetFuncGroupPivotByColumnField((CultureInfo)state.Options.Culture) + " " + (i + 1).ToString() });
                    for (int i = 0; i < valueColumns; i++)
                        valueHeaders.Add(new CalcValue { Text = LocalizedMessages.GetFuncGroupPivotByValue((CultureInfo)state.Options.Culture) + " " + (i + 1).ToString() });
                }
            }

            // filter stays null when no filter is given, and the grouping loop then keeps every
            // row.
            List<bool> filter = null;
            // totalRows is the longest range's row count. usedRows is one past the largest MaxRow
            // among the three areas, capped at totalRows. Rows from usedRows up to totalRows are
            // not visited one by one; they are counted as blank cells further down.
            int totalRows = Math.Max(Math.Max(colFieldRows, rowFieldRows), valueRows);
            int usedRows = Math.Min(totalRows, Math.Max(Math.Max(rowArea != null ? rowArea.MaxRow : 0, colArea != null ? colArea.MaxRow : 0),
                valueArea != null ? valueArea.MaxRow : 0) + 1);
            int hiddenRows = 0;

            if (filterArray != null)
            {
                bool anyVisible = false;
                CellGrid3 filterArea = filterArray.GetArea(0, PoolMode.None);
                filter = new List<bool>();

                // With headers and a short filter, a leading true is inserted so that filter
                // indexes line up with source row indexes, which include the header row.
                if (hasHeaders && filterArray.RowCount == rowFieldRows - 1)
                    filter.Add(true);

                for (int i = 0; i < filterArray.RowCount; i++)
                {
                    object filterValue = filterArea[i, 0].ToObject(state.Options.Scope);
                    // A number whose Convert.ToInt32 result is 1, or boolean true, keeps a row;
                    // any other value hides it.
                    bool visible = (filterValue is int || filterValue is double) && Convert.ToInt32(filterValue) == 1 || filterValue is bool && (bool)filterValue;
                    filter.Add(visible);
                    anyVisible |= visible;
                    // Hidden rows at or past usedRows are counted so they can be removed from the
                    // blank tail added later. Hidden rows before usedRows are simply skipped by
                    // the grouping loop.
                    if (!visible && filter.Count - 1 >= usedRows)
                        hiddenRows++;
                }
                // A filter that hides every row is an error, not an empty table.
                if (!anyVisible)
                {
                    var result = new CellRange4(state.Options, true);
                    result.OnSetError(CalcError.Value);
                    return result;
                }
            }

            // Roots have level 0 and each field adds one level, so a leaf's level equals the
            // number of fields on its axis. rowLevels and colLevels track the deepest level seen.
            // They start at 1, so a root on an axis without fields is never taken as a leaf.
            var rowRoot = new PivotNode(0);
            var colRoot = new PivotNode(0);
            int rowLevels = 1;
            int colLevels = 1;

            // groups maps a (row node, column node) pair to one CellGroup per value column.
            // groupKeys keeps first-seen order, so totals are built in source order.
            var groups = new Dictionary<Tuple<PivotNode, PivotNode>, List<CellGroup>>();
            var groupKeys = new List<Tuple<PivotNode, PivotNode>>();

            // Starting at 1 skips the header row. Each visible row walks both trees by its key
            // values, creating nodes as needed, and records its value cells under the leaf pair
            // reached.
            for (int dataRow = hasHeaders ? 1 : 0; dataRow < usedRows; dataRow++)
            {
                if (filter == null || filter[dataRow])
                {
                    PivotNode rowNode = rowRoot;
                    for (int j = 0; j < rowFieldColumns; j++)
                    {
                        rowNode = rowNode.GetOrAddChild(rowCells[dataRow, j], args);
                        rowLevels = Math.Max(rowLevels, rowNode.Level);
                    }
                    PivotNode colNode = colRoot;
                    for (int j = 0; j < colFieldColumns; j++)
                    {
                        colNode = colNode.GetOrAddChild(colCells[dataRow, j], args);
                        colLevels = Math.Max(colLevels, colNode.Level);
                    }

                    // Example, without headers: rows keyed (A,x), (A,y), (A,x) give two pairs, and
                    // the (A,x) groups collect source rows 0 and 2 in every value column.
                    if (!groups.TryGetValue(Tuple.Create(rowNode, colNode), out List<CellGroup> cellGroups))
                    {
                        cellGroups = new List<CellGroup>();
                        // One empty CellGroup per value column, all reading from valueCells.
                        for (int j = 0; j < valueColumns; j++)
                        {
                            cellGroups.Add(new CellGroup(valueCells));
                        }
                        var key = Tuple.Create(rowNode, colNode);
                        groupKeys.Add(key);
                        groups.Add(key, cellGroups);
                    }

                    for (int j = 0; j < valueColumns; j++)
                    {
                        // Only the coordinate (dataRow, j) is stored; the cell is read when the
                        // lambda range is built.
                        cellGroups[j].Add(dataRow, j);
                    }
                }
            }

            // The unvisited tail rows, minus the filtered ones, form one group whose key is empty
            // at every level. That group adds no coordinates, only an Offset of blank cells.
            // Example: totalRows 100, usedRows 10 and hiddenRows 5 add 85 blank cells to each
            // value column's group.
            if (totalRows - usedRows - hiddenRows > 0)
            {
                var emptyValue = default(CalcValue);
                PivotNode rowNode = rowRoot;
                for (int j = 0; j < rowFieldColumns; j++)
                {
                    rowNode = rowNode.GetOrAddChild(emptyValue, args);
                }
                PivotNode colNode = colRoot;
                for (int j = 0; j < colFieldColumns; j++)
                {
                    colNode = colNode.GetOrAddChild(emptyValue, args);
                }

                if (!groups.TryGetValue(Tuple.Create(rowNode, colNode), out List<CellGroup> restGroups))
                {
                    restGroups = new List<CellGroup>();
                    for (int j = 0; j < valueColumns; j++)
                    {
                        restGroups.Add(new CellGroup(valueCells));
                    }
                    var key = Tuple.Create(rowNode, colNode);
                    groupKeys.Add(key);
                    groups.Add(key, restGroups);
                }

                for (int j = 0; j < valueColumns; j++)
                {
                    restGroups[j].Offset += totalRows - usedRows - hiddenRows;
                }
            }

            // row_total_depth, read as rowDepth: omitted gives a grand total at the end; 0 hides
            // totals; 1 gives a grand total; 2 adds subtotals. Negative values place totals and
            // subtotals before their rows. Subtotals need a magnitude of at least 2, and none of
            // this applies without row fields.
            int rowDepth = rowTotalDepth != null ? (int)rowTotalDepth.ri(state) : 0;
            bool showRowTotals = rowFields != null && (Math.Abs(rowDepth) > 0 || rowTotalDepth == null);
            bool rowTotalsFirst = rowDepth < 0;
            bool showRowSubtotals = rowFields != null && !(Math.Abs(rowDepth) < 2);
            bool rowSubtotalsFirst = rowDepth < 0;

            int colDepth = colTotalDepth != null ? (int)colTotalDepth.ri(state) : 0;
            bool showColTotals = colFields != null && (Math.Abs(colDepth) > 0 || colTotalDepth == null);
            bool colTotalsFirst = colDepth < 0;
            bool showColSubtotals = colFields != null && !(Math.Abs(colDepth) < 2);
            bool colSubtotalsFirst = colDepth < 0;

            // A given depth must be a whole number from -2 to 2, and a depth cannot be given for
            // an axis without fields. This failure also sets the state error.
            if (IsInvalidOffset(rowTotalDepth, rowDepth, state) ||
                IsInvalidOffset(colTotalDepth, colDepth, state) ||
                (rowTotalDepth != null && rowFields == null || colTotalDepth != null && colFields == null))
            {
                var result = new CellRange4(state.Options, true);
                result.OnSetError(CalcError.Value);
                state.Error = CalcError.Value;
                return result;
            }
            // The number of result columns per column leaf: one per horizontal function, one for
            // vertical layout because functions stack in rows, and otherwise one per value column.
            int valuesPerColumn = horizontalFunctions | verticalFunctions ? (horizontalFunctions ? functionColumns : 1) : valueColumns;

            var rowQueue = new LinkedList<PivotNode>();
            rowQueue.AddFirst(rowRoot);

            // Add every group to the totals of all its ancestors
            var totals = new Dictionary<Tuple<PivotNode, PivotNode>, List<CellGroup>>();
            // Each leaf group's coordinates are merged by CellGroup.Add into every total it
            // belongs to. These are its column total, its row total and the grand total. They also
            // include each row ancestor paired with its column and with the column root, the
            // mirror pairs for column ancestors, and every pair of row and column ancestors.
            // visited stops one group from being added twice to the same total when two of these
            // pairs coincide, as happens when the column axis has no fields.
            foreach (var groupKey in groupKeys)
            {
                PivotNode rowNode = groupKey.Item1;
                PivotNode colNode = groupKey.Item2;
                List<CellGroup> source = groups[groupKey];
                var visited = new HashSet<Tuple<PivotNode, PivotNode>>();

                // A group on the column root is skipped here, because (rowRoot, colRoot) is the
                // grand total added below and would otherwise receive the group twice. The same
                // applies to the row root.
                if (colNode != colRoot)
                {
                    var target = GetOrCreateToDictionary(totals, rowRoot, colNode, valueColumns, valueCells);
                    for (int i = 0; i < valueColumns; i++)
                    {
                        target[i].Add(source[i]);
                    }
                }
                if (rowNode != rowRoot)
                {
                    var target = GetOrCreateToDictionary(totals, rowNode, colRoot, valueColumns, valueCells);
                    for (int i = 0; i < valueColumns; i++)
                    {
                        target[i].Add(source[i]);
                    }
                }
                // The grand total receives every group, including the blank-tail group and its
                // Offset.
                var grandTotal = GetOrCreateToDictionary(totals, rowRoot, colRoot, valueColumns, valueCells);
                for (int i = 0; i < valueColumns; i++)
                {
                    grandTotal[i].Add(source[i]);
                }

                // The limits go past the deepest level, but the Level test inside restricts each
                // loop to strict ancestors, from level 1 up to one above the leaf.
                int rowLimit = rowFieldColumns + valueColumns + 1;
                int colLimit = colFieldColumns + valueColumns + 1;
                for (int level = 1; level < rowLimit; level++)
                {
                    if (rowNode.Level > level)
                    {
                        // The Level check above meets FindAncestor's requirement that the level be
                        // at or below the node's own.
                        PivotNode ancestor = FindAncestor(level, rowNode);
                        if (ancestor != rowRoot)
                        {
                            if (!visited.Contains(Tuple.Create(ancestor, colNode)))
                            {
                                var target = GetOrCreateToDictionary(totals, ancestor, colNode, valueColumns, valueCells);
                                for (int i = 0; i < valueColumns; i++)
                                {
                                    target[i].Add(source[i]);
                                }
                                visited.Add(Tuple.Create(ancestor, colNode));
                            }
                            if (!visited.Contains(Tuple.Create(ancestor, colRoot)))
                            {
                                var target = GetOrCreateToDictionary(totals, ancestor, colRoot, valueColumns, valueCells);
                                for (int i = 0; i < valueColumns; i++)
                                {
                                    target[i].Add(source[i]);
                                }
                                visited.Add(Tuple.Create(ancestor, colRoot));
                            }
                        }
                    }
                }
                for (int level = 1; level < colLimit; level++)
                {
                    if (colNode.Level > level)
                    {
                        PivotNode ancestor = FindAncestor(level, colNode);
                        if (ancestor != colRoot)
                        {
                            if (!visited.Contains(Tuple.Create(rowNode, ancestor)))
                            {
                                var target = GetOrCreateToDictionary(totals, rowNode, ancestor, valueColumns, valueCells);
                                for (int i = 0; i < valueColumns; i++)
                                {
                                    target[i].Add(source[i]);
                                }
                                visited.Add(Tuple.Create(rowNode, ancestor));
                            }
                            if (!visited.Contains(Tuple.Create(rowRoot, ancestor)))
                            {
                                var target = GetOrCreateToDictionary(totals, rowRoot, ancestor, valueColumns, valueCells);
                                for (int i = 0; i < valueColumns; i++)
                                {
                                    target[i].Add(source[i]);
                                }
                                visited.Add(Tuple.Create(rowRoot, ancestor));
                            }
                        }
                    }
                }

                // Cross subtotals: each pair of strict row and column ancestors receives the
                // group. With rows region/city and columns year/quarter, for example, the (region,
                // year) total gets every leaf under both.
                for (int j = 1; j < rowLimit; j++)
                {
                    for (int k = 1; k < colLimit; k++)
                    {
                        if (rowNode.Level > j && colNode.Level > k)
                        {
                            PivotNode rowAncestor = FindAncestor(j, rowNode);
                            PivotNode colAncestor = FindAncestor(k, colNode);
                            if (rowAncestor != null && colAncestor != null &&
                                rowAncestor != rowRoot && colAncestor != colRoot &&
                                !visited.Contains(Tuple.Create(rowAncestor, colAncestor)))
                            {
                                var target = GetOrCreateToDictionary(totals, rowAncestor, colAncestor, valueColumns, valueCells);
                                for (int i = 0; i < valueColumns; i++)
                                {
                                    target[i].Add(source[i]);
                                }
                                visited.Add(Tuple.Create(rowAncestor, colAncestor));
                            }
                        }
                    }
                }
            }

            // Totals are merged into groups so the fill loop treats leaves and totals alike. A key
            // present in both, which is a leaf pair on an axis without fields, is replaced by its
            // total, and that total holds the same coordinates and Offset.
            foreach (var el in totals)
            {
                groups[el.Key] = el.Value;
            }

            // A value sort compares lambda results, so CollectSortValues evaluates the row-axis
            // totals before sorting. Field-only sorts compare key cells and need no results.
            int? rowSortField = null;
            if (rowSortFields.Count > 0)
            {
                rowSortField = rowSortFields.First();
                if (Math.Abs(rowSortField.Value) > rowFieldColumns)
                {
                    CollectSortValues(state, valueColumns, relativeMode, functions, horizontalFunctions,
                        rowRoot, colRoot, groups, true);
                }
            }

            int? colSortField = null;
            if (colSortFields.Count > 0)
            {
                colSortField = colSortFields.First();
                if (Math.Abs(colSortField.Value) > colFieldColumns)
                {
                    CollectSortValues(state, valueColumns, relativeMode, functions, horizontalFunctions,
                        rowRoot, colRoot, groups, false);
                }
            }

            // With a value index, the comparer reads Results at that index. Otherwise fieldCount
            // -1 and a null index make it compare keys only.
            if (rowSortField.HasValue && Math.Abs(rowSortField.Value) > rowFieldColumns)
            {
                rowRoot.Sort(new PivotNode.NodeComparer(rowSortFields, state.Options.Scope, rowFieldColumns, rowSortField));
            }
            else
            {
                rowRoot.Sort(new PivotNode.NodeComparer(rowSortFields, state.Options.Scope, -1, null));
            }

            if (colSortField.HasValue && Math.Abs(colSortField.Value) > colFieldColumns)
            {
                colRoot.Sort(new PivotNode.NodeComparer(colSortFields, state.Options.Scope, colFieldColumns, colSortField));
            }
            else
            {
                colRoot.Sort(new PivotNode.NodeComparer(colSortFields, state.Options.Scope, -1, null));
            }

            // Walks the sorted row tree in output order. depth is |rowDepth| - 1, so a depth of 2
            // gives subtotals for level-1 nodes.
            var rowLeaves = new List<PivotNode>();
            var rowOffsets = new Dictionary<PivotNode, int>();
            int rowOffset = 0;
            while (rowQueue.Count > 0)
            {
                var current = DequeueNode(rowQueue, showRowTotals, rowTotalsFirst,
                    Math.Abs(rowDepth) - 1, rowSubtotalsFirst);
                if (current == null)
                {
                    break;
                }

                // Output rows are nodes at the deepest level and marked total nodes. Unmarked
                // intermediate nodes come back from DequeueNode but add no row.
                if (current.Level == rowLevels || current.IsMarked)
                {
                    rowLeaves.Add(current);
                    rowOffsets.Add(current, rowOffset);
                    // Example: vertical layout with 3 functions gives the first three row leaves
                    // offsets 0, 3 and 6.
                    rowOffset += !horizontalFunctions ? functionRows : 1;
                }
            }

            var colQueue = new LinkedList<PivotNode>();
            colQueue.AddFirst(colRoot);
            var colLeaves = new List<PivotNode>();
            var colOffsets = new Dictionary<PivotNode, int>();
            int colOffset = 0;
            // Same walk for columns, with the column depth and placement.
            while (colQueue.Count > 0)
            {
                var current = DequeueNode(colQueue, showColTotals, colTotalsFirst,
                    Math.Abs(colDepth) - 1, colSubtotalsFirst);
                if (current == null)
                {
                    break;
                }

                if (current.Level == colLevels || current.IsMarked)
                {
                    colLeaves.Add(current);
                    colOffsets.Add(current, colOffset);
                    // Example: 2 value columns with a single lambda give column leaves offsets 0,
                    // 2 and 4.
                    colOffset += valuesPerColumn;
                }
            }

            // headerRows starts with one row per column field. Horizontal layout with values adds
            // a row for function names. Shown headers add more rows: the joined column-field
            // caption in row 0 and the field-header line at headerRows - 1.
            int headerRows = colFieldColumns + (!horizontalFunctions || values == null ? 0 : 1);
            if (showHeaders)
            {
                if (colFields != null)
                {
                    headerRows += !horizontalFunctions && verticalFunctions ? 1 : 2;
                }
                else if ((rowFields != null || horizontalFunctions) && (rowFields != null || values != null))
                {
                    headerRows += 1;
                }
            }
            // firstColumn is where results start. It comes after the row-label columns, plus a
            // function-label column in vertical layout with values, plus one more for value
            // headers when headers are shown.
            int firstColumn = rowFieldColumns + (!horizontalFunctions && verticalFunctions && values != null ? (showHeaders ? 2 : 1) : 0);

            // Counts lambdas whose Syntax equals the localized custom-lambda name. When there is
            // more than one, their labels below get a number appended, 1, 2 and so on, so they can
            // be told apart.
            int customCount = 0;
            if (horizontalFunctions)
            {
                if (!verticalFunctions)
                {
                    for (int j = 0; j < functionColumns; j++)
                    {
                        if ((functions[0, j].Lambda.Source as CalcFunctionBase).Syntax ==
                            LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture))
                        {
                            customCount++;
                        }
                    }
                }
            }
            else if (verticalFunctions)
            {
                for (int j = 0; j < functionRows; j++)
                {
                    if ((functions[j, 0].Lambda.Source as CalcFunctionBase).Syntax ==
                        LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture))
                    {
                        customCount++;
                    }
                }
            }

            // The grid has at least one data row and one result block even when there are no
            // leaves. Every cell starts as empty text, so label cells that are never written show
            // blank.
            int outputRows = headerRows + Math.Max(1, rowLeaves.Count) * (!horizontalFunctions && values != null ? functionRows : 1);
            int outputColumns = firstColumn + (values != null ? Math.Max(1, colLeaves.Count) * valuesPerColumn
                : colFields != null ? Math.Max(1, colLeaves.Count) : 0);
            var matrix = new CellGrid3(outputRows, outputColumns, new CalcValue { Text = "" }, ZOrderMode.Default, PoolMode.None);

            // Function names above the value columns
            if (horizontalFunctions)
            {
                // Names cycle through the function count across all column leaves. customIndex
                // restarts after the last custom lambda, so every leaf repeats the same numbering.
                int customIndex = 0;
                for (int i = 0; i < (values != null ? Math.Max(1, colLeaves.Count) * valuesPerColumn : 0); i++)
                {
                    if (functions.GetLength(0) == 1)
                    {
                        string name = (functions[0, i % functions.GetLength(1)].Lambda.Source as CalcFunctionBase).Syntax;
                        if (customCount > 1 && name == LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture))
                        {
                            customIndex++;
                            name = LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture) + customIndex.ToString();
                            if (customIndex == customCount)
                                customIndex = 0;
                        }
                        // Names go in the row just above the data, or one row higher when headers
                        // are shown, because the field-header line then takes the row just above.
                        matrix[headerRows - (showHeaders ? 2 : 1), rowFieldColumns + i] = new CalcValue { Text = name };
                    }
                    else
                    {
                        // A two-row function grid supplies its label from row 1 instead of the
                        // lambda's Syntax.
                        matrix[headerRows - (showHeaders ? 2 : 1), rowFieldColumns + i] = functions[1, i % functions.GetLength(1)];
                    }
                }
            }

            // Function names beside the value rows
            if (!horizontalFunctions && verticalFunctions && values != null)
            {
                // Writes function names down the first rows below the header, cycling through the
                // function rows. A two-column function grid supplies its labels from column 1. The
                // loop over row groups further down writes these labels again for each group.
                int customIndex = 0;
                for (int count = Math.Max(Math.Max(valuesPerColumn, valueHeaders.Count), functionRows), i = 0; i < count; i++)
                {
                    if (functions.GetLength(1) > 1)
                    {
                        matrix[headerRows + i, rowHeaders.Count] = functions[i % functions.GetLength(0), 1];
                    }
                    else
                    {
                        string name = (functions[i % functions.GetLength(0), 0].Lambda.Source as CalcFunctionBase).Syntax;
                        if (customCount > 1 && name == LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture))
                        {
                            customIndex++;
                            name = LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture) + customIndex.ToString();
                            if (customIndex == customCount)
                                customIndex = 0;
                        }
                        matrix[headerRows + i, rowHeaders.Count] = new CalcValue { Text = name };
                    }
                }
            }

            if (showHeaders)
            {
                for (int i = 0; i < rowHeaders.Count; i++)
                {
                    matrix[headerRows - 1, i] = rowHeaders[i];
                }

                // In vertical layout, value headers go beside each function row. Otherwise they go
                // above every result column, cycling through the value headers within each column
                // leaf.
                if (valueHeaders.Count > 0)
                {
                    if (!horizontalFunctions && verticalFunctions && values != null)
                    {
                        for (int count = Math.Max(valuesPerColumn, valueHeaders.Count), i = 0; i < count; i++)
                        {
                            matrix[headerRows + i, rowHeaders.Count + 1] = valueHeaders[i % valueHeaders.Count];
                        }
                    }
                    else if (!((colFields == null && !horizontalFunctions) && verticalFunctions))
                    {
                        for (int i = 0; i < Math.Max(1, colLeaves.Count) * valuesPerColumn; i++)
                        {
                            matrix[headerRows - 1, rowHeaders.Count + i] = valueHeaders[i % valueHeaders.Count];
                        }
                    }
                }

                if (colFields != null)
                {
                    // All column-field headers are joined with ", " into a single caption above
                    // the first result column. Text headers are read through GetText with the
                    // scope, and others through ToString.
                    string joined = string.Join(", ", colHeaders.Select(header =>
                        header.Kind != CellValueType2.Text ? header.ToString() : header.GetText(args.Scope)));
                    matrix[0, firstColumn] = new CalcValue { Text = joined };
                }
            }

            // Row labels
            for (int i = 0; i < rowLeaves.Count; i++)
            {
                PivotNode leaf = rowLeaves[i];
                // The root, which labels the grand-total row, gets a localized total label whose
                // wording differs when subtotals are shown.
                var totalLabel = new CalcValue
                {
                    Text = showRowSubtotals
                        ? LocalizedMessages.GetOutlineGrandTotalSum((CultureInfo)state.Sheet.Workbook.cu)
                        : LocalizedMessages.GetFuncGroupPivotByTotal((CultureInfo)state.Sheet.Workbook.cu)
                };
                // Example: with two row fields, a leaf's path is [A, x]. A level-1 subtotal's path
                // is [A], so the second label column stays blank. The root's path is the total
                // label alone.
                List<CalcValue> path = CollectPath(leaf, rowRoot, totalLabel);
                for (int j = 0; j < rowFieldColumns; j++)
                {
                    if (j < path.Count)
                    {
                        // In vertical layout the label repeats on each of the row group's function
                        // rows, so every result row is labelled.
                        if (!horizontalFunctions && values != null)
                        {
                            for (int k = 0; k < functionRows; k++)
                            {
                                matrix[headerRows + i * functionRows + k, j] = path[j];
                            }
                        }
                        else
                        {
                            matrix[headerRows + i, j] = path[j];
                        }
                    }
                }
            }

            // Value and function labels for each row group
            for (int i = 0; i < rowLeaves.Count; i++)
            {
                // Row groups start functionRows rows apart. With headers, the value header sits in
                // the column just left of firstColumn and the function label one further left.
                // Without headers, the function label takes that column.
                int top = i * functionRows + headerRows;
                int labelOffset = 1;
                if (!horizontalFunctions && verticalFunctions && values != null)
                {
                    if (showHeaders)
                    {
                        labelOffset = 2;
                        for (int j = 0; j < functionRows; j++)
                        {
                            matrix[top + j, firstColumn - labelOffset + 1] = valueHeaders[j % valueHeaders.Count];
                        }
                    }

                    // customIndex restarts for each row group, so every group is numbered the same
                    // way.
                    int customIndex = 0;
                    for (int j = 0; j < functionRows; j++)
                    {
                        if (functions.GetLength(1) > 1)
                        {
                            matrix[top + j, firstColumn - labelOffset] = functions[j, 1];
                        }
                        else
                        {
                            string name = (functions[j, 0].Lambda.Source as CalcFunctionBase).Syntax;
                            if (customCount > 1 && name == LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture))
                            {
                                customIndex++;
                                name = LocalizedMessages.GetFuncLambdaNameAsCustom((CultureInfo)state.Options.Culture) + customIndex.ToString();
                            }
                            matrix[top + j, firstColumn - labelOffset] = new CalcValue { Text = name };
                        }
                    }
                }
            }

            // Column labels
            for (int i = 0; i < colLeaves.Count; i++)
            {
                PivotNode leaf = colLeaves[i];
                var totalLabel = new CalcValue
                {
                    Text = showColSubtotals
                        ? LocalizedMessages.GetOutlineGrandTotalSum((CultureInfo)state.Sheet.Workbook.cu)
                        : LocalizedMessages.GetFuncGroupPivotByTotal((CultureInfo)state.Sheet.Workbook.cu)
                };
                // Each column leaf spans span result columns. Its path fills one row per column
                // field, moved down a row when the header caption is shown. For the root, only the
                // first row gets the total label.
                List<CalcValue> path = CollectPath(leaf, colRoot, totalLabel);
                for (int span = values != null ? valuesPerColumn : 1, k = 0; k < span; k++)
                {
                    if (colFieldColumns != 1)
                    {
                        for (int j = 0; j < colFieldColumns; j++)
                        {
                            if (j < path.Count)
                            {
                                matrix[j + (showHeaders ? 1 : 0), firstColumn + i * span + k] = path[j];
                            }
                        }
                    }
                    else
                    {
                        // With exactly one column field, the single key is written across the
                        // leaf's valuesPerColumn columns.
                        for (int j = 0; j < valuesPerColumn; j++)
                        {
                            matrix[showHeaders ? 1 : 0, firstColumn + i * valuesPerColumn + j] = path[0];
                        }
                    }
                }
            }

            // Fill table with values
            foreach (var entry in groups)
            {
                PivotNode rowNode = entry.Key.Item1;
                PivotNode colNode = entry.Key.Item2;
                // A group is drawn only when both of its nodes received an output offset, so pairs
                // whose nodes are not displayed are skipped. On an axis without fields, every node
                // is placed at offset 0.
                if (rowFields == null || rowOffsets.ContainsKey(rowNode))
                {
                    if (colFields == null || colOffsets.ContainsKey(colNode))
                    {
                        int top = headerRows + (rowOffsets.ContainsKey(rowNode) ? rowOffsets[rowNode] : 0);
                        int left = firstColumn + (colOffsets.ContainsKey(colNode) ? colOffsets[colNode] : 0);
                        int groupIndex = 0;
                        int functionIndex = 0;
                        foreach (CellGroup cellGroup in entry.Value)
                        {
                            CellGroup.GroupEntry[] items = cellGroup.GetItems().ToArray();
                            // The lambda receives a one-column range of the group's cells in
                            // source row order, followed by Offset blank cells. The grid keeps at
                            // least one cell, so an empty group still yields a range.
                            var cells = new CellGrid3(Math.Max(1, items.Length + cellGroup.Offset), 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                            int index = 0;
                            foreach (CellGroup.GroupEntry item in items)
                            {
                                cells[index++, 0] = item.GetCell();
                            }

                            var ranges = new List<RangeReference>();
                            var valueRange = new CellRange4(state.Options, true);
                            valueRange.OnSetArea(cells);
                            ranges.Add(valueRange);

                            // With one value column, every function is applied to it: down the
                            // rows for vertical layout, across the columns for horizontal. With
                            // several value columns, each value column gets one function, chosen
                            // by functionIndex modulo the function count. Example: one value
                            // column and three horizontal functions write cells at left+0, left+1
                            // and left+2. Two value columns and two vertical functions write rows
                            // top+0 and top+1.
                            for (int i = 0; i < (horizontalFunctions ? 1 : valueColumns == 1 ? functions.GetLength(0) : 1); i++)
                            {
                                for (int j = 0; j < (!horizontalFunctions ? 1 : valueColumns == 1 ? functions.GetLength(1) : 1); j++)
                                {
                                    int functionRow = horizontalFunctions ? 0 : (functionIndex + i) % functions.GetLength(0);
                                    int functionColumn = !horizontalFunctions ? 0 : (functionIndex + j) % functions.GetLength(1);

                                    valueRange.Prepare();
                                    // The same lambda operand serves every group. Its arguments
                                    // are set with SetArray before each evaluation, and its
                                    // ArgumentStack is cleared afterwards so the next group starts
                                    // with no arguments left over.
                                    Operand lambda = functions[functionRow, functionColumn].Lambda;
                                    var lambdaArgs = new List<RangeReference>(ranges);

                                    int extra = 0;
                                    // When the lambda reports position 1 as required and position
                                    // 2 as optional, it gets a second range. That range holds the
                                    // cells of the comparison group chosen by relative_to for the
                                    // same value column, padded by that group's blank Offset.
                                    if (!lambda.IsOptionalAt(1) && lambda.IsOptionalAt(2))
                                    {
                                        CellGroup.GroupEntry[] relativeItems = Transform(relativeMode, rowRoot, colRoot, groups,
                                            rowNode, colNode, groupIndex, ref extra);
                                        var relativeCells = new CellGrid3(Math.Max(1, relativeItems.Length + extra), 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                                        int k = 0;
                                        foreach (var relativeItem in relativeItems)
                                        {
                                            relativeCells[k++, 0] = relativeItem.GetCell();
                                        }
                                        var relativeRange = new CellRange4(state.Options, true);
                                        relativeRange.OnSetArea(relativeCells);
                                        lambdaArgs.Add(relativeRange);
                                    }

                                    lambda.SetArray(lambdaArgs);
                                    CalcValue value = lambda.ToCellValue(state);

                                    // An error from the lambda becomes an error value in that one
                                    // cell, and state.Push() is then called.
                                    if (state.Error != CalcError.None)
                                    {
                                        matrix[top + functionRow, left + functionColumn] = new CalcValue { Error = state.Error };
                                        state.Push();
                                    }
                                    else
                                    {
                                        matrix[top + functionRow, left + functionColumn] = value;
                                    }

                                    lambda.ArgumentStack.Clear();
                                }
                            }
                            functionIndex++;
                            groupIndex++;
                            // Only the plain layout with several value columns moves each value
                            // column one result column to the right. Horizontal functions are
                            // placed by functionColumn instead.
                            left += valuesPerColumn <= 1 || horizontalFunctions ? 0 : 1;
                        }
                    }
                }
            }

            var output = new CellRange4(state.Options, true);
            output.OnSetArea(matrix);
            return output;
        }

        /// <summary>
        /// True only when a depth argument was given and either it differs from the value ri
        /// returns or it lies outside -2 to 2. An omitted argument is never invalid.
        /// </summary>
        public static bool IsInvalidOffset(RangeReference totalDepth, int depth, ICalcState state)
        {
            var guard = totalDepth != null;
            var isNotTrue = totalDepth != null && depth != totalDepth.ri(state);
            var ControlIfTotaldepth1InRange = depth < -2 || depth > 2;
            return guard && (isNotTrue || ControlIfTotaldepth1InRange);
        }

        /// <summary>
        /// Evaluates the lambdas for groups that span the whole other axis: the column root when
        /// sorting rows, the row root when sorting columns. Each evaluation appends a single-value
        /// range to that node's Results, in the fill loop's value-column and function order, so
        /// Results positions line up with result columns. Errors are stored as error ranges, which
        /// the comparer orders after other values.
        /// </summary>
        private static void CollectSortValues(ICalcState state, int valueColumns, int relativeMode, CellGrid3 functions,
            bool horizontalFunctions, PivotNode rowRoot, PivotNode colRoot,
            Dictionary<Tuple<PivotNode, PivotNode>, List<CellGroup>> groups, bool forRows)
        {
            foreach (var entry in groups)
            {
                PivotNode rowNode = entry.Key.Item1;
                PivotNode colNode = entry.Key.Item2;

                // Example when sorting rows: keys (A, colRoot) and (rowRoot, colRoot) are
                // evaluated, while (A, x) is skipped.
                if (forRows ? colNode != colRoot : rowNode != rowRoot)
                {
                    continue;
                }

                int groupIndex = 0;
                int functionIndex = 0;
                foreach (CellGroup cellGroup in entry.Value)
                {
                    CellGroup.GroupEntry[] items = cellGroup.GetItems().ToArray();
                    // Same range construction as the fill loop, including the blank Offset cells,
                    // so each sort key is computed from the same input range as the shown result.
                    var cells = new CellGrid3(Math.Max(1, items.Length + cellGroup.Offset), 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                    int index = 0;
                    foreach (CellGroup.GroupEntry item in items)
                    {
                        cells[index++, 0] = item.GetCell();
                    }
                    var ranges = new List<RangeReference>();
                    var valueRange = new CellRange4(state.Options, true);
                    valueRange.OnSetArea(cells);
                    ranges.Add(valueRange);

                    for (int i = 0; i < (horizontalFunctions ? 1 : valueColumns == 1 ? functions.GetLength(0) : 1); i++)
                    {
                        for (int j = 0; j < (!horizontalFunctions ? 1 : valueColumns == 1 ? functions.GetLength(1) : 1); j++)
                        {
                            int functionRow = horizontalFunctions ? 0 : (functionIndex + i) % functions.GetLength(0);
                            int functionColumn = !horizontalFunctions ? 0 : (functionIndex + j) % functions.GetLength(1);
                            var lambdaArgs = new List<RangeReference>(ranges);
                            valueRange.Prepare();
                            Operand lambda = functions[functionRow, functionColumn].Lambda;
                            int extra = 0;
                            if (!lambda.IsOptionalAt(1) && lambda.IsOptionalAt(2))
                            {
                                CellGroup.GroupEntry[] relativeItems = Transform(relativeMode, rowRoot, colRoot, groups,
                                    rowNode, colNode, groupIndex, ref extra);
                                var relativeCells = new CellGrid3(Math.Max(1, relativeItems.Length + extra), 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                                int k = 0;
                                foreach (var relativeItem in relativeItems)
                                {
                                    relativeCells[k++, 0] = relativeItem.GetCell();
                                }
                                var relativeRange = new CellRange4(state.Options, true);
                                relativeRange.OnSetArea(relativeCells);
                                lambdaArgs.Add(relativeRange);
                            }

                            lambda.SetArray(lambdaArgs);
                            CalcValue value = lambda.ToCellValue(state);
                            if (state.Error != CalcError.None)
                            {
                                var copy = new CellRange4(state.Options, true);
                                copy.OnSetError(state.Error);
                                if (forRows)
                                {
                                    rowNode.Results.Add(copy);
                                }
                                else
                                {
                                    colNode.Results.Add(copy);
                                }
                                state.Push();
                            }
                            else
                            {
                                var asIml = new CellRange4(state.Options, true);
                                asIml.OnSetValue(value);
                                if (forRows)
                                {
                                    rowNode.Results.Add(asIml);
                                }
                                else
                                {
                                    colNode.Results.Add(asIml);
                                }
                            }
                            lambda.ArgumentStack.Clear();
                        }
                    }
                    functionIndex++;
                    groupIndex++;
                }
            }
        }

        /// <summary>
        /// Returns the cells of the comparison group for value column m, chosen by option, and adds
        /// that group's blank Offset to margine. Option 0 is the current column's total over all
        /// rows. Option 1 is the current row's total over all columns. Option 2 is the grand total.
        /// Option 3 is the current row over the column node and its siblings under the same parent.
        /// Option 4 is the current column over the row node and its siblings.
        /// </summary>
        private static CellGroup.GroupEntry[] Transform(int option, PivotNode rowRoot,
            PivotNode colRoot, Dictionary<Tuple<PivotNode, PivotNode>,
            List<CellGroup>> part1, PivotNode rowNode,
            PivotNode colNode, int m, ref int margine)
        {
            CellGroup.GroupEntry[] transformValue = null;
            PivotNode temp1 = rowRoot;
            PivotNode temp2 = colNode;
            // Option 0 is handled by this separate if. The chain below covers 1 to 4 and leaves
            // option 0's result untouched.
            if (option == 0)
            {
                // Every case indexes part1 directly, so the key it looks up must already exist
                // from grouping or totals.
                transformValue = part1[Tuple.Create(temp1, temp2)][m].GetItems().ToArray();
                margine += part1[Tuple.Create(temp1, temp2)][m].Offset;
            }
            if (option == 1)
            {
                temp1 = rowNode;
                temp2 = colRoot;
                transformValue = part1[Tuple.Create(temp1, temp2)][m].GetItems().ToArray();
                margine += part1[Tuple.Create(temp1, temp2)][m].Offset;
            }
            else if (option == 2)
            {
                temp1 = rowRoot;
                temp2 = colRoot;
                transformValue = part1[Tuple.Create(temp1, temp2)][m].GetItems().ToArray();
                margine += part1[Tuple.Create(temp1, temp2)][m].Offset;
            }
            else if (option == 3)
            {
                temp1 = rowNode;
                var arr = new List<CellGroup.GroupEntry>();
                if (colNode != colRoot)
                {
                    // Sibling pairs with no entry are skipped. Each group's items are already in
                    // row order, and they are concatenated in sibling order without a further
                    // sort.
                    foreach (var jl in colNode.Parent.Children)
                    {
                        var tuple = Tuple.Create(temp1, jl);
                        if (part1.ContainsKey(tuple))
                        {
                            arr.AddRange(part1[tuple][m].GetItems());
                            margine += part1[tuple][m].Offset;
                        }
                    }
                }
                else
                {
                    // At the column root, option 3 falls back to the row's own total across
                    // columns.
                    arr.AddRange(part1[Tuple.Create(temp1, colRoot)][m].GetItems());
                    margine += part1[Tuple.Create(temp1, colRoot)][m].Offset;
                }
                transformValue = arr.ToArray();
            }
            else if (option == 4)
            {
                temp2 = colNode;
                var arr = new List<CellGroup.GroupEntry>();
                if (rowNode != rowRoot)
                {
                    foreach (var jl in rowNode.Parent.Children)
                    {
                        var tuple = Tuple.Create(jl, temp2);
                        if (part1.ContainsKey(tuple))
                        {
                            arr.AddRange(part1[tuple][m].GetItems());
                            margine += part1[tuple][m].Offset;
                        }
                    }
                }
                else
                {
                    // At the row root, option 4 falls back to the column's own total across rows.
                    arr.AddRange(part1[Tuple.Create(rowRoot, temp2)][m].GetItems());
                    margine += part1[Tuple.Create(rowRoot, temp2)][m].Offset;
                }

                transformValue = arr.ToArray();
            }
            return transformValue;
        }

        /// <summary>
        /// Returns the CellGroup list for a key. On first use it creates count2 empty groups bound
        /// to aArr, so later Add calls can merge into them.
        /// </summary>
        private static List<CellGroup> GetOrCreateToDictionary(Dictionary<Tuple<PivotNode, PivotNode>, List<CellGroup>> table, PivotNode rowNode,
            PivotNode colNode, int count2, CellRange3 aArr)
        {
            if (!table.TryGetValue(Tuple.Create(rowNode, colNode), out List<CellGroup> resultTable))
            {
                resultTable = new List<CellGroup>();
                for (int i = 0; i < count2; i++)
                {
                    resultTable.Add(new CellGroup(aArr));
                }
                table.Add(Tuple.Create(rowNode, colNode), resultTable);
            }

            return resultTable;
        }

        /// <summary>
        /// Walks Parent links up to the node at the given level. It requires level to be at or
        /// below node.Level, and every caller checks node.Level &gt; level first.
        /// </summary>
        public static PivotNode FindAncestor(int level, PivotNode node)
        {
            while (node.Level != level)
            {
                node = node.Parent;
            }
            return node;
        }

        /// <summary>
        /// Returns the key cells from level 1 down to node. The root maps to a single rootLabel.
        /// Example: C under B under A gives [A, B, C].
        /// </summary>
        public static List<CalcValue> CollectPath(PivotNode node, PivotNode root, CalcValue rootLabel)
        {
            if (node == root)
            {
                return new List<CalcValue>() { rootLabel };
            }

            var aList = new List<CalcValue>();
            while (node != root)
            {
                aList.Add(node.Cell);
                node = node.Parent;
            }
            aList.Reverse();
            return aList;
        }

        /// <summary>
        /// Pops the next node of a depth-first walk that uses a LinkedList as a stack. A node whose
        /// total goes after its children is marked and pushed back beneath them, and the walk moves
        /// on, so it surfaces later. A node whose total goes first is marked and returned at once,
        /// ahead of its children. Totals apply to subtotals at level up to depth and to the level-0
        /// grand total. A marked node popped again is returned as it is.
        /// </summary>
        public static PivotNode DequeueNode(LinkedList<PivotNode> elems, bool showTotals,
            bool totalsFirst, int depth, bool subtotalsFirst)
        {
            if (elems.Count > 0)
            {
                var node = elems.First.Value;
                elems.RemoveFirst();

                if (node.IsMarked)
                {
                    return node;
                }

                if ((depth > 0 && !subtotalsFirst && node.Level <= depth) ||
                    (showTotals && !totalsFirst && node.Level == 0))
                {
                    node.IsMarked = true;
                    elems.AddFirst(node);
                }

                // Children are pushed in reverse so the first child is popped next, which keeps
                // the sorted order.
                for (int i = node.Children.Count - 1; i >= 0; i--)
                {
                    elems.AddFirst(node.Children[i]);
                }

                if ((depth > 0 && subtotalsFirst && node.Level <= depth) ||
                    (showTotals && totalsFirst && node.Level == 0))
                {
                    node.IsMarked = true;
                }

                // The node was re-queued behind its children, so the walk continues with the
                // recursive call instead of returning it now.
                if ((depth > 0 && !subtotalsFirst && node.Level <= depth) ||
                   (showTotals && !totalsFirst && node.Level == 0))
                {
                    return DequeueNode(elems, showTotals, totalsFirst, depth, subtotalsFirst);
                }

                return node;
            }
            return null;
        }

        /// <summary>
        /// Holds coordinates into a shared cell range rather than copies of cells, plus Offset, a
        /// count of extra blank cells the lambda should see. Merging appends both coordinates and
        /// Offsets. GetItems sorts the pairs and caches the resulting entries until the next Add.
        /// </summary>
        public class CellGroup
        {
            private CellRange3 asArr;
            private List<GroupEntry> table;
            private int margine;
            public int Offset
            {
                get { return margine; }
                set { margine = value; }
            }
            private List<(int i, int j)> tableAsPairs = new List<(int i, int j)>();

            public CellGroup(CellRange3 asArr)
            {
                this.asArr = asArr;
            }

            public void Add(int i, int j)
            {
                tableAsPairs.Add((i, j));
                // Any Add drops the cached list, so the next GetItems sorts again.
                table = null;
            }

            public void Add(CellGroup value)
            {
                tableAsPairs.AddRange(value.tableAsPairs);
                // Offsets add up, so a total over several groups keeps all of their blank cells.
                Offset += value.Offset;
                table = null;
            }

            public List<GroupEntry> GetItems()
            {
                if (table == null)
                {
                    // Tuples sort by row index, then by column, so merged totals list cells in
                    // source row order. Example: pairs (5,0) and (2,0) come back as rows 2 and 5.
                    tableAsPairs.Sort();
                    table = new List<GroupEntry>();
                    foreach (var _elem in tableAsPairs)
                    {
                        var element = new GroupEntry(this, _elem.i, _elem.j);
                        table.Add(element);
                    }
                }

                return table;
            }

            public class GroupEntry
            {
                private int row;
                private int col;
                private CellGroup _tuple;
                public GroupEntry(CellGroup tuple, int i, int j)
                {
                    row = i;
                    col = j;
                    _tuple = tuple;
                }
                /// <summary>
                /// Reads the cell from the owning group's range at call time, not when the entry is
                /// created.
                /// </summary>
                public CalcValue GetCell() { return _tuple.asArr[row, col]; }
            }
        }

        /// <summary>
        /// A node of a key tree, where each child holds one distinct key for the next field level.
        /// Children keep first-seen order until Sort. IsMarked flags a total or subtotal row during
        /// the DequeueNode walk.
        /// </summary>
        public class PivotNode
        {
            /// <summary>
            /// 0 for a root; a child gets its parent's level plus one.
            /// </summary>
            public int Level { get; private set; }
            public IReadOnlyList<PivotNode> Children { get { return iChild; } }
            public PivotNode Parent { get; set; }
            public CalcValue Cell;
            private bool isMarked;
            public bool IsMarked { get { return isMarked; } set { isMarked = value; } }

            public PivotNode(int level)
            {
                Level = level;
            }

            /// <summary>
            /// Text keys are rebuilt through GetText with the context scope before lookup, while
            /// other kinds are used as they come. The dictionary is keyed by object, so matching
            /// uses the boxed value's Equals and GetHashCode.
            /// </summary>
            public PivotNode GetOrAddChild(CalcValue a, IEvaluationContext b)
            {
                if (a.Kind == CellValueType2.Text)
                {
                    a = new CalcValue { Text = a.GetText(b.Scope) };
                }

                // A new child gets Level + 1 and a Parent link, which FindAncestor and CollectPath
                // walk up.
                if (!dictionarAs.TryGetValue(a, out PivotNode hymCh))
                {
                    hymCh = new PivotNode(Level + 1);
                    hymCh.Parent = this;
                    hymCh.Cell = a;
                    dictionarAs.Add(a, hymCh);
                    iChild.Add(hymCh);
                }

                return hymCh;
            }

            private List<PivotNode> iChild = new List<PivotNode>();
            private Dictionary<object, PivotNode> dictionarAs = new Dictionary<object, PivotNode>();
            /// <summary>
            /// Filled only by CollectSortValues. NodeComparer reads it at the value sort's
            /// position.
            /// </summary>
            public List<RangeReference> Results = new List<RangeReference>();

            /// <summary>
            /// Sorts each child's subtree and then the child list itself, with one comparer for
            /// every level. The comparer reverses key order depending on each node's Level.
            /// </summary>
            public void Sort(NodeComparer a0)
            {
                foreach (var elem in iChild)
                {
                    elem.Sort(a0);
                }

                iChild.Sort(a0);
            }

            /// <summary>
            /// Created once per axis in Evaluate2 and applied by PivotNode.Sort to every sibling
            /// list.
            /// </summary>
            public class NodeComparer : Comparer<PivotNode>
            {
                private HashSet<int> reversedLevels;
                private IIndexedValues indexedValues;
                private int fieldCount;
                private int? valueSortIndex;
                private ValueComparer valueComparer;
                public NodeComparer(HashSet<int> asInt, IIndexedValues scope, int h0 = -1, int? fA = null)
                {
                    reversedLevels = asInt;
                    indexedValues = scope;
                    fieldCount = h0;
                    valueSortIndex = fA;
                    valueComparer = new ValueComparer(scope);
                }

                /// <summary>
                /// Empty keys always sort after non-empty ones when values tie or no value sort is
                /// set. With a value sort (valueSortIndex set), Results[|valueSortIndex| - fieldCount - 1]
                /// is compared; for 2 row fields and valueSortIndex = -3, index 0 is used, descending. Ties
                /// between keys fall back to key order, reversed when the negated node level is in
                /// the sort set.
                /// </summary>
                public override int Compare(PivotNode smallChild, PivotNode greaterChild)
                {
                    if (smallChild.Cell.Kind == CellValueType2.Empty)
                    {
                        if (greaterChild.Cell.Kind == CellValueType2.Empty)
                        {
                            if (valueSortIndex != null)
                            {
                                return valueComparer.Compare(smallChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1],
                                    greaterChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1]) *
                                    (valueSortIndex.Value < 0 ? -1 : 1);
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            if (valueSortIndex != null)
                            {
                                var order = valueComparer.Compare(smallChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1],
                                    greaterChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1]) *
                                    (valueSortIndex.Value < 0 ? -1 : 1);
                                if (order == 0)
                                {
                                    return 1;
                                }
                                else
                                {
                                    return order;
                                }
                            }
                            else
                            {
                                return 1;
                            }
                        }
                    }
                    else if (greaterChild.Cell.Kind == CellValueType2.Empty)
                    {
                        if (valueSortIndex != null)
                        {
                            var order = valueComparer.Compare(smallChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1],
                                greaterChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1]) *
                                (valueSortIndex.Value < 0 ? -1 : 1);
                            if (order == 0)
                            {
                                return -1;
                            }
                            else
                            {
                                return order;
                            }
                        }
                        else
                        {
                            return -1;
                        }
                    }
                    else
                    {
                        var _initStat = CalcError.None;
                        if (valueSortIndex != null)
                        {
                            var order = valueComparer.Compare(smallChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1],
                                greaterChild.Results[Math.Abs(valueSortIndex.Value) - fieldCount - 1]) *
                                (valueSortIndex.Value < 0 ? -1 : 1);
                            // Equal results fall back to key order, so ties are ordered by key.
                            if (order == 0)
                            {
                                return CellValueComparer.CompareValues(ref _initStat, indexedValues, smallChild.Cell, greaterChild.Cell, false) *
                                    (reversedLevels.Contains(-smallChild.Level) ? -1 : 1);
                            }
                            else
                            {
                                return order;
                            }
                        }
                        else
                        {
                            return CellValueComparer.CompareValues(ref _initStat, indexedValues, smallChild.Cell, greaterChild.Cell, false) *
                                (reversedLevels.Contains(-smallChild.Level) ? -1 : 1);
                        }
                    }
                }
            }

            /// <summary>
            /// Orders single-value result ranges. Errors come after all other values and are
            /// ordered among themselves by error code. Empty values come after non-empty ones.
            /// Anything else is ordered by CompareValues on cell (0,0). Inside PivotNode this
            /// nested class hides the library type of the same name, which is reached through the
            /// CellValueComparer alias.
            /// </summary>
            public class ValueComparer : Comparer<RangeReference>
            {
                private IIndexedValues indexedValues;
                public ValueComparer(IIndexedValues scope)
                {
                    indexedValues = scope;
                }

                public override int Compare(RangeReference p, RangeReference p0)
                {
                    if (p.ValueType == CellValueType2.Error)
                    {
                        if (p0.ValueType == CellValueType2.Error)
                        {
                            if (p.ErrorValue != p0.ErrorValue)
                            {
                                // Two errors are ordered by their ErrorValue codes.
                                return p.ErrorValue < p0.ErrorValue ? -1 : 1;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                        else
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        if (p0.ValueType == CellValueType2.Error)
                        {
                            return -1;
                        }
                        else
                        {
                            if (p.ValueType == CellValueType2.Empty)
                            {
                                if (p0.ValueType == CellValueType2.Empty)
                                {
                                    return 0;
                                }
                                else
                                {
                                    return 1;
                                }
                            }
                            else
                            {
                                if (p0.ValueType == CellValueType2.Empty)
                                {
                                    return -1;
                                }
                                else
                                {
                                    var _initStat = CalcError.None;
                                    return CellValueComparer.CompareValues(ref _initStat, indexedValues, p.GetCell(0, 0), p0.GetCell(0, 0), false);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Pairs a list of values with a sort sign for each position.
            /// </summary>
            public class SortedValues
            {
                private List<RangeReference> values = new List<RangeReference>();
                private List<int> orders = new List<int>();
                public SortedValues() { }
                public void Add(RangeReference value, int sortOrder)
                {
                    values.Add(value);
                    orders.Add(sortOrder);
                }

                public class SortedValuesComparer : Comparer<SortedValues>
                {
                    private IIndexedValues indexedValues;
                    public SortedValuesComparer(IIndexedValues scope) { indexedValues = scope; }
                    /// <summary>
                    /// Compares position by position and returns the first nonzero difference,
                    /// negated when x's sign at that position is not positive. Later positions are
                    /// compared only on ties.
                    /// </summary>
                    public override int Compare(SortedValues x, SortedValues y)
                    {
                        for (int i = 0; i < x.values.Count; i++)
                        {
                            int order = RecursiveCompare(x.values[i], y.values[i]);
                            if (order != 0)
                            {
                                return order * (x.orders[i] > 0 ? 1 : -1);
                            }
                        }
                        return 0;
                    }

                    /// <summary>
                    /// The same ordering as PivotNode.ValueComparer: errors last and ordered by
                    /// code, empty values after non-empty ones, otherwise CompareValues on cell
                    /// (0,0).
                    /// </summary>
                    private int RecursiveCompare(RangeReference px, RangeReference py)
                    {
                        if (px.ValueType == CellValueType2.Error)
                        {
                            if (py.ValueType == CellValueType2.Error)
                            {
                                // Both are errors, compare their error codes
                                if (px.ErrorValue != py.ErrorValue)
                                {
                                    return px.ErrorValue < py.ErrorValue ? -1 : 1;
                                }
                                else
                                {
                                    return 0;
                                }
                            }
                            else
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (py.ValueType == CellValueType2.Error)
                            {
                                return -1;
                            }
                            else
                            {
                                if (px.ValueType == CellValueType2.Empty)
                                {
                                    if (py.ValueType == CellValueType2.Empty)
                                    {
                                        return 0;
                                    }
                                    else
                                    {
                                        return 1;
                                    }
                                }
                                else
                                {
                                    if (py.ValueType == CellValueType2.Empty)
                                    {
                                        return -1;
                                    }
                                    else
                                    {
                                        var _initStat = CalcError.None;
                                        return CellValueComparer.CompareValues(ref _initStat, indexedValues, px.GetCell(0, 0), py.GetCell(0, 0), false);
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
