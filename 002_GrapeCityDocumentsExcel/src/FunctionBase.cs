/*
 * Shared base for calc functions. It holds the metadata the engine reads about a function (names,
 * argument descriptors, expected result type, volatility, lookup and reference options) and
 * declares the typed evaluation entry points that the subclass families implement. EvaluateNumber
 * and Compute wrap the subclass hooks, so an infinite or NaN number surfaces as 0 with a Div0
 * error. The argument layout is RequiredArguments followed by cycles of RepeatedArguments;
 * GetArgument, MinArgs and MaxArgs all read it this way. The static helpers measure text in
 * display-width units, where most non-narrow characters count double.
 */
namespace GrapeCity.Documents.Excel
{
    using System;
    using System.Collections.Generic;

    internal abstract partial class FunctionBase : IFunctionInvoker
    {
        /// <summary>
        /// These characters get special treatment in the width helpers. ZeroWidthSpace and
        /// ParenthesizedSmallS never add extra width. Caron, DigitFiveFullStop and EmDash count as
        /// single width only in MeasureWidth, and only when culture.k is "ja-JP".
        /// </summary>
        private const char ZeroWidthSpace = '\u200B';
        private const char ParenthesizedSmallS = '\u24AE';
        private const char Caron = '\u02C7';
        private const char DigitFiveFullStop = '\u248C';
        private const char EmDash = '\u2014';

        private ParameterList requiredArguments;
        private ParameterList repeatedArguments;
        private bool returnsArray;
        private string[] parameterNames;
        private bool isVolatile;
        private ExpectedValueTypes expectedTypes;
        private bool acceptsBlanks;
        private LookupResultMode resultMode;
        private ReferenceAxis referenceAxes;
        private bool requiresRange;

        public abstract bool IsDeterministic
        {
            get;
        }

        /// <summary>
        /// The five abstract members are the typed entry points. Most subclasses in this document
        /// implement one of them natively and derive the others from it.
        /// </summary>
        public abstract RangeReference Evaluate2(ICalcState state, IEvaluationContext context);

        protected abstract CalcValue EvaluateValue(ICalcState state, IEvaluationContext context);

        protected abstract double EvaluateNumber2(ICalcState state, IEvaluationContext context);

        public abstract string EvaluateText(ICalcState state, IEvaluationContext context);

        public abstract bool EvaluateBool(ICalcState state, IEvaluationContext context);

        public bool ReturnsArray
        {
            get { return returnsArray; }
            protected set { returnsArray = value; }
        }

        public string[] ParameterNames
        {
            get { return parameterNames; }
            protected set { parameterNames = value; }
        }

        public bool IsVolatile2
        {
            get { return isVolatile; }
            protected set { isVolatile = value; }
        }

        public ExpectedValueTypes ExpectedTypes
        {
            get { return expectedTypes; }
            protected set { expectedTypes = value; }
        }

        public bool AcceptsBlanks
        {
            get { return acceptsBlanks; }
            protected set { acceptsBlanks = value; }
        }

        public LookupResultMode ResultMode
        {
            get { return resultMode; }
            protected set { resultMode = value; }
        }

        public ReferenceAxis ReferenceAxes
        {
            get { return referenceAxes; }
            protected set { referenceAxes = value; }
        }

        public virtual string Syntax
        {
            get { return ""; }
        }

        public virtual bool IsThreadSafe
        {
            get { return false; }
        }

        public virtual string Format(FormatContext context)
        {
            return null;
        }

        /// <summary>
        /// A count set through SetArgumentCount wins. Otherwise the minimum is one pass over the
        /// required descriptors plus one pass over the repeated ones, so 2 required and 2 repeated
        /// give 4. IsOptional on the descriptors is not consulted.
        /// </summary>
        public virtual int MinArgs
        {
            get
            {
                if (argumentCount >= 0)
                {
                    return argumentCount;
                }

                int count = 0;
                if (requiredArguments != null) count += requiredArguments.Count;
                if (repeatedArguments != null) count += repeatedArguments.Count;
                return count;
            }
        }

        /// <summary>
        /// -1 means unset; any value of 0 or more replaces the computed MinArgs.
        /// </summary>
        private int argumentCount = -1;

        public void SetArgumentCount(int count)
        {
            argumentCount = count;
        }

        /// <summary>
        /// Any repeated descriptor raises the maximum to 255. Otherwise the maximum is the number
        /// of required descriptors, or 0 when none are set. SetArgumentCount does not affect this
        /// value.
        /// </summary>
        public int MaxArgs
        {
            get
            {
                if (repeatedArguments != null && repeatedArguments.Count > 0)
                {
                    return 255;
                }

                if (requiredArguments != null)
                {
                    return requiredArguments.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// Reads the field directly, so unlike RequiredArguments it never allocates the empty list.
        /// </summary>
        public int GetArgCount()
        {
            if (requiredArguments == null)
            {
                return 0;
            }

            return requiredArguments.Count;
        }

        /// <summary>
        /// Creates an empty list on first read, so callers never get null. Until then the field
        /// stays null, which GetArgument, MinArgs and MaxArgs treat as zero descriptors.
        /// </summary>
        public ParameterList RequiredArguments
        {
            get
            {
                if (requiredArguments == null)
                {
                    requiredArguments = new ParameterList(Array.Empty<ParameterDescriptor>());
                }

                return requiredArguments;
            }

            protected set { requiredArguments = value; }
        }

        public ParameterList RepeatedArguments
        {
            get
            {
                if (repeatedArguments == null)
                {
                    repeatedArguments = new ParameterList(Array.Empty<ParameterDescriptor>());
                }

                return repeatedArguments;
            }

            protected set { repeatedArguments = value; }
        }

        public bool RequiresRange
        {
            get { return requiresRange; }
            protected set { requiresRange = value; }
        }

        public bool IsElementWise
        {
            get { return false; }
        }

        protected FunctionBase(params string[] names)
        {
            ParameterNames = names;
        }

        /// <summary>
        /// Indices past the required descriptors cycle through the repeated ones. With 1 required
        /// and 2 repeated, index 0 is the required descriptor, 1 and 3 map to repeated[0], and 2
        /// and 4 to repeated[1]. Past the required list, the result is null when nothing repeats.
        /// </summary>
        public ParameterDescriptor GetArgument(int index)
        {
            if (requiredArguments != null && requiredArguments.Count > 0)
            {
                if (index < requiredArguments.Count)
                {
                    return requiredArguments.Items[index];
                }

                index -= requiredArguments.Count;
            }

            if (repeatedArguments != null && repeatedArguments.Count > 0)
            {
                index %= repeatedArguments.Count;
                return repeatedArguments.Items[index];
            }

            return null;
        }

        /// <summary>
        /// The default ignores the argument types and returns the function's fixed ExpectedTypes.
        /// </summary>
        public virtual ExpectedValueTypes CombineTypes(ExpectedValueTypes[] types)
        {
            return ExpectedTypes;
        }

        public virtual RangeReference InvokeWith(ICalcState state, IEvaluationContext context, ICalcTracker tracker)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The default for functions that produce no references: it sets Ref and yields one
        /// reference flagged as an error. Because this is an iterator, nothing runs, including the
        /// assignment to state.Error, until the sequence is enumerated.
        /// </summary>
        public virtual IEnumerable<CellReference> EnumerateResults(ICalcState state, IEvaluationContext context)
        {
            state.Error = CalcError.Ref;
            yield return new CellReference { Flags = CellReferenceFlags.Error };
        }

        /// <summary>
        /// Wraps EvaluateValue. A number result that is +/-Infinity (for example from 1/0) or NaN
        /// becomes 0 with a Div0 error, and other kinds pass through unchanged.
        /// </summary>
        public CalcValue Compute(ICalcState state, IEvaluationContext context)
        {
            CalcValue value = EvaluateValue(state, context);
            if (value.Kind == CellValueType2.Number)
            {
                if (double.IsInfinity(value.Number) || double.IsNaN(value.Number))
                {
                    state.Error = CalcError.Div0;
                    value.Number = 0.0;
                }
            }

            return value;
        }

        /// <summary>
        /// Callers use this wrapper and subclasses implement EvaluateNumber2. A non-finite number
        /// becomes 0.0 with state.Error set to Div0.
        /// </summary>
        public double EvaluateNumber(ICalcState state, IEvaluationContext context)
        {
            double number = EvaluateNumber2(state, context);
            if (double.IsInfinity(number) || double.IsNaN(number))
            {
                state.Error = CalcError.Div0;
                return 0.0;
            }

            return number;
        }

        /// <summary>
        /// The default throws. AsyncValueFunction calls this method and depends on a subclass
        /// override.
        /// </summary>
        public virtual System.Threading.Tasks.Task<object> EvaluateAsync(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }

        public virtual RangeReference EvaluateRef(ICalcState state, IEvaluationContext context)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reads the culture from context.Settings, not context.Culture. It is true when culture.ck
        /// is set, or when culture.k is "ko-KR" or "zh-TW".
        /// </summary>
        public static bool IsEastAsianLocale(IEvaluationContext context)
        {
            FormatContext culture = context.Settings.Culture;
            if (culture.ck || culture.k == "ko-KR" || culture.k == "zh-TW")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Width of one UTF-16 unit. It is 1 below 129 and in the ranges 12736–12751, 13056–13311,
        /// 65377–65439 and 63728–63731, 4 in 55296–57343, and 2 for everything else.
        /// </summary>
        public static int GetCharWidth(char ch)
        {
            if ((ch >= '\0' && ch < 129) || (ch >= 12736 && ch <= 12751) ||
                (ch >= 13056 && ch <= 13311) || (ch >= 65377 && ch < 65440) || (ch >= 63728 && ch < 63732))
            {
                return 1;
            }

            if (ch >= 55296 && ch <= 57343)
            {
                return 4;
            }

            return 2;
        }

        public static int MeasureWidth(string text, FormatContext culture)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            int extra = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != ZeroWidthSpace && GetCharWidth(text[i]) == 2 && text[i] != ParenthesizedSmallS)
                {
                    if (!(culture.k == "ja-JP" && (text[i] == Caron || text[i] == DigitFiveFullStop || text[i] == EmDash)))
                    {
                        extra++;
                    }
                }
            }

            return text.Length + extra;
        }

        public static int GetWidthOfPrefix(string text, int length)
        {
            int extra = 0;
            for (int i = 0; i < length; i++)
            {
                if (text[i] != ZeroWidthSpace && GetCharWidth(text[i]) != 1 && text[i] != ParenthesizedSmallS)
                {
                    extra++;
                }
            }

            return text.Length + extra;
        }

        public static int FindCharIndexForWidth(string text, int width)
        {
            int total = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] != ZeroWidthSpace)
                {
                    int charWidth = GetCharWidth(text[i]);
                    if (charWidth != 1 && text[i] != ParenthesizedSmallS)
                    {
                        total += 2;
                    }
                    else if (charWidth == 1)
                    {
                        total++;
                    }

                    if (total >= width)
                    {
                        return i;
                    }
                }
            }

            return width;
        }

        public static int GetWidthForLength(string text, int length)
        {
            int total = 0;
            for (int i = 0; i < length; i++)
            {
                if (text[i] != ZeroWidthSpace)
                {
                    int charWidth = GetCharWidth(text[i]);
                    if (charWidth != 1 && text[i] != ParenthesizedSmallS)
                    {
                        total += 2;
                    }
                    else if (charWidth == 1)
                    {
                        total++;
                    }
                }
            }

            return total + 1;
        }
    }
}
