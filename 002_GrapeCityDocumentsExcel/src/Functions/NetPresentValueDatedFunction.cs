/*
 * Evaluates XNPV: after checking that both ranges hold the same number of non-empty cells, it
 * walks values and dates in step and adds each value discounted by (1 + rate) raised to its days
 * since the first date over 365. The first pair read fixes the base date, so its term is the value
 * itself.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class NetPresentValueDatedFunction : NumberFunction
    {
        // Methods
        public NetPresentValueDatedFunction() 
            : 
            base(new string[]{"XNPV"})
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Number), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value)});
        }

        protected override double EvaluateNumber2(ICalcState state, IEvaluationContext args)
        {
            double rate = args.GetNumber(state, 0);
            RangeReference valuesArg = args.GetValue(state, 1);
            RangeReference datesArg = args.GetValue(state, 2);
            FunctionRegistry.CheckArgsNotNull(new RangeReference[]
            {
                valuesArg,
                datesArg
            });
            int valueCount = valuesArg.CountNonEmpty(CriteriaTypes.All);
            int dateCount = datesArg.CountNonEmpty(CriteriaTypes.All);
            if (valueCount != dateCount)
            {
                state.Error = CalcError.Num;
                return 0;
            }
            double value;
            double date;
            double sum = 0;
            valuesArg.Prepare();
            datesArg.Prepare();
            double firstDate=0;
            int index = 0;
            while (valuesArg.IsEmpty() && datesArg.IsEmpty())
            {
                CalcError error = state.Error;
                // If the value fails to convert, the date is not converted. Only when both cells
                // are error values is the reported error kept; any other failure gives Num.
                if (!MathHelpers.TryGetDoubleArgument(ref error, 
                    valuesArg, out value) || !MathHelpers.TryGetDoubleArgument(ref error, datesArg, out date))
                {
                    if (valuesArg.SubType != CellValueType2.Error || datesArg.SubType != CellValueType2.Error)
                    {
                        state.Error = CalcError.Num;
                    }
                    else
                    {
                        state.Error = error;
                    }
                    return 0;
                }
                if (index++ == 0)
                {
                    firstDate = date;
                }
                // Example: rate 0.1 and a value of 110 dated 365 days after the first date gives
                // 110 / 1.1 = 100.
                sum += value/ System.Math.Pow(1 + rate, (date - firstDate) / 365);
            }
            return sum;
        }
    }
}
