using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    /// <summary>
    /// A row of a data source that a table or template is filled from: its column names and the
    /// value of each column by name.
    /// </summary>
    internal interface IRowSource
    {
        /// <summary>The names of the row's columns, in column order.</summary>
        IReadOnlyCollection<string> GetColumnNames();

        /// <summary>The value of the named column.</summary>
        object GetCellValue(string name);
    }
}
