/*
 * Implements OCT2HEX. It may read a places value, then takes the octal number from a numeric
 * argument and reparses its decimal digits as base 8 with ArgumentReader.ParseBase. The value is
 * checked against -536870912..536870911 and formatted in base 16 with ArgumentReader.ToBase.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Oct2HexFunction : TextFunction
    {
        public Oct2HexFunction()
          : base(new string[1]{"OCT2HEX"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Element),
        new ParameterDescriptor(ExpectedValueTypes.Element)
            });
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            // hasPlaces is the value IsOmitted(1) returns. Only when it is true is places read, in
            // 1..10, and the final length check applied.
            bool hasPlaces = context.IsOmitted(1);
            double places = 1.0;
            if (hasPlaces)
            {
                places = ArgumentReader.GetNumberInRange(state, context, 1, 1.0, 10.0, true);
                if (state.Error != CalcError.None)
                    return string.Empty;
            }
            // The number is read only when IsOmitted(0) returns true; otherwise the result is
            // #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return string.Empty;
            }
            // The octal value is read as a number between 0 and 7777777777, whose digits are
            // treated as octal digits.
            double octalNumber = ArgumentReader.GetNumberInRange(state, context, 0, 0.0, 7777777777.0, false);
            if (state.Error != CalcError.None)
                return string.Empty;
            // The number's default ToString text is parsed as base 8. A parse that stops short
            // gives #NUM!.
            string text = octalNumber.ToString();
            int parsedLength;
            long number = ArgumentReader.ParseBase(text, 8, out parsedLength);
            if (parsedLength < text.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // Values outside -536870912..536870911 give #NUM!.
            if (number < -536870912.0 || number > 536870911.0)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // places is truncated to long for ToBase.
            string result = ArgumentReader.ToBase(number, 16L, (long)places);
            // For non-negative values with places read from the argument, text longer than places
            // gives #NUM!.
            if (hasPlaces && number >= 0L && places < (double)result.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            return result;
        }
    }
}
