/*
 * Evaluates the logical worksheet functions FALSE, TRUE, NOT, OR, XOR, IF, IFERROR, IFNA, IFS and
 * SWITCH, each class passing its function name to its base constructor and overriding one
 * evaluation method. OR and XOR share BooleanAggregator, which folds every argument into one bool
 * with a supplied operator, first over plain values and then over the range or array arguments it
 * set aside. Errors travel by storing a CalcError in context.jz and returning a placeholder
 * result, and IFS, SWITCH and IFERROR test context.jz before going on. IFS has a scalar path and a
 * grid path, where one element-wise result per condition pair is merged into a ValueGrid and the
 * earliest pair that fills a cell keeps it.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// Calculate logical functions.
    /// </summary>
    internal static class BooleanAggregator
    {
        /// <summary>
        /// Combines the logical values of all arguments with the given operator.
        /// </summary>
        public static bool AggregateLogical(CalcContext2 context, Dependency args, bool initial, System.Func<bool, bool, bool> combine)
        {
            // found becomes true once any argument yields a logical value; if none does, the
            // method ends with #VALUE! instead of returning initial.
            var found = false;
            var result = initial;
            // Range and array arguments are collected here and read only after every plain
            // argument has been folded in, so an error in any plain argument returns before a
            // single range is scanned.
            var deferred = new System.Collections.Generic.List<CalcReferenceResult>();
            for (int i = 0, iCount = args.hn; i < iCount; i++)
            {
                var param = args.ol(context, i);
                bool v;
                bool hasValue;
                // A null argument counts as FALSE and still sets found, so OR with nothing but
                // omitted arguments gives FALSE, not #VALUE!.
                if (param == null)
                {
                    v = false;
                    hasValue = true;
                }
                else
                {
                    // Any argument that is not ResultKind.Value, or has iz set, goes to deferred;
                    // only the rest is read directly here.
                    if (param.ix == ResultKind.Value && !param.iz)
                    {
                        switch (param.kh)
                        {
                            case CellValueType.Empty:
                                v = false;
                                hasValue = true;
                                break;
                            case CellValueType.Number:
                                // Numbers count as TRUE when their magnitude is at least 1e-15, so
                                // 0.5 and -2 give TRUE while 1e-16 and 0 give FALSE.
                                v = System.Math.Abs(param.rp(context)) >= 1e-15;
                                hasValue = true;
                                break;
                            case CellValueType.Text:
                            {
                                var s = param.rq(context);
                                // Text is accepted only when it equals "true" or "false" ignoring
                                // case; any other text is skipped without an error and does not
                                // set found.
                                if (System.String.Equals(s, "true", System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    v = true;
                                    hasValue = true;
                                }
                                else if (System.String.Equals(s, "false",
                                             System.StringComparison.InvariantCultureIgnoreCase))
                                {
                                    v = false;
                                    hasValue = true;
                                }
                                else
                                {
                                    // continue goes straight to the next argument, so skipped text
                                    // never reaches the combine step below.
                                    continue;
                                }

                                break;
                            }
                            case CellValueType.Logical:
                                v = param.rr(context);
                                hasValue = true;
                                break;
                            // An error argument stops evaluation at once: its error is stored in
                            // context.jz and false is returned, whatever the remaining arguments
                            // hold.
                            case CellValueType.Error:
                                context.jz = param.km;
                                return false;
                            default:
                                // Any other value type, such as UserDefined or Lambda, yields
                                // #VALUE!.
                                context.jz = CalcError.Value;
                                return false;
                        }
                    }
                    else
                    {
                        hasValue = false;
                        v = false;
                        deferred.Add(param);
                    }
                }

                if (hasValue)
                {
                    found = true;
                    // Worked example for XOR with initial false over TRUE, 1 and "false":
                    // false^true = true, true^true = false, false^false = false, so the result is
                    // FALSE.
                    result = combine.Invoke(result, v);
                }
            }

            foreach (var param in deferred)
            {
                // The type list names Number, Error and Logical; pooled, when non-null, gets pq
                // called once this argument has been read by either branch below.
                var bounds = param.rs(ArrayFlags.PoolAllocatedItems, out var pooled,
                    new[] { CellValueType.Number, CellValueType.Error, CellValueType.Logical });
                var handled = false;
                if (bounds != null)
                {
                    // When bounds and its writer are both non-null, items are read positionally
                    // over bounds.it × bounds.iu entries; otherwise the fallback loop further down
                    // reads this argument.
                    var writer = bounds.px();
                    if (writer != null)
                    {
                        handled = true;
                        for (int i = 0, iCount = bounds.it * bounds.iu; i < iCount; i++)
                        {
                            writer.a();
                            var item = writer.j;
                            bool v;
                            bool hasValue;
                            switch (item.h)
                            {
                                // Inside ranges only numbers and logicals count; text and empty
                                // items fall to default and are ignored, unlike plain text
                                // arguments, which may be "true" or "false".
                                case CellValueType.Number:
                                    v = System.Math.Abs(item.j) >= 1e-15;
                                    hasValue = true;
                                    break;
                                case CellValueType.Logical:
                                    v = item.l;
                                    hasValue = true;
                                    break;
                                // An error item anywhere in a range also ends evaluation with that
                                // error in context.jz.
                                case CellValueType.Error:
                                    context.jz = item.m;
                                    return false;
                                default:
                                    v = false;
                                    hasValue = false;
                                    break;
                            }

                            if (hasValue)
                            {
                                found = true;
                                result = combine.Invoke(result, v);
                            }
                        }
                    }
                }

                // Fallback taken when bounds or its writer is null; pz is called before the qd
                // loop and qn after it.
                if (!handled)
                {
                    param.pz();
                    while (param.qd(out var item))
                    {
                        bool v;
                        bool hasValue;
                        switch (item.h)
                        {
                            case CellValueType.Number:
                                v = System.Math.Abs(item.j) >= 1e-15;
                                hasValue = true;
                                break;
                            case CellValueType.Logical:
                                v = item.l;
                                hasValue = true;
                                break;
                            case CellValueType.Error:
                                context.jz = item.m;
                                return false;
                            default:
                                v = false;
                                hasValue = false;
                                break;
                        }

                        if (hasValue)
                        {
                            found = true;
                            result = combine.Invoke(result, v);
                        }
                    }

                    param.qn();
                }

                pooled?.pq();
            }

            // Example: OR over a range holding only text never sets found and so gives #VALUE!.
            if (!found)
            {
                context.jz = CalcError.Value;
                return false;
            }
            return result;
        }
    }

    /// <summary>
    /// Represents the FALSE function.
    /// </summary>
    internal class FalseFunction : lh
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="FalseFunction"/> class.
        /// </summary>
        public FalseFunction()
            : base(new[] { "FALSE" })
        {
        }

        public override bool Evaluate(CalcContext2 context, Dependency args) => false;
    }

    /// <summary>
    /// NOT declares a Logical argument and returns the negation of the bool oq yields for argument
    /// 0.
    /// </summary>
    internal class NotFunction : lh
    {
        public NotFunction()
            : base(new[] { "NOT" })
        {
            m = new ArgSpecList(ArgType.Logical, 1);
        }

        public override bool Evaluate(CalcContext2 context, Dependency args) => !args.oq(context, 0);
    }

    /// <summary>
    /// OR folds with | from false, so it is TRUE once any counted value is TRUE and FALSE when all
    /// counted values are FALSE.
    /// </summary>
    internal class OrFunction : lh
    {
        public OrFunction()
            : base(new[] { "OR" })
        {
            n = new ArgSpecList(new[] { ArgType.Value });
        }

        public override bool Evaluate(CalcContext2 context, Dependency args) => BooleanAggregator.AggregateLogical(context, args, false, (x, y) => x | y);
    }

    /// <summary>
    /// Represents the TRUE function.
    /// </summary>
    internal class TrueFunction : lh
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="TrueFunction"/> class.
        /// </summary>
        public TrueFunction()
            : base(new[] { "TRUE" })
        {
        }

        public override bool Evaluate(CalcContext2 context, Dependency args) => true;
    }

    /// <summary>
    /// XOR folds with ^ from false, so the result is TRUE when an odd number of counted values are
    /// TRUE; TRUE, TRUE, TRUE gives TRUE and TRUE, TRUE gives FALSE.
    /// </summary>
    internal class XorFunction : lh
    {
        public XorFunction()
            : base(new[] { "XOR" })
        {
            n = new ArgSpecList(new[] { ArgType.Value });
        }

        public override bool Evaluate(CalcContext2 context, Dependency args) => BooleanAggregator.AggregateLogical(context, args, false, (x, y) => x ^ y);
    }


    /// <summary>
    /// Three-argument IF: the condition picks argument 1 or argument 2, and that argument's result
    /// is returned unchanged, so a reference stays a reference.
    /// </summary>
    internal class IfFunction : ArrayFunctionBase
    {
        public IfFunction()
            :
            base(new[] { "IF" })
        {
            m = new ArgSpecList(new[] { new ArgSpec(ArgType.Logical), new ArgSpec(ArgType.Value), new ArgSpec(ArgType.Value) });
            this.gy = CalcMode.LookResultAsSingleValue;
            this.ha = true;
        }

        public override CalcReferenceResult ResolveReference(CalcContext2 context, Dependency args)
        {
            CalcReferenceResult v = null;
            // Only the chosen branch is fetched through ol; the other branch is never read here.
            if (args.oq(context, 0))
                v = args.ol(context, 1);
            else
                v = args.ol(context, 2);

            // An omitted branch gives null from ol and is replaced by a new CalcResultCell built
            // from args.hr.
            if (v == null)
                v = new CalcResultCell(args.hr, true);
            return v;
        }

        public override CalcReferenceResult ResolveValue(CalcContext2 context, Dependency args)
        {
            var cond = args.oq(context, 0);
            // Unlike ResolveReference, this path tests context.jz after reading the condition and
            // returns a cell holding that error through qz instead of any branch.
            if (context.jz != CalcError.None)
            {
                var res1 = new CalcResultCell(context.jr, true);
                res1.qz(context.jz);
                return res1;
            }

            CalcReferenceResult v;
            if (cond)
                v = args.ol(context, 1);
            else
                v = args.ol(context, 2);
            if (v == null)
                v = new CalcResultCell(args.hr, true);
            return v;
        }
    }

    /// <summary>
    /// Represents the IF function.
    /// </summary>
    internal class IfSimpleFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="IfSimpleFunction"/> class.
        /// </summary>
        public IfSimpleFunction()
            :
            base(new[] { "IF" })
        {
            m = new ArgSpecList(new[] { new ArgSpec(ArgType.Logical), new ArgSpec(ArgType.Value) });
            this.gy = CalcMode.LookResultAsSingleValue;
            this.ha = true;
        }

        /// <summary>
        /// Two-argument IF without an else branch: a false condition returns a cell on which
        /// qy(false) is called, and a true condition with an omitted second argument returns a cell
        /// on which qw(0) is called.
        /// </summary>
        public override CalcReferenceResult ResolveReference(CalcContext2 context, Dependency args)
        {
            var v1 = args.oq(context, 0);
            if (v1)
            {
                var v = args.ol(context, 1);
                if (v != null)
                    return v;
                CalcResultCell vReture = new CalcResultCell(args.hr, true);
                vReture.qw(0);
                return vReture;
            }

            CalcResultCell vFail = new CalcResultCell(args.hr, true);
            vFail.qy(false);
            return vFail;
        }

        public override CalcReferenceResult ResolveValue(CalcContext2 context, Dependency args)
        {
            var reader = args.hp;
            // Per element, x goes through CalcHelper.u with reader; an error from it becomes that
            // element's error, true passes y through and false gives a logical FALSE element.
            return cs.a(context, args, false, (x, y) =>
            {
                var ec = CalcError.None;
                var condition = GrapeCity.Documents.Excel.CalcHelper.u(x, ref ec, reader);
                if (ec != CalcError.None)
                {
                    return new CalcValue2 { m = ec };
                }

                if (condition)
                    return y;
                else
                    return new CalcValue2 { l = false };
            }, true, 0, 1);
        }
    }

    /// <summary>
    /// Represents the IFERROR function.
    /// </summary>
    internal class IfErrorFunction : le
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="IfErrorFunction"/> class.
        /// </summary>
        public IfErrorFunction()
            : base(new[] { "IFERROR" })
        {
            m = new ArgSpecList(new[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
        }

        /// <inheritdoc />
        protected override CalcValue2 EvaluateElement(CalcContext2 context, Dependency args)
        {
            // context.jz is examined only after argument 0 has been read.
            var v = args.on(context, 0);
            CalcValue2? vFail = null;
            var keepError = context.ka;
            var prm0 = args.ol(context, 0);
            // When argument 0 is non-null and its iv is set, the result is #CALC! and argument 1
            // is not read.
            if (prm0 != null && prm0.iv)
                return new CalcValue2 { m = CalcError.Calc };
            if (context.jz != 0)
            {
                // With context.ka set, the error from argument 0 is left in context.jz and an
                // empty CalcValue2 is returned instead of the fallback.
                if (keepError)
                    return new CalcValue2();
                v = new CalcValue2 { m = context.jz };
                // ri is called before argument 1 is read, so the fallback is evaluated after this
                // step rather than with the earlier error still handled as above.
                context.ri();

                vFail = args.on(context, 1);
            }
            else if (v.b(context) == CellValueType.Error)
            {
                vFail = args.on(context, 1);
            }
            else
            {
                // A non-error value is returned as it is.
                vFail = v;
            }

            if (vFail == null)
            {
                vFail = new CalcValue2 { j = 0 };
            }

            return vFail.Value;
        }
    }

    /// <summary>
    /// Represents the IFNA function.
    /// </summary>
    internal class IfNaFunction : le
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="IfNaFunction"/> class.
        /// </summary>
        public IfNaFunction()
            : base(new[] { "IFNA" })
        {
            m = new ArgSpecList(new[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Element) });
        }

        /// <inheritdoc />
        protected override CalcValue2 EvaluateElement(CalcContext2 context, Dependency args)
        {
            var v = args.on(context, 0);
            if (context.jz != 0)
            {
                // Only #N/A in context.jz leads to argument 1, after ri is called; any other
                // pending error stays in context.jz and an empty value is returned.
                if (context.jz == CalcError.NA)
                {
                    context.ri();
                    return args.on(context, 1);
                }
                else
                    return new CalcValue2();
            }

            // An #N/A value returned as data also goes to argument 1, while any other error value
            // is copied into context.jz; IFNA over #DIV/0! therefore leaves #DIV/0!.
            if (v.b(context) == CellValueType.Error)
            {
                if (v.m == CalcError.NA)
                    return args.on(context, 1);
                context.jz = v.m;
                return new CalcValue2();
            }

            return v;
        }
    }

    /// <summary>
    /// Represents the IFS function.
    /// </summary>
    internal class IfsFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="IfsFunction"/> class.
        /// </summary>
        public IfsFunction()
            : base(new[] { "IFS" })
        {
            n = new ArgSpecList(new[] { new ArgSpec(ArgType.Element), new ArgSpec(ArgType.Value) });
            this.gy = CalcMode.LookResultAsSingleValue;
            this.ha = true;
        }

        /// <inheritdoc />
        public override CalcReferenceResult ResolveReference(CalcContext2 context, Dependency args)
        {
            // vFail is the one result cell used for every outcome: a pending error, a matched
            // value or the final #N/A.
            var vFail = new CalcResultCell(args.hr, true);
            if (context.jz != 0)
                return vFail;
            var paramT = args.oj(0);
            // Arguments must come as condition/value pairs, so an odd count or more than 254
            // arguments (127 pairs) gives #VALUE!.
            if (paramT.hn % 2 != 0 || paramT.hn > 254)
            {
                context.jz = CalcError.Value;
                return vFail;
            }

            // Pairs are scanned in order and the first true condition wins; conditions after it
            // are not read.
            for (var paramIndex = 0; paramIndex < paramT.hn; paramIndex += 2)
            {
                var cond = paramT.ol(context, paramIndex);
                // A null condition is skipped, the same as FALSE.
                if (cond != null)
                {
                    var isT = false;
                    var condV = cond.a(context);
                    switch (condV.h)
                    {
                        case CellValueType.Number:
                            // Each type case sets isT and then jumps to default with goto, so the
                            // match step below is shared.
                            isT = GrapeCity.Documents.Excel.CalcHelper.r(condV.j);
                            goto default;
                        case CellValueType.Text:
                            var e = context.jz;
                            // When CalcHelper.s leaves an error in e, it is copied to context.jz
                            // and IFS stops with vFail.
                            isT = GrapeCity.Documents.Excel.CalcHelper.s(condV.a(args.hp), ref e);
                            context.jz = e;
                            if (context.jz != 0)
                                return vFail;
                            goto default;
                        case CellValueType.Logical:
                            isT = condV.l;
                            goto default;
                        // An error condition returns that error at once, even if a later pair
                        // would match.
                        case CellValueType.Error:
                            vFail.qz(condV.m);
                            return vFail;
                        default:
                            if (isT)
                            {
                                var prm = paramT.ol(context, paramIndex + 1);
                                // A matching pair with an omitted value gives a cell set through
                                // qw(0); otherwise the value argument is copied into vFail through
                                // rc.
                                if (prm == null)
                                {
                                    vFail.qw(0);
                                }
                                else
                                    vFail.rc(context, prm);
                                return vFail;
                            }

                            break;
                    }
                }
            }

            // No true condition gives #N/A; IFS(FALSE,1,FALSE,2) scans both pairs and ends here.
            vFail.qz(CalcError.NA);
            return vFail;
        }

        /// <inheritdoc />
        public override CalcReferenceResult ResolveValue(CalcContext2 context, Dependency args)
        {
            var vThis = this;
            var output = new CalcResultCell(args.hr, true);
            if (context.jz != 0)
                return output;
            var paramThis = args.oj(0);
            if (paramThis.hn % 2 != 0 || paramThis.hn > 254)
            {
                context.jz = CalcError.Value;
                return output;
            }

            // alloc stays true only while no condition has jh or ji above 1; then ri is called on
            // context and the scalar ResolveReference path is used.
            bool alloc = true;
            for (var paramIndex = 0; paramIndex < paramThis.hn; paramIndex += 2)
            {
                var cond = paramThis.ol(context, paramIndex);
                if (cond != null)
                {
                    if (cond.jh > 1 || cond.ji > 1)
                    {
                        alloc = false;
                        break;
                    }
                }
            }

            if (alloc)
            {
                context.ri();
                return vThis.ResolveReference(context, args);
            }

            // The grid takes the largest jh and the largest ji over all conditions, so a condition
            // with jh 3, ji 1 and another with jh 1, ji 4 give a 3 × 4 grid.
            var maxRow = 0;
            var maxColumn = 0;
            for (var paramIndex = 0; paramIndex < paramThis.hn; paramIndex += 2)
            {
                var cond = paramThis.ol(context, paramIndex);
                if (cond != null)
                {
                    maxRow = System.Math.Max(maxRow, cond.jh);
                    maxColumn = System.Math.Max(maxColumn, cond.ji);
                }
            }

            var iTable = new ValueGrid(maxRow, maxColumn, default(CalcValue2), ArrayLayout.Default, ArrayFlags.None);
            var resultS = new System.Collections.Generic.List<CalcReferenceResult>();
            // One element-wise result is built per pair: a true element takes the paired value, a
            // false one becomes #N/A and a condition error becomes that error.
            for (var paramIndex = 0; paramIndex < paramThis.hn; paramIndex += 2)
            {
                var cond = paramThis.ol(context, paramIndex);
                if (cond != null)
                {
                    var result = cs.a(context, args, false, (x, y) =>
                    {
                        var ec = CalcError.None;
                        var condition = GrapeCity.Documents.Excel.CalcHelper.u(x, ref ec, args.hp);
                        if (ec != CalcError.None)
                        {
                            return new CalcValue2 { m = ec };
                        }

                        if (condition)
                            return y;
                        else
                            return new CalcValue2 { m = CalcError.NA };
                    }, true, paramIndex, paramIndex + 1);
                    resultS.Add(result);
                }
            }

            // Results are merged in pair order into cells still Empty, with the shape of each
            // result deciding how it is spread; a #N/A element is never written, so a later pair
            // can still fill that cell.
            for (var index = 0; index < resultS.Count; index++)
            {
                var result = resultS[index];
                var nR = result.jh;
                var nC = result.ji;
                if (nR == 1 && nC == 1)
                {
                    IfsFunction.MergeSingle(result, iTable);
                }
                else if (nR == 1)
                {
                    IfsFunction.MergeRow(result, iTable);
                }
                else if (nC == 1)
                {
                    IfsFunction.MergeColumn(result, iTable);
                }
                else
                {
                    IfsFunction.MergeTable(result, iTable);
                }
            }

            // Cells that no pair filled end as #N/A.
            IfsFunction.FillMissing(iTable);
            output.rb(iTable);
            return output;
        }

        private static void FillMissing(ValueGrid table)
        {
            var nR = table.id;
            var nC = table.ie;
            for (var i = 0; i < nR; i++)
            {
                for (var j = 0; j < nC; j++)
                {
                    if (table[i, j].h == CellValueType.Empty)
                        table[i, j] = IfsFunction.NotAvailable;
                }
            }
        }

        /// <summary>
        /// Copies each element inside result's bounds into a still-Empty cell unless it is #N/A;
        /// Empty cells outside those bounds are set to #N/A at once, so later pairs can no longer
        /// fill them.
        /// </summary>
        private static void MergeTable(CalcReferenceResult result, ValueGrid table)
        {
            var nR = table.id;
            var nC = table.ie;
            var nT = result.jh;
            var nU = result.ji;
            for (var i = 0; i < nR; i++)
            {
                for (var j = 0; j < nC; j++)
                {
                    if (table[i, j].h == CellValueType.Empty)
                    {
                        if (i < nT && j < nU)
                        {
                            var cResult = result.qk(i, j);
                            if (cResult.h != CellValueType.Error || cResult.m != CalcError.NA)
                                table[i, j] = cResult;
                        }
                        else
                        {
                            table[i, j] = IfsFunction.NotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A one-column result is repeated across every column, cell (i, j) taking result row i; a
        /// 2 × 1 result over a 2 × 3 grid fills all six cells, and rows at or past nT become #N/A.
        /// </summary>
        private static void MergeColumn(CalcReferenceResult result, ValueGrid table)
        {
            var nR = table.id;
            var nC = table.ie;
            var nT = result.jh;
            for (var i = 0; i < nR; i++)
            {
                for (var j = 0; j < nC; j++)
                {
                    if (table[i, j].h == CellValueType.Empty)
                    {
                        if (i < nT)
                        {
                            var cResult = result.qk(i, 0);
                            if (cResult.h != CellValueType.Error || cResult.m != CalcError.NA)
                                table[i, j] = cResult;
                        }
                        else
                        {
                            table[i, j] = IfsFunction.NotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A one-row result is repeated down every row, cell (i, j) taking result column j; columns
        /// at or past nU become #N/A.
        /// </summary>
        private static void MergeRow(CalcReferenceResult result, ValueGrid table)
        {
            var nR = table.id;
            var nC = table.ie;
            var nU = result.ji;
            for (var i = 0; i < nR; i++)
            {
                for (var j = 0; j < nC; j++)
                {
                    if (table[i, j].h == CellValueType.Empty)
                    {
                        if (j < nU)
                        {
                            var cResult = result.qk(0, j);
                            if (cResult.h != CellValueType.Error || cResult.m != CalcError.NA)
                                table[i, j] = cResult;
                        }
                        else
                        {
                            table[i, j] = IfsFunction.NotAvailable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A single value fills every still-Empty cell, unless it is #N/A, in which case the grid
        /// is left untouched for later pairs.
        /// </summary>
        private static void MergeSingle(CalcReferenceResult result, ValueGrid table)
        {
            var nR = table.id;
            var nC = table.ie;
            var cResult = result.qk(0, 0);
            if (cResult.h != CellValueType.Error || cResult.m != CalcError.NA)
            {
                for (int i = 0; i < nR; i++)
                {
                    for (int j = 0; j < nC; j++)
                    {
                        if (table[i, j].h == CellValueType.Empty)
                            table[i, j] = cResult;
                    }
                }
            }
        }

        /// <summary>
        /// Shared #N/A value written into cells that no pair can fill.
        /// </summary>
        private static readonly CalcValue2 NotAvailable = new CalcValue2 { m = CalcError.NA };
    }

    /// <summary>
    /// Represents the SWITCH function.
    /// </summary>
    internal class SwitchFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="SwitchFunction"/> class.
        /// </summary>
        public SwitchFunction()
            : base(new[] { "SWITCH" })
        {
            m = new ArgSpecList(new[] { ArgType.Element });
            n = new ArgSpecList(new[] { ArgType.Value });
            this.gy = CalcMode.LookResultAsSingleValue;
        }

        /// <inheritdoc />
        public override CalcReferenceResult ResolveReference(CalcContext2 context, Dependency args)
        {
            // The expression is read first; if context.jz holds an error after that read, the
            // empty result cell is returned.
            var v1 = args.on(context, 0);
            var vFail = new CalcResultCell(args.hr, true);
            if (context.jz != 0)
                return vFail;
            var paramT = args.oj(1);
            var iParamCount = paramT.hn;
            // At least one value/result pair must follow the expression, so fewer than two further
            // arguments gives #VALUE!.
            if (iParamCount < 2)
            {
                context.jz = CalcError.Value;
                return vFail;
            }

            // An error expression, tested through its i field, becomes the result error before any
            // case value is compared.
            if (v1.i == CellValueType.Error)
            {
                vFail.qz(v1.m);
                return vFail;
            }

            // Pairs are taken up to iParamCount - 1, leaving the last argument of an odd count as
            // the default; with 5 further arguments the pairs are (0, 1) and (2, 3) and argument 4
            // is the default.
            for (var paramIndex = 0; paramIndex < iParamCount - 1; paramIndex += 2)
            {
                if (paramT.ol(context, paramIndex) != null)
                {
                    var condition = paramT.ol(context, paramIndex).a(context);
                    switch (condition.i)
                    {
                        // An empty case value matches an empty expression or the number 0.
                        case CellValueType.Empty:
                            if (v1.h == CellValueType.Empty || (v1.h == CellValueType.Number && v1.j == 0))
                                return paramT.ol(context, paramIndex + 1);
                            break;

                        // A number case matches an equal number, and a case of 0 also matches an
                        // empty expression.
                        case CellValueType.Number:
                            if ((v1.h == CellValueType.Number && v1.j == condition.j) || (condition.j == 0 && v1.h == CellValueType.Empty))
                                return paramT.ol(context, paramIndex + 1);
                            break;

                        // Text matches only text, compared ordinally and ignoring case, so "1"
                        // never matches the number 1.
                        case CellValueType.Text:
                            if (v1.h == CellValueType.Text && string.Equals(v1.a(args.hp), condition.a(args.hp),
                                    System.StringComparison.OrdinalIgnoreCase))
                                return paramT.ol(context, paramIndex + 1);
                            break;

                        case CellValueType.Logical:
                            if (v1.h == CellValueType.Logical && v1.l == condition.l)
                                return paramT.ol(context, paramIndex + 1);
                            break;

                        // User-defined values match only when both are UserDefined with equal o;
                        // otherwise continue moves to the next pair.
                        case CellValueType.UserDefined:
                            if (v1.i != CellValueType.UserDefined || v1.o!=condition.o)
                                continue;
                            return paramT.ol(context, paramIndex + 1);

                        // An error case value ends SWITCH with that error, even if a later pair
                        // would match.
                        case CellValueType.Error:
                            vFail.qz(condition.m);
                            return vFail;

                        default:
                            vFail.qz(CalcError.Value);
                            return vFail;
                    }
                    // Reached after a case that did not match; the loop moves on to the next pair.
                    continue;
                }
                else
                {
                    // A null case value matches when v1.j is 0.
                    if (v1.j == 0)
                        return paramT.ol(context, paramIndex + 1);
                }
            }

            // With an odd argument count the last argument is the default and is copied into the
            // result through rc; with an even count no match gives #N/A.
            if (iParamCount % 2 != 0)
            {
                vFail.rc(context, paramT.ol(context, iParamCount - 1));
                return vFail;
            }

            vFail.qz(CalcError.NA);
            return vFail;
        }
    }
}
