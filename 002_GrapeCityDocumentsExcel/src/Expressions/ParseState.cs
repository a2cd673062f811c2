/*
 * Parse states: TokenStart at 0, one state for each kind of token being read, then Error and End
 * last.
 */
using System;

namespace GrapeCity.Documents.Excel.Expressions
{
    internal enum ParseState
    {
        TokenStart,
        CellReference,
        Name,
        Number,
        Logical,
        ErrorSymbol,
        String,
        StringName,
        WorkbookIndex,
        TableItem,
        Error,
        End,
    }
}
