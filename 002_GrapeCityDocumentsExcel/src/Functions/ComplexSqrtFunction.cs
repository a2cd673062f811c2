/*
 * Evaluates IMSQRT, the principal square root of a complex argument. It stops early on any error
 * recorded while fetching or unpacking the argument, then parses it into a Complex with its
 * suffix. The root is formed by halving the polar angle and taking the square root of the modulus.
 */
using System;
using System.Numerics;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexSqrtFunction : TextFunction
    {
        public ComplexSqrtFunction():base(new string[] { "IMSQRT" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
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
            if (p.Error != CalcError.None)
                return string.Empty;

            CalcError error = CalcError.None;
            string defSufix;

            Complex num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);

            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }
           
            double a = num.Real;
            double b = num.Imaginary;

            // Math.Atan2 returns an angle in (-π, π], so the half angle lies in (-π/2, π/2] and
            // the root's real part is never negative. An input of 0 + 0i gives angle 0 and modulus
            // 0, so the result is 0.
            double modulus = Math.Sqrt(a * a + b * b);
            double angle = Math.Atan2(b, a);
            double modulusSqrt = Math.Sqrt(modulus);
            // Example: -4 has modulus 4 and angle π, giving √4 = 2 at angle π/2, which is about 0
            // + 2i.
            var result = new Complex(modulusSqrt * Math.Cos(angle / 2), modulusSqrt * Math.Sin(angle / 2));

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, defSufix);
        }
    }
}
