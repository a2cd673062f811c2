/*
 * Implements IMABS. It reads the argument as a range reference and stops on any error that
 * ThrowIfError puts into state. MathHelpers.ParseComplexArgument parses the value into a Complex.
 * The result is the modulus sqrt(re² + im²).
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImAbsFunction : NumberFunction
    {
        public ImAbsFunction()
          : base(new string[1]{"IMABS"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            RangeReference argument = context.GetValue(state, 0);
            // ThrowIfError receives the reference and the state, and the state check after it ends
            // evaluation when an error is present.
            ArgumentReader.ThrowIfError(argument, state);
            if (state.Error != CalcError.None)
                return 0.0;
            CalcValue value = argument.GetValue();
            CalcError error = CalcError.None;
            string suffix;
            Complex complex = MathHelpers.ParseComplexArgument(value, out suffix, ref error, context.Scope);
            // Parse errors are copied into state and give 0.
            if (error != CalcError.None)
            {
                state.Error = error;
                return 0.0;
            }
            double realPart = complex.Real;
            double imaginaryPart = complex.Imaginary;
            // Example: 3+4i gives sqrt(9 + 16) = 5.
            return Math.Sqrt(realPart * realPart + imaginaryPart * imaginaryPart);
        }
    }
}
