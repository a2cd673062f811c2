/*
 * Implements IMCOS. It parses the argument and computes cos(a+bi) = cos a·cosh b − i·sin a·sinh b.
 * The result is formatted with the suffix parsed from the input.
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImCosFunction : TextFunction
    {
        public ImCosFunction()
          : base(new string[1]{"IMCOS"})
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
            // Example: for 0+1i, the real part is cos 0·cosh 1 ≈ 1.5431 and the imaginary part is
            // -sin 0·sinh 1 = 0.
            Complex result = new Complex(Math.Cos(realPart) * Math.Cosh(imaginaryPart), -Math.Sin(realPart) * Math.Sinh(imaginaryPart));
            return MathHelpers.FormatComplex(result.Real, result.Imaginary, suffix);
        }
    }
}
