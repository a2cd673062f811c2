/*
 * Evaluates IMSECH, the complex hyperbolic secant 1 / cosh z of one argument. The fetched value is
 * error-checked and parsed into a Complex with its suffix, and the reciprocal is formatted with
 * that suffix. Any exception becomes the Num error with empty text.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexSechFunction : TextFunction
    {
        public ComplexSechFunction() : base(new string[] { "IMSECH" })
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

                // cosh 0 = 1, so sech 0 = 1. For z = 1 the result is 1 / 1.5431 ≈ 0.6481.
                var result = 1 / Complex.Cosh(num);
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
