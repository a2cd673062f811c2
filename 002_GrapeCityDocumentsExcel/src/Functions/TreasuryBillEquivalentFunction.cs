/*
 * Evaluates TBILLEQ as 365 * discount / (360 - discount * days), with days taken from the raw
 * serials. Each check sets state.Error but does not return, so the later checks and the formula
 * still run, and the last check that fires decides the error.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class TreasuryBillEquivalentFunction : NumberFunction
    {

        public TreasuryBillEquivalentFunction() : 
            base(new string[]{"TBILLEQ"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number)});
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlementSerial = args.GetNumber(state, 0);
            double maturitySerial = args.GetNumber(state, 1);
            double discount = args.GetNumber(state, 2);
            DateTime settlement = OleDateConverter.ToDateTimeRounded(settlementSerial);
            DateTime maturity = OleDateConverter.ToDateTimeRounded(maturitySerial);
            if (DateTime.Compare(settlement, maturity) >= 0 || discount <= 0)
            {
                state.Error = CalcError.Num;
            }
            // days uses the serials before rounding, while the order check above uses the rounded
            // dates.
            double days = maturitySerial - settlementSerial;
            if (days > 365)
            {
                state.Error = CalcError.Num;
            }
            // Example: discount 0.05 and days 180 give 18.25 / (360 - 9), about 0.05199.
            double numerator = 365 * discount;
            double denominator = 360 - discount * days;
            if (denominator == 0)
            {
                state.Error = CalcError.Div0;
            }
            else if (denominator < 0)
            {
                state.Error = CalcError.Num;
            }
            return numerator / denominator;
        }
    }
}
