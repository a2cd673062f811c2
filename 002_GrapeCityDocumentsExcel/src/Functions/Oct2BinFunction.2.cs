/*
 * Implements OCT2BIN. It may read a places value, then reads the octal number, which arrives as a
 * numeric argument. Its decimal digits are reparsed as base 8 with ArgumentReader.ParseBase. The
 * value is checked against -512..511 and formatted in base 2 with ArgumentReader.ToBase.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Oct2BinFunction : TextFunction
    {
        public Oct2BinFunction()
          : base(new string[1]{"OCT2BIN"})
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
            // The octal value is read as a number between 0 and 7777777777, so 17 stands for octal
            // 17.
            double octalNumber = ArgumentReader.GetNumberInRange(state, context, 0, 0.0, 7777777777.0, false);
            if (state.Error != CalcError.None)
                return string.Empty;
            // The number's default ToString text is parsed as base 8. Any character ParseBase does
            // not consume gives #NUM!.
            string text = octalNumber.ToString();
            int parsedLength;
            long number = ArgumentReader.ParseBase(text, 8, out parsedLength);
            if (parsedLength < text.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // The base-8 value must lie in -512..511. For example, octal 1000 is 512 and gives
            // #NUM!.
            if (number < -512.0 || 511.0 < number)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // places is truncated to long for ToBase.
            string result = ArgumentReader.ToBase(number, 2L, (long)places);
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
