namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The template tokenizer and parser read the parse state (ParseState: the formula's cell and
    /// culture) by letters, in the order the state declares its fields: a the decimal separator,
    /// b the list separator, c the base row (Index), d the base column (Count), e R1C1 mode
    /// (IsArray, as the workbook's own tokenizer reads it); f whether cell references are read,
    /// which the workbook's parse state always does (its tokenizer reads A1 or R1C1 references in
    /// every state); i and j the culture numbers and dates are read in (Context).
    /// </summary>
    internal static class ParseStateLetters
    {
        extension(ParseState state)
        {
            public char a => state.DecimalSeparator;

            public char b => state.ListSeparator;

            public int c => state.Index;

            public int d => state.Count;

            public bool e => state.IsArray;

            public bool f => true;

            public FormatContext i => state.Context;

            public FormatContext j => state.Context;
        }
    }
}
