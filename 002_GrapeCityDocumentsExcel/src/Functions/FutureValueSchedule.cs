/*
 * Compounds a principal through a series of rates. The principal is read as a cell element and
 * converted to a number; each value from the second argument then multiplies it by 1 + rate.
 * IsOmitted checks give #N/A, and conversion or fetch errors are returned as they arise.
 */
namespace GrapeCity.Documents.Excel.Functions
{
    internal class FutureValueSchedule : NumberFunction
    {
        public FutureValueSchedule() : base("FVSCHEDULE")
        {
            // The principal is declared as Element and the schedule as Value, so the schedule can
            // supply several values.
            this.RequiredArguments = new ParameterList(new ParameterDescriptor(ExpectedValueTypes.Element), new ParameterDescriptor(ExpectedValueTypes.Value));
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            if (b.IsOmitted(0) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            var principal = b.GetCellInfo(a, 0);
            if (a.Error != 0)
                return 0;

            var principalDoub = double.NaN;
            var pError = CalcError.None;
            // The principal is converted with the context's culture. A conversion error is stored
            // on the state and ends evaluation.
            principalDoub = ArgumentReader.ToNumber(principal, ref pError, b.Culture, a);
            if (pError != CalcError.None)
            {
                a.Error = pError;
                return 0;
            }

            if (b.IsOmitted(1) == false)
            {
                a.Error = CalcError.NA;
                return 0;
            }

            // The schedule is fetched only after the principal is known. Any error raised while
            // fetching it returns 0.
            var residual = b.GetValue(a, 1);
            if (a.Error != 0)
                return 0;


            // When IsSingleCell is true the values are walked one by one, and each must be a raw
            // number or the result is #VALUE. For 1000 with rates 0.1 and 0.2, the result is 1000
            // × 1.1 × 1.2 = 1320.
            if (residual.IsSingleCell)
            {
                // Prepare is called before the loop that pulls values with GetValue.
                residual.Prepare();

                // If the loop body never runs, the principal is returned unchanged.
                while (residual.IsEmpty())
                {
                    var stackItem = residual.GetValue();
                    if (stackItem.RawKind != CellValueType2.Number)
                    {
                        a.Error = CalcError.Value;
                        return 0; ;
                    }

                    principalDoub *= 1.0 + stackItem.Number;

                }
            }
            else
            {
                // Otherwise a single value is taken and converted through ArgumentReader.ToNumber,
                // unlike the loop above, which accepts only raw numbers.
                var stackItem = residual.GetValue();
                var err = CalcError.None;
                principalDoub *= 1.0 + ArgumentReader.ToNumber(stackItem, ref err, b.Culture, a);
                if (err != CalcError.None)
                {
                    a.Error = err;
                    return 0;
                }   
            }
            return principalDoub;
        }
    }
}
