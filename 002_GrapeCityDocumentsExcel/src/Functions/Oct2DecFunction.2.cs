/*
 * Implements OCT2DEC. It takes a numeric argument between 0 and 7777777777 and turns it into
 * decimal text. ArgumentReader.ParseBase reads that text as base 8, and the value is returned as a
 * double if it lies in -536870912..536870911.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Oct2DecFunction : NumberFunction
    {
        public Oct2DecFunction()
          : base(new string[1]{"OCT2DEC"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            // The number is read only when IsOmitted(0) returns true; otherwise the result is
            // #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return 0.0;
            }
            double octalNumber = ArgumentReader.GetNumberInRange(state, context, 0, 0.0, 7777777777.0, false);
            if (state.Error != CalcError.None)
                return 0.0;
            // The digits of the number are reused as octal digits, so 17 is read as octal 17.
            string text = octalNumber.ToString();
            int parsedLength;
            long number = ArgumentReader.ParseBase(text, 8, out parsedLength);
            // If ParseBase stops before the end of the text, the result is #NUM!.
            if (parsedLength < text.Length)
            {
                state.Error = CalcError.Num;
                return 0.0;
            }
            // Values outside -536870912..536870911 give #NUM!.
            if (number < -536870912.0 || number > 536870911.0)
            {
                state.Error = CalcError.Num;
                return 0.0;
            }
            return (double)number;
        }
    }
}
