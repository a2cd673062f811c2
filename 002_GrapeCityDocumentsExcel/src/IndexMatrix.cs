/*
 * Jagged table of ints stored as a list of rows.
 */
using System.Collections.Generic;

namespace GrapeCity.Documents.Excel
{
    internal class IndexMatrix
    {
        public List<List<int>> Rows = new List<List<int>>();

        public IndexMatrix Clone()
        {
            IndexMatrix clone = new IndexMatrix();
            foreach (List<int> row in Rows)
            {
                // Each row is copied into a new list, so changing a cloned row leaves the source
                // untouched.
                List<int> list = new List<int>(row);
                clone.Rows.Add(list);
            }
            return clone;
        }
    }
}
