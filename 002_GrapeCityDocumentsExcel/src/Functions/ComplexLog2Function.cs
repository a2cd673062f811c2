/*
 * Evaluates IMLOG2, the base-2 logarithm of a complex argument. The parsed value is converted to
 * polar form, and the natural logarithm ln|z| + i·arg z is scaled by log2(e). The result is
 * formatted with the argument's suffix, or with "i" when the argument had none. Parse errors and a
 * zero input end the call with an error and empty text.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexLog2Function : TextFunction
    {
        public ComplexLog2Function() : base(new string[] { "IMLOG2" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }

        public override string EvaluateText(ICalcState p, IEvaluationContext c)
        {
            var arg1 = c.GetValue(p, 0);
            ArgumentReader.ThrowIfError(arg1, p);

            if (p.Error != CalcError.None)
                return string.Empty;

            var val1 = arg1.GetValue();
            Complex num = 0;
            CalcError error = CalcError.None;
            string defSufix;

            num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);

            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }

            // A plain real input has no suffix, so the output falls back to "i".
            if (string.IsNullOrEmpty(defSufix))
                defSufix = "i";

            double a = num.Real;
            double b = num.Imaginary;

            // The logarithm of 0 + 0i is undefined, so it is reported as Num.
            if ((a == 0) && (b == 0))
            {
                p.Error = CalcError.Num;
                return string.Empty;
            }

            double modulus = Math.Sqrt(a * a + b * b);
            double radian = Math.Atan2(b, a);
            // log base 2 of e ≈ 1.4427; multiplying a natural logarithm by it gives the base-2
            // logarithm.
            double b2 = Math.Log(Math.E, 2);

            // Example: 8 has modulus 8 and angle 0, so ln 8 ≈ 2.0794 × 1.4427 = 3 and the result
            // is 3 + 0i. For -1 the angle is π, giving 0 + 4.532i.
            var result = new Complex(b2 * Math.Log(modulus), b2 * radian);

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, defSufix);
        }
    }
}
