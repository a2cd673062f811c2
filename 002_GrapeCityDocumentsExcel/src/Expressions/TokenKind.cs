namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// The kinds of the tokens the tokenizer gives the formula parser. FormulaToken tests ranges of
    /// this order: the operators run from GreaterThanOrEqualto to DynamicRange, ending with the
    /// three that have their own places in the grammar (Per, Single, DynamicRange), and the binary
    /// operator range runs from Not to Subtype.
    /// </summary>
    internal enum TokenKind
    {
        Eof,
        Number,
        Text,
        Logical,
        Error,
        Name,
        Reference,
        TableItem,
        WorkbookIndex,
        WorkbookIndexOrTableColumn,
        Comma,
        Semicolon,
        LeftParenthesis,
        RightParenthesis,
        LeftBracket,
        RightBracket,
        LeftBrace,
        RightBrace,
        Not,
        GreaterThanOrEqualto,
        GreaterThan,
        LessThanOrEqualTo,
        LessThan,
        NotEqualTo,
        EqualTo,
        Concat,
        Add,
        Sub,
        Mul,
        Div,
        Exp,
        Range,
        Union,
        Intersect,
        Dot,
        Per,
        Single,
        DynamicRange,
        Subtype,
    }

    /// <summary>
    /// The subtype of a table item token: the item specifiers share their values with
    /// TableItemType; At is the '@' of [@Col] and Column a column name.
    /// </summary>
    internal enum TableItemKind
    {
        None = 0,
        Headers = 1,
        Data = 2,
        Totals = 4,
        All = 7,
        ThisRow = 8,
        At = 16,
        Column = 32,
    }

    /// <summary>
    /// The text forms a formula is written in: as shown to a user, or as stored in a file (where
    /// newer functions carry the _xlfn. prefix and an empty table reference keeps its brackets).
    /// </summary>
    internal enum ReferenceFormatter
    {
        General,
        File,
    }
}
