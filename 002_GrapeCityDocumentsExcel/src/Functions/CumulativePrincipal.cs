/*
 * Returns the total principal repaid on a loan between two payment periods. It validates the same
 * six arguments as CUMIPMT and then delegates to BondMath.CumulativePrincipalPaid, with nper,
 * start, end and type converted to integers.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CumulativePrincipal : NumberFunction
    {
        public CumulativePrincipal() : base("CUMPRINC")
        {
            // Six required numeric parameters are declared, and none has an extra value.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            var rate = b.GetNumber(a, 0);
            var nper = b.GetNumber(a, 1);
            var pv = b.GetNumber(a, 2);
            var start = b.GetNumber(a, 3);
            var end = b.GetNumber(a, 4);
            var type = b.GetNumber(a, 5);
            // Periods must satisfy 1 ≤ start ≤ end ≤ nper. Rate and pv must be strictly positive,
            // and type must be 0 or 1. A negative pv is refused rather than sign-flipped.
            if (start < 1 || start > end || rate <= 0 || end > nper || nper <= 0 || pv <= 0 || (type != 0 && type != 1))
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // Because the range test runs on doubles, fractional start, end or nper values pass it
            // and are converted to int only here.
            return BondMath.CumulativePrincipalPaid(rate, NumberConverter.ToIntOrSetError(nper, a, CalcError.Num), pv, NumberConverter.ToIntOrSetError(start, a, CalcError.Num), NumberConverter.ToIntOrSetError(end, a, CalcError.Num), NumberConverter.ToIntOrSetError(type, a, CalcError.Num));
        }
    }
}
