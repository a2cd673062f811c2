/*
 * Evaluates IMSINH, the complex hyperbolic sine of one argument. Logical values are refused with
 * the Value error before parsing, and a parse error is returned as is. Otherwise Complex.Sinh is
 * formatted with the parsed suffix, and any exception becomes the Num error.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexSinhFunction : TextFunction
    {
        public ComplexSinhFunction() : base(new string[] { "IMSINH" })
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
                // Logical inputs are refused outright rather than being converted to a number.
                if (val1.Kind == CellValueType2.Logical)
                {
                    p.Error = CalcError.Value;
                    return string.Empty;
                }

                CalcError error = p.Error;
                string defSufix;

                var num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);

                // The parse error is copied to p.Error only here, so a successful parse leaves
                // p.Error untouched.
                if (error != CalcError.None)
                {
                    p.Error = error;
                    return string.Empty;
                }

                // For 0 + 1i, sinh gives cosh 0 · sin 1 · i ≈ 0.8415i.
                var result = Complex.Sinh(num);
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
