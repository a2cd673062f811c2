using System;

namespace GrapeCity.Documents.Excel.Template
{
    internal enum FunctionOperator : byte
    {
        /// <summary>
        /// Backed by byte. Members 0 to 18 share ordinals with OperatorCode, and And starts at 19.
        /// Inserting a member before And shifts every logical and pattern operator.
        /// </summary>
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

        /// <summary>
        /// Logical AND.
        /// </summary>
        And,
        /// <summary>
        /// Logical OR.
        /// </summary>
        Or,
        /// <summary>
        /// Logical NOT.
        /// </summary>
        Not,
        /// <summary>
        /// Matches a string using filtering wildcards.
        /// </summary>
        Like,
        /// <summary>
        /// Matches a string using a regular expression pattern.
        /// </summary>
        Regex,
    }
}
