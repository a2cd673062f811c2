/*
 * Reverses DOLLARDE's conversion, turning a decimal dollar price into an integer part followed by
 * a fraction numerator as digits. It applies the same IsOmitted, logical-value, zero-fraction and
 * negative-fraction checks before scaling the fractional part.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class DollarFraction : NumberFunction
    {
        public DollarFraction() : base("DOLLARFR")
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            if (b.IsOmitted(0) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            if (b.GetValue(a, 0).ValueType == CellValueType2.Logical)
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var decDollar = b.GetNumber(a, 0);

            if (b.IsOmitted(1) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }


            // A logical fraction argument is refused with #VALUE before GetNumber reads it.
            if (b.GetValue(a, 1).ValueType == CellValueType2.Logical)
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var fraction = b.GetNumber(a, 1);

            // A fraction of 0 is reported as #DIV/0! before the sign test, so only strictly
            // negative fractions reach #NUM.
            if (fraction == 0)
            {
                a.Error = CalcError.Div0;
                return 0;
            }

            if (fraction < 0)
            {
                a.Error = CalcError.Num;
                return 0;
            }

            // Truncation toward zero keeps negative prices symmetric: -1.125 splits into -1 and
            // -0.125.
            var intPart = decDollar < 0 ? Math.Ceiling(decDollar) : Math.Floor(decDollar);
            var fractPart = decDollar - intPart;
            // For 1.125 with fraction 16, divVal is 100, so the result is 1 + 0.125 × 16 / 100 =
            // 1.02. A fraction of 1 gives divVal 1 and returns the input unchanged.
            var divVal = Math.Pow(10, Math.Ceiling(Math.Log10(fraction)));
            var r = intPart + (fractPart * fraction) / divVal;
            return r;
        }


    }
}
