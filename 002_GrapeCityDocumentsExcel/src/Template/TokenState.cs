/*
 * Scan states like ParserState, using Reference in place of CellReference and adding RegexString
 * and TableItem, so End is 11.
 */
using System;

namespace GrapeCity.Documents.Excel.Template
{
    internal enum ScanState
    {
        TokenStart,
        Reference,
        Name,
        Number,
        Logical,
        ErrorSymbol,
        String,
        RegexString,
        StringName,
        TableItem,
        Error,
        End,
    }
}
