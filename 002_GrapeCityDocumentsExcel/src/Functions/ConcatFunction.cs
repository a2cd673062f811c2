/*
 * Implements spreadsheet text functions: CONCAT, VALUETOTEXT, TEXTJOIN, BAHTTEXT, three
 * NUMBERVALUE variants (text only, text plus decimal separator, text plus both separators), ASC
 * and DBCS. Each class registers its function name and argument descriptors in its constructor,
 * then overrides an evaluate method that reads arguments through IEvaluationContext. Failure is
 * reported by setting Error on the ICalcState and returning an empty string, null or 0. Range
 * arguments are walked row by row, then column by column, and each cell is turned into text with
 * CalcHelpers.ToText. All NUMBERVALUE variants end in the shared static ParseWithSeparators.
 */
using System.Linq;
using System.Text;

namespace GrapeCity.Documents.Excel.Functions
{
    // CONCAT function
    internal class ConcatFunction : TextFunction
    {
        public ConcatFunction() : base(new[] { "CONCAT" })
        {
            // Any number of plain value arguments may follow, so a cell range or a literal can
            // appear in each position.
            RepeatedArguments = new ParameterList(new[] { ExpectedValueTypes.Value });
        }

        public override string EvaluateText(ICalcState a, IEvaluationContext args)
        {
            StringBuilder sb = new StringBuilder();
            // Null arguments are skipped. A reference with more than one area makes the whole
            // result #VALUE, and a failed Calculate passes its own error on.
            for (int i = 0; i < args.Depth; i++)
            {
                RangeReference arg = args.GetValue(a, i);
                if (arg != null)
                {
                    if (arg.AreaCount > 1)
                    {
                        a.Error = CalcError.Value;
                        return string.Empty;
                    }
                    var err = arg.Calculate(false);
                    if (err != CalcError.None)
                    {
                        a.Error = err;
                        return string.Empty;
                    }

                    for (int y = 0; y < arg.RowCount; y++)
                    {
                        for (int z = 0; z < arg.ColumnCount; z++)
                        {
                            var cell = arg.GetCell(y, z);

                            // ToText takes the current error by ref, so a conversion error is
                            // carried into a.Error, but concatenation still goes on through the
                            // remaining cells.
                            var cellErr = a.Error;

                            var res = CalcHelpers.ToText(ref cellErr, args.Scope, cell, args.Culture);

                            a.Error = cellErr;

                            sb.Append(res);
                        }
                    }
                }
            }
            return sb.ToString();
        }
    }

    // https://learn.microsoft.com/en-us/openspecs/office_standards/ms-oi29500/c1feb205-8b49-40e6-bd25-69b7e7b5b6c4
    // 
    // VALUETOTEXT
    //  Value
    //  Format (integer) 
    internal class ValueToTextFunction : TextFunction
    {
        public ValueToTextFunction() : base(new[] { "VALUETOTEXT" })
        {
            // Takes the value to convert, then a numeric format code that must be 0 or 1.
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Element),
                       new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        public override string EvaluateText(ICalcState a, IEvaluationContext b)
        {
            var arg1 = b.GetValue(a, 0);

            if (arg1 == null)
            {
                return string.Empty;
            }

            // get underlying value even if referencing a range
            var res = arg1.Evaluate(a);

            if (arg1.AreaCount > 1)
            {
                res.Error = CalcError.Value;
                a.Push();
            }

            if (a.Error != CalcError.None)
            {
                res.Error = a.Error;
                a.Push();
            }

            // The format argument is truncated to int, so 1.9 becomes 1. Any error from reading
            // it, or one already on the state, gives an empty result.
            int format = (int)b.GetNumber(a, 1);

            if (a.Error != CalcError.None)
            {
                return string.Empty;
            }

            if (format != 0 && format != 1)
            {
                a.Error = CalcError.Value;
                return string.Empty;
            }

            // Produces the plain text form first. The switch below decides, by the value's kind,
            // whether format 1 wraps it in quotes.
            var result = CalcHelpers.ValueToText(b, res);

            switch (res.RawKind)
            {
                case CellValueType2.UserDefined:
                    // A user-defined value with no text form is #VALUE rather than an empty
                    // string.
                    if (result == "")
                    {
                        a.Error = CalcError.Value;
                        return string.Empty;
                    }

                    if (format == 1)
                    {
                        result = "\"" + result + "\"";
                    }

                    return result;

                case CellValueType2.Error:
                    return FormatErrorText(res.Error, format, result);

                case CellValueType2.Lambda:
                    if (format == 1)
                    {
                        result = "\"" + result + "\"";
                    }

                    return result;
                case CellValueType2.Text:
                    if (format == 1 && res.RawKind == CellValueType2.Text)
                    {
                        // Inner quotes are doubled before wrapping, so the text a"b with format 1
                        // becomes "a""b".
                        return "\"" + result.Replace("\"", "\"\"") + "\"";
                    }

                    return result;

                default:
                    return result;
            }
        }

        /// <summary>
        /// Format 1 quotes only the Spill, Calc, Connect and Blocked errors; every other error
        /// text, and any error under format 0, comes back as c unchanged.
        /// </summary>
        private static string FormatErrorText(CalcError a, int b, string c)
        {
            if (b == 1)
            {
                if (a == CalcError.Spill ||
                    a == CalcError.Calc ||
                    a == CalcError.Connect ||
                    a == CalcError.Blocked
                    )
                {
                    c = "\"" + c + "\"";
                }
            }

            return c;
        }
    }

    // join a range of text to and include any delimiters
    internal class TextJoinFunction : TextFunction
    {
        public TextJoinFunction() : base (new[] { "TEXTJOIN" })
        {
            // Takes the delimiter argument and the ignore-empty flag, followed by any number of
            // value arguments to join.
            RequiredArguments = new ParameterList(new[] { ExpectedValueTypes.Value,
                       ExpectedValueTypes.Logical });
            RepeatedArguments = new ParameterList(new[] { ExpectedValueTypes.Value }); // all items are evaluated
        }

        public override string EvaluateText(ICalcState env, IEvaluationContext args)
        {
            var arg1 = args.GetValue(env, 0);
            var ignoreEmpty = args.GetFlag(env, 1);
            // Nest(2) views the arguments from index 2 on, so the value loop below counts from 0
            // over the items to join.
            var delimiters = args.Nest(2);

            var sb = new StringBuilder();

            // Checked after reading both leading arguments, so an error from either stops
            // evaluation before anything is built.
            if (env.Error != CalcError.None)
            {
                return string.Empty;
            }

            var delimParts = new System.Collections.Generic.List<string>();

            // A missing delimiter acts as one empty delimiter, so delimParts is never empty and
            // the indexing below has at least one entry.
            if (arg1 == null)
            {
                delimParts.Add(string.Empty);
            }
            else
            {
                // A delimiter reference with no areas gives #NULL, and one with several areas
                // gives #VALUE. A single range is flattened into a list of delimiters used in
                // turn.
                if (arg1.AreaCount == 0) // empty
                {
                    env.Error = CalcError.Null;
                    return string.Empty;
                }

                if (arg1.AreaCount > 1)
                {
                    env.Error = CalcError.Value;
                    return string.Empty;
                }
                
                if ((env.Error = arg1.Calculate(false)) != CalcError.None)
                {
                    return string.Empty;
                }

                for (int y = 0; y < arg1.RowCount; y++)
                {
                    for (int z = 0; z < arg1.ColumnCount; z++)
                    {
                        var cell = arg1.GetCell(y,z);

                        var err = env.Error;

                        delimParts.Add(CalcHelpers.ToText(ref err, args.Scope, cell, args.Culture));

                        env.Error = err;
                    }
                }
            }

            if (env.Error != CalcError.None)
            {
                return string.Empty;
            }

            int delimIndex = 0;

            for (int i = 0; i < delimiters.Depth; i++)
            {
                var arg = delimiters.GetValue(env, i);
                if (arg != null)
                {
                    // Each value argument must be a single area, otherwise the whole result is
                    // #VALUE.
                    if (arg.AreaCount != 1)
                    {
                        env.Error = CalcError.Value;
                        return string.Empty;
                    }

                    arg.Prepare();

                    for (int y = 0; y < arg.RowCount; y++)
                    {
                        for (int z = 0; z < arg.ColumnCount; z++)
                        {
                            var el = arg.GetCell(y, z);

                            var err = env.Error;

                            var evaluatedString = CalcHelpers.ToText(ref err, args.Scope, el, args.Culture);

                            env.Error = err;

                            // if the evaluated part is empty and we are ignoring these, dont add the 
                            // delim
                            if (string.IsNullOrEmpty(evaluatedString) &&
                                ignoreEmpty)
                            {
                                // dont add the part or delim
                                continue;
                            }

                            // Every appended item is followed by the next delimiter in rotation,
                            // and delimIndex wraps back to 0 after the last one. Skipped empty
                            // items don't advance it.
                            sb.Append(evaluatedString);
                            sb.Append(delimParts[delimIndex]);

                            delimIndex++;
                            if (delimIndex == delimParts.Count)
                            {
                                delimIndex = 0;
                            }
                        }
                    }
                }
            }

            // now remove any extra delims, eg: a,b,c,
            if (delimIndex == 0)
            {
                // then remove the last part
                var lastDelim = delimParts[delimParts.Count - 1];
                if (sb.Length >= lastDelim.Length)
                {
                    sb.Length -= lastDelim.Length;
                }
                else
                {
                    sb.Length = 0;
                }
            }
            else
            {
                var lastDelim = delimParts[delimIndex - 1];
                if (sb.Length >= lastDelim.Length)
                {
                    sb.Length -= lastDelim.Length;
                }
                else
                {
                    sb.Length = 0;
                }
            }

            return sb.ToString();
        }
    }

    internal class BahtTextFunction : TextFunction
    {
        public BahtTextFunction() : base(new[] { "BAHTTEXT" })
        {
            // The number argument defaults to NaN, which the method treats as #VALUE.
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Number, double.NaN, false, false) });
        }

        public override string EvaluateText(ICalcState a, IEvaluationContext b)
        {
            var num = b.GetNumber(a, 0);

            if (a.Error != CalcError.None)
            {
                return string.Empty;
            }

            if (double.IsNaN(num))
            {
                a.Error = CalcError.Value;
                return string.Empty;
            }

            // The cast to long truncates toward zero, and the fraction is rounded to two places to
            // give whole satang. For 11.23, intPart is 11 and decimalPart is 0.23, so 23 satang
            // are spelled out.
            long intPart = System.Math.Abs((long)num);
            double decimalPart = System.Math.Round(System.Math.Abs(num) - intPart, 2);

            // The leading prefix is added only when num is negative. Whole amounts get their own
            // fixed suffix; otherwise the baht word is followed by the satang count and its unit.
            if (intPart != 0)
            {
                if (decimalPart == 0)
                {
                    return (num < 0 ? "ลบ" : null) + CalcHelpers.ToThaiText(intPart) + "บาทถ้วน"; // 11.1
                }
                else
                {
                    // decimalPart * 100 can land slightly off a whole number, such as 22.999…;
                    // Convert.ToInt64 rounds it to the nearest integer, not truncating it.
                    return (num < 0 ? "ลบ" : null) + CalcHelpers.ToThaiText(intPart) + "บาท" + CalcHelpers.ToThaiText(System.Convert.ToInt64(decimalPart * 100)) + "สตางค์"; // 11.23
                }
            }
            else if (decimalPart != 0)
            {
                // Amounts under one baht, such as -0.01, spell out only the satang, with the
                // negative prefix still applied.
                return (num < 0 ? "ลบ" : null) + CalcHelpers.ToThaiText(System.Convert.ToInt64(decimalPart * 100)) + "สตางค์"; // -0.01
            }

            return "ศูนย์บาทถ้วน";
        }
    }

    //Function to convert the text to number

    // https://exceljet.net/excel-functions/excel-numbervalue-function

    internal class NumberValueFunction : NumberFunction
    {
        public NumberValueFunction() : base(new[] { "NUMBERVALUE" })
        {
            // The one-argument form parses the text with the current culture's own decimal and
            // group separators.
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text,
                       1);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var val = b.GetText(a, 0);

            var culture = b.Culture;

            var params1 = culture.i;

            return NumberValueFullFunction.ParseWithSeparators(a,
                         params1,
                         culture,
                         val,
                         params1.DecimalSeparator[0],
                         params1.NumberGroupSeparator[0]);
        }
    }

    internal class NumberValueSeparatorFunction : NumberFunction
    {
        public NumberValueSeparatorFunction() : base(new[] { "NUMBERVALUE" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Text),
                       new ParameterDescriptor(ExpectedValueTypes.Text) });
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var val = b.GetText(a, 0);
            var decSep = b.GetText(a, 1);

            // An empty decimal separator argument is #VALUE. Only its first character counts, so
            // ".," acts as ".".
            if (string.IsNullOrEmpty(decSep))
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var culture = b.Culture;
            var params1 = culture.i;

            char decSepC = decSep[0];
            char groupSepC = params1.NumberGroupSeparator[0];
            // When the chosen decimal separator equals the culture's group separator, the
            // culture's separators are used in swapped roles. For example, with culture group ","
            // and decimal ".", a decimal argument of "," parses with ',' as decimal and '.' as
            // group, which avoids the equal-separator error in ParseWithSeparators.
            if(groupSepC == decSepC)
            {
                return NumberValueFullFunction.ParseWithSeparators(a, params1, culture, val, groupSepC, params1.DecimalSeparator[0]);
            }
            return NumberValueFullFunction.ParseWithSeparators(a, params1, culture, val, decSepC, groupSepC);           
        }
    }

    internal class NumberValueFullFunction : NumberFunction
    {
        public NumberValueFullFunction() : base(new[] { "NUMBERVALUE" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Text),
                       new ParameterDescriptor(ExpectedValueTypes.Text),
                       new ParameterDescriptor(ExpectedValueTypes.Text),
                       new ParameterDescriptor(ExpectedValueTypes.Logical, true, false, false) });

            SetArgumentCount(3);
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var val = b.GetText(a, 0);
            var decSep = b.GetText(a, 1);

            // Both the decimal and group separator arguments must be non-empty, and only their
            // first characters are passed on.
            if (string.IsNullOrEmpty(decSep))
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var groupSep = b.GetText(a, 2);

            if (string.IsNullOrEmpty(groupSep))
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var culture = b.Culture;
            var params1 = culture.i;

            return ParseWithSeparators(a,
                     params1,
                     culture,
                     val,
                     decSep[0],
                     groupSep[0]);
        }

        /// <summary>
        /// d is the text, e the decimal separator and f the group separator to honour, with b
        /// supplying the culture's own symbols and c the context for date parsing.
        /// </summary>
        public static double ParseWithSeparators(ICalcState a,
                                      NumberFormatProvider b,
                                      FormatContext c,
                                      string d,
                                      char e,
                                      char f)
        {
            // An error left by reading the arguments is returned here first, so callers need not
            // check the state after GetText.
            if (a.Error != CalcError.None)
            {
                return 0;
            }

            if (e == f) // errors if group/decimal seps are the same
            {
                a.Error = CalcError.Value;
                return 0;
            }

            // Empty text gives 0, not an error, but only once the separators are known to differ.
            if (d.Length == 0) // 0 len empty returns 0
            {
                return 0;
            }

            var currencySymbol = b.CurrencySymbol[0];
            var decimalSep = b.DecimalSeparator[0];
            var gSep = b.NumberGroupSeparator[0];
            double res;

            // The parser is given both the caller's separators and the culture's, with percentage
            // count checks removed and group separator positions relaxed.
            if (NumberParser2.TryParse(d,
                out res,
                currencySymbol,
                NumberParser2.Strictness.RemovePercentageCountChecks | NumberParser2.Strictness.RelaxUserGroupSeparatorPositionChecks,
                f, // custom group
                e, // custom decimal
                gSep,
                decimalSep))
            {
                return res;
            }

            string err;

            // fallback to Excel's internal input scheme
            if (DateParser.Instance.TryParseText(d, out res, out err, c))
            {
                return res;
            }

            a.Error = CalcError.Value;
            return 0;
        }
    }

    internal class AscFunction : TextFunction
    {
        public AscFunction() : base(new[] { "ASC" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text,
                                1);
        }

        public override string EvaluateText(ICalcState a, IEvaluationContext b)
        {
            // An error already on the state gives null rather than an empty string.
            if (a.Error != CalcError.None)
            {
                return null;
            }

            var text = b.GetText(a, 0);
            // Uses the calculation options' culture, not the evaluation context's. Cultures
            // without double-byte support, and empty text, get the text back unchanged.
            var culture = a.Options.Culture;

            if (!culture.SupportsDoubleByte)
            {
                return text;
            }

            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Converts characters to their narrow forms.
            return WidthConverter.ConvertWidth(text, WidthMode.Narrow, culture);
        }
    }

    internal class DbcsFunction : TextFunction
    {
        public DbcsFunction() : base(new[] { "DBCS" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text,
                                1);
        }

        public override string EvaluateText(ICalcState a, IEvaluationContext b)
        {
            // Mirrors ASC in the order of its checks and in returning null on a prior error.
            if (a.Error != CalcError.None)
            {
                return null;
            }

            var text = b.GetText(a, 0);
            var culture = a.Options.Culture;

            if (!culture.SupportsDoubleByte)
            {
                return text;
            }

            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Converts characters to their wide forms, the reverse direction of ASC.
            return WidthConverter.ConvertWidth(text, WidthMode.Wide, culture);
        }
    }
}
