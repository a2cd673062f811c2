/*
 * Token kinds like FormulaTokenType, but with NumberName after Name, Dot placed after Intersect,
 * and no DynamicRange, Single, workbook-index or table-item kinds.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum LexToken
    {
        Eof,
        Number,
        Text,
        Logical,
        Error,
        TextName,
        Reference,
        Name,
        NumberName,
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
        Dot,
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
    }
}
