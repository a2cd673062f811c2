/*
 * Implements worksheet lookup and reference functions: the HLOOKUP, VLOOKUP, MATCH, XLOOKUP and
 * XMATCH searches, the INDEX, OFFSET, TRANSPOSE and INDIRECT reference builders, and HYPERLINK,
 * FORMULATEXT and FILTERXML, plus a helper that writes sheet names, column letters and row numbers
 * into a StringBuilder. Several functions have one class per argument count; the shorter forms
 * pass fixed defaults to a shared static worker (LookupHorizontal, LookupVertical, LookupPosition,
 * SearchPosition, GetSubRange, ResolveReferences). Each evaluator reads its arguments from the
 * Dependency by position. Most collect failures in a local CalcError passed by ref and copy it
 * into context.jz before returning. Reference results are rebuilt as narrowed CellResult
 * rectangles of the source reference, and value results are copied into new ValueGrid arrays.
 * FilterXmlFunction keeps the number format of the node it converted last in an instance field
 * that Format reads back.
 */
using GrapeCity.Documents.Excel.Functions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text;
namespace GrapeCity.Documents.Excel.Functions
{
    // HLOOKUP 関数
    // 範囲の先頭行を検索し、指定したセルの値を返します。 表の値が比較値と一致する場合は、HLOOKUP 関数を使用して、表内の別の行のセルの値を調べます。
    internal class HLookupFunction : ValueFunctionBase
    {
        public HLookupFunction()
            : base("HLOOKUP")
        {
            // Four arguments in order: the value sought, the table, the 1-based row to return and
            // the range_lookup flag; EvaluateValue reads them back by the same indexes 0 to 3.
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                , ArgType.Number
                                , ArgType.Logical
                                );
        }

        /// <summary>
        /// Reads the four arguments and delegates to LookupHorizontal with context.kf as its
        /// caseSensitive flag. Any error the worker reports is copied into context.jz, and the
        /// worker's value is still returned.
        /// </summary>
        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var row_index = args.oo(context, 2);
            var range_lookup = args.oq(context, 3);

            var result = HLookupFunction.LookupHorizontal(ref ret, val, lookup_array, row_index, range_lookup, context.kf);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }

        /// <summary>
        /// Searches along the table for val, then returns the cell in the found column at the
        /// requested row. Checks run in a fixed order: an error in val wins, then the single-value
        /// cases of the table, then the row bounds. A miss, a null table or a table whose jd is not
        /// 1 all end in the #N/A at the bottom.
        /// </summary>
        public static CalcValue2 LookupHorizontal(ref CalcError ret, CalcValue2 val, CalcReferenceResult lookup_array, double row_index, bool range_lookup, bool caseSensitive)
        {
            // none stays default and is returned on every error path with the error reported only
            // through ret, except the last path, which stores #N/A in none.m instead.
            CalcValue2 none;
            none = default(CalcValue2);
            // Excelの仕様ではnullでも?NAを返さなければならない
            if (val.i == CellValueType.Error)
            {
                ret = val.m;
                return none;
            }

            // Only a table with jd equal to 1 is searched; anything else, including null, skips to
            // the #N/A at the end.
            if (lookup_array != null && lookup_array.jd == 1)
            {
                // When iy is set, the table is classified by its ki type instead of being
                // searched: an error is passed through, text gives #VALUE!, and each of the other
                // listed types gives #N/A.
                if (lookup_array.iy)
                {
                    switch (lookup_array.ki)
                    {
                        case CellValueType.Error:
                            ret = lookup_array.km;
                            return none;
                        case CellValueType.Text:
                            ret = CalcError.Value;
                            return none;
                        case CellValueType.Empty:
                        case CellValueType.Number:
                        case CellValueType.Logical:
                        case CellValueType.UserDefined:
                        case CellValueType.Lambda:
                            ret = CalcError.NA;
                            return none;
                    }
                }

                // lookup_arrayがエラーを含んでいなかった場合のみ評価を進める
                if (ret != CalcError.None)
                    return none;

                // row_index is 1-based, so subtracting 1 gives a 0-based offset: row_index 1
                // becomes 0, and row_index 0 becomes -1, which is rejected below as #VALUE!.
                int rowIndex = (int)ArgConverter.b(row_index, ref ret) - 1;

                // false selects the horizontal direction (LookupVertical passes true), and
                // range_lookup becomes 1 for true and 0 for false as the fourth argument of g.
                int col_index = lookup_array.g(val, false, 0, range_lookup ? 1 : 0, caseSensitive);

                // The row bounds are checked only after a hit, so a value that is not found gives
                // #N/A even when row_index is out of range. Example: with jh of 3, row_index 4
                // gives rowIndex 3, which is not below 3, so the result is #REF!.
                if (col_index >= 0)
                {
                    if (rowIndex < 0)
                    {
                        ret = CalcError.Value;
                        return none;
                    }
                    else if (rowIndex >= lookup_array.jh)
                    {
                        ret = CalcError.Ref;
                        return none;
                    }
                    // qk takes the requested row first and the found position as the column.
                    return lookup_array.qk(rowIndex, col_index);
                }
            }

            // This path leaves ret untouched and carries #N/A only in the returned value's m
            // field.
            none.m = CalcError.NA;
            return none;
        }
    }

    // VLOOKUP 関数
    // 範囲の左端列を検索し、指定したセルの値を返します。 表の値が比較値と一致する場合は、VLOOKUP 関数を使用して、表内の別の列のセルの値を調べます。
    internal class VLookupDefaultFunction : ValueFunctionBase
    {
        public VLookupDefaultFunction()
            : base("VLOOKUP")
        {
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                , ArgType.Number
                                );
        }

        /// <summary>
        /// Passes true for range_lookup, so the three-argument form behaves like an explicit TRUE.
        /// args.hr.ia is handed through as the FormatContext that LookupVertical uses when the
        /// table is a single text value.
        /// </summary>
        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var col_index = args.oo(context, 2);

            var result = VLookupFunction.LookupVertical(ref ret, val, lookup_array, col_index, args.hr.ia, context.kf, true);
            if (ret != CalcError.None)
            {
                context.jz = ret;
            }

            return result;
        }
    }

    internal class VLookupFunction : ValueFunctionBase
    {
        public VLookupFunction()
            : base("VLOOKUP")
        {
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                , ArgType.Number
                                , ArgType.Logical
                                );
        }

        /// <summary>
        /// Same flow as the three-argument form, with range_lookup read from argument 3.
        /// </summary>
        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var col_index = args.oo(context, 2);
            var range_lookup = args.oq(context, 3);

            var result = VLookupFunction.LookupVertical(ref ret, val, lookup_array, col_index, args.hr.ia, context.kf, range_lookup);
            if (ret != CalcError.None)
            {
                context.jz = ret;
            }

            return result;
        }


        /// <summary>
        /// Vertical counterpart of LookupHorizontal: it searches down the table for val and returns
        /// the cell at the 1-based col_index in the found row. Unlike the horizontal worker, it
        /// returns at once when ret already holds an error. Its single-value handling also differs:
        /// text goes through CalcHelper.j, and every other non-error type gives #N/A.
        /// </summary>
        public static CalcValue2 LookupVertical(ref CalcError ret, CalcValue2 val, CalcReferenceResult lookup_array, double col_index, FormatContext ci, bool caseSensitive, bool range_lookup = true)
        {
            CalcValue2 none;
            none = default(CalcValue2);
            // An error already in ret on entry stops the lookup before anything else is checked.
            if (ret != CalcError.None)
                return none;
            // Excelの仕様ではnullでも?NAを返さなければならない
            if (val.i == CellValueType.Error)
            {
                ret = val.m;
                return none;
            }
            if (lookup_array != null && lookup_array.jd == 1)
            {
                if (lookup_array.iy)
                {
                    switch (lookup_array.ki)
                    {
                        case CellValueType.Error:
                            ret = lookup_array.km;
                            return none;
                        case CellValueType.Text:
                            // CalcHelper.j gets the table's kk value and ci. Any error it leaves
                            // in ret is kept; when it leaves none, the result is forced to #N/A,
                            // so this case never yields a value.
                            CalcHelper.j(lookup_array.kk, ref ret, ci);
                            // 数値ではなかったら ?NA にする
                            if (ret == CalcError.None)
                                ret = CalcError.NA;
                            return none;
                        // The default branch covers every other type, so, unlike LookupHorizontal,
                        // no single-value table falls through to the search.
                        default:
                            ret = CalcError.NA;
                            return none;
                    }
                }

                // col_index is 1-based; col_index 2 becomes colIndex 1.
                int colIndex = (int)ArgConverter.b(col_index, ref ret) - 1;

                // true asks g for the vertical direction; the fourth argument is 1 when
                // range_lookup is true and 0 when it is false.
                int row_index = lookup_array.g(val, true, 0, range_lookup ? 1 : 0, caseSensitive);

                // As in LookupHorizontal, the column is validated only after a hit. Example: with
                // ji of 3, col_index 0 gives -1 and #VALUE!, and col_index 4 gives 3 and #REF!.
                if (row_index >= 0)
                {
                    if (colIndex < 0)
                    {
                        ret = CalcError.Value;
                        return none;
                    }
                    else if (colIndex >= lookup_array.ji)
                    {
                        ret = CalcError.Ref;
                        return none;
                    }
                    // The found row and the 0-based column select one cell.
                    return lookup_array.qk(row_index, colIndex);
                }
            }

            // As in the horizontal worker, this final #N/A travels in the value, not in ret.
            none.m = CalcError.NA;
            return none;
        }
    }

    internal class XLookupFunction : ArrayFunctionBase
    {
        public XLookupFunction()
            : base("XLOOKUP")
        {
            // Six arguments: lookup value, lookup array, return array, if_not_found, match_mode
            // and search_mode. The last two are built with 0 and 1, the same pair that
            // XMatchDefaultFunction passes explicitly.
            this.m = new ArgSpecList(
                                new ArgSpec(ArgType.Element)
                                , new ArgSpec(ArgType.Value)
                                , new ArgSpec(ArgType.Value)
                                , new ArgSpec(ArgType.Value)
                                , new ArgSpec(ArgType.Number, 0, false, false)
                                , new ArgSpec(ArgType.Number, 1, false, false)
                                );
            this.gy = LookupResultMode.LookResultAsSingleValue;
            this.gx = true;
        }

        /// <summary>
        /// Validates everything before searching, in this order: the value's error, a missing or
        /// error-valued lookup array, the same for the return array, the two modes, the lookup
        /// array's shape, jd of both arrays, and whether the lengths agree. Each failure stores its
        /// error in context.jz and returns null. After a hit, the result is either a narrowed
        /// reference into the return range or a copied row or column of values.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var return_array = args.ol(context, 2);

            // Both modes are converted before any check, and the range tests below see the integer
            // results of that conversion.
            int match_mode = (int)ArgConverter.a(args.oo(context, 4), context, CalcError.Num);
            int search_mode = (int)ArgConverter.a(args.oo(context, 5), context, CalcError.Num);

            if (val.i == CellValueType.Error)
            {
                context.jz = val.m;
                return null;
            }
            if (lookup_array == null)
            {
                context.jz = CalcError.Value;
                return null;
            }
            if (lookup_array.iy && lookup_array.kh == CellValueType.Error)
            {
                context.jz = lookup_array.km;
                return null;
            }
            if (return_array == null)
            {
                context.jz = CalcError.Value;
                return null;
            }
            if (return_array.iy && return_array.kh == CellValueType.Error)
            {
                context.jz = return_array.km;
                return null;
            }
            // Accepted match modes are 0, -1, 1 and 2; any other number is #VALUE!.
            if (match_mode != 0 && match_mode != -1 && match_mode != 1 && match_mode != 2)
            {
                context.jz = CalcError.Value;
                return null;
            }
            // Accepted search modes are 1, -1, 2 and -2.
            if (search_mode != 1 && search_mode != -1 && search_mode != 2 && search_mode != -2)
            {
                context.jz = CalcError.Value;
                return null;
            }
            // The lookup array must be a single row or a single column; a block with more than one
            // of each, such as 3 by 2, is #VALUE!.
            if (lookup_array.jh > 1 && lookup_array.ji > 1)
            {
                context.jz = CalcError.Value;
                return null;
            }
            // Multi-area input in either array gives #N/A, not #VALUE!.
            if (lookup_array.jd > 1 || return_array.jd > 1)
            {
                context.jz = CalcError.NA;
                return null;
            }

            // vertical is true whenever ji is 1, which includes a single cell; single_value marks
            // the 1 by 1 case.
            bool vertical = false;
            bool single_value = false;
            if (lookup_array.ji == 1)
            {
                vertical = true;
                if (lookup_array.jh == 1)
                    single_value = true;
            }
            // A single-cell lookup only needs a return array that is itself one row or one column.
            // Otherwise the return array must have as many rows (vertical) or columns (horizontal)
            // as the lookup array. Example: a lookup 5 rows tall with a return array 4 rows tall
            // is #VALUE!.
            if (single_value)
            {
                if (return_array.jh > 1 && return_array.ji > 1)
                {
                    context.jz = CalcError.Value;
                    return null;
                }
            }
            else if (vertical && lookup_array.jh != return_array.jh || !vertical && lookup_array.ji != return_array.ji)
            {
                context.jz = CalcError.Value;
                return null;
            }
            // match_mode 2 is allowed only with search_mode 1 or -1, so the modes 2 and -2 are
            // refused with it.
            if (match_mode == 2 && search_mode != 1 && search_mode != -1)
            {
                context.jz = CalcError.Value;
                return null;
            }
            // h receives the direction, both modes and context.kf; a negative result is handled as
            // not found.
            int i = lookup_array.h(val, vertical, 0, match_mode, search_mode, context.kf);
            if (i < 0)
            {
                // if_not_found is read only on a miss, and its result is returned unchanged when
                // present; without it the result is #N/A.
                var arg_not_found = args.ol(context, 3);
                if (arg_not_found != null)
                    return arg_not_found;
                context.jz = CalcError.NA;
                return null;
            }

            // For a reference, the first rectangle of the return range is copied, keeping its iwd
            // and iwe, and marked with the Row, Column and Range kinds before being narrowed to
            // the found row or column.
            if (return_array.ix == ResultKind.Reference)
            {
                // return_arrayは参照
                var sType = CalcError.None;
                var rt = return_array.ro(context.jq.Name, ref sType).First();
                var v = default(CellResult);
                v.iwd = rt.iwd;
                v.iwg = CellResultKind.Row | CellResultKind.Column | CellResultKind.Range;
                v.iwe = rt.iwe;
                // With a single-cell lookup, the whole return rectangle is kept as it is.
                if (single_value)
                {
                    v.m = rt.m;
                    v.n = rt.n;
                    v.o = rt.o;
                    v.p = rt.p;
                }
                else if (vertical)
                {
                    // Vertical: the rows shrink to the single row rt.m + i while the columns keep
                    // rt.n to rt.p. Example: return rows 5 to 9 with i of 2 give row 7.
                    v.m = rt.m + i;
                    v.n = rt.n;
                    v.o = v.m;
                    v.p = rt.p;
                }
                else
                {
                    // Horizontal: the column becomes rt.n + i while the rows keep rt.m to rt.o.
                    v.m = rt.m;
                    v.n = rt.n + i;
                    v.o = rt.o;
                    v.p = v.n;
                }

                // The narrowed rectangle is wrapped in a new CalcResultCell tied to context.jr and
                // stored through f.
                var rr = new CalcResultCell(context.jr, true);
                rr.f(v);

                return rr;
            }
            else
            {
                // return_arrayは値
                ValueGrid vs = null;
                // For values, the found row (vertical) is copied into a 1 by ji grid, or the found
                // column (horizontal) into a jh by 1 grid, one cell at a time.
                if (vertical)
                {
                    vs = new ValueGrid(1, return_array.ji, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ci = 0; ci < return_array.ji; ++ci)
                    {
                        var vi = return_array.qk(i, ci);
                        vs[0, ci] = vi;
                    }
                }
                else
                {
                    vs = new ValueGrid(return_array.jh, 1, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ri = 0; ri < return_array.jh; ++ri)
                    {
                        var vi = return_array.qk(ri, i);
                        vs[ri, 0] = vi;
                    }
                }
                // rb stores the copied grid in a CalcResultCell tied to context.jr.
                var rr = new CalcResultCell(context.jr, true);
                rr.rb(vs);

                return rr;
            }
        }
    }

    internal class XMatchDefaultFunction : FunctionBase2
    {
        public XMatchDefaultFunction()
            : base("XMATCH")
        {
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                );
            this.gx = true;
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);

            // The two-argument form fixes match_mode 0 and search_mode 1.
            var result = XMatchFunction.SearchPosition(ref ret, val, lookup_array, 0, 1, context.kf);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }
    }

    // XMATCH Version 2
    internal class XMatchTypeFunction : FunctionBase2
    {
        public XMatchTypeFunction()
            : base("XMATCH")
        {
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                , ArgType.Number
                                );
            this.gx = true;
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var match_mode = args.oo(context, 2);

            // match_mode is converted with #NUM! as its error code, and search_mode stays at 1.
            var result = XMatchFunction.SearchPosition(ref ret, val, lookup_array, (int)ArgConverter.a(match_mode, context, CalcError.Num), 1, context.kf);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }
    }

    // XMATCH Version 3
    internal class XMatchFunction : FunctionBase2
    {
        public XMatchFunction()
            : base("XMATCH")
        {
            this.m = new ArgSpecList(
                                new ArgSpec(ArgType.Element)
                                , new ArgSpec(ArgType.Value)
                                , new ArgSpec(ArgType.Number, 0, false, false)
                                , new ArgSpec(ArgType.Number, 1, false, false)
                                );
            this.gx = true;
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var match_mode = args.oo(context, 2);
            var search_mode = args.oo(context, 3);

            // Arguments are evaluated left to right, so converting search_mode can write an error
            // into ret before SearchPosition runs. SearchPosition replaces that error only on one
            // of its own early checks, and its final #N/A test leaves it in place.
            var result = XMatchFunction.SearchPosition(ref ret, val, lookup_array, (int)ArgConverter.a(match_mode, context, CalcError.Num), (int)ArgConverter.b(search_mode, ref ret), context.kf);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }

        /// <summary>
        /// Shared worker of the three XMATCH forms. It applies the same value, array, mode and
        /// shape checks as XLOOKUP, writing any failure to ret and returning 0. It then searches
        /// with h along the array's single dimension and returns a 1-based position.
        /// </summary>
        public static double SearchPosition(ref CalcError ret, CalcValue2 val, CalcReferenceResult lookup_array, int match_mode, int search_mode, bool caseSensitive)
        {
            if (val.i == CellValueType.Error)
            {
                ret = val.m;
                return 0;
            }
            if (lookup_array == null)
            {
                ret = CalcError.Value;
                return 0;
            }
            if (lookup_array.iy && lookup_array.kh == CellValueType.Error)
            {
                ret = lookup_array.km;
                return 0;
            }
            if (match_mode != 0 && match_mode != -1 && match_mode != 1 && match_mode != 2)
            {
                ret = CalcError.Value;
                return 0;
            }
            if (search_mode != 1 && search_mode != -1 && search_mode != 2 && search_mode != -2)
            {
                ret = CalcError.Value;
                return 0;
            }
            if (lookup_array.jh > 1 && lookup_array.ji > 1)
            {
                ret = CalcError.Value;
                return 0;
            }
            // Multi-area arrays give #N/A.
            if (lookup_array.jd > 1)
            {
                ret = CalcError.NA;
                return 0;
            }
            if (match_mode == 2 && search_mode != 1 && search_mode != -1)
            {
                ret = CalcError.Value;
                return 0;
            }

            // -1 remains when the array is neither one column nor one row, for example when a
            // dimension is 0, and that ends as #N/A.
            int positionIndex = -1;

            // A one-column array is searched vertically; a 1 by 1 array also takes this branch.
            if (lookup_array.ji == 1)
            {
                positionIndex = lookup_array.h(val, true, 0, match_mode, search_mode, caseSensitive);
            }
            else if (lookup_array.jh == 1)
            {
                positionIndex = lookup_array.h(val, false, 0, match_mode, search_mode, caseSensitive);
            }

            // #N/A is set only when no earlier error is already in ret.
            if (positionIndex == -1 && ret == CalcError.None)
            {
                ret = CalcError.NA;
            }

            // The result is 1-based: index 0 returns 1, and a miss (-1) returns 0 together with
            // #N/A.
            return positionIndex + 1;
        }
    }

    // INDEX 関数
    // 範囲を指定した行、列が交差する位置にある値を返します。 INDEX 関数には、配列形式と参照形式があります。
    internal class IndexRowFunction : ArrayFunctionBase
    {
        public IndexRowFunction()
            : base("INDEX")
        {
            // Two arguments: the array and one index, which selects an element of a vector or a
            // whole row of a block.
            this.m = new ArgSpecList(
                                ArgType.Value
                                , ArgType.Number
                                );
            this.gx = true;
            this.gy = LookupResultMode.LookResultAsSingleValueInDynamicArrayFormula;
        }

        /// <summary>
        /// Selects by one 1-based index: an element of a one-column or one-row array, or a row of a
        /// two-dimensional value array. Index 0 stands for everything, and each failure leaves the
        /// error in context.jz and returns the empty rr.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var array = args.ol(context, 0);

            var col_index = args.oo(context, 1);

            CalcResultCell rr = new CalcResultCell(args.hr, true);

            // An error already pending in context.jz from argument evaluation returns the empty
            // cell at once.
            if (context.jz != CalcError.None)
            {
                return rr;
            }

            // The index passes through RoundTo15Digits and is then made 0-based, so index 0
            // becomes -1, which means the whole array below.
            int ci = (int)col_index.RoundTo15Digits() - 1;
            // Any index below 0 as entered, such as -1 (ci of -2), is #VALUE!.
            if (ci < -1)
            {
                context.jz = CalcError.Value;
                return rr;
            }

            // When ji is 1, the index counts along jh, and index 0 returns the array itself.
            if (array.ji == 1)
            {
                // 行番号エラー
                if (ci >= array.jh)
                {
                    context.jz = CalcError.Ref;
                    return rr;
                }

                if (ci == -1)
                {
                    return array;
                }
                else
                {
                    // 列ベクトル
                    if (array.ix == ResultKind.Reference)
                    {
                        // For a reference, the first rectangle's iwd, iwe and iwf are kept, and
                        // its m is moved down by ci to give one cell, while n stays at the
                        // rectangle's left edge.
                        var t = array.ro(context.jq.Name, ref ret).FirstOrDefault();
                        var u = default(CellResult);
                        u.iwd = t.iwd;
                        u.iwe = t.iwe;
                        u.iwf = t.iwf;

                        u.m = t.m + ci;
                        u.n = t.n;
                        rr.jc = new CellResult[] { u };
                    }
                    else
                    {
                        // For values, the element at row ci, column 0 is stored through ra.
                        rr.ra(array.qk(ci, 0));
                    }
                    return rr;
                }
            }
            else if (array.jh == 1)
            {
                // 列番号エラー
                if (ci >= array.ji)
                {
                    context.jz = CalcError.Ref;
                    return rr;
                }

                if (ci == -1)
                {
                    return array;
                }
                else
                {
                    // 行ベクトル
                    if (array.ix == ResultKind.Reference)
                    {
                        // Same as the one-column case, with the offset applied to n instead of m.
                        var t = array.ro(context.jq.Name, ref ret).FirstOrDefault();
                        var u = default(CellResult);
                        u.iwd = t.iwd;
                        u.iwe = t.iwe;
                        u.iwf = t.iwf;

                        u.m = t.m;
                        u.n = t.n + ci;
                        rr.jc = new CellResult[] { u };
                    }
                    else
                    {
                        rr.ra(array.qk(0, ci));
                    }
                    return rr;
                }
            }
            else
            {
                // 実態が存在しない
                if (array.jd == 0)
                {
                    context.jz = CalcError.Null;
                    return rr;
                }

                // A two-dimensional reference is rejected with #REF! here; only value arrays are
                // sliced.
                if (array.ix == ResultKind.Reference)
                {
                    context.jz = CalcError.Ref;
                    return rr;
                }
                // 行番号エラー
                if (ci >= array.jh)
                {
                    context.jz = CalcError.Ref;
                    return rr;
                }

                // ci selects a whole row of the block: index 0 copies the full jh by ji grid, and
                // any other index copies that row as 1 by ji. Example: {1,2;3,4} with index 2
                // gives ci 1 and the row {3,4}.
                int iLen = array.ji;
                ValueGrid vs = null;

                if (ci == -1)
                {
                    int iHeight = array.jh;
                    vs = new ValueGrid(iHeight, iLen, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ri = 0; ri < iHeight; ++ri)
                    {
                        for (int ci2 = 0; ci2 < iLen; ++ci2)
                        {
                            vs[ri, ci2] = array.qk(ri, ci2);
                        }
                    }
                }
                else
                {
                    vs = new ValueGrid(1, iLen, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ci2 = 0; ci2 < iLen; ++ci2)
                    {
                        vs[0, ci2] = array.qk(ci, ci2);
                    }
                }

                rr.rb(vs);
            }

            return rr;
        }

    }

    internal class IndexRowColumnFunction : ArrayFunctionBase
    {
        public IndexRowColumnFunction()
            : base("INDEX")
        {
            this.m = new ArgSpecList(
                                ArgType.Value
                                , ArgType.Number
                                , ArgType.Number
                                );
            this.gx = true;
            this.gy = LookupResultMode.LookResultAsSingleValueInDynamicArrayFormula;
        }

        /// <summary>
        /// A pending error in context.jz after argument evaluation returns an empty cell. Otherwise
        /// GetSubRange does the work, and any error it reports is copied into context.jz.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var array = args.ol(context, 0);
            var row_num = args.oo(context, 1);
            var col_num = args.oo(context, 2);

            if (context.jz != CalcError.None)
            {
                return new CalcResultCell(context.jr, true);
            }

            var result = IndexRowColumnFunction.GetSubRange(context, ref ret, array, row_num, col_num);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }


        /// <summary>
        /// Picks a cell, a whole row or a whole column out of array using 1-based numbers, where 0
        /// means the whole dimension. Negative numbers give #VALUE!, numbers past jh or ji give
        /// #REF!, and two zeros return array itself. An error already in ret is kept rather than
        /// replaced. IndexAreaFunction calls this on one area of a multi-area reference.
        /// </summary>
        public static CalcReferenceResult GetSubRange(CalcContext2 context, ref CalcError ret, CalcReferenceResult array, double row_num, double col_num)
        {
            // 行番号・列番号の設定
            CalcResultCell resultObject = new CalcResultCell(array.iw, true);

            // Example: row_num 3 and col_num 0 give rowIndex 2 and colIndex -1, which selects the
            // third row across all columns.
            int rowIndex = (int)ArgConverter.a(row_num, context, CalcError.Num) - 1;
            int colIndex = (int)ArgConverter.a(col_num, context, CalcError.Num) - 1;
            if (rowIndex < -1 || colIndex < -1)
            {
                if (ret == CalcError.None)
                {
                    ret = CalcError.Value;
                }
                return resultObject;
            }
            if (rowIndex >= array.jh || colIndex >= array.ji)
            {
                if (ret == CalcError.None)
                {
                    ret = CalcError.Ref;
                }
                return resultObject;
            }

            if (rowIndex == -1 && colIndex == -1) return array;

            // アドレス抽出
            if (array.ix == ResultKind.Reference)
            {
                // Only the first rectangle of the reference is used; its iwd, iwe and iwf are
                // carried over.
                var rt = array.ro(context.jq.Name, ref ret).FirstOrDefault();
                var t = default(CellResult);
                t.iwd = rt.iwd;
                t.iwe = rt.iwe;
                t.iwf = rt.iwf;
                // Both numbers given: one cell, offset from the rectangle's top-left corner.
                if (rowIndex > -1 && colIndex > -1)
                {
                    t.m = rt.m + rowIndex;
                    t.n = rt.n + colIndex;
                }
                else if (rowIndex == -1)
                {
                    // 行
                    t.n = t.p = rt.n + colIndex;
                    // colIndex fixes one column. The row span rt.m to rt.o is copied only when
                    // rt.iwg has the Row flag; otherwise t.m and t.o keep their default values.
                    if ((rt.iwg & CellResultKind.Row) == CellResultKind.Row)
                    {
                        t.m = rt.m;
                        t.o = rt.o;
                    }
                }
                else
                {
                    // 列
                    t.m = t.o = rt.m + rowIndex;
                    // Mirror of the previous case: rowIndex fixes one row, and the column span is
                    // copied only when rt.iwg has the Column flag.
                    if ((rt.iwg & CellResultKind.Column) == CellResultKind.Column)
                    {
                        t.n = rt.n;
                        t.p = rt.p;
                    }
                }
                resultObject.jc = new CellResult[] { t };
            }
            else
            {
                // For value arrays, either a single element is stored, or a jh by 1 column
                // (row_num 0) or a 1 by ji row (col_num 0) is copied into a new grid.
                if (rowIndex > -1 && colIndex > -1)
                {
                    resultObject.ra(array.qk(rowIndex, colIndex));
                }
                else if (rowIndex == -1)
                {
                    int iHeight = array.jh;
                    ValueGrid vs = new ValueGrid(iHeight, 1, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ri = 0; ri < iHeight; ++ri)
                    {
                        vs[ri, 0] = array.qk(ri, colIndex);
                    }
                    resultObject.rb(vs);
                }
                else
                {
                    int iLen = array.ji;
                    ValueGrid vs = new ValueGrid(1, iLen, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ci = 0; ci < iLen; ++ci)
                    {
                        vs[0, ci] = array.qk(rowIndex, ci);
                    }
                    resultObject.rb(vs);
                }
            }

            return resultObject;
        }
    }

    internal class IndexAreaFunction : ArrayFunctionBase
    {
        public IndexAreaFunction()
            : base("INDEX")
        {
            this.m = new ArgSpecList(
                                ArgType.Value
                                , ArgType.Number
                                , ArgType.Number
                                , ArgType.Number
                                );
            this.gx = true;
            this.gy = LookupResultMode.LookResultAsSingleValueInDynamicArrayFormula;
        }

        /// <summary>
        /// Four-argument INDEX: area_num picks one area of a multi-area reference, counting from 1,
        /// and GetSubRange then works within that area.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var refs = args.ol(context, 0);

            var row_num = args.oo(context, 1);
            var col_num = args.oo(context, 2);
            var area_num = args.oo(context, 3);


            if (context.jz != CalcError.None)
            {
                return new CalcResultCell(context.jr, true);
            }

            // Example: area_num 2 gives ai 1, which passes when refs.jd is at least 2 and then
            // refs.qj(1) is handed on; area_num 0 gives -1 and #VALUE!.
            int ai = (int)ArgConverter.a(area_num, context, CalcError.Num) - 1;

            if (ai < 0)
            {
                context.jz = CalcError.Value;
                return new CalcResultCell(args.hr, true);
            }
            else if (ai >= refs.jd)
            {
                context.jz = CalcError.Ref;
                return new CalcResultCell(args.hr, true);
            }

            var r = IndexRowColumnFunction.GetSubRange(context, ref ret, refs.qj(ai), row_num, col_num);
            if (ret != CalcError.None)
                context.jz = ret;

            return r;
        }
    }

    //MATCH 関数
    // 検査値と一致する項目を検索し、指定された範囲における相対的な位置を返します。
    internal class MatchFunction : FunctionBase2
    {
        public MatchFunction()
            : base("MATCH")
        {
            // Three arguments: value, lookup array and match_type; MatchDefaultFunction supplies
            // match_type 1 for the two-argument form.
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                , ArgType.Number
                                );
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);
            var match_type = args.oo(context, 2);

            var result = MatchFunction.LookupPosition(ref ret, val, lookup_array, match_type, context.kf);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }

        /// <summary>
        /// Returns the 1-based position of val in a one-row or one-column array, or 0 with an error
        /// in ret. The single-value handling of the table matches LookupHorizontal. match_type goes
        /// through ArgConverter.b as the fourth argument of g, whereas the two lookups pass only 0
        /// or 1.
        /// </summary>
        public static double LookupPosition(ref CalcError ret, CalcValue2 val, CalcReferenceResult lookup_array, double match_type, bool caseSensitive)
        {
            if (val.i == CellValueType.Error)
            {
                ret = val.m;
                return 0;
            }

            if (lookup_array != null && lookup_array.jd == 1)
            {
                if (lookup_array.iy)
                {
                    switch (lookup_array.ki)
                    {
                        case CellValueType.Error:
                            ret = lookup_array.km;
                            return 0;
                        case CellValueType.Text:
                            ret = CalcError.Value;
                            return 0;
                        case CellValueType.Empty:
                        case CellValueType.Number:
                        case CellValueType.Logical:
                        case CellValueType.UserDefined:
                        case CellValueType.Lambda:
                            ret = CalcError.NA;
                            return 0;
                    }
                }

                // Stops when ret already held an error on entry.
                if (ret != CalcError.None)
                    return 0;

                int positionIndex = -1;

                // A one-column array is searched with true and a one-row array with false. A
                // two-dimensional array matches neither branch and ends as #N/A.
                if (lookup_array.ji == 1)
                {
                    positionIndex = lookup_array.g(val, true, 0, ArgConverter.b(match_type, ref ret), caseSensitive);
                }
                else if (lookup_array.jh == 1)
                {
                    positionIndex = lookup_array.g(val, false, 0, ArgConverter.b(match_type, ref ret), caseSensitive);
                }

                // #N/A is set only if converting match_type left no error.
                if (positionIndex == -1 && ret == CalcError.None)
                {
                    ret = CalcError.NA;
                }

                // 1-based: index 0 gives 1, and a miss gives 0.
                return positionIndex + 1;
            }

            // A null array, or one whose jd is not 1, is #N/A, reported here through ret.
            ret = CalcError.NA;
            return 0;
        }
    }

    internal class MatchDefaultFunction : FunctionBase2
    {
        public MatchDefaultFunction()
            : base("MATCH")
        {
            this.m = new ArgSpecList(
                                ArgType.Element
                                , ArgType.Value
                                );
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            CalcError ret = CalcError.None;

            var val = args.on(context, 0);
            var lookup_array = args.ol(context, 1);

            // match_type 1 is fixed for the two-argument form.
            var result = MatchFunction.LookupPosition(ref ret, val, lookup_array, 1, context.kf);
            if (ret != CalcError.None)
                context.jz = ret;

            return result;
        }
    }

    //OFFSET 関数
    // 指定した範囲から指定した行数および列数だけ移動した位置にある参照範囲を返します。
    internal class OffsetFunction : ArrayFunctionBase
    {
        public OffsetFunction()
            : base("OFFSET")
        {
            // Height and width are declared with NaN, and Evaluate2 treats a NaN value as keeping
            // the size taken from the base reference.
            this.m = new ArgSpecList(
                                new ArgSpec(ArgType.Value)
                                , new ArgSpec(ArgType.Number)
                                , new ArgSpec(ArgType.Number)
                                , new ArgSpec(ArgType.Number, Double.NaN, false, false)
                                , new ArgSpec(ArgType.Number, Double.NaN, false, false)
                                );
            this.gv = true;
        }

        /// <summary>
        /// Builds a new rectangle from the base reference. The top-left corner is moved by rows and
        /// cols, and the size comes from height and width or from the base. Negative sizes extend
        /// up or left from the moved corner, and the result must fit inside MaxRows and MaxColumns.
        /// Each failure sets context.jz and returns an empty cell on rs.iw.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {

            var rs = args.ol(context, 0);
            var rows = args.oo(context, 1);
            var cols = args.oo(context, 2);
            var height = args.oo(context, 3);
            var width = args.oo(context, 4);

            //!参照の妥当性をチェック
            if (rs == null || rs.ix != ResultKind.Reference || rs.jd != 1)
            {
                context.jz = CalcError.Value;
                // A null base has no iw for an empty cell, so null is returned.
                if (rs == null) return null;
                return new CalcResultCell(rs.iw, true);
            }

            //!エラーが無いか調べる
            CalcError sType = CalcError.None;
            // Only the first rectangle is used, and an error from ro stops here.
            var r = rs.ro(context.jq.Name, ref sType).FirstOrDefault();
            if (sType != CalcError.None)
            {
                context.jz = sType;
                return new CalcResultCell(rs.iw, true);
            }

            // 左上セル行: 算出
            int lineNo = r.m + (int)ArgConverter.a(rows, context, CalcError.Num);
            // 左上セル列: 算出
            int columnNo = r.n + (int)ArgConverter.a(cols, context, CalcError.Num);
            // 行・列　等、範囲エラー判定呼出（左上セルのみ）
            if (lineNo < 0 || columnNo < 0 || lineNo >= CalcOperand.MaxRows || columnNo >= CalcOperand.MaxColumns)
            {
                // Only the moved corner is tested here. Example: a corner with m of 2 and rows -3
                // gives lineNo -1, which is #REF! before any size is looked at.
                context.jz = CalcError.Ref;
                return new CalcResultCell(rs.iw, true);
            }

            // 高さ算出
            int valueH = r.y;
            // valueH starts from r.y and is replaced only when height is a number.
            if (!Double.IsNaN(height)) valueH = (int)ArgConverter.a(height, context, CalcError.Num);

            // 幅算出
            int valueW = r.z;
            if (!Double.IsNaN(width)) valueW = (int)ArgConverter.a(width, context, CalcError.Num);

            // 行（高さ）修正：上合わせ
            if (valueH < 0)
            {
                // A negative height counts upward from lineNo, including it. Example: lineNo 3 and
                // height -2 pass the test (-2 + 3 + 1 = 2), then lineNo becomes 2 and valueH 2,
                // covering rows 2 and 3; height -5 would give -1 and #REF!.
                if (valueH + lineNo + 1 < 0)
                {
                    context.jz = CalcError.Ref;
                    return new CalcResultCell(rs.iw, true);
                }
                lineNo = lineNo + valueH + 1;
                valueH = -valueH;
            }

            // 行（幅）修正：左合わせ
            if (valueW < 0)
            {
                // Same rule for width, extending left from columnNo.
                if (valueW + columnNo + 1 < 0)
                {
                    context.jz = CalcError.Ref;
                    return new CalcResultCell(rs.iw, true);
                }
                columnNo = columnNo + valueW + 1;
                valueW = -valueW;
            }

            // 大きさエラー兼存在チェック
            if (valueH <= 0 || valueW <= 0
                || lineNo + valueH > CalcOperand.MaxRows || columnNo + valueW > CalcOperand.MaxColumns)
            {
                // A zero height or width, or a rectangle whose end passes MaxRows or MaxColumns,
                // is #REF!. Example: lineNo of MaxRows - 1 with valueH 2 ends one row past the
                // limit.
                context.jz = CalcError.Ref;
                return new CalcResultCell(rs.iw, true);
            }

            // The new rectangle keeps r's iwd, iwe and iwf and gets inclusive ends o and p, so
            // valueH 2 starting at row 2 ends at row 3.
            var s = default(CellResult);
            s.iwd = r.iwd;
            s.iwe = r.iwe;
            s.iwf = r.iwf;

            // 矩形
            s.iwg = CellResultKind.Row | CellResultKind.Column | CellResultKind.Range;
            s.m = lineNo;
            s.n = columnNo;
            s.o = lineNo + valueH - 1;
            s.p = columnNo + valueW - 1;

            // The workbook turns the rectangle into a reference result, which is then tied to
            // context.jr and passed to rd with true.
            CalcReferenceResult ro = context.jq.Workbook.eb(s, false);
            ro.iw = context.jr;
            ro.rd(true);
            return ro;
        }
    }

    internal class TransposeFunction : ArrayFunctionBase
    {
        public TransposeFunction()
            : base("TRANSPOSE")
        {
            this.m = new ArgSpecList(
                                ArgType.Value
                                );
        }

        /// <summary>
        /// Swaps the rows and columns of a multi-cell argument into a new grid when the argument is
        /// a value array or the formula kind is not General. Otherwise a value argument is returned
        /// as it is, and a reference is reduced to one value through a.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            CalcReferenceResult rs = args.ol(context, 0);

            CalcResultCell rr = new CalcResultCell(rs.iw, true);

            int rowCount = rs.jh;
            int colCount = rs.ji;
            // An empty argument, for example one with 0 rows, is #NULL!.
            if (rowCount <= 0 || colCount <= 0)
            {
                context.jz = CalcError.Null;
                return rr;
            }

            if (rowCount > 1 || colCount > 1)
            {
                if (rs.ix == ResultKind.Value || args.hm != FormulaKind.General)
                {
                    // The grid is colCount by rowCount, and vs[ci, ri] takes rs.qk(ri, ci). A 2 by
                    // 3 input therefore gives a 3 by 2 result whose row 0 is the input's column 0.
                    ValueGrid vs = new ValueGrid(colCount, rowCount, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                    for (int ci = 0; ci < colCount; ++ci)
                    {
                        for (int ri = 0; ri < rowCount; ++ri)
                        {
                            vs[ci, ri] = rs.qk(ri, ci);
                        }
                    }
                    rr.rb(vs);
                    return rr;
                }
            }

            // Reached for a single cell, or for a multi-cell reference in a General formula.
            if (rs.ix == ResultKind.Value)
            {
                // そのまま返却
                return rs;
            }

            // 値に変換
            rr.ra(rs.a(context));
            return rr;
        }
    }

    internal class IndirectFunction : ReferenceFunction
    {
        public IndirectFunction()
            : base("INDIRECT")
        {
            this.m = new ArgSpecList(
                                ArgType.Text
                                , ArgType.Logical
                                );
            this.gv = true;
        }

        public override IEnumerable<CellResult> EnumerateResults(CalcContext2 context, Dependency args)
        {
            var reference_text = args.op(context, 0);
            var a1_or_r1c1 = args.oq(context, 1);

            // The a1_or_r1c1 flag goes to ResolveReferences as its a1 parameter.
            return IndirectFunction.ResolveReferences(context, reference_text, a1_or_r1c1);
        }

        /// <summary>
        /// Resolves reference_text through Formulas.SearchCells of context.jq, inverting the a1
        /// flag before passing it on. Null or empty text gives #REF! and null. Any exception from
        /// SearchCells is swallowed and also ends in #REF! and null.
        /// </summary>
        public static IEnumerable<CellResult> ResolveReferences(CalcContext2 context, string reference_text, bool a1)
        {
            if (string.IsNullOrEmpty(reference_text))
            {
                context.jz = CalcError.Ref;
                return null;
            }

            try
            {
                return context.jq.Formulas.SearchCells(reference_text, context, !a1);
            }
            catch
            { }

            context.jz = CalcError.Ref;
            return null;
        }
    }

    internal class IndirectSimpleFunction : ReferenceFunction
    {
        public IndirectSimpleFunction()
            : base("INDIRECT")
        {
            this.m = new ArgSpecList(
                                ArgType.Text
                                );
            this.gv = true;
        }

        public override IEnumerable<CellResult> EnumerateResults(CalcContext2 context, Dependency args)
        {
            var reference_text = args.op(context, 0);

            // The one-argument form passes true for a1, which SearchCells then receives as false.
            return IndirectFunction.ResolveReferences(context, reference_text, true);
        }
    }

    internal class HyperlinkFunction : TextFunctionBase
    {
        public HyperlinkFunction()
            : base("HYPERLINK")
        {
            this.m = new ArgSpecList(ArgType.Text, 2);
        }

        /// <summary>
        /// The order of the tests matters: when context.kb is set, the location is returned even if
        /// a friendly name was given.
        /// </summary>
        public override string EvaluateText(CalcContext2 context, Dependency args)
        {
            var link_location = args.op(context, 0);
            var friendly_name = args.op(context, 1);

            // 数式変換時は、第1引数のLocationじゃなければならない
            if (context.kb) return link_location;

            // 第2引数のFriendly名が存在したら、そっち優先する
            if (friendly_name != null) return friendly_name;

            return link_location;
        }
    }

    internal class FormulaTextFunction : TextFunctionBase
    {
        public FormulaTextFunction()
            : base("FORMULATEXT")
        {
            this.m = new ArgSpecList(ArgType.Element);
        }
        /// <summary>
        /// Takes the first rectangle of the argument reference and reads text with hf from
        /// context.jq.Workbook.cz[lstRef.iwe] at lstRef.m + context.jx and lstRef.n + context.jy.
        /// The result is returned with "=" in front. An error from ro is passed through with an
        /// empty string.
        /// </summary>
        public override string EvaluateText(CalcContext2 context, Dependency args)
        {
            var refText = args.ol(context, 0);

            CalcError sType = CalcError.None;
            var lstRef = refText.ro(context.jq.Name, ref sType).First();
            if (sType != CalcError.None)
            {
                context.jz = sType;
                return string.Empty;
            }
            var strTempVal = context.jq.Workbook.cz[lstRef.iwe].hf(lstRef.m + context.jx, lstRef.n + context.jy, false, false, false);

            // Only text of 1 to 8192 characters is accepted: a length of 10 passes and gets "="
            // prepended, while null, empty or 8193-character text gives #N/A and an empty string.
            if (strTempVal != null && strTempVal.Length > 0 && strTempVal.Length <= 8192)
            {
                return "=" + FormulaTextFunction.FormatFormula(strTempVal, context.jr);
            }
            else
            {
                context.jz = CalcError.NA;
                return string.Empty;
            }
        }

        private static string FormatFormula(string formula, IEvaluationOptions source)
        {
            FormatContext iFormat = source.ia;
            // This build keeps a formula in one form whatever the culture (RangeImpl.FormulaLocal
            // reads as Formula), so the cell's formula text is given as it is stored.
            string value = formula;
            return value;
        }
    }

    internal class FilterXmlFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Format of the last number ConvertNode parsed, or null when the last converted node was
        /// text. Format returns it, so it reflects whichever node this instance converted most
        /// recently.
        /// </summary>
        private string numberFormat;
        /// <summary>
        /// One parser per function instance, used for the text of every node.
        /// </summary>
        private readonly ValueParseUtil valueParser = new ValueParseUtil();

        public FilterXmlFunction()
            : base("FILTERXML")
        {
            this.m = new ArgSpecList(
                                ArgType.Text
                                , 2
                                );
        }

        public override bool IsCacheable
        {
            get
            {
                return true;
            }
        }

        public override string Format(FormatContext settings)
        {
            return this.numberFormat;
        }

        /// <summary>
        /// Returns null at once when context.jz already holds an error. Any exception from parsing
        /// the XML or running the XPath is caught and becomes #VALUE!, and so does a result that is
        /// null or has Size 0.
        /// </summary>
        public ValueGrid Execute(CalcContext2 context, Dependency args)
        {
            if (context.jz != CalcError.None) return null;

            var xml = args.op(context, 0);
            var xPath = args.op(context, 1);

            try
            {
                // The FormatContext of context.jr drives how node texts are parsed as numbers.
                var convertionInfo = context.jr.ia;
                ValueGrid ret = SelectValues(xml, xPath, convertionInfo);
                if (ret == null || ret.Size == 0)
                {
                    context.jz = CalcError.Value;
                    return null;
                }
                return ret;
            }
            catch (Exception)
            {
                context.jz = CalcError.Value;
            }

            return null;
        }

        private ValueGrid SelectValues(string xml, string xPath, FormatContext settings)
        {
            var doc = new XmlDocument();
            // With no resolver set, LoadXml does not fetch external DTDs or entities.
            doc.XmlResolver = null;
            doc.LoadXml(xml);

            // Namespace prefixes declared in the document are registered so the XPath can use
            // them.
            var mgr = CreateNamespaceManager(doc);

            var nodes = doc.SelectNodes(xPath, mgr);

            // Only element nodes are kept, so an XPath that selects attributes or text nodes
            // contributes nothing. Each element is converted in document order and stacked into
            // one column.
            return ValueGrid.a(ToTwoDimensional(System.Linq.Enumerable.OfType<XmlElement>(nodes).Select(node => ConvertNode(node, settings))));
        }

        /// <summary>
        /// Collects namespace nodes from every element, keeping only those whose URI is not also in
        /// scope on the element's parent. Each declaration is therefore taken where it appears
        /// instead of once per descendant that inherits it.
        /// </summary>
        private static XmlNamespaceManager CreateNamespaceManager(XmlDocument doc)
        {
            var mgr = new XmlNamespaceManager(doc.NameTable);

            // Add namespaces used in the XML document to the XmlNamespaceManager
            foreach (XmlAttribute att in System.Linq.Enumerable.OfType<XmlAttribute>(doc.SelectNodes("//namespace::*[not(. = ../../namespace::*)]")))
            {
                const string xmlns = "xmlns";

                // Only attributes whose content is a single text node are registered.
                if (att.ChildNodes.Count == 1 && att.FirstChild is XmlText)
                {
                    var prefix = att.LocalName;

                    // "xmlns:" プレフィックスは取得できないため
                    //  "xmlns" だった場合は空文字を入れる
                    var prefixToAdd = prefix == xmlns ? string.Empty : prefix;

                    mgr.AddNamespace(prefixToAdd, att.FirstChild.Value);
                }
            }

            return mgr;
        }

        /// <summary>
        /// An element holding exactly one text node becomes a number when valueParser.c returns
        /// true, and otherwise the text itself. Empty elements, and elements with a child element
        /// or several children, such as &lt;b&gt;&lt;c&gt;1&lt;/c&gt;&lt;/b&gt;, become a #VALUE!
        /// value. Every text conversion overwrites numberFormat.
        /// </summary>
        public CalcValue2 ConvertNode(XmlNode node, FormatContext settings)
        {
            if (node.ChildNodes.Count == 1 && node.FirstChild is XmlText)
            {

                string text = node.FirstChild.Value;
                if (this.valueParser.c(text, out var number, out var format, settings))
                {
                    this.numberFormat = format;
                    return new CalcValue2()
                    {
                        j = number
                    };
                }
                else
                {
                    this.numberFormat = null;
                    return new CalcValue2()
                    {
                        n = text
                    };
                }
            }

            return new CalcValue2() { m = CalcError.Value };
        }
        /// <summary>
        /// Turns a sequence into an n by 1 array, or null when it is empty. A collection is copied
        /// straight into an array of its Count. Other sequences fill a buffer of 4 rows that
        /// doubles when full, and the buffer is then trimmed to the item count.
        /// </summary>
        public static T[,] ToTwoDimensional<T>(IEnumerable<T> values)
        {
            T[,] vs = null;
            var itemCount = 0;

            if (values is ICollection<T> collection)
            {
                itemCount = collection.Count;

                if (0 < itemCount)
                {
                    vs = new T[itemCount, 1];
                    var index = 0;
                    foreach (var value in values)
                    {
                        vs[index, 0] = value;
                        index++;
                    }
                }
            }
            else
            {
                foreach (var value in values)
                {
                    if (vs is null)
                    {
                        vs = new T[4, 1];
                    }
                    else if (vs.Length == itemCount)
                    {
                        // Example: with 5 items, the 4-row buffer is full when the fifth arrives,
                        // grows to 8, and is trimmed to 5 after the loop. checked turns an
                        // overflowing doubling into an OverflowException.
                        T[,] newVs = new T[checked(itemCount * 2), 1];
                        System.Array.Copy(vs, 0, newVs, 0, itemCount);

                        vs = newVs;
                    }
                    vs[itemCount, 0] = value;
                    itemCount++;
                }
            }

            // For an n by 1 array, Length equals the row count, so the flat Array.Copy of
            // itemCount elements copies exactly the first itemCount rows.
            if ((vs != null) && (itemCount != vs.Length))
            {
                var newVs = new T[itemCount, 1];
                System.Array.Copy(vs, newVs, itemCount);

                vs = newVs;
            }

            return vs;
        }

        /// <summary>
        /// A null grid from Execute, with its error already in context.jz, gives null; any other
        /// grid is wrapped in a CalcResultCell tied to context.jr.
        /// </summary>
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            var rg = this.Execute(context, args);
            if (rg == null)
            {
                return null;
            }

            CalcResultCell rr = new CalcResultCell(context.jr, true);
            rr.rb(rg);
            return rr;
        }
    }

    // 小関数
    internal static class ReferenceWriter
    {
        /// <summary>
        /// Writes sheetName followed by "!", quoting it when CellResult.NeedsQuotes says so and
        /// doubling every single quote inside. Example: Q1's data becomes 'Q1''s data'! when
        /// quoting applies. A null or empty name writes nothing at all, not even the "!".
        /// </summary>
        public static void AppendSheetName(StringBuilder builder, string sheetName)
        {
            if (sheetName != null && sheetName.Length > 0)
            {
                if (CellResult.NeedsQuotes(sheetName))
                {
                    builder.Append('\'');
                    builder.Append(sheetName.Replace("'", "''")); // エスケープ
                    builder.Append('\'');
                }
                else
                {
                    builder.Append(sheetName);
                }
                builder.Append('!');
            }
        }

        /// <summary>
        /// Writes a 1-based column number as letters, preceded by "$" when not relative. Each
        /// letter is inserted at the starting length, in front of the letters already written.
        /// Example: 28 gives (27 % 26) = 1, so 'B'; the column then becomes 1, which puts 'A' in
        /// front, giving "AB". A column of 0 or below writes no letters.
        /// </summary>
        public static void AppendColumnLetters(StringBuilder builder, int column, bool relative)
        {
            if (!relative) builder.Append('$');
            int len = builder.Length;
            while (column > 0)
            {
                builder.Insert(len, (char)('A' + ((column - 1) % 26)));
                column = (column - 1) / 26;
            }
        }

        /// <summary>
        /// The bracketed form writes name[index] and leaves out the brackets when index is 0; the
        /// plain form appends the index directly after the name.
        /// </summary>
        public static void AppendIndexedName(StringBuilder builder, string name, int index, bool bracketed)
        {
            builder.Append(name);

            if (bracketed)
            {
                if (index != 0)
                {
                    builder.Append('[');
                    builder.Append(index.ToString(FormatContext.e.i));
                    builder.Append(']');
                }
            }
            else
            {
                builder.Append(index);
            }
        }

        /// <summary>
        /// Writes the row number exactly as given, with "$" first when not relative; no conversion
        /// to 1-based happens here.
        /// </summary>
        public static void AppendRowNumber(StringBuilder builder, int row, bool relative)
        {
            if (!relative) builder.Append('$');
            builder.Append(row);
        }
    }
}
