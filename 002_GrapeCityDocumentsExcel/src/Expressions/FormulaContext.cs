/*
 * Flag contexts where Text (0x3) equals Function combined with Sheet.
 */
using System;

namespace GrapeCity.Documents.Excel.Expressions
{
    [Flags]
    internal enum FormulaContext
    {
        General = 0x0,
        Function = 0x1,
        Sheet = 0x2,
        Text = 0x3
    }
}
