/*
 * Evaluates IMREAL by parsing one complex argument and returning its real part as a number. A
 * parse error is stored in p.Error and 0 is returned in its place.
 */
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ComplexRealFunction : NumberFunction
    {
        public ComplexRealFunction() : base(new string[] { "IMREAL" })
        {
            RequiredArguments = new ParameterList(ExpectedValueTypes.Text, 1);
        }
        protected override double EvaluateNumber2(ICalcState p, IEvaluationContext c)
        {
            var arg1 = c.GetValue(p, 0);
            ArgumentReader.ThrowIfError(arg1, p);

            if (p.Error != CalcError.None)
                return 0;

            var val1 = arg1.GetValue();
            Complex num = 0;
            CalcError error = CalcError.None;
            string defSufix;

            num = MathHelpers.ParseComplexArgument(val1, out defSufix, ref error, c.Scope);

            if (error != CalcError.None)
            {
                p.Error = error;
                // NumberFunction needs a double even on failure, so 0 is returned and the error
                // set just before carries the outcome.
                return 0;
            }

            // For "3+4i" this returns 3.
            return num.Real;
        }
    }
}
