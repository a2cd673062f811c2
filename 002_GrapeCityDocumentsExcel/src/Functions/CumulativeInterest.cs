/*
 * Returns the total interest paid on a loan between two payment periods. The arguments are checked
 * for range, then rate, pv and the integer-converted nper, start, end and type are handed to
 * BondMath.CumulativeInterestPaid.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class CumulativeInterest : NumberFunction
    {
        public CumulativeInterest() : base("CUMIPMT")
        {
            // All six arguments are required numbers. None is declared with the extra value and
            // flags that optional arguments elsewhere here use.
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
            // Requires 1 ≤ start ≤ end ≤ nper, for example nper 360 with start 13 and end 24;
            // start 13 with end 12 fails. Rate and pv must be positive, and type must be exactly 0
            // or 1.
            if (start < 1 || start > end || rate <= 0 || end > nper || nper <= 0 || pv <= 0 || (type != 0 && type != 1))
            {
                a.Error = CalcError.Num;
                return 0;
            }
            // The checks above compare raw doubles, so a fractional nper such as 12.5 passes
            // before it is converted to int here.
            return BondMath.CumulativeInterestPaid(rate, NumberConverter.ToIntOrSetError(nper, a, CalcError.Num), pv, NumberConverter.ToIntOrSetError(start, a, CalcError.Num), NumberConverter.ToIntOrSetError(end, a, CalcError.Num), NumberConverter.ToIntOrSetError(type, a, CalcError.Num));
        }
    }
}
