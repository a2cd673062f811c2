/*
 * Pairs a list of CellRange5 entries with a RangeMap of integer counts.
 */
using System.Collections.Generic;
namespace GrapeCity.Documents.Excel
{
  internal class QueryResult
  {
    public List<CellRange5> Entries;
    public RangeMap<int> Counts;
  }
}
