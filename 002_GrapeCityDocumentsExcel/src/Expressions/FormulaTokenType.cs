/*
 * Kinds of formula tokens: Eof at 0, then literal and name kinds, operators from Add to
 * GreaterThanOrEqualto with Dot after Div, punctuation from Comma to RightBrace, and last the
 * workbook-index and table-item kinds.
 */
namespace GrapeCity.Documents.Excel.Expressions
{
    internal enum FormulaTokenType
    {
        Eof,
        Number,
        Text,
        Logical,
        Error,
        TextName,
        Reference,
        Name,
        Add,
        Sub,
        Mul,
        Div,
        Dot,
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
        Comma,
        Semicolon,
        LeftParenthesis,
        RightParenthesis,
        LeftBracket,
        RightBracket,
        LeftBrace,
        RightBrace,
        WorkbookIndex,
        WorkbookIndexOrTableColumn,
        TableItem,
    }
}
