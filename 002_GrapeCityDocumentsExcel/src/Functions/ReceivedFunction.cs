/*
 * Evaluates RECEIVED as investment / (1 - discount * days / yearDays), where days comes from
 * BondMath.YearFrac and yearDays from FinanceMath.DaysInYear, both for the rounded settlement date
 * under basis.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class ReceivedFunction : NumberFunction
    {
        // Methods
        public ReceivedFunction() : 
            base(new string[]{"RECEIVED"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] { new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number),
                new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Number), 
                new ParameterDescriptor(ExpectedValueTypes.Number, 0.0, false, false) });
        }


        public override bool IsThreadSafe
        {
            get
            {
                return true;
            }
        }

        public override string Format(FormatContext context)
        {
            return context.cp[7];
        }
        
        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double settlement = args.GetNumber(state, 0);
            double maturity = args.GetNumber(state, 1);
            double investment = args.GetNumber(state, 2);
            double discount = args.GetNumber(state, 3);
            double basis = args.GetNumber(state, 4);
            // Dates are compared after rounding, so settlement must fall on an earlier DateTime
            // than maturity; investment and discount must be positive, and basis must lie in 0 to
            // 4.
            if (System.DateTime.Compare(OleDateConverter.ToDateTimeRounded(settlement), OleDateConverter.ToDateTimeRounded(maturity)) >= 0 || investment <= 0 || discount <= 0 || basis < 0 || 4 < basis)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double days, yearDays, divisor;
            // The YearFrac error passes through a local copy and is written back before DaysInYear
            // runs.
            CalcError error = state.Error;
            days = BondMath.YearFrac(ref error, OleDateConverter.ToDateTimeRounded(settlement), OleDateConverter.ToDateTimeRounded(
                maturity), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            state.Error = error;
            yearDays = FinanceMath.DaysInYear(OleDateConverter.ToDateTimeRounded(settlement), NumberConverter.ToIntOrSetError(basis, state, CalcError.Num));
            if (days <= 0 || yearDays <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            divisor = 1 - discount * days / yearDays;
            // A divisor at or below zero, as with discount 2 and days/yearDays 0.5, gives Num.
            if (divisor <= 0)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            // Example: investment 1000, discount 0.05, days/yearDays 0.5 gives divisor 0.975 and a
            // result of about 1025.64.
            return investment / divisor;
        }
    }
}
