/*
 * Evaluates IMTAN, the complex tangent of one argument. It stops early on an error from fetching
 * or unpacking the argument, or from parsing it, and otherwise formats Complex.Tan with the parsed
 * suffix. Any exception becomes the Num error with empty text.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexTanFunction : TextFunction
    {
        public ComplexTanFunction() : base(new string[] { "IMTAN" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Element, 1);
        }

        public override string EvaluateText(ICalcState p, IEvaluationContext c)
        {
            var arg1 = c.GetValue(p, 0);
            // An error recorded while fetching the argument ends the call before arg1 is
            // inspected.
            if (p.Error != CalcError.None)
                return string.Empty;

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

                // A parse error is already in p.Error here, so the call returns without computing
                // the tangent.
                if (p.Error != CalcError.None)
                    return string.Empty;

                // For z = 1 the result is about 1.5574.
                var result = Complex.Tan(num);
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
