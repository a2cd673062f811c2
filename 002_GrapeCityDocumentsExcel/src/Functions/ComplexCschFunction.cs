/*
 * Evaluates IMCSCH, the complex hyperbolic cosecant 1 / sinh z of one argument. The fetched value
 * is error-checked, parsed into a Complex with its suffix, and refused when exactly zero.
 * Otherwise the reciprocal is formatted with the parsed suffix, and any exception becomes the Num
 * error.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexCschFunction : TextFunction
    {
        public ComplexCschFunction() : base(new string[] { "IMCSCH" })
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

            try
            {
                CalcError error = p.Error;
                string defSufix;

                var num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);

                p.Error = error;

                // sinh 0 is zero, so an exact 0 + 0i input is reported as Num before the division.
                if (num == 0)
                {
                    p.Error = CalcError.Num;
                    return string.Empty;
                }

                // For z = 1 the result is 1 / 1.1752 ≈ 0.8509.
                var result = 1 / Complex.Sinh(num);
                return MathHelpers.FormatComplex(result.Real, result.Imaginary, defSufix);
            }
            catch (Exception)
            {
                p.Error = CalcError.Num;
                return string.Empty;
            }
        }
    }
}
