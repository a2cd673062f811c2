/*
 * Evaluates TBILLPRICE as 100 * (1 - discount * days / 360), with days the difference of the raw
 * serials. The checks set Num without returning, so the formula's value is returned together with
 * the error.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class TreasuryBillPriceFunction : NumberFunction
    {
        public TreasuryBillPriceFunction()
            : 
            base(new string[]{"TBILLPRICE"})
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
            DateTime settlement = 
                OleDateConverter.ToDateTimeRounded(settlementSerial);
            DateTime maturity = 
                OleDateConverter.ToDateTimeRounded(maturitySerial);
            if (DateTime.Compare(settlement, maturity) >= 0 || discount <= 0)
            {
                state.Error = CalcError.Num;
            }
            double days = maturitySerial - settlementSerial;
            // A term over 365 days gives Num; exactly 365 passes.
            if (days > 365)
            {
                state.Error = CalcError.Num;
            }
            // Example: discount 0.05 and days 180 give 100 * (1 - 0.025) = 97.5.
            return 100 * (1 - discount * days / 360);
        }
    }
}
