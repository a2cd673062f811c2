using System;

namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// LOGEST(known_y's, [known_x's], [const], [stats]): the exponential curve y = b * m1^x1 * m2^x2 ...
    /// that fits the data, as LINEST fits the line to ln(y): the first row holds the m's and b (the
    /// exponents of LINEST's coefficients), the statistics rows are those of the fit to ln(y). A y
    /// that is not above 0 is #NUM!. The function registry lists it between LINEST and LOGINV.
    /// </summary>
    internal class LogestFunction : ValueFunction
    {
        public LogestFunction() : base(new[] { "LOGEST" })
        {
            RequiredArguments = new ParameterList(new[] { new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Value), new ParameterDescriptor(ExpectedValueTypes.Logical, true, false, false), new ParameterDescriptor(ExpectedValueTypes.Logical, false, false, false) });
            AcceptsBlanks = true;
            ExpectedTypes = ExpectedValueTypes.Array;
        }

        public override RangeReference Evaluate2(ICalcState context, IEvaluationContext args)
        {
            RangeReference knownY = args.GetValue(context, 0);
            if (FunctionArgumentChecks.AnyMissing(new[] { knownY }))
            {
                context.Error = CalcError.Value;
                return null;
            }
            int rows = knownY.RowCount;
            int columns = knownY.ColumnCount;
            CalcError error = CalcError.None;
            double[,] logY = new double[rows, columns];
            Distributions.ReadNumbers(ref error, knownY, ref logY, true);
            if (error != CalcError.None)
            {
                context.Error = error;
                return null;
            }
            for (int row = 0; row < rows; row++)
            {
                for (int column = 0; column < columns; column++)
                {
                    if (logY[row, column] <= 0d)
                    {
                        context.Error = CalcError.Num;
                        return null;
                    }
                    logY[row, column] = Math.Log(logY[row, column]);
                }
            }
            // Without known_x's, x is 1, 2, 3 ... in row order over y's shape, as LINEST takes it.
            object knownX = args.GetValue(context, 1);
            if (knownX == null)
            {
                double[,] defaults = new double[rows, columns];
                for (int row = 0; row < rows; row++)
                {
                    for (int column = 0; column < columns; column++)
                    {
                        defaults[row, column] = row * columns + column + 1;
                    }
                }
                knownX = defaults;
            }
            bool hasConstant = args.GetFlag(context, 2);
            bool withStats = args.GetFlag(context, 3);
            LinestFunction linest = new LinestFunction();
            RangeReference fit = linest.Evaluate2(context, new ParamList(args.CallInfo, linest, new object[] { logY, knownX, hasConstant, withStats }));
            if (fit == null || context.Error != CalcError.None)
            {
                return fit;
            }
            CellGrid3 grid = fit.GetArea(0, PoolMode.None).Clone();
            for (int column = 0; column < grid.Columns; column++)
            {
                CalcValue coefficient = grid[0, column];
                if (coefficient.Kind == CellValueType2.Number)
                {
                    grid[0, column] = new CalcValue { Number = Math.Exp(coefficient.Number) };
                }
            }
            CellRange4 result = new CellRange4(args.Settings, true);
            result.OnSetArea(grid);
            return result;
        }
    }
}
