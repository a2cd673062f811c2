/*
 * Counts how many numeric data values fall into each bin and returns the counts as a single column
 * or a single row. Bin limits are read in order and sorted ascending for the search. Each count is
 * stored at its bin's position in the original order, and one extra slot holds values above every
 * bin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class Frequency : ValueFunction
    {
        public Frequency() : base(new string[]{"FREQUENCY"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value)});
            this.AcceptsBlanks = true;
        }
        
        public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
        {
            RangeReference data = args.GetValue(context, 0);
            RangeReference bins = args.GetValue(context, 1);
            // This empty result range is returned on every error path, with the error set on the
            // context.
            CellRange4 result = new CellRange4(context.Options, true);
            if (FunctionArgumentChecks.AnyMissing(new RangeReference[]{data, bins}))
            {
                context.Error = CalcError.Value;
                return result;
            }
            // A constant multi-cell data argument must pass the numeric criteria check, and bins
            // must always pass it.
            if (data.Kind == OperandKind.Const && !data.IsSingleCell && !FunctionArgumentChecks.AllMatchCriteria(0, CriteriaTypes.Number, CompareOperator.GreaterThan, new RangeReference[]{data}))
            {
                context.Error = CalcError.Value;
                return result;
            }
            if (!FunctionArgumentChecks.AllMatchCriteria(0, CriteriaTypes.Number, CompareOperator.GreaterThan, new RangeReference[]{bins}))
            {
                context.Error = CalcError.Value;
                return result;
            }
            if (context.Error != CalcError.None)
            {
                return result;
            }
            // Data is calculated before its items are read, and an error here stops the
            // evaluation.
            context.Error = data.Calculate(true);
            if (context.Error != CalcError.None)
            {
                return result;
            }
            List<double> binValues = new List<double>();
            bins.Prepare();
            double binValue;
            while (bins.TryGetNumber(out binValue))
            {
                binValues.Add(binValue);
            }
            double[] sortedBins = (from value in binValues
            orderby value
            select value).ToArray<double>();
            // There is one slot per bin plus a final slot for values greater than the largest bin.
            double[] counts = new double[binValues.Count + 1];
            int binCount = binValues.Count;
            data.Prepare();
            while (data.IsEmpty())
            {
                if (data.SubType == CellValueType2.Number)
                {
                    bool counted = false;
                    // A value goes to the first sorted bin that is at least as large, so it is
                    // counted once. IndexOf maps that bin back to its first position in the
                    // original order, so duplicate bin values share one slot and the later
                    // duplicates stay 0.
                    for (int i = 0; i < binCount; i++)
                    {
                        if (!counted)
                        {
                            if (data.NumberValue <= sortedBins[i])
                            {
                                counts[binValues.IndexOf(sortedBins[i])]++;
                                counted = true;
                            }
                        }
                    }
                    // Example: bins {3, 1} and data {0, 2, 2, 5} give sorted bins {1, 3}. 0 goes
                    // to bin 1 at position 1, both 2s go to bin 3 at position 0, and 5 goes to the
                    // extra slot, so the counts are [2, 1, 1].
                    if (!counted)
                    {
                        counts[binCount]++;
                    }
                }
            }
            double[,] output;
            // Bins laid out in a column, or in a square, give a column of counts, and a row of
            // bins gives a row. The expressions j / width and j % width then map the flat index
            // into that grid.
            if (bins.RowCount >= bins.ColumnCount)
            {
                output = new double[counts.Length, 1];
            }
            else
            {
                output = new double[1, counts.Length];
            }
            int width = output.GetLength(1);
            for (int j = 0; j < counts.Length; j++)
            {
                output[j / width, j % width] = counts[j];
            }
            result.SetNumbers(output);
            return result;
        }
    }
}
