/*
 * Bit flags Hidden, DeleteRows and DeleteColumns, with values 1, 2 and 4.
 */
using System;

namespace GrapeCity.Documents.Excel.Template
{
    [Flags]
    internal enum RowFlags
    {
        None = 0,

        Hidden = 1,

        DeleteRows = 1 << 1,

        DeleteColumns = 1 << 2
    }
}
