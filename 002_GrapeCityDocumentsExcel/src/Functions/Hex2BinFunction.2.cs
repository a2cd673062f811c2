/*
 * Implements HEX2BIN. It may read a places value, then takes the hexadecimal text and parses it
 * with ArgumentReader.ParseBase. It checks that the value lies in -512..511 and formats it in base
 * 2 with ArgumentReader.ToBase. Each failed check sets an error in state and returns empty text.
 */
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class Hex2BinFunction : TextFunction
    {
        public Hex2BinFunction()
          : base(new string[1]{"HEX2BIN"})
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
            // Text accepted by ArgumentReader.IsLogicalText is rejected with #VALUE! before any
            // length check or parsing.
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
            // ParseBase reports how many characters it consumed. If it stopped before the end of
            // the text, the result is #NUM!.
            if (parsedLength < text.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // Values below -512 or above 511 give #NUM!.
            if (number < -512L || 511L < number)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // places goes through ToIntOrSetError before being used as the width given to ToBase.
            string result = ArgumentReader.ToBase(number, 2L, NumberConverter.ToIntOrSetError(places, state, CalcError.Num));
            // Only non-negative numbers with a places value read from the argument are held to it.
            // If ToBase returns text longer than places, the result is #NUM!.
            if (hasPlaces && 0L <= number && places < (double)result.Length)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            return result;
        }
    }
}
