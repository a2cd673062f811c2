/*
 * Base for functions that compute a string. Subclasses implement EvaluateText, and the other paths
 * convert its result: numbers through ValueConverter.ParseNumberOrZero under
 * context.Settings.Culture, bools through ValueConverter.TextToBool. Conversion errors go to
 * state.Error. ExtractTextSegment cuts a substring measured in display-width units with
 * FunctionBase's width helpers. A space stands in for any two-unit character that falls only half
 * inside the requested span.
 */
namespace GrapeCity.Documents.Excel
{
    internal abstract class TextFunction : FunctionBase
    {
        public override bool IsDeterministic
        {
            get { return false; }
        }

        public override RangeReference Evaluate2(ICalcState state, IEvaluationContext context)
        {
            CellRange4 range = new CellRange4(context.Settings, true);
            range.OnSetText(EvaluateText(state, context));
            return range;
        }

        protected override CalcValue EvaluateValue(ICalcState state, IEvaluationContext context)
        {
            return new CalcValue() { Text = EvaluateText(state, context) };
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            CalcError error = CalcError.None;
            double result = ValueConverter.ParseNumberOrZero(EvaluateText(state, context), ref error, context.Settings.Culture);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public override bool EvaluateBool(ICalcState state, IEvaluationContext context)
        {
            CalcError error = CalcError.None;
            bool result = ValueConverter.TextToBool(EvaluateText(state, context), ref error);
            if (error != CalcError.None)
            {
                state.Error = error;
            }

            return result;
        }

        public static string ExtractTextSegment(string text, int start, int length, int totalWidth)
        {
            if (length == 0)
            {
                return string.Empty;
            }

            // startWidth and endWidth are the width positions at which the characters at
            // startIndex and endIndex begin. Comparing them with start and the span end shows
            // whether a wide character is cut in half.
            int startIndex = FunctionBase.FindCharIndexForWidth(text, start);
            int endIndex = FunctionBase.FindCharIndexForWidth(text, start + length - 1);
            int startWidth = FunctionBase.GetWidthForLength(text, startIndex);
            int endWidth = FunctionBase.GetWidthForLength(text, endIndex);
            // The span runs past the end of the text, so everything from the start character
            // onward is returned.
            if (totalWidth < start + length)
            {
                // The start character began before start, so only its second half is inside the
                // span. It becomes a space, unless that position lies beyond totalWidth.
                if (startWidth < start)
                {
                    if ((startWidth + 1) > totalWidth)
                    {
                        return string.Empty;
                    }

                    return " " + text.Substring(startIndex + 1);
                }
                else
                {
                    return text.Substring(startIndex);
                }
            }
            else
            {
                // A single unit of a wide character cannot be shown, so a space stands in for it.
                if (length == 1)
                {
                    if (FunctionBase.GetCharWidth(text[startIndex]) != 1)
                    {
                        return " ";
                    }
                    else
                    {
                        return text.Substring(startIndex, 1);
                    }
                }
                else
                {
                    if (startWidth < start)
                    {
                        if ((startWidth + 1) > totalWidth)
                        {
                            return string.Empty;
                        }
                        else
                        {
                            // The last character begins exactly at the span's final position but
                            // is wide, so only its first half fits and it becomes a space.
                            if (endWidth == (start + length - 1) && FunctionBase.GetCharWidth(text[endIndex]) != 1)
                            {
                                return " " + text.Substring(startIndex + 1, endIndex - startIndex - 1) + " ";
                            }
                            else
                            {
                                return " " + text.Substring(startIndex + 1, endIndex - startIndex);
                            }
                        }
                    }
                    else
                    {
                        // The last character begins one unit before the span's final position, so
                        // it is taken whole.
                        if (endWidth == (start + length - 2))
                        {
                            return text.Substring(startIndex, endIndex - startIndex + 1);
                        }
                        else if (endWidth == (start + length - 1) && FunctionBase.GetCharWidth(text[endIndex]) != 1)
                        {
                            return text.Substring(startIndex, endIndex - startIndex) + " ";
                        }
                        else
                        {
                            return text.Substring(startIndex, endIndex - startIndex + 1);
                        }
                    }
                }
            }
        }

        protected TextFunction(params string[] names) : base(names)
        {
            // Fixes the declared result type that CombineTypes returns by default.
            ExpectedTypes = ExpectedValueTypes.Text;
        }
    }
}
