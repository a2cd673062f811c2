/*
 * Stores cell styles keyed by integer index, plus one range collection each for rows and columns.
 */
using System.Collections.Generic;


namespace GrapeCity.Documents.Excel
{
    internal class StyleTable
    {
        public Dictionary<int, FilterRangeCollection> CellStyles = new Dictionary<int, FilterRangeCollection>();

        public CellRange3 RowStyles = new CellRange3();

        public CellRange3 ColumnStyles = new CellRange3();
    }
}
