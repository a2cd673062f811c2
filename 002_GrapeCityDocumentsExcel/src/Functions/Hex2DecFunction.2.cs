/*
 * Implements HEX2DEC. After the IsOmitted gate and a rejection of logical text, text of at most 10
 * characters is parsed in base 16 by ArgumentReader.ParseBase. The parsed value is returned as a
 * double.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Hex2DecFunction : NumberFunction
    {
        public Hex2DecFunction()
          : base(new string[1]{"HEX2DEC"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            // Parsing goes ahead only when IsOmitted(0) returns true; otherwise the result is
            // #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            string text = context.GetText(state, 0);
            if (ArgumentReader.IsLogicalText(text))
            {
                state.Error = CalcError.Value;
                return 0.0;
            }
            // More than 10 characters gives #NUM! before parsing starts.
            if (10 < text.Length)
            {
                state.Error = CalcError.Num;
                return 0.0;
            }
            long number;
            int parsedLength;
            number = ArgumentReader.ParseBase(text, 16, out parsedLength);
            // A parse that stops before the end of the text gives #NUM!. The parsed value itself
            // is returned without a range check.
            if (parsedLength < text.Length)
            {
                state.Error = CalcError.Num;
                return 0.0;
            }
            return (double)number;
        }
    }
}
