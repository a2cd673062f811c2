using System;

namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// Specifies the item types of a table.
    /// </summary>
    [Flags]
    internal enum TableItemFilter
    {
        /// <summary>
        /// Bits 1 to 8 match public TableItemType, so a value cast keeps their meaning. At and
        /// Column add 16 and 32 beyond that range.
        /// </summary>
        None       = 0x0,

        /// <summary>
        /// The column headers of a table.
        /// </summary>
        Headers    = 0x1,

        /// <summary>
        /// The data area of a table not including the column headers or totals.
        /// </summary>
        Data       = 0x1 << 1,

        /// <summary>
        /// The totals area of a table.
        /// </summary>
        Totals     = 0x1 << 2,

        /// <summary>
        /// The headers, data, and totals.
        /// </summary>
        All        = Headers | Data | Totals,

        /// <summary>
        /// The current row that the formula appears in.
        /// </summary>
        ThisRow    = 0x1 << 3,

        /// <summary>
        /// Lies outside TableItemType; casting to it yields an undefined member value.
        /// </summary>
        At         = 0x1 << 4,

        Column      = 0x1 << 5,
    }
}
