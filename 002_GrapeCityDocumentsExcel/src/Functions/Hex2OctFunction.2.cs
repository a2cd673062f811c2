/*
 * Implements HEX2OCT. It may read a places value, then parses the hexadecimal text with
 * ArgumentReader.ParseBase. It checks that the value lies in -536870912..536870911 and formats it
 * in base 8 with ArgumentReader.ToBase. Each failed check sets an error in state and returns empty
 * text.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Hex2OctFunction : TextFunction
    {
        public Hex2OctFunction()
          : base(new string[1]{"HEX2OCT"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Text),
        new ParameterDescriptor(ExpectedValueTypes.Element)
            });
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            double places;
            bool hasPlaces;
            // places is read, and hasPlaces set, only when IsOmitted(1) returns true. Otherwise
            // places stays 1 and the final length check is skipped.
            if (context.IsOmitted(1))
            {
                hasPlaces = true;
                CalcError placesError = CalcError.None;
                places = ArgumentReader.ToNumber(context.GetCellInfo(state, 1), ref placesError, context.Culture, state);
                if (placesError != CalcError.None)
                {
                    state.Error = placesError;
                    return "";
                }
            }
            else
            {
                hasPlaces = false;
                places = 1.0;
            }
            // The text is read only when IsOmitted(0) returns true; otherwise the result is #N/A.
            if (!context.IsOmitted(0))
            {
                state.Error = CalcError.NA;
                return "";
            }
            string text = context.GetText(state, 0);
            // Text accepted by ArgumentReader.IsLogicalText gives #VALUE! before any parsing.
            if (ArgumentReader.IsLogicalText(text))
            {
                state.Error = CalcError.Value;
                return "";
            }
            // Text longer than 10 characters gives #NUM!.
            if (10 < text.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // places outside 1..10 gives #NUM!. The default of 1 always passes.
            if (places < 1.0 || 10.0 < places)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            int parsedLength;
            long number = ArgumentReader.ParseBase(text, 16, out parsedLength);
            // If ParseBase consumed fewer characters than the text holds, the result is #NUM!.
            if (parsedLength < text.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // Values outside -536870912..536870911 give #NUM!.
            if (number < -536870912L || 536870911L < number)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // places is truncated to long directly here, not passed through ToIntOrSetError.
            string result = ArgumentReader.ToBase(number, 8L, (long)places);
            // For non-negative numbers with a places value read from the argument, text longer
            // than places gives #NUM!.
            if (hasPlaces && 0L <= number && places < (double)result.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            return result;
        }
    }
}
