/*
 * Computes MODE and MODE.SNGL. EvaluateNumber2 rejects a missing argument with #VALUE!, and
 * ComputeMode then gathers the numeric values of every argument into one list and returns the
 * value with the most duplicates. An error found while gathering stops the scan and comes back
 * through the ref error, which EvaluateNumber2 copies onto the calculation state. A list with no
 * repeated value yields #N/A.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    internal class ModeFunction : NumberFunction
    {
        public ModeFunction() : base(new[] { "MODE", "MODE.SNGL" })
        {
            this.RepeatedArguments = new ParameterList(
                new ExpectedValueTypes[] { ExpectedValueTypes.Value }
            );
            AcceptsBlanks = true;
        }

        protected override double EvaluateNumber2(ICalcState arguments, IEvaluationContext details)
        {
            CalcError innerError = CalcError.None;

            if (FunctionArgumentChecks.HasMissingArgument(details))
            {
                arguments.Error = CalcError.Value;
                return 0;
            }

            double mode = ComputeMode(ref innerError, details.GetValues(arguments, 0));
            if (innerError != CalcError.None)
                arguments.Error = innerError;

            return mode;
        }

        public static double ComputeMode(ref CalcError e, RangeReference[] ary)
        {
            if (ary is null)
            {
                e = CalcError.Value;
                return 0d;
            }

            double result = 0d;
            int maxCount = 0;
            List<double> temp = new List<double>();
            for (int pos = 0; pos < ary.Length; pos++)
            {
                RangeReference val = ary[pos];

                // An argument that spans more than one area fails with #VALUE!.
                if (1 < val.AreaCount)
                {
                    e = CalcError.Value;
                    return 0d;
                }

                // A single-cell reference is read while IsEmpty() returns true. Numbers are
                // collected, a cell error is returned at once, and any other kind is skipped.
                if (val.IsSingleCell && (val.Kind == OperandKind.Reference))
                {
                    val.Prepare();
                    while (val.IsEmpty())
                    {
                        CalcValue unit = val.GetValue();
                        if (unit.RawKind == CellValueType2.Number)
                            temp.Add(unit.Number);
                        else if (unit.RawKind == CellValueType2.Error)
                        {
                            e = unit.Error;
                            return 0d;
                        }
                    }
                }
                else if (val.IsSingleCell && (val.Kind == OperandKind.Const))
                {
                    // A single-cell constant is stricter than a reference: any value that is not a
                    // number gives #N/A instead of being skipped.
                    val.Prepare();
                    while (val.IsEmpty())
                    {
                        CalcValue unit = val.GetValue();
                        if (unit.RawKind == CellValueType2.Number)
                            temp.Add(unit.Number);
                        else
                        {
                            e = CalcError.NA;
                            return 0d;
                        }
                    }
                }
                else
                {
                    // Other arguments are read by SubType. An error passes through, an empty value
                    // gives #VALUE!, a number is collected, and any other kind is ignored.
                    if (val.SubType == CellValueType2.Error)
                    {
                        e = val.ErrorValue;
                        return 0d;
                    }
                    else
                    {
                        if (val.SubType == CellValueType2.Empty)
                        {
                            e = CalcError.Value;
                            return 0d;
                        }
                        else if (val.SubType == CellValueType2.Number)
                        {
                            double d = val.NumberValue;
                            temp.Add(d);
                        }
                    }
                }
            }

            // The number of identical items is the maximum with respect to other items.
            for (var i = 0; i < temp.Count; i++)
            {
                // currentCount counts the other entries equal to temp[i], so a value that appears
                // once scores 0. Only a strictly larger count replaces the result, so the first
                // value to reach the top count wins; for 1, 2, 2, 3, 3 the result is 2.
                int currentCount = 0;

                for (var j = 0; j < temp.Count; j++)
                {
                    if (i != j)
                    {
                        if (temp[i] == temp[j])
                            currentCount++;
                    }
                }
                if (currentCount > maxCount)
                {
                    maxCount = currentCount;
                    result = temp[i];
                }
            }

            // maxCount stays 0 when no value repeats, including an empty list, and that case gives
            // #N/A.
            if (maxCount == 0)
            {
                e = CalcError.NA;
                return 0;
            }
            else
            {
                return result;
            }
        }
    }
}
