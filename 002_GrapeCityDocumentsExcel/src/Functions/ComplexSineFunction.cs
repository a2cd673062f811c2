/*
 * Evaluates IMSIN, the complex sine of one argument. After the error check on the fetched value,
 * the argument is parsed into a Complex with its suffix, and a parse error ends the call with
 * empty text. The sine is built from the real and imaginary parts separately.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexSineFunction : TextFunction
    {
        public ComplexSineFunction() : base(new string[] { "IMSIN" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }
        public override string EvaluateText(ICalcState p, IEvaluationContext c)
        {
            var arg1 = c.GetValue(p, 0);
            ArgumentReader.ThrowIfError(arg1, p);

            if (p.Error != CalcError.None)
                return string.Empty;

            var val1 = arg1.GetValue();

            CalcError error = CalcError.None;
            
            string defSufix;

            Complex num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);

            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }

            var x = num.Real;
            var y = num.Imaginary;

            // sin(x + iy) = sin x · cosh y + i · cos x · sinh y. For 0 + 1i this gives 0 +
            // 1.1752i.
            var result = new Complex(Math.Sin(x) * Math.Cosh(y), Math.Cos(x) * Math.Sinh(y));

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, defSufix);
        }
    }
}
