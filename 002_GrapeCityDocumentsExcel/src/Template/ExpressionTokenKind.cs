/*
 * Byte-backed token kinds: Number to Name, arithmetic Add to Div, then Colon, Space, Function and
 * Parenthesis.
 */
namespace GrapeCity.Documents.Excel.Template
{
    internal enum ExpressionTokenKind : byte
    {
        Number,
        String,
        StringName,
        Reference,
        Name,
        Add,
        Sub,
        Mul,
        Div,
        Colon,
        Space,
        Function,
        Parenthesis
    }
}
