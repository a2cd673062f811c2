namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The template tokenizer and parser read the parse state (ParseState: the formula's cell and
    /// culture) by letters, in the order the state declares its fields: a the decimal separator,
    /// b the list separator, c the base row (Index), d the base column (Count), e R1C1 mode
    /// (IsArray), f whether references are read (IsScalar); i and j the culture numbers and dates
    /// are read in (Context).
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

            public bool f => state.IsScalar;

            public FormatContext i => state.Context;

            public FormatContext j => state.Context;
        }
    }
}
