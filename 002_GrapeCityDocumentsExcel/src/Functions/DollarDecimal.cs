/*
 * Turns a dollar price written as an integer part plus a fraction numerator into a decimal number.
 * Both arguments pass an IsOmitted check and are refused with #VALUE when they are logical values.
 * A fraction of 0 gives #DIV/0! and a negative fraction gives #NUM; then the fractional digits are
 * rescaled by the denominator.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class DollarDecimal : NumberFunction
    {
        public DollarDecimal() : base("DOLLARDE")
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

            // A logical argument is refused before GetNumber, which would otherwise read it as a
            // number.
            if (b.GetValue(a, 0).ValueType == CellValueType2.Logical)
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var fracDollar = b.GetNumber(a, 0);

            if (b.IsOmitted(1) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }


            if (b.GetValue(a, 1).ValueType == CellValueType2.Logical)
            {
                a.Error = CalcError.Value;
                return 0;
            }

            var fraction = b.GetNumber(a, 1);

            // Zero is tested before negatives, so a zero fraction reports #DIV/0! rather than
            // #NUM.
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

            // Truncates toward zero, so the fractional part keeps the sign of the input.
            var intPart = fracDollar < 0 ? Math.Ceiling(fracDollar) : Math.Floor(fracDollar);
            var fractPart = fracDollar - intPart;
            // multVal is the power of ten just covering the denominator. For 16, 10^ceil(1.204) =
            // 100, so 1.02 becomes 1 + 0.02 × 100 / 16 = 1.125, and -1.02 becomes -1.125.
            var multVal = Math.Pow(10, Math.Ceiling(Math.Log10(fraction)));
            var r = intPart + (fractPart * multVal) / fraction;
            return r;
        }
    }
}
