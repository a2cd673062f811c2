/*
 * Implements IMARGUMENT. It parses the single argument into a Complex through
 * MathHelpers.ParseComplexArgument. It returns the angle in radians from Math.Atan2(imaginary,
 * real).
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImArgumentFunction : NumberFunction
    {
        public ImArgumentFunction()
          : base(new string[1]{"IMARGUMENT"})
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext context)
        {
            RangeReference argument = context.GetValue(state, 0);
            // The state check after ThrowIfError ends evaluation before parsing when an error is
            // present.
            ArgumentReader.ThrowIfError(argument, state);
            if (state.Error != CalcError.None)
                return 0.0;
            CalcValue value = argument.GetValue();
            CalcError error = CalcError.None;
            string suffix;
            Complex complex = MathHelpers.ParseComplexArgument(value, out suffix, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
                return 0.0;
            }
            double realPart = complex.Real;
            double imaginaryPart = complex.Imaginary;
            // 0+0i has no angle here and gives #DIV/0!.
            if (realPart == 0.0 && imaginaryPart == 0.0)
            {
                state.Error = CalcError.Div0;
                return 0.0;
            }
            // Atan2 places the angle in -π..π using the signs of both parts: -1+0i gives π, and
            // 0-1i gives -π/2.
            return Math.Atan2(imaginaryPart, realPart);
        }
    }
}
