/*
 * Evaluates TBILLYIELD as (100 - price) / price * (360 / days), with days the difference of the
 * raw serials; the checks set Num without returning, so the formula still runs.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class TreasuryBillYieldFunction : NumberFunction
    {
        // Methods
        public TreasuryBillYieldFunction() : 
            base(new string[]{"TBILLYIELD"})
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
            double price = args.GetNumber(state, 2);
            System.DateTime settlement = 
                OleDateConverter.ToDateTimeRounded(settlementSerial);
            System.DateTime maturity = 
                OleDateConverter.ToDateTimeRounded(maturitySerial);
            // Dates are compared after rounding; price must be positive.
            if (System.DateTime.Compare(settlement, maturity) >= 0 || price <= 0)
            {
                state.Error = CalcError.Num;
            }
            // days is computed from the unrounded serials, and a term over 365 days gives Num.
            double days = maturitySerial - settlementSerial;
            if (days > 365)
            {
                state.Error = CalcError.Num;
            }
            // Example: price 98 and days 180 give 2 / 98 * 2, about 0.04082.
            return (100 - price) / price * (360 / days);
        }
    }
}
