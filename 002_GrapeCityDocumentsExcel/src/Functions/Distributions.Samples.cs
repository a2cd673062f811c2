// Moments: the running count, mean, sum of squared deviations and sum of a sample: RangeMetrics,
// whose fields run in the same order (Count, Minimum, Maximum, IsEnabled, Step as FTEST and TTEST set them up).
global using Moments = GrapeCity.Documents.Excel.Functions.RangeMetrics;
// ArrayBounds: the populated part of a result's grid (FindMatch's CellRange3) that the statistical functions walk.
global using ArrayBounds = GrapeCity.Documents.Excel.CellRange3;
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// A sample's running figures as FTEST reads them: Count, Mean, the sum of SquaredDeviations from
    /// it, Sum, and IsEnabled whether a number was taken in. (The readable names the first commit gave
    /// them, Minimum, Maximum and Step, are the mean, the sum of squared deviations and the sum: TTEST
    /// divides Maximum by n - 1 and Step by n.)
    /// </summary>
    internal partial struct RangeMetrics
    {
        public double Mean { get => Minimum; set => Minimum = value; }
        public double SquaredDeviations { get => Maximum; set => Maximum = value; }
        public double Sum { get => Step; set => Step = value; }
    }

    internal static partial class Distributions
    {
        /// <summary>
        /// The numbers of the values read into the grid in row order (TREND with strict false, GROWTH
        /// with strict true): a number goes in as it is, an error value is the result's error; an empty
        /// cell reads as 0 unless strict, and any other value (text, a logical, or an empty cell when
        /// strict) is #VALUE!.
        /// </summary>
        public static void ReadNumbers(ref CalcError error, RangeReference values, ref double[,] grid, bool strict)
        {
            int rows = grid.GetLength(0);
            int columns = grid.GetLength(1);
            int index = 0;
            values.Prepare();
            while (values.IsEmpty() && index < rows * columns)
            {
                CalcValue value = values.GetValue();
                switch (value.Kind)
                {
                    case CellValueType2.Number:
                        grid[index / columns, index % columns] = value.Number;
                        break;
                    case CellValueType2.Error:
                        error = value.Error;
                        return;
                    case CellValueType2.Empty:
                        if (strict)
                        {
                            error = CalcError.Value;
                            return;
                        }
                        grid[index / columns, index % columns] = 0d;
                        break;
                    default:
                        error = CalcError.Value;
                        return;
                }
                index++;
            }
        }

        /// <summary>
        /// Takes the numbers of the values into the running figures (FTEST, TTEST): the count, the mean
        /// and the sum of squared deviations updated one number at a time (Welford's way), and the sum.
        /// Other values are passed over.
        /// </summary>
        public static void Accumulate(ref RangeMetrics metrics, RangeReference values)
        {
            values.Prepare();
            while (values.IsEmpty())
            {
                CalcValue value = values.GetValue();
                if (value.Kind != CellValueType2.Number)
                {
                    continue;
                }
                double x = value.Number;
                metrics.Count++;
                double delta = x - metrics.Minimum;
                metrics.Minimum += delta / metrics.Count;
                metrics.Maximum += delta * (x - metrics.Minimum);
                metrics.Step += x;
                metrics.IsEnabled = true;
            }
        }

        /// <summary>
        /// The differences first - second of the pairs in which both values are numbers (TTEST's paired
        /// test), in row order; results of different sizes are #N/A and an error value is the error.
        /// </summary>
        public static double[] PairedDifferences(ref CalcError error, RangeReference first, RangeReference second)
        {
            List<double> differences = new List<double>();
            if (first.RowCount * first.ColumnCount != second.RowCount * second.ColumnCount)
            {
                error = CalcError.NA;
                return differences.ToArray();
            }
            first.Prepare();
            second.Prepare();
            while (first.IsEmpty() && second.IsEmpty())
            {
                CalcValue left = first.GetValue();
                CalcValue right = second.GetValue();
                if (left.Kind == CellValueType2.Error)
                {
                    error = left.Error;
                    return differences.ToArray();
                }
                if (right.Kind == CellValueType2.Error)
                {
                    error = right.Error;
                    return differences.ToArray();
                }
                if (left.Kind == CellValueType2.Number && right.Kind == CellValueType2.Number)
                {
                    differences.Add(left.Number - right.Number);
                }
            }
            return differences.ToArray();
        }
    }

    /// <summary>GROWTH's and FTEST's names of the same sample readers (MathHelper.ReadNumbers, Accumulate).</summary>
    internal static partial class MathHelper
    {
        public static void ReadNumbers(ref CalcError error, RangeReference values, ref double[,] grid, bool strict) => Distributions.ReadNumbers(ref error, values, ref grid, strict);

        public static void Accumulate(ref RangeMetrics metrics, RangeReference values) => Distributions.Accumulate(ref metrics, values);
    }
}
