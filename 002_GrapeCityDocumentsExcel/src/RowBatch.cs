/*
 * Holds a row count and a list of rows as key-value dictionaries; RowCount is set independently of
 * Rows.Count.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class RowBatch
    {
        private int rowCount;
        public int RowCount
        {
            get
            {
                return rowCount;
            }
            set
            {
                rowCount = value;
            }
        }

        public List<Dictionary<string, object>> Rows = new List<Dictionary<string, object>>();
    }
}
