/*
 * Evaluates GROUPBY by grouping the rows of a value range on the key columns of another range. One
 * or more lambdas aggregate each group, and the answer is a spilled grid with optional header,
 * function-label and total rows. Evaluate2 first validates the eight arguments and works out
 * whether the lambdas form a row, a column or a single cell. It then builds a PivotNode tree from
 * the keys, collects row indices per value column in CellGroups and merges them into each
 * ancestor. Lambda results go into each node's Results list, and the tree is sorted and walked
 * with PivotByFunction helpers before the chosen nodes are written out.
 */
#nullable disable

#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GrapeCity.Documents.Excel.Resources;
using PivotNode = GrapeCity.Documents.Excel.Functions.PivotByFunction.PivotNode;
using CellGroup = GrapeCity.Documents.Excel.Functions.PivotByFunction.CellGroup;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// Shares its tree node and cell-group types with PivotByFunction; all the work is done in
    /// Evaluate2 and the two helpers at the end.
    /// </summary>
    internal class GroupByFunction : ValueFunction
    {
        /// <summary>
        /// Registers the name GROUPBY with eight Value parameters; Evaluate2 treats any argument
        /// that GetValue returns as null as omitted and supplies a default or an error for it.
        /// </summary>
        public GroupByFunction() : base(new string[] { "GROUPBY" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value),
                                            new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value)});
            AcceptsBlanks = true;
        }

        /// <summary>
        /// Arguments by index: 0 keys, 1 values, 2 lambda or lambda grid, 3 header mode, 4 total
        /// depth, 5 sort indices, 6 filter column, 7 relationship mode. Most validation failures
        /// return a one-cell #VALUE! range, and every return is a new CellRange4.
        /// </summary>
        public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
        {
            RangeReference arr = args.GetValue(context, 0);
            RangeReference fieldNames = args.GetValue(context, 1);
            RangeReference fieldHeaders = args.GetValue(context, 3);
            RangeReference totalDepth = args.GetValue(context, 4);
            RangeReference sortOrder = args.GetValue(context, 5);
            RangeReference fieldsSort = args.GetValue(context, 6);
            RangeReference fieldRelationship = args.GetValue(context, 7);
            // Mode 1 selects table mode, the g1 path further down; 0 or omitted keeps the
            // hierarchical order from DequeueNode. Convert.ToInt32 rounds, so 0.6 counts as 1 and
            // 1.4 passes the range check below.
            bool fieldRelationshipArray = fieldRelationship == null ? false : Convert.ToInt32(fieldRelationship.EvaluateNumber(context)) == 1;
            if (fieldRelationship != null)
            {
                if (Convert.ToInt32(fieldRelationship.EvaluateNumber(context)) > 1 || Convert.ToInt32(fieldRelationship.EvaluateNumber(context)) < 0)
                {
                    return CreateValueError(context);
                }
            }

            // Either keys or values may be omitted, but not both, because each supplies the row
            // count for the other.
            if (arr == null && fieldNames == null)
            {
                return CreateValueError(context);
            }

            bool defaultDataRow = false;
            // With no keys, a blank one-column grid of the values' height stands in so the height
            // check passes. colCountOfArr is then 0, so every row lands on the root and only one
            // node row is produced.
            if (arr == null)
            {
                defaultDataRow = true;
                arr = new CellRange4(context.Options, true);
                arr.OnSetArea(new CellGrid3(fieldNames.RowCount, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None));
            }

            bool fieldNameArray = false;
            // With no values, a blank one-column grid of the keys' height stands in;
            // fieldNameArray then suppresses value columns and function rows in the layout.
            if (fieldNames == null)
            {
                fieldNameArray = true;
                fieldNames = new CellRange4(context.Options, true);
                fieldNames.OnSetArea(new CellGrid3(arr.RowCount, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None));
            }

            if (arr == null || arr.AreaCount > 1 || fieldNames == null || fieldNames.AreaCount > 1)
            {
                return CreateValueError(context);
            }

            int rowCountOfArr = arr.RowCount;
            int colCountOfArr = defaultDataRow ? 0 : arr.ColumnCount;
            int rowCountOfFieldNames = fieldNames.RowCount;
            int colCountOfFieldNames = fieldNames.ColumnCount;
            // Keys and values are paired row by row, so a 5-row key range with a 4-row value range
            // gives #VALUE!.
            if (rowCountOfArr != rowCountOfFieldNames)
            {
                return CreateValueError(context);
            }

            RangeReference dataRange = args.GetValue(context, 2);
            if (dataRange == null)
            {
                return CreateValueError(context);
            }

            // Total depth is truncated to an int and is 0 when omitted; the flags below split its
            // sign and size for PivotByFunction.DequeueNode and the root placement in table mode.
            int functionValue = totalDepth == null ? 0 : (int)totalDepth.EvaluateNumber(context);

            // True for any nonzero depth and also when the argument is omitted; only an explicit 0
            // clears it. In table mode it decides whether the root's grand-total row is emitted at
            // all.
            bool totalDepthWithSign = Math.Abs(functionValue) >= 1 || totalDepth == null;

            // A negative depth puts the root row before the groups in table mode; a positive one
            // puts it after them.
            bool totalDepthWithNegativeSign = functionValue < 0;

            // A depth of 2 or more asks for rows below the grand total, and it never applies when
            // values were omitted.
            bool totalDepthWithRow = fieldNameArray ? false : !(Math.Abs(functionValue) < 2);

            bool totalDepthWithNegativeValue = functionValue < 0;

            // Table mode cannot be combined with a depth of 2 or more. A fractional depth fails
            // because the truncated int no longer equals the evaluated number: 1.5 becomes 1.
            if ((fieldRelationshipArray && totalDepthWithRow) || (totalDepth != null && functionValue != totalDepth.EvaluateNumber(context)))
            {
                return CreateValueError(context);
            }

            CellGrid3 dataRangeValue = null;
            // IsSingleCell is set for an argument of more than one cell (an array of lambdas),
            // which is kept whole. A single lambda is put in a one-cell grid.
            if (dataRange.IsSingleCell)
            {
                // The grid's dimensions, not the cell kinds, feed the shape tests that follow.
                dataRangeValue = dataRange.GetArea(0, PoolMode.None);
            }
            else
            {
                // A single lambda gives 1 for both numOfFunctions and numOfAggFunctions.
                dataRangeValue = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                dataRangeValue[0, 0] = dataRange.GetCell(0, 0);
                // When the reference is not whole, the context error is set to #VALUE! unless one
                // is already recorded, and an empty range is returned instead of an error cell.
                if (!dataRange.IsWhole)
                {
                    RangeReference data1 = new CellRange4(context.Options, true);
                    if (context.Error == CalcError.None)
                    {
                        context.Error = CalcError.Value;
                    }

                    return data1;
                }

                // The evaluation loop gives each lambda either one argument (group values) or two
                // (group and total values); a lambda that fits neither form is rejected here.
                if (!dataRangeValue[0, 0].Lambda.IsOptionalAt(1) && !dataRangeValue[0, 0].Lambda.IsOptionalAt(2))
                {
                    return CreateValueError(context);
                }
            }

            // Column layout needs more than one row with a lambda at (1,0), and several functions
            // then stack vertically. Both branches test the same cell, so single- and multi-column
            // grids behave alike.
            bool ColumnVectorLambda = false;
            if (dataRangeValue.GetLength(0) > 1 && dataRangeValue.GetLength(1) == 1)
            {
                if (dataRange.GetCell(1, 0).Kind == CellValueType2.Lambda)
                {
                    ColumnVectorLambda = true;
                }
            }
            else if (dataRangeValue.GetLength(0) > 1 && dataRangeValue.GetLength(1) > 1)
            {
                if (dataRange.GetCell(1, 0).Kind == CellValueType2.Lambda)
                {
                    ColumnVectorLambda = true;
                }
            }

            // Row layout needs more than one column with a lambda at (0,1), and functions then sit
            // side by side. A grid can set both flags; numOfFunctions and later choices give
            // RowVectorLambda priority.
            bool RowVectorLambda = false;
            if (dataRangeValue.GetLength(0) == 1 && dataRangeValue.GetLength(1) > 1)
            {
                if (dataRange.GetCell(0, 1).Kind == CellValueType2.Lambda)
                {
                    RowVectorLambda = true;
                }
            }
            else if (dataRangeValue.GetLength(0) > 1 && dataRangeValue.GetLength(1) > 1)
            {
                if (dataRange.GetCell(0, 1).Kind == CellValueType2.Lambda)
                {
                    RowVectorLambda = true;
                }
            }

            // For a 3x1 lambda grid there are 3 output rows per node. A 1x3 grid keeps this at 1
            // and counts its three side-by-side functions in numOfAggFunctions instead.
            int numOfFunctions = !RowVectorLambda ? ColumnVectorLambda ? dataRangeValue.GetLength(0) : 1 : 1;
            int numOfAggFunctions = dataRangeValue.GetLength(1);

            // A multi-row grid whose second row is not lambdas also gets a label row, and its
            // second row supplies the labels. ColumnVectorLambdaFirst likewise asks for a
            // function-label column to the left of the values.
            bool RowVectorLambdaFirst = RowVectorLambda || (!ColumnVectorLambda && dataRangeValue.GetLength(0) > 1);
            bool ColumnVectorLambdaFirst = !RowVectorLambda && (ColumnVectorLambda || dataRangeValue.GetLength(1) > 1);

            // With several value columns and several functions, each value column is paired with
            // one function. Three value columns work with a 1x3 lambda row, but a 1x2 row gives
            // #VALUE!.
            if (colCountOfFieldNames > 1)
            {
                if ((RowVectorLambda ? numOfAggFunctions : numOfFunctions) > 1)
                {
                    if (colCountOfFieldNames != (RowVectorLambda ? numOfAggFunctions : numOfFunctions))
                    {
                        return CreateValueError(context);
                    }
                }
            }

            HashSet<int> fieldHeaderValue = new HashSet<int>();
            List<int> cal = new List<int>();
            double d;
            // Indices up to colCountOfArr pick key columns and larger ones pick value columns,
            // keeping their sign in cal. Zero, fractional and out-of-range indices fail, and in
            // column layout only the first value column may be named.
            if (sortOrder != null)
            {
                int countNaturalNumber = 0;
                int countNotNaturalNumber = 0;
                // With two key columns and one value column, |d| may run from 1 to 3.
                while (sortOrder.TryGetNumber(out d))
                {
                    if (Math.Abs(d) <= colCountOfArr)
                    {
                        countNaturalNumber++;
                    }
                    else
                    {
                        countNotNaturalNumber++;
                    }

                    if (d == 0 || Math.Abs(d) > (colCountOfArr + colCountOfFieldNames) ||
                        d != (int)d || (!RowVectorLambda && ColumnVectorLambda && (Math.Abs(d) > colCountOfArr + 1)))
                    {
                        return CreateValueError(context);
                    }
                    else
                    {
                        cal.Add((int)d);
                        fieldHeaderValue.Add((int)d);
                    }
                }

                // Only one value-column index is allowed, and it cannot be mixed with key indices:
                // with two keys, {1,2} and {3} pass, but {1,3} fails.
                if (countNotNaturalNumber > 1 || (countNaturalNumber > 0 && countNotNaturalNumber > 0))
                {
                    return CreateValueError(context);
                }
            }

            // AllCells exposes each grid as a two-dimensional array indexed [row, column] for the
            // grouping loops.
            var arrCalSrc = arr.GetArea(0, PoolMode.None);
            var arrCal = arrCalSrc.AllCells;
            var namedArrCalSrc = fieldNames.GetArea(0, PoolMode.None);
            var namedArrCal = namedArrCalSrc.AllCells;
            bool verticalHeading = false;
            // A value column with text in its first row and a number in the second is taken to
            // mean a header row. Only the values are inspected, and this flag matters only when
            // the header mode is omitted.
            if (rowCountOfFieldNames > 1)
            {
                for (int i = 0; i < colCountOfFieldNames; i++)
                {
                    if (namedArrCal[0, i].Kind == CellValueType2.Text && namedArrCal[1, i].Kind == CellValueType2.Number)
                    {
                        verticalHeading = true;
                        break;
                    }
                }
            }

            // The header mode must be an integer from 0 to 3; -1 marks it as omitted so the
            // detected header can decide.
            int FieldHeaders = fieldHeaders != null ? (int)fieldHeaders.EvaluateNumber(context) : -1;
            if (fieldHeaders != null && (FieldHeaders != fieldHeaders.EvaluateNumber(context) || FieldHeaders < 0 || FieldHeaders > 3))
            {
                return CreateValueError(context);
            }

            // showFieldHeaders means the first source row is a header and is skipped when grouping
            // (modes 1 and 3, or detected). showFieldHeaderHide means a header row is written to
            // the output (modes 2 and 3).
            bool showFieldHeaders = FieldHeaders == 1 || FieldHeaders == 3 || (FieldHeaders == -1 && verticalHeading);
            bool showFieldHeaderHide = FieldHeaders == 2 || FieldHeaders == 3;
            // If the mode is omitted, a header was detected and several side-by-side functions are
            // given, the output header row is switched on as if mode 3 were passed.
            if (fieldHeaders == null && (RowVectorLambda && !ColumnVectorLambda ? numOfAggFunctions : 0) > 1 && showFieldHeaders)
            {
                showFieldHeaderHide = true;
                FieldHeaders = 3;
            }

            CultureInfo culture = (CultureInfo)context.Options.Culture;
            var rowHeaders = new List<CalcValue>();
            var columnHeaders = new List<CalcValue>();
            if (showFieldHeaderHide)
            {
                // Mode 2 has no source header, so labels come from the localized row-field and
                // value names plus a 1-based number; the second key column gets number 2.
                if (FieldHeaders == 2)
                {
                    for (int i = 0; i < colCountOfArr; i++)
                    {
                        rowHeaders.Add(new CalcValue()
                        {
                            Text = LocalizedMessages.GetFuncGroupPivotByRowField(culture) + " " + (i + 1).ToString()
                        });
                    }

                    // Row layout gets one header per function, cycling through the value column
                    // numbers, so one value column with three functions gives 1, 1, 1.
                    if (RowVectorLambda)
                    {
                        for (int i = 0; i < numOfAggFunctions; i++)
                        {
                            rowHeaders.Add(new CalcValue()
                            {
                                Text = LocalizedMessages.GetFuncGroupPivotByValue(culture) + " " + (i % colCountOfFieldNames + 1).ToString()
                            });
                        }
                    }
                    else
                    {
                        // The same label object goes into both lists: rowHeaders fills the output
                        // header row, and columnHeaders labels values in the column-layout write
                        // at the end.
                        for (int i = 0; i < colCountOfFieldNames; i++)
                        {
                            CalcValue bb = new CalcValue()
                            {
                                Text = LocalizedMessages.GetFuncGroupPivotByValue(culture) + " " + (i + 1).ToString()
                            };
                            columnHeaders.Add(bb);
                            rowHeaders.Add(bb);
                        }
                    }
                }
                else
                {
                    // Mode 3, given or forced, copies the first source row of the keys and values
                    // as labels.
                    for (int i = 0; i < colCountOfArr; i++)
                    {
                        rowHeaders.Add(arrCal[0, i]);
                    }

                    if (RowVectorLambda)
                    {
                        for (int i = 0; i < numOfAggFunctions; i++)
                        {
                            rowHeaders.Add(namedArrCal[0, i % colCountOfFieldNames]);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < colCountOfFieldNames; i++)
                        {
                            rowHeaders.Add(namedArrCal[0, i]);
                            columnHeaders.Add(namedArrCal[0, i]);
                        }
                    }
                }
            }

            // The filter must be a single column, either as tall as the keys or one row shorter.
            // The shorter form is accepted only when a source header row is being skipped.
            if (fieldsSort != null)
            {
                if ((fieldsSort.RowCount != rowCountOfArr && fieldsSort.RowCount != rowCountOfArr - 1) ||
                    ((!showFieldHeaders && fieldsSort.RowCount == rowCountOfArr - 1) || fieldsSort.ColumnCount > 1))
                {
                    return CreateValueError(context);
                }
            }

            List<bool> sortValue = null;
            // Rows are scanned only up to the larger MaxRow of the two grids, capped at the key
            // height, so 1000 rows with MaxRow 9 scan 10. Rows past that are counted in bulk
            // below.
            int countMaxNameLabel = Math.Min(rowCountOfArr, Math.Max(arrCalSrc != null ? arrCalSrc.MaxRow : 0, namedArrCalSrc != null ? namedArrCalSrc.MaxRow : 0) + 1);
            int countAttentionDuplicate = 0;
            if (fieldsSort != null)
            {
                bool availableSort = false;
                var fieldsSortValue = fieldsSort.GetArea(0, PoolMode.None);
                sortValue = new List<bool>();
                // A header-length filter is shifted by one so that sortValue[h] lines up with
                // source row h, and the header slot is marked as kept.
                if (showFieldHeaders && fieldsSort.RowCount == rowCountOfArr - 1)
                {
                    sortValue.Add(true);
                }

                for (int i = 0; i < fieldsSort.RowCount; i++)
                {
                    CalcValue va = fieldsSortValue[i, 0];
                    object v = va.ToObject(context.Options.Scope);
                    // An entry keeps its row when it is numeric and rounds to 1, or is boolean
                    // true; 0 and text drop it.
                    bool s = (v is int || v is double) && Convert.ToInt32(v) == 1 || (v is bool b && b);
                    sortValue.Add(s);
                    availableSort |= s;
                    // Dropped entries beyond the scanned rows are counted so that the bulk rows
                    // added later exclude them.
                    if (!s && i + (showFieldHeaders && fieldsSort.RowCount == rowCountOfArr - 1 ? 1 : 0) >= countMaxNameLabel)
                    {
                        countAttentionDuplicate++;
                    }
                }

                // A filter that keeps no row at all is #VALUE!.
                if (!availableSort)
                {
                    return CreateValueError(context);
                }
            }

            // The root is level 0 and each key column adds a level, so a full key path reaches
            // level colCountOfArr; max records the deepest level seen.
            var root = new PivotNode(0);
            int max = 0;
            Dictionary<PivotNode, List<CellGroup>> scope = new Dictionary<PivotNode, List<CellGroup>>();
            // Each kept row walks the tree by its key values and adds its index h to the reached
            // node's group for every value column.
            for (int h = showFieldHeaders ? 1 : 0; h < countMaxNameLabel; h++)
            {
                if (sortValue == null || sortValue[h])
                {
                    var current = root;
                    for (int i = 0; i < colCountOfArr; i++)
                    {
                        var va = arrCal[h, i];
                        current = current.GetOrAddChild(va, args);
                        max = Math.Max(max, current.Level);
                    }

                    if (!scope.TryGetValue(current, out var bbb))
                    {
                        bbb = new List<CellGroup>();
                        for (int i = 0; i < colCountOfFieldNames; i++)
                        {
                            bbb.Add(new CellGroup(namedArrCal));
                        }

                        scope.Add(current, bbb);
                    }

                    for (int i = 0; i < colCountOfFieldNames; i++)
                    {
                        bbb[i].Add(h, i);
                    }
                }
            }

            // All unscanned rows share a path of blank keys. Instead of storing their cells, their
            // count is added to each group's Offset, which later pads the group grid with empty
            // cells. With 100 rows, 10 scanned and 5 dropped beyond them, the Offset is 85.
            if (rowCountOfArr - countMaxNameLabel - countAttentionDuplicate > 0)
            {
                var cc = new CalcValue();
                var current = root;
                for (int i = 0; i < colCountOfArr; i++)
                {
                    current = current.GetOrAddChild(cc, args);
                }

                List<CellGroup> dd;
                if (!scope.TryGetValue(current, out dd))
                {
                    dd = new List<CellGroup>();
                    for (int i = 0; i < colCountOfFieldNames; i++)
                    {
                        dd.Add(new CellGroup(namedArrCal));
                    }

                    scope.Add(current, dd);
                }

                for (int i = 0; i < colCountOfFieldNames; i++)
                {
                    dd[i].Offset += rowCountOfArr - countMaxNameLabel - countAttentionDuplicate;
                }
            }

            // A depth larger than the number of key columns is #VALUE!, so with two keys 3 and -3
            // fail.
            if (Math.Abs(functionValue) > colCountOfArr)
            {
                return CreateValueError(context);
            }

            // If the first index the set yields names a value column, in hierarchical mode, with
            // values given and depth omitted, functionValue becomes colCountOfArr.
            int? fieldHeaderMinIndex = null;
            if (fieldHeaderValue != null && fieldHeaderValue.Count > 0)
            {
                fieldHeaderMinIndex = fieldHeaderValue.First();
                if (!fieldNameArray && !fieldRelationshipArray && totalDepth == null && Math.Abs(fieldHeaderMinIndex.Value) > colCountOfArr)
                {
                    functionValue = colCountOfArr;
                }
            }

            // Each leaf's groups are merged into the root's list and into every ancestor from
            // level 1 up to the leaf's own level. tu is kept separate because adding keys to scope
            // while enumerating it would throw.
            var tu = new Dictionary<PivotNode, List<CellGroup>>();
            foreach (var sx in scope)
            {
                var key = sx.Key;
                var value = sx.Value;
                var t2 = GetOrAddGroups(tu, root, colCountOfFieldNames, namedArrCal);
                for (int co = 0; co < colCountOfFieldNames; co++)
                {
                    t2[co].Add(value[co]);
                }

                for (int de = colCountOfArr + colCountOfFieldNames + 1, i = 1; i < de; i++)
                {
                    if (i <= key.Level)
                    {
                        var bbb = PivotByFunction.FindAncestor(i, key);
                        var n2 = GetOrAddGroups(tu, bbb, colCountOfFieldNames, namedArrCal);
                        for (int co = 0; co < colCountOfFieldNames; co++)
                        {
                            n2[co].Add(value[co]);
                        }
                    }
                }
            }

            // The merged lists replace the per-leaf ones, and interior nodes and the root gain
            // entries, so scope now holds every node to aggregate.
            foreach (var sx in tu)
            {
                scope[sx.Key] = sx.Value;
            }

            // Each node is evaluated per value column and then per function, and the results are
            // appended to key.Results in that order; the table-mode sort later reads them by
            // value-column index.
            foreach (var sx in scope)
            {
                var key = sx.Key;
                var value = sx.Value;
                int rowIndex = 0;
                int groupIndex = 0;
                foreach (var current in value)
                {
                    var cc = current.GetItems();
                    // The group grid has one row per collected cell plus Offset empty rows. An
                    // empty group still gets one blank cell, so the lambda always receives at
                    // least a one-cell range.
                    var groupCells = new CellGrid3(Math.Max(1, cc.Count + current.Offset), 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                    int i = 0;
                    foreach (var bb in cc)
                    {
                        groupCells[i++, 0] = bb.GetCell();
                    }

                    var groupArgs = new List<RangeReference>();
                    RangeReference groupData = new CellRange4(context.Options, true);
                    if (cc.Count + current.Offset > 0)
                    {
                        groupData.OnSetArea(groupCells);
                    }
                    else
                    {
                        groupCells = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                        groupCells[0, 0] = new CalcValue();
                        groupData.OnSetArea(groupCells);
                    }

                    groupArgs.Add(groupData);
                    var groupAndTotalArgs = new List<RangeReference>(groupArgs);
                    // The second lambda argument is the root's group for the same value column,
                    // which holds every kept row of that column; rowIndex and groupIndex both
                    // count value columns.
                    var zz = scope[root][rowIndex].GetItems();
                    var totalCells = new CellGrid3(Math.Max(1, zz.Count + scope[root][rowIndex].Offset), 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                    i = 0;
                    foreach (var va in zz)
                    {
                        totalCells[i++, 0] = va.GetCell();
                    }

                    RangeReference totalData = new CellRange4(context.Options, true);
                    if (zz.Count + scope[root][rowIndex].Offset > 0)
                    {
                        totalData.OnSetArea(totalCells);
                    }
                    else
                    {
                        totalCells = new CellGrid3(1, 1, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                        totalCells[0, 0] = new CalcValue();
                        totalData.OnSetArea(totalCells);
                    }

                    groupAndTotalArgs.Add(totalData);
                    // With one value column, every stacked or side-by-side function runs. With
                    // several value columns, one function runs per column, chosen by (groupIndex +
                    // loop) modulo the grid size, so value column k uses function k.
                    for (int co = 0; co < (RowVectorLambda ? 1 : colCountOfFieldNames == 1 ? (ColumnVectorLambda ? dataRangeValue.GetLength(0) : 1) : 1); co++)
                    {
                        for (int i2 = 0; i2 < (!RowVectorLambda ? 1 : colCountOfFieldNames == 1 ? dataRangeValue.GetLength(1) : 1); i2++)
                        {
                            var row = RowVectorLambda ? 0 : (groupIndex + co) % dataRangeValue.GetLength(0);
                            var col = !RowVectorLambda ? 0 : (groupIndex + i2) % dataRangeValue.GetLength(1);
                            // The same two range objects are passed to each function of this group
                            // and are prepared again before every call.
                            groupData.Prepare();
                            totalData.Prepare();
                            var vd = dataRangeValue[row, col].Lambda;
                            // One-argument lambdas get only the group values, and two-argument
                            // lambdas also get the total values.
                            if (vd.IsOptionalAt(1))
                            {
                                vd.SetArray(groupArgs);
                            }
                            else if (vd.IsOptionalAt(2))
                            {
                                vd.SetArray(groupAndTotalArgs);
                            }
                            else
                            {
                                context.Error = CalcError.Value;
                                RangeReference data = new CellRange4(context.Options, true);
                                return data;
                            }

                            var func = vd.ToCellValue(context);
                            // A failing lambda does not abort the result: its error is stored as
                            // that node's result, and context.Push() is called before moving on.
                            if (context.Error != CalcError.None)
                            {
                                var data1 = new CellRange4(context.Options, true);
                                data1.OnSetError(context.Error);
                                key.Results.Add(data1);
                                context.Push();
                            }
                            else
                            {
                                var d1 = new CellRange4(context.Options, true);
                                d1.OnSetValue(func);
                                key.Results.Add(d1);
                            }

                            // Clearing the argument stack keeps the arguments bound for this call
                            // from carrying over to the next function or group.
                            vd.ArgumentStack.Clear();
                        }
                    }

                    groupIndex++;
                    rowIndex++;
                }
            }

            // When the first sort index names a value column in hierarchical mode, the comparer
            // receives the key count and that index; otherwise it gets -1 and null.
            if (!fieldRelationshipArray && fieldHeaderMinIndex.HasValue && Math.Abs(fieldHeaderMinIndex.Value) > colCountOfArr)
            {
                root.Sort(new PivotNode.NodeComparer(fieldHeaderValue, context.Options.Scope, colCountOfArr, fieldHeaderMinIndex.Value));
            }
            else
            {
                root.Sort(new PivotNode.NodeComparer(fieldHeaderValue, context.Options.Scope, -1, null));
            }

            // DequeueNode returns nodes in sorted order, filtered by depth and sign, and returns
            // null to end the walk. recom lists the output nodes in order, and remap gives each
            // node's first output row offset.
            List<Tuple<PivotNode.SortedValues, PivotNode>> g1 = new List<Tuple<PivotNode.SortedValues, PivotNode>>();
            LinkedList<PivotNode> q = new LinkedList<PivotNode>();
            q.AddFirst(root);
            var recom = new List<PivotNode>();
            var remap = new Dictionary<PivotNode, int>();
            int yy = 0;
            while (q.Count > 0)
            {
                var cur = PivotByFunction.DequeueNode(q, totalDepthWithSign, totalDepthWithNegativeSign, Math.Abs(functionValue) - 1, totalDepthWithNegativeValue);
                if (cur == null)
                {
                    break;
                }

                // In hierarchical mode each full-depth node takes numOfFunctions output rows, so
                // with 2 stacked functions the offsets run 0, 2, 4.
                if (cur.Level == max)
                {
                    if (fieldRelationshipArray)
                    {
                        if (!ReferenceEquals(cur, root))
                        {
                            g1.Add(new Tuple<PivotNode.SortedValues, PivotNode>(new PivotNode.SortedValues(), cur));
                        }
                    }
                    else
                    {
                        recom.Add(cur);
                        remap.Add(cur, yy);
                        yy += numOfFunctions;
                    }
                }
                else if (!defaultDataRow && cur.IsMarked)
                {
                    if (fieldRelationshipArray)
                    {
                        if (!ReferenceEquals(cur, root))
                        {
                            g1.Add(new Tuple<PivotNode.SortedValues, PivotNode>(new PivotNode.SortedValues(), cur));
                        }
                    }
                    else
                    {
                        recom.Add(cur);
                        remap.Add(cur, yy);
                        yy += fieldNameArray ? 1 : numOfFunctions;
                    }
                }
            }

            // In table mode each collected node gets a key list built from the sort indices, and
            // all nodes are then ordered by it as flat rows.
            if (fieldRelationshipArray)
            {
                int indexValue;
                foreach (var item in g1)
                {
                    var gq = item.Item2;
                    for (int i = 0; i < cal.Count; i++)
                    {
                        int value = Math.Abs(cal[i]);
                        gq = item.Item2;
                        int end = gq.Level;
                        // A value-column index reads that column's result from Results, so with
                        // two keys index 3 reads Results[0].
                        if (value > colCountOfArr)
                        {
                            item.Item1.Add(gq.Results[value - colCountOfArr - 1], cal[i]);
                        }
                        else
                        {
                            // A key index climbs parents to that level, so index 1 on a level-2
                            // node uses its level-1 ancestor's key value.
                            while (end > value)
                            {
                                gq = gq.Parent;
                                end = gq.Level;
                            }

                            var data = new CellRange4(context.Options, true);
                            data.OnSetValue(gq.Cell);
                            item.Item1.Add(data, cal[i]);
                        }
                    }
                }

                // Sorting on the original position second keeps tied nodes in traversal order.
                g1 = g1.Select((x, i) => new IndexedPair<Tuple<PivotNode.SortedValues, PivotNode>, int>(x, i))
                    .OrderBy(x => x.Content.Item1, new PivotNode.SortedValues.SortedValuesComparer(context.Options.Scope))
                    .ThenBy(x => x.Index)
                    .Select(x => x.Content)
                    .ToList();
                indexValue = 0;
                // The root row goes first for a negative depth and last for a positive or omitted
                // one. No root row is added for depth 0 or when keys were omitted.
                if (!defaultDataRow && totalDepthWithSign && totalDepthWithNegativeSign)
                {
                    recom.Add(root);
                    remap.Add(root, indexValue * numOfFunctions);
                    indexValue++;
                }

                foreach (var item in g1)
                {
                    recom.Add(item.Item2);
                    remap.Add(item.Item2, indexValue * numOfFunctions);
                    indexValue++;
                }

                if (!defaultDataRow && totalDepthWithSign && !totalDepthWithNegativeSign)
                {
                    recom.Add(root);
                    remap.Add(root, indexValue * numOfFunctions);
                    indexValue++;
                }
            }

            // One header row is for the function labels in row layout, plus one for field headers
            // when shown. The field-header row is left out when keys are absent with only stacked
            // functions, or values are absent with side-by-side functions.
            int numOfFirstRowLabels = (RowVectorLambdaFirst ? 1 : 0) + ((!defaultDataRow || RowVectorLambda || !RowVectorLambda && !ColumnVectorLambda) && (!fieldNameArray || !RowVectorLambda) && showFieldHeaderHide ? 1 : 0);

            // Counts the lambdas whose source Syntax equals the localized custom-lambda name, so
            // that two or more of them get numbered labels.
            int numOffirstRowFunctionColumns = 0;
            if (RowVectorLambdaFirst)
            {
                if (!ColumnVectorLambda)
                {
                    for (int i = 0; i < numOfAggFunctions; i++)
                    {
                        numOffirstRowFunctionColumns += (dataRangeValue[0, i].Lambda.Source as FunctionBase).Syntax == LocalizedMessages.GetFuncLambdaNameAsCustom(culture) ? 1 : 0;
                    }
                }
            }
            else if (ColumnVectorLambda)
            {
                for (int i = 0; i < numOfFunctions; i++)
                {
                    numOffirstRowFunctionColumns += (dataRangeValue[i, 0].Lambda.Source as FunctionBase).Syntax == LocalizedMessages.GetFuncLambdaNameAsCustom(culture) ? 1 : 0;
                }
            }

            // The output has one value column per side-by-side function, a single one for stacked
            // functions, and otherwise one per value column.
            int columnFieldNames = RowVectorLambda || ColumnVectorLambda ? (RowVectorLambda ? numOfAggFunctions : 1) : colCountOfFieldNames;
            // A header row, 4 output nodes and 2 stacked functions give 1 + 4 * 2 = 9 rows;
            // without keys only one node is counted.
            int resultRowCount = numOfFirstRowLabels + (defaultDataRow ? 1 : recom.Count) * (!fieldNameArray ? numOfFunctions : 1);
            // The width sums value columns, key columns and, in column layout, a label column,
            // plus one more when headers show with several value columns. Two keys, one value
            // column and 2x1 lambdas give 1 + 2 + 1 = 4.
            int rowHeaderCount = (!fieldNameArray ? columnFieldNames : 0) + (defaultDataRow ? 0 : colCountOfArr) + (fieldNameArray ? 0 : ColumnVectorLambdaFirst ? (showFieldHeaderHide && colCountOfFieldNames > 1 ? 2 : 1) : 0);

            // Every cell starts as empty text, so any cell not written below holds empty text.
            var result = new CalcValue();
            result.Text = "";
            var resultArr = new CellGrid3(resultRowCount, rowHeaderCount, result, ZOrderMode.Default, PoolMode.None);

            // The label row sits in row 0 after the key columns. A one-row grid uses each
            // function's Syntax name, numbering repeated custom names, while a multi-row grid
            // takes its labels from its second row.
            if (RowVectorLambdaFirst)
            {
                for (int i = 0; i < columnFieldNames; i++)
                {
                    if (dataRangeValue.GetLength(0) == 1)
                    {
                        string cs = (dataRangeValue[0, i % dataRangeValue.GetLength(1)].Lambda.Source as FunctionBase).Syntax;
                        if (numOffirstRowFunctionColumns > 1 && cs == LocalizedMessages.GetFuncLambdaNameAsCustom(culture))
                        {
                            cs = LocalizedMessages.GetFuncLambdaNameAsCustom(culture) + " " + (i + 1).ToString();
                        }

                        resultArr[0, colCountOfArr + i] = new CalcValue()
                        {
                            Text = cs
                        };
                    }
                    else
                    {
                        resultArr[0, colCountOfArr + i] = dataRangeValue[1, i % dataRangeValue.GetLength(1)];
                    }
                }
            }

            // The header row goes below the label row when both exist. In column layout iterations
            // stops before the value headers. When a label column sits before a single value
            // column, offset skips it: 2 key headers land in columns 0 and 1 and the value header
            // in 3.
            if (showFieldHeaderHide)
            {
                int headers = !fieldNameArray && RowVectorLambdaFirst ? 1 : 0;
                int iterations = RowVectorLambda || !ColumnVectorLambda ? rowHeaders.Count : (rowHeaders.Count - columnHeaders.Count);

                int offset = 0;
                for (int i = 0; i < iterations; i++)
                {
                    if (((i == rowHeaders.Count - columnHeaders.Count) && colCountOfFieldNames == 1) && ColumnVectorLambdaFirst)
                    {
                        offset++;
                    }

                    resultArr[headers, i + offset] = rowHeaders[i];
                }
            }

            // CollectPath builds the node's labels from the root, given the total label. They fill
            // the key columns and repeat on each of the node's function rows; columns past the
            // list's length stay empty text.
            if (!defaultDataRow)
            {
                for (int ex = 0; ex < recom.Count; ex++)
                {
                    int ey = (ex * (fieldNameArray ? 1 : numOfFunctions)) + numOfFirstRowLabels;
                    var key = recom[ex];
                    var totalLabel = new CalcValue();
                    // A depth of 2 or more uses the grand-total wording and otherwise the plain
                    // total wording, both localized to the workbook culture.
                    totalLabel.Text = Math.Abs(functionValue) >= 2
                        ? LocalizedMessages.GetOutlineGrandTotalSum((CultureInfo)context.Sheet.Workbook.Culture)
                        : LocalizedMessages.GetFuncGroupPivotByTotal((CultureInfo)context.Sheet.Workbook.Culture);
                    List<CalcValue> label = PivotByFunction.CollectPath(key, root, totalLabel);
                    for (int zy = 0; zy < colCountOfArr; zy++)
                    {
                        for (int y2 = 0; y2 < (fieldNameArray ? 1 : numOfFunctions); y2++)
                        {
                            if (zy < label.Count)
                            {
                                resultArr[ey + y2, zy] = label[zy];
                            }
                        }
                    }
                }
            }

            // In column layout each output node repeats the function labels down its block of
            // rows, in the column right after the keys; custom names are numbered when two or more
            // appear.
            if (!fieldNameArray)
            {
                for (int ex = 0; ex < recom.Count; ex++)
                {
                    int ey = (ex * numOfFunctions) + numOfFirstRowLabels;
                    if (ColumnVectorLambdaFirst)
                    {
                        int errorIndex = 0;
                        for (int i = 0; i < numOfFunctions; i++)
                        {
                            if (dataRangeValue.GetLength(1) == 1)
                            {
                                string headerString = (dataRangeValue[i, 0].Lambda.Source as FunctionBase).Syntax;
                                if (numOffirstRowFunctionColumns > 1 && headerString == LocalizedMessages.GetFuncLambdaNameAsCustom(culture))
                                {
                                    errorIndex++;
                                    headerString = LocalizedMessages.GetFuncLambdaNameAsCustom(culture) + errorIndex.ToString();
                                }

                                resultArr[ey + i, colCountOfArr] = new CalcValue()
                                {
                                    Text = headerString
                                };
                            }
                            else
                            {
                                resultArr[ey + i, colCountOfArr] = dataRangeValue[i % dataRangeValue.GetLength(0), 1];
                            }
                        }
                    }
                }
            }

            // Values are written only for nodes with a remap entry; results of nodes that
            // DequeueNode skipped are not placed.
            if (!fieldNameArray)
            {
                foreach (var key in scope.Keys)
                {
                    var k = key;
                    if (remap.ContainsKey(key))
                    {
                        int index = remap[key];
                        // Values start after the key columns, and also after the label column in
                        // column layout.
                        int row = (defaultDataRow ? 0 : colCountOfArr) + (ColumnVectorLambdaFirst ? 1 : 0);
                        int error;
                        // With stacked functions, headers shown and several value columns, each
                        // result gets its value column's name in the cell to its left, which
                        // shifts the values right by one.
                        if (!RowVectorLambda && ColumnVectorLambda && showFieldHeaderHide && colCountOfFieldNames > 1)
                        {
                            error = 1;
                        }
                        else
                        {
                            error = 0;
                        }

                        int rowCount = error;
                        // index3 moves column-layout results down the node's rows, and index4
                        // moves row-layout results across columns. With 1x3 lambdas and two keys,
                        // a node's three results land in columns 2, 3 and 4.
                        for (int i = 0; i < k.Results.Count; i++)
                        {
                            var m = k.Results[i];
                            CalcValue v;
                            // Stored errors become error values directly; any other result is
                            // evaluated to a single value.
                            if (m.ValueType == CellValueType2.Error && m.ErrorValue != CalcError.None)
                            {
                                v = new CalcValue()
                                {
                                    Error = m.ErrorValue
                                };
                            }
                            else
                            {
                                v = m.Evaluate(context);
                            }

                            for (int co = 0; co < (RowVectorLambda ? 1 : colCountOfFieldNames == 1 ? dataRangeValue.GetLength(0) : 1); co++)
                            {
                                for (int col2 = 0; col2 < (!RowVectorLambda ? 1 : colCountOfFieldNames == 1 ? dataRangeValue.GetLength(1) : 1); col2++)
                                {
                                    var index3 = RowVectorLambda ? 0 : i % dataRangeValue.GetLength(0);
                                    var index4 = !RowVectorLambda ? 0 : i % dataRangeValue.GetLength(1);
                                    if (rowCount == 1)
                                    {
                                        resultArr[numOfFirstRowLabels + index + index3, row + index4] = columnHeaders[i % columnHeaders.Count];
                                    }

                                    resultArr[numOfFirstRowLabels + index + index3, row + index4 + rowCount] = v;
                                }
                            }

                            int columnStep;
                            // The column advances per result only for several plain value columns;
                            // row layout places results through index4 and column layout through
                            // index3.
                            if (columnFieldNames <= 1 || RowVectorLambda)
                            {
                                columnStep = 0;
                            }
                            else
                            {
                                columnStep = 1;
                            }

                            row += columnStep;
                        }
                    }
                }
            }

            var oa = new CellRange4(context.Options, true);
            oa.OnSetArea(resultArr);
            return oa;
        }

        /// <summary>
        /// Returns a new one-cell #VALUE! range without touching context.Error, unlike the early
        /// return for a non-whole lambda argument.
        /// </summary>
        private static RangeReference CreateValueError(ICalcState context)
        {
            var data1 = new CellRange4(context.Options, true);
            data1.OnSetError(CalcError.Value);
            return data1;
        }

        /// <summary>
        /// Fetches a node's list of groups, one per value column, first creating count empty groups
        /// over the value cells if the node has none.
        /// </summary>
        private static List<CellGroup> GetOrAddGroups(Dictionary<PivotNode, List<CellGroup>> groups, PivotNode node, int count, CellRange3 cells)
        {
            if (!groups.TryGetValue(node, out var n))
            {
                n = new List<CellGroup>();
                for (int o = 0; o < count; o++)
                {
                    n.Add(new CellGroup(cells));
                }

                groups.Add(node, n);
            }

            return n;
        }
    }
}
