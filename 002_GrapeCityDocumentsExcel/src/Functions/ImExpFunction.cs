/*
 * Implements IMEXP. It parses the argument and computes e^(a+bi) = e^a·(cos b + i·sin b). The
 * result is formatted with the suffix parsed from the input.
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImExpFunction : TextFunction
    {
        public ImExpFunction()
          : base(new string[1]{"IMEXP"})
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
            // Example: 1+0i gives real part e ≈ 2.71828 and imaginary part e·sin 0 = 0.
            Complex result = new Complex(Math.Exp(realPart) * Math.Cos(imaginaryPart), Math.Exp(realPart) * Math.Sin(imaginaryPart));
            return MathHelpers.FormatComplex(result.Real, result.Imaginary, suffix);
        }
    }
}
