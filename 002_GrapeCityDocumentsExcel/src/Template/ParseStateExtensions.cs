namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// The template tokenizer and parser read the parse state (ParseState: the formula's cell and
    /// culture) by its DecimalSeparator, ListSeparator and Context, and by these names: BaseRow the
    /// base row (Index), BaseColumn the base column (Count), IsR1C1 R1C1 mode (IsArray, as the
    /// workbook's own tokenizer reads it); ReadsCellReferences whether cell references are read,
    /// which the workbook's parse state always does (its tokenizer reads A1 or R1C1 references in
    /// every state).
    /// </summary>
    internal static class ParseStateExtensions
    {
        extension(ParseState state)
        {
            public int BaseRow => state.Index;

            public int BaseColumn => state.Count;

            public bool IsR1C1 => state.IsArray;

            public bool ReadsCellReferences => true;
        }
    }
}
