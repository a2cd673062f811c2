/*
 * Implements worksheet text functions, each as a class whose constructor declares its parameters
 * and whose override computes the result. Text results come from EvaluateText, numbers from
 * EvaluateNumber2 and logicals from EvaluateBool. Evaluators fetch arguments by index from
 * IEvaluationContext and report failure by setting context.Error and returning an empty string or
 * zero. The shared ICalcState carries that error back to the caller. The byte variants FINDB,
 * LEFTB, LENB, REPLACEB and RIGHTB measure character widths through FunctionBase helpers when the
 * locale is East Asian, while MIDB and SEARCHB branch on the culture's TextInfo.IsDbcs. Several
 * functions reuse others: DOLLAR and FIXED round through RoundFunction, MIDB calls
 * MidFunction.ExtractMid and SEARCHB calls SearchFunction.FindPosition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GrapeCity.Documents.Excel.Functions
{
    #region CHAR
    internal class CharFunction : Excel.TextFunction
    {
        public CharFunction() : base("CHAR")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        /// <summary>
        /// The result is the UTF-16 character with that code, not a code-page lookup. The cast to
        /// char truncates the fraction, so 65.9 yields the character with code 65. Values at or
        /// below 0 and above 255 give #VALUE!.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            double number = args.GetNumber(context, 0);
            if (number <= 0 || number > 255)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            return new string((char)number, 1);
        }
    }
    #endregion

    #region UNICHAR
    internal class UnicharFunction : Excel.TextFunction
    {
        public UnicharFunction():base("UNICHAR")
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Number, 1);
        }

        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            double m = args.GetNumber(context, 0);
            // Stops early when fetching the number already set an error, so a bad argument's error
            // is kept instead of being replaced.
            if (context.Error != 0) return string.Empty;

            int codePoint = NumberConverter.ToIntOrSetError(m, context, CalcError.Num);
            // Code points must lie in 1..0x10FFFF. Zero, negatives and larger values give #VALUE!.
            if (codePoint <= 0 || codePoint > 0x10ffff)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            // The surrogate range 0xD800-0xDFFF is rejected with #N/A, because a lone surrogate is
            // not a character.
            if (codePoint >= 0xd800 && codePoint <= 0xdfff)
            {
                context.Error = CalcError.NA;
                return string.Empty;
            }

            // Code points in the Basic Multilingual Plane fit in one UTF-16 unit.
            if (codePoint < 0x10000)
            {
                return new string((char)codePoint, 1);
            }
            else
            {
                // Builds a surrogate pair from the offset above 0x10000: the top 10 bits plus
                // 0xD800 give the high unit and the low 10 bits plus 0xDC00 give the low unit. For
                // 0x1F600 the offset is 0xF600, giving 0xD83D and 0xDE00.
                codePoint -= 0x10000;
                return new string(new char[] {(char)((codePoint >> 10) + 0xd800), (char)((codePoint & 0x3ff) + 0xdc00)});
            }
        }
    }
    #endregion

    #region CLEAN

    internal class CleanFunction : Excel.TextFunction
    {
        public CleanFunction() : base("CLEAN")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// Keeps every character for which Char.IsControl is false. Tabs, line breaks and the other
        /// C0/C1 control codes are dropped, and null or empty input returns an empty string.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);

            if (string.IsNullOrEmpty(s)) return string.Empty;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (!Char.IsControl(s[i]))
                {
                    builder.Append(s[i]);
                }
            }

            return builder.ToString();
        }
    }
    #endregion

    #region CODE
    internal class UnicodeFunction : NumberFunction
    {
        public UnicodeFunction() : base("UNICODE")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// Returns the numeric value of the first UTF-16 character. Empty or missing text gives
        /// #VALUE!, and an error from fetching the argument is returned unchanged.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            if (context.Error != 0) return 0;

            if (s == null || s.Length == 0)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            int value;
            try
            {
                value = s[0];
            }
            catch
            {
                context.Error = CalcError.Value;
                return 0;
            }
            return value;
        }
    }

    internal class CodeFunction : NumberFunction
    {
        public CodeFunction() : base("CODE")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// Encodes the first character with the workbook's ANSI code page and packs the resulting
        /// bytes most significant first. A single byte is returned as is; two bytes 0x82 and 0xA0
        /// would give 0x82A0, that is 33440.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            if (context.Error != 0) return 0;

            if (s == null || s.Length == 0)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            Encoding enc;
            try
            {
                // Any failure to resolve the code page as an Encoding is turned into #VALUE!
                // instead of an exception.
                enc = Encoding.GetEncoding(context.Sheet.Workbook.Styles.ch.TextInfo.ANSICodePage);
            }
            catch (Exception)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            Byte[] bytes = enc.GetBytes(new char[] { s[0] });

            int value = 0;
            foreach (Byte b in bytes)
            {
                // Each byte shifts the earlier bytes up by 8 bits, so a multi-byte result reads as
                // one big-endian number.
                value = (value << 8) | ((int)b);
            }
            return value;
        }
    }
    #endregion

    #region CONCATENATE

    internal class ConcatenateFunction : Excel.TextFunction
    {
        public ConcatenateFunction() : base("CONCATENATE")
        {
            this.RepeatedArguments = new ParameterList(ExpectedValueTypes.Text);
        }

        /// <summary>
        /// Walks the argument indexes below args.Depth, skips null values and appends each
        /// argument's own text evaluation in order.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < args.Depth; i++)
            {
                RangeReference p = args.GetValue(context, i);
                if (p == null) continue;
                builder.Append(p.EvaluateText(context));
            }
            return builder.ToString();
        }
    }
    #endregion

    #region DOLLAR
    internal class DollarFunction : Excel.TextFunction
    {
        /// <summary>
        /// Decimals are optional; the second descriptor supplies 2 when that argument is omitted.
        /// </summary>
        public DollarFunction() : base("DOLLAR")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number, 2d, false, false)
                );
        }

        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            double number = args.GetNumber(context, 0);
            double decimals = args.GetNumber(context, 1);
            // Only an upper limit is enforced here. Negative decimals are allowed and round to the
            // left of the decimal point.
            if (decimals > 99)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            RoundFunction fRound = new RoundFunction();
            // Rounds through RoundFunction with the same number and decimals, so DOLLAR(1234.5,
            // -2) rounds to 1200 before formatting.
            double r = fRound.EvaluateNumber(context, new ParamList(args.CallInfo, fRound, new object[] { number, decimals }));
            if (context.Error != 0) return string.Empty;
            NumberFormatProvider nfi = args.Settings.Culture.i.Clone();
            // The currency format's digit count is the decimals argument, with negatives clamped
            // to zero. In that example the "C" format prints 1200 with no fractional digits, using
            // the culture's currency symbol and pattern.
            nfi.CurrencyDecimalDigits = NumberConverter.ToIntOrSetError(decimals, context, CalcError.Num) < 0 ? 0 : NumberConverter.ToIntOrSetError(decimals, context, CalcError.Num);
            return r.ToString("C", nfi);
        }
    }
    #endregion

    #region EXACT

    internal class ExactFunction : LogicalFunction
    {
        public ExactFunction() : base("EXACT")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Element));
        }

        /// <summary>
        /// User-defined values are handled first. If either argument holds one, an object for which
        /// FontMetrics.IsReferenceValue is true gives #CALC!. Otherwise the arguments match only
        /// when both are user-defined and are the same object reference. Next, an error in the
        /// first argument, then in the second, is passed on. All other values are compared as text,
        /// ordinally and case-sensitively, so "abc" and "ABC" differ.
        /// </summary>
        public override bool EvaluateBool(ICalcState context, IEvaluationContext args)
        {
            var scope = args.Scope;

            CalcValue value1 = args.GetCellInfo(context, 0);
            CalcValue value2 = args.GetCellInfo(context, 1);

            var t1 = value1.RawKind;
            var t2 = value2.RawKind;

            bool cS1 = t1 == CellValueType2.UserDefined;
            bool cS2 = t2 == CellValueType2.UserDefined;

            if (cS1 || cS2)
            {
                object obj1 = null;
                object obj2 = null;
                if (cS1)
                {
                    obj1 = value1.GetObject(scope);
                }
                if (cS2)
                {
                    obj2 = value2.GetObject(scope);
                }
                if (FontMetrics.IsReferenceValue(obj1) || FontMetrics.IsReferenceValue(obj2))
                {
                    context.Error = CalcError.Calc;
                    return false;
                }
                // One user-defined value against any other kind of value is never equal.
                return cS1 && cS2 ? obj1 == obj2 : false;
            }

            if (t1 == CellValueType2.Error)
            {
                context.Error = value1.Error;
                return false;
            }
            if (t2 == CellValueType2.Error)
            {
                context.Error = value2.Error;
                return false;
            }

            string str1 = args.GetText(context, 0);
            string str2 = args.GetText(context, 1);

            return string.Equals(str1, str2, StringComparison.Ordinal);
        }
    }

    #endregion

    #region FIND
    internal class FindFunction : NumberFunction
    {
        public FindFunction() : base("FIND")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// The start position is 1-based and defaults to 1. The match is ordinal and
        /// case-sensitive, and wildcards are taken literally. For example, FIND("b","abcb",3)
        /// searches from index 2, finds index 3 and returns 4.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0);
            string s2 = args.GetText(context, 1);
            double m = args.GetNumber(context, 2);

            if (context.Error != 0) return 0;
            int start_num = NumberConverter.ToIntOrSetError(m, context, CalcError.Num);

            // Empty find text at the default start always matches at position 1, before the start
            // position is checked against the text.
            if (string.IsNullOrEmpty(s1) && start_num == 1)
                return 1;

            // The start must lie inside the searched text: below 1, past its length, or null text
            // gives #VALUE!.
            if (s2 == null || start_num < 1 || s2.Length < start_num)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            int index = s2.IndexOf(s1, start_num - 1, StringComparison.Ordinal);
            if (index == -1)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            // Converts the 0-based index back to the 1-based position the formula expects.
            return index + 1;
        }
    }

    internal class FindbFunction : NumberFunction
    {
        public FindbFunction() : base("FINDB")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// Behaves like FIND, except that in an East Asian locale positions are counted in display
        /// width rather than characters.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0);
            string s2 = args.GetText(context, 1);
            double m = args.GetNumber(context, 2);

            if (context.Error != 0) return 0;
            int start_num = NumberConverter.ToIntOrSetError(m, context, CalcError.Num);

            if (string.IsNullOrEmpty(s1) && start_num == 1)
                return 1;

            if (s2 == null || start_num < 1)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            if (FunctionBase.IsEastAsianLocale(args))
            {
                // The total width of the searched text bounds the start position; a start beyond
                // it gives #VALUE!.
                int s2DbCount = FunctionBase.MeasureWidth(s2, args.Settings.Culture);

                if (s2DbCount < start_num)
                {
                    context.Error = CalcError.Value;
                    return 0;
                }

                // Maps the width-based start to a character index.
                int startIndex = FunctionBase.FindCharIndexForWidth(s2, start_num);

                int l = FunctionBase.GetWidthForLength(s2, startIndex);
                // If the text before that index is narrower than the requested start, the start
                // moves one width unit further and the character index is looked up again.
                if (l < start_num)
                {
                    start_num++;
                    startIndex = FunctionBase.FindCharIndexForWidth(s2, start_num);
                }

                int index = s2.IndexOf(s1, startIndex, StringComparison.Ordinal);
                if (index == -1)
                {
                    context.Error = CalcError.Value;
                    return 0;
                }

                // The reported position is the width that GetWidthForLength gives for the text up
                // to the match index, not a character count.
                return FunctionBase.GetWidthForLength(s2, index);
            }

            // Outside East Asian locales the start is checked and applied as a character position,
            // as in FIND.
            if (s2.Length < start_num)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            int index2 = s2.IndexOf(s1, start_num - 1, StringComparison.Ordinal);
            if (index2 == -1)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            return index2 + 1;
        }
    }
    #endregion

    #region FIXED
    internal class FixedFunction : Excel.TextFunction
    {
        public FixedFunction() : base("FIXED")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number, 2d, false, false),
                new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false)
                );
        }

        /// <summary>
        /// The decimals argument defaults to 2 and the no-commas flag to false. Results above 127
        /// decimals give #VALUE!.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            double num = args.GetNumber(context, 0);
            double dec = args.GetNumber(context, 1);
            bool noc = args.GetFlag(context, 2);

            if (context.Error != 0) return string.Empty;

            if (dec > 127)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            long digit = (long)dec;

            long c = 0;
            // Negative decimals round to tens, hundreds and so on by scaling. For
            // FIXED(1234.567,-2), c is 100 and num becomes 12.34567. That rounds to 12 with zero
            // digits and is multiplied back to 1200.
            if (dec < 0)
            {
                c = (long)(Math.Pow(10, Math.Abs(dec)));
                num = num / c;
                digit = 0;
            }

            RoundFunction fRound = new RoundFunction();
            double r = fRound.EvaluateNumber(context, new ParamList(args.CallInfo, fRound, new object[] { num, digit }));
            if (dec < 0) r = r * c;

            // With no-commas set, "F" prints fixed-point digits without group separators;
            // otherwise "N" adds the culture's group separators, so 1200 prints as "1,200" in a
            // culture that groups with commas. Decimals of zero or below print no fractional
            // digits.
            if (noc)
            {
                StringBuilder format = new StringBuilder("F");
                if (dec <= 0)
                {
                    format.Append(0);
                }
                else
                {
                    format.Append(dec);
                }
                return r.ToString(format.ToString(), args.Settings.Culture);
            }

            else
            {
                StringBuilder format = new StringBuilder("N");
                if (dec <= 0)
                {
                    format.Append(0);
                }
                else
                {
                    format.Append(dec);
                }
                return r.ToString(format.ToString(), args.Settings.Culture);
            }
        }
    }
    #endregion

    #region LEFT
    internal class LeftFunction : Excel.TextFunction
    {
        public LeftFunction() : base("LEFT")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// The count defaults to 1. Empty text returns empty before the count is checked, so a
        /// negative count on empty text is not an error. A count at or beyond the length returns
        /// the whole text, so LEFT("hello",9) is "hello" and LEFT("hello",2) is "he".
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            double m = args.GetNumber(context, 1);

            if (string.IsNullOrEmpty(s))
                return string.Empty;

            if (m < 0)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            if (m >= s.Length)
                return s;

            return s.Substring(0, NumberConverter.ToIntOrSetError(m, context, CalcError.Num));
        }
    }
    #endregion

    #region LEFTB
    internal class LeftbFunction : Excel.TextFunction
    {
        public LeftbFunction() : base("LEFTB")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// Like LEFT, but in an East Asian locale the count is a width: text narrower than the
        /// count is returned whole. Otherwise ExtractTextSegment takes the segment that starts at
        /// width position 1 and spans the requested width. A count of zero returns empty in both
        /// modes.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            double m = args.GetNumber(context, 1);
            int m_int = NumberConverter.ToIntOrSetError(m, context, CalcError.Num);

            if (string.IsNullOrEmpty(s))
                return string.Empty;

            if (m < 0)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }
            if (m == 0f)
            {
                return string.Empty;
            }

            if (FunctionBase.IsEastAsianLocale(args))
            {
                int dbL = FunctionBase.MeasureWidth(s, args.Settings.Culture);
                if (dbL < m_int)
                {
                    return s;
                }

                return ExtractTextSegment(s, 1, m_int, dbL);
            }

            if (m >= s.Length)
                return s;

            return s.Substring(0, m_int);
        }
    }
    #endregion

    #region LEN

    internal class LenFunction : NumberFunction
    {
        public LenFunction() : base("LEN")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);

            // Counts UTF-16 units, so a character outside the Basic Multilingual Plane counts as
            // 2; null or empty text gives 0.
            return string.IsNullOrEmpty(s) ? 0 : s.Length;
        }
    }

    #endregion

    #region LENB
    internal class LenbFunction : NumberFunction
    {
        public LenbFunction() : base("LENB")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// In an East Asian locale the result is the measured display width of the text for the
        /// current culture; elsewhere it is the plain UTF-16 length, as in LEN.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            var fo = args.Settings.Culture;
            if (FunctionBase.IsEastAsianLocale(args))
            {
                return FunctionBase.MeasureWidth(s, fo);
            }

            return string.IsNullOrEmpty(s) ? 0 : s.Length;
        }
    }
    #endregion

    #region LOWER

    internal class LowerFunction : Excel.TextFunction
    {
        public LowerFunction() : base("LOWER")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// Lowercases with invariant-culture rules, so the result does not depend on the workbook
        /// culture; empty text stays empty.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);

            if (!string.IsNullOrEmpty(s))
                return s.ToLowerInvariant();

            return string.Empty;
        }
    }
    #endregion

    #region MID
    internal class MidFunction : Excel.TextFunction
    {
        public MidFunction() : base("MID")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number)
                );
        }

        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            double m = args.GetNumber(context, 1);
            double n = args.GetNumber(context, 2);

            return MidFunction.ExtractMid(context, s, m, n);
        }

        /// <summary>
        /// Converts the 1-based start to 0-based, then validates it. A start of 0 or less, or a
        /// negative length, gives #VALUE!. A start past the end gives empty text, and a length that
        /// overruns the text is cut at the end: ExtractMid("abcdef",3,10) gives "cdef". Empty text
        /// returns empty before any validation.
        /// </summary>
        public static string ExtractMid(ICalcState context, string s1, double d1, double d2)
        {
            if (string.IsNullOrEmpty(s1)) return string.Empty;

            d1 -= 1;

            if (d1 < 0 || d2 < 0)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            if (d1 >= s1.Length) return string.Empty;
            if (s1.Length < d1 + d2)
            {
                return s1.Substring(NumberConverter.ToIntOrSetError(d1, context, CalcError.Num));
            }

            return s1.Substring(NumberConverter.ToIntOrSetError(d1, context, CalcError.Num), NumberConverter.ToIntOrSetError(d2, context, CalcError.Num));
        }
    }
    #endregion

    #region MIDB
    internal class MidbFunction : Excel.TextFunction
    {
        public MidbFunction() : base("MIDB")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number)
                );
        }

        /// <summary>
        /// When the culture's TextInfo.IsDbcs is true this delegates to ExtractMid and counts
        /// characters. Otherwise it validates the start and length the same way, then slices
        /// through a DbcsTextSlicer built for that culture, passing the 0-based start and the
        /// length.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            double m = args.GetNumber(context, 1);
            double n = args.GetNumber(context, 2);

            CultureTextInfo c = args.Culture.TextInfo;
            if (c.IsDbcs)
            {
                return MidFunction.ExtractMid(context, s, m, n);
            }
            else
            {
                if (string.IsNullOrEmpty(s)) return string.Empty;

                m -= 1;

                if (m < 0 || n < 0)
                {
                    context.Error = CalcError.Value;
                    return string.Empty;
                }

                var conv = DbcsTextSlicer.Create(c, s);
                return conv.Substring(NumberConverter.ToIntOrSetError(m, context, CalcError.Num), NumberConverter.ToIntOrSetError(n, context, CalcError.Num), true);
            }
        }
    }
    #endregion

    #region PROPER
    internal class ProperFunction : Excel.TextFunction
    {
        public ProperFunction() : base("PROPER")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// The text is lowercased with invariant rules before CalcHelpers.ToProperCase applies
        /// capitals with the workbook settings, so existing capitals inside words do not survive.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);

            if (context.Error != 0) return string.Empty;
            if (string.IsNullOrEmpty(s)) return string.Empty;

            return CalcHelpers.ToProperCase(args.Settings, s.ToLowerInvariant());
        }
    }

    #endregion

    #region REPLACE

    internal class ReplaceFunction : Excel.TextFunction
    {
        public ReplaceFunction() : base("REPLACE")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Text)
                );
        }

        /// <summary>
        /// Start and length are limited to 1..32767 and 0..32767, and the old and new text together
        /// must stay under 32768 characters; violations give #VALUE!.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0); // old
            double m = args.GetNumber(context, 1); // start
            double n = args.GetNumber(context, 2); // length
            string s2 = args.GetText(context, 3); // new

            if (context.Error != 0) return string.Empty;

            if (m < 1 || n < 0 || m >= 32768 || n >= 32768 || s1.Length + s2.Length >= 32768)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder(s1);

            // Clamping lets a start past the end append, and cuts the length to the characters
            // remaining. REPLACE("abc",5,2,"X") gets start 4 and length 0 and yields "abcX".
            // REPLACE("abcdef",2,3,"Z") removes "bcd" and yields "aZef".
            m = Math.Min(m, s1.Length + 1);
            n = Math.Min(n, s1.Length - m + 1);

            sb.Remove(NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - 1, NumberConverter.ToIntOrSetError(n, context, CalcError.Num));

            sb.Insert(NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - 1, s2);
            return sb.ToString();
        }
    }
    #endregion

    #region REPLACEB
    internal class ReplacebFunction : Excel.TextFunction
    {
        public ReplacebFunction() : base("REPLACEB")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Text)
                );
        }

        /// <summary>
        /// Uses the same limits as REPLACE. In an East Asian locale, start and length are widths,
        /// and the result is rebuilt from three parts: the old text before the start, the new text,
        /// and the old text after the replaced span.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0); // old
            double m = args.GetNumber(context, 1); // start
            double n = args.GetNumber(context, 2); // length
            string s2 = args.GetText(context, 3); // new
            if (context.Error != 0) return string.Empty;

            if (m < 1 || n < 0 || m >= 32768 || n >= 32768 || s1.Length + s2.Length >= 32768)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            if (FunctionBase.IsEastAsianLocale(args))
            {
                int t = FunctionBase.MeasureWidth(s1, args.Settings.Culture);//the dblength of s1
                // The prefix spans width positions 1 through start-1. The suffix starts at
                // start+length and covers the remaining width t-start-length+1. For t=6, start 2
                // and length 3, the prefix has width 1 and the suffix starts at 5 with width 2.
                sb.Append(ExtractTextSegment(s1, 1, NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - 1, t));

                sb.Append(s2);

                sb.Append(ExtractTextSegment(s1,
                    NumberConverter.ToIntOrSetError(m, context, CalcError.Num) + NumberConverter.ToIntOrSetError(n, context, CalcError.Num), t - NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - NumberConverter.ToIntOrSetError(n, context, CalcError.Num) + 1, t));
            }
            else
            {
                // Outside East Asian locales, replacement works on characters exactly as REPLACE
                // does.
                sb = new StringBuilder(s1);

                m = Math.Min(m, s1.Length + 1);
                n = Math.Min(n, s1.Length - m + 1);

                sb.Remove(NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - 1, NumberConverter.ToIntOrSetError(n, context, CalcError.Num));

                sb.Insert(NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - 1, s2);
            }

            return sb.ToString();
        }
    }

    #endregion

    #region REPT

    internal class ReptFunction : Excel.TextFunction
    {
        public ReptFunction() : base("REPT")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number)
                );
        }

        /// <summary>
        /// A count that cannot be converted gives #VALUE!. Empty text or a zero count returns
        /// empty.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            int t = NumberConverter.ToIntOrSetError(args.GetNumber(context, 1), context, CalcError.Value);

            if (string.IsNullOrEmpty(s) || t == 0) return string.Empty;

            // The product is computed as a long so a large count cannot overflow int. Results
            // longer than 32767 characters are refused: "ab" repeated 20000 times needs 40000 and
            // gives #VALUE!.
            if (t < 0 || short.MaxValue < (long)t * s.Length)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < t; i++)
            {
                sb.Append(s);
            }

            return sb.ToString();
        }
    }
    #endregion

    #region RIGHT
    internal class RightFunction : Excel.TextFunction
    {
        public RightFunction() : base("RIGHT")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// The count defaults to 1. A count at or beyond the length returns the whole text;
        /// otherwise the last count characters are returned, so RIGHT("hello",3) starts at index 2
        /// and gives "llo".
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            double m = args.GetNumber(context, 1);

            if (string.IsNullOrEmpty(s))
                return string.Empty;

            if (m < 0)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            if (m >= s.Length)
                return s;

            return s.Substring(s.Length - NumberConverter.ToIntOrSetError(m, context, CalcError.Num), NumberConverter.ToIntOrSetError(m, context, CalcError.Num));
        }
    }
    #endregion

    #region RIGHTB
    internal class RightbFunction : Excel.TextFunction
    {
        public RightbFunction() : base("RIGHTB")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// Like RIGHT, but in an East Asian locale the count is a width. A count at or above the
        /// total width returns the text whole; otherwise the segment starts at width position
        /// dbL-count+1. For dbL 6 and count 2, it starts at 5 and spans width 2.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);
            double m = args.GetNumber(context, 1);
            int m_int = NumberConverter.ToIntOrSetError(m, context, CalcError.Num);

            if (string.IsNullOrEmpty(s))
                return string.Empty;

            if (m < 0)
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            if (FunctionBase.IsEastAsianLocale(args))
            {
                int dbL = FunctionBase.MeasureWidth(s, args.Settings.Culture);
                if (m_int >= dbL)
                {
                    return s;
                }
                return ExtractTextSegment(s, dbL - m_int + 1, m_int, dbL);
            }

            if (m >= s.Length)
                return s;

            return s.Substring(s.Length - m_int, m_int);
        }
    }
    #endregion

    #region SEARCH

    internal class SearchFunction : NumberFunction
    {
        public SearchFunction() : base("SEARCH")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// SEARCH is the case-insensitive, wildcard-aware counterpart of FIND; all the work is done
        /// in FindPosition.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0);
            string s2 = args.GetText(context, 1);
            double m = args.GetNumber(context, 2);

            return SearchFunction.FindPosition(context, s1, s2, m);
        }

        /// <summary>
        /// The 1-based start becomes a 0-based index that must fall inside withinText, so empty
        /// text to search always gives #VALUE!. Any exception in the search is swallowed and leaves
        /// the result at -1, which is reported as #VALUE!. For example, SEARCH("B","abc") finds
        /// index 1 and returns 2.
        /// </summary>
        public static double FindPosition(ICalcState context, string findText, string withinText, double startIndex)
        {
            if (context.Error != 0) return 0;

            int m_int = NumberConverter.ToIntOrSetError(startIndex, context, CalcError.Num) - 1;
            if (m_int < 0 || m_int > withinText.Length - 1)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            int value = -1;
            try
            {
                // A lone tilde is treated as matching at the first position of the text.
                if (string.Equals(findText, "~"))
                {
                    value = 0;
                }
                else if (findText.IndexOf('*') == -1 && findText.IndexOf('?') == -1 && findText.IndexOf('~') == -1)
                {
                    // Without *, ? or ~ the text is matched literally, ignoring case ordinally.
                    value = withinText.IndexOf(findText, m_int, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    // Wildcard text is turned into a regular expression by
                    // CalcHelpers.WildcardToPattern and matched from the start index, ignoring
                    // case under invariant-culture rules.
                    Regex reg = new Regex(CalcHelpers.WildcardToPattern(findText), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

                    Match m = reg.Match(withinText, m_int);
                    if (m != null && m.Success)
                        value = m.Index;
                }
            }
            catch { }

            if (value == -1)
            {
                context.Error = CalcError.Value;
                return 0;
            }


            return value + 1;
        }
    }

    internal class SearchbFunction : NumberFunction
    {
        public SearchbFunction() : base("SEARCHB")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, 1d, false, false)
                );
        }

        /// <summary>
        /// When TextInfo.IsDbcs is true this is plain SEARCH. Otherwise the match is found by
        /// character index and converted to a byte-style position. Each qualifying character before
        /// the match adds one more, and a character with no width gives #N/A.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0);
            string s2 = args.GetText(context, 1);
            double m = args.GetNumber(context, 2);

            CultureTextInfo c = args.Culture.TextInfo;
            if (c.IsDbcs)
            {
                return SearchFunction.FindPosition(context, s1, s2, m);
            }

            if (context.Error != 0) return 0;

            int m_int = NumberConverter.ToIntOrSetError(m, context, CalcError.Num) - 1;
            if (s1 == null || s2 == null || m_int < 0 || m_int > s2.Length - 1)
            {
                context.Error = CalcError.Value;
                return 0;
            }

            int value = -1;
            try
            {
                if (s1.IndexOf('*') == -1 && s1.IndexOf('?') == -1 && s1.IndexOf('~') == -1)
                {
                    value = s2.IndexOf(s1, m_int, StringComparison.OrdinalIgnoreCase);

                    // Each double-width character before the match counts twice. A match at index
                    // 2 with one double-width character before it becomes 3 and is returned as 4.
                    // When nothing matched, value is -1 and the loop does not run.
                    for (int i = value, j = 0; j < i; j++)
                    {
                        CultureTextInfo.CharWidth rr = c.GetCharWidth(s2[j]);
                        if (rr == CultureTextInfo.CharWidth.None)
                        {
                            context.Error = CalcError.NA;
                            return 0;
                        }

                        if (rr == CultureTextInfo.CharWidth.Double)
                        {
                            value++;
                        }

                    }
                }
                else
                {
                    // Wildcards go through WildcardToDbcsPattern, where ? matches one single-byte
                    // character and ?? matches one wide character.
                    Regex reg = new Regex(SearchbFunction.WildcardToDbcsPattern(s1), RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                    Match m2 = reg.Match(s2, m_int);

                    if (m2 != null && m2.Success)
                    {
                        value = m2.Index;

                        for (int i = 0; i < m2.Index; i++)
                        {
                            if (c.GetCharWidth(s2[i]) == CultureTextInfo.CharWidth.None)
                            {
                                context.Error = CalcError.NA;
                                return 0;
                            }

                            // Here a character counts twice when its code is above 255, while a
                            // character whose width is None still gives #N/A.
                            if (Convert.ToInt32(s2[i]) > 255)
                            {
                                value++;
                            }
                        }
                    }
                }
            }
            catch { }

            if (value == -1)
            {
                context.Error = CalcError.Value;
                return 0;
            }


            return value + 1;
        }

        private static string WildcardToDbcsPattern(string str)
        {
            string escaped = Regex.Escape(str).Replace("\\?", "?").Replace("\\*", "*");
            string text1 = Regex.Replace(escaped, "(?<!~)\\*", ".*");
            string text2 = Regex.Replace(text1, "(?<!~)\\?\\?", "[\\u0100-\\uFFFF]");
            string text3 = Regex.Replace(text2, "(?<!~)\\?", "[\\u0000-\\u00FF]");
            return Regex.Replace(text3, "(?<!~)~", "\\");
        }
    }
    #endregion

    #region SUBSTITUTE

    internal class SubstituteTextFunction : Excel.TextFunction
    {
        public SubstituteTextFunction() : base("SUBSTITUTE")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text)
                );
        }

        /// <summary>
        /// Replaces every ordinal, case-sensitive occurrence. Empty old text is handled before the
        /// call because String.Replace throws for an empty oldValue, so such a call returns the
        /// input unchanged.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string inputText = args.GetText(context, 0);
            string oldText = args.GetText(context, 1);
            string newText = args.GetText(context, 2);
            if (context.Error != 0 || String.IsNullOrEmpty(inputText)) return string.Empty;

            if (String.IsNullOrEmpty(oldText)) return inputText;

            return inputText.Replace(oldText, newText);
        }
    }

    internal class SubstituteInstanceFunction : Excel.TextFunction
    {
        public SubstituteInstanceFunction() : base("SUBSTITUTE")
        {
            this.RequiredArguments = new ParameterList(
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Text),
                new ParameterDescriptor(ExpectedValueTypes.Number, double.NaN, false, false)
                );
        }

        /// <summary>
        /// The instance argument defaults to NaN, so an omitted instance number can be told apart
        /// from any real value and is rejected with #VALUE!.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s1 = args.GetText(context, 0); // text
            string s2 = args.GetText(context, 1); // old
            string s3 = args.GetText(context, 2); // new
            double m = args.GetNumber(context, 3); // instance
            if (context.Error != 0) return string.Empty;

            if (double.IsNaN(m))
            {
                context.Error = CalcError.Value;
                return string.Empty;
            }

            // The current error goes to SubstituteInstance by ref and whatever it sets is written
            // back to the context.
            CalcError calcError = context.Error;
            string result = CalcHelpers.SubstituteInstance(ref calcError, s1, s2, s3, m);
            context.Error = calcError;
            return result;
        }
    }
    #endregion

    #region T

    internal class TFunction : Excel.TextFunction
    {
        public TFunction() : base("T")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
            // Lets T produce an array result through EvaluateRef instead of one text value.
            this.ReturnsArray = true;
        }

        /// <summary>
        /// Only the top-left cell of the first area is used; an operand with no areas gives #NULL!.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            RangeReference p = args.GetValue(context, 0);

            if (context.Error != 0) return string.Empty;
            if (p.AreaCount == 0)
            {
                context.Error = CalcError.Null;
                return string.Empty;
            }

            CalcValue value = p.GetCell(0, 0);

            return TFunction.ConvertValue(context, args, value);
        }

        /// <summary>
        /// Text passes through unchanged. Numbers, empty values and logicals become empty text, and
        /// an error value is passed on as the context error. Any other kind gives #VALUE!.
        /// </summary>
        private static string ConvertValue(ICalcState context, IEvaluationContext args, CalcValue value)
        {
            switch (value.Kind)
            {
                case CellValueType2.Error:
                    context.Error = value.Error;
                    return string.Empty;
                case CellValueType2.Text:
                    return value.GetText(args.Scope);
                case CellValueType2.Number:
                case CellValueType2.Empty:
                case CellValueType2.Logical:
                    return string.Empty;
                default:
                    context.Error = CalcError.Value;
                    return string.Empty;
            }
        }

        /// <summary>
        /// A single-cell operand that is not a Reference is expanded into a RowCount by ColumnCount
        /// grid. Each element is evaluated with the context positioned at that row and column, and
        /// elements whose conversion raised an error hold that error. Every other operand produces
        /// one text value through EvaluateText.
        /// </summary>
        public override RangeReference EvaluateRef(ICalcState context, IEvaluationContext args)
        {
            RangeReference p = args.GetValue(context, 0);
            RangeReference result = new CellRange4(context.Options, true);

            if (p.IsSingleCell && p.Kind != OperandKind.Reference)
            {
                int rlen = p.RowCount;
                int clen = p.ColumnCount;
                CellGrid3 resultsMatrix;
                resultsMatrix = new CellGrid3(rlen, clen, default, ZOrderMode.Default, PoolMode.None);

                for (int i = 0; i < p.RowCount; i++)
                {
                    context.CurrentRow = i;
                    for (int j = 0; j < p.ColumnCount; j++)
                    {
                        context.CurrentColumn = j;
                        CalcValue cell = default;
                        cell.Text = TFunction.ConvertValue(context, args, p.Evaluate(context));
                        resultsMatrix[i, j] = cell;

                        if (context.Error != 0)
                        {
                            cell = default;
                            cell.Error = context.Error;
                            resultsMatrix[i, j] = cell;
                            context.Push();
                        }

                    }
                }

                result.OnSetArea(resultsMatrix);
            }
            else
            {
                result.OnSetText(this.EvaluateText(context, args));
            }

            return result;
        }
    }
    #endregion

    #region TRIM

    internal class TrimFunction : Excel.TextFunction
    {
        public TrimFunction() : base("TRIM")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// Trims both ends, then keeps only the first character of each inner run of whitespace.
        /// Char.IsWhiteSpace also covers tabs and line breaks, so "a \t b" becomes "a b".
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);

            if (string.IsNullOrEmpty(s)) return string.Empty;

            s = s.Trim();
            StringBuilder sb = new StringBuilder();

            // The flag is true when the previous character was not whitespace, which is exactly
            // when the next whitespace character may be kept.
            bool flag = true;
            for (int i = 0; i < s.Length; i++)
            {
                if (!Char.IsWhiteSpace(s[i]) || flag) sb.Append(s[i]);
                if (Char.IsWhiteSpace(s[i])) flag = false;
                else flag = true;
            }
            return sb.ToString();
        }
    }

    #endregion

    #region UPPER
    internal class UpperFunction : Excel.TextFunction
    {
        public UpperFunction() : base("UPPER")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        /// <summary>
        /// Uppercases with invariant-culture rules, independent of the workbook culture; empty text
        /// stays empty.
        /// </summary>
        public override string EvaluateText(ICalcState context, IEvaluationContext args)
        {
            string s = args.GetText(context, 0);

            if (!string.IsNullOrEmpty(s))
                return s.ToUpperInvariant();

            return string.Empty;
        }
    }

    #endregion

    #region VALUE

    internal class ValueConversionFunction : NumberFunction
    {
        public ValueConversionFunction() : base("VALUE")
        {
            this.RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }

        /// <summary>
        /// Empty values give 0 and numbers pass through. Text is parsed with the workbook culture,
        /// and any parse error flows back through the ref variable into the context. An error value
        /// is passed on, and any other kind, such as a logical, gives #VALUE!.
        /// </summary>
        protected override double EvaluateNumber2(ICalcState context, IEvaluationContext args)
        {
            CalcValue value = args.GetCellInfo(context, 0);
            if (context.Error != 0) return 0;

            switch (value.Kind)
            {
                case CellValueType2.Empty:
                    return 0;
                case CellValueType2.Number:
                    return value.Number;

                case CellValueType2.Text:
                    CalcError v = context.Error;
                    double d = ValueConverter.ParseNumberOrZero(value.GetText(args.Scope), ref v, args.Settings.Culture);
                    context.Error = v;
                    return d;

                case CellValueType2.Error:
                    context.Error = value.Error;
                    return 0;
                default:
                    context.Error = CalcError.Value;
                    return 0;
            }
        }
    }

    #endregion
}
