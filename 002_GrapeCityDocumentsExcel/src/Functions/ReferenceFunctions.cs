/*
 * Evaluates the reference worksheet functions ADDRESS, AREAS, CHOOSE, ROW, ROWS, COLUMN, COLUMNS,
 * LOOKUP and HLOOKUP, each class passing its function name to its base constructor and overriding
 * one evaluation method. Errors are reported by storing a CalcError in context.jz and returning a
 * placeholder such as an empty string, 0, null, an empty result cell or a default CalcValue2. ROW
 * and COLUMN each have a form without arguments that builds numbers from context fields, and a
 * form taking a reference that gives one number or, when args.hl is set, a grid of numbers. Both
 * LOOKUP classes delegate to LookupCoreFunction.Lookup, the vector form passing its second
 * argument as lookup and result vector.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// Represents the ADDRESS function.
    /// </summary>
    internal class AddressFunction : TextFunctionBase
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="AddressFunction"/> class.
        /// </summary>
        public AddressFunction()
            : base(new[] { "ADDRESS" })
        {
            m = new ArgSpecList(new[] { new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number), new ArgSpec(ArgType.Number, 1d, false, false),
                new ArgSpec(ArgType.Logical, true, false, false), new ArgSpec(ArgType.Text, string.Empty, false, false) });
        }

        /// <inheritdoc />
        public override string EvaluateText(CalcContext2 context, Dependency args)
        {
            var vRow = args.oo(context, 0);
            var vCol = args.oo(context, 1);
            var vAbs = args.oo(context, 2);
            var vA1Mode = args.oq(context, 3);
            var sheetName = args.op(context, 4);
            // vAbs must lie strictly between 0 and 5; then 3 or 4 make the row absolute and 2 or 4
            // make the column absolute, so 4 gives both and 1 neither, and a fraction such as 2.5
            // passes this check but marks neither.
            if (vAbs <= 0 || vAbs >= 5)
            {
                context.jz = CalcError.Value;
                return string.Empty;
            }

            bool isAbsRow = vAbs == 3 || vAbs == 4;
            bool isAbsCol = vAbs == 2 || vAbs == 4;
            System.Text.StringBuilder cellRef = new System.Text.StringBuilder();
            // The row may not exceed 1048576; a row below 1 is rejected in A1 mode or when the row
            // is not absolute, so an absolute row below 1 passes in R1C1 mode. The column check
            // below uses the same rule with 16384.
            if (vRow < 1.0 && (vA1Mode || !isAbsRow) || vRow > 1048576.0)
            {
                context.jz = CalcError.Value;
                return string.Empty;
            }

            if (vCol < 1.0 && (vA1Mode || !isAbsCol) || vCol > 16384.0)
            {
                context.jz = CalcError.Value;
                return string.Empty;
            }

            // The sheet name comes first, then either column letters and row number in A1 mode or
            // the R and C parts in R1C1 mode, each number passed through ArgConverter.a with
            // CalcError.Num before it is written.
            ReferenceWriter.AppendSheetName(cellRef, sheetName);
            if (vA1Mode)
            {
                ReferenceWriter.AppendColumnLetters(cellRef, ArgConverter.a(vCol, context, CalcError.Num), isAbsCol);
                ReferenceWriter.AppendRowNumber(cellRef, ArgConverter.a(vRow, context, CalcError.Num), isAbsRow);
            }
            else
            {
                ReferenceWriter.AppendIndexedName(cellRef, "R", ArgConverter.a(vRow, context, CalcError.Num), isAbsRow);
                ReferenceWriter.AppendIndexedName(cellRef, "C", ArgConverter.a(vCol, context, CalcError.Num), isAbsCol);
            }

            return cellRef.ToString();
        }
    }

    /// <summary>
    /// Represents the function that returns the number of areas in a reference.
    /// </summary>
    internal class AreasFunction : FunctionBase2
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="AreasFunction"/> class.
        /// </summary>
        public AreasFunction()
            : base(new[] { "AREAS" })
        {
            m = new ArgSpecList(new[] { new ArgSpec(ArgType.Value) });
        }

        /// <inheritdoc />
        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            // A missing argument or any result that is not ResultKind.Reference gives #VALUE!.
            var param = args.ol(context, 0);
            if (param == null)
            {
                context.jz = CalcError.Value;
                return 0;
            }

            if (param.ix != ResultKind.Reference)
            {
                context.jz = CalcError.Value;
                return 0;
            }

            // The result is the number of entries in param.jc; zero entries also set #NULL! while
            // 0 is still returned.
            var iArea = System.Linq.Enumerable.Count(param.jc);
            if (iArea == 0)
                context.jz = CalcError.Null;

            return iArea;
        }
    }

    /// <summary>
    /// Represents the CHOOSE function.
    /// </summary>
    internal class ChooseFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Initialize a new instance of the <see cref="ChooseFunction"/> class.
        /// </summary>
        public ChooseFunction()
            : base(new[] { "CHOOSE" })
        {
            m = new ArgSpecList(new[] { ArgType.Number });
            n = new ArgSpecList(new[] { ArgType.Value });
            this.gy = LookupResultMode.LookResultAsSingleValue;
        }

        /// <inheritdoc />
        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            // The index goes through ArgConverter.a and is made zero-based, so it must name one of
            // the remaining arguments; CHOOSE(2,"a","b") gives index 1 and returns "b", while 0 or
            // 3 gives #VALUE! and null.
            var vArg1 = ArgConverter.a(args.oo(context, 0), context, CalcError.Num) - 1;
            var paramT = args.oj(1);
            if (vArg1 < 0 || vArg1 >= paramT.hn)
            {
                context.jz = CalcError.Value;
                return null;
            }

            // The chosen argument is returned as it is, so a reference stays a reference.
            return paramT.ol(context, vArg1);
        }
    }

    /// <summary>
    /// Represents the ROW function.
    /// </summary>
    internal class RowFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Initialize a new <see cref="RowFunction"/> class.
        /// </summary>
        public RowFunction()
            : base(new[] { "ROW" })
        {
            this.ReferenceAxes = ReferenceAxis.Row;
        }

        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            var res = new CalcResultCell(args.hr, true);
            // In an array formula the grid gets context.jv numbers counting up from context.jt +
            // 1, so jt = 4 and jv = 3 give 5, 6, 7; otherwise the single number is context.jt +
            // context.jx + 1.
            if (args.hr.jm == FormulaKind.ArrayFormula)
            {
                var col = context.jv;
                var row = 1;
                ValueGrid marr = new ValueGrid(col, row, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                for (int index = 0; index < context.jv; index++)
                {
                    marr[index, 0] = new CalcValue2 { j = context.jt + index + 1 };
                }

                res.rb(marr);
                return res;
            }

            res.qw(context.jt + context.jx + 1);
            return res;
        }
    }

    /// <summary>
    /// Represents the ROW function.
    /// </summary>
    internal class RowArrayFunction : ArrayFunctionBase
    {
        public RowArrayFunction()
            : base(new[] { "ROW" })
        {
            m = new ArgSpecList(new[] { ArgType.Value });
            gy = LookupResultMode.CalclateAsArrayInArrayFormula;
            this.hc = true;
        }

        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            var param0 = args.ol(context, 0);
            var err = CalcError.None;
            CalcReferenceResult res = new CalcResultCell(args.hr, true);
            // If the reference check fails, an empty cell is returned, with err copied to context.jz only when
            // set.
            if (!ArgumentChecks.CheckSingleReference(ref err, param0))
            {
                if (err != CalcError.None)
                    context.jz = err;
                return res;
            }

            var r1 = System.Linq.Enumerable.First(param0.jc);

            // With args.hl set the result is a grid of r1.y row numbers; otherwise RowNumber gives
            // one number.
            if (args.hl)
            {
                var col = r1.a(context.jt);
                var row = 1;
                ValueGrid marr = new ValueGrid(col, row, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                var row1 = 0;
                // With r1.s set the starting row is offset by context.jt; otherwise r1.m is used
                // as it stands.
                if (r1.s)
                {
                    row1 = context.jt + r1.m;

                }
                else
                {
                    row1 = r1.m;
                }

                for (int index = 0; index < r1.y; index++)
                {
                    // Row numbers wrap at 1048576 and become one-based: row1 = 1048575 with index
                    // 1 gives 1048576 % 1048576 + 1 = 1.
                    marr[index, 0] = new CalcValue2 { j = (row1 + index) %1048576 + 1 };
                }

                res.rb(marr);
            }
            else
            {
                res.qw(RowNumber(context, r1));
            }

            // err may be set by CheckSingleReference even when it succeeded, and it is copied into
            // context.jz here.
            if (err != CalcError.None)
                context.jz = err;
            return res;
        }

        /// <summary>
        /// A one-row r1 gives its own row; a taller r1 adds c.jx, and #N/A is set when c.jx reaches
        /// r1.y and no error is pending. With r1.s false, r1.m = 2, r1.y = 3 and c.jx = 1 the
        /// result is 2 + 1 + 1 = 4.
        /// </summary>
        public static double RowNumber(CalcContext2 c, CellResult r1)
        {
            double txt = 0;
            if (r1.y == 1)
            {
                if (r1.s)
                {
                    txt = (c.jt + r1.m) % 1048576 + 1;
                }
                else
                {
                    txt = r1.m + 1;
                }
            }
            else
            {
                if (c.jx >= r1.y&& c.jz==CalcError.None)
                    c.jz = CalcError.NA;
                if (r1.s)
                {
                    txt = (c.jt + c.jx + r1.m) % 1048576 + 1;
                }
                else
                {
                    txt = r1.m + c.jx + 1;
                }
            }

            return txt;
        }
    }

    /// <summary>
    /// Represents the ROWS function.
    /// </summary>
    internal class RowsFunction : FunctionBase2
    {
        /// <summary>
        /// Initialize a new <see cref="RowsFunction"/> class.
        /// </summary>
        public RowsFunction()
            : base(new[] { "ROWS" })
        {
            m = new ArgSpecList(new[] { ArgType.Value });
            this.gx = true;
            this.hc = true;
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            var err = CalcError.None;
            var param = args.ol(context, 0);
            if (!ArgumentChecks.CheckReferenceOrValue(ref err, param))
            {
                if (err != CalcError.None)
                    context.jz = err;
                return 0;
            }


            // A single non-number value gives its own error, or #VALUE! for any other type, unless
            // CheckReferenceOrValue already set err.
            if (param.iy && param.ki != CellValueType.Number)
            {
                if (err == CalcError.None)
                {
                    if (param.ki == CellValueType.Error)
                    {
                        err = param.km;
                    }
                    else
                    {
                        err = CalcError.Value;
                    }
                }

                if (err != CalcError.None)
                    context.jz = err;
                return 0;
            }


            // err may be set even when CheckReferenceOrValue succeeds, and it is still copied to context.jz.
            if (err != CalcError.None)
                context.jz = err;
            // A single number value passes both checks above and also returns param.jh.
            return param.jh;
        }
    }

    /// <summary>
    /// Represents the COLUMN function.
    /// </summary>
    internal class ColumnFunction : ArrayFunctionBase
    {
        /// <summary>
        /// Initialize a new <see cref="ColumnFunction"/> class.
        /// </summary>
        public ColumnFunction()
            : base(new[] { "COLUMN" })
        {
            this.ReferenceAxes = ReferenceAxis.Column;
        }

        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            var res = new CalcResultCell(args.hr, true);
            // In an array formula the grid gets context.jw numbers counting up from context.ju +
            // 1; otherwise the single number is context.ju + 1, with no further offset from the
            // context as ROW uses.
            if (args.hr.jm == FormulaKind.ArrayFormula)
            {
                var row = 1;
                var col = context.jw;
                ValueGrid marr = new ValueGrid(row, col, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                for (int index = 0; index < context.jw; index++)
                {
                    marr[0, index] = new CalcValue2 { j = context.ju + index + 1 };
                }

                res.rb(marr);
                return res;
            }

            res.qw(context.ju + 1);
            return res;
        }
    }

    /// <summary>
    /// Represents the COLUMN function.
    /// </summary>
    internal class ColumnArrayFunction : ArrayFunctionBase
    {
        public ColumnArrayFunction()
            : base(new[] { "COLUMN" })
        {
            m = new ArgSpecList(new[] { ArgType.Value });
            gy = LookupResultMode.CalclateAsArrayInArrayFormula;
            this.hc = true;
        }

        public override CalcReferenceResult Evaluate2(CalcContext2 context, Dependency args)
        {
            var param0 = args.ol(context, 0);
            var err = CalcError.None;
            CalcReferenceResult res = new CalcResultCell(args.hr, true);
            if (!ArgumentChecks.CheckSingleReference(ref err, param0))
            {
                if (err != CalcError.None) context.jz = err;
                return res;
            }

            // Unlike RowArrayFunction, the first entry comes from ro with the current sheet's
            // name, and any err it sets is copied into context.jz at the end.
            var r1 = System.Linq.Enumerable.First(param0.ro(context.jq.Name, ref err));

            if (args.hl)
            {
                var row = 1;
                var col = r1.b(context.ju);
                ValueGrid marr = new ValueGrid(row, col, default(CalcValue2), ArrayLayout.Default, PoolMode.None);
                var col1 = 0;
                if (r1.t)
                {
                    col1 = context.ju + r1.n;

                }
                else
                {
                    col1 = r1.n;
                }

                for (int index = 0; index < r1.z; index++)
                {
                    // Column numbers wrap at 16384 and become one-based: col1 = 16383 with index 1
                    // gives 16384 % 16384 + 1 = 1.
                    marr[0, index] = new CalcValue2 { j = (col1 + index) % 16384 + 1 };
                }

                res.rb(marr);
            }
            else
            {
                res.qw(ColumnNumber(context, r1));
            }

            if (err != CalcError.None)
                context.jz = err;
            return res;
        }

        /// <summary>
        /// Same rule as RowNumber, with r1.z, r1.n, r1.t and c.jy in place of r1.y, r1.m, r1.s and
        /// c.jx, and the wrap taken at 16384.
        /// </summary>
        public static double ColumnNumber(CalcContext2 c, CellResult r1)
        {
            double txt = 0;
            if (r1.z == 1)
            {
                if (r1.t)
                {
                    txt = (c.ju + r1.n) % 16384 + 1;
                }
                else
                {
                    txt = r1.n + 1;
                }
            }
            else
            {
                if (c.jy >= r1.z&& c.jz==CalcError.None)
                    c.jz = CalcError.NA;
                if (r1.t)
                {
                    txt = (c.ju + r1.n + c.jy) % 16384 + 1;
                }
                else
                {
                    txt = r1.n + c.jy + 1;
                }
            }

            return txt;
        }
    }

    /// <summary>
    /// Represents a function that returns the number of columns in a reference.
    /// </summary>
    internal class ColumnsFunction : FunctionBase2
    {
        /// <summary>
        /// Initialize a new <see cref="ColumnsFunction"/> class.
        /// </summary>
        public ColumnsFunction()
            : base(new[] { "COLUMNS" })
        {
            m = new ArgSpecList(new[] { ArgType.Value });
            this.gx = true;
            this.hc = true;
        }

        protected override double EvaluateNumber2(CalcContext2 context, Dependency args)
        {
            var err = CalcError.None;
            var param = args.ol(context, 0);
            if (!ArgumentChecks.CheckReferenceOrValue(ref err, param))
            {
                if (err != CalcError.None)
                    context.jz = err;
                return 0;
            }

            // Same checks as ROWS, returning param.ji instead of param.jh.
            if (param.iy && param.ki != CellValueType.Number)
            {
                if (err == CalcError.None)
                {
                    if (param.ki == CellValueType.Error)
                    {
                        err = param.km;
                    }
                    else
                    {
                        err = CalcError.Value;
                    }
                }

                if (err != CalcError.None)
                    context.jz = err;
                return 0;
            }


            if (err != CalcError.None)
                context.jz = err;
            return param.ji;
        }
    }

    /// <summary>
    /// Represents the function that looks up a value in a range.
    /// </summary>
    internal class LookupVectorFunction : ElementFunction
    {
        /// <summary>
        /// Initialize a new <see cref="LookupVectorFunction"/> class.
        /// </summary>
        public LookupVectorFunction()
            : base(new[] { "LOOKUP" })
        {
            m = new ArgSpecList(new[] { ArgType.Element, ArgType.Value });
            this.gx = true;
        }

        /// <inheritdoc />
        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency args)
        {
            // The lookup argument is also passed as the result argument, so Lookup sees the same
            // object twice and takes its ReferenceEquals branch.
            var argV = args.on(context, 0);
            var param1 = args.ol(context, 1);
            var isHLOK = context.kf;
            return LookupCoreFunction.Lookup(context, argV, param1, param1, isHLOK);
        }
    }

    /// <summary>
    /// Represents the function that looks up a value in a range.
    /// </summary>
    internal class LookupCoreFunction : ElementFunction
    {
        /// <summary>
        /// Initialize a new <see cref="LookupCoreFunction"/> class.
        /// </summary>
        public LookupCoreFunction()
            : base(new[] { "LOOKUP" })
        {
            m = new ArgSpecList(new[] { ArgType.Element, ArgType.Value, ArgType.Value });
            this.gx = true;
        }

        /// <inheritdoc />
        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency args)
        {
            var argV = args.on(context, 0);
            var param1 = args.ol(context, 1);
            var param2 = args.ol(context, 2);
            var isHLOK = context.kf;
            return LookupCoreFunction.Lookup(context, argV, param1, param2, isHLOK);
        }

        public static CalcValue2 Lookup(CalcContext2 context, CalcValue2 argV, CalcReferenceResult param1, CalcReferenceResult param2, bool isHLOK)
        {
            CalcValue2 vDefault = new CalcValue2();
            // A pending error in context.jz returns the default value without any search.
            if (context.jz != 0)
                return vDefault;
            if (argV.i == CellValueType.Error)
            {
                context.jz = argV.m;
                return vDefault;
            }

            // A missing argument, or a lookup argument with zero jh or ji, gives #VALUE!.
            if (param1 == null || param1.ji == 0 || param1.jh == 0 || param2 == null)
            {
                context.jz = CalcError.Value;
                return vDefault;
            }

            // When param1.iy is set, a Number passes; an Error passes on its own error and the
            // other listed types give #VALUE!. The result argument is checked the same way below.
            if (param1.iy)
            {
                switch (param1.ki)
                {
                    case CellValueType.Error:
                        context.jz = param1.km;
                        return vDefault;
                    case CellValueType.Empty:
                    case CellValueType.Text:
                    case CellValueType.Logical:
                    case CellValueType.UserDefined:
                    case CellValueType.Lambda:
                        context.jz = CalcError.Value;
                        return vDefault;
                }
            }

            if (param2.iy)
            {
                switch (param2.ki)
                {
                    case CellValueType.Error:
                        context.jz = param2.km;
                        return vDefault;
                    case CellValueType.Empty:
                    case CellValueType.Text:
                    case CellValueType.Logical:
                    case CellValueType.UserDefined:
                    case CellValueType.Lambda:
                        context.jz = CalcError.Value;
                        return vDefault;
                }
            }

            var location = -1;

            // g is called with true when param1.jh >= param1.ji and with false otherwise, so an
            // argument with equal jh and ji takes the true form.
            if (param1.jh >= param1.ji)
            {
                location = param1.g(argV, true, 0, 1, isHLOK);
            }
            else
            {
                location = param1.g(argV, false, 0, 1, isHLOK);
            }

            // A negative location means no match and gives #N/A, unless an error is already set.
            if (location < 0)
            {
                if (context.jz == CalcError.None)
                    context.jz = CalcError.NA;
                return vDefault;
            }

            // With one shared argument the value comes from its last column or last row at the
            // found position; with jh = 5, ji = 2 and location 3 it returns qk(3, 1).
            if (ReferenceEquals(param2, param1))
            {
                if (param1.jh >= param1.ji)
                    return param1.qk(location, param1.ji - 1);
                else
                    return param1.qk(param1.jh - 1, location);
            }

            // One-column result: a location at or past both param2.jh and param1.jh is #N/A, a
            // result with jh 1 always returns its only value, and a location inside it returns
            // qk(location, 0).
            if (param2.ji == 1)
            {
                if (location >= param2.jh && location >= param1.jh)
                {
                    if (context.jz == CalcError.None)
                        context.jz = CalcError.NA;
                    return vDefault;
                }

                if (param2.jh == 1)
                    return param2.qk(0, 0);
                if (location < param2.jh)
                    return param2.qk(location, 0);
                else
                {
                    // A location past the result's end but inside the lookup argument is read
                    // further down the sheet, which needs a reference; any other kind gives #N/A.
                    // With reference.m = 4 and location 6 the read is sheet.hg(10, reference.n).
                    if (param2.ix != ResultKind.Reference)
                    {
                        context.jz = CalcError.NA;
                        return vDefault;
                    }

                    var err = CalcError.None;
                    CellResult reference = System.Linq.Enumerable.First(param2.ro(context.jq.Name, ref err));
                    context.jz = err;
                    var sheet = context.jq;
                    // A non-empty iwe selects that sheet through Workbook.cz instead of
                    // context.jq.
                    if (!string.IsNullOrEmpty(reference.iwe))
                    {
                        sheet = sheet.Workbook.cz[reference.iwe];
                    }

                    return sheet.hg(reference.m + location, reference.n);
                }
            }
            else if (param2.jh == 1)
            {
                // One-row result: the same rules as the one-column case, using ji, qk(0, location)
                // and, past its end, sheet.hg(reference.m, reference.n + location).
                if (location >= param2.ji && location >= param1.ji)
                {
                    if (context.jz == CalcError.None)
                        context.jz = CalcError.NA;
                    return vDefault;
                }

                if (location < param2.ji)
                    return param2.qk(0, location);
                else
                {
                    if (param2.ix != ResultKind.Reference)
                    {
                        context.jz = CalcError.NA;
                        return vDefault;
                    }

                    var err = CalcError.None;
                    CellResult reference = System.Linq.Enumerable.First(param2.ro(context.jq.Name, ref err));
                    context.jz = err;
                    var sheet = context.jq;
                    if (!string.IsNullOrEmpty(reference.iwe))
                    {
                        sheet = sheet.Workbook.cz[reference.iwe];
                    }

                    return sheet.hg(reference.m, reference.n + location);
                }
            }
            else
            {
                // A result argument with jh and ji both above 1 gives #N/A.
                if (context.jz == CalcError.None)
                    context.jz = CalcError.NA;
                return vDefault;
            }
        }
    }

    /// <summary>
    /// Represents a function that looks up a value in the top row of a range to find the row.
    /// </summary>
    internal class HlookupFunction : ElementFunction
    {
        /// <summary>
        /// Initialize a new <see cref="HlookupFunction"/> class.
        /// </summary>
        public HlookupFunction()
            : base(new[] { "HLOOKUP" })
        {
            m = new ArgSpecList(new[] { ArgType.Element, ArgType.Value, ArgType.Number });
        }

        /// <inheritdoc />
        protected override CalcValue2 EvaluateValue(CalcContext2 context, Dependency args)
        {
            var ec = CalcError.None;
            var vArgLV = args.on(context, 0);
            var param1 = args.ol(context, 1);
            var vArgOfs = args.oo(context, 2);
            // LookupHorizontal reports errors through ec, and ec is copied into context.jz only
            // when set, so an earlier value there is not cleared.
            var vResult = HLookupFunction.LookupHorizontal(ref ec, vArgLV, param1, vArgOfs, true, context.kf);
            if (ec != CalcError.None)
                context.jz = ec;
            return vResult;
        }
    }
}
