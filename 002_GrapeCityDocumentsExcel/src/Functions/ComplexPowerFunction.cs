/*
 * Evaluates IMPOWER, which raises a complex number to a real power. The first argument is parsed
 * into a Complex with its suffix, and the second is read as a number through
 * ArgumentReader.GetNumber with the context culture. A failure in either stores the error in
 * p.Error and returns empty text. A zero base is handled separately; otherwise the power is
 * computed in polar form and formatted with the base's suffix.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexPowerFunction : TextFunction
    {
        public ComplexPowerFunction() : base(new string[] { "IMPOWER" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Number) });
        }

        public override string EvaluateText(ICalcState p, IEvaluationContext c)
        {

            var arg1 = c.GetValue(p, 0);
            ArgumentReader.ThrowIfError(arg1, p);

            if (p.Error != CalcError.None)
                return string.Empty;

            if (!c.IsOmitted(1))
            {
                p.Error = CalcError.NA;
                return string.Empty;
            }

            var arg2 = c.GetValue(p, 1);
            ArgumentReader.ThrowIfError(arg2, p);

            if (p.Error != CalcError.None)
                return string.Empty;

            var val1 = arg1.GetValue();
            var val2 = arg2.GetValue();
            Complex num = 0;
            CalcError error = CalcError.None;
            string defSufix;

            num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);
            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }

            // The exponent is converted with the context culture, so text numbers in the second
            // argument are read the same way as elsewhere in the calculation.
            var n = ArgumentReader.GetNumber(val2, ref error, c.Culture, p);
            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }

            double a = num.Real;
            double b = num.Imaginary;

            // A zero base has no defined angle, so it is answered directly: any positive n gives 0
            // + 0i, and zero or negative n gives Num.
            if (a == 0 && b == 0)
            {
                if (n > 0)
                    return MathHelpers.FormatComplex(0, 0, defSufix);

                p.Error = CalcError.Num;
                return string.Empty;
            }

            // De Moivre's formula: the modulus is raised to n and the angle is multiplied by n.
            // Example: (1+i)^2 has modulus √2 and angle π/4, giving 2 at angle π/2, which is about
            // 0 + 2i (the real part keeps a tiny rounding residue).
            double argAngle = Math.Atan2(b, a);
            double power = Math.Sqrt(a * a + b * b);

            var result = new Complex(Math.Pow(power, n) * Math.Cos(n * argAngle), Math.Pow(power, n) * Math.Sin(n * argAngle));

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, defSufix);
        }
    }
}
