/*
 * Computes PERCENTOF as the first argument's value divided by the second's. Both are read as
 * references. An error from reading, or an error value held by either reference, stops evaluation,
 * with #DIV/0! remapped to #NUM!. A missing first argument counts as 0, and a missing second gives
 * #DIV/0!.
 */
using System;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class PercentOfFunction : NumberFunction
    {
        public PercentOfFunction() : base(new[] { "PERCENTOF" })
        {
            RequiredArguments = new ParameterList(new ParameterDescriptor[] {
                new ParameterDescriptor(ExpectedValueTypes.Value),
                new ParameterDescriptor(ExpectedValueTypes.Value)
            });
            ReturnsArray = true;
            AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState a, IEvaluationContext b)
        {
            // Get References.
            RangeReference rlsep = b.GetValue(a, 0);
            // A #DIV/0! raised while reading an argument is reported as #NUM!; other errors pass
            // through unchanged.
            if (a.Error != CalcError.None)
            {
                if (a.Error == CalcError.Div0)
                    a.Error = CalcError.Num;
                return 0d;
            }
            RangeReference rlsALL = b.GetValue(a, 1);
            if (a.Error != CalcError.None)
            {
                if (a.Error == CalcError.Div0)
                    a.Error = CalcError.Num;
                return 0d;
            }

            // Set errors and stop;
            if (rlsep is not null)
            {
                if (SetError(a, rlsep))
                    return 0d;
            }
            if (rlsALL is not null)
            {
                if (SetError(a, rlsALL))
                    return 0d;
            }

            CalcError innerError = CalcError.None;
            double numerator = rlsep is null ? 0d : rlsep.ToDouble(ref innerError, out _, true);
            if (innerError != CalcError.None)
            {
                a.Error = innerError;
                return 0d;
            }
            if (rlsALL is null)
            {
                a.Error = CalcError.Div0;
                return 0d;
            }
            // A zero total gives infinity or NaN, which EvaluateNumber reports as #DIV/0!.
            double denominator = rlsALL.ToDouble(ref innerError, out _, true);
            if (innerError != CalcError.None)
            {
                a.Error = innerError;
                return 0d;
            }
            return numerator / denominator;
        }

        private static bool SetError(ICalcState a, RangeReference r)
        {
            // Sets the state's error and returns true only when the reference holds an error value
            // other than None, remapping #DIV/0! to #NUM! like the reads above. Otherwise the
            // caller continues.
            if (r.ValueType == CellValueType2.Error)
            {
                var e = r.ErrorValue;
                if (e != CalcError.None)
                {
                    if (e == CalcError.Div0)
                        a.Error = CalcError.Num;
                    else
                        a.Error = e;

                    return true;
                }
            }

            return false;
        }
    }
}
