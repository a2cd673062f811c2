using System;

namespace GrapeCity.Documents.Excel.Template
{
    /// <summary>
    /// Specifies the item types of a table.
    /// </summary>
    [Flags]
    internal enum TableItemFlags
    {
        /// <summary>
        /// Headers through ThisRow share their values with TableItemFilter: 1, 2, 4 and 8.
        /// </summary>
        None        = 0,
        /// <summary>
        /// The column headers of a table.
        /// </summary>
        Headers     = 1,

        /// <summary>
        /// The data area of a table not including the column headers or totals.
        /// </summary>
        Data        = 1 << 1,

        /// <summary>
        /// The totals area of a table.
        /// </summary>
        Totals      = 1 << 2,

        /// <summary>
        /// Headers|Data = 3; DataAndTotals below is Data|Totals = 6.
        /// </summary>
        HeadersAndData = Headers | Data,

        DataAndTotals = Data | Totals,

        /// <summary>
        /// The headers, data, and totals.
        /// </summary>
        All         = Headers | Data | Totals,

        /// <summary>
        /// The current row that the formula appears in.
        /// </summary>
        ThisRow     = 1 << 3,

        At = 1 << 4,

        /// <summary>
        /// AllType is 31, covering bits 1 through 16 but not Column, which is 32. Masking a value
        /// with AllType therefore drops Column.
        /// </summary>
        AllType = (1 << 5) - 1, // 00011111

        Column = 1 << 5
    }
}
