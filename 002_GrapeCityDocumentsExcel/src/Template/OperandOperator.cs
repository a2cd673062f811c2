/*
 * Operator kinds with the same names and ordinals as BinaryOperatorKind, from None at 0 to
 * GreaterThanOrEqualto at 18.
 */
#nullable enable

namespace GrapeCity.Documents.Excel.Template
{
    internal enum OperandOperator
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
    }
}
