/*
 * Evaluates IMCSC, the complex cosecant 1 / sin z of one argument. The fetched value is
 * error-checked, parsed into a Complex with its suffix, and refused when exactly zero. Otherwise
 * the reciprocal is formatted with the parsed suffix, and any exception becomes the Num error with
 * empty text.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexCscFunction : TextFunction
    {
        public ComplexCscFunction() : base(new string[] { "IMCSC" })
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

                // Only an exact 0 + 0i is caught here; sin 0 is zero, so the reciprocal would have
                // no finite value.
                if (num == 0)
                {
                    p.Error = CalcError.Num;
                    return string.Empty;
                }

                // For z = 1 the result is 1 / 0.8415 ≈ 1.1884.
                var result = 1 / Complex.Sin(num);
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
