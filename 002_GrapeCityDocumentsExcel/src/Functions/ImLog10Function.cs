/*
 * Implements IMLOG10. It parses the argument and rejects 0+0i with #NUM!. It computes the natural
 * log ln|z| + i·arg z and scales both parts by log10(e) to get base-10 values. The result is
 * formatted with the input's suffix or "i".
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImLog10Function : TextFunction
    {
        public ImLog10Function()
          : base(new string[1]{"IMLOG10"})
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
            // An empty suffix becomes "i", so the formatter always receives a non-empty suffix.
            if (string.IsNullOrEmpty(suffix))
                suffix = "i";
            double realPart = complex.Real;
            double imaginaryPart = complex.Imaginary;
            // 0+0i gives #NUM!, because the modulus would be 0 and its logarithm undefined.
            if (realPart == 0.0 && imaginaryPart == 0.0)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            double modulus = Math.Sqrt(realPart * realPart + imaginaryPart * imaginaryPart);
            double angle = Math.Atan2(imaginaryPart, realPart);
            // Multiplying by log10(e) turns each natural-log part into a base-10 part.
            double log10OfE = Math.Log10(2.718281828459045);
            // Example: 100+0i gives log10(e)·ln 100 = 2, with angle 0.
            Complex result = new Complex(log10OfE * Math.Log(modulus), log10OfE * angle);
            return MathHelpers.FormatComplex(result.Real, result.Imaginary, suffix);
        }
    }
}
