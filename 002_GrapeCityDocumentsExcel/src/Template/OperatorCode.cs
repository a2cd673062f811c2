using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Backed by byte. Ordinals 0 to 18 match the first nineteen members of FunctionOperator.
    /// </summary>
    internal enum OperatorCode : byte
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
        GreaterThanOrEqualTo,
    }
}
