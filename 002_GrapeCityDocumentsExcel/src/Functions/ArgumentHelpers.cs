namespace GrapeCity.Documents.Excel.Functions
{
    /// <summary>
    /// The argument helpers the statistical function files of another version call (Var.cs, NewerStatisticalFunctions.cs,
    /// Statistical.cs, SumProductFunction.cs) over this engine's argument list: the operands from
    /// an index on as a list (Operands: Nest) or as evaluated results (OperandsWithCase,
    /// GetValues: GetValues), and the checks they make on those results.
    /// </summary>
    internal static class ArgHelper
    {
        public static IEvaluationContext Operands(IEvaluationContext args, int index) => args.Nest(index);

        public static RangeReference[] OperandsWithCase(ICalcState state, IEvaluationContext args, int index) => args.GetValues(state, index);

        public static RangeReference[] GetValues(ICalcState state, IEvaluationContext args, int index) => args.GetValues(state, index);

        /// <summary>An argument is left out (a missing operand: MODE.MULT gives #VALUE! then).</summary>
        public static bool HasNoArrayArgument(IEvaluationContext args) => FunctionArgumentChecks.HasMissingArgument(args);

        /// <summary>A result is missing (PERCENTRANK gives #N/A then).</summary>
        public static bool HasInvalidArgument(RangeReference[] operands) => operands == null || FunctionArgumentChecks.AnyMissing(operands);

        /// <summary>No operand holds a value: every cell of every one is empty (or none is given).</summary>
        public static bool AllOperandsEmpty(RangeReference[] operands)
        {
            if (operands == null)
            {
                return true;
            }
            foreach (RangeReference operand in operands)
            {
                if (operand != null && operand.CountNonEmpty(CriteriaTypes.All) > operand.CountNonEmpty(CriteriaTypes.Empty))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The operand is one value (not a range or array), which is converted to a number where a
        /// range or array gives only the numbers it holds.
        /// </summary>
        public static bool ConversionNeeded(RangeReference operand) => operand != null && operand.IsSingleCell;
    }

    /// <summary>The presence check of those files (HasValues): every result is there.</summary>
    internal static class ArgChecker
    {
        public static bool HasValues(RangeReference[] operands) => operands != null && !FunctionArgumentChecks.AnyMissing(operands);
    }
}
