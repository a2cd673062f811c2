using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>The helpers of FLOOR and of the variance over argument ranges.</summary>
    internal static partial class MathHelper
    {
        /// <summary>
        /// FLOOR: number rounded down to a multiple of significance (toward zero for a positive
        /// number, away from it for a negative one with a positive significance). A significance of
        /// 0 is #DIV/0! (0 stays 0), a positive number with a negative significance #NUM!. A quotient
        /// within rounding noise of a whole number counts as that number, so FLOOR(0.3, 0.1) is 0.3.
        /// </summary>
        public static double Floor(double number, double significance, ICalcState state)
        {
            if (number == 0d)
            {
                return 0d;
            }
            if (significance == 0d)
            {
                state.Error = CalcError.Div0;
                return 0d;
            }
            if (number > 0d && significance < 0d)
            {
                state.Error = CalcError.Num;
                return 0d;
            }
            double quotient = number / significance;
            double nearest = Math.Round(quotient);
            if (Math.Abs(quotient - nearest) < 1e-12 * Math.Max(1d, Math.Abs(quotient)))
            {
                quotient = nearest;
            }
            return Math.Floor(quotient) * significance;
        }

        /// <summary>
        /// The variance of the numbers among the arguments (VARP and VAR.P through SUBTOTAL,
        /// AGGREGATE and VAR.P itself, which all pass true, true): over all n numbers when population
        /// is set, over n - 1 otherwise; numbersOnly leaves out text and logical values in references.
        /// Too few numbers is #DIV/0!, an error value its error.
        /// </summary>
        public static double ComputeVarP(ref CalcError error, RangeReference[] values, bool population, bool numbersOnly)
        {
            System.Collections.Generic.List<double> numbers = StatisticsSamples.Collect(ref error, values, !numbersOnly);
            if (error != CalcError.None)
            {
                return 0d;
            }
            int count = numbers.Count;
            if (count == 0 || (!population && count < 2))
            {
                error = CalcError.Div0;
                return 0d;
            }
            double mean = 0d;
            foreach (double number in numbers)
            {
                mean += number;
            }
            mean /= count;
            double squares = 0d;
            foreach (double number in numbers)
            {
                squares += (number - mean) * (number - mean);
            }
            return squares / (population ? count : count - 1);
        }

        /// <summary>
        /// HARMEAN's reciprocals of an argument that is an array rather than a cell or a reference:
        /// each number adds 1 / x to sum and 1 to count, a zero or negative one is #NUM!, an error
        /// value its error; text and logical values in the array are left out.
        /// </summary>
        public static void AddReciprocals(ref CalcError error, RangeReference values, ref double sum, ref int count)
        {
            for (int row = 0; row < values.RowCount; row++)
            {
                for (int column = 0; column < values.ColumnCount; column++)
                {
                    CalcValue cell = values.GetCell(row, column);
                    if (cell.Kind == CellValueType2.Error)
                    {
                        error = cell.Error;
                        return;
                    }
                    if (cell.Kind == CellValueType2.Number)
                    {
                        if (cell.Number <= 0d)
                        {
                            error = CalcError.Num;
                            return;
                        }
                        sum += 1d / cell.Number;
                        count++;
                    }
                }
            }
        }
    }

    internal static partial class Distributions
    {
        /// <summary>The variance of VAR.P's arguments (MathHelper.ComputeVarP).</summary>
        public static double VARImpl(ref CalcError error, RangeReference[] values, bool population, bool numbersOnly) => MathHelper.ComputeVarP(ref error, values, population, numbersOnly);
    }
}
