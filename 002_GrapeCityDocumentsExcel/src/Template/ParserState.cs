/*
 * Parser states like ParseState but without WorkbookIndex and TableItem, so Error is 8 and End is
 * 9.
 */
using System;

namespace GrapeCity.Documents.Excel.Template
{
    internal enum ParserState
    {
        TokenStart,
        CellReference,
        Name,
        Number,
        Logical,
        ErrorSymbol,
        String,
        StringName,
        Error,
        End,
    }
}
