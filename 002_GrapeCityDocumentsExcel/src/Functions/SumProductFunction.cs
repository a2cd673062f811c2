/*
 * Implements the spreadsheet SUMPRODUCT function. All arguments arrive as one repeated list, and
 * the first operand's row and column counts fix the shape that every other operand must share. A
 * grid of single cells multiplies the scalar values. A single multi-cell operand returns its sum.
 * Otherwise TryGetValueArraysFromRangeOperands walks only the populated rows of every operand in
 * step, and if it declines, dense value arrays are multiplied element by element and summed.
 * Operands and pooled ResultArray rents are released on each of these paths except the successful
 * fast path, which releases only the rents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GrapeCity.Documents.Excel.Functions
{
    // SUMPRODUCT names an evaluated argument Operand, the populated part of its grid ArrayBounds (a
    // global alias of CellRange3), a walk over that part ArrayWriter and the value kinds CellValueType
    // (another version's names): in this engine they are RangeReference, CellRange3, its enumerator
    // and CellValueType2.
    using Operand = GrapeCity.Documents.Excel.RangeReference;
    using ArrayWriter = System.Collections.Generic.IEnumerator<GrapeCity.Documents.Excel.CalcValue>;
    using CellValueType = GrapeCity.Documents.Excel.CellValueType2;

    #region SUMPRODUCT

    // Returns the sum of the products of corresponding ranges or arrays.
    // https://support.microsoft.com/en-us/office/sumproduct-function-16753e75-9f68-4874-94ac-4d2ef70a4e25
    internal class SumProductFunction : FunctionBase2
    {
        public SumProductFunction() : base(new[] { "SUMPRODUCT" })
        {
            // One repeated Value spec with NotFixedNumbOfArgs lets any count of arguments share
            // that spec.
            RepeatedArguments = new ArgSpecList(new[] { ArgType.Value });
            NotFixedNumbOfArgs = true;
        }

        protected override double EvaluateNumber2(EvalContext a, ArgumentList b)
        {
            // The repeated arguments come back as one list. An empty list means no arrays to
            // multiply, so it gives #VALUE!.
            ArgumentList arg1 = b.GetArg(0);
            if (arg1.Count < 1)
            {
                a.CalcErr = CalcError.Value;
                return 0;
            }

            var retArg = arg1.GetObj(a, 0);
            // The first operand's size becomes the required shape for all others; an empty grid
            // gives #NULL!.
            int rowCount = retArg.RowCount, colCount = retArg.ColumnCount;
            if (rowCount == 0 || colCount == 0)
            {
                a.CalcErr = CalcError.Null;
                return 0;
            }

            Operand[] operands = new Operand[arg1.Count];
            operands[0] = retArg;
            for (int j = 1; j < operands.Length; j++)
            {
                operands[j] = arg1.GetObj(a, j);
            }

            if (operands.Length > 1)
            {
                for (int i = 1; i < operands.Length; i++)
                {
                    // Sizes must match exactly. For example, a 3×1 and a 4×1 operand give #VALUE!
                    // before any value is read.
                    if (rowCount != operands[i].RowCount || colCount != operands[i].ColumnCount)
                    {
                        //Array argument of SUMPRODUCT function must be same size.
                        if (rowCount == 0 || colCount == 0)
                        {
                            a.CalcErr = CalcError.Null;
                        }
                        else
                        {
                            a.CalcErr = CalcError.Value;
                        }

                        return 0;
                    }
                }
            }

            CalcError err = CalcError.None;
            double[,] retArray;
            // When every operand is a single cell, the product starts at 1 and each value
            // multiplies in. For example, 2 and 3 give 6. The first error value is returned as the
            // result's error, and any other non-number gives #VALUE!.
            if (rowCount == 1 && colCount == 1)
            {
                // if all input arguments are single items, return
                retArray = new double[rowCount, colCount];
                retArray[0, 0] = 1;
                for (int j = 0; j < operands.Length; j++)
                {
                    var temp = operands[j].ToValue(a);
                    switch (temp.ValueType)
                    {
                        case CellValueType.Number:
                            retArray[0, 0] *= temp.NumberValue;
                            break;
                        case CellValueType.Error:
                            a.CalcErr = temp.ErrorValue;
                            return 0;
                        default:
                            a.CalcErr = CalcError.Value;
                            return 0;
                    }
                }
            }
            else
            {
                // With one multi-cell operand there is nothing to multiply, so its sum is the
                // answer. The operand is released before the error check, so it is freed on both
                // outcomes.
                if (operands.Length == 1)
                {
                    var operand = operands[0];
                    var v = operand.GetSum(ref err, out _, true);
                    operand.Release();
                    if (err != CalcError.None)
                    {
                        a.CalcErr = err;
                        return 0;
                    }
                    return v;
                }

                // Collects every ResultArray the fast path rents, including ones from operands it
                // rejects, so they can be released whether it succeeds here or the code falls back
                // to the dense path below.
                var rents = new List<ResultArray>(operands.Length);
                double ret = 0;
                // A true result means ret, or an error already set on a, is final; false means use
                // the dense path.
                if (TryGetValueArraysFromRangeOperands(a, operands, rents, ref ret))
                {
                    foreach (var rent in rents)
                        rent?.Release();
                    return ret;
                }

                // Every cell starts at 1 so that the first operand's multiplication simply copies
                // its values.
                retArray = new double[rowCount, colCount];
                for (int i1 = 0; i1 < rowCount; i1++)
                {
                    for (int j1 = 0; j1 < colCount; j1++)
                    {
                        retArray[i1, j1] = 1;
                    }
                }

                // if input arguments include multiple cell, we firstly calculate value locked in every cell, and record these values in an array 'retArray'.
                // then calculate the sum of every element in 'retArray'.
                try
                {
                    for (int j = 0; j < operands.Length; j++)
                    {
                        // GetValueArray yields a dense rowCount×colCount grid. On error the method
                        // returns from inside the try, and the finally below still releases
                        // everything.
                        double[,] value = operands[j].GetValueArray(ref err);
                        if (err != CalcError.None)
                        {
                            a.CalcErr = err;
                            //if the input argument is error value (eg. contains #DIV/0!), return immediately.
                            return 0;
                        }
                        for (int i1 = 0; i1 < rowCount; i1++)
                        {
                            for (int j1 = 0; j1 < colCount; j1++)
                            {
                                retArray[i1, j1] *= value[i1, j1];
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on success and on an early error return alike, releasing every operand
                    // and each non-null rent from the failed fast-path attempt.
                    foreach (var operand in operands)
                    {
                        operand.Release();
                    }

                    foreach (var rent in rents)
                    {
                        if (rent == null) continue;
                        rent.Release();
                    }
                }
            }

            // Adds the element-wise products, which also covers the 1×1 case. For example,
            // {1,2}·{3,4} gives 3 + 8 = 11.
            double resVal = 0;
            for (int i = 0; i < rowCount; i++)
            {
                for (int j = 0; j < colCount; j++)
                {
                    resVal += retArray[i, j];
                }
            }

            return resVal;
        }

        // Try getting:
        // - minimum valid range
        // - value arrays from range operans
        private static bool TryGetValueArraysFromRangeOperands(EvalContext a, Operand[] operands,
            List<ResultArray> rents, ref double ret)
        {
            // Rent the range of the first operand
            ArrayBounds op1 = operands[0].GetSafeRange(
                PoolMode.PoolAllocatedItems, out var rent1, true,
                new[] { CellValueType.Number, CellValueType.Error });
            // The rent is recorded before the null check so the caller can release it even when
            // this method declines.
            rents.Add(rent1);
            // No usable range means the caller falls back to dense arrays.
            if (op1 == null)
            {
                return false;
            }

            int cR = op1.StartRow;
            // [cR, cE) is a half-open row window. For example, start row 2 with 4 rows gives [2,
            // 6).
            int cE = cR + op1.RowCount;
            for (int i = 1; i < operands.Length; i++)
            {
                var op = operands[i].GetSafeRange(
                    PoolMode.PoolAllocatedItems, out var rent, true,
                    new[] { CellValueType.Number, CellValueType.Error });
                rents.Add(rent);
                if (op == null)
                {
                    return false;
                }

                int r = op.StartRow;
                int e = r + op.RowCount;
                // The window shrinks to the rows every operand populates. For example, [2, 6) and
                // [4, 9) give [4, 6), two rows.
                cR = Math.Max(cR, r);
                cE = Math.Min(cE, e);
            }

            // Calculation
            int rc = cE - cR;
            var iterators = new List<ArrayWriter>();
            // Each rented array is cut to the common window and enumerated. The first iterator
            // lookup that returns null makes the method decline.
            foreach (var op in rents.Select(item => item.RowRange(cR, cE)))
            {
                var iterator = op.GetEnumerator();
                if (iterator == null)
                {
                    return false;
                }

                iterators.Add(iterator);
            }

            // One step per cell, row count × op1's column count (2 rows × 3 columns gives 6).
            // Every iterator advances once per step, so corresponding cells stay aligned.
            int end = rc * op1.ColumnCount;
            double sum = 0;
            // Holds the first error seen for each operand after the first, at index j − 1. These
            // errors are reported only after the walk finishes.
            var errors = new CalcError[iterators.Count - 1];
            for (int i = 0; i < end; i++)
            {
                var i1 = iterators[0];
                i1.MoveNext();
                var t = i1.Current;
                double cnt;
                // The first operand supplies the starting factor. Its error value or a
                // UserDefined/Lambda cell ends the walk at once with that error (or #VALUE!), and
                // any other kind counts as 0.
                switch (t.ValueType)
                {
                    case CellValueType.Number:
                        cnt = t.NumberValue;
                        break;
                    case CellValueType.Error:
                        a.CalcErr = t.ErrorValue;
                        // return immediately if got error value from input argument
                        return true;
                    case CellValueType.UserDefined:
                    case CellValueType.Lambda:
                        a.CalcErr = CalcError.Value;
                        // return immediately if got error value from input argument
                        return true;
                    default:
                        cnt = 0;
                        break;
                }

                for (int j = 1; j < iterators.Count; j++)
                {
                    var i2 = iterators[j];
                    i2.MoveNext();
                    var tt = i2.Current;
                    // Numbers multiply into the product. Errors and UserDefined/Lambda cells zero
                    // the cell's product and record only the operand's first error, but the walk
                    // continues. Any other kind also zeroes the product.
                    switch (tt.ValueType)
                    {
                        case CellValueType.Number:
                            cnt *= tt.NumberValue;
                            break;
                        case CellValueType.Error:
                            cnt = 0;
                            if (errors[j - 1] != CalcError.None)
                            {
                                break;
                            }

                            errors[j - 1] = tt.ErrorValue;
                            break;
                        case CellValueType.UserDefined:
                        case CellValueType.Lambda:
                            cnt = 0;
                            if (errors[j - 1] != CalcError.None)
                            {
                                break;
                            }

                            errors[j - 1] = CalcError.Value;
                            break;
                        default:
                            cnt = 0;
                            break;
                    }
                }

                // Accumulates the cell's product; a zeroed product adds nothing.
                sum += cnt;
            }

            // Deferred errors are reported in operand order, so the second argument's error wins
            // over the third's even if the third's cell came first in the walk.
            foreach (var error in errors)
            {
                if (error != CalcError.None)
                {
                    a.CalcErr = error;
                    // return immediately if got error value from input argument
                    return true;
                }
            }

            // ret is assigned only here, so an error exit leaves the caller's ret at 0.
            ret = sum;
            return true;
        }
    }

    #endregion
}
