/*
 * Static checks that validate function arguments before evaluation, mostly on RangeReference
 * operands. Each check reads an operand's Kind, IsSingleCell or AreaCount, or counts its non-empty
 * cells with CountNonEmpty and a CriteriaTypes filter, then compares the result. The methods keep
 * no state and read only their arguments, so they can be called in any order.
 */
using System;
using System.Numerics;

namespace GrapeCity.Documents.Excel.Functions
{
    static class FunctionArgumentChecks
    {

        #region Argument checks

        /// <summary>
        /// True only when the operand covers exactly one area. Zero areas or several areas give
        /// false.
        /// </summary>
        internal static bool HasSingleItem(RangeReference param)
        {
            return param.AreaCount == 1;
        }

        internal static bool IsEmptyOrSingle(RangeReference param)
        {
            // Since && binds tighter than ||, this accepts three cases: a multi-cell operand whose
            // Kind is zero, a single cell with exactly one non-empty cell, or a Reference operand
            // with exactly one non-empty cell. The count uses CriteriaTypes.All.
            return !param.IsSingleCell && param.Kind == 0 || param.IsSingleCell && param.CountNonEmpty(CriteriaTypes.All) == 1 ||
                   param.Kind == OperandKind.Reference && param.CountNonEmpty(CriteriaTypes.All) == 1;
        }

        internal static bool IsEmptyRange(RangeReference param)
        {
            // True only for a single-cell operand whose Kind value is zero.
            return param.Kind == 0 && param.IsSingleCell;
        }

        /// <summary>
        /// The cast means the context must actually be a ParamList, or an InvalidCastException is
        /// thrown. Returns true at the first null or EmptyOperand item; an empty list gives false.
        /// </summary>
        internal static bool HasMissingArgument(IEvaluationContext table)
        {
            foreach (Operand arg in ((ParamList)table).Items)
            {
                if (arg == null || arg is EmptyOperand) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any element is null; an empty array gives false.
        /// </summary>
        internal static bool AnyMissing(params RangeReference[] refs)
        {
            foreach (RangeReference m in refs)
            {
                if (m == null) return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false at the first operand that has Kind zero and is not a single cell,
        /// otherwise true, so an empty array gives true. Each element is dereferenced, so none may
        /// be null.
        /// </summary>
        internal static bool AllEmpty(params RangeReference[] refs)
        {
            foreach (RangeReference r in refs)
            {
                if (r.Kind == 0 && !r.IsSingleCell) return false;
            }
            return true;
        }

        /// <summary>
        /// Both operands are counted with the same filter, and the first count is compared to the
        /// second. For example, counts 3 and 5 with LessThan give true. A comparison value outside
        /// the six handled cases leaves the result false.
        /// </summary>
        internal static bool CompareValues(RangeReference param1, RangeReference param2, CriteriaTypes op = CriteriaTypes.All, CompareOperator comparison = CompareOperator.EqualsTo)
        {
            int i1 = param1.CountNonEmpty(op);
            int i2 = param2.CountNonEmpty(op);
            bool res = false;
            switch (comparison)
            {
                case CompareOperator.EqualsTo:
                    res = i1 == i2;
                    break;
                case CompareOperator.NotEqualsTo:
                    res = i1 != i2;
                    break;
                case CompareOperator.GreaterThan:
                    res = i1 > i2;
                    break;
                case CompareOperator.GreaterThanOrEqualsTo:
                    res = i1 >= i2;
                    break;
                case CompareOperator.LessThan:
                    res = i1 < i2;
                    break;
                case CompareOperator.LessThanOrEqualsTo:
                    res = i1 <= i2;
                    break;
            }

            return res;
        }

        /// <summary>
        /// Tests every operand's count against param with the chosen operator, leaving the loop at
        /// the first failure. For example, param 2 with GreaterThanOrEqualsTo and counts 3 then 1
        /// fails on the second operand and returns false. An empty refs array, or an unhandled
        /// operator, returns true.
        /// </summary>
        internal static bool AllMatchCriteria(int param, CriteriaTypes op = CriteriaTypes.All, CompareOperator comparison = CompareOperator.EqualsTo, params RangeReference[] refs)
        {
            bool res = true;

            switch (comparison)
            {
                case CompareOperator.EqualsTo:
                    foreach (RangeReference r in refs)
                    {
                        if (r.CountNonEmpty(op) != param)
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                case CompareOperator.NotEqualsTo:
                    foreach (RangeReference r in refs)
                    {
                        if (r.CountNonEmpty(op) == param)
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                case CompareOperator.GreaterThan:
                    foreach (RangeReference r in refs)
                    {
                        if (r.CountNonEmpty(op) <= param)
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                case CompareOperator.GreaterThanOrEqualsTo:
                    foreach (RangeReference r in refs)
                    {
                        if (r.CountNonEmpty(op) < param)
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                case CompareOperator.LessThan:
                    foreach (RangeReference r in refs)
                    {
                        if (r.CountNonEmpty(op) >= param)
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
                case CompareOperator.LessThanOrEqualsTo:
                    foreach (RangeReference r in refs)
                    {
                        if (r.CountNonEmpty(op) > param)
                        {
                            res = false;
                            break;
                        }
                    }
                    break;
            }

            return res;
        }

        /// <summary>
        /// Numbers, logicals and empty values count as convertible. Text counts only if
        /// double.TryParse, using the current culture, accepts TextValue, so "12" passes and "abc"
        /// does not. Errors, arrays, user-defined values and lambdas give false.
        /// </summary>
        internal static bool CanConvertToNumber(RangeReference param)
        {
            bool res = false;

            switch (param.ValueType)
            {
                case CellValueType2.Number:
                    res = true;
                    break;
                case CellValueType2.Text:
                    double d;
                    if (double.TryParse(param.TextValue, out d)) res = true;
                    break;
                case CellValueType2.Logical:
                    res = true;
                    break;
                case CellValueType2.Empty:
                    res = true;
                    break;
                case CellValueType2.Error:
                    break;
                case CellValueType2.Array:
                    break;
                case CellValueType2.UserDefined:
                    break;
                case CellValueType2.Lambda:
                    break;
            }

            return res;
        }

        /// <summary>
        /// A null array gives 0 and null entries are skipped. References and single-cell operands
        /// add their filtered non-empty cell count; any other operand adds exactly one. For
        /// example, a reference with 4 non-empty cells plus one other operand gives 5.
        /// </summary>
        internal static int CountValues(CriteriaTypes op, params RangeReference[] refs)
        {
            if (refs == null)
                return 0;

            int res = 0;

            foreach (RangeReference argument in refs)
            {
                if (argument != null)
                {
                    if (argument.Kind == OperandKind.Reference || argument.IsSingleCell)
                    {
                        res += argument.CountNonEmpty(op);
                    }
                    else
                    {
                        res++;
                    }
                }
            }

            return res;
        }

        #endregion
    }
}
