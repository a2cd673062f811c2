/*
 * Implements IMLN. It parses the argument and rejects 0+0i with #NUM!. It returns ln|z| + i·arg z,
 * with the angle from Math.Atan2, formatted with the input's suffix or "i".
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImLnFunction : TextFunction
    {
        public ImLnFunction()
          : base(new string[1]{"IMLN"})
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
            // An empty or null suffix from parsing is replaced by "i", so the suffix passed to
            // FormatComplex is never empty.
            if (string.IsNullOrEmpty(suffix))
                suffix = "i";
            double realPart = complex.Real;
            double imaginaryPart = complex.Imaginary;
            // The logarithm of 0 is undefined, so 0+0i gives #NUM!. Without this check, Math.Log
            // of a zero modulus would produce negative infinity.
            if (realPart == 0.0 && imaginaryPart == 0.0)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            double modulus = Math.Sqrt(realPart * realPart + imaginaryPart * imaginaryPart);
            double angle = Math.Atan2(imaginaryPart, realPart);
            // Example: -1+0i has modulus 1 and angle π, giving 0+πi.
            Complex result = new Complex(Math.Log(modulus), angle);
            return MathHelpers.FormatComplex(result.Real, result.Imaginary, suffix);
        }
    }
}
