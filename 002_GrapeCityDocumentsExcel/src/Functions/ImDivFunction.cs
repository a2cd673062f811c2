/*
 * Implements IMDIV. It reads the dividend and divisor references and parses each into a Complex
 * with its suffix. It checks that the suffixes agree and that the divisor is not zero. It then
 * computes (a+bi)/(c+di) by multiplying by the divisor's conjugate. The output uses the dividend's
 * suffix, or the divisor's when the dividend has none.
 */
using System;
using System.Numerics;
using GrapeCity.Documents.Excel;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ImDivFunction : TextFunction
    {
        public ImDivFunction()
          : base(new string[1]{"IMDIV"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[2]
            {
        new ParameterDescriptor(ExpectedValueTypes.Text),
        new ParameterDescriptor(ExpectedValueTypes.Text)
            });
        }

        public override string EvaluateText(ICalcState state, IEvaluationContext context)
        {
            // Each reference is checked with ThrowIfError right after it is read, so a dividend
            // error is reported before the divisor is read.
            RangeReference dividendArgument = context.GetValue(state, 0);
            ArgumentReader.ThrowIfError(dividendArgument, state);
            if (state.Error != CalcError.None)
                return string.Empty;
            RangeReference divisorArgument = context.GetValue(state, 1);
            ArgumentReader.ThrowIfError(divisorArgument, state);
            if (state.Error != CalcError.None)
                return string.Empty;
            // A null reference that survives the error checks gives #N/A.
            if (dividendArgument == null || divisorArgument == null)
            {
                state.Error = CalcError.NA;
                return "";
            }
            CalcValue dividendValue = dividendArgument.GetValue();
            CalcValue divisorValue = divisorArgument.GetValue();
            CalcError error = CalcError.None;
            string dividendSuffix;
            Complex dividend = MathHelpers.ParseComplexArgument(dividendValue, out dividendSuffix, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
                return string.Empty;
            }
            string divisorSuffix;
            // The same error variable is reused; it is still None here because the dividend parsed
            // without error.
            Complex divisor = MathHelpers.ParseComplexArgument(divisorValue, out divisorSuffix, ref error, context.Scope);
            if (error != CalcError.None)
            {
                state.Error = error;
                return string.Empty;
            }
            // Suffixes conflict only when both are non-empty and differ. For example, "1+i"
            // divided by "2+j" gives #NUM!, while an empty suffix on either side is accepted.
            if (!string.IsNullOrEmpty(dividendSuffix) && !string.IsNullOrEmpty(divisorSuffix) && !dividendSuffix.Equals(divisorSuffix))
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // When the dividend has no suffix, the output takes the divisor's.
            if (string.IsNullOrEmpty(dividendSuffix))
                dividendSuffix = divisorSuffix;
            double dividendReal = dividend.Real;
            double dividendImaginary = dividend.Imaginary;
            double divisorReal = divisor.Real;
            double divisorImaginary = divisor.Imaginary;
            // Division by 0+0i gives #NUM!, checked before the shared denominator could be zero.
            if (divisorReal == 0.0 && divisorImaginary == 0.0)
            {
                state.Error = CalcError.Num;
                return string.Empty;
            }
            // Example: (1+2i)/(3+4i) has denominator 9+16 = 25. The real part is (3+8)/25 = 0.44
            // and the imaginary part is (6-4)/25 = 0.08.
            Complex result = new Complex((dividendReal * divisorReal + dividendImaginary * divisorImaginary) / (divisorReal * divisorReal + divisorImaginary * divisorImaginary), (dividendImaginary * divisorReal - dividendReal * divisorImaginary) / (divisorReal * divisorReal + divisorImaginary * divisorImaginary));
            return MathHelpers.FormatComplex(result.Real, result.Imaginary, dividendSuffix);
        }
    }
}
