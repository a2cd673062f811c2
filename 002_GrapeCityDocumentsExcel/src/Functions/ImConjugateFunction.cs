/*
 * Implements IMCONJUGATE. It parses the argument into a Complex and negates the imaginary part.
 * The result is formatted with the suffix parsed from the input, so "3+4j" comes back written with
 * j.
 */
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImConjugateFunction : TextFunction
    {
        public ImConjugateFunction()
          : base(new string[1]{"IMCONJUGATE"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            RangeReference argument = context.GetValue(state, 0);
            ArgumentReader.ThrowIfError(argument, state);
            // Any error left in state by ThrowIfError ends evaluation with empty text.
            if (state.Error != CalcError.None)
                return string.Empty;
            CalcValue value = argument.GetValue();
            CalcError error = CalcError.None;
            string suffix;
            Complex complex = MathHelpers.ParseComplexArgument(value, out suffix, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
                return string.Empty;
            }
            double realPart = complex.Real;
            double imaginaryPart = complex.Imaginary;
            // Example: 3+4i becomes 3-4i; the real part is unchanged.
            Complex result = new Complex(realPart, -imaginaryPart);
            return MathHelpers.FormatComplex(result.Real, result.Imaginary, suffix);
        }
    }
}
