using System;

namespace GrapeCity.Documents.Excel.Expressions
{
    /// <summary>
    /// Specifies the item types of a table.
    /// </summary>
    [Flags]
    public enum TableItemType
    {
        /// <summary>
        /// Unknown, should not be used.
        /// </summary>
        None = 0,

        /// <summary>
        /// The column headers of a table.
        /// </summary>
        Headers = 1,

        /// <summary>
        /// The data area of a table not including the column headers or totals.
        /// </summary>
        Data = 1 << 1,

        /// <summary>
        /// The totals area of a table.
        /// </summary>
        Totals = 1 << 2,

        /// <summary>
        /// The headers, data, and totals.
        /// </summary>
        All = Headers | Data | Totals,

        /// <summary>
        /// The current row that the formula appears in.
        /// </summary>
        ThisRow = 1 << 3
    }
}
