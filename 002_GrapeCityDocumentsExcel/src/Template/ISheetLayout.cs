/*
 * Read-only region bounds and counts, with row enumeration, an offset helper and clamping; Advance
 * takes its position by ref, so it moves the caller's variable.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel.Template
{
    internal interface ISheetLayout
    {
        int FirstRow { get; }

        int LastRow { get;  }

        int FirstColumn { get;  }

        int LastColumn { get; }

        int RowCount { get; }

        int ColumnCount { get; }

        IEnumerable<cyv.hzj> EnumerateRows(bool includeAll);

        void Advance(ref int position);

        int GetOffset(int start, int count);

        int Clamp(int value, int min, int max);
    }
}
