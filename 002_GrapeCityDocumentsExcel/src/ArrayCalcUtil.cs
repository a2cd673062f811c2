/*
 * Prepares a grid of calculation values for use as an array result by changing each cell in place.
 * Empty cells get j set to 0. Lambda cells can be turned into Calc errors. User-defined values
 * that have no index are registered with the workbook. EvaluateRange passes a reference result
 * through that pass, or returns a single Value error cell when the reference's jd is greater than
 * 1.
 */
namespace GrapeCity.Documents.Excel
{
    internal static class ArrayCalcUtil
    {
        /// <summary>
        /// Changes cells of the given grid and returns that same instance. A null grid returns
        /// null.
        /// </summary>
        internal static ValueGrid ApplyCalcRules(ValueGrid values, Worksheet2 context, bool rejectLambda)
        {
            if (values == null)
            {
                return null;
            }
            for (int row = 0; row < values.po(0); row++)
            {
                for (int col = 0; col < values.po(1); col++)
                {
                    CalcValue2 value = values[row, col];
                    if (value.h == CellValueType.Empty)
                    {
                        value.j = 0;
                        values[row, col] = value;
                    }
                    if (rejectLambda)
                    {
                        if (values[row, col].h == CellValueType.Lambda)
                        {
                            value.m = CalcError.Calc;
                            values[row, col] = value;
                            // Skipping the rest of the loop body means a rejected lambda keeps its
                            // Calc error and never reaches the user-defined registration below.
                            continue;
                        }
                    }
                    // A negative o marks a user-defined value with no index yet. The index
                    // returned by AddValue replaces it, and the stored cell is updated.
                    if (value.i == CellValueType.UserDefined && value.o < 0)
                    {
                        int index = context.Book.Protection.db.AddValue(value.p, 1);
                        value.o = index;
                        values[row, col] = value;
                    }
                }
            }
            return values;
        }

        internal static ValueGrid EvaluateRange(CalcReferenceResult operand, Worksheet2 context, bool rejectLambda)
        {
            if (operand.jd > 1)
            {
                CalcValue2 error = new CalcValue2();
                error.m = CalcError.Value;
                // Wrapping the error in a 1x1 grid lets callers handle the failure like any other
                // array result.
                var result = new ValueGrid(1, 1, default, ArrayLayout.Default, PoolMode.None);
                result[0, 0] = error;
                return result;
            }
            else
            {
                return ApplyCalcRules(operand.qo(0, PoolMode.None), context, rejectLambda);
            }
        }

    }
}
