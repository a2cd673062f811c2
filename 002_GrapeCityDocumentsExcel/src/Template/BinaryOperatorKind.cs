/*
 * Binary operator kinds with None at 0, Add at 1 and GreaterThanOrEqualto at 18, in the same order
 * as OperatorType but without Dot.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum BinaryOperatorKind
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
