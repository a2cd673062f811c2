/*
 * Evaluates IMSUB, which subtracts the second complex argument from the first. Each fetch and
 * unpack step stops early on an error in p.Error. Both values are parsed, each with its own
 * suffix, and failures are reported as they come. Two non-empty suffixes that differ give the Num
 * error. Otherwise the part-wise difference is formatted with the first suffix, or with the second
 * when the first is empty.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexSubtractFunction : TextFunction
    {
        public ComplexSubtractFunction() : base(new string[] { "IMSUB" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Text), new ParameterDescriptor(ExpectedValueTypes.Text) });
        }

        public override string EvaluateText(ICalcState p, IEvaluationContext c)
        {
            var arg1 = c.GetValue(p, 0);
            // An error recorded while fetching the first argument ends the call before it is
            // inspected.
            if (p.Error != CalcError.None)
                return string.Empty;

            ArgumentReader.ThrowIfError(arg1, p);

            if (p.Error != CalcError.None)
                return string.Empty;

            var arg2 = c.GetValue(p, 1);
            ArgumentReader.ThrowIfError(arg2, p);

            if (p.Error != CalcError.None)
                return string.Empty;

            var val1 = arg1.GetValue();
            if (p.Error != CalcError.None)
                return string.Empty;

            var val2 = arg2.GetValue();
            if (p.Error != CalcError.None)
                return string.Empty;

            CalcError error = CalcError.None;
            string defSufix1, defSufix2;

            Complex num1 = MathHelpers.ParseComplexArgument(val1, out defSufix1, ref error, c.Scope);
            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }
            Complex num2 = MathHelpers.ParseComplexArgument(val2, out defSufix2, ref error, c.Scope);
            if (error != CalcError.None)
            {
                p.Error = error;
                return string.Empty;
            }

            // A suffix is compared only when both sides have one, so "5" minus "2+i" is allowed.
            if (!string.IsNullOrEmpty(defSufix1) && !string.IsNullOrEmpty(defSufix2) && !defSufix1.Equals(defSufix2))
            {
                p.Error = CalcError.Num;
                return string.Empty;
            }

            // The first argument's suffix takes precedence; it is replaced only when empty, for
            // example when a plain real number comes first.
            if (string.IsNullOrEmpty(defSufix1))
                defSufix1 = defSufix2;

            var a = num1.Real;
            var b = num1.Imaginary;

            var c1 = num2.Real;
            var d = num2.Imaginary;

            // Subtraction works part by part: 5+3i minus 2+i gives 3+2i.
            var result = new Complex(a-c1, b-d);

            return MathHelpers.FormatComplex(result.Real, result.Imaginary, defSufix1);
        }        
    }
}
