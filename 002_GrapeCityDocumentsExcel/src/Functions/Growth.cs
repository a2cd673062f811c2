/*
 * Fits an exponential curve y = b·m^x, or its several-variable form, to the known y values and
 * returns predicted y for new x values. Evaluate2 reads the arguments into double arrays, filling
 * default x values 1…n when known x is omitted and reusing the x values as new x when new x is
 * omitted. CalculateGrowth does the fit on ln y. A scalar const argument gives one array of
 * predictions, while an array const gives a grid with one single prediction per const cell.
 * CalculateGrowth reports failure by returning null, with or without an error set.
 */
using System;
namespace GrapeCity.Documents.Excel.Functions
{
    internal class Growth : ValueFunction
    {
        public Growth() : base(new string[]{"GROWTH"})
        {
            this.RequiredArguments = new ParameterList(new ParameterDescriptor[]{new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value, null, false, false), new ParameterDescriptor(ExpectedValueTypes.Value, null, false, false), new ParameterDescriptor(ExpectedValueTypes.Value, null, false, false)});
            this.AcceptsBlanks = true;
        }
        
        public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
        {
            RangeReference knownY = args.GetValue(context, 0);
            // Known y is required and must not be empty, otherwise #VALUE! and a null result.
            if (knownY == null || knownY.ValueType == CellValueType2.Empty)
            {
                context.Error = CalcError.Value;
                return null;
            }
            RangeReference knownX = args.GetValue(context, 1);
            RangeReference newX = args.GetValue(context, 2);
            RangeReference constArg = args.GetValue(context, 3);
            // When const is omitted, its shape counts as 1×1 and useConst stays true.
            int constRows = (constArg == null) ? 1 : constArg.RowCount;
            int constColumns = (constArg == null) ? 1 : constArg.ColumnCount;
            // Only a non-reference array const is handled cell by cell. A reference const is read
            // as a single flag from its first cell.
            bool constIsArray = constArg != null && constArg.Kind != OperandKind.Reference && constArg.ValueType == CellValueType2.Array;
            object[,] constValues = null;
            CalcError calcError = CalcError.None;
            bool useConst = true;
            if (constIsArray)
            {
                constValues = new object[constRows, constColumns];
                for (int i = 0; i < constRows; i++)
                {
                    for (int j = 0; j < constColumns; j++)
                    {
                        CalcValue cell = constArg.GetCell(i, j);
                        // Each cell is converted to bool. A conversion error is stored in that
                        // cell's place and the shared error is reset, so one bad cell does not
                        // stop the others.
                        constValues[i, j] = ValueConverter.ToBool(cell, ref calcError, args.Scope);
                        if (calcError != CalcError.None)
                        {
                            constValues[i, j] = calcError;
                            calcError = CalcError.None;
                        }
                    }
                }
            }
            else if (constArg != null)
            {
                // A scalar const that cannot convert to bool ends the evaluation with that error.
                useConst = ValueConverter.ToBool(constArg.GetCell(0, 0), ref calcError, args.Scope);
                if (calcError != CalcError.None)
                {
                    context.Error = calcError;
                    return null;
                }
            }
            // Known y, known x and new x must each pass IsNumericOrEmpty, otherwise #VALUE!.
            if (!Growth.IsNumericOrEmpty(knownY) || !Growth.IsNumericOrEmpty(knownX) || !Growth.IsNumericOrEmpty(newX))
            {
                context.Error = CalcError.Value;
                return null;
            }
            double[,] yValues = new double[knownY.RowCount, knownY.ColumnCount];
            double[,] xValues = null;
            double[,] newXValues = null;
            CalcError error = context.Error;
            // Each array is sized from its range's row and column counts before ReadNumbers fills
            // it. A read error aborts with null.
            MathHelper.ReadNumbers(ref error, knownY, ref yValues, true);
            context.Error = error;
            if (context.Error != CalcError.None)
            {
                return null;
            }
            // Without known x, x runs 1, 2, 3… in row-major order over known y's shape. For
            // example, a 2×3 y gets [[1,2,3],[4,5,6]].
            if (knownX == null)
            {
                int rows = knownY.RowCount;
                int columns = knownY.ColumnCount;
                xValues = new double[rows, columns];
                for (int k = 0; k < rows; k++)
                {
                    for (int l = 0; l < columns; l++)
                    {
                        xValues[k, l] = k * columns + l + 1;
                    }
                }
            }
            else
            {
                xValues = new double[knownX.RowCount, knownX.ColumnCount];
                MathHelper.ReadNumbers(ref error, knownX, ref xValues, true);
                context.Error = error;
                if (context.Error != CalcError.None)
                {
                    return null;
                }
            }
            if (newX == null)
            {
                // Without new x, predictions are made at the known x values, using the same array.
                newXValues = xValues;
            }
            else
            {
                newXValues = new double[newX.RowCount, newX.ColumnCount];
                MathHelper.ReadNumbers(ref error, newX, ref newXValues, true);
                context.Error = error;
                if (context.Error != CalcError.None)
                {
                    return null;
                }
            }
            if (constIsArray)
            {
                // Each const cell produces one grid cell: its own conversion error, #REF! when
                // CalculateGrowth returns null without an error, or the single prediction.
                CellGrid3 grid = new CellGrid3(constRows, constColumns, default(CalcValue), ZOrderMode.Default, PoolMode.None);
                for (int m = 0; m < constRows; m++)
                {
                    for (int n = 0; n < constColumns; n++)
                    {
                        if (constValues[m, n] is CalcError)
                        {
                            grid[m, n] = new CalcValue
                            {
                                Error = (CalcError)constValues[m, n]
                            };
                        }
                        else
                        {
                            // constIsArray is true here, so the singleValue flag makes
                            // CalculateGrowth return a 1×1 array.
                            double[,] single = Growth.CalculateGrowth(context, yValues, xValues, newXValues, (bool)constValues[m, n], constIsArray);
                            if (single == null)
                            {
                                // A null with an error set, such as from a non-positive y, aborts
                                // the whole result.
                                if (context.Error != CalcError.None)
                                {
                                    return null;
                                }
                                grid[m, n] = new CalcValue
                                {
                                    Error = CalcError.Ref
                                };
                            }
                            else
                            {
                                grid[m, n] = new CalcValue
                                {
                                    Number = single[0, 0]
                                };
                            }
                        }
                    }
                }
                CellRange4 arrayResult = new CellRange4(knownY.Owner, true);
                arrayResult.OnSetArea(grid);
                return arrayResult;
            }
            // In the scalar const case, the full prediction array becomes the result range.
            double[,] values = Growth.CalculateGrowth(context, yValues, xValues, newXValues, useConst, false);
            if (context.Error != CalcError.None)
            {
                return null;
            }
            CellRange4 result = new CellRange4(knownY.Owner, true);
            result.SetNumbers(values);
            return result;
        }
        
        /// <summary>
        /// Returns predictions as exp of a linear fit to ln y, or null on failure. The shapes
        /// decide the model: equal shapes give one x variable, while a single y column or row
        /// beside a wider x gives one variable per x column or row. With singleValue set, only one
        /// prediction is produced, and a shape mismatch returns null without setting an error.
        /// </summary>
        private static double[,] CalculateGrowth(ICalcState context, double[,] knownY, double[,] knownX, double[,] newX, bool useConst, bool singleValue)
        {
            int yRows = knownY.GetLength(0);
            int yColumns = knownY.GetLength(1);
            int xRows = knownX.GetLength(0);
            int xColumns = knownX.GetLength(1);
            int newRows = newX.GetLength(0);
            int newColumns = newX.GetLength(1);
            double[,] result = null;
            // Equal shapes use a one-variable fit of ln y on x, built from n, Σx, Σx², Σln y and
            // Σx·ln y.
            if (yRows == xRows && yColumns == xColumns)
            {
                double count = xRows * xColumns;
                double sumX = 0.0;
                double sumXX = 0.0;
                double sumLogY = 0.0;
                double sumXLogY = 0.0;
                for (int i = 0; i < xRows; i++)
                {
                    for (int j = 0; j < xColumns; j++)
                    {
                        double x = knownX[i, j];
                        double y = knownY[i, j];
                        // A y at or below 0 has no logarithm and gives #NUM!.
                        if (y <= 0.0)
                        {
                            context.Error = CalcError.Num;
                            return null;
                        }
                        y = System.Math.Log(y);
                        sumX += x;
                        sumXX += x * x;
                        sumLogY += y;
                        sumXLogY += x * y;
                    }
                }
                double slope;
                double intercept;
                if (useConst)
                {
                    // These are the least-squares slope and intercept of ln y. For y = 2, 4, 8 at
                    // x = 1, 2, 3, the sums 6, 14, 6·ln 2 and 14·ln 2 give slope ln 2 and
                    // intercept 0, so x = 4 predicts e^(4·ln 2) = 16.
                    slope = (count * sumXLogY - sumX * sumLogY) / (count * sumXX - sumX * sumX);
                    intercept = (sumLogY * sumXX - sumX * sumXLogY) / (count * sumXX - sumX * sumX);
                }
                else
                {
                    // Without a constant, the line goes through the origin in log space, so b is 1
                    // and only the slope is fitted.
                    slope = sumXLogY / sumXX;
                    intercept = 0.0;
                }
                // A single prediction uses only the first new x value, or e^intercept when new x
                // is empty.
                if (singleValue)
                {
                    result = new double[1, 1];
                    if (newRows > 0 && newColumns > 0)
                    {
                        result[0, 0] = System.Math.Exp(slope * newX[0, 0] + intercept);
                    }
                    else
                    {
                        result[0, 0] = System.Math.Exp(intercept);
                    }
                }
                else
                {
                    result = new double[newRows, newColumns];
                    for (int k = 0; k < newRows; k++)
                    {
                        for (int l = 0; l < newColumns; l++)
                        {
                            result[k, l] = System.Math.Exp(slope * newX[k, l] + intercept);
                        }
                    }
                }
                return result;
            }
            // For several variables, y must be one column whose row count matches x, or one row
            // whose column count matches x.
            if ((yColumns == 1 && yRows == xRows) || (yRows == 1 && yColumns == xColumns))
            {
                int observations;
                int variables;
                double[] logY;
                double[,] x;
                double[,] matrix;
                // When y is a column, observations are rows and variables are x columns. When y is
                // a row these roles swap, and x is transposed into observation-by-variable order.
                if (yColumns == 1)
                {
                    observations = xRows;
                    variables = xColumns;
                    x = new double[observations, variables];
                    logY = new double[observations];
                    for (int i = 0; i < observations; i++)
                    {
                        if (knownY[i, 0] <= 0.0)
                        {
                            context.Error = CalcError.Num;
                            return null;
                        }
                        logY[i] = System.Math.Log(knownY[i, 0]);
                    }
                    for (int i = 0; i < observations; i++)
                    {
                        for (int j = 0; j < variables; j++)
                        {
                            x[i, j] = knownX[i, j];
                        }
                    }
                }
                else
                {
                    observations = xColumns;
                    variables = xRows;
                    x = new double[observations, variables];
                    logY = new double[observations];
                    for (int i = 0; i < observations; i++)
                    {
                        if (knownY[0, i] <= 0.0)
                        {
                            context.Error = CalcError.Num;
                            return null;
                        }
                        logY[i] = System.Math.Log(knownY[0, i]);
                    }
                    for (int i = 0; i < observations; i++)
                    {
                        for (int j = 0; j < variables; j++)
                        {
                            x[i, j] = knownX[j, i];
                        }
                    }
                }
                // Builds the augmented normal-equation matrix. Index 0 stands for the constant and
                // 1…variables for the x variables, and the last column holds Σln y and Σx_j·ln y.
                // Entry [0,0] is n, [0,j+1] and [j+1,0] are Σx_j, and [j+1,k+1] is Σx_j·x_k,
                // filled symmetrically.
                matrix = new double[variables + 1, variables + 2];
                for (int i = 0; i < observations; i++)
                {
                    matrix[0, variables + 1] = matrix[0, variables + 1] + logY[i];
                    for (int j = 0; j < variables; j++)
                    {
                        matrix[0, j + 1] = matrix[0, j + 1] + x[i, j];
                        matrix[j + 1, 0] = matrix[0, j + 1];
                        matrix[j + 1, variables + 1] = matrix[j + 1, variables + 1] + x[i, j] * logY[i];
                        for (int k = j; k < variables; k++)
                        {
                            matrix[k + 1, j + 1] = matrix[k + 1, j + 1] + x[i, j] * x[i, k];
                            matrix[j + 1, k + 1] = matrix[k + 1, j + 1];
                        }
                    }
                }
                matrix[0, 0] = observations;
                if (useConst)
                {
                    // This is Gauss-Jordan elimination. Each pivot column takes the first row at
                    // or below the pivot with a non-zero entry, swaps it up, scales it to 1 and
                    // clears that column in every other row. A column with no non-zero entry gives
                    // #N/A.
                    for (int pivot = 0; pivot < variables + 1; pivot++)
                    {
                        int row = pivot;
                        while (row < variables + 1 && matrix[row, pivot] == 0.0)
                        {
                            row++;
                        }
                        if (row >= variables + 1)
                        {
                            context.Error = CalcError.NA;
                            return null;
                        }
                        double factor;
                        for (int col = 0; col < variables + 2; col++)
                        {
                            factor = matrix[pivot, col];
                            matrix[pivot, col] = matrix[row, col];
                            matrix[row, col] = factor;
                        }
                        factor = 1.0 / matrix[pivot, pivot];
                        for (int col = 0; col < variables + 2; col++)
                        {
                            matrix[pivot, col] = matrix[pivot, col] * factor;
                        }
                        for (row = 0; row < variables + 1; row++)
                        {
                            if (row != pivot)
                            {
                                factor = -matrix[row, pivot];
                                for (int col = 0; col < variables + 2; col++)
                                {
                                    matrix[row, col] = matrix[row, col] + factor * matrix[pivot, col];
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without a constant, row and column 0 are left out of the elimination, and
                    // the constant's entry in the last column is set to 0.
                    for (int pivot = 1; pivot < variables + 1; pivot++)
                    {
                        int row = pivot;
                        while (row < variables + 1 && matrix[row, pivot] == 0.0)
                        {
                            row++;
                        }
                        if (row >= variables + 1)
                        {
                            context.Error = CalcError.NA;
                            return null;
                        }
                        double factor;
                        for (int col = 1; col < variables + 2; col++)
                        {
                            factor = matrix[pivot, col];
                            matrix[pivot, col] = matrix[row, col];
                            matrix[row, col] = factor;
                        }
                        factor = 1.0 / matrix[pivot, pivot];
                        for (int col = 1; col < variables + 2; col++)
                        {
                            matrix[pivot, col] = matrix[pivot, col] * factor;
                        }
                        for (row = 1; row < variables + 1; row++)
                        {
                            if (row != pivot)
                            {
                                factor = -matrix[row, pivot];
                                for (int col = 1; col < variables + 2; col++)
                                {
                                    matrix[row, col] = matrix[row, col] + factor * matrix[pivot, col];
                                }
                            }
                        }
                        matrix[0, variables + 1] = 0.0;
                    }
                }
                // After elimination, the last column holds the coefficients: row 0 holds the
                // constant (ln b), and row j+1 holds the coefficient of variable j.
                if (yColumns == 1)
                {
                    if (singleValue)
                    {
                        result = new double[1, 1];
                        if (newRows > 0 && newColumns > 0)
                        {
                            // A single prediction uses only the first variable's coefficient
                            // together with the first new x value.
                            result[0, 0] = System.Math.Exp(matrix[0, variables + 1] + matrix[1, variables + 1] * newX[0, 0]);
                        }
                        else
                        {
                            result[0, 0] = System.Math.Exp(matrix[0, variables + 1]);
                        }
                    }
                    else
                    {
                        // Each new x row must supply at least one value per variable, else #REF!.
                        // One prediction per row is returned, as a column.
                        if (newColumns < variables)
                        {
                            context.Error = CalcError.Ref;
                            return null;
                        }
                        result = new double[newRows, 1];
                        for (int i = 0; i < newRows; i++)
                        {
                            double sum = matrix[0, variables + 1];
                            for (int j = 0; j < variables; j++)
                            {
                                sum += matrix[j + 1, variables + 1] * newX[i, j];
                            }
                            result[i, 0] = System.Math.Exp(sum);
                        }
                    }
                    return result;
                }
                if (singleValue)
                {
                    result = new double[1, 1];
                    if (newRows > 0 && newColumns > 0)
                    {
                        result[0, 0] = System.Math.Exp(matrix[0, variables + 1] + matrix[1, variables + 1] * newX[0, 0]);
                    }
                    else
                    {
                        result[0, 0] = System.Math.Exp(matrix[0, variables + 1]);
                    }
                }
                else
                {
                    // When y is a row, new x needs at least one row per variable and gives one
                    // prediction per column, returned as a row.
                    if (newRows < variables)
                    {
                        context.Error = CalcError.Ref;
                        return null;
                    }
                    result = new double[1, newColumns];
                    for (int i = 0; i < newColumns; i++)
                    {
                        double sum = matrix[0, variables + 1];
                        for (int j = 0; j < variables; j++)
                        {
                            sum += matrix[j + 1, variables + 1] * newX[j, i];
                        }
                        result[0, i] = System.Math.Exp(sum);
                    }
                }
                return result;
            }
            // When no model fits the shapes, a full result gets #REF!, while a single-value call
            // returns null with no error so the caller can mark just that cell.
            if (!singleValue)
            {
                context.Error = CalcError.Ref;
            }
            return null;
        }
        
        /// <summary>
        /// A null argument counts as acceptable. Otherwise the argument fails only when AllEmpty
        /// returns false and its ValueType is not Number.
        /// </summary>
        public static bool IsNumericOrEmpty(RangeReference argument)
        {
            if (argument == null)
            {
                return true;
            }
            if (!FunctionArgumentChecks.AllEmpty(new RangeReference[]{argument}) && argument.ValueType != CellValueType2.Number)
            {
                return false;
            }
            return true;
        }
    }
}
