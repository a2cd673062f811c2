/*
 * Operator kinds with None at 0 and Dot last at 19; the others keep FormulaTokenType's operator
 * order, in which Dot instead sits after Div.
 */
using System;

namespace GrapeCity.Documents.Excel.Expressions
{
    internal enum OperatorType
    {
        None,
        Add,
        Sub,
        Mul,
        Div,
        Exp,
        Per,
        Concat,
        Range,
        Union,
        Intersect,
        DynamicRange,
        Single,
        EqualTo,
        NotEqualTo,
        LessThan,
        LessThanOrEqualTo,
        GreaterThan,
        GreaterThanOrEqualto,
        Dot,
    }
}
