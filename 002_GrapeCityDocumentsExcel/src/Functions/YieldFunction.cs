/*
 * Evaluates YIELD in one of two ways. When FinanceMath.CouponsPayable finds at most one coupon
 * left, a closed form uses the days before and after settlement and the coupon period length.
 * Otherwise a ChartAreaLayout solver state is prepared and BondMath.YieldNewton runs from 0.1,
 * falling back to YieldProbe over doubling guesses and then YieldBisection. The result is read
 * from InnerWidth, or Num is set if both fail.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class YieldFunction : NumberFunction
    {
        // Methods
        public YieldFunction() : 
            base(new string[]{"YIELD"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
        }


        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlementSerial = args.GetNumber(state, 0);
            double maturitySerial = args.GetNumber(state, 1);
            double rate = args.GetNumber(state, 2);
            double price = args.GetNumber(state, 3);
            double redemption = args.GetNumber(state, 4);
            double frequency = args.GetNumber(state, 5);
            double basis = args.GetNumber(state, 6);
            // frequency is a double and must be exactly 1, 2 or 4; price may be 0 but not
            // negative, and settlement may equal maturity.
            if (basis < 0 || basis > 4 || frequency != 1 && 
                frequency != 2 && frequency != 4 || settlementSerial - maturitySerial > 0 || rate < 0 ||
                price < 0 || redemption <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            DateTime settlement = OleDateConverter.ToDateTimeRounded(settlementSerial);
            DateTime maturity = OleDateConverter.ToDateTimeRounded(maturitySerial);
            if (FinanceMath.CouponsPayable(settlement, maturity, NumberConverter.ToIntOrSetError(frequency, state, 
                CalcError.Num)) <= 1)
            {
                // accruedDays, daysToRedemption and periodDays come from the FinanceMath day
                // helpers, and each call converts frequency and basis again.
                double accruedDays = FinanceMath.DaysBeforeSettlement(settlement, maturity,
                    NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
                double daysToRedemption = FinanceMath.DaysAfterSettlement(settlement, maturity, 
                    NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
                double periodDays = FinanceMath.CouponPeriodDays(settlement, maturity, 
                    NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
                double annualFactor = frequency * periodDays / daysToRedemption;
                // gain is (redemption/100 + rate/frequency) less cost, where cost is price/100
                // plus the share accruedDays/periodDays of one rate/frequency.
                double gain = (
                    redemption / 100 + rate / 
                    frequency) - (price / 100 + accruedDays / periodDays * rate / frequency);
                double cost =
                    price / 100 + accruedDays / periodDays * rate / frequency;
                // Example: redemption 100, rate 0.06, frequency 2, price 99,
                // accruedDays/periodDays 0.5 and daysToRedemption half of periodDays give gain
                // 1.03 - 1.005 = 0.025, cost 1.005 and annualFactor 4, for a result of about
                // 0.0995.
                return gain / cost * annualFactor;
            }
            double guess = 0.1;
            ChartAreaLayout parme;
            // Every field is assigned so the struct is definitely assigned before it is passed by
            // ref.
            parme.X = 0;
            parme.Y = 0;
            parme.LayoutWidth = 0;
            parme.WidthAuto = false;
            parme.LayoutHeight = 0;
            parme.LayoutTop = 0;
            parme.HeightAuto = false;
            parme.InnerX = 0;
            parme.InnerY = 0;
            parme.InnerWidth = 0;
            FinanceMath.InitSolver(ref parme);
            // X is kept at 0 or above and Y at 1000 or below, as in ODDFYIELD.
            parme.X = System.Math.Max(parme.X, 0);
            parme.Y = System.Math.Min(parme.Y, 1000);
            bool flag;
            flag = BondMath.YieldNewton(ref parme, settlement, maturity, 
                rate, price, redemption, NumberConverter.ToIntOrSetError(frequency, state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, 
                state, CalcError.Num), guess);
            if (!flag)
            {
                guess = 1E-10;
                // With Y at 1000 this makes 44 probes, from 1E-10 up to about 880; probe results
                // are not checked, and the bisection after the loop decides the result.
                for (; guess < parme.Y; guess *= 2)
                {
                    BondMath.YieldProbe(ref parme, settlement, 
                        maturity, rate, price, redemption, NumberConverter.ToIntOrSetError(frequency, 
                        state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num), guess);
                }
                flag = BondMath.YieldBisection(ref parme, 
                    settlement, maturity, rate, price, redemption, NumberConverter.ToIntOrSetError(frequency,
                    state, CalcError.Num), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            }
            if (!flag)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            return parme.InnerWidth;
        }
    }
}
